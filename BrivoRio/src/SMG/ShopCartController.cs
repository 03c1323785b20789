using CommonService;
using CommonService.PubData;
using CommonService.Utils.Common;
using Newtonsoft.Json.Linq;
using static OrderService.Data.SMG_DataReqAndRes;
using OrderService.Proc;
using System;
using System.Diagnostics;
using System.Web;
using System.Web.Http;

namespace BrivoRio.Controllers.SMG
{
    /// <summary>
    /// Cart endpoints follow the same request, error-code and timing-log pattern as the order
    /// controller.
    /// </summary>
    [RoutePrefix("cyapi/b2c/shopcart")]
    public class ShopCartController: BrivoRio.Controllers.POS.BaseController
    {
        #region 老版本API
        /// <summary>
        /// 购物车商品数量查询
        /// </summary>
        /// <returns></returns>
        [Route("getgoodsnum")]
        [HttpPost]
        public ResultInfo<object> GetShopCartGoodNum()
        {
            var curtrace = HttpContext.Current.Request.Url.LocalPath;
            var stopwatch = new Stopwatch();
            stopwatch.Start();
            ResultInfo<object> ret = new ResultInfo<object>();
            MsgInfo msgInfo = null;
            string ddly = string.Empty;
            string dhfs = string.Empty;
            string storeId = string.Empty;
            try
            {
                var reqData = GetParamObject<JObject>(curtrace, true, out msgInfo, true, true, true);
                if (reqData != null)
                {
                    ddly = JsonHelper.GetJObjectValue(reqData, "ddly");
                    dhfs = JsonHelper.GetJObjectValue(reqData, "dhfs");
                    storeId = JsonHelper.GetJObjectValue(reqData, "storeId");
                }
                if (msgInfo == null)
                {
                    // Unlike the other endpoints, this one also passes SystemInfo.shdm. Error
                    // mapping runs after this block, so it also covers a parse failure.
                    ret.Data= OrderService.Order.OrderProc_SMG.GetShopCartGoodsNum(SystemInfo.shdm, this.MemberId, ddly,dhfs,storeId, out msgInfo);
                    ret.Data = MakeResponseData(ret.Data);
                }
                if (msgInfo != null)
                {
                    //错误情况
                    ret.Code = msgInfo.code;
                    ret.Msg = msgInfo.msg;
                }
                else
                {
                    ret.Code = "0";
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(curtrace, this.RequestId, ("购物车商品数量查询异常!" + ex), "");
                ret.Code = "2002";
                ret.Msg = "购物车商品数量查询异常";
            }
            stopwatch.Stop();
            var processTime = stopwatch.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(
            curtrace + "_response]_processTime[" + processTime + "]_"
            , this.RequestId, ret, "");
            //返回响应信息



            return ret;
        }
        /// <summary>
        /// 添加商品到购物车
        /// </summary>
        /// <returns></returns>
        [Route("addgoods")]
        [HttpPost]
        public ResultInfo<object> AddGoodsToShopCart()
        {
            var curtrace = HttpContext.Current.Request.Url.LocalPath;
            var stopwatch = new Stopwatch();
            stopwatch.Start();
            ResultInfo<object> ret = new ResultInfo<object>();
            MsgInfo msgInfo = null;
            string ddly = string.Empty;
            string dhfs = string.Empty;
            string storeId = string.Empty;
            string storeCode = string.Empty;
            bool succ = false;
            try
            {
                P_AddShopCartInfo reqData =GetParamObject<P_AddShopCartInfo>(curtrace, true, out msgInfo,true,true,true);
                if (msgInfo == null)
                {
                    // storeCode is filled by the add call with the added line's goods guid and is
                    // passed below as the goodsGuid of the cart list, which then answers that line.
                    succ = SMG_OrderCommProc.AddOrderCartGoods(this.MemberId, reqData,out storeCode,out msgInfo);
                    // Only succ is checked here. A successful add that still reports a message
                    // falls through to the list query.
                    if (!succ) {
                        ret.Code = msgInfo.code;
                        ret.Msg = msgInfo.msg;
                    }
                    else
                    {
                        ret.Code = "0";
                        // After a successful add, the refreshed cart list for the same ddly and
                        // storeId is returned, so the client does not need a second request.
                        P_ShopCartGoodsListInfo tmpPara = new P_ShopCartGoodsListInfo
                        {
                            ddly=reqData.ddly,
                            storeId=reqData.storeId
                        };
                        //商品购物车列表
                        ret.Data= SMG_OrderCommProc.GetShopCartGoodsList(this.MemberId, tmpPara, storeCode, out msgInfo, 0);
                        ret.Data = MakeResponseData(ret.Data);
                        // If the list query fails after a successful add, the response carries the
                        // list error even though the goods were added.
                        if (msgInfo != null)
                        {
                            //错误情况
                            ret.Code = msgInfo.code;
                            ret.Msg = msgInfo.msg;
                        }
                    }

                   
                }
                else
                {
                    ret.Code = msgInfo.code;
                    ret.Msg = msgInfo.msg;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(curtrace, this.RequestId, ("添加商品到购物车异常!" + ex), "");
                ret.Code = "2002";
                ret.Msg = "添加商品到购物车异常!";
            }
            stopwatch.Stop();
            var processTime = stopwatch.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(
            curtrace + "_response]_processTime[" + processTime + "]_"
            , this.RequestId, ret, "");
            //返回响应信息



            return ret;
        }
        #endregion
        #region(普通购物车API)
        /// <summary>
        /// 添加商品到购物车
        /// </summary>
        /// <returns></returns>
        [Route("addgoods_v2")]
        [HttpPost]
        public ResultInfo<object> AddGoodsToShopCart_V2()
        {
            var curtrace = HttpContext.Current.Request.Url.LocalPath;
            var stopwatch = new Stopwatch();
            stopwatch.Start();
            ResultInfo<object> ret = new ResultInfo<object>();
            MsgInfo msgInfo = null;
            string ddly = string.Empty;
            string dhfs = string.Empty;
            string storeId = string.Empty;
            string storeCode = string.Empty;
            bool succ = false;
            try
            {
                P_AddShopCartInfo reqData = GetParamObject<P_AddShopCartInfo>(curtrace, true, out msgInfo, true, true, true);
                if (msgInfo == null)
                {
                    succ = SMG_OrderCommProc.AddOrderCartGoods(this.MemberId, reqData, out storeCode, out msgInfo);
                    if (!succ)
                    {
                        ret.Code = msgInfo.code;
                        ret.Msg = msgInfo.msg;
                    }
                    else
                    {
                        ret.Code = "0";
                        P_ShopCartGoodsListInfo tmpPara = new P_ShopCartGoodsListInfo
                        {
                            ddly = reqData.ddly,
                            storeId = reqData.storeId
                        };
                        //商品购物车列表
                        ret.Data = SMG_OrderCommProc.GetMultShopCartGoodsList(this.MemberId, tmpPara, storeCode, out msgInfo, 0);
                        ret.Data = MakeResponseData(ret.Data);
                        if (msgInfo != null)
                        {
                            //错误情况
                            ret.Code = msgInfo.code;
                            ret.Msg = msgInfo.msg;
                        }
                    }


                }
                else
                {
                    ret.Code = msgInfo.code;
                    ret.Msg = msgInfo.msg;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(curtrace, this.RequestId, ("添加商品到购物车异常!" + ex), "");
                ret.Code = "2002";
                ret.Msg = "添加商品到购物车异常!";
            }
            stopwatch.Stop();
            var processTime = stopwatch.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(
            curtrace + "_response]_processTime[" + processTime + "]_"
            , this.RequestId, ret, "");
            //返回响应信息



            return ret;
        }
        /// <summary>
        /// 购物车商品列表查询
        /// </summary>
        /// <returns></returns>
        [Route("goodslist_v2")]
        [HttpPost]
        public ResultInfo<object> GetShopCartGoodsList_V2()
        {
            var curtrace = HttpContext.Current.Request.Url.LocalPath;
            var stopwatch = new Stopwatch();
            stopwatch.Start();
            ResultInfo<object> ret = new ResultInfo<object>();
            MsgInfo msgInfo = null;
            string ddly = string.Empty;
            string dhfs = string.Empty;
            string storeId = string.Empty;
            string storeCode = string.Empty;
            try
            {
                P_ShopCartGoodsListInfo reqData = GetParamObject<P_ShopCartGoodsListInfo>(curtrace, true, out msgInfo, true, true, true);
                if (msgInfo == null)
                {
                    //商品购物车列表
                    ret.Data = SMG_OrderCommProc.GetMultShopCartGoodsList(this.MemberId, reqData, storeCode, out msgInfo, 0);
                    ret.Data = MakeResponseData(ret.Data);
                    if (msgInfo != null)
                    {
                        //错误情况
                        ret.Code = msgInfo.code;
                        ret.Msg = msgInfo.msg;
                    }
                    else
                    {
                        ret.Code = "0";
                    }

                }
                else
                {
                    ret.Code = msgInfo.code;
                    ret.Msg = msgInfo.msg;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(curtrace, this.RequestId, ("查询购物车异常!" + ex), "");
                ret.Code = "2002";
                ret.Msg = "查询购物车商品异常!";
            }
            stopwatch.Stop();
            var processTime = stopwatch.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(
            curtrace + "_response]_processTime[" + processTime + "]_"
            , this.RequestId, ret, "");
            //返回响应信息



            return ret;

        }
        /// <summary>
        /// 更新购物车商品状态
        /// </summary>
        /// <returns></returns>
        [Route("updateselectstatus")]
        [HttpPost]
        public ResultInfo<object> UpdateSelectStatusToShopCart_V2()
        {
            var curtrace = HttpContext.Current.Request.Url.LocalPath;
            var stopwatch = new Stopwatch();
            stopwatch.Start();
            ResultInfo<object> ret = new ResultInfo<object>();
            MsgInfo msgInfo = null;
            string ddly = string.Empty;
            string dhfs = string.Empty;
            string storeId = string.Empty;
            string storeCode = string.Empty;
            int setno = 1;
            bool succ = false;
            try
            {
                P_UpdateShopCartGoodsSelect reqData = GetParamObject<P_UpdateShopCartGoodsSelect>(curtrace, true, out msgInfo, true, true, true);
                if (msgInfo == null)
                {
                    // ddly and storeId are copied out so the cart list can be rebuilt after the
                    // update.
                    ddly = reqData.ddly;
                    storeId = reqData.storeId;
                    succ =SMG_OrderCommProc.UpdateSelbjToShopCart_V2(this.MemberId, reqData,out msgInfo);
                }
                // succ starts false, so a parameter error also takes this branch and returns the
                // parse error held in msgInfo.
                if (!succ)
                {
                    ret.Code = msgInfo.code;
                    ret.Msg = msgInfo.msg;
                }
                else
                {
                    P_ShopCartGoodsListInfo tmpPara = new P_ShopCartGoodsListInfo
                    {
                        ddly = ddly,
                        storeId = storeId
                    };
                    //获取门店购物车商品列表
                    ret.Data = new R_MultShopCartGoodsListInfo();
                    // The full cart is returned after a selection change, so the client can redraw
                    // its totals from a single response.
                    ret.Data = SMG_OrderCommProc.GetMultShopCartGoodsList(this.MemberId, tmpPara, storeCode, out msgInfo, 0);
                    ret.Data = MakeResponseData(ret.Data);
                    if (msgInfo != null)
                    {
                        //错误情况
                        ret.Code = msgInfo.code;
                        ret.Msg = msgInfo.msg;
                    }
                    else
                    {
                        ret.Code = "0";
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(curtrace, this.RequestId, ("更新购物车商品状态异常!" + ex), "");
                ret.Code = "2002";
                ret.Msg = "更新购物车商品状态异常!";
            }
            stopwatch.Stop();
            var processTime = stopwatch.ElapsedMilliseconds.ToString() + "ms";
            LogHelper.Info(
            curtrace + "_response]_processTime[" + processTime + "]_"
            , this.RequestId, ret, "");
            //返回响应信息



            return ret;
        }
        #endregion
    }
}
