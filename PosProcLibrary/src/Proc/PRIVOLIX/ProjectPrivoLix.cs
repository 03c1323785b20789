/*
 * Rewrites the goods list carried in a request's Attach text: each goods_id is read as a barcode
 * and replaced by the goods code that CommonUtils.GetGoodInfo finds for it. GetPrivoLixByHDYGGOODS
 * runs this only when the IS_HDYGTXDGOODS app setting is exactly "Y". It passes PosId,
 * Req_Base.LogPath and Attach to GetPrivoLixGoodList and writes the result back only if it is
 * non-empty. GetPrivoLixGoodList deserializes the list, converts it item by item and reserializes
 * it, logging each stage. On any failure it returns an empty string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

using System.Data.SqlClient;



using System.Configuration;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using PosProcLibrary.Utils;
using PosProcLibrary.Data;
using System.Xml.Serialization;
using System.Xml.Schema;
using Newtonsoft.Json;
using System.Web.Script.Serialization;
using System.Linq.Expressions;
namespace PosProcLibrary.Proc.PRIVOLIX
{
    public class ProjectPrivoLix
    {

        /// <summary>
        /// 商品编码的特殊转换--在交易调用开始时转换
        /// </summary>
        /// <param name="request"></param>
        public static void GetPrivoLixByHDYGGOODS(ref PosO2ORequest request)
        {
            /// 是否 开启交易转换
            bool talmeria_transformation = false;
            // When the key is missing, AppSettings returns null and Equals throws. The catch turns
            // that, like any other read failure, into conversion off.
            try
            {
                talmeria_transformation = System.Configuration.ConfigurationManager.AppSettings["IS_HDYGTXDGOODS"].Equals("Y");
            }

            catch (System.Exception)
            {
                talmeria_transformation = false;
            }

            string orgid = "";

            /// 是否 开启交易转换的转换 
            string info_090 = "";//变更后获取商品信息的字符串
            if (talmeria_transformation)
            {/// 交易转换
                // orgid receives the conversion's error text through the msg parameter.
                info_090 = GetPrivoLixGoodList(request.Req_Work.PosId, request.Req_Base.LogPath, request.Req_Work.Attach, ref orgid);
                ///变更的交易信息可用时
                if (!string.IsNullOrEmpty(info_090))
                {///更新到请求消息中
                    request.Req_Work.Attach = info_090;
                }
            }
        }

        /// <summary>
        /// 商品编码的特殊转换--在交易调用开始时转换
        /// </summary>
        /// <param name="posId">机器号码</param>
        /// <param name="logPath">日志路径</param>
        /// <param name="sour">输入的商品数据</param>
        /// <param name="msg">出错说明</param>
        /// <returns>转换后的数据</returns>
        public static String GetPrivoLixGoodList(string posId, string logPath, String sour, ref String msg)
        {

            // Every failure path returns this empty string, which the caller takes as "keep the
            // original Attach".
            String ret = "";
            msg = "";
            if (string.IsNullOrEmpty(sour))
            {///空值直接返回
                return ret;
            }
            String LANG = "[转换商品_GetPrivoLixGoodList]";
            /// 写日志
            CommonUtils.WriteVELLAVANLog(1, posId, logPath, LANG + "<1.1.>[2020.07.07] 输入数据:" + sour);


            int i = 0;

            List<ReqGoodsData> ListInfo_Source_090 = new List<ReqGoodsData>();

            String spcod = "";

            String spbarcod = "";

       

            try
            {///反序列
                ListInfo_Source_090 = PbUtil.Deserialize<List<ReqGoodsData>>(sour);
            
            }
            catch (System.Exception ex)
            {
                ret = "";
                msg = "转换失败:" + ex.Message;

          
                CommonUtils.WriteVELLAVANLog(1, posId, logPath, LANG + "<4.1.1> 错误:" + msg);
                return ret;
            }

            // A null result and an empty list are rejected separately, each with its own log stage
            // and message.
            if (ListInfo_Source_090 == null)
            {
                ret = "";
                msg = "转换失败:转换的数据为空";

          
                CommonUtils.WriteVELLAVANLog(1, posId, logPath, LANG + "<4.1.2> 错误:" + msg);

                return ret;
            }

            if (ListInfo_Source_090.Count <= 0)
            {
                ret = "";
                msg = "转换失败:没有商品数据";

                /////写入日志
                CommonUtils.WriteVELLAVANLog(1, posId, logPath, LANG + "<4.1.5> 错误:" + msg);
                return ret;
            }


            /// 转换数据 
            CommonUtils.WriteVELLAVANLog(1, posId, logPath, LANG + "<2.1.1> 开始转换数据:");
            CommonUtils.WriteVELLAVANLog(1, posId, logPath, LANG + "<2.2.1> 录入商品计数:" + ListInfo_Source_090.Count);



            spcod = "";
            spbarcod = "";


            CommonUtils.WriteVELLAVANLog(1, posId, logPath, LANG + "<2.2.1> 处理商品的码:");
            /// 用条码查到的货号spcode写入goods_id
            for (i = 0; i < ListInfo_Source_090.Count; i++)
            {

                spcod = "";
                spbarcod = ListInfo_Source_090[i].goods_id;



                spcod = ListInfo_Source_090[i].goods_id;
             
                CommonUtils.WriteVELLAVANLog(1, posId, logPath, LANG + "<2.2.2>  查询表, 用请求中的barcode 取到的SPCODE:" + spcod + " 原来的BARCODE:" + spbarcod);
                //// 2020.08.13 转换
                PosProcLibrary.Utils.CommonUtils.GetGoodInfo(posId, logPath, spbarcod, out spcod, out msg);
                // GetGoodInfo assigns spcod through out. When spcod comes back empty, the item
                // keeps its barcode as goods_id. For example, with items B1 and B2 where only B1
                // maps to C1, the output lists C1 and B2. Each pass also overwrites msg, so after
                // the loop it holds the last lookup's message.
                if (!String.IsNullOrEmpty(spcod))
                {

                    CommonUtils.WriteVELLAVANLog(1, posId, logPath, LANG + "<2.2.2>  取到的SPCODE:" + spcod + " 原来的BARCODE:" + spbarcod);
                    ListInfo_Source_090[i].goods_id = spcod;

                }
                else
                {
                    spcod = ListInfo_Source_090[i].goods_id;
                }
 

            }


            try
            {///序列化
                // This step is reached even when no item matched. The reserialized text then
                // replaces the input, and if it is non-empty it still overwrites Attach.
                ret = PbUtil.Serialize(ListInfo_Source_090);
                CommonUtils.WriteVELLAVANLog(1, posId, logPath, LANG + "<3.3.1> 处理后:" + ret);
            }
            catch (System.Exception ex)
            {
                ret = "";
                msg = "转换结果数据失败:" + ex.Message;


                CommonUtils.WriteVELLAVANLog(1, posId, logPath, LANG + "<4.2.3> 错误:" + msg);

                return ret;
            }
            CommonUtils.WriteVELLAVANLog(1, posId, logPath, LANG + "<3.3.2>  准备返回:");
            ///返回转换后的数据
            return ret;

        }
    }
}
