/*
 * Describes one payment line on a sales ticket, with money amounts as ints and nested lists for
 * payment details, sub-payments and DJD entries. The constructor creates all three lists, so none
 * is null on a new instance. DJDPayInfoList holds further TicketPayItem objects, letting items
 * nest to any depth. Clone makes a shallow copy, so the original and the copy share those lists.
 */
using System;
using System.Collections.Generic;

namespace CommonService.PubData
{
    /// <summary>
    /// 销售单付款单据付款列表
    /// </summary>
    public class TicketPayItem: ICloneable
    {
        /// <summary>
        /// Creating the lists here lets code call Add on any of them right after construction
        /// without a null check.
        /// </summary>
        public TicketPayItem()
        {
            this.PayInfoList = new List<OrderPayitem>();
            this.DJDPayInfoList = new List<TicketPayItem>();
            this.djdInfoList = new List<DJDInfo1>();
        }

        /// <summary>
        /// These are public fields, so callers can swap in another list, or null, after
        /// construction.
        /// </summary>
        public List<OrderPayitem> PayInfoList;
        public List<TicketPayItem> DJDPayInfoList;
        public List<DJDInfo1> djdInfoList;

        private int payCode;
        public int PayCode
        {
            get { return payCode; }
            set { payCode = value; }
        }

        private string payName;
        public string PayName
        {
            get { return payName; }
            set { payName = value; }
        }

        private int payAmount;
        public int PayAmount
        {
            get { return payAmount; }
            set { payAmount = value; }
        }

        private int overflowAmount;
        public int OverflowAmount
        {
            get { return overflowAmount; }
            set { overflowAmount = value; }
        }

        private int payType;
        public int PayType
        {
            get { return payType; }
            set { payType = value; }
        }

        private int yhbj;
        public int Yhbj
        {
            get { return yhbj; }
            set { yhbj = value; }
        }

        /// <summary>
        /// The explicit 0 matches the int default, so yhqid and iscoded start at 0 either way.
        /// </summary>
        private int yhqid = 0;
        public int Yhqid
        {
            get { return yhqid; }
            set { yhqid = value; }
        }

        private string payGuid;
        public string PayGuid
        {
            get { return payGuid; }
            set { payGuid = value; }
        }

        private string djdh;
        public string DJDH
        {
            get { return djdh; }
            set { djdh = value; }
        }
        private int iscoded = 0;
        public int Iscoded
        {
            get { return iscoded; }
            set { iscoded = value; }
        }
        private int payAmount_tax_share;
        //税控付款金额收入分摊

        public int PayAmount_tax_share
        {
            get { return payAmount_tax_share; }
            set { payAmount_tax_share = value; }
        }

        /// <summary>
        /// Defaults to 0, not 1, when no rate is assigned.
        /// </summary>
        private double rate;
        //某种付款方式的付款类型（如外币对应的汇率，积分对应的积分比率等）
        public double Rate
        {
            get { return rate; }
            set { rate = value; }
        }

        private int changeType;
        public int ChangeType
        {
            get { return changeType; }
            set { changeType = value; }
        }

        private int syftje;

        public int SYFTJE
        {
            get { return syftje; }
            set { syftje = value; }
        }

        private int payAmount_original;
        public int PayAmount_original
        {
            get { return payAmount_original; }
            set { payAmount_original = value; }
        }

        private int changeAmount;
        public int ChangeAmount
        {
            get { return changeAmount; }
            set { changeAmount = value; }
        }
        private int otherFTBJ;//(外币分摊标记)标记1：本币，2：外币 外币要参与商品优惠的比例分摊

        public int OtherFTBJ
        {
            get { return otherFTBJ; }
            set { otherFTBJ = value; }
        }

        //放入TERMINALDETAIL表中Yhje，Yhje2优惠金额,optype = 0 为积分使用抵消金额（原值）
        private int yhje;
        public int Yhje
        {
            get { return yhje; }
            set { yhje = value; }
        }
        private int otherBJ;

        public int OtherBJ
        {
            get { return otherBJ; }
            set { otherBJ = value; }
        }

        private int payAmount_kt;//(扣点金额)
        public int PayAmount_kt
        {
            get { return payAmount_kt; }
            set { payAmount_kt = value; }
        }

        /// <summary>
        /// MemberwiseClone copies the int, double and string fields but shares the three lists. For
        /// example, after c = (TicketPayItem)item.Clone() and c.PayInfoList.Add(p),
        /// item.PayInfoList also contains p.
        /// </summary>
        public object Clone() 
        {
            TicketPayItem dictCopy = (TicketPayItem)this.MemberwiseClone();
            return dictCopy;
        }

    }
    /// <summary>
    /// payAmount is a string here while TicketPayItem.PayAmount is an int, so moving a value
    /// between them needs a conversion.
    /// </summary>
    public class DJDInfo1
    {
        public string djdh;
        public string payAmount;
    }
}
