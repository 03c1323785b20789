/*
 * Transaction-type codes for the 2015 interface; consume, undo and refund carry the same values as
 * Union_transType.
 */
namespace PaymentLib.Union2015
{
    public class Union_TxnType2015
    {
        //消费
        public const string Consume = "01";
        //消费撤销
        public const string ConsumeUndo = "31";
        //退货
        public const string Refund = "04";

        //查询交易
        public const string Query = "00";

    }
}
