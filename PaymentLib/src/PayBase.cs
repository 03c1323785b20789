/*
 * Declares the shared enums for call outcome, bank or channel, currency, HTTP verb and file-clash
 * action; the MChinaUms namespace declares its own FileExistsAction and a wider HttpVerb.
 */
using System.Web;
using PaymentLib.ABC;
using PaymentLib.ALiPay2;
namespace PaymentLib
{
    /// <summary>
    /// Error is 0, so an unset SuccessType reads as Error.
    /// </summary>
    public enum SuccessType
    {
        /// <summary>
        /// 请求失败
        /// </summary>
        Error = 0,
        /// <summary>
        /// 支付成功
        /// </summary>
        Success = 1,
        /// <summary>
        /// 支付失败
        /// </summary>
        Fail = 2,
        /// <summary>
        /// 退款请求已接受
        /// </summary>
        Wait = 3,
        /// <summary>
        /// 没有找到合适的退款处理方式
        /// </summary>
        NotFound = 4
    }
    public enum HttpVerb
    {
        GET,
        POST,
        HEAD
    }
    /// <summary>
    /// 出现重名文件时处理方式
    /// </summary>
    public enum FileExistsAction
    {
        Overwrite,
        Append,
        Cancel
    }
    /// <summary>
    /// 银行类型
    /// </summary>
    public enum BankType
    {
        /// <summary>
        /// Numbers are explicit, so reordering the list does not change stored values.
        /// </summary>
        UnDefine = 0,//未定义类型
        UnionPay = 1,
        ChinaPay = 2,
        ICBCPay = 3,
        CCBPay = 4,
        TenPay = 5,
        BOCPay = 6,
        AliPay = 7,
        ABChina = 8,
        MAliPay = 9,
        WxPay = 10,
        CMBPay = 11,
        ABCPay = 12,
        MChinaUms = 13,
        MTenPay = 14,
        UnionPay2015 = 15,
        MCCBPay=16,
        ChinaPay2016 = 17,
        BestPay=18,
        AliPay2=19,
        WXMINI = 20,      //微信小程序
        ALIPAY_PAY = 21   //支付宝小程序
    }
    public enum CurrencyType
    {
        RMB = 0,
        Other = 1,
        HKD = 2,
        USD = 3,
        /// <summary>
        /// These names are aliases: 人民 equals RMB (0), and 美元 and MB both equal USD (3).
        /// </summary>
        人民 = RMB,
        美元 = USD,
        MB = USD
    }
}
namespace PaymentLib.MChinaUms
{
    /// <summary>
    /// These share names with the PaymentLib enums, so code importing both namespaces must qualify
    /// them.
    /// </summary>
    public enum FileExistsAction
    {
        Overwrite,
        Append,
        Cancel
    }
    public enum HttpVerb
    {
        GET,
        POST,
        HEAD,
        PUT,
        DELETE
    } 

}
