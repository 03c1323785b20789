/*
 * Property attribute that names an OLE DB column type as text and returns it as an OleDbType
 * through the IDbTypeAttribute Value property; at most one per property, and not inherited.
 */
using System;

namespace DataProvider
{
    /// <summary>
    /// 特性：OledDB类型
    /// </summary>
    [AttributeUsage(
        AttributeTargets.Property,
        AllowMultiple = false, 
        Inherited = false
        )]
    public class OleDbTypeAttribute :Attribute, IDbTypeAttribute
    {
        /// <summary>
        /// OleDB数据类型
        /// </summary>
        private System.Data.OleDb.OleDbType _dbType;

        private static readonly Type TypeOleDbType =
            typeof(System.Data.OleDb.OleDbType);

        /// <summary>
        /// 初始化OleDB类型
        /// </summary>
        /// <param name="dbTypeName"></param>
        public OleDbTypeAttribute(string dbTypeName)
        {
            // Enum.Parse ignores case here, so "integer" and "Integer" both yield
            // OleDbType.Integer; an unrecognised name throws ArgumentException when reflection
            // creates the attribute.
            _dbType = (System.Data.OleDb.OleDbType)Enum.Parse(TypeOleDbType, dbTypeName, true);
        }
        /// <summary>
        /// 返回OleDB类型,转换为Enum
        /// </summary>
        public Enum Value
        {
            get { return _dbType; }
        }
    }
}
