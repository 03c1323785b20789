/*
 * Declares plain data-transfer classes, nested in PlatformDiscountData, that carry a promotion and
 * discount query and its result; apart from the request constructor's defaults they are only
 * public fields. A caller fills CXQueryRequest with goods, payments and member data; the matching
 * CXQueryResponse returns the discount total and per-activity and per-goods discount details,
 * presale delivery data, add-on and exchange purchase options, and gift lists.
 * GoodsDiscountDetailInfo extends CXGoods, so each result line repeats the input goods fields next
 * to its outcome. A separate request and response pair covers pickup-order queries.
 */
using System.Collections.Generic;

namespace PlatformService.Data
{
    public class PlatformDiscountData
    {
        public class CXQueryRequest
        {
            /// <summary>
            /// Lists and vipInfo start as empty objects, so callers can add goods or payments
            /// straight away without null checks; ysbj starts at "0" (not settled), while
            /// allResult, ddbh and pYSDBH stay null until set.
            /// </summary>
            public CXQueryRequest() { cxdbh = ""; ysbj = "0"; goodList = new List<CXGoods>(); paymentInfoList = new List<CXPayMent>(); vipInfo = new CXVip(); }
            public List<CXGoods> goodList;
            public List<CXPayMent> paymentInfoList;
            public CXVip vipInfo;
            //预售办结（0,未办结,1已预售办结,2订金办结）
            public string ysbj;
            //返回的所有优惠信息
            public string allResult;
            public string ddbh;
			public string cxdbh;
            public string pYSDBH;


        }
        public class CXGoods
        {
            public int inx;				//序号
            public string erpId;          //商品流水号
            public string fdbh;          //商品流水号
            public string goodId;         //商品编号	
            /// <summary>
            /// Money fields here are whole-number longs while num is a double, so fractional
            /// quantities are allowed but amounts are not.
            /// </summary>
            public long price;             //商品单价
            public double num;             //商品数量
            public long amount;           //商品金额
            public long frontdiscount;    //商品前台优惠金额 和数据库的frontdiscount3对应
            public long frontdiscount_ts;    //商品前台特殊优惠分摊 和数据库的frontdiscount3对应
            public long GoodLpsVIPdiscount;                     //LPS卡的额外优惠
            public string deptId;		//柜组
            public string channel;		//渠道
            public string shopId;			//商店
            public string stampBj;   //是否计算营销费用 0为不计算 1计算
            public string cxdbh;	//指活动编号有对应的活动促销直接填入这里
			public string cxfaid; //选择指定活动而给商品匹配的促销方案ID
            public string cxfaxh; //选择指定活动而给商品匹配的促销方案序号
            public long jgf;  //加工费,没有传null,分摊需要匹配之前商品的加工费
            public long discountcoupons;           //商品折扣劵
            public string XJ_BARCODE;          //小件条码

        }

        public class CXPayMent
        {
            /// <summary>
            /// Every payment field, amounts included, is a string, so any code doing arithmetic on
            /// paymentFee or overflowAmount has to parse it first.
            /// </summary>
            public string payCode;		//支付方式代码
            public string payName;		//支付方式名称
            public string payType;		//支付类型
            public string paymentFee;		//付款金额
            public string overflowAmount;	//溢出金额
        }
        public class CXVip
        {
            public string vipId;		//会员卡号
            public string vipName;		//会员姓名
            public string vipCardNo;	//会员卡唯一主键
            public string vipTye;	    //会员卡类型
            /// <summary>
            /// CXVip has no constructor, so this list stays null even on the vipInfo created by
            /// CXQueryRequest until a caller assigns one.
            /// </summary>
            public List<CXVipGroup> vipGroupInfoList;  //会员卡分组信息
        }
        public class CXVipGroup
        {
            public string vipGroupId;
            public string vipGroupName;
        }



        /// <summary>
        /// ///////////////返回数据
        /// </summary>
        public class CXQueryResponse
        {
			public string ytId;//营条编号
			public string fdbh;//流水
			public string deptId;//柜组
			public string channel;//渠道
			public long totalDiscountAmount;//优惠合计:参与优惠金额（比如:99减20 总合计99 参与优惠是79）
			/// <summary>
			/// None of the response lists are created by a constructor, so each one is null unless
			/// the producer fills it, and readers must check before iterating.
			/// </summary>
			public List<DiscountDetailInfo> discountDetailInfoList; //全价手优惠明细
            public List<GoodsDiscountDetailInfo> goodDiscountDetailInfoList; //商品优惠明细
            public CXYSD_JZRQInfo CXYSD_JZRQInfo;
            public List<CXYSDExtInfo> CXYSDExtInfoList;
            public List<GoodBuyInfo> goodBuyInfoList;
            public List<CxReqGoodGift> cxReqGoodGiftsList;
            public List<CxReqGoodGift_YHC> cxReqGoodGiftsList_YHC;
        }
        /// <summary>
        /// 商品优惠明细（用于营条打印）
        /// </summary>
        public class GoodsDiscountDetailInfo : CXGoods
        {
            /// <summary>
            /// Because this class inherits CXGoods, one entry carries the request goods fields
            /// (price, amount, front discounts and so on) together with these result fields.
            /// </summary>
            public bool canSales;                     //检测是否可以销售
            /// <summary>
            /// Unlike the inherited long amounts, the total discount here is text.
            /// </summary>
            public string discountFee;                //总优惠金额
            public int ML;                            //核算方式？ 用不到
            public List<DiscountDetailInfo> discountDetailInfoList; //商品优惠明细
        }
        /// <summary>
        /// 优惠明细
        /// </summary>
        public class DiscountDetailInfo
        {
            public string cxhdbh;         //活动编号,也是扣掉的返回的的促销活动编号
            public string cxdbh;          //促销单编号 这两个一样
            public string cxdInx;
            public string cxfs;           //促销方式
            public string cxfaid;         //方案id
            public string cxfamc;         //方案名称
            public string cxfalx;         //方案类型	PREF:全价,gift:礼品，point:积点
            public string discountFee;    //优惠金额
            public string num;            //商品数量
            public string originalAmount; //商品原价
            public string createTime;     //营条时间
            /// <summary>
            /// ftbl and ssftfs describe how this discount is split across goods; nothing in this
            /// class applies them.
            /// </summary>
            public double ftbl;   //分摊比例
            public int ssftfs;    //使用分摊方式
            public double jkd;//假扣点
            public double cxjj_hs;//促销决价含税(1.17)增值税发票用
            public int jxsyh;//进销售扣率用 小(10) 老(100)
            /// <summary>
            /// This value is filled only on details nested in goodBuyInfoList entries, per the
            /// field's own note; elsewhere it keeps the int default of 0.
            /// </summary>
            public int CXD_INDEXID;//小单INDEXID：只有在CTP返回 的对应goodBuyInfoList中的促销单中才有，主要为下次处理打包有关


            public string cxcontent;
        }

        /// <summary>
        /// 预售订金回填结果
        /// </summary>
        public class CXYSD_JZRQInfo
        {
            public long JLBH;
            /// <summary>
            /// A list of delivery-date items grouped under a single record number.
            /// </summary>
            public List<CXYSD_JZRQItem> CXYSD_JZRQInfoList;
        }
        /// <summary>
        /// 预售订金回填结果
        /// </summary>
        public class CXYSDExtInfo
        {
            public long YSDBH;  //预售单编号
            public long BJ_KDJ; //预售促销类型
            public string description;//预售促销描述 
            /// <summary>
            /// Each presale record has its own list of delivery-date items, in addition to the
            /// single CXYSD_JZRQInfo on the response.
            /// </summary>
            public List<CXYSD_JZRQItem> CXYSD_JZRQInfoList;
        }
        /// <summary>
        /// 与收预售金返回结果结构
        /// </summary>
        public class CXYSD_JZRQItem
        {
            public long JLBH;  //预售单编号
            public long INDEX_ID;//序号
            public string JZRQ;//交货日期
            public int QSBJ;//求商标记(0) 非(1)
        }
        /// <summary>
        /// 加购换购返回结果结构
        /// </summary>
        public class GoodBuyInfo
        {
            public long SP_ID;//商品ID
            public long DEPTID;//柜组ID
            public long SHOPID;//门店ID
            public long CXDBH;//促销单号
            public long FAID;//方案ID
            public string FAMC;//方案名称
            public int TYPE;//促销类型(1为加购，原FAHDFS=3，2为换购，原FAHDFS=2)
            /// <summary>
            /// Purchase limits are decimals, so they compare directly with BUYCOUNT without
            /// conversion.
            /// </summary>
            public decimal LIMIT_PERDC;//每单最大购买数量(与4级日限量取小)
            public decimal LIMIT_PERDR;//每客限购
            public decimal LIMIT_PER;//每单次限购
            public decimal LIMIT_HDLJ;//V5限人购买限量，当前为库存，只有这一个使用，暂传入1000
            public decimal LIMIT_DR;//门店日限购
            public decimal BUYCOUNT;//实际购买数量
            public int JXSYH;//进销售扣率 用
            public int CXSJ;//时间判断 用
            /// <summary>
            /// Per-plan detail rows that give the maximum quantity, discount rate and discount
            /// amount for this purchase option.
            /// </summary>
            public List<CXFADEFITEMExtInfo> CXFADEFITEMExtInfoList;

        }
        public class CXFADEFITEMExtInfo
        {
            public long FAID;//方案ID
            public long INDEX_ID;//序号
            public decimal XS_MAX;//促销单准确且i赢数量
            public decimal ZKL;//折扣率
            public decimal ZKJE;//折扣金额
            public decimal XS_PER;//缺货有限数量（已不用）
        }


        /// <summary>
        /// 加购换购调用服务传输结构
        /// </summary>
        public class CxReqGoodGift
        {
            public long goodId;//商品ID
            public long DEPTID;//柜组ID
            public long SHOPID;//门店ID
            public long cxdbh;//促销单号               
            public long CompensationAmount;//CTP规定金额，加购换购单个商品使用的
            /// <summary>
            /// ZPSL is a float here, while the quantities in GoodBuyInfo are decimals, so
            /// converting between them can lose precision.
            /// </summary>
            public float ZPSL;//CTP规定数量，加购换购单个商品使用的
        }
        /// <summary>
        /// Groups several gift goods under one promotion number and one shared quantity, where
        /// CxReqGoodGift sends one good per entry.
        /// </summary>
        public class CxReqGoodGift_YHC
        {
            public List<GoodGiftsInfo_MX> GoodGiftsInfo_MX;
            public long cxdbh;//促销单号               

            public float ZPSL;//CTP规定数量，加购换购单个赠品使用的

        }

        public class GoodGiftsInfo_MX
        {
            public long goodId;//商品ID
            public long DEPTID;//柜组ID
            public long SHOPID;//门店ID
            /// <summary>
            /// Each gift good keeps its own required amount, while the quantity is set once on the
            /// parent.
            /// </summary>
            public long CompensationAmount;//CTP规定金额，加购换购单个商品使用的
        }

        /// <summary>
        /// 提货单请求结构
        /// </summary>
        public class CxQueryTGDRequest
        {
            /// <summary>
            /// Both keys are sent as strings.
            /// </summary>
            public string JLBH;
            public string ERPID;
        }

        /// <summary>
        /// 提货单促销返回结构
        /// </summary>
        public class CxQueryTGDResponse
        {
            public List<TGDGoods> goodList;
        }
        public class TGDGoods
        {
            /// <summary>
            /// FDBH is an int here, while CXGoods.fdbh is a string, so matching pickup lines to
            /// goods requires a type conversion.
            /// </summary>
            public int FDBH;          //商品流水号
            public string JLBH;
            public int SP_ID;
            /// <summary>
            /// Per-line prices, amounts, discount and quantity are decimals, unlike the long
            /// amounts in CXGoods.
            /// </summary>
            public decimal LSDJ;
            public decimal TGDJ;
            public decimal XSJE;
            public decimal ZKJE;
            public decimal XSSL;
        }


    }
}
