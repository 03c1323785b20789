/*
 * Handles WeChat card-pack electronic invoice requests: fetching card tickets, setting the
 * contact, building the authorization page URL, reading a user's authorization status, and saving
 * an invoice into a user's card pack. Each handler resets its out parameters and obtains an access
 * token through WXCardProc. It then runs one or more WXCardProc calls and fills a response object
 * with a status code and message, adding an ErrorMsg.E2001 message on most failures. SaveWXCard
 * chains the most steps: it loads invoice data through CommonProc, creates a card, downloads the
 * invoice PDF into the folder set by the PdfPath app setting, uploads it, writes the card and then
 * deletes the local file. Configuration comes from ConfigurationManager.AppSettings (MCNAME and
 * PdfPath).
 */
using CommonService;
using CommonService.PubData;
using CommonService.Utils.Common;
using CYInterface_SAVETOWECHATCARDS.PubData;
using System;
using System.Configuration;
using System.IO;
using CYInterface_SAVETOWECHATCARDS.Proc;

namespace ThirdPartyInterface.SaveToWeChatCards
{
    public class SaveToWeChatCardsProc
    {
        #region GetTicket
        /// <summary>
        /// The ticket comes from WXCard_WXService_GetTicket, which fills _resObj by ref without an
        /// access token passed in. On failure the error codes are written to _resObj, but resObj
        /// stays null and msgInfo stays null, so the caller sees only false.
        /// </summary>
        public static bool GetTicket(object reqObj, out object resObj, out MsgInfo msgInfo)
        {
            resObj = null;
            msgInfo = null;
            GetTicketRes _resObj = new GetTicketRes();
            bool isSuccess = WXCardProc.WXCard_WXService_GetTicket(ref _resObj);
            if (!isSuccess)
            {
                _resObj.retCode = "02";
                _resObj.retMessage = "get ticket error";
                return false;
            }

            // On success the response carries retCode "00", and accessToken and s_pappid are reset
            // to empty strings, so neither value reaches the caller.
            _resObj.retCode = "00";
            _resObj.accessToken = "";
            _resObj.s_pappid = "";
            _resObj.retMessage = "";
            resObj = _resObj;

            return true;
        }

        /// <summary>
        /// Gives the same response shape as GetTicket, but fetches the access token first and
        /// passes it to WXCard_GetTicket. A null or empty token stops here with retCode "02", the
        /// response assigned to resObj, and an E2001 message.
        /// </summary>
        public static bool GetTicket2(object reqObj, out object resObj, out MsgInfo msgInfo)
        {
            resObj = null;
            msgInfo = null;
            GetTicketRes _resObj = new GetTicketRes();
            string accessToken = WXCardProc.WXCard_GetAccessToken();
            if (string.IsNullOrEmpty(accessToken))
            {
                _resObj.retCode = "02";
                _resObj.retMessage = "access token error";
                resObj = _resObj;
                msgInfo = ErrorMsg.E2001("access token error");
                return false;
            }
            LogHelper.Info("accesstoken obtained", "");

            // WXCard_GetTicket fills the ticket fields of _resObj by ref. On failure resObj is not
            // assigned, so it stays null while msgInfo is set.
            bool isSuccess = WXCardProc.WXCard_GetTicket(accessToken, ref _resObj);
            if (!isSuccess)
            {
                _resObj.retCode = "02";
                _resObj.retMessage = "get ticket error";
                msgInfo = ErrorMsg.E2001("get ticket error");
                return false;
            }

            _resObj.retCode = "00";
            _resObj.accessToken = "";
            _resObj.s_pappid = "";
            _resObj.retMessage = "";
            resObj = _resObj;

            return true;
        }
        #endregion GetTicket

        #region SetContact
        /// <summary>
        /// Always returns true and reports the outcome in retCode. It is "00" when
        /// WXCard_SetContract returns null, empty or "0", and "02" for any other code. It is "-1"
        /// with the exception text if either call throws; in that case msgInfo stays null.
        /// </summary>
        public static bool SetContact(object reqObj, out object resObj, out MsgInfo msgInfo)
        {
            resObj = null;
            msgInfo = null;
            BaseResponse _resObj = new BaseResponse();
            try
            {
                string accessToken = WXCardProc.WXCard_GetAccessToken();
                string errcode = WXCardProc.WXCard_SetContract(accessToken);
                if (string.IsNullOrEmpty(errcode) || errcode.Equals("0"))
                {
                    _resObj.retCode = "00";
                    _resObj.retMessage = "";
                }
                else
                {
                    _resObj.retCode = "02";
                    _resObj.retMessage = "set contact error";
                    msgInfo = ErrorMsg.E2001("set contact error");
                }
            }
            catch (Exception ex)
            {
                _resObj.retCode = "-1";
                _resObj.retMessage = "服务端异常:" + ex.Message;
            }
            resObj = _resObj;
            return true;
        }
        #endregion SetContact

        #region Save_To_WeChat_Cards
        /// <summary>
        /// _req is JSON for WXSaveInvoiceReq. Every early failure returns false with errcode set on
        /// the response. After the card has been created, failures in upload or save no longer
        /// return false: the method returns true and leaves the outcome in _resObj.
        /// </summary>
        public static bool SaveWXCard(string _req, out object resObj, out MsgInfo msgInfo)
        {
            resObj = null;
            msgInfo = null;
            WXSaveInvoiceReq req = CommonService.Utils.Common.JsonHelper.FromJson<WXSaveInvoiceReq>(_req.ToString());
            LogHelper.Info("SaveWXCard", CommonService.Utils.Common.JsonHelper.ToJson(req), req.order_id, "");
            InvoiceInfoReq req2 = new InvoiceInfoReq();
            // order_id is split into a six-character prefix (sktno) and an integer remainder
            // (jlbh). For example, "AB1234567" gives sktno "AB1234" and jlbh 567. An id shorter
            // than six characters, or a remainder that is not numeric or overflows int, throws
            // here, before any try, so the exception reaches the caller.
            req2.sktno = req.order_id.Substring(0, 6);
            req2.jlbh = int.Parse(req.order_id.Substring(6, req.order_id.Length - 6));
            LogHelper.Info("req.sktno=" + req2.sktno + "req.jlbh=" + req2.jlbh, "savewxcard");

            WXSaveInvoiceRes _resObj = new WXSaveInvoiceRes();
            string downloadHost = "";
            try
            {
                #region 获取电子发票连接
                InvoiceInfoRes info = new InvoiceInfoRes(); //发票信息
                try
                {
                    // GetInvoiceInfo fills info by ref. Any code other than "00", or an exception,
                    // ends the method with errcode "01". info.url drives the PDF download below,
                    // and info is also passed to the final save.
                    string rspCode = CommonProc.GetInvoiceInfo(req2, ref info); //获取电子发票连接
                    LogHelper.Info("取到的发票数据：" + CommonService.Utils.Common.JsonHelper.ToJson(info), "savewxcard");
                    if (rspCode != "00")
                    {
                        _resObj.errcode = "01";
                        _resObj.errmsg = "invoice data error";
                        resObj = _resObj;
                        return false;
                    }
                }
                catch (Exception)
                {
                    _resObj.errcode = "01";
                    _resObj.errmsg = "invoice data error";
                    resObj = _resObj;
                    return false;
                }
                #endregion

                string accessToken = WXCardProc.WXCard_GetAccessToken();
                if (string.IsNullOrEmpty(accessToken))
                {
                    _resObj.errcode = "01";
                    _resObj.errmsg = "access token error";
                    resObj = _resObj;
                    msgInfo = ErrorMsg.E2001("access token error");
                    return false;
                }
                LogHelper.Info("accesstoken obtained", "");

                #region 调用微信接口-创建卡片
                WXCreateCardReq CreateCardReq = new WXCreateCardReq();
                WXCreateCardRes CreateCardRes = new WXCreateCardRes();
                bool isSuccess = false;
                string cardId = string.Empty;
                try
                {
                    CreateCardReq.invoice_info = new WXCreateCard();
                    // Payee and title both come from the MCNAME app setting. Type and logo are
                    // fixed values.
                    CreateCardReq.invoice_info.payee = System.Configuration.ConfigurationManager.AppSettings["MCNAME"];
                    CreateCardReq.invoice_info.type = "增值税普通发票";
                    CreateCardReq.invoice_info.base_info = new WXCreateCardBaseInfo();
                    CreateCardReq.invoice_info.base_info.logo_url = "http://mmbiz.qpic.cn/mmbiz_png/8ibd3WBwVgOmB41WgmNNESc6y3uw7zqYwpdeJokYmL8Ukc8KyuOpe0Ghtib2AeehdQIThiaGZWAaV42tltLribpulw/0";
                    CreateCardReq.invoice_info.base_info.title = System.Configuration.ConfigurationManager.AppSettings["MCNAME"];
                    // An exception in this block is caught into CreateCardRes and leaves isSuccess
                    // false, so the check below returns errcode "01". cardId is kept and written
                    // into req.card_id before the final save.
                    isSuccess = WXCardProc.WXCard_CreateCard(accessToken, CreateCardReq, ref CreateCardRes);
                    cardId = CreateCardRes.card_id;
                    LogHelper.Info("createcard isSuccess:" + isSuccess.ToString(), "");
                }
                catch (Exception ex)
                {
                    CreateCardRes.errcode = "-1";
                    CreateCardRes.errmsg = "服务端异常:" + ex.Message;
                    msgInfo = ErrorMsg.E2001("服务端异常");
                }
                if (!isSuccess)
                {
                    _resObj.errcode = "01";
                    _resObj.errmsg = "createcard error";
                    msgInfo = ErrorMsg.E2001("createcard error");
                    resObj = _resObj;
                    return false;
                }
                #endregion

                #region 下载电子发票文件
                // PdfPath is the local folder that receives the downloaded PDF. If it is missing
                // or empty, the method returns errcode "01".
                downloadHost = System.Configuration.ConfigurationManager.AppSettings["PdfPath"];
                LogHelper.Info("下载地址=" + downloadHost, "savewxcard");
                if (string.IsNullOrEmpty(downloadHost))
                {
                    _resObj.errcode = "01";
                    _resObj.errmsg = "DownloadPath error";
                    msgInfo = ErrorMsg.E2001("DownloadPath error");
                    resObj = _resObj;
                    return false;
                }
                // The file path is the folder, then "/", then order_id, then ".pdf". Because
                // order_id comes from the request, IsInsideFolder rejects ids such as "../x" whose
                // resolved path falls outside the folder.
                string pdfPath = downloadHost + "/" + req.order_id + ".pdf";
                if (!IsInsideFolder(downloadHost, pdfPath))
                {
                    _resObj.errcode = "01";
                    _resObj.errmsg = "DownloadPath error";
                    msgInfo = ErrorMsg.E2001("DownloadPath error");
                    resObj = _resObj;
                    return false;
                }
                // From here downloadHost holds the full file path, not the folder. DownloadPdf may
                // rewrite it by ref, and both the upload and the final delete use whatever value
                // it then holds.
                downloadHost = pdfPath;
                LogHelper.Info("下载地址222=" + downloadHost + ",url = " + info.url, "savewxcard");
                bool isPdf = false;
                // When info.url is empty, nothing is downloaded and the upload below is still
                // attempted on the built path.
                if (!string.IsNullOrEmpty(info.url))
                {
                    try
                    {
                        isPdf = CommonProc.DownloadPdf(req.order_id, info.url, ref downloadHost);
                    }
                    catch
                    {
                        _resObj.errcode = "02";
                        _resObj.errmsg = "Download error";
                        msgInfo = ErrorMsg.E2001("Download error");
                        resObj = _resObj;
                        return false;
                    }
                    // A thrown download gives errcode "02". A download that returns false gives
                    // "03".
                    if (!isPdf)
                    {
                        _resObj.errcode = "03";
                        _resObj.errmsg = "Download error";
                        resObj = _resObj;
                        msgInfo = ErrorMsg.E2001("Download error");
                        return false;
                    }
                }

                #endregion

                #region 调用微信接口-将电子发票PDF文件上传至微信
                string pdfmediaid = string.Empty;
                WXUploadPdfFileRes WXUploadPdfFileRes = new WXUploadPdfFileRes();
                try
                {
                    // Upload failure does not stop the method: pdfmediaid stays empty and the save
                    // below still runs with it.
                    bool _isSuccess = WXCardProc.WXCard_UploadPdfFile(accessToken, downloadHost, ref WXUploadPdfFileRes);
                    if (_isSuccess)
                    {
                        pdfmediaid = WXUploadPdfFileRes.s_media_id;
                    }
                    LogHelper.Info("将电子发票PDF文件上传至微信isSuccess:" + _isSuccess.ToString(), "");
                }
                catch (Exception ex)
                {
                    WXUploadPdfFileRes.errcode = "-1";
                    WXUploadPdfFileRes.errmsg = "服务端异常:" + ex.Message;
                    msgInfo = ErrorMsg.E2001("服务端异常");
                }
                #endregion

                req.card_id = cardId;
                #region 调用微信接口-将电子发票写入用户卡包
                try
                {
                    // WXCard_SaveToWX writes its result into _resObj by ref. Its bool is only
                    // logged, so the method returns true whether the save worked or not.
                    bool _isSuccess = WXCardProc.WXCard_SaveToWX(accessToken, req, pdfmediaid, info, ref _resObj);
                    LogHelper.Info("isSuccess:" + _isSuccess.ToString(), "");
                }
                catch (Exception ex)
                {
                    _resObj.errcode = "-1";
                    _resObj.errmsg = "服务端异常:" + ex.Message;
                    msgInfo = ErrorMsg.E2001("服务端异常");
                }
                LogHelper.Info("返回" + _resObj.code, "");
                #endregion
            }
            catch (Exception ex)
            {
                // Any exception not caught by an inner block lands here. The method still goes on
                // to cleanup and returns true with errcode "-1".
                _resObj.errcode = "-1";
                _resObj.errmsg = "服务端异常:" + ex.Message;
                msgInfo = ErrorMsg.E2001("服务端异常");
            }

            try
            {
                // Removes the local PDF once processing is done and ignores any delete error. Only
                // paths that reach this point run it; the early returns above skip it.
                if (!string.IsNullOrEmpty(downloadHost))
                    File.Delete(downloadHost);
            }
            catch { }

            resObj = _resObj;

            return true;
        }

        /// <summary>
        /// Resolves both paths to absolute form and checks that the file path starts with the
        /// folder path. For example, folder "C:\pdf" and path "C:\pdf/../x.pdf" resolve to
        /// "C:\pdf\" and "C:\x.pdf", so the result is false.
        /// </summary>
        private static bool IsInsideFolder(string folder, string path)
        {
            try
            {
                // Trailing separators are trimmed and exactly one is added. This makes "C:\pdf"
                // become "C:\pdf\", so a sibling such as "C:\pdf2\a.pdf" does not pass the prefix
                // test. The comparison ignores case.
                string baseFull = Path.GetFullPath(folder).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
                string full = Path.GetFullPath(path);
                return full.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                // Paths that GetFullPath cannot resolve count as outside the folder.
                return false;
            }
        }
        #endregion Save_To_WeChat_Cards

        #region 获取电子子发票授权H5页面入口链接
        /// <summary>
        /// Runs three calls in order: the invoice app id, the card ticket, then the auth URL. A
        /// false result at any step gives retCode "02" with an E2001 message, and an exception
        /// gives "-1". It always returns true.
        /// </summary>
        public static bool GetAuthurl(GetAuthUrlReq reqObj, out object resObj, out MsgInfo msgInfo)
        {
            resObj = null;
            msgInfo = null;
            GetAuthUrlRes _resObj = new GetAuthUrlRes();
            string pAppId = "";
            try
            {
                string accessToken = WXCardProc.WXCard_GetAccessToken();
                bool isSuccess = WXCardProc.WXCard_GetInvoiceAppId(accessToken, ref pAppId);
                if (isSuccess)
                {
                    GetTicketRes ticketObj = new GetTicketRes();
                    bool isSuccess2 = WXCardProc.WXCard_WXService_GetTicket(ref ticketObj);
                    if (isSuccess2)
                    {
                        string errmsg = "";
                        string _data = "";

                        AuthUrlReq _reqObj = new AuthUrlReq();
                        _reqObj.s_pappid = pAppId;
                        _reqObj.order_id = reqObj.order_id;
                        _reqObj.money = reqObj.money;
                        // The request is built from the app id, the ticket's ticket_wxcard and the
                        // caller's order_id, money and redirect_url. It adds a timestamp from
                        // getTimestamp2, source "web" and type 2, and is then serialized to JSON.
                        _reqObj.timestamp = CommonService.Utils.Common.CommonUtils.getTimestamp2();
                        _reqObj.source = "web";
                        _reqObj.ticket = ticketObj.ticket_wxcard;
                        _reqObj.type = 2;
                        _reqObj.redirect_url = reqObj.redirect_url;
                        _data = CommonService.Utils.Common.JsonHelper.ToJson(_reqObj);

                        // On success the ref string holds the auth URL, not an error text, and is
                        // returned as auth_url.
                        bool isSuccess3 = WXCardProc.WXCard_GetAuthurl(accessToken, _data, ref errmsg);
                        if (isSuccess3)
                        {
                            _resObj.auth_url = errmsg;
                            _resObj.retCode = "00";
                            _resObj.retMessage = "";
                        }
                        else
                        {
                            _resObj.retCode = "02";
                            _resObj.retMessage = "get authurl error";
                            msgInfo = ErrorMsg.E2001("get authurl error");
                        }

                    }
                    else
                    {
                        _resObj.retCode = "02";
                        _resObj.retMessage = "get authurl error";
                        msgInfo = ErrorMsg.E2001("get authurl error");
                    }
                }
                else
                {
                    _resObj.retCode = "02";
                    _resObj.retMessage = "get authurl error";
                    msgInfo = ErrorMsg.E2001("get authurl error");
                }
            }
            catch (Exception ex)
            {
                _resObj.retCode = "-1";
                _resObj.retMessage = "服务端异常:" + ex.Message;
                msgInfo = ErrorMsg.E2001("服务端异常");
            }
            resObj = _resObj;
            return true;
        }
        #endregion

        #region 获取用户授权数据
        /// <summary>
        /// Writes the fetched app id into the caller's reqObj, so the request object is changed,
        /// then sends it as JSON. The method always returns true and puts the outcome in retCode.
        /// </summary>
        public static bool GetAuthData(GetAuthDataReq reqObj, out object resObj, out MsgInfo msgInfo)
        {
            resObj = null;
            msgInfo = null;
            GetAuthDataRes _resObj = new GetAuthDataRes();
            string pAppId = "";
            string errmsg = "";
            string _data = "";
            try
            {
                string accessToken = WXCardProc.WXCard_GetAccessToken();
                bool isSuccess = WXCardProc.WXCard_GetInvoiceAppId(accessToken, ref pAppId);
                if (isSuccess)
                {
                    reqObj.s_pappid = pAppId;
                    _data = CommonService.Utils.Common.JsonHelper.ToJson(reqObj);
                    bool isSuccess2 = WXCardProc.WXCard_GetAuthData(accessToken, _data, ref errmsg);
                    if (isSuccess2)
                    {
                        // The text returned by WXCard_GetAuthData maps to invoice_status: "invoice
                        // send" becomes "2", "auth success" becomes "1", and any other text
                        // becomes "0".
                        if (errmsg.Equals(@"invoice send"))
                        {
                            _resObj.invoice_status = "2";
                        }
                        else if (errmsg.Equals(@"auth success"))
                        {
                            _resObj.invoice_status = "1";
                        }
                        else
                        {
                            _resObj.invoice_status = "0";
                        }
                        _resObj.retCode = "00";
                        _resObj.retMessage = "";
                    }
                    else
                    {
                        // A failed call reports status "0" with retCode "02".
                        _resObj.invoice_status = "0";
                        _resObj.retCode = "02";
                        _resObj.retMessage = "get authdata error";
                        msgInfo = ErrorMsg.E2001("get authdata error");
                    }
                }
                else
                {
                    // When the app id cannot be fetched, invoice_status is not assigned.
                    _resObj.retCode = "02";
                    _resObj.retMessage = "get authdata error";
                    msgInfo = ErrorMsg.E2001("get authdata error");
                }
            }
            catch (Exception ex)
            {
                _resObj.retCode = "-1";
                _resObj.retMessage = "服务端异常:" + ex.Message;
                msgInfo = ErrorMsg.E2001("服务端异常");
            }
            resObj = _resObj;
            return true;
        }
        #endregion
    }
}
