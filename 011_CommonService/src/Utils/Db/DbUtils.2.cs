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
        Sybase//Sybase

    }

    public enum DbConnection
    {
        BFAPP,
        BFPOS,
    }
}
