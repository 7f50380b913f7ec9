/*
 * Holds lists of document records in memory and turns them into HTML. Title lists are filled from
 * form-data rows, filtered by parent into new lists, and rendered either as a paged result list
 * with anchors or as a search-result panel with highlighted snippets. The list also acts as a
 * runtime cache entry: it takes an ordinal from a global counter when constructed, and SetCacheKey
 * replaces that ordinal with the doctype value. A second type carries a user id, name, date and
 * comment. The filtering helpers return new lists that hold the same element objects.
 */
namespace MelraBex {
	using System;
	using System.Collections.Generic;
	using System.Collections;
	using System.ComponentModel;
	using System.Diagnostics;
	using System.Data;
	using System.Net;
	using System.Text;

	using MelraBex;

	[Serializable]
	[DebuggerDisplay("Count={Count}")]
	public class DocumentsObjectList : List<DocumentsObject>, IRuntimeCache {
		
		/// <summary>
		/// Orders by Sequence ascending, and by PostDate ascending when sequences tie;
		/// SortbySequence sorts the list with it.
		/// </summary>
		public class SequenceCompare : IComparer<DocumentsObject> {

			public int Compare(DocumentsObject objA, DocumentsObject objB) {
				int retval = objA.Sequence - objB.Sequence;
				if (retval != 0)
					return retval;
				retval = objA.PostDate.CompareTo(objB.PostDate);
				return retval;
			}
		}
		#region IRuntimeCache 成员
		/// <summary>
		/// Set from the global ordinal counter in the constructor and overwritten by SetCacheKey.
		/// </summary>
		public uint OrdinalID { get; set; }
		public DOCTYPE CacheType { get; set; }
		public string Target { get; set; }
		
		#endregion
		public DocumentsObjectList() {
			OrdinalID = OrdinalCache.GetObjectGlobalOrdinalID();
		}

		/// <summary>
		/// Scans by RecordID and returns the first match's Title, or an empty string when nothing
		/// matches.
		/// </summary>
		public string GetElementTitle(int key) {
			for (int loop = 0; loop < Count; loop++) {
				if (this[loop].RecordID == key)
					return this[loop].Title;
			}
			
			return "";
		}

		public DocumentsObject GetElement(int key) {
			for (int loop = 0; loop < Count; loop++) {
				if (this[loop].RecordID == key)
					return this[loop];
			}
			
			// A miss returns a fresh placeholder with default format, null title and zero record
			// and category rather than null, so callers cannot spot a miss with a null check.
			return new DocumentsObject(default(CONTENTFORMAT), null, 0, 0);
		}
		
		/// <summary>
		/// Add a title
		/// </summary>
		/// <param name="t"></param>
		/// <param name="r"></param>
		public void AddElement(CONTENTFORMAT format, string t, int r, int Category) {
			Add(new DocumentsObject(format, t, r, Category));
		}
		
		/// <summary>
		/// The first element's category stands for the whole list; an empty list gives 0.
		/// </summary>
		public int GetCategoryID() {
			if (Count == 0)
				return 0;
			return this[0].Category;
		}
		/// <summary>
		/// Query list of titles
		/// </summary>
		/// <param name="rows"></param>
		public void BuildTitleList(FormDataContainer rows) {
			// Each row becomes a Title-format element with its record id, its title, DocType as
			// category and CreateTime as post date. Any exception is logged and ends the loop, and
			// rows already added stay in the list.
			try {
				foreach (FormDataList item in rows.CacheData) {
                    DocumentsObject o = new DocumentsObject(CONTENTFORMAT.Title, item.ValueString("Title"),
                    item.RecordID, item.ValueInt("DocType"));
                    o.PostDate = item.ValueDateTime("CreateTime");
					Add(o);
				}
				
			} catch (Exception err) {
				DataProcessorsBase.DumpError(err);
			}
		}
		public void FormatContentListHTML(iPageBuiler AjaxContent, OutputParameter Output, RenderingCallbak callback, FormatCallbakDelegate FormatCallbak) {
			try {
				bool TopNavigator = false;
				// Wrapper markup is written only when the template asks for automatic list
				// generation. Without a class name, an outer results div is opened, plus an empty
				// view div for panel views, unless the holder is already an ajaxResultsList
				// target. TopNavigator records that this div must be closed at the end.
				if (Output.Template != null && Output.Template.自动生成列表) {
					if (String.IsNullOrEmpty(Output.Template.ClassName)) {
						if (AjaxContent.HTMLHolder == null || !AjaxContent.HTMLHolder.StartsWith("ajaxResultsList")) {
							AjaxContent.CSLNPageState.OrdinalID = (ushort)Output.OrdinalID;
							if (Output.InPanelView) {
								AjaxContent.AppendFormat("<div class=\"ResultsView\" id=\"ajaxResultsView_{0}\"></div>\n\n", Output.OrdinalID);
							}
							AjaxContent.AppendFormat("<div class=\"ResultsList\" id=\"ajaxResultsList_{0}\">\n\n", Output.OrdinalID);
							TopNavigator = true;
						}
						AjaxContent.Append("<ul>\n\n");
					}
					else {
						AjaxContent.AppendFormat("<ul class=\"{0}\" id=\"ajaxResultsList_{1}\">\n\n", Output.Template.ClassName, Output.OrdinalID);
					}
				}
				int count = 0;
				// Rendering starts at Output.Offset and stops after PageLength items when
				// PageLength is positive; for example, Offset 20 and PageLength 10 on a 25-item
				// list render items 20 to 24.
				for (int i = Output.Offset; i < Count; i++) {
					DocumentsObject theObject = this[i];
					PageAttribute theInfo = new PageAttribute(AjaxContent.CSLNPageState) { DocType = theObject.DocType, DocumentID = theObject.RecordID, LibraryID = theObject.GroupID };
					
					if (Output.Template != null && Output.Template.自动生成列表) {
						AjaxContent.Append("<li>\n");
					}
					// Links are chosen in priority order: an absolute or protocol-relative
					// external URL containing the checked host opens in a new window; then an
					// .aspx target with the page GUID; then an ajax request carrying the target
					// template; then an ajax request for panel views; then a plain target.
					// Otherwise no anchor is written, and hasAnchor keeps the closing tag out.
					string extUrl = theObject.objDateCache.ValueString("extUrl");
					bool hasAnchor = true;
					if (!string.IsNullOrEmpty(extUrl) && extUrl.Contains("qq.com")
						&& (extUrl.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || extUrl.StartsWith("https://", StringComparison.OrdinalIgnoreCase) || extUrl.StartsWith("//"))) {
						AjaxContent.AppendFormat("<a href=\"{0}\" target=\"_new\">\n", WebUtility.HtmlEncode(extUrl));
					}
					else if (Output.OutputTarget.Contains(".aspx")) {
						AjaxContent.AppendFormat("<a href=\"{0}?PageID={1}\">\n", Output.OutputTarget, theInfo.PageGUID);
					}
					else if (!String.IsNullOrEmpty(Output.TargetTemplateFile)) {
						PageAttribute attr = AjaxContent.CSLNPageState.BuildObjectID(AJAXJOB.JobIDSelected, theObject.RecordID);
						theInfo.DocType = theObject.DocType;
						AjaxContent.AppendFormat("<a href=\"{0}\">\n", AjaxContent.AjaxRequest(attr, "target={0}|Template={1}", Output.OutputTarget, Output.TargetTemplateFile));
					}
					else if (Output.InPanelView) {
						PageAttribute attr = AjaxContent.CSLNPageState.BuildObjectID(AJAXJOB.JobIDSelected, theObject.RecordID);
						theInfo.DocType = theObject.DocType;
						AjaxContent.AppendFormat("<a href=\"{0}\">\n", AjaxContent.AjaxRequest(attr));
					}
					else if (!string.IsNullOrEmpty(Output.OutputTarget)) {
						AjaxContent.AppendFormat("<a href=\"{0}?PAGEID={1}\">\n", Output.OutputTarget, theInfo.PageGUID);
					}
					else {
						hasAnchor = false;
					}
					// Without a template only the raw title is written; with one, the element's
					// cached form data renders itself through the template and the callbacks.
					if (Output.Template == null) {
						AjaxContent.Append(theObject.Title);
					}
					else {
						theObject.objDateCache.Rendering(AjaxContent, theInfo, theObject.Attributes, Output.Template, callback, FormatCallbak);
					}
					if (hasAnchor) {
						AjaxContent.Append("</a>\n\n");
					}
					if (Output.Template != null && Output.Template.自动生成列表) {
						AjaxContent.Append("</li>\n\n");
					}
					count++;
					if (Output.PageLength > 0)
						if (count >= Output.PageLength)
							break;
				}
				if (Output.Template != null && Output.Template.自动生成列表) {
					AjaxContent.Append("</ul>\n");
				}
				// The navigator is added only when there is no template or the template has no
				// class name, paging is enabled, and the list is longer than one page.
				if (Output.Template == null || String.IsNullOrEmpty(Output.Template.ClassName)) {
					if (!Output.DisablePaging)
						if (Output.PageLength < Count)
							AjaxContent.Append(AjaxContent.FormatNavigator("CONTENTSQUERY", Output.Offset, Count, Output.PageLength));
				}

				// Closes the results div opened above, after the navigator, so the navigator sits
				// inside it.
				if (TopNavigator) {
					AjaxContent.Append("</div>\n\n");
				}
			} catch (Exception err)
			{DataProcessorsBase.DumpError(err);}
		}
		
		/// <summary>
		/// For the root (parent 0), the result starts with fixed entries whose record ids and
		/// inclusion depend on GroupID and GroupType. These are followed, in list order, by this
		/// list's elements whose ParentID equals parent.
		/// </summary>
		public DocumentsObjectList BuildTitleList(int parent, int GroupID, int GroupType) {
			DocumentsObjectList docList = new DocumentsObjectList();
			if (parent == 0) {
				docList.Add(new DocumentsObject() { RecordID = 100, Title = "系统图像管理" });
				if (GroupID == 1002) {
					docList.Add(new DocumentsObject() { RecordID = 101, Title = "系统模板管理" });
					docList.Add(new DocumentsObject() { RecordID = 107, Title = "健康咨询主题" });
					docList.Add(new DocumentsObject() { RecordID = 105, Title = "平台推荐" });
					docList.Add(new DocumentsObject() { RecordID = 104, Title = "用户推荐" });
				}
				docList.Add(new DocumentsObject() { RecordID = 111, Title = "本馆简介" });
				docList.Add(new DocumentsObject() { RecordID = 112, Title = "入馆须知" });
				docList.Add(new DocumentsObject() { RecordID = 113, Title = "开馆时间" });
				if (GroupType != 8020
					&& GroupType != 8021) {
					docList.Add(new DocumentsObject() { RecordID = 114, Title = "办理借阅证" });
				}
				if (GroupID == 9059 || GroupID == 1900) {
					docList.Add(new DocumentsObject() { RecordID = 118, Title = "数字资源" });
				}
				if (GroupType != 8020
					&& GroupType != 8021) {
					docList.Add(new DocumentsObject() { RecordID = 106, Title = "首页主模块" });
				}
			}
			for (int index = 0; index < this.Count; index++) {
				DocumentsObject theObject = this[index];
				if (theObject.ParentID == parent)
					docList.Add(theObject);
			}
			return docList;
		}
		/// <summary>
		/// Applies the same parent filter without the fixed root entries; the new list holds the
		/// same element objects.
		/// </summary>
		public DocumentsObjectList BuildTitleList(int parent) {
			DocumentsObjectList docList = new DocumentsObjectList();
			for (int index = 0; index < this.Count; index++) {
				DocumentsObject theObject = this[index];
				if (theObject.ParentID == parent)
					docList.Add(theObject);
			}
			return docList;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="AjaxContent"></param>
		/// <param name="hiWord"></param>
		/// <param name="TopicsList"></param>
		/// <returns></returns>
		public string FormateFloatPanel(AjaxContentBuiler AjaxContent, string hiWord, DocumentsObjectList TopicsList) {
			// Wraps the result markup in a floating panel whose close control calls RemoveContents
			// with the panel id. It then adds an empty sResultsView container, the same id passed
			// as the place for the result links.
			StringBuilder htmlOut = new StringBuilder();
			htmlOut.Append("<div class=\"floatPanel resultPanel\" id=\"sResults\">\n");
			htmlOut.Append("<div class=\"closebut\" onclick=\"RemoveContents('sResults')\">X</div>\n");
			htmlOut.Append("<div class=\"actualcontent\">");
			htmlOut.Append(FormateResultHtml(AjaxContent, hiWord, TopicsList, "sResultsView"));
			htmlOut.Append("</div></div>\n");
			htmlOut.Append("<div class=\"sResultsList\" id=\"sResultsView\">\n");
			htmlOut.Append("</div>\n");
			return htmlOut.ToString();
		}
		/// <summary>
		/// 
		/// </summary>
		/// <param name="AjaxContent"></param>
		/// <param name="hiWord"></param>
		/// <param name="TopicsList"></param>
		/// <returns></returns>
		public string FormateResultHtml(AjaxContentBuiler AjaxContent, string hiWord, DocumentsObjectList TopicsList, string place) {
			// Elements with an empty title are skipped; every other element yields a block with a
			// view link built from its PageID and an HTML-encoded title.
			StringBuilder htmlOut = new StringBuilder();
			int count = 0;
			foreach (DocumentsObject theEle in this) {
				if (String.IsNullOrEmpty(theEle.Title))
					continue;
				htmlOut.Append("			<div>\n");
				htmlOut.AppendFormat("				<p><a href=\"{0}\">{1}</a></p>\n",
					AjaxContent.AjaxCmdUserFormat(place, AJAXJOB.JobIDDocumentView,
						"PageID={0}", theEle.PageID), WebUtility.HtmlEncode(theEle.Title));
				// When a highlight word is given, the snippet holds up to 200 characters starting
				// 100 characters before the first match. For a match at index 150 in a
				// 400-character text, idx becomes 50 and len 350 is capped to 200, so characters
				// 50 to 249 are used. A match before index 100 starts the snippet at 0, and no
				// match leaves the paragraph empty.
				if (hiWord != null) {
					string l_n = "";
					if (theEle.SearchText != null) {
						int idx = theEle.SearchText.IndexOf(hiWord);
						if (idx >= 0) {
							idx -= 100;
							if (idx < 0)
								idx = 0;
							int len = theEle.SearchText.Length - idx;
							if (len > 200)
								len = 200;
							l_n = theEle.SearchText.Substring(idx, len);
							// Splitting on the word and encoding each piece separately escapes the
							// text, while the highlight span used to join the pieces stays as
							// markup.
							string[] parts = l_n.Split(new string[] { hiWord }, StringSplitOptions.None);
							for (int p = 0; p < parts.Length; p++)
								parts[p] = WebUtility.HtmlEncode(parts[p]);
							l_n = String.Join("<span class='hiWords'>" + WebUtility.HtmlEncode(hiWord) + "</span>", parts);
						}
					}
					htmlOut.AppendFormat("				<p>{0}</p>\n", l_n);
				}
				// With a topics list, the topic title is looked up by TopicsID (empty when not
				// found) and shown with the post date in the shared date format.
				if (TopicsList != null) {
					DocumentsObject topic = TopicsList.Find(x => { return x.RecordID == theEle.TopicsID; });
					htmlOut.AppendFormat("				<p><span><i>栏目：{0}</i>", topic == null ? "" : topic.Title);
					htmlOut.AppendFormat("<i>日期：{0}</i></span></p>", theEle.PostDate.ToString(FormDataList.DATEFORMAT));
				}
				htmlOut.Append("			</div>\n");
				count++;
			}
			return htmlOut.ToString();
		}
		
		/// <summary>
		/// Reads every document that has Attributes XML and, when the parsed attributes give a
		/// non-empty value under the key read below, copies it into the extUrl column with single
		/// quotes doubled.
		/// </summary>
		public static void ScanAllAttributesData() {
			DataTable dt = BzObject.SQLGetDataTable("SELECT RecordID, Attributes FROM Documents  WITH(NOLOCK) WHERE Attributes is not null");
			foreach (DataRow dr in dt.Rows) {
				int RecordID = Utils.GetObjectIntegerValue(dr["RecordID"]);
				FormDataList objData = FormDataList.CreateFromXml(Utils.GetObjectStringValue(dr["Attributes"]));
				string extUrl = objData.ValueString("链接url");
				if (!String.IsNullOrEmpty(extUrl))
					BzObject.SQLExecute("UPDATE Documents set extUrl='{0}' WHERE RecordID={1}", extUrl.Replace("'", "''"), RecordID);
			}
		}
		/// <summary>
		/// Visits the whole list, since a total of 0 means run to the end.
		/// </summary>
		public int NavigatorObjects(Predicate<DocumentsObject> callback){
			return NavigatorObjects(0, 0, callback);
		}
		/// <summary>
		/// A total of 0, or a range past the end, runs to the last element; for start 5 and total
		/// 10 on a 12-item list, indexes 5 to 11 are visited. The returned count includes the
		/// element on which the callback returned false. An exception thrown by the callback is
		/// swallowed and the walk continues.
		/// </summary>
		public int NavigatorObjects(int start, int total, Predicate<DocumentsObject> callback) {
			int count = 0;
			int end = start + total;
			if (total == 0 || end > this.Count)
				end = this.Count;
			for (int index = start; index < end; index++) {
				count++;
				try {
					if (!callback(this[index])) {
						break;
					}
				}
				catch (Exception)
				{}
			}
			return count;
		}
		/// <summary>
		/// Has the same signature as List.FindAll and hides it, so calls through this type get a
		/// DocumentsObjectList. A throwing predicate is logged and the exception rethrown, so no
		/// partial list is returned.
		/// </summary>
		public DocumentsObjectList FindAll(Predicate<DocumentsObject> callback) {
			DocumentsObjectList retList = new DocumentsObjectList();
			try{
				foreach (DocumentsObject theObj in this) {
					if (callback(theObj)) {
						retList.Add(theObj);
					}
				}
			}
			catch(Exception err)
			{
				DataProcessorsBase.DumpError(err);
				throw;
			}
			return retList;
		}

		public void SortbySequence() {
			this.Sort(new SequenceCompare());
		}
		#region IRuntimeCache 成员

		/// <summary>
		/// The doctype becomes both the cache type and the ordinal, replacing the global ordinal
		/// assigned at construction.
		/// </summary>
		public void SetCacheKey(DOCTYPE doctype) {
			CacheType = doctype;
			OrdinalID = (uint)doctype;
		}

		#endregion
	}

	/// <summary>
	/// Serializable record pairing a user id and full name with a post date and comment text.
	/// </summary>
	[Serializable]
	[DebuggerDisplay("ID={RecordID}, User={Fullname}({UserID}), PostDate={PostDate}")]
	public class DocUserData {

		public int RecordID { get; set; }
		public int UserID { get; set; }
		public string Fullname { get; set; }
		public DateTime PostDate { get; set; }
		public string Comment { get; set; }
	}
}
