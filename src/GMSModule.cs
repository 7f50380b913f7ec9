/*
 * Holds one data-entry form definition: a list of input controls plus module settings kept in a
 * GMSModuleBase, which this class mostly forwards to. Controls come either from XMLSchema database
 * rows (SetModuleData, then GetDynamicInputCtrlItemSetting) or from an XML node that may redirect
 * to a file under Data\InputCTRL (GetInputControlSetting). Both paths build each control through
 * CreateInputCtrlItem and finish with ScanItemReference. A module with no rows of its own but with
 * a master ID borrows the master's base object from the static index in GMSModuleCollection, so
 * that index must be built before SetModuleData runs. ReloadDynamicInputCtrlItemSetting rebuilds
 * the list while holding a lock on the module's category.
 */
using System;
using System.Web;
using System.Threading;
using System.Diagnostics;
using System.Reflection;
using System.Xml;
using System.Collections.Generic; 
using System.Data.OracleClient;
using System.Data;
using System.Data.SqlClient;
namespace MelraBex
{
    [DebuggerDisplay("RecordID={m_RecordID}, ModuleID={m_ModuleID}, SchemaID={m_SchemaID}, ObjectID={m_ObjectID}, Name={m_InputCtrl}")]
    public class GMSModule
    {
        /// <summary>
        /// Module type codes compared against m_Type. CreateInputCtrlItem also reuses
        /// TYPE_REPORTMODULE as a data-type code and TYPE_ERRORTRACKINGMODULE as a default length.
        /// </summary>
        public const int TYPE_BASICMODULE = 1;
        public const int TYPE_EXAMMODULE = 2;
        public const int TYPE_TREATMENTMODULE = 3;
        public const int TYPE_LISTMODULEDEFAULT = 100;
        public const int TYPE_REPORTMODULE = 101;
        public const int TYPE_ERRORTRACKINGMODULE = 10;
        public const int TYPE_ERRORTRACKINGSUBMODULE = 99;
        public const int TYPE_MONITORMODULE = 300;             
        public const int TYPE_SYSTEMDATAMODULE = 200;
        public const int TYPE_SYSTEM = TYPE_SYSTEMDATAMODULE;
        
        /// <summary>
        /// Owns the controls and most settings. After SetModuleData this may be the master module's
        /// object, so the two modules then share one list and every change shows in both.
        /// </summary>
        GMSModuleBase m_Base;        
        public int m_SchemaID;        
        public int m_RecordID;
        public int m_Sequence;
        /// <summary>
        /// Set only when m_Base was taken from a master module. It makes m_ModuleID prefer the
        /// base's record ID over this module's own.
        /// </summary>
        public bool m_SystemReference;
        public ModuleCategory m_Category;
        public int m_CategoryID;
        public string m_PositionCode;

            /// <summary>
            /// Module name, also used as the collection key and the default table name. The
            /// constructor and the XML path lowercase it, but SetModuleData takes the database
            /// value as it is.
            /// </summary>
            public string m_InputCtrl = "";
            /// <summary>
            /// Starts with an empty base under the lowercased name, which also serves as the
            /// description until settings are loaded.
            /// </summary>
            public GMSModule(string name, int schemaid)
            {
                m_SchemaID = schemaid;
                m_Base = new GMSModuleBase(name, schemaid);              
                m_InputCtrl = name.ToLower();
                m_Base.m_Description = m_InputCtrl;
            }
            
            /// <summary>
            /// Loads module settings from a settings row, then loads this module's controls from
            /// XMLSchema. This order matters, because the control query uses m_ModuleID and
            /// m_RecordID, which are set just before it.
            /// </summary>
            public void SetModuleData(BzObject SyssettingRS, int type)
            {
                m_Base.SetModuleData(SyssettingRS, type);
                m_InputCtrl = SyssettingRS.ValueString("Name");
                if (m_Description.Length == 0)
                {
                    m_Base.m_Description = m_InputCtrl;
                }

                m_Sequence = SyssettingRS.ValueInt("Sequence");
                m_RecordID = SyssettingRS.ValueInt("RecordID");
                m_CategoryID = SyssettingRS.ValueInt("CategoryID");

                // Clears and refills the control list from the database rows for this module and
                // schema.
                GetDynamicInputCtrlItemSetting();
                // A module with no rows of its own but with a master takes the master's whole
                // base. If the master is not yet in the module index, the module keeps its empty
                // list.
                if (Count == 0 && m_Base.m_MasterID > 0)
                {
                    GMSModule MasterModule = GMSModuleCollection.GetModuleInfoByModuleID(m_Base.m_MasterID);
                    if (MasterModule == null)
                    {
                        return;
                    }
                    m_Base = MasterModule.m_Base;
                    m_SystemReference = true;
                }
                
            }

            public void Clear()
            {
                m_Base.Clear();
            }


            /// <summary>
            /// Overwrites the control's name with the key, so the key always wins over any name set
            /// earlier.
            /// </summary>
            public bool Add(String key, InputControl item)
            {
                item.m_Name = key;
                return (m_Base.Add(item)>0);
            }

            public void AddList(InputItemBaseList rhs, bool update)
            {
                m_Base.AddList(rhs, update);
            }

            /// <summary>
            /// Resolves which ID owns the control rows. For example, with master 12 it returns 12.
            /// With no master, a borrowed base with record ID 7 and own record 30, it returns 7.
            /// Otherwise it returns own record 30.
            /// </summary>
            public int m_ModuleID
            {
                get 
                { 
                    if (m_Base.m_MasterID > 0)
                        return m_Base.m_MasterID;
                    if (m_SystemReference && m_Base.m_RecordID > 0)
                        return m_Base.m_RecordID; 
                    return m_RecordID; 
                }
            }

            public InputControl this[int idx]
            {
                get
                {
                    return m_Base[idx];                    
                }
            }

            public InputControl this[String key]
            {
                get
                {
                    return m_Base[key];
                }
            }

            public InputControl GetItemByItemID(int id)
            {
                return m_Base.GetItemByItemID(id);
            }

            public IEnumerator<InputControl> GetEnumerator()
            {
                return m_Base.GetEnumerator();
            }

            public List<InputControl> AllValues
            {
                get
                {
                    return m_Base.Values;
                }
            }

            public InputItemBaseList Dictionary
            {
                get { return m_Base; }
            }

            public int m_Type
            {
                get { return m_Base.m_Type;  }
            }

            public int m_ObjectID
            {
                get { return (int)m_Base.OrdinalID; }
            }

            public int Count
            {
                get { return m_Base.Count;  }
            }

            public int m_MasterID
            {
                get { return m_Base.m_MasterID; }
            }

            public Boolean m_SchemaEditable
            {
                get { return m_Base.m_SchemaEditable; }
            }

            public Boolean m_CreateTable
            {
                get { return m_Base.m_CreateTable;  }
            }
            
            public Boolean m_OneToMany
            {
                get { return m_Base.m_OneToMany; }
            }


            public bool m_HasSubtable
            {
                get { return m_Base.m_HasSubtable; }
            }
            
            public int m_ItemPerRow
            {
                get { return m_Base.m_ItemPerRow; }
            }

            public int m_Width
            {
                get { return m_Base.m_Width; }
            }

            public string m_SQLQuery
            { 
                get { return m_Base.m_SQLQuery; } 
            }

            public string m_FileName
            { 
                get { return m_Base.m_FileName; } 
            }

            public string m_TableName
            { 
                get { return m_Base.m_TableName; } 
            }

            public string m_Primary
            { 
                get { return m_Base.m_Primary; } 
            }

            public string m_ScriptAfter
            { 
                get { return m_Base.m_ScriptAfter; } 
            }
            
            public string m_ScriptDelete
            { 
                get { return m_Base.m_ScriptDelete;  } 
            }

            public string m_ScriptBefore
            { 
                get { return m_Base.m_ScriptBefore;  } 
            }

            public string m_IDValueName
            { 
                get { return m_Base.m_IDValueName; } 
            }

            public String m_IDKeyName
            {
                get { return m_Base.m_IDKeyName; } 
            }

            public InputItemBaseList m_SearchIndexList
            {
                get { return m_Base.m_SearchIndexList; }
            }

            public string m_Description
            {
                get { return m_Base.m_Description; }
            }

            public ListCollection m_ListCollectionObject
            {
                get { return m_Base.m_ListCollectionObject; }
            }

            public String m_VisibleCondition
            {
                get { return m_Base.m_VisibleCondition; }
            }

            public string m_ListCollection
            {
                get { return m_Base.m_ListCollection; }
            }

            /// <summary>
            /// True only when m_ModuleID resolves to this module's own record, meaning the module
            /// has no master and no borrowed base.
            /// </summary>
            public bool IsEditAble
            {
                get
                {
                    if (m_ModuleID == m_RecordID)
                        return true;
                    return false;
                }
            }


            /// <summary>
            /// Rebuilds the control list while keeping the controls that have no database record,
            /// such as those defined in XML. Database-backed controls are dropped and reloaded by
            /// one database query.
            /// </summary>
            public void ReloadDynamicInputCtrlItemSetting()
            {                                    
                RuntimeInfoWriter.RuntimeReport("ReloadDynamicInputCtrlItemSetting for SchemaID: {0}", m_SchemaID.ToString());
                
                // m_Category must be set before this runs, because the lock is taken on it.
                lock (m_Category)            
                {
                    // Snapshot of the current controls, needed because Clear empties the shared
                    // base.
                    GMSModule TMPModule = new GMSModule("", 0);                    
                    for (int i = 0; i < this.Count; i++)
                    {
                        InputControl ctrl = this[i];
                        TMPModule.Add(ctrl.m_Name, ctrl);
                    }


                    Clear();
                    bool reloadfirst = false;
                    for (int i = 0; i < TMPModule.Count; i++)
                    {
                        InputControl ctrl = TMPModule[i];
                        // A control with a record ID came from XMLSchema. The first one seen
                        // triggers a single database reload at that point in the order, and all of
                        // them are skipped here because the reload re-creates them. The reload
                        // itself clears the list, so the controls already re-added are put back
                        // ahead of the loaded ones.
                        if (ctrl.m_RecordID > 0)
                        {
                            if (!reloadfirst)
                            {
                                ReloadKeepingControls();
                                reloadfirst = true;
                            }
                            continue;
                        }

                        if (ctrl.m_ItemType == CTRLITEMTYPE.SUBTABLE && ctrl.m_SubTableColumns > 0)
                        {
                            m_Base.m_HasSubtable = true;
                        }
                        Add(ctrl.m_Name, ctrl);
                    }
                    // No database-backed control was found, so the database is queried once at the
                    // end to pick up any rows added since the last load.
                    if (!reloadfirst)
                    {
                        ReloadKeepingControls();
                    }

                    // Runs after all controls are back in place, so item references resolve
                    // against the complete list.
                    ScanItemReference();
                }

          }

            private void ReloadKeepingControls()
            {
                List<InputControl> kept = new List<InputControl>(AllValues);
                GetDynamicInputCtrlItemSetting();
                List<InputControl> loaded = new List<InputControl>(AllValues);
                bool hasSubtable = m_Base.m_HasSubtable;
                Clear();
                foreach (InputControl k in kept)
                {
                    if (k.m_ItemType == CTRLITEMTYPE.SUBTABLE && k.m_SubTableColumns > 0) hasSubtable = true;
                    Add(k.m_Name, k);
                }
                foreach (InputControl l in loaded) Add(l.m_Name, l);
                m_Base.m_HasSubtable = hasSubtable;
            }


            /// <summary>
            /// Builds one InputControl from a schema row, whether that row comes from the database
            /// or from an XML node. Text fields with a numeric value are read as codes, and names
            /// go through GetCtrlType, GetDataTypeValue or AlignValue.
            /// </summary>
            public InputControl CreateInputCtrlItem(BzObject SchemaRS)
            {
                String tmpval;
                InputControl ctrl = new InputControl();                
                tmpval = SchemaRS.ValueString("ItemType");
                if (Utils.IsNumber(tmpval))
                {
                    ctrl.m_ItemType = (CTRLITEMTYPE)SchemaRS.ValueInt("ItemType");
                }
                else
                {
                    ctrl.m_ItemType = GetCtrlType(tmpval);
                }

                ctrl.m_Expression = SchemaRS.ValueString("Expression");

                // INCLUDE rows carry only their type and expression. The caller hands them to
                // AddIncludeItem instead of adding them.
                if (ctrl.m_ItemType == CTRLITEMTYPE.INCLUDE)
                {
                    return ctrl;
                }
                ctrl.m_RecordID = SchemaRS.ValueInt("RecordID");
                ctrl.m_Sequence = SchemaRS.ValueInt("Sequence");
                ctrl.m_Protected = SchemaRS.ValueInt("Protected");
                // Protection levels below 61 are raised to 61, so that value is the floor.
                if (ctrl.m_Protected < 61) ctrl.m_Protected = 61;
                ctrl.m_SearchIndexType = SchemaRS.ValueInt("IndexType");
                // The base prefix makes control names unique within the module. For example,
                // prefix "a_" and Name "dob" give "a_dob".
                ctrl.m_Name = m_Base.m_Prefix + SchemaRS.ValueString("Name");
                ctrl.m_Text = SchemaRS.ValueString("Text");
                // Empty captions fall back to the prefixed name.
                if (ctrl.m_Text.Length==0)
                {
                    ctrl.m_Text = ctrl.m_Name;
                }
                
                ctrl.m_ExportName = SchemaRS.ValueString("ExportName");


                String datatypestr = SchemaRS.ValueString("datatype");
                if (Utils.IsNumber(datatypestr))
                {
                    ctrl.m_DataType = (short)SchemaRS.ValueInt("datatype");
                }
                else
                {
                    ctrl.m_DataType = GetDataTypeValue(datatypestr);
                }
                ctrl.m_Length = (short)SchemaRS.ValueInt("Length");
                ctrl.m_Lines = (short)SchemaRS.ValueInt("Lines");
                // Zero lines, which is also what a missing value reads as, defaults to 4.
                if (ctrl.m_Lines == 0) ctrl.m_Lines = 4;
                ctrl.m_SubTableColumns = (short)SchemaRS.ValueInt("SubTableColumns");

                String strval = SchemaRS.ValueString("Align");
                if (Utils.IsNumber(strval))
                {
                    ctrl.m_Align = (short)SchemaRS.ValueInt("Align");
                }
                else
                {
                    ctrl.m_Align = ActiveUserList.AlignValue(strval);
                }


                ctrl.m_TitleSpan = (short)SchemaRS.ValueInt("TitleSpan");
                ctrl.m_CellSpan = (short)SchemaRS.ValueInt("CellSpan");
                ctrl.m_RowSpan = (short)SchemaRS.ValueInt("RowSpan");
                ctrl.m_Options = (ulong)SchemaRS.ValueLong("Options");
                // Multi-line value sets become comma lists. For example, "Yes\r\nNo" becomes
                // "Yes,No".
                ctrl.m_ValueSets = SchemaRS.ValueString("ValueSets").Replace("\n", ",").Replace("\r", "");
                if (SchemaRS.ItemExist("LookupMethod"))
                {
                    ctrl.m_LookupMethod = SchemaRS.ValueString("LookupMethod");
                }
                else if (ctrl.m_ValueSets.StartsWith("<%=") && ctrl.m_ValueSets.EndsWith("%>"))
                {
                    // A value set written as "<%=GetList()%>" becomes lookup method "GetList": the
                    // first three and last two characters are cut, then a trailing "()" is
                    // removed. The value set is then emptied.
                    ctrl.m_LookupMethod = ctrl.m_ValueSets.Substring(3, ctrl.m_ValueSets.Length - 5);
                    if (ctrl.m_LookupMethod.EndsWith("()"))
                    {
                        ctrl.m_LookupMethod = ctrl.m_LookupMethod.Substring(0, ctrl.m_LookupMethod.Length - 2);
                    }
                    ctrl.m_ValueSets = "";
                }
                ctrl.m_Result = SchemaRS.ValueString("Result");
                ctrl.m_HideItems = SchemaRS.ValueString("HideItems");
                
                ctrl.m_HideCondition = SchemaRS.ValueString("HideCondition");

                ctrl.m_ExpreSouce = m_Base.m_Prefix + SchemaRS.ValueString("ExpreSouce");
                ctrl.m_ExpreOperator = (short)SchemaRS.ValueInt("ExpreOperator");
                ctrl.m_ExpreValue = SchemaRS.ValueString("ExpreValue");
                ctrl.m_HideResultCondition = SchemaRS.ValueString("HideResultCondition");
                ctrl.m_StyleCtrl = SchemaRS.ValueString("StyleCtrl");
                ctrl.m_Format = SchemaRS.ValueString("Format");
                ctrl.m_Unit = SchemaRS.ValueString("Unit");
                ctrl.m_DefaultValue = SchemaRS.ValueString("DefaultValue");
                ctrl.m_Validation = SchemaRS.ValueString("Validation");
                ctrl.m_InTable = SchemaRS.ValueString("InTable");
                ctrl.m_SearchAble = SchemaRS.ValueBool("SearchAble");
                ctrl.m_HideTitle = SchemaRS.ValueBool("HideTitle");
                ctrl.m_StartNewLine = SchemaRS.ValueBool("StartNewLine");
                ctrl.m_Anotation = SchemaRS.ValueString("Anotation");
                ctrl.m_Lock = SchemaRS.ValueBool("Lock");
                ctrl.m_Require = SchemaRS.ValueBool("Request");
                ctrl.m_MinValue = SchemaRS.ValueFloat("MinValue");
                ctrl.m_MaxValue = SchemaRS.ValueFloat("MaxValue");
                
                
                ctrl.m_MasterID = SchemaRS.ValueInt("MasterID");
                



                // Only when the record reports EOF, the lookup ID is read (an empty one becomes
                // null) and a textual options value is applied. An options string longer than one
                // character replaces the numeric options with the OR of its '|' tokens,
                // uppercased. Tokens shorter than two characters are ignored.
                if (SchemaRS.EOF)
                {
                    ctrl.m_LookupID = SchemaRS.ValueString("LOOKUPID");
                    if (ctrl.m_LookupID.Length == 0) ctrl.m_LookupID = null;
                    strval = SchemaRS.ValueString("options");
                    if (strval.Length > 1)
                    {
                        ctrl.m_Options = 0;
                        string[] itoks = strval.Split(new Char[] { '|' });
                        foreach (string itok in itoks)
                        {
                            string itokupper = itok.ToUpper();
                            if (itokupper.Length > 1)
                                ctrl.m_Options = ctrl.m_Options | ActiveUserList.m_Application.m_InputOptionTokenList.GetValue(itokupper);
                        }
                    }
                }

                // Collapses the doubled commas that blank lines leave behind. Each call to Replace
                // handles one pass, so ",,," becomes ",,".
                ctrl.m_ValueSets = ctrl.m_ValueSets.Replace(",,", ",");

                // ".." inside expressions, hide conditions and validation stands for the module
                // prefix. For example, "..age>0" with prefix "a_" becomes "a_age>0".
                ctrl.m_Expression = ctrl.m_Expression.Replace("..", m_Base.m_Prefix);
                ctrl.m_HideResultCondition = ctrl.m_HideResultCondition.Replace("..", m_Base.m_Prefix);
                ctrl.m_Validation = ctrl.m_Validation.Replace("..", m_Base.m_Prefix);
                // A zero length becomes 5 when the data type code equals 101, and 10 otherwise.
                if (ctrl.m_Length == 0)
                {
                    if (ctrl.m_DataType == TYPE_REPORTMODULE)
                        ctrl.m_Length = 5;
                    else ctrl.m_Length = TYPE_ERRORTRACKINGMODULE;
                }

                // Marks the module as having a subtable only when the subtable also declares
                // columns.
                if (ctrl.m_ItemType == CTRLITEMTYPE.SUBTABLE && ctrl.m_SubTableColumns > 0)
                {
                    m_Base.m_HasSubtable = true;
                }

                return ctrl;

            }

            public void AddIncludeItem(BzObject SchemaRS)
            {
                                
            }


            /// <summary>
            /// Clears the list, then queries XMLSchema rows in Sequence order and adds one control
            /// per row. When the module has a master, it returns the master's rows (M.*) joined to
            /// this module's rows that point at them, and adds the local text as LocalTitle.
            /// </summary>
            public void GetDynamicInputCtrlItemSetting()
            {                 
                string selsql;

                BzObject SchemaRS = new BzObject(ActiveUserList.m_Application.GetDefaultProcessHandle());
                try
                {
                    Clear();
                    if (m_Base.m_MasterID > 0)
                    {
                        selsql = "SELECT M.*, S.Text as LocalTitle FROM XMLSchema M JOIN " +
                            "XMLSchema S ON (S.MasterID=M.recordID) WHERE S.ModuleID=" + m_RecordID.ToString() + 
                            " AND S.SchemaID=" + m_SchemaID.ToString() + " ORDER BY M.Sequence";
                    }
                    else
                    {
                        selsql = "SELECT * FROM XMLSchema WHERE ModuleID=" + m_ModuleID.ToString() + 
                            " AND SchemaID=" + m_SchemaID.ToString() + " ORDER BY Sequence";
                    }                    
                    SchemaRS.LoadData(selsql);                    
                    while (!SchemaRS.EOF)
                    {                        
                        InputControl ctrl = CreateInputCtrlItem(SchemaRS);
                        // INCLUDE rows still advance the cursor. Without MoveNext here, the loop
                        // would never end.
                        if (ctrl.m_ItemType == CTRLITEMTYPE.INCLUDE)
                        {
                            this.AddIncludeItem(SchemaRS);
                            SchemaRS.MoveNext();
                            continue;
                        }
                        Add(ctrl.m_Name, ctrl);                        
                        SchemaRS.MoveNext();
                    }
                }
                catch (Exception e)
                {
                    // Any failure is logged, and the list keeps whatever controls were added
                    // before the error.
                    DataProcessorsBase.DumpError(e, System.Reflection.MethodInfo.GetCurrentMethod(), ActiveUserList.m_Application.GetDefaultProcessHandle());
                }
                finally
                {
                    // The query is closed on both success and failure.
                    SchemaRS.CloseQuery();
                }
                
            }

            /// <summary>
            /// Adds one control from an XML child node. A null node does nothing. A node named
            /// DYNAMIC (in any case) loads the database rows instead, and that load first clears
            /// the list.
            /// </summary>
            public void GetInputCtrlItemSetting(XmlNode node)
            {
                if (node == null) return;
                
                if (node.Name.ToUpper() == "DYNAMIC")
                {
                    GetDynamicInputCtrlItemSetting();
                    return;
                }
                
                BzObject rs = new BzObject();
                // Turns the node into a record so CreateInputCtrlItem can parse XML and database
                // rows the same way.
                rs.FromXML(node, "");
                InputControl ctrl = CreateInputCtrlItem(rs);
                // Controls defined in XML always belong to this module's own table, whatever the
                // node says.
                ctrl.m_InTable = m_InputCtrl;
                Add(ctrl.m_Name, ctrl);
            }

            /// <summary>
            /// Maps a data-type name to its code through the report option tokens. For example,
            /// "date" is looked up as "DATATYPE_DATE".
            /// </summary>
            public short GetDataTypeValue(string opname)
            {
                String symname = "DATATYPE_" + opname.ToUpper();
                return ActiveUserList.m_Application.m_ReportOptionTokenList.GetValue(symname);                
            }

            /// <summary>
            /// Names match exactly and are case-sensitive, so "keyin" does not match KEYIN.
            /// </summary>
            public CTRLITEMTYPE GetCtrlType(string typename)
            {
                if (typename == "KEYIN")
                {
                    return CTRLITEMTYPE.KEYIN;
                }
                else if (typename == "LOOKUP")
                {
                    return CTRLITEMTYPE.LOOKUP;
                }
                else if (typename == "TEXTBOX")
                {
                    return CTRLITEMTYPE.TEXTBOX;
                }
                else if (typename == "CHECKBOX")
                {
                    return CTRLITEMTYPE.CHECKBOX;
                }
                else if (typename == "RADIOITEM")
                {
                    return CTRLITEMTYPE.RADIOITEM;
                }
                else if (typename == "RADIOLIST")
                {
                    return CTRLITEMTYPE.RADIOLIST;
                }
                else if (typename == "SELECTLIST")
                {
                    return CTRLITEMTYPE.SELECTLIST;
                }
                else if (typename == "SELECTITEM")
                {
                    return CTRLITEMTYPE.SELECTITEM;
                }
                else if (typename == "PICKUP")
                {
                    return CTRLITEMTYPE.PICKUP;
                }
                else if (typename == "HYBRIDITEM")
                {
                    return CTRLITEMTYPE.HYBRIDITEM;
                }
                else if (typename == "READONLY")
                {
                    return CTRLITEMTYPE.READONLY;
                }
                else if (typename == "PASSWORD")
                {
                    return CTRLITEMTYPE.PASSWORD;
                }
                else if (typename == "EXPRESSION")
                {
                    return CTRLITEMTYPE.EXPRESSION;
                }
                else if (typename == "PREEXPRESSION")
                {
                    return CTRLITEMTYPE.PREEXPRESSION;
                }
                else if (typename == "SUBTABLE")
                {
                    return CTRLITEMTYPE.SUBTABLE;
                }
                else if (typename == "HEADER1")
                {
                    return CTRLITEMTYPE.HEADER1;
                }
                else if (typename == "HEADER2")
                {
                    return CTRLITEMTYPE.HEADER2;
                }
                else if (typename == "HEADER3")
                {
                    return CTRLITEMTYPE.HEADER3;
                }
                else if (typename == "DIVIDER")
                {
                    return CTRLITEMTYPE.DIVIDER;
                }
                else if (typename == "CONTROL")
                {
                    return CTRLITEMTYPE.CONTROL;
                }
                // Unknown names, and the empty string, become CONTROL.
                return CTRLITEMTYPE.CONTROL;

                
            }

            /// <summary>
            /// Reads the name and category attributes, with attribute names in any case. It
            /// registers this module with the category found, then lets the base parse the rest of
            /// the node's settings.
            /// </summary>
            public void GetInputControlSetOption(XmlNode node)
            {
                XmlAttributeCollection attributes = node.Attributes;                
                foreach (XmlAttribute attr in attributes)
                {
                    String attrname = attr.Name.ToLower();
                    if (attrname == "name")
                    {
                        m_InputCtrl = attr.Value.ToLower();
                        continue;                        
                    }
                    if (attrname == "category")
                    {
                        // An unknown category leaves m_Category null, and
                        // ReloadDynamicInputCtrlItemSetting then cannot lock on it.
                        m_Category = ActiveUserList.m_Application.GetModuleCategory(attr.Value);
                        if (m_Category != null)
                        {
                            m_Category.Add(this);
                        }
                        continue;
                    }                   
                }
                m_Base.GetInputControlSetOption(node);
                // For XML-defined modules, the record ID is taken from the master ID parsed by the
                // base.
                m_RecordID = m_Base.m_MasterID;

            }

            public void ScanItemReference()
            {
                m_Base.ScanItemReference();
            }

            /// <summary>
            /// Loads a module from an XML node. If the node names a file, that file's root element
            /// supplies further settings and all of the controls. Each child node becomes a
            /// control, the table name defaults to the module name, and references are resolved
            /// last.
            /// </summary>
            public void GetInputControlSetting(XmlNode node)
            {
                Clear();
                
                this.GetInputControlSetOption(node);
		        // The file is looked up under the application root in Data\InputCTRL.
		        if ( m_Base.m_FileName != null)
		        {
			        String path = ActiveUserList.m_Application.m_RootDir + "Data\\InputCTRL\\" + m_Base.m_FileName;

                    XmlTextReader tr = null; 
                    try
                    {
                        tr = new XmlTextReader(path);   
                        tr.WhitespaceHandling = WhitespaceHandling.None;  
                        // With no resolver set, external entities and DTDs named in the file are
                        // not fetched.
                        tr.XmlResolver = null;
                        XmlDocument xd = new XmlDocument();  
                        xd.Load(tr);  
                        tr.Close();

                        // From here on, the file's root replaces the original node, so the
                        // controls come from the file's children.
                        node = xd.DocumentElement;
                        this.GetInputControlSetOption(node);
                    }
                    catch (Exception ex)
                    {
                        if (tr != null) tr.Close();
                        DataProcessorsBase.DumpError(ex, MethodInfo.GetCurrentMethod(), ActiveUserList.m_Application.GetDefaultProcessHandle());                        
                        // A file that cannot be read or parsed is logged, and the module is left
                        // with settings but no controls.
                        return;
                    }
		        }
                node = node.FirstChild;
		        for(; node!=null; node= node.NextSibling)
		        {
			        this.GetInputCtrlItemSetting(node);
		        }
		        // A module with no table name stores its data under its own name.
		        if (m_Base.m_TableName == null || m_Base.m_TableName.Length==0)
		        {
			        m_Base.m_TableName = m_InputCtrl;
		        }
                ScanItemReference();
	        }

            public string ModuleName
            {
                get 
                {
                    return m_InputCtrl; 
                }
            }

            /// <summary>
            /// Rights name built from the resolved module ID. For example, module 42 gives "M42".
            /// </summary>
            public String AccessRightsName
            {
                get { return "M" + m_ModuleID.ToString(); }
            }

            /// <summary>
            /// Looks up the name of a single XMLSchema row by its record ID.
            /// </summary>
            public static String GetItemNameByID(int recid)
            {
                String selIdsql;
                selIdsql = "SELECT Name FROM XMLSchema WHERE recordid=" + recid.ToString();
                BzObject schemars = new BzObject();
                return schemars.SingleStringValue(selIdsql);
            }


            /// <summary>
            /// Compares two page data sets by each control's string value and returns false at the
            /// first difference. When userdata is true, only data items are compared. A module with
            /// no controls is always identical.
            /// </summary>
            public bool IsModuleDataIdentical(PageDataSet FirstModuleData, PageDataSet SecondModuleData, bool userdata)
            {

                string fval = "";
                for (int i = 0; i < Count; i++)
                {
                    InputControl ctrl = this[i];
                    if (userdata && !ctrl.IsDataItem)
                        continue;
                    fval = FirstModuleData.ItemString(ctrl.m_Name);
                    if (SecondModuleData.ItemString(ctrl.m_Name) != fval)
                            return false;
                
                }
                return true;
            }


        
    }
}
