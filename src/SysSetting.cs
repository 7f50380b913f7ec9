/*
 * Keeps play scripts per content type as XML: SysSettingData is the serialized form, and
 * SysSetting holds it together with a dictionary that indexes the same ContentPlayScripts objects
 * by ContentType. SetSystemSettingXML replaces the data, rebuilds the dictionary and adds an empty
 * entry for each type in m_MultimediaContentType that the XML lacks, so that field must be set
 * first. GetSystemSettingXML writes the current data back, including those added entries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace MelraBex
{
    [Serializable()]
    public class ContentPlayScripts
    {
        string _ContentType;
        public string ContentType
        {
            get { return _ContentType; }
            set { _ContentType = value; }
        }
        string _PlayScripts;
        public string PlayScripts
        {
            get { return _PlayScripts; }
            set { _PlayScripts = value; }
        }
    }

    [Serializable()]
    public class SysSettingData
    {
        public List<ContentPlayScripts> m_PlayScriptsList;

        public SysSettingData()
        {
            m_PlayScriptsList = new List<ContentPlayScripts>();
        }
    }

    public class SysSetting
    {
        public string m_MultimediaContentType = "";
        private SysSettingData m_SysSettingData;
        public Dictionary<string, ContentPlayScripts> m_PlayScriptsList;

        public SysSetting()
        {
            m_SysSettingData = new SysSettingData();
            m_PlayScriptsList = new Dictionary<string, ContentPlayScripts>();
        }

        public string GetSystemSettingXML()
        {
            StringWriter writer = new StringWriter();
            XmlSerializer xmlSerialize = new XmlSerializer(typeof(SysSettingData));
            XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
            // Mapping the empty prefix to the empty namespace stops the serializer from writing
            // its default xsi and xsd declarations on the root element.
            namespaces.Add(string.Empty, string.Empty);
            xmlSerialize.Serialize(writer, m_SysSettingData, namespaces);
            return writer.ToString();
        }

        public bool SetSystemSettingXML(string xmlString)
        {
            SysSettingData oldData = m_SysSettingData;
            try
            {
                if (string.IsNullOrEmpty(xmlString))
                {
                    return false;
                }

                // Everything up to the first '>' is dropped because the text is re-encoded as
                // UTF-8 below, and a declaration naming another encoding would clash with those
                // bytes.
                if (xmlString.StartsWith("<?"))
                {
                    int pos = xmlString.IndexOf(">");
                    xmlString = xmlString.Substring(pos + 1);
                }

                XmlSerializer xmlSerialize = new XmlSerializer(typeof(SysSettingData));
                MemoryStream reader = new MemoryStream(Encoding.UTF8.GetBytes(xmlString));
                m_SysSettingData = (SysSettingData)xmlSerialize.Deserialize(reader);
            }
            catch (Exception ex)
            {
                DataProcessorsBase.DumpError(ex);
                return false; 
            }

            // This point is reached only after parsing succeeded, so a rejected string leaves both
            // the old data and the old dictionary in place.
            Dictionary<string, ContentPlayScripts> oldList = new Dictionary<string, ContentPlayScripts>(m_PlayScriptsList);
            m_PlayScriptsList.Clear();
            try
            {
                foreach (ContentPlayScripts ps in m_SysSettingData.m_PlayScriptsList)
                {
                    m_PlayScriptsList.Add(ps.ContentType, ps);
                }

                // Splitting the default empty string yields one empty type, so an entry with
                // ContentType "" is added. A duplicate or null ContentType in the XML makes Add
                // throw; the catch below logs it, puts back the old data and dictionary, and
                // the method returns false.
                foreach (string s in m_MultimediaContentType.Split(new char[] { ',' }))
                {
                    if (!m_PlayScriptsList.ContainsKey(s))
                    {
                        ContentPlayScripts c = new ContentPlayScripts();
                        c.ContentType = s;
                        m_PlayScriptsList.Add(c.ContentType, c);
                        m_SysSettingData.m_PlayScriptsList.Add(c);
                    }
                }
            }
            catch (Exception ex)
            {
                DataProcessorsBase.DumpError(ex);
                m_PlayScriptsList.Clear();
                foreach (KeyValuePair<string, ContentPlayScripts> kv in oldList)
                {
                    m_PlayScriptsList.Add(kv.Key, kv.Value);
                }
                m_SysSettingData = oldData;
                return false;
            }

            return true; 
        }
    }
}
