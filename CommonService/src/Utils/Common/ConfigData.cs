
/*
 * Groups configuration types under one outer class: record numbers (as an enum member and as a
 * constant), a settings holder whose constructor fills in defaults, and plain records for config
 * entries, duty-free config rows and countries. The only code that runs is the ConfigDataItem
 * constructor, so nothing here is shared between types and no call order applies.
 */
namespace CommonService.Utils.Common
{
    public class ConfigData
    {
        /// <summary>
        /// 配置记录编号（CONFIG.JLBH）。代码里看不出这两个编号，此处接在 ConfigJlbh 之后取值。
        /// </summary>
        public enum ConfigData_Index
        {
            /// <summary>
            /// The explicit value lets a cast to int or long give the record number itself.
            /// </summary>
            USE_POSITION = 1500001128   //使用多岗位，值为"1"时按 RYXX_TYPE 查人员岗位
        }

        public class ConfigConstant
        {
            /// <summary>
            /// A long constant, so it can be passed where a long record number is expected without
            /// casting.
            /// </summary>
            public const long OUT_TESTCON_TIMEOUT_LONG = 1500001129;   //脱机心跳超时（秒）
        }
       
        /// <summary>
        /// Fields are public and writable, so callers can replace any default after construction.
        /// </summary>
        public class ConfigDataItem
        {
            /// <summary>
            /// 状态查询结果，默认为"2"
            /// </summary>
            public string ZTCXJG;
            /// <summary>
            /// 小票回联英，默认为1
            /// </summary>
            public int XPHLY;
            /// <summary>
            /// TO 自提模式，默认为0
            /// </summary>
            public int TOZT;
            /// <summary>
            /// TO 查询自提状态，默认为0
            /// </summary>
            public int TOCXZT;
            /// <summary>
            /// TO 报关行取单，默认为-1
            /// </summary>
            public string BGHQD;
            /// <summary>
            ///  KCKZ方式，默认为1
            /// </summary>
            public int KCKZFS;
            /// <summary>
            ///  查询商品条数，默认为30
            /// </summary>
            public int CXSPCOUNT;

            /// <summary>
            /// 默认为空 
            /// </summary>
            public string BulkSP_ZL;

            /// <summary>
            /// 散装商品格式，默认为空 
            /// </summary>
            public string BulkSP_JE;

            /// <summary>
            /// 散装商品格式，默认为空 
            /// </summary>
            public string BulkSP_SL;

             
            /// <summary>
            /// Defaults to 5 in the constructor.
            /// </summary>
            public int PLULENGTH;
            /// <summary>
            /// Assigns every field, so a new instance never holds null strings; the three BulkSP
            /// fields start as empty strings.
            /// </summary>
            public ConfigDataItem()
            {
                ZTCXJG = "2";
                XPHLY = 1;
                TOZT = 0;
                TOCXZT = 0;
                BGHQD = "-1";
                KCKZFS = 1;
                CXSPCOUNT = 30;
                BulkSP_ZL = "";
                BulkSP_JE = "";
                BulkSP_SL = "";
                 
                PLULENGTH = 5;
            }

        }


        /// <summary>
        /// Has no constructor, so id starts at 0 and value and desc start null.
        /// </summary>
        public class ConfigInfo
        {
            public int id;
            public string value;
            public string desc;
        }


        /// <summary>
        /// Has no constructor, so numbers start at 0 and strings start null until filled in.
        /// </summary>
        public class FREETAX_ConfigInfo
        {
            public int lx;
            public long id;
            public string name;
            public string cname;
            public string content;
            public string content1;
            public string content3;
            public string content4;
            public string content5;
            public string content6;
        }


        /// <summary>
        /// Both fields start null.
        /// </summary>
        public class COUNTRY
        {
            public string code;
            public string name;
        }

        

    }
   
}
