/*
 * Declares an empty class with only a parameterless constructor.
 */
namespace PaymentLib.MChinaUms
{
    public class MChinaUmsRefundInfo
    {
        public MChinaUmsRefundInfo()
        {
        }
    }
}
