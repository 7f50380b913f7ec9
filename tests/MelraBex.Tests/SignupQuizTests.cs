using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MelraBex;
using Xunit;

namespace MelraBex.Tests
{
    // documents and their sign-ups, check-ins, ID-card sign-ups, likes and lists; reading quizzes
    [Collection("SqlServer")]
    public class SignupQuizTests : SiteDatabaseTests, IClassFixture<AppFixture>
    {
        private static int nextUser = 5000;

        public SignupQuizTests(AppFixture app, SqlServerFixture sql) : base(app, sql)
        {
        }

        static int NewUserID()
        {
            return ++nextUser;
        }

        // a Documents row as the site's editor saves it, loaded through the code
        static DocumentsObject NewDocument(DOCTYPE type, int library, Action<BzObject> more = null)
        {
            int id;
            using (BzObject bz = new BzObject())
            {
                bz.AddItem("LibraryID", library);
                bz.AddItem("DocType", (int)type);
                bz.AddItem("Title", "Activity " + Guid.NewGuid().ToString("N"));
                bz.AddItem("text", "<p>Come along</p>");
                if (more != null)
                    more(bz);
                id = bz.Insert("Documents");
            }
            Assert.True(id > 0);
            DocumentsObject doc = new DocumentsObject(id);
            Assert.True(doc.LoadData());
            return doc;
        }

        static UserSessionBase User(int library, int userid)
        {
            UserSessionBase user = new UserSessionBase(null, "");
            user.GroupID = library;
            user.m_USERID = userid;
            return user;
        }

        static FormDataList Form(params string[] pairs)
        {
            FormDataList form = new FormDataList();
            for (int i = 0; i < pairs.Length; i += 2)
                form.AddItem(pairs[i], pairs[i + 1]);
            return form;
        }

        static 报名结果 SignUp(DocumentsObject doc, UserSessionBase user, int joinUser, string name)
        {
            return doc.CreateJoinItRecord(joinUser, user, Form("报名者", name, "电话", "139" + joinUser), 0, 1, name, "", "139" + joinUser, 0);
        }

        // sign-up entry: a sign-up is stored with the next number, shows in the report, and the same user is not signed up twice
        [Fact]
        public void SignUpIsNumberedReportedAndNotTakenTwice()
        {
            DocumentsObject doc = NewDocument(DOCTYPE.本馆活动, 1002);
            UserSessionBase user = User(7, NewUserID());
            int first = NewUserID(), second = NewUserID();

            报名结果 a = SignUp(doc, user, first, "Lin");
            Assert.Equal(报名状态.成功报名, a.状态);
            Assert.True(a.JoinItId > 0);
            Assert.Equal(1, a.RefNo);
            报名结果 b = SignUp(doc, user, second, "Wang");
            Assert.Equal(报名状态.成功报名, b.状态);
            Assert.Equal(2, b.RefNo);

            报名结果 again = SignUp(doc, user, first, "Lin");
            Assert.Equal(报名状态.已经报名, again.状态);
            Assert.Equal(a.JoinItId, again.JoinItId);
            Assert.Equal(1, again.RefNo);

            Assert.Equal(2, doc.JoinItCount);
            Assert.True(doc.CheckJoinItRecord(7, first));
            List<FormDataList> report = doc.GetJoinItReport().CacheData;
            Assert.Equal(new[] { "Wang", "Lin" }, report.Select(r => r.ValueString("报名者")).ToArray());
            Assert.Equal(new[] { b.JoinItId, a.JoinItId }, report.Select(r => r.RecordID).ToArray());
            Assert.Equal("139" + first, report[1].ValueString("电话"));

            DocumentsObject listed = NewDocument(DOCTYPE.本馆活动, 1002);   // cached under another DocId, numbered by its own rows
            listed.DocId = listed.RecordID + 100000;
            SignUp(listed, user, first, "Lin");
            Assert.Equal(2, SignUp(listed, user, second, "Wang").RefNo);
        }

        // sign-up rules: seats, sign-up period, the library's own users only, one sign-up per library; other content has no checks
        [Fact]
        public void SignUpIsRefusedWhenFullOutOfItsPeriodOrForOtherLibraries()
        {
            UserSessionBase user = User(7, NewUserID());
            DocumentsObject full = NewDocument(DOCTYPE.活动预告, 1002, bz => bz.AddItem("Capacity", 1));
            int first = NewUserID(), second = NewUserID();
            Assert.Equal(报名状态.成功报名, SignUp(full, user, first, "Lin").状态);
            Assert.Equal(报名状态.名额已满, SignUp(full, user, second, "Wang").状态);
            full.CancalJoinItRecord(first, full.RecordID);
            Assert.False(full.CheckJoinItRecord(7, first));
            Assert.Equal(报名状态.成功报名, SignUp(full, user, second, "Wang").状态);

            DocumentsObject later = NewDocument(DOCTYPE.志愿者招募, 1002, bz => bz.AddDateTimeItem("StartDate", DateTime.Now.AddDays(2)));
            Assert.Equal(报名状态.报名时间未开始, SignUp(later, user, first, "Lin").状态);
            DocumentsObject over = NewDocument(DOCTYPE.志愿者活动, 1002, bz => bz.AddDateTimeItem("EndDate", DateTime.Now.AddDays(-2)));
            Assert.Equal(报名状态.报名时间已结束, SignUp(over, user, first, "Lin").状态);

            DocumentsObject local = NewDocument(DOCTYPE.本馆活动, 7);
            Assert.Equal(报名状态.无资格报名, SignUp(local, user, first, "Lin").状态);
            DocumentsObject article = NewDocument(DOCTYPE.网站文献, 7);
            Assert.Equal(报名状态.成功报名, SignUp(article, user, first, "Lin").状态);
            Assert.Equal(0, BzObject.SQLGetIntValue("SELECT COUNT(*) FROM JoinIt WHERE DocId IN ({0},{1},{2})", later.RecordID, over.RecordID, local.RecordID));

            // one sign-up per library: a second user of the same library finds the library's sign-up
            DocumentsObject perLibrary = NewDocument(DOCTYPE.本馆活动, 1002, bz => bz.AddItem("LimitJoin", 1));
            UserSessionBase member = User(1002, NewUserID());
            报名结果 mine = SignUp(perLibrary, member, member.USERID, "Lin");
            Assert.Equal(报名状态.成功报名, mine.状态);
            报名结果 colleague = SignUp(perLibrary, member, NewUserID(), "Wang");
            Assert.Equal(报名状态.已经报名, colleague.状态);
            Assert.Equal(mine.JoinItId, colleague.JoinItId);
        }

        // a check-in marks the user's sign-up; without one it creates the row for the user's library
        [Fact]
        public void CheckInMarksTheSignUpOrCreatesOne()
        {
            DocumentsObject doc = NewDocument(DOCTYPE.本馆活动, 1002);
            UserSessionBase signed = User(7, NewUserID());
            报名结果 joined = SignUp(doc, signed, signed.USERID, "Lin");
            Assert.Equal(报名状态.已经报名, doc.Create签到Record(signed, null, 0));
            Assert.Equal(1, BzObject.SQLGetIntValue("SELECT COUNT(*) FROM JoinIt WHERE RecordID={0} AND SignIn IS NOT NULL", joined.JoinItId));

            UserSessionBase walkIn = User(8, NewUserID());
            Assert.Equal(报名状态.成功报名, doc.Create签到Record(walkIn, Form("报名者", "Zhao", "电话", "138"), 0));
            FormDataList row = doc.GetJoinItRecord(walkIn.USERID);
            Assert.Equal(8, row.ValueInt("LibraryID"));
            Assert.True(row.ValueDateTime("SignIn").Year > 2000);
            Assert.Equal("Zhao", doc.GetUserJoinItData(walkIn.USERID).ValueString("报名者"));
            Assert.Equal(2, doc.JoinItCount);
        }

        static 报名结果 IdSignUp(DocumentsObject doc, int wechatUser, string idno, FormDataList form)
        {
            return doc.创建身份证报名记录(wechatUser, User(7, wechatUser), form, 0, 2, form.ValueString("姓名"), idno, form.ValueString("联系电话"), 0);
        }

        // new-student sign-ups by ID card: one per ID card and library, each listed with its own fields
        [Fact]
        public void IdCardSignUpIsOncePerCardAndListedWithItsOwnFields()
        {
            DocumentsObject doc = NewDocument(DOCTYPE.新生报名, 9059);
            Assert.Equal(DOCTYPE.新生报名, doc.DocType);
            string idA = "11010520180101" + (NewUserID() % 10000).ToString("D4");
            string idB = "11010520180202" + (NewUserID() % 10000).ToString("D4");

            报名结果 a = IdSignUp(doc, NewUserID(), idA, Form("身份证号", idA, "姓名", "Wang Mei", "联系电话", "138"));
            Assert.Equal(报名状态.成功报名, a.状态);
            报名结果 b = IdSignUp(doc, NewUserID(), idB, Form("身份证号", idB, "姓名", "Lin Xiao", "监护人", "Lin Da", "联系电话", "139"));
            Assert.Equal(报名状态.成功报名, b.状态);
            Assert.Equal(2, b.RefNo);
            报名结果 again = IdSignUp(doc, NewUserID(), idA, Form("身份证号", idA, "姓名", "Wang Mei", "联系电话", "137"));
            Assert.Equal(报名状态.已经报名, again.状态);
            Assert.Equal(a.JoinItId, again.JoinItId);
            Assert.Equal(1, again.RefNo);
            Assert.Equal("Lin Da", doc.取报名详情(b.JoinItId).ValueString("监护人"));

            // a row from another source is left out unless all data is asked for
            FormDataList imported = Form("身份证号", "x", "姓名", "Zhao");
            imported.AddItem("DataSource", 1);
            Assert.Equal(报名状态.成功报名, IdSignUp(doc, NewUserID(), "", imported).状态);
            Assert.Equal(3, doc.身份证报名列表(true, false).Count);

            FormDataSets list = doc.身份证报名列表(false, true);
            Assert.Equal(2, list.Count);
            Assert.Equal(new[] { b.JoinItId, a.JoinItId }, new[] { list[0].RecordID, list[1].RecordID });
            Assert.Equal("Lin Da", list[0].ValueString("监护人"));
            Assert.Equal("Wang Mei", list[1].ValueString("姓名"));
            Assert.Equal("", list[1].ValueString("监护人"));
            Assert.Equal(idA, list[1].ValueString("身份证号"));
            Assert.Equal("2", list[1].ValueString("园区"));
        }

        // the capacity of a new-student sign-up counts its ID-card sign-ups
        [Fact]
        public void IdCardSignUpStopsAtCapacity()
        {
            DocumentsObject doc = NewDocument(DOCTYPE.新生报名, 9059, bz => bz.AddItem("Capacity", 1));
            string idA = "11010520180303" + (NewUserID() % 10000).ToString("D4");
            string idB = "11010520180404" + (NewUserID() % 10000).ToString("D4");
            Assert.Equal(报名状态.成功报名, IdSignUp(doc, NewUserID(), idA, Form("身份证号", idA, "姓名", "Wang Mei")).状态);
            Assert.Equal(报名状态.名额已满, IdSignUp(doc, NewUserID(), idB, Form("身份证号", idB, "姓名", "Lin Xiao")).状态);
        }

        // a document loads with its fallbacks; views and likes are counted in the database
        [Fact]
        public void DocumentLoadsWithItsFallbacksAndCountsViewsAndLikes()
        {
            Assert.False(new DocumentsObject(int.MaxValue).LoadData());

            DocumentsObject doc = NewDocument(DOCTYPE.活动预告, 1002, bz =>
            {
                bz.AddItem("Title", "<b>Summer</b> reading");
                bz.AddItem("text", "<p>Bring&nbsp;a book</p>");
                bz.AddDateTimeItem("CreateTime", new DateTime(2023, 6, 1, 9, 30, 0));
            });
            Assert.Equal("Summer reading", doc.Title);
            Assert.Equal(doc.RecordID, doc.DocId);
            Assert.Equal(doc.RecordID, doc.DocRootID);
            Assert.Equal(new DateTime(2023, 6, 1, 9, 30, 0), doc.PostDate);
            Assert.Equal("Bringa book", doc.SearchText);
            Assert.Equal(1225, doc.dCtrl.Width);

            int reader = NewUserID();
            doc.UpdateDocumentsViewCount();
            doc.UpdateDocumentsViewCount();
            Assert.False(doc.CheckLikeItRecord(reader));
            doc.CreateLikeItRecord(7, reader, 0);
            doc.UpdateDocumentsLikeItCount();
            Assert.True(doc.CheckLikeItRecord(reader));
            Assert.Equal(1, doc.GetLikeItCount());
            Assert.True(doc.LoadData());
            Assert.Equal(2, doc.ViewCount);
            Assert.Equal(1, doc.LikeCount);
            doc.ResetDocumentsViewCount();
            Assert.True(doc.LoadData());
            Assert.Equal(1, doc.ViewCount);
            Assert.Equal(0, doc.LikeCount);
        }

        class ListBuilder : iPageBuiler
        {
            public readonly StringBuilder Html = new StringBuilder();
            public PageAttribute CSLNPageState { get; } = new PageAttribute(JAAXPAGE.HOME);
            public string HTMLHolder { get { return null; } }
            public void Append(string text) { Html.Append(text); }
            public void Append(StringBuilder LinkString) { Html.Append(LinkString); }
            public void Append(char c) { Html.Append(c); }
            public void AppendFormat(string format, params object[] args) { Html.AppendFormat(format, args); }
            public string AjaxRequest(PageAttribute tempPageId) { return "ajax:" + tempPageId.ObjectID; }
            public string AjaxRequest(PageAttribute tempPageId, string format, params object[] args) { return "ajax:" + tempPageId.ObjectID + ":" + string.Format(format, args); }
            public string FormatNavigator(string CacheKey, int Offset, int total, int pagelength) { return string.Format("[{0} {1}/{2}/{3}]", CacheKey, Offset, total, pagelength); }
        }

        // the content list links each document (WeChat articles directly), fills the template, and pages
        [Fact]
        public void ContentListLinksEachDocumentFillsTheTemplateAndPages()
        {
            DocumentsObjectList docs = new DocumentsObjectList();
            docs.Add(NewDocument(DOCTYPE.网站文献, 1002, bz => { bz.AddItem("Title", "News"); bz.AddItem("extUrl", "https://mp.weixin.qq.com/s/abc"); }));
            docs.Add(NewDocument(DOCTYPE.网站文献, 1002, bz => bz.AddItem("Title", "Hours")));
            docs.Add(NewDocument(DOCTYPE.网站文献, 1002, bz => bz.AddItem("Title", "Rules")));

            ListBuilder builder = new ListBuilder();
            OutputParameter output = new OutputParameter { Template = TemplateSets.FromText("<b>{Title}</b>"), OrdinalID = 4, OutputTarget = "Doc.aspx", PageLength = 2 };
            output.Template.自动生成列表 = true;
            docs.FormatContentListHTML(builder, output, null, null);
            string html = builder.Html.ToString();

            Assert.StartsWith("<div class=\"ResultsList\" id=\"ajaxResultsList_4\">\n\n<ul>\n\n<li>\n<a href=\"https://mp.weixin.qq.com/s/abc\" target=\"_new\">\n<b>News</b></a>", html);
            int link = html.IndexOf("<a href=\"Doc.aspx?PageID=");
            Assert.True(link > 0, html);
            string guid = html.Substring(link + "<a href=\"Doc.aspx?PageID=".Length).Split('"')[0];
            Assert.Equal(docs[1].RecordID, new PageAttribute(guid).DocumentID);
            Assert.Contains("<b>Hours</b></a>\n\n</li>\n\n</ul>\n[CONTENTSQUERY 0/3/2]</div>\n\n", html);
            Assert.DoesNotContain("Rules", html);
        }

        // the title list of the site editor: system entries by library and library type, then the children of the node
        [Fact]
        public void TitleListAddsTheSystemEntriesTheLibraryMayEdit()
        {
            DocumentsObjectList all = new DocumentsObjectList();
            all.Add(new DocumentsObject { RecordID = 900, Title = "Top", ParentID = 0 });
            all.Add(new DocumentsObject { RecordID = 901, Title = "Child", ParentID = 900 });

            Func<DocumentsObjectList, int[]> ids = l => l.Select(d => d.RecordID).ToArray();
            Assert.Equal(new[] { 100, 101, 107, 105, 104, 111, 112, 113, 114, 106, 900 }, ids(all.BuildTitleList(0, 1002, 0)));
            Assert.Equal(new[] { 100, 111, 112, 113, 118, 900 }, ids(all.BuildTitleList(0, 9059, 8020)));
            Assert.Equal(new[] { 901 }, ids(all.BuildTitleList(900, 1002, 0)));

            FormDataContainer rows = new FormDataContainer();
            FormDataList row = Form("Title", "Opening");
            row.RecordID = 31;
            row.AddItem("DocType", (int)DOCTYPE.活动预告);
            row.AddDateTimeItem("CreateTime", new DateTime(2024, 3, 1));
            rows.Add(row);
            DocumentsObjectList titles = new DocumentsObjectList();
            titles.BuildTitleList(rows);
            Assert.Equal("Opening", titles.GetElementTitle(31));
            Assert.Equal(new DateTime(2024, 3, 1), titles.GetElement(31).PostDate);
        }

        // quiz book and its questions, as the quiz editor saves them
        static QuizProfile NewQuizBook(int bibId, int questions, int required, params string[] subjects)
        {
            int id;
            using (BzObject bz = new BzObject())
            {
                bz.AddItem("BibId", bibId);
                bz.AddItem("Title", "Book " + bibId);
                bz.AddItem("Subject", "Quiz " + Guid.NewGuid().ToString("N"));
                bz.AddItem("NumberOfQuestion", questions);
                bz.AddItem("Required", required);
                id = bz.Insert("QuizBooks");
            }
            QuizProfile book = QuizProfile.GetQuizProfile(id);
            Assert.NotNull(book);
            foreach (string subject in subjects)
                Assert.True(book.SaveQuizTemplate(0, subject, 0, 9));
            foreach (QuizTemplate t in book.TemplateList)
            {
                t.UpdateOption(1, "yes", false);
                t.UpdateOption(2, "no", true);
                t.SaveTemplate();
            }
            book.UpdateCache();
            return book;
        }

        // quiz entry: questions are drawn, answered and saved; the user's quiz loads back with its answers
        [Fact]
        public void QuizIsDrawnAnsweredSavedAndLoadedBack()
        {
            QuizProfile book = NewQuizBook(7001, 2, 1, "Who?", "Where?", "When?");
            Assert.Equal(3, book.Count);
            Assert.Equal("Book 7001", book.Title);
            Assert.Equal(2, book.TemplateList[0].Answer);
            int userid = NewUserID();

            QuizInfo quiz = new QuizInfo { Profile = book, UserID = userid, QuizId = 3 };
            quiz.FillQuizList(new List<QuizTemplate>(book.TemplateList));
            Assert.Equal(2, quiz.Count);
            int[] answers = { 2, 1 };
            for (int i = 0; i < answers.Length; i++)
            {
                QuizTemplate next = quiz.GetNextQuiz();
                Assert.Same(quiz.QuizList[i].Template, next);
                quiz.ProcessQuizSubmit(next.TemplateId, 0, DateTime.Now.AddSeconds(-5), answers[i], null);
                quiz.CurrentIndex++;
            }
            Assert.Null(quiz.GetNextQuiz());
            Assert.True(quiz.IsPassed());
            Assert.Equal(1, quiz.SaveUserQuizInfo());
            Assert.True(quiz.Completed);

            ReadingQuiz books = new ReadingQuiz();
            books.AddQuiz(book);
            QuizInfo loaded = new QuizInfo { Profile = book, UserID = userid };
            loaded.LoadUserQuizInfo(books);
            Assert.True(loaded.Completed);
            Assert.Equal(3, loaded.QuizId);
            Assert.Equal(1, loaded.Passed);
            Assert.Equal(quiz.QuizList.Select(a => a.TemplateId).OrderBy(x => x), loaded.QuizList.Select(a => a.TemplateId).OrderBy(x => x));
            Assert.Equal(answers, quiz.QuizList.Select(a => loaded.GetQuizAnswer(a.TemplateId).Answer));
            Assert.True(loaded.QuizList.All(a => a.TimeSpan >= 4));
            Assert.Equal(1, loaded.GetQuizResult().Passed);

            ActiveUserList.SYSFLAG_LOCKSYSTEMUPDATE = true;     // a locked system saves no question and says so
            try
            {
                Assert.False(book.SaveQuizTemplate(0, "Why?", 0, 9));
            }
            finally
            {
                ActiveUserList.SYSFLAG_LOCKSYSTEMUPDATE = false;
            }
        }

        // pages without a question and function pages are skipped; only approved questions are drawn; pass mark
        [Fact]
        public void NextQuizSkipsPagesWithoutAQuestionAndDrawsOnlyApprovedOnes()
        {
            QuizProfile book = new QuizProfile { NumberOfQuestion = 10, Required = 2 };
            QuizTemplate empty = new QuizTemplate { TemplateId = 1, AnswerType = (int)QuizAnswerType.HTML };
            QuizTemplate function = new QuizTemplate("a,b") { TemplateId = 2, AnswerType = (int)QuizAnswerType.LFunction };
            QuizTemplate reading = new QuizTemplate("a,b") { TemplateId = 3, AnswerType = (int)QuizAnswerType.HTML, Answer = 1 };
            QuizTemplate choice = new QuizTemplate("a,b,c") { TemplateId = 4, Answer = 3 };
            QuizInfo quiz = new QuizInfo { Profile = book };
            quiz.QuizList.AddRange(new[] { empty, function, reading, choice }.Select(t => new QuizAnswer(t)));

            quiz.SkipCount = 9;
            Assert.Same(reading, quiz.GetNextQuiz());
            Assert.Equal(2, quiz.CurrentIndex);
            Assert.Equal(2, quiz.SkipCount);
            quiz.CurrentIndex++;
            Assert.Same(choice, quiz.GetNextQuiz());
            Assert.Equal(2, quiz.SkipCount);

            quiz.QuizList[2].Answer = 1;
            Assert.False(quiz.IsPassed());
            quiz.QuizList[3].Answer = 3;
            Assert.True(quiz.IsPassed());

            QuizInfo drawn = new QuizInfo { Profile = book };
            QuizTemplate withdrawn = new QuizTemplate("a") { TemplateId = 5, Status = 1 };
            drawn.FillQuizList(new List<QuizTemplate> { choice, withdrawn, reading });
            Assert.Equal(new[] { 3, 4 }, drawn.QuizList.Select(a => a.TemplateId).OrderBy(x => x));
            book.NumberOfQuestion = 1;
            QuizInfo one = new QuizInfo { Profile = book };
            one.FillQuizList(new List<QuizTemplate> { choice, reading });
            Assert.Equal(1, one.Count);
        }

        // a question saves its options and answer, an unset answer is stored as none, and edits update the same row
        [Fact]
        public void QuizTemplateSavesItsOptionsAndIsUpdatedInPlace()
        {
            QuizTemplate t = new QuizTemplate { QuizSubjectID = 9077, BibId = 7002, Subject = "Colour?", SortKey = 5 };
            t.UpdateOption(0, "red", false);
            t.UpdateOption(0, "blue", true);
            t.Answer = 0;
            t.SaveTemplate();
            Assert.True(t.TemplateId > 0);
            QuizTemplate back = new QuizTemplate(t.TemplateId);
            Assert.Equal(-1, back.Answer);
            Assert.Equal("red,blue", back.GetQuestions());
            Assert.Equal(9077, back.QuizSubjectID);

            back.UpdateOption(2, "green", true);
            back.UpdateQuestion(3, "grey");
            back.UpdateQuestion(4, "black, or white");              // a comma inside an option stays in it
            back.SaveTemplate();
            Assert.Equal(t.TemplateId, back.TemplateId);
            QuizTemplate again = new QuizTemplate(t.TemplateId);
            Assert.Equal(new[] { "red", "green", "grey", "black, or white" }, again.Questions.Select(q => q.Text));
            Assert.Equal("green", again.GetAnswer());
            again.RemoveOption(2);
            Assert.Equal(-1, again.Answer);
            again.UpdateOption(0, "blue", true);
            again.RemoveOption(1);                                  // an option before the answer goes
            Assert.Equal("blue", again.GetAnswer());
            Assert.Equal(1, BzObject.SQLGetIntValue("SELECT COUNT(*) FROM QuizTemplates WHERE QuizSubjectID=9077"));

            QuizTemplate missing = new QuizTemplate(int.MaxValue);     // no such row: an empty question takes options
            missing.UpdateOption(0, "yes", true);
            Assert.Equal("yes", missing.GetAnswer());
        }

        // each quiz keeps its own result for the user, also for quizzes without a book
        [Fact]
        public void EachQuizKeepsItsOwnResult()
        {
            QuizProfile first = NewQuizBook(0, 1, 1, "One?");
            QuizProfile second = NewQuizBook(0, 1, 1, "Two?");
            int userid = NewUserID();
            foreach (QuizProfile book in new[] { first, second })
            {
                QuizInfo quiz = new QuizInfo { Profile = book, UserID = userid, QuizId = book.QuizSubjectID };
                quiz.FillQuizList(new List<QuizTemplate>(book.TemplateList));
                quiz.QuizList[0].Answer = book == first ? 2 : 1;
                quiz.SaveUserQuizInfo();
            }
            QuizInfo check = new QuizInfo { Profile = first, UserID = userid };
            List<QuizResult> results = check.GetQuizResults();
            Assert.Equal(2, results.Count);
            Assert.Equal(1, check.GetQuizResult().Passed);
            Assert.Equal(0, new QuizInfo { Profile = second, UserID = userid }.GetQuizResult().Passed);
            Assert.Equal(2, BzObject.SQLGetIntValue("SELECT COUNT(*) FROM QuizHistory WHERE UserID={0}", userid));
        }

        // IsQuizPassed answers for the quiz it is asked about, whichever book the QuizInfo holds
        [Fact]
        public void QuizPassedIsAnsweredForTheQuizAskedAbout()
        {
            QuizProfile passed = NewQuizBook(0, 6, 6, "1?", "2?", "3?", "4?", "5?", "6?");
            QuizProfile other = NewQuizBook(0, 1, 1, "Other?");
            int userid = NewUserID();
            QuizInfo quiz = new QuizInfo { Profile = passed, UserID = userid, QuizId = passed.QuizSubjectID };
            quiz.FillQuizList(new List<QuizTemplate>(passed.TemplateList));
            quiz.QuizList.ForEach(a => a.Answer = 2);
            Assert.Equal(6, quiz.SaveUserQuizInfo());

            QuizInfo check = new QuizInfo { Profile = other, UserID = userid };
            Assert.True(check.IsQuizPassed(passed.QuizSubjectID));
            Assert.False(check.IsQuizPassed(other.QuizSubjectID));
        }
    }
}
