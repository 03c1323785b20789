// Stand-in for the maker's client library CYInterface_SAVETOWECHATCARDS: a plain client of the
// WeChat invoice card API. It posts to the address in appSettings WXCARD_API_URL (unset: every
// call fails) with the account in WXCARD_APPID / WXCARD_SECRET, and reads the invoice of a till
// receipt from the database.
using System;
using System.Configuration;
using System.Data;
using System.IO;
using System.Net;
using System.Text;
using CYInterface_SAVETOWECHATCARDS.PubData;
using CommonService.Utils.Db;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CYInterface_SAVETOWECHATCARDS.Proc
{
    public class WXCardProc
    {
        private static string ApiUrl => ConfigurationManager.AppSettings["WXCARD_API_URL"];

        private static JObject Call(string path, string body)
        {
            if (string.IsNullOrEmpty(ApiUrl)) return null;
            using (WebClient wc = new WebClient { Encoding = Encoding.UTF8 })
            {
                string url = ApiUrl.TrimEnd('/') + "/" + path;
                string text = body == null ? wc.DownloadString(url) : wc.UploadString(url, body);
                return JObject.Parse(text);
            }
        }

        private static string Code(JObject o) => o == null ? "-1" : ((string)o["errcode"] ?? "0");

        public static string WXCard_GetAccessToken()
        {
            JObject o = Call("cgi-bin/token?grant_type=client_credential&appid=" + ConfigurationManager.AppSettings["WXCARD_APPID"]
                + "&secret=" + ConfigurationManager.AppSettings["WXCARD_SECRET"], null);
            return o == null ? null : (string)o["access_token"];
        }

        public static bool WXCard_GetTicket(string accessToken, ref GetTicketRes res)
        {
            JObject o = Call("cgi-bin/ticket/getticket?type=wx_card&access_token=" + accessToken, null);
            if (Code(o) != "0") return false;
            res.accessToken = accessToken;
            res.ticket_wxcard = (string)o["ticket"];
            return true;
        }

        public static bool WXCard_WXService_GetTicket(ref GetTicketRes res)
        {
            string accessToken = WXCard_GetAccessToken();
            return !string.IsNullOrEmpty(accessToken) && WXCard_GetTicket(accessToken, ref res);
        }

        public static string WXCard_SetContract(string accessToken)
        {
            string body = JsonConvert.SerializeObject(new
            {
                contact = new { phone = ConfigurationManager.AppSettings["WXCARD_PHONE"], time_out = 7200 }
            });
            return Code(Call("card/invoice/setbizattr?action=set_contact&access_token=" + accessToken, body));
        }

        public static bool WXCard_GetInvoiceAppId(string accessToken, ref string pAppId)
        {
            JObject o = Call("card/invoice/seturl?access_token=" + accessToken, "{}");
            if (Code(o) != "0") return false;
            string invoiceUrl = (string)o["invoice_url"] ?? "";
            int i = invoiceUrl.IndexOf("s_pappid=", StringComparison.Ordinal);
            if (i < 0) return false;
            pAppId = invoiceUrl.Substring(i + 9).Split('&')[0];
            return true;
        }

        public static bool WXCard_GetAuthurl(string accessToken, string data, ref string errmsg)
        {
            JObject o = Call("card/invoice/getauthurl?access_token=" + accessToken, data);
            errmsg = Code(o) == "0" ? (string)o["auth_url"] : (string)o?["errmsg"];
            return Code(o) == "0";
        }

        public static bool WXCard_GetAuthData(string accessToken, string data, ref string errmsg)
        {
            JObject o = Call("card/invoice/getauthdata?access_token=" + accessToken, data);
            errmsg = Code(o) == "0" ? (string)o["invoice_status"] : (string)o?["errmsg"];
            return Code(o) == "0";
        }

        public static bool WXCard_CreateCard(string accessToken, WXCreateCardReq req, ref WXCreateCardRes res)
        {
            JObject o = Call("card/invoice/platform/createcard?access_token=" + accessToken, JsonConvert.SerializeObject(req));
            res.errcode = Code(o);
            res.errmsg = (string)o?["errmsg"];
            res.card_id = (string)o?["card_id"];
            return res.errcode == "0";
        }

        public static bool WXCard_UploadPdfFile(string accessToken, string path, ref WXUploadPdfFileRes res)
        {
            if (string.IsNullOrEmpty(ApiUrl)) return false;
            using (WebClient wc = new WebClient())
            {
                JObject o = JObject.Parse(Encoding.UTF8.GetString(
                    wc.UploadFile(ApiUrl.TrimEnd('/') + "/card/invoice/platform/setpdf?access_token=" + accessToken, path)));
                res.errcode = Code(o);
                res.errmsg = (string)o["errmsg"];
                res.s_media_id = (string)o["s_media_id"];
                return res.errcode == "0";
            }
        }

        public static bool WXCard_SaveToWX(string accessToken, WXSaveInvoiceReq req, string pdfMediaId, InvoiceInfoRes info, ref WXSaveInvoiceRes res)
        {
            string body = JsonConvert.SerializeObject(new
            {
                order_id = req.order_id,
                card_ext = new
                {
                    nonce_str = Guid.NewGuid().ToString("N"),
                    user_card = new
                    {
                        invoice_user_data = new
                        {
                            fee = info.fee, title = info.title, billing_time = info.kprq, billing_no = info.fpdm,
                            billing_code = info.fphm, fee_without_tax = info.fee_without_tax, tax = info.tax,
                            s_pdf_media_id = pdfMediaId, check_code = info.jym
                        }
                    }
                },
                appid = req.appid,
                card_id = req.card_id
            });
            JObject o = Call("card/invoice/insert?access_token=" + accessToken, body);
            res.errcode = Code(o);
            res.errmsg = (string)o?["errmsg"];
            res.code = (string)o?["code"];
            return res.errcode == "0";
        }
    }

    public class CommonProc
    {
        /// <summary>
        /// Looks up the electronic invoice of a till receipt: the invoice result kept for the order of
        /// that till and number (IMP_ORDER_INVOICE_RESULT by POS_ORDER). "00" found, "01" none. Amounts
        /// go out in fen and the billing time as a unix timestamp, as the invoice card takes them; url
        /// is where the invoice PDF is fetched from (PDF_KEY).
        /// </summary>
        public static string GetInvoiceInfo(InvoiceInfoReq req, ref InvoiceInfoRes info)
        {
            DataTable dt = DbHelper.SelectAll("select I.FP_DM,I.FP_HM,I.KPRQ,I.JYM,I.JSHJ,I.HJJE,I.HJSE,I.GMF_MC,I.PDF_KEY from IMP_ORDER_INVOICE_RESULT I,POS_ORDER O"
                + " where O.SKTNO=:SKTNO and O.JLBH=:JLBH and I.ORDER_NUM=O.ORDERNO", new { SKTNO = req.sktno, JLBH = req.jlbh });
            if (dt == null || dt.Rows.Count == 0) return "01";
            DataRow r = dt.Rows[0];
            info.fpdm = DbUtils.GetString(r["FP_DM"]);
            info.fphm = DbUtils.GetString(r["FP_HM"]);
            info.kprq = new DateTimeOffset(Convert.ToDateTime(r["KPRQ"])).ToUnixTimeSeconds().ToString();
            info.jym = DbUtils.GetString(r["JYM"]);
            info.fee = Fen(r["JSHJ"]);
            info.fee_without_tax = Fen(r["HJJE"]);
            info.tax = Fen(r["HJSE"]);
            info.title = DbUtils.GetString(r["GMF_MC"]);
            info.url = DbUtils.GetString(r["PDF_KEY"]);
            return "00";
        }

        private static string Fen(object yuan) => ((long)Math.Round(DbUtils.GetDouble(yuan) * 100)).ToString();

        /// <summary>Downloads the invoice PDF at url to path.</summary>
        public static bool DownloadPdf(string orderId, string url, ref string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            using (WebClient wc = new WebClient())
                wc.DownloadFile(url, path);
            return File.Exists(path);
        }
    }
}
