using System;

namespace DataProvider
{
    /// <summary>
    /// 用于描述一个实体类对应的表名
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class ModelDescription : System.Attribute
    {
        /// <summary>
        /// 表名，必须赋值
        /// </summary>
        public string TableName { get; set; }

        /// <summary>
        /// 存储过程名，用来创建/修改/删除/锁定（锁定只有在更新设置为悲观锁时才用）一条记录
        /// 删除时，只传主键参数
        /// </summary>
        public string ProcName { get; set; }

        /// <summary>
        /// 调用存储过程名，创建/修改/锁定（锁定只有在更新设置为悲观锁时才用）一条记录时使用的方法
        /// </summary>
        public string CallProcName { get; set; }

    }

    /// <summary>
    /// 用于描述一个属性是否是主键
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = false)]
    public class PrimaryKey : System.Attribute
    {
       

    }
    
}
