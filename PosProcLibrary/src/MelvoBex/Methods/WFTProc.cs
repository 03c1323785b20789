/*
 * Sends sale, status-query and refund requests to a payment gateway as signed XML over HTTP POST,
 * and maps the XML replies onto a PosO2OResponse. Each public entry point picks a merchant id and
 * signing key, preferring the request's own values and falling back to AppSettings. It checks the
 * required request fields, fills a Hashtable of parameters and signs it with createSign.
 * Utils.toXml serialises the table and call posts it. getResponse flattens the reply into a
 * name-to-text table, which is then checked for status and result_code, passed through verifySign
 * and copied into the response. Callers get ResultCode_Sucess, ResultCode_Paying or
 * ResultCode_Error back, with a human-readable message in res.ReturnMsg.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Web;
using System.IO;
using System.Text;
using System.Net;
using MelvoBex.Methods;
using PosProcLibrary.Data;
using PosProcLibrary.Utils;
using swiftpass.utils;
using Newtonsoft.Json;

namespace MelvoBex.Methods
{
      /// <summary>
      /// Every member is static and no per-call data is kept between calls; the public fields are
      /// static but not const or readonly, so code that reassigns one changes it for every later
      /// caller in the process.
      /// </summary>
      public  class WFTProc
    {
          /// <summary>
          /// Values sent as the "service" parameter; sale, query and refund each send exactly one
          /// of these, and the value is part of the signed string.
          /// </summary>
          public static string FuncCode_Sale = "unified.trade.micropay";
          public static string FuncCode_Query ="unified.trade.query";
          public static string FuncCode_Refund ="unified.trade.refund";


          /// <summary>
          /// AppSettings keys read on every call. The URL comes only from configuration, while the
          /// key and merchant id from configuration are used only when the request leaves its own
          /// value empty.
          /// </summary>
          public static string CONFIG_WEIFT_URL = "WEIFT_URL";
          public static  string CONFIG_WEIFT_KEY = "WEIFT_KEY";
          public static string CONFIG_WEIFT_MchId = "WEIFT_MCHID";

          /// <summary>
          /// Integer results returned by sale, query and refund. Paying is neither success nor
          /// failure: sale returns it when the reply carries a true need_query flag, and query
          /// returns it when trade_state is USERPAYING.
          /// </summary>
          public static int ResultCode_Sucess = 0;
          public static int ResultCode_Paying = 1;
          public static int ResultCode_Error = -1;

          /// <summary>
          /// Success text is written into both ReturnMsg and TradeState by sale and query; the
          /// paying text goes into ReturnMsg when ResultCode_Paying is returned.
          /// </summary>
          public static string ResultMsg_Success = "消费成功";
          public static string ResultMsg_Paying = "正在付款中";

          /// <summary>
          /// Field names passed with req.Req_Work.ShopId to CommonUtils.GetReqStr; sale and refund
          /// build the "body" parameter from the two values it returns.
          /// </summary>
          public static string Config_Field_FDBH="FDBH";                //分店编号
          public static string Config_Field_FDMC="FDMC";                //分店名称

          /// <summary>
          /// Wrapper strings passed with req.Req_Work.Desc to CommonUtils.standString; whatever
          /// that call returns is sent unchanged as the "goods_detail" parameter.
          /// </summary>
          public static string GoodDetail_Start="{\"goods_detail\":";
          public static string GoodDetail_End ="}";

          #region 销售
          /// <summary>
          /// 威富通付款
          /// </summary>
          /// <returns></returns>
          public static int sale(PosO2ORequest req, out PosO2OResponse res)
          {
              // IniData immediately replaces this object with a defaulted one, and a further new
              // PosO2OResponse replaces that one again before any field is written, so early error
              // returns carry only ReturnMsg on a freshly constructed response.
              res = new PosO2OResponse();
              IniData(out res);

              string loc = "[威富通] <付款>";
              CommonUtils.WriteVELLAVANLog((int)ELogLevel.DETAIL, req.Req_Work.PosId, req.Req_Base.LogPath, loc + "<2.3.0>执行功能:付款[Sale] ");

              // Used by call only inside its log lines, so each logged request can be matched to
              // its merchant order number.
              string loc1 = req.Req_Work.OutTradeNo;

              res = new PosO2OResponse();

              // These three receive call's out values: the reply body, the HTTP status code and
              // the exception message, if any.
              string r;
              int returnCode;
              string errorMsg = String.Empty;
              string desc = "";
              CommonUtils.WriteVELLAVANLog((int)ELogLevel.DETAIL, req.Req_Work.PosId, req.Req_Base.LogPath, loc + "<2.3.1.1> [准备加载数据_loadCfg] ");
              // Fresh nonce for nonce_str on every call; since it is signed, two identical sales
              // still produce different signatures.
              string sRandom = Utils.random();
           

              string sCfgMchId = "";
              string sCfgKey = "";
              string sCfgUrl = "";

              string sRealCid = "";
              string sRealKey = "";


              // Fixed address sent as mch_create_ip; it takes no part in choosing the endpoint.
              string mch_create_ip = "127.0.0.1";

              string sFDBH = "";
              string sFDMC = "";
              string sDetail = "";

              string sDesc = "";

              #region 判断参数是否正确
              // Merchant id and key are resolved separately. For example, with Mch_Id empty and
              // Key_o2o set, the id comes from WEIFT_MCHID and the key from the request; a null or
              // empty request value always falls back to AppSettings, which may itself return null
              // for a missing key.
              string client_Mch_Id = req.Req_Base.Mch_Id;
              sRealKey = req.Req_Base.Key_o2o;
              sCfgUrl = System.Configuration.ConfigurationManager.AppSettings[CONFIG_WEIFT_URL];
              sCfgKey = System.Configuration.ConfigurationManager.AppSettings[CONFIG_WEIFT_KEY];
              sCfgMchId = System.Configuration.ConfigurationManager.AppSettings[CONFIG_WEIFT_MchId];

              sRealCid = client_Mch_Id;           //先用客户端的
              if (string.IsNullOrEmpty(client_Mch_Id))
              {
                  sRealCid = sCfgMchId;                     //再用全局配置文件的
              }
              string sRealKey_A = sRealKey;

              if (string.IsNullOrEmpty(sRealKey))
              {
                  sRealKey_A = sCfgKey;
              }

              // Checks run in a fixed order: merchant id, key, URL, buyer code, amount, order
              // number. The first failure returns ResultCode_Error with its description prefixed
              // by "失败", before any network traffic. The first ReturnMsg assignment is overwritten
              // by the prefixed one.
              if (string.IsNullOrEmpty(sRealCid))
              {
      
                  desc = "支付帐户为空";
                  res.ReturnMsg = desc;
                  res.ReturnMsg = "失败" + desc;
                  CommonUtils.WriteVELLAVANLog((int)ELogLevel.DETAIL, req.Req_Work.PosId, req.Req_Base.LogPath, loc + "<2.3.2.5.5.2.4.5>[支付失败 返回] " + res.ReturnMsg);
                  return ResultCode_Error;
              }

              if (string.IsNullOrEmpty(sRealKey_A))
              {

                  desc = "支付Key为空";
                  res.ReturnMsg = desc;
                  res.ReturnMsg = "失败" + desc;
                  CommonUtils.WriteVELLAVANLog((int)ELogLevel.DETAIL, req.Req_Work.PosId, req.Req_Base.LogPath, loc + "<2.3.2.5.5.2.4.6>[支付失败 返回] " + res.ReturnMsg);
                  return ResultCode_Error;
              }

              // Only the configured URL is checked; there is no request-level URL, so a missing
              // WEIFT_URL setting fails every call.
              if (string.IsNullOrEmpty(sCfgUrl))
              {

                  desc = "支付地址为空";
                  res.ReturnMsg = desc;
                  res.ReturnMsg = "失败" + desc;
                  CommonUtils.WriteVELLAVANLog((int)ELogLevel.DETAIL, req.Req_Work.PosId, req.Req_Base.LogPath, loc + "<2.3.2.5.5.2.4.7>[支付失败 返回] " + res.ReturnMsg);
                  return ResultCode_Error;
              }


              // BuyerCode is sent as auth_code; only null or empty is rejected here, with no
              // format check.
              if (string.IsNullOrEmpty(req.Req_Work.BuyerCode))
              {

                  desc = "支付码为空";
                  res.ReturnMsg = desc;
                  res.ReturnMsg = "失败" + desc;
                  CommonUtils.WriteVELLAVANLog((int)ELogLevel.DETAIL, req.Req_Work.PosId, req.Req_Base.LogPath, loc + "<2.3.2.5.5.2.4.8>[支付失败 返回] " + res.ReturnMsg);
                  return ResultCode_Error;
              }


              // TotalFee is only checked for emptiness here; its numeric conversion happens later
              // in CommonUtils.StringToMoney.
              if (string.IsNullOrEmpty(req.Req_Work.TotalFee))
              {

                  desc = "付款金额为空";
                  res.ReturnMsg = desc;
                  res.ReturnMsg = "失败" + desc;
                  CommonUtils.WriteVELLAVANLog((int)ELogLevel.DETAIL, req.Req_Work.PosId, req.Req_Base.LogPath, loc + "<2.3.2.5.5.2.4.9>[支付失败 返回] " + res.ReturnMsg);
                  return ResultCode_Error;
              }


              if (string.IsNullOrEmpty(req.Req_Work.OutTradeNo))
              {

                  desc = "线下订单号为空";
                  res.ReturnMsg = desc;
                  res.ReturnMsg = "失败" + desc;
                  CommonUtils.WriteVELLAVANLog((int)ELogLevel.DETAIL, req.Req_Work.PosId, req.Req_Base.LogPath, loc + "<2.3.2.5.5.2.4.10>[支付失败 返回] " + res.ReturnMsg);
                  return ResultCode_Error;
              }

              // Builds "body" from the two shop values: null results from GetReqStr are turned
              // into empty strings first. With both set, for example "A01" and "East", body
              // becomes "分店:A01 East". With only the second, it becomes "East". With neither, it
              // stays empty and createSign then leaves body out of the signed string.
              sFDBH = ""; sFDMC = ""; sDetail = "";
              sFDBH = CommonUtils.GetReqStr(req.Req_Work.ShopId, Config_Field_FDBH, false);
              sFDMC = CommonUtils.GetReqStr(req.Req_Work.ShopId, Config_Field_FDMC, false);
              if (string.IsNullOrEmpty(sFDBH))
              {
                  sFDBH = "";
              }
              if (string.IsNullOrEmpty(sFDMC))
              {
                  sFDMC = "";
              }
              if (!string.IsNullOrEmpty(sFDBH))
              {
                  sDetail = "分店:" + sFDBH + " ";
              }
              if (!string.IsNullOrEmpty(sFDMC))
              {
                  sDetail += sFDMC;
              }

              //降json数据解析
              sDesc = "";
              // An empty result here is likewise skipped by createSign, while still being handed
              // to Utils.toXml with the other parameters.
              sDesc = CommonUtils.standString(req.Req_Work.Desc, GoodDetail_Start, GoodDetail_End);

              #endregion

              // The key is deliberately written as *** so the signing secret never reaches the
              // log, while the resolved merchant id and URL are logged in full.
              CommonUtils.WriteVELLAVANLog((int)ELogLevel.DETAIL, req.Req_Work.PosId, req.Req_Base.LogPath, loc + "<2.3.1.1> [准备组织串]  配置中的MchId[ " + sRealCid + " ]  配置中的KEY[ ***]  配置中的Url[ " + sCfgUrl + " ]  随机数[ " + sRandom + " ]  sDesc:" + sDesc);
              // Hashtable.Add throws ArgumentException on a duplicate key, so each name may be
              // added only once; "sign" is added only after the signature is computed.
              Hashtable parameters = new Hashtable();
              parameters.Add("auth_code", req.Req_Work.BuyerCode);
              parameters.Add("out_trade_no", req.Req_Work.OutTradeNo);
              parameters.Add("body", sDetail);
              parameters.Add("goods_detail", sDesc);
              parameters.Add("op_shop_id", req.Req_Work.PosId);
              // total_fee is whatever CommonUtils.StringToMoney returns for the TotalFee text,
              // rendered with ToString; the same conversion is used by refund.
              parameters.Add("total_fee", CommonUtils.StringToMoney(req.Req_Work.TotalFee).ToString());
              parameters.Add("mch_create_ip", mch_create_ip);
              parameters.Add("service", FuncCode_Sale);
              parameters.Add("mch_id", sRealCid);
              parameters.Add("nonce_str", sRandom);

              // Must run after every other parameter is in the table and before "sign" is added,
              // because createSign signs exactly the entries present at this moment; adding a
              // parameter afterwards would send a value the signature does not cover.
              string sign = createSign(req.Req_Work.PosId, req.Req_Base.LogPath, parameters, sRealKey_A);

              CommonUtils.WriteVELLAVANLog((int)ELogLevel.DETAIL, req.Req_Work.PosId, req.Req_Base.LogPath, loc + "<2.3.1.2> MD5签名串[" + sign + "]");
              parameters.Add("sign", sign);
              // Despite the variable name this is the XML request body, which call posts to
              // sCfgUrl.
              string reqUrl = Utils.toXml(parameters);

              CommonUtils.WriteVELLAVANLog((int)ELogLevel.DETAIL, req.Req_Work.PosId, req.Req_Base.LogPath, loc + "<2.3.2.3.1>准备向威富通请求 XML：" + reqUrl);

              // call returns false for any exception, including an HTTP error status, which
              // HttpWebRequest reports by throwing; in that case r is empty and errorMsg holds the
              // exception text.
              Boolean result = call(req.Req_Work.PosId, req.Req_Base.LogPath, loc1, sCfgUrl, reqUrl, out r, out returnCode, out errorMsg);

              CommonUtils.WriteVELLAVANLog((int)ELogLevel.DETAIL, req.Req_Work.PosId, req.Req_Base.LogPath, loc + "<2.3.2.2>威富通回复  状态[" + returnCode + "]  返回值[" + result + "]  提示[" + errorMsg + "]  返回XML " + r);
              CommonUtils.WriteVELLAVANLog((int)ELogLevel.DETAIL, req.Req_Work.PosId, req.Req_Base.LogPath, loc + "<2.3.2.3> 下一步:判断返回值");
              if (result)
              {
                  CommonUtils.WriteVELLAVANLog((int)ELogLevel.DETAIL, req.Req_Work.PosId, req.Req_Base.LogPath, loc + "<2.3.2.5.1> 返回值:成功 [ " + result + "]  再具体处理");
                  // Turns the reply into a table of top-level element names to their text; every
                  // later read uses string keys from this table, and a missing key yields null.
                  Hashtable nameValues = getResponse(r);
                  CommonUtils.WriteVELLAVANLog((int)ELogLevel.DETAIL, req.Req_Work.PosId, req.Req_Base.LogPath, loc + "<2.3.2.5.2> 处理返回");

                  // need_query is checked before status and before the signature. A true value
                  // returns ResultCode_Paying at once, and the caller is then expected to follow
                  // up with query; a false or absent value continues with the normal status
                  // checks.
                  if (nameValues.Contains("need_query")) //不为null，而且结果是要查询
                  {
                      CommonUtils.WriteVELLAVANLog((int)ELogLevel.DETAIL, req.Req_Work.PosId, req.Req_Base.LogPath, loc + "<2.3.2.5.3.1> 读一下[ need_query ]");
                      string sNeedQuery = "";
                      sNeedQuery = (string)nameValues["need_query"];
                      // How the text is interpreted is left to CommonUtils.StandStrToBool; only
                      // its boolean result decides whether to return Paying.
                      bool ret_value = CommonUtils.StandStrToBool(sNeedQuery);
                      CommonUtils.WriteLog("是否需要查询：" + sNeedQuery);
                      if (ret_value)
                      {
                          res.ReturnMsg = ResultMsg_Paying;
                          CommonUtils.WriteVELLAVANLog((int)ELogLevel.DETAIL, req.Req_Work.PosId, req.Req_Base.LogPath, loc + "<2.3.2.5.3.2> 需要再查 返回  提示:[ " + res.ReturnMsg + " " + (string)nameValues["err_msg"] + " ]");
                          return ResultCode_Paying;
                      }
                  }
                  
                  
                  
                  
                  string res_code = "";
                  string sVer = "";
                  string sCharset = "";

                  sVer = (string)nameValues["version"];
                  sCharset = (string)nameValues["charset"];
                  res_code = (string)nameValues["status"];
                  string sRes_Result_Code = "";
                  string sTrade_Type = "";
                  string sTransaction_Id = "";
                  string sOut_Transaction_Id = "";
                  string sOut_Trade_No = "";
                  string sTime_End = "";
                  int iPay_Result = -1;
                  int iTotal_Fee = 0;
                  int iCoupon_Fee = 0;

                  CommonUtils.WriteVELLAVANLog((int)ELogLevel.DETAIL, req.Req_Work.PosId, req.Req_Base.LogPath, loc + "<2.3.2.5.5.1> 请求的结果：" + res_code);
                  // status "0" is the outer, transport-level result; only then are result_code and
                  // the business fields read. Any other status returns an error carrying the
                  // reply's "message" element.
                  if (((string)nameValues["status"]).Equals("0"))
                  {
                      sRes_Result_Code = (string)nameValues["result_code"];

                      CommonUtils.WriteVELLAVANLog((int)ELogLevel.DETAIL, req.Req_Work.PosId, req.Req_Base.LogPath, loc + "<2.3.2.5.5.2.1> 业务结果码：" + sRes_Result_Code);
                      string Res_Mch_Id = (string)nameValues["mch_id"];

                      string Res_Nonce_Str = (string)nameValues["nonce_str"];
                      string Res_Sign = (string)nameValues["sign"];
                      // Recomputes the signature over every field of the reply with the same key
                      // used for the request; a mismatch or missing sign fails the sale before any
                      // amount or id is copied into res.
                      if (!verifySign(req.Req_Work.PosId, req.Req_Base.LogPath, nameValues, sRealKey_A))
                      {
                          res.ReturnMsg = "失败签名校验错误";
                          CommonUtils.WriteVELLAVANLog((int)ELogLevel.DETAIL, req.Req_Work.PosId, req.Req_Base.LogPath, loc + "<2.3.2.5.5.2.4.1>[支付失败 返回] " + res.ReturnMsg);
                          return ResultCode_Error;
                      }
                      // result_code "0" is the business-level success; anything else returns an
                      // error built from err_code followed by err_msg.
                      if (((string)nameValues["result_code"]).Equals("0"))
                      {
                          CommonUtils.WriteVELLAVANLog((int)ELogLevel.DETAIL, req.Req_Work.PosId, req.Req_Base.LogPath, loc + "<2.3.2.5.5.2.2> 当状态为0时 处理结果 ");
                          res.ReturnMsg = ResultMsg_Success;
                          sTrade_Type = (string)nameValues["trade_type"];
                          // pay_result is parsed with int.Parse, so a missing or non-numeric value
                          // throws FormatException or ArgumentNullException; the parsed value is
                          // only written to the log.
                          iPay_Result = int.Parse((string)nameValues["pay_result"]);
                          sTransaction_Id = (string)nameValues["transaction_id"];
                          sOut_Transaction_Id = (string)nameValues["out_transaction_id"];
                          sOut_Trade_No = (string)nameValues["out_trade_no"];

                          // Net amount is total minus coupon. For example, total_fee 1000 and
                          // coupon_fee 200 give ActTotalFee 800 and CouponFee 200; without a
                          // coupon_fee element, coupon counts as 0 and ActTotalFee equals
                          // total_fee.
                          iTotal_Fee = int.Parse((string)nameValues["total_fee"]);
                          if (nameValues.Contains("coupon_fee"))
                          {
                              iCoupon_Fee = int.Parse((string)nameValues["coupon_fee"]);
                          }
                          else
                          {
                              iCoupon_Fee = 0;
                          }

                          sTime_End = (string)nameValues["time_end"];

                          // Shop-side coupon is always reported as 0, and the refund fields are
                          // cleared because this response describes a payment.
                          res.ActTotalFee = iTotal_Fee - iCoupon_Fee;
                          res.CouponFee = iCoupon_Fee;
                          res.CouponFee_Shop = 0;
                          res.OutRefundNo = "";
                          // OutTradeNo and TransactionId come from the gateway reply, not from the
                          // request, so they show what the gateway actually recorded.
                          res.OutTradeNo = sOut_Trade_No;
                          res.QrString = "";
                          res.RBytes = null;
                          res.RefundId = "";
                          res.ReturnMsg = ResultMsg_Success;
                          res.TradeState = ResultMsg_Success;
                          res.TransactionId = sTransaction_Id;
                          res.UserId = ""; 

                          CommonUtils.WriteVELLAVANLog((int)ELogLevel.DETAIL, req.Req_Work.PosId, req.Req_Base.LogPath, loc + "<2.3.2.5.5.2.3> [支付成功 返回] Trade_type[" + sTrade_Type + "]  Pay_result[" + iPay_Result + "]  Transaction_id[" + sTransaction_Id + "]  Out_transaction_id[" + sOut_Transaction_Id + "]  Out_trade_no[" + sOut_Trade_No + "]  Total_fee[" + iTotal_Fee + "]  Coupon_fee[" + iCoupon_Fee + "]  返回实付[" + res.ActTotalFee + "] Time_end[" + sTime_End + "] ");
                          return ResultCode_Sucess;
                      }
                      else
                      {
                          res.ReturnMsg = "失败Code=" + (string)nameValues["err_code"] + (string)nameValues["err_msg"];
                          CommonUtils.WriteVELLAVANLog((int)ELogLevel.DETAIL, req.Req_Work.PosId, req.Req_Base.LogPath, loc + "<2.3.2.5.5.2.4.1>[支付失败 返回] " + res.ReturnMsg);
                          return ResultCode_Error;
                      }
                  }
                  else
                  {
                      res.ReturnMsg = "失败" + (string)nameValues["message"];
                      CommonUtils.WriteVELLAVANLog((int)ELogLevel.DETAIL, req.Req_Work.PosId, req.Req_Base.LogPath, loc + "<2.3.2.5.5.2.4.2>[支付失败 返回] " + res.ReturnMsg);
                      return ResultCode_Error;
                  }

              }
              else //不成功
              {
                  // Transport failure path: errorMsg is the exception message from call, prefixed
                  // with "失败"; no reply XML is parsed.
                  res.ReturnMsg = errorMsg;
                  res.ReturnMsg = "失败" + errorMsg;
                  CommonUtils.WriteVELLAVANLog((int)ELogLevel.DETAIL, req.Req_Work.PosId, req.Req_Base.LogPath, loc + "<2.3.2.5.5.2.4.3>[支付失败 返回] " + res.ReturnMsg);
                  return ResultCode_Error;
              }
          }

          #endregion

          #region 查询
          /// <summary>
          /// Asks the gateway for the state of an earlier order identified by OutTradeNo. It uses
          /// the same id, key and URL resolution as sale, but needs no buyer code or amount. The
          /// signed request carries only service, mch_id, out_trade_no and nonce_str. The reply's
          /// trade_state decides between success, still paying and failure.
          /// </summary>
          public static int query(PosO2ORequest req, out PosO2OResponse res)
          {
              res = new PosO2OResponse();
              IniData(out res);

              string loc = "[威富通] <查询>";
              CommonUtils.WriteVELLAVANLog((int)ELogLevel.DETAIL, req.Req_Work.PosId, req.Req_Base.LogPath, loc + "<2.3.0>执行功能:付款[query] ");

              // Passed to call only so its log lines show which order was queried.
              string loc1 = req.Req_Work.OutTradeNo;

              res = new PosO2OResponse();

              string r;
              int returnCode;
              string errorMsg = String.Empty;
              string desc = "";
              // New nonce per query, so repeated polling of the same order never sends an
              // identical signed message twice.
              string sRandom = Utils.random();


              string sCfgMchId = "";
              string sCfgKey = "";
              string sCfgUrl = "";

              string sRealCid = "";
              string sRealKey = "";



              #region 判断参数是否正确
              // Same fallback rule as sale: a non-empty request value wins, otherwise the
              // AppSettings value is used for the merchant id and the key independently.
              string client_Mch_Id = req.Req_Base.Mch_Id;
              sRealKey = req.Req_Base.Key_o2o;
              sCfgUrl = System.Configuration.ConfigurationManager.AppSettings[CONFIG_WEIFT_URL];
              sCfgKey = System.Configuration.ConfigurationManager.AppSettings[CONFIG_WEIFT_KEY];
              sCfgMchId = System.Configuration.ConfigurationManager.AppSettings[CONFIG_WEIFT_MchId];

              sRealCid = client_Mch_Id;           //先用客户端的
              if (string.IsNullOrEmpty(client_Mch_Id))
              {
                  sRealCid = sCfgMchId;                     //再用全局配置文件的
              }
              string sRealKey_A = sRealKey;

              if (string.IsNullOrEmpty(sRealKey))
              {
                  sRealKey_A = sCfgKey;
              }

              // Only four preconditions apply here: merchant id, key, URL and order number,
              // checked in that order, each failing with ResultCode_Error before any request is
              // sent.
              if (string.IsNullOrEmpty(sRealCid))
              {

                  desc = "支付帐户为空";
                  res.ReturnMsg = desc;
                  res.ReturnMsg = "失败" + desc;
                  CommonUtils.WriteVELLAVANLog((int)ELogLevel.DETAIL, req.Req_Work.PosId, req.Req_Base.LogPath, loc + "<2.3.2.5.5.2.4.5>[支付失败 返回] " + res.ReturnMsg);
                  return ResultCode_Error;
              }

              if (string.IsNullOrEmpty(sRealKey_A))
              {

                  desc = "支付Key为空";
                  res.ReturnMsg = desc;
                  res.ReturnMsg = "失败" + desc;
                  CommonUtils.WriteVELLAVANLog((int)ELogLevel.DETAIL, req.Req_Work.PosId, req.Req_Base.LogPath, loc + "<2.3.2.5.5.2.4.6>[支付失败 返回] " + res.ReturnMsg);
                  return ResultCode_Error;
              }

              if (string.IsNullOrEmpty(sCfgUrl))
              {

                  desc = "支付地址为空";
                  res.ReturnMsg = desc;
                  res.ReturnMsg = "失败" + desc;
                  CommonUtils.WriteVELLAVANLog((int)ELogLevel.DETAIL, req.Req_Work.PosId, req.Req_Base.LogPath, loc + "<2.3.2.5.5.2.4.7>[支付失败 返回] " + res.ReturnMsg);
                  return ResultCode_Error;
              }


              if (string.IsNullOrEmpty(req.Req_Work.OutTradeNo))
              {

                  desc = "线下订单号为空";
                  res.ReturnMsg = desc;
                  res.ReturnMsg = "失败" + desc;
                  CommonUtils.WriteVELLAVANLog((int)ELogLevel.DETAIL, req.Req_Work.PosId, req.Req_Base.LogPath, loc + "<2.3.2.5.5.2.4.10>[支付失败 返回] " + res.ReturnMsg);
                  return ResultCode_Error;
              }


              #endregion

              CommonUtils.WriteVELLAVANLog((int)ELogLevel.DETAIL, req.Req_Work.PosId, req.Req_Base.LogPath, loc + "<2.3.1.1> [准备组织串]  配置中的MchId[ " + sRealCid + " ]  配置中的KEY[ ***]  配置中的Url[ " + sCfgUrl + " ]  随机数[ " + sRandom + " ] ");
              // Only four fields go into the signed query; createSign skips any that are empty.
              Hashtable parameters = new Hashtable();
              parameters.Add("service", FuncCode_Query);
              parameters.Add("mch_id", sRealCid);

              parameters.Add("out_trade_no", req.Req_Work.OutTradeNo);
              parameters.Add("nonce_str", sRandom);
              string sign = createSign(req.Req_Work.PosId, req.Req_Base.LogPath, parameters, sRealKey_A);

              CommonUtils.WriteVELLAVANLog((int)ELogLevel.DETAIL, req.Req_Work.PosId, req.Req_Base.LogPath, loc + "<2.3.1.2> MD5签名串[" + sign + "]");
              parameters.Add("sign", sign);

              string reqUrl = Utils.toXml(parameters);


              CommonUtils.WriteVELLAVANLog((int)ELogLevel.DETAIL, req.Req_Work.PosId, req.Req_Base.LogPath, loc + "<2.3.2.3.1>准备向威富通请求 XML：" + reqUrl);

              // Same transport contract as in sale: false means no usable reply, and errorMsg
              // carries the reason.
              Boolean result = call(req.Req_Work.PosId, req.Req_Base.LogPath, loc1, sCfgUrl, reqUrl, out r, out returnCode, out errorMsg);
              CommonUtils.WriteVELLAVANLog((int)ELogLevel.DETAIL, req.Req_Work.PosId, req.Req_Base.LogPath, loc + "<2.3.2.2>威富通回复  状态[" + returnCode + "]  返回值[" + result + "]  提示[" + errorMsg + "]  返回XML " + r);
              if (result)
              {
                  CommonUtils.WriteVELLAVANLog((int)ELogLevel.DETAIL, req.Req_Work.PosId, req.Req_Base.LogPath, loc + "<2.3.2.5.1> 返回值:成功 [ " + result + "]  再具体处理");
                  Hashtable nameValues = getResponse(r);


                  string version = "";
                  string charset = "";
                  string res_code = "";

                  string sRes_Result_Code = "";
                  string sTrade_State = "";
                  string sTrade_Type = "";
                  string sTransaction_Id = "";
                  string sOut_Transaction_Id = "";
                  string sOut_Trade_No = "";
                  string sTime_End = "";
                  int iPay_Result = -1;
                  int iTotal_Fee = 0;
                  int iCoupon_Fee = 0;

                  version = (string)nameValues["version"];
                  charset = (string)nameValues["charset"];
                  res_code = (string)nameValues["status"];

                  CommonUtils.WriteVELLAVANLog((int)ELogLevel.DETAIL, req.Req_Work.PosId, req.Req_Base.LogPath, loc + "<2.3.2.5.2> 处理返回");
                  // Outer status must be "0" before the business fields are trusted; otherwise the
                  // reply's "message" element becomes the error text.
                  if (((string)nameValues["status"]).Equals("0"))
                  {
                      sRes_Result_Code = (string)nameValues["result_code"];

                      CommonUtils.WriteVELLAVANLog((int)ELogLevel.DETAIL, req.Req_Work.PosId, req.Req_Base.LogPath, loc + "<2.3.2.5.5.2.1> 业务结果码：" + sRes_Result_Code);
                      string Res_Mch_Id = (string)nameValues["mch_id"];

                      string Res_Nonce_Str = (string)nameValues["nonce_str"];
                      string Res_Sign = (string)nameValues["sign"];
                      // Signature check comes before result_code and trade_state are acted on, so
                      // a forged or altered reply never reports success.
                      if (!verifySign(req.Req_Work.PosId, req.Req_Base.LogPath, nameValues, sRealKey_A))
                      {
                          res.ReturnMsg = "失败签名校验错误";
                          CommonUtils.WriteVELLAVANLog((int)ELogLevel.DETAIL, req.Req_Work.PosId, req.Req_Base.LogPath, loc + "<2.3.2.5.5.2.4.3>[支付失败 返回] " + res.ReturnMsg);
                          return ResultCode_Error;
                      }
                      if (((string)nameValues["result_code"]).Equals("0"))
                      {
                          sTrade_State = (string)nameValues["trade_state"];
                          // Three-way outcome on trade_state: SUCCESS fills the response and
                          // returns success, USERPAYING returns ResultCode_Paying so the caller
                          // can poll again, and any other state returns an error whose message is
                          // "失败" followed by that state text.
                          if (((string)nameValues["trade_state"]).Equals("SUCCESS"))
                          {
                              res.ReturnMsg = ResultMsg_Success;
                              sTrade_Type = (string)nameValues["trade_type"];
                              CommonUtils.WriteVELLAVANLog((int)ELogLevel.DETAIL, req.Req_Work.PosId, req.Req_Base.LogPath, loc + "<2.3.2.5.5.2.2> 当状态为0时 处理结果 ");
                              sTransaction_Id = (string)nameValues["transaction_id"];
                              sOut_Transaction_Id = (string)nameValues["out_transaction_id"];
                              sOut_Trade_No = (string)nameValues["out_trade_no"];

                              // Same arithmetic as a sale: for example total_fee 500 with
                              // coupon_fee 50 gives ActTotalFee 450; total_fee must be present and
                              // numeric or int.Parse throws.
                              iTotal_Fee = int.Parse((string)nameValues["total_fee"]);
                              if (nameValues.Contains("coupon_fee"))
                              {
                                  iCoupon_Fee = int.Parse((string)nameValues["coupon_fee"]);
                              }
                              else
                              {
                                  iCoupon_Fee = 0;
                              }

                              sTime_End = (string)nameValues["time_end"];
                              // The response is filled from the reply the same way sale fills it,
                              // so a successful query and a successful sale look alike to the
                              // caller.
                              res.ActTotalFee = iTotal_Fee - iCoupon_Fee;
                              res.CouponFee = iCoupon_Fee;
                              res.CouponFee_Shop = 0;
                              res.OutRefundNo = "";
                              res.OutTradeNo = sOut_Trade_No;
                              res.QrString = "";
                              res.RBytes = null;
                              res.RefundId = "";
                              res.ReturnMsg = ResultMsg_Success;
                              res.TradeState = ResultMsg_Success;
                              res.TransactionId = sTransaction_Id;
                              res.UserId = "";
                              
                              CommonUtils.WriteVELLAVANLog((int)ELogLevel.DETAIL, req.Req_Work.PosId, req.Req_Base.LogPath, loc + "<2.3.2.5.5.2.3> [支付成功 返回] Trade_type[" + sTrade_Type + "]  Pay_result[" + iPay_Result + "]  Transaction_id[" + sTransaction_Id + "]  Out_transaction_id[" + sOut_Transaction_Id + "]  Out_trade_no[" + sOut_Trade_No + "]  Total_fee[" + iTotal_Fee + "]  Coupon_fee[" + iCoupon_Fee + "]  实际返回[" + res.ActTotalFee + "] Time_end[" + sTime_End + "] ");
                              return ResultCode_Sucess;
                          }else if (((string)nameValues["trade_state"]).Equals("USERPAYING"))
                          {
                                 // No amount or id is filled on this path; only ReturnMsg changes
                                 // from the defaults, and the log line appends err_msg from the
                                 // reply, which may be null.
                                 res.ReturnMsg = ResultMsg_Paying;
                                 CommonUtils.WriteVELLAVANLog((int)ELogLevel.DETAIL, req.Req_Work.PosId, req.Req_Base.LogPath, loc + "<2.3.2.5.3.2> 需要再查 返回  提示:[ " + res.ReturnMsg + " " + (string)nameValues["err_msg"] + " ]");
                                 return ResultCode_Paying;

                          }
                          else
                          {
                              res.ReturnMsg = "失败" + (string)nameValues["trade_state"];
                              CommonUtils.WriteVELLAVANLog((int)ELogLevel.DETAIL, req.Req_Work.PosId, req.Req_Base.LogPath, loc + "<2.3.2.5.5.2.4.2>[支付失败 返回] " + res.ReturnMsg);
                              return ResultCode_Error;
                          }
                      }
                      else
                      {
                          // result_code other than "0" on a query reports only err_msg; sale, by
                          // contrast, puts err_code in front of err_msg.
                          res.ReturnMsg = "失败" + (string)nameValues["err_msg"];
                          CommonUtils.WriteVELLAVANLog((int)ELogLevel.DETAIL, req.Req_Work.PosId, req.Req_Base.LogPath, loc + "<2.3.2.5.5.2.4.3>[支付失败 返回] " + res.ReturnMsg);
                          return ResultCode_Error;
                      }
                  }
                  else
                  {
                      res.ReturnMsg = "失败" + (string)nameValues["message"];
                      CommonUtils.WriteVELLAVANLog((int)ELogLevel.DETAIL, req.Req_Work.PosId, req.Req_Base.LogPath, loc + "<2.3.2.5.5.2.4.4>[支付失败 返回] " + res.ReturnMsg);
                      return ResultCode_Error;
                  }

              }
              else //返回值
              {
                  // call failed, so only the exception text is available; the reply was never
                  // parsed.
                  res.ReturnMsg = "失败" + errorMsg;
                  CommonUtils.WriteVELLAVANLog((int)ELogLevel.DETAIL, req.Req_Work.PosId, req.Req_Base.LogPath, loc + "<2.3.2.5.5.2.4.4>[支付失败 返回] " + res.ReturnMsg);
                  return ResultCode_Error;
              }
          }
#endregion

          #region 退款
          /// <summary>
          /// 威富通退款
          /// </summary>
          /// <returns></returns>
          public static int refund(PosO2ORequest req, out PosO2OResponse res)
          {
              // Refunds an earlier payment, identified by TransactionId_Old and OutTradeNo_Old,
              // under the new number in OutTradeNo. Validation matches sale except that no buyer
              // code is needed. Only the merchant id, key, URL, amount and new number are
              // required; the two old identifiers are not checked. The reply's result_code is read
              // before its signature is verified.
              res = new PosO2OResponse();
              IniData(out res);

              string loc = "[威富通] <付款>";
              CommonUtils.WriteVELLAVANLog((int)ELogLevel.DETAIL, req.Req_Work.PosId, req.Req_Base.LogPath, loc + "<2.3.0>执行功能:退款[refund] ");

              // Used only for call's log lines; in a refund this is the new refund number, which
              // is also sent as out_refund_no.
              string loc1 = req.Req_Work.OutTradeNo;

              res = new PosO2OResponse();

              string r;
              int returnCode;
              string errorMsg = String.Empty;
              string desc = "";
              CommonUtils.WriteVELLAVANLog((int)ELogLevel.DETAIL, req.Req_Work.PosId, req.Req_Base.LogPath, loc + "<2.3.1.1> [准备加载数据_loadCfg] ");
              // Fresh nonce for this refund's signed request.
              string sRandom = Utils.random();


              string sCfgMchId = "";
              string sCfgKey = "";
              string sCfgUrl = "";

              string sRealCid = "";
              string sRealKey = "";

              string sFDBH = "";
              string sFDMC = "";
              string sDetail = "";
              string sDesc = "";

              #region 判断参数是否正确
              // Same precedence as sale and query: request values first, AppSettings as fallback,
              // chosen separately for the merchant id and the key.
              string client_Mch_Id = req.Req_Base.Mch_Id;
              sRealKey = req.Req_Base.Key_o2o;
              sCfgUrl = System.Configuration.ConfigurationManager.AppSettings[CONFIG_WEIFT_URL];
              sCfgKey = System.Configuration.ConfigurationManager.AppSettings[CONFIG_WEIFT_KEY];
              sCfgMchId = System.Configuration.ConfigurationManager.AppSettings[CONFIG_WEIFT_MchId];

              sRealCid = client_Mch_Id;           //先用客户端的
              if (string.IsNullOrEmpty(client_Mch_Id))
              {
                  sRealCid = sCfgMchId;                     //再用全局配置文件的
              }
              string sRealKey_A = sRealKey;

              if (string.IsNullOrEmpty(sRealKey))
              {
                  sRealKey_A = sCfgKey;
              }

              // Checked in order: merchant id, key, URL, amount, order number. Each failure
              // returns ResultCode_Error with a "失败"-prefixed message before anything is sent.
              if (string.IsNullOrEmpty(sRealCid))
              {

                  desc = "支付帐户为空";
                  res.ReturnMsg = desc;
                  res.ReturnMsg = "失败" + desc;
                  CommonUtils.WriteVELLAVANLog((int)ELogLevel.DETAIL, req.Req_Work.PosId, req.Req_Base.LogPath, loc + "<2.3.2.5.5.2.4.5>[退款失败 返回] " + res.ReturnMsg);
                  return ResultCode_Error;
              }

              if (string.IsNullOrEmpty(sRealKey_A))
              {

                  desc = "支付Key为空";
                  res.ReturnMsg = desc;
                  res.ReturnMsg = "失败" + desc;
                  CommonUtils.WriteVELLAVANLog((int)ELogLevel.DETAIL, req.Req_Work.PosId, req.Req_Base.LogPath, loc + "<2.3.2.5.5.2.4.6>[退款失败 返回] " + res.ReturnMsg);
                  return ResultCode_Error;
              }

              if (string.IsNullOrEmpty(sCfgUrl))
              {

                  desc = "支付地址为空";
                  res.ReturnMsg = desc;
                  res.ReturnMsg = "失败" + desc;
                  CommonUtils.WriteVELLAVANLog((int)ELogLevel.DETAIL, req.Req_Work.PosId, req.Req_Base.LogPath, loc + "<2.3.2.5.5.2.4.7>[退款失败 返回] " + res.ReturnMsg);
                  return ResultCode_Error;
              }



              if (string.IsNullOrEmpty(req.Req_Work.TotalFee))
              {

                  desc = "退款金额为空";
                  res.ReturnMsg = desc;
                  res.ReturnMsg = "失败" + desc;
                  CommonUtils.WriteVELLAVANLog((int)ELogLevel.DETAIL, req.Req_Work.PosId, req.Req_Base.LogPath, loc + "<2.3.2.5.5.2.4.9>[退款失败 返回] " + res.ReturnMsg);
                  return ResultCode_Error;
              }


              if (string.IsNullOrEmpty(req.Req_Work.OutTradeNo))
              {

                  desc = "线下订单号为空";
                  res.ReturnMsg = desc;
                  res.ReturnMsg = "失败" + desc;
                  CommonUtils.WriteVELLAVANLog((int)ELogLevel.DETAIL, req.Req_Work.PosId, req.Req_Base.LogPath, loc + "<2.3.2.5.5.2.4.10>[退款失败 返回] " + res.ReturnMsg);
                  return ResultCode_Error;
              }

              // body is built exactly as in sale: shop code prefixed with "分店:" and a space, then
              // the shop name, with empty parts left out.
              sFDBH = ""; sFDMC = ""; sDetail = "";
              sFDBH = CommonUtils.GetReqStr(req.Req_Work.ShopId, Config_Field_FDBH, false);
              sFDMC = CommonUtils.GetReqStr(req.Req_Work.ShopId, Config_Field_FDMC, false);
              if (string.IsNullOrEmpty(sFDBH))
              {
                  sFDBH = "";
              }
              if (string.IsNullOrEmpty(sFDMC))
              {
                  sFDMC = "";
              }
              if (!string.IsNullOrEmpty(sFDBH))
              {
                  sDetail = "分店:" + sFDBH + " ";
              }
              if (!string.IsNullOrEmpty(sFDMC))
              {
                  sDetail += sFDMC;
              }

              //降json数据解析
              sDesc = "";
              sDesc = CommonUtils.standString(req.Req_Work.Desc, GoodDetail_Start, GoodDetail_End);

              #endregion

              CommonUtils.WriteVELLAVANLog((int)ELogLevel.DETAIL, req.Req_Work.PosId, req.Req_Base.LogPath, loc + "<2.3.1.1> [准备组织串]  配置中的MchId[ " + sRealCid + " ]  配置中的KEY[ ***]  配置中的Url[ " + sCfgUrl + " ]  随机数[ " + sRandom + " ]  ShopDetail:" + sDetail + " sDesc:" + sDesc);
              // out_refund_no is the new number, while transaction_id and out_trade_no point at
              // the original payment. If TransactionId_Old or OutTradeNo_Old is null or empty,
              // createSign simply leaves it out of the signature.
              Hashtable parameters = new Hashtable();
              parameters.Add("out_refund_no", req.Req_Work.OutTradeNo);
              parameters.Add("transaction_id", req.Req_Work.TransactionId_Old);
              parameters.Add("out_trade_no", req.Req_Work.OutTradeNo_Old);
              parameters.Add("body", sDetail);
              parameters.Add("goods_detail", sDesc);
              // total_fee and refund_fee are produced from the same TotalFee text, so the refund
              // amount always equals the total stated in the request.
              parameters.Add("total_fee", CommonUtils.StringToMoney(req.Req_Work.TotalFee).ToString());
              parameters.Add("refund_fee", CommonUtils.StringToMoney(req.Req_Work.TotalFee).ToString());
              // The refund channel is fixed to ORIGINAL for every refund; it is part of the signed
              // parameters.
              parameters.Add("refund_channel", "ORIGINAL");
              parameters.Add("mch_create_ip", "127.0.0.1");
              parameters.Add("service", FuncCode_Refund);
              parameters.Add("mch_id", sRealCid);
              parameters.Add("op_user_id", sRealCid);               //按文档解释,应该是不同平台进来的不同ID,现在看来,应该是统一的,要部署时问了商家再看               
              parameters.Add("nonce_str", sRandom);
              
              // Signed only after every parameter, including op_user_id and nonce_str, has been
              // added; "sign" itself is added afterwards.
              string sign = createSign(req.Req_Work.PosId, req.Req_Base.LogPath, parameters, sRealKey_A);
              
              CommonUtils.WriteVELLAVANLog((int)ELogLevel.DETAIL, req.Req_Work.PosId, req.Req_Base.LogPath, loc + "<2.3.1.2> MD5签名串[" + sign + "]");
              parameters.Add("sign", sign);
              string reqUrl = Utils.toXml(parameters);
          
              CommonUtils.WriteVELLAVANLog((int)ELogLevel.DETAIL, req.Req_Work.PosId, req.Req_Base.LogPath, loc + "<2.3.2.3.1>准备向威富通请求 XML：" + reqUrl);

              // Same call contract: a false result means the refund reply was never received, and
              // errorMsg explains why.
              Boolean result = call(req.Req_Work.PosId, req.Req_Base.LogPath, loc1, sCfgUrl, reqUrl, out r, out returnCode, out errorMsg);

              CommonUtils.WriteVELLAVANLog((int)ELogLevel.DETAIL, req.Req_Work.PosId, req.Req_Base.LogPath, loc + "<2.3.2.2>威富通回复  状态[" + returnCode + "]  返回值[" + result + "]  提示[" + errorMsg + "]  返回XML " + r);
              if (result)
              {
                  CommonUtils.WriteVELLAVANLog((int)ELogLevel.DETAIL, req.Req_Work.PosId, req.Req_Base.LogPath, loc + "<2.3.2.5.1> 返回值:成功 [ " + result + "]  再具体处理");
                  // Reply XML flattened into name-to-text pairs; missing elements read back as
                  // null.
                  Hashtable nameValues = getResponse(r);

                  string version = "";
                  string charset = "";
                  string res_code = "";

                  string sRes_Result_Code = "";
                  string sTransaction_Id = "";
                  string sOut_Transaction_Id = "";
                  string sOut_Trade_No = "";
                  string sTime_End = "";
                  string sTrade_Type="";
                  int iRefund_Fee = -1;
                  int iCoupon_Fee = 0;

                  int iPay_Result = -1;
                  
                  version = (string)nameValues["version"];
                  charset = (string)nameValues["charset"];
                  res_code = (string)nameValues["status"];

                  CommonUtils.WriteVELLAVANLog((int)ELogLevel.DETAIL, req.Req_Work.PosId, req.Req_Base.LogPath, loc + "<2.3.2.5.5.1> 请求的结果：" + res_code);
                  // Outer status "0" is required before the refund result is examined; otherwise
                  // the reply's "message" element is reported.
                  if (((string)nameValues["status"]).Equals("0"))
                  {
                      sRes_Result_Code = (string)nameValues["result_code"];

                      CommonUtils.WriteVELLAVANLog((int)ELogLevel.DETAIL, req.Req_Work.PosId, req.Req_Base.LogPath, loc + "<2.3.2.5.5.2.1> 业务结果码：" + sRes_Result_Code);
                      string Res_Mch_Id = (string)nameValues["mch_id"];

                      string Res_Nonce_Str = (string)nameValues["nonce_str"];
                      string Res_Sign = (string)nameValues["sign"];
                      // Unlike sale and query, result_code is tested first and the ids are copied
                      // into res before verifySign runs; a failed check therefore replaces res
                      // through IniData so none of those copied ids leave with the error.
                      if (((string)nameValues["result_code"]).Equals("0"))
                      {
                          CommonUtils.WriteVELLAVANLog((int)ELogLevel.DETAIL, req.Req_Work.PosId, req.Req_Base.LogPath, loc + "<2.3.2.5.5.2.2> 当状态为0时 处理结果 ");
                          res.ReturnMsg = ResultMsg_Success;

                          // Ids are taken from the reply: the original payment's transaction_id
                          // and out_trade_no, plus the gateway's refund_id for this refund.
                          res.TransactionId = (string)nameValues["transaction_id"];                          
                          res.OutTradeNo = (string)nameValues["out_trade_no"];
                          res.OutRefundNo = (string)nameValues["out_refund_no"];
                          res.RefundId = (string)nameValues["refund_id"];
                          if (!verifySign(req.Req_Work.PosId, req.Req_Base.LogPath, nameValues, sRealKey_A))
                          {
                              IniData(out res);
                              res.ReturnMsg = "失败签名校验错误";
                              CommonUtils.WriteVELLAVANLog((int)ELogLevel.DETAIL, req.Req_Work.PosId, req.Req_Base.LogPath, loc + "<2.3.2.5.5.2.4.1>[退款失败 返回] " + res.ReturnMsg);
                              return ResultCode_Error;
                          }

                          // Net refunded amount is refund_fee minus coupon_fee. For example,
                          // refund_fee 1000 and coupon_fee 100 give ActTotalFee 900 and CouponFee
                          // 100; refund_fee must be present and numeric or int.Parse throws.
                          iRefund_Fee = int.Parse((string)nameValues["refund_fee"]);
                          if (nameValues.Contains("coupon_fee"))
                          {
                              iCoupon_Fee = int.Parse((string)nameValues["coupon_fee"]);
                          }
                          else
                          {
                              iCoupon_Fee = 0;
                          }
                          
                          res.ActTotalFee = iRefund_Fee - iCoupon_Fee;
                          res.CouponFee = iCoupon_Fee;
                          res.CouponFee_Shop = 0;
                          res.OutRefundNo = "";
                          res.QrString = "";
                          res.RBytes = null;
                          // A fixed literal is used for TradeState here rather than
                          // ResultMsg_Success, so a successful refund and a successful sale report
                          // different TradeState text.
                          res.TradeState = "交易成功";
                          res.UserId = "";

                          CommonUtils.WriteVELLAVANLog((int)ELogLevel.DETAIL, req.Req_Work.PosId, req.Req_Base.LogPath, loc + "<2.3.2.5.5.2.3> [退款成功 返回] Trade_type[" + sTrade_Type + "]  Pay_result[" + iPay_Result + "]  Transaction_id[" + sTransaction_Id + "]  Out_transaction_id[" + sOut_Transaction_Id + "]  Out_trade_no[" + sOut_Trade_No + "]  Total_fee[" + iRefund_Fee + "]  Coupon_fee[" + iCoupon_Fee + "]  实际返回[" + res.ActTotalFee + "] Time_end[" + sTime_End + "] ");
                          return ResultCode_Sucess;
                      }
                      else
                      {
                          // Business failure: err_code and err_msg from the reply are concatenated
                          // after "失败Code=".
                          res.ReturnMsg = "失败Code=" + (string)nameValues["err_code"] + (string)nameValues["err_msg"];
                          CommonUtils.WriteVELLAVANLog((int)ELogLevel.DETAIL, req.Req_Work.PosId, req.Req_Base.LogPath, loc + "<2.3.2.5.5.2.4.1>[支付失败 返回] " + res.ReturnMsg);
                          return ResultCode_Error;
                      }
                  }
                  else
                  {
                      // Outer status was not "0", so only the reply's "message" element is
                      // reported.
                      res.ReturnMsg = "失败" + (string)nameValues["message"];
                      CommonUtils.WriteVELLAVANLog((int)ELogLevel.DETAIL, req.Req_Work.PosId, req.Req_Base.LogPath, loc + "<2.3.2.5.5.2.4.2>[支付失败 返回] " + res.ReturnMsg);
                      return ResultCode_Error;
                  }

              }
              else //不成功
              {
                  // Transport failure: ReturnMsg becomes "失败" followed by the exception text from
                  // call.
                  res.ReturnMsg = errorMsg;
                  res.ReturnMsg = "失败" + errorMsg;
                  CommonUtils.WriteVELLAVANLog((int)ELogLevel.DETAIL, req.Req_Work.PosId, req.Req_Base.LogPath, loc + "<2.3.2.5.5.2.4.3>[支付失败 返回] " + res.ReturnMsg);
                  return ResultCode_Error;
              }
          }
       
          #endregion
          /// <summary>
          /// Posts the request body as UTF-8 with a 30-second timeout and reads the whole reply as
          /// UTF-8. On success it returns true with the body in res and the HTTP status in
          /// statusCode. On any exception it returns false with the exception message in errMsg.
          /// statusCode is set in the catch only if the response object already exists; when
          /// GetResponse itself throws for an error status or timeout, httpResponse is still null
          /// and statusCode stays 0.
          /// </summary>
          private static Boolean call(string PosId, string LogPath,string outTradeNo, String url, String req, out string res, out int statusCode, out string errMsg)
          {
              res = string.Empty;
              errMsg = string.Empty;
              statusCode = 0;

              StreamReader reader = null;
              HttpWebResponse httpResponse = null;
              string loc = "[威富通] <请求>";
              CommonUtils.WriteVELLAVANLog((int)ELogLevel.DETAIL, PosId, LogPath, "");
              CommonUtils.WriteVELLAVANLog((int)ELogLevel.DETAIL, PosId, LogPath, loc + "<2.3.3.1.1> URL[ " + url + " ] 单据号:" + outTradeNo + "  请求数据 " + req);
              HttpWebRequest webrequest = null;
              try
              {
                  webrequest = (HttpWebRequest)WebRequest.Create(url);
                  String data = req;
                  // Timeout is in milliseconds and applies to GetRequestStream and GetResponse;
                  // exceeding it raises a WebException, which the catch turns into a false return.
                  webrequest.Timeout = 30000;

                  // When data is null no body is written and Method keeps HttpWebRequest's default
                  // of GET.
                  if (data != null)
                  {
                      byte[] byteArray = Encoding.UTF8.GetBytes(data);
                      webrequest.Method = "POST";
                      // ContentLength must be the byte count, set before the request stream is
                      // opened. A multi-byte UTF-8 character such as a Chinese shop name counts as
                      // three bytes, not one.
                      webrequest.ContentLength = byteArray.Length;
                      Stream newStream = webrequest.GetRequestStream();
                      newStream.Write(byteArray, 0, byteArray.Length);
                      newStream.Close();
                  }

                  // GetResponse throws WebException for non-success HTTP statuses, so reaching the
                  // next line means the server returned a success status.
                  httpResponse = (HttpWebResponse)webrequest.GetResponse();
                  reader = new StreamReader(httpResponse.GetResponseStream(), Encoding.UTF8);
                  res = reader.ReadToEnd();
                  // The reader and response are closed only on the success path; on an exception
                  // these Close calls are skipped.
                  reader.Close();
                  httpResponse.Close();
              }
              catch (Exception e)
              {
                  errMsg = e.Message;
                  if (httpResponse != null)
                  {
                      statusCode = Convert.ToInt32(httpResponse.StatusCode);
                        CommonUtils.WriteVELLAVANLog((int)ELogLevel.DETAIL, PosId, LogPath, loc + "<2.3.3.1.3> statusCode: " + statusCode);
                  }
                  CommonUtils.WriteVELLAVANLog((int)ELogLevel.DETAIL, PosId, LogPath, loc + "<2.3.3.1.5>");
                  return false;
              }
              // Only reached after a successful read, so httpResponse is non-null here and
              // statusCode reflects the actual reply.
              statusCode = Convert.ToInt32(httpResponse.StatusCode);
              CommonUtils.WriteVELLAVANLog((int)ELogLevel.DETAIL, PosId, LogPath, loc + "<2.3.3.1.6> statusCode: " + statusCode);

              CommonUtils.WriteVELLAVANLog((int)ELogLevel.DETAIL, PosId, LogPath, "");
              return true;
          }
          /// <summary>
          /// Builds the request signature. Keys are sorted with ArrayList.Sort's default comparer,
          /// and each non-empty value is appended as k=v&amp; except the "sign" and "key" entries;
          /// "key=" plus the secret goes last, and the whole string is MD5-hashed and upper-cased.
          /// For example, mch_id=b, nonce_str=c, service=a and an empty body give
          /// "mch_id=b&amp;nonce_str=c&amp;service=a&amp;key=K". Every value is cast to string, so
          /// a non-string value throws InvalidCastException.
          /// </summary>
          private static string createSign(string PosId, string LogPath,Hashtable parameters, string key)
          {
              StringBuilder sb = new StringBuilder();
              ArrayList akeys = new ArrayList(parameters.Keys);  // ← 指定要初始化的 Collection。
              akeys.Sort();
              foreach (string k in akeys)
              {
                  string v = (string)parameters[k];
                  if (v != null && "".CompareTo(v) != 0
                          && "sign".CompareTo(k) != 0 && "key".CompareTo(k) != 0)
                  {
                      sb.Append(k + "=" + v + "&");
                  }
              }
              // Remembers where the secret starts so the log can print everything before it and
              // mask the key as ***.
              int iKeyPos = sb.Length;
              sb.Append("key=" + key);
              string loc1 = "[威富通] <签名>";
              
              CommonUtils.WriteVELLAVANLog((int)ELogLevel.DETAIL, PosId, LogPath, "");
              CommonUtils.WriteVELLAVANLog((int)ELogLevel.DETAIL, PosId, LogPath, loc1 + "<2.3.3.5.1> 签名串为：" + sb.ToString(0, iKeyPos) + "key=***");
              // The string is hashed as UTF-8 bytes, so multi-byte values such as shop names must
              // be encoded the same way on both sides for signatures to match; ToUpper gives the
              // upper-case hex form that verifySign compares against.
              string sign = MD5Util.GetMD5(sb.ToString(), "utf-8").ToUpper();
              CommonUtils.WriteVELLAVANLog((int)ELogLevel.DETAIL, PosId, LogPath, "");
              return sign;
          }

          /// <summary>
          /// Checks a reply's signature. A missing or empty "sign" element fails at once. Otherwise
          /// createSign recomputes the value over every element of the reply with the same key; the
          /// reply's own "sign" entry is skipped, as are any empty elements. The result is compared
          /// with the received value, ignoring case.
          /// </summary>
          private static bool verifySign(string PosId, string LogPath, Hashtable nameValues, string key)
          {
              string resSign = nameValues["sign"] as string;
              if (string.IsNullOrEmpty(resSign))
              {
                  return false;
              }
              string expected = createSign(PosId, LogPath, nameValues, key);
              // OrdinalIgnoreCase accepts a received signature in lower-case hex even though
              // createSign always produces upper case.
              return string.Equals(expected, resSign, StringComparison.OrdinalIgnoreCase);
          }

          /// <summary>
          /// Parses the reply into a Hashtable keyed by element name. The root element must be
          /// named "xml"; if it is not, SelectSingleNode returns null and the cast call throws
          /// NullReferenceException. Each direct child becomes one entry holding its InnerText, so
          /// nested elements are flattened to their combined text. Two children with the same name
          /// make Hashtable.Add throw ArgumentException.
          /// </summary>
          public static Hashtable getResponse(string content)
          {

              Hashtable nameValues = new Hashtable();
              System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
              // With no resolver, external DTDs and entities referenced by the reply are not
              // fetched while loading.
              doc.XmlResolver = null;
              // LoadXml throws XmlException on empty or malformed content; nothing in this class
              // catches it, so it propagates out of sale, query or refund.
              doc.LoadXml(content);

              System.Xml.XmlNodeList nodeList = ((System.Xml.XmlNode)doc.SelectSingleNode("xml")).ChildNodes;

              foreach (System.Xml.XmlNode xn in nodeList)
              {
                  // InnerText is always a string, which is what every caller's (string) cast
                  // expects; CDATA content comes through as plain text.
                  nameValues.Add(xn.Name, xn.InnerText);
              }

              return nameValues;
          }
          /// <summary>
          /// Returns a response with zero amounts, empty strings and null RBytes through the out
          /// parameter, and always returns true. refund uses it to wipe partly filled fields after
          /// a failed signature check.
          /// </summary>
          public static bool IniData(out PosO2OResponse desc)
          {
              desc = new PosO2OResponse();
              desc.ActTotalFee = 0;
              desc.CouponFee = 0;
              desc.CouponFee_Shop = 0;
              desc.OutRefundNo = "";
              desc.OutTradeNo = "";
              desc.QrString = "";
              desc.RBytes = null;
              desc.RefundId = "";
              desc.ReturnMsg = "";
              desc.TradeState = "";
              desc.TransactionId = "";
              desc.UserId = "";
              return true;
          }
          }

}
