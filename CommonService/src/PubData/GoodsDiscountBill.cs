/*
 * Holds one goods discount record as private fields behind plain get/set properties, with no
 * logic, validation or defaults beyond the type defaults: ints and doubles start at 0 and strings
 * start at null. Money amounts are ints, counts and ratios are doubles, and DiscountRate alone is
 * a float.
 */
namespace CommonService.PubData
{
    /// <summary>
    /// 商品优惠单
    /// </summary>
    public class GoodsDiscountBill
    {
        private int billId;

        public int BillId
        {
            get { return billId; }
            set { billId = value; }
        }
        private int inx;

        public int Inx
        {
            get { return inx; }
            set { inx = value; }
        }
        private int refno;

        public int Refno
        {
            get { return refno; }
            set { refno = value; }
        }
        private int discountType;

        public int DiscountType
        {
            get { return discountType; }
            set { discountType = value; }
        }
        private int discountMoney;

        public int DiscountMoney
        {
            get { return discountMoney; }
            set { discountMoney = value; }
        }
        /// <summary>
        /// This is a double so a discount can cover a fractional quantity, while DiscountMoney
        /// beside it is a whole int.
        /// </summary>
        private double discountCount;

        public double DiscountCount
        {
            get { return discountCount; }
            set { discountCount = value; }
        }
        private int discountMoneyOne;

        public int DiscountMoneyOne
        {
            get { return discountMoneyOne; }
            set { discountMoneyOne = value; }
        }
        private int vipDiscountType;

        public int VipDiscountType
        {
            get { return vipDiscountType; }
            set { vipDiscountType = value; }
        }
        /// <summary>
        /// Single precision, unlike the double rates in the other discount classes. A rate such as
        /// 0.95 is stored with about seven significant digits and widens to 0.949999988 as a
        /// double.
        /// </summary>
        private float discountRate;

        public float DiscountRate
        {
            get { return discountRate; }
            set { discountRate = value; }
        }
        private int jxsyh;

        public int Jxsyh
        {
            get { return jxsyh; }
            set { jxsyh = value; }
        }

        /// <summary>
        /// These four promotion identifiers are strings, unlike the int BillId and Refno above.
        /// </summary>
        private string cxdbh;

        public string Cxdbh
        {
            get { return cxdbh; }
            set { cxdbh = value; }
        }
        private string cxdInx;

        public string CxdInx
        {
            get { return cxdInx; }
            set { cxdInx = value; }
        }
        private string cxfaid;

        public string Cxfaid
        {
            get { return cxfaid; }
            set { cxfaid = value; }
        }
        private string cxhdbh;

        public string Cxhdbh
        {
            get { return cxhdbh; }
            set { cxhdbh = value; }
        }
        /// <summary>
        /// Ftbl and Jkd are doubles with no range check; any value, including a negative one, is
        /// kept as given.
        /// </summary>
        private double ftbl;

        public double Ftbl
        {
            get { return ftbl; }
            set { ftbl = value; }
        }
        private int ssftfs;

        public int Ssftfs
        {
            get { return ssftfs; }
            set { ssftfs = value; }
        }
        private double jkd;

        public double Jkd
        {
            get { return jkd; }
            set { jkd = value; }
        }
        private double cxjj_hs;

        public double Cxjj_hs
        {
            get { return cxjj_hs; }
            set { cxjj_hs = value; }
        }
        private string discountContent;

        public string DiscountContent
        {
            get { return discountContent; }
            set { discountContent = value; }
        }

        /// <summary>
        /// 核验结果
        /// </summary>
        public int VerifyResult { get; set; }
    }
}
