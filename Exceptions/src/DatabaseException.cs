/*
 * Defines an exception for failed SQL operations that keeps the command being run and a
 * DatabaseExceptionType. Constructors without a type default to Wrong, and the message-only
 * constructor stores no command. ToString builds an HTML report from the command text, message,
 * type description and stack trace.
 */
using System;


namespace Exceptions
{
    #region 由系统开发人员发现，并需要开发者做出解决的数据库处理错误
    public enum DatabaseExceptionType
    {
        Wrong,      //数据库操作错误
        DatabaseExceptShow, ExecuteNonQuery, SQLExecuteError, SQLExecuteFailure, UNKNOW
    }
    #endregion


    /// <summary>
    /// 当进行SQL语句操作时，所引发的异常类。
	/// 包括：表不存在、特定条件下未取出特定数据、生成数据违反数据表规定等。
	/// </summary>  
    public class DatabaseException : ApplicationException
    {
        private DatabaseExceptionType _type;

        /// <summary>
        /// May be null, as the message-only constructor passes. ToString then prints an empty SQL
        /// line instead of reading CommandText.
        /// </summary>
        private System.Data.IDbCommand _dbCommand;

        /// <summary>
        /// 构造函数。
        /// </summary>
        /// <param name="message">用于说明异常原因的字符串。</param>
        /// <param name="comm">正在执行的SQL指令。</param>
        /// <param name="type">异常代码。</param>
        public DatabaseException(string message, System.Data.IDbCommand comm, DatabaseExceptionType type)
            : base(message)
        {
            _type = type;
            _dbCommand = comm;
        }

        public DatabaseException(string msg)
            : this(msg, null, DatabaseExceptionType.Wrong)
        {
        }

        public DatabaseException(string msg, System.Data.IDbCommand comm)
            : this(msg, comm, DatabaseExceptionType.Wrong)
        {
        }



        /// <summary>
        /// 生成异常对应的信息字符串。
        /// </summary>
        public override string ToString()
        {
            // The value assigned below is the separator passed as argument {4`}`, and it ends
            // every line of the report, the heading included.
            string rn = string.Empty;

            rn = "<br/>";

            // With only a message, the SQL line has nothing after its dash and the type line shows
            // the text for Wrong. Before a throw, the location line is empty.
            return string.Format("发生了数据库操作异常。详细信息如下：{4}" +
                                    "操作的SQL - {0}{4}" +
                                    "异常信息 - {1}{4}" +
                                    "异常类型 - {2}{4}" +
                                    "发生场所 - {3}{4}",
                                   _dbCommand == null ? string.Empty : _dbCommand.CommandText,
                                   this.Message,
                                   GetCodingExceptionType(_type),
                                   this.StackTrace, rn);
        }

        #region 辅助方法

        private string GetCodingExceptionType(DatabaseExceptionType t)
        {
            switch (t)
            {
                case DatabaseExceptionType.Wrong:
                    return "数据库操作错误";
                // Only Wrong has a description. The other members, such as ExecuteNonQuery, yield
                // a non-breaking-space entity.
                default:
                    return "&nbsp;";
            }
        }

        #endregion
    }
}
