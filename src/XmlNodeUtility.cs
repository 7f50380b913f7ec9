/*
 * Static readers that select one node by XPath and return its inner text or an attribute's text,
 * with typed variants built on the string version. GetXmlValueByXPath returns null for an empty
 * path, no match or any exception. The typed versions turn that null, or unparsable text, into 0,
 * 0M, default(DateTime) or false through TryParse.
 */
using System.Xml;

namespace MelraBex
{
    public class XmlNodeUtility
    {
        public static int GetXmlValueByXPathInteger(XmlNode xmlNode, string xPath)
        {
            return GetXmlValueByXPathInteger(xmlNode, xPath, null);
        }

        public static int GetXmlValueByXPathInteger(XmlNode xmlNode, string xPath, string attributeName)
        {
            int rlt = 0;
            // TryParse sets rlt to 0 on failure, so "abc", "" or null all give 0.
            int.TryParse(GetXmlValueByXPath(xmlNode, xPath, attributeName), out rlt);
            return rlt;
        }

        public static decimal GetXmlValueByXPathDecimal(XmlNode xmlNode, string xPath)
        {
            return GetXmlValueByXPathDecimal(xmlNode, xPath, null);
        }

        public static decimal GetXmlValueByXPathDecimal(XmlNode xmlNode, string xPath, string attributeName)
        {
            decimal dRlt = 0.0M;
            decimal.TryParse(GetXmlValueByXPath(xmlNode, xPath, attributeName), out dRlt);
            return dRlt;
        }

        public static System.DateTime GetXmlValueByXPathDateTime(XmlNode xmlNode, string xPath)
        {
            return GetXmlValueByXPathDateTime(xmlNode, xPath, null);
        }

        public static System.DateTime GetXmlValueByXPathDateTime(XmlNode xmlNode, string xPath, string attributeName)
        {
            // On failure TryParse yields DateTime.MinValue, the same as the initial value.
            System.DateTime dtRtn = new System.DateTime();
            System.DateTime.TryParse(GetXmlValueByXPath(xmlNode, xPath, attributeName), out dtRtn);
            return dtRtn;
        }

        public static bool GetXmlValueByXPathBoolean(XmlNode xmlNode, string xPath)
        {
            return GetXmlValueByXPathBoolean(xmlNode, xPath, null);
        }

        public static bool GetXmlValueByXPathBoolean(XmlNode xmlNode, string xPath, string attributeName)
        {
            bool isRtn;
            string strBox = GetXmlValueByXPath(xmlNode, xPath, attributeName);
            if (strBox != null)
            {
                // Lowercased, so "True" and "TRUE" match; only "1" or "true" count, and "yes"
                // gives false.
                strBox = strBox.ToLower();
            }
            if (strBox == "1" | strBox == "true")
            {
                isRtn = true;
            }
            else
            {
                isRtn = false;
            }
            return isRtn;
        }

        public static string GetXmlValueByXPath(XmlNode xmlNode, string xPath)
        {
            return GetXmlValueByXPath(xmlNode, xPath, null);
        }

        /// <summary>
        /// A null or empty attributeName reads the node's InnerText; otherwise the named
        /// attribute's text is read.
        /// </summary>
        public static string GetXmlValueByXPath(XmlNode xmlNode, string xPath, string attributeName)
        {
            if (xPath == null || xPath.Length == 0)
            {
                return null;
            }
            string value = null;
            try
            {
                XmlNode valueNode = xmlNode.SelectSingleNode(xPath);
                if (valueNode != null)
                {
                    if (attributeName != null && attributeName.Length > 0)
                    {
                        // For a missing attribute the indexer returns null, so the dereference
                        // throws and the catch turns this into a null result.
                        value = valueNode.Attributes[attributeName].InnerText;
                    }
                    else
                    {
                        value = valueNode.InnerText;
                    }
                }
            }
            catch { }
            return value;
        }

        /// <summary>
        /// Unlike GetXmlValueByXPath, this has no catch: a null element throws, and only a missing
        /// match returns null.
        /// </summary>
        public static string GetElementText(XmlElement objElement, string name)
        {
            XmlNode oNode = objElement.SelectSingleNode(name);
            if (oNode == null)
            {
                return null;
            }
            return oNode.InnerText;
        }
    }
}
