/*
 * Indexes the form modules by lowercased name within one collection, and by record ID in a static
 * index shared by all collections. CreateModuleIndex fills that static index and merges every
 * module's search index list. GMSModule later relies on this index to find master modules by ID,
 * so it must run before modules that have masters load their settings. ModuleCategoryList builds
 * categories from XML nodes and finds them by ID.
 */
using System;
using System.Web.UI;
using System.Data.OleDb;
using System.Xml;
using System.Xml.XPath;
using MelraBex;


namespace MelraBex
{
    /// <summary>
    /// Modules are keyed by ModuleName, which is lowercase when it comes from the constructor or
    /// from XML.
    /// </summary>
    public class GMSModuleCollection : NameObjectCounter
    {
        public InputItemBaseList m_SearchIndexList;
        public ModuleCategoryList m_ModuleCategoryList;
        /// <summary>
        /// Static, so every collection writes into the same ID index. It is created only once, when
        /// the class is initialised.
        /// </summary>
        private static NameObjectCounter m_ModuleIndex = new NameObjectCounter();
        
        public GMSModuleCollection()
        {
            if (m_ModuleIndex == null)
            {
                m_ModuleIndex = new NameObjectCounter();
            }
            m_ModuleCategoryList = new ModuleCategoryList();            
        }

        /// <summary>
        /// Returns null for an index out of range instead of throwing.
        /// </summary>
        public GMSModule this[int idx]	
        {
            get 
            {
                if (idx<0 || idx>=Count)return null;
                return (GMSModule)base[idx];
            }
        }
        
        public bool Add(GMSModule Control)
        {
            return base.Add(Control.ModuleName, Control);
        }

        /// <summary>
        /// Lowercases the lookup name, so "Patient" finds the module stored as "patient".
        /// </summary>
        public GMSModule this[string name]
        {
            get 
            {
                string lowername = name.ToLower();
		        return (GMSModule)base[lowername];
            }
        }

        /// <summary>
        /// Compares names exactly, without lowercasing, unlike the name indexer. A mixed-case name
        /// therefore returns -1. A name that is not found also returns -1.
        /// </summary>
        public int GetControlIndex(string name)
        {
            for (int i=0; i<this.Count;i++)
            {
                if (this[i].ModuleName == name)
                {
                    return i;
                }
            }
            return -1;
        }

        public InputControl GetInputControl(string tablename, string ctrlname)
        {
            GMSModule mod = this[tablename];
            if (mod==null) return null;
            return mod[ctrlname];
        }

        /// <summary>
        /// Returns null if the ID is not indexed yet. The key is the module's RecordID as text.
        /// </summary>
        public static GMSModule GetModuleInfoByModuleID(int moduleid)
        {
            return (GMSModule)m_ModuleIndex[moduleid.ToString()];
        }

        public static String GetModuleNameByModuleID(int moduleid)
        {
            GMSModule mod = GetModuleInfoByModuleID(moduleid);
            if (mod == null)
            {
                return "";
            }
            return mod.ModuleName;
        }

        
        /// <summary>
        /// Rebuilds the search index list from scratch, and adds or replaces each module's entry in
        /// the static ID index. A failure for one module is ignored, so the remaining modules are
        /// still indexed.
        /// </summary>
        public void CreateModuleIndex()
        {
            m_SearchIndexList = new InputItemBaseList();
            for (int i = 0; i < Count; i++)
            {
                try
                {
                    GMSModule module = this[i];
                    string IDString = module.m_RecordID.ToString();
                    // The lock serialises writes to the shared index across collections.
                    lock (m_ModuleIndex)
                    {
                        m_ModuleIndex.UpdateItem(IDString, module);
                    }

                    m_SearchIndexList.AddList(module.m_SearchIndexList, true);
                    
                }
                catch (Exception)
                {
                }
            }
        }


    }

    public class ModuleCategoryList : ObjectIndexContainer<ModuleCategory> 
    {
        /// <summary>
        /// Builds one category from a node's attributes, with attribute names in any case, and
        /// appends it. A null node does nothing.
        /// </summary>
        public void GetCategorySetting(XmlNode node)
        {
            if (node == null)
            {
                return;
            }

            ModuleCategory category = new ModuleCategory();
            
            XmlAttributeCollection attributes = node.Attributes;  
            foreach (XmlAttribute attr in attributes)
            {
                String attrname = attr.Name.ToLower();
                if (attrname == "name")
                {
                    category.m_CategoryName = attr.Value;
                    continue;
                }
                if (attrname == "categoryid")
                {
                    category.m_CategoryID = WebPageLib.ConvertToInt16(attr.Value);
                    continue;
                }
                if (attrname == "projectid")
                {
                    category.m_ProjectID = WebPageLib.ConvertToInt16(attr.Value);
                    continue;
                }
                if (attrname == "type")
                {
                    category.m_Type = WebPageLib.ConvertToInt16(attr.Value);
                    continue;
                }

                if (attrname == "description")
                {
                    // The description is stored lowercased. When it is missing, it falls back to
                    // the category name as written.
                    category.m_Description = attr.Value.ToLower();
                    continue;
                }
            }
            if (string.IsNullOrEmpty(category.m_Description))
            {
                category.m_Description = category.m_CategoryName;
            }
            Add(category);
        }


        /// <summary>
        /// Linear search that returns the first category with the ID, or null if none matches.
        /// </summary>
        public ModuleCategory GetModuleCategoryByID(int id)
        {
            for (int i=0;i<Count;i++)
            {
                if (this[i].m_CategoryID == id)
                    return this[i];
            }
            return null;
        }

        /// <summary>
        /// Appends copies made through ModuleCategory's copy constructor, so the list does not
        /// share category objects with rhs.
        /// </summary>
        public void CopyAll(ModuleCategoryList rhs)
        {
            for (int i = 0; i < rhs.Count;i++ )
            {
                ModuleCategory item = new ModuleCategory(rhs[i]);
                this.Add(item);
            }
        }

    }
}
