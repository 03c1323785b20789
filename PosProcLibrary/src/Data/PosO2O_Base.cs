/*
 * Declares the message shapes for payment exchanges and holds no logic beyond property accessors
 * and default-filling constructors. There are three groups: public-field classes derived from
 * PosO2OResponseWopay_Base, data-contract response classes (PosO2OResponse_wx, PosO2OResponse_zfb,
 * PosO2OResponse_lpq and ChannelItem), and request classes whose names end in Json. Amounts are
 * int in the Wopay classes and ChannelItem but strings everywhere else, so code that moves a value
 * between groups must parse or format it. In the data-contract classes, the serialized member name
 * is the property name, not the private field behind it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PosProcLibrary.Data
{
    /// <summary>
    /// Payload of a pay result, kept apart from PosO2OResponseWopay_Pay so it can sit in that
    /// class's data field. Its members are bare public fields with no attributes, so nothing here
    /// checks or defaults them: ints start at 0 and strings at null.
    /// </summary>
    public class PosO2OResponseWopay_Pay_Data :PosO2OResponseWopay_Base
    {
        /// <summary>
        /// Times are held as plain strings with no parsing here, so any format check is left to
        /// whoever reads them.
        /// </summary>
        public string orderTime;
        /// <summary>
        /// totalAmount, payAmount and preferentialAmount are separate ints; nothing here enforces a
        /// relation between them, such as total minus preferential equalling pay.
        /// </summary>
        public int totalAmount;
        public int payAmount;
        public int preferentialAmount;
        public string purchaserId;
        public string payTime;
        public int fee;
        public string backParam;
        /// <summary>
        /// The suffix is kept as declared; this int is independent of preferentialAmount and starts
        /// at 0 like the other ints.
        /// </summary>
        public int preferentialAmount_QT;
        
    }

    /// <summary>
    /// Pay response wrapper that nests the result details one level down in data rather than
    /// flattening them.
    /// </summary>
    public class PosO2OResponseWopay_Pay :PosO2OResponseWopay_Base 
    {
        /// <summary>
        /// Null until assigned, since this class has no constructor, so readers must check it
        /// before reading data.payAmount and the like.
        /// </summary>
        public PosO2OResponseWopay_Pay_Data data;
        public string acDate;
        
    }

    /// <summary>
    /// Query response; its amounts are int like the pay data, while its store details are free-form
    /// strings.
    /// </summary>
    public class PosO2OResponseWopay_Query :PosO2OResponseWopay_Base
    {
        public int totalAmount;
        public int payAmount;
        public int preferentialAmount;
        public string storeId;
        public string storeName;
        public string storeContactNo;
        public string storeServiceNo;

    }

    /// <summary>
    /// Refund response carrying only the refunded amount on top of the base members.
    /// </summary>
    public class PosO2OResponseWopay_Refund : PosO2OResponseWopay_Base
    {
        public int refundAmount;
    }

    /// <summary>
    /// Cancel response carrying only the total amount on top of the base members.
    /// </summary>
    public class PosO2OResponseWopay_Cancel : PosO2OResponseWopay_Base
    {
        public int totalAmount;
    }

    /// <summary>
    /// Response with result, error, refund and promotion members. [DataContract] means only
    /// [DataMember] properties are written, under their own capitalized names such as
    /// "Return_code". The private fields themselves are not written.
    /// </summary>
    [Serializable()]
    [DataContract]
    public class PosO2OResponse_wx
    {
        /// <summary>
        /// Data-contract member names are case-sensitive, so a payload using "return_code" would
        /// not fill this property.
        /// </summary>
        private String return_code;
        [DataMember]
        public String Return_code
        {
            get { return return_code; }
            set { return_code = value; }
        }
        private String result_code;
        [DataMember]
        public String Result_code
        {
            get { return result_code; }
            set { result_code = value; }
        }
        private String return_msg;
        [DataMember]
        public String Return_msg
        {
            get { return return_msg; }
            set { return_msg = value; }
        }
        private String err_code;
        [DataMember]
        public String Err_code
        {
            get { return err_code; }
            set { err_code = value; }
        }
        private String err_code_des;
        [DataMember]
        public String Err_code_des
        {
            get { return err_code_des; }
            set { err_code_des = value; }
        }
        private String code_Url;
        [DataMember]
        public String Code_Url
        {
            get { return code_Url; }
            set { code_Url = value; }
        }
        private String openid;
        [DataMember]
        public String Openid
        {
            get { return openid; }
            set { openid = value; }
        }
        /// <summary>
        /// Amounts here are strings, not numbers, and the constructor starts them at "0" rather
        /// than "".
        /// </summary>
        private String total_fee;
        [DataMember]
        public String Total_fee
        {
            get { return total_fee; }
            set { total_fee = value; }
        }
        private String coupon_fee;
        [DataMember]
        public String Coupon_fee
        {
            get { return coupon_fee; }
            set { coupon_fee = value; }
        }
        private String transaction_id;
        [DataMember]
        public String Transaction_id
        {
            get { return transaction_id; }
            set { transaction_id = value; }
        }
        private String out_trade_no;
        [DataMember]
        public String Out_trade_no
        {
            get { return out_trade_no; }
            set { out_trade_no = value; }
        }
         private String payTime;
        [DataMember]
        public String PayTime
        {
            get { return payTime; }
            set { payTime = value; }
        }
        private String trade_state;
        [DataMember]
        public String Trade_state
        {
            get { return trade_state; }
            set { trade_state = value; }
        }
        private String out_refund_no;
        [DataMember]
        public String Out_refund_no
        {
            get { return out_refund_no; }
            set { out_refund_no = value; }
        }
        private String refund_id;
        [DataMember]
        public String Refund_id
        {
            get { return refund_id; }
            set { refund_id = value; }
        }
        private String refund_fee;
        [DataMember]
        public String Refund_fee
        {
            get { return refund_fee; }
            set { refund_fee = value; }
        }
        private String coupon_refund_fee;
        [DataMember]
        public String Coupon_refund_fee
        {
            get { return coupon_refund_fee; }
            set { coupon_refund_fee = value; }
        }
        private String refund_count;
        [DataMember]
        public String Refund_count
        {
            get { return refund_count; }
            set { refund_count = value; }
        }
        /// <summary>
        /// This and the five List members below are separate lists; nothing in this class keeps
        /// their lengths or order in step with one another or with Refund_count.
        /// </summary>
        private List<String> out_refund_nos;
        [DataMember]
        public List<String> Out_refund_nos
        {
            get { return out_refund_nos; }
            set { out_refund_nos = value; }
        }
        private List<String> refund_channels;
        [DataMember]
        public List<String> Refund_channels
        {
            get { return refund_channels; }
            set { refund_channels = value; }
        }
        private List<String> refund_fees;
        [DataMember]
        public List<String> Refund_fees
        {
            get { return refund_fees; }
            set { refund_fees = value; }
        }
        private List<String> refund_ids;
        [DataMember]
        public List<String> Refund_ids
        {
            get { return refund_ids; }
            set { refund_ids = value; }
        }
        private List<String> coupon_refund_fees;
        [DataMember]
        public List<String> Coupon_refund_fees
        {
            get { return coupon_refund_fees; }
            set { coupon_refund_fees = value; }
        }
        private List<String> refund_status;
        [DataMember]
        public List<String> Refund_status
        {
            get { return refund_status; }
            set { refund_status = value; }
        }
        /// <summary>
        /// Lower-case string field like the rest; the constructor assigns it through the field
        /// rather than the property, which has the same effect because the setter only stores the
        /// value.
        /// </summary>
        private string promotion_detail;
        [DataMember]
        public string Promotion_detail
        {
            get { return promotion_detail; }
            set { promotion_detail = value; }
        }
       /// <summary>
       /// Gives a new instance non-null values throughout: empty lists, "" for text members and "0"
       /// for Total_fee, Coupon_fee, Refund_fee and Coupon_refund_fee. Data-contract serializers
       /// such as DataContractSerializer and DataContractJsonSerializer build objects without
       /// running constructors. If an instance is read back that way, any member absent from the
       /// payload stays null rather than taking these defaults.
       /// </summary>
       public PosO2OResponse_wx() 
       {
            out_refund_nos=new List<string> ();
            refund_ids=new List<string> ();
            refund_channels=new List<string> ();
            refund_fees=new List<string> ();
            coupon_refund_fees=new List<string> ();
            refund_status=new List<String>();
            Return_code = "";
            Result_code = "";
            Return_msg = "";
            Err_code = "";
            Err_code_des = "";
            Code_Url = "";
            Openid = "";
            // The four fee members default to "0" so an unset amount still parses as a number; the
            // other strings default to "".
            Total_fee = "0";
            Coupon_fee = "0";
            Transaction_id = "";
            Out_trade_no = "";
            Trade_state = "";
            Out_refund_no = "";
            Refund_id = "";
            Refund_fee = "0";
            Coupon_refund_fee = "0";
            PayTime = "";
            promotion_detail = "";
       }
    }
    /// <summary>
    /// One entry of PosO2OResponse_zfb.fundList, pairing a string id with an int amount; Amount
    /// defaults to 0 and ChannelId to null, because there is no constructor.
    /// </summary>
    [Serializable()]
    [DataContract]
    public class ChannelItem
    {
        private String channelId;
        [DataMember]
        public String ChannelId
        {
            get { return channelId; }
            set { channelId = value; }
        }
        /// <summary>
        /// Unlike the string amounts in the response classes, this is an int, so a payload value
        /// that is not a JSON or XML integer fails to deserialize.
        /// </summary>
        private int amount;
        [DataMember]
        public int Amount
        {
            get { return amount; }
            set { amount = value; }
        }
    }
    /// <summary>
    /// Response with trade, error, refund and fund-list members, serialized under the property
    /// names, for example "Out_trade_no" and "Trade_status". All text members default to "" in the
    /// constructor, including the fee members, which differs from PosO2OResponse_wx, where fees
    /// start at "0".
    /// </summary>
    [Serializable()]
    [DataContract]
    public class PosO2OResponse_zfb
    {
        private String out_trade_no;
        [DataMember]
        public String Out_trade_no
        {
            get { return out_trade_no; }
            set { out_trade_no = value; }
        }
        private String trade_no;
        [DataMember]
        public String Trade_no
        {
            get { return trade_no; }
            set { trade_no = value; }
        }
        private String result;
        [DataMember]
        public String Result
        {
            get { return result; }
            set { result = value; }
        }
        private String buyer_user_id;
        [DataMember]
        public String Buyer_user_id
        {
            get { return buyer_user_id; }
            set { buyer_user_id = value; }
        }
        private String result_code;
        [DataMember]
        public String Result_code
        {
            get { return result_code; }
            set { result_code = value; }
        }
        private String error;
        [DataMember]
        public String Error
        {
            get { return error; }
            set { error = value; }
        }
        private String detail_error_des;
        [DataMember]
        public String Detail_error_des
        {
            get { return detail_error_des; }
            set { detail_error_des = value; }
        }
        private String display_message;
        [DataMember]
        public String Display_message
        {
            get { return display_message; }
            set { display_message = value; }
        }
        private String trade_status;
        [DataMember]
        public String Trade_status
        {
            get { return trade_status; }
            set { trade_status = value; }
        }
        private String fund_change;
        [DataMember]
        public String Fund_change
        {
            get { return fund_change; }
            set { fund_change = value; }
        }
        private String code_Url;
        [DataMember]
        public String Code_Url
        {
            get { return code_Url; }
            set { code_Url = value; }
        }
        private String total_fee;
        [DataMember]
        public String Total_fee
        {
            get { return total_fee; }
            set { total_fee = value; }
        }
        private String refund_fee;
        [DataMember]
        public String Refund_fee
        {
            get { return refund_fee; }
            set { refund_fee = value; }
        }
        /// <summary>
        /// Kept as a separate string from Refund_coupon_fee; nothing here sums or compares the two.
        /// </summary>
        private String refund_coupon_fee_Shop;
        [DataMember]
        public String Refund_coupon_fee_Shop
        {
            get { return refund_coupon_fee_Shop; }
            set { refund_coupon_fee_Shop = value; }
        }
        private String refund_coupon_fee;
        [DataMember]
        public String Refund_coupon_fee
        {
            get { return refund_coupon_fee; }
            set { refund_coupon_fee = value; }
        }
        private String retry_flag;
        [DataMember]
        public String Retry_flag
        {
            get { return retry_flag; }
            set { retry_flag = value; }
        }
        private String payTime;
        [DataMember]
        public String PayTime
        {
            get { return payTime; }
            set { payTime = value; }
        }
        /// <summary>
        /// The only member in this file declared as a public field and the only one with IsRequired
        /// = true. When deserializing, a payload that lacks "fundList" is rejected with an
        /// exception instead of leaving the list null. It is serialized under the field name
        /// "fundList", lower-case, unlike the capitalized property names around it.
        /// </summary>
        [DataMember(IsRequired = true)]
        public List<ChannelItem> fundList;
        /// <summary>
        /// fundList is created before the strings so a new instance always has a list to add
        /// ChannelItem entries to. As with PosO2OResponse_wx, deserializers that skip constructors
        /// do not apply these defaults.
        /// </summary>
        public PosO2OResponse_zfb()
        {
            fundList=new  List<ChannelItem> ();
            Out_trade_no = "";
            Trade_no = "";
            Result = "";
            Buyer_user_id = "";
            Result_code = "";
            Error = "";
            Detail_error_des = "";
            Trade_status = "";
            Fund_change = "";
            Code_Url = "";
            // Set to "", not "0", so a caller parsing Total_fee or Refund_fee as a number must
            // handle the empty case on a fresh instance.
            Total_fee = "";
            Refund_fee = "";
            Retry_flag = "";
            Refund_coupon_fee = "";
            Refund_coupon_fee_Shop = "";
            // Assigned through the field rather than the PayTime property; the effect is the same
            // because the setter only stores the value.
            payTime="";
        }
    }
    /// <summary>
    /// Status, error, transaction id and balance, all as strings. With no constructor, every member
    /// is null until set or read from a payload that contains it.
    /// </summary>
    [Serializable()]
    [DataContract]
    public class PosO2OResponse_lpq
    {
        private String status;
        [DataMember]
        public String Status
        {
            get { return status; }
            set { status = value; }
        }
        private String error_info;
        [DataMember]
        public String Error_info
        {
            get { return error_info; }
            set { error_info = value; }
        }
        private String transid;
        [DataMember]
        public String Transid
        {
            get { return transid; }
            set { transid = value; }
        }
        /// <summary>
        /// Balance is text, so arithmetic on it needs a parse step, which fails on null or
        /// non-numeric content.
        /// </summary>
        private String balance;
        [DataMember]
        public String Balance
        {
            get { return balance; }
            set { balance = value; }
        }
    }
    /// <summary>
    /// Request body for a sale. The public properties are lower-case and wrap capitalized private
    /// fields, and [DataMember] on the properties makes the lower-case names, such as "terminal_no"
    /// and "total_fee", the wire names. With no Order set, data-contract serializers write members
    /// in alphabetical order, not declaration order: dynamic_id, oto_pid, out_trade_no, sign,
    /// subject, terminal_no, timestamp, total_fee.
    /// </summary>
    [Serializable()]
    [DataContract]
    public class STZFB_saleJson
    {
        /// <summary>
        /// A capitalized private field behind a lower-case public property; the field itself is not
        /// serialized because only the property carries [DataMember].
        /// </summary>
        private String Terminal_no;
        [DataMember]
        public String terminal_no
        {
            get { return Terminal_no; }
            set { Terminal_no = value; }
        }
        private String Timestamp;
        [DataMember]
        public String timestamp
        {
            get { return Timestamp; }
            set { Timestamp = value; }
        }
        private String Subject;
        [DataMember]
        public String subject
        {
            get { return Subject; }
            set { Subject = value; }
        }
        private String Dynamic_id;
        [DataMember]
        public String dynamic_id
        {
            get { return Dynamic_id; }
            set { Dynamic_id = value; }
        }
        /// <summary>
        /// The amount travels as a string, so the caller decides its formatting; nothing here
        /// validates it.
        /// </summary>
        private String Total_fee;
        [DataMember]
        public String total_fee
        {
            get { return Total_fee; }
            set { Total_fee = value; }
        }
        private String Out_trade_no;
        [DataMember]
        public String out_trade_no
        {
            get { return Out_trade_no; }
            set { Out_trade_no = value; }
        }
        private String Oto_pid;
        [DataMember]
        public String oto_pid
        {
            get { return Oto_pid; }
            set { Oto_pid = value; }
        }
        /// <summary>
        /// Holds whatever value the caller assigns; nothing in this class computes or checks it.
        /// </summary>
        private String Sign;
        [DataMember]
        public String sign
        {
            get { return Sign; }
            set { Sign = value; }
        }
    }
    /// <summary>
    /// Query request with the same terminal, timestamp, trade number, oto_pid and sign members as
    /// STZFB_saleJson, without subject, dynamic_id or total_fee. Unlike that class, it carries no
    /// [DataContract] or [Serializable] attribute, though its properties are marked [DataMember].
    /// </summary>
    public class STZFB_queryJson
    {
        private String Terminal_no;
        [DataMember]
        public String terminal_no
        {
            get { return Terminal_no; }
            set { Terminal_no = value; }
        }
        private String Timestamp;
        [DataMember]
        public String timestamp
        {
            get { return Timestamp; }
            set { Timestamp = value; }
        }
        private String Out_trade_no;
        [DataMember]
        public String out_trade_no
        {
            get { return Out_trade_no; }
            set { Out_trade_no = value; }
        }
        private String Oto_pid;
        [DataMember]
        public String oto_pid
        {
            get { return Oto_pid; }
            set { Oto_pid = value; }
        }
        private String Sign;
        [DataMember]
        public String sign
        {
            get { return Sign; }
            set { Sign = value; }
        }
    }
    /// <summary>
    /// Cancel request; it adds a service member to the query members. Like STZFB_queryJson, it has
    /// [DataMember] on its properties but no class-level attributes, and every member is null until
    /// set because there is no constructor.
    /// </summary>
    public class ST_cancelJson
    {
        private String Terminal_no;
        [DataMember]
        public String terminal_no
        {
            get { return Terminal_no; }
            set { Terminal_no = value; }
        }
        private String Service;
        [DataMember]
        public String service
        {
            get { return Service; }
            set { Service = value; }
        }
        private String Timestamp;
        [DataMember]
        public String timestamp
        {
            get { return Timestamp; }
            set { Timestamp = value; }
        }
        private String Out_trade_no;
        [DataMember]
        public String out_trade_no
        {
            get { return Out_trade_no; }
            set { Out_trade_no = value; }
        }
        private String Oto_pid;
        [DataMember]
        public String oto_pid
        {
            get { return Oto_pid; }
            set { Oto_pid = value; }
        }
        private String Sign;
        [DataMember]
        public String sign
        {
            get { return Sign; }
            set { Sign = value; }
        }
    }
    /// <summary>
    /// Refund request built from the cancel request's members plus refund_fee and out_request_no,
    /// all as strings.
    /// </summary>
    public class ST_refundJson
    {
        private String Terminal_no;
        [DataMember]
        public String terminal_no
        {
            get { return Terminal_no; }
            set { Terminal_no = value; }
        }
        private String Service;
        [DataMember]
        public String service
        {
            get { return Service; }
            set { Service = value; }
        }
        private String Refund_fee;
        [DataMember]
        public String refund_fee
        {
            get { return Refund_fee; }
            set { Refund_fee = value; }
        }
        private String Timestamp;
        [DataMember]
        public String timestamp
        {
            get { return Timestamp; }
            set { Timestamp = value; }
        }
        /// <summary>
        /// Stored separately from out_trade_no, so one trade number can be sent with different
        /// values here; nothing in this class ties the two together.
        /// </summary>
        private String Out_request_no;
        [DataMember]
        public String out_request_no
        {
            get { return Out_request_no; }
            set { Out_request_no = value; }
        }
        private String Out_trade_no;
        [DataMember]
        public String out_trade_no
        {
            get { return Out_trade_no; }
            set { Out_trade_no = value; }
        }
        private String Oto_pid;
        [DataMember]
        public String oto_pid
        {
            get { return Oto_pid; }
            set { Oto_pid = value; }
        }
        private String Sign;
        [DataMember]
        public String sign
        {
            get { return Sign; }
            set { Sign = value; }
        }
    }
    /// <summary>
    /// Sale request with the same members as STZFB_saleJson plus service. It carries [Serializable]
    /// and [DataContract], so its wire names are the lower-case property names.
    /// </summary>
    [Serializable()]
    [DataContract]
    public class STWX_saleJson
    {
        /// <summary>
        /// The only member that STZFB_saleJson lacks; like the rest, it starts null.
        /// </summary>
        private String Service;
        [DataMember]
        public String service
        {
            get { return Service; }
            set { Service = value; }
        } 
        private String Terminal_no;
        [DataMember]
        public String terminal_no
        {
            get { return Terminal_no; }
            set { Terminal_no = value; }
        }
        private String Timestamp;
        [DataMember]
        public String timestamp
        {
            get { return Timestamp; }
            set { Timestamp = value; }
        }
        private String Subject;
        [DataMember]
        public String subject
        {
            get { return Subject; }
            set { Subject = value; }
        }
        private String Dynamic_id;
        [DataMember]
        public String dynamic_id
        {
            get { return Dynamic_id; }
            set { Dynamic_id = value; }
        }
        private String Total_fee;
        [DataMember]
        public String total_fee
        {
            get { return Total_fee; }
            set { Total_fee = value; }
        }
        private String Out_trade_no;
        [DataMember]
        public String out_trade_no
        {
            get { return Out_trade_no; }
            set { Out_trade_no = value; }
        }
        private String Oto_pid;
        [DataMember]
        public String oto_pid
        {
            get { return Oto_pid; }
            set { Oto_pid = value; }
        }
        private String Sign;
        [DataMember]
        public String sign
        {
            get { return Sign; }
            set { Sign = value; }
        }
    }
    /// <summary>
    /// Query request matching STZFB_queryJson plus service, and, like it, without class-level
    /// attributes.
    /// </summary>
    public class STWX_queryJson
    {
        private String Service;
        [DataMember]
        public String service
        {
            get { return Service; }
            set { Service = value; }
        }
        private String Terminal_no;
        [DataMember]
        public String terminal_no
        {
            get { return Terminal_no; }
            set { Terminal_no = value; }
        }
        private String Timestamp;
        [DataMember]
        public String timestamp
        {
            get { return Timestamp; }
            set { Timestamp = value; }
        }
        private String Out_trade_no;
        [DataMember]
        public String out_trade_no
        {
            get { return Out_trade_no; }
            set { Out_trade_no = value; }
        }
        private String Oto_pid;
        [DataMember]
        public String oto_pid
        {
            get { return Oto_pid; }
            set { Oto_pid = value; }
        }
        private String Sign;
        [DataMember]
        public String sign
        {
            get { return Sign; }
            set { Sign = value; }
        }
    }
 
    
}
