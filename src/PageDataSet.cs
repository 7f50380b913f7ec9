/*
 * Runs the scripting language behind a data-entry form page and keeps one module's item values,
 * inherited from BzObject, together with the module definition, the owning record and the user
 * group. ScriptExecute splits a script into lines: single-line scripts go to RenderingExpression,
 * longer ones to ScriptBase. RenderingExpression resolves names through the GetTokenValue family,
 * then reduces operators and calls one at a time with RenderingExpressionOperators. Calls are
 * dispatched by PraseExpressionFunction to custom functions, to container methods, or to a static
 * table of delegates. The scan methods walk the module's controls, set m_CurrentCtrlItem, run each
 * script and store the result; a counter on m_ProcessHandle limits re-entry.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Security.Cryptography;
using System.Text;
using System.Data.SqlClient;

namespace MelraBex
{
	[Serializable]
	public class PageDataSet : BzObject
	{
		/// <summary>
		/// Module chosen as the data source by SETDATASOURCEMODULE or SetDataSourceModule.
		/// GetDataSourceModuleName and GetDataSourceModuleItemName read it and return an empty
		/// string while it is null.
		/// </summary>
		public GMSModule m_DateSourceControlList = null;

		/// <summary>
		/// Named containers built by scripts. PraseExpressionFunction resolves "Container.FUNC"
		/// calls through this list, and GetTokenValue returns a container when an item name matches
		/// one. The list stays null until SetDataContainer first adds to it, so every reader checks
		/// for null.
		/// </summary>
		public DataContainerList m_PageDataContainer = null;            //容器对象集合
		/// <summary>
		/// Cache of reference data sets. GetReferenceDataSet keys entries by module name, while
		/// GetLastEntryValue keys them by the module ID as text, so both kinds of key share this
		/// one list. It is created lazily by whichever method needs it first.
		/// </summary>
		public RefDataObjectList m_ReferenceData = null;                //参考 Data Set
		/// <summary>
		/// Control whose script is running now, set through SetCurrenWorkingItem. The "VALUE"
		/// token, HIDEITEM and DISABLEITEM without arguments, validation messages, identity and
		/// serial generation and error text all read it. It must be set before running scripts that
		/// use them.
		/// </summary>
		public InputControl m_CurrentCtrlItem = null;

		/// <summary>
		/// Validation errors and warnings for each item, keyed by control name. DataSaveValidation
		/// resets it to null at its start. GetValidationError and GetValidationWarning return null
		/// while it is null.
		/// </summary>
		ObjectIndexContainer<ItemProfile> m_ItemProfileList = null;
		/// <summary>
		/// Forwards to ActiveUserList.m_Application, so every instance shares one application
		/// object. GetCurrentCtrlList and GenerateDictionary use it.
		/// </summary>
		static public ActiveUserList m_Application
		{
			get { return ActiveUserList.m_Application; }
		}

		/// <summary>
		/// Every Identity allocated by GetIdentityData while this data set is alive. OnInsertFailed
		/// releases all of them, and OnInsertSucceeded and CloseQuery update all of them, so the
		/// whole batch follows the outcome of the save.
		/// </summary>
		private IdentityCollection m_AllIdentityList;
	
		/// <summary>
		/// Cleared by SetCurrenWorkingItem each time the working control changes, so a link is
		/// never carried over from one item to the next.
		/// </summary>
		public string m_CurrentLinkURL = null;
		/// <summary>
		/// Display option bits for each item name. AddItemDisplayOption ORs new bits into an
		/// existing entry, and IsItemDisplayOptionOn tests them.
		/// </summary>
		public NameObjectCounter m_ItemOptionsList = null;
		/// <summary>
		/// Script error lines, created lazily by DumpScriptError and rendered as HTML by
		/// GetScriptErrorMessage.
		/// </summary>
		public StringCollection m_ScriptError = null;

		/// <summary>
		/// Writes the container list as XML into the static working directory. The file name holds
		/// a timestamp down to the second, so two calls in the same second write to the same file.
		/// A null list writes nothing, and failures go to DumpError instead of the caller.
		/// </summary>
		public void SerializeDataContainer(DataContainerList List)
		{
			if (List == null)
			{
				return;
			}
			try
			{
				//序列化数据字段
				string fname = DataProcessorsBase._staticWorkingDir + "DataContainer" + DateTime.Now.ToString("MMddHHmmss") + ".xml";
				System.Xml.Serialization.XmlSerializer xmlse = new System.Xml.Serialization.XmlSerializer(typeof(DataContainerList));
				System.IO.TextWriter writer = new System.IO.StreamWriter(fname);
	
				//进行序列化
				xmlse.Serialize(writer, List);
				writer.Close();
			}
			catch (Exception Exp)
			{
				DumpError(Exp);
			}
		}
	
		
		/// <summary>
		/// Backing field for ModuleHasData. Nothing in this class computes it; callers set and read
		/// it through the property.
		/// </summary>
		private bool m_ModuleHasData = false;
		public int m_ParentItemID = 0;
		public int m_ParentRecordID= 0;
		public NameObjectCounter m_ErrorTrackingList = null;
		/// <summary>
		/// Re-entry guard for GetModuleAvailableModuleDataCount. While a count scan runs, another
		/// call to that method returns 0 at once instead of starting a second scan.
		/// </summary>
		public bool m_IsBusy= false;

	      // 与功能使用相关的字段
		public GroupProfile m_UserGroup = null;
		/// <summary>
		/// Owning record. It supplies the person ID, the name of the database table, the online
		/// user list used for queries, and the global item values. Methods that run SQL need it to
		/// be non-null.
		/// </summary>
		public WGMSRecord m_WGMSRecord = null;
		/// <summary>
		/// Definition of the current module. Its controls are what ScanExpressionItem,
		/// ScanPreExpressionItem, DataSaveValidation and UpdateItems iterate.
		/// </summary>
		public GMSModule m_GMSModule = null;
		/// <summary>
		/// Sections added by AddSubModuleData. Its count is used as a position by
		/// GetSubmoduleRenEnterRecordID.
		/// </summary>
		public WGMSRecordSectionList m_SubModuleDataList = null;
		/// <summary>
		/// Stores the module and creates the identity list. CreateExpressionFunctionList fills the
		/// static function table only on the first construction in the process. Because it calls
		/// the virtual RegisterCustomFunctions, the runtime type of that first instance decides
		/// which custom functions every later instance sees.
		/// </summary>
		public PageDataSet(ProcessHandle ph, GMSModule list)
			:base(ph)
		{
			m_GMSModule = list;
			m_AllIdentityList = new IdentityCollection();
			CreateExpressionFunctionList();
		}

		public bool ModuleHasData
		{
			get
			{
				return m_ModuleHasData;
			}
			set
			{
				m_ModuleHasData = value;
			}
		}
	
		/// <summary>
		/// Reloads the module definition only when none is set or its ID differs. Passing the
		/// current ID keeps the existing object.
		/// </summary>
		public void SetCurrectCtrlModule(int moduleid)
		{
			if( m_GMSModule == null || ModuleID != moduleid)
			{
				m_GMSModule = GMSModuleCollection.GetModuleInfoByModuleID(moduleid);
			}
		}
		/// <summary>
		/// Chains to the first constructor and then attaches the record and the user group. Methods
		/// that query the database, look up groups or read global values need this overload.
		/// </summary>
		public PageDataSet(ProcessHandle ph, GMSModule list, WGMSRecord mrecord, GroupProfile pUserGroup)
			: this(ph, list)
		{
			m_UserGroup = pUserGroup;
			m_WGMSRecord = mrecord;
		}

		/// <summary>
		/// ModuleID, ModuleRecordID and ModuleType all read m_GMSModule and return 0 when no module
		/// is set.
		/// </summary>
		public int ModuleID
		{
			get
			{
				if( m_GMSModule != null)
				{
					 return m_GMSModule.m_ModuleID;
				}
				return 0;
			}
		}
		public int ModuleRecordID
		{
			get
			{
				if( m_GMSModule != null)
				{
					 return m_GMSModule.m_RecordID;
				}
				return 0;
			}
		}
		public int ModuleType
		{
			get
			{
				if( m_GMSModule != null)
				{
					 return m_GMSModule.m_Type;
				}
				return 0;
			}
		}
		/// <summary>
		/// Returns INVALIDDATETIME when there is no module or its type is 100 or 101, the same
		/// types IsAutoData tests; otherwise returns this set's CreateTime. GetTokenValue passes it
		/// as the position when index is -1, and RenderingTemplate uses it for dotted names, so
		/// those read the reference record matching this time.
		/// </summary>
		public DateTime ModuleCreateTime
		{
			get
			{
				if( m_GMSModule == null)
				{
					 return FormDataList.INVALIDDATETIME;
				}
				if( m_GMSModule.m_Type == 100
					|| m_GMSModule.m_Type == 101 )
				{
					 return FormDataList.INVALIDDATETIME;
				}
				return ValueDateTime("CreateTime");
			}
		}
		/// <summary>
		/// True for module types 100 and 101. Unlike ModuleCreateTime it does not check m_GMSModule
		/// for null, so a module must be set before it is read.
		/// </summary>
		public bool IsAutoData
		{
			get
			{
				if( m_GMSModule.m_Type == 100
					|| m_GMSModule.m_Type == 101 )
				{
					 return true;
				}
				return false;
			}
		}
	
		/// <summary>
		/// Signature of every built-in script function. The function receives this data set, the
		/// call token, whose m_TokenValue receives the result, and the evaluated parameters.
		/// </summary>
		public delegate void ExpressionFunction(
			PageDataSet theDataSet,
			ExpressionItem theitem,
			CustomExpression theParameterList);

	
		/// <summary>
		/// Static table shared by all instances. Each entry is keyed by the delegate's C# method
		/// name, so the name a script calls is exactly the method name, such as GETYEAR.
		/// CreateExpressionFunctionList sorts it for the lookup in PraseExpressionFunction.
		/// </summary>
		public static SortedObjectList m_ExpressionFunctionList = null;
		/// <summary>
		/// Module name treated as a system alias. GetTokenValue, LoadReferenceDataSet and
		/// GetLastEntryValue give it special handling instead of looking up a module definition.
		/// </summary>
		public static string UserProfileName = "UserProfile";
		/// <summary>
		/// Uses func.Method.Name as the key, so a function added by a subclass must be a method
		/// named exactly as scripts will call it.
		/// </summary>
		public void RegisterFunc(ExpressionFunction func)
		{
			m_ExpressionFunctionList.Add( new SortedObject(func.Method.Name, func));
		}
		/// <summary>
		/// Hook run once while the static table is built, before sorting. A subclass adds its own
		/// delegates here with RegisterFunc.
		/// </summary>
		public virtual void RegisterCustomFunctions()
		{
		}
	
		/// <summary>
		/// Fills the static table once: on later calls the non-null check returns at once.
		/// Built-ins are added first, then RegisterCustomFunctions runs, then the table is sorted,
		/// so custom names are sorted with the rest.
		/// </summary>
		public void CreateExpressionFunctionList()
		{
			if( m_ExpressionFunctionList != null)
			{
				return;
			}
			m_ExpressionFunctionList = new SortedObjectList();
			RegisterFunc(new ExpressionFunction(GETYEARS));
			RegisterFunc(new ExpressionFunction(GETYEAR));
			RegisterFunc(new ExpressionFunction(GETMONTH));
			RegisterFunc(new ExpressionFunction(GETDAY));
			RegisterFunc(new ExpressionFunction(GETDAYOFWEEK));
			RegisterFunc(new ExpressionFunction(GETDAYOFYEAR));
			RegisterFunc(new ExpressionFunction(GETDATETIMEHOUR));
			RegisterFunc(new ExpressionFunction(GETDATETIMEMINUTE));
			RegisterFunc(new ExpressionFunction(GETDATETIMESECOND));
			RegisterFunc(new ExpressionFunction(DATEADDMINUTES));
			RegisterFunc(new ExpressionFunction(ISDATEBETWEEN));
			RegisterFunc(new ExpressionFunction(ISTIMEBETWEEN));
			RegisterFunc(new ExpressionFunction(DATEDIFFERENCE));
			RegisterFunc(new ExpressionFunction(TIMEDIFFERENCE));
			RegisterFunc(new ExpressionFunction(ABSDATEDIFFERENCE));
			RegisterFunc(new ExpressionFunction(ABSTIMEDIFFERENCE));
			RegisterFunc(new ExpressionFunction(SUM));
			RegisterFunc(new ExpressionFunction(GROUPINDEX));
			RegisterFunc(new ExpressionFunction(GETGENDER));
			RegisterFunc(new ExpressionFunction(GETAGE));
			RegisterFunc(new ExpressionFunction(GETBIRTHDATE));
			RegisterFunc(new ExpressionFunction(GETBIRTHDATEC));
			
			RegisterFunc(new ExpressionFunction(AVERAGE));
			RegisterFunc(new ExpressionFunction(GETDATE));
			RegisterFunc(new ExpressionFunction(CREATETIME));
			RegisterFunc(new ExpressionFunction(EXPRE));
			RegisterFunc(new ExpressionFunction(DISPLAY));
			RegisterFunc(new ExpressionFunction(ISEMPTY));
			RegisterFunc(new ExpressionFunction(ISNOTEMPTY));
			RegisterFunc(new ExpressionFunction(CINT));
			RegisterFunc(new ExpressionFunction(CFLOAT));
			RegisterFunc(new ExpressionFunction(MOD));
			RegisterFunc(new ExpressionFunction(CINT));
			RegisterFunc(new ExpressionFunction(POW));
			RegisterFunc(new ExpressionFunction(SQRT));
			RegisterFunc(new ExpressionFunction(SUBSTRING));
			RegisterFunc(new ExpressionFunction(INDEXOF));

			RegisterFunc(new ExpressionFunction(CREATEOBJECT));
			RegisterFunc(new ExpressionFunction(CLEANIDENTITY));
			RegisterFunc(new ExpressionFunction(GETLASTENTRYVALUE));

			RegisterFunc(new ExpressionFunction(GETENVIRONMENTDATA));
			RegisterFunc(new ExpressionFunction(ISADMIN));
			RegisterFunc(new ExpressionFunction(ISMYSELF));
			RegisterFunc(new ExpressionFunction(GETHYBRIDITEMTEXT));
			RegisterFunc(new ExpressionFunction(GETHYBRIDITEMID));
			RegisterFunc(new ExpressionFunction(SETHYPERLINK));
			
			RegisterFunc(new ExpressionFunction(GETMODULERECORDCOUNT));
			RegisterFunc(new ExpressionFunction(ISMODULEEXIST));
			
			RegisterFunc(new ExpressionFunction(ISLASTRECORD));
			RegisterFunc(new ExpressionFunction(ISFIRSTRECORD));
			RegisterFunc(new ExpressionFunction(GETITEMUNIQUEID));
			RegisterFunc(new ExpressionFunction(GETMODULEUNIQUEID));
			
			RegisterFunc(new ExpressionFunction(DISABLEEDITMODE));
			RegisterFunc(new ExpressionFunction(HIDEOPERATIONMENU));
			RegisterFunc(new ExpressionFunction(DISABLEADDNEW));
			
			RegisterFunc(new ExpressionFunction(DISABLEDELETE));
			RegisterFunc(new ExpressionFunction(SETEDITMODE));
			RegisterFunc(new ExpressionFunction(HIDEITEM));
			
			RegisterFunc(new ExpressionFunction(DISABLEITEM));
			RegisterFunc(new ExpressionFunction(SETMESSAGE));
			RegisterFunc(new ExpressionFunction(SETERRORMESSAGE));
			
			RegisterFunc(new ExpressionFunction(ISEDITMODE));
			RegisterFunc(new ExpressionFunction(ISADDNEW));
			RegisterFunc(new ExpressionFunction(GOTOMODULE));
			RegisterFunc(new ExpressionFunction(ISSUCESS));
			RegisterFunc(new ExpressionFunction(GETDATASOURCEMODULE));
			RegisterFunc(new ExpressionFunction(SETDATASOURCEMODULE));
			
			RegisterFunc(new ExpressionFunction(GETFIRSTVALUE));
			RegisterFunc(new ExpressionFunction(GETITEMVALUE));
			RegisterFunc(new ExpressionFunction(GETITEMTEXT));
			RegisterFunc(new ExpressionFunction(GETITEMVALUEID));
			RegisterFunc(new ExpressionFunction(GETITEMVALUETEXT));
			
			RegisterFunc(new ExpressionFunction(GETLASTVALUEID));
			RegisterFunc(new ExpressionFunction(GETLASTVALUE));
			RegisterFunc(new ExpressionFunction(GETPROFILEID));
			
			RegisterFunc(new ExpressionFunction(GETRECORDID));
			RegisterFunc(new ExpressionFunction(SETINPUTERROR));
			RegisterFunc(new ExpressionFunction(SETINPUTWARNING));
			
			RegisterFunc(new ExpressionFunction(UPDATEMODULEDATA));
			RegisterFunc(new ExpressionFunction(SETEDITLABEL));
			RegisterFunc(new ExpressionFunction(SETITEMLABEL));
			
			RegisterFunc(new ExpressionFunction(ADDBUTTON));
			RegisterFunc(new ExpressionFunction(GETSHAREDIMAGE));
			RegisterFunc(new ExpressionFunction(ASSIGNMENT));
			
			RegisterFunc(new ExpressionFunction(GETSYSTEMMODULEDATALIST));
			RegisterFunc(new ExpressionFunction(GETDEPARTMENTNAME));
			RegisterFunc(new ExpressionFunction(GETDICTIONARY));


			RegisterFunc(new ExpressionFunction(GETHOLDINGCOUNT));
			RegisterFunc(new ExpressionFunction(GETBIBCOUNT));
			RegisterFunc(new ExpressionFunction(GETLIBRARYPATRONCOUNT));			
			RegisterFunc(new ExpressionFunction(GETLIBRARYSTUDENTCOUNT));
			RegisterFunc(new ExpressionFunction(GETSUBSCRIBINGSUMMARY));
			RegisterFunc(new ExpressionFunction(GETLIBRARYLOANSUMMARY));

			RegisterCustomFunctions();
			// Sorting comes last so that names added by RegisterCustomFunctions are in order too
			// before any lookup.
			m_ExpressionFunctionList.Sort();
		}
		/// <summary>
		/// Records "参数错误" with the function name in m_ScriptError. It does not touch the token
		/// value, so each caller sets its own fallback result after calling it.
		/// </summary>
		public void IncorrectParameter(ExpressionItem theitem, CustomExpression theParameterList)
		{
			DumpScriptError("参数错误 ({0})", theitem.FuncName);
		}
		/// <summary>
		/// Year of today minus the year of the given date, with no month or day adjustment. A date
		/// later in the current calendar year still counts as a full year. Without a parameter it
		/// logs a parameter error and leaves the value PraseExpressionFunction set beforehand.
		/// </summary>
		static public void GETYEARS(
			PageDataSet theDataSet,
			ExpressionItem theitem,
			CustomExpression theParameterList)
		{
			if( theParameterList.Count > 0)
			{
				DateTime begdt = BzObject.StringToDateTime(theParameterList[0].ToString());
				theitem.m_TokenValue = DateTime.Now.Year - begdt.Year;
			}
			else
			{
				theDataSet.IncorrectParameter(theitem, theParameterList);
			}
		}
		/// <summary>
		/// Year of the parsed date, or of the current date when no parameter is given. GETDAY,
		/// GETMONTH, GETDAYOFYEAR, GETDATETIMEMINUTE and GETDATETIMESECOND follow the same pattern
		/// for their own part of the date.
		/// </summary>
		static public void GETYEAR(
			PageDataSet theDataSet,
			ExpressionItem theitem,
			CustomExpression theParameterList)
		{
			if( theParameterList.Count > 0)
			{
				DateTime begdt = BzObject.StringToDateTime(theParameterList[0].ToString());
				theitem.m_TokenValue = begdt.Year;
			}
			else
			{
				theitem.m_TokenValue = DateTime.Now.Year;
			}
		}
		static public void GETDAY(
			PageDataSet theDataSet,
			ExpressionItem theitem,
			CustomExpression theParameterList)
		{
			if( theParameterList.Count > 0)
			{
				DateTime begdt = BzObject.StringToDateTime(theParameterList[0].ToString());
				theitem.m_TokenValue = begdt.Day;
			}
			else
			{
				theitem.m_TokenValue = DateTime.Now.Day;
			}
		}
		static public void GETMONTH(
			PageDataSet theDataSet,
			ExpressionItem theitem,
			CustomExpression theParameterList)
		{
			if( theParameterList.Count > 0)
			{
				DateTime begdt = BzObject.StringToDateTime(theParameterList[0].ToString());
				theitem.m_TokenValue = begdt.Month;
			}
			else
			{
				theitem.m_TokenValue = DateTime.Now.Month;
			}
		}
		/// <summary>
		/// Stores the DayOfWeek enum value itself, not an integer, so later comparisons see an
		/// enum-typed token.
		/// </summary>
		static public void GETDAYOFWEEK(
			PageDataSet theDataSet,
			ExpressionItem theitem,
			CustomExpression theParameterList)
		{
			if( theParameterList.Count > 0)
			{
				DateTime begdt = BzObject.StringToDateTime(theParameterList[0].ToString());
				theitem.m_TokenValue = begdt.DayOfWeek;
			}
			else
			{
				theitem.m_TokenValue = DateTime.Now.DayOfWeek;
			}
		}
		static public void GETDAYOFYEAR(
			PageDataSet theDataSet,
			ExpressionItem theitem,
			CustomExpression theParameterList)
		{
			if( theParameterList.Count > 0)
			{
				DateTime begdt = BzObject.StringToDateTime(theParameterList[0].ToString());
				theitem.m_TokenValue = begdt.DayOfYear;
			}
			else
			{
				theitem.m_TokenValue = DateTime.Now.DayOfYear;
			}
		}
		static public void GETDATETIMEHOUR(
			PageDataSet theDataSet,
			ExpressionItem theitem,
			CustomExpression theParameterList)
		{
			if( theParameterList.Count > 0)
			{
				DateTime begdt = BzObject.StringToDateTime(theParameterList[0].ToString());
				theitem.m_TokenValue = begdt.Hour;
			}
		}
		static public void GETDATETIMEMINUTE(
			PageDataSet theDataSet,
			ExpressionItem theitem,
			CustomExpression theParameterList)
		{
			if( theParameterList.Count > 0)
			{
				DateTime begdt = BzObject.StringToDateTime(theParameterList[0].ToString());
				theitem.m_TokenValue = begdt.Minute;
			}
			else
			{
				theitem.m_TokenValue = DateTime.Now.Minute;
			}
		}
		static public void GETDATETIMESECOND(
			PageDataSet theDataSet,
			ExpressionItem theitem,
			CustomExpression theParameterList)
		{
			if( theParameterList.Count > 0)
			{
				DateTime begdt = BzObject.StringToDateTime(theParameterList[0].ToString());
				theitem.m_TokenValue = begdt.Second;
			}
			else
			{
				theitem.m_TokenValue = DateTime.Now.Second;
			}
		}
		/// <summary>
		/// Takes exactly a date and a whole number of minutes; a negative count moves the date
		/// back. With any other count it logs an error and returns the current time.
		/// </summary>
		static public void DATEADDMINUTES(
			PageDataSet theDataSet,
			ExpressionItem theitem,
			CustomExpression theParameterList)
		{
			if( theParameterList.Count != 2)
			{
				theDataSet.IncorrectParameter(theitem, theParameterList);
				theitem.m_TokenValue = DateTime.Now;
				return;
			}
			DateTime begdt = BzObject.StringToDateTime(theParameterList[0].ToString());
			begdt = begdt.AddMinutes( theParameterList[1].ToInteger());
			theitem.m_TokenValue = begdt;
		}
		/// <summary>
		/// Inclusive at both ends and compares the full date and time, so a value equal to either
		/// bound is between them. With a parameter count other than three the result is false.
		/// </summary>
		static public void ISDATEBETWEEN(
			PageDataSet theDataSet,
			ExpressionItem theitem,
			CustomExpression theParameterList)
		{
			if( theParameterList.Count != 3)
			{
				theDataSet.IncorrectParameter(theitem, theParameterList);
				theitem.m_TokenValue = false;
				return;
			}
			DateTime curdt = BzObject.StringToDateTime(theParameterList[0].ToString());
			DateTime begdt = BzObject.StringToDateTime(theParameterList[1].ToString());
			DateTime enddt = BzObject.StringToDateTime(theParameterList[2].ToString());
			if( curdt >= begdt && curdt <= enddt)
			{
				theitem.m_TokenValue = true;
			}
			else
			{
				theitem.m_TokenValue = false;
			}
		}
		/// <summary>
		/// Compares times of day when the arguments mix bare times and full date-times. The string
		/// arguments are brought to the same shape before parsing; the result is inclusive at both
		/// ends.
		/// </summary>
		static public void ISTIMEBETWEEN(
			PageDataSet theDataSet,
			ExpressionItem theitem,
			CustomExpression theParameterList)
		{
			if( theParameterList.Count != 3)
			{
				theDataSet.IncorrectParameter(theitem, theParameterList);
				theitem.m_TokenValue = false;
				return;
			}
			string curTimeString = theParameterList[0].ToString();
			string begTimeString = theParameterList[1].ToString();
			string endTimeString = theParameterList[2].ToString();

			string[] cur_tm = curTimeString.Split(new char[]{' '});
			string[] beg_tm = begTimeString.Split(new char[]{' '});
			string[] end_tm = endTimeString.Split(new char[]{' '});

			// A bare current time, one with a colon and no '-' or '/', is given the date part of
			// the start argument when that argument has a date, so that both sides are then full
			// date-times.
			if( curTimeString.IndexOf(":") > 0
				&& curTimeString.IndexOf("-") < 0
				&& curTimeString.IndexOf("/") < 0
				&& beg_tm.Length > 1)
			{
				 curTimeString = beg_tm[0] + " " + curTimeString;
			}
			// When start and end are bare times but the current value has a date, only its time
			// part is kept, so all three strings are then time-only.
			if( beg_tm.Length == 1
				&& end_tm.Length == 1
				&& cur_tm.Length > 1)
			{
				curTimeString = cur_tm[1];
			}

			DateTime begdt = BzObject.StringToDateTime(theParameterList[1].ToString());
			DateTime enddt = BzObject.StringToDateTime(theParameterList[2].ToString());
			
			DateTime curdt;
			// When the start falls at hour 0 minute 0, as a date-only start does, the original
			// current value is parsed unchanged and the string adjustments above are ignored.
			if( begdt.Hour == 0 && begdt.Minute == 0)
			{
				curdt = BzObject.StringToDateTime(theParameterList[0].ToString());
			}
			else
			{
				curdt = BzObject.StringToDateTime(curTimeString);
			}
			if( curdt >= begdt && curdt <= enddt)
			{
				theitem.m_TokenValue = true;
			}
			else
			{
				theitem.m_TokenValue = false;
			}
		}
		/// <summary>
		/// With one argument, measures from now to that date; with two, the second minus the first.
		/// The result is signed and fractional TotalDays: noon on one day to midnight two days
		/// later gives 1.5. TIMEDIFFERENCE does the same in minutes, and the ABS variants return
		/// absolute values.
		/// </summary>
		static public void DATEDIFFERENCE(
			PageDataSet theDataSet,
			ExpressionItem theitem,
			CustomExpression theParameterList)
		{
			if( theParameterList.Count != 1 && theParameterList.Count != 2)
			{
				theDataSet.IncorrectParameter(theitem, theParameterList);
				theitem.m_TokenValue = 0;
				return;
			}

			DateTime begdt, enddt;
			
			if( theParameterList.Count == 1)
			{
				begdt = DateTime.Now;
				enddt =  BzObject.StringToDateTime(theParameterList[0].ToString());
			}
			else
			{
				begdt = BzObject.StringToDateTime(theParameterList[0].ToString());
				enddt = BzObject.StringToDateTime(theParameterList[1].ToString());
			}
			TimeSpan ts = enddt - begdt;
			theitem.m_TokenValue = ts.TotalDays;
		}
		static public void TIMEDIFFERENCE(
			PageDataSet theDataSet,
			ExpressionItem theitem,
			CustomExpression theParameterList)
		{
			if( theParameterList.Count != 1 && theParameterList.Count != 2)
			{
				theDataSet.IncorrectParameter(theitem, theParameterList);
				theitem.m_TokenValue = 0;
				return;
			}

			DateTime begdt, enddt;
			
			if( theParameterList.Count == 1)
			{
				begdt = DateTime.Now;
				enddt =  BzObject.StringToDateTime(theParameterList[0].ToString());
			}
			else
			{
				begdt = BzObject.StringToDateTime(theParameterList[0].ToString());
				enddt = BzObject.StringToDateTime(theParameterList[1].ToString());
			}
			TimeSpan ts = enddt - begdt;
			theitem.m_TokenValue = ts.TotalMinutes;
		}
		static public void ABSDATEDIFFERENCE(
			PageDataSet theDataSet,
			ExpressionItem theitem,
			CustomExpression theParameterList)
		{
			if( theParameterList.Count != 1 && theParameterList.Count != 2)
			{
				theDataSet.IncorrectParameter(theitem, theParameterList);
				theitem.m_TokenValue = 0;
				return;
			}

			DateTime begdt, enddt;
			
			if( theParameterList.Count == 1)
			{
				begdt = DateTime.Now;
				enddt =  BzObject.StringToDateTime(theParameterList[0].ToString());
			}
			else
			{
				begdt = BzObject.StringToDateTime(theParameterList[0].ToString());
				enddt = BzObject.StringToDateTime(theParameterList[1].ToString());
			}
			TimeSpan ts = enddt - begdt;
			theitem.m_TokenValue = Math.Abs(ts.TotalDays);
		}
		static public void ABSTIMEDIFFERENCE(
			PageDataSet theDataSet,
			ExpressionItem theitem,
			CustomExpression theParameterList)
		{
			if( theParameterList.Count != 1 && theParameterList.Count != 2)
			{
				theDataSet.IncorrectParameter(theitem, theParameterList);
				theitem.m_TokenValue = 0;
				return;
			}

			DateTime begdt, enddt;
			
			if( theParameterList.Count == 1)
			{
				begdt = DateTime.Now;
				enddt =  BzObject.StringToDateTime(theParameterList[0].ToString());
			}
			else
			{
				begdt = BzObject.StringToDateTime(theParameterList[0].ToString());
				enddt = BzObject.StringToDateTime(theParameterList[1].ToString());
			}
			TimeSpan ts = enddt - begdt;
			theitem.m_TokenValue = Math.Abs(ts.TotalMinutes);
		}
		/// <summary>
		/// Uses only the first parameter, and only if it is still a NAME token. RenderingExpression
		/// turns names into values before functions run unless the name starts with "@", so only
		/// such names reach GetItemSum. Any other argument leaves the 0 set beforehand.
		/// </summary>
		static public void SUM(
			PageDataSet theDataSet,
			ExpressionItem theitem,
			CustomExpression theParameterList)
		{
			if( theParameterList.Count <= 0)
			{
				return;
			}
			
			ExpressionItem firstitem = theParameterList[0];
			if(firstitem.m_TokenType != TOKENTYPE.NAME)
			{
				return;
			}
			string tkName = (string)firstitem.m_TokenValue;
			double sum = theDataSet.GetItemSum(tkName);
			
			theitem.m_TokenValue = sum;
		}
		/// <summary>
		/// Buckets a value by ascending breakpoints and returns the position of the last breakpoint
		/// it reaches. GROUPINDEX(25, 0, 18, 60) checks 0 (position 0), then 18 (position 1), then
		/// 60, which 25 is below, so the result is 1. A value below every breakpoint also gives 0.
		/// With no parameters the value reads as 0, so the result is 0.
		/// </summary>
		static public void GROUPINDEX(
			PageDataSet theDataSet,
			ExpressionItem theitem,
			CustomExpression theParameterList)
		{
			int retindex = 0;
			double val = theParameterList[0].ToDouble();
			for( int i=1; i<theParameterList.Count; i++)
			{
				double brk = theParameterList[i].ToDouble();
				if( val >= brk)
				{
					retindex = i - 1;
				}
			}
			theitem.m_TokenValue = retindex;
		}
		/// <summary>
		/// Parses the argument as an ID card number. An invalid number leaves the 0 set beforehand,
		/// without logging. GETAGE, GETBIRTHDATE and GETBIRTHDATEC use the same check;
		/// GETBIRTHDATEC formats the date with the year, month and day markers and no zero padding.
		/// </summary>
		static public void GETGENDER(
			PageDataSet theDataSet,
			ExpressionItem theitem,
			CustomExpression theParameterList)
		{
			if( theParameterList.Count > 0)
			{
				ChineseIDCard cidcard = new ChineseIDCard(theParameterList[0].ToString());
				if( cidcard.IsValid)
				{
					theitem.m_TokenValue = cidcard.GenderDesc;
				}
			}
			else
			{
				theDataSet.IncorrectParameter(theitem, theParameterList);
			}
		}
		static public void GETAGE(
			PageDataSet theDataSet,
			ExpressionItem theitem,
			CustomExpression theParameterList)
		{
			if( theParameterList.Count > 0)
			{
				ChineseIDCard cidcard = new ChineseIDCard(theParameterList[0].ToString());
				if( cidcard.IsValid)
				{
					theitem.m_TokenValue = cidcard.Age;
				}
			}
			else
			{
				theDataSet.IncorrectParameter(theitem, theParameterList);
			}
		}
		static public void GETBIRTHDATE(
			PageDataSet theDataSet,
			ExpressionItem theitem,
			CustomExpression theParameterList)
		{
			if( theParameterList.Count > 0)
			{
				ChineseIDCard cidcard = new ChineseIDCard(theParameterList[0].ToString());
				if( cidcard.IsValid)
				{
					theitem.m_TokenValue = cidcard.BirthDate;
				}
			}
			else
			{
				theDataSet.IncorrectParameter(theitem, theParameterList);
			}
		}
		static public void GETBIRTHDATEC(
			PageDataSet theDataSet,
			ExpressionItem theitem,
			CustomExpression theParameterList)
		{
			if( theParameterList.Count > 0)
			{
				ChineseIDCard cidcard = new ChineseIDCard(theParameterList[0].ToString());
				if( cidcard.IsValid)
				{
					theitem.m_TokenValue = cidcard.BirthDate.ToString("yyyy年M月d日");
				}
			}
			else
			{
				theDataSet.IncorrectParameter(theitem, theParameterList);
			}
		}
		/// <summary>
		/// Averages slash-separated columns across all parameters, with at most four columns.
		/// AVERAGE("80/90","70"): column 0 sums to 150 and column 1 to 90, and both are divided by
		/// the parameter count 2, giving "75.00 / 45.00". A parameter with fewer columns still
		/// counts in every divisor. The '#' format drops the leading zero, so 0.5 prints as ".50".
		/// </summary>
		static public void AVERAGE(
			PageDataSet theDataSet,
			ExpressionItem theitem,
			CustomExpression theParameterList)
		{
			if( theParameterList.Count > 0)
			{
				double[] dvalues = new double[4];
				int maxindex = 0;
				for( int i=0; i<theParameterList.Count; i++)
				{
					string valuestr = theParameterList[i].ToString();
					string[] values = valuestr.Split(new char[]{'/'});
					for( int j=0; j<values.Length; j++)
					{
						if( j >= dvalues.Length)
						{
							break;
						}
						string itemvalue = values[j];
						dvalues[j]+= WebPageLib.ConvertToFloat(itemvalue);
						if( maxindex < j)
							maxindex = j;
					}
				}
				System.Text.StringBuilder strvalue = new System.Text.StringBuilder();
				for( int i=0; i<= maxindex; i++)
				{
					if(i>0) strvalue.Append(" / ");
					double val = dvalues[i] / theParameterList.Count;
					strvalue.Append( val.ToString("#########.00") );
				}
				theitem.m_TokenValue = strvalue.ToString();
			}
		}
		static public void GETDATE(
			PageDataSet theDataSet,
			ExpressionItem theitem,
			CustomExpression theParameterList)
		{
			theitem.m_TokenValue = System.DateTime.Now;
		}
		/// <summary>
		/// Uses this set's CreateTime, or the current time when it is empty, as it is for a record
		/// that has not been saved.
		/// </summary>
		static public void CREATETIME(
			PageDataSet theDataSet,
			ExpressionItem theitem,
			CustomExpression theParameterList)
		{
			theitem.m_TokenValue = theDataSet.ValueDateTime("createtime");
			if( ExpressionItem.IsEmpty(theitem.m_TokenValue))
			{
				theitem.m_TokenValue = DateTime.Now;
			}
		}
		/// <summary>
		/// GETFIRSTVALUE, GETLASTVALUE and GETLASTVALUEID go through GetTokenValue(name,
		/// RECORDPOSITION), which only accepts "Module.Item" names and returns an empty string for
		/// a plain name.
		/// </summary>
		static public void GETFIRSTVALUE(
			PageDataSet theDataSet,
			ExpressionItem theitem,
			CustomExpression theParameterList)
		{
			if( theParameterList.Count > 0)
			{
				theitem.m_TokenValue = theDataSet.GetTokenFirstValue(theParameterList[0].ToString());
			}
		}
		static public void GETLASTVALUE(
			PageDataSet theDataSet,
			ExpressionItem theitem,
			CustomExpression theParameterList)
		{
			if( theParameterList.Count > 0)
			{
				theitem.m_TokenValue = theDataSet.GetTokenLastValue(theParameterList[0].ToString());
			}
		}
		static public void GETLASTVALUEID(
			PageDataSet theDataSet,
			ExpressionItem theitem,
			CustomExpression theParameterList)
		{
			if( theParameterList.Count > 0)
			{
				theitem.m_TokenValue = theDataSet.GetTokenLastValueID(theParameterList[0].ToString());
			}
		}
		/// <summary>
		/// EXPRE(text, condition) returns the text as a string when ConditionExpre accepts the
		/// condition, and an empty string otherwise. A subclass can change what counts as true by
		/// overriding ConditionExpre.
		/// </summary>
		static public void EXPRE(
			PageDataSet theDataSet,
			ExpressionItem theitem,
			CustomExpression theParameterList)
		{
			if( theParameterList.Count != 2)
			{
				theDataSet.IncorrectParameter(theitem, theParameterList);
				theitem.m_TokenValue = "";
				return;
			}
			if( theDataSet.ConditionExpre( theParameterList[1] ))
			{
				theitem.m_TokenValue = theParameterList[0].ToString();
			}
			else
			{
				theitem.m_TokenValue = "";
			}
		}
		/// <summary>
		/// When the argument carries a token name and is true, the result is that name, so a
		/// checked flag prints its own label. A named false argument gives an empty string, and any
		/// other argument passes its value through unchanged.
		/// </summary>
		static public void DISPLAY(
			PageDataSet theDataSet,
			ExpressionItem theitem,
			CustomExpression theParameterList)
		{
			if( theParameterList.Count != 1)
			{
				theDataSet.IncorrectParameter(theitem, theParameterList);
				theitem.m_TokenValue = "";
				return;
			}
			ExpressionItem itemvalue = theParameterList[0];
			if( itemvalue.m_TokenName != null && itemvalue.IsTrue())
			{
				theitem.m_TokenValue = itemvalue.m_TokenName;
			}
			else if( itemvalue.m_TokenName != null && itemvalue.IsFalse())
			{
				theitem.m_TokenValue = "";
			}
			else
			{
				theitem.m_TokenValue = itemvalue.m_TokenValue;
			}
		}
		/// <summary>
		/// Reads the item, optionally at a record position, wraps the value in a HybridItem and
		/// returns its ItemDataID as an int.
		/// </summary>
		static public void GETITEMVALUEID(
			PageDataSet theDataSet,
			ExpressionItem theitem,
			CustomExpression theParameterList)
		{
			if( theParameterList.Count < 1 || theParameterList.Count > 2)
			{
				theDataSet.IncorrectParameter(theitem, theParameterList);
				theitem.m_TokenValue = "";
				return;
			}
			object result;
			if( theParameterList.Count == 1)
			{
				result = theDataSet.GetTokenValue(theParameterList[0].ToString());
			}
			else
			{
				result = theDataSet.GetTokenValue(theParameterList[0].ToString(),
					theParameterList[1].ToInteger());
			}
			HybridItem hItem = new HybridItem(result);
			theitem.m_TokenValue = (int)hItem.ItemDataID;
		}
		/// <summary>
		/// Renders an item's display text. The index -1 asks RenderingItemText for the default
		/// record instead of a position.
		/// </summary>
		static public void GETITEMVALUETEXT(
			PageDataSet theDataSet,
			ExpressionItem theitem,
			CustomExpression theParameterList)
		{
			if( theParameterList.Count < 1 || theParameterList.Count > 2)
			{
				theDataSet.IncorrectParameter(theitem, theParameterList);
				theitem.m_TokenValue = "";
				return;
			}
			if( theParameterList.Count == 1)
			{
				theitem.m_TokenValue = theDataSet.RenderingItemText(
					theParameterList[0].ToString(), -1);
			}
			else
			{
				theitem.m_TokenValue = theDataSet.RenderingItemText(
					theParameterList[0].ToString(),
					theParameterList[1].ToInteger());
			}
		}
		static public void GETITEMVALUE(
			PageDataSet theDataSet,
			ExpressionItem theitem,
			CustomExpression theParameterList)
		{
			if( theParameterList.Count < 1 || theParameterList.Count > 2)
			{
				theDataSet.IncorrectParameter(theitem, theParameterList);
				theitem.m_TokenValue = "";
				return;
			}
			if( theParameterList.Count == 1)
			{
				theitem.m_TokenValue = theDataSet.GetTokenValue(
					theParameterList[0].ToString());
			}
			else
			{
				theitem.m_TokenValue = theDataSet.GetTokenValue(
					theParameterList[0].ToString(),
					theParameterList[1].ToInteger());
			}
		}
		static public void GETITEMTEXT(
			PageDataSet theDataSet,
			ExpressionItem theitem,
			CustomExpression theParameterList)
		{
			if( theParameterList.Count < 1 || theParameterList.Count > 2)
			{
				theDataSet.IncorrectParameter(theitem, theParameterList);
				theitem.m_TokenValue = "";
				return;
			}
			if( theParameterList.Count == 1)
			{
				theitem.m_TokenValue = theDataSet.GetItemText(
					theParameterList[0].ToString());
			}
			else
			{
				theitem.m_TokenValue = theDataSet.GetItemText(
					theParameterList[0].ToString(),
					theParameterList[1].ToInteger());
			}
		}
		/// <summary>
		/// On a wrong parameter count both ISEMPTY and ISNOTEMPTY return false, so in that case
		/// ISNOTEMPTY is not the negation of ISEMPTY.
		/// </summary>
		static public void ISEMPTY(
			PageDataSet theDataSet,
			ExpressionItem theitem,
			CustomExpression theParameterList)
		{
			if( theParameterList.Count != 1)
			{
				theDataSet.IncorrectParameter(theitem, theParameterList);
				theitem.m_TokenValue = false;
				return;
			}
			theitem.m_TokenValue = theParameterList[0].IsEmpty();
		}
		static public void ISNOTEMPTY(
			PageDataSet theDataSet,
			ExpressionItem theitem,
			CustomExpression theParameterList)
		{
			if( theParameterList.Count != 1)
			{
				theDataSet.IncorrectParameter(theitem, theParameterList);
				theitem.m_TokenValue = false;
				return;
			}
			theitem.m_TokenValue = !theParameterList[0].IsEmpty();
		}
		static public void CINT(
			PageDataSet theDataSet,
			ExpressionItem theitem,
			CustomExpression theParameterList)
		{
			if( theParameterList.Count != 1)
			{
				theDataSet.IncorrectParameter(theitem, theParameterList);
				theitem.m_TokenValue = 0;
				return;
			}
			theitem.m_TokenValue = theParameterList[0].CInt();
		}
		static public void CFLOAT(
			PageDataSet theDataSet,
			ExpressionItem theitem,
			CustomExpression theParameterList)
		{
			if( theParameterList.Count != 1)
			{
				theDataSet.IncorrectParameter(theitem, theParameterList);
				theitem.m_TokenValue =0.0f;
				return;
			}
			theitem.m_TokenValue = theParameterList[0].ToDouble();
		}
		/// <summary>
		/// Uses the floating-point % operator, so the sign follows the dividend and a zero divisor
		/// gives NaN. The script's % operator, in func_REMAINDER, returns 0 for a zero divisor
		/// instead.
		/// </summary>
		static public void MOD(
			PageDataSet theDataSet,
			ExpressionItem theitem,
			CustomExpression theParameterList)
		{
			if( theParameterList.Count != 2)
			{
				theDataSet.IncorrectParameter(theitem, theParameterList);
				theitem.m_TokenValue = 0;
				return;
			}
			theitem.m_TokenValue = theParameterList[0].ToDouble() %
							theParameterList[1].ToDouble();
		}
		static public void POW(
			PageDataSet theDataSet,
			ExpressionItem theitem,
			CustomExpression theParameterList)
		{
			if( theParameterList.Count != 2)
			{
				theDataSet.IncorrectParameter(theitem, theParameterList);
				theitem.m_TokenValue = 0.0f;
				return;
			}
			theitem.m_TokenValue = System.Math.Pow(theParameterList[0].ToDouble(),
							theParameterList[1].ToDouble());
		}
		/// <summary>
		/// A negative argument gives NaN, as Math.Sqrt does.
		/// </summary>
		static public void SQRT(
			PageDataSet theDataSet,
			ExpressionItem theitem,
			CustomExpression theParameterList)
		{
			if( theParameterList.Count != 1)
			{
				theDataSet.IncorrectParameter(theitem, theParameterList);
				theitem.m_TokenValue = 0.0f;
				return;
			}
			theitem.m_TokenValue = System.Math.Sqrt(theParameterList[0].ToDouble());
		}
		/// <summary>
		/// SUBSTRING(text, start, length) uses zero-based positions: ("ABCDEF", 2, 3) gives "CDE".
		/// An out-of-range start or length throws inside the try, and the value stays at the 0 set
		/// beforehand.
		/// </summary>
		static public void SUBSTRING(
			PageDataSet theDataSet,
			ExpressionItem theitem,
			CustomExpression theParameterList)
		{
			if( theParameterList.Count != 3)
			{
				theDataSet.IncorrectParameter(theitem, theParameterList);
				theitem.m_TokenValue = "";
				return;
			}
			string strValue = theParameterList[0].ToString();
			int iBegIndex = theParameterList[1].ToInteger();
			int iCount = theParameterList[2].ToInteger();

			try
			{
				theitem.m_TokenValue = strValue.Substring(iBegIndex, iCount);
			}
			catch(Exception)
			{
			}
		}
		/// <summary>
		/// Zero-based position of the separator in the text, or -1 when it does not occur.
		/// </summary>
		static public void INDEXOF(
			PageDataSet theDataSet,
			ExpressionItem theitem,
			CustomExpression theParameterList)
		{
			if( theParameterList.Count != 2)
			{
				theDataSet.IncorrectParameter(theitem, theParameterList);
				theitem.m_TokenValue = "";
				return;
			}
			string strValue = theParameterList[0].ToString();
			string strSeparator = theParameterList[1].ToString();

			try
			{
				theitem.m_TokenValue = strValue.IndexOf (strSeparator);
			}
			catch(Exception)
			{
			}
		}
		/// <summary>
		/// Upper-cases the object name, so CREATEOBJECT("lineChart") and CREATEOBJECT("LINECHART")
		/// build the same container.
		/// </summary>
		static public void CREATEOBJECT(
			PageDataSet theDataSet,
			ExpressionItem theitem,
			CustomExpression theParameterList)
		{
			if( theParameterList.Count < 1)
			{
				theDataSet.IncorrectParameter(theitem, theParameterList);
				theitem.m_TokenValue = 0.0f;
				return;
			}
			string objectname = theParameterList[0].ToString().ToUpper();
			theDataSet.CreateScriptInternalObject(theitem, objectname);
		}
		/// <summary>
		/// Empties the stored value of the current item. IsIdentityValid then fails for it, so
		/// ScanIdentityItem will run that item's script again.
		/// </summary>
		static public void CLEANIDENTITY(
			PageDataSet theDataSet,
			ExpressionItem theitem,
			CustomExpression theParameterList)
		{
			theitem.m_TokenValue = "";

			theDataSet.CleanItemIdentity();
		}
		/// <summary>
		/// Needs a current control. With no parameter the default is null; with one parameter its
		/// raw value becomes the default returned when no earlier entry exists. With more than one
		/// parameter the 0 set beforehand stays.
		/// </summary>
		static public void GETLASTENTRYVALUE(
			PageDataSet theDataSet,
			ExpressionItem theitem,
			CustomExpression theParameterList)
		{
			if( theDataSet.m_CurrentCtrlItem == null)
			{
				theDataSet.DumpScriptError("???? 内部错误 {0}", theitem.FuncName);
				return;
			}
			if( theParameterList.Count == 0)
			{
				theitem.m_TokenValue = theDataSet.GetLastEntryValue(theDataSet.m_CurrentCtrlItem.m_Name, null);
			}
			if( theParameterList.Count == 1)
			{
				theitem.m_TokenValue = theDataSet.GetLastEntryValue(theDataSet.m_CurrentCtrlItem.m_Name, theParameterList[0].m_TokenValue);
			}
		}
		static public void GETENVIRONMENTDATA(
			PageDataSet theDataSet,
			ExpressionItem theitem,
			CustomExpression theParameterList)
		{
			if( theParameterList.Count != 1)
			{
				theDataSet.IncorrectParameter(theitem, theParameterList);
				theitem.m_TokenValue = "";
				return;
			}
			theDataSet.GetEnvironmentData(theitem, theParameterList[0].ToString());
		}
		static public void ISADMIN(
			PageDataSet theDataSet,
			ExpressionItem theitem,
			CustomExpression theParameterList)
		{
			// ISADMIN, ISMYSELF and GETRECORDID copy state from the process handle, the record and
			// this data set directly, without reading their parameters.
			theitem.m_TokenValue = theDataSet.m_ProcessHandle.IsAdmin;
		}
		static public void ISMYSELF(
			PageDataSet theDataSet,
			ExpressionItem theitem,
			CustomExpression theParameterList)
		{
			theitem.m_TokenValue = theDataSet.IsMySelf();
		}
		static public void GETRECORDID(
			PageDataSet theDataSet,
			ExpressionItem theitem,
			CustomExpression theParameterList)
		{
			theitem.m_TokenValue = theDataSet.RecordID;
		}


		static public void GETDEPARTMENTNAME(
			PageDataSet theDataSet,
			ExpressionItem theitem,
			CustomExpression theParameterList)
		{
			if( theParameterList.Count != 1)
			{
				theDataSet.IncorrectParameter(theitem, theParameterList);
				theitem.m_TokenValue = "";
				return;
			}
			theitem.m_TokenValue = theDataSet.GetDepartmentName(theParameterList[0].ToInteger());
		}

		/// <summary>
		/// The library statistics functions each pass the group ID of m_UserGroup and their integer
		/// arguments to the matching counter on the online user list. A wrong parameter count gives
		/// an empty string, not 0.
		/// </summary>
		static public void GETBIBCOUNT(
			PageDataSet theDataSet,
			ExpressionItem theitem,
			CustomExpression theParameterList)
		{
			if( theParameterList.Count != 1)
			{
				theDataSet.IncorrectParameter(theitem, theParameterList);
				theitem.m_TokenValue = "";
				return;
			}
			theitem.m_TokenValue = theDataSet.GetBibCount(theParameterList[0].ToInteger());
		}
		static public void GETHOLDINGCOUNT(
			PageDataSet theDataSet,
			ExpressionItem theitem,
			CustomExpression theParameterList)
		{
			if( theParameterList.Count != 1)
			{
				theDataSet.IncorrectParameter(theitem, theParameterList);
				theitem.m_TokenValue = "";
				return;
			}
			theitem.m_TokenValue = theDataSet.GetHoldingCount(theParameterList[0].ToInteger());
		}

		static public void GETLIBRARYPATRONCOUNT(
			PageDataSet theDataSet,
			ExpressionItem theitem,
			CustomExpression theParameterList)
		{
			if( theParameterList.Count != 1)
			{
				theDataSet.IncorrectParameter(theitem, theParameterList);
				theitem.m_TokenValue = "";
				return;
			}
			theitem.m_TokenValue = theDataSet.GetLibraryPatronCount(theParameterList[0].ToInteger());
		}
		static public void GETLIBRARYSTUDENTCOUNT(
			PageDataSet theDataSet,
			ExpressionItem theitem,
			CustomExpression theParameterList)
		{
			if( theParameterList.Count != 2)
			{
				theDataSet.IncorrectParameter(theitem, theParameterList);
				theitem.m_TokenValue = "";
				return;
			}
			theitem.m_TokenValue = theDataSet.GetLibraryStudentCount(theParameterList[0].ToInteger(), theParameterList[1].ToInteger());
		}
		static public void GETSUBSCRIBINGSUMMARY(
			PageDataSet theDataSet,
			ExpressionItem theitem,
			CustomExpression theParameterList)
		{
			if( theParameterList.Count != 1)
			{
				theDataSet.IncorrectParameter(theitem, theParameterList);
				theitem.m_TokenValue = "";
				return;
			}
			theitem.m_TokenValue = theDataSet.GetSubscribingSummary(theParameterList[0].ToInteger());
		}
		static public void GETLIBRARYLOANSUMMARY(
			PageDataSet theDataSet,
			ExpressionItem theitem,
			CustomExpression theParameterList)
		{
			if( theParameterList.Count != 2)
			{
				theDataSet.IncorrectParameter(theitem, theParameterList);
				theitem.m_TokenValue = "";
				return;
			}
			theitem.m_TokenValue = theDataSet.GetLibraryLoanSummary(theParameterList[0].ToInteger(), theParameterList[1].ToInteger());
		}
		static public void GETPROFILEID(
			PageDataSet theDataSet,
			ExpressionItem theitem,
			CustomExpression theParameterList)
		{
			theitem.m_TokenValue = theDataSet.GetDataSetProfileID();
		}
		static public void GETHYBRIDITEMTEXT(
			PageDataSet theDataSet,
			ExpressionItem theitem,
			CustomExpression theParameterList)
		{
			if( theParameterList.Count != 1)
			{
				theDataSet.IncorrectParameter(theitem, theParameterList);
				theitem.m_TokenValue = "";
				return;
			}
			// Builds a HybridItem from the argument's text. GETHYBRIDITEMTEXT returns its text,
			// and GETHYBRIDITEMID returns its ItemDataID without an int cast.
			HybridItem hItem = new HybridItem(theParameterList[0].ToString());
			theitem.m_TokenValue = hItem.Text;
		}
		static public void GETHYBRIDITEMID(
			PageDataSet theDataSet,
			ExpressionItem theitem,
			CustomExpression theParameterList)
		{
			if( theParameterList.Count != 1)
			{
				theDataSet.IncorrectParameter(theitem, theParameterList);
				theitem.m_TokenValue = "";
				return;
			}
			HybridItem hItem = new HybridItem(theParameterList[0].ToString());
			theitem.m_TokenValue = hItem.ItemDataID;
		}
		static public void SETHYPERLINK(
			PageDataSet theDataSet,
			ExpressionItem theitem,
			CustomExpression theParameterList)
		{
			if( theParameterList.Count != 1)
			{
				theDataSet.IncorrectParameter(theitem, theParameterList);
				return;
			}
			theDataSet.SetCurrentItemHyperLink(theParameterList[0]);
		}
		
		/// <summary>
		/// True when GetModuleRecordCount finds at least one record. Passing INVALIDDATETIME means
		/// the count only gets a date cutoff if that value's year is above STARTYEAR.
		/// </summary>
		public static void ISMODULEEXIST(
			PageDataSet theDataSet,
			ExpressionItem theitem,
			CustomExpression theParameterList)
		{
			if( theParameterList.Count != 1)
			{
				theDataSet.IncorrectParameter(theitem, theParameterList);
				return;
			}
			string modname = theParameterList[0].ToString();
			if( theDataSet.GetModuleRecordCount(modname, FormDataList.INVALIDDATETIME) > 0)
			{
				theitem.m_TokenValue = true;
			}
			else
			{
				theitem.m_TokenValue = false;
			}
		}
		
		/// <summary>
		/// ISLASTRECORD and ISFIRSTRECORD take no arguments; any argument logs an error and leaves
		/// the 0 set beforehand.
		/// </summary>
		static public void ISLASTRECORD(
			PageDataSet theDataSet,
			ExpressionItem theitem,
			CustomExpression theParameterList)
		{
			if( theParameterList.Count != 0)
			{
				theDataSet.IncorrectParameter(theitem, theParameterList);
				return;
			}
			theitem.m_TokenValue = theDataSet.IsLastRecord();
		}
		static public void ISFIRSTRECORD(
			PageDataSet theDataSet,
			ExpressionItem theitem,
			CustomExpression theParameterList)
		{
			if( theParameterList.Count != 0)
			{
				theDataSet.IncorrectParameter(theitem, theParameterList);
				return;
			}
			theitem.m_TokenValue = theDataSet.IsFirstRecord();
		}

		static public void GETMODULERECORDCOUNT(
			PageDataSet theDataSet,
			ExpressionItem theitem,
			CustomExpression theParameterList)
		{
			// A null module name makes GetModuleRecordCount count the current module.
			string modname = null;
			if( theParameterList.Count > 0)
			{
				modname = theParameterList[0].ToString();
			}
			theitem.m_TokenValue = theDataSet.GetModuleRecordCount(modname, FormDataList.INVALIDDATETIME);
		}

		static public void GETMODULEUNIQUEID(
			PageDataSet theDataSet,
			ExpressionItem theitem,
			CustomExpression theParameterList)
		{
			theitem.m_TokenValue = theDataSet.GetModuleUniqueID();
		}
		
		static public void GETITEMUNIQUEID(
			PageDataSet theDataSet,
			ExpressionItem theitem,
			CustomExpression theParameterList)
		{
			// With a name, the ID comes from that control in the current module; without one, from
			// the current control.
			if( theParameterList.Count > 0)
			{
				string itemname = theParameterList[0].ToString();
				theitem.m_TokenValue = theDataSet.GetItemUniqueID(itemname);
				return;
			}
			theitem.m_TokenValue = theDataSet.GetItemUniqueID();
		}
		
		static public void DISABLEEDITMODE(
			PageDataSet theDataSet,
			ExpressionItem theitem,
			CustomExpression theParameterList)
		{
			// These functions only set flags on the process handle and produce no value, so the
			// call token keeps the 0 set beforehand.
			theDataSet.m_ProcessHandle.DisableEditMode(true);
		}
		static public void HIDEOPERATIONMENU(
			PageDataSet theDataSet,
			ExpressionItem theitem,
			CustomExpression theParameterList)
		{
			theDataSet.m_ProcessHandle.HideOperationMenu(true);
		}
		static public void DISABLEADDNEW(
			PageDataSet theDataSet,
			ExpressionItem theitem,
			CustomExpression theParameterList)
		{
			theDataSet.m_ProcessHandle.DisableAddNew(true);
		}
		static public void DISABLEDELETE(
			PageDataSet theDataSet,
			ExpressionItem theitem,
			CustomExpression theParameterList)
		{
			theDataSet.m_ProcessHandle.DisableDelete();
		}
		static public void SETEDITMODE(
			PageDataSet theDataSet,
			ExpressionItem theitem,
			CustomExpression theParameterList)
		{
			theDataSet.m_ProcessHandle.SetEditMode();
		}
		static public void HIDEITEM(
			PageDataSet theDataSet,
			ExpressionItem theitem,
			CustomExpression theParameterList)
		{
			// With no arguments the option applies to the current control, with one to the named
			// item. The bit is ORed into m_ItemOptionsList, so hiding adds to any options already
			// set. DISABLEITEM follows the same pattern with bit 8192.
			if( theParameterList.Count == 0 && theDataSet.m_CurrentCtrlItem != null)
			{
				theDataSet.AddItemDisplayOption(theDataSet.m_CurrentCtrlItem.m_Name,
					1152921504606846977ul);
				return;
			}
			if( theParameterList.Count != 1)
			{
				theDataSet.IncorrectParameter(theitem, theParameterList);
				return;
			}
			theDataSet.AddItemDisplayOption(theParameterList[0].ToString(), 1152921504606846977ul);
		}
		static public void DISABLEITEM(
			PageDataSet theDataSet,
			ExpressionItem theitem,
			CustomExpression theParameterList)
		{
			if( theParameterList.Count == 0 && theDataSet.m_CurrentCtrlItem != null)
			{
				theDataSet.AddItemDisplayOption(theDataSet.m_CurrentCtrlItem.m_Name,
					8192ul);
				return;
			}
			if( theParameterList.Count != 1)
			{
				theDataSet.IncorrectParameter(theitem, theParameterList);
				return;
			}
			theDataSet.AddItemDisplayOption(theParameterList[0].ToString(), 8192ul);
		}
		static public void SETMESSAGE(
			PageDataSet theDataSet,
			ExpressionItem theitem,
			CustomExpression theParameterList)
		{
			// With no arguments the current control's name is passed as the message text; with one
			// argument, that text. SETERRORMESSAGE differs only in the error code it passes.
			if( theParameterList.Count == 0 && theDataSet.m_CurrentCtrlItem != null)
			{
				theDataSet.m_ProcessHandle.SetErrorMessage(ACTIONERRORCODE.NONE,
					theDataSet.m_CurrentCtrlItem.m_Name);
				return;
			}
			if( theParameterList.Count != 1)
			{
				theDataSet.IncorrectParameter(theitem, theParameterList);
				return;
			}
			theDataSet.m_ProcessHandle.SetErrorMessage(ACTIONERRORCODE.NONE,
									theParameterList[0].ToString());
		}
		static public void SETERRORMESSAGE(
			PageDataSet theDataSet,
			ExpressionItem theitem,
			CustomExpression theParameterList)
		{
			if( theParameterList.Count == 0 && theDataSet.m_CurrentCtrlItem != null)
			{
				theDataSet.m_ProcessHandle.SetErrorMessage(ACTIONERRORCODE.参数数量不正确,
					theDataSet.m_CurrentCtrlItem.m_Name);
				return;
			}
			if( theParameterList.Count != 1)
			{
				theDataSet.IncorrectParameter(theitem, theParameterList);
				return;
			}
			theDataSet.m_ProcessHandle.SetErrorMessage(ACTIONERRORCODE.参数数量不正确,
									theParameterList[0].ToString());
		}
	
		static public void ISEDITMODE(
			PageDataSet theDataSet,
			ExpressionItem theitem,
			CustomExpression theParameterList)
		{
			theitem.m_TokenValue = theDataSet.m_ProcessHandle.IsEditMode;
		}
		static public void ISADDNEW(
			PageDataSet theDataSet,
			ExpressionItem theitem,
			CustomExpression theParameterList)
		{
			theitem.m_TokenValue = theDataSet.m_ProcessHandle.IsAddNew;
		}
		static public void GOTOMODULE(
			PageDataSet theDataSet,
			ExpressionItem theitem,
			CustomExpression theParameterList)
		{
			// One argument goes to the named module; two add a second string for GotoModule. Any
			// other count does nothing and logs nothing.
			if( theParameterList.Count == 1)
			{
				theDataSet.m_ProcessHandle.GotoModule(
					theParameterList[0].ToString(),null);
			}
			if( theParameterList.Count == 2)
			{
				theDataSet.m_ProcessHandle.GotoModule(
					theParameterList[0].ToString(),theParameterList[1].ToString());
			}
		}
		
		static public void ISSUCESS(
			PageDataSet theDataSet,
			ExpressionItem theitem,
			CustomExpression theParameterList)
		{
			theitem.m_TokenValue = theDataSet.m_ProcessHandle.IsSubmissionSucess;
		}
		static public void GETDATASOURCEMODULE(
			PageDataSet theDataSet,
			ExpressionItem theitem,
			CustomExpression theParameterList)
		{
			theitem.m_TokenValue = theDataSet.GetDataSourceModuleName();
		}
		
		static public void SETDATASOURCEMODULE(
			PageDataSet theDataSet,
			ExpressionItem theitem,
			CustomExpression theParameterList)
		{
			if( theParameterList.Count != 1)
			{
				theDataSet.IncorrectParameter(theitem, theParameterList);
				return;
			}
			// The name is resolved with GetModuleControlInfo. An unknown name stores null, and
			// GETDATASOURCEMODULE then returns an empty string.
			theDataSet.m_DateSourceControlList =
				theDataSet.GetModuleControlInfo(theParameterList[0].ToString());
		}
	
		// 验证失败后, 采集并反馈错误信息
		static public void SETINPUTERROR(
			PageDataSet theDataSet,
			ExpressionItem theitem,
			CustomExpression theParameterList)
		{
			// Stores the message against the current control's profile through
			// SetDataSaveValidationError, so a current control must be set.
			if( theParameterList.Count != 1)
			{
				theDataSet.IncorrectParameter(theitem, theParameterList);
				return;
			}
			theDataSet.SetDataSaveValidationError(theParameterList[0].ToString());
		}
		// 验证失败后, 采集并反馈错误信息
		static public void SETINPUTWARNING(
			PageDataSet theDataSet,
			ExpressionItem theitem,
			CustomExpression theParameterList)
		{
			if( theParameterList.Count != 1)
			{
				theDataSet.IncorrectParameter(theitem, theParameterList);
				return;
			}
			theDataSet.SetDataSaveValidationWarning(theParameterList[0].ToString());
		}
		static public void UPDATEMODULEDATA(
			PageDataSet theDataSet,
			ExpressionItem theitem,
			CustomExpression theParameterList)
		{
			if( theParameterList.Count != 2)
			{
				theDataSet.IncorrectParameter(theitem, theParameterList);
				return;
			}
			// The first argument is an item name, possibly "Module.Item", and the second is the
			// raw value to store; see UpdateModuleData.
			theDataSet.UpdateModuleData(
				theParameterList[0].ToString(), theParameterList[1].m_TokenValue);
		}
		
		/// <summary>
		/// Label overrides keyed by upper-case name. SETEDITLABEL prefixes keys with "SYS_".
		/// Existing keys are never replaced, so the first label set for a name wins. GetCustomLabel
		/// looks keys up exactly, so callers must pass upper-case keys.
		/// </summary>
		public Dictionary<string, string> m_LabelList = null;
		static public void SETEDITLABEL(
			PageDataSet theDataSet,
			ExpressionItem theitem,
			CustomExpression theParameterList)
		{
			if( theParameterList.Count != 2)
			{
				theDataSet.IncorrectParameter(theitem, theParameterList);
				return;
			}
			if( theDataSet.m_LabelList == null)
			{
				theDataSet.m_LabelList = new Dictionary<string,string>();
			}
			string itemname = "SYS_" + theParameterList[0].ToString().ToUpper();
			if( !theDataSet.m_LabelList.ContainsKey(itemname))
			{
				theDataSet.m_LabelList.Add(itemname, theParameterList[1].ToString());
			}
		}
		static public void SETITEMLABEL(
			PageDataSet theDataSet,
			ExpressionItem theitem,
			CustomExpression theParameterList)
		{
			if( theParameterList.Count != 2)
			{
				theDataSet.IncorrectParameter(theitem, theParameterList);
				return;
			}
			if( theDataSet.m_LabelList == null)
			{
				theDataSet.m_LabelList = new Dictionary<string,string>();
			}
			string itemname = theParameterList[0].ToString().ToUpper();
			if( !theDataSet.m_LabelList.ContainsKey(itemname))
			{
				theDataSet.m_LabelList.Add(itemname, theParameterList[1].ToString());
			}
		}
		public DataPairList m_CustomButton = null;
		/// <summary>
		/// Appends a name and value pair to m_CustomButton, created on first use. Repeated calls
		/// add repeated pairs.
		/// </summary>
		static public void ADDBUTTON(
			PageDataSet theDataSet,
			ExpressionItem theitem,
			CustomExpression theParameterList)
		{
			if( theParameterList.Count != 2)
			{
				theDataSet.IncorrectParameter(theitem, theParameterList);
				return;
			}
			if( theDataSet.m_CustomButton == null)
			{
				theDataSet.m_CustomButton = new DataPairList();
			}
			DataPair dItem = new DataPair(
			theParameterList[0].ToString(), theParameterList[1].ToString());
			theDataSet.m_CustomButton.Add(dItem);
		}
		
		static public void GETSHAREDIMAGE(
			PageDataSet theDataSet,
			ExpressionItem theitem,
			CustomExpression theParameterList)
		{
			if( theParameterList.Count != 1)
			{
				theDataSet.IncorrectParameter(theitem, theParameterList);
				return;
			}
			if( theParameterList[0].ToString() == "个人信息")
			{
				theitem.m_TokenValue = theDataSet.CurrentPersonID;
			}
			else
			{
				theitem.m_TokenValue = theDataSet.CurrentPersonID;
			}
		}
		
		static public void ASSIGNMENT(
			PageDataSet theDataSet,
			ExpressionItem theitem,
			CustomExpression theParameterList)
		{
			if( theParameterList.Count != 2)
			{
				theDataSet.IncorrectParameter(theitem, theParameterList);
				return;
			}
			// ASSIGNMENT(group, department) moves the current person; see Assignment.
			theDataSet.Assignment(theParameterList[0].ToString(), theParameterList[1].ToString());
		}
		

		static public void GETSYSTEMMODULEDATALIST(
			PageDataSet theDataSet,
			ExpressionItem theitem,
			CustomExpression theParameterList)
		{
			if( theParameterList.Count != 3)
			{
				theDataSet.IncorrectParameter(theitem, theParameterList);
				return;
			}
			// Produces the list-box text of a dictionary built by GenerateDictionary;
			// GETDICTIONARY returns the dictionary object itself.
			theitem.m_TokenValue = theDataSet.GetSystemModuleDataList(
				theParameterList[0].ToString(), // 模块名称
				theParameterList[1].ToString(), // 唯一字段
				theParameterList[2].ToString()); // 输出字段名称
		}
		
		static public void GETDICTIONARY(
			PageDataSet theDataSet,
			ExpressionItem theitem,
			CustomExpression theParameterList)
		{
			if( theParameterList.Count != 3)
			{
				theDataSet.IncorrectParameter(theitem, theParameterList);
				return;
			}
			theitem.m_TokenValue = theDataSet.GenerateDictionary(
				theParameterList[0].ToString(), // 模块名称
				theParameterList[1].ToString(), // 唯一字段
				theParameterList[2].ToString()); // 输出字段名称
		}
	
		/// <summary>
		/// Returns null both when no label was ever set and when this exact key is missing.
		/// </summary>
		public string GetCustomLabel(string name)
		{
			if( m_LabelList == null)
			{
				return null;
			}
			string val = null;
			m_LabelList.TryGetValue(name, out val);
			return val;
		}
		
		/// <summary>
		/// Central dispatcher for function tokens. It returns early, without evaluating anything,
		/// when the token has no value. Resolution order is: custom
		/// functions, then methods of a named container, then the static table. An unknown name is
		/// logged as "无效名称".
		/// </summary>
		public virtual void PraseExpressionFunction(ExpressionItem theitem, CustomExpression theParameterList)
		{
			if( theitem.m_TokenValue == null)
			{
				return;
			}
			string FunName = theitem.FuncName;
			string ContainerName = null;
			DataContainer ThisDataContainer = null;
			
			try
			{
				//如果有点说明是其它模块的函数
				if( FunName.IndexOf(".") > 0 )
				{
					string[] functionToken = FunName.Split(new Char[]{'.'});
					FunName = functionToken[functionToken.Length-1];
					ContainerName = functionToken[functionToken.Length-2];
					ThisDataContainer = GetDataContainer(ContainerName);
				}
				// Presetting VALUE and 0 means a function that returns early or fails still leaves
				// a numeric 0 result in the expression.
				theitem.m_TokenType = TOKENTYPE.VALUE;
				theitem.m_TokenValue = 0;
				// Custom functions come first, so a subclass can override both container methods
				// and built-ins of the same name.
				if(PraseExpressionCustomFunction(theitem, theParameterList, FunName, ThisDataContainer))
				{
					return;
				}
				//如果存在对象定义则使用
				if( ThisDataContainer != null)
				{
					PraseExpressionObjectFunction(theitem, theParameterList, FunName, ThisDataContainer);
					return;
				}

				ExpressionFunction thefunc = (ExpressionFunction )PageDataSet.m_ExpressionFunctionList.GetObject(FunName);
				if( thefunc != null)
				{
					thefunc( this, theitem, theParameterList);
					return;
				}
				DumpScriptError("无效名称 ({0})", FunName);
				DataProcessorsBase.PrintError("PraseExpressionFunction", "0.0.0.0", "Error Command:={0}", FunName);
			}
			catch( System.Threading.ThreadAbortException )
			{
			}
			catch( ScriptException Exp )
			{
				// Script errors are tagged with the function name and passed up. Other exceptions
				// are logged below and leave the preset 0.
				Exp.SetErrorSource(FunName);
				throw Exp;
			}
			catch( Exception Exp )
			{
				DumpScriptError("???? 错误 {0}", FunName);
				DumpError(Exp, "FunName="+FunName);
			}
		}

		public string GetDataSourceModuleName()
		{
			if( m_DateSourceControlList==null)
			{
				return "";
			}
			return m_DateSourceControlList.ModuleName;
		}
		
		public string GetDataSourceModuleItemName(int itemid)
		{
			if( m_DateSourceControlList==null)
			{
				return "";
			}
			return m_DateSourceControlList.GetItemByItemID(itemid).m_Name;
		}
		
		public void SetDataSourceModule(int ModuleID)
		{
			m_DateSourceControlList =
				GMSModuleCollection.GetModuleInfoByModuleID(ModuleID);
		}
		public void SetDataSourceModule(string ModuleName)
		{
			m_DateSourceControlList =
				GetModuleControlInfo(ModuleName);
		}
		
		/// <summary>
		/// Maps an upper-cased name to a new, empty container of the matching type; every call
		/// creates a fresh one. Containers are configured later through properties and methods, and
		/// FinalizeReturnObject completes identity, serial number and chart containers. An unknown
		/// name is logged and leaves the preset 0.
		/// </summary>
		public void CreateScriptInternalObject(ExpressionItem theitem, string ObjName)
		{
			DataContainer theDataContainer = null;
			if( ObjName == "LINECHART")
			{
				theDataContainer = new DataContainer("LineChart", 
						DATACONTAINERTYPE.GRAPHICDATA);
				theitem.m_TokenValue = theDataContainer;
			}
			else if( ObjName == "BARCHART")
			{
				theDataContainer = new DataContainer("BarChart", 
					DATACONTAINERTYPE.GRAPHICDATA);
				theitem.m_TokenValue = theDataContainer;
			}
			else if( ObjName == "PIECHART")
			{
				theDataContainer = new DataContainer("PieChart", 
					DATACONTAINERTYPE.GRAPHICDATA);
				theitem.m_TokenValue = theDataContainer;
			}
			else if( ObjName == "CROSSLINK")
			{
				theDataContainer = new DataContainer("CrossLink", 
					DATACONTAINERTYPE.CROSSLINK);
				theitem.m_TokenValue = theDataContainer;
			}
			else if( ObjName == "MODULEDATA")
			{
				theDataContainer = new DataContainer("ModuleData", 
						DATACONTAINERTYPE.MODULEDATA);
				theitem.m_TokenValue = theDataContainer;
			}
			else if( ObjName == "SUBMODULE")
			{
				theDataContainer = new DataContainer("SubModule", 
						DATACONTAINERTYPE.SUBMODULE);
				theitem.m_TokenValue = theDataContainer;
			}
			else if( ObjName == "LOOKUPDIALOG")
			{
				theDataContainer = new DataContainer("LookupDialog", 
						DATACONTAINERTYPE.LOOKUPDIALOG);
				theitem.m_TokenValue = theDataContainer;
			}
			else if( ObjName == "POPUPMENU")
			{
				theDataContainer = new DataContainer("PopupMenu", 
						DATACONTAINERTYPE.POPUPMENU);
				theitem.m_TokenValue = theDataContainer;
			}
			else if( ObjName == "SYSTEMMODULE")
			{
				theDataContainer = new DataContainer("SystemModule", 
						DATACONTAINERTYPE.SYSTEMMODULE);
				theitem.m_TokenValue = theDataContainer;
			}
			else if( ObjName == "IDENTITY")
			{
				// If the current control already holds a valid identity of four or more
				// characters, that value is returned instead of a container. FinalizeReturnObject
				// then allocates no new number, so saved numbers stay stable.
				object identityObject = GetTokenValue(m_CurrentCtrlItem.m_Name);
				if( !IsIdentityValid(identityObject))
				{
					theDataContainer = new DataContainer("Identity", 
							DATACONTAINERTYPE.IDENTITY);
					theitem.m_TokenValue = theDataContainer;	
				}
				else
				{
					theitem.m_TokenValue = identityObject;
				}
			}
			else if( ObjName == "SERIALNUMBER")
			{
				theDataContainer = new DataContainer("SerialNumber", 
						DATACONTAINERTYPE.SERIALNUMBER);
				theitem.m_TokenValue = theDataContainer;	
			}
			else if( ObjName == "RECORDFILTER")
			{
				theDataContainer = new DataContainer("RecordFilter", 
						DATACONTAINERTYPE.RECORDFILTER);
				theitem.m_TokenValue = theDataContainer;	
			}
			else if( ObjName == "REPORTFILTER")
			{
				theDataContainer = new DataContainer("ReportFilter", 
						DATACONTAINERTYPE.REPORTFILTER);
				theitem.m_TokenValue = theDataContainer;	
			}
			else if( ObjName == "REPORTOUTPUT")
			{
				theDataContainer = new DataContainer("ReportOutput", 
						DATACONTAINERTYPE.REPORTOUTPUT);
				theitem.m_TokenValue = theDataContainer;	
			}
			else if( ObjName == "XMLREPORT")
			{
				theDataContainer = new DataContainer("XMLReport", 
						DATACONTAINERTYPE.XMREPORT);
				theitem.m_TokenValue = theDataContainer;	
			}
			
			else if( ObjName == "LISTREPORT")
			{
				theDataContainer = new DataContainer("ListReport", 
						DATACONTAINERTYPE.LISTREPORT);
				theitem.m_TokenValue = theDataContainer;	
			}
			else
			{
				DumpScriptError("无效名称 ({0})", ObjName);
			}
		}
		/// <summary>
		/// Runs a method on a container from m_PageDataContainer. It returns true for every name it
		/// handles, including calls rejected for bad arguments, and false only for unknown names,
		/// which are also logged.
		/// </summary>
		public bool PraseExpressionObjectFunction(ExpressionItem theitem, 
		                                          CustomExpression theParameterList, string FunName, DataContainer ThisDataContainer)
		{
			if( FunName == "ADDDATASOURCE")
			{
				string DataOutputFormat = "";
				if( theParameterList.Count < 1)
				{
					IncorrectParameter(theitem, theParameterList);
					theitem.m_TokenValue = 0.0f;
					return true;
				}
				if( theParameterList.Count == 2)
				{
					DataOutputFormat = theParameterList[1].ToString();
				}
				// The X values come from the DataName property, CreateTime by default. The format
				// comes from the optional second argument, or else from the DataNameFormat
				// property. The data is filled in by the process handle.
				string DataName = ThisDataContainer.m_Properties.ItemString("DataName");
				if( DataName.Length == 0)
				{
					DataName = "CreateTime";
				}
				if( DataOutputFormat.Length == 0)
				{
					DataOutputFormat = ThisDataContainer.m_Properties.ItemString("DataNameFormat");
				}
				GetModuleAllRecordsItemData(
					ThisDataContainer.m_DataList, theParameterList[0].ToString(), DataName, DataOutputFormat);
			}			
			else if( FunName == "ADDDATAITEM")
			{
				string DataOutputFormat = "";
				if( theParameterList.Count < 2)
				{
					IncorrectParameter(theitem, theParameterList);
					theitem.m_TokenValue = 0.0f;
					return true;
				}
				if( theParameterList.Count == 3)
				{
					DataOutputFormat = theParameterList[2].ToString();
				}
				GetModuleAllRecordsItemData(
					ThisDataContainer.m_DataList, theParameterList[0].ToString(),
					theParameterList[1].ToString(), DataOutputFormat);
			}
			else if( FunName == "ADDITEM")
			{
				// With one argument, the item's current value is stored under its name; with two,
				// the second argument's raw value is stored under the first.
				if( theParameterList.Count == 1)
				{
					object result = GetTokenValue(theParameterList[0].ToString());
					ThisDataContainer.AddItem(theParameterList[0].ToString(), result);
				}
				else if( theParameterList.Count == 2)
				{
					ThisDataContainer.AddItem(theParameterList[0].ToString(), theParameterList[1].m_TokenValue);
				}
				else
				{
					IncorrectParameter(theitem, theParameterList);
				}
			}
			else if( FunName == "ADDDATA")
			{
				if( theParameterList.Count == 1)
				{
					// With one argument, the label is the script name of the argument token, so
					// ADDDATA(Score) stores the value of Score under "Score". An argument without
					// a name, or a count other than one or two, adds nothing and returns 0.
					if( theParameterList[0].m_TokenName == null
						|| theParameterList[0].m_TokenName.Length == 0)
					{
						theitem.m_TokenValue = 0.0f;
						return true;
					}
					ThisDataContainer.AddData(theParameterList[0].m_TokenName, theParameterList[0].ToDouble());
					return true;
				}
				else if( theParameterList.Count != 2)
				{
					theitem.m_TokenValue = 0.0f;
					return true;
				}
				else
				{
					ThisDataContainer.AddData(theParameterList[0].ToString(), theParameterList[1].ToDouble());
				}
			}
			else if( FunName == "STARTNEWCHART")
			{
				if( theParameterList.Count > 1)
				{
					IncorrectParameter(theitem, theParameterList);
					theitem.m_TokenValue = 0.0f;
					return true;
				}
				else if(theParameterList.Count == 1)
				{
					// Marker entries are stored in m_DataList next to the data points:
					// "$STARTNEWCHART$" with the given integer, or -1 when none is given.
					ThisDataContainer.m_DataList.Add("$STARTNEWCHART$", (double)theParameterList[0].ToInteger());
				}
				else
				{
					ThisDataContainer.m_DataList.Add("$STARTNEWCHART$", -1d);
				}
			}			
			else if( FunName == "SETDRAWCOLOR")
			{
				if(theParameterList.Count != 1)
				{
					IncorrectParameter(theitem, theParameterList);
					theitem.m_TokenValue = 0.0f;
					return true;
				}
				else
				{
					// The colour argument is stored in the key after the marker prefix, with value
					// 0, because the list entries pair a text key with a number.
					ThisDataContainer.m_DataList.Add("$SETDRAWCOLOR$"+ theParameterList[0].ToString(), 0d);
				}
			}
			else if( FunName == "SETCOLORSETS")
			{
				if(theParameterList.Count != 1)
				{
					IncorrectParameter(theitem, theParameterList);
					theitem.m_TokenValue = 0.0f;
					return true;
				}
				else
				{
					ThisDataContainer.m_DataList.Add("$SETCOLORSETS$"+ theParameterList[0].ToString(), 0d);
				}
			}
			else if( FunName == "GETPROPERTIE"
					|| FunName == "GETLOOKUPDATAITEM")
			{
				if( theParameterList.Count != 1)
				{
					IncorrectParameter(theitem, theParameterList);
					theitem.m_TokenValue = "";
					return true;
				}
				// After SELECTMODULE has filled m_ResultList, returns a FormDataList that maps
				// each result's name to the requested property, one entry per result.
				if( ThisDataContainer.m_ResultList != null)
				{
					string facetName = theParameterList[0].ToString();
					FormDataList list = new FormDataList();
					for( int i=0; i<ThisDataContainer.m_ResultList.Count; i++)
					{
						DataContainer container = ThisDataContainer.m_ResultList[i];
						string name = container.m_Properties.ItemString(facetName);
						list.AddItem(container.m_Name, name);
					}
					theitem.m_TokenValue = list;
					return true;
				}
				// A lookup dialog or popup menu that is not loaded yet takes its record ID from
				// the hybrid value of the current control and loads that record before the
				// property is read. A stored hybrid value with ItemDataID 42 loads record 42 of
				// the lookup module.
				if( ThisDataContainer.m_Properties.RecordID == 0)
				{
					if( ThisDataContainer.m_Type == DATACONTAINERTYPE.LOOKUPDIALOG
						|| ThisDataContainer.m_Type == DATACONTAINERTYPE.POPUPMENU)
					{
						HybridItem hItem = new HybridItem( ItemString(m_CurrentCtrlItem.m_Name) );
						ThisDataContainer.m_Properties.RecordID = (int)hItem.ItemDataID;
						GetLookupDataSet(ThisDataContainer, ThisDataContainer.m_Properties.RecordID);
					}
				}
				theitem.m_TokenValue = ThisDataContainer.m_Properties.ItemString(theParameterList[0].ToString());
			}
			else if( FunName == "LOADDATA")
			{
				if( theParameterList.Count != 1)
				{
					IncorrectParameter(theitem, theParameterList);
					theitem.m_TokenValue = "";
					return true;
				}
				// 强制重新从数据库装载数据
				ThisDataContainer.m_Properties.RecordID = -1;
				GetSystemModuleDataSet(ThisDataContainer, theParameterList[0].ToString());
			}
			else if( FunName == "LOADMODULEDATA")
			{
				if( theParameterList.Count != 1)
				{
					IncorrectParameter(theitem, theParameterList);
					theitem.m_TokenValue = "";
					return true;
				}
				// 强制重新从数据库装载数据
				ThisDataContainer.m_Properties.RecordID = -1;
				GetModuleDataSet(ThisDataContainer, theParameterList[0].ToString());
			}
			else if( FunName == "SELECTMODULE")
			{
				// SELECTMODULE and CREATEMODULE default the UniqueKey property to "recordid",
				// which names each result container in SelectModuleRecord.
				if( ThisDataContainer.m_Properties.ItemString("UniqueKey").Length == 0)
				{
					ThisDataContainer.m_Properties.AddItem("UniqueKey", "recordid");
				}
				theitem.m_TokenValue = SelectModuleRecord(ThisDataContainer);
				return true;
			}
			else if( FunName == "CREATEMODULE")
			{
				if( ThisDataContainer.m_Properties.ItemString("UniqueKey").Length == 0)
				{
					ThisDataContainer.m_Properties.AddItem("UniqueKey", "recordid");
				}
				theitem.m_TokenValue = CreateModuleRecord(ThisDataContainer);
				return true;
			}
			else if( FunName == "UPDATEMODULE")
			{
				theitem.m_TokenValue = UpdateModuleRecord(ThisDataContainer);
			}
			else if( FunName == "FINDDATA")
			{
				// FINDDATA and LOADAVAILABLEDATA use this set's RecordID as text when no key is
				// given. The result is the found record ID, or 0.
				string keyvale;
				if( theParameterList.Count == 0)
				{
					keyvale = RecordID.ToString();
				}
				else
				{
					keyvale = theParameterList[0].ToString();
				}
				// 强制重新从数据库装载数据
				ThisDataContainer.m_Properties.RecordID = -1;
				theitem.m_TokenValue = FindModuleDataSet(ThisDataContainer, keyvale);
			}
			else if( FunName == "LOADAVAILABLEDATA")
			{
				string keyvale;
				if( theParameterList.Count == 0)
				{
					keyvale = RecordID.ToString();
				}
				else
				{
					keyvale = theParameterList[0].ToString();
				}
				// 强制重新从数据库装载数据
				ThisDataContainer.m_Properties.RecordID = -1;
				theitem.m_TokenValue = GetSystemAvailableModuleDataSet(ThisDataContainer, keyvale);
			}
			
			else if( FunName == "GETRECORDCOUNT")
			{
				// Counts results from the last SELECTMODULE or CREATEMODULE; 0 before either has
				// run.
				if( ThisDataContainer.m_ResultList != null)
				{
					theitem.m_TokenValue = ThisDataContainer.m_ResultList.Count;
				}
				else
				{
					theitem.m_TokenValue = 0;
				}
				return true;
			}
			else if( FunName == "GETAVAILABLEDATACOUNT")
			{
				theitem.m_TokenValue = GetSystemAvailableModuleDataCount(ThisDataContainer);
			}
			
			else if( FunName == "ADDDICTIONARYITEM")
			{
				if( theParameterList.Count != 3)
				{
					IncorrectParameter(theitem, theParameterList);
					theitem.m_TokenValue = 0.0f;
					return true;
				}
				// The first argument names a property that holds a DocumentsObjectDictionary,
				// created on first use. If that property already holds something else, the pair is
				// dropped without an error.
				string keyvale = theParameterList[0].ToString();
				DocumentsObjectDictionary ODict = null;
				if( !ThisDataContainer.m_Properties.ItemExist(keyvale))
				{
					ODict = new DocumentsObjectDictionary("");
					ThisDataContainer.m_Properties.AddItem(keyvale, ODict);
				}
				else
				{
					object val = ThisDataContainer.m_Properties.GetObject(keyvale);
					if( val is DocumentsObjectDictionary)
					{
						ODict = (DocumentsObjectDictionary)val;
					}
				}
				if( ODict != null)
				{
					ODict.AddDictionaryElement(theParameterList[1].ToString(), theParameterList[2].ToString());
				}
			}
			else
			{
				DumpScriptError("无效名称 ({0})", FunName);
				return false;
			}
			return true;
		}
		
		/// <summary>
		/// Copies every property of the container into a new QUERYRESULT container appended to
		/// m_ResultList. The base version always returns 0.
		/// </summary>
		public virtual int CreateModuleRecord(DataContainer theContainerData)
		{
			if( theContainerData.m_ResultList == null)
			{
				theContainerData.m_ResultList = new DataContainerList();
			}
			DataContainer qResult = new DataContainer(theContainerData.m_Name, 
				DATACONTAINERTYPE.QUERYRESULT);
			theContainerData.m_ResultList.Add(qResult);
			foreach(FormData item in theContainerData.m_Properties.Values)
			{
				qResult.m_Properties.AddItem(item);
			}
			return 0;
		}
		/// <summary>
		/// The lookupname property names the module. Only modules of type 200 are searched, and any
		/// other type gives 0. The other GetSystem… wrappers below apply the same check; two of
		/// them also log the type.
		/// </summary>
		public virtual int FindModuleDataSet(DataContainer theContainerData, string keyvale)
		{
			string lookupname = theContainerData.m_Properties.ItemString("lookupname");
			GMSModule ModuleControlList = GetModuleControlInfo(lookupname);
			if( ModuleControlList == null)
			{
				return 0;
			}
			if( ModuleControlList.m_Type != 200)
			{
				return 0;
			}
			return FindModuleDataSet(theContainerData,
				ModuleControlList, keyvale);
		}
		public virtual int GetSystemAvailableModuleDataSet(DataContainer theContainerData, string keyvale)
		{
			string lookupname = theContainerData.m_Properties.ItemString("lookupname");
			GMSModule ModuleControlList = GetModuleControlInfo(lookupname);
			if( ModuleControlList == null)
			{
				return 0;
			}
			if( ModuleControlList.m_Type != 200)
			{
				return 0;
			}
			return GetModuleAvailableModuleDataSet(theContainerData,
				ModuleControlList, keyvale);
		}
		public virtual int GetSystemAvailableModuleDataCount(DataContainer theContainerData)
		{
			string lookupname = theContainerData.m_Properties.ItemString("lookupname");
			GMSModule ModuleControlList = GetModuleControlInfo(lookupname);
			if( ModuleControlList == null)
			{
				return 0;
			}
			if( ModuleControlList.m_Type != 200)
			{
				DumpScriptError("参数错误 ({0}, type={1})", lookupname, ModuleControlList.m_Type);
				return 0;
			}
			return GetModuleAvailableModuleDataCount(theContainerData,
				ModuleControlList);
		}
		public virtual void GetSystemModuleDataSet(DataContainer theContainerData, string keyvale)
		{
			string lookupname = theContainerData.m_Properties.ItemString("lookupname");
			GMSModule ModuleControlList = GetModuleControlInfo(lookupname);
			if( ModuleControlList == null)
			{
				return;
			}
			if( ModuleControlList.m_Type != 200)
			{
				DumpScriptError("参数错误 ({0}, type={1})", lookupname, ModuleControlList.m_Type);
				return;
			}
			GetSystemModuleDataSet(theContainerData, ModuleControlList.m_ModuleID, keyvale);
		}
		/// <summary>
		/// Appends the fields of the first cached reference record of the module to the container's
		/// properties. A missing data set returns early, and a failure reading the first record is
		/// ignored.
		/// </summary>
		public virtual void GetModuleDataSet(DataContainer theContainerData, string ModuleName)
		{
			RefDataObject RDataObject = GetReferenceDataSet(ModuleName);
			if( RDataObject == null)
			{
				return;
			}
			try
			{
				FormDataList record = RDataObject[0];
				theContainerData.m_Properties.AppendArray(record);	// 追加模块数据
			}
			catch( Exception )
			{
			}
		}
		public int GetModuleID()
		{
			if( m_GMSModule != null)
			{
				return m_GMSModule.m_ModuleID;
			}
			return 0;
		}
		public string GetModuleName()
		{
			if( m_GMSModule != null)
			{
				return m_GMSModule.ModuleName;
			}
			return "";
		}
		/// <summary>
		/// Copies values from newdata into matching items. Controls whose type is DATAJOIN or later
		/// are skipped, and so are controls with option 8192 or 4096. Names missing from newdata
		/// keep their current value.
		/// </summary>
		public void UpdateItems(FormDataList newdata)
		{
			if( m_GMSModule == null)
			{
				return;
			}
			try
			{
				foreach(InputControl item in m_GMSModule )
				{          
					if( (int)item.m_ItemType >= (int)CTRLITEMTYPE.DATAJOIN)
					{
						continue;
					}
					if( item.IsOptionOn(8192ul)
						|| item.IsOptionOn(4096ul)
						|| item.IsOptionOn(8192ul) )
					{
						continue;
					}
					if( newdata.ItemExist(item.m_Name) )
					{
						AddItem(item.m_Name, newdata[item.m_Name].Val);
					}
				}
			}
			catch(Exception)
			{
			}
		}

		/// <summary>
		/// A positive RecordID updates that row; otherwise the row is inserted and the new ID
		/// becomes this set's RecordID, which is then returned.
		/// </summary>
		public int UpdateTable(string tablename)
		{
			if( this.RecordID > 0 )
			{
				Update(tablename, this.RecordID);
			}
			else
			{
				this.RecordID = Insert(tablename);
			}
			return RecordID;
		}
		
		public DataContainer GetDataContainer(string ContainerName)
		{
			if( m_PageDataContainer == null)
			{
				return null;
			}
			return m_PageDataContainer[ContainerName];
		}
		/// <summary>
		/// Renames the container to the given key before adding it, so later lookups by that key
		/// find it.
		/// </summary>
		public void SetDataContainer(string ContainerName, DataContainer theDataContainer)
		{
			if( m_PageDataContainer == null)
			{
				m_PageDataContainer = new DataContainerList();
			}
			theDataContainer.m_Name = ContainerName;
			m_PageDataContainer.Add(theDataContainer);	
		}
		public bool ContainerItemExist(string ContainerName)
		{
			if( m_PageDataContainer == null)
			{
				return false;
			}
			return m_PageDataContainer.ItemExist(ContainerName);
		}
		public void SetCurrentItemHyperLink(object LinkObject)
		{
			if( (LinkObject is DataContainer) == false )
			{
				return;
			}
			DataContainer theHyperLink = (DataContainer)LinkObject;
			if( theHyperLink.IsType(DATACONTAINERTYPE.CROSSLINK) == false)
			{
				return;
			}
		}
		public string CurrentCtrlItemName
		{
			get
			{
				if( m_CurrentCtrlItem != null)
				{
					return m_CurrentCtrlItem.m_Name;
				}
				return "";
			}
		}
		/// <summary>
		/// Completes a container returned by a script, once only thanks to m_Finalize. An identity
		/// or serial-number container gets a "return" property with the generated value, for the
		/// current control's item ID. A chart container that has no data but names a DataSource is
		/// filled from that module.
		/// </summary>
		public virtual void FinalizeReturnObject(object Result)
		{
			if( Result == null)
			{
				return;
			}
			if( (Result is DataContainer)== false )
			{
				return;
			}
			DataContainer ReturnObject = (DataContainer)Result;
			if( ReturnObject.m_Finalize)
				return;
			ReturnObject.m_Finalize = true;
			
			if( ReturnObject.IsType(DATACONTAINERTYPE.IDENTITY))
			{
				if( m_CurrentCtrlItem != null)
				{
					string identity = GetIdentityData(ReturnObject, m_CurrentCtrlItem.m_RecordID);
					if( identity != null)
					{
						ReturnObject.m_Properties.AddItem("return", identity);
					}
				}
			}
			else if( ReturnObject.IsType(DATACONTAINERTYPE.SERIALNUMBER))
			{
				if( m_CurrentCtrlItem != null)
				{
					string identity = GetSerialNumberData(ReturnObject, m_CurrentCtrlItem.m_RecordID);
					if( identity != null)
					{
						ReturnObject.m_Properties.AddItem("return", identity);
					}
				}
			}
			else if( ReturnObject.IsType(DATACONTAINERTYPE.GRAPHICDATA))
			{
				if( ReturnObject.m_DataList.Count == 0)
				{
					string DataSource = ReturnObject.m_Properties.ItemString("DataSource");
					if( DataSource.Length > 0)
					{
						string DataOutputFormat = ReturnObject.m_Properties.ItemString("DataNameFormat");
						string DataName = ReturnObject.m_Properties.ItemString("DataName");
						if( DataName.Length == 0)
						{
							DataName = "CreateTime";
						}
						GetModuleAllRecordsItemData(
							ReturnObject.m_DataList, DataSource, DataName, DataOutputFormat);
					}
				}
			}
		}
		public virtual bool ConditionExpre( ExpressionItem theitem)
		{
			return theitem.IsTrue();
		}
		/// <summary>
		/// Cached lookup by module name. A load that returns null is not cached, so later calls try
		/// to load again.
		/// </summary>
		public RefDataObject GetReferenceDataSet(string ModuleName)
		{
			RefDataObject aDataSet = null;
			if( m_ReferenceData == null)
			{
				m_ReferenceData = new RefDataObjectList();
			}
			else
			{
				aDataSet = m_ReferenceData[ModuleName];
			}
			if( aDataSet == null)
			{
				aDataSet = LoadReferenceDataSet(ModuleName);
				if( aDataSet != null)
				{
					m_ReferenceData.Add(ModuleName, aDataSet);
				}
			}
			return aDataSet;
		}
		/// <summary>
		/// Runs every control's validation script and records a non-null result as that control's
		/// error. The re-entry check comes before the increment and the try, so a refused call
		/// leaves the counter unchanged, and the finally block undoes the increment on every other
		/// path. Any exception ends the pass without being reported, keeping the errors found so
		/// far.
		/// </summary>
		public void DataSaveValidation()
		{
			m_ItemProfileList = null;
			m_ErrorMessage = new System.Text.StringBuilder();
			if( m_ProcessHandle.ErrorScanLevel >= 10)
			{
				InternalErrorScan(null);	
			}
			if( m_ProcessHandle.m_DeadLoopCount > 8)
			{
				DataProcessorsBase.PrintError("ScanExpressionItem", "0.0.0.0", "表达式死循环");
				throw new ScriptException("???? 表达式死循环!", ExceptionErrorCode.SCRIPT_ERROR);
			}
			m_ProcessHandle.m_DeadLoopCount ++ ;
			try
			{
				if( m_GMSModule == null) return;
				foreach(InputControl item in m_GMSModule )
				{          
					if( item.m_Validation.Length > 0)
					{
						SetCurrenWorkingItem(item);
						object result = ScriptExecute(item.m_Validation);
						if( result != null)
						{
							SetDataSaveValidationError(result.ToString());
						}
					}
				}
				return;
			}
			catch(Exception)
			{
			}
			finally
			{
				m_ProcessHandle.m_DeadLoopCount --;
			}
		}
	
		/// <summary>
		/// Converts a script result according to the control's data type. Type 1 stores a truncated
		/// long, so "3.7" becomes 3; types 5 and 6 store the float; anything else stores the text.
		/// Hybrid items and null results leave the stored value unchanged, and conversion errors
		/// are ignored.
		/// </summary>
		public void UpdateItem(InputControl theCtrlItem, object result)
		{
			try
			{
				if( result != null)
				{
					if( theCtrlItem.m_ItemType != CTRLITEMTYPE.HYBRIDITEM)
					{
						if(theCtrlItem.m_DataType == 1)
						{
							this.AddItem(theCtrlItem.m_Name, (long)WebPageLib.ConvertToFloat(result.ToString()));
						}
						else if(theCtrlItem.m_DataType == 6)
						{
							this.AddItem(theCtrlItem.m_Name, WebPageLib.ConvertToFloat(result.ToString()));
						}
						else if(theCtrlItem.m_DataType == 5)
						{
							this.AddItem(theCtrlItem.m_Name, WebPageLib.ConvertToFloat(result.ToString()));
						}
						else if(theCtrlItem.m_DataType == 32)
						{
							this.AddItem(theCtrlItem.m_Name, result.ToString());
						}
						else
						{
							this.AddItem(theCtrlItem.m_Name, result.ToString());
						}
					}
				}
			}
			catch(Exception)
			{
			}
		}
		
		/// <summary>
		/// Main recompute pass. Values are stored as soon as each control is computed, so later
		/// controls in module order see earlier results. For module types 100 and 101 every control
		/// is recomputed, from its expression or else from the record's global value. Otherwise
		/// only computed control types are recomputed, and templates are rendered. Script errors
		/// are passed up; other errors are logged.
		/// </summary>
		public void ScanExpressionItem()
		{
			if(m_ProcessHandle.m_DeadLoopCount > 8)
			{
				DataProcessorsBase.PrintError("ScanExpressionItem", "0.0.0.0", "表达式死循环");
				throw new ScriptException("???? 表达式死循环!", ExceptionErrorCode.SCRIPT_ERROR);
			}
			m_ProcessHandle.m_DeadLoopCount ++ ;
			try
			{
				if( m_ProcessHandle.ErrorScanLevel >= 10)
				{
					InternalErrorScan(null);	
				}
				if( m_GMSModule == null) return;
				// CreateTime is filled before any expression runs, because CREATETIME and
				// ModuleCreateTime depend on it.
				if(ExpressionItem.IsEmpty(ValueDateTime("createtime")))
				{
					this.AddDateTimeItem("CreateTime", DateTime.Now);
				}
				foreach(InputControl theCtrlItem in m_GMSModule )
				{          
					object result;
                    if (m_GMSModule.m_Type == 100
                        || m_GMSModule.m_Type == 101)
                    {
                        if (theCtrlItem.m_Expression.Length > 0)
                        {
                            result = ScriptExecute(theCtrlItem.m_Expression);
                        }
                        else
                        {
                            result = GetGlobalTokenValue(theCtrlItem.m_Name);
                        }
                        UpdateItem(theCtrlItem, result);
                        continue;
                    }

					if( theCtrlItem.m_ItemType==CTRLITEMTYPE.EXPRESSION
						|| theCtrlItem.m_ItemType==CTRLITEMTYPE.PREEXPRESSION
						|| theCtrlItem.m_ItemType==CTRLITEMTYPE.VARIABLE
						|| theCtrlItem.m_ItemType==CTRLITEMTYPE.HYBRIDITEM
						|| (IsSubmitMode && theCtrlItem.m_ItemType==CTRLITEMTYPE.DATAJOIN) )
					{
						// Controls with search index type 2 are skipped outside submit mode;
						// ScanIdentityItem handles them separately.
						if( theCtrlItem.m_SearchIndexType == 2 && !IsSubmitMode)
						{
						}
						else
						{
							// A control marked do-not-modify keeps a value it already has; only an
							// empty one is computed.
							if( theCtrlItem.IsItemDoNotModify
								&& !ExpressionItem.IsEmpty(GetObject(theCtrlItem.m_Name)))
							{
							}
							else
							{
								SetCurrenWorkingItem(theCtrlItem);
								result = ScriptExecute(theCtrlItem.m_Expression);
								UpdateItem(theCtrlItem, result);
							}
						}
					}
					else if( theCtrlItem.m_ItemType== CTRLITEMTYPE.TEMPLATE)
					{
						RenderingTemplate(theCtrlItem);
					}
				}
				return;
			}
			catch(ScriptException Exp)
			{
				Exp.SetErrorSource("ScanExpressionItem");
				throw Exp;
			}
			catch(Exception Exp)
			{
				DumpScriptError(Exp.Message);
				DumpError(Exp);
			}
			finally
			{
				m_ProcessHandle.m_DeadLoopCount --;
			}
		}
		public void CleanItemIdentity()
		{
			if( m_CurrentCtrlItem != null)
			{
				this.AddItem(m_CurrentCtrlItem.m_Name, "");
			}
		}
		/// <summary>
		/// Gives numbers to search-index controls of type 2 that do not yet hold a valid identity,
		/// and renders templates in the same list. The first exception ends the pass without being
		/// reported.
		/// </summary>
		public void ScanIdentityItem()
		{
			try
			{
				if( m_GMSModule == null) return;
				foreach(InputControl theCtrlItem in m_GMSModule.m_SearchIndexList  )
				{          
					if( theCtrlItem.m_SearchIndexType == 2 )
					{
						// 如果目前的数据内部已经包含的编码，则不用重新产生编号
						if( IsIdentityValid(GetTokenValue(theCtrlItem.m_Name)))
						{
						}
						else
						{
							SetCurrenWorkingItem(theCtrlItem);
							object result = ScriptExecute(theCtrlItem.m_Expression);
							if( result != null)
							{
								this.AddItem(theCtrlItem.m_Name, result.ToString());
							}
						}
					}
					else if( theCtrlItem.m_ItemType== CTRLITEMTYPE.TEMPLATE)
					{
						RenderingTemplate(theCtrlItem);
					}
				}
			}
			catch(Exception)
			{
			}
		}
		
		/// <summary>
		/// Pre-pass run over PREEXPRESSION controls and templates, with the same type conversion as
		/// UpdateItem. Unlike ScanExpressionItem it has no re-entry counter and expects m_GMSModule
		/// to be set.
		/// </summary>
		public void ScanPreExpressionItem()
		{
			if(ExpressionItem.IsEmpty(ValueDateTime("createtime")))
			{
				this.AddDateTimeItem("CreateTime", DateTime.Now);
			}
			foreach(InputControl theCtrlItem in m_GMSModule )
			{          
				if( theCtrlItem.m_ItemType==CTRLITEMTYPE.PREEXPRESSION)
				{
					SetCurrenWorkingItem(theCtrlItem);

					if( theCtrlItem.IsItemDoNotModify
						&& !ExpressionItem.IsEmpty(GetObject(theCtrlItem.m_Name)))
					{
					}
					else
					{
						object result = ScriptExecute(theCtrlItem.m_Expression);
						if( result != null)
						{
							try
							{
								if(theCtrlItem.m_DataType == 1)
								{
									this.AddItem(theCtrlItem.m_Name, (long)WebPageLib.ConvertToFloat(result.ToString()));
								}
								else if(theCtrlItem.m_DataType == 6)
								{
									this.AddItem(theCtrlItem.m_Name, WebPageLib.ConvertToFloat(result.ToString()));
								}
								else if(theCtrlItem.m_DataType == 5)
								{
									this.AddItem(theCtrlItem.m_Name, WebPageLib.ConvertToFloat(result.ToString()));
								}
								else if(theCtrlItem.m_DataType == 32)
								{
									this.AddItem(theCtrlItem.m_Name, result.ToString());
								}
								else
								{
									this.AddItem(theCtrlItem.m_Name, result.ToString());
								}
							}
							catch(Exception)
							{
							}
						}
					}
				}
				else if( theCtrlItem.m_ItemType== CTRLITEMTYPE.TEMPLATE)
				{
					SetCurrenWorkingItem(theCtrlItem);
					RenderingTemplate(theCtrlItem);
				}
			}
		}
		
		/// <summary>
		/// Reads from iPos up to "%&gt;" and moves past it; without a closing mark it reads to the
		/// end. The check of iPos+1 relies on the padding RenderingTemplate appends to the string.
		/// </summary>
		public string GetNextToken(string strLine, ref int iPos)
		{
			System.Text.StringBuilder tkstr = new System.Text.StringBuilder();
			while( iPos < strLine.Length)
			{
				if( strLine[iPos] == '%' && strLine[iPos+1] == '>')
				{
					iPos += 2;
					break;
				}
				tkstr.Append( strLine[iPos++]);
			}
			return tkstr.ToString();
		}
		/// <summary>
		/// Unicode separators plus the ASCII and full-width commas and the enumeration comma count
		/// as separators, and so does '.'.
		/// </summary>
		public bool IsSeparator(char c)
		{
			if( Char.IsSeparator(c) ) return true;
			if( c == '.') return true;
			if( c == ',') return true;
			if( c == '、') return true;
			if( c == '，') return true;
			return false;
		}

		/// <summary>
		/// Expands "&lt;%=…%&gt;" tags in a control's template and stores the text as that item's
		/// value. A tag without "(" names an item: "False" or "无" drops it entirely, "True" or "有"
		/// outputs only its label, and any other value outputs the label followed by the value. A
		/// tag with "(" is evaluated as an expression. Separators at the start and repeated
		/// identical separators are dropped.
		/// </summary>
		public void RenderingTemplate(InputControl theCtrlItem)
		{
			System.Text.StringBuilder OutBuf = new System.Text.StringBuilder();
			try
			{
				int iPos = 0;
				char lastchar = ' ';
			
				int BufLen = theCtrlItem.m_Expression.Length;
				// Eleven spaces of padding make the look-ahead at iPos+1 and iPos+2 valid near the
				// end. The loop stops at the original length, so the padding is never copied.
				string strLine = theCtrlItem.m_Expression + "           ";
				while( iPos < BufLen)
				{
					//处理标签
					if( strLine[iPos] == '<' && strLine[iPos+1] == '%' && strLine[iPos+2] == '=' )
					{
						iPos += 3;
						string aToken = GetNextToken(strLine, ref iPos);
						if( aToken.IndexOf("(") < 0)
						{
							GMSModule theModule = m_GMSModule;
							string result = "";
							string controlName = aToken;
							if( controlName.IndexOf(".") < 0)
							{
								result = ItemString( controlName);
							}
							else
							{
								// For "Module.Item" the value comes from that module's reference
								// data at ModuleCreateTime, and the label comes from the module
								// definition the process handle returns.
								string[] namePairs = controlName.Split(new char[]{'.'});
								controlName = namePairs[namePairs.Length-1];
								string refName = namePairs[namePairs.Length-2];
								RefDataObject refObject = GetReferenceDataSet(refName);
								if( refObject != null)
								{
									result = refObject.ItemString(controlName, ModuleCreateTime);
								}
								theModule = m_ProcessHandle.GetCurrentCtrlList(refName);
							}
								
							if( !(result == "False" || result== "无"))
							{
								if( result == "True" || result== "有")
								{
									InputControl ctrlObject = theModule[controlName];
									OutBuf.Append( WebPageLib.RemoveNoneChineseText(ctrlObject.m_Text));
									lastchar = ' ';
								}
								else
								{
									InputControl ctrlObject = theModule[controlName];
									OutBuf.Append( WebPageLib.RemoveNoneChineseText(ctrlObject.m_Text));
									OutBuf.Append( result);
									lastchar = ' ';
								}
							}
						}
						else if( aToken.Length > 0)
						{
							//分析表达式
							object name = RenderingExpression(aToken);
							if( name != null)
							{
								OutBuf.Append( name.ToString());
								lastchar = ' ';
							}
						}
					}
					else if( IsSeparator(strLine[iPos]) && OutBuf.Length==0)
					{
						iPos ++;
					}
					else if( IsSeparator(strLine[iPos]) && lastchar==strLine[iPos])
					{
						iPos ++;
					}
					else
					{
						lastchar = strLine[iPos ++];
						OutBuf.Append(lastchar);
					}
				}
			}
			catch(Exception)
			{
			}
			// Runs even after an exception, so a failing tag leaves the text rendered up to that
			// point.
			AddItem(theCtrlItem.m_Name, OutBuf.ToString());
		}

		/// <summary>
		/// Compares upper-cased text and stores the strings "True" and "False", as all comparison
		/// and logic operators here do, not booleans.
		/// </summary>
		public void func_NOTEQUALSIGN(ExpressionItem ItemX, ExpressionItem ItemA, ExpressionItem ItemB)
		{
			try
			{
				string sourceValue = ItemA.ToString().ToUpper();
				string Value = ItemB.ToString().ToUpper();
				
				if( sourceValue != Value)
				{
					ItemX.m_TokenValue = "True";
				}
				else
				{
					ItemX.m_TokenValue = "False";
				}
				ItemX.m_TokenType = TOKENTYPE.VALUE;
			}
			catch(Exception)
			{
			}
		}
		public void func_EQUALSIGN(ExpressionItem ItemX, ExpressionItem ItemA, ExpressionItem ItemB)
		{
			try
			{
				bool isEqual = false;
				// The comparison kind follows the right operand's runtime type. Double and Decimal
				// compare as doubles, Boolean and other types as upper-cased text, DateTime as
				// dates, and any type whose name contains "INT" as integers. So "5" = 5.0 compares
				// 5 with 5 and gives "True".
				string ObjectTypeName = ItemB.m_TokenValue.GetType().ToString().ToUpper();
				if( ObjectTypeName == "SYSTEM.CURRENCY" )
				{
					double sourceValue = ItemA.ToDouble();
					double Value = ItemB.ToDouble();
					if(sourceValue == Value)
					{
						isEqual = true;
					}
				}
				else if( ObjectTypeName == "SYSTEM.DOUBLE" )
				{
					double sourceValue = ItemA.ToDouble();
					double Value = ItemB.ToDouble();
					if(sourceValue == Value)
					{
						isEqual = true;
					}
				}
				else if( ObjectTypeName == "SYSTEM.DECIMAL" )
				{
					double sourceValue = ItemA.ToDouble();
					double Value = ItemB.ToDouble();
					if(sourceValue == Value)
					{
						isEqual = true;
					}
				}
				else if( ObjectTypeName == "SYSTEM.BOOLEAN" )
				{
					string sourceValue = ItemA.ToString().ToUpper();
					string Value = ItemB.ToString().ToUpper();
					if(sourceValue == Value)
					{
						isEqual = true;
					}
				}
				else if( ObjectTypeName == "SYSTEM.DATETIME" )
				{
					DateTime sourceValue = ItemA.ToDateTime();
					DateTime Value = ItemB.ToDateTime();
					if(sourceValue == Value)
					{
						isEqual = true;
					}
				}
				else if( ObjectTypeName.IndexOf("INT") >= 0 )
				{
					int sourceValue = ItemA.ToInteger();
					int Value = ItemB.ToInteger();
					if(sourceValue == Value)
					{
						isEqual = true;
					}
				}
				else
				{
					string sourceValue = ItemA.ToString().ToUpper();
					string Value = ItemB.ToString().ToUpper();
					if(sourceValue == Value)
					{
						isEqual = true;
					}
				}
				if( isEqual == true)
				{
					ItemX.m_TokenValue = "True";
				}
				else
				{
					ItemX.m_TokenValue = "False";
				}
			}
			catch(Exception)
			{
			}
		}
		/// <summary>
		/// The greater and less operators compare as dates when the right operand is a DateTime and
		/// as doubles otherwise.
		/// </summary>
		public void func_GREATSIGN(ExpressionItem ItemX, ExpressionItem ItemA, ExpressionItem ItemB)
		{
			try
			{
				if( ItemB.m_TokenValue.GetType().ToString().ToUpper() == "SYSTEM.DATETIME" )
				{
					DateTime sourceValue = ItemA.ToDateTime();
					DateTime Value = ItemB.ToDateTime();
				
					if( sourceValue > Value)
					{
						ItemX.m_TokenValue = "True";
					}
					else
					{
						ItemX.m_TokenValue = "False";
					}
				}
				else
				{
					double sourceValue = ItemA.ToDouble();
					double Value = ItemB.ToDouble();
				
					if( sourceValue > Value)
					{
						ItemX.m_TokenValue = "True";
					}
					else
					{
						ItemX.m_TokenValue = "False";
					}
					ItemX.m_TokenType = TOKENTYPE.VALUE;
				}
			}
			catch(Exception)
			{
			}
		}
		public void func_GREATEQUALSIGN(ExpressionItem ItemX, ExpressionItem ItemA, ExpressionItem ItemB)
		{
			try
			{
				if( ItemB.m_TokenValue.GetType().ToString().ToUpper() == "SYSTEM.DATETIME" )
				{
					DateTime sourceValue = ItemA.ToDateTime();
					DateTime Value = ItemB.ToDateTime();
				
					if( sourceValue >= Value)
					{
						ItemX.m_TokenValue = "True";
					}
					else
					{
						ItemX.m_TokenValue = "False";
					}
				}
				else
				{
					double sourceValue = ItemA.ToDouble();
					double Value = ItemB.ToDouble();
				
					if( sourceValue >= Value)
					{
						ItemX.m_TokenValue = "True";
					}
					else
					{
						ItemX.m_TokenValue = "False";
					}
					ItemX.m_TokenType = TOKENTYPE.VALUE;
				}
			}
			catch(Exception)
			{
			}
		}
		public void func_LESSSIGN(ExpressionItem ItemX, ExpressionItem ItemA, ExpressionItem ItemB)
		{
			try
			{
				if( ItemB.m_TokenValue.GetType().ToString().ToUpper() == "SYSTEM.DATETIME" )
				{
					DateTime sourceValue = ItemA.ToDateTime();
					DateTime Value = ItemB.ToDateTime();
				
					if( sourceValue < Value)
					{
						ItemX.m_TokenValue = "True";
					}
					else
					{
						ItemX.m_TokenValue = "False";
					}
				}
				else
				{
					double sourceValue = ItemA.ToDouble();
					double Value = ItemB.ToDouble();
				
					if( sourceValue < Value)
					{
						ItemX.m_TokenValue = "True";
					}
					else
					{
						ItemX.m_TokenValue = "False";
					}
					ItemX.m_TokenType = TOKENTYPE.VALUE;
				}
			}
			catch(Exception)
			{
			}
		}
		public void func_LESSEQUALSIGN(ExpressionItem ItemX, ExpressionItem ItemA, ExpressionItem ItemB)
		{
			try
			{
				if( ItemB.m_TokenValue.GetType().ToString().ToUpper() == "SYSTEM.DATETIME" )
				{
					DateTime sourceValue = ItemA.ToDateTime();
					DateTime Value = ItemB.ToDateTime();
				
					if( sourceValue <= Value)
					{
						ItemX.m_TokenValue = "True";
					}
					else
					{
						ItemX.m_TokenValue = "False";
					}
				}
				else
				{
					double sourceValue = ItemA.ToDouble();
					double Value = ItemB.ToDouble();
				
					if( sourceValue <= Value)
					{
						ItemX.m_TokenValue = "True";
					}
					else
					{
						ItemX.m_TokenValue = "False";
					}
					ItemX.m_TokenType = TOKENTYPE.VALUE;
				}
			}
			catch(Exception)
			{
			}
		}
		/// <summary>
		/// Dispatches on the left operand's type. Double and Decimal add as doubles, Boolean gives
		/// 0, DateTime gives an empty string, and integer types add as int, so 2 + "3" gives 5. Any
		/// other left type concatenates the text: "ab" + "cd" gives "abcd".
		/// </summary>
		public void func_PLUS(ExpressionItem ItemX, ExpressionItem ItemA, ExpressionItem ItemB)
		{
			try
			{
				string ObjectTypeName = ItemA.m_TokenValue.GetType().ToString().ToUpper();
				if( ObjectTypeName == "SYSTEM.CURRENCY" )
				{
					double sourceValue = ItemA.ToDouble();
					double Value       = ItemB.ToDouble();
					double Target      = sourceValue + Value;
				
					ItemX.m_TokenValue = Target;
				}
				else if( ObjectTypeName == "SYSTEM.DOUBLE" )
				{
					double sourceValue = ItemA.ToDouble();
					double Value       = ItemB.ToDouble();
					double Target      = sourceValue + Value;
				
					ItemX.m_TokenValue = Target;
				}
				else if( ObjectTypeName == "SYSTEM.DECIMAL" )
				{
					double sourceValue = ItemA.ToDouble();
					double Value       = ItemB.ToDouble();
					double Target      = sourceValue + Value;
				
					ItemX.m_TokenValue = Target;
				}
				else if( ObjectTypeName == "SYSTEM.BOOLEAN" )
				{
					ItemX.m_TokenValue = 0;
				}
				else if( ObjectTypeName == "SYSTEM.DATETIME" )
				{
					ItemX.m_TokenValue = "";
				}
				else if( ObjectTypeName.IndexOf("INT") >= 0 )
				{
					int sourceValue = ItemA.ToInteger();
					int Value       = ItemB.ToInteger();
					int Target      = sourceValue + Value;
				
					ItemX.m_TokenValue = Target;
				}
				else
				{
					string sourceValue = ItemA.ToString();
					string Value       = ItemB.ToString();
				
					ItemX.m_TokenValue = sourceValue + Value;
				}
				ItemX.m_TokenType = TOKENTYPE.VALUE;
			}
			catch(Exception)
			{
			}
		}
		public void func_SUBTRACT(ExpressionItem ItemX, ExpressionItem ItemA, ExpressionItem ItemB)
		{
			try
			{
				// A left type name containing "date" or "time", such as DateTime or TimeSpan,
				// subtracts as dates and yields a TimeSpan; anything else subtracts as doubles.
				string ObjectTypeName = ItemA.m_TokenValue.GetType().ToString().ToLower();
				if( ObjectTypeName.IndexOf("date") >=0 || ObjectTypeName.IndexOf("time") >= 0)
				{
					DateTime sourceValue = ItemA.ToDateTime();
					DateTime Value       = ItemB.ToDateTime();
					TimeSpan Target      = sourceValue - Value;
				
					ItemX.m_TokenValue = Target;
				}
				else
				{
					double sourceValue = ItemA.ToDouble();
					double Value       = ItemB.ToDouble();
					double Target      = sourceValue - Value;
				
					ItemX.m_TokenValue = Target;
				}
				ItemX.m_TokenType = TOKENTYPE.VALUE;
			}
			catch(Exception)
			{
			}
		}
		public void func_MULTIPLICATION(ExpressionItem ItemX, ExpressionItem ItemA, ExpressionItem ItemB)
		{
			try
			{
				double sourceValue = ItemA.ToDouble();
				double Value       = ItemB.ToDouble();
				double Target      = sourceValue * Value;
				
				ItemX.m_TokenValue = Target;
				ItemX.m_TokenType = TOKENTYPE.VALUE;
			}
			catch(Exception)
			{
			}
		}
		/// <summary>
		/// A zero divisor gives 0 instead of infinity or an exception.
		/// </summary>
		public void func_DIVISION(ExpressionItem ItemX, ExpressionItem ItemA, ExpressionItem ItemB)
		{
			try
			{
				double sourceValue = ItemA.ToDouble();
				double Value       = ItemB.ToDouble();
				double Target;
				if( Value == 0)
				{
					Target= 0;
				}
				else
				{
					Target= sourceValue / Value;
				}
				ItemX.m_TokenType = TOKENTYPE.VALUE;
				ItemX.m_TokenValue = Target;
			}
			catch(Exception)
			{
			}
		}
		/// <summary>
		/// Integer remainder on longs, with the sign of the dividend (-7 % 3 gives -1); a zero
		/// divisor gives 0.
		/// </summary>
		public void func_REMAINDER(ExpressionItem ItemX, ExpressionItem ItemA, ExpressionItem ItemB)
		{
			try
			{
				long sourceValue = ItemA.ToLong();
				long Value       = ItemB.ToLong();
				long Target;
				if( Value == 0)
				{
					Target= 0;
				}
				else
				{
					Target= sourceValue % Value;
				}
				ItemX.m_TokenType = TOKENTYPE.VALUE;
				ItemX.m_TokenValue = Target;
			}
			catch(Exception)
			{
			}
		}
		/// <summary>
		/// An operand is true only when its text is "TRUE" in any case, so 1 or "有" count as false.
		/// Both operands have already been evaluated, so there is no short-circuit.
		/// </summary>
		public void func_LOGICALAND(ExpressionItem ItemX, ExpressionItem ItemA, ExpressionItem ItemB)
		{
			try
			{
				string sourceValue = ItemA.ToString().ToUpper();
				string Value       = ItemB.ToString().ToUpper();
				
				if(sourceValue == "TRUE" && Value == "TRUE")
				{
					ItemX.m_TokenValue = "True";
				}
				else
				{
					ItemX.m_TokenValue = "False";
				}
				ItemX.m_TokenType = TOKENTYPE.VALUE;
			}
			catch(Exception)
			{
			}
		}
		public void func_LOGICALOR(ExpressionItem ItemX, ExpressionItem ItemA, ExpressionItem ItemB)
		{
			try
			{
				string sourceValue = ItemA.ToString().ToUpper();
				string Value       = ItemB.ToString().ToUpper();
				
				if(sourceValue == "TRUE" || Value == "TRUE")
				{
					ItemX.m_TokenValue = "True";
				}
				else
				{
					ItemX.m_TokenValue = "False";
				}
				ItemX.m_TokenType = TOKENTYPE.VALUE;
			}
			catch(Exception)
			{
			}
		}
		
		/// <summary>
		/// Reduces one token in place. A function call consumes its NAME and VALUE arguments up to
		/// FUNCTIONEND and becomes the result token. A binary operator needs VALUE tokens on both
		/// sides, writes its result into the left one and removes itself and the right one. It
		/// returns false only when a neighbour is not yet a value.
		/// </summary>
		public bool RenderingExpressionOperators(CustomExpression theExpression, int Index)
		{
			ExpressionItem theItem = theExpression[Index];
			if( theItem.m_TokenType == TOKENTYPE.FUNCTION)
			{
				int selectindex = Index + 1;
				bool hasFunction = false;
				CustomExpression paramList = new CustomExpression(null);
				while( selectindex < theExpression.Count)
				{
					ExpressionItem theAssign = theExpression[selectindex++];
					if( theAssign.m_TokenType == TOKENTYPE.FUNCTIONBEG)
					{
						continue;
					}
					else if( theAssign.m_TokenType == TOKENTYPE.FUNCTIONEND )
					{
						break;
					}
					else if( theAssign.m_TokenType == TOKENTYPE.FUNCTION )
					{
						// When a nested call appears before FUNCTIONEND, the outer call is left
						// untouched on this pass.
						hasFunction = true;
						break;
					}
					else if( theAssign.m_TokenType == TOKENTYPE.NAME
						|| theAssign.m_TokenType == TOKENTYPE.VALUE)
					{
						paramList.Add( theAssign );
					}
				}
				if( hasFunction == false)
				{
					this.PraseExpressionFunction(theExpression[Index], paramList);
					theExpression[Index].m_TokenType = TOKENTYPE.VALUE;
					// Removes everything after the function token up to its closing token. For
					// [SUM, (, @x, )] at index 0, indices 3, 2 and 1 go, leaving the SUM token
					// holding the result.
					for( int i=selectindex-1; i>Index; i--)
					{
						theExpression.RemoveAt(i);
					}
				}
				return true;
			}
			if( theItem.m_TokenType == TOKENTYPE.RETURN)
			{
				theExpression.RemoveAt(Index);
				return true;
			}
			if( theExpression[Index-1].m_TokenType != TOKENTYPE.VALUE )
			{
				return false;
			}
			if( theExpression[Index+1].m_TokenType != TOKENTYPE.VALUE )
			{
				return false;
			}
			if( theItem.m_TokenType == TOKENTYPE.MULTIPLICATION)
			{
				func_MULTIPLICATION(theExpression[Index-1], 
					theExpression[Index-1],
					theExpression[Index+1]);
			}
			else if( theItem.m_TokenType == TOKENTYPE.DIVISION)
			{
				func_DIVISION(theExpression[Index-1], 
					theExpression[Index-1],
					theExpression[Index+1]);
			}
			else if( theItem.m_TokenType == TOKENTYPE.REMAINDER)
			{
				func_REMAINDER(theExpression[Index-1], 
					theExpression[Index-1],
					theExpression[Index+1]);
			}
			else if( theItem.m_TokenType == TOKENTYPE.PLUS)
			{
				func_PLUS(theExpression[Index-1], 
					theExpression[Index-1],
					theExpression[Index+1]);
			}
			else if( theItem.m_TokenType == TOKENTYPE.SUBTRACT)
			{
				func_SUBTRACT(theExpression[Index-1], 
					theExpression[Index-1],
					theExpression[Index+1]);
			}
			else if( theItem.m_TokenType == TOKENTYPE.EQUALSIGN)
			{
				func_EQUALSIGN(theExpression[Index-1], 
					theExpression[Index-1],
					theExpression[Index+1]);
			}
			else if( theItem.m_TokenType == TOKENTYPE.NOTEQUALSIGN)
			{
				func_NOTEQUALSIGN(theExpression[Index-1], 
					theExpression[Index-1],
					theExpression[Index+1]);
			}
			else if( theItem.m_TokenType == TOKENTYPE.LESSSIGN)
			{
				func_LESSSIGN(theExpression[Index-1], 
					theExpression[Index-1],
					theExpression[Index+1]);
			}
			else if( theItem.m_TokenType == TOKENTYPE.LESSEQUALSIGN)
			{
				func_LESSEQUALSIGN(theExpression[Index-1], 
					theExpression[Index-1],
					theExpression[Index+1]);
			}
			else if( theItem.m_TokenType == TOKENTYPE.GREATSIGN)
			{
				func_GREATSIGN(theExpression[Index-1], 
					theExpression[Index-1],
					theExpression[Index+1]);
			}
			else if( theItem.m_TokenType == TOKENTYPE.GREATEQUALSIGN)
			{
				func_GREATEQUALSIGN(theExpression[Index-1], 
					theExpression[Index-1],
					theExpression[Index+1]);
			}
			else if( theItem.m_TokenType == TOKENTYPE.LOGICALOR)
			{
				func_LOGICALOR(theExpression[Index-1], 
					theExpression[Index-1],
					theExpression[Index+1]);
			}
			else if( theItem.m_TokenType == TOKENTYPE.LOGICALAND)
			{
				func_LOGICALAND(theExpression[Index-1], 
					theExpression[Index-1],
					theExpression[Index+1]);
			}
			else if( theItem.m_TokenType == TOKENTYPE.SETVALUE)
			{
				// Assignment copies the right value into the left token; the removals below then
				// collapse "a = b" to a single token.
				theExpression[Index-1].m_TokenValue = theExpression[Index+1].m_TokenValue;
				theExpression[Index-1].m_TokenType = TOKENTYPE.VALUE;
			}
			theExpression.RemoveAt(Index+1);
			theExpression.RemoveAt(Index);
			return true;
		}

		/// <summary>
		/// Evaluates one expression line. After resolving names, a single token is returned as it
		/// is. An assignment operator hands the whole text to ScriptBase. Otherwise it reduces at
		/// most 500 times while more than two tokens remain. The counter counts the calls in
		/// progress, so it limits the nesting depth to 21; ScriptExecute(string) resets it.
		/// </summary>
		public object RenderingExpression(string expression)
		{
			CustomExpression theExpression;
			try
			{
				if(++m_ProcessHandle.m_RenderingDeadLoopCount > 21)
				{
					DataProcessorsBase.PrintError("RenderingExpression", "0.0.0.0", "表达式死循环");
					throw new ScriptDeadLoopException("???? 表达式死循环!", ExceptionErrorCode.SCRIPT_ERROR);
				}
				
				theExpression = new CustomExpression(expression.Trim());
				GetExpressionNameValue(theExpression);
				if(theExpression.Count == 1)
				{
					return theExpression[0].m_TokenValue;
				}
				int iStepCount = 0;
				int iScanPriority = theExpression.ScanPriority();
				if(theExpression[iScanPriority].m_TokenType == TOKENTYPE.SETVALUE)
				{
					ScriptText theScript = new ScriptText(expression);
					ScriptLineList sList = new ScriptLineList();
					theScript.BuildScriptLineList(sList, 0);
					ScriptBase theScriptExecutor = new ScriptBase(this);
					return theScriptExecutor.ScriptExecute(sList);
				}

				while( iStepCount++ < 500
					&& theExpression.Count > 2 && iScanPriority >= 0)
				{
					RenderingExpressionOperators(theExpression, iScanPriority);
					iScanPriority = theExpression.GetHighPriority();
				}
				return theExpression.GetFinalValue();
			}
			catch(ScriptException Exp)
			{
				Exp.SetErrorSource(expression);
				DumpScriptError(Exp.Message);
				throw Exp;
			}
			finally
			{
				m_ProcessHandle.m_RenderingDeadLoopCount --;
			}
		}

		public object ScriptExecute(InputControl theCtrlItem)
		{
			return ScriptExecute(theCtrlItem, theCtrlItem.m_Expression);
		}
		/// <summary>
		/// A null or empty expression returns null without changing the current control.
		/// </summary>
		public object ScriptExecute(InputControl theCtrlItem, string expression)
		{
			if( expression == null || expression.Length == 0)
			{
				return null;
			}
			SetCurrenWorkingItem(theCtrlItem);
			return (ScriptExecute(expression));
		}

		/// <summary>
		/// Resets the rendering counter, then sends a one-line script to RenderingExpression and a
		/// longer one to ScriptBase. Script errors are logged with the script text and passed up.
		/// </summary>
		public object ScriptExecute(string pScript)
		{
			m_ProcessHandle.m_RenderingDeadLoopCount = 0;
			
			ScriptText theScript = new ScriptText( pScript );
			ScriptLineList sList = new ScriptLineList();
			theScript.BuildScriptLineList(sList, 0);
			if( theScript.m_LineCount == 1)
			{
				return RenderingExpression( pScript );
			}
			
			try
			{
				ScriptBase theScriptExecutor = new ScriptBase(this);
				return theScriptExecutor.ScriptExecute(sList);
			}
			catch(ScriptException Exp)
			{
				DumpScriptError("{0}, Script:{1}", Exp.Message, pScript);
				throw Exp;
			}
			catch(ScriptDeadLoopException Exp)
			{
				DumpScriptError("{0}, Script:{1}", Exp.Message, pScript);
				throw Exp;
			}
		}
		
		/// <summary>
		/// For a NAME token, m_TokenValue holds the name, which is looked up; any other token
		/// returns its value. Exceptions give null.
		/// </summary>
		public object GetTokenValue(ExpressionItem theExpItem)
		{
			try
			{
				if( theExpItem.m_TokenType == TOKENTYPE.NAME)
				{
					string tkName = (string)theExpItem.m_TokenValue;
					return GetTokenValue(tkName);
				}
				else
				{
					return theExpItem.m_TokenValue;
				}
			}
			catch(Exception)
			{
			}
			return null;
		}
		
		public virtual string GetItemText(string ItemName)
		{
			return GetItemText(ItemName, -1);
		}
		
		
		/// <summary>
		/// "Module.Item" returns the definition of Module, and a plain name returns the current
		/// module. A failing lookup also falls back to the current module.
		/// </summary>
		public GMSModule GetTokenModule(string ItemName)
		{
			try
			{
				if( ItemName.IndexOf(".") > 0)
				{
					string[] nameSegment = ItemName.Split(new Char[]{'.'});
					ItemName = nameSegment[nameSegment.Length-1];
					string ModuleName = nameSegment[nameSegment.Length-2];
					return GetModuleControlInfo(ModuleName);
				}
			}
			catch(Exception)
			{
			}
			return m_GMSModule;
		}
	
		/// <summary>
		/// Finds the control by name in the module named before the dot, or in the current module.
		/// An unknown module or control gives null.
		/// </summary>
		public InputControl GetItemInputControl(string ItemName)
		{
			try
			{
				GMSModule theModule;
				if( (ItemName).IndexOf(".") > 0)
				{
					string[] nameSegment = ItemName.Split(new Char[]{'.'} );
					ItemName = nameSegment[nameSegment.Length-1];
					string ModuleName = nameSegment[nameSegment.Length-2];
					theModule = GetModuleControlInfo(ModuleName);
				}
				else
				{
					theModule = m_GMSModule;
				}
				return theModule[ItemName];
			}
			catch(Exception)
			{
			}
			return null;
		}
		
		/// <summary>
		/// Resolves the value and the control from the same module, then formats through
		/// RenderingItemText. Any failure gives an empty string.
		/// </summary>
		public virtual string GetItemText(string ItemName, int index)
		{
			GMSModule theModule;
			string result = "";
			try
			{
				object itemValue;
				if( (ItemName).IndexOf(".") > 0)
				{
					string[] nameSegment = ItemName.Split(new Char[]{'.'} );
					ItemName = nameSegment[nameSegment.Length-1];
					string ModuleName = nameSegment[nameSegment.Length-2];
					theModule = GetModuleControlInfo(ModuleName);
					itemValue = GetTokenValue(ModuleName, ItemName, index);
				}
				else
				{
					theModule = m_GMSModule;
					itemValue = GetTokenValue(null, ItemName, index);
				}
				InputControl theCtrlItem = theModule[ItemName];
				result = RenderingItemText(theCtrlItem, itemValue);
			}
			catch(Exception)
			{
			}
			return result;
		}
		public string RenderingItemText(string ItemName, int index)
		{
			object ItemValue;
			if( index < 0)
			{
				ItemValue = GetTokenValue(ItemName);
			}
			else
			{
				ItemValue = GetTokenValue(ItemName, index);
			}
			if( ItemValue == null)
			{
				return "";
			}
			InputControl theCtrlItem = GetItemInputControl(ItemName);
			if( theCtrlItem == null)
			{
				return "";
			}
			return RenderingItemText(theCtrlItem, ItemValue.ToString());
		}
		
		/// <summary>
		/// Turns a stored value into display text. A department list shows the department name,
		/// with IDs below 1 giving an empty string. A value set containing "|" goes to the
		/// multi-field helper. A plain comma list uses the value as a zero-based index, so the list
		/// "A,B" with value 1 gives "B". Hybrid items show their text, and other controls use their
		/// display format. Any failure, such as a negative index, gives an empty string.
		/// </summary>
		public string RenderingItemText(InputControl theCtrlItem, object result)
		{
			string OutBuf = "";
			try
			{
				string strItems;
				if( theCtrlItem.m_ItemType == CTRLITEMTYPE.DEPARTMENTLIST )
				{
					int depid = Utils.GetObjectIntegerValue(result);
					if( depid < 1)
					{
						return "";
					}
					return GetDepartmentName(depid);
				}
				else
				{
					strItems = GetLookupValueSet(theCtrlItem);
					if( strItems != null && strItems.Length > 0)
					{
						if( strItems.IndexOf("|") >=0 ) // 合成的内容
						{
							OutBuf = WebPageLib.ConstantMultiFielsNumberValue(
							                                                  strItems, result==null?"":result.ToString());
						}
						else // 非合成的内容
						{
							int val=Utils.GetObjectIntegerValue(result);
							string[] Literals = strItems.Split(new Char[]{','});
							if( val < Literals.Length)
							{
								OutBuf = Literals[val];
							}
							else
							{
								OutBuf = "";
							}
						}
					}
					else if( theCtrlItem.m_ItemType == CTRLITEMTYPE.HYBRIDITEM )
					{
						HybridItem hItem = new HybridItem(result);
						OutBuf = hItem.Text;
					}
					else
					{
						if( result == null)
						{
							OutBuf = "";
						}
						else
						{
							OutBuf = theCtrlItem.GetItemDisplayFormatText(result);
						}
					}
				}
			}
			catch(Exception)
			{
			}
			return OutBuf;
		}
		public virtual object GetTokenValue(string ItemName)
		{
			return GetTokenValue(ItemName, -1);
		}
		/// <summary>
		/// "VALUE" means the current control, and "A.B" means item B of module A. With more
		/// segments only the last two count. A plain name reads this module.
		/// </summary>
		public virtual object GetTokenValue(string ItemName, int index)
		{
			if( ItemName == "VALUE")
			{
				return GetTokenValue(null,m_CurrentCtrlItem.m_Name, index);
			}
			else if( ItemName.IndexOf(".") > 0)
			{
				string[] nameSegment = ItemName.Split(new Char[]{'.'} );
				ItemName = nameSegment[nameSegment.Length-1];
				string ModuleName = nameSegment[nameSegment.Length-2];
				return GetTokenValue(ModuleName, ItemName, index);
			}
			else
			{
				return GetTokenValue(null, ItemName, index);
			}
		}
		/// <summary>
		/// Reads an item from another module or from this one. A named module that is not a system
		/// alias must exist, unless IsProjectManagementGroup allows falling back to the global
		/// value. A module that is not one-to-many also reads the global value. Then a container of
		/// that name is used, and last of all reference data. Errors give null.
		/// </summary>
		public virtual object GetTokenValue(string ModuleName, string ItemName, int index)
		{
			try
			{
				if( ModuleName != null && ModuleName != m_GMSModule.ModuleName)
				{
					if(ModuleName != UserProfileName
						&& ModuleName != "个人信息"
						&& ModuleName != "部门信息"
						&& ModuleName != "单位信息"
						&& ModuleName != "操作员信息"
						&& ModuleName != "本部门信息"
						&& ModuleName != "本单位信息"
						)
					{
						GMSModule HostingModule = GetModuleControlInfo(ModuleName);
						if( HostingModule == null)
						{
							if( !IsProjectManagementGroup())
							{
								DumpScriptError( "ScriptError: 表达式 ({0}.{1}) 中的模块 ({2}) 不存在!", ModuleName, ItemName, ModuleName);
								return null;
							}
							else
							{
								return GetGlobalTokenValue(ItemName);
							}
						}
						if( !HostingModule.m_OneToMany)
						{
							return GetGlobalTokenValue(ItemName);
						}
					}
					DataContainer theDataContainer = GetDataContainer(ModuleName);
					if( theDataContainer != null)
					{
						return theDataContainer.m_Properties.GetObject(ItemName);
					}
					
					{
						RefDataObject theReferenceData= GetReferenceDataSet(ModuleName);
						if( theReferenceData != null)
						{
							// Which record is read depends on the current module, not the named
							// one. If the current module is not one-to-many, the last record is
							// used. Otherwise index -3 selects the last record, -2 the first, -1
							// the one matching ModuleCreateTime, and 0 or more a position.
							if( !m_GMSModule.m_OneToMany)
							{
								return theReferenceData.GetObject(ItemName, RECORDPOSITION.LAST);
							}
							else
							{
								if( index == -3)
								{
									return theReferenceData.GetObject(ItemName, RECORDPOSITION.LAST);
								}
								else if( index == -2)
								{
									return theReferenceData.GetObject(ItemName, RECORDPOSITION.FIRST);
								}
								else if(  index == -1)
								{
									return theReferenceData.GetObject(ItemName, ModuleCreateTime);
								}
								else
								{
									return theReferenceData.GetObject(ItemName, index);
								}
							}
						}
					}
					return null;
				}
				else
				{
					// For this module the order is: own value, then a container of that name, then
					// an empty string for one-to-many modules, and otherwise the record's global
					// value.
					if( ItemExist(ItemName))
					{
						return GetObject(ItemName);
					}
					if( this.ContainerItemExist(ItemName) )
					{
						return this.GetDataContainer(ItemName);
					}

					if( this.m_GMSModule.m_OneToMany)
					{
						return "";
					}
				}
				return GetGlobalTokenValue(ItemName);
			}
			catch(Exception)
			{
			}
			return null;
		}
		public object GetTokenFirstValue(string ItemName)
		{
			return GetTokenValue(ItemName, RECORDPOSITION.FIRST);
		}
		public object GetTokenLastValue(string ItemName)
		{
			return GetTokenValue(ItemName, RECORDPOSITION.LAST);
		}
		
		/// <summary>
		/// Reads the last record's value of a dotted name, parses it as a HybridItem and returns
		/// its ItemDataID as an int.
		/// </summary>
		public int GetTokenLastValueID(string ItemName)
		{
			HybridItem hItem = new HybridItem(GetTokenValue(ItemName, RECORDPOSITION.LAST).ToString());
			return (int)hItem.ItemDataID;
		}
		/// <summary>
		/// Only dotted names are accepted; plain names give an empty string. For one-to-many
		/// modules it calls LoadReferenceDataSet directly, not the cache, so each call queries the
		/// database again. An unknown module throws inside the try and gives an empty string.
		/// </summary>
		public object GetTokenValue(string ItemName, RECORDPOSITION pos)
		{
			try
			{
				if( ItemName == "VALUE")
				{
					ItemName = m_CurrentCtrlItem.m_Name;
				}

				if( ItemName.IndexOf(".") < 0)
				{
					return "";
				}
				string[] nameSegment = ItemName.Split(new Char[]{'.'} );
				ItemName = nameSegment[nameSegment.Length-1];
				string ModuleName = nameSegment[nameSegment.Length-2];

				if( GetModuleControlInfo(ModuleName).m_OneToMany )
				{
					RefDataObject theReferenceData= LoadReferenceDataSet(ModuleName);
					if( theReferenceData == null)
					{
						return "";
					}
					return theReferenceData.GetObject(ItemName, pos);
				}
				return GetGlobalTokenValue(ItemName);
			}
			catch(Exception)
			{
			}
			return "";
		}
		
		/// <summary>
		/// Replaces NAME tokens with their values, using an empty string for a missing value, so
		/// operators see only values. Names starting with "@" stay NAME so that functions such as
		/// SUM receive the name itself. An exception stops the replacement for the tokens that
		/// follow.
		/// </summary>
		public void GetExpressionNameValue(CustomExpression theExpression)
		{
			try
			{
				foreach( ExpressionItem theExpItem in theExpression)
				{
					if(theExpItem.m_TokenType == TOKENTYPE.NAME
						&& theExpItem.m_TokenName.StartsWith("@") == false)
					{
						object val = GetTokenValue( theExpItem );
						if( val == null)
						{
							theExpItem.m_TokenValue = "";
						}
						else
						{
							theExpItem.m_TokenValue = val;
						}
						theExpItem.m_TokenType = TOKENTYPE.VALUE;
					}
				}
			}
			catch(Exception)
			{
			}
		}
		/// <summary>
		/// OnInsertFailed releases every identity allocated during this data set's life, and
		/// OnInsertSucceeded and CloseQuery update them, so the numbers follow the outcome of the
		/// insert.
		/// </summary>
		public override void OnInsertFailed()
		{
			for(int i=0; i<m_AllIdentityList.Count; i++)
			{
				m_AllIdentityList[i].ReleaseIdentity();
			}
		}
		public override void OnInsertSucceeded( int recid)
		{
			for(int i=0; i<m_AllIdentityList.Count; i++)
			{
				m_AllIdentityList[i].UpdateIdentity();
			}
		}

		public override void CloseQuery()
		{
			base.CloseQuery();
			for(int i=0; i<m_AllIdentityList.Count; i++)
			{
				m_AllIdentityList[i].UpdateIdentity();
			}
		}
		
		/// <summary>
		/// Builds an identity key from the schema ID and module ID, four digits each, the item ID
		/// and an optional SegmentID. Schema 12, module 345, item 7 and segment "A" give
		/// "0012-0345-7-A". Records with ID below 2 get an empty string. The Identity is added to
		/// the list before GetIdentity, so it is released or updated even when no number comes
		/// back.
		/// </summary>
		public virtual string GetIdentityData( DataContainer theContainerData, int ItemID)
		{
			if( RecordID < 2)
			{
				return "";
			}
			string IDKey;
			string theSegmentID;
			IDKey = m_GMSModule.m_SchemaID.ToString("D4") + "-"
				+ m_GMSModule.m_ModuleID.ToString("D4")
				+ "-" + ItemID.ToString();

			theSegmentID = theContainerData.m_Properties.ItemString("SegmentID");
			if( theSegmentID.Length > 0)
			{
				IDKey = IDKey + "-" + theSegmentID;
			}
			
			Identity newID = new Identity( m_ProcessHandle, IDKey, 0 );
			m_AllIdentityList.Add( newID );
			int id = newID.GetIdentity();
			// A zero number returns null, so FinalizeReturnObject adds no "return" property.
			if( id == 0)
			{
				return null;
			}
			int Idlength = theContainerData.m_Properties.ValueInt("idlength");
			string Prefix = theContainerData.m_Properties.ItemString("prefix");
			// idlength zero-pads the number: prefix "NO", number 42 and idlength 5 give "NO00042";
			// without idlength the result is "NO42".
			if( Idlength > 0)
			{
				Prefix = Prefix + id.ToString("D" + Idlength.ToString());
			}
			else
			{
				Prefix = Prefix + id.ToString();
			}
			return Prefix;
		}

		/// <summary>
		/// Next serial number is one above the highest stored one with the same prefix. An idlength
		/// outside 1–20 becomes 3, so prefix "S" with highest suffix 7 gives "S008". Records with
		/// ID below 2 get an empty string.
		/// </summary>
		public virtual string GetSerialNumberData( DataContainer theContainerData, int ItemID)
		{
			if( RecordID < 2)
			{
				return "";
			}
			int theIdlength = theContainerData.m_Properties.ValueInt("idlength");
			string Prefix = theContainerData.m_Properties.ItemString("prefix");
			if( theIdlength < 1 || theIdlength > 20)
			{
				theIdlength = 3;
			}

			int theId = 1 + GetSerialNumberData( ItemID, Prefix, theIdlength);
			Prefix = Prefix +  theId.ToString("D" + theIdlength.ToString());
			return Prefix;
		}

		public void SetCurrenWorkingItem( InputControl theCtrlItem)
		{
			m_CurrentLinkURL = null;
			m_CurrentCtrlItem = theCtrlItem;
		}
		/// <summary>
		/// Runs the control's expression and returns the result only when it is a DataContainer;
		/// any other result, or an empty expression, gives null.
		/// </summary>
		public DataContainer GetCtrlItemProperties(InputControl theCtrlItem)
		{
			SetCurrenWorkingItem(theCtrlItem);
			return GeneratorDataContainer(theCtrlItem.m_Expression);
		}
		public DataContainer GeneratorDataContainer(string scripttext)
		{
			if( string.IsNullOrEmpty(scripttext))
			{
				return null;
			}
			
			object theResult = ScriptExecute(scripttext);
			if( theResult != null && theResult is DataContainer)
			{
				return (DataContainer)theResult;
			}
			return null;
		}
		/// <summary>
		/// True when any bit of optionbit is set for the item; an item with no entry gives false.
		/// </summary>
		public bool IsItemDisplayOptionOn(string itemname, ulong optionbit)
		{
			if( m_ItemOptionsList == null)
			{
				return false;
			}

			if( m_ItemOptionsList[itemname] == null )
			{
				return false;
			}
			if( (System.Convert.ToUInt64( m_ItemOptionsList[itemname] ) & optionbit) == 0)
			{
				return false;
			}
			return true;
		}
		/// <summary>
		/// ORs the bits into what is already stored, so 8192 followed by 4096 leaves 12288.
		/// </summary>
		public void AddItemDisplayOption(string itemname, ulong optionbit)
		{
			if( m_ItemOptionsList == null)
			{
				m_ItemOptionsList = new NameObjectCounter();
			}
			if( m_ItemOptionsList[itemname] == null)
			{
				m_ItemOptionsList.Add(itemname, optionbit);
			}
			else
			{
				ulong val = System.Convert.ToUInt64( m_ItemOptionsList[itemname] );
				val |= optionbit;
				m_ItemOptionsList[itemname] = val;
			}
		}
		public bool IsSubmitMode
		{
			get
			{
				return m_ProcessHandle.IsSubmitMode;
			}
		}
		public GMSModuleCollection CurrentCtrlList
		{
			get
			{
				return GetCurrentCtrlList();
			}
		}
		static public bool IsIdentityValid(object identity)
		{
			if( identity == null)
			{
				return false;
			}
			return IsIdentityValid(identity.ToString());
		}
		/// <summary>
		/// Valid means at least four characters: "A01" is invalid and "A001" is valid.
		/// ScanIdentityItem and CreateScriptInternalObject use this test to decide whether to keep
		/// an existing number.
		/// </summary>
		static public bool IsIdentityValid(string identity)
		{
			if( identity == null)
			{
				return false;
			}
			if( identity.Length < 4)
			{
				return false;
			}
			return true;
		}
		/// <summary>
		/// Builds HTML from the collected errors: '&lt;' is escaped and each line ends with a line
		/// break.
		/// </summary>
		public string GetScriptErrorMessage()
		{
			if( m_ScriptError == null)
			{
				return "";
			}
			System.Text.StringBuilder OutBuf = new System.Text.StringBuilder();
			foreach( string etext in m_ScriptError)
			{
				OutBuf.Append(etext.Replace("<", "&lt;"));
				OutBuf.Append("\n<br>");
			}
			return OutBuf.ToString();
		}
		public void DumpScriptError(string fmt, params object[] val)
		{
			string msg = string.Format(fmt, val);
			DumpScriptError(msg);
		}
		/// <summary>
		/// Adds the current control's name after ", 项目名称:" when one is set, so each error shows the
		/// item it came from.
		/// </summary>
		public void DumpScriptError(string text)
		{
			if( m_ScriptError == null)
			{
				m_ScriptError = new StringCollection();
			}
			if( m_CurrentCtrlItem != null )
			{
				m_ScriptError.Add( text + ", 项目名称:" + this.m_CurrentCtrlItem.m_Name);
			}
			else
			{
				m_ScriptError.Add( text );
			}
		}
		
		/// <summary>
		/// Builds the search from the report filter and group and runs one page of it at the given
		/// offset and length. The base CreateSearchObject returns null, so only a subclass that
		/// overrides it gets a query.
		/// </summary>
		public SQLQueryBase GetXMLReportSearchObject( XMLReportInfo info )
		{
			if( info.m_ReportSetting == null)
			{
				return null;
			}
			DataContainer theFilter = info.GetReportFilter();
			SQLQueryBase theSearchQuery = CreateSearchObject(theFilter, info.m_GroupID);	// 建立查询对象
			if( theSearchQuery == null)
			{
				return null;
			}
			theSearchQuery.Search( info.m_Offset, info.m_PageLength);
			return theSearchQuery;
		}
		public void XMLReportGenerator( XMLReportInfo info )
		{
			GetXMLReportSearchObject(info);
		}
		
		/// <summary>
		/// Joins each item's label and error as "label:message&lt;br&gt;", keeping only messages
		/// longer than one character, then appends m_ErrorMessage. Text of two characters or fewer
		/// gives null, and so does a null profile list even when m_ErrorMessage is set.
		/// </summary>
		public string GetValidationError()
		{
			if( m_ItemProfileList == null)
			{
				return null;
			}
			System.Text.StringBuilder warningbuf = new System.Text.StringBuilder();
			for(int i=0; i<m_ItemProfileList.Count; i++)
			{
				ItemProfile aItem= m_ItemProfileList[i];
				if(aItem.m_ErrorMessage.Length > 1 )
				{
					warningbuf.Append(aItem.m_Data);
					warningbuf.Append(":");
					warningbuf.Append(aItem.m_ErrorMessage);
					warningbuf.Append("<br>");
				}
			}
			if( m_ErrorMessage != null && m_ErrorMessage.Length > 0)
			{
				warningbuf.Append(m_ErrorMessage);
			}
			if( warningbuf.Length > 2)
			{
				return warningbuf.ToString();
			}
			return null;
		}

		public string GetValidationWarning()
		{
			if( m_ItemProfileList == null)
			{
				return null;
			}
			System.Text.StringBuilder warningbuf = new System.Text.StringBuilder();
			for(int i=0; i<m_ItemProfileList.Count; i++)
			{
				ItemProfile aItem= m_ItemProfileList[i];
				if(aItem.m_WarningMessage.Length > 1 )
				{
					warningbuf.Append(aItem.m_Data);
					warningbuf.Append(":");
					warningbuf.Append(aItem.m_WarningMessage);
					warningbuf.Append("<br>");
				}
			}
			if( warningbuf.Length > 2)
			{
				return warningbuf.ToString();
			}
			return null;
		}
	
		public ItemProfile GetItemProfile(string name)
		{
			if( m_ItemProfileList == null)
			{
				return null;
			}
			return m_ItemProfileList[name];
		}
	
		/// <summary>
		/// Get-or-create by control name, so repeated messages for one control collect in one
		/// profile.
		/// </summary>
		public ItemProfile CreateItemProfile(string name)
		{
			if( m_ItemProfileList == null)
			{
                m_ItemProfileList = new ObjectIndexContainer<ItemProfile>();
			}
			ItemProfile Item = GetItemProfile(name);
			if( Item == null)
			{
				Item = new ItemProfile( name);
				m_ItemProfileList.Add(Item);
			}
			return Item;
		}
	
		/// <summary>
		/// Keys the profile by the current control's name and labels it with the control's text, so
		/// it needs a current control; messages are appended, not replaced.
		/// </summary>
		public void SetDataSaveValidationError( string text)
		{
			if( m_ItemProfileList == null)
			{
				m_ItemProfileList = new ObjectIndexContainer<ItemProfile>();
			}
			ItemProfile aProfile = CreateItemProfile(this.m_CurrentCtrlItem.m_Name);
			aProfile.m_Data = this.m_CurrentCtrlItem.m_Text;
			aProfile.AppendErrorMessage(text, 0);
		}
		public void SetDataSaveValidationWarning( string text)
		{
			if( m_ItemProfileList == null)
			{
				m_ItemProfileList = new ObjectIndexContainer<ItemProfile>();
			}
			ItemProfile aProfile = CreateItemProfile(this.m_CurrentCtrlItem.m_Name);
			aProfile.m_Data = this.m_CurrentCtrlItem.m_Text;
			aProfile.AppendWarningMessage(text, 0);
		}
		
		public void SetWGMSRecord(WGMSRecord mrecord)
		{
			m_WGMSRecord = mrecord;
		}
		
		public virtual void SetCurrectCtrlList(GMSModule list)
		{
			m_GMSModule = list;
		}
		
		/// <summary>
		/// Control list of the group in m_UserGroup, provided by the shared application object.
		/// </summary>
		public virtual GMSModuleCollection GetCurrentCtrlList()
		{
			return m_Application.GetGroupControlList(m_UserGroup);
		}
		public virtual bool IsRecordLocked()
		{
			if( m_WGMSRecord == null)
			{
				return false;
			}
			return m_WGMSRecord.IsModuleLocked(this.GetModuleID());
		}
		public virtual bool IsModuleHasData()
		{
			if( m_WGMSRecord == null)
			{
				return false;
			}
			return m_WGMSRecord.IsModuleHasData(this.GetModuleID());
		}
		public int CurrentPersonID
		{
			get
			{
				if( m_WGMSRecord == null)
				{
					return 0;
				}
				return m_WGMSRecord.PersonID;
			}
		}
		/// <summary>
		/// Base version returns false. A subclass returning true makes GetTokenValue fall back to
		/// global values for unknown modules instead of logging an error.
		/// </summary>
		public virtual bool IsProjectManagementGroup()
		{
			return false;
		}
		
		public virtual void GetModuleAllRecordsItemData( 
			ModuleDataItemList DataList, string ItemName1, 
			string ItemName2, string formatstr)
		{
			m_ProcessHandle.GetModuleAllRecordsItemData(DataList, ItemName1, ItemName2, formatstr );
		}
		public virtual string CurrentRecordCondition()
		{
			if( m_WGMSRecord == null)
			{
				return "";
			}
			return m_WGMSRecord.CurrentRecordCondition();
		}
		/// <summary>
		/// Single-record set filled by the record's system list for the module name. It is null
		/// when no record is attached or the list cannot be built.
		/// </summary>
		public virtual RefDataObject BuildSystemDataSet(string ModuleName)
		{
			if( m_WGMSRecord == null)
			{
				return null;
			}
			FormDataList record = new FormDataList();
			if( !m_WGMSRecord.BuildSystemDataList(record, ModuleName) )
			{
				return null;
			}
			return new RefDataObject(){ record };
		}
		
		/// <summary>
		/// Runs the module's stored SQL with the current user's ID appended to its end and keeps
		/// the first row only. Any failure leaves an empty record, so the result is never null.
		/// </summary>
		public virtual RefDataObject BuildThisSystemDataSet(string ModuleName)
		{
			FormDataList record = new FormDataList();
			BzObject aDataObject = new BzObject( this );
			try
			{
				GMSModule theModule = WebPageLib.GetGlobalPageModuleInfo(ModuleName);
				if( theModule != null)
				{
					aDataObject.OpenQuery(theModule.m_SQLQuery + m_ProcessHandle.CurrentUser.m_USERID.ToString(), 0);
					if( !aDataObject.EOF)
					{
						aDataObject.LoadRecord(record);
					}
				}
			}
			catch(Exception)
			{
			}
			finally
			{
				aDataObject.Dispose();
			}
			return new RefDataObject(){ record };
		}

		/// <summary>
		/// System aliases are handled first. UserProfileName reads "个人资料". "个人信息", "部门信息" and
		/// "单位信息" use the record's system lists. The "操作员信息", "本部门信息" and "本单位信息" forms run the
		/// same modules for the logged-in operator. Other names are resolved through the display
		/// group and loaded by module ID.
		/// </summary>
		public virtual RefDataObject LoadReferenceDataSet(string ModuleName)
		{
			//USER Profile
			if( ModuleName == UserProfileName)
			{
				return BuildSystemDataSet("个人资料");
			}
			else if( ModuleName == "个人信息"
				|| ModuleName == "部门信息"
				|| ModuleName == "单位信息")
			{
				return BuildSystemDataSet(ModuleName);
			}
			else if( ModuleName == "操作员信息")
			{
				return BuildThisSystemDataSet("个人信息");
			}
			else if(ModuleName == "本部门信息")
			{
				return BuildThisSystemDataSet("部门信息");
			}
			else if(ModuleName == "本单位信息")
			{
				return BuildThisSystemDataSet("单位信息");
			}

			if( m_WGMSRecord == null)
			{
				return null;
			}
			GroupProfile aGroup = m_WGMSRecord.m_OnlineUserList.GetGroupProfile(m_WGMSRecord.DisplayGroupID);
			GMSModule gtable = m_WGMSRecord.m_OnlineUserList.GetModuleDefineInfo( aGroup, ModuleName);
			if( gtable == null)
			{
				return null;
			}
			return LoadReferenceDataSet(gtable.m_ModuleID);
		}
		/// <summary>
		/// Loads all of this person's rows for the module in ascending CreateTime order, which is
		/// the order FIRST and LAST positions rely on. Each row's XML becomes a PageDataSet
		/// carrying its RecordID and CreateTime. An error stops loading and returns the rows read
		/// so far.
		/// </summary>
		public RefDataObject LoadReferenceDataSet(int moduleid)
		{
			GMSModule gtable = GMSModuleCollection.GetModuleInfoByModuleID(moduleid);
			GroupProfile agroup = m_WGMSRecord.m_OnlineUserList.GetGroupProfile(m_WGMSRecord.DisplayGroupID);

			System.Text.StringBuilder strsql = new System.Text.StringBuilder(
				"SELECT * FROM " + m_WGMSRecord.GMSDatabaseName + " WHERE ModuleID=");
			strsql.Append(moduleid);
			strsql.Append(" AND PersonID=");
			strsql.Append(m_WGMSRecord.PersonID);
			
			strsql.Append(" ORDER BY CreateTime");

			RefDataObject RDataObject = new RefDataObject();
			BzObject rgetter = new BzObject(this);
			try
			{
				RDataObject.m_OneToMany = gtable.m_OneToMany;
				rgetter.OpenQuery(strsql.ToString(), 0);
				while(!rgetter.EOF)
				{
					string s = rgetter.ItemString("xmltext");
					PageDataSet record = m_WGMSRecord.CreateWGMSRecordModuleFromXML(agroup, moduleid, s, true);
					record.RecordID = rgetter.ValueInt("RecordID");
					record.m_CreateTime = rgetter.ValueDateTime("CreateTime");
					RDataObject.Add( record);
					rgetter.MoveNext();
				}
			}
			catch(Exception)
			{
			}
			finally
			{
				rgetter.Dispose();
			}
			return RDataObject;
		}
		
		/// <summary>
		/// Reads from the record's global values; with no record, or after an error, the result is
		/// an empty string.
		/// </summary>
		public virtual object GetGlobalTokenValue(string ItemName)
		{
			try
			{
				if( m_WGMSRecord != null)
				{
					return m_WGMSRecord.GetTokenValue(ItemName);
				}
				return "";
			}
			catch(Exception Exp)
			{
				DumpScriptError(Exp.Message);
			}
			return "";
		}
		
		/// <summary>
		/// Takes the largest Keyword stored for the schema and item, restricted by prefix with
		/// quotes doubled, and keeps its last length characters as the number. "S0123" with length
		/// 3 gives "123", so the result is 123.
		/// </summary>
		public virtual int GetSerialNumberData(int ItemID, string Prefix, int length)
		{
			if(m_GMSModule == null)
			{
				return 0;
			}
			System.Text.StringBuilder sqlbuf = new System.Text.StringBuilder(
				"SELECT MAX(Keyword) FROM GMSSearch WHERE GroupID=");
			sqlbuf.Append( m_GMSModule.m_SchemaID );
			sqlbuf.Append( " AND ItemID=");
			sqlbuf.Append( ItemID );
			if( Prefix.Length > 0)
			{
				sqlbuf.Append( " AND Keyword like N'");
				sqlbuf.Append( Prefix.Replace("'", "''") );
				sqlbuf.Append( "%'");
			}
			string maxid = SingleStringValue(sqlbuf.ToString());
			if( maxid.Length > length)
			{
				maxid = maxid.Substring( maxid.Length - length);
			}
			int id = WebPageLib.ConvertToInt32(maxid);
			return ( id );
		}
		public bool IsModuleHasData(int moduleid)
		{

			// Reports whether this data set carries a valid CreateTime value.
			if( this.ValueDateTime("CreateTime") == FormDataList.INVALIDDATETIME)
			{
				return false;
			}
			return true;
		}
		
		/// <summary>
		/// A set that has never been saved, with no CreateTime, may always be modified. A saved one
		/// may be modified only when timeout is positive and creation plus timeout seconds has not
		/// yet passed. With timeout 600, a record stays editable for ten minutes.
		/// </summary>
		public virtual bool CanThisModuleModify(int moduleid, int timeout)
		{
			DateTime dt = ValueDateTime("CreateTime");
			if( dt == FormDataList.INVALIDDATETIME)
			{
				return true;
			}
			if( timeout > 0)
			{
				dt = dt.AddSeconds(timeout);
				if( dt >= DateTime.Now)
				{
					return true;
				}
			}
			return false;
		}
		
		/// <summary>
		/// Same time window as CanThisModuleModify, but a set with no CreateTime cannot be deleted.
		/// One-to-many modules read the time from the stored row instead of the in-memory value.
		/// </summary>
		public virtual bool CanThisModuleDelete(int moduleid, int timeout)
		{
            DateTime dt;
            if (m_GMSModule.m_OneToMany)
            {
                dt = SingleDateTimeValue("SELECT CreateTime FROM " + m_WGMSRecord.GMSDatabaseName + " WHERE recordid=" + this.RecordID.ToString());
            }
            else
            {
                dt = ValueDateTime("CreateTime");
            }
			if( dt == FormDataList.INVALIDDATETIME)
			{
				return false;
			}
			if( timeout > 0)
			{
				dt = dt.AddSeconds(timeout);
				if( dt >= DateTime.Now)
				{
					return true;
				}
			}
			return false;
		}

		public virtual SQLQueryBase CreateSearchObject(DataContainer ReportSetting, int groupid)
		{
			return null;
		}

		/// <summary>
		/// Module ID 0 reads the record's BasicInfo. Modules that are not one-to-many read the
		/// global value. One-to-many modules read the last record, cached in m_ReferenceData under
		/// the module ID as text. An empty result or any exception returns defval.
		/// </summary>
		public virtual object GetLastEntryValue(int moduleid, string ItemName, object defval)
		{
			object rvalue = null;
			try
			{
				if( moduleid==0)
				{
					FormData theFormData = m_WGMSRecord.BasicInfo[ItemName];
					if( theFormData != null )
					{
						rvalue = theFormData.Val.ToString().Trim();
						if( !ExpressionItem.IsEmpty(rvalue))
						{
							return rvalue;
						}
						return defval;
					}					
				}
				GMSModule gTable = GMSModuleCollection.GetModuleInfoByModuleID(moduleid);
				if( !gTable.m_OneToMany)
				{
					rvalue = GetGlobalTokenValue(ItemName);
					if( !ExpressionItem.IsEmpty(rvalue))
					{
						return rvalue;
					}
					return defval;
				}
				if( m_ReferenceData == null)
				{
					m_ReferenceData = new RefDataObjectList();
				}
				RefDataObject theRefObject;
				if( !m_ReferenceData.ItemExist(moduleid.ToString()))
				{
					theRefObject = this.LoadReferenceDataSet(moduleid);
					if( theRefObject == null )
					{
						return defval;
					}
					m_ReferenceData.Add(moduleid.ToString(), theRefObject);
				}
				else
				{
					theRefObject = m_ReferenceData[moduleid.ToString()];
				}
				rvalue = theRefObject.GetObject(ItemName, RECORDPOSITION.LAST);
			}
			catch(Exception )
			{
				return defval;
			}
			if( !ExpressionItem.IsEmpty(rvalue))
			{
				return rvalue;
			}
			return defval;
		}
		/// <summary>
		/// The first segment is the table name. System aliases map to module 0, an unknown table
		/// gives an empty string, and a plain name uses the current module.
		/// </summary>
		public virtual object GetLastEntryValue(string  ItemFullName, object defval)
		{
			int moduleid = this.GetModuleID();
			string ItemName;
			string[] ItemSegment = ItemFullName.Split(new Char[]{'.'} );
			if(ItemSegment.Length > 1)
			{
				ItemName = ItemSegment[ItemSegment.Length-1];
				string TableName = ItemSegment[0].ToString();
				if( TableName == UserProfileName
					|| TableName == "个人信息"
					|| TableName == "部门信息"
					|| TableName == "单位信息"
					|| TableName == "操作员信息"
					|| TableName == "本部门信息"
					|| TableName == "本单位信息"
					)
				{
					moduleid = 0;
				}
				else
				{
					GMSModule gTable = this.GetModuleControlInfo(TableName);
					if( gTable == null)
					{
						return "";
					}
					moduleid = gTable.m_ModuleID;
				}
			}
			else
			{
				ItemName = ItemFullName;
			}
			return GetLastEntryValue(moduleid, ItemName, defval);
		}
		
		/// <summary>
		/// Handles group and research-project functions before the built-in table. Every name it
		/// recognises returns true, even after a parameter error, so nothing further runs; unknown
		/// names return false.
		/// </summary>
		public virtual bool PraseExpressionCustomFunction(ExpressionItem theitem, 
		                                                  CustomExpression theParameterList, string FunName, MelraBex.DataContainer ThisDataContainer)
		{
			// GETPERSONGROUPID, GETPERSONGROUPNAME and GETPERSONGROUPTITLE read the person's
			// primary group, not m_UserGroup.
			if( FunName == "GETPERSONGROUPID" )
			{
				GroupProfile theGroupInfo = m_WGMSRecord.m_OnlineUserList.GetGroupProfile(m_WGMSRecord.PrimaryGroupID);
				theitem.m_TokenValue = theGroupInfo.m_GroupID;
				return true;
			}
			if( FunName == "GETPERSONGROUPNAME" )
			{
				GroupProfile theGroupInfo = m_WGMSRecord.m_OnlineUserList.GetGroupProfile(m_WGMSRecord.PrimaryGroupID);
				theitem.m_TokenValue = theGroupInfo.m_GroupName;
				return true;
			}
			if( FunName == "GETPERSONGROUPTITLE" )
			{
				GroupProfile theGroupInfo = m_WGMSRecord.m_OnlineUserList.GetGroupProfile(m_WGMSRecord.PrimaryGroupID);
				theitem.m_TokenValue = theGroupInfo.m_Title;
				return true;
			}
			
			else if( FunName == "RANDOMASSIGNPROJECTGROUP")
			{
				if( theParameterList.Count != 2)
				{
					DumpScriptError("参数错误 ({0})", FunName);
					return true;
				}
				int projrctid = theParameterList[1].ToInteger();
				RandomAssignResearchProjectGroup(theParameterList[0].ToString(), projrctid, this.CurrentPersonID, theitem);
				return true;
			}			
			else if( FunName == "CLEANPROJECTGROUP")
			{
				int projrctid = theParameterList[0].ToInteger();
				CleanResearchProjectGroup(projrctid, this.CurrentPersonID, theitem);
				return true;
			}
			else if( FunName == "GETPROJECTGROUPID")
			{
				if( theParameterList.Count != 1)
				{
					DumpScriptError("参数错误 ({0})", FunName);
					return true;
				}
				int projrctid = theParameterList[0].ToInteger();
				theitem.m_TokenValue = GetCurrentResearchProjectGroupID(projrctid, this.CurrentPersonID);
				return true;
			}
			else if( FunName == "GETPROJECTGROUPCTRLDATA")
			{
				if( theParameterList.Count != 1)
				{
					DumpScriptError("参数错误 ({0})", FunName);
					return true;
				}
				int projrctid = theParameterList[0].ToInteger();
				theitem.m_TokenValue = GetCurrentResearchProjectGroupCtrlData(projrctid, this.CurrentPersonID);
				return true;
			}
			else if( FunName == "GETPROJECTTITLE")
			{
				if( theParameterList.Count != 1)
				{
					DumpScriptError("参数错误 ({0})", FunName);
					return true;
				}
				int projrctid = theParameterList[0].ToInteger();
				GetResearchProjectTitle(projrctid, this.CurrentPersonID, theitem);
				return true;
			}
			else if( FunName == "GETPROJECTGROUPTITLE")
			{
				if( theParameterList.Count != 1)
				{
					DumpScriptError("参数错误 ({0})", FunName);
					return true;
				}
				int projrctid = theParameterList[0].ToInteger();
				GetResearchProjectGroupTitle(projrctid, this.CurrentPersonID, theitem);
				return true;
			}
			else if( FunName == "GETPERSONDOMAINTITLE" )
			{
				GroupProfile theGroupInfo = m_WGMSRecord.m_OnlineUserList.GetGroupProfile(m_WGMSRecord.PrimaryGroupID);
				theitem.m_TokenValue = theGroupInfo.m_Title;
				return true;
			}
			return false;
		}
		
		public int GetRandomProjectGroup(int groupid, int projrctid)
		{
			int RecordID = 0;
			System.Text.StringBuilder strsql = new System.Text.StringBuilder(
				"SELECT * from 课题组信息 WHERE ProjectID=");
			strsql.Append(projrctid);
			strsql.Append(" AND GroupID in (");
			strsql.Append(GetAllGroupQueryString(groupid));
			strsql.Append(")");
			BzObject agetter = new BzObject(this);
			agetter.OpenQuery(strsql.ToString(), 0);
			agetter.CloseQuery();
			return RecordID;
		}
		/// <summary>
		/// Only in submit mode and with positive IDs: deletes the person's membership rows for the
		/// project and sets the result to an empty string. Database errors are ignored.
		/// </summary>
		public void CleanResearchProjectGroup(int projrctid, int PersonID, ExpressionItem theitem)
		{
			if( !IsSubmitMode)
				return;
			if( PersonID < 1)
				return;
			if( projrctid < 1)
				return;
			theitem.m_TokenValue = "";
			BzObject ggetter = new BzObject(this);
			try
			{
				System.Text.StringBuilder strsql = new System.Text.StringBuilder(
					"DELETE FROM 课题组成员 WHERE ProjectID=");
				strsql.Append(projrctid);
				strsql.Append(" AND PersonID=");
				strsql.Append(PersonID);
				ggetter.DirectExecute(strsql.ToString());
			}
			catch(Exception)
			{
			}
		}
		/// <summary>
		/// Gets or makes the person's group assignment, then returns "project title/group title"
		/// text for it.
		/// </summary>
		public void RandomAssignResearchProjectGroup(string stylename, int projrctid, int PersonID, ExpressionItem theitem)
		{
			try
			{
				System.Text.StringBuilder strsql;
				int RecordID = GetRandomAssignResearchProjectGroupID(stylename, projrctid, PersonID);
				strsql = new System.Text.StringBuilder(
					"SELECT D.Title + '/' + G.Title FROM 课题组信息 G JOIN ResearchProject AS D ON (G.ProjectID = D.RecordID) WHERE G.RecordID=");
				strsql.Append(RecordID);
				theitem.m_TokenValue = this.m_WGMSRecord.m_OnlineUserList.GetSingleColumnDataString(strsql.ToString());
			}
			catch(Exception)
			{
				theitem.m_TokenValue = "";
			}
		}
		/// <summary>
		/// Returns an empty string when the person has no group in the project; otherwise the title
		/// looked up by group ID.
		/// </summary>
		public void GetResearchProjectTitle(int projrctid, int PersonID, ExpressionItem theitem)
		{
			try
			{
				System.Text.StringBuilder strsql;
				int RecordID = GetCurrentResearchProjectGroupID(projrctid, PersonID);
				if( RecordID == 0)
				{
					theitem.m_TokenValue = "";
					return;
				}
				strsql = new System.Text.StringBuilder(
					"SELECT D.Title FROM 课题组信息 G JOIN ResearchProject AS D ON (G.ProjectID = D.RecordID) WHERE G.RecordID=");
				strsql.Append(RecordID);
				theitem.m_TokenValue = this.m_WGMSRecord.m_OnlineUserList.GetSingleColumnDataString(strsql.ToString());
			}
			catch(Exception)
			{
				theitem.m_TokenValue = "";
			}
		}
		public void GetResearchProjectGroupTitle(int projrctid, int PersonID, ExpressionItem theitem)
		{
			try
			{
				System.Text.StringBuilder strsql;
				int RecordID = GetCurrentResearchProjectGroupID(projrctid, PersonID);
				if( RecordID == 0)
				{
					theitem.m_TokenValue = "";
					return;
				}
				strsql = new System.Text.StringBuilder(
					"SELECT Title FROM 课题组信息 WHERE RecordID=");
				strsql.Append(RecordID);
				theitem.m_TokenValue = this.m_WGMSRecord.m_OnlineUserList.GetSingleColumnDataString(strsql.ToString());
			}
			catch(Exception)
			{
				theitem.m_TokenValue = "";
			}
		}
		/// <summary>
		/// Returns 0 for person 0 or a person outside the project; otherwise the group ID from the
		/// first membership row found.
		/// </summary>
		public int GetCurrentResearchProjectGroupID(int projrctid, int PersonID)
		{
			if( PersonID == 0)
				return 0;
			if( !IsPersonBelongToProject(projrctid, PersonID))
			{
				return 0;
			}
			System.Text.StringBuilder strsql = new System.Text.StringBuilder(
				"SELECT TOP 1 projectgroupid FROM 课题组成员 WHERE ProjectID=");
			strsql.Append(projrctid);
			strsql.Append(" AND PersonID=");
			strsql.Append(PersonID);
			BzObject ggetter = new BzObject( this );
			return ggetter.SingleIntValue(strsql.ToString());
		}
		public string GetCurrentResearchProjectGroupCtrlData(int projrctid, int PersonID)
		{
			if( PersonID == 0)
				return "";
			try
			{
				System.Text.StringBuilder strsql;
				int RecordID = GetCurrentResearchProjectGroupID(projrctid, PersonID);
				if( RecordID == 0)
				{
					return "";
				}
				strsql = new System.Text.StringBuilder(
					"SELECT CtrlData FROM 课题组信息 WHERE RecordID=");
				strsql.Append(RecordID);
				return this.m_WGMSRecord.m_OnlineUserList.GetSingleColumnDataString(strsql.ToString());
			}
			catch(Exception)
			{
			}
			return "";
		}
		/// <summary>
		/// Returns an existing assignment unchanged and assigns nothing outside submit mode.
		/// Otherwise it picks the project group with the fewest membership rows and inserts one.
		/// With "小随机", only members of the user's own group are counted, so groups are balanced
		/// within that group.
		/// </summary>
		public int GetRandomAssignResearchProjectGroupID(string stylename, int projrctid, int PersonID)
		{
			int RecordID = 0;
			System.Text.StringBuilder strsql;
			BzObject igetter = new BzObject(this);
			try
			{
				if( PersonID == 0)
				{
					return 0;
				}
				if( !IsPersonBelongToProject(projrctid, PersonID))
				{
					return 0;
				}
				RecordID = GetCurrentResearchProjectGroupID(projrctid, PersonID);
				if( RecordID > 0 || !IsSubmitMode)
				{
					return RecordID;
				}
				strsql = new System.Text.StringBuilder(
					"SELECT TOP 1 G.RecordID FROM 课题组信息 G LEFT JOIN 课题组成员 M ON (M.ProjectGroupID = G.RecordID");
				if( stylename == "小随机")
				{
					strsql.Append(" AND M.GroupID = ");
					strsql.Append(m_UserGroup.m_GroupID);
				}
				strsql.Append(") WHERE G.ProjectID = ");
				strsql.Append(projrctid);
				strsql.Append(" GROUP BY G.RecordID ");
				strsql.Append(" ORDER BY COUNT(M.RecordID)");
				RecordID = igetter.SingleIntValue(strsql.ToString());
				if( RecordID == 0)
				{
					return 0;
				}
				igetter.AddItem("GroupID", m_UserGroup.m_GroupID);
				igetter.AddItem("ProjectID", projrctid);
				igetter.AddItem("ProjectGroupID", RecordID);
				igetter.AddItem("PersonID", PersonID);
				igetter.AddDateTimeItem("CreateTime", DateTime.Now);
				igetter.Insert("课题组成员");
			}
			catch(Exception)
			{
			}
			return RecordID;
		}
		/// <summary>
		/// SQL that lists the person's group IDs. It includes the given group when positive, the
		/// person's LibraryID, access-right targets with Status 0 and TargetType 10, and groups
		/// containing the person's group, up to two MemberLink levels. UNION removes duplicates.
		/// </summary>
		static public string GetPersonAllGroupQueryString(int groupid, int PersonID)
		{
			System.Text.StringBuilder strsql = new System.Text.StringBuilder();
			if( groupid > 0)
			{
				strsql.Append("SELECT ");
				strsql.Append(groupid);
				strsql.Append(" AS GroupID \n");
				strsql.Append("\n UNION \n");
			}
			strsql.Append("SELECT LibraryID FROM UserProfile WITH(NOLOCK) WHERE recordid=");
			strsql.Append(PersonID);
			strsql.Append("\n UNION \n");
			strsql.Append("SELECT Targetid FROM AccessRights \n");
			strsql.Append("WHERE Status=0 AND TargetType=10 AND AccessID=");
			strsql.Append(PersonID);

			strsql.Append("\n UNION \n");
			strsql.Append("SELECT GroupID FROM MemberLink WHERE MemberID=(SELECT GroupID FROM UserProfile WITH(NOLOCK) WHERE recordid=");
			strsql.Append(PersonID);
			strsql.Append(")");
			strsql.Append("\n UNION \n");
			strsql.Append("SELECT GroupID FROM MemberLink WHERE MemberID in ");
			strsql.Append("(SELECT GroupID FROM MemberLink WHERE MemberID=(SELECT GroupID FROM UserProfile WITH(NOLOCK) WHERE recordid=");
			strsql.Append(PersonID);
			strsql.Append("))");
			return strsql.ToString();
		}

		/// <summary>
		/// SQL that lists the group itself and the groups containing it, up to two MemberLink
		/// levels, for use inside an IN clause.
		/// </summary>
		static public string GetAllGroupQueryString(int defaultgroupid)
		{
			System.Text.StringBuilder strsql = new System.Text.StringBuilder();
			strsql.Append("SELECT ");
			strsql.Append(defaultgroupid);
			strsql.Append("\n UNION \n");
			strsql.Append("SELECT GroupID FROM MemberLink WHERE MemberID=");
			strsql.Append(defaultgroupid);
			strsql.Append("\n UNION \n");
			strsql.Append("SELECT GroupID FROM MemberLink WHERE MemberID in ");
			strsql.Append("(SELECT GroupID FROM MemberLink WHERE MemberID=");
			strsql.Append(defaultgroupid);
			strsql.Append(")");
			return strsql.ToString();
		}
	
		/// <summary>
		/// Names are matched in upper case. DOMAINID, DOMAINNAME and DOMAINTITLE read m_UserGroup;
		/// unknown names are logged and leave the preset value.
		/// </summary>
		public virtual void GetEnvironmentData( ExpressionItem theitem, string envname)
		{
			envname = envname.ToUpper();
			UserSessionBase theUser = m_ProcessHandle.CurrentUser;
			if( envname == "DOMAINID")
			{
				theitem.m_TokenValue = this.m_UserGroup.m_GroupID;
			}
			else if( envname == "DOMAINNAME")
			{
				theitem.m_TokenValue = this.m_UserGroup.m_GroupName;
			}
			else if( envname == "DOMAINTITLE")
			{
				theitem.m_TokenValue = this.m_UserGroup.m_Title;
			}
			else if( envname == "OPERATOR" )
			{
				if( theUser != null)
				{
					theitem.m_TokenValue = theUser.m_FullName;
				}
			}
			else if( envname == "PROJECTID" )
			{
				if( m_ProcessHandle != null)
				{
					theitem.m_TokenValue = m_ProcessHandle.CurrentProjectID;
				}
			}
			else if( envname == "PERSONID" )
			{
				
				theitem.m_TokenValue = this.CurrentPersonID;
			}
			else
			{
				DumpScriptError("无效名称 ({0})", envname);
			}
		}

		public virtual int GetDataSetProfileID()
		{
			return m_WGMSRecord.PersonID;
		}
	
		public string GetItemUniqueID(string itemname)
		{
			InputControl theCtrlItem = m_GMSModule[itemname];
			return GetItemUniqueID(theCtrlItem);
		}
		/// <summary>
		/// Earliest and latest records of this person in this module, by CreateTime. The First and
		/// Last checks compare this set's RecordID with them; modules that are not one-to-many
		/// always count as both first and last.
		/// </summary>
		public int GetFirstRecord()
		{
			System.Text.StringBuilder strsql = new System.Text.StringBuilder(
				"SELECT TOP 1 RecordID FROM " + m_WGMSRecord.GMSDatabaseName + " WHERE ModuleID=");
			strsql.Append(ModuleID);
			strsql.Append(" AND PersonID=");
			strsql.Append(m_WGMSRecord.PersonID);
			strsql.Append(" ORDER BY CreateTime");
			return m_WGMSRecord.m_OnlineUserList.GetSingleColumnDataInt(strsql.ToString());
		}
		public bool IsFirstRecord()
		{
			if( m_GMSModule==null)
			{
				return false;
			}
			if( !m_GMSModule.m_OneToMany)
			{
				return true;
			}
			if( GetFirstRecord()==RecordID)
			{
				return true;
			}
			return false;
		}
		public int GetLastRecord()
		{
			System.Text.StringBuilder strsql = new System.Text.StringBuilder(
				"SELECT TOP 1 RecordID FROM " + m_WGMSRecord.GMSDatabaseName + " WHERE ModuleID=");
			strsql.Append(ModuleID);
			strsql.Append(" AND PersonID=");
			strsql.Append(m_WGMSRecord.PersonID);
			strsql.Append(" ORDER BY CreateTime DESC");
			return m_WGMSRecord.m_OnlineUserList.GetSingleColumnDataInt(strsql.ToString());
		}
		public bool IsLastRecord()
		{
			if( !m_GMSModule.m_OneToMany)
			{
				return true;
			}
			if( GetLastRecord()==RecordID)
			{
				return true;
			}
			return false;
		}
		
		public virtual string GetModuleUniqueID()
		{
			return GetItemUniqueID((InputControl)null);
		}
		
		/// <summary>
		/// Upper-case hexadecimal record ID, with the control's record ID added when a control is
		/// given. Record 255 and control 26 give "FF-1A".
		/// </summary>
		public virtual string GetItemUniqueID(InputControl item)
		{
			if( item == null)
			{
				return "" + RecordID.ToString("X");
			}
			return "" + RecordID.ToString("X") + "-" + item.m_RecordID.ToString("X");
		}
		public string GetItemUniqueID()
		{
			return GetItemUniqueID(this.m_CurrentCtrlItem);
		}
		
		/// <summary>
		/// A null name counts the current module. A module that is not one-to-many counts 0 or 1,
		/// depending on whether the record holds data for it. Otherwise rows of this person are
		/// counted, with a CreateTime cutoff only when beforeDate's year is above STARTYEAR.
		/// </summary>
		public virtual int GetModuleRecordCount(string modulename, DateTime beforeDate)
		{
			GMSModule theModule;
			if( modulename != null)
			{
				theModule = GetModuleControlInfo(modulename);
			}
			else
			{
				theModule = GMSModuleCollection.GetModuleInfoByModuleID(this.ModuleID);
			}
			if( theModule == null)
			{
				return 0;
			}
			
			if( !theModule.m_OneToMany)
			{
				if( m_WGMSRecord.IsModuleHasData(theModule.m_ModuleID) )
				{
					return 1;
				}
				return 0;
			}
			
			System.Text.StringBuilder strsql = new System.Text.StringBuilder(
				"SELECT COUNT(*) FROM " + m_WGMSRecord.GMSDatabaseName + " WHERE ModuleID=");
			strsql.Append(theModule.m_ModuleID);
			strsql.Append(" AND PersonID=");
			strsql.Append(m_WGMSRecord.PersonID);
			
			if( beforeDate.Year > STARTYEAR)
			{    
				strsql.Append(" AND CreateTime<='");
				// The cutoff date is written with DateTime.ToString(), which follows the current
				// culture's format.
				strsql.Append(beforeDate.ToString());
				strsql.Append("'");
			}
			return m_WGMSRecord.m_OnlineUserList.GetSingleColumnDataInt(strsql.ToString());			
		}
		/// <summary>
		/// Scans rows of the module whose IDKey is null or empty, in record order, and returns the
		/// first whose parsed record contains every filter item. Without a filter the first such
		/// row is returned, and 0 when none matches.
		/// </summary>
		public int GetModuleAvailableModuleRecordID(DataContainer theContainerData, GMSModule ModuleControlList, string keyvalue)
		{
			int RecordID = 0;
			string XMLText;
			System.Text.StringBuilder strsql = new System.Text.StringBuilder(
				"select recordid, xmltext from " + m_WGMSRecord.GMSDatabaseName + " where (idkey is null or len(idkey)=0)");
			strsql.Append(" and moduleid=");
			strsql.Append(ModuleControlList.m_ModuleID);
			strsql.Append(" order by recordid");
			BzObject rgetter = new BzObject( this );
			try
			{
				rgetter.OpenQuery(strsql.ToString(), 0);
				{
					DataContainer theFilter = theContainerData.GetRecordFilter();
					while(!rgetter.EOF)
					{
						XMLText = rgetter.ItemString("xmltext");
						RecordID = rgetter.ValueInt("RecordID");
						PageDataSet theRecord;
						theRecord= m_WGMSRecord.CreateWGMSRecordModuleFromXML(
							this.m_UserGroup, ModuleControlList.m_ModuleID, XMLText, true);
						theRecord.RecordID = RecordID;
						if( theFilter == null)
						{
							return RecordID;
						}
						
						if( theFilter!= null && theRecord.IsContainedAllItem(theFilter.m_ItemList))
						{
							return RecordID;
						}
						
						
						rgetter.MoveNext();
					}
				}
			}
			catch(Exception)
			{
			}
			finally
			{
				rgetter.Dispose();
			}
			return 0;
		}
		/// <summary>
		/// Counts unkeyed rows that match the filter, or all unkeyed rows without one. m_IsBusy
		/// makes a call made while a scan is running return 0, and the finally block clears it.
		/// </summary>
		public virtual int GetModuleAvailableModuleDataCount(DataContainer theContainerData, GMSModule ModuleControlList)
		{
			if( m_IsBusy)
			{
				return 0;
			}
			int Count = 0;
			string XMLText;
			System.Text.StringBuilder strsql = new System.Text.StringBuilder(
				"select recordid, xmltext from " + m_WGMSRecord.GMSDatabaseName + " where (idkey is null or len(idkey)=0)");
			strsql.Append(" and moduleid=");
			strsql.Append(ModuleControlList.m_ModuleID);
			strsql.Append(" order by recordid");
			BzObject rgetter = new BzObject( this );
			try
			{
				m_IsBusy = true;
				rgetter.OpenQuery(strsql.ToString(), 0);
				DataContainer theFilter = theContainerData.GetRecordFilter();
				while(!rgetter.EOF)
				{
					XMLText = rgetter.ItemString("xmltext");
					PageDataSet theRecord;
					theRecord= m_WGMSRecord.CreateWGMSRecordModuleFromXML(
						this.m_UserGroup, ModuleControlList.m_ModuleID, XMLText, true);
					if( theFilter!= null)
					{
						if( theRecord.IsContainedAllItem(theFilter.m_ItemList))
						{
							Count ++;
						}
					}
					else
					{
						Count ++;
					}
					rgetter.MoveNext();
				}
			}
			catch(Exception)
			{
			}
			finally
			{
				rgetter.Dispose();
				m_IsBusy = false;
			}
			return Count;
		}
		
		/// <summary>
		/// Needs a non-empty filter. Each call replaces m_ResultList with every record of the
		/// module containing all filter items. Each match becomes a SYSTEMMODULE container named by
		/// its UniqueKey value. Script errors are passed up; other errors end the scan, keeping the
		/// matches found so far.
		/// </summary>
		public virtual int SelectModuleRecord(DataContainer theContainerData)
		{
			DataContainer theFilter = theContainerData.GetRecordFilter();
			if( theFilter == null || theFilter.m_ItemList.Count == 0)
			{
				return 0;
			}
			string ModuleName = theContainerData.m_Properties.ItemString("lookupname");
			GMSModule ModuleControlList = GetModuleControlInfo(ModuleName);
			if( ModuleControlList == null)
			{
				return 0;
			}
			theContainerData.m_ResultList = new DataContainerList();
			string keyvalue, XMLText;
			System.Text.StringBuilder strsql;
            BzObject rgetter = new BzObject(this);
			try
			{
				string UniqueKey = theContainerData.m_Properties.ItemString("UniqueKey");
				strsql = new System.Text.StringBuilder(
					"select recordid, xmltext from " + m_WGMSRecord.GMSDatabaseName + " WHERE moduleid=");
				strsql.Append(ModuleControlList.m_ModuleID);
				strsql.Append(" order by recordid");

				rgetter.OpenQuery(strsql.ToString(), 0);
				while(!rgetter.EOF)
				{
					XMLText = rgetter.ItemString("xmltext");

					int RecordID = rgetter.ValueInt("RecordID");
					PageDataSet theRecord;
					theRecord= m_WGMSRecord.CreateWGMSRecordModuleFromXML(
						this.m_UserGroup, ModuleControlList.m_ModuleID, XMLText, true);
					theRecord.RecordID = RecordID;
					if( theRecord.IsContainedAllItem(theFilter.m_ItemList))
					{
						keyvalue = theRecord.ItemString(UniqueKey);
						DataContainer theResult = new DataContainer(keyvalue, DATACONTAINERTYPE.SYSTEMMODULE);
						theResult.m_Properties.AppendArray(theRecord);
						theResult.m_Properties.RecordID = RecordID;
						theResult.m_Name = keyvalue;
						theContainerData.m_ResultList.Add(theResult);
					}
					rgetter.MoveNext();
				}
			}
			catch(ScriptException Exp)
			{
				Exp.SetErrorSource("SelectModuleRecord");
				throw Exp;
			}
			catch(Exception)
			{
			}
			finally
			{
				rgetter.Dispose();
			}
			return theContainerData.m_ResultList.Count;
		}
		/// <summary>
		/// Only for records with ID 2 or more on the production database. Each selected result is
		/// rebuilt as a record of the source module, with the filter values applied last so they
		/// override. The record is then recomputed and saved, and the count of saved records is
		/// returned.
		/// </summary>
		public virtual int UpdateModuleRecord(DataContainer theContainerData)
		{
			if( RecordID < 2)
			{
				return 0;
			}
			if( this.m_WGMSRecord.m_DataBaseType != DATABASETYPE.PRODUCTION)
			{
				RuntimeInfoWriter.RuntimeReport("UpdateModuleRecord","0.0.0.0", "忽略！ 可能在复录状态下");
				return 0;
			}
			int updatedrecord = 0;
			DataContainer theFilter = theContainerData.GetRecordFilter();
			if( theFilter == null || theContainerData.m_ResultList == null)
			{
				return 0;
			}
			string ModuleName = theContainerData.m_Properties.ItemString("lookupname");
			GMSModule theSourceModule = GetModuleControlInfo(ModuleName);
			if( theSourceModule == null)
			{
				return 0;
			}
			
			try
			{
				for( int i=0; i<theContainerData.m_ResultList.Count; i++)
				{
					DataContainer theDataItem = theContainerData.m_ResultList[i];
					PageDataSet theRecord;
					theRecord= new PageDataSet( m_ProcessHandle, theSourceModule, m_WGMSRecord, m_UserGroup);
					theRecord.AppendArray(theDataItem.m_Properties);
					theRecord.AppendArray(theFilter.m_ItemList);
					theRecord.RecordID = theDataItem.m_Properties.RecordID;
					theRecord.ScanExpressionItem();
                    m_WGMSRecord.SaveWGMSRecordModule(m_UserGroup, 0, theRecord, false, "AutoUpdate");
					updatedrecord ++;
				}
			}
			catch(Exception)
			{
			}
			return updatedrecord;
		}
		/// <summary>
		/// Finds the record whose IDKey equals the key, with quotes doubled, then merges its XML
		/// into the container. No key is written back, so nothing is saved here.
		/// </summary>
		public virtual int FindModuleDataSet(DataContainer theContainerData, GMSModule ModuleControlList, string keyvalue)
		{
			int RecordID = 0;
			string XMLText;
			System.Text.StringBuilder strsql = new System.Text.StringBuilder(
				"SELECT RecordID FROM " + m_WGMSRecord.GMSDatabaseName
				+ " WHERE IDKey='");
			strsql.Append( keyvalue == null ? "" : keyvalue.Replace("'", "''") );
			strsql.Append( "' AND ModuleID=");
			strsql.Append( ModuleControlList.m_ModuleID );
			RecordID = m_WGMSRecord.m_OnlineUserList.GetSingleColumnDataInt(strsql.ToString());
			if( RecordID < 1)
			{
				return 0;
			}
			
			strsql = new System.Text.StringBuilder(
				"SELECT XMLText FROM " + m_WGMSRecord.GMSDatabaseName + " WHERE RecordID=");
			strsql.Append( RecordID);
			XMLText = m_WGMSRecord.m_OnlineUserList.GetSingleColumnDataString(strsql.ToString());
			UpdateModuleDataSet(theContainerData, XMLText, ModuleControlList.m_ModuleID, RecordID, null);
			return RecordID;
		}
		/// <summary>
		/// Looks for the keyed record first, then falls back to the first unkeyed record matching
		/// the filter. Passing the key on makes UpdateModuleDataSet write it into that record and
		/// save it, so the record is claimed.
		/// </summary>
		public virtual int GetModuleAvailableModuleDataSet(DataContainer theContainerData, GMSModule ModuleControlList, string keyvalue)
		{
			int RecordID = 0;
			string XMLText;
			System.Text.StringBuilder strsql = new System.Text.StringBuilder(
				"SELECT RecordID FROM " + m_WGMSRecord.GMSDatabaseName + " WHERE IDKey='");
			strsql.Append( keyvalue == null ? "" : keyvalue.Replace("'", "''") );
			strsql.Append( "' AND ModuleID=");
			strsql.Append( ModuleControlList.m_ModuleID );
			RecordID = m_WGMSRecord.m_OnlineUserList.GetSingleColumnDataInt(strsql.ToString());
			if( RecordID < 1)
			{
				RecordID = GetModuleAvailableModuleRecordID(theContainerData,
					ModuleControlList, keyvalue);
			}
			if( RecordID < 1)
			{
				return 0;
			}
			
			strsql = new System.Text.StringBuilder(
				"SELECT XMLText FROM " + m_WGMSRecord.GMSDatabaseName + " WHERE RecordID=");
			strsql.Append( RecordID);
			XMLText = m_WGMSRecord.m_OnlineUserList.GetSingleColumnDataString(strsql.ToString());
			UpdateModuleDataSet(theContainerData, XMLText, ModuleControlList.m_ModuleID, RecordID, keyvalue);
			return RecordID;
		}

		
		public virtual void GetSystemModuleDataSet(DataContainer theContainerData, int moduleid, string keyvalue)
		{
			int RecordID = 0;
			string XMLText;
			System.Text.StringBuilder strsql = new System.Text.StringBuilder(
				"SELECT RecordID FROM " + m_WGMSRecord.GMSDatabaseName + " WHERE IDKey='");
			strsql.Append( keyvalue == null ? "" : keyvalue.Replace("'", "''") );
			strsql.Append( "' AND ModuleID=");
			strsql.Append( moduleid );
			RecordID = m_WGMSRecord.m_OnlineUserList.GetSingleColumnDataInt(strsql.ToString());
			if( RecordID < 1)
			{
				return;
			}
			
			strsql = new System.Text.StringBuilder(
				"SELECT XMLText FROM " + m_WGMSRecord.GMSDatabaseName + " WHERE RecordID=");
			strsql.Append( RecordID);
			XMLText = m_WGMSRecord.m_OnlineUserList.GetSingleColumnDataString(strsql.ToString());
			UpdateModuleDataSet(theContainerData, XMLText, moduleid, RecordID, null);
		}
		
		/// <summary>
		/// Loads the XML of the given row into this data set using the group dictionary; it does
		/// nothing without a record.
		/// </summary>
		public virtual void GetModuleDataItems( int GMSid)
		{
			if( m_WGMSRecord == null)
			{
				return;
			}
			string xmltext = m_WGMSRecord.m_OnlineUserList.GetSingleColumnDataString(
				"SELECT XMLText FROM " + m_WGMSRecord.GMSDatabaseName + " WHERE RecordID=" + GMSid.ToString());
			m_WGMSRecord.FromXML(this.m_UserGroup, this, xmltext, this.m_UserGroup.GetGroupDictionary());
		}
		
		/// <summary>
		/// Loads one record of a type-200 lookup module by record ID into the container; other
		/// module types are ignored.
		/// </summary>
		public virtual void GetLookupDataSet(DataContainer theContainerData, int recid)
		{
			string lookupname = theContainerData.m_Properties.ItemString("lookupname");
			GMSModule ModuleControlList = GetModuleControlInfo(lookupname);
			if( ModuleControlList == null)
			{
				return;
			}
			if( ModuleControlList.m_Type != 200)
			{
				return;
			}
			System.Text.StringBuilder strsql = new System.Text.StringBuilder("SELECT xmltext FROM " + m_WGMSRecord.GMSDatabaseName + " WHERE RecordID=");
			strsql.Append(recid);
			strsql.Append(" AND ModuleID=");
			strsql.Append(ModuleControlList.m_ModuleID);
			string XMLText = m_WGMSRecord.m_OnlineUserList.GetSingleColumnDataString(strsql.ToString());
			UpdateModuleDataSet(theContainerData, XMLText, ModuleControlList.m_ModuleID, recid, null);
		}
		
		
		/// <summary>
		/// Merges a stored record into the container and, when asked, writes back to it. It works
		/// only for records with ID 2 or more on the production database and with non-empty XML.
		/// The container receives the fields before any write, so it sees the values as they were
		/// loaded.
		/// </summary>
		public void UpdateModuleDataSet(
			DataContainer theContainerData, string XMLText, int ModuleID, int ModuleRecordID, string keyvalue)
		{
			if( RecordID < 2)
			{
				return;
			}
			if( this.m_WGMSRecord.m_DataBaseType != DATABASETYPE.PRODUCTION)
			{
				RuntimeInfoWriter.RuntimeReport("UpdateModuleDataSet", "0.0.0.0", "忽略！ 可能在复录状态下");
				return;
			}
			if( XMLText == null || XMLText.Length == 0)
				return;
			
			theContainerData.m_Properties.RecordID = ModuleRecordID;
			
			PageDataSet result;
			result = m_WGMSRecord.CreateWGMSRecordModuleFromXML(
				this.m_UserGroup, ModuleID, XMLText, false);
			result.RecordID = ModuleRecordID;
			
			theContainerData.m_Properties.AppendArray(result);
			bool addkey = false;
			if( ModuleRecordID < 1)
			{
				return;
			}
			
			// A key writes into the module's IDKey item. Container items are copied only onto
			// READONLY controls. Either change triggers a recompute and a save.
			if( keyvalue != null && keyvalue.Length > 0)
			{
				result.AddItem(result.m_GMSModule.m_IDKeyName, keyvalue);
				addkey = true;
			}
			if( theContainerData.m_ItemList.Count > 0)
			{
				addkey = true;
				foreach(FormData item in theContainerData.m_ItemList.Values)
				{
					InputControl theCtrlItem = result.m_GMSModule[item.Name];
					if( theCtrlItem!= null && theCtrlItem.m_ItemType==CTRLITEMTYPE.READONLY)
					{
						result.AddItem(item.Name, item.Val);
					}
				}
			}
			if( addkey)
			{
				result.ScanExpressionItem();
                m_WGMSRecord.SaveWGMSRecordModule(m_UserGroup, 0, result, false, "AutoUpdate");
			}
		}
		
		/// <summary>
		/// A plain name is looked up in the current group's control list, then the schema group,
		/// then the primary group, then the global list. "Group.Module" resolves the group by name
		/// first. Any failure gives null.
		/// </summary>
		public virtual GMSModule GetModuleControlInfo(string ModuleName)
		{
			GMSModule theGMSModule = null;
			string[] nameSegment = ModuleName.Split(new Char[]{'.'} );
			try
			{
				if( nameSegment.Length == 1)
				{
					theGMSModule = this.CurrentCtrlList[ModuleName];
					if( theGMSModule != null)
					{
						return theGMSModule;
					}
					int schemaid = m_GMSModule.m_SchemaID;
					if( schemaid != 0)
					{
						GroupProfile theGroup = m_WGMSRecord.m_OnlineUserList.GetGroupProfile(schemaid);
						theGMSModule = theGroup.GetModuleControlInfo(ModuleName);
						if( theGMSModule != null)
						{
							return theGMSModule;
						}
					}
					if( schemaid != m_WGMSRecord.PrimaryGroupID)
					{
						schemaid = m_WGMSRecord.PrimaryGroupID;
						GroupProfile theGroup = m_WGMSRecord.m_OnlineUserList.GetGroupProfile(schemaid);
						theGMSModule = theGroup.GetModuleControlInfo(ModuleName);
						if( theGMSModule != null)
						{
							return theGMSModule;
						}
					}
					theGMSModule = m_WGMSRecord.m_OnlineUserList.m_GlobalModuleList[ModuleName];
					return theGMSModule;
				}
			}
			catch( Exception )
			{
				return null;
			}
			
			try
			{
				string GroupName = nameSegment[0];
				ModuleName = nameSegment[nameSegment.Length-1];
				int schemaid = m_WGMSRecord.m_OnlineUserList.GetGroupRecordID(GroupName);
				GroupProfile theGroup = m_WGMSRecord.m_OnlineUserList.GetGroupProfile(schemaid);
				if( theGroup != null )
				{
					theGMSModule = theGroup.GetModuleControlInfo(ModuleName);
				}
			}
			catch( Exception )
			{
				return null;
			}
			return theGMSModule;
		}
		
		/// <summary>
		/// True when the project's GroupID is one of the person's groups from
		/// GetPersonAllGroupQueryString; otherwise it logs "无效课题" and returns false.
		/// </summary>
		public bool IsPersonBelongToProject(int projrctid, int PersonID)
		{
			System.Text.StringBuilder strsql = new System.Text.StringBuilder(
				"SELECT RECORDID from ResearchProject WHERE RecordID=");
			strsql.Append(projrctid);
			strsql.Append(" AND GroupiD IN (");
			strsql.Append(GetPersonAllGroupQueryString(0, PersonID));
			strsql.Append(")");
			if( m_WGMSRecord.m_OnlineUserList.GetSingleColumnDataInt(strsql.ToString()) > 0)
			{
				return true;
			}

			DumpScriptError("无效课题 ({0})", projrctid.ToString());
			return false;
		}
	
		
		/// <summary>
		/// Base version does nothing and returns true. The scans call it when ErrorScanLevel is 10
		/// or more, so a subclass can run extra checks there.
		/// </summary>
		public virtual bool InternalErrorScan( string sourceinfo)
		{
			return true;
		}
		
		public bool IsVerificationData()
		{
			if( m_WGMSRecord.m_DataBaseType == DATABASETYPE.DATAVERIFICATION)
			{
				return true;
			}
			return false;
		}
		
		public WGMSRecordSection AddSubModuleData(string name)
		{
			if( m_SubModuleDataList == null)
			{
				m_SubModuleDataList = new WGMSRecordSectionList();
			}
			WGMSRecordSection rgetter = new WGMSRecordSection();
			m_SubModuleDataList.Add(name, rgetter);
			return rgetter;
		}
		/// <summary>
		/// Uses the number of sections this set already holds as a position in the given list. With
		/// 2 sections and a list of 5, the record ID of the third entry comes back; a position past
		/// the end gives 0.
		/// </summary>
		public int GetSubmoduleRenEnterRecordID( WGMSRecordSectionList SubModuleDataList )
		{
			if(SubModuleDataList == null || SubModuleDataList.Count == 0)
			{
				return 0;
			}
			int index = 0;
			if( m_SubModuleDataList != null)
			{
				index = m_SubModuleDataList.Count;
			}
			
			if( index >= SubModuleDataList.Count)
			{
				return 0;
			}
			if( index < 0)
			{
				index = 0;
			}
			return SubModuleDataList[index].RecordID;
		}
		
		/// <summary>
		/// Table that the record queries use; without a record the fixed name is returned.
		/// </summary>
		public string GMSDatabaseName
		{
			get
			{
				if(m_WGMSRecord != null)
				{
					return m_WGMSRecord.GMSDatabaseName;
				}
				return "XMLMasterTable";
			}
		}
		
		public DATABASETYPE DataBaseType
		{
			get
			{
				if( m_WGMSRecord != null)
				{
					return m_WGMSRecord.m_DataBaseType;
				}
				return DATABASETYPE.PRODUCTION;
			}
		}
		
		/// <summary>
		/// Stores the value here and in the record's base info: permanently in submit mode, and as
		/// a temporary value otherwise.
		/// </summary>
		public void SetBaseInfo( string theKey, object result)
		{
			this.AddItem(theKey, result);
			if( IsSubmitMode )
			{
				m_WGMSRecord.SetBaseInfo(theKey, result);
			}
			else
			{
				m_WGMSRecord.SetBaseInfoTempValue(theKey, result);
			}
		}
	
		/// <summary>
		/// Moves the current person to a group and department by updating the UserProfile row. An
		/// empty department becomes "待分配学生". Numeric text is taken as an ID, and anything else is
		/// looked up by name in the target group. OriginalID records the group the assignment came
		/// from.
		/// </summary>
		public void Assignment( string GroupName, string DeptName)
		{
			try
			{
				if( CurrentPersonID <= 0)
					return;

                GroupProfile theGroup = m_UserGroup.FineUserGroupProfile(GroupName);
			    if( theGroup == null)
				    return;
                int DeptID = 0;
                if (string.IsNullOrEmpty(DeptName))
                {
                    DeptName = "待分配学生";
                }
                else
                {
                    DeptID = Utils.GetObjectIntegerValue(DeptName);
                }
                if (DeptID < 1)
                {
                    DeptID = theGroup.GetDepartmentID(DeptName);
                }
                BzObject agetter = new BzObject(this.GetDefaultProcessHandle());
                agetter.AddItem("LibraryID", theGroup.m_GroupID);
                agetter.AddItem("departmentid", DeptID);
                agetter.AddItem("OriginalID", m_UserGroup.m_GroupID);
                agetter.Update("UserProfile", CurrentPersonID);
			}
			catch(Exception Exp)
			{
				DumpError(Exp);
			}
		}
	
		public string GetSystemModuleDataList( string moulename, string idname, string valuename)
		{
			try
			{
				DocumentsObjectDictionary theODict = GenerateDictionary(moulename, idname, valuename);
				return theODict.GetListBoxString();
			}
			catch(Exception Exp)
			{
				DumpError(Exp);
			}
			return "";
		}
		/// <summary>
		/// "单位信息" and "部门信息" come from the user group. Other names are built by the application
		/// from the system module. A failure returns a new empty dictionary, so callers never
		/// receive null.
		/// </summary>
		public DocumentsObjectDictionary GenerateDictionary( string moulename, string idname, string valuename)
		{
			try
			{
				string uniqueString = moulename + "-" + idname + "-" + valuename;
				DocumentsObjectDictionary dict;
				if(moulename == "单位信息")
				{
					dict = new DocumentsObjectDictionary(uniqueString);
					m_UserGroup.GetGroupNameDictionary(dict);
					return dict;
				}
				if(moulename == "部门信息")
				{
					dict = new DocumentsObjectDictionary(uniqueString);
					m_UserGroup.GetDepartmentNameDictionary(dict);
					return dict;
				}
				GMSModule theModuleInfo = m_Application.GetSystemDataModule(
					m_UserGroup, moulename);
				dict = m_Application.GenerateModuleDataObject(theModuleInfo, idname, valuename );
				return dict;
			}
			catch(Exception Exp)
			{
				DumpError(Exp);
			}
			return new DocumentsObjectDictionary("0000-00-00");
		}
	
		/// <summary>
		/// Writes into the record's BasicInfo and sets m_NeedSave so that the record saves it
		/// later. Dotted names that point at one-to-many modules are ignored.
		/// </summary>
		public void UpdateModuleData(string VarName, object result)
		{
			try
			{
				string varname;
				string[] nameSegment = VarName.Split(new Char[]{'.'} );
				if( nameSegment.Length > 1)
				{
					varname = nameSegment[nameSegment.Length-1];
					string modulename = nameSegment[nameSegment.Length-2];
					if( GetModuleControlInfo(modulename).m_OneToMany)
					{
						return;
					}
				}
				else
				{
					varname = VarName;
				}
				m_WGMSRecord.BasicInfo.AddItem(varname, result);
				m_WGMSRecord.BasicInfo.m_NeedSave = true;
			}
			catch(Exception Exp)
			{
				DumpError(Exp);
			}
		}
	
		public bool IsMySelf()
		{
			try
			{
				if( CurrentPersonID == m_ProcessHandle.CurrentUser.m_USERID)
				{
					return true;
				}
			}
			catch(Exception Exp)
			{
				DumpError(Exp);
			}
			return false;
		}

		/// <summary>
		/// Controls with a lookup method get an empty value set. A value set containing
		/// GETSYSTEMMODULEDATALIST is run as a script and its result is used; otherwise the raw
		/// value set is returned.
		/// </summary>
		public virtual string GetLookupValueSet(InputControl theCtrlItem)
		{
			try
			{
				if( !string.IsNullOrEmpty(theCtrlItem.m_LookupMethod))
				{
					return "";
				}
				if( theCtrlItem.m_ValueSets.IndexOf("GETSYSTEMMODULEDATALIST", StringComparison.OrdinalIgnoreCase) >= 0)
				{
					object result = ScriptExecute(theCtrlItem.m_ValueSets);
					if( result == null)
					{
						return "";
					}
					return result.ToString();
				}
			}
			catch(Exception Exp)
			{
				DataProcessorsBase.DumpError(Exp);
			}
			return theCtrlItem.m_ValueSets;
		}
		/// <summary>
		/// Only the BzObject state is written and read back; the fields declared in this class are
		/// not part of the serialized data.
		/// </summary>
		public override void GetObjectData(
			System.Runtime.Serialization.SerializationInfo info, 
			System.Runtime.Serialization.StreamingContext ctxt)
		{
			base.GetObjectData(info, ctxt);
		}
		public PageDataSet(
		System.Runtime.Serialization.SerializationInfo info, 
		System.Runtime.Serialization.StreamingContext ctxt)
			:base(info, ctxt)
		{
		}


		/// <summary>
		/// IDs below 1 give an empty string without querying.
		/// </summary>
		public string GetDepartmentName(int mID)
		{
			if(mID < 1) return "";
			string sql = "SELECT Name FROM Department WITH(NOLOCK) where RecordID=" + mID.ToString();
			return m_WGMSRecord.m_OnlineUserList.GetSingleColumnDataString(sql);
		}


		/// <summary>
		/// The library counters pass m_UserGroup's group ID plus their arguments to the online user
		/// list.
		/// </summary>
		public int GetBibCount(int docType)
		{
			return m_WGMSRecord.m_OnlineUserList.GetLibraryBibCount(m_UserGroup.m_GroupID, docType);
		}
		public int GetHoldingCount(int docType)
		{
			return m_WGMSRecord.m_OnlineUserList.GetLibraryHoldingCount(m_UserGroup.m_GroupID, docType);
		}
		public int GetLibraryPatronCount(int Type)
		{
			return m_WGMSRecord.m_OnlineUserList.GetLibraryPatronCount(m_UserGroup.m_GroupID, Type);
		}
		public int GetLibraryStudentCount(int GradeFrom, int GradeTo)
		{
			return m_WGMSRecord.m_OnlineUserList.GetLibraryStudentCount(m_UserGroup.m_GroupID, GradeFrom, GradeTo);
		}
		public int GetSubscribingSummary(int Year)
		{
			return m_WGMSRecord.m_OnlineUserList.GetSubscribingSummary(m_UserGroup.m_GroupID, Year);
		}

		public int GetLibraryLoanSummary(int Type, int Year)
		{
			return m_WGMSRecord.m_OnlineUserList.GetLibraryLoanSummary(m_UserGroup.m_GroupID, Type, Year);
		}
	}
}
