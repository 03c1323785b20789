namespace CommonService.PubData
{
    /// <summary>
    /// T is restricted to reference types, so Data defaults to null when nothing is returned.
    /// </summary>
    public class ResultInfo<T> where T : class
    {
       
        /// <summary>
        /// 接口返回 Code
        /// </summary>
        public string Code;

        /// <summary>
        /// 接口消息 Msg
        /// </summary>
        public string Msg;
       

        /// <summary>
        /// 返回多个字段时使用
        /// tips是对失败或成功原因的一个简单说明
        /// </summary>
        public string Tips;
        /// <summary>
        /// 返回数据
        /// </summary>
        public T Data;
    }
}
