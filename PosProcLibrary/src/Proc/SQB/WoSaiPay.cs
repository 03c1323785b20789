/*
 * Wraps a payment gateway's HTTP JSON API for a POS terminal: activating a terminal, checking in,
 * paying, precreating, refunding, querying, cancelling and revoking. Each call builds a JObject of
 * business fields and signs it with the MD5 of its serialized text followed by a secret key. It
 * then posts that same text to api_domain plus an endpoint path through HttpUtil.httpPost. The
 * reply is parsed as JSON, and result_code decides the branch: "200" leads into biz_response,
 * anything else copies error_code and error_message. activate and checkIn hand back a terminal_sn
 * and terminal_key, and the other calls take such a pair and sign with its key. Most methods fill
 * a typed response through SQBProc and log each step, while cancel and revoke return the raw
 * biz_response or null.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using Newtonsoft.Json.Linq;
using PosProcLibrary.Utils;

namespace PosProcLibrary.Proc.SQB
{
    /// <summary>
    /// Every method is static and builds its request from its own arguments, so the calls share no
    /// data except the api_domain string.
    /// </summary>
    public class WoSaiPay
    {
        /// <summary>
        /// Each endpoint path is appended to this by plain string concatenation, so it must keep
        /// its trailing slash; for example api_domain + "upay/v2/pay" forms the pay URL. It is
        /// public and not readonly, so assigning it changes the target of every later call in the
        /// process.
        /// </summary>
        public static string api_domain = "https://api.shouqianba.com/";

        /// <summary>
        /// 
        /// </summary>
        /// <param name="vendor_sn">服务商编号</param>
        /// <param name="vendor_key">服务商密钥</param>
        /// <param name="code">终端激活码（ 目前大部分商户门店入驻收钱吧后，我们会在支付宝/微信记录中发送激活码）</param>
        /// <param name="app_id">AppID/SPID（ 部分特定渠道要求各服务商提供自己的 APPID/SPID）</param>
        /// <param name="device_id">设备唯一标识 （ 尽量保证每一台物理机的唯一性，IMEI、MEID、SN、UUID以及序列号都可以）</param>
        /// <param name="name">设备名</param>
        /// <param name="client_sn">客户端自定义设备号 （申请查询后再申请的时候，client_sn 需要用原来的）</param>
        /// <returns></returns>
        public static int activate(WoSaiDataActivateReq req,out WoSaiDataActivateResp resp)
        {
            // Starts as the failure code; the method returns 0 only when the reply carries
            // result_code "200", and -1 otherwise.
            int iRet = -1;
            resp = new WoSaiDataActivateResp();

            string vendor_sn = "", vendor_key = "", code = "", app_id = "", device_id = "", name = "", client_sn = "";
          
            // resp is passed as an out argument, so IniData must assign it; the object created on
            // the line above is replaced by whatever IniData produces, and the fields set further
            // down are written onto that instance.
            SQBProc.IniData(out resp);

            vendor_sn = req.vendor_sn;
            vendor_key = req.vendor_key;
            code = req.code;
            app_id = req.app_id;
            device_id = req.device_id;
            name = req.name;
            client_sn = req.client_sn;
            string strClientSn ="";
            string strUser = "";
            string strInfo = "【激活操作_activate】";
            strClientSn = client_sn;
            // Each step is logged with client_sn as the key, an empty user and a step tag; later
            // log lines include the signature and the full request text.
            CommonUtils.WriteVELLAVANLog(1, strClientSn, strUser, strInfo + "<2.1.1>付值");

            // Activation is the only call that signs with the vendor key and posts with vendor_sn;
            // every other call here uses a terminal_sn and its terminal_key.
            string api_context = "terminal/activate";
            string api_url = api_domain + api_context;
            //构造业务请求参数集 
            JObject bizContent = new JObject();
            bizContent.Add(new JProperty("code", code));
            bizContent.Add(new JProperty("device_id", device_id));
            bizContent.Add(new JProperty("app_id", app_id));
            bizContent.Add(new JProperty("client_sn", client_sn));
            bizContent.Add(new JProperty("name", name));
            // sdk_version is fixed to "C#". Like every property added above, it is part of the
            // signed text, so adding, removing or reordering properties changes the signature.
            bizContent.Add(new JProperty("sdk_version", "C#"));
            //生成签名业务参数 签名算法为md5(的业务参数+密钥)
            CommonUtils.WriteVELLAVANLog(1, strClientSn, strUser, strInfo + "<2.1.2>准备签名");
            // The key is appended straight after the serialized JSON with no separator. The posted
            // body comes from a second ToString() call on the unchanged object, so both strings
            // match; editing bizContent between signing and posting would make the body differ
            // from what was signed.
            string signature = getSign(bizContent.ToString() + vendor_key);
            CommonUtils.WriteVELLAVANLog(1, strClientSn, strUser, strInfo + "<2.1.2>签名结果[" + signature + "]");

            // The request log records the body, URL and vendor_sn; vendor_key itself is not
            // written, only the signature derived from it.
            CommonUtils.WriteVELLAVANLog(1, strClientSn, strUser, strInfo + "<2.2.1>发送请求[" + bizContent.ToString() + "] 地址[ " + api_url + " ] sn[" + vendor_sn + "]");
            //发送Post请求  
            string response = HttpUtil.httpPost(api_url, bizContent.ToString(), signature, vendor_sn);
            CommonUtils.WriteVELLAVANLog(1, strClientSn, strUser, strInfo + "<2.2.2>收到回复[" + iRet + "]");

            //解析返回String -json 
            JObject resJson = JObject.Parse(response); //json转换

            // JObject.Parse above throws on text that is not JSON, and the JObject indexer returns
            // null for an absent property, so a reply without result_code surfaces as an exception
            // rather than as -1; nothing in this method catches either.
            string retCode = resJson["result_code"].ToString();//获取返回状态码
            resp.result_code = retCode;
            CommonUtils.WriteVELLAVANLog(1, strClientSn, strUser, strInfo + "<2.3.1>返回码[" + retCode + "]");

            //主要是通过result_code判断  200：成功 返回Header包含终端sn和终端key 其余为失败
            if (retCode.Equals("200"))
            {
                //成功 激活成功 返回业务参数包括sn和key和secret --- 所以靠sn和key，以并且需要保存到本地

                iRet = 0;
                // biz_response is serialized back to text and parsed into its own JObject.
                // terminal_sn and terminal_key are read from it, and this is the pair that checkIn
                // takes in its request and signs with.
                string Result = resJson["biz_response"].ToString(); //解析biz_response
                JObject biz_res = JObject.Parse(Result); //json转换

                CommonUtils.WriteVELLAVANLog(1, strClientSn, strUser, strInfo + "<2.3.2>返回明细[" + Result + "]");
                string terminal_sn = biz_res["terminal_sn"].ToString();
                string terminal_key = biz_res["terminal_key"].ToString();
                resp.terminal_sn = terminal_sn;
                resp.terminal_key = terminal_key;
                // On success the method returns here, so the shared return at the end is reached
                // only from the error branch.
                return iRet;
            }
            else
            {
                iRet = -1;
                // On failure only errorCode and errorMsg are set on resp; terminal_sn and
                // terminal_key keep the values IniData gave them.
                string error_code = resJson["error_code"].ToString();
                string error_message = resJson["error_message"].ToString();
                resp.errorCode = error_code;
                resp.errorMsg = error_message;
                CommonUtils.WriteVELLAVANLog(1, strClientSn, strUser, strInfo + "<2.4.1>处理错误 返回[错误码：" + error_code + "\n返回信息：" + error_message + "]");
                //失败 返回错误码  略 等下次操作
            }
            return iRet;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="req">请求头要终端sn和终端秘钥 服务器默认指定 </param>
        /// <returns></returns>
        public static int checkIn(WoSaiDataCheckInReq req,out WoSaiDataCheckInResp resp)
        {
            // Returns 0 for result_code "200" and -1 otherwise; unlike activate, the success
            // branch does not return early and falls through to the common return.
            int iRet = -1;

            string terminal_sn = "", terminal_key = "";
            terminal_sn = req.terminal_sn;
            terminal_key = req.terminal_key;

            string client_sn, device_id;
            string strClientSn = "";
            string strUser = "";
            string strInfo = "【签到操作_checkin】";

            client_sn = req.client_sn;
            device_id = req.device_id;
            strClientSn = client_sn;
            CommonUtils.WriteVELLAVANLog(1, strClientSn, strUser, strInfo + "<2.1.1>付值");
            resp = new WoSaiDataCheckInResp();
            // resp is created and initialised only after the first log line; everything read from
            // req before this is just copied into locals.
            SQBProc.IniData(out resp);

            string api_context = "terminal/checkin";
            string api_url = api_domain + api_context;
            //构造业务请求参数集 
            JObject bizContent = new JObject();
            bizContent.Add(new JProperty("terminal_sn", terminal_sn));
            bizContent.Add(new JProperty("device_id", device_id));
            // os_info is always sent as an empty string and sdk_version is fixed to "C#", yet both
            // are still covered by the signature.
            bizContent.Add(new JProperty("os_info", ""));
            bizContent.Add(new JProperty("sdk_version", "C#"));

            //生成签名业务参数 签名算法为md5(的业务参数+密钥)
            CommonUtils.WriteVELLAVANLog(1, strClientSn, strUser, strInfo + "<2.1.2>准备签名");
            // Signed with the terminal_key passed in and posted with the matching terminal_sn, so
            // check-in needs a pair from activate or from an earlier check-in.
            string signature = getSign(bizContent.ToString() + terminal_key);
            CommonUtils.WriteVELLAVANLog(1, strClientSn, strUser, strInfo + "<2.1.2>签名结果[" + signature + "]");

            CommonUtils.WriteVELLAVANLog(1, strClientSn, strUser, strInfo + "<2.2.1>发送请求[" + bizContent.ToString() + "] 地址[ " + api_url + " ] terminal_sn[" + terminal_sn + "]");
            //发送Post请求  
            string response = HttpUtil.httpPost(api_url, bizContent.ToString(), signature, terminal_sn);
            CommonUtils.WriteVELLAVANLog(1, strClientSn, strUser, strInfo + "<2.2.2>收到回复[" + response+ "]");

            //解析返回String -json 
            JObject resJson = JObject.Parse(response); //json转换

            string retCode = resJson["result_code"].ToString();//获取返回状态码
            resp.result_code = retCode;
            CommonUtils.WriteVELLAVANLog(1, strClientSn, strUser, strInfo + "<2.3.1>返回码[" + retCode + "]");

            //主要是通过resutl_code判断  200：成功 返回Header包含终端sn和终端key 其余为失败
            if (retCode.Equals("200"))
            { //成功 返回业务参数包括新的sn和key，需要保存到本地

                iRet = 0;
                string Result = resJson["biz_response"].ToString(); //解析biz_response
                JObject biz_res = JObject.Parse(Result); //json转换

                CommonUtils.WriteVELLAVANLog(1, strClientSn, strUser, strInfo + "<2.3.2>返回明细[" + Result + "]");

                // The locals are overwritten with the pair from biz_response, so after a
                // successful check-in resp holds the new terminal_sn and terminal_key while req
                // still holds the old pair.
                terminal_sn = biz_res["terminal_sn"].ToString();
                terminal_key = biz_res["terminal_key"].ToString();
                resp.terminal_sn = terminal_sn;
                resp.terminal_key = terminal_key;
            }
            else
            {
                iRet = -1;
                string error_code = resJson["error_code"].ToString();
                string error_message = resJson["error_message"].ToString();
                resp.errorCode = error_code;
                resp.errorMsg = error_message;
                CommonUtils.WriteVELLAVANLog(1, strClientSn, strUser, strInfo + "<2.4.1>处理错误 返回[错误码：" + error_code + "\n返回信息：" + error_message + "]");
                //失败 返回错误码  略 等下次操作
            }
            return iRet;
        }

        /// <summary>
        /// 付款
        /// </summary>
        /// <param name="req">sn,key根据签到而来</param>
        /// <param name="resp"></param>
        /// <returns></returns>
        public static int pay(WoSaiDataSaleReq req,out WoSaiDataSaleResp resp)
        {
            // On a "200" reply the return value is whatever SQBProc.assignData returns, so a
            // successful round trip can still yield a non-zero code; any other result_code gives
            // -1.
            int iRet = -1;

            string strClientSn = "";
            string strUser = "";
            string strInfo = "【付款操作_pay】";

            // posId is only the log key here; it is not added to the request body.
            strClientSn = req.posId;
            CommonUtils.WriteVELLAVANLog(1, strClientSn, strUser, strInfo + "<2.1.1>付值");

            resp = new WoSaiDataSaleResp();
            SQBProc.IniData(out resp);

            string api_context = "upay/v2/pay";
            string api_url = api_domain + api_context;
            //构造业务请求参数集 
            JObject bizContent = new JObject();
            // Values are taken from req as they are, without the CommonUtils.StandString pass that
            // refund and query apply, and each becomes a property in this fixed order within the
            // signed text.
            bizContent.Add(new JProperty("terminal_sn", req.terminal_sn));
            bizContent.Add(new JProperty("client_sn",req.client_sn));
            bizContent.Add(new JProperty("total_amount",req.total_amount));
            bizContent.Add(new JProperty("payway",req.payway));
            bizContent.Add(new JProperty("dynamic_id",req.dynamic_id));
            bizContent.Add(new JProperty("subject",req.subject));
            bizContent.Add(new JProperty("operator",req.sOperator));
            bizContent.Add(new JProperty("description",req.description));
            bizContent.Add(new JProperty("longitude",req.longitude));
            bizContent.Add(new JProperty("latitude",req.latitude));
            bizContent.Add(new JProperty("device_id",req.device_id));
            bizContent.Add(new JProperty("reflect",req.reflect));
            bizContent.Add(new JProperty("notify_url",req.notify_url));

            //生成签名业务参数 签名算法为md5(的业务参数+密钥)
            CommonUtils.WriteVELLAVANLog(1, strClientSn, strUser, strInfo + "<2.1.2>准备签名");
            // Signed with req.terminal_key, which must belong to the req.terminal_sn that
            // accompanies the post.
            string signature = getSign(bizContent.ToString() + req.terminal_key);
            CommonUtils.WriteVELLAVANLog(1, strClientSn, strUser, strInfo + "<2.1.2>签名结果[" + signature + "]");

            CommonUtils.WriteVELLAVANLog(1, strClientSn, strUser, strInfo + "<2.2.1>发送请求[" + bizContent.ToString() + "] 地址[ " + api_url + " ] terminal_sn[" + req.terminal_sn + "]");
            //发送Post请求  
            string response = HttpUtil.httpPost(api_url, bizContent.ToString(), signature, req.terminal_sn);
            CommonUtils.WriteVELLAVANLog(1, strClientSn, strUser, strInfo + "<2.2.2>收到回复[" + response + "]");

            //解析返回String -json 
            JObject resJson = JObject.Parse(response); //json转换

            string retCode = resJson["result_code"].ToString();//获取返回状态码
            CommonUtils.WriteVELLAVANLog(1, strClientSn, strUser, strInfo + "<2.3.1>返回码[" + retCode + "]");

            //主要是通过resutl_code判断  200：成功 其余为失败
            if (retCode.Equals("200")) 
            {
                iRet = 0;
                string Result = resJson["biz_response"].ToString(); //解析biz_response
                CommonUtils.WriteVELLAVANLog(1, strClientSn, strUser, strInfo + "<2.3.2>返回明细[" + Result + "]");
                // assignData receives the parsed biz_response and assigns resp through out,
                // replacing the IniData instance; its int result becomes the method's return
                // value.
                iRet = SQBProc.assignData(JObject.Parse(Result), out resp);
                CommonUtils.WriteVELLAVANLog(1, strClientSn, strUser, strInfo + "<2.3.3>返回信息[" + PbUtil.Serialize(resp) + "]");
                return iRet;
            }
            else
            {
                iRet = -1;
                string error_code = resJson["error_code"].ToString();
                string error_message = resJson["error_message"].ToString();
                // Only error_code and error_message are filled on this path; other resp fields
                // keep their IniData values.
                resp.error_code = error_code;
                resp.error_message = error_message;
                CommonUtils.WriteVELLAVANLog(1, strClientSn, strUser, strInfo + "<2.4.1>处理错误 返回[错误码：" + error_code + "\n返回信息：" + error_message + "]");
                //失败 返回错误码  略 等下次操作
            }
            return iRet;
        }

        /// <summary>
        /// 在没有原始参考号和授权码时发起退款
        /// 0-成功 -1 失败
        /// </summary>
        /// <param name="req"></param>
        /// <param name="resp"></param>
        /// <returns></returns>
        public static int refund(WoSaiDataRefundReq req, out WoSaiDataRefundResp resp)
        {
            string terminal_sn = "", terminal_key = "";

            int iRet = -1;

            string strClientSn = "";
            string strUser = "";
            string strInfo = "【退款操作_refund_20180424】";
            strClientSn = req.posId;
            CommonUtils.WriteVELLAVANLog(1, strClientSn, strUser, strInfo + "<2.1.1>付值");

            resp = new WoSaiDataRefundResp();
            SQBProc.IniData(out resp);
            // The terminal pair and every business field below go through CommonUtils.StandString
            // before use, so the signed text and the posted body both carry the values it returns.
            terminal_sn = CommonUtils.StandString(req.terminal_sn);
            terminal_key = CommonUtils.StandString(req.terminal_key);
            
            string api_context = "upay/v2/refund";
            string api_url = api_domain + api_context;
            //构造业务请求参数集 
            JObject bizContent = new JObject();
            bizContent.Add(new JProperty("terminal_sn", terminal_sn));
            bizContent.Add(new JProperty("sn", CommonUtils.StandString(req.sn)));
            bizContent.Add(new JProperty("client_sn", CommonUtils.StandString(req.client_sn)));
            bizContent.Add(new JProperty("client_tsn", CommonUtils.StandString(req.client_tsn)));
            bizContent.Add(new JProperty("refund_request_no", CommonUtils.StandString(req.refund_request_no)));
            bizContent.Add(new JProperty("operator", CommonUtils.StandString(req.sOperator)));
            // The refund amount is sent in its StandString form, while the unmodified
            // req.refund_amount is what gets copied into resp.total_amount on success.
            bizContent.Add(new JProperty("refund_amount", CommonUtils.StandString(req.refund_amount)));

            //生成签名业务参数 签名算法为md5(的业务参数+密钥)
            CommonUtils.WriteVELLAVANLog(1, strClientSn, strUser, strInfo + "<2.1.2>准备签名");
            // Same scheme as the other calls: MD5 of the serialized body with terminal_key
            // appended; the post below reuses an identical ToString() of the same object.
            string signature = getSign(bizContent.ToString() + terminal_key);
            CommonUtils.WriteVELLAVANLog(1, strClientSn, strUser, strInfo + "<2.1.2>签名结果[" + signature + "]");

            //发送Post请求  
            string response = HttpUtil.httpPost(api_url, bizContent.ToString(), signature, terminal_sn);
            CommonUtils.WriteVELLAVANLog(1, strClientSn, strUser, strInfo + "<2.2.2>收到回复[" + response + "]");

            //解析返回String -json 
            JObject resJson = JObject.Parse(response); //json转换

            string retCode = resJson["result_code"].ToString();//获取返回状态码
            CommonUtils.WriteVELLAVANLog(1, strClientSn, strUser, strInfo + "<2.3.1>返回码[" + retCode + "]");

            //主要是通过resutl_code判断  200：成功 其余为失败
            if (retCode.Equals("200"))
            {
                iRet = 0;
                string Result = resJson["biz_response"].ToString(); //解析biz_response

                CommonUtils.WriteVELLAVANLog(1, strClientSn, strUser, strInfo + "<2.3.2.1>返回明细[" + Result + "] 退款金额:" + req.refund_amount);
                // assignData replaces resp. The next log line shows the total_amount it produced,
                // and that value is then discarded.
                iRet = SQBProc.assignData(JObject.Parse(Result), out resp);
                CommonUtils.WriteVELLAVANLog(1, strClientSn, strUser, strInfo + "<2.3.2.2> [空]处理后的取到退款金额:" + resp.total_amount);
                // total_amount is cleared and refilled from the requested refund_amount only when
                // assignData returned 0. For example, refund_amount "100" with assignData 0 gives
                // total_amount "100"; any other assignData result leaves it empty, and that result
                // is still returned.
                resp.total_amount = "";
                if (iRet == 0)
                {
                    resp.total_amount = req.refund_amount;
                }
                CommonUtils.WriteVELLAVANLog(1, strClientSn, strUser, strInfo + "<2.3.3>返回信息[" + PbUtil.Serialize(resp) + "] 退款金额:" + resp.total_amount);
                return iRet;

            }
            else
            {
                iRet = -1;
                string error_code = resJson["error_code"].ToString();
                string error_message = resJson["error_message"].ToString();
                resp.error_code = error_code;
                resp.error_message = error_message;
                CommonUtils.WriteVELLAVANLog(1, strClientSn, strUser, strInfo + "<2.4.1>处理错误 返回[错误码：" + error_code + "\n返回信息：" + error_message + "]");
               
            }
            return iRet;
        }

        /// <summary>
        /// 查询账单
        /// </summary>
        /// <param name="req">终端sn与流水号二选一（优先使用sn）；client_sn为商户系统内部的交易订单号</param>
        /// <param name="resp"></param>
        /// <returns></returns>
        public static int query(WoSaiDataQueryReq req, out WoSaiDataQueryResp resp)
        {
            // Both sn and client_sn are always sent, each through StandString, together with
            // terminal_sn; the request text gives no precedence between them.
            string terminal_sn = "", terminal_key = "";

            int iRet = -1;

            string strClientSn = "";
            string strUser = "";
            string strInfo = "【查询操作_query】";
            strClientSn = req.posId;
            CommonUtils.WriteVELLAVANLog(1, strClientSn, strUser, strInfo + "<2.1.1>付值");

            resp = new WoSaiDataQueryResp();
            SQBProc.IniData(out resp);
            terminal_sn = CommonUtils.StandString(req.terminal_sn);
            terminal_key = CommonUtils.StandString(req.terminal_key);
           
            string api_context = "upay/v2/query";
            string api_url = api_domain + api_context;
            //构造业务请求参数集 
            JObject bizContent = new JObject();
            bizContent.Add(new JProperty("terminal_sn", terminal_sn));
            bizContent.Add(new JProperty("sn", CommonUtils.StandString(req.sn)));
            bizContent.Add(new JProperty("client_sn", CommonUtils.StandString(req.client_sn))); //回退时候要使用商户订单号
            //生成签名业务参数 签名算法为md5(的业务参数+密钥)
            CommonUtils.WriteVELLAVANLog(1, strClientSn, strUser, strInfo + "<2.1.2>准备签名");
            string signature = getSign(bizContent.ToString() + terminal_key);
            CommonUtils.WriteVELLAVANLog(1, strClientSn, strUser, strInfo + "<2.1.2>签名结果[" + signature + "]");

            //发送Post请求  
            string response = HttpUtil.httpPost(api_url, bizContent.ToString(), signature, terminal_sn);
            CommonUtils.WriteVELLAVANLog(1, strClientSn, strUser, strInfo + "<2.2.2>收到回复[" + response + "]");

            //解析返回String -json 
            JObject resJson = JObject.Parse(response); //json转换

            string retCode = resJson["result_code"].ToString();
            CommonUtils.WriteVELLAVANLog(1, strClientSn, strUser, strInfo + "<2.3.1>返回码[" + retCode + "]");

            //主要是通过resutl_code判断  200：成功 其余为失败
            if (retCode.Equals("200"))
            {
                // On "200" the return value comes solely from assignData; the -1 set here is
                // replaced by its result two lines below.
                iRet = -1;
                string Result = resJson["biz_response"].ToString();

                CommonUtils.WriteVELLAVANLog(1, strClientSn, strUser, strInfo + "<2.3.2>返回明细[" + Result + "]");
                iRet = SQBProc.assignData(JObject.Parse(Result), out resp);
                CommonUtils.WriteVELLAVANLog(1, strClientSn, strUser, strInfo + "<2.3.3>返回信息[" + PbUtil.Serialize(resp) + "]");

                return iRet;
            }
            else
            {
                // A non-"200" code always yields -1 with error_code and error_message copied onto
                // resp.
                iRet = -1;
                string error_code = resJson["error_code"].ToString();
                string error_message = resJson["error_message"].ToString();
                resp.error_code = error_code;
                resp.error_message = error_message;
                CommonUtils.WriteVELLAVANLog(1, strClientSn, strUser, strInfo + "<2.4.1>处理错误 返回[错误码：" + error_code + "\n返回信息：" + error_message + "]");
                //失败 返回错误码  略 等下次操作
            }
            
            return iRet;

        }

        /// <summary>
        /// 取消订单
        /// </summary>
        /// <param name="terminal_sn"></param>
        /// <param name="terminal_key"></param>
        /// <returns></returns>
        public static JObject cancel(string terminal_sn, string terminal_key)
        {
            
            // Unlike the other calls, cancel takes only the terminal pair and always sends empty
            // sn and client_sn. It writes to the console instead of the VELLAVAN log.
            string api_context = "upay/v2/cancel";
            string url = api_domain + api_context;
           
            JObject bizContent = new JObject();
            bizContent.Add(new JProperty("terminal_sn", terminal_sn));
            bizContent.Add(new JProperty("sn", ""));
            bizContent.Add(new JProperty("client_sn", ""));
            // Signed like the typed calls. Because sn and client_sn are constant empty strings,
            // the signed text varies only with terminal_sn and the key.
            string signature = getSign(bizContent.ToString() + terminal_key);
            //发送Post请求  
            string response = HttpUtil.httpPost(url, bizContent.ToString(), signature, terminal_sn);
            // No exception handling: a reply that is not JSON makes JObject.Parse throw to the
            // caller.
            JObject resJson = JObject.Parse(response);
            string retCode = resJson["result_code"].ToString();

            Console.WriteLine("返回码：" + retCode);
            if (retCode.Equals("200"))
            {
                JObject res = JObject.Parse(resJson["biz_response"].ToString());

                Console.WriteLine("返回信息:" + res);
                // Returns the biz_response object itself, so the caller reads its fields directly
                // and no typed response is built.
                return res;
            }
            else
            {
                string error_code = resJson["error_code"].ToString();
                string error_message = resJson["error_message"].ToString();

                Console.WriteLine("错误码：" + error_code + "\n返回信息：" + error_message);
            }
            // null stands for any result_code other than "200"; error_code and error_message are
            // only printed, so the caller gets no detail about the failure.
            return null;
        }
        /// <summary>
        /// 撤销订单
        /// </summary>
        /// <param name="terminal_sn"></param>
        /// <param name="terminal_key"></param>
        /// <returns></returns>
        public static JObject revoke(string terminal_sn, string terminal_key)
        {
            
            // Same request shape, signing and result handling as cancel, differing only in the
            // endpoint path: terminal_sn with empty sn and client_sn, the raw biz_response on
            // "200", and null otherwise.
            string api_context = "upay/v2/revoke";
            string url = api_domain + api_context;
            
            JObject bizContent = new JObject();
            bizContent.Add(new JProperty("terminal_sn", terminal_sn));
            bizContent.Add(new JProperty("sn", ""));
            bizContent.Add(new JProperty("client_sn", ""));
            // The body is serialized twice, once here for the signature and once for the post, and
            // both calls see the same unchanged object.
            string signature = getSign(bizContent.ToString() + terminal_key);
            //发送Post请求  
            string response = HttpUtil.httpPost(url, bizContent.ToString(), signature, terminal_sn);
            JObject resJson = JObject.Parse(response);
            string retCode = resJson["result_code"].ToString();
           
            Console.WriteLine("返回码：" + retCode);
            if (retCode.Equals("200"))
            {
                JObject res = JObject.Parse(resJson["biz_response"].ToString());
          
                Console.WriteLine("返回信息:" + res);
                return res;
            }
            else
            {
                string error_code = resJson["error_code"].ToString();
                string error_message = resJson["error_message"].ToString();
               
                Console.WriteLine("错误码：" + error_code + "\n返回信息：" + error_message);
            }
            // Reached only when result_code is not "200"; the error details went to the console.
            return null;
        }

        /// <summary>
        /// 预支付
        /// </summary>
        /// <param name="req"></param>
        /// <param name="resp"></param>
        /// <returns></returns>
        public static int precreate(WoSaiDataPreSaleReq req, out WoSaiDataPreSaleResp resp)
        {
            // Mirrors pay but posts to the precreate path, and sends sub_payway and payer_uid in
            // place of dynamic_id and device_id.
            int iRet = -1;

            string strClientSn = "";
            string strUser = "";
            string strInfo = "【预下单操作_precreate】";
            strClientSn = req.posId;
            CommonUtils.WriteVELLAVANLog(1, strClientSn, strUser, strInfo + "<2.1.1>付值");

            resp = new WoSaiDataPreSaleResp();
            SQBProc.IniData(out resp);

            // These locals hold the same values as req; the body uses req.terminal_sn directly,
            // while the post and signature use the locals.
            string terminal_sn = "", terminal_key = "";
            terminal_sn = req.terminal_sn;
            terminal_key = req.terminal_key;

            string api_context = "upay/v2/precreate";
            string api_url = api_domain + api_context;
            //构造业务请求参数集 
            JObject bizContent = new JObject();
            bizContent.Add(new JProperty("terminal_sn", req.terminal_sn));
            bizContent.Add(new JProperty("client_sn", req.client_sn));
            bizContent.Add(new JProperty("total_amount", req.total_amount));
            bizContent.Add(new JProperty("payway", req.payway));
            bizContent.Add(new JProperty("sub_payway", req.sub_payway));
            bizContent.Add(new JProperty("payer_uid", req.payer_uid));
            bizContent.Add(new JProperty("subject", req.subject));
            bizContent.Add(new JProperty("operator", req.sOperator));
            bizContent.Add(new JProperty("description",req.description));
            bizContent.Add(new JProperty("longitude", req.longitude));
            bizContent.Add(new JProperty("latitude", req.latitude));
            bizContent.Add(new JProperty("reflect", req.reflect));
            bizContent.Add(new JProperty("notify_url",req.notify_url));

            //生成签名业务参数 签名算法为md5(的业务参数+密钥)
            CommonUtils.WriteVELLAVANLog(1, strClientSn, strUser, strInfo + "<2.1.2>准备签名");
            // Signed with the terminal_key from req and posted with its terminal_sn, so the pair
            // must match.
            string signature = getSign(bizContent.ToString() + terminal_key);
            CommonUtils.WriteVELLAVANLog(1, strClientSn, strUser, strInfo + "<2.1.2>签名结果[" + signature + "]");

            CommonUtils.WriteVELLAVANLog(1, strClientSn, strUser, strInfo + "<2.2.1>发送请求[" + bizContent.ToString() + "] 地址[ " + api_url + " ] terminal_sn[" + req.terminal_sn + "]");
            //发送Post请求  
            string response = HttpUtil.httpPost(api_url, bizContent.ToString(), signature, terminal_sn);
            CommonUtils.WriteVELLAVANLog(1, strClientSn, strUser, strInfo + "<2.2.2>收到回复[" + response + "]");

            //解析返回String -json 
            JObject resJson = JObject.Parse(response); //json转换

            string retCode = resJson["result_code"].ToString();//获取返回状态码
            CommonUtils.WriteVELLAVANLog(1, strClientSn, strUser, strInfo + "<2.3.1>返回码[" + retCode + "]");

            //主要是通过resutl_code判断  200：成功 其余为失败
            if (retCode.Equals("200"))
            {
                iRet = -1;
                string Result = resJson["biz_response"].ToString(); //解析biz_response
                CommonUtils.WriteVELLAVANLog(1, strClientSn, strUser, strInfo + "<2.3.2>返回明细[" + Result + "]");
                // The -1 set above is replaced by assignData's result, which also assigns resp
                // through out and discards the IniData instance.
                iRet = SQBProc.assignData(JObject.Parse(Result), out resp);
                CommonUtils.WriteVELLAVANLog(1, strClientSn, strUser, strInfo + "<2.3.3>返回信息[" + PbUtil.Serialize(resp) + "]");
                return iRet;
            }
            else
            {
                iRet = -1;
                string error_code = resJson["error_code"].ToString();
                string error_message = resJson["error_message"].ToString();
                // Only the two error fields are filled here; any other field of resp keeps its
                // IniData value.
                resp.error_code = error_code;
                resp.error_message = error_message;
                CommonUtils.WriteVELLAVANLog(1, strClientSn, strUser, strInfo + "<2.4.1>处理错误 返回[错误码：" + error_code + "\n返回信息：" + error_message + "]");
                //失败 返回错误码  略 等下次操作
            }

            return iRet;
        }

        /// <summary>
        /// Produces the signature for every request by returning the lowercase hex MD5 of the given
        /// text, which callers build as the serialized body followed by the key.
        /// </summary>
        private static string getSign(string signStr)
        {
            return MD5(signStr);
        }


        /// <summary>
        ///  MD5加密
        /// </summary>
        /// <param name="value">需要加密的文本</param>
        /// <returns></returns>
        public static string MD5(string value)
        {
            // Builds the hex digest one byte at a time; MD5 yields 16 bytes, so the result is
            // always 32 characters.
            StringBuilder pwd = new StringBuilder("");
            string sourceStr = value; //value为传入的字符串 
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            // The text is hashed as UTF-8 bytes, so non-ASCII fields such as a Chinese subject
            // hash by their multi-byte encoding. Encoding.GetBytes throws ArgumentNullException
            // for a null value, while an empty string still yields a 32-character digest.
            byte[] md5byte = md5.ComputeHash(Encoding.GetEncoding("UTF-8").GetBytes(sourceStr)); //计算md5值 
            for (int i = 0; i < md5byte.Length; i++)
            {
                // "{0:x2}" writes two lowercase hex digits and keeps the leading zero, e.g. byte
                // 10 becomes "0a" and byte 255 becomes "ff", which keeps the length fixed.
                pwd.AppendFormat("{0:x2}", md5byte[i]);
            }
            return pwd.ToString(); 
        }
    }
}
