/*
 * Validates a payment request for its payment mode, looks up the order's sktno, jlbh and billid
 * with CommonProc.GetOrderBaseInfo, and drives the matching processor in PaymentProc through
 * staged calls. SavePayment and SavePayment_new run PreSave, then Commit, which yields a
 * transaction id, then Update with that id. They call CancelPayment when Update fails or an
 * exception is thrown. SaveBackPayment instead makes a single Save call on a data provider
 * supplied by the caller. The request object is changed in place with the looked-up order fields,
 * and the later stages, including CancelPayment, read those fields back from it.
 */
using System;
using System.Runtime.Serialization.Json;

using DataProvider;
using CommonService.Utils.Db;
using CommonService.Utils.Common;
using CommonService;
using CommonService.PubData;
using CommonService.CommonProc;

using CrmService.Model;
using CrmService.Deal;
using CrmService.Data;
using CrmService;

namespace PaymentService
{
    public class BasePayment
    {
        /// <summary>
        /// Every backing field is static, so a value set through any accessor is shared by all code
        /// in the process that reads CZKData.
        /// </summary>
        public class CZKData
        {
            private static string cardNo;//卡号

            public static string CardNo
            {
                get { return cardNo; }
                set { cardNo = value; }
            }
            private static string id;//卡ID

            public static string Id
            {
                get { return id; }
                set { id = value; }
            }
            private static string amount;//卡支出金额

            public static string Amount
            {
                get { return CZKData.amount; }
                set { CZKData.amount = value; }
            }
            private static string balance;//卡余额

            public string Balance
            {
                get { return CZKData.balance; }
                set { CZKData.balance = value; }
            }
        }

        /// <summary>
        /// Contract for a payment processor's PreSave, Query and Cancel; each method reports
        /// failure through a false return together with an out MsgInfo.
        /// </summary>
        public interface BasePaymentInterface
        {
            bool PreSave(P_Payment_Consume payitem, out MsgInfo msgInfo);
            bool Query(P_Payment_Query payitem, out R_Payment_Query res, out MsgInfo msgInfo);
            bool Cancel(P_Payment_Consume payitem, out MsgInfo msgInfo);
        }

        /// <summary>
        /// 保存后台付款
        /// </summary>
        /// <param name="_dataProvider"></param>
        /// <param name="reqData"></param>
        /// <param name="resData"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool SaveBackPayment(IDataProvider _dataProvider, P_Payment_Consume reqData, out R_Payment_Consume resData, out MsgInfo msgInfo)
        {
            // Validates the request, writes the order's sktno, jlbh and billid onto it, then
            // stores the payment with one Save call on _dataProvider. resData stays null when this
            // returns true, so callers get only the bool and msgInfo.
            msgInfo = null;
            resData = null;
            bool bo_return = false;
            int iTransId = 0;
            bool bo_flag;
            string sktno;
            int jlbh, crmbillid;

            //传入数据合法性检查
            if (reqData == null)
            {
                msgInfo = ErrorMsg.E2001("保存付款", "数据缺失", "");
                return false;
            }
            // storeCode and guid must be non-empty. The guid is copied into every stored payment
            // row, and BMQ.Update later uses it to find its own rows again.
            if (reqData.storeCode == null || reqData.storeCode == "")
            {
                msgInfo = ErrorMsg.E2001("保存付款", "storeCode数据缺失", "");
                return false;
            }
            if (reqData.guid == null || reqData.guid == "")
            {
                msgInfo = ErrorMsg.E2001("保存付款", "guid数据缺失", "");
                return false;
            }
            // Each card-list rule is split into a null test followed by a Count test, so the Count
            // test only runs once the list is known to exist. For type_02, a null czkCard fails
            // here, and an empty czkCard passes here but is rejected by the next check.
            if (reqData.type == (int)enumPaymentMode.type_02 && reqData.czkCard == null)
            {
                msgInfo = ErrorMsg.E2001("保存付款", "czk数据缺失", "");
                return false;
            }
            if (reqData.type == (int)enumPaymentMode.type_02 && reqData.czkCard.Count == 0)
            {
                msgInfo = ErrorMsg.E2001("保存付款", "czk数据缺失", "");
                return false;
            }
            // For type_04, either yhqCard or bmqCard may carry the data. The request is rejected
            // only when both are null here, or when both are null or empty in the next check. With
            // yhqCard empty and bmqCard holding one entry, both checks pass.
            if (reqData.type == (int)enumPaymentMode.type_04 && reqData.yhqCard == null && reqData.bmqCard == null)
            {
                msgInfo = ErrorMsg.E2001("保存付款", "yhq数据缺失", "");
                return false;
            }
            if (reqData.type == (int)enumPaymentMode.type_04 && (reqData.yhqCard == null || reqData.yhqCard.Count == 0) && (reqData.bmqCard == null || reqData.bmqCard.Count == 0))
            {
                msgInfo = ErrorMsg.E2001("保存付款", "yhq数据缺失", "");
                return false;
            }
            if (reqData.type == (int)enumPaymentMode.type_01 && reqData.yhkCard == null)
            {
                msgInfo = ErrorMsg.E2001("保存付款", "yhk数据缺失", "");
                return false;
            }
            if (reqData.type == (int)enumPaymentMode.type_01 && reqData.yhkCard.Count == 0)
            {
                msgInfo = ErrorMsg.E2001("保存付款", "yhk数据缺失", "");
                return false;
            }

            //根据系统定单号取得系统售货单号
            bo_flag = CommonProc.GetOrderBaseInfo(0, reqData.orderno, out sktno, out jlbh, out crmbillid, out msgInfo);
            // The looked-up sktno, jlbh (kept as a string) and billid are written back onto
            // reqData because the processors and CancelPayment read them from the request. When
            // the lookup fails, msgInfo is whatever GetOrderBaseInfo set.
            if (bo_flag)
            {
                reqData.sktno = sktno;
                reqData.jlbh = jlbh.ToString();
                reqData.billid = crmbillid;
            }
            else
            {
                return false;
            }

            // Only type_04 and type_00 reach a successful branch here. type_00 stores nothing and
            // succeeds. For type_04, YHQ is chosen whenever yhqCard is non-empty, so bmqCard
            // entries are stored only when yhqCard is null or empty. Other types, including
            // type_01 and type_02 that passed validation, end in the final failure branch.
            try
            {
                //预付款处理
                if (reqData.type == (int)enumPaymentMode.type_04 && reqData.yhqCard != null && reqData.yhqCard.Count > 0)
                {
                    PaymentProc.YHQ yhq = new PaymentProc.YHQ();
                    bo_return = yhq.Save(_dataProvider, reqData, out msgInfo);
                }
                else if (reqData.type == (int)enumPaymentMode.type_04 && reqData.bmqCard != null && reqData.bmqCard.Count > 0)
                {
                    PaymentProc.BMQ bmq = new PaymentProc.BMQ();
                    // BMQ.Save inserts its rows straight on the caller's provider without
                    // beginning or committing a transaction, so transaction control for this path
                    // stays with the caller.
                    bo_return = bmq.Save(_dataProvider, reqData, out msgInfo);
                }
                else if (reqData.type == (int)enumPaymentMode.type_00)
                {
                    bo_return = true;
                }
                else
                {
                    bo_return = false;
                    msgInfo = ErrorMsg.E2001("收款方式预保存明细失败");
                }
                // A failed Save returns with the processor's msgInfo and does not call
                // CancelPayment; only the exception path below does.
                if (bo_return == false)
                { 
                    //预付款失败，取消预付款。
                    return false;
                }

            }
            catch (Exception ex)
            {
                // On an exception, CancelPayment runs and its out values overwrite resData and
                // msgInfo. The caller therefore sees whatever the cancellation leaves, not a
                // message about the exception.
                resData = null;
                ErrorMsg.E1002("SaveBackPayment", "", ex, "");
                CancelPayment(reqData, out resData, out msgInfo);

                return false;
            }
            return true;

        }


        /// <summary>
        /// 保存
        /// </summary>
        /// <param name="reqData"></param>
        /// <param name="resData"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool SavePayment(P_Payment_Consume reqData, out R_Payment_Consume resData, out MsgInfo msgInfo)
        {
            // Uses the same validation as SaveBackPayment, then runs the full PreSave, Commit and
            // Update cycle, choosing exactly one processor per stage by type.
            msgInfo = null;
            resData = null;
            bool bo_return = false;
            int iTransId = 0;
            bool bo_flag;
            string sktno;
            int jlbh, crmbillid;

            //传入数据合法性检查
            if (reqData == null)
            {
                msgInfo = ErrorMsg.E2001("保存付款", "数据缺失", "");
                return false;
            }
            if (reqData.storeCode == null || reqData.storeCode == "")
            {
                msgInfo = ErrorMsg.E2001("保存付款", "storeCode数据缺失", "");
                return false;
            }
            if (reqData.guid == null || reqData.guid == "")
            {
                msgInfo = ErrorMsg.E2001("保存付款", "guid数据缺失", "");
                return false;
            }
            if (reqData.type == (int)enumPaymentMode.type_02 && reqData.czkCard == null)
            {
                msgInfo = ErrorMsg.E2001("保存付款", "czk数据缺失", "");
                return false;
            }
            if (reqData.type == (int)enumPaymentMode.type_02 && reqData.czkCard.Count == 0)
            {
                msgInfo = ErrorMsg.E2001("保存付款", "czk数据缺失", "");
                return false;
            }
            if (reqData.type == (int)enumPaymentMode.type_04 && reqData.yhqCard == null && reqData.bmqCard == null)
            {
                msgInfo = ErrorMsg.E2001("保存付款", "yhq数据缺失", "");
                return false;
            }
            if (reqData.type == (int)enumPaymentMode.type_04 && (reqData.yhqCard == null || reqData.yhqCard.Count == 0) && (reqData.bmqCard == null || reqData.bmqCard.Count == 0))
            {
                msgInfo = ErrorMsg.E2001("保存付款", "yhq数据缺失", "");
                return false;
            }
            if (reqData.type == (int)enumPaymentMode.type_01 && reqData.yhkCard == null)
            {
                msgInfo = ErrorMsg.E2001("保存付款", "yhk数据缺失", "");
                return false;
            }
            if (reqData.type == (int)enumPaymentMode.type_01 && reqData.yhkCard.Count == 0)
            {
                msgInfo = ErrorMsg.E2001("保存付款", "yhk数据缺失", "");
                return false;
            }

            //根据系统定单号取得系统售货单号
            //bj_other 为"1"时，表示为非当前销售单收款信息
            if (!string.IsNullOrEmpty(reqData.bj_other) && reqData.bj_other == "1")
            {
            }
            else
            {
                // This runs only when bj_other is not "1". With bj_other set to "1", sktno, jlbh
                // and billid must already be on reqData, because the stages below and
                // CancelPayment read them from there.
                bo_flag = CommonProc.GetOrderBaseInfo(0, reqData.orderno, out sktno, out jlbh, out crmbillid, out msgInfo);
                if (bo_flag)
                {
                    reqData.sktno = sktno;
                    reqData.jlbh = jlbh.ToString();
                    reqData.billid = crmbillid;
                }
                else
                {
                    return false;
                }
            }

            // Three stages run in order, and each dispatches on type the same way. PreSave records
            // the payment, Commit sends it and returns iTransId, and Update writes that id onto
            // the stored rows. A failed PreSave or Commit returns false with that stage's msgInfo.
            // Only a failed Update or an exception calls CancelPayment.
            try
            {
                //一票通付款预保存
                if (reqData.type == (int)enumPaymentMode.type_01)
                {
                    PaymentProc.YHK yhk = new PaymentProc.YHK();
                    bo_return = yhk.PreSave(reqData, out msgInfo);

                    // If PreSave succeeded and otherPayList has entries, the SaveGood_Pay_YHJE
                    // result replaces the PreSave result. The SaleType comes from the first
                    // yhkCard entry only.
                    if (bo_return && reqData.otherPayList != null && reqData.otherPayList.Count > 0)
                    {
                        bo_return = yhk.SaveGood_Pay_YHJE(reqData.yhkCard[0].SaleType, reqData.storeCode, reqData.orderno,
                            reqData.sktno, int.Parse(reqData.jlbh), reqData.otherPayList, out msgInfo);
                    }

                    // resData is created only on this type_01 path. Every other path that returns
                    // true leaves resData null.
                    resData = new R_Payment_Consume();
                }
                else if (reqData.type == (int)enumPaymentMode.type_02)
                {
                    PaymentProc.CZK czk = new PaymentProc.CZK();
                    bo_return = czk.PreSave(reqData, out msgInfo);
                }
                else if (reqData.type == (int)enumPaymentMode.type_04 && reqData.yhqCard != null && reqData.yhqCard.Count > 0)
                {
                    // When yhqCard and bmqCard are both non-empty, the YHQ branch wins in every
                    // stage, so bmqCard entries are neither pre-saved, committed nor updated.
                    PaymentProc.YHQ yhq = new PaymentProc.YHQ();
                    bo_return = yhq.PreSave(reqData, out msgInfo);
                }
                else if (reqData.type == (int)enumPaymentMode.type_04 && reqData.bmqCard != null && reqData.bmqCard.Count > 0)
                {
                    PaymentProc.BMQ bmq = new PaymentProc.BMQ();
                    bo_return = bmq.PreSave(reqData, out msgInfo);
                }
                else if (reqData.type == (int)enumPaymentMode.type_00)
                {
                    bo_return = true;
                }
                else
                {
                    bo_return = false;
                    msgInfo = ErrorMsg.E2001("收款方式预保存明细失败");
                }
                if (bo_return == false)
                { 
                    //预付款失败，取消预付款。
                    return false;
                }

                //一次预付款这里返回了
                if (reqData.type == (int)enumPaymentMode.type_01)
                {
                    // type_01 stops after PreSave and the optional SaveGood_Pay_YHJE; neither
                    // Commit nor Update runs for it.
                    return true;
                }

                //扣款操作
                if (reqData.type == (int)enumPaymentMode.type_02)
                {
                    PaymentProc.CZK czk = new PaymentProc.CZK();
                    // Each stage builds a new processor instance, so the only value carried from
                    // Commit to Update is iTransId. BMQ.Update, for example, writes it into
                    // TRANSID.
                    bo_return = czk.Commit(reqData, out msgInfo, out iTransId);
                }
                else if (reqData.type == (int)enumPaymentMode.type_04 && reqData.yhqCard != null && reqData.yhqCard.Count > 0)
                {
                    PaymentProc.YHQ yhq = new PaymentProc.YHQ();
                    bo_return = yhq.Commit(reqData, out msgInfo, out iTransId);
                }
                else if (reqData.type == (int)enumPaymentMode.type_04 && reqData.bmqCard != null && reqData.bmqCard.Count > 0)
                {
                    PaymentProc.BMQ bmq = new PaymentProc.BMQ();
                    bo_return = bmq.Commit(reqData, out msgInfo, out iTransId);
                }
                else if (reqData.type == (int)enumPaymentMode.type_00)
                {
                    bo_return = true;
                }
                else if (reqData.type == (int)enumPaymentMode.type_01)
                {
                    bo_return = true;
                }
                else
                {
                    bo_return = false;
                    msgInfo = ErrorMsg.E2001("收款方式扣款失败");
                }
                // A Commit failure returns without calling CancelPayment, so the rows written by
                // PreSave stay as they are.
                if (bo_return == false)
                { 
                    //提交CRM失败，取消预付款。
                    return false;
                }

                if (bo_return == true)
                {
                    if (reqData.type == (int)enumPaymentMode.type_02)
                    {
                        PaymentProc.CZK czk = new PaymentProc.CZK();
                        bo_return = czk.Update(reqData, iTransId, out msgInfo);
                    }
                    else if (reqData.type == (int)enumPaymentMode.type_04 && reqData.yhqCard != null && reqData.yhqCard.Count > 0)
                    {
                        PaymentProc.YHQ yhq = new PaymentProc.YHQ();
                        bo_return = yhq.Update(reqData, iTransId, out msgInfo);
                    }
                    else if (reqData.type == (int)enumPaymentMode.type_04 && reqData.bmqCard != null && reqData.bmqCard.Count > 0)
                    {
                        PaymentProc.BMQ bmq = new PaymentProc.BMQ();
                        bo_return = bmq.Update(reqData, iTransId, out msgInfo);
                    }
                    else if (reqData.type == (int)enumPaymentMode.type_00)
                    {
                        bo_return = true;
                    }
                    else if (reqData.type == (int)enumPaymentMode.type_01)
                    {
                        bo_return = true;
                    }
                    else
                    {
                        msgInfo = ErrorMsg.E2001("收款方式保存失败");
                        bo_return = false;
                    }
                }

                // Only a failed Update triggers cancellation here. CancelPayment overwrites
                // msgInfo, so the Update error is replaced by whatever the cancellation leaves.
                if (bo_return == false)
                {
                    //保存失败取消
                    CancelPayment(reqData, out resData, out msgInfo);
                    return false;
                }

            }
            catch (Exception ex)
            {

                // As in SaveBackPayment, the message built from the exception is not returned;
                // msgInfo ends as CancelPayment leaves it.
                resData = null;
                ErrorMsg.E1002("SavePayment", "", ex, "");
                CancelPayment(reqData, out resData, out msgInfo);

                return false;
            }
            return true;

        }

        /// <summary>
        /// 根据付款类型及付款信息进行付款预保存
        /// </summary>
        /// <param name="reqData"></param>
        /// <param name="resData"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool SavePayment_new(P_Payment_Consume reqData, out R_Payment_Consume resData, out MsgInfo msgInfo)
        {
            // Validation matches SavePayment apart from the combined yhq&bmq message. There is no
            // bj_other shortcut here, so the order lookup always runs.
            msgInfo = null;
            resData = null;
            bool bo_return = false;
            int iTransId = 0;
            bool bo_flag;
            string sktno;
            int jlbh, crmbillid;

            //传入数据合法性检查
            if (reqData == null)
            {
                msgInfo = ErrorMsg.E2001("保存付款", "数据缺失", "");
                return false;
            }
            if (reqData.storeCode == null || reqData.storeCode == "")
            {
                msgInfo = ErrorMsg.E2001("保存付款", "storeCode数据缺失", "");
                return false;
            }
            if (reqData.guid == null || reqData.guid == "")
            {
                msgInfo = ErrorMsg.E2001("保存付款", "guid数据缺失", "");
                return false;
            }
            if (reqData.type == (int)enumPaymentMode.type_02 && reqData.czkCard == null)
            {
                msgInfo = ErrorMsg.E2001("保存付款", "czk数据缺失", "");
                return false;
            }
            if (reqData.type == (int)enumPaymentMode.type_02 && reqData.czkCard.Count == 0)
            {
                msgInfo = ErrorMsg.E2001("保存付款", "czk数据缺失", "");
                return false;
            }
            if (reqData.type == (int)enumPaymentMode.type_04 && reqData.yhqCard == null && reqData.bmqCard == null)
            {
                msgInfo = ErrorMsg.E2001("保存付款", "yhq&bmq数据缺失", "");
                return false;
            }
            if (reqData.type == (int)enumPaymentMode.type_04 && (reqData.yhqCard == null || reqData.yhqCard.Count == 0) && (reqData.bmqCard == null || reqData.bmqCard.Count == 0))
            {
                msgInfo = ErrorMsg.E2001("保存付款", "yhq&bmq数据缺失", "");
                return false;
            }
            if (reqData.type == (int)enumPaymentMode.type_01 && reqData.yhkCard == null)
            {
                msgInfo = ErrorMsg.E2001("保存付款", "yhk数据缺失", "");
                return false;
            }
            if (reqData.type == (int)enumPaymentMode.type_01 && reqData.yhkCard.Count == 0)
            {
                msgInfo = ErrorMsg.E2001("保存付款", "yhk数据缺失", "");
                return false;
            }

            //根据系统定单号取得系统售货单号
            bo_flag = CommonProc.GetOrderBaseInfo(0, reqData.orderno, out sktno, out jlbh, out crmbillid, out msgInfo);
            if (bo_flag)
            {
                reqData.sktno = sktno;
                reqData.jlbh = jlbh.ToString();
                reqData.billid = crmbillid;
            }
            else
            {
                return false;
            }

            // Unlike SavePayment, the PreSave stage is not an exclusive dispatch. Every non-empty
            // list among yhkCard, czkCard and yhqCard is pre-saved in that order whatever the
            // type, and bmqCard only for type_04. Commit and Update stay gated by type.
            try
            {
                //一票通付款预保存
                if (reqData.yhkCard != null && reqData.yhkCard.Count != 0)
                {
                    PaymentProc.YHK yhk = new PaymentProc.YHK();
                    bo_return = yhk.PreSave(reqData, out msgInfo);
                    resData = new R_Payment_Consume();
                    if (bo_return == false) return false;
                }

                //储值卡付款预保存
                if (reqData.czkCard != null && reqData.czkCard.Count != 0)
                {
                    PaymentProc.CZK czk = new PaymentProc.CZK();
                    bo_return = czk.PreSave(reqData, out msgInfo);
                    // Each of these early returns stops at the first failed PreSave. For example,
                    // with yhkCard and czkCard both filled, a failed CZK PreSave leaves the YHK
                    // pre-save already done.
                    if (bo_return == false) return false;
                }

                //有价券付款预保存
                if (reqData.yhqCard != null && reqData.yhqCard.Count > 0)
                {
                    PaymentProc.YHQ yhq = new PaymentProc.YHQ();
                    bo_return = yhq.PreSave(reqData, out msgInfo);
                    if (bo_return == false) return false;
                }

                //不免劵付款预保存
                if (reqData.type == (int)enumPaymentMode.type_04 && reqData.bmqCard != null && reqData.bmqCard.Count > 0)
                {
                    PaymentProc.BMQ bmq = new PaymentProc.BMQ();
                    bo_return = bmq.PreSave(reqData, out msgInfo);
                }

                // This shared check is the only test of the BMQ PreSave result; the earlier lists
                // were tested right after their own calls.
                if (bo_return == false)
                { 
                    //预付款失败，取消预付款。
                    return false;
                }

                //一次预付款这里返回了
                if (reqData.type == (int)enumPaymentMode.type_01)
                {
                    return true;
                }


                //储蓄卡扣款操作
                if (reqData.type == (int)enumPaymentMode.type_02)
                {
                    // The commits are independent ifs rather than else-if. For type_04 with both
                    // yhqCard and bmqCard filled, both commits run, and bo_return and iTransId end
                    // with the values from the BMQ commit, which runs last.
                    PaymentProc.CZK czk = new PaymentProc.CZK();
                    bo_return = czk.Commit(reqData, out msgInfo, out iTransId);
                }

                //有价券扣款操作
                if (reqData.type == (int)enumPaymentMode.type_04 && reqData.yhqCard != null && reqData.yhqCard.Count > 0)
                {
                    PaymentProc.YHQ yhq = new PaymentProc.YHQ();
                    bo_return = yhq.Commit(reqData, out msgInfo, out iTransId);
                }

                //券码/不免券扣款操作
                if (reqData.type == (int)enumPaymentMode.type_04 && reqData.bmqCard != null && reqData.bmqCard.Count > 0)
                {
                    PaymentProc.BMQ bmq = new PaymentProc.BMQ();
                    bo_return = bmq.Commit(reqData, out msgInfo, out iTransId);
                }

                if (reqData.type == (int)enumPaymentMode.type_01)
                {
                    bo_return = true;
                }

                if (bo_return == false)
                { 
                    //提交CRM失败，取消预付款。
                    return false;
                }


                if (bo_return == true)
                {

                    //储蓄卡保存
                    if (reqData.type == (int)enumPaymentMode.type_02)
                    {
                        // Update follows the same order. YHQ.Update and BMQ.Update both receive
                        // the single iTransId left by the last commit that ran.
                        PaymentProc.CZK czk = new PaymentProc.CZK();
                        bo_return = czk.Update(reqData, iTransId, out msgInfo);
                    }

                    //有价券保存
                    if (reqData.type == (int)enumPaymentMode.type_04 && reqData.yhqCard != null && reqData.yhqCard.Count > 0)
                    {
                        PaymentProc.YHQ yhq = new PaymentProc.YHQ();
                        bo_return = yhq.Update(reqData, iTransId, out msgInfo);
                    }

                    //券码/不免券保存
                    if (reqData.type == (int)enumPaymentMode.type_04 && reqData.bmqCard != null && reqData.bmqCard.Count > 0)
                    {
                        PaymentProc.BMQ bmq = new PaymentProc.BMQ();
                        bo_return = bmq.Update(reqData, iTransId, out msgInfo);
                    }
                }

                if (bo_return == false)
                {
                    //保存失败取消
                    CancelPayment(reqData, out resData, out msgInfo);
                    return false;
                }

            }
            catch (Exception ex)
            {

                resData = null;
                ErrorMsg.E1002("SavePayment", "", ex, "");
                CancelPayment(reqData, out resData, out msgInfo);

                return false;
            }
            return true;

        }

        /// <summary>
        /// 根据付款类型及付款信息进行付款取消
        /// </summary>
        /// <param name="reqData"></param>
        /// <param name="resData"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool CancelPayment(P_Payment_Consume reqData, out R_Payment_Consume resData, out MsgInfo msgInfo)
        {

            // Reverses the recorded payment list by list (CZK, then YHQ, then BMQ). It reads sktno
            // and jlbh from reqData, so a save method or the caller must already have set them.
            msgInfo = null;
            resData = null;

            bool bo_return = false;
            bool bo_failed = false;
            string interMsg;

            //传入数据合法性检查
            if (reqData == null)
            {
                msgInfo = ErrorMsg.E2001("取消付款", "数据缺失", "");
                return false;
            }

            try
            {

                //一票通，不做取消交易
                if (reqData.type == (int)enumPaymentMode.type_01)
                {
                    // type_01 has nothing to cancel and reports success without looking at any
                    // list.
                    return true;
                }

                //储值卡付款取消判断
                if (reqData.czkCard != null && reqData.czkCard.Count > 0)
                {
                    // Before each list is cancelled, CrmDeal.CheckCRMJYBZIsExist is called with
                    // sktno, a cancel-type code and jlbh. A false result stops the whole
                    // cancellation with interMsg as the message, and lists already cancelled in
                    // this call stay cancelled. Int32.Parse throws on a null or non-numeric jlbh,
                    // which lands in the catch.
                    if (!CrmDeal.CheckCRMJYBZIsExist(reqData.sktno, Convert.ToInt32(CrmCancelType.ZL_CANCEL_CZKTRANS), Int32.Parse(reqData.jlbh), out interMsg))
                    {
                        msgInfo = ErrorMsg.E2001("取消收款方式失败");
                        msgInfo.msg = interMsg;
                        return false;
                    }
                    PaymentProc.CZK czk = new PaymentProc.CZK();
                    bo_return = czk.Cancel(reqData, out msgInfo);
                    // bo_failed collects failures across lists, so a later successful cancel
                    // cannot hide an earlier failed one.
                    bo_failed = bo_failed || !bo_return;
                    resData = new R_Payment_Consume();
                }

                //优惠卷付款取消判断
                if (reqData.yhqCard != null && reqData.yhqCard.Count > 0)
                {
                    if (!CrmDeal.CheckCRMJYBZIsExist(reqData.sktno, Convert.ToInt32(CrmCancelType.ZL_CANCEL_YHQTRANS), Int32.Parse(reqData.jlbh), out interMsg))
                    {
                        msgInfo = ErrorMsg.E2001("取消收款方式失败");
                        msgInfo.msg = interMsg;
                        return false;
                    }
                    PaymentProc.YHQ yhq = new PaymentProc.YHQ();
                    bo_return = yhq.Cancel(reqData, out msgInfo);
                    bo_failed = bo_failed || !bo_return;
                    resData = new R_Payment_Consume();
                }

                //券码/不免券取消判断
                if (reqData.bmqCard != null && reqData.bmqCard.Count > 0)
                {
                    if (!CrmDeal.CheckCRMJYBZIsExist(reqData.sktno, Convert.ToInt32(CrmCancelType.CRM_CANCEL_CODETOCPN), Int32.Parse(reqData.jlbh), out interMsg))
                    {
                        msgInfo = ErrorMsg.E2001("取消收款方式失败");
                        msgInfo.msg = interMsg;
                        return false;
                    }
                    PaymentProc.BMQ bmq = new PaymentProc.BMQ();
                    bo_return = PaymentProc.BMQ.Cancel(reqData, out msgInfo);
                    resData = new R_Payment_Consume();
                }

                // The BMQ result is not folded into bo_failed. Because it is the last value
                // assigned to bo_return, it is still caught by the bo_return test. With none of
                // the three lists non-empty, bo_return keeps its initial false and this branch
                // reports failure.
                if (bo_return == false || bo_failed)
                {
                    // This generic message replaces any detail that the processors' Cancel methods
                    // put into msgInfo.
                    msgInfo = ErrorMsg.E2001("取消收款方式失败");
                    return false;
                }

                resData = new R_Payment_Consume();

            }
            catch (Exception ex)
            {
                resData = null;
                // Unlike the save methods, this catch returns the E1002 result as msgInfo.
                msgInfo = ErrorMsg.E1002("CancelPayment", "", ex, "");
                return false;
            }
            return true;
        }


        /// <summary>
        ///  查询收款明细
        /// </summary>
        /// <param name="reqData"></param>
        /// <param name="resData"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool QueryPayment(P_Payment_Query reqData, out R_Payment_Query resData, out MsgInfo msgInfo)
        {
            // Dispatches a lookup by type, then stamps orderno, code and type onto the result.
            // type_01 returns early without that stamping.
            msgInfo = null;
            resData = null;
            bool bo_return = false;

            //传入数据合法性检查
            if (reqData == null)
            {
                msgInfo = ErrorMsg.E2001("查询付款", "数据缺失", "");
                return false;
            }

            try
            {
                // The YHK result goes back as-is, so resData here carries none of the orderno,
                // code and type fill-in done below.
                if (reqData.type == (int)enumPaymentMode.type_01)
                {
                    PaymentProc.YHK yhk = new PaymentProc.YHK();
                    bo_return = yhk.Query(reqData, out resData, out msgInfo);
                    return bo_return;
                }
                else if (reqData.type == (int)enumPaymentMode.type_02
                        || reqData.type == (int)enumPaymentMode.type_04
                        || reqData.type == (int)enumPaymentMode.type_05)
                {
                    if (reqData.type == (int)enumPaymentMode.type_02)
                    {
                        PaymentProc.CZK czk = new PaymentProc.CZK();
                        bo_return = czk.Query(reqData, out resData, out msgInfo);
                    }
                    else if (reqData.type == (int)enumPaymentMode.type_04)
                    {
                        PaymentProc.YHQ yhq = new PaymentProc.YHQ();
                        bo_return = yhq.Query(reqData, out resData, out msgInfo);
                    }
                }
                else
                {
                    // Any type outside the groups above must be an OrderPayitem. The o2o lookup
                    // fills resData.o2oList by reference, so resData is created first.
                    if (reqData is OrderPayitem)
                    {

                    }
                    else
                    {
                        msgInfo = ErrorMsg.E2001("查询收款明细失败");
                        return false;
                    }
                    resData = new R_Payment_Query();
                    //扫码支付
                    bo_return = BaseService.Common.OrderPaymentProc.GetOrderPayment_o2o(reqData, ref resData.o2oList, out msgInfo);
                }
                if (bo_return == false)
                {
                    msgInfo = ErrorMsg.E2001("查询收款明细失败");
                    return false;
                }

                // orderno is read through a cast to OrderPayitem. For type_02 and type_04 the
                // request must therefore also be an OrderPayitem; otherwise the cast throws and
                // the catch returns false.
                resData.orderno = ((OrderPayitem)reqData).orderNo;
                resData.code = reqData.code;
                resData.type = reqData.type;

            }
            catch (Exception ex)
            {
                // Any exception, including a failed cast, returns false with resData null and
                // msgInfo still as set before the throw.
                resData = null;
                ErrorMsg.E1002("QueryPayment", "", ex, "");
                return false;
            }
            return true;
        }



    }
}
