/*
 * Checks that third-party pay refuses an interface id it does not route, returning false and a
 * null result.
 */
using CommonService.PubData;
using ThirdPartyInterface.ThirdPay;
using Xunit;
using static CommonService.PubData.CYInterfaceData;

namespace BackEnd.Tests
{
    public class ThirdPartyInterfaceTests
    {
        /// <summary>第三方支付按 InterfaceId 分派，只接 U付 与 银联存量小商户，别的接口号不转出、直接拒绝。</summary>
        [Fact]
        public void ThirdPayRefusesAnInterfaceItDoesNotRoute()
        {
            CYInterface_Request req = new CYInterface_Request { InterfaceId = ((int)CYInterfaceId.ZHX).ToString() };

            // With the ZHX id, General sets message code 1003 with the not-supported text.
            bool ok = ThirdPayProc.General(req, out object res, out MsgInfo msg);

            Assert.False(ok);
            Assert.Null(res);
            Assert.Equal("1003", msg.code);
            Assert.Contains("暂不支持此接口", msg.msg);
        }
    }
}
