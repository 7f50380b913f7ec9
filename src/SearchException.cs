/*
 * Reports a failed search as a serializable WebPageException, passing every argument unchanged to
 * the matching base constructor.
 */
using System;

namespace MelraBex
{
    /// <summary>
    /// Summary description for SearchException.
    /// </summary>
    [Serializable]
    public class SearchException : WebPageException
    {
        public SearchException(string text, ExceptionErrorCode code) : base(text, code)
        {
        }

        /// <summary>
        /// Also hands a source to the base, alongside the message.
        /// </summary>
        public SearchException(string text, string source, ExceptionErrorCode code) : base(text, source, code)
        {
        }
    }
}
