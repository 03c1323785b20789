/*
 * Shared numeric codes for order business types, payment interfaces, transaction, discount and
 * delivery kinds, member lookup conditions, status values and project identifiers. Several enums
 * give more than one name to the same number so that differently spelled codes resolve to one
 * value. Converting such a value back to a name with ToString returns only one of the aliases.
 * ProjectCode relies on implicit numbering from 0, while the others fix their numbers explicitly.
 */
using CommonService.PubData;
using CommonService.Utils.Db;

namespace CommonService.PubData
{
    /// <summary>
    /// 订单业务类型
    /// </summary>
    public enum OrderFunction
    {
        Default = 0, //销售
        DJD = 1,
        POS_ZC = 2,
        POS_CancleYHQ = 3,
        Presale = 4,
        POS_CancleJF = 5,
        JDSale=6,
        NOCRMSale=7,
        Receive=8,
        DATA =9,
        POS_CancleQMQ=10,
        //以下为各项目使用的业务类型，编号顺延
        DJDCreate2 = 11,
        BaoGuo = 12,
        Rebate = 13,
        WriteOff = 14,
        开单 = 15,
        退定金单 = 16,
        yingyeyuan = 17,
        QTSTPOS退配 = 18,
        QTSTPOS提配 = 19,
        Exchange = 20,
        QTSTTH = 21,
        E_xchange = 22,
        THSUBTYPEPOS = 23,
        Divertinvoice = 24,
        THSUBTYPE = 25,
        /// <summary>
        /// The next business type takes 27; reusing a number would make two types indistinguishable
        /// once stored.
        /// </summary>
        OFFLINE_SALE = 26
    }

    public enum PayItemJYType
    {
        SALE = 0,
        CANCEL = 1,
        REFUND = 2,
        QUERY = 3,
        REFUNDQUERY = 4
    }
    /// <summary>
    /// 0 正常机型支付方式；<br />
    ///1 银行卡机型；<br />
    ///2 储蓄卡机型；<br />
    ///3 纸质优惠券机型；<br />
    ///4 优惠卷机型；<br />
    ///5 预付对冲；<br />
    ///6 支票机型；<br />
    ///7 交通银行卡；<br />
    ///8 标准银联；<br />
    ///9 其他机型；<br />
    ///10 消费机型；<br />
    ///11 付款类型；<br />
    ///PRIVOLIX微信扫码对接的机型，vpayment参数传：PRIVOLIX；  PRIVOLIX_WX   PRIVOLIX_ZFB   PRIVOLIX_YSF<br />
    ///MBYZ码币易支付接口的机型，vpayment参数传：MBYZ；<br />
    /// 猫酷支付接口机型，vpayment参数传：MAOKU<br />
    ///瓜子支付机型，vpayment参数传：MELON（新增）；<br />
    ///名币email支付接口的机型，vpayment参数传：MB<br />
    ///积分券加现金                                                 PayItemType.JFBC<br />
    /// </summary>
    public enum PayItemType
    {
        /// <summary>
        /// Value 21 is unassigned, so (PayItemType)21 is an unnamed value that Enum.IsDefined
        /// rejects. DJD sits far outside the 0–25 run.
        /// </summary>
        NORMAL = 0,
        YHK = 1,
        CZK = 2,
        PAPERYHQ = 3,
        YHQK = 4,
        BMQ = 5,
        ZP = 6,
        YHKN = 7,
        YHKW = 8,
        OTHER = 9,
        FQBC = 10,              //分期补偿
        SKFS11 = 11,            //账户支付
        PRIVOLIX = 12,           //FSD POS-SKFS12  微信扫码付
        MBYZ = 13,
        MAOKU = 14,
        MELON = 15,
        MBDY = 16,
        JFBC = 17,              //SKFS17    积分券补偿
        PRIVOLIX_WX = 18,        //FSD POS-SKFS18  微信扫码付
        PRIVOLIX_ZFB = 19,       //FSD POS-SKFS19  支付宝扫码付
        SHIJIPAY = 20,          //SKFS20   银联
        PRIVOLIX_YSF = 22,       //FSD POS-SKFS22  云闪付
        PRIVOLIX_SZRMB = 23,     //FSD POS-SKFS23  数字人民币
        IEGO = 24,          //SKFS24
        KEMA = 25,
        DJD = 7571,             //订金导(属于现金)         
    }
    public enum OtherInfoType
    {
        JFFL = 0,
        FinishMember = 1,
        ExchangeGift = 2,
        GiftCoupon = 3
    }
    /// <summary>
    /// 订单类型
    /// </summary>
    public enum OrderJYLX
    {
        /// <summary>
        /// Every alias resolves to 0 or 1: Enum.Parse of "TH" gives Back = 1 and
        /// (int)OrderJYLX.KPDD is 0. ToString on 0 may yield any of the sale names.
        /// </summary>
        Sale = 0,
        Back = 1,
        //同义名：销售
        SALE = Sale,
        NORMAL = Sale,
        JYLX_SALE = Sale,
        order_xstk = Sale,
        FastTransaction = Sale,
        CREATE = Sale,
        KPDD = Sale,
        YD = Sale,
        JYLX_02 = Sale,
        //同义名：退货
        TH = Back,
        order_xsth = Back,
        BackTransaction = Back,
        JYLX_01 = Back
    }
    /// <summary>
    /// 外卖发货方式
    /// </summary>
    public enum Order_DeliveryType
    {
        ///<Summary>
        ///定金购买
        ///</Summary>
        DDGM = -2,
        /// <summary>
        /// 到店自提
        /// </summary>
        ZT = -1,
        ///<Summary>
        ///实体配送
        ///</Summary>
        SP = 0,
        ///<Summary>
        ///3分钟配送
        ///</Summary>
        PP = 1,
        ///<Summary>
        ///平台配送
        ///</Summary>
        PS = 2,
        ///<Summary>
        ///动脑加盟
        ///</Summary>
        DNJMJC = 11
    }
    /// <summary>
    /// Values run from 0 to 24, then 26 and 27; 25 is unassigned.
    /// </summary>
    public enum DiscountType
    {
        None = 0,
        FrontDiscount = 1,    //打折
        LimitSale = 2,   //限价
        BackDiscount = 3,
        DM = 4,
        Stamp = 5,
        Packet = 6,
        DecreaseDiscount = 7,   //单品满减
        CountDiscount = 8,   //件数优惠
        BuyOneFreeOne = 9,    //买一赠一
        BuyOneAddOne = 10,   //买一送X  BuyOneAddOne
        VipDiscount = 11,         //会员指定价
        SL_Discount = 12,   //商联特价
        ABC_Discount = 13,   //ABC大优惠
        XJXZ_Discount = 14,   //现价限折
        Odd_Even_Discount = 15,   //按件数单双处理
        DecreasePreferential = 16,  //交易金额减免
        GroupDiscount = 17,         //满足活动中所有商品总数才进行优惠 
        GroupXJXZDiscount = 18,
        GroupOdd_EvenDiscount = 19,
        FrontDiscount_TS = 20,
        TourGuideDiscount = 21,      //导游优惠
        GoldProcessingDiscount = 22,      //黄金加工费优惠
        DownPriceDiscount = 23,     //满减促销
        DiscountCouponDiscount = 24,    //优惠券优惠
        GroupBuyDiscount = 26,  //组合优惠
        //按ZKLX取优惠时的中文名
        前台让利 = FrontDiscount,
        全局后台折扣 = BackDiscount,
        单品减价折扣 = DecreaseDiscount,
        会员折扣 = VipDiscount,
        直接改价 = SL_Discount,
        头饰折扣 = FrontDiscount_TS,
        导购折扣 = TourGuideDiscount,
        加工费折扣 = GoldProcessingDiscount,
        优惠券 = DiscountCouponDiscount,
        /// <summary>
        /// This member is a new value, not an alias, even though it follows the alias block; the
        /// next discount type would take 28.
        /// </summary>
        XJM_PromitionDiscountType = 27,  //降价码促销
    }

    //会员消息来源
    public enum CHCZLX
    {
        /// <summary>
        /// The two Chinese names below are aliases, so parsing "海关erp" gives ERPKC = 1.
        /// </summary>
        KAB = 0,//会员卡系统
        ERPKC = 1,//ERP库存系统
        口岸办 = KAB,
        海关erp = ERPKC
    }
    public enum CH_Status
    {
        KSSD = 0,
        YSD = 1,
        YWC = 2,
        YCH = 3,
        DCH =9,
        未锁定 = KSSD,
        已锁定 = YSD,
        提交 = YWC,
        /// <summary>
        /// 提交 and SUCCESS both equal YWC = 2, so they cannot be told apart once stored.
        /// </summary>
        SUCCESS = YWC,
        已冲红 = YCH,
        待冲红 = DCH,
        //撤销锁定的原因
        WAIT_CLOSED = 10,
        CANCEL = 11,
        CancelOrderAmountPay = 12,
        提交支付超时 = 13,
        厅ERP推送订单失败 = 14
    }
    public enum ProjectCode
    {
        /// <summary>
        /// Numbers follow declaration order, so GALLEVIA is 1 and OBRANOR is 2. Inserting a name in
        /// the middle renumbers every later member, so new names go at the end to keep stored
        /// numbers valid.
        /// </summary>
        LANVEZO = 0,
        GALLEVIA,
        OBRANOR,
        TJJYB,
        SKP,
        CYRORIX,
        JLGM,
        JYSH,
        CDSLJC,
        LZHS,
        LZHSBG,
        SZSL,
        LZGM,
        FYJD,
        JCBH,
        JYJC,
        DALLETIA,
        HEBHB,
        FYSS,
        JTY,
        GARDELIX,
        KBD ,
        ALZG,
        CZDWY,
        CZDFYHC,
        SZRMSC,
        XJYH,
        HXGC,
        HZLHHS,
        RALRAREL,
        TORBENO,
        RENTETRA,
        RALLATRA,
        SYTEVO,
        OTHER,
        LT,
        GARDETEC,
        pelmeno,
        PARA00105,
        Project_DF,
        Project_HengYang,
        Project_CzDFYHC,
        Project_CZYH,
        Project_HT,
        Project_Sys,
        Project_CZ,
        Project_BOBS,
        FENRAVIA,
        OBDATIX,
        HFEXP,
        HF,
        LLHYL,
        玖玖玖,
        TONGTU,
        CQ,
        NOVIP,
        VELROVIA,
        SZGX,
        Enterprise,
        Personal,
        UNPLATFORM,
        ZQHOP,
        SSL,
        dianjingdian,
        BHZX,
        YZNZ,
        ZHST,
        yz,
        zt,
        jd,
        N,
        quavolio,
        LanbeRix,
        PelraLin,
        HaveParkService,
        CyteLor,
        FZHX,
        JMRH,
        KILALA,
        MQZAL,
        QZWH,
        WYHH,
        Diverting,
        GGWL,
        WTKJ,
        GD,
        HX,
        HB,
        BWY,
        X,
        NCR_XM_JS_JSL,
        NCR_XM_JX_BLHX,
        NCR_XM_HZ_STYX,
        CRM,
        Chevron,
        HuzhuTc,
        ZZLY,
        Hzty,
        ZB,
        MK,
        FENNOLOR,
        CYRERIO_BG,
        CJWLYY,
        Caldaria,
        IXRATIX_ZDY,
        FENNOLOR_YY,
        CYRERIO,
        BREAD,
        ElveTra,
        Quareren,
        Caldanex,
        TGJH,
        花王,
        GM,
        LANSAZO,
        jallelix,
        dalvaren,
        qualenor,
        dlys,
        TT,
        BLGZ,
        JxxmAi,
        ZSSHang,
        HNJYS,
        JYJM,
        gangzhou,
        jiameng,
        /// <summary>
        /// Obranor is a separate member from OBRANOR because enum names are case-sensitive, so the
        /// two carry different numbers.
        /// </summary>
        Obranor,
        HNKABFIRST,
        YF24,
        YF8,
        YF11,
        YF1,
        YF2
    }
    /// <summary>
    /// CRM渠道
    /// </summary>
    public enum CrmChannel
    {
        /// <summary>
        /// NOCRM lies below Default, so a check such as value &gt; 0 leaves out both NOCRM and
        /// Default.
        /// </summary>
        NOCRM = -1,
        Default = 0,
        SJCRM = 1,
        MaoKuCRM=2,
        MoBoYunZhouCRM=3,
    }
    //会员登录条件，条形码，卡号，手机号，身份证号
    public enum CrmCondType
    {
        SK=0,
        SCANCODE=1,
        CARDNO=2,
        PHONE = 3,
        IDNO = 4,
        FACEID = 5,
        UNIONID = 6,
        ZFBID=7,
        OPENID = 8,
        /// <summary>
        /// VIPID stands apart at 99; values 9 to 98 are unassigned.
        /// </summary>
        VIPID =99
    }
    public enum SPXX_STATUS
    {
        SPXXZT_NORMAL=0,
        SPXXZT_WSH=1,//未审核
        SPXXZT_TAOTAI=2,//淘汰
        SPXXZT_XP=3,//暂时性停
        SPXXZT_ZT=4,//暂停
        SPXXZT_ZZ=5,
    }
    public enum TABLE_STATUS
    {
        KZ = 0,
        JC = 1,
        ZT = 2,
        /// <summary>
        /// Values 3 to 7 are unassigned between ZT and YD.
        /// </summary>
        YD = 8,
        TY = 9
    }
}
