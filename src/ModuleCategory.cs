/*
 * A module category is a list of GMSModule entries with category settings, keyed by its name. Its
 * handler is a string that is converted to a module ID and resolved through GMSModuleCollection.
 * That handler module also gives the category its access-rights name.
 */
namespace MelraBex
{
    using System.Collections;
    using System.Diagnostics;
    using System.Data.SqlClient;
    using System.Web;

    [DebuggerDisplay("CategoryName={m_CategoryName}, CategoryID={m_CategoryID}")]
    public class ModuleCategory : ArrayList, IKeyObject
    {
        public string m_CategoryName;
        public int m_OpenModuleID;
        public int m_ModuleID;
        public int m_CategoryID;
        public int m_ProjectID;
        public string m_Description;
        public string m_VisibleCondition;
        public string m_Handler;
        public string m_IDValueFilter;
        public string m_IDKeyFilter;
        public int m_Type;            
		
		public ModuleCategory():base()
		{
		}

        //索引属性
        public string Key
        {
            get
            {
                return m_CategoryName;
            }
        }
        
        /// <summary>
        /// Copies the field values only; the new category's module list starts empty.
        /// </summary>
        public ModuleCategory(ModuleCategory rhs)
        {
            m_CategoryName = rhs.m_CategoryName;
            m_OpenModuleID = rhs.m_OpenModuleID;
            m_ModuleID = rhs.m_ModuleID;
            m_CategoryID = rhs.m_CategoryID;
            m_ProjectID = rhs.m_ProjectID;
            m_Description = rhs.m_Description;
            m_VisibleCondition = rhs.m_VisibleCondition;
            m_Type = rhs.m_Type;
            m_Handler = rhs.m_Handler;
            m_IDValueFilter = rhs.m_IDValueFilter;
            m_IDKeyFilter = rhs.m_IDKeyFilter;
        }

        public GMSModule this[int idx]
        {
            get
            {
                if (idx < 0 || idx >= Count )
                    return null;

                return (GMSModule)base[idx];
            }
        }

        /// <summary>
        /// Keeps a module ID only if one of the contained modules has it, and otherwise falls back
        /// to the first module. With modules 7 and 9, an id of 8 gives 7. An empty list gives 0.
        /// </summary>
        public int VerifySubItem(int id)
        {
            if (this.Count == 0)
                return 0;

            for (int i = 0; i < Count; i++)
            {
                if (this[i].m_ModuleID == id)
                    return id;
            }

            return this[0].m_ModuleID;
        }

        /// <summary>
        /// As a side effect, this overwrites m_ModuleID with the converted handler value;
        /// GetHandler does the same.
        /// </summary>
        public int GetHandlerModuleID()
        {
            m_ModuleID = WebPageLib.ConvertToInt32(m_Handler);
            return m_ModuleID;
        }

        public GMSModule GetHandler()
        {
            m_ModuleID = WebPageLib.ConvertToInt32(m_Handler);
            return GMSModuleCollection.GetModuleInfoByModuleID(m_ModuleID);
        }            

        public string AccessRightsName
        {
            // Builds "M" plus the handler module's ID, so a handler resolving to module 12 gives
            // "M12". When no module is found, the result is "M0".
            get
            {
                GMSModule item = GetHandler();
                if (item == null)
                    return "M0";

                return "M" + item.m_ModuleID.ToString();
            }
        }

        public GMSModule FineModule(string Lookupname)
        {
            // Linear search for the first module whose ModuleName matches exactly; returns null
            // when none does.
            for (int i = 0; i < Count; i++)
            {
                GMSModule dic = (GMSModule)this[i];
                if (dic.ModuleName == Lookupname)
                    return (GMSModule)dic;
            }
            return null;
        }
    }

}
