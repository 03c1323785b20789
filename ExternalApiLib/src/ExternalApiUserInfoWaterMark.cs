/*
 * The same pair as the phone watermark, but this timestamp is a string.
 */
namespace ExternalApiLib
{
    public class ExternalApiUserInfoWaterMark
    {
        public string appid { get; set; }

        public string timestamp { get; set; }
    }
}
