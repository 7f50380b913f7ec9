using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Runtime.Serialization;
using MelraBex;
using Xunit;

namespace MelraBex.Tests
{
    // the data layer, the parts that need no server
    public class DataTests
    {
        // an OLE DB form of the SQL Server string (Provider=sqloledb) reaches SqlConnection without Provider=
        [Fact]
        public void SqlOleDbStringOpensSqlConnection()
        {
            BzObject.m_DataProvider = DATAPROVIDER.MSSQLDB;    // what the start picks for a sqloledb string
            using (var bz = new BzObject(new ProcessHandle(null, "Provider=SQLOLEDB;Data Source=127.0.0.1;Initial Catalog=WebSrv;User ID=sa;Password=x=y")))
            {
                Assert.IsType<SQLDBDataAccess>(bz.m_DataAccess);
                Assert.DoesNotContain("provider", bz.GetConnectionString().ToLower());
                var cs = new SqlConnectionStringBuilder(new SqlConnection(bz.GetConnectionString()).ConnectionString);
                Assert.Equal("127.0.0.1", cs.DataSource);
                Assert.Equal("WebSrv", cs.InitialCatalog);
                Assert.Equal("x=y", cs.Password);
            }
        }

        // the two documented input forms and the Oracle form, with the provider each one selects
        [Fact]
        public void ConnectionInfoForms()
        {
            try
            {
                Assert.Equal("user id=sa;password=a=b;database=Library;Pooling=false;server=db1",
                    new ConnectionInfo("user id=sa;password=a=b;initial catalog=Library;server=db1").BuildConnectionString());
                Assert.Equal(DATAPROVIDER.MSSQLDB, BzObject.m_DataProvider);
                string form2 = new ConnectionInfo("Provider=SQLOLEDB;Data Source=(local);Initial Catalog=Library;User Id=sa;Password=pw;").BuildConnectionString();
                var cs = new SqlConnectionStringBuilder(form2);
                Assert.Equal("(local)", cs.DataSource);
                Assert.Equal("Library", cs.InitialCatalog);
                Assert.Equal("sa", cs.UserID);
                Assert.Equal("Provider=MSDAORA;password=tiger;Persist Security Info=True;User ID=scott;Data Source=orcl",
                    new ConnectionInfo("Provider=MSDAORA;Data Source=orcl;User Id=scott;Password=tiger").BuildConnectionString());
                Assert.Equal(DATAPROVIDER.ORACLEDB, BzObject.m_DataProvider);
            }
            finally
            {
                BzObject.m_DataProvider = DATAPROVIDER.MSSQLDB;
            }
        }

        // with the Oracle provider a date-time is written in the form its TO_DATE mask reads
        [Fact]
        public void OracleDateTimesMatchTheirFormatMask()
        {
            try
            {
                BzObject.m_DataProvider = DATAPROVIDER.ORACLEDB;
                FormDataList row = new FormDataList();
                row.AddDateTimeItem("Due", new DateTime(2024, 1, 2, 15, 4, 5));
                Assert.Contains("due=TO_DATE('2024-01-02 15:04:05', 'YYYY-MM-DD  HH24:MI:SS')", row.GetSQLUpdateString("Loans", 7));
            }
            finally
            {
                BzObject.m_DataProvider = DATAPROVIDER.MSSQLDB;
            }
        }

        // search terms turned into the WHERE clause
        [Fact]
        public void SearchTermsToWhereClause()
        {
            var query = new SQLQueryInfo();
            query.Add(new SQLQueryTerm("Title", "O'Neil", null, MATCHOPERATES.PREFIX));
            query.Add(new SQLQueryTerm("Year", 2001, 2005));
            query.Add(new SQLQueryTerm("Created", "2023-01-01|2023-01-31", "", (short)COLUMNTYPE._DATE));
            query.Add(new SQLQueryTerm("Status", "1,2,'x'", "OR", MATCHOPERATES.INCLUDE));
            query.Add(new SQLQueryTerm("Author", "", null, MATCHOPERATES.PREFIX));
            query.Add(new SQLQueryTerm("12", "abc", null, MATCHOPERATES.MIDDLE));
            Assert.Equal(" (Title LIKE  N'O''Neil%' AND Year>=2001 AND Year<=2005 AND Created>='2023-01-01' AND Created<'2023-02-01'"
                + " OR Status in (1,2,N'x') AND (Keyword LIKE  N'%abc%' AND ItemID=12) ) ", query.GetQueryString());
        }

        [Fact]
        public void EmptyRangeTermIsRejected()
        {
            var query = new SQLQueryInfo();
            query.Add(new SQLQueryTerm("Created", "|", "", (short)COLUMNTYPE._DATE));
            Assert.Throws<SearchException>(() => query.GetQueryString());
            query[0].m_Term = "2023-13-45|";
            Assert.Throws<SearchException>(() => query.GetQueryString());
        }

        // a term matched in memory keeps what its WHERE clause keeps: both bounds, the whole last day, IN as list membership
        [Fact]
        public void SearchTermsMatchInMemoryAsInSql()
        {
            var year = new SQLQueryTerm("Year", 2001, 2005);
            Assert.True(year.IsMathed("2003"));
            Assert.True(year.IsMathed("2005"));
            Assert.False(year.IsMathed("2006"));
            Assert.True(new SQLQueryTerm("Created", "2023-01-01|2023-01-31", "", (short)COLUMNTYPE._DATE).IsMathed("2023-01-31 10:00:00"));
            var status = new SQLQueryTerm("Status", "10,2,'x'", "OR", MATCHOPERATES.INCLUDE);
            Assert.True(status.IsMathed("x"));
            Assert.False(status.IsMathed("1"));
        }

        static FormDataSets Holdings()
        {
            var table = new FormDataSets { DataName = "HOLDINGS" };
            table.AddDataColumn("RecordID", FormDataType.__INT);
            table.AddDataColumn("Title", FormDataType.__STRING);
            table.AddDataColumn("Price", FormDataType.__MONEY);
            table.AddDataColumn("Status", FormDataType.__INT);
            table.AddRowData(1, "Birds", 12.5m, 1).RecordID = 1;
            table.AddRowData(2, "Bees", 30m, 1).RecordID = 2;
            table.AddRowData(3, "Boats", 20m, 0).RecordID = 3;
            table.AddRowData(4, "Cats", 50m, 1).RecordID = 4;
            table.CreateIndex();
            return table;
        }

        // the offline SQL over an in-memory table: select with where, order by, top and columns
        [Fact]
        public void CacheSqlSelect()
        {
            var result = new CacheSQL("SELECT TOP 2 RecordID, Title FROM dbo.Holdings WITH(NOLOCK) WHERE Status=1 AND Title LIKE 'B%' OR Price>40 ORDER BY Price DESC")
                .ExecuteQuery(Holdings());
            Assert.Equal(2, result.Count);
            Assert.Equal(2, result.DataDefine.Count);
            Assert.Equal("Cats", result[0].ValueString("Title"));
            Assert.Equal("Bees", result[1].ValueString("Title"));
            Assert.Equal(2, result[1].ValueInt("RecordID"));
        }

        // insert takes the next identity; update changes every matching row
        [Fact]
        public void CacheSqlInsertUpdate()
        {
            var table = Holdings();
            Assert.Equal(5, new CacheSQL("INSERT INTO Holdings (Title, Price, Status) VALUES (N'O''Neil 室, Part 2', 9.5, 1)").ExecuteInsert(table));
            Assert.Equal("O'Neil 室, Part 2", table.FindObjects(5).ValueString("Title"));
            Assert.Equal(9.5m, table.FindObjects(5).ValueDecimal("Price"));
            Assert.Equal(2, new CacheSQL("UPDATE Holdings SET Status=2, Title='Sold''s' WHERE RecordID=5 OR Title='Cats'").ExecuteUpdate(table));
            Assert.Equal("Sold's", table.FindObjects(4).ValueString("Title"));
            Assert.Equal(2, table.FindObjects(5).ValueInt("Status"));
            Assert.Equal(1, table.FindObjects(1).ValueInt("Status"));
        }

        // what SerializationWriter writes, SerializationReader reads back, type by type
        [Fact]
        public void SerializationWriterReaderRoundTrip()
        {
            var when = new DateTime(2024, 5, 6, 7, 8, 9);
            var objects = new List<object> { null, true, (byte)2, (ushort)3, (uint)4, (ulong)5, (sbyte)-6, (short)-7, -8, -9L, '字',
                "借书证", 1.5f, 2.5, 3.5m, when, new byte[] { 9, 8 }, new[] { 'z', '中' } };
            var writer = SerializationWriter.GetWriter();
            writer.Write("借书证");
            writer.Write((string)null);
            ((BinaryWriter)writer).Write("cast");
            writer.Write(when);
            writer.Write(42);
            writer.Write(true);
            writer.WriteByteArray(null);
            writer.Write<object>(objects);
            writer.WriteObject(new SerialKey("A0001"));
            var info = new SerializationInfo(typeof(object), new FormatterConverter());
            writer.AddToInfo(info);

            var reader = SerializationReader.GetReader(info);
            Assert.Equal("借书证", reader.ReadString());
            Assert.Null(reader.ReadString());
            Assert.Equal("cast", reader.ReadString());
            Assert.Equal(when, reader.ReadDateTime());
            Assert.Equal(42, reader.ReadInt32());
            Assert.True(reader.ReadBoolean());
            Assert.Null(reader.ReadByteArray());
            IList<object> back = reader.ReadList<object>();
            Assert.Equal(objects.Count, back.Count);
            for (int i = 0; i < objects.Count; i++)
            {
                Assert.Equal(objects[i], back[i]);
                Assert.Equal(objects[i]?.GetType(), back[i]?.GetType());
            }
            Assert.Equal("A0001", ((SerialKey)reader.ReadObject()).FirstKey);
        }
    }
}
