using System;
using System.Collections.Generic;

namespace OrderService.Data
{
    /// <summary>
    /// Field names are the JSON keys. Newtonsoft matches them case-insensitively when reading but
    /// writes them exactly as declared, so renaming a field changes the output.
    /// </summary>
    public class R_ModifyOrderJzrqInfo
    {
        /// <summary>
        /// 版本号
        /// </summary>
        public string version;
        /// <summary>
        /// 门店
        /// </summary>
        public string storeCode;
        /// <summary>
        /// 门店ID
        /// </summary>
        public string storeId;
        /// <summary>
        /// list
        /// </summary>
        public List<R_OrderInfo> orderList;
    }
    /// <summary>
    /// Entries are identified by orderNo. Each jzrq travels as a plain string, so nothing here
    /// checks its format.
    /// </summary>
    public class R_OrderInfo
    {
        /// <summary>
        /// 订单号
        /// </summary>
        public string orderNo;
        /// <summary>
        /// 营业日期
        /// </summary>
        public string jzrq;//系统结账日期
    }
    /// <summary>
    /// 订单整体对象
    /// </summary>
    public class R_PosOrderInfo
    {
        /// <summary>
        /// Public fields are serialized as-is. A value type missing from the payload stays at its
        /// default: 0 for the int and long fields, DateTime.MinValue for saleTime and jzrq.
        /// </summary>
        public string storeCode;
        /// <summary>
        /// 门店ID
        /// </summary>
        public string storeId;
        /// <summary>
        /// 虚拟仓
        /// </summary>
        public string storeId_virtual;
        /// <summary>
        /// 订单来源，85，钉钉，86，微信
        /// </summary>
        public int ddly;
        /// <summary>
        /// 订单类型，1POS订单，2网店订单
        /// </summary>
        public string ddlx;
        /// <summary>
        /// 4销售,5退货订单
        /// </summary>
        public int orderFunction;
        /// <summary>
        /// 小票号
        /// </summary>
        public string orderNo;

        /// <summary>
        /// 退货单原小票号
        /// </summary>
        public string oldOrderNo;

        /// <summary>
        /// 版本号
        /// </summary>
        public string version;
        /// <summary>
        /// 收款机号
        /// </summary>
        public string cashierNo;
        /// <summary>
        /// 流水号
        /// </summary>
        public long flowNo;
        /// <summary>
        /// 唯一码
        /// </summary>
        public string cashierNoOld;
        /// <summary>
        /// 唯一码
        /// </summary>
        public long flowNoOld;
        /// <summary>
        /// 销售时间
        /// </summary>
        public DateTime saleTime;
        /// <summary>
        /// 结账时间
        /// </summary>
        public DateTime jzrq;
        /// <summary>
        ///合计金额
        /// </summary>
        public int totalMoney;
        /// <summary>
        /// 合计数量
        /// </summary>
        public string totalCount;
        /// <summary>
        /// 店员id
        /// </summary>
        public string personID;
        /// <summary>
        /// 会员id
        /// </summary>
        public int vipid;
        /// <summary>
        /// 会员号
        /// </summary>
        public int condType;
        /// <summary>
        /// 会员卡号
        /// </summary>
        public string vipNo;
        /// <summary>
        /// 消费记录编号
        /// </summary>
        public int xfjlId;
        /// <summary>
        /// 会员类型
        /// </summary>
        public string vipType;
        /// <summary>
        /// 消费次数
        /// </summary>
        public string condValue;
        /// <summary>
        ///会员类型名
        /// </summary>
        public string vipTypeName;
        /// <summary>
        /// 部门id
        /// </summary>
        public string deptId;
        /// <summary>
        /// 部门编号
        /// </summary>
        public string deptCode;

        /// <summary>
        /// 小票号是否需要去CRM检查
        /// </summary>
        public int checkCrm;

        /// <summary>
        /// 小票号流水号是否需要检查
        /// </summary>
        public int checkFlow;

        /// <summary>
        /// 部门是否检查
        /// </summary>
        public int checkDeptid;

        /// <summary>
        /// 应收金额
        /// </summary>
        public string ysrq;
        /// <summary>
        /// 交易完成时间
        /// </summary>
        public int taxtotal;
        /// <summary>
        /// 预留参数1
        /// </summary>
        public string param1;
        /// <summary>
        /// 预留参数2
        /// </summary>
        public string param2;
        /// <summary>
        /// 预留参数3
        /// </summary>
        public string param3;
        /// <summary>
        /// 渠道编号
        /// </summary>
        public string channelCode;

        /// <summary>
        /// 订单商品明细
        /// </summary>
        public List<R_PosGoodsItemInfo> goodsList;
        /// <summary>
        /// 订单付款明细
        /// </summary>
        public List<R_PosOrderPayItemInfo> payList;

        /// <summary>
        /// This is a list even though most orders would carry at most one delivery. Code that reads
        /// it must handle null as well as empty.
        /// </summary>
        public List<R_PosDeliveryInfo> deliveryInfo;
        /// <summary>
        /// 订单导购员明细
        /// </summary>
        public List<R_PosOrderSalerItemInfo> salerInfoList;
        /// <summary>
        /// 订单请店员明细
        /// </summary>
        public List<R_PosOrderDjdInfo> djdList;
        /// <summary>
        /// 优惠卡券明细
        /// </summary>
        public List<R_YHKJItemInfo> yhkList;


        /// <summary>
        /// 新卡券明细
        /// </summary>
        public List<R_CouponInfo> couponList;
    }
    /// <summary>
    /// 请店员明细
    /// </summary>
    public class R_PosOrderDjdInfo
    {
        /// <summary>
        /// This holds balance and used amounts as ints, in the same form as the order-level money
        /// fields.
        /// </summary>
        public string djdOrderno;
        public string phone;
        public int djdstatus;
        public int djdskfsCode;

        public int ye;

        public int usedMoney;
    }
    /// <summary>
    /// 打赏员工明细
    /// </summary>
    public class R_PosOrderSalerItemInfo
    {
        /// <summary>
        /// tickInx ties the staff member to a ticket group. It must match the tickInx used on
        /// R_PosGoodsItemInfo entries for the same group.
        /// </summary>
        public int tickInx;
        public int personId;
        public string personCode;

        public string personDeptId;
    }
    /// <summary>
    /// 货品
    /// </summary>
    public class R_PosGoodsItemInfo
    {
        /// <summary>
        /// crmInx is a string, while inx and tickInx are ints, so they cannot be compared directly.
        /// </summary>
        public string crmInx;
        public int id;
        /// <summary>
        /// 标示
        /// </summary>
        public int status;
        /// <summary>
        /// 明细序号
        /// </summary>
        public int inx;
        /// <summary>
        /// 所属小票组序号
        /// </summary>
        public int tickInx;
        /// <summary>
        /// 老的小票内序号
        /// </summary>
        public int inx_old;
        /// <summary>
        /// 老的小票组序号
        /// </summary>
        public int tickInx_old;
        /// <summary>
        /// 名称
        /// </summary>
        public string name;
        /// <summary>
        /// 条码
        /// </summary>
        public string barcode;

        /// <summary>
        /// Quantity is a double so weighed goods (see bulkType) can carry fractional amounts. Use a
        /// tolerance when comparing totals.
        /// </summary>
        public double count;
        /// <summary>
        /// 组合商品主条码找子条码的码
        /// </summary>
        public string code;

        public int deptId;

        public string deptCode;
        /// <summary>
        /// 唯一码标识
        /// </summary>
        public string guid;
        /// <summary>
        /// 退货已退数量
        /// </summary>
        public double ythcount;
        /// <summary>
        /// 不含税
        /// </summary>
        public int taxfree;

        public double xxsl;

        public string ssdm;

        public string unit;


        /// <summary>
        /// price, amount, discount, je and se are ints, while thPrice, tax, taxamt and taxfreeamt
        /// are doubles. Mixing them in arithmetic needs explicit conversion to avoid truncation.
        /// </summary>
        public int price;

        public int amount;

        public int discount;

        public int je;

        public int se;

        public double thPrice;

        public double cent;

        public double taxfreeamt;

        public double tax;

        /// <summary>
        /// Because this is a bool, a payload that omits it reads as false.
        /// </summary>
        public bool end;

        public double taxamt;
        /// <summary>
        /// 营销优惠金额汇总
        /// </summary>
        public int preferentialAmount;

        /// <summary>
        /// This is kept separately from preferentialAmount so the two sums can be reported apart.
        /// </summary>
        public int crmPreferentialAmount;
        /// <summary>
        /// 计重商品销售方式  byWeight(表示按重量)，byCount(表示按件)
        /// </summary>
        public string bulkType;

        /// <summary>
        /// 折扣明细
        /// </summary>
        public List<R_PosGoodsDisc> discList;
        /// <summary>
        /// 返券付款数据
        /// </summary>
        public List<R_PosGoodsPamentData> goodsPamentDataList;

        public string classType;
        /// <summary>
        /// 规格
        /// </summary>
        public string spgg;

        public string remark;
    }
    /// <summary>
    /// 货品折扣
    /// </summary>
    public class R_PosGoodsDisc
    {
        /// <summary>
        /// 描述
        /// </summary>
        public string discDesc;
        /// <summary>
        /// 类型: 1、市场，2、会员，3、活动 4、整单买免5、会员成长值6、会员优惠劵 7、第二件半价8、电子券9、线上优惠券
        /// </summary>
        public int discType;
        /// <summary>
        /// 编码
        /// </summary>
        public int discNo;
        /// <summary>
        /// 金额
        /// </summary>
        public int discMoney;
        /// <summary>
        /// 折扣
        /// </summary>
        public float discountRate;
        /// <summary>
        /// 促销单编号
        /// </summary>
        public int cxdbh;
        /// <summary>
        /// 促销活动编号
        /// </summary>
        public int cxhdbh;
        /// <summary>
        /// 促销单明细inx
        /// </summary>
        public string cxdinx;
        /// <summary>
        /// 返点比例
        /// </summary>
        public double ftbl;
        /// <summary>
        /// 返券分摊方式
        /// </summary>
        public int ssftfs;
        /// <summary>
        /// 交款单
        /// </summary>
        public double jkd;
        /// <summary>
        /// 净价
        /// </summary>
        public double cxjj_hs;
        /// <summary>
        /// 折扣数
        /// </summary>
        public double discountCount;
    }
    /// <summary>
    /// 货品返券付款数据
    /// </summary>
    public class R_PosGoodsPamentData
    {
        /// <summary>
        /// goodsGuid and inx/tckInx link this entry back to its goods line. Both must agree with
        /// the owning R_PosGoodsItemInfo.
        /// </summary>
        public int id;
        public int skje;
        public string goodsGuid;
        public int inx;
        public int tckInx;

        public int goodsId;
        public int deptId;
        public int cjftje;
    }
    /// <summary>
    /// 支付明细
    /// </summary>
    public class R_PosOrderPayItemInfo
    {
        /// <summary>
        /// 方式编号
        /// </summary>
        public string id;
        /// <summary>
        /// 方式编名称
        /// </summary>
        public string name;
        /// <summary>
        /// 类型
        /// </summary>
        public string type;
        /// <summary>
        /// 支付金额
        /// </summary>
        public int money;
        /// <summary>
        /// 找零
        /// </summary>
        public int extraMoney;

        /// <summary>
        /// The field name is upper-case, but Newtonsoft matches it case-insensitively when reading.
        /// </summary>
        public int SYFTJE;
        /// <summary>
        /// 0未验证、1验证
        /// </summary>
        public int kpbj;

        /// <summary>
        /// This is 0 when absent, so 0 cannot be told apart from an unset id.
        /// </summary>
        public int yhqid;

        public int totalMoney;

    }
    /// <summary>
    /// 优惠卡券
    /// </summary>
    public class R_YHKJItemInfo
    {
        /// <summary>
        /// 交易时间
        /// </summary>
        public string jysj;
        /// <summary>
        /// All identifiers here are strings. money, yhje and yhje_shop are the only numeric fields.
        /// </summary>
        public string payno;
        public string shh;
        public string zdh;
        public string jylsh;
        public int money;
        public string ckh;
        public string cxh;
        public string id;

        /// <summary>
        /// 老流水
        /// </summary>
        public string jylsh_old;

        /// <summary>
        /// 退回类型
        /// </summary>
        public string type;

        /// <summary>
        /// 1清库存
        /// </summary>
        public int nwkbj;

        /// <summary>
        /// These stay null when the payload omits them.
        /// </summary>
        public string sdhName;

        public string sdhh;

        public string transactionId;

        public string outTradeNo;
        public int yhje;
        public int yhje_shop;
        /// <summary>
        /// 老交易时间
        /// </summary>
        public string jysj_old;
        /// <summary>
        /// 渠道
        /// </summary>
        public string channel;
        public string pzh;
    }

    /// <summary>
    /// 机构信息
    /// </summary>
    public class BaseInfo
    {
        /// <summary>
        /// 门店id
        /// </summary>
        public int storeId;

        /// <summary>
        /// storeId here is an int, while R_PosOrderInfo.storeId is a string, so conversion is
        /// needed between them.
        /// </summary>
        public int id;

        public string casherId;
        public string salerId;

        /// <summary>
        /// The VAL1 to VAL5 slots carry no meaning in this type. Their content depends entirely on
        /// the caller.
        /// </summary>
        public string VAL1;

        public string VAL2;

        public string VAL3;
        public string VAL4;
        public string VAL5;
    }

    /// <summary>
    /// The delivery codes listed on deliveryType differ from those noted on R_DeliveryInfo1, so a
    /// value must not be copied between the two types unmapped.
    /// </summary>
    public class R_PosDeliveryInfo
    {
        public string userId { get; set; }//用户ID
        public string userName { get; set; }//用户名称
        public string userMphone { get; set; }//用户联系电话
        public string recvUserName { get; set; }//收货人姓名
        public string recvMphone { get; set; }//收货人联系电话
        public string recvAddress { get; set; }//收货人地址或具体提货点
        public string districtCode { get; set; }// 区域编码
        public string districtName { get; set; }//区域名字
        public string remark { get; set; }//备注
        public string deliveryGUID { get; set; }
        public int deliveryType { get; set; }//方式类型：30-物流配送；31-送货上门； 32 到家自提；33 到店自提；34 活动商开单；35 时间限定配送;
        public string deliveryTypeName { get; set; }

        public List<DeliveryLimit> deliveryLimitList;

        /// <summary>
        /// JsonIgnore means transportfee is never written to or read from JSON. It only holds a
        /// value set in code and reads 0 after deserialization.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public int transportfee { get; set; }//运费
    }
    /// <summary>
    /// The limits are floats, so exact comparisons against order totals or distances can be off by
    /// rounding.
    /// </summary>
    public class DeliveryLimit {
        public int deliveryType { get; set; }//配送方式码值 30-物流配送；31-送货上门； 32 到家自提；33 到店自提；34 活动商开单
        /// <summary>
        /// isOk is an int, not a bool, so any non-zero value must be interpreted by the reader.
        /// </summary>
        public int isOk { get; set; }//是否满足
        public float limitMin { get; set; }//最低订单 万
        public float limitMax { get; set; }//最高订单 公里
        public float realDistance { get; set; }//真实距离，最短配送距离
        public string warning { get; set; }//提示语
    }
    /// <summary>
    /// This has the same shape as R_PosDeliveryInfo but no deliveryTypeName. transportfee is
    /// likewise skipped by JSON.
    /// </summary>
    public class R_DeliveryInfo1
    {
        public string userId { get; set; }//用户ID
        public string userName { get; set; }//用户名称
        public string userMphone { get; set; }//用户联系电话
        public string recvUserName { get; set; }//收货人姓名
        public string recvMphone { get; set; }//收货人联系电话
        public string recvAddress { get; set; }//收货人地址或具体提货点
        public string districtCode { get; set; }// 区域编码
        public string districtName { get; set; }//区域名字
        public string remark { get; set; }//备注
        public string deliveryGUID { get; set; }
        public int deliveryType { get; set; }//方式类型：90-物流配送；91-送货上门； 92 到家自提；93 到店自提；94 活动商开单
        public List<DeliveryLimit> deliveryLimitList;

        /// <summary>
        /// This is excluded from JSON, so it is 0 after deserialization.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public int transportfee { get; set; }//运费
    }
    /// <summary>
    /// 券
    /// </summary>
    public class R_CouponInfo
    {
        /// <summary>
        /// 方式编号
        /// </summary>
        public string id;
        /// <summary>
        /// 方式编名称
        /// </summary>
        public string name;
        /// <summary>
        /// 类型
        /// </summary>
        public string type;
        /// <summary>
        /// 支付金额
        /// </summary>
        public int money;

        /// <summary>
        /// code and faceValue sit alongside money. faceValue and money are separate ints, and
        /// nothing here keeps them equal.
        /// </summary>
        public string code;

        public int faceValue;

        public string payid;

        public string paytype;
    }
    /// <summary>
    /// 云店更新订单状态
    /// </summary>
    public class P_PosOrderSatus
    {
        /// <summary>
        /// 门店ID
        /// </summary>
        public string storeId;


        /// <summary>
        /// orderNum is a long while the order detail contracts carry it as a string, so parse it
        /// when mapping.
        /// </summary>
        public string cashierNo;
        public long orderNum;
        /// <summary>
        /// isTradeNo is an int flag. A missing value reads as 0.
        /// </summary>
        public int isTradeNo;
        /// <summary>
        /// 订单状态 510：已发布；520：已接单 ;530：配货中 ; 540：已发货 ;550：已完成；560：已取消；570：已退款
        /// </summary>
        public int status;
        /// <summary>
        /// 营业日期
        /// </summary>
        public string jzrq;

        /// <summary>
        /// 发货时间
        /// </summary>
        public string fhsj;
    }



    /// <summary>
    /// 发票类对象
    /// </summary>
    public class Tax_Data
    {
        /// <summary>
        /// Tax_Data has no members of its own. It only groups these nested types, so they are
        /// referenced as Tax_Data.X.
        /// </summary>
        public class LDKA_ConfigInfo
        {
            public string LDKAID { get; set; }
            public string ZGHGID { get; set; }
            public string KAHGID { get; set; }
            /// <summary>
            /// LIMITTIME is an int with default 0 when absent.
            /// </summary>
            public int LIMITTIME { get; set; }
        }

        /// <summary>
        /// dataStr holds a serialized payload as text. Its shape is set by type.
        /// </summary>
        public class KAB_Offline
        {
            public string orderNo { get; set; }
            public int type { get; set; }
            public string dataStr { get; set; }
        }

        public class DepositDef
        {
            /// <summary>
            /// The ids are longs. ISPOST and ISSTORE are ints rather than bools.
            /// </summary>
            public long AIRID { get; set; }
            public long PLACEID { get; set; }
            public int ISPOST { get; set; }
            public int ISSTORE { get; set; }
            public string FlightName { get; set; }
            public string FlightName1 { get; set; }
        }

        public class PDFFileDef
        {
            /// <summary>
            /// 1代表DZFP 表示电子发票
            /// 2代表KPDYJL 表示普通发票
            /// 3代表KJFP 表示飞机票
            /// 5代表出租车
            /// </summary>
            public int LX { get; set; }

            /// <summary>
            /// 发票代码
            /// </summary>
            public int INX { get; set; }

            /// <summary>
            /// BJ is 0 when absent.
            /// </summary>
            public int BJ { get; set; }

            /// <summary>
            /// 发票号码
            /// </summary>
            public string LSH { get; set; }
            /// <summary>
            /// POST请求报文
            /// </summary>
            public string reqstr { get; set; }

        }
    }
}
