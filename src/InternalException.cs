/*
 * Reports an internal fault as a WebPageException, handing the message and error code, and
 * optionally a source, to the base.
 */
namespace MelraBex
{
    /// <summary>
    /// Summary description for InternalException.
    /// </summary>
    public class InternalException : WebPageException
    {
        public InternalException(string text, ExceptionErrorCode code) : base(text, code)
        {
        }

        public InternalException(string text, string source, ExceptionErrorCode code) : base(text, source, code)
        {
        }
    }
}
