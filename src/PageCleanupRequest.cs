using System;
using System.Diagnostics;

namespace MelraBex
{
    /// <summary>
    /// The after-page work (performance statistics and logs) of a finished page, queued with its run time in milliseconds.
    /// </summary>
    [DebuggerDisplay("TimeSpan={TimeSpan}")]
    public class PageCleanupRequest : ProcesseRequest, IProcesseRequest<PageCleanupRequest>
    {
        public WebPageLib m_Page;

        public PageCleanupRequest()
        {
        }

        public PageCleanupRequest(WebPageLib page, int timespan)
        {
            m_Page = page;
            TimeSpan = timespan;
        }
    }
}
