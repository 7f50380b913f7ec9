/*
 * Parses a comma-separated page descriptor into properties. Strings with fewer than five fields
 * fill only SessionID, InstanceID and OperatorID from positions 0 to 2. Longer strings are read by
 * position up to the thirteenth field, and each optional field is checked against the array
 * length. Any exception is swallowed, which leaves whatever was set before it.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Web.UI.HtmlControls;
using Newtonsoft.Json;

namespace MelraBex
{
    public class PageInfo
    {
        public string PageId { get; set; }
        public string ScreenName { get; set; }
        public int GroupID { get; set; }
        public string GroupName { get; set; }
        public string SessionID { get; set; }
        public int CurrentPatronID { get; set; }
        public bool ForBuildinBrowser { get; set; }
        public int HWND { get; set; }
        public bool SupportRFID { get; set; }
        public int InstanceID { get; set; }
        public bool PELNEDOROneClient { get; set; }
        public int SelfServicePatronID { get; set; }
        public int OperatorID { get; set; }
        public int RecordID { get; set; }
        public JAAXPAGE AjaxPage { get; set; }

        /// <summary>
        /// Parsing runs here, so a malformed string still yields an instance.
        /// </summary>
        public PageInfo(string info)
        {
            SetPageInfo(info);
        }

        /// <summary>
        /// Properties are not cleared first: on reuse, fields absent from the new string keep their
        /// old values, except SupportRFID and PELNEDOROneClient, which the long format always
        /// rewrites.
        /// </summary>
        public void SetPageInfo(string info)
        {
            try
            {
                // The raw string is kept even when null or empty, and in that case nothing else is
                // set.
                PageId = info;
                if (string.IsNullOrEmpty(info)) return;
                string[] info_split = info.Split(',');
                //Format is ScreenName,GroupID,GroupName,SessionID,CurrentPatronID,PAC Mode,SupportRFID
                if (info_split.Length < 5)//old version
                {
                    SessionID = info_split[0];
                    if (info_split.Length > 1)
                        InstanceID = Utils.GetObjectIntegerValue(info_split[1]);
                    if (info_split.Length > 2)
                        OperatorID = Utils.GetObjectIntegerValue(info_split[2]);
                }
                else
                {
                    // Example: "Main,3,Staff,s1,7" gives ScreenName Main, GroupID 3, GroupName
                    // Staff, SessionID s1, CurrentPatronID 7, and both flags false.
                    ScreenName = info_split[0];
                    GroupID = Utils.GetObjectIntegerValue(info_split[1]);
                    GroupName = info_split[2];
                    SessionID = info_split[3];
                    CurrentPatronID = Utils.GetObjectIntegerValue(info_split[4]);

                    if (info_split.Length > 5)
                        ForBuildinBrowser = Utils.GetObjectBooleanValue(info_split[5]);

                    // Only the exact text "1" sets this flag; "true" or "01" leave it false,
                    // unlike field 5, which goes through Utils.GetObjectBooleanValue.
                    if (info_split.Length > 6 && info_split[6] == "1")
                        SupportRFID = true;
                    else
                        SupportRFID = false;

                    if (info_split.Length > 7)
                        InstanceID = Utils.GetObjectIntegerValue(info_split[7]);

                    if (info_split.Length > 8 && info_split[8] == "1")
                        PELNEDOROneClient = true;
                    else
                        PELNEDOROneClient = false;

                    if (info_split.Length > 9)
                        SelfServicePatronID = Utils.GetObjectIntegerValue(info_split[9]);
                    if (info_split.Length > 10)
                        OperatorID = Utils.GetObjectIntegerValue(info_split[10]);
                    if (info_split.Length > 11)
                        RecordID = Utils.GetObjectIntegerValue(info_split[11]);
                    // The number is cast to JAAXPAGE without a range check.
                    if (info_split.Length > 12)
                        AjaxPage = (JAAXPAGE)Utils.GetObjectIntegerValue(info_split[12]);
                }
            }
            catch (Exception exp)
            {
            }
        }
    }
}
