/*
 * Extension-method forms of XmlUtils and CommonUtils helpers. Each method passes its arguments
 * unchanged to the static helper of the same name and returns that result, so the parsing, default
 * values and money conversion rules live only in those helpers. The class keeps no state and needs
 * no call order.
 */
using System.Xml;

namespace CommonService.Utils.Common
{
    /// <summary>
    /// XmlUtils、CommonUtils 读子节点值与金额换算的扩展方法写法（node.GetChildNodeValue("x")、"1.00".StringToMoney()）
    /// </summary>
    public static class ConvertExtensions
    {
        public static string GetChildNodeValue(this XmlNode parentNode, string targetName, bool isDigital = false)
        {
            return XmlUtils.GetChildNodeValue(parentNode, targetName, isDigital);
        }

        public static int GetChildNodeValueInt(this XmlNode parentNode, string targetName)
        {
            return XmlUtils.GetChildNodeValueInt(parentNode, targetName);
        }

        public static double GetChildNodeValueDouble(this XmlNode parentNode, string targetName)
        {
            return XmlUtils.GetChildNodeValueDouble(parentNode, targetName);
        }

        public static int StringToMoney(this string str)
        {
            return CommonUtils.StringToMoney(str);
        }

        public static double MoneyToDouble(this int money)
        {
            return CommonUtils.MoneyToDouble(money);
        }
    }
}
