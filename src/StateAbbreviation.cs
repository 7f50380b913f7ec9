/*
 * Looks up a state's abbreviation by name in a dictionary loaded once from StateAbbreviation.xml
 * in the application root. BuildStateList fills the static field when the class is first touched,
 * and GetStateAbbreviation only reads it afterwards, so a change to the file is not seen until the
 * application domain restarts.
 */
using System;
using System.Xml;
using System.Collections.Specialized;
using System.Web;

namespace MelraBex
{
    public class StateAbbreviation
    {
        public static string GetStateAbbreviation(string state)
        {
            if (state == null)
            {
                return "";
            }
            else if (state.Length < 3)
            {
                return state;
            }

            string st = state.ToUpper();
            if (_objStateList.ContainsKey(st))
            {
                return _objStateList[st];
            }

            return "";
        }

        public static StringDictionary BuildStateList()
        {
            StringDictionary rs = new StringDictionary();
            try
            {
                XmlTextReader objxtr = new XmlTextReader(HttpRuntime.AppDomainAppPath + "StateAbbreviation.xml");
                XmlDocument doc = new XmlDocument();
                try
                {
                    objxtr.WhitespaceHandling = WhitespaceHandling.None;
                    objxtr.XmlResolver = null;
                    doc.Load(objxtr);
                }
                finally
                {
                    objxtr.Close();
                }

                XmlNodeList objNodeList = doc.DocumentElement.SelectNodes("/STATEABBREVIATION/*");
                if (objNodeList != null)
                {
                    foreach (XmlNode objNode in objNodeList)
                    {
                        XmlAttributeCollection objAttrCol = objNode.Attributes;
                        string name = objAttrCol.GetNamedItem("NAME").Value;
                        string abbreviation = objAttrCol.GetNamedItem("ABBREVIATION").Value;
                        // StringDictionary keys are case-insensitive, so the ToUpper above does
                        // not change the result, and the first entry for a name wins. An exception
                        // anywhere in the file is swallowed by the empty catch below, which keeps
                        // only the entries read before it.
                        if (rs[name] == null)
                        {
                            rs.Add(name, abbreviation);
                        }
                    }
                }
            }
            catch { }
            return rs;
        }

        public static StringDictionary _objStateList = BuildStateList();

    }
}
