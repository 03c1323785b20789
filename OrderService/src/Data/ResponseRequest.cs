using Newtonsoft.Json;

namespace OrderService.Data
{
    #region 小票打印

    #region CRM 获取订单信息以打印小票
    /// <summary>
    /// Result wrapper for print calls: a code and its message.
    /// </summary>
    public class PrintBaseResponse
    {
        public int code;
        public string msg;
    }
    /// <summary>
    /// Printer setup for one department; the KEY, SECRET, HEAD and TAIL fields are only used when
    /// PROT is 9.
    /// </summary>
    public class PrintInfo
    {
        /// <summary>
        ///班门代码
        /// </summary>	
        public string BMDM;
        /// <summary>
        /// 班门名称
        /// </summary>		
        public string BMMC;
        /// <summary>
        /// 分店编号
        /// </summary>		
        public string FDBH;
        /// <summary>
        /// 协议类型，0-TCP，1-UDP，9-商米（默认TCP）
        /// </summary>		
        public int PROT;
        /// <summary>
        /// IP地址
        /// </summary>		
        public string IP;
        /// <summary>
        /// 默认打印份数
        /// </summary>		
        public int PRINTNUM;
        /// <summary>
        /// 钱箱接口，0-无，1-KICK1（需要和打印机接口绑定），2-KICK2（默认无）
        /// </summary>		
        public string DYL;
        /// <summary>
        /// 部门id，-1为全部部门
        /// </summary>
        public int deptId;
        /// <summary>
        /// 设备终端号，只用于商米
        /// </summary>
        public string deviceNo;
        /// <summary>
        /// 打印类型，1-订单，2-交接班，3-付款通知，4-收券通知，5-充值单（默认1）
        /// </summary>		
        public int DYLX;
        /// <summary>
        /// 密钥KEY
        /// 商米专属
        /// </summary>		
        public string KEY;
        /// <summary>
        /// 密钥SECRET
        /// 商米专属
        /// </summary>		
        public string SECRET;
        /// <summary>
        /// 总单打印 首 和 尾
        /// 商米专属
        /// </summary>		
        public string HEAD;
        public string TAIL;

    }
    /// <summary>
    /// 获取订单信息的请求数据类
    /// </summary>
    public class R_GetOrderInfoPrint_CRM
    {
        /// <summary>
        /// 分店编号
        /// </summary>
        public string storeId;
        /// <summary>
        /// 收款机号
        /// </summary>
        public string sktno;
        /// <summary>
        /// 交接班记录编号，打印交接班必传
        /// </summary>
        public long jlbh;

        /// <summary>
        /// 订单号码，打印收款单、收券表、订单明细表、订单促销表等需要
        /// </summary>
        public string orderNo;
        /// <summary>
        /// 打印小票类型
        /// </summary>
        public int xsje;
    }
    #endregion

    #region CRM修改订单的打印状态
    /// <summary>
    /// Print result sent back to the loyalty system after printing an order.
    /// </summary>
    public class P_UpdatePrint_CRM_Info
    {
        /// <summary>
        /// 分店编号
        /// </summary>
        public string storeId;
        /// <summary>
        /// 收款机号
        /// </summary>
        public string sktno;
        /// <summary>
        /// 交接班记录编号
        /// </summary>
        public string jlbh;
        /// <summary>
        /// 订单号码
        /// </summary>
        public string orderNo;
        /// <summary>
        /// 打印状态，0-互斥锁未解锁，10-互斥锁失败，20-打印失败，30-打印成功
        /// </summary>
        public int printStatus;
        /// <summary>
        /// 打印失败查询
        /// </summary>
        public string printMsg;
        /// <summary>
        /// 获得积分	
        /// </summary>
        public double billCent;
        /// <summary>
        /// 会员编号999
        /// </summary>
        public int vipId;
        /// <summary>
        /// CRM收款机记录
        /// </summary>
        public int serverBillId;
    }
    #endregion
    #endregion
}
