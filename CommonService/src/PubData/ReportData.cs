/*
 * Report summary rows serialized with Newtonsoft.Json. JsonIgnore keeps ddlx out of ReportGroup
 * output, and keeps ddlx, orderFunction and djdStatus out of ReportGWZX output. Those values are
 * usable in memory but never appear in the JSON. Amounts are strings.
 */
using Newtonsoft.Json;

namespace CommonService.PubData
{
    /// <summary>
    /// 报表部门汇总
    /// </summary>
    public class ReportGroup
    {
        public int deptId;
        public string deptCode;
        public string deptName;
        [JsonIgnore]
        public int ddlx;
        public string amount;
        public int orderFunction;
        public int djdStatus;
    }

    /// <summary>
    /// 报表门店汇总
    /// </summary>
    public class ReportGWZX
    {
        public int shopId;
        public string shopCode;
        public string shopName;
        public string amount;
        [JsonIgnore]
        public int ddlx;
        [JsonIgnore]
        public int orderFunction;
        [JsonIgnore]
        public int djdStatus;
    }

    /// <summary>
    /// 报表付款方式汇总
    /// </summary>
    public class ReportPay
    {
        /// <summary>
        /// The defaults give empty code, name and type and amounts of "0", so these serialize as
        /// values rather than null. amount_bb and changeAmount have no default and stay null.
        /// </summary>
        public string code = "";
        public string amount = "0";
        public string amount_bb;
        public string changeAmount;
        public string amount_yy = "0";
        public string name = "";
        public string type = "";
    }

    /// <summary>
    /// 报表收款员汇总
    /// </summary>
    public class Repor_Casher
    {
        public int personId;
        public string personName;
        public string saleMoney;
    }
}
