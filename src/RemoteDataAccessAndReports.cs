/*
 * Wraps a remote data reader behind the DataAccess interface, and defines the column, line and
 * dataset types that reports are built from, plus the XML parsing that loads a report's column
 * catalogue. RemoteDataAccess passes every query to RemoteDataObject along with one access handle
 * obtained at construction, and copies the current row into a FormDataList after each successful
 * read. ColumnDefine turns raw cell values into display strings by type and format.
 * ReportTextItemDataSet keeps its lines in both a keyed index and an ordered list, so they can be
 * looked up by ID and sorted by column. ReportInfo must read its own attributes before its FIELD
 * and QUERY children, because field IDs and query lookups are built from the item ID it sets.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Web;
using System.Xml;
using System.Data;

namespace MelraBex
{
	//	Data Access
	public class RemoteDataAccess : DataAccess
	{
		/// <summary>
		/// Every call to the remote reader passes m_Rchandle, so this reader and the handle stay
		/// paired for the life of the object.
		/// </summary>
		public RemoteDataObject m_DataReader;
		/// <summary>
		/// Holds only the row fetched by the last ReadQuery; it stays null until the first
		/// ReadQuery, so FieldCount and both DBObject overloads need a read first.
		/// </summary>
		public FormDataList m_CurrentItemList;
		/// <summary>
		/// Zero means no handle is held; the finalizer and Dispose test for a positive value before
		/// releasing.
		/// </summary>
		public int m_Rchandle = 0;

		public RemoteDataAccess( int timeout ) : base(timeout)
		{
			m_DataReader = new RemoteDataObject();
			// The handle is the reader's access handle offset by a fixed constant, and this same
			// offset value is what ReleaseAccessHandle later receives.
			m_Rchandle = 7902 + m_DataReader.GetAccessHandle();
		}

		~RemoteDataAccess()
		{
			if ( m_Rchandle > 0 )
			{
				// Zeroing the field before releasing means a later release attempt, such as the
				// finalizer running after Dispose, sees 0 and does nothing.
				int t = m_Rchandle;
				m_Rchandle = 0;
				m_DataReader.ReleaseAccessHandle(t);
			}
			m_DataReader = null;
			m_CurrentItemList = null;
		}

		public override void Dispose()
		{
			if ( m_Rchandle > 0 )
			{
				// Same release-once pattern as the finalizer; m_DataReader itself is kept.
				int t = m_Rchandle;
				m_Rchandle = 0;
				m_DataReader.ReleaseAccessHandle(t);
			}
		}
		
		public override void OpenConnection( string txt )
		{
			// The string is stored on the base class before the reader opens it, so
			// ConnectionString reflects the last attempted connection even if opening throws.
			ConnectionString = txt;
			m_DataReader.OpenConnection(m_Rchandle, ConnectionString);
		}
	
		public override void CloseQuery()
		{
			// Any exception from closing is swallowed, so CloseQuery can be called during cleanup
			// without throwing.
			try
			{
				if ( m_DataReader != null )
					m_DataReader.Close(m_Rchandle);
			}
			catch (Exception)
			{
			}
		}

		public override bool HasData()
		{
			// Reports only that a reader object exists, not whether the last query returned rows;
			// the bool from ReadQuery tells that.
			if ( m_DataReader != null )
				return true;
			return false;
		}
		public override int FieldCount()
		{
			// Counts the fields of the row last copied in by ReadQuery, not the reader's live
			// schema.
			return m_CurrentItemList.Count;
		}
		public override string GetName( int idx )
		{
			if ( m_DataReader == null )  return null;
			return m_DataReader.GetName(m_Rchandle, idx);
		}
		public override int GetOrdinal( string name )
		{
			if ( m_DataReader == null )  return 0;
			return m_DataReader.GetOrdinal(m_Rchandle, name);
		}
		public override object DBObject( string name )
		{
			// A missing name gives null instead of an exception.
			if ( ! m_CurrentItemList.ItemExist(name) )  return null;
			return m_CurrentItemList[name].Val;
		}
		public override object DBObject( int idx )
		{
			// Only indexes at or past Count map to null; with 3 fields, idx 3 returns null.
			if ( idx >= m_CurrentItemList.Count ) return null;
			return m_CurrentItemList[idx].Val;
		}

		public override object ExecuteScalar( string quertstr )
		{
			return m_DataReader.ExecuteScalar(m_Rchandle, quertstr);
		}

		public override bool Execute( string text )
		{
			return m_DataReader.Execute(m_Rchandle, text);
		}

		public override void SimpleInsert( string sqlstring )
		{
			m_DataReader.SimpleInsert(m_Rchandle, sqlstring);
		}

		public override int ExecuteInsert( string sqlstring )
		{
			return m_DataReader.ExecuteInsert(m_Rchandle, sqlstring);
		}
		
		public override int ExecuteInsertWithTrigger( string sqlstring )
		{
			return m_DataReader.ExecuteInsertWithTrigger(m_Rchandle, sqlstring);
		}

		public override byte[] ReadImage( string querystring )
		{
			return m_DataReader.ReadImage(m_Rchandle, querystring);
		}

		public override byte[] ReadBinaryData( string tablename, string columnname, int recordid )
		{
			return m_DataReader.ReadBinaryData(m_Rchandle, tablename, columnname, recordid);
		}
		public override bool WriteBinaryData( string tablename, string columnname, int recordid, byte[] binarydata )
		{
			return m_DataReader.WriteBinaryData(m_Rchandle, tablename, columnname, recordid, binarydata);
		}

		public override bool ReadQuery()
		{
			if ( m_DataReader == null )  return false;
			// A fresh list replaces the old row on every call, so after a failed read the previous
			// row's values are gone; the record is copied only when the reader reports success.
			bool s = m_DataReader.ReadQuery(m_Rchandle);
			m_CurrentItemList = new FormDataList();
			if ( s )  GetCurrentRecord();
			return s;
		}
		public override bool ReadQuery( string quertstr )
		{
			// Runs quertstr and reads its first row in one step, then rebuilds the current row the
			// same way as the parameterless overload.
			bool s = m_DataReader.ReadQuery(m_Rchandle, quertstr);
			m_CurrentItemList = new FormDataList();
			if ( s )  GetCurrentRecord();
			return s;
		}
		private void GetCurrentRecord()
		{
			// The reader's current record becomes the container behind m_CurrentItemList, which is
			// what DBObject and FieldCount read.
			FormData.List l = m_DataReader.GetCurrentRecord(m_Rchandle);
			m_CurrentItemList.SetContainer(l);
		}

		public override DataTable GetSQLDataSetTable( string quertstr )
		{
			return m_DataReader.GetSQLDataSetTable(m_Rchandle, quertstr);
		}

		public override DataSet GetSQLDataSet( string quertstr )
		{
			return m_DataReader.GetSQLDataSet(m_Rchandle, quertstr);
		}
		
		public override object ExecuteStoreProcedure( string procedure, SPParameterList parameter )
		{
			return m_DataReader.ExecuteStoreProcedure(m_Rchandle, procedure, parameter);
		}
	}

	[System.Diagnostics.DebuggerDisplay("LineID={LineID}, ColumnID={ColumnID}")]
	public class StatisticsItem
	{
		/// <summary>
		/// One cell of a statistics grid: LineID picks the row, ColumnID the column, CellValue the
		/// number stored there.
		/// </summary>
		public string LineID { get; set; }
		public string ColumnID { get; set; }
		public int CellValue { get; set; }
	}
	
	public class StatisticsRawData : List<StatisticsItem>
	{
		/// <summary>
		/// Maps each column ID to a position in insertion order; GetColumnIndex and ColumnCount
		/// read it.
		/// </summary>
		public NameValueDictionary<int> m_ColumnMap = new NameValueDictionary<int>();
		public string m_ColumnTitle = "";

		public void AddRawData( string r, string c, int v )
		{
			StatisticsItem item = new StatisticsItem();
			item.LineID     = r;
			item.ColumnID = c;
			item.CellValue  = v;
			base.Add(item);
			// The new index is the map's size before the add, so the first column gets 0, the
			// second 1, and so on.
			m_ColumnMap.Add( c, m_ColumnMap.Count );
		}
		
		public int GetColumnIndex( String colid )
		{
			// Returns the position assigned to colid in AddRawData.
			return m_ColumnMap[colid];
		}
		
		public int ColumnCount
		{
			get  { return m_ColumnMap.Count; }
		}
	}
	
	public class ReportTextLine : IComparable<ReportTextLine>
	{
		/// <summary>
		/// Key for lookup in ReportTextItemDataSet and for the default ordinal sort in CompareTo.
		/// </summary>
		public string m_LineID;
		public string m_Header;
		/// <summary>
		/// One text cell per column, sized to maxcol at construction; both sort comparers read
		/// m_ItemList[SortBy], and m_LinkList runs parallel to it.
		/// </summary>
		public string[] m_ItemList;
		public string[] m_LinkList;
		public double m_Total = 0;

		public ReportTextLine( int maxcol )
		{
			m_ItemList = new string[maxcol];
			m_LinkList = new string[maxcol];
		}
		public void CalculateTotal()
		{
			m_Total = 0;
		}
		
		public int CompareTo( ReportTextLine obj )
		{
			// A null other line counts as smaller; otherwise line IDs compare by ordinal character
			// codes, so "B" comes before "a".
			if ( obj == null )  return 1;
			return String.CompareOrdinal(m_LineID, obj.m_LineID);
		}
		
		public class DescendingComparer : IComparer<ReportTextLine>
		{
			private int m_SortBy;

			public int SortBy
			{
				get { return m_SortBy; }
				set { m_SortBy = value;  }
			}

			public DescendingComparer(int pSortBy)
			{
				SortBy = pSortBy;
			}
			/// <summary>
			/// The parameter names are swapped relative to the interface order, so the cells
			/// compare second-against-first and the sort runs descending; a null in the second
			/// argument position returns -1, which places null lines last.
			/// </summary>
			public int Compare(ReportTextLine second, ReportTextLine first)
			{
				if (first==null & second==null )
					return 0;
				if (first==null)
					return -1;
				if (second==null)
					return 1;
				// Cells compare as text, so numeric strings sort lexically: "9" ranks above "10"
				// because '9' is greater than '1'.
				return String.CompareOrdinal(first.m_ItemList[m_SortBy], second.m_ItemList[m_SortBy]);
			}
		}

		public class AscendingComparer : IComparer<ReportTextLine>
		{
			private int m_SortBy;

			public int SortBy
			{
				get { return m_SortBy; }
				set { m_SortBy = value; }
			}

			public AscendingComparer(int pSortBy)
			{
				SortBy = pSortBy;
			}
			public int Compare(ReportTextLine first, ReportTextLine second)
			{
				// Nulls sort first here, the reverse of DescendingComparer; cells compare
				// ordinally, so "10" comes before "9".
				if ( first == null & second == null ) return 0;
				if ( first == null )  return -1;
				if ( second == null )  return 1;
				return String.CompareOrdinal(first.m_ItemList[m_SortBy], second.m_ItemList[m_SortBy]);
			}
		}
	}

	[System.Diagnostics.DebuggerDisplay("Header={m_Header}, DataField={DataField}, DataIndex={m_DataIndex}, ColumnNumber={m_ColumnNumber}")]
	public class ColumnDefine
	{
		/// <summary>
		/// These delegates let callers compute a cell from the whole row and this definition
		/// instead of reading m_DataIndex directly.
		/// </summary>
		public delegate Object ColumnBuilder             ( FormDataList ReportRS, ColumnDefine Coldef );
		public delegate int NumberColumnBuilder    ( FormDataList ReportRS, ColumnDefine Coldef );

		public int m_ColumnNumber;
		public int m_DataIndex;
		public int m_Width = 0;
		public int m_MaxLength = 0;				// max length of characters
		public string m_Header;
		public string m_HeaderLink;
		public string m_Format;
		public string m_Align;
		public string m_LinkURL = null;
		public AJAXJOB m_AjaxCmd;
		public string m_LinkKey = null;
		public bool m_HasLink = false;
		public bool m_SuppressSummary = false;

		/// <summary>
		/// When set, IsLinkColumn consults it, and the constructor that takes it derives m_Type
		/// from its m_Setting.
		/// </summary>
		public ColumnSetting m_ColSetting = null;
		
		public ColumnBuilder CellBuilder { get; set; }
		public NumberColumnBuilder NumberCellBuilder { get; set; }

		public String    DataField  { get; set; }
		public FormDataType m_Type;
		public Int16     LookUp     { get; set; }
		public String    Expression { get; set; }

		/// <summary>
		/// Write-only setters for fields that constructors otherwise fill.
		/// </summary>
		public int DataIndex
		{
			set { m_DataIndex = value; }
		}
		public bool HasLink
		{
			set { m_HasLink = value; }
		}
		public string Header
		{
			set { m_Header = value; }
		}
		public FormDataType DataType
		{
			set { m_Type = value; }
		}
		public string HeaderLink
		{
			set { m_HeaderLink = value; }
		}
		public string Align
		{
			set { m_Align = value; }
		}
		public string LinkKey
		{
			set { m_LinkKey = value; }
		}
		public string LinkURL
		{
			set { m_LinkURL = value; }
		}

		/// <summary>
		/// Every constructor except the ColumnSetting one sets m_Type, using __STRING when no type
		/// is passed.
		/// </summary>
		public ColumnDefine()
		{
			 m_Type = FormDataType.__STRING;
		}

		public ColumnDefine( string h, string align )
		{
			m_Header = h;
			m_Align  = align;
			m_Format = "";
			m_DataIndex = 0;
			m_Type = FormDataType.__STRING;
		}

		public ColumnDefine( String h, String f, int i )
		{
			m_Header = h;
			m_Format = f;
			m_DataIndex = i;
			m_Type = FormDataType.__STRING;
		}
		
		public ColumnDefine( FormDataType t, String h, String f, int i )
		{
			m_Header = h;
			m_Format = f;
			m_DataIndex = i;
			m_Type = t;
		}

		public ColumnDefine( FormDataType t, String h, String align, bool haslink )
		{
			m_Header = h;
			m_Align = align;
			m_HasLink = haslink;
			m_Type = t;
		}

		public ColumnDefine( String h, String f, String link, int i )
		{
			m_Header = h;
			m_Format = f;
			m_HeaderLink = link;
			m_DataIndex = i;
			m_Type = FormDataType.__STRING;
		}

		public ColumnDefine( FormDataType t, String h, String f, String link, int i )
		{
			m_Header = h;
			m_Format = f;
			m_HeaderLink = link;
			m_DataIndex = i;
			m_Type = t;
		}

		public ColumnDefine( String h, String f, String link, int i, String align )
		{
			m_Header = h;
			m_Format = f;
			m_HeaderLink = link;
			m_DataIndex = i;
			m_Align = align;
			m_Type = FormDataType.__STRING;
		}

		public ColumnDefine( FormDataType t, String h, String f, String link, int i, String align )
		{
			m_Header = h;
			m_Format = f;
			m_HeaderLink = link;
			m_DataIndex = i;
			m_Align = align;
			m_Type = t;
		}

		public ColumnDefine( String h, int w, String f, String link, int i, String align )
		{
			m_Header = h;
			m_Width = w;
			m_Format = f;
			m_HeaderLink = link;
			m_DataIndex = i;
			m_Align = align;
			m_Type = FormDataType.__STRING;
		}

		public ColumnDefine( FormDataType t, String h, int w, String f, String link, int i, String align )
		{
			m_Header = h;
			// A non-positive width leaves m_Width at 0, while the untyped six-argument constructor
			// stores w as given.
			if ( w > 0 )  m_Width = w;
			m_Format = f;
			m_HeaderLink = link;
			m_DataIndex = i;
			m_Align = align;
			m_Type = t;
		}
		public ColumnDefine( FormDataType t, String h, int w, String f, String link, int i, String align, bool haslink )
		{
			m_Header = h;
			m_Width = w;
			m_Format = f;
			m_HeaderLink = link;
			m_DataIndex = i;
			m_Align = align;
			m_Type = t;
			this.m_HasLink = haslink;
		}
		public ColumnDefine( FormDataType t, String h, int w, int l, String f, String link, int i, String align, bool haslink, bool nosummary )
		{
			// This is the only overload that sets m_MaxLength and m_SuppressSummary.
			this.m_MaxLength = l;
			m_Header = h;
			if ( w > 0 )  m_Width = w;
			m_Format = f;
			m_HeaderLink = link;
			m_DataIndex = i;
			m_Align = align;
			m_Type = t;
			this.m_HasLink = haslink;
			this.m_SuppressSummary = nosummary;
		}

		public ColumnDefine( FormDataType t, String h, String link, String align, bool haslink )
		{
			m_Header = h;
			m_HeaderLink = link;
			m_Align = align;
			m_Type = t;
			this.m_HasLink = haslink;
		}
		public ColumnDefine( ColumnSetting s, String h, int w, String f, String link, int i, String align)
		{
				m_ColSetting = s;
				m_Header = h;
				m_Width = w;
				m_Format = f;
				m_HeaderLink = link;
				m_DataIndex = i;
				m_Align = align;
				// If s.m_Setting is null, m_Type is not assigned and keeps the enum's default
				// value; columns with a positive m_LookUp are typed as strings, others map
				// m_DataType through FormData.GetReportDataType.
				if ( s.m_Setting != null )
				{
					if ( s.m_Setting.m_LookUp > 0 )
					{
						m_Type = FormDataType.__STRING;
					}
					else
					{
						m_Type = FormData.GetReportDataType( s.m_Setting.m_DataType );
					}
				}
		}
		
		/// <summary>
		/// Checked in order: explicit m_HasLink, then the setting's link URL, then option 8 on the
		/// setting; without a ColumnSetting only m_HasLink counts.
		/// </summary>
		public bool IsLinkColumn
		{
			get
			{
				if ( m_HasLink )  return true;
				if ( m_ColSetting == null ) return false;
				if ( m_ColSetting.m_Setting.m_LinkURL != null )  return true;
				if ( m_ColSetting.IsOptionOn(8) ) return true;
				return false;
			}
		}

		public String Display( Object m_Value )
		{
			// A non-empty m_Format takes precedence and routes to the two-argument overload, so
			// the type defaults below apply only when m_Format is null or empty.
			if ( !String.IsNullOrEmpty(m_Format) )  return Display( m_Value, m_Format );
			if ( m_Value == null )  return "";

			// Date, money and int values are cast to the type m_Type names, so a stored value of
			// another CLR type throws InvalidCastException; Convert can normalise values first.
			switch ( m_Type )
			{
				case FormDataType.__STRING	: 
                    return m_Value.ToString().Trim();
				case FormDataType.__DATE : {
          DateTime dtValue = (DateTime)m_Value; 
          // INVALIDDATETIME marks a missing date and displays as an empty string.
          if ( dtValue == FormDataList.INVALIDDATETIME )  return "";
				  else return ( dtValue ).ToString(ConstLabel.GetLabel(ConstLabel.LABEL.DATETIMEEDITFMT));
        }
				case FormDataType.__DATETIME : { 
          DateTime dtValue = (DateTime)m_Value;
          if ( dtValue == FormDataList.INVALIDDATETIME )  return "";
				  return ( dtValue ).ToString(ConstLabel.GetLabel(ConstLabel.LABEL.DATETIMEFORMAT) );
        }
				case FormDataType.__BOOL : return m_Value.ToString();
				case FormDataType.__MONEY : return ((Double)m_Value).ToString(FormDataList.MONEYFORMAT);
				case FormDataType.__INT : return ((Int32)m_Value).ToString();
			}

			return m_Value.ToString();
		}
		
		public String Display( Object m_Value, String format )
		{
			if ( m_Value == null )  return "";

			switch ( m_Type )
			{
				case FormDataType.__STRING	: 
						// Unlike the one-argument overload, strings are cast rather than converted
						// with ToString, so a non-string value with type __STRING throws here.
						return ((String)m_Value).Trim();
				case FormDataType.__DATE : {
          DateTime dtValue = (DateTime)m_Value;
          if ( dtValue == FormDataList.INVALIDDATETIME )  return "";
				  else return ( dtValue ).ToString(format);
        }
				case FormDataType.__DATETIME : { 
          DateTime dtValue = (DateTime)m_Value;
          if ( dtValue == FormDataList.INVALIDDATETIME )  return "";
				  return ( dtValue ).ToString(format);
        }
				case FormDataType.__BOOL : return m_Value.ToString();
				case FormDataType.__MONEY :  
					// "%" is a special format: 12.5 gives "12.50 %", and 0.5 gives ".50 %" because
					// # adds no leading zero.
					if ( format == "%" )  return ((Double)m_Value).ToString("###.00") + " %";
					return ((Double)m_Value).ToString(format);
				case FormDataType.__INT : return ((Int32)m_Value).ToString(format);
			}

			return m_Value.ToString();
		}

		public void CheckDateTimeValue( Object m_Value )
		{
			if ( ! ( m_Value is DateTime ) )
			{
				m_Value = FormDataType.__DATETIME;
				m_Value = FormDataList.INVALIDDATETIME;
			}
		}
		public Object Convert( Object m_Value )
		{
			// Normalises a raw value to the CLR type that Display casts to for m_Type, passing
			// values already of that type through unchanged; a null value with type __STRING
			// throws NullReferenceException.
			switch ( m_Type )
			{
				case FormDataType.__STRING: 
					return m_Value.ToString().Trim();
				case FormDataType.__DATE: 
					if ( m_Value is DateTime )  return m_Value;
					return Utils.GetObjectDateTimeValue(m_Value);
				case FormDataType.__DATETIME: 
					if ( m_Value is DateTime )  return m_Value;
					return Utils.GetObjectDateTimeValue(m_Value);
				case FormDataType.__BOOL : 
					if ( m_Value is bool )  return m_Value;
					return Utils.GetObjectBooleanValue(m_Value);
				case FormDataType.__MONEY : 
					if ( m_Value is Double )  return m_Value;
					return Utils.GetObjectFloatValue(m_Value);
				case FormDataType.__INT : 
					if ( m_Value is Int32 )  return m_Value;
					return Utils.GetObjectIntegerValue(m_Value);
			}
			// Types not listed come back unchanged.
			return m_Value;
		}
	}

	public class ColumnData
	{
		public string m_Text;
		public int m_Width;
		public int m_Align;
		/// <summary>
		/// Constructors that take no span leave it at 0.
		/// </summary>
		public int m_Span;

		public ColumnData(string t)
		{
			m_Text = t;
			m_Span = 0; 
			m_Align = 0;
			m_Width = 0;
		}
		
		public ColumnData( string t, int s, int w, int a )
		{
			m_Text = t;
			m_Width = w;
			m_Span = s;
			m_Align = a;
		}
		
		public ColumnData(string t, int s)
		{
			m_Text = t;
			m_Width = 0;
			m_Span = s; 
			m_Align = 0;
		}
		public string AlignString
		{
			get
			{
				// 1 maps to "right", 2 to "center"; any other value yields an empty string.
				if ( m_Align == 1 ) return "right";
				if ( m_Align == 2 ) return "center";
				return "";
			}
		}
	}

	public class ColumnDataList : List<ColumnData>
	{
		/// <summary>
		/// Each AddNew appends the new entry and returns it, so callers can adjust it further.
		/// </summary>
		public ColumnData AddNew( string h, int s, int w, int a )
		{
			ColumnData cd = new ColumnData(h, s, w, a);
			this.Add(cd);
			return cd;
		}

		public ColumnData AddNew( string h, int s )
		{
			ColumnData cd = new ColumnData(h, s);
			this.Add(cd);
			return cd;
		}
		public ColumnData AddNew(string h)
		{
			ColumnData cd = new ColumnData(h);
			this.Add(cd);
			return cd;
		}
	}
	

	
    [Serializable]
	public class ReportDataSetBase
	{
		public int                                   m_ReportID;
		/// <summary>
		/// Keyed by line ID, and Count reads it, so subclasses must register every line here.
		/// </summary>
		protected NameObjectCounter  m_LineIndex;
		public int                                   m_TotalReults     = 0;
		public int                                   m_Columns          = 0;
		public List<ColumnDefine>   m_ColumnHeader    = null;
		public NameValueDictionary<int>   m_ColumnNameIndex;
		public ColumnDataList  m_ColumnDataList;
		public ColumnDataList  m_NoteDataList;
		/// <summary>
		/// Display flags; when null, RowSummery, ColumnSummery and Border are all false.
		/// </summary>
		public FormDataList          m_Properties      = null;
		public string                         m_CellFormat;
		public string                         m_Title;

		public FormDataList         m_Parameter;

		/// <summary>
		/// Chains to the two-argument constructor with ID 0.
		/// </summary>
		public ReportDataSetBase( int maxcols ) : this( 0, maxcols )
		{
			m_Parameter = new FormDataList();
		}
		public ReportDataSetBase(  int ID, int maxcols )
		{
			m_ReportID = ID;
			m_Columns = maxcols;
			m_LineIndex = new NameObjectCounter();
			m_ColumnNameIndex = new NameValueDictionary<int>();
			m_ColumnHeader = new List<ColumnDefine>();
			m_ColumnDataList = new ColumnDataList();
			m_NoteDataList = new ColumnDataList();
			m_Parameter = new FormDataList();
			// Default number format for cells.
			m_CellFormat = "0";
		}
		public virtual void SetMaxColumn( int maxcols )
		{
			m_Columns = maxcols;
		}
		public int Count
		{
			get { return m_LineIndex.Count; }
		}

		/// <summary>
		/// Empty in the base; ReportTextItemDataSet overrides both overloads to reorder its lines.
		/// </summary>
		public virtual void SetSortOrder( string key, bool Descend )
		{
		}
		public virtual void SetSortOrder( int column, bool Descend )
		{
		}
		
		public bool RowSummery
		{
			get
			{
				if ( m_Properties == null ) return false;
				return m_Properties.ValueBool("RowSummery");
			}
		}
		public bool ColumnSummery
		{
			get
			{
				if ( m_Properties == null ) return false;
				return m_Properties.ValueBool("ColumnSummery");
			}
		}
		public bool Border
		{
			get
			{
				if ( m_Properties == null ) return false;
				return m_Properties.ValueBool("Border");
			}
		}
	}
	
	public class ReportTextItemDataSet : ReportDataSetBase
	{
		/// <summary>
		/// Sized to m_Columns when created, and rebuilt whenever SetMaxColumn changes the column
		/// count.
		/// </summary>
		public ReportTextLine m_Summery;

		/// <summary>
		/// Display order of lines; m_LineIndex holds the same lines for lookup by ID.
		/// </summary>
		protected List<ReportTextLine> m_BodyLine;

		public ReportTextItemDataSet( int maxcols ) : this( 0, maxcols )
		{
		}
		public ReportTextItemDataSet( int id, int maxcols ) : base( id, maxcols )
		{
			m_Summery = new ReportTextLine(m_Columns);
			m_BodyLine = new List<ReportTextLine>();
		}
		public override void SetMaxColumn( int maxcols )
		{
			base.SetMaxColumn( maxcols );
			// The new summary line replaces the old one, so any values it held are dropped.
			m_Summery = new ReportTextLine(m_Columns);
		}
		public void Add( ReportTextLine obj )
		{
			// A line without an ID is keyed by its header, so header "Total" becomes ID "Total".
			if ( obj.m_LineID == null ) obj.m_LineID = obj.m_Header;
			// Each line goes into both the ID index and the ordered list; Count reads the index.
			m_LineIndex.Add( obj.m_LineID, obj );
			m_BodyLine.Add( obj );
		}
		public ReportTextLine this[string lineid]
		{
			get { return (ReportTextLine)m_LineIndex[lineid]; }
		}
		public void CalculateSummery()
		{
			m_Summery.m_Total = 0;
			m_Summery.CalculateTotal();
		}
		public void CalculatePercentage( int incol, int outcol )
		{
		}

		public ReportTextLine this[int idx]
		{
			get 
			{
				// Out-of-range indexes return null instead of throwing.
				if ( idx < 0 || idx >= Count )  return null;
				return m_BodyLine[idx];
			}
			set
			{
				// The setter replaces only the entry in the ordered list; m_LineIndex still maps
				// the ID to the old line.
				m_BodyLine[idx] = value;
			}

		}
		public override void SetSortOrder( string key, bool Descend )
		{
			// Sorts by line ID through ReportTextLine.CompareTo.
			m_BodyLine.Sort();
		}
		public override void SetSortOrder( int column, bool Descend )
		{
			// column is the m_ItemList index both comparers read; List.Sort is not stable, so
			// lines with equal cells may change relative order.
			if ( Descend )
			{
				ReportTextLine.DescendingComparer d = new ReportTextLine.DescendingComparer(column);
				m_BodyLine.Sort(d);
			}
			else
			{
				ReportTextLine.AscendingComparer d = new ReportTextLine.AscendingComparer(column);
			 m_BodyLine.Sort(d);
			}
		}
	}

	[System.Diagnostics.DebuggerDisplay("Name={m_Name}, ItemID={m_ItemID}, Table={m_Table}, LookUp={m_LookUp}}")]
	public class ReportColumn : IKeyObject, IComparable
	{
		public string m_Table;
		public string m_Name;
		public string m_Column;
		public string m_LinkKey;
		public string m_Formula;
		public string m_LinkURL;

		/// <summary>
		/// Holds one of the DATATYPE_ codes below, set from the datatype attribute.
		/// </summary>
		public Int16  m_DataType;
		/// <summary>
		/// Bit set of OPTION_ flags, tested with IsOptionOn.
		/// </summary>
		public UInt64 m_Options;

		public Int16  m_LookUp;
		public Int16 m_SelectAble;			// listable data

		/// <summary>
		/// Level 0 columns sort ahead of deeper ones in CompareTo.
		/// </summary>
		public Int16 m_Level;
		
		public const UInt32    OPTION_DATA = 0x1;
		public const UInt32    OPTION_CTRL = 0x2;
		public const UInt32    OPTION_LINK = 0x4;
		public const UInt32    OPTION_DUMMY = 0x8;
		public const UInt32    OPTION_WORDCOUNT = 0x10;
		public const UInt32    OPTION_FORMULA = 0x20;

		public const UInt16    BUSINESS_LIBRARY = 0x1;
		public const UInt16    BUSINESS_BOOKSTORE = 0x2;

		public const Int16     DATATYPE_INT = 1;
		public const Int16     DATATYPE_SMALLINT = 2;
		public const Int16     DATATYPE_TINYINT = 3;
		public const Int16     DATATYPE_SMALLMONEY = 4;
		public const Int16     DATATYPE_FLOAT = 5;
		public const Int16     DATATYPE_MONEY = 6;
		public const Int16     DATATYPE_BIGINT = 7;
		public const Int16     DATATYPE_YEARMONTH = 19;
		public const Int16     DATATYPE_DATE = 20;
		public const Int16     DATATYPE_DATETIME = 21;
		public const Int16     DATATYPE_SMALLDATETIME = 22;
		public const Int16     DATATYPE_CHAR = 23;
		public const Int16     DATATYPE_VARCHAR = 24;
		public const Int16     DATATYPE_NVARCHAR = 31;
		public const Int16     DATATYPE_NCHAR = 32;
		public const Int16     DATATYPE_IMANGE = 60;
		public const Int16     DATATYPE_TEXT = 61;
		public const Int16     DATATYPE_XML = 62;
		public const Int16     DATATYPE_NUMBERRANGE = 101;
		public const Int16     DATATYPE_DATERANGE = 102;
		
		public string Key
		{
			get { return m_ItemID; }
		}
		
		public bool IsOptionOn( UInt64 flage ) 
		{
			// True if any bit of flage is set, so flage 0x5 matches options 0x4.
			if ( (m_Options & flage) == 0 ) return false;
			return true;
		}
		
		public ReportColumn Clone(ReportInfo parent, Int16 level)
		{
			// Copies the column's settings and takes the parent and level from the arguments.
			return new ReportColumn() {
				m_ItemID = m_ItemID,
				m_Table = m_Table, 
				m_Name = m_Name, 
				m_Column = m_Column,
				m_LinkKey = m_LinkKey, 
				m_Formula = m_Formula,
				m_LinkURL = m_LinkURL,
				m_DataType = m_DataType,
				m_Options = m_Options, 
				m_LookUp = m_LookUp,
				m_SelectAble = m_SelectAble,
				m_Parent = parent,
				m_Level = level
			};
		}
		
		public string m_ItemID = "";
		public string m_SelectList; // csv of lookup list

		public string GetIndexName()
		{
			// "orders.total" becomes "orders$total".
			return m_ItemID.Replace(".", "$");
		}
		
		public ReportInfo m_Parent = null;
		
		public virtual int CompareTo( Object obj ) 
		{
			if ( obj == null )  return 1;
			int c;
			ReportColumn col = (ReportColumn)obj;
			// Levels are compared only when at least one side is 0: levels 0 and 2 give -1, but
			// levels 1 and 2 fall through to table and name.
			if ( m_Level == 0 || col.m_Level == 0 )
			{
				c = m_Level.CompareTo( col.m_Level );
				if ( c != 0 ) return c;
			}
			
			// Ordinal comparison, so case matters; table first, then name, decides the order.
			c = String.CompareOrdinal(m_Table, col.m_Table); 
			
			if ( c != 0 )  return c;
			
			return String.CompareOrdinal(m_Name, col.m_Name);
		}
	}
	
	public class ReportInfo : ObjectIndexContainer<ReportColumn>, IKeyObject
	{
		public string m_ItemID = "";
		public string m_Table = "";
		public string m_Name = "";
		/// <summary>
		/// Default primary key column when no primarykey attribute is given.
		/// </summary>
		public string m_PrimaryKey = "recordid";
		public int m_Count;
		public string m_ForeignKey;
		public UInt64 m_Options;
		public UInt16 m_Business;
		
		public string m_Conditions;  // default condition
		public string m_DefaultOrder;
		public string m_Viewer;
		
		public ReportInfo m_Parent = null;
		
		/// <summary>
		/// Created on the first QUERY element and appended to after that.
		/// </summary>
		public List<ColumnSetting> m_DefaultQueryList = null;

		public string Key
		{
			get { return m_ItemID; }
		}
		
		public ReportInfo() {}
		
		public ReportInfo Clone( ReportInfo parent )
		{
			// Copies the report-level settings and attaches the given parent.
			return new ReportInfo() {	
					m_ItemID = m_ItemID,
					m_Table  = m_Table, 
					m_Name   = m_Name, 
					m_ForeignKey = m_ForeignKey, 
					m_PrimaryKey = m_PrimaryKey, 
					m_Conditions = m_Conditions, 
					m_DefaultOrder = m_DefaultOrder, 
					m_Viewer       = m_Viewer,
					m_Options      = m_Options,
					m_Business     = m_Business,
					m_Parent       = parent };
		}
		
		public bool IsOptionOn( UInt64 flage ) 
		{
			if ( (m_Options & flage) == 0 ) return false;
			return true;
		}
		/// <summary>
		/// "ALL" sets 0xffff, so it matches any business flag.
		/// </summary>
		public bool IsBusinessOn( UInt16 flage ) 
		{
			if ( (m_Business & flage) == 0 ) return false;
			return true;
		}
		
		public void GetReportTypeSetting( XmlNode node )
		{
			// Attributes are read before children, so m_ItemID is known when FIELD elements
			// default their table to it and when QUERY elements build lookup keys from it; a QUERY
			// can only find fields already parsed, so it must follow the FIELD it names.
			Clear();
			AppSettingSetReportOption(node);
			node = node.FirstChild;
			while ( node != null )
			{
				// Element names match case-insensitively; other element types are skipped.
				String name = node.Name.ToUpper();
				if ( name == "FIELD" )
					AppSettingReportParsing(node);
				else if ( name == "QUERY" )
					AppSettingReportParsingQuery(node);
				node = node.NextSibling;
			}
		}

		public void AppSettingSetReportOption( XmlNode node )
		{
			if ( node == null )  return;
			foreach ( XmlNode attr in node.Attributes )
			{
				// Attribute names are case-insensitive; most values are lowercased, except name,
				// conditions and defaultorder, and in viewer '|' becomes '&', so "a=1|b=2" gives
				// "a=1&b=2".
				string name = attr.Name.ToLower();
				if ( name == "name" )
					m_Name = attr.Value;
				else if ( name == "itemid" )
					m_ItemID = attr.Value.ToLower();
				else if ( name == "foreignkey" )
					m_ForeignKey = attr.Value.ToLower();
				else if ( name == "primarykey" )
					m_PrimaryKey = attr.Value.ToLower();
				else if ( name == "table" )
					m_Table = attr.Value.ToLower();
				else if ( name == "conditions" )
					m_Conditions = attr.Value;
				else if ( name == "defaultorder" )
					m_DefaultOrder =  attr.Value;
				else if ( name == "viewer" )
					m_Viewer =  attr.Value.ToLower().Replace("|", "&");
				else if ( name == "options" )
				{
					// Flags are rebuilt from scratch: "data|link" gives 0x1 | 0x4 = 0x5, unknown
					// names add nothing, and the empty piece in "data||link" is skipped.
					m_Options = 0;
					foreach ( string t in attr.Value.Split('|') )
					{
						string s = t.ToUpper();
						if ( s.Length > 0 ) { m_Options |= GetReportOptionBit(s); };
					}
				}
				else if ( name == "business" )
				{
					// Same scheme through GetReportBusinessBit; "library|bookstore" gives 0x3.
					m_Business = 0;
					foreach ( string t in attr.Value.Split('|') )
					{
						string s = t.ToUpper();
						if ( s.Length > 0 ) { m_Business |= GetReportBusinessBit(s); };
					}
				}
			}
		}
		public void AppSettingReportParsingQuery( XmlNode node )
		{
			if ( node == null )  return;
			
			if ( m_DefaultQueryList == null )  m_DefaultQueryList = new List<ColumnSetting>();
			
			string colname = "";
			ColumnSetting col = new ColumnSetting();
			// Default-query entries start with an options value of 1.
			col.m_Options = 1;
			foreach ( XmlNode attr in node.Attributes )
			{
				string name = attr.Name.ToLower();
				if ( name == "title" )
				{
					col.m_Title = attr.Value;
				}
				else if ( name == "querytype" )
				{
					// querytype is parsed as an integer and cast straight to MATCHOPERATES.
					col.m_QueryType = (MATCHOPERATES)WebPageLib.ConvertToInt32(attr.Value);
				}
				else if ( name == "column" )
					colname = attr.Value;
			}

			// Looks up the FIELD column by this report's item ID plus the column attribute, the
			// same table.column form AppSettingReportParsing builds.
			col.m_Setting = this[m_ItemID + "." + colname];
			col.m_Condition = "";
			col.m_Expression = "";
			m_DefaultQueryList.Add(col);
		}

		public void AppSettingReportParsing( XmlNode node )
		{
			if ( node == null )  return;
			
			ReportColumn col = new ReportColumn();
			// The table defaults to the report's item ID unless a table attribute overrides it.
			col.m_Table = m_ItemID;
			foreach ( XmlNode attr in node.Attributes )
			{
				string name = attr.Name.ToLower();
				if ( name == "name" )
				{
					col.m_Name = attr.Value;
				}
				else if ( name == "table" )
				{
					col.m_Table = attr.Value.ToLower();
				}
				else if ( name == "column" )
				{
					col.m_Column = attr.Value.ToLower();
				}
				else if ( name == "formula" )
				{
					col.m_Formula = attr.Value.ToLower();
				}
				else if ( name == "datatype" )
				{
					// datatype="int" looks up "DATATYPE_INT" in the application's token list.
					string s = "DATATYPE_" + attr.Value.ToUpper();
					col.m_DataType = ActiveUserList.m_Application.m_ReportOptionTokenList.GetValue(s);
				}
				else if ( name == "lookup" )
				{
					col.m_LookUp = ActiveUserList.m_Application.m_ReportOptionTokenList.GetValue(attr.Value.ToLower());
				}
				else if ( name == "selectable" )
				{
					col.m_SelectAble = ActiveUserList.m_Application.m_ReportOptionTokenList.GetValue(attr.Value.ToLower());
				}
				else if ( name == "linkkey" )
				{
					col.m_LinkKey = attr.Value.ToLower();
				}
				else if ( name == "selectlist" )
				{
					col.m_SelectList = attr.Value;
				}
				else if ( name == "options" )
				{
					col.m_Options = 0;
					foreach ( string t in attr.Value.Split('|') )
					{
						string s = t.ToUpper();
						if ( s.Length > 0 ) { col.m_Options |= GetReportOptionBit(s); };
					}
				}
				else if ( name == "link" )
				{
					// '|' becomes '&', so "id=1|t=2" gives "id=1&t=2".
					col.m_LinkURL = attr.Value.ToLower().Replace("|", "&");
				}
			}
			// The key is table.column, such as "orders.total", built after all attributes so table
			// and column overrides are included.
			col.m_ItemID = col.m_Table + "." + col.m_Column;
			Add(col);
		}

		public UInt16 GetReportBusinessBit( string opname )
		{
			// Unknown names return 0 and add nothing to the business mask.
			if ( opname == "ALL" )  return 0xffff;
			if ( opname == "LIBRARY" )  return ReportColumn.BUSINESS_LIBRARY;
			if ( opname == "BOOKSTORE" )  return ReportColumn.BUSINESS_BOOKSTORE;
			return 0;
		}

		public UInt64 GetReportOptionBit( string opname )
		{
			// Names must already be uppercase, as both callers convert them; unrecognised names
			// give 0.
			if ( opname == "DATA" )  return ReportColumn.OPTION_DATA;
			if ( opname == "CTRL" )  return ReportColumn.OPTION_CTRL;
			if ( opname == "LINK" )  return ReportColumn.OPTION_LINK;
			if ( opname == "DUMMY" )  return ReportColumn.OPTION_DUMMY;
			if ( opname == "WORDCOUNT" )  return ReportColumn.OPTION_WORDCOUNT;
			if ( opname == "FORMULA" )  return ReportColumn.OPTION_FORMULA;
			return 0;
		}
	}
}
