/*
 * Persists invoice results that are written back for an order, and reads related data back.
 * UpdateOrderReceiptStatus validates the request and refuses an order number that already has a
 * row in IMP_ORDER_INVOICE_RESULT. It then inserts the header and one IMP_ORDER_INVOICE_RESULTITEM
 * row per item inside a single transaction on the POS provider, rolling everything back at the
 * first failure. GetXSFSH reads the seller tax number for an order from POS_ORDER_HZ, and
 * GetOrderReceipt reads the stored invoice code and number back from the header table.
 */
using CommonService;
using CommonService.PubData;
using CommonService.Utils.Db;
using DataProvider;
using System;
using System.Data;
using System.Linq;
using System.Text;

namespace BaseService.Common.DB
{
    public class UpdateOrderReceiptStatus_DB
    {
        /// <summary>
        /// Returns true only once the commit has run; info is always left null.
        /// </summary>
        public static bool UpdateOrderReceiptStatus(P_UpdateOrderReceiptStatus req,
            out object info, out MsgInfo msgInfo)
        {
            bool rst = false;
            info = null;
            msgInfo = null;
            // The checks run in order (null request, null data, empty order_num), and each one
            // sets an E1001 message and returns false before any database access.
            if (req == null)
            {
                msgInfo = ErrorMsg.E1001("入参为空", "");
                return false;
            }
            if (req.data == null)
            {
                msgInfo = ErrorMsg.E1001("data入参为空", "");
                return false;
            }
            if (string.IsNullOrEmpty(req.data.order_num))
            {
                msgInfo = ErrorMsg.E1001("单号为空", "");
                return false;
            }
            StringBuilder strSql = new StringBuilder();
            // The inserts, the commit and the rollbacks all go through this one provider; the
            // duplicate check below calls SelectAll without it.
            IDataProvider posProvider = DbHelper.PosProvider();
            object param = null;
            //保存前先查询是否保存过
            try
            {
                strSql.Length = 0;
                strSql.Append("select 1 from IMP_ORDER_INVOICE_RESULT where ORDER_NUM=:ORDER_NUM ");
                param = new { order_num = req.data.order_num};
                DataTable dtResult = DbHelper.SelectAll(strSql.ToString(), param);
                // Any existing header row for the order number rejects the request with a message
                // naming the number, so a repeated call cannot add a second set of rows.
                if (dtResult != null && dtResult.Rows.Count > 0)
                {
                    msgInfo = ErrorMsg.E1001("此单号"+ req.data.order_num + "已保存，请勿重复保存。", "");
                    return false;
                }
            }
            catch (Exception ex)
            {
                // If the duplicate check itself throws, the error is logged and msgInfo is set,
                // but execution still continues to the insert. msgInfo keeps that E2001 value
                // unless a later step replaces it, so it can be non-null even when true is
                // returned.
                LogHelper.Error("UpdateOrderReceiptStatus", "取IMP_ORDER_INVOICE_RESULT异常", ex, "");
                msgInfo = ErrorMsg.E2001("UpdateOrderReceiptStatus", "取IMP_ORDER_INVOICE_RESULT异常", "");
            }
            try
            {
                DbHelper.BeginTransaction(posProvider);
                int i = 0;
                strSql.Length = 0;
                strSql.Append("insert into IMP_ORDER_INVOICE_RESULT(RESULT,MSG,ID,ORDER_ID,ORDER_NUM,KPLX,GMF_MC,GMF_NSRSBH,GMF_DZDH,GMF_YHZH,XSF_MC,XSF_NSRSBH,XSF_DZDH,XSF_YHZH,BZ,FP_DM,FP_HM,KPRQ,JYM,HJSE,KCE,HJJE,JSHJ,SKR,FHR,KPR,ZSFS,YFP_DM,YFP_HM,EXT_CODE,TSPZ,PDF_KEY,PDF_ITEM_KEY,DJSJ,CLBJ)");
                strSql.Append("values (:RESULT,:MSG,:ID,:ORDER_ID,:ORDER_NUM,:KPLX,:GMF_MC,:GMF_NSRSBH,:GMF_DZDH,:GMF_YHZH,:XSF_MC,:XSF_NSRSBH,:XSF_DZDH,:XSF_YHZH,:BZ,:FP_DM,:FP_HM,:KPRQ,:JYM,:HJSE,:KCE,:HJJE,:JSHJ,:SKR,:FHR,:KPR,:ZSFS,:YFP_DM,:YFP_HM,:EXT_CODE,:TSPZ,:PDF_KEY,:PDF_ITEM_KEY,:DJSJ,:CLBJ)");
                // Most values are copied from req and req.data; XSF_DZDH is always written as an
                // empty string, DJSJ takes the current time and CLBJ starts at 0.
                param = new
                {
                    RESULT = req.result, MSG = req.msg,ID=req.data.id,ORDER_ID=req.data.order_id,ORDER_NUM=req.data.order_num,
                    KPLX=req.data.kplx, GMF_MC=req.data.gmf_mc, GMF_NSRSBH=req.data.gmf_nsrsbh,GMF_DZDH=req.data.gmf_dzdh,GMF_YHZH=req.data.gmf_yhzh,
                    XSF_MC=req.data.xsf_mc, XSF_NSRSBH=req.data.xsf_nsrsbh,XSF_DZDH="",XSF_YHZH=req.data.xsf_yhzh,BZ=req.data.bz, FP_DM=req.data.fp_dm, FP_HM=req.data.fp_hm,
                    KPRQ =req.data.kprq , JYM=req.data.jym, HJSE=req.data.hjse,KCE=req.data.kce, HJJE=req.data.hjje, JSHJ=req.data.jshj, SKR=req.data.skr,FHR=req.data.fhr,KPR=req.data.kpr,
                    ZSFS=req.data.zsfs,YFP_DM=req.data.yfp_dm,YFP_HM=req.data.yfp_hm,EXT_CODE=req.data.ext_code,TSPZ=req.data.tspz,
                    PDF_KEY=req.data.pdf_key,PDF_ITEM_KEY=req.data.pdf_item_key,DJSJ=DateTime.Now,CLBJ=0
                };
               
                i = DbHelper.InsertOrUpdateSql(posProvider, strSql.ToString(), param);
                // The header insert must report exactly one affected row; otherwise no items are
                // attempted.
                if (i != 1)
                {
                    msgInfo = ErrorMsg.E2001("发票反写", "发票反写主表保存失败！", "");
                    // The open transaction on posProvider is rolled back before returning.
                    DbHelper.RollBackTransaction(posProvider);
                    return false;
                }
                else
                {
                    // A null items list throws here and is handled by the catch, which rolls back
                    // the header; an empty list commits the header alone.
                    for (int itemIndex = 0; itemIndex < req.data.items.Count; itemIndex++)
                    {
                        strSql.Length = 0;
                        strSql.Append("insert into IMP_ORDER_INVOICE_RESULTITEM(ID,XMMC,GGXH,DW,XMSL,XMDJ,XMJE,SL,SE,LSLBS,YHZCBS,ZZSTSGL,FPHXZ,ZXBM,SPBM,INVOICE_ID)");
                        strSql.Append("values (:ID,:XMMC,:GGXH,:DW,:XMSL,:XMDJ,:XMJE,:SL,:SE,:LSLBS,:YHZCBS,:ZZSTSGL,:FPHXZ,:ZXBM,:SPBM,:INVOICE_ID)");
                        param = new
                        {
                            ID=req.data.items[itemIndex].id,  XMMC=req.data.items[itemIndex].xmmc, GGXH=req.data.items[itemIndex].ggxh, DW=req.data.items[itemIndex].dw, XMSL=req.data.items[itemIndex].xmsl, XMDJ=req.data.items[itemIndex].xmdj, XMJE=req.data.items[itemIndex].xmje, SL=req.data.items[itemIndex].sl,
                            SE=req.data.items[itemIndex].se, LSLBS=req.data.items[itemIndex].lslbs, YHZCBS=req.data.items[itemIndex].yhzcbs, ZZSTSGL=req.data.items[itemIndex].zzstsgl, FPHXZ=req.data.items[itemIndex].fphxz,
                            ZXBM=req.data.items[itemIndex].zxbm, SPBM=req.data.items[itemIndex].spbm, INVOICE_ID=req.data.items[itemIndex].invoice_id
                        };
                        i = DbHelper.InsertOrUpdateSql(posProvider, strSql.ToString(), param);
                        // The first item that does not insert exactly one row rolls back the
                        // header and all earlier items together.
                        if (i != 1)
                        {
                            msgInfo = ErrorMsg.E2001("发票反写", "发票反写保存商品失败！", "");
                            DbHelper.RollBackTransaction(posProvider);
                            return false;
                        }
                    }

                }
                // rst is set after the commit, so a failed commit returns false after the
                // rollback.
                DbHelper.CommitTransaction(posProvider);
                rst = true;
            }
            catch (Exception ex)
            {
                // Exceptions from any insert, from the items loop or from the commit land here;
                // the transaction is rolled back and E1002 replaces any earlier message.
                DbHelper.RollBackTransaction(posProvider);
                msgInfo = ErrorMsg.E1002("发票反写", "发票反写保存失败", ex, "");
                LogHelper.Error("UpdateOrderReceiptStatus", "发票反写异常", ex, "");
                return rst;
            }
            return rst;
        }
        /// <summary>
        /// 获取销售方税号
        /// </summary>
        /// <param name="orderNo"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static string  GetXSFSH(string orderNo, out MsgInfo msgInfo)
        {
            // The result stays empty when no row matches or the query throws; msgInfo then holds
            // an E2001 that tells which of these occurred.
            string rst = "";
            msgInfo = null;
        
            StringBuilder strSql = new StringBuilder();
            IDataProvider posProvider = DbHelper.PosProvider();
            object param = null;
            try
            {
                strSql.Length = 0;
                strSql.Append("select XFSH from POS_ORDER_HZ where ORDERNO=:ORDERNO ");
                param = new { ORDERNO = orderNo };
                DataTable dtResult = DbHelper.SelectAll(strSql.ToString(), param);
                if (dtResult != null && dtResult.Rows.Count > 0)
                {
                    // Only the first matching row's XFSH is used.
                    rst = DbUtils.GetString(dtResult.Rows[0]["XFSH"]);
                }
                else
                {
                    msgInfo = ErrorMsg.E2001("GetXSFSH", "没有取到对应税号", "");
                   
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("GetXSFSH", "取POS_ORDER_HZ异常", ex, "");
                msgInfo = ErrorMsg.E2001("GetXSFSH", "取POS_ORDER_HZ异常", "");
            }
            return rst;
        }
        /// <summary>
        /// 获取发票
        /// </summary>
        /// <param name="orderNo"></param>
        /// <param name="msgInfo"></param>
        /// <returns></returns>
        public static bool GetOrderReceipt(string orderNo,out CommonService.PubData.Data res, out MsgInfo msgInfo)
        {
          
            res = null;
            msgInfo = null;

            StringBuilder strSql = new StringBuilder();
            IDataProvider posProvider = DbHelper.PosProvider();
            object param = null;
            try
            {
                strSql.Length = 0;
                strSql.Append("select FP_DM,FP_HM from IMP_ORDER_INVOICE_RESULT where ORDER_NUM=:ORDER_NUM ");
                param = new { order_num = orderNo };
                DataTable dtResult = DbHelper.SelectAll(strSql.ToString(), param);
                if (dtResult != null && dtResult.Rows.Count > 0)
                {
                    // Only the invoice code FP_DM and number FP_HM are filled in; every other
                    // field of Data keeps its default.
                    res = new CommonService.PubData.Data
                    {
                        fp_dm = DbUtils.GetString(dtResult.Rows[0]["FP_DM"]),
                        fp_hm = DbUtils.GetString(dtResult.Rows[0]["FP_HM"])
                    };
                }
                else
                {
                    msgInfo = ErrorMsg.E2001("GetOrderReceipt", "没有取到发票", "");

                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("GetOrderReceipt", "取GetOrderReceipt异常", ex, "");
                msgInfo = ErrorMsg.E2001("GetOrderReceipt", "取GetOrderReceipt异常", "");
            }
            // True is returned even when no row was found or the query failed; in those cases res
            // is null and msgInfo is set, so callers should check res.
            return true;
        }
    }
}
