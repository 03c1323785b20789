/*
 * Carries one goods line of a sale: item master data, quantities, money amounts held as ints,
 * promotion bill objects, tax and foreign-currency figures, and per-category discounts. Those
 * discounts live in two places: a private field per category, and typed GoodsDiscountBill entries
 * in DiscountBillList. Each category getter sums the list entries of its type once the list holds
 * anything, and otherwise returns its field. Most setters store the field and, when the ZTCX app
 * setting is "Y" in any letter case, also add, update or remove the matching list entries.
 * Discount, PreferentialMoney, ActPrice and Xsje_after_xg are recomputed on every read,
 * ClearDiscount resets the categories and empties the list, and Clone copies the line with its own
 * discount list.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using CommonService.Utils.Common;

namespace CommonService.PubData {
	//商品数据类
	//新增属性CanSaleCount  //可销售数量(虚拟商品使用)
	public class Goods : ICloneable {
		//促销
		//组合优惠
		public CountDiscountBill countdiscountbill;

		/// <summary>
		/// These public bill fields, and flavorList below, start as new empty instances created by
		/// the constructor. Of them, only DiscountBillList is read by the discount properties of
		/// this class.
		/// </summary>
		public List<CountDiscountBill> countdiscountbillList;
		public VipDiscountBill vipbill;
		public LimitSaleBill limitsalebill;
		public BackDiscountBill backdiscountbill;
		public DmBill dmbill;               //两件打折  

		/// <summary>
		/// Decides between the two discount stores. As soon as this list holds any entry, every
		/// list-backed category getter sums only entries of its own DiscountType and ignores its
		/// field, so a category with no entry reads 0. Example: with one SalePromotion entry of 50
		/// and memberDiscount set to 30, BackDiscount reads 50 and MemberDiscount reads 0. While
		/// the list is empty, the getters return their fields.
		/// </summary>
		public List<GoodsDiscountBill> DiscountBillList;
		public StampBill stampbill;
		public List<DiscountCouponBill> DiscountCouponBillList;

		//BaseGoodsPartvalues
		public List<Flavor> flavorList;

		//BaseGoodsPart
		private int discountType;
		private string inputCode;
		private string barCode;
		private string code;
		private int id;
		private string goodsGuid;
		private string codeBulk;
		private string name;
		private string unit;
		private string spgg;
		private string sphh;
		private string sphs;
		private double weight;
		private int free_tzjs;
		private int isSuit;
		private string classType;
		private string typeName;
		private int deptId;
		private string deptCode;
		private string deptName;
		/// <summary>
		/// Money values such as this price are ints, while quantities like saleCount are doubles.
		/// ActPrice and Xsje_after_xg divide one by the other in double arithmetic and pass the
		/// result to CommonUtils.RoundMoney.
		/// </summary>
		private int price;
		private int minPrice;
		private int vipPrice;
		private int packItemNewPrice;
		private int promotionPrice;
		private int goodsType;
		private int status;
		private int bulkSpType;
		private int ctrlNegSell;
		private double negSell;							//负销售上限金额
		private bool canDecimal;
		private bool packaged;

		//销售包装
		private double saleCount;
		private double hasedRefundCount;					//已退数量

		private int saleMoney;								//销售金额

		//核算金额
		private int discount;								//核算优惠合计

		/// <summary>
		/// Written only by the ActPrice setter; the ActPrice getter recomputes the unit price on
		/// each read and never reads this field.
		/// </summary>
		private int actPrice;								//实际成交单价

		private int crmInx;									//销售序位

		private int crmInxOld;								//原始销售序位

		private int subTicktInx;							//市场管理的单号    merchandising_mbrSale_ticket.nbillindex

		private int subGoodsInx;							//市场管理的序号    merchandising_mbrSale_ticketitem.nitemindex

		//替代SaleCount来计算虚拟商品的结算。
		private string canSaleCount;                        //绝对类型的double相等判断会出问题，所以此项使用string类型，滚结算时按照商品销售得先后判断
															//此项值：前台传“”空值时default是saleCount， 代表电子券没用完，后续销售可选择数量
															//销售数量强制为非0正整数
															//部分扫多次，退货时(负正都有)由于此项不应有负值产生，1.退负数量，正判断退货数大于0则需交款；2.负退减少的退货数量，如果是负退负，则正数量加负值

		//促销
		private int preferentialMoney;                      //优惠金额

		/// <summary>
		/// Fallback store for DecreasePreferential, whose bill type is YouHuiJe. That category is
		/// added into PreferentialMoney but left out of the list-based Discount total.
		/// </summary>
		private int decreasePreferential;					//减价优惠

		/// <summary>
		/// Plain value with no list mirror; PreferentialMoney adds it to DecreasePreferential.
		/// </summary>
		private int preferential_NOMD = 0;                  //不抹分的优惠金额的合计，优惠合计单价不对

		/// <summary>
		/// This and the category fields below keep the last value passed to their setter. Their
		/// getters read them only while DiscountBillList is empty, so for most categories a value
		/// set with ZTCX off while the list holds entries is stored but not returned.
		/// </summary>
		private int frontDiscount;

		private int frontDiscount_TS;                       //前台特折

		private int backDiscount;							//促销打折

		private int memberDiscount;

		private int decreaseDiscount;

		private int changeDiscount;                         //改价

		private int discoaddDiscount;

		private int jiaslbDiscount;

		private int tourGuideDiscount;						//导购优惠

		private int discountCouponDiscount;					//优惠券优惠

		private int groupBuyDiscount;						//团购优惠

		private int goldProcessingDiscount;					//黄金工费优惠

		private int yhqkAmount;								//优惠券折扣金额;

		private int shopId;									//商铺ID，仅标超生鲜用
		private int discountBillId;							//整单(单品)优惠单号

		private int discountBillInx;						//商品优惠有多条时序号

		private double discountCount;						//商品优惠有多条时拆分的行对应的数量

		private int iHsfs;									//核算方式(去味核算的鼠标和金手指不统计销售)

		private bool bLimitSell;							//禁售

		private int iRefNo_ZK;								//打折理由代码

		private int iRefNo_MJ;								//满减理由代码

		private int iRefNo_HY;								//会员打折理由代码

		private int iRefNo_JS;								//加收理由代码

		//click&collect包装类
		private int oddEven;								//单号的奇偶性 1,1  : odd; 2 : even

		//促销
		private int subTicktInx_old;						//保存对应原始的参与优惠合单的单号

		private int subGoodsInx_old;						//保存对应原始参与优惠单的序号

		private string promotionGoodsbj;					//参与多次捆绑的捆绑商品标记

		private string stamp;								//商品是否参与整单集点

		private string yyyPersonCode;						//营业员工号

		private int yyyPersonId;							//营业员Id

		private int mobileBillId;							//记录Click&Collect原始单号

		private int mobileGoodsInx;							//记录Click&Collect原始单号的商品序号
		private double cent;								//销售包装系数，必须是整数
		private int selectStatus;
		private string remark;

		//多次优惠
		private string cxdbh;								//促销活动单号

		private string cxfaid;								//促销方案ID

		private string cxfaxh;								//促销方案序号

		private float ms_sl;								//免税税率

		private int ms_wsjg;								//免税未税价格

		private string ms_spdl;								//免税商品大类

		private string ms_spxl;								//免税商品小类

		private string ms_xlmc;								//免税小类描述

		private string ecode;								//删除商品时的原因,几品折等保存到这里

		private int free_spbj;								//记录墨西哥商品折扣或免税属性

		private int taxAmount;								//墨西哥商品税额

		private int xsje_FreeTax;							//不含税销售金额，已退金额抹分后值

		private int taxed;									//已含税金额(墨西哥)

		private int taxFreeAmount;							//免税部分金额(墨西哥)

		private int taxFreeAmount_TaxedProduct;				//针对含税商品的免税金额(墨西哥)

		private int taxedButFree;							//墨西哥抵扣的含税金额，逗点抵扣时会充减

		/// <summary>
		/// Refunded quantity used by Xsje_after_xg to take back the refunded share of the line
		/// amount; the calculations in this class do not read HasedRefundCount.
		/// </summary>
		private double outcount;							//已退数量

		private int used_lb;								//墨西哥已用礼券金额

		/// <summary>
		/// Written only by the Xsje_after_xg setter; the getter computes its result afresh and
		/// ignores this field.
		/// </summary>
		private int xsje_after_xg;							//退货后实际销售金额,防止退货整数数量小于销售数量时，
															//应找回钱没有体现

		private int nocalculatetax;							//墨西哥汇总不计算税额剔除的金额

		private float freetax_count;						//墨西哥不计算税的数量

		private float tax_count;							//墨西哥计算税的数量

		private string packageNo;							//墨西哥物流展示需要根据哪张销售小票生成

		private string xsdd_jlbh;							//最初销售订单记录编号

		private int spjx;									//记录商品件项
		
		private int price_WB;								//运营外币核算时增加此属性

		private int processingFee;							//加工费(墨西哥)

		private int processingFee_WB;						//加工费

		private int dj_Gold;								//黄金单价

		private double weight_Gold;							//重量

		/// <summary>
		/// Initialised to 1 in its declaration, whereas the other numeric fields start at the type
		/// default of 0 unless the constructor sets them.
		/// </summary>
		private double currencyRate = 1;					//外币汇率

		private int yd_bj;									//影响库存标记(1:影响,0:不影响)

		private string originalOrderNo;						//原单订单号，出售以后的退货等需要一致

		private int originalStoreId;						//原单店铺编号，出售以后的退货等需要一致

		private string tjrCode;								//推荐人工号

		private string tasteId;								//风味ID串,逗号分隔

		private string tasteName;							//风味名称串,逗号分隔

		private string ckdd;

		private string xj_Barcode;

		private int lykcbj;

		private string sbName;

		private int sbId;

		/// <summary>
		/// Sets promotionGoodsbj and stamp to "0" and spjx to -1, and creates every public bill
		/// object and list. A new line therefore holds no null bills, and its discount getters
		/// begin in field mode with an empty DiscountBillList.
		/// </summary>
		public Goods() {
			promotionGoodsbj = "0";
			stamp = "0";
			spjx = -1;
			DiscountBillList = new List<GoodsDiscountBill>();
			countdiscountbill = new CountDiscountBill();
			vipbill = new VipDiscountBill();
			limitsalebill = new LimitSaleBill();
			backdiscountbill = new BackDiscountBill();
			dmbill = new DmBill();
			countdiscountbillList = new List<CountDiscountBill>();
			stampbill = new StampBill();
			DiscountCouponBillList = new List<DiscountCouponBill>();
			flavorList = new List<Flavor>();
		}

		/// <summary>
		/// 影响库存标志
		/// </summary>
		public int Yd_bj {
			get {
				return yd_bj;
			}
			set {
				yd_bj = value;
			}
		}

		public string OriginalOrderNo {
			get {
				return originalOrderNo;
			}
			set {
				originalOrderNo = value;
			}
		}

		public int OriginalStoreId {
			get {
				return originalStoreId;
			}
			set {
				originalStoreId = value;
			}
		}

		public string TasteId {
			get {
				return tasteId;
			}
			set {
				tasteId = value;
			}
		}

		public string Ckdd { get => ckdd; set => ckdd = value; }

		public int PromotionPrice {
			get {
				return promotionPrice;
			}
			set {
				promotionPrice = value;
			}
		}

		public string Xj_Barcode { get => xj_Barcode; set => xj_Barcode = value; }

		public int Lykcbj { get => lykcbj; set => lykcbj = value; }

		public string TjrCode {
			get {
				return tjrCode;
			}
			set {
				tjrCode = value;
			}
		}
		public string ClassType {
			get {
				return classType;
			}
			set {
				classType = value;
			}
		}
		public string TasteName {
			get {
				return tasteName;
			}

			set {
				tasteName = value;
			}
		}

		public string TypeName {
			get {
				return typeName;
			}

			set {
				typeName = value;
			}
		}

		public string SbName { get => sbName; set => sbName = value; }

		public int SbId { get => sbId; set => sbId = value; }

		public int DiscountType {
			get {
				return discountType;
			}
			set {
				discountType = value;
			}
		}

		public string InputCode {
			get { return inputCode; }
			set { inputCode = value; }
		}

		public string BarCode {
			get { return barCode; }
			set { barCode = value; }
		}

		public string Code {
			get { return code; }
			set { code = value; }
		}

		public int Id {
			get { return id; }
			set { id = value; }
		}

		public string GoodsGuid {
			get { return goodsGuid; }
			set { goodsGuid = value; }
		}

		public string CodeBulk {
			get { return codeBulk; }
			set { codeBulk = value; }
		}

		public string Name {
			get { return name; }
			set { name = value; }
		}

		public string Unit {
			get { return unit; }
			set { unit = value; }
		}

		public int DeptId {
			get { return deptId; }
			set { deptId = value; }
		}

		public string DeptCode {
			get { return deptCode; }
			set { deptCode = value; }
		}

		public string DeptName {
			get { return deptName; }
			set { deptName = value; }
		}

		/// <summary>
		/// 销售单价
		/// </summary>
		public int Price {
			get { return price; }
			set { price = value; }
		}

		/// <summary>
		/// 最低售价
		/// </summary>
		public int MinPrice {
			get { return minPrice; }
			set { minPrice = value; }
		}

		public int VipPrice {
			get { return vipPrice; }
			set { vipPrice = value; }
		}

		public int PackItemNewPrice {
			get {
				return packItemNewPrice;
			}
			set {
				packItemNewPrice = value;
			}
		}

		public int GoodsType {
			get { return goodsType; }
			set { goodsType = value; }
		}

		public int Status {
			get { return status; }
			set { status = value; }
		}

		public int BulkSpType {
			get { return bulkSpType; }
			set { bulkSpType = value; }
		}

		public int CtrlNegSell {
			get { return ctrlNegSell; }
			set { ctrlNegSell = value; }
		}

		public double NegSell {
			get { return negSell; }
			set { negSell = value; }
		}

		public bool CanDecimal {
			get { return canDecimal; }
			set { canDecimal = value; }
		}

		public bool Packaged {
			get { return packaged; }
			set { packaged = value; }
		}

		public double SaleCount {
			get { return saleCount; }
			set { saleCount = value; }
		}

		public int SaleMoney {
			get { return saleMoney; }
			set { saleMoney = value; }
		}

		public int CrmInx {
			get { return crmInx; }
			set { crmInx = value; }
		}

		public int CrmInxOld {
			get { return crmInxOld; }
			set { crmInxOld = value; }
		}

		public int SubTicktInx {
			get { return subTicktInx; }
			set { subTicktInx = value; }
		}

		public int SubGoodsInx {
			get { return subGoodsInx; }
			set { subGoodsInx = value; }
		}

		//新增CanSaleCount 替代SaleCount来计算虚拟商品的结算。
		public string CanSaleCount {
			get { return canSaleCount; }
			set { canSaleCount = value; }
		}

		public int PreferentialMoney {
			get {
				// Derived on each read and never stored: the list-or-field value of
				// DecreasePreferential plus Preferential_NOMD. Example: one YouHuiJe entry of 20
				// and a Preferential_NOMD of 5 give 25. With no setter, it cannot be assigned
				// directly.
				return DecreasePreferential + Preferential_NOMD;
			}
		}

		/// <summary>
		/// 前台折扣
		/// </summary>
		public int FrontDiscount {
			// Sums every FrontRate entry in DiscountBillList. The other list-backed category
			// getters follow the same pattern with their own bill type.
			get {
				int i = 0;
				// An entry of any type makes the list authoritative. The test is Count > 0, not
				// whether a FrontRate entry exists, so a list holding only other types returns 0
				// here even when frontDiscount is set.
				if(DiscountBillList != null && DiscountBillList.Count > 0) {
					foreach(GoodsDiscountBill bill in DiscountBillList) {
						if(bill.DiscountType == (int)DiscountBillBusiType.FrontRate) {
							i = i + bill.DiscountMoney;
						}
					}
				} else {
					i = frontDiscount;
				}

				return i;
			}
			set {
				#region //进行ZTCX特殊处理
				frontDiscount = value;
				// Read from the app settings on each call. A missing key yields null, which, like
				// any value other than "Y" (compared after ToUpper, so "y" also counts), leaves
				// only the field updated.
				string ZTCX = ConfigurationManager.AppSettings["ZTCX"];
				if(!string.IsNullOrEmpty(ZTCX) && ZTCX.ToUpper() == "Y") {
					// Zero drops the category from the list entirely instead of keeping a
					// zero-valued entry.
					if(frontDiscount == 0) {
						if(DiscountBillList != null && DiscountBillList.Count > 0) {
							//原则上只会有一条， 应该不用回着删，这样写是因为后面会加多条,而且删之前要判断，性能上不是非常的高。
							for(int i = (DiscountBillList.Count - 1); i >= 0; i--) {
								if(DiscountBillList[i].DiscountType == (int)DiscountBillBusiType.FrontRate) {
									// Walking from the end means removing index i does not shift
									// entries still to be visited.
									DiscountBillList.Remove(DiscountBillList[i]);
								}
							}
						}
					} else {
						// hasDel becomes true once any FrontRate entry has been updated; only when
						// it stays false is a new entry appended.
						bool hasDel = false;
						if(DiscountBillList != null && DiscountBillList.Count > 0) {
							//原则上只会有一条， 应该不用回着删，这样写是因为后面会加多条,而且删之前要判断，性能上不是非常的高。
							for(int i = DiscountBillList.Count - 1; i >= 0; i--) {
								if(DiscountBillList[i].DiscountType == (int)DiscountBillBusiType.FrontRate) {
									// Every matching entry receives the whole value. If the list
									// held two FrontRate entries, setting 30 makes the getter
									// return 60.
									DiscountBillList[i].DiscountMoney = frontDiscount;
									hasDel = true;
								}
							}
						}

						// Appending happens only inside the ZTCX branch, so with the setting off
						// this property never adds a FrontRate entry to the list.
						if(!hasDel) {
							// The public field may have been set to null from outside; it is
							// recreated here so the new entry has a list to go into.
							if(DiscountBillList == null) {
								DiscountBillList = new List<GoodsDiscountBill>();
							}
							GoodsDiscountBill bill = new GoodsDiscountBill();
							bill.DiscountMoney = frontDiscount;
							bill.DiscountType = (int)DiscountBillBusiType.FrontRate;
							DiscountBillList.Add(bill);
						}
					}
				}

				#endregion
			}
		}

		/// <summary>
		/// 前台特折
		/// </summary>
		public int FrontDiscount_TS {
			// Same list-or-field rule as FrontDiscount, applied to FrontRateTS entries. This value
			// is also part of the Discount fallback sum.
			get {
				int i = 0;
				if(DiscountBillList != null && DiscountBillList.Count > 0) {
					foreach(GoodsDiscountBill bill in DiscountBillList) {
						if(bill.DiscountType == (int)DiscountBillBusiType.FrontRateTS) {
							i = i + bill.DiscountMoney;
						}
					}
				} else {
					i = frontDiscount_TS;
				}

				return i;
			}
			set {
				// Unlike the other discount setters, removal does not check the ZTCX setting. It
				// removes FrontRateTS entries when the value is zero. A non-zero value updates
				// existing FrontRateTS entries, or adds one when the list already holds entries or
				// ZTCX is on; otherwise it lives only in the field.
				frontDiscount_TS = value;

				if(frontDiscount_TS == 0) {
					if(DiscountBillList != null && DiscountBillList.Count > 0) {
						//原则上只会有一条， 应该不用回着删，这样写是因为后面会加多条,而且删之前要判断，性能上不是非常的高。
						for(int i = (DiscountBillList.Count - 1); i >= 0; i--) {
							if(DiscountBillList[i].DiscountType == (int)DiscountBillBusiType.FrontRateTS) {
								DiscountBillList.Remove(DiscountBillList[i]);
							}
						}
					}
				} else {
					string ZTCX = ConfigurationManager.AppSettings["ZTCX"];
					bool hasDel = false;
					if(DiscountBillList != null && DiscountBillList.Count > 0) {
						for(int i = DiscountBillList.Count - 1; i >= 0; i--) {
							if(DiscountBillList[i].DiscountType == (int)DiscountBillBusiType.FrontRateTS) {
								DiscountBillList[i].DiscountMoney = frontDiscount_TS;
								hasDel = true;
							}
						}
					}

					if(!hasDel && ((DiscountBillList != null && DiscountBillList.Count > 0) || (!string.IsNullOrEmpty(ZTCX) && ZTCX.ToUpper() == "Y"))) {
						if(DiscountBillList == null) {
							DiscountBillList = new List<GoodsDiscountBill>();
						}
						GoodsDiscountBill bill = new GoodsDiscountBill();
						bill.DiscountMoney = frontDiscount_TS;
						bill.DiscountType = (int)DiscountBillBusiType.FrontRateTS;
						DiscountBillList.Add(bill);
					}
				}

			}
		}

		/// <summary>
		/// 后台折扣
		/// </summary>
		public int BackDiscount {
			// Promotion discount read from SalePromotion entries, or from backDiscount while the
			// list is empty.
			get {
				int i = 0;
				if(DiscountBillList != null && DiscountBillList.Count > 0) {
					foreach(GoodsDiscountBill bill in DiscountBillList) {
						if(bill.DiscountType == (int)DiscountBillBusiType.SalePromotion) {
							i = i + bill.DiscountMoney;
						}
					}
				} else {
					i = backDiscount;
				}

				return i;
			}
			// Same ZTCX mirroring as FrontDiscount, on SalePromotion entries: zero removes them,
			// and a non-zero value overwrites each one or appends one entry when none exists.
			set {
				#region //进行ZTCX特殊处理
				backDiscount = value;
				string ZTCX = ConfigurationManager.AppSettings["ZTCX"];
				if(!string.IsNullOrEmpty(ZTCX) && ZTCX.ToUpper() == "Y") {
					if(backDiscount == 0) {
						if(DiscountBillList != null && DiscountBillList.Count > 0) {
							//原则上只会有一条， 应该不用回着删，这样写是因为后面会加多条,而且删之前要判断，性能上不是非常的高。
							for(int i = (DiscountBillList.Count - 1); i >= 0; i--) {
								if(DiscountBillList[i].DiscountType == (int)DiscountBillBusiType.SalePromotion) {
									DiscountBillList.Remove(DiscountBillList[i]);
								}
							}
						}
					} else {
						bool hasDel = false;
						if(DiscountBillList != null && DiscountBillList.Count > 0) {
							//原则上只会有一条， 应该不用回着删，这样写是因为后面会加多条,而且删之前要判断，性能上不是非常的高。
							for(int i = DiscountBillList.Count - 1; i >= 0; i--) {
								if(DiscountBillList[i].DiscountType == (int)DiscountBillBusiType.SalePromotion) {
									DiscountBillList[i].DiscountMoney = backDiscount;
									hasDel = true;
								}
							}
						}

						if(!hasDel) {
							if(DiscountBillList == null) {
								DiscountBillList = new List<GoodsDiscountBill>();
							}
							GoodsDiscountBill bill = new GoodsDiscountBill();
							bill.DiscountMoney = backDiscount;
							bill.DiscountType = (int)DiscountBillBusiType.SalePromotion;
							DiscountBillList.Add(bill);
						}
					}
				}

				#endregion
			}
		}

		/// <summary>
		/// 整单使用的会员卡折扣
		/// </summary>
		public int MemberDiscount {
			// Member entries summed, or memberDiscount while the list is empty.
			get {
				int i = 0;
				if(DiscountBillList != null && DiscountBillList.Count > 0) {
					foreach(GoodsDiscountBill bill in DiscountBillList) {
						if(bill.DiscountType == (int)DiscountBillBusiType.Member) {
							i = i + bill.DiscountMoney;
						}
					}
				} else {
					i = memberDiscount;
				}

				return i;
			}
			// Mirrors into Member entries under ZTCX, as FrontDiscount does. ClearDiscount sets
			// this to 0, which also removes those entries.
			set {
				#region //进行ZTCX特殊处理
				memberDiscount = value;
				string ZTCX = ConfigurationManager.AppSettings["ZTCX"];
				if(!string.IsNullOrEmpty(ZTCX) && ZTCX.ToUpper() == "Y") {
					if(memberDiscount == 0) {
						if(DiscountBillList != null && DiscountBillList.Count > 0) {
							//原则上只会有一条， 应该不用回着删，这样写是因为后面会加多条,而且删之前要判断，性能上不是非常的高。
							for(int i = (DiscountBillList.Count - 1); i >= 0; i--) {
								if(DiscountBillList[i].DiscountType == (int)DiscountBillBusiType.Member) {
									DiscountBillList.Remove(DiscountBillList[i]);
								}
							}
						}
					} else {
						bool hasDel = false;
						if(DiscountBillList != null && DiscountBillList.Count > 0) {
							//原则上只会有一条， 应该不用回着删，这样写是因为后面会加多条,而且删之前要判断，性能上不是非常的高。
							for(int i = DiscountBillList.Count - 1; i >= 0; i--) {
								if(DiscountBillList[i].DiscountType == (int)DiscountBillBusiType.Member) {
									DiscountBillList[i].DiscountMoney = memberDiscount;
									hasDel = true;
								}
							}
						}

						if(!hasDel) {
							if(DiscountBillList == null) {
								DiscountBillList = new List<GoodsDiscountBill>();
							}
							GoodsDiscountBill bill = new GoodsDiscountBill();
							bill.DiscountMoney = memberDiscount;
							bill.DiscountType = (int)DiscountBillBusiType.Member;
							DiscountBillList.Add(bill);
						}
					}
				}

				#endregion
			}
		}

		/// <summary>
		/// 售价减价折扣
		/// </summary>  
		public int DecreaseDiscount {
			// DecreasePrice entries summed, falling back to decreaseDiscount.
			get {
				int i = 0;
				if(DiscountBillList != null && DiscountBillList.Count > 0) {
					foreach(GoodsDiscountBill bill in DiscountBillList) {
						if(bill.DiscountType == (int)DiscountBillBusiType.DecreasePrice) {
							i = i + bill.DiscountMoney;
						}
					}
				} else {
					i = decreaseDiscount;
				}

				return i;
			}
			// ZTCX mirroring onto DecreasePrice entries, following the FrontDiscount setter step
			// for step.
			set {
				#region //进行ZTCX特殊处理
				decreaseDiscount = value;
				string ZTCX = ConfigurationManager.AppSettings["ZTCX"];
				if(!string.IsNullOrEmpty(ZTCX) && ZTCX.ToUpper() == "Y") {
					if(decreaseDiscount == 0) {
						if(DiscountBillList != null && DiscountBillList.Count > 0) {
							//原则上只会有一条， 应该不用回着删，这样写是因为后面会加多条,而且删之前要判断，性能上不是非常的高。
							for(int i = (DiscountBillList.Count - 1); i >= 0; i--) {
								if(DiscountBillList[i].DiscountType == (int)DiscountBillBusiType.DecreasePrice) {
									DiscountBillList.Remove(DiscountBillList[i]);
								}
							}
						}
					} else {
						bool hasDel = false;
						if(DiscountBillList != null && DiscountBillList.Count > 0) {
							//原则上只会有一条， 应该不用回着删，这样写是因为后面会加多条,而且删之前要判断，性能上不是非常的高。
							for(int i = DiscountBillList.Count - 1; i >= 0; i--) {
								if(DiscountBillList[i].DiscountType == (int)DiscountBillBusiType.DecreasePrice) {
									DiscountBillList[i].DiscountMoney = decreaseDiscount;
									hasDel = true;
								}
							}
						}

						if(!hasDel) {
							if(DiscountBillList == null) {
								DiscountBillList = new List<GoodsDiscountBill>();
							}
							GoodsDiscountBill bill = new GoodsDiscountBill();
							bill.DiscountMoney = decreaseDiscount;
							bill.DiscountType = (int)DiscountBillBusiType.DecreasePrice;
							DiscountBillList.Add(bill);
						}
					}
				}

				#endregion
			}
		}

		/// <summary>
		/// 改价
		/// </summary>
		public int ChangeDiscount {
			// ChangePrice entries summed, falling back to changeDiscount.
			get {
				int i = 0;
				if(DiscountBillList != null && DiscountBillList.Count > 0) {
					foreach(GoodsDiscountBill bill in DiscountBillList) {
						if(bill.DiscountType == (int)DiscountBillBusiType.ChangePrice) {
							i = i + bill.DiscountMoney;
						}
					}
				} else {
					i = changeDiscount;
				}

				return i;
			}
			// ZTCX mirroring onto ChangePrice entries; with the setting off, only changeDiscount
			// changes.
			set {
				#region //进行ZTCX特殊处理
				changeDiscount = value;
				string ZTCX = ConfigurationManager.AppSettings["ZTCX"];
				if(!string.IsNullOrEmpty(ZTCX) && ZTCX.ToUpper() == "Y") {
					if(changeDiscount == 0) {
						if(DiscountBillList != null && DiscountBillList.Count > 0) {
							//原则上只会有一条， 应该不用回着删，这样写是因为后面会加多条,而且删之前要判断，性能上不是非常的高。
							for(int i = (DiscountBillList.Count - 1); i >= 0; i--) {
								if(DiscountBillList[i].DiscountType == (int)DiscountBillBusiType.ChangePrice) {
									DiscountBillList.Remove(DiscountBillList[i]);
								}
							}
						}
					} else {
						bool hasDel = false;
						if(DiscountBillList != null && DiscountBillList.Count > 0) {
							//原则上只会有一条， 应该不用回着删，这样写是因为后面会加多条,而且删之前要判断，性能上不是非常的高。
							for(int i = DiscountBillList.Count - 1; i >= 0; i--) {
								if(DiscountBillList[i].DiscountType == (int)DiscountBillBusiType.ChangePrice) {
									DiscountBillList[i].DiscountMoney = changeDiscount;
									hasDel = true;
								}
							}
						}

						if(!hasDel) {
							if(DiscountBillList == null) {
								DiscountBillList = new List<GoodsDiscountBill>();
							}
							GoodsDiscountBill bill = new GoodsDiscountBill();
							bill.DiscountMoney = changeDiscount;
							bill.DiscountType = (int)DiscountBillBusiType.ChangePrice;
							DiscountBillList.Add(bill);
						}
					}
				}

				#endregion
			}
		}

		/// <summary>
		/// Plain field with no DiscountBillList entry. It is not part of the Discount total and is
		/// not reset by ClearDiscount.
		/// </summary>
		public int DiscoaddDiscount {
			get {
				return discoaddDiscount;
			}
			set {
				discoaddDiscount = value;
			}
		}

		/// <summary>
		/// 加收金额
		/// </summary>    
		public int JiaslbDiscount {
			// Plain field like DiscoaddDiscount: not list-backed, not counted in Discount, and not
			// reset by ClearDiscount.
			get {
				return jiaslbDiscount;
			}
			set {
				jiaslbDiscount = value;
			}
		}

		/// <summary>
		/// 导购优惠
		/// </summary>
		public int TourGuideDiscount {
			// DaoGou entries summed, falling back to tourGuideDiscount.
			get {
				int i = 0;
				if(DiscountBillList != null && DiscountBillList.Count > 0) {
					foreach(GoodsDiscountBill bill in DiscountBillList) {
						if(bill.DiscountType == (int)DiscountBillBusiType.DaoGou) {
							i = i + bill.DiscountMoney;
						}
					}
				} else {
					i = tourGuideDiscount;
				}

				return i;
			}
			// ZTCX mirroring onto DaoGou entries. ClearDiscount does not call this setter, so
			// tourGuideDiscount survives a clear, and the getter returns it once the list is
			// empty.
			set {
				#region //进行ZTCX特殊处理
				tourGuideDiscount = value;
				string ZTCX = ConfigurationManager.AppSettings["ZTCX"];
				if(!string.IsNullOrEmpty(ZTCX) && ZTCX.ToUpper() == "Y") {
					if(tourGuideDiscount == 0) {
						if(DiscountBillList != null && DiscountBillList.Count > 0) {
							//原则上只会有一条， 应该不用回着删，这样写是因为后面会加多条,而且删之前要判断，性能上不是非常的高。
							for(int i = (DiscountBillList.Count - 1); i >= 0; i--) {
								if(DiscountBillList[i].DiscountType == (int)DiscountBillBusiType.DaoGou) {
									DiscountBillList.Remove(DiscountBillList[i]);
								}
							}
						}
					} else {
						bool hasDel = false;
						if(DiscountBillList != null && DiscountBillList.Count > 0) {
							//原则上只会有一条， 应该不用回着删，这样写是因为后面会加多条,而且删之前要判断，性能上不是非常的高。
							for(int i = DiscountBillList.Count - 1; i >= 0; i--) {
								if(DiscountBillList[i].DiscountType == (int)DiscountBillBusiType.DaoGou) {
									DiscountBillList[i].DiscountMoney = tourGuideDiscount;
									hasDel = true;
								}
							}
						}

						if(!hasDel) {
							if(DiscountBillList == null) {
								DiscountBillList = new List<GoodsDiscountBill>();
							}
							GoodsDiscountBill bill = new GoodsDiscountBill();
							bill.DiscountMoney = tourGuideDiscount;
							bill.DiscountType = (int)DiscountBillBusiType.DaoGou;
							DiscountBillList.Add(bill);
						}
					}
				}

				#endregion
			}
		}

		/// <summary>
		/// 优惠券优惠
		/// </summary>
		public int DiscountCouponDiscount {
			// YHQDiscount entries summed, falling back to discountCouponDiscount. This is separate
			// from YHQKMoney, which is a plain field.
			get {
				int i = 0;
				if(DiscountBillList != null && DiscountBillList.Count > 0) {
					foreach(GoodsDiscountBill bill in DiscountBillList) {
						if(bill.DiscountType == (int)DiscountBillBusiType.YHQDiscount) {
							i = i + bill.DiscountMoney;
						}
					}
				} else {
					i = discountCouponDiscount;
				}

				return i;
			}
			// ZTCX mirroring onto YHQDiscount entries, with the same rule: zero removes entries,
			// and a non-zero value updates them or appends one.
			set {
				#region //进行ZTCX特殊处理
				discountCouponDiscount = value;
				string ZTCX = ConfigurationManager.AppSettings["ZTCX"];
				if(!string.IsNullOrEmpty(ZTCX) && ZTCX.ToUpper() == "Y") {
					if(discountCouponDiscount == 0) {
						if(DiscountBillList != null && DiscountBillList.Count > 0) {
							//原则上只会有一条， 应该不用回着删，这样写是因为后面会加多条,而且删之前要判断，性能上不是非常的高。
							for(int i = (DiscountBillList.Count - 1); i >= 0; i--) {
								if(DiscountBillList[i].DiscountType == (int)DiscountBillBusiType.YHQDiscount) {
									DiscountBillList.Remove(DiscountBillList[i]);
								}
							}
						}
					} else {
						bool hasDel = false;
						if(DiscountBillList != null && DiscountBillList.Count > 0) {
							//原则上只会有一条， 应该不用回着删，这样写是因为后面会加多条,而且删之前要判断，性能上不是非常的高。
							for(int i = DiscountBillList.Count - 1; i >= 0; i--) {
								if(DiscountBillList[i].DiscountType == (int)DiscountBillBusiType.YHQDiscount) {
									DiscountBillList[i].DiscountMoney = discountCouponDiscount;
									hasDel = true;
								}
							}
						}

						if(!hasDel) {
							if(DiscountBillList == null) {
								DiscountBillList = new List<GoodsDiscountBill>();
							}
							GoodsDiscountBill bill = new GoodsDiscountBill();
							bill.DiscountMoney = discountCouponDiscount;
							bill.DiscountType = (int)DiscountBillBusiType.YHQDiscount;
							DiscountBillList.Add(bill);
						}
					}
				}

				#endregion
			}
		}

		/// <summary>
		/// 团购优惠
		/// </summary>
		public int GroupBuyDiscount {
			// GroupBuyDiscount entries summed, falling back to groupBuyDiscount.
			get {
				int i = 0;
				if(DiscountBillList != null && DiscountBillList.Count > 0) {
					foreach(GoodsDiscountBill bill in DiscountBillList) {
						if(bill.DiscountType == (int)DiscountBillBusiType.GroupBuyDiscount) {
							i = i + bill.DiscountMoney;
						}
					}
				} else {
					i = groupBuyDiscount;
				}

				return i;
			}
			// ZTCX mirroring onto GroupBuyDiscount entries. ClearDiscount leaves groupBuyDiscount
			// untouched, so the value returns through the fallback after a clear.
			set {
				#region //进行ZTCX特殊处理
				groupBuyDiscount = value;
				string ZTCX = ConfigurationManager.AppSettings["ZTCX"];
				if(!string.IsNullOrEmpty(ZTCX) && ZTCX.ToUpper() == "Y") {
					if(groupBuyDiscount == 0) {
						if(DiscountBillList != null && DiscountBillList.Count > 0) {
							//原则上只会有一条， 应该不用回着删，这样写是因为后面会加多条,而且删之前要判断，性能上不是非常的高。
							for(int i = (DiscountBillList.Count - 1); i >= 0; i--) {
								if(DiscountBillList[i].DiscountType == (int)DiscountBillBusiType.GroupBuyDiscount) {
									DiscountBillList.Remove(DiscountBillList[i]);
								}
							}
						}
					} else {
						bool hasDel = false;
						if(DiscountBillList != null && DiscountBillList.Count > 0) {
							//原则上只会有一条， 应该不用回着删，这样写是因为后面会加多条,而且删之前要判断，性能上不是非常的高。
							for(int i = DiscountBillList.Count - 1; i >= 0; i--) {
								if(DiscountBillList[i].DiscountType == (int)DiscountBillBusiType.GroupBuyDiscount) {
									DiscountBillList[i].DiscountMoney = groupBuyDiscount;
									hasDel = true;
								}
							}
						}

						if(!hasDel) {
							if(DiscountBillList == null) {
								DiscountBillList = new List<GoodsDiscountBill>();
							}
							GoodsDiscountBill bill = new GoodsDiscountBill();
							bill.DiscountMoney = groupBuyDiscount;
							bill.DiscountType = (int)DiscountBillBusiType.GroupBuyDiscount;
							DiscountBillList.Add(bill);
						}
					}
				}

				#endregion
			}
		}

		/// <summary>
		/// 优惠券折扣金额
		/// </summary> 
		public int YHQKMoney {
			// Plain value kept outside DiscountBillList; neither Discount nor PreferentialMoney
			// reads it.
			get {
				return yhqkAmount;
			}
			set {
				yhqkAmount = value;
			}
		}

		/// <summary>
		/// 减价优惠
		/// </summary>
		public int DecreasePreferential {
			// YouHuiJe entries summed, falling back to decreasePreferential. These entries are the
			// one type the Discount getter skips; they reach PreferentialMoney instead.
			get {
				int i = 0;
				if(DiscountBillList != null && DiscountBillList.Count > 0) {
					foreach(GoodsDiscountBill bill in DiscountBillList) {
						if(bill.DiscountType == (int)DiscountBillBusiType.YouHuiJe) {
							i = i + bill.DiscountMoney;
						}
					}
				} else {
					i = decreasePreferential;
				}

				return i;
			}
			// ZTCX mirroring onto YouHuiJe entries. Because ClearDiscount never calls this setter,
			// its field keeps its value through a clear.
			set {
				#region //进行ZTCX特殊处理
				decreasePreferential = value;
				string ZTCX = ConfigurationManager.AppSettings["ZTCX"];
				if(!string.IsNullOrEmpty(ZTCX) && ZTCX.ToUpper() == "Y") {
					if(decreasePreferential == 0) {
						if(DiscountBillList != null && DiscountBillList.Count > 0) {
							//原则上只会有一条， 应该不用回着删，这样写是因为后面会加多条,而且删之前要判断，性能上不是非常的高。
							for(int i = (DiscountBillList.Count - 1); i >= 0; i--) {
								if(DiscountBillList[i].DiscountType == (int)DiscountBillBusiType.YouHuiJe) {
									DiscountBillList.Remove(DiscountBillList[i]);
								}
							}
						}
					} else {
						bool hasDel = false;
						if(DiscountBillList != null && DiscountBillList.Count > 0) {
							//原则上只会有一条， 应该不用回着删，这样写是因为后面会加多条,而且删之前要判断，性能上不是非常的高。
							for(int i = DiscountBillList.Count - 1; i >= 0; i--) {
								if(DiscountBillList[i].DiscountType == (int)DiscountBillBusiType.YouHuiJe) {
									DiscountBillList[i].DiscountMoney = decreasePreferential;
									hasDel = true;
								}
							}
						}

						if(!hasDel) {
							if(DiscountBillList == null) {
								DiscountBillList = new List<GoodsDiscountBill>();
							}
							GoodsDiscountBill bill = new GoodsDiscountBill();
							bill.DiscountMoney = decreasePreferential;
							bill.DiscountType = (int)DiscountBillBusiType.YouHuiJe;
							DiscountBillList.Add(bill);
						}
					}
				}

				#endregion
			}
		}

		public int ShopId {
			get {
				return shopId;
			}
			set {
				shopId = value;
			}
		}

		public int DiscountBillId {
			get {
				return discountBillId;
			}
			set {
				discountBillId = value;
			}
		}

		public int DiscountBillInx {
			get {
				return discountBillInx;
			}
			set {
				discountBillInx = value;
			}
		}

		public double DiscountCount {
			get {
				return discountCount;
			}
			set {
				discountCount = value;
			}
		}

		public int IHsfs {
			get {
				return iHsfs;
			}
			set {
				iHsfs = value;
			}
		}

		public bool BLimitSell {
			get {
				return bLimitSell;
			}
			set {
				bLimitSell = value;
			}
		}

		public int IRefNo_ZK {
			get {
				return iRefNo_ZK;
			}
			set {
				iRefNo_ZK = value;
			}
		}

		public int IRefNo_MJ {
			get {
				return iRefNo_MJ;
			}
			set {
				iRefNo_MJ = value;
			}
		}

		public int IRefNo_HY {
			get {
				return iRefNo_HY;
			}
			set {
				iRefNo_HY = value;
			}
		}

		public int IRefNo_JS {
			get {
				return iRefNo_JS;
			}
			set {
				iRefNo_JS = value;
			}
		}

		public int MobileBillId {
			get {
				return mobileBillId;
			}
			set {
				mobileBillId = value;
			}
		}

		public int MobileGoodsInx {
			get {
				return mobileGoodsInx;
			}
			set {
				mobileGoodsInx = value;
			}
		}

		public string PersonCode {
			get {
				return yyyPersonCode;
			}
			set {
				yyyPersonCode = value;
			}
		}

		public int PersonId {
			get {
				return yyyPersonId;
			}
			set {
				yyyPersonId = value;
			}
		}

		/// <summary>
		/// 总优惠=前台折扣+促销折扣+会员折扣+降价折扣+改价+优惠券折扣+导购折扣+前台特折+团购优惠+黄金工费优惠
		/// </summary>
		public int Discount {
			// The total sums every bill type except YouHuiJe, so a bill type added later is
			// counted automatically. The fallback adds up the named categories, including group
			// buy and gold processing, and leaves out reduction discounts. The setter stores
			// into a field that this getter never reads.
			get {
				int i = 0;
				if(DiscountBillList != null && DiscountBillList.Count > 0) {
					foreach(GoodsDiscountBill bill in DiscountBillList) {
						// Example: entries of FrontRate 30, SalePromotion 50 and YouHuiJe 20 give
						// a Discount of 80, while PreferentialMoney picks up the 20.
						if(bill.DiscountType != (int)DiscountBillBusiType.YouHuiJe) {
							i = i + bill.DiscountMoney;
						}
					}
				} else {
					// With the list empty, each of these getters returns its own field, so this is
					// the sum of the ten category fields. decreasePreferential is not among them.
					i = FrontDiscount + BackDiscount + MemberDiscount + DecreaseDiscount + ChangeDiscount + DiscountCouponDiscount + TourGuideDiscount + FrontDiscount_TS + GroupBuyDiscount + GoldProcessingDiscount; //这个是合计
				}

				return i;
			}
			set {
				discount = value;
			}
		}

		/// <summary>
		/// 单号的奇偶性 1,1:odd;2:even
		/// </summary> 
		public int OddEven {
			get {
				return oddEven;
			}
			set {
				oddEven = value;
			}
		}

		/// <summary>
		/// Plain value, not mirrored into DiscountBillList; within this class only
		/// PreferentialMoney reads it.
		/// </summary>
		public int Preferential_NOMD { get => preferential_NOMD; set => preferential_NOMD = value; }

		public double Cent {
			get {
				return cent;
			}
			set {
				cent = value;
			}
		}

		public double HasedRefundCount { get { return hasedRefundCount; } set { hasedRefundCount = value; } }

		public string Stamp {
			get {
				return stamp;
			}
			set {
				stamp = value;
			}
		}

		public int SelectStatus {
			get { return selectStatus; }
			set { selectStatus = value; }
		}

		public string Remark { get => remark; set => remark = value; }
		public string Spgg { get => spgg; set => spgg = value; }
		public string Sphh { get => sphh; set => sphh = value; }
		public string Sphs { get => sphs; set => sphs = value; }

		public string PromotionGoodsbj {
			get {
				return promotionGoodsbj;
			}
			set {
				promotionGoodsbj = value;
			}
		}

		public string Cxdbh { get => cxdbh; set => cxdbh = value; }
		public string Cxfaid { get => cxfaid; set => cxfaid = value; }
		public string Cxfaxh { get => cxfaxh; set => cxfaxh = value; }

		public int SubTicktInx_old {
			get {
				return subTicktInx_old;
			}
			set {
				subTicktInx_old = value;
			}
		}

		public int SubGoodsInx_old {
			get {
				return subGoodsInx_old;
			}
			set {
				subGoodsInx_old = value;
			}
		}

		public float Ms_sl { get => ms_sl; set => ms_sl = value; }
		public string Ms_spdl { get => ms_spdl; set => ms_spdl = value; }

		public string Ms_spxl { get => ms_spxl; set => ms_spxl = value; }
		public string Ecode { get => ecode; set => ecode = value; }
		public int Free_spbj { get => free_spbj; set => free_spbj = value; }
		public int TaxAmount { get => taxAmount; set => taxAmount = value; }
		public int Xsje_FreeTax { get => xsje_FreeTax; set => xsje_FreeTax = value; }
		public int Taxed { get => taxed; set => taxed = value; }
		public int TaxedButFree { get => taxedButFree; set => taxedButFree = value; }
		public int Ms_wsjg { get => ms_wsjg; set => ms_wsjg = value; }
		public int TaxFreeAmount { get => taxFreeAmount; set => taxFreeAmount = value; }
		public int TaxFreeAmount_TaxedProduct { get => taxFreeAmount_TaxedProduct; set => taxFreeAmount_TaxedProduct = value; }
		public double Weight { get => weight; set => weight = value; }
		public double Outcount { get => outcount; set => outcount = value; }
		public int Used_lb { get => used_lb; set => used_lb = value; }
		public int Nocalculatetax { get => nocalculatetax; set => nocalculatetax = value; }

		public int Xsje_after_xg {
			get {

				int value = 0;
				// Net line amount minus the refunded share, in the proportion Outcount /
				// SaleCount. Example: SaleMoney 1000, Discount 100, SaleCount 3 and Outcount 1
				// give 900 - 900 / 3 * 1 = 600 before RoundMoney. The division is in double, so a
				// SaleCount of 0 does not throw but yields an infinite or NaN value, which is
				// handed to RoundMoney.
				value = CommonUtils.RoundMoney(this.SaleMoney - this.Discount - (this.SaleMoney - this.Discount) / this.SaleCount * this.Outcount);
				return value;

			}
			// Stores into xsje_after_xg, which the getter does not read, so a set value is never
			// returned.
			set { xsje_after_xg = value; }
		}

		public float Freetax_count { get => freetax_count; set => freetax_count = value; }

		public float Tax_count { get => tax_count; set => tax_count = value; }

		public int ActPrice {
			get {

				int value = 0;
				// Net amount per unit after every discount except YouHuiJe. Example: SaleMoney
				// 1000, Discount 100 and saleCount 3 give 300; with saleCount 4 the result is 225.
				// A zero saleCount produces an infinite or NaN double passed to RoundMoney rather
				// than an exception.
				value = CommonUtils.RoundMoney((this.SaleMoney - this.Discount) / this.saleCount);
				return value;
			}
			// Stores into actPrice only; reads always go through the computation above.
			set { actPrice = value; }
		}//实际成交单价=（销售金额-优惠金额）/销售数量

		public int IsSuit { get => isSuit; set => isSuit = value; }
		public int Free_tzjs { get => free_tzjs; set => free_tzjs = value; }
		public string Ms_xlmc { get => ms_xlmc; set => ms_xlmc = value; }

		public string PackageNo {
			get {
				return packageNo;
			}
			set {
				packageNo = value;
			}
		}

		public string Xsdd_jlbh {
			get {
				return xsdd_jlbh;
			}
			set {
				xsdd_jlbh = value;
			}
		}

		public int Spjx {
			get {
				return spjx;
			}
			set {
				spjx = value;
			}
		}

		public int Price_WB { get => price_WB; set => price_WB = value; }
		public int ProcessingFee { get => processingFee; set => processingFee = value; }
		public int ProcessingFee_WB { get => processingFee_WB; set => processingFee_WB = value; }
		public double CurrencyRate { get => currencyRate; set => currencyRate = value; }
		public int Dj_Gold { get => dj_Gold; set => dj_Gold = value; }
		public double Weight_Gold { get => weight_Gold; set => weight_Gold = value; }

		/// <summary>
		/// 黄金工费优惠,记得测试单种满减和多种满减
		/// </summary>    
		public int GoldProcessingDiscount {
			get {
				// When the list holds anything, the result comes from the list alone, so a list
				// without a matching entry gives 0, not goldProcessingDiscount.
				if(DiscountBillList.Count > 0) {
					int PreferentialMoney = 0;
					foreach(GoodsDiscountBill bill in DiscountBillList) {
						// Matches DiscountType 22 directly rather than through
						// DiscountBillBusiType, and takes only the first such entry. The break
						// means a second entry with type 22 is not added, unlike the summing
						// getters.
						if(bill.DiscountType == 22) {
							PreferentialMoney = bill.DiscountMoney;
							break;
						}
					}
					return PreferentialMoney;
				} else {
					return goldProcessingDiscount;
				}

			}
			// Only stores the field and never touches DiscountBillList, whatever ZTCX holds, so
			// while the list has entries a set value is not seen by the getter.
			set { goldProcessingDiscount = value; }
		}

		/// <summary>
		/// 清除折扣，订单明细折扣更新使用
		/// </summary>
		/// <param name="ClearFrontDiscount"></param>
		/// <returns></returns>
		public int ClearDiscount(bool ClearFrontDiscount = false) {
			// The two front discounts are reset only on request, through their setters. With
			// ClearFrontDiscount false, their fields keep their values and become what the getters
			// return once the list is cleared below.
			if(ClearFrontDiscount) {
				FrontDiscount_TS = 0;
				FrontDiscount = 0;
			}
			// Each setter zeroes its field and, under ZTCX, removes that category's entries. The
			// entries would be gone after the Clear anyway, but the fields must be reset because
			// the getters fall back to them.
			BackDiscount = 0;
			MemberDiscount = 0;
			DecreaseDiscount = 0;
			ChangeDiscount = 0;

			if(DiscountBillList != null) {
				// Emptying the list switches every category getter back to field mode. Categories
				// whose setters are not called here then report their stored field values: tour
				// guide, coupon, group buy, YouHuiJe, gold processing, and the front discounts
				// when not requested.
				DiscountBillList.Clear();
			}
			// The return value is always 0 and says nothing about what was cleared.
			return 0;
		}

		public int HTH { get; set; }

		public object Clone() {
			// MemberwiseClone makes a shallow copy, so DiscountBillList and its bills are copied
			// on their own: changing or clearing the clone's discounts leaves the source's alone.
			// The other bill lists and bill objects are still shared with the source.
			Goods g = (Goods)this.MemberwiseClone();// Clone Shallow
			g.DiscountBillList = JsonHelper.FromJson<List<GoodsDiscountBill>>(JsonHelper.ToJson(DiscountBillList));
			return g;
		}
	}
}
