/*
 * Holds one sales ticket: header values such as terminal, record number, times and status flags,
 * plus lists of goods lines, payments, sales staff, coupons, lottery entries and delivery data.
 * Most members are plain pass-through properties. The Total and count properties instead walk
 * GoodsList or the pay list on every read, so they always reflect the lists as they currently
 * stand and nothing is cached. TotalTaxMoney and TotalDiscount also accept a stored value, but
 * they only return it while GoodsList is null or empty. The constructor gives deliveryType and
 * selfShopId non-zero starting values.
 */
using CommonService.CrmData;
using CommonService.PubData;
using CrmService.Data;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Security.Cryptography;
using System.ServiceModel;
using System.Timers;
using System.Web.Configuration;

namespace OrderService.Data
{
    public class TicketInfo
    {
        /// <summary>
        /// Reads 0 until a caller assigns a bill id; the constructor leaves it alone.
        /// </summary>
        private int crmServiceBillId = 0;
        private string storeCode;
        private string vellavanNo;//收款台机号	Varchar	是
        private long jlbh;//订单编号（vellavanNo_jlbh作为唯一标识）	Int	是
        private string orderNo;//CRM的线上订单号	Int	是
        private DateTime kssj;//开始时间	Datetime	 
        private DateTime jssj;
        private DateTime qxsj;
        private DateTime tjsj;
        private string mangerCardNo;//营业员编号	Varchar	 
        private string tourGuideCard_CXDDH;////领队卡，存促销订单号
        private string tourGuideCardNo;//导游编号
        private int saleMoney;//付款总金额	Int	是
        private int changeMoney;//找赎金额	Int	是
        private int totalDiscount;//优惠总金额	Int	是
        private string oldOrderNo;//退单原订单编号            
        private string oldVellavanNo;
        private long oldJlbh;
        private int ddly;//订单来源	Int,对应退货单上面的销售组织
        private int jylx;//订单类型，1：卖货单 -1：退货单	Int	是
        private int orderFunction = 0;//订单功能,0:正常收银小票，1：补差价订单
        private int status;//4：店铺打印         
        private int djdstatus;//代交单状态：1-即将取货，2-已取货 3-退货
        private double jyjf;//交易积分	Double	是    
        private bool offline = false;//线上小票:false；线下小票:true	Bool	是    
        private int skyid;//收款员                
        private int smg_hyid;
        private string phone;
        private bool needVipToOfferCoupon;//网上商城前台需要crm发送奖励券的提示数据
        private bool isneedBuyCent = false;
        private bool isNeedVipBackVoucher = false;//网上商城前台如果不要券，通过此字段来匹配crm通知tocrm
        private bool islottery = false;//标识是否为抽奖小票
        private string needBuyCent;
        private string needReturnCent;
        private string buyMoney;
        private int transportFee;//运费
        private int deliveryType;//配送方式
        private int deliveryStatus;//配送状态
        private int selfShopId;//自提门店
        private string remark;
        private string oldjzrq;//原始小票结账日期
        private string jzrq;//小票结账日期 格式：2022-01-01
        private string dzrq;
        private int total_Freetax;//此单中总的免税金额
        private int totalTaxMoney;//总的征税金额
        private int total_Skje_Except_YHQ_CZK;//除去（优惠券，储值卡）外的所有支付金额
        private int flag = 0; //flag：0 为正常，1 为延退，2 为补差价
        private int freeTax_BJ = 0;//含烟无限免
        private bool returnTax = false;//含烟无限免
        private bool pickUpStatus = false;
        private bool checkCrm = false;//true: 联机状态
        private int tableId;
        private int mealsCount;
        private string tjrCode;
        private string xshth;
        private string parentOrderno;
        private int crmOnline = 0;
        private int invoiceAmount;
        private string parm1;
        private VipCard vip;
        /// <summary>
        /// All list fields start null; the computed totals test for null before iterating, but code
        /// that uses the plain list properties directly must check for null itself.
        /// </summary>
        private List<Goods> goodsList;
        private List<TicketPayItem> payList;
        private List<TicketPayItem> djdPayInfoList;
        private List<ShopEmployeeInfo> salerInfoList;//营业员
        private Person skyInfo;
        private List<SaleMoneyLeftWhenPromCalc> waitOfferCouponList;//要给的优惠券
        private List<OfferCoupon> offerCouponList;//已给的优惠券
        private List<LottoItem> lottosList;//抽奖小票
        private List<OfferBackCoupon> offerBackCouponList;//已奖励的奖励券
        private List<CouponPayback> couponPaybackList;//已奖励的抵用券
        private OrderIdentityInfo passengerInfo;
        private OrderDeliveryInfo deliveryInfo;
        private List<GoodsPamentData> goodsPamentDataList;
        private List<DELIVERYITEM> deliveryList = null;

        /// <summary>
        /// Gives deliveryType -2 and selfShopId -1, values that differ from the int default 0, so
        /// an untouched ticket can be told apart from one whose fields were set to 0. remark starts
        /// as an empty string instead of null, so it can be compared or appended without a null
        /// check.
        /// </summary>
        public TicketInfo()
        {
            deliveryType = -2;
            selfShopId = -1;
            transportFee = 0;
            remark = "";
            crmOnline = 0;
        }
        public string Oldjzrq { get => oldjzrq; set => oldjzrq = value; }
        public string Jzrq { get => jzrq; set => jzrq = value; }
        public string VellavanNo { get => vellavanNo; set => vellavanNo = value; }
        public long Jlbh { get => jlbh; set => jlbh = value; }
        public string OrderNo { get => orderNo; set => orderNo = value; }
        public DateTime KSSJ { get => kssj; set => kssj = value; }
        public string MangerCardNo { get => mangerCardNo; set => mangerCardNo = value; }

        /// <summary>
        /// Sums SaleMoney over every goods line on each read; returns 0 when GoodsList is null or
        /// empty. Example: lines with SaleMoney 1200 and 800 give 2000. TransportFee is not added
        /// here.
        /// </summary>
        public int TotalMoney
        {
            get
            {
                int totalMoney = 0;
                if (GoodsList != null && GoodsList.Count > 0)
                {
                    foreach (Goods item in GoodsList)
                    {
                        totalMoney += item.SaleMoney;
                    }
                    return totalMoney; ;
                }
                return totalMoney;
            }
        }

        /// <summary>
        /// Uses the same walk as TotalMoney but over PreferentialMoney; returns 0 when there are no
        /// lines.
        /// </summary>
        public int TotalPreferentialMoney
        {
            get
            {
                int totalPreferentialMoney = 0;
                if (GoodsList != null && GoodsList.Count > 0)
                {
                    foreach (Goods item in GoodsList)
                    {
                        totalPreferentialMoney += item.PreferentialMoney;
                    }
                    return totalPreferentialMoney;
                }
                return totalPreferentialMoney;
            }
        }

        /// <summary>
        /// When goods are present, the getter sums TaxAmount and ignores the stored totalTaxMoney;
        /// only a null or empty GoodsList makes it return what the setter stored. Example: with 500
        /// stored and lines taxed 30 and 20, it reads 50; clear GoodsList and it reads 500.
        /// </summary>
        public int TotalTaxMoney
        {
            get
            {
                int total = 0;
                if (GoodsList != null && GoodsList.Count > 0)
                {
                    foreach (Goods item in GoodsList)
                    {
                        total += item.TaxAmount;
                    }
                    return total;
                }
                return totalTaxMoney;
            }
            // While GoodsList has items, writing here has no visible effect on reads, because the
            // getter recomputes the total from the lines.
            set
            {
                totalTaxMoney = value;
            }
        }

        /// <summary>
        /// Sums Xsje_FreeTax over the goods lines and returns 0 when there are none. It has no
        /// setter and no stored fallback, and it is computed independently of the stored
        /// Total_Freetax property.
        /// </summary>
        public int MSPTotalMoney
        {
            get
            {
                int total = 0;
                if (GoodsList != null && GoodsList.Count > 0)
                {
                    foreach (Goods item in GoodsList)
                    {
                        total += item.Xsje_FreeTax;
                    }
                    return total;
                }
                else
                {
                    return total;
                }
            }
        }

        /// <summary>
        /// Counts only lines whose TaxAmount is non-zero. A line with BulkSpType above 0 adds 1
        /// regardless of its count, while other lines add Tax_count. Example: a taxed bulk line, a
        /// taxed line with Tax_count 3 and an untaxed line with Tax_count 5 give 4.
        /// </summary>
        public double ZSTotalCount
        {
            get
            {
                double total = 0;
                if (GoodsList != null && GoodsList.Count > 0)
                {
                    foreach (Goods item in GoodsList)
                    {
                        if (item.TaxAmount != 0)
                        {
                            if (item.BulkSpType > 0)
                                total += 1;
                            else
                                total += item.Tax_count;
                        }
                    }
                    return total;
                }
                return total;
            }
        }

        /// <summary>
        /// Counts every line whether taxed or not: BulkSpType above 0 adds 1, otherwise SaleCount
        /// is added. Example: one bulk line plus lines with SaleCount 2 and 3 give 6.
        /// </summary>
        public double TotalCount
        {
            get
            {
                double total = 0;
                if (GoodsList != null && GoodsList.Count > 0)
                {
                    foreach (Goods item in GoodsList)
                    {
                        if (item.BulkSpType > 0)
                            total += 1;
                        else
                            total += item.SaleCount;
                    }
                    return total;
                }
                return total;
            }
        }

        /// <summary>
        /// Follows the same pattern as TotalTaxMoney: with goods present it sums each line's
        /// Discount and ignores the stored totalDiscount. The value passed to the setter is
        /// returned only when GoodsList is null or empty.
        /// </summary>
        public int TotalDiscount
        {
            get
            {
                int total = 0;
                if (GoodsList != null && GoodsList.Count > 0)
                {
                    foreach (Goods item in GoodsList)
                    {
                        total += item.Discount;
                    }
                    return total;
                }
                return totalDiscount;
            }
            set
            {
                totalDiscount = value;
            }
        }

        /// <summary>
        /// Sums PayAmount over every entry in PayList, whatever its pay type; a null PayList gives
        /// 0 and so does an empty one. Compare Total_Skje_Except_YHQ_CZK, which skips some pay
        /// types.
        /// </summary>
        public int TotalSKJE
        {
            get
            {
                int skje = 0;
                if (PayList != null)
                {
                    foreach (var item in PayList)
                    {
                        skje += item.PayAmount;
                    }
                }
                return skje;
            }
        }



        /// <summary>
        /// 优惠券、促销单总金额
        /// </summary>
        public int TotalDecDiscount
        {
            // Sums DecreaseDiscount over the goods lines; returns 0 when GoodsList is null or
            // empty.
            get
            {
                int total = 0;
                if (GoodsList != null && GoodsList.Count > 0)
                {
                    foreach (Goods item in GoodsList)
                    {
                        total += item.DecreaseDiscount;
                    }
                    return total;
                }
                return total;
            }
        }

        public int TotalFrontDiscount
        {
            // Sums FrontDiscount per line and returns 0 with no lines; there is no stored value or
            // setter behind it.
            get
            {
                int totalFrontDisc = 0;
                if (GoodsList != null && GoodsList.Count > 0)
                {
                    foreach (Goods item in GoodsList)
                    {
                        totalFrontDisc += item.FrontDiscount;
                    }
                    return totalFrontDisc;
                }
                return totalFrontDisc;
            }
        }
        /// <summary>
        /// 优惠券、促销单总金额
        /// </summary>
        public int TotalDecPreferential
        {
            // Reads DecreasePreferential, whereas TotalDecDiscount reads DecreaseDiscount; returns
            // 0 when there are no goods.
            get
            {
                int total = 0;
                if (GoodsList != null && GoodsList.Count > 0)
                {
                    foreach (Goods item in GoodsList)
                    {
                        total += item.DecreasePreferential;
                    }
                    return total;
                }
                return total;
            }
        }

        public int ChangeMoney { get => changeMoney; set => changeMoney = value; }
        public string OldOrderNo { get => oldOrderNo; set => oldOrderNo = value; }
        public string StoreCode { get => storeCode; set => storeCode = value; }
        /// <summary>
        /// Assigning a new list changes every computed total on its next read, since none of them
        /// keep a cached value.
        /// </summary>
        public List<Goods> GoodsList { get => goodsList; set => goodsList = value; }
        /// <summary>
        /// TotalSKJE reads through this property while Total_Skje_Except_YHQ_CZK reads the payList
        /// field directly; both see the same list object.
        /// </summary>
        public List<TicketPayItem> PayList { get => payList; set => payList = value; }
        public int Skyid { get => skyid; set => skyid = value; }
        public List<ShopEmployeeInfo> SalerInfoList { get => salerInfoList; set => salerInfoList = value; }
        public VipCard Vip { get => vip; set => vip = value; }
        public int Ddly { get => ddly; set => ddly = value; }
        public int Jylx { get => jylx; set => jylx = value; }
        public int OrderFunction { get => orderFunction; set => orderFunction = value; }
        public int Status { get => status; set => status = value; }
        public double Jyjf { get => jyjf; set => jyjf = value; }
        public bool Offline { get => offline; set => offline = value; }
        public Person SKYInfo { get => skyInfo; set => skyInfo = value; }

        public int CrmServiceBillId { get => crmServiceBillId; set => crmServiceBillId = value; }
        public DateTime JSSJ { get => jssj; set => jssj = value; }
        public DateTime QXSJ { get => qxsj; set => qxsj = value; }
        public int SMG_hyid { get => smg_hyid; set => smg_hyid = value; }
        public List<OfferCoupon> OfferCouponList { get => offerCouponList; set => offerCouponList = value; }
        public List<SaleMoneyLeftWhenPromCalc> WaitOfferCouponList { get => waitOfferCouponList; set => waitOfferCouponList = value; }
        public List<LottoItem> LottosList { get => lottosList; set => lottosList = value; }
        public List<OfferBackCoupon> OfferBackCouponList { get => offerBackCouponList; set => offerBackCouponList = value; }
        public List<CouponPayback> CouponPaybackList { get => couponPaybackList; set => couponPaybackList = value; }
        /// <summary>
        /// Holds whatever callers store; TotalMoney is recomputed from the goods lines and is not
        /// tied to this value.
        /// </summary>
        public int SaleMoney { get => saleMoney; set => saleMoney = value; }
        public string Phone { get => phone; set => phone = value; }
        public bool NeedVipToOfferCoupon { get => needVipToOfferCoupon; set => needVipToOfferCoupon = value; }
        public bool IsNeedBuyCent { get => isneedBuyCent; set => isneedBuyCent = value; }
        public bool IsNeedVipBackVoucher { get => isNeedVipBackVoucher; set => isNeedVipBackVoucher = value; }

        public bool Islottery { get => islottery; set => islottery = value; }
        public string OldVellavanNo { get => oldVellavanNo; set => oldVellavanNo = value; }
        public long OldJlbh { get => oldJlbh; set => oldJlbh = value; }
        /// <summary>
        /// Not added into TotalMoney or any other total computed here.
        /// </summary>
        public int TransportFee { get => transportFee; set => transportFee = value; }
        public int DeliveryType { get => deliveryType; set => deliveryType = value; }
        public int DeliveryStatus { get => deliveryStatus; set => deliveryStatus = value; }
        public int SelfShopId { get => selfShopId; set => selfShopId = value; }
        public string Remark { get => remark; set => remark = value; }
        public int DJDstatus { get => djdstatus; set => djdstatus = value; }
        /// <summary>
        /// Holds whatever callers store; nothing here keeps it in step with MSPTotalMoney.
        /// </summary>
        public int Total_Freetax { get => total_Freetax; set => total_Freetax = value; }
        public OrderIdentityInfo PassengerInfo { get => passengerInfo; set => passengerInfo = value; }
        public DateTime TJSJ { get => tjsj; set => tjsj = value; }

        public int Total_Skje_Except_YHQ_CZK
        {
            // Adds PayAmount for each pay line except those whose PayType is Check, Card, Voucher,
            // VoucherDJQ or FrienSend, which the continue skips. Example: a Card payment of 3000
            // and a payment of 2000 of another type give 2000. A null or empty list gives 0.
            get
            {
                int total = 0;
                if (payList != null && payList.Count > 0)
                {
                    foreach (TicketPayItem tpi in payList)
                    {
                        if (tpi.PayType == (int)PayTypeEnum.Check || tpi.PayType == (int)PayTypeEnum.Card || tpi.PayType == (int)PayTypeEnum.Voucher || tpi.PayType == (int)PayTypeEnum.VoucherDJQ || tpi.PayType == (int)PayTypeEnum.FrienSend)
                        {
                            continue;
                        }
                        total += tpi.PayAmount;
                    }
                    return total; ;
                }
                return total;
            }
        }

        public string BuyMoney { get => buyMoney; set => buyMoney = value; }
        public string NeedBuyCent { get => needBuyCent; set => needBuyCent = value; }
        public string NeedReturnCent { get => needReturnCent; set => needReturnCent = value; }
        public int Flag { get => flag; set => flag = value; }
        public bool ReturnTax { get => returnTax; set => returnTax = value; }
        public bool PickUpStatus { get => pickUpStatus; set => pickUpStatus = value; }
        public string TourGuideCard_CXDDH { get => tourGuideCard_CXDDH; set => tourGuideCard_CXDDH = value; }
        public string TourGuideCardNo { get => tourGuideCardNo; set => tourGuideCardNo = value; }
        public OrderDeliveryInfo DeliveryInfo { get => deliveryInfo; set => deliveryInfo = value; }
        public int FreeTax_BJ { get => freeTax_BJ; set => freeTax_BJ = value; }
        public bool CheckCrm { get => checkCrm; set => checkCrm = value; }
        public List<GoodsPamentData> GoodsPamentDataList { get => goodsPamentDataList; set => goodsPamentDataList = value; }
        public int TableId { get => tableId; set => tableId = value; }
        public int MealsCount { get => mealsCount; set => mealsCount = value; }
        /// <summary>
        /// Starts null from its field initializer; callers must assign a list before adding to it.
        /// </summary>
        public List<DELIVERYITEM> DeliveryList { get => deliveryList; set => deliveryList = value; }
        public string TjrCode { get => tjrCode; set => tjrCode = value; }
        public string Xshth { get => xshth; set => xshth = value; }
        public string ParentOrderno { get => parentOrderno; set => parentOrderno = value; }
        public string Dzrq { get => dzrq; set => dzrq = value; }
        public int CrmOnline { get => crmOnline; set => crmOnline = value; }
        public int InvoiceAmount { get => invoiceAmount; set => invoiceAmount = value; }
        /// <summary>
        /// Kept apart from PayList; neither TotalSKJE nor Total_Skje_Except_YHQ_CZK reads these
        /// entries.
        /// </summary>
        public List<TicketPayItem> DjdPayInfoList { get => djdPayInfoList; set => djdPayInfoList = value; }
        public string Parm1 { get => parm1; set => parm1 = value; }
    }
}
