using System.Text;

namespace MelraBex
{
    /// <summary>
    /// HTML output target of templates and lists: the AJAX response (AjaxContentBuiler) or a
    /// plain text buffer (PageItemBuiler).
    /// </summary>
    public interface iPageBuiler
    {
        PageAttribute CSLNPageState { get; }
        string HTMLHolder { get; }
        void Append(string text);
        void Append(StringBuilder LinkString);
        void Append(char c);
        void AppendFormat(string format, params object[] args);
        string AjaxRequest(PageAttribute tempPageId);
        string AjaxRequest(PageAttribute tempPageId, string format, params object[] args);
        string FormatNavigator(string CacheKey, int Offset, int total, int pagelength);
    }
}
