/*
 * Turns a POS payment request into the fixed-layout request string for the privoLix service,
 * working on a PosO2ORequest passed by ref so each step edits the same object. InitPrivoLixReq
 * replaces null fields with empty strings, which later methods rely on when they call Equals,
 * Length and Substring on those fields. GetPrivoLixAppCode, GetPrivoLixDesc, GetPrivoLixOldTime
 * and GetPrivoLixOutTradeNoOld fill derived fields, and GetPrivoLixOutTradeNoOld reads the AppCode
 * that GetPrivoLixAppCode sets. GoodsTransformProc rewrites the goods JSON,
 * ComputeTerminalParamsLength and the two length methods turn goods into 180-character records
 * plus a total length, and GetPrivoLixSendData concatenates the pieces.
 */
using PosProcLibrary.Data;
using PosProcLibrary.Utils;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;

namespace PosProcLibrary.Proc.PRIVOLIX {
	/**
	 * <p>将POS机请求数据为privoLix数据</p>
	 */
	public class ProcPrivoLix {
		/** 请求privoLix微信服务器公共参数设置 */
		public static void InitPrivoLixReq(ref PosO2ORequest request)
		{
			// Each string field below is set to "" when null or empty, so later calls such as
			// AppType.Equals, Channel.Equals, Param1.Equals and Terminal_Params.Length do not
			// throw. Req_Work and Req_Base themselves must already exist.
			if (string.IsNullOrEmpty(request.Req_Work.ShopId)) {
				request.Req_Work.ShopId = "";
			}
			if (string.IsNullOrEmpty(request.Req_Base.LogPath)) {
				request.Req_Base.LogPath = "";
			}
			if (string.IsNullOrEmpty(request.Req_Base.Key_o2o)) {
				request.Req_Base.Key_o2o = "";
			}
			if (string.IsNullOrEmpty(request.Req_Base.Mch_Id)) {
				request.Req_Base.Mch_Id = "";
			}
			if (string.IsNullOrEmpty(request.Req_Base.Seller)) {
				request.Req_Base.Seller = "";
			}
			if (string.IsNullOrEmpty(request.Req_Work.AppCode)) {
				request.Req_Work.AppCode = "";
			}
			if (string.IsNullOrEmpty(request.Req_Work.AppType)) {
				request.Req_Work.AppType = "";
			}
			if (string.IsNullOrEmpty(request.Req_Work.Attach)) {
				request.Req_Work.Attach = "";
			}
			if (string.IsNullOrEmpty(request.Req_Work.BuyerCode)) {
				request.Req_Work.BuyerCode = "";
			}
			if (string.IsNullOrEmpty(request.Req_Work.Channel)) {
				request.Req_Work.Channel = "";
			}
			if (string.IsNullOrEmpty(request.Req_Work.ClientIp)) {
				request.Req_Work.ClientIp = "";
			}
			if (string.IsNullOrEmpty(request.Req_Work.OldPosId)) {
				request.Req_Work.OldPosId = "";
			}
			if (string.IsNullOrEmpty(request.Req_Work.OrderTime_Old)) {
				request.Req_Work.OrderTime_Old = "";
			}
			if (string.IsNullOrEmpty(request.Req_Work.OutTradeNo)) {
				request.Req_Work.OutTradeNo = "";
			}
			if (string.IsNullOrEmpty(request.Req_Work.OutTradeNo_Old)) {
				request.Req_Work.OutTradeNo_Old = "";
			}
			if (string.IsNullOrEmpty(request.Req_Work.PersonId)) {
				request.Req_Work.PersonId = "";
			}
			if (string.IsNullOrEmpty(request.Req_Work.PosId)) {
				request.Req_Work.PosId = "";
			}
			if (string.IsNullOrEmpty(request.Req_Work.Desc)) {
				request.Req_Work.Desc = "";
			}
			if (string.IsNullOrEmpty(request.Req_Work.ReceiptNo)) {
				request.Req_Work.ReceiptNo = "";
			}
			if (string.IsNullOrEmpty(request.Req_Work.Terminal_Params)) {
				request.Req_Work.Terminal_Params = "";
			}
			if (string.IsNullOrEmpty(request.Req_Work.TotalFee)) {
				request.Req_Work.TotalFee = "";
			}
			if (string.IsNullOrEmpty(request.Req_Work.TotalFee_Old)) {
				request.Req_Work.TotalFee_Old = "";
			}
			if (string.IsNullOrEmpty(request.Req_Work.TransactionId)) {
				request.Req_Work.TransactionId = "";
			}
			if (string.IsNullOrEmpty(request.Req_Work.TransactionId_Old)) {
				request.Req_Work.TransactionId_Old = "";
			}
			if (string.IsNullOrEmpty(request.Req_Work.Param1)) {
				request.Req_Work.Param1 = "";
			}
			if (string.IsNullOrEmpty(request.Req_Work.Param2)) {
				request.Req_Work.Param2 = "";
			}
			if (string.IsNullOrEmpty(request.Req_Work.Param3)) {
				request.Req_Work.Param3 = "";
			}
			// PosId is cut to 15 characters to fit its fixed field. Some channel rules in
			// GetPrivoLixAppCode later overwrite it from Param2 with no length check.
			if (request.Req_Work.PosId.Length > 15) {
				request.Req_Work.PosId = request.Req_Work.PosId.Substring(0, 15);
			}
		}
		
		public static void GoodsTransformProc(ref PosO2ORequest request,ref string str_sp)
		{
			request.Req_Work.PosId.Trim();
			request.Req_Work.ShopId.Trim();
			// True when the raw goods text mentions goods_detail; in that case each price is
			// divided by 100 below.
			Boolean isGoodsDetail=false;
			//上传商品信息
			if (request.ReqPrivolixBase.IsNeedTransformation == 0) {

				// Runs only when IsNeedTransformation is 0; for any other value str_sp is returned
				// unchanged.
				if(str_sp!=null&&!str_sp.Equals(""))
				{

					if(str_sp.Contains("goods_detail"))
					{
						isGoodsDetail = true;
					}
					// Keeps only the first JSON array, from the first '[' to the first ']' after
					// it, e.g. {"goods_detail":[{...}]} becomes [{...}]. The text must contain
					// '[', because IndexOf gives -1 otherwise and Substring throws, and a ']'
					// nested inside the array ends the cut early.
					int openIndex = str_sp.IndexOf("[");
					String fromOpen = str_sp.Substring(openIndex);

					int closeIndex = fromOpen.IndexOf("]");
					str_sp=fromOpen.Substring(0,closeIndex+1);//获得纯粹的商品json字符串


				}

                if (!String.IsNullOrEmpty(str_sp))
                {
               
                    List<ReqGoodsData> requestGoodsList = new List<ReqGoodsData>();
                    // Each ReqGoodsData becomes one RespDataWozf, and the list is serialized back
                    // into str_sp in the form ComputeReqLength deserializes.
                    requestGoodsList = PbUtil.Deserialize<List<ReqGoodsData>>(str_sp);
                    List<RespDataWozf> respDataWoZhiFuList = new List<RespDataWozf>();
                    foreach (ReqGoodsData good in requestGoodsList)
                    {
                        RespDataWozf respDataWoZhiFu = new RespDataWozf();
                        respDataWoZhiFu.unit="";//计量单位
                        respDataWoZhiFu.spsb="";//商家商品编码
                        respDataWoZhiFu.spname=good.goods_name;//商品名称
                        respDataWoZhiFu.splmmc = "线下商品";

                        // With goods_detail a price of "250" becomes lsdj "2.5", and an unparsable
                        // price gives "0". Without goods_detail the price string is copied
                        // unchanged.
                        double price = 0.0;
                        double.TryParse(good.price, out price);
						if(!isGoodsDetail)
						{
							respDataWoZhiFu.lsdj=good.price;//零售单价
						}
						else
						{
							respDataWoZhiFu.lsdj = (price/100).ToString();
						}
                        respDataWoZhiFu.obligate="";//预留字段
                        respDataWoZhiFu.quantity=good.quantity;

                        // goods_id fills both barcode and code, the pair ComputeRefundReqLength
                        // compares when merging duplicate lines.
                        respDataWoZhiFu.spbarcode=good.goods_id;//条码
                        respDataWoZhiFu.spcode=good.goods_id;//编号

                        respDataWoZhiFu.splm="";
                        respDataWoZhiFu.isUsed=false;
                        respDataWoZhiFuList.Add(respDataWoZhiFu);
                    }
                   
                    str_sp = PbUtil.Serialize(respDataWoZhiFuList);

                }

			}
		}


		//获取被扫支付AppCode
		public static void GetPrivoLixAppCode(ref PosO2ORequest request)
		{
			// Default result: any AppType and Channel pair not matched below keeps "99". AppType
			// values other than 01, 03 and 04, such as 02 or 05, use the last branch, which maps
			// Channel 07, 06 and 0701 to 02, 03 and 04.
			request.Req_Work.AppCode="99";
			
			// For AppType "01" a code comes from Channel only when BuyerCode is empty; with a
			// BuyerCode the result stays "99".
			if (request.Req_Work.AppType.Equals("01")) {
				//交易类型-用户提示条码 02-微信 06-第三方平台  0701-支付宝
				if (request.Req_Work.BuyerCode == null || request.Req_Work.BuyerCode == "") {
					//微信
					if (request.Req_Work.Channel.Equals("07")) {
						request.Req_Work.AppCode = "06";
					} else if (request.Req_Work.Channel.Equals("06")) { //第三方
						request.Req_Work.AppCode = "04";
					} else if (request.Req_Work.Channel.Equals("0701")) { //支付宝
						request.Req_Work.AppCode = "08";
					}
				} else {
					request.Req_Work.AppCode = "99";
				}
			} else if (request.Req_Work.AppType.Equals("03")) {//退款方式请求
				//02-微信 06-第三方平台  0701-支付宝
				if (request.Req_Work.Channel.Equals("07")) {
					//微信
					if (!string.IsNullOrEmpty(request.Req_Work.TransactionId_Old)
					    && request.Req_Work.TransactionId_Old.Length == 28) {
						request.Req_Work.AppCode = "02";
					} else {
						request.Req_Work.AppCode = "99";//订单号为28才算微信订单
					}
				} else if (request.Req_Work.Channel.Equals("06")) {
					//第三方
					request.Req_Work.AppCode = "03";
				} else if (request.Req_Work.Channel.Equals("0701")) {
					//支付宝
					if (!string.IsNullOrEmpty(request.Req_Work.OutTradeNo_Old)) {
						// A refund on channel 0701 gets "04" only when OutTradeNo_Old is empty.
						request.Req_Work.AppCode = "99";
					} else {
						request.Req_Work.AppCode = "04";
					}
				} else if (request.Req_Work.Channel.Equals("1A")) {
					request.Req_Work.AppCode = "1A";
				} else if (request.Req_Work.Channel.Equals("2A")) {
					request.Req_Work.AppCode = "2A";
				} else {
					request.Req_Work.AppCode = "99";
				}
			} else if (request.Req_Work.AppType.Equals("04")) {//订单查询方式请求
				if (request.Req_Work.Channel.Equals("1A")) {
					request.Req_Work.AppCode = "1A";
				} else if (request.Req_Work.Channel.Equals("2A")) {
					request.Req_Work.AppCode = "2A";
				} else {
					request.Req_Work.AppCode = "99";
				}
			}else {
				//主扫方式请求
				//02-微信 06-第三方平台  0701-支付宝
				if (request.Req_Work.Channel.Equals("07")) {
					//微信
					request.Req_Work.AppCode = "02";
				} else if (request.Req_Work.Channel.Equals("06")) {
					//第三方
					request.Req_Work.AppCode = "03";
				} else if (request.Req_Work.Channel.Equals("0701")) {
					//支付宝
					request.Req_Work.AppCode = "04";
				} else {
					request.Req_Work.AppCode = "99";
				}
			}

			// The overrides below run in sequence after the base mapping, so the last match wins.
			// A PrivoLixConfig flag and Param1 can name different channels, and several flags can
			// be true at once. For example, IsPayChannel_HKRT true with Param1 "TLZF_B8" ends as
			// "B8".
			if (PrivoLixConfig.IsDIGITALRMB_BC || request.Req_Work.Param1.Equals("DIGITAL_BC")) {
				request.Req_Work.AppCode = "68";
			}
            if (PrivoLixConfig.IsDIGITALRMB_CCB || request.Req_Work.Param1.Equals("DIGITAL_CCB"))
            {
                request.Req_Work.AppCode = "94";
            }
			//香港融通支付
			if (PrivoLixConfig.IsPayChannel_HKRT || request.Req_Work.Param1.Equals("HKRT")) {
				request.Req_Work.AppCode = "72";
			}
			//产品支付
			if (PrivoLixConfig.IsPayChannel_CS || request.Req_Work.Param1.Equals("CSZF")) {
				request.Req_Work.AppCode = "79";
			}
			//农行服务
			if (PrivoLixConfig.IsPayChannel_ABCAPP || request.Req_Work.Param1.Equals("ABCAPP")) {
				request.Req_Work.AppCode = "45";
			}
			//浦发易零付
			if (PrivoLixConfig.IsPayChannel_CKJHZF || request.Req_Work.Param1.Equals("CKJHZF")) {
				request.Req_Work.AppCode = "47";
			}
			//通联支付
			if (PrivoLixConfig.IsPayChannel_TLZF || request.Req_Work.Param1.Equals("TLZF")) {
				request.Req_Work.AppCode = "57";
			}
			//POS支付
			if (PrivoLixConfig.IsPayChannel_YSPOSZF || request.Req_Work.Param1.Equals("YSPOSZF")) {
				// Besides setting the code, this channel and NSHZF below replace PosId with
				// Param2, or with a fixed terminal value when Param2 is empty.
				request.Req_Work.AppCode = "67";
				if (string.IsNullOrEmpty(request.Req_Work.Param2)) {
					request.Req_Work.PosId = "12340045";
				} else {
					request.Req_Work.PosId = request.Req_Work.Param2;
				}
			}
			//西瓜支付
			if (PrivoLixConfig.IsPayChannel_XIGUAZF || request.Req_Work.Param1.Equals("XIGUAZF")) {
				request.Req_Work.AppCode = "49";
			}
			//农商行POS支付
			if (PrivoLixConfig.IsPayChannel_NSHZF || request.Req_Work.Param1.Equals("NSHZF")) {
				request.Req_Work.AppCode = "54";
				if (string.IsNullOrEmpty(request.Req_Work.Param2)) {
					request.Req_Work.PosId = "12340045";
				} else {
					request.Req_Work.PosId = request.Req_Work.Param2;
				}
			}
			// JLZF has no config flag, so only Param1 selects it.
			if (request.Req_Work.Param1.Equals("JLZF")) {
				request.Req_Work.AppCode = "C1";
			}
			//工行扫码支付
			if (PrivoLixConfig.IsPayChannel_ICBCZF || request.Req_Work.Param1.Equals("ICBCZF")) {
				request.Req_Work.AppCode = "26";
			}
			//通联支付B8
			if (PrivoLixConfig.IsPayChannel_TLZF_B8 || request.Req_Work.Param1.Equals("TLZF_B8")) {
				request.Req_Work.AppCode = "B8";
			}

		}
		
		/** 获取privoLix信息 */
		public static void GetPrivoLixDesc(ref PosO2ORequest request)
		{
			// Desc is built in one of two ways. SelfposType above 1 gives a short code from
			// SelfposType and Channel; otherwise Desc is a query marker followed by an amount.
			if (request.ReqPrivolixBase.SelfposType > 1) {
				if (request.ReqPrivolixBase.SelfposType == 2) {//请求方式2
					if (request.Req_Work.Channel.Equals("02")) {
						request.Req_Work.Desc = "06 T";
					} else {
						request.Req_Work.Desc = "07 T";
					}
				} else if (request.ReqPrivolixBase.SelfposType == 3) {//请求方式3
					
					if (request.Req_Work.Channel.Equals("060")) {//支付宝
						request.Req_Work.Desc = "07 J";
					} else if (request.Req_Work.Channel.Equals("070")) {//微信
						request.Req_Work.Desc = "06 J";
					} else if (request.Req_Work.Channel.Equals("23")) {//银联
						request.Req_Work.Desc = "11 J";
					}  else if (request.Req_Work.Channel.Equals("1F")) {//翼支付
						request.Req_Work.Desc = "1F J";
					} else {
						request.Req_Work.Desc = "   J";
					}
				} else if (request.ReqPrivolixBase.SelfposType == 4) {
					// SelfposType 4 ignores Channel. Values of 5 and above fall through to the
					// channel checks that follow.
					request.Req_Work.Desc = "   A";
				} else if (request.Req_Work.Channel.Equals("07") ||
				           request.Req_Work.Channel.Equals("0701")) {
					request.Req_Work.Desc = "07 Y";
				} else if (request.Req_Work.Channel.Equals("06")) {
					request.Req_Work.Desc = "06 W";
				} else {
					request.Req_Work.Desc = "   ";
				}
				
			} else {
				//机具查询状态;0:需要进行机具查询；其它值：不需要进行机具查询
				if (request.ReqPrivolixBase.IsQueryPos == 0) {
					// IsQueryPos 0 starts Desc with "  Q". Other values start from "", which
					// PadLeft(3) later turns into three spaces.
					request.Req_Work.Desc = "  Q";
				} else {
					request.Req_Work.Desc = "";
				}
				// A missing AlipayActivityType setting counts as "0".
				string alipayActivityType = ConfigurationManager.AppSettings[CommonUtils.Config_AlipayActivityType];
				if (string.IsNullOrEmpty(alipayActivityType)) {
					alipayActivityType = "0";
				}
				string totalFee = "";
				string undiscountableAmount = "";
	        	
				// An amount found by CommonUtils.GetReqStr under ShopId takes precedence over the
				// request TotalFee.
				totalFee = CommonUtils.GetReqStr(request.Req_Work.ShopId, CommonUtils.AMOUNT_DISCOUNTABLE, false);
				undiscountableAmount = CommonUtils.GetReqStr(request.Req_Work.ShopId, CommonUtils.AMOUNT_UNDISCOUNTABLE, false);

				if (string.IsNullOrEmpty(totalFee)) {
					totalFee = "";
				}
				if (string.IsNullOrEmpty(undiscountableAmount)) {
					undiscountableAmount = "";
				}
				
				// With activity type "0" a missing totalFee falls back to the request TotalFee;
				// with any other type it falls back to "0".
				if ("0".Equals(alipayActivityType)) {
					
					if (string.IsNullOrEmpty(totalFee)) {
						totalFee = request.Req_Work.TotalFee;
					}
					
					if (string.IsNullOrEmpty(undiscountableAmount)) {
						undiscountableAmount = "0";
					}
				} else {
					if (string.IsNullOrEmpty(totalFee)) {
						totalFee = "0";
					}
					
					if (string.IsNullOrEmpty(undiscountableAmount)) {
						undiscountableAmount = request.Req_Work.TotalFee;
					}
				}
				
				double totalFeeInt;
				// An unparsable amount counts as 0, but the parsed value is used only when
				// IsNeedTransformation is 0. Otherwise the totalFee string goes into Desc as it
				// is.
				if (!double.TryParse(totalFee, out totalFeeInt)) {
					totalFeeInt = 0;
				}

				if(request.ReqPrivolixBase.IsNeedTransformation == 0)//如果为专业版配置
				totalFee = (totalFeeInt * 100).ToString();
				
				// Example: IsQueryPos 0, TotalFee "12.5" and IsNeedTransformation 0 give "  Q" + "
				// " + "1250" = "  Q 1250". With IsQueryPos 1 the result is "    1250".
				request.Req_Work.Desc = request.Req_Work.Desc.PadLeft(3, ' ') + " " + totalFee;
			}

			//适应当local&&专业   S。。。。请求的style
			if (request.ReqPrivolixBase.IsLocalSpecial == 0) {
				// Desc is right-aligned in 55 characters so the S marker lands at index 55. A Desc
				// longer than 55 is not cut, which pushes the S further right.
				request.Req_Work.Desc = request.Req_Work.Desc.PadLeft(55, ' ') + "S";//适应请求方式specialstyle
			}
			//西瓜支付请求方式
			if(!string.IsNullOrEmpty(request.Req_Work.Param1) && request.Req_Work.Param1.Equals("XIGUAZF")){
				// For XIGUAZF the whole Desc built so far, including any S marker, is replaced by
				// four spaces followed by Param2.
				request.Req_Work.Desc = "    " + request.Req_Work.Param2;
			}
			
			if (!string.IsNullOrEmpty(request.Req_Work.Param1)) {
				// The installment count and rate are read from Param1 through
				// CommonUtils.GetReqStr, and both must be present.
				string huabeiNumberOfStages = CommonUtils.GetReqStr(request.Req_Work.Param1, CommonUtils.HUABEI_NUMBEROFSTAGES, false);
				string huabeiRate = CommonUtils.GetReqStr(request.Req_Work.Param1, CommonUtils.HUABEI_RATE, false);
				
				if (!string.IsNullOrEmpty(huabeiNumberOfStages) &&  //分期数
				    !string.IsNullOrEmpty(huabeiRate)) {		    //费率
					// PadRight(59) puts the H at index 59 when Desc is at most 59 characters long.
					// For example, count 3 and rate 0.6 append "H3,0.6".
					request.Req_Work.Desc = request.Req_Work.Desc.PadRight(59, ' ') + "H" + huabeiNumberOfStages + "," + huabeiRate;
				}
			}
		}
		
		/** 获取privoLix原交易时间 */
		public static void GetPrivoLixOldTime(ref PosO2ORequest request)
		{
			//扫码退款订单号 原交易时没有传入
			if (request.ReqPrivolixBase.IsNeedTransformation == 0) {
				// With IsNeedTransformation 0, any given OrderTime_Old is replaced by the current
				// local time as 14 digits; otherwise it is filled only when empty.
				request.Req_Work.OrderTime_Old = DateTime.Now.ToString("yyyyMMddHHmmss");
			}

			if (string.IsNullOrEmpty(request.Req_Work.OrderTime_Old)) {
				request.Req_Work.OrderTime_Old = DateTime.Now.ToString("yyyyMMddHHmmss");
			}
		}
		
		/** 获取privoLix原始流水号 */
		public static void GetPrivoLixOutTradeNoOld(ref PosO2ORequest request)
		{
			// The chosen id is written back to OutTradeNo_Old, and requests that match no rule
			// below write back the original value. GetPrivoLixAppCode reads OutTradeNo_Old for
			// 0701 refunds, and this method reads AppCode, so their order decides what each one
			// sees.
			string bizId = request.Req_Work.OutTradeNo_Old;
			
			if (request.Req_Work.AppType.Equals("02")//订单查询方式
			    || request.Req_Work.AppType.Equals("05")) {//订单统计方式
				
				//专业版 原外部订单号为订单查询传入----20171116
				if (request.ReqPrivolixBase.IsNeedTransformation == 0
				    && !string.IsNullOrEmpty(request.Req_Work.OutTradeNo)
				    && string.IsNullOrEmpty(request.Req_Work.OutTradeNo_Old)) {
					// A query or statistics request uses OutTradeNo instead only when
					// IsNeedTransformation is 0 and OutTradeNo_Old is empty.
					bizId = request.Req_Work.OutTradeNo;
				}
			
			} else if (request.Req_Work.AppType.Equals("03")) {//退款方式请求
				//privoLix退款必传原外部订单号 OutTradeNo_Old
				if (request.ReqPrivolixBase.IsNeedTransformation == 0) {
					// Channel 06 keeps OutTradeNo_Old. Otherwise a 28-character TransactionId_Old
					// replaces it, the same length test GetPrivoLixAppCode uses to choose "02".
					if(request.Req_Work.Channel!=null&&request.Req_Work.Channel == "06"){
						bizId=request.Req_Work.OutTradeNo_Old;
					}else if(!string.IsNullOrEmpty(request.Req_Work.TransactionId_Old)
					   && request.Req_Work.TransactionId_Old.Length == 28){//微信 原交易订单号TransactionId
						bizId = request.Req_Work.TransactionId_Old;
					}else{
						bizId=request.Req_Work.OutTradeNo_Old;
					}
				} else if(request.Req_Work.AppCode.Equals("67")&&!string.IsNullOrEmpty(request.Req_Work.TransactionId_Old)){
					bizId=request.Req_Work.TransactionId_Old;
				}else {
					bizId=request.Req_Work.OutTradeNo_Old;
				}
			}
			request.Req_Work.OutTradeNo_Old = bizId;
		}

		/** 获取发送privoLix数据 */
		public static void GetPrivoLixSendData(ref PosO2ORequest request,string req_length, string req_sp, string len_Terminal_Params, out string reqstr)
		{
			string erp = "";
			//32位商户号取后8位
			if (request.ReqPrivolixBase.IsCloud == 0) {
				// IsCloud 0 takes the last 8 characters of MchId followed by ErpCode. MchId needs
				// at least 8 characters, or Substring throws. For example, MchId ending "12345678"
				// with ErpCode "01" gives "1234567801" plus 5 spaces. PadRight fills up to 15 but
				// never shortens a longer value.
				erp = request.ReqPrivolixBase.MchId.Substring(request.ReqPrivolixBase.MchId.Length - 8, 8) + request.ReqPrivolixBase.ErpCode;
				erp = erp.PadRight(15, ' ');
			} else {
				erp = request.ReqPrivolixBase.ErpCode;
				erp = erp.PadRight(15, ' ');
			}
			// Fields are joined with no separators or padding here. With SelfposType above 1,
			// BuyerCode follows Desc and the terminal length and parameters end the body.
			// Otherwise BuyerCode comes before TotalFee, and six zeros take the place of the
			// terminal part.
			if (request.ReqPrivolixBase.IsNeedTransformation == 1
			    && request.ReqPrivolixBase.IsLocalSpecial == 1) {
				if (request.ReqPrivolixBase.SelfposType > 1) {
					reqstr = req_length + request.Req_Work.AppType + request.Req_Work.AppCode + erp + request.Req_Work.PersonId + request.Req_Work.PosId + request.Req_Work.ReceiptNo + request.Req_Work.OutTradeNo + request.Req_Work.TotalFee + request.Req_Work.OrderTime_Old + request.Req_Work.Desc + request.Req_Work.BuyerCode + req_sp + len_Terminal_Params + request.Req_Work.Terminal_Params;
				} else {
					reqstr = req_length + request.Req_Work.AppType + request.Req_Work.AppCode + erp + request.Req_Work.PersonId + request.Req_Work.PosId + request.Req_Work.ReceiptNo + request.Req_Work.OutTradeNo + request.Req_Work.BuyerCode + request.Req_Work.TotalFee + request.Req_Work.OrderTime_Old + request.Req_Work.Desc + req_sp + "000000";
				}
			} else {
				// Unless IsNeedTransformation and IsLocalSpecial are both 1, GoodTag, ShopId and
				// AlipayStoreId are appended. ComputeReqLength adds 96 to the length under exactly
				// this condition.
				if (request.ReqPrivolixBase.SelfposType > 1) {
					reqstr = req_length + request.Req_Work.AppType + request.Req_Work.AppCode + erp + request.Req_Work.PersonId + request.Req_Work.PosId + request.Req_Work.ReceiptNo + request.Req_Work.OutTradeNo + request.Req_Work.TotalFee + request.Req_Work.OrderTime_Old + request.Req_Work.Desc + request.Req_Work.BuyerCode + req_sp + len_Terminal_Params + request.Req_Work.Terminal_Params
						+ request.ReqPrivolixBase.GoodTag + request.Req_Work.ShopId + request.ReqPrivolixBase.AlipayStoreId;
				} else {
					reqstr = req_length + request.Req_Work.AppType + request.Req_Work.AppCode + erp + request.Req_Work.PersonId + request.Req_Work.PosId + request.Req_Work.ReceiptNo + request.Req_Work.OutTradeNo + request.Req_Work.BuyerCode + request.Req_Work.TotalFee + request.Req_Work.OrderTime_Old + request.Req_Work.Desc + req_sp + "000000"
						+ request.ReqPrivolixBase.GoodTag + request.Req_Work.ShopId + request.ReqPrivolixBase.AlipayStoreId;
				}
			}
		}
		

		/** 计算机具管控参数长度 */
		public static void ComputeTerminalParamsLength(ref PosO2ORequest request,out int len_Terminal)
		{
			// Stays 0 unless SelfposType is above 1. ComputeReqLength adds it without checking the
			// mode, so 0 leaves other modes unaffected.
			len_Terminal = 0;

			if (request.ReqPrivolixBase.SelfposType > 1) {//特约定制
				//机具管控参数可以传入，不传入则采用默认参数
				if (string.IsNullOrEmpty(request.Req_Work.Terminal_Params)) {
					try {
						PbUtil.Deserialize<Terminal_Params>(request.Req_Work.Terminal_Params);
					} catch (Exception e2) {
					}
				}
				int res = 0;

				// The extra count written to res is added to the raw length. Terminal_Params must
				// not be null here, which InitPrivoLixReq ensures.
				O2OSaleProc_PrivoLix.SubComment(request.Req_Work.Terminal_Params, 0, request.Req_Work.Terminal_Params.Length, out res);
				
				// For example, a 40-character Terminal_Params with res 2 gives 42.
				len_Terminal = request.Req_Work.Terminal_Params.Length + res;
				CommonUtils.WriteInputLog(request.Req_Base.LogPath, request.Req_Work.PosId, request.Req_Work.AppCode, "传入的机具管控参数的长度:" + len_Terminal);
			}
		}
		
		
		/** 计算privoLix请求长度 */
		public static void ComputeReqLength(ref PosO2ORequest request,string str_sp,int len_Terminal, out string req_length, out string req_sp_base, out string req_sp_word)
		{
			req_length = "";
			req_sp_base = "";
			req_sp_word = "";
			bool isGardelix = false;
			try {
				// A missing IS_GARDELIX key makes AppSettings return null, so Equals throws and
				// the catch leaves the flag false. Only the exact value "Y" turns it on.
				isGardelix = ConfigurationManager.AppSettings["IS_GARDELIX"].Equals("Y");
			} catch (Exception e) {
				isGardelix = false;
			}

			if (str_sp != null && !"".Equals(str_sp)) {
				
				List<RespDataWozf> respDataList = new List<RespDataWozf>();
				
				
				// str_sp must be a JSON list of RespDataWozf, the form GoodsTransformProc writes.
				respDataList = PbUtil.Deserialize<List<RespDataWozf>>(str_sp);
				
				
				
				// Each goods record is 180 characters: 20+20+40+12+20+20+12+10+10+16 for the
				// fields appended below. The header is "180" plus a 3-digit count, so 2 items give
				// "180002". A count above 999 makes the header longer than 6 characters.
				req_sp_base = "180" + respDataList.Count.ToString().PadLeft(3, '0');//商品数量
				
				
				
				
				// Length is 180 per item plus fixed parts. For 2 items with SelfposType 1: when
				// IsNeedTransformation and IsLocalSpecial are both 1, 360+250+6 = 616; in the
				// other layout, 360+250+6+6+96 = 718.
				if (request.ReqPrivolixBase.IsNeedTransformation == 1
				    && request.ReqPrivolixBase.IsLocalSpecial == 1) {
					if (request.ReqPrivolixBase.SelfposType > 1) {
						req_length = ((respDataList.Count * 180) + 250 + 6 + 6+ len_Terminal).ToString();
					} else {
						req_length = ((respDataList.Count * 180) + 250 + 6).ToString();
					}
				} else {
					if (request.ReqPrivolixBase.SelfposType > 1) {
						req_length = ((respDataList.Count * 180) + 250 + 6 + 6 + len_Terminal + 96).ToString();
					} else {
						req_length = ((respDataList.Count * 180) + 250 + 6 + 6 + 96).ToString();
					}
				}
				
				
				
				
				// Null fields become "" so the padding and Contains calls below do not throw.
				foreach (RespDataWozf data in respDataList) {
					if (string.IsNullOrEmpty(data.lsdj)) {
						data.lsdj = "";
					}
					if (string.IsNullOrEmpty(data.obligate)) {
						data.obligate = "";
					}
					if (string.IsNullOrEmpty(data.quantity)) {
						data.quantity = "";
					}
					if (string.IsNullOrEmpty(data.spbarcode)) {
						data.spbarcode = "";
					}
					if (string.IsNullOrEmpty(data.spcode)) {
						data.spcode = "";
					}
					if (string.IsNullOrEmpty(data.splm)) {
						data.splm = "";
					}
					if (string.IsNullOrEmpty(data.splmmc)) {
						data.splmmc = "";
					}
					if (string.IsNullOrEmpty(data.spname)) {
						data.spname = "";
					}
					if (string.IsNullOrEmpty(data.spsb)) {
						data.spsb = "";
					}
					if (string.IsNullOrEmpty(data.unit)) {
						data.unit = "";
					}
					// IsSPquantity 0 scales quantity to thousandths and drops both the fraction
					// and the sign. "1.5" gives "1500", "-2" gives "2000" and "0.0004" gives "0".
					// lsdj only loses its sign.
					if (request.ReqPrivolixBase.IsSPquantity == 0) {
						//请求数据
						double quantity = 0;
						double.TryParse(data.quantity, out quantity);
						quantity = Math.Abs(quantity * 1000);
						data.quantity = quantity.ToString();
						
						if (data.quantity.Contains(".")) {
							int number = data.quantity.IndexOf(".");
							data.quantity = data.quantity.Substring(0, number);
						}
						
						double lsdjInt = 0;
						double.TryParse(data.lsdj, out lsdjInt);
						lsdjInt = Math.Abs(lsdjInt);
						data.lsdj = lsdjInt.ToString();
					}
					
					// IsUploadSp 1 replaces each item's name, codes, category and brand with fixed
					// placeholder values, leaving price, quantity and unit as they are.
					if (request.ReqPrivolixBase.IsUploadSp == 1) {
                        data.spname = CommonUtils.PadRight_GBK("线下", 40, ' ');
                        data.splmmc = CommonUtils.PadRight_GBK("", 20, ' ');
						data.spcode = "0000001";
						data.spbarcode = "6900001123451";
						data.splm = "010101";
						data.spsb = "1234";
					} else {
                        data.spname = CommonUtils.PadRight_GBK(data.spname, 40, ' ');
                        data.splmmc = CommonUtils.PadRight_GBK(data.splmmc, 20, ' ');
					}
					// IS_GARDELIX is applied after the IsUploadSp choice, so it overrides spname
					// again and copies spcode, possibly the placeholder, into spbarcode.
					if (isGardelix) {
						data.spname = CommonUtils.PadRight_GBK("线下", 40, ' ');
						data.spbarcode = data.spcode;
					}
					data.unit = CommonUtils.PadRight_GBK(data.unit, 10, ' ');
					//需要进行金额处理 -1116
					if (request.ReqPrivolixBase.IsNeedTransformation == 0) {
						double lraDouble;
						if (!double.TryParse(data.lsdj, out lraDouble)) {
							lraDouble = 0;
						}

						data.lsdj = (lraDouble * 100) + "";
					}
					
					// spname, splmmc and unit were already padded with PadRight_GBK; the other
					// fields are padded here by character count. PadRight never truncates, so a
					// longer value makes the record exceed 180.
					req_sp_word += data.spcode.PadRight(20, ' ')
						+ data.spbarcode.PadRight(20, ' ')
							+ data.spname + data.splm.PadRight(12, ' ')
							+ data.splmmc + data.spsb.PadRight(20, ' ')
							+ data.lsdj.PadRight(12, ' ')
							+ data.quantity.PadRight(10, ' ') + data.unit
							+ data.obligate.PadRight(16, ' ');
				}
				
			} else {
				
				// Without goods the header is "180000" and req_sp_word stays empty.
				req_sp_base = "180000";
				
				if (request.ReqPrivolixBase.IsNeedTransformation == 1) {
					if (request.ReqPrivolixBase.IsLocalSpecial == 1) {
							// Without goods: 262 plus the terminal length, or a fixed 358.
							req_length = (262 + len_Terminal).ToString();
					} else {
							req_length = (358).ToString();
					}
				} else {
						req_length = (262 + len_Terminal + 96).ToString();
				}
			}
		}


		/** 计算privoLix请求退款长度 */
		public static void ComputeRefundReqLength(ref PosO2ORequest request,string str_sp, out string req_length, out string req_sp_base, out string req_sp_word)
		{
			req_length = "";
			req_sp_base = "";
			req_sp_word = "";

			// where and shopId only label the log lines written below.
			string where = request.Req_Base.LogPath;
			string shopId = request.Req_Work.ShopId.Trim();
			string xzlog = "[样例_PRIVOLIX]<退货>";
			try {		   
			    bool   b=ConfigurationManager.AppSettings["IS_LOCALSPECIAL"].Equals("Y");
			} catch (Exception e1) {
			}

            bool isGardelix = false;
			try {
				isGardelix = ConfigurationManager.AppSettings["IS_GARDELIX"].Equals("Y");
			} catch (Exception e) {
				isGardelix = false;
			}

            bool isHdygcs = false;
            try
            {
                // IS_HDYGCS is read the same way as IS_GARDELIX: a missing value or any value
                // other than "Y" means false.
                isHdygcs = ConfigurationManager.AppSettings["IS_HDYGCS"].Equals("Y");
            }
            catch (Exception e)
            {
                isHdygcs = false;
            }

            // Unless IS_HDYGCS is on, the str_sp argument is ignored and the goods come from
            // Attach. An empty Attach means no goods.
            if (!isHdygcs)
            {
                str_sp = request.Req_Work.Attach;
                if (str_sp != null && !str_sp.Equals(""))
                {
                    // Attach shaped like {"goods_detail":[...]} loses its first 16 characters and
                    // its last character, leaving [...]. Text that also contains receipt_id is
                    // used whole.
                    if (str_sp.Contains("goods_detail") && !str_sp.Contains("receipt_id"))
                    {
                        //截取“产品列表”
                        str_sp = str_sp.Substring(16);
                        str_sp = str_sp.Substring(0, str_sp.Length - 1);
                    }
                }
            }

			if (str_sp != null && !"".Equals(str_sp))
			{
				List<RespDataWozf> requestGoodsRefundList = new List<RespDataWozf>();
				List<RespDataWozf> newRequestGoodsRefundList = new List<RespDataWozf>();
				
				// IsWechatRefundShareCoupon 0 merges lines with equal spbarcode and spcode. The
				// first occurrence keeps its place and receives the summed quantity, and later
				// copies are marked isUsed and skipped, so A×1, B×2, A×3 becomes A×4, B×2. Entries
				// already isUsed in the JSON are dropped. Any other value uses the list unmerged.
				if (request.ReqPrivolixBase.IsWechatRefundShareCoupon == 0)
				{
					requestGoodsRefundList = PbUtil.Deserialize<List<RespDataWozf>>(str_sp);
					
                    for (int i = 0; i < requestGoodsRefundList.Count; i++)
					{

						CommonUtils.WriteVELLAVANLog(1, shopId + "_" + request.Req_Work.PosId, where, xzlog + "<2.1.1.2.2.1> [ 商品0: " + requestGoodsRefundList[i].spbarcode + " ]");

						if (!requestGoodsRefundList[i].isUsed)
						{

                            for (int j = i + 1; j < requestGoodsRefundList.Count; j++)
							{

                                CommonUtils.WriteVELLAVANLog(1, shopId + "_" + request.Req_Work.PosId, where, xzlog + "<2.1.1.2.2.2> [ 商品: " + requestGoodsRefundList[j].spbarcode + " ]");

                               
                                    //核对相同商品 条形码和编号进行匹配
                                    if (!requestGoodsRefundList[j].isUsed && requestGoodsRefundList[j].spbarcode == requestGoodsRefundList[i].spbarcode && requestGoodsRefundList[j].spcode == requestGoodsRefundList[i].spcode)//商品退款方式必传，spcode22byte
                                    {
                                       
                                        requestGoodsRefundList[j].isUsed = true;
                                        // Each quantity must parse with Double.Parse, which throws
                                        // on non-numeric text. The sum is stored back as a string,
                                        // so "1" and "3" give "4".
                                        requestGoodsRefundList[i].quantity = (Double.Parse(requestGoodsRefundList[i].quantity.Trim()) + Double.Parse(requestGoodsRefundList[j].quantity.Trim())) + "";
                                        CommonUtils.WriteVELLAVANLog(1, shopId + "_" + request.Req_Work.PosId, where, xzlog + "<2.1.1.2.2.3> [ 合并 " + requestGoodsRefundList[i].quantity + " ]");
                                         
                                    }
                                

                            }
                            newRequestGoodsRefundList.Add(requestGoodsRefundList[i]);
								
						}
                    }
                    CommonUtils.WriteVELLAVANLog(1, shopId + "_" + request.Req_Work.PosId, where, xzlog + "<2.1.1.2.2> [ 商品计数:" + newRequestGoodsRefundList.Count + " ]");

                    

				}
				else
				{
					newRequestGoodsRefundList = PbUtil.Deserialize<List<RespDataWozf>>(str_sp);
				}
				
				req_sp_base= "180" + newRequestGoodsRefundList.Count.ToString().PadLeft(3, '0');
				//商品列表不为空
				if (request.ReqPrivolixBase.IsNeedTransformation == 0
				    || request.ReqPrivolixBase.IsLocalSpecial == 0)
				{
						// Two lines give 360+388 = 748 here, or 360+356 = 716 when
						// IsNeedTransformation and IsLocalSpecial are both 1. The no-goods values
						// 388 and 356 are the same totals with zero lines.
						req_length = (newRequestGoodsRefundList.Count * 180 + 244 + 106 + 6 + 32).ToString();
				}
				else
				{
						req_length = ((newRequestGoodsRefundList.Count * 180) + 244 + 106 + 6).ToString();
				}
				
				foreach (RespDataWozf data in newRequestGoodsRefundList)
				{

                    // Every goods field must be non-null here, because this path does not replace
                    // null with "" as ComputeReqLength does. The lengths are logged once before
                    // padding and again after it.
                    CommonUtils.WriteVELLAVANLog(1, shopId + "_" + request.Req_Work.PosId, where, xzlog + "<2.1.1.2.3> 商品请求数据长度:[sp.spcode=" + data.spcode.Length +
							",sp.spbarcode=" + data.spbarcode.Length +
							",sp.spname=" + data.spname.Length +
							",sp.splm=" + data.splm.Length +
							",sp.splmmc=" + data.splmmc.Length +
							",sp.spsb=" + data.spsb.Length +
							",sp.unit=" + data.unit.Length +
							",sp.obligate=" + data.obligate.Length + ", ]");

                    // IsUploadSp 1 swaps in placeholder identity fields before padding.
                    if (request.ReqPrivolixBase.IsUploadSp == 1) {
                        data.spname = CommonUtils.PadRight_GBK("线下商品", 40, ' ');
                        data.splmmc = CommonUtils.PadRight_GBK("线下商品", 20, ' ');
                        data.spcode = "0000001";
                        data.spbarcode = "6900001123451";
                        data.splm = "010101";
                        data.spsb = "1234";
                    }
					// These widths add up to the same 180-character record as in ComputeReqLength.
					// Neither PadRight nor PadRight_GBK shortens a value that is already too long.
					data.spcode = data.spcode.PadRight(20, ' ');
					data.spbarcode = data.spbarcode.PadRight(20, ' ');
					data.spname = CommonUtils.PadRight_GBK(data.spname, 40, ' ');
					data.splm = data.splm.PadRight(12, ' ');
					data.splmmc = CommonUtils.PadRight_GBK(data.splmmc, 20, ' ');
					data.spsb = data.spsb.PadRight(20, ' ');
					data.unit = CommonUtils.PadRight_GBK(data.unit, 10, ' ');
					data.obligate = data.obligate.PadRight(16, ' ');
					
					
					// Unlike ComputeReqLength, the refund price is sent trimmed but otherwise as
					// given, without scaling by 100 or removing its sign.
					string priceInt = data.lsdj.Trim().PadRight(12, ' ');
					// Refund quantities are sent negative and in thousandths: 2 becomes "-2000". A
					// result with a fraction, such as 1.2345 becoming 1234.5, is rounded to a
					// whole number.
					string quantity = (-(int)Math.Round(double.Parse(data.quantity.Trim()) * 1000)).ToString().PadRight(10, ' ');

                    CommonUtils.WriteVELLAVANLog(1, shopId + "_" + request.Req_Work.PosId, where, xzlog + "<2.1.1.2.3> 商品请求数据长度2:[sp.spcode=" + data.spcode.Length +
							",sp.spbarcode=" + data.spbarcode.Length +
							",sp.spname=" + CommonUtils.GetGBKLength(data.spname) +
							",sp.splm=" + data.splm.Length +
							",sp.splmmc=" + CommonUtils.GetGBKLength(data.splmmc) +
							",sp.spsb=" + data.spsb.Length +
							",sp.priceInt=" + priceInt.Length +
							",quantity=" + quantity.Length +
							",sp.unit=" + CommonUtils.GetGBKLength(data.unit) +
							",sp.obligate=" + data.obligate.Length + ", ]");

					req_sp_word += data.spcode + data.spbarcode + data.spname
						+ data.splm + data.splmmc + data.spsb
							+ priceInt
							+ quantity + data.unit + data.obligate;
				}

				// Logs the total goods text length, which equals 180 times the line count when
				// every record is exactly 180 characters.
				CommonUtils.WriteVELLAVANLog(1, shopId + "_" + request.Req_Work.PosId, where, xzlog + "<2.1.1.2.5> 商品请求数据长度:[  " + req_sp_word.Length + " ]");

			}
			else
			{


				// No goods: the header is "180000" and the goods text stays empty.
				req_sp_base = "180000";
				
				if (request.ReqPrivolixBase.IsNeedTransformation == 0
				    || request.ReqPrivolixBase.IsLocalSpecial == 0)
				{
						req_length = (388).ToString();
				}
				else
				{
						req_length = (356).ToString();
				}
			}
		}

	}
}
