/*
 * Checks profit-sharing requests, hands them to profitSharingProc, and builds MD5 signatures and
 * URL-encoded Base64 JSON for outgoing calls. Each of the eight request methods clears its outputs
 * and checks the required P_ProfitShareInfo fields in a fixed order. It stops at the first gap
 * with an E2001 message; otherwise it calls the matching profitSharingProc.do method and passes
 * that method's bool and outputs through unchanged. autoService writes back resData whenever it is
 * non-null, whatever the bool. So these methods keep a delegate's resData on a false return and
 * null it only on a validation failure or an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CommonService.PubData;
using CommonService;
using CommonService.Utils.Crypto;
using WZFProfitShareService.Data.CommReqAndRes;
using Newtonsoft.Json;
using System.Data;
using System.Web;

namespace WZFProfitShareService.Proc
{
    /// <summary>
    /// 功能处理基类
    /// </summary>
    public class CommProc
    {
        #region 分账相关接口
        #region 添加分账接收方
        /// <summary>分账绑定接口</summary>
        public static bool AddReceiver(P_ProfitShareInfo paramInfo, out R_ProfitShareInfo resData, out MsgInfo msgInfo)
        {
            // Outputs start null, so each validation failure below returns a null resData
            // alongside its E2001 message.
            msgInfo = null;
            resData = null;
            if (paramInfo == null)
            {
                msgInfo = ErrorMsg.E2001("分账绑定", "数据缺失");
                return false;
            }
            // IsNullOrEmpty lets whitespace-only values through, and the checks run in order: a
            // request missing both shopid and operatorid reports only the shopid error.
            if (string.IsNullOrEmpty(paramInfo.shopid))
            {
                msgInfo = ErrorMsg.E2001("门店号无效");
                return false;
            }
            if (string.IsNullOrEmpty(paramInfo.shopname))
            {
                msgInfo = ErrorMsg.E2001("门店名称无效");
                return false;
            }
            if (string.IsNullOrEmpty(paramInfo.operatorid))
            {
                msgInfo = ErrorMsg.E2001("操作员无效");
                return false;
            }
            // Among the shop-level calls only AddReceiver requires receivers; its content is
            // passed on as a string and is not parsed here.
            if ( string.IsNullOrEmpty(paramInfo.receivers))
            {
                msgInfo = ErrorMsg.E2001("分账接收方无效");
                return false;
            }
            try
            {
                // On a false return, resData and msgInfo are whatever the delegate set, and they
                // reach the caller as they are.
                bool rtn = profitSharingProc.doAddReceiver(paramInfo, out resData, out msgInfo);
                if (!rtn)
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                // An exception returns false with msgInfo set to the E1002 result.
                resData = null;
                msgInfo = ErrorMsg.E1002("分账绑定", "", ex);
                return false;
            }
            return true;
        }
        #endregion

        #region 删除分账接收方
        /// <summary>分账解绑接口</summary>
        public static bool RemoveReceiver(P_ProfitShareInfo paramInfo, out R_ProfitShareInfo resData, out MsgInfo msgInfo)
        {
            msgInfo = null;
            resData = null;
            if (paramInfo == null)
            {
                msgInfo = ErrorMsg.E2001("分账解绑", "数据缺失");
                return false;
            }
            if (string.IsNullOrEmpty(paramInfo.shopid))
            {
                msgInfo = ErrorMsg.E2001("门店号无效");
                return false;
            }
            if (string.IsNullOrEmpty(paramInfo.shopname))
            {
                msgInfo = ErrorMsg.E2001("门店名称无效");
                return false;
            }
            if (string.IsNullOrEmpty(paramInfo.operatorid))
            {
                msgInfo = ErrorMsg.E2001("操作员无效");
                return false;
            }
            // There is no receivers check here, unlike AddReceiver, so a request with only the
            // shop and operator fields reaches doRemoveReceiver.
            try
            {
                bool rtn = profitSharingProc.doRemoveReceiver(paramInfo, out resData, out msgInfo);
                if (!rtn)
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                resData = null;
                msgInfo = ErrorMsg.E1002("分账解绑", "", ex);
                return false;
            }
            return true;
        }
        #endregion

        #region 请求单次分账
        /// <summary>请求单次分账(处理分账结果)</summary>
        public static bool ProfitShare(P_ProfitShareInfo paramInfo, out R_ProfitShareInfo resData, out MsgInfo msgInfo)
        {
            msgInfo = null;
            resData = null;
            if (paramInfo == null)
            {
                msgInfo = ErrorMsg.E2001("请求单次分账", "数据缺失");
                return false;
            }
            // ProfitShare checks no shop or operator fields. It needs listno, out_order_no,
            // out_trade_no, transaction_id, trade_date and receivers. autoService fills all of
            // these from the order row through MakeRequest, so a row lacking one is stored as FAIL
            // with the E2001 text.
            if (string.IsNullOrEmpty(paramInfo.listno))
            {
                msgInfo = ErrorMsg.E2001("小票号无效");
                return false;
            }
            if (string.IsNullOrEmpty(paramInfo.out_order_no))
            {
                msgInfo = ErrorMsg.E2001("商户分账单号无效");
                return false;
            }
            if (string.IsNullOrEmpty(paramInfo.out_trade_no))
            {
                msgInfo = ErrorMsg.E2001("商户交易单号无效");
                return false;
            }
            if (string.IsNullOrEmpty(paramInfo.transaction_id))
            {
                msgInfo = ErrorMsg.E2001("渠道交易单号无效");
                return false;
            }
            if (string.IsNullOrEmpty(paramInfo.trade_date))
            {
                msgInfo = ErrorMsg.E2001("交易日期无效");
                return false;
            }
            if (string.IsNullOrEmpty(paramInfo.receivers))
            {
                msgInfo = ErrorMsg.E2001("分账接收方列表无效");
                return false;
            }
            try
            {
                bool rtn = profitSharingProc.doProfitShare(paramInfo, out resData, out msgInfo);
                if (!rtn)
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                resData = null;
                msgInfo = ErrorMsg.E1002("请求单次分账", "", ex);
                return false;
            }
            return true;
        }
        #endregion

        #region 查询分账结果
        /// <summary>查询分账结果</summary>
        public static bool ProfitShareQuery(P_ProfitShareInfo paramInfo, out R_ProfitShareInfo resData, out MsgInfo msgInfo)
        {
            msgInfo = null;
            resData = null;
            if (paramInfo == null)
            {
                msgInfo = ErrorMsg.E2001("查询分账结果", "数据缺失");
                return false;
            }
            // These are the same order-identifying fields ProfitShare checks, without receivers.
            if (string.IsNullOrEmpty(paramInfo.listno))
            {
                msgInfo = ErrorMsg.E2001("小票号无效");
                return false;
            }
            if (string.IsNullOrEmpty(paramInfo.out_order_no))
            {
                msgInfo = ErrorMsg.E2001("商户分账单号无效");
                return false;
            }
            if (string.IsNullOrEmpty(paramInfo.out_trade_no))
            {
                msgInfo = ErrorMsg.E2001("商户交易单号无效");
                return false;
            }
            if (string.IsNullOrEmpty(paramInfo.transaction_id))
            {
                msgInfo = ErrorMsg.E2001("渠道交易单号无效");
                return false;
            }
            if (string.IsNullOrEmpty(paramInfo.trade_date))
            {
                msgInfo = ErrorMsg.E2001("交易日期无效");
                return false;
            }
            try
            {
                bool rtn = profitSharingProc.doProfitShareQuery(paramInfo, out resData, out msgInfo);
                if (!rtn)
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                resData = null;
                msgInfo = ErrorMsg.E1002("查询分账结果", "", ex);
                return false;
            }
            return true;
        }
        #endregion

        #region 完结分账
        /// <summary>完结分账</summary>
        public static bool ProfitSharingFinish(P_ProfitShareInfo paramInfo, out R_ProfitShareInfo resData, out MsgInfo msgInfo)
        {
            msgInfo = null;
            resData = null;
            if (paramInfo == null)
            {
                msgInfo = ErrorMsg.E2001("完结分账", "数据缺失");
                return false;
            }
            // Finish adds shop and operator checks ahead of the five order fields that
            // ProfitShareQuery requires; receivers is not checked.
            if (string.IsNullOrEmpty(paramInfo.shopid))
            {
                msgInfo = ErrorMsg.E2001("门店号无效");
                return false;
            }
            if (string.IsNullOrEmpty(paramInfo.shopname))
            {
                msgInfo = ErrorMsg.E2001("门店名称无效");
                return false;
            }
            if (string.IsNullOrEmpty(paramInfo.operatorid))
            {
                msgInfo = ErrorMsg.E2001("操作员无效");
                return false;
            }
            if (string.IsNullOrEmpty(paramInfo.listno))
            {
                msgInfo = ErrorMsg.E2001("小票号无效");
                return false;
            }
            if (string.IsNullOrEmpty(paramInfo.out_order_no))
            {
                msgInfo = ErrorMsg.E2001("商户分账单号无效");
                return false;
            }
            if (string.IsNullOrEmpty(paramInfo.out_trade_no))
            {
                msgInfo = ErrorMsg.E2001("商户交易单号无效");
                return false;
            }
            if (string.IsNullOrEmpty(paramInfo.transaction_id))
            {
                msgInfo = ErrorMsg.E2001("渠道交易单号无效");
                return false;
            }
            if (string.IsNullOrEmpty(paramInfo.trade_date))
            {
                msgInfo = ErrorMsg.E2001("交易日期无效");
                return false;
            }
            try
            {
                bool rtn = profitSharingProc.doProfitSharingFinish(paramInfo, out resData, out msgInfo);
                if (!rtn)
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                resData = null;
                msgInfo = ErrorMsg.E1002("完结分账", "", ex);
                return false;
            }
            return true;
        }
        #endregion

        #region 查询完结分账结果
        /// <summary>查询完结分账结果</summary>
        public static bool ProfitSharingFinishQuery(P_ProfitShareInfo paramInfo, out R_ProfitShareInfo resData, out MsgInfo msgInfo)
        {
            msgInfo = null;
            resData = null;


            // Validation matches ProfitSharingFinish field for field. Errors and exceptions carry
            // the same label as that method, so log and error text alone cannot tell the two
            // apart.
            if (paramInfo == null)
            {
                msgInfo = ErrorMsg.E2001("完结分账", "数据缺失");
                return false;
            }
            if (string.IsNullOrEmpty(paramInfo.shopid))
            {
                msgInfo = ErrorMsg.E2001("门店号无效");
                return false;
            }
            if (string.IsNullOrEmpty(paramInfo.shopname))
            {
                msgInfo = ErrorMsg.E2001("门店名称无效");
                return false;
            }
            if (string.IsNullOrEmpty(paramInfo.operatorid))
            {
                msgInfo = ErrorMsg.E2001("操作员无效");
                return false;
            }
            if (string.IsNullOrEmpty(paramInfo.listno))
            {
                msgInfo = ErrorMsg.E2001("小票号无效");
                return false;
            }
            if (string.IsNullOrEmpty(paramInfo.out_order_no))
            {
                msgInfo = ErrorMsg.E2001("商户分账单号无效");
                return false;
            }
            if (string.IsNullOrEmpty(paramInfo.out_trade_no))
            {
                msgInfo = ErrorMsg.E2001("商户交易单号无效");
                return false;
            }
            if (string.IsNullOrEmpty(paramInfo.transaction_id))
            {
                msgInfo = ErrorMsg.E2001("渠道交易单号无效");
                return false;
            }
            if (string.IsNullOrEmpty(paramInfo.trade_date))
            {
                msgInfo = ErrorMsg.E2001("交易日期无效");
                return false;
            }
            try
            {
                bool rtn = profitSharingProc.doProfitSharingFinishQuery(paramInfo, out resData, out msgInfo);
                if (!rtn)
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                resData = null;
                msgInfo = ErrorMsg.E1002("完结分账", "", ex);
                return false;
            }
            return true;
        }
        #endregion

        #region 分账回退
        /// <summary>分账回退</summary>
        public static bool ProfitSharingReturn(P_ProfitShareInfo paramInfo, out R_ProfitShareInfo resData, out MsgInfo msgInfo)
        {
            msgInfo = null;
            resData = null;
            if (paramInfo == null)
            {
                msgInfo = ErrorMsg.E2001("分账回退", "数据缺失");
                return false;
            }
            // Return checks posid but no shop or operator fields, so shopid, shopname and
            // operatorid may be empty here.
            if (string.IsNullOrEmpty(paramInfo.posid))
            {
                msgInfo = ErrorMsg.E2001("POS机号无效");
                return false;
            }
            if (string.IsNullOrEmpty(paramInfo.listno))
            {
                msgInfo = ErrorMsg.E2001("小票号无效");
                return false;
            }
            // Either order number is enough: the check fails only when out_order_no and order_id
            // are both null or empty. Which one is used is left to the delegate.
            if (string.IsNullOrEmpty(paramInfo.out_order_no) && string.IsNullOrEmpty(paramInfo.order_id))
            {
                msgInfo = ErrorMsg.E2001("微信分账单号无效");
                return false;
            }
            if (string.IsNullOrEmpty(paramInfo.out_return_no))
            {
                msgInfo = ErrorMsg.E2001("商户回退单号无效");
                return false;
            }
            // return_account_type and return_account must both be present; their values are not
            // compared against any list here.
            if (string.IsNullOrEmpty(paramInfo.return_account_type))
            {
                msgInfo = ErrorMsg.E2001("回退方类型无效");
                return false;
            }
            if (string.IsNullOrEmpty(paramInfo.return_account))
            {
                msgInfo = ErrorMsg.E2001("回退方账号无效");
                return false;
            }
            try
            {
                bool rtn = profitSharingProc.doProfitSharingReturn(paramInfo, out resData, out msgInfo);
                if (!rtn)
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                resData = null;
                msgInfo = ErrorMsg.E1002("分账回退", "", ex);
                return false;
            }
            return true;
        }
        #endregion

        #region 查询分账回退
        /// <summary>分账回退查询</summary>
        public static bool ProfitSharingReturnQuery(P_ProfitShareInfo paramInfo, out R_ProfitShareInfo resData, out MsgInfo msgInfo)
        {
            msgInfo = null;
            resData = null;

            if (paramInfo == null)
            {
                msgInfo = ErrorMsg.E2001("分账回退查询", "数据缺失");
                return false;
            }
            // The return query requires shopid, shopname, posid and operatorid. It does not
            // require return_account_type or return_account, which ProfitSharingReturn needs.
            if (string.IsNullOrEmpty(paramInfo.shopid))
            {
                msgInfo = ErrorMsg.E2001("门店号无效");
                return false;
            }
            if (string.IsNullOrEmpty(paramInfo.shopname))
            {
                msgInfo = ErrorMsg.E2001("门店名称无效");
                return false;
            }
            if (string.IsNullOrEmpty(paramInfo.posid))
            {
                msgInfo = ErrorMsg.E2001("POS机号无效");
                return false;
            }
            if (string.IsNullOrEmpty(paramInfo.operatorid))
            {
                msgInfo = ErrorMsg.E2001("操作员无效");
                return false;
            }
            if (string.IsNullOrEmpty(paramInfo.listno))
            {
                msgInfo = ErrorMsg.E2001("小票号无效");
                return false;
            }
            if (string.IsNullOrEmpty(paramInfo.out_order_no) && string.IsNullOrEmpty(paramInfo.order_id))
            {
                msgInfo = ErrorMsg.E2001("微信分账单号无效");
                return false;
            }
            if (string.IsNullOrEmpty(paramInfo.out_return_no))
            {
                msgInfo = ErrorMsg.E2001("商户回退单号无效");
                return false;
            }
            try
            {
                bool rtn = profitSharingProc.doProfitSharingReturnQuery(paramInfo, out resData, out msgInfo);
                if (!rtn)
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                resData = null;
                msgInfo = ErrorMsg.E1002("分账回退查询", "", ex);
                return false;
            }
            return true;
        }
        #endregion
        #endregion

        #region 用户签名方法
        /// <summary>
        /// 通用生成签名方法
        /// </summary>
        /// <param name="sPara">参与签名的内容</param>
        /// <param name="secretKey">密钥</param>
        /// <returns></returns>
        public static string BuildRequestMysign(Dictionary<string, string> sPara, string secretKey)
        {
            // Any exception from MakeSign is swallowed and the empty string is returned, so a
            // caller cannot tell a failed signature from an empty parameter set.
            string mysign = "";
            try
            {
                mysign = MakeSign(sPara, secretKey);

            }
            catch
            {
            }
            return mysign;
        }
        #endregion
        #region Base64Url编码
        /// <summary>
        /// Base64Url编码
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static string Base64URLEncoder(Object data)
        {
            // Serialization sits outside both try blocks, so a Newtonsoft exception reaches the
            // caller. A null data value serializes to the text null.
            string jsonData = JsonConvert.SerializeObject(data);
            string jsonBase64 = "";

            try
            {
                // Example: for null data the JSON is "null", its UTF-8 Base64 is "bnVsbA==", and
                // the URL-encoded result is "bnVsbA%3d%3d".
                Byte[] bstr = System.Text.Encoding.UTF8.GetBytes(jsonData);
                jsonBase64 = Convert.ToBase64String(bstr);
            }
            catch
            {
            }
            string base64Url = "";
            try
            {
                // The standard Base64 alphabet is kept and only percent-encoded: +, / and = become
                // %2b, %2f and %3d.
                base64Url = HttpUtility.UrlEncode(jsonBase64, Encoding.UTF8);
            }
            catch
            {
            }
            return base64Url;
        }
        #endregion
        #region 生成签名
        /// <summary>
        /// MD5签名生成方法
        /// </summary>
        /// <param name="dicParam">参与签名的内容</param>
        /// <param name="SecretKey">密钥</param>
        /// <returns></returns>
        public static string MakeSign(Dictionary<string, string> dicParam, string SecretKey)
        {
            string sResult = string.Empty;

            // Null or empty input returns an empty string without hashing, even when a secret key
            // is given.
            if (dicParam == null || dicParam.Count == 0)
                return sResult;

            StringBuilder sBuilder = new StringBuilder();
            // Keys are sorted with the default string comparer before concatenation, so the signed
            // text does not depend on the order the caller added entries.
            var myDic = dicParam.OrderBy(u => u.Key).ToDictionary(k => k.Key, v => v.Value);
            foreach (var item in myDic)
            {
                // Entries with null or empty values are left out entirely, and a key equal to sign
                // in any letter case is excluded, so an existing signature never signs itself.
                if (!string.IsNullOrEmpty(item.Value))
                {
                    if (item.Key.ToLower() != "sign")
                    {
                        sBuilder.Append($"{item.Key}={item.Value}&");
                    }
                }
            }

            string sSrc = sBuilder.ToString();
            // The secret is appended as key=secret after the trailing ampersand; with no secret,
            // the text keeps its trailing &. Example: {b:2, a:1, sign:x, c:""} with key K gives
            // "a=1&b=2&key=K".
            if (!string.IsNullOrEmpty(SecretKey))
            {
                sSrc = sSrc + "key=" + SecretKey;
            }

            // The digest text from EncryptUtils.GetMD5 is forced to lower case, so comparisons
            // against this value need lower case too.
            sResult = EncryptUtils.GetMD5(sSrc, "UTF-8");

            return sResult.ToLower();
        }
        #endregion
    }
}
