using System;
using System.Collections.Generic;

namespace CommonService.PubData
{
    /// <summary>
    /// 顾客卡类
    /// </summary>
    public class GLKData
    {
        /// <summary>
        /// The rate list is created here, so it starts empty, not null.
        /// </summary>
        public GLKData()
        {
            GLKZKLList = new List<GLKData_ZKL>();
        }

        /// <summary>
        /// 卡号
        /// </summary>
        public string KH { get; set; }

        /// <summary>
        /// 名称
        /// </summary>
        public string NAME { set; get; }

        /// <summary>
        /// 开始时间
        /// </summary>
        public DateTime KSSJ { set; get; }
        /// <summary>
        /// 结束时间
        /// </summary>
        public DateTime JSSJ { set; get; }
        /// <summary>
        /// 卡单笔折扣限额
        /// </summary>
        public int ZKXE_DB { set; get; }
        /// <summary>
        /// 卡累计折扣限额
        /// </summary>
        public int ZKXE_LJ { set; get; }
        /// <summary>
        /// 卡单笔退货限额
        /// </summary>
        public int THXE_DB { set; get; }
        /// <summary>
        /// 卡累计退货限额
        /// </summary>
        public int THXE_LJ { set; get; }
        /// <summary>
        /// 累计折扣金额
        /// </summary>
        public int LJZKJE { set; get; }
        /// <summary>
        /// 累计退抹金额
        /// </summary>
        public int LJTHJE { set; get; }
        /// <summary>
        /// 顾客卡和商品类别折扣率
        /// </summary>
        public List<GLKData_ZKL> GLKZKLList { set; get; }

    }

    /// <summary>
    /// 顾客卡信息表的ZKL字段的结构
    /// </summary>
    public class GLKData_ZKL
    {
        /// <summary>
        /// 商品分类
        /// </summary>
        public string SPFL { set; get; }

        /// <summary>
        /// 交易类型
        /// </summary>
        public string BMDM { set; get; }

        /// <summary>
        /// 部门id
        /// </summary>
        public int DEPTID { set; get; }
        /// <summary>
        /// 类别序号
        /// </summary>
        public int INX { set; get; }
        /// <summary>
        /// 折扣率
        /// </summary>
        public float ZKL { set; get; }
        /// <summary>
        /// 会员卡ID
        /// </summary>
        public int HTH { set; get; }
    }
}
