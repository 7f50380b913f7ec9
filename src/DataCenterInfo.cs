/*
 * Holds the set of data centers read from an XML settings node and answers lookups and role
 * questions about them. DataCenterConfig.ParsingXMLSetting records the system ID and takes the
 * control-center URL from the node's attributes. It then hands each DATACENTER child to
 * DataCenterInfo.ParsingXMLNode, which fills in name, URL and ID. Entries are stored under a key
 * of the form "systemID-dataCenterID", and every lookup by number rebuilds that key from
 * ConsoleRecordID, so ConsoleRecordID must equal the system ID used when parsing.
 * CurrentDataCenter's ID, together with whether a control-center URL is set, decides which role
 * the running instance takes.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Web.Script.Serialization;

namespace MelraBex
{
    /// <summary>
    /// One data center entry; DataCenterKey is what identifies it inside
    /// DataCenterConfig.DataCenterList.
    /// </summary>
    [Serializable]
    [System.Diagnostics.DebuggerDisplay("Name={Name}")]
    public class DataCenterInfo
    {
        /// <summary>
        /// Values above zero mark a real data center; zero on CurrentDataCenter means this instance
        /// is not itself a data center.
        /// </summary>
        public int DataCenterID { get; set; }
        public string DataCenterKey { get; set; }
        public string Name { get; set; }
        public string URL { get; set; }
        public DateTime LastAccess { get; set; }
        public string Source { get; set; }

        /// <summary>
        /// Fills fields from the node's attributes, with attribute names matched
        /// case-insensitively. Unknown attributes are ignored, and a null node leaves the object
        /// unchanged.
        /// </summary>
        public void ParsingXMLNode(int SystemID, XmlNode node)
        {
            if (node == null)
                return;
            foreach (XmlNode subnode in node.Attributes)
            {
                string name = subnode.Name.ToLower();
                if (name == "name")
                    this.Name = subnode.Value;
                else if (name == "url")
                    this.URL = subnode.Value;
                else if (name == "id")
                {
                    this.DataCenterID = Utils.GetObjectIntegerValue(subnode.Value);
                    // The key is built only for a positive ID, e.g. system 3 and id 7 give "3-7".
                    // Otherwise it stays null, and ParsingXMLSetting then skips the entry.
                    if (this.DataCenterID > 0)
                        this.DataCenterKey = string.Format("{0}-{1}", SystemID, this.DataCenterID);
                }
                else if (name == "datatype")
                {
                }
            }
        }
    }

    /// <summary>
    /// Keeps the control-center URL, the current instance's own data center and the keyed list of
    /// known data centers.
    /// </summary>
    [Serializable]
    [System.Diagnostics.DebuggerDisplay("URL={ControlCenterlURL}")]
    public class DataCenterConfig
    {
        public int ConsoleRecordID { get; set; }
        
        public string ControlCenterlURL { get; set; }
        public string ControlCenterlURLRoot { get; set; }

		public string ControlCenterlURLAuto { get; set; }

        public DataCenterInfo CurrentDataCenter { get; set; }
        
        public int Count { get { return this.DataCenterList.Count; } }
        public Dictionary<string, DataCenterInfo> DataCenterList { get; set; }
        /// <summary>
        /// Rebuilds the current data center's key from the new record ID, so it follows the same
        /// "recordID-dataCenterID" form as the list entries.
        /// </summary>
        public void SetConsoleRecordID(int recid)
        {
            this.ConsoleRecordID = recid;
            CurrentDataCenter.DataCenterKey = string.Format("{0}-{1}", ConsoleRecordID, CurrentDataCenter.DataCenterID);
        }
        /// <summary>
        /// A missing key yields a fresh empty DataCenterInfo rather than null, so callers see ID 0
        /// and a null Name and URL.
        /// </summary>
        public DataCenterInfo GetDataCenter(string code)
        {
            DataCenterInfo dataCenterInfo = null ;
            if (this.DataCenterList.TryGetValue(code , out dataCenterInfo))
  		    {
                return dataCenterInfo;
  		    }
			else
			{
                return new DataCenterInfo();
			}
        }

        public void SetControlCenterlURL(string url)
        {
            this.ControlCenterlURL = url;
            int index = this.ControlCenterlURL.LastIndexOf("/");
            if (index > 0)
                this.ControlCenterlURLRoot = this.ControlCenterlURL.Substring(0, index + 1);
        }

        /// <summary>
        /// The entry is created and returned even when the key already exists. In that case Add
        /// throws, the exception is ignored, and the existing list entry stays in place.
        /// </summary>
        public DataCenterInfo AddDataCenter(string DataCenterKey, string Url )
        {
            DataCenterInfo dataCenterInfo = new DataCenterInfo();
            dataCenterInfo.URL = Url;
            dataCenterInfo.DataCenterKey = DataCenterKey;
            try
            {
               this.DataCenterList.Add(DataCenterKey, dataCenterInfo);
  		    }
  		    catch (Exception ex)
  		    {
                
  		    }
            return dataCenterInfo;
        }

        public DataCenterConfig()
        {
            this.CurrentDataCenter = new DataCenterInfo();
            this.DataCenterList = new Dictionary<string, DataCenterInfo>();
        }
        /// <summary>
        /// Role checks work as follows. A positive current ID means a data center, and ID zero plus
        /// a control-center URL means the control center. A positive ID plus that URL means a data
        /// center working under a control center.
        /// </summary>
        public virtual bool IsDataCenter()
        {
            return this.CurrentDataCenter.DataCenterID > 0;
        }
        public bool IsControlCenter()
        {
            return this.CurrentDataCenter.DataCenterID == 0 && !string.IsNullOrEmpty(this.ControlCenterlURL);
        }
        public bool UsingControlCenter()
        {
            return this.CurrentDataCenter.DataCenterID > 0 && !string.IsNullOrEmpty(this.ControlCenterlURL);
        }
        public string GetDataCenterName(int id)
        {
            string datacenterkey = string.Format("{0}-{1}", ConsoleRecordID, id);
            DataCenterInfo center = GetDataCenter(datacenterkey);
            if (center == null)
                return "";
            // An unknown ID gets an empty DataCenterInfo back from GetDataCenter, and its null
            // Name becomes an empty string here.
            return center.Name ?? "";
        }
        public DataCenterInfo GetDataCenter(int id)
        {
            string datacenterkey = string.Format("{0}-{1}", ConsoleRecordID, id);
            return GetDataCenter(datacenterkey);
        }

        /// <summary>
        /// Replaces the whole list, clearing entries from any earlier call first. Of the node's own
        /// attributes, only controlcenter is acted on.
        /// </summary>
        public void ParsingXMLSetting(int SystemID, XmlNode node)
        {
            this.ConsoleRecordID = SystemID;
            this.DataCenterList.Clear();
             

            foreach (XmlNode subnode in node.Attributes)
            {
                string name = subnode.Name.ToLower();
                if (name == "controlcenter")
                {
                    this.SetControlCenterlURL(subnode.Value);
                }
                else if (name == "code")
                {

                }
            }
            // Walks the direct children in document order and parses those whose element name is
            // DATACENTER in any letter case.
            node = node.FirstChild;
            while (node != null)
            {
                string name = node.Name.ToUpper();
                if (name == "DATACENTER")
                {
                    DataCenterInfo datacenter = new DataCenterInfo();
                    datacenter.ParsingXMLNode(SystemID, node);
                    // Entries without a positive ID are skipped, and when a key repeats, the first
                    // entry is kept.
                    if (datacenter.DataCenterKey != null && !this.DataCenterList.ContainsKey(datacenter.DataCenterKey))
                        this.DataCenterList.Add(datacenter.DataCenterKey, datacenter);
                }
                node = node.NextSibling;
            }
        }
        /// <summary>
        /// Splits a key such as "3-7": the second part is the data-center ID (7), and
        /// GetControlCenterID returns the first part, the system ID (3). Anything that is not
        /// exactly two parts, such as "3-7-1", gives 0.
        /// </summary>
        public static int GetDataCenterID(string code)
        {
            string[] TermList = code.Split(new char[] { '-' });
            if (TermList.Length != 2)
                return 0;
            return Utils.GetObjectIntegerValue(TermList[1]);
        }
        public static int GetControlCenterID(string code)
        {
            string[] TermList = code.Split(new char[] { '-' });
            if (TermList.Length != 2)
                return 0;
            return Utils.GetObjectIntegerValue(TermList[0]);
        }

    }
}
