/*
 * Handles a POS payment POST. It reads the request body into a parameter model, hands that model
 * to the third-party PosPay_o2o call, and maps the result into a ResultInfo envelope. The local
 * flag b decides the shape of the response. On success it holds Code "0" and the wrapped data. On
 * failure it holds the returned data's flag and message, or the error from parsing when no data
 * came back. Every path stops the timer and logs the response with the elapsed milliseconds.
 */
using System;
using CommonService.PubData;
using System.Web.Http;
using CommonService;
using System.Web;
using System.Diagnostics;

namespace BrivoRio.Controllers.POS
{
    [RoutePrefix("cyapi/pos/o2o")]
    public class O2OController : BaseController
    {
        /// <summary>
        /// PosO2O支付
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("PosPay_o2o")]
        public ResultInfo<object> PosPay_o2o()
        {
            // The request path is the key passed to GetParamObject and the prefix of every log
            // entry for this call.
            string action = HttpContext.Current.Request.Url.LocalPath;

            Stopwatch sw = new Stopwatch();
            sw.Start();

            ResultInfo<object> resultModel = new ResultInfo<object>();
            MsgInfo errorModel = null;
            R_PosO2OPay data = null;
            bool b = false;

            try
            {
                P_PosO2OPay paramModel = GetParamObject<P_PosO2OPay>(action, false, out errorModel);
                if (errorModel == null)
                {
                    try
                    {
                        // data is passed by ref, so whatever the call fills in is what the
                        // response carries; any return value other than -1, including other
                        // negatives, leaves b true.
                        int retflag = ThirdPartyInterface.Pos_o2o.PosPay_o2o(paramModel, ref data);
                        if(retflag == -1)
                        {
                            b = false;
                            errorModel = ErrorMsg.E2001("PosPay_o2o", "PosPay_o2o失败！");
                        }
                        else
                        {
                            b = true;
                        }
                        // When the call returns -1 and has filled data, the failure branch below
                        // reports data.returnflag, so the caller sees Code "-1" and data.returnMsg
                        // rather than the E2001 message.
                        data.returnflag = retflag.ToString();
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Error(action, this.RequestId, "privolix支付-异常" + ex.Message,"支付失败!");
                        resultModel.Code = "2002";
                        resultModel.Msg = "privolix支付发生异常";
                    }
                }


                if (!b)
                {
                    if (data == null)
                    {
                        resultModel.Code = errorModel.code;
                        resultModel.Msg = errorModel.msg;
                        resultModel.Tips = errorModel.tips;
                    }
                    else
                    {
                        resultModel.Code = data.returnflag;
                        resultModel.Msg = data.returnMsg;
                        resultModel.Tips = data.returnMsg;
                        resultModel.Data = data;
                    }
                }
                else
                {
                    resultModel.Code = "0";
                    resultModel.Data = data;
                    resultModel.Data = MakeResponseData(resultModel.Data);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(action, this.RequestId, "支付-异常" + ex.Message);
                resultModel.Code = "2002";
                resultModel.Msg = "支付发生异常";
            }
            // The timer stops after both catches, so the logged time covers parsing, the
            // third-party call and result mapping even when an exception was caught.
            sw.Stop();
            string time = sw.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(action + "_response]_processTime[" + time + "]_", this.RequestId, resultModel);
            return resultModel;
        }
    }
}
