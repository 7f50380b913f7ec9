/*
 * Runs one user's quiz on one subject and saves it to the database or reads it back. FillQuizList
 * draws the answer slots from templates. GetNextQuiz walks CurrentIndex over them, and
 * ProcessQuizSubmit fills in answers found through GetQuizAnswer. SaveUserQuizInfo writes one
 * QuizRecords row per answer and one summary row to QuizResults and QuizHistory. LoadUserQuizInfo
 * and BuildUserQuizInfo read a saved summary and its records back into answer lists, with the quiz
 * rebuilt from its profile.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace MelraBex
{
    [Serializable]
    [System.Diagnostics.DebuggerDisplay("BibId={BibId}, Count={Count}, LastAccess={LastAccess}")]
    public class QuizInfo
    {
        public QuizProfile Profile { get; set; }
        /// <summary>
        /// Created by the constructor. Its Time is written as QuizTime of the summary row and reset
        /// from it on load, while LastAccess is touched by GetQuizAnswer and GetNextQuiz.
        /// </summary>
        public ObjectAging StartTime { get; set; }
        public ObjectAging LastAccess { get; set; }

        /// <summary>
        /// While Profile is null, these derived values read as an empty string or 0, so database
        /// queries then use subject 0.
        /// </summary>
        public string Title { get { return (Profile == null ? "" : Profile.Title); } }
        public string Description { get { return (Profile == null ? "" : Profile.Description); } }
        /// <summary>
        /// Reads QuizList directly, so it throws if QuizList has been set to null.
        /// </summary>
        public int Count { get { return QuizList.Count; } }
        public int QuizSubjectID { get { return (Profile == null ? 0 : Profile.QuizSubjectID); } }
        public int DataType { get { return (Profile == null ? 0 : Profile.DataType); } }
        public int BibId { get { return (Profile == null ? 0 : Profile.BibId); } }
        public int MaximumDaily { get { return (Profile == null ? 0 : Profile.MaximumDaily); } }
        public int Required { get { return (Profile == null ? 0 : Profile.Required); } }

        public int UserID { get; set; }
        public int QuizId { get; set; }
        public List<QuizAnswer> QuizList { get; set; }
        public bool Completed { get; set; }
        /// <summary>
        /// GetNextQuiz returns the item at this index without moving past it, so the caller must
        /// advance it after each question, or the same question comes back.
        /// </summary>
        public int CurrentIndex { get; set; }
        public int SkipCount { get; set; }
        public int Passed { get; set; }
        public int TimeSpan { get; set; }

        /// <summary>
        /// Counts answers marked Correct against the profile's Required. With 7 correct and
        /// Required 6 it returns true, and with no profile (Required 0) any list passes.
        /// </summary>
        public bool IsPassed()
        {
            int count = 0;
            foreach (QuizAnswer item in QuizList)
            {
                if (item.Correct)
                    count += 1;
            }
            return (count >= this.Required);
        }

        /// <summary>
        /// Find returns the first answer with that template id, or null when none matches.
        /// </summary>
        public QuizAnswer GetQuizAnswer(int TemplateID)
        {
            LastAccess.Update();
            return QuizList.Find(item => item.TemplateId == TemplateID);
        }

        public QuizTemplate GetNextQuiz()
        {
            LastAccess.Update();
            // Starting from the first slot clears the skip tally, so SkipCount counts only skips
            // made since the quiz began.
            if (CurrentIndex == 0)
                SkipCount = 0;
            while (QuizList.Count > CurrentIndex)
            {
                QuizAnswer theQuiz = QuizList[CurrentIndex];

                // HTML items without questions and every LFunction item are stepped over. For
                // [empty HTML, LFunction, choice] starting at 0, this returns the choice with
                // CurrentIndex 2 and SkipCount 2.
                if (theQuiz.Template.AnswerType == (int)QuizAnswerType.HTML && theQuiz.Template.Questions.Count == 0)
                {
                    CurrentIndex += 1;
                    SkipCount += 1;
                }
                else if (theQuiz.Template.AnswerType == (int)QuizAnswerType.LFunction)
                {
                    CurrentIndex += 1;
                    SkipCount += 1;
                }
                else
                {
                    return theQuiz.Template;
                }
            }
            // Null means the index has reached the end of QuizList.
            return null;
        }

        public QuizInfo()
        {
            this.StartTime = new ObjectAging();
            this.LastAccess = new ObjectAging();
            this.QuizList = new List<QuizAnswer>();
        }

        /// <summary>
        /// Returns the number of correct answers written. If a write throws, the error is logged,
        /// the count so far is returned and Completed stays false.
        /// </summary>
        public int SaveUserQuizInfo()
        {
            Passed = 0;
            try
            {
                using (BzObject theObj = new BzObject())
                {
                    // The same BzObject is reused for each answer row.
                    foreach (QuizAnswer item in QuizList)
                    {
                        theObj.AddItem("UserID", UserID);
                        theObj.AddItem("QuizId", QuizId);
                        theObj.AddItem("BibID", item.Template.BibId);
                        theObj.AddItem("QuizSubjectID", item.Template.QuizSubjectID);
                        theObj.AddItem("TemplateID", item.TemplateId);
                        theObj.AddItem("Answer", item.Answer);
                        theObj.AddItem("Keyin", item.Keyin);
                        theObj.AddItem("TimeSpan", item.TimeSpan);
                        theObj.AddItem("Correct", item.Correct);
                        // Each record is stamped with the save time, while the summary row below
                        // uses StartTime.
                        theObj.AddDateTimeItem("QuizTime", DateTime.Now);
                        theObj.Insert("QuizRecords");
                        if (item.Correct)
                            Passed += 1;
                    }
                }

                // A RecordID above zero means this user already has a summary for the subject, so
                // it is updated in place. Otherwise a new one is inserted.
                string QuerySTR = string.Format("SELECT RecordID FROM QuizResults WITH(NOLOCK) where userid={0} and QuizSubjectID={1}", this.UserID, this.QuizSubjectID);
                int RecordID = DataProcessorsBase.BaseInstance.GetSingleColumnDataInt(QuerySTR);
                using (BzObject theObj = new BzObject())
                {
                    theObj.AddItem("UserID", UserID);
                    theObj.AddItem("QuizId", QuizId);
                    theObj.AddItem("QuizSubjectID", this.QuizSubjectID);
                    theObj.AddItem("BibID", this.BibId);
                    theObj.AddItem("Passed", this.Passed);
                    theObj.AddItem("TimeSpan", this.TimeSpan);
                    theObj.AddDateTimeItem("QuizTime", this.StartTime.Time);

                    if (RecordID > 0)
                        theObj.Update("QuizResults", RecordID);
                    else
                        theObj.Insert("QuizResults");

                    // A history row is appended on every save, whether the summary was inserted or
                    // updated.
                    theObj.Insert("QuizHistory");
                }
                this.Completed = true;
            }
            catch (Exception ex)
            {
                DataProcessorsBase.DumpError(ex);
            }
            return this.Passed;
        }

        /// <summary>
        /// Clears QuizList first, so an early return leaves it empty. Completed is set only when
        /// both a summary row and the subject's profile in objQuizBooks are found. Only Answer and
        /// TimeSpan are read back from each record.
        /// </summary>
        public void LoadUserQuizInfo(ReadingQuiz objQuizBooks)
        {
            try
            {
                this.QuizList = new List<QuizAnswer>();

                using (BzObject theObj = new BzObject())
                {
                    string QuerySTR = string.Format("SELECT * FROM QuizResults WITH(NOLOCK) where userid={0} and QuizSubjectID={1}", this.UserID, this.QuizSubjectID);
                    theObj.OpenQuery(QuerySTR, 0);
                    if (theObj.EOF)
                        return;
                    // These fields are overwritten from the stored summary, and QuizId then picks
                    // which record rows to load.
                    UserID = theObj.ValueInt("UserID");
                    this.QuizId = theObj.ValueInt("QuizId");
                    this.Passed = theObj.ValueInt("Passed");
                    this.TimeSpan = theObj.ValueInt("TimeSpan");
                    this.StartTime.Time = theObj.ValueDateTime("QuizTime");

                    theObj.CloseQuery();

                    QuizProfile theTemplate = null;
                    if (!objQuizBooks.TryGetValue(this.QuizSubjectID, out theTemplate))
                        return;

                    // Records are matched by the BibId of this.Profile and the QuizId just read,
                    // so rows from other attempts are left out.
                    QuerySTR = string.Format("SELECT * FROM QuizRecords WITH(NOLOCK) where UserID={0} and BibID={1} and QuizId={2}", UserID, this.BibId, this.QuizId);
                    theObj.OpenQuery(QuerySTR, 0);
                    while (!theObj.EOF)
                    {
                        int TemplateID = theObj.ValueInt("TemplateId");
                        QuizAnswer theOne = new QuizAnswer(theTemplate.GetQuizTemplate(TemplateID));
                        theOne.Answer = theObj.ValueInt("Answer");
                        theOne.TimeSpan = theObj.ValueInt("TimeSpan");
                        this.QuizList.Add(theOne);
                        theObj.MoveNext();
                    }
                    this.Completed = true;
                }

            }
            catch (Exception ex)
            {
                DataProcessorsBase.DumpError(ex);
            }
        }

        /// <summary>
        /// Does the same reading as LoadUserQuizInfo, but returns a new list and leaves
        /// this.QuizList as it is. Templates come from this.Profile, which must therefore be set.
        /// </summary>
        public List<QuizAnswer> BuildUserQuizInfo()
        {
            List<QuizAnswer> QuizList = new List<QuizAnswer>();
            try
            {
                using (BzObject theObj = new BzObject())
                {
                    string QuerySTR = string.Format("SELECT * FROM QuizResults WITH(NOLOCK) where userid={0} and QuizSubjectID={1}", this.UserID, this.QuizSubjectID);
                    theObj.OpenQuery(QuerySTR, 0);

                    // With no saved summary the result is an empty list and no fields change.
                    if (theObj.EOF)
                        return QuizList;

                    UserID = theObj.ValueInt("UserID");
                    this.QuizId = theObj.ValueInt("QuizId");
                    this.Passed = theObj.ValueInt("Passed");
                    this.TimeSpan = theObj.ValueInt("TimeSpan");
                    this.StartTime.Time = theObj.ValueDateTime("QuizTime");

                    theObj.CloseQuery();

                    QuerySTR = string.Format("SELECT * FROM QuizRecords WITH(NOLOCK) where UserID={0} and BibID={1} and QuizId={2}", UserID, this.BibId, this.QuizId);
                    theObj.OpenQuery(QuerySTR, 0);
                    while (!theObj.EOF)
                    {
                        int TemplateID = theObj.ValueInt("TemplateId");
                        QuizAnswer theOne = new QuizAnswer(this.Profile.GetQuizTemplate(TemplateID));
                        theOne.Answer = theObj.ValueInt("Answer");
                        theOne.TimeSpan = theObj.ValueInt("TimeSpan");
                        QuizList.Add(theOne);
                        theObj.MoveNext();
                    }
                    this.Completed = true;
                }

            }
            catch (Exception ex)
            {
                DataProcessorsBase.DumpError(ex);
            }
            return QuizList;
        }

        /// <summary>
        /// Draws templates at random until QuizList holds NumberOfQuestion entries or QList runs
        /// out. Entries already in QuizList count toward that limit.
        /// </summary>
        public void FillQuizList(List<QuizTemplate> QList)
        {
            // The seed is the bitwise complement of the low 32 bits of the current tick count.
            Random rnd = new Random(~(int)(DateTime.Now.Ticks));
            while (QList.Count > 0)
            {
                if (this.QuizList.Count >= this.Profile.NumberOfQuestion)
                    break;

                // Next never returns a negative number, so the modulo stays in range. With 5
                // templates left and a draw of 12, index is 2.
                int index = rnd.Next() % QList.Count;

                QuizTemplate theTemplate = QList[index];
                // The drawn template is removed from the caller's list whether or not it is kept,
                // so QList is used up.
                QList.RemoveAt(index);

                // Only templates with Status 0 become questions.
                if (theTemplate.Status == 0)
                {
                    this.QuizList.Add(new QuizAnswer(theTemplate));
                }
            }
        }

        /// <summary>
        /// Queries the summaries for every subject of this user on each call. A database error
        /// yields the rows read so far, or an empty list.
        /// </summary>
        public List<QuizResult> GetQuizResults()
        {
            List<QuizResult> results = null;

            if (results == null)
            {
                results = new List<QuizResult>();
                try
                {
                    using (BzObject theObj = new BzObject())
                    {
                        string QuerySTR = string.Format("SELECT * FROM QuizResults WITH(NOLOCK) where userid={0}", this.UserID);
                        theObj.OpenQuery(QuerySTR, 0);
                        while (!theObj.EOF)
                        {
                            QuizResult theResult = new QuizResult();
                            theResult.QuizSubjectID = theObj.ValueInt("QuizSubjectID");
                            theResult.Passed = theObj.ValueInt("Passed");
                            results.Add(theResult);
                            theObj.MoveNext();
                        }
                    };
                }
                catch (Exception ex)
                {
                    DataProcessorsBase.DumpError(ex);
                }
            }
            return results;
        }

        /// <summary>
        /// Loads all of the user's summaries and returns the one for this subject. If there is
        /// none, it returns a new QuizResult with only QuizSubjectID set.
        /// </summary>
        public QuizResult GetQuizResult()
        {
            List<QuizResult> results = null;

            if (results == null)
            {
                results = new List<QuizResult>();
                try
                {
                    using (BzObject theObj = new BzObject())
                    {
                        string QuerySTR = string.Format("SELECT * FROM QuizResults WITH(NOLOCK) where userid={0}", this.UserID);
                        theObj.OpenQuery(QuerySTR, 0);
                        while (!theObj.EOF)
                        {
                            QuizResult theResult = new QuizResult();
                            theResult.QuizSubjectID = theObj.ValueInt("QuizSubjectID");
                            theResult.Passed = theObj.ValueInt("Passed");
                            results.Add(theResult);
                            theObj.MoveNext();
                        }
                    };
                }
                catch (Exception ex)
                {
                    DataProcessorsBase.DumpError(ex);
                }
            }
            QuizResult theFind = results.Find(x => x.QuizSubjectID == this.QuizSubjectID);
            if (theFind == null)
            {
                theFind = new QuizResult();
                theFind.QuizSubjectID = this.QuizSubjectID;
                results.Add(theFind);
            }
            return theFind;
        }

        /// <summary>
        /// A positive timeout records no answer; it only saves, and only once CurrentIndex has
        /// reached the end of the list. Otherwise the answer is stored only if a choice is nonzero
        /// or text was keyed in.
        /// </summary>
        public void ProcessQuizSubmit(int TemplateID, int timeout, DateTime StartTime, int answer, string Keyin)
        {
            try
            {
                if (timeout > 0)
                {
                    if (this.CurrentIndex >= this.Count)
                        this.SaveUserQuizInfo();
                }
                else if (answer != 0 || !string.IsNullOrEmpty(Keyin))
                {
                    // Elapsed time is cut to whole seconds: 95.8 seconds is stored as 95.
                    TimeSpan span = DateTime.Now - StartTime;

                    QuizAnswer theAnswer = this.GetQuizAnswer(TemplateID);
                    if (theAnswer != null)
                    {
                        theAnswer.Keyin = Keyin;
                        theAnswer.Answer = answer;
                        theAnswer.TimeSpan = (int)(span.TotalSeconds);
                    }
                }
            }
            catch (Exception ex)
            {
                DataProcessorsBase.DumpError(ex, "WeChatQuiz/Page_Load QuizSubjectID: {0}, TemplateID: {1}, UserID: {2}",QuizSubjectID, TemplateID, UserID);
            }
        }

        /// <summary>
        /// Compares the stored Passed count for the given subject with QuizResult.MINIMUMANSWERS,
        /// not with this profile's Required. A subject with no summary counts as not passed.
        /// </summary>
        public bool IsQuizPassed(int quizsubjectid)
        {
            QuizResult result = GetQuizResults().Find(x => x.QuizSubjectID == quizsubjectid);
            if (result == null)
                return false;
            return (result.Passed >= QuizResult.MINIMUMANSWERS);
        }

        /// <summary>
        /// Builds the chain of ancestor subjects, root first, without the quiz's own subject. If
        /// the quiz's parent is B and B's parent is A (whose ParentID is 0), the result is
        /// "&lt;span&gt;A&lt;/span&gt;&lt;span&gt;B&lt;/span&gt;". A parent missing from the
        /// profile ends the chain at that point.
        /// </summary>
        public string GetQuestionTitle(QuizTemplate theQuiz)
        {
            if (theQuiz.ParentID == 0)
                return "";

            QuizTemplate parent = this.Profile.GetQuizTemplate(theQuiz.ParentID);
            if (parent == null)
                return "";

            if (parent.ParentID > 0)
                return this.GetQuestionTitle(parent) + "<span>" + parent.Subject + "</span>";
            else
                return "<span>" + parent.Subject + "</span>";
        }
    }
}
