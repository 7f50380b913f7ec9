/*
 * Renders and saves module records for the page: it loads a record's fields, validates and saves
 * an edit form, and draws single records, verification copies and paged record lists as HTML. Most
 * methods share page state: CurrentModuleData, m_QueryRS, PageModuleInfo, RecordID and EditMode.
 * The renderers point m_QueryRS at another data set and clear EditMode while they draw, then
 * restore both in finally blocks. Verification data loaded by LoadVerificationRecord is later read
 * by ShowVerificationRecord, BuildItemDisplayText and the list renderer to mark fields and rows
 * that differ from the master copy. Keys loaded by LoadErrorTrackingList feed
 * GetItemErrorTrackingID, which BuildItemDisplayText uses to link a field to its error entry.
 */
using System;
using Newtonsoft.Json.Linq;

namespace MelraBex
{
	public partial class WebPageLib : System.Web.UI.Page
	{
		#region HTML Render

		/// <summary>
		/// Adds an image key to a record's comma-separated image field and saves the record. The
		/// key must split on '-' into exactly three parts: part 0 is the field's schema id and part
		/// 1 is the record id, while part 2 is not read. For "12-345-7" the method loads record
		/// 345, looks up the name of schema row 12, and appends the whole key to that field's
		/// value.
		/// </summary>
		public void UpdateRecordImageInfo(string ImageKey)
		{
			string[] values = ImageKey.Split('-');

			if( values.Length != 3)
				return;

			// Sets the page-wide RecordID, so later code on this page works on the record named in
			// the key.
			RecordID = ConvertToInt32(values[1]);

			CurrentWGMSRecord.LoadWGMSRecordModule(this.DisplayGroup, CurrentModuleData, RecordID);

			int fieldid = ConvertToInt32(values[0]);

			string fieldname = ActiveUserList.m_Application.GetSingleColumnDataString("SELECT name from XMLSchema WHERE recordid=" + fieldid.ToString());
			string fieldvalue = ValueString(fieldname);

			// The check is a plain substring search, so any occurrence of the key text in the
			// current value counts as already present and nothing is saved.
			if( fieldvalue.IndexOf(ImageKey) >= 0)
				return;

			// A comma goes only between entries: "" becomes "12-345-7", and "a" becomes
			// "a,12-345-7".
			if( fieldvalue.Length > 0)
			{
				fieldvalue += ",";
			}

			fieldvalue += ImageKey;

			// Writes the new value into m_QueryRS, which both save paths below read.
			m_QueryRS.AddItem(fieldname, fieldvalue);

			// One-to-many modules save the whole module record. Other modules copy the edit items
			// into the record, set its update time and save the basic record.
			if( this.PageModuleInfo.m_OneToMany)
			{
				CurrentWGMSRecord.SaveWGMSRecordModule(CurrentUserGroup, m_CurrentUser.m_USERID, CurrentModuleData, true, "UploadImage"); 
			}
			else
			{
				CurrentWGMSRecord.UpdatePageEditItem((FormDataList)m_QueryRS, PageModuleInfo);

				CurrentWGMSRecord.SetLastUpdateTime(CurrentModuleID);

				CurrentWGMSRecord.SaveWGMSRecordBasic(CurrentUserGroup, m_CurrentUser.m_USERID, this.CurrentModuleID, "Submit"); 
			}
		
		}
		
		/// <summary>
		/// Reads "recordid" and "_1ModuleID" from the request values and, when both are present and
		/// non-negative, selects the module and loads the record's items. It returns quietly on a
		/// missing or negative value, an unknown module, or a module whose m_Type is 1. A record id
		/// of 0 sets PageModuleInfo but loads no items. Exceptions are logged, not rethrown.
		/// </summary>
		public virtual void GetModuleUserInputDefaultItems(System.Collections.Specialized.NameValueCollection list)
		{
			try
			{
				string strID;
			
				strID = list["recordid"];

				if( strID == null)
					return;

				int recordid = ConvertToInt32(strID);
				
				if( recordid < 0)
					return;

				strID = list["_1ModuleID"];

				if( strID == null)
					return;

				int moduleid = ConvertToInt32(strID);
				
				if( moduleid < 0)
					return;

				this.PageModuleInfo = GMSModuleCollection.GetModuleInfoByModuleID(moduleid);
			
				if( this.PageModuleInfo == null || this.PageModuleInfo.m_Type == 1)
					return;
			
				if( recordid > 0)
				{
					CurrentModuleData.GetModuleDataItems(recordid);
				}
			}
			catch( System.Exception e)
			{
				DumpError(e, "ShowWGMSModule");
			}
		}
		
		/// <summary>
		/// Reloads PageModuleInfo only when CurrentModuleData.ModuleRecordID differs from the given
		/// id, printing an internal error first; on a match nothing changes.
		/// </summary>
		public void SetCurrentModuleID(int moduleid)
		{
			if( CurrentModuleData.ModuleRecordID != moduleid)
			{
				DataProcessorsBase.PrintError("内部错误(模块号不同), 编辑模块号(ModuleID)={0}, 当前模块号(ModuleID)={1}", CurrentModuleData.ModuleID.ToString(), moduleid.ToString());
				PageModuleInfo = GMSModuleCollection.GetModuleInfoByModuleID(moduleid);
			}
		}

		/// <summary>
		/// Hook for subclasses; the base version always reports success.
		/// </summary>
		public virtual bool OnSavePersonInfo()
		{
			return true;
		}
		
		/// <summary>
		/// Validates and saves the posted edit form and returns whether the submission succeeded.
		/// The steps run in order: resolve the person, copy the parent ids and record id into
		/// CurrentModuleData, run custom and save validation, check validation errors, record
		/// warnings, and check the unique key. It then saves either as a one-to-many module record
		/// or as basic page items. Each failure sets an error message and EditMode, so the form is
		/// shown again with the user's input.
		/// </summary>
		public bool SaveWGMSRecordEditForm()
		{
			string msg;

			// When the record has no person, PersonID is taken from the posted values; a value of
			// 0 aborts the save.
			if (CurrentWGMSRecord.PersonID < 1)
			{
				int id = ValueInt("PersonID");
				if( id == 0) return false;
				SetCurrentPerson(id);
			}
			
			CurrentModuleData.m_ParentItemID = CommandInt("ParentItemID");
			CurrentModuleData.m_ParentRecordID = CommandInt("ParentRecordID");
			SetCurrentModuleID(m_QueryRS.ValueInt("ModuleID"));
			CurrentModuleData.RecordID = RecordID;
			VerifyCustomInput(CurrentModuleData);

			DataSaveValidation(m_QueryRS);

			// Errors raised by VerifyCustomInput or DataSaveValidation stop the save before the
			// query set's own checks run.
			if( this.HasErrorMessage)
			{
				EditMode = true;
				return false;
			}

			msg = m_QueryRS.GetValidationError();

			if( msg != null && msg.Length > 0)
			{
				SetErrorMessage(ACTIONERRORCODE.无法保存, msg + "," + ConstLabel.GetLabel(ConstLabel.LABEL.CL_无法保存) + "!");
				EditMode = true;
				return false;
			}

			msg = m_QueryRS.GetValidationWarning();

			// Warnings do not stop the save; the message tells the user the data was stored and
			// should be checked.
			if( msg != null && msg.Length > 0)
			{
				SetErrorMessage(ACTIONERRORCODE.警告数据已经保存, "警告!<br>" + msg + "<br>数据已经保存，但请仔细检查并作必要的修改.");
			}

			if( !this.PageModuleInfo.m_OneToMany)
				CurrentWGMSRecord.SetLastExecutionTime(CurrentModuleID);

			msg = CurrentWGMSRecord.VerifyUniqueKey(CurrentUserGroup, CurrentModuleData, AddNewRecord);

			// VerifyUniqueKey returns an empty string when the key is free; msg.Length is read
			// directly, so a non-null string is expected.
			if( msg.Length > 0)
			{
				SetErrorMessage(ACTIONERRORCODE.无法保存, msg + "," + ConstLabel.GetLabel(ConstLabel.LABEL.CL_无法保存) + "!");
				EditMode = true;
				return false;			
			}

			if( this.PageModuleInfo.m_OneToMany)
			{
				try
				{
					msg = CurrentWGMSRecord.SaveWGMSRecordModule(CurrentUserGroup, m_CurrentUser.m_USERID, CurrentModuleData, true, "Submit"); 

					// A non-null message from the module save, or a RecordID still at 0, counts as
					// failure.
					if( msg != null || RecordID == 0)
					{
						m_SubmissionSucess = false;
						SetErrorMessage(ACTIONERRORCODE.Err900, msg);
						EditMode = true;
						return m_SubmissionSucess;
					}
					else
					{
						m_SubmissionSucess = true;
						ExecuteScriptAfterEdit();
					}

					CurrentWGMSRecord.UpdateSearchIndex(CurrentUserGroup, CurrentModuleData, AddNewRecord);

					// If the image key has at least two characters, SubmitID 2 deletes that image
					// and SubmitID 1 flags an image upload and clears the list.
					ImageKey = CommandString("_9ImageKey");

					if( ImageKey.Length > 1)
					{
						if ( SubmitID == 2)
						{
							DeleteRecordImage(ImageKey);
						}
						else if( SubmitID == 1)
						{
							ImageUpload	= true;
							ClearList();
						}
					}
				
					// Saving a system module drops its cached copy, so later reads see the new
					// data.
					if( this.PageModuleInfo.m_Type == GMSModule.TYPE_SYSTEM)
					{
						ActiveUserList.m_Application.ReleaseSystemModuleCached(this.PageModuleInfo.m_ModuleID);
					}
				}
				catch( System.Exception e)
				{
					// After a logged exception, the method returns whatever m_SubmissionSucess
					// already held.
					DumpError(e, "SaveWGMSRecordEditForm/OneToMany");
				}
		
				return m_SubmissionSucess;
			}

			// On the single-record path, an image key of two or more characters ends the call
			// here, before any basic save, and returns the m_SubmissionSucess value already held.
			ImageKey = CommandString("_9ImageKey");

			if( ImageKey.Length > 1)
			{
				if ( SubmitID == 2)
				{
					DeleteRecordImage(ImageKey);
				}
				else if( SubmitID == 1)
				{
					ImageUpload	= true;
					ClearList();
				}

				return m_SubmissionSucess;
			}
				
			try
			{
				// PersonID falls back to the posted value if it is still unset at this point.
				if( CurrentWGMSRecord.PersonID < 1)
					CurrentWGMSRecord.PersonID = m_QueryRS.ValueInt("PersonID");

				CurrentWGMSRecord.UpdatePageEditItem((FormDataList)m_QueryRS, PageModuleInfo);

				CurrentWGMSRecord.SetLastUpdateTime(CurrentModuleID);
		
				msg = CurrentWGMSRecord.SaveWGMSRecordBasic(CurrentUserGroup, m_CurrentUser.m_USERID, this.CurrentModuleID, "Submit"); 

				ExecuteScriptAfterEdit();
				// The query is closed whether or not the save below reported a message.
				m_QueryRS.CloseQuery();
					
				if( msg != null)
				{
					m_SubmissionSucess = false;
					SetErrorMessage(ACTIONERRORCODE.Err900, msg);
					EditMode = true;
				}
				else
				{
					m_SubmissionSucess = true;

					// The search index is updated only after a successful basic save.
					CurrentWGMSRecord.UpdateSearchIndex(CurrentUserGroup, CurrentModuleData, AddNewRecord);
				
				
				}
			}
			catch( System.Exception er)
			{
				DumpError(er, "SaveWGMSRecordEditForm/Basic");
			}

			return m_SubmissionSucess;
		}
		
		/// <summary>
		/// Writes one one-to-many module record as a boxed table titled with its creation time. The
		/// record is loaded into a fresh PageDataSet, and modules that are not one-to-many produce
		/// no output. m_QueryRS and EditMode are swapped for the table build and restored in
		/// finally, even on error.
		/// </summary>
		public void ShowWGMSModule(PageAttribute pageid, int recordid)
		{
			PageDataSet pageData = new PageDataSet(m_ProcessHandle, null, this.CurrentWGMSRecord, CurrentUserGroup);

			CurrentWGMSRecord.LoadWGMSRecordModule(this.DisplayGroup, pageData, recordid);

			if( !pageData.m_GMSModule.m_OneToMany)
				return;

			bool  	bKeepEditMode = IsEditMode();
			// Keeps CurrentModuleData so the finally block can point m_QueryRS back at it.
			PageDataSet backupPageData = this.CurrentModuleData;
			
			try
			{
				EditMode = false;

				m_QueryRS	= pageData;

				TableBuilder TableBuilder1 = new TableBuilder(this, PageModuleInfo.m_Width, 0, "TableTitle1", "TableContent1", false, true);
				// Prefixing element ids with the record id, as in "GMS42_", keeps the ids apart
				// when several records are drawn on one page.
				TableBuilder1.m_IDPrefix = "GMS" + recordid.ToString() + "_";

				TableBuilder1.BuildStyle("TD.TableTitle1", 14,  CurrentUserGroup.m_PageColorSet[5], CurrentUserGroup.m_PageColorSet[4]);
				TableBuilder1.BuildStyle("TD.TableContent1", 14, CurrentUserGroup.m_PageColorSet[7], CurrentUserGroup.m_PageColorSet[6]);
				TableBuilder1.BuildStyle("TD.SubHeader1", 14, CurrentUserGroup.m_PageColorSet[17], CurrentUserGroup.m_PageColorSet[16]);
		
				TableBuilder1.BuildEditTable("Purple", null, pageid, PageModuleInfo);
				TableBuilder1.EditorBuilder();

				Response.Write("<div align=center><table width=\"98%\" border=\"0\" cellpadding=\"2\" cellspacing=\"4\">\n");
				Response.Write("<tr><td bgcolor=\"#FCF7E3\">");
				
				string timedata = pageData.ValueDateTime("CreateTime").ToString();

				Response.Write(Box2004Builder(timedata,  null, TableBuilder1.GetHTMLString(), null, "center"));
			
				Response.Write("</td></tr>\n");
				Response.Write("</table></div>\n");
			}
			catch( System.Exception er)
			{
				DumpError(er, "ShowWGMSModule");
			}
			finally
			{
				m_QueryRS = backupPageData;
				EditMode = bKeepEditMode;
			}
		}

		/// <summary>
		/// Loads the verification copy of the current record into m_VerificationModuleData, using a
		/// WGMSRecord bound to the DATAVERIFICATION database. This happens only when
		/// GetVerificationRecordID returns a positive id. One-to-many modules load by that id;
		/// other modules read page edit items and set the field to null when GetPageEditItem fails.
		/// With no verification record, the field is left as it was.
		/// </summary>
		public void LoadVerificationRecord()
		{
			int verificationrecordid = CurrentWGMSRecord.GetVerificationRecordID(RecordID);

			if( verificationrecordid > 0)
			{
				WGMSRecord odbRecord = new WGMSRecord(DATABASETYPE.DATAVERIFICATION, this.CurrentUserGroupID, CurrentPersonID);
				odbRecord.PersonID = this.CurrentPersonID;

				m_VerificationModuleData = new PageDataSet(m_ProcessHandle, this.PageModuleInfo, odbRecord, CurrentUserGroup);

				if( this.PageModuleInfo.m_OneToMany)
				{
					odbRecord.LoadWGMSRecordModule(this.DisplayGroup, m_VerificationModuleData, verificationrecordid);
				}
				else
				{
					int recordcount;

					if( !odbRecord.GetPageEditItem(m_VerificationModuleData, out recordcount))
						m_VerificationModuleData = null;
				}
			}
		}
		
		/// <summary>
		/// Draws the loaded verification copy as a table. A re-entry edit button is added when
		/// viewonly is false and the user's m_DataReEnter is positive. Nothing is drawn when no
		/// copy is loaded or, for modules that are not one-to-many, when the copy holds no data.
		/// </summary>
		public void ShowVerificationRecord(PageAttribute pageid, bool viewonly)
		{
			if( m_VerificationModuleData == null)
				return;

			if( !this.PageModuleInfo.m_OneToMany && !m_VerificationModuleData.IsModuleHasData())
				return;

			// m_TheModuleDataBackup keeps the master data set; BuildItemDisplayText and the list
			// renderer check it to tell that a verification copy is being drawn.
			m_TheModuleDataBackup = CurrentModuleData;
			bool  	bKeepEditMode= IsEditMode();
			PageDataSet backupPageData = this.CurrentModuleData;
			
			try
			{
				EditMode = false;

				m_QueryRS	= m_VerificationModuleData;

				TableBuilder tableBuilder = new TableBuilder(this, PageModuleInfo.m_Width, 0, "TableTitle1", "TableContent1", false, true);
				tableBuilder.m_IDPrefix = "GMS" + m_VerificationModuleData.RecordID.ToString() + "_";

				SetCommonTableStyle(tableBuilder, "复录数据", CurrentUserGroup.m_TableStyle);
		
				tableBuilder.BuildEditTable("Purple", null, pageid, PageModuleInfo);
				tableBuilder.EditorBuilder();

				if(!viewonly && m_CurrentUser.m_DataReEnter > 0)
				{
					// The button link carries the master record id as ReEnterRecID.
					tableBuilder.BuildButton("修改复录", 
						ScriptName + "?job=datareenter&moduleid=" + this.CurrentModuleID.ToString() + "&ReEnterRecID=" + m_TheModuleDataBackup.RecordID.ToString(), "left");
				}

				Response.Write(tableBuilder.GetHTMLString());
			}
			catch( System.Exception er)
			{
				DumpError(er, "ShowWGMSModule");
			}
			finally
			{
				m_QueryRS = backupPageData;
				EditMode = bKeepEditMode;
			}

		}

		
		
		/// <summary>
		/// Appends markers after a field's HTML. Outside edit mode, while a verification comparison
		/// is active, a difference icon marks input items whose master and verification strings
		/// differ. The first branch covers drawing the verification copy against the backed-up
		/// master; the second covers drawing the master against a loaded verification copy.
		/// Otherwise input items get error and warning icons from their item profile. An error
		/// tracking entry then adds a link and ends the call, so only items without one can get the
		/// modified-info popup link.
		/// </summary>
		public virtual void BuildItemDisplayText(InputControl theCtrlItem, System.Text.StringBuilder HTMLBuilder)
		{
			if( this.PageModuleInfo == null)
				return;
			
			if( !IsEditMode() && m_TheModuleDataBackup != null && this.CurrentModuleData.IsVerificationData())
			{
				if( theCtrlItem.IsInputeItem)
				{
					string m_Value1 = m_TheModuleDataBackup.ItemString(theCtrlItem.m_Name);
					string m_Value2 = this.CurrentModuleData.ItemString(theCtrlItem.m_Name);

					if( m_Value1 != m_Value2)
						HTMLBuilder.Append("<img border=0 src='images/Difference.gif'>");
				}
			}
			else if( !IsEditMode() && m_VerificationModuleData != null)
			{
				if( theCtrlItem.IsInputeItem)
				{
					string m_Value1 = m_VerificationModuleData.ItemString(theCtrlItem.m_Name);
					string m_Value2 = this.CurrentModuleData.ItemString(theCtrlItem.m_Name);

					if( m_Value1 != m_Value2)
						HTMLBuilder.Append("<img border=0 src='images/Difference.gif'>");
				}
			}
			else if( theCtrlItem.IsInputeItem)
			{
				ItemProfile profile = this.CurrentModuleData.GetItemProfile(theCtrlItem.m_Name);
				
				if( profile != null)
				{
					if( profile.IsError)
					{
						// The message goes through ScriptStringArgument because it sits in a
						// JavaScript string inside a single-quoted onclick attribute.
						HTMLBuilder.Append("&nbsp;<a class='Anotation' href='javascript:;' onclick='OpenAnotationWindow(\"");
						HTMLBuilder.Append(ScriptStringArgument(profile.m_ErrorMessage));
						HTMLBuilder.Append("\", 400, 60);'>");
						HTMLBuilder.Append("<img border=0 src='images/DataError.gif'>");
						HTMLBuilder.Append("</a>");
					}
				
					if( profile.IsWarning)
					{
						HTMLBuilder.Append("&nbsp;<a class='Anotation' href='javascript:;' onclick='OpenAnotationWindow(\"");
						HTMLBuilder.Append(ScriptStringArgument(profile.m_WarningMessage));
						HTMLBuilder.Append("\", 400, 60);'>");
						HTMLBuilder.Append("<img border=0 src='images/DataError.gif'>");
						HTMLBuilder.Append("</a>");
					}
				}
			}
			
			int errorTrack = this.GetItemErrorTrackingID(theCtrlItem.m_RecordID);

			if( errorTrack > 0)
			{
				HTMLBuilder.Append("&nbsp;");
				HTMLBuilder.Append("<a href='javascript:javascript:OnPageErrorTrackingSelected(");
				HTMLBuilder.Append(errorTrack);
				HTMLBuilder.Append(");'><img border=0 src='images/DataError.gif'></a>");
				// Returning here means a field with a tracking entry never gets the popup link
				// below.
				return;
			}

			if( !ShowPopupLink(theCtrlItem)) return;
	
			// The span id "div_<item id>_<record id>" is also passed to OpenPopup, so the popup
			// call names the span that holds its link.
			HTMLBuilder.Append("&nbsp;<span id=div_" + theCtrlItem.ItemUniqueID + "_" + RecordID + ">");
			HTMLBuilder.Append("<a href='javascript:;' onclick='OpenPopup(\"XMLHTTPRequest.aspx?job=modifyedinfo&");
			HTMLBuilder.Append("PersonID=");
			HTMLBuilder.Append(this.CurrentPersonID);
			HTMLBuilder.Append("&ModuleID=");
			HTMLBuilder.Append(this.CurrentModuleID);
			HTMLBuilder.Append("&ItemID=");
			HTMLBuilder.Append(theCtrlItem.ItemUniqueID);
			HTMLBuilder.Append("&EMRID=");
			HTMLBuilder.Append(this.RecordID);
			HTMLBuilder.Append("\", ");
			HTMLBuilder.Append("div_");
			HTMLBuilder.Append(theCtrlItem.ItemUniqueID);
			HTMLBuilder.Append("_");
			HTMLBuilder.Append(RecordID);
			HTMLBuilder.Append(", 320, 240");
            HTMLBuilder.Append(");'>");
			HTMLBuilder.Append("<img border=0 src='images/editedico.gif'>");
			HTMLBuilder.Append("</a>");
			HTMLBuilder.Append("</span>");
		}

		/// <summary>
		/// Escapes a value for a JavaScript string literal, then HTML-attribute encodes the result.
		/// The browser undoes the attribute encoding first, so the script receives the
		/// JavaScript-escaped text; swapping the two calls would break that.
		/// </summary>
		private static string ScriptStringArgument(string value)
		{
			return System.Web.HttpUtility.HtmlAttributeEncode(System.Web.HttpUtility.JavaScriptStringEncode(value));
		}

		/// <summary>
		/// Fills ModifiedItemList with the current module's data items whose value differs in any
		/// of the newest 30 submitted versions of this record. Versions come from
		/// XMLMasterTableSubmited, newest first, and each is rebuilt into a PageDataSet; rows with
		/// empty XML are skipped. The key added for an item is its name followed by the record id,
		/// so "Weight" and record 42 give "Weight42".
		/// </summary>
		private void BuildModifiedItemList()
		{
			int						maxVersion = 30;
			int						recordcount = 0;
			string					msgXML = "";
			string 					stringValue = "";
			string 					compareValue = "";

			BzObject					odb = new BzObject(this);

			// The array size equals the TOP limit, so recordcount cannot run past it.
			PageDataSet[]				compareData = new PageDataSet[maxVersion];

			ModifiedItemList		= new FormDataList();

			odb.OpenQuery("select top " + maxVersion + " XMLText FROM XMLMasterTableSubmited " + 
							"WHERE EMRID=" + this.CurrentModuleData.RecordID + " order by RecordID desc", 0	);

			while(!odb.EOF)
			{
				msgXML = odb.QueryStringValue("XMLText");

				if( msgXML.Length > 0)
				{
					WGMSRecord odbRecord = new WGMSRecord(DATABASETYPE.PRODUCTION, this.CurrentUserGroupID, 0);
					compareData[recordcount] = odbRecord.CreateWGMSRecordModuleFromXML(CurrentUserGroup, this.CurrentModuleID, msgXML, true);
					recordcount++;
				}

				odb.MoveNext();
			}	

			odb.CloseQuery();
		
			for(int i = 0; i < this.PageModuleInfo.Count; i++)
			{
				InputControl ctrlItem = this.PageModuleInfo[i];
				
				if( ctrlItem.IsDataItem)
				{
					compareValue = m_QueryRS.ItemString(ctrlItem.m_Name);

					// The item is flagged at the first version whose string differs from
					// m_QueryRS. When the strings match, compareValue is set to that same value,
					// so every version is compared against the current value.
					for(int j = 0; j < recordcount; j++)
					{
						stringValue = compareData[j].ItemString(ctrlItem.m_Name);

						if( stringValue != compareValue)
						{
							ModifiedItemList.AddItem(ctrlItem.m_Name + this.CurrentModuleData.RecordID, true);
							break;
						}
						else
						{
							compareValue = stringValue;
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Returns the tracking record id stored for an item id, or 0 when no list is loaded or the
		/// item has no entry. Keys are decimal strings of the item id, matching what
		/// LoadErrorTrackingList stores.
		/// </summary>
		public int GetItemErrorTrackingID(int itemid)
		{
			if( CurrentModuleData.m_ErrorTrackingList == null)
				return 0;

			DocumentsObject errorEvent = (DocumentsObject)CurrentModuleData.m_ErrorTrackingList[itemid.ToString()];

			if( errorEvent == null)
				return 0;

			return errorEvent.RecordID;
		}

		/// <summary>
		/// Rebuilds CurrentModuleData.m_ErrorTrackingList from rows whose IDKey starts with "Er-",
		/// the record id in hex, the module id in hex and a dash. The last dash-separated part of
		/// each key is parsed as hex to get the item id. For example, record 255 and module 16 give
		/// the prefix "Er-FF-10-", and a key "Er-FF-10-1A" is stored under "26". A parse failure is
		/// logged and keeps the entries read so far; the query object is disposed in every case.
		/// </summary>
		public void LoadErrorTrackingList()
		{
			BzObject odbErrorKey = new BzObject(this);

			try
			{
				string	prefix = "Er-" +  RecordID.ToString("X") + "-" + CurrentModuleID.ToString("X") + "-";
				
				string sqlstmt = "SELECT RecordID, IDKey FROM " + CurrentWGMSRecord.GMSDatabaseName + " WHERE IDKey like '" + prefix  + "%'";

				odbErrorKey.OpenQuery(sqlstmt, 0);

				// The list is replaced only after the query opens, so an error while opening keeps
				// the previous list.
				CurrentModuleData.m_ErrorTrackingList = new NameObjectCounter();

				while(!odbErrorKey.EOF)
				{
					DocumentsObject errorevent = new DocumentsObject(CONTENTFORMAT.TEXT, odbErrorKey.ItemString("IDKey"), odbErrorKey.ValueInt("RecordID"));

					int itemindex = errorevent.Title.LastIndexOf("-");
					itemindex = Int32.Parse(errorevent.Title.Substring(itemindex+1), System.Globalization.NumberStyles.HexNumber);

					CurrentModuleData.m_ErrorTrackingList.Add(itemindex.ToString(), errorevent);

					odbErrorKey.MoveNext();
				}
			}
			catch( System.Exception e)
			{
				DumpError(e, "LoadErrorTrackingList");
			}
            finally
            {
				odbErrorKey.Dispose();
            }
		}

		/// <summary>
		/// Appends the record list for a module or an embedded sub module to SelectionHTML and
		/// returns the number of lines drawn, or 0 when nothing is shown. When subModule is set,
		/// its properties supply the window size, parent item id, module name, header flag and
		/// display style; without it, ModuleControlList must be given. Lists with a list collection
		/// object go to ShowWGMSRecordAdvanceSelection, and all others go to
		/// ShowWGMSRecordSelection.
		/// </summary>
		public int GetWGMSRecordSelection(GroupProfile pGroup, 
										System.Text.StringBuilder SelectionHTML, 
										GMSModule ModuleControlList, 
										DataContainer subModule, MOUDLEVIEWSTYLE viewstyle)
		{
		
			int		ParentRecordID = 0;
			int		ParentItemID = 0;
		
			int		submodulecount = 0;

			bool	bShowHeader = true;
			string  sFeatures = "";


			try
			{	
				if( subModule != null)
				{
					int submodulewindowheight = subModule.m_Properties.ValueInt("WindowHeight");

					// Sizes below 100 fall back to defaults: a WindowHeight of 0 becomes 300, and
					// a WindowWidth of 0 becomes 520.
					if( submodulewindowheight < 100)
						submodulewindowheight = 300;

					int submodulewindowwidth = subModule.m_Properties.ValueInt("WindowWidth");

					if( submodulewindowwidth < 100)
						submodulewindowwidth = 520;

					ParentRecordID = this.RecordID;
					ParentItemID = subModule.m_Properties.ValueInt("ParentItemID");
					string submodulename = subModule.m_Properties.ItemString("ModuleName");
					bShowHeader = subModule.m_Properties.ValueBool("ShowHeader");

					if( ModuleControlList == null)
					{
						ModuleControlList = pGroup.m_LocalModuleCtrlList[submodulename];

						if( ModuleControlList == null)
							return 0;
					}
					// Non-system sub modules are listed only when m_Type is 99 and both parent ids
					// are non-zero.
					if( ModuleControlList.m_Type != GMSModule.TYPE_SYSTEM)
					{
						//in embded mode.
						if( ModuleControlList.m_Type != 99 || ParentRecordID == 0 || ParentItemID == 0)
						{
							return 0;
						}
					}

					// sFeatures is the tail of an OpenModalDialog argument list: it ends the
					// quoted URL and adds the width, the height and two flags. With ParentItemID
					// 5, RecordID 42 and default sizes it is "&ParentItemID=5&ParentRecordID=42',
					// 520, 300, 'yes', 'no'". The caller supplies the opening quote and the
					// closing parenthesis.
					sFeatures = "&ParentItemID=" + ParentItemID.ToString() + "&ParentRecordID=" + this.RecordID.ToString()  + "', " + submodulewindowwidth.ToString() + ", " + submodulewindowheight.ToString() + ", 'yes', 'no'";


					// Sub modules hidden in edit mode only set m_ShowSubModuleEditCommand and draw
					// nothing.
					if( subModule.m_Properties.ValueBool("HideSubmoduleOnEditMode") && IsEditMode())
					{
						m_ShowSubModuleEditCommand = true;
						return 0;
					}

					if( subModule.m_Properties.ItemString("DisplayStyle") == "inline")
					{
						submodulecount = ShowAllSubModulesRecord(SelectionHTML, ModuleControlList, ParentRecordID, ParentItemID, subModule, sFeatures, viewstyle);
						return submodulecount;
					}
				}
				else
				{
					if( ModuleControlList == null)
						return 0;
				}

				// During data re-entry, builds the sub module list from XMLMasterTable for the
				// re-entered record; the add button below uses it to find re-entry ids.
				if( m_ReEnterRecID > 0)
				{
					m_SubModuleDataList = BuildSubModuleDataList("XMLMasterTable", ModuleControlList, m_ReEnterRecID, ParentItemID);
				}

				ExecuteScriptBeforeList();

				if( ModuleControlList.m_ListCollectionObject != null)
				{
					submodulecount = ShowWGMSRecordAdvanceSelection(SelectionHTML, ModuleControlList, ParentRecordID, ParentItemID, bShowHeader, sFeatures, viewstyle);
				}
				else
				{
					submodulecount = ShowWGMSRecordSelection(SelectionHTML, ModuleControlList, ParentRecordID, ParentItemID, bShowHeader, sFeatures, viewstyle);
				}
			}
			catch( System.Threading.ThreadAbortException)
			{
			}
			catch( System.Exception e)
			{
				// Other exceptions are logged with the person, module and parent ids, while a
				// ThreadAbortException is caught without logging.
				DumpError(e, "GetWGMSRecordSelection");
				DataProcessorsBase.PrintError("GetWGMSRecordSelection",
					m_CurrentUser.m_IPAddress,
					"PersonID={0}, ModuleID={1}, ParentRecordID={2}, ParentItemID={3}, bShowHeader={4}",
					this.CurrentWGMSRecord.PersonID.ToString(), 
					ModuleControlList == null ? "null" : ModuleControlList.m_ModuleID.ToString(), 
					ParentRecordID.ToString(), ParentItemID.ToString(), bShowHeader.ToString()
					);

			}
			
			return submodulecount;
		}

		/// <summary>
		/// Draws a paged list of one module's records for the current person, or for person 0 with
		/// system modules, optionally filtered by parent record and item. The first query counts
		/// matching rows for the navigator, and the second selects the columns marked for listing
		/// plus RecordID. Each row links according to viewstyle and parent state, may get a
		/// verification difference column, and is registered as sub module data. Returns the line
		/// count, or 0 on error or when a top-level list is empty.
		/// </summary>
		public int ShowWGMSRecordSelection(System.Text.StringBuilder SelectionHTML, GMSModule ModuleControlList, int ParentRecordID, int ParentItemID, bool bShowHeader, string sFeatures, MOUDLEVIEWSTYLE viewstyle)
		{
			string m_PageURL;

			BzObject odbRecordSet = null;
			System.Text.StringBuilder QueryBuilder;
			string QueryCondition;

			int recordcount;
			ListBuilder	listenBuilder;

			
			try
			{
				odbRecordSet = new BzObject(this);

				QueryBuilder = new System.Text.StringBuilder(" FROM " + this.GMSDatabaseName + " WHERE PersonID=");

				if( ModuleControlList.m_Type == GMSModule.TYPE_SYSTEM)
				{
					QueryBuilder.Append(0);
				}
				else
				{
					QueryBuilder.Append(CurrentWGMSRecord.PersonID);
				}

				QueryBuilder.Append(" AND ModuleID=");
				QueryBuilder.Append(ModuleControlList.m_ModuleID);

				if( ParentRecordID > 0)
				{
					QueryBuilder.Append(" AND ParentRecordID=");
					QueryBuilder.Append(ParentRecordID);
				}
	
				if( ParentItemID > 0)
				{
					QueryBuilder.Append(" AND ParentItemID=");
					QueryBuilder.Append(ParentItemID);
				}

				QueryCondition = QueryBuilder.ToString();

				// The count covers all matching rows, not only the current page, and decides below
				// whether the navigator bar is drawn.
				recordcount = odbRecordSet.SingleIntValue("SELECT COUNT(*) " + QueryCondition);

				// TOP fetches rows up to the end of the current page, and Offset is passed to
				// OpenQuery. For example, Offset 20 and PageLength 10 select the first 30 rows.
				QueryBuilder = new System.Text.StringBuilder("SELECT TOP " + (Offset+PageLength) );
	
				if( viewstyle != MOUDLEVIEWSTYLE.POPUPMENU)
				{
					listenBuilder = new ListBuilder(this, 100, "ListHeader1", "ListContent1", true);

					listenBuilder.BuildStyle("TD.ListHeader1", 14, CurrentUserGroup.m_PageColorSet[17], CurrentUserGroup.m_PageColorSet[16]);
					listenBuilder.BuildStyle("TD.ListContent1", 14, null, CurrentUserGroup.m_PageColorSet[18]);
				}
				else
				{
					listenBuilder = new ListBuilder(this, 100, "", "", false);
					listenBuilder.m_MenuStyle = true;
				}

				listenBuilder.BuildListTable("", null, CSLNPageState);

				if( bShowHeader)
					listenBuilder.BuildListTH("#", 30);

				int showItemCount = 0;

				for( int i=0; i < ModuleControlList.Count; i++)
				{
					InputControl ctrlItem = ModuleControlList[i];

					// Items with this option bit set become list columns in schema order, and each
					// header width is the item length times 8.
					if( ctrlItem.IsOptionOn(131072ul))
					{
						if( bShowHeader)
							listenBuilder.BuildListTH(ctrlItem.m_Text, ctrlItem.m_Length * 8);

						QueryBuilder.Append( ctrlItem.m_Name);
						QueryBuilder.Append(",");
					
						showItemCount++;
					}
				}

				// When no item is listed, CreateTime becomes the only column, so every row still
				// shows a value.
				if( showItemCount == 0)
				{
					if( bShowHeader)
						listenBuilder.BuildListTH("发生时间", 120);
				
					QueryBuilder.Append("CreateTime");
					QueryBuilder.Append(",");
			
					showItemCount ++;
				}





				// RecordID is selected last, so columns 0 to showItemCount-1 hold the display
				// values read below.
				QueryBuilder.Append(" RecordID ");
				QueryBuilder.Append(QueryCondition);
				QueryBuilder.Append( " ORDER BY RecordID DESC" );

				odbRecordSet.OpenQuery(QueryBuilder.ToString(), Offset);

				// An empty top-level list returns 0 with nothing appended; a sub module list,
				// where ParentItemID is set, still draws its header and add button.
				if( odbRecordSet.EOF && ParentItemID == 0)
				{
					odbRecordSet.CloseQuery();
					return 0;
				}
				else
				{
					if( bShowHeader && this.m_VerificationModuleData != null)
					{
						listenBuilder.BuildListTH("&nbsp;", 40);
					}

					int reEnterId = 0;

					// Rows stop at the application's m_MaxReportLine, even if the query returned
					// more.
					while( !odbRecordSet.EOF && listenBuilder.m_LineCount < ActiveUserList.m_Application.m_MaxReportLine)
					{	
						if( viewstyle == MOUDLEVIEWSTYLE.POPUPMENU)
						{
							// Popup menu rows pass the second and first selected columns to the
							// page script, as selection rows do below.
							listenBuilder.NewLine("parent.PopopMenuSelectItem('" + ScriptStringArgument(odbRecordSet.ItemString(1)) + "', '" + ScriptStringArgument(odbRecordSet.ItemString(0)) + "');");
						}
						else
						{
							listenBuilder.NewLine();
						}
				
						if( viewstyle == MOUDLEVIEWSTYLE.SELECTION)
						{
							m_PageURL = "javascript:SelectThisItem('" + ScriptStringArgument(odbRecordSet.ItemString(1)) + "', '" + ScriptStringArgument(odbRecordSet.ItemString(0)) + "');";
						}
						else if( ParentItemID == 0)
						{
							// Top-level rows link back to this page with the row's record id.
							m_PageURL = ScriptName + "?recordid=" + odbRecordSet.RecordID;
						}
						else
						{
							if( this.CurrentModuleData.DataBaseType == DATABASETYPE.DATAVERIFICATION)
							{
								reEnterId = CurrentWGMSRecord.GetVerificationMasterRecordID(odbRecordSet.RecordID);
							}

							// The link value closes the double-quoted attribute it is written into
							// and adds an onclick that opens ModuleViewer.aspx. sFeatures closes
							// the URL string, and it is always set here because ParentItemID is
							// non-zero only when a sub module supplied it. For verification data,
							// the row's master record id goes in ReEnterRecID; otherwise 0 is
							// sent.
							m_PageURL = "javascript:;\" onclick=\"javascript:OpenModalDialog('ModuleViewer.aspx?recordid=" + odbRecordSet.RecordID + "&ReEnterRecID=" + reEnterId + this.SetEditMode("&") + sFeatures + ");";
						}

						// While a verification copy is being drawn, rows get no link.
						if( this.m_TheModuleDataBackup != null)
						{
							m_PageURL = null;
						}

						listenBuilder.BuildListTD(RecordIDField(odbRecordSet.RecordID),  m_PageURL);

						for(int i = 0; i < showItemCount; i++)
						{
							listenBuilder.BuildListTD(odbRecordSet.ItemString(i));
						}

						if( this.m_VerificationModuleData != null)
						{
							// A check result of -1 marks the row with a difference icon, and any
							// other result leaves the cell blank. Production data is compared
							// against its re-entry, and verification data against its master.
							int istypical = 1;

							if( this.CurrentModuleData.DataBaseType == DATABASETYPE.PRODUCTION)
							{
								istypical = CheckReEnterDataIdentical(CurrentWGMSRecord.PersonID, ModuleControlList.m_ModuleID, odbRecordSet.RecordID);
							}
							else
							{
								istypical = CheckMasterDataIdentical(CurrentWGMSRecord.PersonID, ModuleControlList.m_ModuleID, odbRecordSet.RecordID);
							}

							if( istypical == -1)
							{
								listenBuilder.BuildListTD("<img border=0 src='images/Difference.gif'>", "", "center");
							}
							else
							{
								listenBuilder.BuildListTD("&nbsp;", "", "center");
							}
						}

						// Each drawn row is registered in CurrentModuleData under its record id.
						WGMSRecordSection subModuleRecord = CurrentModuleData.AddSubModuleData(odbRecordSet.RecordID.ToString());

						subModuleRecord.RecordID = odbRecordSet.RecordID;

						odbRecordSet.MoveNext();
					}
			
					// The navigator bar appears only when the total count is larger than one page.
					if( recordcount > PageLength)
					{
						string strNavigator = BuildNavigatorBar(ConstLabel.LABEL.CL_共有记录, URLBuilder(null, this.JobName, this.PageInfo), recordcount, PageLength, true, null);
						listenBuilder.BuildCommand(strNavigator, "center");
						listenBuilder.NewCommandLine(true);
					}
				}

				if( viewstyle == MOUDLEVIEWSTYLE.NORMAL)
				{
					if( ParentItemID == 0 || this.IsEditMode())
					{

						// For m_Type 99, canadd needs ParentRecordID above 0; for other types it
						// needs CANUSERDOADD. For example, type 99 with ParentRecordID 0 gives
						// true && false, so no button is drawn.
						bool canadd = (ModuleControlList.m_Type == 99 || this.CANUSERDOADD) 
							&& (ModuleControlList.m_Type != 99 || ParentRecordID > 0);

						if( ParentItemID == 0)
						{
							m_PageURL = ScriptName + "?job=Add";
						}
						else
						{
							m_PageURL = "javascript:;\" onclick=\"OpenModalDialog('ModuleViewer.aspx?job=Add";

							// During re-entry, a new sub record needs a matching re-entry id, and
							// an id of 0 disables the add button.
							if( m_ReEnterRecID > 0)
							{
								int reEnterId = CurrentModuleData.GetSubmoduleRenEnterRecordID(m_SubModuleDataList);

								if( reEnterId == 0)
								{
									canadd = false;
								}

								m_PageURL += "&ReEnterRecID=" + reEnterId;
							}

							m_PageURL += sFeatures + ");";
						}

						if( canadd)
						{
							// Sub modules under a parent record show the add button only when that
							// parent record is not brand new.
							if( ParentRecordID == 0 || !IsRecordBranknew())
								listenBuilder.BuildButton(this.PageLabelAddNew, m_PageURL, "right");
						}
					}
				}
				SelectionHTML.Append(listenBuilder.GetHTMLString());
				
				odbRecordSet.CloseQuery();

				return listenBuilder.m_LineCount;
			}
			catch( System.Exception e)
			{
				// On error the query is closed and the failure is logged with all arguments, after
				// which 0 is returned.
				if( odbRecordSet != null)
					odbRecordSet.CloseQuery();
				DumpError(e, "ShowWGMSRecordSelection");	
				DataProcessorsBase.PrintError("ShowWGMSRecordSelection",
						m_CurrentUser.m_IPAddress,
							"PersonID={0}, ModuleID={1}, ParentRecordID={2}, ParentItemID={3}, bShowHeader={4}, sFeatures={5}",
								this.CurrentWGMSRecord.PersonID.ToString(), 
									ModuleControlList.m_ModuleID.ToString(), ParentRecordID.ToString(), 
										ParentItemID.ToString(), bShowHeader.ToString(),
											sFeatures == null ? "null": sFeatures
											);
			}
			return 0;
		}
		#endregion
	}
}
