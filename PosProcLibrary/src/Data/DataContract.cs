/*
 * Declares plain data-transfer classes for payment messages: a JSON-style reply and a refund
 * response whose member names mirror lower-case keys, and a request, coupon and result trio marked
 * for data-contract serialization. None of them holds logic beyond property storage except
 * WXPayResult, which creates its coupon list in its constructor and appends to it through Add.
 * Amounts are strings in the refund classes and integers in the request and result classes.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ICSharpCode.SharpZipLib.Zip;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Encodings;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1;
using System.Security.Cryptography;


namespace PosProcLibrary.Data
{
    /// <summary>
    /// The public properties carry the lower-case, underscored names a serializer would emit, while
    /// the capitalized private fields only store the values; renaming a property changes the key it
    /// maps to.
    /// </summary>
    public class ST_RespJson
    {

        private string Result_code;
        private string Oto_pid;
        private string Err_code;
        private string ErrMsg;
        private string Out_trade_no;
        private string Buyer_logon_id;
        private string Trade_no;
        private string Sign;

        [DataMember]
        public string result_code { get { return Result_code; } set { Result_code = value; } }

        [DataMember]
        public string oto_pid { get { return Oto_pid; } set { Oto_pid = value; } }

        [DataMember]
        public string err_code { get { return Err_code; } set { Err_code = value; } }

        [DataMember]
        public string errMsg { get { return ErrMsg; } set { ErrMsg = value; } }

   
        [DataMember]
        public string out_trade_no { get { return Out_trade_no; } set { Out_trade_no = value; } }

        [DataMember]
        public string buyer_logon_id { get { return Buyer_logon_id; } set { Buyer_logon_id = value; } }

        [DataMember]
        public string trade_no { get { return Trade_no; } set { Trade_no = value; } }

        [DataMember]
        public string sign { get { return Sign; } set { Sign = value; } }

    }

    /// <summary>
    /// This single public field has to keep its exact name, because a deserializer that binds by
    /// member name maps the nested response object onto it; it stays null when that key is absent.
    /// </summary>
    public class AlipayRefundResponse
    {
        public _Response alipay_trade_refund_response;
    }



    /// <summary>
    /// Every value here, refund_fee included, is a string, so any numeric parsing or checking is
    /// left to the reader; refund_detail_item_list is null until it is assigned or filled by
    /// deserialization.
    /// </summary>
    public class _Response
    {
        public string buyer_logon_id { get; set; }
        public string fund_change { get; set; }
        public string gmt_refund_pay { get; set; }
        public string open_id { get; set; }
        public string out_trade_no { get; set; }
        public string refund_fee { get; set; }
        public string trade_no { get; set; }
        public List<ChannelItem2> refund_detail_item_list { get; set; }
    }
    /// <summary>
    /// Unlike the other classes in this file, this one is marked Serializable; its amount is
    /// likewise held as a string.
    /// </summary>
    [Serializable]
    public class ChannelItem2
    {
        public string amount { get; set; }
        public string fund_channel { get; set; }
    }


    /// <summary>
    /// 预下单传入数据
    /// </summary>
    [DataContract]
    public class WXRequest
    {
        /// <summary>
        /// These fields back the DataMember properties below; because the class is a DataContract,
        /// only those attributed properties are serialized, under their capitalized names.
        /// </summary>
        private string posId;
        private string out_trade_no;
        private string productId;
        private string desc;
        private string receipt_no;
        private string saleType;
        private string personId;
        private string shopId;
        /// <summary>
        /// TotalFee and RefundFee are ints, so a caller that never sets them sends zero rather than
        /// an absent value.
        /// </summary>
        private int totalFee;
        private string clientIp;
        /// <summary>
        /// TransactionId_old, OutTradeNo_old and OldPosId are stored apart from Out_trade_no and
        /// PosId, so one request can carry both sets of identifiers at once.
        /// </summary>
        private string transactionId_old;
        private string outTradeNo_old;
        private int refundFee;
        private string oldPosId;

        [DataMember]
        public string PosId { get { return posId; } set { posId = value; } }

        [DataMember]
        public string Out_trade_no { get { return out_trade_no; } set { out_trade_no = value; } }

        [DataMember]
        public string ProductId { get { return productId; } set { productId = value; } }

        [DataMember]
        public string Desc { get { return desc; } set { desc = value; } }

        [DataMember]
        public string Receipt_no { get { return receipt_no; } set { receipt_no = value; } }

        [DataMember]
        public string SaleType { get { return saleType; } set { saleType = value; } }

        [DataMember]
        public string PersonId { get { return personId; } set { personId = value; } }

        [DataMember]
        public string ShopId { get { return shopId; } set { shopId = value; } }

        [DataMember]
        public int TotalFee { get { return totalFee; } set { totalFee = value; } }

        [DataMember]
        public string ClientIp { get { return clientIp; } set { clientIp = value; } }


        [DataMember]
        public string TransactionId_old { get { return transactionId_old; } set { transactionId_old = value; } }

        [DataMember]
        public string OutTradeNo_old { get { return outTradeNo_old; } set { outTradeNo_old = value; } }

        [DataMember]
        public int RefundFee { get { return refundFee; } set { refundFee = value; } }

        [DataMember]
        public string OldPosId { get { return oldPosId; } set { oldPosId = value; } }
    }

    /// <summary>
    /// 预下单传入数据-卡券
    /// </summary>
    [DataContract]
    public class Coupon
    {
        /// <summary>
        /// Coupon_fee is an int like the fees on WXRequest, so an unset coupon serializes with a
        /// fee of zero.
        /// </summary>
        private string coupon_id;
        private int coupon_fee;

        [DataMember]
        public string Coupon_id { get { return coupon_id; } set { coupon_id = value; } }

        [DataMember]
        public int Coupon_fee { get { return coupon_fee; } set { coupon_fee = value; } }
    }

    /// <summary>
    /// 预下单返回数据
    /// </summary>
    [DataContract]
    public class WXPayResult
    {
        private string out_trade_no;
        private string transactionId;
        private string time_end;
        private int totalFee;
        private string openId;
        private int isSubscribe;
        private int discount;
        private string trade_status;
        private string retcode;
        private string retmsg;
        private string resultCode;
        private string err_code;
        private string err_code_des;
        private int coupon_fee;
        private int status;
        /// <summary>
        /// CouponList is a public field without DataMember, so in this DataContract class the
        /// data-contract serializer neither writes nor reads it; coupons added here travel only in
        /// memory.
        /// </summary>
        public IList<Coupon> CouponList;

        [DataMember]
        public string Out_trade_no { get { return out_trade_no; } set { out_trade_no = value; } }

        [DataMember]
        public string TransactionId { get { return transactionId; } set { transactionId = value; } }

        [DataMember]
        public string Time_end { get { return time_end; } set { time_end = value; } }

        [DataMember]
        public int TotalFee { get { return totalFee; } set { totalFee = value; } }

        [DataMember]
        public string OpenId { get { return openId; } set { openId = value; } }

        [DataMember]
        public int IsSubscribe { get { return isSubscribe; } set { isSubscribe = value; } }

        [DataMember]
        public int Discount { get { return discount; } set { discount = value; } }

        [DataMember]
        public string Trade_status { get { return trade_status; } set { trade_status = value; } }

        [DataMember]
        public string Retcode { get { return retcode; } set { retcode = value; } }

        [DataMember]
        public string Retmsg { get { return retmsg; } set { retmsg = value; } }

        [DataMember]
        public string ResultCode { get { return resultCode; } set { resultCode = value; } }

        [DataMember]
        public string Err_code { get { return err_code; } set { err_code = value; } }

        [DataMember]
        public string Err_code_des { get { return err_code_des; } set { err_code_des = value; } }

        [DataMember]
        public int Coupon_fee { get { return coupon_fee; } set { coupon_fee = value; } }

        [DataMember]
        public int Status { get { return status; } set { status = value; } }

        /// <summary>
        /// Creating the list here is what lets Add run without a null check; an instance built
        /// without running this constructor has a null CouponList.
        /// </summary>
        public WXPayResult() {
            this.CouponList = new List<Coupon>();
        }

        /// <summary>
        /// Appends in call order and keeps duplicates; it does not update Coupon_fee, so the total
        /// fee and the list can disagree unless the caller keeps both in step.
        /// </summary>
        public void Add(Coupon obj)
        {
            this.CouponList.Add(obj);
        }
    }
}
