/*
 * Builds two framed HTML widgets on top of the page's table and list builders: an input form with
 * a submit button, and a list of records whose rows can link. SimpleInputWindow turns the page's
 * edit mode on in its constructor and restores it only in its final GetHTMLString overload, so
 * that overload must be reached to undo the change. SimpleSelectionWindow either takes explicit
 * columns from AddColumn or falls back to the record set's own fields. Both wrap their content in
 * a fixed-width table, inside one box style when there is a title and another when there is none.
 */
using System;

namespace MelraBex
{
	public class SimpleInputWindow : TableBuilder
	{
		private int m_WindowWidth;
		private bool m_SaveCurrentEditMode;
		private	string	m_Title;

		public SimpleInputWindow(WebPageLib page, int width,string title, string jobname)
			: base(page, 100, 0, "TableTitle2", "TableContent2")
		{
			m_WindowWidth = width;
			m_FormName = "InputWindow";
			// The page's edit mode is saved before being forced on, and GetHTMLString puts it back
			// after rendering.
			m_SaveCurrentEditMode = m_ThisPage.IsEditMode();
			page.EditMode = true;
			m_Title = title;

			// Setting Defaut
			BuildStyle("TD.TableTitle2", 14, "D0E3DC", "000000");
			BuildStyle("TD.TableContent2", 14, "FFFFE6", "000000");
			BuildEditTable("Purple", jobname, true, m_ThisPage.CSLNPageState.BuildObjectID(FORMID.SIMPLEINPUT));
		}

		/// <summary>
		/// The overloads chain down to the four-argument version: the default label, then center
		/// alignment, then a JavaScript submit of the form named m_FormName.
		/// </summary>
		public override string GetHTMLString()
		{
			return GetHTMLString(ConstLabel.GetLabel(ConstLabel.LABEL.CL_提交));
		}

		public String	GetHTMLString(string command)
		{
			return GetHTMLString(command, "center");
		}

		public string GetHTMLString(string command, string align)
		{
			return GetHTMLString(command, "javascript:document.forms." + m_FormName + ".submit()", align);
		}

		public String	GetHTMLString(string command, string submitcommand, string align)
		{
			// The separator and command line are added only when the form already has lines, so an
			// empty form shows just the button.
			if (GetTotalLine() > 0)
			{
				ShowLineSpace(5, 0, "#e0e0e0");
				StartCommandLine();
			}

			BuildButton(command, submitcommand, "right");

			var content = base.GetHTMLString();

			var r = string.Concat("<div align=\"", align, "\"><table width=\"", m_WindowWidth, "\" border=\"0\" cellpadding=\"2\" cellspacing=\"4\">\n<tr><td bgcolor=\"#FCF7E3\">");
			if (m_Title == null)
			{
				r += (WebPageLib.Box1005Builder(content, null, "center"));
			}
			else
			{
				r += (WebPageLib.Box2004Builder(m_Title, null, content, null, "center"));
			}
			r += ("</td></tr>\n</table></div>\n");


			// Restores the edit mode saved in the constructor. This happens only on this path, so
			// a window that is never rendered leaves the page in edit mode.
			m_ThisPage.EditMode = m_SaveCurrentEditMode;
			return (r);
		}

		public void AddInputItem(string name, string defaultval, string unit)
		{
			AddInputItem(name, 8, 0, defaultval, unit);
		}

		public void AddInputItem(string name, int len, int type, string defaultval, string unit)
		{
			// The default value is stored in m_QueryRS under the field name before TextField
			// builds the field for the same name. A null default adds nothing.
			if (defaultval != null)
				m_ThisPage.m_QueryRS.AddItem(name, defaultval);
			if (unit != null)
			{
				BuildTableTD(m_ThisPage.TextField(name, len, 30) + "&nbsp;" + unit);
			}
			else
				BuildTableTD(m_ThisPage.TextField(name, len, 30));
		}

		public void AddInputItem(string header, string name, string defaultval, string unit)
		{
			AddInputItem(header, name, 8, 0, defaultval, unit);
		}


		public void AddInputItem(string header, string name, int len, int type, string defaultval, string unit)
		{
			if (defaultval != null)
				m_ThisPage.m_QueryRS.AddItem(name, defaultval);
			if (unit != null)
			{
				BuildTableItem(header, 0, m_ThisPage.TextField(name, len, 300) + "&nbsp;" + unit);
			}
			else
				BuildTableItem(header, 0, m_ThisPage.TextField(name, len, 300));
		}
	}

	public class SimpleSelectionWindow : ListBuilder
	{
		public string m_DefaultLink;
		private int m_WindowWidth;
		private	string	m_Title;
		private ReportSetting m_ListSetting;
		private int m_ColumnIdex;

		public SimpleSelectionWindow(WebPageLib page, int width, string title)
			: base(page, 100, "ListHeader2", "ListContent2", true)
		{
			m_WindowWidth = width;
			m_Title = title;

			// Setting Defaut
			BuildStyle("TD.ListHeader2", 14, "F0F0F0", "008866");
			BuildStyle("TD.ListContent2", 14, null, "000000");
			BuildListTable(null, null, m_ThisPage.CSLNPageState);
		}

		public override string GetHTMLString()
		{
			var content = base.GetHTMLString();

			var r = "<div align=center><table width=\"" + m_WindowWidth + "\" border=\"0\" cellpadding=\"2\" cellspacing=\"4\">\n<tr><td bgcolor=\"#FCF7E3\">";
			if (m_Title == null)
			{
				r += (WebPageLib.Box1005Builder(content, null, "center"));
			}
			else
			{
				r += (WebPageLib.Box2004Builder(m_Title, null, content, null, "center"));
			}
			r += ("</td></tr>\n</table></div>\n");

			return r;
		}

		/// <summary>
		/// add the column for list
		/// </summary>
		public void AddColumn(string title, string colname)
		{
			if (m_ListSetting == null)
				m_ListSetting = new ReportSetting();
			var	st = new ColumnSetting();
			st.m_Title = title;
			st.m_Expression = colname;
			m_ListSetting.Add(st);
		}

		public void SetHeaderOff()
		{
			if (m_ListSetting == null)
				return;
			m_ListSetting.m_ShowHeader = false;
		}

		/// <summary>
		/// build list content
		/// </summary>
		public void BuildList(WebPageLib thepage, BzObject ReportRS)
		{

			BuildList(thepage, ReportRS, -1);
		}

		/// <summary>
		/// Emits a header row (when columns are configured and the header is on), then one row per
		/// record until EOF, moving the record set forward as it goes. The row whose RecordID
		/// equals currentrecid is started with NewLine(true, ...); -1 is the value the two-argument
		/// overload passes.
		/// </summary>
		public void BuildList(WebPageLib thepage, BzObject ReportRS, int currentrecid)
		{
			string content;
			string linkurl;
			string link;
			string celllink = null;
			int columncount = 0;

			if (m_ListSetting != null)
			{
				columncount = m_ListSetting.Count;
				if (columncount > 0 && m_ListSetting.m_ShowHeader)
				{
					for (var i = 0; i < m_ListSetting.Count; i++)
					{
						var st = m_ListSetting[i];
						// Columns with option bit 1 are hidden, both in the header and in the
						// rows. m_Align 2 means center and 1 means right.
						if (st.IsOptionOn(1ul))
							continue;
						if (st.m_Align == 2)
						{
							BuildListTH(st.m_Title, (int)st.m_Width, celllink, "center");
						}
						else
							if (st.m_Align == 1)
							{
								BuildListTH(st.m_Title, (int)st.m_Width, celllink, "right");
							}
							else
							{
								BuildListTH(st.m_Title, (int)st.m_Width, celllink);
							}
					}
				}
				if (columncount == 0)
				{
					columncount = ReportRS.FieldCount();
				}
			}
			else
			{
				// Without AddColumn, field 0 is not shown: with 4 fields, the columns read fields
				// 1 to 3 through QueryStringValue(i + 1).
				columncount = ReportRS.FieldCount() - 1;
			}

			m_LineCount = 0;
			while (!ReportRS.EOF)
			{
				if (currentrecid == ReportRS.RecordID)
				{
					NewLine(true, null, null);
				}
				else
				{
					NewLine();
				}
				m_ColumnIdex = 0;
				for (var i = 0; i < columncount; i++)
				{
					celllink = null;
					if (m_ListSetting != null)
					{
						var st = m_ListSetting[i];
						if (st.IsOptionOn(1ul))
						{
							if (st.m_Setting != null && st.m_Setting.IsOptionOn(1ul))
								m_ColumnIdex++;
							continue;
						}
						if (st.m_Setting != null && st.m_Setting.m_LinkURL != null)
						{
							var tr = ActiveUserList.m_Application.m_ReportTypeList[st.m_Setting.m_Table];
							// link from col
							link = ReportRS.ValueString(tr.m_ItemID + "_" + tr.m_PrimaryKey);
							if (link.Length > 0)
							{
								celllink = st.m_Setting.m_LinkURL + link;
							}
						}
						content = ReportRS.ValueString(st.m_Expression);

						if (st.m_Align == 2)
						{
							BuildListTD(content, celllink, "center");
						}
						else
							if (st.m_Align == 1)
							{
								BuildListTD(content, celllink, "right");
							}
							else
							{
								BuildListTD(content, celllink);
							}
					}
					else
					{
						if (m_DefaultLink != null)
						{
							if (i == 0)
							{
								linkurl = m_DefaultLink;
								// Only the first column links, with {RECORDID} replaced by the
								// record ID. For example, "edit.aspx?id={RECORDID}" for record 42
								// gives "edit.aspx?id=42".
								celllink = linkurl.Replace("{RECORDID}", ReportRS.RecordID.ToString());
							}
							else
								celllink = null;
						}
						content = ReportRS.QueryStringValue(i + 1);
						BuildListTD(content, celllink);

					}
				}
				ReportRS.MoveNext();
			}
		}
	}
}
