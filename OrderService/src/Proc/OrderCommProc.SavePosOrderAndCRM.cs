/*
 * Validates, normalises and stores one point-of-sale ticket, and runs a member-points transaction
 * around the store write. A project code is looked up once from the incoming cashier number and
 * version, and it steers many branches. Depending on it, the ticket may be rewritten up front,
 * have missing staff, store, goods or department data filled from base configuration, or take its
 * booking date from a different source. The ticket then passes shared checks (goods and payments
 * present, non-zero total, balanced amounts), duplicate detection by order number or by cashier
 * and flow number, and flow and order number assignment. When checkCrm is 0 and a member id is
 * present, goods are uploaded and a transaction prepared before saving, then confirmed after a
 * successful save with the server bill id; the version string picks the save routine.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommonService.PubData;
using OrderService.Data;
using static OrderService.Data.OrderCommReqAndRes;
using CommonService.Utils.Common;
using DataProvider;
using BaseService.Common;
using BaseService.Common.DB;
using OrderService.Order;
using CrmService.Query;
using CrmService.Deal;
using CommonService.CrmData;
using CrmService.Data;
using OrderService.Order.GARDELIX;
using OrderService.Proc;
using CommonService;
using System.Data.SqlClient;
using ThirdPartyInterface;
using System.Configuration;
using System.ServiceModel;
namespace OrderService.Proc
{
    public partial class OrderCommProc
    {
        /// <summary>
        /// 保存单据
        /// </summary>
        /// <param name="ticketInfo"></param>
        /// <param name="res"></param>
        /// <param name="msgInfo"></param>
        public static bool SavePosOrderAndCRM(R_PosOrderInfo ticketInfo, out R_SaveOrder res, out MsgInfo msgInfo)
        {
            // res is always returned non-null, so callers can read it even on failure; the
            // duplicate-detection branches fill it with the existing sale's identifiers and still
            // return true.
            res = new R_SaveOrder();
            msgInfo = null;
            string crmMsg = "";
            //线上订单判定，若订单已经存在 直接返回 可能已经保存过
            DateTime jzrqStr;
            string cashierNoStr = "";
            int flowNoStr = 0;
            // Set by the duplicate lookups on orderNo; true there means the ticket was already
            // stored, and the method returns early without saving again.
            bool isSaveOnlineSale = false;
            // Used twice: first as the result of the maximum-flow-number lookup when no sequence
            // value exists, then reset and reused for the check that the cashier and flow number
            // pair is not already stored.
            bool isSaveSale = false;
            // Id of the member transaction on the points server; it comes from the upload calls,
            // or from xfjlId for replayed tickets, and is passed to the save routine and the final
            // confirmation. It stays 0 when no member transaction was started, which skips
            // confirmation.
            int serverBillId = 0;
            string flowno;
            // Resolved from the incoming cashierNo and version before any branch changes them, and
            // computed outside the try, so a failure here does not reach the finally block. Every
            // later project test compares against this one value.
            string projectCodeP = BaseService.Common.VELLAVANProc.GetProjectCode(ticketInfo.cashierNo, ticketInfo.version);

            try
            {

                // For this project the ticket is rebuilt into the version "105" form before any
                // shared validation, so all later version checks treat it as "105".
                if (!string.IsNullOrEmpty(projectCodeP) && projectCodeP.Equals(ProjectCode.FZHX.ToString()))
                {
                    ticketInfo.version = "105";
                    // checkFlow = 1 on the next line makes the automatic flow-number step further
                    // down skip this ticket, so the caller's flowNo is kept as sent.
                    ticketInfo.jzrq = Convert.ToDateTime("2008/01/01");
                    ticketInfo.checkFlow = 1;
                    // Any incoming salesperson list is discarded and replaced by a single entry
                    // built from personID, whatever was sent.
                    ticketInfo.salerInfoList = new List<R_PosOrderSalerItemInfo>();
                    R_PosOrderSalerItemInfo salerInfo = new R_PosOrderSalerItemInfo { personCode = ticketInfo.personID };
                    ticketInfo.salerInfoList.Add(salerInfo);
                    if (ticketInfo.goodsList != null)
                    {
                        foreach (var g in ticketInfo.goodsList)
                        {
                            // crmInx mirrors the line index as text; for refunds (negative total)
                            // inx_old is also set to inx so each returned line points at the same
                            // index of the original sale.
                            g.crmInx = g.inx.ToString();
                            if (ticketInfo.totalMoney < 0) g.inx_old = g.inx;
                        }
                    }
                   
                    // Set when any payment has id "23"; that id marks the coupon payment, and the
                    // coupon list must be present exactly when such a payment is present,
                    // otherwise the ticket is rejected.
                    bool isCouponType = false;
                    if (ticketInfo.payList != null)
                    {
                        foreach (var p in ticketInfo.payList)
                        {
                            if (p.id == "23")
                            {
                                isCouponType = true;
                            }
                            if(string.IsNullOrEmpty(p.type))
                            {
                                // A payment with no type takes its id as the type, so later code
                                // can rely on type being filled.
                                p.type = p.id;
                            }
                        }
                    }

                    //只有确定是券类型的最终结算卷的收款方式 才会发送
                    if (isCouponType)
                    {
                        // The empty branch is the accepted case: coupon payment present and at
                        // least one coupon supplied.
                        if(ticketInfo.couponList != null && ticketInfo.couponList.Count > 0)
                        {
                        }
                        else
                        {
                            msgInfo = ErrorMsg.E2001("用券信息不能为空！因为存在券的收款方式");
                            return false;
                        }
                    }
                    else
                    {
                        if (ticketInfo.couponList != null && ticketInfo.couponList.Count > 0)
                        {
                            msgInfo = ErrorMsg.E2001("不存在券的收款方式但存再用券信息！");
                            return false;
                        }
                    }
                }
                BaseInfo baseInfo = null;
                bool checkXZLJDD = false;
                int ddlyInt = 0;
                // Runs only when CheckVersionBig("1.22") holds and the order source is 7 or 5. A
                // false return from GetBaseInfo skips the whole block without failing the ticket,
                // but a successful lookup that yields no record or lacks salerId or casherId stops
                // the save.
                if (CommonUtils.CheckVersionBig("1.22") && (ticketInfo.ddly == 7 || ticketInfo.ddly == 5))
                {
                    bool flag = false;
                    if (!string.IsNullOrEmpty(projectCodeP) && projectCodeP.Equals(ProjectCode.JMRH.ToString()))
                    {
                        // Only this project scopes the base-info lookup by storeCode; all others
                        // pass "-1" as the last argument.
                        flag = OrderSave.GetBaseInfo(ticketInfo.storeId, "", out baseInfo, out msgInfo, ticketInfo.storeCode);
                    }
                    else
                    {
                        flag = OrderSave.GetBaseInfo(ticketInfo.storeId, "", out baseInfo, out msgInfo, "-1");
                    }

                    if (flag)
                    {
                        if (baseInfo == null)
                        {
                            msgInfo = ErrorMsg.E2001("未定义订单回流基础数据!");
                            return false;
                        }
                        if (string.IsNullOrEmpty(baseInfo.salerId))
                        {
                            msgInfo = ErrorMsg.E2001("未定义订单回流的营业员!");
                            return false;
                        }
                        if (string.IsNullOrEmpty(baseInfo.casherId))
                        {
                            msgInfo = ErrorMsg.E2001("未定义订单回流的收款员");
                            return false;
                        }

                        // The cashier always becomes casherId from base info, while cashierNo
                        // takes VAL1 only when the ticket sent none; for refunds cashierNoOld is
                        // set to the same value so the refund and its original share a till.
                        ticketInfo.personID = baseInfo.casherId.ToString();
                        if (string.IsNullOrEmpty(ticketInfo.cashierNo))
                        {
                            ticketInfo.cashierNo = baseInfo.VAL1;
                            if (ticketInfo.totalMoney < 0)
                            {
                                ticketInfo.cashierNoOld = baseInfo.VAL1;
                            }
                        }
                        // A salesperson entry is synthesised only when the ticket has no list at
                        // all: tickInx 0, personId parsed from salerId (0 if not numeric),
                        // department from VAL2.
                        if (ticketInfo.salerInfoList == null)
                        {
                            ticketInfo.salerInfoList = new List<R_PosOrderSalerItemInfo>();
                            R_PosOrderSalerItemInfo salerInfo = new R_PosOrderSalerItemInfo();
                            salerInfo.tickInx = 0;
                            int.TryParse(baseInfo.salerId, out salerInfo.personId);
                            salerInfo.personDeptId = baseInfo.VAL2;
                            ticketInfo.salerInfoList.Add(salerInfo);
                        }

                        if (!string.IsNullOrEmpty(projectCodeP) && projectCodeP.Equals(ProjectCode.JMRH.ToString()))
                        {
                            // VAL3 equal to "Y" with a non-empty VAL4 turns on the goods code
                            // split done later for order source 7: VAL4 is the length of the goods
                            // code prefix, and whatever follows it becomes the department code.
                            if (!string.IsNullOrEmpty(baseInfo.VAL3) && baseInfo.VAL3.Equals("Y") && !string.IsNullOrEmpty(baseInfo.VAL4))
                            {
                                checkXZLJDD = true;
                                int.TryParse(baseInfo.VAL4, out ddlyInt);
                            }
                        }
                    }
                }
                //把原小票号传过来
                if (!string.IsNullOrEmpty(projectCodeP) && projectCodeP.Equals(ProjectCode.KILALA.ToString()))
                {
                    // For this project a ticket whose orderNo is already stored is an error, not a
                    // silent success as in the generic duplicate check further down.
                    if (OrderSave.CheckOrderOnline(ticketInfo.orderNo, ticketInfo.storeId, out jzrqStr, out cashierNoStr, out flowNoStr))
                    {//订单号已经存在
                        msgInfo = ErrorMsg.E2001("此订单已保存，请勿重复提交！");
                        return false;
                    }

                    if (!string.IsNullOrEmpty(ticketInfo.oldOrderNo))
                    {
                        // The out values from this lookup are the original sale's cashier and flow
                        // numbers; missing values on the ticket are filled from them first, so the
                        // comparison below only fails when the caller sent values that disagree.
                        if (!OrderSave.CheckOrderOnline(ticketInfo.oldOrderNo, ticketInfo.storeId, out jzrqStr, out cashierNoStr, out flowNoStr))
                        {
                            msgInfo = ErrorMsg.E2001("未查询到原订单信息，请检查！");
                            return false;
                        }
                        else
                        {
                            if (ticketInfo.flowNoOld <= 0)
                            {
                                ticketInfo.flowNoOld = flowNoStr;
                            }
                            if (string.IsNullOrEmpty(ticketInfo.cashierNoOld))
                            {
                                ticketInfo.cashierNoOld = cashierNoStr;
                            }
                            if (ticketInfo.flowNoOld != flowNoStr || ticketInfo.cashierNoOld != cashierNoStr)
                            {
                                msgInfo = ErrorMsg.E2001("原订单信息与传入参数不符，请检查！");
                                return false;
                            }
                        }
                    }

                    // Each goods line gets a crmInx from inx when empty; a line with id 0 or no
                    // barcode is completed from its code via GetSpidAndBarcode, and only the
                    // missing field is overwritten.
                    for (int j = 0; j < ticketInfo.goodsList.Count; j++)
                    {
                        if (string.IsNullOrEmpty(ticketInfo.goodsList[j].crmInx))
                        {
                            ticketInfo.goodsList[j].crmInx = ticketInfo.goodsList[j].inx.ToString();
                        }

                        if (ticketInfo.goodsList[j].id == 0 || string.IsNullOrEmpty(ticketInfo.goodsList[j].barcode))
                        {
                            int spuCode = 0;
                            string barcode;
                            if (!OrderSave.GetSpidAndBarcode(ticketInfo.goodsList[j].code, out spuCode, out barcode))
                            {
                                msgInfo = ErrorMsg.E2001("获取商品ID失败！");
                                return false;
                            }
                            if (ticketInfo.goodsList[j].id == 0)
                            {
                                ticketInfo.goodsList[j].id = spuCode;
                            }
                            if (string.IsNullOrEmpty(ticketInfo.goodsList[j].barcode))
                            {
                                ticketInfo.goodsList[j].barcode = barcode;
                            }
                        }
                    }
                }




                //定金单是特殊的单号
                if (ticketInfo.ddly == (int)OrderSource.POS_BK)
                {
                    // Order source POS_BK identifies the store by storeCode, which is resolved to
                    // storeId later; other sources must send storeId directly when the version is
                    // "105".
                    if (string.IsNullOrEmpty(ticketInfo.storeCode))
                    {
                        msgInfo = ErrorMsg.E2001("分店编码[storeCode]无效!");
                        return false;
                    }
                }
                else
                {
                    if (ticketInfo.version.Equals("105") && string.IsNullOrEmpty(ticketInfo.storeId))
                    {
                        msgInfo = ErrorMsg.E2001("分店编号[storeId]不能为空");
                        return false;
                    }
                }
                // The checks from here on apply to every project and source and run before any
                // database write.
                if (ticketInfo.goodsList == null || ticketInfo.goodsList.Count <= 0)
                {
                    msgInfo = ErrorMsg.E2001("商品信息[goodsList]不能为空");
                    return false;
                }
                // A QTSTPOS退配 ticket is the only kind allowed to have no payments.
                if (ticketInfo.orderFunction != (int)OrderFunction.QTSTPOS退配 && (ticketInfo.payList == null || ticketInfo.payList.Count <= 0))
                {
                    msgInfo = ErrorMsg.E2001("付款信息[payList]不能为空");
                    return false;
                }
                if (ticketInfo.totalMoney == 0)
                {
                    msgInfo = ErrorMsg.E2001("订单金额[totalMoney]不能为0");
                    return false;
                }

                if (ticketInfo.orderFunction != (int)OrderFunction.QTSTPOS退配)
                {
                    // Zero-amount payments are dropped; i-- keeps the loop from skipping the
                    // element that shifts into the removed slot. Example: amounts [0, 0, 50] →
                    // remove at 0 gives [0, 50], i returns to 0, remove again gives [50].
                    for (int i = 0; i < ticketInfo.payList.Count; i++)
                    {
                        if (ticketInfo.payList[i].money == 0)
                        {
                            ticketInfo.payList.Remove(ticketInfo.payList[i]);//去掉金额为0的付款方式
                            i--;
                        }
                    }
                }

                for (int i = 0; i < ticketInfo.goodsList.Count; i++)
                {
                    // A goods line needs at least one of id, barcode or code, since later steps
                    // derive the others from whichever is present.
                    if (ticketInfo.goodsList[i].id == 0 && string.IsNullOrEmpty(ticketInfo.goodsList[i].barcode) && string.IsNullOrEmpty(ticketInfo.goodsList[i].code))
                    {
                        msgInfo = ErrorMsg.E2001("商品信息[id/barcode/code]同时为空，不能保存");
                        return false;
                    }
                    // checkDeptid nonzero means each line must carry a department id or code; the
                    // Diverting branch later re-parses this flag, but that happens after this
                    // check.
                    if (ticketInfo.checkDeptid != 0)
                    {
                        if (ticketInfo.goodsList[i].deptId == 0 && string.IsNullOrEmpty(ticketInfo.goodsList[i].deptCode))
                        {
                            msgInfo = ErrorMsg.E2001("商品信息[deptId与deptCode]同时为空，不能保存");
                            return false;
                        }
                    }
                    
                }
                // Cancelling a deposit ticket (first deposit entry with djdstatus 2) on a
                // QTSTPOS提配 ticket requires the original order number.
                if (ticketInfo.orderFunction == (int)OrderFunction.QTSTPOS提配
                    && ticketInfo.djdList != null && ticketInfo.djdList.Count > 0 && ticketInfo.djdList[0].djdstatus == 2
                    && string.IsNullOrEmpty(ticketInfo.oldOrderNo))
                {
                    msgInfo = ErrorMsg.E2001("取消定金单[oldOrderNo]不能为空");
                    return false;
                }

                // KILALA tickets skip the balance checks below; other projects run them for every
                // order source except POS_BK.
                if (!string.IsNullOrEmpty(projectCodeP) && projectCodeP.Equals(ProjectCode.KILALA.ToString()))
                {
                }
                else
                {
                    if (ticketInfo.ddly != (int)OrderSource.POS_BK)
                    {

                        List<R_PosGoodsPamentData> goodsPamentDataListTemp = new List<R_PosGoodsPamentData>();
						int goodsTotalTemp = 0;
						foreach (R_PosGoodsItemInfo good in ticketInfo.goodsList)
                        {
                            // Each line must satisfy amount + discount = RoundMoney(price ×
                            // count). Example: price 1000, count 2 gives 2000, so amount 1800 with
                            // discount 200 passes and 1800 with 100 fails.
                            if (good.amount + good.discount != CommonUtils.RoundMoney(good.price * good.count))
                            {
                                msgInfo = ErrorMsg.E2001("商品（销售金额+折扣金额）与（单价*数量）不平！");
                                return false;
                            }
							goodsTotalTemp += good.amount;
							// When a line carries per-payment split data, the splits must add up
							// to the line amount; all splits are also collected to check each
							// payment method below.
							if (good.goodsPamentDataList != null)
                            {
								int goodsPamentDataTemp = 0;
								foreach (R_PosGoodsPamentData pamentData in good.goodsPamentDataList)
                                {
									goodsPamentDataTemp += pamentData.skje;
									goodsPamentDataListTemp.Add(pamentData);
                                }

								if (goodsPamentDataTemp != good.amount)
                                {
									msgInfo = ErrorMsg.E2001("商品销售金额与分摊的金额不平！");
									return false;
								}
							}

						}

						// The ticket total must equal the sum of line amounts, regardless of
						// whether split data was sent.
						if (ticketInfo.totalMoney != goodsTotalTemp)
						{
							msgInfo = ErrorMsg.E2001("订单金额与商品售价不平！");
							return false;
						}

                        // Only when some line sent split data: each payment's money must equal the
                        // splits whose id, as text, equals that payment's id, and the payments
                        // must add up to the total. Example: payment id "1" of 300 needs splits
                        // with id 1 summing to 300.
                        if (goodsPamentDataListTemp != null && goodsPamentDataListTemp.Count > 0)
                        {
							int paymentTemp = 0;
							foreach (R_PosOrderPayItemInfo payInfo in ticketInfo.payList)
							{
                                paymentTemp += payInfo.money;

                                int payMoneyTemp = 0;
								foreach (R_PosGoodsPamentData pamentData in goodsPamentDataListTemp)
								{
                                    if(pamentData.id.ToString() == payInfo.id)
                                    {
										payMoneyTemp += pamentData.skje;
									}
								}

                                if (payMoneyTemp != payInfo.money)
                                {
									msgInfo = ErrorMsg.E2001("收款金额与分摊的收款总金额不平！");
									return false;
								}
							}
                            
							if (ticketInfo.totalMoney != paymentTemp)
							{
								msgInfo = ErrorMsg.E2001("订单收款金额与订单金额不平！");
								return false;
							}
						}
					}
					// Inside the non-KILALA branch, so this project's goods status check runs for
					// every order source, POS_BK included.
					if (!string.IsNullOrEmpty(projectCodeP) && projectCodeP.Equals(ProjectCode.MQZAL.ToString()))
					{
						if (!CheckGoodsStatusList(ticketInfo.storeId, ticketInfo.goodsList, out msgInfo))
						{
							return false;
						}
					}
				}
                    // POS_BK orderFunction values at version "105" are remapped to the internal
                    // return and exchange subtypes before the POS_BK block below branches on them.
                    if (ticketInfo.ddly == (int)OrderSource.POS_BK)
                {
                    //转换商品状态及券类型
                    if (ticketInfo.version.Equals("105"))
                    {
                        if (ticketInfo.orderFunction == (int)OrderFunction.Exchange) 
                        {
                            ticketInfo.orderFunction = (int)OrderFunction.QTSTTH;
                        }
                        if (ticketInfo.orderFunction == (int)OrderFunction.E_xchange)
                        {
                            ticketInfo.orderFunction = (int)OrderFunction.THSUBTYPEPOS;//售后退货
                        }
                        if (ticketInfo.orderFunction == (int)OrderFunction.Divertinvoice)
                        {
                            ticketInfo.orderFunction = (int)OrderFunction.THSUBTYPE;
                        }
                        
                    }
                }
                if (ticketInfo.ddly == (int)OrderSource.POS_BK)
                {
                    // storeId is overwritten from storeCode here; all later lookups for this
                    // source use the resolved id.
                    if (!OrderSave.GetStoreId(ticketInfo.storeCode, out ticketInfo.storeId))
                    {
                        msgInfo = ErrorMsg.E2001("分店编码[storeCode]无效!");
                        return false;
                    }
                    if (!string.IsNullOrEmpty(ticketInfo.oldOrderNo))
                    {
                        // Returns against an original order need every line's original sale index
                        // (inx_old > 0) before CheckOldOrder compares them with the stored sale.
                        for (int i = 0; i < ticketInfo.goodsList.Count; i++)
                        {
                            if (ticketInfo.goodsList[i].inx_old <= 0)
                            {
                                msgInfo = ErrorMsg.E2001("商品[" + ticketInfo.goodsList[i].barcode + "]的原销售序号不能为空");
                                return false;
                            }
                        }
                        if (!OrderSave.CheckOldOrder(ticketInfo, out msgInfo))
                        {
                            return false;
                        }
                    }
                    // Without salespeople, each line's deptCode must be exactly "%", which is
                    // replaced by the store code; any other value rejects the ticket.
                    if (ticketInfo.salerInfoList == null)
                    {
                        for (int i = 0; i < ticketInfo.goodsList.Count; i++)
                        {
                            if (ticketInfo.goodsList[i].deptCode.Equals("%"))
                            {
                                ticketInfo.goodsList[i].deptCode = ticketInfo.storeCode;
                            }
                            else
                            {
                                msgInfo = ErrorMsg.E2001("商品[" + ticketInfo.goodsList[i].barcode + "]的deptCode不正确");
                                return false;
                            }
                        }
                    }
                    Person person = null;
                    if (ticketInfo.salerInfoList != null && ticketInfo.salerInfoList.Count > 0)
                    {
                        // Each salesperson needs a non-negative ticket index and a code; the code
                        // is trimmed at the end, resolved with the ticket's order source, and the
                        // internal person id and department are written back.
                        for (int i = 0; i < ticketInfo.salerInfoList.Count; i++)
                        {
                            if (ticketInfo.salerInfoList[i].tickInx < 0 || string.IsNullOrEmpty(ticketInfo.salerInfoList[i].personCode))
                            {
                                msgInfo = ErrorMsg.E2001("营业员信息[salerInfoList]人员信息无效");
                                return false;
                            }
                            person = PersonProc.GetPerson(ticketInfo.storeId, ticketInfo.salerInfoList[i].personCode.TrimEnd(), 0, "", out msgInfo, ticketInfo.ddly);
                            if (person == null)
                            {
                                msgInfo = ErrorMsg.E2001("人员信息[" + ticketInfo.salerInfoList[i].personCode + "]无效");
                                return false;
                            }
                            ticketInfo.salerInfoList[i].personDeptId = person.PersonDeptId.ToString();
                            ticketInfo.salerInfoList[i].personId = person.PersonId;
                        }
                    }
                    //获取商品对应的部门id和部门code
                    if (!GetGoodsDeptIdList(ticketInfo.storeId, ticketInfo.goodsList, out msgInfo))
                    {
                        msgInfo = ErrorMsg.E2001("获取商品部门无效!");
                        return false;
                    }
                    for (int i = 0; i < ticketInfo.goodsList.Count; i++)
                    {
                        if (ticketInfo.goodsList[i].deptId == 0)
                        {
                            msgInfo = ErrorMsg.E2001("商品[" + ticketInfo.goodsList[i].barcode + "]的部门id为空，不能保存");
                            return false;
                        }
                        if (ticketInfo.goodsList[i].id <= 0)
                        {
                            msgInfo = ErrorMsg.E2001("商品[" + ticketInfo.goodsList[i].barcode + "]的SPUCODE不能为空");
                            return false;
                        }
                        if (ticketInfo.goodsList[i].goodsPamentDataList == null)
                        {
                            msgInfo = ErrorMsg.E2001("商品[" + ticketInfo.goodsList[i].barcode + "]的goodsPamentDataList不能为空");
                            return false;
                        }
                    }
                    // GetSkfs takes the payment, bank-card and goods lists by ref and may update
                    // them in place from the store's payment-method setup.
                    if (!OrderSave.GetSkfs(ticketInfo.storeId, ref ticketInfo.payList, ref ticketInfo.yhkList, ref ticketInfo.goodsList))
                    {
                        msgInfo = ErrorMsg.E2001("获取收款方式失败！");
                        return false;
                    }
                    //获取收款员
                    person = PersonProc.GetPerson(ticketInfo.storeId, ticketInfo.personID, 0, "", out msgInfo, ticketInfo.ddly);
                    if (person == null)
                    {
                        msgInfo = ErrorMsg.E2001("收款员[" + ticketInfo.personID + "]无效");
                        return false;
                    }
                    ticketInfo.personID = person.PersonId.ToString();

                    // For these two return subtypes the goods carry no amounts: totals and line
                    // figures are zeroed, and one extra payment of the payment-method code for the
                    // subtype is appended with the absolute value of the first payment. Example:
                    // first payment −300 appends a 300 entry.
                    if (ticketInfo.orderFunction == (int)OrderFunction.THSUBTYPEPOS || ticketInfo.orderFunction == (int)OrderFunction.THSUBTYPE)//退货
                    {
                        ticketInfo.totalMoney = 0;
                        for (int i = 0; i < ticketInfo.goodsList.Count; i++)
                        {
                            ticketInfo.goodsList[i].amount = 0;
                            ticketInfo.goodsList[i].count = 0;
                            ticketInfo.goodsList[i].discount = 0;
                            ticketInfo.goodsList[i].preferentialAmount = 0;
                        }
                        int payMoney = 0;
                        string PAMENTYCODE = "";
                        int SKFSTYPE = 0;
                        // The first payment is read before the new entry is appended, and the
                        // existing payments stay in the list.
                        payMoney = ticketInfo.payList[0].money;
                        SKFSTYPE = 0;
                        if (ticketInfo.orderFunction == (int)OrderFunction.THSUBTYPEPOS)//退货
                        {
                            SKFSTYPE = (int)PayType.SKFSTYPE退货;
                            PAMENTYCODE = SkfsProc.GetSKFSCode((int)PayType.SKFSTYPE退货, out msgInfo);
                        }
                        if (ticketInfo.orderFunction == (int)OrderFunction.THSUBTYPE)
                        {
                            SKFSTYPE = (int)PayType.SKFSTYPE质量调换赠送券;
                            PAMENTYCODE = SkfsProc.GetSKFSCode((int)PayType.SKFSTYPE质量调换赠送券, out msgInfo);
                        }
                        if (string.IsNullOrEmpty(PAMENTYCODE))
                        {
                            msgInfo = ErrorMsg.E2001("BF付款方式TYPE = [" + SKFSTYPE + "]未定义");
                            return false;
                        }

                        R_PosOrderPayItemInfo payInfo = new R_PosOrderPayItemInfo();
                        payInfo.id = PAMENTYCODE;
                        payInfo.money = Math.Abs(payMoney);
                        ticketInfo.payList.Add(payInfo);
                    }



                    // checkCrm 1 replays a ticket whose member transaction already exists; the id
                    // from the first attempt is reused and the upload/prepare section below is
                    // skipped.
                    if (ticketInfo.checkCrm == 1)
                    {
                        serverBillId = ticketInfo.xfjlId;//第一次交易时服务端返回的id
                    }
                }

                if (ticketInfo.version.Equals("105") && ticketInfo.ddly == (int)OrderSource.POS)
                {
                    
                    // Only version "105" tickets from the plain POS source are checked against the
                    // store and till here.
                    if (!CheckFdAndSktno(ticketInfo, out msgInfo))
                    {
                        msgInfo = ErrorMsg.E2001("订单分店或者款台无效!");
                        return false;
                    }
                    if (!string.IsNullOrEmpty(projectCodeP) && projectCodeP.Equals(ProjectCode.QZWH.ToString()))
                    {
                        // For this project each line's department is cleared and derived again
                        // from the goods data, so client-sent department ids are not used.
                        for (int i = 0; i < ticketInfo.goodsList.Count; i++)
                        {
                            ticketInfo.goodsList[i].deptId = 0;
                            if (!CheckGoodsInfoList(ticketInfo.storeId, ticketInfo.goodsList, out msgInfo))
                            {
                                return false;
                            }
                        }
                        //获取商品对应的部门id和部门code
                        if (!GetGoodsDeptIdList(ticketInfo.storeId, ticketInfo.goodsList, out msgInfo))
                        {
                            msgInfo = ErrorMsg.E2001("获取商品部门无效!");
                            return false;
                        }
                    }

                    Person person = null;
                    if (ticketInfo.salerInfoList != null && ticketInfo.salerInfoList.Count > 0)
                    {
                        for (int i = 0; i < ticketInfo.salerInfoList.Count; i++)
                        {
                            // Only salespeople with a code but no department are looked up;
                            // entries already carrying a department, such as ones synthesised from
                            // base info, are left as they are.
                            if (!string.IsNullOrEmpty(ticketInfo.salerInfoList[i].personCode) &&
                                string.IsNullOrEmpty(ticketInfo.salerInfoList[i].personDeptId))
                            {
                                person = PersonProc.GetPerson(ticketInfo.storeId, ticketInfo.salerInfoList[i].personCode.TrimEnd(), 0, "", out msgInfo, 0);
                                if (person == null)
                                {
                                    msgInfo = ErrorMsg.E2001("人员信息[" + ticketInfo.salerInfoList[i].personCode + "]无效");
                                    return false;
                                }
                                ticketInfo.salerInfoList[i].personDeptId = person.PersonDeptId.ToString();
                                ticketInfo.salerInfoList[i].personId = person.PersonId;
                            }
                        }
                    }
                }

                // This project maps the incoming store to a till, cashier and data store:
                // storeId_virtual keeps the store as sent and storeId becomes the mapped value.
                // Store id "4" is also switched to version "801" first.
                if (!string.IsNullOrEmpty(projectCodeP) && projectCodeP.Equals("TJJYB"))
                {
                    if (ticketInfo.storeId.Equals("4"))
                    {
                        ticketInfo.version = "801";
                    }
                    string datatType = "-1";
                    if (!OrderSave.GetSktnoAndPerson(ticketInfo.storeId, out ticketInfo.cashierNo, out ticketInfo.personID, out datatType))
                    {
                        msgInfo = ErrorMsg.E2001("获取门店款台号或收款员失败！");
                        return false;
                    }
                    ticketInfo.storeId_virtual = ticketInfo.storeId;
                    ticketInfo.storeId = datatType;
                    // An existing original till is overwritten with the newly mapped till, so
                    // returns refer to the same mapped till as the sale.
                    if (!string.IsNullOrEmpty(ticketInfo.cashierNoOld))
                    {
                        ticketInfo.cashierNoOld = ticketInfo.cashierNo;
                    }

                    // "-1" is the initial datatType value and is treated as an undefined store on
                    // either side.
                    if (ticketInfo.storeId_virtual.Equals("-1") || ticketInfo.storeId.Equals("-1"))
                    {
                        msgInfo = ErrorMsg.E2001("门店定义错误！");
                        return false;
                    }
                }
                // Duplicate detection by order number: when the order is already stored, the
                // existing till, flow number and booking date are returned with true, so a
                // resubmission succeeds without a second save. For KILALA, a found order is an
                // error instead.
                if (!string.IsNullOrEmpty(ticketInfo.orderNo))
                {
                    DateTime jzrqTemp;
                    string cashierNoTemp;
                    int flowNoTemp = 0;
                    if (ticketInfo.version.Equals("801") && ticketInfo.orderFunction != (int)OrderFunction.QTSTPOS退配)
                    {
                        isSaveOnlineSale = false;
                        // WYHH searches by storeId_virtual, which this method sets only in the
                        // TJJYB branch, so for WYHH it holds whatever the caller sent.
                        if (!string.IsNullOrEmpty(projectCodeP) && projectCodeP.Equals(ProjectCode.WYHH.ToString()))
                        {
                            isSaveOnlineSale = OrderSave.CheckOrderOnline(ticketInfo.orderNo, ticketInfo.storeId_virtual, out jzrqTemp, out cashierNoTemp, out flowNoTemp);
                        }
                        else
                        {
                            isSaveOnlineSale = OrderSave.CheckOrderOnline(ticketInfo.orderNo, ticketInfo.storeId, out jzrqTemp, out cashierNoTemp, out flowNoTemp);
                        }
                        if (isSaveOnlineSale)
                        {
                            res.cashierNo = cashierNoTemp;
                            res.flowNo = flowNoTemp;
                            res.jzrq = jzrqTemp;
                            return true;//原销售单存在了 不再保存
                        }
                    }
                    else if (ticketInfo.version.Equals("801") && ticketInfo.orderFunction == (int)OrderFunction.QTSTPOS退配)
                    {
                        if (ticketInfo.orderFunction == (int)OrderFunction.QTSTPOS退配)
                        {
                            // QTSTPOS退配 tickets are checked by till and flow number rather than
                            // order number, and on a hit the ticket's own numbers are returned
                            // without a booking date.
                            isSaveOnlineSale = OrderSave.CheckOrderToOpenOrder(ticketInfo.cashierNo, ticketInfo.flowNo.ToString(), ticketInfo.storeId);
                        }
                        if (!string.IsNullOrEmpty(projectCodeP) && projectCodeP.Equals(ProjectCode.KILALA.ToString()))
                        {
                            if (isSaveOnlineSale)
                            {
                                msgInfo = ErrorMsg.E2001("此订单已保存，请勿重复提交！");
                                return false;
                            }
                        }
                        if (isSaveOnlineSale)
                        {
                            res.cashierNo = ticketInfo.cashierNo;
                            res.flowNo = ticketInfo.flowNo;
                            return true;//提配单存在了 不再保存
                        }
                    }
                    else if (ticketInfo.version.Equals("105"))
                    {
                        isSaveOnlineSale = false;
                        if (!string.IsNullOrEmpty(projectCodeP) && projectCodeP.Equals(ProjectCode.WYHH.ToString()))
                        {
                            isSaveOnlineSale = OrderSave.CheckOrderOnline_105(ticketInfo.orderNo, ticketInfo.storeId_virtual, out jzrqTemp, out cashierNoTemp, out flowNoTemp);
                        }
                        else
                        {
                            isSaveOnlineSale = OrderSave.CheckOrderOnline_105(ticketInfo.orderNo, ticketInfo.storeId, out jzrqTemp, out cashierNoTemp, out flowNoTemp);
                        }
                        if (!string.IsNullOrEmpty(projectCodeP) && projectCodeP.Equals(ProjectCode.KILALA.ToString()))
                        {
                            if (isSaveOnlineSale)
                            {
                                msgInfo = ErrorMsg.E2001("此订单已保存，请勿重复提交！");
                                return false;
                            }
                        }
                        if (isSaveOnlineSale)
                        {
                            res.cashierNo = cashierNoTemp;
                            res.flowNo = flowNoTemp;
                            res.jzrq = jzrqTemp;
                            return true;//原销售单存在了 不再保存
                        }
                    }
                }

                // These projects also treat an existing till and flow number pair as already saved
                // and return the stored booking date.
                if (!string.IsNullOrEmpty(projectCodeP) && (projectCodeP.Equals(ProjectCode.FZHX.ToString()) || projectCodeP.Equals(ProjectCode.Diverting.ToString())))
                {
                    DateTime jzrqDataTime;
                    if (OrderSave.CheckOrderOnline_105(ticketInfo.cashierNo, ticketInfo.flowNo.ToString(), ticketInfo.storeId, out jzrqDataTime))
                    {
                        res.cashierNo = ticketInfo.cashierNo;
                        res.flowNo = ticketInfo.flowNo;
                        res.jzrq = jzrqDataTime;
                        return true;
                    }
                }

                //处理回流

                if (!string.IsNullOrEmpty(projectCodeP) && projectCodeP.Equals(ProjectCode.Diverting.ToString()))
                {
                    string deptIdStr;
                    string deptCodeStr;
                    if (!OrderSave.GetDeptidBySktno(ticketInfo.cashierNo, out deptIdStr, out deptCodeStr, out msgInfo))
                    {
                        msgInfo = ErrorMsg.E2001("获取订单回流部门数据失败！");
                        return false;
                    }
                    ticketInfo.deptId = deptIdStr;
                    ticketInfo.deptCode = deptCodeStr;
                    //获取自定义配置
                    baseInfo = null;
                    if (!OrderSave.GetBaseInfo(ticketInfo.storeId, "", out baseInfo, out msgInfo, "-1"))
                    {
                        msgInfo = ErrorMsg.E2001("获取订单回流自定义数据失败！");
                        return false;
                    }
                    if (baseInfo == null)
                    {
                        msgInfo = ErrorMsg.E2001("未定义订单回流基础数据!");
                        return false;
                    }
                    if (string.IsNullOrEmpty(baseInfo.salerId))
                    {
                        msgInfo = ErrorMsg.E2001("未定义订单回流的营业员!");
                        return false;
                    }
                    if (string.IsNullOrEmpty(baseInfo.casherId))
                    {
                        msgInfo = ErrorMsg.E2001("未定义订单回流的收款员");
                        return false;
                    }
                    if (string.IsNullOrEmpty(baseInfo.VAL2))
                    {
                        msgInfo = ErrorMsg.E2001("未定义订单回流校验商品标记");
                        return false;
                    }
                    // A non-numeric VAL2 parses to 0, which enables the department verification
                    // further down; this runs after the earlier goods check on checkDeptid, so
                    // only the later verification sees the new flag.
                    int.TryParse(baseInfo.VAL2, out ticketInfo.checkDeptid);//校验商品部门标志

                    ticketInfo.personID = baseInfo.casherId.ToString();
                    if (ticketInfo.salerInfoList == null)
                    {
                        ticketInfo.salerInfoList = new List<R_PosOrderSalerItemInfo>();
                        R_PosOrderSalerItemInfo salerInfo = new R_PosOrderSalerItemInfo();
                        salerInfo.tickInx = 0;
                        int.TryParse(baseInfo.salerId, out salerInfo.personId);
                        salerInfo.personDeptId = deptIdStr;

                        ticketInfo.salerInfoList.Add(salerInfo);
                    }
                    for (int j = 0; j < ticketInfo.goodsList.Count; j++)
                    {
                        int.TryParse(deptIdStr, out ticketInfo.goodsList[j].deptId);
                        ticketInfo.goodsList[j].deptCode = deptCodeStr;
                        int spuCodeTemp = 0;
                        if (!OrderSave.GetSpid(ticketInfo.storeId, ticketInfo.goodsList[j].code, out spuCodeTemp))
                        {
                            msgInfo = ErrorMsg.E2001("获取商品ID失败！");
                            return false;
                        }
                        ticketInfo.goodsList[j].id = spuCodeTemp;
                    }
                    if (!OrderSave.GetSkfs(ticketInfo.storeId, ref ticketInfo.payList, ref ticketInfo.yhkList, ref ticketInfo.goodsList))
                    {
                        msgInfo = ErrorMsg.E2001("获取收款方式失败！");
                        return false;
                    }
                }

                // A "105" refund with an original order number resolves the original till and flow
                // number; Int32.Parse throws FormatException when storeId is not numeric.
                if (!string.IsNullOrEmpty(ticketInfo.orderNo) && ticketInfo.version.Equals("105") && ticketInfo.totalMoney < 0 && ticketInfo.ddly != (int)OrderSource.POS_BK)
                {
                    string cashierNoOld;
                    long flowNoOld = 0;
                    if (!string.IsNullOrEmpty(ticketInfo.oldOrderNo))
                    {
                        if (OrderSave.GetOldSktnoAndJlbh(ticketInfo.oldOrderNo, Int32.Parse(ticketInfo.storeId), out cashierNoOld, out flowNoOld))
                        {
                            ticketInfo.cashierNoOld = cashierNoOld;
                            ticketInfo.flowNoOld = flowNoOld;
                        }
                        else
                        {
                            msgInfo = ErrorMsg.E2001("原订单号[ticketInfo.orderNo]不存在");
                            return false;
                        }
                    }
                }

                // checkFlow 0 means the server assigns the flow number: a sequence value first,
                // and if it returns empty, a number derived from the till (105) or the highest
                // stored number (other versions).
                if (ticketInfo.checkFlow == 0)//自动获取小票号
                {
                    int tempFlowNo = 0;
                    if (ticketInfo.version.Equals("105"))
                    {
                        flowno = OrderSave.GetNextval(ticketInfo.storeId_virtual);
                        if (!string.IsNullOrEmpty(flowno))
                        {
                            // long.TryParse leaves flowNo at 0 when the sequence value is not
                            // numeric, and that 0 is kept because the check below only runs on the
                            // fallback branch.
                            long.TryParse(flowno, out ticketInfo.flowNo);
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(ticketInfo.storeId_virtual))
                            {
                                ticketInfo.flowNo = OrderSave.GetJLBH(ticketInfo.cashierNo, Int32.Parse(ticketInfo.storeId_virtual));
                            }
                            else
                            {
                                ticketInfo.flowNo = OrderSave.GetJLBH(ticketInfo.cashierNo, Int32.Parse(ticketInfo.storeId));
                            }
                            
                            // On the 105 path a failed number sets msgInfo and returns false,
                            // as the 801 path below does in the same situation.
                            if (ticketInfo.flowNo <= 0)
                            {
                                msgInfo = ErrorMsg.E2001("记录编号获取失败！");
                                return false;
                            }
                        }
                    }
                    else
                    {
                        //线上订单需要扩展 收银系统回传的款台号 与 线上订单的BF系统门店的关系
                        if (!string.IsNullOrEmpty(projectCodeP) && projectCodeP.Equals("TJJYB"))
                        {
                            flowno = OrderSave.GetNextval(ticketInfo.storeId_virtual);
                        }
                        else
                        {
                            flowno = OrderSave.GetNextval(ticketInfo.storeId);
                        }
                        if (!string.IsNullOrEmpty(flowno))
                        {
                            // A non-numeric sequence value leaves tempFlowNo at 0, which is then
                            // written to flowNo.
                            int.TryParse(flowno, out tempFlowNo);
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(projectCodeP) && projectCodeP.Equals("TJJYB"))
                            {
                                isSaveSale = OrderSave.GetMaxJLBH(ticketInfo.cashierNo, out tempFlowNo, ticketInfo.storeId_virtual);
                            }
                            else
                            {
                                isSaveSale = OrderSave.GetMaxJLBH(ticketInfo.cashierNo, out tempFlowNo, ticketInfo.storeId);
                            }
                            if (!isSaveSale)
                            {
                                msgInfo = ErrorMsg.E2001("获取最大记录编号失败");
                                LogHelper.Info("", "获取最大记录编号失败，款台:" + ticketInfo.cashierNo + " 小票号：" + ticketInfo.flowNo, "SavePosOrder");
                                return false;
                            }
                        }
                        ticketInfo.flowNo = tempFlowNo;
                    }
                }
                // Versions other than "105" must not reuse a stored till and flow number pair;
                // here that is an error, unlike the order-number check above, which returns
                // success.
                if (!ticketInfo.version.Equals("105"))
                {
                    isSaveSale = false;
                    if (!string.IsNullOrEmpty(projectCodeP) && projectCodeP.Equals("TJJYB"))
                    {
                        isSaveSale = OrderSave.CheckOrderXSJL(ticketInfo.cashierNo, ticketInfo.flowNo, ticketInfo.storeId_virtual);
                    }
                    else
                    {
                        isSaveSale = OrderSave.CheckOrderXSJL(ticketInfo.cashierNo, ticketInfo.flowNo, ticketInfo.storeId);
                    }

                    if (isSaveSale)
                    {//小票号已经存在
                        LogHelper.Info("", "订单保存过了，款台:" + ticketInfo.cashierNo + " 小票号：" + ticketInfo.flowNo, "SavePosOrder");
                        msgInfo = ErrorMsg.E2001("该小票号已经存在，不能再次保存");
                        return false;
                    }
                }
                #region 105 款台和小票号和单号
                //1.05重新获取款台号/小票号/订单号
                if (ticketInfo.version.Equals("105") && string.IsNullOrEmpty(ticketInfo.orderNo))
                {
                    // A "105" ticket without an order number gets one built from both store ids,
                    // the till and the flow number, so this has to run after the flow number is
                    // assigned.
                    ticketInfo.orderNo = OrderSave.GetOrderNo(ticketInfo.storeId, ticketInfo.storeId_virtual, ticketInfo.cashierNo, ticketInfo.flowNo, out msgInfo);
                    if (string.IsNullOrEmpty(ticketInfo.orderNo))
                    {
                        msgInfo = ErrorMsg.E2001("订单号获取失败！");
                        return false;
                    }
                }

                #endregion
                LogHelper.Info("", "SavePosOrder", "小票号:" + ticketInfo.flowNo + " 线上订单号：" + ticketInfo.orderNo);

                bool isZCSHOP = false;
                try
                {
                    // AppSettings returns null for a missing key, and calling Equals on it throws;
                    // the catch turns a missing setting into false.
                    isZCSHOP = ConfigurationManager.AppSettings["ISSZCP"].Equals("Y");
                }
                catch (Exception)
                {
                    isZCSHOP = false;
                }
                // Order source 7 turns each line's nonzero discount into a one-entry discount list
                // of type 1, replacing any list already on the line, then re-derives departments
                // from department codes.
                if (ticketInfo.ddly == 7)
                {
                    string inxTemp = "";
                    for (int i = 0; i < ticketInfo.goodsList.Count; i++)
                    {
                        if (ticketInfo.goodsList[i].discount != 0)
                        {
                            ticketInfo.goodsList[i].discList = new List<R_PosGoodsDisc>();
                            R_PosGoodsDisc pog = new R_PosGoodsDisc();
                            pog.discType = 1;
                            pog.discMoney = ticketInfo.goodsList[i].discount;
                            ticketInfo.goodsList[i].discList.Add(pog);
                        }
                        // The split uses the prefix length read from VAL4. Example: code
                        // "12345678" with ddlyInt 6 becomes code "123456" and deptCode "78"; codes
                        // no longer than 6 are left as they are.
                        if (!string.IsNullOrEmpty(projectCodeP) && projectCodeP.Equals(ProjectCode.JMRH.ToString()) && checkXZLJDD && ddlyInt > 0)
                        {
                            if (ticketInfo.goodsList[i].code.Length > ddlyInt)
                            {
                                inxTemp = ticketInfo.goodsList[i].code;
                                ticketInfo.goodsList[i].code = inxTemp.Substring(0, ddlyInt);
                                ticketInfo.goodsList[i].deptCode = inxTemp.Substring(ddlyInt, inxTemp.Length - ddlyInt);
                            }
                        }
                    }
                    if (!OrderSave.GetDeptidByDeptCode(ref ticketInfo.goodsList, ticketInfo.storeId, out msgInfo))
                    {
                        msgInfo = ErrorMsg.E2001("商品部门有误！");
                        return false;
                    }
                }

                // For version "705", a salesperson whose personDeptId equals a line's deptId as
                // text takes that line's deptCode instead.
                if (ticketInfo.version.Equals("705") && ticketInfo.salerInfoList != null)
                {
                    // 营业部门处理
                    for (int i = 0; i < ticketInfo.salerInfoList.Count; i++)
                    {
                        int j = 0;
                        while (j < ticketInfo.goodsList.Count)
                        {
                            if (ticketInfo.goodsList[j].deptId.ToString() == ticketInfo.salerInfoList[i].personDeptId)
                            {
                                ticketInfo.salerInfoList[i].personDeptId = ticketInfo.goodsList[j].deptCode;
                            }
                            j++;
                        }
                    }
                }

                // When checkDeptid is 0 and the version is "801" or "105", each line's department
                // is checked against the store, unless the ISSZCP setting is "Y": some projects
                // use CheckGoodsBM, the rest CheckDeptID with both store ids.
                if (ticketInfo.checkDeptid == 0)
                {
                    if (ticketInfo.version.Equals("801") || ticketInfo.version.Equals("105"))//确认商品是否在当前BF服务器
                    {
                        if (!isZCSHOP)
                        {
                            for (int i = 0; i < ticketInfo.goodsList.Count; i++)
                            {

                                if (!string.IsNullOrEmpty(projectCodeP) && (projectCodeP.Equals(ProjectCode.FZHX.ToString()) || projectCodeP.Equals(ProjectCode.KILALA.ToString())))
                                {
                                    if (!OrderSave.CheckGoodsBM(ticketInfo.goodsList[i], 0, out msgInfo))
                                    {
                                        return false;
                                    }
                                }
                                else
                                {
                                    if (
                                        !OrderSave.CheckDeptID(ticketInfo.goodsList[i].deptId,
                                            ticketInfo.goodsList[i].id, ticketInfo.storeId, ticketInfo.storeId_virtual))
                                    {
                                        msgInfo = ErrorMsg.E2001("未找到此商品的部门！");
                                        return false;
                                    }
                                }
                            }
                        }

                    }
                }

                // The booking date comes from a different source per project; GGWL keeps the date
                // the caller sent, and FZHX keeps a fixed date and stores the till's booking date
                // in ysrq instead.
                if (!string.IsNullOrEmpty(projectCodeP) && projectCodeP.Equals(ProjectCode.MQZAL.ToString()))
                {
                    ticketInfo.jzrq = RCL_DB.GetJZRQByRCL_JLGM();
                }
                else if (!string.IsNullOrEmpty(projectCodeP) && projectCodeP.Equals(ProjectCode.WYHH.ToString()))
                {
                    ticketInfo.jzrq = RCL_DB.GetJZRQByPOSRCL(ticketInfo.cashierNo, ticketInfo.storeId_virtual);
                }
                else if (!string.IsNullOrEmpty(projectCodeP) && projectCodeP.Equals(ProjectCode.FZHX.ToString()))
                {
                    ticketInfo.jzrq = Convert.ToDateTime("2008/01/01");
                    ticketInfo.ysrq = RCL_DB.GetJZRQByPOSRCL(ticketInfo.cashierNo, ticketInfo.storeId).ToString("yyyy/MM/dd");
                    //新加订单明细商品条码为空，取商品编码
                    for (int i = 0; i < ticketInfo.goodsList.Count; i++)
                    {
                        if (string.IsNullOrEmpty(ticketInfo.goodsList[i].barcode))
                        {
                            ticketInfo.goodsList[i].barcode = ticketInfo.goodsList[i].code;
                        }
                        
                    }
                }
                else if (!string.IsNullOrEmpty(projectCodeP) && projectCodeP.Equals(ProjectCode.Diverting.ToString()))
                {
                    ticketInfo.jzrq = RCL_DB.GetJZRQByPOSRCL(ticketInfo.cashierNo, ticketInfo.saleTime, ticketInfo.storeId_virtual);
                }
                else if (!string.IsNullOrEmpty(projectCodeP) && projectCodeP.Equals(ProjectCode.GGWL.ToString()))
                {
                }
                else
                {
                    // In the default branch, POS_BK tickets at version "105" keep the caller's
                    // booking date but must not be earlier than a fixed cutoff; everything else
                    // takes the till's booking date.
                    if (ticketInfo.ddly != (int)OrderSource.POS_BK || !ticketInfo.version.Equals("105"))
                    {
                        ticketInfo.jzrq = RCL_DB.GetJZRQByPOSRCL(ticketInfo.cashierNo, ticketInfo.storeId);
                    }
                    else
                    {
                        DateTime dateTime = Convert.ToDateTime("2023/03/30");
                        if (DateTime.Compare(ticketInfo.jzrq, dateTime) < 0)
                        {
                            msgInfo = ErrorMsg.E2001("请传入正确的记账日期!");
                            return false;
                        }
                    }
                }
                #region 调用CRM接口
                if (ticketInfo.checkCrm == 0)
                {
                    #region 通过非会员查询会员功能查询会员信息

                    // For this project a member can be found by lookup type and value when no card
                    // id was sent; the card id found becomes vipid.
                    if (!string.IsNullOrEmpty(projectCodeP) && projectCodeP.Equals("CDSLJC"))
                    {
                        if (ticketInfo.condType > 0)
                        {
                            QueryMemberInfoReq queryParam = new QueryMemberInfoReq();
                            queryParam.condType = ticketInfo.condType;
                            queryParam.condValue = ticketInfo.condValue;
                            queryParam.sktno = ticketInfo.cashierNo;
                            queryParam.storeCode = ticketInfo.storeCode;
                            msgInfo = new MsgInfo();
                            VipCard resp = new VipCard();
                            if (!CrmQuery.GetVipCard(queryParam, ref resp, ref msgInfo))
                            {
                                return false;
                            }
                            ticketInfo.vipid = resp.cardId;//只支持手机号和卡号 非会员功能
                        }
                    }

                    #endregion
                    if (ticketInfo.vipid > 0)
                    {
                        String vipCode = "";
                        int vipTypeId = -1;
                        String vipTypeName = "";
                        // With ISSZCP "Y" member details are read locally and no transaction is
                        // started on the points server, so serverBillId stays as set earlier and
                        // preparation is skipped.
                        if (isZCSHOP)
                        {
                            if (OrderDB.getHYXX_SZCP(ticketInfo.vipid, out vipCode, out vipTypeId, out vipTypeName))
                            {
                                ticketInfo.vipType = vipTypeId.ToString();
                                ticketInfo.vipNo = vipCode;
                                ticketInfo.vipTypeName = vipTypeName;
                            }
                            else
                            {
                                ticketInfo.vipType = "";
                                ticketInfo.vipNo = "";
                                ticketInfo.vipTypeName = "";
                            }
                        }
                        else
                        {
                            // A ticket with an original flow number or a negative total is
                            // uploaded as a return; other tickets are uploaded as a purchase, and
                            // both return the serverBillId used later.
                            if (ticketInfo.flowNoOld > 0 || ticketInfo.totalMoney < 0)
                            {
                                BackUploadGoodsToCrmOutputParam outputParam = new BackUploadGoodsToCrmOutputParam();
                                if (!OrderCRM.UpGoodsToCRMForBack_FromThirdParty(ticketInfo, out outputParam, out msgInfo))
                                {
                                    LogHelper.Info("UpGoodsToCRMForBack_FromThirdParty", "前置机中转:BackUpLoadGoodsToCrm:报错了");
                                    return false;
                                }
                                else
                                {
                                    serverBillId = outputParam.serverBillId;
                                    LogHelper.Info("UpGoodsToCRMForBack_FromThirdParty", "", "前置机中转:BackUpLoadGoodsToCrm:" + serverBillId);
                                }
                            }
                            else
                            {
                                ConsumUploadGoodsToCrmOutputParam outputParam = new ConsumUploadGoodsToCrmOutputParam();
                                bool isRequestSuccess = OrderCRM.UpGoodsToCRM_FromThirdParty(ticketInfo, out outputParam, out msgInfo);
                                if (!isRequestSuccess)
                                {
                                    return false;
                                }
                                serverBillId = outputParam.serverBillId;
                            }

                        }

                        if (!isZCSHOP)
                        {
                            LogHelper.Info("SavePosOrderAndCRM", "", "开始前置机中转:PrepareTransaction_FromThirdParty:prepare");
                            JsCrmReturnParamfromJmPrepareCheckOut jsPrepareParam = new JsCrmReturnParamfromJmPrepareCheckOut();
                            // The prepared transaction is committed only after the save succeeds;
                            // if the member lacks points for the purchase, needBuyCent is set on
                            // res and the ticket is rejected before anything is stored.
                            bool prepareSuccess = OrderCRM.PrepareTransaction_FromThirdParty(ticketInfo, serverBillId, 0, 0, out jsPrepareParam, out crmMsg);
                            if (!prepareSuccess)
                            {
                                LogHelper.Info("SavePosOrderAndCRM", "PrepareTransaction_FromThirdParty失败", "前置机失败");
                                msgInfo = ErrorMsg.E2001("CRM操作失败！" + crmMsg);
                                return false;
                            }
                            if (jsPrepareParam.NeedBuyCent)
                            {
                                res.needBuyCent = jsPrepareParam.NeedBuyCent;
                                msgInfo = ErrorMsg.E2001("积分不足，请联系会员服务中心");
                                return false;
                            }
                        }
                    }
                }
                #endregion

                //分摊优惠金额
                if (ticketInfo.ddly == 7)
                {
                    // Preferential amounts are spread over the goods lines just before saving,
                    // after all line amounts and discounts are final.
                    OrderSave.ProportionPreferentialMoneyToGoods(ticketInfo);
                }

                bool ret = false;
                //保存数据
                if (ticketInfo.version.Equals("801"))//801新版订单保存
                {
                    if (ticketInfo.ddly == (int)OrderSource.POS_BK && (ticketInfo.orderFunction == (int)OrderFunction.QTSTPOS提配 || ticketInfo.orderFunction == (int)OrderFunction.QTSTTH || ticketInfo.orderFunction == (int)OrderFunction.Exchange))
					{
                        ret = SaveSKTDJD_IPOS(ticketInfo, out msgInfo);//线上定金单 保存入表 等状态改变后入BF
                    }
                    else if (ticketInfo.orderFunction == (int)OrderFunction.QTSTPOS退配)
                    {
                        ret = SaveXSJLC_MOBILE(ticketInfo, out msgInfo); //单独保存销售记录厂商表
                    }
                    else
                    {
                        if (ticketInfo.ddly == (int)OrderSource.POS_BK)
                        {
                            if (ticketInfo.orderFunction == 0 || ticketInfo.orderFunction == (int)OrderFunction.THSUBTYPE)
                            {
                                ret = SavePosOrder_801(ticketInfo, out msgInfo, serverBillId);
                            }
                        }
                        else
                        {
                            ret = SavePosOrder_801(ticketInfo, out msgInfo, serverBillId);
                        }
                    }


                }
                else if (ticketInfo.version.Equals("705"))
                {
                    if (ticketInfo.orderFunction == (int)OrderFunction.QTSTPOS提配)
                    {
                        ret = SaveSKTDJD_705(ticketInfo, out msgInfo);//线上定金单 保存入表 等状态改变后入BF
                    }
                    else
                    {
                        // For version "705", a nonzero xfjlId from the ticket replaces any server
                        // bill id obtained above.
                        if (ticketInfo.xfjlId > 0)
                        {
                            serverBillId = ticketInfo.xfjlId;
                        }
                        ret = SavePosOrder_705(ticketInfo, out msgInfo, serverBillId);
                    }
                }
                else if (ticketInfo.version.Equals("105"))
                {
                    if (string.IsNullOrEmpty(ticketInfo.cashierNoOld))
                    {
                        ticketInfo.cashierNoOld = "";
                    }
                    // Payments are spread over the goods lines only when the first line has no
                    // split data; the first line alone decides this for the whole ticket.
                    if (ticketInfo.goodsList[0].goodsPamentDataList == null)
                    {
                        OrderSave.ProportionPaymentToGoods(ticketInfo);
                    }
                    
                    ret = SavePosOrder_105(ticketInfo, out msgInfo, serverBillId);
                }
                else if (ticketInfo.version.Equals("805"))
                {
                    ret = SavePosOrder_805(ticketInfo, out msgInfo);
                } 
                bool isSuccess = true;
                if (ret)
                {
                    if (ticketInfo.checkCrm == 0)
                    {
                        JsCrmReturnParamFromCheckOut returnParam = null;
                        // Confirmation runs only when a member transaction exists. A failed
                        // confirmation is only logged and the method still returns true with the
                        // saved numbers. On success the bill points go into res.cent and, for
                        // "105", are written back to the stored sale.
                        if (serverBillId > 0)
                        {
                            isSuccess = false;
                            if (!string.IsNullOrEmpty(projectCodeP) && projectCodeP.Equals(ProjectCode.WYHH.ToString()))
                            {
                                isSuccess = OrderCRM.ConfirmCommitTransaction(ticketInfo.storeId_virtual, ticketInfo.cashierNo, ticketInfo.orderNo, serverBillId, 0, "", out returnParam, out crmMsg);
                            }
                            else
                            {
                                isSuccess = OrderCRM.ConfirmCommitTransaction(ticketInfo.storeId, ticketInfo.cashierNo, ticketInfo.orderNo, serverBillId, 0, "", out returnParam, out crmMsg);
                            }
                            if (!isSuccess)
                            {
                                LogHelper.Info("SavePosOrderAndCRM", "CRM正式提交失败！" + ticketInfo.flowNo, crmMsg);
                            }
                            else
                            {
                                isSuccess = true;
                                if (ticketInfo.version.Equals("105"))
                                {
                                    ret = UpdatePosOrder_105(ticketInfo, returnParam.BillCent, out msgInfo);
                                }
                                LogHelper.Info("SavePosOrderAndCRM", "CRM正式提交成功！" + ticketInfo.flowNo);
                                res.cent = returnParam.BillCent;
                                if (projectCodeP == ProjectCode.KILALA.ToString())
                                {
                                    // For KILALA, a ticket with an original till is handled as a
                                    // refund of coupon deductions; otherwise the deductions
                                    // returned by confirmation are recorded.
                                    if (!string.IsNullOrEmpty(ticketInfo.cashierNoOld) && ticketInfo.flowNoOld >= 0)//退款
                                    {
                                        OrderProc_GARDELIX.SaveCouponDeduSale_Back(ticketInfo);
                                    }
                                    else
                                    {
                                        OrderProc_GARDELIX.SaveCouponDeduSale(ticketInfo, returnParam.CouponDeduSaleInfoList);
                                    }
                                }
                            }

                            // After a successful save of a refund, the pending cancel record for
                            // this till and flow number is deleted, whether or not confirmation
                            // succeeded.
                            if (ticketInfo.totalMoney < 0)
                            {
                                CrmDeal.DeleteCancel(null, ticketInfo.cashierNo, Convert.ToInt32(CrmCancelType.Sales_refund), ticketInfo.flowNo);
                            }

                        }
                    }
                    // The response carries the till, flow number and booking date actually used,
                    // which may differ from the request after the numbering and mapping steps.
                    res.flowNo = ticketInfo.flowNo;
                    res.cashierNo = ticketInfo.cashierNo;
                    res.jzrq = ticketInfo.jzrq;
                    res.serverBillId = serverBillId;
                }
                else
                {
                    // When the save fails for a refund, the points-server cancel flag for this
                    // till and flow number is checked before returning false.
                    if (ticketInfo.totalMoney < 0)
                    {
                        CrmDeal.CheckCRMJYBZIsExist(ticketInfo.cashierNo, (int)CrmCancelType.Sales_refund, ticketInfo.flowNo, out crmMsg);
                    }
                    return false;
                }
                //电子发票服务前置机通知BF冲红成功！发送冲红请求
                if (!string.IsNullOrEmpty(projectCodeP) && projectCodeP.Equals(ProjectCode.WTKJ.ToString()))
                {
                    if (ticketInfo.orderFunction == 0 && !string.IsNullOrEmpty(ticketInfo.cashierNoOld))
                    {
                        ret = SKPFPCH.dzfpCanclePay(ticketInfo, out msgInfo);
                        if (ret)
                        {
                            LogHelper.Info("", "SavePosOrder", "冲红成功:" + ticketInfo.orderNo);
                        }
                        else
                        {
                            LogHelper.Info("", "SavePosOrder", "冲红失败" + ticketInfo.orderNo);
                        }
                    }
                }
            }
            finally
            {
                // The finally block runs on every exit from the try, early returns and exceptions
                // included, so KILALA records the final res and msgInfo each time.
                if (!string.IsNullOrEmpty(projectCodeP) && projectCodeP.Equals(ProjectCode.KILALA.ToString()))
                {
                    SaveOrderJL(ticketInfo, res, msgInfo);
                }
            }
            return true;
        }

    }
}
