/*
 * Applies XSLT stylesheets, given as XML text, to XML text and returns the output as a string. A
 * stylesheet can be compiled once in the constructor and reused, or compiled on each call. Both
 * the XML and the stylesheets are parsed with the XmlResolver set to null. Failures produce an
 * empty result and append their message to m_ErrorMessage.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.XPath;

namespace MelraBex
{
    public class AppliedXML
    {
        /// <summary>
        /// Accumulates messages from failed transforms with no separator; nothing here clears it.
        /// </summary>
        public string m_ErrorMessage = "";
        public XslTransform m_XSLT;
        public AppliedXML()
        {
        }

        public AppliedXML(string style)
        {
            m_XSLT = new XslTransform();
            // Unlike the Transform overloads, a malformed stylesheet throws out of this
            // constructor.
            m_XSLT.Load(GetXmlTextReader(style));
        }

        public XmlTextReader GetXmlTextReader(string xml)
        {
            XmlTextReader reader = new XmlTextReader(new StringReader(xml));
            reader.XmlResolver = null;
            return reader;
        }

        public string Transform(string xmltext)
        {
            if (m_XSLT == null)
                return "";
            // Returns an empty string when no stylesheet was given at construction.
            return Transform(xmltext, m_XSLT);
        }

        public string Transform(string xmltext, XslTransform xslt)
        {
            try
            {
                StringWriter sw = new StringWriter();
                XmlTextWriter xtw = new XmlTextWriter(sw);
                XmlDocument objData = new XmlDocument(); objData.XmlResolver = null; objData.LoadXml(xmltext);
                // The null argument list means the stylesheet receives no parameters or extension
                // objects.
                xslt.Transform(objData, null, xtw);
                return sw.ToString();
            }
            catch (Exception err)
            {
                m_ErrorMessage += err.Message;
                return "";
            }
        }

        public string Transform(string xmltext, string style)
        {
            try
            {
                XslTransform xslt = new XslTransform();
                xslt.Load(GetXmlTextReader(style));
                // Compiles the stylesheet on every call; load errors are caught the same way as
                // transform errors.
                return Transform(xmltext, xslt);
            }
            catch (Exception err)
            {
                m_ErrorMessage += err.Message;
                return "";
            }
        }
    }
}
