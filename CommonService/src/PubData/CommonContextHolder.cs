/*
 * Keeps per-thread request context and a catalogue of O2O and payment configuration keys.
 * GlobalData holds a request id and an auth id in ThreadLocal slots. Callers assign the public
 * Value properties directly and read them back through the getters. Each thread sees only what was
 * set on that thread, so a pooled thread keeps its last value until something overwrites it.
 * O2OData holds only static strings used as lookup keys, version values and pay channel codes.
 * They are ordinary static fields, not readonly, so an assignment anywhere changes them for the
 * whole process.
 */
using System;
using System.Threading;

namespace CommonService.PubData
{
    public class GlobalData
    {
        //请求ID
        public static ThreadLocal<String> requestIdLocal = new ThreadLocal<String>();
        /// <summary>
        /// Read this through GetAuthid rather than directly, since the slot is null on any thread
        /// that never set it.
        /// </summary>
        public static ThreadLocal<String> authidLocal = new ThreadLocal<string>();

        /// <summary>
        /// Returns the raw slot value, which is null on a thread where nothing was assigned; unlike
        /// GetAuthid it does no null handling.
        /// </summary>
        public static String GetRequestId()
        {
            return requestIdLocal.Value;
        }

        public static String GetAuthid()
        {
            // Null and empty both fall through to the empty string, so callers can concatenate or
            // compare the result without a null check.
            if (!String.IsNullOrEmpty(authidLocal.Value))
            {
                return authidLocal.Value;
            }
            return "";
        }
    }

    // 该类主要存储与O2O机制有关的信息
    public class O2OData {
        // O2O订单所属门店ID
        public static String STOREID_OFFLINE = "STOREIDOFFLINE";
        // 配送门店ID
        public static String STOREID_ONLINE = "STOREIDONLINE";
        // 商品总额、应付总额
        public static String AMOUNT_DISCOUNTABLE = "DISCOUNTABLEAMOUNT";
        public static String AMOUNT_UNDISCOUNTABLE = "UNDISCOUNTABLEAMOUNT";
        //订单描述对应的商品明细行号 格式类似于 1,3,4,7
        public static String STOREID_GOODDESC = "GOODDESC";
        
        // sj票校验码，格式112233:45678901
        public static String STOREID_CHECKCODE = "CHECK";

        // o2o销售单时间
        public static String STOREID_BILLDATE = "BILLDATE";
        // 该门店使用哪种支付配置，对应餐饮的SetPayMent表
        public static String CONFIG_ACCCOUNT = "ACCOUNT";
        
        // 描述的商品明细（支持多个商品，几个字母）
        public static String CONFIG_DESCASGOODDETAIL = "DESCASGOODDETAIL";
        // 描述的商品明细（支持多个商品，几个字母）第二个
        public static String CONFIG_DESCASGOODDETAIL_2 = "DESCASGOODDETAIL2";
        
        // 上送的商品明细，商品名称，上送到微软通、用在重发byrz程序中
        public static String CONFIG_GoodName = "GOODNAME";
        //门店设置支付宝签约
        public static String CONFIG_ZFB2_SIGN = "ZFB2_SIGN";//为Y表示签约
        //门店设置微软通的PayVersion是1.0、2.0
        public static String CONFIG_WEIFT_VERSION = "WEIFT_VERSION";

        public static String CONFIG_WX_VERSION = "WX_VERSION";

        public static String CONFIG_PAYSET = "PaySet";//二维码支付配置JSON，L线下、O线上需要对应线下当前门店、线上商城门店（餐饮利用ADDITIONINFO）

        /// <summary>
        /// This is a separate key from STOREID_ONLINE; the two values differ only by the CHECK
        /// prefix.
        /// </summary>
        public static String CHECK_STOREID_ONLINE = "CHECKSTOREIDONLINE";
        //支付宝二维码下单模式2.0---2.0支持分期付款，营销活动等参数---决定于微服务是否需要3.0
        //微信二维码下单模式2.0---1.0在付款码模式也能使用(包括零售扫描枪)，2.0仅用于二维码交易---款机的二维码支付模式返回cardNo优先级大于微软通版本判断
        public static String CONFIG_VERSION = "VERSION";
        /// <summary>
        /// Version values are plain strings with one digit after the dot, from "1.0" through "5.0".
        /// </summary>
        public static String VERSION_1 = "1.0";
        public static String VERSION_2 = "2.0";
        //不与微服务比较
        public static String VERSION_3 = "3.0";
        //复用ADDITIONINFO_JSON的storeId、GOODDESC属性
        public static String VERSION_4 = "4.0";
        public static String VERSION_5 = "5.0";




        /// <summary>
        /// ZFB2 differs from ZFB only by a suffix, so any prefix or substring test on "ZFB" matches
        /// both channel codes.
        /// </summary>
        public static string PayChangel_ZFB = "ZFB";//支付宝支付渠道
        public static string PayChangel_ZFB2 = "ZFB2";//支付宝支付渠道2.0
        public static string PayChangel_WX = "WX";//微信支付渠道
        public static string PayChangel_LPQ = "LPQ";//利platform支付渠道
        public static string PayChangel_STZFB = "STZFB";
        public static string PayChangel_STWX = "STWX";
        public static string PayChangel_YIZF = "YIZF";
        public static string PayChangel_WEIFT = "WEIFT";//微软通
        public static string PayChangel_SQB = "SQB";//扫钱吧支付渠道

        //针对ZFB2配置使用配置参数，而不是收款员USER表
        public static string CONFIG_USECONFIGKEY = "USECONFIGKEY";
        public static String Config_AlipayActivityType = "ZFB2_ACTIVITY_TYPE";

        //微信和支付宝URL
        public static String CONFIG_HYWK_WX_URL = "HYWK_WX_URL";
        public static String CONFIG_HYWK_ALIPAY_URL = "HYWK_ALIPAY_URL";
        //APP ID
        public static String CONFIG_HYWK_APPID = "HYWK_APPID";
        //私钥
        public static String CONFIG_HYWK_KEY = "HYWK_KEY";
        //证书
        public static String CONFIG_HYWK_CERTKEY = "HYWK_CERTKEY";
        //绑定门店用户
        public static String CONFIG_HYWK_USERID = "HYWK_USERID";



        /// <summary>
        /// 支付服务签名类型参数
        /// </summary>
        public static String CONFIG_LPQ_SIGNTYPE = "lpq_SignType";
    }
}
