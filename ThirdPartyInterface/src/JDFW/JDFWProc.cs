/*
 * Adapters that send JDFW requests to CYInterface_JDFW.Proc.PosProc.General and turn its string
 * error into a MsgInfo with ErrorMsg.E2001. GetSaleInfo forwards the raw request object.
 * GetSaleInfo1 first parses the request text as P_GetJDDD JSON and forwards only its xsdd_jlbh
 * field. SaveProcedure parses its input as P_SaveProcedure and reports only whether that parse
 * succeeded.
 */
using CommonService.PubData;
using CommonService.Utils.Common;
using CommonService.Utils.Db;
using System;
using System.Web;
using System.Xml.Serialization;



namespace ThirdPartyInterface.JDFW
{
    /// <summary>
    /// 京东服务接口
    /// </summary>
    public class JDFWProc
    {
        public static bool GetSaleInfo(object reqObj, out object resObj, out MsgInfo msgInfo)
        {
            resObj = null;
            msgInfo = null;
            String retstr;
            if (!CYInterface_JDFW.Proc.PosProc.General(reqObj, out resObj, out retstr))
            {
                msgInfo = ErrorMsg.E2001(retstr);
                return false;
            }

            return true;
        }
        public static bool GetSaleInfo1(object reqObj, out object resObj, out MsgInfo msgInfo)
        {
            resObj = null;
            msgInfo = null;
            String retstr = "";
            P_GetJDDD req = null;

            try
            {
                // reqObj.ToString() must be JSON matching P_GetJDDD. If parsing throws, the method
                // returns false with msgInfo still null; the message is kept only in the local
                // retstr.
                req = JsonHelper.FromJson<P_GetJDDD>(reqObj.ToString());
            }
            catch (Exception)
            {
                retstr = "入参转化失败！";
                return false;
            }
            // Only the xsdd_jlbh string is passed on, so the callee receives that value rather
            // than the whole request.
            if (!CYInterface_JDFW.Proc.PosProc.General(req.xsdd_jlbh, out resObj, out retstr))
            {
                msgInfo = ErrorMsg.E2001(retstr);
                return false;
            }

            return true;
        }

        public static bool SaveProcedure(object reqObj, out object resObj, out MsgInfo msgInfo)
        {
            resObj = null;
            msgInfo = null;

            P_SaveProcedure req = null;

            try
            {
                req = JsonHelper.FromJson<P_SaveProcedure>(reqObj.ToString());
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
    }

    public class JDFW_CYRORIX_Proc
    {
    }

}
