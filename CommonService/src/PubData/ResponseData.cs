/*
 * Defines the result and error message shape returned across the service, the static helpers that
 * build it, and a list of display tips. MsgInfo holds a code, a message and a tips string, and
 * each ErrorMsg method returns a new MsgInfo with a fixed code and text built from its arguments.
 * TipsMsg.GetTips reads ID and INFO rows from the TIPS table, checking the cache first. GetTipInfo
 * looks an id up in the static TipsList instead. Because GetTips never assigns that list, lookups
 * find nothing until tipsList is set through the TipsList setter or directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CommonService.Utils.Db;
using System.Data;

namespace CommonService.PubData
{
    /// <summary>
    /// Code "0" means success: both the parameterless constructor and ErrorMsg.E0 produce it, and
    /// every other ErrorMsg helper uses a different code.
    /// </summary>
    public class MsgInfo
    {
        public string code;
        public string msg;

        public string tips;

        public MsgInfo()
        {
            code = "0";
            msg = "操作成功";
            tips = "";
        }

        public MsgInfo(string _code, string _msg,string _tips="")
        {
            code = _code;
            msg = _msg;
            tips = _tips;
        }

        /// <summary>
        /// Puts E before the code, so code "1003" with msg "x" becomes "E1003:x"; tips is left out
        /// of the text.
        /// </summary>
        public override string ToString()
        {
            return string.Format("E{0}:{1}", code, msg);
        }
    }

     /// <summary>
     /// Codes are strings, some plain digits such as "1001" and some starting with E such as
     /// "E3002", so callers comparing codes must match the exact string.
     /// </summary>
     public class ErrorMsg
    {

        /// <summary>
        /// Returns success code "0" with a caller-supplied message, the same code as a default
        /// MsgInfo.
        /// </summary>
        public static MsgInfo E0(string pram, string tips = "")
        {
            return new MsgInfo("0", pram, tips);
        }

        // 程序没有实现该操作
        public static MsgInfo E1000()
        {
            return new MsgInfo("1000", "操作没有实现", "");
        }

        /// <summary>
        /// 参数缺失
        /// </summary>
        /// <param name="pram"></param>
        /// <returns></returns>
        public static MsgInfo E1001(string pram, string tips = "")
        {
            // msg and tips get the same formatted text, so pram "storeCode" gives "参数缺失:storeCode"
            // in both.
            return new MsgInfo("1001", string.Format("参数缺失:{0}", pram), string.Format("参数缺失:{0}", pram));
        }

        /// <summary>
        /// 程序处理错误
        /// </summary>
        /// <param name="pram"></param>
        /// <returns></returns>
        public static MsgInfo E1002(string str, string data, System.Exception ex, string tips = "")
        {
            // Reads ex.Message, so ex must not be null. The full detail goes into msg while tips
            // gets a fixed short text.
            return new MsgInfo("1002", string.Format("{0}操作出现程序错误,数据:{1},异常：{2}", str, data, ex.Message), "处理错误");
        }

        /// <summary>
        /// 参数格式非法
        /// </summary>
        /// <returns></returns>
        public static MsgInfo E1003(string msg)
        {
            // The caller's text goes into tips unchanged and into msg with a prefix.
            return new MsgInfo("1003", string.Format("参数非法:{0}", msg), msg);
        }

        /// <summary>
        /// 参数格式非法
        /// </summary>
        /// <returns></returns>
        public static MsgInfo E1003(string pram, string msg)
        {
            // Both fields get the text naming the parameter, so pram "amount" with msg "negative"
            // gives "参数(amount)非法:negative".
            return new MsgInfo("1003", string.Format("参数({0})非法:{1}", pram, msg), 
                string.Format("参数({0})非法:{1}", pram, msg));
        }

        /// <summary>
        /// 没有报文或报文非法
        /// </summary>
        /// <returns></returns>
        public static MsgInfo E1004()
        {
            return new MsgInfo("1004", "没有报文或报文非法", "");
        }

        public static MsgInfo E1005()
        {
            return new MsgInfo("1005", "签名验证失败", "");
        }

        public static MsgInfo E1006(string qxname = "")
        {
            // A null or empty qxname gives the generic message; otherwise the message names the
            // missing permission.
            return new MsgInfo("1006", 
                (string.IsNullOrEmpty(qxname)?"未授权请求":"缺少相关的"+qxname+"权限"), "");
        }


        /// <summary>
        /// 操作错误
        /// </summary>
        /// <returns></returns>
        public static MsgInfo E2001(string msg)
        {
            // Passes msg as both message and tips, which reaches the last branch of the
            // four-argument overload.
            return E2001(null, null, msg, msg);
        }
        public static MsgInfo E2001(string apiname, string msg, string tips = "")
        {
            // Leaves step null, so with a non-empty apiname the step slot in the text prints
            // empty.
            return E2001(apiname, null, msg, tips);
        }
        public static MsgInfo E2001(string apiname, string step, string msg, string tips = "")
        {
            // apiname takes precedence, step is used only when apiname is null or empty, and with
            // both empty msg is returned bare. For example, apiname "Pay", step null and msg
            // "fail" give "接口:Pay,操作:,错误：fail". Every branch sets tips to msg.
            if (!string.IsNullOrEmpty(apiname))
            {
                return new MsgInfo("2001", string.Format("接口:{0},操作:{1},错误：{2}", apiname, step, msg), msg);
            }
            else if (!string.IsNullOrEmpty(step))
            {
                return new MsgInfo("2001", string.Format("操作:{0},错误：{1}", step, msg), msg);
            }
            else
            {
                return new MsgInfo("2001", msg, msg);
            }
        }

        /// <summary>
        /// 异常出错
        /// </summary>
        /// <returns></returns>
        public static MsgInfo E2002(string msg)
        {
            // Calls the three-argument overload with apiname and tips null, which calls the
            // four-argument one with step also null. That ends in the branch that returns msg as
            // both message and tips.
            return E2002(null,msg,null);
        }
        public static MsgInfo E2002(string msg,string tips)
        {
            return E2002(null, msg, null, tips);
        }
        public static MsgInfo E2002(string apiname, string msg, string tips)
        {
            return E2002(apiname, null,msg, tips);
        }
        /// <summary>
        /// Picks a branch the same way as the four-argument E2001, with code "2002" and a different
        /// label, and sets tips to msg in every branch.
        /// </summary>
        public static MsgInfo E2002(string apiname,string step ,string msg, string tips)
        {
            if (!string.IsNullOrEmpty(apiname))
            {
                return new MsgInfo("2002", string.Format("接口:{0},操作:{1},异常：{2}", apiname,step,msg),msg);
            }
            else if (!string.IsNullOrEmpty(step))
            {
                return new MsgInfo("2002", string.Format("操作:{0},异常：{1}", step, msg), msg);
            }
            else
            {
                return new MsgInfo("2002", msg, msg);
            }
            
        }

        /// <summary>
        /// 会员登录信息无效
        /// </summary>
        /// <returns></returns>
        public static MsgInfo E3001()
        {
            return new MsgInfo("E3001", "会员登录信息无效", "");
        }

        /// <summary>
        /// 请求接口失败
        /// </summary>
        /// <param name="apiname"></param>
        /// <param name="step"></param>
        /// <param name="tips"></param>
        /// <returns></returns>
        public static MsgInfo E3000(string apiname, string step,string tips="")
        {
            // E3000 through E3006 follow one pattern: a null or empty tips falls back to step, and
            // msg names apiname and step before a fixed failure text. For example, step "查询" with
            // tips "" gives tips "查询".
            if(string.IsNullOrEmpty(tips))
            {
                tips = step;
            }
            return new MsgInfo("E3001", string.Format("接口:{0},操作:{1},请求接口失败", apiname, step), tips);
        }

        /// <summary>
        /// 获取会员信息失败
        /// </summary>
        /// <param name="apiname"></param>
        /// <param name="step"></param>
        /// <param name="tips"></param>
        /// <returns></returns>
        public static MsgInfo E3001(string apiname, string step, string tips = "")
        {
            if (string.IsNullOrEmpty(tips))
            {
                tips = step;
            }
            return new MsgInfo("E3001", string.Format("接口:{0},操作:{1},获取会员信息失败", apiname, step), tips);
        }

        /// <summary>
        /// 获取卡券信息失败
        /// </summary>
        /// <param name="apiname"></param>
        /// <param name="step"></param>
        /// <param name="tips"></param>
        /// <returns></returns>
        public static MsgInfo E3002(string apiname, string step, string tips = "")
        {
            if (string.IsNullOrEmpty(tips))
            {
                tips = step;
            }
            return new MsgInfo("E3002", string.Format("接口:{0},操作:{1},获取卡券信息失败", apiname, step), tips);
        }
        /// <summary>
        /// 获取储值卡信息失败
        /// </summary>
        /// <param name="apiname"></param>
        /// <param name="step"></param>
        /// <param name="tips"></param>
        /// <returns></returns>
        public static MsgInfo E3003(string apiname, string step, string tips = "")
        {
            if (string.IsNullOrEmpty(tips))
            {
                tips = step;
            }
            return new MsgInfo("E3003", string.Format("接口:{0},操作:{1},获取储值卡信息失败", apiname, step), tips);
        }

        public static MsgInfo E3004(string apiname, string step, string tips = "")
        {
            if (string.IsNullOrEmpty(tips))
            {
                tips = step;
            }
            return new MsgInfo("E3004", string.Format("接口:{0},操作:{1},获取编码券信息失败", apiname, step), tips);
        }

        public static MsgInfo E3005(string apiname, string step, string tips = "")
        {
            if (string.IsNullOrEmpty(tips))
            {
                tips = step;
            }
            return new MsgInfo("E3005", string.Format("接口:{0},操作:{1},获取待返券信息失败", apiname, step), tips);
        }

        public static MsgInfo E3006(string apiname, string step, string tips = "")
        {
            if (string.IsNullOrEmpty(tips))
            {
                tips = step;
            }
            return new MsgInfo("E3003", string.Format("接口:{0},操作:{1},上传商品失败", apiname, step), tips);
        }

        /// <summary>
        /// E777 and E999 put their text into msg and leave tips empty, while E888 fills msg and
        /// tips from separate arguments.
        /// </summary>
        public static MsgInfo E777(string tips)
        {
            return new MsgInfo("E777", tips, "");
        }

        public static MsgInfo E999(string tips)
        {
            return new MsgInfo("999", tips, "");
        }
        public static MsgInfo E888(string msg,string tips)
        {
            return new MsgInfo("888", msg, tips);
        }
    }

    /// <summary>
    /// 用户接入系统授权
    /// </summary>
    [Serializable()]
    public class ApiSystemInfo
    {
        /// <summary>
        /// 系统标识号
        /// </summary>
        public string sysId;

        /// <summary>
        /// 系统的密钥
        /// </summary>
        public string secretKey;

        public string shdm;

        public string wxid;

        public string ddly;
        public string dhfs;
    }

     /// <summary>
     /// tipsList is a public static field, so the TipsList property and direct field access share
     /// one list for the whole process. The instance constructor does nothing.
     /// </summary>
     public class TipsMsg
    {
        public static List<tip> tipsList;

        public TipsMsg()
        {

        }
        /// <summary>
        /// The getter returns the list stored by the setter, or a new empty list if none is stored.
        /// </summary>
        public static List<tip> TipsList
        {
            // When nothing is stored, the getter returns a new empty list without saving it. It
            // never returns null, but items added to that temporary list are lost.
            get {
                List<tip> list = tipsList ?? new List<tip>();
                
                return list;
            }
            set {
                tipsList = value;
            }
        }


        /// <summary>
        ///取Tips列表
        /// </summary>
        /// <returns></returns>
        public static bool GetTips(out List<tip> list)
        {
            // Checks the cache under key "TIPS" first; a non-null cached list returns at once
            // without a database query.
            list = null;

            list = Cache.CacheProc.GetCache<List<tip>>("TIPS", "");

            if (list != null) return true;

            
            System.Text.StringBuilder sbSql = new System.Text.StringBuilder();
            try
            {
                object mydbparam = new object();
                sbSql.Length = 0;

                sbSql.Append("select ID,INFO from TIPS");

                // The SQL has no placeholders, so an empty DbParamList goes with it.
                mydbparam = new DbParamList();

                DataTable dt = DbHelper.SelectAll(sbSql.ToString(), mydbparam);
                if (dt != null)
                {
                    // list stays null when the query returns null or no rows, and is created only
                    // when at least one row exists.
                    if (dt.Rows.Count > 0)
                    {
                        list = new List<tip>();
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            var item = new tip
                            {
                                id = DbUtils.GetString(dt.Rows[i]["ID"]),
                                info = DbUtils.GetString(dt.Rows[i]["INFO"])
                            };

                            list.Add(item);
                        }
                    }
                }

                // The cache call runs only when rows were read from the table.
                if(list!=null)
                {
                    Cache.CacheProc.AddCache("TIPS");

                }
            }
            catch (Exception e)
            {

                // The exception is logged and not rethrown, so execution falls through to the
                // final return.
                LogHelper.Error(" 取tips异常！", e);
            }

            // Both returns yield true, so callers learn the outcome from list; null means neither
            // the cache nor the table supplied tips.
            return true;
        }

        /// <summary>
        /// Reads TipsList rather than the cache or the table. The first tip whose id equals the
        /// argument wins, so id "12" with info "x" gives "E12 x".
        /// </summary>
        public static string GetTipInfo(string id)
        {
            string str = "";

            if(TipsList!=null)
            {
                // Searches the stored tips; with no match the method returns an empty string.
                foreach (tip item in TipsList)
                { 
                    if(item.id == id)
                    {
                        return "E"+id+" "+item.info;
                    }
                }
            }

            return str;

        }

    }

    /// <summary>
    /// A plain pair of strings that GetTips fills from the ID and INFO columns.
    /// </summary>
    public class tip
    {
        public string id;
        public string info;
    }
}
