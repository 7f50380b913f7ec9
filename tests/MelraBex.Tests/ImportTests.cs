using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using MelraBex;
using Xunit;

namespace MelraBex.Tests
{
    // CSV import with column mapping (MSExcelUtils, DataExchange), and the sheet rows that the Excel paths hand on
    public class ImportTests : IDisposable
    {
        readonly string file = Path.Combine(Path.GetTempPath(), "melrabex-import-" + Guid.NewGuid().ToString("N") + ".csv");

        public void Dispose()
        {
            File.Delete(file);
        }

        // CSV import as the program uses it: the header line places the mapped columns, each data line becomes a row under
        // the target names; a mapping whose column the file lacks is left out, template hint rows are skipped and
        // a blank line ends the file
        [Fact]
        public void CsvFileBecomesRowsUnderTheMappedNames()
        {
            File.WriteAllText(file, "Code,AUTHOR,title,Price\r\nx1,Lu Xun,呐喊,12\r\n必备,必备,可选,可选\r\nx3,Ba Jin\r\n\r\nx5,Lao She,茶馆,9\r\n", new UTF8Encoding(true));
            MSExcelUtils excel = new MSExcelUtils();
            excel.AddMapping("Title", "题名", 0);
            excel.AddMapping("Author", "责任者", 0);
            excel.AddMapping("ISBN", "isbn", 1);

            excel.ReadCSVData(file);

            Assert.Equal(2, excel.RowCount);
            ContainerCacheBase first = excel.ExcelContents[0];
            Assert.Equal("呐喊", first.ValueString("题名"));
            Assert.Equal("Lu Xun", first.ValueString("责任者"));
            Assert.Null(first["isbn"]);
            Assert.Equal(2, first.Count);
            Assert.Equal("Ba Jin", excel.ExcelContents[1].ValueString("责任者"));
            Assert.Null(excel.ExcelContents[1]["题名"]);
            Assert.Equal(2, excel.ColumnCount);
        }

        // without mappings every column is kept as C0, C1 ...; the widest row sets the column count; empty lines add nothing
        [Fact]
        public void LinesWithoutMappingKeepEveryColumn()
        {
            MSExcelUtils excel = new MSExcelUtils();
            excel.ImportLine("a,b");
            excel.ImportLine("c,d,e");
            excel.ImportLine("可选,x,y");

            Assert.Equal(2, excel.RowCount);
            Assert.Equal("b", excel.ExcelContents[0].ValueString("C1"));
            Assert.Equal("e", excel.ExcelContents[1].ValueString("C2"));
            Assert.Equal(3, excel.ColumnCount);
        }

        class CatalogImport : DataExchange
        {
            public readonly List<string> Lines = new List<string>();

            public CatalogImport() : base(new ProcessHandle((WebPageLib)null, ""))   // the import itself reads no database
            {
            }

            public override void LineImport()
            {
                Lines.Add(ItemString("Title") + "|" + ItemString("Author") + "|" + Count);
            }
        }

        // DataExchange: a GBK file is read line by line, each line's mapped values handed to the LineImport hook,
        // the items of the line before cleared first
        [Fact]
        public void GbkFileIsHandedLineByLineToTheImportHook()
        {
            File.WriteAllBytes(file, Encoding.GetEncoding(936).GetBytes("编号,书名,作者\r\n1,围城,钱锺书\r\n2,边城\r\n\r\n3,家,巴金\r\n"));
            CatalogImport import = new CatalogImport();
            import.AddMapping("书名", "Title", 0);
            import.AddMapping("作者", "Author", 0);

            import.Import(file);

            Assert.Equal(new[] { "围城|钱锺书|2", "边城||1" }, import.Lines);
        }

        // the mapping select: the exact name is chosen at 100, otherwise the first part of the source name
        // (before "(") is chosen when it is close enough
        [Fact]
        public void MappingSelectChoosesExactOrCloseNames()
        {
            MSExcelUtils excel = new MSExcelUtils();
            excel.AddMapping("Title(题名)", "title", 0);
            excel.AddMapping("Author", "author", 0);

            string exact = excel.BuildListControl("m1", "Author", 100);
            Assert.StartsWith("&nbsp;<select name='m1' size='1' width='100'><option value=\"\">", exact);
            Assert.Contains("<option value='Author' selected>Author </option>", exact);
            Assert.Contains("<option value='Title(题名)'>Title(题名) </option>", exact);

            string close = excel.BuildListControl("m2", "titel", 60);
            Assert.Contains("<option value='Title(题名)' selected>", close);
            Assert.Contains("<option value='Author'>", close);
            Assert.DoesNotContain("selected", excel.BuildListControl("m3", "titel", 61));
        }

        // the sheet rows (as GetExcelTables/UploadExcelFile hand them on): the first sheet of at least 3 columns is
        // read, its column names become the lower-case header (a column without a source name is not found), rows with
        // fewer than 2 filled cells are dropped
        [Fact]
        public void SheetRowsComeFromTheFirstWideSheet()
        {
            DataTable narrow = new DataTable("Notes$");
            narrow.Columns.Add("A");
            narrow.Columns.Add("B");
            narrow.Rows.Add("n1", "n2");
            DataTable books = new DataTable("Books$");
            books.Columns.Add("Title");
            books.Columns.Add("Author");
            books.Columns.Add("Year", typeof(int));
            books.Rows.Add("Fortress Besieged", "Qian Zhongshu", 1947);
            books.Rows.Add("Alone", "", DBNull.Value);
            books.Rows.Add("", "Ba Jin", 1933);

            MSExcelUtils excel = new MSExcelUtils();
            excel.ExcelDataTables = new List<DataTable> { narrow, books };
            excel.ReadDataTable();

            Assert.Equal(2, excel.RowCount);
            Assert.Equal("Qian Zhongshu", excel.ExcelContents[0].ValueString("C1"));
            Assert.Equal("1933", excel.ExcelContents[1].ValueString("C2"));
            Assert.Equal(3, excel.ColumnCount);
            Assert.Equal(1, excel.FindColumnMappingIndex("author"));
            Assert.Equal("year", excel.FindColumnMapping("year").m_SourceName);
            excel.ColumnHeader[1].m_SourceName = "";              // a column taken out of the mapping
            Assert.Equal(-1, excel.FindColumnMappingIndex("author"));
            Assert.Null(excel.FindColumnMapping("author"));
        }
    }
}
