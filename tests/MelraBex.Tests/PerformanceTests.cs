using System;
using System.Threading;
using MelraBex;
using Xunit;

namespace MelraBex.Tests
{
    // request timing statistics (PerformanceAnalysis over WorkThreadPerformance's per-minute ring), the slow-request
    // log, and FlowSpeedAnalysis' moving window (its pool threads run under the application fixture)
    [Collection("SqlServer")]
    public class PerformanceTests : IClassFixture<AppFixture>
    {
        private readonly SqlServerFixture Sql;

        public PerformanceTests(AppFixture app, SqlServerFixture sql)
        {
            Sql = sql;
        }

        static void WaitFor(Func<bool> done)
        {
            for (int i = 0; i < 100 && !done(); i++)
                Thread.Sleep(20);
        }

        // request timing as the program uses it: finished pages are added per page name (case folded); the totals, the averages
        // and the per-page table of the report follow; negative spans are ignored
        [Fact]
        public void RequestsAreAveragedPerPageAndReported()
        {
            PerformanceAnalysis app = new PerformanceAnalysis(false, 0);
            app.AddRequestAsync("Home", 100, 1, null);
            app.AddRequestAsync("home", 301, 1, null);
            app.AddRequestAsync("Report", 50, 2, null);
            app.AddRequest("Report", -5, 2, null);
            app.AddRequest("Report", DateTime.Now.AddMilliseconds(-40), 2, null);
            WaitFor(() => app.TotalRequest == 4);

            Assert.Equal(4, app.TotalRequest);
            Assert.Equal(4, app.CurrentPeriodTotalRequest);
            double average = app.GetAverageTimeSpan();
            Assert.InRange(average, 122, 135);
            Assert.Equal(average, app.GetCurrentPeriodAverageTimeSpan());
            Assert.Contains("<span id=\"MILLISECONDSp\">" + (int)average + "</span> ms on <span id=\"REQUESTSp\">4</span> requests", app.GetPerformanceInfo("p"));

            string report = app.GetPerformanceReport();
            Assert.Contains("(CurrentPeriod 5 Mins)", report);
            int total = report.IndexOf("<td>---</td><td>4</td><td>" + (int)average + "</td><td>301</td>");
            int home = report.IndexOf("<td>home</td><td>2</td><td>200</td><td>301</td>");
            int page = report.IndexOf("<td>report</td><td>2</td>");
            Assert.True(total > 0 && home > total && page > home, report);
            Assert.DoesNotContain("<td>Home</td>", report);

            app.Reset();
            Assert.Equal(0, app.TotalRequest);
            Assert.Equal(0, app.GetAverageTimeSpan());
        }

        // only requests over 2 s of an analysis that keeps logs go to PerformanceLogs on the page-log database
        [Fact]
        public void SlowRequestsOfALoggingAnalysisGoToPerformanceLogs()
        {
            string pageLog = DataProcessorsBase.m_PageLogConnectionString;
            string name = "slow" + Guid.NewGuid().ToString("N").Substring(0, 8);
            try
            {
                DataProcessorsBase.m_PageLogConnectionString = Sql.ConnectionString;
                PerformanceAnalysis db = new PerformanceAnalysis(true, 0);
                db.AddRequestAsync(name.ToUpper(), 2001, 7, "SELECT 1");
                db.AddRequestAsync(name, 2000, 7, "at the limit");
                new PerformanceAnalysis(false, 0).AddRequestAsync(name, 5000, 7, "not logged");
                Assert.Equal(2, db.TotalRequest);

                using (BzObject bz = new BzObject(new ProcessHandle(null, Sql.ConnectionString)))
                {
                    Assert.True(bz.OpenQuery("SELECT Name, TimeSpan, GroupID, DebugInfo FROM PerformanceLogs WITH(NOLOCK) WHERE Name LIKE N'" + name + "%'"));
                    Assert.Equal(name, bz.ValueString("Name"));
                    Assert.Equal(2001, bz.ValueInt("TimeSpan"));
                    Assert.Equal(7, bz.ValueInt("GroupID"));
                    Assert.Equal("SELECT 1", bz.ValueString("DebugInfo"));
                    bz.MoveNext();
                    Assert.True(bz.EOF);
                    bz.CloseQuery();
                }
            }
            finally
            {
                DataProcessorsBase.m_PageLogConnectionString = pageLog;
            }
        }

        // the per-minute ring: each minute that passes empties its slot; a gap as long as the ring empties every slot;
        // the totals, the maximum and the timeouts are kept apart from the ring
        [Fact]
        public void RingSlotsAreEmptiedAsMinutesPass()
        {
            WorkThreadPerformance perf = new WorkThreadPerformance(3);
            perf.TimeoutLimit = 250;
            perf.AddMeasureVolume(100);
            perf.StartTime = DateTime.Now.AddSeconds(-90);          // minute 1
            perf.AddMeasureVolume(300);
            Assert.Equal(2, perf.CurrentPeriodTotalRequest);
            Assert.Equal(200, perf.CurrentPeriodAverageTimeSpan);

            perf.StartTime = DateTime.Now.AddSeconds(-210);         // minute 3: slots of minutes 2 and 3 (= 0) emptied
            perf.UpdateMeasureArray();
            Assert.Equal(1, perf.CurrentPeriodTotalRequest);
            Assert.Equal(300, perf.CurrentPeriodAverageTimeSpan);

            perf.StartTime = DateTime.Now.AddSeconds(-630);         // minute 10: every slot emptied
            perf.UpdateMeasureArray();
            Assert.Equal(0, perf.CurrentPeriodTotalRequest);
            Assert.Equal(0, perf.CurrentPeriodAverageTimeSpan);
            Assert.Equal(perf.StartTime.AddMinutes(10), perf.PeriodStart);

            Assert.Equal(2, perf.TotalProcessCount);
            Assert.Equal(200, perf.AverageTimeSpan);
            Assert.Equal(300, perf.MaxTimeSpan);
            Assert.Equal(1, perf.TimeoutCount);
            perf.Reset();                                           // the statistics start again
            Assert.Equal(0, perf.MaxTimeSpan);

            // a ring smaller than 2 gets the default 5 slots: the first minute's slot is still counted at minute 1
            WorkThreadPerformance small = new WorkThreadPerformance(1);
            small.AddMeasureVolume(10);
            small.StartTime = DateTime.Now.AddSeconds(-90);
            small.AddMeasureVolume(10);
            Assert.Equal(2, small.CurrentPeriodTotalRequest);
        }

        // busy score and idle rate: requests and busy time over the time since the oldest slot began
        [Fact]
        public void BusyScoreAndIdleRateAreTakenOverTheCurrentPeriod()
        {
            WorkThreadPerformance perf = new WorkThreadPerformance(3);
            perf.StartTime = DateTime.Now.AddSeconds(-(10 * 60 + 40));   // every slot begins at minute 10, 40 s ago
            for (int i = 0; i < 20; i++)
                perf.AddMeasureVolume(400);

            Assert.InRange(perf.CurrentPeriod.TotalSeconds, 40, 41);
            Assert.InRange(perf.CurrentPeriodBusyScore, 0.48, 0.5);
            Assert.InRange(perf.CurrentPeriodAccessTrafficAverage, 0.48, 0.5);
            Assert.InRange(perf.IdleRate, 79.5, 80.5);
        }

        // FlowSpeedAnalysis: volumes are summed over the last seconds of its window; older ones drop out
        [Fact]
        public void FlowSpeedSumsOnlyTheVolumesInsideItsWindow()
        {
            FlowSpeedAnalysis flow = new FlowSpeedAnalysis(1);
            flow.AddVolume(5);
            WaitFor(() => flow.VolumeSummmary == 5);
            flow.AddVolume(7);
            WaitFor(() => flow.VolumeSummmary == 12);
            Assert.Equal(12, flow.VolumeSummmary);
            Assert.True(flow.SecondSpeed > 0);

            Thread.Sleep(1100);
            flow.AddVolume(3);
            WaitFor(() => flow.VolumeSummmary == 3);
            Assert.Equal(3, flow.VolumeSummmary);
        }

        // check points: the title is formatted once, so a value with braces is kept as given
        [Fact]
        public void CheckPointTitleIsFormattedOnce()
        {
            ProcessTimeSpan span = new ProcessTimeSpan("Page");
            span.AddCheckPoint("Script:{0}", "if (a) {b();}");
            Assert.Equal("Script:if (a) {b();}", span.m_CheckPoint[0].Title);
        }

        // TrafficStatisticCalculator: the library's StatisticSummary counts each report in its minute
        [Fact]
        public void TrafficSummaryCountsEachReportInItsMinute()
        {
            var traffic = new TrafficStatisticCalculator<StatisticSummary>();
            DateTime now = DateTime.Now;
            traffic.ReportTraffic(now);
            traffic.ReportTraffic(now);
            traffic.ReportTraffic(now.AddMinutes(1));
            Assert.Equal(2, traffic[now].Summary.Summary);
            Assert.Equal(1, traffic[now.AddMinutes(1)].Summary.Summary);
        }

        // a report that starts before the upper calculator's first minute is merged with its counts,
        // and the lower calculator's own statistics stay as they were
        [Fact]
        public void TrafficCombineLeavesTheReportedStatisticsAlone()
        {
            var upper = new TrafficStatisticCalculator<StatisticSummary>();
            DateTime first = upper.FirstUnit.Time;
            upper.ReportTraffic(first);
            var report = new System.Collections.Generic.List<StatisticSummary> {
                new StatisticSummary { Time = first.AddMinutes(-1), Summary = 2 }, new StatisticSummary { Time = first, Summary = 3 } };
            upper.Combine(report);
            Assert.Equal(2, upper[first.AddMinutes(-1)].Summary.Summary);
            Assert.Equal(4, upper[first].Summary.Summary);
            Assert.Equal(3, report[1].Summary);
        }
    }
}
