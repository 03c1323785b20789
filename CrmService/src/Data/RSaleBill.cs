using CommonService.PubData;

namespace CrmService.Data
{
    /// <summary>
    /// crm小票主单
    /// </summary>
    public class RSaleBillHead
    {
        public long BillId { get; set; }            //小票号
        /// <summary>
        /// Holds an RSaleBillType value as an int: 0 for a sale, 1 for a return.
        /// </summary>
        public int BillType { get; set; }           //小票类型，见 RSaleBillType
        public string StoreId { get; set; }         //门店ID
        public string StoreCode { get; set; }       //门店编码
        public string PosId { get; set; }           //收款台号
        public string Cashier { get; set; }         //收款员
        public string AccountDate { get; set; }     //记账日期
        public string SaleTime { get; set; }        //销售时间
        public string Pre_sale_date { get; set; }   //预售日期
        public string OrderNo { get; set; }         //订单号
        public int VipId { get; set; }              //会员卡ID
        public string VipCode { get; set; }         //会员卡号
        public int Xsbj { get; set; }               //销售标记
        public string OriginalPosId { get; set; }   //原收款台号（退货）
        public long OriginalBillId { get; set; }    //原小票号（退货）
    }

    /// <summary>
    /// crm小票明细
    /// </summary>
    public class RSaleBillArticle
    {
        public int Inx { get; set; }                //序号
        public int Inx_Old { get; set; }            //原序号
        public string ShopId { get; set; }          //专柜
        public string DeptCode { get; set; }        //部门编码
        public int ArticleId { get; set; }          //商品ID
        public string ArticleCode { get; set; }     //商品编码
        public string Brief { get; set; }           //商品简称
        public double SaleNum { get; set; }         //数量
        public double SaleMoney { get; set; }       //销售金额
        public double DiscMoney { get; set; }       //折扣金额
        public double DecDiscMoney { get; set; }    //满减金额
        public int VipDiscBillId { get; set; }      //会员折扣单号
        public double VipDiscRate { get; set; }     //会员折扣率
        public double VipDiscMoney { get; set; }    //会员折扣金额
        public bool IsNoCent { get; set; }          //不积分
        public bool IsNoProm { get; set; }          //不参加促销
        public bool IsNoDecM { get; set; }          //不参加满减
    }

    /// <summary>
    /// crm小票类型（0 销售）
    /// </summary>
    public enum RSaleBillType
    {
        /// <summary>
        /// CrmDeal writes these values into int BillType fields. CrmCouponTrace compares against
        /// Back, so the numbers must stay as they are.
        /// </summary>
        Normal = 0,
        Back = 1
    }

    /// <summary>
    /// 上传crm的付款方式类型
    /// </summary>
    public enum RPaymentType
    {
        /// <summary>
        /// 积分券补偿
        /// </summary>
        Jfbcbj = PayItemType.JFBC
    }
}
