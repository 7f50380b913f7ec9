/*
 * Runs the application's timed and queued background work. Timer entry points for every five, ten
 * and thirty minutes and every hour, plus a system-job dispatcher, start maintenance,
 * synchronization, database-maintenance and queue-scan work on BGProcessThread threads. Each of
 * those threads is kept in a field that its own thread method sets back to null in a finally
 * block, so a null field means "not running" and stops a second copy from starting. Finished page
 * requests are turned into timing records, and slow ones can go to a page-log database. The rest
 * are helpers for SQL Server backups, creating databases and ending their connections, deleting
 * old backup files, sampling CPU, reporting health and reading state data, plus many empty virtual
 * hooks for a derived class.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Diagnostics;
using System.Text;
using System.Threading;
using System.Data;
using System.Data.SqlClient;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Linq;

namespace MelraBex
{
    /// <summary>
    /// Asynchronous background thread were shared by all users
    /// </summary>
    public partial class ActiveUserList : DataProcessorsBase
    {
        /// <summary>
        /// Hourly entry point that runs at most one pass at a time under HourlyProcessLock. It
        /// resets the hourly counters and starts the database-maintenance thread. It starts the
        /// daily maintenance and synchronization threads only when their configured hours are
        /// reached and they are not already running.
        /// </summary>
        private void BackgroundHourlyProcess(ProcessTracker Tracker)
        {
            if (!this.IsInitialized) return;
            // Skips the pass while the current hour equals the hour recorded in the lock's
            // StartTime, so repeated timer calls within that same hour do nothing.
            if (DateTime.Now.Hour == HourlyProcessLock.StartTime.Hour) return;
            // A false result means the lock was not taken, for example because another pass is
            // still running. Returning here also skips the finally block, so a lock this call does
            // not own is never released.
            if (!HourlyProcessLock.ProcessStart(null)) return;

            // The hour is read once so every check below uses the same value, even if the clock
            // crosses the hour while the pass runs.
            int hour = DateTime.Now.Hour;
            ProcessorInfo Info = ProcessorInfo.ProcessStart("BackgroundHourlyProcess");
            try
            {
                Utils.ProcessMessage("BackgroundHourlyProcess Start");

                m_RestrictionCount = 0;
                SYSFLAG_STOPDEMORECORDVIEW = false;

                // Wraps the next check minute back to the top of the hour when another step would
                // pass minute 60. For example, with a frequency of 10 a value of 55 is above 50
                // and becomes 0.
                if (m_NextCheckMinute > 60 - m_CheckMinuteFrequency)
                {
                    m_NextCheckMinute = 0;
                }

                // A non-null field means the previous maintenance thread is still running.
                // HourlyDatabaseMaintenanceThread clears the field when it ends.
                if (m_DBMaintenanceProcessThread == null)
                    m_DBMaintenanceProcessThread = BGProcessThread.StartProcessThread(m_ConsoleRecordID, Tracker, new BGProcessThread.ThreadStartMethod(HourlyDatabaseMaintenanceThread));


                if (SYSFLAG_ENABLESTATISTICS)
                    CreateSiteStatistics(Tracker);

                FlashSystemMemory(Tracker);

                // Daily maintenance starts on the first hourly pass at or after the maintenance
                // hour, and only once per day. Once per day holds because MaintenanceThread stamps
                // m_LastMaintenanceTime at its start, and the day-of-month check below then blocks
                // a second start. For example, with a maintenance hour of 2 and a last run on day
                // 14, the 03:00 pass on day 15 starts it.
                if (hour >= m_MaintenanceHour.Hours && m_MaintenanceProcessThread == null)
                {
                    if (m_LastMaintenanceTime.StartTime.Day != DateTime.Today.Day)
                    {
                        RuntimeInfoWriter.RuntimeReport("Start Maintenance ProcessThread, LastMaintenance: {0}", m_LastMaintenanceTime.StatusInfo);
                        // The request and page counters are zeroed here, just before maintenance
                        // starts, so each count covers one day of traffic.
                        ConnectionObj.ResetOpenCount();
                        SiteAccessControl.RequestCount = 0;
                        WebPageLib.m_CtrlPagesCount = 0;
                        WebPageLib.m_AjaxCallCount = 0;
                        WebPageLib.m_AjaxCallCountExt = 0;
                        WebPageLib.m_AjaxCallCountWechat = 0;
                        WebPageLib.m_WechatPagesCount = 0;
                        WebPageLib.m_PortalPagesCount = 0;
                        WebPageLib.m_HomePagesCount = 0;
                        WebPageLib.m_CSLNOnePagesCount = 0;
                        WebPageLib.m_TCPRequestCount = 0;
                        m_MaintenanceProcessThread = BGProcessThread.StartProcessThread(m_ConsoleRecordID, Tracker, new BGProcessThread.ThreadStartMethod(MaintenanceThread));
                    }
                }

                // A synchronize hour of 0 turns synchronization off; otherwise it starts only on
                // the pass whose hour matches exactly.
                if (m_SynchronizeHour.Hours > 0 && m_SynchronizeHour.Hours == hour && m_SynchronizeProcessThread == null)
                    m_SynchronizeProcessThread = BGProcessThread.StartProcessThread(m_ConsoleRecordID, Tracker, new BGProcessThread.ThreadStartMethod(SynchronizationThread));

                // Performance counters are reset once a day, on the pass that runs during
                // 06:00–06:59.
                if (hour == 6)
                    ResetPerformanceCounter();

            }

            catch (Exception ex)
            {
                DumpError(ex);
            }

            finally
            {
                // Releasing the lock in finally means an exception above cannot block every later
                // hourly pass.
                HourlyProcessLock.ProcessEnd();
                Info.Completed();
                Utils.ProcessMessage("BackgroundHourlyProcess End");
            }
        }


        /// <summary>
        /// Finishes one completed page request. It tags the request with the page name, adds the
        /// elapsed time to a performance tracker, and may save a slow page to the page log or drop
        /// a denied session. Every return inside the try still reaches the finally, which disposes
        /// the page's process handle. The early return before the try does not reach it.
        /// </summary>
        private void PageCleanupRequestQueueHandler(WorkThreadInfo objThread, PageCleanupRequest Request)
        {
            if (Request.m_Page == null || Request.m_Page.m_CurrentPageProperties == null || Request.m_Page.m_CurrentUser == null) return;
            WebPageLib m_Page = Request.m_Page;

            try
            {
                m_Page.m_ProcessHandle.m_RequestInfo.PageName = m_Page.ScreenName.ToUpper();

                // Portal pages record only their name and nothing about timing.
                if (m_Page.m_CurrentPageProperties.m_Category == DB_PORTAL_PAGEPROPERTIES_CATEGORY.PORTAL)
                    return;

                // Backyard pages, anonymous pages and pages marked very slow are timed in
                // ReportPerformance rather than AppPerformance. They then stop here, so they never
                // reach the slow-page log or the IP check.
                if (m_Page.m_CurrentPageProperties.m_Category == DB_PORTAL_PAGEPROPERTIES_CATEGORY.BACKYARD || 
                    m_Page.m_CurrentPageProperties.m_Category == DB_PORTAL_PAGEPROPERTIES_CATEGORY.ANONYMITY ||
                    m_Page.IsVerySlowPage)
                {
                    ReportPerformance.AddRequestAsync(m_Page.ScreenName, Request.TimeSpan, m_Page.m_CurrentUser.GroupID, null);
                    m_Page.m_ProcessHandle.m_RequestInfo.UpdateStatus(",PageCompleted(*)");
                    return;
                }

                AppPerformance.AddRequestAsync(m_Page.ScreenName, Request.TimeSpan, m_Page.m_CurrentUser.GroupID, null);

                // Requests longer than ReportMinTimeSpan go to the performance trace. The 30000
                // branch runs only when TimeSpan is at most ReportMinTimeSpan and also above
                // 30000.
                if (Request.TimeSpan > ReportMinTimeSpan)
                {
                    if (m_Page.m_CurrentPageProperties.m_Category != DB_PORTAL_PAGEPROPERTIES_CATEGORY.BACKYARD && 
                        m_Page.m_CurrentPageProperties.m_Category != DB_PORTAL_PAGEPROPERTIES_CATEGORY.ANONYMITY)
                    {
                        PerformanceTracking("{0} {1}, {2}, {3}", Request.TimeSpan, m_Page.m_CurrentUser.GroupID, m_Page.CurrentPage, m_Page.PageTimeSpan.ToXMLLine());
                    }
                }
                else if (Request.TimeSpan > 30000)
                {
                    PrintError("TimeSpan {0} for {1}", Request.TimeSpan.ToString(), m_Page.Request.QueryString.ToString());
                }

                IPAccessCtrl m_AccessIP;
                // When the session's IP is denied access, the cached connection is removed only
                // for users of the portal domain. Other groups keep their cached session.
                if (AccessDenied(m_Page.m_WebUserSession.IPAddress, out m_AccessIP))
                {
                    if(m_Page.m_CurrentUser.GroupID == this.m_PortalDomainID)
                        ActiveUserConnections.Cache.RemoveCache(m_Page.UserSessionID);
                }

                // A page is saved to the page log when saving is switched on for all pages or the
                // request was slow, and a page-log connection string is set. That path returns
                // before PageProcessEnd, so the hook runs only for pages that were not saved.
                if (SYSFLAG_SAVEPAGEPERFORMANCE || Request.TimeSpan > ReportMinTimeSpan)
                {
                    if (!String.IsNullOrEmpty(m_PageLogConnectionString))
                    {
                        SavePagePerformance(Request);
                        m_Page.m_ProcessHandle.m_RequestInfo.UpdateStatus(",PageCompleted(slow)");
                        return;
                    }
                }
                m_Page.m_ProcessHandle.m_RequestInfo.UpdateStatus(",PageCompleted");
                PageProcessEnd();
            }
            catch (Exception ex)
            {
                DumpError(ex);
            }
            finally
            {
                m_Page.m_ProcessHandle.Dispose();
            }
        }

        /// <summary>
        /// Empty hook for a derived class. It is called only at the end of
        /// PageCleanupRequestQueueHandler, for pages that were not written to the page log.
        /// </summary>
        public virtual void PageProcessEnd()
        {
        }

        /// <summary>
        /// Writes one PagePerformance row with the page, group and total time, and takes the new
        /// row's ID from Insert. That ID is used as PageID for one MethodPerformance row per
        /// checkpoint recorded on the page.
        /// </summary>
        private void SavePagePerformance(PageCleanupRequest Request)
        {
            if (Utils.IsDevelopmentSite) return;
            if (String.IsNullOrEmpty(m_PageLogConnectionString)) return;
            using (BzObject Data = new BzObject(new ProcessHandle(null, m_PageLogConnectionString)))
            {
                Data.AddItem("Page", Request.m_Page.CurrentPage);
                Data.AddItem("GroupID", Request.m_Page.m_CurrentUser.GroupID);
                Data.AddItem("PageTimeSpan", Request.TimeSpan);
                // The page text is cut to 250 characters before the insert.
                Data.Truncate("Page", 250);
                Int32 PageLogID = Data.Insert("PagePerformance");
                Data.Clear();
                Data.AddItem("PageID", PageLogID);
                // An exception while inserting checkpoints ends the loop without being raised. The
                // PagePerformance row and any checkpoint rows already inserted stay in place.
                try
                {
                    foreach (CheckPoint cp in Request.m_Page.PageTimeSpan.m_CheckPoint)
                    {
                        Data.AddItem("TimeSpan", cp.TimeSpan);
                        Data.AddItem("Name", cp.Title);
                        Data.Insert("MethodPerformance");
                    }
                }
                catch { }

            }
        }

        /// <summary>
        /// Dispatches one queued system job by its type, either running the work inline or starting
        /// a background thread. Job types it does not match go to DefualtSystemJobProcess. The
        /// finally block completes Info and Tracker on every path after setup, including the early
        /// returns in the AccessLog branch.
        /// </summary>
        private void SystemJobHandler(WorkThreadInfo objThread, SystemJob job)
        {
            // No job of any type runs while the system still needs installing.
            if (m_SystemNeedInstall)
                return;

            objThread.RuntimeInfo = job.m_Notes + ",  Type(SYS):" + job.m_Type.ToString();
            ProcessorInfo Info = ProcessorInfo.ProcessStart("SystemJobHandler");
            ProcessTracker Tracker = new ProcessTracker("SystemJobHandler");

            try
            {
                if (job.m_Type == DB_BACKGROUNDPROCESS_TYPE.HourlyDatabaseBackup)
                {
                    SystemJobProcessThread(Tracker, job);
                }

                else if (job.m_Type == DB_BACKGROUNDPROCESS_TYPE.SystemQueue)
                {
                    // The queue thread is restarted when it is missing or has stopped. This is
                    // unlike the maintenance and synchronization branches, which check only for
                    // null.
                    if (m_ProcessQueueThread == null || !m_ProcessQueueThread.IsAlive)
                        m_ProcessQueueThread = BGProcessThread.StartProcessThread(m_ConsoleRecordID, Tracker, new BGProcessThread.ThreadStartMethod(ProcessQueueThread));
                }

                else if (job.m_Type == DB_BACKGROUNDPROCESS_TYPE.DailyMaintenance)
                {
                    if (m_MaintenanceProcessThread == null)
                        m_MaintenanceProcessThread = BGProcessThread.StartProcessThread(m_ConsoleRecordID, Tracker, new BGProcessThread.ThreadStartMethod(MaintenanceThread));
                }

                else if (job.m_Type == DB_BACKGROUNDPROCESS_TYPE.SystemSynchronization)
                {
                    if (m_SynchronizeProcessThread == null)
                        m_SynchronizeProcessThread = BGProcessThread.StartProcessThread(m_ConsoleRecordID, Tracker, new BGProcessThread.ThreadStartMethod(SynchronizationThread));
                }

                else if (job.m_Type == DB_BACKGROUNDPROCESS_TYPE.RecycleAppool)
                {
                    Utils.RecycleAppPool();
                }

                else if (job.m_Type == DB_BACKGROUNDPROCESS_TYPE.RuntimeJob)
                {
                    LocalBackgroundProcess(job);
                }

                else if (job.m_Type == DB_BACKGROUNDPROCESS_TYPE.SystemCleanup)
                {
                    DeleteWorkingFolderFiles();
                }

                else if (job.m_Type == DB_BACKGROUNDPROCESS_TYPE.DatabaseMigration)
                {
                    UpdateDatabaseNewColumndata();
                }

                else if (job.m_Type == DB_BACKGROUNDPROCESS_TYPE.ScanTxtFiles)
                {
                    // The IP address list is built only the first time, while it is still empty,
                    // before the help file scan.
                    if (m_IPAddressList.Count == 0)
                        BuildIPAddressList();
                    ScanHelpFile();
                }

                else if (job.m_Type == DB_BACKGROUNDPROCESS_TYPE.DatabaseCopy)
                {
                    // Database copies go through the same inline processor as hourly backups.
                    // AdvanceSystemJobProcessor by default acts only on HourlyDatabaseBackup, so a
                    // derived class must handle DatabaseCopy.
                    SystemJobProcessThread(Tracker, job);
                }

                else if (job.m_Type == DB_BACKGROUNDPROCESS_TYPE.UntilityProcess)
                {
                    StartUntilityProgram(Tracker);
                }

                else if (job.m_Type == DB_BACKGROUNDPROCESS_TYPE.AccessLog)
                {

                    if (!m_AccessLog)
                        return;

                    if (job.m_CommandData == null || job.m_CommandData.Length == 0)
                    {
                        PrintError(Environment.StackTrace, System.Reflection.MethodBase.GetCurrentMethod(), GetDefaultProcessHandle(), "Invalid CommandData String");
                        return;
                    }

                    // The log line goes to SendLogData first, whether or not the database insert
                    // below runs.
                    SendLogData(job.m_CommandData);

                    // m_CommandData must already be a SQL VALUES list for the thirteen listed
                    // columns, in the same order. It is inserted into the statement text as it
                    // stands.
                    if (m_AccessLogConnection != null && !Utils.IsDevelopmentSite)
                    {
                        using (BzObject Data = new BzObject(new ProcessHandle(null, m_AccessLogConnection)))
                        {
                            StringBuilder strQuery = new StringBuilder();
                            strQuery.Append("INSERT INTO AccessLog(IPAddress, AccessTime, Site, Type, Cookie, UserName, GroupID, SessionID, FAT, RefURL, DataID, Data, Command");
                            strQuery.Append(") VALUES (");
                            strQuery.Append(job.m_CommandData);
                            strQuery.Append(")");
                            Data.DirectExecute(strQuery.ToString());
                        }
                    }
                }

                else if (job.m_Type == DB_BACKGROUNDPROCESS_TYPE.LoadSearchKeys)
                {
                    LoadSearchResultRecordKeyPool(job);
                }

                else if (job.m_Type == DB_BACKGROUNDPROCESS_TYPE.SQLDetailLogs)
                {
                    SaveSQLDetailLogs(job.m_CommandData);
                }

                else if (job.m_Type == DB_BACKGROUNDPROCESS_TYPE.SQLSlowQuery)
                {
                    SaveSQLSlowQuery(job.m_CommandData);
                }

                else
                {
                    // Any job type not matched above goes to this hook, which is empty unless a
                    // derived class overrides it.
                    DefualtSystemJobProcess(Tracker, objThread, job);
                }
            }

            catch (Exception ex)
            {
                DumpError(ex);
            }


            finally
            {
                Info.Completed();
                Tracker.ProcessEnd();
            }
        }

        /// <summary>
        /// Five-minute entry point. It stores the running event count on the tracker, runs the
        /// derived five-minute hook, and then closes stale cached database connections.
        /// </summary>
        public void RunEveryFiveMinutes(ProcessTracker Tracker)
        {
            ProcessorInfo Info = ProcessorInfo.ProcessStart("OnFiveMinuteTimerEvent");

            try
            {
                Tracker.ProcesedCount = ++m_FiveMinuteEventCount;
                FiveMinuteEvent(Tracker, Tracker.StartTime);
                CleanDatabaseConnection(Tracker);
            }
            catch (Exception ex)
            {
                DumpError(ex);
            }
            finally
            {
                Info.Completed();
            }
        }

        /// <summary>
        /// Thirty-minute entry point. The hourly event fires only on the tick that starts in the
        /// first five minutes of an hour. For example, a tick starting at 14:02 also runs
        /// HourlyEvent, while a tick at 14:32 runs only SemiHourEvent.
        /// </summary>
        public void RunEveryThirtyMinutes(ProcessTracker Tracker)
        {
            try
            {
                Utils.CacheUpdateLog("∮∮ RunEveryThirtyMinutes({0})  Start at: {1}", Tracker.ProcessName, DateTime.Now.ToString());
                SemiHourEvent(Tracker, Tracker.StartTime);
                if (Tracker.StartTime.Minute < 5)
                    HourlyEvent(Tracker, Tracker.StartTime);
                Tracker.ProcessEnd();
            }
            catch (Exception ex)
            {
                DumpError(ex);
            }
        }

        public virtual void CleanDatabaseConnection(ProcessTracker Tracker)
        {
            try
            {
                // Selects cached connections whose EndTime year is before 2017 and whose cache is
                // not running.
                var UnRunningCaches = ConnectionObj.ConnectionList.CacheContainer.Where(ls => ls != null && ls.EndTime.Year < 2017  && !(ls.Cache.Running));
                foreach (var cc in UnRunningCaches)
                {
                    // A matching connection is closed only after more than five minutes since its
                    // StartTime. For example, one started at 10:00 is closed by the 10:06 tick but
                    // left alone at 10:04.
                    if ( (DateTime.Now - cc.StartTime).TotalMinutes > 5)
                    {
                        Utils.SystemMessage("自动关闭 Database Connection {0}", cc.Cache.QueryInfo);
                        cc.Cache.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                DumpError(ex);
            }
        }

        /// <summary>
        /// Ten-minute entry point. It refreshes cached objects, releases unused ones and checks the
        /// licence, all timed by a new m_LastBackgroundSacnTime. It then restarts the process-queue
        /// thread if that thread is missing or has ended, except on a developer site.
        /// </summary>
        public virtual void RunEveryTenMinutes(ProcessTracker Tracker)
        {
            ProcessorInfo Info = ProcessorInfo.ProcessStart("RunEveryTenMinutes");
            try
            {
                m_LastBackgroundSacnTime = new TaskStatus();
                UpdateMemoryCachedObject(Tracker);
                ReleaseUnuseObjects(Tracker);
                VerifySotfwareLicense(Tracker);

                if (m_ProcessQueueThread == null || !m_ProcessQueueThread.IsAlive)
                {
                    if (!m_DeveloperSite)
                    {
                        m_ProcessQueueThread = BGProcessThread.StartProcessThread(m_ConsoleRecordID, Tracker, new BGProcessThread.ThreadStartMethod(ProcessQueueThread));
                    }
                }
                m_LastBackgroundSacnTime.Stop();
            }
            catch (Exception ex)
            {
                DumpError(ex);
            }
            finally
            {
                Info.Completed();
            }
        }

        /// <summary>
        /// On developer sites nothing is written. Otherwise the log line is appended to a daily
        /// file named ACCESS plus yyyyMMdd plus .log in the working folder, when error reporting is
        /// off or no remote server is set. Any file error is caught and dropped.
        /// </summary>
        public void SendRemoteData(string log)
        {
            try
            {
                if (m_DeveloperSite)
                    return;

                if (!m_ErrorReport || (m_RemoteServer == null || m_RemoteServer.Length == 0))
                {
                    StreamWriter sw;
                    sw = new StreamWriter(new FileStream(_staticWorkingDir + "ACCESS" + DateTime.Today.ToString("yyyyMMdd") + ".log", FileMode.Append, FileAccess.Write));
                    sw.WriteLine(log);
                    sw.Flush();
                    sw.Close();
                }
            }
            catch (Exception)
            {

            }
        }

        public void CleanPriorityQueue(ProcessTracker Tracker)
        {
            ProcessorInfo Info = ProcessorInfo.ProcessStart("CleanPriorityQueue");
            try
            {

            }
            finally
            {
                Info.Completed();
            }
        }

        /// <summary>
        /// Sends the log text as one UTF-8 UDP datagram to the host in m_MonitorURL on port 8088.
        /// If the send fails, m_MonitorURL is set to empty, so later calls return at the first
        /// check.
        /// </summary>
        public void SendMonitorData(string log)
        {
            if (m_MonitorURL == null || m_MonitorURL.Length == 0)
                return;
            UdpClient sender = new UdpClient();
            try
            {
                byte[] dgram = System.Text.Encoding.UTF8.GetBytes(log);
                sender.Send(dgram, dgram.Length, m_MonitorURL, 8088);
            }
            catch (Exception)
            {
                m_MonitorURL = "";
            }
            finally
            {
                sender.Close();
            }
        }

        /// <summary>
        /// Empty virtual hooks that the background paths in this class call; a derived class
        /// provides the real work.
        /// </summary>
        public virtual void HourlyDatabaseBackend(ProcessTracker Tracker) { }
        public virtual void CreateSiteStatistics(ProcessTracker Tracker) { }
        public virtual void LocalBackgroundProcess(SystemJob job) { }
        public virtual void ReleaseUnuseObjects(ProcessTracker Tracker) { }
        public virtual void UpdateMemoryCachedObject(ProcessTracker Tracker) { }
        public virtual void StartUntilityProgram(ProcessTracker Tracker) { }
        /// <summary>
        /// Wakes the job-processing thread by setting its event, if that thread exists.
        /// </summary>
        public virtual void ActiveProcessEvent()
        {
            if (m_JobProcessThread == null)
                return;
            m_JobProcessThread.SetEvent();
        }

        /// <summary>
        /// Body of the thread started by BackgroundHourlyProcess. Clearing
        /// m_DBMaintenanceProcessThread in finally, even after an error, lets the next hourly pass
        /// start a new one.
        /// </summary>
        public void HourlyDatabaseMaintenanceThread(ProcessTracker Tracker)
        {
            ProcessorInfo Info = ProcessorInfo.ProcessStart("HourlyDatabaseMaintenanceThread");

            try
            {
                Utils.ProcessMessage("Hourly Database Maintenance Start");
                HourlyDatabaseBackend(Tracker);

                Utils.ProcessMessage("Hourly Database Maintenance Stop");
            }

            catch (Exception ex)
            {
                DumpError(ex);
            }

            finally
            {
                m_DBMaintenanceProcessThread = null;
                Info.Completed();
            }
        }


        /// <summary>
        /// Daily maintenance thread: it deletes working-folder files and then runs the derived
        /// daily maintenance.
        /// </summary>
        public void MaintenanceThread(ProcessTracker Tracker)
        {
            ProcessorInfo Info = ProcessorInfo.ProcessStart("MaintenanceThread");

            try
            {
                // The start time is stamped before any work, so BackgroundHourlyProcess treats the
                // day as done even if the work below throws.
                m_LastMaintenanceTime.Start();
                Utils.SystemMessage("Maintenance Start");
                DeleteWorkingFolderFiles();
                SystemDailyMaintenance(Tracker);
                Utils.SystemMessage("Maintenance Stop");
                m_LastMaintenanceTime.Stop();
            }

            catch (Exception ex)
            {
                DumpError(ex);
            }

            finally
            {
                // Clearing the field allows BackgroundHourlyProcess or a DailyMaintenance job to
                // start maintenance again.
                m_MaintenanceProcessThread = null;
                Info.Completed();
            }
        }

        /// <summary>
        /// Scans the process queue once, timing the scan in m_LastScanProcessQueueTime. Its finally
        /// clears m_ProcessQueueThread so the ten-minute tick or a SystemQueue job can start a new
        /// scan.
        /// </summary>
        public void ProcessQueueThread(ProcessTracker Tracker)
        {
            ProcessorInfo Info = ProcessorInfo.ProcessStart("ProcessQueueThread");
            try
            {
                m_LastScanProcessQueueTime = new TaskStatus();
                ScanProcessQueue(Tracker);
                m_LastScanProcessQueueTime.Stop();
            }
            catch (Exception ex)
            {
                DumpError(ex);
            }

            finally
            {
                m_ProcessQueueThread = null;
                Info.Completed();
            }
        }

        /// <summary>
        /// Runs on the caller's thread; SystemJobHandler calls it directly for backup and copy
        /// jobs. The Stop access-log entry is written only if AdvanceSystemJobProcessor returns
        /// without throwing.
        /// </summary>
        public void SystemJobProcessThread(ProcessTracker Tracker, SystemJob JobInfo)
        {
            ProcessorInfo Info = ProcessorInfo.ProcessStart("SystemJobProcessThread");

            try
            {
                CreateAccessLog("SYS", null, 0, "SystemJobProcessor Start:" + JobInfo.m_Type.ToString());
                AdvanceSystemJobProcessor(Tracker, JobInfo);
                CreateAccessLog("SYS", null, 0, "SystemJobProcessor Stop:" + JobInfo.m_Type.ToString());
            }

            catch (Exception ex)
            {
                DumpError(ex);
            }

            finally
            {
                Info.Completed();
            }
        }

        /// <summary>
        /// By default only hourly backups on a local business server do anything. The job's command
        /// data is passed as the backup type string.
        /// </summary>
        public virtual void AdvanceSystemJobProcessor(ProcessTracker Tracker, SystemJob JobInfo)
        {
            if (JobInfo.m_Type == DB_BACKGROUNDPROCESS_TYPE.HourlyDatabaseBackup && m_ServerType == SERVERTYPE.LOCALBUSINESSSERVER)
            {
                DatabaseBackupProcess(Tracker, JobInfo.m_CommandData);
            }
        }

        /// <summary>
        /// Synchronization thread. Its finally clears m_SynchronizeProcessThread so the configured
        /// hour or a SystemSynchronization job can start it again.
        /// </summary>
        public void SynchronizationThread(ProcessTracker Tracker)
        {
            ProcessorInfo Info = ProcessorInfo.ProcessStart("SynchronizationThread");

            try
            {
                CreateAccessLog("SYS", null, 0, "Synchronize Start");
                SystemSynchronization(Tracker);
                CreateAccessLog("SYS", null, 0, "Synchronize Stop");
            }

            catch (Exception ex)
            {
                DumpError(ex);
            }

            finally
            {
                m_SynchronizeProcessThread = null;
                Info.Completed();
            }
        }

        public virtual void ScanProcessQueue(ProcessTracker Tracker) { }
        public virtual void DatabaseBackupProcess(ProcessTracker Tracker, string type) { }
        public virtual void SystemSynchronization(ProcessTracker Tracker) { }
        public virtual void SystemDailyMaintenance(ProcessTracker Tracker) { }
        public virtual void BackgroundProcess(ProcessTracker Tracker) { }
        public virtual void DefualtSystemJobProcess(ProcessTracker Tracker, WorkThreadInfo objThread, SystemJob job) { }
        public virtual void SendLogData(string log) { }
        /// <summary>
        /// By default every instance reports that it has a background thread.
        /// </summary>
        public virtual bool HasBackgroundThread(ProcessTracker Tracker) { return true; }
        public virtual void CreateProcessQueue(BACKGROUP_PROCESSTYPE type, int recid, int userid, int groupid, string info, bool Active, int Priority) { 
        }
        public virtual void FiveMinuteEvent(ProcessTracker Tracker, DateTime clock) { }
        /// <summary>
        /// Runs the master-log backup when automatic SQL backup is switched on. Info.Completed is
        /// not in a finally block, so it is skipped if the backup throws.
        /// </summary>
        public virtual void TwoHourlyEvent(ProcessTracker Tracker, DateTime clock)
        {
            ProcessorInfo Info = ProcessorInfo.ProcessStart("TwoHourlyEvent");

            if (SYSFLAG_AUTOBACKUPSQL)
            {
                DatabaseBackupProcess(Tracker, "masterlogs");
            }
            Info.Completed();
        }


        /// <summary>
        /// Resets the query counter every hour. The two-hourly event fires on odd hours strictly
        /// between 6 and 20, which means 7, 9, 11, 13, 15, 17 and 19: seven times a day.
        /// </summary>
        public virtual void HourlyEvent(ProcessTracker Tracker, DateTime clock)
        {
            ConnectionObj.ResetQueryCount();
            if (clock.Hour > 6 && clock.Hour < 20 && (clock.Hour % 2) == 1)
                TwoHourlyEvent(Tracker, clock);
        }

        /// <summary>
        /// Queues the cache-object maintenance on the async thread queue instead of running it on
        /// the timer thread.
        /// </summary>
        public virtual void SemiHourEvent(ProcessTracker Tracker, DateTime clock)
        {
            AsyncThreadQueue.StartAsynchronousMethod(Tracker, new BackgroundProcessMethod(CacheObjectSemiHourlyMaintenance));
        }

        public void CacheObjectSemiHourlyMaintenance(ProcessTracker Tracker)
        {
            ExpirableCacheContainerBase.CacheObjectSemiHourlyMaintenance();
        }

        /// <summary>
        /// Checks the registry and logs the restart; the base version always returns true.
        /// </summary>
        public virtual bool SystemRestart()
        {
            CheckRegistry();
            CreateAccessLog("SYS", null, 0, "! Application Restart");
            return true;
        }

        /// <summary>
        /// Reads total CPU use for all processors from the Windows performance counter. The first
        /// NextValue sample of a rate counter is usually 0, so the loop samples again once a
        /// second, up to ten more times, until it gets a positive value. The call can therefore
        /// block for about ten seconds. It returns 0 when every sample is 0 or the counter cannot
        /// be read.
        /// </summary>
        public static decimal GetSystemCPUUsage()
        {
            try
            {
                using (PerformanceCounter cpuCounter = new PerformanceCounter())
                {
                    cpuCounter.CategoryName = "Processor";
                    cpuCounter.CounterName = "% Processor Time";
                    cpuCounter.InstanceName = "_Total";

                    decimal currentValue = Convert.ToDecimal(cpuCounter.NextValue());

                    for (int t = 0; t < 10; t++)
                    {
                        if (currentValue > 0)
                            break;
                        Thread.Sleep(1000);
                        currentValue = Convert.ToDecimal(cpuCounter.NextValue());
                    }

                    return currentValue;
                }
            }
            catch (Exception)
            {

            }

            return 0;
        }

        /// <summary>
        /// Only on the center system, it stores three counts: SQL Server processes that are
        /// blocked, all SQL Server processes, and SystemQueue items in ProcessQueue that have no
        /// ProcessTime yet.
        /// </summary>
        public void CheckSQLSysBlockPocesses(ProcessTracker Tracker)
        {
            if (IsCenterSystem())
            {
                Utils.ProcessMessage("CheckSQLSysBlockPocesses Start *** ");
                m_SQLBlockCount = GetSingleColumnDataInt("SELECT count(*) FROM master.dbo.sysprocesses where blocked <> 0");
                m_SQLProcessCount = GetSingleColumnDataInt("SELECT count(*) FROM master.dbo.sysprocesses with(nolock)");
                m_ProcessQueueCount = GetSingleColumnDataInt("SELECT count(*) FROM ProcessQueue WITH(NOLOCK) WHERE ProcessType=" + ((int)BACKGROUP_PROCESSTYPE.SystemQueue).ToString() + " AND ProcessTime is null");
            }
        }

        public virtual void BuildPerformanceInfo(StringBuilder RepBuild) { }

        /// <summary>
        /// The unfinished request count is requests received minus responses sent. When it goes
        /// above MAXUNFINISHEDREQUESTED, a report goes to DebugInfo.log, up to five times in a row.
        /// The report holds the thread count, performance info and every request whose End is still
        /// DateTime.MinValue. The count of reports resets to 0 once the unfinished count drops back
        /// to the limit or below, so a later overload can report again.
        /// </summary>
        public void SystemHealthCheck()
        {
            try
            {
                int uCount = RequestInfo.m_RequestCount - RequestInfo.m_ResponseCount;
                if (uCount > MAXUNFINISHEDREQUESTED)
                {
                    if (m_SystemHealthErrorReportCount < 5)
                    {
                        m_SystemHealthErrorReportCount++;
                        StringBuilder RepBuild = new StringBuilder();
                        RepBuild.AppendFormat("*\r\nSystemHealthCheck UnfinishedCount: {0}, CurrentProcess Thread Count: {1}\r\n",
                            uCount, Process.GetCurrentProcess().Threads.Count.ToString());
                        RepBuild.Append(AppPerformance.GetPerformanceInfo(""));
                        RepBuild.Append("\r\n");
                        BuildPerformanceInfo(RepBuild);


                        foreach (RequestInfo request in RequestInfo.RquestList)
                        {
                            if (request != null)
                            {
                                if (request.End == DateTime.MinValue)
                                {
                                    RepBuild.AppendFormat("URL: {0}, Elapsed: {1}, Status: {2}\r\n",
                                        request.URL, request.Elapsed, request.Status);
                                }

                            }
                        }

                        SaveRuntimeMessage("DebugInfo.log", GetApplicationDefaultProcessHandle(), RepBuild.ToString());
                    }
                }
                else
                {
                    m_SystemHealthErrorReportCount = 0;
                }
            }
            catch (Exception ex)
            {
                DumpError(ex);
            }
        }

        /// <summary>
        /// Delete back up  file which earlier than Today - N days
        /// </summary>
        public void DeleteBackupFile(String dbname)
        {
            // DELETEAFTER values below 2, including a missing setting if it reads as 0, turn
            // deletion off. Only the one backup dated exactly that many days back is targeted. For
            // example, with 7 the file for today minus seven days is deleted, and older files are
            // left as they are.
            Int32 BackupDays = GetXMLSettingNumber("AUTOBACKUP", "DELETEAFTER");
            if (BackupDays < 2)
                return;

            DateTime tgt = DateTime.Today.AddDays(0 - BackupDays);

            // Do not clean up okd sunday backups if set
            if (tgt.DayOfWeek == DayOfWeek.Sunday && IsSetToOn(GetXMLElementValue("AUTOBACKUP", "KEEPSUNDAY")))
                return;

            String bkFile = GetXMLElementValue("AUTOBACKUP", "BACKUPPATH");
            // Backup paths shorter than five characters fall back to the working folder. The file
            // name is the path, the database name, yyyyMMdd and .bak joined with no separator, so
            // the path must end with a separator.
            if (bkFile == null || bkFile.Length < 5)
                bkFile = _staticWorkingDir;
            bkFile = bkFile + dbname + tgt.ToString("yyyyMMdd") + ".bak";

            String rarFile = GetXMLElementValue("AUTOBACKUP", "RARPATH");
            // The .rar name is built only when RARPATH is longer than two characters. Otherwise
            // the raw value is kept, and the length-over-5 check below skips deleting it.
            if (rarFile != null && rarFile.Length > 2)
                rarFile = rarFile + dbname + tgt.ToString("yyyyMMdd") + ".rar";

            // Local file request
            String InsightCmmd = GetSQLServerURL();
            // With no SQL server URL, the files are deleted from the local disk, and a missing
            // file is ignored.
            if (InsightCmmd == null || InsightCmmd.Length == 0)
            {
                try
                {
                    RuntimeInfoWriter.RuntimeReport(" File={0}", bkFile);
                    if (bkFile != null && bkFile.Length > 5)
                        File.Delete(bkFile);
                }
                catch (FileNotFoundException)
                {

                }

                try
                {
                    RuntimeInfoWriter.RuntimeReport(" File={0}", rarFile);
                    if (rarFile != null && rarFile.Length > 5)
                        File.Delete(rarFile);
                }
                catch (FileNotFoundException)
                {

                }

                return;
            }

            // Remote file request
            StringBuilder CommandStr = new StringBuilder(InsightCmmd);
            CommandStr.Append("$del&target=");
            CommandStr.Append(bkFile);

            String strResponse = "";
            GetHtmlPage(CommandStr.ToString(), null, null, ref strResponse);
            RuntimeInfoWriter.RuntimeReport(" File={0}", bkFile);

            StringBuilder CommandStr2 = new StringBuilder(InsightCmmd);
            CommandStr2.Append("$del&target=");
            CommandStr2.Append(rarFile);

            GetHtmlPage(CommandStr2.ToString(), null, null, ref strResponse);
            RuntimeInfoWriter.RuntimeReport(" File={0}", rarFile);
        }

        /// <summary>
        /// The backup name has no date, so each run replaces the same .bak file; SQLBackup uses
        /// WITH INIT. RarPath is null, so no archive is made.
        /// </summary>
        public void SimpleDatabaseBackup(String dbname)
        {
            String bkFile = GetXMLElementValue("AUTOBACKUP", "BACKUPPATH");
            if (bkFile == null || bkFile.Length < 5)
                bkFile = _staticWorkingDir;
            bkFile = bkFile + dbname + ".bak";

            CreateAccessLog("SYS", null, 0, "SQL Backup");

            RuntimeInfoWriter.RuntimeReport(SQLBackup(dbname, null, bkFile));
        }

        /// <summary>
        /// m_BackupInProcess stops a second backup from starting while one runs, and the call
        /// returns the refusal text instead. The flag is cleared in finally, so a failed backup
        /// does not block later ones. On the normal path the return value is an empty string.
        /// </summary>
        public virtual String StoreProcedureBackup(String Procedure, String DataBase, String TargerDir, String BackupDir, String FileName, int options)
        {
            if (m_BackupInProcess)
            {
                RuntimeInfoWriter.RuntimeReport("Backup In Process, Can't start anthor one");
                return "Backup In Process, Can't start anthor one";
            }

            m_BackupInProcess = true;
            m_BackupStartTime = DateTime.Now;

            Stopwatch sw = Stopwatch.StartNew();
            StringBuilder CommandStr = new StringBuilder();
            BzObject Data = new BzObject(GetDefaultProcessHandle());
            // The command may run for up to 10800 seconds (3 hours) and is not retried on timeout.
            Data.CommandTimeout = 10800;      // Time out - 3 Hour
            Data.m_TimeoutRetry = false;

            try
            {
                RuntimeInfoWriter.RuntimeReport("DataBase={0}, TargerDir={1}, BackupDir={2}, Options={3}", DataBase, TargerDir, BackupDir, options);
 
                Data.AddInputParameter("@DataBase", XDbType.NVARCHAR, 20, (Object)DataBase);
                Data.AddInputParameter("@BackupDir", XDbType.NVARCHAR, 100, (Object)BackupDir);
                Data.AddInputParameter("@TargerDir", XDbType.NVARCHAR, 120, (Object)TargerDir);
                Data.AddInputParameter("@FileName", XDbType.NVARCHAR, 100, (Object)FileName);
                Data.AddInputParameter("@Options", XDbType.INT, 0, (Object)options);

                Data.ExecuteStoreProcedure(Procedure);

                RuntimeInfoWriter.RuntimeReport(" Database Backup:{0} Successful;", DataBase);
               
            }

            catch (Exception ex)
            {
                DumpError(ex);
                RuntimeInfoWriter.RuntimeReport(" Database Backup:{0} Failure ", DataBase);
            }

            finally
            {
                Data.Dispose();
                m_BackupInProcess = false;
            }

            RuntimeInfoWriter.RuntimeReport(" StoreProcedureBackup:{0}({1}) Seconds", sw.Elapsed.ToString(), sw.Elapsed.TotalSeconds);
            return CommandStr.ToString();
        }

        /// <summary>
        /// Builds and runs a BACKUP DATABASE statement. Closing brackets in the name are doubled
        /// for the identifier, and single quotes are doubled inside the string literals. WITH INIT
        /// overwrites the existing backup sets in the target file. Rar.exe archives the file only
        /// when the backup succeeded and RarPath is given. Every path returns an empty string.
        /// </summary>
        public virtual String SQLBackup(String DataBase, String RarPath, String BackupDir)
        {
            String DoStr = null;
            StringBuilder CommandStr = new StringBuilder();
            BzObject Data = new BzObject(GetDefaultProcessHandle());

            try
            {
                if (BackupDir == null)
                    return CommandStr.ToString();

                String SafeDataBase = DataBase ?? "";
                DoStr = "BACKUP DATABASE [" + SafeDataBase.Replace("]", "]]") + "] TO  DISK='" + BackupDir.Replace("'", "''") + "' WITH INIT, NOUNLOAD, NAME=N'" + SafeDataBase.Replace("'", "''") + " backup', NOSKIP, STATS=10, NOFORMAT";

                if (!Data.DirectExecute(DoStr))
                {
                    return CommandStr.ToString();
                }

                if (RarPath == null)
                {
                    return CommandStr.ToString();
                }

                ExternalCommand("\"C:\\Program Files\\WinRAR\\Rar.exe\" a " + RarPath + " " + BackupDir);
            }

            catch (Exception ex)
            {
                DumpError(ex);
            }

            finally
            {
                Data.Dispose();
            }
            return CommandStr.ToString();
        }

        /// <summary>
        /// Runs the KillAllProcess.sql install script against master with {DB} replaced by the
        /// database name. A script shorter than ten characters is treated as missing. GO is removed
        /// because DirectExecute sends the whole text as one batch, and errors from the script are
        /// not reported.
        /// </summary>
        public void KillDatabaseAllProcess(String DBName)
        {
            StringBuilder CommandStr = new StringBuilder();
            BzObject Data = new BzObject(GetDefaultProcessHandle());

            Data.SetConnectionString(GenerateConnectionString("Master"));

            try
            {
                String DoStr = LoadDataFileCache(m_RootDir + "Data\\Install\\KillAllProcess.sql");

                if (DoStr == null || DoStr.Length < 10)
                    return;

                DoStr = DoStr.Replace("GO", "");
                DoStr = DoStr.Replace("{DB}", DBName);
                Data.m_SuppressesErrorReport = true;
                Data.DirectExecute(DoStr);
            }

            catch (Exception ex)
            {
                DumpError(ex);
            }

            finally
            {
                Data.Dispose();
            }
        }

        /// <summary>
        /// Connects to master, drops any existing database with this name, and creates it empty.
        /// Any data already in a database of that name is lost. It returns the DirectExecuteForce
        /// result, or false if an exception was thrown.
        /// </summary>
        public Boolean CreateDatabase(String DBName)
        {
            StringBuilder CommandStr = new StringBuilder();
            BzObject Data = new BzObject(GetDefaultProcessHandle());

            Data.SetConnectionString(GenerateConnectionString("Master"));

            try
            {
                String SafeName = DBName ?? "";
                CommandStr.Append("IF EXISTS (SELECT [name] FROM Master..sysdatabases WHERE [name] = N'");
                CommandStr.Append(SafeName.Replace("'", "''"));
                CommandStr.Append("')\r\n");
                CommandStr.Append("BEGIN\r\n");
                CommandStr.Append("\tDROP DATABASE [");
                CommandStr.Append(SafeName.Replace("]", "]]"));
                CommandStr.Append("]\r\n");
                CommandStr.Append("END\r\n");


                CommandStr.Append("CREATE DATABASE [");
                CommandStr.Append(SafeName.Replace("]", "]]"));
                CommandStr.Append("]");

                Boolean rs = Data.DirectExecuteForce(CommandStr.ToString());
                RuntimeInfoWriter.RuntimeReport("ExecuteList script:{0}", CommandStr.ToString());
                return rs;
            }


            catch (Exception ex)
            {
                DumpError(ex);
            }

            finally
            {
                Data.Dispose();
            }

            return false;
        }

        /// <summary>
        /// Returns the StateData value of the first row matching the key and group, with single
        /// quotes in the key doubled.
        /// </summary>
        public static String ReadStateData(int GroupID, String StateKey)
        {
            String strQuery = "SELECT TOP 1 StateData FROM StateData WITH(NOLOCK) WHERE StateKey=N'" + (StateKey ?? "").Replace("'", "''") + "' AND LibraryID=" + GroupID.ToString();
            return m_Application.GetSingleColumnDataString(strQuery);
        }

        /// <summary>
        /// The date is converted to UTC and stored with DateTime.ToString() in the current
        /// culture's format, so readers must parse it with the same culture.
        /// </summary>
        public static void SaveStateData(int GroupID, String StateKey, DateTime dt)
        {
            SaveStateData(GroupID, StateKey, dt.ToUniversalTime().ToString());
        }

        public static void SaveStateData(int GroupID, String StateKey, int val)
        {
            SaveStateData(GroupID, StateKey, val.ToString());
        }

    }

}
