/*
 * Supplies shared helpers for a web page base class: display-width trimming, user flag toggling,
 * hour-offset time conversion, thin wrappers over the page's m_QueryRS record set, SQL text
 * builders for neighbour navigation, deletes and saves, request parameter readers, a markup
 * formatter and a browser check cached in the session. Field reads and seeding calls go through
 * m_QueryRS, and the SQL built here runs through ActiveUserList.m_Application. Most write paths
 * test DataProcessorsBase.SYSFLAG_DISABLESAVE first and skip the database when it is set, though
 * the deletes and saves differ in what they return then. Request readers look in the query string
 * first and fall back to the posted form. Virtual members return fixed defaults that derived pages
 * may override, and SaveForm, InsertRecord and FormatMessage consult them.
 */
using System;
using System.Linq;
using System.Text;
using System.Web.UI.HtmlControls;
using System.IO;
using System.Web;
using System.Text.RegularExpressions;

namespace MelraBex
{
    public partial class WebPageLib : System.Web.UI.Page
    {
        /// <summary>
        /// Returns strLine unchanged when it has at most maxlen characters, otherwise the first
        /// maxlen characters plus "...", e.g. "abcdef" with 4 gives "abcd...". A null strLine or a
        /// negative maxlen throws.
        /// </summary>
        public string MaxDisplayLen(string strLine, int maxlen)
        {
            if (maxlen >= strLine.Length)
            {
                return strLine;
            }
            return strLine.Substring(0, maxlen) + "...";
        }

        /// <summary>
        /// Trims strLine to a width budget of maxlen units, where a character below 126 costs 1,
        /// any other character costs 2, and a short &lt;...&gt; or {...} run costs 2 as a whole.
        /// The result is the prefix up to the point where the budget went below zero.
        /// </summary>
        public string GetDisplayTitle(string strLine, int maxlen)
        {
            try
            {
                // Even at 2 units per character a string shorter than half the budget fits, so it
                // is returned uncut, e.g. maxlen 20 and length 9 since 10 > 9.
                if (maxlen / 2 > strLine.Length)
                {
                    return strLine;
                }
                int off = 0;
                // Stops once the budget is negative, leaving off one past the character that
                // overspent it. Trace: "abcdefgh" with maxlen 3 spends a→2, b→1, c→0, d→-1, so off
                // is 4 and the result is "abcd".
                while (maxlen >= 0 && off < strLine.Length)
                {
                    if (strLine[off] == '<')
                    {
                        int s = off;
                        int len = 0;
                        // Leaves off on the '>' (or at the end); the off++ after the branches then
                        // steps past it, and len counts the characters from '<' up to the '>'.
                        while (off < strLine.Length && strLine[off] != '>')
                        {
                            len++;
                            off++;
                        }
                        // A run over 120 characters is treated as a cut point: off becomes s-1 and
                        // the loop ends, so the result is the first s-1 characters, ending one
                        // character before the '<'.
                        if (len > 120)
                        {
                            off = s - 1;
                            break;
                        }
                        // A tag short enough to keep costs a flat 2 units however many characters
                        // it spans.
                        maxlen -= 2;
                    }
                    else if (strLine[off] == '{')
                    {
                        int s = off;
                        int len = 0;
                        while (off < strLine.Length && strLine[off] != '}')
                        {
                            len++;
                            off++;
                        }
                        // Same cut rule as for tags but with a 20-character limit for {...} runs.
                        if (len > 20)
                        {
                            off = s - 1;
                            break;
                        }
                        maxlen -= 2;
                    }
                    else if (strLine[off] < 126)
                    {
                        maxlen -= 1;
                    }
                    else
                    {
                        maxlen -= 2;
                    }
                    off++;
                }
                // off is -1 only when an over-long tag or brace run starts at index 0; clamping
                // gives an empty result.
                if (off < 0)
                {
                    off = 0;
                }
                // The budget was never overspent before the end, so the whole string fits.
                if (off >= strLine.Length)
                {
                    return strLine;
                }
                return strLine.Substring(0, off);
            }
            catch (Exception ex)
            {
                // A null strLine throws at the first length check; it is passed to DumpError and
                // the input (null) is returned.
                DumpError(ex);
            }
            return strLine;
        }

        public bool IsAlumniSite()
        {
            return ActiveUserList.SYSFLAG_ALUMNISITE;
        }

        public bool IsChinese()
        {
            return ActiveUserList.SYSFLAG_CHINESE;
        }

        public bool IsUserFlageOn(int flage)
        {
            return m_CurrentUser.IsUserFlageOn(flage);
        }

        /// <summary>
        /// Toggles rather than sets: when IsUserFlageOn reports flage on, its bits are cleared from
        /// m_UserFlage, otherwise they are ORed in.
        /// </summary>
        public void SetUserFlage(int flage)
        {
            if (IsUserFlageOn(flage))
            {
                m_CurrentUser.m_UserFlage &= ~flage;
            }
            else
            {
                m_CurrentUser.m_UserFlage |= flage;
            }
        }

        /// <summary>
        /// Counts unit per character, doubled for characters above 128; e.g. two ASCII letters plus
        /// one CJK character with unit 6 gives 6 + 6 + 12 = 24. Null gives 0.
        /// </summary>
        public static int GetStringDisplayLength(string text, int unit)
        {
            if (text == null)
            {
                return 0;
            }
            int len = 0;
            for (int i = 0; i < text.Length; ++i)
            {
                if (text[i] > 128)
                {
                    len += unit * 2;
                }
                else
                {
                    len += unit;
                }
            }
            return len; ;
        }

        /// <summary>
        /// Shifts dt by TimeDiff hours; -100 means no shift and offsets of 3 or less are applied as
        /// given. Larger offsets lose an hour when the server's local zone treats dt as daylight
        /// saving time, and 18 gains one otherwise. Because the daylight check comes first, 18 in
        /// daylight time gives +17 and outside it gives +19; 13 gives +12 or +13.
        /// </summary>
        public DateTime LocalDateTime(DateTime dt, int TimeDiff)
        {
            if (TimeDiff == -100)
            {
                return dt;
            }
            if (TimeDiff <= 3)
            {
                return dt.AddHours(TimeDiff);
            }
            if (TimeZone.CurrentTimeZone.IsDaylightSavingTime(dt))
            {
                return dt.AddHours(TimeDiff - 1);
            }
            if (TimeDiff == 18)
            {
                return dt.AddHours(TimeDiff + 1);
            }
            return dt.AddHours(TimeDiff);
        }

        /// <summary>
        /// Applies LocalDateTime with the application's m_SecondLocation as the hour offset, so the
        /// -100 and daylight rules above hold here too.
        /// </summary>
        public DateTime ChinaDateTime(DateTime dt)
        {
            return LocalDateTime(dt, ActiveUserList.m_Application.m_SecondLocation);
        }

        public virtual bool IsRecordLocked()
        {
            return false;
        }

        /// <summary>
        /// Without PageModuleInfo only RecordID 0 counts as new, so a negative RecordID is neither
        /// new nor open (HasRecorcdOpen needs a positive id). With PageModuleInfo the answer comes
        /// from CurrentModuleData.ModuleHasData instead.
        /// </summary>
        public virtual bool IsRecordBranknew()
        {
            if (PageModuleInfo == null)
            {
                return RecordID == 0;
            }
            return CurrentModuleData.ModuleHasData ==false;

        }

        public virtual bool HasRecorcdOpen()
        {
            return RecordID > 0;
        }

        public virtual bool IsTestGroup()
        {
            return false;
        }

        public virtual bool IsSystemManager()
        {
            return false;
        }

        /// <summary>
        /// Case-insensitive comparison against JobName; string.Compare treats two null strings as
        /// equal.
        /// </summary>
        public bool IsJob(string job)
        {
            return (string.Compare(JobName, job, true) == 0);
        }

        /// <summary>
        /// The record set that every Value*, Item* and BuildList* member below reads or fills.
        /// </summary>
        public PageDataSet QueryRS
        {
            get
            {
                return m_QueryRS;
            }
        }

        /// <summary>
        /// Both query openers hand their arguments straight to m_QueryRS; only CloseQuery checks it
        /// for null.
        /// </summary>
        public bool OpenQueryFormat(string msgfmt, params object[] msgval)
        {
            return m_QueryRS.OpenQueryFormat(msgfmt, msgval);
        }

        public bool OpenQuery(string query, int off)
        {
            return m_QueryRS.OpenQuery(query, off);
        }

        public void CloseQuery()
        {
            if (m_QueryRS != null)
            {
                m_QueryRS.CloseQuery();
            }
        }

        /// <summary>
        /// The typed readers below pass the field name through unchanged, so conversion and
        /// missing-field behaviour are whatever m_QueryRS defines.
        /// </summary>
        public DateTime ValueDateTime(string name)
        {
            return m_QueryRS.ValueDateTime(name);
        }

        public bool ValueBool(string name)
        {
            return m_QueryRS.ValueBool(name);
        }

        public int ValueInt(string name)
        {
            return m_QueryRS.ValueInt(name);
        }

        public long ValueLong(string name)
        {
            return m_QueryRS.ValueLong(name);
        }

        public string MoneyString(string name)
        {
            return m_QueryRS.ItemMoneyString(name);
        }

        public double ValueFloat(string name)
        {
            return m_QueryRS.ValueFloat(name);
        }

        public decimal ValueDecimal(string name)
        {
            return m_QueryRS.ValueDecimal(name);
        }

        public string ValueString(string name)
        {
            return m_QueryRS.ValueString(name);
        }

        public bool ItemExist(string name)
        {
            return m_QueryRS.ItemExist(name);
        }

        public bool ItemExistButEmpty(string name)
        {
            return m_QueryRS.ItemExistButEmpty(name);
        }

        public string ItemDateTimeString(string name)
        {
            return m_QueryRS.ItemDateTimeString(name);
        }

        public string ItemDateString(string name)
        {
            return m_QueryRS.ItemDateString(name);
        }

        public string ItemString(string name)
        {
            return m_QueryRS.ItemString(name);
        }

        /// <summary>
        /// The leading space lets the result be placed directly after other attributes inside an
        /// input tag; an unchecked item yields an empty string.
        /// </summary>
        public string GetCheckState(string name)
        {
            if (IsItemChecked(name))
            {
                return " checked";
            }
            return "";
        }

        /// <summary>
        /// Unlike GetCheckState this asks m_QueryRS.BitValue instead of interpreting the item's
        /// text.
        /// </summary>
        public string GetBitState(string name)
        {
            if (m_QueryRS.BitValue(name))
            {
                return " checked";
            }
            return "";
        }

        /// <summary>
        /// Lower-cases the item text, then counts it as checked when ConvertToInt16 reads it as
        /// positive or it equals one of true, 1, y, yes or on, so "YES" and "On" are checked while
        /// "no" and "" are not.
        /// </summary>
        public bool IsItemChecked(string name)
        {
            string s = ItemString(name).ToLower();
            if (ConvertToInt16(s) > 0)
            {
                return true;
            }
            if (s == "true" || s == "1" || s == "y" || s == "yes" || s == "on")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same rules as the overload above, applied to an explicit FormDataList instead of
        /// m_QueryRS.
        /// </summary>
        public bool IsItemChecked(FormDataList dbObj, string name)
        {
            string s = dbObj.ItemString(name).ToLower();
            if (ConvertToInt16(s) > 0)
            {
                return true;
            }
            if (s == "true" || s == "1" || s == "y" || s == "yes" || s == "on")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Adds only when the name is absent, so an existing value is never overwritten and the
        /// first value supplied wins.
        /// </summary>
        public void BuildList(string name, string val)
        {
            if (!m_QueryRS.ItemExist(name))
            {
                m_QueryRS.AddItem(name, val);
            }
        }

        /// <summary>
        /// The value is read and cast before the existence check, so this throws when DBObject
        /// returns null or something other than a boxed DateTime even if the item already exists.
        /// </summary>
        public void BuildListDateTime(string name)
        {
            DateTime dt = (DateTime)m_QueryRS.DBObject(name);
            BuildListDateTime(name, dt);
        }

        public void BuildListDateTime(string name, DateTime dt)
        {
            if (!m_QueryRS.ItemExist(name))
            {
                m_QueryRS.AddItem(name, dt);
            }
        }

        /// <summary>
        /// Seeds name with m_QueryRS's own current text for it; because BuildList adds only when
        /// absent, this has an effect only when ItemExist is false.
        /// </summary>
        public void BuildList(string name)
        {
            BuildList(name, m_QueryRS.ItemString(name));
        }

        /// <summary>
        /// The unboxing cast requires a boxed double exactly; a boxed decimal or float throws
        /// InvalidCastException. The cast runs only when the item is absent.
        /// </summary>
        public void BuildListMoney(string name)
        {
            if (!m_QueryRS.ItemExist(name))
            {
                m_QueryRS.AddItem(name, (double)m_QueryRS.DBObject(name));
            }
        }

        /// <summary>
        /// Builds "SELECT TOP 1 recordid ... where recordid &gt; recno", adds SQLConditions with
        /// "and" when non-empty and a UserID filter when m_UserFlage is true, then sorts ascending
        /// so the smallest larger id comes back. dbname and SQLConditions are inserted as SQL text,
        /// so they must already be valid fragments; WITH(NOLOCK) reads without shared locks and can
        /// see uncommitted rows.
        /// </summary>
        public int NextRecordID(string dbname, int recno)
        {
            string query = "SELECT TOP 1 recordid FROM " + dbname + "  WITH(NOLOCK) where recordid > " + recno.ToString();

            if (SQLConditions.Length > 0)
            {
                query += " and " + SQLConditions;
            }
            if (m_UserFlage)
            {
                query += " and UserID=" + CurrentUserID.ToString();
            }
            query += " ORDER BY RecordID";
            return ActiveUserList.m_Application.GetSingleColumnDataInt(query);
        }

        /// <summary>
        /// Mirror of NextRecordID: recordid &lt; recno sorted descending returns the largest
        /// smaller id under the same filters.
        /// </summary>
        public int PreviourRecordID(string dbname, int recno)
        {
            string query = "SELECT TOP 1 recordid FROM " + dbname + "  WITH(NOLOCK) where recordid < " + recno.ToString();
            if (SQLConditions.Length > 0)
            {
                query += " and " + SQLConditions;
            }
            if (m_UserFlage)
            {
                query += " and UserID=" + CurrentUserID.ToString();
            }
            query += " ORDER BY RecordID DESC";
            return ActiveUserList.m_Application.GetSingleColumnDataInt(query);
        }

        /// <summary>
        /// A condition under 5 characters (e.g. "" or "1=1") is refused with false, so this
        /// overload never sends a DELETE with an empty WHERE clause. The statement goes to
        /// DumpDebugTextToFile before it is executed.
        /// </summary>
        public bool DeleteRecord(string dbname, string condition)
        {
            if (condition.Length < 5)
            {
                return false;
            }

            string sqlstring = "DELETE FROM " + dbname + " WHERE " + condition;
            DumpDebugTextToFile(sqlstring);
            return DirectExecute(sqlstring);
        }

        /// <summary>
        /// recid below 1 is refused. The condition is joined with "and", so it must be a non-empty
        /// SQL fragment for the statement to be valid.
        /// </summary>
        public bool DeleteRecord(string dbname, int recid, string condition)
        {
            if (recid < 1)
            {
                return false;
            }

            string sqlstring = "DELETE FROM " + dbname + " WHERE RecordID=" + recid.ToString() + " and " + condition;
            DumpDebugTextToFile(sqlstring);
            return DirectExecute(sqlstring);
        }

        /// <summary>
        /// Deletes by RecordID alone; ids below 1 return false without building any SQL.
        /// </summary>
        public bool DeleteRecord(string dbname, int recid)
        {
            if (recid < 1)
            {
                return false;
            }

            string sqlstring = "DELETE FROM " + dbname + " WHERE RecordID=" + recid.ToString();
            DumpDebugTextToFile(sqlstring);
            return DirectExecute(sqlstring);
        }

        /// <summary>
        /// Returns true without running anything when saves are disabled. Otherwise true means only
        /// that m_Application.DirectExecute did not throw, because nothing here catches its
        /// exceptions.
        /// </summary>
        public bool DirectExecute(string text)
        {
            if(DataProcessorsBase.SYSFLAG_DISABLESAVE)
            {
                return true;
            }
            ActiveUserList.m_Application.DirectExecute(text);
            return true;
        }

        /// <summary>
        /// Returns Column from the row holding its largest value. The NOLOCK hint is emitted only
        /// together with a WHERE clause; e.g. ("Orders", "RecordID", "UserID=5") gives "SELECT TOP
        /// 1 RecordID FROM Orders  WITH(NOLOCK)  WHERE UserID=5 ORDER BY RecordID DESC".
        /// </summary>
        public string GetGreartestColumnData(string table, string Column, string condition)
        {
            string query = "SELECT TOP 1 " + Column + " FROM " + table; ;
            if (condition != null && condition.Length > 0)
            {
                query += "  WITH(NOLOCK)  WHERE " + condition;
            }
            query += " ORDER BY " + Column + " DESC";
            return ActiveUserList.m_Application.GetSingleColumnDataString(query);
        }

        public int GetLastRecordID(string table)
        {
            return ActiveUserList.m_Application.GetLastIdentity(table);
        }

        /// <summary>
        /// Uses MAX(RecordID) through a BzObject bound to this page and the given connection
        /// string, instead of the application's identity lookup used by the other overload.
        /// </summary>
        public int GetLastRecordID(string table, string conn)
        {
            string query = "SELECT MAX(RecordID) FROM " + table;
            BzObject dbObj = new BzObject(new ProcessHandle(this, conn));
            return (dbObj.SingleIntValue(query));
        }

        public string UrlEncode(string text)
        {
            return HttpUtility.UrlEncode(text);
        }

        /// <summary>
        /// Returns true when no row matches, that is when val is still free. Single quotes are
        /// doubled for the N'...' literal, and the second test strips spaces from both the column
        /// and val, so "Blue Team" collides with a stored "BlueTeam" or "Blue  Team". Only spaces
        /// are stripped, not tabs, and column is inserted as SQL text.
        /// </summary>
        public bool CheckName(string table, string column, string val)
        {
            string safeVal = val.Replace("'", "''");
            string v1 = safeVal.Replace(" ", "");
            string cond = column + "=N'" + safeVal + "'" + " OR " + "REPLACE(" + column + ", ' ', '')=N'" + v1 + "'";
            if (BzObject.SQLGetRecordCount(table, cond) > 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Default hooks return their input; FormatMessage passes tag image paths through
        /// GetImageSource and &lt;a href&gt; tags through FormatLink.
        /// </summary>
        public virtual string GetImageSource(string path, bool bEdit)
        {
            return path;
        }
        public virtual string FormatLink(string strLine)
        {
            return strLine;
        }

        /// <summary>
        /// Reads only the query string. ASP.NET already decodes QueryString values, so this is a
        /// second decode, in which a '+' in the value becomes a space. A missing key decodes to
        /// null and yields "", and values over 120 characters after trimming the end also yield "".
        /// </summary>
        public string CommandStringWihDecode(string name)
        {
            string value = HttpUtility.UrlDecode(Request.QueryString[name]);
            if (string.IsNullOrEmpty(value))
            {
                return "";
            }
            value = value.TrimEnd();
            if (value.Length > 120)
            {
                return "";
            }
            return value;
        }

        /// <summary>
        /// The form is consulted only when the key is absent from the query string; a key present
        /// there with an empty value gives "" without a form lookup. Values over 420 characters are
        /// dropped, and values over 20 are dropped when they match Utils.RegexTags, while shorter
        /// values skip that test.
        /// </summary>
        public string CommandString(string name)
        {
            string value = Request.QueryString[name];
            if (value == null)
            {
                value = Request.Form[name];
            }
            if (string.IsNullOrEmpty(value))
            {
                return "";
            }
            value = value.TrimEnd();
            if (value.Length > 420)
            {
                return "";
            }
            if (value.Length > 20)
            {
                if (Utils.RegexTags.IsMatch(value))
                {
                    return "";
                }
            }
            return value;
        }

        /// <summary>
        /// Looks in the query string, then the form, then the form under "_1" + name, and converts
        /// with Utils.GetObjectDecimalValue without a digit check; absent or empty gives 0.
        /// </summary>
        public decimal CommandDecimal(string name)
        {
            string value = Request.QueryString[name];
            if (value == null)
            {
                value = Request.Form[name];
                if (value == null)
                {
                    value = Request.Form["_1" + name];
                }
            }
            if (string.IsNullOrEmpty(value))
            {
                return 0;
            }
            return Utils.GetObjectDecimalValue(value);
        }

        /// <summary>
        /// Same three-place lookup as CommandDecimal, but the text must pass IsDigit before
        /// conversion, otherwise the result is 0.
        /// </summary>
        public long CommandLong(string name)
        {
            string value = Request.QueryString[name];
            if (value == null)
            {
                value = Request.Form[name];
                if (value == null)
                {
                    value = Request.Form["_1" + name];
                }
            }
            if (string.IsNullOrEmpty(value))
            {
                return 0;
            }

            if (!IsDigit(value))
            {
                return 0;
            }
            return Utils.GetObjectlongValue(value);
        }

        /// <summary>
        /// Same lookup as CommandLong. A value starting with '@' goes to RecordIDDecrypting before
        /// the digit check, since such a value would not pass it.
        /// </summary>
        public int CommandInt(string name)
        {
            string value = Request.QueryString[name];
            if (value == null)
            {
                value = Request.Form[name];
                if (value == null)
                {
                    value = Request.Form["_1" + name];
                }
            }
            if (string.IsNullOrEmpty(value))
            {
                return 0;
            }

            if (value[0] == '@')
            {
                return RecordIDDecrypting(value);
            }
            if (!IsDigit(value))
            {
                return 0;
            }
            return Utils.GetObjectIntegerValue(value);
        }

        /// <summary>
        /// Only the query string and the form under name are checked, with no "_1" fallback; absent
        /// or empty returns the FormDataList.INVALIDDATETIME sentinel rather than throwing.
        /// </summary>
        public DateTime CommandTime(string name)
        {
            string value = Request.QueryString[name];
            if (value == null)
            {
                value = Request.Form[name];
            }
            if (string.IsNullOrEmpty(value))
            {
                return FormDataList.INVALIDDATETIME;
            }

            return Utils.GetObjectDateTimeValue(value);
        }

        /// <summary>
        /// Same as CommandInt apart from the missing "_1" + name form fallback.
        /// </summary>
        public int CommandEncrypInt(string name)
        {
            string value = Request.QueryString[name];
            if (value == null)
            {
                value = Request.Form[name];
            }
            if (string.IsNullOrEmpty(value))
            {
                return 0;
            }
            if (value[0] == '@')
            {
                return RecordIDDecrypting(value);
            }
            if (!IsDigit(value))
            {
                return 0;
            }
            return Utils.GetObjectIntegerValue(value);
        }

        /// <summary>
        /// CanInsert and CanUpdate gate SaveForm and InsertRecord; a false result skips the SQL
        /// entirely, and the call then returns the current RecordID.
        /// </summary>
        public virtual bool CanInsert(string tablename)
        {
            return true;
        }

        public virtual bool CanUpdate(string tablename)
        {
            return true;
        }

        public virtual bool RecordIDNeedEncrypt()
        {
            return false;
        }

        public virtual bool VerifyUser(int verifylevel)
        {
            return true;
        }

        public virtual int SeekSearchResult(int count)
        {
            return 0;
        }

        public virtual bool OnUserSubmit()
        {
            return true;
        }

        public virtual bool OnOpenRecord(int recid)
        {
            return true;
        }

        public virtual bool OnDeleteRecord(int DelRecordId)
        {
            return true;
        }

        /// <summary>
        /// Default returns RecordID; derived pages may report another id.
        /// </summary>
        public virtual int GetCurrentRecordID()
        {
            return RecordID;
        }

        /// <summary>
        /// Default connection string comes from the shared application object.
        /// </summary>
        public virtual string GetConnectionString()
        {
            return ActiveUserList.m_Application.m_ConnectionString;
        }

        /// <summary>
        /// Updates when RecordID is positive and inserts otherwise. SQLSaveForm is cleared first so
        /// it holds only this call's statement. The result is RecordID for updates, for refused
        /// inserts and for inserts while saves are disabled, and the new id from DirectInsert for a
        /// real insert; e.g. RecordID 0 with DirectInsert returning 57 sets SaveID and returns 57.
        /// </summary>
        public virtual int SaveForm(string name)
        {
            int id = 0;
            SQLSaveForm = "";
            try
            {
                id = RecordID;

                if (RecordID > 0)
                {
                    if(CanUpdate(name))
                    {
                        SQLSaveForm = m_QueryRS.GetSQLUpdateString(name, RecordID);
                        DumpDebugTextToFile(SQLSaveForm);
                        if (DataProcessorsBase.SYSFLAG_DISABLESAVE==false)
                        {
                             // The update statement is still built and passed to
                             // DumpDebugTextToFile when saves are disabled; only execution is
                             // skipped.
                             ActiveUserList.m_Application.DirectExecute(SQLSaveForm);
                        }
                    }
                }
                else
                {
                    if (CanInsert(name))
                    {
                        SQLSaveForm = m_QueryRS.GetSQLInserString(name);
                        DumpDebugTextToFile(SQLSaveForm);
                        if (DataProcessorsBase.SYSFLAG_DISABLESAVE == false)
                        {
                            id = ActiveUserList.m_Application.DirectInsert(SQLSaveForm);
                        }
                    }
                }
                SaveID = id;
            }
            catch (Exception ex)
            {
                // On failure SaveID keeps its earlier value and the id reached so far (normally
                // RecordID) is returned.
                SetErrorMessage(ACTIONERRORCODE.CANNOTSAVE, ex.Message);
                DumpError(ex);
            }
            return id;
        }

        /// <summary>
        /// Always inserts, whatever RecordID is; when CanInsert refuses or saves are disabled the
        /// current RecordID is returned and stored as SaveID.
        /// </summary>
        public virtual int InsertRecord(string name)
        {
            int id = 0;
            SQLSaveForm = "";
            try
            {
                id = RecordID;
                if (CanInsert(name))
                {
                    SQLSaveForm = m_QueryRS.GetSQLInserString(name);
                    DumpDebugTextToFile(SQLSaveForm);
                    if (DataProcessorsBase.SYSFLAG_DISABLESAVE == false)
                    {
                        id = ActiveUserList.m_Application.DirectInsert(SQLSaveForm);
                    }
                }
                SaveID = id;
            }
            catch (Exception ex)
            {
                SetErrorMessage(ACTIONERRORCODE.CANNOTSAVE, ex.Message);
                DumpError(ex);
            }
            return id;
        }


        /// <summary>
        /// Builds the INSERT from the given FormDataList rather than m_QueryRS, keeps it in
        /// SQLSaveForm, and runs it through the overload that honours SYSFLAG_DISABLESAVE.
        /// </summary>
        public int DirectInsert(string dnname, FormDataList theform)
        {
             SQLSaveForm = theform.GetSQLInserString(dnname);
             return DirectInsert(SQLSaveForm);
        }

        /// <summary>
        /// UPDATE counterpart; the returned bool comes from DirectExecute and so is true whenever
        /// no exception escapes.
        /// </summary>
        public bool DirectUpdate(string dnname, int recid, FormDataList theform)
        {
            SQLSaveForm = theform.GetSQLUpdateString(dnname, recid);
            return DirectExecute(SQLSaveForm);
        }

        /// <summary>
        /// Returns 0 when saves are disabled, whereas SaveForm and InsertRecord return RecordID in
        /// that case.
        /// </summary>
        public int DirectInsert(string sqlstring)
        {
            if (DataProcessorsBase.SYSFLAG_DISABLESAVE)
            {
                return 0;
            }
            return ActiveUserList.m_Application.DirectInsert(sqlstring);
        }

        /// <summary>
        /// Always false, so FormatMessage hands every embedded &lt;%= %&gt; or {%= %} expression to
        /// ScriptExecution.
        /// </summary>
        public bool ExecuteInternalFunc(iPageBuiler ReturnString, string DocText)
        {
            return false;
        }

        public string FormatMessage(string strLine, bool EnableLink, bool KeepTag, bool bEdit)
        {
            if (strLine == null || strLine.Length < 1)
            {
                return "";
            }
            PageItemBuiler iObj = new PageItemBuiler(this);
            try
            {
                // TrimEnd with an empty array trims trailing white space.
                strLine = strLine.TrimEnd(new char[] { });
                // Controls whether carriage returns turn into <br>; it is switched off for text
                // that starts with a table or contains a style block.
                bool markPFlage = true;
                // Backslash-escaped angle brackets become entities before scanning, so the loop
                // never treats them as tags.
                strLine = strLine.Replace("\\<", "&lt;").Replace("\\>", "&gt;");
                if (Utils.LeftCompare(strLine, 0, "<table"))
                {
                    markPFlage = false;
                }

                // Each branch advances s itself; the loop header has no increment.
                for (int s = 0; s < strLine.Length; )
                {
                    // Copies a style block verbatim through "</style>" (8 characters), e.g.
                    // "<style>p{}</style>" at 0 has its close at 10, so cp = 10 - 0 + 8 = 18, the
                    // whole block. Only all-lower or all-upper closers are found; without one only
                    // "<style>" (7 characters) is copied.
                    if (Utils.LeftCompare(strLine, s, "<style>"))
                    {
                        markPFlage = false;
                        int ss = strLine.IndexOf("</style>", s + 7);
                        if (ss < 0)
                        {
                            ss = strLine.IndexOf("</STYLE>", s + 7);
                        }
                        int cp = 7;
                        if (ss > 0)
                        {
                            cp = ss - s + 8;
                        }
                        iObj.Append(strLine.Substring(s, cp));
                        s += cp;
                    }
                    else if (Utils.LeftCompare(strLine, s, "<a href"))
                    {
                        // Copies the rest of the opening tag up to '>', turning curly double
                        // quotes (8220, 8221) into apostrophes, then copies on through the next
                        // '>' (usually that of the closing tag) without that conversion. The
                        // result goes to FormatLink, escaped with Utils.EscapeLinkRest first
                        // unless KeepTag.
                        iObj.Append("<a href");
                        StringBuilder linktext = new StringBuilder();
                        s += 7;
                        while (s < strLine.Length && strLine[s] != '>')
                        {
                            if (strLine[s] == 8221 || strLine[s] == 8220)
                            {
                                linktext.Append("'");
                                s++;
                            }
                            else
                            {
                                linktext.Append(strLine[s++]);
                            }
                        }

                        if (s < strLine.Length && strLine[s] == '>')
                        {
                            linktext.Append(strLine[s++]);
                        }
                        while (s < strLine.Length && strLine[s] != '>')
                        {
                            linktext.Append(strLine[s++]);
                        }
                        if (s < strLine.Length && strLine[s] == '>')
                        {
                            linktext.Append(strLine[s++]);
                        }

                        iObj.Append(FormatLink(KeepTag ? linktext.ToString() : Utils.EscapeLinkRest(linktext.ToString())));
                    }
                    else if (Utils.LeftCompare(strLine, s, "<%="))
                    {
                        // When no "%>" follows, s has already moved past "<%=", so those three
                        // characters are dropped and the rest is scanned as ordinary text.
                        s += 3;
                        int ss = strLine.IndexOf("%>", s);
                        if (ss > 0)
                        {
                            string text = strLine.Substring(s, ss - s);
                            s = ss + 2;
                            if (ExecuteInternalFunc(iObj, text))
                            {

                            }
                            else
                            {
                                ScriptExecution exec = new ScriptExecution(this);
                                text = exec.GetRegularExpressionsResult(text);
                                iObj.Append(text);
                            }
                        }
                    }
                    else if (Utils.LeftCompare(strLine, s, "{%="))
                    {
                        // Same handling for the brace form {%= ... %}, including dropping the
                        // opener when no "%}" follows.
                        s += 3;
                        int ss = strLine.IndexOf("%}", s);
                        if (ss > 0)
                        {
                            string text = strLine.Substring(s, ss - s);
                            s = ss + 2;
                            if (ExecuteInternalFunc(iObj, text))
                            {

                            }
                            else
                            {
                                ScriptExecution exec = new ScriptExecution(this);
                                text = exec.GetRegularExpressionsResult(text);
                                iObj.Append(text);
                            }
                        }
                    }
                    else if (strLine[s] == '>' && KeepTag == false)
                    {
                        iObj.Append("&gt;");
                        s++;
                    }
                    else if (strLine[s] == '<')
                    {
                        // Copies the tag up to, but not including, its '>', which the next outer
                        // pass copies. Only "background" and "src" attribute values are rewritten;
                        // everything else is copied one character at a time by the step at the end
                        // of this loop.
                        if (KeepTag)
                        {
                            while (s < strLine.Length && strLine[s] != '>')
                            {
                                // CSS names such as "background-color" are left to the plain copy
                                // step; after one character is copied the "background" test no
                                // longer matches.
                                if (Utils.LeftCompare(strLine, s, "background-"))
                                {

                                }
                                else if (Utils.LeftCompare(strLine, s, "background"))
                                {
                                    iObj.Append("background");
                                    s += 10;
                                    while (s < strLine.Length && strLine[s] != '=' && strLine[s] != ':')
                                    {
                                        iObj.Append(strLine[s++]);
                                    }
                                    if (s >= strLine.Length)
                                    {
                                        break;
                                    }
                                    // A ':' means a CSS "background:" declaration, which is left
                                    // to the plain copy step instead of being treated as a URL.
                                    if (strLine[s] == ':')
                                    {
                                        continue;
                                    }
                                    else
                                    {
                                        iObj.Append(strLine[s++]);
                                    }
                                    while (s < strLine.Length && strLine[s] <= 32)
                                    {
                                        iObj.Append(strLine[s++]);
                                    }
                                    if (s < strLine.Length)
                                    {
                                        if (strLine[s] == '"' || strLine[s] == '\'')
                                        {
                                            s++;
                                        }
                                    }
                                    // Reads the URL up to a quote, space or '>', then skips that
                                    // ending character. The value is rewritten in double quotes,
                                    // and non-http paths are lower-cased and passed to
                                    // GetImageSource, e.g. background='Img/Bg.png' becomes
                                    // background="" around GetImageSource("img/bg.png", bEdit).
                                    StringBuilder geturl = new StringBuilder();
                                    while (s < strLine.Length && strLine[s] != '"' && strLine[s] != '\'' && strLine[s] != ' ' && strLine[s] != '>')
                                    {
                                        geturl.Append(strLine[s++]);
                                    }
                                    if (s < strLine.Length)
                                    {
                                        s++;
                                    }
                                    iObj.Append("\"");
                                    string path = geturl.ToString();
                                    if (path.StartsWith("http"))
                                    {
                                        iObj.Append(geturl.ToString());
                                    }
                                    else
                                    {
                                        iObj.Append(GetImageSource(path.ToLower(), bEdit));
                                    }
                                    iObj.Append("\"");
                                }
                                else if (Utils.LeftCompare(strLine, s, "src"))
                                {
                                    iObj.Append("src");
                                    s += 3;
                                    while (s < strLine.Length && strLine[s] != '=')
                                    {
                                        iObj.Append(strLine[s++]);
                                    }
                                    if (s < strLine.Length)
                                    {
                                        iObj.Append(strLine[s++]);
                                    }
                                    while (s < strLine.Length && strLine[s] <= 32)
                                    {
                                        iObj.Append(strLine[s++]);
                                    }
                                    if (s < strLine.Length)
                                    {
                                        if (strLine[s] == '"' || strLine[s] == '\'')
                                        {
                                            s++;
                                        }
                                    }
                                    StringBuilder geturl = new StringBuilder();
                                    while (s < strLine.Length && strLine[s] != '"' && strLine[s] != '\'' && strLine[s] != ' ' && strLine[s] != '>')
                                    {
                                        geturl.Append(strLine[s++]);
                                    }
                                    if (s < strLine.Length)
                                    {
                                        s++;
                                    }
                                    iObj.Append("\"");
                                    string path = geturl.ToString();
                                    if (path.StartsWith("http"))
                                    {
                                        iObj.Append(geturl.ToString());
                                    }
                                    else
                                    {
                                        iObj.Append(GetImageSource(path.ToLower(), bEdit));
                                    }
                                    iObj.Append("\"");
                                }
                                // Copies one character and advances; after an attribute rewrite
                                // this copies whatever follows the value.
                                if (s < strLine.Length)
                                {
                                    iObj.Append(strLine[s++]);
                                }
                            }
                        }
                        else
                        {
                            iObj.Append("&lt;");
                            s++;
                        }
                    }
                    else if (EnableLink && Utils.LeftCompare(strLine, s, "http://"))
                    {
                        StringBuilder geturl = new StringBuilder();
                        geturl.Append("http://");
                        s += 7;
                        while (s < strLine.Length && strLine[s] > 32 && strLine[s] <= 126 && strLine[s] != '\'' && strLine[s] != '"' && strLine[s] != '<' && strLine[s] != '>')
                        {
                            geturl.Append(strLine[s++]);
                        }
                        iObj.Append("<a href='");
                        iObj.Append(geturl);
                        iObj.Append("'>");
                        iObj.Append(geturl);
                        iObj.Append("</a>");
                    }
                    else if (strLine[s] == '"')
                    {
                        iObj.Append("&quot;");
                        s++;
                    }
                    else if (strLine[s] == 8221)
                    {
                        iObj.Append("”");
                        s++;
                    }
                    else if (strLine[s] == 8220)
                    {
                        iObj.Append("“");
                        s++;
                    }
                    else if (strLine[s] == 13)
                    {
                        if (markPFlage)
                        {
                            iObj.Append("<br>");
                        }
                        s++;
                    }
                    else if (strLine[s] == '{' && s < strLine.Length - 1)
                    {
                        if (strLine[s + 1] > 'z' || strLine[s + 1] < 'A')
                        {
                            iObj.Append(strLine[s++]);
                        }
                        else
                        {
                            // The closing brace must lie within 14 characters with no quote or
                            // angle bracket between, e.g. "{smile}" has its close at offset 6 and
                            // becomes <img border=0 src='images/Icon_smile.gif'>.
                            int e = strLine.IndexOf('}', s+1);
                            if (e > 0 && e - s < 15 && strLine.IndexOfAny(new char[] { '\'', '"', '<', '>' }, s + 1, e - s - 1) < 0)
                            {
                                s++;
                                string icon = strLine.Substring(s, e - s);
                                iObj.Append("<img border=0 src='images/Icon_" + icon + ".gif'>");
                                s = e+1;
                            }
                            else
                            {
                                iObj.Append(strLine[s++]);
                            }
                        }
                    }
                    else
                    {
                        iObj.Append(strLine[s++]);
                    }
                }
            }
            catch (Exception ex)
            {
                // The input is reported with the exception, and whatever was appended before the
                // failure is still returned.
                DumpError(ex, strLine);
            }
            return iObj.ToString();
        }

        /// <summary>
        /// Returns the first word-start offset where a wordlist entry matches case-insensitively as
        /// a prefix, and sets index to that entry; earlier entries win at the same offset. Trace:
        /// "Hello, big world" with {"wor", "big"} fails at 0, skips to ',' at 5, skips ", " to 7,
        /// matches "big" and returns 7 with index 1. An empty entry matches at offset 0, and a null
        /// entry throws.
        /// </summary>
        public static int ScanWordList(string text, string[] wordlist, out int index)
        {
            index = -1;
            if (text == null || text.Length == 0 || wordlist == null || wordlist.Length == 0)
            {
                return -1;
            }
            int len = text.Length;
            int off = 0;
            while (off < text.Length)
            {
                for (int i = 0; i < wordlist.Length; ++i)
                {
                    string word = wordlist[i];
                    if (len - off >= word.Length && string.Compare(text.Substring(off, word.Length), word, true) == 0)
                    {
                        index = i;
                        return off;
                    }
                }
                // Stepping one character first guarantees progress even when the current position
                // is punctuation or a space.
                off++;
                while (off < text.Length && char.IsPunctuation(text[off]) == false && text[off] != ' ')
                {
                    off++;
                }
                while (off < text.Length && (char.IsPunctuation(text[off]) || text[off] == ' '))
                {
                    off++;
                }
            }
            return -1;
        }

        /// <summary>
        /// Null or empty input gives 0.
        /// </summary>
        public static int CharacterCount(string txt, char c)
        {
            if (txt == null || txt.Length == 0)
            {
                return 0;
            }
            int count = 0;
            int length = txt.Length;
            for (int off = 0; off < length; ++off)
            {
                if (txt[off] == c)
                {
                    ++count;
                }
            }
            return count;
        }

        /// <summary>
        /// The verdict is computed once per session and cached in m_WebUserSession.IsCompatable. A
        /// missing user agent returns false without caching, so later calls retry. The value is
        /// preset to false so an agent matching no pattern is cached as incompatible.
        /// </summary>
        public bool CheckCompatibility()
        {
            if (m_WebUserSession.IsCompatable.HasValue == false)
            {            
                string userAgent = Request.UserAgent;
                if (string.IsNullOrEmpty(userAgent))
                {
                    return false;
                }

                m_WebUserSession.IsCompatable = false;

                // Patterns are tried in order and the first match decides, so the Chrome, Safari
                // and Edge rules are reached only for agents without an MSIE or Mozilla/ token.
                Regex reg1 = new Regex("MSIE ([0-9]{1,}[\\.0-9]{0,})", RegexOptions.IgnoreCase);
                Match aMatch = reg1.Match(userAgent);
                if (aMatch.Success)
                {
                    // Substring(5) strips "MSIE ", e.g. "MSIE 10.0" gives 10.0 > 8, compatible,
                    // while "MSIE 8.0" is not.
                    if (Utils.GetObjectDecimalValue(aMatch.ToString().Substring(5)) > 8)
                    {
                        m_WebUserSession.IsCompatable = true;
                    }
                    else
                    {
                        m_WebUserSession.IsCompatable = false;
                    }
                    return m_WebUserSession.IsCompatable.Value;
                }

                Regex reg2 = new Regex("Mozilla/([0-9]{1,}[\\.0-9]{0,})", RegexOptions.IgnoreCase);
                aMatch = reg2.Match(userAgent);
                if (aMatch.Success)
                {
                    // Substring(8) strips "Mozilla/", e.g. "Mozilla/5.0" passes and "Mozilla/4.0"
                    // fails.
                    if (Utils.GetObjectDecimalValue(aMatch.ToString().Substring(8)) >= 5)
                    {
                        m_WebUserSession.IsCompatable = true;
                    }
                    else
                    {
                        m_WebUserSession.IsCompatable = false;
                    }
                    return m_WebUserSession.IsCompatable.Value;
                }

                Regex reg3 = new Regex("Chrome/([0-9]{1,}[\\.0-9]{0,})", RegexOptions.IgnoreCase);
                aMatch = reg3.Match(userAgent);
                if (aMatch.Success)
                {
                    // Substring(7) strips "Chrome/"; versions of at least 46 pass.
                    if (Utils.GetObjectDecimalValue(aMatch.ToString().Substring(7)) >= 46)
                    {
                        m_WebUserSession.IsCompatable = true;
                    }
                    else
                    {
                        m_WebUserSession.IsCompatable = false;
                    }
                    return m_WebUserSession.IsCompatable.Value;
                }
                Regex reg4 = new Regex("Safari/([0-9]{1,}[\\.0-9]{0,})", RegexOptions.IgnoreCase);
                aMatch = reg4.Match(userAgent);
                if (aMatch.Success)
                {
                    // Substring(7) strips "Safari/"; the number after it must be at least 53.
                    if (Utils.GetObjectDecimalValue(aMatch.ToString().Substring(7)) >= 53)
                    {
                        m_WebUserSession.IsCompatable = true;
                    }
                    else
                    {
                        m_WebUserSession.IsCompatable = false;
                    }
                    return m_WebUserSession.IsCompatable.Value;
                }
                Regex reg5 = new Regex("Edge/([0-9]{1,}[\\.0-9]{0,})", RegexOptions.IgnoreCase);

                aMatch = reg5.Match(userAgent);
                if (aMatch.Success)
                {
                    // Substring(5) strips "Edge/"; versions of at least 13 pass.
                    if (Utils.GetObjectDecimalValue(aMatch.ToString().Substring(5)) >= 13)
                    {
                        m_WebUserSession.IsCompatable = true;
                    }
                    else
                    {
                        m_WebUserSession.IsCompatable = false;
                    }
                    return m_WebUserSession.IsCompatable.Value;
                }
            }
            // Reached with a cached verdict or after no pattern matched, in which case the false
            // set above is returned.
            return m_WebUserSession.IsCompatable.Value;
        }

        /// <summary>
        /// PageBaseURL keeps RawUrl through its last '/', e.g. "/app/list.aspx?id=3" gives "/app/".
        /// RawUrl includes the query string, so a '/' there moves the cut into it. ScreenName comes
        /// from Request.Path and ScriptName adds ".aspx".
        /// </summary>
        public void SetScriptName()
        {
            int index = Request.RawUrl.LastIndexOf("/");
            if (index >= 0)
            {
                PageBaseURL = Request.RawUrl.Substring(0, index + 1);
            }
            else
            {
                PageBaseURL = Request.RawUrl;
            }
            ScreenName = Utils.GetWebPageName(Request.Path);
            ScriptName = ScreenName + ".aspx";
        }


        /// <summary>
        /// Created on first read and reused by later reads on this page object.
        /// </summary>
        public DataProperties Properties
        { 
            get
            {
                if (_Data == null)
                {
                    _Data = new DataProperties();
                }
                return _Data;
            } 
        }    

        /// <summary>
        /// Lazily created like Properties; GetCacheDataObject relies on it.
        /// </summary>
        public ExpirableObjectContainer ObjectList
        {
            get
            {
                if (_ObjectContainer == null)
                {
                    _ObjectContainer = new ExpirableObjectContainer();
                }
                return _ObjectContainer;
            }
        }

        /// <summary>
        /// Delegates to the lazily created container, passing the name and builder callback
        /// through.
        /// </summary>
        public T GetCacheDataObject<T>(string ObjectName, BuilderCallbak<T> callback) where T:IExpirableProperty
        {
            return ObjectList.GetCacheDataObject(ObjectName, callback);
        }

        /// <summary>
        /// Writes a minimal page whose onload closes the window and, when a URL is given, points
        /// window.opener at it. The URL is written inside a double-quoted JavaScript string as
        /// given, so it must not contain a double quote or line break. Response.End ends the
        /// response, so nothing after this call is sent.
        /// </summary>
        public void DisplayAutoCloseHtml(string OpenerRedirectUrl)
        {
            Response.Write("<html>\n");
            Response.Write("<head>\n");
            Response.Write("<title>Upload</title>\n");
            Response.Write("<script language=\"JAVASCRIPT\">\n");
            Response.Write("function OnStartThisPage()\n");
            Response.Write("{\r\n");
            Response.Write("\twindow.close();\n");
            if (string.IsNullOrEmpty(OpenerRedirectUrl) == false)
            {
                Response.Write("\twindow.opener.location.href = \"");
                Response.Write(OpenerRedirectUrl);
                Response.Write("\"\n");
            }
            Response.Write("}\r\n");
            Response.Write("</script>\n");
            Response.Write("</head>\n");
            Response.Write("<body onload='javascript:OnStartThisPage()'>\n");
            Response.Write("</body>\n");
            Response.Write("</html>\n");
            Response.End();
        }

        /// <summary>
        /// Writes an object element with an embed fallback into the current response without ending
        /// it. The file location is m_VideoURL followed directly by videofile, so m_VideoURL must
        /// already end with any separator the path needs.
        /// </summary>
        public void ShowTVWindow(string videofile)
        {
            Response.Write("<object align=middle classid=CLSID:22d6f312-b0f6-11d0-94ab-0080c74c7e95 class=OBJECT id=MediaPlayer width=320 height=310 ><br>\n");
            Response.Write("<br>\n");
            Response.Write("<PARAM NAME=AUTOSTART VALUE=1><param name=ShowStatusBar value=-1><br>\n");
            Response.Write("<param name=Filename value=");
            Response.Write(ActiveUserList.m_Application.m_VideoURL);
            Response.Write(videofile);
            Response.Write(">\n");
            Response.Write("<embed type=application/x-oleobject codebase=http://activex.microsoft.com/activex/controls/mplayer/en/nsmp2inf.cab#Version=5,1,52,701");
            Response.Write(" flename=mp src=\"");
            Response.Write(ActiveUserList.m_Application.m_VideoURL);
            Response.Write(videofile);
            Response.Write("\" width=320 height=240><br>\n");
            Response.Write("</embed><br>\n");
            Response.Write("<br>\n");
            Response.Write("</object>\n");
        }
    }
}
