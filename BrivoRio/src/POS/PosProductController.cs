/*
 * Exposes POS register endpoints for printing the shift report, saving a stock count, listing
 * categories, listing a category's goods and searching goods. Every action follows one pipeline.
 * GetParamObject, inherited from BaseController, turns the request into a typed parameter object
 * and reports parse problems through msgInfo. The business proc runs only while msgInfo is still
 * null, and its outcome is copied into the ResultInfo Code, Msg and Tips. Any exception becomes
 * code 2002 with a fixed message, and each action times itself and logs the reply under the
 * request's local path and the inherited RequestId.
 */
using BaseService.Inventory;
using CommonService;
using CommonService.PubData;
using GoodsService.Bussiness;
using Stimulsoft.Report;
using Stimulsoft.Report.Export;
using System;
using System.Web.Http;
using System.Diagnostics;
using System.Web;
using OrderService.Proc;

namespace BrivoRio.Controllers.POS
{
    /// <summary>
    /// 收银端商品
    ///</summary>
    [RoutePrefix("cyapi/pos/product")]
    public class PosProductController: BaseController
    {
        #region 报表打印
        /// <summary>
        /// 报表打印
        /// 班报
        /// </summary>
        [Route("printreport"), HttpPost]
        public ResultInfo<object> PrintReport()
        {
            string methodName = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            ResultInfo<object> resp = new ResultInfo<object>();
            MsgInfo msgInfo = null;
            bool result = false;
            // Log key, e.g. "/cyapi/pos/product/printreport_response]", which the final log call
            // extends to "/cyapi/pos/product/printreport_response]_processTime[15ms]_".
            string logRequestInfo = methodName + "_response]";
            try
            {
                // A parse failure leaves result false, so the next branch reports the parse
                // message instead of calling the proc.
                P_Report objJson = GetParamObject<P_Report>(methodName, false, out msgInfo);
                if (msgInfo == null)
                {
                    result = SMG_OrderCommProc.PrintReport(objJson,out msgInfo);
                }
                // Success here is the proc's boolean, not msgInfo. The false branch reads msgInfo,
                // so a failing proc must set it; otherwise the null access is caught and reported
                // as 2002.
                if (!result)
                {
                    resp.Code = msgInfo.code;
                    resp.Msg = msgInfo.msg;
                    resp.Tips = msgInfo.tips;
                }
                else
                {
                    resp.Code = "0";
                    resp.Msg = "操作成功";
                    // A print request returns no payload.
                    resp.Data = null;
                }
            }
            catch (Exception ex1)
            {
                // RequestId ties this error entry to the response entry logged at the end of the
                // action.
                LogHelper.Error("班报打印-异常", RequestId, ex1);
                resp.Code = "2002";
                resp.Msg = "班报打印发生异常";
            }
            // The stopwatch stops after the catch, so the time covers parsing, the proc and any
            // exception handling.
            stopwatch.Stop();
            string processTime = stopwatch.ElapsedMilliseconds + "ms";
            LogHelper.Info($"{logRequestInfo}_processTime[{processTime}]_", RequestId, resp);
            return resp;
        }
        #endregion

        #region 保存盘点
        /// <summary>
        /// 保存盘点
        /// </summary>
        [Route("saveinventory"), HttpPost]
        public ResultInfo<object> SaveInventory()
        {
            string methodName = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            ResultInfo<object> resp = new ResultInfo<object>();
            MsgInfo msgInfo = null;
            bool result = false;
            string logRequestInfo = methodName + "_response]";
            try
            {
                P_Inventory objRequest = GetParamObject<P_Inventory>(methodName, false, out msgInfo);
                if (msgInfo == null) {
                    // Same contract as the report: true means saved, and false must come with
                    // msgInfo explaining why.
                    result = InventoryProc.SaveInventory(objRequest, out msgInfo);
                }
                if (!result)
                {
                    resp.Code = msgInfo.code;
                    resp.Msg = msgInfo.msg;
                    resp.Tips = msgInfo.tips;
                }
                else
                {
                    resp.Code = "0";
                    resp.Msg = "操作成功";
                    resp.Data = null;
                }
            }
            catch (Exception ex1)
            {
                LogHelper.Error("保存盘点-异常", RequestId, ex1);
                resp.Code = "2002";
                resp.Msg = "保存盘点发生异常";
            }
            stopwatch.Stop();
            string processTime = stopwatch.ElapsedMilliseconds + "ms";
            LogHelper.Info($"{logRequestInfo}_processTime[{processTime}]_", RequestId, resp);
            return resp;
        }
        #endregion

        #region 获取总部商品分类
        /// <summary>
        /// 获取总部商品分类
        /// </summary>
        [Route("categorylist"), HttpPost]
        public ResultInfo<object> GetProductCategoryTree()
        {
            string methodName = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            ResultInfo<object> resp = new ResultInfo<object>();
            MsgInfo msgInfo = null;
            string logRequestInfo = methodName + "_response]";
            try
            {
                P_GoodsCategoryInfoQuery objRequest = GetParamObject<P_GoodsCategoryInfoQuery>(methodName, false, out msgInfo);
                if (msgInfo == null)
                {
                    // The list actions judge success by msgInfo alone, so the proc may fill Data
                    // and still set msgInfo. In that case the data is sent together with the error
                    // code.
                    resp.Data = GoodsCategoryProc.GetGoodsFLList(objRequest,MemberId, out msgInfo);
                    // MakeResponseData post-processes the proc's result before it is returned. It
                    // runs only when parsing succeeded, so a parse failure leaves Data unset.
                    resp.Data = MakeResponseData(resp.Data);
                }
                if (msgInfo != null)
                {
                    resp.Code = msgInfo.code;
                    resp.Msg = msgInfo.msg;
                    resp.Tips = msgInfo.tips;
                }
                else
                {
                    resp.Code = "0";
                    resp.Msg = "操作成功";
                }
            }
            catch (Exception ex1)
            {
                LogHelper.Error("获取商品分类列表-异常", RequestId, ex1);
                resp.Code = "2002";
                resp.Msg = "获取商品分类列表发生异常";
            }
            stopwatch.Stop();
            string processTime = stopwatch.ElapsedMilliseconds + "ms";
            LogHelper.Info($"{logRequestInfo}_processTime[{processTime}]_", RequestId, resp);
            return resp;
        }
        #endregion

        #region 获取指定分类的商品列表
        /// <summary>
        /// 获取指定分类的商品列表
        /// </summary>
        [Route("categorygoodslist"), HttpPost]
        public ResultInfo<object> GetProductCategoryGoods()
        {
            string methodName = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            ResultInfo<object> resp = new ResultInfo<object>();
            MsgInfo msgInfo = null;
            string logRequestInfo = methodName + "_response]";
            try
            {
                P_CategoryGoodsInfo objRequest = GetParamObject<P_CategoryGoodsInfo>(methodName, false, out msgInfo);
                if (msgInfo == null)
                {
                    // MemberId, inherited from BaseController, is passed to the proc along with
                    // the parsed category request.
                    resp.Data = GoodsCategoryProc.GetGoodsListForSPFL(objRequest, MemberId, out msgInfo);
                    resp.Data = MakeResponseData(resp.Data);
                }
                if (msgInfo != null)
                {
                    resp.Code = msgInfo.code;
                    resp.Msg = msgInfo.msg;
                    resp.Tips = msgInfo.tips;
                }
                else
                {
                    resp.Code = "0";
                    resp.Msg = "操作成功";
                }
            }
            catch (Exception ex1)
            {
                // Uses the same log label and message as the category-list action, so only the
                // logged local path tells the two apart.
                LogHelper.Error("获取商品分类列表-异常", RequestId, ex1);
                resp.Code = "2002";
                resp.Msg = "获取商品分类列表发生异常";
            }
            stopwatch.Stop();
            string processTime = stopwatch.ElapsedMilliseconds + "ms";
            LogHelper.Info($"{logRequestInfo}_processTime[{processTime}]_", RequestId, resp);
            return resp;
        }
        #endregion

        #region 查询商品
        /// <summary>
        /// 查询商品
        /// </summary>
        [Route("searchgoods"), HttpPost, HttpGet]
        public ResultInfo<object> SearchGoods()
        {
            string methodName = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            ResultInfo<object> resp = new ResultInfo<object>();
            MsgInfo msgInfo = null;
            string logRequestInfo = methodName + "_response]";

            try
            {
                // This route accepts GET as well as POST, and GetParamObject receives the same
                // arguments either way.
                P_SearchBase objSerach = GetParamObject<P_SearchBase>(methodName, false, out msgInfo);
                if (msgInfo == null)
                {
                    resp.Data = new CategoryInfo();
                    resp.Data = GoodsProc.SearchGoodsList(objSerach,out msgInfo);
                    resp.Data = MakeResponseData(resp.Data);
                    // Only a successful search sets Code "0". Msg is left unset on success, unlike
                    // the print and save actions, which send "操作成功".
                    if(msgInfo!=null)
                    {
                        resp.Code = msgInfo.code;
                        resp.Msg = msgInfo.msg;
                        resp.Tips = msgInfo.tips;
                    }
                    else
                    {
                        resp.Code = "0";
                    }
                }
                else
                {
                    // On a parse failure the proc is never called and Data stays unset.
                    resp.Code = msgInfo.code;
                    resp.Msg = msgInfo.msg;
                    resp.Tips = msgInfo.tips;
                }
              
            }
            catch (Exception ex1)
            {
                LogHelper.Error("查询商品-异常", RequestId, ex1);
                resp.Code = "2002";
                resp.Msg = "服务器发生异常";
            }
            stopwatch.Stop();
            string processTime = stopwatch.ElapsedMilliseconds + "ms";
            LogHelper.Info($"{logRequestInfo}_processTime[{processTime}]_", RequestId, resp);
            return resp;
        }
        #endregion

        #region 查询商品YOYO
        /// <summary>
        /// 查询商品YOYO
        /// </summary>
        [Route("searchgoodsforyoyo"), HttpPost, HttpGet]
        public ResultInfo<object> SearchGoodsForYOYO()
        {
            string methodName = HttpContext.Current.Request.Url.LocalPath;
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            ResultInfo<object> resp = new ResultInfo<object>();
            MsgInfo msgInfo = null;
            string logRequestInfo = methodName + "_response]";

            try
            {
                P_SearchBase objSerach = GetParamObject<P_SearchBase>(methodName, false, out msgInfo);
                if (msgInfo == null)
                {
                    // lstItems is used before msgInfo is checked, so a failing search still
                    // produces an Items wrapper alongside the error code.
                    var lstItems = GoodsProc.SearchGoodsForYOYO(objSerach, out msgInfo);

                    // The search result goes under an Items property, e.g. {"Items": ...}, instead
                    // of being used as Data directly as SearchGoods does.
                    resp.Data = new { Items = lstItems };
                    resp.Data = MakeResponseData(resp.Data);
                    if (msgInfo != null)
                    {
                        resp.Code = msgInfo.code;
                        resp.Msg = msgInfo.msg;
                        resp.Tips = msgInfo.tips;
                    }
                    else
                    {
                        resp.Code = "0";
                    }
                }
                else
                {
                    resp.Code = msgInfo.code;
                    resp.Msg = msgInfo.msg;
                    resp.Tips = msgInfo.tips;
                }

            }
            catch (Exception ex1)
            {
                // Uses the same log label and message as SearchGoods, so the logged local path
                // distinguishes the two searches.
                LogHelper.Error("查询商品-异常", RequestId, ex1);
                resp.Code = "2002";
                resp.Msg = "服务器发生异常";
            }
            stopwatch.Stop();
            string processTime = stopwatch.ElapsedMilliseconds + "ms";
            // The response is logged on every path, including exceptions, because the timing and
            // logging sit outside the try.
            LogHelper.Info($"{logRequestInfo}_processTime[{processTime}]_", RequestId, resp);
            return resp;
        }
        #endregion
    }
}
