/*
 * Builds receipt text in the printer's gpWord/gpCut markup and posts it as a signed form request
 * to a cloud print service's /apisc/sendMsg endpoint. SendMsg prints an order ticket and sends one
 * request per configured copy, while SendMsg_Report prints a day or shift report and puts every
 * copy into a single request. Both first check the same three config values. Each request is
 * signed with an MD5 of member code, device number, message number, timestamp and API key, using
 * the nested PrintUtils helpers. Each method returns the raw response body or a status name and
 * hands the parsed reply back through resSendMsg.
 */
using CommonService.Utils.Common;
using CommonService.Utils.Db;
using OrderService.Data;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using static OrderService.Data.OrderCommReqAndRes;
using static OrderService.Data.SMG_DataReqAndRes;

namespace OrderService.Print
{
    public class JiaBoYun
    {
        /// <summary>
        /// Stateless helpers used only to sign requests: a millisecond timestamp and a lowercase
        /// hex MD5 digest.
        /// </summary>
        private class PrintUtils
        {
            //时间格式 时间戳
            public static long DateTimeToStamp()
            {
                DateTime dateTime = DateTime.Now;  //等于当然时间
                //把当前时间换为格林时间
                dateTime = dateTime.ToUniversalTime();
                // 格式化 1970年1月1日零时零分零秒
                return (dateTime.Ticks - new DateTime(1970, 1, 1, 0, 0, 0, 0).Ticks) / 10000;   //除10000调整为13位
            }
            //MD5加密
            public static string MD5POSCOM(String stringToHash)
            {
                var md5CryptoServiceProvider = new MD5CryptoServiceProvider();
                // The input is read as UTF-8, and each of the 16 hash bytes becomes two lowercase
                // hex digits, so the result is always 32 characters.
                var bytes = Encoding.UTF8.GetBytes(stringToHash);
                bytes = md5CryptoServiceProvider.ComputeHash(bytes);
                var stringBuilder = new StringBuilder();
                foreach (var by in bytes)
                {
                    stringBuilder.Append(by.ToString("x2").ToLower());
                }

                return stringBuilder.ToString();
            }
        }

        //发送订单小票
        public static string SendMsg(string storeName, PrintInfo printConfig, OrderCommReqAndRes.R_Order req, R_DeliveryInfo deliveryInfo, SelfShopInfo selfShopInfo, out PrintBaseResponse resSendMsg, bool rePrint = false)
        {
            // result stays empty unless a request is made, so a config error or a PRINTNUM of 0 or
            // less returns an empty string.
            string result = string.Empty;
            resSendMsg = new PrintBaseResponse();
            string password = printConfig.KEY;
            string userkey = printConfig.SECRET;
            // SECRET is sent as memberCode and KEY only enters the signature. If either one or the
            // printer address is empty, nothing is sent and resSendMsg carries code -1.
            if (string.IsNullOrEmpty(password) || string.IsNullOrEmpty(userkey) || string.IsNullOrEmpty(printConfig.IP))
            {
                resSendMsg.code = -1;
                resSendMsg.msg = "打印机配置错误：ApiKey或MemberCode或云打印地址没有配置！";
                return result;
            }
            // Each pass builds one complete message and sends its own request. A PRINTNUM of 2
            // means two POSTs whose message numbers end in 1 and 2.
            for (int i = 0; i < printConfig.PRINTNUM; i++)
            {
                string msgDetail = "";
                int num = 0;
                // DYL lists one label per section, separated by ';'. Every entry, even an empty
                // one, adds a full section ending in a cut. So "A;B" prints two sections, and an
                // empty DYL still prints one section without a label.
                string[] ary = printConfig.DYL.Split(';');        //需要打印的联数
                foreach (string item in ary)
                {
                    msgDetail += "<gpWord Align=1 Bold=0 Wsize=0 Hsize=0 Reverse=0 Underline=0>" + storeName + "购物凭证</gpWord>";

                    string[] head = printConfig.HEAD.Split(';');        //抬头的每行
                    foreach (string row in head)
                    {
                        msgDetail += "<gpWord Align=1 Bold=0 Wsize=0 Hsize=0 Reverse=0 Underline=0>" + row + "</gpWord>";
                    }
                    if (rePrint)
                    {
                        msgDetail += "<gpWord Align=1 Bold=0 Wsize=0 Hsize=0 Reverse=0 Underline=0>补打小票</gpWord>";
                    }

                    if (!string.IsNullOrEmpty(item))
                    {
                        msgDetail += "<gpWord Align=1 Bold=0 Wsize=0 Hsize=0 Reverse=0 Underline=0>" + item + "</gpWord>";
                    }
                    // The piece count restarts for each section and sums the sale counts of every
                    // item in every sub-ticket.
                    double scount = 0;   //总数量
                    msgDetail += "<gpWord Align=0 Bold=0 Wsize=0 Hsize=0 Reverse=0 Underline=0>--------------------------------</gpWord>";
                    msgDetail += "<gpWord Align=0 Bold=0 Wsize=0 Hsize=0 Reverse=0 Underline=0>订单号：" + req.orderNo + "</gpWord>";
                    msgDetail += "<gpWord Align=0 Bold=0 Wsize=0 Hsize=0 Reverse=0 Underline=0>收款台：" + req.sktno + "  交易号：" + req.jlbh + "</gpWord>";
                    msgDetail += "<gpWord Align=0 Bold=0 Wsize=0 Hsize=0 Reverse=0 Underline=0>日期：" + req.orderTime + "</gpWord>";
                    foreach (var subTicket in req.subTickets)
                    {
                        msgDetail += "<gpWord Align=0 Bold=0 Wsize=0 Hsize=0 Reverse=0 Underline=0>部门：" + subTicket.deptCode + "</gpWord>";
                        msgDetail += "<gpWord Align=0 Bold=0 Wsize=0 Hsize=0 Reverse=0 Underline=0>部门名称：" + subTicket.deptName + "</gpWord>";
                        msgDetail += "<gpWord Align=0 Bold=0 Wsize=0 Hsize=0 Reverse=0 Underline=0>================================</gpWord>";
                        msgDetail += "<gpWord Align=0 Bold=0 Wsize=0 Hsize=0 Reverse=0 Underline=0>商品码    单价     数量     金额</gpWord>";
                        for (int j = 0; j < subTicket.goodsList.Count; j++)
                        {
                            msgDetail += "<gpWord Align=0 Bold=0 Wsize=0 Hsize=0 Reverse=0 Underline=0>" + subTicket.goodsList[j].name + "[" + subTicket.goodsList[j].barcode + "]</gpWord>";
                            msgDetail += "<gpWord Align=0 Bold=0 Wsize=0 Hsize=0 Reverse=0 Underline=0>" + string.Format("{0:N2}", subTicket.goodsList[j].price) + "        " + subTicket.goodsList[j].saleCount + "        " + string.Format("{0:N2}", subTicket.goodsList[j].saleMoney) + "</gpWord>";
                            // NumberStyles.Float accepts a sign, decimal point and spaces, so
                            // fractional and negative counts are added to the total.
                            scount += double.Parse(subTicket.goodsList[j].saleCount, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
                        }
                    }
                    msgDetail += "<gpWord Align=0 Bold=0 Wsize=0 Hsize=0 Reverse=0 Underline=0>--------------------------------</gpWord>";

                    msgDetail += "<gpWord Align=0 Bold=0 Wsize=0 Hsize=0 Reverse=0 Underline=0>件数：" + scount + "  应收：" + string.Format("{0:N2}", (req.totalAmount)) + "</gpWord>";
                    msgDetail += "<gpWord Align=0 Bold=0 Wsize=0 Hsize=0 Reverse=0 Underline=0>================================</gpWord>";
                    msgDetail += "<gpWord Align=0 Bold=0 Wsize=0 Hsize=0 Reverse=0 Underline=0>收款金额：" + req.totalAmount + "</gpWord>";
                    for (int j = 0; j < req.payList.Count; j++)
                    {
                        msgDetail += "<gpWord Align=0 Bold=0 Wsize=0 Hsize=0 Reverse=0 Underline=0>" + req.payList[j].payName + "：" + req.payList[j].payAmount + "</gpWord>";
                    }
                    // Delivery lines appear only when delivery info exists with a type of 0 or
                    // more; a type of -1 hides them.
                    if (deliveryInfo != null && deliveryInfo.deliveryType > -1)
                    {
                        msgDetail += "<gpWord Align=0 Bold=0 Wsize=0 Hsize=0 Reverse=0 Underline=0>--------------------------------</gpWord>";
                        msgDetail += "<gpWord Align=0 Bold=0 Wsize=0 Hsize=0 Reverse=0 Underline=0>收货人：" + deliveryInfo.recvUserName + "</gpWord>";
                        msgDetail += "<gpWord Align=0 Bold=0 Wsize=0 Hsize=0 Reverse=0 Underline=0>收货人电话：" + deliveryInfo.recvMphone + "</gpWord>";
                        msgDetail += "<gpWord Align=0 Bold=0 Wsize=0 Hsize=0 Reverse=0 Underline=0>收货人地址：" + deliveryInfo.districtName + deliveryInfo.recvAddress + "</gpWord>";
                        msgDetail += "<gpWord Align=0 Bold=0 Wsize=0 Hsize=0 Reverse=0 Underline=0>================================</gpWord>";
                    }
                    if (selfShopInfo != null)
                    {
                        msgDetail += "<gpWord Align=0 Bold=0 Wsize=0 Hsize=0 Reverse=0 Underline=0>--------------------------------</gpWord>";
                        msgDetail += "<gpWord Align=0 Bold=0 Wsize=0 Hsize=0 Reverse=0 Underline=0>取货地点：" + selfShopInfo.name + "</gpWord>";
                        msgDetail += "<gpWord Align=0 Bold=0 Wsize=0 Hsize=0 Reverse=0 Underline=0>营业时间：" + selfShopInfo.startTime + " 至 " + selfShopInfo.endTime + "</gpWord>";
                        msgDetail += "<gpWord Align=0 Bold=0 Wsize=0 Hsize=0 Reverse=0 Underline=0>取货地址：" + selfShopInfo.desc + "</gpWord>";
                    }
                    // num counts sections within this copy. Only the first section gets the
                    // configured tail lines and the customer-copy footer, and every later section
                    // gets the counter-copy footer.
                    if (num == 0)
                    {
                        string[] tail = printConfig.TAIL.Split(';');        //票尾的每行
                        foreach (string row in tail)
                        {
                            msgDetail += "<gpWord Align=0 Bold=0 Wsize=0 Hsize=0 Reverse=0 Underline=0>" + row + "</gpWord>";
                        }
                        msgDetail += "<gpWord Align=1 Bold=0 Wsize=0 Hsize=0 Reverse=0 Underline=0>顾客留存</gpWord>";
                    }
                    else
                    {
                        msgDetail += "<gpWord Align=1 Bold=0 Wsize=0 Hsize=0 Reverse=0 Underline=0>柜组留存</gpWord>";
                    }
                    num++;
                    // Three blank centered lines feed paper past the cutter before the cut tag
                    // ends the section.
                    msgDetail += "<gpWord Align=1 Bold=0 Wsize=0 Hsize=0 Reverse=0 Underline=0>  </gpWord>";
                    msgDetail += "<gpWord Align=1 Bold=0 Wsize=0 Hsize=0 Reverse=0 Underline=0>  </gpWord>";
                    msgDetail += "<gpWord Align=1 Bold=0 Wsize=0 Hsize=0 Reverse=0 Underline=0>  </gpWord>";
                    msgDetail += "<gpCut/>";
                }

                // Only the ticket body is percent-escaped, so '&', '=' and non-ASCII text inside
                // it cannot split the form body. The other fields are appended as they are.
                msgDetail = Uri.EscapeDataString(msgDetail);

                //URL 拼接
                string apiUrl = printConfig.IP;
                // The port is appended only when it is positive, so IP must already hold the
                // scheme and host, and a PROT of 0 leaves the address unchanged.
                if (printConfig.PROT > 0)
                {
                    apiUrl += ":" + printConfig.PROT;
                }
                apiUrl += "/apisc/sendMsg";

                HttpWebRequest http = (HttpWebRequest)WebRequest.Create(apiUrl);
                http.Method = "POST";

                UTF8Encoding encoding = new UTF8Encoding();
                int charset = 1;  // 1UTF-8 2GBK
                int mode = 2;
                long s = PrintUtils.DateTimeToStamp();
                string reqTime = s.ToString();    // '请求时间 时间戳,误差时间不要超过30分钟。
                // Joins the store code padded to 2 digits, the cashier padded to 6, the
                // transaction number padded to 10, and the 1-based copy number. Store 3, cashier
                // "12", transaction 456 and the first copy give "03"+"000012"+"0000000456"+"1".
                // PadLeft never shortens, so longer values make a longer number.
                string msgNo = req.storeCode.ToString().PadLeft(2, '0') + req.sktno.PadLeft(6, '0') + req.jlbh.ToString().PadLeft(10, '0') + (i + 1).ToString();    //订单号+印次

                // The parts are joined in this fixed order with no separators. The same msgNo and
                // reqTime values are sent in the form below, so the posted fields are the ones the
                // digest covers.
                string securityCode = PrintUtils.MD5POSCOM(userkey + printConfig.deviceNo + msgNo + reqTime + password);

                string postString = "";
                postString += "charset=" + charset;
                postString += "&reqTime=" + reqTime;
                postString += "&memberCode=" + userkey;
                postString += "&deviceNo=" + printConfig.deviceNo;
                postString += "&securityCode=" + securityCode;
                postString += "&msgDetail=" + msgDetail;
                postString += "&mode=" + mode;
                postString += "&msgNo=" + msgNo;
                // reprint is sent as 1 for a reprint and as an empty value otherwise.
                postString += "&times=1";
                if (rePrint)
                {
                    postString += "&reprint=1";
                }
                else
                {
                    postString += "&reprint=";
                }

                byte[] postData = encoding.GetBytes(postString);

                http.ContentType = "application/x-www-form-urlencoded";
                http.ContentLength = postData.Length;
                // The request stream is written outside the try block, so a failure to connect
                // here reaches the caller instead of being turned into a status string.
                Stream requestStream = http.GetRequestStream();
                requestStream.Write(postData, 0, postData.Length);
                requestStream.Close();
                HttpWebResponse response;
                try
                {
                    // GetResponse throws WebException for error statuses as well as network
                    // failures. The catch then returns the HTTP status name, such as NotFound, or
                    // the WebExceptionStatus name when there is no response, and leaves resSendMsg
                    // as it was.
                    response = (HttpWebResponse)http.GetResponse();

                    StreamReader sr = new StreamReader(response.GetResponseStream(), System.Text.Encoding.UTF8);

                    result = sr.ReadToEnd();
                    resSendMsg = JsonHelper.FromJson<PrintBaseResponse>(result);
                }
                catch (WebException webEx)
                {
                    response = (HttpWebResponse)webEx.Response;
                    result = response != null ? response.StatusCode.ToString() : webEx.Status.ToString();
                }
                // Closing the response and aborting the request release the connection before the
                // next copy is sent.
                response?.Close();
                http.Abort();

            }
            // With several copies, result and resSendMsg hold only the last copy's reply.
            return result;

        }
        //发送日报表小票
        public static string SendMsg_Report(string sktno, bool selfWork, PrintInfo printConfig, CommonService.PubData.R_Report req, out PrintBaseResponse resSendMsg, bool rePrint = false)
        {
            string result = string.Empty;
            resSendMsg = new PrintBaseResponse();
            string password = printConfig.KEY;
            string userkey = printConfig.SECRET;
            if (string.IsNullOrEmpty(password) || string.IsNullOrEmpty(userkey) || string.IsNullOrEmpty(printConfig.IP))
            {
                resSendMsg.code = -1;
                resSendMsg.msg = "打印机配置错误：ApiKey或MemberCode或云打印地址没有配置！";
                return result;
            }
            // Unlike SendMsg, the text is declared outside the copy loop. All PRINTNUM copies
            // accumulate into one message, each ending in its own cut, and a single request sends
            // them all.
            string msgDetail = "";
            for (int i = 0; i < printConfig.PRINTNUM; i++)
            {
                // selfWork picks the shift-report title over the day-report title.
                if (selfWork)
                {
                    msgDetail += "<gpWord Align=1 Bold=0 Wsize=0 Hsize=0 Reverse=0 Underline=0>***本班日报***</gpWord>";
                }
                else
                {
                    msgDetail += "<gpWord Align=1 Bold=0 Wsize=0 Hsize=0 Reverse=0 Underline=0>***本日日报***</gpWord>";
                }
                if (rePrint)
                {
                    msgDetail += "<gpWord Align=1 Bold=0 Wsize=0 Hsize=0 Reverse=0 Underline=0>补打报表</gpWord>";
                }
                msgDetail += "<gpWord Align=0 Bold=0 Wsize=0 Hsize=0 Reverse=0 Underline=0>--------------------------------</gpWord>";
                msgDetail += "<gpWord Align=0 Bold=0 Wsize=0 Hsize=0 Reverse=0 Underline=0>收款台：" + sktno + "</gpWord>";
                // Print time uses the local clock, not the UTC time used for reqTime.
                msgDetail += "<gpWord Align=0 Bold=0 Wsize=0 Hsize=0 Reverse=0 Underline=0>打印时间:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "</gpWord>";
                msgDetail += "<gpWord Align=0 Bold=0 Wsize=0 Hsize=0 Reverse=0 Underline=0>交易次数：" + req.count_sale + "</gpWord>";
                msgDetail += "<gpWord Align=0 Bold=0 Wsize=0 Hsize=0 Reverse=0 Underline=0>交易金额：" + req.total_sale + "</gpWord>";
                msgDetail += "<gpWord Align=0 Bold=0 Wsize=0 Hsize=0 Reverse=0 Underline=0>退货次数：" + req.count_back + "</gpWord>";
                msgDetail += "<gpWord Align=0 Bold=0 Wsize=0 Hsize=0 Reverse=0 Underline=0>退货金额：" + req.total_back + "</gpWord>";

                msgDetail += "<gpWord Align=0 Bold=0 Wsize=0 Hsize=0 Reverse=0 Underline=0>--------------------------------</gpWord>";
                msgDetail += "<gpWord Align=0 Bold=0 Wsize=0 Hsize=0 Reverse=0 Underline=0>收款方式    收款金额    盈余金额</gpWord>";
                for (int j = 0; j < req.reportPayList.Count; j++)
                {
                    msgDetail += "<gpWord Align=0 Bold=0 Wsize=0 Hsize=0 Reverse=0 Underline=0>" + string.Format("{0:N2}", req.reportPayList[j].name) + "        " + string.Format("{0:N2}", req.reportPayList[j].amount) + "        " + string.Format("{0:N2}", req.reportPayList[j].amount_yy) + "</gpWord>";
                }

                msgDetail += "<gpWord Align=0 Bold=0 Wsize=0 Hsize=0 Reverse=0 Underline=0>--------------------------------</gpWord>";
                msgDetail += "<gpWord Align=0 Bold=0 Wsize=0 Hsize=0 Reverse=0 Underline=0>部门代码    部门名称    销售金额</gpWord>";
                for (int j = 0; j < req.reportGroupList.Count; j++)
                {
                    msgDetail += "<gpWord Align=0 Bold=0 Wsize=0 Hsize=0 Reverse=0 Underline=0>" + string.Format("{0:N2}", req.reportGroupList[j].deptCode) + " " + string.Format("{0:N2}", req.reportGroupList[j].deptName) + "    " + string.Format("{0:N2}", req.reportGroupList[j].amount) + "</gpWord>";
                }

                msgDetail += "<gpWord Align=1 Bold=0 Wsize=0 Hsize=0 Reverse=0 Underline=0>  </gpWord>";
                msgDetail += "<gpWord Align=1 Bold=0 Wsize=0 Hsize=0 Reverse=0 Underline=0>  </gpWord>";
                msgDetail += "<gpWord Align=1 Bold=0 Wsize=0 Hsize=0 Reverse=0 Underline=0>  </gpWord>";
                msgDetail += "<gpCut/>";
            }
            msgDetail = Uri.EscapeDataString(msgDetail);

            //URL 拼接
            string apiUrl = printConfig.IP;
            if (printConfig.PROT > 0)
            {
                apiUrl += ":" + printConfig.PROT;
            }
            apiUrl += "/apisc/sendMsg";

            HttpWebRequest http = (HttpWebRequest)WebRequest.Create(apiUrl);
            http.Method = "POST";

            UTF8Encoding encoding = new UTF8Encoding();
            int charset = 1;  // 1UTF-8 2GBK
            int mode = 2;
            long s = PrintUtils.DateTimeToStamp();
            string reqTime = s.ToString();    // '请求时间 时间戳,误差时间不要超过30分钟。
            // Joins the cashier number padded to 6 digits and the local time to the millisecond in
            // yyyyMMddHHmmssfff form, 17 digits. Cashier "12" gives "000012" followed by that
            // stamp.
            string msgNo = sktno.PadLeft(6, '0') + DateTime.Now.ToString("yyyyMMddHHmmssfff");    //机号+日期（时分秒毫秒）

            string securityCode = PrintUtils.MD5POSCOM(userkey + printConfig.deviceNo + msgNo + reqTime + password);

            string postString = "";
            postString += "charset=" + charset;
            postString += "&reqTime=" + reqTime;
            postString += "&memberCode=" + userkey;
            postString += "&deviceNo=" + printConfig.deviceNo;
            postString += "&securityCode=" + securityCode;
            postString += "&msgDetail=" + msgDetail;
            postString += "&mode=" + mode;
            postString += "&msgNo=" + msgNo;
            postString += "&times=1";
            if (rePrint)
            {
                postString += "&reprint=1";
            }
            else
            {
                postString += "&reprint=";
            }
            byte[] postData = encoding.GetBytes(postString);

            http.ContentType = "application/x-www-form-urlencoded";
            http.ContentLength = postData.Length;
            Stream requestStream = http.GetRequestStream();
            requestStream.Write(postData, 0, postData.Length);
            requestStream.Close();
            HttpWebResponse response;
            try
            {
                // Errors are handled as in SendMsg: an HTTP error or network failure returns a
                // status name and leaves resSendMsg as created above.
                response = (HttpWebResponse)http.GetResponse();

                StreamReader sr = new StreamReader(response.GetResponseStream(), System.Text.Encoding.UTF8);

                result = sr.ReadToEnd();
                resSendMsg = JsonHelper.FromJson<PrintBaseResponse>(result);
            }
            catch (WebException webEx)
            {
                response = (HttpWebResponse)webEx.Response;
                result = response != null ? response.StatusCode.ToString() : webEx.Status.ToString();
            }
            response?.Close();
            http.Abort();
            return result;
        }
    }
}
