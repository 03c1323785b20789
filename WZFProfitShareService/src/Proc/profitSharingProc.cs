/*
 * Runs a family of profit-sharing requests against a remote service, using settings loaded from
 * the POS_INTERFACE table. GetInterfaceParam reads one configuration row. Each do* method loads
 * the row with ID 8 and fills merchant fields on the caller's P_ProfitShareInfo from its VAL
 * columns. It then builds a dictionary of fields, signs it with CommProc.BuildRequestMysign using
 * the row's APPSECRET, serializes the whole request object to JSON and sends it through a new
 * WxSubaccoutWsServiceClient. A non-empty reply is parsed into R_ProfitShareInfo, and failures
 * come back as false with an ErrorMsg-built MsgInfo.
 */
using CommonService.Utils.Db;
using CommonService.PubData;
using System;
using System.Data;
using WZFProfitShareService.Data.CommReqAndRes;
using CommonService;
using System.Collections.Generic;
using Newtonsoft.Json;
using WZFProfitShareService.PrivoLixProfitShare;
namespace WZFProfitShareService.Proc
{ /// <summary>
  /// 分账类
  /// </summary>
    public class profitSharingProc
    {
        /// <summary>
        /// 获取接口参数
        /// </summary>
        /// <param name="id"></param>
        /// <param name="res"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public static bool GetInterfaceParam(string id, out InterfaceParam res, out string msg)
        {
            // Both outputs are cleared first, so every failure path hands back a null res.
            msg = string.Empty;
            res = null;

            // The parsed integer is bound as the query parameter and also copied into res.Id,
            // instead of reading the ID column back.
            int _id = int.Parse(id);

            System.Text.StringBuilder sbSql = new System.Text.StringBuilder();

            try
            {
                object parms = new object();

                // The :ID placeholder is filled from the ID property of the anonymous object built
                // on the next line.
                sbSql.Append("select ID,NAME,APPKEY,APPSECRET,URL,VAL1,VAL2,VAL3,VAL4,VAL5,VAL6 from POS_INTERFACE WHERE ID= :ID ");
                parms = new { ID = _id };



                DataTable dt = DbHelper.SelectAll(sbSql.ToString(), parms);

                int total = 0;

                // Only the first row is read; if there are several rows with the same ID, the rest
                // are ignored. A null table or zero rows gives false with the "not defined"
                // message rather than an exception.
                if (dt != null && dt.Rows.Count > 0)
                {
                    res = new InterfaceParam();

                    res.Id = _id;
                    // The callers below map these columns as follows: VAL1 to mcid, VAL2 to
                    // mcname, VAL3 to paytype, VAL4 to shopid, VAL5 to shopname and VAL6 to
                    // operatorid. APPSECRET is used as the signing key, while URL and APPKEY are
                    // not read by this class.
                    res.Name = DbUtils.GetString(dt.Rows[0]["NAME"]);
                    res.Url = DbUtils.GetString(dt.Rows[0]["URL"]);
                    res.Appkey = DbUtils.GetString(dt.Rows[0]["APPKEY"]);
                    res.Appsecret = DbUtils.GetString(dt.Rows[0]["APPSECRET"]);
                    res.Val1 = DbUtils.GetString(dt.Rows[0]["VAL1"]);
                    res.Val2 = DbUtils.GetString(dt.Rows[0]["VAL2"]);
                    res.Val3 = DbUtils.GetString(dt.Rows[0]["VAL3"]);
                    res.Val4 = DbUtils.GetString(dt.Rows[0]["VAL4"]);
                    res.Val5 = DbUtils.GetString(dt.Rows[0]["VAL5"]);
                    res.Val6 = DbUtils.GetString(dt.Rows[0]["VAL6"]);

                }
                else
                {
                    // The caller receives this text in msg together with a false result and a null
                    // res.
                    msg = "此接口参数未定义";
                    return false;
                }


                return true;
            }
            catch (Exception ex)
            {
                // Any exception from the query or from the column reads ends here, and the
                // exception text is appended to msg.
                msg = "查询接口参数异常:" + ex.Message;
                LogHelper.Info(msg + ":" + ex.Message);
                return false;
            }

        }

        /// <summary>
        /// 添加分账接收方请求
        /// </summary>
        /// <param name="paramInfo">请求参数</param>
        /// <param name="resData">返回数据</param> 
        /// <returns></returns>
        public static bool doAddReceiver(P_ProfitShareInfo paramInfo, out R_ProfitShareInfo resData, out MsgInfo msgInfo)
        {
            // On entry both outputs are null, so a false return caused by a failed configuration
            // lookup reaches the caller with msgInfo still null.
            msgInfo = null;
            resData = null;
            string msg = string.Empty;
            InterfaceParam param = null;

            bool bRet = false;
            param = new InterfaceParam();
            // Every operation in this class loads the configuration row with ID 8. If the lookup
            // fails, the method returns before touching paramInfo, and the lookup's msg is not
            // passed on.
            bRet = profitSharingProc.GetInterfaceParam(8.ToString(), out param, out msg);
            if (!bRet)
            {
                return false;
            }
            // The merchant fields are always replaced from configuration. The three shop fields
            // are filled only when the caller left them null or empty. For example, a caller
            // shopid of "S01" is kept, while "" becomes the VAL4 value.
            paramInfo.mcid = param.Val1;
            paramInfo.mcname = param.Val2;
            paramInfo.paytype = param.Val3;
            if (string.IsNullOrEmpty(paramInfo.shopid))
            {
                paramInfo.shopid = param.Val4;
            }
            if (string.IsNullOrEmpty(paramInfo.shopname))
            {
                paramInfo.shopname = param.Val5;
            }
            if (string.IsNullOrEmpty(paramInfo.operatorid))
            {
                paramInfo.operatorid = param.Val6;
            }

            try
            {
                // This dictionary is the set of values covered by the signature. Each value must
                // equal what the serialized paramInfo carries, which is why later steps write the
                // same values to both.
                Dictionary<string, string> sParaTemp = new Dictionary<string, string>();
                //必要参数
                sParaTemp.Add("mcid", paramInfo.mcid);
                sParaTemp.Add("mcname", paramInfo.mcname);
                sParaTemp.Add("shopid", paramInfo.shopid);
                sParaTemp.Add("shopname", paramInfo.shopname); ;
                sParaTemp.Add("operatorid", paramInfo.operatorid);

                sParaTemp.Add("paytype", paramInfo.paytype);
                sParaTemp.Add("out_order_no", paramInfo.out_order_no);

                // The caller passes receivers as JSON array text. If receivers is null, Newtonsoft
                // throws ArgumentNullException and the outer catch reports it. The field is then
                // overwritten with the encoder's result, so paramInfo is changed for the caller,
                // and running it through this method a second time would try to parse the encoded
                // text as JSON.
                List<ReceiverInfo> paylist = JsonConvert.DeserializeObject<List<ReceiverInfo>>(paramInfo.receivers);
                paramInfo.receivers = CommProc.Base64URLEncoder(paylist);
                CommonService.LogHelper.Info("", "分账绑定", "receivers:" + paramInfo.receivers);


                // The encoded form, not the caller's JSON, is what gets signed and what the
                // serializer later sends.
                sParaTemp.Add("receivers", paramInfo.receivers);

                sParaTemp.Add("sign_type", "MD5");
                sParaTemp.Add("systemflag", "CY");

                // The signature is computed before sign is assigned, so sign itself is never part
                // of the signed set. sign_type and systemflag are then copied onto paramInfo with
                // the same literals that were added to the dictionary.
                paramInfo.sign = CommProc.BuildRequestMysign(sParaTemp, param.Appsecret);
                paramInfo.sign_type = "MD5";
                paramInfo.systemflag = "CY";

                try
                {
                    // Ignoring nulls keeps unset properties of paramInfo out of the body. Every
                    // non-null property is still sent, including any that are not in the signed
                    // dictionary.
                    JsonSerializerSettings settings = new JsonSerializerSettings();
                    settings.NullValueHandling = NullValueHandling.Ignore;
                    string s_json = JsonConvert.SerializeObject(paramInfo, Formatting.None, settings);
                    CommonService.LogHelper.Info("", "分账绑定", "服务端发送:" + s_json);

                    string ret = string.Empty;

                    // A new client is created for every request.
                    WxSubaccoutWsServiceClient client = new WxSubaccoutWsServiceClient();
                    CommonService.LogHelper.Info("", "分账绑定", "服务端发送:" + s_json);
                    ret = client.SubaccountAdd(s_json);//9.1	分账接收方添加

                    CommonService.LogHelper.Info("", "分账绑定", "服务端返回:" + ret);

                    // Success here only means a non-empty reply was parsed. The reply's own return
                    // codes are left for the caller to inspect in resData.
                    if (!string.IsNullOrEmpty(ret))
                    {
                        resData = JsonConvert.DeserializeObject<R_ProfitShareInfo>(ret);
                    }
                    else
                    {
                        msgInfo = ErrorMsg.E2001("分账绑定", "平台返回数据为空");
                        CommonService.LogHelper.Info("", "分账绑定", msgInfo.msg);
                        return false;
                    }

                }
                catch (Exception ex)
                {
                    msgInfo = ErrorMsg.E2001("分账绑定", "平台请求数据异常");
                    CommonService.LogHelper.Info("", "分账绑定", msgInfo.msg);
                    return false;
                }



            }
            catch (Exception ex)
            {
                // Only failures from building the parameters reach here, with msgInfo set to the
                // E1002 result.
                resData = null;



                msgInfo = ErrorMsg.E1002("分账绑定", "", ex);
                return false;
            }
            // Reached only after a non-empty reply has been parsed into resData.
            return true;
        }
        /// <summary>
        /// 删除分账接收方请求
        /// </summary>
        /// <param name="paramInfo">请求参数</param>
        /// <param name="resData">返回数据</param> 
        /// <returns></returns>
        public static bool doRemoveReceiver(P_ProfitShareInfo paramInfo, out R_ProfitShareInfo resData, out MsgInfo msgInfo)
        {
            // Has the same structure as doAddReceiver. Only the service method called and the log
            // label differ.
            msgInfo = null;
            resData = null;
            string msg = string.Empty;
            InterfaceParam param = null;

            bool bRet = false;
            param = new InterfaceParam();
            // A failed lookup of configuration row 8 returns false with msgInfo and resData both
            // still null.
            bRet = profitSharingProc.GetInterfaceParam(8.ToString(), out param, out msg);
            if (!bRet)
            {
                return false;
            }

            // The merchant fields are always overwritten. shopid, shopname and operatorid fall
            // back to VAL4 to VAL6 only when the caller left them null or empty.
            paramInfo.mcid = param.Val1;
            paramInfo.mcname = param.Val2;
            paramInfo.paytype = param.Val3;
            if (string.IsNullOrEmpty(paramInfo.shopid))
            {
                paramInfo.shopid = param.Val4;
            }
            if (string.IsNullOrEmpty(paramInfo.shopname))
            {
                paramInfo.shopname = param.Val5;
            }
            if (string.IsNullOrEmpty(paramInfo.operatorid))
            {
                paramInfo.operatorid = param.Val6;
            }

            try
            {
                Dictionary<string, string> sParaTemp = new Dictionary<string, string>();
                //必要参数
                sParaTemp.Add("mcid", paramInfo.mcid);
                sParaTemp.Add("mcname", paramInfo.mcname);
                sParaTemp.Add("shopid", paramInfo.shopid);
                sParaTemp.Add("shopname", paramInfo.shopname); ;
                sParaTemp.Add("operatorid", paramInfo.operatorid);

                sParaTemp.Add("paytype", paramInfo.paytype);
                sParaTemp.Add("out_order_no", paramInfo.out_order_no);

                // receivers must be JSON array text. It is replaced in place by the encoded list,
                // which is then both signed and sent.
                List<ReceiverInfo> paylist = JsonConvert.DeserializeObject<List<ReceiverInfo>>(paramInfo.receivers);
                paramInfo.receivers = CommProc.Base64URLEncoder(paylist);
                CommonService.LogHelper.Info("", "分账解绑", "receivers:" + paramInfo.receivers);


                sParaTemp.Add("receivers", paramInfo.receivers);

                sParaTemp.Add("sign_type", "MD5");
                sParaTemp.Add("systemflag", "CY");

                // This must run after receivers has been replaced, because the dictionary already
                // holds the encoded value and the JSON body will carry the same value.
                paramInfo.sign = CommProc.BuildRequestMysign(sParaTemp, param.Appsecret);
                paramInfo.sign_type = "MD5";
                paramInfo.systemflag = "CY";

                try
                {
                    JsonSerializerSettings settings = new JsonSerializerSettings();
                    settings.NullValueHandling = NullValueHandling.Ignore;
                    // Serialized after sign, sign_type and systemflag have been set, so the body
                    // includes the signature.
                    string s_json = JsonConvert.SerializeObject(paramInfo, Formatting.None, settings);
                    CommonService.LogHelper.Info("", "分账解绑", "服务端发送:" + s_json);

                    string ret = string.Empty;
                    CommonService.LogHelper.Info("", "分账解绑", "发送服务端:" + s_json);

                    WxSubaccoutWsServiceClient client = new WxSubaccoutWsServiceClient();


                    // The parsed reply is returned even if it reports a business failure. Only an
                    // empty reply or an exception gives false.
                    ret = client.unbundleAccount(s_json);//9.2	分账解绑

                    CommonService.LogHelper.Info("", "分账解绑", "服务端返回:" + ret);

                    if (!string.IsNullOrEmpty(ret))
                    {
                        resData = JsonConvert.DeserializeObject<R_ProfitShareInfo>(ret);
                    }
                    else
                    {
                        msgInfo = ErrorMsg.E2001("分账解绑", "平台返回数据为空");
                        CommonService.LogHelper.Info("", "分账解绑", msgInfo.msg);
                        return false;
                    }

                }
                catch (Exception ex)
                {
                    // A failed call or an unparseable reply lands here, and resData stays null.
                    msgInfo = ErrorMsg.E2001("分账解绑", "平台请求数据异常");
                    CommonService.LogHelper.Info("", "分账解绑", msgInfo.msg);
                    return false;
                }



            }
            catch (Exception ex)
            {
                resData = null;



                // Exceptions from parsing receivers, encoding or signing reach this handler.
                msgInfo = ErrorMsg.E1002("分账解绑", "", ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// 请求分帐
        /// </summary>
        /// <param name="paramInfo">请求参数</param>
        /// <param name="resData">返回数据</param> 
        /// <returns></returns>
        public static bool doProfitShare(P_ProfitShareInfo paramInfo, out R_ProfitShareInfo resData, out MsgInfo msgInfo)
        {
            // As in the receiver methods, a failed lookup leaves msgInfo null on the false return.
            msgInfo = null;
            resData = null;

            string msg = string.Empty;
            InterfaceParam param = null;

            bool bRet = false;
            param = new InterfaceParam();
            // Configuration row 8 supplies the merchant and shop settings and the signing secret
            // for this request as well.
            bRet = profitSharingProc.GetInterfaceParam(8.ToString(), out param, out msg);
            if (!bRet)
            {
                return false;
            }

            // Unlike add and remove, all six configured fields are overwritten unconditionally, so
            // the caller's shopid, shopname and operatorid are ignored here.
            paramInfo.mcid = param.Val1;
            paramInfo.mcname = param.Val2;
            paramInfo.paytype = param.Val3;

            paramInfo.shopid = param.Val4;
            paramInfo.shopname = param.Val5; ;
            paramInfo.operatorid = param.Val6;




            try
            {
                Dictionary<string, string> sParaTemp = new Dictionary<string, string>();
                //必要参数
                sParaTemp.Add("mcid", paramInfo.mcid);
                sParaTemp.Add("mcname", paramInfo.mcname);
                sParaTemp.Add("shopid", paramInfo.shopid);
                sParaTemp.Add("shopname", paramInfo.shopname); ;
                sParaTemp.Add("operatorid", paramInfo.operatorid);

                sParaTemp.Add("paytype", paramInfo.paytype);
                sParaTemp.Add("out_order_no", paramInfo.out_order_no);

                // Besides the receiver fields, the signed set here carries the trade identifiers,
                // the amount and the trade date.
                sParaTemp.Add("listno", paramInfo.listno);
                sParaTemp.Add("out_trade_no", paramInfo.out_trade_no);

                sParaTemp.Add("transaction_id", paramInfo.transaction_id);
                // The amount is signed as its ToString() text, so the serialized body must render
                // the same value. For example, an amount of 100 is signed as "100".
                sParaTemp.Add("amount", paramInfo.amount.ToString());
                sParaTemp.Add("trade_date", paramInfo.trade_date);

           

                // Receivers are parsed as ReceiverInfo2, a different element type from the one the
                // receiver add and remove methods use, before being encoded in place on paramInfo.
                List<ReceiverInfo2> paylist = JsonConvert.DeserializeObject<List<ReceiverInfo2>>(paramInfo.receivers);
                paramInfo.receivers = CommProc.Base64URLEncoder(paylist);
                CommonService.LogHelper.Info("", "请求单次分账", "receivers:" + paramInfo.receivers);
               

                sParaTemp.Add("receivers", paramInfo.receivers);

                sParaTemp.Add("sign_type", "MD5");
                sParaTemp.Add("systemflag", "CY");

                // Signing happens after all fields, including the encoded receivers, are in the
                // dictionary. Adding a field after this point would leave it out of the signature.
                paramInfo.sign = CommProc.BuildRequestMysign(sParaTemp, param.Appsecret);
                paramInfo.sign_type = "MD5";
                paramInfo.systemflag = "CY";

                try
                {
                    JsonSerializerSettings settings = new JsonSerializerSettings();
                    settings.NullValueHandling = NullValueHandling.Ignore;
                    string s_json = JsonConvert.SerializeObject(paramInfo, Formatting.None, settings);
                    CommonService.LogHelper.Info("", "请求单次分账", "服务端发送:" + s_json);

                    string ret = string.Empty;

                    WxSubaccoutWsServiceClient client = new WxSubaccoutWsServiceClient();
               

                    // This method has no trailing return true, because every path inside the try
                    // returns explicitly.
                    ret = client.profitSharing(s_json);//9.3	请求单次分账

                    CommonService.LogHelper.Info("", "请求单次分账", "服务端返回:" + ret);

                    if (!string.IsNullOrEmpty(ret))
                    {
                        resData = JsonConvert.DeserializeObject<R_ProfitShareInfo>(ret);
                        // This is the only method here that checks the reply's codes. Both
                        // returnCode and resultCode must equal "SUCCESS" exactly, with
                        // case-sensitive ordinal comparison. For example, returnCode "SUCCESS"
                        // with resultCode "FAIL" takes the else branch.
                        if (resData != null && !string.IsNullOrEmpty(resData.returnCode) && resData.returnCode.Equals("SUCCESS") && !string.IsNullOrEmpty(resData.resultCode) && resData.resultCode.Equals("SUCCESS"))
                        {
                            return true;
                        }
                        else
                        {
                            // The platform's returnMsg is appended to the E2001 text, and resData
                            // is still returned to the caller.
                            msgInfo = ErrorMsg.E2001("请求单次分账", "平台返回数据错误:" + resData.returnMsg);
                            CommonService.LogHelper.Info("", "请求单次分账", msgInfo.msg);
                            return false;
                        }
                    }
                    else
                    {
                        msgInfo = ErrorMsg.E2001("请求单次分账", "平台返回数据为空");
                        CommonService.LogHelper.Info("", "请求单次分账", msgInfo.msg);
                        return false;
                    }

                }
                catch (Exception ex)
                {
                    // Exceptions from serializing, calling the service, parsing the reply or the
                    // code check all give this fixed message.
                    msgInfo = ErrorMsg.E2001("请求单次分账", "平台请求数据异常");
                    CommonService.LogHelper.Info("", "请求单次分账", msgInfo.msg);
                    return false;
                }



            }
            catch (Exception ex)
            {
                resData = null;



                // Reached only for failures before the service call, such as parsing or encoding
                // receivers or building the signature.
                msgInfo = ErrorMsg.E1002("请求单次分账", "", ex);
                return false;
            }
        }


        /// <summary>
        /// 请求分帐结果查询
        /// </summary>
        /// <param name="paramInfo">请求参数</param>
        /// <param name="resData">返回数据</param> 
        /// <returns></returns>
        public static bool doProfitShareQuery(P_ProfitShareInfo paramInfo, out R_ProfitShareInfo resData, out MsgInfo msgInfo)
        {
            // Uses the same lookup and early return as the other operations.
            msgInfo = null;
            resData = null;
            string msg = string.Empty;
            InterfaceParam param = null;

            bool bRet = false;
            param = new InterfaceParam();
            bRet = profitSharingProc.GetInterfaceParam(8.ToString(), out param, out msg);
            if (!bRet)
            {
                return false;
            }

            // As in doProfitShare, all six configured fields replace whatever the caller supplied.
            paramInfo.mcid = param.Val1;
            paramInfo.mcname = param.Val2;
            paramInfo.paytype = param.Val3;

            paramInfo.shopid = param.Val4;
            paramInfo.shopname = param.Val5; ;
            paramInfo.operatorid = param.Val6;


            try
            {
                // The signed set matches doProfitShare but has no receivers. If
                // paramInfo.receivers is non-null, it is still serialized into the body unchanged
                // and without being encoded.
                Dictionary<string, string> sParaTemp = new Dictionary<string, string>();
                //必要参数
                sParaTemp.Add("mcid", paramInfo.mcid);
                sParaTemp.Add("mcname", paramInfo.mcname);
                sParaTemp.Add("shopid", paramInfo.shopid);
                sParaTemp.Add("shopname", paramInfo.shopname); ;
                sParaTemp.Add("operatorid", paramInfo.operatorid);

                sParaTemp.Add("paytype", paramInfo.paytype);
                sParaTemp.Add("out_order_no", paramInfo.out_order_no);

                sParaTemp.Add("listno", paramInfo.listno);
                sParaTemp.Add("out_trade_no", paramInfo.out_trade_no);

                sParaTemp.Add("transaction_id", paramInfo.transaction_id);
                sParaTemp.Add("amount", paramInfo.amount.ToString());
                sParaTemp.Add("trade_date", paramInfo.trade_date);

                sParaTemp.Add("sign_type", "MD5");
                sParaTemp.Add("systemflag", "CY");

                // The signing key is APPSECRET from the configuration row loaded above.
                paramInfo.sign = CommProc.BuildRequestMysign(sParaTemp, param.Appsecret);
                paramInfo.sign_type = "MD5";
                paramInfo.systemflag = "CY";

                try
                {
                    JsonSerializerSettings settings = new JsonSerializerSettings();
                    settings.NullValueHandling = NullValueHandling.Ignore;
                    string s_json = JsonConvert.SerializeObject(paramInfo, Formatting.None, settings);
                    CommonService.LogHelper.Info("", "查询分账结果", "服务端发送:" + s_json);

                    string ret = string.Empty;
                    CommonService.LogHelper.Info("", "查询分账结果", "服务端发送:" + s_json);

                    WxSubaccoutWsServiceClient client = new WxSubaccoutWsServiceClient();

                    // The reply is parsed but not checked, so the caller must read the query
                    // result from resData.
                    ret = client.profitSharingQuery(s_json);//9.4	请求单次分账结果查询

                    CommonService.LogHelper.Info("", "查询分账结果", "服务端返回:" + ret);

                    if (!string.IsNullOrEmpty(ret))
                    {
                        // A non-empty reply that fails to parse throws into the inner catch and
                        // gives the request-exception message.
                        resData = JsonConvert.DeserializeObject<R_ProfitShareInfo>(ret);
                    }
                    else
                    {
                        msgInfo = ErrorMsg.E2001("查询分账结果", "平台返回数据为空");
                        CommonService.LogHelper.Info("", "查询分账结果", msgInfo.msg);
                        return false;
                    }

                }
                catch (Exception ex)
                {
                    msgInfo = ErrorMsg.E2001("查询分账结果", "平台请求数据异常");
                    CommonService.LogHelper.Info("", "查询分账结果", msgInfo.msg);
                    return false;
                }



            }
            catch (Exception ex)
            {
                resData = null;



                msgInfo = ErrorMsg.E1002("查询分账结果", "", ex);
                return false;
            }
            // True means only that a non-empty reply was parsed.
            return true;
        }



        /// <summary>
        /// 完结分账
        /// </summary>
        /// <param name="paramInfo">请求参数</param>
        /// <param name="resData">返回数据</param> 
        /// <returns></returns>
        public static bool doProfitSharingFinish(P_ProfitShareInfo paramInfo, out R_ProfitShareInfo resData, out MsgInfo msgInfo)
        {
            // Outputs start null, so an early return leaves both null.
            msgInfo = null;
            resData = null;
            string msg = string.Empty;
            InterfaceParam param = null;

            bool bRet = false;
            param = new InterfaceParam();
            // Only a successful lookup reaches the field mapping and the signing below.
            bRet = profitSharingProc.GetInterfaceParam(8.ToString(), out param, out msg);
            if (!bRet)
            {
                return false;
            }

            // Only the merchant fields come from configuration here. shopid, shopname, operatorid
            // and posid are taken from the caller unchanged, and null values are still added to
            // the dictionary.
            paramInfo.mcid = param.Val1;
            paramInfo.mcname = param.Val2;
            paramInfo.paytype = param.Val3;
            try
            {
                Dictionary<string, string> sParaTemp = new Dictionary<string, string>();
                //必要参数
                sParaTemp.Add("mcid", paramInfo.mcid);
                sParaTemp.Add("mcname", paramInfo.mcname);
                sParaTemp.Add("shopid", paramInfo.shopid);
                sParaTemp.Add("shopname", paramInfo.shopname);
                // posid joins the signed set in this method and in the two return-related methods,
                // unlike the first four operations.
                sParaTemp.Add("posid", paramInfo.posid);
                sParaTemp.Add("operatorid", paramInfo.operatorid);
                sParaTemp.Add("paytype", paramInfo.paytype);
                sParaTemp.Add("out_order_no", paramInfo.out_order_no);

                sParaTemp.Add("listno", paramInfo.listno);
                sParaTemp.Add("out_trade_no", paramInfo.out_trade_no);

                sParaTemp.Add("transaction_id", paramInfo.transaction_id);
                sParaTemp.Add("amount", paramInfo.amount.ToString());
                sParaTemp.Add("trade_date", paramInfo.trade_date);
                // description is the last business field signed. It is followed by the two fixed
                // fields that every operation adds.
                sParaTemp.Add("description", paramInfo.description);


                sParaTemp.Add("sign_type", "MD5");
                sParaTemp.Add("systemflag", "CY");

                // The signature covers the caller-supplied shop fields, so they must already hold
                // their final values at this point.
                paramInfo.sign = CommProc.BuildRequestMysign(sParaTemp, param.Appsecret);
                paramInfo.sign_type = "MD5";
                paramInfo.systemflag = "CY";

                try
                {
                    JsonSerializerSettings settings = new JsonSerializerSettings();
                    settings.NullValueHandling = NullValueHandling.Ignore;
                    string s_json = JsonConvert.SerializeObject(paramInfo, Formatting.None, settings);
                    CommonService.LogHelper.Info("", "完结分账", "服务端发送:" + s_json);

                    string ret = string.Empty;

                    WxSubaccoutWsServiceClient client = new WxSubaccoutWsServiceClient();

                    // A non-empty reply counts as success whatever status it reports.
                    ret = client.profitSharingFinish(s_json);//9.5	请求完结分账

                    CommonService.LogHelper.Info("", "完结分账", "服务端返回:" + ret);

                    if (!string.IsNullOrEmpty(ret))
                    {
                        resData = JsonConvert.DeserializeObject<R_ProfitShareInfo>(ret);
                    }
                    else
                    {
                        msgInfo = ErrorMsg.E2001("完结分账", "平台返回数据为空");
                        CommonService.LogHelper.Info("", "完结分账", msgInfo.msg);
                        return false;
                    }

                }
                catch (Exception ex)
                {
                    msgInfo = ErrorMsg.E2001("完结分账", "平台请求数据异常");
                    CommonService.LogHelper.Info("", "完结分账", msgInfo.msg);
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



        /// <summary>
        /// 完结分帐结果查询
        /// </summary>
        /// <param name="paramInfo">请求参数</param>
        /// <param name="resData">返回数据</param> 
        /// <returns></returns>
        public static bool doProfitSharingFinishQuery(P_ProfitShareInfo paramInfo, out R_ProfitShareInfo resData, out MsgInfo msgInfo)
        {
            // Has the same structure as doProfitSharingFinish. Only the service method and the log
            // label differ.
            msgInfo = null;
            resData = null;
            string msg = string.Empty;
            InterfaceParam param = null;

            bool bRet = false;
            param = new InterfaceParam();
            bRet = profitSharingProc.GetInterfaceParam(8.ToString(), out param, out msg);
            if (!bRet)
            {
                return false;
            }

            // The merchant fields come from configuration, and the shop, POS and operator fields
            // are left as the caller set them.
            paramInfo.mcid = param.Val1;
            paramInfo.mcname = param.Val2;
            paramInfo.paytype = param.Val3;
            try
            {
                // The signed fields are identical to those of doProfitSharingFinish.
                Dictionary<string, string> sParaTemp = new Dictionary<string, string>();
                //必要参数
                sParaTemp.Add("mcid", paramInfo.mcid);
                sParaTemp.Add("mcname", paramInfo.mcname);
                sParaTemp.Add("shopid", paramInfo.shopid);
                sParaTemp.Add("shopname", paramInfo.shopname);
                sParaTemp.Add("posid", paramInfo.posid);
                sParaTemp.Add("operatorid", paramInfo.operatorid);
                sParaTemp.Add("paytype", paramInfo.paytype);
                sParaTemp.Add("out_order_no", paramInfo.out_order_no);
                sParaTemp.Add("listno", paramInfo.listno);
                sParaTemp.Add("out_trade_no", paramInfo.out_trade_no);

                sParaTemp.Add("transaction_id", paramInfo.transaction_id);
                sParaTemp.Add("amount", paramInfo.amount.ToString());
                sParaTemp.Add("trade_date", paramInfo.trade_date);
                sParaTemp.Add("description", paramInfo.description);


                sParaTemp.Add("sign_type", "MD5");
                sParaTemp.Add("systemflag", "CY");

                // Any field changed after this line would make the serialized body differ from the
                // signed values.
                paramInfo.sign = CommProc.BuildRequestMysign(sParaTemp, param.Appsecret);
                paramInfo.sign_type = "MD5";
                paramInfo.systemflag = "CY";

                try
                {
                    JsonSerializerSettings settings = new JsonSerializerSettings();
                    settings.NullValueHandling = NullValueHandling.Ignore;
                    string s_json = JsonConvert.SerializeObject(paramInfo, Formatting.None, settings);
                    CommonService.LogHelper.Info("", "完结分账查询", "服务端发送:" + s_json);

                    string ret = string.Empty;

                    WxSubaccoutWsServiceClient client = new WxSubaccoutWsServiceClient();

                    // The reply is passed back as parsed, without checking any status field.
                    ret = client.profitSharingFinshQuery(s_json);//9.6	请求完结分账结果查询

                    CommonService.LogHelper.Info("", "完结分账查询", "服务端返回:" + ret);

                    if (!string.IsNullOrEmpty(ret))
                    {
                        resData = JsonConvert.DeserializeObject<R_ProfitShareInfo>(ret);
                    }
                    else
                    {
                        msgInfo = ErrorMsg.E2001("完结分账查询", "平台返回数据为空");
                        CommonService.LogHelper.Info("", "完结分账查询", msgInfo.msg);
                        return false;
                    }

                }
                catch (Exception ex)
                {
                    // This covers service-call and parsing failures, and resData is left null
                    // unless parsing completed first.
                    msgInfo = ErrorMsg.E2001("完结分账查询", "平台请求数据异常");
                    CommonService.LogHelper.Info("", "完结分账查询", msgInfo.msg);
                    return false;
                }



            }
            catch (Exception ex)
            {
                resData = null;



                // Failures from building the signature end here with an E1002 message that carries
                // the exception.
                msgInfo = ErrorMsg.E1002("完结分账查询", "", ex);
                return false;
            }
            return true;
        }



        /// <summary>
        /// 　请求分帐回退
        /// </summary>
        /// <param name="paramInfo">请求参数</param>
        /// <param name="resData">返回数据</param> 
        /// <returns></returns>
        public static bool doProfitSharingReturn(P_ProfitShareInfo paramInfo, out R_ProfitShareInfo resData, out MsgInfo msgInfo)
        {
            // Outputs start null, and a failed configuration lookup keeps them that way.
            msgInfo = null;
            resData = null;
            string msg = string.Empty;
            InterfaceParam param = null;

            bool bRet = false;
            param = new InterfaceParam();
            bRet = profitSharingProc.GetInterfaceParam(8.ToString(), out param, out msg);
            if (!bRet)
            {
                return false;
            }
            // All six configured fields are overwritten, as in doProfitShare and
            // doProfitShareQuery.
            paramInfo.mcid = param.Val1;
            paramInfo.mcname = param.Val2;
            paramInfo.paytype = param.Val3;
            paramInfo.shopid = param.Val4;
            paramInfo.shopname = param.Val5;
            paramInfo.operatorid = param.Val6;

            try
            {
                Dictionary<string, string> sParaTemp = new Dictionary<string, string>();
                //必要参数
                sParaTemp.Add("mcid", paramInfo.mcid);
                sParaTemp.Add("mcname", paramInfo.mcname);
                sParaTemp.Add("shopid", paramInfo.shopid);
                sParaTemp.Add("shopname", paramInfo.shopname);
                sParaTemp.Add("posid", paramInfo.posid);
                sParaTemp.Add("operatorid", paramInfo.operatorid);
                sParaTemp.Add("paytype", paramInfo.paytype);
                // Exactly one order key is signed. out_order_no wins whenever it is non-empty, and
                // order_id is used only otherwise. For example, with out_order_no "" and order_id
                // "A1", only order_id is signed, although the serializer still sends every
                // non-null property, so an empty out_order_no is also sent.
                if (!string.IsNullOrEmpty(paramInfo.out_order_no))
                {
                    sParaTemp.Add("out_order_no", paramInfo.out_order_no);
                }
                else
                {
                    sParaTemp.Add("order_id", paramInfo.order_id);
                }
                sParaTemp.Add("listno", paramInfo.listno);


                // out_return_no identifies this return request and is signed alongside the trade
                // fields.
                sParaTemp.Add("out_return_no", paramInfo.out_return_no);
                sParaTemp.Add("transaction_id", paramInfo.transaction_id);
                sParaTemp.Add("amount", paramInfo.amount.ToString());
                sParaTemp.Add("trade_date", paramInfo.trade_date);
                sParaTemp.Add("description", paramInfo.description);


                sParaTemp.Add("sign_type", "MD5");
                sParaTemp.Add("systemflag", "CY");

                // The signature is built over whichever order key was chosen above, plus the
                // return and trade fields.
                paramInfo.sign = CommProc.BuildRequestMysign(sParaTemp, param.Appsecret);
                paramInfo.sign_type = "MD5";
                paramInfo.systemflag = "CY";

                try
                {
                    JsonSerializerSettings settings = new JsonSerializerSettings();
                    settings.NullValueHandling = NullValueHandling.Ignore;
                    string s_json = JsonConvert.SerializeObject(paramInfo, Formatting.None, settings);
                    CommonService.LogHelper.Info("", "分账回退", "服务端发送:" + s_json);

                    string ret = string.Empty;

                    CommonService.LogHelper.Info("", "分账回退", "发送服务端:" + s_json);

                    WxSubaccoutWsServiceClient client = new WxSubaccoutWsServiceClient();

                    // Any non-empty reply is parsed and reported as success, and the caller must
                    // check the reply's codes in resData.
                    ret = client.profitSharingReturn(s_json);//9.7	请求分账回退

                    CommonService.LogHelper.Info("", "分账回退", "服务端返回:" + ret);

                    if (!string.IsNullOrEmpty(ret))
                    {
                        resData = JsonConvert.DeserializeObject<R_ProfitShareInfo>(ret);
                    }
                    else
                    {
                        msgInfo = ErrorMsg.E2001("分账回退", "平台返回数据为空");
                        CommonService.LogHelper.Info("", "分账回退", msgInfo.msg);
                        return false;
                    }

                }
                catch (Exception ex)
                {
                    // Service-call and parsing failures end here, while exceptions during signing
                    // reach the outer handler.
                    msgInfo = ErrorMsg.E2001("分账回退", "平台请求数据异常");
                    CommonService.LogHelper.Info("", "分账回退", msgInfo.msg);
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



        /// <summary>
        /// 　请求分帐回退结果查询
        /// </summary>
        /// <param name="paramInfo">请求参数</param>
        /// <param name="resData">返回数据</param> 
        /// <returns></returns>
        public static bool doProfitSharingReturnQuery(P_ProfitShareInfo paramInfo, out R_ProfitShareInfo resData, out MsgInfo msgInfo)
        {
            // Outputs start null, so an early return leaves both null.
            msgInfo = null;
            resData = null;
            string msg = string.Empty;
            InterfaceParam param = null;

            bool bRet = false;
            param = new InterfaceParam();
            bRet = profitSharingProc.GetInterfaceParam(8.ToString(), out param, out msg);
            if (!bRet)
            {
                return false;
            }

            // Only the merchant fields are overwritten. The shop, POS and operator fields keep the
            // caller's values.
            paramInfo.mcid = param.Val1;
            paramInfo.mcname = param.Val2;
            paramInfo.paytype = param.Val3;

            try
            {
                Dictionary<string, string> sParaTemp = new Dictionary<string, string>();
                //必要参数
                sParaTemp.Add("mcid", paramInfo.mcid);
                sParaTemp.Add("mcname", paramInfo.mcname);
                sParaTemp.Add("shopid", paramInfo.shopid);
                sParaTemp.Add("shopname", paramInfo.shopname);
                sParaTemp.Add("posid", paramInfo.posid);
                sParaTemp.Add("operatorid", paramInfo.operatorid);
                sParaTemp.Add("paytype", paramInfo.paytype);
                // The same order-key choice as doProfitSharingReturn applies: out_order_no if
                // non-empty, otherwise order_id.
                if (!string.IsNullOrEmpty(paramInfo.out_order_no))
                {
                    sParaTemp.Add("out_order_no", paramInfo.out_order_no);
                }
                else
                {
                    sParaTemp.Add("order_id", paramInfo.order_id);
                }
                sParaTemp.Add("listno", paramInfo.listno);
                // The query signs only the order key, listno and out_return_no after the shop
                // fields, with no amount, transaction or date fields.
                sParaTemp.Add("out_return_no", paramInfo.out_return_no);


                sParaTemp.Add("sign_type", "MD5");
                sParaTemp.Add("systemflag", "CY");

                paramInfo.sign = CommProc.BuildRequestMysign(sParaTemp, param.Appsecret);
                paramInfo.sign_type = "MD5";
                paramInfo.systemflag = "CY";

                try
                {
                    JsonSerializerSettings settings = new JsonSerializerSettings();
                    settings.NullValueHandling = NullValueHandling.Ignore;
                    string s_json = JsonConvert.SerializeObject(paramInfo, Formatting.None, settings);
                    CommonService.LogHelper.Info("", "分账回退查询", "服务端发送:" + s_json);

                    string ret = string.Empty;

                    WxSubaccoutWsServiceClient client = new WxSubaccoutWsServiceClient();

                    // The parsed reply is returned without any check of its status fields.
                    ret = client.profitSharingReturnQuery(s_json);//9.8	请求分账回退结果查询

                    CommonService.LogHelper.Info("", "分账回退查询", "服务端返回:" + ret);

                    if (!string.IsNullOrEmpty(ret))
                    {
                        resData = JsonConvert.DeserializeObject<R_ProfitShareInfo>(ret);
                    }
                    else
                    {
                        msgInfo = ErrorMsg.E2001("分账回退查询", "平台返回数据为空");
                        CommonService.LogHelper.Info("", "分账回退查询", msgInfo.msg);
                        return false;
                    }

                }
                catch (Exception ex)
                {
                    msgInfo = ErrorMsg.E2001("分账回退查询", "平台请求数据异常");
                    CommonService.LogHelper.Info("", "分账回退查询", msgInfo.msg);
                    return false;
                }



            }
            catch (Exception ex)
            {
                resData = null;



                msgInfo = ErrorMsg.E1002("分账回退查询", "", ex);
                return false;
            }
            // True here means a non-empty reply was received and parsed.
            return true;
        }
    }
}
