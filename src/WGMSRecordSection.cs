/*
 * Keeps one person's record data in memory, split into sections. WGMSRecordSection is a
 * FormDataList for one section: its module, its parent item, its index, its last update time and
 * whether it needs saving. WGMSRecordSectionList and PersonGMSList are NameObjectCounter
 * collections. Their index lookups return null when out of range, and their name lookups lowercase
 * the key before asking the base class. PersonGMS holds a person's basic section, three section
 * lists, module state, user profile and an owner list. GetRecordSets picks the sections that
 * belong to one parent record and parent item.
 */
using System;

namespace MelraBex
{
	[System.Diagnostics.DebuggerDisplay("ModuleID={m_ModuleID}, ModuleName={m_Name}")]
	public class WGMSRecordSection : FormDataList
	{
		public int m_ModuleID;
		public String m_ParentName;
		/// <summary>
		/// The parent record id lives on m_ParentItem, which the setter creates the first time it
		/// is needed. Reading before any set gives 0, so a section with no parent item matches
		/// GetRecordSets only when parentrecordid is 0.
		/// </summary>
		public int ParentRecordID
		{
			set
			{
				if (m_ParentItem == null)
					m_ParentItem = new FormDataList();
				m_ParentItem.RecordID = value;
			}
			get
			{
				if (m_ParentItem == null)
					return 0;
				return m_ParentItem.RecordID;
			}
		}
		public int m_ParentItemID;
		public int m_SectionIndex;
		public System.DateTime m_LastUpdate;
		public String m_Name;
		public FormDataList m_ParentItem;
		public bool m_NeedSave;
	}


	public class WGMSRecordSectionList : NameObjectCounter
	{
		/// <summary>
		/// An out-of-range index returns null instead of throwing, so callers must check for null.
		/// </summary>
		public WGMSRecordSection this[int idx]
		{
			get
			{
				if (idx < 0 || idx >= this.Count)
					return null;
				return (WGMSRecordSection)base[idx];
			}
		}
		public new WGMSRecordSection this[String name]
		{
			get
			{
				String reckey = name.ToLower();
				return (WGMSRecordSection)base[reckey];
			}
		}

		public void Add(String name, WGMSRecordSection item)
		{
			base.Add(name, item);
		}

		/// <summary>
		/// Returns a new list that holds the same section objects, keyed by the string form of each
		/// section's RecordID. For example, (5, 0) keeps only the sections whose parent item
		/// RecordID is 5 and whose m_ParentItemID is 0.
		/// </summary>
		public WGMSRecordSectionList GetRecordSets(int parentrecordid, int parentitemid)
		{
			WGMSRecordSectionList rslist = new WGMSRecordSectionList();
			WGMSRecordSection item;
			for (int i = 0; i < this.Count; i++)
			{
				item = this[i];
				if (item.ParentRecordID == parentrecordid && item.m_ParentItemID == parentitemid)
				{
					rslist.Add(item.RecordID.ToString(), item);
				}
			}
			return rslist;
		}
	}


	public class PersonGMS
	{
		public int m_RefCount;
		public int m_PersonID;
		public String m_PersonName;
        public String m_IdentityCard = "";
        public int m_PrimaryGroupID;
		public System.DateTime m_LastAccess;
		public bool m_ReleaseAfterComplete;
		public bool m_NeedUpdateAccessRights;
		public bool m_NeedUpdateUserProfile;
		public bool m_NeedUpdateProfileAddition;
		public FormDataList m_ModuleState;
		public FormDataList m_UserProfile;

		public WGMSRecordSection m_BasicInfo;
		public WGMSRecordSectionList m_ExamInfo;
		public WGMSRecordSectionList m_Treatment;
		public WGMSRecordSectionList m_OthersInfo;
		public DocumentsObjectList m_RecordOwnerList;

		/// <summary>
		/// The owner list is created only here. Init, which runs next, creates every other
		/// container.
		/// </summary>
		public PersonGMS(int PersonID)
		{
			m_PersonID = PersonID;
			m_RecordOwnerList = new DocumentsObjectList();
			this.Init();
		}

		/// <summary>
		/// Replaces module state, user profile and all three section containers with empty ones,
		/// which drops their previous contents. m_RecordOwnerList and the scalar fields are left as
		/// they are, so Init can reset a person who is already cached.
		/// </summary>
		public void Init()
		{
			m_ModuleState = new FormDataList();
			m_UserProfile = new FormDataList();
			m_BasicInfo = new WGMSRecordSection();
			m_ExamInfo = new WGMSRecordSectionList();
			m_Treatment = new WGMSRecordSectionList();
			m_OthersInfo = new WGMSRecordSectionList();
		}
	}


	public class PersonGMSList : NameObjectCounter
	{
		public PersonGMS this[int idx]
		{
			get
			{
				if (idx < 0 || idx >= this.Count)
					return null;
				return (PersonGMS)base[idx];
			}
		}
		public new PersonGMS this[String reckey]
		{
			get
			{
				reckey = reckey.ToLower();
				return (PersonGMS)base[reckey];
			}
		}

		/// <summary>
		/// Forwards to the inherited Add, with the key first and the item second.
		/// </summary>
		public void Add(PersonGMS pItem, String reckey)
		{
			this.Add(reckey, pItem);
		}
	}
	
}
