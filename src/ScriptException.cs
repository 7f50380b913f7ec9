/*
 * Reports a script error as a WebPageException, and both constructors only forward their arguments
 * to the base.
 */
namespace MelraBex
{
    /// <summary>
    /// Summary description for ScriptException.
    /// </summary>
    public class ScriptException : WebPageException
    {
        public ScriptException(string text, ExceptionErrorCode code) : base(text, code)
        {
        }

        /// <summary>
        /// Also hands a source to the base.
        /// </summary>
        public ScriptException(string text, string source, ExceptionErrorCode code) : base(text, source, code)
        {
        }
    }
}
