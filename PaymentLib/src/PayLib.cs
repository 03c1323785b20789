/*
 * Routes payment calls by bank type. For WxPay and WXMINI each call creates a new WxPay from the
 * stored PayBaseInfo and returns its result, and any other type gets a NotFound CallBackInfo
 * instead.
 */
using PaymentLib.Wx;

namespace PaymentLib
{
    /// <summary>
    /// 按PayBaseInfo.BankType选择支付接口；目前接入微信支付(WxPay、WXMINI)，其他类型返回NotFound
    /// </summary>
    public class PayLib
    {
        private PayBaseInfo baseinfo;

        public PayLib(PayBaseInfo info)
        {
            baseinfo = info;
        }

        /// <summary>
        /// 二维码/预支付下单
        /// </summary>
        public CallBackInfo GetEwm(EwmInfo info)
        {
            if (IsWx(baseinfo.BankType)) return new WxPay(baseinfo).Wx_GetEwm(info);
            return NotFound();
        }

        /// <summary>
        /// 支付查询
        /// </summary>
        public CallBackInfo Sch(SchInfo info)
        {
            if (IsWx(baseinfo.BankType)) return new WxPay(baseinfo).Wx_Sch(info);
            return NotFound();
        }

        /// <summary>
        /// 解析银行的支付结果通知
        /// </summary>
        public CallBackInfo GetPost(string data, BankType bankType)
        {
            // This overload checks the bankType argument, not baseinfo.BankType, though NotFound
            // still reports baseinfo.BankType.
            if (IsWx(bankType)) return new WxPay(baseinfo).Wx_GetPost(data);
            return NotFound();
        }

        /// <summary>
        /// 解析银行的支付结果通知（通知内容为UTF-8流）
        /// </summary>
        public CallBackInfo GetPost(System.IO.Stream data, BankType bankType)
        {
            // The whole stream is read as UTF-8, and disposing the reader also closes the stream.
            using (var reader = new System.IO.StreamReader(data, System.Text.Encoding.UTF8))
            {
                return GetPost(reader.ReadToEnd(), bankType);
            }
        }

        /// <summary>
        /// 回复银行的支付结果通知
        /// </summary>
        public void NotifyBankProcessResult(bool successFlag, string rMsg)
        {
            // For other bank types nothing is written back.
            if (IsWx(baseinfo.BankType)) new WxPay(baseinfo).Wx_NotifyProcessResult(successFlag, rMsg);
        }

        private static bool IsWx(BankType bankType)
        {
            return bankType == BankType.WxPay || bankType == BankType.WXMINI;
        }

        private CallBackInfo NotFound()
        {
            return new CallBackInfo() { Type = SuccessType.NotFound, BankType = baseinfo.BankType, Msg = "没有找到合适的处理方式:" + baseinfo.BankType };
        }
    }
}
