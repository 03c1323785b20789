/*
 * Runs batch jobs that drive profit sharing for stored orders through CommProc and record the
 * outcome per order. Each batch loads candidate rows and passes each row to
 * profitSharingDB.PreSaveOrderProfitShareInfo with a mode value: 0 for split, 2 for result query,
 * 1 for return. Rows the pre-save rejects or reports as already handled are skipped. Remaining
 * rows become a P_ProfitShareInfo through MakeRequest and go to the matching CommProc method. The
 * three ref-parameter batches then write back the platform result code, or FAIL with the error
 * text, via UpdateOrderProfitShareInfo. Failed rows are logged and the loop moves on, and an
 * exception ends a batch that still returns true.
 */
using CommonService;
using CommonService.PubData;
using CommonService.Utils.Common;
using CommonService.Utils.Crypto;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Web;
using WZFProfitShareService.Data.CommReqAndRes;

namespace WZFProfitShareService.Proc
{
    public class autoService
    {

        #region 微信支付宝自动分账

        /// <summary>
        /// 微信支付宝自动分账
        /// </summary>
        /// <returns></returns>
        public static bool BackgroundThreadOrder_PROFITSHARE()
        {
            // This older batch skips orders whose pre-save write failed or that are already split.
            // It always returns true unless no data is loaded.
            MsgInfo msgInfo = null;
            bool rtn = false;
            try
            {
                CommonService.LogHelper.Info($"微信支付宝自动分账接口");

                //1、查询数据
                List<ProfitShareInfo> dataInfo = profitSharingDB.GetOrderPaymentInfo(out msgInfo);
                // Only a null list returns false; an empty list runs no iterations and returns
                // true.
                if (dataInfo == null)
                {
                    return false;
                }
                CommonService.LogHelper.Info($" 返回 的数据 dataInfo：" + dataInfo.ToJson());
                R_ProfitShareInfo resData = null;
                for (int i = 0; i < dataInfo.Count; i++)
                {
                    var _info = dataInfo[i];
                    int isfenringid = 0;
                    //1.1 预分账写表
                    rtn = profitSharingDB.PreSaveOrderProfitShareInfo(_info, 0, out msgInfo, out isfenringid);
                    if (!rtn || isfenringid > 0)
                    {
                        continue;
                    }

                    P_ProfitShareInfo req = null;
                    // 1.1 数据整理
                    MakeRequest(dataInfo[i], out req, out msgInfo);
                    //1.1 请求：平台接口（分账）
                    rtn = CommProc.ProfitShare(req, out resData, out msgInfo);
                    // Here the outcome is only logged; unlike the later batches, nothing is
                    // written back with UpdateOrderProfitShareInfo.
                    if (rtn)
                    {
                        CommonService.LogHelper.Info($" 平台返回的数据 dataInfo：" + resData.ToJson());
                    }
                    else
                    {
                        CommonService.LogHelper.Info($" 平台返回失败的数据 dataInfo：" + resData.ToJson());
                    }
                }
            }
            catch (Exception ex)
            {
                CommonService.LogHelper.Info($"微信支付宝自动分账接口异常：" + ex.ToString());
                return true;
            }
            return true;
        }
        #endregion

        #region 微信支付宝自动分账（销售流水）

        /// <summary>
        /// 微信支付宝自动分账（销售流水）
        /// </summary>
        /// <returns></returns>
        public static bool BackgroundThreadOrder_PROFITSHARE_XSJL(ref MsgInfo msgInfo)
        {
            // msgInfo is a ref parameter, so the caller sees the message from the last loader,
            // database or platform call, which is overwritten on every row.
            msgInfo = null;
            bool rtn = false;

            try
            {
                CommonService.LogHelper.Info($"微信支付宝自动分账接口", " ");

                //1、查询数据
                List<ProfitShareInfo> dataInfo = profitSharingDBXSJL.GetOrderPaymentInfo(0, out msgInfo);
                // A null list from the loader is the only path to false, and the loader's msgInfo
                // stays in the ref parameter.
                if (dataInfo == null)
                {
                    CommonService.LogHelper.Info($"22 没查到数据 " );
                    return false;
                }
                else
                {
                    CommonService.LogHelper.Info($" 返回 的数据 dataInfo：" + dataInfo.ToJson());
                    R_ProfitShareInfo resData = null;
                    for (int i = 0; i < dataInfo.Count; i++)
                    {
                        ProfitShareInfo _info = dataInfo[i];
                        rtn = false;
                        int isfenringid = 0;
                        //1.1 预分账写表（检查分账状态是否已写入成功）
                        rtn = profitSharingDB.PreSaveOrderProfitShareInfo(_info, 0, out msgInfo, out isfenringid);
                        // Pre-save has three outcomes. Success with isfenringid above zero means
                        // the order is already split and is only logged. Failure is logged and
                        // skipped. Success with zero continues to the platform call.
                        if (rtn && isfenringid > 0)
                            CommonService.LogHelper.Info("订单：" + _info.out_trade_no + "已分账",  "" );
                        else if (!rtn)
                        {
                            CommonService.LogHelper.Info("订单：" + _info.out_trade_no + "预分帐写表失败",  ""  );
                        }
                        else
                        {
                            // MakeRequest's result is ignored because it cannot fail; the
                            // request's fields are checked one by one in CommProc.ProfitShare
                            // instead.
                            P_ProfitShareInfo req = null;
                            // 1.1 数据整理
                            MakeRequest(dataInfo[i], out req, out msgInfo);
                            //1.1 请求：平台接口（分账）
                            rtn = CommProc.ProfitShare(req, out resData, out msgInfo);
                            // The write-back keys on resData, not on the call's bool. Any resData,
                            // even with a false return, stores its resultCode and returnMsg. A
                            // null resData, from a validation failure or an exception in CommProc,
                            // stores FAIL with msgInfo's text.
                            if (resData != null)
                            {
                                rtn = false;
                                rtn = profitSharingDB.UpdateOrderProfitShareInfo(_info, resData.resultCode, resData.returnMsg, out msgInfo);
                                if (!rtn)//分账结果写表失败不计分账次数，下次需重新分帐
                                {
                                    CommonService.LogHelper.Info("写表失败了 ：" + msgInfo.ToJson() );
                                    continue;
                                }
                            }
                            else
                            {
                                rtn = false;
                                // msgInfo is read null-safely here: it stays null when the
                                // platform's settings (POS_INTERFACE 8) can't be read.
                                rtn = profitSharingDB.UpdateOrderProfitShareInfo(_info, "FAIL", msgInfo?.msg, out msgInfo);
                                if (!rtn) //分账失败了 msgInfo里都有
                                {
                                    CommonService.LogHelper.Info($"分账失败了 ：" + msgInfo.ToJson() );
                                    continue;
                                }
                            }
                            // rtn at this point holds the write-back result from
                            // UpdateOrderProfitShareInfo, not the platform call's outcome.
                            if (rtn)
                            {
                                CommonService.LogHelper.Info($" 平台返回的数据 dataInfo：" + resData.ToJson() );
                            }
                            else
                            {
                                CommonService.LogHelper.Info($" 平台返回失败的数据 dataInfo：" + resData.ToJson() );
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and execution falls through to return true, so the
                // caller sees success even if the loop stopped partway.
                CommonService.LogHelper.Info($"微信支付宝自动分账接口异常：" + ex.ToString());
            }
            return true;
        }
        #endregion
        #region 微信支付宝自动分账查询

        /// <summary>
        /// 微信支付宝自动分账查询
        /// </summary>
        /// <returns></returns>
        public static bool BackgroundThreadOrder_ProfitShareQuery(ref MsgInfo msgInfo)
        {
            msgInfo = null;
            bool rtn = false;
            try
            {
                CommonService.LogHelper.Info($"微信支付宝自动分账查询接口", " ");

                //1、查询数据
                List<ProfitShareInfo> dataInfo = profitSharingDBXSJL.GetOrderPaymentInfo(1, out msgInfo);
                // The loader gets 1 here where the split batch passes 0, and pre-save below gets
                // mode 2; the rest of the loop mirrors the split batch.
                CommonService.LogHelper.Info($"22 微信支付宝自动分账查询接口");
                if (dataInfo == null)
                {
                    CommonService.LogHelper.Info($"22 没查到数据 ");
                    return false;
                }
                CommonService.LogHelper.Info($" 返回 的数据 dataInfo：" + dataInfo.ToJson());
                R_ProfitShareInfo resData = null;
                for (int i = 0; i < dataInfo.Count; i++)
                {
                    ProfitShareInfo _info = dataInfo[i];
                    rtn = false;
                    int isfenringid = 0;
                    //1.1 预分账写表
                    rtn = profitSharingDB.PreSaveOrderProfitShareInfo(_info, 2, out msgInfo, out isfenringid);
                    if (rtn && isfenringid > 0)
                        CommonService.LogHelper.Info("订单：" + _info.out_trade_no + "已分账", "");
                    else if (!rtn)
                    {
                        CommonService.LogHelper.Info("订单：" + _info.out_trade_no + "预分帐写表失败", "");
                    }
                    else
                    {
                        P_ProfitShareInfo req = null;
                        // 1.1 数据整理
                        MakeRequest(dataInfo[i], out req, out msgInfo);
                        //1.2 请求：平台接口（查询分账结果）
                        rtn = CommProc.ProfitShareQuery(req, out resData, out msgInfo);
                        // A query result is stored the same way as a split result: resultCode and
                        // returnMsg when resData exists, otherwise FAIL with the validation or
                        // exception text.
                        if (resData != null)
                        {
                            rtn = false;
                            rtn = profitSharingDB.UpdateOrderProfitShareInfo(_info, resData.resultCode, resData.returnMsg, out msgInfo);
                            if (!rtn)//分账结果写表失败不计分账次数，下次需重新分帐
                            {
                                CommonService.LogHelper.Info("写表失败了 ：" + msgInfo.ToJson(), "");
                                continue;
                            }
                        }
                        else
                        {
                            rtn = false;
                            rtn = profitSharingDB.UpdateOrderProfitShareInfo(_info, "FAIL", msgInfo?.msg, out msgInfo);
                            if (!rtn) //分账失败了 msgInfo里都有
                            {
                                CommonService.LogHelper.Info($"分账失败了 ：" + msgInfo.ToJson(), "");
                                continue;
                            }
                        }
                        if (rtn)
                        {
                            CommonService.LogHelper.Info($" 平台返回的数据 dataInfo：" + resData.ToJson(), "");
                        }
                        else
                        {
                            CommonService.LogHelper.Info($" 平台返回失败的数据 dataInfo：" + resData.ToJson(), "");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // As in the other batches, an exception still returns true; only a null list from
                // the loader yields false.
                CommonService.LogHelper.Info($"微信支付宝自动分账接口异常：" + ex.ToString());
                return true;
            }
            return true;
        }

        #endregion

        #region 微信支付宝自动分账回退
        /// <summary>
        /// 微信支付宝自动分账回退
        /// </summary>
        /// <returns></returns>
        public static bool BackgroundThreadOrder_ProfitSharingReturn(ref MsgInfo msgInfo)
        {
            msgInfo = null;
            bool rtn = false;
            try
            {
                CommonService.LogHelper.Info($"微信支付宝自动分账回退接口", " ");

                //1、查询数据
                List<ProfitShareInfo> dataInfo = profitSharingDBXSJL.GetOrderPaymentInfo_ProfitSharingReturn( out msgInfo);
                if (dataInfo == null)
                {
                    CommonService.LogHelper.Info($"22 没查到数据 ");
                    return false;
                }
                CommonService.LogHelper.Info($" 返回 的数据 dataInfo：" + dataInfo.ToJson());
                R_ProfitShareInfo resData = null;
                for (int i = 0; i < dataInfo.Count; i++)
                {
                    ProfitShareInfo _info = dataInfo[i];
                    rtn = false;
                    // Rows come from a separate return loader. Pre-save uses mode 1, and a
                    // positive isfenhuishou marks an order whose return was already done.
                    int isfenhuishou = 0;
                    //1.1 预分账回退写表
                    rtn = profitSharingDB.PreSaveOrderProfitShareInfo(_info, 1, out msgInfo, out isfenhuishou);
                    if (rtn && isfenhuishou > 0)
                        CommonService.LogHelper.Info("订单：" + _info.out_trade_no + "已分账回退", "");
                    else if (!rtn)
                    {
                        CommonService.LogHelper.Info("订单：" + _info.out_trade_no + "预分账回退写表失败", "");
                    }
                    else
                    {
                        // ProfitSharingReturn requires posid, listno, out_return_no,
                        // return_account_type, return_account, and either out_order_no or
                        // order_id. MakeRequest copies all of them from the row, so a row lacking
                        // one is stored as FAIL.
                        P_ProfitShareInfo req = null;
                        // 1.1 数据整理
                        MakeRequest(dataInfo[i], out req, out msgInfo);
                        //1.2 请求：平台接口（分账回退）
                        rtn = CommProc.ProfitSharingReturn(req, out resData, out msgInfo);
                        if (resData != null)
                        {
                            rtn = false;
                            rtn = profitSharingDB.UpdateOrderProfitShareInfo(_info, resData.resultCode, resData.returnMsg, out msgInfo);
                            if (!rtn)//分账结果写表失败不计分账次数，下次需重新分帐
                            {
                                CommonService.LogHelper.Info("写表失败了 ：" + msgInfo.ToJson(), "");
                                continue;
                            }
                        }
                        else
                        {
                            rtn = false;
                            rtn = profitSharingDB.UpdateOrderProfitShareInfo(_info, "FAIL", msgInfo?.msg, out msgInfo);
                            if (!rtn) //分账失败了 msgInfo里都有
                            {
                                CommonService.LogHelper.Info($"分账失败了 ：" + msgInfo.ToJson(), "");
                                continue;
                            }
                        }
                        if (rtn)
                        {
                            CommonService.LogHelper.Info($" 平台返回的数据 dataInfo：" + resData.ToJson(), "");
                        }
                        else
                        {
                            CommonService.LogHelper.Info($" 平台返回失败的数据 dataInfo：" + resData.ToJson(), "");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CommonService.LogHelper.Info($"微信支付宝自动分账回退接口异常：" + ex.ToString());
                return true;
            }
            return true;
        }
        #endregion

        #region 组包
        /// <summary>
        /// 将回流队列信息转换成请求基类，便于通用调用
        /// </summary>
        /// <param name="reqObj"></param>
        /// <param name="req"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        private static bool MakeRequest(ProfitShareInfo reqObj, out P_ProfitShareInfo req, out MsgInfo msgInfo)
        {
            // Copies 19 fields one to one from the stored row into a new request. A null reqObj
            // throws NullReferenceException at the first read, and the calling batch's catch then
            // ends that run.
            req = null;
            // msgInfo comes back null, replacing whatever the pre-save left in the caller's
            // variable until the CommProc call sets it again.
            msgInfo = null;
            req = new P_ProfitShareInfo();
            req.mcid = reqObj.mcid;
            req.mcname = reqObj.mcname;
            req.operatorid = reqObj.operatorid;
            req.order_id = reqObj.order_id;
            req.shopid = reqObj.shopid;
            req.shopname = reqObj.shopname;
            req.posid = reqObj.posid;
            req.listno = reqObj.listno;
            req.out_order_no = reqObj.out_order_no;
            req.out_trade_no = reqObj.out_trade_no;
            req.transaction_id = reqObj.transaction_id;
            req.trade_date = reqObj.trade_date;
            req.amount =reqObj.amount ;
            req.receivers = reqObj.receivers;
            req.out_return_no = reqObj.out_return_no;
            req.return_account = reqObj.return_account;
            req.return_account_type = reqObj.return_account_type;
            req.return_amount = reqObj.return_amount;
            req.description = reqObj.description;

            // No field is checked here, so true is always returned; validation happens in the
            // CommProc method that receives the request.
            return true;
        }
        #endregion
    }
}
