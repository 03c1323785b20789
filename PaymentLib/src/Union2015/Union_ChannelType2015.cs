/*
 * Channel-type codes for the 2015 interface, one for each client device kind.
 */
namespace PaymentLib.Union2015
{
    public class Union_ChannelType2015
    {
        //PC、平板
        public const string Web = "07";
        //手机
        public const string Mobile = "08";
    }
}
