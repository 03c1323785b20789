namespace CommonService.Utils.Db
{
    /// <summary>
    /// SQL 参数对象：DataProvider 按公共属性绑定参数，本类没有属性，表示不带参数
    /// </summary>
    public class DbParamList
    {
    }
}
