using System;

namespace PosProcLibrary.Proc.SQB
{
    public class WoSaiDataActivateReq
    {
        //必选项
        public String app_id; //AppInfo.getAppId
        /// <summary>
        /// The activation code is valid for only 120 seconds, so activation has to be sent soon
        /// after the code is obtained.
        /// </summary>
        public String code; //收钱吧官网生成的激活码，必须在120秒内完成激活，否则激活码失效
        public String device_id; //终端机的唯一标识字符串，如IMEI号、商户门店编号等8-32个长度的字符串

        //可选项
        public String vendor_sn; //同POST请求URL中的vendor_sn
        public String vendor_key; //厂商密钥，用于对请求签名，请参见5.3.1节
        public String client_sn; //厂商系统的订单号，8-32个长度的字符串，在厂商系统保持唯一，预留字段，不保证唯一
        public String name; //终端设备名称，便于区分的别名标识
        public String os_info; //操作系统信息，在某些操作系统上禁止APP获取系统信息
        public String sdk_version; //华势SDK名称和版本号，如：woxin_R3_D2.0.7
    }

    public class WoSaiDataActivateResp
    {
        //必选项
        public String result_code; //SUCCESS / ERROR
        public String errorCode; //仅当result_code=ERROR时，该值有效
        public String errorMsg; //仅当result_code=ERROR时，该值有效
        /// <summary>
        /// terminal_sn and terminal_key have to be stored locally, because check-in and every later
        /// request need them.
        /// </summary>
        public String terminal_sn; //终端激活成功后，服务器返回有效的终端机唯一标识，用于后续的相关签到签名业务处理，终端激活签到成功后需要将本值存储到本地
        public String terminal_key; //终端激活成功后，与terminal_sn配套的签名密钥，需要存储到本地
    }

    public class WoSaiDataCheckInReq
    {
        //必选项
        public String terminal_sn; //终端激活成功后，由激活返回的终端sn号
        /// <summary>
        /// The check-in request is signed with the terminal_key returned by activation, so
        /// activation must come before check-in.
        /// </summary>
        public String terminal_key; //终端激活成功后，由激活返回的终端key用于对签到请求的签名
        public String device_id; //8-32位的设备唯一识别串

        //可选项
        public String client_sn; //厂商系统的订单号，8-32个长度的字符串，在厂商系统保持唯一，预留字段，不保证唯一
        public String os_info; //操作系统信息，在某些操作系统上禁止获取系统信息
        public String sdk_version; //华势SDK名称和版本号，如：woxin_R3_D2.0.7
    }

    public class WoSaiDataCheckInResp
    {
        //必选项
        public String result_code; //SUCCESS/ERROR
        public String errorCode; //仅当result_code=ERROR时，该值有效
        public String errorMsg; //仅当result_code=ERROR时，该值有效
        public String terminal_sn; //终端激活成功后，服务器返回有效的终端机唯一标识，用于后续的相关业务处理
        public String terminal_key; //终端激活成功后，与terminal_sn配套的签名密钥，终端存储到本地的密钥和终端机唯一标识与后续请求的结果没有关联
    }

    /// <summary>
    /// Request body for a scanned-code charge; amounts are strings in fen, not decimal yuan.
    /// </summary>
    public class WoSaiDataSaleReq
    {
        /// <summary>
        /// posId sits beside the protocol fields; the comments mark it as neither required nor
        /// optional.
        /// </summary>
        public String posId;

        //必选项
        public String terminal_sn; //终端激活成功后，由激活返回的终端sn号
        public String client_sn; //厂商系统的订单号，8-32个长度的字符串（长度范围由各支付通道正文档保持一致）在您的系统保持唯一，预留字段，不保证唯一
        /// <summary>
        /// Amount is in fen, so 12.50 yuan is sent as "1250"; the comment says it must be above
        /// zero but warns it may be negative.
        /// </summary>
        public String total_amount; //交易金额，单位为分，必须大于0, 改值有可能为负数，请注意
        public String payway; //支付方式，1：支付宝；2：微信；3：翼支付, <4-现金;5-刷卡;8-聚合码;11-银联二维码>（码支付必选，刷卡支付可选）
        /// <summary>
        /// A payment code is 18 digits for Alipay and 16 for WeChat.
        /// </summary>
        public String dynamic_id; //付款码数字(支付宝18位，微信16位)（刷卡支付必选，码支付可选）
        public String subject; //商品标题“必填项”,可以根据支付渠道限制长度
        /// <summary>
        /// The operator name has to be 8 to 12 characters, otherwise reconciliation goes wrong.
        /// </summary>
        public String sOperator; //操作员名称，必须8-12个长度，否则对账会错误

        //可选项
        public String description; //商品标题“必填项”，可以根据支付渠道限制长度
        /// <summary>
        /// Coordinates are sent with no point or comma and padded with zeros on the right.
        /// </summary>
        public String longitude; //经度，GPS 或百度坐标系 30.33825604 ，不足的右边补0，不需要逗号和小数点。
        public String latitude; //纬度。GPS 或百度坐标系 120.02906956 ，不足的右边补0，不需要逗号和小数点。
        public String device_id; //厂商终端机的信息，8-32个长度字符串
        public String extended; //特定渠道发起的额外参数(perator:可在对账平台上站点，以门店名称返回)
        public String reflect; //商户自定义，异步通知返回
        public String notify_url; //回调商户网关URL，指定交易支付相关的通知发往商户方的哪个网关URL，返回结果请参见7.1节
        public String terminal_key; //终端激活成功后，由激活返回的终端key用于对签到请求的签名
    }

    public class WoSaiDataSaleResp
    {
        //必选项
        public String result_code; //SUCCESS/FAILURE
        public String error_code; //错误码，参见9.2章节
        public String error_message; //出错提示信息
        public String terminal_sn; //终端机的唯一标识
        public String sn; //订单在华势云端的流水号，32位长度
        public String client_sn; //厂商系统订单号，8-32个字符，由厂商系统自定义，华势系统保障唯一，用于对账平台查询交易
        public String trade_no; //订单在通道的订单号，不超过64位，具体以各渠道交易单号为准
        public String status; //枚举值
        /// <summary>
        /// If an error comes back, order_status is FAILED whatever else the response holds.
        /// </summary>
        public String order_status; //订单的状态，可能是SUCCESS、FAILED、REFUND和PEDDING，如果返回错误，该节点取值为FAILED
        public String payway; //订单的支付方式 1：支付宝 2：微信 3：翼支付 8：聚合码 11：银联二维码，具体联系华势 4：现金 5：刷卡
        public String sub_payway; //二级支付方式：2-微信扫码 1501-微信公众账号 1502-微信小程序1102-支付宝扫码 1101-支付宝服务窗
        public String payer_uid; //付款方，可能为空
        public String payer_login; //付款方用户 ，在支付宝场景下是支付宝账户pid，可能为空
        public String total_amount; //交易金额
        public String net_amount; //实收金额(未扣除手续费)
        public String subject; //订单简介，有可能为空
        public String finish_time; //订单完成时间
        public String sOperator; //操作员
        public String payment_list; //优惠券的明细列表，json string
    }

    /// <summary>
    /// Request body for a pre-order, which creates an order to be paid by scanning, with no buyer
    /// code.
    /// </summary>
    public class WoSaiDataPreSaleReq
    {
        public String posId;

        //必选项
        public String terminal_sn; //终端激活成功后，由激活返回的终端sn号
        public String terminal_key; //终端激活成功后
        public String client_sn; //厂商系统的订单号，8-32个长度的字符串，在厂商系统保持唯一，预留字段，不保证唯一
        public String total_amount; //交易金额，单位为分，必须大于0
        public String payway; //支付方式， 1：支付宝， 2：微信， 3：翼支付
        public String sub_payway; //  二级支付方式，1101：支付宝服务窗， 1102：支付宝扫码， 1103：支付宝WAP， 1501; 微信公众号，1502：微信小程序
        public String payer_uid; //付款方，可能为空
        public String subject; //商品标题“必填项”，可以根据支付渠道限制长度
        public String sOperator; //操作员名称，必须8-12个长度，否则对账会错误

        //可选项
        public String description; //描述、备注，用于对账平台查询等
        public String longitude; //经度，GPS 或百度坐标系， 30.33825604, 不足的右边补0，不需要逗号和小数点
        public String latitude; //纬度，GPS 或百度坐标系， 120.02906956
        public String extended; //特定渠道发起的额外参数，可以设置订单退款期限，保证商户可以退款多少天的金额，单位天
        public String goods_details; //商品详情，用来描述商品信息，具体要求参见7.2的描述
        public String reflect; //64个ASCII字符，商户自定义，异步通知返回
        public String notify_url; //回调商户网关URL，指定交易支付相关的通知发往商户方的哪个网关URL
    }

    public class WoSaiDataPreSaleResp
    {
        public String sn; //订单在华势的流水号，32位长度
        public String client_sn; //厂商系统的订单号，8-32个长度的字符串，在厂商系统保持唯一，预留字段，不保证唯一
        public String trade_no; //订单在通道的订单号，不超过64位，以通道返回为准
        public String status; //枚举值
        public String order_status; //订单的状态，可能是SUCCESS、FAILED、REFUND和PEDDING，如果返回错误，该节点取值为FAILED
        public String payway; //订单的支付方式 1：支付宝 2：微信 3：翼支付 8：聚合码 11：银联二维码，具体联系华势 4：现金 5：刷卡
        public String sub_payway; //二级支付方式：1101：支付宝服务窗 1501：微信公众号 1506: 微信小程序 1101：	支付宝扫码 1502：微信WAP
        /// <summary>
        /// Pre-order returns a QR code text for the customer to scan, where a sale would take the
        /// buyer's code.
        /// </summary>
        public String qr_code; //二维码的文本内容
        public String total_amount; //交易金额
        public String net_amount; //实收金额(限支付方式为银联二维码)
        public String subject; //订单简介，有可能为空
        public String sOperator; //操作员名称，8-12个字符
        public String payment_list; //优惠券的明细列表，json string
        public String result_code; //SUCCESS/FAILED
        public String error_code; //错误码，参见《移动应用接口协议V_3.0_final》9.2章节
        public String error_message; //出错提示信息
        public String status_code; //订单状态码，参见《移动应用接口协议V_3.0_final》7.1章节
    }

    public class WoSaiDataRefundReq
    {
        public String posId;

        //必选项
        public String terminal_sn; //终端激活成功后，由激活返回的终端sn号
        public String terminal_key; //终端激活成功后，由激活返回的终端key用于对签到请求的签名
        /// <summary>
        /// sn and client_sn both have to be present to identify the order being refunded.
        /// </summary>
        public String sn; //{sn和client_sn二者必传}华势唯一订单号
        public String client_sn; //{sn和client_sn二者必传}厂商系统内部订单号
        public String client_tsn; //厂商系统内部退款编号
        /// <summary>
        /// If no refund number is given, the server generates one itself.
        /// </summary>
        public String refund_request_no; //退款编号，8-32个长度，如果不指定，系统自动产生该编号
        public String sOperator; //操作员，必选项

        //可选项
        public String refund_amount; //退款金额，如果输入该金额，则只退款部分金额，如果不输入，则全部退款
    }

    public class WoSaiDataRefundResp
    {
        //必选项
        public String result_code; //SUCCESS / ERROR
        public String error_code; //仅当result_code=ERROR时，该值有效
        public String error_message; //仅当result_code=ERROR时，该值有效
        public String terminal_sn; //终端激活成功后，服务器返回有效的终端机唯一标识，用于后续的相关签到签名业务处理，终端激活签到成功后需要将本值存储到本地
        public String sn; //订单在华势六千米的订单流水号，32位长度
        public String client_sn; //厂商系统的订单号，8-32个长度的字符串，在厂商系统保持唯一，预留字段，不保证唯一
        public String status; //枚举值
        public String order_status; //订单的状态，可能是TRADE_SUCCESS、TRADE_CLOSED
        public String trade_no; //六千米交易号，全局唯一
        public String total_amount; //交易金额
        public String net_amount; //实收金额(限支付方式为银联二维码)
        public String finish_time; //订单完成时间
        public String channel_finish_time; //支付通道成功时间，部分渠道可能为空
        public String subject; //该订单的备注或说明
        public String sOperator; //操作员，8-12个长度
    }

    public class WoSaiDataQueryReq
    {
        public String posId;

        //必选项
        public String terminal_sn; //终端激活成功后，由激活返回的终端sn号
        public String terminal_key; //终端激活成功后，由激活返回的终端key用于对签到请求的签名
        public String sn; //{sn和client_sn二者必传}华势唯一订单号
        public String client_sn; //{sn和client_sn二者必传}厂商系统内部订单号
    }

    public class WoSaiDataQueryResp
    {
        //必选项
        public String result_code; //SUCCESS / ERROR
        public String error_code; //仅当result_code=ERROR时，该值有效
        public String error_message; //仅当result_code=ERROR时，该值有效
        public String terminal_sn; //终端激活成功后，服务器返回有效的终端机唯一标识，用于后续的相关签到签名业务处理，终端激活签到成功后需要将本值存储到本地
        public String sn; //订单在华势六千米的订单流水号，32位长度
        public String client_sn; //厂商系统的订单号，8-32个长度的字符串，在厂商系统保持唯一，预留字段，不保证唯一
        public String status; //枚举值
        public String order_status; //订单的状态，可能是TRADE_SUCCESS、TRADE_CLOSED
        public String trade_no; //六千米交易号，全局唯一
        public String total_amount; //交易金额
        public String net_amount; //实收金额(限支付方式为银联二维码)
        public String finish_time; //订单完成时间
        public String channel_finish_time; //支付通道成功时间，部分渠道可能为空
        public String subject; //该订单的备注或说明
        public String sOperator; //操作员，8-12个长度
        public String payment_list; //优惠券的明细列表，json string
    }
}
