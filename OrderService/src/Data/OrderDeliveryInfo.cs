/*
 * Holds delivery details for an order as auto-properties with no checks: strings read null and
 * deliveryType reads 0 until set. TicketInfo keeps its own separate deliveryType.
 */
using CommonService.PubData;

namespace OrderService.Data
{
    public class OrderDeliveryInfo
    {
        public string userId { get; set; }
        public string userName { get; set; }
        public string userMphone { get; set; }
        public string recvUserName { get; set; }
        public string recvMphone { get; set; }
        public string recvAddress { get; set; }
        public string districtCode { get; set; }
        public string districtName { get; set; }
        public string remark { get; set; }
        public int deliveryType { get; set; }

    }
}
