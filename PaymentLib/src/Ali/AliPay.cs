/*
 * Builds Alipay payment, refund and query requests and turns Alipay's replies and notifications
 * into CallBackInfo results. Settings given at construction are kept in baseinfo and copied into
 * the static Config. The request methods flatten baseinfo and a request object into one sorted
 * dictionary by reflection, adjust keys per service and pass the result to Submit. Ali_Sch fetches
 * the query address and checks the signed XML reply through CheckXML and BulidPram. Ali_GetPost
 * verifies an incoming notification and, for forex services, calls Ali_Sch for the amount.
 * baseinfo.Service drives both paths, so Ali_Pay leaves its default set, while refund and query
 * restore the previous value.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Reflection;
using System.Xml;
using System.Web;

namespace PaymentLib.Ali
{
    public class ALiPay : PayBase
    {
        AliBaseInfo baseinfo;
        public ALiPay(AliBaseInfo info)
        {
            // The constructor copies the settings into the static Config, which is shared by the
            // whole process. Submit and Notify read the settings from baseinfo, so each instance
            // uses its own settings.
            baseinfo = info;
            Config.GateUri1 = info.GateUri;
            Config.Input_charset = info.Input_charset;
            Config.Key = info.Sign;
            Config.Partner = info.Partner;
            Config.Sign_type = info.Sign_type;
            Config.RefundUri = info.RefundUri;
            // Encoding.GetEncoding throws for a charset name it does not know, so an unsupported
            // Input_charset makes construction fail. BaseEncoding is later used for the query
            // string and for reading the query reply.
            this.BaseEncoding = Encoding.GetEncoding(info.Input_charset);
        }

        /// <summary>
        /// 返回待提交的表单
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public string Ali_Pay(AliPayInfo info)
        {
            // The default service is written into baseinfo itself. It stays set after this call
            // and is what Ali_GetPost later compares against the forex services.
            if (string.IsNullOrEmpty(baseinfo.Service)) baseinfo.Service = "create_direct_pay_by_user";
            // Payment_type is set on the request object before reflection so that AddDIc emits it
            // as payment_type.
            info.Payment_type = "1";
            SortedDictionary<string, string> dic = new SortedDictionary<string, string>();
            // Both objects go into one dictionary, so a property name they share, after
            // lowercasing, makes Add throw. The sorted keys give a fixed parameter order.
            AddDIc(ref dic, baseinfo);
            AddDIc(ref dic, info);
            if (baseinfo.Service == "create_forex_trade" || baseinfo.Service == "create_forex_trade_wap")
            {
                // Forex services drop keys that AddDIc may have produced for domestic payments;
                // Remove on a missing key does nothing. The amount is then sent as rmb_fee with
                // two decimals, so 12.5 becomes "12.50".
                dic.Remove("error_notify_url");
                dic.Remove("payment_type");
                dic.Remove("refunduri");
                dic.Remove("schuri");
                dic.Remove("seller_email");
                dic.Remove("total_fee");
                dic.Add("rmb_fee", info.Total_fee.ToString("F2"));
                dic.Add("currency", "USD");
                // The timeout is read here by hand because AddDIc skips TimeSpan values.
                TimeSpan tesp=info.It_b_pa;
                string utstr = "";
                // TimeSpan.MinValue or Zero means no timeout was given, and the forex default of
                // "1h" is used.
                if (tesp == TimeSpan.MinValue || tesp == TimeSpan.Zero) utstr = "1h";
                else
                {
                    // A timeout is sent in whole minutes, so 45 minutes becomes "45m"; from 60
                    // minutes up, whole hours are sent in hours, so 25 hours becomes "25h".
                    utstr = ((int)tesp.TotalMinutes).ToString() + "m";
                    // The int cast drops seconds. For example, 90 minutes gives "90m" because it
                    // is not a whole number of hours, 120 minutes gives "2h", and 30 seconds gives
                    // "0m".
                    if ((int)tesp.TotalMinutes >= 60 && (int)tesp.TotalMinutes % 60 == 0) utstr = ((int)tesp.TotalMinutes / 60) + "h";
                }
                
                dic.Add("timeout_rule", utstr);
            }
            else
            {
                TimeSpan tesp = info.It_b_pa;
                string utstr = "";
                // Non-forex payments send it_b_pay: "1c" when no timeout was given, otherwise
                // whole minutes with no conversion to hours, so 120 minutes becomes "120m".
                if (tesp == TimeSpan.MinValue || tesp == TimeSpan.Zero) utstr = "1c";
                else utstr = ((int)tesp.TotalMinutes).ToString() + "m";
                dic.Add("it_b_pay", utstr);
            }
            
            Submit submit = new Submit(baseinfo);
            string subBuildData;
            // An empty request type falls back to "post".
            subBuildData = string.IsNullOrEmpty(baseinfo.AliPayRequestType) ? "post" : baseinfo.AliPayRequestType;
            return submit.BuildRequest(dic, subBuildData, "确认支付");
        }
        /// <summary>
        /// 请求阿里退款
        /// </summary>
        public string Ali_Refund(AliRefundInfo info)
        {
            // The refund service is set on baseinfo only while its fields are read, and the
            // previous service is put back afterwards.
            string prevService = baseinfo.Service;
            baseinfo.Service = "refund_fastpay_by_platform_pwd";
            SortedDictionary<string, string> dic = new SortedDictionary<string, string>();
            AddDIc(ref dic, baseinfo);
            baseinfo.Service = prevService;
            // The batch fields, refund date and notify_url are added by hand. Add throws if AddDIc
            // already produced a key of the same name from baseinfo.
            dic.Add("batch_num", info.Batch_num);
            dic.Add("batch_no", info.Batch_no);
            // The date goes out in year-month-day order with a 24-hour clock.
            dic.Add("refund_date", info.Refund_date.ToString("yyyy-MM-dd HH:mm:ss"));
            // Only one refund record is sent: the old trade id, the amount and the reason, joined
            // by '^' into a single detail_data string.
            string data = info.Detail_data.Qid_old + "^" + info.Detail_data.Je.ToString() + "^" + info.Detail_data.Msg;
            dic.Add("detail_data", data);
            dic.Add("notify_url", info.Notify_url);
            // The seller id goes out under the name seller_user_id. The dic.Remove("seller_id") below removes the
            // name that AddDIc produced.
            dic.Add("seller_user_id", baseinfo.Seller_id);
            // schuri comes from baseinfo's query address and is not a refund parameter, so it is
            // removed.
            dic.Remove("schuri");
            dic.Remove("seller_id");
            Submit submit = new Submit(baseinfo);
            // Refunds are built as a GET request.
            return submit.BuildRefundRequest(dic, "get", "确认");

        }
        /// <summary>
        /// 请求阿里支付的状态
        /// </summary>
        /// <returns></returns>
        public CallBackInfo Ali_Sch(AliSchInfo info)
        {
            CallBackInfo cinfo = new CallBackInfo();
            // The query service is set on baseinfo only while its fields are read. Ali_GetPost
            // reads that field later to decide whether the order is forex, so the previous
            // service is put back.
            string prevService = baseinfo.Service;
            baseinfo.Service = "single_trade_query";
            SortedDictionary<string, string> dic = new SortedDictionary<string, string>();
            AddDIc(ref dic, baseinfo);
            baseinfo.Service = prevService;
            AddDIc(ref dic, info);
            Submit submit = new Submit(baseinfo);
            // The query parameters are encoded with BaseEncoding, the charset chosen at
            // construction.
            string pdata = submit.BuildRequestParaToString(dic, BaseEncoding);
            string gurl = "";
            // The separator choice looks at submit.GATEWAY_NEW: '?' is inserted unless that value
            // already ends with one, and the parameters are then appended to SchUri.
            if (!submit.GATEWAY_NEW.EndsWith("?"))
            {
                gurl = baseinfo.SchUri + "?" + pdata;
            }
            else
            {
                gurl = baseinfo.SchUri + pdata;
            }
            string xmldata = "";
            
            // If GetResponse fails, cinfo is returned as newly constructed, with no Type or Msg
            // set.
            if (GetResponse(gurl, ref xmldata, BaseEncoding))
            {
                XmlDocument xmldoc = new XmlDocument();
                xmldoc.LoadXml(xmldata);
                // The reply must have a root element alipay with an is_success child. "T" means
                // the query itself succeeded; anything else yields Fail, with the root's whole
                // text as Msg.
                XmlNode xmlnode = xmldoc.SelectSingleNode("alipay");
                if (xmlnode.SelectSingleNode("is_success").InnerText == "T")
                {
                    string Tstatus = string.Empty;
                    SortedDictionary<string, string> backdic = new SortedDictionary<string, string>();
                    // When the signature checks out but trade_status is neither TRADE_SUCCESS nor
                    // TRADE_FINISHED, no field of cinfo is set.
                    if (CheckXML(xmlnode, ref backdic))
                    {
                        Tstatus = backdic["trade_status"];
                        if (Tstatus == "TRADE_SUCCESS" || Tstatus == "TRADE_FINISHED")
                        {
                            cinfo.Type = SuccessType.Success;

                            cinfo.Qid = backdic["trade_no"];
                            // total_fee is turned into integer cents, so "12.34" gives 1234.
                            // Convert.ToInt32 rounds halves to even, so 12.345 gives 1234.
                            cinfo.OrderAmount = Convert.ToInt32(Convert.ToDecimal(backdic["total_fee"]) * 100);
                            cinfo.OrderNumber = backdic["out_trade_no"];
                            // gmt_payment is parsed with the current culture's date rules.
                            cinfo.RespTime = Convert.ToDateTime(backdic["gmt_payment"]);
                        }
                    }
                    else
                    {
                        cinfo.Type = SuccessType.Error;
                        // A reply whose signature does not verify is reported as Error, not Fail.
                        cinfo.Msg = ErrorMsg.E1003(BankType.AliPay);
                    }

                }
                else
                {
                    cinfo.Type = SuccessType.Fail;
                    cinfo.Msg = xmlnode.InnerText;
                }
            }
            return cinfo;
        }
        public CallBackInfo Ali_GetPost(HttpContext context)
        {
            CallBackInfo info = new CallBackInfo();
            int i = 0;
            SortedDictionary<string, string> dic = new SortedDictionary<string, string>();
            bool isget = false;
            // The HTTP method decides whether every field below is read from the query string or
            // from the form.
            if (context.Request.RequestType.ToLower() == "get") isget = true;
            String[] requestItem = null;
            if (isget) requestItem = context.Request.QueryString.AllKeys;
            else requestItem = context.Request.Form.AllKeys;
            // All request fields, including sign and notify_id, go into dic; the same values are
            // also passed on their own to Verify.
            for (i = 0; i < requestItem.Length; i++)
            {
                if (isget) dic.Add(requestItem[i], context.Request.QueryString[requestItem[i]]);
                else dic.Add(requestItem[i], context.Request.Form[requestItem[i]]);
            }
            if (dic.Count > 0)
            {
                Notify notify = new Notify(baseinfo);
                string notitfy_id = isget ? context.Request.QueryString["notify_id"] : context.Request.Form["notify_id"];
                string sign = isget ? context.Request.QueryString["sign"] : context.Request.Form["sign"];
                if (notify.Verify(dic, notitfy_id, sign))
                {
                    string down_type = isget ? context.Request.QueryString["notify_type"] : context.Request.Form["notify_type"];
                    // Only TRADE_SUCCESS and TRADE_FINISHED count as success. Any other status
                    // gives Fail, with the status kept in Msg.
                    if (down_type == "trade_status_sync")
                    {
                        DateTime rtime;
                        if (DateTime.TryParse(isget ? context.Request.QueryString["notify_time"] : context.Request.Form["notify_time"], out rtime))
                        {
                            info.RespTime = rtime;
                        }
                        string tstate = isget ? context.Request.QueryString["trade_status"] : context.Request.Form["trade_status"];
                        info.Type = tstate == "TRADE_SUCCESS" || tstate == "TRADE_FINISHED" ? SuccessType.Success : SuccessType.Fail;
                        info.OrderNumber = isget ? context.Request.QueryString["out_trade_no"] : context.Request.Form["out_trade_no"];
                        info.Qid = isget ? context.Request.QueryString["trade_no"] : context.Request.Form["trade_no"];
                        info.Msg = isget ? context.Request.QueryString["trade_status"] : context.Request.Form["trade_status"];
                        // For forex services the amount is not read from the notification. It
                        // comes from a query by out_trade_no, and a failed query turns the result
                        // into Fail and appends the query's message.
                        if (baseinfo.Service == "create_forex_trade" || baseinfo.Service == "create_forex_trade_wap")
                        {
                            AliSchInfo ssinfo = new AliSchInfo();
                            ssinfo.Out_trade_no = info.OrderNumber;
                            CallBackInfo ssss = Ali_Sch(ssinfo);
                            if (ssss.Type == SuccessType.Success)
                                info.OrderAmount = ssss.OrderAmount;
                            else
                            {
                                info.Type = SuccessType.Fail;
                                info.Msg += ssss.Msg;
                            }
                        }
                        else
                            info.OrderAmount = Convert.ToInt32(Convert.ToDecimal(isget ? context.Request.QueryString["total_fee"] : context.Request.Form["total_fee"]) * 100);
                        // "success" is written to the response only for trade status
                        // notifications; the refund branch writes nothing.
                        context.Response.Write("success");
                    }
                    if (down_type == "batch_refund_notify")
                    {
                        string ss_num = isget ? context.Request.QueryString["success_num"] : context.Request.Form["success_num"];
                        // A refund counts as success only when success_num is exactly "1" and the
                        // third detail part is SUCCESS, compared case-insensitively.
                        info.Type = ss_num == "1" ? SuccessType.Success : SuccessType.Fail;
                        DateTime rtime;
                        if (DateTime.TryParse(isget ? context.Request.QueryString["notify_time"] : context.Request.Form["notify_time"], out rtime))
                        {
                            info.RespTime = rtime;
                        }
                        info.RespTime = rtime;
                        info.OrderNumber = isget ? context.Request.QueryString["batch_no"] : context.Request.Form["batch_no"];
                        info.Msg = isget ? context.Request.QueryString["result_details"] : context.Request.Form["result_details"];
                        // result_details is split on '^' into trade id, amount and result. For
                        // example, "A1^10.00^SUCCESS" gives Qid "A1" and OrderAmount 1000; fewer
                        // than three parts makes the indexing throw.
                        string[] detailParts = info.Msg.Split('^');
                        info.OrderAmount = Convert.ToInt32(Convert.ToDecimal(detailParts[1]) * 100);
                        info.Qid = detailParts[0];
                        // The first eight characters of batch_no are dropped and the rest becomes
                        // the order number, so "ABCDEFGH123" gives "123". A batch_no of eight
                        // characters or fewer is kept whole.
                        if (info.OrderNumber.Length > 8)
                        {
                            info.OrderNumber = info.OrderNumber.Substring(8);
                        }
                        if (detailParts[2].ToUpper() != "SUCCESS") info.Type = SuccessType.Fail;
                    }
                }
                else
                {
                    // A notification whose signature fails is reported as Error.
                    info.Type = SuccessType.Error;
                    info.Msg = ErrorMsg.E1003(BankType.AliPay);
                }
            }
            else
            {
                // A request with no fields at all is reported as Error.
                info.Type = SuccessType.Error;
                info.Msg = "支付宝:没有报文";
            }
            return info;

        }
        /// <summary>
        /// Copies each public property of o into pram under its lowercased name, skipping null or
        /// empty values and a quantity or price equal to "0". Strings, floats, doubles and decimals
        /// are written with ToString in the current culture, Input_charset is renamed to
        /// _input_charset, and bools become "Y" or "N". Values of any other type, such as int,
        /// TimeSpan or DateTime, are skipped. A key already in pram makes Add throw.
        /// </summary>
        void AddDIc(ref SortedDictionary<string, string> pram, Object o)
        {
            foreach (PropertyInfo property in o.GetType().GetProperties())
            {
                object value = property.GetValue(o, null);
                string name = property.Name;
                if (value != null && !string.IsNullOrEmpty(value.ToString()))
                {
                    if (!((name.ToLower() == "quantity" || name.ToLower() == "price") && value.ToString() == "0"))
                    {
                        if (value.GetType() == typeof(string) || value.GetType() == typeof(float) || value.GetType() == typeof(double))
                        {
                            if (name.ToLower() == "input_charset")
                            {
                                pram.Add("_input_charset", value.ToString());
                            }
                            else
                            {
                                pram.Add(name.ToLower(), value.ToString());
                            }
                        }
                        if (value.GetType() == typeof(decimal))
                        {
                            pram.Add(name.ToLower(), value.ToString());
                        }
                        if (value.GetType() == typeof(bool))
                        {
                            pram.Add(name.ToLower(), (bool)value ? "Y" : "N");
                        }
                    }
                }
            }
        }
        /// <summary>
        /// The signed fields are read by position. The first child of the root's third child holds
        /// them, and the root's fourth child holds the signature. An empty notify id is passed
        /// because a query reply has none.
        /// </summary>
        bool CheckXML(XmlNode xml, ref SortedDictionary<string, string> pram)
        {
            BulidPram(xml.ChildNodes[2].ChildNodes[0], ref pram);
            string sign = xml.ChildNodes[3].InnerText;
            Notify notify = new Notify(baseinfo);

            return notify.Verify(pram, "", sign);
        }
        /// <summary>
        /// Walks the tree recursively and adds each element whose only child is text. It uses the
        /// element's name attribute as the key when it has one, otherwise the element name, so
        /// &lt;param name="x"&gt;1&lt;/param&gt; gives x=1. The first value for a key wins, and
        /// elements without children are skipped.
        /// </summary>
        void BulidPram(XmlNode xml, ref SortedDictionary<string, string> pram)
        {
            foreach (XmlNode ss in xml.ChildNodes)
            {
                if (ss.HasChildNodes)
                {
                    if (ss.ChildNodes[0].NodeType == XmlNodeType.Text && ss.ChildNodes.Count == 1)
                    {
                        if (ss.Attributes.GetNamedItem("name") == null)
                        {
                            if (!pram.ContainsKey(ss.Name))
                                pram.Add(ss.Name, ss.InnerText);
                        }
                        else if (!pram.ContainsKey(ss.Attributes["name"].Value))
                            pram.Add(ss.Attributes["name"].Value, ss.ChildNodes[0].Value);
                    }
                    else BulidPram(ss, ref pram);
                }
            }
        }

    }
}
