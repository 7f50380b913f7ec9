using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MelraBex;
using Xunit;

namespace MelraBex.Tests
{
    // caches, trees, indexes and their backups; the site's caches read the site's database on the stand-in
    [Collection("SqlServer")]
    public class CacheTests : SiteDatabaseTests, IClassFixture<AppFixture>
    {
        public CacheTests(AppFixture app, SqlServerFixture sql) : base(app, sql)
        {
        }

        internal static int Insert(string table, params object[] items)
        {
            using (var row = new BzObject())
            {
                for (int i = 0; i < items.Length; i += 2)
                    row.AddItem((string)items[i], items[i + 1]);
                return row.Insert(table);
            }
        }

        // a search record for the keyword index, ordered by RecordID
        [Serializable]
        public class Book : ISearchComparable<Book>
        {
            public int RecordID { get; set; }
            public Book() { }
            public Book(int id) { RecordID = id; }
            public int CompareTo(int obj) { return RecordID.CompareTo(obj); }
            public int CompareTo(Book obj) { return RecordID.CompareTo(obj.RecordID); }
            public int CompareTo(Book obj, byte indexid) { return CompareTo(obj); }
            public bool Contains(Book obj, byte indexid) { return false; }
            public bool StartsWith(Book obj, byte indexid) { return false; }
            public bool IsEmpty(byte indexid) { return false; }
            public string GetText(byte indexid) { return ""; }
            public string GetDebugInfo() { return ""; }
        }

        // a keyword of the generic index
        public class Word : ISearchComparable<Word>
        {
            public int RecordID { get; set; }
            public string Text;
            public Word(string text) { Text = text; }
            public int CompareTo(int obj) { return RecordID.CompareTo(obj); }
            public int CompareTo(Word obj) { return string.CompareOrdinal(Text, obj.Text); }
            public int CompareTo(Word obj, byte indexid) { return CompareTo(obj); }
            public bool Contains(Word obj, byte indexid) { return Text.Contains(obj.Text); }
            public bool StartsWith(Word obj, byte indexid) { return Text.StartsWith(obj.Text); }
            public bool IsEmpty(byte indexid) { return Text.Length == 0; }
            public string GetText(byte indexid) { return Text; }
            public string GetDebugInfo() { return Text; }
        }

        [Serializable]
        public class Entry : ICacheBackupRestore
        {
            public int ID;
            public string Name;
            public int GetObjectBackupSize() { return 10; }
            public int GetObjectID() { return ID; }
        }

        // the page content cache: built once by the page's callback, served stale on USEEXPIRED, rebuilt when expired
        [Fact]
        public void PageContentCacheExpiresAndRebuilds()
        {
            int builds = 0;
            var cache = new ExpirableCacheContainer<string, PageContentData>("PageContentTest", 30, 0, page => { page.ContentData = "timer"; return true; });
            Predicate<PageContentData> builder = page => { page.ContentData = "html" + (++builds); return true; };
            Assert.Equal("html1", cache.GetCacheObject("p1", USECACHE.NORMAL, builder).ContentData);
            Assert.Equal("html1", cache.GetCacheObject("p1", USECACHE.NORMAL, builder).ContentData);
            cache.SetCacheExpired("p1");
            Assert.Equal("html1", cache.GetCacheObject("p1", USECACHE.USEEXPIRED, builder).ContentData);
            Assert.Equal("html2", cache.GetCacheObject("p1", USECACHE.NORMAL, builder).ContentData);
            cache.RebuildCache("p1");
            Assert.Equal("timer", cache.TryGetCacheObject("p1").ContentData);
        }

        [Fact]
        public void FailedBuildIsNotServed()
        {
            var cache = new ExpirableCacheContainer<string, PageContentData>("PageContentFail", 30, 0, null);
            Assert.Null(cache.GetCacheObject("p", USECACHE.NORMAL, page => false));
            Assert.False(cache.CacheExists("p"));
            cache.GetCacheObject("p", USECACHE.NORMAL, page => { page.ContentData = "old"; return true; });
            cache.SetCacheExpired("p");
            Assert.Null(cache.GetCacheObject("p", USECACHE.NORMAL, page => throw new InvalidOperationException()));
            Assert.Null(cache.GetCacheObject("p", USECACHE.REBUILD, page => false));     // a refused rebuild keeps the data
            Assert.Equal("old", cache.TryGetCacheObject("p").ContentData);
        }

        // a build that throws is tried again at the next read, after a lazy check and after a Rebuild
        [Fact]
        public void CacheBuildThatThrowsIsTriedAgain()
        {
            int tries = 0;
            var common = new CommonCacheContainer<int, IDNames<string>>(false, (c, rebuild) =>
            {
                if (++tries == 1) throw new InvalidOperationException();
                c.Add(1, new IDNames<string>("built", 1, null));
            });
            Assert.Null(common.TryGetCacheObject(1));
            Assert.Equal("built", common.TryGetCacheObject(1).DataName);

            NameCacheContainer<Favorite> names = null;
            names = new NameCacheContainer<Favorite>(rebuild =>
            {
                if (++tries % 2 == 1) throw new InvalidOperationException();
                names.BuildCache(3, f => { f.m_Name = "c"; return true; });
            });
            Assert.Null(names[3]);
            Assert.Equal("c", names[3].m_Name);
            names.Rebuild();
            Assert.Equal(0, names.Count);
            Assert.Equal("c", names[3].m_Name);
        }

        // the template cache: built on first use, rebuilt with rebuild=true after Invalidate
        [Fact]
        public void CommonCacheBuildsLazilyAndRebuildsAfterInvalidate()
        {
            var calls = new List<bool>();
            var cache = new CommonCacheContainer<int, IDNames<string>>(false, (c, rebuild) =>
            {
                calls.Add(rebuild);
                c.Add(1002, new IDNames<string>("tmpl" + calls.Count, 1002, null));
            });
            Assert.Equal("tmpl1", cache.TryGetCacheObject(1002).DataName);
            Assert.Equal("tmpl1", cache[1002].DataName);
            cache.Invalidate();
            Assert.Equal("tmpl2", cache.TryGetCacheObject(1002).DataName);
            Assert.Equal(new[] { false, true }, calls);
            cache.Invalidate();
            cache.SetLastModifed();         // data changed while the cache waits for its rebuild: it is still rebuilt
            Assert.Equal("tmpl3", cache.TryGetCacheObject(1002).DataName);

            // the site's template cache: the SystemData rows of library 1002, type 101
            int id = Insert("SystemData", "LibraryID", 1002, "DataType", 101, "DataName", "借阅通知");
            Insert("SystemData", "LibraryID", 1002, "DataType", 102, "DataName", "other");
            IDNames<string> template = Assert.Single(App.m_TemplateCache.CacheList);
            Assert.Equal(id, template.DataID);
            Assert.Equal("借阅通知", template.DataName);
        }

        // the CSLN file cache stores the data UpdateCache gives it
        [Fact]
        public void CommonExpirableCacheUpdateStoresNewData()
        {
            var cache = new ExpirableCommonCacheContainer<string, FormDataSets>("CSLNFilesTest");
            var first = new FormDataSets();
            var second = new FormDataSets();
            cache.UpdateCache("USERPROFILE", first);
            Assert.Same(second, cache.UpdateCache("USERPROFILE", second));
            Assert.Same(second, cache.TryGetCacheObject("USERPROFILE"));
        }

        static BzObject CatalogRow(int id, int parent, string title)
        {
            var row = new BzObject(new ProcessHandle(null, "server=127.0.0.1;database=WebSrv"));
            row.RecordID = id;
            row.AddItem("ParentID", parent);
            row.AddItem("Title", title);
            row.AddItem("DocType", 0);
            return row;
        }

        // a page catalogue built from rows as DocumentsObject does, and its JSON for the tree widget
        [Fact]
        public void PageCatalogTreeFromRowsToJson()
        {
            var tree = new PageCatalogTree();
            tree.Root = new CacheTreeNode<PageCatalog>(null, 1, "Guide");
            tree.CacheList.Add(1, tree.Root);
            Assert.NotNull(tree.BuildPageCatalogTreeNode(CatalogRow(10, 1, "Ch1 \"Start\"")));
            tree.BuildPageCatalogTreeNode(CatalogRow(11, 10, "Sec1 Intro"));
            Assert.Null(tree.BuildPageCatalogTreeNode(CatalogRow(12, 99, "Orphan")));
            Assert.Equal(10, tree.GetChildren(1).Single().RecordID);
            Assert.Equal(2, tree.GetTreeNode(11).Level);
            Assert.Empty(tree.GetChildren(11));
            Assert.Equal("[\r\n{\"id\":\"1\",\"text\":\"Guide\",\"children\":[\r\n{\"id\":\"10\",\"text\":\"Ch1\",\"title\":\"\\\"Start\\\"\",\"children\":[\r\n"
                + "{\"id\":\"11\",\"text\":\"Sec1\",\"title\":\"Intro\"}\r\n]}\r\n]}\r\n]", tree.ToTreeJson(true));
        }

        // the province tree from the Provinces and 市县表 rows: a city's name with its province, a province's cities (none for a province without)
        [Fact]
        public void ProvinceTreeIsBuiltFromItsTables()
        {
            int province = Insert("Provinces", "Province", "浙江");
            int city = Insert("市县表", "省", province, "市县", "杭州");
            int noCities = Insert("Provinces", "Province", "江苏");
            Assert.Equal("浙江,杭州", ProvinceInfoCache.GetCityName(city));
            Assert.Equal("县-" + city, Assert.Single(ProvinceInfoCache.GetProvinceCityList(province.ToString())).Key);
            Assert.Empty(ProvinceInfoCache.GetProvinceCityList(noCities.ToString()));
        }

        // statistics roll up from the leaves to the root in a tree built with Add
        [Fact]
        public void UnionStatisticsTreeRollsUpFromLeaves()
        {
            var tree = new UnionStatisticsTree(1, "All") { NumberOfColmuns = 1 };
            var province = tree.Add(tree.Root, 2, "Province", null);
            tree.Add(province, 3, "CityA", new NumberReportLine(1) { m_ItemList = new double[] { 5 } });
            tree.Add(province, 4, "CityB", new NumberReportLine(1) { m_ItemList = new double[] { 7 } });
            tree.Add(tree.Root, 5, "Other", new NumberReportLine(1) { m_ItemList = new double[] { 1 } });
            tree.CalculateSummery();
            Assert.Equal(12, tree[2].m_ItemList[0]);
            Assert.Equal(13, tree[1].m_ItemList[0]);
        }

        static MemoryCacheStringIndex<Book> BuildKeywordIndex()
        {
            var index = new MemoryCacheStringIndex<Book>("Title");
            index.AddItem("history", new Book(3));
            index.AddItem("art", new Book(1));
            index.AddItem("historical", new Book(2));
            index.AddItem("history", new Book(4));
            index.AddItem("prehistory", new Book(5));
            index.SortAndDeduce();
            return index;
        }

        static int[] IDs(IEnumerable<Book> list)
        {
            return list.Select(b => b.RecordID).OrderBy(i => i).ToArray();
        }

        // keyword lookups by exact, beginning and partial match; updates land in the pending list
        [Fact]
        public void KeywordIndexExactStartPartial()
        {
            var index = BuildKeywordIndex();
            Assert.Equal(4, index.Count);
            Assert.Equal(new[] { 3, 4 }, IDs(index.GetObjectList("history", 0)));
            Assert.Equal(new[] { 2, 3, 4 }, IDs(index.GetObjectList("histor", 1)));
            Assert.Equal(new[] { 2, 3, 4, 5 }, IDs(index.GetObjectList("histor", 2)));
            Assert.Empty(index.GetObjectList("histor", 0));
            index.UpdateItem("historian", new Book(6));
            Assert.Equal(new[] { 2, 3, 4, 6 }, IDs(index.GetObjectList("histor", 1)));
            index.RemoveEntry("history", new Book(3));
            Assert.Equal(new[] { 4 }, IDs(index.GetObjectList("history", 0)));
        }

        // the connection log: an empty slot reads as nothing, and a full log does not hang the next open
        [Fact]
        public void FullConnectionLogDoesNotHang()
        {
            var log = new CacheConservation<ConnectionObj>(2);
            Assert.Null(log[1]);
            var open = System.Threading.Tasks.Task.Run(() => { for (int i = 0; i < 3; i++) log.AddCache(new ConnectionObj()); });
            Assert.True(open.Wait(5000));
        }

        // a cache enumerator with a maximum, a reverse walk over a window of tree children, a binary tree built twice
        [Fact]
        public void EnumeratorLimitTreeWindowAndRebuiltCount()
        {
            Assert.Equal(new[] { 5, 4 }, new CacheEnumerator<int>(new List<int> { 1, 2, 3, 4, 5 }, 2).ToArray());
            var node = new CacheTreeNode<int>(null, 1, "root");
            for (int i = 0; i < 5; i++) node.Add(10 + i, "c" + i, i);
            var seen = new List<int>();
            node.NavigatorObjectsReverse(1, 2, n => { seen.Add(n.Data); return true; });
            Assert.Equal(new[] { 2, 1 }, seen);
            var tree = new BinaryTree<int>();
            tree.BuildSmallTreeUsingRecursive(new List<int> { 1, 2, 3 });
            tree.BuildSmallTreeUsingRecursive(new List<int> { 1, 2, 3 });
            Assert.Equal(3, tree.Count);
        }

        // the integer index: deduced twice, a range ending at the first key, two pending updates of one key,
        // a pending item removed (also in the keyword index)
        [Fact]
        public void IntegerIndexDeduceRangeAndPendingUpdates()
        {
            var index = new MemoryCacheIntegerIndex<Book>("Year");
            index.AddItem(2000, new Book(2));
            index.AddItem(1990, new Book(1));
            index.AddItem(2000, new Book(3));
            index.AddItem(2010, new Book(4));
            index.GetSortAndDeduce();
            var deduced = index.GetSortAndDeduce();
            Assert.Equal(new[] { 2, 3 }, IDs(deduced.GetObjectList(2000, 0)));
            Assert.Equal(new[] { 1 }, IDs(deduced.GetMatchedRange(new IntegerIndexItem<Book>(1990), new IntegerIndexItem<Book>(1995))));
            deduced.UpdateItem(2020, new Book(5));
            deduced.UpdateItem(2020, new Book(6));
            Assert.Equal(new[] { 5, 6 }, IDs(deduced.GetObjectList(2020, 0)));
            deduced.UpdateItem(2030, new Book(7));
            deduced.RemoveEntry(2030, new Book(7));
            Assert.Empty(deduced.GetObjectList(2030, 0));
            var words = BuildKeywordIndex();
            words.UpdateItem("historian", new Book(6));
            words.RemoveEntry("historian", new Book(6));
            Assert.Empty(words.GetObjectList("historian", 0));
        }

        // the generic index: an item updated after the build is found by exact and beginning lookups
        [Fact]
        public void GenericIndexFindsUpdatedItem()
        {
            var index = new MemoryCacheIndex<Word, Book>(1);
            index.AddItem(new Word("history"), new Book(3));
            index.UpdateItem(new Word("historian"), new Book(6));
            Assert.Equal(new[] { 6 }, IDs(index.GetObjectList(new Word("historian"))));
            Assert.Equal(new[] { 3, 6 }, IDs(index.GetObjectList(new Word("histor"), INDEXMATCHTYPE.STARTMATCH)));

            var single = new MemoryCacheIndex<Word, Book>(1);      // one entry survives its deduction
            single.AddItem(new Word("novel"), new Book(8));
            Assert.Equal(new[] { 8 }, IDs(single.GetSortAndDeduce().GetObjectList(new Word("novel"))));
        }

        // a record cache sorted by its values keeps each entry under its key, also one whose record id was never set;
        // a page of it starts at its offset and holds its count
        [Fact]
        public void RecordCacheSortKeepsEachEntryUnderItsKey()
        {
            var cache = new RecordCacheContainer<Favorite>();
            cache.BuildCache(5, f => { f.m_Name = "b"; return true; });
            cache.BuildCache(2, f => { f.m_Name = "a"; return true; });
            cache.Sort((x, y) => string.CompareOrdinal(x.m_Name, y.m_Name));
            Assert.Equal(new[] { "a", "b" }, cache.Values.Select(f => f.m_Name));
            Assert.Equal("b", cache[5].m_Name);
            var page = new List<string>();
            Assert.Equal(1, cache.NavigatorObjects(1, 1, f => { page.Add(f.m_Name); return true; }));
            Assert.Equal(new[] { "b" }, page);
        }

        // the membership sets and their AND / XOR / OR over SerialObjectList
        [Fact]
        public void MembershipSetOperators()
        {
            var groups = new IDMembershipContainer();
            foreach (int id in new[] { 5, 1, 3, 7 }) groups.AddIDCache(100, id);
            foreach (int id in new[] { 3, 4, 5 }) groups.AddIDCache(200, id);
            groups.AddIDCache(300, 100);
            groups.AddIDCache(300, 200);
            Assert.Equal(new[] { 1, 3, 5, 7 }, groups.GetMemberList(100));
            Assert.Equal(new[] { 100, 200 }, groups.GetMembership(5));
            IDMembership a = groups.GetUnionMembers(100), b = groups.GetUnionMembers(200);
            Assert.Equal(new[] { 3, 5 }, (List<int>)(a & b));
            Assert.Equal(new[] { 1, 4, 7 }, (List<int>)(a ^ b));
            Assert.Equal(new[] { 1, 3, 4, 5, 7 }, (List<int>)(a | b));
            Assert.Equal(new[] { 1, 3, 4, 5, 7 }, ((List<int>)groups.GetUnionAllMembers(300)).Distinct());
            Assert.Empty(groups.GetMemberList(999));
        }

        // barcode serial numbers kept as ranges: merge on a gap filled, split on a removal
        [Fact]
        public void SerialKeyRangesMergeAndSplit()
        {
            var keys = new SerialKeyContainer();
            keys.SetHoldingBarcodeSerialKey("A0001", "A0005");
            Assert.True(keys.AddSerialKey("A0007"));
            Assert.Equal(2, keys.Count);
            Assert.True(keys.AddSerialKey("A0006"));
            Assert.Equal(1, keys.Count);
            Assert.Equal(7, keys.SerialKeyList[0].Count);
            Assert.False(keys.AddSerialKey("A0003"));
            Assert.True(keys.RemoveKey("A0004"));
            Assert.Equal("A0003", keys.SerialKeyList[0].LastKey);
            Assert.Equal("A0005", keys.FindSerialKey("A0006").FirstKey);
            Assert.Equal(3, keys.FindSerialKey("A0006").Count);
            Assert.Null(keys.FindSerialKey("A0004"));
        }

        [Fact]
        public void SerialKeyObjectFindsNoObjectForAKeyWithoutNumber()
        {
            var range = new SerialKeyObject<int>("A0001", 5);
            Assert.Equal(5, range.GetSerialKeyObject("A0001"));
            Assert.Equal(0, range.GetSerialKeyObject("ABC"));
        }

        // a descending row index built by FormDataSets still finds its keys
        [Fact]
        public void DescendingRowIndexFinds()
        {
            var rows = new FormDataSets();
            rows.AddDataColumn("Name", FormDataType.__STRING);
            rows.AddDataColumn("Qty", FormDataType.__INT);
            foreach (var n in new[] { "b", "a", "c", "a" }) rows.AddRowData(n, n.Length);
            var byName = rows.CreateStringCacheIndex("Name", true);
            Assert.Equal(2, byName.FindAll("a").Count);
            Assert.NotNull(byName.Find("c"));
            Assert.Null(byName.Find("z"));
        }

        // the membership cache backed up to a file and restored through SerializationWriter/Reader
        [Fact]
        public void MembershipBackupRestore()
        {
            string dir = Path.Combine(Path.GetTempPath(), "tcache-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                var groups = new IDMembershipContainer();
                groups.AddIDCache(100, 7);
                groups.AddIDCache(100, 2);
                groups.AddIDCache(200, 7);
                string file = Path.Combine(dir, "membership.cache");
                Assert.True(groups.BackupCache(file));
                var restored = IDMembershipContainer.RestoreCacheFromFile(file);
                Assert.Equal(new[] { 2, 7 }, restored.GetMemberList(100));
                Assert.Equal(new[] { 100, 200 }, restored.GetMembership(7));
                Assert.Null(IDMembershipContainer.RestoreCacheFromFile(Path.Combine(dir, "missing.cache")));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        // the keyword index backed up to an XML file and restored
        [Fact]
        public void KeywordIndexBackupRestore()
        {
            string file = Path.Combine(Path.GetTempPath(), "tcache-" + Guid.NewGuid().ToString("N") + ".xml");
            try
            {
                Assert.True(StringIndexItem<Book>.BackupCache(BuildKeywordIndex(), file));
                var restored = StringIndexItem<Book>.RestoreCacheFromFile(file);
                Assert.Equal("Title", restored.IndexName);
                Assert.Equal(new[] { 3, 4 }, IDs(restored.GetObjectList("history", 0)));
                Assert.Equal(new[] { 2, 3, 4 }, IDs(restored.GetObjectList("histor", 1)));
            }
            finally
            {
                File.Delete(file);
            }
        }

        // a chunked backup in several .cache files and the parallel restore in order
        [Fact]
        public void ChunkedBackupRestore()
        {
            string dir = Path.Combine(Path.GetTempPath(), "tcache-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                var list = Enumerable.Range(1, 5).Select(i => new Entry { ID = i, Name = "n" + i }).ToList();
                var processor = new CacheBackupRestoreProcessor<Entry>();
                string file = Path.Combine(dir, "entries");
                Assert.True(processor.BackupCache(list, file, 20, 0));
                Assert.Equal(2, processor.MaxFileNo);
                Assert.Equal(3, Directory.GetFiles(dir, "entries*.cache").Length);
                var restored = processor.RestoreIDDictionary(file, processor.MaxFileNo);
                Assert.Equal(new[] { 1, 2, 3, 4, 5 }, restored.Keys.OrderBy(k => k).ToArray());
                Assert.Equal("n4", restored[4].Name);
                Assert.Null(processor.RestoreCache(Path.Combine(dir, "none"), 2));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        // an offline data file saved to disk and loaded back
        [Fact]
        public void CSLNDataFileSaveLoad()
        {
            string dir = Path.Combine(Path.GetTempPath(), "tcache-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(dir);
            string saved = CSLNClientInfo.DataFilePath;
            try
            {
                CSLNClientInfo.DataFilePath = dir;
                var rows = new FormDataSets { DataName = "LOCATION" };
                rows.AddDataColumn("Name", FormDataType.__STRING);
                rows.AddDataColumn("Shelf", FormDataType.__INT);
                rows.AddRowData("Stack", 12).RecordID = 1;
                CSLNFilesDataAccess.SaveDatasets(rows);
                var loaded = CSLNFilesDataAccess.LoadCSLNFileCache("LOCATION");
                Assert.Equal("LOCATION", loaded.DataName);
                Assert.Equal("Stack", loaded[0].ValueString("Name"));
                Assert.Equal(12, loaded[0].ValueInt("Shelf"));
                Assert.Equal(1, loaded[0].RecordID);
            }
            finally
            {
                CSLNClientInfo.DataFilePath = saved;
                Directory.Delete(dir, true);
            }
        }

        // FormDataList (an ObjectIndexContainer) finds keys without case once it passes 10 items and is indexed
        [Fact]
        public void FormDataListKeyLookupPastTenItems()
        {
            var list = new FormDataList();
            for (int i = 0; i < 12; i++) list.AddItem("Field" + i, i);
            Assert.Equal(12, list.Count);
            Assert.Equal(CONTAINERTYPE.DICTIONARY, list.ContainerType);
            Assert.Equal(11, list.ValueInt("FIELD11"));
            list.AddItem("field3", 33);
            Assert.Equal(12, list.Count);
            Assert.Equal(33, list.ValueInt("Field3"));
            list.DelItem("Field0");
            Assert.Equal(11, list.ValueInt("field11"));
            Assert.False(list.ItemExist("Field0"));
            list.Append(new FormData("Extra", FormDataType.__INT, (object)7));      // an appended item is indexed too
            Assert.Equal(7, list.ValueInt("extra"));
        }

        // a negative 64-bit value and a subtraction from a missing item keep their sign
        [Fact]
        public void FormDataListValuesKeepTheirSign()
        {
            Assert.Equal(-5, FormDataList.CreateItem("n", (object)-5L).ToInteger);
            var list = new FormDataList();
            Assert.Equal(-3, list.SubtractValue("stock", 3));
            Assert.Equal(-3, list.ValueInt("stock"));
        }

        // a list encoded past 4095 characters, whose length prefix then takes four digits, decodes back
        [Fact]
        public void FormDataListLongEncodingDecodesBack()
        {
            var list = new FormDataList();
            list.AddItem("title", new string('x', 5000));
            list.AddItem("pages", 12);
            var back = new FormDataList();
            Assert.Equal(2, back.Decoding(list.Encoding()));
            Assert.Equal(new string('x', 5000), back.ValueString("title"));
            Assert.Equal(12, back.ValueInt("pages"));
        }

        // a module's list columns from its ListCollection setting, "<ctrl .../>script as title"
        [Fact]
        public void ModuleListColumnSplitsAtAs()
        {
            var row = new BzObject(new ProcessHandle(null, "server=127.0.0.1;database=WebSrv"));
            row.AddItem("ListCollection", "<ctrl width='80'/>LastName as Family");
            var module = new GMSModuleBase("", 0);
            module.SetModuleData(row, 0);
            ListItemDefine column = module.m_ListCollectionObject[0];
            Assert.Equal(new[] { "LastName", "Family", "80" }, new[] { column.m_ScriptText, column.m_Title, column.m_Width });
        }

        // a module with a master loads the master's controls that its own XMLSchema rows point at
        [Fact]
        public void ModuleWithAMasterLoadsTheControlsItsRowsPointAt()
        {
            int master = Insert("XMLSchema", "SchemaID", 7301, "ModuleID", 930, "Sequence", 1, "Name", "title", "Text", "Title");
            Insert("XMLSchema", "SchemaID", 7301, "ModuleID", 931, "MasterID", master, "Text", "题名");
            var row = new BzObject(new ProcessHandle(null, "server=127.0.0.1;database=WebSrv"));
            row.AddItem("Name", "local");
            row.AddItem("RecordID", 931);
            row.AddItem("MasterID", 930);
            var module = new GMSModule("", 7301);
            module.SetModuleData(row, 0);
            Assert.Equal(master, Assert.Single(module.AllValues).m_RecordID);
        }

        [Fact]
        public void ShortListLooksUpWithoutCase()
        {
            var list = new FormDataList();
            list.AddItem("Name", "a");
            list.AddItem("name", "b");
            Assert.Equal(1, list.Count);
            Assert.Equal("b", list.ItemString("NAME"));
        }
    }
}
