/*
 * Defines an exception for coding errors that carries a CodingExceptionType along with its
 * message. The type is stored at construction and read only by ToString. ToString turns the type
 * into a description and joins it with the message and stack trace as HTML lines.
 */
using System;

namespace Exceptions
{
    public enum CodingExceptionType
    {
        Forget,     // 只是忘记编写相关的代码
        Missing,    // 忘记编写相关处理代码
        Wrong,      // 处理代码写错了
        DEV_EXCEPTIONS_DEF_ERR, DEV_EXCEPTIONS_PARAM_ERR, Error, FileNotFount, InvalidEleMeet, KeyNotFoundException,
        MissingParameter, NoPara, NoSupportedGrammar, NotImplementedException, NotSupportSyntax, SQLParamNotExists,
        SQLParameterUnDefinedException, SupportedExSql, UnknownValueException, Unsupport, UnsupportedInstruct
    }

	/// <summary>
    /// 由于编码错误引发的异常类（开发中通知维护者更改）
	/// </summary>    
    public class CodingException : ApplicationException
    {
        /// <summary>
        /// Set once by a constructor. The message-only constructor fills in Forget.
        /// </summary>
        private CodingExceptionType _type;

        public CodingException(string message, CodingExceptionType type)
            : base(message)
        {
            _type = type;
        }

        public CodingException(string msg)
            : this(msg, CodingExceptionType.Forget)
        {
        }

        /// <summary>
        /// 生成异常对应的信息字符串。
        /// </summary>
        public override string ToString()
        {
            // Each part ends with <br/>, so the text is HTML. StackTrace is null until the
            // exception has been thrown, and string.Format then leaves that slot empty.
            return string.Format("发生了编码异常。详细信息如下：<br/>" +
                    "异常信息 - {0}<br/>" +
                    "异常类型 - {1}<br/>" +
                    "发生场所 - {2}<br/>",
                    this.Message, 
                    GetCodingExceptionType(_type), 
                    this.StackTrace
                    );
        }

        #region 辅助方法

        private string GetCodingExceptionType(CodingExceptionType t)
        {
            switch (t)
            {
                case CodingExceptionType.Forget:
                    return "忘记编写相关的代码";
                case CodingExceptionType.Missing:
                    return "缺少对当前情况的处理代码";
                case CodingExceptionType.Wrong:
                    return "代码编写错误(拼写错误等)";
                // Only Forget, Missing and Wrong have a description. Every other member, such as
                // SQLParamNotExists, lands here and yields an HTML non-breaking-space entity.
                default:
                    return "&nbsp;";
            }
        }
        #endregion
	}
}
