/*
 * Describes one refund line: the earlier transaction's identifier, the refund amount as a decimal
 * (0 until set) and a problem-code message. No member validates its value.
 */
namespace PaymentLib.Ali
{
    public class AliRefundItemInfo
    {
        private string _qid_old;
        private decimal _je;//退款金额 decimal(9,2)
        private string _msg; //退款方问题码，参见问题码列表。

        public string Msg
        {
            get { return _msg; }
            set { _msg = value; }
        }

        public decimal Je
        {
            get { return _je; }
            set { _je = value; }
        }

        public string Qid_old
        {
            get { return _qid_old; }
            set { _qid_old = value; }
        }
    } //end AliRefundItemInfo.
} //End namespace
