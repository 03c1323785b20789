/*
 * Defines the messages exchanged with the HNKAB interface: a set of type and name code strings,
 * plus nested classes for a quota query, a flight change, a sale upload, a refund and a
 * cancellation. A request is layered as Request_X.Message, which is a Req_X holding a MessageHead
 * and a MessageBody, whose one field holds the operation's payload record. The response types for
 * the quota query, the flight change and the cancellation are layered as Message, then
 * MessageBody, then a REPLY block. Each wrapper constructor creates the object below it, so a new
 * request is a complete tree with a stamped head, and only the leaf fields are left for the
 * caller. Req_ classes get the head from BaseRequest_HNKAB; Res_ classes have no head.
 */
using System;
using System.Collections.Generic;

namespace CommonService.PubData
{
    /// <summary>
    /// Only a container: the static code strings and the nested message classes are reached through
    /// the class name, and it holds no instance state.
    /// </summary>
    public class CYInterfaceData_HNKAB
    {
        #region 通用参数

        //BC 53 00
        public static string HNKAB_ChannelType = "SP";


        //BC 53 01
        public static string HNKAB_TypeSale = "0101";
        /// <summary>
        /// These are mutable static fields, not constants, so an assignment anywhere changes the
        /// value for every later reader in the process.
        /// </summary>
        public static string HNKAB_TypeRefund = "0102";
        public static string HNKAB_TypeFlight = "0103";
        public static string HNKAB_TypeIllegal = "0104";
        public static string HNKAB_TypeCallBack = "0105";
        public static string HNKAB_TypeQuery = "0106";


        /// <summary>
        /// Several of these names equal payload field names declared below: SHSALES, SHRETREAT,
        /// SHCHGFLIGHT, QRYQUOTAUSED and RESCINDED. Keep the strings and the field names in step
        /// when renaming either.
        /// </summary>
        public static string HNKAB_NameSale = "SHSALES";
        public static string HNKAB_NameRefund = "SHRETREAT";
        public static string HNKAB_NameFlight = "SHCHGFLIGHT";
        public static string HNKAB_NameIllegal = "SHILLEGAL";
        public static string HNKAB_NameCallBack = "RESCINDED";
        public static string HNKAB_NameQuery = "QRYQUOTAUSED";
        public static string HNKAB_NameQueryJMHJ = "JUMINHUJI";

        #endregion

        #region
        /// <summary>
        /// Base of every Req_ class. Its constructor runs before the derived constructor, so the
        /// head exists and is stamped before the body is created.
        /// </summary>
        public class BaseRequest_HNKAB
        {
            public ReqHead MessageHead;
            public BaseRequest_HNKAB()
            {
                // Created here, so no derived request needs to build its own head.
                this.MessageHead = new ReqHead();
            }

        }

        /// <summary>
        /// The constructor fills only SendTime, Version, SenderId and RecieverId. MessageId and
        /// MessageType stay null until the caller sets them.
        /// </summary>
        public class ReqHead
        {
            /// <summary>
            /// 报文id 可使用本地交易流水
            /// </summary>
            public string MessageId;
            /// <summary>
            /// 报文类型 110101销售
            /// </summary>
            public string MessageType;
            /// <summary>
            /// 发送者id
            /// </summary>
            public string SenderId;
            /// <summary>
            /// 接收者id
            /// </summary>
            public string RecieverId;
            /// <summary>
            /// 发送时间
            /// </summary>
            public string SendTime;
            /// <summary>
            /// 版本
            /// </summary>
            public string Version;

            public ReqHead()
            {
                // Uses the local clock and the 24-hour HH pattern, so times come out zero-padded,
                // as in 09:05:03. The value records when this head was built, not when the message
                // goes out.
                this.SendTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                this.Version = "1.0";
                // Sender and receiver are fixed to SHOP and PORT for every request; overwrite them
                // after construction if a message needs other values.
                this.SenderId = "SHOP";
                this.RecieverId = "PORT";
            }
        }

        /// <summary>
        /// Shared result block for the response bodies. D_DEALTIME is a DateTime, unlike the string
        /// times used elsewhere, so it reads as DateTime.MinValue when no time was assigned.
        /// </summary>
        public class REPLY
        {
            /// <summary>
            /// calllog/返回的表名
            /// </summary>
            public string VC_INPUTID;
            /// <summary>
            /// 操作时间 yyyy-MM-dd HH:mm:ss
            /// </summary>
            public DateTime D_DEALTIME;
            /// <summary>
            /// 系统返回码 0000表示成功其他表示失败 但是 匹配不一致的 还是会返回0000 还是会返回单号 原因是海关是最后匹配，，，
            /// </summary>
            public string VC_MSGREC;
            /// <summary>
            /// 备注以及错误原因 在消息返回码非0000时返回
            /// </summary>
            public string VC_MSGERR;

            /// <summary>
            /// 海关人员与我们绑定关系 登录用户无绑定时，返回空
            /// </summary>
            public string VC_SALESVOTES;
        }

        #endregion

        #region 查询免税额度

        /// <summary>
        /// Outer wrapper for the quota query. Because the chain down to QRYQUOTAUSED is built on
        /// construction, a caller can set Message.MessageBody.QRYQUOTAUSED.VC_VISITORSID directly
        /// without null checks.
        /// </summary>
        public class Request_QryQuotaused
        {
            public Req_QryQuotaused Message;

            public Request_QryQuotaused()
            {
                this.Message = new Req_QryQuotaused();
            }
        }
        /// <summary>
        /// Inherits MessageHead, so the query carries the stamped head beside its body.
        /// </summary>
        public class Req_QryQuotaused : BaseRequest_HNKAB
        {
            public ReqBody_QryQuotaused MessageBody;

            public Req_QryQuotaused()
            {
                this.MessageBody = new ReqBody_QryQuotaused();
            }
        }

        public class ReqBody_QryQuotaused
        {
            /// <summary>
            /// The field name QRYQUOTAUSED is the same string as HNKAB_NameQuery.
            /// </summary>
            public Visitors QRYQUOTAUSED;

            public ReqBody_QryQuotaused()
            {
                this.QRYQUOTAUSED = new Visitors();
            }
        }

        /// <summary>
        /// All three fields start as null. The defaults 01 and HKLLE named in their notes are not
        /// applied anywhere in this class, so the caller must set them.
        /// </summary>
        public class Visitors
        {
            /// <summary>
            /// 客户类型 默认传01
            /// 01=普通客户（单次限额5000）
            /// 03=边民或边贸客户
            /// </summary>
            public string VC_VISITORSTYPE;
            /// <summary>
            /// 客户身份证 取本地号码 以最新号码为准
            /// </summary>
            public string VC_VISITORSID;
            /// <summary>
            /// 地点 默认传HKLLE
            /// </summary>
            public string VC_LOCAL;
        }


        /// <summary>
        /// Mirrors the request nesting, but Res_QryQuotaused does not derive from
        /// BaseRequest_HNKAB, so the response has no MessageHead.
        /// </summary>
        public class Response_QryQuotaused
        {
            public Res_QryQuotaused Message;

            public Response_QryQuotaused()
            {
                this.Message = new Res_QryQuotaused();
            }
        }


        public class Res_QryQuotaused
        {
            public ResBody_QryQuotaused MessageBody;

            public Res_QryQuotaused()
            {
                this.MessageBody = new ResBody_QryQuotaused();
            }
        }

        /// <summary>
        /// REPLY, HEAD and an empty DETAIL list are created up front, so a fresh object shows zero
        /// counts and an empty list rather than nulls.
        /// </summary>
        public class ResBody_QryQuotaused
        {
            public REPLY REPLY;
            public HEAD HEAD;
            public List<DETAIL_QryQuotaused> DETAIL;
            /// <summary>
            /// Appends one per-category usage row to the list made in the constructor. It throws
            /// NullReferenceException if DETAIL has since been set to null.
            /// </summary>
            public void Add(DETAIL_QryQuotaused obj)
            {
                this.DETAIL.Add(obj);
            }
            public ResBody_QryQuotaused()
            {
                this.REPLY = new REPLY();
                this.HEAD = new HEAD();
                this.DETAIL = new List<DETAIL_QryQuotaused>();
            }
        }

        /// <summary>
        /// The integer fields default to 0 and N_LIMIT to 0.0 until filled, so a zero read from a
        /// fresh object is only the default value.
        /// </summary>
        public class HEAD
        {
            /// <summary>
            /// 是否有走私记录 Y 是- N 否
            /// </summary>    
            public string VC_ILLEGAL;
            /// <summary>
            /// 本地HKLLE
            /// </summary>    
            public string VC_LOCAL;
            /// <summary>
            /// 本年限次
            /// </summary>    
            public int I_TIMES;
            /// <summary>
            ///  本次免税行邮税单证次(单次消费多个税单计算一次)
            /// </summary>    
            public int I_TAXCOUNT;
            /// <summary>
            /// 本年免税行邮税单证次
            /// </summary>    
            public int I_TAXCOUNT_YEAR;
            /// <summary>
            /// 本次额度
            /// </summary>    
            public double N_LIMIT;

        }
        /// <summary>
        /// One row per tax category. N_AMOUNT is a whole count, while N_WEIGHT is a double that
        /// keeps fractions, for example 1.5.
        /// </summary>
        public class DETAIL_QryQuotaused
        {
            /// <summary>
            /// 税号
            /// </summary>
            public string VC_CATEGORY;
            /// <summary>
            /// 已使用该税号的数量
            /// </summary>
            public int N_AMOUNT;
            /// <summary>
            /// 已使用该税号的重量
            /// </summary>
            public double N_WEIGHT;
        }
        #endregion

        #region 航班（数据）对比接口  新加主流程一起使用 （新规）

        /// <summary>
        /// Flight change request. It uses the same three-level nesting as the quota query and ends
        /// in the SHCHGFLIGHT payload, whose name equals HNKAB_NameFlight.
        /// </summary>
        public class Request_Flight
        {
            public Req_Flight Message;

            public Request_Flight()
            {
                this.Message = new Req_Flight();
            }
        }

        public class Req_Flight : BaseRequest_HNKAB
        {
            public ReqBody_Flight MessageBody;

            public Req_Flight()
            {
                this.MessageBody = new ReqBody_Flight();
            }
        }

        public class ReqBody_Flight
        {
            public Visitors_Flight SHCHGFLIGHT;

            public ReqBody_Flight()
            {
                this.SHCHGFLIGHT = new Visitors_Flight();
            }
        }

        /// <summary>
        /// 退销售后 传的航班号重置数据
        /// </summary>
        public class Visitors_Flight
        {
            /// <summary>
            /// 原交易单号 必填
            /// </summary>
            public string VC_INPUTID;
            /// <summary>
            /// 旅客姓名 必填
            /// </summary>
            public string VC_VISITORSNAME;
            /// <summary>
            /// 旅客身份证件类型 必填
            /// 01=公民身份证
            /// 02=临时身份证
            /// 06=港澳通行证（回乡证）
            /// 07=台湾通行证（台胞证） 
            /// </summary>
            public string VC_VISITORSTYPE;

            /// <summary>
            /// 旅客号码（身份证号码） 必填
            /// </summary>
            public string VC_VISITORSID;
            /// <summary>
            /// 原航班 必填
            /// </summary>
            public string VC_OLDFLIGHTS;
            /// <summary>
            ///  原航班离开海南时间   yyyy-MM-dd格式
            /// </summary>
            public string D_OLDLEAVE;
            /// <summary>
            /// 门店标识 必填
            /// </summary>
            public string VC_SHOPID;
            /// <summary>
            /// 交易发生时间 必填 yyyy-MM-dd HH:mm:ss
            /// </summary>
            public string D_DEALTIME;
            /// <summary>
            /// 现航班号 必填
            /// </summary>
            public string VC_FLIGHTS;
            /// <summary>
            /// 现航班 离开海南时间 yyyy-MM-dd格式
            /// </summary>
            public string D_LEAVE;
        }

        /// <summary>
        /// The flight response body holds only a REPLY, with no head or detail rows.
        /// </summary>
        public class Response_Flight
        {
            public Res_Flight Message;

            public Response_Flight()
            {
                this.Message = new Res_Flight();
            }
        }

        public class Res_Flight
        {
            public ResBody_Flight MessageBody;

            public Res_Flight()
            {
                this.MessageBody = new ResBody_Flight();
            }
        }

        public class ResBody_Flight
        {
            public REPLY REPLY;
            public ResBody_Flight()
            {
                this.REPLY = new REPLY();
            }
        }
        #endregion

        #region 上送已购商品

        /// <summary>
        /// Sale upload wrapper. Construction builds Req_Sale, then ReqBody_Sale, then Sale_Info in
        /// one step.
        /// </summary>
        public class Request_Sale
        {
            public Req_Sale Message;

            public Request_Sale()
            {
                this.Message = new Req_Sale();
            }
        }

        public class Req_Sale : BaseRequest_HNKAB
        {
            public ReqBody_Sale MessageBody;

            public Req_Sale()
            {
                this.MessageBody = new ReqBody_Sale();
            }
        }

        public class ReqBody_Sale
        {
            public Sale_Info SHSALES;
            /// <summary>
            /// 简化报文，取消了该对象
            /// </summary>
            public List<ShSalesGoodsData> shsalesGoodsData;

            /// <summary>
            /// Both SHSALES and shsalesGoodsData are created here, so neither is null on a new
            /// request.
            /// </summary>
            public ReqBody_Sale()
            {
                this.SHSALES = new Sale_Info();
                this.shsalesGoodsData = new List<ShSalesGoodsData>();
            }
        }


        /// <summary>
        /// 简化报文 改成JSON之后，注释已不明确。已根据校验 和试错重新过一遍字段
        /// </summary>
        public class Sale_Info
        {
            /// <summary>
            /// 交易单号 可以传交易配码 生成规则自己定义（注意，交易单号必须是纯数字字符串，且各个门店全局唯一）
            /// </summary>
            public string VC_INPUTID;
            /// <summary>
            /// 交易海关人员 当前登录海关人员工号
            /// </summary>
            public string VC_SALESVOTES;
            /// <summary>
            /// 门店标识 海关分配给我们企业门店或柜台的唯一标识
            /// </summary>
            public string VC_SHOPID;
            /// <summary>
            /// 门店中文名称 非必填
            /// </summary>
            public string VC_SHOPCNNAME;
            /// <summary>
            /// 旅客姓名
            /// </summary>
            public string VC_VISITORSNAME;
            /// <summary>
            /// 旅客证件类型：
            /// 01=公民身份证
            /// 02=临时身份证
            /// 06=港澳通行证（回乡证）
            /// 07=台湾通行证（台胞证）
            /// </summary>
            public string VC_VISITORSTYPE;
            /// <summary>
            /// 旅客号码 必填
            /// </summary>
            public string VC_VISITORSID;
            /// <summary>
            /// 本地HKLLE 必填
            /// </summary>
            public string VC_LOCAL;
            /// <summary>
            /// 本次销售航班号 必填
            /// HU7240
            /// </summary>
            public string VC_FLIGHTS;
            /// <summary>
            /// 本次航班 离开海南时间 yyyy-MM-dd格式
            /// </summary>
            public string D_LEAVE;
            /// <summary>
            /// 交易发生时间 yyyy-MM-dd HH:mm:ss 必填
            /// </summary>
            public string D_SALETIME;
            /// <summary>
            /// 交易销售人员 当前登录门店人员的编码（旅客型号）
            /// </summary>
            public string VC_INPUTER;
            /// <summary>
            /// 订单商品总价格  
            /// 500.5
            /// </summary>
            public double N_TOTALPRICES;
            /// <summary>
            /// 交易增加税单次 必填
            /// </summary>
            public int I_TAXCOUNT;
        }

        /// <summary>
        /// 简化报文 改成JSON之后，注释已不明确。已根据校验 和试错重新过一遍字段
        /// </summary>
        public class ShSalesGoodsData
        {
            /// <summary>
            /// 商品分类编号 海关下发的商品分类编号
            /// </summary>
            public string VC_CATEGORYID;
            /// <summary>
            /// 本次免税购买该分类商品的数量
            /// 2
            /// </summary>
            public int I_FREECOUNT;
            /// <summary>
            /// 本次免税购买该分类商品的重量
            /// 1
            /// </summary>
            public double N_WEIGHT;
        }
        #endregion

        #region 退销售

        /// <summary>
        /// Refund request. Its payload carries the original order number, customs staff id and shop
        /// id, which identify the earlier sale.
        /// </summary>
        public class Request_Refund
        {
            public Req_Refund Message;

            public Request_Refund()
            {
                this.Message = new Req_Refund();
            }
        }

        public class Req_Refund : BaseRequest_HNKAB
        {
            public ReqBody_Refund MessageBody;

            public Req_Refund()
            {
                this.MessageBody = new ReqBody_Refund();
            }

        }

        /// <summary>
        /// Unlike the sale body, this body has no goods list; the SHRETREAT payload refers only to
        /// the original order.
        /// </summary>
        public class ReqBody_Refund
        {
            public Refund_Info SHRETREAT;
            public ReqBody_Refund()
            {
                this.SHRETREAT = new Refund_Info();
            }
        }

        /// <summary>
        /// 简化报文 改成JSON之后，注释已不明确。已根据校验 和试错重新过一遍字段
        /// </summary>
        public class Refund_Info
        {
            /// <summary>
            /// 原交易单号 VC_INPUTID
            /// 19 必填
            /// </summary>
            public string VC_INPUTID;
            /// <summary>
            /// 原交易海关人员 VC_SALESVOTES
            /// VIP006 必填
            /// </summary>
            public string VC_SALESVOTES;
            /// <summary>
            /// 门店标识 VC_SHOPID 必填
            /// </summary>
            public string VC_SHOPID;
        }

        #endregion

        #region 撤销提交退销售数据 （新规）

        /// <summary>
        /// Cancellation request. Its payload field RESCINDED equals HNKAB_NameCallBack.
        /// </summary>
        public class Request_Cancel
        {
            public Req_Cancel Message;

            public Request_Cancel()
            {
                this.Message = new Req_Cancel();
            }
        }

        public class Req_Cancel : BaseRequest_HNKAB
        {
            public ReqBody_Cancel MessageBody;

            public Req_Cancel()
            {
                this.MessageBody = new ReqBody_Cancel();
            }
        }

        public class ReqBody_Cancel
        {
            public Cancel_Info RESCINDED;
            /// <summary>
            /// 简化报文废弃
            /// </summary>
            public List<ShSalesGoodsData> shsalesGoodsData;
            public ReqBody_Cancel()
            {
                this.RESCINDED = new Cancel_Info();
                this.shsalesGoodsData = new List<ShSalesGoodsData>();
            }
        }

        /// <summary>
        /// Has the same three keys as Refund_Info plus D_SALETIME. All four are strings and nothing
        /// here checks their format.
        /// </summary>
        public class Cancel_Info
        {
            public string VC_INPUTID;
            public string VC_SALESVOTES;
            public string D_SALETIME;
            public string VC_SHOPID;
        }

        /// <summary>
        /// Cancellation response wrapper. Like the flight response, it ends in a body holding only
        /// REPLY.
        /// </summary>
        public class Response_Cancel
        {
            public Res_Cancel Message;

            public Response_Cancel()
            {
                this.Message = new Res_Cancel();
            }
        }

        public class Res_Cancel
        {
            public ResBody_Cancel MessageBody;

            public Res_Cancel()
            {
                this.MessageBody = new ResBody_Cancel();
            }
        }

        public class ResBody_Cancel
        {
            public REPLY REPLY;

            public ResBody_Cancel()
            {
                this.REPLY = new REPLY();
            }
        }


        #endregion
    }
}
