/*
 * Carries an order number and a flag that defaults to 0.
 */
namespace OrderService.Data
{
    public class QueryData
    {
        public string orderNo;
        public int flag = 0; //1.获取退货小票 2.获取换货小票
    }
}
