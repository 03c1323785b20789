/*
 * Defines the plain data objects the CRM service exchanges with the CRM side and the cash
 * register. Each class holds only fields or properties, and some have constructors that create
 * empty lists. UploadGoodsToCrm gathers a bill head, its article rows and voucher rows for an
 * upload. The upload result comes back as ConsumUploadGoodsToCrmOutputParam or
 * BackUploadGoodsToCrmOutputParam, which hold coupon, deduction and points-purchase details.
 * RPrepareCheckReq and CheckoutToCrmReq carry the checkout requests, and the two JsCrmReturnParam
 * classes carry their results. The later regions pair request classes, prefixed P_ or ending in
 * Request, with response classes, prefixed R_ or ending in Response.
 */
using System;
using System.Collections.Generic;

namespace CrmService.Data
{
    //返券明细
    public class OfferBackCoupon
    {
        /// <summary>
        /// Starts at 0 until the CRM result sets a real coupon type. Money and balance fields in
        /// this class are strings, so callers must parse them before doing arithmetic.
        /// </summary>
        public int couponType = 0;
        public String couponTypeName;
        public string validDate;//暂时没有使用,可以不用填
        public string offerMoney;
        public string balance;
        public string difference;//暂时没有使用,可以不用填
        public string member_code;
        public bool isVipVoucher = false;//一定要确定是否会员券
        public String special_type, paperCouponCode;
        /// <summary>
        /// Starts as an empty list rather than null, so code-coupon rows can be added or iterated
        /// without a null check.
        /// </summary>
        public List<CodeCouponPayback> codeCoupons = new List<CodeCouponPayback>();

    }
    //券明细
    public class CouponPayback
    {
        //cardCode 表示crm的暂时用不到的券Id
        public string cardCode;
        /// <summary>
        /// Same defaults as OfferBackCoupon: the type is 0 and the amounts are strings until
        /// filled.
        /// </summary>
        public int couponType = 0;
        public string couponTypeName;
        public string payMoney;
        public string balance;
        /// <summary>
        /// Both fields are declared in one statement, so both are strings and both start null.
        /// </summary>
        public String pay_cent, paperCouponCode;
        /// <summary>
        /// Created empty on construction, so an item with no code coupons yields an empty list
        /// rather than null.
        /// </summary>
        public List<CodeCouponPayback> codeCoupons = new List<CodeCouponPayback>();

    }
    //券代码明细
    public class CodeCouponPayback
    {
        /// <summary>
        /// One code-coupon row, nested through the codeCoupons lists of OfferBackCoupon,
        /// CouponPayback and OfferCoupon. Both ints start at 0, and every other field is a string
        /// that stays null until set.
        /// </summary>
        public int codeCouponId = 0;
        public string codeCouponName;
        public string couponCode;
        public string balance;
        public string amount;
        public string diff_deduct;
        public int couponType = 0;
        public string dateValid;
        public String note1, note2;
    }


    /// <summary>
    /// 该对象用于封装完成商品上传crm的参数,同时该对应作为参数传递->PrepareToCrmOut的输入参数
    /// </summary>
    public class UploadGoodsToCrm
    {
        /// <summary>
        /// crm小票主单表
        /// </summary>
        public RSaleBillHead rSaleBillHead;
        /// <summary>
        /// crm小票明细表
        /// </summary>
        public List<RSaleBillArticle> rSaleBillArtciles;
        /// <summary>
        /// Coupon-code rows attached to the upload, each holding only a coupon code string.
        /// </summary>
        public List<DiscountVoucherCode> rVoucherCodeArtciles;
        /// <summary>
        /// Per-article voucher discount rows, each tied to an article by its inx field.
        /// </summary>
        public List<ArticleVoucherDisc> rVoucherDiscArtciles;
        /// <summary>
        /// 原始单号,用来回查数据库
        /// </summary>
        public long billId;

        /// <summary>
        /// Creates the head object and all three lists, so a new instance never has a null member.
        /// billId stays 0 until the caller sets it.
        /// </summary>
        public UploadGoodsToCrm()
        {
            rSaleBillArtciles = new List<RSaleBillArticle>();
            rSaleBillHead = new RSaleBillHead();
            rVoucherCodeArtciles = new List<DiscountVoucherCode>();
            rVoucherDiscArtciles = new List<ArticleVoucherDisc>();
        }
    }

    /// <summary>
    /// 表示UploadGoodsToCrm过程在消费模式下返回的结果
    /// </summary>
    public class ConsumUploadGoodsToCrmOutputParam
    {
        //这些代表的是crm的值
        public int serverBillId = 0;

        /// <summary>
        /// Per-article deduction amounts from the consume-mode upload. The list starts empty, so no
        /// deductions means an empty list.
        /// </summary>
        public List<RSaleBillArticleDecMoney> articleDecMoneysList
            = new List<RSaleBillArticleDecMoney>();

        /// <summary>
        /// Per-article promotion flags. These are also created empty, never null.
        /// </summary>
        public List<RSaleBillArticlePromFlag> articlePromFlagsList
            = new List<RSaleBillArticlePromFlag>();

    }

    /// <summary>
    /// Ties a deduction amount to one article index. DecMoney defaults to 0, and DecMoneyIsExpense
    /// is an int rather than a bool, so any integer can be stored there.
    /// </summary>
    public class RSaleBillArticleDecMoney
    {
        private int articleInx;
        private double decMoney = 0;
        private int decMoneyIsExpense;

        public int ArticleInx { get => articleInx; set => articleInx = value; }
        public double DecMoney { get => decMoney; set => decMoney = value; }
        public int DecMoneyIsExpense { get => decMoneyIsExpense; set => decMoneyIsExpense = value; }
    }

    public class RSaleBillArticlePromFlag
    {
        private int articleInx;
        /// <summary>
        /// All three flags in this declaration start false, and articleInx starts at 0.
        /// </summary>
        private bool joinPromCent = false,

        joinOfferCoupon = false,
            joinDecMoney = false;
    }


    //退货方式下上传crm返回的参数
    public class BackUploadGoodsToCrmOutputParam
    {
        /// <summary>
        /// Stays 0 until the return-mode upload fills it in. billId is a long here, while
        /// serverBillId is an int.
        /// </summary>
        public int serverBillId = 0;
        public long billId = 0;
        /// <summary>
        /// 收银机是否提示需要购买积分 
        /// </summary>
        public bool isNeedBuyCent = false;

        /// <summary>
        /// 收银机是否提示会员需要做返券,通过isNeedVipBackVoucher参数 
        /// </summary>
        public bool isNeedVipBackVoucher = false;
        /// <summary>
        /// 小票需要购买积分,传给积分那边需要购买多少积分
        /// </summary>
        public string needBuyCent, buy_money, needReturnCent;
        /// <summary>
        /// Defaults to false, so the cash register acts on a lottery only when the result sets it.
        /// </summary>
        public bool isLottery = false;
        /// <summary>
        /// Both result lists are created empty, so a return with no coupons to offer or pay back
        /// gives empty lists rather than null.
        /// </summary>
        public List<OfferBackCoupon> offerBackCouponList
            = new List<OfferBackCoupon>();
        public List<CouponPayback> couponPaybackList
            = new List<CouponPayback>();


    }


    /// <summary>
    /// cash card支付明细
    /// </summary>
    public class CashCardPayment
    {
        /// <summary>
        /// Pairs a card id with the amount it paid. The amount is a double, so fractional values
        /// are kept as they are.
        /// </summary>
        int cardId;
        double payMoney;

        public int CardId { get => cardId; set => cardId = value; }
        public double PayMoney { get => payMoney; set => payMoney = value; }
    }

    /// <summary>
    /// coupon支付明细
    /// </summary>
    public class CouponPayment
    {
        /// <summary>
        /// Identifies a coupon payment by member id, coupon type and a validity date held as text.
        /// The date is not parsed here.
        /// </summary>
        int vipId;
        int couponType;
        string validDateStr;
        double payMoney;

        public int VipId { get => vipId; set => vipId = value; }
        public int CouponType { get => couponType; set => couponType = value; }
        public string ValidDateStr { get => validDateStr; set => validDateStr = value; }
        public double PayMoney { get => payMoney; set => payMoney = value; }
    }

    /// <summary>
    /// 验证码券支付明细
    /// </summary>
    public class CodedCouponPayment
    {
        /// <summary>
        /// A coupon is identified by its code string rather than a numeric id, and is paired with
        /// the amount paid.
        /// </summary>
        string couponCode;
        double payMoney;
        public string CouponCode { get => couponCode; set => couponCode = value; }
        public double PayMoney { get => payMoney; set => payMoney = value; }

    }

    /// <summary>
    /// 税控后保存小票处理类
    /// </summary>
    public class CrmBeforeSaveData
    {
        /// <summary>
        /// Fields are exposed only through the properties below. PaymentList has no initializer, so
        /// it is null until assigned, and callers must set it before iterating over it.
        /// </summary>
        int serverBillId;
        List<RSaleBillPayment> paymentList;
        bool couponPaid;
        int memberIdToReturnVoucher;
        int memberIdToGrantVoucher;

        public int ServerBillId { get => serverBillId; set => serverBillId = value; }
        public List<RSaleBillPayment> PaymentList { get => paymentList; set => paymentList = value; }
        public bool CouponPaid { get => couponPaid; set => couponPaid = value; }
        //与RPrepareCheckReq保持一致
        public int MemberIdToReturnVoucher { get => memberIdToReturnVoucher; set => memberIdToReturnVoucher = value; }
        /// <summary>
        /// Holds the same two member ids as RPrepareCheckReq, so values can be copied across field
        /// by field.
        /// </summary>
        public int MemberIdToGrantVoucher { get => memberIdToGrantVoucher; set => memberIdToGrantVoucher = value; }
    }



    /// <summary>
    /// 支付方式明细
    /// </summary>
    public class RSaleBillPayment
    {
        /// <summary>
        /// Percent and PayMoney are doubles. ArticleShareList starts null and must be assigned
        /// before any article shares are read.
        /// </summary>
        string payTypeCode;
        double payMoney;
        double percent;
        bool jfbcbj;
        List<ArticleShare> articleShareList;
        public string PayTypeCode { get => payTypeCode; set => payTypeCode = value; }
        public double PayMoney { get => payMoney; set => payMoney = value; }//付款方式付款额
        public double Percent { get => percent; set => percent = value; }
        public bool Jfbcbj { get => jfbcbj; set => jfbcbj = value; }
        public List<ArticleShare> ArticleShareList { get => articleShareList; set => articleShareList = value; }
    }
    /// <summary>
    /// 结算付款，分摊额
    /// </summary>
    public class ArticleShare
    {
        /// <summary>
        /// Both values are strings, even though article indexes are ints in RSaleBillArticleCent
        /// and RSaleBillArticleCoupon. Callers must convert between the two forms.
        /// </summary>
        string article_inx;
        string share_money;
        public string ArticleInx { get => article_inx; set => article_inx = value; }
        public string ShareMoney { get => share_money; set => share_money = value; }
    }

    /// <summary>
    /// 小票明细积分
    /// </summary>
    public class RSaleBillArticleCent
    {
        /// <summary>
        /// Points for one article, keyed by its index. Cent starts at 0.
        /// </summary>
        int articleInx;
        double cent = 0;
        public int ArticleInx { get => articleInx; set => articleInx = value; }
        public double Cent { get => cent; set => cent = value; }

    }
    //券结算处理
    public class RSaleBillArticleCoupon
    {
        /// <summary>
        /// One row of a coupon's share on one article. All amounts and the rate are doubles, and
        /// each starts at 0 until set.
        /// </summary>
        int couponType;
        int articleInx;
        double sharedMoney;
        double saleMoney_yqbl;
        double yhqMoney_yqbl;
        double shareRate;
        public int CouponType { get => couponType; set => couponType = value; }
        public int ArticleInx { get => articleInx; set => articleInx = value; }
        public double SharedMoney { get => sharedMoney; set => sharedMoney = value; }
        public double SaleMoney_yqbl { get => saleMoney_yqbl; set => saleMoney_yqbl = value; }
        public double YhqMoney_yqbl { get => yhqMoney_yqbl; set => yhqMoney_yqbl = value; }
        public double ShareRate { get => shareRate; set => shareRate = value; }
    }



    /// <summary>
    /// 组织发送到Crm端的参数
    /// </summary>
    public class RPrepareCheckReq
    {
        /// <summary>
        /// Defaults to the text "-1" rather than null, so a request built without a store still
        /// sends a value.
        /// </summary>
        string storeId = "-1";
        int returnFlag;
        string sktno;
        List<RPayment> payMents;
        //这两个需要从收银机扫描条码获取到值
        int memberIdToReturnVoucher, memberIdToGrantVoucher;

        //这两个需要从收银机扫描条码获取到值,这两个只有在退货时才有(防止假单)
        int crmBillId;
        /// <summary>
        /// billId is a long, while crmBillId is an int. Both start at 0 until scanned values are
        /// assigned.
        /// </summary>
        long billId;

        /// <summary>
        /// Only the payment list is created here. All other fields keep their defaults.
        /// </summary>
        public RPrepareCheckReq()
        {
            payMents = new List<RPayment>();
        }
        public string StoreId { get => storeId; set => storeId = value; }
        /// <summary>
        /// The setter replaces the whole list, so assigning null would undo the empty list made by
        /// the constructor.
        /// </summary>
        public List<RPayment> PayMents { get => payMents; set => payMents = value; }
        public int ReturnFlag { get => returnFlag; set => returnFlag = value; }
        public int CrmBillId { get => crmBillId; set => crmBillId = value; }
        public int MemberIdToReturnVoucher { get => memberIdToReturnVoucher; set => memberIdToReturnVoucher = value; }
        public int MemberIdToGrantVoucher { get => memberIdToGrantVoucher; set => memberIdToGrantVoucher = value; }
        public string Sktno { get => sktno; set => sktno = value; }
        public long BillId { get => billId; set => billId = value; }
    }

    /// <summary>
    /// 准备checkOut发送到crm的参数
    /// </summary>
    public class RPayment
    {
        int id;
        string name;
        int paymentType;
        /// <summary>
        /// Stored as an int, unlike the double PayMoney in RSaleBillPayment. Any amount assigned
        /// here is a whole number.
        /// </summary>
        int payedMoney;
        /// <summary>
        /// Has no initializer, so the share list is null until the caller assigns one.
        /// </summary>
        List<ArticleShare> articleShareList;
        public int Id { get => id; set => id = value; }
        public string Name { get => name; set => name = value; }
        public int PaymentType { get => paymentType; set => paymentType = value; }
        public int PayedMoney { get => payedMoney; set => payedMoney = value; }
        public List<ArticleShare> ArticleShareList { get => articleShareList; set => articleShareList = value; }
    }

    /// <summary>
    /// 定义准备check发送到收银机的结果对象
    /// </summary>
    public class JsCrmReturnParamfromJmPrepareCheckOut
    {

        /// <summary>
        /// These four lists are set through their public properties in the constructor below.
        /// </summary>
        List<CouponPayback> payBackCouponList;
        List<OfferBackCoupon> offerBackCouponList;
        List<RSaleBillArticleCent> rSaleBillArticleCent;
        List<RSaleBillArticleCoupon> rSaleBillArticleCoupon;
        bool needBuyCent, needVipToOfferCoupon;
        double billCent;


        string offerCouponVipCode;
        string payBackVipCode;

        /// <summary>
        /// Creates the four result lists, so a result with no coupons, points or coupon shares
        /// gives empty lists. The flags and the bill points keep their defaults of false and 0.
        /// </summary>
        public JsCrmReturnParamfromJmPrepareCheckOut()
        {
            this.PayBackCouponList = new List<CouponPayback>();
            this.OfferBackCouponList = new List<OfferBackCoupon>();
            this.RSaleBillArticleCent = new List<RSaleBillArticleCent>();
            this.RSaleBillArticleCoupon = new List<RSaleBillArticleCoupon>();
        }
        public List<CouponPayback> PayBackCouponList { get => payBackCouponList; set => payBackCouponList = value; }
        public List<OfferBackCoupon> OfferBackCouponList { get => offerBackCouponList; set => offerBackCouponList = value; }
        public List<RSaleBillArticleCent> RSaleBillArticleCent { get => rSaleBillArticleCent; set => rSaleBillArticleCent = value; }
        public List<RSaleBillArticleCoupon> RSaleBillArticleCoupon { get => rSaleBillArticleCoupon; set => rSaleBillArticleCoupon = value; }
        /// <summary>
        /// NeedBuyCent reads and writes through NeedBuyCent1, which uses the field needBuyCent.
        /// Setting NeedBuyCent to true therefore makes NeedBuyCent1 return true as well.
        /// </summary>
        public bool NeedBuyCent { get => NeedBuyCent1; set => NeedBuyCent1 = value; }
        /// <summary>
        /// Same chaining as above: NeedVipToOfferCoupon goes through NeedVipToOfferCoupon1 to the
        /// field needVipToOfferCoupon.
        /// </summary>
        public bool NeedVipToOfferCoupon { get => NeedVipToOfferCoupon1; set => NeedVipToOfferCoupon1 = value; }
        /// <summary>
        /// BillCent goes through BillCent1 to billCent, so both properties always return the same
        /// value.
        /// </summary>
        public double BillCent { get => BillCent1; set => BillCent1 = value; }
        /// <summary>
        /// OfferCouponVipCode goes through OfferCouponVipCode1 to offerCouponVipCode, and starts
        /// null.
        /// </summary>
        public string OfferCouponVipCode { get => OfferCouponVipCode1; set => OfferCouponVipCode1 = value; }
        public bool NeedBuyCent1 { get => needBuyCent; set => needBuyCent = value; }
        public bool NeedVipToOfferCoupon1 { get => needVipToOfferCoupon; set => needVipToOfferCoupon = value; }
        public double BillCent1 { get => billCent; set => billCent = value; }
        public string OfferCouponVipCode1 { get => offerCouponVipCode; set => offerCouponVipCode = value; }
        /// <summary>
        /// Has no forwarding twin and no initializer, so it is null until set.
        /// </summary>
        public string PayBackVipCode { get => payBackVipCode; set => payBackVipCode = value; }
    }

    /// <summary>
    /// 从CheckOut端返回的对象
    /// </summary>
    public class JsCrmReturnParamFromCheckOut
    {
        /// <summary>
        /// Both points values are doubles and start at 0.
        /// </summary>
        double billCent, vipCent;

        string offerCouponVipCode;

        /// <summary>
        /// Element types come from the CommonService.CrmData namespace. The constructor creates
        /// this list and the other three, so none starts null.
        /// </summary>
        List<CommonService.CrmData.SaleMoneyLeftWhenPromCalc> crmSaleMoneyLeftWhenPromCalc;
        List<OfferCoupon> offerCouponListCheckout;
        List<LottoItem> lottos;
        /// <summary>
        /// Company points are kept as a string, unlike the double parallel and phone points below.
        /// </summary>
        string companyCent;//公司积分
        double cent_bh;//并行积分
        double cent_cs;//手机积分

        /// <summary>
        /// Also created empty in the constructor, so a checkout with no such deductions gives an
        /// empty list.
        /// </summary>
        List<CommonService.CrmData.CouponMoneyDeduSaleInfo> couponDeduSaleInfoList;//保存的是比如积分券促销减免  客流券促销减免

        /// <summary>
        /// Only the four lists are created here. The points fields stay 0, and the string fields
        /// stay null.
        /// </summary>
        public JsCrmReturnParamFromCheckOut()
        {
            this.CrmSaleMoneyLeftWhenPromCalc = new List<CommonService.CrmData.SaleMoneyLeftWhenPromCalc>();
            this.OfferCouponListCheckout = new List<OfferCoupon>();
            this.Lottos = new List<LottoItem>();
            this.CouponDeduSaleInfoList =
                new List<CommonService.CrmData.CouponMoneyDeduSaleInfo>();
        }
        /// <summary>
        /// Written-out accessor with the same effect as the expression-bodied properties: the value
        /// is stored and returned unchanged.
        /// </summary>
        public double BillCent
        {
            set { this.billCent = value; }
            get { return this.billCent; }
        }

        public double VipCent
        {
            set { this.vipCent = value; }
            get { return this.vipCent; }
        }


        public string OfferCouponVipCode
        {
            set { this.offerCouponVipCode = value; }
            get { return this.offerCouponVipCode; }
        }


        public List<CommonService.CrmData.SaleMoneyLeftWhenPromCalc> CrmSaleMoneyLeftWhenPromCalc { get => crmSaleMoneyLeftWhenPromCalc; set => crmSaleMoneyLeftWhenPromCalc = value; }

        public List<OfferCoupon> OfferCouponListCheckout { get => offerCouponListCheckout; set => offerCouponListCheckout = value; }
        public List<LottoItem> Lottos { get => lottos; set => lottos = value; }

        /// <summary>
        ///
        /// 获取公司积分
        ///
        /// </summary>
        public string CompanyCent { get => companyCent; set => companyCent = value; }
        /// <summary>
        ///
        /// 为并行积分专门开辟一个获取返回信息的字段
        ///
        /// 
        /// </summary>
        public double Cent_bh { get => cent_bh; set => cent_bh = value; }
        /// <summary>
        ///
        /// 为手机积分专门开辟一个获取返回信息的字段
        ///
        ///
        /// </summary>
        public double Cent_cs { get => cent_cs; set => cent_cs = value; }
        /// <summary>
        /// The setter accepts any list, including null, and replaces the one made in the
        /// constructor.
        /// </summary>
        public List<CommonService.CrmData.CouponMoneyDeduSaleInfo> CouponDeduSaleInfoList { get => couponDeduSaleInfoList; set => couponDeduSaleInfoList = value; }
    }

    /// <summary>
    /// A coupon offered at checkout. Amounts are strings, inx is an int index, and codeCoupons
    /// starts as an empty list.
    /// </summary>
    public class OfferCoupon
    {
        public string balance;
        public int couponType;
        public string couponTypeName;
        public string offerMoney;

        public string validDate;
        //特殊券判断，即时贴券
        public string special_type;
        public int inx;
        public string note1, note2;
        public string paperCouponCode;
        /// <summary>
        /// Defaults to false when the checkout result leaves it unset.
        /// </summary>
        public bool isVipVoucher;
        public string lx;
        public List<CodeCouponPayback> codeCoupons = new List<CodeCouponPayback>();
    }

    /// <summary>
    /// One lottery entry. Only id is numeric, and the other fields are strings.
    /// </summary>
    public class LottoItem
    {
        public string cjsj;
        public string code;
        public int id;
        public string name;
    }

    public class CheckoutToCrmReq
    {
        /// <summary>
        /// Same "-1" default as in RPrepareCheckReq.
        /// </summary>
        string storeId = "-1";
        int crmBillId;
        string sktno;
        int memberIdToGrantVoucher;
        /// <summary>
        /// The member is given as a string number here and as an int id in MemberIdToGrantVoucher,
        /// so both forms can be sent together.
        /// </summary>
        string memberNo;
        string orderNo;

        public string StoreId { get => storeId; set => storeId = value; }
        public int CrmBillId { get => crmBillId; set => crmBillId = value; }
        public string Sktno { get => sktno; set => sktno = value; }
        public string MemberNo { get => memberNo; set => memberNo = value; }
        public int MemberIdToGrantVoucher { get => memberIdToGrantVoucher; set => memberIdToGrantVoucher = value; }
        public string OrderNo { get => orderNo; set => orderNo = value; }
    }

    /// <summary>
    /// The goods list is created in the constructor. vipId and vipType are ints that start at 0.
    /// </summary>
    public class GetVipDiscToCrmReq
    {
        string sktno;
        int vipId, vipType;
        List<DeptArticleCode> goodList;


        public GetVipDiscToCrmReq()
        {
            goodList = new List<DeptArticleCode>();
        }

        public int VipId { get => vipId; set => vipId = value; }
        public int VipType { get => vipType; set => vipType = value; }
        public List<DeptArticleCode> GoodList { get => goodList; set => goodList = value; }
        public string Sktno { get => sktno; set => sktno = value; }
    }
    /// <summary>
    /// GoodInx is the key shared with ArticleVipDisc.GoodInx. ArticleCode and DeptCode are strings.
    /// </summary>
    public class DeptArticleCode
    {
        string articleCode, deptCode;
        int goodInx;
        public string ArticleCode { get => articleCode; set => articleCode = value; }
        public string DeptCode { get => deptCode; set => deptCode = value; }
        public int GoodInx { get => goodInx; set => goodInx = value; }
    }

    /// <summary>
    /// Discount result for one item, keyed by GoodInx. Both rates are doubles, and the precision
    /// type is an int code.
    /// </summary>
    public class ArticleVipDisc
    {
        int goodInx, discBillId;
        double discRate, multiDiscRate;
        int precisionType;
        public int DiscBillId { get => discBillId; set => discBillId = value; }
        public double DiscRate { get => discRate; set => discRate = value; }
        public double MultiDiscRate { get => multiDiscRate; set => multiDiscRate = value; }
        public int PrecisionType { get => precisionType; set => precisionType = value; }
        public int GoodInx { get => goodInx; set => goodInx = value; }

    }

    /// <summary>
    /// The payment list is created in the constructor, and it uses the same RPayment type as
    /// RPrepareCheckReq.
    /// </summary>
    public class CalDecMoneyToCrmReq
    {
        string sktno;
        int serverBillId;
        List<RPayment> paymentList;

        public CalDecMoneyToCrmReq()
        {
            paymentList = new List<RPayment>();
        }

        public int ServerBillId { get => serverBillId; set => serverBillId = value; }
        public List<RPayment> PaymentList { get => paymentList; set => paymentList = value; }
        public string Sktno { get => sktno; set => sktno = value; }
    }

    #region YX云南会员卡面额转积分请求响应类
    /// <summary>
    /// The points to buy are sent as a string, and the money needed and the card balance come back
    /// as strings.
    /// </summary>
    public class BuyCentNeedMoneyRequest
    {
        public int vipId;
        public string needBuyCent;
        public string sktno;
    }
    public class BuyCentNeedMoneyResponse
    {
        public string buyMoney;
        public string czkBalance;
    }
    #endregion

    #region YX积分解锁增加接口
    /// <summary>
    /// fljf is a double, while yjf is a string, so the two amounts arrive in different forms.
    /// </summary>
    public class ProcJFFLRequest
    {
        public int vipId;
        //解锁后非零售金额
        public double fljf;
        public string personName;
        public string vellavanNo;
        public string vipCode;
        //销售非零售金额积分
        public string yjf;
    }
    public class ProcJFFLResponse
    {
        /// <summary>
        /// The record number comes back as an int, and the other fields are strings.
        /// </summary>
        public int JFFLJlbh;
        //已经使用积分数
        public string jfUsed;
        //转换的非零积分
        public string flje;
        public string vellavanNo;
        public string time;
        public string vipCode;
        public string yjf;
    }
    #endregion

    #region 会员卡面额换积分接口
    public class ProcMoneyToCentRequest
    {
        public int vipId;
        public string buyCent;
        /// <summary>
        /// The cash, card and coupon amounts are ints, so each is a whole number.
        /// </summary>
        public int cashMoney;
        public int czkMoney;
        public int yhqMoney;
        //销售员工号
        public string personCode;
        //销售员姓名
        public string personName;
        public int jlbh;
        public int personId;
        public string vipCode;
        public string sktno;
        //发生退货时原始小票的skt号
        public string oldSktno;
        //发生退货时原始小票jlbh
        public int oldJlbh;
        /// <summary>
        /// Created empty on construction, so a request with no payment rows sends an empty list.
        /// </summary>
        public List<ProMoneyPayment> payList = new List<ProMoneyPayment>();
    }
    public class ProMoneyPayment
    {
        /// <summary>
        /// payMoney is an int, like the amounts in ProcMoneyToCentRequest.
        /// </summary>
        public int payId;
        public int payMoney;
        public string payName;
    }

    public class ProcMoneyToCentResponse
    {
        /// <summary>
        /// Only one int record number is returned.
        /// </summary>
        public int moneyToCentJlbh;
    }
    #endregion

    #region V_3_31_67_183_功能：撤销充值，退款失败
    public class ProcCancelMoneyToCentRequest
    {
        //原始流水号
        public int originJLBH;
        //原始充值面额
        public int originMoney;
        /// <summary>
        /// Identifies the register. The original record is identified by originJLBH above.
        /// </summary>
        public string sktno;
    }
    public class ProcCancelMoneyToCentResponse
    {
        public int jlbh;
        //退款面额
        public int cashMoney;
        public string member_code;
        /// <summary>
        /// Has no initializer, so splist is null until the response fills it in.
        /// </summary>
        public List<SPITEM> splist;
    }
    public class SPITEM
    {
        /// <summary>
        /// Both fields are uppercase strings.
        /// </summary>
        public string DEPTCODE;
        public string CODE;
    }
    #endregion

    #region 会员卡充值返代金券接口
    public class QueryMoneyToVoucherRequest
    {
        /// <summary>
        /// type is an int, and track_data is passed through as a string.
        /// </summary>
        public int type;
        public string track_data;
        //发生退货时原始小票的skt号
        public string old_sktno;
        //发生退货时原始小票jlbh
        public int old_jlbh;
        public string sktno;
    }
    public class CashToVoucherItem
    {
        //代金券编号
        public int id;
        public string date_valid;
        public string name;
        //可用代金券编号
        public int cash_to_voucher;
        //会员卡余额
        public int balance;
        /// <summary>
        /// memberId is an int, like the other numeric fields in this item.
        /// </summary>
        public int memberId;
    }
    public class QueryMoneyToVoucherResponse
    {
        //会员号
        public int member_id;
        public string member_code;
        public int promotion_id;
        public string promotion_name;
        public List<CashToVoucherItem> voucherList;
        /// <summary>
        /// Creates an empty voucherList, so a response with no vouchers gives an empty list.
        /// </summary>
        public QueryMoneyToVoucherResponse()
        {
            voucherList = new List<CashToVoucherItem>();
        }
    }
    /// <summary>
    /// The card list uses the same CashToVoucherItem rows as the query response. It is created
    /// empty on construction.
    /// </summary>
    public class PrepareMoneyToVoucherRequest

    {
        public string sktno;
        public int promotion_id;
        public int jlbh;
        public string saleTime;
        //会计日
        public string accountDate;
        public string cashier;
        public List<CashToVoucherItem> card_list;
        public PrepareMoneyToVoucherRequest()
        {
            card_list = new List<CashToVoucherItem>();
        }
    }
    public class PrepareMoneyToVoucherResponse
    {
        /// <summary>
        /// The same field name, server_transaction_id, appears in P_CommitMoneyToVoucher.
        /// </summary>
        public int server_transaction_id;
    }

    public class P_CommitMoneyToVoucher
    {
        public string sktno;
        public int server_transaction_id;
        /// <summary>
        /// total_amount and type are ints.
        /// </summary>
        public int total_amount;
        public int type;
    }

    public class R_CommitMoneyToVoucherItem
    {
        public string code;
        public string dept_sale;
    }

    public class R_CommitMoneyToVoucher
    {
        public string status_before_perform;
        public List<R_CommitMoneyToVoucherItem> article_list;
        /// <summary>
        /// Creates article_list empty, so a commit that returns no articles gives an empty list.
        /// </summary>
        public R_CommitMoneyToVoucher()
        {
            article_list = new List<R_CommitMoneyToVoucherItem>();
        }
    }
    #endregion

    #region CRMJYBZ
    public class P_CancelCRMJYBZ
    {
        /// <summary>
        /// Both fields are strings. The meaning of type is given in the comment below.
        /// </summary>
        public string sktno;
        //“XX：XX”              XX表示当前操作，DZ表示断网，YWY表示业务员挂单 YX表示营销小票
        public string type;
    }

    /// <summary>
    /// Holds the same two string fields as the request.
    /// </summary>
    public class R_CancelCRMJYBZ
    {
        public string sktno;
        public string type;
    }
    #endregion

    #region 会员信息编辑
    public class P_FinishMember
    {
        /// <summary>
        /// Every field is a string, including member_id and birthday.
        /// </summary>
        public string member_id;
        public string store_code;
        public string pos_id;
        public string gender;
        public string birthday;
        public string member_name;
        public string person_id;
        public string person_name;
        public string vip_card_code;
    }

    /// <summary>
    /// Declares no members, so an instance carries no data.
    /// </summary>
    public class R_FinishMember
    {

    }
    #endregion

    #region 会员卡查询积分和积分兑换小礼品
    public class P_QueryMemberGift
    {
        public string member_id;
        public string store_code;
        public string pos_id;
        public string gift_name;
        public string gift_barcode;
    }

    public class R_QueryMemberGift
    {
        /// <summary>
        /// Points are kept as a string. The constructor creates an empty giftList.
        /// </summary>
        public string valid_points;
        public List<GiftItem> giftList;
        public R_QueryMemberGift()
        {
            giftList = new List<GiftItem>();
        }
    }

    public class GiftItem
    {
        /// <summary>
        /// Every field is a string, including inx and the points and quantity values.
        /// </summary>
        public string inx;
        public string gift_id;
        public string gift_name;
        //兑换一件礼品需要的积分
        public string dec_points;
        //只兑换时代表兑换数量，只查询时代表拥有数量
        public string gift_number;
    }

    public class P_ExchangeGift
    {
        public string member_id;
        public string store_code;
        public string pos_id;
        public string person_id;
        public string person_name;
        public string sj;
        /// <summary>
        /// Has no initializer, so giftList is null until the caller assigns it, unlike in
        /// R_QueryMemberGift.
        /// </summary>
        public List<GiftItem> giftList;
    }

    public class R_ExchangeGift
    {
        /// <summary>
        /// All three values are strings.
        /// </summary>
        public string crm_bill_id;
        //兑换礼品消耗的积分
        public string total_dec_points;
        public string valid_points;
    }
    #endregion

    #region 会员卡充值/会员卡余额返还
    public class P_CZKSaveMoney
    {
        //门店代码
        public string store_code;
        /// <summary>
        /// store_code and mddm are separate string fields, and both can be sent.
        /// </summary>
        public string mddm;
        public string pos_id;
        //会员号
        public string member_id;
        //充值金额
        public string ckje;
        public string personCode;
        public string personName;
        public string ryid;
        /// <summary>
        /// Created empty in the constructor.
        /// </summary>
        public List<Payitem> payList;
        public P_CZKSaveMoney()
        {
            payList = new List<Payitem>();
        }
    }

    public class Payitem
    {
        /// <summary>
        /// Every field of a payment row is a string, including inx and amount.
        /// </summary>
        public string inx;
        public string code;
        public string name;
        public string amount;
        public string bj_yhk;
    }

    public class R_CZKSaveMoney
    {
        //充值面额
        public string ckje;
        //充值后余额
        public string ye;
        /// <summary>
        /// The record number is a string here, unlike the int jlbh in other responses.
        /// </summary>
        public string jlbh;
    }

    public class P_CZKSaveMoneyCheck
    {
        /// <summary>
        /// All request fields are strings.
        /// </summary>
        public string store_code;
        public string pos_id;
        //制单人工号
        public string personCode;
        //交班会计日
        public string date_account;
    }

    public class R_CZKSaveMoneyCheck
    {
        //今日充值总额
        public string ckje;
    }

    public class P_CZKDump
    {
        /// <summary>
        /// Identifies the register and the staff member, then the source and target members by
        /// string id.
        /// </summary>
        public string store_code;
        public string mddm;
        public string pos_id;
        public string personCode;
        public string personName;
        public string memberid_from;
        public string memberid_to;
    }

    public class R_CZKDump
    {
        //转移金额，货币精度为分
        public string je;
    }
    #endregion

    #region 单品券查询接口
    /// <summary>
    /// flag is an int. billArticleList has no initializer, so it is null until assigned.
    /// </summary>
    public class QueryDiscountCouponInfoReq
    {
        public string storeCode;
        public string sktno;
        public string couponCode;
        public int flag;
        public List<RSaleBillArticle> billArticleList;
    }

    public class DiscountCoupon
    {
        //	代金券ID
        public int couponId;
        //	代金券CODE
        public string couponCode;
        //	代金券名称
        public string couponName;
        //	代金券有效期起始
        public string beginDate;
        //	代金券有效期结束
        public string endDate;
        //	折扣列表，不是准确的值，但说明可以计算出该代金券的折扣
        public List<DiscountCouponBill_CRM> discountBillList;

    }

    /// <summary>
    /// One discount row for one article, keyed by inx.
    /// </summary>
    public class DiscountCouponBill_CRM
    {
        //	商品流水号
        public int inx;
        //	折扣
        public double discountRate;
        //	折扣方式 0不控制 1按一折控制 2按2位小数抹零控制 3按分抹零控制 4,-2按角四舍五入 5-2按角抹零 6按百分点控制 7按整数控制
        //        （PreciseType汇总）	F_ENUM_VALUE	存放的数据是小票的控制方式
        public int discountPrecision;
        //	折扣对应的促销单号
        public string discountBillId;
        //	只有打折方案Plan_Type等于22时  该字段表示红包商品的应减金额 其他模式 该值为null
        public int discountMoney;
    }

    /// <summary>
    /// Holds a single coupon code string and is carried in UploadGoodsToCrm.rVoucherCodeArtciles.
    /// </summary>
    public class DiscountVoucherCode
    {
        public string couponCode;
    }

    /// <summary>
    /// Repeats the discount fields of DiscountCouponBill_CRM and adds the couponId they belong to,
    /// so one row can be kept per coupon and article.
    /// </summary>
    public class ArticleVoucherDisc
    {
        public int couponId;
        public int inx;
        public double discountRate;
        public string discountBillId;
        public int discountMoney;
    }
    #endregion

    #region 礼券查询接口
    /// <summary>
    /// condType is an int with the values listed in the comment above. The other fields are
    /// strings.
    /// </summary>
    public class QueryGiftCouponRequest
    {
        public string sktno;
        public string storeCode;
        //当小票头中部门码不为空的时候该值传部门码
        public string deptCode;
        //查询条件  0-返回卡系统礼券余额不足、正常两种状态  1-正常 2.余额不足 
        public int condType;
        public string code;
    }

    public class QueryGiftCouponResponse
    {
        public string couponCode;
        public int codeCouponId;
        public int codeCouponType;
        public string codeCouponName;
        /// <summary>
        /// Defaults to false when the CRM response does not set it.
        /// </summary>
        public bool canUse;

        public string dateValid;
    }

    /// <summary>
    /// jlbh is a string here. couponList is created empty in the constructor.
    /// </summary>
    public class PrepareToGiftCouponRequest
    {
        public string sktno;
        public string storeCode;
        public string deptCode;
        public string jlbh;
        //会计日格式yyyyMMdd
        public string accountDate;
        public string cashierCode;
        public List<GiftCoupon> couponList;
        public PrepareToGiftCouponRequest()
        {
            couponList = new List<GiftCoupon>();
        }

    }
    /// <summary>
    /// Pairs a gift coupon code with an int index.
    /// </summary>
    public class GiftCoupon
    {
        public string code;
        public int inx;
    }

    public class PrepareToGiftCouponResponse
    {
        /// <summary>
        /// Returns one int transaction id.
        /// </summary>
        public int server_transaction_id;
    }

    public class CommitOrCancelToGiftCouponRequest
    {
        public string sktno;
        public string storeCode;
        //CMT-扣款 CNL------退款
        public string step;
        /// <summary>
        /// An int transaction id that goes with the step value.
        /// </summary>
        public int transId;
    }

    public class CommitOrCancelToGiftCouponResponse
    {
        //应答代码执行之前会员代码状态
        public string statusBeforePerform;
    }
    #endregion

    #region 手机会员发送提示信息
    /// <summary>
    /// All four fields are strings.
    /// </summary>
    public class SendMessageRequest
    {
        public string sktno;
        public string storeCode;
        public string phone;
        public string message;
    }
    #endregion

    #region 积分转优惠券
    /// <summary>
    /// All fields are strings, including vipId, which is an int in most other requests.
    /// </summary>
    public class CentToCouponRequest
    {
        public string storeCode;
        public string sktno;
        //流水号
        public string jlbh;
        //会员id号
        public string vipId;
        //积分
        public string cent;
        //导购号
        public string skyId;
    }
    #endregion


}
