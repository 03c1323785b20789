namespace BrivoRio.Manager
{
    /// <summary>
    /// 接口返回码：0 成功，2001 业务错误，2002 异常（与 ErrorMsg 的编码一致）
    /// </summary>
    public static class CustomCode
    {
        public const int Success = 0;
        public const int Msg = 2001;
        public const int Exception = 2002;
    }
}
