/*
 * Renders form fields as raw HTML strings: radio groups, drop-down lists, checkboxes, money boxes
 * and date or date-time inputs. Many field methods branch on IsEditMode. In edit mode they emit an
 * editable control whose posted name carries a kind prefix ("_1" to "_6", with "_7" and "_8" on
 * hidden companions). Otherwise they show the current value as text, often with a hidden input
 * carrying it unless IsViewOnlyMode holds. Choice lists arrive as one comma-separated TextList in
 * one of three layouts: 'label|value' entries, flat label,value pairs, or bare strings. Values are
 * looked up by field name, and m_Styleless switches between class-based markup with Ajax date
 * pickers and older size-based markup.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.WebControls.WebParts;
using System.Web.Security;
using Remoting = System.Runtime.Remoting;

namespace MelraBex
{
    public partial class WebPageLib : System.Web.UI.Page
    {
        /// <summary>
        /// Builds a read-only radio display: each 'label|value' entry becomes an item showing a
        /// selected or unselected image, then its label. An entry is marked only when selected is
        /// non-empty, its value is neither "null" nor empty, and ConvertToFloat gives the same
        /// number as for selected. For example, "Low|1,High|2.0" with selected "2" marks High. With
        /// an empty selected nothing is marked, unlike ConstantMultiFielsNumberRadioBox.
        /// </summary>
        public string ConstantMultiFielsNumberRadioList(string TextList, string selected)
        {
            string[] strTemp = TextList.Split(',');
            // Passed a null name, unlike the radio-box builders, which receive the field name.
            var SpanList = new SimpleTableBuilder(null, 100, null);
            // Converted once outside the loop; each entry's value is converted and compared
            // against this number.
            double FSelect = ConvertToFloat(selected);
            bool check = false;

            for (int i = 0; i < strTemp.Length; i++)
            {
                // Entries flagged by IsControlItem are skipped before StartNewItem, so they
                // produce no item and no image.
                if (SpanList.IsControlItem(strTemp[i]))
                    continue;

                check = false;
                // An entry without '|' yields a one-element array. It is still shown with tmp[0]
                // as the label but can never be marked, because the tmp.Length > 1 test fails
                // first.
                string[] tmp = strTemp[i].Split(new char[] { '|' });
                // The short-circuit order matters: the length check guards tmp[1], and the "null"
                // and empty checks keep ConvertToFloat away from placeholder values.
                if (tmp.Length > 1 && selected.Length > 0 && tmp[1] != "null" && tmp[1].Length > 0 && ConvertToFloat(tmp[1]) == FSelect)
                {
                    check = true;
                }
                SpanList.StartNewItem();
                if (check)
                {
                    SpanList.Append("<img border='0' src='images/Readio_s.gif'>&nbsp;");
                }
                else
                {
                    SpanList.Append("<img border='0' src='images/Readio.gif'>&nbsp;");
                }

                SpanList.Append(tmp[0]);
                SpanList.Append("&nbsp;&nbsp;");
            }
            return SpanList.GetHTMLString();
        }

        /// <summary>
        /// String counterpart of ConstantMultiFielsNumberRadioList, with the same image-based
        /// display. An entry is marked only when its value after '|' equals selected exactly, case
        /// and whitespace included. Empty gets no special case, so an entry like "None|" is marked
        /// when selected is "".
        /// </summary>
        public string ConstantMultiFielsStringRadioList(string TextList, string selected)
        {
            string[] strTemp = TextList.Split(new char[] { ',' });
            SimpleTableBuilder SpanList = new SimpleTableBuilder(null, 100, null);
            bool check = false;

            for (int i = 0; i < strTemp.Length; i++)
            {
                if (SpanList.IsControlItem(strTemp[i]))
                    continue;

                check = false;
                string[] tmp = strTemp[i].Split(new char[] { '|' });
                if (tmp.Length > 1 && tmp[1] == selected)
                {
                    check = true;
                }

                SpanList.StartNewItem();
                if (check)
                {
                    SpanList.Append("<img border='0' src='images/Radio_s.gif'>&nbsp;");
                }
                else
                {
                    SpanList.Append("<img border='0' src='images/Radio.gif'>&nbsp;");
                }

                SpanList.Append(tmp[0]);
                SpanList.Append("&nbsp;&nbsp;");
            }
            return SpanList.GetHTMLString();
        }

        /// <summary>
        /// Emits a real radio group named name, with the checked button taken from
        /// ValueString(name). Entries must be 'label|value'; ones without '|' are skipped entirely.
        /// start is an index into the comma-split entries, so start 1 drops the first entry, and
        /// count limits how many buttons are written.
        /// </summary>
        public string ConstantMultiFielsStringRadioBox(string name, string TextList, int start, int count, string onchange)
        {
            string selected = ValueString(name);

            // A null list is treated as empty: "".Split(',') gives one empty entry, which is then
            // skipped, so no buttons are written.
            if (TextList == null)
                TextList = "";
            string[] strTemp = TextList.Split(',');
            SimpleTableBuilder SpanList = new SimpleTableBuilder(name, 100, null);
            for (int i = start; i < strTemp.Length; i++)
            {
                if (SpanList.IsControlItem(strTemp[i]))
                    continue;

                string[] tmp = strTemp[i].Split(new char[] { '|' });
                if (tmp.Length < 2)
                    continue;

                SpanList.StartNewItem();

                SpanList.Append("<input type='radio' name='");
                SpanList.Append(name);
                SpanList.Append("' value=\"");
                // The value is written between double quotes as given and the label after the tag
                // as given. onchange goes in as raw attribute text, so callers pass the whole
                // attribute, e.g. onChange="...".
                SpanList.Append(tmp[1]);
                SpanList.Append("\"");
                // Exact, case-sensitive string match against ValueString(name).
                if (tmp[1] == selected)
                    SpanList.Append(" checked");
                SpanList.Append(" ");
                SpanList.Append(onchange);
                SpanList.Append(">");
                SpanList.Append(tmp[0]);
                SpanList.Append("\n");
                // count <= 0 means no limit. With count 2, count becomes 1 after the first written
                // button and 0 after the second, and the loop stops. Skipped entries do not
                // decrement count, so it counts buttons, not entries.
                if (count > 0)
                {
                    count = count - 1;
                    if (count == 0)
                        break;
                }
            }
            return SpanList.GetHTMLString();
        }


        /// <summary>
        /// Numeric radio group laid out like ConstantMultiFielsStringRadioBox, but the checked
        /// state compares numbers. When the stored string is empty, the button whose value is
        /// "null" or empty is checked, so an unset field still shows a choice. Otherwise a button
        /// is checked when its converted value equals ValueFloat(name), so "2.0" matches a stored
        /// 2.
        /// </summary>
        public string ConstantMultiFielsNumberRadioBox(string name, string TextList, int start, int count, string onchange)
        {
            // Both forms are read: the string decides whether the field is empty, and the double
            // is the comparison target.
            string selected = ValueString(name);
            double val = ValueFloat(name);

            if (TextList == null)
                TextList = "";
            string[] strTemp = TextList.Split(',');
            SimpleTableBuilder SpanList = new SimpleTableBuilder(name, 100, null);
            for (int i = start; i < strTemp.Length; i++)
            {
                if (SpanList.IsControlItem(strTemp[i]))
                    continue;

                string[] tmp = strTemp[i].Split(new char[] { '|' });
                if (tmp.Length < 2)
                    continue;

                SpanList.StartNewItem();

                SpanList.Append("<input type='radio' name='");
                SpanList.Append(name);
                SpanList.Append("' value=\"");
                SpanList.Append(tmp[1]);
                SpanList.Append("\"");
                // If several entries carry an empty or "null" value, each of them gets checked
                // when the field is empty.
                if (selected.Length == 0)
                {
                    if (tmp[1] == "null" || tmp[1].Length == 0)
                        SpanList.Append(" checked");
                }
                else
                {
                    if (tmp[1] != "null" && tmp[1].Length > 0 && ConvertToFloat(tmp[1]) == val)
                        SpanList.Append(" checked");
                }
                SpanList.Append(" ");
                SpanList.Append(onchange);
                SpanList.Append(">");
                SpanList.Append(tmp[0]);
                SpanList.Append("\n");
                if (count > 0)
                {
                    count = count - 1;
                    if (count == 0)
                        break;
                }
            }
            return SpanList.GetHTMLString();

        }

        /// <summary>
        /// Radio field for lists of bare strings, where each entry is both the posted value and the
        /// label. In edit mode the match against ItemString(name) ignores case and surrounding
        /// whitespace, e.g. stored "Yes  " checks entry " yes". Outside edit mode, showall draws
        /// the whole list as images through ConstantFielsStringRadioList. Otherwise only the
        /// current text is shown, with a hidden input holding the value unless the page is
        /// view-only.
        /// </summary>
        public string ActiveFixedRadioBoxField(bool showall, string name, string TextList, int start, string onchange)
        {
            if (IsEditMode())
            {
                string selected = ItemString(name);
                // A null item becomes "", which matches only an entry that trims to empty.
                if (selected != null)
                    selected = selected.TrimEnd().ToLower();
                else
                    selected = "";

                string[] strTemp = TextList.Split(',');
                SimpleTableBuilder SpanList = new SimpleTableBuilder(name, 100, null);
                for (int i = start; i < strTemp.Length; i++)
                {
                    if (SpanList.IsControlItem(strTemp[i]))
                        continue;
                        SpanList.StartNewItem();
                        // Only this comparison copy is trimmed and lowered; the value and label
                        // below use the entry as written, so a space after a comma stays in the
                        // posted value.
                        string tempitem = strTemp[i].ToLower().Trim();
                        SpanList.Append("<input type='radio' name='");
                        SpanList.Append(name);
                        SpanList.Append("' value=\"");
                        SpanList.Append(strTemp[i]);
                        SpanList.Append("\"");
                        if (tempitem == selected)
                            SpanList.Append(" checked");
                        SpanList.Append(" ");
                        SpanList.Append(onchange);
                        SpanList.Append(">");
                        SpanList.Append(strTemp[i]);
                        SpanList.Append("\n");
                }
                return SpanList.GetHTMLString();
            }
            else
            {
                if (showall)
                {
                    StringBuilder strbuilder = new StringBuilder();
                    strbuilder.Append("&nbsp;");
                    // Matching here uses ValueString(name) and the exact comparison of
                    // ConstantFielsStringRadioList, not the case-insensitive match of the edit
                    // branch.
                    strbuilder.Append(ConstantFielsStringRadioList(TextList, ValueString(name)));
                    strbuilder.Append("&nbsp;");
                    return strbuilder.ToString();
                }
                else
                {
                    StringBuilder strbuilder = new StringBuilder();
                    if (IsViewOnlyMode() == false)
                    {
                        strbuilder.Append("<input type='hidden' name='");
                        strbuilder.Append(name);
                        strbuilder.Append("' value=\"");
                        // The hidden input carries ValueString(name) while the visible text is
                        // ItemString(name); both are HTML-encoded.
                        strbuilder.Append(HttpUtility.HtmlEncode(ValueString(name)));
                        strbuilder.Append("\">");
                    }
                    strbuilder.Append("&nbsp;");
                    strbuilder.Append(HttpUtility.HtmlEncode(ItemString(name)));
                    strbuilder.Append("&nbsp;");
                    return strbuilder.ToString();
                }
            }
        }

        /// <summary>
        /// Image-based display for bare-string lists: each entry is its own label and is marked
        /// when it equals selected exactly. ActiveFixedRadioBoxField uses it for its showall view.
        /// </summary>
        public string ConstantFielsStringRadioList(string TextList, string selected)
        {
            string[] strTemp = TextList.Split(',');
            SimpleTableBuilder SpanList = new SimpleTableBuilder(null, 100, null);
            bool check = false;

            for (int i = 0; i < strTemp.Length; i++)
            {
                if (SpanList.IsControlItem(strTemp[i]))
                    continue;

                check = false;
                if (strTemp[i] == selected)
                {
                    check = true;
                }

                SpanList.StartNewItem();
                if (check)
                {
                    SpanList.Append("<img border='0' src='images/Radio_s.gif'>&nbsp;");
                }
                else
                {
                    SpanList.Append("<img border='0' src='images/Radio.gif'>&nbsp;");
                }

                SpanList.Append(strTemp[i]);
                SpanList.Append("&nbsp;&nbsp;");
            }
            return SpanList.GetHTMLString();
        }

        /// <summary>
        /// Switch for 'label|value' lists. Edit mode renders a drop-down through the number or
        /// string list-box builder; otherwise only the label of the current value appears, padded
        /// with &amp;nbsp;. start and count apply only to the drop-down, while the read-only text
        /// searches the whole list.
        /// </summary>
        public string ConstantMultiFielsListBoxField(bool isnumber, string name, string TextList, int start, int count, string onchange)
        {
            if (IsEditMode())
            {
                if (isnumber)
                    return ConstantMultiFielsNumberListBox(name, TextList, start, count, onchange);
                else
                    return ConstantMultiFielsStringListBox(name, TextList, start, count, onchange);
            }
            else
            {
                if (isnumber)
                    return "&nbsp;" + ConstantMultiFielsNumberValue(TextList, ValueString(name)) + "&nbsp;";
                else
                    return "&nbsp;" + ConstantMultiFielsStringValue(TextList, ValueString(name)) + "&nbsp;";

            }
        }

        /// <summary>
        /// Drop-down for 'label|value' entries; the option whose value equals ValueString(name)
        /// exactly is selected. There is no IsControlItem filtering here, so every entry containing
        /// '|' becomes an option.
        /// </summary>
        public string ConstantMultiFielsStringListBox(string name, string TextList, int start, int count, string onchange)
        {
            string selected = ValueString(name);

            StringBuilder sb = new StringBuilder();
            sb.Append("<select name='");
            sb.Append(name);
            // onchange is spliced into the tag as raw attribute text; a null onchange adds
            // nothing, because string concatenation treats null as empty.
            sb.Append("' size='1' width='100' " + onchange + ">");

            if (TextList == null)
                TextList = "";
            string[] strTemp = TextList.Split(','); ;


            for (int i = start; i < strTemp.Length; i++)
            {
                string[] tmp = strTemp[i].Split(new char[] { '|' });
                if (tmp.Length < 2)
                    continue;
                sb.Append("<option value=\"");
                sb.Append(tmp[1]);
                sb.Append("\"");
                if (tmp[1] == selected)
                    sb.Append(" selected");
                sb.Append(">");
                sb.Append(tmp[0]);
                // Options are written without closing </option> tags, which HTML permits, each
                // followed by a newline.
                sb.Append("\n");
                // Same count rule as the radio boxes: count <= 0 lists every remaining entry from
                // start, and a positive count stops after that many options.
                if (count > 0)
                {
                    count = count - 1;
                    if (count == 0)
                        break;
                }
            }
            sb.Append("</select>");
            return sb.ToString();
        }

        /// <summary>
        /// Numeric drop-down with the selection rule of ConstantMultiFielsNumberRadioBox: an empty
        /// stored value selects the "null" or empty option, otherwise the option whose value
        /// converts to ValueFloat(name). Example: with "Any|null,One|1,Two|2", an empty field
        /// selects Any and a stored 2 selects Two.
        /// </summary>
        public string ConstantMultiFielsNumberListBox(string name, string TextList, int start, int count, string onchange)
        {
            string selected = ValueString(name);
            double val = ValueFloat(name);

            StringBuilder sb = new StringBuilder();
            sb.Append("<select name='");
            sb.Append(name);
            sb.Append("' size='1' width='100' " + onchange + ">");

            if (TextList == null)
                TextList = "";
            string[] strTemp = TextList.Split(','); ;

            for (int i = start; i < strTemp.Length; i++)
            {
                string[] tmp = strTemp[i].Split(new char[] { '|' });
                if (tmp.Length < 2)
                    continue;
                sb.Append("<option value=\"");
                sb.Append(tmp[1]);
                sb.Append("\"");
                if (selected.Length == 0)
                {
                    if (tmp[1] == "null" || tmp[1].Length == 0)
                        sb.Append(" selected");
                }
                else
                {
                    if (tmp[1] != "null" && tmp[1].Length > 0 && ConvertToFloat(tmp[1]) == val)
                        sb.Append(" selected");
                }
                sb.Append(">");
                sb.Append(tmp[0]);
                sb.Append("\n");
                if (count > 0)
                {
                    count = count - 1;
                    if (count == 0)
                        break;
                }
            }
            sb.Append("</select>");
            return sb.ToString();
        }

        /// <summary>
        /// Produces read-only text for a multi-value string field. Every entry whose value
        /// StringSearchList reports as present in selected contributes its label, and the labels
        /// are joined by ",&amp;nbsp;". The output follows TextList order, not the order in
        /// selected, and is empty when nothing matches. Being static, it uses no page state.
        /// </summary>
        public static string ConstantMultiFielsStringValue(string TextList, string selected)
        {
            string[] strTemp = TextList.Split(',');
            var sb = new StringBuilder();
            // Built once from selected; each entry's value is then tested against it.
            StringSearchList ssl = new StringSearchList(selected);
            for (int i = 0; i < strTemp.Length; i++)
            {
                var tmp = strTemp[i].Split( new char[] { '|' });
                if (tmp.Length < 2)
                    continue;

                if (ssl.ItemExist(tmp[1]))
                {
                    // The separator goes only before the second and later labels, so one match
                    // yields just "Red" and two yield "Red,&nbsp;Blue".
                    if (sb.Length > 0)
                        sb.Append(",&nbsp;");
                    sb.Append(tmp[0]);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Returns the label of the first entry whose value matches selected under the number rules
        /// of the numeric list boxes, or "" when none match. Example: with
        /// "None|null,Low|1,High|2", selected "" gives "None" and "2.00" gives "High".
        /// </summary>
        public static string ConstantMultiFielsNumberValue(string TextList, string selected)
        {
            double val = ConvertToFloat(selected);
            // Regex.Split with the pattern "," splits at each comma just as string.Split(',')
            // would, keeping empty pieces.
            string[] strTemp = Regex.Split(TextList, ",");
            foreach( var one in strTemp )
            {
                var tmp = one.Split(new char[] { '|' });
                if (tmp.Length < 2)
                    continue;
                if (selected.Length == 0)
                {
                    if (tmp[1] == "null" || tmp[1].Length == 0)
                        return tmp[0];
                }
                else
                {
                    if (tmp[1] != "null" && tmp[1].Length > 0 && ConvertToFloat(tmp[1]) == val)
                        return tmp[0];
                }
            }
            return "";
        }

        /// <summary>
        /// Field for flat 'label,value' pair lists of integer codes. Edit mode renders
        /// ConstantStatusListBox. Otherwise the label for ValueInt(name) comes from
        /// Utils.ConstantListName, preceded by a hidden input with the integer unless the page is
        /// view-only.
        /// </summary>
        public string ConstantStatusListBoxField(string name, string TextList, string onchange)
        {
            if (IsEditMode())
                return ConstantStatusListBox(name, TextList, onchange);
            else
            {
                StringBuilder strbuilder = new StringBuilder();
                if (IsViewOnlyMode() == false)
                {
                    strbuilder.Append("<input type='hidden' name='");
                    strbuilder.Append(name);
                    strbuilder.Append("' value=\"");
                    // Appended as an int, so the hidden value is the number from ValueInt rather
                    // than the raw stored text.
                    strbuilder.Append(ValueInt(name));
                    strbuilder.Append("\">");
                }
                strbuilder.Append("&nbsp;");
                strbuilder.Append(Utils.ConstantListName(TextList, ValueInt(name)));
                strbuilder.Append("&nbsp;");
                return strbuilder.ToString();
            }
        }

        /// <summary>
        /// Numeric counterpart: ConstantNumberListBox in edit mode, and ValueFloat(name) for both
        /// the hidden value and the label lookup.
        /// </summary>
        public string ConstantListBoxNumberField(string name, string TextList, int start, int count, string onchange)
        {
            if (IsEditMode())
                return ConstantNumberListBox(name, TextList, start, count, onchange);
            else
            {
                StringBuilder strbuilder = new StringBuilder();
                if (IsViewOnlyMode() == false)
                {
                    strbuilder.Append("<input type='hidden' name='");
                    strbuilder.Append(name);
                    strbuilder.Append("' value=\"");
                    // The double is appended with the current culture's default number formatting.
                    strbuilder.Append(ValueFloat(name));
                    strbuilder.Append("\">");
                }
                strbuilder.Append("&nbsp;");
                strbuilder.Append(Utils.ConstantListName(TextList, ValueFloat(name)));
                strbuilder.Append("&nbsp;");
                return strbuilder.ToString();
            }
        }

        /// <summary>
        /// Drop-down over flat pairs, where even indexes are labels and odd indexes are values:
        /// "Open,0,Closed,1" gives Open (0) and Closed (1). The loop runs Length / 2 times, so a
        /// trailing unpaired entry is ignored; "Open,0,Closed" yields only Open. Selection compares
        /// ConvertToInt16 of each value with ValueInt(name).
        /// </summary>
        public string ConstantStatusListBox(string name, string TextList, string onchange)
        {
            int selected = ValueInt(name);

            StringBuilder sb = new StringBuilder();
            sb.Append("<select name='");
            sb.Append(name);
            sb.Append("' size='1' width='100' " + onchange + ">");

            if (TextList == null)
                TextList = "";
            string[] strTemp = TextList.Split(',');

            // i counts pairs, so strTemp[i * 2] is the label and strTemp[i * 2 + 1] is the value.
            for (int i = 0; i < strTemp.Length / 2; i++)
            {
                sb.Append("<option value=\"");
                sb.Append(strTemp[i * 2 + 1]);
                sb.Append("\"");
                if (ConvertToInt16(strTemp[i * 2 + 1]) == selected)
                    sb.Append(" selected");
                sb.Append(">");
                sb.Append(strTemp[i * 2]);
                sb.Append("\n");
            }
            sb.Append("</select>");
            return sb.ToString();
        }

        /// <summary>
        /// Pair-based numeric drop-down like ConstantStatusListBox, but values are compared as
        /// doubles through ConvertToFloat against ValueFloat(name). start counts pairs, not raw
        /// entries: start 1 on "A,1,B,2,C,3" begins at B.
        /// </summary>
        public string ConstantNumberListBox(string name, string TextList, int start, int count, string onchange)
        {
            double selected = ValueFloat(name);

            StringBuilder sb = new StringBuilder();
            sb.Append("<select name='");
            sb.Append(name);
            sb.Append("' size='1' width='100' " + onchange + ">");
            if (TextList == null)
                TextList = "";
            string[] strTemp = TextList.Split(',');

            // With start 1 and count 1 on the list above, only B is written, since count reaches 0
            // after the first option.
            for (int i = start; i < strTemp.Length / 2; i++)
            {
                sb.Append("<option value=\"");
                sb.Append(strTemp[i * 2 + 1]);
                sb.Append("\"");
                if (ConvertToFloat(strTemp[i * 2 + 1]) == selected)
                    sb.Append(" selected");
                sb.Append(">");
                sb.Append(strTemp[i * 2]);
                sb.Append("\n");
                if (count > 0)
                {
                    count = count - 1;
                    if (count == 0)
                        break;
                }
            }
            sb.Append("</select>");
            return sb.ToString();
        }

        /// <summary>
        /// Takes selected from ItemString(name) and delegates to the six-argument overload.
        /// </summary>
        public string ConstantListBox(string name, string TextList, int start, int count, string onchange)
        {
            string selected = ItemString(name);
            return ConstantListBox(name, TextList, start, count, selected, onchange);

        }
        /// <summary>
        /// Pair-based drop-down with string values whose selection ignores case, so stored "open"
        /// selects value "OPEN". Unlike the other list builders, onchange here is script code, not
        /// attribute text: it is wrapped into onchange="..." and left out when null or empty. The
        /// markup starts with &amp;nbsp;.
        /// </summary>
        public string ConstantListBox(string name, string TextList, int start, int count, string selected, string onchange)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("&nbsp;<select name='");
            sb.Append(name);
            if (string.IsNullOrEmpty(onchange))
                sb.Append("' size='1' width='100'>");
            else 
                sb.AppendFormat("' size='1' width='100' onchange=\"{0}\">", onchange);

            if (TextList == null)
                TextList = "";
            string[] strTemp = TextList.Split(',');

            for (int i = start; i < strTemp.Length / 2; i++)
            {
                sb.Append("<option value=\"");
                sb.Append(strTemp[i * 2 + 1]);
                sb.Append("\"");
                // string.Compare with ignoreCase true returns 0 for a case-insensitive match; a
                // null selected never equals a non-null value.
                if (string.Compare(strTemp[i * 2 + 1], selected, true) == 0)
                    sb.Append(" selected");
                sb.Append(">");
                sb.Append(strTemp[i * 2]);
                sb.Append("\n");
                if (count > 0)
                {
                    count = count - 1;
                    if (count == 0)
                        break;
                }
            }
            sb.Append("</select>");
            return sb.ToString();
        }

        /// <summary>
        /// Bare-string drop-down whose selected value is ItemString(name). AutoPostBack attaches a
        /// fixed PostBack onChange attribute; otherwise null is passed, which adds no attribute.
        /// </summary>
        public string ConstantTextListBox(string name, string TextList, int start, int count, bool AutoPostBack)
        {
            string selected = ItemString(name);
            if (AutoPostBack)
                return ConstantTextListBox(name, TextList, start, count, selected, "onChange=\"javascript:PostBack(event, 488);\"");
            else
                return ConstantTextListBox(name, TextList, start, count, selected, null);


        }

        /// <summary>
        /// Same, with the caller's onchange attribute text passed through unchanged.
        /// </summary>
        public string ConstantTextListBox(string name, string TextList, int start, int count, string onchange)
        {
            string selected = ItemString(name);
            return ConstantTextListBox(name, TextList, start, count, selected, onchange);

        }

        /// <summary>
        /// Like the bool overload above, but with an explicit selected value.
        /// </summary>
        public string ConstantTextListBox(string name, string TextList, int start, int count, string selected, bool AutoPostBack)
        {
            if (AutoPostBack)
                return ConstantTextListBox(name, TextList, start, count, selected, "onChange=\"javascript:PostBack(event, 488);\"");
            else
                return ConstantTextListBox(name, TextList, start, count, selected, null);
        }

        /// <summary>
        /// Each entry is both option value and label, so "Red,Green" yields two options whose
        /// values are their own text, and selection ignores case. start indexes raw entries here,
        /// since entries are not paired.
        /// </summary>
        public string ConstantTextListBox(string name, string TextList, int start, int count, string selected, string onchange)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("&nbsp;<select name='");
            sb.Append(name);
            // Unlike in ConstantListBox, onchange is raw attribute text, which is why the bool
            // overloads pass a complete onChange="..." string.
            sb.Append("' size='1' width='100' " + onchange + ">");

            if (TextList == null)
                TextList = "";
            string[] strTemp = TextList.Split(',');

            for (int i = start; i < strTemp.Length; i++)
            {
                sb.Append("<option value=\"");
                sb.Append(strTemp[i]);
                sb.Append("\"");
                if (string.Compare(strTemp[i], selected, true) == 0)
                    sb.Append(" selected");
                sb.Append(">");
                sb.Append(strTemp[i]);
                sb.Append("\n");
                if (count > 0)
                {
                    count = count - 1;
                    if (count == 0)
                        break;
                }
            }
            sb.Append("</select>");
            return sb.ToString();
        }


        /// <summary>
        /// Shorthand passing no onchange.
        /// </summary>
        public string YesOrNoField(string name)
        {
            return YesOrNoField(name, null);
        }

        /// <summary>
        /// Edit mode renders the checkbox from OptionField; otherwise the text from YesOrNo(name),
        /// padded with &amp;nbsp;.
        /// </summary>
        public string YesOrNoField(string name, string onchange)
        {
            if (IsEditMode())
                return OptionField(name, onchange);
            else
            {
                StringBuilder strbuilder = new StringBuilder();
                strbuilder.Append("&nbsp;");
                strbuilder.Append(YesOrNo(name));
                strbuilder.Append("&nbsp;");
                return strbuilder.ToString();
            }
        }

        public string OptionField(string name)
        {
            return OptionField(name, null);
        }

        /// <summary>
        /// Checkbox for a flag field. GetCheckState(name) returns attribute text that is placed
        /// inside the tag, and a non-empty result also adds a hidden "_8"+name input with value 1.
        /// Browsers omit unchecked checkboxes from a post, so the "_2" box alone cannot show a
        /// cleared box, while the hidden input is posted either way. Outside edit mode the hidden
        /// input is kept unless view-only, and the state is shown through
        /// ShowItemCheck(IsItemChecked(name)).
        /// </summary>
        public string OptionField(string name, string onchange)
        {
            StringBuilder strbuilder = new StringBuilder();
            if (IsEditMode())
            {
                string check = GetCheckState(name);
                if (check.Length > 0)
                {
                    strbuilder.Append("<input type='hidden' name='_8");
                    strbuilder.Append(name);
                    strbuilder.Append("' value='1'>");
                }
                strbuilder.Append("&nbsp;<input type='checkbox' name='_2");
                strbuilder.Append(name);
                strbuilder.Append("' ");
                strbuilder.Append(check);
                strbuilder.Append(" ");
                strbuilder.Append(onchange);
                strbuilder.Append(" value='1'>&nbsp;");
            }
            else
            {
                if (IsViewOnlyMode() == false && GetCheckState(name).Length > 0)
                {
                    strbuilder.Append("<input type='hidden' name='_8");
                    strbuilder.Append(name);
                    strbuilder.Append("' value='1'>");
                }
                strbuilder.Append("&nbsp;");
                strbuilder.Append(ShowItemCheck(this.IsItemChecked(name)));
                strbuilder.Append("&nbsp;");
            }
            return strbuilder.ToString();
        }

        /// <summary>
        /// Renders an editable checkbox regardless of mode. Its checked attribute follows the check
        /// argument, but the hidden "_8" marker still follows GetCheckState(name), so the two can
        /// disagree.
        /// </summary>
        public string CheckBoxField(string name, bool check, string onchange)
        {
            StringBuilder strbuilder = new StringBuilder();
            if (GetCheckState(name).Length > 0)
            {
                strbuilder.Append("<input type='hidden' name='_8");
                strbuilder.Append(name);
                strbuilder.Append("' value='1'>");
            }

            strbuilder.Append("&nbsp;<input type='checkbox' name='_2");
            strbuilder.Append(name);
            strbuilder.Append("' ");
            if (check)
                strbuilder.Append(" checked ");
            strbuilder.Append(onchange);
            strbuilder.Append(" value='1'>&nbsp;");
            return strbuilder.ToString();
        }

        /// <summary>
        /// Edit mode defers to OptionField; otherwise only the CheckOrUncheck(name) text is
        /// written, without the hidden marker OptionField keeps outside edit mode.
        /// </summary>
        public string CheckBoxField(string name, string onchange)
        {
            if (IsEditMode())
                return OptionField(name, onchange);
            else
            {
                StringBuilder strbuilder = new StringBuilder();
                strbuilder.Append("&nbsp;");
                strbuilder.Append(CheckOrUncheck(name));
                strbuilder.Append("&nbsp;");
                return strbuilder.ToString();
            }
        }

        public string CheckBoxField(string name)
        {
            return CheckBoxField(name, null);
        }

        /// <summary>
        /// Writes a hidden "_7"+FieldName input holding the field's current text, HTML-encoded.
        /// CheckBoxBit does not write this input itself.
        /// </summary>
        public string InitCheckBoxBit(string FieldName)
        {
            StringBuilder strbuilder = new StringBuilder();
            strbuilder.Append("<input type='hidden' name='_7");
            strbuilder.Append(FieldName);
            strbuilder.Append("' value=\"");
            strbuilder.Append(HttpUtility.HtmlEncode(ItemString(FieldName)));
            strbuilder.Append("\">\n");
            return strbuilder.ToString();
        }

        /// <summary>
        /// Bit checkbox posted as "_6"+name, with GetBitState(name) supplying the checked attribute
        /// text and no hidden marker. Outside edit mode BitCheckOrUncheck(name) gives the text.
        /// </summary>
        public string CheckBoxBit(string name)
        {
            StringBuilder strbuilder = new StringBuilder();
            if (IsEditMode())
            {
                string check = GetBitState(name);
                strbuilder.Append("&nbsp;<input type='checkbox' name='_6");
                strbuilder.Append(name);
                strbuilder.Append("'");
                // The state text follows the closing quote with no space added, so any non-empty
                // text needs its own leading space to form a separate attribute.
                strbuilder.Append(check);
                strbuilder.Append(" value='1'>&nbsp;");
            }
            else
            {
                strbuilder.Append("&nbsp;");
                strbuilder.Append(BitCheckOrUncheck(name));
                strbuilder.Append("&nbsp;");
            }
            return strbuilder.ToString();
        }

        /// <summary>
        /// Integer checkbox posted as "_1"+name. GetCheckState is read once up front and drives
        /// both the checked attribute and the "_8" marker in both modes. Outside edit mode the
        /// CheckOrUncheck text has no leading &amp;nbsp;, unlike most fields here.
        /// </summary>
        public string CheckBoxIntField(string name)
        {
            StringBuilder sb = new StringBuilder();
            string check = GetCheckState(name);

            if (IsEditMode())
            {
                if( check.Length > 0 )
                {
                    sb.Append("<input type='hidden' name='_8");
                    sb.Append(name);
                    sb.Append("' value='1'>");
                }
                sb.Append("&nbsp;<input type='checkbox' name='_1");
                sb.Append(name);
                sb.Append("' ");
                sb.Append(check);
                sb.Append(" value='1'>&nbsp;");
            }
            else
            {
                if (IsViewOnlyMode() == false && check.Length > 0)
                {
                    sb.Append("<input type='hidden' name='_8");
                    sb.Append(name);
                    sb.Append("' value='1'>");
                }
                sb.Append(CheckOrUncheck(name));
                sb.Append("&nbsp;");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Money field whose value comes from the caller rather than the page. In styleless edit
        /// mode the class is "input" plus txtlen * 10, so txtlen 12 gives 'input120'; the id is the
        /// bare name and the posted name is "_5"+name. Outside edit mode the value is shown as text
        /// and, unless view-only, also kept in a hidden "_5" input.
        /// </summary>
        public string MoneyField(string name, double val, int txtlen)
        {
            StringBuilder strbuilder = new StringBuilder();
            if (IsEditMode())
            {
                if (m_Styleless)
                    strbuilder.AppendFormat("<input type='text' class='input{0}{3}' id='{1}' name='_5{1}' value='{2}'{3}>", txtlen * 10, name, val.ToString(FormDataList.MONEYFORMAT), InputReadOnly ? " readonly" : "" );
                else
                {
                    strbuilder.Append("&nbsp;<input type='text' size='");
                    strbuilder.Append(txtlen.ToString());
                    strbuilder.Append("' name='_5");
                    strbuilder.Append(name);
                    strbuilder.Append("' value='");
                    // Every branch formats with FormDataList.MONEYFORMAT, so the edit box, hidden
                    // value and text all show the same rendering.
                    strbuilder.Append(val.ToString(FormDataList.MONEYFORMAT));
                    strbuilder.Append("'>&nbsp;");
                }
            }
            else
            {
                if (IsViewOnlyMode() == false)
                {
                    strbuilder.Append("<input type='hidden' name='_5");
                    strbuilder.Append(name);
                    strbuilder.Append("' value='");
                    strbuilder.Append(val.ToString(FormDataList.MONEYFORMAT));
                    strbuilder.Append("'>");
                }
                strbuilder.Append("&nbsp;");
                strbuilder.Append(val.ToString(FormDataList.MONEYFORMAT));
                strbuilder.Append("&nbsp;");
            }
            return strbuilder.ToString();
        }

        /// <summary>
        /// Shorthand without auto post-back.
        /// </summary>
        public string MoneyField(string name, int txtlen)
        {
            return MoneyField(name, txtlen, false);
        }

        /// <summary>
        /// Reads the value through ValueFloat(name). Only the styleless branch honours
        /// AutoPostBack, attaching a fixed PostBack handler, and in that case InputReadOnly is not
        /// applied. The older markup always carries an id and ignores AutoPostBack.
        /// </summary>
        public string MoneyField(string name, int txtlen, bool AutoPostBack)
        {
            double val = ValueFloat(name);
            StringBuilder strbuilder = new StringBuilder();
            if (IsEditMode())
            {
                if (m_Styleless)
                {
                    if (AutoPostBack)
                        strbuilder.AppendFormat("<input type='text' class='input{0}' id='{1}' name='_5{1}' value='{2}' onChange ='javascript:PostBack(event, 482);'>", txtlen * 10, name, val.ToString(FormDataList.MONEYFORMAT));
                    else
                        strbuilder.AppendFormat("<input type='text' class='input{0}{3}' id='{1}' name='_5{1}' value='{2}'{3}>", txtlen * 10, name, val.ToString(FormDataList.MONEYFORMAT), InputReadOnly ? " readonly" : "");
                }
                else
                {
                    strbuilder.Append("&nbsp;<input type='text' size='");
                    strbuilder.Append(txtlen.ToString());
                    strbuilder.Append("' id='");
                    strbuilder.Append(name);
                    strbuilder.Append("' name='_5");
                    strbuilder.Append(name);
                    strbuilder.Append("' value='");
                    strbuilder.Append(val.ToString(FormDataList.MONEYFORMAT));
                    strbuilder.Append("'>&nbsp;");
                }
            }
            else
            {
                if (IsViewOnlyMode() == false)
                {
                    strbuilder.Append("<input type='hidden' name='_5");
                    strbuilder.Append(name);
                    strbuilder.Append("' value='");
                    strbuilder.Append(val.ToString(FormDataList.MONEYFORMAT));
                    strbuilder.Append("'>");
                }
                strbuilder.Append("&nbsp;");
                strbuilder.Append(val.ToString(FormDataList.MONEYFORMAT));
                strbuilder.Append("&nbsp;");
            }
            return strbuilder.ToString();
        }

        // With Onchange Event.
        public string MoneyField(string name, int txtlen, string onchange)
        {
            string val =  Convert.ToDouble(CheckNumerical(ItemString(name))).ToString(FormDataList.MONEYFORMAT);
            // The builder starts with &nbsp;, so every branch's output begins with it.
            StringBuilder strbuilder = new StringBuilder("&nbsp;");
            if (IsEditMode())
            {
                // The styleless box shows the raw item text, HTML-encoded, rather than the
                // formatted val. onchange goes in as attribute text, and {4} adds " readonly" to
                // both the class and the attributes when InputReadOnly is set.
                if (m_Styleless)
                    strbuilder.AppendFormat("<input type='text' class='input{0}{4}' id='{1}' name='_5{1}' value='{2}' {3}{4}>", txtlen * 10, name, HttpUtility.HtmlEncode(ItemString(name)), onchange, InputReadOnly ? " readonly" : "" );
                else
                {
                    strbuilder.Append("<input type='text' size='");
                    strbuilder.Append(txtlen.ToString());
                    // maxlength equals size here, so typed input is capped at txtlen characters.
                    strbuilder.Append("' maxlength='");
                    strbuilder.Append(txtlen.ToString());
                    strbuilder.Append("' id='");
                    strbuilder.Append(name);
                    strbuilder.Append("' name='_5");
                    strbuilder.Append(name);
                    strbuilder.Append("' value=\"");
                    strbuilder.Append(val);
                    strbuilder.Append("\" ");
                    strbuilder.Append(onchange);
                    strbuilder.Append(">&nbsp;");
                }
            }
            else
            {
                if (IsViewOnlyMode() == false)
                {
                    strbuilder.Append("<input type='hidden' name='_5");
                    strbuilder.Append(name);
                    strbuilder.Append("' value=\"");
                    strbuilder.Append(val);
                    strbuilder.Append("\">");
                }
                strbuilder.Append(val);
                strbuilder.Append("&nbsp;");
            }
            return strbuilder.ToString();
        }

        /// <summary>
        /// Delegates with the date-time stored for name.
        /// </summary>
        public string DateTimeField(string name, int txtlen)
        {
            return DateTimeField(name, ValueDateTime(name), txtlen);
        }

        /// <summary>
        /// Date-time text box posted as "_4"+name, with the id set to the bare name.
        /// FormDataList.INVALIDDATETIME renders as empty text; other values use the DATETIMEFORMAT
        /// label from ConstLabel. Outside edit mode the text is shown and, unless view-only, kept
        /// in a hidden "_4" input. m_Styleless is not consulted.
        /// </summary>
        public string DateTimeField(string name, DateTime dt, int txtlen)
        {
            string temp = "";
            if (dt != FormDataList.INVALIDDATETIME)
                temp = dt.ToString(ConstLabel.GetLabel(ConstLabel.LABEL.DATETIMEFORMAT));
            StringBuilder strbuilder = new StringBuilder("&nbsp;");
            if (IsEditMode())
            {
                strbuilder.Append("<input type='text' size='");
                strbuilder.Append(txtlen.ToString());
                strbuilder.Append("' maxlength='");
                strbuilder.Append(txtlen.ToString());
                strbuilder.Append("' id='");
                strbuilder.Append(name);
                strbuilder.Append("' name='_4");
                strbuilder.Append(name);
                strbuilder.Append("' value=\"");
                strbuilder.Append(temp);
                strbuilder.Append("\">&nbsp;");
            }
            else
            {
                if (IsViewOnlyMode() == false)
                {
                    strbuilder.Append("<input type='hidden' name='_4");
                    strbuilder.Append(name);
                    strbuilder.Append("' value='");
                    strbuilder.Append(temp);
                    strbuilder.Append("'>");
                }
                strbuilder.Append(temp);
                strbuilder.Append("&nbsp;");
            }
            return strbuilder.ToString();
        }

        /// <summary>
        /// Date-time field with a picker. In styleless mode a DATEPICKER Ajax command is registered
        /// for "_4"+name, the same string the input uses as name and id, and onchange is unused.
        /// Outside edit mode only the bare text is returned, with no padding or hidden input. The
        /// older markup adds a calendar link calling ShowDateTimeCalendar with "_4" plus the
        /// URL-encoded name.
        /// </summary>
        public string DateTimeSelectField(string name, int txtlen, string onchange)
        {
            DateTime dt = ValueDateTime(name);
            string temp = "";
            if (dt != FormDataList.INVALIDDATETIME)
                temp = dt.ToString(ConstLabel.GetLabel(ConstLabel.LABEL.DATETIMEFORMAT));

            if (m_Styleless)
            {
                if (IsEditMode())
                {
                    AjaxContent.FormatAjaxCmd("DATEPICKER", "_4" + name );
                    return string.Format("<input type='text' class='input{0}' name='_4{1}' id='_4{1}' value='{2}'>", txtlen * 10, name, temp);
                }
                else
                    return temp;
            }
            else
            {
                if (IsEditMode())
                {
                    StringBuilder strbuilder = new StringBuilder("&nbsp;<input type='text' size='");
                    strbuilder.Append(txtlen.ToString());
                    strbuilder.Append("' id='");
                    strbuilder.Append(name);
                    strbuilder.Append("' name='_4");
                    strbuilder.Append(name);
                    strbuilder.Append("' value=\"");
                    strbuilder.Append(temp);
                    strbuilder.Append("\" ");
                    strbuilder.Append(onchange);
                    strbuilder.Append(">&nbsp;");
                    strbuilder.Append("<a href='javascript:;' onclick='ShowDateTimeCalendar(\"_4");
                    strbuilder.Append(HttpUtility.UrlEncode(name));
                    strbuilder.Append("\");'>");
                    strbuilder.Append("<img border=0 src='images/Calendar.jpg'>");
                    strbuilder.Append("</a>&nbsp;");
                    return strbuilder.ToString();
                }
                else
                    return "&nbsp;" + temp + "&nbsp;";
            }
        }

        /// <summary>
        /// Styleless date input with a caller-chosen CSS class and a given value. Both
        /// INVALIDDATETIME and DATE1900_01_01 render as an empty box; other dates use the
        /// DATETIMEEDITFMT label rather than DATETIMEFORMAT. When m_Styleless is off, the method
        /// returns "" in every mode.
        /// </summary>
        public string DateField(string name, string ClassName, DateTime dt)
        {
            string temp = "";
            if (dt != FormDataList.INVALIDDATETIME && dt != FormDataList.DATE1900_01_01)
                temp = dt.ToString(ConstLabel.GetLabel(ConstLabel.LABEL.DATETIMEEDITFMT));
            if (m_Styleless)
            {
                if (IsEditMode())
                {
                    // The picker target "_3"+name is the same string the input uses as both name
                    // and id.
                    AjaxContent.FormatAjaxCmd("DATEPICKER", "_3" + name);
                    return string.Format("<input type='text' class='{0}' name='_3{1}' id='_3{1}' value='{2}'>", ClassName, name, temp);
                }
                else
                    return temp;
            }
            return "";
        }

        /// <summary>
        /// Like the class-based overload but with the fixed class input80. AutoPostBack chooses the
        /// DATEPICKERAUTOPOST command instead of DATEPICKER for the same "_3" target. Without
        /// m_Styleless it returns "".
        /// </summary>
        public string DateField(string name, DateTime dt, bool AutoPostBack)
        {
            string temp = "";
            if (dt != FormDataList.INVALIDDATETIME && dt != FormDataList.DATE1900_01_01)
                temp = dt.ToString(ConstLabel.GetLabel(ConstLabel.LABEL.DATETIMEEDITFMT));
            if (m_Styleless)
            {
                if (IsEditMode())
                {
                    if( AutoPostBack )
                        AjaxContent.FormatAjaxCmd("DATEPICKERAUTOPOST", "_3" + name);
                    else
                        AjaxContent.FormatAjaxCmd("DATEPICKER", "_3" + name);

                    return string.Format("<input type='text' class='input80' name='_3{0}' id='_3{0}' value='{1}'>", name, temp);
                }
                else
                    return temp;
            }
            return "";
        }

        /// <summary>
        /// Date field reading ValueDateTime(name); styleless mode matches the other overloads, with
        /// class "input" plus txtlen * 10. The older markup sets m_bCalendarScript in edit mode. A
        /// calendar link with a HomeURL-prefixed image is added only when UsingNewVersion is set.
        /// Outside edit mode the text is padded with &amp;nbsp; and no hidden input is written.
        /// </summary>
        public string DateField(string name, int txtlen)
        {
            string temp = "";
            DateTime dt = ValueDateTime(name);
            if (dt != FormDataList.INVALIDDATETIME && dt != FormDataList.DATE1900_01_01)
                temp = dt.ToString(ConstLabel.GetLabel(ConstLabel.LABEL.DATETIMEEDITFMT));

            if (m_Styleless)
            {
                if (IsEditMode())
                {
                    AjaxContent.FormatAjaxCmd("DATEPICKER", "_3" + name);
                    return string.Format("<input type='text' class='input{0}' name='_3{1}' id='_3{1}' value='{2}'>", txtlen * 10, name, temp);
                }
                else
                    return temp;
            }
            if (IsEditMode())
            {
                m_bCalendarScript = true;
                StringBuilder strbuilder = new StringBuilder("&nbsp;<input type='text' size='");
                strbuilder.Append(txtlen.ToString());
                strbuilder.Append("' id='");
                strbuilder.Append(name);
                strbuilder.Append("' name='_3");
                strbuilder.Append(name);
                strbuilder.Append("' value='");
                strbuilder.Append(temp);
                strbuilder.Append("'>&nbsp;");
                if (UsingNewVersion)
                {
                    // OpenCalendar receives forms[0]._3 plus name, which is the input named
                    // "_3"+name in the page's first form; the id of that input is the bare name.
                    strbuilder.Append("<a href='javascript:;' onclick='OpenCalendar(forms[0]._3");
                    strbuilder.Append(name);
                    strbuilder.Append(");'>");
                    strbuilder.Append("<img border=0 src='");
                    strbuilder.Append( HomeURL );
                    strbuilder.Append("images/Calendar.jpg'>");
                    strbuilder.Append("</a>&nbsp;");
                }
                return strbuilder.ToString();
            }
            else
                return "&nbsp;" + temp + "&nbsp;";
        }

        /// <summary>
        /// Date field for a given value with no IsEditMode check: both branches return an editable
        /// input, and the styleless branch registers the DATEPICKER command on every call. The
        /// older markup uses size 12, sets m_bCalendarScript, and adds the calendar link only under
        /// UsingNewVersion.
        /// </summary>
        public string DateField(string name, DateTime dt)
        {
            string temp = "";
            if (dt != FormDataList.INVALIDDATETIME && dt != FormDataList.DATE1900_01_01)
                temp = dt.ToString(ConstLabel.GetLabel(ConstLabel.LABEL.DATETIMEEDITFMT));
            if (m_Styleless)
            {
                AjaxContent.FormatAjaxCmd("DATEPICKER", "_3" + name);
                return string.Format("<input type='text' class='input80' name='_3{0}' id='_3{0}' value='{1}'>", name, temp);
            }
            else
            {
                m_bCalendarScript = true;
                StringBuilder strbuilder = new StringBuilder("&nbsp;<input type='text' size='12' name='_3");
                strbuilder.Append(name);
                strbuilder.Append("' id='");
                strbuilder.Append(name);
                strbuilder.Append("' value='");
                strbuilder.Append(temp);
                strbuilder.Append("'>&nbsp;");
                if (UsingNewVersion)
                {
                    strbuilder.Append("<a href='javascript:;' onclick='OpenCalendar(forms[0]._3");
                    strbuilder.Append(name);
                    strbuilder.Append(");'>");
                    strbuilder.Append("<img border=0 src='");
                    strbuilder.Append( HomeURL );
                    strbuilder.Append("images/Calendar.jpg'>");
                    strbuilder.Append("</a>&nbsp;");
                }
                return strbuilder.ToString();
            }
        }
    }

}
