/*
 * Defines a parameterless exception for access without login that always carries the fixed message
 * given to its base.
 */
using System;
namespace Exceptions
{
    /// <summary>
    /// 当访问受登录控制的页面时，如果没有完成登录则引发此异常类
    /// 异常处理的策略是跳转到登录页面			 
    /// </summary>
    public class NoLoginException : System.ApplicationException
    {
        public NoLoginException()
            : base("没有登录")
        {

        }
    }
}
