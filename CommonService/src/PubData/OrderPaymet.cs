using System.Collections.Generic;

namespace CommonService.PubData
{
    /// <summary>
    /// 订单明细付款方式对象类
    /// </summary>
    public class OrderPaymet
    {
        /// <summary>
        /// Created empty, never null, so callers can add at once.
        /// </summary>
        public List<OrderPayitem> OrderPayList = new List<OrderPayitem>();
    }

    //TERMINALDETAIL支付信息结构
    public class OrderPayitem
    {
        /// <summary>
        /// Every field is a string, amounts and flags included; callers parse them and a null or
        /// malformed value fails there, not here.
        /// </summary>
        public string pay_guid;     // (varchar(50), null)  -- 支付流水账号16位 
        public string pay_name;     // (varchar(50), null)  -- 付款名称 
        public string pay_balance;  // (varchar(50), null)  -- 付款账户余额 
        public string pay_code;     // (varchar(50), null)  -- 付款代号 
        public string pay_type;     // (varchar(50), null)  -- 支付方式 1为现金2电子支付3退货 5找零 6抹零 7积分 9礼品券
        public string pay_amount;   // (varchar(50), null)  -- 付款金额 
        public string pay_ckh;      // (varchar(50), null)  -- 参考号  
        public string pay_lsh;      // (varchar(50), null)  -- 流水号 
        public string pay_pzh;      // (varchar(50), null)  -- 凭正号 
        public string pay_cardNo;   // (varchar(50), null)  -- 付款卡号 
        public string pay_time;     // (varchar(50), null)  -- 付款时间
        public string transactionId;
        public string outTradeNo;
        /// <summary>
        /// Not a text column like the rest; defaults to false.
        /// </summary>
        public bool bfind;
        public string pay_yhje;// 品牌优惠金额（平台优惠）
        public string pay_yhje_shop;// 商场补贴金额 
        public string status;    //  -- 状态 0前台ing，1前台success，2支付中心接到成功消息，3退款，9撤销
        public string scanCode;
        public string jytype;   //  -- 抹零1，找零2--选择开发票金额3--特惠领 4--一笔订单多种支付方式保存支付信息，取款成功保存5
        public string sktno;
        public string jlbh;
        public string orderNo;

        public string param1;
        public string param2;
        public string jyrqOld;
        public string zdhOld;
        public string yxq;  //优惠券实际有效期
        public string type;       //支付类型0为零售1为销售
        public string orderStatus;  // -- 订单状态0总单生成，1已提交，2全款付清已发货3部分付款已发货
                                    //4全款付清无需发货，5全款付清无需发货且已提货，6部分付款无需发货
                                    // 7部分付款无需发货已提货，8已取消订单，9已退货，10已取消支付

        public int isRepeat; // 检查该支付方式本次小票是否已使用过：0：未使用 1：已使用
        public string returnFlag; // 退货标识：1退货退款 2换货退款
    }
}
