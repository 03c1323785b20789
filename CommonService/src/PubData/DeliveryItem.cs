using System;

namespace CommonService.PubData
{
    /// <summary>
    /// Takes the delivery fields from JDDeliveryInfo and adds the buyer display fields, which
    /// repeat JDBuyerInfo's.
    /// </summary>
    public class DELIVERYITEM : JDDeliveryInfo//本类主要是京东送货明细记录 
    {
        public string originalOrderNo;
        public int originalStoreId;
        //显示信息
        public string phone;
        public string name;
        public string address;
        public string azqyId;
        public string shqyId;
        public string shqyName;
        public string bz;
        public string azfs;
        public string shsd;
        public string floor;
        public string hasElevator;
    }

    public class JDDeliveryInfo
    {
        // 本类主要是京东配送相关信息
        public string shrq;
        public string ckbm;  // 仓库编码*	String	目前送货服务中心对接了开单系统或过单系统的，必传该字段。开单、过单要求如下：一、开单 配置订单渠道编码及订单配置仓信息。 导入套餐后可看到订单渠道。 新增/修改订单渠道，配置订单渠道编码。 新增/修改仓ID，到订单仓信息中查看仓编码。 将仓与订单渠道关联起来。 注意：调用开单接口时，商品库存仓选择时需考虑导单渠道关联的仓。二、过单 配置订单渠道编码及订单配置仓信息。 导入套餐后可看到订单渠道。 新增/修改订单渠道，配置订单渠道编码。 新增/修改仓ID，到订单仓信息中查看仓编码。 将仓与订单渠道关联起来。 调用过单接口。注意：过单接口调用单次只能过一单
        public string shfs;// 送货服务类型*	String	能选日期服务类型=10，暂不支持预约日期服务类型=101，分时服务类型=102，上门自提服务类型=105，不支持预约自取服务类型=106，仅开具发票服务类型=20
        public string shlx; // 送货服务标识*	Integer	送货服务标识送货上门 =0， 实物商品上门换新=10006， 实物商品带包装上门回收(送装一体)=10008，
        public string shqy1;	//收货区域1*	String	一般比如是收获人的省份
        public string shqy2;	//收货区域2*	String	一般比如是收获人的市
        public string shqy3;	//收货区域3*	String	一般比如是收获人的区
        /// <summary>
        /// Service fee carried as a string in minor units; callers parse it.
        /// </summary>
        public string shfy; //	送货服务费	单次配送结算全部金额,单位为分
    }

    /// <summary>
    /// Same display fields as DELIVERYITEM but without the delivery base class.
    /// </summary>
    public class JDBuyerInfo
    {
        public string phone;
        public string name;
        public string address;
        public string azqyId;
        public string shqyId;
        public string bz;
        public string azfs;
        public string shsd;
        public string floor;
        public string hasElevator;
    }
}
