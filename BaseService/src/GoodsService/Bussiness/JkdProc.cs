/*
 * Validates and saves payment slips (缴款单) and looks them up, with JKD_DB doing the storage.
 * SaveJKDInfo checks the terminal, store and cashier fields and reads the terminal's VELLAVAN
 * record. That record decides how an order number is obtained when the caller gave none. After
 * saving, UNPLATFORM terminals also get the result's JLBH range filled. QueryJKDInfo checks the
 * terminal and store fields and returns whatever JKD_DB.QueryJKD gives; both methods report
 * problems through msgInfo and turn any exception into an E1002 message.
 */
using System;
using CommonService.PubData;
using BaseService.Jkd.DB;
using CommonService.Utils.Db;

namespace GoodsService.Bussiness
{
    public class JkdProc
    {
        public static bool SaveJKDInfo(P_JKD paramInfo, out R_JKD result, out MsgInfo msgInfo)
        {
            msgInfo = null;
            result = null;
            if (paramInfo == null)
            {
                msgInfo = ErrorMsg.E2001("缴款单保存", "数据缺失", "");
                return false;
            }
            if (string.IsNullOrEmpty(paramInfo.sktno))
            {
                msgInfo = ErrorMsg.E2001("缴款单保存", "收款台号[sktno]缺失", "");
                return false;
            }
            if (string.IsNullOrEmpty(paramInfo.storeCode))
            {
                msgInfo = ErrorMsg.E2001("缴款单保存", "分店编号[storeCode]缺失", "");
                return false;
            }
            if (paramInfo.personId <= 0)
            {
                msgInfo = ErrorMsg.E2001("缴款单保存", "收款员[personId]缺失", "");
                return false;
            }
            try
            {
                bool isHaveJlbh = false;
                    // The terminal record decides the numbering scheme below and whether the JLBH
                    // range is read after saving; when dt is null the non-UNPLATFORM path is
                    // taken, and the msgInfo set here is replaced by the later calls.
                    BaseService.Common.VELLAVANProc.GetVELLAVANInfo(paramInfo.sktno, paramInfo.storeCode, out CommonService.PubData.VELLAVAN dt, out msgInfo, 0);
                // A new number is fetched when orderNo is empty or not positive; a non-numeric
                // orderNo makes int.Parse throw, which ends in the E1002 branch.
                if (string.IsNullOrEmpty(paramInfo.orderNo) || int.Parse(paramInfo.orderNo) <= 0)
                {
                    //获取缴款订单编号
                    if (dt != null && dt.projectCode == ProjectCode.UNPLATFORM.ToString())
                    {
                        paramInfo.orderNo = JKD_DB.GetJKDjlbh_BHZT(paramInfo.storeCode, paramInfo.sktno, out msgInfo);
                        if (!string.IsNullOrEmpty(paramInfo.orderNo))
                        {
                            //给缴款流水编号补充长度到6位
                            if (paramInfo.orderNo.Length < 6)
                            {
                                paramInfo.orderNo = paramInfo.orderNo.PadLeft(6, '0');
                            }
                            // Example: storeCode "0101" and a fetched "42" become "000042" and
                            // then "0101000042"; a fetched value of six or more digits is only
                            // prefixed.
                            paramInfo.orderNo = paramInfo.storeCode + paramInfo.orderNo;
                        }
                    }
                    else
                    {
                        // Other terminals take the number from the "0" store sequence, with no
                        // padding and no store prefix.
                        paramInfo.orderNo = JKD_DB.GetJKDjlbh_BHZT("0", paramInfo.sktno, out msgInfo);
                    }
                    if (string.IsNullOrEmpty(paramInfo.orderNo))
                    {
                        msgInfo = ErrorMsg.E2001("缴款单保存", "单号获取失败！", "");
                        return false;
                    }
                }
                else
                {
                    // isHaveJlbh tells SaveJKD that the caller supplied its own positive order
                    // number.
                    isHaveJlbh = true;
                }

                //保存缴款单
                if (!JKD_DB.SaveJKD(paramInfo, out msgInfo, isHaveJlbh))
                {
                    return false;
                }

                result = new R_JKD() { orderNo = paramInfo.orderNo };
                if (dt != null && dt.projectCode == ProjectCode.UNPLATFORM.ToString())
                {
                    // The range is read only for UNPLATFORM terminals, and the method returns true
                    // whatever msgInfo this call leaves.
                    JKD_DB_LANVEZO.QueryMaxJLBHAndMinJLBH(paramInfo.storeCode, paramInfo.sktno, paramInfo.jzrq, out result.maxJLBH, out result.minJLBH, out msgInfo);
                }
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("SaveOtherInfo", "", ex, "");
                return false;
            }
            finally
            {
            }

            return true;
        }


        /// <summary>
        /// Returns null with msgInfo set when the terminal or store is missing; otherwise it
        /// returns the QueryJKD result, and a non-null msgInfo from that call is passed back
        /// unchanged.
        /// </summary>
        public static R_JKD_QUERY QueryJKDInfo(P_JKD_QUERY paramInfo, out MsgInfo msgInfo)
        {
            msgInfo = null;
            R_JKD_QUERY result = null;
            if (paramInfo == null)
            {
                msgInfo = ErrorMsg.E2001("缴款单查询", "数据缺失", "");
                return result;
            }
            if (string.IsNullOrEmpty(paramInfo.sktno))
            {
                msgInfo = ErrorMsg.E2001("缴款单查询", "收款台号[sktno]缺失", "");
                return result;
            }
            if (string.IsNullOrEmpty(paramInfo.storeCode))
            {
                msgInfo = ErrorMsg.E2001("缴款单查询", "分店编号[storeCode]缺失", "");
                return result;
            }
            try
            {
                result = JKD_DB.QueryJKD(paramInfo, out msgInfo);
                if (msgInfo != null)
                {
                    return result;
                }
            }
            catch (Exception ex)
            {
                msgInfo = ErrorMsg.E1002("缴款单查询", "", ex, "");
                return result;
            }
            finally
            {
            }
            return result;
        }
    }
}
