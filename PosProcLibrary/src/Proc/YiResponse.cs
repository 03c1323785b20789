/*
 * Holds a call's success flag, error code and message, and a result object.
 */
using System;

namespace PosProcLibrary.Proc
{
    public class YiResponse
    {
        public bool success;
        public String errorCode;
        public String errorMsg;
        public YiResult result;

        
        public YiResponse()
        {
            // Result starts non-null, so readers need no null check unless it is reassigned.
            this.result = new YiResult();
        }
    }
}
