/*
 * Holds the state of one background job and runs it on a worker thread. StartProcesing hands
 * UntilityStart to BGProcessThread.StartProcessThread. UntilityStart runs the virtual
 * CustomProcesingStart and passes any exception to DumpError. It then always ends in
 * UntilityCleanup, which marks the job completed, drops the thread reference, stamps the end time
 * and writes the run log. A job counts as running only while m_ProcessThread is non-null, and a
 * completed job needs Reset before the tracker overload starts it again. TreeObjectNode is a
 * separate small tree node whose child list is created on first use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Reflection;
using System.Reflection.Emit;
using System.Web;
using System.Diagnostics;


namespace MelraBex
{
    /// <summary>
    /// A tree node that carries display text, an id and a URL; m_ChildrenObject stays null until
    /// the first AddChild.
    /// </summary>
    public class TreeObjectNode
    {
        public String m_Text;           
        public String m_URLString;
        public String m_NodeID;         

        public List<TreeObjectNode> m_ChildrenObject;

        public TreeObjectNode(String t, String id,String url)
        {
            m_Text = t;
            m_NodeID = id;
            m_URLString = url;
        }

        /// <summary>
        /// Returns "1" for every node, whatever its place in the tree.
        /// </summary>
        public String ParentID
        {
            get
            {
                return "1";
            }
        }

        public int ChildCount
        {
            get
            {
                if (m_ChildrenObject == null)
                    return 0;
                return m_ChildrenObject.Count;
            }
        }

        /// <summary>
        /// Creates the child list on first use, appends the new node and returns it so the caller
        /// can add children beneath it.
        /// </summary>
        public TreeObjectNode AddChild(String t, String id,String url)
        {
            if (m_ChildrenObject == null)
            {
                m_ChildrenObject = new List<TreeObjectNode>();
            }

            TreeObjectNode item = new TreeObjectNode(t, id, url);
            m_ChildrenObject.Add(item);
            return item;
        }
    }


    public class UntilityBase
    {
        public long m_Signature;
        public int m_UserID;                    //since untility will run in backgroud
        public int m_ProcessQueueCurrentRecord;     //if racord selection set for content query, this will help for move next

        public long m_TotalSourceSize;           //could be use for solution that must know total process record 
        public long m_ProcesedSize;          //for multiple process interface, total source size and total processed  

        public bool m_Completed;                //process completed
        public bool m_StatusNotified;
        public bool m_OverWriteExisting = false;
        public int m_ErrorCount;
        public int m_ProcessTotal;
        public int m_StopTotal;
        public int m_ProcessCount;
        public int m_LineCount;
        public int m_UpdateCount;
        public int m_SelectedRecordID;
        public int m_ProcessRecordID = 0;
        public int m_ScanRecordID = 0;
        public int m_InstanceID = 0;

        public DateTime m_StartTime;
        public DateTime m_EndTime;
        public bool m_ProcessStop = false;

        public String m_InputFilename;
        public String m_OutputFilename;
        public DateTime m_ScanDateTime;
        public String m_Parameters;

        public String m_JobName;

        public String m_ProgressMessage;
        public int m_RecordsSkip;
        public bool m_ManualExecuting;
        public bool m_Styleless;
        public int m_CurrentTopicId;
        public int m_CurrentFunctionIndex;

        public StringBuilder m_ErrorMsgBuilder = null;      //keep error message for later retrive and reset

        public ProcessHandle m_ProcessHandle;

        /// <summary>
        /// Non-null from launch until UntilityCleanup runs; IsRunning and IsStoped read nothing
        /// else.
        /// </summary>
        protected BGProcessThread m_ProcessThread = null;   //background process thread

        private FormDataList m_ParameterList;
        public string m_Description = "";
        public UntilityBase()
        {
            m_StartTime = DateTime.Now;
            m_ParameterList = new FormDataList();
            m_ProcessHandle = new ProcessHandle((WebPageLib)null);
            m_Signature = DateTime.Now.Ticks;

            m_ErrorMsgBuilder = new StringBuilder();
        }

        public bool IsCompleted
        {
            get
            {
                return m_Completed;
            }
        }

        public FormDataList ParameterList { get { return m_ParameterList; } }
        public void SetConnectionString(String txt)
        {
            m_ProcessHandle.SetConnectionString(txt);
        }

        public void StartProcesing()
        {
            StartProcesing(new ProcessTracker("Untility",false));
        }

        public void StartProcesing(ProcessTracker Tracker)
        {
            // A job that is already running or already finished is not launched again; once
            // finished, it needs Reset before this overload will run it once more.
            if (IsRunning())
                return;
            if (IsCompleted)
                return;
            m_ProcessThread = BGProcessThread.StartProcessThread(0, Tracker, UntilityStart);
            // The thread may finish and run UntilityCleanup before the assignment above completes,
            // which would put a reference back; clearing it here keeps IsRunning from reporting a
            // job that has ended.
            if (m_Completed)
                m_ProcessThread = null;
        }

        public void StartProcesing(BGProcessThread.ThreadStartMethod threadDelegate)
        {
            StartProcesing(threadDelegate, new ProcessTracker("Untility", false));
        }

        /// <summary>
        /// Runs the given delegate instead of UntilityStart and checks only for an existing thread,
        /// not m_Completed, so clearing m_ProcessThread afterwards is up to that delegate, for
        /// example by calling UntilityCleanup.
        /// </summary>
        public void StartProcesing(BGProcessThread.ThreadStartMethod threadDelegate, ProcessTracker Tracker)
        {
            if (m_ProcessThread == null)
            {
                m_ProcessThread = BGProcessThread.StartProcessThread(0, Tracker, threadDelegate);
            }
        }

        public virtual ProcessHandle GetDefaultProcessHandle()
        {
            return m_ProcessHandle;
        }

        public virtual string GetDescription()
        {
            return m_Description;
        }

        public void DumpError(Exception ex)
        {
            // Frame 1 of the new stack trace is the method that called DumpError, so the error is
            // logged against the caller and not against this helper.
            StackTrace stackTrace = new StackTrace();
            MethodBase method = stackTrace.GetFrame(1).GetMethod();
            DataProcessorsBase.DumpError(ex, method, GetDefaultProcessHandle());
        }

        public void DumpError(Exception ex, String ErrorText)
        {
            StackTrace stackTrace = new StackTrace();
            MethodBase method = stackTrace.GetFrame(1).GetMethod();
            DataProcessorsBase.DumpError(ex, method, GetDefaultProcessHandle(), ErrorText);
        }

        public void DumpError(Exception ex, String fmt,params object[] val)
        {
            StackTrace stackTrace = new StackTrace();
            MethodBase method = stackTrace.GetFrame(1).GetMethod();
            DataProcessorsBase.DumpError(ex, method, GetDefaultProcessHandle(),String.Format(fmt,val));
        }

        public virtual void CustomProcesingStart()
        {

        }

        public virtual void SaveProcessLog(int totalseconds, String message)
        {
            RuntimeInfoWriter.RuntimeReport(message);
        }

        public virtual void GenerateProcessLog()
        {
            if (string.IsNullOrEmpty(m_Description))
            {
                return;
            }
            TimeSpan ts = m_EndTime - m_StartTime;         

            // The span shown here is measured up to now by GetTimeSpanDisplay, while
            // SaveProcessLog gets ts from the m_EndTime that UntilityCleanup set just before this
            // call.
            RuntimeInfoWriter.RuntimeReport("{0} Processed Total={1}, TimeSpan={2}", m_Description, m_ProcessCount, GetTimeSpanDisplay());

            SaveProcessLog((int)ts.TotalSeconds,
                string.Format("Untility Processed for {0},  ProcessCount={1}, Total Time Span ={2} ",
                GetDescription(),
                m_ProcessCount.ToString(),
                ts.ToString()));
        }

        /// <summary>
        /// Runs from UntilityStart's finally block, so it follows both a normal end and an
        /// exception.
        /// </summary>
        public virtual void UntilityCleanup()
        {
            m_Completed = true;
            m_ProcessThread = null;
            m_StatusNotified = false;
            m_EndTime = DateTime.Now;
            GenerateProcessLog();

        }

        /// <summary>
        /// The tracker argument is not used; an exception from the job is logged instead of
        /// escaping the worker thread.
        /// </summary>
        public void UntilityStart(ProcessTracker Tracker)
        {
            try
            {
                CustomProcesingStart();
            }
            catch (Exception ex)
            {
                DumpError(ex);
            }
            finally
            {
                UntilityCleanup();
            }
        }

        /// <summary>
        /// Clears counters and flags and restarts the clock; m_TotalSourceSize, m_ProcesedSize,
        /// m_UpdateCount, m_EndTime and the error text are left as they were.
        /// </summary>
        public virtual void Reset()
        {
            m_JobName = null;
            m_StartTime = DateTime.Now;

            m_Completed = false;
            m_ProcessStop = false;
            m_ErrorCount = 0;
            m_ProcessTotal = 0;
            m_StopTotal = 0;
            m_ProcessCount = 0;
            m_LineCount = 0;
            m_ProcessRecordID = 0;
            m_ScanRecordID = 0;
            m_InstanceID = 0;
        }

        public bool IsStoped()
        {
            if (m_ProcessThread == null)
                return true;
            return false;
        }

        public bool IsRunning()
        {
            if (m_ProcessThread != null)
                return true;
            return false;
        }

        /// <summary>
        /// Size-based progress is used when a source size is known, and record counts otherwise.
        /// Example: 250 of 1000 gives 25, and with no size, 3 of 12 records also gives 25. Integer
        /// division truncates, and no totals gives 0.
        /// </summary>
        public int GetProcesedPercentage()
        {
            if (m_TotalSourceSize > 0)
            {
                return (int)((m_ProcesedSize * 100) / m_TotalSourceSize);
            }
            if (m_ProcessTotal > 0)
                return (m_ProcessCount * 100) / m_ProcessTotal;
            return 0;
        }

        public long GetTimeSpanSeconds()
        {
            TimeSpan ts = DateTime.Now - m_StartTime;
            return (long)ts.TotalSeconds;
        }

        /// <summary>
        /// TimeSpan.ToString gives hh:mm:ss followed by seven fractional digits when there is a
        /// fraction, so cutting to 11 characters keeps two of them: 00:01:05.1234567 becomes
        /// 00:01:05.12. Shorter strings are padded with '0' to 11 characters.
        /// </summary>
        public string GetTimeSpanDisplay()
        {
            String timestring = (DateTime.Now - m_StartTime).ToString();
			if(timestring.Length > 11)
			{
				return timestring.Substring(0,11);
			}
            return timestring.PadRight(11, '0');
        }

        public string GetPercentageDisplay()
        {
            int percentage = GetProcesedPercentage();
            // Zero progress, including the case where no totals were set, shows as an empty string
            // rather than 0%.
            if (percentage == 0)
                return "";
            return percentage.ToString() + "%";
        }

        /// <summary>
        /// The code argument is not used; null text is ignored, and any other text is stored
        /// followed by CRLF so that messages read one per line.
        /// </summary>
        public void SetErrorMessage(String txt, int code)
        {
            if (txt != null)
            {
                m_ErrorMsgBuilder.Append(txt);
                m_ErrorMsgBuilder.Append("\r\n");
            }
        }

        public bool HasErrorMessage()
        {
            if (m_ErrorMsgBuilder.Length > 0)
                return true;

            return false;
        }

        public String GetErrorMessage()
        {
            return m_ErrorMsgBuilder.ToString();
        }

        public void ResetErrorMessage()
        {
            m_ErrorMsgBuilder = new StringBuilder();
        }

        /// <summary>
        /// A RecordID of 0 after loading the XML is treated as a new record and inserted under its
        /// m_ListName; any other id goes to RecordRestore.
        /// </summary>
        public void ImportGenericDBRecord(String xmltext)
        {
            BzObject t_Object = new BzObject(GetDefaultProcessHandle());
            t_Object.FromXML(xmltext,true);
            if (t_Object.RecordID == 0)
            {
                t_Object.Insert(t_Object.m_ListName);
            }
            else
            {
                t_Object.RecordRestore((string)null);
            }

        }

        public bool WaitforInitComplete()
        {
            // Polls every 20 ms for at most about 50,000 rounds, roughly 1,000 seconds plus loop
            // overhead, and returns false if the job has not completed by then.
            int overtime = 50000;
            while(true)
            {
                if(IsCompleted)
                    break;
                System.Threading.Thread.Sleep(20);
                if(--overtime < 0)
                    break;
            }
            return IsCompleted;
        }
    }
}
