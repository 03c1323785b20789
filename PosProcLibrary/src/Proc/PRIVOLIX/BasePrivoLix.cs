/*
 * Prepares a PosO2ORequest for the PRIVOLIX platform by filling, normalizing and validating its
 * ReqPrivolixBase and Req_Work fields in place. GetPrivoLixBaseInfo is the main path: when the
 * caller sent no platform Ip, it copies settings from the static PrivoLixConfig. It then runs
 * GetPrivoLixShopidAndErpCode, which calls GetPrivoLixBaseInfoByProject, followed by
 * GetPrivoLixBaseInfoAfter and a project hook, and logs the result. CheckPrivoLixBaseInfo
 * validates the platform block and reports failures through its out response, and
 * GetPrivoLixLothPath chooses the log path. Every method changes the request passed by ref, and
 * all of them read the same process-wide PrivoLixConfig values.
 */
using PosProcLibrary.Data;
using PosProcLibrary.Utils;
using System;

namespace PosProcLibrary.Proc.PRIVOLIX
{
    /// <summary>
    /// Only static methods, so the class keeps no state of its own; whatever it reads or writes
    /// lives on the request or in PrivoLixConfig.
    /// </summary>
    public class BasePrivoLix
    {
        /// <summary>
        /// 流水单号设置 14--15位
        /// </summary>
        public static bool ProcReqRecord(ref PosO2ORequest request)
        {
            int startIndex = 0;
            bool ret = false;
            // A null request or Req_Work leaves the receipt number untouched.
            if (request == null)
            {
                return false;
            }
            if (request.Req_Work == null)
            {
                return false;
            }
            // Keeps the last 15 characters of a longer receipt number. For example, a 20-character
            // number gives startIndex 5 and keeps characters 5 through 19. A number of 15
            // characters or fewer is left as it is.
            if (request.Req_Work.ReceiptNo.Length > 15)
            {
                startIndex = request.Req_Work.ReceiptNo.Length - 15;
                request.Req_Work.ReceiptNo = request.Req_Work.ReceiptNo.Substring(startIndex, 15);
            }
            return ret;
        }

        /// <summary>
        /// Returns 0 when the request passes and -1 when any check fails. Each failing check
        /// overwrites the message, so the response reports the last failure found. Nothing is
        /// checked when the request has no ReqPrivolixBase or no Ip. request.ReqPrivolixBase.GoodTag
        /// is also normalized to a 32-character value.
        /// </summary>
        public static int CheckPrivoLixBaseInfo( ref PosO2ORequest request, out PosO2OResponse response)
        {
            int ret = 0;
            // A fresh response is built on each call, and only the failing checks below write
            // TradeState and ReturnMsg into it.
            response = new PosO2OResponse();
            if (request.ReqPrivolixBase != null && !string.IsNullOrEmpty(request.ReqPrivolixBase.Ip))
            {
                // The checks run in the order log path, Ip, port, merchant number, key. For
                // example, an empty log path together with an empty port returns -1 with the port
                // message.
                if (string.IsNullOrEmpty(request.ReqPrivolixBase.LogPath))
                {
                    response.TradeState = "PRIVOLIX日志路径为空";
                    response.ReturnMsg = "PRIVOLIX日志路径为空";
                    ret = -1;
                }
                if (string.IsNullOrEmpty(request.ReqPrivolixBase.Ip))
                {
                    response.TradeState = "PRIVOLIX平台IP地址为空";
                    response.ReturnMsg = "PRIVOLIX平台IP地址为空";
                    ret = -1;
                }
                if (string.IsNullOrEmpty(request.ReqPrivolixBase.Port))
                {
                    response.TradeState = "PRIVOLIX平台端口号为空";
                    response.ReturnMsg = "PRIVOLIX平台端口号为空";
                    ret = -1;
                }
                // IsCloud is 0 when PrivoLixConfig read NEED_ENCRYPT as "Y", or when the caller
                // sent 0. Only then are exact lengths required: 10 characters for the merchant
                // number and 16 for the key. An empty value gets the "empty" message, and a
                // 9-character number gets the configuration-error message instead.
                if (request.ReqPrivolixBase.IsCloud == 0)
                {
                    if (string.IsNullOrEmpty(request.ReqPrivolixBase.MchId))
                    {
                        response.TradeState = "PRIVOLIX平台商户号为空";
                        response.ReturnMsg = "PRIVOLIX平台商户号为空";
                        ret = -1;
                    }
                    else if (request.ReqPrivolixBase.MchId.Length != 10)
                    {
                        response.TradeState = "PRIVOLIX平台商户号配置错误";
                        response.ReturnMsg = "PRIVOLIX平台商户号配置错误";
                        ret = -1;
                    }
                    if (string.IsNullOrEmpty(request.ReqPrivolixBase.MchKey))
                    {
                        response.TradeState = "PRIVOLIX平台密钥为空";
                        response.ReturnMsg = "PRIVOLIX平台密钥为空";
                        ret = -1;
                    }
                    else if (request.ReqPrivolixBase.MchKey.Length != 16)
                    {
                        response.TradeState = "PRIVOLIX平台密钥配置错误";
                        response.ReturnMsg = "PRIVOLIX平台密钥配置错误";
                        ret = -1;
                    }
                }

                // Matches PrivoLixConfig: any non-empty tag becomes "G" padded to 32 characters,
                // and otherwise it is 32 spaces.
                if (!string.IsNullOrEmpty(request.ReqPrivolixBase.GoodTag))
                {
                    request.ReqPrivolixBase.GoodTag = "G".PadRight(32, ' ');
                }
                else
                {
                    request.ReqPrivolixBase.GoodTag = " ".PadRight(32, ' ');
                }
            }
            return ret;
        }
        /// <summary>
        /// 获得PRIVOLIX的LOG日志
        /// </summary>
        public static void GetPrivoLixLothPath(ref PosO2ORequest request)
        {
            // When platform settings arrive with an Ip, their LogPath replaces Req_Base.LogPath
            // even if it is empty. Otherwise an existing Req_Base.LogPath is kept, and only an
            // empty one falls back to the logPath app setting, which is null when that key is
            // missing.
            if (request.ReqPrivolixBase != null && !string.IsNullOrEmpty(request.ReqPrivolixBase.Ip))
            {
                request.Req_Base.LogPath = request.ReqPrivolixBase.LogPath;
                return;
            }
            if (string.IsNullOrEmpty(request.Req_Base.LogPath))
            {
                request.Req_Base.LogPath = System.Configuration.ConfigurationManager.AppSettings["logPath"];

            }
        }
        /// <summary>
        /// 获得PRIVOLIX的基本信息
        /// </summary>
        public static void GetPrivoLixBaseInfo(ref PosO2ORequest request)
        {
            // Configuration is copied only when the caller supplied no platform block, or one
            // without an Ip. A caller's block with an Ip is used as sent, and only the store,
            // merchant and person steps below adjust it.
            if (request.ReqPrivolixBase == null || (request.ReqPrivolixBase != null && string.IsNullOrEmpty(request.ReqPrivolixBase.Ip)))
            {
                if (request.ReqPrivolixBase == null)
                {
                    request.ReqPrivolixBase = new PosPrivoLixBase();
                }

                request.ReqPrivolixBase.Ip = PrivoLixConfig.Ip;
                request.ReqPrivolixBase.Port = PrivoLixConfig.Port;
                request.ReqPrivolixBase.MchId = PrivoLixConfig.SPRIVOLIX_SHH;
                request.ReqPrivolixBase.MchKey = PrivoLixConfig.MchKey;
                request.ReqPrivolixBase.IsNeedTransformation = PrivoLixConfig.IsNeedTransformation;
                request.ReqPrivolixBase.IsCloud = PrivoLixConfig.IsCloud;
                request.ReqPrivolixBase.IsWxZfb = PrivoLixConfig.IsWxZfb;
                request.ReqPrivolixBase.AlipayStoreId = PrivoLixConfig.AlipayStoreId;
                request.ReqPrivolixBase.SelfposType = PrivoLixConfig.SelfposType;
                request.ReqPrivolixBase.IsSPquantity = PrivoLixConfig.IsSPquantity;
                request.ReqPrivolixBase.IsUploadSp = PrivoLixConfig.IsUploadProductToPlatform;
                request.ReqPrivolixBase.IsQueryPos = PrivoLixConfig.IsQueryPos;
                request.ReqPrivolixBase.IsLocalSpecial = PrivoLixConfig.IsLocalSpecial;
                request.ReqPrivolixBase.GoodTag = PrivoLixConfig.GoodTag;
                request.ReqPrivolixBase.IsWechatRefundShareCoupon = PrivoLixConfig.IsWechatRefundShareCoupon;
                request.ReqPrivolixBase.IsZFBRefundPayList = PrivoLixConfig.IsZFBRefundPayList;
                request.ReqPrivolixBase.PicWidthHeight = PrivoLixConfig.PicWidthHeight;

                if (request.ReqPrivolixBase.SelfposType == 5)
                {
                    // Length > 2, so a 2-character code is skipped. A code whose first two
                    // characters are not a number keeps type 5. This is a buyer code starting 10 to
                    // 15, such as "13...", that turns self-service type 5 back to 0.
                    if (!string.IsNullOrEmpty(request.Req_Work.BuyerCode) && request.Req_Work.BuyerCode.Length > 2)
                    {
                        int prefix;
                        if (int.TryParse(request.Req_Work.BuyerCode.Substring(0, 2), out prefix) && prefix >= 10 && prefix <= 15)
                        {
                            request.ReqPrivolixBase.SelfposType = 0;
                        }
                    }
                }
                // Logs the platform block just built from configuration, before store ids, channel
                // prefixes and padding are applied.
                CommonUtils.WriteInputLog(request.Req_Base.LogPath, request.Req_Work.PosId, request.Req_Work.AppType, "没有传入配置参数时,PRIVOLIX的请求:" + PbUtil.Serialize(request.ReqPrivolixBase));
            }
            // Must run before GetPrivoLixBaseInfoAfter. It sets ShopId, ErpCode and the padded
            // AlipayStoreId that later steps and the logged request depend on.
            GetPrivoLixShopidAndErpCode(ref request);
            GetPrivoLixBaseInfoAfter(ref request);
            // Runs after ShopId, ErpCode, AlipayStoreId, MchId and PersonId are settled by the two
            // calls above.
            ProjectPrivoLix.GetPrivoLixByHDYGGOODS(ref request);
            // Logs the whole request as it stands after every step above.
            CommonUtils.WriteInputLog(request.Req_Base.LogPath, request.Req_Work.PosId, request.Req_Work.AppType, "PRIVOLIX的请求:" + PbUtil.Serialize(request));
        }

        /// <summary>
        /// Settles Req_Work.ShopId, ReqPrivolixBase.ErpCode and ReqPrivolixBase.AlipayStoreId from
        /// markers inside the ShopId text, the PRIVOLIX_ERPCODE setting and PrivoLixConfig.
        /// ReqPrivolixBase must already be non-null, which GetPrivoLixBaseInfo ensures before
        /// calling this.
        /// </summary>
        public static void GetPrivoLixShopidAndErpCode(ref PosO2ORequest request)
        {
            // Outside test mode, "cy789cy" in ShopId or ErpCode is cleared. It can then be filled
            // from PRIVOLIX_ERPCODE below, or set back to "cy789cy" when that setting is empty.
            if (!PrivoLixConfig.IsTestMode)
            {
                if (!string.IsNullOrEmpty(request.Req_Work.ShopId))
                {
                    if (request.Req_Work.ShopId.Equals("cy789cy"))
                    {
                        request.Req_Work.ShopId = "";
                    }
                }
                if (!string.IsNullOrEmpty(request.ReqPrivolixBase.ErpCode))
                {
                    if (request.ReqPrivolixBase.ErpCode.Equals("cy789cy"))
                    {
                        request.ReqPrivolixBase.ErpCode = "";
                    }
                }
            }
            // ErpCode is taken from PRIVOLIX_ERPCODE only when both ShopId and ErpCode are empty.
            // A missing key yields null, and the next check turns that null into "cy789cy".
            if (string.IsNullOrEmpty(request.Req_Work.ShopId) && string.IsNullOrEmpty(request.ReqPrivolixBase.ErpCode))
            {
                try
                {
                    request.ReqPrivolixBase.ErpCode = System.Configuration.ConfigurationManager.AppSettings["PRIVOLIX_ERPCODE"];
                }
                catch (Exception)
                {
                    request.ReqPrivolixBase.ErpCode = "cy789cy";
                }
                if (string.IsNullOrEmpty(request.ReqPrivolixBase.ErpCode))
                {
                    request.ReqPrivolixBase.ErpCode = "cy789cy";
                }
            }
            string offlineStoreId = "";
            string onlineStoreId = "";
            string crmStoreId = "";
            // A ShopId carrying STOREIDONLINE is read for the offline and online store ids through
            // CommonUtils.GetReqStr, and a null result is turned into "".
            if (request.Req_Work.ShopId.Contains("STOREIDONLINE"))
            {
                offlineStoreId = CommonUtils.GetReqStr(request.Req_Work.ShopId, CommonUtils.STOREID_OFFLINE, false);
                onlineStoreId = CommonUtils.GetReqStr(request.Req_Work.ShopId, CommonUtils.STOREID_ONLINE, false);
                if (string.IsNullOrEmpty(onlineStoreId))
                {
                    onlineStoreId = "";
                }
                if (string.IsNullOrEmpty(offlineStoreId))
                {
                    offlineStoreId = "";
                }
            }
            bool hasCrmStoreId = false;
            // The CRMSTOREID branch rereads both store ids, reads the CRM id and logs each one.
            // When both markers appear, these reads replace the values from the STOREIDONLINE
            // branch.
            if (request.Req_Work.ShopId.Contains("CRMSTOREID"))
            {
                offlineStoreId = CommonUtils.GetReqStr(request.Req_Work.ShopId, CommonUtils.STOREID_OFFLINE, false);
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, "<2.1.2>线下店:" + offlineStoreId);
                onlineStoreId = CommonUtils.GetReqStr(request.Req_Work.ShopId, CommonUtils.STOREID_ONLINE, false);
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, "<2.1.3>线上店:" + onlineStoreId);
                crmStoreId = CommonUtils.GetReqStr(request.Req_Work.ShopId, "CRMSTOREID", false);
                CommonUtils.WriteVELLAVANLog(1, request.Req_Work.PosId, request.Req_Base.LogPath, "<2.1.3>CRMMDDM:" + crmStoreId);
                if (string.IsNullOrEmpty(onlineStoreId))
                {
                    onlineStoreId = "";
                }
                if (string.IsNullOrEmpty(offlineStoreId))
                {
                    offlineStoreId = "";
                }
                if (string.IsNullOrEmpty(crmStoreId))
                {
                    crmStoreId = "";
                }
                if (!crmStoreId.Equals(""))
                {
                    hasCrmStoreId = true;
                }
            }
            // Without a CRM id, a found offline id replaces ShopId. ErpCode falls back to ShopId
            // only if it is still empty; for example, ShopId "S01" with no markers and an empty
            // ErpCode makes ErpCode "S01".
            if (!hasCrmStoreId)
            {
                if (!string.IsNullOrEmpty(offlineStoreId))
                {
                    request.Req_Work.ShopId = offlineStoreId;
                }
                if (string.IsNullOrEmpty(request.ReqPrivolixBase.ErpCode) && !string.IsNullOrEmpty(request.Req_Work.ShopId))
                {
                    request.ReqPrivolixBase.ErpCode = request.Req_Work.ShopId;
                }
            }
            else
            {
                // With a CRM id, ShopId becomes the CRM id and ErpCode becomes the offline id,
                // replacing any earlier ErpCode.
                request.Req_Work.ShopId = crmStoreId;
                request.ReqPrivolixBase.ErpCode = offlineStoreId;
            }

            // Channel prefixes are applied here, before the padding below, so a prefix lands in
            // front of the store id rather than after trailing spaces.
            GetPrivoLixBaseInfoByProject(ref request);

            // PadRight only lengthens: a 5-character id gets 27 trailing spaces, and an id of 32
            // characters or more is left unchanged.
            request.Req_Work.ShopId = request.Req_Work.ShopId.PadRight(32, ' ');
            string alipayStoreId = "";
            // An online store id taken from ShopId wins over the configured alipay_store_id, and
            // either one is padded to 32 characters.
            if (string.IsNullOrEmpty(onlineStoreId))
            {
                alipayStoreId = PrivoLixConfig.AlipayStoreId.PadRight(32, ' ');
            }
            else
            {
                alipayStoreId = onlineStoreId.PadRight(32, ' ');
            }
            request.ReqPrivolixBase.AlipayStoreId = alipayStoreId;
        }

        /// <summary>
        /// Fills the merchant number and PersonId after the store fields are settled.
        /// </summary>
        public static void GetPrivoLixBaseInfoAfter(ref PosO2ORequest request)
        {
            // With configuration values, IsNeedTransformation is 1 unless NEED_TRANSFORMATION is
            // "Y". So by default, a non-empty Req_Base.Mch_Id replaces the configured merchant
            // number.
            if (request.ReqPrivolixBase.IsNeedTransformation == 1 && !string.IsNullOrEmpty(request.Req_Base.Mch_Id))
            {
                request.ReqPrivolixBase.MchId = request.Req_Base.Mch_Id;
            }

            string personid = "";
            // Only an empty PersonId is filled. A missing PERSONID key gives null, which is stored
            // as "".
            if (string.IsNullOrEmpty(request.Req_Work.PersonId))
            {
                try
                {
                    personid = System.Configuration.ConfigurationManager.AppSettings["PERSONID"];
                    if (string.IsNullOrEmpty(personid))
                    {
                        personid = "";
                    }

                }
                catch (Exception)
                {
                    personid = "";
                }
                request.Req_Work.PersonId = personid;
            }
        }

        /// <summary>
        /// Channel and project adjustments. Without IS_TORRETRO, a non-empty CHANNEL_TYPE is only
        /// added as a prefix to ErpCode. With IS_TORRETRO, the result depends on whether PosId is 6
        /// characters long.
        /// </summary>
        public static void GetPrivoLixBaseInfoByProject(ref PosO2ORequest request)
        {
            bool isTorretro = false;
            try
            {
                // A missing IS_TORRETRO key makes AppSettings return null and Equals throw, so the
                // catch leaves the flag false. Only the exact value "Y" turns it on.
                isTorretro = System.Configuration.ConfigurationManager.AppSettings["IS_TORRETRO"].Equals("Y");
            }
            catch (Exception)
            {
                isTorretro = false;
            }

            if (!string.IsNullOrEmpty(PrivoLixConfig.SCHANNEL_TYPE))
            {
                // With IS_TORRETRO, the prefix is added only for 6-character PosIds. For example,
                // channel "A" with ErpCode "001" gives "A001".
                if (!isTorretro || (isTorretro && request.Req_Work.PosId.Length == 6))
                {
                    request.ReqPrivolixBase.ErpCode = PrivoLixConfig.SCHANNEL_TYPE + request.ReqPrivolixBase.ErpCode;
                }
            }
            // A second IS_TORRETRO step. A 6-character PosId also gets the channel prefix on
            // ShopId, padded to 32; for example, channel "A" and ShopId "S01" give "AS01" plus 28
            // spaces. Any other PosId, or an empty channel, replaces ShopId with ErpCode.
            if (isTorretro && !string.IsNullOrEmpty(PrivoLixConfig.SCHANNEL_TYPE) && request.Req_Work.PosId.Length == 6)
            {
                string str = PrivoLixConfig.SCHANNEL_TYPE + request.Req_Work.ShopId;
                request.Req_Work.ShopId = str.PadRight(32, ' ');
            }
            else if (isTorretro)
            {
                request.Req_Work.ShopId = request.ReqPrivolixBase.ErpCode;
            }
        }
    }

}
