/*
 * Defines field-only shapes for login requests and password change requests, and a login reply
 * holding a message and a token string.
 */
namespace CommonService.PubData
{
    /// <summary>
    /// 集成中台登录实体
    /// </summary>
    public class PlatformLoginData
    {
        public class LoginReq
        { 
            public string loginName;
            public string loginPwd;
            public string securityCode;
        }

        public class ChangePasswordReq
        {
            public string oldPwd;
            public string newPwd;
        }
        public class LoginResponse 
        { 
            public string Msg;
            public string Token;
        }
    }
}
