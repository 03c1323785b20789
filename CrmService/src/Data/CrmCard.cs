namespace CrmService.Data
{
    /// <summary>
    /// 储值卡
    /// </summary>
    public class CashCard
    {
        public int cardId;              //卡ID
        public string cardCode;         //卡号
        public int cardTypeId;          //卡类型ID
        /// <summary>
        /// Kept as a string; nothing here parses or checks the date.
        /// </summary>
        public string cardDateValid;    //有效期
        /// <summary>
        /// Balance and bottom are doubles and can hold fractions, unlike the int money fields of
        /// the payment requests.
        /// </summary>
        public double balance;          //余额
        public double bottom;           //底额
        public bool canReturn;          //可退货
    }

    /// <summary>
    /// 查询是否已有预售的入参
    /// </summary>
    public class QueryExistPreSale
    {
        public string sktno;            //收款台号
        public string storeCode;        //门店编码
        public string deptcode;         //部门编码
        public string spcode;           //商品编码
        public string vipid;            //会员ID
        public string prom_id;          //促销ID
    }

    public class R_QueryExistPreSale
    {
        /// <summary>
        /// Reads false until set.
        /// </summary>
        public bool cansale;            //可否销售
    }
}
