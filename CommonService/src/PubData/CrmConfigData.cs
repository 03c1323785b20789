/*
 * Plain bag of CRM settings: store and merchant codes, host, port, user, password, session id and
 * two URLs, all strings. Fields start as null, false or 0, and nothing here validates them.
 */
namespace CommonService.PubData
{
   public class CrmConfigData
   {
       public string storeCode; 
       public string merchantCode;
       public string storeId; 
       public string CrmIp;
       public string CrmPort; 
       public string CrmUser; 
       public string CrmPassword;
       public string sessionId; 
       public string url;
       public string czkUrl;
       /// <summary>
       /// 判断是否为新型现金卡   重新激活会员卡号、重新激活绑定和激活会员卡号、绑定会员卡第一步重新激活现金卡 
       /// </summary>
       public bool isIndepentCashCard;
       //判断门店方案是否存在卡券可用，如果卡券可用会P卡券编码  卡券编码校验为C/S-8080是处理卡券
       public string isUseCondType;
       //代表行销属性：0.不做行销 1.行销
       public int xsbj;
   }
}
