using System;
using System.Collections.Generic;
using CommonService.CrmData;
using CommonService.PubData;
using PlatformService.Data;
using OrderService.Data;
using System.ServiceModel;
using ThirdPartyInterface;
using static CommonService.PubData.CYInterfaceData;
using CrmService.Data;

namespace OrderService.Data
{
    public class OrderCommReqAndRes
    {
        #region 公共对象
        /// <summary>
        /// Common keys inherited by most request and response types in this file. A transaction is
        /// addressed by store, cash desk (sktno) and record number (jlbh), or by orderNo. Renaming
        /// a field here renames it in every derived shape and in the serialized payload.
        /// </summary>
        public  class BaseOrderInfo
        {
            public string storeCode;  //交易店铺编码
            public string ddly;  //订单来源
            public string ddlx;   //订单类型
            /// <summary>
            /// This is an int here, but P_OpenOrder carries its own orderFunction as a letter code
            /// string. The two types do not share this base, so their values are not
            /// interchangeable.
            /// </summary>
            public int orderFunction; //订单业务类型
            public string sktno;  //收款台号
            public string jlbh;  //交易记录编号
            public string orderNo;  //SMG订单编号
        }
        #endregion

        #region 开单创建单据
        /// <summary>
        /// 开单创建单据请求参数
        /// </summary>
        public class P_CreatOrderInfo : BaseOrderInfo
        {
            public string operatorCode;  //开单员编码
            public string tableNo;  //桌号
            public string oldOrderNo;  //原订单号
            public string oldVellavanNo;//原收款台
            /// <summary>
            /// An int record number, while P_CreatOrderInfo.oldjlbh's counterpart in R_Order,
            /// oldJlbh, is a string. Convert when copying between them.
            /// </summary>
            public int oldjlbh;//原交易记录编号
            public string returnReason;//退货理由
            public int mealsCount;//用餐人数
            public int shopid;//小票属于哪个门店
            public string xshth;//销售合同号
            public string parentOrderno;//父订单号
            public string bulkOrderSign;//批量开单标记
        }

        /// <summary>
        /// 开单创建单据响应参数
        /// </summary>
        public class R_CreatOrderInfo
        {
            public string orderNo;  //SMG返回的商家订单编号
            public int orderFunction; //订单业务类型
        }
        #endregion

        #region 开单接收原始单据
        /// <summary>
        /// 开单接收原始单据请求参数
        /// </summary>
        public class P_ReceiveOrder : BaseOrderInfo
        {
            public string isNewOrder; //是否需要新开订单
            public List<OriginalOrderList> originalOrderLists; //原始单据集合
        }

        public class OriginalOrderList
        {
            public string storeCode;//门店编码
            public string originalOrderNo;//原始单据编号
            public int inx;//序号
        }

        /// <summary>
        /// 开单接收原始单据响应参数
        /// </summary>
        public class R_ReceiveOrder
        {
        }
        #endregion

        #region 添加明细
        /// <summary>
        /// 添加明细请求参数
        /// </summary>
        public class P_AddGoodsInfo : BaseOrderInfo
        {
            /// <summary>
            /// Either barcode or goodsId identifies the item. Quantity and price arrive as strings,
            /// so the receiver must parse them.
            /// </summary>
            public string barcode;  //条码
            public int goodsId;  //goodsId
            public string personCode;  //营业员编码
            public int personId;  //营业员ID
            public string count;  //数量
            public string tableNo;  //台位
            public string goodsPrice;  //商品价格
            public string goodsGuid;  //商品GUID
            public int permit_zg;  //是否可以折扣 1允许折扣 0不允许折扣
            public string stamp; // 04 鲜活商品/05生鲜商品，商品开单日期
            public int use_freeTax;  //是否使用免税额度 
            public int ticktInx; //小票明细序号
            public int giftGoods; //是否赠品
            /// <summary>
            /// Defaults to -1, which R_OrderGoods.machineType documents as "do not check stock". A
            /// caller that never sets this field gets no stock check.
            /// </summary>
            public int machineType = -1; //冷链机器类型
            public string xsdd_jlbh; //销售订单交易记录编号
            public string ckdd; //仓库代码
            public int ydbj; //预订标记
            public string ysdbh; //创建订单时有输入优惠券码需要传该参数购物车确认时返回
            public string tasteId; //口味Id
            public string desc; //商品描述
            public string shopid; //小票属于哪个门店
            /// <summary>
            /// Defaults to false, so an unset flag means a normal add rather than an add-on to an
            /// existing order.
            /// </summary>
            public bool addDBsign = false; // 代表是否加单
            /// <summary>
            /// Defaults to false, which selects the rounded discount calculation. Only an explicit
            /// true switches to the front-desk price.
            /// </summary>
            public bool frontPrice = false;// 商品前台价格标记,true需要按前台价格算, false四舍五入 折扣算
        }
        #endregion

        #region 交易中查询会员信息
        /// <summary>
        /// 查询会员信息请求参数
        /// </summary>
        public class P_GetMemberInfo : BaseOrderInfo
        {
            public string cardNo;  //卡号
            public string condType;  //卡类型
            public bool isNew;  //是否为新交易标记
            public string isCreate; // 创建订单时不自动开单标记
            public string memberName;
            public string isOffline;//1=后台验会员码标记，0走新逻辑
            public string zkType; // 会员码类型 1 验会员码 0 验卡
            //创建核验,查询会员使用
            public string ysdbh;
        }

        /// <summary>
        /// 查询会员信息响应参数
        /// </summary>
        public class R_MemberInfo
        {
            public string memberCardNo;  //卡号
            public int memberCardId;  //会员ID
            public string memberName;  //会员名称
            public string memberPhone;  //手机号
            public int memberCardTypeId;  //卡类型
            public string memberCardTypeName;  //卡类型名称
            public string memberCardValidCent;  //卡内积分价值
            public string memberCent;  //会员积分
            public string cent_bh;//会员可用积分 不含预售的积分
            public string cent_gwzx;//会员可用积分 含预售的积分
            public List<CommonService.CrmData.VipCard_Points> vipCardPointList;  //分点可用积分
            public List<R_OrderGoods> goodsList; //商品信息
            /// <summary>
            /// Both lists are created here so that a freshly built response serializes empty arrays
            /// rather than nulls. Callers can also append without a null check.
            /// </summary>
            public R_MemberInfo()
            {
                goodsList = new List<R_OrderGoods>();
                vipCardPointList = new List<VipCard_Points>();
            }
        }
        #endregion

        #region 商品结算
        /// <summary>
        /// 商品结算请求参数
        /// </summary>
        public class P_OrderPrepare : BaseOrderInfo
        {
            public string phone;  //手机号
            public string djdAmount;  //代金券金额
            public string transferDate;
            public string ysdbh;
            public string ckdd;//指明仓库的预售单
            public List<Goods> goodsList;  //商品信息
            /// <summary>
            /// 0 by default, so promotion goods may not be adjusted on the ticket unless the caller
            /// opts in with 1.
            /// </summary>
            public int promotionGoodsSelectSign = 0;  //促销商品是否允许小票调整标记 0不允许调整 1允许调整
            public List<R_PromationGoods> exchangeGoodsInfoList; //换购商品信息
            public List<R_PromationGoods> giftGoodsList; //赠送商品信息
            public List<DELIVERYITEM> deliveryList;  //配送服务
            public bool receiveSign; //接单标记
            public int receiveSkyid; //接单skyid
            public string tjrCode;  //推荐人
            public string xshth;  //销售合同号
        }
        /// <summary>
        /// 开单创建结算响应参数
        /// </summary>
        public class R_OpenOrder : R_OrderPrepare
        {
            //以下属性创建订单时赋值，后续商品结算时需带入
            public int vipId;  //会员ID
            public string vipCode;  //会员编码
            public List<Coupon> couponList;  //优惠券ID
            public List<CouponPayLimit> payLimitList;  //优惠券支付限制
            public List<CodeCoupon> coupons;  //编码优惠券集合
            public List<CodeCouponPayLimit> codeCouponPaylimit; //编码优惠券支付限制
            /// <summary>
            /// Only the coupon-related lists are created here. Everything else relies on the base
            /// constructor.
            /// </summary>
            public R_OpenOrder()
            {
                coupons = new List<CodeCoupon>();
                codeCouponPaylimit = new List<CodeCouponPayLimit>();
                couponList = new List<Coupon>();
                payLimitList = new List<CouponPayLimit>();
            }
        }
        /// <summary>
        /// 商品结算响应参数
        /// </summary>
        public class R_OrderPrepare : BaseOrderInfo
        {
            public string serverBillId;  //BS内部流水ID
            public string totalCount;  //总数量
            public string totalTaxAmount;  //总含税价
            public string totalAmount;  //交易总金额:已乘数量 ;不减去各种优惠
            public string totalDiscount;  //交易总折扣
            /// <summary>
            /// The "0" default means a response with no rounding adjustment still carries a
            /// parseable amount instead of null.
            /// </summary>
            public string decMoney = "0";  //应收中抹零的金额
            public string decPreferentialMoney = "0";  //应收中抹零的优惠部分的金额
            public List<R_OrderGoods> goodsList;  //商品信息
            public List<PreSaleDateItem> ysDateList; //可用预售日期
            public List<R_PromationGoods> exchangeGoodsBillInfoList; //换购商品信息
            public List<R_PromationGoods> giftGoodsBillList; //赠送商品信息
            public List<ShopEmployeeInfo> salerInfoList;   //员工信息
            public List<DELIVERYITEM> deliveryList; //配送服务
            /// <summary>
            /// deliveryList is not created here and stays null until assigned. Code that appends to
            /// it must allocate it first.
            /// </summary>
            public R_OrderPrepare()
            {
                goodsList = new List<R_OrderGoods>();
                ysDateList = new List<PreSaleDateItem>();
                exchangeGoodsBillInfoList = new List<R_PromationGoods>();
                giftGoodsBillList = new List<R_PromationGoods>();
                salerInfoList = new List<ShopEmployeeInfo>();
            }
        }
        public class PreSaleDateItem
        {
            public string jlbh;
            public string jzrq;
        }
        public class CXYSDInfo
        {
            public long YSDBH;//储值预售单编号
            public long BJ_KDJ;//是否可用抵金券
            public string description;//备注
        }
        #endregion

        #region 支付
        /// <summary>
        /// 支付请求参数
        /// </summary>
        public class P_OrderAddPay : BaseOrderInfo
        {
            public bool clearPay;  //禁用之前支付
            public List<PayItem> payList;  //支付信息
            /// <summary>
            /// payList starts empty, so clearPay=true with no items is a valid request that only
            /// disables earlier payments.
            /// </summary>
            public P_OrderAddPay()
            {
                payList = new List<OrderCommReqAndRes.PayItem>();
            }
        }

        public class PayItem
        {
            public string payCode;  //支付方式编码
            public string payType; //支付类型
            public string payAmount;  //支付金额
            public string payguid;  //支付GUID
            public string overflowAmount; //找零金额
            /// <summary>
            /// Both rates default to 1, so an item with no currency information is converted at
            /// par. For example, payAmount "100" stays 100.
            /// </summary>
            public double rate = 1;  //汇率
            public double hl = 1;  //SMG 使用的汇率
            public int changeType; //找零标记 0人民币找零；1原币找零
            public string changeAmount; //找零金额
            public string payAmount_original; //专柜原币
            /// <summary>
            /// Not created by default; this is null for payments that use no vouchers.
            /// </summary>
            public List<DJDInfo> djdInfoList; //代金券信息
            public string payAmount_tax_share;  //支付含税金额
        }

        public class DJDInfo
        {
            public string djdh;  //代金券号
            public string payAmount;  //代金券使用金额
        }

        /// <summary>
        /// 支付响应参数
        /// </summary>
        public class R_OrderAddPay
        {
            /// <summary>
            /// All amounts start as "0" so a pay response with nothing settled still serializes
            /// numeric strings.
            /// </summary>
            public string totalAmount = "0";  //订单金额
            public string totalDiscount = "0";  //交易总金额:已乘数量 ;不减去各种优惠
            public string amountPayable = "0";  //应付金额
            public string decMoney = "0";  //应收中抹零的金额
            public string decPreferentialMoney = "0";  //应收中抹零的优惠部分的金额
            public string changeAmount = "0"; //找零金额
            public List<R_OrderGoods> goodsList;  //商品信息
            /// <summary>
            /// Only goodsList is allocated. The amount strings are already set by their
            /// initializers.
            /// </summary>
            public R_OrderAddPay()
            {
                goodsList = new List<R_OrderGoods>();
            }
        }
        #endregion

        #region 提交订单/确认收款
        /// <summary>
        /// 提交订单请求参数
        /// </summary>
        public class P_CommitOrder : BaseOrderInfo
        {
            public string memberIdToReturnVoucher;
            public string memberIdToGrantVoucher;
            public List<YHData> yhkCard;  //拉卡拉卡卡券，手工输入卡券用
            public List<CashCard_Save> czkCard;  //储值卡卡券
            public List<CardCoupon> yhqCard; //优惠券卡券
            public List<CouponCode> bmqCard; //编码券卡券
            public PlatformOtherData.UploadPDFReq checkSignPDFInfo; // 签名的收银条PDF信息
            public string needDzfp;
            //以下属性通过支付或者提交订单返回的对象赋值，提交订单时需带入
            public List<PayItem> payList;  //支付方式
        }

        /// <summary>
        /// 提交订单响应参数
        /// </summary>
        public class R_CommitOrder : R_Order
        {
        }
        #endregion

        #region 查询单笔小票/查询交易记录
        /// <summary>
        /// 查找单据请求参数
        /// </summary>
        public class P_QueryOrder : BaseOrderInfo
        {
            /// <summary>
            /// Pages are zero-based, so the third page of results is pageNo 2.
            /// </summary>
            public int            pageNo; //页面 开始 : 0 
            public int            pageSize; //Page Size
            public string         beginTime; //查询单据 开始 时间 ( 查询条件 )
            public string         endTime; //查询单据 结束 时间 ( 查询条件 )
            //成交 : 1 ; 挂单4:; 取消 : 6 SMG 订单状态：（10 + 20 + 40 =挂单，50 已付款，55 提货部分，58 提货完成，60 交易成功，65 交易不成功，70部分退货，80 全部退货）
            public string         status;  //查询状态:( 1 4 6 ,7 9 共五种状态 ) SMG 支持单独查9 数据查询
            public string         smgHyid;  //门店订单专属 , SMG 查询订单 : 按 会员编码 smgHyid . 不传 查SMG 订单
            /// <summary>
            /// When true, the sub-ticket and goods detail can be omitted to reduce the payload.
            /// </summary>
            public bool           notQueryDetail;   //不查询明细 节约带宽
            //Bs 增强信息
            public bool           queryHistoryData;  //查询ods 或History 数据
            public string         queryType;
            public string         queryKeyword;

            public int shopType; //门店类型 
            public string tableNo; //桌号
            public int shopid; //创建单据的门店SKYID
            public string mobileNumber;//手机号
            public string operatorCode;  //开单员编码
            public string curVellavanNo;  //收款台号 根据门店是餐厅使用其他规则查询
        }

        /// <summary>
        /// 查找单据响应参数
        /// </summary>
        public class R_QueryOrder
        {
            /// <summary>
            /// The total is a string, while the echoed pageNo and pageSize are ints.
            /// </summary>
            public string orderCount;  //订单总数量
            public int pageNo;  //页面 开始 : 0 
            public int pageSize;  //Page Size
            public List<R_Order> orderList;  //订单集合
            /// <summary>
            /// orderList starts empty, so a query that matches nothing still returns an empty
            /// array.
            /// </summary>
            public R_QueryOrder()
            {
                orderList = new List<R_Order>();
            }
        }

        /// <summary>
        /// 单据对象
        /// </summary>
        public class R_Order: BaseOrderInfo
        {
            public string oldOrderNo;  //退单原始订单编号
            public string oldSktno;  //退单原始收款台
            public string oldJlbh;  //退单原始交易记录编号
            public bool needBuyCent; //添加商品可购买积分 
            public bool needVipToOfferCoupon; //添加商品可以获得代金券
            /// <summary>
            /// Defaults to false, meaning later steps must run member validation again unless the
            /// add-goods step recorded that it was done.
            /// </summary>
            public bool checkCrm = false;  //添加商品时是否已经进行过会员校验，如果 不是则后续操作需要重新进行会员校验 
            public string invoiceAmount;  //需要开票的金额
            public string totalCount;  //交易总数量
            public string totalAmount;  //交易总金额:已乘数量 ;不减去各种优惠
            public string totalTaxAmount;  //交易总含税价
            public string totalDiscount;  //交易总金额:已减去指定价格商品及特价商品
            public string changeAmount;  //交易总找零金额
            public string serverBillId;  //后台单据标识ID
            public string orderTime;  //交易时间
            public string orderBeginTime; // 开单时间,ddly钉钉小程序订单，取stime默认订单建议时间
            public string cent;  //订单总积分(整单积分)
            public string totalCent;// 前台需显示的积分（订单总积分+商品总积分）
            public string status; //订单状态
            public string djdStatus;  //优惠券状态
            public string parkContent;
            public string payListInfoStr;  //SMG 支付方式字串
            /// <summary>
            /// Starts at "0". The constructor assigns it again, so the value is "0" whether set
            /// through the initializer or the constructor.
            /// </summary>
            public string giftGoodsCount = "0";  //SMG 订单赠品数量
            public bool returnTax;  //SMG 足额退税标志
            public int tableId;  //桌号ID
            public int mealsCount;//用餐人数
            public bool pickUpStatus; //订单整体提货完成状态
            public List<R_SubTicket> subTickets;  //子单据对象集合
            public List<R_OrderPayInfo> payList; //支付方式交易汇总列表
            public List<TicketPayItem> djdPayInfoList;  //代金券使用情况  每个小票使用的代金券
            public R_MemberInfo memberInfo; //会员信息
            public R_PersonInfo casherInfo; //收银员信息
            public List<OfferCoupon> offerCouponList; //订单购物送券信息
            public List<SaleMoneyLeftWhenPromCalc> waitOfferCouponList; //拟赠送优惠券列表信息
            public List<Lottos> lottoList; //购买后赠送的摇奖码
            public OrderIdentityInfo passengerInfo; //旅客信息
            public List<DELIVERYITEM> deliveryList; //配送服务
            /// <summary>
            /// Starts as an empty string rather than null.
            /// </summary>
            public string qrcode_fp = ""; //二维码发票信息
            /// <summary>
            /// Every list and nested object is allocated here. memberInfo's own constructor in turn
            /// creates its goods and point lists, so the whole default graph is traversable without
            /// null checks.
            /// </summary>
            public R_Order()
            {
                giftGoodsCount = "0";
                subTickets = new List<R_SubTicket>();
                payList = new List<R_OrderPayInfo>();
                djdPayInfoList = new List<TicketPayItem>();
                casherInfo = new R_PersonInfo();
                memberInfo = new R_MemberInfo();
                offerCouponList = new List<OfferCoupon>();
                lottoList = new List<Lottos>();
                waitOfferCouponList = new List<SaleMoneyLeftWhenPromCalc>();
                deliveryList = new List<DELIVERYITEM>();
            }
        }

        /// <summary>
        /// 交易子单据对象
        /// </summary>
        public class R_SubTicket
        {
            public string deptCode;  //专柜编码
            public int deptId;  //专柜ID
            public string deptName;  //专柜名称
            public string tcktInx;  //订单序号
            public string packageNo;  //SMG 包裹号
            public YYYInfo personInfo; //营业员
            public List<R_OrderGoods> goodsList;  //商品清单信息
            /// <summary>
            /// Only goodsList is created. personInfo stays null until assigned.
            /// </summary>
            public R_SubTicket()
            {
                goodsList = new List<R_OrderGoods>();
            }
        }
        /// <summary>
        /// 收款台历史订单信息
        /// </summary>
        public class R_OrderInfo : BaseOrderInfo
        {
            public R_PersonInfo operatorInfo;  //开单员信息
            public List<R_SubTicket> subTickets;  //交易商品清单
            public List<R_OrderPayInfo> payList;  //支付明细
            /// <summary>
            /// operatorInfo is not allocated and stays null until assigned.
            /// </summary>
            public R_OrderInfo()
            {
                subTickets = new List<R_SubTicket>();
                payList = new List<R_OrderPayInfo>();
            }
        }
        /// <summary>
        /// 交易商品清单对象
        /// </summary>
        public class R_OrderGoods
        {
            public List<PreSaleDateItem> ysDateList;  //可用预售日期
            public List<CXYSDInfo> cxysdList;//可用储值预售单
            public List<GoodsDiscountBill> discountBillList;  //交易参与的折扣活动        
            public List<Flavor> flavorList; //商品口味列表
            public string inputCode;  //销售时录入商品条码或编码
            public string barcode;  //条码
            public string code;  //商家代码
            public string id;
            public string goodsGuid; //商品GUID
            public string name;  //商品名称
            public string unit;  //单位
            public string price;  //后台价  非折扣价
            public string sbName;  //品牌
            public string minPrice;  //最低售价
            public string saleCount;  //数量
            public string hasedRefundCount; //已退数量
            public string saleMoney;  //销售金额===实收金额（比如橙优惠的金额）
            public string discount;  //折扣
            public string frontDiscount;  //前台折扣信息
            public string preferentialMoney;// 优先权金额数
            public string deptId;
            public string deptCode;
            public string deptName;
            public string shopId; // 该商品是属于哪个门店的
            public string classType;  //类目
            public string typeName; //类目名称
            public string classTypeNew;   //新类目
            public string goodsType;  //商品类型
            public string bulkType;  //散件分类
            public bool packaged;  //是否进包装袋标记
            public int ticktInx;  //单品记录的小票单号(相当于SMG 旧系统 ticketid)
            public int ticktGoodsInx;  //单品小票明细序号（满赠使用）
            public int inx; //订单内序号
            public string imageUrl;  //图片URL
            public string stamp; // 04 鲜活商品/05生鲜商品，商品开单日期
            public bool canDecimal;  //是否可以进行小数购买
            public string promoteGoodsSign;   //参加促销活动编号
            public string taxAmount; //含税价
            public string freeTaxAmount; //免税价
            public string wsjg;//未税价格
            public string taxRate; //税率
            public int taxed; //0 免税 1 不免税
            public string ms_xlmc; //销量码名称
            public string canSaleCount;  //SMG 计算商品还可购置数量，前后台不一致
            public string packageNo; //SMG 商品所属销售包编码(目前没有使用，若对接商品必须区分该编码)
            public string specifications; //商品规格
            public string articleNumber; //商品货号
            public string productColor; //颜色
            public string suitCount; //尺码
            public int goldGoods_DJ; //贵金属商品标记 0普通商品，1普通礼盒，2贵金属商品
            public string currencyRate; //汇率
            public string price_WB; //外币单价
            public string processingFee; //工费成本
            public string processingFee_WB; //工费成本（首饰业使用）
            public int machineType; //商品是否要判断库存 -1 不判断 2温度检测防盗器
            public int ctrlNegSell; //是否控制负毛利商品 0不控制 1控制
            public string tasteId; //口味Id
            public string tasteName; //口味名称
            public string desc;  //商品描述
            public string barcode_XJ;  //电子价签条码
            public int ydbj;//预订标记
            public string tjrCode;  //推荐人编码
            public string originalOrderNo;  //原始单据，提货完成和冲正使用，特卖场提货完成使用
            public string  status; //商品状态
            /// <summary>
            /// Only discountBillList and ysDateList are created. cxysdList and flavorList stay null
            /// until assigned.
            /// </summary>
            public R_OrderGoods()
            {
                discountBillList = new List<GoodsDiscountBill>();
                ysDateList = new List<PreSaleDateItem>();
            }
        }
        /// <summary>
        /// 交易优惠商品信息
        /// </summary>
        public class R_PromationGoods : R_OrderGoods
        {
            public string CompensationAmount;  //补偿金 用于换购商品退货时返回商品原有优惠
            public string cxdbh;  //促销单编号 (单品促销共用字段)
            public string cxfaid;  //促销方案编号 (单品促销共用字段)
            public string cxfaxh;  //促销明细编号(单品促销共用字段)
            public string maxSaleCount;  //促销活动控制数量
            /// <summary>
            /// Holds the same limit as maxSaleCount, kept as a separate string field.
            /// </summary>
            public string maxSaleCountdb; //促销活动控制数量(Double)
            public string zkl;  //折扣率
            public string zkje;  //折扣额
            public string promotionPrice; //促销价格
        }
        public class R_OrderPayInfo
        {
            public int payCode;  //支付方式编码
            public string payName;  //支付方式名称
            /// <summary>
            /// Per the field notes, this is the amount after change has been subtracted.
            /// overflowAmount holds the change itself.
            /// </summary>
            public string payAmount;  //支付方式大于100的时候减去找零金额后的金额
            public string payAmount_kt;  //需要按原币开发票的支付金额 
            public string taxAmount;  //找零处理后的金额
            public string overflowAmount;  //溢额--找零金额
            /// <summary>
            /// Payment types are plain ints, and the listed codes overlap (7 appears twice). Match
            /// on payCode together with payType, not on payType alone.
            /// </summary>
            public int    payType;  //支付类型: 1 现金; 2, 销售卡 ;80,积分换现; 82,券换现;84,储值卡换现; 7,POS 支付 ; 7 拉卡拉Pos
            public int    isCoded ;  // 支付项是否是编码券
            public int    yhqid; //编码券编号
            public List<OrderPayitem> payInfoList;  //拉卡拉卡券信息
        }

        public class R_PersonInfo
        {
            public int personId;  //营业员ID
            public string personCode;  //员工编码
            public string personName;  //员工名称
            public string shopId;  //员工所属门店ID
            public string shopName;  //员工所属门店名称
        }

        /// <summary>
        /// Extends the person record with department fields. Code that accepts R_PersonInfo also
        /// accepts this type.
        /// </summary>
        public class YYYInfo : R_PersonInfo
        {
            public int personDeptId;  //员工所属专柜ID
            public string personDeptCode;  //员工所属专柜编码
            public string personDeptName;  //员工所属专柜名称
        }

        public class Lottos
        {
            public string lottoTime;//送摇奖码时间
            public string lottoCode;//摇奖码编码
            public string lottoName;//摇奖码名称
            public string lottoId;//摇奖Id
        }
        #endregion

        #region 商品前台打折
        /// <summary>
        /// 订单前台打折
        /// </summary>
        public class P_OrderFrontDiscount : BaseOrderInfo
        {
            public string goodsGuid;  //商品GUID
            public string discountType;//商品自身打折类型
            /// <summary>
            /// The value must lie in the range (0, 1], passed as a string. A receiver that parses
            /// it must reject 0 and values above 1.
            /// </summary>
            public string discount;  //折扣（0<discount<=1）
            public string specialDiscountType;  //是否是特权打折（用于区分普通会员和铂金会员）
        }
        #endregion

        #region 金额整单打折
        /// <summary>
        /// 订单优惠券折扣
        /// </summary>
        public class P_OrderDiscountCouponDiscount : BaseOrderInfo
        {
            /// <summary>
            /// Cancellation can be signalled by cancelUseCoupon or by flag = -1. Senders should
            /// keep the two consistent.
            /// </summary>
            public bool cancelUseCoupon; //是否取消使用优惠券
            public string couponCode;  //优惠券号码或代金券号码
            /// <summary>
            /// 1 selects a coupon and 2 a cash voucher. Other values are not listed.
            /// </summary>
            public int flag;  //优惠方式（-1=取消优惠，1=优惠券，2=代金券）
        }
        #endregion

        #region 商品查询
        /// <summary>
        /// 商品查询
        /// </summary>
        public class P_QueryGoods
        {
            public string storeCode; //门店编码
            public string barcode; //条码或编码
            public int deptId; //专柜ID
            /// <summary>
            /// Supply either storeCode or shopId. A zero shopId means it was not supplied.
            /// </summary>
            public int shopId; //店铺ID，与STORECODE二者取其一
            public string sktno;//收款台号（用于判断新增时是否需要进行打折提示）
        }
        #endregion

        #region 退货
        /// <summary>
        /// 进入退货单
        /// </summary>
        public class P_OrderBackPrepare : BaseOrderInfo
        {
            public string operatorCode;  //开单员编码
            public string oldOrderNo;  //原订单号
            public string returnReason;  //退货理由
            public bool returnTax = false;  //足额退税标识
            public List<R_OrderGoods> goodsList; //退货商品列表
            public string glkkh;  //购物卡的卡号
            /// <summary>
            /// returnTax is set to false by both the initializer and this constructor. goodsList is
            /// allocated so return lines can be appended directly.
            /// </summary>
            public P_OrderBackPrepare()
            {
                returnTax = false;
                goodsList = new List<R_OrderGoods>();
            }
        }

        /// <summary>
        /// 进入退货单响应
        /// </summary>
        public class R_OrderBackPrepare: BaseOrderInfo
        {
            public string serverBillId;  //BS内部流水ID
            public string totalCount;  //总数量
            public string totalAmount;  //交易总金额:已乘数量 ;不减去各种优惠
            public string totalDiscount;  //交易总金额:已减去指定价格商品及特价商品
            public string decMoney;  //应收中抹零的金额
            public string decPreferentialMoney;  //应收中抹零的优惠部分的金额
            public bool isNeedBuyCent;  //退货后是否需要退回积分
            public bool isNeedVipBackVoucher;  //退货后是否需要退会员的卡 
            public bool isLottery;  //商品是否允许退货抽奖
            public string needBuyCent;  //退货后需补购的积分
            public string returnCent;  //退货后返还的会员积分
            public string buyMoney;  //退货后需增值的金额
            public string moneyToCent;  //退货后需转为积分的金额
            public string czkBalance;  //储值卡的金额
            public List<OfferBackCoupon> offerBackCouponList;  //退货 后赠送的优惠券 信息
            public List<CouponPayback> couponPaybackList;  //退货后返还的优惠券 信息
            /// <summary>
            /// Both coupon lists start empty, so a return that triggers no coupon handling
            /// serializes empty arrays.
            /// </summary>
            public R_OrderBackPrepare()
            {
                offerBackCouponList = new List<OfferBackCoupon>();
                couponPaybackList = new List<CouponPayback>();
            }
        }
        #endregion

        #region 保存订单到SMG
        /// <summary>
        /// 保存订单到SMG
        /// </summary>
        public class P_SaveOrder
        {
            public string storeId;  //门店编码
            public string cashierNo;  //收款台号
            /// <summary>
            /// A long here, while BaseOrderInfo.jlbh is a string. Convert explicitly when mapping
            /// between the two.
            /// </summary>
            public long flowNo;  //BS生成交易记录编号---作为与PC+传递的交易记录编号
            public string cashierNoOld;  //原收款台号
            public long flowNoOld;  //原交易记录编号
            public string saleTime;  //交易时间
            public DateTime jzrq; //BS 作为与钱箱对账依据
            /// <summary>
            /// An int amount, so it carries no fractional part, unlike the string amounts
            /// elsewhere.
            /// </summary>
            public int totalMoney;  //交易总金额(此金额为可用于积分的金额)
            public string totalCount;  //交易总数量
            public string personID;  //员工编号
            public int vipid;  //会员ID
            public string vipType;  //会员类型
            public int crmBillid;  //指定会员本次可用优惠券根据该参数进行传递
            public string deptId;  //专柜ID
            public int checkCrm; //添加商品时是否已经进行过会员校验，如果不是则后续操作需要重新进行会员校验 
            public List<R_PosGoodsItemInfo> goodsList;  //商品清单信息
            public List<R_PosOrderPayItemInfo> payList;  //支付信息
            public SMG_DataReqAndRes.R_DeliveryInfo deliveryInfo;  //配送服务信息
        }
        /// <summary>
        /// 保存订单到SMG响应信息
        /// </summary>
        public class R_SaveOrder
        {
            public bool needBuyCent;  //需要补购的积分
            public double cent;  //提示所需积分
            public List<OfferBackCoupon> offerBackCouponList;  //提示客户拒绝的优惠券
            public string cashierNo;  //收款台
            public long flowNo;  //交易记录编号
            public DateTime jzrq;  //结帐日期
            public int  serverBillId;  //单据SKYID
            /// <summary>
            /// Only the coupon list is allocated. The remaining fields keep the default values of
            /// their types.
            /// </summary>
            public R_SaveOrder()
            {
                offerBackCouponList = new List<OfferBackCoupon>();
            }
        }
        #endregion

        #region 定义第三方接口
        #region 房车
        #region 请求参数
        /// <summary>
        /// Envelope for the duty-free quota query. The field names are uppercase because they must
        /// match the external message layout exactly when serialized.
        /// </summary>
        public class P_Message
        {
            public P_MessageHead MessageHead;
            public P_MessageBody MessageBody;
        }

        public class P_MessageHead
        {
            public string MessageId;
            public string MessageType;
            public string SenderID;
            public string ReceiverID;
            public string SendTime;
            public string Version;
        }

        public class P_MessageBody
        {
            /// <summary>
            /// Holds a single query element whose name must match the external body element.
            /// </summary>
            public QRYQUOTAUSED QRYQUOTAUSED;
        }

        public class QRYQUOTAUSED
        {
            public string VC_VISITORSTYPE; //证件类型
            public string VC_VISITORSID;
            public string VC_LOCAL; //旅客登离境口岸
        }
        #endregion

        #region 响应参数
        public class R_Message
        {
            public R_MessageBody MessageBody;
        }

        public class R_MessageBody
        {
            public REPLY REPLY;
            public HEAD HEAD;
            public List<DETAILITEM> DETAIL;
        }

        public class REPLY
        {
            public string VC_INPUTID; //输入标识
            public string D_DEALTIME; //录入时间
            /// <summary>
            /// Status is a string code, where "1" means accepted. Any other code means rejected,
            /// and VC_MSGERR then gives the reason.
            /// </summary>
            public string VC_MSGREC; //消息受理状态:1:受理成功;2:明细错误;3:资源不存在;4:电文格式错误;5:其他错误
            public string VC_MSGERR; //消息受理错误原因:5为准备入库;6为关联规则错误;7为关联入库错误;9为关联出库错误;E为不存在对应卡或卡数量不足;J为原发卡海关与出卡海关不一致;K为原卡种与实际卡种不一致;Q为查询信息时查询结果为0;R为查询具体授权卡信息时卡不存在;S为已退卡;T为操作错误;U为未知卡号;V为已作废;X为撤消授权;Y为撤单已成功;9验证错误
        }

        public class HEAD
        {
            public string VC_ILLEGAL; //是否违规
            public string VC_LOCAL; //登机的口岸
            public string I_TIMES; //购物次数
            public string I_TAXCOUNT; //免税次数
            public string I_TAXCOUNT_YEAR; //年度免税次数
            public string N_LIMIT; //额度
        }

        public class DETAILITEM
        {
            public string VC_CATEGORY; //免税商品类型
            public string N_AMOUNT;
            public string N_WEIGHT;
        }
        #endregion
        #endregion 
        #endregion
        #region 开单查询旅客身份信息
        /// <summary>
        /// Uses auto-properties, unlike most types in this file, which use fields. The JSON
        /// serializer writes both, so the wire shape is the same.
        /// </summary>
        public class P_OrderIdentityInfo : BaseOrderInfo
        {
            /// <summary>
            /// 1（提货卡，提货码，提货单）
            /// 2 身份信息
            /// 3 机票信息
            /// 5 (提货卡 小票号 提货码)
            /// </summary>
            public int pickupType { get; set; }
            /// <summary>
            /// 提货码/提货单号/提货卡
            /// </summary>
            public string pickupNo { get; set; }//1
            /// <summary>
            /// 登机牌号
            /// </summary>
            public string sortNo { get; set; }//1
            /// <summary>
            /// 提货类型 1 离境提 2 离岛提
            /// </summary>
            public int leaveType { get; set; }//1
            /// <summary>
            /// 购买人
            /// </summary>
            public string passengerName { get; set; }//1
            /// <summary>
            /// 国籍二字码
            /// </summary>
            public string nationality { get; set; }//1
            /// <summary>
            /// Marked with * in the per-field notes, like the customs fields below. Those notes
            /// flag the values the identity check needs.
            /// </summary>
            public string birthday { get; set; }//* 旅客出生日期
            /// <summary>
            /// 证件类型：1 身份证；2  旅行证；3 港澳通行证
            /// </summary>
            public int idType { get; set; }//1
            /// <summary>
            /// 购买人证件号
            /// </summary>
            public string idNo { get; set; }//1
            /// <summary>
            /// 签发地
            /// </summary>
            public string permitplace { get; set; }//1
            /// <summary>
            /// 有价卡件提货地
            /// </summary>
            public string local { get; set; }//1
            /// <summary>
            /// 航班号
            /// </summary>
            public string flightNo { get; set; }//1
            /// <summary>
            /// 航班日期
            /// </summary>
            public string flightDate { get; set; }//1
            /// <summary>
            /// 离港时间
            /// </summary>
            public string leaveDate { get; set; }
            /// <summary>
            /// 航班始发海关
            /// </summary>
            public string chargeCustoms { get; set; }//1* 必须有
            /// <summary>
            /// 离境口岸海关
            /// </summary>
            public string portCustoms { get; set; }//1* 必须有
            /// <summary>
            /// 指定提取该票有价卡件海关
            /// </summary>
            public string departureCustoms { get; set; }//* 必须有
            /// <summary>
            /// Pairs with departureCustoms. Both are marked as required.
            /// </summary>
            public string departureCustomsId { get; set; }//* 必须有
            public string pickupName { get; set; }//1* 提货人姓名
            /// <summary>
            /// 是否四方验证 0 否 1 是
            /// </summary>
            public int isOnline { get; set; }//1* 是否是4方验证,用于区分是否需要读登机牌下载,默认是0
            /// <summary>
            /// 登机牌信息
            /// </summary>
            public string boardingPassInfo { get; set; }//1
            /// <summary>
            /// 手机号
            /// </summary>
            public string phone { get; set; }//1
            /// <summary>
            /// 身份信息类型
            /// </summary>
            public string inputIdNoType { get; set; }
            /// <summary>
            /// 登机牌解析类型
            /// </summary>
            public string inputboardingPassType { get; set; }
            /// <summary>
            /// 起飞地三字码
            /// </summary>
            public string depPort { get; set; }
            /// <summary>
            /// 目的地三字码
            /// </summary>
            public string arrPort { get; set; }

            /// <summary>
            /// 航班舱位等级
            /// </summary>
            public string flightCabin { get; set; }
            /// <summary>
            /// 敏感信息安检验证码
            /// </summary>
            public string secCode { get; set; }
            /// <summary>
            /// 主账号授权码
            /// </summary>
            public string secAuthCode { get; set; }
            /// <summary>
            /// 商出方
            /// </summary>
            public string pasSender { get; set; }
            /// <summary>
            /// 旅客国籍三字码
            /// </summary>
            public string pasNationNality { get; set; }
            /// <summary>
            /// 身份生效开始时间
            /// </summary>
            public string startDate { get; set; }
            /// <summary>
            /// 身份生效结束时间
            /// </summary>
            public string endDate { get; set; }

            /// <summary>
            /// 是否是机组人员,2020-11-21新增字段判断出境旅客
            /// </summary>
            public int isAircrew { get; set; }
            /// <summary>
            /// 提货地点,2020-11-21新增字段
            /// </summary>
            public string thdd { get; set; }
            /// <summary>
            /// 配送类型 0 现场提货  1 配送 3 境内提货,2020-10-30新增字段
            /// </summary>
            public int deliveryType { get; set; }

            /// <summary>
            /// An int with no documented values. 0 is what an unset request sends.
            /// </summary>
            public int checkTrip { get; set; }

            //提货单、配送凭证需要这个参数
            public string lpNo { get; set; }

            /// <summary>
            ///是否一起查海关免退税额度
            /// </summary>
            public bool queryMHKY { get; set; }

            /// <summary>
            /// 身份认证接口版本，1 单次 2 连续提货选择离开时间传反转换成（非离开时间）
            /// </summary>
            public string interfaceVersion { get; set; }

            /// <summary>
            /// 是否进行人脸比对（01:ID返回人脸，02:拍照返回，03:不传原人脸，04:查三方）
            /// </summary>
            public string idFaceConfirm { get; set; }
            /// <summary>
            /// 人脸id
            /// </summary>
            public string idFaceConfirmid { get; set; }
        }


        /// <summary>
        /// Derives from the request, so a response echoes back every identity and flight field it
        /// received, along with the results.
        /// </summary>
        public class R_OrderIdentityInfo : P_OrderIdentityInfo
        {
            /// <summary>
            /// 身份认证次数
            /// </summary>
            public string buyTimes { get; set; } //2
            /// <summary>
            /// 年度身份认证次数
            /// </summary>
            public string taxCountYear { get; set; }
            /// <summary>
            /// 已使用免税额度
            /// </summary>
            public string taxedMoney { get; set; }
            /// <summary>
            /// 可使用免税额度
            /// </summary>
            public string unUseTaxMoney { get; set; }
            /// <summary>
            /// 海关接口离线标记
            /// </summary>
            public int kabOffline { get; set; }

            /// <summary>
            /// The constructor allocates the limit list, the zhxinfo object and the trip list, so
            /// callers can read or append without null checks.
            /// </summary>
            public R_OrderIdentityInfo()
            {
                goodsLimitInfos = new List<R_IdentityBuyGoodsInfo>();
                zhxinfo = new R_ZHXData();
                tripInfoList = new List<R_TripsInfo>();
            }
            public List<R_IdentityBuyGoodsInfo> goodsLimitInfos { get; set; }//2
            public R_ZHXData zhxinfo { get; set; }
            public List<R_TripsInfo> tripInfoList { get; set; }
        }

        public class R_TripsInfo
        {
            /// <summary>
            /// 提货类型 1 离境提 2 离岛提
            /// </summary>
            public int leaveType { get; set; }
            /// <summary>
            /// 航班号
            /// </summary>
            public string flightNo { get; set; }
            /// <summary>
            /// 航班日期
            /// </summary>
            public string flightDate { get; set; }
            /// <summary>
            /// 离港时间
            /// </summary>
            public string leaveDate { get; set; }
            /// <summary>
            /// 起飞地三字码
            /// </summary>
            public string depPort { get; set; }
            /// <summary>
            /// 目的地三字码
            /// </summary>
            public string arrPort { get; set; }

            /// <summary>
            /// 航班舱位等级
            /// </summary>
            public string flightCabin { get; set; }
            /// <summary>
            /// 登机牌条码id
            /// </summary>
            public string lpNo { get; set; }
        }
        /// <summary>
        /// 身份认证响应商品限制信息
        /// </summary>
        public class R_IdentityBuyGoodsInfo
        {
            /// <summary>
            /// 购买限额商品类型1优惠购卷由自行提货购物卡的限购额度控制2为限制个数3限制重量
            /// </summary>
            public string goodsType;  //2
            /// <summary>
            /// 限购额度商品类型名称
            /// </summary>
            public string goodsTypeName;
            /// <summary>
            /// 已购买商品数量
            /// </summary>
            public string hasBuyCount;
            /// <summary>
            /// 已购买重量
            /// </summary>
            public string hasBuyWeight;
            /// <summary>
            /// 限制商品数量
            /// </summary>
            public string limitCount;
            /// <summary>
            /// 限制商品重量
            /// </summary>
            public string limitWeight;
        }
        #endregion
        #region 营销活动管理
        #region 变更交易机场航班信息
        /// <summary>
        /// 变更交易机场航班信息
        /// </summary>
        public class P_ChangeOrderFlightInfo : BaseOrderInfo
        {
            /// <summary>
            /// 旅客姓名
            /// </summary>
            public string passengerName { get; set; }
            /// <summary>
            /// 证件类型：1 身份证；2  旅行证；3 港澳通行证
            /// </summary>
            public int idType { get; set; }
            /// <summary>
            /// 购买人证件号
            /// </summary>
            public string idNo { get; set; }
            /// <summary>
            /// 航班号
            /// </summary>
            public string flightNo { get; set; }
            /// <summary>
            /// 航班日期
            /// </summary>
            public string flightDate { get; set; }
            /// <summary>
            /// 原始航班号
            /// </summary>
            public string oldFlightNo { get; set; }
            /// <summary>
            /// 原始航班日期
            /// </summary>
            public string oldFlightDate { get; set; }
            /// <summary>
            /// 提货门店商品海关备案代码
            /// </summary>
            public string taxShopCode { get; set; }
            /// <summary>
            /// 登离标记
            /// </summary>
            public int leaveType { get; set; }
            /// <summary>
            /// 订单
            /// </summary>
            public List<ChangeOrderInfo> orderList { get; set; }
            /// <summary>
            /// 起飞机场
            /// </summary>
            public string depPort { get; set; }
            /// <summary>
            /// 是否校验登离港标记 0校验 1不校验 不传默认为0，后续根据参数设置的动态变化，2020-12-21新增
            /// </summary>
            public bool notCheckTrip { get; set; }

        }

        /// <summary>
        /// Identifies one pickup order to move to the new flight. The store code and order number
        /// are both needed.
        /// </summary>
        public class ChangeOrderInfo
        {
            /// <summary>
            /// 提货门店编码
            /// </summary>
            public string storeCode;
            /// <summary>
            /// 提货开单号
            /// </summary>
            public string orderNo;
        }
        #endregion
        #region 国际机场商品免税额度限制校验
        /// <summary>
        /// 国际机场商品免税额度限制校验
        /// </summary>
        public class P_CheckGoodsFreeTax : BaseOrderInfo
        {
            /// <summary>
            ///证件类型
            /// </summary>
            public int idType { get; set; }
            /// <summary>
            /// 证件号
            /// </summary>
            public string idNo { get; set; }
            /// <summary>
            /// 登机口岸
            /// </summary>
            public string local { get; set; }
            /// <summary>
            /// 商品明细列表
            /// </summary>
            public List<FreeTaxGoods> goodsList { get; set; }
        }

        /// <summary>
        /// saleCount and saleMoney are strings, while id is an int.
        /// </summary>
        public class FreeTaxGoods
        {
            public string code;  //商品编码
            public int id;  //内码
            public string saleCount;  //商品数量
            public string freeTaxGoodsTypeCode;  //免税商品类型
            public string saleMoney;
        }
        #endregion
        #region 撤消积分购买
        /// <summary>
        /// 撤消积分购买
        /// </summary>
        public class P_CancelBuyCent : BaseOrderInfo
        {
            /// <summary>
            /// An int here, while the response echoes the record number as a long.
            /// </summary>
            public int originJLBH;  //原补购积分交易记录编号
            public string originSktno;  //原补购积分收款台
            public string originMoney;  //转换为积分的订单金额
        }
        /// <summary>
        /// 撤消积分购买响应
        /// </summary>
        public class R_CancelBuyCent
        {
            public string cashMoney;
            public string member_code;  //会员编号
            public long jlbh;  //原补购积分交易记录编号
        }
        #endregion
        #region 撤消消费赠送优惠券
        /// <summary>
        /// 撤消消费赠送优惠券
        /// </summary>
        public class P_CancelBuyVoucher : BaseOrderInfo
        {
            /// <summary>
            /// The value comes from the promotion returned when available coupons were fetched, and
            /// must match it.
            /// </summary>
            public int promotion_id;  //积分促销单号，SMG获取会员可用优惠券时返回
            public string total_amount; //转换为优惠券的金额
            public List<CashToVoucherItem> card_list;  //优惠券列表
        }
        public class R_CancelBuyVoucher
        {
            public long jlbh;  //原交易记录编号
        }
        #endregion

        #region 积分/余额快速交易
        /// <summary>
        /// 积分/余额快速交易
        /// </summary>
        public class P_FastTransaction : BaseOrderInfo
        {
            /// <summary>
            /// Member information is required, as marked. A request without it cannot be tied to
            /// points or balance.
            /// </summary>
            public VipCard memberInfo; //会员信息(必填)
            public string operatorCode; //操作员
            public int operatorId; //操作员
            public string inputBarcode; //商品条码
            public int goodsId; //商品id
            public string personCode; //营业员编码
            public int personId; //营业员ID
            public string count; //商品数量
            public string goodsPrice; //折扣后商品价格
            public List<PayItem_FastTransaction> payList; //支付信息
        }

        /// <summary>
        /// Extends OrderPayitem with point and balance source details. pay_couponType is only
        /// meaningful together with the source type described below.
        /// </summary>
        public class PayItem_FastTransaction : OrderPayitem
        {
            /// <summary>
            /// 99 marks a system-generated item used for converting points to money.
            /// </summary>
            public int pay_mode; //支付金额来源类型;1，积分兑换储值卡;2，积分兑换电子券;3，积分兑换福石或者 ;4，积分兑换维珍妮亚币;5，积分现金折抵;需要转化;99 SMG系统自动生成，用于积分换金额
            public int pay_cardId; //卡ID
            public int pay_couponType; //优惠券类型，
            //type=1
            //1,大厅导购擦卡余额转账到助贸币
            //2,大厅导购擦卡余额转账到积分
            //3,擦卡助贸币转账到积分
            //type=50
            //1,米兰助贸币兑换现金
            //2,充值赠送助贸币兑换现金
            //3,余额兑换现金
            //4,机场商城余额兑换现金
            //type=40:
            //1,每季度末的14点59分,小程序可擦卡消费并且系统挂账4个月自动到期失效积分
            //2,小程序单品线实时消费获得的积分,系统挂账4个月积分即失效
            public string pay_couponTypeName; //优惠券类型说明
            /// <summary>
            /// This transaction code is an int.
            /// </summary>
            public int pay_transid; //交易代号
        }

        /// <summary>
        /// 积分/余额快速交易响应
        /// </summary>
        public class R_FastTransaction : BaseOrderInfo
        {
            //Remark：积分被扣与否，在查询会员积分时一并返回
        }
        #endregion
        #endregion
        #region 充电桩下单
        /// <summary>
        /// 充电桩下单接口
        /// </summary>
        public class P_GetVehicleType
        {
            //商店id
            public string storeCode;
        }

        /// <summary>
        /// 响应参数
        /// </summary>
        public class R_GetVehicleType
        {
            public List<VehicleTypeItem> vehicleTypeList;
            /// <summary>
            /// The list starts empty, so a store with no vehicle types returns an empty array.
            /// </summary>
            public R_GetVehicleType()
            {
                vehicleTypeList = new List<VehicleTypeItem>();
            }
        }

        public class VehicleTypeItem
        {
            public string vehicleType;//车型
            public string vehicleBodyColor;//车身颜色
            public string vehicleOptions;//车辆配置
            public string code;//商品代码
            public string name;//商品名称
        }
        #endregion

        #region 汽车合同销售相关接口
        #region 合同保存
        public class P_SaveContract
        {
            /// <summary>
            /// 甲方名称
            /// </summary>
            public string aName;
            /// <summary>
            /// 乙方名称
            /// </summary>
            public string bName;
            /// <summary>
            /// 联系人
            /// </summary>
            public string lxr;
            /// <summary>
            /// 身份证
            /// </summary>
            public string sfzh;
            /// <summary>
            /// 手机号
            /// </summary>
            public string sjh;
            /// <summary>
            /// 电话号
            /// </summary>
            public string dh;
            /// <summary>
            /// 地址
            /// </summary>
            public string dz;
            /// <summary>
            /// Contract lines use VehicleGood, where count is a string and type is a numeric code
            /// held as a string.
            /// </summary>
            public List<VehicleGood> vehicleGoods;
            /// <summary>
            /// 货款总金额
            /// </summary>
            public string totalAmount;
            /// <summary>
            /// 定金/小定金到期日
            /// </summary>
            public string djxzrq;
            /// <summary>
            /// 定金/小订金金额
            /// </summary>
            public string djAmount;
            /// <summary>
            /// 交车日期
            /// </summary>
            public string jcrq;
            /// <summary>
            /// 交车地点
            /// </summary>
            public string jcdd;
            /// <summary>
            /// 备注1
            /// </summary>
            public string bz1;
            /// <summary>
            /// 备注2
            /// </summary>
            public string bz2;
            /// <summary>
            /// 备注3
            /// </summary>
            public string bz3;
            /// <summary>
            /// 合同签章图片链接
            /// </summary>
            public string contractPicture;
            /// <summary>
            /// 状态 0草稿 1保存 2签章中 3已完成 4关闭
            /// </summary>
            public string status;
        }
        #endregion
        #region 获取京东商品库存

        /// <summary>
        /// SMG向BS服务请求数据
        /// </summary>
        public class P_GetJDGoodStock : PlatformOrderData.P_GetJDSPKC
        {
            /// <summary>
            /// 仓库代码
            /// </summary>
            public string ckdd;
            /// <summary>
            /// storeCode and ckdd narrow the stock lookup inherited from P_GetJDSPKC.
            /// </summary>
            public string storeCode;
            /// <summary>
            /// A string flag rather than a bool, so the receiver must interpret its text.
            /// </summary>
            public string isQueryToday; // 是否只返回当天可售卖的批次
        }

        /// <summary>
        /// BS向SMG服务响应数据
        /// </summary>
        public class R_GetJDGoodStock
        {
            public List<R_GetJDGoodStock_item> list;
            /// <summary>
            /// list starts empty, so a lookup that finds nothing returns an empty array.
            /// </summary>
            public R_GetJDGoodStock()
            {
                list = new List<R_GetJDGoodStock_item>();
            }
        }

        public class R_GetJDGoodStock_item
        {
            public string spcode;
            public string bmdm;
            public int spjx;
            /// <summary>
            /// 预定商品量(该变量用于标识已开单但未支付的商品数量,开单时增加,交易成功时删除)
            /// </summary>
            public string openCount = "0";
            public string payedCount = "0";
            public string xsbmkc = "0";
            public string pszxkc = "0";
            /// <summary>
            /// 仓库代码
            /// </summary>
            public string ckdd;
        }
        #endregion
        #region 购物金额订单查询
        /// <summary>
        /// 购物金额订单查询接口
        /// </summary>
        public class P_GetXSHT
        {
            public string storeCode;
            public string xshth;  //销售合同号码
            public string beginTime;  //开始时间
            public string endTime;  //结束日期
            /// <summary>
            /// Pages are zero-based here as well.
            /// </summary>
            public int pageNo;//页面 开始 : 0 
            public int pageSize;//Page Size
            public bool queryHistoryData;  //查询ods 或History 数据
            public string vellavanNo; //查询条件 sktno,查询结果根据则根据sktno判断
            public string person_id;
        }

        public class R_GetXSHT
        {
            public string orderNo;  //POS未端点单UUID
            public string ddje;  //购物金额剩余可用金额
            public string zkje;  //订单折扣金额
            public string yfje;  //购物金额
            /// <summary>
            /// "1" means the shopping amount is active and "0" means it has expired.
            /// </summary>
            public string status;  //0购物金额失效中 1购物金额生效中
            public string jysj;  //购物金额失效日期
            public string xshth;  //销售合同号码
            public int flag;
            /// <summary>
            /// orderList and goodsList are not allocated and stay null unless filled.
            /// </summary>
            public List<orderItem> orderList; // 已开单的订单
            public List<R_OrderGoods> goodsList; // 订单商品
        }
        public class orderItem
        {
            public string orderNo;  //POS未端点单UUID
            public string xsje;  // 订单销售金额
            public string thsl;  // 退货数量
            public int flag;
            public string status;
        }
        #endregion
        #region 返回可订金列表
        /// <summary>
        /// This request has no fields. Any payload is accepted and the shape is empty.
        /// </summary>
        public class P_GetHTGoodList
        {
        }

        #endregion
        #endregion

        #region 连续开单、组单
        /// <summary>
        /// 请求参数
        /// </summary>
        public class P_OpenOrder
        {
            /// <summary>
            /// This type does not derive from BaseOrderInfo, so it redeclares the store, desk and
            /// source fields it needs.
            /// </summary>
            public string operatorCode;
            /// <summary>
            /// 组单收款台，获取单号用
            /// </summary>
            public string sktno;
            public string storeCode;
            /// <summary>
            /// 子单信息
            /// </summary>
            public List<subTicket> subTickets;
            /// <summary>
            /// 交易总金额:已乘数量 ;不减去各种优惠
            /// </summary>
            public string totalAmount;
            /// <summary>
            /// 打名片扫描 会员二维码返回的cardNo
            /// </summary>
            public string cardNo;
            public string condType;
            public string ddly;
            public string tjrCode;
            public List<DELIVERYITEM> deliveryList;
            #region jd相关信息
            public JDDeliveryInfo jDDeliveryInfo;
            public JDBuyerInfo jDBuyerInfo;
            #endregion

            //订单类型：A，普通订单；B合并开大单；C 组大单；D 组父单；E 生成子单；F 组单中；T 	拆分订单，拆分前的子单
            public string orderFunction;
            //父订单
            public string parentOrderno;
            /// <summary>
            /// 销售合同号
            /// </summary>
            public string xshth;
        }

        public class subTicket
        {
            public string personCode;
            public int ticktInx;
            public int deptId;
            /// <summary>
            /// Each sub-ticket groups goods under one department and one salesperson.
            /// </summary>
            public List<KdGoods> goods;
        }

        public class KdGoods
        {
            /// <summary>
            /// 商品编码
            /// </summary>
            public string code;

            /// <summary>
            /// 数量
            /// </summary>
            public double count;
            /// <summary>
            /// 价格
            /// </summary>
            public string price;
            /// <summary>
            /// 指定仓库提货，不传为全部商品仓库
            /// </summary>
            public string ckdd;
            public int machineType;
            public int ydbj;
            /// <summary>
            /// 前台折扣前价格""为原价
            /// </summary>
            public string front_discount;
            /// <summary>
            /// 商品Guid
            /// </summary>
            public string guid;
        }
        #endregion

        #region

        #region 汽车销售业务
        /// <summary>
        /// 合同保存请求参数
        /// </summary>
        public class VehicleGood
        {
            public string code;  //货号
            public string count;  //数量
            /// <summary>
            /// The type is a numeric code held as a string, from "1" to "7".
            /// </summary>
            public string type;  //商品类型:1车辆;2订车;3订金;4小订金;5车饰;6釉皮;7地胶
            public string vehicleType;  //车型
            public string vehicleBodyColor;  //车身颜色
            public string vehicleOptions;  //车辆配置
            public string vehicleNumber;  //车架号
        }

        public class R_SaveContract
        {
            public string contractId;//合同编号
        }

        public class P_GetContractList
        {
            public string status;//合同状态：0草稿 1保存 2签章中 3已完成 4关闭
            public string contractId;//合同编号
            public int pageNo;
            public int pageSize;
        }

        public class R_GetContractList
        {
            public List<contracItem> contractList;
        }

        public class contracItem
        {
            public string contractId;
            public string status;
        }

        public class P_GetContract
        {
            public string contractId;
        }

        /// <summary>
        /// Reuses the save-contract shape so a fetched contract can be edited and saved back
        /// unchanged.
        /// </summary>
        public class R_GetContract : P_SaveContract
        {
        }
        #endregion
        #endregion
        #region 出租车自助下单
        #region 请求参数
        /// <summary>
        /// SMG下单请求BS的对象
        /// </summary>
        public class ReqPosOrderInfo
        {
            /// <summary>
            /// 订单编号，调用后支付前传BS接口"获取下单前一笔交易的交易记录编号和订单号"
            /// </summary>
            public string OrderNo;
            /// <summary>
            /// 收款机号
            /// </summary>
            public string CashierNo;
            /// <summary>
            /// Amounts in this type are ints, so they carry no fractional part. CouponMoney
            /// defaults to 0 when no coupon is used.
            /// </summary>
            public int CouponMoney = 0;
            /// <summary>
            /// 交易金额
            /// </summary>
            public int SaleMoney;

            public List<Payment> PayList;

            public int CashierId;
            /// <summary>
            /// 传RT
            /// </summary>
            public string Transactiontype;
            /// <summary>
            /// 1
            /// </summary>
            public int CashierType;
            /// <summary>
            /// 专柜ID
            /// </summary>
            public int DeptId;
            /// <summary>
            /// 营业员ID
            /// </summary>
            public int ShopmanId;
            /// <summary>
            /// 机场机建费对应bsid
            /// </summary>
            public int TicketId;
            /// <summary>
            /// 本次交易商品id
            /// </summary>
            public int GoodsId;

            public DateTime BillDate;
            /// <summary>
            /// 营业员编号
            /// </summary>
            public string Code;
            /// <summary>
            /// 商品编号
            /// </summary>
            public string GoodsCode;

            /// <summary>
            /// The payment method codes here share meanings with Payment.PayId: 1 cash, 8 and 9 the
            /// card-terminal wallets.
            /// </summary>
            public int TranNum; // 支付方式编号,1现金,8拉卡拉微信,9拉卡拉支付宝
        }

        public class Payment
        {
            /// <summary>
            /// ==OrderNo
            /// </summary>
            public int ThreePayId;
            /// <summary>
            /// An int amount, like the order amounts in ReqPosOrderInfo.
            /// </summary>
            public int PayMoney;
            /// <summary>
            /// 9拉卡拉支付宝 8拉卡拉微信 5易联 1现金 
            /// </summary>
            public int PayId;
        }
        #endregion

        #endregion
		
		#region 在线票务及预售券规则
		#region 在线票务绑定会员id
		/// <summary>
		/// 在线票务绑定会员id
		/// </summary>
		public class P_OnlineTicketBindVipid : BaseOrderInfo
		{
			public string vipId;
			public string bindTime;
		}
		#endregion
		
		#region 查询预售券规则
		public class P_QueryPresaleRule : BaseOrderInfo
		{
			public string personType;
			public string personCode;
			public int personId;
			public string ysdbh;
		}
		public class R_QueryPresaleRule
		{
			public List<PreSaleDateItem> ysDateList;
			public List<CXYSDInfo> cxysdList;
			public R_QueryPresaleRule()
			{
				// Both lists are created so a query with no matching rules serializes empty
				// arrays.
				cxysdList = new List<OrderCommReqAndRes.CXYSDInfo>();
				ysDateList = new List<OrderCommReqAndRes.PreSaleDateItem>();
			}
		}
		#endregion
		#endregion
		
		#region 团购单据信息查询
		/// <summary>
		/// 团购单据信息查询
		/// </summary>
		public class P_QueryGroupBuyInfo : BaseOrderInfo
		{
			public string groupBuyOrderNo;
			public string personCode;
			public int personId;
		}
		/// <summary>
		/// Inherits R_OrderPrepare's constructor, so a group-buy result starts with the same
		/// non-null lists as a settlement response.
		/// </summary>
		public class R_QueryGroupBuyInfo : R_OrderPrepare
		{
		}
		#endregion

		#region 查询商品是否需要手续费
        public class R_CheckPoundage
        {
            public string goodsCode;
        }
		#endregion
	}
}
