namespace MelraBex
{
    /// <summary>
    /// Summary description for ScriptDeadLoopException.
    /// </summary>
    public class ScriptDeadLoopException : WebPageException
    {
        /// <summary>
        /// DeadLoop
        /// </summary>
        /// <param name="text"></param>
        /// <param name="code"></param>
        public ScriptDeadLoopException(string text, ExceptionErrorCode code) : base(text, code)
        {
        }

        /// <summary>
        /// DeadLoop
        /// </summary>
        /// <param name="text"></param>
        /// <param name="source"></param>
        /// <param name="code"></param>
        public ScriptDeadLoopException(string text, string source, ExceptionErrorCode code) : base(text, source, code)
        {
        }
    }
}
