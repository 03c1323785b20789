/*
 * Request and response shapes for getting a system's database settings from the platform service.
 * The request names a system. One response lists connection strings per system, another returns
 * key/value configuration entries, and the last type describes one database entry listed in such a
 * configuration value.
 */
namespace PlatformService.Data
{
    /// <summary>
    /// 中台系统信息（数据库连接配置）
    /// </summary>
    public class PlatformData_SystemInfo
    {
        public class PlatformData_SystemInfo_Request
        {
            public string sysId;        //系统ID
            public string m_authid;
        }

        /// <summary>
        /// BFPLAT.BFLIB.DBLINKINFO.GETLIST 返回的连接
        /// </summary>
        public class PlatformData_SystemInfo_Reponse
        {
            public int sysid;
            public string userName;
            public string password;
            public string connStr;
            public int dbType;
        }

        /// <summary>
        /// BFPLAT.CACHE.GETCONFIGCACHELIST 返回的配置项
        /// </summary>
        public class PlatformData_SystemInfo_Yun_Reponse
        {
            public int sysid;
            public string key;
            public string value;
        }

        /// <summary>
        /// 配置项 SAAS_POS_FDLIST 中的数据库
        /// </summary>
        public class PlatformData_SystemInfo_Yun_DataBase
        {
            public string userID;
            public string password;
            public string dbAddr;
            public string Port;
            public string dataSource;
            public int dbType;
        }
    }
}
