/*
 * Sends a due-date reminder text message through an HTTP gateway and records each attempt.
 * SendExpiredNotify builds the message and a query-string URL, calls doGetRequest, then stores the
 * gateway's reply with the loan details when a log database connection is configured. doGetRequest
 * and doPostRequest follow one pattern: a five-second timeout, errors written to console and trace
 * through WriteErrLog, and an empty string returned instead of an exception, so callers cannot
 * tell a failed request from an empty reply.
 */
using System;
using System.Net;
using System.IO;
using System.Diagnostics;

namespace MelraBex
{
    public class SendEsms
    {
        ////////////////////////////////////////////////////////////////////////////
        ///// 发送超期通知短信
        public static void SendExpiredNotify(int LibraryID, int UserID, int CirculationID, string Subject, string Phone, string title, DateTime expire, string library)
        {
            System.Text.StringBuilder sbURI = new System.Text.StringBuilder();
            // The message embeds the item title, the due date formatted with
            // FormDataList.DATEFORMAT, and the library name in brackets at the end.
            string content = string.Format("您所借文献《{0}》将于 {1} 到期, 请从速归还! 谢谢! 【{2}】", title, expire.ToString(FormDataList.DATEFORMAT), library);
            // The gateway base URL comes from the SMSGatewayURL setting, with a built-in default
            // when the setting is absent.
            sbURI.Append(WebPageLib.GetConfiguration("SMSGatewayURL", "http://api.yunduanxin.com/sms/"));
            // Phone and message are percent-escaped so Chinese text and punctuation survive in the
            // query string; a null phone becomes an empty mobile parameter instead of throwing.
            sbURI.AppendFormat("?ac=send&uid=YOUR_SMS_ACCOUNT&pwd=YOUR_SMS_PASSWORD&mobile={0}&content={1}", Uri.EscapeDataString(Phone ?? string.Empty), Uri.EscapeDataString(content));

            // The send runs before and outside the logging try block; doGetRequest handles its own
            // errors and returns an empty string, which is then stored as Result.
            string Result_Get = doGetRequest(sbURI.ToString());
            try {
                string LogDB = DataProcessorsBase.BaseInstance.m_LogDBConnection;
                // With no log connection configured the message is still sent, but nothing is
                // recorded.
                if (!string.IsNullOrEmpty(LogDB)) {
                    using (BzObject rs = new BzObject(new ProcessHandle(null, LogDB)))
                    {
                        rs.AddItem(@"LibraryID", LibraryID);
                        rs.AddItem(@"Phone", Phone);
                        rs.AddItem(@"Subject", Subject);
                        rs.AddItem(@"UserID", UserID);
                        rs.AddItem(@"CirculationID", CirculationID);
                        rs.AddItem(@"Contents", content);
                        rs.AddItem(@"Result", Result_Get);
                        rs.Insert(@"SMSNotifyHistory");
                    }
                }
            } catch (Exception exp) {
                // Logging errors are reported here and never reach the caller, so a database
                // problem does not abort the notification path.
                DataProcessorsBase.DumpError(exp);
            }
        }


        /// <summary>
        /// Posts bData as a form-encoded body and returns the response body decoded as UTF-8; a
        /// failure while connecting or writing the body returns an empty string before any response
        /// is read.
        /// </summary>
        public static string doPostRequest(string url, byte[] bData)
        {
            HttpWebRequest req;
            string result = string.Empty;
            try
            {
                req = (HttpWebRequest)WebRequest.Create(url);
                // Timeout is in milliseconds and covers GetRequestStream and GetResponse, so each
                // of those waits is capped at five seconds.
                req.Timeout = 5000;
                req.Method = "POST";
                req.ContentType = "application/x-www-form-urlencoded";
                // ContentLength must equal the number of bytes written below.
                req.ContentLength = bData.Length;

                // The request stream is closed before GetResponse so the body is complete when the
                // response is requested.
                Stream stream = req.GetRequestStream();
                stream.Write(bData, 0, bData.Length);
                stream.Close();
            }
            catch (Exception err)
            {
                WriteErrLog(err.ToString());
                return result;
            }
            try
            {
                // Errors here, including non-success HTTP status codes that HttpWebRequest raises
                // as WebException, are logged and leave result empty.
                using (HttpWebResponse res = (HttpWebResponse)req.GetResponse())
                using (StreamReader sr = new StreamReader(res.GetResponseStream(), System.Text.Encoding.UTF8))
                {
                    result = sr.ReadToEnd();
                    sr.Close();
                    res.Close();
                }
            }
            catch (Exception e)
            {
                WriteErrLog(e.ToString());
            }
            return result;
        }

        /// <summary>
        /// Same pattern as doPostRequest without a body; the reader uses StreamReader's default
        /// encoding detection instead of an explicit UTF-8.
        /// </summary>
        public static string doGetRequest(string url)
        {
            HttpWebRequest req;
            string result = string.Empty;
            try
            {
                req = (HttpWebRequest)WebRequest.Create(url);
                req.Timeout = 5000;
                req.Method = "GET";
                req.ContentType = "application/x-www-form-urlencoded";
            }
            catch (Exception err)
            {
                WriteErrLog(err.ToString());
                return result;
            }
            try
            {
                using (HttpWebResponse res = (HttpWebResponse)req.GetResponse())
                using (StreamReader sr = new StreamReader(res.GetResponseStream()))
                {
                    result = sr.ReadToEnd();
                    sr.Close();
                    res.Close();
                }
            }
            catch (Exception e)
            {
                WriteErrLog(e.ToString());
            }
            return result;
        }

        /// <summary>
        /// Writes to the console and to any attached trace listeners; nothing is rethrown.
        /// </summary>
        private static void WriteErrLog(string strErr)
        {
            Console.WriteLine(strErr);
            Trace.WriteLine(strErr);
        }
    }
}
