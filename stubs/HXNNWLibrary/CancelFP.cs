// Stand-in for HXNNWLibrary's invoice reversal request (航信诺诺网 冲红).
namespace HXNNWLibrary.Data
{
    /// <summary>
    /// 发票冲红请求
    /// </summary>
    public class P_CancelFP
    {
        public string orderno;   // 订单号
    }
}
