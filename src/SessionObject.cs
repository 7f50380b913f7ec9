/*
 * Holds the control lists and settings that describe one form module. ItemDictionary keeps the
 * controls it is given in arrival order beside the keyed lookup it inherits, and it can merge
 * controls from other lists by name. GMSModuleBase takes its settings either from the attributes
 * of an XML node or from a stored settings record. ScanItemReference then links controls that show
 * or hide other controls: it writes client-side change-handler calls into each source control's
 * m_JavaScript buffer. In a second pass it wraps each non-empty buffer as an onClick or onChange
 * attribute, so every handler call must be added before any wrapping happens.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Collections.Specialized;
namespace MelraBex
{
	/// <summary>
	/// A control list that also keeps a second, arrival-ordered list, filled through the AddIndex
	/// override.
	/// </summary>
	public class ItemDictionary: InputItemBaseList
	{
		/// <summary>
		/// Holds controls in the order AddIndex received them, and SortItem reads it by position;
		/// it is separate from the keyed storage in the base list.
		/// </summary>
		public System.Collections.ArrayList m_ItemSortList;
		public ItemDictionary():base()
		{
			m_ItemSortList = new System.Collections.ArrayList();
		}
		

		public override void AddIndex( InputControl Control)
		{
			m_ItemSortList.Add( Control);
		}
		/// <summary>
		/// get sorted item
		/// </summary>
		public InputControl SortItem(int idx)
		{
			// Any index outside the list, including a negative one, gives null instead of
			// throwing, so callers must check the result.
			if (idx < 0 || idx >= m_ItemSortList.Count)
				return null;
			return (InputControl)m_ItemSortList[idx];
		}
		/// <summary>
		/// Copies each control of rhs into this list under its m_Name through UpdateItem, so a
		/// control with a name already present goes through UpdateItem rather than being appended
		/// blindly.
		/// </summary>
		public void AddList(ItemDictionary rhs)
		{
			
			for (int i = 0; i < rhs.Count; i++)
			{
				InputControl theCtrlItem = rhs[i];
				UpdateItem( theCtrlItem.m_Name, theCtrlItem);
			}
		}
		/// <summary>
		/// Does the same name-keyed merge as the overload above, reading the controls of a
		/// GMSModuleBase-derived module instead.
		/// </summary>
		public void AddList(GMSModule  rhs)
		{
			
			for (int i = 0; i < rhs.Count; i++)
			{
				InputControl theCtrlItem = rhs[i];
				UpdateItem( theCtrlItem.m_Name, theCtrlItem);
			}
		}
	}



	[System.Diagnostics.DebuggerDisplay("ObjectID={m_ObjectID}")]
	public class GMSModuleBase: InputItemBaseList
	{
		public string m_TableName;
		public string m_FileName;
		/// <summary>
		/// Prepended to every name listed in a control's m_HideItems before that name is looked up,
		/// so with prefix "P_" the entry "A" refers to the control "P_A".
		/// </summary>
		public string m_Prefix = "";

		public string m_Description;
		public int m_Type = 0;
		public int m_Width = 98;
		public string m_Primary = "RecordID";
		public int m_RecordID;
		public int m_MasterID;
		public string m_IDKeyName = "";
		public string m_IDValueName = "";

		public short m_ItemPerRow = 0;
		public bool m_HasSubtable = false;
		public bool m_SchemaEditable = false;
		public bool m_OneToMany = false;
		public bool m_CreateTable = false;
		/// <summary>
		/// Bit flags combined from the '|' separated tokens of the XML "options" attribute.
		/// </summary>
		public ulong m_Options = 0;

		public const int TYPE_BASICMODULE = 1;
		public const int TYPE_EXAMMODULE = 2;
		public const int TYPE_TREATMENTMODULE = 3;
		public const int TYPE_LISTMODULEDEFAULT = 100;
		public const int TYPE_REPORTMODULE = 101;
		public const int TYPE_ERRORTRACKINGMODULE = 10;
		public const int TYPE_ERRORTRACKINGSUBMODULE = 99;
		public const int TYPE_MONITORMODULE = 300;
		public const int TYPE_SYSTEMDATAMODULE = 200;

		public string m_VisibleCondition;
		public string m_ScriptBefore;
		public string m_ScriptAfter;
		public string m_ScriptDelete;
		public string m_SQLQuery;

		public string m_ListCollection;
		/// <summary>
		/// Rebuilt by ScanItemReference to hold only the controls whose m_SearchIndexType is above
		/// zero.
		/// </summary>
		public InputItemBaseList m_SearchIndexList;
		public ListCollection m_ListCollectionObject;

		public GMSModuleBase(string name, int schemaid):base()
		{
			/// search item list, has text search property
			m_SearchIndexList = new InputItemBaseList();
		}

		public void GetInputControlSetOption( System.Xml.XmlNode node)
		{
			if (node == null) return;
			// Attribute names are lower-cased before the comparisons, so "TableName" and
			// "tablename" match alike, and an attribute with an unknown name is ignored.
			foreach( System.Xml.XmlNode attrNode in node.Attributes)
			{
				string attrName = attrNode.Name.ToLower();
				
				if (attrName == "tablename")
				{
					m_TableName = attrNode.Value;
				}
				else if (attrName == "namefile")
				{
					m_FileName = attrNode.Value;
				}
				else if (attrName == "itemperrow")
				{
					m_ItemPerRow = WebPageLib.ConvertToInt16( attrNode.Value);
				}
				else if (attrName == "type")  
				{
					m_Type =  WebPageLib.ConvertToInt16( attrNode.Value);
				}
				else if (attrName == "moduleid")
				{
					m_MasterID = WebPageLib.ConvertToInt32(attrNode.Value);
				}
				else if (attrName == "onetomany")
				{
					m_OneToMany = ActiveUserList.IsSetToOn(attrNode.Value);
				}
				else if (attrName == "schemaeditable")
				{
					m_SchemaEditable = ActiveUserList.IsSetToOn(attrNode.Value);
				}
				else if (attrName == "createtable")
				{
					m_CreateTable = ActiveUserList.IsSetToOn(attrNode.Value);
				}
				else if (attrName == "description")
				{
					m_Description = attrNode.Value;
				}
				else if (attrName == "width")
				{
					// Only the exact value "@CONTENT" picks the shared content width; any other
					// value is parsed as a number.
					if (attrNode.Value == "@CONTENT")
					{
						m_Width = ActiveUserList.CONTENTWIDTH;
					}
					else
					{
						m_Width = WebPageLib.ConvertToInt16( attrNode.Value);
					}
				}
				else if (attrName == "primary")
				{
					m_Primary = attrNode.Value;
				}
				else if (attrName == "idvaluename")
				{
					m_IDValueName = attrNode.Value;
				}
				else if (attrName == "idkeyname")
				{
					m_IDKeyName = attrNode.Value;
				}
				else if (attrName == "scriptbefore")
				{
					m_ScriptBefore = attrNode.Value;
				}
				else if (attrName == "scriptafter")
				{
					m_ScriptAfter = attrNode.Value;
				}
				else if (attrName == "scriptdelete")
				{
					m_ScriptDelete = attrNode.Value;
				}
				else if (attrName == "sqlquery")
				{
					m_SQLQuery = attrNode.Value;
				}
				else if (attrName == "options")
				{
					string  val = attrNode.Value.ToUpper();
					// Cleared first, so the flags come only from this attribute and do not pile
					// onto earlier ones.
					m_Options = 0;
					foreach (string str in val.Split( new char[]{'|'}))
					{
						val = str.ToUpper();
						// Tokens one character long or empty, such as the empty part left by
						// "A||B", are skipped. Each remaining token's value is ORed into the
						// flags.
						if (val.Length > 1)
						{
							m_Options |= ActiveUserList.m_Application.m_InputOptionTokenList.GetValue( val);
						}
					}
					
					
				}
				
			}

		}

		/// <summary>
		/// Appends a call with operator 0 that passes the control's m_Result as the condition, for
		/// example OnItemValueChanged0(this,'x',{$}Name); the {$} text is written literally.
		/// </summary>
		public void GetItemChangedScript(System.Text.StringBuilder JavaScript, InputControl theCtrlItem, string ItemName)
		{
			JavaScript.Append("OnItemValueChanged0(this,'");
			JavaScript.Append( theCtrlItem.m_Result);
			JavaScript.Append("',{$}");
			JavaScript.Append(ItemName);
			JavaScript.Append(");");
		}
		/// <summary>
		/// Builds the same call with the operator in the function name, so oper 10007 with
		/// condition "c" and item "N" gives OnItemValueChanged10007(this,'c',{$}N);
		/// </summary>
		public void GetItemChangedScript(System.Text.StringBuilder JavaScript, int oper, string Condition, string ItemName)
		{
			JavaScript.Append("OnItemValueChanged");
			JavaScript.Append(oper.ToString());
			JavaScript.Append("(this,'");
			JavaScript.Append(Condition);
			JavaScript.Append("',{$}");
			JavaScript.Append(ItemName);
			JavaScript.Append(");");
		}

		/// <summary>
		/// Text appended here goes after whatever each control's m_JavaScript already holds, and
		/// this method adds the attribute wrapper in its final pass.
		/// </summary>
		public void ScanItemReference()
		{
			m_SearchIndexList = new InputItemBaseList();

			// Collects the names of controls that other controls refer to; only whether a key
			// exists is used, later to set m_ShowID.
			System.Collections.Specialized.NameValueCollection ReferenceHashTable = 
                new System.Collections.Specialized.NameValueCollection();



			for (int idx = 0; idx < Count; idx++)
			{
				InputControl Control = this[idx];
				if (Control.m_SearchIndexType >0)
				{
					m_SearchIndexList.Add(Control);
				}
				if (Control.m_HideItems.Length != 0)
				{
					// First pass over the hidden names: it records each prefixed name as
					// referenced, even when no control of that name exists.
					string[] sp = Control.m_HideItems.Split(new char[]{','});
					for (int i = 0; i < sp.Length;i++)
					{
						string hide = m_Prefix + sp[i];
						
						if ( ReferenceHashTable[ hide ]== null)
						{
							ReferenceHashTable[ hide ] = "0";
						}
					}
					
					sp = Control.m_HideItems.Split(new char[]{','});
					for (int i = 0; i < sp.Length;i++)
					{
						string hide = m_Prefix + sp[i];
						
						InputControl TheCtrlItem;
						// A hidden name with no matching control is skipped without a handler.
						TheCtrlItem = (InputControl)this[hide];
						
						if (TheCtrlItem != null)
						{
							// The handler goes into the source control's own buffer. The operator
							// depends on the source's type: 10009 for checkbox or option, 10007
							// for a select, otherwise operator 0 with the source's m_Result.
							if (Control.m_ItemType == CTRLITEMTYPE.CHECKBOX || Control.m_ItemType ==  CTRLITEMTYPE.OPTION)
							{
								if (TheCtrlItem.IsInputeItem)
								{
									// An input item gets handlers for both its "$A" and "$B"
									// parts, except that "$A" is left out when its title is
									// hidden. A non-input item gets one handler for its plain
									// name.
									if (!TheCtrlItem.m_HideTitle)
									{
										GetItemChangedScript( Control.m_JavaScript, 10009, Control.m_Result, hide + "$A"); 
									}
									GetItemChangedScript(Control.m_JavaScript, 10009, Control.m_Result, hide + "$B"); 
								}
								else
								{	
									GetItemChangedScript( Control.m_JavaScript, 10009, Control.m_Result, hide); 
								}
							}
							else if (Control.m_ItemType == CTRLITEMTYPE.SELECTITEM ||Control.m_ItemType == CTRLITEMTYPE.SELECTLIST)
							{
								if (TheCtrlItem.IsInputeItem)
								{
									if (!TheCtrlItem.m_HideTitle)
									{
										GetItemChangedScript(Control.m_JavaScript, 10007, Control.m_Result, hide + "$A");
									} 
									GetItemChangedScript(Control.m_JavaScript, 10007, Control.m_Result, hide + "$B"); 
								}
								else
								{
									GetItemChangedScript(Control.m_JavaScript, 10007, Control.m_Result, hide);
								}
							}
							else if (TheCtrlItem.IsInputeItem)
							{
								if (!TheCtrlItem.m_HideTitle)
								{
									GetItemChangedScript(Control.m_JavaScript, Control, hide + "$A"); 
								}
								GetItemChangedScript(Control.m_JavaScript, Control, hide + "$B"); 

							}
							else
							{
								GetItemChangedScript(Control.m_JavaScript, Control, hide); 
							}
						}
					}
				}
				if (Control.m_ExpreSouce.Length != 0)
				{
				

					InputControl ControlListSource = (InputControl)this[Control.m_ExpreSouce];

					// A source name that matches no control is blanked, so later code sees this
					// control as having no expression source.
					if ( ControlListSource == null)
					{
						Control.m_ExpreSouce = "";
					}
					else
					{
						
						// Add rather than the indexer: a repeated name gets a second value, and
						// the key still reads as non-null.
						ReferenceHashTable.Add( Control.m_Name, "0");
										
									
						if (ControlListSource.m_ItemType == CTRLITEMTYPE.CHECKBOX  || ControlListSource.m_ItemType ==  CTRLITEMTYPE.OPTION)
						{
							int oper;

							// For a checkbox or option source only operators 0 and 1 are used; any
							// other operator skips the rest of this control's work, and no handler
							// is written for it.
							if (Control.m_ExpreOperator == 0)
							{
								oper = 10009;
							}
							else if (Control.m_ExpreOperator == 1)
							{
								oper = 10008;
							}
							else
							{
								continue;
							}
							if (Control.IsInputeItem)
							{
								if (!Control.m_HideTitle)
								{
									GetItemChangedScript(ControlListSource.m_JavaScript, oper, Control.m_ExpreValue, Control.m_Name + "$A"); 
								}
								GetItemChangedScript(ControlListSource.m_JavaScript, oper, Control.m_ExpreValue, Control.m_Name + "$B"); 	
								

							}
							else
							{
								GetItemChangedScript(ControlListSource.m_JavaScript, oper, Control.m_ExpreValue, Control.m_Name); 
							}
						}
						else if (ControlListSource.m_ItemType == CTRLITEMTYPE.SELECTITEM ||
							ControlListSource.m_ItemType == CTRLITEMTYPE.SELECTLIST)
						{
							if (Control.IsInputeItem)
							{
								if (!Control.m_HideTitle)
								{
									// A select source adds 100 to the control's operator, so
									// operator 2 gives OnItemValueChanged102.
									GetItemChangedScript(ControlListSource.m_JavaScript, TYPE_LISTMODULEDEFAULT + Control.m_ExpreOperator, Control.m_ExpreValue, Control.m_Name + "$A"); 
								}
								GetItemChangedScript(ControlListSource.m_JavaScript, TYPE_LISTMODULEDEFAULT + Control.m_ExpreOperator, Control.m_ExpreValue, Control.m_Name + "$B"); 
							}
							else
							{
								GetItemChangedScript(ControlListSource.m_JavaScript, TYPE_LISTMODULEDEFAULT + Control.m_ExpreOperator, Control.m_ExpreValue, Control.m_Name); 
							}
						}
						else
						{
							if (Control.IsInputeItem)
							{
								if (!Control.m_HideTitle)
								{
									GetItemChangedScript(ControlListSource.m_JavaScript, Control.m_ExpreOperator, Control.m_ExpreValue, Control.m_Name + "$A"); 
								}
								GetItemChangedScript(ControlListSource.m_JavaScript, Control.m_ExpreOperator, Control.m_ExpreValue, Control.m_Name + "$B"); 	
							}
							else
							{
								GetItemChangedScript(ControlListSource.m_JavaScript, Control.m_ExpreOperator, Control.m_ExpreValue, Control.m_Name); 		
							}									
						}
					}
				}
			}

			for (int idx = 0; idx < Count; idx++)
			{
				InputControl Control = this[idx];
				// Any control named as hidden or as having an expression source gets m_ShowID set.
				if (ReferenceHashTable[ Control.m_Name ] != null)
				{
					Control.m_ShowID = true;
				}
				if (Control.m_JavaScript.Length > 0)
				{
					// Done only after every control has been scanned, because later controls may
					// still add calls to an earlier control's buffer. The result is
					// onClick="javascript:calls" when JavaScriptOnChangeType is 1, otherwise
					// onChange="javascript:calls".
					if (Control.JavaScriptOnChangeType == 1)
					{
						Control.m_JavaScript.Insert(0, "onClick=\"javascript:");
					}
					else
					{
						Control.m_JavaScript.Insert(0, "onChange=\"javascript:");
					}
					Control.m_JavaScript.Append("\"");
				}
			}
		}

		/// <summary>
		/// Loads the module settings from a settings record, marks the schema editable, and derives
		/// m_OneToMany from the module type.
		/// </summary>
		public void SetModuleData(BzObject SyssettingRS, int type)
		{
			
			m_SchemaEditable = true;
			m_Description = SyssettingRS.ValueString("Description");
			m_ItemPerRow = (short)SyssettingRS.ValueInt("ItemPerRow");
			m_Width = SyssettingRS.ValueInt("Width");
			m_MasterID = SyssettingRS.ValueInt("MasterID");
		m_RecordID = SyssettingRS.ValueInt("RecordID");
			m_Type = SyssettingRS.ValueInt("Type");
			m_IDKeyName = SyssettingRS.ValueString("IDKeyName");
			m_IDValueName = SyssettingRS.ValueString("IDValueName");

			m_VisibleCondition = SyssettingRS.ValueString("VisibleCondition");
			
			m_ScriptBefore  = SyssettingRS.ValueString("ScriptBefore");
			m_ScriptAfter = SyssettingRS.ValueString("ScriptAfter");
			m_ScriptDelete = SyssettingRS.ValueString("ScriptDelete");

			// A stored type of 0 falls back to the type argument, and m_OneToMany is then left as
			// it was. Types 200, 99, 10, 2 and 30 set m_OneToMany true, and every other non-zero
			// type sets it false.
			if (m_Type == 0)
			{
				m_Type = type;
			} 
			else if (m_Type == TYPE_LISTMODULEDEFAULT)
			{
				m_OneToMany = false;
			}
			else  if (m_Type == TYPE_REPORTMODULE)
			{
				m_OneToMany = false;
			}
			else  if (m_Type == TYPE_SYSTEMDATAMODULE)
			{
				m_OneToMany = true;
			}
			else  if (m_Type == TYPE_MONITORMODULE)
			{
				m_OneToMany = false;
			}
			else  if (m_Type == TYPE_ERRORTRACKINGSUBMODULE)
			{
				m_OneToMany = true;
			}
			else  if (m_Type == TYPE_ERRORTRACKINGMODULE)
			{
				m_OneToMany = true;
			}
			else if (m_Type ==TYPE_EXAMMODULE || m_Type == 30)
			{
				m_OneToMany = true;
			}
			else
			{
				m_OneToMany = false;
			}

			m_ListCollection = SyssettingRS.ValueString("ListCollection");
			
			// The list object is built only when the stored text is non-empty; otherwise
			// m_ListCollectionObject keeps its earlier value.
			if (m_ListCollection.Length > 0)
			{
				m_ListCollectionObject = new ListCollection();
				string[] ArrayList = m_ListCollection.Split(new char[]{'|'});
				for (int i = 0; i < ArrayList.Length; i++)
				{
					
					ListItemDefine item = new ListItemDefine();	
					item.SetProperities( ArrayList[i]);

					// A later sortable column overwrites an earlier one, so the last sortable
					// definition wins. With "a|b|c" where b and c are sortable, the sort column is
					// 2.
					if (item.m_Sortable)
					{
						m_ListCollectionObject.m_SortColumn = i;
						m_ListCollectionObject.m_SortOrder = item.m_SortOrder;
						m_ListCollectionObject.m_SortItemDataType = item.m_DataType;
					}
			
					m_ListCollectionObject.Add( item);
				}			
			}
			
		}

	}
}
