/*
 * Serializable result of BestPayCore requests: success flag, code, messages and payload string.
 */
using System;

namespace PaymentLib.BestPay
{
    [Serializable]
    public class BaseResultInfo
    {
        public bool flag;
        public string code;
        public string msg;
        public string errormsg;
        public string data;
    }
}
