/*
 * Extension forms of DbUtils.GetString and GetInt on any object, such as a DataRow cell;
 * conversion rules stay in DbUtils.
 */
namespace CommonService.Utils.Db
{
    /// <summary>
    /// DbUtils 取值的扩展方法写法：dt.Rows[i]["X"].GetString()、.GetInt()
    /// </summary>
    public static class DbUtilsExtensions
    {
        public static string GetString(this object data)
        {
            return DbUtils.GetString(data);
        }

        public static int GetInt(this object data)
        {
            return DbUtils.GetInt(data);
        }
    }
}
