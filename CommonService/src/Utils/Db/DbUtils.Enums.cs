namespace CommonService.Utils.Db
{
    public enum DbType
    {
        MySql,//MYSQL
        SqlServer,//MsSql
        Sqlite,//Sqlite
        Oracle,//Oracle
        PostgreSQL,//PostgreSQL
        PolarDB,//PolarDB兼容ORACLE
        Sybase,//Sybase
        ACCESS,//Access
        //同义名
        MYSQL = MySql,
        SQLSERVER = SqlServer,
        SQLite = Sqlite,
        ORACLE = Oracle,
        DbType_Mysql = MySql,
        /// <summary>
        /// GetCurrentDbType never returns this member, so none of the SQL adapters branch on it.
        /// </summary>
        ServicePronvider = 99//服务方式
    }

    public enum DbConnection
    {
        BFAPP,
        BFPOS,
        HQ,
    }
}
