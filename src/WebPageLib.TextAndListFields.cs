/*
 * Builds HTML strings for the fields of a data-bound page, one method per kind of control: text
 * boxes, text areas, read-only fields, links, check images, drop-down lists, and check and radio
 * groups. Each method asks IsEditMode first: in edit mode it emits an editable control, and
 * otherwise it emits the value as text. Outside view-only mode that text also comes with a hidden
 * input of the same name, so the value still posts with the form. Values come from the current
 * record through ItemString, ValueInt, ValueString and m_QueryRS. m_Styleless switches between CSS
 * classes sized as input{txtlen*10} and plain size/maxlength attributes. Most overloads only pick
 * a value source and pass it to a fuller overload.
 */
using System;
using System.Collections.Specialized;
using System.Drawing.Imaging;
using System.Net.Mail;
using System.Security.Cryptography.X509Certificates;
using System.Web;
using System.Web.Configuration;
using System.Text;
using System.Net.Security;
using System.Security.Cryptography;
namespace MelraBex
{
	public partial class WebPageLib : System.Web.UI.Page
	{
		/// <summary>
		/// Picks the checked or unchecked image from the bit value stored under name in m_QueryRS,
		/// so a false bit still shows an unchecked image.
		/// </summary>
		public string BitCheckOrUncheck(string name)
		{
			if (this.m_QueryRS.BitValue(name))
			{
				return this.DispalyCheckOrUncheck(true);
			}
			return this.DispalyCheckOrUncheck(false);
		}
		/// <summary>
		/// Unlike DispalyCheckOrUncheck, the image path here is relative and not prefixed with
		/// HomeURL, and false gives a non-breaking space instead of an unchecked image.
		/// </summary>
		public string ShowItemCheck(bool val)
		{
			if (val)
			{
				return "<img border='0' src='images/Check_s.gif'>";
			}
			return "&nbsp;";
		}
		/// <summary>
		/// Same bit test as BitCheckOrUncheck, but a false bit renders as blank space, so only set
		/// items stand out in a list.
		/// </summary>
		public string ShowItemCheck(string name)
		{
			if (this.m_QueryRS.BitValue(name))
			{
				return this.DispalyCheckOrUncheck(true);
			}
			return "&nbsp;";
		}
		/// <summary>
		/// Uses IsItemChecked rather than the raw bit, so whatever rule that method applies decides
		/// the image.
		/// </summary>
		public string CheckOrUncheck(string name)
		{
			if (this.IsItemChecked(name))
			{
				return this.DispalyCheckOrUncheck(true);
			}
			return this.DispalyCheckOrUncheck(false);
		}
		/// <summary>
		/// Same as the single-argument form, but the test runs against the given FormDataList
		/// instead of the page's own record.
		/// </summary>
		public string CheckOrUncheck(FormDataList dbObj, string name)
		{
			if (this.IsItemChecked(dbObj, name))
			{
				return this.DispalyCheckOrUncheck(true);
			}
			return this.DispalyCheckOrUncheck(false);
		}
		/// <summary>
		/// Both images are rooted at HomeURL, so the output works from pages in any folder under
		/// the site.
		/// </summary>
		public string DispalyCheckOrUncheck(bool val)
		{
			if (val)
			{
				return string.Format("<img border='0' src='{0}images/Check_s.gif'>", this.HomeURL);
			}
			return string.Format("<img border='0' src='{0}images/uncheck_s.gif'>", this.HomeURL);
		}
		/// <summary>
		/// Compares lower-cased text, so "TRUE", "Y" and "Yes" all count. Any other value,
		/// including an empty one, gives "No".
		/// </summary>
		public string YesOrNo(string name)
		{
			string text = this.ItemString(name).ToLower();
			if (text == "true" || text == "1" || text == "y" || text == "yes")
			{
				return "Yes";
			}
			return "No";
		}
		/// <summary>
		/// Adds the separator for the next query parameter: "page.aspx" becomes "page.aspx?" and
		/// "page.aspx?id=3" becomes "page.aspx?id=3&amp;". The test is &gt; 0, so a '?' at index 0
		/// is not counted and "?a=1" becomes "?a=1?".
		/// </summary>
		public static string GetScript(string sScript)
		{
			if (sScript.IndexOf("?") > 0)
			{
				return sScript + "&";
			}
			return sScript + "?";
		}
		/// <summary>
		/// Only null and "" become "0". Any other string, numeric or not, is returned unchanged.
		/// </summary>
		public static string CheckNumerical(string Item)
		{
			if (Item == null || Item == "")
			{
				return "0";
			}
			return Item.ToString();
		}
		/// <summary>
		/// The control passed in is not looked at here. Items can be changed only while
		/// HasRecorcdOpen is false, and derived pages can override this per control.
		/// </summary>
		public virtual bool CanItemModify(InputControl theCtrlItem)
		{
			return !this.HasRecorcdOpen();
		}
		/// <summary>
		/// Adds a false value only when the item is missing, so an existing value, checked or not,
		/// is left as it is. This gives unchecked boxes, which post nothing, an entry in the
		/// record.
		/// </summary>
		public void UnCheck(string name)
		{
			if (this.m_QueryRS[name] == null)
			{
				this.m_QueryRS.AddItem(name, false);
			}
		}
		/// <summary>
		/// In edit mode, emits a read-only textarea with linex rows and txtlen columns. Otherwise,
		/// emits the encoded text, plus a hidden copy unless in view-only mode.
		/// </summary>
		public string DisableTextBox(string name, int txtlen, int linex)
		{
			System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
			if (this.IsEditMode())
			{
				stringBuilder.Append("<textarea readonly rows='");
				stringBuilder.Append(linex.ToString());
				stringBuilder.Append("' cols='");
				stringBuilder.Append(txtlen.ToString());
				stringBuilder.Append("' name='");
				stringBuilder.Append(name);
				stringBuilder.Append("'>");
				// Text inside a textarea is HTML-encoded so that a stored "</textarea>" cannot end
				// the element early.
				stringBuilder.Append(HttpUtility.HtmlEncode(this.ItemString(name)));
				stringBuilder.Append("</textarea>");
			}
			else
			{
				if (!this.IsViewOnlyMode())
				{
					stringBuilder.Append("<input type='hidden' name='");
					stringBuilder.Append(name);
					stringBuilder.Append("' value=\"");
					stringBuilder.Append(HttpUtility.HtmlEncode(this.ItemString(name)));
					stringBuilder.Append("\">");
				}
				stringBuilder.Append(HttpUtility.HtmlEncode(this.ItemString(name)));
				stringBuilder.Append("&nbsp;");
			}
			return stringBuilder.ToString();
		}
		/// <summary>
		/// Same layout as DisableTextBox, but the textarea can be edited, and display mode shows
		/// the text through FormatMessage instead of plain encoding.
		/// </summary>
		public string TextBox(string name, int txtlen, int linex)
		{
			string text = this.ItemString(name);
			System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
			if (this.IsEditMode())
			{
				stringBuilder.Append("<textarea rows='");
				stringBuilder.Append(linex.ToString());
				stringBuilder.Append("' cols='");
				stringBuilder.Append(txtlen.ToString());
				stringBuilder.Append("' name='");
				stringBuilder.Append(name);
				stringBuilder.Append("'>");
				// The value is read once into text and reused for the textarea, the hidden input
				// and the display text.
				stringBuilder.Append(HttpUtility.HtmlEncode(text));
				stringBuilder.Append("</textarea>");
			}
			else
			{
				if (!this.IsViewOnlyMode())
				{
					stringBuilder.Append("<input type='hidden' name='");
					stringBuilder.Append(name);
					stringBuilder.Append("' value=\"");
					stringBuilder.Append(HttpUtility.HtmlEncode(text));
					stringBuilder.Append("\">");
				}
				// All three flags are passed as false. The display text goes through
				// FormatMessage, and the hidden input above keeps the raw encoded value.
				stringBuilder.Append(this.FormatMessage(text, false, false, false));
				stringBuilder.Append("&nbsp;");
			}
			return stringBuilder.ToString();
		}
		/// <summary>
		/// Same as DisableTextBox but editable, and WRAP='OFF' keeps long lines unwrapped in the
		/// textarea.
		/// </summary>
		public string NowrapTextBox(string name, int txtlen, int linex)
		{
			System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
			if (this.IsEditMode())
			{
				stringBuilder.Append("<textarea rows='");
				stringBuilder.Append(linex.ToString());
				stringBuilder.Append("' cols='");
				stringBuilder.Append(txtlen.ToString());
				stringBuilder.Append("' name='");
				stringBuilder.Append(name);
				stringBuilder.Append("' WRAP='OFF'>");
				stringBuilder.Append(HttpUtility.HtmlEncode(this.ItemString(name)));
				stringBuilder.Append("</textarea>");
			}
			else
			{
				if (!this.IsViewOnlyMode())
				{
					stringBuilder.Append("<input type='hidden' name='");
					stringBuilder.Append(name);
					stringBuilder.Append("' value=\"");
					stringBuilder.Append(HttpUtility.HtmlEncode(this.ItemString(name)));
					stringBuilder.Append("\">");
				}
				stringBuilder.Append(HttpUtility.HtmlEncode(this.ItemString(name)));
				stringBuilder.Append("&nbsp;");
			}
			return stringBuilder.ToString();
		}
		/// <summary>
		/// Passes the stored value through Utils.PasswordDecoding and shows the result in an
		/// ordinary text input through the three-argument TextField overload.
		/// </summary>
		public string PasswordTextField(string name, int txtlen)
		{
			return this.TextField(name, Utils.PasswordDecoding(this.ItemString(name)), txtlen);
		}
		/// <summary>
		/// Like PasswordTextField, but the stored value goes through Utils.CSLNDecrypt before it is
		/// shown.
		/// </summary>
		public string CSLNEncodingField(string name, int txtlen)
		{
			return this.TextField(name, Utils.CSLNDecrypt(this.ItemString(name)), txtlen);
		}
		public string ProtectedPWField(string name, int txtlen)
		{
			return this.ProtectedPWField(name, txtlen, "");
		}
		/// <summary>
		/// In edit mode the password input always starts empty, so the stored value is never
		/// written to the page. Outside edit mode five asterisks stand in for it. add is inserted
		/// as given as extra attributes.
		/// </summary>
		public string ProtectedPWField(string name, int txtlen, string add)
		{
			if (this.IsEditMode())
			{
				return string.Concat(new string[]
				{
					"&nbsp;<input type='password' size='",
					txtlen.ToString(),
					"' name='",
					name,
					"' value='' ",
					add,
					">&nbsp;"
				});
			}
			return "&nbsp;*****&nbsp;";
		}
		/// <summary>
		/// Builds a HourMinute from the integer stored under name and renders it with the overload
		/// below.
		/// </summary>
		public string HourMinuteField(string name)
		{
			HourMinute val = new HourMinute(this.ValueInt(name));
			return this.HourMinuteField(name, val);
		}
		/// <summary>
		/// The input's id and name get the prefix "_9hm_", so a posted value does not arrive under
		/// the plain field name. Outside edit mode only the text is shown, with no hidden input.
		/// </summary>
		public string HourMinuteField(string name, HourMinute val)
		{
			System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
			if (this.IsEditMode())
			{
				if (this.m_Styleless)
				{
					// In styleless mode the width comes from the fixed class input60 and not from
					// a size attribute.
					stringBuilder.AppendFormat("<input type='text' class='input60' id='_9hm_{0}' name='_9hm_{0}' value='{1}'>", name, val.ToString());
				}
				else
				{
					stringBuilder.AppendFormat("<input type='text' size='5' id='_9hm_{0}' name='_9hm_{0}' value='{1}'>", name, val.ToString());
				}
			}
			else
			{
				stringBuilder.Append(val.ToString());
				stringBuilder.Append("&nbsp;");
			}
			return stringBuilder.ToString();
		}
		/// <summary>
		/// The core text-input builder for an explicit value. The output starts with a space. In
		/// styleless mode the width class is txtlen*10, so txtlen 6 gives class='input6'+'0' =
		/// input60. Otherwise size and maxlength are both set to txtlen.
		/// </summary>
		public string TextField(string name, string val, int txtlen)
		{
			System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder("&nbsp;");
			if (this.IsEditMode())
			{
				if (this.m_Styleless)
				{
					stringBuilder.AppendFormat("<input type='text' class='input{0}' id='{1}' name='{1}' value='{2}'>", txtlen * 10, name, HttpUtility.HtmlEncode(val));
				}
				else
				{
					stringBuilder.Append("<input type='text' size='");
					stringBuilder.Append(txtlen.ToString());
					stringBuilder.Append("' maxlength='");
					stringBuilder.Append(txtlen.ToString());
					stringBuilder.Append("' name='");
					stringBuilder.Append(name);
					stringBuilder.Append("' value=\"");
					stringBuilder.Append(HttpUtility.HtmlEncode(val));
					stringBuilder.Append("\">&nbsp;");
				}
			}
			else
			{
				if (!this.IsViewOnlyMode())
				{
					stringBuilder.Append("<input type='hidden' name='");
					stringBuilder.Append(name);
					stringBuilder.Append("' value=\"");
					stringBuilder.Append(HttpUtility.HtmlEncode(val));
					stringBuilder.Append("\">");
				}
				stringBuilder.Append(HttpUtility.HtmlEncode(val));
				stringBuilder.Append("&nbsp;");
			}
			return stringBuilder.ToString();
		}
		/// <summary>
		/// Uses txtlen as both the display width and the maximum length.
		/// </summary>
		public string TextField(string name, int txtlen)
		{
			return this.TextField(name, txtlen, txtlen);
		}
		/// <summary>
		/// Renders the stored value with an optional CSS class. When classname is null or empty,
		/// the class attribute is left out.
		/// </summary>
		public string TextField(string name, string classname)
		{
			System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder("&nbsp;");
			if (this.IsEditMode())
			{
				if (string.IsNullOrEmpty(classname))
				{
					stringBuilder.AppendFormat("<input type=\"text\" value=\"{0}\" name=\"{1}\" id=\"{1}\">", HttpUtility.HtmlEncode(this.ItemString(name)), name);
				}
				else
				{
					stringBuilder.AppendFormat("<input class=\"{0}\" type=\"text\" value=\"{1}\" name=\"{2}\" id=\"{2}\">", classname, HttpUtility.HtmlEncode(this.ItemString(name)), name);
				}
			}
			else
			{
				if (!this.IsViewOnlyMode())
				{
					stringBuilder.Append("<input type='hidden' name='");
					stringBuilder.Append(name);
					stringBuilder.Append("' value=\"");
					stringBuilder.Append(HttpUtility.HtmlEncode(this.ItemString(name)));
					stringBuilder.Append("\">");
				}
				stringBuilder.Append(HttpUtility.HtmlEncode(this.ItemString(name)));
				stringBuilder.Append("&nbsp;");
			}
			return stringBuilder.ToString();
		}
		/// <summary>
		/// The main builder for stored values. In display mode the text is cut to maxlen when
		/// maxlen &gt; 0, and maxlen 0 or less turns the cut off. In styleless mode no trailing
		/// space is added after the text.
		/// </summary>
		public string TextField(string name, int txtlen, int maxlen)
		{
			System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder("&nbsp;");
			if (this.IsEditMode())
			{
				if (this.m_Styleless)
				{
					// Placeholder {3} is used twice. With InputReadOnly set and txtlen 5, it gives
					// class='input50 readonly' and a readonly attribute. When InputReadOnly is
					// false, both places are empty.
					stringBuilder.AppendFormat("<input type='text' class='input{0}{3}' id='{1}' name='{1}' value='{2}'{3}>", new object[]
					{
						txtlen * 10,
						name,
						HttpUtility.HtmlEncode(this.ItemString(name)),
						this.InputReadOnly ? " readonly" : ""
					});
				}
				else
				{
					stringBuilder.Append("<input type='text' size='");
					stringBuilder.Append(txtlen.ToString());
					stringBuilder.Append("' maxlength='");
					stringBuilder.Append(maxlen.ToString());
					stringBuilder.Append("' id='");
					stringBuilder.Append(name);
					stringBuilder.Append("' name='");
					stringBuilder.Append(name);
					stringBuilder.Append("' value=\"");
					stringBuilder.Append(HttpUtility.HtmlEncode(this.ItemString(name)));
					stringBuilder.Append("\">");
				}
			}
			else
			{
				if (!this.IsViewOnlyMode())
				{
					stringBuilder.Append("<input type='hidden' name='");
					stringBuilder.Append(name);
					stringBuilder.Append("' value=\"");
					stringBuilder.Append(HttpUtility.HtmlEncode(this.ItemString(name)));
					stringBuilder.Append("\">");
				}
				string text = this.ItemString(name);
				// maxlen 10 and a 14-character value give the first 10 characters. The hidden
				// input above still holds the full value.
				if (maxlen > 0 && text.Length > maxlen)
				{
					text = text.Substring(0, maxlen);
				}
				if (this.m_Styleless)
				{
					stringBuilder.Append(HttpUtility.HtmlEncode(text));
				}
				else
				{
					stringBuilder.Append(HttpUtility.HtmlEncode(text));
					stringBuilder.Append("&nbsp;");
				}
			}
			return stringBuilder.ToString();
		}
		/// <summary>
		/// Like the width and maxlength overload, but add is inserted as given inside the input
		/// tag, e.g. an onchange handler. maxlength equals txtlen.
		/// </summary>
		public string TextField(string name, int txtlen, string add)
		{
			System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder("&nbsp;");
			if (this.IsEditMode())
			{
				if (this.m_Styleless)
				{
					stringBuilder.AppendFormat("<input type='text' class='input{0}' id='{1}' name='{1}' value='{2}' {3}>", new object[]
					{
						txtlen * 10,
						name,
						HttpUtility.HtmlEncode(this.ItemString(name)),
						add
					});
				}
				else
				{
					stringBuilder.Append("<input type='text' size='");
					stringBuilder.Append(txtlen.ToString());
					stringBuilder.Append("' maxlength='");
					stringBuilder.Append(txtlen.ToString());
					stringBuilder.Append("' id='");
					stringBuilder.Append(name);
					stringBuilder.Append("' name='");
					stringBuilder.Append(name);
					stringBuilder.Append("' value=\"");
					stringBuilder.Append(HttpUtility.HtmlEncode(this.ItemString(name)));
					stringBuilder.Append("\" ");
					stringBuilder.Append(add);
					stringBuilder.Append(">");
				}
			}
			else
			{
				if (!this.IsViewOnlyMode())
				{
					stringBuilder.Append("<input type='hidden' name='");
					stringBuilder.Append(name);
					stringBuilder.Append("' value=\"");
					stringBuilder.Append(HttpUtility.HtmlEncode(this.ItemString(name)));
					stringBuilder.Append("\">");
				}
				stringBuilder.Append(HttpUtility.HtmlEncode(this.ItemString(name)));
				stringBuilder.Append("&nbsp;");
			}
			return stringBuilder.ToString();
		}
		/// <summary>
		/// The width comes only from classname or the browser default. In the non-styleless branch
		/// classname is not used at all, and add is appended as given as attribute text.
		/// </summary>
		public string TextField(string name, string classname, string add)
		{
			System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder("&nbsp;");
			if (this.IsEditMode())
			{
				if (this.m_Styleless)
				{
					stringBuilder.AppendFormat("<input type='text' class='{0}' id='{1}' name='{1}' value='{2}' {3}>", new object[]
					{
						classname,
						name,
						HttpUtility.HtmlEncode(this.ItemString(name)),
						add
					});
				}
				else
				{
					stringBuilder.Append("<input type='text' id='");
					stringBuilder.Append(name);
					stringBuilder.Append("' name='");
					stringBuilder.Append(name);
					stringBuilder.Append("' value=\"");
					stringBuilder.Append(HttpUtility.HtmlEncode(this.ItemString(name)));
					stringBuilder.Append("\" ");
					stringBuilder.Append(add);
					stringBuilder.Append(">");
				}
			}
			else
			{
				if (!this.IsViewOnlyMode())
				{
					stringBuilder.Append("<input type='hidden' name='");
					stringBuilder.Append(name);
					stringBuilder.Append("' value=\"");
					stringBuilder.Append(HttpUtility.HtmlEncode(this.ItemString(name)));
					stringBuilder.Append("\">");
				}
				stringBuilder.Append(HttpUtility.HtmlEncode(this.ItemString(name)));
				stringBuilder.Append("&nbsp;");
			}
			return stringBuilder.ToString();
		}
		/// <summary>
		/// In edit mode this is a text field with maxlength txtlen. Otherwise it is a link whose
		/// href holds the full value after SafeHref, and whose visible text is cut to txtlen
		/// characters plus "...".
		/// </summary>
		public string URLField(string name, int txtlen)
		{
			System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
			if (this.IsEditMode())
			{
				stringBuilder.Append(this.TextField(name, txtlen, txtlen));
			}
			else
			{
				string text = this.ItemString(name);
				stringBuilder.Append("&nbsp;<a class='ItemSel' href='");
				stringBuilder.Append(HttpUtility.HtmlEncode(WebPageLib.SafeHref(text)));
				stringBuilder.Append("'>");
				// A 25-character URL with txtlen 10 shows its first 10 characters followed by
				// "...". The href above was written before this cut, so it still holds the whole
				// URL.
				if (text.Length > txtlen)
				{
					text = text.Substring(0, txtlen) + "...";
				}
				stringBuilder.Append(HttpUtility.HtmlEncode(text));
				stringBuilder.Append("</a>&nbsp;");
			}
			return stringBuilder.ToString();
		}
		/// <summary>
		/// Finds the scheme before the first colon, removes every character from 0x00 to 0x20 and
		/// lower-cases the rest. So " Java Script:x" yields "javascript". Those schemes and
		/// "vbscript" are replaced by "#". A URL with no colon has an empty scheme and is returned
		/// unchanged.
		/// </summary>
		private static string SafeHref(string url)
		{
			int colon = url.IndexOf(':');
			string scheme = colon < 0 ? "" : System.Text.RegularExpressions.Regex.Replace(url.Substring(0, colon), "[\\x00-\\x20]", "").ToLowerInvariant();
			return scheme == "javascript" || scheme == "vbscript" ? "#" : url;
		}
		/// <summary>
		/// The href keeps the whole encoded URL. The link text is cut to txtlen characters plus
		/// "..." when the URL is longer.
		/// </summary>
		public string BuildURLString(string URLString, int txtlen)
		{
			System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
			stringBuilder.Append("<a class='ItemSel' href='");
			stringBuilder.Append(HttpUtility.HtmlEncode(URLString));
			stringBuilder.Append("'>");
			if (URLString.Length > txtlen)
			{
				URLString = URLString.Substring(0, txtlen) + "...";
			}
			stringBuilder.Append(HttpUtility.HtmlEncode(URLString));
			stringBuilder.Append("</a>");
			return stringBuilder.ToString();
		}
		/// <summary>
		/// TextString is appended as given, without HTML encoding, so it can carry markup.
		/// </summary>
		public string BuildURLString(string URLString, string TextString)
		{
			System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
			stringBuilder.Append("<a class='ItemSel' href='");
			stringBuilder.Append(HttpUtility.HtmlEncode(URLString));
			stringBuilder.Append("'>");
			stringBuilder.Append(TextString);
			stringBuilder.Append("</a>");
			return stringBuilder.ToString();
		}
		/// <summary>
		/// Edit mode shows the given val in a read-only input wrapped in a disabled span. Display
		/// mode shows the stored item value, not val.
		/// </summary>
		public string DisableField(string name, string val, int txtlen)
		{
			if (this.IsEditMode())
			{
				return "&nbsp;<span disabled=\"disabled\"><input type='text' readonly size='" + txtlen.ToString() + "' name='" + name + "' value=\"" + HttpUtility.HtmlEncode(val) + "\"></span>";
			}
			return "&nbsp;" + HttpUtility.HtmlEncode(this.ItemString(name)) + "&nbsp;";
		}
		/// <summary>
		/// Same as the overload above, but the stored item value is used in both modes.
		/// </summary>
		public string DisableField(string name, int txtlen)
		{
			if (this.IsEditMode())
			{
				return "&nbsp;<span disabled=\"disabled\"><input type='text' readonly size='" + txtlen.ToString() + "' name='" + name + "' value=\"" + HttpUtility.HtmlEncode(this.ItemString(name)) + "\"></span>";
			}
			return "&nbsp;" + HttpUtility.HtmlEncode(this.ItemString(name)) + "&nbsp;";
		}
		/// <summary>
		/// The file input always starts empty. Outside edit mode nothing but a space is emitted.
		/// </summary>
		public string FileBrowseField(string name, int txtlen)
		{
			if (this.IsEditMode())
			{
				return "&nbsp;<input type='file' size='" + txtlen.ToString() + "' name='" + name + "' value=''>&nbsp;";
			}
			return "&nbsp;";
		}
		/// <summary>
		/// Shows the given values, not the stored item, in a read-only input. In styleless mode the
		/// classes are input{txtlen*10} plus "readonly". No hidden input is emitted in display
		/// mode.
		/// </summary>
		public string ReadOnlyField(string name, int txtlen, string values)
		{
			if (this.IsEditMode())
			{
				if (this.m_Styleless)
				{
					return string.Format("<input type='text' readonly='true' class='input{0} readonly' id='{1}' name='{1}' value='{2}'>", txtlen * 10, name, HttpUtility.HtmlEncode(values));
				}
				return "&nbsp;<input type='text' readonly='true' size='" + txtlen.ToString() + "' name='" + name + "' id='" + name + "' value=\"" + HttpUtility.HtmlEncode(values) + "\">";
			}
			return "&nbsp;" + HttpUtility.HtmlEncode(values) + "&nbsp;";
		}
		/// <summary>
		/// Same as the overload above, but with the stored item value.
		/// </summary>
		public string ReadOnlyField(string name, int txtlen)
		{
			if (this.IsEditMode())
			{
				if (this.m_Styleless)
				{
					return string.Format("<input type='text' readonly='true' class='input{0} readonly' id='{1}' name='{1}' value='{2}'>", txtlen * 10, name, HttpUtility.HtmlEncode(this.ItemString(name)));
				}
				return "&nbsp;<input type='text' readonly='true' size='" + txtlen.ToString() + "' name='" + name + "' id='" + name + "' value=\"" + HttpUtility.HtmlEncode(this.ItemString(name)) + "\">";
			}
			return "&nbsp;" + HttpUtility.HtmlEncode(this.ItemString(name)) + "&nbsp;";
		}
		/// <summary>
		/// The caller's classname is followed by the "readonly" class. The explicit values string
		/// is shown.
		/// </summary>
		public string ReadOnlyField(string name, string classname, string values)
		{
			if (this.IsEditMode())
			{
				return string.Format("<input type='text' readonly='true' class='{0} readonly' id='{1}' name='{1}' value='{2}'>", classname, name, HttpUtility.HtmlEncode(values));
			}
			return "&nbsp;" + HttpUtility.HtmlEncode(values) + "&nbsp;";
		}
		/// <summary>
		/// The caller's classname with the stored item value.
		/// </summary>
		public string ReadOnlyField(string name, string classname)
		{
			if (this.IsEditMode())
			{
				return string.Format("<input type='text' readonly='true' class='{0} readonly' id='{1}' name='{1}' value='{2}'>", classname, name, HttpUtility.HtmlEncode(this.ItemString(name)));
			}
			return "&nbsp;" + HttpUtility.HtmlEncode(this.ItemString(name)) + "&nbsp;";
		}
		/// <summary>
		/// Options come from OptionListBoxString over the Words array, and start is passed through
		/// to it. The current selection is the stored text value.
		/// </summary>
		public string FixedListBoxField(string name, string[] Words, int start)
		{
			if (this.IsEditMode())
			{
				return "&nbsp;<select name='" + name + "' size='1' width='100'>" + this.OptionListBoxString(Words, this.ItemString(name), start) + "</select>";
			}
			return "&nbsp;" + HttpUtility.HtmlEncode(this.ItemString(name)) + "&nbsp;";
		}
		/// <summary>
		/// Selects and displays the caller's current string instead of the stored value.
		/// </summary>
		public string FixedListBoxField(string name, string[] Words, int start, string current)
		{
			if (this.IsEditMode())
			{
				return "&nbsp;<select name='" + name + "' size='1' width='100'>" + this.OptionListBoxString(Words, current, start) + "</select>";
			}
			return "&nbsp;" + HttpUtility.HtmlEncode(current) + "&nbsp;";
		}
		/// <summary>
		/// Same as the overload above, but the options come from a comma-separated TextList.
		/// </summary>
		public string FixedListBoxField(string name, string TextList, int start, string current)
		{
			if (this.IsEditMode())
			{
				System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder("&nbsp;<select name=\"");
				stringBuilder.Append(name);
				stringBuilder.Append("\" size=\"1\" width=\"100\">");
				stringBuilder.Append(this.OptionListBoxString(TextList, current, start));
				stringBuilder.Append("</select>");
				return stringBuilder.ToString();
			}
			return "&nbsp;" + HttpUtility.HtmlEncode(current) + "&nbsp;";
		}
		/// <summary>
		/// Comma-separated TextList, with the stored text value as the current selection.
		/// </summary>
		public string FixedListBoxField(string name, string TextList, int start)
		{
			if (this.IsEditMode())
			{
				System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder("&nbsp;<select name=\"");
				stringBuilder.Append(name);
				stringBuilder.Append("\" size=\"1\" width=\"100\">");
				stringBuilder.Append(this.OptionListBoxString(TextList, this.ItemString(name), start));
				stringBuilder.Append("</select>");
				return stringBuilder.ToString();
			}
			return "&nbsp;" + HttpUtility.HtmlEncode(this.ItemString(name)) + "&nbsp;";
		}
		/// <summary>
		/// Reads the current value from m_QueryRS as an integer and hands it to the full overload.
		/// </summary>
		public string NumberListBoxField(string name, int numberfrom, int numberto, string function)
		{
			return this.NumberListBoxField(name, numberfrom, numberto, this.m_QueryRS.ValueInt(name), function);
		}
		/// <summary>
		/// Lists every integer between the two bounds, inclusive, in either direction. 1 to 3 gives
		/// "1,2,3", 3 to 1 gives "3,2,1", and equal bounds go to the descending branch and give one
		/// value. The list then becomes a drop-down through ActiveFixedListBoxField.
		/// </summary>
		public string NumberListBoxField(string name, int numberfrom, int numberto, int currentval, string function)
		{
			System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
			if (numberfrom < numberto)
			{
				while (numberfrom <= numberto)
				{
					if (stringBuilder.Length > 0)
					{
						stringBuilder.Append(",");
					}
					stringBuilder.Append(numberfrom.ToString());
					numberfrom++;
				}
			}
			else
			{
				while (numberfrom >= numberto)
				{
					if (stringBuilder.Length > 0)
					{
						stringBuilder.Append(",");
					}
					stringBuilder.Append(numberfrom.ToString());
					numberfrom--;
				}
			}
			// start is 0, and the current value is compared as text, e.g. "2".
			return this.ActiveFixedListBoxField(name, stringBuilder.ToString(), 0, currentval.ToString(), function);
		}
		/// <summary>
		/// Uses the stored text value as the current selection.
		/// </summary>
		public string ActiveFixedListBoxField(string name, string TextList, int start, string function)
		{
			return this.ActiveFixedListBoxField(name, TextList, start, this.ItemString(name), function);
		}
		/// <summary>
		/// function is copied as given into the select tag as attribute text. Outside edit mode the
		/// current value is shown encoded, with a hidden copy unless in view-only mode.
		/// </summary>
		public string ActiveFixedListBoxField(string name, string TextList, int start, string currentVal, string function)
		{
			if (this.IsEditMode())
			{
				System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
				if (this.m_Styleless)
				{
					stringBuilder.Append("&nbsp;");
				}
				stringBuilder.Append("<select name=\"");
				stringBuilder.Append(name);
				stringBuilder.Append("\" size=\"1\" width=\"100\" ");
				stringBuilder.Append(function);
				stringBuilder.Append(">");
				stringBuilder.Append(this.OptionListBoxString(TextList, currentVal, start));
				stringBuilder.Append("</select>");
				return stringBuilder.ToString();
			}
			System.Text.StringBuilder stringBuilder2 = new System.Text.StringBuilder();
			if (!this.IsViewOnlyMode())
			{
				stringBuilder2.Append("<input type='hidden' name='");
				stringBuilder2.Append(name);
				stringBuilder2.Append("' value=\"");
				stringBuilder2.Append(HttpUtility.HtmlEncode(currentVal));
				stringBuilder2.Append("\">");
			}
			stringBuilder2.Append("&nbsp;");
			stringBuilder2.Append(HttpUtility.HtmlEncode(currentVal));
			stringBuilder2.Append("&nbsp;");
			return stringBuilder2.ToString();
		}
		/// <summary>
		/// Starts the list with a fixed label and the value -1. Then each hour is appended twice in
		/// two-digit form, so hours 8 to 10 add ",08,08,09,09,10,10". The select is named "_9Hour_"
		/// + name.
		/// </summary>
		public string SelectHour(string name, int starthour, int endhour, int current)
		{
			System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder("忽略,-1");
			for (int i = starthour; i <= endhour; i++)
			{
				stringBuilder.Append(",");
				stringBuilder.Append(i.ToString("D2"));
				stringBuilder.Append(",");
				stringBuilder.Append(i.ToString("D2"));
			}
			return this.FixedListBoxFieldWithTrigger("_9Hour_" + name, stringBuilder.ToString(), 0, current, null);
		}
		/// <summary>
		/// Casts the stored integer to HourAndMinute and passes it to the full overload.
		/// </summary>
		public string SelectHourAndMinute(string name, int starthour, int endhour)
		{
			HourAndMinute current = (HourAndMinute)this.QueryRS.ValueInt(name);
			return this.SelectHourAndMinute(name, starthour, endhour, current);
		}
		/// <summary>
		/// Builds the same hour list as SelectHour.
		/// </summary>
		public string SelectHourAndMinute(string name, int starthour, int endhour, HourAndMinute current)
		{
			System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder("忽略,-1");
			for (int i = starthour; i <= endhour; i++)
			{
				stringBuilder.Append(",");
				stringBuilder.Append(i.ToString("D2"));
				stringBuilder.Append(",");
				stringBuilder.Append(i.ToString("D2"));
			}
			// Outside edit mode an hour of -1 renders the hour part only. Otherwise the minute
			// list is added.
			if (!this.IsEditMode() && current.Hours == -1)
			{
				return this.FixedListBoxFieldWithTrigger("_9Hour_" + name, stringBuilder.ToString(), 0, (int)current.Hours, null);
			}
			// The minute list holds steps of five from "00" to "55" and is named "_9Min_" + name.
			// The current minute is formatted with two digits, e.g. 5 becomes "05".
			return this.FixedListBoxFieldWithTrigger("_9Hour_" + name, stringBuilder.ToString(), 0, (int)current.Hours, null) + " :" + this.FixedListBoxField("_9Min_" + name, "00,05,10,15,20,25,30,35,40,45,50,55", 0, current.Minutes.ToString("D2"));
		}
		/// <summary>
		/// Same as FixedListBoxFieldWithTrigger with no onchange handler.
		/// </summary>
		public string FixedListBoxFieldEx(string name, string TextList, int start)
		{
			return this.FixedListBoxFieldWithTrigger(name, TextList, start, null);
		}
		/// <summary>
		/// Uses the stored integer value as the current selection.
		/// </summary>
		public string FixedListBoxFieldWithTrigger(string name, string TextList, int start, string onchange)
		{
			return this.FixedListBoxFieldWithTrigger(name, TextList, start, this.ValueInt(name), onchange);
		}
		/// <summary>
		/// The select gets both id and name. An onchange attribute is added only when onchange is
		/// non-empty. Outside edit mode the hidden input holds the integer, and GetOptionValue
		/// gives the text shown for it.
		/// </summary>
		public string FixedListBoxFieldWithTrigger(string name, string TextList, int start, int current, string onchange)
		{
			if (this.IsEditMode())
			{
				System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
				stringBuilder.AppendFormat("<select name=\"{0}\" id=\"{0}\" ", name);
				if (!string.IsNullOrEmpty(onchange))
				{
					stringBuilder.AppendFormat(" size=\"1\" width=\"100\" onchange=\"{0}\">\n", onchange);
				}
				else
				{
					stringBuilder.Append(" size=\"1\" width=\"100\">");
				}
				stringBuilder.Append(this.OptionListBoxString(TextList, current, start));
				stringBuilder.Append("</select>");
				return stringBuilder.ToString();
			}
			System.Text.StringBuilder stringBuilder2 = new System.Text.StringBuilder();
			if (!this.IsViewOnlyMode())
			{
				stringBuilder2.Append("<input type='hidden' name='");
				stringBuilder2.Append(name);
				stringBuilder2.Append("' value=\"");
				stringBuilder2.Append(current);
				stringBuilder2.Append("\">");
			}
			stringBuilder2.Append("&nbsp;");
			stringBuilder2.Append(this.GetOptionValue(TextList, current));
			stringBuilder2.Append("&nbsp;");
			return stringBuilder2.ToString();
		}
		/// <summary>
		/// Like FixedListBoxFieldWithTrigger, but function is inserted as given as attribute text,
		/// and the integer is read from ValueInt each time it is used.
		/// </summary>
		public string ActiveFixedListBoxFieldEx(string name, string TextList, int start, string function)
		{
			if (this.IsEditMode())
			{
				System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder("&nbsp;<select name=\"");
				stringBuilder.Append(name);
				stringBuilder.Append("\" size=\"1\" width='100' ");
				stringBuilder.Append(function);
				stringBuilder.Append(">");
				stringBuilder.Append(this.OptionListBoxString(TextList, this.ValueInt(name), start));
				stringBuilder.Append("</select>");
				return stringBuilder.ToString();
			}
			System.Text.StringBuilder stringBuilder2 = new System.Text.StringBuilder();
			if (!this.IsViewOnlyMode())
			{
				stringBuilder2.Append("<input type='hidden' name='");
				stringBuilder2.Append(name);
				stringBuilder2.Append("' value=\"");
				stringBuilder2.Append(this.ValueInt(name));
				stringBuilder2.Append("\">");
			}
			stringBuilder2.Append("&nbsp;");
			stringBuilder2.Append(this.GetOptionValue(TextList, this.ValueInt(name)));
			stringBuilder2.Append("&nbsp;");
			return stringBuilder2.ToString();
		}
		/// <summary>
		/// Edit mode is delegated to ConstantListBox with no handler. Display mode shows
		/// Utils.ConstantListName for the stored value, plus an encoded hidden copy unless in
		/// view-only mode.
		/// </summary>
		public string ConstantListBoxField(string name, string TextList, int start, int count)
		{
			if (this.IsEditMode())
			{
				return this.ConstantListBox(name, TextList, start, count, null);
			}
			System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
			if (!this.IsViewOnlyMode())
			{
				stringBuilder.Append("<input type='hidden' name='");
				stringBuilder.Append(name);
				stringBuilder.Append("' value=\"");
				stringBuilder.Append(HttpUtility.HtmlEncode(this.ValueString(name)));
				stringBuilder.Append("\">");
			}
			stringBuilder.Append("&nbsp;");
			stringBuilder.Append(Utils.ConstantListName(TextList, this.ValueString(name)));
			stringBuilder.Append("&nbsp;");
			return stringBuilder.ToString();
		}
		/// <summary>
		/// Same as the overload above, but onchange is passed to ConstantListBox.
		/// </summary>
		public string ConstantListBoxField(string name, string TextList, int start, int count, string onchange)
		{
			if (this.IsEditMode())
			{
				return this.ConstantListBox(name, TextList, start, count, onchange);
			}
			System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
			if (!this.IsViewOnlyMode())
			{
				stringBuilder.Append("<input type='hidden' name='");
				stringBuilder.Append(name);
				stringBuilder.Append("' value=\"");
				stringBuilder.Append(HttpUtility.HtmlEncode(this.ValueString(name)));
				stringBuilder.Append("\">");
			}
			stringBuilder.Append("&nbsp;");
			stringBuilder.Append(Utils.ConstantListName(TextList, this.ValueString(name)));
			stringBuilder.Append("&nbsp;");
			return stringBuilder.ToString();
		}
		/// <summary>
		/// Display mode shows the stored string itself, encoded, instead of a name looked up from
		/// TextList.
		/// </summary>
		public string ConstantTextListBoxField(string name, string TextList, int start, int count, bool AutoPostBack)
		{
			if (this.IsEditMode())
			{
				return this.ConstantTextListBox(name, TextList, start, count, AutoPostBack);
			}
			System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
			if (!this.IsViewOnlyMode())
			{
				stringBuilder.Append("<input type='hidden' name='");
				stringBuilder.Append(name);
				stringBuilder.Append("' value=\"");
				stringBuilder.Append(HttpUtility.HtmlEncode(this.ValueString(name)));
				stringBuilder.Append("\">");
			}
			stringBuilder.Append("&nbsp;");
			stringBuilder.Append(HttpUtility.HtmlEncode(this.ValueString(name)));
			stringBuilder.Append("&nbsp;");
			return stringBuilder.ToString();
		}
		/// <summary>
		/// Same as the overload above, but edit mode passes an onchange string instead of the
		/// AutoPostBack flag.
		/// </summary>
		public string ConstantTextListBoxField(string name, string TextList, int start, int count, string onchange)
		{
			if (this.IsEditMode())
			{
				return this.ConstantTextListBox(name, TextList, start, count, onchange);
			}
			System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
			if (!this.IsViewOnlyMode())
			{
				stringBuilder.Append("<input type='hidden' name='");
				stringBuilder.Append(name);
				stringBuilder.Append("' value=\"");
				stringBuilder.Append(HttpUtility.HtmlEncode(this.ValueString(name)));
				stringBuilder.Append("\">");
			}
			stringBuilder.Append("&nbsp;");
			stringBuilder.Append(HttpUtility.HtmlEncode(this.ValueString(name)));
			stringBuilder.Append("&nbsp;");
			return stringBuilder.ToString();
		}
		/// <summary>
		/// TextList holds "key,value" pairs. "A,1,B,2" with name "B" returns "2". Only even
		/// positions are compared, a trailing unpaired entry is ignored, and no match returns "".
		/// </summary>
		public string ConstantListValue(string TextList, string name)
		{
			string[] array = TextList.Split(new char[]
			{
				','
			});
			for (int i = 0; i < array.Length / 2; i++)
			{
				if (array[i * 2] == name)
				{
					return array[i * 2 + 1];
				}
			}
			return "";
		}
		/// <summary>
		/// Each pair is stored with its second part as the key and its first part as the value, so
		/// "A,1,B,2" maps "1" to "A". A repeated key adds another value to that key, following
		/// NameValueCollection.Add.
		/// </summary>
		public static NameValueCollection BuildConstantNameList(string TextList)
		{
			NameValueCollection nameValueCollection = new NameValueCollection();
			string[] array = TextList.Split(new char[]
			{
				','
			});
			for (int i = 0; i < array.Length / 2; i++)
			{
				nameValueCollection.Add(array[i * 2 + 1], array[i * 2]);
			}
			return nameValueCollection;
		}
		/// <summary>
		/// Each TextList entry has the form "label|value". Entries that SimpleTableBuilder marks as
		/// control items are skipped, and in edit mode so are entries with no '|'. A checkbox is
		/// checked when its value appears in the stored value's StringSearchList.
		/// </summary>
		public string ConstantMultiFielsCheckBoxField(bool showall, string name, string TextList, int start, int count, string onchange)
		{
			if (this.IsEditMode())
			{
				string[] array = TextList.Split(new char[]
				{
					','
				});
				SimpleTableBuilder simpleTableBuilder = new SimpleTableBuilder(name, 100, null);
				StringSearchList stringSearchList = new StringSearchList(this.ValueString(name));
				if (TextList == null)
				{
					TextList = "";
				}
				// An empty hidden input with the same name comes first, so the field name still
				// posts when no box is checked, since browsers do not submit unchecked boxes.
				simpleTableBuilder.Append("<input type='hidden' name='");
				simpleTableBuilder.Append(name);
				simpleTableBuilder.Append("' value=\"\">");
				for (int i = start; i < array.Length; i++)
				{
					if (!simpleTableBuilder.IsControlItem(array[i]))
					{
						string[] array2 = array[i].Split(new char[]
						{
							'|'
						});
						if (array2.Length >= 2)
						{
							simpleTableBuilder.StartNewItem();
							simpleTableBuilder.Append("<input type='checkbox' name='");
							simpleTableBuilder.Append(name);
							simpleTableBuilder.Append("' value=\"");
							simpleTableBuilder.Append(array2[1]);
							simpleTableBuilder.Append("\"");
							if (stringSearchList.ItemExist(array2[1]))
							{
								simpleTableBuilder.Append(" checked");
							}
							simpleTableBuilder.Append(" ");
							simpleTableBuilder.Append(onchange);
							simpleTableBuilder.Append(">");
							simpleTableBuilder.Append(array2[0]);
							simpleTableBuilder.Append("\n");
							// count 0 or less means no limit. With count 3 the loop stops after
							// the third rendered checkbox, and skipped entries do not count.
							if (count > 0 && --count == 0)
							{
								break;
							}
						}
					}
				}
				return simpleTableBuilder.GetHTMLString();
			}
			// The show-all view walks every entry from index 0, ignoring start, and draws a
			// selected or plain radio image before each label.
			if (showall)
			{
				string[] array3 = TextList.Split(new char[]
				{
					','
				});
				SimpleTableBuilder simpleTableBuilder2 = new SimpleTableBuilder(name, 100, null);
				StringSearchList stringSearchList2 = new StringSearchList(this.ValueString(name));
				bool flag = false;
				for (int j = 0; j < array3.Length; j++)
				{
					if (!simpleTableBuilder2.IsControlItem(array3[j]))
					{
						simpleTableBuilder2.StartNewItem();
						flag = false;
						string[] array4 = array3[j].Split(new char[]
						{
							'|'
						});
						if (array4.Length > 1 && stringSearchList2.ItemExist(array4[1]))
						{
							flag = true;
						}
						if (flag)
						{
							simpleTableBuilder2.Append("<img border='0' src='images/Radio_s.gif'>&nbsp;");
						}
						else
						{
							simpleTableBuilder2.Append("<img border='0' src='images/Radio.gif'>&nbsp;");
						}
						simpleTableBuilder2.Append(array4[0]);
						simpleTableBuilder2.Append("&nbsp;&nbsp;&nbsp;");
					}
				}
				return simpleTableBuilder2.GetHTMLString();
			}
			// Otherwise the stored value is shown through ConstantMultiFielsStringValue, with a
			// hidden copy unless in view-only mode.
			System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
			if (!this.IsViewOnlyMode())
			{
				stringBuilder.Append("<input type='hidden' name='");
				stringBuilder.Append(name);
				stringBuilder.Append("' value=\"");
				stringBuilder.Append(HttpUtility.HtmlEncode(this.ValueString(name)));
				stringBuilder.Append("\">");
			}
			stringBuilder.Append("&nbsp;");
			stringBuilder.Append(ConstantMultiFielsStringValue(TextList, this.ValueString(name)));
			stringBuilder.Append("&nbsp;");
			return stringBuilder.ToString();
		}
		/// <summary>
		/// Uses the stored text value as the selected string.
		/// </summary>
		public string ActiveMultiFielsCheckBoxField(bool showall, bool MultiLine, string name, string TextList, int start, string onchange)
		{
			return this.ActiveMultiFielsCheckBoxField(showall, MultiLine, name, TextList, this.ValueString(name), start, onchange);
		}
		/// <summary>
		/// Here each comma-separated entry is both the checkbox value and its label, with no '|'
		/// split. MultiLine puts a line break after each item. SelectedString is parsed once and
		/// used by both the edit and show-all views.
		/// </summary>
		public string ActiveMultiFielsCheckBoxField(bool showall, bool MultiLine, string name, string TextList, string SelectedString, int start, string onchange)
		{
			StringSearchList stringSearchList = new StringSearchList(SelectedString);
			if (this.IsEditMode())
			{
				string[] array = TextList.Split(new char[]
				{
					','
				});
				SimpleTableBuilder simpleTableBuilder = new SimpleTableBuilder(name, 100, null);
				simpleTableBuilder.Append("<input type='hidden' name='");
				simpleTableBuilder.Append(name);
				simpleTableBuilder.Append("' value=\"\">");
				for (int i = start; i < array.Length; i++)
				{
					if (!simpleTableBuilder.IsControlItem(array[i]))
					{
						simpleTableBuilder.StartNewItem();
						simpleTableBuilder.Append("<input type='checkbox' name='");
						simpleTableBuilder.Append(name);
						simpleTableBuilder.Append("' value=\"");
						simpleTableBuilder.Append(array[i]);
						simpleTableBuilder.Append("\"");
						if (stringSearchList.ItemExist(array[i]))
						{
							simpleTableBuilder.Append(" checked");
						}
						simpleTableBuilder.Append(" ");
						simpleTableBuilder.Append(onchange);
						simpleTableBuilder.Append(">&nbsp;");
						simpleTableBuilder.Append(array[i]);
						if (MultiLine)
						{
							simpleTableBuilder.Append("<br>\n");
						}
					}
				}
				return simpleTableBuilder.GetHTMLString();
			}
			if (showall)
			{
				string[] array2 = TextList.Split(new char[]
				{
					','
				});
				SimpleTableBuilder simpleTableBuilder2 = new SimpleTableBuilder(name, 100, null);
				bool flag = false;
				for (int j = 0; j < array2.Length; j++)
				{
					if (!simpleTableBuilder2.IsControlItem(array2[j]))
					{
						simpleTableBuilder2.StartNewItem();
						flag = false;
						if (stringSearchList.ItemExist(array2[j]))
						{
							flag = true;
						}
						if (flag)
						{
							simpleTableBuilder2.Append("<img border='0' src='images/Checkbox_s.gif'>&nbsp;");
						}
						else
						{
							simpleTableBuilder2.Append("<img border='0' src='images/Checkbox.gif'>&nbsp;");
						}
						simpleTableBuilder2.Append(array2[j]);
						if (MultiLine)
						{
							simpleTableBuilder2.Append("<br>\n");
						}
					}
				}
				return simpleTableBuilder2.GetHTMLString();
			}
			// The plain display shows SelectedString as given, encoded, and emits no hidden input,
			// even outside view-only mode.
			System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
			stringBuilder.Append("&nbsp;");
			stringBuilder.Append(HttpUtility.HtmlEncode(SelectedString));
			stringBuilder.Append("&nbsp;");
			return stringBuilder.ToString();
		}
		/// <summary>
		/// Chooses among six renderers. isnumber picks the Number or String variant. Edit mode
		/// gives radio buttons, showall gives the full list with the current choice marked, and
		/// otherwise only the current value's text is shown, each wrapped in spaces.
		/// </summary>
		public string ConstantMultiFielsRadioBoxField(bool isnumber, bool showall, string name, string TextList, int start, int count, string onchange)
		{
			if (this.IsEditMode())
			{
				if (isnumber)
				{
					return this.ConstantMultiFielsNumberRadioBox(name, TextList, start, count, onchange);
				}
				return this.ConstantMultiFielsStringRadioBox(name, TextList, start, count, onchange);
			}
			else
			{
				if (showall)
				{
					if (isnumber)
					{
						return "&nbsp;" + this.ConstantMultiFielsNumberRadioList(TextList, this.ValueString(name)) + "&nbsp;";
					}
					return "&nbsp;" + this.ConstantMultiFielsStringRadioList(TextList, this.ValueString(name)) + "&nbsp;";
				}
				else
				{
					if (isnumber)
					{
						return "&nbsp;" + ConstantMultiFielsNumberValue(TextList, this.ValueString(name)) + "&nbsp;";
					}
					return "&nbsp;" + ConstantMultiFielsStringValue(TextList, this.ValueString(name)) + "&nbsp;";
				}
			}
		}
	}
}
