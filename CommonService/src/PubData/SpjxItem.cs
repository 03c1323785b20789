namespace CommonService.PubData
{
    /// <summary>
    /// 商品进销信息
    /// </summary>
    public class spjxItem
    {
        /// <summary>
        /// 商品名称
        /// </summary>
        public string name;

        /// <summary>
        /// 商品编码
        /// </summary>
        public string code;

        /// <summary>
        /// 商品ID
        /// </summary>
        public int id;

        /// <summary>
        /// 增值价——特殊标记 SALE_EX.BJ_ZZJH
        /// </summary>
        public int BJ_ZZJH = 0;

        /// <summary>
        /// 增值算法——特殊标记 SALE_EX.BJ_ZZXS
        /// </summary>
        public int BJ_ZZXS = 0;

        /// <summary>
        /// 已经进货标记 SALE_EX.BJ_YJJX
        /// </summary>
        public int BJ_YJJX = 0;

        /// <summary>
        /// 管屠商品标记 SALE_EX.BJ_GTSP
        /// </summary>
        public int BJ_GTSP = 0;
    }
}
