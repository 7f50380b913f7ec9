/*
 * Holds a table-like cache of FormDataRow objects whose column layout lives in a FormDataDefine,
 * and provides loading, querying, sorting, joining, merging, serialization and HTML rendering over
 * it. Columns are declared first, through BuildDataColumn, AddDataColumn or deserialization, and
 * rows are created from that definition, so each row's Data array is addressed by column Index.
 * Lookups by RecordID either scan the list or, once CreateIndex has sorted it and set Indexed, use
 * a binary search; Update keeps that order by re-sorting when an out-of-order row arrives.
 * Filtering methods return new sets that share both the definition and the row objects with this
 * one, so changes made through them show up here. Typed sorting and joining go through the Int,
 * Decimal, DateTime and String cache indexes built over one column.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using System.Reflection;

namespace MelraBex
{
	[Serializable()]
	[DebuggerDisplay("DataName={DataName}, Column={DataDefine.Count}, RowCount={Count}")]
	public class FormDataSets : IEnumerable<FormDataList>, ISerializable, IRuntimeCache
	{
		/// <summary>
		/// Shared by reference with sets built by the copy constructor and passed to every row that
		/// CreateRow makes.
		/// </summary>
		public FormDataDefine				DataDefine;		// cache data define declaration.
		/// <summary>
		/// Rows in insertion order unless a sort or CreateIndex has reordered them; several methods
		/// assign a new list here rather than editing this one, so a reference to the list held
		/// elsewhere can stop reflecting the set.
		/// </summary>
		public List<FormDataRow>			Container = new List<FormDataRow>();
		public uint							OrdinalID { get; set; }
		public DOCTYPE						CacheType { get; set; }
		/// <summary>
		/// GetCacheData trusts this flag and uses a binary search, which finds rows only while
		/// Container is still in the order CreateIndex produced.
		/// </summary>
		public bool							Indexed { get; set; }
		public string DataName { get; set; }

		public FormDataSets()
		{
			Updated = new ObjectAging();
			DataDefine = new FormDataDefine();
			OrdinalID = OrdinalCache.GetObjectGlobalOrdinalID();
		}

		/// <summary>
		/// Header-only copy: the definition object and OrdinalID are shared with rhs, no rows are
		/// copied, and CacheType, Indexed, TempRowBeginning and SortColumnName keep their defaults;
		/// the filtering methods use it and then add the rows they keep.
		/// </summary>
		public FormDataSets(FormDataSets rhs)
		{
			Updated = new ObjectAging();
			DataDefine = rhs.DataDefine;
			DataName =  rhs.DataName;
			OrdinalID = rhs.OrdinalID;
		}

		public ObjectAging Updated { get; set; }
		public CacheAging SaveTime { get; set; }
		public DateTime Modified { get; set; }
		public bool IsMinuteOld(int Minutes) { return Updated.IsMinuteOld(Minutes); }
		/// <summary>
		/// Row position where temporary rows start; 0 means there are none, and RemoveTempRows cuts
		/// Container back to this many rows.
		/// </summary>
		public int TempRowBeginning { get; set; } = 0;
		/// <summary>
		/// Remembered by SortColumn(string) so a repeated sort on the same column runs descending.
		/// </summary>
		public string SortColumnName { get; set; }
		public int Count { get { return Container.Count; } }

		/// <summary>
		/// Out-of-range positions give null instead of throwing, unlike GetFormDataList.
		/// </summary>
		public FormDataRow this[int idx]
		{
			get
			{
				if (idx < 0 || idx >= Container.Count)
					return null;
				return Container[idx];
			}
		}

		/// <summary>
		/// Maps a CLR type to a column type: int and short both become __INT, decimal __MONEY,
		/// DateTime __DATETIME, bool __BOOL, and every other type, long or double included, falls
		/// back to __STRING.
		/// </summary>
		public void BuildDataColumn(string name, Type PropertyType)
		{
			if (PropertyType == typeof(string))
			{
				DataDefine.AddItem(name, FormDataType.__STRING);
				return;
			}
			if (PropertyType == typeof(int))
			{
				DataDefine.AddItem(name, FormDataType.__INT);
				return;
			}
			if (PropertyType == typeof(short))
			{
				DataDefine.AddItem(name, FormDataType.__INT);
				return;
			}
			if (PropertyType == typeof(decimal))
			{
				DataDefine.AddItem(name, FormDataType.__MONEY);
				return;
			}
			if (PropertyType == typeof(DateTime))
			{
				DataDefine.AddItem(name, FormDataType.__DATETIME);
				return;
			}
			if (PropertyType == typeof(bool))
			{
				DataDefine.AddItem(name, FormDataType.__BOOL);
				return;
			}
			DataDefine.AddItem(name, FormDataType.__STRING);
		}

		/// <summary>
		/// Declares one column per public property of t in GetProperties order, with the same
		/// mapping as the overload above; AddRowData&lt;T&gt; writes property i into slot i, so
		/// both need the same type and a definition that was empty beforehand. Returns false if
		/// reflection or AddItem throws, keeping any columns already added.
		/// </summary>
		public bool BuildDataColumn(Type t)
		{
			try
			{
				foreach (PropertyInfo prop in t.GetProperties())
				{
					if (prop.PropertyType == typeof(string))
						DataDefine.AddItem(prop.Name, FormDataType.__STRING);
					else if (prop.PropertyType == typeof(int))
						DataDefine.AddItem(prop.Name, FormDataType.__INT);
					else if (prop.PropertyType == typeof(short))
						DataDefine.AddItem(prop.Name, FormDataType.__INT);
					else if (prop.PropertyType == typeof(decimal))
						DataDefine.AddItem(prop.Name, FormDataType.__MONEY);
					else if (prop.PropertyType == typeof(DateTime))
						DataDefine.AddItem(prop.Name, FormDataType.__DATETIME);
					else if (prop.PropertyType == typeof(bool))
						DataDefine.AddItem(prop.Name, FormDataType.__BOOL);
					else
						DataDefine.AddItem(prop.Name, FormDataType.__STRING);
				}
				return true;
			}
			catch (Exception)
			{
			}
			return false;
		}

		/// <summary>
		/// When AddItem returns a column, every existing row is widened to the new column count by
		/// copying its old values into a larger array, leaving the new slot null; a null result
		/// leaves the rows untouched.
		/// </summary>
		public FormDataColumn AddDataColumn(string name, FormDataType type)
		{
			FormDataColumn newcol = DataDefine.AddItem(name, type);
			if (newcol != null && Container.Count > 0)
			{
				foreach (FormDataRow item in Container)
				{
					object[] NewData = new object[DataDefine.Count];
					for (int i = 0; i < item.Data.Length; i++)
					{
						NewData[i] = item.Data[i];
					}
					item.Data = NewData;
				}
			}
			return newcol;
		}

		public FormDataRow CreateRow()
		{
			return new FormDataRow(DataDefine);
		}

		/// <summary>
		/// Linear scan for the first row with this RecordID, whatever Indexed says; null when none.
		/// </summary>
		public FormDataRow FindObjects(int ID)
		{
			return Container.Find(delegate (FormDataRow x) { return x.RecordID == ID; });
		}

		/// <summary>
		/// Unlike the indexer, an out-of-range idx throws from the list.
		/// </summary>
		public FormDataList GetFormDataList(int idx)
		{
			return Container[idx].CreateFormDataList();
		}

		public FormDataRow GetFormDataRow(int idx)
		{
			if (idx < 0 || idx >= Container.Count)
				return null;
			return Container[idx];
		}

		/// <summary>
		/// Keeps the first MaxRow rows in a new list; List.GetRange throws when MaxRow is negative
		/// or larger than Count.
		/// </summary>
		public void Truncate(int MaxRow)
		{
			List<FormDataRow> newlist = Container.GetRange(0, MaxRow);
			Container = newlist;
		}

		/// <summary>
		/// Drops the rows appended after TempRowBeginning and resets the marker, locking on the
		/// definition object; e.g. with 10 rows and TempRowBeginning 7, rows 7 to 9 are removed.
		/// </summary>
		public void RemoveTempRows()
		{
			if (TempRowBeginning > 0)
			{
				lock (DataDefine)
				{
					Truncate(TempRowBeginning);
					TempRowBeginning = 0;
				}
			}
		}

		/// <summary>
		/// Builds a new DataTable on every read: __INT, __MONEY and __DATETIME map to int, decimal
		/// and DateTime columns and every other type, __BOOL included, to string. Null cells become
		/// DBNull; an exception while filling is logged and the rows added so far are returned.
		/// </summary>
		public DataTable Table
		{
			get
			{
				DataTable table = new DataTable();
				List<FormDataColumn> DefList = DataDefine.Values;
				foreach (FormDataColumn deffield in DefList)
				{
					if (deffield.Type == FormDataType.__INT)
						table.Columns.Add(deffield.Name, typeof(int));
					else if (deffield.Type == FormDataType.__MONEY)
						table.Columns.Add(deffield.Name, typeof(decimal));
					else if (deffield.Type == FormDataType.__DATETIME)
						table.Columns.Add(deffield.Name, typeof(DateTime));
					else
						table.Columns.Add(deffield.Name, typeof(string));
				}
				try
				{
					foreach (FormDataRow item in Container)
					{
						DataRow row = table.Rows.Add();
						// Reads item.Data by column position, so each row needs at least
						// DefList.Count slots.
						for (int i = 0; i < DefList.Count; i++)
						{
							if (item.Data[i] == null)
								row[i] = DBNull.Value;
							else
								row[i] = item.Data[i];
						}
					}
				}
				catch (Exception e)
				{
					DataProcessorsBase.DumpError(e);
				}
				return table;
			}
		}

		/// <summary>
		/// Same conversion as Table but stops once maxResults rows are in the table; zero or less
		/// means no limit, so maxResults 5 on 20 rows yields 5.
		/// </summary>
		public DataTable GetTable(int maxResults)
		{
			DataTable table = new DataTable();
			List<FormDataColumn> DefList = DataDefine.Values;
			foreach (FormDataColumn deffield in DefList)
			{
				if (deffield.Type == FormDataType.__INT)
					table.Columns.Add(deffield.Name, typeof(int));
				else if (deffield.Type == FormDataType.__MONEY)
					table.Columns.Add(deffield.Name, typeof(decimal));
				else if (deffield.Type == FormDataType.__DATETIME)
					table.Columns.Add(deffield.Name, typeof(DateTime));
				else
					table.Columns.Add(deffield.Name, typeof(string));
			}
			try
			{
				foreach (FormDataRow item in Container)
				{
					DataRow row = table.Rows.Add();
					for (int i = 0; i < DefList.Count; i++)
					{
						if (item.Data[i] == null)
							row[i] = DBNull.Value;
						else
							row[i] = item.Data[i];
					}
					if (maxResults > 0 && table.Rows.Count >= maxResults)
						break;
				}
			}
			catch (Exception e)
			{
				DataProcessorsBase.DumpError(e);
			}
			return table;
		}

		/// <summary>
		/// One string array per row in Data order, with null cells turned into empty strings;
		/// column names are not included.
		/// </summary>
		public List<string[]> GetGridView()
		{
			List<string[]> grid = new List<string[]>();
			foreach (FormDataRow item in Container)
			{
				string[] cells = Array.ConvertAll<object, string>(item.Data, element => element == null ? "" : element.ToString());
				grid.Add(cells);
			}
			return grid;
		}

		public int GetColumnIndex(string name)
		{
			return DataDefine.GetColumnIndex(name);
		}

		public void AddRow(FormDataRow obj)
		{
			Container.Add(obj);
		}

		/// <summary>
		/// Fills slots from position 0 in argument order and appends the row only after every
		/// argument has been stored.
		/// </summary>
		public FormDataRow AddRowData(params object[] args)
		{
			FormDataRow newrow = CreateRow();
			for (int i = 0; i < args.Length; i++)
			{
				newrow.Data[i] = args[i];
			}
			Container.Add(newrow);
			return newrow;
		}

		/// <summary>
		/// The row is appended before it is filled, so a failure while reading properties leaves a
		/// partly filled row in Container; property i lands in slot i, matching
		/// BuildDataColumn(Type).
		/// </summary>
		public void AddRowData<T>(T source)
		{
			FormDataRow newrow = CreateRow();
			Container.Add(newrow);
			try
			{
				PropertyInfo[] props = typeof(T).GetProperties();
				for (int i = 0; i < props.Length; i++)
				{
					newrow.Data[i] = props[i].GetValue(source, null);
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Clones the definition and each row into a set with its own new OrdinalID and the given
		/// name; TempRowBeginning, Indexed and SortColumnName are not carried over.
		/// </summary>
		public FormDataSets Clone(string dataname)
		{
			FormDataSets newobj = new FormDataSets();
			newobj.DataName = dataname;
			newobj.DataDefine = DataDefine.Clone();
			foreach(FormDataRow item in this.Container)
			{
				newobj.Container.Add(item.Clone());
			}
			return newobj;
		}

		public FormDataRow Find(Predicate<FormDataRow> match)
		{
			return Container.Find(match);
		}
		/// <summary>
		/// Matching rows are added by reference, so the result shares row objects and the
		/// definition with this set; an exception from callback propagates, unlike in FindAll.
		/// </summary>
		public FormDataSets Select(Predicate<FormDataRow> callback)
		{
			FormDataSets newobj = new FormDataSets(this);

			foreach (FormDataRow lstitem in this.Container)
			{
				if (callback(lstitem))
				{
					newobj.AddRow(lstitem);
				}
			}
			return newobj;
		}
		/// <summary>
		/// The size check runs after each row, so with Max 0 or less only the first row is
		/// examined; an exception from callback ends the scan and returns what was collected.
		/// </summary>
		public FormDataSets FindTop(int Max, Predicate<FormDataRow> callback)
		{
			FormDataSets newobj = new FormDataSets(this);
			try
			{
				foreach (FormDataRow lstitem in this.Container)
				{
					if (callback(lstitem))
					{
						newobj.AddRow(lstitem);
					}
					if (newobj.Count >= Max)
						break;
				}
			}
			catch (Exception)
			{
			}
			return newobj;
		}
		/// <summary>
		/// Like Select, but an exception from callback ends the scan and returns the rows matched
		/// so far.
		/// </summary>
		public FormDataSets FindAll(Predicate<FormDataRow> callback)
		{
			FormDataSets newobj = new FormDataSets(this);
			try
			{
				foreach (FormDataRow lstitem in Container)
				{
					if (callback(lstitem))
					{
						newobj.AddRow(lstitem);
					}
				}
			}
			catch (Exception)
			{}
			return newobj;
		}

        /// <summary>
        /// A row whose callback throws counts as a non-match and the scan goes on.
        /// </summary>
        public int RowCount(Predicate<FormDataRow> callback)
		{
            int count = 0;
            foreach (FormDataRow lstitem in Container)
			{
				try
				{
					if (callback(lstitem))
					{
                        count++;
					}
				}
				catch (Exception)
				{
				}
			}
            return count;
		}

		public int NavigatorObjects(Predicate<FormDataList> callback)
		{
			return NavigatorObjects(0, 0, callback);
		}
		/// <summary>
		/// Visits rows from start up to start+total, where total 0 means to the end and the end is
		/// clamped to Count; start 5, total 10 on 12 rows visits 5 to 11. The result counts every
		/// visited row, including the one whose callback returned false and any whose callback
		/// threw, since exceptions are swallowed and the walk continues.
		/// </summary>
		public int NavigatorObjects(int start, int total, Predicate<FormDataList> callback)
		{
			int	rows = 0;
			int end = start + total;
			if (total == 0 || end > Count)
				end = Count;
			for (int i = start; i < end; i++)
			{
				FormDataList theRow = GetFormDataList(i);
				rows++;
				try
				{
					if (!callback(theRow))
						break;
				}
				catch(Exception)
				{}
			}
			return rows;
		}

		public int NavigatorObjects(Predicate<FormDataRow> callback)
		{
			return NavigatorObjects(0, 0, callback);
		}
		/// <summary>
		/// Same window and counting rules as the FormDataList overload, passing the rows
		/// themselves.
		/// </summary>
		public int NavigatorObjects(int start, int total, Predicate<FormDataRow> callback)
		{
			int	rows = 0;
			int end = start + total;
			if (total == 0 || end > Count)
				end = Count;
			for (int i = start; i < end; i++)
			{
				FormDataRow theRow = Container[i];
				rows++;
				try
				{
					if(!callback(theRow))
						break;
				}
				catch(Exception)
				{}
			}
			return rows;
		}

		public int NavigatorObjects(CallbakDelegate<FormDataRow> callback)
		{
			return NavigatorObjects(0, 0, callback);
		}
		/// <summary>
		/// Same window and counting rules, with the row's position passed as the second argument.
		/// </summary>
		public int NavigatorObjects(int start, int total, CallbakDelegate<FormDataRow> callback)
		{
			int rows = 0;
			int end = start + total;
			if (total == 0 || end > Count)
				end = Count;
			for (int i = start; i < end; i++)
			{
				FormDataRow theRow = Container[i];
				rows++;
				try
				{
					if (!callback(theRow, i))
						break;
				}
				catch (Exception)
				{ }
			}
			return rows;
		}

		/// <summary>
		/// On an empty set this returns a new row built from the definition rather than null; that
		/// row is not added to Container.
		/// </summary>
		public FormDataRow	 First {
			get { 
				if (Count == 0)
					return new FormDataRow(DataDefine);
				return this[0]; 
			} 
		}
		#region IEnumerable<FormDataItem> Members

		/// <summary>
		/// Converts each row to a FormDataList before testing it and collects the lists, not the
		/// rows, in a FormDataContainer.
		/// </summary>
		public FormDataContainer Select(Predicate<FormDataList> callback)
		{
			FormDataContainer newobj = new FormDataContainer();

			foreach (FormDataRow item in Container)
			{
				FormDataList lobj = item.CreateFormDataList();
				if (callback(lobj))
					newobj.Add(lobj);
			}
			return newobj;
		}

		/// <summary>
		/// Builds one FormDataList per row as enumeration advances, so changing Container during a
		/// foreach over this set makes the list enumerator throw.
		/// </summary>
		public IEnumerator<FormDataList> GetEnumerator()
		{
			foreach (FormDataRow item in Container)
			{
				FormDataList lobj = item.CreateFormDataList();
				yield return lobj;
			}
		}

    #endregion

		#region IEnumerable Members

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#endregion

		/// <summary>
		/// Dirty when SaveTime reports Modified as old; SetDirty stamps Modified with local time,
		/// and the merge and update methods below call it.
		/// </summary>
		public bool		 IsDirty { get { return SaveTime.IsOld(Modified); } }
		public void		 SetDirty() { Modified = DateTime.Now; }

		/// <summary>
		/// Writes a fixed order that the deserializing constructor reads back: name, Updated time,
		/// TempRowBeginning, column count then type byte, name and index per column, row count then
		/// RecordID, Flag and every Data cell per row. The type is stored in one byte, so
		/// FormDataType values must fit in 0 to 255. CacheType, Indexed, OrdinalID and
		/// SortColumnName are not written.
		/// </summary>
		public void	GetObjectData(SerializationInfo info, StreamingContext ctxt)
		{
			var writer = SerializationWriter.GetWriter();
			writer.Write(this.DataName);
			writer.Write(this.Updated.Time);
			writer.Write(this.TempRowBeginning);

			List<FormDataColumn> DefList = DataDefine.Values;
			writer.Write(DefList.Count);
			foreach (var deffield in DefList)
			{
				writer.Write(((Byte)deffield.Type));
				writer.Write(deffield.Name);
				writer.Write(deffield.Index);
			}

			writer.Write(Container.Count);
			foreach (FormDataRow item in Container)
			{
				writer.Write(item.RecordID);
				writer.Write(item.Flag);
				foreach (object rowitem in item.Data)
					writer.WriteObject(rowitem);
			}
			writer.AddToInfo(info);
		}

		//Deserialization function.
		public	FormDataSets(SerializationInfo info, StreamingContext ctxt)
		{
			// Reads in exactly the order GetObjectData writes; OrdinalID is not assigned here and
			// Indexed starts false, so lookups scan until CreateIndex runs again.
			var reader = SerializationReader.GetReader(info);
			DataDefine = new FormDataDefine();
			Container = new List<FormDataRow>();

			DataName = reader.ReadString();
			Updated = new ObjectAging(reader.ReadDateTime());
			TempRowBeginning = reader.ReadInt32();

			Int32 cols = reader.ReadInt32();
			// A negative count ends reading early, leaving the set with only what has been read so
			// far.
			if (cols < 0)
				return;
			for (int i = 0; i < cols; i++)
			{
				FormDataColumn item = new FormDataColumn();
				item.Type = (FormDataType)reader.ReadByte();
				item.Name = reader.ReadString();
				item.Index = reader.ReadInt32();
				// Columns are keyed by lowercased name directly in Define and keep their stored
				// Index.
				DataDefine.Define.Add(item.Name.ToLower(), item);
			}
			cols = reader.ReadInt32();
			if (cols < 0)
				return;
			for (int i = 0; i < cols; i++)
			{
				FormDataRow item = new FormDataRow(DataDefine);
				item.RecordID = reader.ReadInt32();
				item.Flag = reader.ReadUInt32();
				// Reads one cell per defined column, so each row must have been written with
				// exactly DataDefine.Count cells for the stream to stay aligned.
				for (int j = 0; j < DataDefine.Count; j++)
				{
					item.Data[j] = reader.ReadObject();
				}
				Container.Add(item);
			}
		}

		/// <summary>
		/// With Indexed set, a probe row carrying only recid is binary-searched using FormDataRow's
		/// own comparison; otherwise the list is scanned. Null when absent.
		/// </summary>
		public FormDataRow GetCacheData(int recid)
		{
			if (Indexed)
			{
				var x = new FormDataRow(DataDefine);
				x.RecordID = recid;
				int i = Container.BinarySearch(x);
				if (i >= 0)
					return Container[i];
				return null;
			}
			return Find(delegate (FormDataRow x) { return x.RecordID == recid; });
		}


		#region CacheIndexing

		/// <summary>
		/// Sorts with FormDataRow's default comparison and marks the set indexed for GetCacheData.
		/// </summary>
		public void CreateIndex()
		{
			Container.Sort();
			Indexed = true;
		}

		/// <summary>
		/// Keys each row by its SortColumn value through Convert.ToInt32, so null cells key as 0
		/// and non-numeric text throws; the index is sorted before it is returned.
		/// </summary>
		public IntCacheIndexing<FormDataRow>	CreateIntCacheIndex(FormDataColumn SortColumn, bool desc) {
			IntCacheIndexing<FormDataRow> newobj = new IntCacheIndexing<FormDataRow>();
			foreach (FormDataRow item in Container)
			{
				newobj.AddCache(Convert.ToInt32(item.Data[SortColumn.Index]), item);
			}
			newobj.Sort(desc);
			return newobj;
		}
		/// <summary>
		/// Same pattern for dates; null cells key as DateTime.MinValue.
		/// </summary>
		public DateTimeCacheIndexing<FormDataRow>	CreateDateTimeCacheIndex(FormDataColumn SortColumn, bool desc)
		{
			DateTimeCacheIndexing<FormDataRow> newobj = new DateTimeCacheIndexing<FormDataRow>();
			foreach (FormDataRow item in Container)
			{
				newobj.AddCache(Convert.ToDateTime(item.Data[SortColumn.Index]), item);
			}
			newobj.Sort(desc);
			return newobj;
		}
		/// <summary>
		/// Same pattern for decimals; null cells key as 0.
		/// </summary>
		public DecimalCacheIndexing<FormDataRow>	CreateDecimalCacheIndex(FormDataColumn SortColumn, bool desc)
		{
			DecimalCacheIndexing<FormDataRow> newobj = new DecimalCacheIndexing<FormDataRow>();
			foreach (FormDataRow item in Container)
			{
				newobj.AddCache(Convert.ToDecimal(item.Data[SortColumn.Index]), item);
			}
			newobj.Sort(desc);
			return newobj;
		}
		/// <summary>
		/// Null when no column of that name is defined.
		/// </summary>
		public StringCacheIndexing<FormDataRow>	CreateStringCacheIndex(string ColName, bool desc)
		{
			FormDataColumn SortColumn = DataDefine.GetColumnDefine(ColName);
			if (SortColumn == null)
				return null;
			return CreateStringCacheIndex(SortColumn, desc);
		}
		/// <summary>
		/// Convert.ToString turns null cells into empty strings, so they sort together.
		/// </summary>
		public StringCacheIndexing<FormDataRow>	CreateStringCacheIndex(FormDataColumn SortColumn, bool desc)
		{
			StringCacheIndexing<FormDataRow> newobj = new StringCacheIndexing<FormDataRow>();

			foreach (FormDataRow item in Container)
			{
				newobj.AddCache(Convert.ToString(item.Data[SortColumn.Index]), item);
			}
			newobj.Sort(desc);
			return newobj;
		}
		#endregion

		/// <summary>
		/// Left-joins rightlist onto this set in place: each row's int value in column left is
		/// looked up in an int index over rightlist's column right, and the matched right row's
		/// values are copied in. Right columns are mapped first: with alterName given, an alias for
		/// the lowercased right name picks the target column, reusing an existing one or appending
		/// a new one; without an alias a right column is appended only when no column of that name
		/// exists, otherwise skipped. Unmatched rows get nulls in appended columns. Exceptions are
		/// swallowed, so a failure can leave columns added but rows not widened.
		/// </summary>
		public void Join(FormDataSets rightlist, string left, string right, string alterName)
		{
			PerformanceTimer dt = new PerformanceTimer();
			try
			{
				DataPairDictionary aliaslist = null;
				if (!string.IsNullOrEmpty(alterName))
				{
					aliaslist = new DataPairDictionary(alterName);
				}
				FormDataColumn lc = DataDefine.GetColumnDefine(left);
				FormDataColumn rc = rightlist.DataDefine.GetColumnDefine(right);
				IntCacheIndexing<FormDataRow> lxlist = rightlist.CreateIntCacheIndex(rc, false);
				List<FormDataColumn> rcollist = rightlist.DataDefine.Values;
				// -1 marks a right column whose values are not copied; other entries hold the
				// target slot in this definition.
				int[] NewPropList = Enumerable.Repeat(-1, rcollist.Count).ToArray();
				int basecolsize = DataDefine.Count;
				int newcolsize = 0;

				for (int i = 0; i < rcollist.Count; i++)
				{
					string newname = rcollist[i].Name;
					if (aliaslist != null)
					{
						string targ = aliaslist.GetKeyValue(newname.ToLower());
						if (!string.IsNullOrEmpty(targ))
						{
							newname = targ;
							int exist = DataDefine.GetColumnIndex(newname);
							if (exist < 0)
							{
								newcolsize++;
								// The slot is taken before AddItem, relying on AddItem appending
								// at position Count.
								NewPropList[i] = DataDefine.Count;
								DataDefine.AddItem(newname, rcollist[i].Type);
								continue;
							}
							else
							{
								NewPropList[i] = exist;
								continue;
							}
						}
					}
					int index = DataDefine.GetColumnIndex(newname);
					if (index < 0)
					{
						newcolsize++;
						NewPropList[i] = DataDefine.Count;
						DataDefine.AddItem(newname, rcollist[i].Type);
					}
				}
				// Example: this set has ID, Qty, OwnerID and right has ID, Name; Join(right,
				// "OwnerID", "ID", null) skips right ID because ID already exists, appends Name as
				// slot 3, and each row becomes 4 wide with slot 3 taken from the right row whose
				// ID equals the row's OwnerID.
				int extendcols = basecolsize + newcolsize;
				foreach (FormDataRow item in Container)
				{
					item.Define = DataDefine;
					object[] NewData = new object[extendcols];
					for (int i = 0; i < basecolsize; i++)
					{
						NewData[i] = item.Data[i];
					}
					// Convert.ToInt32 of a null key gives 0, so such rows match a right row keyed
					// 0 if one exists.
					int idx = Convert.ToInt32(item.Data[lc.Index]);
					FormDataRow cx = lxlist.Find(idx);
					if (cx != null)
					{
						for (int i = 0; i < rcollist.Count; i++)
						{
							int tmp = NewPropList[i];
							if (tmp >= 0)
							{
								NewData[tmp] = cx.Data[i];
							}
						}
					}
					item.Data = NewData;
				}
				Utils.CacheUpdateLog("FormDataSets.Join TimeSpan: {0}", dt.ToString());
			}
			catch (Exception)
			{}
		}

		/// <summary>
		/// The first call for a column sorts ascending and remembers the name; any later call with
		/// the same name sorts descending, and stays descending on repeats because the name is left
		/// unchanged.
		/// </summary>
		public void SortColumn(string ColName)
		{
			if (ColName == SortColumnName)
			{
				SortColumn(ColName, true);
				return;
			}
			SortColumnName = ColName;
			SortColumn(ColName, false);
		}

		/// <summary>
		/// Rebuilds Container in the order of a typed index chosen by the column's type, with
		/// __BOOL and other types sorted as strings; an unknown column leaves the order alone, and
		/// errors are logged.
		/// </summary>
		public void SortColumn(string ColName, bool desc)
		{
			try
			{
				FormDataColumn Col = DataDefine.GetColumnDefine(ColName);
				if (Col == null)
					return;
				if (Col.Type == FormDataType.__INT)
				{
					IntCacheIndexing<FormDataRow> lxlist;
					if (desc)
					{
						lxlist = CreateIntCacheIndex(Col, true);
					}
					else
					{
						lxlist = CreateIntCacheIndex(Col, false);
					}
					IEnumerable<FormDataRow> NewSelect = from ls in lxlist.Container select ls.Cache; ;
					Container = NewSelect.ToList<FormDataRow>();
				}
				else if (Col.Type == FormDataType.__MONEY)
				{
					DecimalCacheIndexing<FormDataRow> lxlist;
					if (desc)
					{
						lxlist = CreateDecimalCacheIndex(Col, true);
					}
					else
					{
						lxlist = CreateDecimalCacheIndex(Col, false);
					}
					IEnumerable<FormDataRow> NewSelect = from ls in lxlist.Container select ls.Cache; ;
					Container = NewSelect.ToList<FormDataRow>();
				}
				else if (Col.Type == FormDataType.__DATETIME)
				{
					DateTimeCacheIndexing<FormDataRow> lxlist;
					if (desc)
					{
						lxlist = CreateDateTimeCacheIndex(Col, true);
					}
					else
					{
						lxlist = CreateDateTimeCacheIndex(Col, false);
					}
					IEnumerable<FormDataRow> NewSelect = from ls in lxlist.Container select ls.Cache; ;
					Container = NewSelect.ToList<FormDataRow>();
				}
				else
				{
					StringCacheIndexing<FormDataRow> lxlist;
					if (desc)
					{
						lxlist = CreateStringCacheIndex(Col, true);
					}
					else
					{
						lxlist = CreateStringCacheIndex(Col, false);
					}
					IEnumerable<FormDataRow> NewSelect = from ls in lxlist.Container select ls.Cache; ;
					Container = NewSelect.ToList<FormDataRow>();
				}
			}
			catch (Exception e)
			{
				DataProcessorsBase.DumpError(e);
			}
		}

		/// <summary>
		/// With more than one ORDER BY column the list is sorted in place by a comparison that
		/// tries each column in turn; with exactly one, the typed index path is used for the first
		/// column whose TargetType is set.
		/// </summary>
		public void SortResults(CacheSQL theParser)
		{
			if (theParser.Orderbys == null || theParser.Orderbys.Count == 0)
				return;
			try
			{
				if (theParser.Orderbys.Count > 1)
				{
					Container.Sort(delegate (FormDataRow objA, FormDataRow objB)
					{
						int col = 0;
						foreach (SQLColumn item in theParser.Orderbys)
						{
							FormDataColumn Col = item.TargetType;
							if (Col != null)
							{
								if (Col.Type == FormDataType.__INT)
								{
									int ax = objA.IntValue(Col.Index);
									int bx = objB.IntValue(Col.Index);
									col = ax.CompareTo(bx);
								}
								else if (Col.Type == FormDataType.__MONEY)
								{
									// Money compares as whole hundredths, so 1.234 and 1.239 both
									// become 123 and tie; the int conversion throws
									// OverflowException for amounts whose hundredfold is outside
									// int range, which the catch below logs.
									int ax = (int)(new Decimal(100) * objA.DecimalValue(Col.Index));
									int bx = (int)(new Decimal(100) * objB.DecimalValue(Col.Index));
									col = ax.CompareTo(bx);
								}
								else if (Col.Type == FormDataType.__DATETIME)
								{
									DateTime ax = objA.DateTimeValue(Col.Index);
									DateTime bx = objB.DateTimeValue(Col.Index);
									col = ax.CompareTo(bx);
								}
								else
								{
									string ax = objA.StringValue(Col.Index);
									string bx = objB.StringValue(Col.Index);
									col = ax.CompareTo(bx);
								}
								// The first column that differs decides and Desc flips its sign;
								// columns without TargetType are skipped, and if all tie the
								// result is 0.
								if (col != 0)
									return item.Desc ? -col : col;
							}
						}
						return col;

					});
					return;
				}
				foreach (SQLColumn item in theParser.Orderbys)
				{
					FormDataColumn Col = item.TargetType;
					if (Col != null)
					{
						if (Col.Type == FormDataType.__INT)
						{
							IntCacheIndexing<FormDataRow> lxlist;
							if (item.Desc)
							{
								lxlist = CreateIntCacheIndex(Col, true);
							}
							else
							{
								lxlist = CreateIntCacheIndex(Col, false);
							}
							IEnumerable<FormDataRow> NewSelect = from ls in lxlist.Container select ls.Cache; ;
							Container = NewSelect.ToList<FormDataRow>();
						}
						else if (Col.Type == FormDataType.__MONEY)
						{
							DecimalCacheIndexing<FormDataRow> lxlist;
							if (item.Desc)
							{
								lxlist = CreateDecimalCacheIndex(Col, true);
							}
							else
							{
								lxlist = CreateDecimalCacheIndex(Col, false);
							}
							IEnumerable<FormDataRow> NewSelect = from ls in lxlist.Container select ls.Cache; ;
							Container = NewSelect.ToList<FormDataRow>();
						}
						else if (Col.Type == FormDataType.__DATETIME)
						{
							DateTimeCacheIndexing<FormDataRow> lxlist;
							if (item.Desc)
							{
								lxlist = CreateDateTimeCacheIndex(Col, true);
							}
							else
							{
								lxlist = CreateDateTimeCacheIndex(Col, false);
							}
							IEnumerable<FormDataRow> NewSelect = from ls in lxlist.Container select ls.Cache; ;
							Container = NewSelect.ToList<FormDataRow>();
						}
						else
						{
							StringCacheIndexing<FormDataRow> lxlist;
							if (item.Desc)
							{
								lxlist = CreateStringCacheIndex(Col, true);
							}
							else
							{
								lxlist = CreateStringCacheIndex(Col, false);
							}
							IEnumerable<FormDataRow> NewSelect = from ls in lxlist.Container select ls.Cache; ;
							Container = NewSelect.ToList<FormDataRow>();
						}
						// Only the first resolvable column is applied on this path.
						break;
					}
				}
			}
			catch (Exception e)
			{
				DataProcessorsBase.DumpError(e);
			}
		}

		/// <summary>
		/// Takes the first count rows by reference into a header copy; GetRange throws when count
		/// exceeds Count.
		/// </summary>
		public FormDataSets GetTopRecords(int count)
		{
            FormDataSets newobj = new FormDataSets(this);
            newobj.Container = Container.GetRange(0, count);
			return newobj;
		}

		/// <summary>
		/// Projects rows onto the requested columns in request order: known names copy their type
		/// and values, unknown names become empty string columns. Each column's SourceType is set
		/// on the caller's collection along the way. MaxResults zero or less means all rows; an
		/// exception is logged and the partly built set returned.
		/// </summary>
		public FormDataSets CreateSubSets(ColumnCollection Columns, int MaxResults)
		{
			FormDataSets NewFormDataSets = new FormDataSets();

			try
			{
				for (int i = 0; i < Columns.Count; i++)
				{
					// A COUNT column anywhere in the list ends the projection at once: the result
					// gets one row whose first slot holds the total row count, skipping the
					// remaining columns and all row copying.
					if (Columns[i].Aggregate == AGGREGATETYPE.COUNT)
					{
						NewFormDataSets.DataDefine.AddItem(Columns[i].Token, FormDataType.__INT);
						FormDataRow new1 = new FormDataRow(NewFormDataSets.DataDefine);
						new1.Data[0] = Container.Count;
						NewFormDataSets.AddRow(new1);
						return NewFormDataSets;
					}
					FormDataColumn item = DataDefine.GetColumnDefine(Columns[i].Token);
					if (item != null)
					{
						Columns[i].SourceType = item;
						NewFormDataSets.DataDefine.AddItem(item.Name, item.Type);
					}
					else
					{
						Columns[i].SourceType = null;
						NewFormDataSets.DataDefine.AddItem(Columns[i].Token, FormDataType.__STRING);
					}
				}
				foreach (FormDataRow item in Container)
				{
					FormDataRow new1 = new FormDataRow(NewFormDataSets.DataDefine);
					// RecordID is carried over so projected rows can still be matched to their
					// source.
					new1.RecordID = item.RecordID;

					for (int j = 0; j < Columns.Count; j++)
					{
						if (Columns[j].SourceType != null)
						{
							// Column j of the new set lines up with Columns[j] because AddItem ran
							// once per requested column in order; unmapped slots stay null.
							new1.Data[j] = item.Data[Columns[j].SourceType.Index];
						}
					}

					NewFormDataSets.AddRow(new1);
					if (MaxResults > 0 && NewFormDataSets.Count >= MaxResults)
						break;
				}
			}
			catch (Exception e)
			{
				DataProcessorsBase.DumpError(e);
			}

			return NewFormDataSets;
		}

		/// <summary>
		/// Filters on RecordID, not list position, with start inclusive and end exclusive: start
		/// 10, end 20 keeps IDs 10 to 19 in their current order.
		/// </summary>
		public FormDataSets GetRange(int start, int end)
		{
			FormDataSets NewFormDataSets = new FormDataSets(this);
			NewFormDataSets.Container = Container.FindAll(delegate (FormDataRow x) { return x.RecordID >= start && x.RecordID < end; });
			return NewFormDataSets;
		}

		/// <summary>
		/// Linear scan with exact, case-sensitive string equality on the named column; -1 when
		/// nothing matches.
		/// </summary>
		public int FindRecordID(string ColumnName, string ColumnValue)
		{
			FormDataRow theRow = Container.Find(delegate (FormDataRow x) { return x.ValueString(ColumnName) == ColumnValue; });
			if (theRow != null)
				return theRow.RecordID;
			return -1;
		}

		/// <summary>
		/// Merges UpdateData by RecordID: unknown IDs are appended by reference, known ones get the
		/// update row's Data array, and rows whose width differs are reported and skipped. Returns
		/// how many rows were appended.
		/// </summary>
		public int Update(FormDataSets UpdateData)
		{
			int added = 0;
			bool indexed = false;
            int maxidx = 0;
			try
			{
				// The last row's RecordID stands for the highest ID, which holds while the list is
				// in ascending order.
				if (Container.Count > 0)
					maxidx = Container[Container.Count - 1].RecordID;
				// Sorting mutates the caller's set and marks it Indexed; here it only changes the
				// order in which rows are merged.
				if (UpdateData.Count  > 1)
					UpdateData.CreateIndex();
				foreach (FormDataRow item in UpdateData.Container)
				{
					FormDataRow cacheobj = GetCacheData(item.RecordID);
					if (cacheobj == null)
					{
						// A new ID below the current last one breaks ascending order, e.g. last ID
						// 50 and new row 30, so the set is re-sorted after the loop; otherwise a
						// binary search in GetCacheData could miss rows.
						if (item.RecordID < maxidx)
							indexed = true;
						Container.Add(item);
						added++;
					}
					else if (cacheobj.Data.Length != item.Data.Length)
					{
                        DataProcessorsBase.PrintError("FormDataSets({0}) Update Error(Difference length of array)", DataName);
					}
					else
					{
						// The array is shared, not copied, so later edits to the update row's Data
						// also change this row.
						cacheobj.Data = item.Data;
					}
				}
				if (indexed)
				{
					CreateIndex();
				}
				SetDirty();
			}
			catch (Exception e)
			{
				DataProcessorsBase.DumpError(e);
			}

			return added;
		}

		/// <summary>
		/// For each update row, finds the first row here whose TargetKey column equals the update
		/// row's RecordID and copies the columns paired by GetReferencesIndex from Names and
		/// alterName; update rows without a match are skipped. Each lookup is a linear scan.
		/// </summary>
		public void UpdateFormDataItems(FormDataSets UpdateData, string TargetKey, string Names, string alterName)
		{
			try
			{
				FormDataColumn TargetCol = DataDefine.GetColumnDefine(TargetKey);
				if (TargetCol == null)
					return;

				List<IDPair> ReferencesIdx = DataDefine.GetReferencesIndex(UpdateData.DataDefine, Names, alterName);

				foreach (FormDataRow objCache in UpdateData.Container)
				{
					FormDataRow objRow = this.Find(delegate (FormDataRow x) { return x.IntValue(TargetCol.Index) == objCache.RecordID; });
					if (objRow == null)
						continue;
					objRow.UpdateCache(objCache, ReferencesIdx);
				}
				SetDirty();
			}
			catch (Exception e)
			{
				DataProcessorsBase.DumpError(e);
			}
		}

		/// <summary>
		/// Matches on the update row's KeySource column instead of its RecordID and updates every
		/// row here whose TargetKey value equals it.
		/// </summary>
		public void UpdateFormDataItems(FormDataSets UpdateData, string KeySource, string TargetKey, string Names, string alterName)
		{
			try
			{
				FormDataColumn TargetColCol = DataDefine.GetColumnDefine(TargetKey);
				if (TargetColCol == null)
					return;
				FormDataColumn SourceCol = UpdateData.DataDefine.GetColumnDefine(KeySource);
				if (SourceCol == null)
					return;

				List<IDPair> ReferencesIdx = DataDefine.GetReferencesIndex(UpdateData.DataDefine, Names, alterName);

				foreach (FormDataRow objCache in UpdateData.Container)
				{
					int SourceID = objCache.IntValue(SourceCol.Index);
					FormDataSets results = this.FindAll(delegate (FormDataRow x) { return x.IntValue(TargetColCol.Index) == SourceID; });
					if (results == null)
						continue;
					// FindAll shares row objects, so updating the results updates this set's rows;
					// at most the first 1000 matches per key are touched.
					results.NavigatorObjects(0, 1000, delegate (FormDataRow objRow) { objRow.UpdateCache(objCache, ReferencesIdx); return true; });
				}
				SetDirty();
			}
			catch (Exception e)
			{
				DataProcessorsBase.DumpError(e);
			}
		}

		/// <summary>
		/// Takes the last row's RecordID as the highest; an empty set starts at 1.
		/// </summary>
		public int GetNextIdentity()
		{
			if (Count > 0)
			{
				return this[Count - 1].RecordID + 1;
			}
			return 1;
		}

        public delegate bool ContainerBuilderCallBack<T>(FormDataList CacheObj, T pGroup);

		/// <summary>
		/// Renders rows from Output.Offset as li items inside a ul, wrapped in result divs unless
		/// HTMLHolder already starts with "ajaxResultsList"; the same test guards the opening and
		/// closing div so the tags stay balanced. Rows are filtered by ViewerLevel, optionally
		/// wrapped in a link, and drawn by FormDataRow.Rendering with the callbacks. An exception
		/// is logged and leaves the HTML written so far in the builder.
		/// </summary>
		public void BuildHTML(iPageBuiler AjaxBilder, OutputParameter Output, RenderingCallbak callback, FormatCallbakDelegate FormatCallbak)
		{
			try
			{
				int rows = 0;
				// Links are written only for a panel view or when an output target is set.
				bool ShowPanel = Output.InPanelView || !string.IsNullOrEmpty(Output.OutputTarget);

				// The ushort cast keeps only the low 16 bits of OrdinalID.
				AjaxBilder.CSLNPageState.OrdinalID = (ushort)Output.OrdinalID;
				Output.PageID.OrdinalID = (ushort)Output.OrdinalID;

				if (AjaxBilder.HTMLHolder == null || !AjaxBilder.HTMLHolder.StartsWith("ajaxResultsList"))
				{
					if (Output.InPanelView)
					{
						AjaxBilder.AppendFormat("<div class=\"ResultsView\" id=\"ajaxResultsView_{0}\"></div>\n\n", Output.OrdinalID);
					}
					AjaxBilder.AppendFormat("<div class=\"ResultsList\" id=\"ajaxResultsList_{0}\">\n\n", Output.OrdinalID);
				}
				AjaxBilder.Append("<ul>\n\n");

				for (int i = Output.Offset; i < Count; i++)
				{
					FormDataRow theAttribute = this[i];

					// ViewerLevel 109 shows the row only to the user whose ID is in its UserID
					// column; any other positive level needs AccessLevel 4 or more; 0 or less
					// shows to everyone.
					int Viewer = theAttribute.ValueInt("ViewerLevel");
					if (Viewer == 109)
					{
						int CacheUserID = theAttribute.ValueInt("UserID");
						if (CacheUserID != Output.ThisUserID)
							continue;
					}
					else if (Viewer > 0)
					{
						if (Output.AccessLevel < 4)
							continue;
					}

					int lbrID = theAttribute.ValueInt("LibraryID");

					AjaxBilder.Append("<li>\n");

					PageAttribute item = new PageAttribute(Output.PageID);
					item.DocType = Output.CacheType;
					item.ObjectID = theAttribute.RecordID;
					item.LibraryID = lbrID;
					item.DocumentID = theAttribute.ValueInt("DocId");
					item.SearchId = 2;
					// An empty attribute list is passed on as null.
					FormDataList AttrFields = FormDataList.CreateFromXml(theAttribute.ValueString("Attributes"));
					if (AttrFields.Count == 0)
						AttrFields = null;
					if(ShowPanel)
					{
						string extUrl = theAttribute.ValueString("extUrl");
						Uri extUri;
						// An external URL is used only when it contains a fixed host fragment and
						// parses as an absolute http or https URI, and it is HTML-encoded before
						// output; otherwise the first matching target rule below builds the link.
						if(!string.IsNullOrEmpty(extUrl) && extUrl.Contains("qq.com")
							&& Uri.TryCreate(extUrl, UriKind.Absolute, out extUri)
							&& (extUri.Scheme == Uri.UriSchemeHttp || extUri.Scheme == Uri.UriSchemeHttps))
						{
							AjaxBilder.AppendFormat("<a href=\"{0}\" target=\"_new\">\n", System.Net.WebUtility.HtmlEncode(extUrl));
						}
						else if (Output.OutputTarget.EndsWith("="))
						{
							AjaxBilder.AppendFormat("<a href=\"{0}{1}\">\n", Output.OutputTarget, item.PageGUID);
						}
						else if (Output.OutputTarget.Contains(".aspx"))
						{
							AjaxBilder.AppendFormat("<a href=\"{0}?{1}\">\n", Output.OutputTarget, item.PageGUID);
						}
						else if (!string.IsNullOrEmpty(Output.TargetTemplateFile))
						{
							PageAttribute Request = Output.PageID.BuildObjectID(AJAXJOB.JobIDSelected, theAttribute.RecordID);
							item.DocType = Output.CacheType;
							string json = AjaxBilder.AjaxRequest(Request, "target={0}|Template={1}", Output.OutputTarget, Output.TargetTemplateFile);
							AjaxBilder.AppendFormat("<a href=\"{0}\">\n", json);
						}
						else if (Output.InPanelView)
						{
							PageAttribute Request = Output.PageID.BuildObjectID(AJAXJOB.JobIDSelected, theAttribute.RecordID);
							item.DocType = Output.CacheType;
							string json = AjaxBilder.AjaxRequest(Request);
							AjaxBilder.AppendFormat("<a href=\"{0}\">\n", json);
						}
						else
						{
							AjaxBilder.AppendFormat("<a href=\"{0}?{1}\">\n", Output.OutputTarget, item.PageGUID);
						}
					}
					theAttribute.Rendering(AjaxBilder, item, AttrFields, Output.Template, callback, FormatCallbak);

					if (ShowPanel)
					{
						AjaxBilder.Append("</a>\n\n");
					}
                    AjaxBilder.Append("</li>\n");

					// Only rendered rows count toward PageLength, so rows hidden by the viewer
					// check do not use up the page; 0 means no limit.
					if(Output.PageLength > 0)
					{
						if (++rows >= Output.PageLength)
							break;
					}
				}

				AjaxBilder.Append("</ul>\n\n");

				// The navigator gets the full Count, including rows the viewer check hid.
				if (!Output.DisablePaging && Output.PageLength < Count)
				{
					AjaxBilder.Append(AjaxBilder.FormatNavigator("CONTENTSQUERY", Output.Offset, this.Count, Output.PageLength));
				}

				if (AjaxBilder.HTMLHolder == null || !AjaxBilder.HTMLHolder.StartsWith("ajaxResultsList"))
				{
					AjaxBilder.Append("</div>\n\n");
				}
			}
			catch (Exception e)
			{
				DataProcessorsBase.DumpError(e);
			}
		}

		/// <summary>
		/// Linear lookup by RecordID; an empty string when the row is missing.
		/// </summary>
		public string GetCellString(int recid, string fieldname)
		{
			FormDataRow theRow = Find(delegate (FormDataRow x) { return x.RecordID == recid; });
			if (theRow != null)
			{
				return theRow.ValueString(fieldname);
			}
			return "";
		}
		public string GetCellString(int recid, int idx)
		{
			FormDataRow theRow = Find(delegate (FormDataRow x) { return x.RecordID == recid; });
			if (theRow != null)
			{
				return theRow.StringValue(idx);
			}
			return "";
		}


		public void SQLUpdate(int recordid, string msgfmt, params object[] msgval)
		{
			FormDataRow theRow = Find(delegate (FormDataRow x) { return x.RecordID == recordid; });
			if (theRow != null)
			{
				theRow.SQLUpdate(msgfmt, msgval);
			}
		}

		/// <summary>
		/// Walks every row, with a null condition accepting all; names come from the column's
		/// string value and IDs from RecordID.
		/// </summary>
		public NameIDPairList GetNameIDPairList(string ColmunName, Predicate<FormDataRow> condition)
		{
			NameIDPairList objList = new NameIDPairList();
			NavigatorObjects(delegate (FormDataRow objRow)
			{
				if (condition == null || condition(objRow))
				{
					objList.Add(new NameIDPair(objRow.ValueString(ColmunName), objRow.RecordID));
				}
				return true;
			});
			return objList;
		}

	}


}
