/*
 * Records each web request's URL, client data, timing and a growing status text, and keeps recent
 * records in a ring of 10000 slots. RequestStart creates the record, can append a line to
 * Requests.log, and stores the record in the next usable slot. Completed, or else the finalizer,
 * stamps the end time and duration. Static counters count skipped slots and expose pending
 * requests as requests minus responses.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Web;
using System.Xml.Serialization;

namespace MelraBex
{
    //网站访问信息类
    [Serializable()]
    [System.Diagnostics.DebuggerDisplay("Uri={AbsoluteUri},Start={Start},End={End}")]
    public class RequestInfo
	{
        /// <summary>
        /// Only ever increases; its value modulo the array size picks the next slot to try.
        /// </summary>
        public static int RequestIndex = 0;
        /// <summary>
        /// Counts slots skipped because they still held an unfinished request.
        /// </summary>
        public static int OverlapCount = 0; 
		const int REQUESTINFOARRAYSIZE = 10000; //网页请求的全部对象个数
		public static int m_RequestCount = 0;
		public static int m_ResponseCount = 0;
        /// <summary>
        /// The difference of two public counters that nothing in this class changes.
        /// </summary>
        public static int PendingRequest { get { return m_RequestCount - m_ResponseCount; } }

        public int GroupID { get; set; }
        public string Status { get; set; }
        public string IPAddress { get; set; }

        public string SessionID { get; set; }

        /// <summary>
        /// Elapsed gives the running time while TimeSpan is still -1, meaning unfinished, and 0
        /// once the request completes; the final duration then stays in TimeSpan.
        /// </summary>
        public int TimeSpan { get; set; }        public int Elapsed { get { if (TimeSpan == -1) { return (int)(DateTime.Now - Start).TotalMilliseconds; } return 0; } }  //处理时长
         public int UserID { get; set; }        public bool Submit { get; set; }
         public bool Admin { get; set; }
         public DateTime Start { get; set; }  //请求开始时间
         public DateTime End { get; set; }  //请求结束时间
         public long In { get; set; }    //Request数据长度
         public long Out { get; set; }

         public string CacheKey { get; set; }
         public string URL { get; set; }
         public string PageName { get; set; } //页面名称
         public Int16 Category { get; set; }
         public String DebugData{get;set;}
         public bool CSLNone {get;set;}
         public bool Wechat { get; set; } //微信页面
         public bool PortalPage { get; set; } //门户网站页面
         public int Index { get; set; } //检索数组下标
         public String UserAgent { get; set; }

		/// <summary>
		/// Each call overwrites End and TimeSpan and appends "-END" to Status again.
		/// </summary>
		public void Completed()
		{
		   	End = DateTime.Now;
            System.TimeSpan timespan = End - Start;
            TimeSpan = (int)timespan.TotalMilliseconds;
            Status += "-END";
		}

		/// <summary>
		/// Stamps End and TimeSpan again at finalization, even after Completed, and appends a
		/// bracketed end marker.
		/// </summary>
		~RequestInfo()
		{
            End = DateTime.Now;
            System.TimeSpan timespan = End - Start;
            TimeSpan = (int)timespan.TotalMilliseconds;
            Status += "-【END】";
		}
		
		public RequestInfo(String u)
		{
		    Start = DateTime.Now;
            URL = u;
            TimeSpan = -1;
            Status = "";
            DebugData = "";
		}

        /// <summary>
        /// Status accumulates comma-terminated entries and is never trimmed. For example,
        /// UpdateStatus("a") followed by UpdateStatus("b{0}", 1) gives "a,b1,".
        /// </summary>
        public void UpdateStatus(String fmt, params object[] val)
        {
            Status += String.Format(fmt, val) + ",";
        }

        public void UpdateStatus(String text)
        {
            Status += text + ",";
        }

        /// <summary>
        /// Ring of recent requests; entries are replaced, never removed.
        /// </summary>
        public static RequestInfo[] RquestList = new RequestInfo[REQUESTINFOARRAYSIZE];
        public static RequestInfo RequestStart(string strUrl)
        {
            RequestInfo r = new RequestInfo(strUrl);
            lock (RquestList)
            {
                // A slot is usable when empty or when its occupant's End year is 2014 or later,
                // meaning it completed. An unfinished record keeps the default End (year 1), so it
                // is skipped and OverlapCount grows.
                int index = Interlocked.Increment(ref RequestIndex) % REQUESTINFOARRAYSIZE;
                while (RquestList[index] != null && RquestList[index].End.Year < 2014)
                {
                    Interlocked.Increment(ref OverlapCount);
                    index = Interlocked.Increment(ref RequestIndex) % REQUESTINFOARRAYSIZE;
                }
                r.Index = index;
                RquestList[index] = r;
            }
            return r;
        }

        /// <summary>
        /// Works like the URL overload but also fills in session, client and size data. The log
        /// line is written before a slot is taken, and any failure while logging is ignored.
        /// </summary>
        public static RequestInfo RequestStart(HttpRequest request, UserSessionData UserSession)
        {
            RequestInfo r = new RequestInfo(request.RawUrl);

            r.SessionID = UserSession.ObjectKey;
            r.IPAddress = UserSession.IPAddress;
            // Logging happens when either flag is set, but URLs containing SelfServices or
            // XMLHTTPRequest are never logged.
            if (Utils.EnableRequestslog || ActiveUserList.SYSFLAG_SAVEURLLOG)
            {
                try
                {
                    if (!request.RawUrl.Contains("SelfServices") && !request.RawUrl.Contains("XMLHTTPRequest"))
                    {
                        string logfile = DataProcessorsBase._staticWorkingDir + "Requests.log";
                        Utils.CheckLogFileSize(logfile, 1000000);
                        using (FileStream log = new FileStream(logfile, FileMode.Append, FileAccess.Write))
                        using (StreamWriter logger = new StreamWriter(log))
                        {
                            // Each line has the form "HH:mm:ss IP:URL".
                            logger.Write(System.DateTime.Now.ToString(@"HH:mm:ss"));
                            logger.Write(" ");
                            logger.Write(r.IPAddress);
                            logger.Write(":");
                            logger.WriteLine(r.URL);
                            logger.Flush();
                            logger.Close();
                            log.Close();
                        }
                    }
                }
                catch
                { }
            }
            r.UserAgent = request.UserAgent;
            // CSLNone is true whenever the session has a Terminal.
            r.CSLNone = UserSession.Terminal == null ? false : true;
            // In counts the URL's characters plus the request body's bytes.
            r.In = request.RawUrl.Length + request.TotalBytes;
            lock (RquestList)
            {
                int index = Interlocked.Increment(ref RequestIndex) % REQUESTINFOARRAYSIZE;
                while (RquestList[index] != null && RquestList[index].End.Year < 2014)
                {
                    Interlocked.Increment(ref OverlapCount);
                    index = Interlocked.Increment(ref RequestIndex) % REQUESTINFOARRAYSIZE;
                }
                r.Index = index;
                RquestList[index] = r;
            }
            return r;
        }
    }
}
