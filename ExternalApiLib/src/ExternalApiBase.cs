/*
 * Wraps three Alipay mini-program operations behind bool-returning methods. Each method reports
 * failure through a message string and does not throw. GetClient builds a new DefaultAopClient
 * from the request parameters for every call. The login and trade methods each execute one SDK
 * request and copy selected response fields. The phone method makes no remote call: it decrypts
 * the data locally with AES and reads the resulting JSON. No state is kept between calls.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Aop.Api;
using Aop.Api.Request;
using Aop.Api.Response;
using Newtonsoft.Json.Linq;

namespace ExternalApiLib
{
    /// <summary>
    /// 外部平台(支付宝小程序)接口：登录换取用户标识、创建交易、解密手机号
    /// </summary>
    public class ExternalApiBase
    {
        private static IAopClient GetClient(ExternalApiRequestParam param)
        {
            // format falls back to json and the API version is fixed at 1.0. The private key signs
            // requests and the platform public key verifies responses.
            return new DefaultAopClient(param.foreignSystemUrl, param.appId, param.systemPrivateSecret, param.format ?? "json", "1.0",
                param.signType, param.systemPublicSecret, param.charset, false);
        }

        /// <summary>
        /// 用登录授权码换取用户标识和访问令牌
        /// </summary>
        public bool GetDataOfLogin(ExternalApiRequestParam param, string code, ref ExternalApiLoginInfo loginInfo, ref string msg)
        {
            try
            {
                AlipaySystemOauthTokenRequest request = new AlipaySystemOauthTokenRequest();
                request.GrantType = param.grantType;
                request.Code = code;
                AlipaySystemOauthTokenResponse response = GetClient(param).Execute(request);
                // On a platform-reported error, the sub-message is preferred over the generic
                // message when it is present.
                if (response.IsError)
                {
                    msg = response.SubMsg ?? response.Msg;
                    return false;
                }
                // loginInfo is replaced only on success; on failure the caller's object is left as
                // it was passed in.
                loginInfo = new ExternalApiLoginInfo { openId = response.UserId, externalId = response.AlipayUserId, accessToken = response.AccessToken };
                return true;
            }
            catch (Exception ex)
            {
                msg = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 创建交易(biz_content为请求业务参数JSON)
        /// </summary>
        public bool GetDataOfPayInfo(ExternalApiRequestParam param, string bizContent, out ExternalApiPayInfo payInfo, out string msg)
        {
            // The out values start as null and empty, so any failure leaves payInfo null.
            payInfo = null;
            msg = "";
            try
            {
                AlipayTradeCreateRequest request = new AlipayTradeCreateRequest();
                request.BizContent = bizContent;
                AlipayTradeCreateResponse response = GetClient(param).Execute(request);
                if (response.IsError)
                {
                    msg = response.SubMsg ?? response.Msg;
                    return false;
                }
                payInfo = new ExternalApiPayInfo { trade_no = response.TradeNo, out_trade_no = response.OutTradeNo };
                return true;
            }
            catch (Exception ex)
            {
                msg = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 解密小程序返回的手机号密文(AES/CBC/PKCS7，内容加密密钥，零向量；iv给出时用iv)
        /// </summary>
        public bool GetDataOfPhoneInfo(ExternalApiRequestParam param, string code, string encryptedData, string iv, ref ExternalApiPhoneInfo phoneInfo, ref string msg)
        {
            try
            {
                using (Aes aes = Aes.Create())
                {
                    aes.Key = Convert.FromBase64String(param.appAesSecret);
                    // A null or empty iv means a 16-byte zero vector.
                    aes.IV = string.IsNullOrEmpty(iv) ? new byte[16] : Convert.FromBase64String(iv);
                    aes.Mode = CipherMode.CBC;
                    aes.Padding = PaddingMode.PKCS7;
                    byte[] cipher = Convert.FromBase64String(encryptedData);
                    // Bad base64, a wrong key or broken padding throws here and comes back as the
                    // exception message.
                    string json = Encoding.UTF8.GetString(aes.CreateDecryptor().TransformFinalBlock(cipher, 0, cipher.Length));
                    JObject content = JObject.Parse(json);
                    // A missing code counts as success; only a code that is present and differs
                    // from 10000 is a failure.
                    if (content["code"] != null && (string)content["code"] != "10000")
                    {
                        msg = (string)content["subMsg"] ?? (string)content["msg"];
                        return false;
                    }
                    // mobile takes precedence over phoneNumber, and either may be null in the
                    // result.
                    phoneInfo = new ExternalApiPhoneInfo { phoneNumber = (string)content["mobile"] ?? (string)content["phoneNumber"], purePhoneNumber = (string)content["purePhoneNumber"] };
                    return true;
                }
            }
            catch (Exception ex)
            {
                msg = ex.Message;
                return false;
            }
        }
    }
}
