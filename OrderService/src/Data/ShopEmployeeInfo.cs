/*
 * Adds two int counters to the inherited Person members; both read 0 until set, and neither setter
 * checks its value.
 */
using CommonService.PubData;
using Newtonsoft.Json;

namespace OrderService.Data
{
    public class ShopEmployeeInfo:Person
    {
        private int maxInx;
        private int ticktInx;
        /// <summary>
        /// 服务器销售编号=Xsbh - (stepInx -1),在序列化对象时不序列化此字段
        /// </summary>
        [JsonIgnore]
        public int MaxInx { get => maxInx; set => maxInx = value; }
        /// <summary>
        /// 销售编号(收银小票)
        /// </summary>
        public int TicktInx { get => ticktInx; set => ticktInx = value; }
    }
}
