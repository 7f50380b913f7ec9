/*
 * Builds the reply to an Ajax page request in two buffers: ContentData collects HTML written
 * through AjaxFormat and the Format*, Show* and Build* helpers, while CommandData collects
 * length-framed client commands written through FormatAjaxCmd. Request state lives on the shared
 * WebPageLib, in CSLNPageState (a PageAttribute whose PageGUID carries function, job, record and
 * other ids), RecordID and Offset. Most link builders therefore take a new or derived
 * PageAttribute, change a few ids on it and emit a javascript: call carrying its PageGUID, the
 * page flags and the holder. Init must run after construction: it parses the query string through
 * SetCommandArgs, which fills AjaxAction, Args, HTMLHolder, page flags and the job before any
 * content is built. The SetupSubcontent family decides HolderType and HTMLHolder, which later
 * builders embed, so it has to come before the links and forms it should affect. Forms are
 * bracketed by FormStart and FormEnd, which share FormOpen and FormClassName.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Drawing;
using System.Reflection;
using System.Xml.Serialization;
using System.Web.Caching;
using System.Web;
using System.Diagnostics;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MelraBex
{
	/// <summary>
	/// Debugger summary line; it reads AjaxAction.Key and AjaxAction.AjaxName, so while AjaxAction
	/// is null those two parts show an evaluation error instead of values.
	/// </summary>
	[DebuggerDisplay( "AjaxIndex={AjaxIndex}, RecordID={RecordID}, Args={Args}，Key={AjaxAction.Key}, AjaxName={AjaxAction.AjaxName}, Holder={HTMLHolder}" )]
	public class AjaxContentBuiler: iPageBuiler
	{
		/// <summary>
		/// Holds the flags string (CodeData) plus the tab state (TabPanelName, TabName,
		/// GetTabDialogTabID, ActiveDocType); PageFlags, SetAjaxPageFlags, the tab-panel methods
		/// and GetGobackObjectID all read and write this one instance.
		/// </summary>
		public PageFlagInfo m_PageFlags = new PageFlagInfo();

		// building info
		public StringBuilder CommandData;
		/// <summary>
		/// HTML output buffer: every AjaxFormat overload, the Append mixins and the Format and Show
		/// writers append here, and Reset clears it, while CommandData, created beside it in the
		/// constructor, takes the framed client commands.
		/// </summary>
		public StringBuilder ContentData;
		public List<string> DebugText;
		/// <summary>
		/// Set by SetCommandArgs to UPDATELISTVIEW for action=-1 and to UPDATEDETAILVIEW for
		/// action=-2; other actions leave it as it was.
		/// </summary>
		public AJAXTARGET UpdateTarget { get; set; }
		/// <summary>
		/// Created in the constructor with AJAXJOB.NONE. SetCommandArgs overwrites its AjaxJob from
		/// the page state or from a job= item and fills OptionData for PageHTML= arguments;
		/// GetCurrentAjaxJob and IsSubmitMode read it back.
		/// </summary>
		public AjaxAgrs OrginalAgr { get; set; }
		public int RecursiveCount { get; set; }
		/// <summary>
		/// Raised by GotoUrl, GotoGroupUrl and RedirectUrl when they queue a RefreshPage command;
		/// nothing in this class lowers it again.
		/// </summary>
		public bool UrlRedirect { get; set; }

		/// <summary>
		/// Kind of container the reply fills. SetupSubcontent picks MAIN, POPUP or SUBCONTENT from
		/// the holder name, and the data-enter, picker and input dialogs overwrite it with
		/// DATAENTER or INPUTDIALOG right after that call.
		/// </summary>
		public CONTENTHOLDER HolderType { get; set; }

		// new ajax interface
		public bool PartialUpdate { get; set; }

        /// <summary>
        /// The owning page. Record id, offset, page length, edit mode, the current user and
        /// CSLNPageState are all read through it, so this builder keeps no copy of them and changes
        /// made here are seen by the page.
        /// </summary>
        public WebPageLib WebPage { get; set; }

		// specific to current instance
		public PAGECATEGORY Category { get; set; }
		/// <summary>
		/// Prefers HistoryTitle, then the executed function's label unless that label equals the
		/// category's name; e.g. Category X with Excuted.Label "X" yields an empty title, as does a
		/// null Excuted.
		/// </summary>
		public string Title
		{
			get
			{
				if ( !string.IsNullOrEmpty( HistoryTitle ) )
				{
					return HistoryTitle;
				}
				if ( Excuted != null )
				{
					if ( Excuted.Label != Category.ToString() )
					{
						return Excuted.Label;
					}
				}
				return "";
			}
		}

		/// <summary>
		/// Needs Excuted to be set, since it reads Excuted.CalssName directly.
		/// </summary>
		public string CalssName
		{
			get
			{
				return Excuted.CalssName;
			}
		}
		/// <summary>
		/// Resolution order is the executed function's index, then the requested AjaxAction's
		/// index, then 0. SetRedirect replaces Excuted, so after a redirect every link built from
		/// AjaxIndex points at the redirect target.
		/// </summary>
		public int AjaxIndex
		{
			get
			{
				if ( Excuted != null )
				{
					return Excuted.AjaxIndex;
				}
				if ( AjaxAction != null )
				{
					return AjaxAction.AjaxIndex;
				}

				return 0;
			}
		}

		// for ajax pageid and history url
		public string PageFlags
		{
			// The flags travel as an opaque string: link builders pass it as the second
			// AjaxRequest argument, command frames embed it as a pipe field and forms carry it in
			// data-flags.
			get
			{
				return m_PageFlags.CodeData;
			}
		}

		/// <summary>
		/// The PageGUID text of CSLNPageState; assigning it hands the text to
		/// CSLNPageState.SetPageID with true as the second argument instead of replacing the
		/// object.
		/// </summary>
		public string PageState // PageGUID
		{
			get
			{
				return CSLNPageState.PageGUID;
			}
			set
			{
				CSLNPageState.SetPageID( value, true );
			}
		}

		/// <summary>
		/// Lives on WebPage, so replacing it here, as SetCommandArgs does when it parses a URL,
		/// replaces it for the whole page and every later link builder reads the new state.
		/// </summary>
		public PageAttribute CSLNPageState
		{
			get
			{
				return WebPage.CSLNPageState;
			}
			set
			{
				WebPage.CSLNPageState = value;
			}
		}
		/// <summary>
		/// Stored on WebPage; ModifyOrSave, BuildDeleteButton and FormatConfirnCurrentPassword read
		/// it for their edit, delete and confirm requests.
		/// </summary>
		public int RecordID
		{
			get
			{
				return WebPage.RecordID;
			}
			set
			{
				WebPage.RecordID = value;
			}
		}

		/// <summary>
		/// Topic id kept inside the page state, so it is encoded into PageGUIDs derived from
		/// CSLNPageState.
		/// </summary>
		public int TopicId
		{
			get
			{
				return CSLNPageState.TopicID;
			}
			set
			{
				CSLNPageState.TopicID = value;
			}
		}

		// for excute ajax command
		public AjaxFunction AjaxAction
		{
			// The requested function is kept inside CSLNPageState, so it changes whenever
			// CSLNPageState is replaced and is encoded into every PageGUID derived from that
			// state.
			get
			{
				return CSLNPageState.AjaxAction;
			}
			set
			{
				CSLNPageState.AjaxAction = value;
			}
		}


		public string HomeURL
		{
			get
			{
				return WebPage.HomeURL;
			}
		}
		/// <summary>
		/// Base path prefixed to the AjaxData.aspx, DownloadData.aspx, getimage.aspx and countdown
		/// URLs built below.
		/// </summary>
		public string CurrentPath()
		{
			return WebPage.CurrentPath();
		}

		/// <summary>
		/// The constructor sets it to "Container".
		/// </summary>
		public string ContainerClass { get; set; }
		/// <summary>
		/// Raised by Init when the current user's trans logs are shown.
		/// </summary>
		public bool bCleanTransLogs { get; set; }
		/// <summary>
		/// Raised by ClosePopupLayer, together with resetting the holder to main output.
		/// </summary>
		public bool bCloseSubContent { get; set; }

		/// <summary>
		/// The raw argument string last given to SetCommandArgs, kept even when state parsing is
		/// skipped; an empty one makes SetCommandArgs stop early.
		/// </summary>
		public string URLBackup { get; set; }
		/// <summary>
		/// Argument text of the request: URL-decoded from args=, or, for navigator actions, the URL
		/// stored under a cache key; it is set to null when it carried a PageHTML= prefix.
		/// </summary>
		public string Args { get; set; }
		public bool IsAjaxCall { get; set; }
		public bool SimpleCall { get; set; }

		/// <summary>
		/// Set by the PageAttribute overload of FormStart; FormEnd writes the closing wrapper div
		/// only while it is non-empty.
		/// </summary>
		public string FormClassName { get; set; }
		// form
		public bool FormOpen { get; set; }

		/// <summary>
		/// The function actually run; it outranks AjaxAction in AjaxIndex and drives Title,
		/// DebugURL and HistoryURL, which return empty strings while it is null.
		/// </summary>
		public AjaxFunction Excuted { get; set; }

		// history
		public string HistoryTitle { get; set; }
		/// <summary>
		/// Target element id: most link builders send it as the fourth AjaxRequest argument and
		/// forms post it as the _9Holder hidden field. It is set from holder=, SetupSubcontent and
		/// ActiveSubcontent.
		/// </summary>
		public string HTMLHolder { get; set; }
		/// <summary>
		/// Copy of HTMLHolder taken while parsing holder=, so later SetupSubcontent calls do not
		/// change it.
		/// </summary>
		public string SubmitHolder { get; set; }

		// current
		public string FunctionTitle { get; set; }
		/// <summary>
		/// SetUnhistoryed sets it to null.
		/// </summary>
		public ActionHistory HistoryData { get; set; }
		public bool HideSelectionPanel { get; set; }
		public bool SubContentBuilt { get; set; }
		public bool DisablejQuerySelect { get; set; }

		/// <summary>
		/// not a command stop here
		/// OnMyMenu returned 0
		/// </summary>
		/// 
		public int OriginalAjaxIndex { get; set; }
		/// <summary>
		/// just scroll the contents
		/// </summary>
		public bool NavigatorFunction { get; set; }
		/// <summary>
		/// not a command stop here
		/// OnMyMenu returned 0
		/// </summary>
		public int AjaxSelectorIdx { get; set; }
		public bool FunctionEnd { get; set; }
		/// <summary>
		/// Raised by the AsyncAjaxAction overloads that use JobIDAsync; the overload taking a job
		/// leaves it alone.
		/// </summary>
		public bool EnableAsync { get; set; }
		public bool FirstCall { get; set; }

		/// <summary>
		/// e.g. AjaxName "Foo" and Args "a=1" give "Foo&amp;Argsa=1"; a null Excuted gives an empty
		/// string.
		/// </summary>
		public string DebugURL
		{
			get
			{
				if ( Excuted == null )
				{
					return "";
				}
				return string.Format( "{0}&Args{1}", Excuted.AjaxName, Args );
			}
		}

		/// <summary>
		/// Rebuilds a PageAttribute from the PageState text so that the bib id and the original job
		/// can be set on it without touching CSLNPageState, then appends only the non-empty parts.
		/// Args is URL-encoded while Holder and Flags go in as they are; e.g. Args "a=1", holder
		/// "X" and no flags give pageid=&lt;guid&gt;&amp;Args=a%3d1&amp;Holder=X.
		/// </summary>
		public string HistoryURL
		{
			get
			{
				if ( Excuted == null )
				{
					return "";
				}

				PageAttribute tagPageState = new PageAttribute( PageState );
				tagPageState.CurrentBibID = WebPage.CurrentBibID;

				tagPageState.JobID = OrginalAgr.AjaxJob;
				return string.Format( "pageid={0}{1}{2}{3}",
									tagPageState.PageGUID,
									string.IsNullOrEmpty( Args ) ? "" : "&Args=" + System.Web.HttpUtility.UrlEncode( Args ),
									string.IsNullOrEmpty( HTMLHolder ) ? "" : "&Holder=" + HTMLHolder,
									string.IsNullOrEmpty( PageFlags ) ? "" : "&Flags=" + PageFlags );
			}
		}

		/// <summary>
		/// Sets the flags that every later link, form and command frame carries; SetCommandArgs
		/// calls it for flags= items.
		/// </summary>
		public void SetAjaxPageFlags( string txt )
		{
			m_PageFlags.CodeData = txt; 
		}

		/// <summary>
		/// Escapes quotes, backslashes and control characters so a value can sit inside the
		/// single-quoted JavaScript literals built below. Only the flags and holder arguments go
		/// through it; the formatted argument text is inserted as it is.
		/// </summary>
		private static string JsArg( string value )
		{
			return HttpUtility.JavaScriptStringEncode( value );
		}

		/// <summary>
		/// 读取一段外部PageGUID，并转化为通话命令
		/// </summary>
		/// 
		public string BuildOpenCSLNObject( PageAttribute tempPageId )
		{
			// Embedded pages call the opener on the parent window, other pages call it on their
			// own window.
			if ( CSLNPageState.IsEmbedPage )
			{
				return string.Format( "javascript:parent.OpenCSLNObject('{0}');", tempPageId.PageGUID );
			}
			return string.Format( "javascript:OpenCSLNObject('{0}');", tempPageId.PageGUID );
		}

		/// <summary>
		/// 从AjaxFunction类中取出参数重新编号，重新生成一段PageGUID，并转化为通话命令
		/// </summary>
		/// 
		public string BuildOpenCSLNObject( DOCTYPE docType, AJAXJOB jobid, int RecordId, short width, short height )
		{
			// New state built from the current one with object, doc type, job and window size
			// replaced, so CSLNPageState itself keeps its values.
			PageAttribute tempPageId = new PageAttribute( CSLNPageState );
			tempPageId.ObjectID = RecordId;
			tempPageId.DocType = docType;
			tempPageId.JobID = jobid;
			tempPageId.Width = width;
			tempPageId.Height = height;
			if ( CSLNPageState.IsEmbedPage )
			{
				return string.Format( "javascript:parent.OpenCSLNObject('{0}');", tempPageId.PageGUID );
			}
			return string.Format( "javascript:OpenCSLNObject('{0}');", tempPageId.PageGUID );
		}

		/// <summary>
		/// The three Close builders return fixed client calls that carry no page state.
		/// </summary>
		public string BuildAjaxClosePopupLayer()
		{
			return string.Format( "javascript:ClosePopupLayer();" );
		}

		public string BuildAjaxCloseSubContents()
		{
			return string.Format( "javascript:CloseSubContents();" );
		}
		public string BuildAjaxCloseRightContents()
		{
			return string.Format( "javascript:CloseRightContents();" );
		}

		/// <summary>
		/// Every AjaxCmd and AjaxRequest builder returns a javascript: URL calling AjaxRequest with
		/// four string arguments: the derived PageGUID, the page flags, pipe-separated argument
		/// text and the target holder, with empty strings in unused positions.
		/// </summary>
		public string AjaxCmdContents( int ActionIdx, AJAXJOB AjaxJob )
		{
			// BuildObjectID derives the job-specific state from CSLNPageState; the action index is
			// then overwritten on the result.
			PageAttribute tempPageId = CSLNPageState.BuildObjectID( AjaxJob );
			tempPageId.AjaxIndex = ActionIdx;
			return string.Format( "javascript:AjaxRequest('{0}', '{1}', '', '');", tempPageId.PageGUID, JsArg( PageFlags ) );
		}


		/// <summary>
		/// Unlike the job overloads it keeps the current job and sends no flags. An unknown or
		/// handler-less name gives index 0 through GetFunctionIndex.
		/// </summary>
		public string AjaxCmdContents( string Action )
		{
			PageAttribute tempPageId = new PageAttribute( CSLNPageState );
			tempPageId.AjaxIndex = GetFunctionIndex( Action );
			return string.Format( "javascript:AjaxRequest('{0}', '', '', '');", tempPageId.PageGUID );
		}

		public string AjaxCmdContents( string Action, AJAXJOB AjaxJob )
		{
			PageAttribute tempPageId = CSLNPageState.BuildObjectID( AjaxJob );
			tempPageId.AjaxIndex = GetFunctionIndex( Action );
			return string.Format( "javascript:AjaxRequest('{0}', '{1}', '', '');", tempPageId.PageGUID, JsArg( PageFlags ) );
		}

		public string AjaxCmdContents( int ActionIdx, AJAXJOB AjaxJob, int recid )
		{
			PageAttribute tempPageId = CSLNPageState.BuildObjectID( AjaxJob, recid );
			tempPageId.AjaxIndex = ActionIdx;
			return string.Format( "javascript:AjaxRequest('{0}', '{1}', '', '');", tempPageId.PageGUID, JsArg( PageFlags ) );
		}

		/// <summary>
		/// Format and Args are expanded with string.Format before going into the third argument,
		/// e.g. ("id={0}", 5) gives 'id=5'.
		/// </summary>
		public string AjaxCmdContents( int ActionIdx, AJAXJOB AjaxJob, string Format, params object[] Args )
		{
			PageAttribute tempPageId = CSLNPageState.BuildObjectID( AjaxJob );
			tempPageId.AjaxIndex = ActionIdx;
			string flags = JsArg( PageFlags );
			return string.Format( "javascript:AjaxRequest('{0}', '{1}', '{2}', '');", tempPageId.PageGUID, flags, string.Format( Format, Args ) );
		}

		public string AjaxCmdContents( string Action, AJAXJOB AjaxJob, string Format, params object[] Args )
		{
			PageAttribute tempPageId = CSLNPageState.BuildObjectID( AjaxJob );
			tempPageId.AjaxIndex = GetFunctionIndex( Action );
			return string.Format( "javascript:AjaxRequest('{0}', '{1}', '{2}', '');", tempPageId.PageGUID, JsArg( PageFlags ), string.Format( Format, Args ) );
		}

		/// <summary>
		/// Same as the job overload below but targets the given holder instead of HTMLHolder; the
		/// action index is left as BuildObjectID sets it.
		/// </summary>
		public string AjaxCmdUserFormat( string holder, AJAXJOB AjaxJob, string Format, params object[] Args )
		{
			PageAttribute tempPageId = CSLNPageState.BuildObjectID( AjaxJob );
			return string.Format( "javascript:AjaxRequest('{0}', '{1}', '{2}', '{3}');", tempPageId.PageGUID, JsArg( PageFlags ), string.Format( Format, Args ), JsArg( holder ) );
		}

		public string AjaxCmdUserFormat( AJAXJOB AjaxJob, string Format, params object[] Args )
		{
			PageAttribute tempPageId = CSLNPageState.BuildObjectID( AjaxJob );
			return string.Format( "javascript:AjaxRequest('{0}', '{1}', '{2}', '');", tempPageId.PageGUID, JsArg( PageFlags ), string.Format( Format, Args ) );
		}

		/// <summary>
		/// Uses the caller's PageAttribute as it is and calls AjaxRequest on the parent window.
		/// </summary>
		public string AjaxParentUserCmd( PageAttribute tempPageId, string holder, string Format, params object[] Args )
		{
			return string.Format( "javascript:parent.AjaxRequest('{0}', '{1}', '{2}', '{3}');", tempPageId.PageGUID, JsArg( PageFlags ), string.Format( Format, Args ), JsArg( holder ) );
		}

		/// <summary>
		/// Sends the current PageGUID unchanged, without BuildObjectID, and no holder.
		/// </summary>
		public string AjaxCmdUserPopupFormat( string Format, params object[] Args )
		{
			return string.Format( "javascript:AjaxRequest('{0}', '{1}', '{2}', '');", CSLNPageState.PageGUID, JsArg( PageFlags ), string.Format( Format, Args ) );
		}

		/// <summary>
		/// Argument text e.g. Target "T", key 7 and index 2 gives TargetKey=7|Target=T|index=2,
		/// sent with the popup-view job.
		/// </summary>
		public string AjaxCmdUserPopup( string Target, int TargetKey, int index )
		{
			PageAttribute tempPageId = CSLNPageState.BuildObjectID( AJAXJOB.JobIDPopupView );
			return string.Format( "javascript:AjaxRequest('{0}', '{1}', '{2}', '{3}');", tempPageId.PageGUID, JsArg( PageFlags ), string.Format( "TargetKey={0}|Target={1}|index={2}", TargetKey, Target, index ), JsArg( HTMLHolder ) );
		}

		/// <summary>
		/// Sends the current state with no popup job set, unlike the three-argument overload.
		/// </summary>
		public string AjaxCmdUserPopup( string Target, string TargetKey )
		{
			return string.Format( "javascript:AjaxRequest('{0}', '{1}', '{2}', '{3}');", CSLNPageState.PageGUID, JsArg( PageFlags ), string.Format( "TargetKey={0}|Target={1}", TargetKey, Target ), JsArg( HTMLHolder ) );
		}

		/// <summary>
		/// Query-string style arguments instead of a PageGUID; Func carries the current AjaxIndex
		/// and 350, 60 are passed through to OpenPopupLayer.
		/// </summary>
		public string AjaxOpenCitySelector( int CityId )
		{
			return string.Format( "javascript:OpenPopupLayer('job=SELECTCITY&Func={0}&CityId={1}', 350, 60);", AjaxIndex, CityId );
		}

		public string AjaxOpenHTMLEditor( PageAttribute tempPageId )
		{
			return string.Format( "javascript:OpenHTMLEditor('{0}');", tempPageId.PageGUID );
		}

		/// <summary>
		/// Edit-job state for the given document type, with topic and record ids written on the
		/// result.
		/// </summary>
		public string AjaxOpenHTMLEditor( DOCTYPE doctype, int TopicID, int docRecid )
		{
			PageAttribute tempPageId = CSLNPageState.BuildObjectID( AJAXJOB.JobIDEdit, doctype );
			tempPageId.ObjectID = docRecid;
			tempPageId.TopicID = TopicID;
			return string.Format( "javascript:OpenHTMLEditor('{0}');", tempPageId.PageGUID );
		}

		/// <summary>
		/// e.g. ("Reload", "x") gives Command=Reload|Args=x in the third argument, with HTMLHolder
		/// as the fourth.
		/// </summary>
		public string GenericCommand( string Command, string Args )
		{
			PageAttribute tempPageId = CSLNPageState.BuildObjectID( AJAXJOB.JobIDGenericCommand );
			return string.Format( "javascript:AjaxRequest('{0}', '{1}', '{2}', '{3}');", tempPageId.PageGUID, JsArg( PageFlags ), string.Format( "Command={0}|Args={1}", Command, Args ), JsArg( HTMLHolder ) );
		}

		/// <summary>
		/// Packs its fields in the order TargetId, TargetKey, Target, Holder; the given Holder
		/// travels inside the argument text while HTMLHolder goes separately in the fourth
		/// argument.
		/// </summary>
		public string AjaxCmdUpdateHolder( string Holder, string Target, string TargetKey, string TargetId )
		{
			PageAttribute tempPageId = CSLNPageState.BuildObjectID( AJAXJOB.JobIDUpdateHolder );
			return string.Format( "javascript:AjaxRequest('{0}', '{1}', '{2}', '{3}');", tempPageId.PageGUID, JsArg( PageFlags ), string.Format( "TargetId={0}|TargetKey={1}|Target={2}|Holder={3}", TargetId, TargetKey, Target, Holder ), JsArg( HTMLHolder ) );
		}

		/// <summary>
		/// Argument text is RecordID={TargetId}|Target={Target}, e.g. 5 and "T" give
		/// RecordID=5|Target=T.
		/// </summary>
		public string AjaxCmdUpdateHolder( string Holder, string Target, int TargetId )
		{
			PageAttribute tempPageId = CSLNPageState.BuildObjectID( AJAXJOB.JobIDUpdateHolder );
			return string.Format( "javascript:AjaxRequest('{0}', '{1}', '{2}', '{3}');", tempPageId.PageGUID, JsArg( PageFlags ), string.Format( "RecordID={0}|Target={1}", TargetId, Target ), JsArg( HTMLHolder ) );
		}

		/// <summary>
		/// No PageGUID: SelectChanged gets the key name with a trailing '=' and the input name.
		/// </summary>
		public string AjaxCmdSelectChanged( string TargetKey, string InputName )
		{
			return string.Format( "javascript:SelectChanged(event, '{0}=', '{1}');", TargetKey, InputName );
		}

		/// <summary>
		/// The argument text ends with an empty TargetId=, and the input name is passed as a
		/// separate fifth argument.
		/// </summary>
		public string AjaxCmdUpdateTrigger( string Holder, string Target, string TargetKey, string InputName )
		{
			PageAttribute tempPageId = CSLNPageState.BuildObjectID( AJAXJOB.JobIDUpdateHolder );
			return string.Format( "javascript:UpdateTrigger(event, '{0}', '{1}', '{2}', '{3}');", tempPageId.PageGUID, string.Format( "TargetKey={0}|Target={1}|Holder={2}|TargetId=", TargetKey, Target, Holder ), JsArg( HTMLHolder ), InputName );
		}

		/// <summary>
		/// The update-holder style request goes through OpenSelectPanel with source and input names
		/// packed as pipe fields and Refname last.
		/// </summary>
		public string AjaxOpenSelectPanel( string SourceName, string InputName, string Refname )
		{
			PageAttribute tempPageId = CSLNPageState.BuildObjectID( AJAXJOB.JobIDOpenSelectPanel );
			return string.Format( "javascript:OpenSelectPanel('{0}', '{1}', '{2}', '{3}');", tempPageId.PageGUID, string.Format( "SourceName={0}|InputName={1}", SourceName, InputName ), JsArg( HTMLHolder ), Refname );
		}

		public string AjaxCmdSelectLibraryTrigger( string Target, string InputName )
		{
			return string.Format( "javascript:UpdateTrigger(event, '{0}', 'Target={1}|LibraryID=', '{2}', '{3}', '{4}');", AjaxIndex, Target, 666, JsArg( HTMLHolder ), InputName );
		}

		/// <summary>
		/// Delegates to AjaxCmdUser with the popup-view job, turning the key into text.
		/// </summary>
		public string AjaxCmdUserPopup( string Target, int TargetKey )
		{
			return AjaxCmdUser( AJAXJOB.JobIDPopupView, Target, TargetKey.ToString() );
		}

		/// <summary>
		/// Argument text TargetKey=...|Target=... with HTMLHolder as the target.
		/// </summary>
		public string AjaxCmdUser( AJAXJOB AjaxJob,  string Target, string TargetKey )
		{
			PageAttribute tempPageId = CSLNPageState.BuildObjectID( AjaxJob );
			return string.Format( "javascript:AjaxRequest('{0}', '{1}', '{2}', '{3}');", tempPageId.PageGUID, JsArg( PageFlags ), string.Format( "TargetKey={0}|Target={1}", TargetKey, Target ), JsArg( HTMLHolder ) );
		}

		/// <summary>
		/// Popup-dialog state with size and editability set, sent to the parent window; Target goes
		/// in as the third argument without escaping.
		/// </summary>
		public string AjaxParentPopupDialog( DOCTYPE type, bool IsEditable, short width, short height, string Target )
		{
			PageAttribute tempPageId = CSLNPageState.BuildObjectID( AJAXJOB.POPUPAJAXDIALOG, type );
			tempPageId.Width = width;
			tempPageId.Height = height;
			tempPageId.IsEditable = IsEditable;
			return string.Format( "javascript:parent.AjaxRequest('{0}', '{1}', '{2}', '{3}');", tempPageId.PageGUID, JsArg( PageFlags ), Target, JsArg( HTMLHolder ) );
		}

		public string AjaxParentCmdUser( AJAXJOB AjaxJob, DOCTYPE type, string Target )
		{
			PageAttribute tempPageId = CSLNPageState.BuildObjectID( AjaxJob, type );
			return string.Format( "javascript:parent.AjaxRequest('{0}', '{1}', '{2}', '{3}');", tempPageId.PageGUID, JsArg( PageFlags ), Target, JsArg( HTMLHolder ) );
		}

		/// <summary>
		/// Add-new request for the current state, aimed at HTMLHolder.
		/// </summary>
		public string AjaxCmdAddNew()
		{
			PageAttribute tempPageId = CSLNPageState.BuildObjectID( AJAXJOB.JobIDAddNew );
			return string.Format( "javascript:AjaxRequest('{0}', '{1}', '', '{2}');", tempPageId.PageGUID, JsArg( PageFlags ), JsArg( HTMLHolder ) );
		}

		/// <summary>
		/// Builds a new PageAttribute from the given one and changes only its job, so the caller's
		/// object keeps its job.
		/// </summary>
		public string AjaxCmdUser( PageAttribute PageId, AJAXJOB AjaxJob )
		{
			PageAttribute tempPageId = new PageAttribute( PageId );
			tempPageId.JobID = AjaxJob;
			return string.Format( "javascript:AjaxRequest('{0}', '{1}', '', '{2}');", tempPageId.PageGUID, JsArg( PageFlags ), JsArg( HTMLHolder ) );
		}

		/// <summary>
		/// Same as the overload above but starting from the current state.
		/// </summary>
		public string AjaxCmdUser( AJAXJOB AjaxJob )
		{
			PageAttribute tempPageId = new PageAttribute( CSLNPageState );
			tempPageId.JobID = AjaxJob;
			return string.Format( "javascript:AjaxRequest('{0}', '{1}', '', '{2}');", tempPageId.PageGUID, JsArg( PageFlags ), JsArg( HTMLHolder ) );
		}

		public string AjaxCmdUser( DOCTYPE type )
		{
			PageAttribute tempPageId = CSLNPageState.BuildObjectID( AJAXJOB.SELECTDOCTYPE, type );
			return string.Format( "javascript:AjaxRequest('{0}', '{1}', '', '{2}');", tempPageId.PageGUID, JsArg( PageFlags ), JsArg( HTMLHolder ) );
		}

		/// <summary>
		/// Same build-and-set-job pattern but calls PageDownLoad with the GUID only, without flags
		/// or holder.
		/// </summary>
		public string PageDownload()
		{
			PageAttribute tempPageId = new PageAttribute( CSLNPageState );
			tempPageId.JobID = AJAXJOB.PAGEDOWNLOAD;
            return string.Format("javascript:PageDownLoad('{0}');", tempPageId.PageGUID);

        }

		/// <summary>
		/// The object id is overwritten with LinkVal after BuildObjectID has built the doc-type
		/// state.
		/// </summary>
		public string AjaxCmdUser( DOCTYPE type, AJAXJOB AjaxJob, int LinkVal )
		{
			PageAttribute tempPageId = CSLNPageState.BuildObjectID( AjaxJob, type );
			tempPageId.ObjectID = LinkVal;
			return string.Format( "javascript:AjaxRequest('{0}', '{1}', '', '{2}');", tempPageId.PageGUID, JsArg( PageFlags ), JsArg( HTMLHolder ) );
		}

		/// <summary>
		/// The clicked row id goes into SelectedID, not ObjectID.
		/// </summary>
		public string AjaxRowSelect( int RowRecID )
		{
			PageAttribute tempPageId = CSLNPageState.BuildObjectID( AJAXJOB.JobIDSelected );
			tempPageId.SelectedID = RowRecID;
			return string.Format( "javascript:AjaxRequest('{0}', '{1}', '', '{2}');", tempPageId.PageGUID, JsArg( PageFlags ), JsArg( HTMLHolder ) );
		}

		/// <summary>
		/// LinkVal is used twice: as the record argument of BuildObjectID and as SelectedID on the
		/// result.
		/// </summary>
		public string AjaxCmdUser( AJAXJOB AjaxJob, int LinkVal )
		{
			PageAttribute tempPageId = CSLNPageState.BuildObjectID( AjaxJob, LinkVal );
			tempPageId.SelectedID = LinkVal;
			return string.Format( "javascript:AjaxRequest('{0}', '{1}', '', '{2}');", tempPageId.PageGUID, JsArg( PageFlags ), JsArg( HTMLHolder ) );
		}

		public string AjaxRequest( PageAttribute tempPageId )
		{
			return string.Format( "javascript:AjaxRequest('{0}', '{1}', '', '');", tempPageId.PageGUID, JsArg( PageFlags ) );
		}

		/// <summary>
		/// Wraps a prepared PageAttribute; the format arguments are expanded into the third
		/// argument and no holder is sent.
		/// </summary>
		public string AjaxRequest( PageAttribute tempPageId, string format, params object[] args )
		{
			return string.Format( "javascript:AjaxRequest('{0}', '{1}', '{2}', '');", tempPageId.PageGUID, JsArg( PageFlags ), string.Format( format , args ) );
		}

		/// <summary>
		/// Args is inserted without escaping as the third argument.
		/// </summary>
		public string AjaxCmdUser( AJAXJOB AjaxJob, string Args )
		{
			PageAttribute tempPageId = CSLNPageState.BuildObjectID( AjaxJob );
			return string.Format( "javascript:AjaxRequest('{0}', '{1}', '{2}', '{3}');", tempPageId.PageGUID, JsArg( PageFlags ), Args, JsArg( HTMLHolder ) );
		}

		/// <summary>
		/// The topic id is written after BuildObjectID; argument and holder positions are sent
		/// empty.
		/// </summary>
		public string AjaxCmdUser( AJAXJOB AjaxJob, int topicid, int recordid )
		{
			PageAttribute tempPageId = CSLNPageState.BuildObjectID( AjaxJob, recordid );
			tempPageId.TopicID = topicid;
			return string.Format( "javascript:AjaxRequest('{0}', '{1}', '', '');", tempPageId.PageGUID, JsArg( PageFlags ), "", "" );
		}

		/// <summary>
		/// The AjaxContents overloads return nothing: they queue an AJAXCONTENTS command in
		/// CommandData so the client runs the request itself. With a bare value the frame holds
		/// only the PageGUID.
		/// </summary>
		public void AjaxContents( AJAXJOB AjaxJob )
		{
			PageAttribute tempPageId = new PageAttribute( CSLNPageState );
			tempPageId.JobID = AjaxJob;
			FormatAjaxCmd( "AJAXCONTENTS", tempPageId.PageGUID );
		}

		public void AjaxContents( AJAXJOB AjaxJob, int recid )
		{
			PageAttribute tempPageId = new PageAttribute( CSLNPageState );
			tempPageId.JobID = AjaxJob;
			tempPageId.ObjectID = recid;
			FormatAjaxCmd( "AJAXCONTENTS", tempPageId.PageGUID );
		}

		/// <summary>
		/// Takes the four-field path below with an empty holder.
		/// </summary>
		public void AjaxContents( AJAXJOB AjaxJob, string format, params object[] args )
		{
			PageAttribute tempPageId = new PageAttribute( CSLNPageState );
			tempPageId.JobID = AjaxJob;
			AjaxContents( tempPageId, string.Format( format, args ), "" );
		}

		/// <summary>
		/// The function is chosen by index from AjaxFunction.Buildins and placed in the new state
		/// before the job is set.
		/// </summary>
		public void AjaxContents( int AjaxIdx, AJAXJOB AjaxJob, string Holder, string format, params object[] args )
		{
			PageAttribute tempPageId = new PageAttribute( CSLNPageState );
			tempPageId.AjaxAction = AjaxFunction.Buildins.GetAjaxFunctionInfo( AjaxIdx );
			tempPageId.JobID = AjaxJob;
			AjaxContents( tempPageId, string.Format( format, args ), Holder );
		}

		public void AjaxContents( int AjaxIdx, AJAXJOB AjaxJob, string Holder, string args )
		{
			PageAttribute tempPageId = new PageAttribute( CSLNPageState );
			tempPageId.AjaxAction = AjaxFunction.Buildins.GetAjaxFunctionInfo( AjaxIdx );
			tempPageId.JobID = AjaxJob;
			AjaxContents( tempPageId, args, Holder );
		}

		/// <summary>
		/// Four pipe fields guid|flags|args|holder, e.g. guid G, flags F, args a=1 and holder H
		/// give G|F|a=1|H. The flags go in raw here because they travel in the command stream, not
		/// in a script literal.
		/// </summary>
		public void AjaxContents( PageAttribute PageId, string args, string Holder )
		{
			FormatAjaxCmd( "AJAXCONTENTS", string.Format( "{0}|{1}|{2}|{3}", PageId.PageGUID, PageFlags, args, Holder ) );
		}

		public void AjaxContents( PageAttribute tempPageId )
		{
			FormatAjaxCmd( "AJAXCONTENTS", tempPageId.PageGUID );
		}

		/// <summary>
		/// 读取当前PageGUID，并刷新当前页面
		/// </summary>
		/// 
		public void RefreshCurrentContent()
		{
			// A new state with nothing changed, so the client re-requests the current function,
			// job and record.
			PageAttribute tempPageId = new PageAttribute( CSLNPageState );
			FormatAjaxCmd( "AJAXCONTENTS", tempPageId.PageGUID );
		}

		/// <summary>
		/// The job goes as its integer value, e.g. job 5 and text T give 5|T.
		/// </summary>
		public void SetSpecialMenu(AJAXJOB AjaxJob, string text)
		{
			FormatAjaxCmd( "SETSPECIALMENU", string.Format( "{0}|{1}", (int)AjaxJob, text ) );
		}

		public void FormatAjaxAction( int idx )
		{
			PageAttribute tempPageId = new PageAttribute( CSLNPageState );
			tempPageId.AjaxAction = AjaxFunction.Buildins.GetAjaxFunctionInfo( idx );
			FormatAjaxCmd( "AJAXCONTENTS", tempPageId.PageGUID );
		}
		public void ParentAjaxContents( int AjaxIdx, AJAXJOB AjaxJob, int recordid, string Holder, string format, params object[] args )
		{
			PageAttribute tempPageId = CSLNPageState.BuildObjectID( AjaxIdx, AjaxJob, CSLNPageState.DocType, recordid );
			FormatAjaxCmd( "@AJAXCONTENTS", string.Format( "{0}|{1}|{2}|{3}", tempPageId.PageGUID, PageFlags, string.Format( format, args ), Holder ) );
		}

		public void FormatUpdateContents( int recordid, string Holder, string format, params object[] args )
		{
			PageAttribute tempPageId = CSLNPageState.BuildObjectID( AJAXJOB.JobIDUpdateContents, recordid );
			FormatAjaxCmd( "AJAXCONTENTS", string.Format( "{0}|{1}|{2}|{3}", tempPageId.PageGUID, PageFlags, string.Format( format, args ), Holder ) );
		}

		/// <summary>
		/// Returns handler text for an onclick attribute, so it has no javascript: prefix.
		/// </summary>
		public string AjaxTableClick( int LinkVal )
		{
			return string.Format( "TableClick(event, '{0}');", LinkVal );
		}

		public string AjaxSelect( int LinkVal )
		{
			return string.Format( "javascript:AjaxSelect(event, '{0}', '{1}', '{2}');", AjaxIndex, LinkVal, JsArg( HTMLHolder ) );
		}

		/// <summary>
		/// Navigator links carry the new offset inside the PageGUID and the URL-encoded cache key
		/// in the argument text; SetCommandArgs copies that offset back to WebPage.Offset when the
		/// job is NAVIGATOR.
		/// </summary>
		public string AjaxCmdPageNavigator( string CacheKey, int off )
		{
			PageAttribute tempPageId = CSLNPageState.BuildObjectID( AJAXJOB.NAVIGATOR );
			tempPageId.Offset = off;
			return string.Format( "javascript:AjaxRequest('{0}', '{1}', 'CacheKey={2}', '{3}');", tempPageId.PageGUID, JsArg( PageFlags ), HttpUtility.UrlEncode( CacheKey ), JsArg( HTMLHolder ) );
		}

		public string AjaxCmdFirstPage( string CacheKey )
		{
			PageAttribute tempPageId = CSLNPageState.BuildObjectID( AJAXJOB.NAVIGATOR );
			tempPageId.Offset = 0;
			return string.Format( "javascript:AjaxRequest('{0}', '{1}', 'CacheKey={2}', '{3}');", tempPageId.PageGUID, JsArg( PageFlags ), HttpUtility.UrlEncode( CacheKey ), JsArg( HTMLHolder ) );
		}

		/// <summary>
		/// Offset of the last page's first row, e.g. 3 pages of 20 give 40.
		/// </summary>
		public string AjaxCmdLastPage( string CacheKey, int TotalPage, int pagelength )
		{
			PageAttribute tempPageId = CSLNPageState.BuildObjectID( AJAXJOB.NAVIGATOR );
			tempPageId.Offset = (TotalPage - 1) * pagelength;
			return string.Format( "javascript:AjaxRequest('{0}', '{1}', 'CacheKey={2}', '{3}');", tempPageId.PageGUID, JsArg( PageFlags ), HttpUtility.UrlEncode( CacheKey ), JsArg( HTMLHolder ) );
		}

		/// <summary>
		/// No upper clamp; the pagers in this class only show this link while a next page exists.
		/// </summary>
		public string AjaxCmdNextPage( string CacheKey, int pagelen )
		{
			PageAttribute tempPageId = CSLNPageState.BuildObjectID( AJAXJOB.NAVIGATOR );
			tempPageId.Offset = WebPage.Offset + pagelen;
			return string.Format( "javascript:AjaxRequest('{0}', '{1}', 'CacheKey={2}', '{3}');", tempPageId.PageGUID, JsArg( PageFlags ), HttpUtility.UrlEncode( CacheKey ), JsArg( HTMLHolder ) );
		}

		/// <summary>
		/// Clamped at 0, e.g. offset 10 and length 20 give 0 rather than -10.
		/// </summary>
		public string AjaxCmdPreviousPage( string CacheKey, int pagelen )
		{
			int off = WebPage.Offset - pagelen;
			if ( off < 0 )
			{
				off = 0;
			}
			PageAttribute tempPageId = CSLNPageState.BuildObjectID( AJAXJOB.NAVIGATOR );
			tempPageId.Offset = off;
			return string.Format( "javascript:AjaxRequest('{0}', '{1}', 'CacheKey={2}', '{3}');", tempPageId.PageGUID, JsArg( PageFlags ), HttpUtility.UrlEncode( CacheKey ), JsArg( HTMLHolder ) );
		}

		/// <summary>
		/// DeleteRecord gets the GUID, argument text, message, flags and holder in that order; this
		/// overload leaves the argument text empty and inserts Message unescaped.
		/// </summary>
		public string AjaxCmdUserDelete( string Message )
		{
			PageAttribute tempPageId = CSLNPageState.BuildObjectID( AJAXJOB.JobIDDeleted );
			return string.Format( "JavaScript:DeleteRecord('{0}','','{1}','{2}','{3}')", tempPageId.PageGUID, Message, JsArg( PageFlags ), JsArg( HTMLHolder ) );
		}

		/// <summary>
		/// Same call with formatted argument text in the second position.
		/// </summary>
		public string AjaxCmdUserDelete( string Message, string Format, params object[] Args )
		{
			PageAttribute tempPageId = CSLNPageState.BuildObjectID( AJAXJOB.JobIDDeleted );
			return string.Format( "JavaScript:DeleteRecord('{0}','{1}','{2}','{3}','{4}')", tempPageId.PageGUID, string.Format( Format, Args ), Message, JsArg( PageFlags ), JsArg( HTMLHolder ) );
		}

		public string AjaxCmdUserDelete( string Message, int recid )
		{
			PageAttribute tempPageId = CSLNPageState.BuildObjectID( AJAXJOB.JobIDDeleted );
			tempPageId.ObjectID = recid;
			return string.Format( "JavaScript:DeleteRecord('{0}','','{1}','{2}','{3}')", tempPageId.PageGUID, Message, JsArg( PageFlags ), JsArg( HTMLHolder ) );
		}

		/// <summary>
		/// These four pass the row id straight to client functions without any page state.
		/// </summary>
		public string AjaxCmdGotoPrior( string rowid )
		{
			return string.Format( "javascript:GotoPrior('{0}');", rowid );
		}

		public string AjaxCmdGotoNext( string rowid )
		{
			return string.Format( "javascript:GotoNext('{0}');", rowid );
		}

		public string AjaxCmdPopupPrior( string rowid )
		{
			return string.Format( "javascript:PopupPrior('{0}');", rowid );
		}

		public string AjaxCmdPopupNext( string rowid )
		{
			return string.Format( "javascript:PopupNext('{0}');", rowid );
		}

		/// <summary>
		/// The callback appends the menu items into the same builder between the ul tags; the
		/// markup is returned, not written to ContentData.
		/// </summary>
		public string AjaxDropdownMenu( string Name, GenericBuilderCallBack callback )
		{
			StringBuilder Content = new StringBuilder();
			Content.Append( "<div class=\"dropdown button-normal\">\n" );
			Content.Append( "  <a class=\"dropdown-toggle button-default\" data-toggle=\"dropdown\" href=\"#\">\n" );
			Content.AppendFormat( "    {0}：\n", Name );
			Content.Append( "    <span class=\"caret\"></span>\n" );
			Content.Append( "  </a>\n" );
			Content.Append( "  <ul class=\"dropdown-menu\">\n" );
			callback( Content );
			Content.Append( "  </ul>\n" );
			Content.Append( "</div>\n" );
			return Content.ToString();
		}
		
		public string AjaxSelectTopic( int TopicId )
		{
			PageAttribute tempPageId = new PageAttribute( CSLNPageState );
			tempPageId.TopicID = TopicId;
			tempPageId.JobID = AJAXJOB.JobIDSelectedTopic;
			return string.Format( "javascript:AjaxRequest('{0}', '{1}', '', '{2}');", tempPageId.PageGUID, JsArg( PageFlags ), JsArg( HTMLHolder ) );
		}

// ajax contents helpers
		public string AjaxRequest( AJAXJOB AjaxJob, int LinkVal )
		{
			// Same as AjaxCmdUser(job, LinkVal) except that SelectedID is left as BuildObjectID
			// sets it.
			PageAttribute tempPageId = CSLNPageState.BuildObjectID( AjaxJob, LinkVal );
			return string.Format( "javascript:AjaxRequest('{0}', '{1}', '', '{2}');", tempPageId.PageGUID, JsArg( PageFlags ), JsArg( HTMLHolder ) );
		}

		/// <summary>
		/// Returns 0 both for an unknown name and for a known function without a handler, so
		/// callers cannot tell those two cases apart.
		/// </summary>
		public int GetFunctionIndex( string Name )
		{
			AjaxFunction afun = AjaxFunction.Buildins.GetAjaxFunctionInfo( Name );
			if ( afun == null )
			{
				return 0;
			}
			if ( string.IsNullOrEmpty( afun.AjaxFunHandler ) )
			{
				return 0;
			}
			return afun.AjaxIndex;
		}

		/// <summary>
		/// Parses an '&amp;'-separated argument string into builder state. With IgnoreState false
		/// the whole page state is first rebuilt from URL; with true, as Init uses it, the existing
		/// CSLNPageState is kept and only the items are applied.
		/// </summary>
		public void SetCommandArgs( string URL, bool IgnoreState )
		{
			if ( !IgnoreState )
			{
				CSLNPageState = PageAttribute.FromURL( URL );
			}
			// An empty string stops here, before OrginalAgr or any page-state field is touched.
			URLBackup = URL;
			if ( string.IsNullOrEmpty( URLBackup ) )
			{
				return;
			}
			// A non-negative AjaxIndex marks the state as a page id and copies its job, object id
			// and, for NAVIGATOR, its offset into the page; any negative index resets the original
			// job to NONE.
			if ( CSLNPageState.AjaxIndex >= 0 )
			{
				CSLNPageState.IsPageID = true;
				OrginalAgr.AjaxJob = CSLNPageState.JobID;
				WebPage.m_QueryRS.RecordID = CSLNPageState.ObjectID;
				if ( CSLNPageState.JobID == AJAXJOB.NAVIGATOR ) WebPage.Offset = CSLNPageState.Offset;
			}
			else
			{
				OrginalAgr.AjaxJob = AJAXJOB.NONE;
			}

			// Remembers the last action= value so that a later args= item can detect navigator
			// actions; action must therefore come before args in the string to have that effect.
			string curAct = "";
			string[] urlArgs = URLBackup.Split( '&' );
			foreach ( string arg in urlArgs )
			{
				// Empty items, as from "&&" or a trailing '&', and items starting with '!' are
				// skipped.
				if ( arg.Length == 0 ) continue;
				if ( arg[ 0 ] == '!' ) continue;

				switch ( arg.ToLower() )
				{
					// Items are matched on their lower-cased text while values are cut from the
					// original item, so a value keeps its case; each prefix length is the cut
					// position, e.g. 6 for flags=.
					case string flag when flag.StartsWith( "flags=" ):
                        SetAjaxPageFlags( arg.Substring( 6 ) );
                        break;
					// "0" and "-3" change nothing, "-1" and "-2" choose list or detail update and
					// set NavigatorFunction, and any other text is looked up in
					// AjaxFunction.Buildins and becomes AjaxAction.
					case string flag when flag.StartsWith("action="):
						{
							curAct = arg.Substring( 7 );
							switch ( curAct )
							{
								case "0":
									break;
								case "-1":
									UpdateTarget = AJAXTARGET.UPDATELISTVIEW;
									NavigatorFunction = true;
									break;
								case "-2":
									UpdateTarget = AJAXTARGET.UPDATEDETAILVIEW;
									NavigatorFunction = true;
									break;
								case "-3":
									break;
								default:
									AjaxAction = AjaxFunction.Buildins.GetAjaxFunctionInfo( curAct );
									break;
							}
						} break;
					// The value is converted through Utils.GetObjectIntegerValue and cast to the
					// job enum; any exception is swallowed and the job keeps its earlier value.
					case string flag when flag.StartsWith("job="):
						try
						{
							string jobStr = arg.Substring( 4 );
							if ( !string.IsNullOrEmpty( jobStr ) )
							{
								OrginalAgr.AjaxJob = (AJAXJOB)Utils.GetObjectIntegerValue( jobStr );
							}
						}
						catch
						{
						}
						break;
					// For navigator actions the value is a number that GetCacheKey turns back into
					// a URL registered earlier by FormatListViewAjax or FormatDetailViewAjax; that
					// URL then replaces the state and is parsed recursively, and the return skips
					// every item after this one.
					case string flag when flag.StartsWith("args="):
                        if ( curAct == "-1" || curAct == "-2" )
                        {
                            Args = WebPage.m_CurrentUser.GetCacheKey( Utils.GetObjectIntegerValue( arg.Substring( 5 ) ) );
                            SetCommandArgs( Args, false );
                            return;
                        }
                        // Otherwise Args is URL-decoded. A PageHTML= prefix switches the job to
                        // JobIDPageHTML, moves the text after the 9-character prefix into
                        // OrginalAgr.OptionData and clears Args, e.g. PageHTML=abc leaves
                        // OptionData "abc".
                        Args = System.Web.HttpUtility.UrlDecode( arg.Substring( 5 ) );
                        if (Args.StartsWith("PageHTML="))
                        {
                            CSLNPageState.JobID = AJAXJOB.JobIDPageHTML;
                            OrginalAgr.OptionData = Args.Substring(9);
                            Args = null;
                        }
						break;
					// Only positive ids load a bibliographic record; 0 and text that converts to 0
					// are ignored.
					case string flag when flag.StartsWith("bibid="):
						{
							int bibid = Utils.GetObjectIntegerValue( arg.Substring( 6 ) );
							if ( bibid > 0 )
							{
								WebPage.ReadCurrentBibliographic( bibid, false );
							}
						}
						break;
					// PopupLayer switches the builder to popup mode at once; SubmitHolder keeps
					// the holder as received, even when empty.
					case string flag when flag.StartsWith("holder="):
                        HTMLHolder = arg.Substring( 7 );
						if ( !string.IsNullOrEmpty( HTMLHolder ) )
						{
							if ( HTMLHolder == "PopupLayer" )
							{
								SetupPopupLayer();
							}
						}
						SubmitHolder = HTMLHolder;
						break;
					// Enum.Parse is case-sensitive by default and throws on unknown names; the
					// exception is swallowed so m_AjaxPage keeps its value.
					case string flag when flag.StartsWith("asp="):
						try
						{
							WebPage.m_CurrentUser.m_AjaxPage = (JAAXPAGE)Enum.Parse( typeof( JAAXPAGE ), arg.Substring( 4 ) );
						}
						catch
						{
						}
						break;
				}
			}
			return;
		}

		public bool IsSubmitMode()
		{
			return OrginalAgr.SubmitMode;
		}

		/// <summary>
		/// Switches the executed function to action, so AjaxIndex follows it, fills AjaxAction only
		/// when nothing was requested, keeps the old Args when args is empty and logs the redirect
		/// with the raw request URL; the result is true in every case.
		/// </summary>
		public bool SetRedirect( string action, string args )
		{
			Excuted = AjaxFunction.Buildins.GetAjaxFunctionInfo( action );
			if ( AjaxAction == null )
			{
				AjaxAction = Excuted;
			}
			if ( !string.IsNullOrEmpty( args ) )
			{
				Args = args;
			}
			RequestHistory.RuntimeLogging( "<font color=red>SetRedirect URL:{0}, action: {1}, args: {2}</font>",
										WebPage.Request.RawUrl, action, args );
			return true;
		}

		/// <summary>
		/// The part of tabName after its first three characters becomes TabIndex, e.g. "tab2" gives
		/// 2, and the element name gets the dialog record id appended, "tab2-15" for record 15. The
		/// async path only sends the command with flag 1; the synchronous path also records the tab
		/// name and sends later output into the "tab2-15-x" holder before sending flag 0.
		/// </summary>
		public void SelectTabsPanel( string tabName, int DataID, bool async )
		{
			CSLNPageState.TabIndex = Utils.GetObjectIntegerValue(tabName.Substring(3));

			string tabPanel = m_PageFlags.TabPanelName;

			TabDialogTabID DialogID = m_PageFlags.GetTabDialogTabID;

			string tabNameX = tabName + "-" + DialogID.DialogRecordId.ToString();
			
			if ( async )
			{
				FormatAjaxCmd( "SelectTabsPanel", tabPanel + "|" + tabNameX + "|" + DataID + "|1" );
			}
			else
			{
				m_PageFlags.TabName = tabNameX;
				SetupSubcontent( tabNameX + "-x" );
				FormatAjaxCmd( "SelectTabsPanel", tabPanel + "|" + tabNameX + "|" + DataID + "|0" );
			}
		}

		/// <summary>
		/// Removes the "-x" content holder that the synchronous SelectTabsPanel fills, e.g. tab2 in
		/// dialog record 15 clears "tab2-15-x".
		/// </summary>
		public void ClearTabsPanel( string tabName )
		{
			string tabPanel = m_PageFlags.TabPanelName;

			TabDialogTabID DialogID = m_PageFlags.GetTabDialogTabID;

			string tabNameX = tabName + "-" + DialogID.DialogRecordId.ToString() + "-x";

			RemoveContents( tabNameX );
		}

		/// <summary>
		/// Stores the new tab name without the record suffix, while the command carries both names
		/// with it; GetCurrentTabDialogTabID later splits TabName on '-'.
		/// </summary>
		public void RemoveTabsPanel( string tabName, string tabNameNew )
		{
			string tabPanel = m_PageFlags.TabPanelName;

			TabDialogTabID DialogID = m_PageFlags.GetTabDialogTabID;

			string tabNameX = tabName + "-" + DialogID.DialogRecordId.ToString();
			string tabNameNewX = tabNameNew + "-" + DialogID.DialogRecordId.ToString();

			m_PageFlags.TabName = tabNameNew;

			FormatAjaxCmd( "RemoveTabsPanel", tabPanel + "|" + tabNameX + "|" + tabNameNewX );
		}

		//--------- ajax content builder -------------------
		public AjaxContentBuiler( WebPageLib page )
		{
			// Only buffers, the container class and the default job are set here; the request
			// itself is read by Init, which has to be called before building.
			ContainerClass = "Container";
			WebPage = page;
			CommandData = new StringBuilder();
			ContentData = new StringBuilder();
			OrginalAgr = new AjaxAgrs( AJAXJOB.NONE );
		}

		/// <summary>
		/// Parses the live query string while keeping the page state, then records AjaxIndex as
		/// OriginalAjaxIndex after any action= item has taken effect.
		/// </summary>
		public void Init()
		{
			SetCommandArgs( WebPage.Request.QueryString.ToString(), true );
			OriginalAjaxIndex = AjaxIndex;
			if ( WebPage.m_CurrentUser.m_TransLogsShown )
			{
				bCleanTransLogs = true;
			}
		}

		/// <summary>
		/// Clears only the HTML; commands queued in CommandData and all state stay.
		/// </summary>
		public void Reset()
		{
			ContentData.Clear();
		}

		public int GetCurrentAjaxJob()
		{
			return ( int )OrginalAgr.AjaxJob;
		}

		/// <summary>
		/// Every formatting overload ends in AjaxFormat(string), which appends to ContentData
		/// without any encoding.
		/// </summary>
		public void AjaxFormat( string format, params object[] args )
		{
			AjaxFormat( string.Format( format, args ) );
		}
		/// <summary>
		/// For exactly two or three arguments C# picks these fixed overloads over the params one;
		/// the result is the same.
		/// </summary>
		public void AjaxFormat( string format, object arg0, object arg1 )
		{
			AjaxFormat( string.Format( format, arg0, arg1 ) );
		}
		public void AjaxFormat( string format, object arg0, object arg1, object arg2 )
		{
			AjaxFormat( string.Format( format, arg0, arg1, arg2 ) );
		}


		public void FormatEditLink( AJAXJOB cmd, int reid )
		{
			AjaxFormat( "<a class=\"editIcon\" href=\"{0}\"></a>\n", AjaxCmdUser( cmd, reid ) );
		}

		/// <summary>
		/// Fixed spacer paragraphs; the number in each method name is the one in the CSS class.
		/// </summary>
		public void LineSpace2()
		{
			AjaxFormat( "<p class=\"LineSpace2\"></p>\n" );
		}

		public void LineSpace5()
		{
			AjaxFormat( "<p class=\"LineSpace5\"></p>\n" );
		}

		public void LineSpace8()
		{
			AjaxFormat( "<p class=\"LineSpace8\"></p>\n" );
		}

		public void LineSpace10()
		{
			AjaxFormat( "<p class=\"LineSpace10\"></p>\n" );
		}

		public void LineSpace15()
		{
			AjaxFormat( "<p class=\"LineSpace15\"></p>\n" );
		}

		public void LineSpace20()
		{
			AjaxFormat( "<p class=\"LineSpace20\"></p>\n" );
		}

		/// <summary>
		/// Switches to the popup data-enter holder first so that the upload form is marked for that
		/// layer.
		/// </summary>
		public void FormatPopupImageUpload( UPLOADTYPE UploadType, int UploadId, bool Preview )
		{
			SetupPopupDataEnter();
			FormatImageUpload( UploadType, UploadId, Preview );
		}

		/// <summary>
		/// The form posts to a PageGUID carrying the current function, the library group, the
		/// upload type and its id, and its element id is IDF_ followed by the upload type number.
		/// Every branch ends in a submit button calling ajaxFileUpload.
		/// </summary>
		public void FormatImageUpload( UPLOADTYPE UploadType, int UploadId, bool Preview )
		{
			AjaxFormat( "<div class=\"ImageUpload\">\n" );
			PageAttribute tempPageId = new PageAttribute( CSLNPageState );
			tempPageId.AjaxIndex = AjaxIndex;
			tempPageId.LibraryID = WebPage.ThisGroupID;
			tempPageId.UploadType = UploadType;
			tempPageId.UploadId = UploadId;

			AjaxFormat( "\n<form id=\"IDF_{0}\" method=\"post\" action=\"{1}\" data-flags=\"{2}\">\n",
					( int )tempPageId.UploadType, tempPageId.PageGUID, HttpUtility.HtmlAttributeEncode( PageFlags ) );

			AjaxFormat( "        <input type=\"file\" id=\"imgfile\" name=\"imgfile\" size=\"48\" />\n" );
			// Per-type fields: some types add a name input with id ImageKey or ImageTitle, some
			// add a description input as well, and the rest get only the button.
			if ( UploadType == UPLOADTYPE.图像410 )
			{
				AjaxFormat( "        <label>图像名称：<input type=\"text\" id=\"ImageKey\" class=\"input300\" />\n" );
				AjaxFormat( "        <button type=\"button\" class=\"imgfilepload\" onclick=\"javascript:ajaxFileUpload();\">提交</button></label>\n" );
			}
			else if ( UploadType == UPLOADTYPE.图像411 )
			{
				AjaxFormat( "        <label>图像名称：<input type=\"text\" id=\"ImageTitle\" class=\"input300\" />\n" );
				AjaxFormat( "        <button type=\"button\" class=\"imgfilepload\" onclick=\"javascript:ajaxFileUpload();\">提交</button></label>\n" );
			}
			else if ( UploadType == UPLOADTYPE.图像412 )
			{
				AjaxFormat( "        <label>图像名称：<input type=\"text\" id=\"ImageKey\" size=\"36\"/>\n" );
				AjaxFormat( "        <label>图像描述：<input type=\"text\" id=\"ImageDesc\" size=\"36\"/>\n" );
				AjaxFormat( "        <button type=\"button\" class=\"imgfilepload\" onclick=\"javascript:ajaxFileUpload();\">提交</button></label>\n" );
			}
			else if ( UploadType == UPLOADTYPE.UPLOAD_702 )
			{
				AjaxFormat( "        <button type=\"button\" class=\"imgfilepload\" onclick=\"javascript:ajaxFileUpload();\">提交</button></label>\n" );
			}
			else if ( UploadType == UPLOADTYPE.本馆活动 )
			{
				AjaxFormat( "        <button type=\"button\" class=\"imgfilepload\" onclick=\"javascript:ajaxFileUpload();\">提交</button></label>\n" );
			}
			else if ( UploadType == UPLOADTYPE.文章附件 )
			{
				AjaxFormat( "        <br><label>名称：<input type=\"text\" id=\"ImageTitle\" class=\"input300\" />\n" );
				AjaxFormat( "        <button type=\"button\" class=\"imgfilepload\" onclick=\"javascript:ajaxFileUpload();\">提交</button></label>\n" );
			}
			else if ( UploadType == UPLOADTYPE.场景照片 )
			{
				AjaxFormat( "        <label>图像名称：<input type=\"text\" id=\"ImageKey\" size=\"36\"/>\n" );
				AjaxFormat( "        <label>图像描述：<input type=\"text\" id=\"ImageDesc\" size=\"36\"/>\n" );
				AjaxFormat( "        <button type=\"button\" class=\"imgfilepload\" onclick=\"javascript:ajaxFileUpload();\">提交</button></label>\n" );
			}
			else
			{
				AjaxFormat( "        <button type=\"button\" class=\"imgfilepload\" onclick=\"javascript:ajaxFileUpload();\">提交</button>\n" );
			}
			AjaxFormat( "      </form>\n" );

			// The preview shows the image already stored for this type and id, from
			// WebPage.BuildImageURL.
			if ( Preview )
			{
				string strImageURL = WebPage.BuildImageURL( UploadType, UploadId );
				AjaxFormat( "<div class=\"ImageViewer\" id=\"ImageViewer\">\n" );
				AjaxFormat( "<img class=\"ImagePreview\" src=\"{0}\">", strImageURL );
				AjaxFormat( "</div>\n" );
			}
			AjaxFormat( "      </div>\n" );
		}

		/// <summary>
		/// ImgID is used directly as the img src, and Message, when present, appears above it.
		/// </summary>
		public void FormatImageViewer( string ImgID, string Message )
		{
			SetupPopupDataEnter();
			AjaxFormat( "<a class=\"ClosePopup\" onclick=\"CloseDataEnter();\" alt='关闭'></a>\n" );
			if ( !string.IsNullOrEmpty( Message ) )
			{
				AjaxFormat( "<div class=\"NotifyMessage\"><p>{0}</p></div>\n", Message );
			}
			AjaxFormat( "<div class=\"ImageViewer\">\n" );
			AjaxFormat( "<img src=\"{0}\">", ImgID );
			AjaxFormat( "</div>\n" );

			AjaxFormat( "<div class=\"commandpanel\">\n" );
			FormatButton( "关闭", "javascript:CloseDataEnter();" );
			AjaxFormat( "</div>\n" );
		}

		/// <summary>
		/// Same upload state as FormatImageUpload but with the fixed form id imgload and no
		/// type-specific fields.
		/// </summary>
		public void FormatPopupDataUpload( UPLOADTYPE UploadType, int UploadId, string Message )
		{
			SetupPopupDataEnter();
			AjaxFormat( "<div class=\"ImageUpload\">\n" );
			PageAttribute tempPageId = new PageAttribute( CSLNPageState );
			tempPageId.AjaxIndex = AjaxIndex;
			tempPageId.LibraryID = WebPage.ThisGroupID;
			tempPageId.UploadType = UploadType;
			tempPageId.UploadId = UploadId;

			AjaxFormat( "\n<form id=\"imgload\" method=\"post\" action=\"{0}\" data-flags=\"{1}\">\n", tempPageId.PageGUID, HttpUtility.HtmlAttributeEncode( PageFlags ) );

			if ( !string.IsNullOrEmpty( Message ) )
			{
				AjaxFormat( "<div class=\"NotifyMessage\"><p>{0}</p></div>\n", Message );
			}
			AjaxFormat( "文件路径: <input type=\"file\" id=\"imgfile\" name=\"imgfile\" size=\"60\" />\n" );
			AjaxFormat( "        <button type=\"button\" class=\"imgfilepload\" onclick=\"javascript:ajaxFileUpload();\">提交</button></label>\n" );
			AjaxFormat( "      </form>\n" );
			AjaxFormat( "      </div>\n" );
		}

		public void FormatPopupDataUpload( string ImgID, string Message )
		{
			SetupPopupDataEnter();
			AjaxFormat( "<div class=\"ImageUpload\">\n" );
			PageAttribute tempPageId = new PageAttribute( CSLNPageState );
			tempPageId.AjaxIndex = AjaxIndex;
			tempPageId.LibraryID = WebPage.ThisGroupID;
			// The upload type comes from the key prefix: keys starting with Article_ use
			// UPLOAD_5000, every other key UPLOAD_99999; the key itself travels as the hidden
			// field ImageKey.
			if ( ImgID.StartsWith( "Article_" ) )
			{
				tempPageId.UploadType = UPLOADTYPE.UPLOAD_5000;
			}
			else
			{
				tempPageId.UploadType = UPLOADTYPE.UPLOAD_99999;
			}


			AjaxFormat( "\n<form id=\"imgload\" method=\"post\" action=\"{0}\" data-flags=\"{1}\">\n", tempPageId.PageGUID, HttpUtility.HtmlAttributeEncode( PageFlags ) );
			FormatHiddenField( "ImageKey", ImgID );

			if ( !string.IsNullOrEmpty( Message ) )
			{
				AjaxFormat( "<div class=\"NotifyMessage\"><p>{0}</p></div>\n", Message );
			}
			AjaxFormat( "<table><tr><td>" );
			// Article_ keys also skip the description input, leaving only the file path and button
			// rows.
			if ( !ImgID.StartsWith( "Article_" ) )
			{
				AjaxFormat( "<label>图像描述：<input type=\"text\" id=\"ImageTitle\" size=\"60\"/>\n" );
				AjaxFormat( "</td></tr><tr><td>" );
			}
			AjaxFormat( "文件路径: <input type=\"file\" id=\"imgfile\" name=\"imgfile\" size=\"50\" />\n" );
			AjaxFormat( "</td></tr><tr><td>" );
			AjaxFormat( "<button type=\"button\" class=\"CSLNbut\" onclick=\"javascript:ajaxFileUpload();\">提交</button></label>\n" );
			AjaxFormat( "</td></tr></table>\n" );
			AjaxFormat( "      </form>\n" );
			AjaxFormat( "      </div>\n" );
		}

		public void FormatTitle( string title )
		{
			ContentData.AppendFormat( "<div class=\"contentstitle-smaller\"><p>{0}</p></div>\n", title );
		}

		public void ShowGeneralTitle( string title )
		{
			ContentData.AppendFormat( "<div class=\"contentstitle\"><p>{0}</p></div>\n", title );
		}

		public void FormatGeneralTitle( string fmt, params object[] val )
		{
			ContentData.AppendFormat( "<div class=\"contentstitle\"><p>{0}</p></div>\n", string.Format( fmt, val ) );
		}

		/// <summary>
		/// width becomes part of a divW class name, e.g. 200 gives divW200.
		/// </summary>
		public void FormatSubtitle( int width, string fmt, params object[] val )
		{
			ContentData.AppendFormat( "<div class=\"divW{0} subtitle\">{1}</div>\n",
					width, string.Format( fmt, val ) );
		}

		public void SetPopupTitle( string title )
		{
			if ( string.IsNullOrEmpty( title ) ) return;

			if ( IsAjaxCall )
			{
				AjaxSetText( "PopupTitle", title );
			}
			else
			{
				AjaxSetParentText( "PopupTitle", title );
			}
		}

		/// <summary>
		/// Same choice as SetPopupTitle but without the empty check, so an empty title is still
		/// sent.
		/// </summary>
		public void SetDataEnterTitle( string title )
		{
			if ( IsAjaxCall )
			{
				AjaxSetText( "DataEnterTitle", title );
			}
			else
			{
				AjaxSetParentText( "DataEnterTitle", title );
			}
		}

		public void ShowBigMessage( string fmt, params object[] val )
		{
			ContentData.AppendFormat( "<div class=\"BigMessage\"><p>{0}</p></div>\n", string.Format( fmt, val ) );
		}

		public void ShowBigMessage( string message )
		{
			ContentData.AppendFormat( "<div class=\"BigMessage\"><p>{0}</p></div>\n", message );
		}

		public void ShowResultsMessage( string message )
		{
			ContentData.AppendFormat( "<div class=\"resultsmessage\"><p>{0}</p></div>\n", message );
		}

		public void ShowTobeContine()
		{
			ContentData.AppendFormat( "<div class=\"TobeContine\">该功能正在设计中</div>\n");
		}
		public void ShowNotSupportNotice()
		{
			ContentData.AppendFormat( "<div class=\"TobeContine\">该单位不支持此功能</div>\n");
		}

		/// <summary>
		/// Central writer; the text is appended as it is, with no HTML encoding.
		/// </summary>
		public void AjaxFormat( string value )
		{
			ContentData.Append( value );
		}
		/// <summary>
		/// List builders render with the current PageState and flags so that their row links carry
		/// this request's state.
		/// </summary>
		public void AjaxFormat( AjaxListBuilder builder )
		{
			AjaxFormat( builder.GetListString( PageState, PageFlags ) );
		}

		/// <summary>
		/// The form is closed only while one is open, so a second call writes no further
		/// &lt;/form&gt;; the wrapper div is closed whenever FormClassName is non-empty, which
		/// relies on the value left by the matching FormStart.
		/// </summary>
		public void FormEnd()
		{
			if ( FormOpen )
			{
				AjaxFormat( "</form>\n" );
				FormOpen = false;
			}

			if ( !string.IsNullOrEmpty( FormClassName ) )
			{
				AjaxFormat( "</div>\n" );
			}
		}

		/// <summary>
		/// These shorthand overloads end in the four-argument overload with no wrapper class;
		/// FORMID-only calls name the form Form_ plus the form number, e.g. Form_12.
		/// </summary>
		public void FormStart( AJAXJOB job )
		{
			FormStart( "AjaxForm", job, FORMID.通用, null );
		}

		public void FormStart( FORMID FormID )
		{
			FormStart( "Form_" + ( int )FormID, AJAXJOB.NONE, FormID, null );
		}

		public void FormStart( AJAXJOB job, FORMID FormID )
		{
			FormStart( "Form_" + ( int )FormID, job, FormID, null );
		}

		public void FormStart( string formname, AJAXJOB job )
		{
			FormStart( formname, job, FORMID.通用, null );
		}

		public void FormStart( string formname, AJAXJOB job, FORMID FormID )
		{
			FormStart( formname, job, FormID, null );
		}

		/// <summary>
		/// Works on CSLNPageState itself: the form id is written into the shared state and the form
		/// posts to the full PageState text. Unlike the other overloads it puts the class on the
		/// form element, leaves FormClassName as it was and also writes the _9Flags hidden field.
		/// </summary>
		public void FormStart( FORMID FormID, string classname )
		{
			WebPage.EditMode = true;
			if ( CSLNPageState == null )
			{
				CSLNPageState = new PageAttribute( CSLNPageState );
				CSLNPageState.AjaxIndex = AjaxIndex;
			}
			CSLNPageState.FormID = FormID;
			if ( string.IsNullOrEmpty( classname ) )
			{
				AjaxFormat( "\n<form id=\"id{0}\" method=\"post\" action=\"{1}\">\n",
							( int)FormID, PageState );
			}
			else
			{
				AjaxFormat( "\n<form id=\"id{0}\" method=\"post\" action=\"{1}\"  class=\"{2}\">\n",
							( int )FormID, PageState, classname );
			}
			FormatHiddenField( "LibraryID", WebPage.ThisGroupID );
			FormatHiddenField( "_9Holder", HTMLHolder );
			FormatHiddenField( "_9Flags", PageFlags );
			FormOpen = true;
		}

		/// <summary>
		/// New state with the form id set and, unless NONE, the job, so NONE keeps the current job.
		/// </summary>
		public void FormStart( string formname, AJAXJOB job, FORMID FormID, string classname )
		{
			PageAttribute tempPageId = new PageAttribute( CSLNPageState );
			tempPageId.FormID = FormID;
			if ( job != AJAXJOB.NONE )
			{
				tempPageId.JobID = job;
			}
			FormStart( tempPageId, formname, classname );
		}

		/// <summary>
		/// The form is named Form_ plus the doc type number.
		/// </summary>
		public void FormStart( DOCTYPE Doctype, AJAXJOB job, FORMID FormID, string classname )
		{
			PageAttribute tempPageId = new PageAttribute( CSLNPageState );
			tempPageId.DocType = Doctype;
			tempPageId.FormID = FormID;
			if ( job != AJAXJOB.NONE )
			{
				tempPageId.JobID = job;
			}
			FormStart( tempPageId, "Form_" + ( ( int )Doctype ).ToString(), classname );
		}

		/// <summary>
		/// The wrapper div opens first and FormEnd closes it after the form. EditMode turns on so
		/// that the field helpers render inputs, and LastFormId lets SubmitButton and ModifyOrSave
		/// target this form even after FormEnd.
		/// </summary>
		public void FormStart( PageAttribute tempPageId, string formname, string classname )
		{
			FormClassName = classname;
			if ( !string.IsNullOrEmpty( FormClassName ) )
			{
				AjaxFormat( "\n<div class=\"{0}\">\n", FormClassName );
			}

			WebPage.EditMode = true;
			AjaxFormat("\n<form id=\"{0}\" method=\"post\" action=\"{1}\" data-flags=\"{2}\">\n", formname, tempPageId.PageGUID, HttpUtility.HtmlAttributeEncode( PageFlags ));
			WebPage.LastFormId = formname;

			FormatHiddenField( "LibraryID", WebPage.ThisGroupID );
			FormatHiddenField( "_9Holder", HTMLHolder );
			FormOpen = true;
		}

		/// <summary>
		/// The posted name gets a _2 prefix while the id stays plain; the value is always 1, so an
		/// unchecked box posts nothing under browser form rules.
		/// </summary>
		public void CheckBoxField( string name, bool check, bool AutoPostBack )
		{
			AjaxFormat( "<input type='checkbox' name='_2{0}' id='{0}'", name );
			if ( check )
			{
				AjaxFormat( " checked " );
			}
			if ( AutoPostBack )
			{
				AjaxFormat( " onChange=\"javascript:PostBack(event, 488);\"" );
			}
			AjaxFormat( " value='1'>" );
		}

		/// <summary>
		/// Edit mode renders an input named with a _1 prefix and the width class input{txtlen*10},
		/// e.g. 8 gives input80; view mode writes only the number.
		/// </summary>
		public void IntField( string name, int tx, int txtlen )
		{
			if ( WebPage.IsEditMode() )
			{
				AjaxFormat( "<input type='text' class='input{0}' name='_1{1}' id='{1}' value='{2}'>", txtlen * 10, name, tx );
			}
			else
			{
				AjaxFormat( tx );
			}
		}

		/// <summary>
		/// No name prefix here; tx is placed unencoded in the value attribute, and in view mode
		/// written as it is.
		/// </summary>
		public void TextField( string name, string tx, int txtlen )
		{
			if ( WebPage.IsEditMode() )
			{
				AjaxFormat( "<input type='text' class='input{0}' name='{1}' id='{1}' value='{2}'>", txtlen * 10, name, tx );
			}
			else
			{
				AjaxFormat( tx );
			}
		}

		/// <summary>
		/// Dates at or below FormDataList.INVALIDDATETIME, or equal to FormDataList.DATE1900_01_01,
		/// show blank. Edit mode also queues a DATEPICKER command for the _3-prefixed input id.
		/// </summary>
		public void DateField( string name, DateTime dt)
		{
			string strDate = "";
			if ( dt > FormDataList.INVALIDDATETIME && dt != FormDataList.DATE1900_01_01 )
			{
				strDate = dt.ToString( ConstLabel.GetLabel( ConstLabel.LABEL.DATETIMEEDITFMT ) );
			}
			if ( WebPage.IsEditMode() )
			{
				FormatAjaxCmd( "DATEPICKER", "_3" + name );
				AjaxFormat( "<input type='text' size='{0}' name='_3{1}' id='_3{1}' value='{2}'>", 10, name, strDate );
			}
			else
			{
				AjaxFormat( strDate );
			}
		}

		/// <summary>
		/// Edit mode writes a select filled by WebPage.OptionListBoxString; AutoPostBack adds a
		/// change handler that posts back.
		/// </summary>
		public void ListField( string name, int Selected, string TextList, bool AutoPostBack )
		{
			if ( WebPage.IsEditMode() )
			{
				AjaxFormat( "<select name=\"{0}\" id=\"{0}\" ", name );
				if ( AutoPostBack )
				{
					AjaxFormat( " onChange=\"javascript:PostBack(event, 488);\"" );
				}
				AjaxFormat( ">" );
				AjaxFormat( WebPage.OptionListBoxString( TextList, Selected, 0 ) );
				AjaxFormat( "</select>" );
			}
			else
			{
				// In view mode a hidden input keeps the value posted unless the page is view-only;
				// the visible text is the option label for Selected.
				if ( !WebPage.IsViewOnlyMode() )
				{
					AjaxFormat( "<input type='hidden' name='" );
					AjaxFormat( name );
					AjaxFormat( "' value='" );
					AjaxFormat( Selected );
					AjaxFormat( "'>" );
				}
				AjaxFormat( "&nbsp;" );
				AjaxFormat( Utils.GetOptionValue( TextList, Selected ) );
				AjaxFormat( "&nbsp;" );
			}
		}

		public void FormatHiddenField( string name, int val )
		{
			ContentData.AppendFormat( "    <input type=\"hidden\" name=\"{0}\" id=\"{0}\" value=\"{1}\">\n", name, val );
		}

		/// <summary>
		/// The string overload attribute-encodes the value; the int overload above needs no
		/// encoding.
		/// </summary>
		public void FormatHiddenField( string name, string val )
		{
			ContentData.AppendFormat( "    <input type=\"hidden\" name=\"{0}\" id=\"{0}\" value=\"{1}\">\n", name, HttpUtility.HtmlAttributeEncode( val ) );
		}

		public void AjaxFormat( StringBuilder value )
		{
			ContentData.Append( value.ToString() );
		}

		public void AjaxFormat( int value )
		{
			ContentData.Append( value.ToString() );
		}

		public void AjaxFormat( char value )
		{
			ContentData.Append( value );
		}

		public void FormatCloseButton()
		{
			FormatButton( "关闭", BuildAjaxCloseSubContents() );
		}
		/// <summary>
		/// Inside an open form the button submits the enclosing form; once the form is closed it
		/// targets the last form by id through AjaxSubmission.
		/// </summary>
		public void SubmitButton( string txt, int submitid = 0 )
		{
			if ( FormOpen )
			{
				AjaxFormat( "<button type=\"button\" class=\"button-normal\" onclick=\"javascript:SubmitAjaxForm(event,{0})\">{1}</button>",
							submitid, txt );
			}
			else
			{
				AjaxFormat( "<button type=\"button\" class=\"button-normal\" onclick=\"javascript:AjaxSubmission('#{0}', {1});\">{2}</button>",
							WebPage.LastFormId, submitid, txt );
			}
		}

		public void ButtonAddNew( string txt )
		{
			ContentData.AppendFormat( "<button type=\"button\" class=\"button-normal\" onclick=\"{0}\">{1}</button>\n", AjaxCmdAddNew(), txt );
		}

		/// <summary>
		/// Requests the given job with link value 0.
		/// </summary>
		public void CommandButton( string txt, AJAXJOB JobName )
		{
			ContentData.AppendFormat( "<button type=\"button\" class=\"button-normal\" onclick=\"{0}\">{1}</button>\n", AjaxCmdUser( JobName, 0 ), txt );
		}
		public void CommandButton( string txt, AJAXJOB JobName, string classname )
		{
			ContentData.AppendFormat( "<button type=\"button\" class=\"{0}\" onclick=\"{1}\">{2}</button>\n", classname, AjaxCmdUser( JobName, 0 ), txt );
		}

		public void FormatLinkButton( string txt, string link )
		{
			ContentData.AppendFormat( "<a class=\"button-normal\" href=\"{0}\">{1}</a>\n", link, txt );
		}

		public void FormatButton( string txt, string link )
		{
			FormatButton( txt, link, "button-normal" );
		}

		public void FormatButton( string txt, string link, string classname )
		{
			ContentData.AppendFormat( "<button type=\"button\" class=\"{0}\" onclick=\"{1}\">{2}</button>\n", classname, link, txt );
		}

		public void AjaxUserCommand( string text, AJAXJOB cmd, int reid )
		{
			AjaxFormat( "<a class=\"button-table\" href=\"{0}\">{1}</a>\n", AjaxCmdUser( cmd, reid ), text );
		}

		public void BuildDeleteButton( string msg )
		{
			FormatButton( "删除", WebPage.BuildDeleteLink( msg, WebPage.RecordID ) );
		}

		/// <summary>
		/// button false writes nothing. In edit mode it writes a save button chosen like
		/// SubmitButton with id 0; in view mode a modify button requesting the edit job for the
		/// current record.
		/// </summary>
		public void ModifyOrSave( bool button )
		{
			if ( !button )
			{
				AjaxFormat( "" );
			}
			else
			{
				if ( WebPage.IsEditMode() )
				{
					if ( FormOpen )
					{
						AjaxFormat( "<button type=\"button\" class=\"button-normal\" onclick=\"javascript:SubmitAjaxForm(event,0)\">保存</button>" );
					}
					else
					{
						AjaxFormat( "<button type=\"button\" class=\"button-normal\" onclick=\"javascript:AjaxSubmission('#{0}', 0);\">保存</button>", WebPage.LastFormId );
					}
				}
				else
				{
					AjaxFormat( "<button type=\"button\" class=\"button-normal\" onclick=\"{0}\">修改</button>", AjaxCmdUser( AJAXJOB.JobIDEdit, WebPage.RecordID ) );
				}
			}
		}


		/// <summary>
		/// Resets the holder to main output and flags the sub-content to be closed.
		/// </summary>
		public void ClosePopupLayer()
		{
			SetupSubcontent( null );
			bCloseSubContent = true;
		}

		public void UpdateFunctionTitle( string text )
		{
			FormatAjaxCmd( "SETFUNCTIONTITLE", text );
		}

		public void AjaxJSONData(FormDataList json)
		{
			string data = json.ToJson();
			FormatAjaxCmd( "JSONData", data );
		}

		public void FormatAjaxCmd( string itemName, int itemValue )
		{
			FormatAjaxCmd( itemName, itemValue.ToString() );
		}

		// length field of a command value: 4 digits, or '-' and 8 digits from 10,000 characters on
		private static string AjaxCmdLength( string itemValue )
		{
			// e.g. length 12 gives 0012 and length 12000 gives -00012000.
			return itemValue.Length < 10000 ? itemValue.Length.ToString( "D4" ) : "-" + itemValue.Length.ToString( "D8" );
		}

		/// <summary>
		/// Same framing as FormatAjaxCmd, but the frame is put at the front of CommandData ahead of
		/// everything queued so far; several inserts therefore end up in reverse call order.
		/// </summary>
		public void InsertAjaxCmd( string itemName, string itemValue )
		{
			StringBuilder temp = new StringBuilder();
			temp.Append( '@' );
			temp.Append( itemName.Length.ToString( "D2" ) );
			temp.Append( itemName );
			if ( string.IsNullOrEmpty( itemValue ) )
			{
				temp.Append( "0000" );
			}
			else
			{
				temp.Append( AjaxCmdLength( itemValue ) );
				temp.Append( itemValue );
			}
			CommandData.Insert( 0, temp.ToString() );
		}

		public void SetDivSize( string divID, int Width, int Height )
		{
			FormatAjaxCmd( "SetDivSize", string.Format( "{0}|{1}|{2}", divID, Width, Height ) );
		}
		
		public void SetiFrameSize( string iFrameID, int Width, int Height)
		{
			FormatAjaxCmd( "SetiFrameSize", string.Format( "{0}|{1}|{2}", iFrameID, Width, Height ) );
		}

		public void SetAjaxErrorMessage( string fmt, params object[] val )
		{
			SetAjaxErrorMessage( string.Format( fmt, val ) );
		}

		/// <summary>
		/// Sent under the name CONTENTERRROR, not ERRORMESSAGE as SetAjaxErrorMessage uses.
		/// </summary>
		public void ShowCommonMessage( string fmt, params object[] val )
		{
			FormatAjaxCmd( "CONTENTERRROR", string.Format( fmt, val ) );
		}

		public void SetAjaxErrorMessage( string ErrorMessage )
		{
			FormatAjaxCmd( "ERRORMESSAGE", ErrorMessage );
		}

		public void FormatAjaxCmd( string itemName, string fmt, params object[] val )
		{
			FormatAjaxCmd( itemName, string.Format( fmt, val ) );
		}

		// 左侧分类选择树
		public void SetupTreeView( PageAttribute tempPageId, string TreeDataID, int option, string ClassName, string selected )
		{
			// Changes the caller's PageAttribute: IsTreeview stays set, while the job is switched
			// to JobIDSelectedNode only while data-state is written and then restored, so the
			// tree's data URL uses the original job.
			tempPageId.IsTreeview = true;
			AJAXJOB oldjob = tempPageId.JobID;
			tempPageId.JobID = AJAXJOB.JobIDSelectedNode;
			if ( string.IsNullOrEmpty( ClassName ) )
			{
				AjaxFormat( "<div id=\"{0}\" data-state=\"{1}\" data-flags=\"{2}\">\n", TreeDataID, tempPageId.PageGUID, HttpUtility.HtmlAttributeEncode( PageFlags ) );
			}
			else
			{
				AjaxFormat( "<div id=\"{0}\" data-state=\"{1}\" data-flags=\"{2}\" class=\"{3}\">\n", TreeDataID, tempPageId.PageGUID, HttpUtility.HtmlAttributeEncode( PageFlags ), ClassName );
			}
			// Now		build div for tree
			string holder = TreeDataID + "_" + tempPageId.AjaxIndex.ToString() + "_" + tempPageId.ObjectID.ToString();

			tempPageId.JobID = oldjob;
			// The tree element id joins data id, action index and object id, e.g. Cat_12_0, and
			// the same id goes into the SetupTreeView command with the option and, when given, the
			// preselected item.
			AjaxFormat( "    <ul id=\"{0}\" class=\"easyui-tree\" data-options=\"url:'{1}AjaxData.aspx?pageid={2}'\"></ul>",
						holder,	CurrentPath(), tempPageId.PageGUID );
			AjaxFormat( "</div>\n" );
			// Now setup ajax
			if ( string.IsNullOrEmpty( selected ) )
			{
				FormatAjaxCmd( "SetupTreeView", holder + "|" + option.ToString() );
			}
			else
			{
				// 当前子分类选项，设置默认选项 ------------------------
				FormatAjaxCmd( "SetupTreeView", holder + "|" + option.ToString() + "|" + selected );
			}
		}

		/// <summary>
		/// Queues the SetupTreeView command and returns the list markup for the caller to place;
		/// the data URL carries PageState, TreeData as job and Recid as DataID, with Args appended
		/// directly after the DataID value.
		/// </summary>
		public string BuildTreeView( string TreeData, int actionidx, int option, int Recid, string Args )
		{
			// Now		build div for tree
			string holder = TreeData + "_" + actionidx.ToString() + "_" + Recid.ToString();
			FormatAjaxCmd( "SetupTreeView", holder + "|" + option.ToString() );
			return string.Format( "    <ul id=\"{0}\" class=\"easyui-tree\" data-options=\"url:'{1}AjaxData.aspx?pageid={2}&job={3}&DataID={4}{5}'\"></ul>",
						holder, CurrentPath(), PageState, TreeData, Recid, Args  );
		}

		public void FormatCustomScript( string ScriptName, string selector )
		{
			FormatAjaxCmd( "CustomScript", "{0}|{1}", ScriptName, selector );
		}

		/// <summary>
		/// Method and argument joined with ':', e.g. ("open", 3) gives open:3.
		/// </summary>
		public void CSLNOneCommand( string metdod, int args )
		{
			FormatAjaxCmd( "SETCSLNONE", metdod + ":" + args.ToString() );
		}
		public void CSLNOneCommand( string metdod, string args )
		{
			FormatAjaxCmd( "SETCSLNONE", metdod + ":" + args );
		}

		public void CSLNOneCommand( string data )
		{
			FormatAjaxCmd( "SETCSLNONE", data );
		}

		public void FormatAjaxCmd( string itemName, string itemValue )
		{
			CommandData.Append( '@' );
			CommandData.Append( itemName.Length.ToString( "D2" ) );
			CommandData.Append( itemName );
			if ( string.IsNullOrEmpty( itemValue ) )
			{
				CommandData.Append( "0000" );
			}
			else
			{
				CommandData.Append( AjaxCmdLength( itemValue ) );
				CommandData.Append( itemValue );
			}
		}

		public void FormatPrintContent( string AraeId )
		{
			FormatAjaxCmd( "PRINTCONTENT", AraeId );
		}

		public void SetPrintArea( string id )
		{
			FormatAjaxCmd( "SETPRINTAREA", id );
		}

		public void DeleteContents( string id )
		{
			FormatAjaxCmd( "DELETECONTENTS", id );
		}

		public void RemoveContents( string id )
		{
			FormatAjaxCmd( "REMOVECONTENTS", id );
		}

		public void FormatNotifyMessage( string format, params object[] args )
		{
			FormatAjaxCmd( "NOTIFYMESSAGE", string.Format( format, args ) );
		}


		public void FormatAjaxNotify( string format, params object[] args )
		{
			FormatAjaxCmd( "AJAXNOTIFY", string.Format( format, args ) );
		}

		public void FormatCalendarSelect( string format, params object[] args )
		{
			FormatAjaxCmd( "CALENDARSELECT", string.Format( format, args ) );
		}

		public void FormatOpenCalendar( string format, params object[] args )
		{
			FormatAjaxCmd( "OPENCALENDAR", string.Format( format, args ) );
		}

		public void FormatShortcutMessage( string format, params object[] args )
		{
			FormatAjaxCmd( "SHORTCUTMESSAGE", string.Format( format, args ) );
		}

		public void FormatPopupNotify( string format, params object[] args )
		{
			FormatAjaxCmd( "POPUPNOTIFY", string.Format( format, args ) );
		}

		/// <summary>
		/// These two-part commands join id and value with '|', e.g. ("box", "Hi") gives box|Hi.
		/// </summary>
		public void FormatOnScreenMessage( string targetid, string megs )
		{
			FormatAjaxCmd( "SCREENMESSAGE", string.Format( "{0}|{1}", targetid, megs ) );
		}

		public void AjaxAddClass( string id, string Class )
		{
			FormatAjaxCmd( "ADDCLASS", string.Format( "{0}|{1}", id, Class ) );
		}

		public void AjaxRemoveClass( string id, string Class )
		{
			FormatAjaxCmd( "REMOVECLASS", string.Format( "{0}|{1}", id, Class ) );
		}

		/// <summary>
		/// float.ToString follows the current culture, so the decimal separator in the value
		/// depends on the server's culture settings.
		/// </summary>
		public void AjaxSetContents( string id, float value )
		{
			FormatAjaxCmd( "SETCONTENTS", string.Format( "{0}|{1}", id, value.ToString() ) );
		}

		public void AjaxSetContents( string id, double value )
		{
			FormatAjaxCmd( "SETCONTENTS", string.Format( "{0}|{1}", id, value.ToString() ) );
		}

		public void AjaxSetContents( string id, int value )
		{
			FormatAjaxCmd( "SETCONTENTS", string.Format( "{0}|{1}", id, value.ToString() ) );
		}

		public void AjaxSetContents( string id, string value )
		{
			FormatAjaxCmd( "SETCONTENTS", string.Format( "{0}|{1}", id, value ) );
		}

		public void AjaxClearContents( string id )
		{
			FormatAjaxCmd( "CLEARCONTENTS", id );
		}

		public void AjaxSetWidth( string id, string value )
		{
			FormatAjaxCmd( "SETWIDTH", string.Format( "{0}|{1}", id, value ) );
		}

		public void AjaxSetWidth( string id, int value )
		{
			FormatAjaxCmd( "SETWIDTH", string.Format( "{0}|{1}", id, value.ToString() ) );
		}

		public void AjaxSetHeight( string id, string value )
		{
			FormatAjaxCmd( "SETHEIGHT", string.Format( "{0}|{1}", id, value ) );
		}

		public void AjaxSetHeight( string id, int value )
		{
			FormatAjaxCmd( "SETHEIGHT", string.Format( "{0}|{1}", id, value.ToString() ) );
		}

		public void AjaxDisplayChars( string id, string value )
		{
			FormatAjaxCmd( "DISPLAYCHARS", string.Format( "{0}|{1}", id, value ) );
		}

		public void AjaxSetHTML( string id, string value )
		{
			FormatAjaxCmd( "SETHTML", string.Format( "{0}|{1}", id, value ) );
		}

		public void AjaxSetValue( string id, string value )
		{
			FormatAjaxCmd( "SETVALUE", string.Format( "{0}|{1}", id, value ) );
		}

		public void AjaxSetValue( string id, int value )
		{
			FormatAjaxCmd( "SETVALUE", string.Format( "{0}|{1}", id, value ) );
		}

		public void AjaxSetValue( string id, string format, params object[] args )
		{
			FormatAjaxCmd( "SETVALUE", string.Format( "{0}|{1}", id, string.Format( format, args ) ) );
		}

		public void AjaxSetText( string id, string format, params object[] args )
		{
			FormatAjaxCmd( "SETTEXT", string.Format( "{0}|{1}", id, string.Format( format, args ) ) );
		}

		public void AjaxSetText( string id, int value )
		{
			FormatAjaxCmd( "SETTEXT", string.Format( "{0}|{1}", id, value ) );
		}

		/// <summary>
		/// The @ prefix marks the same SETTEXT command for the parent, which SetPopupTitle uses
		/// outside Ajax calls.
		/// </summary>
		public void AjaxSetParentText( string id, string value )
		{
			FormatAjaxCmd( "@SETTEXT", string.Format( "{0}|{1}", id, value ) );
		}

		public void AjaxRemoveClassContents( string classname )
		{
			FormatAjaxCmd( "REMOVECLASSCONTENTS", classname );
		}

		public void AjaxShowContent( string id )
		{
			FormatAjaxCmd( "SHOWCONTENT", id );
		}

		public void AjaxHideContent( string id )
		{
			FormatAjaxCmd( "HIDECONTENT", id );
		}

		public void AjaxSetRadio( string id, string value)
		{
			FormatAjaxCmd( "SETRADIO", string.Format( "{0}|{1}", id, value ) );
		}

		public void AjaxSetInput( string id, string value )
		{
			FormatAjaxCmd( "SETINPUT", string.Format( "{0}|{1}", id, value ) );
		}

		public void AjaxSetInput( string id, int value )
		{
			FormatAjaxCmd( "SETINPUT", string.Format( "{0}|{1}", id, value ) );
		}

		public void AjaxSendDeviceData( string func, string data )
		{
			FormatAjaxCmd( "SENDDEVICEDATA", string.Format( "{0}|{1}", func, data ) );
		}

		/// <summary>
		/// Uses ':' between function and data, unlike the '|' of the neighbouring commands.
		/// </summary>
		public void AjaxSendCSLNOneControl( string func, string data )
		{
			FormatAjaxCmd( "CSLNONECONTROL", string.Format( "{0}:{1}", func, data ) );
		}

		public void AjaxPopupAjaxDialog( string func, int w, int h )
		{
			FormatAjaxCmd( "POPUPAJAXDIALOG", string.Format( "{0}|{1}|{2}", func, w, h ) );
		}

		public void AjaxPopupSystemMethod( string func, int w, int h )
		{
			FormatAjaxCmd( "SYSTEMMETHOD", string.Format( "{0}|{1}|{2}", func, w, h ) );
		}

		public void AjaxInlineSystemMethod( string DIVid, string func, int w, int h )
		{
			FormatAjaxCmd( "ISYSTEMMETHOD", string.Format( "{0}|{1}|{2}|{3}", DIVid, func, w, h ) );
		}

		public void AjaxPopupSpecialProgram( string func, int w, int h )
		{
			FormatAjaxCmd( "SYSPROGRAM", string.Format( "{0}|{1}|{2}", func, w, h ) );
		}

		public void AjaxSetFormAction( string id, string action )
		{
			FormatAjaxCmd( "SETFORMACTION", string.Format( "{0}|{1}", id, action ) );
		}

		/// <summary>
		/// Sends a COMMAND frame with this text as its value, while CallbackOnclose sends a frame
		/// named RefrishOnclose carrying a PageGUID.
		/// </summary>
		public void RefrishOnclose()
		{
			FormatAjaxCommand( "RefrishOnclose" );
		}

		public void CallbackOnclose( string PageGUID )
		{
			FormatAjaxCmd( "RefrishOnclose", PageGUID );
		}

		/// <summary>
		/// Generic COMMAND frame whose value is a client command name; the parameterless helpers
		/// below each send one.
		/// </summary>
		public void FormatAjaxCommand( string cmdval )
		{
			FormatAjaxCmd( "COMMAND", cmdval );
		}

		public void CloseInputDialog()
		{
			FormatAjaxCommand( "CloseInputDialog" );
		}

		public void CloseDataEnter()
		{
			FormatAjaxCommand( "CloseDataEnter" );
		}

		public void CloseiFrame()
		{
			FormatAjaxCommand( "CloseiFrame" );
		}

		public void ScrollToTop()
		{
			FormatAjaxCommand( "ScrollToTop" );
		}

		public void ShowWindowScrollBar()
		{
			FormatAjaxCommand( "ShowWindowScrollBar" );
		}
		public void HideWindowScrollBar()
		{
			FormatAjaxCommand( "HideWindowScrollBar" );
		}
		public void FormatUpdateListView()
		{
			FormatAjaxCommand( "UpdateListView" );
		}

		public void FormatUpdateDetailView()
		{
			FormatAjaxCommand( "UpdateDetailView" );
		}
	
		public void ShowGraphChat( string GraphName )
		{
			FormatAjaxCmd( "SHOWGRAPHCHAT", GraphName );
		}

		/// <summary>
		/// A null holder is sent as empty, e.g. ("a.htm", null) gives a.htm|.
		/// </summary>
		public void AjaxLoadPage( string pagefile, string Holder )
		{
			FormatAjaxCmd( "AjaxLoadPage", string.Format("{0}|{1}", pagefile, (Holder == null ? "" : Holder) ) );
		}

		/// <summary>
		/// Marks the reply as a redirect and queues RefreshPage with the formatted URL;
		/// GotoGroupUrl does the same after prefixing CurrentPath.
		/// </summary>
		public void GotoUrl( string format, params object[] args )
		{
			UrlRedirect = true;
			FormatAjaxCmd( "RefreshPage", string.Format( format, args ) );
		}

		public void GotoGroupUrl( string format, params object[] args )
		{
			UrlRedirect = true;
			FormatAjaxCmd( "RefreshPage", CurrentPath() + string.Format( format, args ) );
		}

		public void RedirectUrl( string url )
		{
			UrlRedirect = true;
			FormatAjaxCmd( "RefreshPage", url );
		}

		public void CleanTransLogs()
		{
			FormatAjaxCommand( "CleanTransLogs" );
		}

		public void UpdateTransLogs()
		{
			FormatAjaxCommand( "UpdateTransLogs" );
		}

		public void ShowAjaxError()
		{
			FormatAjaxCommand( "AjaxError" );
		}

		public void UpdateCurrentUser()
		{
			FormatAjaxCommand( "UpdateCurrentUser" );
		}

		public void UpdateHistory()
		{
			FormatAjaxCommand( "UpdateHistory" );
		}


		/// <summary>
		/// Registers the current HistoryURL with the user under a cache key and sends that key;
		/// SetCommandArgs later resolves the key back for action=-1 or -2 requests.
		/// </summary>
		public void FormatListViewAjax()
		{
			FormatAjaxCmd( "LISTVIEWAJAX", WebPage.m_CurrentUser.RegisterCacheKey( HistoryURL ) );
		}

		public void FormatDetailViewAjax()
		{
			FormatAjaxCmd( "DETAILVIEWAJAX", WebPage.m_CurrentUser.RegisterCacheKey( HistoryURL ) );
		}

		public void FormatUpdateHolderCommand( string Holder, string Target )
		{
			FormatAjaxCmd( "UPDATEHOLDER", string.Format( "{0}|{1}", Holder, Target ) );
		}

		public void SetupAjaxMenu( string Selector, string IdList )
		{
			FormatAjaxCmd( "SETUPAJAXMENU", string.Format( "{0}|{1}", Selector, IdList ) );
		}

		public void SetupAjaxSelector( string Selector, string Preview, string PreviewHeight, string Popup )
		{
			FormatAjaxCmd( "AJAXSELECTOR", string.Format( "{0}|{1}|{2}|{3}", Selector, Preview, PreviewHeight, Popup ) );
		}

		// 可调用任何功能
		public void AjaxPopupView( int recid )
		{
			FormatAjaxCmd( "POPUPVIEW", string.Format( "{0}|{1}", AjaxIndex, recid ) );
		}

		public void FormatLoadContents( string holder )
		{
			FormatAjaxCmd( "LOADCONTENTS", holder );
		}

		public void FormatUpdateContents( string holder, string PageID )
		{
			FormatAjaxCmd( "UPDATECONTENTS", string.Format( "{0}|{1}", holder, PageID ) );
		}

		public void FormatUpdateContents( string holder )
		{
			FormatAjaxCmd( "UPDATECONTENTS", holder );
		}

		public void UpdateLeftContents()
		{
			FormatAjaxCmd( "UPDATECONTENTS", "leftcontents" );
		}

		public void UpdateRightContents()
		{
			FormatAjaxCmd( "UPDATECONTENTS", "rightcontents" );
		}

		public void SetInputFocus( string holder )
		{
			FormatAjaxCmd( "SETFOCUS", holder );
		}

		// for task sequence menu
		public void SetupToggleContent( string selector, string holder )
		{
			FormatAjaxCmd( "ToggleContent", string.Format( "{0}|{1}", selector, holder ) );
		}

		public void SetupListSelection( string selector )
		{
			FormatAjaxCmd( "SetupListSelection", selector );
		}

		public void SetupTableSelection( string selector )
		{
			FormatAjaxCmd( "SetupTableSelection", selector );
		}

		public void SetupIDSelection( string selector, string Target )
		{
			FormatAjaxCmd( "SetupIDSelection", string.Format( "{0}|{1}", selector, Target ) );
		}
		
		public void CleanAndSetFocusById( string holder )
		{
			FormatAjaxCmd( "CLEANANDSETFOCUSBYID", holder );
		}

		public void CleanAndSetFocus( string holder )
		{
			FormatAjaxCmd( "CLEANANDSETFOCUS", holder );
		}

		// ========================================
		// direct call ajax action
		public void AsyncAjaxAction()
		{
			// Flags async mode and queues a request for a new state carrying the JobIDAsync job.
			EnableAsync = true;
			PageAttribute tempPageId = new PageAttribute( CSLNPageState );
			tempPageId.JobID = AJAXJOB.JobIDAsync;
			FormatAjaxCmd( "AJAXCONTENTS", tempPageId.PageGUID );
		}

		public void AsyncAjaxAction( AJAXJOB AjaxJob )
		{
			PageAttribute tempPageId = new PageAttribute( CSLNPageState );
			tempPageId.JobID = AjaxJob;
			FormatAjaxCmd( "AJAXCONTENTS", tempPageId.PageGUID );
		}

		public void AsyncAjaxAction( string Holder )
		{
			EnableAsync = true;
			PageAttribute tempPageId = new PageAttribute( CSLNPageState );
			tempPageId.JobID = AJAXJOB.JobIDAsync;
			// The argument field is left empty: guid|flags||holder.
			FormatAjaxCmd( "AJAXCONTENTS", string.Format("{0}|{1}||{2}", tempPageId.PageGUID, PageFlags, Holder) );
		}

		/// <summary>
		/// The second field joins RecordID and Target with '!', unlike the '|' between fields, and
		/// the fixed 12 is passed as the third field.
		/// </summary>
		public void AjaxUpdateHolder( int recid, string Holder )
		{
			FormatAjaxCmd( "ASYNCAJAXCONTENTS", string.Format( "{0}|RecordID={1}!Target={2}|{3}|", AjaxIndex, recid, Holder, 12 ) );
		}

		public void AjaxUpdateContents( string Holder )
		{
			PageAttribute tempPageId = new PageAttribute( CSLNPageState );
			tempPageId.JobID = AJAXJOB.JobIDUpdateContents;
			AjaxContents( tempPageId, "", Holder );
		}

		public void AjaxUpdateContents( int recid, string Holder )
		{
			AsyncAjaxContents( AjaxIndex, recid, AJAXJOB.JobIDUpdateContents, Holder );
		}

		/// <summary>
		/// Index, record, job number and holder, each followed by '|', e.g. (3, 7, job 2, "H")
		/// gives 3|7|2|H|.
		/// </summary>
		public void AsyncAjaxContents( int AjaxIdx, int recid, AJAXJOB AjaxJob, string Holder )
		{
			FormatAjaxCmd( "ASYNCAJAXCONTENTS", string.Format( "{0}|{1}|{2}|{3}|", AjaxIdx, recid, ( int )AjaxJob, Holder ) );
		}

		public void FormatAjaxCmdUser( AJAXJOB AjaxJob )
		{
			FormatAjaxCmd( "AJAXCMDUSER", ( int )AjaxJob );
		}

		/// <summary>
		/// e.g. delay 5 and url x.aspx give 5|&lt;path&gt;x.aspx, with CurrentPath between.
		/// </summary>
		public void FormatCountdownUrl( int Delay, string url )
		{
			FormatAjaxCmd( "SETCOUNTDOWNURL", string.Format("{0}|{1}{2}", Delay, CurrentPath(), url) );
		}

		public void FormatDelayAction( AJAXJOB AjaxJob, int Delay )
		{
			// Seconds become milliseconds, e.g. 3 gives 3000; the overload below appends the
			// function index as a third field.
			FormatAjaxCmd( "DELAYACTION", string.Format( "{0}|{1}", Delay * 1000, ( int )AjaxJob ) );
		}
		
		public void FormatDelayAction( int AjaxIdx, AJAXJOB AjaxJob, int Delay )
		{
			FormatAjaxCmd( "DELAYACTION", string.Format( "{0}|{1}|{2}", Delay * 1000, ( int )AjaxJob, AjaxIdx ) );
		}

		/// <summary>
		/// Same fields as AsyncAjaxContents but without the trailing '|'.
		/// </summary>
		public void RefreshCaller( AJAXJOB AjaxJob, int AjaxIdx, int recid, string Holder )
		{
			FormatAjaxCmd( "REFRESHCALLER", string.Format( "{0}|{1}|{2}|{3}", AjaxIdx, recid, ( int )AjaxJob, Holder ) );
		}

		public void PlaySound( string voicefile )
		{
			FormatAjaxCmd( "PlaySound", voicefile );
		}

		public void CallShow( string Holder )
		{
			FormatAjaxCmd( "show", Holder);
		}
		public void CallHide( string Holder )
		{
			FormatAjaxCmd( "hide", Holder);
		}
		public void CallSlideDown( string Holder, int speed )
		{
			FormatAjaxCmd( "slideDown", string.Format("{0}|{1}", Holder, speed) );
		}

		public void CallSlideUp( string Holder, int speed )
		{
			FormatAjaxCmd( "slideUp", string.Format( "{0}|{1}", Holder, speed ) );
		}

		public void SetPopupDialogID( string Holder )
		{
			FormatAjaxCmd( "PopupDialog", Holder );
		}

		/// <summary>
		/// After the list markup, a popup holder also gets the list's table title as its popup
		/// title.
		/// </summary>
		public void AjaxFormat( ListBuilder OutputList )
		{
			AjaxFormat( OutputList.GetHTMLString() );
			if ( IsPopup() )
			{
				SetPopupTitle( OutputList.m_TableTitle );
			}
		}

		public void AjaxFormat( TableBuilder OutputList )
		{
			AjaxFormat( OutputList.GetHTMLString() );
		}

		/// <summary>
		/// Without onChange a default handler links the index select to the match select of form
		/// groupsearch. Entries are skipped when their option bits do not match option.
		/// </summary>
		public void BuildIndexListBoxString( IndexNameList CurrentIndexList, string idxname, string matchname, string selected, ushort option, string onChange )
		{
			if ( onChange == null )
			{
				AjaxFormat( "    <select name=\"{0}\" onchange=\"javascript:IndexChange(groupsearch.{0}, groupsearch.{1}.options)\">\n", idxname, matchname );
			}
			else
			{
				AjaxFormat( "    <select name=\"{0}\" onchange=\"{1}\">\n", idxname, onChange );
			}
			for ( int i = 0; i < CurrentIndexList.Count; i++ )
			{
				IndexName IName = CurrentIndexList[ i ];

				// When the cache-service flag is off, the entry with this name is left out of the
				// list.
				if ( !ActiveUserList.SYSFLAG_CACHESERVICE && IName.m_Name == "综合查询" )
				{
					continue;
				}
				if ( IName.IsOptionOn( option ) )
				{
					AjaxFormat( "      <option value=\"{0}\"", IName.m_Code );
					if ( IName.m_Code == selected )
					{
						AjaxFormat( " selected =\"selected\"" );
					}
					AjaxFormat( ">{0}</option>\n", IName.m_Name );
				}
			}
			AjaxFormat( "   </select>\n" );
		}

		/// <summary>
		/// TextList is read as label,value pairs; start counts pairs, not items, and a positive
		/// count caps how many options are written. e.g. "A,1,B,2,C,3" with start 1 and count 1
		/// writes only B with value 2. Values compare with selected case-insensitively, and a null
		/// list writes an empty select.
		/// </summary>
		public void BuildConstantListBox( string name, string TextList, int start, int count, string selected, string onchange )
		{
			if ( string.IsNullOrEmpty( onchange ) )
			{
				AjaxFormat( "      <select name=\"{0}\">\n", name );
			}
			else
			{
				AjaxFormat( "      <select name=\"{0}\" onChange=\"{1}\">\n", name, onchange );
			}

			if ( TextList == null )
			{
				TextList = "";
			}
			string[] strList = TextList.Split( new char[] { ',' } );
			for ( int i = start; i < strList.Length / 2; i++ )
			{
				AjaxFormat( "<option value=\"" );
				AjaxFormat( strList[ i * 2 + 1 ] );
				AjaxFormat( "\"" );
				if ( string.Compare( strList[ i * 2 + 1 ], selected, true ) == 0 )
				{
					AjaxFormat( " selected" );
				}
				AjaxFormat( ">" );
				AjaxFormat( strList[ i * 2 ] );
				AjaxFormat( "\n" );
				if ( count > 0 )
				{
					if ( --count == 0 )
					{
						break;
					}
				}
			}
			AjaxFormat( "</select>\n" );
		}

		/// <summary>
		/// Integer values are matched exactly against selected.
		/// </summary>
		public void BuildListBox( string name, List<NameValuePair> objList, int selected, bool AutoPostBack )
		{
			if ( AutoPostBack )
			{
				AjaxFormat( "      <select name=\"{0}\" onChange=\"javascript:PostBack(event, 488);\">", name );
			}
			else
			{
				AjaxFormat( "      <select name=\"{0}\">\n", name );
			}
			for ( int i = 0; i < objList.Count; i++ )
			{
				AjaxFormat( "<option value=\"" );
				AjaxFormat( objList[ i ].m_Value );
				AjaxFormat( "\"" );
				if ( objList[ i ].m_Value == selected )
				{
					AjaxFormat( " selected" );
				}
				AjaxFormat( ">" );
				AjaxFormat( objList[ i ].m_Name );
				AjaxFormat( "\n" );
			}
			AjaxFormat( "</select>\n" );
		}

		public void BuildListBox( string name, NameIDPairList objList, int selected, bool AutoPostBack )
		{
			if ( AutoPostBack )
			{
				AjaxFormat( "      <select name=\"{0}\" onChange=\"javascript:PostBack(event, 488);\">", name );
			}
			else
			{
				AjaxFormat( "      <select name=\"{0}\">\n", name );
			}
			for ( int i = 0; i < objList.Count; i++ )
			{
				AjaxFormat( "<option value=\"" );
				AjaxFormat( objList[ i ].m_ID );
				AjaxFormat( "\"" );
				if ( objList[ i ].m_ID == selected )
				{
					AjaxFormat( " selected" );
				}
				AjaxFormat( ">" );
				AjaxFormat( objList[ i ].m_Name );
				AjaxFormat( "\n" );
			}
			AjaxFormat( "</select>\n" );
		}

		/// <summary>
		/// Keys are matched against selected case-insensitively.
		/// </summary>
		public void BuildListBox( string name, List<DataPair> objList, string selected, bool AutoPostBack )
		{
			if ( AutoPostBack )
			{
				AjaxFormat( "      <select name=\"{0}\" onChange=\"javascript:PostBack(event, 488);\"", name );
			}
			else
			{
				AjaxFormat( "      <select name=\"{0}\">\n", name );
			}
			for ( int i = 0; i < objList.Count; i++ )
			{
				AjaxFormat( "<option value=\"" );
				AjaxFormat( objList[ i ].Key );
				AjaxFormat( "\"" );
				if ( string.Compare( objList[ i ].Key, selected, true ) == 0 )
				{
					AjaxFormat( " selected" );
				}
				AjaxFormat( ">" );
				AjaxFormat( objList[ i ].Value );
				AjaxFormat( "\n" );
			}
			AjaxFormat( "</select>\n" );
		}

		public bool CanClose()
		{
			if ( HolderType == CONTENTHOLDER.SUBCONTENT )
			{
				return true;
			}
			return false;
		}

		public bool IsPopup()
		{
			if ( HolderType == CONTENTHOLDER.POPUP )
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Items are split on commas; the delete label gets Click_0 and a cross image, the others
		/// Click_1, Click_2 and so on in order without counting the delete item, e.g. "A,B" gives
		/// Click_1 and Click_2.
		/// </summary>
		public void BuildContextMenu( string MenuName, string items )
		{
			AjaxFormat( "<div class=\"contextMenu\" id=\"Menu_{0}\">\n", MenuName );
			AjaxFormat( "      <ul class=\"PopupMenu\">\n" );
			string[] item2 = items.Split( new char[] { ',' } );
			int i = 0;
			foreach ( string ii in item2 )
			{
				if ( ii == "删除" )
				{
					AjaxFormat( "        <li id=\"Click_0\"><img src=\"images/cross.png\" />{0}</li>\n", ii );
				}
				else
				{
					AjaxFormat( "        <li id=\"Click_{1}\"><img src=\"images/None.png\" />{2}</li>\n", MenuName, ++i, ii );
				}
			}
			AjaxFormat( "      </ul>\n" );
			AjaxFormat( "</div>\n" );
			SetupAjaxMenu( MenuName, "Click_favorite_0$Click_favorite_1" );
		}


		public void FormatContentNotify( string format, params object[] args )
		{
			SetupSubcontent( "ContentNotify" );
			AjaxFormat( string.Format( format, args ) );
		}


		/// <summary>
		/// Leaves main or holderless output and tab-dialog panels alone; only the PopupLayer holder
		/// is turned back into main output with no holder, and every other holder stays.
		/// </summary>
		public void CheckListViewHTMLHolder()
		{
			if ( HolderType == CONTENTHOLDER.MAIN || string.IsNullOrEmpty( HTMLHolder ) )
			{
				return;
			}

			if ( m_PageFlags.TabPanelName.StartsWith( "TabDialog-" ) )
			{
				return;
			}

			if ( HTMLHolder == "PopupLayer" )
			{
				HolderType = CONTENTHOLDER.MAIN;
				HTMLHolder = null;
				return;
			}
		}

		public void ActiveSubcontent( string fmt, params object[] val )
		{
			ActiveSubcontent( string.Format( fmt, val ) );
		}

		/// <summary>
		/// Shows the element and makes it the target holder without changing HolderType.
		/// </summary>
		public void ActiveSubcontent( string holder )
		{
			AjaxShowContent( holder );
			HTMLHolder = holder;
		}

		public void SetupSubcontent( string fmt, params object[] val )
		{
			SetupSubcontent( string.Format( fmt, val ) );
		}

		/// <summary>
		/// Null or empty means main output and also clears the tab panel name; PopupLayer means
		/// popup; any other name a sub-content area. Callers that need DATAENTER or INPUTDIALOG set
		/// HolderType after this call.
		/// </summary>
		public void SetupSubcontent( string holder )
		{
			if ( string.IsNullOrEmpty( holder ) )
			{
				HolderType = CONTENTHOLDER.MAIN;
				HTMLHolder = holder;
				m_PageFlags.TabPanelName = null;
				return;
			}

			if ( holder == "PopupLayer" )
			{
				HolderType = CONTENTHOLDER.POPUP;
			}
			else
			{
				HolderType = CONTENTHOLDER.SUBCONTENT;
			}
			HTMLHolder = holder;
		}

		public void SetupPopupLayer()
		{
			SetupSubcontent( "PopupLayer" );
		}

		public void SetupPopupDataEnter()
		{
			SetupSubcontent( "PopupDataEnter" );
			HolderType = CONTENTHOLDER.DATAENTER;
		}

		/// <summary>
		/// Posts to a page id built for the password-confirm form with record 0 and carries the
		/// current RecordID as a hidden field; the callback adds its own markup before the password
		/// input, and the confirm button submits with id 303.
		/// </summary>
		public void FormatConfirnCurrentPassword( string Title, GenericCallBack callback )
		{
			SetupPopupDataEnter();
			WebPage.EditMode = true;

			//注意：通用输入框仍然用CSLN的PageGUID，用于往服务器发送，但不用于从服务器上下传数据的HTML框架标记
			AjaxFormat( "\n<form id=\"Confirn\" method=\"post\" action=\"{0}\">\n", CSLNPageState.BuildPageID( FORMID.密码确认, 0 ) );
			FormatHiddenField( "RecordID", RecordID ); //给传回的表指明 recordid （objectid)
			AjaxFormat( "<div class=\"UserConfirn\">\n" );
			AjaxFormat( "<span>{0}</span>\n", Title );
			AjaxFormat( "<div>\n" );
			if ( callback != null )
			{
				callback();
			}
			AjaxFormat( "<div>\n" );
			AjaxFormat( "<span>请输入当前用户密码: " );
			AjaxFormat( "<input type='password' size='20' name='password' value='' size=20'>" );
			AjaxFormat( "</span>\n" );
			AjaxFormat( "<span>" );
			FormatButton( "确认", "javascript:SubmitAjaxForm(event, 303)", "button_ok" );
			AjaxFormat( "</span>\n" );
			AjaxFormat( "<span>" );
			FormatButton( "取消", "javascript:CloseDataEnter();", "button_cancel" );
			AjaxFormat( "</span>\n" );
			AjaxFormat( "</div>\n" );
			AjaxFormat( "<div>\n" );
			FormEnd();
		}

		public void BuildOptionLine( FORMID FormID, string Title, GenericCallBack callback )
		{
			AjaxFormat( "<div class=\"InputLine\">\n" );
			FormStart( FormID );
			AjaxFormat( "<div class=\"UserData divW320\">\n" );
			if ( !string.IsNullOrEmpty( Title ) )
			{
				AjaxFormat( "<p class=\"dialogheader\" >{0}</p>\n", Title );
			}
			if ( callback != null )
			{
				callback();
			}
			AjaxFormat( "</div>\n" );
			FormEnd();
			AjaxFormat( "</div>\n" );
		}

		/// <summary>
		/// Single date input _3UserData with a date picker queued; data-submit on the input and the
		/// continue button carry the same id 88.
		/// </summary>
		public void AjaxDataEnter( FORMID FormID, string Title, DateTime data, GenericCallBack callback )
		{
			SetupPopupDataEnter();
			FormStart( AJAXJOB.DATAENTER, FormID );
			if ( callback != null )
			{
				callback();
			}

			AjaxFormat( "<div class=\"UserData divW320\">\n" );

			if ( !string.IsNullOrEmpty( Title ) )
			{
				AjaxFormat( "<p class=\"dialogheader\" >{0}</p>\n", Title );
			}
			string strDate = data.ToString( ConstLabel.GetLabel( ConstLabel.LABEL.DATETIMEEDITFMT ) );
			FormatAjaxCmd( "DATEPICKER", "_3UserData" );
			AjaxFormat( "<input type='text' size='10' name='_3UserData' id='_3UserData' value='{0}' data-submit=\"88\">", strDate );
			AjaxFormat( "</div>\n" );
			FormatButton( "继续", "javascript:SubmitAjaxForm(event, 88)" );
			FormEnd();
			CleanAndSetFocus( "UserData" );
		}

		/// <summary>
		/// FormID NONE means no form is opened or closed, so the callback can write its own. A
		/// positive width is mapped through DivWUtils.FindIndexLowerBound to a divW class,
		/// otherwise divW320 is used.
		/// </summary>
		public void AjaxPopupDialog( FORMID FormID, string Title, int width, GenericCallBack callback )
		{
			SetupPopupLayer();

			if ( FormID != FORMID.NONE )
			{
				FormStart( AJAXJOB.DATAENTER, FormID );
			}
			if ( width > 0 )
			{
				int divWidth = DivWUtils.FindIndexLowerBound( width );
				AjaxFormat( "<div class=\"UserData divW{0}\">\n", divWidth );
			}
			else
			{
				AjaxFormat( "<div class=\"UserData divW320\">\n" );
			}
			AjaxFormat( "<p class=\"dialogheader\" >{0}</p>\n", Title );
			if ( callback != null )
			{
				callback();
			}
			AjaxFormat( "</div>\n" );
			if ( FormID != FORMID.NONE )
			{
				FormEnd();
			}
		}

		//----------------------------------------
		// 以下几个用于 FilterWizrds
		public void AjaxBuildFilterWizard( string Title, GenericCallBack callback )
		{
			// Form with job FILTERWIZARD wrapped in a FilterWizard div; the callback fills the
			// input line before the continue button that submits id 105.
			AjaxFormat( "<div class=\"FilterWizard\">\n" );
			FormStart( AJAXJOB.FILTERWIZARD );
			AjaxFormat( "<div class=\"InputLine\">\n" );
			if ( callback != null )
			{
				callback();
			}
			FormatButton( "继续", "javascript:SubmitAjaxForm(event, 105)" );
			AjaxFormat( "</div>\n" );
			FormEnd();
			AjaxFormat( "</div>\n" );
		}

		/// <summary>
		/// Hour spans h-0 to h-23 in two rows split at 12. SelectDailyHour is queued with an empty
		/// value, so its frame ends in 0000.
		/// </summary>
		public void AjaxDailyHourSelect( string Title, DateTime data, int[] flags )
		{
			SetupPopupDataEnter();

			FormStart( "DailyHour", AJAXJOB.DATAENTER, FORMID.DailyHour );

			AjaxFormat( "<div class=\"InputLine\">\n" );
			if ( !string.IsNullOrEmpty( Title ) )
			{
				AjaxFormat( "<p>{0}</p>\n", Title );
			}
			AjaxFormat( "</div>\n" );

			// obj 0-able, 1=choosed, -1=disable
			AjaxFormat( "<div class=\"InputLine DailyHour\">\n" );
			AjaxFormat( "<div>上午</div>\n" );
			for ( int i = 0; i <= 11; i++ )
			{
				// Hours past the end of flags get no class, so a short array leaves the later
				// hours unmarked.
				if ( i >= flags.Length )
					AjaxFormat( "<span id='h-{0}'>{0}</span>\n", i );
				else if ( flags[i] == 0 )
					AjaxFormat( "<span id='h-{0}' class=\"boxSelecteable\">{0}</span>\n", i );
				else if ( flags[ i ] == 1 )
					AjaxFormat( "<span id='h-{0}' class=\"boxSelected\">{0}</span>\n", i );
				else
					AjaxFormat( "<span id='h-{0}' class=\"boxNoneselected\">{0}</span>\n", i );
			}
			AjaxFormat( "</div>\n" );

			AjaxFormat( "<div class=\"InputLine DailyHour\">\n" );
			AjaxFormat( "<div>下午</div>\n" );
			for ( int i = 12; i <= 23; i++ )
			{
				if ( i >= flags.Length )
					AjaxFormat( "<span id='h-{0}'>{0}</span>\n", i );
				else if ( flags[ i ] == 0 )
					AjaxFormat( "<span id='h-{0}' class=\"boxSelecteable\">{0}</span>\n", i );
				else if ( flags[ i ] == 1 )
					AjaxFormat( "<span id='h-{0}' class=\"boxSelected\">{0}</span>\n", i );
				else
					AjaxFormat( "<span id='h-{0}' class=\"boxNoneselected\">{0}</span>\n", i );
			}
			AjaxFormat( "</div>\n" );
			AjaxFormat( "<div class=\"InputLine \">\n" );
			FormatButton( "继续", "javascript:SubmitDailyHourSelect(event)" );
			AjaxFormat( "</div>\n" );
			FormEnd();
			CleanAndSetFocus( "UserData" );
			FormatAjaxCmd( "SelectDailyHour", "" );
		}

		/// <summary>
		/// Two date inputs _3UserData1 and _3UserData2, each with its own date picker, both
		/// submitting id 88.
		/// </summary>
		public void AjaxDataEnter( FORMID FormID, string Title, DateTime data1, DateTime data2, GenericCallBack callback )
		{
			SetupPopupDataEnter();
			FormStart( AJAXJOB.DATAENTER, FormID );
			if ( callback != null )
			{
				callback();
			}

			AjaxFormat( "<div class=\"InputLine \">\n" );
			if ( !string.IsNullOrEmpty( Title ) )
			{
				AjaxFormat( "<p>{0}</p>\n", Title );
			}
			string strDate1 = data1.ToString( ConstLabel.GetLabel( ConstLabel.LABEL.DATETIMEEDITFMT ) );
			string strDate2 = data2.ToString( ConstLabel.GetLabel( ConstLabel.LABEL.DATETIMEEDITFMT ) );
			FormatAjaxCmd( "DATEPICKER", "_3UserData1" );
			AjaxFormat( "<p><input class=\"input100\" type='text' name='_3UserData1' id='_3UserData1' value='{0}' data-submit=\"88\">", strDate1 );
			AjaxFormat( "&nbsp;&nbsp;-&nbsp;&nbsp;" );
			FormatAjaxCmd( "DATEPICKER", "_3UserData2" );
			AjaxFormat( "<input class=\"input100\" type='text' name='_3UserData2' id='_3UserData2' value='{0}' data-submit=\"88\">", strDate2 );
			AjaxFormat( "</p></div>\n" );
			AjaxFormat( "<div class=\"InputLine \">\n" );
			FormatButton( "继续", "javascript:SubmitAjaxForm(event, 88)" );
			AjaxFormat( "</div>\n" );
			FormEnd();
			CleanAndSetFocus( "UserData" );
		}

		public void AjaxDataEnter( FORMID FormID, string Title, int width, GenericCallBack callback )
		{
			SetupPopupDataEnter();

			if ( FormID != FORMID.NONE )
			{
				FormStart( AJAXJOB.DATAENTER, FormID );
			}

			if ( width > 0 )
			{
				int divWidth = DivWUtils.FindIndexLowerBound( width );
				AjaxFormat( "<div class=\"UserData divW{0}\">\n", divWidth );
			}
			else
			{
				AjaxFormat( "<div class=\"UserData divW320\">\n" );
			}
			AjaxFormat( "<p class=\"dialogheader\" >{0}</p>\n", Title );
			if ( callback != null )
			{
				callback();
			}
			AjaxFormat( "</div>\n" );
			if ( FormID != FORMID.NONE )
			{
				FormEnd();
			}
		}

		// 每年节假日设置
		public void AjaxDataEnter( string Title, string data, int rows, int cols, int Width, GenericCallBack callback )
		{
			// Textarea variant; Width goes straight into the divW class, unlike the width+20 of
			// the single-line variant.
			SetupPopupDataEnter();

			FormStart( AJAXJOB.NONE, FORMID.DATAENTER );

			if ( callback != null )
			{
				callback();
			}
			AjaxFormat( "<div class=\"UserData divW{0}\">\n", Width );
			if ( !string.IsNullOrEmpty( Title ) )
			{
				AjaxFormat( "<p class=\"dialogheader\" >{0}</p>\n", Title );
			}
			AjaxFormat( "<textarea name=\"UserData\" id=\"UserData\" rows=\"{0}\" cols=\"{1}\" placeholder=\"详细描述\" >{2}</textarea>\n", rows, cols, data );
			AjaxFormat( "</div>\n" );
			FormatButton( "继续", "javascript:SubmitAjaxForm(event, 88)" );
			FormEnd();
			SetInputFocus( "UserData" );
		}

		/// <summary>
		/// Defaults are width 300 and submit id 88.
		/// </summary>
		public void AjaxDataEnter( string Title, string data,  GenericCallBack callback )
		{
			AjaxDataEnter( Title, data, 300, 88, callback );
		}

		/// <summary>
		/// The div is width+20 and the input class is width, e.g. 300 gives divW320 and input300;
		/// the submit id goes to data-submit and to the button.
		/// </summary>
		public void AjaxDataEnter( string Title, string data, int width, int submitid, GenericCallBack callback )
		{
			SetupPopupDataEnter();
			FormStart(	AJAXJOB.NONE, FORMID.DATAENTER );

			if ( callback != null )
			{
				callback();
			}
			AjaxFormat( "<div class=\"UserData divW{0}\">\n", width + 20);
			if ( !string.IsNullOrEmpty( Title ) )
			{
				AjaxFormat( "<p class=\"dialogheader\" >{0}</p>\n", Title );
			}
			AjaxFormat( "<input class=\"input{0}\" name=\"UserData\" id=\"UserData\" type=\"text\" value=\"{1}\" data-submit=\"{2}\">\n", width, data, submitid );
			AjaxFormat( "</div>\n" );
			FormatButton( "继续", "javascript:SubmitAjaxForm(event, " + submitid.ToString() + ")" );
			FormEnd();
			SetInputFocus( "UserData" );
		}

		public void AjaxDataEnter( string Title, int data, GenericCallBack callback )
		{
			SetupPopupDataEnter();
			FormStart( AJAXJOB.DATAENTER, FORMID.DATAENTER );
			if ( callback != null )
			{
				callback();
			}

			AjaxFormat( "<div class=\"UserData divW140\">\n" );
			if ( !string.IsNullOrEmpty( Title ) )
			{
				AjaxFormat( "<p class=\"dialogheader\" >{0}</p>\n", Title );
			}
			AjaxFormat( "<input class=\"input80\" name=\"UserData\" id=\"UserData\" type=\"text\" value=\"{0}\" data-submit=\"88\">\n", data );
			AjaxFormat( "</div>\n" );
			FormatButton( "继续", "javascript:SubmitAjaxForm(event, 88)" );
			FormEnd();
			SetInputFocus( "UserData" );
		}


		public void AjaxDataPicker( string InputName, string Title, List<DataPair> ObjList, string data, GenericCallBack callback )
		{
			AjaxDataPicker( InputName, Title, ObjList, data, 320, callback );
		}

		/// <summary>
		/// Multi-select inside InputDialog; data is a comma list of selected keys, e.g. "a,c"
		/// selects the options keyed a and c. MULTISELECT is queued for the select and the dialog's
		/// close box is hidden.
		/// </summary>
		public void AjaxDataPicker( string InputName, string Title, List<DataPair> ObjList, string data, int width, GenericCallBack callback )
		{
			SetupSubcontent( "InputDialog" );
			HolderType = CONTENTHOLDER.INPUTDIALOG;
			FormStart( AJAXJOB.DATAENTER, FORMID.INPUTDIALOG );
			FormatHiddenField( "InputName", InputName );
			if ( callback != null )
			{
				callback();
			}
			AjaxFormat( "<div class=\"UserData divW{0}\">\n", width );
			if ( !string.IsNullOrEmpty( Title ) )
			{
				AjaxFormat( "<p  class=\"dialogheader\" >{0}</p>\n", Title );
			}

			AjaxFormat( "  <select id='DataPicker' Name='DataPicker' multiple='multiple'>\n" );
			List<string> datalist = data.Split( new char[] { ',' } ).ToList();
			foreach ( DataPair row in ObjList )
			{
				if ( datalist.Contains( row.Key ) )
				{
					AjaxFormat( "    <option value='{0}' selected>{1}</option>\n", row.Key, row.Value );
				}
				else
				{
					AjaxFormat( "    <option value='{0}'>{1}</option>\n", row.Key, row.Value );
				}
			}
			AjaxFormat( "  </select>\n" );
			FormatAjaxCmd( "MULTISELECT", "DataPicker" );
			AjaxFormat( "</div>\n" );
			FormatButton( "继续", "javascript:SubmitAjaxForm(event, 89)" );
			FormEnd();
			CleanAndSetFocus( "UserData" );
			AjaxHideContent( "CloseDialogBox" );
		}

		/// <summary>
		/// A width or height of 0 falls back to 400 and 240; the selected names come from
		/// Utils.GetNameList(data).
		/// </summary>
		public void AjaxDataPicker( string InputName, string Title, List<string> ObjList, string data, int width, int height )
		{
			if ( width == 0 )
			{
				width = 400;
			}
			if ( height == 0 )
			{
				height = 240;
			}
			SetupSubcontent( "InputDialog" );
			HolderType = CONTENTHOLDER.INPUTDIALOG;
			FormStart( AJAXJOB.DATAENTER, FORMID.DATAPICKER );
			FormatHiddenField( "InputName", InputName );
			AjaxFormat( "<div class=\"UserData divW{0} divH{1}\">\n", width, height );
			if ( !string.IsNullOrEmpty( Title ) )
			{
				AjaxFormat( "<p  class=\"dialogheader\" >{0}</p>\n", Title );
			}
			AjaxFormat( "  <select id='DataPicker' Name='DataPicker' multiple='multiple'>\n" );
			List<string> datalist = Utils.GetNameList( data );
			foreach ( string row in ObjList )
			{
				if ( datalist.Contains( row ) )
				{
					AjaxFormat( "    <option value='{0}' selected>{0}</option>\n", row );
				}
				else
				{
					AjaxFormat( "    <option value='{0}'>{0}</option>\n", row );
				}
			}
			AjaxFormat( "  </select>\n" );
			FormatAjaxCmd( "MULTISELECT", "DataPicker" );
			AjaxFormat( "</div>\n" );
			FormatButton( "继续", "javascript:SubmitAjaxForm(event, 89)" );
			FormEnd();
			CleanAndSetFocus( "UserData" );
			AjaxHideContent( "CloseDialogBox" );
		}

		public void AjaxDataPicker<T>( string InputName, string Title, List<T> ObjList, string selected, int width, GetDataPairCallBack<T> callback )
		{
		}

		/// <summary>
		/// Single select filled by walking the FormDataSets; each callback returns true to keep
		/// walking, and the option text is the named column of each row.
		/// </summary>
		public void AjaxDataPicker( DOCTYPE Doctype, string Title, FormDataSets ObjList, string ColmunName, int selected, int width )
		{
			SetupSubcontent( "InputDialog" );
			HolderType = CONTENTHOLDER.INPUTDIALOG;
			FormStart( Doctype, AJAXJOB.DATAENTER, FORMID.INPUTDIALOG, null );
			AjaxFormat( "<div class=\"UserData divW{0}\">\n", width );
			if ( !string.IsNullOrEmpty( Title ) )
			{
				AjaxFormat( "<p  class=\"dialogheader\" >{0}</p>\n", Title );
			}
			AjaxFormat( "  <select id='DataPicker' Name='DataPicker'>\n" );
			ObjList.NavigatorObjects(
				delegate( FormDataRow objRow )
				{
					if ( objRow.RecordID == selected )
					{
						AjaxFormat( "    <option value='{0}' selected>{1}</option>\n", objRow.RecordID, objRow.ValueString( ColmunName ) );
					}
					else
					{
						AjaxFormat( "    <option value='{0}'>{1}</option>\n", objRow.RecordID, objRow.ValueString( ColmunName ) );
					}
					return true;
				} );
			AjaxFormat( "  </select>\n" );
			AjaxFormat( "</div>\n" );
			FormatButton( "继续", "javascript:SubmitAjaxForm(event, 89)" );
			FormEnd();
		}

		public void AjaxDataPicker( DOCTYPE Doctype, string Title, NameIDPairList ObjList, int selected, int width )
		{
			SetupSubcontent( "InputDialog" );
			HolderType = CONTENTHOLDER.INPUTDIALOG;
			FormStart( Doctype, AJAXJOB.DATAENTER, FORMID.INPUTDIALOG, null );
			AjaxFormat( "<div class=\"UserData divW{0}\">\n", width );
			if ( !string.IsNullOrEmpty( Title ) )
			{
				AjaxFormat( "<p  class=\"dialogheader\" >{0}</p>\n", Title );
			}
			AjaxFormat( "  <select id='DataPicker' Name='DataPicker'>\n" );
			ObjList.NavigatorObjects(
				delegate( NameIDPair objRow )
				{
					if ( objRow.m_ID == selected )
					{
						AjaxFormat( "    <option value='{0}' selected>{1}</option>\n", objRow.m_ID, objRow.m_Name );
					}
					else
					{
						AjaxFormat( "    <option value='{0}'>{1}</option>\n", objRow.m_ID, objRow.m_Name );
					}
					return true;
				} );
			AjaxFormat( "  </select>\n" );
			AjaxFormat( "</div>\n" );
			FormatButton( "继续", "javascript:SubmitAjaxForm(event, 89)" );
			FormEnd();
		}

		/// <summary>
		/// The input width class is txtlen*10, and InputName travels as a hidden field of the same
		/// name.
		/// </summary>
		public void AjaxInputDialog( string InputName, string Title, string data, int txtlen, GenericCallBack callback )
		{
			SetupSubcontent( "InputDialog" );
			HolderType = CONTENTHOLDER.INPUTDIALOG;
			FormStart( AJAXJOB.DATAENTER, FORMID.INPUTDIALOG );
			FormatHiddenField( "InputName", InputName );

			if ( callback != null )
			{
				callback();
			}

			AjaxFormat( "<div class=\"UserData divW320\">\n" );
			if ( !string.IsNullOrEmpty( Title ) )
			{
				AjaxFormat( "<p class=\"dialogheader\" >{0}</p>\n", Title ); 
			}
			AjaxFormat( "<input class=\"input{0}\" name=\"UserData\" id=\"UserData\" type=\"text\" value=\"{1}\" data-submit=\"89\">\n", txtlen * 10, data );
			AjaxFormat( "</div>\n" );
			FormatButton( "继续", "javascript:SubmitAjaxForm(event, 89)" );
			FormEnd();
			CleanAndSetFocus( "UserData" );
			AjaxHideContent( "CloseDialogBox" );
		}

		/// <summary>
		/// No form is opened: the confirm link is an AjaxCmdUserFormat request with job USERCONFIRM
		/// and Target|ConfirmData, and the cancel link closes the data-enter layer.
		/// </summary>
		public void FormatConfirmDialog( string Title, string Target, string ConfirmData, GenericCallBack callback )
		{
			SetupPopupDataEnter();
			AjaxFormat( "<div class=\"ConfirmDialog\">\n" );
			if ( !string.IsNullOrEmpty( Title ) )
			{
				AjaxFormat( "<p>{0}</p>\n", Title );
			}
			if ( callback != null )
			{
				callback();
			}
			AjaxFormat( "<div class=\"buttons\">\n" );
			AjaxFormat( "<a class=\"CommonButton bg-warning\" href=\"{0}\">&nbsp;确定&nbsp;</a>", AjaxCmdUserFormat( AJAXJOB.USERCONFIRM, "Target={0}|ConfirmData={1}", Target, ConfirmData ) );
			AjaxFormat( "<a class=\"CommonButton bg-warning\" href=\"javascript:CloseDataEnter();\">&nbsp;放弃&nbsp;</a>" );
			AjaxFormat( "</div>\n" );
			AjaxFormat( "</div>\n" );
		}

		/// <summary>
		/// Renders from the root node downward and queues spreadMyList after the list.
		/// </summary>
		public void FormatTreeSelector<T>( string Holder, CacheObjectTree<T> objectTree )
		{
			SetupSubcontent( Holder );
			FormatButton( "全部展开", "Javascript:LibraryPickerExpandAll();" );
			FormatButton( "放弃", "Javascript:CloseInputDialog();");
			AjaxFormat( "<div class=\"pickItemlist\">\n" );
			AjaxFormat( "    <ul class=\"level-one\">\n" );
			FormatTreeSelector<T>( objectTree.Root );
			AjaxFormat( "</ul>\n" );
			AjaxFormat( "</div>\n" );
			FormatAjaxCommand( "spreadMyList" );
		}

		/// <summary>
		/// A node whose Children is non-null, even when empty, is rendered as a branch with an
		/// expand link and nested list; only null Children makes a leaf. Each label requests
		/// SELECTTREENODE with the node's ID.
		/// </summary>
		private void FormatTreeSelector<T>( CacheTreeNode<T> pNode )
		{
			if ( pNode.Children != null )
			{
				AjaxFormat( "  <li>\n" );
				AjaxFormat( "    <label><span onClick=\"{0};\">{1}</span></label>\n", AjaxCmdUser( AJAXJOB.SELECTTREENODE, pNode.ID ), pNode.Title );
				AjaxFormat( "    <a class=\"button-spread\" onClick=\"javascript:LibraryPickerClick(this);\" href=\"javascript:;\">+展开</a>\n" );
				AjaxFormat( "    <ul class=\"level-one\">\n" );
				foreach ( CacheTreeNode<T> child in pNode.Children )
				{
					FormatTreeSelector<T>( child );
				}
				AjaxFormat( "</ul>\n" );
				AjaxFormat( "</li>\n" );
			}
			else
			{
				AjaxFormat( "   <li>\n" );
				AjaxFormat( "       <label><span onClick=\"{0};\">{1}</span></label>\n", AjaxCmdUser( AJAXJOB.SELECTTREENODE, pNode.ID ), pNode.Title );
				AjaxFormat( "   </li>\n" );
			}
		}

		/// <summary>
		/// The frame header depends on HolderName, and unknown names get an empty header.
		/// ContentsBuilder writes the section and returns its item count, and more than 20 items
		/// adds a pager with page length 20 keyed by HolderName. Any exception is swallowed,
		/// leaving whatever was appended so far in ContentData.
		/// </summary>
		public void FormatHomeContents( string HolderName, string Title, GenericBuilder ContentsBuilder )
		{
			int ListCount = 0;
			try
			{
				switch ( HolderName )
				{
					case "MoreNews":
						AjaxFormat( "<div class=\"commonframe news\">\n" );
						AjaxFormat( "  <div class=\"framename\">\n" );
						AjaxFormat( "    <h2>本馆新闻</h2>\n" );
						AjaxFormat( "  </div>\n" );
						break;
					case "MoreNewBooks":
						AjaxFormat( "<div class=\"commonframe newbooks-details\">\n" );
						AjaxFormat( "  <div class=\"framename\">\n" );
						AjaxFormat( "    <h2>新到图书</h2>\n" );
						AjaxFormat( "  </div>\n" );
						break;
					case "MoreRecommended":
						AjaxFormat( "<div class=\"commonframe newbooks-details\">\n" );
						AjaxFormat( "  <div class=\"framename\">\n" );
						AjaxFormat( "    <h2>新书推荐</h2>\n" );
						AjaxFormat( "  </div>\n" );
						break;
					case "ViewBook":
						AjaxFormat( "<div class=\"commonframe newbooks-details\">\n" );
						AjaxFormat( "  <div class=\"framename\">\n" );
						AjaxFormat( "    <h2>图书信息</h2>\n" );
						AjaxFormat( "  </div>\n" );
						break;
					case "SearchAgain":
					case "SearchFilter":
					case "HomeSearch":
					case "NewBookSearch":
					case "Search":
						AjaxFormat( "<div class=\"commonframe newbooks-details\">\n" );
						AjaxFormat( "  <div class=\"framename\">\n" );
						AjaxFormat( "    <h2>&nbsp;</h2>\n" );
						AjaxFormat( "<div class=\"dropdown bg-danger\">\n" );
						AjaxFormat( "  <a class=\"dropdown-toggle button-default\" data-toggle=\"dropdown\" href=\"#\">\n" );
						AjaxFormat( "    {0}：\n", Title );
						AjaxFormat( "    <span class=\"caret\"></span>\n" );
						AjaxFormat( "  </a>\n" );
						AjaxFormat( "  <ul class=\"dropdown-menu\">\n" );
						AjaxFormat( "    <li><a href=\"{0};\">筛选</a></li>\n", AjaxCmdUser( AJAXJOB.SEARCHFILTER ) );
						AjaxFormat( "    <li><a href=\"{0};\">二次检索</a></li>\n", AjaxCmdUser( AJAXJOB.SEARCHAGAIN ) );
						AjaxFormat( "  </ul>\n" );
						AjaxFormat( "</div>\n" );
						AjaxFormat( "  </div>\n" );
						break;

					case "Home":
						AjaxFormat( "<div class=\"commonframe introduce\">\n" );
						AjaxFormat( "  <div class=\"framename\">\n" );
						AjaxFormat( "    <h2>本馆简介</h2>\n" );
						AjaxFormat( "  </div>\n" );
						break;
					case "Article":
						AjaxFormat( "<div class=\"commonframe Article\">\n" );
						break;

					case "news-article":
						AjaxFormat( "<div class=\"commonframe news-article\">\n" );
						AjaxFormat( "  <div class=\"framename\">\n" );
						AjaxFormat( "    <h2>本馆新闻</h2>\n" );
						AjaxFormat( "  </div>\n" );
						break;
					case "PatronInfo":
						AjaxFormat( "<div class=\"commonframe readerinfo\">\n" );
						AjaxFormat( "  <div class=\"framename\">\n" );
						AjaxFormat( "    <h2>读者信息</h2>\n" );
						AjaxFormat( "  </div>\n" );
						break;
					case "LibraryLoan":
						AjaxFormat( "<div class=\"commonframe readerinfo\">\n" );
						AjaxFormat( "  <div class=\"framename\">\n" );
						AjaxFormat( "    <h2>未还图书/续借</h2>\n" );
						AjaxFormat( "  </div>\n" );
						break;
					case "BorrowHistory":
						AjaxFormat( "<div class=\"commonframe readerinfo\">\n" );
						AjaxFormat( "  <div class=\"framename\">\n" );
						AjaxFormat( "    <h2>全部借/还书记录</h2>\n" );
						AjaxFormat( "  </div>\n" );
						break;
					case "LostHistory":
						AjaxFormat( "<div class=\"commonframe readerinfo\">\n" );
						AjaxFormat( "  <div class=\"framename\">\n" );
						AjaxFormat( "    <h2>赔款记录</h2>\n" );
						AjaxFormat( "  </div>\n" );
						break;
					case "Reserves":
						AjaxFormat( "<div class=\"commonframe readerinfo\">\n" );
						AjaxFormat( "  <div class=\"framename\">\n" );
						AjaxFormat( "    <h2>预约图书</h2>\n" );
						AjaxFormat( "  </div>\n" );
						break;
					case "Bindng":
						AjaxFormat( "<div class=\"commonframe readerinfo\">\n" );
						AjaxFormat( "  <div class=\"framename\">\n" );
						AjaxFormat( "    <h2>二维码绑定</h2>\n" );
						AjaxFormat( "<br><br><br>如果您已经关注了【{0}】微信公众号，请扫描下方二维码完成读者绑定<br><br>", WebPage.GetWeChatTitle() );
						AjaxFormat( "<img src=\"{0}getimage.aspx?type=10&userid={1}\">\n", CurrentPath(), WebPage.m_CurrentUser.USERID );
						AjaxFormat( "  </div>\n" );
						break;
					case "MailBox":
						AjaxFormat( "<div class=\"commonframe readerinfo\">\n" );
						AjaxFormat( "  <div class=\"framename\">\n" );
						AjaxFormat( "    <h2>消息</h2>\n" );
						AjaxFormat( "  </div>\n" );
						break;
					case "HoldingList":
						AjaxFormat( "<div class=\"commonframe HoldingList\">\n" );
						AjaxFormat( "  <div class=\"framename\">\n" );
						AjaxFormat( "    <h2>详细典藏</h2>\n" );
						AjaxFormat( "  </div>\n" );
						break;
					default:
						AjaxFormat( "<div class=\"commonframe readerinfo\">\n" );
						AjaxFormat( "  <div class=\"framename\">\n" );
						AjaxFormat( "  </div>\n" );
						break;
				}

				AjaxFormat( "<div class=\"section\">\n" );
				ListCount = ContentsBuilder();
				AjaxFormat( "</div>\n" );

				if ( ListCount > 20 )
				{
					HomePageNavigator( HolderName, WebPage.Offset, ListCount, 20 );
				}
				AjaxFormat( "</div>\n" );
			}
			catch ( Exception )
			{
			}
		}

		public void ShowCustomQRCode( string holder, string code, int Size )
		{
			FormatAjaxCmd( "SHOWQRCODE", string.Format( "{0}|{1}|{2}", holder, code, Size ) );
		}

		public void FormatLoginWindows( DataPair library, string username)
		{
			AjaxFormat(BuildLoginWindowsHTML(library , username));
			FormatAjaxCmd( "LOGINQRCODE", WebPage.GetLoginQRCode() );
		}

		/// <summary>
		/// Clears the user's WeChatUserID and OpenID before building. The library field appears
		/// only when m_AjaxPage is CSLNHOME; every input carries data-submit 300, matching the
		/// login link, and the username and library values are inserted without encoding.
		/// </summary>
		public string BuildLoginWindowsHTML( DataPair library, string username )
		{
			StringBuilder Html = new StringBuilder();
			

			WebPage.m_CurrentUser.WeChatUserID = 0;
			WebPage.m_CurrentUser.OpenID = null;
			Html.Append( "<div class=\"loginframe\">\n" );
			Html.Append( "                <div class=\"login-switch\">\n" );
			Html.Append( "                  <span class=\"passwordlogintap\">密码登录</span>\n" );
			Html.Append( "                  <span class=\"codelogintap selected\">扫码登录</span>\n" );
			Html.Append( "                </div>\n" );
			Html.Append( "                <div class=\"login-form\">\n" );
			Html.AppendFormat( "                  <form id=\"LoginForm\" method=\"post\" class=\"passwordlogin\" action=\"{0}\">\n", CSLNPageState.BuildPageID( FORMID.用户登录, 0 ) );
			if ( WebPage.m_CurrentUser.m_AjaxPage == JAAXPAGE.CSLNHOME )
			{
				Html.Append( "                    <p class=\"fieldset\">\n" );
				Html.Append( "                      <label class=\"username-icon\" for=\"username\">域名</label>\n" );
				Html.AppendFormat( "                      <input placeholder=\"输入域名\" name=\"library\" type=\"text\" value=\"{0}\" data-submit=\"300\" />\n", library.ToString() );
				Html.Append( "                    </p>\n" );
			}
			Html.Append( "                    <p class=\"fieldset\">\n" );
			Html.Append( "                      <label class=\"username-icon\" for=\"username\">登录名</label>\n" );
			Html.AppendFormat( "                      <input placeholder=\"输入登录名\" name=\"username\" type=\"text\" value=\"{0}\" data-submit=\"300\" />\n", username );
			Html.Append( "                    </p>\n" );
			Html.Append( "                    <p class=\"fieldset\">\n" );
			Html.Append( "                      <label class=\"password-icon\" for=\"password\">密码</label>\n" );
			Html.Append( "                      <input placeholder=\"输入密码\" name=\"password\" type=\"password\" data-submit=\"300\" />\n" );
			Html.Append( "                    </p>\n" );
			Html.Append( "                    <p class=\"fieldset\">\n" );
			Html.Append( "                      <a class=\"submit-button\" href=\"javascript:AjaxSubmission('#LoginForm', 300);\">登&nbsp;录</a>\n" );
			Html.Append( "                    </p>\n" );
			Html.Append( "                  </form>\n" );
			Html.Append( "                  <div class=\"codelogin\">\n" );
			Html.Append( "                    <p><div id=\"logincode\"></div></p>\n" );
			Html.Append( "                    <p>已经绑定本系统用户的微信使用者，请使用微信公众号“资讯资源”中的“扫一扫”功能，扫描上方的二维码即可登录图书馆</p>\n" );
			Html.Append( "                  </div>\n" );
			Html.Append( "                  <div class=\"err-msg\" id=\"loginMessage\"></div>\n" );
			Html.Append( "                </div>\n" );
			Html.Append( "              </div>\n" );
			Html.Append( "</div>\n" );

			return Html.ToString();
		}
		/// <summary>
		/// Pages are counted from 0 internally and shown from 1. Under 18 pages every page is
		/// linked; otherwise the pages from three before to three after the current one are linked,
		/// with sparse jumps before and after that window.
		/// </summary>
		public void HomePageNavigator( string CacheKey, int Offset, int total, int pagelength )
		{
			AjaxFormat( "<!-- 翻页模块 -->\n" );
			AjaxFormat( "<div class=\"page\">\n" );
			AjaxFormat( "  <span class=\"page-num\">\n" );
			if ( total > pagelength )
			{
				int Mid = 0;

				// base 1
				int iTotalPage = (total + pagelength - 1) / pagelength;
				// e.g. 45 records of 20 give 3 pages, and offset 40 gives current index 2.
				int iCurrentPage = Offset / pagelength;

				// 前一页，后一页，第一页的链接
				if ( iCurrentPage > 0 )
				{
					string url4 = AjaxCmdPageNavigator( CacheKey, ( iCurrentPage - 1 ) * pagelength );
					AjaxFormat( "    <a class=\"page-prev disable\" href=\"javascript:{0};\">上一页</a>\n", url4 );
				}

				if ( iTotalPage < 18 )
				{
					for ( Mid = 0; Mid < iTotalPage; Mid++ )
					{
						string url = AjaxCmdPageNavigator( CacheKey, ( Mid ) * pagelength );
						if ( Mid == iCurrentPage )
						{
							AjaxFormat( "    <a class=\"page-current\" href=\"javascript:;\">{0}</a>\n", Mid + 1 );
						}
						else
						{
							AjaxFormat( "    <a class=\"page-button\" href=\"javascript:{0};\">{1}</a>\n", url, Mid + 1 );
						}
					}
				}
				else
				{
					// Jump steps are itt1 = (current-5)/5 and itt2 = (pages-current-5)/5, raised
					// to 3 when 1 or 2. e.g. 40 pages at index 20 give steps 3 and 3, showing 1,
					// 4, 7, 10, then 18 to 24, then 28, 31, 34, 37, 40.
					int itt1 = ( iCurrentPage - 5 ) / 5;
					if ( itt1 > 0 && itt1 < 3 )
					{
						itt1 = 3;
					}
					int itt2 = ( iTotalPage - iCurrentPage - 5 ) / 5;
					if ( itt2 > 0 && itt2 < 3 )
					{
						itt2 = 3;
					}
					if ( itt1 > 0 )
					{
						for ( Mid = 0; Mid + itt1 < iCurrentPage - 5; Mid += itt1 )
						{
							string url = AjaxCmdPageNavigator( CacheKey, ( Mid ) * pagelength );
							if ( Mid == iCurrentPage )
							{
								AjaxFormat( "    <a class=\"page-current\" href=\"javascript:;\">{0}</a>\n", Mid + 1 );
							}
							else
							{
								AjaxFormat( "    <a class=\"page-button\" href=\"javascript:{0};\">{1}</a>\n", url, Mid + 1 );
							}
						}
						AjaxFormat( "    <a class=\"page-break\" href=\"javascript:;\">...</a>\n" );
					}

					Mid = iCurrentPage - 3;
					if ( Mid < 0 )
					{
						Mid = 0;
					}
					for ( ; Mid < iCurrentPage + 4 && Mid < iTotalPage; Mid++ )
					{
						string url = AjaxCmdPageNavigator( CacheKey, ( Mid ) * pagelength );
						if ( Mid == iCurrentPage )
						{
							AjaxFormat( "    <a class=\"page-current\" href=\"javascript:;\">{0}</a>\n", Mid + 1 );
						}
						else
						{
							AjaxFormat( "    <a class=\"page-button\" href=\"javascript:{0};\">{1}</a>\n", url, Mid + 1 );
						}
					}
					Mid += itt2;
					if ( itt2 > 0 )
					{
						AjaxFormat( "    <a class=\"page-break\" href=\"javascript:;\">...</a>\n" );
						for ( ; Mid < iTotalPage; Mid += itt2 )
						{
							string url = AjaxCmdPageNavigator( CacheKey, ( Mid ) * pagelength );
							if ( Mid == iCurrentPage )
							{
								AjaxFormat( "    <a class=\"page-current\" href=\"javascript:;\">{0}</a>\n", Mid + 1 );
							}
							else
							{
								AjaxFormat( "    <a class=\"page-button\" href=\"javascript:{0};\">{1}</a>\n", url, Mid + 1 );
							}
						}
					}
				}
				if ( iTotalPage > 1 && iCurrentPage + 1 < iTotalPage )
				{
					string url2 = AjaxCmdPageNavigator( CacheKey, ( iCurrentPage + 1 ) * pagelength );
					AjaxFormat( "    <a class=\"page-next disable\" href=\"javascript:{0};\">下一页</a>\n", url2 );
				}
				AjaxFormat( "  </span>\n" );
				AjaxFormat( "  <span class=\"page-count\">&nbsp;共&nbsp;<em>{0}</em>&nbsp;页</span>\n", iTotalPage );
				AjaxFormat( "  <span class=\"page-count\">&nbsp;共有记录&nbsp;<em>{0}</em>&nbsp;个</span>\n", total );
				AjaxFormat( "</div>\n" );
			}
		}

		/// <summary>
		/// Table cell with three radio choices A, B and C, B checked, plus a barcode input and
		/// button that submit id 13.
		/// </summary>
		public void BookSearchBarcode( string BookBarcode )
		{
			#region 搜索方式:编目条码|索书号|登录号
			AjaxFormat( "<td width='48%' align='center' nowrap>&nbsp;\n" );
			AjaxFormat( "&nbsp;<input type='radio' name='barcodetype' value='A'>" + ConstLabel.GetLabel( ConstLabel.LABEL.CL_索书号 ) );
			AjaxFormat( "&nbsp;&nbsp;&nbsp;<input type='radio' name='barcodetype' checked value='B'>图书条码" );
			AjaxFormat( "&nbsp;&nbsp;&nbsp;<input type='radio' name='barcodetype' value='C'>" + ConstLabel.GetLabel( ConstLabel.LABEL.CL_登记号 ) );
			AjaxFormat( "&nbsp;<input type='text' size='10' name='bookbarcode' value='{0}' data-submit=\"13\">&nbsp;", BookBarcode );
			AjaxFormat( "<input type='button' name='varybooksubmit' value='" + ConstLabel.GetLabel( ConstLabel.LABEL.CL_继续 ) + "' size=10 onclick='javascript:SubmitAjaxForm(event,13)'>\n" );
			AjaxFormat( "</td>\n" );
			#endregion
		}

		/// <summary>
		/// Returns an empty string when everything fits on one page. Under 5 pages all are linked;
		/// otherwise a window of five starting two before the current page, e.g. index 6 of 20
		/// pages shows 5 to 9.
		/// </summary>
		public string WechatNavigator( string CacheKey, int Offset, int total, int pagelength )
		{
			if ( total <= pagelength )
			{
				return "";
			}

			int Mid = 0;

			// base 1
			int iTotalPage = (total + pagelength - 1) / pagelength;
			int iCurrentPage = Offset / pagelength;
			StringBuilder LinkString = new StringBuilder();

			LinkString.AppendFormat( "\t<div class=\"PageBox\">\n" );
			LinkString.AppendFormat( "\t\t<a href=\"{0}\">&laquo;</a>\n", AjaxCmdFirstPage( CacheKey ) );
			if ( iCurrentPage > 0 )
			{
				LinkString.AppendFormat( "\t\t\t<a href=\"{0}\">&lt;</a>\n", AjaxCmdPreviousPage( CacheKey, pagelength ) );
			}

			if ( iTotalPage < 5 )
			{
				for ( Mid = 0; Mid < iTotalPage; Mid++ )
				{
					string url = AjaxCmdPageNavigator( CacheKey, ( Mid ) * pagelength );
					if ( Mid == iCurrentPage )
					{
						LinkString.AppendFormat( "    <a class=\"on\" href=\"javascript:;\">{0}</a>\n", Mid + 1 );
					}
					else
					{
						LinkString.AppendFormat( "    <a href=\"{0};\">{1}</a>\n", AjaxCmdPageNavigator( CacheKey, ( Mid ) * pagelength ),
																					Mid + 1 );
					}
				}
			}
			else
			{
				Mid = iCurrentPage - 2;
				if ( Mid < 0 )
				{
					Mid = 0;
				}
				for ( int i = 0; i < 5 && Mid < iTotalPage; Mid++, i++ )
				{
					if ( Mid == iCurrentPage )
					{
						LinkString.AppendFormat( "    <a class=\"on\" href=\"javascript:;\">{0}</a>\n", Mid + 1 );
					}
					else
					{
						LinkString.AppendFormat( "    <a href=\"{0};\">{1}</a>\n",
												AjaxCmdPageNavigator( CacheKey, ( Mid ) * pagelength ), Mid + 1 );
					}
				}
			}
			if ( iTotalPage > 1 && iCurrentPage + 1 < iTotalPage )
			{
				LinkString.AppendFormat( "    <a href=\"{0};\">&gt;</a>\n", AjaxCmdNextPage( CacheKey, pagelength ) );
			}

			LinkString.AppendFormat( "\t\t<a href=\"{0};\">&raquo;</a>\n", AjaxCmdLastPage( CacheKey, iTotalPage, pagelength ) );

			// Writes FORMID.NAVIGATOR into CSLNPageState itself, so the jump form posting
			// pageNumber with CacheKey, pagelength and TotalPage uses that state in PageState.
			CSLNPageState.FormID = FORMID.NAVIGATOR;
			LinkString.AppendFormat( " <form id=\"id{0}\" method=\"post\" action=\"{1}\">\n", 85, PageState );
			LinkString.AppendFormat( "      <input type=\"hidden\" name=\"CacheKey\" id=\"CacheKey\" value=\"{0}\">\n", CacheKey );
			LinkString.AppendFormat( "      <input type=\"hidden\" name=\"pagelength\" id=\"pagelength\" value=\"{0}\">\n", pagelength );
			LinkString.AppendFormat( "      <input type=\"hidden\" name=\"TotalPage\" id=\"TotalPage\" value=\"{0}\">\n", iTotalPage );
			LinkString.AppendFormat( "\t\t<input type=\"text\" id=\"pageNumber\" name=\"pageNumber\" value=\"\" placeholder=\"页码\" />\n" );
			LinkString.AppendFormat( "\t\t<button type=\"button\" onclick=\"Javascript:SubmitAjaxForm(event, 0);\">跳转</button>\n" );
			LinkString.AppendFormat( " </form>\n" );
			LinkString.AppendFormat( "\t\t<span>共{0}页</span>\n", iTotalPage );
			LinkString.AppendFormat( "\t</div>\n" );

			return LinkString.ToString();
		}

		// base 0
		public string FormatNavigator( string CacheKey, int Offset, int total, int pagelength )
		{
			// A page length of 0 returns here, which also keeps the divisions below from dividing
			// by zero.
			if ( pagelength == 0 || total <= pagelength )
			{
				return "";
			}
			StringBuilder LinkString = new StringBuilder();
			LinkString.AppendFormat( "\t\t<div class=\"PageBox\" id=\"filePage\">\n" );

			int Mid = 0;

			// base 1
			int iTotalPage = (total + pagelength - 1) / pagelength;
			int iCurrentPage = Offset / pagelength;

			// 前一页，后一页，第一页的链接
			if ( iCurrentPage > 0 )
			{
				LinkString.AppendFormat( "\t\t\t<a href=\"{0}\">上一页</a>\n", AjaxCmdPreviousPage( CacheKey, pagelength ) );
			}
			LinkString.AppendFormat( "\t\t\t<a href=\"{0}\">首页</a>\n", AjaxCmdFirstPage( CacheKey ) );

			if ( iTotalPage < 5 )
			{
				for ( Mid = 0; Mid < iTotalPage; Mid++ )
				{
					string url = AjaxCmdPageNavigator( CacheKey, ( Mid ) * pagelength );
					if ( Mid == iCurrentPage )
					{
						LinkString.AppendFormat( "    <a class=\"on\" href=\"javascript:;\">{0}</a>\n", Mid + 1 );
					}
					else
					{
						LinkString.AppendFormat( "    <a href=\"{0};\">{1}</a>\n", AjaxCmdPageNavigator( CacheKey, ( Mid ) * pagelength ),
																					Mid + 1 );
					}
				}
			}
			else
			{
				Mid = iCurrentPage - 2;
				if ( Mid < 0 )
				{
					Mid = 0;
				}
				// The window runs from two before the current page up to four after it, e.g. index
				// 6 of 20 pages shows 5 to 11.
				for ( ; Mid < iCurrentPage + 5 && Mid < iTotalPage; Mid++ )
				{
					if ( Mid == iCurrentPage )
					{
						LinkString.AppendFormat( "    <a class=\"on\" href=\"javascript:;\">{0}</a>\n", Mid + 1 );
					}
					else
					{
						LinkString.AppendFormat( "    <a href=\"{0};\">{1}</a>\n",
												AjaxCmdPageNavigator( CacheKey, ( Mid ) * pagelength ), Mid + 1 );
					}
				}
			}
			// 前一页，后一页，第一页的链接
			if ( iTotalPage > 1 && iCurrentPage + 1 < iTotalPage )
			{
				LinkString.AppendFormat( "    <a href=\"{0};\">下一页</a>\n", AjaxCmdNextPage( CacheKey, pagelength ) );
			}

			LinkString.AppendFormat( "\t\t\t<a href=\"{0};\">尾页</a>\n", AjaxCmdLastPage( CacheKey, iTotalPage, pagelength ) );
			LinkString.AppendFormat( "\t\t\t<span>共{0}页</span>\n", iTotalPage );
			LinkString.AppendFormat( "\t\t</div>\n" );

			return LinkString.ToString();
		}

		// used for phone debug
		public void PrintDebugInfo( string fmt, params object[] val )
		{
		}

		/// <summary>
		/// Selection list inside the data-enter form; each item requests JobIDSelectEditem with its
		/// id.
		/// </summary>
		public void FormatItemSelection( string Title, List<NameIDPair> theList, int width )
		{
			SetupPopupDataEnter();
			FormStart( "frmDataEnter", AJAXJOB.DATAENTER );
			FormatHiddenField( "SelectedID", 48 );
			if ( width > 0 )
			{
				AjaxFormat( "<div class=\"DataEnterHeader divW{0}\">\n", width );
			}
			else
			{
				AjaxFormat( "<div class=\"DataEnterHeader\">\n" );
			}
			AjaxFormat( "<span>{0}</span>\n", Title );
			AjaxFormat( "<ul>\n" );

			if ( width > 0 )
			{
				AjaxFormat( "<div class=\"DataEnter-ItemSelection divW{0}\">\n", width );
			}
			else
			{
				AjaxFormat( "<div class=\"DataEnter-ItemSelection\">\n" );
			}
			AjaxFormat( "<ul id=\"SelectionList\">\n" );

			foreach ( NameIDPair row in theList )
			{
				AjaxFormat( "<li class=\"listbody\" onclick=\"{0}\">", AjaxCmdUser( AJAXJOB.JobIDSelectEditem, row.m_ID ) );
				AjaxFormat( row.m_Name );
				AjaxFormat( "</li>\n" );
			}
			AjaxFormat( "</ul>\n" );
			AjaxFormat( "</div>\n" );
			FormEnd();
		}

		/// <summary>
		/// A RecordID or m_RecordID property is looked up once by reflection; when found, rows with
		/// id 0 are skipped and the rest call AjaxSelected with their id, otherwise rows are plain
		/// items.
		/// </summary>
		public void FormatDataEnterSelection<T>( string Title,
												string TargetKey,
												string Refname,
												List<T> theList,
												GenericCallBack callback,
												ListItemCallBack<T> rowBuilder )
		{
			SetupPopupDataEnter();
			FormStart( "frmDataEnter", AJAXJOB.DATAENTER );
			FormatHiddenField( "SelectedID", 48 );
			if ( callback != null )
			{
				callback();
			}
			AjaxFormat( "<div class=\"DataEnterHeader\">\n" );
			AjaxFormat( "<span>{0}</span>\n", Title );
			AjaxFormat( "<ul>\n" );

			Type TLocal = typeof( T );
			PropertyInfo PropertyRecordID = TLocal.GetProperty( "RecordID" );
			if ( PropertyRecordID == null )
			{
				PropertyRecordID = TLocal.GetProperty( "m_RecordID" );
			}

			AjaxFormat( "<li class=\"listheader\">" );
			// rowBuilder is first called with default(T) to write the header row, so it must
			// handle null when T is a reference type.
			rowBuilder( default( T ) );
			AjaxFormat( "</li>\n" );
			AjaxFormat( "<li>" );
			AjaxFormat( "<input class=\"GeneralInput\" type=\"text\" id=\"SelectionFilter\" value=\"\" oninput=\"DataEnterSelectionFilter(event);\" >\n" );
			AjaxFormat( "</li>\n" );
			AjaxFormat( "</ul>\n" );
			AjaxFormat( "</div>\n" );

			AjaxFormat( "<div class=\"DataEnterSelection\">\n" );
			AjaxFormat( "<ul id=\"SelectionList\">\n" );
			foreach ( T objRow in theList )
			{
				if ( PropertyRecordID != null )
				{
					int RowObjRecordID = Utils.GetObjectIntegerValue( PropertyRecordID.GetValue( objRow, null ) );
					if ( RowObjRecordID == 0 )
					{
						continue;
					}
					AjaxFormat( "<li class=\"listbody\" onclick=\"AjaxSelected({0})\">", RowObjRecordID );
				}
				else
				{
					AjaxFormat( "<li>" );
				}
				rowBuilder( objRow );
				AjaxFormat( "</li>\n" );
			}
			AjaxFormat( "</ul>\n" );
			AjaxFormat( "</div>\n" );
			FormEnd();
			CleanAndSetFocus( "SelectionFilter" );
		}

		/// <summary>
		/// Unlike FormatDataEnterSelection, rowBuilder writes whole rows here, no li wrapper is
		/// added and no row is skipped. A searchable list queues ENTERFILTER with filter id,
		/// source, input and flags joined by '|'.
		/// </summary>
		public void FormatDataSelection<T>(		string Title,
			string SourceName,
			string InputName,
			bool searchable,
			bool addnew,
			string OptionFlags,
			int Width,
			int Height,
			string Refname,
			List<T> theList,
			BuilderCallBack callback,
			ListItemCallBack<T> rowBuilder )
		{
			SetupPopupDataEnter();
			FormStart( "frmDataEnter", AJAXJOB.DATAENTER );
			FormatHiddenField( "SelectedID", 48 );
			FormatHiddenField( "SourceName", SourceName );
			FormatHiddenField( "InputName", InputName );
			FormatHiddenField( "OptionFlags", OptionFlags );
			if ( callback != null )
			{
				// callback runs twice: with "Form" inside the form before the header, and with
				// "Filter" inside the header after the title.
				callback( "Form" );
			}

			AjaxFormat( "<div class=\"DataEnterHeader divW{0}\">\n", Width );

			AjaxFormat( "<span>{0}</span>\n", Title );
			if ( callback != null )
			{
				callback( "Filter" );
			}
			if ( searchable )
			{
				AjaxFormat( "<input class=\"GeneralInput\" type=\"text\" id=\"SelectionFilter\" value=\"\">\n" );
				FormatAjaxCmd( "ENTERFILTER", "SelectionFilter|" + SourceName + "|" + InputName + "|" + OptionFlags );
			}

			AjaxFormat( "</div>\n" );

			if ( Height > 0 )
			{
				AjaxFormat( "<div class=\"DataEnterSelection divH{0}\">\n", Height );
			}
			else
			{
				AjaxFormat( "<div class=\"DataEnterSelection\">\n" );
			}
			AjaxFormat( "<ul id=\"SelectionList\" class=\"divW{0}\">\n", Width );

			AjaxFormat( "<li class=\"listheader\">" );
			rowBuilder( default( T ) );
			AjaxFormat( "</li>\n" );
			foreach ( T row in theList )
			{
				rowBuilder( row );
			}

			AjaxFormat( "</ul>\n" );
			if ( addnew )
			{
				CommandButton( "增加", AJAXJOB.SELECTIONADDNEW );
			}
			AjaxFormat( "</div>\n" );
			FormEnd();
			CleanAndSetFocus( "SelectionFilter" );
		}

		/// <summary>
		/// FormStart turns EditMode on; the saved value is put back at the end so the search box
		/// leaves edit mode as it found it. The previous search term is attribute-encoded into the
		/// input.
		/// </summary>
		public void FormatSearchDialog( string Title )
		{
			bool EditMode = WebPage.IsEditMode();
			AjaxFormat( "<div class=\"SearchDialog\">" );
			FormStart( "FrmSearch", AJAXJOB.JobIDSearch );
			AjaxFormat( "{0}: <input type='text' size='30' name='searchterm' id='searchterm' value='{1}' data-submit=\"118\">",
						Title, HttpUtility.HtmlAttributeEncode( WebPage.QueryRS.ItemString( "searchterm" ) ) );
			FormatButton( ConstLabel.GetLabel( ConstLabel.LABEL.CL_查询 ), "Javascript:SubmitAjaxForm(event, 118);" );
			FormEnd();
			AjaxFormat( "</div>\n" );

			CleanAndSetFocus( "searchterm" );
			WebPage.EditMode = EditMode;
		}

		public void FormatCenterMessage( string Message )
		{
			AjaxFormat( "<div class=\"CenterMessage\">" );
			AjaxFormat( "   <p>{0}</p>\n", Message );
			AjaxFormat( "</div>\n" );
		}
		public string BuildSubmitButton( string text, string classname, int submitid )
		{
			return string.Format( "<button type=\"button\" class=\"{0}\" onclick=\"javascript:SubmitAjaxForm(event, {1})\">{2}</button>", classname, submitid, text );
		}

		public string BuildButton( string txt, PageAttribute tempPageId )
		{
			return string.Format( "<button type=\"button\" class=\"button-normal\" onclick=\"{0}\">{1}</button>\n", AjaxRequest( tempPageId ), txt );
		}

		public void FormatSubmitButton( string text )
		{
			AjaxFormat( "<button type=\"button\" class=\"button-normal\" onclick=\"javascript:SubmitAjaxForm(event, 0)\">{0}</button>", text );
		}

		public void FormatSaveButton()
		{
			AjaxFormat( "<button type=\"button\" class=\"button-normal\" onclick=\"javascript:SubmitAjaxForm(event, 0)\">保存</button>" );
		}

		public void FormatSaveButton( string formname )
		{
			AjaxFormat( "<button type=\"button\" class=\"button-normal\" onclick=\"javascript:AjaxSubmission('#{0}', 0);\">保存</button>",
						formname );
		}

		/// <summary>
		/// html goes in unencoded inside the autoBottom div, then SetAutoBottom is queued.
		/// </summary>
		public void FormatAutoBottomContent( string className, string html )
		{
			if ( string.IsNullOrEmpty( className ) )
			{
				AjaxFormat( "<div class=\"autoBottom\">" );
			}
			else
			{
				AjaxFormat( "<div class=\"{0} autoBottom\">", className );
			}
			AjaxFormat( html );
			AjaxFormat( "</div>\n" );
			FormatAjaxCommand( "SetAutoBottom" );
		}

		// 统一翻页格式
		public void BuildNavigatorBar( ConstLabel.LABEL idx, int nCount, bool bnext, string CacheKey )
		{
			// Label 0 means no title; otherwise the label is formatted with the item count.
			string Title = null;

			if ( idx != 0 )
			{
				Title = ConstLabel.GetLabel( idx, nCount.ToString() );
			}
			BuildNavigatorBar( Title, nCount, bnext, CacheKey );
		}

		/// <summary>
		/// Offset and page length come from WebPage. Under 20 pages every page is listed; otherwise
		/// the window runs from four before to four after the current page, with sparse jumps as in
		/// HomePageNavigator. bnext adds the &lt;&lt;&lt; and &gt;&gt;&gt; links. e.g. 100 items of
		/// 20 at offset 40 give 5 pages with page 3 as plain text.
		/// </summary>
		public void BuildNavigatorBar( string Title, int nCount, bool bnext, string CacheKey )
		{
			int Offset = WebPage.Offset;
			int pagelength = WebPage.PageLength;

			if ( string.IsNullOrEmpty( CacheKey ) )
			{
				AjaxFormat( "<div class=\"NavigatorBar\" id=\"NavigatorBar\">\n" );
			}
			else
			{
				AjaxFormat( "<div class=\"NavigatorBar\" id=\"NavigatorBar\" data-CacheKey=\"{0}\">\n", CacheKey );
			}
			if ( !string.IsNullOrEmpty( Title ) )
			{
				AjaxFormat( Title );
			}
			if ( nCount > pagelength )
			{
				if ( !string.IsNullOrEmpty( Title ) )
				{
					AjaxFormat( "," );
					AjaxFormat( ConstLabel.GetLabel( ConstLabel.LABEL.CL_查询结果页码 ) );
				}

				int Mid = 0;

				// base 1
				int iTotalPage = (nCount + pagelength - 1) / pagelength;
				int iCurrentPage = Offset / pagelength;

				// 前一页，后一页，第一页的链接
				if ( bnext && iCurrentPage > 0 )
				{
					string url = AjaxCmdPageNavigator( CacheKey, ( iCurrentPage - 1 ) * pagelength );
					AjaxFormat( "<a href=\"{0}\">&lt;&lt;&lt;</a>", url );
				}

				if ( iTotalPage < 20 )
				{
					for ( Mid = 0; Mid < iTotalPage; Mid++ )
					{
						BuildPageLink( CacheKey, iCurrentPage, Mid, pagelength );
					}
				}
				else
				{
					// Same step rule as HomePageNavigator: (current-5)/5 before and
					// (pages-current-5)/5 after, raised to 3 when 1 or 2.
					int itt1 = ( iCurrentPage - 5 ) / 5;
					if ( itt1 > 0 && itt1 < 3 )
					{
						itt1 = 3;
					}
					int itt2 = ( iTotalPage - iCurrentPage - 5 ) / 5;
					if ( itt2 > 0 && itt2 < 3 )
					{
						itt2 = 3;
					}

					if ( itt1 > 0 )
					{
						for ( Mid = 0; Mid + itt1 < iCurrentPage - 5; Mid += itt1 )
						{
							BuildPageLink( CacheKey, iCurrentPage, Mid, pagelength );
						}
						AjaxFormat( "&nbsp;..&nbsp;" );
					}

					Mid = iCurrentPage - 4;
					if( Mid < 0 )
					{
						Mid = 0;
					}
					for ( ; Mid < iCurrentPage + 5 && Mid < iTotalPage; Mid++ )
					{
						BuildPageLink( CacheKey, iCurrentPage, Mid, pagelength );
					}
					Mid += itt2;
					if ( itt2 > 0 )
					{
						AjaxFormat( "&nbsp;..&nbsp;" );
						for ( ; Mid < iTotalPage; Mid += itt2 )
						{
							BuildPageLink( CacheKey, iCurrentPage, Mid, pagelength );
						}
					}
				}

				if ( bnext && iTotalPage > 1 && iCurrentPage + 1 < iTotalPage )
				{
					string url = AjaxCmdPageNavigator( CacheKey, ( iCurrentPage + 1 ) * pagelength );
					AjaxFormat( "<a href=\"{0}\">&gt;&gt;&gt;</a>", url );
				}
			}

			AjaxFormat( "\n\n</div><br>\n\n" );
		}

		/// <summary>
		/// The current page is written as plain text and every other page as a link, both numbered
		/// from 1.
		/// </summary>
		private void BuildPageLink( string CacheKey, int CurrentPage, int PageCnt, int pagelength )
		{
			if ( CurrentPage == PageCnt )
			{
				AjaxFormat( ( PageCnt + 1 ).ToString() );
			}
			else
			{
				string url = AjaxCmdPageNavigator( CacheKey, ( PageCnt ) * pagelength );
				AjaxFormat( "<a href=\"{0}\">{1}</a>\n", url, ( PageCnt + 1 ).ToString() );
			}
		}

		/// <summary>
		/// Text before the first '-' of TabName, e.g. "tab2-15" gives "tab2"; a name without '-'
		/// gives null.
		/// </summary>
		public string GetCurrentTabDialogTabID()
		{
			string[] keys = m_PageFlags.TabName.Split( new char[] { '-' } );
			if ( keys.Length > 1 )
			{
				return keys[ 0 ];
			}
			return null;
		}

		// frmDigitalViewer
		public void SetDigitalViewer( string pageid, int widrh, int height )
		{
			FormatAjaxCmd( "SetDigitalViewer", "{0}|{1}|{2}", pageid, widrh, height );
		}

		/// <summary>
		/// Uses the Title property, the history title or executed label, as the header. The query
		/// input submits id 87, and an empty BookSearchResults div follows the form.
		/// </summary>
		public void OpenBookSearch( string text )
		{
			SetupPopupDataEnter();
			HolderType = CONTENTHOLDER.INPUTDIALOG;
			AjaxFormat( "<div class=\"dvBookSearch divW520\">\n" );
			FormStart( AJAXJOB.DATAENTER, FORMID.BOOKSEARCH );
			AjaxFormat( "<div class=\"UserData divW520\">\n" );
			if ( !string.IsNullOrEmpty( Title ) )
			{
				AjaxFormat( "<p class=\"dialogheader\" >{0}</p>\n", Title );
			}
			AjaxFormat( "<input class=\"input40\" name=\"query\" id=\"query\" type=\"text\" value=\"{0}\" data-submit=\"87\">\n", text );
			FormatButton( "查询", "javascript:SubmitAjaxForm(event, 87)" );
			AjaxFormat( "</div>\n" );
			FormEnd();
			AjaxFormat( "<div class=\"BookSearchResults\" id=\"BookSearchResults\">\n" );
			AjaxFormat( "</div>\n" );
			AjaxFormat( "</div>\n" );
			CleanAndSetFocus( "UserData" );
		}

		/// <summary>
		/// List-view state for the active doc type with record 0; one doc type maps to a fixed
		/// function index and every other one is looked up by its enum name.
		/// </summary>
		public PageAttribute GetGobackObjectID()
		{
			int funcidx;
			// 用于生成Goback所用PageGUID的动作代码
			if ( m_PageFlags.ActiveDocType == DOCTYPE.微信待办事宜 )
			{
				funcidx = AjaxFunction.微信办公;
			}
			else
			{
				funcidx = AjaxFunction.Buildins.GetFunctionIndex( m_PageFlags.ActiveDocType.ToString() );
			}
			return CSLNPageState.BuildObjectID( funcidx, AJAXJOB.JobIDListView, m_PageFlags.ActiveDocType, 0 );
		}

		/// <summary>
		/// The content type comes from parsing PageID. MP3 writes a player layout and queues
		/// PLAYSOUNDFILE with the page id; MP4, AVI and SWF embed a DownloadData.aspx link for the
		/// page id. Other types write nothing but still switch the holder.
		/// </summary>
		public void FormatPlayMeida( string PageID, string Holder )
		{
			PageAttribute tempPageId = new PageAttribute( PageID );
			SetupSubcontent( Holder );

			// 根据文件类型，来进行媒体回放显示...
			if ( tempPageId.ContentType == CONTENTTYPE.MP3 )
			{
				AjaxFormat( "<audio id=\"NotifySound\" src=\"\" controls=\"controls\"  autoplay=\"autoplay\" hidden=\"true\" style=\"display:none\" ></audio>" );
				AjaxFormat( "<div class=\"grid-music-container f-usn\">\n" );
				AjaxFormat( "    <div class=\"m-music-play-wrap\">\n" );
				AjaxFormat( "        <div class=\"u-cover\"></div>\n" );
				AjaxFormat( "        <div class=\"m-now-info\">\n" );
				AjaxFormat( "            <h1 class=\"u-music-title\"><strong> </strong><small> </small></h1>\n" );
				AjaxFormat( "            <div class=\"m-now-controls\">\n" );
				AjaxFormat( "                <div class=\"u-control u-process\">\n" );
				AjaxFormat( "                    <span class=\"buffer-process\"></span>\n" );
				AjaxFormat( "                    <span class=\"current-process\"></span>\n" );
				AjaxFormat( "                </div>\n" );
				AjaxFormat( "                <div class=\"u-control u-time\">00:00/00:00</div>\n" );
				AjaxFormat( "                <div class=\"u-control u-volume\">\n" );
				AjaxFormat( "                    <div class=\"volume-process\" data-volume=\"0.50\">\n" );
				AjaxFormat( "                        <span class=\"volume-current\"></span>\n" );
				AjaxFormat( "                        <span class=\"volume-bar\"></span>\n" );
				AjaxFormat( "                        <span class=\"volume-event\"></span>\n" );
				AjaxFormat( "                    </div>\n" );
				AjaxFormat( "                    <a class=\"volume-control\"></a>\n" );
				AjaxFormat( "                </div>\n" );
				AjaxFormat( "            </div>\n" );
				AjaxFormat( "            <div class=\"m-play-controls\">\n" );
				AjaxFormat( "                <a class=\"u-play-btn prev\" title=\"上一曲\"></a>\n" );
				AjaxFormat( "                <a class=\"u-play-btn ctrl-play play\" title=\"暂停\"></a>\n" );
				AjaxFormat( "                <a class=\"u-play-btn next\" title=\"下一曲\"></a>\n" );
				AjaxFormat( "                <a class=\"u-play-btn mode mode-list current\" title=\"列表循环\"></a>\n" );
				AjaxFormat( "                <a class=\"u-play-btn mode mode-random\" title=\"随机播放\"></a>\n" );
				AjaxFormat( "                <a class=\"u-play-btn mode mode-single\" title=\"单曲循环\"></a>\n" );
				AjaxFormat( "            </div>\n" );
				AjaxFormat( "        </div>\n" );
				AjaxFormat( "    </div>\n" );
				AjaxFormat( "    <div class=\"f-cb\">&nbsp;</div>\n" );
				AjaxFormat( "    <div class=\"m-music-list-wrap\"></div>\n" );
				AjaxFormat( "</div>\n" );
				FormatAjaxCmd( "PLAYSOUNDFILE", PageID );

			}
			else if ( tempPageId.ContentType == CONTENTTYPE.MP4 )
			{
				string vediofile = CurrentPath() + "DownloadData.aspx?job=docsFile&PageID=" + PageID;
				// On a development site the MP4 source is replaced by a fixed local test file.
				if ( Utils.IsDevelopmentSite )
				{
					vediofile = @"http://localhost/MarcXML/Data/temp/csln.mp4";
				}

				AjaxFormat( "<video width=\"900\" height=\"600\" controls=\"autoplay\" >\n" );
				AjaxFormat( "<source src=\"{0}\" type=\"video/mp4\"></source>\n", vediofile );
				AjaxFormat( "</video>\n" );
			}
			else if ( tempPageId.ContentType == CONTENTTYPE.AVI )
			{

				string vediofile = CurrentPath() + "DownloadData.aspx?job=docsFile&PageID=" + PageID;
				AjaxFormat( "<object id=\"video\" width=\"640\" height=\"480\" border=\"0\" classid=\"clsid:CFCDAA03-8BE4-11cf-B84B-0020AFBBCCFA\">\n" );
				AjaxFormat( "<param name=\"ShowDisplay\" value=\"0\">\n" );
				AjaxFormat( "<param name=\"ShowControls\" value=\"1\">\n" );
				AjaxFormat( "<param name=\"AutoStart\" value=\"1\">\n" );
				AjaxFormat( "<param name=\"AutoRewind\" value=\"0\">\n" );
				AjaxFormat( "<param name=\"PlayCount\" value=\"0\">\n" );
				AjaxFormat( "<param name=\"Appearance value=\"0 value=\"\"\">\n" );
				AjaxFormat( "<param name=\"BorderStyle value=\"0 value=\"\"\">\n" );
				AjaxFormat( "<param name=\"MovieWindowHeight\" value=\"480\">\n" );
				AjaxFormat( "<param name=\"MovieWindowWidth\" value=\"640\">\n" );
				AjaxFormat( "<param name=\"FileName\" value=\"{0}\">\n", vediofile );
				AjaxFormat( "<embed width=\"640\" height=\"480\" border=\"0\" showdisplay=\"0\" showcontrols=\"1\" autostart=\"1\" autorewind=\"0\" playcount=\"0\" moviewindowheight=\"480\" moviewindowwidth=\"640\" filename=\"{0}\" src=\"{0}\">\n", vediofile );
				AjaxFormat( "</embed>\n" );
				AjaxFormat( "</object>\n" );

			}
			else if ( tempPageId.ContentType == CONTENTTYPE.SWF )
			{
				string vediofile = CurrentPath() + "DownloadData.aspx?job=docsFile&PageID=" + PageID;
				AjaxFormat( "<div id=\"videobox1\">\n" );
				AjaxFormat( "<embed id=\"videobox\" src=\"{0}\" allowFullScreen=\"true\" quality=\"high\" width=\"900\" height=\"600\" align=\"middle\" allowScriptAccess=\"always\" type=\"application/x-shockwave-flash\"></embed>\r\n", vediofile );
				AjaxFormat( "<div class=\"playcontrol\">\n" );
				AjaxFormat( "<button id=\"playpauseBtn\" onclick=\"videoPlayPause(this, 'videobox');\">暂停</button>\n" );
				AjaxFormat( "<button id=\"fullScreenBtn\" onclick=\"videoFullScreen(this, 'videobox');\">全屏</button>\n" );
				AjaxFormat( "</div>\n" );
				AjaxFormat( "</div>\n" );
			}
		}

		// 用于传态值候选形成
		public void FormatDataPairListBox( string name, List<DataPair> ObjList, string selected, bool includeAll, bool AutoPostBack )
		{
			// Option values are Key-Value, e.g. key 3 and value Red give 3-Red, while selection
			// compares selected with Key alone. includeAll adds an empty option valued 0, selected
			// when selected is empty.
			AjaxFormat( "<select name='{0}' id='{0}'", name );
			if ( AutoPostBack )
			{
				AjaxFormat( "onChange=\"javascript:PostBack(event, 488);\"" );
			}
			AjaxFormat( ">" );

			if ( includeAll )
			{
				AjaxFormat( "<option value='0'{0}></option>\n", string.IsNullOrEmpty( selected ) ? " selected" : "" );
			}

			foreach ( DataPair objDataPair in ObjList )
			{
				AjaxFormat( "<option value='{0}'{1}>{2}</option>\n", objDataPair.Key + "-" + objDataPair.Value, 
						selected == objDataPair.Key ? " selected" : "", objDataPair.Value );
			}
			AjaxFormat( "</select>\n" );
		}

		/// <summary>
		/// A null result from rowBuilder skips that row; includeAll, when non-empty, labels the
		/// option valued 0.
		/// </summary>
		public void FormatObjectListBox<T>( string name, List<T> ObjList, string selected, string includeAll, bool AutoPostBack, GetDataPairCallBack<T> rowBuilder )
		{
			AjaxFormat( "<select name='{0}' id='{0}'", name );
			if ( AutoPostBack )
			{
				AjaxFormat( "onChange=\"javascript:PostBack(event, 488);\"" );
			}
			AjaxFormat( ">" );

			if ( !string.IsNullOrEmpty( includeAll ) )
			{
				AjaxFormat( "<option value='0'{0}>{1}</option>\n", string.IsNullOrEmpty( selected ) ? " selected" : "", includeAll );
			}

			foreach ( T row in ObjList )
			{
				DataPair objDataPair = rowBuilder( row );
				if ( objDataPair != null )
				{
					AjaxFormat( "<option value='{0}'{1}>{2}</option>\n", objDataPair.Key, selected == objDataPair.Key ? " selected" : "", objDataPair.Value );
				}
			}
			AjaxFormat( "</select>\n" );
		}

		/// <summary>
		/// Rows get ids listid_recordid, e.g. L_5, and rows with id 0 are skipped; the ul carries
		/// the state GUID and flags, and SetupListSelection is queued for listid.
		/// </summary>
		public void FormatListSelectionBox<T>( string listid, int Width, int Height, List<T> ObjList, PageAttribute tempPageId, string selected, ListItemCallBack<T> rowBuilder )
		{
			if ( Height > 0 )
			{
				AjaxFormat( "<div class=\"ListItemSelection divH{0}\">\n", Height );
			}
			else
			{
				AjaxFormat( "<div class=\"ListItemSelection\">\n" );
			}

			AjaxFormat( "<ul id=\"{0}\" class=\"divW{1}\" data-state=\"{2}\" data-flags=\"{3}\">\n", listid, Width, tempPageId.PageGUID, HttpUtility.HtmlAttributeEncode( PageFlags ) );
			AjaxFormat( "<li class=\"listheader\">" );
			rowBuilder( default( T ) );
			AjaxFormat( "</li>\n" );

			Type TLocal = typeof( T );
			PropertyInfo PropertyRecordID = TLocal.GetProperty( "RecordID" );
			if ( PropertyRecordID == null )
			{
				PropertyRecordID = TLocal.GetProperty( "m_RecordID" );
			}
			foreach ( T row in ObjList )
			{
				if ( PropertyRecordID != null )
				{
					int objRecordID = Utils.GetObjectIntegerValue( PropertyRecordID.GetValue( row, null ) );
					if ( objRecordID == 0 )
					{
						continue;
					}
					AjaxFormat( "<li id=\"{0}_{1}\">", listid, objRecordID );
				}
				else
				{
					AjaxFormat( "<li>" );
				}

				rowBuilder( row );
				AjaxFormat( "</li>\n" );
			}
			AjaxFormat( "</ul>\n" );
			AjaxFormat( "</div>\n" );
			SetupListSelection( listid );
		}

		//---------------------------------------------------------------
		public void SetUnhistoryed()
		{
			HistoryData = null;
		}

		// mixins

		public void Append( StringBuilder LinkString )
		{
			// These mixins write to ContentData directly, the same as AjaxFormat.
			ContentData.Append( LinkString );
		}

		public void Append( char c )
		{
			ContentData.Append( c );
		}

		public void Append( string text )
		{
			ContentData.Append( text );
		}

		public void AppendFormat( string format, params object[] args )
		{
			ContentData.AppendFormat( format, args );
		}
	}
}
