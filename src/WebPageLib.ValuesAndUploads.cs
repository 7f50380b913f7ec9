/*
 * Adds a grab bag of page helpers to the shared page class: localization export, rebuilding a
 * module's SQL Server table from its input-control definitions, tolerant value conversion,
 * app-setting readers, serial-number string arithmetic, reflection-based property access, and
 * rendering of upload forms. The static helpers swallow exceptions and return a fixed fallback
 * (empty string, zero, false, an invalid date or the caller's default), so callers never see
 * conversion errors. The instance methods share the page's request state: RecordID, ImageKey,
 * Response and m_CurrentUser. ShowUploadForm and DeleteRecordImage both expect image keys of three
 * dash-separated parts whose middle part is a record id.
 */
using System;
using System.Collections.Specialized;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using System.Xml;
using System.Data;
using System.Reflection;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Configuration;
using System.Globalization;


namespace MelraBex {
	public partial class WebPageLib : System.Web.UI.Page {


/// <summary>
/// Reads Localize.xml from the application root and writes the same label texts out three ways into
/// the working directory: as attributes (Localize7), as child elements built in an XmlDocument
/// (Localize8), and as hand-written text (Localize9). Every output lists each entry of
/// ConstLabel.LabelNameList in that list's order, whether or not the source file had a text for it;
/// any failure goes to DumpError and the reader is closed in finally.
/// </summary>
public void CreateLocalize() {

	NameValueCollection locals = new NameValueCollection();

	string locname = ActiveUserList.m_Application.m_RootDir + "Localize.xml";
	XmlTextReader reader = null;
	try	{
		reader = new XmlTextReader(locname);
		reader.WhitespaceHandling = WhitespaceHandling.None;
		// A null resolver stops the reader from fetching external DTDs or entities named in the
		// file.
		reader.XmlResolver = null;

		XmlDocument xmloc = new XmlDocument();
		xmloc.Load(reader);

		for(int n=0; n<xmloc.DocumentElement.ChildNodes.Count; n++) {
			XmlNode loadnode = xmloc.DocumentElement.ChildNodes[n];

			// Only top-level elements named textstring (any case) are read; every child element of
			// such a node becomes one label, keyed by its upper-cased element name.
			if(loadnode.Name.ToLower() != "textstring")
				continue;

			loadnode = loadnode.FirstChild;
			for(;loadnode != null; loadnode = loadnode.NextSibling) {
				// NameValueCollection.Add keeps duplicates by joining them with commas, so a label
				// that appears under two textstring nodes with texts "a" and "b" is read back as
				// "a,b".
				locals.Add(loadnode.Name.ToUpper(), loadnode.InnerText);
			}
		}

		locname = DataProcessorsBase._staticWorkingDir + "Localize7.xml";

		XmlTextWriter writer = new XmlTextWriter(locname, System.Text.Encoding.UTF8);
		writer.Formatting = Formatting.Indented;
		writer.WriteStartDocument();

		writer.WriteStartElement("APPSETTING");
		writer.WriteStartElement("TEXTSTRING");
		writer.WriteAttributeString("ISBN", "1-861003-78");
		foreach (object label in ConstLabel.LabelNameList) {
			string LabelName = label.ToString().ToUpper();
			string defaulttext = ConstLabel.LabelNameList[LabelName].ToString();

			// A label missing from the source file looks up as null here.
			writer.WriteAttributeString(LabelName, locals[LabelName]);
		}
		writer.WriteEndElement();
		writer.WriteEndElement();
		writer.Close();

		XmlDocument outxml = new XmlDocument();

		XmlElement configset = outxml.CreateElement("APPSETTING");
		XmlElement textstring = outxml.CreateElement("TEXTSTRING");
		configset.AppendChild(textstring);

		foreach (object label in ConstLabel.LabelNameList) {
			string LabelName = label.ToString().ToUpper();
			string defaulttext = ConstLabel.LabelNameList[LabelName].ToString();

			XmlElement newLabel = outxml.CreateElement(LabelName);
			// Labels missing from the source file get an empty element rather than being left out,
			// so Localize8 always has one element per known label.
			if(locals[LabelName] != null)
				newLabel.InnerText = locals[LabelName];
			else
				newLabel.InnerText = "";

			textstring.AppendChild(newLabel);
		}
		outxml.AppendChild(configset);

		locname = DataProcessorsBase._staticWorkingDir + "Localize8.xml";
		writer = new XmlTextWriter(locname, System.Text.Encoding.UTF8);
		writer.Formatting = Formatting.Indented;
		writer.WriteStartDocument();

		outxml.Save(writer);
		writer.Close();

		locname = DataProcessorsBase._staticWorkingDir + "Localize9.xml";
		FileStream aFile = new FileStream(locname, FileMode.Create, FileAccess.Write); 
		StreamWriter sw = new StreamWriter(aFile); 
		sw.Write("<?xml version=\"1.0\" encoding=\"utf-8\" ?>\r\n");
		sw.Write("<appsetting>\r\n");
		sw.Write("\r\n");
		sw.Write("<TEXTSTRING>\r\n");

		foreach (object label in ConstLabel.LabelNameList) {
			string LabelName = label.ToString().ToUpper();
			string defaulttext = ConstLabel.LabelNameList[LabelName].ToString();

			sw.Write("\t<");
			sw.Write(LabelName);
			sw.Write(">");
			// Values are written verbatim, not XML-escaped, so a text containing < or & reaches
			// Localize9 as is.
			sw.Write(locals[LabelName]);
			sw.Write("</");
			sw.Write(LabelName);
			sw.Write(">\r\n");
		}

		sw.Write("</TEXTSTRING>\r\n");
		sw.Write("\r\n");
		sw.Write("</appsetting>\r\n");

		sw.Flush();
		sw.Close();
		aFile.Close();
	} catch (Exception e) {
		DumpError(e);
    } finally {
    	if(reader != null)
			reader.Close();
    }
}
    

	/// <summary>
	/// Reverses the placeholder encoding used for SourceName: "list.aspx|1id=5|2p=2" becomes
	/// "list.aspx?id=5&amp;p=2".
	/// </summary>
	public string SourceDecoding() {
		return SourceName.Replace("|1", "?").Replace("|2", "&");
	}

	public void CreateInputItem(TableBuilder OutputTable, string tablename, string ctrlname) {
		CreateInputItem(OutputTable, tablename, ctrlname, 0);
	}

	/// <summary>
	/// Renders a labelled text field for a control defined for the table; an unknown control name
	/// still gets a field, labelled by its raw name and sized 10, instead of failing. A span of 0
	/// is what the three-argument overload passes.
	/// </summary>
	public void CreateInputItem(TableBuilder OutputTable, string tablename, string ctrlname, int span) {
		InputControl inputControl = CurrentCtrlList.GetInputControl(tablename, ctrlname);
		if(inputControl == null) {
			OutputTable.BuildTableItem(ctrlname, span, TextField(ctrlname, 10));
			return;
		}
		OutputTable.BuildTableItem(inputControl.m_Text, span, TextField(inputControl.m_Name, (int)inputControl.m_Length));
	}



	/// <summary>
	/// True for administrators, or when the record being edited has the current user's own id as
	/// its RecordID.
	/// </summary>
	public virtual bool CanEditProtectedItem() {
		if(IsAdmin() || m_CurrentUser.m_USERID == RecordID)
			return true;
		return false;
	}

	public void ReCreateCurrentSQLTables() {
		ReCreateCurrentSQLTables(m_CurrentPageProperties.m_TableName);
	}

	/// <summary>
	/// Does nothing when the table has no module definition or the module is not flagged to create
	/// tables.
	/// </summary>
	public void ReCreateCurrentSQLTables(string tablename) {
		GMSModule moduledef = CurrentCtrlList[tablename];
		if(moduledef != null && moduledef.m_CreateTable) {
			ReCreateSQLTables(moduledef);
		}
	}

	/// <summary>
	/// Rebuilds every module in the current control list that is flagged m_CreateTable, one after
	/// another; a failure in one is reported by DumpError inside the per-module call and does not
	/// stop the rest.
	/// </summary>
	public void ReCreateSQLTables() {
		GMSModule moduledef;
		for(int i = 0; i < CurrentCtrlList.Count; i ++) {
			moduledef = CurrentCtrlList[i];
			if(moduledef.m_CreateTable) {
				ReCreateSQLTables(moduledef);
			}
		}
	}

	/// <summary>
	/// Rebuilds one table to match its control definitions while keeping its rows. A single T-SQL
	/// script creates dbo.Tmp_&lt;table&gt;, copies the old rows in with their RecordID values,
	/// drops the old table, renames Tmp_ to the real name, then adds the clustered primary key and
	/// any requested indexes. Columns are collected from every module whose controls name this
	/// table in m_InTable, not only from the module passed in. The script is written to a file and
	/// then run; any error is passed to DumpError.
	/// </summary>
	public void ReCreateSQLTables(GMSModule theCtrlItemList) {
		if(!theCtrlItemList.m_CreateTable)
			return;

		BzObject myhandle = new BzObject(this);

		try {
			GMSModule tablecolumns = new GMSModule(theCtrlItemList.m_TableName, theCtrlItemList.m_ModuleID);
			for(int mi = 0; mi < CurrentCtrlList.Count; mi ++) {
				GMSModule ctrolist = CurrentCtrlList[mi];

				for(int ci = 0; ci < ctrolist.Count; ci ++) {
					InputControl ictrl = ctrolist[ci];
					if(ictrl.m_InTable != theCtrlItemList.m_TableName)
						continue;

					tablecolumns.Add(ictrl.m_Name, ictrl);
				}
			}

			// Lists the table's existing non-computed columns, so the copy step names only columns
			// that already exist in the old table; newly defined columns start out NULL in the
			// copied rows.
			NameValueCollection syscolumnnames = new NameValueCollection();
			StringBuilder sqlbuilder = new StringBuilder();
			sqlbuilder.Append("select name from syscolumns where iscomputed=0 and id=(select id from sysobjects where name='");
			// Doubling single quotes keeps a quote in the table name from ending the SQL string
			// literal; a null name becomes an empty string.
			sqlbuilder.Append((theCtrlItemList.m_TableName ?? "").Replace("'", "''"));
			sqlbuilder.Append("')");
			myhandle.OpenQuery(sqlbuilder.ToString(), 0);
			while(myhandle.HasNext(5000)) {
				syscolumnnames.Add(myhandle.ValueString("name"), "1");
				myhandle.MoveNext();
			}
			myhandle.CloseQuery();

			// Example: with data items Name and Phone, where only Name exists in the old table,
			// the list is "RecordID, Name,createtime".
			StringBuilder columnLister = new StringBuilder("RecordID, ");
			for(int ci = 0; ci < tablecolumns.Count; ci ++) {
				InputControl ictrl = tablecolumns[ci];
				if(ictrl.IsDataItem && syscolumnnames[ictrl.m_Name] != null) {
					columnLister.Append(ictrl.m_Name);
					columnLister.Append(",");
				}
			}
			columnLister.Append("createtime");

			sqlbuilder = new StringBuilder();
			// These SET options are committed in their own transaction before the rebuild
			// transaction starts.
			sqlbuilder.Append("BEGIN TRANSACTION \r\n");
			sqlbuilder.Append("SET QUOTED_IDENTIFIER ON \r\n");
			sqlbuilder.Append("SET ARITHABORT ON \r\n");
			sqlbuilder.Append("SET NUMERIC_ROUNDABORT OFF \r\n");
			sqlbuilder.Append("SET CONCAT_NULL_YIELDS_NULL ON \r\n");
			sqlbuilder.Append("SET ANSI_NULLS ON \r\n");
			sqlbuilder.Append("SET ANSI_PADDING ON \r\n");
			sqlbuilder.Append("SET ANSI_WARNINGS ON \r\n");
			sqlbuilder.Append("COMMIT \r\n");
			sqlbuilder.Append("BEGIN TRANSACTION \r\n");
			sqlbuilder.Append("CREATE TABLE dbo.Tmp_");
			sqlbuilder.Append(tablecolumns.m_TableName);
			sqlbuilder.Append("\r\n");
			sqlbuilder.Append("( \r\n");
			// RecordID is always the identity column; the IDENTITY_INSERT switch further down lets
			// the copied rows keep their old ids instead of being renumbered.
			sqlbuilder.Append("\tRecordID int NOT NULL IDENTITY (1, 1), \r\n");
			for(int ci = 0; ci < tablecolumns.Count; ci ++) {
				InputControl ictrl = tablecolumns[ci];
				// Sub-table controls and non-data controls get no column.
				if(ictrl.m_ItemType == CTRLITEMTYPE.SUBTABLE)
					continue;

				if(!ictrl.IsDataItem)
					continue;

				sqlbuilder.Append("\t");
				sqlbuilder.Append(ictrl.m_Name);
				sqlbuilder.Append("\t");
				sqlbuilder.Append(ictrl.GetSQLDataType());
				// Controls flagged as primary are declared NOT NULL, which the clustered primary
				// key added after the rename relies on.
				if(ictrl.IsOptionOn(ActiveUserList.INPUTOPTION_PRIMARY)) {
					sqlbuilder.Append(" NOT");
				}
				sqlbuilder.Append(" NULL, \r\n");
			}
			sqlbuilder.Append("\tCreateTime datetime NULL \r\n");
			sqlbuilder.Append(")  ON [PRIMARY] \r\n");

			sqlbuilder.Append(" \r\n");
			// The copy and the drop only run if the old table exists as a user table; the rename
			// and key creation after END run in both cases, so a first-time build just renames the
			// fresh Tmp_ table.
			sqlbuilder.Append("if exists (select * from dbo.sysobjects where id = object_id(N'[");
			sqlbuilder.Append(tablecolumns.m_TableName);
			sqlbuilder.Append("]') and OBJECTPROPERTY(id, N'IsUserTable') = 1)\r\n");
			sqlbuilder.Append("BEGIN\r\n");
			
			sqlbuilder.Append("SET IDENTITY_INSERT dbo.Tmp_");
			sqlbuilder.Append(tablecolumns.m_TableName);
			sqlbuilder.Append(" ON \r\n");
			sqlbuilder.Append(" \r\n");

			sqlbuilder.Append("IF EXISTS(SELECT * FROM dbo.");
			sqlbuilder.Append(tablecolumns.m_TableName);
			sqlbuilder.Append(") \r\n");
			// Wrapping the copy in EXEC keeps the INSERT ... SELECT from being compiled with the
			// rest of the batch, and only runs it when the old table has rows.
			sqlbuilder.Append("	 EXEC('INSERT INTO dbo.Tmp_");
			sqlbuilder.Append(tablecolumns.m_TableName);
			sqlbuilder.Append(" (");
			sqlbuilder.Append(columnLister.ToString());
			sqlbuilder.Append(") \r\n");
			sqlbuilder.Append("		SELECT ");
			sqlbuilder.Append(columnLister.ToString());
			sqlbuilder.Append(" FROM dbo.");
			sqlbuilder.Append(tablecolumns.m_TableName);
			sqlbuilder.Append(" (HOLDLOCK TABLOCKX)') \r\n");
			sqlbuilder.Append(" \r\n");

			sqlbuilder.Append("SET IDENTITY_INSERT dbo.Tmp_");
			sqlbuilder.Append(tablecolumns.m_TableName);
			sqlbuilder.Append(" OFF \r\n");
			sqlbuilder.Append(" \r\n");

			sqlbuilder.Append("DROP TABLE dbo.");
			sqlbuilder.Append(tablecolumns.m_TableName);
			sqlbuilder.Append(" \r\n");
			sqlbuilder.Append(" \r\n");

			sqlbuilder.Append("END\r\n");

			sqlbuilder.Append("EXECUTE sp_rename N'dbo.Tmp_");
			sqlbuilder.Append(tablecolumns.m_TableName);
			sqlbuilder.Append("', N'");
			sqlbuilder.Append(tablecolumns.m_TableName);
			sqlbuilder.Append("', 'OBJECT' \r\n");
			sqlbuilder.Append(" \r\n");
			sqlbuilder.Append("ALTER TABLE dbo.");
			sqlbuilder.Append(tablecolumns.m_TableName);
			sqlbuilder.Append(" ADD CONSTRAINT \r\n");
			sqlbuilder.Append("	PK_");
			sqlbuilder.Append(tablecolumns.m_TableName);
			sqlbuilder.Append(" PRIMARY KEY CLUSTERED  \r\n");
			sqlbuilder.Append("( \r\n");
			sqlbuilder.Append("	");
			// The key column is whatever name tablecolumns.m_Primary holds; this method never sets
			// it.
			sqlbuilder.Append(tablecolumns.m_Primary);
			sqlbuilder.Append("\r\n");
			sqlbuilder.Append(") ON [PRIMARY] \r\n");
			sqlbuilder.Append(" \r\n");
			for(int ci = 0; ci < tablecolumns.Count; ci ++) {
				InputControl ictrl = tablecolumns[ci];
				// Each control with the INDEX option gets a single-column nonclustered index named
				// IX_<table>_<column>; the UNIQUE option currently adds nothing.
				if(ictrl.IsOptionOn(ActiveUserList.INPUTOPTION_INDEX)) {
					sqlbuilder.Append("CREATE NONCLUSTERED INDEX IX_");
					sqlbuilder.Append(tablecolumns.m_TableName);
					sqlbuilder.Append("_");
					sqlbuilder.Append(ictrl.m_Name);
					sqlbuilder.Append(" ON dbo.");
					sqlbuilder.Append(tablecolumns.m_TableName);
					sqlbuilder.Append("( \r\n");
					sqlbuilder.Append("	");
					sqlbuilder.Append(ictrl.m_Name);
					sqlbuilder.Append("\r\n");
					sqlbuilder.Append(") ON [PRIMARY] \r\n");
					sqlbuilder.Append(" \r\n");
				} else if(ictrl.IsOptionOn(ActiveUserList.INPUTOPTION_UNIQUE)) {
				}
			}
			sqlbuilder.Append(" \r\n");
			sqlbuilder.Append("COMMIT \r\n");

			FileStream aFile = new FileStream("e:\\temp\\test.sql", FileMode.Create, FileAccess.Write); 
			StreamWriter sw = new StreamWriter(aFile, System.Text.Encoding.UTF8); 
			sw.Write(sqlbuilder.ToString());
			sw.Flush();
			sw.Close();
			aFile.Close();

			myhandle.DirectExecute(sqlbuilder.ToString());

		} catch (Exception e) {
			DumpError(e);
		}
	}

	/// <summary>
	/// The GetObject*Value helpers convert loosely typed values such as data-row cells; null input
	/// or a failed conversion returns the type's fallback (false, 0, FormDataList.INVALIDDATETIME,
	/// "") instead of throwing.
	/// </summary>
	public static bool GetObjectBooleanValue(object obj) {
		try{
			if(obj != null)
				return Convert.ToBoolean(obj);
		} catch (Exception) {
		}
		return false;
	}

	public static int GetObjectIntegerValue(object obj) {
		try{
			if(obj != null)
				return Convert.ToInt32(obj);
		} catch (Exception) {
		}
		return 0;
	}

	public static DateTime GetObjectDateTimeValue(object obj) {
		try{
			if(obj != null)
				return Convert.ToDateTime(obj);
		} catch (Exception) {
		}
		return FormDataList.INVALIDDATETIME;
	}

	/// <summary>
	/// Parses a string under a named culture, for example "31/12/2020" with "fr-FR"; an unknown
	/// culture name, a non-string value or an unparsable date all give INVALIDDATETIME.
	/// </summary>
	public static DateTime GetObjectDateTimeValue(object dateString, string culture) {
		try{
			CultureInfo cinfo = CultureInfo.CreateSpecificCulture(culture);
			return DateTime.Parse((string)dateString, (IFormatProvider)cinfo);
		} catch (Exception) {
		}
		return FormDataList.INVALIDDATETIME;
	}

	public static string GetObjectStringValue(object obj) {
		try{
			// Convert.ToString returns an empty string for null, so null input also yields "".
			return Convert.ToString(obj).Trim();
		} catch (Exception) {
		}
		return "";
	}

	public static double GetObjectFloatValue(object obj) {
		try{
			return Convert.ToDouble(obj);
		} catch (Exception) {
		}
		return 0;
	}

	public static decimal GetObjectDecimalValue(object obj) {
		try{
			return Convert.ToDecimal(obj);
		} catch (Exception) {
		}
		return 0;
	}

	/// <summary>
	/// Copies XML child text into the target's public properties by matching each property name to
	/// a child element name. String, int, short, decimal and DateTime values go through the
	/// tolerant converters above; bool is true only for "true" in any case. A property of any other
	/// type whose node has children is filled recursively from its current value, so that object
	/// must already exist. An exception stops the properties at that level, but property values
	/// already set stay set.
	/// </summary>
	public static void FillObjectProperties(XmlNode mainnode, object target) {
		try {
			PropertyInfo[] pis = target.GetType().GetProperties();
			foreach(PropertyInfo pi in pis) {
				XmlNode node = mainnode.SelectSingleNode(pi.Name);
				if(node == null)
					continue;

				Object nodevaue = node.InnerText;
				if(pi.PropertyType == typeof(String)) 
					pi.SetValue(target, nodevaue, null);
				else if(pi.PropertyType == typeof(int)) 
					pi.SetValue(target, GetObjectIntegerValue(nodevaue), null);		
				else if(pi.PropertyType == typeof(short)) 
					pi.SetValue(target, (short)GetObjectIntegerValue(nodevaue), null);		
				else if(pi.PropertyType == typeof(decimal)) 
					pi.SetValue(target, GetObjectDecimalValue(nodevaue), null);		
				else if(pi.PropertyType == typeof(DateTime)) 
					pi.SetValue(target, GetObjectDateTimeValue(nodevaue), null);		
				else if(pi.PropertyType == typeof(bool)) {
					if(nodevaue.ToString().ToLower() == "true")
						pi.SetValue(target, true, null);
					else
						pi.SetValue(target, false, null);
				} else if(node.ChildNodes.Count > 0) {
					Object productobj = pi.GetValue(target, null);
					FillObjectProperties(node, productobj);
				}
			}
		} catch (Exception) {
		}
	}


	/// <summary>
	/// AppSettings returns null for a missing key, which gives defval.
	/// </summary>
	public static string GetConfiguration(string nmae, string defval) {
		try{
			object confobj = ConfigurationManager.AppSettings[nmae];
			if(confobj == null)
				return defval;
			return confobj.ToString();
		} catch (Exception) {
		}
		return defval;
    }

	/// <summary>
	/// A value that does not convert to an int, such as "abc", also gives defval.
	/// </summary>
	public static int GetConfigurationInteger(string nmae, int defval) {
		try{
			object confobj = ConfigurationManager.AppSettings[nmae];
			if(confobj == null)
				return defval;
			return Convert.ToInt32(confobj);
		} catch (Exception) {
		}
		return defval;
	}

	public static bool GetConfigurationOnorOff(string nmae, bool defval) {
		try{
			// For a missing key ToString throws on null, and the catch returns defval; otherwise
			// only "on" in any case is true and any other non-empty value is false.
			string confobj = ConfigurationManager.AppSettings[nmae].ToString();
			if(confobj == null || confobj.Length == 0)
				return defval;
			if(confobj.ToLower() == "on")
				return true;
			return false;
		} catch (Exception) {
		}
		return defval;
	}

	/// <summary>
	/// Upper-cases the first character and each character that follows whitespace, lower-cases the
	/// rest: "hELLO wORLD" becomes "Hello World", while "o'neil" becomes "O'neil" because the
	/// apostrophe is not whitespace.
	/// </summary>
	public static string CapitalizeWords (string value) {
		if (value == null)  {
			throw new ArgumentNullException("value");
		}

		if (value.Length == 0) {
			return value;
		}

		StringBuilder result = new StringBuilder (value);

		result [0] = char.ToUpper (result [0]);

		for (int i = 1; i < result.Length; ++i) {
			if (char.IsWhiteSpace (result [i - 1])) {
				result [i] = char.ToUpper (result [i]);
			} else {
				result [i] = char.ToLower (result [i]);
			}
		}

		return result.ToString ();
	}

	/// <summary>
	/// Loads XML text into a DataSet with inferred tables; on a parse error the DataSet is returned
	/// with whatever was read so far, possibly empty.
	/// </summary>
	public static DataSet GetXMLDataSet(string xmltext) {
		DataSet theresult = new DataSet();
		try {
			XmlTextReader tr = new XmlTextReader(new StringReader(xmltext));
			tr.XmlResolver = null;
			theresult.ReadXml(tr);
		} catch (Exception) {
		}
		return theresult;
    }

    /// <summary>
    /// The Retrieve*Value helpers read one named column from the first row of the first table; no
    /// table, no row or a missing column gives the fallback.
    /// </summary>
    public static string RetrieveStringValue(DataSet theresult, string ElementName) {
		try {
			if(theresult.Tables.Count == 0)
				return "";

			DataTable datatable = theresult.Tables[0];
			if(datatable.Rows.Count == 0)
				return "";

			return GetObjectStringValue(datatable.Rows[0][ElementName]);
		} catch (Exception) {
		}
		return "";
    }

    public static int RetrieveIntegerValue(DataSet theresult, string ElementName) {
		try {
			if(theresult.Tables.Count == 0)
				return 0;

			DataTable datatable = theresult.Tables[0];
			if(datatable.Rows.Count == 0)
				return 0;

			return GetObjectIntegerValue(datatable.Rows[0][ElementName]);
		} catch (Exception) {
		}
		return 0;
    }

    public static decimal RetrieveDecimalValue(DataSet theresult, string ElementName) {
		try {
			if(theresult.Tables.Count == 0)
				return (decimal)0.0;

			DataTable datatable = theresult.Tables[0];
			if(datatable.Rows.Count == 0)
				return (decimal)0.0;

			return GetObjectDecimalValue(datatable.Rows[0][ElementName]);
		} catch (Exception) {
		}
		return (decimal)0.0;
    }

    /// <summary>
    /// These fallbacks come from parsing "1900", while a cell that fails to convert gives
    /// GetObjectDateTimeValue's INVALIDDATETIME, so the two failure cases return different dates.
    /// </summary>
    public static DateTime RetrieveDateTimeValue(DataSet theresult, string ElementName) {
		try {
			if(theresult.Tables.Count == 0)
				return DateTime.Parse("1900");

			DataTable datatable = theresult.Tables[0];
			if(datatable.Rows.Count == 0)
				return DateTime.Parse("1900");

			return GetObjectDateTimeValue(datatable.Rows[0][ElementName]);
		} catch (Exception) {
		}
		return DateTime.Parse("1900");
    }

	/// <summary>
	/// Extracts an attribute value by narrowing with three regexes: the first &lt;strName ...&gt;
	/// tag, then strAttributeName="value", then the quoted value with its quotes stripped. Only
	/// letters and digits are matched as a value, so &lt;img id="a1b2"&gt; with id gives "a1b2",
	/// but a value with spaces or dashes gives "". Match never returns null; a failed match yields
	/// an empty string, which makes each later stage match nothing and the result "".
	/// </summary>
	public static string RetrieveXMLAttributeValue(string strXML, string strName, string strAttributeName, int start) {
		try {
			if(strXML == null || strXML.Length == 0)
				return "";

			Regex r = new Regex("<" + strName + "\\s*.*>"); 
			Match m = r.Match(strXML);
			if(m == null)
				return "";
			strXML = m.ToString();
			
			r = new Regex(strAttributeName + "\\s*=\\s*(\"|')[A-Z0-9a-z]*(\"|')"); 
			m = r.Match(strXML);
			if(m == null)
				return "";
			strXML = m.ToString();

			r = new Regex("(\"|')[A-Z0-9a-z]*(\"|')"); 
			m = r.Match(strXML);
			if(m == null)
				return "";

			strXML = m.ToString();
			strXML = strXML.Replace("\"", "");
			strXML = strXML.Replace("'", "");
			return strXML;
		} catch (Exception) {
		}
		return "";
	}
		
	/// <summary>
	/// Writes a span with the given id around the content so client script can find and replace it;
	/// null content gives an empty span.
	/// </summary>
	public void ShowAJAXPlaceHolder(string contentid, string content) {
		OutputAjaxCommonStyle();
		Response.Write("<span id=\"" + contentid + "\">");
		if(content != null)
			Response.Write(content);
		Response.Write("</span>");
	}

	public virtual void OutputAjaxCommonStyle() {
	}

	public virtual string GetPageInfoString() {
		return "";
	}

  /// <summary>
  /// Produces the next name in a numbered image series. The extension is cut from the first dot; a
  /// name with no dash after its first character gets "-1" appended, otherwise its trailing digits
  /// are incremented. Examples: "photo.jpg" gives "photo-1", "photo-3.jpg" gives "photo-4", and
  /// "photo-a" gives "" because no digits end the name.
  /// </summary>
  public static string GetNextSerialImageSerial(string imgname) {
	// remove other extension
	int extpos = imgname.IndexOf(".");
	if(extpos > 0) {
		imgname = imgname.Substring(0,extpos);
	}
	int startserialpos = imgname.IndexOf("-");
	if(startserialpos < 1) {
		return imgname = imgname + "-1";
	}
	return GetNextSerialString(imgname);
  }


  /// <summary>
  /// Returns str up to the first digit plus `length` more characters: "AB12345" with length 2 gives
  /// "AB12". A string no longer than `length` gives "", and one whose cut point reaches the end is
  /// returned whole.
  /// </summary>
  public static string GetSerialStringPrefix(string str, int length) {
	if(str == null || str.Length == 0 || str.Length <= length)
		return "";

	int strindex = 0;
	for(; strindex < str.Length; strindex ++) {
		// find the first digit
		if(char.IsDigit(str[strindex]))
			break;
	}

	// search the prefix position
	strindex += length;
	if(strindex >= str.Length)
		return str;

	return str.Substring(0,strindex);
  }

  /// <summary>
  /// Pads the trailing digit run with zeros so the whole string reaches `length`: "AB7" with length
  /// 5 has digits starting at index 2, leaving 3 places, so 7 becomes "007" and the result is
  /// "AB007". A longer string keeps its existing digit width, and a string that does not end in
  /// digits gives "".
  /// </summary>
  public static string CheckSerialStringLegth(string str, int length) {
	if(str == null || str.Length == 0)
		return "";

	if(str.Length == length)
		return str;

	int strindex = str.Length - 1;
	for(; strindex >= 0; strindex --) {
		// find the last digit
		if(!char.IsDigit(str[strindex]))
			break;
	}
	// adjust the location
	strindex ++;

	// no digit at the end of the string
	int digitlength = str.Length - strindex;
	if(digitlength == 0)
		return "";

	// find the new length of the new
	length -= strindex;
	if(length > digitlength)
		digitlength = length;

	ulong curserial = ConvertToInt64(str.Substring(strindex));
	
	string newserial = "";
	if(strindex > 0)
		newserial = str.Substring(0, strindex);
	
	newserial += curserial.ToString("D" + digitlength.ToString());
	return newserial;
  }


  /// <summary>
  /// Adds one to the trailing number and keeps the prefix and at least the old digit width:
  /// "INV0099" gives "INV0100" and "INV99" gives "INV100", because the D format only sets a minimum
  /// width. Trailing spaces are trimmed first; a string without trailing digits gives "".
  /// </summary>
  public static string GetNextSerialString(string str) {
	str = str.TrimEnd();
	if(str == null || str.Length == 0)
		return "";

	int strindex = str.Length - 1;
	for(; strindex >= 0; strindex --) {
		// find the last digit
		if(!char.IsDigit(str[strindex]))
			break;
	}
	// adjust the location
	strindex ++;

	// no digit at the end of the string
	int digitlength = str.Length - strindex;
	if(digitlength == 0)
		return "";
		
	ulong curserial = 1 + ConvertToInt64(str.Substring(strindex));
	
	string newserial = "";
	if(strindex > 0)
		newserial = str.Substring(0, strindex);
	
	newserial += curserial.ToString("D" + digitlength.ToString());
	return newserial;
  }

	/// <summary>
	/// True when setting and flage share at least one bit that leaves a positive result.
	/// </summary>
	public static bool IsFlageSet(int setting, int flage) {
		if((setting & flage) > 0) 
			return true;
		return false;
	}

	public static bool IsNotEmpty(string obj) {
		if(obj == null || obj.Length == 0) 
			return false;
		return true;
	}

	/// <summary>
	/// Follows a dotted property path by reflection, for example "Customer.Address.City", and
	/// returns the last property's value as an object of its own type. A missing property or a null
	/// value anywhere along the path gives "", as does any exception.
	/// </summary>
	public static object GetObjectPropertyValue(object theObj, string name) {
		string defvalue = "";
		try {
			object valueobj;
			string [] proparray = name.Split(new char[] {'.'});
			for(int i = 0; i < proparray.Length; i ++) {
				string property = proparray[i];
				Type curtype = theObj.GetType();
				PropertyInfo[] infos = curtype.GetProperties();
		        PropertyInfo pi = curtype.GetProperty(property);
		    	if(pi == null) {
					return "";
				}
				
				valueobj = pi.GetValue(theObj, null);
	            if(valueobj == null) {
					return "";
				}

				if(i == proparray.Length - 1) 
					return valueobj;

				theObj = valueobj;
			}
		} catch (Exception) {
		}
		return defvalue;
	}

	public string GetLinkSignature() {
		return m_CurrentUser.GetLinkSignature();
	}

	public  virtual bool HasImage(int type, int imageid) {
		return false;
	}


	/// <summary>
	/// Gives the raw request path with its query string, or "" when there is no current HTTP
	/// request.
	/// </summary>
	public static string CurrentURL {
	get {
		try{
			if(HttpContext.Current == null)
				return "";
			return System.Web.HttpContext.Current.Request.RawUrl;
		} catch (Exception) {
		}
		return "";
	}
	}




	/// <summary>
	/// Reads the whole request body, decodes it as UTF-8, logs it with the screen name, and returns
	/// it; on an error the exception is logged and "" is returned.
	/// </summary>
	public string WeChatPostInput() {
		try {
			System.IO.Stream inputstr = Request.InputStream;
			byte[] postBytes = new byte[inputstr.Length];
			inputstr.Read(postBytes, 0, (int)inputstr.Length); 
			string inputdata = System.Text.Encoding.UTF8.GetString(postBytes);
			Utils.WechatActivityLog("{0} PostInput:{1}", ScreenName, Utils.FormatXML(inputdata));
			return inputdata;
		} catch (Exception e) {
			Utils.WechatActivityLog(e);
		}
		return "";
	}



	virtual public void DoPageCount() {
		m_CurrentUser.m_PagesCount ++;
		m_TotalPagesCount ++;

		// The logged-in page counter only counts logged-in sessions that have no Terminal and
		// whose user is not in group 1002.
		if(m_CurrentUser.m_Login && m_WebUserSession.Terminal == null && m_CurrentUser.GroupID != 1002) {
			m_LoginUserPagesCount ++;
		}
	}



	/// <summary>
	/// Takes the upload parameters from the request's command values and renders the generic
	/// file-upload form with a fixed title.
	/// </summary>
	public void ShowFileUploadForm() {
	  string strTitle = "文件上传";
	  string UploadId = CommandString("UploadId");
	  string ImageType = CommandString("ImageType");
	  string ImageKey = CommandString("ImageKey");
	  string TargetName = CommandString("FileName");

	  ShowFileUploadForm(strTitle, UploadId, ImageType, ImageKey, TargetName);
	}

	/// <summary>
	/// Renders a multipart form that posts to upload.aspx for the current job. Hidden fields carry
	/// the page-state GUID, the calling script name and the caller's target, id, type and key
	/// values, which are attribute-encoded so quotes in them cannot end the value.
	/// </summary>
	public void ShowFileUploadForm(string strTitle, string UploadId, string ImageType, string ImageKey, string TargetName) {
		Response.Write("<table width='98%' class=\"Purple\" border=\"1\" bordercolor=\"#CDCDCD\" cellspacing=0 cellpadding=\"5\">\n");
		Response.Write("<tr><td align='center'>");
		Response.Write("<form method=\"POST\" enctype=\"multipart/form-data\" action=\"upload.aspx?Job=");
		Response.Write(JobName); 
		Response.Write("\" id=form1 name=form1>\n");
		Response.Write("<input type=\"hidden\" name=\"_9state\" value=\"");
		Response.Write(CSLNPageState.PageGUID);
		Response.Write("\">\n");
		Response.Write("<input type=\"hidden\"  name=\"SourceName\" value=\"");
		Response.Write(ScriptName); 
		Response.Write("\">\n");
		Response.Write("<input type=\"hidden\"  name=\"TargetName\" value=\"");
		Response.Write(HttpUtility.HtmlAttributeEncode(TargetName)); 
		Response.Write("\">\n");
		Response.Write("<input type=\"hidden\"  name=\"UploadId\"   value=\"");
		Response.Write(HttpUtility.HtmlAttributeEncode(UploadId)); 
		Response.Write("\">\n");
		Response.Write("<input type=\"hidden\"  name=\"ImageType\"  value=\"");
		Response.Write(HttpUtility.HtmlAttributeEncode(ImageType)); 
		Response.Write("\">\n");
		Response.Write("<input type=\"hidden\"  name=\"ImageKey\"   value=\"");
		Response.Write(HttpUtility.HtmlAttributeEncode(ImageKey));
		Response.Write("\">\n");

		Response.Write("<table width=\"100%\">\n");
		Response.Write("<tr><th bgcolor=\"#dcdcdc\" colspan=\"3\" align='center'>\n");
		Response.Write(strTitle);
		Response.Write("</th></tr>\n");

		Response.Write("<tr><td height=50 >File&nbsp;:&nbsp;&nbsp;</TD><TD colspan=2><input name=\"File\" type=\"file\" size=90></TD></TR>\n");

		Response.Write("<tr><td align='center'>&nbsp;");
		Response.Write("<td>");
		// ImageType is converted to an int before it goes into the javascript call, so the script
		// gets only a number, or an empty argument list when no type was given.
		string imageTypeArg = IsNotEmpty(ImageType) ? ConvertToInt32(ImageType).ToString() : "";
		SmallTableButton("javascript:OnStartFileUpload(" + imageTypeArg + ")", ConstLabel.GetLabel(ConstLabel.LABEL.SUBMITFORM), 100);
		Response.Write("</td></tr>\n");
		
		Response.Write("</table>\n");
		Response.Write("</td></tr>\n");
		Response.Write("</table>\n");
		Response.Write("</form>\n");
	}

	/// <summary>
	/// Renders the image-upload form for the current record. ImageKey must have exactly three
	/// dash-separated parts or nothing is rendered; a middle part of 0 is replaced by RecordID, so
	/// "12-0-3" with RecordID 57 becomes "12-57-3" and is stored back into ImageKey.
	/// </summary>
	public virtual void ShowUploadForm() {
	string[] serialarray = ImageKey.Split(new char[] {'-'});
	if(serialarray.Length != 3)
		return;

	if(ConvertToInt32(serialarray[1]) == 0) {
		ImageKey = serialarray[0] + "-" + RecordID.ToString() + "-" + serialarray[2];
	}
		Response.Write("<table width='98%' class=\"Purple\" border=\"1\" bordercolor=\"#CDCDCD\" cellspacing=0 cellpadding=\"5\">\n");
		Response.Write("<tr><td align='center'>");
		Response.Write("<form method=\"POST\" enctype=\"multipart/form-data\" action=\"upload.aspx?Job=");
		Response.Write(JobName); 
		Response.Write("\" id=form1 name=form1>\n");
		Response.Write("<input type=\"hidden\" name=\"_9state\" value=\"");
		Response.Write(CSLNPageState.PageGUID);
		Response.Write("\">\n");
		Response.Write("<input type=\"hidden\"  name=\"SourceName\" value=\"");
		Response.Write(ScriptName); 
		Response.Write("\">\n");
		Response.Write("<input type=\"hidden\"  name=\"TargetName\" value=\"");
		Response.Write(""); 
		Response.Write("\">\n");
		Response.Write("<input type=\"hidden\"  name=\"_9code\"   value=\"");
		// _9code joins the menu ids: second and first as two decimal digits each, then left as two
		// hex digits, so 3, 7 and 26 give "03071A".
		Response.Write(m_CurrentUser.m_SecondMenuID.ToString("D2"));
		Response.Write(m_CurrentUser.m_FirstMenuID.ToString("D2"));
		Response.Write(m_CurrentUser.m_LeftMenuID.ToString("X2"));
		Response.Write("\">\n");
		Response.Write("<input type=\"hidden\"  name=\"UploadId\"   value=\""); Response.Write(RecordID); Response.Write("\">\n");
		Response.Write("<input type=\"hidden\"  name=\"ImageType\"  value=\""); Response.Write(405); Response.Write("\">\n");
		Response.Write("<input type=\"hidden\"  name=\"ImageKey\"   value=\""); Response.Write(HttpUtility.HtmlAttributeEncode(ImageKey));Response.Write("\">\n");
		Response.Write("<input type=\"hidden\"  name=\"ModuleID\"   value=\""); Response.Write(CurrentModuleID);Response.Write("\">\n");

		Response.Write("<table width=\"100%\">\n");
		Response.Write("<tr><th bgcolor=\"#dcdcdc\" colspan=\"2\" align='center'>\n");
		Response.Write(ConstLabel.GetLabel(ConstLabel.LABEL.CL_上传图像));
		Response.Write("</th></tr>\n");

		Response.Write("<tr><td height=50 >File</TD><TD><input name=\"File\" type=\"file\" size=90></TD></TR>\n");
		Response.Write("<tr><td align='center' colspan=\"2\">\n");
		Response.Write("<input type=\"button\" value=\"");
		Response.Write(ConstLabel.GetLabel(ConstLabel.LABEL.SUBMITFORM));
		Response.Write("\" onclick=\"javascript:onsubmitUpload()\">\n");
		Response.Write("&nbsp;&nbsp;&nbsp;");
		Response.Write("</td></tr>\n");
		
		Response.Write("</table>\n");
		Response.Write("</td></tr>\n");
		Response.Write("</table>\n");
		Response.Write("</form>\n");
	}

	  /// <summary>
	  /// Removes one image key from the record's comma-separated image list and saves the record.
	  /// For key "12-57-3", RecordID becomes 57 and that record is loaded; the field name is read
	  /// from the XMLSchema row whose recordid is 12. The method returns without saving when the
	  /// key has the wrong shape or is not in the list.
	  /// </summary>
	  public void DeleteRecordImage(string ImageKey) {
		string[] serialarray = ImageKey.Split(new char[] {'-'});
		if(serialarray.Length != 3)
			return;
		
		RecordID = ConvertToInt32(serialarray[1]);
		CurrentWGMSRecord.LoadWGMSRecordModule(DisplayGroup, CurrentModuleData, RecordID);
		int ImageType = ConvertToInt32(serialarray[0]);

		string fieldname = ActiveUserList.m_Application.GetSingleColumnDataString("SELECT name from XMLSchema WHERE recordid=" + ImageType.ToString());
		string imagelist = ValueString(fieldname);
		if(imagelist.IndexOf(ImageKey) < 0) 
			return;
		
		// Removing "12-57-3" from "12-57-1,12-57-3,12-57-4" leaves "12-57-1,,12-57-4", and the
		// next step collapses the double comma; removing the first entry leaves a leading comma,
		// as in ",12-57-4".
		imagelist = imagelist.Replace(ImageKey, "");
		imagelist = imagelist.Replace(",,", ",");
		m_QueryRS.AddItem(fieldname, imagelist);

		CurrentWGMSRecord.SaveWGMSRecordModule(CurrentUserGroup, m_CurrentUser.m_USERID, CurrentModuleData, true, "DeleteImage");
	}


}
} 
