/*
 * Plain data holders for CRM handling of a sale: SaveSaleCrmData carries the sale's identifiers,
 * return flag, cashier, account date and lists of cash-card, card-coupon and code-coupon
 * deductions, while MoneyCardData carries the payment data to be sent, grouped into cash-card,
 * card and coupon payment lists. The constructors of both classes create empty lists, so callers
 * can add items right away without null checks. The other classes are simple records for single
 * list entries.
 */
using System.Collections.Generic;
using CommonService.CrmData;

namespace CrmService.Data
{
    /// <summary>
    /// Crm会员处理
    /// </summary>
    public class SaveSaleCrmData
    {
        private string sktno;
        /// <summary>
        /// Stays 0 until a caller sets it, so 0 means no value has been assigned.
        /// </summary>
        private int crmBillId = 0;
        private int jlbh = 0;
        /// <summary>
        /// Defaults to false, so a new instance describes a normal sale until set.
        /// </summary>
        private bool isBackSale = false;
        private List<CashCardItem> cashCardList;
        private List<CardCouponConsume> cardCouponList;
        private List<CodeCouponItem> codeCouponList;

        private string cashier;

        private string accountDate;

        /// <summary>
        /// Creates all three lists empty; only the setters below can replace them.
        /// </summary>
        public SaveSaleCrmData()
        {
            this.cashCardList = new List<CashCardItem>();
            this.cardCouponList = new List<CardCouponConsume>();
            this.codeCouponList = new List<CodeCouponItem>();
        }

        public string Sktno
        {
            get
            {
                return sktno;
            }

            set
            {
                sktno = value;
            }
        }

        public int CrmBillId
        {
            get
            {
                return crmBillId;
            }

            set
            {
                crmBillId = value;
            }
        }

        public int Jlbh
        {
            get
            {
                return jlbh;
            }

            set
            {
                jlbh = value;
            }
        }

     
        public bool IsBackSale
        {
            get
            {
                return isBackSale;
            }

            set
            {
                isBackSale = value;
            }
        }

        /// <summary>
        /// The setter keeps the caller's list object itself, so later changes to that list show up
        /// here too.
        /// </summary>
        public List<CashCardItem> CashCardList
        {
            get
            {
                return cashCardList;
            }
            set
            {
                cashCardList = value;
            }
        }
        

        public List<CodeCouponItem> CodeCouponList
        {
            get
            {
                return codeCouponList;
            }
            set
            {
                codeCouponList = value;
            }
        }

        /// <summary>
        /// Holds CardCouponConsume entries, not the CardCouponItem type declared below.
        /// </summary>
        public List<CardCouponConsume> CardCouponList
        {
            get
            {
                return cardCouponList;
            }

            set
            {
                this.cardCouponList = value;
            }
        }

        /// <summary>
        /// 收银员
        /// </summary>
        public string Cashier { get => cashier; set => cashier = value; }

        /// <summary>
        /// Kept as a string, so its format is whatever the caller supplies.
        /// </summary>
        public string AccountDate { get => accountDate; set => accountDate = value; }
    }

    //消费抵扣现金卡列表
    public class CashCardItem
    {
        /// <summary>
        /// Both values are plain ints with default 0 and no range checks.
        /// </summary>
        private int mCardID;
        private int mMoney;
        public int MCardID
        {
            get
            {
                return mCardID;
            }

            set
            {
                mCardID = value;
            }
        }
        public int MMoney
        {
            get
            {
                return mMoney;
            }

            set
            {
                mMoney = value;
            }
        }
        public CashCardItem()
        {
        }
    }

    /// <summary>
    /// 消费抵扣的实体卡列表信息
    /// </summary>
    public class CardCouponItem
    {
        /// <summary>
        /// Has no members, so an instance carries no data.
        /// </summary>
        public CardCouponItem()
        {

        }
    }

    /// <summary>
    /// 消费过程中记录的说使用的优惠券信息
    /// </summary>
    public class CodeCouponItem
    {
        /// <summary>
        /// Public fields with no properties; numeric fields start at 0 and strings at null until
        /// assigned.
        /// </summary>
        public string couponCode;//优惠券编码
        public int couponType;//优惠券抵扣类型
        public int codeCouponId;//优惠券编号
        public string codeCouponName;
        public string validDate;
        public int balance;
        public int limitMoney;
        public int limitNumber;
        /// <summary>
        /// A value of 0 is the unassigned default, since nothing here sets it.
        /// </summary>
        public int vipId;//所属会员
        /// <summary>
        /// Nothing here links usedMoney to balance or limitMoney, so callers must keep them
        /// consistent themselves.
        /// </summary>
        public int usedMoney;
        public CodeCouponItem()
        {

        }
    }


    //金额发送数据
    public class MoneyCardData
    {
        private string posId;
        private int serverBillId;
        private string cashier;
        private int billType;
        private int billId;
        private string accountDate;
        private List<CashCardPayment> cashCards;//现金卡抵扣信息
        private List<CouponPayment> couponPayments;//实体卡抵扣信息
        private List<CodedCouponPayment> codedCouponPayments;//优惠券抵扣信息

        /// <summary>
        /// All three payment lists start empty, so a new instance can be filled by Add calls
        /// straight away.
        /// </summary>
        public MoneyCardData()
        {
            this.cashCards = new List<CashCardPayment>();
            this.couponPayments = new List<CouponPayment>();
            this.codedCouponPayments = new List<CodedCouponPayment>();
        }

        public string PosId
        {
            get
            {
                return posId;
            }

            set
            {
                posId = value;
            }
        }

        /// <summary>
        /// Kept separate from BillId; both are ints that default to 0 until set.
        /// </summary>
        public int ServerBillId
        {
            get
            {
                return serverBillId;
            }

            set
            {
                serverBillId = value;
            }
        }

        public string Cashier
        {
            get
            {
                return cashier;
            }

            set
            {
                cashier = value;
            }
        }

        public int BillType
        {
            get
            {
                return billType;
            }

            set
            {
                billType = value;
            }
        }

        public int BillId
        {
            get
            {
                return billId;
            }

            set
            {
                billId = value;
            }
        }

        public List<CashCardPayment> CashCards
        {
            get
            {
                return cashCards;
            }

            set
            {
                cashCards = value;
            }
        }

        public List<CouponPayment> CouponPayments
        {
            get
            {
                return couponPayments;
            }

            set
            {
                couponPayments = value;
            }
        }

        /// <summary>
        /// Like the other list setters, this replaces the list object that the constructor created.
        /// </summary>
        public List<CodedCouponPayment> CodedCouponPayments
        {
            get
            {
                return codedCouponPayments;
            }

            set
            {
                codedCouponPayments = value;
            }
        }

        public string AccountDate
        {
            get
            {
                return accountDate;
            }

            set
            {
                accountDate = value;
            }
        }
    }
}
