/*
 * Renders a List<T> as a ul into an AjaxContentBuiler; a callback from the caller decides whether
 * each item is shown and fills one shared NameValuePair with its value and label. Null items are
 * skipped before the callback runs. AjaxFormat writes popup rows with ids "RecordID_{value}" and
 * registers a selector on them. The two AjaxFormatList overloads write clickable items and then
 * call the callback once more with default(T) so it can add a trailing item.
 */
using System.Collections.Generic;

namespace MelraBex
{
    public class AjaxSelectionBuilder<T>
    {
        public delegate bool RowPopulateCallBack(T item, NameValuePair RowNameValue);


        public void AjaxFormat(AjaxContentBuiler AjaxContent, List<T> ItemList, RowPopulateCallBack callback)
        {
            AjaxContent.AjaxFormat("<ul class=\"ul-DataList\" id=\"Form_{0}\">\n", AjaxContent.AjaxIndex);
            // One NameValuePair is reused for every item, so the callback must set both fields
            // each time it returns true; otherwise earlier values are written again.
            NameValuePair nvp = new NameValuePair();
            foreach (var item in ItemList)
            {
                if (item == null) continue;
                if (callback(item, nvp))
                {
                    AjaxContent.AjaxFormat("<li class=\"popuprow\" id=\"RecordID_{0}\"><span>{1}</span></li>\n", nvp.m_Value, nvp.m_Name);
                }
            }
            AjaxContent.AjaxFormat("</ul>\n");
            AjaxContent.SetupAjaxSelector(".popuprow", "3", "", "7");
        }

        public void AjaxFormatList(AjaxContentBuiler AjaxContent, string FormName, List<T> ItemList, RowPopulateCallBack callback)
        {
            AjaxContent.AjaxFormat("<ul class=\"ul-DataList\">\n");
            NameValuePair nvp = new NameValuePair();
            foreach (var item in ItemList)
            {
                if (item == null) continue;
                if (callback(item, nvp))
                {
                    AjaxContent.AjaxFormat("<li onclick=\"Javascript:SelectedSubmission('#{0}', {1});\"><span>{2}</span></li>\n", 
                        FormName, nvp.m_Value, nvp.m_Name);
                }
            }
            // After the loop the callback is called once more with default(T), which is null for
            // reference types. If it returns true, one more item is added using the values it set.
            if (callback(default(T), nvp))
            {
                AjaxContent.AjaxFormat("<li onclick=\"Javascript:SelectedSubmission('#{0}', {1});\"><span>{2}</span></li>\n", 
                    FormName, nvp.m_Value, nvp.m_Name);
            }
            AjaxContent.AjaxFormat("</ul>\n");

        }
        public void AjaxFormatList(AjaxContentBuiler AjaxContent, AJAXJOB jobID, List<T> ItemList, RowPopulateCallBack callback)
        {
            AjaxContent.AjaxFormat("<ul class=\"ul-DataList\">\n");
            NameValuePair nvp = new NameValuePair();
            foreach (var item in ItemList)
            {
                if (item == null) continue;
                if (callback(item, nvp))
                {
                    // The onclick script comes from AjaxContent.AjaxCmdUser for the job and the
                    // item's value, instead of the fixed SelectedSubmission call.
                    AjaxContent.AjaxFormat("<li onclick=\"{0}\"><span>{1}</span></li>\n",
                        AjaxContent.AjaxCmdUser(jobID, nvp.m_Value), nvp.m_Name);
                }
            }
            if (callback(default(T), nvp))
            {
                AjaxContent.AjaxFormat("<li onclick=\"{0}\"><span>{1}</span></li>\n",
                    AjaxContent.AjaxCmdUser(jobID, nvp.m_Value), nvp.m_Name);
            }
            AjaxContent.AjaxFormat("</ul>\n");

        }
    }
}
