using System.Collections.Generic;

namespace CommonService.CrmData
{
    /// <summary>
    /// 会员卡（CRM 返回的会员卡信息）
    /// </summary>
    public class VipCard
    {
        public int cardId;              //会员卡ID
        public string cardCode;         //卡号
        public int cardTypeId;          //卡类型ID
        public string cardTypeName;     //卡类型名称
        public string cardDateValid;    //有效期
        public string vipName;          //姓名
        public int sexType;             //性别
        public string birthday;         //生日
        public string mobile;           //手机号
        public string idNo;             //证件号
        public string hello;            //问候语
        public string inputType;        //输入方式
        public int discType;            //折扣类型
        public string zkType;           //折扣方式
        /// <summary>
        /// These flags read false when not set.
        /// </summary>
        public bool canCent;            //可积分
        public bool canDiscount;        //可打折
        public bool canOwnCoupon;       //可返券
        public bool canReturn;          //可退货
        /// <summary>
        /// Point values are strings, so convert them before any arithmetic.
        /// </summary>
        public string validCent;        //有效积分
        public string thisCent;         //本次积分
        public string yearCent;         //年度积分
        public string stageCent;        //阶段积分
        public string cent_bh;          //积分（百货）
        public string cent_gwzx;        //积分（购物中心）
        /// <summary>
        /// Both lists are null until assigned, not empty.
        /// </summary>
        public List<VipCard_Group> vipCardGroupList;    //会员分组
        public List<VipCard_Points> vipCardPointList;   //积分类型
    }

    /// <summary>
    /// 会员分组
    /// </summary>
    public class VipCard_Group
    {
        public string id;               //分组ID
        public string name;             //分组名称
    }

    /// <summary>
    /// 会员各积分类型的积分
    /// </summary>
    public class VipCard_Points
    {
        /// <summary>
        /// IDs and points are strings.
        /// </summary>
        public string jflxid;           //积分类型ID
        public string jflx_name;        //积分类型名称
        public string validPoints;      //有效积分
    }
}
