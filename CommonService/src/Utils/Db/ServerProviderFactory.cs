/*
 * Builds an IDataProvider from a data-source string, user, password and provider type name.
 * InitProvider picks a connection-string builder by substring of the provider name, or else parses
 * the DSN itself. It then calls the provider type's string constructor by reflection.
 */
using System;
using System.Linq;
using DataProvider;
using System.Configuration;
using BaseUtilsNew;

namespace CommonService.Utils.Db
{
    public class ServerProviderFactory
    {
       public  static IDataProvider GetDataprovider(string dsn, string user, string pwd, string providerName)
       {
            if(!string.IsNullOrEmpty(pwd))
            {
                Security crypter = new Security();
                // If Decrypt throws, pwd keeps its incoming value, so a plain-text password also
                // gets through.
                try
                {
                 pwd   = crypter.Decrypt(pwd);
                }   
                catch { }
            }

            return InitProvider(dsn, user, pwd, providerName);

        }
    
       public static IDataProvider InitProvider(string DSNstr, string USER, string PWD, string providerName)
       {
           // The type is resolved in the DataProvider assembly, so providerName must be a
           // namespace-qualified type name there.
           Type type = Type.GetType(providerName + ",DataProvider");
           string connstr = "";
           // Branches are tested in order, so a name containing both "oracle" and "sqlite" takes
           // the Oracle branch.
           if (providerName.ToLower().Contains(("oracle")))
           {
               connstr = BaseClass.GetORACLEConnstr(DSNstr, USER, PWD);
           }
           else if (providerName.ToLower().Contains(("sybase".ToLower())))
           {
               connstr = BaseClass.GetSybaseConnstr(DSNstr, USER, PWD);
           }
           else if (providerName.ToLower().Contains(("PostgreSqlDataProvider".ToLower())))
           {
               connstr = BaseClass.GetPostgreSQLConnstr(DSNstr, USER, PWD);
           }
           else if (providerName.ToLower().Contains(("SQLite".ToLower())))
           {
               connstr = BaseClass.GetSqlLiteConnstr(DSNstr, USER, PWD);
           }
           else
           {
               string pool = ConfigurationManager.AppSettings["POOL"];
               string charset = ConfigurationManager.AppSettings["CHARSET"];
               if(string.IsNullOrEmpty(charset))
               {
                   charset = "utf8";
               }

               connstr = "";
               // DSNstr must be "host,port,database": "db1,3306,app" gives Data
               // Source=db1;Port=3306;Database=app, and fewer than three parts throws
               // IndexOutOfRangeException.
               string[] strs = DSNstr.Split(new char[] { ',' });
               string host = strs[0];
               string port = strs[1];
               string database = strs[2];
               connstr += ("Data Source="+host+";Port="+port+";Database="+database+";User Id="+USER+";Password="+PWD+";charset='"+charset+"';");
               // The POOL setting is appended verbatim.
               connstr = connstr + pool;
           }



           var ctr = type.GetConstructor(new Type[] { typeof(string) });
           return (IDataProvider)ctr.Invoke(new Object[] { connstr });
       }

     
       
    }
}
