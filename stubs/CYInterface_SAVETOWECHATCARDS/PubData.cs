// Stand-in for the maker's client library CYInterface_SAVETOWECHATCARDS: the request and reply
// shapes its callers fill and read (field names as the WeChat invoice card API uses them).
namespace CYInterface_SAVETOWECHATCARDS.PubData
{
    public class BaseResponse
    {
        public string retCode { get; set; }
        public string retMessage { get; set; }
    }

    public class GetTicketRes : BaseResponse
    {
        public string accessToken { get; set; }
        public string s_pappid { get; set; }
        public string ticket_wxcard { get; set; }
    }

    public class GetAuthUrlReq
    {
        public string order_id { get; set; }
        public string money { get; set; }
        public string redirect_url { get; set; }
    }

    public class GetAuthUrlRes : BaseResponse
    {
        public string auth_url { get; set; }
    }

    public class AuthUrlReq
    {
        public string s_pappid { get; set; }
        public string order_id { get; set; }
        public string money { get; set; }
        public long timestamp { get; set; }
        public string source { get; set; }
        public string redirect_url { get; set; }
        public string ticket { get; set; }
        public int type { get; set; }
    }

    public class GetAuthDataReq
    {
        public string order_id { get; set; }
        public string s_pappid { get; set; }
    }

    public class GetAuthDataRes : BaseResponse
    {
        public string invoice_status { get; set; }
    }

    public class WXSaveInvoiceReq
    {
        public string order_id { get; set; }
        public string card_id { get; set; }
        public string appid { get; set; }
    }

    public class WXSaveInvoiceRes
    {
        public string errcode { get; set; }
        public string errmsg { get; set; }
        public string code { get; set; }
    }

    public class InvoiceInfoReq
    {
        public string sktno { get; set; }
        public int jlbh { get; set; }
    }

    public class InvoiceInfoRes
    {
        public string url { get; set; }
        public string fpdm { get; set; }
        public string fphm { get; set; }
        public string kprq { get; set; }
        public string jym { get; set; }
        public string fee { get; set; }
        public string fee_without_tax { get; set; }
        public string tax { get; set; }
        public string title { get; set; }
    }

    public class WXCreateCardBaseInfo
    {
        public string logo_url { get; set; }
        public string title { get; set; }
    }

    public class WXCreateCard
    {
        public string payee { get; set; }
        public string type { get; set; }
        public WXCreateCardBaseInfo base_info { get; set; }
    }

    public class WXCreateCardReq
    {
        public WXCreateCard invoice_info { get; set; }
    }

    public class WXCreateCardRes
    {
        public string errcode { get; set; }
        public string errmsg { get; set; }
        public string card_id { get; set; }
    }

    public class WXUploadPdfFileRes
    {
        public string errcode { get; set; }
        public string errmsg { get; set; }
        public string s_media_id { get; set; }
    }
}
