/*
 * Wraps a QuizProfile, forwarding its fields through read-only properties, with a separately
 * settable Source string.
 */
using System;
using System.Web.UI.WebControls;


namespace MelraBex
{
    [Serializable]
    [System.Diagnostics.DebuggerDisplay("QuizSubjectID={QuizSubjectID}, Title={Title}")]
    public class QuizBookEx
    {
        public QuizProfile Info{ get; set; }
        public string Source { get; set; }

        /// <summary>
        /// These getters read Info on every call, so they follow any later reassignment of Info and
        /// throw if it is null.
        /// </summary>
        public string Title
        {
            get { return Info.Title; }
        }
        public int BibId 
        {
            get { return Info.BibId; }
        }

        public int QuizSubjectID
        {
            get { return Info.QuizSubjectID; }
        }

        /// <summary>
        /// Stores s without checking it and leaves Source null until set.
        /// </summary>
        public QuizBookEx( QuizProfile s )
        {
            this.Info = s;
        }
    }

}
