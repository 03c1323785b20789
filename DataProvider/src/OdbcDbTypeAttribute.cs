/*
 * Property attribute that names an ODBC column type as text and returns it as an OdbcType through
 * the IDbTypeAttribute Value property; at most one per property, and not inherited.
 */
using System;
using System.Data.Odbc;
using Exceptions;

namespace DataProvider
{
    /// <summary>
    /// 特性：ODBC类型
    /// </summary>
    [AttributeUsage(
    AttributeTargets.Property,
    AllowMultiple = false,
    Inherited = false
    )]
    public class OdbcDbTypeAttribute : Attribute, IDbTypeAttribute
    {
        /// <summary>
        /// ODBC数据类型
        /// </summary>
        private OdbcType _dbType;
        private static readonly Type TypeOdbcDbType = typeof(OdbcType);

        /// <summary>
        /// 初始化ODBC类型
        /// </summary>
        /// <param name="dbTypeName"></param>
        public OdbcDbTypeAttribute(string dbTypeName)
        {
            // Parsing ignores case, so "varchar" yields OdbcType.VarChar; a name with no matching
            // member throws ArgumentException when the attribute is instantiated.
            _dbType = (OdbcType)Enum.Parse(TypeOdbcDbType, dbTypeName, true);
        }
        /// <summary>
        /// 返回ODBC类型,转换为Enum
        /// </summary>
        public Enum Value
        {
            get { return _dbType; }
        }
    }
}
