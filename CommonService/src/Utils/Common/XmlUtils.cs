/*
 * Builds and reads simple XML with System.Xml. Two methods create a text element owned by a
 * document, and four read the text of a named child, converting it to string, bool, int or double.
 * The readers search only the direct children of the given node, compare Name exactly and
 * case-sensitively, stop at the first match, and return a default when nothing matches.
 */
using System;
using System.Xml;

namespace CommonService.Utils.Common
{
    public class XmlUtils
    {
        /// <summary>
        /// 增加一个子节点
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="nodeName"></param>
        /// <param name="nodeText"></param>
        public static XmlNode AppendChildNode(XmlDocument doc, string nodeName, string nodeText)
        {
            // The node belongs to doc but is not inserted; the caller must append it.
            XmlNode node2 = doc.CreateElement(nodeName);
            // InnerText escapes markup, so "a<b" is stored as text, not parsed as a child element.
            node2.InnerText = nodeText;

            return node2;
        }
        /// <summary>
        /// 增加一个元素
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="elementName"></param>
        /// <param name="elementText"></param>
        public static XmlElement AppendElement(XmlDocument doc, string elementName, string elementText)
        {
            // The element is created but not attached. The caller must append it.
            XmlElement el = doc.CreateElement(elementName);
            el.InnerText = elementText;
            return el;
        }


        public static string GetChildNodeValue(XmlNode parentNode, string targetName, bool isDigital = false)
        {
            // Only direct children are searched; Name includes any namespace prefix, so "x:amt"
            // does not match "amt".
            foreach (XmlNode node1 in parentNode.ChildNodes)
            {
                if (targetName.Equals(node1.Name)) return node1.InnerText;
            }

            // A missing child gives "0" when isDigital is set and "" otherwise; a child that is
            // present but empty returns "".
            if (isDigital) return "0";
            else return "";
        }


        public static bool GetChildNodeValueBool(XmlNode parentNode, string targetName)
        {
            foreach (XmlNode node1 in parentNode.ChildNodes)
            {
                if (targetName.Equals(node1.Name))
                {
                    // Only an exact "Y" is true; "y", "true" or "1" give false.
                    return node1.InnerText.ToString().Equals("Y");
                }
            }
            return false;
        }

        public static int GetChildNodeValueInt(XmlNode parentNode, string targetName)
        {
            int value = 0;
            foreach (XmlNode node1 in parentNode.ChildNodes)
            {
                if (targetName.Equals(node1.Name))
                {
                    if (!string.IsNullOrEmpty(node1.InnerText))
                    {
                        // Missing, empty or non-integer text leaves 0; for example, "12.5" fails
                        // int.TryParse and returns 0.
                        int.TryParse(node1.InnerText, out value);
                    }
                    break;
                }
            }
            return value;
        }

        public static double GetChildNodeValueDouble(XmlNode parentNode, string targetName)
        {
            double value = 0;
            foreach (XmlNode node1 in parentNode.ChildNodes)
            {
                if (targetName.Equals(node1.Name))
                {
                    if (!string.IsNullOrEmpty(node1.InnerText))
                    {
                        string str1 = node1.InnerText;
                        double value1 = 0;
                        // Unparsable text leaves value1 at 0, so the method returns 0.
                        double.TryParse(str1, out value1);//得到浮点型数据
                        string[] arry = str1.Split('.');
                        value = value1;
                        if (arry.Length >= 2)
                        {
                            double value2 = 0;
                            double.TryParse(arry[0], out value2);//得到整形数据
                            // When the text has a dot and its integer part parses to the same
                            // number, that number is returned. For "3.00", value1 and value2 are
                            // both 3, giving 3; for "3.5", 3.5 ≠ 3, so 3.5 is kept.
                            if (value1 == value2)
                            {
                                value = value2;
                            }
                        }
                    }
                    break;
                }
            }
            return value;
        }

    }
}
