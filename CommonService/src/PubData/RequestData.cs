/*
 * Defines the data shapes for the service's payment, coupon, card, invoice and order operations;
 * the classes hold no logic beyond constructors. Most come in pairs that share an operation name
 * and differ by a P_ or R_ prefix, such as P_MBYZ_LPKSALE and R_MBYZ_LPKSALE. Nested classes like
 * Items, Data or the P_MELON_SALE_* types hold the inner parts of a message. Where a constructor
 * exists it only creates empty lists or child objects, so callers can add to them at once. Any
 * other reference field starts as null, and numeric or DateTime fields start at their defaults
 * until set.
 */
using System;
using System.Collections.Generic;

namespace CommonService.PubData
{
    public class P_GetGKXXInfo
    {
        public string phone;
    }

    /// <summary>
    /// Has no members, so an instance carries no values to whatever receives it.
    /// </summary>
    public class P_GetZPInfo
    {
    }

    public class P_GetCZKCode
    {
        public string type;
    }

    /// <summary>
    /// One entry of Data.items. Every value, including ones that look numeric, is a string, so
    /// arithmetic on them needs parsing first.
    /// </summary>
    public class Items
    {
        public string sl { get; set; }
        public string dw { get; set; }
        public string xmdj { get; set; }
        public string lslbs { get; set; }
        public string xmje { get; set; }
        public string xmmc { get; set; }
        public string zxbm { get; set; }
        public string yhzcbs { get; set; }
        public string se { get; set; }
        public string zzstsgl { get; set; }
        public string id { get; set; }
        public string fphxz { get; set; }
        public string ggxh { get; set; }
        public string xmsl { get; set; }
        public string invoice_id { get; set; }
        public string spbm { get; set; }
    }

    /// <summary>
    /// Nested payload of P_UpdateOrderReceiptStatus.data. All scalar values are strings, and no
    /// constructor creates items.
    /// </summary>
    public  class Data
    {
        public string fhr { get; set; }
        public string xsf_mc { get; set; }
        public string yfp_hm { get; set; }
        public string bz { get; set; }
        public string gmf_mc { get; set; }
        public string xsf_yhzh { get; set; }
        public string fp_dm { get; set; }
        public string hjse { get; set; }
        public string yfp_dm { get; set; }
        public string kce { get; set; }
        public string fp_hm { get; set; }
        public string gmf_nsrsbh { get; set; }
        public string order_id { get; set; }
        public string id { get; set; }
        public string jym { get; set; }
        public string kplx { get; set; }
        public string pdf_item_key { get; set; }
        public string order_num { get; set; }
        public string zsfs { get; set; }
        public string hjje { get; set; }
        public string ext_code { get; set; }
        public string tspz { get; set; }
        public string gmf_dzdh { get; set; }
        public string skr { get; set; }
        public string gmf_yhzh { get; set; }
        public string kpr { get; set; }
        public string xsf_nsrsbh { get; set; }
        /// <summary>
        /// Null by default because Data has no constructor, so check it before iterating.
        /// </summary>
        public List<Items> items { get; set; }
        public string jshj { get; set; }
        public string pdf_key { get; set; }
        public string kprq { get; set; }
    }
    /// <summary>
    /// Outer message that carries result, msg, key and mac beside the nested Data, which stays null
    /// until assigned.
    /// </summary>
    public class P_UpdateOrderReceiptStatus
    {
        public string result { get; set; }
        public string msg { get; set; }
        public string key { get; set; }
        public string mac { get; set; }
        public Data data { get; set; }
    }

    public class P_GetSKFSYHInfo
    {
        public string fdbh;
        public string yhlx;
        public string skfs_yh;
    }

    public class P_GetOtherInfo
    {
        /// <summary>
        /// lx is an int and defaults to 0 when a caller leaves it unset, while jlbh is a string and
        /// stays null.
        /// </summary>
        public int lx;
        public string jlbh;
    }

    /// <summary>
    /// Groups several lookup collections in one result. The constructor creates every field, so a
    /// fresh instance has empty lists and objects, never null, and callers can add to the lists
    /// directly.
    /// </summary>
    public class R_JDInfo
    {
        public KCDD kcdd;
        public List<SHFS> shfslist;


        /// <summary>
        /// Unlike the fields around it, this is a single R_PlatformArealistQueryRes object rather
        /// than a list; the constructor creates it as well.
        /// </summary>
        public R_PlatformArealistQueryRes shqylist;

        public List<SHLX> shlxlist;

        public List<AZQY> azqylist;
        public List<AZFS> azfsList;

        public List<SHSD> shsdList;

        public List<spjxItem> spjxlist;

        public R_JDInfo()
        {
            kcdd = new KCDD();
            shfslist = new List<SHFS>();
            shqylist = new R_PlatformArealistQueryRes();
            shlxlist = new List<SHLX>();
            azqylist = new List<AZQY>();
            spjxlist = new List<spjxItem>();
            azfsList = new List<AZFS>();
            shsdList = new List<SHSD>();
        }
    }

    public class THYYDEF
    {
        public string id;
        public string name;
    }

    /// <summary>
    /// Extends OrderPayitem, so every OrderPayitem member is also part of this parameter alongside
    /// code and type.
    /// </summary>
    public class P_Payment_Query: OrderPayitem
    {
        public string code;
        public int type;// 1 微生活
    }
    /// <summary>
    /// Splits a payment query result into one list per payment kind. The constructor creates all
    /// five lists, while orderno, sktno, jlbh and code stay null and type stays 0 until set.
    /// </summary>
    public class R_Payment_Query
    {
        public string orderno;
        public string sktno;
        public string jlbh;

        public string code;
        public int type;// 1 微生活

        public List<CashCard_Save> czkCard;
        public List<YHData> yhkCard;  //银行卡支付金额

        public List<CardCoupon> yhqCard;
        public List<CouponCode> bmqCard;
        public List<OrderPayitem> o2oList; //O2O支付信息，预埋

        public R_Payment_Query()
        {
            czkCard = new List<CashCard_Save>();
            yhkCard = new List<YHData>();
            yhqCard = new List<CardCoupon>();
            bmqCard = new List<CouponCode>();
            o2oList = new List<OrderPayitem>();
        }
    }

    /// <summary>
    /// Carries the same per-kind lists as R_Payment_Query. It adds otherPayList for OtherYHJEData
    /// entries and transaction context such as saleType, billid, storeCode, guid, cashier and
    /// accountDate.
    /// </summary>
    public class P_Payment_Consume
    {
        public string orderno;
        public string sktno;
        public string jlbh;

        public string code;
        public int type;//1 微生活
        public int saleType;//0销售 1退货
        public int billid;//订单小票号
        public string storeCode;
        public string guid;

        public int isCoded;
        public int isRepeat;
        public string cashier;
        public string accountDate;

        public List<CashCard_Save> czkCard;
        public List<YHData> yhkCard;  //银行卡支付金额

        public List<CardCoupon> yhqCard;
        public List<CouponCode> bmqCard;
        public List<OrderPayitem> o2oList; //O2O支付信息，预埋

        public List<OtherYHJEData> otherPayList;

        public string bj_other;

        /// <summary>
        /// Creates all six lists, so a caller that fills only one payment kind leaves the others
        /// empty rather than null.
        /// </summary>
        public P_Payment_Consume()
        {
            czkCard = new List<CashCard_Save>();
            yhkCard = new List<YHData>();
            yhqCard = new List<CardCoupon>();
            bmqCard = new List<CouponCode>();
            o2oList = new List<OrderPayitem>();
            otherPayList = new List<OtherYHJEData>();
        }
    }

    /// <summary>
    /// yhje is a string, like most amounts in this file, so totals over otherPayList need parsing.
    /// </summary>
    public class OtherYHJEData
    {
        public string skfs;
        public string guid;
        public string yhje;
    }

    public class R_Payment_Consume
    {
        // 剩余需要支付的金额
        public string amountPayable;

        /// <summary>
        /// Like amountPayable, decMoney is a string, so callers convert it before doing arithmetic.
        /// </summary>
        public string decMoney;
    }

    /// <summary>
    /// Unlike the other classes here, this one keeps its values in private fields behind public
    /// properties that simply read and write them. Any code that works on public members therefore
    /// sees the capitalised names, such as Cardno and IsRepeat, rather than the field names.
    /// </summary>
    public class YHData
    {
        private string cardno;
        private string yhid;
        private string amount;
        private string yhje;
        private string yhje_shop;
        private string ckh;
        private string pzh;
        private string lsh;
        private string wbddh;
        private string shddh;

        private string skfs;
        /// <summary>
        /// The only int among the backing fields, so it defaults to 0 when unset.
        /// </summary>
        private int isRepeat;
        private string jyrqOld;
        private string zdhOld;

        private string yxq;

        /// <summary>
        /// saleType is a string here while P_Payment_Consume.saleType is an int, so copying between
        /// them needs a conversion.
        /// </summary>
        private string saleType;
        private string type;

        private string param1;

        public string Cardno { get => cardno; set => cardno = value; }
        public string Yhid { get => yhid; set => yhid = value; }
        public string Amount { get => amount; set => amount = value; }
        public string Yhje { get => yhje; set => yhje = value; }
        public string Yhje_shop { get => yhje_shop; set => yhje_shop = value; }
        public string Ckh { get => ckh; set => ckh = value; }
        public string Pzh { get => pzh; set => pzh = value; }
        public string Lsh { get => lsh; set => lsh = value; }
        public string Wbddh { get => wbddh; set => wbddh = value; }
        public string Shddh { get => shddh; set => shddh = value; }

        public string Skfs { get => skfs; set => skfs = value; }
        public int IsRepeat { get => isRepeat; set => isRepeat = value; }
        public string JyrqOld { get => jyrqOld; set => jyrqOld = value; }
        public string ZdhOld { get => zdhOld; set => zdhOld = value; }
        public string Yxq { get => yxq; set => yxq = value; }
        public string SaleType { get => saleType; set => saleType = value; }
        public string Type { get => type; set => type = value; }
        public string Param1 { get => param1; set => param1 = value; }
    }

    /// <summary>
    /// Mixes int values (cardId, couponType, payType) with string money values (balance,
    /// usedMoney).
    /// </summary>
    public class CardCoupon
    {
        public int cardId;
        public string cardCode;
        public int couponType;
        public string couponTypeName;
        public string balance;
        public string usedMoney;

        public string payCode;
        public int payType;
    }

    public class CouponCode
    {
        public string payCode;
        public int payType;
        public string couponCode;
        public string amount;
    }

    /// <summary>
    /// Shares payCode and payType with CardCoupon and CouponCode. Its amount and balance are
    /// strings while cardId and transid are ints.
    /// </summary>
    public class CashCard_Save
    {
        public int cardId;
        public string cardNo;
        public string amount;
        public int transid;
        public string status;
        public string balance;
        public string payCode;
        public int payType;

    }


    /// <summary>
    /// Each P_MBYZ_* parameter class carries posId plus call-specific keys, and each matching
    /// R_MBYZ_* class returns the card or trade values for that call.
    /// </summary>
    public class P_MBYZ_INFO
    {
        public string posId;
        public string couponSn;
    }

    public class P_MBYZ_LPKINFO
    {
        public string posId;
        public string cardNo;
    }
    public class R_MBYZ_LPKINFO
    {
        public string cardNo;
        public string balance;
    }

    /// <summary>
    /// jlbh, orderNo and outTradeNo are separate identifiers. tradeAmount and time are strings, so
    /// their format is whatever the filling code writes.
    /// </summary>
    public class P_MBYZ_LPKSALE
    {
        public string posId;
        public string jlbh;
        public string orderNo;
        public string outTradeNo;
        public string cardNo;
        public string tradeShopId;
        public string tradeAmount;
        public string tradeGoodsName;
        public string guid;
        public string time;
    }
    public class R_MBYZ_LPKSALE
    {
        public string cardNo;
        public string tradeAmount;
        public string tradeNo;
        public string tradeTime;
    }

    /// <summary>
    /// Carries tradeNo, a field that R_MBYZ_LPKSALE also returns, alongside cardNo and a string
    /// refundAmount.
    /// </summary>
    public class P_MBYZ_LPKREFUND
    {
        public string posId;
        public string jlbh;
        public string orderNo;
        public string tradeNo;
        public string cardNo;
        public string refundAmount;
        public string guid;
    }
    public class R_MBYZ_LPKREFUND
    {
        public string cardNo;
        public string refundAmount;
        public string balance;
        public string refundNo;
    }

    /// <summary>
    /// Looks a status up by posId, jlbh, orderNo and tradeNo; the answer is a single payStatus
    /// string.
    /// </summary>
    public class P_MBYZ_LPKQUERY
    {
        public string posId;
        public string jlbh;
        public string orderNo;
        public string tradeNo;
    }
    public class R_MBYZ_LPKQUERY
    {
        public string payStatus;
    }

    /// <summary>
    /// Verification is an int flag whose meanings are noted on the field. Subsidy and SingleCosts
    /// are strings here but doubles in CanUseCouponInfo.
    /// </summary>
    public class P_MAOKU_ProcessVoucher
    {
        public string VCode;
        public string BMDM;
        public int Verification;   // 0-仅获取卡密  1-核销
        public string McShopID;
        public string CrmShopID;
        public string DevShopID;
        public string POSID;
        public string TradeSerialNo;
        public string OrderNo;
        public string ThirdOperator;
        public string guid;

        public string Subsidy;
        public string SingleCosts;
    }

    /// <summary>
    /// Has no constructor, so ReturnCouponList is null until assigned. P_MAOKU_CancelVoucher2 adds
    /// posId, jlbh and flag and creates its list up front.
    /// </summary>
    public class P_MAOKU_CancelVoucher
    {
        public string POSID;
        public string TradeSerialNo;

        public List<ReturnCoupon> ReturnCouponList;
    }

    public class P_MAOKU_CancelVoucher2
    {
        public string posId;
        public string jlbh;

        public string flag;
        public List<ReturnCoupon> ReturnCouponList;

        public P_MAOKU_CancelVoucher2()
        {
            ReturnCouponList = new List<ReturnCoupon>();
        }
    }
    public class ReturnCoupon
    {
        public string VCode;
        public string TraceID;   // 卡券mcid
    }

    /// <summary>
    /// order_total_price and payment_amount are kept as set and are not derived from
    /// payment_details. time defaults to DateTime.MinValue when unset.
    /// </summary>
    public class P_MAOKU_ImportSaleData
    {
        public DateTime time;
        public string unique_id;
        public string shop_name;
        public string shop_code;
        public string shop_id;
        public string dev_shop_id;

        /// <summary>
        /// These amounts are doubles, unlike the string amounts in most other classes of this file.
        /// </summary>
        public double order_total_price;
        public double payment_amount;
        public List<Maoku_PaymentDetail> payment_details;
        public P_MAOKU_ImportSaleData()
        {
            payment_details = new List<Maoku_PaymentDetail>();
        }
    }
    public class Maoku_PaymentDetail
    {
        public string pay_method;      // 支付方式  1-现金   支付方式   alipay  微信   支付宝   wechat  微信     card  卡券(包括会员卡、优惠券           third  第三方支付
        public double pay_amount;
    }

    /// <summary>
    /// TradeTime defaults to DateTime.MinValue when left unset.
    /// </summary>
    public class P_MAOKU_Inform
    {
        public string transID;
        public DateTime TradeTime;
        public double payAmount;
        public string CrmShopID;
    }

    /// <summary>
    /// payAmount and Amount are separate doubles, and nothing in this class keeps them in step.
    /// </summary>
    public class P_MAOKU_CanUseCoupon
    {
        public string Mobile;
        public string CardNo;

        public double payAmount;
        public string McShopID;
        public string CrmShopID;
        public string DevShopID;
        public double Amount;

    }
    /// <summary>
    /// Count is an int stored beside CouponInfoList and is not derived from it, so a producer must
    /// set both. The constructor only creates the empty list.
    /// </summary>
    public class R_MAOKU_CanUseCoupon

    {
        public int Count;

        public List<CanUseCouponInfo> CouponInfoList;
        public R_MAOKU_CanUseCoupon()
        {
            CouponInfoList = new List<CanUseCouponInfo>();
        }
    }

    /// <summary>
    /// Same shape as R_MAOKU_CanUseCoupon, but its list holds CanUseCouponInfo_resp entries, whose
    /// four money fields are strings.
    /// </summary>
    public class R_MAOKU_CanUseCoupon_trans

    {
        public int Count;

        public List<CanUseCouponInfo_resp> CouponInfoList;
        public R_MAOKU_CanUseCoupon_trans()
        {
            CouponInfoList = new List<CanUseCouponInfo_resp>();
        }
    }

    /// <summary>
    /// Matches CanUseCouponInfo field for field except for ReduceMoney, Deductible, Subsidy and
    /// SingleCosts, which are strings here. Moving a value across means parsing each one, for
    /// example "12.50" becomes 12.5.
    /// </summary>
    public class CanUseCouponInfo_resp
    {
        public int CouponID;
        public string CouponName;
        public string CouponRuleNo;
        public string CouponSubtitle;

        public string CouponType;
        public string VCode;

        public DateTime EnableTime;
        public DateTime OverdueTime;

        public string ReduceMoney;             // 满减优惠 优惠券应用后的实际减免金额
        public string Deductible;              // 抵扣  优惠券实际抵扣的金额（例：共计抵扣xx元） 重要说明：此字段优先级高于“ReduceMoney” ，即当返回 “Deductible”字段时系统会忽略“ReduceMoney” 字段的值。
        public string Subsidy;                 // 补助费 派发券导致商户垫付的费用
        public string SingleCosts;             // 单次成本

    }
    /// <summary>
    /// EnableTime and OverdueTime default to DateTime.MinValue when not set.
    /// </summary>
    public class CanUseCouponInfo
    {
        public int CouponID;
        public string CouponName;
        public string CouponRuleNo;
        public string CouponSubtitle;

        public string CouponType;
        public string VCode;

        public DateTime EnableTime;
        public DateTime OverdueTime;

        public double ReduceMoney;             // 满减优惠 优惠券应用后的实际减免金额
        public double Deductible;              // 抵扣  优惠券实际抵扣的金额（例：共计抵扣xx元） 重要说明：此字段优先级高于“ReduceMoney” ，即当返回 “Deductible”字段时系统会忽略“ReduceMoney” 字段的值。
        public double Subsidy;                 // 补助费 派发券导致商户垫付的费用
        public double SingleCosts;             // 单次成本
    }

    public class P_MAOKU_CanUseVouchers
    {
        public string McShopID;
        public string CrmShopID;
        public string DevShopID;

        public string Mobile;
        public string CardNo;
        public double Amount;

    }

    public class R_MAOKU_ImportSaleData
    {
        public string TransID;

    }

    /// <summary>
    /// The doubles default to 0 and the DateTime fields to DateTime.MinValue when unset. A zero
    /// ReturnAmount therefore looks the same as one that was never set.
    /// </summary>
    public class P_MAOKU_ChangeInform
    {
        public string transID;
        public string ThirdPartyCardID;
        public string TradeSerialNo;
        public string ScoreEvent;
        public DateTime TradeTime;
        public double payAmount;
        public string CrmShopID;

        // 卡积分值
        public double Score;

        public double TotalAmount;      // 判断退货金额，退款key未返回时，按退货金额计算
        public double ReturnAmount;        // 退款实际返回金额
        public DateTime ReturnTime;
    }

    public class R_MAOKU_ProcessVoucher
    {
        public string amount;

        public string VCode;

    }


    /// <summary>
    /// All values, including status and the start and end times, are strings.
    /// </summary>
    public class R_MBYZ_INFO
    {
        public string name;
        public string starttime;
        public string endtime;
        public string status;
        public string value;
        public string msg;
    }

    public class P_MBYZ_INQUERY
    {
        public string posId;

        /// <summary>
        /// 需要核销的二维码内容，读取的数据，明文传输就传 二维码内容需经过 Base64编码, 如果加密传输就可以不用转编码
        /// </summary>
        public string code;

        /// <summary>
        /// N 非加密 | Y 加密
        /// </summary>
        public string encrypteType;
    }
    public class R_MBYZ_INQUERY
    {
        public string cardNo;
    }

    /// <summary>
    /// amount and veriftAmount are separate strings. couponSn, oldFlowNo, code and guid sit side by
    /// side, and the class itself does not require any of them for a given type.
    /// </summary>
    public class P_MBYZ_ServiceCash_desk
    {
        public string posId;
        public string amount;
        public string veriftAmount;
        public string jlbh;
        public string deptId;
        public string storeId;
        public string type;
        public string couponSn;

        public string oldFlowNo;

        public string code;
        public string guid;

        public string outTradeNo;   //交易流水 传收银机的交易流水
    }
    public class R_MBYZ_ServiceCash_desk
    {
        public string amount;
        public string flowNo;
    }

    /// <summary>
    /// user, order and system all start null, and system.Clerk does too, so a caller must create
    /// each level before setting its fields.
    /// </summary>
    public class P_MELON_SALE
    {
        public string posId;        // 收银机码
        public string jlbh;        // 交易流水号
        public string guid;

        public P_MELON_SALE_USER user;
        public P_MELON_SALE_ORDER order;
        public P_MELON_SALE_SYSTEM system;
    }

    public class P_MELON_SALE_USER
    {
        public string qrCode;

    }
    public class P_MELON_SALE_ORDER
    {
        public string goodsOrderId;
        public string paymentOrderId;
        /// <summary>
        /// totalAmount is a double, unlike the string amounts of the MBYZ classes.
        /// </summary>
        public double totalAmount;
    }
    public class P_MELON_SALE_SYSTEM
    {
        public string storeId;          // 店铺编号
        public string storeName;          // 店铺名称

        public P_MELON_SALE_SYSTEM_Clerk Clerk;
    }
    /// <summary>
    /// Has the same two fields as P_MELON_REFUND_CLERK, but the two are distinct types and cannot
    /// be assigned to each other.
    /// </summary>
    public class P_MELON_SALE_SYSTEM_Clerk
    {
        public string id;                  // 操作员ID
        public string type;            // 操作员类型 店铺接口传数值"0"，系统商接口传数值为"1"

    }

    public class P_MELON_SALEQUERY
    {
        public string posId;        // 收银机码
        public string jlbh;        // 交易流水号
        public string guid;

        public string paymentOrderId;
        public string goodsOrderId;

    }
    /// <summary>
    /// Links goodsOrderId and paymentOrderId to a refundOrderId, with refundAmt as a double. The
    /// operator sits directly on this class as clerk, whereas the sale message nests it as
    /// system.Clerk.
    /// </summary>
    public class P_MELON_REFUND
    {
        public string posId;        // 收银机码
        public string jlbh;        // 交易流水号
        public string guid;

        public string goodsOrderId;
        public string paymentOrderId;
        public string refundOrderId;
        public double refundAmt;
        public P_MELON_REFUND_CLERK clerk;
    }
    public class P_MELON_REFUND_CLERK
    {
        public string id;                  // 操作员ID
        public string type;            // 操作员类型 店铺接口传数值"0"，系统商接口传数值为"1"
    }

    public class P_MELON_REFUNDQUERY
    {
        public string posId;        // 收银机码
        public string jlbh;        // 交易流水号
        public string guid;

        public string refundOrderId;
    }

    public class P_SaveProcedure
    {
        public string storeCode;

        public string orderNo;
        public string ddly;

    }

    /// <summary>
    /// permit_zg is the only int here and defaults to 0 when unset.
    /// </summary>
    public class P_GetJDDD
    {
        public string storeCode;
        public string orderNo;

        public string ddly;

        public string xsdd_jlbh;

        public int permit_zg;

        public string sktno;
    }


}
