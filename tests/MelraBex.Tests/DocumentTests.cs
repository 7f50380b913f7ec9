using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Threading;
using MelraBex;
using Xunit;

namespace MelraBex.Tests
{
    // the identity allocator (ItemIdentity) and the document cache (Documents); the discussion thread cache (TopicsMessage)
    [Collection("SqlServer")]
    public class DocumentTests : SiteDatabaseTests, IClassFixture<AppFixture>
    {
        private readonly SqlServerFixture Sql;
        // the thread cache and the document cache are static: each test takes topics of its own
        private static int lastTopic = 9000 + new Random().Next(100000);

        public DocumentTests(AppFixture app, SqlServerFixture sql) : base(app, sql)
        {
            Sql = sql;
        }

        private void Execute(string sql, params object[] values)
        {
            using (SqlConnection connection = new SqlConnection(Sql.ConnectionString))
            using (SqlCommand command = new SqlCommand(sql, connection))
            {
                for (int i = 0; i < values.Length; i++)
                    command.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
                connection.Open();
                command.ExecuteNonQuery();
            }
        }

        private Identity NewIdentity(string key, int instance)
        {
            return new Identity(new ProcessHandle(null, Sql.ConnectionString), key, instance);
        }

        private FormDataRow IdentityRow(string key)
        {
            return BzObject.GetQueryFirstFormDataRow("SELECT IDValue, locktime, InstanceID FROM ItemIdentity WITH(NOLOCK) WHERE ItemKey='{0}'", key.Replace("'", "''"));
        }

        private int InsertDocument(string title, string text)
        {
            using (BzObject bz = new BzObject(new ProcessHandle(null, Sql.ConnectionString)))
            {
                bz.AddItem("LibraryID", 31);
                bz.AddItem("Title", title);
                bz.AddItem("text", text);
                bz.AddItem("DocType", 111);
                return bz.Insert("Documents");
            }
        }

        private static PageAttribute Topic()
        {
            PageAttribute page = new PageAttribute(JAAXPAGE.HOME);
            page.TopicID = Interlocked.Increment(ref lastTopic);
            page.TopicsType = (TOPICSTYPE)2;
            page.LibraryID = 31;
            page.UserID = 8;
            return page;
        }

        // a new key starts at 1 and is locked while held; Update stores the next number and unlocks
        [Fact]
        public void IdentityHandsOutNumbersInTurn()
        {
            string key = "0012-0345-7-" + Guid.NewGuid().ToString("N");
            Identity first = NewIdentity(key, 3);
            Assert.Equal(1, first.GetIdentity());
            FormDataRow row = IdentityRow(key);
            Assert.Equal(1, row.ValueInt("IDValue"));
            Assert.True(row.ValueDateTime("locktime") > DateTime.Now.AddMinutes(-1));
            Assert.Equal(3, row.ValueInt("InstanceID"));

            first.UpdateIdentity();
            row = IdentityRow(key);
            Assert.Equal(2, row.ValueInt("IDValue"));
            Assert.Equal("", row.ValueString("locktime"));
            Assert.Equal(0, row.ValueInt("InstanceID"));

            Identity second = NewIdentity(key, 4);
            Assert.Equal(2, second.GetIdentity());
            second.UpdateIdentity();
            Assert.Equal(3, IdentityRow(key).ValueInt("IDValue"));
        }

        // a held number comes back without a new one; Release hands it out again; Update/Release with
        // nothing held change nothing; a key with a quote is its own row
        [Fact]
        public void ReleasedIdentityIsHandedOutAgain()
        {
            string key = "O'Neil-" + Guid.NewGuid().ToString("N");
            Identity holder = NewIdentity(key, 5);
            Assert.Equal(1, holder.GetIdentity());
            holder.UpdateIdentity();
            Assert.Equal(2, holder.GetIdentity());
            Assert.Equal(2, holder.GetIdentity());
            holder.ReleaseIdentity();
            FormDataRow row = IdentityRow(key);
            Assert.Equal(2, row.ValueInt("IDValue"));
            Assert.Equal("", row.ValueString("locktime"));

            holder.UpdateIdentity();   // nothing held: no step
            holder.ReleaseIdentity();
            Assert.Equal(2, IdentityRow(key).ValueInt("IDValue"));

            Identity next = NewIdentity(key, 6);
            Assert.Equal(2, next.GetIdentity());
            next.UpdateIdentity();
            Assert.Equal(3, IdentityRow(key).ValueInt("IDValue"));
            Assert.Equal(1, BzObject.SQLGetIntValue("SELECT COUNT(*) FROM ItemIdentity WITH(NOLOCK) WHERE ItemKey='{0}'", key.Replace("'", "''")));
        }

        // a number held by another caller is not handed out (0 after the tries); a lock older than five
        // minutes counts as free
        [Fact]
        public void LockedIdentityIsNotHandedOutTwiceUntilTheLockIsStale()
        {
            string key = "locked-" + Guid.NewGuid().ToString("N");
            Identity holder = NewIdentity(key, 1);
            Assert.Equal(1, holder.GetIdentity());

            Identity waiting = NewIdentity(key, 2);
            Assert.Equal(0, waiting.GetIdentity());
            holder.UpdateIdentity();
            Assert.Equal(2, IdentityRow(key).ValueInt("IDValue"));

            Execute("UPDATE ItemIdentity SET locktime=@p0, InstanceID=9 WHERE ItemKey=@p1", DateTime.Now.AddMinutes(-10), key);
            Identity late = NewIdentity(key, 7);
            Assert.Equal(2, late.GetIdentity());
            Assert.Equal(7, IdentityRow(key).ValueInt("InstanceID"));
            late.UpdateIdentity();
            Assert.Equal(3, IdentityRow(key).ValueInt("IDValue"));
        }

        // a document is loaded from Documents once and its text served from the cache
        [Fact]
        public void DocumentTextComesFromTheDocumentCache()
        {
            int id = InsertDocument("Opening hours", "<@@!@@><p>Mon-Fri 9-17</p>");
            Assert.Null(SearchableContent.TryGetCacheObject(id));

            Assert.Equal("<p>Mon-Fri 9-17</p>", SearchableContent.GetDocumentText(id));
            DocumentsObject doc = SearchableContent.TryGetCacheObject(id);
            Assert.NotNull(doc);
            Assert.Equal("Opening hours", doc.Title);
            Assert.Equal(31, doc.GroupID);
            Assert.Equal(id, doc.DocRootID);
            Assert.Same(doc, SearchableContent.GlobalDocumentsObject(id));
        }

        // a document built into a library's content after its documents were loaded is listed with them
        [Fact]
        public void DocumentBuiltAfterTheContentWasLoadedIsListed()
        {
            SearchableContent content = new SearchableContent(31, null);
            content.NavigatorSortObjects(doc => true);      // loads the library's documents
            int id = InsertDocument("Late news", "after the load");
            content.BuildDocumentsObject(BzObject.GetQueryFirstFormDataRow("SELECT *, 0 as DocId FROM Documents WITH(NOLOCK) WHERE RecordID={0}", id));
            var listed = new List<int>();
            content.NavigatorSortObjects(doc => { listed.Add(doc.RecordID); return true; });
            Assert.Contains(id, listed);

            int next = InsertDocument("Later news", "after the load");     // a page of one holds one document
            content.BuildDocumentsObject(BzObject.GetQueryFirstFormDataRow("SELECT *, 0 as DocId FROM Documents WITH(NOLOCK) WHERE RecordID={0}", next));
            Assert.Equal(1, content.NavigatorSortObjects(0, 1, doc => true));
        }

        // a cached document is not read again until ReadLoadData; a missing one is not cached, so a row
        // that appears later is found
        [Fact]
        public void CachedDocumentIsReloadedOnlyOnRequestAndMissesAreNotCached()
        {
            int id = InsertDocument("Rules", "old rules");
            DocumentsObject doc = SearchableContent.GlobalDocumentsObject(id);
            Assert.Equal("old rules", doc.Text);

            Execute("UPDATE Documents SET text=@p0, Title=@p1 WHERE RecordID=@p2", "new rules", "House rules", id);
            Assert.Same(doc, SearchableContent.GlobalDocumentsObject(id));
            Assert.Equal("old rules", SearchableContent.GetDocumentText(id));
            SearchableContent.ReadLoadData(id);
            Assert.Same(doc, SearchableContent.GlobalDocumentsObject(id));
            Assert.Equal("new rules", SearchableContent.GetDocumentText(id));
            Assert.Equal("House rules", doc.Title);

            int missing = id + 1;
            Assert.Null(SearchableContent.GlobalDocumentsObject(missing));
            Assert.Equal("", SearchableContent.GetDocumentText(missing));
            Assert.Null(SearchableContent.TryGetCacheObject(missing));
            Assert.Equal(missing, InsertDocument("Late", "arrived"));
            Assert.Equal("arrived", SearchableContent.GetDocumentText(missing));
        }

        // messages saved to a topic come back, after the cache is reset, as a tree read from TopicsMessage
        [Fact]
        public void DiscussionThreadIsBuiltFromSavedMessages()
        {
            PageAttribute page = Topic();
            DiscussingThread thread = DiscussingThread.GetDiscussingThread(page);
            Assert.Equal(0, thread.Count);
            int question = thread.SaveNewMessage(page, 0, 0, "Is the hall open on Sunday?", 0);
            int answer = thread.SaveNewMessage(page, question, question, "Yes, 10-16.", 0);
            Assert.True(answer > question);

            DiscussingThread.ResetMessageCache(page);
            DiscussingThread fresh = DiscussingThread.GetDiscussingThread(page);
            Assert.NotSame(thread, fresh);
            CacheTreeNode<TopicsMessage> top = Assert.Single(fresh.Children);
            Assert.Equal(question, top.ID);
            Assert.Equal("Is the hall open on Sunday?", top.Data.Message);
            Assert.Equal(8, top.Data.UserId);
            Assert.Equal(answer, Assert.Single(top.Children).ID);
            Assert.Equal("Yes, 10-16.", top.Children[0].Data.Message);
        }

        // tree order: roots and replies in RecordID order under their parent, serial numbers per topic,
        // hidden (-1) messages and their replies left out, another topic type kept apart; a topic below 1 gives no thread
        [Fact]
        public void ThreadTreeKeepsOrderAndLeavesOutHiddenMessages()
        {
            PageAttribute page = Topic();
            DiscussingThread writer = DiscussingThread.GetDiscussingThread(page);
            int first = writer.SaveNewMessage(page, 0, 0, "first", 0);
            int second = writer.SaveNewMessage(page, 0, 0, "second", 0);
            int reply1 = writer.SaveNewMessage(page, first, first, "re first", 0);
            int hidden = writer.SaveNewMessage(page, 0, 0, "spam", -1);
            writer.SaveNewMessage(page, hidden, hidden, "re spam", 0);
            int reply2 = writer.SaveNewMessage(page, first, reply1, "re first again", 0);
            PageAttribute other = new PageAttribute(page) { TopicsType = (TOPICSTYPE)3 };
            writer.SaveNewMessage(other, 0, 0, "other type", 0);

            DiscussingThread.ResetMessageCache(page);
            DiscussingThread thread = DiscussingThread.GetDiscussingThread(page);
            Assert.Equal(new[] { first, second }, thread.Children.Select(n => n.ID));
            Assert.Equal(new[] { "1", "2" }, thread.Children.Select(n => n.Title));
            Assert.Equal(new[] { reply1, reply2 }, thread.Children[0].Children.Select(n => n.ID));
            Assert.Equal(new[] { "3", "6" }, thread.Children[0].Children.Select(n => n.Title));
            Assert.Null(thread.Children[1].Children);
            Assert.Equal(4, thread.Count);
            Assert.Null(thread.GetTreeNode(hidden));
            Assert.Equal(1, BzObject.SQLGetIntValue("SELECT SerialNo FROM TopicsMessage WITH(NOLOCK) WHERE TopicsType=3 AND TopicsID={0}", page.TopicID));

            Assert.Same(thread, DiscussingThread.GetDiscussingThread(page));
            page.TopicID = 0;
            Assert.Null(DiscussingThread.GetDiscussingThread(page));
        }

        // a new message goes into the cached tree and the list of new nodes at once, a reply to it under it;
        // UpdateMessage changes the row and the cached node
        [Fact]
        public void NewAndUpdatedMessagesReachTheCachedThread()
        {
            PageAttribute page = Topic();
            DiscussingThread thread = DiscussingThread.GetDiscussingThread(page);
            DateTime before = DateTime.Now.AddSeconds(-1);
            int question = thread.SaveNewMessage(page, 0, 0, "Where do I return books?", 0);
            int reply = thread.SaveNewMessage(page, question, question, "At the front desk.", 0);

            Assert.Equal(question, Assert.Single(thread.Children).ID);
            Assert.Equal(reply, Assert.Single(thread.Children[0].Children).ID);
            Assert.Equal(new[] { question, reply }, thread.GetUpdateNodes(before).Select(n => n.ID));
            Assert.Empty(thread.GetUpdateNodes(DateTime.Now.AddMinutes(1)));

            page.MessageID = reply;
            thread.UpdateMessage(page, "At the front desk, or the drop box.", 0);
            Assert.Equal("At the front desk, or the drop box.", thread.GetTreeNode(reply).Data.Message);
            Assert.Equal("At the front desk, or the drop box.", BzObject.SQLGetStringValue("SELECT Message FROM TopicsMessage WITH(NOLOCK) WHERE RecordID={0}", reply));
        }
    }
}
