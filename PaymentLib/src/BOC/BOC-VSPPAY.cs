/*
 * Declares two empty classes, BOCInfo and BOCPay, with no members.
 */
namespace PaymentLib.BOC
{
    class BOCInfo
    {
    }
    class BOCPay
    {
    }
}
