/*
 * Holds one record as an object array whose slots follow the column definitions in Define, and
 * lets callers read and write those slots by column name: Define.GetColumnDefine gives each
 * column's Index and FormDataType. Writers such as UpdateFormData*, UpdateFormDataType,
 * UpdateCache and SQLUpdate put values into Data. Typed readers (Value*, Item*, *Value(idx))
 * convert them back and mostly turn failures into defaults. The SQL builders walk Define.Values by
 * position, pairing column i with Data[i], so they rely on list position matching each column's
 * Index; Update, Insert and the Save methods send the text they build through BzObject's static
 * helpers. IsMatch tests one parsed condition in memory, and Rendering fills a template from the
 * same lookups.
 */
using System;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.IO;

namespace MelraBex
{
    /// <summary>
    /// One data record: its values, its record number, a 32-bit flag word, and a lazily parsed
    /// attribute list; rows sort by RecordID through IComparable.
    /// </summary>
    [Serializable]
    [System.Diagnostics.DebuggerDisplay("RecordID={RecordID}, Count={Count}, [{DebugInfo}]")]
    public class FormDataRow : IFormDataReader, IComparable<FormDataRow>
    {
        /// <summary>
        /// Cache for the Attributes property; it is filled on first read from the "Attributes"
        /// column and is not refreshed if that column later changes.
        /// </summary>
        private FormDataList _Attributes;
        /// <summary>
        /// Column definitions that give names, types and slot indexes; the constructor sizes Data
        /// from it, so assigning a new Define later leaves Data sized for the old one.
        /// </summary>
        public FormDataDefine Define { get; set; }
        /// <summary>
        /// Used for sorting in CompareTo and as the key in SaveDataRecord, which ignores rows whose
        /// RecordID is below 1.
        /// </summary>
        public int RecordID { get; set; }
        /// <summary>
        /// One slot per column. A null slot means "not set": the SQL builders and the XML writer
        /// skip it, and the readers return their default for it.
        /// </summary>
        public object[] Data { get; set; }
        /// <summary>
        /// Bit set read and changed only through GetFlag, SetFlag and CleanFlag; Clone does not
        /// copy it.
        /// </summary>
        public uint Flag { get; set; }
        /// <summary>
        /// Number of slots, which equals define.Count from construction.
        /// </summary>
        public int Count
        {
            get { return Data.Length; }
        }

        /// <summary>
        /// Every slot starts as null, so a new row yields no SQL and no XML until values are set.
        /// </summary>
        public FormDataRow(FormDataDefine define)
        {
            this.Define = define;
            this.Data = new object[define.Count];
        }

        /// <summary>
        /// Builds a FormDataList and passes this row to its CreateContainer, which links the list
        /// to the row.
        /// </summary>
        public FormDataList CreateFormDataList()
        {
            FormDataList AttrFormData = new FormDataList();
            AttrFormData.CreateContainer(this);
            return AttrFormData;
        }

        /// <summary>
        /// The mask is 1 shifted left by BitIdx; for an int, C# uses only the low 5 bits of the
        /// shift count. Example: BitIdx 3 gives mask 8, so Flag 0x0C returns true and Flag 0x04
        /// returns false.
        /// </summary>
        public bool GetFlag(int BitIdx)
        {
            uint bitval = (uint)(1 << BitIdx);
            if ((this.Flag & bitval) > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// ORing the mask sets the bit and leaves the others as they are; setting a bit that is
        /// already set changes nothing.
        /// </summary>
        public void SetFlag(int BitIdx)
        {
            uint bitval = (uint)(1 << BitIdx);
            this.Flag |= bitval;
        }

        /// <summary>
        /// ANDing with the inverted mask clears only that bit. Example: Flag 0x0F with BitIdx 1
        /// becomes 0x0D.
        /// </summary>
        public void CleanFlag(int BitIdx)
        {
            uint bitval = (uint)(1 << BitIdx);
            this.Flag &= ~bitval;
        }

        /// <summary>
        /// 创建业务对象封装类
        /// </summary>
        /// <returns></returns>
        public BzObject CreateBzObject()
        {
            // Same pattern as CreateFormDataList, but it wraps the row in a BzObject.
            BzObject AttrBzData = new BzObject();
            AttrBzData.CreateContainer(this);
            return AttrBzData;
        }

        // 数据库管理模块
        public string GetSQLUpdateString(string database, int Recid)
        {
            // The lowercased FormDataList.IdentityName becomes the column left out of SET and the
            // column used in WHERE. Column names are lowercased before they are compared, so
            // callers of the three-argument overload must pass the identity name in lower case.
            return this.GetSQLUpdateString(database, FormDataList.IdentityName.ToLower(), Recid);
        }

        public string GetSQLUpdateString(string database, string theIdentityName, int Recid)
        {
            // Builds "UPDATE table SET a=x, b=y" from the non-null slots, then appends a WHERE
            // clause on theIdentityName when Recid is not negative. validate counts the
            // assignments written so far.
            StringBuilder strbfsql = new StringBuilder();
            strbfsql.Append("UPDATE ");
            strbfsql.Append(database);
            strbfsql.Append(" SET ");
            int validate = 0;
            // Slot i is paired with column i of this list, not looked up through the column's
            // Index.
            List<FormDataColumn> valueList = this.Define.Values;
            for (int i = 0; i < valueList.Count; i++)
            {
                FormDataColumn fd = valueList[i];
                // The lowercased name is used as the SQL column text and in the identity
                // comparison.
                string name = fd.Name.ToLower();
                // 主键不可更新
                // ASP.NET自动生成的键不可更新
                // RecordID不可更新
                // HTML控件不可更新
                object val = this.Data[i];
                // Null slots are skipped, so those columns keep their stored value. To write a
                // database null, the column must be __DBNULL, a date or datetime equal to
                // INVALIDDATETIME, or an empty __EXP value.
                if (val == null)
                {
                    continue;
                }

                // 不更新自增键
                // RecordID不可更新
                string strVal = val.ToString();
                // The identity column and __CTRL/__CTRL1 columns never appear in SET, whatever
                // their value.
                if (name == theIdentityName || fd.Type == FormDataType.__CTRL || fd.Type == FormDataType.__CTRL1)
                {
                    continue;
                }

                // A separator goes before every assignment except the first, because validate
                // counts only assignments already written.
                if (validate > 0) strbfsql.Append(", ");
                // __DBNULL columns always write null; the slot only needs to be non-null for the
                // column to be included.
                if (fd.Type == FormDataType.__DBNULL)
                {
                    strbfsql.Append(name);
                    strbfsql.Append("=null");
                }
                else if (fd.Type == FormDataType.__DATE)
                {
                    strbfsql.Append(name);
                    // The slot must hold a boxed DateTime. Any other type throws
                    // InvalidCastException, and this method does not catch it.
                    DateTime dateVal = (DateTime)val;
                    // INVALIDDATETIME is the "no date" marker and is written as SQL null.
                    if (dateVal == FormDataList.INVALIDDATETIME)
                    {
                        strbfsql.Append("=null");
                    }
                    else if (BzObject.m_DataProvider == DATAPROVIDER.ORACLEDB)
                    {
                        // Oracle gets TO_DATE with the date part only; the time of day is dropped.
                        strbfsql.Append("=TO_DATE('");
                        strbfsql.Append(dateVal.ToString(@"yyyy-MM-dd"));
                        strbfsql.Append("', 'YYYY-MM-DD')");
                    }
                    else
                    {
                        // Other providers get a quoted month/day/year text. In a .NET custom
                        // format, "/" is replaced by the current culture's date separator.
                        string theDay = dateVal.ToString(@"MM/dd/yyyy");
                        strbfsql.Append("='");
                        strbfsql.Append(theDay);
                        strbfsql.Append("'");
                    }
                }
                else if (fd.Type == FormDataType.__DATETIME)
                {
                    strbfsql.Append(name);
                    DateTime dateVal = (DateTime)val;
                    if (dateVal == FormDataList.INVALIDDATETIME)
                    {
                        strbfsql.Append("=null");
                    }
                    else if (BzObject.m_DataProvider == DATAPROVIDER.ORACLEDB)
                    {
                        strbfsql.Append("=TO_DATE('");
                        strbfsql.Append(dateVal.ToString("yyyy-MM-dd HH:mm:ss"));
                        strbfsql.Append("', 'YYYY-MM-DD  HH24:MI:SS')");
                    }
                    else
                    {
                        // ToString() with no format uses the current thread culture, so the text
                        // sent depends on that culture.
                        string theDay = dateVal.ToString();
                        strbfsql.Append("='");
                        strbfsql.Append(theDay);
                        strbfsql.Append("'");
                    }
                }
                else if (fd.Type == FormDataType.__BOOL)
                {
                    strbfsql.Append(name);
                    // The slot must hold a real bool; true is written as 1 and false as 0.
                    if ((bool)val) strbfsql.Append("=1");
                    else strbfsql.Append("=0");
                }
                else if (fd.Type == FormDataType.__INT || fd.Type == FormDataType.__MONEY)
                {
                    // Numbers are written unquoted from the value's own ToString text; empty text
                    // becomes 0.
                    strbfsql.Append(name);
                    strbfsql.Append("=");
                    if (strVal == null || strVal == "")
                    {
                        strbfsql.Append("0");
                    }
                    else
                    {
                        strbfsql.Append(strVal);
                    }
                }
                else if (fd.Type == FormDataType.__EXP)
                {
                    // 表达式
                    strbfsql.Append(name);
                    // __EXP text is written raw as an SQL expression, for example "a=a+1"; empty
                    // text becomes NULL.
                    strbfsql.Append("=");
                    if (strVal == null || strVal == "")
                    {
                        strbfsql.Append("NULL");
                    }
                    else
                    {
                        strbfsql.Append(strVal);
                    }
                }
                else
                {
                    // _STRING|__SQL|__XML
                    if (strVal == null || strVal == "")
                        strVal = "";
                    else
                        strVal = strVal.Trim();

                    // String, SQL and XML columns are trimmed, passed through
                    // BzObject.CheckSQLString, and then written after FormDataList.TextPrefix and
                    // before a closing single quote.
                    strbfsql.Append(name);
                    strbfsql.Append("=");
                    strbfsql.Append(FormDataList.TextPrefix);
                    strbfsql.Append(BzObject.CheckSQLString(strVal));
                    strbfsql.Append("'");
                }
                // This is reached only after an assignment was appended, so validate equals the
                // number of columns in SET.
                validate++;
            }

            // No assignable column gives an empty string, which Update treats as nothing to do.
            if (validate == 0)
            {
                return "";
            }

            // When Recid is negative no WHERE is added, so the statement applies to every row of
            // the table. With Recid 5 the text ends in " WHERE <identity>=5".
            if (Recid >= 0)
            {
                strbfsql.Append(" WHERE ");
                strbfsql.Append(theIdentityName);
                strbfsql.Append("=");
                strbfsql.Append(Recid.ToString());
            }

            return (strbfsql.ToString());
        }

        /// <summary>
        /// Insert path that leaves the identity column out, so the database generates it.
        /// </summary>
        public string GetSQLInserString(string database)
        {
            return this.GetSQLInserString(database, true);
        }

        /// <summary>
        /// Uses the lowercased global identity name, as the update overload does.
        /// </summary>
        public string GetSQLInserString(string database, bool noIdentity)
        {
            return this.GetSQLInserString(database, FormDataList.IdentityName.ToLower(), noIdentity);
        }

        public string GetSQLInserString(string database, string theIdentityName, bool noIdentity)
        {
            // Column names and value texts are collected in two builders appended in step, so the
            // nth name always matches the nth value.
            StringBuilder SQests = new StringBuilder();
            StringBuilder SQvalues = new StringBuilder();

            int validate = 0;
            List<FormDataColumn> valueList = this.Define.Values;
            for (int i = 0; i < valueList.Count; i++)
            {
                FormDataColumn fd = valueList[i];
                string name = fd.Name.ToLower();
                object val = this.Data[i];
                // As in the update builder, null slots are left out, and the column then gets its
                // database default.
                if (val == null) continue;
                string strVal = val.ToString();
                // HTML控件,不更新无效
                if (fd.Type == FormDataType.__CTRL || fd.Type == FormDataType.__CTRL1)
                    continue;
                // With noIdentity false the identity column is included; the Save methods do this
                // inside IDENTITY_INSERT so the row keeps its existing key.
                if(noIdentity && name == theIdentityName)
                    continue; // 不更新自增键

                // Both lists get a separator together, which keeps them the same length.
                if (validate > 0)
                {
                    SQests.Append(", ");
                    SQvalues.Append(", ");
                }

                // Each branch below matches the same-typed branch of the update builder and
                // differs only in writing the value without "name=".
                if (fd.Type == FormDataType.__DBNULL)
                {
                    SQests.Append(name);
                    SQvalues.Append("null");
                }
                else if (fd.Type == FormDataType.__DATE)
                {
                    SQests.Append(name);
                    DateTime dateVal = (DateTime)val;
                    if (dateVal == FormDataList.INVALIDDATETIME)
                    {
                        SQvalues.Append("null");
                    }
                    else if (BzObject.m_DataProvider == DATAPROVIDER.ORACLEDB)
                    {
                        SQvalues.Append("TO_DATE('");
                        SQvalues.Append(dateVal.ToString(@"yyyy-MM-dd"));
                        SQvalues.Append("', 'YYYY-MM-DD')");
                    }
                    else
                    {
                        SQvalues.Append("'");
                        SQvalues.Append(dateVal.ToString(@"MM/dd/yyyy"));
                        SQvalues.Append("'");
                    }
                }
                else if (fd.Type == FormDataType.__DATETIME)
                {
                    SQests.Append(name);
                    DateTime dateVal = (DateTime)val;
                    if (dateVal == FormDataList.INVALIDDATETIME)
                    {
                        SQvalues.Append("null");
                    }
                    else if (BzObject.m_DataProvider == DATAPROVIDER.ORACLEDB)
                    {
                        SQvalues.Append("TO_DATE('");
                        SQvalues.Append(dateVal.ToString("yyyy-MM-dd HH:mm:ss"));
                        SQvalues.Append("', 'YYYY-MM-DD  HH24:MI:SS')");
                    }
                    else
                    {
                        SQvalues.Append("'");
                        SQvalues.Append(dateVal.ToString());
                        SQvalues.Append("'");
                    }
                }
                else if (fd.Type == FormDataType.__BOOL)
                {
                    SQests.Append(name);

                    // Unlike the update builder, this tests the text: only a value whose ToString
                    // is exactly "False" gives 0. A bool false gives "False", while a string
                    // "false" or "0" in the slot gives 1.
                    if (strVal == "False")

                        SQvalues.Append("0");
                    else
                        SQvalues.Append("1");
                }
                else if (fd.Type == FormDataType.__INT || fd.Type == FormDataType.__MONEY)
                {
                    SQests.Append(name);
                    // Empty numeric text becomes 0, as in the update builder.
                    if (strVal == null || strVal == "")
                    {
                        SQvalues.Append("0");
                    }
                    else
                    {
                        SQvalues.Append(strVal);
                    }
                }
                else if (fd.Type == FormDataType.__EXP)
                {
                    // 表达式
                    SQests.Append(name);
                    if (strVal == null || strVal == "")
                    {
                        SQvalues.Append("NULL");
                    }
                    else
                    {
                        SQvalues.Append(strVal);
                    }
                }
                else
                {
                    // _STRING|__SQL|__XML
                    if (strVal == null || strVal == "")
                        strVal = "";
                    else
                        strVal = strVal.Trim();

                    // Same trimming, CheckSQLString call and TextPrefix/quote wrapping as in the
                    // update builder.
                    SQests.Append(name);
                    SQvalues.Append(FormDataList.TextPrefix);
                    SQvalues.Append(BzObject.CheckSQLString(strVal));
                    SQvalues.Append("'");
                }
                validate++;
            }

            // Nothing to insert gives an empty string, which Insert turns into -1.
            if (validate == 0)
            {
                return "";
            }

            // Result looks like "INSERT INTO t (a, b) VALUES (1, 'x')".
            StringBuilder strbfsql = new StringBuilder();
            strbfsql.Append("INSERT INTO ");
            strbfsql.Append(database);
            strbfsql.Append(" (");
            strbfsql.Append(SQests);
            strbfsql.Append(") VALUES (");
            strbfsql.Append(SQvalues);
            strbfsql.Append(")");

            return (strbfsql.ToString());
        }

        /// <summary>
        /// 更新记录(编辑)
        /// </summary>
        /// <param name="dnname"></param>
        /// <param name="recid"></param>
        /// <returns></returns>
        public bool Update(string dnname, int recid)
        {
            // Any statement of 20 characters or fewer counts as nothing to update and returns true
            // without touching the database. Example: table "t", one INT column "a" holding 0 and
            // Recid -1 give "UPDATE t SET a=0" (16 characters), which is skipped.
            string SQstr = GetSQLUpdateString(dnname, recid);
            if (SQstr.Length <= 20)
            {
                return true;
            }
            // The result is whatever BzObject.SQLExecute reports. Cast errors from the builder are
            // not caught here.
            return BzObject.SQLExecute(SQstr);
        }

        /// <summary>
        /// keyfield is both the column left out of SET and the WHERE column; it must be lowercase
        /// to match the lowercased column names.
        /// </summary>
        public bool Update(string dnname, string keyfield, int recid)
        {
            string SQstr = GetSQLUpdateString(dnname, keyfield, recid);
            if (SQstr.Length <= 20)
            {
                return true;
            }
            return BzObject.SQLExecute(SQstr);
        }

        /// <summary>
        /// 插入记录(新增)
        /// </summary>
        /// <param name="dnname"></param>
        /// <returns></returns>
        public int Insert(string dnname)
        {
            // Even the shortest non-empty INSERT text is longer than 10 characters, so only the
            // empty "nothing to insert" case returns -1.
            string SQstr = GetSQLInserString(dnname);
            if (SQstr.Length < 10) return -1;
            // Returns whatever BzObject.SQLInsert gives for the statement.
            return BzObject.SQLInsert(SQstr);
        }

        /// <summary>
        /// 根据记录的标识号确定更新(编辑)数据记录还是新增(新建数据记录)记录
        /// </summary>
        /// <param name="tablename"></param>
        public void SaveDataRecord(string tablename)
        {
            // Chooses between update and insert-with-key from an existence query. Any exception,
            // including cast errors from the builders, is logged through RuntimeError.DumpError
            // and swallowed, and the bool from Update is discarded, so the caller gets no success
            // signal.
            try
            {
                // Zero or negative record numbers are taken as invalid and nothing is saved.
                if (this.RecordID < 1) 
                    return; // 记录非法

                // 记录是否已经存在
                if (BzObject.SQLGetIntValue("SELECT RecordID FROM {0} WITH(NOLOCK) WHERE RecordID={1}", tablename, this.RecordID) > 0)
                {
                    // The existence query names the column RecordID literally, while Update builds
                    // its WHERE from FormDataList.IdentityName.
                    this.Update(tablename, this.RecordID);
                }
                else
                {
                    // Wraps the insert in SQL Server's SET IDENTITY_INSERT ON/OFF so the identity
                    // value from this row is stored as it is. If the builder returns an empty
                    // string, only the two SET statements run.
                    BzObject.SQLExecute("SET IDENTITY_INSERT dbo.[{0}] ON; {1} SET IDENTITY_INSERT dbo.[{0}] OFF;", tablename, this.GetSQLInserString(tablename, false)); // 保持原有自增键不变
                }
            }
            catch (Exception err)
            {
                // Errors are logged and not rethrown.
                RuntimeError.DumpError(err);
            }
            return;
        }

        public void SaveSpecialDataRecord(string tablename, string keyfield)
        {
            try
            {
                // ValueInt returns 0 for a missing or unconvertible key column, so such rows stop
                // at the check below.
                int dataid = this.ValueInt(keyfield);
                if (dataid < 1)
                    return;

                // 记录是否已经存在
                if (BzObject.SQLGetIntValue("SELECT {0} FROM {1} WITH(NOLOCK) WHERE {0}={2}", keyfield, tablename, dataid) > 0)
                {
                    // Updates by the named key field; the same lowercase requirement as the
                    // three-argument builder applies.
                    this.Update(tablename, keyfield, dataid);
                }
                else
                {
                    // Same keep-the-key insert as SaveDataRecord, with keyfield as the identity
                    // column.
                    BzObject.SQLExecute("SET IDENTITY_INSERT dbo.[{0}] ON; {1} SET IDENTITY_INSERT dbo.[{0}] OFF;", tablename, this.GetSQLInserString(tablename, keyfield, false)); // 保持原有自增键不变
                }
            }
            catch (Exception err)
            {
                // Errors are logged and not rethrown.
                RuntimeError.DumpError(err);
            }
            return;
        }

        // 排序比较函数
        public int CompareTo(FormDataRow rhs)
        {
            // The sign of the difference gives the order: RecordID 3 against 7 gives -4, so 3
            // sorts first. A null rhs throws.
            return this.RecordID - rhs.RecordID;
        }

        /// <summary>
        /// Stores val after converting it to the column's declared type. An unknown name is
        /// ignored. A conversion exception is swallowed and leaves the slot unchanged.
        /// </summary>
        public void UpdateFormDataType(string name, object val)
        {
            FormDataColumn fd = this.Define.GetColumnDefine(name);
            if (fd == null) return;

            try
            {
                switch (fd.Type)
                {
                    // Strings are trimmed; a null is stored as null, which then excludes the
                    // column from SQL.
                    case FormDataType.__STRING:
                        if (val == null)
                        {
                            this.Data[fd.Index] = val;
                        }
                        else
                        {
                            this.Data[fd.Index] = val.ToString().Trim();
                        }
                        break;
                    case FormDataType.__DATE:
                        this.Data[fd.Index] = Utils.GetObjectDateTimeValue(val);
                        break;
                    case FormDataType.__DATETIME:
                        this.Data[fd.Index] = Utils.GetObjectDateTimeValue(val);
                        break;
                    case FormDataType.__BOOL:
                        // Convert.ToString(null) gives "", which ConvertToBool maps to false; "否"
                        // maps to false and "yes" to true.
                        this.Data[fd.Index] = ConvertToBool(Convert.ToString(val));
                        break;
                    case FormDataType.__MONEY:
                        this.Data[fd.Index] = Utils.GetObjectDecimalValue(val);
                        break;
                    case FormDataType.__INT:
                        this.Data[fd.Index] = Utils.GetObjectIntegerValue(val);
                        break;
                    // Other types, such as __EXP or __DBNULL, are stored without conversion.
                    default:
                        this.Data[fd.Index] = val;
                        break;
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Stores the value as given. The SQL builders cast date and bool slots directly, so a
        /// wrong type here only fails later when SQL is built.
        /// </summary>
        public void UpdateFormDataObject(string name, object val)
        {
            FormDataColumn fd = this.Define.GetColumnDefine(name);
            if (fd == null)
                return;

            this.Data[fd.Index] = val;
        }

        /// <summary>
        /// These typed overloads store the boxed value without checking it against the column type.
        /// UpdateFormData("price", 5) on a __MONEY column stores an int 5, which ValueDecimal and
        /// the SQL builders still handle.
        /// </summary>
        public void UpdateFormData(string name, int val)
        {
            FormDataColumn fd = this.Define.GetColumnDefine(name);
            if (fd == null)
                return;

            this.Data[fd.Index] = val;
        }

        /// <summary>
        /// A bool stored here is the form the update builder's bool cast needs.
        /// </summary>
        public void UpdateFormData(string name, bool val)
        {
            FormDataColumn fd = this.Define.GetColumnDefine(name);
            if (fd == null)
                return;

            this.Data[fd.Index] = val;
        }

        /// <summary>
        /// Setting the slot to null makes the SQL builders and the XML writer skip the column, and
        /// makes the readers return their defaults.
        /// </summary>
        public void ResetFormData(string name)
        {
            FormDataColumn fd = this.Define.GetColumnDefine(name);
            if (fd == null)
                return;

            this.Data[fd.Index] = null;
        }

        /// <summary>
        /// A null string clears the slot, just as ResetFormData does.
        /// </summary>
        public void UpdateFormData(string name, string val)
        {
            FormDataColumn fd = this.Define.GetColumnDefine(name);
            if (fd == null)
                return;

            this.Data[fd.Index] = val;

        }

        /// <summary>
        /// Same stored-as-given rule for decimal.
        /// </summary>
        public void UpdateFormData(string name, decimal val)
        {
            FormDataColumn fd = this.Define.GetColumnDefine(name);
            if (fd == null)
                return;

            this.Data[fd.Index] = val;
        }

        /// <summary>
        /// A float is stored as given; the numeric readers convert it when it is read.
        /// </summary>
        public void UpdateFormData(string name, float val)
        {
            FormDataColumn fd = this.Define.GetColumnDefine(name);
            if (fd == null)
                return;

            this.Data[fd.Index] = val;
        }

        /// <summary>
        /// Date and datetime columns need a DateTime here for the SQL builders' casts to succeed.
        /// </summary>
        public void UpdateFormData(string name, DateTime val)
        {
            FormDataColumn fd = this.Define.GetColumnDefine(name);
            if (fd == null)
                return;

            this.Data[fd.Index] = val;
        }

        /// <summary>
        /// 检查并处理字段的值
        /// </summary>
        /// <param name="name"></param>
        /// <param name="callback"></param>
        public bool CheckData(string name, Predicate<FormData> callback)
        {
            // Returns false only for an unknown column or a null/DBNull value. Otherwise it calls
            // callback with a FormData made by fd.CreateFormData and returns true, even if that
            // call throws. The callback's own bool result is ignored.
            FormDataColumn fd = this.Define.GetColumnDefine(name);
            if (fd == null) return false;
            try
            {
                object val = this.Data[fd.Index];
                if (val == null || val == DBNull.Value)
                {
                    return false;
                }

                callback(fd.CreateFormData(val));
            }
            catch (Exception)
            {
            }
            return true;
        }

        /// <summary>
        /// 根据名称读取字段值
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public object GetObject(string name)
        {
            // Returns null for an unknown name. The catch covers a column Index outside the Data
            // array.
            FormDataColumn fd = this.Define.GetColumnDefine(name);
            if (fd == null) return null;
            try
            {
                return this.Data[fd.Index];
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Checks only that the column is defined; it says nothing about whether the slot holds a
        /// value.
        /// </summary>
        public bool ItemExist(string name)
        {
            FormDataColumn fd = this.Define.GetColumnDefine(name);
            if (fd == null) return false;
            return true;
        }

        /// <summary>
        /// Parses the XML text of the "Attributes" column on first access and caches the result. If
        /// CreateFromXml returns null, the field stays null and the next access parses again.
        /// </summary>
        public FormDataList Attributes
        {
            get
            {
                if (this._Attributes == null)
                {
                    this._Attributes = FormDataList.CreateFromXml(this.ValueString("Attributes"));
                }
                return this._Attributes;
            }
        }

        /// <summary>
        /// 读取年月日
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public string ItemDateString(string name)
        {
            // Takes the display text and cuts it at the first space, which drops a time part: "A
            // B" becomes "A". A space at position 0 is not cut. The result then depends on the
            // DATETIMEEDITFMT label used by Display.
            string dateString = this.ItemString(name);
            int i = dateString.IndexOf(" ");
            if (i > 0)
                dateString = dateString.Substring(0, i);

            // 默认的,无真实值时的
            if (dateString == "1753-1-1" || dateString == "1753-01-01" || dateString == "1900-01-01")
            {
                return "";
            }
            return dateString;
        }

        /// <summary>
        /// 读取年月日时分秒
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public string ItemDateTimeString(string name)
        {
            // Keeps at most the first 16 characters; with a "yyyy-MM-dd HH:mm:ss" layout that
            // keeps up to the minutes.
            string dateString = this.ItemString(name);
            if (dateString.Length <= 16)
                return dateString;
            return dateString.Substring(0, 16);
        }

        public string ValueString(string name)
        {
            try
            {
                // ItemString already catches conversion errors; this extra catch also covers
                // failures such as a null Define.
                return this.ItemString(name);
            }
            catch (Exception)
            {
                return "";
            }
        }

        public string ValueStringUpCase(string name)
        {
            // ToUpper uses the current culture.
            return this.ValueString(name).ToUpper();
        }

        /// <summary>
        /// Turns a slot value into display text according to its column type. Date and datetime use
        /// format strings from ConstLabel. A cast failure throws to the caller; ItemString catches
        /// it.
        /// </summary>
        public string Display(FormDataType Type, object val)
        {
            if (val == null) return "";
            switch (Type)
            {
                case FormDataType.__STRING:
                    return val.ToString().Trim();
                case FormDataType.__DATE:
                    DateTime dtv = (DateTime)val;
                    if (dtv == FormDataList.INVALIDDATETIME)
                    {
                        return "";
                    }
                    // INVALIDDATETIME shows as empty, so an unset date and the marker look the
                    // same.
                    return dtv.ToString(ConstLabel.GetLabel(ConstLabel.LABEL.DATETIMEEDITFMT));
                case FormDataType.__DATETIME:
                    DateTime dtv1 = (DateTime)val;
                    if (dtv1 == FormDataList.INVALIDDATETIME)
                    {
                        return "";
                    }
                    return dtv1.ToString(ConstLabel.GetLabel(ConstLabel.LABEL.DATETIMEFORMAT));
                case FormDataType.__BOOL:
                    // Bools display as "是"/"否". ConvertToBool treats "否" as false, so ValueBool
                    // can read the display text back.
                    if ((bool)val) return "是";
                    return "否";
                case FormDataType.__MONEY:
                    // The value's text is parsed back to double and then formatted with
                    // MONEYFORMAT; both steps use the current culture.
                    return Convert.ToDouble(val.ToString()).ToString(FormDataList.MONEYFORMAT);
                case FormDataType.__INT:
                    return val.ToString();
                default:
                    return val.ToString();
            }
        }

        /// <summary>
        /// 读取货币值
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public double ValueMoney(string name)
        {
            // Multiplies by 100, rounds with Convert.ToInt64 (half to even) and divides by 100.
            // Examples: 0.125 becomes 12.5, then 12, then 0.12; 0.375 becomes 37.5, then 38, then
            // 0.38.
            return Convert.ToInt64(this.ValueFloat(name) * 100) / 100.0;
        }

        public string ItemString(string name)
        {
            // Returns "" for an unknown column, a null or DBNull value, or any error in Display.
            FormDataColumn fd = this.Define.GetColumnDefine(name);
            if (fd == null) return "";
            try
            {
                object val = this.Data[fd.Index];
                if (val == null || val == DBNull.Value)
                {
                    return "";
                }
                return this.Display(fd.Type, val);
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// 根据文本信息转换为布尔值类型
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static bool ConvertToBool(string text)
        {
            // Rules: "", "0", "false" in any case, and "否" are false; everything else, including
            // "no" and "1", is true. A null text throws at ToLower; the callers shown always pass
            // non-null text.
            string lower = text.ToLower();
            if (lower.Length == 0) return false;
            if (lower == "0") return false;
            if (lower == "false" || lower == "否")
                return false;
            return true;
        }

        public bool ValueBool(string name)
        {
            // Goes through the display text, so a bool column's "是"/"否" and an int column's "0"
            // both map back correctly.
            return ConvertToBool(this.ItemString(name));
        }

        public ulong ValueUInt64(string name)
        {
            try
            {
                object val = this.GetObject(name);
                if (val == null || val == DBNull.Value)
                {
                    return 0;
                }

                // Converts through Int64 and then casts. In the default unchecked context a
                // negative value wraps, so -1 becomes all bits set, and BitValue then sees every
                // bit as true.
                return (ulong)Convert.ToInt64(val);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        public int ValueInt(string name)
        {
            try
            {
                object val = this.GetObject(name);
                if (val == null || val == DBNull.Value)
                {
                    return 0;
                }

                // Convert.ToInt32 rounds fractional values half to even (2.5 becomes 2). Text that
                // cannot be parsed, or a value outside the int range, throws and returns 0.
                return Convert.ToInt32(val);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// null and DBNull return INVALIDDATETIME, while a conversion failure returns the DateTime
        /// built in the catch below; callers comparing against INVALIDDATETIME detect the failure
        /// case only if the two values are equal.
        /// </summary>
        public DateTime ValueDateTime(string name)
        {
            try
            {
                object val = this.GetObject(name);
                if (val == null || val == DBNull.Value)
                {
                    return FormDataList.INVALIDDATETIME;
                }

                return Convert.ToDateTime(val);
            }
            catch (Exception)
            {
                return new DateTime(1753, 1, 1);
            }
        }

        /// <summary>
        /// Missing or unconvertible values format as zero money.
        /// </summary>
        public string ItemMoneyString(string name)
        {
            return this.ValueFloat(name).ToString(FormDataList.MONEYFORMAT);
        }

        /// <summary>
        /// Same null/DBNull/error-to-0 pattern as ValueInt, with decimal precision kept.
        /// </summary>
        public decimal ValueDecimal(string name)
        {
            try
            {
                object val = this.GetObject(name);
                if (val == null || val == DBNull.Value)
                {
                    return 0;
                }

                return Convert.ToDecimal(val);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Same pattern as ValueDecimal; ValueMoney and ItemMoneyString build on this.
        /// </summary>
        public double ValueFloat(string name)
        {
            try
            {
                object val = this.GetObject(name);
                if (val == null || val == DBNull.Value)
                {
                    return 0;
                }

                return Convert.ToDouble(val);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Same pattern with 64-bit range, so values too large for ValueInt still read correctly.
        /// </summary>
        public Int64 ValueLong(string name)
        {
            try
            {
                object val = this.GetObject(name);
                if (val == null || val == DBNull.Value)
                {
                    return 0;
                }

                return Convert.ToInt64(val);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Only a stored byte[] is returned; any other type fails the cast and returns null.
        /// </summary>
        public byte[] ValueByteArray(string name)
        {
            try
            {
                object val = this.GetObject(name);
                if (val == null || val == DBNull.Value)
                {
                    return null;
                }

                return (byte[])val;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Reads a slot by position with no guard; an index outside Data throws
        /// IndexOutOfRangeException.
        /// </summary>
        public object GetObjectByIndex(int idx)
        {
            return this.Data[idx];
        }

        /// <summary>
        /// Convert.ToInt32(null) gives 0, and DBNull or unparsable text throws and also gives 0, so
        /// 0 cannot be told apart from "no value".
        /// </summary>
        public virtual int IntValue(int idx)
        {
            try
            {
                return Convert.ToInt32(this.Data[idx]);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Same as IntValue for decimal; used by IsMatch for __MONEY columns.
        /// </summary>
        public decimal DecimalValue(int idx)
        {
            try
            {
                return Convert.ToDecimal(this.Data[idx]);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Same conversion pattern, returning double.
        /// </summary>
        public double FloatValue(int idx)
        {
            try
            {
                return Convert.ToDouble(this.Data[idx]);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Convert.ToDateTime(null) gives DateTime.MinValue, not INVALIDDATETIME; only a conversion
        /// exception returns INVALIDDATETIME.
        /// </summary>
        public DateTime DateTimeValue(int idx)
        {
            try
            {
                return Convert.ToDateTime(this.Data[idx]);
            }
            catch (Exception)
            {
                return FormDataList.INVALIDDATETIME;
            }
        }

        /// <summary>
        /// DBNull counts as not null here. An index out of range makes both IsNull and IsNotNull
        /// return false.
        /// </summary>
        public bool IsNull(int idx)
        {
            try
            {
                return this.Data[idx] == null;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The same out-of-range case returns false here as well.
        /// </summary>
        public bool IsNotNull(int idx)
        {
            try
            {
                return this.Data[idx] != null;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Convert.ToString(null) gives "", and other values use their culture-dependent ToString;
        /// the result is trimmed. Unlike ItemString, it does not use Display.
        /// </summary>
        public string StringValue(int idx)
        {
            try
            {
                return Convert.ToString(this.Data[idx]).Trim();
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// 生成固定长度代号(3-000001,-2-000002)
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public string RecordIDString(string name)
        {
            // Zero shows as a placeholder built from HTML non-breaking spaces and asterisks.
            // Others are padded to six digits: 42 becomes "000042" and -7 becomes "(000007)".
            int id = this.ValueInt(name);
            if (id == 0) return "&nbsp;*****&nbsp;";
            else if (id < 0)
                return "(" + Math.Abs(id).ToString("D6") + ")";
            return id.ToString("D6");
        }

        // 支持的键格式(S1_16)
        public bool BitValue(string name)
        {
            try
            {
                // A key such as "S1_16" is split at its last underscore into column "S1" and bit
                // 16; a stored value of 65536 has that bit set, so the result is true. A name with
                // no underscore makes Substring throw, which returns false.
                int idx = name.LastIndexOf("_");
                string name1 = name.Substring(0, idx);
                int iBit = Convert.ToInt32(name.Substring(idx + 1));
                ulong iVal = this.ValueUInt64(name1);
                // For a ulong, C# uses only the low 6 bits of the shift count, so bit 64 behaves
                // as bit 0.
                ulong uVal = ((ulong)1 << iBit);
                if ((iVal & uVal) != 0)
                {
                    return true;
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Evaluates one "column op value" condition against this row. The right side is converted
        /// to the left column's type: __INT, __MONEY and __DATETIME compare as numbers or times,
        /// and every other type compares by trimmed text with string.CompareTo, which is
        /// culture-sensitive. An unknown column returns false.
        /// </summary>
        public bool IsMatch(SQLCondition condition)
        {
            FormDataColumn fd = this.Define.GetColumnDefine(condition.Left.Token);
            if (fd == null) return false;

            // Equality branch; the right side is converted again in each type branch, so its own
            // conversion rules apply.
            if (condition.Expres == SQLExpres.EQUAL)
            {
                if (fd.Type == FormDataType.__INT)
                {
                    int val = condition.Right.ToInteger();
                    if (this.IntValue(fd.Index) == val)
                    {
                        return true;
                    }
                    return false;
                }
                else if (fd.Type == FormDataType.__MONEY)
                {
                    decimal val = condition.Right.ToDecimal();
                    if (this.DecimalValue(fd.Index) == val)
                    {
                        return true;
                    }
                    return false;
                }
                else if (fd.Type == FormDataType.__DATETIME)
                {
                    DateTime val = condition.Right.ToDateTime();
                    if (this.DateTimeValue(fd.Index) == val)
                    {
                        return true;
                    }
                    return false;
                }
                else
                {
                    // __DATE and __BOOL columns land here too, so they compare Convert.ToString
                    // text such as "True", not the Display text.
                    string val = condition.Right.ToString();
                    if (this.StringValue(fd.Index).CompareTo(val) == 0)
                    {
                        return true;
                    }
                    return false;
                }
            }
            else if (condition.Expres == SQLExpres.NOT_EQUAL)
            {
                if (fd.Type == FormDataType.__INT)
                {
                    int val = condition.Right.ToInteger();
                    if (this.IntValue(fd.Index) != val)
                    {
                        return true;
                    }
                    return false;
                }
                else if (fd.Type == FormDataType.__MONEY)
                {
                    decimal val = condition.Right.ToDecimal();
                    if (this.DecimalValue(fd.Index) != val)
                    {
                        return true;
                    }
                    return false;
                }
                else if (fd.Type == FormDataType.__DATETIME)
                {
                    DateTime val = condition.Right.ToDateTime();
                    if (this.DateTimeValue(fd.Index) != val)
                    {
                        return true;
                    }
                    return false;
                }
                else
                {
                    string val = condition.Right.ToString();
                    if (this.StringValue(fd.Index).CompareTo(val) != 0)
                    {
                        return true;
                    }
                    return false;
                }
            }
            else if (condition.Expres == SQLExpres.GREAT || condition.Expres == SQLExpres.BETWEEN_A)
            {
                if (fd.Type == FormDataType.__INT)
                {
                    int val = condition.Right.ToInteger();
                    if (this.IntValue(fd.Index) > val)
                    {
                        return true;
                    }
                    return false;
                }
                else if (fd.Type == FormDataType.__MONEY)
                {
                    decimal val = condition.Right.ToDecimal();
                    if (this.DecimalValue(fd.Index) > val)
                    {
                        return true;
                    }
                    return false;
                }
                else if (fd.Type == FormDataType.__DATETIME)
                {
                    DateTime val = condition.Right.ToDateTime();
                    return this.DateTimeValue(fd.Index) > val;
                }
                else
                {
                    string val = condition.Right.ToString();
                    if (this.StringValue(fd.Index).CompareTo(val) > 0)
                    {
                        return true;
                    }
                    return false;
                }
            }
            else if (condition.Expres == SQLExpres.GREAT_EQUAL)
            {
                if (fd.Type == FormDataType.__INT)
                {
                    int val = condition.Right.ToInteger();
                    if (this.IntValue(fd.Index) >= val)
                    {
                        return true;
                    }
                    return false;
                }
                else if (fd.Type == FormDataType.__MONEY)
                {
                    decimal val = condition.Right.ToDecimal();
                    if (this.DecimalValue(fd.Index) >= val)
                    {
                        return true;
                    }
                    return false;
                }
                else if (fd.Type == FormDataType.__DATETIME)
                {
                    DateTime val = condition.Right.ToDateTime();
                    if (this.DateTimeValue(fd.Index) >= val)
                    {
                        return true;
                    }
                    return false;
                }
                else
                {
                    string val = condition.Right.ToString();
                    if (this.StringValue(fd.Index).CompareTo(val) >= 0)
                    {
                        return true;
                    }
                    return false;
                }
            }
            else if (condition.Expres == SQLExpres.LESS || condition.Expres == SQLExpres.BETWEEN_B)
            {
                if (fd.Type == FormDataType.__INT)
                {
                    int val = condition.Right.ToInteger();
                    if (this.IntValue(fd.Index) < val)
                    {
                        return true;
                    }
                    return false;
                }
                else if (fd.Type == FormDataType.__MONEY)
                {
                    decimal val = condition.Right.ToDecimal();
                    if (this.DecimalValue(fd.Index) < val)
                    {
                        return true;
                    }
                    return false;
                }
                else if (fd.Type == FormDataType.__DATETIME)
                {
                    DateTime val = condition.Right.ToDateTime();
                    if (this.DateTimeValue(fd.Index) < val)
                    {
                        return true;
                    }
                    return false;
                }
                else
                {
                    string val = condition.Right.ToString();
                    if (this.StringValue(fd.Index).CompareTo(val) < 0)
                    {
                        return true;
                    }
                    return false;
                }
            }
            else if (condition.Expres == SQLExpres.LESS_EQUAL)
            {
                if (fd.Type == FormDataType.__INT)
                {
                    int val = condition.Right.ToInteger();
                    if (this.IntValue(fd.Index) <= val)
                    {
                        return true;
                    }
                    return false;
                }
                else if (fd.Type == FormDataType.__MONEY)
                {
                    decimal val = condition.Right.ToDecimal();
                    if (this.DecimalValue(fd.Index) <= val)
                    {
                        return true;
                    }
                    return false;
                }
                else if (fd.Type == FormDataType.__DATETIME)
                {
                    DateTime val = condition.Right.ToDateTime();
                    if (this.DateTimeValue(fd.Index) <= val)
                    {
                        return true;
                    }
                    return false;
                }
                else
                {
                    string val = condition.Right.ToString();
                    if (this.StringValue(fd.Index).CompareTo(val) <= 0)
                    {
                        return true;
                    }
                    return false;
                }
            }

            // Any operator not handled above does not match.
            return false;
        }

        // 复制缓冲区的内容到当前只有3层结构的数据集中
        // 把缓冲区的内容覆盖到本Format的默认值结构中
        public void UpdateCache(FormDataRow objCache)
        {
            // Copies values by column name from objCache into the matching slots here; columns
            // missing from this Define are skipped. Slot contents are shared, not copied. An
            // exception stops the loop and keeps the values already copied.
            try
            {
                foreach (FormDataColumn fd in objCache.Define.Values)
                {
                    FormDataColumn srcfd = this.Define.GetColumnDefine(fd.Name);
                    if (srcfd == null)
                        continue;

                    this.Data[srcfd.Index] = objCache.Data[fd.Index];
                }
            }
            catch (Exception)
            { }
        }

        // 根据复制目录复制数据
        public void UpdateCache(FormDataRow objCache, List<IDPair> CopyIdx)
        {
            // Each pair maps a source index (m_Value) to a destination index (m_RecordID), so no
            // names are looked up. An out-of-range pair silently stops the remaining copies.
            try
            {
                foreach (IDPair idp in CopyIdx)
                {
                    this.Data[idp.m_RecordID] = objCache.Data[idp.m_Value];
                }
            }
            catch (Exception)
            { }
        }

        // 复制当前缓冲区的内容到缓冲区描述的数组中
        public void UpdateCache(FormDataList objBzObject)
        {
            // Copies the list's values into this row. It does nothing when the list's RecordID is
            // below 1 and skips entries marked Disable.
            try
            {
                if (objBzObject.RecordID < 1)
                    return;

                foreach (FormData fd in objBzObject.Values)
                {
                    if (fd.Disable == true)
                        continue;

                    FormDataColumn src = null;
                    // Looks up the lowercased name directly in Define.Define, so this works only
                    // if that dictionary's keys are lowercase.
                    if (this.Define.Define.TryGetValue(fd.Name.ToLower(), out src) == false)
                    {
                        continue;
                    }

                    this.Data[src.Index] = fd.Val;
                }
            }
            catch (Exception err)
            {
                // Errors are logged through DataProcessorsBase.DumpError and not rethrown.
                DataProcessorsBase.DumpError(err);
            }
        }

        public FormDataRow Clone()
        {
            // The clone shares the same Define and the same slot contents, copied slot by slot.
            // Flag and the attribute cache are not copied, so the clone starts with Flag 0 and
            // parses its attributes again.
            FormDataRow obj = new FormDataRow(this.Define);
            obj.RecordID = this.RecordID;
            for (int i = 0; i < this.Data.Length; i++)
            {
                obj.Data[i] = this.Data[i];
            }

            return obj;
        }

        /// <summary>
        /// 每个单株导出XML
        /// </summary>
        public void WriteRecordToXML(XmlTextWriter myXmlWriter)
        {
            // Writes each non-null slot as an attribute named after the lowercased column name,
            // with trimmed ToString text. An element start tag must already be open, which ToXML
            // ensures. Like the SQL builders, it pairs slots by list position.
            List<FormDataColumn> valueList = this.Define.Values;
            for (int i = 0; i < valueList.Count; i++)
            {
                FormDataColumn fd = valueList[i];
                object val = this.Data[i];
                if (val == null) continue;
                string tag = fd.Name.ToLower();
                myXmlWriter.WriteAttributeString(tag, val.ToString().Trim());
            }
        }

        public string ToXML(string tagname)
        {
            try
            {
                // The writer is closed before the StringWriter is read so that all buffered output
                // is flushed into it. Any exception returns an empty string.
                StringWriter stringWriter = new StringWriter();
                XmlTextWriter myXmlWriter = new XmlTextWriter(stringWriter);
                myXmlWriter.Formatting = Formatting.Indented;
                myXmlWriter.Indentation = 2;
                myXmlWriter.WriteStartElement(tagname);
                this.WriteRecordToXML(myXmlWriter);
                myXmlWriter.WriteEndElement();
                myXmlWriter.Close();

                return stringWriter.ToString();
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Renders the template by resolving each item name to text. The order is: column by name,
        /// then the column under its CommonDictionary internal name, then the Attributes parameter
        /// (which hides the property of the same name), then callback. The text is then formatted
        /// and cut to length before it is appended. A null template renders nothing.
        /// </summary>
        public void Rendering(iPageBuiler AjaxBuilder, PageAttribute docPageID, FormDataList Attributes, TemplateSets objTemplate, RenderingCallbak callback, FormatCallbakDelegate FormatCallbak)
        {
            if (objTemplate == null)
                return;

            objTemplate.Rendering(AjaxBuilder, new TemplateSets.RenderingCallBack(
                delegate(iPageBuiler Texline, TemplateItem ele)
                {
                    string key = ele.Name;
                    FormDataColumn fd = this.Define.GetColumnDefine(key);
                    if (fd == null)
                    {
                        // 尝试别名
                        key = CommonDictionary.Instance.GetInternalName(key);
                        fd = this.Define.GetColumnDefine(key);
                    }
                    string val = null;
                    if (fd != null)
                    {
                        // The key may be the alias-resolved name; a "capacity" of 0 shows as "不限".
                        val = this.ValueString(key);
                        if (key == "capacity" && val == "0")
                        {
                            val = "不限";
                        }
                    }
                    else
                    {
                        // The callback is asked only when the attribute list is empty or lacks the
                        // key; if nothing resolves, val stays null.
                        if (Attributes != null && Attributes.Count > 0)
                        {
                            int idx = Attributes.GetObjectIndex(key);
                            if (idx >= 0)
                            {
                                val = Attributes.ItemString(idx);
                            }
                            else if (callback != null)
                            {
                                val = callback(docPageID, this, ele);
                            }
                        }
                        else if (callback != null)
                        {
                            val = callback(docPageID, this, ele);
                        }
                    }
                    // Only text longer than 10 characters goes through FormatCallbak, so a
                    // 10-character value is never reformatted. Formatting happens before
                    // truncation, so MaxLength limits the formatted text.
                    if (val != null && val.Length > 10 && FormatCallbak != null)
                    {
                        val = FormatCallbak(docPageID.LibraryID, val);
                    }
                    if (ele.MaxLength > 0 && val != null && ele.MaxLength < val.Length)
                    {
                        // Example: MaxLength 5 turns "abcdefgh" into "abcde". A MaxLength of 0 or
                        // less means no limit.
                        val = val.Substring(0, ele.MaxLength);
                    }
                    Texline.Append(val);
                }));
        }

        public void SQLUpdate(string msgfmt, params object[] msgval)
        {
            // Fills msgval into msgfmt with string.Format and parses the result as SQL through
            // CacheSQL; each SET-style condition in Updates is then applied to this row through
            // UpdateFormDataType.
            CacheSQL objSQL = new CacheSQL(string.Format(msgfmt, msgval));
            foreach (SQLCondition condition in objSQL.Updates)
            {
                if (condition.Right.Aggregate == AGGREGATETYPE.DATEDIFF)
                {
                    // Reads the datetime of the column named inside the DATEDIFF, found by
                    // TargetType.Index, which is not necessarily the left column.
                    DateTime dttime = this.DateTimeValue(condition.Right.TargetType.Index);
                    // Adds 59 seconds before taking whole minutes, so any started minute counts. A
                    // gap of 61 seconds gives 120/60 = 2, and 60 seconds gives 119/60 = 1.98,
                    // which truncates to 1.
                    int val = (int)((condition.Right.ToDateTime().AddSeconds(59) - dttime).TotalMinutes);
                    this.UpdateFormDataType(condition.Left.Token, val);
                }
                else
                {
                    // Other assignments store the parsed right value, converted to the left
                    // column's type; unknown left names are ignored.
                    this.UpdateFormDataType(condition.Left.Token, condition.Right.Value);
                }
            }
        }
    }
}
