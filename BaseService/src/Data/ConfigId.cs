namespace BaseService.Data
{
    /// <summary>
    /// 配置记录编号（CONFIG.JLBH），按配置分组。
    /// </summary>
    public class ConfigId
    {
        public enum 终端配置 : long
        {
            /// <summary>
            /// 值为"1"时养老宝按卡号加密码查会员（condType=3）。代码里看不出它的编号，此处接在 ConfigJlbh 之后取 1500001127。
            /// </summary>
            养老宝查询会员是否输入卡密码 = 1500001127
        }
    }
}
