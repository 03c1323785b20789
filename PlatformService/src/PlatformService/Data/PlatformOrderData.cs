using System;
using System.Collections.Generic;

namespace PlatformService.Data
{
    /// <summary>
    /// Container for the nested request and response types. It has no state of its own, so callers
    /// refer to the types as PlatformOrderData.X.
    /// </summary>
    public class PlatformOrderData
    {
        /// <summary>
        /// The constructor is empty. The class is only a namespace-like holder for the nested
        /// types.
        /// </summary>
        public PlatformOrderData() { }

        /// <summary>
        /// 通用渠道交易参数
        /// </summary>
        public class CommonTradeParam
        {
            /// <summary>
            /// A public field, not a property. The constructor always fills it, so it is never null
            /// on a new instance, even for orders that are not vehicle orders.
            /// </summary>
            public vehicleOrderInfo vehicleOrderInfo;

            /// <summary>
            /// New instances start with payType 1, payStatus 1, districtCode "0" and userId "-1",
            /// and with five empty lists, so callers can add to them without null checks.
            /// itemPromotionList is not set here and stays null unless a derived type or the caller
            /// assigns it.
            /// </summary>
            public CommonTradeParam()
            {
                payType = 1;
                payStatus = 1;
                districtCode = "0";
                userId = "-1";
                goodsList = new List<CommonTradeGoods>();
                payList = new List<CommonTradePay>();
                shippingList = new List<CommonTradeShippingList>();
                invoiceList = new List<CommonTradeInvoice>();
                promotionList = new List<CommonTradePromotion>();
                vehicleOrderInfo = new vehicleOrderInfo();

            }
            /// <summary>
            /// 渠道调拨单号
            /// </summary>
            public string orderNum { get; set; }
            /// <summary>
            /// 渠道主单号
            /// </summary>
            public string masterNum { get; set; }
            /// <summary>
            /// No doc comment; kept alongside orderNum and masterNum as a separate string
            /// identifier.
            /// </summary>
            public string saleNum { get; set; }
            /// <summary>
            /// 渠道编码
            /// </summary>
            public string channelCode { get; set; }
            /// <summary>
            /// 订单来源
            /// </summary>
            public string ddly { get; set; }
            /// <summary>
            /// 渠道机器编码
            /// </summary>
            public string terminal { get; set; }
            /// <summary>
            /// 零售渠道
            /// </summary>
            public string retailType { get; set; }
            /// <summary>
            /// 配送方式；0：配送到公司，1：配送到个人，2：配送到物理岛
            /// </summary>
            public int deliveryType { get; set; }
            /// <summary>
            /// 提货点；物理岛编号，公司编号，或者邮箱
            /// </summary>
            public string pickUpStation { get; set; }
            /// <summary>
            /// 订单时间
            /// </summary>
            public string orderTime { get; set; }
            /// <summary>
            /// 交款时间
            /// </summary>
            public string paymentTime { get; set; }
            /// <summary>
            /// 仓库编码
            /// </summary>
            public string storeCode { get; set; }
            /// <summary>
            /// ERP中台部门编码
            /// </summary>
            public string deptCode { get; set; }
            /// <summary>
            /// 零售部门ID
            /// </summary>
            public string deptId { get; set; }
            /// <summary>
            /// 订单总金额
            /// </summary>
            public double totalAmount { get; set; }
            /// <summary>
            /// 总数量
            /// </summary>
            public int totalCount { get; set; }
            /// <summary>
            /// 默认值
            /// </summary>
            public string userId { get; set; }
            /// <summary>
            /// 客户姓名
            /// </summary>
            public string userName { get; set; }
            /// <summary>
            /// 会员类型
            /// </summary>
            public string userVipType { get; set; }
            /// <summary>
            /// 会员手机号
            /// </summary>
            public string userMphone { get; set; }
            /// <summary>
            /// 收货人姓名
            /// </summary>
            public string recvUserName { get; set; }
            /// <summary>
            /// 收货人手机号
            /// </summary>
            public string recvMphone { get; set; }
            /// <summary>
            /// 收货人地址
            /// </summary>
            public string recvAddress { get; set; }
            /// <summary>
            /// 默认值
            /// </summary>
            public string districtCode { get; set; }
            /// <summary>
            /// 订单备注
            /// </summary>
            public string remark { get; set; }
            /// <summary>
            /// 餐费
            /// </summary>
            public float mealFee { get; set; }
            /// <summary>
            /// 订单状态
            /// </summary>
            public int status { get; set; }
            /// <summary>
            /// 支付方式
            /// </summary>
            public int payType { get; set; }
            /// <summary>
            /// 支付状态
            /// </summary>
            public int payStatus { get; set; }

            /// <summary>
            /// These five lists are empty, not null, on a new instance. totalAmount and totalCount
            /// are separate fields and are not computed from these lists here.
            /// </summary>
            public List<CommonTradeGoods> goodsList { get; set; }
            public List<CommonTradePay> payList { get; set; }
            public List<CommonTradeShippingList> shippingList { get; set; }
            public List<CommonTradeInvoice> invoiceList { get; set; }
            public List<CommonTradePromotion> promotionList { get; set; }
            /// <summary>
            /// Null by default in this class. Only TaxOrderParam creates it, so code reading a
            /// plain CommonTradeParam or a VehicleOrderParam must allow for null.
            /// </summary>
            public List<CommonItemPromotion> itemPromotionList { get; set; }
        }

        /// <summary>
        /// Plain public fields. If pickUpTime is never assigned it holds DateTime.MinValue, not
        /// null, so "not set" cannot be told apart from a real value by a null check.
        /// </summary>
        public class vehicleOrderInfo
        {
            /// <summary>
            /// 渠道调拨单号
            /// </summary>
            public string orderNum;
            /// <summary>
            /// 提车时间
            /// </summary>
            public DateTime pickUpTime;
            /// <summary>
            /// 提车地址
            /// </summary>
            public string pickUpAddress;
            /// <summary>
            /// 开票状态
            /// </summary>
            public int invoiceStatus;
            /// <summary>
            /// 开票单号
            /// </summary>
            public string invoiceNumber;
            /// <summary>
            /// 订单类型
            /// </summary>
            public int orderType;
            /// <summary>
            /// 车型
            /// </summary>
            public string vehicleType;
            /// <summary>
            /// 车身颜色
            /// </summary>
            public string vehicleBodyColor;
            /// <summary>
            /// 选装配置
            /// </summary>
            public string vehicleOptions;
            /// <summary>
            /// 车架号
            /// </summary>
            public string vehicleNumber;
            /// <summary>
            /// Separate from CommonTradeParam.status; the two are not kept in step by this code.
            /// </summary>
            public int status;
        }


        /// <summary>
        /// 商品信息
        /// </summary>
        public class CommonTradeGoods
        {
            /// <summary>
            /// 商品编码
            /// </summary>
            public string goodsCode { get; set; }
            /// <summary>
            /// 商品Id
            /// </summary>
            public long goodsId { get; set; }
            /// <summary>
            /// 商品类型
            /// </summary>
            public int goodsType { get; set; }
            /// <summary>
            /// 含税原价
            /// </summary>
            public double originalPrice { get; set; }
            /// <summary>
            /// 后置税（机上免税专用）
            /// </summary>
            public double postTax { get; set; }

            /// <summary>
            /// Quantities and money below are double. Sums such as 0.1 + 0.2 give
            /// 0.30000000000000004, so compare totals with a tolerance or round them.
            /// </summary>
            public string goodsName { get; set; }
            public string storeCode { get; set; }
            public string barcode { get; set; }
            /// <summary>
            /// tckt_inx and inx are the keys that CommonItemPromotion uses to point back at a line.
            /// </summary>
            public int tckt_inx { get; set; }
            public double point { get; set; }
            public int inx { get; set; }
            public string packedGoods { get; set; }
            public string deptCode { get; set; }
            /// <summary>
            /// count is a double, so fractional quantities can be carried. The int totalCount on
            /// the order has no fractional part.
            /// </summary>
            public double count { get; set; }
            public double price { get; set; }
            public double amount { get; set; }
            public double discount { get; set; }
            public double vipDiscount { get; set; }
            public string remark { get; set; }
            public double preferentialAmount { get; set; }
            public string category { get; set; }
            public string taxCode { get; set; }
            public string rfid { get; set; }
            public double limit { get; set; }
            public double taxAmount { get; set; }
            public double taxFreeAmount { get; set; }
            public double suite { get; set; }
            public int isSuit { get; set; }
            public double taxPrice { get; set; }
            public double taxRate { get; set; }
            public double tax { get; set; }
            public double fullHundredDiscount { get; set; }
            public double fullHundredPromotion { get; set; }
            public string packageNo { get; set; }
            public double cmt { get; set; }
        }
        /// <summary>
        /// 支付项
        /// </summary>
        public class CommonTradePay
        {
            /// <summary>
            /// 支付方式
            /// </summary>
            public int payCode { get; set; }
            /// <summary>
            /// 支付金额
            /// </summary>
            public double payAmount { get; set; }
            /// <summary>
            /// 支付交易流水号
            /// </summary>
            public string transId { get; set; }
            /// <summary>
            /// 运费
            /// </summary>
            public double shippingFee;
            /// <summary>
            /// 后置税（机上免税专用）
            /// </summary>
            public double postTax { get; set; }
        }
        /// <summary>
        /// 交货运输
        /// </summary>
        public class CommonTradeShippingList
        {
            /// <summary>
            /// 物流公司编码
            /// </summary>
            public string companyCode { get; set; }
            /// <summary>
            /// 物流单号
            /// </summary>
            public string shippingCode { get; set; }
            /// <summary>
            /// 运费
            /// </summary>
            public float shippingFee { get; set; }
            /// <summary>
            /// 重量
            /// </summary>
            public float weight { get; set; }
            /// <summary>
            /// 体积
            /// </summary>
            public float volumn { get; set; }
        }
        /// <summary>
        /// 发票抬头
        /// </summary>
        public class CommonTradeInvoice
        {
            /// <summary>
            /// 发票类型
            /// </summary>
            public int invoiceType { get; set; }
            /// <summary>
            /// 税号
            /// </summary>
            public string taxNumber { get; set; }
            /// <summary>
            /// 地址
            /// </summary>
            public string address { get; set; }
            /// <summary>
            /// 电话号码
            /// </summary>
            public string phoneNumber { get; set; }
            /// <summary>
            /// 银行
            /// </summary>
            public string bank { get; set; }
            /// <summary>
            /// 银行账户
            /// </summary>
            public string bankNumber { get; set; }
            /// <summary>
            /// 发票名称
            /// </summary>
            public string name { get; set; }
            /// <summary>
            /// 手机号码
            /// </summary>
            public string mobliePhone { get; set; }
            /// <summary>
            /// 发票内容
            /// </summary>
            public string content { get; set; }
        }
        /// <summary>
        /// 优惠明细
        /// </summary>
        public class CommonTradePromotion
        {
            /// <summary>
            /// 优惠金额
            /// </summary>
            public float promotionFee { get; set; }
            /// <summary>
            /// 排序
            /// </summary>
            public int inx { get; set; }
            /// <summary>
            /// 支付方式
            /// </summary>
            public int payCode { get; set; }
            /// <summary>
            /// 优惠劵
            /// </summary>
            public string coupon { get; set; }
            /// <summary>
            /// 商品Id
            /// </summary>
            public long goodsId { get; set; }
            /// <summary>
            /// 商品编码
            /// </summary>
            public long goodsCode { get; set; }
            /// <summary>
            /// 优惠Id
            /// </summary>
            public string promotionId { get; set; }
            /// <summary>
            /// 优惠名称
            /// </summary>
            public string promotionName { get; set; }
        }

        /// <summary>
        /// 优惠明细
        /// </summary>
        public class CommonItemPromotion
        {
            /// <summary>
            /// 订单票次
            /// </summary>
            public int tckt_inx { get; set; }
            /// <summary>
            /// 订单项次
            /// </summary>
            public int inx { get; set; }
            /// <summary>
            /// 优惠折扣
            /// </summary>
            public float discountRate{ get; set; }
            /// <summary>
            /// 扣款参考号
            /// </summary>
            public string refNo { get; set; }
            /// <summary>
            /// 折扣类型
            /// </summary>
            public int discountType { get; set; }
            /// <summary>
            /// 促销单编号
            /// </summary>
            public long promotionNum{ get; set; }
            /// <summary>
            /// 参与促销顺序
            /// </summary>
            public long promotionInx { get; set; }
            /// <summary>
            /// 活动编号
            /// </summary>
            public string activityNum { get; set; }
            /// <summary>
            /// 优惠金额
            /// </summary>
            public double promotionAmount { get; set; }
        }
        /// <summary>
        /// 优惠明细
        /// </summary>
        public class CommonItemPromotion1
        {
            /// <summary>
            /// 订单票次
            /// </summary>
            public int tckt_inx { get; set; }
            /// <summary>
            /// 订单项次
            /// </summary>
            public int inx { get; set; }
            /// <summary>
            /// 优惠折扣
            /// </summary>
            public float discountRate { get; set; }
            /// <summary>
            /// 扣款参考号
            /// </summary>
            public string refNo { get; set; }
            /// <summary>
            /// 折扣类型
            /// </summary>
            public int discountType { get; set; }
            /// <summary>
            /// 促销单编号
            /// </summary>
            public long promotionNum { get; set; }
            /// <summary>
            /// 参与促销顺序
            /// </summary>
            public long promotionInx { get; set; }
            /// <summary>
            /// 活动编号
            /// </summary>
            public string activityNum { get; set; }
            /// <summary>
            /// 优惠金额
            /// </summary>
            public double promotionFee { get; set; }
        }

        /// <summary>
        /// 旅客信息
        /// </summary>
        public class PassengerInfo
        {
            /// <summary>
            /// 提货方式
            /// </summary>
            public int pickupType { get; set; }
            /// <summary>
            /// 提货号
            /// </summary>
            public string pickupNo { get; set; }
            /// <summary>
            /// 排序号
            /// </summary>
            public string sortNo { get; set; }
            /// <summary>
            /// 离港类型
            /// </summary>
            public int leaveType { get; set; }
            /// <summary>
            /// 旅客姓名
            /// </summary>
            public string passengerName { get; set; }
            /// <summary>
            /// 国籍代码
            /// </summary>
            public string nationality { get; set; }
            /// <summary>
            /// 出生日期
            /// </summary>
            public string birthday { get; set; }
            /// <summary>
            /// 证件类型
            /// </summary>
            public string idType { get; set; }
            /// <summary>
            /// 证件号码
            /// </summary>
            public string idNo { get; set; }
            /// <summary>
            /// 证件签发地
            /// </summary>
            public string permitplace { get; set; }
            /// <summary>
            /// 居住地
            /// </summary>
            public string local { get; set; }
            /// <summary>
            /// 航班号
            /// </summary>
            public string flightNo { get; set; }
            /// <summary>
            /// 离境日期
            /// </summary>
            public string leaveDate { get; set; }
            /// <summary>
            /// 启运港
            /// </summary>
            public string departure { get; set; }
            /// <summary>
            /// 目的港
            /// </summary>
            public string destination { get; set; }
            /// <summary>
            /// 主管海关
            /// </summary>
            public string chargeCustoms { get; set; }
            /// <summary>
            /// 进境口岸海关
            /// </summary>
            public string portCustoms { get; set; }
            /// <summary>
            /// 启运地主管海关
            /// </summary>
            public string departureCustoms { get; set; }
            /// <summary>
            /// 订购人姓名
            /// </summary>
            public string salesName { get; set; }
            /// <summary>
            /// 收货人姓名
            /// </summary>
            public string pickupName { get; set; }
            /// <summary>
            /// 线上线下（0：线下，1：线上）
            /// </summary>
            public int isOnline { get; set; }
            /// <summary>
            /// A string, like the order-level orderTime, so the format is whatever the sender uses.
            /// Nothing here parses it.
            /// </summary>
            public string orderTime { get; set; }
            /// <summary>
            /// An int flag with no stated value range.
            /// </summary>
            public int isAircrew { get; set; }
            /// <summary>
            /// 提货地区
            /// </summary>
            public string pickupArea { get; set; }
            /// <summary>
            /// 人脸是否已确认
            /// </summary>
            public int idFaceConfirm { get; set; }
            /// <summary>
            /// 扫描记录ID
            /// </summary>
            public string idFaceConfirmid { get; set; }
            /// <summary>
            /// No doc comment; passed through as a string.
            /// </summary>
            public string mailSign { get; set; }
        }
        /// <summary>
        /// 扫描届次
        /// </summary>
        public class PassengerInfoItem
        {
            /// <summary>
            /// 物流单号
            /// </summary>
            public string packageNo { get; set; }
        }
        /// <summary>
        /// 提货V码
        /// </summary>
        public class TradeResultInfotradeNo
        {
            /// <summary>
            /// A string here. OrderStatusQueryRes carries the same concept as an int, so values
            /// with leading zeros or letters only fit this one.
            /// </summary>
            public string tradeNo { get; set; }
        }
        /// <summary>
        /// 离岛免税订单接口1：订单参数
        /// </summary>
        public class TaxOrderParam : CommonTradeParam
        {
            /// <summary>
            /// 旅客信息
            /// </summary>
            public PassengerInfo passengerInfo { get; set; }
            /// <summary>
            /// Empty, not null, once built through the TaxOrderParam constructor.
            /// </summary>
            public List<PassengerInfoItem> passengerInfoItemList { get; set; }
            /// <summary>
            /// Runs after the base constructor, so all base defaults and lists are already in
            /// place. This constructor adds passengerInfo and itemPromotionList, so a tax order
            /// never has these as null.
            /// </summary>
            public TaxOrderParam()
            {
                // Repeats the base default of "-1".
                userId = "-1";
                passengerInfo = new PassengerInfo();
                // This is the only constructor that fills itemPromotionList, which the base class
                // leaves null.
                itemPromotionList = new List<CommonItemPromotion>();
                passengerInfoItemList = new List<PassengerInfoItem>();
            }
        }

        /// <summary>
        /// 离岛免税手润车订单接口1：订单参数
        /// </summary>
        public class VehicleOrderParam : CommonTradeParam
        {

            /// <summary>
            /// Adds nothing to the base. itemPromotionList therefore stays null here, unlike in
            /// TaxOrderParam.
            /// </summary>
            public VehicleOrderParam() { }
        }
        /// <summary>
        /// 离岛免税订单接口2：上送旅客航班信息
        /// </summary>
        public class FlightInfo
        {
            /// <summary>
            /// 订单号
            /// </summary>
            public string orderNum { get; set; }
            /// <summary>
            /// 订单来源
            /// </summary>
            public string channelCode { get; set; }
            /// <summary>
            /// 证件类型
            /// </summary>
            public int idType { get; set; }
            /// <summary>
            /// 证件号
            /// </summary>
            public string idNo { get; set; }
            /// <summary>
            /// 是否上送v码
            /// </summary>
            public int isTradeNo { get; set; }
            /// <summary>
            /// 离港类型
            /// </summary>
            public string leaveType { get; set; }
            /// <summary>
            /// 航班号
            /// </summary>
            public string flightNo { get; set; }
            /// <summary>
            /// 离港日期
            /// </summary>
            public string leaveDate { get; set; }
            /// <summary>
            /// 主管海关
            /// </summary>
            public string chargeCustoms { get; set; }
            /// <summary>
            /// 进境口岸海关
            /// </summary>
            public string portCustoms { get; set; }
            /// <summary>
            /// 启运地主管海关
            /// </summary>
            public string departureCustoms { get; set; }
        }
        /// <summary>
        /// 离岛免税订单退货接口1：退货单据参数
        /// </summary>
        public class TaxOrderRefundParam
        {
            /// <summary>
            /// 渠道调拨单号
            /// </summary>
            public string orderNum { get; set; }
            /// <summary>
            /// 渠道退货单号
            /// </summary>
            public string refundOrderNum { get; set; }
            /// <summary>
            /// No doc comment; same role and type as saleNum on CommonTradeParam.
            /// </summary>
            public string saleNum { get; set; }
            /// <summary>
            /// 渠道编码
            /// </summary>
            public string channelCode { get; set; }
            /// <summary>
            /// retailType and remark have the same names and types as on CommonTradeParam.
            /// </summary>
            public string retailType { get; set; }
            public string remark { get; set; }
            /// <summary>
            /// 退货金额
            /// </summary>
            public double money { get; set; }
            /// <summary>
            /// status and refundstatus are two separate ints; this class does not relate them.
            /// </summary>
            public int status { get; set; }
            /// <summary>
            /// 总数量
            /// </summary>
            public int count { get; set; }
            /// <summary>
            /// See status above.
            /// </summary>
            public int refundstatus { get; set; }
            /// <summary>
            /// 渠道机器编码
            /// </summary>
            public string terminal { get; set; }
            /// <summary>
            /// 提货点；物理岛编号，公司编号，或者邮箱
            /// </summary>
            public string pickUpStation { get; set; }
            /// <summary>
            /// 订单时间
            /// </summary>
            public string orderTime { get; set; }
            /// <summary>
            /// 交款时间
            /// </summary>
            public string paymentTime { get; set; }
            /// <summary>
            /// This class does not derive from CommonTradeParam, so it has no shippingList,
            /// invoiceList or vehicle info. Only these five lists exist.
            /// </summary>
            public List<CommonTradeGoods> goodsList { get; set; }
            public List<CommonTradePay> payList { get; set; }
            public List<CommonTradePromotion> promotionList { get; set; }
            public List<CommonItemPromotion> itemPromotionList { get; set; }
            public List<PassengerInfoItem> passengerInfoItemList { get; set; }

            /// <summary>
            /// All five lists start empty, not null.
            /// </summary>
            public TaxOrderRefundParam()
            {
                goodsList = new List<CommonTradeGoods>();
                payList = new List<CommonTradePay>();
                promotionList = new List<CommonTradePromotion>();
                itemPromotionList = new List<CommonItemPromotion>();
                passengerInfoItemList = new List<PassengerInfoItem>();
            }
        }
        /// <summary>
        /// 旅客状态回调 请求参数
        /// </summary>
        public class OrderStatusQueryReq
        {
            /// <summary>
            /// 渠道调拨单号
            /// </summary>
            public string orderNum { get; set; }
            /// <summary>
            /// 订单来源
            /// </summary>
            public string channelCode { get; set; }
            /// <summary>
            /// 逻辑的订单类型 0：线下订单、1：线上订单
            /// </summary>
            public int orderType { get; set; }
            /// <summary>
            /// An int here, while FlightInfo.isTradeNo is also an int. The leaveType and idType
            /// fields differ in type between PassengerInfo and FlightInfo, so they must be
            /// converted when copying between the two.
            /// </summary>
            public int isTradeNo { get; set; }
        }
        /// <summary>
        /// 旅客状态回调 响应参数
        /// </summary>
        public class OrderStatusQueryRes
        {
            /// <summary>
            /// 旅客状态回调 旅客V码
            /// </summary>
            public int tradeNo { get; set; }
            /// <summary>
            /// 订单状态
            /// </summary>
            public int status { get; set; }
        }
        /// <summary>
        /// 旅客 根据状态查询提货凭证 请求参数
        /// </summary>
        public class OrderPassenderStatusQueryReq
        {
            /// <summary>
            /// 渠道调拨单号 数组
            /// </summary>
            public List<long> orderList { get; set; }
            /// <summary>
            /// 提货凭证状态   数组
            /// </summary>
            public List<int> status { get; set; }

            /// <summary>
            /// The three filter lists start empty, not null. An empty list and a missing list
            /// therefore look the same once serialized.
            /// </summary>
            public List<string> pickupnoList { get; set; }
            /// <summary>
            /// Creates the lists so callers can Add directly.
            /// </summary>
            public OrderPassenderStatusQueryReq()
            {
                orderList = new List<long>();
                status = new List<int>();
                pickupnoList = new List<string>();
            }
        }
        /// <summary>
        /// 旅客 根据状态查询提货凭证 响应
        /// </summary>
        public class OrderPassenderStatusQueryRes
        {

            /// <summary>
            /// 条数
            /// </summary>
            public int totalNum { get; set; }
            /// <summary>
            /// 信息
            /// </summary>
            public List<OrderPassenderStatusQueryResItem> list { get; set; }
        }
        /// <summary>
        /// 旅客 根据状态查询提货凭证 响应 （信息）
        /// </summary>
        public class OrderPassenderStatusQueryResItem
        {
            /// <summary>
            /// 渠道调拨单号
            /// </summary>
            public long orderNum { get; set; }
            /// <summary>
            /// 提货单号
            /// </summary>
            public string pickupno { get; set; }
            /// <summary>
            /// 物流单号
            /// </summary>
            public string packageNo{ get; set; }
            /// <summary>
            /// 状态
            /// </summary>
            public string status{ get; set; }
            /// <summary>
            /// 状态名称
            /// </summary>
            public string statusName { get; set; }
        }
        /// <summary>
        /// 数码云 获取京东商品库存
        /// </summary>
        public class P_GetJDSPKC
        {
            /// <summary>
            /// List starts empty, not null.
            /// </summary>
            public P_GetJDSPKC()
            {
                List = new List<GetJDSPKC_ITEM>();
            }
            /// <summary>
            /// 商品库存对象
            /// </summary>
            public List<GetJDSPKC_ITEM> List;
        }
        /// <summary>
        /// 数码云 获取京东商品库存 商品库存对象
        /// </summary>
        public class GetJDSPKC_ITEM
        {
            /// <summary>
            /// 商品
            /// </summary>
            public string SPCODE;
            /// <summary>
            /// 部门编码
            /// </summary>
            public string BMDM;
            /// <summary>
            /// 商品等级
            /// </summary>
            public int SPJX;
            /// <summary>
            /// 仓库
            /// </summary>
            public string CKDD;

        }

        /// <summary>
        /// Base response with string Code and Msg. Callers compare Code as text, not as a number.
        /// </summary>
        public class R_JDBaseRes
        {
            /// <summary>
            /// A string, so "0" and "00" are different values.
            /// </summary>
            public string Code;
            public string Msg;
        }
        /// <summary>
        /// Data is null if the response has no Data element.
        /// </summary>
        public class R_GetJDSPKC : R_JDBaseRes
        {
            /// <summary>
            /// Data holds a list of pages, each with its own page number, size and total. It is not
            /// one flat list of goods.
            /// </summary>
            public List<R_GetJDSPKC_ITEM> Data;
        }

        /// <summary>
        /// pageNo, pageSize and totalCount belong to this page entry. The goods are in its own
        /// List.
        /// </summary>
        public class R_GetJDSPKC_ITEM
        {
            public int pageNo;
            public int pageSize;
            public int totalCount;
            /// <summary>
            /// Null if absent in the response.
            /// </summary>
            public List<R_GetJDSPKC_GOOD_ITEM> List;
        }

        /// <summary>
        /// SPCODE, BMDM, SPJX and CKDD match the request item GetJDSPKC_ITEM, so a result row can
        /// be matched to its request by these fields.
        /// </summary>
        public class R_GetJDSPKC_GOOD_ITEM
        {
            public string SPCODE;
            /// <summary>
            /// decimal, unlike the double prices used elsewhere in this file, so converting to
            /// double may lose the exact cents.
            /// </summary>
            public decimal LSDJ;
            public int SP_ID;
            public int FDBH;
            public int DEPTID;
            public string BMDM;
            public int SPJX;
            /// <summary>
            /// XSBMKC and PSZXKC are separate int stock counts and are not summed here.
            /// </summary>
            public int XSBMKC;
            public int PSZXKC;
            public string CKDD;
        }
        /// <summary>
        /// Request holding only ORDERNO.
        /// </summary>
        public class P_GetJDSALEDDSQTK
        {
            /// <summary>
            /// A string; no format is enforced here.
            /// </summary>
            public string ORDERNO;
        }
        /// <summary>
        /// list is a public field with no constructor, so it is null until assigned.
        /// </summary>
        public class P_SaveGKXX
        {
            /// <summary>
            /// Null until assigned.
            /// </summary>
            public List<P_SaveGKXXitem> list;
        }
        /// <summary>
        /// 数码云 京东提货录入 物流信息
        /// </summary>
        public class P_SaveGKXXitem
        {
            /// <summary>
            /// 联系人
            /// </summary>
            public string LXR;
            /// <summary>
            /// 收货地址
            /// </summary>
            public string SHDZ;
            /// <summary>
            /// 固定电话
            /// </summary>
            public string GDDH;
            /// <summary>
            /// 手机电话
            /// </summary>
            public string SJDH;
            /// <summary>
            /// 省市区 3级ID以,为分隔
            /// </summary>
            public string SHQY;
            /// <summary>
            /// 会员卡号
            /// </summary>
            public string HYKNO;
            /// <summary>
            /// 销售订单编号
            /// </summary>
            public string FDBH;
        }

        /// <summary>
        /// Every field is a string, including quantities and prices, so the caller formats numbers
        /// and the receiver must parse them.
        /// </summary>
        public class ListSPItem
        {
            /// <summary>
            /// 商品物理ID
            /// </summary>
            public string SP_ID { get; set; }
            /// <summary>
            /// 配送中心
            /// </summary>
            public string PSZX { get; set; }
            /// <summary>
            /// 部门ID
            /// </summary>
            public string DEPTID { get; set; }
            /// <summary>
            /// 商品等级
            /// </summary>
            public string SPJX { get; set; }
            /// <summary>
            /// 实出数量
            /// </summary>
            public string SHSL { get; set; }
            /// <summary>
            /// 零售单价
            /// </summary>
            public string LSDJ { get; set; }
            /// <summary>
            /// 销售单价
            /// </summary>
            public string XSDJ { get; set; }
            /// <summary>
            /// 销售金额
            /// </summary>
            public string XSJE { get; set; }
            /// <summary>
            /// 折扣金额
            /// </summary>
            public string ZKJE { get; set; }
            /// <summary>
            /// 单价折扣
            /// </summary>
            public string DJZK { get; set; }
            /// <summary>
            /// 是否展平
            /// </summary>
            public string BJ_ZP { get; set; }
            /// <summary>
            /// 是否组套
            /// </summary>
            public string BJ_ZT { get; set; }
            /// <summary>
            /// 销售票次
            /// </summary>
            public string VELLAVAN_TCKT_INX { get; set; }
            /// <summary>
            /// 销售票项
            /// </summary>
            public string VELLAVAN_INX { get; set; }
        }
        /// <summary>
        /// Every field is a string. ListSP has no constructor and stays null until assigned.
        /// </summary>
        public class P_SaveXSDD
        {
            /// <summary>
            /// 交易流水单号
            /// </summary>
            public string JLBH { get; set; }
            /// <summary>
            /// 非冻结号
            /// </summary>
            public string FDBH { get; set; }
            /// <summary>
            /// 联系人
            /// </summary>
            public string LXR { get; set; }
            /// <summary>
            /// 收货地址
            /// </summary>
            public string SHDZ { get; set; }
            /// <summary>
            /// 收货日期
            /// </summary>
            public string SHRQ { get; set; }
            /// <summary>
            /// 固定电话
            /// </summary>
            public string GDDH { get; set; }
            /// <summary>
            /// 手机电话
            /// </summary>
            public string SJDH { get; set; }
            /// <summary>
            /// 支付方式
            /// </summary>
            public string ZFFS { get; set; }
            /// <summary>
            /// 省市区
            /// </summary>
            public string SHQY { get; set; }
            /// <summary>
            /// 送货方式
            /// </summary>
            public string SHFS { get; set; }
            /// <summary>
            /// 运达方式
            /// </summary>
            public string YDFS { get; set; }
            /// <summary>
            /// 定金金额
            /// </summary>
            public string DJJE { get; set; }
            /// <summary>
            /// 出货方式
            /// </summary>
            public string CHFS { get; set; }
            /// <summary>
            /// 登记人
            /// </summary>
            public string DJR { get; set; }
            /// <summary>
            /// 登记人姓名
            /// </summary>
            public string DJRMC { get; set; }
            /// <summary>
            /// 执行人
            /// </summary>
            public string ZXR { get; set; }
            /// <summary>
            /// 执行人姓名
            /// </summary>
            public string ZXRMC { get; set; }
            /// <summary>
            /// 执行日期
            /// </summary>
            public string ZXRQ { get; set; }
            /// <summary>
            /// 状态
            /// </summary>
            public string STATUS { get; set; }
            /// <summary>
            /// 部门ID
            /// </summary>
            public string DEPTID { get; set; }
            /// <summary>
            /// 登记时间
            /// </summary>
            public string DJSJ { get; set; }
            /// <summary>
            /// 销售票次
            /// </summary>
            public string SKTNO { get; set; }
            /// <summary>
            /// 登记票次
            /// </summary>
            public string SKTJLBH { get; set; }
            /// <summary>
            /// 互动ID
            /// </summary>
            public string GKID { get; set; }
            /// <summary>
            /// 单据定金销售票次
            /// </summary>
            public string SKTNO_DJ { get; set; }
            /// <summary>
            /// 单据定金登记销售票次
            /// </summary>
            public string SKTJLBH_DJ { get; set; }
            /// <summary>
            /// 由于代码
            /// </summary>
            public string YYYDM { get; set; }
            /// <summary>
            /// 是否从冻结单转入
            /// </summary>
            public string BJ_FROM { get; set; }
            /// <summary>
            /// 定金转出标记 新增保留订单定金银箱不清零 0：转出
            /// </summary>
            public string BJ_DJZZ { get; set; }
            /// <summary>
            /// 邮费
            /// </summary>
            public string SHFY { get; set; }
            /// <summary>
            /// 备注
            /// </summary>
            public string BZ { get; set; }
            /// <summary>
            /// ListSP
            /// </summary>
            public List<ListSPItem> ListSP { get; set; }
        }
        /// <summary>
        /// Every field is a string. TCKT_INX and INX identify the line and must match the entries
        /// in DISCLIST and ITEMPAY that refer to it.
        /// </summary>
        public class ORDERITEMItem
        {
            /// <summary>
            /// 销售订单编号
            /// </summary>
            public string ORDERNO { get; set; }
            /// <summary>
            /// 当前销售票次
            /// </summary>
            public string SKTNO { get; set; }
            /// <summary>
            /// 档口销售流水号
            /// </summary>
            public string JLBH { get; set; }
            /// <summary>
            /// 销售票次
            /// </summary>
            public string TCKT_INX { get; set; }
            /// <summary>
            /// 销售票项
            /// </summary>
            public string INX { get; set; }
            /// <summary>
            /// 营业员
            /// </summary>
            public string YYY { get; set; }
            /// <summary>
            /// 商店代码
            /// </summary>
            public string DEPTID { get; set; }
            /// <summary>
            /// 部门编码
            /// </summary>
            public string DEPTCODE { get; set; }
            /// <summary>
            /// 商品物理ID
            /// </summary>
            public string SP_ID { get; set; }
            /// <summary>
            /// 条码
            /// </summary>
            public string BARCODE { get; set; }
            /// <summary>
            /// 商品内码（后七码）
            /// </summary>
            public string CODE { get; set; }
            /// <summary>
            /// 零售单价
            /// </summary>
            public string LSDJ { get; set; }
            /// <summary>
            /// 销售数量
            /// </summary>
            public string XSSL { get; set; }
            /// <summary>
            /// 销售金额
            /// </summary>
            public string XSJE { get; set; }
            /// <summary>
            /// 折扣金额
            /// </summary>
            public string ZKJE { get; set; }
            /// <summary>
            /// 优惠金额
            /// </summary>
            public string YHJE { get; set; }
            /// <summary>
            /// 会员促销排序
            /// </summary>
            public string CRMINX { get; set; }
            /// <summary>
            /// 抱柜员
            /// </summary>
            public string MBYH { get; set; }
            /// <summary>
            /// 积分
            /// </summary>
            public string JF { get; set; }
            /// <summary>
            /// 唯一GUID
            /// </summary>
            public string GUID { get; set; }
            /// <summary>
            /// 录入工号
            /// </summary>
            public string INPUTCODE { get; set; }
            /// <summary>
            /// 成交时间
            /// </summary>
            public string STAMP { get; set; }
            /// <summary>
            /// 销售票次 搭配消费项次
            /// </summary>
            public string TCKT_INX_OLD { get; set; }
            /// <summary>
            /// 销售项次 搭配消费项次
            /// </summary>
            public string INX_OLD { get; set; }
            /// <summary>
            /// 备注
            /// </summary>
            public string BZ { get; set; }
            /// <summary>
            /// 赠品标记
            /// </summary>
            public string CXSPBJ { get; set; }
            /// <summary>
            /// 导购工号
            /// </summary>
            public string BGH { get; set; }
            /// <summary>
            /// 销售订单号（记录）
            /// </summary>
            public string XSDD_JLBH { get; set; }
            /// <summary>
            /// 商品等级
            /// </summary>
            public string SPJX { get; set; }
            /// <summary>
            /// 固定销售0：单品 1：套销 2：决件套
            /// </summary>
            public string YDBJ { get; set; }
            /// <summary>
            /// 原始订单号
            /// </summary>
            public string ORDERNO_ORIGINAL { get; set; }
            /// <summary>
            /// 接待人工号
            /// </summary>
            public string TJRCODE { get; set; }
        }
        /// <summary>
        /// Every field is a string. SKJE_BB and HL are alongside SKJE; this class does not derive
        /// one from the others.
        /// </summary>
        public class PAYLISTItem
        {
            /// <summary>
            /// 销售订单编号
            /// </summary>
            public string ORDERNO { get; set; }
            /// <summary>
            /// 当前销售票次
            /// </summary>
            public string SKTNO { get; set; }
            /// <summary>
            /// 档口销售流水号
            /// </summary>
            public string JLBH { get; set; }
            /// <summary>
            /// 收款方式
            /// </summary>
            public string SKFS { get; set; }
            /// <summary>
            /// 收款金额
            /// </summary>
            public string SKJE { get; set; }
            /// <summary>
            /// 银行金额
            /// </summary>
            public string YYJE { get; set; }
            /// <summary>
            /// 交易流水单号
            /// </summary>
            public string PAYGUID { get; set; }
            /// <summary>
            /// 收款金额（外币） 外币金额，新增字段
            /// </summary>
            public string SKJE_BB { get; set; }
            /// <summary>
            /// 支付汇率 新增汇率
            /// </summary>
            public string HL { get; set; }
            /// <summary>
            /// 收款税费
            /// </summary>
            public string TAXAMOUNT { get; set; }
        }
        /// <summary>
        /// Every field is a string. TCKT_INX and INX point to an ORDERITEM line.
        /// </summary>
        public class DISCLISTItem
        {
            /// <summary>
            /// 销售订单编号
            /// </summary>
            public string ORDERNO { get; set; }
            /// <summary>
            /// 销售票次
            /// </summary>
            public string TCKT_INX { get; set; }
            /// <summary>
            /// 销售项次
            /// </summary>
            public string INX { get; set; }
            /// <summary>
            /// 折扣金额
            /// </summary>
            public string ZKJE { get; set; }
            /// <summary>
            /// 折扣类型
            /// </summary>
            public string ZKLX { get; set; }
            /// <summary>
            /// 折扣率
            /// </summary>
            public string ZKL { get; set; }
            /// <summary>
            /// 折扣参考号
            /// </summary>
            public string REFNO { get; set; }
            /// <summary>
            /// 唯一GUID
            /// </summary>
            public string GUID { get; set; }
            /// <summary>
            /// 优惠单据编号
            /// </summary>
            public string CXDBH { get; set; }
            /// <summary>
            /// 优惠单据项ID
            /// </summary>
            public string CXDINX { get; set; }
            /// <summary>
            /// 活动定义单编号
            /// </summary>
            public string CXHDDBH { get; set; }
            /// <summary>
            /// 折扣后台报表
            /// </summary>
            public string ZKFTBL { get; set; }
            /// <summary>
            /// 船舶供应优惠方式
            /// </summary>
            public string SSFTFS { get; set; }
            /// <summary>
            /// 交款单优惠标记
            /// </summary>
            public string JKD { get; set; }
            /// <summary>
            /// 交款单优惠标记
            /// </summary>
            public string CXJJ_HS { get; set; }
            /// <summary>
            /// 优惠参与数量
            /// </summary>
            public string ZKSL { get; set; }
            /// <summary>
            /// 优惠单明细关联ID
            /// </summary>
            public string CXDINDEXID { get; set; }
            /// <summary>
            /// 发券ID
            /// </summary>
            public string CXFAID { get; set; }
            /// <summary>
            /// 发券需求ID
            /// </summary>
            public string CXFAXH { get; set; }
        }
        /// <summary>
        /// Per-line payment split. TCKT_INX and INX tie it to an ORDERITEM line, and SKFS to a
        /// PAYLIST method.
        /// </summary>
        public class ITEMPAYItem
        {
            /// <summary>
            /// 销售订单编号
            /// </summary>
            public string ORDERNO { get; set; }
            /// <summary>
            /// 销售票次
            /// </summary>
            public string SKTNO { get; set; }
            /// <summary>
            /// 档口销售流水号
            /// </summary>
            public string JLBH { get; set; }
            /// <summary>
            /// 收款方式
            /// </summary>
            public string SKFS { get; set; }
            /// <summary>
            /// 销售票次
            /// </summary>
            public string TCKT_INX { get; set; }
            /// <summary>
            /// 销售项次
            /// </summary>
            public string INX { get; set; }
            /// <summary>
            /// 收款金额
            /// </summary>
            public string SKJE { get; set; }
            /// <summary>
            /// 商品物理ID
            /// </summary>
            public string SP_ID { get; set; }
            /// <summary>
            /// 唯一GUID
            /// </summary>
            public string GUID { get; set; }
            /// <summary>
            /// 商店代码
            /// </summary>
            public string DEPTID { get; set; }
        }
        /// <summary>
        /// Every field is a string; one entry per ticket (TCKT_INX).
        /// </summary>
        public class PERSONLISTItem
        {
            /// <summary>
            /// 销售订单编号
            /// </summary>
            public string ORDERNO { get; set; }
            /// <summary>
            /// 当前销售票次
            /// </summary>
            public string SKTNO { get; set; }
            /// <summary>
            /// 档口销售流水号
            /// </summary>
            public string JLBH { get; set; }
            /// <summary>
            /// 销售票次
            /// </summary>
            public string TCKT_INX { get; set; }
            /// <summary>
            /// 营业员
            /// </summary>
            public string YYY { get; set; }
            /// <summary>
            /// 商店代码
            /// </summary>
            public string DEPTID { get; set; }
        }
        /// <summary>
        /// Every field is a string; the same shape as PAYLISTItem plus DJDH.
        /// </summary>
        public class DJDLISTItem
        {
            /// <summary>
            /// 订单号
            /// </summary>
            public string ORDERNO { get; set; }
            /// <summary>
            /// 当前销售票次
            /// </summary>
            public string SKTNO { get; set; }
            /// <summary>
            /// 档口销售流水号
            /// </summary>
            public string JLBH { get; set; }
            /// <summary>
            /// 缴款项收款方式
            /// </summary>
            public string SKFS { get; set; }
            /// <summary>
            /// 缴款项收款金额
            /// </summary>
            public string SKJE { get; set; }
            /// <summary>
            /// 缴款项银行金额
            /// </summary>
            public string YYJE { get; set; }
            /// <summary>
            /// 交易流水单号
            /// </summary>
            public string PAYGUID { get; set; }
            /// <summary>
            /// 冻结单号
            /// </summary>
            public string DJDH { get; set; }
        }
        /// <summary>
        /// Pairs the current ORDERNO and FDBH with the original ones.
        /// </summary>
        public class RECEIVELISTItem
        {
            /// <summary>
            /// 销售订单编号
            /// </summary>
            public string ORDERNO { get; set; }
            /// <summary>
            /// 非冻结号
            /// </summary>
            public string FDBH { get; set; }
            /// <summary>
            /// 订单号
            /// </summary>
            public string ORDERNO_ORIGINAL { get; set; }
            /// <summary>
            /// 非冻结号
            /// </summary>
            public string FDBH_ORIGINAL { get; set; }
        }
        /// <summary>
        /// Every field is a string. SHQY1 to SHQY3 hold the three area levels separately, while
        /// P_SaveGKXXitem.SHQY packs them into one comma-separated string.
        /// </summary>
        public class DELIVERYLISTItem
        {
            /// <summary>
            /// 销售订单编号
            /// </summary>
            public string ORDERNO { get; set; }
            /// <summary>
            /// 非冻结号
            /// </summary>
            public string FDBH { get; set; }
            /// <summary>
            /// 订单号
            /// </summary>
            public string ORDERNO_ORIGINAL { get; set; }
            /// <summary>
            /// 非冻结号
            /// </summary>
            public string FDBH_ORIGINAL { get; set; }
            /// <summary>
            /// 收货日期
            /// </summary>
            public string SHRQ { get; set; }
            /// <summary>
            /// 仓库编码
            /// </summary>
            public string CKBM { get; set; }
            /// <summary>
            /// 送货方式
            /// </summary>
            public string SHFS { get; set; }
            /// <summary>
            /// 送货类型
            /// </summary>
            public string SHLX { get; set; }
            /// <summary>
            /// 送货区域1
            /// </summary>
            public string SHQY1 { get; set; }
            /// <summary>
            /// 送货区域2
            /// </summary>
            public string SHQY2 { get; set; }
            /// <summary>
            /// 送货区域3
            /// </summary>
            public string SHQY3 { get; set; }
            /// <summary>
            /// 送货运费
            /// </summary>
            public string SHFY { get; set; }
            /// <summary>
            /// 送货人电话
            /// </summary>
            public string PHONE { get; set; }
            /// <summary>
            /// 送货人联系人
            /// </summary>
            public string NAME { get; set; }
            /// <summary>
            /// 送货人地址
            /// </summary>
            public string ADDRESS { get; set; }
            /// <summary>
            /// 安装区域ID
            /// </summary>
            public string AZQYID { get; set; }
            /// <summary>
            /// 送货区域ID
            /// </summary>
            public string SHQYID { get; set; }
            /// <summary>
            /// 备注
            /// </summary>
            public string BZ { get; set; }
            /// <summary>
            /// 安装方式
            /// </summary>
            public string AZFS { get; set; }
            /// <summary>
            /// 送货时段
            /// </summary>
            public string SHSD { get; set; }
            /// <summary>
            /// 楼层号
            /// </summary>
            public string FLOOR { get; set; }
            /// <summary>
            /// 搬运
            /// </summary>
            public string HASELEVATOR { get; set; }
        }
        /// <summary>
        /// 数码云-保存销售订单
        /// </summary>
        public class P_SaveORDERINFO
        {
            /// <summary>
            /// 销售订单编号
            /// </summary>
            public string ORDERNO { get; set; }
            /// <summary>
            /// 非冻结号
            /// </summary>
            public string FDBH { get; set; }
            /// <summary>
            /// 订单来源
            /// </summary>
            public string DDLY { get; set; }
            /// <summary>
            /// 交易类型
            /// </summary>
            public string JYLX { get; set; }
            /// <summary>
            /// 销售票次
            /// </summary>
            public string SKTNO { get; set; }
            /// <summary>
            /// 销售流水明细
            /// </summary>
            public string JLBH { get; set; }
            /// <summary>
            /// 开始日期
            /// </summary>
            public string KSSJ { get; set; }
            /// <summary>
            /// 结束日期
            /// </summary>
            public string JSSJ { get; set; }
            /// <summary>
            /// 取消日期
            /// </summary>
            public string QXSJ { get; set; }
            /// <summary>
            /// 积分
            /// </summary>
            public string JYJF { get; set; }
            /// <summary>
            /// 消费记录ID
            /// </summary>
            public string XFJLID { get; set; }
            /// <summary>
            /// 收款员
            /// </summary>
            public string SKY { get; set; }
            /// <summary>
            /// 销售金额
            /// </summary>
            public string XSJE { get; set; }
            /// <summary>
            /// 电商订单标记
            /// </summary>
            public string BJ_OFFLINE { get; set; }
            /// <summary>
            /// 退还人
            /// </summary>
            public string THFHR { get; set; }
            /// <summary>
            /// 互动会员ID
            /// </summary>
            public string SMG_HYID { get; set; }
            /// <summary>
            /// 原始订单号
            /// </summary>
            public string OLDORDERNO { get; set; }
            /// <summary>
            /// 手机号
            /// </summary>
            public string PHONE { get; set; }
            /// <summary>
            /// 定金到店模式到店时间字段-定金转服务单日期
            /// </summary>
            public string DJDSYRQ { get; set; }
            /// <summary>
            /// 状态
            /// </summary>
            public string STATUS { get; set; }
            /// <summary>
            /// 支付交易流水号
            /// </summary>
            public string TRANSID { get; set; }
            /// <summary>
            /// 支付交易金额
            /// </summary>
            public string TRANSMONEY { get; set; }
            /// <summary>
            /// 找零金额
            /// </summary>
            public string ZLJE { get; set; }
            /// <summary>
            /// 交帐日期
            /// </summary>
            public string JZRQ { get; set; }
            /// <summary>
            /// 订单概念
            /// </summary>
            public string DDGN { get; set; }
            /// <summary>
            /// 退货原因
            /// </summary>
            public string THYY { get; set; }
            /// <summary>
            /// 关联卡卡号
            /// </summary>
            public string GLKKH { get; set; }
            /// <summary>
            /// 关联订单销售票次
            /// </summary>
            public string SKTNO_OLD { get; set; }
            /// <summary>
            /// 关联订单销售流水记录
            /// </summary>
            public string JLBH_OLD { get; set; }
            /// <summary>
            /// 子档口ID
            /// </summary>
            public string ZTDID { get; set; }
            /// <summary>
            /// 配送方式 0：配送到公司，1：配送到个人，2：配送到物理岛
            /// </summary>
            public string DELIVERYTYPE { get; set; }
            /// <summary>
            /// 配送状态 0等待邮寄 免税店发货、机上自提 1等待自提 物理岛等待提货 2已提货 自提方式，物理岛应返回已提货状态 3物理岛甲板自提 4运输中 5已完成 6已取消
            /// </summary>
            public string DELIVERYSTATUS { get; set; }
            /// <summary>
            /// 运费
            /// </summary>
            public string DDYF { get; set; }
            /// <summary>
            /// 订单备注
            /// </summary>
            public string BZ { get; set; }
            /// <summary>
            /// 条码
            /// </summary>
            public string TM { get; set; }
            /// <summary>
            /// 定金单转成销售单时，同步完整付款状态
            /// </summary>
            public string DJDSTATUS { get; set; }
            /// <summary>
            /// 标记是否免税 0 不免税 1 免税
            /// </summary>
            public string BJ_FREETAX { get; set; }
            /// <summary>
            /// 记录单据付款完成的时间（含已付完定金）在PLATFORM_DATA中加了一个payEndTime字段来表达这个概念
            /// </summary>
            public string TJSJ { get; set; }
            /// <summary>
            /// 单据是否需要售后处理：0：正常交易，接口调用完成，1：售后异常交易，需要人工售后 售后处理状态 2：售后已处理
            /// </summary>
            public string DISPOSEACCOUNT { get; set; }
            /// <summary>
            /// 冻结单号（订单转服务单用）(原始单据号、冻结单号)逗号分隔
            /// </summary>
            public string DJDCLORDERNO { get; set; }
            /// <summary>
            /// 到账日期
            /// </summary>
            public string DZRQ { get; set; }
            /// <summary>
            /// 到原卡卡号
            /// </summary>
            public string DYKKH { get; set; }
            /// <summary>
            /// 到原卡促销单编号
            /// </summary>
            public string DYKCXDBH { get; set; }
            /// <summary>
            /// All eight lists are empty, not null, on a new instance, so an unused section
            /// serializes as an empty array.
            /// </summary>
            public List<ORDERITEMItem> ORDERITEM { get; set; }
            public List<PAYLISTItem> PAYLIST { get; set; }
            public List<DISCLISTItem> DISCLIST { get; set; }
            public List<ITEMPAYItem> ITEMPAY { get; set; }
            public List<PERSONLISTItem> PERSONLIST { get; set; }
            public List<DJDLISTItem> DJDLIST { get; set; }
            public List<RECEIVELISTItem> RECEIVELIST { get; set; }
            public List<DELIVERYLISTItem> DELIVERYLIST { get; set; }

            /// <summary>
            /// Creates every child list so callers can Add without null checks.
            /// </summary>
            public P_SaveORDERINFO()
            {
                ORDERITEM = new List<PlatformOrderData.ORDERITEMItem>();
                PAYLIST = new List<PlatformOrderData.PAYLISTItem>();
                DISCLIST = new List<PlatformOrderData.DISCLISTItem>();
                ITEMPAY = new List<PlatformOrderData.ITEMPAYItem>();
                PERSONLIST = new List<PlatformOrderData.PERSONLISTItem>();
                DJDLIST = new List<PlatformOrderData.DJDLISTItem>();
                RECEIVELIST = new List<PlatformOrderData.RECEIVELISTItem>();
                DELIVERYLIST = new List<PlatformOrderData.DELIVERYLISTItem>();

            }
        }
        /// <summary>
        /// XSDDBH is a public field and is null if the response omits it.
        /// </summary>
        public class R_SaveORDERINFO
        {
            /// <summary>
            /// 销售订单编号
            /// </summary>
            public List<string> XSDDBH;
        }

        /// <summary>
        /// Numeric here (double and int), unlike the string-typed PAYLISTItem. Values must be
        /// converted when mapping between the two.
        /// </summary>
        public class SkfsItemItem
        {
            /// <summary>
            /// 结算金额 模拟支付传支付金额，实际支付传结算金额，现金按照实际支付方式处理
            /// </summary>
            public double SKJE { get; set; }
            /// <summary>
            /// 收款方式 货币 22402 新版机型 22452
            /// </summary>
            public int SKFS { get; set; }
            /// <summary>
            /// 支付金额
            /// </summary>
            public double YYJE { get; set; }
            /// <summary>
            /// 配置所有支付方式是否都支持找零 00：不支持，01：支持
            /// </summary>
            public int ZLJE { get; set; }
        }
        /// <summary>
        /// Every id here is an int, while DISCLISTItem holds the same names as strings. Ids above
        /// int.MaxValue (2147483647) cannot be carried.
        /// </summary>
        public class ZkItemItem
        {
            /// <summary>
            /// 项次
            /// </summary>
            public int INX { get; set; }
            /// <summary>
            /// 订单项次
            /// </summary>
            public int TCKT_INX { get; set; }
            /// <summary>
            /// 折扣参考号 如果是盲盒外层专柜扣减则为折扣参考号 如果是车券核销则为参考号
            /// </summary>
            public int REFNO { get; set; }
            /// <summary>
            /// 促销单编号
            /// </summary>
            public int CXDBH { get; set; }
            /// <summary>
            /// 促销单明细编号
            /// </summary>
            public int CXDINX { get; set; }
            /// <summary>
            /// 促销活动定义单编号
            /// </summary>
            public int CXHDDBH { get; set; }
            /// <summary>
            /// 后台报表按照交款单进行分摊的金额，防止取消还原计算误差保留此字段
            /// </summary>
            public double ZKFTBL { get; set; }
            /// <summary>
            /// 记录该笔优惠使用了那种优惠券类型
            /// </summary>
            public int SSFTFS { get; set; }
            /// <summary>
            /// 未暂用
            /// </summary>
            public double JKD { get; set; }
            /// <summary>
            /// 折扣类型 10000
            /// </summary>
            public int ZKLX { get; set; }
            /// <summary>
            /// 折让金额
            /// </summary>
            public double ZKJE { get; set; }
            /// <summary>
            /// 折扣率
            /// </summary>
            public double ZKL { get; set; }
            /// <summary>
            /// 折旧金额
            /// </summary>
            public double CXJJ_HS { get; set; }
            /// <summary>
            /// 折扣参与的数量 如果是有盲盒则为：盲盒赠与的数量
            /// </summary>
            public double ZKSL { get; set; }
            /// <summary>
            /// 唯一流水号,多盲盒使用
            /// </summary>
            public int CXDINDEXID { get; set; }
            /// <summary>
            /// 券信息ID
            /// </summary>
            public int CXFAID { get; set; }
            /// <summary>
            /// 券需求ID
            /// </summary>
            public int CXFAXH { get; set; }
        }
        /// <summary>
        /// SP_ID and BGH are ints here but strings on ORDERITEMItem.
        /// </summary>
        public class Cx_OrderItemListItem
        {
            /// <summary>
            /// 商店代码
            /// </summary>
            public string DEPTID { get; set; }
            /// <summary>
            /// 商品物理ID
            /// </summary>
            public int SP_ID { get; set; }
            /// <summary>
            /// 条码
            /// </summary>
            public string BARCODE { get; set; }
            /// <summary>
            /// 项次
            /// </summary>
            public int INX { get; set; }
            /// <summary>
            /// 单据票次
            /// </summary>
            public int TCKT_INX { get; set; }
            /// <summary>
            /// 会员促销排序
            /// </summary>
            public int CRMINX { get; set; }
            /// <summary>
            /// 导购工号
            /// </summary>
            public int BGH { get; set; }
            /// <summary>
            /// 订单号
            /// </summary>
            public string ORDERNO { get; set; }
            /// <summary>
            /// 零售价格
            /// </summary>
            public double LSDJ { get; set; }
            /// <summary>
            /// 销售金额
            /// </summary>
            public double XSJE { get; set; }
            /// <summary>
            /// 销售数量
            /// </summary>
            public double XSSL { get; set; }
            /// <summary>
            /// 优惠金额
            /// </summary>
            public double YHJE { get; set; }
            /// <summary>
            /// 折扣金额
            /// </summary>
            public double ZKJE { get; set; }
            /// <summary>
            /// 搭配消费的票次
            /// </summary>
            public int TCKT_INX_OLD { get; set; }
            /// <summary>
            /// 搭配消费的项次
            /// </summary>
            public int INX_OLD { get; set; }
            /// <summary>
            /// 新小条码
            /// </summary>
            public string XJBARCODE { get; set; }
            /// <summary>
            /// 会员优惠 需要是0
            /// </summary>
            public double MBYH { get; set; }
            /// <summary>
            /// 绑柜员折扣金额
            /// </summary>
            public int MBZKJE { get; set; }
            /// <summary>
            /// 交割方式
            /// </summary>
            public int JGF { get; set; }
            /// <summary>
            /// 积分
            /// </summary>
            public double JF { get; set; }
            /// <summary>
            /// 收款方式
            /// </summary>
            public List<SkfsItemItem> SkfsItem { get; set; }
            /// <summary>
            /// 折扣
            /// </summary>
            public  List<ZkItemItem> ZkItem { get; set; }

            /// <summary>
            /// SkfsItem and ZkItem start empty, not null.
            /// </summary>
            public Cx_OrderItemListItem()
            {
                SkfsItem = new List<SkfsItemItem>();
                ZkItem = new List<ZkItemItem>();
            }
        }
        /// <summary>
        /// SKFS is an int; SKJE and YYJE are doubles.
        /// </summary>
        public class XsjlmItemItem
        {
            /// <summary>
            /// 支付类型
            /// </summary>
            public int SKFS { get; set; }
            /// <summary>
            /// 支付金额
            /// </summary>
            public double SKJE { get; set; }
            /// <summary>
            /// No doc comment; paired with SKJE as in the other payment types.
            /// </summary>
            public double YYJE { get; set; } 
        }
        /// <summary>
        /// All three fields are ints.
        /// </summary>
        public class XsjltItemItem
        {
            /// <summary>
            /// 销售票次
            /// </summary>
            public int TCKT_INX { get; set; }
            /// <summary>
            /// 营业员
            /// </summary>
            public int YYY { get; set; }
            /// <summary>
            /// 部门ID
            /// </summary>
            public int DEPTID { get; set; }
        }
        /// <summary>
        /// 创新创意 京东无人店保存销售订单 订单
        /// </summary>
        public class CX_OrderModel
        {
            /// <summary>
            /// 订单号
            /// </summary>
            public string ORDERNO { get; set; }
            /// <summary>
            /// 非冻结号
            /// </summary>
            public int FDBH { get; set; }
            /// <summary>
            /// 销售票次
            /// </summary>
            public string SKTNO { get; set; }
            /// <summary>
            /// 销售流水明细
            /// </summary>
            public int JLBH { get; set; }
            /// <summary>
            /// 关联订单销售票次
            /// </summary>
            public string SKTNO_OLD { get; set; }
            /// <summary>
            /// 关联订单销售流水记录
            /// </summary>
            public int JLBH_OLD { get; set; }
            /// <summary>
            /// 收款员
            /// </summary>
            public int SKY { get; set; }
            /// <summary>
            /// 退还人
            /// </summary>
            public int THFHR { get; set; }
            /// <summary>
            /// 互动VIP类型
            /// </summary>
            public string VIPTYPE { get; set; }
            /// <summary>
            /// 互动ERPID
            /// </summary>
            public string ERPID { get; set; }
            /// <summary>
            /// 订单来源
            /// </summary>
            public int DDLY { get; set; }
            /// <summary>
            /// 交易类型
            /// </summary>
            public int JYLX { get; set; }
            /// <summary>
            /// 单据状态
            /// </summary>
            public int STATUS { get; set; }
            /// <summary>
            /// 积分
            /// </summary>
            public double JYJF { get; set; }
            /// <summary>
            /// 原始单据号
            /// </summary>
            public string OLDORDERNO { get; set; }
            /// <summary>
            /// 线上线下（0：线下，1：线上）
            /// </summary>
            public int ISONLINE { get; set; }
            /// <summary>
            /// 交易发生的时间
            /// </summary>
            public string JYSJ { get; set; }
            /// <summary>
            /// 交账日期
            /// </summary>
            public string JZRQ { get; set; }
            /// <summary>
            /// 到账日期
            /// </summary>
            public string DZRQ { get; set; }
            /// <summary>
            /// 销售金额
            /// </summary>
            public double XSJE { get; set; }
            /// <summary>
            /// 备注
            /// </summary>
            public string BZ { get; set; }
            /// <summary>
            /// 会员ID
            /// </summary>
            public int VIPID { get; set; }
            /// <summary>
            /// 到原卡卡号
            /// </summary>
            public string DYKKH { get; set; }
            /// <summary>
            /// 手机号
            /// </summary>
            public string PHONE { get; set; }
            /// <summary>
            /// 订单概念;0正常单，1被换单，2换单，3换额单 4额度单（应该单买单的商品无法购买时收取额度商品的金）
            /// </summary>
            public int DDGN { get; set; }
            /// <summary>
            /// 是否免税标记
            /// </summary>
            public int BJ_FREETAX { get; set; }
            /// <summary>
            /// 消费记录ID
            /// </summary>
            public int XFJLID { get; set; }
            /// <summary>
            /// 关联卡卡号
            /// </summary>
            public string GLKKH { get; set; }
            /// <summary>
            /// 找零金额
            /// </summary>
            public double ZLJE { get; set; }
            /// <summary>
            /// 订单子项
            /// </summary>
            public  List<Cx_OrderItemListItem> Cx_OrderItemList { get; set; }
            /// <summary>
            /// 销售记录明
            /// </summary>
            public List<XsjlmItemItem> XsjlmItem { get; set; }
            /// <summary>
            /// 销售记录提
            /// </summary>
            public List<XsjltItemItem> XsjltItem { get; set; }

            /// <summary>
            /// All three child lists start empty, not null.
            /// </summary>
            public CX_OrderModel()
            {
                Cx_OrderItemList = new List<PlatformOrderData.Cx_OrderItemListItem>();
                XsjlmItem = new List<PlatformOrderData.XsjlmItemItem>();
                XsjltItem = new List<PlatformOrderData.XsjltItemItem>();
            }
        }

        /// <summary>
        /// 创新创意 京东无人店保存销售订单 请求参数
        /// </summary>
        public class P_SaveCX_ORDER
        {
            /// <summary>
            /// 订单
            /// </summary>
            public CX_OrderModel Cx_OrderModel { get; set; }
        }

        /// <summary>
        /// 创新创意 京东无人店保存销售订单 响应参数
        /// </summary>
        public class R_SaveCX_ORDER
        {
            /// <summary>
            /// 订单号
            /// </summary>
            public string orderno;
        }

    }
}
