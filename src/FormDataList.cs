/*
 * Holds one record as an ordered, indexed list of named, typed FormData items and converts it to
 * and from many forms: typed getters that fall back to 0, empty text or a sentinel date, SQL
 * UPDATE and INSERT text, XML attributes or elements, JSON and JavaScript literals, a Base64
 * separator-delimited string, and binary serialization. Input comes through FromXML, AppendArray,
 * SetData or AddUserInput, and AddUserInput's key prefixes pick the item type. Most output
 * builders walk Container in order and skip disabled items. RecordID is kept outside the items. A
 * static per-table template cache, filled through the virtual LoadType, limits which XML values
 * FromXML accepts.
 */
using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Data;
using System.Diagnostics;
using System.Data.SqlClient;
using System.Runtime.Serialization;
using System.Collections.Generic;
using System.Linq;
using MelraBex;

namespace MelraBex
{
	/// <summary>
	/// There some utilities functions here.
	/// </summary>
	[Serializable()]
	[DebuggerDisplay("Name={m_ListName}, RecordID={RecordID}, Count={Count}")]
	public class FormDataList : ObjectIndexContainer<FormData>, IFormDataReader, IDisposable, ISerializable, IRuntimeCache
	{
		// data type codes of CreateItem(short, ...) for imported text blocks
		public enum DATATYPE : short { DATA_BLOCK = (short)BZ_OBJECT_DATATYPE.AJAXBLOCK }
		public DOCTYPE CacheType { get; set; }
		public StringBuilder m_ErrorMessage;
		/// <summary>
		/// Default identity column name. Constructors store its lower-case form, so changing it
		/// affects only lists created afterwards.
		/// </summary>
		public static string IdentityName = "RecordID";
		/// <summary>
		/// Put in front of every text value in generated SQL so the literal reads N'...'. The
		/// closing quote is appended separately by GetSQLUpdateString and GetSQLInserString.
		/// </summary>
		public static string TextPrefix = "N'";
		public string m_ListName;
		/// <summary>
		/// Lower-cased copy of IdentityName set by the constructor. UPDATE leaves this column out
		/// of its SET list and uses it in its WHERE clause. INSERT leaves it out when noIdentity is
		/// true.
		/// </summary>
		public string m_IdentityName;
		/// <summary>
		/// Read in this class only by GetObjectDebugInfo, which shows it as a bookkeeping row.
		/// </summary>
		public int m_RefCount = 0;
		/// <summary>
		/// Backing field of RecordID. It is kept apart from the items, and Reset sets it back to
		/// zero after clearing them.
		/// </summary>
		public int m_DataSetRecordID=0;
		public bool m_HasTypeDefine = false;
		/// <summary>
		/// Stamped at construction. DumpError reports the time elapsed since then as a TimeSpan.
		/// </summary>
		public DateTime m_RequestedTime;
		/// <summary>
		/// Set by AddUserInput when the control key _9chinesenumeric arrives with the value OFF.
		/// From then on, plain unprefixed values pass through Utils.ToDBC before they are stored.
		/// </summary>
		private bool ConvertChineseNumeric = false;
		public bool m_SuppressesErrorReport;
		/// <summary>
		/// Sentinel for "no date". Converters return it on failure, and the SQL builders write null
		/// for a date equal to it. 1753-01-01 is the smallest value the SQL Server datetime type
		/// accepts.
		/// </summary>
		public static readonly DateTime INVALIDDATETIME = new DateTime(1753, 1, 1, 0, 0, 0);
		public static readonly DateTime DATE1900_01_01 = new DateTime(1900, 1, 1, 0, 0, 0);
		/// <summary>
		/// Two fixed decimals with optional integer digits. 5 gives "5.00", and 0.5 gives ".50"
		/// because '#' digits are optional. The decimal separator follows the current culture.
		/// </summary>
		public static readonly string MONEYFORMAT = "#######.00";
		/// <summary>
		/// True only for a date strictly before today whose year is greater than 1900. A date in
		/// the year 1900 gives false because the year test is strict. Today itself gives false
		/// because DateTime.Today is midnight and the comparison is strict.
		/// </summary>
		public static bool IsPassed(DateTime dt)
		{
			if (dt.Year > STARTYEAR && dt < DateTime.Today)
			{
				return true;
			}
			return false;
		}

		public static readonly string DATEFORMAT = "yyyy-MM-dd";
		public static readonly string DATETIMEFORMAT = "yyyy-MM-dd HH:mm";
		/// <summary>
		/// Character code 0x1E, used by Encoding and Decoding to separate fields.
		/// </summary>
		public const int ISO2709_FS = 0x1E;
		public const int STARTYEAR = 1900;

		//--------------------------------------------------------
		public bool m_VerifyItemExist = true;
		/// <summary>
		/// Every regular constructor ends up here. The name may be null, because the parameterless
		/// and container-type constructors pass null. The error buffer is created here so that
		/// DumpError can append to it.
		/// </summary>
		public FormDataList(string name)
		{
			m_ListName = name;
			m_RequestedTime = DateTime.Now;
			m_IdentityName = IdentityName.ToLower();
			m_ErrorMessage = new StringBuilder();
		}

		public FormDataList() : this(null) { }

		public FormDataList(CONTAINERTYPE containertype) : this(null)
		{
			m_ContainerType = containertype;
		}

		/// <summary>
		/// A null list clears this one and zeroes RecordID through Reset. A list with the same
		/// OrdinalID, including this list itself, changes nothing. Otherwise the base SetContainer
		/// takes over the other list's items, and its RecordID is copied as well.
		/// </summary>
		public void SetContainer(FormDataList list)
		{
			if (list == null)
			{
				Reset();
				return;
			}
			if (this.OrdinalID == list.OrdinalID)
			{
				return;
			}
			base.SetContainer(list);
			RecordID = list.RecordID;
		}
		/// <summary>
		/// Copies into target rather than creating a new list. The record id and container type are
		/// copied, and the FormData references themselves are appended to target's container.
		/// List.AddRange copies references, so both lists then share the same item objects.
		/// </summary>
		public void Clone(FormDataList target)
		{
			target.m_DataSetRecordID = m_DataSetRecordID;
			target.m_ContainerType = m_ContainerType;
			target.Container.AddRange(this.Container);
			target.RecordID = RecordID;
		}
		/// <summary>
		/// Process-wide cache of template lists built by GetObjectTemplate, keyed by table name and
		/// shared by all instances. Nothing in this class removes entries from it.
		/// </summary>
		private static Dictionary<string, FormDataList> m_BZTypeList = new Dictionary<string, FormDataList>();
		/// <summary>
		/// On a cache hit, the cached template's items, disabled ones included, are merged into
		/// this list with overwrite, and the template is returned. On a miss, LoadType must fill
		/// this list and return true. Its items are then copied into a new template cached under
		/// the table name. An empty name, a failed load or any exception yields null.
		/// </summary>
		public FormDataList GetObjectTemplate(string table)
		{
			if (string.IsNullOrEmpty(table))
			{
				return null;
			}
			try
			{
				FormDataList theobj;
				if (m_BZTypeList.TryGetValue(table, out theobj))
				{
					// Merging the template here is what makes the table's columns exist as items,
					// which FromXML(XmlNode, string) relies on when it decides whether a name is
					// known.
					AppendArray(theobj, true, true);
					return theobj;
				}
				if (LoadType(table) == true)
				{
					FormDataList templeobj = new FormDataList();
					templeobj.AppendArray(this, true, true);
					// Dictionary.Add throws on a duplicate key, and the catch below turns that
					// into a null result.
					m_BZTypeList.Add(table, templeobj);
					return templeobj;
				}
			}
			catch (Exception e1)
			{
			}

			return null;
		}

		/// <summary>
		/// Drops references and clears the items. Afterwards m_ErrorMessage is null, so DumpError
		/// would throw on its Length check and the list must not be reused.
		/// </summary>
		public virtual void Dispose()
		{
			m_ErrorMessage = null;
			m_ListName = null;
			m_IdentityName = null;
			Clear();
		}

		//===================================================================
		public int RecordID
		{
			get
			{
				// Reads through the virtual GetDataSetRecordID, so an override changes what
				// RecordID returns while the setter still writes m_DataSetRecordID.
				return GetDataSetRecordID();
			}
			set
			{
				m_DataSetRecordID = value;
			}
		}

		public virtual int GetDataSetRecordID()
		{

			return m_DataSetRecordID;
		}

		//------------------------------------------------------------------
		public bool CheckData(string name, Predicate<FormData> callback)
		{
			// The callback's boolean result is ignored. The return value only reports whether the
			// indexer found an item for the name.
			FormData col = this[name];
			if (col == null)
			{
				return false;
			}
			callback(col);
			return true;
		}

		/// <summary>
		/// Base of all the Value* getters. It returns null for a missing item, a disabled item or
		/// an item typed __DBNULL, and otherwise the raw Val. It uses GetBaseObject rather than the
		/// indexer.
		/// </summary>
		public virtual object GetObject(string name)
		{
			FormData col = GetBaseObject(name);
			if (col == null || col.Disable || col.Type == FormDataType.__DBNULL)
				return null;
			return col.Val;
		}

		/// <summary>
		/// Keeps only the text before the first space, so a display like "yyyy-MM-dd HH:mm" is
		/// reduced to its date part. A space at index 0 is not cut, because idx must be greater
		/// than 0.
		/// </summary>
		public string ItemDateString(string name)
		{
			string text = ItemString(name);
			int idx = text.IndexOf(" ");
			if (idx > 0)
			{
				text = text.Substring(0, idx);
			}
			// These are the display forms of the INVALIDDATETIME and DATE1900_01_01 sentinels.
			// They count as "no date", so an unset date renders as blank.
			if (text == "1753-1-1" || text == "1753-01-01" || text == "1900-01-01")
			{
				return "";
			}
			return text;
		}

		/// <summary>
		/// The "G" format gives the shortest general form. For example, a stored 3.0 shows as "3"
		/// and a missing item as "0".
		/// </summary>
		public string ItemFloatString(string name)
		{
			return ValueFloat(name).ToString("G");
		}

		/// <summary>
		/// Cuts the display to 16 characters, the length of a "yyyy-MM-dd HH:mm" text. Any seconds
		/// the display carries are dropped, and shorter texts come back unchanged.
		/// </summary>
		public string ItemDateTimeString(string name)
		{
			string text = ItemString(name);
			if (text.Length <= 16)
				return text;

			return text.Substring(0, 16);
		}

		/// <summary>
		/// Wraps ItemString so that any exception raised while building the display text becomes an
		/// empty string.
		/// </summary>
		public virtual string ValueString(string name)
		{
			try
			{
				return ItemString(name);
			}
			catch (Exception e1)
			{
				return "";
			}
		}

		/// <summary>
		/// A missing or disabled item reads as empty. Otherwise the result is the item's own
		/// Display text, so its format is decided by FormData.
		/// </summary>
		public virtual string ItemString(string name)
		{
			FormData col = GetBaseObject(name);
			if (col == null || col.Disable)
				return "";

			return col.Display();
		}

		public virtual string ItemString(int idx)
		{
			FormData col = this[idx];
			if (col == null || col.Disable)
				return "";

			return col.Display();
		}

		/// <summary>
		/// Works on the display text, so ConvertToBool's rules apply. Anything non-empty other than
		/// "false" or "0" counts as true; for example "no" gives true.
		/// </summary>
		public virtual bool ValueBool(string name)
		{
			return ConvertToBool(ItemString(name));
		}

		/// <summary>
		/// A missing, disabled or __DBNULL item gives 0. So does any value Convert cannot handle,
		/// such as negative numbers or non-numeric text. A result of 0 therefore cannot be told
		/// apart from absence.
		/// </summary>
		public virtual UInt64 ValueUInt64(string name)
		{
			try
			{
				object retobj = GetObject(name);
				if (retobj == null || retobj == Convert.DBNull)
					return (UInt64)0;
				return Convert.ToUInt64(retobj);
			}
			catch (Exception e1)
			{
				return (UInt64)0;
			}
		}

		/// <summary>
		/// Convert.ToInt32 rounds doubles to the nearest even integer, so 2.5 gives 2 and 3.5 gives
		/// 4. It throws on overflow or non-numeric text, and both failures come back as 0.
		/// </summary>
		public virtual int ValueInt(string name)
		{
			try
			{
				object retobj = GetObject(name);
				if (retobj == null || retobj == Convert.DBNull)
					return 0;
				return Convert.ToInt32(retobj);
			}
			catch (Exception e1)
			{
				return 0;
			}
		}

		/// <summary>
		/// An absent value returns INVALIDDATETIME, and a failed conversion returns the same date
		/// built inline. Callers can detect both with IsInvalidDatetime.
		/// </summary>
		public virtual DateTime ValueDateTime(string name)
		{
			try
			{
				object retobj = GetObject(name);
				if (retobj == null || retobj == Convert.DBNull)
					return (DateTime)INVALIDDATETIME;
				return Convert.ToDateTime(retobj);
			}
			catch (Exception e1)
			{
				return new DateTime(1753, 1, 1);
			}
		}

		public virtual string ItemMoneyString(string name)
		{
			return ValueFloat(name).ToString(MONEYFORMAT);
		}

		/// <summary>
		/// Formats an id as six zero-padded digits. 42 gives "000042" and -42 gives "(000042)". 0
		/// gives a masked placeholder wrapped in HTML non-breaking spaces. Ids longer than six
		/// digits are not cut.
		/// </summary>
		public virtual string RecordIDString(string name)
		{
			int recid = ValueInt(name);
			if (recid == 0)
				return "&nbsp;*****&nbsp;";
			else if (recid < 0)
				return "(" + Math.Abs(recid).ToString("D6") + ")";

			return recid.ToString("D6");
		}

		public virtual decimal ValueDecimal(string name)
		{
			try
			{
				object retobj = GetObject(name);
				if (retobj == null || retobj == Convert.DBNull)
					return 0;
				return Convert.ToDecimal(retobj);
			}
			catch (Exception ex)
			{
				return 0;
			}
		}

		public virtual double ValueFloat(string name)
		{
			try
			{
				object retobj = GetObject(name);
				if (retobj == null || retobj == Convert.DBNull)
					return 0;
				return Convert.ToDouble(retobj);
			}
			catch (Exception e1)
			{
				return 0;
			}
		}

		public virtual Int64 ValueLong(string name)
		{
			try
			{
				object retobj = GetObject(name);
				if (retobj == null || retobj == Convert.DBNull)
					return 0;
				return Convert.ToInt64(retobj);
			}
			catch (Exception e1)
			{
				return 0;
			}
		}

		/// <summary>
		/// A value that is not a byte[] makes the cast throw. That is caught and reported as null,
		/// the same result as a missing item.
		/// </summary>
		public virtual byte[] ValueByteArray(string name)
		{
			try
			{
				object retobj = GetObject(name);
				if (retobj == null || retobj == Convert.DBNull)
					return null;
				return (byte[])retobj;
			}
			catch (Exception e1)
			{
				return null;
			}
		}

		/// <summary>
		/// Reads two sibling items named "hour_" + name and "min_" + name. Missing ones give 0, and
		/// values beyond the Int16 range wrap when cast in the default unchecked context.
		/// </summary>
		public HourAndMinute ValueHourAndMinute(string name)
		{

			HourAndMinute result = new HourAndMinute();
			result.Hours = (Int16)ValueInt("hour_" + name);
			result.Minutes = (Int16)ValueInt("min_" + name);
			return result;
		}

		/// <summary>
		/// Creates the item holding the value when it is absent, and otherwise hands accumulation
		/// to FormData.AddValue. Any exception is swallowed, so a failed add goes unreported.
		/// </summary>
		public virtual void ItemAddValue(string name, int Value)
		{
			try
			{
				FormData col = this[name];
				if (col == null)
				{
					AddItem(name, Value);
					return;
				}
				col.AddValue(Value);
			}
			catch (Exception e1)
			{
			}
		}

		public virtual void ItemAddValue(string name, double Value)
		{
			try
			{
				FormData col = this[name];
				if (col == null)
				{
					AddItem(name, Value);
					return;
				}
				// The value is boxed to object before the call, unlike the int overload above,
				// which passes the int directly.
				col.AddValue((object)Value);
			}
			catch (Exception e1)
			{
			}
		}

		public virtual void ItemAddValue(string name, long Value)
		{
			try
			{
				FormData col = this[name];
				if (col == null)
				{
					AddItem(name, Value);
					return;
				}
				col.AddValue((object)Value);
			}
			catch (Exception e1)
			{
			}
		}

		/// <summary>
		/// Compares the Display text exactly and case-sensitively. A missing item is never equal,
		/// not even to an empty string. Disabled items are still compared.
		/// </summary>
		public virtual bool Compare(string name, string Value)
		{
			try
			{
				FormData col = this[name];
				if (col == null)
					return false;
				return (col.Display() == Value);
			}
			catch (Exception e1)
			{
			}
			return false;
		}

		public virtual bool Compare(string name, int Value)
		{
			try
			{
				FormData col = this[name];
				if (col == null)
					return false;
				return (col.ToInteger == Value);
			}
			catch (Exception e1)
			{
			}
			return false;
		}

		public virtual bool Compare(string name, double Value)
		{
			try
			{
				FormData col = this[name];
				if (col == null)
					return false;
				// Exact floating-point equality. A value built up by additions, such as 0.1 + 0.2,
				// does not equal 0.3.
				return (col.ToDouble == Value);
			}
			catch (Exception e1)
			{
			}
			return false;
		}

		public virtual bool Compare(string name, Int64 Value)
		{
			try
			{
				FormData col = this[name];
				if (col == null)
					return false;
				return (col.ToInteger == Value);
			}
			catch (Exception e1)
			{
			}
			return false;
		}

		public string ValueStringUpCase(string name)
		{
			return ValueString(name).ToUpper();
		}

		/// <summary>
		/// value rounded to two decimals.
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public double ValueMoney(string name)
		{
			// Scales by 100, lets Convert.ToInt64 round to the nearest even integer, then scales
			// back. 1.125 becomes 112.5, then 112, then 1.12; 1.375 becomes 137.5, then 138, then
			// 1.38. A value beyond the Int64 range after scaling throws OverflowException to the
			// caller.
			return Convert.ToInt64(ValueFloat(name) * 100) / 100.0;
		}

		/// <summary>
		/// The name encodes both key and bit. "flags_3" reads item "flags" as UInt64 and tests the
		/// mask 1 &lt;&lt; 3 = 8, so a stored 12 gives true and a stored 4 gives false. A name
		/// without '_' makes Substring(0, -1) throw, which returns false. C# takes ulong shift
		/// counts modulo 64, so "_64" tests bit 0.
		/// </summary>
		public bool BitValue(string name)
		{
			try
			{
				int idx = name.LastIndexOf("_");
				string theKey = name.Substring(0, idx);
				int bitIndex = Convert.ToInt32(name.Substring(idx + 1));
				ulong flags = ValueUInt64(theKey);
				ulong mask = (1UL << bitIndex);
				if ((flags & mask) == 0)
				{
					return false;
				}
				return true;
			}
			catch (Exception e1)
			{
				return false;
			}
		}

		/// <summary>
		/// Returns the HTML attribute text with a leading space, ready to be placed inside an input
		/// tag, or empty when the item is unchecked.
		/// </summary>
		public string GetCheckState(string name)
		{
			if (IsItemChecked(name))
			{
				return " checked";
			}
			return "";
		}

		public string GetBitState(string name)
		{
			if (BitValue(name))
			{
				return " checked";
			}
			return "";
		}

		/// <summary>
		/// Lower-cases the display text. A positive integer according to
		/// Utils.GetObjectIntegerValue, or one of the listed words, counts as checked. Unlike
		/// ConvertToBool, unrecognised text such as "no" is unchecked here.
		/// </summary>
		public bool IsItemChecked(string name)
		{
			string text = ItemString(name).ToLower();
			if (Utils.GetObjectIntegerValue(text) > 0)
			{
				return true;
			}
			if (text == "true" || text == "1" || text == "y" || text == "yes" || text == "on")
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Applies the same test to another list's item and reads nothing from this instance.
		/// </summary>
		public bool IsItemChecked(FormDataList dbObj, string name)
		{
			string text = dbObj.ItemString(name).ToLower();
			if (Utils.GetObjectIntegerValue(text) > 0)
			{
				return true;
			}
			if (text == "true" || text == "1" || text == "y" || text == "yes" || text == "on")
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns empty when the item or its attribute set is missing, and otherwise whatever the
		/// attribute set's GetKeyValue returns for the key.
		/// </summary>
		public string GetItemAttributrValue(string name, string key)
		{
			FormData col = this[name];
			if (col != null && col.Attributes != null)
			{
				return col.Attributes.GetKeyValue(key);
			}
			return "";
		}

		public void CheckDateTimeValue(string name)
		{
			FormData col = this[name];
			if (col == null)
				return;
			col.CheckDateTimeValue();
		}

		/// <summary>
		/// Adds a copy made by FormData's copy constructor and forces it enabled, even when the
		/// source item was disabled. Nothing is added when the source list lacks the name.
		/// </summary>
		public void CopyItem(FormDataList List, string name)
		{
			FormData source = List[name];
			if (source == null)
			{
				return;
			}
			FormData copy = new FormData(source);
			copy.Disable = false;
			Add(copy);
		}

		/// <summary>
		/// Moves by copy and disable. The target receives a new copy, while the original stays in
		/// this list but disabled, so getters and output builders here skip it. A missing or
		/// already disabled item returns null and leaves the target untouched.
		/// </summary>
		public FormData MoveItem(FormDataList Tageget, string name)
		{
			FormData item = this[name];
			if (item == null || item.Disable)
			{
				return null;
			}
			FormData copy = new FormData(item);
			Tageget.AddItem(copy);
			item.Disable = true;
			return copy;
		}

		public void Encoding(string name)
		{
			FormData item = this[name];
			if (item == null || item.Disable)
			{
				return;
			}
		}

		/// <summary>
		/// Soft removal: the item stays in Container under its name but is skipped by the getters,
		/// the SQL builders and the XML and JSON builders. Enable reverses it.
		/// </summary>
		public void Disable(string name)
		{
			FormData item = this[name];
			if (item == null || item.Disable)
			{
				return;
			}
			item.Disable = true;
		}

		public void Enable(string name)
		{
			FormData item = this[name];
			if (item == null || !item.Disable)
			{
				return;
			}
			item.Disable = false;
		}

		/// <summary>
		/// Acts only on an enabled __STRING item whose text is at least len characters long.
		/// "abcdefg" with len 5 becomes "abcde". Equal length leaves the text as it is but still
		/// calls SetDirty.
		/// </summary>
		public void Truncate(string name, int len)
		{
			FormData item = this[name];
			if (item == null || item.Disable)
			{
				return;
			}
			if (item.Type != FormDataType.__STRING)
			{
				return;
			}
			if (item.Val == null || (item.Val as string).Length < len)
			{
				return;
			}
			item.Val = (item.Val as string).Substring(0, len);
			SetDirty();
		}

		/// <summary>
		/// Wrapped as __CONTAINER. BuildJson later writes it as a JSON array of nested objects.
		/// </summary>
		public void AddItem(string theKey, List<FormDataList> temobj)
		{
			FormData fo = CreateItem(theKey, temobj);
			AddItem(fo);
		}

		/// <summary>
		/// Wrapped as __LIST. Both JSON builders append each string raw, without adding quotes.
		/// </summary>
		public void AddItem(string theKey, List<string> temobj)
		{
			FormData fo = CreateItem(theKey, temobj);
			AddItem(fo);
		}

		/// <summary>
		/// Wrapped as __ARRAY. BuildJson casts it back to ValueList&lt;string&gt;, so only string
		/// lists can be written there.
		/// </summary>
		public void AddItem<T>(string theKey, ValueList<T> temobj)
		{
			FormData fo = CreateItem<T>(theKey, temobj);
			AddItem(fo);
		}

		/// <summary>
		/// A nested list stored as __FORMDATA, which both JSON builders write as a nested object.
		/// </summary>
		public void AddItem(string theKey, FormDataList temobj)
		{
			FormData fo = CreateItem(theKey, temobj);
			AddItem(fo);
		}


		/// <summary>
		/// The item type is chosen from the runtime type of the value through CreateItem(string,
		/// object). Null and DBNull become __DBNULL items.
		/// </summary>
		public void AddItem(string theKey, object temobj)
		{
			FormData fo = CreateItem(theKey, temobj);
			AddItem(fo);
		}


		public void AddItem(Atom cache)
		{
			Add(new FormData(cache.Name, cache.Type, cache.Value));
		}

		/// <summary>
		/// Every AddItem overload ends in the inherited Add, which decides what happens to an
		/// existing item with the same name.
		/// </summary>
		public void AddItem(FormData val)
		{
			Add(val);
		}

		/// <summary>
		/// A DateTime passed through this overload becomes __DATE, which the SQL builders and
		/// GetInfoXMLString write without a time part. AddDateTimeItem keeps the time.
		/// </summary>
		public void AddItem(string name, DateTime val)
		{
			Add(new FormData(name, FormDataType.__DATE, (object)val));
		}

		public void AddDateTimeItem(string name, DateTime val)
		{
			Add(new FormData(name, FormDataType.__DATETIME, (object)val));
		}

		/// <summary>
		/// __EXP text is written into SQL as it is, without quotes, and an empty expression becomes
		/// NULL.
		/// </summary>
		public void AddExpression(string name, string val)
		{
			Add(new FormData(name, FormDataType.__EXP, (object)val));
		}

		/// <summary>
		/// An unsigned 64-bit value stored as __INT. SQL and JSON output use its ToString.
		/// </summary>
		public void AddItem(string name, UInt64 val)
		{
			Add(new FormData(name, FormDataType.__INT, (object)val));
		}

		public void AddItem(string name, int val)
		{
			Add(new FormData(name, FormDataType.__INT, (object)val));
		}

		public void AddItem(string name, bool val)
		{
			Add(new FormData(name, FormDataType.__BOOL, (object)val));
		}

		public void AddItem(string name, decimal val)
		{
			Add(new FormData(name, FormDataType.__MONEY, (object)val));
		}

		/// <summary>
		/// Doubles, like decimals, are tagged __MONEY. Only the tag is shared; the boxed value
		/// keeps its own CLR type.
		/// </summary>
		public void AddItem(string name, double val)
		{
			Add(new FormData(name, FormDataType.__MONEY, (object)val));
		}

		public void AddItem(string name, Int64 val)
		{
			Add(new FormData(name, FormDataType.__INT, (object)val));
		}

		public void AddItem(string name, string val)
		{
			Add(new FormData(name, FormDataType.__STRING, (object)val));
		}

		/// <summary>
		/// Formats the arguments with string.Format first. A malformed format string throws
		/// FormatException to the caller.
		/// </summary>
		public void AddItem(string name, string msgfmt, params object[] msgval)
		{
			Add(new FormData(name, FormDataType.__STRING, (object)string.Format(msgfmt, msgval)));
		}

		public void DelItem(string name)
		{
			Remove(name);
		}

		public string Display(string name)
		{
			FormData col = this[name];
			if (col == null)
				return "";

			return col.Display();
		}

		/// <summary>
		/// Looks the name up in lower case. Returns true only for an existing item whose Display
		/// text is empty, and false for a missing one.
		/// </summary>
		public bool ItemExistButEmpty(string name)
		{
			FormData col = this[name.ToLower()];
			if (col == null)
				return false;
			if (col.Display().Length == 0)
				return true;
			return false;
		}

		/// <summary>
		/// Clears every item and sets RecordID to 0. FromXML(string, InputItemBaseList) starts by
		/// calling this.
		/// </summary>
		public virtual void Reset()
		{
			Clear();
			RecordID = 0;
		}
		//------------------------------------------------------------------

		public int AddValue(string name, int Value)
		{
			// Returns the new total. A missing item starts from zero, so adding 5 to an empty list
			// stores 5, while a stored 7 becomes 12. Val is overwritten but the item keeps its
			// existing type tag.
			FormData col = this[name];
			if (col == null)
			{
				AddItem(name, Value);
				return Value;
			}

			Value = col.ToInteger + Value;
			col.Val = (object)Value;
			return Value;
		}

		/// <summary>
		/// Subtraction follows the same pattern as AddValue. A missing item is created holding the
		/// negated value, so subtracting 5 from nothing stores -5, and subtracting it from a stored
		/// 7 stores 2.
		/// </summary>
		public int SubtractValue(string name, int Value)
		{
			FormData col = this[name];
			if (col == null)
			{
				AddItem(name, -Value);
				return -Value;
			}

			Value = col.ToInteger - Value;
			col.Val = (object)Value;
			return Value;
		}

		/// <summary>
		/// Same as the int version but uses the item's double view. A stored 1.5 plus 2.25 stores
		/// 3.75.
		/// </summary>
		public double AddValue(string name, double Value)
		{
			FormData col = this[name];
			if (col == null)
			{
				AddItem(name, Value);
				return Value;
			}

			Value = col.ToDouble + Value;
			col.Val = (object)Value;
			return Value;
		}

		public double SubtractValue(string name, double Value)
		{
			FormData col = this[name];
			if (col == null)
			{
				AddItem(name, -Value);
				return -Value;
			}

			Value = col.ToDouble - Value;
			col.Val = (object)Value;
			return Value;
		}

		/// <summary>
		/// Builds "UPDATE &lt;database&gt; SET col=value, ..." from enabled items whose
		/// lower-cased, trimmed name passes IsColumnName and whose Val is not null. Each type picks
		/// its own literal form, and dates also depend on BzObject.m_DataProvider. Returns empty
		/// when no column qualifies. The WHERE clause on the identity column is added only when
		/// Recid is 0 or more, so a negative Recid yields a statement without WHERE.
		/// </summary>
		public string GetSQLUpdateString(string database, int Recid)
		{
			string text = m_IdentityName.ToLower();

			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append("UPDATE ");
			stringBuilder.Append(database);
			stringBuilder.Append(" SET ");

			int num = 0;
			foreach (FormData formData in this.Container)
			{
				if (!formData.Disable)
				{
					string text2 = formData.Name.ToLower().Trim();
					if (text2.Length != 0 && formData.Val != null && IsColumnName(text2))
					{
						string text3 = formData.Val.ToString();
						// The identity column is left out of the SET list because it only appears
						// in WHERE. __CTRL and __CTRL1 items, such as the _9-prefixed input from
						// AddUserInput, are never written as columns.
						if (!(text2 == text) && formData.Type != FormDataType.__CTRL && formData.Type != FormDataType.__CTRL1)
						{
							// A separator goes before every column except the first, counted by
							// num.
							if (num > 0)
							{
								stringBuilder.Append(", ");
							}
							if (formData.Type == FormDataType.__DBNULL)
							{
								stringBuilder.Append(text2);
								stringBuilder.Append("=null");
							}
							else if (formData.Type == FormDataType.__DATE)
							{
								stringBuilder.Append(text2);
								// A __DATE item must hold a DateTime. Any other value makes this
								// cast throw to the caller, since this method has no catch.
								DateTime dateTime = (DateTime)formData.Val;
								// The INVALIDDATETIME sentinel is written as SQL null rather than
								// as a literal date.
								if (DateTime.Compare(dateTime, INVALIDDATETIME) == 0)
								{
									stringBuilder.Append("=null");
								}
								else if (BzObject.m_DataProvider == DATAPROVIDER.ORACLEDB)
								{
									stringBuilder.Append("=TO_DATE('");
									stringBuilder.Append(dateTime.ToString("yyyy-MM-dd"));
									stringBuilder.Append("', 'YYYY-MM-DD')");
								}
								else
								{
									// Non-Oracle dates use MM/dd/yyyy. The '/' in a custom .NET
									// format is replaced by the current culture's date separator.
									string str = dateTime.ToString("MM/dd/yyyy");
									stringBuilder.Append("='");
									stringBuilder.Append(str);
									stringBuilder.Append("'");
								}
							}
							else if (formData.Type == FormDataType.__DATETIME)
							{
								stringBuilder.Append(text2);
								DateTime dateTime = (DateTime)formData.Val;
								if (DateTime.Compare(dateTime, INVALIDDATETIME) == 0)
								{
									stringBuilder.Append("=null");
								}
								else if (BzObject.m_DataProvider == DATAPROVIDER.ORACLEDB)
								{
									stringBuilder.Append("=TO_DATE('");
									stringBuilder.Append(dateTime.ToString("yyyy-MM-dd HH:mm:ss"));
									stringBuilder.Append("', 'YYYY-MM-DD  HH24:MI:SS')");
								}
								else
								{
									// Non-Oracle datetimes use DateTime.ToString() with no format,
									// so the layout follows the current culture of the process.
									string str = dateTime.ToString();
									stringBuilder.Append("='");
									stringBuilder.Append(str);
									stringBuilder.Append("'");
								}
							}
							else if (formData.Type == FormDataType.__BOOL)
							{
								stringBuilder.Append(text2);
								if ((bool)formData.Val)
								{
									stringBuilder.Append("=1");
								}
								else
								{
									stringBuilder.Append("=0");
								}
							}
							else if (formData.Type == FormDataType.__INT || formData.Type == FormDataType.__MONEY)
							{
								stringBuilder.Append(text2);
								stringBuilder.Append("=");
								// Numbers are written from Val.ToString, with empty text becoming
								// 0. A double's decimal separator follows the current culture.
								if (text3 == null || text3 == "")
								{
									stringBuilder.Append("0");
								}
								else
								{
									stringBuilder.Append(text3);
								}
							}
							else if (formData.Type == FormDataType.__EXP)
							{
								// __EXP text goes in as it is; for example a stored "a+1" gives
								// "col=a+1". Empty text gives NULL.
								stringBuilder.Append(text2);
								stringBuilder.Append("=");
								if (text3 == null || text3 == "")
								{
									stringBuilder.Append("NULL");
								}
								else
								{
									stringBuilder.Append(text3);
								}
							}
							else
							{
								// Every other type is treated as text. It is trimmed, passed
								// through BzObject.CheckSQLString and wrapped as N'...', so an
								// item title with " abc " gives title=N'...' around the checked
								// form of "abc".
								if (text3 == null || text3 == "")
								{
									text3 = "";
								}
								else
								{
									text3 = text3.Trim();
								}
								stringBuilder.Append(text2);
								stringBuilder.Append("=");
								stringBuilder.Append(TextPrefix);
								stringBuilder.Append(BzObject.CheckSQLString(text3));
								stringBuilder.Append("'");
							}
							num++;
						}
					}
				}
			}
			// When nothing qualifies, callers get an empty string instead of an UPDATE with an
			// empty SET list.
			if (num == 0)
			{
				return "";
			}
			if (Recid >= 0)
			{
				stringBuilder.Append(" WHERE ");
				stringBuilder.Append(m_IdentityName);
				stringBuilder.Append("=");
				stringBuilder.Append(Recid.ToString());
			}
			return stringBuilder.ToString();
		}

		/// <summary>
		/// Accepts only letters, digits, '_', '$' and '#', and rejects the empty string.
		/// "unit_price" passes, while "a.b" or "x y" fail, so such items never reach the SQL text.
		/// char.IsLetterOrDigit also accepts non-Latin letters.
		/// </summary>
		private static bool IsColumnName(string name)
		{
			foreach (char c in name)
			{
				if (!char.IsLetterOrDigit(c) && c != '_' && c != '$' && c != '#')
				{
					return false;
				}
			}
			return name.Length > 0;
		}

		//#####################
		public double GetItemSum(string ItemName)
		{
			// Adds ConvertDouble of every enabled item whose lower-cased name starts with
			// ItemName. ItemName is compared as given, so it must be lower case to match. For
			// prefix "amt", items amt1=2, amt2=3.5 and amtx="x" sum to 5.5, because text converts
			// to 0.
			double result = 0;
			try
			{
				foreach (FormData m in Container)
				{
					if (!m.Disable && m.Name.ToLower().StartsWith(ItemName))
					{
						result += ConvertDouble(m.Val);
					}
				}
			}
			catch (Exception e1)
			{
				DumpError(e1, "(GetItemSum:" + ItemName + ")");
			}
			return result;
		}

		/// <summary>
		/// Uses the same prefix match as GetItemSum. Matching enabled items are soft-disabled, not
		/// removed.
		/// </summary>
		public void DisableAllItems(string ItemName)
		{
			try
			{
				foreach (FormData m in Container)
				{
					if (!m.Disable && m.Name.ToLower().StartsWith(ItemName))
					{
						m.Disable = true;
					}
				}
			}
			catch (Exception e1)
			{
				DumpError(e1, "(DisableAllItems:" + ItemName + ")");
			}
		}

		/// <summary>
		/// insert into table
		/// </summary>
		/// <returns></returns>
		public string GetSQLInserString(string database)
		{
			// The default leaves the identity-named item out of the INSERT.
			return GetSQLInserString(database, true);
		}

		/// <summary>
		/// Returns true as soon as one enabled item that is neither a control item nor the identity
		/// column has a non-null value whose ToString is non-empty. Both type branches below apply
		/// that same test. A list holding only identity and control items reports false.
		/// </summary>
		public bool IsThisListHasData()
		{
			foreach (FormData col in Container)
			{
				if (col.Disable)
					continue;
				string name = col.Name.ToLower();
				if (col.Val == null) continue;
				string theValue = col.Val.ToString();
				if (col.Type == FormDataType.__CTRL)
				{
					continue;
				}
				if (col.Type == FormDataType.__CTRL1)
				{
					continue;
				}
				if (name == m_IdentityName)
					continue;

				else if (col.Type == FormDataType.__INT || col.Type == FormDataType.__MONEY)
				{
					if (theValue == null || theValue == "")
					{
						continue;
					}
					else
					{
						return true;
					}
				}
				else
				{
					if (theValue == null || theValue == "")
					{
						continue;
					}
					else
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// insert into table
		/// </summary>
		/// <returns></returns>
		public string GetSQLInserString(string database, bool noIdentity)
		{
			// Builds column and value lists in two parallel builders, with the same filtering and
			// per-type literals as GetSQLUpdateString. They are then wrapped as "INSERT INTO
			// <database> (cols) VALUES (vals)". noIdentity true drops the identity-named item;
			// false keeps it, so an explicit id is inserted. Returns empty when no column
			// qualifies.
			string identityname = m_IdentityName.ToLower();

			StringBuilder stringBuilder1 = new StringBuilder();
			StringBuilder stringBuilder2 = new StringBuilder();
			int num = 0;
			foreach (FormData formData in this.Container)
			{
				if (!formData.Disable)
				{
					string text1 = formData.Name.ToLower().Trim();
					if (text1.Length != 0 && formData.Val != null && IsColumnName(text1))
					{
						string text2 = formData.Val.ToString();
						if (formData.Type != FormDataType.__CTRL && formData.Type != FormDataType.__CTRL1)
						{
							if (!noIdentity || !(text1 == identityname))
							{
								// Both builders get the separator together, which keeps the column
								// and value positions aligned.
								if (num > 0)
								{
									stringBuilder1.Append(", ");
									stringBuilder2.Append(", ");
								}
								if (formData.Type == FormDataType.__DBNULL)
								{
									stringBuilder1.Append(text1);
									stringBuilder2.Append("null");
								}
								else if (formData.Type == FormDataType.__DATE)
								{
									stringBuilder1.Append(text1);
									DateTime dateTime = (DateTime)formData.Val;
									if (DateTime.Compare(dateTime, INVALIDDATETIME) == 0)
									{
										stringBuilder2.Append("null");
									}
									else if (BzObject.m_DataProvider == DATAPROVIDER.ORACLEDB)
									{
										stringBuilder2.Append("TO_DATE('");
										stringBuilder2.Append(dateTime.ToString("yyyy-MM-dd"));
										stringBuilder2.Append("', 'YYYY-MM-DD')");
									}
									else
									{
										stringBuilder2.Append("'");
										stringBuilder2.Append(dateTime.ToString("MM/dd/yyyy"));
										stringBuilder2.Append("'");
									}
								}
								else if (formData.Type == FormDataType.__DATETIME)
								{
									stringBuilder1.Append(text1);
									DateTime dateTime = (DateTime)formData.Val;
									if (DateTime.Compare(dateTime, INVALIDDATETIME) == 0)
									{
										stringBuilder2.Append("null");
									}
									else if (BzObject.m_DataProvider == DATAPROVIDER.ORACLEDB)
									{
										stringBuilder2.Append("TO_DATE('");
										stringBuilder2.Append(dateTime.ToString("yyyy-MM-dd HH:mm:ss"));
										stringBuilder2.Append("', 'YYYY-MM-DD  HH24:MI:SS')");
									}
									else
									{
										stringBuilder2.Append("'");
										stringBuilder2.Append(dateTime.ToString());
										stringBuilder2.Append("'");
									}
								}
								else if (formData.Type == FormDataType.__BOOL)
								{
									stringBuilder1.Append(text1);
									// Compares the boolean's ToString with "False", so false
									// writes 0 and anything else writes 1. The UPDATE builder
									// casts to bool instead.
									if (text2 == "False")
									{
										stringBuilder2.Append("0");
									}
									else
									{
										stringBuilder2.Append("1");
									}
								}
								else if (formData.Type == FormDataType.__INT || formData.Type == FormDataType.__MONEY)
								{
									stringBuilder1.Append(text1);
									if (text2 == null || text2 == "")
									{
										stringBuilder2.Append("0");
									}
									else
									{
										stringBuilder2.Append(text2);
									}
								}
								else if (formData.Type == FormDataType.__EXP)
								{
									stringBuilder1.Append(text1);
									if (text2 == null || text2 == "")
									{
										stringBuilder2.Append("NULL");
									}
									else
									{
										stringBuilder2.Append(text2);
									}
								}
								else
								{
									if (text2 == null || text2 == "")
									{
										text2 = "";
									}
									else
									{
										text2 = text2.Trim();
									}
									stringBuilder1.Append(text1);
									stringBuilder2.Append(TextPrefix);
									stringBuilder2.Append(BzObject.CheckSQLString(text2));
									stringBuilder2.Append("'");
								}
								num++;
							}
						}
					}
				}
			}
			if (num == 0)
			{
				return "";
			}
			// Items qty=3 and price=2.5, for example, give "INSERT INTO t (qty, price) VALUES (3,
			// 2.5)".
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append("INSERT INTO ");
			stringBuilder.Append(database);
			stringBuilder.Append(" (");
			stringBuilder.Append(stringBuilder1);
			stringBuilder.Append(") VALUES (");
			stringBuilder.Append(stringBuilder2);
			stringBuilder.Append(")");
			return stringBuilder.ToString();
		}

		/// <summary>
		/// Produces a bare attribute list rather than a document. The attributes are written on a
		/// throwaway element, and the element markup is cut off afterwards. The identity comes
		/// first, then enabled non-control items: dates as MM/dd/yyyy, datetimes in culture format,
		/// booleans as 1 or 0, and empty numbers as 0. Errors are logged and give an empty string.
		/// </summary>
		public string GetInfoXMLString()
		{
			try
			{
				StringWriter sw = new StringWriter();
				XmlTextWriter myXmlWriter = new XmlTextWriter(sw);
				myXmlWriter.Formatting = Formatting.Indented;
				myXmlWriter.Indentation = 2;
				myXmlWriter.WriteStartElement("INFO");	// attributes need an element; only the attribute text is returned
				myXmlWriter.WriteAttributeString(m_IdentityName, RecordID.ToString());
				foreach (FormData col in Container)
				{
					if (col == null || col.Disable || col.Name == null || col.Val == null)
						continue;
					string name = col.Name.ToLower();
					string theValue = col.Val == null ? "" : col.Val.ToString();
					if (col.Type == FormDataType.__CTRL)
					{
						continue;
					}
					if (col.Type == FormDataType.__CTRL1)
					{
						continue;
					}
					if (col.Type == FormDataType.__DATE)
					{
						DateTime dt = (DateTime)col.Val;
						string dts = dt.ToString("MM/dd/yyyy");
						myXmlWriter.WriteAttributeString(name, dts);

					}
					else if (col.Type == FormDataType.__DATETIME)
					{
						DateTime dt = (DateTime)col.Val;
						string dts = dt.ToString();
						myXmlWriter.WriteAttributeString(name, dts);

					}
					else if (col.Type == FormDataType.__BOOL)
					{
						if ((bool)col.Val)
						{
							myXmlWriter.WriteAttributeString(name, "1");
						}
						else
						{
							myXmlWriter.WriteAttributeString(name, "0");
						}
					}
					else if (col.Type == FormDataType.__INT || col.Type == FormDataType.__MONEY)
					{
						if (theValue == null || theValue == "")
						{
							myXmlWriter.WriteAttributeString(name, "0");
						}
						else
						{
							myXmlWriter.WriteAttributeString(name, theValue);
						}
					}
					else
					{
						if (theValue == null || theValue == "")
						{
							theValue = "";
						}
						else
						{
							theValue = theValue.Trim();
						}
						myXmlWriter.WriteAttributeString(name, theValue);
					}
				}
				myXmlWriter.Close();
				// "<INFO " is six characters, so Substring(6) drops the opening tag, and Replace
				// removes the self-closing end. <INFO recordid="5" a="x" /> becomes recordid="5"
				// a="x". The values keep the writer's XML escaping.
				return sw.ToString().Substring(6).Replace(" />", "");
			}
			catch (Exception e1)
			{
				DumpError(e1, "GetInfoXMLString");
			}
			return "";
		}

		/// <summary>
		/// convert html &lt;, &gt;, &amp;
		/// </summary>
		/// <returns></returns>
		public static string ScanHTMLTag(string txt)
		{
			// '&' is replaced first so the entities added for '>' and '<' are not escaped a second
			// time. "a<b&c" becomes "a&lt;b&amp;c". Quotes are left unchanged.
			return txt.Replace("&", "&amp;").Replace(">", "&gt;").Replace("<", "&lt;");
		}

		/// <summary>
		/// Only empty text, "false" and "0" are false, in any letter case. Every other text is
		/// true, including "no" and " 0" with a space. A null text throws.
		/// </summary>
		public static bool ConvertToBool(string text)
		{
			string str = text.ToLower();
			if (str.Length == 0)
				return false;
			if (str == "false")
				return false;
			if (str == "true")
				return true;
			if (str == "0")
				return false;
			return true;
		}

		public string ToXML()
		{
			return ToXML(null, m_ListName, true);
		}

		public string ToXML(string tagname)
		{
			return ToXML(null, tagname, true);
		}

		public string ToXML(InputItemBaseList Dictionary, string tagname, bool Attributes)
		{
			return ToXML(Dictionary, tagname, Attributes, true);
		}

		public string ToXML(string tagname, bool allitem)
		{
			return ToXML(null, tagname, true, allitem);
		}

		/// <summary>
		/// Writes into an indented StringWriter. Attribute mode gives one element carrying the
		/// items as attributes; otherwise each item becomes a child element. Any exception returns
		/// an empty string.
		/// </summary>
		public string ToXML(InputItemBaseList Dictionary, string tagname, bool Attributes, bool allitem)
		{
			try
			{
				StringWriter sw = new StringWriter();
				XmlTextWriter myXmlWriter = new XmlTextWriter(sw);
				myXmlWriter.Formatting = Formatting.Indented;
				myXmlWriter.Indentation = 2;
				ToXML(Dictionary, myXmlWriter, tagname, Attributes, allitem);
				myXmlWriter.Close();
				return sw.ToString();
			}
			catch (Exception e1)
			{
				return "";
			}

		}

		/// <summary>
		/// Writes one element named tagname for the enabled items that pass the filters. An item
		/// needs a valid name per Utils.IsValidItemName, must not be "submitid", must be present in
		/// Dictionary when one is given (sys_ names always pass), and must not be a control item.
		/// With allitem false, empty values are dropped. When a Dictionary is also given, the drop
		/// rule depends on the entry's type code.
		/// </summary>
		public void ToXML(InputItemBaseList Dictionary, XmlTextWriter myXmlWriter, string tagname, bool Attributes, bool allitem)
		{
			try
			{
				InputControl obj;
				int SaveN = 0;
				myXmlWriter.WriteStartElement(tagname);
				foreach (FormData Item in Container)
				{
					if (Item.Disable)
						continue;
					string ItemName = Item.Name.ToLower();
					if (!Utils.IsValidItemName(ItemName))
						continue;
					if ("submitid" == ItemName)
						continue;
					if (Dictionary != null && !Dictionary.ItemExist(ItemName) && !ItemName.StartsWith("sys_"))
						continue;

					string ItemValue = Item.Val == null ? "" : Item.Val.ToString().Trim();

					if (Item.Type == FormDataType.__CTRL)
					{
						continue;
					}
					if (Item.Type == FormDataType.__CTRL1)
					{
						continue;
					}

					if (!allitem)
					{
						if (Dictionary == null)
						{
							if (ItemValue.Length == 0)
								continue;
						}
						else
						{
							obj = Dictionary[ItemName];
							if (obj != null)
							{
								// A derived-attribute entry drops only empty values. An entry
								// whose type code is below MONEY drops values that
								// WebPageLib.ConvertToFloat turns into 0. Other entries, and names
								// missing from Dictionary such as sys_ items, are always written.
								if (obj.m_DataType == (short)BZ_OBJECT_DATATYPE.ATTRIBUTES_DERIVED)
								{
									if (ItemValue.Length == 0) continue;
								}
								else if (obj.m_DataType < (short)BZ_OBJECT_DATATYPE.MONEY)
								{
									if (WebPageLib.ConvertToFloat(ItemValue) == 0)
									{
										continue;
									}
								}
							}
						}
					}

					if (Attributes == true)
					{
						// Single quotes become %27 in attribute mode. FromXML turns %27 back into
						// a quote when reading attributes, but not when reading element text.
						myXmlWriter.WriteAttributeString(ItemName, ItemValue.Replace("'", "%27"));
					}
					else
					{
						myXmlWriter.WriteStartElement(ItemName);
						myXmlWriter.WriteString(ItemValue);
						myXmlWriter.WriteEndElement();
					}

					SaveN++;
				}
				myXmlWriter.WriteEndElement();
			}
			catch (Exception e1)
			{
			}

		}

		/// <summary>
		/// Falls back to a new handle wrapping null when ActiveUserList has no application
		/// registered.
		/// </summary>
		public virtual ProcessHandle GetDefaultProcessHandle()
		{
			if (ActiveUserList.m_Application == null)
			{
				return new ProcessHandle(null);
			}
			return ActiveUserList.m_Application.GetDefaultProcessHandle();
		}

		/// <summary>
		/// GetFrame(1) is the method that called DumpError, so the log names the place where the
		/// error was caught. The elapsed time since construction is passed as the text. This
		/// overload leaves m_ErrorMessage untouched.
		/// </summary>
		public void DumpError(Exception ex)
		{
			StackTrace trace = new StackTrace();
			System.Reflection.MethodBase mb = trace.GetFrame(1).GetMethod();
			DataProcessorsBase.DumpError(ex, mb, GetDefaultProcessHandle(), "TimeSpan:" + (DateTime.Now - m_RequestedTime).ToString());
		}

		/// <summary>
		/// Formats the message and forwards it. The target overload's GetFrame(1) then sees this
		/// method as the caller, so this overload is the method that gets logged.
		/// </summary>
		public void DumpError(Exception ex, string msgfmt, params object[] msgval)
		{
			DumpError(ex, string.Format(msgfmt, msgval));
		}

		/// <summary>
		/// Flags the default process handle with a generic error code, then adds the text and
		/// elapsed time to m_ErrorMessage on a new line after any earlier entry. Finally it logs
		/// with the calling method taken from the stack.
		/// </summary>
		public void DumpError(Exception ex, string ErrorText)
		{
			GetDefaultProcessHandle().SetErrorMessage(ACTIONERRORCODE.Err30101, "Error!");
			if (m_ErrorMessage.Length > 0)
			{
				m_ErrorMessage.Append("\r\n");
			}
			m_ErrorMessage.Append(ErrorText);
			m_ErrorMessage.Append(", TimeSpan:");
			m_ErrorMessage.Append((DateTime.Now - m_RequestedTime).ToString());
			StackTrace trace = new StackTrace();
			System.Reflection.MethodBase mb = trace.GetFrame(1).GetMethod();
			DataProcessorsBase.DumpError(ex, mb, GetDefaultProcessHandle(), ErrorText);
		}

		//------------------------------------------------------------------
		public bool FromXML(string xmltext)
		{
			// Type verification is on, so values are checked against the template named after the
			// root element.
			return FromXML(xmltext, true);
		}

		//------------------------------------------------------------------
		public bool FromXML(string xmltext, InputItemBaseList Dictionary)
		{
			// Clears existing items and RecordID first, unlike the other string overloads, which
			// merge into the current items. The root element's name becomes the list name, and
			// values are typed by the dictionary.
			Reset();
			if (xmltext == null || xmltext.Length == 0)
				return false;
			try
			{
				XmlDocument doc = new XmlDocument();
				doc.LoadXml(xmltext);
				// doc.FirstChild is the document's first node, so the text must start with the
				// root element. An XML declaration or comment before it would be taken as the
				// root.
				m_ListName = doc.FirstChild.Name;
				return FromXML(doc.FirstChild, Dictionary);
			}
			catch (Exception e1)
			{
				DumpError(e1, "(FromXML:" + xmltext + ")");
			}
			return false;
		}

		//------------------------------------------------------------------
		public bool FromXML(string xmltext, bool typeverify)
		{
			// With typeverify true, the template for the root element's name is looked up, so only
			// that table's columns are accepted. With false, an empty table name is passed,
			// GetObjectTemplate returns null for it, and every value is added as a string. Null or
			// empty text returns false.
			if (xmltext == null || xmltext.Length == 0)
				return false;
			try
			{
				XmlDocument doc = new XmlDocument();
				doc.LoadXml(xmltext);
				if (typeverify)
				{
					return FromXML(doc.FirstChild, doc.FirstChild.Name);
				}
				return FromXML(doc.FirstChild, "");
			}
			catch (Exception e1)
			{
				DumpError(e1, "(FromXML:" + xmltext + ")");
			}
			return false;
		}


		//------------------------------------------------------------------
		public bool FromXML(string xmltext, string tablename)
		{

			if (xmltext == null || xmltext.Length == 0)
				return false;
			try
			{
				// The list name comes from the argument, not from the root element.
				m_ListName = tablename;
				XmlDocument doc = new XmlDocument();
				doc.LoadXml(xmltext);
				return FromXML(doc.FirstChild, tablename);
			}
			catch (Exception e1)
			{
				DumpError(e1, "(FromXML:" + xmltext + ")");
			}
			return false;
		}
		/// <summary>
		/// Convert.ToInt32 on a string accepts only integer text, so "3.5" fails and yields 0. A
		/// null string also yields 0.
		/// </summary>
		public static int ConvertInt(string str)
		{
			try
			{
				return Convert.ToInt32(str);
			}
			catch (Exception e1)
			{
				return 0;
			}
		}
		/// <summary>
		/// For objects, Convert rounds doubles, so 3.5 gives 4 and 2.5 gives 2. DBNull and
		/// unconvertible values throw inside and come back as 0.
		/// </summary>
		public static int ConvertInt(object str)
		{
			try
			{
				return Convert.ToInt32(str);
			}
			catch (Exception e1)
			{
				return 0;
			}
		}

		public static Int64 ConvertLong(string str)
		{
			try
			{
				return Convert.ToInt64(str);
			}
			catch (Exception e1)
			{
				return 0;
			}
		}

		public static Int64 ConvertLong(object str)
		{
			try
			{
				return Convert.ToInt64(str);
			}
			catch (Exception e1)
			{
				return 0;
			}
		}

		/// <summary>
		/// DateTime.Parse uses the current culture. Null or unparseable text gives INVALIDDATETIME.
		/// </summary>
		public static DateTime ConvertDateTime(string str)
		{
			try
			{
				DateTime rv = DateTime.Parse(str);
				return rv;
			}
			catch (Exception e1)
			{
				return (DateTime)INVALIDDATETIME;
			}
		}

		public static DateTime ConvertDateTime(object str)
		{
			try
			{
				DateTime rv = Convert.ToDateTime(str);
				return rv;
			}
			catch (Exception e1)
			{
				return (DateTime)INVALIDDATETIME;
			}
		}

		/// <summary>
		/// Any year before 1800 counts as invalid. That covers INVALIDDATETIME and
		/// DateTime.MinValue but not DATE1900_01_01.
		/// </summary>
		public static bool IsInvalidDatetime(DateTime dt)
		{
			if (dt.Year < 1800) return true;
			return false;
		}

		/// <summary>
		/// Parses with the current culture's number format. Null gives 0, and unparseable text is
		/// caught and also gives 0.
		/// </summary>
		public static double ConvertDouble(string str)
		{
			try
			{
				return Convert.ToDouble(str);
			}
			catch (Exception e1)
			{
				return 0;
			}
		}

		public static double ConvertDouble(object str)
		{
			try
			{
				return Convert.ToDouble(str);
			}
			catch (Exception e1)
			{
				return 0;
			}
		}
		/// <summary>
		/// Returns false here, so on a plain FormDataList GetObjectTemplate never builds a
		/// template. GetObjectTemplate copies this list's items as the template only when an
		/// override returns true.
		/// </summary>
		public virtual bool LoadType(string table)
		{
			return false;
		}

		//------------------------------------------------------------------
		public bool SetUpdateItem(string tablename, FormDataList List)
		{
			// GetObjectTemplate first merges the table template's items into this list. The
			// AppendArray call then copies, in template order, only the items of List whose names
			// the template has. Without a template, the null argument makes that AppendArray fail
			// inside its own catch, so nothing is copied and true is still returned.
			try
			{
				FormDataList theGMSModule = GetObjectTemplate(tablename);
				AppendArray(List, theGMSModule);
			}
			catch (Exception e1)
			{
				DumpError(e1, "(FromXML: tablename=" + tablename + ")");
				return false;
			}
			return true;
		}

		//------------------------------------------------------------------
		public bool FromXML(XmlNode root, string tablename)
		{
			// Reads either the child elements, when there are any, or the root's attributes, never
			// both. A "recordid" entry sets RecordID. Names already in the list are re-enabled and
			// get the text converted to that item's existing type. Unknown names are added as
			// strings only when the table has no template, so with a template the list keeps to
			// its columns.
			try
			{
				if (root == null ||
					root.Attributes == null)
					return false;
				m_ListName = tablename;
				FormDataList theGMSModule = GetObjectTemplate(tablename);
				bool bTheTableExist = theGMSModule != null;
				if (root.HasChildNodes)
				{
					XmlNode Subitem = root.FirstChild;
					while (Subitem != null)
					{
						string name = Subitem.Name.ToLower();
						string value = Subitem.InnerText;
						if (name == "recordid")
						{
							RecordID = ConvertInt(value);
							Subitem = Subitem.NextSibling;
							continue;
						}
						if (this[name] == null)
						{
							if (!bTheTableExist)
							{
								AddItem(name, value);
							}
						}
						else
						{
							FormData obj = this[name];
							obj.Disable = false;
							obj.Val = CreateItemObject(obj.Type, value);
						}
						Subitem = Subitem.NextSibling;
					}
					return true;
				}
				///////////
				foreach (XmlAttribute attr in root.Attributes)
				{
					string name = attr.Name.ToLower();
					// Decoding %27 mirrors the encoding that ToXML applies in attribute mode.
					string value = attr.Value.Replace("%27", "'");
					if (name == "recordid")
					{
						RecordID = ConvertInt(value);
						continue;
					}
					if (this[name] == null)
					{
						if (!bTheTableExist)
						{
							AddItem(name, value);
						}
					}
					else
					{
						FormData obj = this[name];
						obj.Disable = false;
						obj.Val = CreateItemObject(obj.Type, value);
					}
				}
			}
			catch (Exception e1)
			{
				DumpError(e1, "(FromXML: tablename=" + tablename + ")");
				return false;
			}
			return true;
		}

		/// <summary>
		/// Converts text to the CLR value a type tag expects. __INT becomes Int64 and __MONEY a
		/// double, with 0 on failure. Both date tags go through ConvertDateTime, giving
		/// INVALIDDATETIME on failure. __BOOL accepts true or false in any case, or a nonzero
		/// integer: "2" is true, and "yes" is false because ConvertInt gives 0. Other tags keep the
		/// text.
		/// </summary>
		public static object CreateItemObject(FormDataType DataType, string itemvalue)
		{
			switch (DataType)
			{
				case FormDataType.__STRING:
					return itemvalue;

				case FormDataType.__DATE:
					return ConvertDateTime(itemvalue);

				case FormDataType.__DATETIME:
					return ConvertDateTime(itemvalue);

				case FormDataType.__BOOL:
					{
						string str = itemvalue.ToLower();
						if (str == "true")
						{
							return true;
						}
						else if (str == "false")
						{
							return false;
						}
						return ConvertInt(itemvalue) != 0;
					}
				case FormDataType.__MONEY:
					return ConvertDouble(itemvalue);

				case FormDataType.__INT:
					return ConvertLong(itemvalue);
				default:
					break;
			}
			return itemvalue;
		}

		public static FormData CreateItem(string theKey, List<string> temobj)
		{
			return new FormData(theKey, FormDataType.__LIST, (object)temobj);
		}

		public static FormData CreateItem<T>(string theKey, ValueList<T> temobj)
		{
			return new FormData(theKey, FormDataType.__ARRAY, (object)temobj);
		}

		public static FormData CreateItem(string theKey, List<FormDataList> temobj)
		{
			return new FormData(theKey, FormDataType.__CONTAINER, (object)temobj);
		}

		public static FormData CreateItem(string theKey, FormDataList temobj)
		{
			return new FormData(theKey, FormDataType.__FORMDATA, (object)temobj);
		}

		/// <summary>
		/// The tag is chosen by comparing the upper-cased runtime type name. Null and DBNull become
		/// __DBNULL with empty text. Double and Decimal become __MONEY doubles, Boolean __BOOL,
		/// DateTime __DATETIME, Int64 and UInt64 __INT, byte[] __BYTES, the two named MelraBex
		/// types __OBJECT, and anything else trimmed text. Any exception during conversion falls
		/// through to a __DBNULL item.
		/// </summary>
		public static FormData CreateItem(string theKey, object temobj)
		{
			FormData fx = null;
			try
			{
				if (temobj == Convert.DBNull)
				{
					fx = new FormData(theKey, FormDataType.__DBNULL, (object)"");
					return fx;
				}

				if (temobj == null)
				{
					fx = new FormData(theKey, FormDataType.__DBNULL, (object)"");
					return fx;
				}

				// ToString on a Type gives the full name, so an Int32 value yields "SYSTEM.INT32".
				string typename = temobj.GetType().ToString().ToUpper();

				if (typename == "SYSTEM.CURRENCY")
				{
					fx = new FormData(theKey, FormDataType.__MONEY, (object)Convert.ToDouble(temobj));
				}
				else if (typename == "SYSTEM.DOUBLE")
				{
					fx = new FormData(theKey, FormDataType.__MONEY, (object)Convert.ToDouble(temobj));
				}
				else if (typename == "SYSTEM.DECIMAL")
				{
					fx = new FormData(theKey, FormDataType.__MONEY, (object)Convert.ToDouble(temobj));
				}
				else if (typename == "SYSTEM.BOOLEAN")
				{
					fx = new FormData(theKey, FormDataType.__BOOL, (object)Convert.ToBoolean(temobj));
				}
				else if ((typename == "SYSTEM.DATETIME") && (temobj.ToString().Length > 2))
				{
					fx = new FormData(theKey, FormDataType.__DATETIME, (object)Convert.ToDateTime(temobj));
				}
				else if (typename == "SYSTEM.INT64")
				{
					fx = new FormData(theKey, FormDataType.__INT, (object)Convert.ToInt64(temobj));
				}
				else if (typename == "SYSTEM.UINT64")
				{
					fx = new FormData(theKey, FormDataType.__INT, (object)Convert.ToUInt64(temobj));
				}
				else if (typename == "SYSTEM.BYTE[]")
				{
					fx = new FormData(theKey, FormDataType.__BYTES, temobj);
				}
				else if (typename.IndexOf("INT") >= 0)
				{
					// Reached only after Int64, UInt64 and byte[] are handled. Any other type name
					// containing INT, such as Int16, Int32, UInt16 or UInt32, goes through
					// Convert.ToInt32, so a UInt32 above Int32.MaxValue throws and ends as
					// __DBNULL.
					fx = new FormData(theKey, FormDataType.__INT, (object)Convert.ToInt32(temobj));
				}
				else if (typename == "MELRABEX.DATACONTAINER")
				{
					fx = new FormData(theKey, FormDataType.__OBJECT, temobj);
				}
				else if (typename == "MELRABEX.ELEMENTTITLEDICTIONARY")
				{
					fx = new FormData(theKey, FormDataType.__OBJECT, temobj);
				}
				else
				{
					fx = new FormData(theKey, FormDataType.__STRING, (object)Convert.ToString(temobj).Trim());
				}
				return fx;
			}
			catch (Exception e1)
			{
			}
			// Fallback for a failed conversion. The item exists, but GetObject reads it as null.
			fx = new FormData(theKey, FormDataType.__DBNULL, (object)"");
			return fx;
		}

		/// <summary>
		/// Maps a BZ_OBJECT_DATATYPE code to an item type and converts the text. CURRENCY, MONEY
		/// and FLOATINGPOINT become __MONEY doubles, INT becomes an __INT Int64, and both datetime
		/// codes become __DATETIME. __DATE stays a date, while AJAXBLOCK, TEXTAREA, DATAPRIVATE and
		/// any unknown code stay strings. Failed parsing gives 0 or INVALIDDATETIME instead of
		/// throwing.
		/// </summary>
		public static FormData CreateItem(short DataType, string itemname, string itemvalue)
		{
			FormData fx;
			switch ((BZ_OBJECT_DATATYPE)((int)DataType))
			{
				case BZ_OBJECT_DATATYPE.CURRENCY:
					fx = new FormData(itemname, FormDataType.__MONEY, (object)ConvertDouble(itemvalue));
					break;

				case BZ_OBJECT_DATATYPE.MONEY:
					fx = new FormData(itemname, FormDataType.__MONEY, (object)ConvertDouble(itemvalue));
					break;

				case BZ_OBJECT_DATATYPE.FLOATINGPOINT:
					fx = new FormData(itemname, FormDataType.__MONEY, (object)ConvertDouble(itemvalue));
					break;

				case BZ_OBJECT_DATATYPE.INT:
					fx = new FormData(itemname, FormDataType.__INT, (object)ConvertLong(itemvalue));
					break;

				case BZ_OBJECT_DATATYPE.AJAXBLOCK:
					fx = new FormData(itemname, FormDataType.__STRING, (object)itemvalue);
					break;

				case BZ_OBJECT_DATATYPE.TEXTAREA:
					fx = new FormData(itemname, FormDataType.__STRING, (object)itemvalue);
					break;

				case BZ_OBJECT_DATATYPE.DATAPRIVATE:
					fx = new FormData(itemname, FormDataType.__STRING, (object)itemvalue);
					break;

				case BZ_OBJECT_DATATYPE.DATETIME:
					fx = new FormData(itemname, FormDataType.__DATETIME, (object)ConvertDateTime(itemvalue));
					break;

				case BZ_OBJECT_DATATYPE.DATETIME_TEMPLATE:
					fx = new FormData(itemname, FormDataType.__DATETIME, (object)ConvertDateTime(itemvalue));
					break;

				case BZ_OBJECT_DATATYPE.__DATE:
					fx = new FormData(itemname, FormDataType.__DATE, (object)ConvertDateTime(itemvalue));
					break;

				default:
					fx = new FormData(itemname, FormDataType.__STRING, (object)itemvalue);
					break;
			}
			return fx;
		}

		//------------------------------------------------------------------
		public bool FromXML(XmlNode root, InputItemBaseList Dictionary)
		{
			// Builds fresh items, typed by the dictionary rather than by existing items.
			// "recordid" sets RecordID. Names starting sys_visible_ become booleans, other sys_
			// names become dates, and remaining names are added only when Dictionary has an entry,
			// typed by its m_DataType. A null Dictionary makes the first lookup of such a name
			// throw, and the method returns false.
			try
			{
				if (root == null ||
					root.Attributes == null)
					return false;

				InputControl obj;
				FormData fx;
				if (root.HasChildNodes)
				{
					XmlNode Subitem = root.FirstChild;
					while (Subitem != null)
					{
						string name = Subitem.Name.ToLower();
						string value = Subitem.InnerText;
						if (name == "recordid")
						{
							RecordID = ConvertInt(value);
							Subitem = Subitem.NextSibling;
							continue;
						}

						// This test must come before the general sys_ test, which would otherwise
						// turn these flags into dates.
						if (name.StartsWith("sys_visible_"))
						{
							fx = new FormData(name, FormDataType.__BOOL, (object)ConvertToBool(value));
							AddItem(fx);
							Subitem = Subitem.NextSibling;
							continue;
						}

						if (name.StartsWith("sys_"))
						{
							fx = new FormData(name, FormDataType.__DATE, (object)ConvertDateTime(value));
							AddItem(fx);
							Subitem = Subitem.NextSibling;
							continue;
						}

						obj = Dictionary[name];
						if (obj != null)
						{
							fx = CreateItem(obj.m_DataType, name, value);
							AddItem(fx);
						}

						Subitem = Subitem.NextSibling;
					}

					return true;
				}
				///////////
				foreach (XmlAttribute attr in root.Attributes)
				{
					string name = attr.Name.ToLower();
					string value = attr.Value.Replace("%27", "'");
					if (name == "recordid")
					{
						RecordID = ConvertInt(value);
						continue;
					}

					if (name.StartsWith("sys_visible_"))
					{
						fx = new FormData(name, FormDataType.__BOOL, (object)ConvertToBool(value));
						AddItem(fx);
						continue;
					}

					if (name.StartsWith("sys_"))
					{
						fx = new FormData(name, FormDataType.__DATE, (object)ConvertDateTime(value));
						AddItem(fx);
						continue;
					}

					obj = Dictionary[name];
					if (obj != null)
					{
						fx = CreateItem(obj.m_DataType, name, value);
						AddItem(fx);
					}
				}
			}
			catch (Exception e1)
			{
				return false;
			}
			return true;
		}

		//#############################
		public void AppendArray(ContainerCacheBase Module)
		{
			// Copies every item of the module's list, disabled ones included. An exception ends
			// the copy silently, keeping the items copied so far.
			try
			{
				foreach (FormData col in Module.objFormDataList)
				{
					AddItem(new FormData(col));
				}
			}
			catch (Exception e1)
			{
			}
		}

		//#############################
		public void AppendArray(FormDataList List, FormDataList theGMSModule)
		{
			// Walks the template, not the source. The result follows template order and ignores
			// source items that have no template column, and each match is added as a copy.
			try
			{
				FormData col;
				for (int n = 0; n < theGMSModule.Count; n++)
				{
					FormData gmsItem = theGMSModule[n];

					col = List[gmsItem.Name];
					if (col == null)
						continue;
					AddItem(new FormData(col));
				}
			}
			catch (Exception e1)
			{
			}
		}

		public void AppendArray(FormDataList List, InputItemBaseList theGMSModule)
		{
			// Same as the previous overload, but the names come from the input definitions'
			// m_Name.
			try
			{
				FormData col;
				for (int n = 0; n < theGMSModule.Count; n++)
				{
					InputControl gmsItem = theGMSModule[n];

					col = List[gmsItem.m_Name];
					if (col == null)
						continue;
					AddItem(new FormData(col));
				}
			}
			catch (Exception e1)
			{
			}
		}

		/// <summary>
		/// Copies only the enabled items and does not check for existing names first.
		/// </summary>
		public void AppendArray(FormDataList List)
		{
			AppendArray(List, false, true);
		}

		public void AppendArray(FormData.List List)
		{
			try
			{
				foreach (FormData col in List)
				{
					AddItem(new FormData(col));
				}
			}
			catch (Exception e1)
			{
			}
		}

		/// <summary>
		/// With all false, disabled source items are skipped. With overwrite false, names already
		/// present here are skipped, so the existing values win. Each item is copied and the source
		/// is left untouched. A null list is ignored.
		/// </summary>
		public void AppendArray(FormDataList List, bool all, bool overwrite)
		{
			if (List == null)
				return;
			try
			{
				foreach (FormData col in List.Values)
				{
					if (all == false)
					{
						if (col.Disable)
							continue;
					}
					if (overwrite == false)
					{
						if (ItemExist(col.Name))
							continue;
					}
					AddItem(new FormData(col));
				}
			}
			catch (Exception e1)
			{
			}
		}


		/// <summary>
		/// Pairs each column definition with the value at the same index of row.Data, so Define and
		/// Data must match in order and length. An index out of range throws into the catch and
		/// stops the copy.
		/// </summary>
		public void AppendArray(FormDataRow row, bool overwrite)
		{
			try
			{
				List<FormDataColumn> col = row.Define.Values;
				for (int n = 0; n < col.Count; n++)
				{
					FormDataColumn fx = col[n];
					if (overwrite == false && ItemExist(fx.Name))
					{
						continue;
					}
					AddItem(new FormData(fx.Name, fx.Type, row.Data[n]));
				}
			}
			catch (Exception e1)
			{
			}
		}

		/// <summary>
		/// On a name collision, the source item's own Key is set to the current count before
		/// copying. The source list is modified, and the copy is added under that numeric key, for
		/// example "7".
		/// </summary>
		public void AppendArray(FormData.List List, bool all)
		{
			try
			{
				foreach (FormData col in List)
				{
					if (all == false)
					{
						if (col.Disable)
							continue;
					}

					if (ItemExist(col.Name))
					{
						col.Key = this.Count.ToString();
					}

					AddItem(new FormData(col));
				}
			}
			catch (Exception e1)
			{
			}
		}

		/// <summary>
		/// Returns live references, not copies, of the enabled non-control items, so changes made
		/// through the returned list show up in this one.
		/// </summary>
		public FormData.List GetList()
		{
			FormData.List List = new FormData.List();
			try
			{
				foreach (FormData col in Values)
				{
					if (col.Disable)
						continue;
					if (col.Type == FormDataType.__CTRL)
					{
						continue;
					}
					if (col.Type == FormDataType.__CTRL1)
					{
						continue;
					}
					List.Add(col);
				}
			}
			catch (Exception e1)
			{
			}
			return List;
		}


		/// <summary>
		/// True when every enabled item of itemlist has the same display text here. A missing name
		/// here reads as empty, so an empty-valued item in itemlist matches a missing one. A null
		/// or empty itemlist gives false.
		/// </summary>
		public bool IsContainedAllItem(FormDataList itemlist)
		{
			if (itemlist == null || itemlist.Count == 0)
			{
				return false;
			}

			string st1;
			string st2;
			try
			{
				foreach (FormData col in itemlist.Values)
				{
					if (col.Disable)
						continue;

					st1 = ItemString(col.Name);
					st2 = col.Display();

					if (st1 != st2)
					{
						return false;
					}
				}
			}
			catch (Exception e1)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Sums numbers by name. Each enabled incoming item's double is added to this list's value
		/// for that name (0 when missing) and stored back as a __MONEY double. A stored qty=2 plus
		/// an incoming qty=3 gives qty=5.0.
		/// </summary>
		public void EachItemAdd(FormDataList itemlist)
		{
			try
			{
				double d1, d2;
				foreach (FormData col in itemlist.Values)
				{
					if (col.Disable)
						continue;

					d1 = ValueFloat(col.Name);
					d2 = col.ToDouble;
					d1 += d2;
					AddItem(col.Name, d1);
				}
			}
			catch (Exception e1)
			{
			}
		}

		/// <summary>
		/// Adds the incoming item objects themselves, not copies, so the two lists share them
		/// afterwards.
		/// </summary>
		public void EachItemReplace(FormDataList itemlist)
		{
			try
			{
				foreach (FormData col in itemlist.Values)
				{
					if (col.Disable)
						continue;

					AddItem(col);
				}
			}
			catch (Exception e1)
			{
			}
		}

		/// <summary>
		/// Reverse of Encoding. It clears the items and takes the text after the first 'Q' as
		/// Base64 (without a 'Q', the whole text is used). It decodes the bytes with the system
		/// default code page, splits on the 0x1E separator and reads triples of name, numeric type
		/// and text, converting the text with CreateItemObject. Encoding ends each triple with a
		/// separator, so the split leaves a trailing empty string. That incomplete triple throws,
		/// the catch ends the loop, and the complete items are kept. Returns the item count.
		/// </summary>
		public int Decoding(string text)
		{
			Clear();
			try
			{
				byte[] buf = Convert.FromBase64String(text.Substring(text.IndexOf('Q') + 1));

				char[] chs = System.Text.Encoding.Default.GetChars(buf);
				string str = new string(chs);
				string[] logs = str.Split(System.Convert.ToChar(ISO2709_FS));

				for (int n = 0; n < logs.Length; n += 3)
				{
					FormData fx = new FormData();
					fx.Key = logs[n];
					fx.Type = (FormDataType)ConvertInt(logs[n + 1]);
					string val = logs[n + 2];
					fx.Val = FormDataList.CreateItemObject(fx.Type, val);
					AddItem(fx);
				}
			}
			catch (Exception e1)
			{
			}
			return this.Count;
		}

		/// <summary>
		/// Writes name, integer type code and display text for every item in Values, each followed
		/// by the 0x1E separator. The result is the Base64 of the default-code-page bytes, prefixed
		/// with the character count in at least three hex digits and a 'Q'; a 300-character log
		/// gives "12CQ" followed by the Base64. Any failure returns an empty string.
		/// </summary>
		public string Encoding()
		{
			StringBuilder log = new StringBuilder();
			try
			{
				foreach (FormData col in Values)
				{
					log.Append(col.Name);
					log.Append(System.Convert.ToChar(ISO2709_FS));
					log.Append((int)col.Type);
					log.Append(System.Convert.ToChar(ISO2709_FS));
					log.Append(col.Display());
					log.Append(System.Convert.ToChar(ISO2709_FS));
				}

				byte[] bytesToEncode = System.Text.Encoding.Default.GetBytes(log.ToString());

				return log.Length.ToString("X3") + "Q" + Convert.ToBase64String(bytesToEncode);
			}
			catch (Exception e1)
			{
			}
			return "";
		}

		//------------20060121 .NET2 Serialized interface
		public virtual void GetObjectData(SerializationInfo info, StreamingContext ctxt)
		{
			// Writes the name, identity name and record id, then the count, then type byte, name
			// and value for each item of GetList, so disabled and control items are not kept. The
			// deserializing constructor below must read in exactly this order.
			SerializationWriter writer = SerializationWriter.GetWriter();
			writer.Write(m_ListName);
			writer.Write(m_IdentityName);
			writer.Write(m_DataSetRecordID);

			FormData.List List = GetList();
			writer.Write(List.Count);
			foreach (FormData items in List)
			{
				writer.Write((byte)items.Type);
				writer.Write(items.Name);
				writer.WriteObject(items.Val);
			}
			writer.AddToInfo(info);
		}

		/// <summary>
		/// Reads the fields in the order GetObjectData wrote them and appends the items directly.
		/// The index is built only when the count exceeds m_MaxNoIndexItems, so smaller lists stay
		/// unindexed.
		/// </summary>
		public FormDataList(SerializationInfo info, StreamingContext ctxt)
		{
			SerializationReader reader = SerializationReader.GetReader(info);

			m_ListName = reader.ReadString();
			m_IdentityName = reader.ReadString();
			m_DataSetRecordID = reader.ReadInt32();

			int NumberOfItems = reader.ReadInt32();
			if (NumberOfItems < 0)
				return;
			for (int n = 0; n < NumberOfItems; n++)
			{
				FormData fx = new FormData();
				fx.Type = (FormDataType)reader.ReadByte();
				fx.Key = reader.ReadString();
				fx.Val = reader.ReadObject();
				Append(fx);
			}
			if (NumberOfItems > m_MaxNoIndexItems)
			{
				CreateIndex();
			}
		}
		//------------20090512 .NET2 Serialized interface
		public virtual void UpdateFormDataList(FormDataList objList)
		{

			// Takes over the name, identity and record id from objList, then lets the inherited
			// InternalSetContainer handle the items.
			m_ListName = objList.m_ListName;
			m_IdentityName = objList.m_IdentityName;
			m_DataSetRecordID = objList.m_DataSetRecordID;
			InternalSetContainer(objList);
		}

		/// <summary>
		/// Linear search comparing the lower-cased name with each item's Name exactly, so an item
		/// stored with upper-case letters is not found. Returns -1 when absent.
		/// </summary>
		public int GetItemIndex(string name)
		{
			name = name.ToLower();
			for (int n = 0; n < Count; n++)
			{
				if (this[n].Name == name)
				{
					return n;
				}
			}
			return -1;
		}

		/// <summary>
		/// Builds an HTML two-column table. When an index exists, the left column shows it. The
		/// right column lists each item's position, name and value, followed by bookkeeping fields
		/// marked with index -1.
		/// </summary>
		public string GetObjectDebugInfo()
		{
			StringBuilder builder = new StringBuilder();
			builder.Append("<table border=0><tr><td valign='top'>");
			if (ObjecIndex != null)
			{
				var index = ObjecIndex.ToList().Select(obj => new { Key = obj.Key, Value = obj.Value });
				builder.Append(InlineGridView.GetCacheGridView(this.m_ListName + "IndexView", index));
			}
			var finalitem = Container.Select((obj, index) => new { index = index, Name = obj.Name, Val = obj.Val.ToString() }).Concat(new[]
			{
				new { index = -1, Name = "ListName", Val = this.m_ListName },
				new { index = -1, Name = "DataSetRecordID", Val = this.m_DataSetRecordID.ToString() },
				new { index = -1, Name = "RefCount", Val = this.m_RefCount.ToString() },
				new { index = -1, Name = "CreateTime", Val = this.m_CreateTime.ToString() },
				new { index = -1, Name = "UpdateTime", Val = this.m_UpdateTime.ToString() },
				new { index = -1, Name = "OrdinalID", Val = this.OrdinalID.ToString() },
				new { index = -1, Name = "IsBuilded", Val = this.IsBuilded.ToString() },
				new { index = -1, Name = "IsDirty", Val = this.IsDirty.ToString() },
			});

			builder.Append("</td><td valign='top'>");
			builder.Append(InlineGridView.GetCacheGridView(this.m_ListName + "FormDataList", finalitem));
			builder.Append("</td></tr></table>");
			return builder.ToString();
		}

		/// <summary>
		/// Drops any qualifier up to the last dot, so "t.Price" looks up "price". Matching then
		/// works like GetItemIndex.
		/// </summary>
		public int GetIndex(string colunbname)
		{
			string[] valname = colunbname.Split('.');
			colunbname = valname[valname.Length - 1].ToLower();
			for (int n = 0; n < Count; n++)
			{
				if (this[n].Name == colunbname)
				{
					return n;
				}
			}
			return -1;
		}

		/// <summary>
		/// Fallback resolver that Rendering calls for a template field found neither in this list
		/// nor in Attributes.
		/// </summary>
		public delegate string ReplaceCallbak(PageAttribute docPageID, FormDataList row, TemplateItem elem);

		/// <summary>
		/// Reflects over the public properties of the static type T, not the runtime type, adding
		/// one item per property through CreateItem(string, object). A property named recordid, in
		/// any letter case, also sets RecordID. Returns false if a getter throws, keeping the items
		/// added before it.
		/// </summary>
		public bool SetData<T>(T source)
		{
			try
			{
				System.Type typeinfo = typeof(T);
				System.Reflection.PropertyInfo[] properties = typeinfo.GetProperties();

				foreach (System.Reflection.PropertyInfo prp in properties)
				{
					object value = null;
					value = prp.GetValue(source, null);

					var ff = CreateItem(prp.Name, value);
					AddItem(ff);
					if(string.Compare(prp.Name,"recordid",true)==0)
					{
						this.RecordID = ff.ToInteger;
					}
				}

				return true;
			}
			catch (Exception e1)
			{
			}
			return false;
		}

		//#################
		public void Rendering(iPageBuiler AjaxBuilder, PageAttribute docPageID, FormDataList Attributes, TemplateSets objTemplate, ReplaceCallbak callback, FormatCallbakDelegate FormatCallbak)
		{
			// The template calls back once per field. The field name is mapped through
			// CommonDictionary and looked up here first, then in Attributes, then through
			// callback. Results longer than 10 characters go through FormatCallbak with the page's
			// library id. A null result writes nothing. A positive MaxLength truncates, so
			// MaxLength 4 turns "abcdef" into "abcd".
			if (objTemplate == null)
			{
				return;
			}
			objTemplate.Rendering(AjaxBuilder, delegate (iPageBuiler Texline, TemplateItem ele)
			{
				string retv = null;
				string fieldname = ele.Name;
				fieldname = CommonDictionary.Instance.GetInternalName(fieldname);
				if (ItemExist(fieldname))
				{
					retv = ValueString(fieldname);
				}
				else
				{
					if (Attributes != null
						&& Attributes.Count > 0)
					{
						int fxi;
						// When Attributes is non-empty, the callback is reached only if the field
						// is missing there as well.
						fxi = Attributes.GetObjectIndex(fieldname);
						if (fxi >= 0)
						{
							retv = Attributes.ItemString(fxi);
						}
						else if (callback != null)
						{
							retv = callback.Invoke(docPageID, this, ele);
						}
					}
					else if (callback != null)
					{
						retv = callback.Invoke(docPageID, this, ele);
					}
				}

				if (retv != null && retv.Length > 10 && FormatCallbak != null)
				{
					retv = FormatCallbak(docPageID.LibraryID, retv);
				}

				if (retv == null)
					return;

				if (ele.MaxLength > 0 && ele.MaxLength < retv.Length)
				{
					retv = retv.Substring(0, ele.MaxLength);
				}
				Texline.Append(retv);
				return;
			});
		}

		/// <summary>
		/// Copies RecordID and adds each Atom through AddItem(Atom), which builds a FormData from
		/// its name, type and value. This is the reverse of GetSyncFormData.
		/// </summary>
		public void SetSyncFormData(SyncFormData List)
		{
			RecordID = List.RecordID;
			foreach (var item in List.DataList)
			{
				AddItem(item);
			}
		}

		/// <summary>
		/// Wraps every item in Container in an Atom, disabled and control items included.
		/// </summary>
		public List<Atom> GetCacheDataList()
		{
			List<Atom> List = new List<Atom>();
			foreach (FormData col in Container)
			{
				List.Add(new Atom(col));
			}
			return List;
		}

		/// <summary>
		/// Returns references to all items in container order, including the disabled and control
		/// items that GetList leaves out.
		/// </summary>
		public List<FormData> GetFormDataList()
		{
			List<FormData> List = new List<FormData>();
			foreach (FormData col in Container)
			{
				List.Add(col);
			}
			return List;
		}

		public FormData[] GetFormDataArray()
		{
			return GetAllValues();
		}

		public SyncFormData GetSyncFormData()
		{
			SyncFormData m = new SyncFormData();
			m.DataList = GetCacheDataList();
			m.RecordID = RecordID;
			return m;
		}

		//======================================
		public virtual string QueryStringValue(int idx)
		{
			// Convert.ToString of a null value gives an empty string, so a null Val reads as "".
			// An index out of range is not caught.
			return (string)(Convert.ToString(this[idx].Val)).Trim();
		}

		public object GetObjectByIndex(int idx)
		{
			return this[idx].Val;
		}

		/// <summary>
		/// The index-based getters ignore Disable. A failed conversion returns 0, or
		/// INVALIDDATETIME for dates.
		/// </summary>
		public virtual int QueryIntValue(int idx)
		{
			try
			{
				return Convert.ToInt32(this[idx].Val);
			}
			catch (Exception e1)
			{
				return 0;
			}
		}

		public virtual decimal QueryDecimalValue(int idx)
		{
			try
			{
				return Convert.ToDecimal(this[idx].Val);
			}
			catch (Exception ex)
			{
				return 0;
			}
		}

		public virtual double QueryFloatValue(int idx)
		{
			try
			{
				return Convert.ToDouble(this[idx].Val);
			}
			catch (Exception e1)
			{
				return 0;
			}
		}

		public virtual DateTime QueryDateTimeValue(int idx)
		{
			try
			{
				return Convert.ToDateTime(this[idx].Val);
			}
			catch (Exception e1)
			{
				return (DateTime)INVALIDDATETIME;
			}
		}

		//===================================
		public FormData CreateDateTimeFormData(WebPageLib objPage, string theKey, string theValue)
		{
			// Empty text becomes a __DATE holding INVALIDDATETIME. Otherwise DateTime.Parse runs
			// without a catch, so bad text throws to the caller. When SYSFLAG_USESMALLDATETIME is
			// set, a year outside 1900 to 2050 records an error on the page, but the item is still
			// returned with the parsed date.
			if (string.IsNullOrEmpty(theValue))
			{
				return new FormData(theKey, FormDataType.__DATE, (object)FormDataList.INVALIDDATETIME);
			}

			DateTime dt = DateTime.Parse(theValue);
			if (ActiveUserList.SYSFLAG_USESMALLDATETIME)
			{
				if (dt.Year < FormDataList.STARTYEAR || dt.Year > 2050)
				{
					objPage.SetErrorMessage(ACTIONERRORCODE.必须是日期, ConstLabel.GetLabel(ConstLabel.LABEL.CL_时间越界, theValue));
					objPage.ErrorField = theKey;
					objPage.ErrorData = theValue;
				}
			}

			return new FormData(theKey, FormDataType.__DATE, (object)dt);
		}

		/// <summary>
		/// Splits on '|' into key=value pairs, lower-cases each key and passes each pair to the
		/// single-pair overload. A segment with no '=' after its first character is read as a
		/// record id and used when positive, so "title=abc|12" adds title and sets RecordID to 12.
		/// Exceptions from any pair end the loop silently.
		/// </summary>
		public void AddUserInput(WebPageLib objPage, string Args, int verifylevel)
		{
			try
			{
				m_VerifyItemExist = false;
				var pairs = Args.Split(new char[] { '|' });
				string key, val;
				foreach (var paitem in pairs)
				{
					int idxeq = paitem.IndexOf('=');
					if (idxeq > 0)
					{
						key = paitem.Substring(0, idxeq);
						val = paitem.Substring(idxeq + 1);
						AddUserInput(objPage, key.ToLower(), val, verifylevel);
					}
					else
					{
						int recordid = Utils.GetObjectIntegerValue(paitem);
						if (recordid > 0)
						{
							RecordID = recordid;
						}
					}
				}
			}
			catch (Exception e1)
			{
			}
		}

		/// <summary>
		/// "recordid" sets RecordID. A key starting with '_' uses its second character as a code
		/// and the rest, from index 2, as the item name. Any other key is stored as text after
		/// Utils.ScanInput, with long values screened first. An empty key throws at theKey[0].
		/// </summary>
		public void AddUserInput(WebPageLib objPage, string theKey, string theValue, int verifylevel)
		{
			if (theKey == "recordid")
			{
				RecordID = Utils.GetObjectIntegerValue(theValue);
				return;
			}

			objPage.m_ProcessHandle.m_RequestInfo.DebugData = theValue;
			if (theKey[0] == '_')
			{
				string newkey = theKey.Substring(2);
				// "_9" keys are control values. "state" and "job" go to the page, and keys ending
				// "_9id" update the hybrid text of an existing item. Other values longer than 20
				// characters are screened, and anything left is stored as a __CTRL item under the
				// key without its prefix.
				if (theKey[1] == '9')
				{
					if (newkey == "state")
					{
						if (string.IsNullOrEmpty(theValue) == false)
						{
							objPage.CSLNPageState.SetPageID(theValue, false);
						}
						return;
					}
					else if (newkey == "job")
					{
						objPage.JobName = theValue;
						return;
					}
					else if (theKey.EndsWith("_9id"))
					{
						// Strips the leading "_9" and the trailing "_9id", so "_9city_9id" gives
						// "city". Nothing changes when no such item exists.
						theKey = theKey.Substring(2, theKey.Length - 6);
						var target = this[theKey];
						if (target != null)
						{
							HybridItem hy = new HybridItem(target.Display());
							hy.ItemDataIDText = theValue;
							target.Val = hy.HybridText;
						}
						return;
					}
					else if (theValue.Length > 20)
					{
						string vx = theValue.ToLower();
						if (objPage.m_CurrentUser.m_UserLevel >= UserSessionBase.LEVEL_ADMINSTRATOR)
						{
							if (vx.IndexOf("http:") > 4 || vx.IndexOf("https:") > 4)
							{
								DataProcessorsBase.SaveIlegalRequests(vx, objPage.ScriptName, objPage.m_CurrentUser.m_IPAddress);
								return;
							}
						}
						if (vx.Contains("ifram"))
						{
							DataProcessorsBase.SaveIlegalRequests(vx, objPage.ScriptName, objPage.m_CurrentUser.m_IPAddress);
							return;
						}
						if (vx.Contains("script"))
						{
							if (Utils.IsRunableScript(vx, "script"))
							{
								DataProcessorsBase.SaveIlegalRequests(vx, objPage.ScriptName, objPage.m_CurrentUser.m_IPAddress);
								return;
							}
							else
							{
								DataProcessorsBase.SaveIlegalRequests("passed:" + vx, objPage.ScriptName, objPage.m_CurrentUser.m_IPAddress);
							}
						}
						if (vx.Contains("javascript"))
						{
							if (Utils.IsRunableScript(vx, "javascript"))
							{
								DataProcessorsBase.SaveIlegalRequests(vx, objPage.ScriptName, objPage.m_CurrentUser.m_IPAddress);
								return;
							}
							else
							{
								DataProcessorsBase.SaveIlegalRequests("passed:" + vx, objPage.ScriptName, objPage.m_CurrentUser.m_IPAddress);
							}
						}
						if (vx.Contains("declare"))
						{
							DataProcessorsBase.SaveIlegalRequests(vx, objPage.ScriptName, objPage.m_CurrentUser.m_IPAddress);
							return;
						}
					}
					//#####################
					AddItem(new FormData(newkey, FormDataType.__CTRL, (object)theValue));
					// Only the exact value OFF sets the flag, and once set it stays on for the
					// lifetime of this list.
					if (theKey == "_9chinesenumeric")
					{
						if (theValue == "OFF")
							ConvertChineseNumeric = true;
					}
				}
				else if (theKey[1] == '8')
				{
					// "_8" seeds a false boolean only when the name is absent, leaving any value
					// already stored under that name alone.
					if (ItemExist(newkey) == false)
					{
						AddItem(new FormData(newkey, FormDataType.__BOOL, (object)false));
					}
				}
				else if (theKey[1] == '7')
				{
					// "_7" works the same way with the integer 0.
					if (ItemExist(newkey) == false)
					{
						AddItem(new FormData(newkey, FormDataType.__INT, (object)0));
					}
				}
				else if (theKey[1] == '6')
				{
					// "_6<name>_<bit>" sets one bit in a UInt64 flags item, ignoring the posted
					// value. "_6opts_3" reads opts (0 when absent), ORs in 8 and stores the result
					// back as __INT. For example, a stored 1 becomes 9.
					int idx = theKey.LastIndexOf("_");
					string realkey = theKey.Substring(2, idx - 2);//FILTER_SIMPLETASK_
					int bitIndex = Utils.GetObjectIntegerValue(theKey.Substring(idx + 1));
					UInt64 flags = ValueUInt64(realkey);
					UInt64 mask = (1UL << bitIndex);
					flags |= mask;
					AddItem(realkey, flags);
				}
				else if (theKey[1] == '5')
				{
					// "_5$05<name>" stores the text "old|new": the current numeric value, a bar,
					// then the parsed input. A stored 3 with input 7 gives "3|7". Empty or
					// non-numeric input leaves the right side blank, and non-numeric input also
					// sets the page error.
					if (theKey.Length > 5 && theKey.Substring(2, 3) == "$05")
					{
						string realkey = theKey.Substring(5);
						double refv = ValueFloat(realkey);
						if (theValue == "")
						{
							AddItem(new FormData(realkey, FormDataType.__STRING, (object)(refv.ToString() + "|")));
							return;
						}

						theValue = Utils.ToDBC(theValue);
						if (!Utils.IsNumber(theValue))
						{
							objPage.ErrorField = realkey;
							objPage.ErrorData = theValue;
							objPage.SetErrorMessage(ACTIONERRORCODE.必须是数字, null);
							AddItem(new FormData(realkey, FormDataType.__STRING, (object)(refv.ToString() + "|")));
							return;
						}

						double setv = 0;
						try
						{
							setv = Double.Parse(theValue);
						}
						catch (Exception e1)
						{
							setv = 0;
						}
						AddItem(new FormData(realkey, FormDataType.__STRING, (object)(refv.ToString() + "|" + setv.ToString())));
						return;
					}

					//#####################
					if (theValue == "")
					{
						AddItem(new FormData(newkey, FormDataType.__MONEY, (object)0));
						return;
					}

					// A plain "_5" key is a money field. Empty input has already stored 0. The
					// text passes through Utils.ToDBC and must pass Utils.IsNumber, or else the
					// page error is set and 0 is stored. It is then parsed as a double, with 0 on
					// failure.
					theValue = Utils.ToDBC(theValue);
					if (!Utils.IsNumber(theValue))
					{
						objPage.ErrorField = theKey;
						objPage.ErrorData = theValue;
						objPage.SetErrorMessage(ACTIONERRORCODE.必须是数字, null);
						AddItem(new FormData(newkey, FormDataType.__MONEY, (object)0));
						return;
					}

					double setvx = 0;
					try
					{
						setvx = Double.Parse(theValue);
					}
					catch (Exception e1)
					{
						setvx = 0;
					}
					AddItem(new FormData(newkey, FormDataType.__MONEY, (object)setvx));
				}
				else if (theKey[1] == '4')
				{
					// "_4" stores a __DATETIME, with INVALIDDATETIME for empty input. The
					// SYSFLAG_USESMALLDATETIME range check only flags the page and still stores
					// the date. A parse failure flags the page and stores INVALIDDATETIME.
					try
					{
						if (theValue == null || theValue.Length == 0)
						{
							AddItem(new FormData(newkey, FormDataType.__DATETIME, (object)FormDataList.INVALIDDATETIME));
						}
						else
						{
							DateTime dt = DateTime.Parse(theValue);
							if (ActiveUserList.SYSFLAG_USESMALLDATETIME)
							{
								if (dt.Year < FormDataList.STARTYEAR || dt.Year > 2050)
								{
									objPage.SetErrorMessage(ACTIONERRORCODE.必须是日期, ConstLabel.GetLabel(ConstLabel.LABEL.CL_时间越界, theValue));
									objPage.ErrorField = theKey;
									objPage.ErrorData = theValue;
								}
							}
							AddItem(new FormData(newkey, FormDataType.__DATETIME, (object)dt));
						}
					}
					catch (Exception e1)
					{
						objPage.SetErrorMessage(ACTIONERRORCODE.必须是日期, e1.Message);
						objPage.ErrorField = theKey;
						objPage.ErrorData = theValue;
						AddItem(new FormData(newkey, FormDataType.__DATETIME, (object)FormDataList.INVALIDDATETIME));
					}
				}
				else if (theKey[1] == '3')
				{
					// "_3$03<name>" stores the display texts "old|new" for a date pair. It reads
					// the current item, which must exist; a missing one throws into the catch.
					// "[NULL]" in either letter case is kept as that literal string. Anything else
					// becomes a __DATE through CreateDateTimeFormData.
					try
					{
						if (theKey.Length > 4 && theKey.Substring(2, 3) == "$03")
						{
							string realkey = theKey.Substring(5);
							FormData oldfmd = this[realkey];
							FormData fmd = CreateDateTimeFormData(objPage, newkey, theValue);
							AddItem(new FormData(realkey, FormDataType.__STRING, (object)(oldfmd.Display() + "|" + fmd.Display())));
						}
						else if (theValue == "[NULL]" || theValue == "[null]")
						{
							AddItem(new FormData(newkey, FormDataType.__STRING, (object)"[NULL]"));
						}
						else
						{
							AddItem(CreateDateTimeFormData(objPage, newkey, theValue));
						}
					}
					catch (Exception e1)
					{
						objPage.SetErrorMessage(ACTIONERRORCODE.必须是日期, e1.Message);
						objPage.ErrorField = theKey;
						objPage.ErrorData = theValue;
						AddItem(new FormData(newkey, FormDataType.__DATE, (object)FormDataList.INVALIDDATETIME));
					}
				}
				else if (theKey[1] == '2')
				{
					// "_2" stores true under the name whatever value was posted.
					AddItem(new FormData(newkey, FormDataType.__BOOL, (object)true));
				}
				else if (theKey[1] == '1')
				{
					//#####################
					if (theValue == "")
					{
						AddItem(new FormData(newkey, FormDataType.__INT, (object)0));
						return;
					}

					// A "_1" key is an integer field, and empty input has already stored 0. After
					// ToDBC, text that is not all digits sets the page error and is stored
					// unchanged as a string. Digits become __INT through
					// Utils.GetObjectIntegerValue.
					theValue = Utils.ToDBC(theValue);
					if (!Utils.IsDigit(theValue))
					{
						objPage.ErrorField = theKey;
						objPage.ErrorData = theValue;
						objPage.SetErrorMessage(ACTIONERRORCODE.必须是数字, null);
						AddItem(new FormData(newkey, FormDataType.__STRING, (object)theValue));
						return;
					}
					AddItem(new FormData(newkey, FormDataType.__INT, (object)Utils.GetObjectIntegerValue(theValue)));
				}
				// Any other character after '_' stores nothing.
				return;
			}

			if (ConvertChineseNumeric)
			{
				theValue = Utils.ToDBC(theValue);
			}

			// Plain values longer than 50 characters are screened only when verifylevel exceeds 5,
			// using the same rules as the _9 branch. Shorter values, or lower levels, go straight
			// to storage.
			if (theValue.Length > 50)
			{
				if (verifylevel > 5)
				{
					string vx = theValue.ToLower();
					if (objPage.m_CurrentUser.m_UserLevel >= UserSessionBase.LEVEL_ADMINSTRATOR)
					{
						if (vx.IndexOf("http:") > 4 || vx.IndexOf("https:") > 4)
						{
							DataProcessorsBase.SaveIlegalRequests(vx, objPage.ScriptName, objPage.m_CurrentUser.m_IPAddress);
							return;
						}
					}
					if (vx.Contains("ifram"))
					{
						DataProcessorsBase.SaveIlegalRequests(vx, objPage.ScriptName, objPage.m_CurrentUser.m_IPAddress);
						return;
					}
					if (vx.Contains("script"))
					{
						if (Utils.IsRunableScript(vx, "script"))
						{
							DataProcessorsBase.SaveIlegalRequests(vx, objPage.ScriptName, objPage.m_CurrentUser.m_IPAddress);
							return;
						}
						else
						{
							DataProcessorsBase.SaveIlegalRequests("passed:" + vx, objPage.ScriptName, objPage.m_CurrentUser.m_IPAddress);
						}
					}
					if (vx.Contains("javascript"))
					{
						if (Utils.IsRunableScript(vx, "javascript"))
						{
							DataProcessorsBase.SaveIlegalRequests(vx, objPage.ScriptName, objPage.m_CurrentUser.m_IPAddress);
							return;
						}
						else
						{
							DataProcessorsBase.SaveIlegalRequests("passed:" + vx, objPage.ScriptName, objPage.m_CurrentUser.m_IPAddress);
						}
					}
					if (vx.Contains("declare"))
					{
						DataProcessorsBase.SaveIlegalRequests(vx, objPage.ScriptName, objPage.m_CurrentUser.m_IPAddress);
						return;
					}
				}
			}

			// Stored as __STRING under the key as given, after Utils.ScanInput with mode 0.
			AddItem(new FormData(theKey, FormDataType.__STRING, (object)Utils.ScanInput(theValue, 0)));
		}

		/// <summary>
		/// Get or create. An existing item's value is cast to FormDataList and throws
		/// InvalidCastException if it holds anything else. Otherwise the callback builds a list,
		/// which is stored as __FORMDATA and returned even if adding it fails.
		/// </summary>
		public FormDataList GetFormDataList(string name, BuilderCallbak<FormDataList> callback)
		{
			int idx = GetObjectIndex(name);
			if (idx >= 0)
			{
				return (FormDataList)Container[idx].Val;
			}
			FormDataList fmd = callback();
			try
			{
				AddItem(name, fmd);
			}
			catch (Exception e1)
			{
				DataProcessorsBase.DumpError(e1);
			}
			return fmd;
		}


		/// <summary>
		/// Same get-or-create pattern for a ValueList&lt;T&gt;, stored as __ARRAY.
		/// </summary>
		public ValueList<T> GetValueList<T>(string name, BuilderCallbak<ValueList<T>> callback)
		{
			int idx = GetObjectIndex(name);
			if (idx >= 0)
			{
				return (ValueList<T>)Container[idx].Val;
			}
			ValueList<T> fmd = callback();
			try
			{
				AddItem<T>(name, fmd);
			}
			catch (Exception e1)
			{
				DataProcessorsBase.DumpError(e1);
			}
			return fmd;
		}

		//####################
		public string ToJson()
		{
			StringBuilder json = new StringBuilder();
			BuildJson(json);
			return json.ToString();
		}

		public void BuildJson(StringBuilder JsonBuilder)
		{
			// Writes enabled items in container order. The opening '{' is emitted lazily by the
			// first named item and closed at the end. An __ARRAY, __LIST or __CONTAINER item named
			// "@" writes a bare '[' instead, so a list holding only "@" becomes a top-level array.
			// Nested __FORMDATA, __JOSNOBJECT and __CONTAINER entries recurse into the same
			// builder. List and array elements are appended raw, so they must already be JSON
			// text.
			try
			{
				int SaveN = 0;
				bool bHasJson = false;
				foreach (FormData col in Container)
				{
					if (col.Disable)
						continue;
					if (SaveN > 0)
						JsonBuilder.Append(",");
					if (col.Type == FormDataType.__FORMDATA)
					{
						if (SaveN == 0)
						{
							JsonBuilder.Append("{");
							bHasJson = true;
						}
						JsonBuilder.AppendFormat(@"""{0}"":", col.Name);
						FormDataList temp = (FormDataList)col.Val;
						temp.BuildJson(JsonBuilder);
						SaveN++;
					}
					else if (col.Type == FormDataType.__JOSNOBJECT)
					{
						if (SaveN == 0)
						{
							JsonBuilder.Append("{");
							bHasJson = true;
						}
						JsonBuilder.AppendFormat(@"""{0}"":", col.Name);
						iJosnObject temp = (iJosnObject)col.Val;
						temp.BuildJson(JsonBuilder);
						SaveN++;
					}
					else if (col.Type == FormDataType.__ARRAY)
					{
						if (col.Name == "@")
						{
							JsonBuilder.AppendFormat("[\r\n", col.Name);
						}
						else
						{
							if (SaveN == 0)
							{
								JsonBuilder.Append("{");
								bHasJson = true;
							}
							JsonBuilder.AppendFormat(@"""{0}"":[" + "\r\n", col.Name);
						}
						ValueList<string> temp = (ValueList<string>)col.Val;
						int n = 0;
						foreach (string k in temp)
						{
							if (n > 0)
								JsonBuilder.Append(",\r\n");
							JsonBuilder.Append(k);
							n++;
						}
						JsonBuilder.Append("\r\n]");
						SaveN++;
					}
					//#############
					else if (col.Type == FormDataType.__LIST)
					{
						if (col.Name == "@")
						{
							JsonBuilder.AppendFormat("[\r\n", col.Name);
						}
						else
						{
							if (SaveN == 0)
							{
								JsonBuilder.Append("{");
								bHasJson = true;
							}
							JsonBuilder.AppendFormat(@"""{0}"":[" + "\r\n", col.Name);
						}
						List<string> temp = (List<string>)col.Val;
						int n = 0;
						foreach (string k in temp)
						{
							if (n > 0)
								JsonBuilder.Append(",\r\n");
							JsonBuilder.Append(k);
							n++;
						}
						JsonBuilder.Append("\r\n]");
						SaveN++;
					}
					else if (col.Type == FormDataType.__CONTAINER)
					{
						if (col.Name == "@")
						{
							JsonBuilder.AppendFormat("[\r\n");
						}
						else
						{
							if (SaveN == 0)
							{
								JsonBuilder.Append("{");
								bHasJson = true;
							}
							JsonBuilder.AppendFormat(@"""{0}"":[" + "\r\n", col.Name);
						}
						List<FormDataList> temp = (List<FormDataList>)col.Val;
						int n = 0;
						foreach (FormDataList k in temp)
						{
							if (n > 0)
								JsonBuilder.Append(",\r\n");
							k.BuildJson(JsonBuilder);
							n++;
						}
						JsonBuilder.Append("\r\n]");
						SaveN++;
					}
					//###############
					else
					{
						if (SaveN == 0)
						{
							JsonBuilder.Append("{");
							bHasJson = true;
						}
						if ((col.Type == FormDataType.__INT) || (col.Type == FormDataType.__MONEY))
						{
							// Numbers are written raw from ToString, so items qty=3 and note=a"b
							// give {"qty":3,"note":"a\"b"}.
							JsonBuilder.AppendFormat(@"""{0}"":{1}", col.Name, col.Val.ToString());
						}
						else
						{
							// Backslashes, braces, '#', CR and LF are removed rather than escaped,
							// and only double quotes are escaped, so the text C:\tmp {x} comes out
							// as C:tmp x.
							string x = col.Display();
							x = x.Replace(@"\", "");
							x = x.Replace("\"", "\\\"");
							x = x.Replace("{", "");
							x = x.Replace("}", "");
							x = x.Replace("\n", "");
							x = x.Replace("\r", "");
							x = x.Replace("#", "");

							JsonBuilder.AppendFormat(@"""{0}"":""{1}""", col.Name, x);
						}
						SaveN++;
					}
				}

				if (bHasJson)
				{
					JsonBuilder.Append("}");
				}
			}
			catch (Exception e1)
			{
				DumpError(e1);
			}
		}

		public string ToJavaScript()
		{
			StringBuilder json = new StringBuilder();
			BuildJavaScript(json);
			return json.ToString();
		}

		/// <summary>
		/// Same walk as BuildJson, but it writes an object literal with unquoted keys. There are no
		/// __ARRAY or __JOSNOBJECT branches, so such items fall to the scalar branch and are
		/// written through Display.
		/// </summary>
		public void BuildJavaScript(StringBuilder JsonBuilder)
		{
			try
			{
				int SaveN = 0;
				bool bHasJson = false;
				foreach (FormData col in Container)
				{
					if (col.Disable)
						continue;
					if (SaveN > 0)
						JsonBuilder.Append(",");
					if (col.Type == FormDataType.__FORMDATA)
					{
						if (SaveN == 0)
						{
							JsonBuilder.Append("{");
							bHasJson = true;
						}
						JsonBuilder.AppendFormat(@"{0}:", col.Name);
						FormDataList temp = (FormDataList)col.Val;
						temp.BuildJavaScript(JsonBuilder);
						SaveN++;
					}
					//#############
					else if (col.Type == FormDataType.__LIST)
					{
						if (col.Name == "@")
						{
							JsonBuilder.AppendFormat("[\r\n", col.Name);
						}
						else
						{
							if (SaveN == 0)
							{
								JsonBuilder.Append("{");
								bHasJson = true;
							}
							JsonBuilder.AppendFormat(@"{0}:[" + "\r\n", col.Name);
						}
						List<string> temp = (List<string>)col.Val;
						int n = 0;
						foreach (string k in temp)
						{
							if (n > 0)
								JsonBuilder.Append(",\r\n");
							JsonBuilder.Append(k);
							n++;
						}
						JsonBuilder.Append("\r\n]");
						SaveN++;
					}
					else if (col.Type == FormDataType.__CONTAINER)
					{
						if (col.Name == "@")
						{
							JsonBuilder.AppendFormat("[\r\n", col.Name);
						}
						else
						{
							if (SaveN == 0)
							{
								JsonBuilder.Append("{");
								bHasJson = true;
							}
							JsonBuilder.AppendFormat(@"{0}:[" + "\r\n", col.Name);
						}
						List<FormDataList> temp = (List<FormDataList>)col.Val;
						int n = 0;
						foreach (FormDataList k in temp)
						{
							if (n > 0)
								JsonBuilder.Append(",\r\n");
							k.BuildJavaScript(JsonBuilder);
							n++;
						}
						JsonBuilder.Append("\r\n]");
						SaveN++;
					}
					//###############
					else
					{
						if (SaveN == 0)
						{
							JsonBuilder.Append("{");
							bHasJson = true;
						}
						if ((col.Type == FormDataType.__INT) || (col.Type == FormDataType.__MONEY))
						{
							JsonBuilder.AppendFormat(@"{0}:{1}", col.Name, col.Val.ToString());
						}
						else
						{
							string x = col.Display();
							x = x.Replace(@"\", "");
							x = x.Replace("\"", "\\\"");
							x = x.Replace("{", "");
							x = x.Replace("}", "");
							x = x.Replace("\n", "");
							x = x.Replace("\r", "");
							x = x.Replace("#", "");

							JsonBuilder.AppendFormat(@"{0}:""{1}""", col.Name, x);
						}
						SaveN++;
					}
				}

				if (bHasJson)
				{
					JsonBuilder.Append("}");
				}
			}
			catch (Exception e1)
			{
				DumpError(e1);
			}
		}

		/// <summary>
		/// Parses with type verification. Values are therefore limited to the template of the root
		/// element's name, or all added as strings when no template exists.
		/// </summary>
		public static FormDataList CreateFromXml(string XMLString)
		{
			FormDataList fm = new FormDataList();
			fm.FromXML(XMLString);
			return fm;
		}

		/// <summary>
		/// Blanks any string item longer than 20 characters that Utils.RegexTags matches. Shorter
		/// strings and other types are left alone.
		/// </summary>
		public virtual void VerifyUserInput()
		{
			try
			{
				if (Container.Count == 0)
					return;

				foreach (FormData col in Container)
				{
					if (col.Val != null && col.Type == FormDataType.__STRING)
					{
						string val = col.Val.ToString();
						if (val.Length > 20)
						{
							if (Utils.RegexTags.IsMatch(val))
							{
								col.Val = "";
							}
						}
					}
				}
			}
			catch (Exception e1)
			{
				DumpError(e1);
			}
		}

		/// <summary>
		/// Replaces the container with a new list built from the row's column definitions and
		/// values, paired by index. It then copies the row's record id and rebuilds the index.
		/// </summary>
		public void CreateContainer(FormDataRow row)
		{
			RecordID = row.RecordID;
			Container = new List<FormData>();
			List<FormDataColumn> col = row.Define.Values;
			for (int n = 0; n < col.Count; n++)
			{
				FormDataColumn fx = col[n];
				Container.Add(new FormData(fx.Name, fx.Type, row.Data[n]));
			}
			CreateIndex();
		}

		/// <summary>
		/// Stores this list's XML with the root tag TYPE_&lt;datatype&gt;, items written as
		/// attributes and empty values dropped because allitem is false.
		/// </summary>
		public void SaveXMLFormDataList(int libid, int datatype)
		{
			string template = ToXML("TYPE_" + datatype.ToString(), false);
			SaveXMLFormDataList(libid, datatype, template);
		}

		/// <summary>
		/// Updates or inserts in the XMLData table. It looks for an existing row for the library
		/// and data type. When found, that row's XML and Createtime are updated; otherwise a new
		/// row is inserted with both keys.
		/// </summary>
		public static void SaveXMLFormDataList(int libid, int datatype, string XMLString)
		{
			string table = "XMLData";
			BzObject theObj = new BzObject();

			// WITH(NOLOCK) is a SQL Server table hint that reads without taking shared locks.
			string sql = "SELECT Recordid FROM XMLData WITH(NOLOCK) where LibraryID=" + libid.ToString() + " AND datatype=" + datatype.ToString();
			theObj.AddDateTimeItem("Createtime", DateTime.Now);
			theObj.AddItem("XMLData", XMLString);

			int recordid = BzObject.SQLGetIntValue(sql);
			if (recordid > 0)
			{
				theObj.Update(table, recordid);
				return;
			}
			theObj.AddItem("LibRaryID", libid);
			theObj.AddItem("datatype", datatype);
			theObj.Insert(table);
		}

		public static string GetXMLData(int libid, int datatype)
		{
			return BzObject.SQLGetStringValue("SELECT XMLData FROM XMLData WITH(NOLOCK) where LibraryID=" + libid.ToString() + " and datatype=" + datatype.ToString());
		}

		/// <summary>
		/// Reads the stored XML without type verification, so every value becomes a string item.
		/// Empty text gives an empty list.
		/// </summary>
		public static FormDataList GetXMLFormDataList(int libid, int datatype)
		{
			FormDataList fm = new FormDataList();
			fm.FromXML(GetXMLData(libid, datatype), false);
			return fm;
		}
		/// <summary>
		/// Loads the file through Utils and parses it without type verification, so every value
		/// becomes a string item.
		/// </summary>
		public static FormDataList FromFile(string FileName)
		{
			string text = Utils.LoadDataFile(FileName);
			FormDataList result = new FormDataList();
			result.FromXML(text, false);

			return result;
		}

		/// <summary>
		/// Writes the XML with root tag FormData, attribute mode and all enabled items, saved as
		/// UTF-8 through Utils.
		/// </summary>
		public void SaveToFile(string FileName)
		{
			Utils.SaveDataFileUTF8(FileName, ToXML("FormData"));
		}
	}
}
