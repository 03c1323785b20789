/*
 * Phone number data: with and without area code, the country code, and a nested watermark.
 */
namespace ExternalApiLib
{
    public class ExternalApiPhoneInfo
    {
        /// <summary>
        /// phoneNumber	用户绑定的手机号（国外手机号会有区号）
        /// </summary>
        public string phoneNumber { get; set; }
        /// <summary>
        /// 没有区号的手机号
        /// </summary>
        public string purePhoneNumber { get; set; }

        public string countryCode { get; set; }

        /// <summary>
        /// Nested object holding an integer timestamp and an app id.
        /// </summary>
        public ExternalApiPhoneInfoWatermark watermark { get; set; }

    }
}
