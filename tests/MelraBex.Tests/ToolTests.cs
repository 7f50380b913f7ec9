using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using MelraBex;
using Xunit;

namespace MelraBex.Tests
{
    // password codec, validation and text, file lists
    public class ToolTests
    {
        // ParseHTML: text characters come back one by one, a tag comes back as '\0' and is read with GetTag/BuildTag
        [Fact]
        public void ParseHtmlSplitsTextAndTags()
        {
            ParseHTML parse = new ParseHTML();
            parse.Source = "<A href=\"x.htm\" target=_blank nowrap>借书</a><!-- note --><img title = 'a b'>";
            StringBuilder text = new StringBuilder();
            List<AttributeList> tags = new List<AttributeList>();
            List<string> built = new List<string>();
            while (!parse.Eof())
            {
                char c = parse.Parse();
                if (c != '\0')
                {
                    text.Append(c);
                    continue;
                }
                tags.Add(parse.GetTag());
                built.Add(parse.BuildTag());
            }

            Assert.Equal("借书", text.ToString());
            Assert.Equal(new[] { "A", "/a", "!-- note --", "img" }, tags.Select(t => t.Name));
            Assert.Equal(new[] { "<A href=\"x.htm\" target=_blank nowrap>", "</a>", "<!-- note -->", "<img title='a b'>" }, built);
            // the first tag keeps its own attributes after the parser moved on
            Assert.Equal(new[] { "href", "target", "nowrap" }, tags[0].List.Select(a => a.Name));
            Assert.Null(tags[0][2].Value);
            Assert.Equal('\'', tags[3][0].Delim);
        }

        // ParseHTML: a '<' that starts no tag stays in the text
        [Fact]
        public void ParseHtmlKeepsLessThanInText()
        {
            ParseHTML parse = new ParseHTML();
            parse.Source = "1 <2 <b>借书</b>";
            StringBuilder text = new StringBuilder();
            while (!parse.Eof())
            {
                char c = parse.Parse();
                if (c != '\0')
                    text.Append(c);
            }
            Assert.Equal("1 <2 借书", text.ToString());
        }

        // XmlNodeUtility: XPath getters fall back to null / 0 / false / MinValue
        [Fact]
        public void XmlNodeUtilityTypedGetters()
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<BOOK id='7'><TITLE>借书</TITLE><PRICE>12.50</PRICE><DUE>2024-03-05</DUE><OPEN>True</OPEN><LENT>yes</LENT><COPIES>1</COPIES></BOOK>");

            Assert.Equal("借书", XmlNodeUtility.GetXmlValueByXPath(doc, "/BOOK/TITLE"));
            Assert.Equal("借书", XmlNodeUtility.GetElementText(doc.DocumentElement, "TITLE"));
            Assert.Equal(7, XmlNodeUtility.GetXmlValueByXPathInteger(doc, "/BOOK", "id"));
            Assert.Null(XmlNodeUtility.GetXmlValueByXPath(doc, "/BOOK", "missing"));
            Assert.Null(XmlNodeUtility.GetXmlValueByXPath(doc, "/BOOK/NONE"));
            Assert.Null(XmlNodeUtility.GetXmlValueByXPath(doc, ""));
            Assert.Equal(0, XmlNodeUtility.GetXmlValueByXPathInteger(doc, "/BOOK/TITLE"));
            Assert.Equal(12.50m, XmlNodeUtility.GetXmlValueByXPathDecimal(doc, "/BOOK/PRICE"));
            Assert.Equal(new DateTime(2024, 3, 5), XmlNodeUtility.GetXmlValueByXPathDateTime(doc, "/BOOK/DUE"));
            Assert.Equal(DateTime.MinValue, XmlNodeUtility.GetXmlValueByXPathDateTime(doc, "/BOOK/NONE"));
            Assert.True(XmlNodeUtility.GetXmlValueByXPathBoolean(doc, "/BOOK/OPEN"));
            Assert.True(XmlNodeUtility.GetXmlValueByXPathBoolean(doc, "/BOOK/COPIES"));
            Assert.False(XmlNodeUtility.GetXmlValueByXPathBoolean(doc, "/BOOK/LENT"));
            Assert.False(XmlNodeUtility.GetXmlValueByXPathBoolean(doc, "/BOOK/NONE"));
        }

        static void ClearAppDictionary()
        {
            ((System.Collections.IDictionary)typeof(AppDictionary).GetField("m_DictionaryList", BindingFlags.NonPublic | BindingFlags.Static)
                .GetValue(null)).Clear();
        }

        // AppDictionary: the shipped dictionary.xml (with a few entries added) read from <root>Data\ of the application
        [Fact]
        public void AppDictionaryPinyinFromDataFolder()
        {
            XmlDocument dict = new XmlDocument();
            dict.Load(Path.Combine(StartTests.SiteFolder, "Data", "dictionary.xml"));
            XmlNode pinyin = dict.SelectSingleNode("/DICTIONARY/PINYIN");
            pinyin.InnerXml += "<x KEYNAME='长' KEYVALUE='chang zhang'/><x KEYNAME='首' KEYVALUE='dup'/>";
            dict.DocumentElement.InnerXml += "<LABEL><x KEYNAME='home' KEYVALUE='首页'/></LABEL>";

            string root = Path.Combine(Path.GetTempPath(), "melrabex-dict-" + Guid.NewGuid().ToString("N")) + "/";
            Directory.CreateDirectory(root + "Data");
            dict.Save(root + "Data/dictionary.xml");
            ActiveUserList saved = ActiveUserList.m_Application;
            ClearAppDictionary();     // built once per process; an earlier start may have filled it
            try
            {
                ActiveUserList app = new ActiveUserList();
                app.m_RootDir = root;
                Assert.Equal("shou ye chang ", AppDictionary.GetAllPYLetters("首页abc长1"));   // first reading, first entry of a key
                Assert.Equal("首页", AppDictionary.GetValue("LABEL", "home"));
                Assert.Equal("", AppDictionary.GetValue("NOGROUP", "home"));
                Assert.Equal("", AppDictionary.GetAllPYLetters("书"));
            }
            finally
            {
                ClearAppDictionary();
                DataProcessorsBase.ShutdownAllService();   // the application object's thread pools, as AppFixture ends them
                ActiveUserList.m_Application = saved;
                Directory.Delete(root, true);
            }
        }

        // SplitString: call numbers / codes split at the first dash
        [Fact]
        public void SplitStringAtFirstDash()
        {
            SplitString parts = new SplitString("TS-2024-01");
            Assert.Equal("TS", parts.FristPart);
            Assert.Equal("2024-01", parts.SecondPart);
            parts = new SplitString("TS");
            Assert.Equal("TS", parts.FristPart);
            Assert.Null(parts.SecondPart);
        }

        // SysSetting: play scripts per content type from XML, with an empty entry for each listed type the XML lacks
        [Fact]
        public void SysSettingPlayScriptsRoundTrip()
        {
            SysSetting setting = new SysSetting();
            setting.m_MultimediaContentType = "video,audio";
            string xml = "<?xml version=\"1.0\" encoding=\"gb2312\"?><SysSettingData><m_PlayScriptsList>"
                + "<ContentPlayScripts><ContentType>video</ContentType><PlayScripts>play('视频')</PlayScripts></ContentPlayScripts>"
                + "</m_PlayScriptsList></SysSettingData>";
            Assert.True(setting.SetSystemSettingXML(xml));
            Assert.Equal("play('视频')", setting.m_PlayScriptsList["video"].PlayScripts);
            Assert.Null(setting.m_PlayScriptsList["audio"].PlayScripts);

            string saved = setting.GetSystemSettingXML();
            Assert.Contains("<ContentType>audio</ContentType>", saved);
            SysSetting again = new SysSetting();
            Assert.True(again.SetSystemSettingXML(saved));
            Assert.Equal(new[] { "video", "audio", "" }, again.m_PlayScriptsList.Keys);

            // rejected text keeps what was there
            Assert.False(setting.SetSystemSettingXML(""));
            Assert.False(setting.SetSystemSettingXML("<SysSettingData><m_PlayScriptsList>"));
            Assert.Equal(saved, setting.GetSystemSettingXML());
            Assert.Equal("play('视频')", setting.m_PlayScriptsList["video"].PlayScripts);
        }

        // WebPageLib number helpers, as the settings parsers use them on attribute text
        [Fact]
        public void ConvertToNumbersGiveZeroOnBadText()
        {
            Assert.Equal(-12, WebPageLib.ConvertToInt32("-12"));
            Assert.Equal(0, WebPageLib.ConvertToInt32("12a"));
            Assert.Equal(0, WebPageLib.ConvertToInt32(""));
            Assert.Equal(0, WebPageLib.ConvertToInt32(null));
            Assert.Equal(0, WebPageLib.ConvertToInt32("99999999999"));
            Assert.Equal(300, WebPageLib.ConvertToInt16("300"));
            Assert.Equal(0, WebPageLib.ConvertToInt16("40000"));
            Assert.Equal(ulong.MaxValue, WebPageLib.ConvertToInt64("18446744073709551615"));
            Assert.Equal(0UL, WebPageLib.ConvertToInt64("-5"));
            Assert.Equal(1.5, WebPageLib.ConvertToFloat("1.5"));
            Assert.Equal(0.0, WebPageLib.ConvertToFloat("abc"));
            Assert.Equal(12.50m, WebPageLib.ConvertToDecimal("12.50"));
            Assert.Equal(31, WebPageLib.ConvertHexToInt64("1F"));
            Assert.True(WebPageLib.IsDigit("-12"));
            Assert.False(WebPageLib.IsDigit("1-2"));
            Assert.False(WebPageLib.IsDigit(""));
        }

        // WebPageLib CP936 helpers: CSV import (Definitions.Import), upload file names (UploadPage)
        [Fact]
        public void Cp936AndUploadNameEncodings()
        {
            if (ActiveUserList.DefaultEncoder == null)
                ActiveUserList.DefaultEncoder = Encoding.GetEncoding(28591);   // as SystemInitialize sets it

            byte[] gb = WebPageLib.UTF8TOGB2312Array("借书");
            Assert.Equal(new byte[] { 0xBD, 0xE8, 0xCA, 0xE9 }, gb);
            Assert.Equal("借书", WebPageLib.GB2312ToUTF8(gb));
            Assert.Equal("借书 ABC,1", WebPageLib.GB2312ToUTF8("借书 ABC,1"));
            Assert.Equal("借书", WebPageLib.UTF8TOGB2312("借书"));
            // a UTF-8 file name the request read as Latin-1
            string posted = Encoding.GetEncoding(28591).GetString(Encoding.UTF8.GetBytes("借书.jpg"));
            Assert.Equal("借书.jpg", WebPageLib.UnicodeToUTF8(posted));
            Assert.Equal("E5809F41", WebPageLib.TextToHex("借A"));
        }

        // WebPageLib text helpers with callers: next log/image serial, AJAX item names, Chinese-only text
        [Fact]
        public void SerialAndTextCleanup()
        {
            Assert.Equal("Runtime_010", WebPageLib.GetNextSerialString("Runtime_009"));
            Assert.Equal("B-12-10", WebPageLib.GetNextSerialString("B-12-9 "));
            Assert.Equal("", WebPageLib.GetNextSerialString("abc"));
            Assert.Equal("reader_name", WebPageLib.RemovePunctuationAndSpace(" reader_name!"));
            Assert.Equal("读者姓名", WebPageLib.RemovePunctuationAndSpace("读者 姓名,"));
            Assert.Equal("第版借书ISBN", WebPageLib.RemoveNoneChineseText("第3版Ｖ２借书ISBN-7"));
        }

        // password codec (connection password in settings, terminal parameters): own text only
        [Fact]
        public void PasswordCodecRoundTrip()
        {
            string encoded = Utils.PasswordEncoding("借书证 pw-1");
            Assert.StartsWith("@@@", encoded);
            Assert.DoesNotContain("pw-1", encoded);
            Assert.Equal("借书证 pw-1", Utils.PasswordDecoding(encoded));
            Assert.Equal(encoded, Utils.PasswordEncoding(encoded));             // not encoded twice
            Assert.Equal("plain-pwd", Utils.PasswordDecoding("plain-pwd"));     // settings may hold clear text
            Assert.Equal("sa-pass", Utils.PasswordDecoding("@@" + Convert.ToBase64String(Encoding.UTF8.GetBytes("sa-pass"))));
            // the stored form: UTF-8 byte pairs swapped, all but the last pair
            Assert.Equal("@@@" + Convert.ToBase64String(Encoding.UTF8.GetBytes("badcef")), Security.StringEncoding("abcdef"));
        }

        static string TempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "melrabex-files-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        static string NewFile(string dir, string name, int size, DateTime written)
        {
            string file = Path.Combine(dir, name);
            File.WriteAllBytes(file, new byte[size]);
            File.SetLastWriteTime(file, written);
            return file;
        }

        // FileComparer: sorts file paths by name (case-insensitive), size or time
        [Fact]
        public void FileComparerSortsPaths()
        {
            string dir = TempDir();
            try
            {
                string a = NewFile(dir, "a.txt", 30, new DateTime(2020, 1, 1));
                string b = NewFile(dir, "B.txt", 10, new DateTime(2022, 1, 1));
                string c = NewFile(dir, "c.txt", 20, new DateTime(2021, 1, 1));
                string[] files = { c, b, a };

                Array.Sort(files, new FileComparer());
                Assert.Equal(new[] { a, b, c }, files);
                Array.Sort(files, new FileComparer(FileComparer.CompareBy.FileSize));
                Assert.Equal(new[] { b, c, a }, files);
                Array.Sort(files, new FileComparer(FileComparer.CompareBy.LastWriteTime));
                Assert.Equal(new[] { a, c, b }, files);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        // DiskFileItem: matching files of a folder, oldest written first; no folder gives null
        [Fact]
        public void DiskFileItemListsOldestFirst()
        {
            string dir = TempDir();
            try
            {
                string newer = NewFile(dir, "a.xml", 1, new DateTime(2024, 3, 5, 8, 30, 2));
                string older = NewFile(dir, "b.xml", 1, new DateTime(2024, 3, 5, 8, 30, 1));
                NewFile(dir, "c.txt", 1, new DateTime(2020, 1, 1));

                List<DiskFileItem> list = DiskFileItem.CheckBookingObject(dir, "*.xml");
                Assert.Equal(new[] { older, newer }, list.Select(f => f.FileName));
                Assert.Equal("20240305083001", list[0].SortKey);
                Assert.Null(DiskFileItem.CheckBookingObject(Path.Combine(dir, "none"), "*.xml"));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
