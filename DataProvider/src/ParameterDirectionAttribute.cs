/*
 * Property attribute for stored-procedure parameters that records a ParameterDirection parsed from
 * text, plus an optional binding position. Value returns the direction as an Enum and Position
 * returns the position. At most one is allowed per property, and it is not inherited.
 */
using System;
using System.Data;

namespace DataProvider
{
    /// <summary>
    /// 参数方向特性（通常只用于存储过程的参数）
    /// </summary>
    [AttributeUsage(
        AttributeTargets.Property,
        AllowMultiple = false,
        Inherited = false
        )]
    public class ParameterDirectionAttribute : Attribute
    {
        /// <summary>
        /// 参数方向
        /// </summary> 
        private ParameterDirection _direction;

        /// <summary>
        /// 在存储过程调用中的参数的绑定次序
        /// </summary>
        private int _position;
        private static readonly Type Direction =
            typeof(ParameterDirection);
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="direction">参数方向</param>
        public ParameterDirectionAttribute(string direction)
        {
            // Parsing ignores case, so "output" yields ParameterDirection.Output, and an unknown
            // name throws ArgumentException. With this constructor the position stays at its
            // default of 0.
            _direction = (ParameterDirection)Enum.Parse(Direction, direction, true);
        }
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="direction">参数方向</param>
        /// <param name="position">在存储过程调用中的参数的绑定次序</param>
        public ParameterDirectionAttribute(string direction, int position)
        {
            _direction = (ParameterDirection)Enum.Parse(Direction, direction, true);
            // The position is stored as given with no range check, so a negative number is kept.
            this._position = position;
        }
        /// <summary>
        /// 返回参数方向
        /// </summary>
        public Enum Value
        {
            get { return _direction; }
        }
        /// <summary>
        /// 返回存储过程调用中的参数的绑定次序  
        /// </summary>
        public int Position
        {
            get
            {
                return _position;
            }
        }

    }
}
