namespace CommonService.PubData
{
    /// <summary>
    /// Container for the shared request and response shapes of the other interfaces, plus the
    /// interface id enum.
    /// </summary>
    public class CYInterfaceData
    {

        #region ERP接口


        /// <summary>
        /// Generic envelope; Data is typed as object, so its serialized shape depends on the
        /// runtime type the caller assigns.
        /// </summary>
        public class CYInterface_Request
        {

            private string interfaceId;

            /// <summary>
            /// 接口ID
            /// </summary>
            public string InterfaceId
            {
                get { return interfaceId; }
                set { interfaceId = value; }
            }

            private string tradeType;

            /// <summary>
            /// 交易类型
            /// 1（支付）、2（退款）
            /// </summary>
            public string TradeType
            {
                // Kept as a string; the values are "1" for pay and "2" for refund, not numbers.
                get { return tradeType; }
                set { tradeType = value; }
            }

            private string sktno;

            /// <summary>
            /// POS机代码
            /// </summary>
            public string Sktno
            {
                get { return sktno; }
                set { sktno = value; }
            }

            private string jlbh;

            /// <summary>
            /// 流水号
            /// </summary>
            public string Jlbh
            {
                get { return jlbh; }
                set { jlbh = value; }
            }

            private string storeId;

            /// <summary>
            /// 门店代码
            /// </summary>
            public string StoreId
            {
                get { return storeId; }
                set { storeId = value; }
            }

            private object data;

            /// <summary>
            /// 参数
            /// </summary>
            public object Data
            {
                get { return data; }
                set { data = value; }
            }



            private string orderNo;

            /// <summary>
            /// 订单编号
            /// </summary>
            public string OrderNo
            {
                get { return orderNo; }
                set { orderNo = value; }
            }

            private string interfaceVersion;

            /// <summary>
            /// 接口版本 默认传 "1.0"
            /// </summary>
            public string InterfaceVersion
            {
                get { return interfaceVersion; }
                set { interfaceVersion = value; }
            }



        }

        /// <summary>
        /// ReturnCode is a string, so callers compare it with "0" and "1", not with integers.
        /// </summary>
        public class CYInterface_Resp
        {
            private string returnCode;

            /// <summary>
            /// 状态码（0成功、1失败）
            /// </summary>
            public string ReturnCode
            {
                get { return returnCode; }
                set { returnCode = value; }
            }

            private string returnMsg;

            /// <summary>
            /// 返回信息
            /// </summary>
            public string ReturnMsg
            {
                get { return returnMsg; }
                set { returnMsg = value; }
            }

            private string status;

            /// <summary>
            /// 状态（销售0正常、1作废）
            /// </summary>
            public string Status
            {
                get { return status; }
                set { status = value; }
            }

            /// <summary>
            /// Typed as object; after JSON deserialization it is a dictionary or array rather than
            /// a typed class, unless the caller converts it.
            /// </summary>
            private object data;

            /// <summary>
            /// 返回数据
            /// </summary>
            public object Data
            {
                get { return data; }
                set { data = value; }
            }

        }

        #endregion


        #region 智航信

        /// <summary>
        /// Lowercase property names match the JSON keys; renaming a property changes the wire
        /// field.
        /// </summary>
        public class P_ZHX
        {



            /// <summary>
            /// 证件号码	必填
            /// </summary>
            public string certNo { get; set; }
            /// <summary>
            /// 证件类型	必填
            /// 1身份证
            /// 2港澳通行证（回乡证）
            /// 3台湾通行证（台胞证）
            /// 4护照
            /// 5军官证
            /// 6警官证
            /// 7士兵证
            /// </summary>
            public string certType { get; set; }
            /// <summary>
            /// 旅客姓名	必填
            /// </summary>
            public string name { get; set; }
            /// <summary>
            /// 手机号	选填
            /// </summary>
            public string mobile { get; set; }
        }


        /// <summary>
        /// Integer codes: type 1 or 2, inter 0 or 1. Any other value is not listed here.
        /// </summary>
        public class R_ZHXData
        {
            /// <summary>
            /// 查询类型	必填	1-实时航班；2-机场计划
            /// </summary>
            public int type { get; set; }

           /// <summary>
           /// 状态 必填 请求方可根据路线筛选航班状态，筛选后若无可用航班，router返回对应门店的机场所有航班信息
           /// </summary> 
            public int status { get; set; }
            /// <summary>
            /// 航班号		
            /// </summary>
            public string flightNo { get; set; }
            /// <summary>
            /// 出发日期
            /// </summary>
            public string flightDate { get; set; }
            /// <summary>
            /// 出发机场代码	
            /// </summary>
            public string deptAirportCode { get; set; }

            /// <summary>
            /// 目的地机场代码		
            /// </summary>
            public string destAirportCode { get; set; }
            /// <summary>
            /// 出发机场名称		
            /// </summary>
            public string deptAirportName { get; set; }

            /// <summary>
            /// 目的地机场名称		
            /// </summary>
            public string destAirportName { get; set; }
            /// <summary>
            /// 起飞时间，HH:mm:ss		
            /// </summary>
            public string deptTime { get; set; }
            /// <summary>
            /// 是否国际航班 0-国内航班；1- 国际航班		
            /// </summary>
            public int inter { get; set; }
        }

        #endregion



        #region 航班线上核验

        /// <summary>
        /// 航班线上核验
        /// </summary>
        public class P_OnlineVerify
        {
            /// <summary>
            /// 起飞日期	必填	格式YYYY-MM-DD
            /// 如,2018-08-08
            /// </summary>
            public string leaveDate
            { get; set; }

            /// <summary>
            /// 起飞日期类型	必填
            /// 当日传0
            /// 次日传1
            /// </summary>
            public string leaveType
            { get; set; }

            /// <summary>
            /// 乘机序号	必填	
            /// </summary>
            public string leaveNumber
            { get; set; }

            /// <summary>
            /// 旅客证件号码	必填
            /// </summary>
            public string certNo
            { get; set; }

            /// <summary>
            /// 旅客证件类型	必填
            /// 01=身份证
            /// 02=港澳通行证
            /// 03=台湾通行证
            /// 04=护照
            /// 10=军人证
            /// </summary>
            public string certType
            { get; set; }

            /// <summary>
            /// 旅客姓名	必填	
            /// </summary>
            public string pasName
            { get; set; }

            /// <summary>
            /// 出发口岸	必填	
            /// </summary>
            public string depPort
            { get; set; }
        }

        #endregion

        #region  行邮线下核验  P_OfflineVerify

        /// <summary>
        /// certType uses two-digit codes that differ from the single-digit codes in P_ZHX, so the
        /// two must not be mixed.
        /// </summary>
        public class P_OfflineVerify
        {
            /// <summary>旅客证件号码	必填	
            /// 与闯关证件号保持一致
            /// </summary>
            public string certNo
            { get; set; }

            /// <summary>
            /// 旅客证件类型	必填
            /// 01=公民身份证(回乡证)；
            /// 02=港澳通行证；
            /// 03=台湾通行证（台胞证）；
            /// 04=护照登记证；
            /// 10=军人身份证；
            /// </summary>
            public string certType
            { get; set; }

            /// <summary>
            /// 登机牌号	必填
            /// </summary>
            public string secCode
            { get; set; }

            /// <summary>
            /// 登机牌验证编码	必填
            /// </summary>
            public string secAuthCode
            { get; set; }

            /// <summary>
            /// 行程类型	必填
            /// 01=一般行程验核；
            /// 02=内地居民每半年累计8次创3万元核验；
            /// 03=内地居民单次10000元到15000元核验；
            /// 04=按台湾同胞办法核验（限2000元以下）
            /// </summary>
            public string leaveType
            { get; set; }

            /// <summary>
            /// 旅客姓名	必填
            /// </summary>
            public string pasName
            { get; set; }

            /// <summary>
            /// 旅客性别	必填
            /// M=男；
            /// F=女；
            /// </summary>
            public string pasSender
            { get; set; }

            /// <summary>
            /// 旅客国籍	必填
            /// CN=中国；
            /// HK=香港；
            /// MO=澳门；
            /// TW=台湾；
            /// 并按国际两字符代码（ISO3166-1_Alpha-2）	
            /// </summary>
            public string pasNationNality
            { get; set; }

            /// <summary>
            /// 旅客生日	必填	yyyy-MM-dd
            /// </summary>
            public string pasBirthday
            { get; set; }

            /// <summary>
            /// 发证机关所在省份及城市编码（地市级）	可选
            /// 具体编码见《发证机关省市代码编码表》
            /// </summary>
            public string pasAuthDep
            { get; set; }

            /// <summary>
            /// 证件有效开始日期	可选	yyyy-MM-dd
            /// </summary>
            public string startDate
            { get; set; }

            /// <summary>
            /// 证件有效结束日期	可选	yyyy-MM-dd
            /// </summary>
            public string endDate
            { get; set; }
        }

        #endregion

        #region 行邮线下核验-航班验核 航班信息登记 P_TravelInfo 

        /// <summary>
        /// Dates use the yyyy-MM-dd form, unlike P_SendPostVerify, which uses compact yyyyMMdd.
        /// </summary>
        public class P_TravelInfo
        {
            /// <summary>
            /// 航班号	必填	
            /// </summary>
            public string travelNo
            { get; set; }

            /// <summary>
            /// 航班日期	必填
            /// 格式：YYYY-MM-DD
            /// </summary>
            public string travelDate
            { get; set; }


            /// <summary>
            /// 舱号	可选
            /// </summary>
            public string travelCabin
            { get; set; }

            /// <summary>
            /// 出发口岸	必填
            /// 具体传AC035507
            /// </summary>
            public string depPort
            { get; set; }

            /// <summary>
            /// 到达口岸	必填
            /// </summary>
            public string arrPort
            { get; set; }

            /// <summary>
            /// 旅客姓名	必填
            /// </summary>
            public string pasName
            { get; set; }

            /// <summary>
            /// 旅客证件号码	必填
            /// </summary>
            public string certNo
            { get; set; }

            /// <summary>
            /// 登机牌识别码/二维码字符串	可选
            /// </summary>
            public string lpNo
            { get; set; }

            /// <summary>
            /// 进出境类型	可选	
            /// 1=进境；
            /// 2=出境。 默认是1
            /// </summary>
            public string jkType
            { get; set; }
        }

        #endregion

        #region 邮包推送  P_SendPostVerify

        /// <summary>
        /// orderNo is a public field while the others are properties; both are serialized by name.
        /// </summary>
        public class P_SendPostVerify
        {
            public string orderNo;

            /// <summary>
            /// 订单销售开始时间，
            /// 格式：yyyyMMddHHmmss
            /// </summary>
            public string saleDate
            { get; set; }

            /// <summary>
            /// 航班日期，
            /// 格式：yyyyMMdd
            /// </summary>
            public string fltDate
            { get; set; }

            /// <summary>
            /// 航班号，
            /// </summary>
            public string fltNumber
            { get; set; }

            /// <summary>
            /// 旅客姓名，
            /// </summary>
            public string pasNipp
            { get; set; }

            /// <summary>
            /// 旅客身份证号码
            /// </summary>
            public string pasName
            { get; set; }

            /// <summary>
            /// 门店代码 必填
            /// </summary>
            public string storeCode
            { get; set; }


            public string sktno
            { get; set; }


            public string jlbh
            { get; set; }
        }

        #endregion

        #region  邮包推送返回 R_SendPostVerify

        /// <summary>
        /// flag is the string "Y" or "N", not a boolean.
        /// </summary>
        public class R_SendPostVerify
        {
            /// <summary>
            /// 成功或失败的标志，
            /// Y：请求成功，
            /// N：请求失败
            /// </summary>
            public string flag
            { get; set; }

            /// <summary>
            /// 返回时时间
            /// </summary>
            public string flagDate
            { get; set; }
        }

        #endregion


        /// <summary>
        /// Numeric values are fixed and have gaps (for example 21-97, 104-800), so they are likely
        /// matched against stored ids; do not renumber them.
        /// </summary>
        public enum CYInterfaceId
        {
            /// <summary>
            /// 海南开达朗接口
            /// </summary>
            HNHKAB = 1,
            /// <summary>
            /// 智航信接口
            /// </summary>
            ZHX = 2,
            /// <summary>
            /// ERP 跨境支付 银联扫码
            /// </summary>
            ERP = 3,
            /// <summary>
            /// 环亮数据接口(修改版)
            /// </summary>
            HLSJ = 4,
            /// <summary>
            /// 环亮数据接口(修改版)   用于配码请求 后台请求海关接口
            /// </summary>
            HLSJ1 = 5,
            /// <summary>
            /// No description is given for this value.
            /// </summary>
            SJGO = 6,
            /// <summary>
            /// 环亮数据接口一机one
            /// </summary>
            HLSJYJYZ = 7,
            /// <summary>
            /// 分润计算
            /// </summary>
            PROFITSHARE = 8,
            /// <summary>
            /// U付
            /// </summary>
            UPAY = 9,
            /// <summary>
            /// 中凯招联金融
            /// </summary>
            ZRJCZK = 10,
            /// <summary>
            /// 银联
            /// </summary>
            YLPAY = 11,
            /// <summary>
            /// 邮栋
            /// </summary>
            POSTONG = 12,
            /// <summary>
            /// 邮栋token
            /// </summary>
            POSTONGTOKEN = 13,
            /// <summary>
            /// IEGO
            /// </summary>
            IEGO = 14,
            /// <summary>
            /// 猫酷
            /// </summary>
            MAOKU = 15,
            /// <summary>
            /// 摩波运周
            /// </summary>
            MoBoYunZhou = 16,
            /// <summary>
            /// Iegotoken
            /// </summary>
            IEGOTOKEN = 17,
            /// <summary>
            /// 抖音
            /// </summary>
            DOUYIN = 18,
            /// <summary>
            /// 银联存量小商户
            /// </summary>
            YHCLXS = 19,
            /// <summary>
            /// 银行中银
            /// </summary>
            YHCZYB = 20,
            /// <summary>
            /// 平台交易查询
            /// </summary>
            PLATFORM_CX = 98,
            /// <summary>
            /// 平台
            /// </summary>
            PLATFORM = 99,
            /// <summary>
            /// 云闪付拉起url
            /// </summary>
            ONLINE = 100,
            /// <summary>
            /// Text转SJL
            /// </summary>
            TOXSJL = 101,
            /// <summary>
            /// 微信刷脸
            /// </summary>
            WXFACE = 102,
            /// <summary>
            /// 基础-保存订单
            /// </summary>
            BASESAVEORDER = 103,
            /// <summary>
            /// 上海-诺诺发票平台
            /// </summary>
            NNFP = 801,
            /// <summary>
            /// 上海-诺诺发票平台-回调
            /// </summary>
            NNFP2 = 803,
            /// <summary>
            /// 上海-诺诺发票平台- 商户POST请求调用开发票
            /// </summary>
            NNFP3 = 804,

            /// <summary>
            /// 上海-博闻优数字发票
            /// </summary>
            BWYFP = 805,
            /// <summary>
            /// 上海-商家GO发票
            /// </summary>
            SJGOFP = 806,

            /// <summary>
            /// 上海-数金发票
            /// </summary>
            SJFPCH = 807,

            /// <summary>
            /// 数金自身
            /// </summary>
            SJZF = 808,

            /// <summary>
            /// 数金自身
            /// </summary>
            ZCSJFP = 809,

            /// <summary>
            /// 数科电子发票
            /// </summary>
            SJFP = 810,

            /// <summary>
            /// 免被右组合积分接口
            /// </summary>
            MBYZ_XCX = 811,

            /// <summary>
            /// 数金一次开票，往往开红字票后重开可用次数判断
            /// </summary>
            SJFPCH_YC = 812,

            /// <summary>
            /// 数科机场开票跨街道处理方式
            /// </summary>
            HXFP_WLMQJC = 813,

            /// <summary>
            /// hdcrm接口
            /// </summary>
            HDCRM = 814,

            /// <summary>
            /// 航知会
            /// </summary>
            HZHDLDZFP = 815,

            /// <summary>
            /// 第三方数科口岸外交查询接口 非空校验地址（机场外交票）
            /// </summary>
            JDFW = 901,
            /// <summary>
            /// No description is given for this value.
            /// </summary>
            JH_WEB = 902,
            KEMA = 903,

            /// <summary>
            /// 微脉-机场开票切换
            /// </summary>
            WLMQJCFP = 910,
            /// <summary>
            /// No description is given for this value.
            /// </summary>
            TRTZT = 911,

            /// <summary>
            /// This is the highest value defined.
            /// </summary>
            ZFT = 1000
        }

    }
}
