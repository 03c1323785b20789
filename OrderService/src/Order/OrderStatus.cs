namespace OrderService.Order
{
    /// <summary>
    /// POS_ORDER.STATUS 订单状态
    /// </summary>
    public enum OrderStatus
    {
        CREAT = 0,      //新建
        FINISH = 1,     //已完成
        PREPARE = 2,    //预结算
        PAY = 3,        //已付款
        /// <summary>
        /// This shares the value 3 with PAY, so the two names compare equal and cast to the same
        /// number.
        /// </summary>
        待发货 = 3,     //已付款未发货
        CANCEL = 4,     //已取消
        填单完成 = 5,
        RECEIVED = 6,   //已收单
        SAVE = 7,
        TEMPHOLD = 8,
        RECEIPT = 9,
        BAOZUN = 10
    }
}
