/*
 * Defines an exception for errors during data deletion whose ToString returns just the message,
 * with no stack trace.
 */
using System;
namespace Exceptions
{
    /// <summary> 当进行数据删除时出现错误时，引发此异常类 </summary>
    public class DeleteException : System.ApplicationException
    {

        public DeleteException(string message)
            : base(message)
        {
        }

        public override string ToString()
        {
            return this.Message;
        }
    }
}
