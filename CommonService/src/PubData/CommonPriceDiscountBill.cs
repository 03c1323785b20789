/*
 * Plain data records for the discounts on a sale, with no calculation logic; every member is a
 * field or a pass-through property, so values stay exactly as callers set them. A shared base
 * holds a bill id, an index, a reference number and a per-unit discount. Separate classes extend
 * it for return, threshold, same-price, count-ranged, time-limited and member discounts. Coupon,
 * rule and accumulator records stand alone. Three constructors start DiscountRate at 1 instead of
 * 0, and only CountDiscountBill can be copied through Clone. TMbJzD is the one record with
 * preallocated storage: a fixed 100-slot id array and two lists that start empty.
 */
using System;
using System.Collections.Generic;

namespace CommonService.PubData
{
    /// <summary>
    /// 底层优惠类
    /// </summary>
    public class BaseDiscountBill
    {
        /// <summary>
        /// These fields are inherited by every class below except DiscountCouponBill, Mbjz_RuleInfo
        /// and TMbJzD, which stand alone. The base has no vipDiscountType, so each subclass
        /// declares its own.
        /// </summary>
        private int billId;

        public int BillId
        {
            get { return billId; }
            set { billId = value; }
        }

        private int inx;

        public int Inx
        {
            get { return inx; }
            set { inx = value; }
        }
        private int refno;

        public int Refno
        {
            get { return refno; }
            set { refno = value; }
        }

        /// <summary>
        /// This is an int, while rates elsewhere in the file are doubles, so a discount held here
        /// has no fractional part.
        /// </summary>
        private int discountOne;

        public int DiscountOne
        {
            get { return discountOne; }
            set { discountOne = value; }
        }
    }
    /// <summary>
    /// 退货单优惠类
    /// </summary>
    public class BackDiscountBill : BaseDiscountBill
    {
        /// <summary>
        /// Starts DiscountRate at 1 because a double field would otherwise be 0, so code that never
        /// assigns the rate reads 1.
        /// </summary>
        public BackDiscountBill()
        {
            DiscountRate = 1;
        }

        /// <summary>
        /// Counts are doubles, so limits and already-discounted quantities can be fractional, for
        /// example 2.5 against a limit of 3.
        /// </summary>
        private double limitCount;

        public double LimitCount
        {
            get { return limitCount; }
            set { limitCount = value; }
        }
        private double discountedCount;

        public double DiscountedCount
        {
            get { return discountedCount; }
            set { discountedCount = value; }
        }
        private double discountRate;

        public double DiscountRate
        {
            get { return discountRate; }
            set { discountRate = value; }
        }
        private int discountMoney;

        public int DiscountMoney
        {
            get { return discountMoney; }
            set { discountMoney = value; }
        }
        private int vipDiscountType;

        public int VipDiscountType
        {
            get { return vipDiscountType; }
            set { vipDiscountType = value; }
        }
        /// <summary>
        /// This is an int precision value with no range check; any value, including a negative one,
        /// is stored as given.
        /// </summary>
        private int dicountPrecision;

        public int DicountPrecision
        {
            get { return dicountPrecision; }
            set { dicountPrecision = value; }
        }
    }
    /// <summary>
    /// 满定减优惠类
    /// </summary>
    public class StampBill : BaseDiscountBill
    {
        /// <summary>
        /// Price is kept next to the inherited DiscountOne; neither value is derived from the other
        /// here.
        /// </summary>
        private int price;
        public int Price
        {
            get { return price; }
            set { price = value; }
        }

        int vipDiscountType;
        public int VipDiscountType
        {
            get { return vipDiscountType; }
            set { vipDiscountType = value; }
        }
    }
    /// <summary>
    /// 同价折扣优惠类
    /// </summary>
    public class DmBill : BaseDiscountBill
    {
        int price;
        public int Price
        {
            get { return price; }
            set { price = value; }
        }

        int vipDiscountType;
        public int VipDiscountType
        {
            get { return vipDiscountType; }
            set { vipDiscountType = value; }
        }

        /// <summary>
        /// DmBill repeats DiscountedCount from BackDiscountBill instead of sharing it, since both
        /// derive directly from BaseDiscountBill.
        /// </summary>
        double discountedCount;
        public double DiscountedCount
        {
            get { return discountedCount; }
            set { discountedCount = value; }
        }
    }

    public class CountDiscountBill : BaseDiscountBill, ICloneable
    {
        /// <summary>
        /// Starts DiscountRate at 1, the same as BackDiscountBill; Clone then copies whatever rate
        /// is current.
        /// </summary>
        public CountDiscountBill()
        {
            DiscountRate = 1;
        }

        int spid;
        public int Spid
        {
            get { return spid; }
            set { spid = value; }
        }

        /// <summary>
        /// MinCount and MaxCount bound a quantity range; no ordering between them is enforced in
        /// this class.
        /// </summary>
        double maxCount;
        public double MaxCount
        {
            get { return maxCount; }
            set { maxCount = value; }
        }
        double minCount;
        public double MinCount
        {
            get { return minCount; }
            set { minCount = value; }
        }
        int discountMode;
        public int DiscountMode
        {
            get { return discountMode; }
            set { discountMode = value; }
        }
        int discountType;
        public int DiscountType
        {
            get { return discountType; }
            set { discountType = value; }
        }
        double discountRate;
        public double DiscountRate
        {
            get { return discountRate; }
            set { discountRate = value; }
        }
        int discountPrice;
        public int DiscountPrice
        {
            get { return discountPrice; }
            set { discountPrice = value; }
        }
        int vipDiscountType;
        public int VipDiscountType
        {
            get { return vipDiscountType; }
            set { vipDiscountType = value; }
        }
        /// <summary>
        /// The odd and even rates have no constructor default, so they start at 0 while
        /// DiscountRate starts at 1.
        /// </summary>
        double oddDiscountRate;
        public double OddDiscountRate
        {
            get { return oddDiscountRate; }
            set { oddDiscountRate = value; }
        }
        double evenDiscountRate;
        public double EvenDiscountRate
        {
            get { return evenDiscountRate; }
            set { evenDiscountRate = value; }
        }

        /// <summary>
        /// MemberwiseClone copies every field. All of them, including the inherited ones, are ints
        /// or doubles, so the copy shares no state with the original and either one can be changed
        /// independently.
        /// </summary>
        public object Clone()
        {
            CountDiscountBill dictCopy = (CountDiscountBill)this.MemberwiseClone();
            return dictCopy;
        }
    }

    /// <summary>
    /// 限时促销优惠类
    /// </summary>
    public class LimitSaleBill : BaseDiscountBill
    {
        private int customerType;

        public int CustomerType
        {
            get { return customerType; }
            set { customerType = value; }
        }
        private int billType;

        public int BillType
        {
            get { return billType; }
            set { billType = value; }
        }
        private int price;

        public int Price
        {
            get { return price; }
            set { price = value; }
        }
        /// <summary>
        /// The limit and sold-count fields are independent doubles; nothing in this class adds to a
        /// sold count or compares it with a limit.
        /// </summary>
        private double limitCount;

        public double LimitCount
        {
            get { return limitCount; }
            set { limitCount = value; }
        }
        private double limitCount_Day;

        public double LimitCount_Day
        {
            get { return limitCount_Day; }
            set { limitCount_Day = value; }
        }
        private double limitCount_Activity;

        public double LimitCount_Activity
        {
            get { return limitCount_Activity; }
            set { limitCount_Activity = value; }
        }
        private double selledCount_Day;

        public double SelledCount_Day
        {
            get { return selledCount_Day; }
            set { selledCount_Day = value; }
        }
        private double selledCount_Activity;

        public double SelledCount_Activity
        {
            get { return selledCount_Activity; }
            set { selledCount_Activity = value; }
        }
    }
    /// <summary>
    /// 会员优惠
    /// </summary>
    public class VipDiscountBill : BaseDiscountBill
    {
        /// <summary>
        /// Starts DiscountRate at 1 like the other rated discount classes; DiscountMoneyOne and
        /// RoundingType start at 0.
        /// </summary>
        public VipDiscountBill()
        {
            DiscountRate = 1;
        }
        private double discountRate;

        public double DiscountRate
        {
            get { return discountRate; }
            set { discountRate = value; }
        }
        private int discountMoneyOne;

        public int DiscountMoneyOne
        {
            get { return discountMoneyOne; }
            set { discountMoneyOne = value; }
        }
        private int roundingType;

        public int RoundingType
        {
            get { return roundingType; }
            set { roundingType = value; }
        }
        /// <summary>
        /// GoodsInx is separate from the inherited Inx, so a member discount record carries two
        /// index values.
        /// </summary>
        private int goodsInx;

        public int GoodsInx
        {
            get { return goodsInx; }
            set { goodsInx = value; }
        }
    }

    /// <summary>
    /// These are public fields with no accessors or defaults: strings start null and numbers start
    /// at 0. The bill id is a string here, while BaseDiscountBill.BillId is an int.
    /// </summary>
    public class DiscountCouponBill
    {
        public int couponId;                            // 优惠券面值ID
        public String couponCode;                       // 优惠券编号
        public int inx;                                 // 单元序号
        public double discountRate;                     // 优惠券折扣率
        public int discountPrecision;                   // 折扣精度
        public String discountBillId;                   // 折扣单号
        public int discountMoney;                       // 优惠金额（面值）
    }

    /// <summary>
    /// Every value is an int behind a pass-through property; no field is derived from another.
    /// </summary>
    public class Mbjz_RuleInfo
    {
        private int iRefNo_MJ;

        public int IRefNo_MJ
        {
            get { return iRefNo_MJ; }
            set { iRefNo_MJ = value; }
        }
        private int iMBJZID;

        public int IMBJZID
        {
            get { return iMBJZID; }
            set { iMBJZID = value; }
        }
        private int mXSJE;

        public int MXSJE
        {
            get { return mXSJE; }
            set { mXSJE = value; }
        }
        private int mZKJE;

        public int MZKJE
        {
            get { return mZKJE; }
            set { mZKJE = value; }
        }
        private int mMBJZXE;

        public int MMBJZXE
        {
            get { return mMBJZXE; }
            set { mMBJZXE = value; }
        }
        private int mMBJZQD;

        public int MMBJZQD
        {
            get { return mMBJZQD; }
            set { mMBJZQD = value; }
        }
    }
    /// <summary>
    /// 该结构体记录当前销售中参与门店集中折扣的计算中相关指标的值
    /// </summary>
    public class TMbJzD
    {
        /// <summary>
        /// Created with 100 slots, all 0. The setter replaces the whole array, so a caller can
        /// supply one of any length and the old array is dropped.
        /// </summary>
        private int[] spIDArray = new int[100];		//记录该规则参与门店集中折扣的商品ID
        private int iZKDBH;	                        //投入的门店集中折扣大类
        private int iGZCount;	                    //购物车中参与该规则计算的商品记录数
        private int mMBJZXE;	                    //门店集中折扣规则中设计的限额
        private int mTotalBase;	                    //购物车中参与该规则计算的商品额合计
        private int mTotalMbZK;	                    //购物车中参与该规则计算的商品数乘以对应的门店集中优惠合计
        private int iSPCount;	                    //该规则的商品数
        private int mMBJZQD;	                    //门店集中规则折扣为0时的门店集中起点
        /// <summary>
        /// Both lists start empty and are public fields that callers fill directly; their lengths
        /// are not tied to IGZCount by this class.
        /// </summary>
        public List<int> mGZ_ZK_Array = new List<int>();		//记录购物车中参与该规则的商品的门店集中折扣金额

        public List<int> mGZ_XS_Array = new List<int>();		//记录购物车中参与该规则的商品的销售额
        //该规则参与门店集中折扣的商品ID
        public int[] SpIDArray
        {
            get { return spIDArray; }
            set { spIDArray = value; }
        }
        //投入的门店集中折扣大类
        public int IZKDBH
        {
            get { return iZKDBH; }
            set { iZKDBH = value; }
        }
        //购物车中参与该规则计算的商品记录数
        public int IGZCount
        {
            get { return iGZCount; }
            set { iGZCount = value; }
        }
        //门店集中折扣规则中设计的限额
        public int MMBJZXE
        {
            get { return mMBJZXE; }
            set { mMBJZXE = value; }
        }
        //购物车中参与该规则计算的商品额合计
        public int MTotalBase
        {
            get { return mTotalBase; }
            set { mTotalBase = value; }
        }
        //购物车中参与该规则计算的商品数乘以对应的门店集中优惠合计
        public int MTotalMbZK
        {
            get { return mTotalMbZK; }
            set { mTotalMbZK = value; }
        }
        //该规则的商品数
        public int ISPCount
        {
            get { return iSPCount; }
            set { iSPCount = value; }
        }
        //门店集中规则折扣为0时的门店集中起点
        public int MMBJZQD
        {
            get { return mMBJZQD; }
            set { mMBJZQD = value; }
        }
    }

}
