// 订单服务用到的公共枚举与常量（只有订单服务使用，按调用处的命名空间放在这里）。
// 调用处定下的取值照用：款台参数 105 为项目编码，订单来源 12 支付宝小程序、13 微信小程序，
// 订单功能与 OrderFunction 相同的取同值，POS_ORDER.STATUS 见 OrderStatus；其余按顺序取值。
namespace CommonService.PubData
{
    /// <summary>
    /// 订单来源(DDLY)
    /// </summary>
    public static class OrderSource
    {
        /// <summary>
        /// Values have gaps (3 to 11 and 16 to 19 are not declared here), so a new source number
        /// cannot be found by counting on from POS_BK or GZH_ZFB.
        /// </summary>
        public const int POS = 1;
        public const int POS_BK = 2;
        /// <summary>
        /// 12 and 13 match RequestDevFrom.支付宝 and RequestDevFrom.小程序, so that enum cast to int
        /// compares equal to SMG_ZFB or SMG_WX.
        /// </summary>
        public const int SMG_ZFB = 12;
        public const int SMG_WX = 13;
        public const int GZH_WX = 14;
        public const int GZH_ZFB = 15;
        public const int 航班管家 = 20;
        public const int 线上提货 = 21;
        public const int 门店自助 = 22;
        public const int 国际机场 = 23;
    }

    /// <summary>
    /// 订单功能(DDGN)
    /// </summary>
    public static class OrderFunctionEnum
    {
        /// <summary>
        /// These are const ints in a static class, so callers compare plain ints and each value is
        /// copied into the calling code when it is compiled.
        /// </summary>
        public const int 普通销售 = 0;
        public const int 定金单 = 1;
        public const int 预售单 = 4;
        public const int RECEIVE = 8;
        public const int 收款台取单 = 11;
        public const int RefundOrder = 12;
        public const int SaleDispatchSlaveOrder = 13;
        /// <summary>
        /// Original equals 普通销售 (both 0), so the two cannot both be case labels in one switch, and
        /// a value of 0 cannot tell them apart.
        /// </summary>
        public const int Original = 0;
        public const int NROrder = 15;
        public const int FastPick = 16;
        public const int YC = 17;
        public const int SK = 18;
        public const int MANUAL_POINT_EXCHANGE = 19;
        public const int SALE_ORIGINAL_ORDERNO = 20;
    }

    /// <summary>
    /// OrderTypeEnum, OrderType and OrderLX all give sale as 0, and OrderTypeEnum and OrderLX give
    /// refund as 1; they are distinct types, so comparing them takes an int cast.
    /// </summary>
    public enum OrderTypeEnum
    {
        销售 = 0,
        退款 = 1
    }

    public enum OrderType
    {
        销售单 = 0
    }

    public enum OrderLX
    {
        ORDERSALE = 0,
        ORDERREFUND = 1
    }

    public enum enumJYLX
    {
        JYLX_XS = 0
    }

    public enum OrderZT
    {
        XZ = 0      //新增
    }

    public enum OrderGNType
    {
        YD = 1
    }

    public enum OrderStatusEnum
    {
        // 2: prepare leaves the order 预结算 (OrderStatus.PREPARE), the status addpay takes
        SUBMITTED = 2
    }

    public enum TicketInfoStatusEnum
    {
        预售 = 4
    }

    /// <summary>
    /// Numbering starts at 1 and counts up, so SMDGW is 2 and MDX is 6; inserting a member shifts
    /// every later value.
    /// </summary>
    public enum OrderFun
    {
        GWYS = 1,
        SMDGW,
        GWDS,
        TQSP,
        DGBZH,
        MDX
    }

    public enum OrderOptType
    {
        /// <summary>
        /// POS is 0 and the rest follow, which makes CRM_MANAGE 5.
        /// </summary>
        POS = 0,
        Terminal,
        Mobile,
        Aotu,
        OMS,
        CRM_MANAGE
    }

    public enum OrderJDLX
    {
        FrontDiscount = 1,
        ZT_FrontDiscount_NewToOld
    }

    public enum DiscountTypeSysId
    {
        /// <summary>
        /// Zheku is 1, so Satisfy is 5.
        /// </summary>
        Zheku = 1,
        VIP,
        BulkSpZhe,
        ChangeAmount,
        Satisfy
    }

    public static class ExchangeGoodsEnum
    {
        // 100: OrderDB.Delete_ORDER_ITEM deletes every promoted line (CXSPBJ>0) for it
        public const int 所有促销商品 = 100;
        public const int 换购品 = 1;
        public const int 赠品 = 2;
    }

    public enum QuantityEnum
    {
        // 1: OrderDB.GetOrderGoodsList reads it as isSelectSPXX (1 查询商品信息)
        普通商品 = 1
    }

    public enum GoodsType
    {
        第四类 = 4
    }

    public enum SpjxSj
    {
        Cg = 0
    }

    public enum LimitTypeEnum
    {
        营业员 = 1
    }

    public enum PersonType
    {
        ShopCash = 1
    }

    /// <summary>
    /// 收款方式类型
    /// </summary>
    public enum PayType
    {
        /// <summary>
        /// Implicit numbering runs from 0 to 编码券 at 14; for example, 优惠券 is 13, which differs from
        /// PaymentTypeEnum.优惠券 (4), so values of the two enums are not interchangeable.
        /// </summary>
        PAY_CASH = 0,
        PAY_BANK,
        PAY_MONEYAPP,
        PAY_EBT,
        OVERFLOW,
        DJD,
        JDPAY,
        ADD_MONEY_TO_CENT,
        ADD_MONEY_TO_VOUCHER,
        SKFSTYPE退货,
        SKFSTYPE质量调换赠送券,
        电子发票支付,
        充值卡,
        优惠券,
        编码券
    }

    public enum PayTypes
    {
        定金单 = 1
    }

    public enum PaymentTypeEnum
    {
        储值卡 = 2,
        优惠券 = 4
    }

    public enum SKFSType
    {
        满抵券 = 1
    }

    public enum tenderCode
    {
        换电券 = 1
    }

    public enum ChangeType
    {
        /// <summary>
        /// 找零 is 0 and YHQ is 1, the same numbers as 找零 and 溢余 in PLATFORM.GOODDATA.找零收款类型.
        /// </summary>
        找零 = 0,
        YHQ
    }

    public enum ChangeMoneyMode
    {
        退款 = 1
    }

    /// <summary>
    /// The nested classes only group the enum, so its full name is PLATFORM.GOODDATA.找零收款类型.
    /// </summary>
    public class PLATFORM
    {
        public class GOODDATA
        {
            public enum 找零收款类型
            {
                找零 = 0,
                溢余
            }
        }
    }

    public enum KCKZFS
    {
        /// <summary>
        /// 总部erp is 1 and 矩阵erp is 2; 0 is not a member, although an enum field left unset holds 0.
        /// </summary>
        总部erp = 1,
        矩阵erp
    }

    public enum KCKMoveType
    {
        提交 = 0,
        脱机库存扣库存
    }

    public enum XSHTStatus
    {
        FINISH_FOR_FD = 3
    }

    public enum RESTORETYPE
    {
        NEW = 0,
        DEL
    }

    public enum CertificateType
    {
        其它 = 99
    }

    public enum VipInputType
    {
        card = 2        //同 CrmCondType.CARDNO
    }

    public enum VellavanCrmCondType
    {
        VIP_ID = 99     //同 CrmCondType.VIPID
    }

    public enum CrmEnum
    {
        /// <summary>
        /// CrmEnum, IsAsyn and PubEnum.OneOrZero all map their two members to 0 and 1.
        /// </summary>
        no = 0,
        yes = 1
    }

    public enum IsAsyn
    {
        No = 0,
        Yes = 1
    }

    public class PubEnum
    {
        public enum OneOrZero
        {
            Zero = 0,
            One = 1
        }
    }

    public class EnumList
    {
        public enum enumDeliveryType
        {
            /// <summary>
            /// OFF is 1, FDD is 2 and WARE is 3.
            /// </summary>
            OFF = 1,
            FDD,
            WARE
        }
    }

    public enum TableStatus
    {
        Lock = 2        //同 TABLE_STATUS.ZT
    }

    /// <summary>
    /// 款台参数编号
    /// </summary>
    public enum ParamInfo
    {
        /// <summary>
        /// Holds the same 105 as VELLAVANParam.Project_Code, so two different types carry one
        /// number.
        /// </summary>
        Param_ProjectCode = 105
    }

    public enum VELLAVANParam
    {
        Project_Code = 105
    }

    public enum ConfigHardCode
    {
        /// <summary>
        /// The default int underlying type can hold these because 1500001129 is below int.MaxValue
        /// (2147483647); ReturnConfigRemark and GlobalConfig declare long instead, so their values
        /// take a long cast.
        /// </summary>
        XTPZMC = 106,
        YYYDYHYKLJC = 1500001128,
        USEDB_JDTODAY = 1500001129
    }

    public static class SaleParam
    {
        /// <summary>
        /// A long constant rather than an enum member, so it needs no cast.
        /// </summary>
        public const long S1500001125 = 1500001125;
    }

    public enum ReturnConfigRemark : long
    {
        IsTodayStockStatus = 1500001126
    }

    public enum POSInterfaceList
    {
        XSJL_POSPOST_INTERFACE = 1
    }

    public enum Pos_ParameterFunction
    {
        PosOrderToXSJL = 1
    }

    public enum POSInterfaceType
    {
        QueryGroupBuyInfo = 2
    }

    public enum InterfaceIDEnum
    {
        /// <summary>
        /// Members are numbered 1 to 12 in declaration order, so the last one, 物联码企集成电子发票, is 12;
        /// adding a member in the middle renumbers every member after it.
        /// </summary>
        商业发票二维码 = 1,
        线上发票二维码,
        成都易代理发票二维码,
        成都易代理_凯丽发票二维码,
        山西佳源发票二维码,
        线上商城发票二维码,
        jalvetec发票二维码,
        浩信convert发票接口,
        八维富发票接口,
        深圳微校发票接口,
        深圳微校发票预处理接口,
        物联码企集成电子发票
    }

    public enum InterfaceValue
    {
        ManagementPlatformCx = 1
    }

    public enum PrintType
    {
        自动打印NR或R = 1
    }

    public enum SPListProcType
    {
        DELIVERY = 1
    }

    public static class VersionConstant
    {
        public const string O2OVersion122 = "1.22";
    }
}

namespace CommonService.Enums
{
    /// <summary>
    /// A second namespace, so these enums need CommonService.Enums imported in addition to
    /// CommonService.PubData.
    /// </summary>
    public enum EnumSaleAccount
    {
        StockOut = 1
    }

    public enum EnumMemberCondType
    {
        MOBILE = 3,         //同 CrmCondType.PHONE
        CardCodeOut = 2     //同 CrmCondType.CARDNO
    }

    public enum GlobalConfig : long
    {
        /// <summary>
        /// Declared long like ReturnConfigRemark, so (long)GlobalConfig.会员卡号输入模式 gives 1500001130.
        /// </summary>
        会员卡号输入模式 = 1500001130
    }

    public class InterfaceType
    {
        public enum 线上接口
        {
            线上接口_CY = 1
        }
    }
}
