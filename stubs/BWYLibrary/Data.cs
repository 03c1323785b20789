// Stand-in for BWYLibrary's data classes (八维富 e-invoice issue request).
namespace BWYLibrary.Data
{
    /// <summary>
    /// 开票请求，invoiceType "2" 为冲红
    /// </summary>
    public class P_FPKJ
    {
        public string orderNo { get; set; }
        public int storeId { get; set; }
        public string invoiceType { get; set; }
    }
}
