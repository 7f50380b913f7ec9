/*
 * Parses an XML command document into a list of named FormDataList groups, one group per child
 * node of the root element. The string constructor hands its text to FromXML, which parses it and
 * passes the root's child nodes to the node-list overload. That overload builds one group per node
 * and fills it through the per-node overload. Only after every group has been added does it run
 * the VerifyRemoteCommand hook. GetItemList and GetInstallCode then read the groups by their
 * uppercased element names.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace MelraBex
{
    public class RemoteCommand : List<FormDataList>
    {
        public string m_ClientSystemID;
        public int m_ClientRecordID;
        public int m_RecordType;
        public string m_XMLText;        
        /// <summary>
        /// The constructor runs FromXML, so an override of VerifyRemoteCommand runs before a
        /// derived class's own constructor body has executed.
        /// </summary>
        public RemoteCommand(string xmltext)
        {
            m_XMLText = xmltext;
            FromXML(m_XMLText);
        }
        /// <summary>
        /// Linear scan with an exact, case-sensitive comparison that returns the first match or
        /// null; group names are stored uppercased, so a lowercase name never matches.
        /// </summary>
        public FormDataList GetItemList(string name)
        {
            for (int i = 0; i < this.Count; i++)
            {
                if (this[i].m_ListName == name)
                {
                    return this[i];
                }
            }
            return null;
        }
        public virtual void VerifyRemoteCommand()
        {
        }
        public void FromXML(string xmltext)
        {
            // The header fields are reset, but groups already in the list are not removed, so
            // calling FromXML again appends to the existing groups.
            m_ClientSystemID = "";
            m_ClientRecordID = 0;
            m_RecordType = 0;
            if (xmltext == null || xmltext.Length == 0)
            {
                return;
            }
            try
            {
                XmlDocument doc = new XmlDocument();
                // A null resolver keeps LoadXml from fetching external DTDs or entities.
                doc.XmlResolver = null;
                doc.LoadXml(xmltext);
                FromXML(doc.DocumentElement.ChildNodes);
                // Runs only after every group has been added, so an override sees the complete
                // list; exceptions from it and from LoadXml reach the caller through the rethrow.
                VerifyRemoteCommand();
            }
            catch(Exception)
            {
                throw;
            }
        }
        public bool FromXML(System.Xml.XmlNodeList moduleNodeList)
        {
            try
            {
                // Exceptions are swallowed and true is returned either way, and groups added
                // before a failure stay in the list. Non-element nodes such as comments also
                // become groups, named like "#COMMENT", and stay empty because they have no
                // attributes.
                for (int i = 0; i < moduleNodeList.Count; i++)
                {
                    XmlNode root = moduleNodeList[i];
                    FormDataList itemlist = new FormDataList();
                    itemlist.m_ListName = root.Name.ToUpper();
                    FromXML(itemlist, root);
                    this.Add(itemlist);
                }
                return true;
            }
            catch (System.Exception)
            {
            }
            return true;
        }
        public bool FromXML(FormDataList itemlist, XmlNode root)
        {           
            try
            {
                // Returns false without adding items; the node-list overload ignores this result
                // and still adds the group.
                if (root == null || root.Attributes == null)
                {
                    return false;
                }
                FormData data;
                // An element with child nodes takes its items from those children and reads its
                // attributes only for recordid. An element without children takes its items from
                // its attributes. Text content counts as a child, so <A>x</A> yields one item
                // named "#text".
                if (root.HasChildNodes)
                {
                    foreach (XmlAttribute attr in root.Attributes)
                    {
                        String name = attr.Name.ToLower();
                        String value = attr.Value;
                        if (name == "recordid")
                        {
                            int id = FormDataList.ConvertInt(value);
                            // Zero and negative ids are ignored, and a later id never overwrites
                            // one already set, so the first positive recordid wins.
                            if (id > 0 && itemlist.RecordID == 0)
                            {
                                itemlist.RecordID = id;
                            }
                        }
                    }
                    XmlNode node = root.FirstChild;
                    while(node != null)
                    {
                        data = null;
                       String name1 = node.Name.ToLower();
                       String value1 = node.InnerText;
                        if (name1 == "recordid")
                        {
                            int id = FormDataList.ConvertInt(value1);
                            if (id > 0 && itemlist.RecordID == 0)
                            {
                                itemlist.RecordID = id;
                            }
                            node = node.NextSibling;
                            continue;
                        }
                        // Example: <REGISTRATION
                        // recordid="5"><InstallCode>AB</InstallCode></REGISTRATION> gives group
                        // REGISTRATION with RecordID 5 and one DATA_BLOCK item "installcode" with
                        // value "AB".
                        data = FormDataList.CreateItem((Int16)FormDataList.DATATYPE.DATA_BLOCK, name1, value1);
                        itemlist.AddItem(data);
                        node = node.NextSibling;
                    }
                    return true;
                }
                foreach (XmlAttribute attr in root.Attributes)
                {
                    String name = attr.Name.ToLower();
                    String value = attr.Value;                   
                    if (name == "recordid")
                    {
                        int id = FormDataList.ConvertInt(value);
                        if (id > 0 && itemlist.RecordID == 0)
                        {
                            itemlist.RecordID = id;
                        }
                        continue;
                    }
                    data = FormDataList.CreateItem((Int16)FormDataList.DATATYPE.DATA_BLOCK, name, value);
                    itemlist.AddItem(data);
                }              
            }
            catch (System.Exception)
            {
                return false;
            }           
            return true;
        }
        public string GetInstallCode()
        {
            try
            {
                // Returns "" when there is no REGISTRATION group or when the lookup throws.
                FormDataList itemlist = GetItemList("REGISTRATION");
                if (itemlist == null)
                {
                    return "";
                }
                return itemlist.ValueString("INSTALLCODE");
            }
            catch(Exception)
            {
            }
            return "";
        }
    }
}
