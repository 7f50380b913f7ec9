/*
 * Holds the reading-quiz model: quiz profiles with their question templates, templates with
 * comma-encoded options and a 1-based answer index, survey catalog trees and per-user answers,
 * plus a name cache of profiles grouped by type. A QuizProfile is filled from a QuizBooks row by
 * FillData. UpdateCache reloads that row together with its QuizTemplates rows through a join,
 * sorts the templates by SortKey and drops the cached catalog tree. BuildSurveyCatalog arranges
 * the survey templates into a tree by ParentID, and SaveQuizTemplate inserts a template and then
 * reloads the profile so the list and the tree follow the database.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Text;

namespace MelraBex
{
    /// <summary>
    /// Cache of quiz profiles held in the base container, with QuizBookTypeList as a side grouping
    /// that AddQuiz fills only for types already present in it.
    /// </summary>
    public class ReadingQuiz : NameCacheContainer<QuizProfile>
    {
        public List<QuizBookType> QuizBookTypeList { get; set; }
        public const string QuizBookType = "文学,流行,文化,生活,经管,科技,其它";
        public List<QuizProfile> List
        {
            get
            {
                // Builds a new list on every read, so callers can change the result without
                // touching the cache, but each read inside a loop copies every profile reference
                // again.
                return this.Values.ToList();
            }
        }
        public ReadingQuiz(BuildCacheMethod callback) : base(callback)
        {
            QuizBookTypeList = new List<QuizBookType>();
        }

        public ReadingQuiz()
        {
            QuizBookTypeList = new List<QuizBookType>();
        }

        /// <summary>
        /// Empties the per-type groups; nothing else is cleared here.
        /// </summary>
        public override void ClearCache()
        {
            this.QuizBookTypeList.Clear();
        }

        public QuizProfile GetQuizProfile(int QuizSubjectID)
        {
            QuizProfile resValue;
            // Returns null rather than throwing when the id is not cached.
            if (this.TryGetValue(QuizSubjectID, out resValue))
            {
                return resValue;
            }
            return null;
        }

        public void AddQuiz(QuizProfile obj)
        {
            this.Add(obj);
            // A profile whose Type has no group is kept in the cache but put in no group; groups
            // are matched by exact, case-sensitive string equality.
            var bookType = this.QuizBookTypeList.Find(item => item.Type == obj.Type);
            if (bookType != null)
                bookType.List.Add(obj);
        }

        public List<QuizProfile> Search(string text)
        {
            var list = new List<QuizProfile>();
            foreach (var item in List)
            {
                // Ordinal, case-sensitive substring match on the title; an empty text matches
                // every profile, while a null text makes Contains throw.
                if (item.Title.Contains(text))
                    list.Add(item);
            }

            return list;
        }
    }

    [Serializable]
    [DebuggerDisplay("UserID={UserID}, WorldCount={WorldCount}")]
    public class ReadingRanking
    {
        public String Name { get; set; }
        public string HeadimgUrl { get; set; }
        public int UserID { get; set; }
        public int WordCount { get; set; }
    }

    [Serializable]
    [DebuggerDisplay("BibId={BibId}, Passed={Passed}")]
    public class QuizResult
    {
        public int QuizSubjectID { get; set; }
        public int Passed { get; set; }

        public static int MINIMUMQUESTIONS = 20;      // 至少20题
        public static int NUMBEROFQUESTIONS = 8;      // 抽取题数，默认值
        public static int MINIMUMANSWERS = 6;         // 至少6题正确
        public static DateTime CONTESTCUTOFF = DateTime.Parse("2016-11-19");      // 比赛截至时间
    }

    [Serializable]
    [DebuggerDisplay("BibId={BibId}, Title={Title}")]
    public class QuizProfile : INameCacheObject, IIDCacheObject
    { 
        /// <summary>
        /// Backing values for the cache interfaces: QuizSubjectID and Title read these, and
        /// FillData sets them from RecordID and from Title or Subject.
        /// </summary>
        public int m_RecordID { get; set; }
        public string m_Name { get; set; }

        /// <summary>
        /// Number of loaded templates, so it stays 0 until UpdateCache has run for this profile.
        /// </summary>
        public int Count { get { return this.TemplateList.Count; } }

        public int QuizSubjectID { get { return m_RecordID; } }
        public string Title { get { return m_Name; } }
        public int BibId { get; set; }

        public int DataType { get; set; }
        public int WeChatUserID { get; set; }

        public string Author { get; set; }
        public string Publisher { get; set; }
        public int WordCount { get; set; }
        public string Type { get; set; }        // 栏目(代码)
        public string Source { get; set; }        // 来源渠道
        public string Category { get; set; }        // 专题(类型)名称
        public int Status { get; set; }
        public int NumberOfQuestion { get; set; }   //题目数量
        public int Required { get; set; }          //考题要求
        public int MaximumDaily { get; set; }      // 每日最多提交几次    // 0=无限制，default 3
        public bool OpenOnPassed { get; set; }      // 通过之后，可继续开放答题
        public DateTime CreateTime { get; set; }
        public DateTime StartTime { get; set; }        // 比赛可以开始时间    //1970年=无限制    // 是否有效由状态决定 
        public DateTime EndTime { get; set; }          // 比赛结束时间        //2050年=无限制
        public bool OpenToPublic { get; set; }  // 公开的
        public int DocObjectId { get; set; }
        public string Description { get; set; }
        //-2=出题中　　-1=审核失败　　0=审核通过　　1=待审核　　2=已发布　　3=调查中　　4=调查结束
        //　　4.1=测试中　　9=删除

        public List<QuizTemplate> TemplateList { get; set; }
        public SurveyCatalogTree CatalogTree { get; set; }

        public void Sort()
        {
            // Orders templates ascending by SortKey; List.Sort is not stable, so templates with
            // equal SortKey may come out in any order.
            TemplateList.Sort(delegate(QuizTemplate objA, QuizTemplate objB)
            {
                return objA.SortKey - objB.SortKey;
            });
        }

        public void ResetStatistics()
        {
            // Zeroes each option's tally in every template, so counting can restart without
            // reloading the templates.
            foreach (var item in this.TemplateList)
            {
                foreach (var item2 in item.Questions)
                {
                    item2.Count = 0;
                }
            }
        }

        public QuizProfile()
        {
            this.TemplateList = new List<QuizTemplate>();
        }
        public QuizTemplate GetQuizTemplate(int TemplateID)
        {
            return TemplateList.Find(item => item.TemplateId == TemplateID);
        }

        public void FillData(BzObject sqlreader)
        {
            this.BibId = sqlreader.ValueInt("BibId");
            this.m_RecordID = sqlreader.ValueInt("RecordID");
            this.WordCount = sqlreader.ValueInt("WordCount");
            this.Status = sqlreader.ValueInt("Status");
            this.Type = sqlreader.ValueString("Type");
            this.Source = sqlreader.ValueString("Source");
            this.Category = sqlreader.ValueString("Category");
            this.DataType = sqlreader.ValueInt("DataType");
            this.WeChatUserID = sqlreader.ValueInt("WeChatUserID");
            this.CreateTime = sqlreader.ValueDateTime("CreateTime");
            this.StartTime = sqlreader.ValueDateTime("StartTime");
            this.EndTime = sqlreader.ValueDateTime("EndTime");
            this.OpenOnPassed = sqlreader.ValueBool("OpenOnPassed");
            this.OpenToPublic = sqlreader.ValueBool("OpenToPublic");
            this.Description = sqlreader.ValueString("Description");
            this.DocObjectId = sqlreader.ValueInt("DocObjectId");            
            
            // A positive BibId marks a book quiz, whose name comes from Title and which also reads
            // Author and Publisher; otherwise the name comes from Subject and Author and Publisher
            // keep their previous values.
            if (this.BibId > 0)
            {
                m_Name = sqlreader.ValueString("Title");
                this.Author = sqlreader.ValueString("Author");
                this.Publisher = sqlreader.ValueString("Publisher");
            }
            else
            {
                m_Name = sqlreader.ValueString("Subject");
            }

            this.NumberOfQuestion = sqlreader.ValueInt("NumberOfQuestion");

            this.Required = sqlreader.ValueInt("Required");
            this.MaximumDaily = sqlreader.ValueInt("MaximumDaily");
            // A stored 0 becomes 3, e.g. a row with MaximumDaily 0 loads as 3, while 1 or 5 are
            // kept as read.
            if (this.MaximumDaily == 0)
                this.MaximumDaily = 3;
        }

        /// <summary>
        /// Loads only the QuizBooks row, so the returned profile has an empty TemplateList until
        /// UpdateCache is called on it; returns null when no row has the id.
        /// </summary>
        public static QuizProfile GetQuizProfile(int QuizSubjectID)
        {
            using (BzObject bzdb = new BzObject())
            {
                StringBuilder str = new StringBuilder("SELECT * FROM QuizBooks as C  WITH(NOLOCK) WHERE RecordID=");
                str.Append(QuizSubjectID);
                bzdb.OpenQuery(str.ToString());
                if (!bzdb.EOF)
                {
                    QuizProfile g = new QuizProfile();
                    g.FillData(bzdb);
                    return g;
                }
            }
            return null;
        }

        public void UpdateCache()
        {
            using (BzObject bzdb = new BzObject())
            {
                // The template's own RecordID is aliased TemplateId and its other columns are
                // prefixed with T, so the row's RecordID stays the quiz's and the
                // QuizTemplate(BzObject) constructor can read both from one row.
                StringBuilder str = new StringBuilder("SELECT C.BibId, C.RecordID, C.DocObjectId, C.WordCount, C.Status, C.Type, C.Source, C.Category, C.DataType, C.WeChatUserID, "
                + "C.CreateTime, C.Subject, C.Title, C.Author, C.Publisher, C.NumberOfQuestion, C.Required, C.MaximumDaily, C.StartTime, C.EndTime, C.OpenOnPassed, C.OpenToPublic, C.Description, ");
                str.Append(" T.RecordID TemplateId, T.Answer TAnswer, T.AnswerType TAnswerType, T.Subject TSubject, T.SubmitedBy TSubmitedBy, T.CreateTime TCreateTime,"
                + " T.Status TStatus, T.Questions TQuestions, SortKey, T.ParentID");
                // The LEFT JOIN yields one row per template, and still one row when the quiz has
                // none, so the profile fields are read even for a quiz without templates.
                str.Append(" FROM QuizBooks as C WITH(NOLOCK) LEFT JOIN QuizTemplates T WITH(NOLOCK) ON C.RecordID=T.QuizSubjectID  ");
                str.AppendFormat(" WHERE C.RecordID={0}", this.m_RecordID);
                bzdb.OpenQuery(str.ToString());
                // The -1 start makes the first row refill the profile fields and clear the old
                // templates before any template is added.
                int QuizSubjectID, preQuizSubjectID = -1;

                while (!bzdb.EOF)
                {
                    QuizSubjectID = bzdb.ValueInt("RecordID");
                    // Every row shares C.RecordID because of the WHERE clause, so this branch runs
                    // once; later rows only add templates.
                    if (preQuizSubjectID != QuizSubjectID)
                    {
                        this.FillData(bzdb);
                        this.TemplateList.Clear();
                        preQuizSubjectID = QuizSubjectID;
                    }
                    var template = new QuizTemplate(bzdb);
                    // Only positive ids are kept, which drops the empty template side of the join
                    // when the quiz has no templates.
                    if (template.TemplateId > 0)
                        this.TemplateList.Add(template);
                    bzdb.MoveNext();
                }
            }

            // Rows arrive in no stated order, so templates are sorted by SortKey here; clearing
            // CatalogTree makes the next BuildSurveyCatalog(bool, int) rebuild from the new list.
            Sort();
            this.CatalogTree = null;
        }

        public SurveyCatalogTree BuildSurveyCatalog(int docobjectid, bool modify, int SelectNodeId)
        {
            SurveyCatalogTree tree = new SurveyCatalogTree();
            // The root carries docobjectid as its ID but is registered under key 0, so templates
            // whose ParentID is 0 attach directly to it.
            tree.Root = new CacheTreeNode<QuizTemplate>(null, docobjectid, this.Title);
            tree.CacheList.Add(0, tree.Root);

            try
            {
                List<QuizTemplate> TemplateList = new List<QuizTemplate>();
                // Works on a copy so sorting by TemplateId does not disturb the SortKey order of
                // this.TemplateList.
                TemplateList.AddRange(this.TemplateList);
                TemplateList.Sort(delegate(QuizTemplate objA, QuizTemplate objB)
                {
                    return objA.TemplateId - objB.TemplateId;
                });

                // Ascending TemplateId order means each template is handled after any parent with
                // a smaller id; BuildSurveyCatalogTreeNode attaches a template only if its
                // ParentID is already in CacheList and returns null otherwise.
                foreach (var obj in TemplateList)
                {
                    // ANSWER_STANDARD_SURVEY_QUESTION
                    if (obj.AnswerType == 10)
                    {
                        tree.BuildSurveyCatalogTreeNode(obj);
                    }
                }

                if (modify)
                {
                    // Selecting the root by its docobjectid is mapped to key 0, the key the root
                    // is stored under.
                    if (SelectNodeId == docobjectid)
                        SelectNodeId = 0;
                    CacheTreeNode<QuizTemplate> SelectedNode;
                    if (tree.CacheList.TryGetValue(SelectNodeId, out SelectedNode))
                    {
                        tree.SelectNode = SelectedNode;
                        // Adds a placeholder child with null data and the negated id, e.g.
                        // selecting node 57 adds child -57 labelled "[增加新主题]"; for the root the id
                        // is 0.
                        tree.Add(SelectedNode, 0 - SelectNodeId, "[增加新主题]", null);
                    }
                }
            }
            catch (Exception)
            {
            }

            return tree;
        }

        public SurveyCatalogTree BuildSurveyCatalog(bool modify, int SelectNodeId)
        {
            // The cached tree is reused only when its selected node has the requested id; with
            // modify false no node is selected, so every call rebuilds, and for the root the
            // selected node's ID is m_RecordID, so asking with m_RecordID again reuses it.
            if (this.CatalogTree == null || this.CatalogTree.SelectNode == null || this.CatalogTree.SelectNode.ID != SelectNodeId)
            {
                this.CatalogTree = BuildSurveyCatalog(this.m_RecordID, modify, SelectNodeId);
            }
            return this.CatalogTree;
        }

        public bool SaveQuizTemplate(int ParentID, String Subject, int AnswerType, int UserId)
        {
            // A fresh template has TemplateId 0, so SaveTemplate inserts it and also stores
            // AnswerType, QuizSubjectID, BibID and SubmitedBy.
            QuizTemplate template = new QuizTemplate();
            template.Subject = Subject;
            template.QuizSubjectID = this.QuizSubjectID;
            template.BibId = this.BibId;
            template.AnswerType = AnswerType;
            template.ParentID = ParentID;
            template.SubmitedBy = UserId;
            template.SaveTemplate();
            // Reloads this profile and its templates so the new one appears in TemplateList and
            // the catalog tree is rebuilt on the next request.
            this.UpdateCache();
            // SaveTemplate catches its own exceptions, so a failed insert shows up here only as
            // false.
            return template.TemplateId > 0;
        }
    }

    /// <summary>
    /// Group of profiles sharing one Type value; ReadingQuiz.AddQuiz appends to List when a
    /// profile's Type matches.
    /// </summary>
    [Serializable]
    [DebuggerDisplay("Type={Type}")]
    public class QuizBookType
    {
        public string Type { get; set; }
        public List<QuizProfile> List { get; set; }

        public QuizBookType()
        {
            List = new List<QuizProfile>();
        }

    }

    [Serializable]
    [DebuggerDisplay("Category={Category}")]
    public class QuizBookCategory
    {
        public string Category { get; set; }
        public List<QuizProfile> List { get; set; }

        public QuizBookCategory()
        {
            List = new List<QuizProfile>();
        }
    }

    [Serializable]
    [DebuggerDisplay("Text={Text}, Count={Count}")]
    public class QuizQuestions
    {
        public string Text { get; set; }
        public int Count { get; set; }           // 统计该答案被选中的数量

        public QuizQuestions(string t)
        {
            this.Text = t;
        }

        /// <summary>
        /// The new keyword hides object.ToString instead of overriding it, so Text is returned only
        /// when the call is made through a QuizQuestions-typed reference; through object the type
        /// name is returned.
        /// </summary>
        public new string ToString()
        {
            return Text;
        }
    }

    /// <summary>
    /// One question with its options: Answer is a 1-based index into Questions, with -1 (and 0
    /// after SetAnswer) meaning no answer, and Questions is stored as a single comma-separated
    /// string.
    /// </summary>
    [Serializable]
    [DebuggerDisplay("ID={TemplateId}, Subject={Subject}, Count={Questions.Count}")]
    public class QuizTemplate
    {
        public int TemplateId { get; set; }
        public int BibId { get; set; }
        public int QuizSubjectID { get; set; }
        public String Subject { get; set; }
        public int Answer { get; set; }
        public int AnswerType { get; set; }
        public int SubmitedBy { get; set; }
        public DateTime CreateTime { get; set; }
        public int Status { get; set; }
        public int SortKey { get; set; }
        public int ParentID { get; set; }

        public List<QuizQuestions> Questions { get; set; }

        public QuizTemplate()
        {
            // -1 marks no answer chosen; GetAnswer and GetOption return "" for it.
            this.Answer = -1;
            this.Questions = new List<QuizQuestions>();
        }

        public QuizTemplate(String str)
        {
            this.Answer = -1;
            // SetQuestions creates the list, so Questions is not null after this constructor.
            SetQuestions(str);
        }

        public QuizTemplate(int templateid)
        {
            try
            {
                this.Answer = -1;
                this.Questions = new List<QuizQuestions>();
                // An id with no row leaves every field at its default apart from Answer -1, so
                // TemplateId stays 0; a failure is only written to debug output.
                string sql = string.Format("SELECT * FROM QuizTemplates WITH(NOLOCK) WHERE RecordID={0}", templateid);
                using (BzObject bzdb = new BzObject())
                {
                    bzdb.OpenQuery(sql);
                    if (!bzdb.EOF)
                    {
                        this.FillTemplate(bzdb);
                    }
                }
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.Message, e.StackTrace);
            }
        }

        public QuizTemplate(BzObject bzObject)
        {
            this.Answer = -1;
            try {
                // In the UpdateCache join the row's RecordID is the quiz's, so it becomes
                // QuizSubjectID, and the template's own id comes from the TemplateId alias.
                this.QuizSubjectID = bzObject.RecordID;         //  从Quizbook.Recordid来的
                this.TemplateId = bzObject.ValueInt("TemplateId");         // TemplateId 为null
                this.BibId = bzObject.ValueInt("BibId");
                this.AnswerType = bzObject.ValueInt("TAnswerType");      // AnswerType 为null
                this.Answer = bzObject.ValueInt("TAnswer");
                this.Subject = bzObject.ValueString("TSubject");        // Subject 为null
                this.SubmitedBy = bzObject.ValueInt("TSubmitedBy");
                this.CreateTime = bzObject.ValueDateTime("TCreateTime");
                this.Status = bzObject.ValueInt("TStatus");
                this.SortKey = bzObject.ValueInt("SortKey");
                this.ParentID = bzObject.ValueInt("ParentID");
                String str = bzObject.ValueString("TQuestions");        //  Questions 为null
                SetQuestions(str);
            } catch (Exception e)
            {
                Debug.WriteLine(e.Message, e.StackTrace);
            }
        }

        public void FillTemplate(BzObject bzObject)
        {
            try
            {
                // Here the row is a QuizTemplates row, so RecordID is the template's own id,
                // unlike the joined rows read by the BzObject constructor.
                this.TemplateId = bzObject.RecordID;
                this.QuizSubjectID = bzObject.ValueInt("QuizSubjectID");
                this.BibId = bzObject.ValueInt("BibId");
                this.Answer = bzObject.ValueInt("Answer");
                this.AnswerType = bzObject.ValueInt("AnswerType");
                this.Subject = bzObject.ValueString("Subject");
                this.SubmitedBy = bzObject.ValueInt("SubmitedBy");
                this.CreateTime = bzObject.ValueDateTime("CreateTime");
                this.Status = bzObject.ValueInt("Status");
                this.SortKey = bzObject.ValueInt("SortKey");
                this.ParentID = bzObject.ValueInt("ParentID");
                String str = bzObject.ValueString("Questions");
                SetQuestions(str);
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.Message, e.StackTrace);
            }

        }
        public void SetAnswer(int inx)
        {
            // Out-of-range indexes set 0, which GetAnswer treats as no answer and SaveTemplate
            // turns into -1; e.g. with 4 options, SetAnswer(5) gives 0 and SetAnswer(4) gives 4.
            if (inx < 1 || inx > this.Questions.Count)
            {
                this.Answer = 0;
            }
            else
                this.Answer = inx;
        }

        public String GetAnswer()
        {
            if (this.Answer <= 0 || this.Answer > this.Questions.Count)
                return "";
            // Answer is 1-based, so Answer 2 returns the text of Questions[1].
            return this.Questions[Answer - 1].Text;
        }

        public String GetStatusText()
        {
            return GetStatusText(Status);
        }

        /// <summary>
        /// Maps 0, 2, -1 and 1 to labels; any other status gives "".
        /// </summary>
        public static String GetStatusText(int Status)
        {           
            if (Status == 0)
                return "采纳";
            if (Status == 2)
                return "放弃";
            if (Status == -1)
                return "停用";

            if (Status == 1)
                return "待审核";

            return "";
        }

        public String GetQuestions()
        {
            // Commas inside an option are written as "&#44;" so the joined string splits back into
            // the same options; e.g. options "a,b" and "c" give "a&#44;b,c".
            return String.Join(",", this.Questions.Select(x => x.Text.Replace(",", "&#44;")).ToArray());
        }

        public void SetQuestions(String str)
        {
            // The list is replaced, not appended to, and null or empty input leaves it empty;
            // every piece between commas, even an empty one, becomes an option, e.g. "x,,y" gives
            // three options with "" in the middle.
            this.Questions = new List<QuizQuestions>();
            if (String.IsNullOrEmpty(str))
                return;

            String[] tmp = str.Split(',');
            foreach (var item in tmp)
            {
                Questions.Add(new QuizQuestions(item.Replace("&#44;", ",")));
            }
        }

        public String GetOption(int IndexId)
        {
            if (IndexId > 0 && IndexId <= this.Questions.Count)
                return this.Questions[IndexId - 1].Text;
            return "";
        }

        /// <summary>
        /// Removal shifts later options down, so Answer is moved to keep pointing at the same
        /// option: removing option 1 when Answer is 3 makes it 2, and removing the answer itself
        /// sets -1.
        /// </summary>
        public void RemoveOption(int IndexId)
        {
            if (IndexId > 0 && IndexId <= this.Questions.Count)
                this.Questions.RemoveAt(IndexId - 1);
            if (this.Answer == IndexId)
                this.Answer = -1;
            else if (this.Answer > IndexId && IndexId > 0)
                this.Answer--;
        }

        public void UpdateOption(int IndexId, String Title, bool IsAnswer)
        {
            // In range, the text is replaced and the answer flag applied; clearing the flag on the
            // current answer sets -1.
            if (IndexId > 0 && IndexId <= this.Questions.Count)
            {
                this.Questions[IndexId - 1].Text = Title;
                if (IsAnswer)
                    this.Answer = IndexId;
                else if (this.Answer == IndexId)
                    this.Answer = -1;

            }
            else
            {
                // Any other index, including 0 or negatives, appends a new option, and marking it
                // as the answer points Answer at the new last position, e.g. 3 options become 4
                // and Answer becomes 4.
                this.Questions.Add(new QuizQuestions(Title));
                if (IsAnswer)
                    this.Answer = this.Questions.Count;
            }
        }

        /// <summary>
        /// Same in-range edit or append as UpdateOption, leaving Answer untouched.
        /// </summary>
        public void UpdateQuestion(int IndexId, String Title)
        {
            if (IndexId > 0 && IndexId <= this.Questions.Count)
            {
                this.Questions[IndexId - 1].Text = Title;
            }
            else
            {
                this.Questions.Add(new QuizQuestions(Title));
            }
        }

        public void SaveTemplate()
        {
            try
            {
                using (BzObject bzdb = new BzObject())
                {
                    // A 0 from SetAnswer is stored as -1 so the table keeps a single value for no
                    // answer.
                    if (this.Answer == 0)
                        this.Answer = -1;
                    bzdb.AddItem("Questions", this.GetQuestions());
                    bzdb.AddItem("Subject", Subject);
                    bzdb.AddItem("Answer", Answer);
                    bzdb.AddItem("Status", Status);
                    bzdb.AddItem("SortKey", SortKey);
                    bzdb.AddItem("ParentID", ParentID);
                    // AnswerType, QuizSubjectID, BibID and SubmitedBy go only into an insert;
                    // updates leave those columns as first saved.
                    if (TemplateId == 0)
                    {
                        bzdb.AddItem("AnswerType", AnswerType);
                        bzdb.AddItem("QuizSubjectID", QuizSubjectID);
                        bzdb.AddItem("BibID", BibId);
                        bzdb.AddItem("SubmitedBy", SubmitedBy);
                    }

                    if (this.TemplateId > 0)
                    {
                        bzdb.Update("QuizTemplates", this.TemplateId);
                    }
                    else
                    {
                        // The id returned by Insert is kept, so a later SaveTemplate on the same
                        // object updates that row instead of inserting again.
                        this.TemplateId = bzdb.Insert("QuizTemplates");
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are written to debug output only, and callers see no exception.
                Debug.WriteLine(e.Message, e.StackTrace);
            }
        }
    }

    /// <summary>
    /// Catalog tree of survey templates; nodes are looked up by id in CacheList, and each build
    /// method attaches a template under the node whose id equals its ParentID.
    /// </summary>
    public class SurveyCatalogTree : CacheObjectTree<QuizTemplate>
    {

        public CacheTreeNode<QuizTemplate> BuildSurveyCatalogTreeNode(BzObject sqlreader)
        {
            var template = new QuizTemplate();
            // Builds a template carrying only id, ParentID and Subject from a QuizTemplates row;
            // its other fields stay at their defaults.
            template.TemplateId = sqlreader.RecordID;
            template.ParentID = sqlreader.ValueInt("ParentID");
            template.Subject = sqlreader.ValueString("Subject");

            CacheTreeNode<QuizTemplate> pTreeNode;
            if (CacheList.TryGetValue(template.ParentID, out pTreeNode))
                return Add(pTreeNode, template.TemplateId, template.Subject, template);
            // Returns null when the parent is not in CacheList yet, so callers must add parents
            // before children.
            return null;
        }

        public CacheTreeNode<QuizTemplate> BuildSurveyCatalogTreeNode(QuizTemplate newMsg)
        {
            CacheTreeNode<QuizTemplate> pTreeNode;
            if (CacheList.TryGetValue(newMsg.ParentID, out pTreeNode))
                return Add(pTreeNode, newMsg.TemplateId, newMsg.Subject, newMsg);
            return null;
        }
    }

    /// <summary>
    /// One user's response to a template: Answer is the 1-based chosen option, compared with
    /// Template.Answer for Correct.
    /// </summary>
    [Serializable]
    [DebuggerDisplay("ID={TemplateId}, Subject={Template.Subject}")]
    public class QuizAnswer
    {
        public int TemplateId
        {
            get { return Template.TemplateId; }
        }

        public QuizTemplate Template { get; set; }
        public int TimeSpan { get; set; }
        public int Answer { get; set; }

        public string Keyin { get; set; }

        public string CorrectAnswer
        {
            get
            {
                // Yields "" when the template has no valid answer index.
                return this.Template.GetOption(this.Template.Answer);
            }
        }

        public string AnswerText
        {
            get
            {
                return this.Template.GetOption(this.Answer);
            }
        }

        public bool Correct
        {
            get
            {
                // Compares indexes, not text, so it depends on the option order at the time of
                // answering.
                return this.Answer == this.Template.Answer;
            }
        }

        public QuizAnswer(QuizTemplate Temp)
        {
            Template = Temp;
        }
    }

}
