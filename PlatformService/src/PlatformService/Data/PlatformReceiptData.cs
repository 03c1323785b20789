/*
 * Nested classes with public fields describe a request to create receipt vouchers. One
 * ReceiptCreateReq names the original order, its sale or refund type and its channel, and its list
 * holds one ReceiptItem per receipt, since an order may carry several. The tax-invoice fields on
 * each item sit beside the plain receipt fields rather than in a separate type.
 */
using System;
using System.Collections.Generic;

namespace PlatformService.Data
{
    public class PlatformReceiptData
    {

        /// <summary>创建小票凭证</summary>
        public class ReceiptCreateReq
        {
            /// <summary>原始订单号</summary>
            public string orderNum;
            /// <summary>原始订单类型 sale(销售) refund(退款)</summary>
            public string orderType;
            /// <summary>通道方</summary>
            public string channelCode;
            /// <summary>支付订单号</summary>
            public string isTradeNo;
            
            /// <summary>小票信息(存在多张小票情况)</summary>
            public List<ReceiptItem> list;
        }
        /// <summary>
        /// isVAT is a string holding "1" or "0", not an int like the flags elsewhere. money is
        /// decimal so currency amounts stay exact.
        /// </summary>
        public class ReceiptItem
        {
            /// <summary>售货员号</summary>
            public string receiptCode;
            /// <summary>小票编号</summary>
            public string receiptNo;
            /// <summary>小票类型 pjxp v(添加加签信息la才启用)</summary>
            public string Type;
            /// <summary>是否是税票 1是 0不是</summary>
            public string isVAT;
            /// <summary>小票金额</summary>
            public decimal money;
            /// <summary>税票：纳税人识别号</summary>
            public string identificationNo;
            /// <summary>税票：公司抬头</summary>
            public string title;
            /// <summary>税票：地址</summary>
            public string address;
            /// <summary>税票：电话</summary>
            public string phone;
            /// <summary>税票：银行</summary>
            public string bank;
            /// <summary>税票：银行账号</summary>
            public string accountNo;
            /// <summary>税票：手机号</summary>
            public string mobileNo;
            /// <summary>税票：邮箱</summary>
            public string email;
        }

    }
}
