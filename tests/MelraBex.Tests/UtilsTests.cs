using System;
using System.IO;
using System.Linq;
using MelraBex;
using Xunit;

namespace MelraBex.Tests
{
    // Utils groups the jobs rest on, and ConstLabel's date formats in the search
    public class UtilsTests
    {
        [Fact]
        public void TypedValuesFallBackOnNullDBNullAndBadText()
        {
            Assert.Equal(0, Utils.GetObjectIntegerValue(null));
            Assert.Equal(0, Utils.GetObjectIntegerValue(DBNull.Value));
            Assert.Equal(0, Utils.GetObjectIntegerValue("借书"));
            Assert.Equal(42, " 42".GetObjectIntegerValue());
            Assert.Equal(0L, Utils.GetObjectlongValue(DBNull.Value));
            Assert.Equal(FormDataList.INVALIDDATETIME, Utils.GetObjectDateTimeValue(DBNull.Value));
            Assert.True(" On ".GetObjectStringBooleanValue());
            Assert.False(((string)null).GetObjectStringBooleanValue());
        }

        // appSettings come from the site's config file, so they are read in a domain whose config file carries them.
        [Fact]
        public void AppSettingsReadWithDefaults()
        {
            string config = Path.Combine(Path.GetTempPath(), "utilstests-" + Guid.NewGuid().ToString("N") + ".config");
            File.WriteAllText(config, "<configuration><appSettings><add key='TCPServiceIP' value='203.0.113.5'/>"
                + "<add key='MaxHistoryItem' value='30'/><add key='ThreadPoolSize' value='many'/><add key='EnableQueryLogs' value='On'/>"
                + "</appSettings></configuration>");
            AppDomain site = AppDomain.CreateDomain("site", null, new AppDomainSetup
            {
                ApplicationBase = Path.GetDirectoryName(typeof(UtilsTests).Assembly.Location),
                ConfigurationFile = config
            });
            try
            {
                site.DoCallBack(ReadSettings);
                Assert.Equal(new[] { "203.0.113.5", "", "30", "20", "500", "True", "False" }, (string[])site.GetData("settings"));
            }
            finally
            {
                AppDomain.Unload(site);
                File.Delete(config);
            }
        }

        private static void ReadSettings()
        {
            AppDomain.CurrentDomain.SetData("settings", new[] { Utils.GetConfiguration("TCPServiceIP"), Utils.GetConfiguration("LOGFILESPATH"),
                Utils.GetConfigurationInteger("MaxHistoryItem", 500).ToString(), Utils.GetConfigurationInteger("ThreadPoolSize", 20).ToString(),
                Utils.GetConfigurationInteger("MaxURLLength", 500).ToString(), Utils.GetConfigurationOnorOff("EnableQueryLogs").ToString(),
                Utils.GetConfigurationOnorOff("IsDevelopmentSite").ToString() });
        }

        // Split through the offline-mode WHERE parser: the caller drops the brackets left on each part.
        [Fact]
        public void WhereClauseSplitsAtAndOrOutsideQuotes()
        {
            ConditionCollection where = new ConditionCollection();
            where.ParseConditionClause(COLUMNTYPE._NVARCHAR, "h.bibid=3 AND h.note='x and y' or (h.status>=0 and h.copies=2)");
            Assert.Equal("AND OR AND NONE", string.Join(" ", where.Select(c => c.Operator)));
            Assert.Equal("x and y", where[1].Right.Value);
            Assert.Equal("status", where[2].Left.Token);
            Assert.Equal(2, where[3].Right.Value);
        }

        [Fact]
        public void GetNextNumberReadsTheNumberAfterItsPrefix()
        {
            Assert.Equal(5, new SQLColumn("convert(char(5), t.regdate) d", COLUMNTYPE._NVARCHAR).ConvertLength);
            // CSLN files mode (MelraBex.cs ProcessSQLQuery): RecordID>=0 is a start, a missing prefix is not
            Assert.Equal(0, Utils.GetNextNumber("SELECT * FROM BIBLIOGRAPHICS B WHERE B.RecordID>=0 ORDER BY B.RecordID", "WHERE B.RecordID>=", ' ', '\t'));
            Assert.Equal(1200, Utils.GetNextNumber("select * from bibliographics b where b.recordid>=1200\torder by 1", "WHERE B.RecordID>=", ' ', '\t'));
            Assert.True(Utils.GetNextNumber("SELECT * FROM BIBLIOGRAPHICS B", "WHERE B.RecordID>=", ' ', '\t') < 0);
        }

        // A whole-number search term compares as a number with the text of a cell
        [Fact]
        public void IntegerFilterMatchesTheNumberInACell()
        {
            Filters equal = new Filters(MATCHOPERATES.EQUAL, 12);
            Assert.True(equal.IsMathed("12"));
            Assert.False(equal.IsMathed("7"));
        }

        // A datetime shown in DATETIMEFORMAT (as BzObject shows columns) goes back in as a search term.
        [Fact]
        public void DateSearchRoundTripsConstLabelFormats()
        {
            DateTime from = new DateTime(2024, 3, 5, 8, 30, 0);
            string shown = from.ToString(ConstLabel.GetLabel(ConstLabel.LABEL.DATETIMEFORMAT));
            string to = new DateTime(2024, 3, 7).ToString(ConstLabel.GetLabel(ConstLabel.LABEL.DATETIMEEDITFMT));
            SQLQueryInfo query = new SQLQueryInfo();
            query.Add(new SQLQueryTerm("RegDate", shown + "|" + to, "", (short)COLUMNTYPE._DATETIME));
            Assert.Equal(" (RegDate>='2024-03-05 08:30:00' AND RegDate<'2024-03-08') ", query.GetQueryString());
            Assert.True(query[0].IsMathed(from.AddHours(1).ToString(ConstLabel.GetLabel(ConstLabel.LABEL.DATETIMEFORMAT))));
            Assert.False(query[0].IsMathed(from.AddMinutes(-1).ToString(ConstLabel.GetLabel(ConstLabel.LABEL.DATETIMEFORMAT))));
        }
    }
}
