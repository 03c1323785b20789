/*
 * Wraps a single value in an object whose only field, data, holds it for a response.
 */
namespace CommonService.PubData
{
    /// <summary>
    /// 接口返回数据：单个值（字符串、列表或对象）包一层放进 ResultInfo.Data
    /// </summary>
    public class BaseResponseData<T>
    {
        public T data;

        public BaseResponseData(T data)
        {
            this.data = data;
        }
    }
}
