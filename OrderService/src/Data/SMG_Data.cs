/*
 * Plain data holders for the order service. Classes nested under SMG_Data describe a store's
 * configuration, store details, a WeChat account, decrypted WeChat user data, member and
 * login-token details, payment-method items, and request and response shapes for Alipay trade
 * creation and query. Two top-level classes carry the identifiers of an order for a payment lookup
 * and for a cancellation. Only MDDY_CFG has a constructor, which sets some flag defaults. Every
 * other field starts at the language default (null, 0, false or DateTime.MinValue) until the code
 * using it fills it in.
 */
using System;

namespace OrderService.Data
{
    /// <summary>
    /// Declares no members of its own and only groups the nested types, so other code names them as
    /// SMG_Data.MDDY_CFG, SMG_Data.MdData and so on.
    /// </summary>
    public class SMG_Data
    {
        /// <summary>
        /// Store configuration record; each field's comment carries a section number, kept as it
        /// stands.
        /// </summary>
        public class MDDY_CFG
        {
            /// <summary>
            /// Sets only the listed fields. bj_shoppingbag still starts false, ZTXXBJ, KPQKXSBJ,
            /// SZSP_PLU and SZSP_GZ start at 0, and every string field starts null.
            /// </summary>
            public MDDY_CFG()
            {
                // Setting these three ints to 0 matches their default but makes the starting modes
                // explicit. Per their comments, KCKZFS 0 means stock is controlled by the central
                // store and SPCXFS 0 means promotions are handled by the front end.
                CRM_TYPE = 0;
                 KCKZFS = 0;
                 SPCXFS = 0;

                DLSPXSBJ = false;
                XSJLCSKFSBJ = false;
                DBMXSBJ = false;
                // ZTPSBJ and THBJ are the only flags that start true. A config object that is
                // never filled from elsewhere therefore leaves self-pickup goods selection and
                // returns switched on.
                ZTPSBJ = true;
                THBJ = true;
            }
            /// <summary>
            /// 4.1 收银机号
            /// </summary>
            public string sktno;
            /// <summary>
            /// 4.2 收款员代码
            /// </summary>
            public string skydm;
            /// <summary>
            /// 4.3 营业员代码
            /// </summary>
            public string yyydm;
            /// <summary>
            /// 4.4 门店编码
            /// </summary>
            public string mddm;
            /// <summary>
            /// 4.5 门店名称
            /// </summary>
            public string mdmc;
            /// <summary>
            /// 4.6 营业时间1
            /// </summary>
            public string yysj1;
            /// <summary>
            /// 4.7 营业时间2
            /// </summary>
            public string yysj2;
            /// <summary>
            /// 4.8 会员对应门店
            /// </summary>
            public string mddm_Crm;

            /// <summary>
            /// 微信商户号8.1
            /// </summary>
            public string mchid;
            /// <summary>
            /// 微信小程序appId 8.2
            /// </summary>
            public string appId;
            /// <summary>
            /// 折扣 8.3
            /// </summary>
            public string SZSP_ZLM;

            /// <summary>
            /// 折扣 8.4
            /// </summary>
            public string SZSP_JEM;
            /// <summary>
            /// 折扣 8.5
            /// </summary>
            public int SZSP_PLU;
            /// <summary>
            /// 折扣模式 8.6
            /// </summary>
            public int SZSP_GZ;
            /// <summary>
            /// 会员接口类型 CRM_TYPE 9.1 会员系统接口类型
            /// </summary>
            public int CRM_TYPE;
            /// <summary>
            /// CRM_URL 9.2 Crm系统接口地址
            /// </summary>
            public string CRM_URL;
            /// <summary>
            /// ZTXXBJ 9.3 自提信息比价(0否1是)
            /// </summary>
            public int ZTXXBJ;
            /// <summary>
            /// KPQKXSBJ 9.4 开票情况显示标记(0否1是)
            /// </summary>
            public int KPQKXSBJ;

            /// <summary>
            /// KCKZFS 9.5 库存控制方式 (0 按中心库 1 按门店库 2 按中心库返回默认一个1是门店库)
            /// </summary>
            public int KCKZFS;
            /// <summary>
            /// SPCXFS 9.6 商品促销方式（0大前端1CRM）
            /// </summary>
            public int SPCXFS;
            /// <summary>
            /// 10.1 环保袋标记
            /// </summary>
            public bool bj_shoppingbag;
            /// <summary>
            /// 10.2 点例商品显示标记
            /// </summary>
            public bool DLSPXSBJ;

            /// <summary>
            /// 10.3 线上交易支付显示方式标记
            /// </summary>
            public bool XSJLCSKFSBJ;

            /// <summary>
            /// 10.4 多部门明细显示标记
            /// </summary>
            public bool DBMXSBJ;

            /// <summary>
            /// 10.5 自提票商品选择标记
            /// </summary>
            public bool ZTPSBJ;

            /// <summary>
            /// 10.6 退货标记
            /// </summary>
            public bool THBJ;
        }

        /// <summary>
        /// Latitude and longitude are strings, so any distance calculation must parse them first
        /// and deal with empty or malformed values.
        /// </summary>
        public class MdData
        {
            /// <summary>
            /// 门店ID
            /// </summary>
            public string mdid;
            /// <summary>
            /// 门店名称
            /// </summary>
            public string mdmc;
            /// <summary>
            /// 门店地址
            /// </summary>
            public string address;
            /// <summary>
            /// 门店纬度
            /// </summary>
            public string lat;
            /// <summary>
            /// 门店经度
            /// </summary>
            public string lng;
            /// <summary>
            /// 门店联系电话
            /// </summary>
            public string phone;
            /// <summary>
            /// 城市名
            /// </summary>
            public string city;
            /// <summary>
            /// 城市编码
            /// </summary>
            public string cityCode;
        }
    

        /// <summary>
        /// tokendjsj and activctime hold times as strings, not DateTime. Deciding whether a stored
        /// access token has expired is left to the code that reads them.
        /// </summary>
        public class B2C_WXInfo
        {
            public string wxid;
            public string wxlx;
            public string wxmc;
            public string appid;
            public string appsecret;
            public string token;
            public string jsapi_ticket;
            public string tokendjsj;//存储微信的accesstoken获取的时间
            public string activctime;//最后访问时间
        }

        /// <summary>
        /// Field names follow the keys of WeChat's decrypted user and phone-number data, so
        /// renaming a field can stop it binding when that JSON is deserialized.
        /// </summary>
        public class WX_R_encryptedDataInfo
        {
            public string openId;
            public string nickName;
            public string gender;
            public string city;
            public string province;
            public string country;
            public string avatarUrl;
            public string unionId;
            public string phoneNumber;
            public string purePhoneNumber;
            public WaterMark watermark;
        }

        /// <summary>
        /// The appid here can be compared with the application's own appId to check that the
        /// decrypted data was issued for it.
        /// </summary>
        public class WaterMark
        {
            public string appid;
            public string timestamp;
        }

        public class HYXX_SMG
        {
            public string ddly;
            public string smgVipId;
            public string openId;
            public string unionId;
            public string cardName;
            public string cardNo;
            public string cardTypeId;
            public string phone;
            public string vipId;

        }

        /// <summary>
        /// loginTime is a string, so any session-age check has to parse it.
        /// </summary>
        public class TokenUserInfo
        {
            public string userId;//CRM绑定用户
            public string vipCard;//会员卡
            public string appId;//公众号id
            public string openId;//用户id
            public string unionId;
            public string loginTime;//登录时间

            public string ext_code;
        }
        /// <summary>
        /// payChannel is an int while id, name, value and appbj are strings; code that compares
        /// channels must use the numeric value.
        /// </summary>
        public class PayBaseFkfsItem
        {
            public string id;
            public string name;
            public string value;
            public string appbj;
            public int payChannel;
        }

        public class PaymentInfo
        {
            public string skfs;
            public string skfsType;
            public DateTime orderTime;
            public string outTradeNo;
            public string jlbh;
        }

        /// <summary>
        /// Uses auto-properties where most neighbouring classes use public fields; serializers that
        /// handle only one of the two will treat these classes differently.
        /// </summary>
        public class AlipaySessionInfo
        {
            public string AlipayUserId { get; set; } //统一 空间 下支付宝的 会员唯一 标识

            public string AccessToken { get; set; }//支付宝给到的令牌

            public string UserId { get; set; }//网店的会员ID
        }

        /// <summary>
        /// The explicit values let members convert to and from integer codes. Changing a value
        /// changes which stored or received code maps to which member.
        /// </summary>
        public enum SKFS_BFCONFIG
        {
          skWX=860,
          skZFB=861,
          skMBDY=862
        }

        /// <summary>
        /// totalAmount and discountableAmount are strings, so the caller formats the amounts before
        /// building the request. The Alipay key strings travel inside each request object rather
        /// than coming from shared configuration.
        /// </summary>
        public class TradeCreateRequest
        {
            public string appId;
            public string outTradeNo;
            public string totalAmount;

            public string discountableAmount;
            public string fdbh;
            public string seller;

            public string agentId;
            public string timeoutExpress;
            public string appAuthToken;

            public string buyerId;

            public string ALIPAY_PUBLIC_KEY;

            public string ALIPAY_PRIVATE_KEY;

         

        }

        /// <summary>
        /// Carries the same key fields as TradeCreateRequest, so a query can be signed and verified
        /// independently of the create call.
        /// </summary>
        public class TradeQueryRequest
        {
            public string appId;
            public string appAuthToken;
            public string OutTradeNo;

            public string TradeNo;

            public string ALIPAY_PUBLIC_KEY;

            public string ALIPAY_PRIVATE_KEY;
        }

        /// <summary>
        /// Flattens the trade result into strings, including Total_fee and PayTime; consumers parse
        /// them themselves.
        /// </summary>
        public class PosO2OResponse_zfb
        {
            public string ReturnMsg;
            public string OutTradeNo;
            public string TradeNo;

            public string Buyer_user_id;
            public string Trade_status;
            public string Total_fee;
            public string PayTime;
        }
    }

    /// <summary>
    /// Identifies a paid order by store, source, member, register, order number, order time and
    /// outTradeno, which is enough to look the payment up again.
    /// </summary>
    public class AutoSrchPay_Data
    {
        public string storeCode;
        public string ddly;
        public string smg_hyid;
        public string sktno;
        public string orderNo;
        public DateTime orderTime;
        public string outTradeno;
    }

    /// <summary>
    /// Has the same identifying fields as AutoSrchPay_Data minus orderTime and outTradeno, so a
    /// cancellation names the order but not a payment trade.
    /// </summary>
    public class CancelOrder
    {
        public string storeCode;
        public string ddly;
        public string smg_hyid;
        public string sktno;
        public string orderNo;
    }
}
