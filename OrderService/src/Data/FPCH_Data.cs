/*
 * Two payloads for reversing electronic invoices. The constructors fill the public fields, and
 * ToString serializes the whole object with Json.NET, so the JSON keys are exactly the field
 * names, e.g. yddh, ddh and storeCode. Renaming a field changes the output.
 */
using Newtonsoft.Json;

namespace OrderService.Data
{
    /// <summary>
    /// 深圳微校电子发票冲红请求：原单与退货单的单据键（门店-款台-记录编号）
    /// </summary>
    public class SZWX_FPCH
    {
        /// <summary>
        /// Arguments are stored without checks; a null argument serializes as JSON null.
        /// </summary>
        public SZWX_FPCH(string yddh, string ddh, string storeCode)
        {
            this.yddh = yddh;
            this.ddh = ddh;
            this.storeCode = storeCode;
        }

        public string yddh;       //原单据键
        public string ddh;        //退货单据键
        public string storeCode;  //门店

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }

    /// <summary>
    /// 物联码企集成电子发票冲红请求：原订单号与原发票代码、号码
    /// </summary>
    public class WLMQJC_FPCH
    {
        public WLMQJC_FPCH(string orderNo, string fp_dm, string fp_hm)
        {
            this.orderNo = orderNo;
            this.fp_dm = fp_dm;
            this.fp_hm = fp_hm;
        }

        public string orderNo;  //原订单号
        public string fp_dm;    //发票代码
        public string fp_hm;    //发票号码

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
