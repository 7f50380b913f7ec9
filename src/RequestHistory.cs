/*
 * Records recent request lines per service in a LimitSizeContainer, and keeps one static container
 * of transaction and error lines for the whole process; both are rendered as HTML.
 * BuildRequestHistory numbers each line with a static call counter and a request id, generated
 * when 0 is passed. It stores the line directly, or, when AsynchronousMode is set, through an
 * asynchronous delegate that also appends the line to a daily log file. BuildTransactionHistory
 * and the RuntimeLogging overloads add numbered lines to the static container, sharing one
 * counter. All counters are static and advanced with Interlocked.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
namespace MelraBex
{
	/// <summary>
	/// 记录客户端请求内容历史信息
	/// </summary>
	[DebuggerDisplay("Name={ServiceName},Count={LastRequest.Count}")]
	public class RequestHistory
	{
		/// <summary>
		/// 是否异步方式
		/// </summary>
		public static bool AsynchronousMode = false;

		/// <summary>
		/// 运行开始时间
		/// </summary>
		private static DateTime StartTime = DateTime.Now;

		/// <summary>
		/// 返回服务已经存活的时间，以日时分秒的形式显示
		/// </summary>
		public static TimeSpan LiveTime
		{
			get
			{
				// StartTime comes from a static field initializer, so this measures time since the
				// type was initialized, not since a given instance was created.
				return DateTime.Now - StartTime;
			}
		}

		/// <summary>
		/// 请求的调用次数
		/// </summary>
		private static int CalledCount = 0;

		/// <summary>
		/// 请求内容列表
		/// </summary>
		public LimitSizeContainer<string> LastRequest
		{
			get;
			set;
		}

		/// <summary>
		/// 服务名称
		/// </summary>
		public string ServiceName
		{
			get;
			set;
		}

		/// <summary>
		/// 累加器，用于产生唯一请求号
		/// </summary>
		private static int RequestIDCount = 0;

		/// <summary>
		/// 历史保留的记录数
		/// </summary>
		private int MaxHistoryDisplay;

		public int Count
		{
			get
			{
				// The number of stored lines, which may exceed what History shows when
				// MaxHistoryDisplay is smaller.
				return LastRequest.Count;
			}
		}

		/// <summary>
		/// 构造函数
		/// </summary>
		/// <param name="name"></param>
		public RequestHistory(string name)
		{
			ServiceName = name;
			// The "MaxHistoryItem" setting, default 500, is read twice, so here storage capacity
			// and display count are equal; the three-argument constructor lets them differ.
			LastRequest = new LimitSizeContainer<string>(Utils.GetConfigurationInteger("MaxHistoryItem", 500));
			MaxHistoryDisplay = Utils.GetConfigurationInteger("MaxHistoryItem", 500);
		}

		/// <summary>
		/// 服务运行信息
		/// </summary>
		public string RunningDuration
		{
			get
			{
				StringBuilder builder = new StringBuilder();
				try
				{
					// Any failure, such as a host name lookup error, ends the try; the text
					// appended up to that point is returned, without the closing "<hr>".
					string hostname = System.Net.Dns.GetHostName();
					builder.AppendFormat("Host: {0}, ", hostname);
					builder.AppendFormat("Start: {0}, ", StartTime.ToString());
					builder.AppendFormat("Duration: {0}, ", Utils.TimeSpanToString(LiveTime));
					builder.AppendFormat("{0}, ", Utils.CPUUsage);
					builder.AppendFormat("{0}, ", Utils.MemoryStatus);
					builder.AppendFormat("Thread: {0}, ", Process.GetCurrentProcess().Threads.Count.ToString());
					builder.AppendFormat("Now: {0}, ", DateTime.Now.ToString());
					builder.AppendFormat("ID: {0}", Process.GetCurrentProcess().Id.ToString());
					builder.Append("<hr>");
				}
				catch (Exception)
				{
				}
				return builder.ToString();
			}
		}

		/// <summary>
		/// 构造函数
		/// </summary>
		/// <param name="name"></param>
		public RequestHistory(string name, int maxstore, int maxdisplay)
		{
			ServiceName = name;
			LastRequest = new LimitSizeContainer<string>(maxstore);
			MaxHistoryDisplay = maxdisplay;
		}


		/// <summary>
		/// 清除缓存
		/// </summary>
		public void CleanHistory()
		{
			LastRequest.Clear();
		}

		/// <summary>
		/// 产生一个唯一的交易序列号
		/// </summary>
		/// <returns></returns>
		public static int GetRequestID()
		{
			// The first call returns 1, which keeps 0 free to mean "no id" in BuildRequestHistory;
			// each concurrent caller gets a distinct value.
			return Interlocked.Increment(ref RequestIDCount);
		}

		/// <summary>
		/// 打印客户端请求到的内容(异步方式)
		/// </summary>
		/// <param name="InfoBuilder"></param>
		private void BuildRequestHistoryAsync(string InfoBuilder)
		{
			//先存入内存
			lock (LastRequest)
			{
				// The line is stored before the entity replacements below, so the in-memory copy
				// keeps "&gt;" and the like, while the file gets the decoded text with "<br>"
				// turned into line breaks.
				LastRequest.Add(InfoBuilder.ToString());
			}
			//然后再存入文件
			try
			{
				InfoBuilder = InfoBuilder.Replace("&gt;", ">");
				InfoBuilder = InfoBuilder.Replace("&lt;", "<");
				InfoBuilder = InfoBuilder.Replace("&nbsp;", " ");
				InfoBuilder = InfoBuilder.Replace("<br>", "\r\n");
				// The month-day file name gives one file per day, and FileMode.Append adds to a
				// file that already exists.
				FileStream fs = new FileStream(DataProcessorsBase._staticWorkingDir + ServiceName + "_History_" + DateTime.Today.ToString("MMdd") + ".log", FileMode.Append, FileAccess.Write);
				StreamWriter sw = new StreamWriter(fs);
				// Write errors are swallowed; the in-memory line has already been added.
				sw.WriteLine(InfoBuilder);
				sw.Flush();
				sw.Close();
				fs.Close();
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// 打印客户端请求到的内容(异步方式)
		/// </summary>
		/// <param name="InfoBuilder"></param>
		public delegate void ProcessAsyncDelegate(string InfoBuilder);

		/// <summary>
		/// 打印客户端请求到的内容
		/// </summary>
		/// <param name="RequestID">请求号</param>
		/// <param name="msgfmt">请求内容</param>
		/// <param name="msgval">请求内容参数</param>
		/// <returns>交易序列号</returns>
		public int BuildRequestHistory(int RequestID, string msgfmt, params object[] msgval)
		{
			try
			{
				// 0 asks for a new id; any other id is kept and returned, so several lines can
				// share one request.
				if (RequestID == 0)
				{
					RequestID = GetRequestID();
				}
				int cnt = Interlocked.Increment(ref CalledCount);
				// For call 7 and request 42 the line reads "#7, RID: 42): <time>, <message>".
				StringBuilder InfoBuilder = new StringBuilder("#");

				InfoBuilder.Append(cnt.ToString());
				InfoBuilder.Append(", RID: ");
				InfoBuilder.Append(RequestID.ToString());
				InfoBuilder.Append("): ");
				InfoBuilder.Append(DateTime.Now.ToString());
				InfoBuilder.Append(", ");
				// A format mismatch between msgfmt and msgval throws here, so nothing is stored,
				// but the catch below still lets RequestID be returned.
				InfoBuilder.Append(string.Format(msgfmt, msgval));
				if (AsynchronousMode)
				{
					//采用异步方式
					new ProcessAsyncDelegate(BuildRequestHistoryAsync).BeginInvoke(InfoBuilder.ToString(), null, null);
				}
				else
				{
					//采用同步方式
					lock (LastRequest)
					{
						// The lock on LastRequest is the same one the asynchronous path takes, so
						// concurrent Add calls do not interleave.
						LastRequest.Add(InfoBuilder.ToString());
					}
				}
			}
			catch (Exception ex)
			{
				DataProcessorsBase.DumpError(ex, new ProcessHandle((WebPageLib)null));
			}
			return RequestID;
		}

		/// <summary>
		/// 显示客户端请求历史
		/// </summary>
		public string History
		{
			get
			{
				StringBuilder TxtHistoryBuilder = new StringBuilder(RunningDuration);

				TxtHistoryBuilder.Append("<table border=\"0\" width=\"100%\" cellspacing=\"0\" cellpadding=\"0\">\n");
				TxtHistoryBuilder.Append("<tr><td nowrap>\n");
				// Shows up to MaxHistoryDisplay lines and skips null or empty ones. PERFORMANCE
				// tags, stored in escaped form, are wrapped in a maroon font.
				LastRequest.ReverseNavigatorObjects(MaxHistoryDisplay, delegate(string item)
				{
					if ((null != item) && (item != string.Empty))
					{
						//取出数据库访问性能参数
						item = item.Replace("&lt;PERFORMANCE", "<font color=Maroon >&lt;PERFORMANCE");
						item = item.Replace("&lt;/PERFORMANCE&gt;", "&lt;/PERFORMANCE&gt;</font>");

						TxtHistoryBuilder.Append(item);
						TxtHistoryBuilder.Append("<br>");
					}
					return true;
				}
				);
				TxtHistoryBuilder.Append("<br>");
				TxtHistoryBuilder.Append("</td></tr></table>\n");
				return TxtHistoryBuilder.ToString();
			}
		}

		#region 交易日志

		/// <summary>
		/// 记录交易内容历史信息
		/// 服务运行信息, 客户端交易
		/// </summary>
		private static LimitSizeContainer<string> Transactions = new LimitSizeContainer<string>(300);
		/// <summary>
		/// Shared by BuildTransactionHistory and __Logging, so their lines form one numbered
		/// sequence in Transactions, which is created with a size of 300.
		/// </summary>
		private static int TransactionHistoryID = 0;

		/// <summary>
		/// 打印交易历史
		/// 参数格式化由内部完成
		/// </summary>
		/// <param name="msgfmt">请求内容</param>
		/// <param name="msgval">请求内容参数</param>
		public static void BuildTransactionHistory(string msgfmt, params object[] msgval)
		{
			// The number is taken before the try, so a line that fails to format still uses up a
			// number and leaves a gap.
			int tid = Interlocked.Increment(ref TransactionHistoryID);
			try
			{
				StringBuilder InfoBuilder = new StringBuilder();

				InfoBuilder.Append(tid.ToString());
				InfoBuilder.Append("): ");
				InfoBuilder.Append(DateTime.Now.ToString());
				InfoBuilder.Append(", ");
				InfoBuilder.Append(string.Format(msgfmt, msgval));
				lock (Transactions)
				{
					Transactions.Add(InfoBuilder.ToString());
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// 生成异常交易日志
		/// </summary>
		/// <param name="ex">产生的异常对象</param>
		public static void RuntimeLogging(Exception ex)
		{
			// ThreadAbortException is ignored and nothing is logged for it.
			if (ex is System.Threading.ThreadAbortException)
			{
				return;
			}
			try
			{
				// Frame 1 is the method that called RuntimeLogging, so the dump names the place
				// that caught the exception.
				MethodBase methodObject = new StackTrace().GetFrame(1).GetMethod();
				DataProcessorsBase.DumpError(ex.StackTrace, methodObject, null, ex.Message);
				__Logging(ex.Message);
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// 生成异常交易日志
		/// </summary>
		/// <param name="ex">产生的异常对象</param>
		/// <param name="msgfmt">格式化的日志内容</param>
		/// <param name="msgval">格式化的参数队列</param>
		public static void RuntimeLogging(Exception ex, string msgfmt, params object[] msgval)
		{
			if (ex is System.Threading.ThreadAbortException)
			{
				return;
			}
			try
			{
				// The stored text is the exception message, a comma, then the formatted text.
				string ErrorInfo = ex.Message + "," + string.Format(msgfmt, msgval);
				MethodBase methodObject = new StackTrace().GetFrame(1).GetMethod();
				DataProcessorsBase.DumpError(ex.StackTrace, methodObject, null, ErrorInfo);
				__Logging(ErrorInfo);
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// 生成异常交易日志
		/// </summary>
		/// <param name="msgfmt">格式化的日志内容</param>
		/// <param name="msgval">格式化的参数队列</param>
		public static void RuntimeLogging(string msgfmt, params object[] msgval)
		{
			try
			{
				// This overload has no exception, so only the text goes to Transactions and
				// DataProcessorsBase.RuntimeLogging.
				__Logging(string.Format(msgfmt, msgval));
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// The shared tail of the RuntimeLogging overloads: it numbers the text, stores it in
		/// Transactions, then forwards the same line to DataProcessorsBase.RuntimeLogging.
		/// </summary>
		private static void __Logging(string LoggingText)
		{
			int tid = Interlocked.Increment(ref TransactionHistoryID);
			try
			{
				StringBuilder InfoBuilder = new StringBuilder();

				InfoBuilder.Append(tid.ToString());
				InfoBuilder.Append("): ");
				InfoBuilder.Append(DateTime.Now.ToString());
				InfoBuilder.Append(", ");
				InfoBuilder.Append(LoggingText);
				string tmpstring = InfoBuilder.ToString();
				lock (Transactions)
				{
					Transactions.Add(tmpstring);
				}
				DataProcessorsBase.RuntimeLogging(tmpstring);
			}
			catch (Exception)
			{
			}
		}


		/// <summary>
		/// 显示异常交易日志
		/// </summary>
		/// <returns>异常交易日志的格式化HTML文本</returns>
		public static string GetTransactions()
		{
			StringBuilder TxtHistoryBuilder = new StringBuilder();
			TxtHistoryBuilder.Append("<table border=\"0\" width=\"100%\" cellspacing=\"0\" cellpadding=\"0\">\n");
			TxtHistoryBuilder.Append("<tr><td nowrap>\n");
			// The header shows the host, the start and display times, and two memory figures
			// formatted with digit grouping and a K suffix.
			TxtHistoryBuilder.AppendFormat("<<<= Service({0}) Start Time: {1}, Display Time: {2}, Memory: {3:N0}K / {4:N0}K =>>><br>",
				System.Net.Dns.GetHostName(), StartTime.ToString(), DateTime.Now.ToString(), Utils.GetMemoryUsage(), Utils.CheckAvailableMemory());
			Transactions.ReverseNavigatorObjects(delegate(string item)
			{
				if ((null != item) && (item != string.Empty))
				{
					TxtHistoryBuilder.Append(item);
					TxtHistoryBuilder.Append("<br>");
				}
				return true;
			}
		);
			TxtHistoryBuilder.Append("<hr>");
			TxtHistoryBuilder.Append("<br>");
			TxtHistoryBuilder.Append("</td></tr></table>\n");
			return TxtHistoryBuilder.ToString();
		}
		#endregion
	}
}
