/*
 * Builds coded error texts by putting a fixed code first. E1003 and E1005 add the bank's enum
 * name. E1002 adds the given name and the exception message, or nothing when ex is null; for
 * example, a null ex gives E1002:查询处理异常: with nothing after the colon.
 */
using System;

namespace PaymentLib
{
    /// <summary>
    /// 支付接口的错误信息
    /// </summary>
    internal static class ErrorMsg
    {
        /// <summary>
        /// 处理银行报文时出现异常
        /// </summary>
        public static string E1002(string name, Exception ex)
        {
            return "E1002:" + name + "处理异常:" + (ex == null ? "" : ex.Message);
        }

        /// <summary>
        /// 银行报文验签失败
        /// </summary>
        public static string E1003(BankType bank)
        {
            // bank.ToString() gives the member name, or the number when the value is not a defined
            // member.
            return "E1003:" + bank.ToString() + "签名验证失败";
        }

        /// <summary>
        /// 退款失败
        /// </summary>
        public static string E1005(BankType bank)
        {
            return "E1005:" + bank.ToString() + "退款失败";
        }
    }
}
