/*
 * Builds the HTML fragments for a page's form fields, plus helpers for formatting IDs and text,
 * looking up modules and handling the login shortcuts. Each field method reads the current value
 * through ValueString, ValueFloat, ValueDateTime or ItemString. It returns an editable input when
 * IsEditMode is true and plain padded text otherwise. Field names carry prefixes such as _1, _3,
 * _5 or _9 that become part of the posted name. Many read-mode methods also emit a hidden input
 * unless IsViewOnlyMode holds, so the value still posts back. Several edit-mode methods set the
 * shared m_bCalendarScript flag to true. UserLoginVerify picks a verifier by application name, and
 * the two shown here may write a login cookie and redirect before returning true.
 */
using System;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.ComponentModel;

using System.Data.SqlClient;
using System.Security.Cryptography;

namespace MelraBex
{
	public partial class WebPageLib : System.Web.UI.Page
	{
		/// <summary>
		/// Shows a text and posts its numeric key. In styleless edit mode it emits a readonly
		/// visible box named _9 plus InputName holding SelectedText, and a hidden _1 plus InputName
		/// holding SelectedValue, so the text and the key post back together. The non-styleless
		/// edit branch emits only the visible _9 box and no key.
		/// </summary>
		public string SelectableTextField(string SourceName, string InputName, int SelectedValue, string SelectedText, int txtlen, string refname)
		{
			if (m_Styleless)
			{
				if (IsEditMode())
				{
					StringBuilder sb = new StringBuilder();
					// The class is "input" followed by txtlen*10. Slot 3 adds " readonly" to the
					// class when InputReadOnly is set; for example, txtlen 20 gives
					// class='input200 readonly'. The readonly attribute itself is always present,
					// so this box can only be filled by the select panel.
					sb.AppendFormat("<input type='text' class='input{0}{3}' id='_9{1}' name='_9{1}' value='{2}' readonly>&nbsp;"
						, txtlen*10, InputName, SelectedText, (InputReadOnly)?" readonly":"");
					// The editor icon that opens AjaxContent.AjaxOpenSelectPanel for SourceName
					// and refname is left out when the field is read-only, so the user has no way
					// to change the value.
					if (!InputReadOnly)
					{
						sb.AppendFormat("<a href='javascript:;' onclick=\"{0}\"><img border=0 src='{1}/A/img/Editor.jpg'></a>&nbsp;"
							, AjaxContent.AjaxOpenSelectPanel(SourceName, InputName, refname)
							, HomeURL);
					}
					sb.Append("<input type='hidden' name='_1");sb.Append(InputName);
					sb.Append("' id='_1");sb.Append(InputName);
					sb.Append("' value=\"");sb.Append(SelectedValue);sb.Append("\">");
					return sb.ToString();
				}
				else
					return SelectedText;
			}
			
			if (IsEditMode())
			{
				// Sets the shared flag even though this branch emits no calendar link.
				m_bCalendarScript = true;
				StringBuilder sb = new StringBuilder("&nbsp;<input type='text' size='");
				sb.Append(txtlen.ToString());
				sb.Append("' name='_9");sb.Append(InputName);
				sb.Append("' value=\""); sb.Append(SelectedText);
				sb.Append("\">&nbsp;");
				return sb.ToString();
			}
			else
				return "&nbsp;"+SelectedText+"&nbsp;";
		}
	
	
		public string YearMonthField(string name, int txtlen)
	{
		string dateval = ValueString(name);
		// A stored value that already contains 年 is shown as it is. Any other value is read again
		// as a DateTime and rebuilt as year年month月, with no zero padding, so month seven shows as
		// 7月.
		if (dateval.IndexOf("年")<0)
		{
			DateTime c = ValueDateTime(name);
			
			// Years below 1900 count as no value and display as an empty string.
			if (c.Year < 1900)
				dateval = "";
			else
				dateval = c.Year.ToString()+"年"+c.Month.ToString()+"月";
		}

		if (IsEditMode())
		{
			m_bCalendarScript = true;
			StringBuilder sb = new StringBuilder("&nbsp;<input type='text' size='");
			sb.Append(txtlen.ToString());
			sb.Append("' id='");sb.Append(name);
			sb.Append("' name='");sb.Append(name);
			sb.Append("' value='");sb.Append(dateval);
			sb.Append("' readonly>&nbsp;");
			
			// The calendar icon is added only when UsingNewVersion is set. Without it the readonly
			// box cannot be edited on the page.
			if (UsingNewVersion)
			{
				sb.Append("<a href='javascript:;' onclick='OpenYearCalendar(forms[0]."+name+");'>");
				sb.Append("<img border=0 src='images/Calendar.jpg'>");
				sb.Append("</a>&nbsp;");
			}
			return sb.ToString();
		}
		else
			return "&nbsp;"+dateval+"&nbsp;";
	}
	
		/// <summary>
		/// Renders a readonly text box named name holding the display text and a hidden box named
		/// _9 + name + _9ID holding the record id. For example, name "Dept" gives a hidden field
		/// "_9Dept_9ID". The delete link clears both boxes, and the open link passes both to
		/// OpenLookupDialogEx so the dialog can fill them.
		/// </summary>
		public string OpenModuleLookupDialog(string name, string itemdatatext, int itemdataid, int txtlen, string Lookupname, int w, int h)
		{
			if (IsEditMode())
			{
				m_bCalendarScript = true;
				StringBuilder sb = new StringBuilder("&nbsp;<input type='text' size='");
				sb.Append(txtlen.ToString());
				sb.Append("' id='");sb.Append(name);
				sb.Append("' name='");sb.Append(name);
				sb.Append("' value=\"");
				sb.Append(itemdatatext);
				sb.Append("\" readonly>");
				
				sb.Append("<input type=\"hidden\" name=\"_9");
				sb.Append(name);
				sb.Append("_9ID\" value=\"");
				sb.Append(itemdataid);
				sb.Append("\">");

				sb.Append("\n&nbsp;");
				sb.Append("<a href='javascript:;' onclick='CleanLookupItem(forms[0].");sb.Append(name);sb.Append(");");
				sb.Append("CleanLookupItem(forms[0]._9");sb.Append(name);sb.Append("_9ID);'>");
				sb.Append("<img border=0 src='images/delete.gif'>");
				sb.Append("</a>");

				sb.Append("<a href='javascript:;' onclick='OpenLookupDialogEx(forms[0].");sb.Append(name);sb.Append(", forms[0]._9");sb.Append(name);sb.Append("_9ID,\"");
				// The lookup name is URL-encoded before it goes inside the double-quoted script
				// argument, so its spaces and quotes arrive as URL escapes.
				sb.Append(HttpUtility.UrlEncode(Lookupname)); sb.Append("\",");
				sb.Append(w);sb.Append(", ");sb.Append(h);sb.Append(");'>");
				sb.Append("<img border=0 src='images/openwin.gif'>");
				sb.Append("</a>&nbsp;");

				return sb.ToString();
			}
			else
				return "&nbsp;"+itemdatatext+"&nbsp;";
		}

		/// <summary>
		/// Same layout and hidden _9ID field as OpenModuleLookupDialog, but the open link calls
		/// OpenPopupMenuEx and inserts AjaxUrl exactly as given, without encoding.
		/// </summary>
		public string OpenModulePopupMenu(string name, string itemdatatext, int itemdataid, int txtlen, string AjaxUrl, int w, int h)
		{
			if (IsEditMode())
			{
				m_bCalendarScript = true;
				StringBuilder sb = new StringBuilder("&nbsp;<input type='text' size='");
				sb.Append(txtlen.ToString());
				sb.Append("' id='");sb.Append(name);
				sb.Append("' name='");sb.Append(name);
				sb.Append("' value=\"");
				sb.Append(itemdatatext);
				sb.Append("\" readonly>");
				
				sb.Append("<input type=\"hidden\" name=\"_9");
				sb.Append(name);
				sb.Append("_9ID\" value=\"");
				sb.Append(itemdataid);
				sb.Append("\">");

				sb.Append("\n&nbsp;");
				sb.Append("<a href='javascript:;' onclick='CleanLookupItem(forms[0].");sb.Append(name);sb.Append(");");
				sb.Append("CleanLookupItem(forms[0]._9");sb.Append(name);sb.Append("_9ID);'>");
				sb.Append("<img border=0 src='images/delete.gif'>");
				sb.Append("</a>");

				sb.Append("<a href='javascript:;' onclick='OpenPopupMenuEx(forms[0].");sb.Append(name);sb.Append(", forms[0]._9");sb.Append(name);sb.Append("_9ID,\"");
				sb.Append(AjaxUrl);
				sb.Append("\",");
				sb.Append(w);sb.Append(", ");sb.Append(h);sb.Append(");'>");
				sb.Append("<img border=0 src='images/openwin.gif'>");
				sb.Append("</a>&nbsp;");

				return sb.ToString();
			}
			else
				return "&nbsp;"+itemdatatext+"&nbsp;";
		}


		/// <summary>
		/// A single-field lookup. The value comes from ValueString and there is no hidden id box,
		/// so the delete link clears only the visible text.
		/// </summary>
		public string OpenLookupDialog(string name, int txtlen, string Lookupname, int w, int h)
		{
			string dateval = ValueString(name);

			if (IsEditMode())
			{
				m_bCalendarScript = true;
				StringBuilder sb = new StringBuilder("&nbsp;<input type='text' size='");
				sb.Append(txtlen.ToString());
				sb.Append("' id='");sb.Append(name);sb.Append("' name='");sb.Append(name);sb.Append("' value=\"");
				sb.Append(dateval);sb.Append("\" readonly>");
				
				sb.Append("\n&nbsp;");
				sb.Append("<a href='javascript:;' onclick='CleanLookupItem(forms[0].");sb.Append(name);sb.Append(");");
				sb.Append("'><img border=0 src='images/delete.gif'>");
				sb.Append("</a>");

				sb.Append("<a href='javascript:;' onclick='OpenLookupDialog(forms[0].");sb.Append(name);sb.Append(",\"");
				sb.Append(HttpUtility.UrlEncode( Lookupname)); sb.Append("\",");
				sb.Append(w);sb.Append(", ");sb.Append(h);sb.Append(");'>");
				sb.Append("<img border=0 src='images/openwin.gif'>");
				sb.Append("</a>&nbsp;");

				return sb.ToString();
			}
			else
				return "&nbsp;"+dateval+"&nbsp;";
		}
		
		/// <summary>
		/// A readonly box with only an open link to OpenLookupWindow. It has no delete link, so
		/// once set, the value can only be replaced through the lookup window.
		/// </summary>
		public string TableLookupField(string name, int txtlen, string Lookupname)
		{			
			string dateval = ValueString(name);
			if (IsEditMode())
			{
				m_bCalendarScript = true;
				StringBuilder sb = new StringBuilder("&nbsp;<input type='text' size='");
				sb.Append(txtlen.ToString());
				sb.Append("' id='");sb.Append(name);
				sb.Append("' name='");sb.Append(name);
				sb.Append("' value='");sb.Append(dateval);
				sb.Append("' readonly>&nbsp;");

				sb.Append("<a href='javascript:;' onclick='OpenLookupWindow(forms[0].");sb.Append(name);
				sb.Append(",\"");sb.Append(HttpUtility.UrlEncode(Lookupname)); sb.Append("\");'>");
				sb.Append("<img border=0 src='images/openwin.gif'>");
				sb.Append("</a>&nbsp;");

				return sb.ToString();
			}
			else
				return "&nbsp;"+dateval+"&nbsp;";
		}
		
		public string NumberFormatField(string name, string format, int txtlen, string add)
		{
			// numberval stays empty when format is empty. It also stays empty when reading or
			// formatting the value throws, because the exception is swallowed. For example, 1234.5
			// with format "N2" gives "1,234.50" under a culture that uses a comma as the group
			// separator.
			string numberval = "";
			try
			{
				double doubleVal = ValueFloat(name);
				if (format.Length > 0)
					numberval = doubleVal.ToString(format);
			}
			catch (Exception)
			{}

			if (IsEditMode())
			{
				// add is placed inside the tag as extra attributes, so the caller can pass event
				// handlers or styles. The posted name is _5 plus name.
				return "&nbsp;<input type='text' size='"
				+ txtlen.ToString()
				+ "' maxlength='"
				+ txtlen.ToString()
				+ "' name='_5"
				+ name
				+ "' value='"
				+ numberval
				+ "' "
				+ add
				+ ">&nbsp;";
			}
			else
				return "&nbsp;"+numberval+"&nbsp;";
		}
	
		/// <summary>
		/// Shows ItemString(name) without formatting. In read mode it still posts the value back
		/// through a hidden _5 field unless the page is view-only.
		/// </summary>
		public string NumberField(string name, int txtlen)
		{
			StringBuilder sb = new StringBuilder("&nbsp;");
			if (IsEditMode())
			{
				if (m_Styleless)
				{
					sb.AppendFormat("<input type='text' class='input{0}' id='{1}' name='_5{1}' value='{2}'>"
						, txtlen*10, name, ItemString(name));
				}
				else
				{
					sb.Append("<input type='text' size='");
					sb.Append(txtlen.ToString());
					sb.Append("' maxlength='");
					sb.Append(txtlen.ToString());
					sb.Append("' id='");sb.Append(name);
					sb.Append("' name='_5");sb.Append(name);
					sb.Append("' value=\"");sb.Append(ItemString(name));sb.Append("\">&nbsp;");
				}
			}
			else
			{
				if (!IsViewOnlyMode())
				{
					sb.Append("<input type='hidden' name='_5");sb.Append(name);
					sb.Append("' value=\"");sb.Append(ItemString(name));sb.Append("\">");
				}

				sb.Append(ItemString(name));sb.Append("&nbsp;");
			}
			return sb.ToString();
		}

		public string RangerNumberField(string name, int txtlen, string onchange)
		{
			// The stored value is "low|high". Split never returns an empty array for a non-null
			// string, so an empty value yields one empty element and both boxes render blank. For
			// example, "10|20" fills the boxes with 10 and 20, and "10" leaves the second box
			// empty.
			string[] numberVaList = ValueString(name).Split('|');
			
			StringBuilder sb = new StringBuilder();
			if (IsEditMode())
			{
				sb.Append("&nbsp;<input type='text' size='");
				sb.Append(txtlen.ToString());
				sb.Append("' maxlength='");
				sb.Append(txtlen.ToString());
				sb.Append("' name='_5");sb.Append(name);
				sb.Append("' value='");
				if (numberVaList.Length >0)
					sb.Append(numberVaList[0]);
				sb.Append("' ");
				sb.Append(onchange);
				sb.Append(">");

				sb.Append("-<input type='text' size='");
				sb.Append(txtlen.ToString());
				sb.Append("' maxlength='");
				sb.Append(txtlen.ToString());
				// The upper bound posts under _5$05 + name, so the two bounds of one field arrive
				// under separate keys.
				sb.Append("' name='_5$05");sb.Append(name);
				sb.Append("' value=\"");
				if (numberVaList.Length >1)
					sb.Append(numberVaList[1]);
				sb.Append("\" ");
				sb.Append(onchange);
				sb.Append(">");
			}
			else
			{
				sb.Append("&nbsp;");
				if (numberVaList.Length >0)
					sb.Append(numberVaList[0]);
				// Read mode joins the two bounds with a long dash, so "10|20" shows as 10——20.
				sb.Append("——");
				if (numberVaList.Length >1)
					sb.Append(numberVaList[1]);
				sb.Append("&nbsp;");
			}
			return sb.ToString();
		}
		
		public string RangerDateField(string name, int txtlen)
		{
			// Same "low|high" layout as RangerNumberField, but it uses the _3 prefix. The upper
			// bound posts as _3$03 + name.
			string[] numberVaList = ValueString(name).Split('|');
			StringBuilder sb = new StringBuilder();
			if (IsEditMode())
			{
				sb.Append("&nbsp;<input type='text' size='");
				sb.Append(txtlen.ToString());
				sb.Append("' name='_3");sb.Append(name);
				sb.Append("' value=\"");
				if (numberVaList.Length >0)
					sb.Append(numberVaList[0]);
				sb.Append("\">&nbsp;");

                // Each bound gets its own calendar link, aimed at its own input, when
                // UsingNewVersion is set.
                if (UsingNewVersion)
                {
                    sb.Append("<a href='javascript:;' onclick='OpenCalendar(forms[0]._3" + name + ");'>");
                    sb.Append("<img border=0 src='images/Calendar.jpg'>");
                    sb.Append("</a>&nbsp;");
                }

				sb.Append("-&nbsp;<input type='text' size='");
				sb.Append(txtlen.ToString());
				sb.Append("' name='_3$03");sb.Append(name);
				sb.Append("' value=\"");
				if (numberVaList.Length >1)
					sb.Append(numberVaList[1]);
				sb.Append("\">&nbsp;");

                if (UsingNewVersion)
                {
                    sb.Append("<a href='javascript:;' onclick='OpenCalendar(forms[0]._3$03" + name + ");'>");
                    sb.Append("<img border=0 src='images/Calendar.jpg'>");
                    sb.Append("</a>&nbsp;");
                }
			}
			else
			{
				sb.Append("&nbsp;");
				if (numberVaList.Length >0)
					sb.Append(numberVaList[0]);
				sb.Append("——");
				if (numberVaList.Length >1)
					sb.Append(numberVaList[1]);
				sb.Append("&nbsp;");
			}
			return sb.ToString();
		}

		/// <summary>
		/// The onchange string is inserted into the tag as raw attributes.
		/// </summary>
		public string IntField(string name, int txtlen, string onchange)
		{
			StringBuilder sb = new StringBuilder("&nbsp;");
			if (IsEditMode())
			{
				if (m_Styleless)
				{
					// Slot 4 is used twice. When InputReadOnly is set it adds " readonly" both to
					// the class name and as an attribute.
					sb.AppendFormat("<input type='text' class='input{0}{4}' id='{1}' name='_1{1}' value='{2}' {3}{4}>"
						, txtlen*10, name, ItemString(name), onchange, (InputReadOnly)?" readonly":"");
				}
				else
				{
					sb.Append("<input type='text' size='");
					sb.Append(txtlen.ToString());
					sb.Append("' maxlength='");
					sb.Append(txtlen.ToString());
					sb.Append("' id='");
					sb.Append(name);
					sb.Append("' name='_1");
					sb.Append(name);
					sb.Append("' value=\"");
					sb.Append(ItemString(name));
					sb.Append("\" ");
					sb.Append(onchange);
					sb.Append(">&nbsp;");
				}
			}
			else
			{
				if (!IsViewOnlyMode())
				{
					sb.Append("<input type='hidden' name='_1");sb.Append(name);
					sb.Append("' value=\"");sb.Append(ItemString(name));sb.Append("\">");
				}
				sb.Append(ItemString(name));
				sb.Append("&nbsp;");
			}
			return sb.ToString();
		}

		public string IntField(string name, int txtlen)
		{
			// Plain integer field with no postback.
			return IntField(name, txtlen, false);
		}
		public string IntField(string name, int txtlen, bool AutoPostBack)
		{
			StringBuilder sb = new StringBuilder("&nbsp;");
			if (IsEditMode())
			{
				if (m_Styleless)
				{
					// AutoPostBack only matters in styleless mode. It adds an onChange call to
					// PostBack and does not apply InputReadOnly. The non-styleless branch below
					// ignores it.
					if (AutoPostBack)
					{
						sb.AppendFormat("<input type='text' class='input{0}' id='{1}' name='_1{1}' value='{2}' onChange ='javascript:PostBack(event, 481);'>"
							, txtlen*10, name, ItemString(name));
					}
					else
					{
						sb.AppendFormat("<input type='text' class='input{0}{3}' id='{1}' name='_1{1}' value='{2}'{3}>"
							, txtlen*10, name, ItemString(name), (InputReadOnly)?" readonly":"");
					}
				}
				else
				{
					sb.Append("<input type='text' size='");
					sb.Append(txtlen.ToString());
					sb.Append("' maxlength='");
					sb.Append(txtlen.ToString());
					sb.Append("' id='");
					sb.Append(name);
					sb.Append("' name='_1");
					sb.Append(name);
					sb.Append("' value=\"");
					sb.Append(ItemString(name));
					sb.Append("\">&nbsp;");
				}
			}
			else
			{
				if (!IsViewOnlyMode())
				{
					sb.Append("<input type='hidden' name='_1");sb.Append(name);
					sb.Append("' value=\"");sb.Append(ItemString(name));sb.Append("\">");
				}
				sb.Append(ItemString(name));
				sb.Append("&nbsp;");
			}
			return sb.ToString();
		}
		
		/// <summary>
		/// The value comes from the val argument, not from the page data, and the styleless flag is
		/// not consulted.
		/// </summary>
		public string IntField(string name, int val, int txtlen)
		{
			StringBuilder sb = new StringBuilder("&nbsp;");
			if (IsEditMode())
			{
				sb.Append("<input type='text' size='");
				sb.Append(txtlen.ToString());
				sb.Append("' maxlength='");
				sb.Append(txtlen.ToString());
				sb.Append("' id='");
				sb.Append(name);
				sb.Append("' name='_1");
				sb.Append(name);
				sb.Append("' value=\"");
				sb.Append(val.ToString());
				sb.Append("\">&nbsp;");
			}
			else
			{
				if (!IsViewOnlyMode())
				{
					sb.Append("<input type='hidden' name='_1");sb.Append(name);
					sb.Append("' value=\"");sb.Append(val.ToString());sb.Append("\">");
				}
				sb.Append(val);
				sb.Append("&nbsp;");
			}
			return sb.ToString();
		}

		public string PasswordField(string name, int txtlen)
		{
			// Only this field passes its value through HtmlEncode. The input name has no prefix,
			// and read mode shows a fixed mask whatever the stored length.
			if (IsEditMode())
				return "&nbsp;<input type='password' size='"
				+ txtlen.ToString() + "' maxlength='"
				+ txtlen.ToString()
				+ "' name='"
				+ name + "' value=\"" + HttpUtility.HtmlEncode(ItemString(name)) +"\">&nbsp;";
			else
				return "&nbsp;*****&nbsp;";
		}

		public string RecordIDField(string LinkStr, int id)
		{
			// An empty link falls back to the unlinked form, so an id of 0 shows the mask there. A
			// non-empty link shows FormatID(0) digits instead.
			if (LinkStr.Length == 0)
				return RecordIDField(id);

			return "&nbsp;<a href=\""
				+ LinkStr +"\">"+FormatID(id) + "</a>&nbsp;";
		}
		
		public string RecordIDField(int id)
		{
			// Id 0 stands for a record not yet saved and shows the fixed mask.
			if (id == 0)
				return "&nbsp;*****&nbsp;";
			return "&nbsp;"+FormatID(id) + "&nbsp;";
		}

		public string RecordIDField()
		{
			// Uses the page's current RecordID.
			return RecordIDField(RecordID);
		}

		public string TextSelectionField(string name, int txtlen, string url, int w, int h)
		{
			StringBuilder result = new StringBuilder();
			result.Append(TextField(name, txtlen));

			// The last script argument is ScreenName.name written unquoted. The script receives it
			// as an element reference, which the dialog can write back into.
			result.Append("<a href=\"javascript:;\" onclick=\"OpenSelectionpDialog('");
			result.Append(url);
			result.Append("',");
			result.Append(w);result.Append(",");
			result.Append(h);result.Append(",");
			result.Append(ScreenName);result.Append(".");
			result.Append(name);
			result.Append(");\"><img border=\"0\" src='images/openwin.gif'></a>");
			return result.ToString();
		}
		
		public string ColorSelectionField(string name)
		{
			StringBuilder result = new StringBuilder();
			result.Append(TextField(name, 6));

			// Unlike TextSelectionField, the target ScreenName.name is passed inside quotes, so
			// the script receives it as a string rather than as an element.
			result.Append("<a href=\"javascript:OpenColorSelection('");
			result.Append(ScreenName);result.Append(".");
			result.Append(name);
			result.Append("')\"><img border=\"0\" src='images/color.gif'></a>");
			return result.ToString();
		}

		public string FormatText(string theString, int txtlen)
		{
			// Right-pads with spaces to txtlen characters. Longer strings are returned unchanged
			// rather than cut. For example, "ab" with txtlen 5 gives "ab" followed by three
			// spaces.
			int len = txtlen - theString.Length;

			if (len <= 0)
				return theString;
			
			string fill = "";
			for (; len > 0; len -- )
			{
				fill += " ";
			}
			return theString + fill;

		}

		public string FormatID(int theValue)
		{
			// Pads with zeros to IDLength digits, and shows a negative id as its absolute value in
			// parentheses. With IDLength 6, 42 gives 000042 and -42 gives (000042).
			if (theValue < 0)
				return "("+Math.Abs(theValue).ToString("D"+IDLength.ToString())+")";
			return theValue.ToString("D"+IDLength.ToString());
		}

		public string DisplayText(string name, string name1, int txtlen)
		{
			// Edit mode posts name1's value back unchanged in a hidden _3 field beside the
			// editable _9 text. Read mode shows only name.
			if (IsEditMode())
				return "<input type='hidden' name='_3" + name1
					+ "' value=\"" + ItemString(name1)
					+"\">"
					+ "&nbsp;<input type='text' size='"
				+ txtlen.ToString()
				+ "' name='_9"
				+ name + "' value=\"" + ItemString(name) +"\">&nbsp;";
			else
				return "&nbsp;"+ItemString(name)+"&nbsp;";
		}

		public string FormatLookup(string comm, string text)
		{
			// The text becomes a link to comm only while editing.
			if (IsEditMode())
				return "<a HREF='"+comm+"'>"+text+"</a>";
			else
				return text;
		}
		
		/// <summary>
		/// The value is shown but never editable. A hidden _9 field keeps it in the post in edit
		/// mode, and in read mode unless the page is view-only.
		/// </summary>
		public string NonEditText(string name)
		{
			StringBuilder sb = new StringBuilder();
			if (IsEditMode())
			{
				sb.Append("<input type='hidden' name='_9");sb.Append(name);sb.Append("' value=\"");
				sb.Append(ItemString(name));
				sb.Append("\">");
				sb.Append("&nbsp;");
				sb.Append(ItemString(name));
				sb.Append("&nbsp;");
			}
			else
			{
				if (!IsViewOnlyMode())
				{
					sb.Append("<input type='hidden' name='_9");sb.Append(name);sb.Append("' value=\"");
					sb.Append(ItemString(name));
					sb.Append("\">");
				}
				sb.Append("&nbsp;");
				sb.Append(ItemString(name));
				sb.Append("&nbsp;");
			}
			return sb.ToString();
		}

		//当一条新的记录时，该值允许输入，保存，修改后就无法再修改了。
		public string NonModifyText(string name, int txtlen)
		{

			// RecordID 0 marks a new record. Any saved record falls through to plain text even in
			// edit mode. Input names here carry no prefix.
			if (IsEditMode() && RecordID == 0)
			{
				if (m_Styleless)
				{
					return String.Format("<input type='text' class='input{0}' id='{1}' name='{1}' value='{2}'>"
						, txtlen*10, name, ItemString(name));
				}
				else
				{
					return "&nbsp;<input type='text' size='"
					+ txtlen.ToString() + "' maxlength='"
					+ txtlen.ToString()
					+ "' name='"
					+ name + "' value=\"" + ItemString(name) +"\">&nbsp;";
				}
			}
			else
				return "&nbsp;"+ItemString(name)+"&nbsp;";
		}
		
		/// <summary>
		/// Same behaviour as NonEditText, but the hidden field uses the bare name with no _9
		/// prefix.
		/// </summary>
		public string ReadOnlyText(string name)
		{
			StringBuilder sb = new StringBuilder();
			if (IsEditMode())
			{
				sb.Append("<input type='hidden' name='");sb.Append(name);sb.Append("' value=\"");
				sb.Append(ItemString(name));
				sb.Append("\">");
				sb.Append("&nbsp;");
				sb.Append(ItemString(name));
				sb.Append("&nbsp;");
			}
			else
			{
				if (!IsViewOnlyMode())
				{
					sb.Append("<input type='hidden' name='");sb.Append(name);sb.Append("' value=\"");
					sb.Append(ItemString(name));
					sb.Append("\">");
				}
				sb.Append("&nbsp;");
				sb.Append(ItemString(name));
				sb.Append("&nbsp;");
			}
			return sb.ToString();
		}
		
		/// <summary>
		/// Displays name but posts two hidden values: name under _9 and name1 under its bare name.
		/// </summary>
		public string ReadOnlyTextEx(string name, string name1)
		{
			StringBuilder sb = new StringBuilder();
			if (IsEditMode())
			{
				sb.Append("<input type='hidden' name='_9");sb.Append(name);sb.Append("' value=\"");
				sb.Append(ItemString(name));
				sb.Append("\">");
				sb.Append("<input type='hidden' name='");sb.Append(name1);sb.Append("' value=\"");
				sb.Append(ItemString(name1));
				sb.Append("\">");
				sb.Append("&nbsp;");
				sb.Append(ItemString(name));
				sb.Append("&nbsp;");
			}
			else
			{
				if (!IsViewOnlyMode())
				{
					sb.Append("<input type='hidden' name='_9");sb.Append(name);sb.Append("' value=\"");
					sb.Append(ItemString(name));
					sb.Append("\">");
					sb.Append("<input type='hidden' name='");sb.Append(name1);sb.Append("' value=\"");
					sb.Append(ItemString(name1));
					sb.Append("\">");
				}
				sb.Append("&nbsp;");
				sb.Append(ItemString(name));
				sb.Append("&nbsp;");
			}
			return sb.ToString();
		}

		public string ReadOnlyTextLink(string name, string name1, string linkstr)
		{
			if (IsEditMode())
			{
				// When both names are equal, only one hidden input is written, so the same field
				// is not posted twice.
				if (name == name1)
					return "<input type='hidden' name='" + name
						+ "' value=\"" + ItemString(name) +"\">"
						+ "&nbsp;"+ItemString(name)+"&nbsp;";
				else
					return "<input type='hidden' name='" + name
						+ "' value=\"" + ItemString(name) +"\">"
						+ "<input type='hidden' name='" + name1
						+ "' value=\"" + ItemString(name1) +"\">"
						+ "&nbsp;"+ItemString(name)+"&nbsp;";
			}
			else
			{
				// Unsaved records have no page to return to, so the text is not linked.
				if (RecordID == 0)
					return "&nbsp;"+ItemString(name)+"&nbsp;";

				// Adds the return page and id so the target can link back. For example, linkstr
				// "Item.aspx", ScriptName "List.aspx", RecordID 7 and a name1 value of 12 give
				// Item.aspx?back=List.aspx&backid=7&RecordID=12.
				linkstr = linkstr + "?back=" + ScriptName + "&backid=" + RecordID.ToString() + "&";

				return "&nbsp;<a href='" + linkstr + "RecordID=" + ItemString(name1) + "'>" + ItemString(name) + "</a>&nbsp;";
			}
		}

		public virtual string GetLookupValueSet(string lookupmethod)
		{
			// The default has no lookup values. Derived pages return their own set.
			return "";
		}

		public virtual void VerifyCustomInput(PageDataSet theDataIemlist)
		{
			// The default check only evaluates expression items in the data set.
			theDataIemlist.ScanExpressionItem();
		}

		public virtual void DataSaveValidation(PageDataSet theDataIemlist)
		{
			// The default hands the save checks to the data set itself.
			theDataIemlist.DataSaveValidation();
		}

		/// <summary>
		/// Chooses a conversion by m_DataType. Codes 19, 20 and 21 go through DateTime, code 1
		/// through Int32, and 6 and every other code through Double. Each result is then formatted
		/// with m_Format.
		/// </summary>
		public static string GetItemDisplayFormatText(InputControl theCtrlItem, object data)
		{
			try
			{
				if (theCtrlItem.m_DataType == 21 || theCtrlItem.m_DataType == 19 || theCtrlItem.m_DataType == 20)
				{
					DateTime DT;
					DT = Convert.ToDateTime(data);
					// A value equal to FormDataList.INVALIDDATETIME is not formatted and falls
					// through to the empty result.
					if (DT != FormDataList.INVALIDDATETIME)
						return DT.ToString(theCtrlItem.m_Format);
				}
				else if (theCtrlItem.m_DataType == 1)
				{
					return Convert.ToInt32(data).ToString(theCtrlItem.m_Format);
				}
				else if (theCtrlItem.m_DataType == 6)
				{
					Double val = System.Convert.ToDouble(data);
					return val.ToString(theCtrlItem.m_Format);
				}
				else
					return Convert.ToDouble(data).ToString(theCtrlItem.m_Format);
			}
			catch (Exception)
			{
			}
			// Reached for the invalid date and for any conversion or format exception.
			return "";
		}

		public GMSModuleCollection CurrentCtrlList
		{
			// Goes through the virtual GetCurrentCtrlList, so an override changes what
			// GetPageModuleInfo(string) searches.
			get{return GetCurrentCtrlList();}
		}

		public virtual GMSModuleCollection GetCurrentCtrlList()
		{
			return ActiveUserList.m_Application.m_GlobalModuleList;
		}

		public virtual GMSModule GetPageModuleInfo(int moduleid)
		{
			// Lookup by id always uses the static collection lookup, whatever CurrentCtrlList
			// returns.
			return GMSModuleCollection.GetModuleInfoByModuleID(moduleid);
		}
		public virtual GMSModule GetPageModuleInfo(string modulename)
		{
			return CurrentCtrlList[modulename];
		}
		public GMSModule GetGlobalPageModuleInfo(int moduleid)
		{
			return GMSModuleCollection.GetModuleInfoByModuleID(moduleid);
		}

		public static GMSModule GetGlobalPageModuleInfo(string modulename)
		{
			// Static, so it always uses the application's global module list and no page override
			// applies.
			return ActiveUserList.m_Application.m_GlobalModuleList[modulename];
		}

		/// <summary>
		/// Trims leading and trailing characters at or below a space, and non-breaking spaces
		/// (160). Inside the text it replaces characters below tab with a space and keeps tabs and
		/// line breaks. For example, a non-breaking space, a space, then "a", char 1, "b", space,
		/// tab gives "a b". Null or empty input is returned as it is.
		/// </summary>
		public string RemoveNonExpressionChar(string orgtxt)
		{
			if (orgtxt == null || orgtxt.Length == 0)
				return orgtxt;

			StringBuilder result = new StringBuilder();
			// Remove trim string
			int count = orgtxt.Length;
			int i = 0;

			// remove spaces
			for (; count > 0; count --)
			{
				// The empty body means "keep trimming". The loop stops at the first visible
				// character from the end, leaving count as the length to keep.
				if (orgtxt[count-1] <= ' ' || orgtxt[count-1] == 160)
				{}
				else break;
			}
			while(i < count)
			{
				// remove spaces
				if (orgtxt[i] <= ' ' || orgtxt[i] == 160)
				{
					++i;
					continue;
				}
				else break;
			}

			while(i < count)
			{
				char ch = orgtxt[i++];
				if (ch < 9)
					result.Append(' ');
				else
					result.Append(ch);
			}
			return result.ToString();
		}

		public virtual string GetSubModuleContents(DataContainer subModule)
		{
			return "";
		}

		public bool CanAutoLogin()
		{
			// A development site allows auto login with no further checks.
			if (Utils.IsDevelopmentSite)
				return true;

			bool AutoLoginFlag = false;
			try
			{
				// Otherwise the current user's IP must equal ActiveUserList.DEVELOPERIPADDRESS2.
				// Failing that, the referer must contain the fixed portal host text at a position
				// after the start, and the previous session login id for this application must be
				// 1022.
				if (m_CurrentUser.m_IPAddress == ActiveUserList.DEVELOPERIPADDRESS2)
				{
					AutoLoginFlag = true;
				}
				else
				{
					string port = Request.ServerVariables["HTTP_REFERER"];
					if (port != null && port.IndexOf("login-portal.example") > 0)
					{
						if (GetPreviouSsessionLoginID(ActiveUserList.m_Application.m_AppName) == 1022)
							AutoLoginFlag = true;
					}
				}
			}
			catch (Exception e3)
			{
				// Any exception is logged through DumpError and leaves the result false.
				DumpError(e3);
			}
			return AutoLoginFlag;
			
		}

		public virtual void GetModuleAllRecordsItemData(ModuleDataItemList DataList, string ItemName1, string ItemName2, string formatstr)
		{}
		/// <summary>
		/// These default hooks refuse every account entry until a derived page overrides them.
		/// </summary>
		public virtual bool EnterAdminAccount(int groupid){return false;}
		public virtual bool EnterUserAccount(string username){return false;}
		public virtual string EnterSystemAdminAccount(){return null;}
		public bool UserLoginVerify(int LibrarySubFolderID)
		{
			// Chooses a verifier by the application's internal name. "CEMR" and "GMS" have their
			// own methods, and any other name goes to CSLNUserLoginVerify.
			if (ActiveUserList.AppIntenalName == "CEMR")
				return CEMRUserLoginVerify(LibrarySubFolderID);
			
			if (ActiveUserList.AppIntenalName == "GMS")
				return GMSUserLoginVerify(LibrarySubFolderID);
			
			return CSLNUserLoginVerify(LibrarySubFolderID);
		}
		
		public virtual void SaveUserLoginSessionData()
		{
			// The cookie is named after the application and holds GetLoginInfo().
			Response.Cookies.Add(new HttpCookie(ActiveUserList.m_Application.m_AppName, GetLoginInfo()));
		}
		
		public bool CEMRUserLoginVerify(int HospitalSubFolderID)
		{
			// Both paths below also need the debug job or a development site. This first path
			// enters the system admin account for folder 1002, saves the cookie and redirects to
			// the management page.
			if (CanAutoLogin() && HospitalSubFolderID == 1002)
			{
				if (IsJob("debug") || Utils.IsDevelopmentSite)
				{
					m_CurrentUser.m_RedirectPage = EnterSystemAdminAccount();
					SaveUserLoginSessionData();
					PageRedirect("Management.aspx?_9code=002000");
					return true;
				}
			}
			// A console user with a positive folder id enters that folder's admin account. On
			// success it saves the cookie and redirects to the organization page for 1002, or to
			// the user's start page otherwise.
			if ( IsConsoler() && HospitalSubFolderID > 0)
			{
				if (IsJob("debug") || Utils.IsDevelopmentSite)
				{
					if (EnterAdminAccount(HospitalSubFolderID))
					{
						SaveUserLoginSessionData();
						if (HospitalSubFolderID == 1002)
							PageRedirect(CurrentPath() + "Organization.aspx?_9code=002100");
						else
							PageRedirect(m_CurrentUser.GetStartPage(false));

						return true;
					}
					else
						JobName="";
				}
			}
			return false;
		}
		/// <summary>
		/// Follows the same steps and values as CEMRUserLoginVerify, so a change to one is not
		/// picked up by the other.
		/// </summary>
		public bool GMSUserLoginVerify(int HospitalSubFolderID)
		{
			if (CanAutoLogin() && HospitalSubFolderID == 1002)
			{
				if (IsJob("debug") || Utils.IsDevelopmentSite)
				{
					m_CurrentUser.m_RedirectPage = EnterSystemAdminAccount();
					SaveUserLoginSessionData();
					PageRedirect("Management.aspx?_9code=002000");
					return true;
				}
			}
			if ( IsConsoler() && HospitalSubFolderID > 0)
			{
				if (IsJob("debug") || Utils.IsDevelopmentSite)
				{
					if (EnterAdminAccount(HospitalSubFolderID))
					{
						SaveUserLoginSessionData();
						if (HospitalSubFolderID == 1002)
							PageRedirect(CurrentPath() + "Organization.aspx?_9code=002100");
						else
							PageRedirect(m_CurrentUser.GetStartPage(false));

						return true;
					}
					else
						JobName="";
				}
			}
			return false;
		}
	}
}
