namespace MelraBex
{
    /// <summary>
    /// Summary description for InputException.
    /// </summary>
    public class InputException : WebPageException
    {
        /// <summary>
        /// InputException
        /// </summary>
        /// <param name="text"></param>
        /// <param name="code"></param>
        public InputException(string text, ExceptionErrorCode code) : base(text, code)
        {
        }

        /// <summary>
        /// InputException
        /// </summary>
        /// <param name="text"></param>
        /// <param name="source"></param>
        /// <param name="code"></param>
        public InputException(string text, string source, ExceptionErrorCode code) : base(text, source, code)
        {
        }
    }
}
