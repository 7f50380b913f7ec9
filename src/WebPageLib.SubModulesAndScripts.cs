/*
 * Renders the current person's submodule records as HTML and runs a module's configured scripts
 * around listing, editing and deleting. ShowWGMSRecordAdvanceSelection pages a one-line-per-record
 * table built from each record's Brief text, while ShowAllSubModulesRecord renders every record as
 * a full form through ShowSubModulesRecord; each adds an add-new control when adding is allowed.
 * Rendering shares page state: m_QueryRS, EditMode, m_InSubModuleEditMode and
 * m_TheModuleDataBackup are changed while rendering, and some are restored in finally blocks.
 * CheckReEnterDataIdentical compares a production record with its verification copy, returning 1,
 * -1 or 0. The Execute methods run scripts and save data those scripts changed.
 */
namespace MelraBex {
	using System;
	using System.Text;
	using System.Runtime.Remoting;
	using System.Runtime.Remoting.Channels;
	using System.Runtime.Remoting.Channels.Http;
	using System.Security.Cryptography;
	using System.Runtime.Remoting.Lifetime;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.Data.OleDb;
	using Newtonsoft.Json;
	using Newtonsoft.Json.Converters;
	using System.Management;
	using System.Web.Services.Protocols;
	using System.ServiceProcess;
	using System.Web.Script.Serialization;

	///////////////////////////////////////////////////////////////////////////
	///
	///		Output all master databse record in HTML format
	///
	///////////////////////////////////////////////////////////////////////////
	public partial class WebPageLib : System.Web.UI.Page
	{
        public static int MAXREDIRECTEDCOUNT	= 20;
        public static readonly DateTime CommonExpireDate = new DateTime(2030, 12, 31);
        public static readonly DateTime CookiesExpires = new DateTime(2024, 8, 1);
        internal static readonly string CALVITRO = "Sam Porter";

        public delegate bool ExternalScanCallback(ExternalData input);

        // Flat style output
        public int ShowWGMSRecordAdvanceSelection(StringBuilder SelectionHTML,GMSModule ModuleControlList, int ParentRecordID, int ParentItemID, bool bShowHeader, string sFeatures, MOUDLEVIEWSTYLE viewstyle) {
            // Appends a record table to SelectionHTML and returns the builder's line count; it
            // returns 0 when a top-level list is empty or on any exception, which is logged with
            // the call arguments.
            try {
                BzObject rs=new BzObject(this);
                StringBuilder sbQueryString=new StringBuilder("FROM " + GMSDatabaseName + " WHERE PersonID=");
                // Type 200 reads rows stored under PersonID 0 (the "All Person" case) instead of
                // the current person's ID.
                if (ModuleControlList.m_Type == 200) {		//All Person
                    sbQueryString.Append(0);
                } else {
                    sbQueryString.Append(CurrentWGMSRecord.PersonID);
                }
                sbQueryString.Append(" AND ModuleID=");
                sbQueryString.Append(ModuleControlList.m_ModuleID);
                // Zero or negative parent IDs add no condition, so a top-level call lists every
                // record of the module for that person.
                if (ParentRecordID>0) {
                    sbQueryString.Append(" AND ParentRecordID=");
                    sbQueryString.Append(ParentRecordID);
                }
                if (ParentItemID>0) {
                    sbQueryString.Append(" AND ParentItemID=");
                    sbQueryString.Append(ParentItemID);
                }
                string Filter=sbQueryString.ToString();

                // The total match count is used only to decide whether a navigator bar is drawn
                // below.
                int totalpagecount=rs.SingleIntValue("SELECT COUNT(*) " + Filter);

                sbQueryString=new StringBuilder("SELECT TOP ");
                // Fetching TOP Offset+PageLength rows, newest first, and opening at Offset yields
                // one page; e.g. Offset 40 and PageLength 20 fetch 60 rows and start reading at
                // the 41st.
                sbQueryString.Append((Offset+PageLength).ToString());
                sbQueryString.Append(" RecordID, Brief ");
                sbQueryString.Append(Filter);
                sbQueryString.Append(" ORDER BY RecordID DESC");
                rs.OpenQuery(sbQueryString.ToString(),Offset);
                // An empty top-level list renders nothing, but a nested list (ParentItemID set)
                // still renders its table and a possible add button.
                if (rs.EOF && ParentItemID==0) {
                    rs.CloseQuery();
                    return 0;
                }

                DisplayItemGrid tableData=new DisplayItemGrid();
                // Rows are also capped by the application's m_MaxReportLine, independent of
                // PageLength.
                while (!rs.EOF && tableData.Count<ActiveUserList.m_Application.m_MaxReportLine) {
                    DisplayItemCollection item;
                    // Only the normal view with a header puts the RecordID in column 0; otherwise
                    // column 0 is the first Brief item.
                    if (bShowHeader && viewstyle==MOUDLEVIEWSTYLE.NORMAL) {
                        item=new DisplayItemCollection(rs.RecordID.ToString());
                    } else {
                        item=new DisplayItemCollection();
                    }
                    item.AppendItems(rs.ItemString("Brief"));
                    tableData.Add(item);
                    // Listing each record also registers it as submodule data keyed by its
                    // RecordID.
                    CurrentModuleData.AddSubModuleData(rs.RecordID.ToString()).RecordID=rs.RecordID;
                    rs.MoveNext();	
                }
                rs.CloseQuery();										

                // Draw the table style 
                ListBuilder OutputTable;
                // Popup menus get an unstyled table with 16-pixel lines; other views take header
                // and content colours from entries 16 to 18 of the user group's page colour set.
                if (viewstyle!=MOUDLEVIEWSTYLE.POPUPMENU) {
                    OutputTable=new ListBuilder(this,100, "ListHeader1","ListContent1", true);
                    OutputTable.BuildStyle("TD.ListHeader1", 14, this.CurrentUserGroup.m_PageColorSet[17], CurrentUserGroup.m_PageColorSet[16]);
                    OutputTable.BuildStyle("TD.ListContent1", 14, null, CurrentUserGroup.m_PageColorSet[18]);
                } else {
                    OutputTable=new ListBuilder(this, 100, "", "", false);
                    OutputTable.m_LineHeight=16;
                    OutputTable.m_MenuStyle=true;
                }
                OutputTable.BuildListTable("",null, this.CSLNPageState);

                if (bShowHeader && viewstyle==MOUDLEVIEWSTYLE.NORMAL) {
                    OutputTable.BuildListTH("#", "style=\"WIDTH:30px;\"");
                }			
                if (bShowHeader) {
                    for (int i=0;i<ModuleControlList.m_ListCollectionObject.Count;i++) {
                        ListItemDefine listobject=ModuleControlList.m_ListCollectionObject[i];
                        if (listobject.m_Width!=null) {
                            OutputTable.BuildListTH(listobject.m_Title,"style=\"WIDTH:" + listobject.m_Width + ";\"");
                        } else {
                            OutputTable.BuildListTH(listobject.m_Title,120);
                        }
                    }
                    // An extra narrow column is reserved for the verification-difference marker
                    // drawn after each row.
                    if (this.m_VerificationModuleData!=null) {
                        OutputTable.BuildListTH("&nbsp;",40);
                    }
                }
                if (ModuleControlList.m_ListCollectionObject.m_SortColumn>=0) {
                    // The sort column index is offset by one relative to m_SortColumn before
                    // sorting the row data.
                    tableData.Sort(ModuleControlList.m_ListCollectionObject.m_SortColumn+1, ModuleControlList.m_ListCollectionObject.m_SortItemDataType, ModuleControlList.m_ListCollectionObject.m_SortOrder);										
                }
                int	verify_recid=0;
                int	rec_id=0;
                if (bShowHeader && viewstyle==MOUDLEVIEWSTYLE.NORMAL) {
                    // One extra column is counted for the "#" RecordID column in the normal view
                    // with a header.
                    OutputTable.SetMaxColumn(ModuleControlList.m_ListCollectionObject.Count+1);
                } else {
                    OutputTable.SetMaxColumn(ModuleControlList.m_ListCollectionObject.Count);
                }
                for (int i=0;i<tableData.Count;i++) {
                    DisplayItemCollection linedata=tableData[i];
                    if (viewstyle==MOUDLEVIEWSTYLE.POPUPMENU) {
                        // In a popup menu, clicking a line passes columns 1 and 0 of the row to
                        // the parent window.
                        OutputTable.NewLine("parent.PopopMenuSelectItem('" + linedata[1] + "', '" + linedata[0] + "');");
                    } else {
                        OutputTable.NewLine();
                    }
                    string fieldvalue;
                    for(int j=0;j<linedata.Count;j++) {
                        fieldvalue=(string)linedata[j];
                        if (j==0) {
                            string displayvalue=fieldvalue;
                            if (viewstyle==MOUDLEVIEWSTYLE.NORMAL) {
                                // rec_id is kept for the verification check made after the row's
                                // cells are drawn.
                                rec_id=(int)ConvertToInt32(fieldvalue);
                                // For verification data, the matching master record ID is looked
                                // up so the edit dialog can pass it as ReEnterRecID.
                                if (CurrentModuleData.DataBaseType==DATABASETYPE.DATAVERIFICATION) {
                                    verify_recid=CurrentWGMSRecord.GetVerificationMasterRecordID(rec_id);
                                }
                                displayvalue=RecordIDField(rec_id);
                            } 

                            // Link choice: popup shows plain text, selection calls SelectThisItem,
                            // a top-level list links back to this page with recordid, rows inside
                            // ShowAllSubModulesRecord (backup set) get no link, and other nested
                            // rows open ModuleViewer.aspx in a modal dialog.
                            if (viewstyle==MOUDLEVIEWSTYLE.POPUPMENU) {
                                OutputTable.BuildListTD(displayvalue);										
                            } else if (viewstyle==MOUDLEVIEWSTYLE.SELECTION) {
                                OutputTable.BuildListTD(displayvalue,"javascript:SelectThisItem('" + linedata[1] + "', '" +  fieldvalue + "');");								
                            } else if (ParentItemID==0) {
                                OutputTable.BuildListTD(displayvalue,this.ScriptName + "?recordid=" + fieldvalue);
                            } else if (this.m_TheModuleDataBackup!=null) {
                                // No Edit here.
                                OutputTable.BuildListTD(displayvalue);
                            } else {
                                OutputTable.BuildListTD(displayvalue,"javascript:;\" onclick=\"javascript:OpenModalDialog('ModuleViewer.aspx?recordid=" + fieldvalue + "&ReEnterRecID=" + verify_recid.ToString() + SetEditMode("&") + sFeatures + ");");
                            }
                        } else {
                            // Boolean values show as a check image for "True" and as a blank cell
                            // for "False" or empty.
                            if (fieldvalue=="True") {
                                OutputTable.BuildListTD("<img border='0' src='images/Check_s.gif'>", "", "center");									
                            } else if (fieldvalue=="False" || fieldvalue=="") {
                                OutputTable.BuildListTD(" ");									
                            } else {
                                OutputTable.BuildListTD(fieldvalue);	
                            }
                        }
                    }
                    if (this.m_VerificationModuleData!=null) {  // Readenter data
                        // Status 1 means identical, -1 different and 0 nothing to compare; only -1
                        // shows the difference image.
                        int	nDataStatus=1;

                        // A production row is compared with its re-entered copy, while a
                        // verification row is first mapped back to its master record.
                        if (CurrentModuleData.DataBaseType==DATABASETYPE.PRODUCTION) {
                            nDataStatus=this.CheckReEnterDataIdentical(this.CurrentWGMSRecord.PersonID, ModuleControlList.m_ModuleID, rec_id);		// No binding with other m_QueryRS value.
                        } else {
                            nDataStatus=this.CheckMasterDataIdentical(this.CurrentWGMSRecord.PersonID, ModuleControlList.m_ModuleID, rec_id);		// No binding with other m_QueryRS value.
                        }

                        if (nDataStatus==-1) {
                            OutputTable.BuildListTD("<img border=0 src='images/Difference.gif'>","","center");
                        } else {							
                            OutputTable.BuildListTD("&nbsp;","","center");
                        }
                    }
                }

                // The navigator bar appears only when the total exceeds one page, e.g. 45 records
                // with PageLength 20.
                if (totalpagecount > PageLength) {
                    string cmd=this.BuildNavigatorBar(ConstLabel.LABEL.CL_共有记录, URLBuilder(null, JobName, this.PageInfo), totalpagecount, PageLength, true, null);
                    OutputTable.BuildCommand(cmd,"center");
                    OutputTable.NewCommandLine(true);
                }

                // The Add new entry
                if (viewstyle==MOUDLEVIEWSTYLE.NORMAL) {
                    if (ParentItemID==0 || this.IsEditMode()) {
                        string Url;
                        // Type 99 modules may always add but only under an existing parent; other
                        // types need CANUSERDOADD. E.g. type 99 with ParentRecordID 0 gives false.
                        bool ShowEdit=(ModuleControlList.m_Type==99 || this.CANUSERDOADD) && (ModuleControlList.m_Type!=99 || ParentRecordID>0);
                        if (ParentItemID==0) {
                            Url=this.ScriptName + "?job=Add";
                        } else {
                            Url="javascript:;\" onclick=\"OpenModalDialog('ModuleViewer.aspx?job=Add";
                            // When re-entering data, the add dialog needs the submodule's re-entry
                            // record; if that lookup returns 0 the button is hidden.
                            if (m_ReEnterRecID>0) {
                                int subReEnterRecordID=CurrentModuleData.GetSubmoduleRenEnterRecordID(m_SubModuleDataList);
                                if (subReEnterRecordID==0) {
                                    ShowEdit=false;
                                }
                                Url += "&ReEnterRecID=" + subReEnterRecordID.ToString();
                            }
                            Url += sFeatures + ");";
                        }
                        if (ShowEdit) {
                            // Under a parent record, the button is hidden while IsRecordBranknew
                            // reports true.
                            if (ParentRecordID==0 || !this.IsRecordBranknew()) {
                                OutputTable.BuildButton(PageLabelAddNew,Url,"right");
                            }
                        }
                    }
                }
                SelectionHTML.Append(OutputTable.GetHTMLString());
                return OutputTable.m_LineCount;
            } catch (System.Exception e) {
                DumpError(e, "ShowWGMSRecordAdvanceSelection");
                DataProcessorsBase.PrintError("ShowWGMSRecordAdvanceSelection", new object[]{this.m_CurrentUser.m_IPAddress,
                                                                             "PersonID={0}, ModuleID={1}, ParentRecordID={2}, ParentItemID={3}, bShowHeader={4}, sFeatures={5}",
                                                                             this.CurrentWGMSRecord.PersonID.ToString(),
                                                                             ModuleControlList.m_ModuleID.ToString(),
                                                                             ParentRecordID.ToString(),
                                                                             ParentItemID.ToString(),
                                                                             bShowHeader.ToString(),
                                                                             (sFeatures==null?"null":sFeatures)
                                                                         });
            }
            return 0;
        }

        // Flat style output
        public int ShowAllSubModulesRecord(StringBuilder SelectionHTML,GMSModule ModuleControlList, int ParentRecordID, int ParentItemID, DataContainer subModule, string sFeatures, MOUDLEVIEWSTYLE viewstyle) {
            // The current module data is saved here and restored in finally; while it is non-null,
            // nested list cells in ShowWGMSRecordAdvanceSelection are drawn without edit links.
            this.m_TheModuleDataBackup=this.CurrentModuleData;
            BzObject rs=new BzObject(this);
            try {
                bool SubModuleEditMode=false;
                // Inline editing needs a modifiable record, a page not already in edit mode, and a
                // submodule EditStyle of exactly "inline".
                if (CanThisRecordModify() && !IsEditMode() &&  subModule.m_Properties.ItemString("EditStyle")=="inline") {
                    SubModuleEditMode=true;
                }

                // Show all submodules.
                StringBuilder sbQueryString=new StringBuilder("SELECT TOP 100 * FROM " + GMSDatabaseName + " WHERE PersonID=");

                // Type 200 reads shared rows stored under PersonID 0, as in the list view.
                if (ModuleControlList.m_Type==200) {		//All Person
                    sbQueryString.Append(0);
                } else {
                    sbQueryString.Append(CurrentWGMSRecord.PersonID);
                }	
                sbQueryString.Append(" AND ModuleID=");
                sbQueryString.Append(ModuleControlList.m_ModuleID);
                if (ParentRecordID>0) {
                    sbQueryString.Append(" AND ParentRecordID=");
                    sbQueryString.Append(ParentRecordID);
                }
                if (ParentItemID>0) {
                    sbQueryString.Append(" AND ParentItemID=");
                    sbQueryString.Append(ParentItemID);
                }
                // Records are shown in ascending RecordID order, capped at 100 rows with no
                // paging.
                sbQueryString.Append(" ORDER BY RecordID");

                rs.OpenQuery(sbQueryString.ToString(),0);
                if (rs.EOF && ParentItemID==0) {
                    rs.CloseQuery();
                    return 0;
                }
                SelectionHTML.Append("<table border=\"0\" width=\"100%\" cellspacing=\"0\" cellpadding=\"0\">\n");
                while (!rs.EOF) {
                    // The record is reset before each load so values from the previous row do not
                    // carry over.
                    this.CurrentWGMSRecord.Reset();
                    PageDataSet values=this.CurrentWGMSRecord.LoadWGMSRecordModuleFromQuery(CurrentUserGroup, rs);
                    if (values!=null) {
                        // Each loaded record becomes m_QueryRS while it is rendered; the finally
                        // block restores the saved value.
                        this.m_QueryRS=values;
                        // The row matching m_SubModuleRecordID is rendered in edit mode unless the
                        // whole page is already in edit mode.
                        if (!IsEditMode() && m_SubModuleRecordID==values.RecordID) {
                            ShowSubModulesRecord(SelectionHTML, ModuleControlList, subModule, SubModuleEditMode, true, sFeatures);
                        } else {
                            ShowSubModulesRecord(SelectionHTML, ModuleControlList, subModule, SubModuleEditMode, false, sFeatures);
                        }
                    }
                    rs.MoveNext();
                }
                // An m_SubModuleRecordID of -1 appends an empty new record, tied to ParentItemID
                // and ParentRecordID, rendered in edit mode.
                if (this.m_SubModuleRecordID==-1) {
                    PageDataSet newValue=new PageDataSet(this.m_ProcessHandle, ModuleControlList, CurrentWGMSRecord, CurrentUserGroup);
                    newValue.m_ParentItemID=ParentItemID;
                    newValue.m_ParentRecordID=ParentRecordID;

                    this.m_QueryRS=newValue;
                    CurrentWGMSRecord.CreateEmptyModuleRecord(m_CurrentUser.m_USERID, newValue, m_ReEnterRecID);

                    ShowSubModulesRecord(SelectionHTML, ModuleControlList, subModule, SubModuleEditMode, true, sFeatures);
                }

                // The Add new entry
                if (viewstyle==MOUDLEVIEWSTYLE.NORMAL && !m_InSubModuleEditMode) {
                    // No add button is drawn while a submodule form is being edited, since
                    // ShowSubModulesRecord sets m_InSubModuleEditMode.
                    if (IsEditMode() || m_EnableSubmoduleEdit) {
                        string Url=ScriptName;
                        if (ParentItemID==0) {
                            Url=ScriptName + "?job=Add";
                        } else {
                            // The nested add link reloads this page with submodulerec=-1 and the
                            // parent, module and re-entry IDs.
                            Url=this.ScriptName + "?job=editsubmodule&submodulerec=-1&RecordID=" + ParentRecordID.ToString() + "&moduleid=" + CurrentModuleID.ToString() + "&ReEnterRecID=" + m_ReEnterRecID.ToString();
                        }
                        // Same add rule as the list view: type 99 needs a parent record, other
                        // types need CANUSERDOADD.
                        if (ModuleControlList.m_Type==99 || this.CANUSERDOADD) {
                            if (ModuleControlList.m_Type!=99 || ParentRecordID>0) {
                                SelectionHTML.Append("<tr><td colspan=2 height=40 align='right'>\n");
                                SelectionHTML.Append(ButtonBuilder(Url, this.PageLabelAddNew, 0));
                                SelectionHTML.Append("</td></tr>\n");
                            }
                        }
                    }
                }
                SelectionHTML.Append("</table>\n");
                // Returns 1 after rendering, and 0 for an empty top-level list or an error.
                return 1;
            } catch (System.Exception e) {
                DumpError(e, "ShowAllSubModulesRecord");
            } finally {
                // Runs on every exit, including the early empty-list return, so m_QueryRS is
                // always put back and the backup cleared.
                rs.Dispose();
                this.m_QueryRS=this.m_TheModuleDataBackup;
                this.m_TheModuleDataBackup=null;
            }
            return 0;
        }
		
        /// <summary>
        /// Argument order matters: callers pass the inline-edit flag as bInlineEdit and whether
        /// this record is being edited as SubModuleEditMode.
        /// </summary>
        public void ShowSubModulesRecord(StringBuilder SelectionHTML, GMSModule  ModuleControlList, DataContainer subModule, bool bInlineEdit, bool SubModuleEditMode, string sFeatures) {
            // Page edit mode is saved here and restored in finally, because rendering switches
            // EditMode for each record.
            bool bEditMode=this.IsEditMode();
            try {		
                if (SubModuleEditMode) {
                    EditMode=true;
                    // m_InSubModuleEditMode is not reset on return, which keeps the add button
                    // hidden for the rest of ShowAllSubModulesRecord.
                    m_InSubModuleEditMode=true;
                } else {
                    EditMode=false;
                }
                // Pre-expressions are evaluated only when no form submission is being processed.
                if (!SubmitMode) {
                    CurrentModuleData.ScanPreExpressionItem();
                }
                string DividerColor=(string)subModule.m_Properties.ItemString("DividerColor");
                // A DividerColor shorter than 5 characters, including an empty one, falls back to
                // a fixed light blue.
                if (DividerColor.Length<5) {
                    DividerColor="#B0E0E6";
                }
					
                TableBuilder RecordBody=new TableBuilder(this,PageModuleInfo.m_Width,0,"TableTitle1","TableContent1", true);
                // The prefix is SM plus the record ID in hex, keeping control IDs of several
                // records on one page distinct; e.g. record 255 gives "SMFF_".
                RecordBody.m_IDPrefix="SM" + CurrentModuleData.RecordID.ToString("X") + "_";
                RecordBody.m_InputCtrlSets=ModuleControlList;
                RecordBody.BuildEditTable("Purple",null);
                if (SubModuleEditMode) {
                    // Hidden fields carry the module and parent IDs so a save can place the record
                    // under the right parent.
                    RecordBody.ShowHiddenField("_1ModuleID",CurrentModuleRecordID.ToString());
                    RecordBody.ShowHiddenField("ParentItemID",CurrentModuleData.m_ParentItemID);
                    RecordBody.ShowHiddenField("ParentRecordID",CurrentModuleData.m_ParentRecordID);
                }
                RecordBody.EditorBuilder();
                if (SubModuleEditMode) {
                    RecordBody.BuildSaveButton(true);
                }
                SelectionHTML.Append("<tr><td>\n");
                ShowLineSpace(SelectionHTML,	8,	DividerColor);

                SelectionHTML.Append(RecordBody.GetHTMLString());

                // Inline style shows an OnPageEditSubModule icon for records not being edited when
                // submodule editing is enabled; otherwise a ModuleViewer dialog link appears if
                // CanThisRecordModify allows it.
                if (bInlineEdit) {
                    if (!SubModuleEditMode && m_EnableSubmoduleEdit) {
                        SelectionHTML.Append("</td><td width=10 valign='bottom'>\n");
                        SelectionHTML.Append("<a href='javascript:OnPageEditSubModule(");
                        SelectionHTML.Append(CurrentModuleData.RecordID);
                        SelectionHTML.Append(");'><img border=0 src='images/editicon.gif'></a>");
                    }
                } else {
                    if (CanThisRecordModify()) {
                        SelectionHTML.Append("</td><td width=10 valign='bottom'>\n");
                        SelectionHTML.Append("<a href='javascript:;\" onclick=\"javascript:OpenModalDialog('ModuleViewer.aspx?recordid=");
                        SelectionHTML.Append(CurrentModuleData.RecordID);
                        SelectionHTML.Append(SetEditMode("&"));
                        SelectionHTML.Append(sFeatures);
                        SelectionHTML.Append(");'><img border=0 src='images/editicon.gif'></a>");
                    }
                }
                SelectionHTML.Append("</td></tr>\n");
            } catch (System.Exception e) {
                DumpError(e, "ShowSubModulesRecord");
            } finally {
                EditMode=bEditMode;
            }
        }

        /// <summary>
        /// Returns one page of record IDs keyed by their string form, with only RecordID filled in;
        /// both parent conditions always apply, so a parent ID of 0 matches only rows stored with
        /// 0.
        /// </summary>
        public WGMSRecordSectionList BuildSubModuleDataList(string GMSDatabaseName,GMSModule ModuleControlList, int ParentRecordID, int ParentItemID) {
            BzObject rs=new BzObject(this);
            WGMSRecordSectionList retval=new WGMSRecordSectionList();

            StringBuilder sbQueryString=new StringBuilder("FROM " + GMSDatabaseName + " WHERE PersonID=");
            sbQueryString.Append(CurrentWGMSRecord.PersonID);
            sbQueryString.Append(" AND ModuleID=");
            sbQueryString.Append(ModuleControlList.m_ModuleID);
            sbQueryString.Append(" AND ParentRecordID=");
            sbQueryString.Append(ParentRecordID);
            sbQueryString.Append(" AND ParentItemID=");
            sbQueryString.Append(ParentItemID);
            string Filter=sbQueryString.ToString();

            sbQueryString=new StringBuilder("SELECT TOP ");
            sbQueryString.Append((Offset+PageLength).ToString());
            sbQueryString.Append(" RecordID, Brief ");
            sbQueryString.Append(Filter);
            sbQueryString.Append(" ORDER BY RecordID");
            rs.OpenQuery(sbQueryString.ToString(),Offset);
            while (!rs.EOF) {
                WGMSRecordSection dataitem=new WGMSRecordSection();
                dataitem.RecordID=rs.ValueInt("RecordID");
                retval.Add(dataitem.RecordID.ToString(),dataitem);
                rs.MoveNext();
            }
            rs.CloseQuery();
            return retval;
        }	

        /// <summary>
        /// Starts from a verification record, finds its master and compares the two; returns 0 when
        /// no master exists (ID below 1).
        /// </summary>
        public int CheckMasterDataIdentical(int PersonID, int moduleid, int VerifiedRecid) {
            int WGMSRecordid=CurrentWGMSRecord.GetVerificationMasterRecordID(VerifiedRecid);
            if (WGMSRecordid<1) {
                return 0;
            }
            return CheckReEnterDataIdentical(PersonID, moduleid, WGMSRecordid, VerifiedRecid);
        }	

        /// <summary>
        /// Starts from a production record and finds its verification copy; returns 0 when the
        /// record was never re-entered.
        /// </summary>
        public int CheckReEnterDataIdentical(int PersonID, int moduleid, int WGMSRecordid) {
            int	VerifiedRecid=CurrentWGMSRecord.GetVerificationRecordID(WGMSRecordid);
            if (VerifiedRecid<1) {
                return 0;	// Did not Verified.
            }
            return CheckReEnterDataIdentical(PersonID, moduleid, WGMSRecordid, VerifiedRecid);			
        }

        /// <summary>
        /// Loads both copies into separate data sets and returns 1 when IsModuleDataIdentical
        /// reports them equal, -1 when they differ, and 0 when a one-to-one module lacks data in
        /// either copy.
        /// </summary>
        public int CheckReEnterDataIdentical(int PersonID, int moduleid, int WGMSRecordid, int VerifiedRecid) {
            GMSModule moduleobject=GMSModuleCollection.GetModuleInfoByModuleID(moduleid);

            WGMSRecord RecordA=new WGMSRecord(DATABASETYPE.PRODUCTION, CurrentUserGroupID, CurrentPersonID);
            RecordA.PersonID=PersonID;
            PageDataSet RecordVal_A=new PageDataSet(this.m_ProcessHandle, moduleobject, RecordA, CurrentUserGroup);
            WGMSRecord RecordB=new WGMSRecord(DATABASETYPE.DATAVERIFICATION, CurrentUserGroupID, CurrentPersonID);
            RecordB.PersonID=PersonID;
            PageDataSet RecordVal_B=new PageDataSet(this.m_ProcessHandle, moduleobject, RecordB, CurrentUserGroup);

            // One-to-many modules load the specific record IDs, while one-to-one modules are
            // loaded per person through GetPageEditItem.
            if (moduleobject.m_OneToMany) {
                RecordA.LoadWGMSRecordModule(this.DisplayGroup, RecordVal_A, WGMSRecordid);
                RecordB.LoadWGMSRecordModule(this.DisplayGroup, RecordVal_B, VerifiedRecid);
            } else {
                int RecordID;
                if (!RecordA.GetPageEditItem(RecordVal_A, out RecordID)) {
                    return 0;
                }
                if (!RecordB.GetPageEditItem(RecordVal_B, out RecordID)) {
                    return 0;
                }
            }

            if (moduleobject.IsModuleDataIdentical(RecordVal_A,RecordVal_B,true)) {
                return 1;
            }
            return -1;
        }	
		
        /// <summary>
        /// The default allows modification; an override returning false hides the edit icons and
        /// inline editing drawn here.
        /// </summary>
        public virtual bool CanThisRecordModify() {
            return true;
        }

        public virtual void SetCurrentPerson(int recid) {
        }

        public virtual void SetCommonTableStyle(TableBuilder OutputTable, string title, bool newtstyle) {
        }

        /// <summary>
        /// A SYS_ADDNEW custom label in m_QueryRS wins; otherwise the label is a fixed "add" prefix
        /// plus the module name. m_QueryRS must be non-null when this is read.
        /// </summary>
        public string PageLabelAddNew { 
            get {
                string customlabel=this.m_QueryRS.GetCustomLabel("SYS_ADDNEW");
                if (customlabel!=null) {
                    return customlabel;
                }
                return "增加" + this.PageModuleInfo.ModuleName;
            }
        }

        /// <summary>
        /// Same override pattern with SYS_MODIFY, falling back to the shared constant label.
        /// </summary>
        public string PageLabelModify { 
            get {
                string customlabel=this.m_QueryRS.GetCustomLabel("SYS_MODIFY");
                if (customlabel!=null) {
                    return customlabel;
                }
                return ConstLabel.GetLabel(ConstLabel.LABEL.MODIFY);
            }
        }
		
        public string PageLabelDelete { 
            get {
                string customlabel=this.m_QueryRS.GetCustomLabel("SYS_DELETE");
                if (customlabel!=null) {
                    return customlabel;
                }
                return ConstLabel.GetLabel(ConstLabel.LABEL.DELETE);
            }
        }
			
        public string PageLabelSave { 
            get {
                string customlabel=this.m_QueryRS.GetCustomLabel("SYS_SAVE");
                if (customlabel!=null) {
                    return customlabel;
                }
                return ConstLabel.GetLabel(ConstLabel.LABEL.SAVE);
            }
        }
			

        /// <summary>
        /// Runs only for records already saved (RecordID of at least 1). Module data is saved only
        /// if the script marked it dirty, and basic data only when IsNeedUpdateBaseData asks for
        /// it.
        /// </summary>
        public void ExecuteScriptAfterEdit() {
            try {
                if (this.CurrentModuleData.RecordID<1) {
                    return;
                }
                if (this.PageModuleInfo!=null && !string.IsNullOrEmpty(this.PageModuleInfo.m_ScriptAfter)) {
                    this.CurrentModuleData.SetCurrectCtrlList(this.PageModuleInfo);
                    this.CurrentModuleData.ScriptExecute(this.PageModuleInfo.m_ScriptAfter);
                    if (this.CurrentModuleData.IsDirty) {
                        this.CurrentWGMSRecord.SaveWGMSRecordModule(CurrentUserGroup, this.m_CurrentUser.m_USERID,this.CurrentModuleData,false,"ScriptAfter");
                    }
                    if (this.CurrentWGMSRecord.IsNeedUpdateBaseData()) {
                        this.CurrentWGMSRecord.SaveWGMSRecordBasic(CurrentUserGroup, this.m_CurrentUser.m_USERID, this.CurrentModuleID, "ScriptAfter");
                    }
                    // m_DisableEditMode lets a script force the page out of edit mode.
                    if (m_DisableEditMode) {
                        this.EditMode=false;
                    }
                }
            } catch (System.Threading.ThreadAbortException) {
                // Do Nothing
            } catch (System.Exception e) {
                // ThreadAbortException, which ASP.NET raises when a response is ended, is ignored
                // above; other errors are logged under the name PageDataPreparation, as in the
                // other script methods.
                DumpError(e, "PageDataPreparation");
            }
        }				

        /// <summary>
        /// Runs the module's before-script ahead of a list view and saves nothing.
        /// </summary>
        public void ExecuteScriptBeforeList() {
            try {
                if (this.PageModuleInfo!=null && !string.IsNullOrEmpty(this.PageModuleInfo.m_ScriptBefore)) {
                    this.CurrentModuleData.SetCurrectCtrlList(this.PageModuleInfo);
                    this.CurrentModuleData.ScriptExecute(this.PageModuleInfo.m_ScriptBefore);
                    if (m_DisableEditMode) {
                        this.EditMode=false;
                    }
                }
            } catch (System.Threading.ThreadAbortException) {
                // Do Nothing
            } catch (System.Exception e) {
                DumpError(e, "PageDataPreparation");
            }
        }		

        /// <summary>
        /// Runs the same before-script as the list view, but also saves basic record data when the
        /// record exists and needs an update.
        /// </summary>
        public void ExecuteScriptBeforeEdit() {
            try {
                if (this.PageModuleInfo!=null && !string.IsNullOrEmpty(this.PageModuleInfo.m_ScriptBefore)) {
                    this.CurrentModuleData.SetCurrectCtrlList(this.PageModuleInfo);
                    this.CurrentModuleData.ScriptExecute(this.PageModuleInfo.m_ScriptBefore);
                    if (this.CurrentModuleData.RecordID>0 && this.CurrentWGMSRecord.IsNeedUpdateBaseData()) {
                        this.CurrentWGMSRecord.SaveWGMSRecordBasic(CurrentUserGroup, this.m_CurrentUser.m_USERID, this.CurrentModuleID,"Script");
                    }
                    if (m_DisableEditMode) {
                        this.EditMode=false;
                    }
                }
            } catch (System.Threading.ThreadAbortException) {
                // Do Nothing
            } catch (System.Exception e) {
                DumpError(e, "PageDataPreparation");
            }
        }		

        /// <summary>
        /// Exits for record IDs below 1. One-to-many modules first load the record being deleted so
        /// the script sees its values; basic data is then saved without the dirty check the edit
        /// hooks use.
        /// </summary>
        public void ExecuteScriptBeforeDelete(int DelRecordId) {
            try {
                if (DelRecordId<1) {
                    return;
                }
                if (this.PageModuleInfo!=null && !string.IsNullOrEmpty(this.PageModuleInfo.m_ScriptDelete)) {
                    if (this.PageModuleInfo.m_OneToMany) {
                        this.CurrentWGMSRecord.LoadWGMSRecordModule(DisplayGroup,this.CurrentModuleData,DelRecordId);
                    }
                       
                    this.CurrentModuleData.SetCurrectCtrlList(this.PageModuleInfo);
                    this.CurrentModuleData.ScriptExecute(this.PageModuleInfo.m_ScriptDelete);
                    this.CurrentWGMSRecord.SaveWGMSRecordBasic(CurrentUserGroup, this.m_CurrentUser.m_USERID, this.CurrentModuleID,"Script");
                    if (m_DisableEditMode) {
                        this.EditMode=false;
                    }
                }
            } catch (System.Threading.ThreadAbortException) {
                // Do Nothing
            } catch (System.Exception e) {
                DumpError(e, "PageDataPreparation");
            }
        }	
		
    }
}
