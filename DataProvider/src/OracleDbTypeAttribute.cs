/*
 * Property attribute that turns an Oracle type name into an OracleDbType, exposed through
 * IDbTypeAttribute.Value. The names NUMBER and FLOAT are first rewritten to DECIMAL, so properties
 * declared with either bind as OracleDbType.Decimal. Every other name is parsed as given.
 */
using System;
using Oracle.ManagedDataAccess.Client;

namespace DataProvider
{
    /// <summary>
    /// 特性：Oracle类型
    /// </summary>
    [AttributeUsage(
    AttributeTargets.Property,
    AllowMultiple = false,
    Inherited = false
    )]
    public class OracleDbTypeAttribute : Attribute, IDbTypeAttribute
    {
        /// <summary>
        /// NUMBER类型
        /// </summary>
        private const string TYPE_NUMBER = "NUMBER";
       /// <summary>
       /// DECIMAL类型
       /// </summary>
        private const string TYPE_DECIMAL = "DECIMAL";
       /// <summary>
       /// FLOAT类型
       /// </summary>
        private const string TYPE_FLOAT = "FLOAT";
       
        /// <summary>
        /// Oracle类型
        /// </summary>
        private OracleDbType _dbType;
        private static readonly Type TypeOracleDbType = typeof(OracleDbType);

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="dbTypeName">Oracle类型 </param>
        public OracleDbTypeAttribute(string dbTypeName)
        {
            //替代NUMBER
            if (TYPE_NUMBER.Equals(dbTypeName))
            {
                // The match is exact and case-sensitive, so "number" or "Number" is not rewritten
                // and goes straight to Enum.Parse.
                dbTypeName = TYPE_DECIMAL;
            }

            //替代FLOAT
            if (TYPE_FLOAT.Equals(dbTypeName))
            {
                dbTypeName = TYPE_DECIMAL;
            }
            // Parsing ignores case; a name with no matching member throws ArgumentException when
            // the attribute is instantiated.
            _dbType = (OracleDbType)Enum.Parse(TypeOracleDbType, dbTypeName,true);
        }
        /// <summary>
        /// 返回Oracle类型
        /// </summary>
        public Enum Value
        {
            get { return _dbType; }
        }
    }
}
