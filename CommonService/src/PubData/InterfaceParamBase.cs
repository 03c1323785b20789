/*
 * Holds one external interface's settings: an integer id, a name, a URL, two key strings and ten
 * spare string slots. Every property is a plain get/set over its own private field, with no
 * validation or conversion. Unset strings therefore read as null and an unset Id reads as 0.
 */
namespace CommonService.PubData
{
    /// <summary>
    /// 接口配置参数基类
    /// </summary>
    public class InterfaceParamBase
    {

        private int id;

        /// <summary>
        /// 接口Id
        /// </summary>
        public int Id
        {
            // Passes the value straight through, so zero or negative ids are accepted as given.
            get { return id; }
            set { id = value; }
        }

        private string name;
        /// <summary>
        /// 接口名称
        /// </summary>
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        private string url;
        /// <summary>
        /// 接口路径
        /// </summary>
        public string Url
        {
            get { return url; }
            set { url = value; }
        }
        /// <summary>
        /// Appkey and Appsecret are labelled only as parameters 1 and 2. The class gives them no
        /// format and stores whatever string is assigned.
        /// </summary>
        private string appkey;

        /// <summary>
        /// 参数1
        /// </summary>
        public string Appkey
        {
            get { return appkey; }
            set { appkey = value; }
        }

        private string appsecret;
        /// <summary>
        /// 参数2
        /// </summary>

        public string Appsecret
        {
            get { return appsecret; }
            set { appsecret = value; }
        }
        /// <summary>
        /// Val1 to Val8 are generic slots. Their labels number them 3 to 8, but Val6, Val7 and Val8
        /// all carry the label 8, so go by the property name when telling the last three apart.
        /// </summary>
        private string val1;
        /// <summary>
        /// 参数3
        /// </summary>

        public string Val1
        {
            get { return val1; }
            set { val1 = value; }
        }
        private string val2;
        /// <summary>
        /// 参数4
        /// </summary>

        public string Val2
        {
            get { return val2; }
            set { val2 = value; }
        }
        private string val3;
        /// <summary>
        /// 参数5
        /// </summary>

        public string Val3
        {
            get { return val3; }
            set { val3 = value; }
        }
        private string val4;
        /// <summary>
        /// 参数6
        /// </summary>

        public string Val4
        {
            get { return val4; }
            set { val4 = value; }
        }
        private string val5;
        /// <summary>
        /// 参数7
        /// </summary>

        public string Val5
        {
            get { return val5; }
            set { val5 = value; }
        }
        private string val6;
        /// <summary>
        /// 参数8
        /// </summary>

        public string Val6
        {
            get { return val6; }
            set { val6 = value; }
        }
        private string val7;
        /// <summary>
        /// 参数8
        /// </summary>

        public string Val7
        {
            get { return val7; }
            set { val7 = value; }
        }
        private string val8;
        /// <summary>
        /// 参数8
        /// </summary>

        public string Val8
        {
            get { return val8; }
            set { val8 = value; }
        }
        private string val9;

        /// <summary>
        /// 客户台账编号
        /// </summary>
        public string Val9
        {
            get { return val9; }
            set { val9 = value; }
        }
        private string val10;

        /// <summary>
        /// 参数10 渠道代码 值为参数配置表配置的TAGCode 渠道代码 注：缓存为查询对冲用
        /// </summary>
        public string Val10
        {
            get { return val10; }
            set { val10 = value; }
        }

    }
}
