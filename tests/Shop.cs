using System;
using System.Collections.Generic;
using System.Net.Http;
using CommonService.PubData;
using CommonService.Utils.Crypto;
using DataProvider;
using Newtonsoft.Json.Linq;

namespace BackEnd.Tests
{
    /// <summary>
    /// A shop under one random id, as a till meets it on the started site: a signing system (POS_SYSTEM), a store, a
    /// till set up on a device, a cash pay method of that till, and a cashier of the store. Dispose removes them.
    /// </summary>
    internal class Shop : IDisposable
    {
        /// <summary>The started site (run.sh start; PORT as run.sh takes it).</summary>
        internal static readonly string Site = "http://127.0.0.1:" + (Environment.GetEnvironmentVariable("PORT") ?? "8080") + "/";

        public readonly IDataProvider Db;
        public readonly int Id = new Random().Next(100000, 999999999);
        public string SysKey => "K" + Id;
        public string Secret => "S" + Id;
        public string Store => Id.ToString();
        public string Till => "T" + Id;
        public string Device => "D" + Id;
        public string Cashier => "C" + Id;

        public Shop()
        {
            BaseServiceTests.KeepAppConfig();
            Db = DataProviderTests.Provider();
            Sql("INSERT INTO POS_SYSTEM (ID, NAME, SYSKEY, SECRETKEY) VALUES (:ID, 'POS', :SYSKEY, :SECRETKEY)");
            Sql("INSERT INTO FDDEF (FDBH, FDMC) VALUES (:ID, '门店')");
            Sql("INSERT INTO SKTGROUP (ID, NAME, FDBH) VALUES (:ID, '款台组', :ID)");
            Sql("INSERT INTO VELLAVAN (SKTNO, FDBH, GROUPID) VALUES (:SKTNO, :ID, :ID)");
            Sql("INSERT INTO POSCFG (TERMINAL, SKTNO, FDBH) VALUES (:TERMINAL, :SKTNO, :ID)");
            Sql("INSERT INTO SKFS (CODE, NAME, TYPE, ZLCLFS, XSSX) VALUES (:ID, '现金', 1, 0, 1)");
            Sql("INSERT INTO VELLAVAN_SKFS (SKTNO, SKFSID) VALUES (:SKTNO, :ID)");
            Sql("INSERT INTO BM (DEPTID, BMDM, DEPT_NAME, FDBH) VALUES (:ID, 'B01', '收银部', :ID)");
            Sql("INSERT INTO RYXX (PERSON_ID, RYDM, PERSON_NAME, DEPTID, WORK_TYPE, STATUS) VALUES (:ID, :RYDM, '收银员', :ID, 1, 1)");
            Db.ExecuteNonQuery("INSERT INTO XTCZY (PERSON_ID, LOGIN_PASSWORD) VALUES (:PERSON_ID, :LOGIN_PASSWORD)",
                new { PERSON_ID = Id, LOGIN_PASSWORD = new BaseUtilsNew.Security().Encrypt("1234".PadRight(12, ' ')) });
            Sql("INSERT INTO XTCZY_POSQX (PERSON_ID, MSG_ID, VALUE, CAPTION, LX) VALUES (:ID, '1', '1', '退货', 0)");
        }

        /// <summary>Runs a statement with the shop's keys (:ID, :SYSKEY, :SECRETKEY, :SKTNO, :TERMINAL, :RYDM) bound.</summary>
        public void Sql(string sql)
        {
            Db.ExecuteNonQuery(sql, new { ID = Id, SYSKEY = SysKey, SECRETKEY = Secret, SKTNO = Till, TERMINAL = Device, RYDM = Cashier });
        }

        /// <summary>Posts to a route (such as cyapi/pos/common/login) signed as the shop's tills do.</summary>
        public JObject Post(string route, object param)
        {
            return Post(route, param, SysKey, Secret);
        }

        /// <summary>
        /// Posts the form fields sys_key, timestamp, format, version, Params_json (URL-encoded once more: BaseController
        /// decodes it again), the mini-program's token where given, and the sign that BaseController checks.
        /// </summary>
        public static JObject Post(string route, object param, string sysKey, string secret, string token = null)
        {
            string json = JObject.FromObject(param).ToString(Newtonsoft.Json.Formatting.None);
            var info = new BaseParamInfo
            {
                sys_key = sysKey,
                timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                format = "json",
                version = "1.0",
                Params_json = json,
                token = token,
                secretkey = secret
            };
            var form = new Dictionary<string, string>
            {
                { "sys_key", info.sys_key }, { "timestamp", info.timestamp }, { "format", info.format },
                { "version", info.version }, { "Params_json", Uri.EscapeDataString(json) }, { "sign", EncryptUtils.GetSignStr(info) }
            };
            if (token != null)
            {
                form["token"] = token;
            }
            using (var client = new HttpClient())
            {
                var res = client.PostAsync(Site + route, new FormUrlEncodedContent(form)).Result;
                return JObject.Parse(res.Content.ReadAsStringAsync().Result);
            }
        }

        public void Dispose()
        {
            foreach (string sql in new[] {
                "DELETE FROM POS_SYSTEM WHERE ID = :ID", "DELETE FROM FDDEF WHERE FDBH = :ID", "DELETE FROM SKTGROUP WHERE ID = :ID",
                "DELETE FROM VELLAVAN WHERE SKTNO = :SKTNO", "DELETE FROM POSCFG WHERE SKTNO = :SKTNO", "DELETE FROM POS_MONITOR WHERE SKTNO = :SKTNO",
                "DELETE FROM SKFS WHERE CODE = :ID", "DELETE FROM VELLAVAN_SKFS WHERE SKTNO = :SKTNO", "DELETE FROM BM WHERE DEPTID = :ID",
                "DELETE FROM RYXX WHERE PERSON_ID = :ID", "DELETE FROM XTCZY WHERE PERSON_ID = :ID", "DELETE FROM XTCZY_POSQX WHERE PERSON_ID = :ID" })
            {
                Sql(sql);
            }
        }
    }
}
