/*
 * Holds the two identifiers used to query an Alipay trade, the merchant order number and the trade
 * number, each null until set.
 */
namespace PaymentLib.Ali
{
    public class AliSchInfo
    {
        private string _out_trade_no;
        private string _trade_no;

        public string Out_trade_no
        {
            get
            {
                return _out_trade_no;
            }
            set
            {
                _out_trade_no = value;
            }
        }

        public string Trade_no
        {
            get { return _trade_no; }
            set { _trade_no = value; }
        }

    } //end AliSchInfo.
}
