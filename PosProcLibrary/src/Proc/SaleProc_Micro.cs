/*
 * Runs micro-payment sales, queries and refunds for a POS terminal by translating its payment
 * request into the shared O2O request and back. MicroPaySale, MicroPayQuery and MicroPayRefund
 * follow the same path. Each one logs the incoming fields under its own app name and times a call
 * to DoMicroPay with type code 0, 1 or 2. It then logs the elapsed milliseconds, the return code
 * and, on failure, the error text. DoMicroPay builds a PosO2ORequest tagged with AppCode "WX" and
 * passes it to O2OSaleProc.PosPay_o2o, then copies the PosO2OResponse fields into an
 * M_WXPayResult. The public static methods share no mutable state, and each reads the log path
 * from appSettings on every call.
 */
using System;
using System.Diagnostics;
using System.Configuration;
using PosProcLibrary.Data;
using PosProcLibrary.Utils;
using ICSharpCode.SharpZipLib.Checksum;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using System.Web;


namespace PosProcLibrary.Proc
{
    public class SaleProc_Micro
    {
 
        private string input_charset = "";
        private string sign_type = "" ;
        private string appId = "" ;
        private string mch_id = "" ;
        private string key = "" ;
        private string op_user_id = "";
        private string goods_tag = "";
        private DateTime end_dateTime = DateTime.MinValue;

        #region 变量

        //微支付APP名称与标识
        private const string appMicroPaySale = "MicroSale";
        private const string appMicroPayQuery = "MicroQuery";
        private const string appMicroPayRefund = "MicroRefund";
        private const string appMicroPayRefundQuery = "MicroRefundQuery";
        private const string appMicroPayCancel = "MicroCancel"; 
        #endregion

        /// <summary>
        /// Each configured value is trimmed, and the charset and sign type are also upper-cased.
        /// Surrounding spaces or a lower-case value in the config therefore do not change what is
        /// stored.
        /// </summary>
        private SaleProc_Micro()
		{
            input_charset = Config.Input_charset2.Trim().ToUpper();
            sign_type = Config.Sign_type2.Trim().ToUpper();
            appId = Config.AppId2.Trim();
            mch_id = Config.Mch_id2.Trim();
            key = Config.Key2.Trim();
            op_user_id = Config.Op_user_id2.Trim();
            goods_tag = Config.Goods_tag.Trim() ; 
            end_dateTime = Config.End_dateTime;
		}

        /// <summary>
        /// 微支付（扫用户二维码付款方式）
        /// </summary>
        /// <param name="wxRequest">小票机端微信扫码支付请求数据</param>
        /// <param name="wxResponse">小票机端微信扫码支付请求响应</param>
        /// <returns>0：交易成功（xml转换得代码为微信返回代码）  -999：xml转换出错     &gt 0 ： 微信返回错代码   </returns>
		public static int MicroPaySale(M_WXRequest wxRequest, out M_WXPayResult wxResponse)
        {
            // Flattens the request fields into one "name=value" string used only for the input
            // log; nothing built here is sent on to the payment call.
            string _input = "posId=" + wxRequest.PosId + " out_trade_no=" + wxRequest.Out_trade_no + " total_fee=" + wxRequest.Total_Fee
                + " body=" + wxRequest.Desc + " Attach=" + wxRequest.Attach + " Auth_code=" + wxRequest.Auth_code + " Desc=" + wxRequest.Desc
                + " Goods_tag=" + wxRequest.Goods_tag + " OldPosId=" + wxRequest.OldPosId + " Out_refund_no=" + wxRequest.Out_refund_no +
                " RefundFee=" + wxRequest.RefundFee + " Refund_id=" + wxRequest.Refund_id + " Spbill_create_ip=" + wxRequest.Spbill_create_ip + 
                " Time_expire=" + wxRequest.Time_expire + " Time_start=" + wxRequest.Time_start + " Transaction_id=" + wxRequest.Transaction_id; 

            // Read on every call, from the same appSettings key that DoMicroPay reads and places
            // in Req_Base.LogPath. The wrapper's log and the downstream log therefore share a
            // folder.
            string logPath = System.Configuration.ConfigurationManager.AppSettings["logPath"];
            CommonUtils.WriteInputLog(logPath, wxRequest.PosId, SaleProc_Micro.appMicroPaySale, _input);
            Stopwatch _sw = new Stopwatch();
            _sw.Start();            

            // Type 0 selects the sale branches in DoMicroPay: AppType "SALE", the order number as
            // OutTradeNo and Total_Fee as the amount.
            int retVal = DoMicroPay(0, wxRequest, out wxResponse);
            
            _sw.Stop();
            string _comsum = _sw.ElapsedMilliseconds.ToString() + "ms";
            string oldBillId = "";
            // A zero result logs an empty tail. Any other result logs wxResponse.Error, which
            // DoMicroPay always sets to the downstream ReturnMsg.
            if (retVal == 0)
            {
                oldBillId = "";
            }
            else
            {
                oldBillId = wxResponse.Error; 
            } 
            CommonUtils.WriteReturnInput(logPath, wxRequest.PosId, SaleProc_Micro.appMicroPaySale, _comsum, retVal, "MicroPaySale返回：" + oldBillId);
            
            return retVal;
        }

		#region DoMicroPay

		/// <summary>
		/// DoMicroPay  请求微支付收付方法
		/// </summary>
		/// <param name="type">0=刷卡支付、1=查询接口、2=退款</param>
		/// <param name="wxRequest">小票机端微信扫码支付请求数据</param>
		/// <param name="wxResponse">小票机端微信扫码支付请求响应</param>
		/// <returns>0：交易成功（xml转换得代码为微信返回代码）  -999：xml转换出错     &gt 0 ： 微信返回错代码   </returns>
		private static int DoMicroPay(int type, M_WXRequest wxRequest, out M_WXPayResult wxResponse)
		{
            //type = 0 提交支付
            //type = 1 查询
            //type = 2 退款，通知退款
			         
			      
			wxResponse = new M_WXPayResult();            
            PosO2ORequest request = new PosO2ORequest();
            PosO2OResponse response = new PosO2OResponse();
            string logPath = System.Configuration.ConfigurationManager.AppSettings["logPath"];
            // Merchant id, key and seller are left empty here, so the request carries no merchant
            // credentials from this class.
            request.Req_Base.Mch_Id = "";
            request.Req_Base.LogPath = logPath;
            request.Req_Base.Key_o2o = "";
            request.Req_Base.Seller = "";
            request.Req_Work.AppCode = "WX";
            // Any type other than 0 or 1 is sent as "REFUND", so an unexpected code is treated as
            // a refund rather than rejected.
            if (type == 0)
            {
                request.Req_Work.AppType = "SALE";
            }
            else if (type == 1)
            {
                request.Req_Work.AppType = "QUERY";
            }
            else
            {
                request.Req_Work.AppType = "REFUND";
            }

            request.Req_Work.Attach = "";                      
            request.Req_Work.BuyerCode = wxRequest.Auth_code;                                    
            request.Req_Work.ClientIp =  wxRequest.Spbill_create_ip;
            request.Req_Work.Desc = wxRequest.Desc;                      
            request.Req_Work.OldPosId = wxRequest.OldPosId;           
            
            if (type == 0)
            {
                request.Req_Work.OutTradeNo = wxRequest.Out_trade_no;
            }
            else if (type == 1)
            {
                request.Req_Work.OutTradeNo_Old = wxRequest.Out_trade_no;
            }
            else
            {
                // A refund can target the original payment by transaction id when the POS has no
                // merchant order number. The refund's own number then goes in OutTradeNo.
                if (string.IsNullOrEmpty(wxRequest.Out_trade_no))
                {
                    request.Req_Work.OutTradeNo_Old = wxRequest.Transaction_id; 
                }
                else
                {
                    request.Req_Work.OutTradeNo_Old = wxRequest.Out_trade_no;
                }

                request.Req_Work.OutTradeNo = wxRequest.Out_refund_no;
            }

            
            request.Req_Work.PersonId = "";
            request.Req_Work.PosId = wxRequest.PosId;
            // The receipt number is fixed at "1" for every request built here.
            request.Req_Work.ReceiptNo = "1";            
            request.Req_Work.ShopId = wxRequest.ShopId ;
         
            // A query (type 1) sends no amount. A refund sends both the original total and the
            // refund amount. Each amount goes through MoneyToDouble and the default double
            // ToString.
            if (type == 0)
            {                
                request.Req_Work.TotalFee = CommonUtils.MoneyToDouble(wxRequest.Total_Fee).ToString();
            }
            else if (type == 2)
            {
                request.Req_Work.TotalFee_Old = CommonUtils.MoneyToDouble(wxRequest.Total_Fee).ToString();
                request.Req_Work.TotalFee = CommonUtils.MoneyToDouble(wxRequest.RefundFee).ToString();
            }

            // Both fields get the same transaction id whatever the type, so a query or refund can
            // use either one.
            request.Req_Work.TransactionId_Old = wxRequest.Transaction_id;
            request.Req_Work.TransactionId = wxRequest.Transaction_id;

            // A result of 1 from PosPay_o2o is turned into -1. Every other value, including 0,
            // which the wrappers treat as success, is returned unchanged.
            int outNum = O2OSaleProc.PosPay_o2o(request, out response);  
            //response解析
            if (outNum == 1)
            {               
                outNum = -1;
            }
            
            wxResponse.Out_trade_no = response.OutTradeNo;
            wxResponse.Transaction_id = response.TransactionId;
            // The total reported back is cash plus coupon. For example, ActTotalFee 9.5 and
            // CouponFee 0.5 give "10".
            wxResponse.Total_fee = (response.ActTotalFee + response.CouponFee).ToString();//应用的优惠券如果没支付完成拿不到，这个要回来后由EDC端单独查询
            wxResponse.Coupon_fee = response.CouponFee.ToString();
            wxResponse.Out_refund_no = response.OutRefundNo;
            wxResponse.Refund_id = response.RefundId;       
            wxResponse.Openid = "";             
            // For refunds the same two response amounts are reread as the refunded cash and the
            // refunded coupon value.
            if (type == 2)
            {
                wxResponse.Refund_fee = response.ActTotalFee.ToString();
                wxResponse.Coupon_refund_fee = response.CouponFee.ToString();
            }

            wxResponse.Trade_state = response.TradeState;
            wxResponse.Return_msg = response.ReturnMsg;
            wxResponse.Mch_id = response.MerchantId;
            wxResponse.Err_code_des = "";
            wxResponse.Error = "";   
            
            //对要素业务流定义做转换  start
            if (!string.IsNullOrEmpty(wxResponse.Trade_state))
            {
                // "INPROCESS" keeps its state but gains a prompt telling the user to enter the
                // payment password. "SUCCESS" is replaced by Chinese text, so callers must not
                // compare Trade_state with "SUCCESS". Any other state passes through as received.
                if (wxResponse.Trade_state.Equals("INPROCESS"))
                {
                    wxResponse.Err_code_des = "需要用户输入支付密码";
                }
                else if (wxResponse.Trade_state.Equals("SUCCESS"))
                {
                    wxResponse.Trade_state = "支付成功";
                }
            }
            //对要素业务流定义做转换  end

            wxResponse.Error = response.ReturnMsg;
            

			return outNum;
		}
		#endregion

        /// <summary>
        /// 微支付（查询）
        /// </summary>
        /// <param name="wxRequest">小票机段微信反扫支付请求数据</param>
        /// <param name="wxResponse">小票机段微信反扫支付请求响应</param>
        /// <returns>0：交易成功（xml转换得代码为微信返回代码）  -999：xml转换出错     &gt 0 ： 微信返回错代码   </returns>
		public static int MicroPayQuery(M_WXRequest wxRequest, out M_WXPayResult wxResponse)
        {
            // Only the ids a query needs are logged, unlike the full field dump done for a sale.
            string _input = "posId=" + wxRequest.PosId + " out_trade_no=" + wxRequest.Out_trade_no +" transaction_id=" + wxRequest.Transaction_id;          
            string logPath = System.Configuration.ConfigurationManager.AppSettings["logPath"];
            CommonUtils.WriteInputLog(logPath, wxRequest.PosId, SaleProc_Micro.appMicroPayQuery, _input);
            Stopwatch _sw = new Stopwatch();
            _sw.Start();
            // Type 1 sends the order number as OutTradeNo_Old under AppType "QUERY" and sends no
            // amount.
            int retVal = DoMicroPay(1, wxRequest, out wxResponse);
            _sw.Stop();
            string _comsum = _sw.ElapsedMilliseconds.ToString() + "ms";
            string oldBillId = "";
            if (retVal == 0)
            {
                oldBillId = "";
            }
            else
            {
                oldBillId = wxResponse.Error; 
            } 

            CommonUtils.WriteReturnInput(logPath, wxRequest.PosId, SaleProc_Micro.appMicroPayQuery, _comsum, retVal, oldBillId);
            
            return retVal;
        }

        /// <summary>
        /// 微支付（退款）
        /// </summary>
        /// <param name="wxRequest">小票机段微信退款请求数据</param>
        /// <param name="wxResponse">小票机段微信退款请求响应</param>
        /// <returns>0：交易成功（xml转换得代码为微信返回代码）  -999：xml转换出错     &gt 0 ： 微信返回错代码   </returns>
		public static int MicroPayRefund(M_WXRequest wxRequest, out M_WXPayResult wxResponse)
        {
            string _input = "posId=" + wxRequest.PosId + " oldPosId=" + wxRequest.OldPosId  + " out_trade_no=" + wxRequest.Out_trade_no +  
                " out_refund_no=" + wxRequest.Out_refund_no + " refundMoney=" + wxRequest.RefundFee + " totalMoney=" + wxRequest.Total_Fee +
                " transaction_id=" + wxRequest.Transaction_id;
            
            string logPath = System.Configuration.ConfigurationManager.AppSettings["logPath"];
            CommonUtils.WriteInputLog(logPath, wxRequest.PosId, SaleProc_Micro.appMicroPayRefund, _input);
            Stopwatch _sw = new Stopwatch();
            _sw.Start();

            // Type 2 sends Out_refund_no as the new number and the original order or transaction
            // id as the old one. It also sends both the total and the refund amounts.
            int retVal = DoMicroPay(2, wxRequest, out wxResponse);            
            

            _sw.Stop();
            string _comsum = _sw.ElapsedMilliseconds.ToString() + "ms";
            string oldBillId = "";
            if (retVal == 0)
            {
                oldBillId = "";
            }
            else
            {
                oldBillId = wxResponse.Error; 
            }
            CommonUtils.WriteReturnInput(logPath, wxRequest.PosId, SaleProc_Micro.appMicroPayRefund, _comsum, retVal, oldBillId);
            
            
            return retVal;
        }
    }
}
