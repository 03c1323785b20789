using System.Collections.Generic;

namespace OrderService.Data
{
    /// <summary>
    /// SMG_DataReqAndRes only groups nested request and response types.
    /// </summary>
    public class SMG_DataReqAndRes
    {
        public class R_B2CStoreInfo
        { 
            public string id;
            public string name;
            public string address;
            public string phone;
            public string imgurl;
            /// <summary>
            /// distance is a string. Sorting on it without parsing gives text order, so "10" comes
            /// before "9".
            /// </summary>
            public string distance;
            public string city;
            public string cityCode;
        }


        public class R_InfoRes
        {
            public List<Info> infoList;
            public string infoUrl;
        }

        public class Info
        {
            public string info;
        }


        public class R_ShopAndBMInfoRes
        {
            public string deptName;
            public string logoUrl;
            public string imageUrl;
            public string desc;
        }

        /// <summary>
        /// 加入购物车请求对象
        /// </summary>
        public class P_AddShopCartInfo : OrderCommReqAndRes.BaseOrderInfo
        {
            /// <summary>
            /// 门店ID
            /// </summary>
            public string storeId;
            /// <summary>
            /// 购买数量
            /// </summary>
            public string count;
            /// <summary>
            /// 实收金额 
            /// </summary>
            public string saleAmount;
            /// <summary>
            /// 零售价
            /// </summary>
            public string price;
            /// <summary>
            /// 条码
            /// </summary>
            public string barcode;

            /// <summary>
            /// guid
            /// </summary>
            public string goodsGuid;
            /// <summary>
            /// 部门编码
            /// </summary>
            public string deptCode;
            /// <summary>
            /// 部门ID
            /// </summary>
            public string deptId;
        }
        
        /// <summary>
        /// This carries only storeId beyond the base request fields.
        /// </summary>
        public class P_ShopCartGoodsListInfo : OrderCommReqAndRes.BaseOrderInfo
        {
            /// <summary>
            /// 门店ID
            /// </summary>
            public string storeId;

        }
        /// <summary>
        /// 购物车列表返回对象
        /// </summary>
        public class R_ShopCartGoodsListInfo
        {
            /// <summary>
            /// 门店ID
            /// </summary>
            public string storeId;
            /// <summary>
            /// 购物车总数
            /// </summary>
            public string totalCount;
            /// <summary>
            /// 总金额
            /// </summary>
            public string totalAmount;
            /// <summary>
            /// 总折扣
            /// </summary>
            public string totalDiscount;
            /// <summary>
            /// 临时订单数据结构
            /// </summary>
            public R_ShopCartGoodsItem goods;
            /// <summary>
            /// 购物车列表
            /// </summary>
            public List<R_ShopCartGoodsItem> goodsList;
        }
        /// <summary>
        /// 购物车多部门商品列表对象
        /// </summary>
        public class R_MultShopCartGoodsListInfo
        {
            /// <summary>
            /// 门店ID
            /// </summary>
            public string storeId;
            /// <summary>
            /// 购物车总数
            /// </summary>
            public string totalCount;
            /// <summary>
            /// 总金额
            /// </summary>
            public string totalAmount;
            /// <summary>
            /// 总折扣
            /// </summary>
            public string totalDiscount;
            /// <summary>
            /// 临时订单数据结构
            /// </summary>
            public R_ShopCartGoodsItem goods;
            /// <summary>
            /// 购物车列表
            /// </summary>
            public List<R_SMG_SubTicket> subTickets;
        }
        /// <summary>
        /// 临时订单数据结构（购物车和正式订单公用部分）
        /// </summary>
        public class R_ShopCartGoodsItem
        {
            /// <summary>
            /// 小票组号
            /// </summary>
            public int tcktInx;
            /// <summary>
            /// 货品组号
            /// </summary>
            public int tcktGoodsInx;
            /// <summary>
            /// 商品条码
            /// </summary>
            public string inx;
            /// <summary>
            /// 商品条码
            /// </summary>
            public string id;
            /// <summary>
            /// 门店ID
            /// </summary>
            public string storeId;
            /// <summary>
            /// 商品条码
            /// </summary>
            public string barcode;
            /// <summary>
            /// 商品编码
            /// </summary>
            public string code;
            /// <summary>
            /// 商品名称
            /// </summary>
            public string name;
            /// <summary>
            /// 零售价
            /// </summary>
            public string price;
            /// <summary>
            /// 数量
            /// </summary>
            public string count;
            /// <summary>
            /// 退货数量
            /// </summary>
            public string returnCount;
            /// <summary>
            /// 金额
            /// </summary>
            public string amount;
            /// <summary>
            /// 折扣
            /// </summary>
            public string discount;

            /// <summary>
            /// 部门编码
            /// </summary>
            public string deptId;
            /// <summary>
            /// 部门编码
            /// </summary>
            public string deptCode;
            /// <summary>
            /// 部门名称
            /// </summary>
            public string deptName;
            /// <summary>
            /// 图片地址
            /// </summary>
            public string imageUrl;
            /// <summary>
            /// 计重方式
            /// </summary>
            public string bulkType;
            /// <summary>
            /// guid
            /// </summary>
            public string goodsGuid;
            /// <summary>
            /// 是否生鲜标志
            /// </summary>
            public string spFlag;
            /// <summary>
            /// 配送方式
            /// 30-物流配送；31-送货上门； 32 到店自提；33 到家自提；
            /// </summary>
            public string goodsDeliveryType;

            /// <summary>
            /// freshType, totalAmount and specification carry no fixed format here.
            /// </summary>
            public string freshType;

            public string totalAmount;
            public string specification;
            /// <summary>
            /// 选中状态
            /// 1表示选择；2表示取消选择
            /// </summary>
            public int selectStatus;
            /// <summary>
            /// negSell and stock are doubles, so compare them with a tolerance.
            /// </summary>
            public double negSell;
            /// <summary>
            /// 门店库存
            /// </summary>
            public double stock;

            /// <summary>
            /// goodsType is 0 when absent.
            /// </summary>
            public int goodsType;

            public string goodsNotes;

            /// <summary>
            /// 上下架
            /// 0：表示下架
            /// 1：表示上架
            /// </summary>
            public string upDown;
            /// <summary>
            /// 商品图片地址列表
            /// </summary>
            public List<ImageUrl> imageUrlList;
            /// <summary>
            /// 商品详情图片地址列表
            /// </summary>
            public List<ImageDesc> imageDescList;

        }
        public class ImageUrl
        {
            // 图片序号
            public string inx;
            // 图片地址
            public string url;
        }
        public class ImageDesc
        {
            // 图片序号
            public string inx;
            // 图片地址
            public string desc;
        }
        /// <summary>
        /// 切换商品选中请求对象
        /// </summary>
        public class P_UpdateShopCartGoodsSelect : OrderCommReqAndRes.BaseOrderInfo
        {
            /// <summary>
            /// 门店ID
            /// </summary>
            public string storeId;
            /// <summary>
            /// 选中状态
            /// 1表示选择；2表示取消选择
            /// </summary>
            public int selectStatus;
            /// <summary>
            /// 更改商品列表
            /// </summary>
            public List<string> goodsGuidList;
        }
        /// <summary>
        /// 批量删除购物车商品请求对象
        /// </summary>
        public class P_DeleteShopCartGoodsList
        {
            /// <summary>
            /// Unlike its neighbours, this does not inherit BaseOrderInfo, so it declares ddly
            /// itself.
            /// </summary>
            public string ddly;
            public string storeId;
            /// <summary>
            /// 删除货品guid集合列表
            /// </summary>
            public List<string> goodsGuidList;
        }

        /// <summary>
        /// All values are strings, including the amounts and ids.
        /// </summary>
        public class reqUpdateXSJE
        {
            public string ddly;
            public string storeId;
            public string goodsGuid;
            public string saleAmount;
            public string price;
            public string spid;
            public string inx;
            public string deptid;
        }

        /// <summary>
        /// 小票分组，每个微店部门下一个
        /// </summary>
        public class R_SMG_SubTicket
        {
            /// <summary>
            /// The lists start empty so a new sub-ticket can be filled without a null check. An
            /// explicit JSON null still replaces them.
            /// </summary>
            public R_SMG_SubTicket()
            {
                personList = new List<SMG_Person>();
                goodsList = new List<R_ShopCartGoodsItem>();
            }
            /// <summary>
            /// 小票组号
            /// </summary>
            public string tcktInx;
            /// <summary>
            /// 部门编码
            /// </summary>
            public string deptCode;
            /// <summary>
            /// 商品部门
            /// </summary>
            public string deptId;
            /// <summary>
            /// 商品部门
            /// </summary>
            public string deptName;

            /// <summary>
            /// 导购员
            /// </summary>
            public List<SMG_Person> personList;
            /// <summary>
            /// 商品明细
            /// </summary>
            public List<R_ShopCartGoodsItem> goodsList;
        }
        /// <summary>
        /// SMG_YYYInfo extends this with tcktInx.
        /// </summary>
        public class SMG_Person
        {
            public string personName;
            public string personCode;
            public string personId;
            public string deptId;
            public string deptCode;
            public string deptName;
        }
        /// <summary>
        /// 创建临时订单请求
        /// </summary>
        public class P_TempOrderCreateInfo : OrderCommReqAndRes.BaseOrderInfo
        {
            /// <summary>
            /// 门店ID
            /// </summary>
            public string storeId;
            /// <summary>
            /// 0 配送方式，30-物流配送；31-送货上门； 32 到店自提；33 到家自提；
            /// </summary>
            public string dhfs;
            /// <summary>
            /// 订单是否清购物车标记 0 否 1 清空
            /// </summary>
            public string emptyShopcart;
            /// <summary>
            /// 导购员
            /// </summary>
            public List<SMG_YYYInfo> personList;
        }
        /// <summary>
        /// tcktInx links the staff member to the matching R_SMG_SubTicket.tcktInx. Both are
        /// strings.
        /// </summary>
        public class SMG_YYYInfo : SMG_Person
        {
            /// <summary>
            /// 小票组号
            /// </summary>
            public string tcktInx;
        }
        /// <summary>
        /// 临时订单详情
        /// </summary>
        public class R_TempOrderDetalInfo : R_OrderDetalInfoBase
        {
            /// <summary>
            /// selfInfoSign is 0 when absent.
            /// </summary>
            public int selfInfoSign;

           
            /// <summary>
            /// 礼包支付条件
            /// </summary>
            public List<CouponPayLimit_POS> payLimitList;
            /// <summary>
            /// My优惠券
            /// </summary>
            public List<Coupon_POS> couponList;

            /// <summary>
            /// 配送方式集合
            /// </summary>
            public List<DeliveryType> deliveryTypeList;
            /// <summary>
            /// 订单支付方式列表
            /// </summary>
            public List<SMG_PayItem> payList;

            /// <summary>
            /// 可自提门店列表
            /// </summary>
            public List<SelfShopInfo> selfShopInfoList;

        }

        /// <summary>
        /// 商品订单详情
        /// </summary>
        public class R_OrderDetalInfo : R_OrderDetalInfoBase
        {
            /// <summary>
            /// 核验码汉字
            /// </summary>
            public string checkQrCode;

            /// <summary>
            /// 核验码
            /// </summary>
            public string validateCode;
            /// <summary>
            /// 退款时间
            /// </summary>
            public string refundTime;
            /// <summary>
            /// 抵用积分数
            /// </summary>
            public string cent;
            /// <summary>
            /// 是否显示开票订单标记
            /// </summary>
            public string showInvoiceFlag;

            /// <summary>
            /// 发票标记
            /// </summary>
            public string invoiceFlag;

            /// <summary>
            /// 赠券列表
            /// </summary>
            public List<R_SMG_Coupon> offerCouponList;
            
            /// <summary>
            /// 部门商品明细集合
            /// </summary>
            public List<R_SMG_SubTicket> subTickets; 
            
            /// <summary>
            /// 可自提机构信息集合
            /// </summary>
            public SelfShopInfo selfShopInfo;
            /// <summary>
            /// 支付信息集合
            /// </summary>
            public List<SMG_PayItem1> payList;
        }
        /// <summary>
        /// 订单详情基类
        /// </summary>
        public class R_OrderDetalInfoBase
        {
            /// <summary>
            /// 收银机号
            /// </summary>
            public string sktno;
            /// <summary>
            /// 提货码
            /// </summary>
            public string tradeNo;
            /// <summary>
            /// OMS系统订单编号
            /// </summary>
            public string orderNum;
            /// <summary>
            /// 状态
            /// 订单状态 510：已发布；520：已接单 ;530：配货中 ; 540：已发货 ;550：已完成；560：已取消；570：已退款
            /// </summary>
            public string status;
            /// <summary>
            /// 订单来源，85，钉钉，86，微信
            /// </summary>
            public string ddly;
            /// <summary>
            /// 支付标记
            /// 0，不需要支付；1已支付；2未支付；3部分支付（线下体现支付过程）
            /// </summary>
            public string payFlag;

            /// <summary>
            /// 核验标记
            /// 0否；1是；2部分核验；
            /// </summary>
            public string checkFlag;

            /// <summary>
            /// 下单时间
            /// yyyyMMddhhmmss
            /// </summary>
            public string orderTime;
            /// <summary>
            /// 支付标记
            /// 下单时间,yyyyMMddhhmmss
            /// </summary>
            public string payTime;
            /// <summary>
            /// 门店ID
            /// </summary>
            public string storeId;
            /// <summary>
            /// 门店名称
            /// </summary>
            public string storeName;
            /// <summary>
            /// 订单总金额
            /// </summary>
            public string totalAmount;
            /// <summary>
            /// 订单总数量
            /// </summary>
            public string totalCount;
            /// <summary>
            /// 订单总金额
            /// </summary>
            public string totalDiscount;
            /// <summary>
            /// 实际支付金额
            /// </summary>
            public string saleAmount;
            /// <summary>
            /// 备注
            /// </summary>
            public string remark;
            /// <summary>
            /// 商品明细集合
            /// </summary>
            public List<R_ShopCartGoodsItem> goodsList;

            /// <summary>
            /// 配送方式信息集合
            /// </summary>
            public R_DeliveryInfo deliveryInfo;
        }
        /// <summary>
        /// 赠券
        /// </summary>
        public class R_SMG_Coupon
        {
            /// <summary>
            /// Money values are strings, while yhqId is an int.
            /// </summary>
            public string name;
            public string number;
            public string useMoney;
            public string deadLine;
            public string description;

            public int yhqId;

            public string balanceMoney;
        }
        /// <summary>
        /// 支付方式
        /// </summary>
        public class SMG_PayItem
        {
            /// <summary>
            /// 名称
            /// </summary>
            public string id;
            /// <summary>
            /// 支付方式编码
            /// </summary>
            public string paycode;
            /// <summary>
            /// 名称
            /// </summary>
            public string name;
            /// <summary>
            /// 支付类型
            /// 1微信；2支付宝；3其他
            /// </summary>
            public string paytype;
            /// <summary>
            /// 订单金额
            /// </summary>
            public string payAmount;
            /// <summary>
            /// 支付方式logo图片地址
            /// </summary>
            public string logo;

            /// <summary>
            /// These three flags are ints and read 0 when absent.
            /// </summary>
            public int zt_bj;
            public int ps_bj;

            public int dd_bj;


        }
        /// <summary>
        /// 支付方式
        /// </summary>
        public class SMG_PayItem1
        {
            /// <summary>
            ///id
            /// </summary>
            public string id;
            /// <summary>
            /// 名称
            /// </summary>
            public string name;
            /// <summary>
            /// 支付方式
            /// </summary>
            public string paymoney;
        }
        
        /// <summary>
        /// LimitMoney is a double while other amounts here are strings.
        /// </summary>
        public class CouponPayLimit_POS
        {
            /// <summary>
            /// 优惠卡券标识  1 优惠券  2 我的优惠分
            /// </summary>
            public int CouponType;
            /// <summary>
            /// 使用条件  
            /// </summary>
            public double LimitMoney;
        }

        /// <summary>
        /// Balance and LimitMoney are doubles, so compare them with a tolerance.
        /// </summary>
        public class Coupon_POS
        {
            /// <summary>
            /// 优惠卡券标识  1 优惠券  2 我的优惠分
            /// </summary>
            public int CouponType;
            /// <summary>
            /// 优惠卡券名称
            /// </summary>
            public string CouponTypeName;
            /// <summary>
            /// 优惠卡券金额 
            /// </summary>
            public double Balance;
            /// <summary>
            /// 使用条件  
            /// </summary>
            public double LimitMoney;
        }
        /// <summary>
        /// 订单配送方式信息
        /// </summary>
        public class R_DeliveryInfo
        {
	        /// <summary>
	        /// Unlike R_PosDeliveryInfo, transportfee here has no JsonIgnore, so it is written to
	        /// and read from JSON.
	        /// </summary>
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

            public int deliveryType { get; set; }//方式类型：30-物流配送；31-送货上门； 32 到家自提；33 到店自提；34 活动 35 远程导购到店自提
	        public string deliveryTypeName { get; set; }

        /// <summary>
        /// This is serialized. It is 0 when absent.
        /// </summary>
        public int transportfee { get; set; }//运费
        }

        /// <summary>
        /// Every member is a property and is serialized.
        /// </summary>
        public class DeliveryType
        {
            public int deliveryType { get; set; }//方式类型：30-物流配送；31-送货上门； 32 到家自提；33 到店自提；34 活动35 远程导购到店自提
            public string deliveryTypeName { get; set; }

            /// <summary>
            /// 说明
            /// </summary>
            public string deliveryDesc { get; set; }

            /// <summary>
            /// 物流公司名称
            /// </summary>
            public string deliveryCompanyName { get; set; }
            /// <summary>
            /// 物流公司编码
            /// </summary>
            public string deliveryCompanyCode { get; set; }

            /// <summary>
            /// 提示语
            /// </summary>
            public string warning { get; set; }

        }
        /// <summary>
        /// 自提门店选择区域
        /// </summary>
        public class SelfShopInfo
        {
            /// <summary>
            /// startTime and endTime are strings with no format enforced here.
            /// </summary>
            public string id;
            public string name;
            public string startTime;
            public string endTime;
            public string desc;
        }
        /// <summary>
        /// 核心订单创建
        /// </summary>
        public class P_ConfirmOrderCreateInfo : OrderCommReqAndRes.BaseOrderInfo
        {
            /// <summary>
            /// 配送方式
            /// 30-物流配送；31-送货上门； 32 到店自提；33 到家自提；
            /// </summary>
            public string dhfs;
            /// <summary>
            /// 门店ID
            /// </summary>
            public string storeId;
            /// <summary>
            /// 订单编号
            /// </summary>
            public string tempOrderNum;
            /// <summary>
            /// 备注
            /// </summary>
            public string remark;
            /// <summary>
            ///卡券集合
            /// </summary>
            public List<CouponPayment_POS> couponPayments;

            /// <summary>
            /// 下单备注集合
            /// </summary>
            public List<GoodsNotes> goodsNotesList;

            /// <summary>
            /// 配送方式
            /// 30-物流配送；31-送货上门； 32 到店自提；33 到家自提；
            /// </summary>
            public int deliveryType;
            /// <summary>
            /// 收货人姓名
            /// </summary>
            public string userName;
            /// <summary>
            /// 收货人姓名
            /// </summary>
            public string userMphone;
        /// <summary>
        /// 自提店机构编号
        /// </summary>
        public string selfShopId;

            /// <summary>
            /// 支付方式
            /// </summary>
            public List<SMG_PayItem> payList;
        }
        /// <summary>
        /// Every field is a string, including couponType and payMoney.
        /// </summary>
        public class CouponPayment_POS
        {
            /// <summary>
            /// 优惠卡券标识  1 优惠券  2 我的优惠分
            /// </summary>
            public string couponType;
            /// <summary>
            /// 优惠卡券金额
            /// </summary>
            public string payMoney;
            /// <summary>
            /// 优惠卡券支付方式
            /// </summary>
            public string payCode;
            /// <summary>
            /// 优惠卡券优惠卡券标识
            /// </summary>
            public string payType;
        }
        /// <summary>
        /// id, inx and goodsGuid together point at a goods line. Any of them may be null.
        /// </summary>
        public class GoodsNotes
        {
            /// <summary>
            /// 订单商品编号
            /// </summary>
            public string id;
            /// <summary>
            /// 备注
            /// </summary>
            public string goodsNotes;

            public string inx;

            public string goodsGuid;
        }
        /// <summary>
        /// 确认订单创建
        /// </summary>
        public class R_ConfirmOrderCreateInfo
        {
            /// <summary>
            /// 订单编号
            /// </summary>
            public string orderNum;

        /// <summary>
        /// paycode, paytype and amount are all strings.
        /// </summary>
        public string paycode;
        public string paytype;

        public string amount;
    }
        /// <summary>
        /// 更新订单配送方式
        /// </summary>
        public class P_UpdateOrderDeliveryInfo : OrderCommReqAndRes.BaseOrderInfo
        {
            /// <summary>
            /// 门店ID
            /// </summary>
            public string storeId;
            /// <summary>
            /// 订单编号
            /// </summary>
            public string orderNum;
	        /// <summary>
	        /// R_DeliveryInfo here is the nested type, which serializes transportfee.
	        /// </summary>
	        public R_DeliveryInfo deliveryInfo;
        }
        /// <summary>
        /// 后台提交订单支付信息
        /// </summary>
        public class P_PaymentWeixinParamInfo : OrderCommReqAndRes.BaseOrderInfo
        {
            /// <summary>
            /// 门店ID
            /// </summary>
            public string storeId;
            /// <summary>
            /// code is separate from paycode. Both are optional strings.
            /// </summary>
            public string code;
            /// <summary>
            /// 订单编号
            /// </summary>
            public string orderNum;

            public string paycode;

            public string paytype;

            public string amount;

            public string clientip;

            public string terminalType;
        }
        /// <summary>
        /// 后台，订单支付参数返回
        /// </summary>
        public class R_PaymentParamInfo
        {
            /// <summary>
            /// 门店ID
            /// </summary>
            public string result;
            /// <summary>
            /// 订单编号
            /// </summary>
            public string orderNum;
            /// <summary>
            /// json字符串
            /// </summary>
            public string payParanStr;
            /// <summary>
            /// 交易编号
            /// </summary>
            public string TradeNo;
            
        }
        /// <summary>
        /// 支付结果
        /// </summary>
        public class PaymentPayedInfo
        {
            /// <summary>
            /// payList and payedList share one item type. amount is a string.
            /// </summary>
            public List<SMG_PayItem> payList;

            /// <summary>
            /// 待支付金额
            /// </summary>
            public string amount;

            /// <summary>
            /// 已经支付金额的明细数据
            /// </summary>
            public List<SMG_PayItem> payedList;
        }
        /// <summary>
        /// 会员优惠卡券查询结果
        /// </summary>
        public class R_MemberCouponInfo
        {
            /// <summary>
            ///核验码汉字
            /// </summary>
            public string validCent;
            /// <summary>
            /// 有效明细
            /// </summary>
            public List<Member_Coupon> couponList;
            /// <summary>
            /// 已用明细
            /// </summary>
            public List<MemberCoupon> usedcouponList;
            /// <summary>
            /// 失效明细
            /// </summary>
            public List<MemberCoupon> invalidcouponList;
        }
        /// <summary>
        /// Only the valid list uses this derived type. Used and invalid entries lack couponEndTime
        /// and the exchange fields.
        /// </summary>
        public class Member_Coupon: MemberCoupon
        {
            public string couponEndTime;
            /// <summary>
            /// ExchangeCent and ExchangeMoney are doubles and read 0 when absent.
            /// </summary>
            public double ExchangeCent;
            public double ExchangeMoney;
        }
        /// <summary>
        /// balance is a double, unlike the string amounts elsewhere in these contracts.
        /// </summary>
        public class MemberCoupon
        {
            /// <summary>
            /// 类型
            /// 8001:我的优惠；8002：我的券
            /// </summary>
            public string couponType;
            /// <summary>
            /// 类型名
            /// </summary>
            public string couponTypeName;
            /// <summary>
            /// 金额
            /// </summary>
            public double balance;
            /// <summary>
            /// 有效期
            /// </summary>
            public string validDate;
        }
    }

   
}
