/*
 * An integer timestamp paired with an app id, nested under phone info.
 */
namespace ExternalApiLib
{
    public class ExternalApiPhoneInfoWatermark
    {
        public int timestamp { get; set; }
        public string appid { get; set; }

    }
}
