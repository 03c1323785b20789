/*
 * Defines field-only shapes for member login and receiver list paging. P_ReceiverList extends
 * MemberLoginReq, so one object carries the member identifiers together with paging values.
 */
using System.Collections.Generic;

namespace CommonService.PubData
{
    /// <summary>
    /// 集成中台会员实体
    /// </summary>
    public class PlatformMemberData
    {
        public class P_ReceiverList : MemberLoginReq
        {
            public int pageNo;
            public int pageSize;

            public P_ReceiverList()
            { 
                // Paging defaults to the first page of 10 entries. ReceiverListReq has the same
                // fields but no constructor, so its values start at 0.
                pageNo=1;
                pageSize=10;
            }
        }
        public class R_ReceiverList
        {
            /// <summary>
            /// Left null by the constructor, unlike the lists in the ERP shapes.
            /// </summary>
            public List<ReceiverItem> receiverList;
            public R_ReceiverList()
            {
            }
        }
        public class MemberLoginReq
        {
            public string memberid;
            public string openid;
            public string unionid;
            public string channelCode;
            public string securityCode;
        }
        public class MemberLoginRes
        {
            public string token;
        }

        public class ReceiverListReq
        {
            public int pageNo;
            public int pageSize;
        }
        public class ReceiverItem
        { 
            public int userId;
            public int inx;
            public string name;
            public string post;
            public string phone;
            public string mphone;
            public string areaCode;
            public string areaName;
            public string address;
            public int isDefault;
        }
    }
}
