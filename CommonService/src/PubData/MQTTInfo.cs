using System;

namespace CommonService.PubData
{
    /// <summary>
    /// Message record with string fields plus time range fields; kssj and jssj default to
    /// DateTime.MinValue when unset.
    /// </summary>
    public class MQTTInfo
    {
        //物流传输的内容
        public string theme;

        //此消息对应的问题
        public string themeContent;

        //记录编号
        public string jlbh;

        // I = 新增 U = 更新//
        public string lx;

        //收款台号
        public string sktno;

        //开始时间
        public DateTime kssj;

        //结束时间
        public DateTime jssj;
    }


}
