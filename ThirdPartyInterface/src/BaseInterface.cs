using CommonService;
using CommonService.PubData;
using CommonService.Utils.Db;
using DataProvider;
using System.Security.Cryptography;
using CommonService.Utils;


namespace ThirdPartyInterface
{
    /// <summary>
    /// Operations a payment channel provides. Each takes the request and the loaded PrivoLix
    /// settings and returns its outcome both as an int code and through response.
    /// </summary>
    public interface BaseInterface
    {
        /// <summary>
        /// 消费
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        /// <returns></returns>
        int Consume(P_PosO2OPay request, BasePrivoLixCFG basePrivoLix, out R_PosO2OPay response);

        /// <summary>
        ///退货
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        /// <returns></returns>
        int Refund(P_PosO2OPay request, BasePrivoLixCFG basePrivoLix, out R_PosO2OPay response);

        /// <summary>
        /// Looks up a payment's state on the platform.
        /// </summary>
        int Query(P_PosO2OPay request, BasePrivoLixCFG basePrivoLix, out R_PosO2OPay response);

        /// <summary>
        /// Cancels a payment.
        /// </summary>
        int Cancel(P_PosO2OPay request, BasePrivoLixCFG basePrivoLix, out R_PosO2OPay response);
    }
}
