/*
 * Declares the data shapes for a point-of-sale service's requests and replies. Request classes are
 * prefixed P_ and reply classes R_, with small item types that fill their lists, grouped by
 * feature: login, version and configuration, card and coupon lookups, catering tables and dishes,
 * daily report, stocktaking, category and goods search, region lookup, offline sync, cashier
 * handover, payment, return reasons and videos. There is no logic beyond storage; the only code is
 * constructors and field initializers that create empty lists, plus the default strings set in
 * PosO2OResponse_wx. Many requests inherit BaseRequest and so carry the till number sktno and
 * storeCode without declaring them, while a few repeat those two fields themselves. A list that no
 * constructor or initializer creates starts as null, so code that adds to it must create it first.
 */
using CommonService.CrmData;
using static CommonService.Utils.Common.ConfigData;
using System;
using System.Collections.Generic;

namespace CommonService.PubData
{
    #region --------------------------------------------公共数据格式--------------------------------------------

    /// <summary>
    /// Holds one payment, query or refund reply for the wx channel as plain strings behind trivial
    /// properties. It carries the single-refund fields and, for replies that describe several
    /// refunds, a set of per-refund lists.
    /// </summary>
    public class PosO2OResponse_wx
    {
        private string return_code;   //返回结果
        private string result_code;   //返回结果
        private string return_msg;   //返回消息
        private string err_code;   //错误代码
        private string err_code_des;   //错误代码描述
        private string code_Url;   //二维码链接
        private string openid;
        /// <summary>
        /// Money here, as in the other amount fields of this class, is kept as text. The
        /// constructor gives each amount field "0" instead of "", so a numeric parse of an amount
        /// that was never filled yields zero rather than failing on an empty string.
        /// </summary>
        private string total_fee;
        private string coupon_fee;
        private string transaction_id;
        private string out_trade_no;
        private string payTime;
        private string trade_state;
        private string out_refund_no;
        private string refund_id;
        private string refund_fee;
        private string coupon_refund_fee;
        /// <summary>
        /// Refund_count is not given a default by the constructor, unlike the other scalar fields,
        /// so it reads null until something sets it.
        /// </summary>
        private string refund_count;

        /// <summary>
        /// Each of these six lists describes refunds one entry per refund, going by their comments.
        /// Nothing in this class keeps their lengths equal, so code reading entry i of one list
        /// must check the others have an entry i as well.
        /// </summary>
        private List<string> out_refund_nos;//退款批次号单号
        private List<string> refund_channels;//退款渠道（ORIGINAL-原路退款;BALANCE-退回到余额）
        private List<string> refund_fees;//申请退款金额
        private List<string> refund_ids;//微信流水号
        private List<string> coupon_refund_fees;//优惠券退款金额
        /// <summary>
        /// Although the existing comment calls it an amount, this list sits among the per-refund
        /// fields and is named as a status; keep it in step with the other refund lists.
        /// </summary>
        private List<string> refund_status;//退款金额

        private string promotion_detail;                    //代金券信息

        public string Return_code
        {
            get => return_code;
            set => return_code = value;
        }

        public string Result_code
        {
            get => result_code;
            set => result_code = value;
        }

        public string Return_msg
        {
            get => return_msg;
            set => return_msg = value;
        }

        public string Err_code
        {
            get => err_code;
            set => err_code = value;
        }

        public string Err_code_des
        {
            get => err_code_des;
            set => err_code_des = value;
        }

        public string Code_Url
        {
            get => code_Url;
            set => code_Url = value;
        }

        public string Openid
        {
            get => openid;
            set => openid = value;
        }

        public string Total_fee
        {
            get => total_fee;
            set => total_fee = value;
        }
        public string Coupon_fee
        {
            get => coupon_fee;
            set => coupon_fee = value;
        }
        public string Transaction_id
        {
            get => transaction_id;
            set => transaction_id = value;
        }
        public string Out_trade_no
        {
            get => out_trade_no;
            set => out_trade_no = value;
        }
        public string PayTime
        {
            get => payTime;
            set => payTime = value;
        }
        public string Trade_state
        {
            get => trade_state;
            set => trade_state = value;
        }

        public string Out_refund_no
        {
            get => out_refund_no;
            set => out_refund_no = value;
        }

        public string Refund_id
        {
            get => refund_id;
            set => refund_id = value;
        }

        public string Refund_fee
        {
            get => refund_fee;
            set => refund_fee = value;
        }

        public string Coupon_refund_fee
        {
            get => coupon_refund_fee;
            set => coupon_refund_fee = value;
        }

        public string Refund_count
        {
            get => refund_count;
            set => refund_count = value;
        }

        public List<string> Out_refund_nos
        {
            get => out_refund_nos;
            set => out_refund_nos = value;
        }

        public List<string> Refund_channels
        {
            get => refund_channels;
            set => refund_channels = value;
        }

        public List<string> Refund_fees
        {
            get => refund_fees;
            set => refund_fees = value;
        }

        public List<string> Refund_ids
        {
            get => refund_ids;
            set => refund_ids = value;
        }

        public List<string> Coupon_refund_fees
        {
            get => coupon_refund_fees;
            set => coupon_refund_fees = value;
        }

        public List<string> Refund_status
        {
            get => refund_status;
            set => refund_status = value;
        }

        public string Promotion_detail      //代金券信息
        {
            get => promotion_detail;
            set => promotion_detail = value;
        }

        /// <summary>
        /// Creates all six refund lists empty, so callers can Add to them straight away, and puts
        /// every text field in a known state. Identifiers and messages start as "", while the four
        /// amount fields (Total_fee, Coupon_fee, Refund_fee, Coupon_refund_fee) start as "0".
        /// </summary>
        public PosO2OResponse_wx()
        {
            Out_refund_nos = new List<string>();
            Refund_ids = new List<string>();
            Refund_channels = new List<string>();
            Refund_fees = new List<string>();
            Coupon_refund_fees = new List<string>();
            Refund_status = new List<string>();

            Return_code = "";
            Result_code = "";//返回结果
            Return_msg = "";//返回消息，申请失败时的错误信息 
            Err_code = "";
            Err_code_des = "";
            Code_Url = "";
            Openid = "";
            Total_fee = "0";
            Coupon_fee = "0";
            Transaction_id = "";
            Out_trade_no = "";
            Trade_state = "";
            Out_refund_no = "";
            Refund_id = "";
            Refund_fee = "0";
            Coupon_refund_fee = "0";
            PayTime = "";
            // The backing field is set directly here rather than through Promotion_detail; because
            // the property is a plain pass-through, the effect is the same.
            promotion_detail = "";
        }
    }

    /// <summary>
    /// Holds one promotion text and ten untyped spare slots, other1 to other10, all plain public
    /// strings with no defaults, so each reads null until assigned.
    /// </summary>
    public class AddtionData
    {
        public string promotion;            //代金券信息
        public string other1;
        public string other2;
        public string other3;
        public string other4;
        public string other5;
        public string other6;
        public string other7;
        public string other8;
        public string other9;
        public string other10;
    }

    /// <summary>
    /// Describes one row of a wx transaction statement. Every value, including money, rates and
    /// times, is held as text, so any arithmetic on it needs an explicit parse first.
    /// </summary>
    public class WXDetail
    {
        public string tradeTime;                //交易时间 yyyy-MM-dd HH24:mi:ss
        public string publicAccount;            //公众账号ID
        public string merchantNo;               //商户号
        public string subMerchantNo;            //子商户号
        public string deviceNo;                 //设备号
        public string wxOrderNo;                //微信流水号
        public string merchantOrderNo;          //商户系统内部的订单号 传入：out_trade_no
        public string userNo;                   //用户标识 传入：openid
        public string tranType;                 //交易类型
        public string tranStatus;               //交易状态
        public string payingBank;               //付款银行
        public string moneyType;                //标价币种
        public string totalMoney;               //交易金额
        public string luckyMoneyCompany;        //红包金额
        public string wxBackOrderNo;            //微信退款单号
        public string merchantBackOrderNo;      //商户退款单号
        public string backMoney;                //退款金额
        public string backLuckyMoneyCompany;
        public string backType;                 //退款类型
        public string backStatus;               // 退款状态
        public string merchantName;             //商户名称 传入：body
        public string merchantData;             //商户订单提交时传入的备注信息 传入：attach
        public string serviceCharge;            //服务费
        public string tranRate;                 //费率
    }

    #endregion

    #region  ---------------公共方法部分---------------
    /// <summary>
    /// Base for many requests in this file: deriving from it gives a request the till number and
    /// store code. Some requests, such as P_VERSION, P_MONITOR and P_ChangePassWord, declare those
    /// fields themselves instead of inheriting them.
    /// </summary>
    public class BaseRequest
    {
        public string sktno;        //收款机号
        public string storeCode;    //门店编码(查询商品用到 原来写在store中 需改为本属性)
    };
    /// <summary>
    /// Start-up request. version and terminalNo travel together with the inherited sktno and
    /// storeCode.
    /// </summary>
    public class P_Init : BaseRequest
    {
        public string version;  //最低版本号
        public string terminalNo;  //终端号
    }

    /// <summary>
    /// Start-up reply. It echoes sktno and storeCode rather than inheriting BaseRequest, and
    /// databaseTime is the same kind of value the heartbeat reply returns.
    /// </summary>
    public class R_Init
    {
        public string sktno;        //收款机号
        public string storeCode;    //门店编码(查询商品用到 原来写在store中 需改为本属性)
        public string token;        //token 可为后续的其余接口提供安全保障，暂时没有用
        public string databaseTime; //数据库时间
    };

    #endregion

    #region  ---------------1、POS登录交易部分---------------

    /// <summary>
    /// Password change request. It sends old_password and password side by side together with who
    /// is asking (personCode and personId) and where (storeCode and sktno).
    /// </summary>
    public class P_ChangePassWord
    {
        public string old_password;
        public string password;
        public string personCode;
        public string personId;
        public string storeCode;
        public string sktno;
    }
    /// <summary>
    /// Identifies a booking to cancel only by its bookNo, which is the same number TableReserve
    /// carries.
    /// </summary>
    public class P_CancelReserveTable
    {
        public string bookNo;
    }

    /// <summary>
    /// Booking request for a table, where id is the table and shopid the catering shop.
    /// TableReserve derives from this class, so every stored booking also carries these six fields.
    /// </summary>
    public class P_ReserveTable 
    {
        public int shopid;
        public string name;
        public string phone;
        public string beginTime;
        public int id;
        public int mealsCount;
    }

    /// <summary>
    /// Asks for a change of a table's status, where id and shopid pick the table. The status values
    /// are the ones TABLE documents: 0 idle, 1 busy, 2 booked.
    /// </summary>
    public class P_CHAGNETABLE
    {
        public int id;
        public int shopid;
        public int status;
    }

    /// <summary>
    /// Monitoring request that repeats sktno and storeCode instead of inheriting BaseRequest, and
    /// adds version, personId and mac.
    /// </summary>
    public class P_MONITOR
    {
        public string sktno;
        public string storeCode;
        public string version;
        public int personId;
        public string mac;
    }
    /// <summary>
    /// Person lookup request. needGoodsList is an int flag, not a bool.
    /// </summary>
    public class P_Person : BaseRequest
    {//注意有权限的店员信息必须获取
        public int personId;	//人员ID
        public string personCode;	//人员CODE
        public int needGoodsList;		//是否需要获取不知CODE对应的人员有权限的商品列表
        public string personType;	//人员类型
    }

    /// <summary>
    /// Person reply. goodsList has no initializer and stays null unless filled; a reply is only
    /// expected to carry it when the request set needGoodsList.
    /// </summary>
    public class R_Person
    {
        public int personId;        //人员ID
        public string personCode;   //人员代码
        public string personName;   //人员姓名
        public int personDeptId;   //人员部门
        public string personDeptCode;
        public string personDeptName;
        public string shopId;
        public List<BaseGoods> goodsList;       //有权限的商品列表
    }
    #endregion

    #region  ---------------2、获取配置信息部分---------------
    /// <summary>
    /// Version check request. It declares its own sktno and storeCode rather than deriving from
    /// BaseRequest.
    /// </summary>
    public class P_VERSION
    {
        public string sktno;        //收款机号
        public string storeCode;    //门店编码(查询商品用到 原来写在store中 需改为本属性)
        public string version;        //最低版本号
    }

    /// <summary>
    /// Update reply: files lists what to download and videoList the video files. Both lists are
    /// created empty here, so a reply with nothing to update still has two empty lists and not
    /// nulls.
    /// </summary>
    public class R_VERSION
    {
        public List<R_VIDEO> videoList;
        public List<VERSION> files;
        public R_VERSION()
        {
            files = new List<VERSION>();
            videoList = new List<R_VIDEO>();
        }
    }

    /// <summary>
    /// One downloadable file. url, user and password give the download location and the login for
    /// it, while version names the folder the file goes into on the till.
    /// </summary>
    public class VERSION
    {
        public string url;
        public string user;
        public string password; 
        public string version; //版本号
        public int inx;
        public string filename; //文件名。POS端下载到pos_okpay目录\版本号\files下
        public int lx;
    }

    #endregion

    #region  ---------------4、获取公共数据信息部分：工号信息、刷卡卡信息、会员卡信息、优惠券信息等---------------
    /// <summary>
    /// Card request whose type decides the action: M for a query, X for a use-count increase and Z
    /// for undoing one. orderNo matters only for X, going by its comment.
    /// </summary>
    public class P_GLK : BaseRequest
    { 
        public string cardNo;	//卡号，根据卡号查询时传入
        public string type;		//M-查询，X-使用次数增加（小票打印时用的接口），Z-次数增加取消(已打印小票时打退货小票)
        public string orderNo; //交易单号，仅X类型查询时有效
        public int czlx;
        public string personCode;   //人员代码（导游卡保存时记录的人员）
    }

    /// <summary>
    /// Card reply. The return and discount limits are counts held as text, with separate one-order
    /// and running-total values. Neither list is created here, so either may be null when a card
    /// has no rows of that kind.
    /// </summary>
    public class R_GLK
    {
        public string cardNo;	            //卡号
        public string name;	                //卡名
        public string cxdbh;                //促销代编号
        public string returnLimitAmount_One;    //单笔退货次数
        public string returnLimitAmount_Total;  //累积退货次数
        public string discountLimitAmount_One;  //单笔折扣次数
        public string discountLimitAmount_Total; //累积折扣次数
        public List<GLK_ZKL> glkZklList;   
        public List<GLK_THBM> glkTHBMList;
    }

    /// <summary>
    /// One department entry for the card's return rules, identified both by deptid and by deptCode.
    /// </summary>
    public class GLK_THBM
    {
        public int deptid;
        public string deptCode;         //不根据不退货编码控制
        public int inx;
    }

    /// <summary>
    /// Maximum discount rate for one department under a contract number hth. spfl is kept only for
    /// shape; its comment marks it as retired.
    /// </summary>
    public class GLK_ZKL
    {
        public int deptid;             //不知代ID
        public string spfl;             //商品分类（已作废）
        public double zkl;             //最高折扣率
        public int hth;               //合同号
    }
    #endregion
    #region  ---------------5、餐饮部分：桌台信息、菜点信息、餐饮口味---------------
    /// <summary>
    /// Catering table with its current status and the bookings already made for it.
    /// tableReserveList is created empty, so a table with no bookings has an empty list rather than
    /// null.
    /// </summary>
    public class TABLE
    {
        public int id;	//主键ID
        public int shopid;		//餐饮店铺
        public string name;  //桌台名称
        public int size;		//可容人数
        public int status;		//状态。可能值： 0-闲 1-忙 2-预定
        public List<TableReserve> tableReserveList;        //已预定的桌台信息
        public TABLE()
        {
            tableReserveList = new List<TableReserve>();
        }
    }

    /// <summary>
    /// Stored booking. It inherits the booking request fields and adds the booking time, the
    /// booking number used by P_CancelReserveTable, and its own status, where 0 means about to be
    /// booked and 1 means booked.
    /// </summary>
    public class TableReserve:P_ReserveTable
    {
        public string bookTime;         //预定时间
        public string bookNo;           //预定单号
        public int status;              //0:准备预定  1:已预定  
    }
    #endregion

    #region  ---------------10、心跳发现部分:现阶段只是获取数据库更新时间---------------
    /// <summary>
    /// Heartbeat reply, which carries only the database time.
    /// </summary>
    public class R_HeartBeat
    {
        public string databaseTime; //数据库时间
    }

    #endregion

    #region  ---------------收款员登录---------------

    /// <summary>
    /// Cashier login request. It adds the credentials, mac address, version and authorisation code
    /// to the inherited sktno and storeCode, along with pageSize and ddly for order lookups.
    /// </summary>
    public class P_LoginInfo : BaseRequest
    { //下行POS心跳用于pos_okne.ini里面对已经连接的不打印   
        public string personCode;        //用户名
        public string password;         //密码
        public int personID;		        //人员代码
        public string mac;		        //Mac地址
        public string version;	        //版本号
        public string anthCode; //授权码
        public int pageSize;	//订单查询每页数量
        public string ddly;    //订单来源
    }

    /// <summary>
    /// Login reply. It inherits everything in LoginData and adds the maximum cashier discount, the
    /// licensed shop name and code, a contract number and the booking date jzrq.
    /// </summary>
    public class R_LoginInfo : LoginData
    {
        public string maxCashierDiscountRate;	//除VIP折扣外的最大折扣率
        public string shopName;                     //门店受权名称
        public string shopCode;                     //门店受权编码
        public string hth;                          //海淘合同号
        public string jzrq;                         //记账日期
    }

    /// <summary>
    /// Bundle of all data a till receives at login: cashier identity, configuration, people, goods,
    /// category tree, payment methods, tax-free settings, countries, permissions, goods handover,
    /// tables, shortcut keys and interface parameters.
    /// </summary>
    public class LoginData
    {    
        public string cashierCode;
        public int cashierId;
        public string cashierName;
        public string cashierDeptCode;
        public string cashierDeptId;
        public string cashierDeptName;
        public int shopId;
        public List<ConfigInfo> configs;
        public List<BasePerson> personList;
        public List<BaseGoods> goodsList;
        public List<R_GoodsCategoryInfoQuery> spflList;
        public List<BasePay> payList;
        public List<FREETAX_ConfigInfo> freetax_configs;
        public List<COUNTRY> countryList;
        public List<permissionsItem> permissionsList;
        public List<spjxItem> spjxList;//收款员商品交接
        public List<TABLE> tableList;//桌台
        /// <summary>
        /// vellavan is the one member the constructor leaves unset, so it stays null until
        /// assigned.
        /// </summary>
        public VELLAVAN vellavan;
        public List<KBConfig> KBConfigs;
        public List<InterfaceParamBase> interfaceParamBases;
        
        /// <summary>
        /// Creates every list member empty, so a login with no rows of a kind yields an empty list;
        /// the single vellavan object is the only member not created.
        /// </summary>
        public LoginData()
        {
            configs = new List<ConfigInfo>();
            personList = new List<BasePerson>();
            goodsList = new List<BaseGoods>();
            payList = new List<BasePay>();
            freetax_configs = new List<FREETAX_ConfigInfo>();
            countryList = new List<COUNTRY>();
            permissionsList = new List<permissionsItem>();
            spflList = new List<R_GoodsCategoryInfoQuery>();
            spjxList = new List<spjxItem>();
            tableList = new List<TABLE>();//桌台
            KBConfigs = new List<KBConfig>();
            interfaceParamBases = new List<InterfaceParamBase>();
        }
        /// <summary>
        /// Nested type, named LoginData.KBConfig from outside this class. Each entry ties a
        /// functionId and functionName to a combinationKey and its display name.
        /// </summary>
        public class KBConfig
        {
            public string vkID;
            public string vkName;
            public string functionId;
            public string functionName;
            public string combinationKey;
            public string combinationKeyName;
        }
    }

    /// <summary>
    /// Member card reply shared by several card kinds. Its bool flags decide what the card may be
    /// used for, and discType chooses between normal discount (0) and limited discount (1).
    /// </summary>
    public class R_QueryVipCard
    {//查询会员卡，会员卡通用信息，包括储值卡，积分卡，现金券，优惠券，不参与折扣...
        public int cardId;	            //卡ID
        public string cardCode;	                //卡号
        public string vipName;	                //名字
        public int cardTypeId;		    //类型
        public string cardTypeName;	                //类型
        public bool canCent;		        //可否用积分
        public bool canOwnCoupon;		    //可否用优惠券
        public bool canDiscount;		    //是否打折
        public int discType;	        //0 正常打折，1 有限制折扣

        public bool canReturn;//是否可退

        /// <summary>
        /// Points are held as double, whereas money on other replies here is held as text.
        /// </summary>
        public double validCent;	        //可用积分
        public double yearCent;	            //年积分
        public double stageCent;	        //阶段积分
        public int sexType;	            //0女,
        public string mobile;	                //手机(共用)
        public string hello;	                //生日
        public string cardDateValid;	        //有效日期
    }

    /// <summary>
    /// Coupons of one member plus the payment limits that apply to them. payableAllAmount is the
    /// total that can be paid across all coupons, held as text. Both lists are created empty.
    /// </summary>
    public class R_QueryVipCoupon
    {
        public int vipId;	    //VIP ID
        public string vipCode;	        //VIP 卡号
        public string payableAllAmount;	//总可付款金额（所有优惠券）
        public List<Coupon> couponList;
        public List<CouponPayLimit> payLimitList;

        public R_QueryVipCoupon()
        {
            couponList = new List<Coupon>();
            payLimitList = new List<CouponPayLimit>();
        }
    }

    /// <summary>
    /// Coupon counts for one member, split three ways: usable (couponList), invalid and used. All
    /// three lists are created empty.
    /// </summary>
    public class R_QueryVipCouponCount
    {
        public int vipId;	    //VIP ID
        public string vipCode;	        //VIP 卡号
        public double validCent;
        public List<Coupon> couponList;
        public List<Coupon> invalid_couponList;
        public List<Coupon> used_couponList;

        public R_QueryVipCouponCount()
        {
            couponList = new List<Coupon>();
            invalid_couponList = new List<Coupon>();
            used_couponList = new List<Coupon>();
        }
    }

    /// <summary>
    /// Coupons still waiting to be issued to a member. The list is created by its initializer, so
    /// it is empty rather than null on a new object.
    /// </summary>
    public class R_QueryWaitCoupon
    {
        public int vipId;	    //VIP ID
        public string vipCode;	        //VIP 卡号
        public List<SaleMoneyLeftWhenPromCalc> waitCouponList = new List<SaleMoneyLeftWhenPromCalc>();
    }

    /// <summary>
    /// Stored-value card reply; balance and bottom are doubles. cardTypeId is needed again later
    /// when topping the card up, going by its comment.
    /// </summary>
    public class R_QueryCashCard
    {
        public int cardId;	            //卡ID
        public string cardCode;	                //卡号
        public int cardTypeId;	        //类型，充值时需传入
        public double balance;	            //卡内金额
        public double bottom;	            //从充值值时计算,到现金券的最低的值（未实现）
        public string cardDateValid;	        //有效日期
    }

    /// <summary>
    /// Coupon codes about to be redeemed, together with limits on payment methods. Both lists are
    /// created by their initializers.
    /// </summary>
    public class R_QueryCouponCode
    {
        public int vipId;	    //VIP ID
        public string vipCode;	        //VIP 卡号
        public string payableAllAmount;	//总可付款金额（所有优惠券）
        public List<CodeCoupon> coupons = new List<CodeCoupon>();//准备抵扣的优惠码对象
        public List<CodeCouponPayLimit> codeCouponPaylimit = new List<CodeCouponPayLimit>();//支付方式限制
    }
    #endregion

    #region  ---------------12、打印部分---------------
    /// <summary>
    /// Print request. tplName picks the template and orderno the order to print.
    /// </summary>
    public class P_Print : BaseRequest
    {
        public string tplName;           //模板名称（销售单：XSD，支付单：ZFD）
        public string orderno;
    }

    /// <summary>
    /// Print reply. printList is a single string, not a collection, so whatever holds several print
    /// items must be split out of that text.
    /// </summary>
    public class R_Print
    {
        public string printList;         //打印信息列表
    }

    #endregion

    #region  ---------------16、日结部分---------------
    /// <summary>
    /// Daily close request. bj chooses the action: 0 query, 1 reprint, 2 print. czkSaveMoney set to
    /// "1" asks for the stored-value top-up total; left empty, it is not handled.
    /// </summary>
    public class P_Report : BaseRequest
    {
        public string orderFunction;    //日结类型：1，平台商操作后；2，直连POS操作后
        public int personId;
        public int bj;	        //报表类型        0-日结查询    1-日结重印   2-日结打印   all-全部(日结查询返回当天报表)
        public string jzrq;
        public string storeId;  //统计门店，只有平台处取报表，并且all为0时有效
        public string personCode;
        public string ddly; //0销售、1退货
        public int splitDJD;
        public string czkSaveMoney;             //是否查询储值卡储值，1-储值总额，空-不处理
        public string shopId;// PC日结查询 加此字段
    }

    /// <summary>
    /// Daily close reply. It derives from BaseRequest, so it also carries sktno and storeCode.
    /// Totals are text and counts are int, in three families: regular orders, deposit orders (_DJD)
    /// and self-pickup orders (_PreSale), each with a sale and a return pair.
    /// </summary>
    public class R_Report : BaseRequest
    {
        public int reportType;          //报表类型    0 日结查询  1 日结重印 结账单整包打印

        public string total_sale;       //正单总额
        public int count_sale;      //正单笔数
        public string total_back;       //退单总额
        public int count_back;      //退单笔数

        public string total_sale_DJD;       //正单总额（订金单）
        public int count_sale_DJD;      //正单笔数（订金单）
        public string total_back_DJD;       //退单总额（订金单）
        public int count_back_DJD;      //退单笔数（订金单）        

        public string total_sale_PreSale;       //正单总额（自提单）
        public int count_sale_PreSale;      //正单笔数（自提单）
        public string total_back_PreSale;       //退单总额（自提单）
        public int count_back_PreSale;      //退单笔数（自提单）    

        public List<ReportGroup> reportGroupList;   //报表分组列表-[按大类、品牌、商品]
        public List<ReportGWZX> reportGWZXList;   //报表岗位中心列表-[岗位统计]
        public List<ReportPay> reportPayList;       //报表支付列表
        public List<ReportPay> reportPayList_czkSaveMoney;       //报表支付列表
        /// <summary>
        /// The constructor creates this list, reportPayList_czkSaveMoney and the group, post, pay
        /// and cashier lists. The two deposit lists below (_DJDCreate and _DJDCancel) are not
        /// created and start as null.
        /// </summary>
        public List<ReportPay> reportPayList_DJD;       //报表支付列表-订金单
        public List<ReportPay> reportPayList_DJDCreate;     //报表支付列表-订金单冲减
        public List<ReportPay> reportPayList_DJDCancel;     //报表支付列表-订金单退订

        public List<Repor_Casher> reportCashersList;     //报表收银员列表
        /// <summary>
        /// These three members are typed as object, so their content has no fixed shape here. The
        /// constructor sets two of them, posbbrbxpt and posbbrbnr, to a bare new object; spxsjl
        /// stays null.
        /// </summary>
        public object posbbrbxpt;//pos报表日报信息头部
        public object posbbrbnr; //点击某个大类查询出的单品销售记录
        public object spxsjl;//商品销售记录
        public string cashierCode;      //核销，POS收银员登录用到
        public int cashierId;
        public string cashierName;      //核销，POS收银员登录用到
        public R_Report()
        {
            reportGroupList = new List<ReportGroup>();
            reportGWZXList = new List<ReportGWZX>();
            reportPayList = new List<ReportPay>();
            reportCashersList = new List<Repor_Casher>();
            reportPayList_czkSaveMoney = new List<ReportPay>();
            reportPayList_DJD = new List<ReportPay>();
            posbbrbnr = new object();
            posbbrbxpt = new object();
        }
    }

    #endregion

    #region  ---------------26、库存盘点 ---------------
    /// <summary>
    /// Stocktake request. type picks the action: M query, W modify, C confirm and save. bj and jsbj
    /// are 0/1 flags for finished counting and finished settlement. goodList is not created here.
    /// </summary>
    public class P_Inventory
    {
        public string lsh;         //机打盘点单号，客户端产生
        public string sktno;
        public string personId;
        public string type;        //查询只传M，修改为W，确认存盘为C
        public string storeId;    //门店ID
        public int bj;            //门店完成标记：0 正常   1 完成盘点 
        public int jsbj;			// 0没完成结算	1完成结算
        public List<InventoryGoods> goodList;//盘点商品列表
    }

    /// <summary>
    /// One counted item. Its count is held as text.
    /// </summary>
    public class InventoryGoods
    {
        public int inx;
        public string id;
        public string count;
        public string spfl;		//商品分类
    }

    #endregion

    #region  ---------------9、(餐柜)商品分类查询部分---------------

    /// <summary>
    /// Common base for a category node, a sub-category and a goods-by-category reply. All three
    /// carry shopId, name, type (C, P or T) and the typeId that belongs to that type.
    /// </summary>
    public class GoodsCategoryInfoBase
    {

        public int shopId;	//门店ID

        public string name;	        //门店名称
        public string type;	        //类型 C-餐厅，P-商品，T-自提柜
        public string typeId;	    //匹配类型的ID

        public string typeName;  
    }

   /// <summary>
   /// Category query request. categoryLevel picks level 1 or level 2, and subCategory and isFood
   /// are int flags. Passing shopId changes the query to tables of that shop and leaves out
   /// subCategoryList, going by its comment.
   /// </summary>
   public class P_GoodsCategoryInfoQuery:BaseRequest
    {
        public string deptId;//备注:餐饮对应餐厅为，41
        public string storeId;	//门店ID,可不传，暂无
        public int pageNo;
        public int pageSize;
        public int categoryLevel;//查询 1级还是2级目录  1 一级目录,2 二级目录
        public int subCategory;	//传入subCategory=true，则查询出subCategoryList
        public string type;		//传入P：查询商品，传入C时，查询厨房
        public int shopId;		//传入shopId时，查询门店下的桌台，忽略typeId，结果不返回subCategoryList
        public string tableNo;//桌号：需要取自提柜时间可传入桌号，由平台计算
        public int isFood; //是否是餐饮商品目录查询。1：餐饮目录，  null或者非1都是普通目录查询
    }

   /// <summary>
   /// Root category node. It holds its sub-categories and the brands under that root, but neither
   /// list is created here.
   /// </summary>
   public class R_GoodsCategoryInfoQuery: GoodsCategoryInfoBase
    {
        public List<R_SubCategoryInfoQuery> subCategoryList; //对时店铺分类应的门店商品根目录下的商品子目录  
        public List<TradeMark> tradeMarkList;   //根目录下的对应品牌
    }

    /// <summary>
    /// Sub-category node that carries its own brand list, so brands can be read at either level of
    /// the tree.
    /// </summary>
    public class R_SubCategoryInfoQuery : GoodsCategoryInfoBase
    {
        public List<TradeMark> tradeMarkList;
    }
    /// <summary>
    /// Brand reference as an id and name pair. Its tradeMarkId is the value that goods queries send
    /// back to filter by brand.
    /// </summary>
    public class TradeMark
    {
        public string tradeMarkId; //品牌ID
        public string tradeMarkName; //品牌名称
    }
    #endregion

    #region ---------------获取档口 厨房分单分类---------------
    public class KCDD
    {//每个档口的商品
        public string fdmc;
        public int deptid;
    }
    public class SHLX
    {//餐厅分类 重量 x
        public string name;    
        public string money;    //每份菜品数量
    }
    public class AZQY
    {//安装区域
        public string id;
        public string name;
    }
    public class AZFS
    {//安装方式
        public string id;
        public string name;
    }
    public class SHSD
    {//上桌速度
        public string id;
        public string name;
    }
    #endregion

    #region ---------------获取餐饮分类的商品数据暂无接口接入---------------
    public class CYFL
    {
        public int flid;//分类id
        public string name;//分类名称
        public List<CyGood> goodsList;
        public CYFL()
        {
            goodsList = new List<CyGood>();
        }
    }
    public class CyGood
    {
        public int spid;
        public string name;
        public string price;
        public string pictureUrl;
        public List<Flavor> flavorList;
        public CyGood()
        {
            flavorList = new List<Flavor>();
        }
    }
    public class Flavor//口味
    {//口味名字 id
        public int id;
        public string name;
    }
    public class SHFS
    {//上菜方式
        public int id;
        public string name;
        public string thsx;//摆盘顺序
        public string chfs;//冲菜方式
        public string wlsx;//物料顺序
    }
    #endregion

    #region  ---------------8、商品分类商品查询部分---------------
    /// <summary>
    /// Goods-by-category request. deptId comes from the category query that ran before it. type
    /// must match the type used in that earlier call, and shopId and typeId are used only when
    /// fetching tables.
    /// </summary>
    public class P_CategoryGoodsInfo : BaseRequest
    {
        public string deptId;//分类ID(获取大类，子类，前一个函数传过来)
        public string deptCode;//部门代码
        public string storeId;//门店ID,可不传，暂无
        public int pageNo;
        public int pageSize;
        public int shopId;       //门店ID(获取桌台传)
        public string type; //大类传入P：查询商品，传入C时，查询厨房；子类跟前面函数传的类型对应
        public string typeId;       //桌台分类ID(获取桌台传)
        public string sortKeyword; //目前支持按 名称、价格、设备编号排序   ps:用在销售单据里面查询
        public string sortType;//排序方式,DESC 降序,ASC 正序 ps:用在销售单据里面查询
        public string tradeMarkId;//品牌,ID  ps:用在销售单据里面查询
        public string bj;	        //报表类型 （为1促销商品）
        /// <summary>
        /// 是否餐饮数据：1.传值获取餐饮数据  其他：参照标准模式
        /// </summary>
        public int isFood;
    }

    /// <summary>
    /// Goods under one category. It inherits the category fields, and goodsList is not created
    /// here.
    /// </summary>
    public class R_CategoryGoodsInfo : GoodsCategoryInfoBase
    {
        public List<CategoryGoodsInfo> goodsList; //对应门店对应分类下的商品  
    }

    /// <summary>
    /// Goods together with their brand list, both created empty.
    /// </summary>
    public class CategoryInfo
    {
        public List<CategoryGoodsInfo> goodsList;
        public List<TradeMark> tradeMarkList;//品牌列表
        public CategoryInfo()
        {
            goodsList = new List<CategoryGoodsInfo>();
            tradeMarkList= new List<TradeMark>();
        }
    }

    //用在门店商品分类层级查询，以及用对销售单的商品查询(advs=1开关启动：查询商品则查询kl_goods_zsp表)
    public class CategoryGoodsInfo
    {
        /// <summary>
        /// Goods row shared by the category listing and by goods lookups for sales orders. Prices,
        /// counts and stock are text; ctrlNegSell and lykcbj are int flags; hsfs is 1 for
        /// settlement by amount and 2 for settlement by quantity.
        /// </summary>
        public int inx;
        public string id;
        public string code;
        public string barcode;
        public string name;
        public string price;
        public string minPrice;		//最低价
        public string imageUrl;		//图片路径
        /// <summary>
        /// The element type imageUrl shares its name with the string field above; the string holds
        /// one image path and this list holds several.
        /// </summary>
        public List<imageUrl> imageList;	//商品图片列表（ImageUrl=Y 时）
        public string count;		//为大类查询的函数查询的销售总数量
        public string spfl;		//为大类传入商品对应的小类分类ID(为了查详细商品)
        public string goodsGuid;     //商品GUID
        public string sbName;       //设备名称
        public string specification; //商品规格

        /// <summary>
        /// The four quantity fields (shortage, loss, surplus and counted) are kept as text, like
        /// count and stock.
        /// </summary>
        public string requireGoodCount; //报缺数量
        public string lossGoodCount; //报损数量
        public string surplusGoodCount; //报益数量
        public string inventoryGoodCount; //盘点数量
        public string goodsNotes;  //商品备注
        public string stock;
        public string item1name;    //规格1的颜色
        public string item2name;    //规格2的尺寸

        public int ctrlNegSell;  //允许负数量销售
        public int hsfs; //汇算方式 1：金额汇算 2：数量汇算 （3.0）
        public int lykcbj; //1：允许负库存销售 0：不允许负库存
        public List<Flavor> flavorList;//口味集合[餐饮]
    }

    #endregion

    #region ---------------商品查询接口---------------
    /// <summary>
    /// Goods search request. queryType picks the search mode, from 0 to 3, and queryData holds the
    /// typed text. queryList holds several queryType/queryData pairs of the same form, so more than
    /// one condition can be sent at once.
    /// </summary>
    public class P_SearchBase : BaseRequest
    {
        public string storeId;   //门店ID，不需要传入	
        public string queryType;//0:代表按照商品编码查询 1:代表按照商品名称模糊查询 2代表按照条形码查询 3代表按照商品id查询
        public string queryData;//前台输入框输入的信息
        public int pageNo;	//第几页
        public int pageSize;//第几页包括的记录条数
        public string tradeMarkId;//品牌,（在选定根目录下对应品牌时需要传入）
        public string type; //传入P：查询商品，传入C时，查询厨房
        public string sortKeyword; //排序的条件（目前直连只有按 名称、价格、设备编号三种情况）
        public string sortType;//排序方式
        public string bj;	        //报表类型        0-日结查询    1-日结重印   2-日结打印   all-全部(日结查询返回当天报表)
        /// <summary>
        /// queryInventory is a bool, unlike most flags in this file, which are int or string.
        /// </summary>
        public bool queryInventory;//是否查询盘点单的库存
        public string shopid;//用在餐饮，门店id寻找沽清的商品 ，为空默认标准模式
        public string spjx;//商品交接
        public List<QueryType_Data> queryList;     //查询条件

    }

    /// <summary>
    /// Item record whose price and unit type are ints. isLock defaults to 0 and isOn to 1 when they
    /// are not set.
    /// </summary>
    public class YoYoItemInfo 
    {
        public string plu;
        public string itemCode;
        public string itemName;
        public int unitPrice;
        public int unitType;
        public int isLock=0;
        public int isOn=1;
    }

    public class QueryType_Data
    {
        public string queryType;
        public string queryData;
    }

    #endregion

    #region ----------------省市区查询接口---------------
    /// <summary>
    /// Region lookup request made of a code, finalMark, a store code and an order number.
    /// </summary>
    public class P_ArealistQueryReq
    {
        public string code;
        public string finalMark;
        public string storeCode;
        public string orderNo;
    }
    /// <summary>
    /// Region tree four levels deep: districtList, then citys, areas and streets. Every level below
    /// the root names its parent code, and each child list is created by an initializer, so a new
    /// node starts with an empty list.
    /// </summary>
    public class R_PlatformArealistQueryRes
    {
        public List<PlatformlistQueryRes> districtList = new List<PlatformlistQueryRes>();
    }
    public class PlatformlistQueryRes
    {
        public string code;
        public string name;
        public int jlbh;
        public List<PlatformlistQueryCity> citys = new List<PlatformlistQueryCity>();
    }
    public class PlatformlistQueryCity
    {
        public string code;
        public string name;
        public string parent;
        public int jlbh;
        public List<PlatformlistQueryAreas> areas = new List<PlatformlistQueryAreas>();
    }
    public class PlatformlistQueryAreas
    {
        public string code;
        public string name;
        public string parent;
        public int jlbh;
        public List<PlatformlistQueryStreets> streets = new List<PlatformlistQueryStreets>();
    }
    public class PlatformlistQueryStreets
    {
        public string code;
        public string name;
        public string parent;
        public int jlbh;
    }

    /// <summary>
    /// Flat region list with upper-case field names. Unlike the tree above, its list is not created
    /// here.
    /// </summary>
    public class ArealistQueryRes
    {
        public List<listQueryRes> districtList;
    }
    public class listQueryRes
    {
        public int JLBH;
        public string CODE;
        public string NAME;
    }
    #endregion


    #region---------------同步离线数据到平台---------
    /// <summary>
    /// Asks the platform for pending offline data across tables. downOneTableSign "0" moves to the
    /// next table only when there is data, and "1" forces the move. Each item in offlineList
    /// inherits BaseRequest and so carries its own sktno and storeCode.
    /// </summary>
    public class P_GetWaitOffline : BaseRequest
    {
        public string downOneTableSign;     // 0：默认有数据再去下一个表取     1：强制去下一个表取
        public List<P_GetOffline> offlineList;
    }

    /// <summary>
    /// One table's offline sync request. The point reached so far is sent twice, as text in
    /// localSync and as a number in localTm. pageInx and pageSize split the rows into pages.
    /// </summary>
    public class P_GetOffline : BaseRequest
    {
        public string tblName;          //需要同步的表名
        public string localSync;        //pos端需要离线同步的末行时间戳
        public int localTm;             //pos端需要离线同步的末行时间戳
        public string sqlStr;           //该POS离线需要更新的语句组合
        public string keyStr;           //表中数据的唯一标识
        public int upload_BJ;           //此pos是否图片上传标记
        public int pageInx;             //翻页参数   第几页
        public int pageSize;            //每页几条数据
    };

    /// <summary>
    /// Offline sync reply. It carries a record count and the data both as a byte array and as a
    /// string.
    /// </summary>
    public class R_GetOffline
    {
        public int recordcount;   //日志条数
        public byte[] byteData;
        public string data;         //下行数据
    }

    /// <summary>
    /// 根据参数的配置，从平台获取离线数据同步到pos
    /// </summary>
    public class OfflineDataItem
    {
        /// <summary>
        /// Describes one table to pull from the platform. It has the same tblName, localTm, sqlStr
        /// and keyStr as P_GetOffline, plus a whereStr condition.
        /// </summary>
        public string tblName;
        public int localTm;
        public string sqlStr;
        public string whereStr;
        public string keyStr;
    }

    #endregion

    #region-------------餐饮部分-------
    /// <summary>
    /// Catering list request. tableId starts at -1 rather than 0 when the caller leaves it unset.
    /// </summary>
    public class P_GETCYList
    {
        public int shopid;
        public int status;
        public int tableId = -1;//获取餐饮信息传递这个字段
    }
    /// <summary>
    /// Catering menu reply: a list of dish categories, each with its dishes and each dish with its
    /// flavours. The outer list is created empty.
    /// </summary>
    public class R_GETCYList
    {
        public List<CYFL> data;
        public R_GETCYList()
        {
            data = new List<CYFL>();
        }
    }
    /// <summary>
    /// Table list reply. Its list is created empty.
    /// </summary>
    public class R_GETTABLEList
    {
        public List<TABLE> data;
        public R_GETTABLEList()
        {
            data = new List<TABLE>();
        }
    }
    #endregion

    #region----------收款员交接部分------------
    public class P_JKD : BaseRequest
    {/// <summary>
     /// 保存交接单
     /// </summary>
        public string orderNo;	//交接单单号     
        /// <summary>
        /// Handover slip request. personId is the cashier handing over and djrId the receiver.
        /// jkdPayMoneyList has one entry per payment method, with amounts held as text.
        /// </summary>
        public int personId;	//交接人ID     
        public int djrId;	//交接单接收人id     
        public string djrName;	//接收人名字     
        public string jzrq;		//记账日期     
        public List<JkdPayMoneyItem> jkdPayMoneyList;	//交接金额列表     
    }

    public class JkdPayMoneyItem
    {
        public int id;			//支付方式ID       
        public string payMoney;	//该支付方式交接金额
    }

    /// <summary>
    /// Handover save reply. minJLBH and maxJLBH bound the handover records written for this slip.
    /// </summary>
    public class R_JKD
    {//保存只返回了单号，起始和结束id，对应第一笔和最后一笔
        public string orderNo;	//交接单单号 
        public int maxJLBH;		//最大的交接记录ID         
        public int minJLBH;		//最小的交接记录ID        
    }

    /// <summary>
    /// Handover query request. It inherits every P_JKD field and the BaseRequest fields, and adds
    /// the handover date jkrq.
    /// </summary>
    public class P_JKD_QUERY : P_JKD
    {/// <summary>
     /// 查询交接单
     /// </summary>
        public string jkrq;
    }

    /// <summary>
    /// Handover query reply. jkdCount is a separate count of handover records, and jkdInfoList is
    /// not created here.
    /// </summary>
    public class R_JKD_QUERY
    {//保存只返回了单号，起始和结束id，对应第一笔和最后一笔
        public List<JKD_QUERY_Info> jkdInfoList;
        public int jkdCount;//交接记录的条数
    }

    /// <summary>
    /// One handover row. Through P_JKD_QUERY it carries every request field too, and it adds the
    /// cashier name, the subtotal as text and the same record range R_JKD returns.
    /// </summary>
    public class JKD_QUERY_Info : P_JKD_QUERY
    {
        public string personName;//交接员名字
        public string totalAmount;//小计	
        public int maxJLBH;		//最大的交接记录ID         
        public int minJLBH;		//最小的交接记录ID        
    }
    #endregion 

    #region ----------商品销售信息查询部分----------

    /// <summary>
    /// Sales info query with paging. queryInfos holds one or more type and keyword pairs.
    /// </summary>
    public class P_QuerySaleInfo : BaseRequest
    {
        public int pageNo;              //第几页
        public int pageSize;            //每页条数
        public List<QueryItem> queryInfos;
    }

    /// <summary>
    /// queryType uses the same 0 to 3 codes as P_SearchBase.queryType.
    /// </summary>
    public class QueryItem
    {
        public string queryType;        //0:代表按照商品编码查询 1:代表按照商品名称模糊查询 2代表按照条形码查询 3代表按照商品id查询
        public string queryKeyword;     //对应的关键字
    }

    /// <summary>
    /// Paged sales reply. resultCount is the total across all pages, not the length of resultList,
    /// which is created empty.
    /// </summary>
    public class R_QuerySaleInfo
    {
        public int resultCount;     //返回总记录数
        public int pageNo;          //第几页
        public int pageSize;        //每页条数
        public List<R_ResultItem> resultList;

        public R_QuerySaleInfo()
        {
            resultList = new List<R_ResultItem>();
        }
    }

    /// <summary>
    /// Each result row carries only the till number.
    /// </summary>
    public class R_ResultItem
    {
        public string sktno;
    }
    #endregion

    #region ------------------全部通用配置:微信和支付宝-------
    /// <summary>
    /// Settings for the wx and zfb payment channels together with general settings such as the log
    /// path, ip, port and the isCloud flag. Most switches are ints where 0 means off and 1 means
    /// on, and parm1 to parm5 are spare text slots.
    /// </summary>
    public class BasePrivoLixCFG
    {
        #region 系统公共参数

        public string logPath;
        public string ip;
        public string port;
        public int isCloud;

        #endregion

        #region 微信支付配置参数

        public string mchid;//商户号
        public string mchKey;//商户支付密钥
        public string erpCode;  //授权码

        public int isWxZfb;  //是否单拆微信支付宝0-否 1-是

        /// <summary>
        /// One int holds both image dimensions, per its comment: two digits give the width and two
        /// the height.
        /// </summary>
        public int picWidthHeight;  //动态码两位是宽度两位是高度 1-4号支付方式参数 0-否 1-是

        public int isSPquantity;//是否启用商品级别数量 0-否 1-是
        public int isUploadProductToPlatform;//是否启用商品结构上传  0-否 1-是
        public int isQueryPos;   //查询POS 0-否 1-是	

        public int isLocalSpecial;
        public int selfposType;
        public int isWechatRefundShareCoupon;
        public int isZFBRefundPayList;

        public string alipayStoreId;  //支付宝门店编号

        public int IsNeedTransformation;  //是否需要转化图片开关
        #endregion

        #region 新增字段参数
        public string parm1;
        public string parm2;
        public string parm3;
        public string parm4;
        public string parm5;
        #endregion
    }
    #endregion

    #region ------------------------------------统一通用支付第2版-----------
    /// <summary>
    /// Unified payment request, with private fields behind trivial properties. For a refund the
    /// _Old fields name the original trade: its out trade number, till, total, transaction id and
    /// order time, going by their comments.
    /// </summary>
    public class P_PosO2OPay
    {
        private string orderno;
        private string guid;
        private string mch_Id;  //门店好
        private string appCode;//授权码
        private string appType;//应用类型 A 010 大拆  +B +C
        private string posId;//收款机号
        private string receiptNo;//交易单号
        private string outTradeNo;//out_trade_no 和 交易单号,可传入已知单号
        private string desc;//描述
        private string personId;//操作员
        private string shopId;
        private string totalFee;//交易金额 由交易单号接口返回
        private string clientIp;//机器ip，和 http 客户端的 ip 有区别，需要支持？
        private string buyerCode;//付款码下单必需
        private string outTradeNo_Old;
        private string oldPosId;
        private string totalFee_Old;	//原交易总额 退款下单必需
        private string transactionId;//交易订单号
        private string transactionId_Old;//原交易原微信订单号 退款下单必需
        private string orderTime_Old;//原交易上微信订单时间 退款下单必需
        private string attach;//附加数据（仅用于表现）
        private string terminal_Params;//原样返回参数，提交什么返回什么
        private string channel;//支付类型（银联前缀YLPAY，微信WXPAY等）
        /// <summary>
        /// payCode is set by the platform to choose the payment path; payType marks whether the
        /// code came from a bank card or from a scanned code.
        /// </summary>
        private string payCode;//支付编码，平台指定，0：银联 1：微信 2：支付宝 3.8.8.2需求，添加.现金券后面追加01000 10008.2。需求添加，兴业扫码支付3，双屏支付4.cnp支付5
        private string payType;//0 银行卡标志,1 微信被扫支付标志 2 支付宝被扫支付标志 
        private bool payCodeByResult;//是否需要查询卡类型
        private string param1;
        private string param2;
        private string param3;
        /// <summary>
        /// IsRepeat is an int that holds a transaction type code, going by its comment.
        /// </summary>
        private int isRepeat; //3.8.8.8 交易类型
        public string AppCode { get => appCode; set => appCode = value; }
        public string AppType { get => appType; set => appType = value; }
        public string PosId { get => posId; set => posId = value; }
        public string ReceiptNo { get => receiptNo; set => receiptNo = value; }
        public string OutTradeNo { get => outTradeNo; set => outTradeNo = value; }
        public string Desc { get => desc; set => desc = value; }
        public string PersonId { get => personId; set => personId = value; }
        public string ShopId { get => shopId; set => shopId = value; }
        public string TotalFee { get => totalFee; set => totalFee = value; }
        public string ClientIp { get => clientIp; set => clientIp = value; }
        public string BuyerCode { get => buyerCode; set => buyerCode = value; }
        public string OutTradeNo_Old { get => outTradeNo_Old; set => outTradeNo_Old = value; }
        public string OldPosId { get => oldPosId; set => oldPosId = value; }
        public string TotalFee_Old { get => totalFee_Old; set => totalFee_Old = value; }
        public string TransactionId { get => transactionId; set => transactionId = value; }
        public string TransactionId_Old { get => transactionId_Old; set => transactionId_Old = value; }
        public string OrderTime_Old { get => orderTime_Old; set => orderTime_Old = value; }
        public string Attach { get => attach; set => attach = value; }
        public string Mch_Id { get => mch_Id; set => mch_Id = value; }
        public string Terminal_Params { get => terminal_Params; set => terminal_Params = value; }
        public string Channel { get => channel; set => channel = value; }
        public string Orderno { get => orderno; set => orderno = value; }
        public string Guid { get => guid; set => guid = value; }
        public string PayCode { get => payCode; set => payCode = value; }
        public string PayType { get => payType; set => payType = value; }
        public string Param1 { get => param1; set => param1 = value; }
        public string Param2 { get => param2; set => param2 = value; }
        public string Param3 { get => param3; set => param3 = value; }
        public bool PayCodeByResult { get => payCodeByResult; set => payCodeByResult = value; }
        public int IsRepeat { get => isRepeat; set => isRepeat = value; }
    }

    /// <summary>
    /// Unified payment reply. returnflag says whether talking to the platform succeeded, kept apart
    /// from tradeState, which carries the trade's own state. Amounts here are ints, not text.
    /// </summary>
    public class R_PosO2OPay
    {
        public string orderTime;//订单创建时间(微信，支付宝返回时间 例如格式 yyyyMMddHHmmss)
        public string merchantId;//子商户号 注意：此处为平台sub_mch_id 拆分后取值微信商户号 支付宝order_no  拆分后用于做验证重复打印
        public string merchantName; //商户名称
        public string returnMsg;//返回提示
        public string returnflag;//是否成功（表明平台是否通讯成功）
        public string userId;//用户Openid
        public int actTotalFee;//总金额
        /// <summary>
        /// The total discount on a trade is couponFee_Shop plus couponFee, both in the same unit as
        /// actTotalFee; for example, 200 from the merchant and 50 for the user make a discount of
        /// 250.
        /// </summary>
        public int couponFee_Shop; //商家优惠  交易优惠=couponFee_Shop+couponFee
        public int couponFee;//用户优惠
        public string transactionId;//微信支付订单号out_trade_no
        public string outTradeNo;//商户订单号
        public string tradeState; //交易状态
        public string outRefundNo;//商户退款单号
        public string refundId;//微信退款单号
        /// <summary>
        /// QR code payments return their result through rBytes and qrString.
        /// </summary>
        public byte[] rBytes;//二维码收款回写字段
        public string qrString;
        public string pay_guid;//支付平台guid   
        public string memo;//备注
        public string param1;
        public string param2;
        public string ckh;//储值卡号
        public string lsh;//流水
        public string pzh;//凭证
        /// <summary>
        /// payCode tells which payment platform answered, but its comment warns not to use it to
        /// decide the payment path.
        /// </summary>
        public string payCode; //不同支付平台(不可作为支付路径判断)
    }
    /// <summary>
    /// Offline fetch request that names a single table by tableName.
    /// </summary>
    public class P_OFFLINE
    {
        public string tableName;    //直接传入要获取的表名
    }
    public class R_OFFLINE
    {

    }
    #endregion

    #region ------------------退货原因查询接口---------------
    /// <summary>
    /// Return reason query. It adds no fields of its own, so the request holds only the inherited
    /// sktno and storeCode.
    /// </summary>
    public class P_THYY : BaseRequest
    {
        /// <summary>
        /// 退货原因查询接口
        /// </summary>
    }

    /// <summary>
    /// Return reason list, created empty.
    /// </summary>
    public class R_THYY
    {
        public List<THYYDEF> thyyList;
        public R_THYY()
        {
            thyyList = new List<THYYDEF>();
        }
    }
    #endregion

    #region ------------------视频文件---------------
    /// <summary>
    /// One video file with its download url and upload time. updateSign tells the till whether to
    /// fetch the file again.
    /// </summary>
    public class R_VIDEO
    {
        public string fileName;     //文件名
        public string url;          //下载地址
        public int inx;
        public string uploadTime;   //上传时间
        public bool updateSign;     //是否需要更新
    }

    /// <summary>
    /// Holds only a store code and does not derive from BaseRequest.
    /// </summary>
    public class P_JDInfo
    {
        public string storeCode;    //门店编码
    }
    #endregion
}
