// Stand-in for the maker's client library CYInterface_HNKAB (the HNKAB 离岛免税平台 connector). The remote
// platform can't be reached from here, so this is a small working replacement of it: it takes the CYInterface_Request
// that OrderService sends (TradeType QRYQUOTAUSED, SHSALES, SHRETREAT, RESCINDED, SHCHGFLIGHT, and the updateQuotaUsed
// / shillegal requests the till passes through cyapi/pos/kab) and answers a CYInterface_Resp from the travellers and
// the sales it holds in its own tables (stubs/CYInterface_HNKAB/CYInterface_HNKAB.sql). A sale reported is quota
// used until it is refunded or rescinded.
using System;
using System.Collections.Generic;
using System.Data;
using CommonService.PubData;
using CommonService.Utils.Common;
using CommonService.Utils.Db;
using Newtonsoft.Json.Linq;
using static CommonService.PubData.CYInterfaceData;
using static CommonService.PubData.CYInterfaceData_HNKAB;

namespace CYInterface_HNKAB.Proc
{
    public class PosProc
    {
        public static bool General(object reqObj, out object resObj, out MsgInfo msgInfo)
        {
            msgInfo = null;
            resObj = null;
            CYInterface_Request req;
            try
            {
                req = JsonHelper.FromJson<CYInterface_Request>(reqObj.ToString());
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E2001("HNKAB 平台请求无效:" + ex.Message);
                return false;
            }
            if (req == null || string.IsNullOrEmpty(req.TradeType) || req.Data == null)
            {
                msgInfo = ErrorMsg.E2001("HNKAB 平台请求无效");
                return false;
            }
            JObject data = JObject.FromObject(req.Data);
            string name = req.TradeType.ToUpper();
            JObject body = data.SelectToken("Message.MessageBody." + name) as JObject ?? data;
            REPLY reply = new REPLY { VC_INPUTID = body.GetJObjectValue("VC_INPUTID"), D_DEALTIME = DateTime.Now, VC_MSGREC = "0000" };
            CYInterface_Resp resp = new CYInterface_Resp { ReturnCode = "0", ReturnMsg = "成功" };
            string visitor = body.GetJObjectValue("VC_VISITORSID");

            if (name == HNKAB_NameQuery)
            {
                Response_QryQuotaused res = new Response_QryQuotaused();
                HEAD head = res.Message.MessageBody.HEAD;
                head.VC_ILLEGAL = Illegal(visitor);
                head.VC_LOCAL = body.GetJObjectValue("VC_LOCAL");
                DataTable dt = DbHelper.SelectAll("select count(*) I_TIMES,sum(I_TAXCOUNT) I_TAXCOUNT,sum(N_TOTALPRICES) N_LIMIT from HNKAB_SALE"
                    + " where VC_VISITORSID=:VC_VISITORSID and STATUS=0 and D_SALETIME like :YEAR", new { VC_VISITORSID = visitor, YEAR = DateTime.Now.Year + "%" });
                head.I_TIMES = DbUtils.GetInt(dt.Rows[0]["I_TIMES"]);
                head.I_TAXCOUNT_YEAR = DbUtils.GetInt(dt.Rows[0]["I_TAXCOUNT"]);
                head.N_LIMIT = DbUtils.GetDouble(dt.Rows[0]["N_LIMIT"]);
                dt = DbHelper.SelectAll("select G.VC_CATEGORYID,sum(G.I_FREECOUNT) N_AMOUNT,sum(G.N_WEIGHT) N_WEIGHT from HNKAB_SALE S,HNKAB_SALE_GOODS G"
                    + " where S.VC_INPUTID=G.VC_INPUTID and S.VC_VISITORSID=:VC_VISITORSID and S.STATUS=0 and S.D_SALETIME like :YEAR group by G.VC_CATEGORYID",
                    new { VC_VISITORSID = visitor, YEAR = DateTime.Now.Year + "%" });
                foreach (DataRow row in dt.Rows)
                {
                    res.Message.MessageBody.Add(new DETAIL_QryQuotaused { VC_CATEGORY = DbUtils.GetString(row["VC_CATEGORYID"]), N_AMOUNT = DbUtils.GetInt(row["N_AMOUNT"]), N_WEIGHT = DbUtils.GetDouble(row["N_WEIGHT"]) });
                }
                res.Message.MessageBody.REPLY = reply;
                resp.Data = res;
            }
            else if (name == HNKAB_NameSale)
            {
                Sale_Info sale = body.ToObject<Sale_Info>();
                string illegal = Illegal(sale.VC_VISITORSID);
                if (illegal != "0" && illegal != "4")
                {
                    return Refuse(resp, reply, "此旅客有违规记录，不能免税购物", out resObj);
                }
                if (DbHelper.SelectAll("select 1 from HNKAB_SALE where VC_INPUTID=:VC_INPUTID", new { sale.VC_INPUTID }).Rows.Count > 0)
                {
                    return Refuse(resp, reply, "交易单号重复", out resObj);
                }
                DbHelper.InsertOrUpdateSqlWithTran("insert into HNKAB_SALE (VC_INPUTID,ORDERNO,VC_SHOPID,VC_SALESVOTES,VC_VISITORSID,VC_FLIGHTS,D_LEAVE,D_SALETIME,N_TOTALPRICES,I_TAXCOUNT,STATUS)"
                    + " values (:VC_INPUTID,:ORDERNO,:VC_SHOPID,:VC_SALESVOTES,:VC_VISITORSID,:VC_FLIGHTS,:D_LEAVE,:D_SALETIME,:N_TOTALPRICES,:I_TAXCOUNT,0)",
                    new { sale.VC_INPUTID, ORDERNO = req.Jlbh, sale.VC_SHOPID, sale.VC_SALESVOTES, sale.VC_VISITORSID, sale.VC_FLIGHTS, sale.D_LEAVE, sale.D_SALETIME, sale.N_TOTALPRICES, sale.I_TAXCOUNT });
                List<ShSalesGoodsData> goods = data.SelectToken("Message.MessageBody.shsalesGoodsData")?.ToObject<List<ShSalesGoodsData>>() ?? new List<ShSalesGoodsData>();
                foreach (ShSalesGoodsData g in goods)
                {
                    DbHelper.InsertOrUpdateSqlWithTran("insert into HNKAB_SALE_GOODS (VC_INPUTID,VC_CATEGORYID,I_FREECOUNT,N_WEIGHT) values (:VC_INPUTID,:VC_CATEGORYID,:I_FREECOUNT,:N_WEIGHT)",
                        new { sale.VC_INPUTID, g.VC_CATEGORYID, g.I_FREECOUNT, g.N_WEIGHT });
                }
                resp.Data = Reply(reply);
            }
            else if (name == HNKAB_NameRefund || name == HNKAB_NameCallBack)
            {
                // 退销售按原交易单号，红冲按订单号（请求的 Jlbh）找原销售
                DataTable dt = DbHelper.SelectAll("select VC_INPUTID,STATUS from HNKAB_SALE where VC_INPUTID=:VC_INPUTID or ORDERNO=:ORDERNO order by STATUS",
                    new { VC_INPUTID = name == HNKAB_NameRefund ? reply.VC_INPUTID : "", ORDERNO = req.Jlbh ?? "" });
                if (dt.Rows.Count == 0)
                {
                    return Refuse(resp, reply, "未找到原交易", out resObj);
                }
                if (DbUtils.GetInt(dt.Rows[0]["STATUS"]) != 0)
                {
                    return Refuse(resp, reply, "红冲报文已红冲或已退货", out resObj);
                }
                DbHelper.InsertOrUpdateSqlWithTran("update HNKAB_SALE set STATUS=:STATUS where VC_INPUTID=:VC_INPUTID",
                    new { STATUS = name == HNKAB_NameRefund ? 1 : 2, VC_INPUTID = DbUtils.GetString(dt.Rows[0]["VC_INPUTID"]) });
                resp.Data = Reply(reply);
            }
            else if (name == HNKAB_NameFlight)
            {
                Visitors_Flight flight = body.ToObject<Visitors_Flight>();
                DbHelper.InsertOrUpdateSqlWithTran("update HNKAB_SALE set VC_FLIGHTS=:VC_FLIGHTS,D_LEAVE=:D_LEAVE"
                    + " where VC_VISITORSID=:VC_VISITORSID and VC_FLIGHTS=:VC_OLDFLIGHTS and STATUS=0",
                    new { flight.VC_FLIGHTS, flight.D_LEAVE, flight.VC_VISITORSID, flight.VC_OLDFLIGHTS });
                resp.Data = Reply(reply);
            }
            else if (name == HNKAB_NameIllegal)
            {
                if (string.IsNullOrEmpty(visitor))
                {
                    return Refuse(resp, reply, "旅客证件号无效", out resObj);
                }
                string illegal = body.GetJObjectValue("VC_ILLEGAL");
                DbHelper.InsertOrUpdateSqlWithTran("replace into HNKAB_VISITOR (VC_VISITORSID,VC_ILLEGAL) values (:VC_VISITORSID,:VC_ILLEGAL)",
                    new { VC_VISITORSID = visitor, VC_ILLEGAL = string.IsNullOrEmpty(illegal) ? "1" : illegal });
                resp.Data = Reply(reply);
            }
            else if (name == "UPDATEQUOTAUSED")
            {
                double amount;
                if (string.IsNullOrEmpty(visitor) || !double.TryParse(body.GetJObjectValue("N_AMOUNT"), out amount))
                {
                    return Refuse(resp, reply, "旅客证件号或额度无效", out resObj);
                }
                string inputId = string.IsNullOrEmpty(req.Jlbh) ? Guid.NewGuid().ToString("N") : req.Jlbh;
                DbHelper.InsertOrUpdateSqlWithTran("delete from HNKAB_SALE where VC_INPUTID=:VC_INPUTID", new { VC_INPUTID = inputId });
                DbHelper.InsertOrUpdateSqlWithTran("insert into HNKAB_SALE (VC_INPUTID,ORDERNO,VC_SHOPID,VC_VISITORSID,D_SALETIME,N_TOTALPRICES,I_TAXCOUNT,STATUS)"
                    + " values (:VC_INPUTID,:ORDERNO,:VC_SHOPID,:VC_VISITORSID,:D_SALETIME,:N_TOTALPRICES,0,0)",
                    new { VC_INPUTID = inputId, ORDERNO = req.Jlbh, VC_SHOPID = req.StoreId, VC_VISITORSID = visitor, D_SALETIME = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), N_TOTALPRICES = amount });
                resp.Data = Reply(reply);
            }
            else
            {
                msgInfo = ErrorMsg.E2001("HNKAB 平台不支持的交易类型:" + req.TradeType);
                return false;
            }
            resObj = resp;
            return true;
        }

        public static bool General(string reqJson, ref object resObj, ref MsgInfo msgInfo)
        {
            object res;
            bool ret = General((object)reqJson, out res, out msgInfo);
            resObj = res;
            return ret;
        }

        private static string Illegal(string visitor)
        {
            DataTable dt = DbHelper.SelectAll("select VC_ILLEGAL from HNKAB_VISITOR where VC_VISITORSID=:VC_VISITORSID", new { VC_VISITORSID = visitor });
            return dt.Rows.Count > 0 ? DbUtils.GetString(dt.Rows[0]["VC_ILLEGAL"]) : "0";
        }

        private static object Reply(REPLY reply)
        {
            return new { Message = new { MessageBody = new { REPLY = reply } } };
        }

        private static bool Refuse(CYInterface_Resp resp, REPLY reply, string reason, out object resObj)
        {
            reply.VC_MSGREC = reason;
            reply.VC_MSGERR = reason;
            resp.ReturnCode = "1";
            resp.ReturnMsg = reason;
            resp.Data = Reply(reply);
            resObj = resp;
            return true;
        }
    }
}
