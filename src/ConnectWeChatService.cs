/*
 * Wraps the WeChat official-account HTTP APIs: it builds OAuth and API URLs, sends requests with
 * HttpWebRequest or WebClient, and reads single values out of the JSON replies with GetJsonValue.
 * Most API URLs pass through WeChatUrl, so one appSetting can reroute them all to another host.
 * Access tokens and JS API tickets come from cache containers keyed by a WechatSetting. The
 * template-message senders build colored keyword payloads and hand them to SendTemplateMessage,
 * which posts the message, records each attempt and clears the user cache when the reply mentions
 * "invalid". Another group posts to the web admin pages, and SendMessage and SubscribeMP read the
 * cookie and token kept in the static LoginInfo class.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Text;
using System.Web;
using System.IO;
using System.Net;
using System.Web.Script.Serialization;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MelraBex
{
    /// <summary>
    /// Every member except Send is static, so the class is used without an instance. The only
    /// mutable state it owns is in the nested LoginInfo class.
    /// </summary>
    public class ConnectWeChatService
    {
        /// <summary>
        /// SendNewBackupCompleted sends to this recipient. Every development-site redirect below
        /// also substitutes it, so on a development site both template and custom messages go to
        /// this one account instead of the real user.
        /// </summary>
        public const string AdminOpenID = "ADMIN_OPENID_PLACEHOLDER";

        #region 获取AccessToke
        /// <summary>
        /// Returns Unix-style seconds for a local time. ToLocalTime treats the unspecified-kind
        /// epoch as UTC and converts it to local time, so subtracting it from a local time cancels
        /// the zone offset. In a UTC+8 zone the start becomes 08:00 local on the epoch day, and a
        /// local time of 08:01:40 that day gives 100. The int cast drops fractional seconds.
        /// </summary>
        public static int ConvertDateTimeInt(System.DateTime time)
        {
            System.DateTime startTime = TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1));
            return (int)(time - startTime).TotalSeconds;
        }

        /// <summary>
        /// 获取 Wechat code
        /// </summary>
        /// <returns></returns>
        public static string GetCodeUrl(string Appid, string url)
        {
            // The redirect target is URL-encoded because it sits inside the query of the authorize
            // URL; unencoded, its own ? and & would be read as parameters of the outer URL. The
            // user comes back to it with a code, which GetOpenID exchanges for the OpenID.
            url = HttpUtility.UrlEncode(url);
            return string.Format("https://open.weixin.qq.com/connect/oauth2/authorize?appid=" + Appid + "&redirect_uri=" + url + "&response_type=code&scope=snsapi_base&state=1#wechat_redirect");
        }

        // appSetting WeChatApiURL (e.g. http://127.0.0.1:8081) takes the place of the WeChat API host; unset: the real hosts
        public static string WeChatUrl(string url)
        {
            string host = Utils.GetConfiguration("WeChatApiURL");
            return host.Length == 0 ? url : host.TrimEnd('/') + url.Substring(url.IndexOf('/', 8));
        }

        /// <summary>
        /// Defaults to POST with an empty body. GetToken, GetOpenID, GetUserInfo and GetOpenIDs
        /// fetch through this overload.
        /// </summary>
        public static string RequestUrl(string url)
        {
            return RequestUrl(url, "POST");
        }

        public static string RequestUrl(string url, string method)
        {
            // Each call gets a fresh CookieContainer, so no cookies carry over between requests;
            // redirects are followed.
            HttpWebRequest webRequest = WebRequest.Create(url) as HttpWebRequest;
            CookieContainer cookieContainer = new CookieContainer();
            webRequest.CookieContainer = cookieContainer;
            webRequest.AllowAutoRedirect = true;
            webRequest.Method = method;
            webRequest.ContentType = "text/html";
            webRequest.Headers.Add("charset", "utf-8");

            // A non-success HTTP status makes GetResponse throw WebException. Nothing here catches
            // it, so callers receive the exception rather than an error body.
            HttpWebResponse response = webRequest.GetResponse() as HttpWebResponse;

            StreamReader sr = new StreamReader(response.GetResponseStream(), Encoding.UTF8);
            // The body is read as UTF-8. Disposing the reader also closes the response stream.
            using (sr) return sr.ReadToEnd();
        }

        /// <summary>
        /// Parses a JSON object and returns one top-level value as text. It returns "" when the
        /// text fails to parse, is not a JSON object, lacks the key or holds null there. The catch
        /// swallows every exception, including one from a null jsonStr, so callers test for an
        /// empty string instead of catching.
        /// </summary>
        public static string GetJsonValue(string jsonStr, string key)
        {
            try
            {
                Dictionary<string, object> values = new JavaScriptSerializer().DeserializeObject(jsonStr) as Dictionary<string, object>;
                object value;
                // Surrounding double quotes are trimmed from the key, so openid and "openid" look
                // up the same entry. A number comes back through ToString, e.g. errcode 40013 as
                // "40013". A nested object or array yields the ToString of the deserialized .NET
                // object, not JSON text.
                if (values != null && values.TryGetValue(key.Trim('"'), out value) && value != null)
                    return value.ToString();
            }
            catch (Exception)
            { }
            return "";
        }

        #endregion
        /// <summary>
        /// Process-wide session state read by SendMessage and SubscribeMP, which send Token and
        /// LoginCookie as the admin session. While these are unset, those requests go out with no
        /// cookies and an empty token. The static properties have no locking, so concurrent callers
        /// see whatever value was set last.
        /// </summary>
        public static class LoginInfo
        {
            public static string Token { get; set; }
            public static CookieContainer LoginCookie { get; set; }
            public static DateTime CreateDate { get; set; }
        }

        /// <summary>
        /// Requests an app-level access token with the client-credential grant and returns its
        /// access_token value. An error reply like the errcode example below has no access_token,
        /// so the result is "" and the whole reply is logged. Network and HTTP failures escape as
        /// exceptions from RequestUrl.
        /// </summary>
        public static string GetToken(string appid, string secret)
        {
            string AccessTokenText = RequestUrl(WeChatUrl(string.Format("https://api.weixin.qq.com/cgi-bin/token?grant_type=client_credential&appid={0}&secret={1}", appid, secret)));

            // {"errcode":40013,"errmsg":"invalid appid"}
            string Token = GetJsonValue(AccessTokenText, "access_token");
            if (string.IsNullOrEmpty(Token))
            {
                Utils.WechatActivityLog("GetToken: {0}", AccessTokenText);
            }
            return Token;
        }

        /// <summary>
        /// Exchanges the OAuth code from the GetCodeUrl redirect for the user's OpenID. An error
        /// reply is detected by the text "errcode" and logged together with the code. The method
        /// still returns, and GetJsonValue then gives "" unless that reply also holds an openid.
        /// </summary>
        public static string GetOpenID(string appid, string secret, string code)
        {
            string url = WeChatUrl(string.Format("https://api.weixin.qq.com/sns/oauth2/access_token?appid={0}&secret={1}&code={2}&grant_type=authorization_code", appid, secret, code));
            string OAuthResultText = RequestUrl(url);
            if (OAuthResultText.Contains("errcode"))
            {
                Utils.WechatActivityLog("??? GetOAuth2 Json: {0}, code: {1}", OAuthResultText, code);
            }
            else if(ActiveUserList.SYSFLAG_RUNTIMEDEBUGINFO)
            {
                // Successful exchanges are logged only when runtime debug info is switched on.
                Utils.WechatActivityLog("GetOAuth2 openid: {0}", GetJsonValue(OAuthResultText, "openid"));
            }

            return GetJsonValue(OAuthResultText, "openid");
        }

        /// <summary>
        /// 通过HttpWebRequest发送post请求
        /// </summary>
        /// <param name="posturl">发送地址</param>
        /// <param name="postData">发送参数</param>
        /// <returns></returns>
        public static String HttpPostData(string posturl, string postData)
        {
            // Posts postData as a UTF-8 form body and returns the UTF-8 reply. Every failure, from
            // name resolution to an HTTP error status, is caught and turned into String.Empty, so
            // an empty result means nothing usable came back. SendTemplateMessage relies on this
            // to carry on and still record the attempt.
            Encoding code = Encoding.UTF8;
            byte[] bs = code.GetBytes(postData);

            string responseData = String.Empty;

            try
            {
                HttpWebRequest webRequest = WebRequest.Create(posturl) as HttpWebRequest;
                CookieContainer cookieContainer = new CookieContainer();
                webRequest.CookieContainer = cookieContainer;
                webRequest.AllowAutoRedirect = true;
                webRequest.Method = "POST";
                webRequest.ContentType = "application/x-www-form-urlencoded";
                // ContentLength is the byte count, not the character count. A Chinese character
                // such as 中 takes three bytes in UTF-8, so a body of ten such characters is 30
                // bytes.
                webRequest.ContentLength = bs.Length;

                Stream reqStream = webRequest.GetRequestStream();
                reqStream.Write(bs, 0, bs.Length);
                // Closing the request stream completes the body before GetResponse sends the
                // request.
                reqStream.Close();

                StreamReader sr = new StreamReader(((HttpWebResponse)webRequest.GetResponse()).GetResponseStream(), code);
                using (sr) responseData = sr.ReadToEnd();

                // Both request and reply are logged, and only on success, because failures jump
                // straight to the catch.
                Utils.WechatActivityLog("微信 HttpPostData:{0}, 结果：{1}", postData, responseData);

                return responseData;
            }
            catch (System.Exception)
            {
                return String.Empty;
            }
        }

        /// <summary>
        /// Sends a JSON request: GET when Agrs is null or empty, otherwise POST with Agrs as the
        /// UTF-8 body. On any exception the exception's Message is returned in place of a body, so
        /// the result is either a reply body or an error message.
        /// </summary>
        public static string HTTPGetContents(string URL, string Agrs)
        {
            try
            {
                HttpWebRequest webRequest = (HttpWebRequest)HttpWebRequest.Create(URL);
                // 720000 ms is a 12-minute timeout for the request.
                webRequest.Timeout = 720000;
                webRequest.Accept = "application/json";
                webRequest.ContentType = "application/json";
                if (string.IsNullOrEmpty(Agrs))
                {
                    webRequest.Method = "GET";
                }
                else
                {
                    webRequest.Method = "POST";
                    byte[] buffer = Encoding.UTF8.GetBytes(Agrs);
                    webRequest.ContentLength = buffer.Length;
                    Stream reqStream = webRequest.GetRequestStream();
                    reqStream.Write(buffer, 0, buffer.Length);
                    reqStream.Close();
                }

                // No encoding is passed, so the reader checks for a byte-order mark and otherwise
                // decodes as UTF-8.
                StreamReader sr = new StreamReader(((HttpWebResponse)webRequest.GetResponse()).GetResponseStream());
                return sr.ReadToEnd();
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Returns the cached JS API ticket for the setting's account. When the cache yields
        /// nothing, it logs the domain and returns null, so callers must handle null. The int
        /// overload further down fetches a ticket directly and bypasses this cache.
        /// </summary>
        public static string GetJSApiTicket(WechatSetting setting)
        {
            JSApiTicket _JSApiTicket = JSApiTicketCacheContainer.Cache.GetJSApiTicket(setting);
            if (_JSApiTicket == null)
            {
                Utils.WechatActivityLog("无法取得 JSApiTicket GetJSApiTicket Domain: {0}", setting.Domain);
                return null;
            }

            return _JSApiTicket.ApiTicket;
        }

        /// <summary>
        /// GetUserInfo, SendTemplateMessage, the int GetJSApiTicket, SendResponseMessage and
        /// DownloadWechatImage all get their tokens here. The cache container supplies a
        /// WechatToken for the setting, and a null from it is logged and passed back as null.
        /// </summary>
        public static string GetAccessToken(WechatSetting setting)
        {
            WechatToken _WechatToken = WechatTokenCacheContainer.Cache.GetWechatAccessToken(setting);
            if (_WechatToken == null)
            {
                Utils.WechatActivityLog("无法取得 AccessToken WechatTokenCacheBuilder pUser.Domain: {0}", setting.Domain);
                return null;
            }

            return _WechatToken.AccessToken;
        }


        // 保存收到的用户消息
        public static int SaveWeChatRequests(WechatUser wUser, string Message)
        {
            // Stores one incoming message, with the sender's identity columns, in WeChatRequests
            // and returns whatever Insert returns. Any exception is dumped and 0 comes back
            // instead.
            try
            {
                // The using block disposes the BzObject even when Insert throws.
                using (BzObject O = new BzObject())
                {
                    O.AddItem("OpenID", wUser.OpenID);
                    O.AddItem("NickName", wUser.NickName);
                    O.AddItem("WechatUserID", wUser.WeChatUserID);
                    O.AddItem("LibraryID", wUser.LibraryID);
                    O.AddItem("UserID", wUser.UserID);
                    O.AddItem("Message", Message);
                    return O.Insert("WeChatRequests");
                }
            }
            catch (Exception ex)
            {
                DataProcessorsBase.DumpError(ex);
            }
            return 0;
        }

        /// <summary>
        /// Refreshes a user's profile from the user info API, into both the passed object and the
        /// WechatReferring row with the same OpenID. NickName is overwritten first, so after a
        /// failed lookup the in-memory nickname is left empty while nothing is written to the
        /// database. All exceptions are dumped, not thrown.
        /// </summary>
        public static void UpdateWeChatUserInfo(WechatUser ThisWechatUser)
        {
            try
            {
                string UserJsonData = GetUserInfo(ThisWechatUser.OpenID);
                ThisWechatUser.NickName = GetJsonValue(UserJsonData, "nickname");

                // An empty nickname covers three cases: a null reply from GetUserInfo (user not
                // cached or no token), an error reply, and a reply without the field. The early
                // return skips the database update.
                if (string.IsNullOrEmpty(ThisWechatUser.NickName))
                {
                    // 很有可能是无效的 OpenID
                    return;
                }

                // A subscribe time in or before year 1900 counts as unset and takes the user's
                // creation time instead.
                if (ThisWechatUser.SubscribeTime.Year <= 1900)
                {
                    ThisWechatUser.SubscribeTime = ThisWechatUser.CreateTime;
                }

                ThisWechatUser.City = GetJsonValue(UserJsonData, "city");
                ThisWechatUser.Province = GetJsonValue(UserJsonData, "province");
                // Any backslashes are stripped from the avatar URL before it is stored and kept on
                // the object.
                ThisWechatUser.HeadimgUrl = GetJsonValue(UserJsonData, "headimgurl").Replace("\\", "");

                using (BzObject O = new BzObject())
                {
                    // sex arrives as text from GetJsonValue and is stored as an integer through
                    // GetObjectIntegerValue.
                    O.AddItem("Sex", Utils.GetObjectIntegerValue(GetJsonValue(UserJsonData, "sex")));
                    O.AddItem("nickname", ThisWechatUser.NickName);
                    O.AddItem("city", ThisWechatUser.City);
                    O.AddItem("province", ThisWechatUser.Province);
                    O.AddItem("HeadimgUrl", ThisWechatUser.HeadimgUrl);
                    // Checked again because CreateTime may itself be unset; in that case the
                    // stored value falls back to the FormDataList.DATE1900_01_01 constant.
                    if (ThisWechatUser.SubscribeTime.Year <= 1900)
                    {
                        ThisWechatUser.SubscribeTime = FormDataList.DATE1900_01_01;
                    }

                    O.AddDateTimeItem("SubscribeTime", ThisWechatUser.SubscribeTime);

                    // A reply mentioning "invalid openid" also sets UserID to -1 in the same
                    // update.
                    if (UserJsonData.Contains("invalid openid"))
                    {
                        O.AddItem("UserID", -1);
                    }

                    // Single quotes in the OpenID are doubled so the value stays inside the SQL
                    // literal, and a null OpenID becomes an empty string. For example, O'x is
                    // matched as OpenID='O''x'.
                    O.Update("WechatReferring", string.Format("OpenID='{0}'", (ThisWechatUser.OpenID ?? string.Empty).Replace("'", "''")));
                }
            }
            catch (Exception ex)
            {
                DataProcessorsBase.DumpError(ex);
            }
        }

        /// <summary>
        /// {0} is the access token and {1} the OpenID.
        /// </summary>
        private const string GetBaseUserInfoApi = "https://api.weixin.qq.com/cgi-bin/user/info?access_token={0}&openid={1}";

        //获取用户基本信息
        public static string GetUserInfo(string openId)
        {
            // Returns the raw JSON of the user info API for a cached user. It returns null when
            // the OpenID is not in WechatUserContainer or when no token exists for the setting of
            // that user's LibraryID.
            WechatUser pUser = WechatUserContainer.Cache.GetWechatUserByOpenId(openId);
            if (pUser == null)
            {
                return null;
            }

            string AccessToken = GetAccessToken(((ActiveUserList)ActiveUserList.BaseInstance).GetWechatSetting(pUser.LibraryID));
            if (AccessToken == null)
            {
                return null;
            }

            string ResultData = RequestUrl(WeChatUrl(string.Format(GetBaseUserInfoApi, AccessToken, openId)));

            Utils.WechatActivityLog("GetUserInfo {0}: {1}", openId, ResultData);
            // A reply containing "invalid" is logged as a token problem, but the reply is still
            // returned unchanged for the caller to inspect.
            if (ResultData.Contains("invalid"))
            {
                Utils.WechatActivityLog("GetUserInfo {0}: invalid AccessToken", openId);
            }

            return ResultData;
        }
        /// <summary>
        /// Returns "" when GetUserInfo returns null or the reply has no nickname, because
        /// GetJsonValue swallows the null.
        /// </summary>
        public static string GetUserNickname(string openId)
        {
            return GetJsonValue(GetUserInfo(openId), "nickname");
        }

        /// <summary>
        /// Sends a fixed backup-completed template with a fixed link to AdminOpenID, whatever the
        /// library. Each TemplateDataItem pairs a value with a hex color, and the senders share one
        /// scheme: heading #3990eb, keywords #feb91a, remark #fe5627.
        /// </summary>
        public static void SendNewBackupCompleted(WechatSetting setting, int LibraryID, int UserID, string Subject, string first, string keyword1, string keyword2, string remark)
        {
            // The anonymous object's property names become the template's field keys when
            // SendTemplateMessage serializes it, so renaming first, keyword1 or remark changes the
            // payload.
            var data = new
            {
                first = new TemplateDataItem(first, "#3990eb"),
                keyword1 = new TemplateDataItem(keyword1, "#feb91a"),
                keyword2 = new TemplateDataItem(keyword2, "#feb91a"),
                remark = new TemplateDataItem(remark, "#fe5627")
            };

            string templateId = "BACKUP_COMPLETED_TEMPLATE_ID";
            SendTemplateMessage(setting, LibraryID, UserID, Subject, templateId, AdminOpenID, data, "http://library-portal.example/WechatHome.aspx");
        }


        // 图书预约到期提醒
        public static void SendExpiredNotify(WechatSetting setting, int LibraryID, int UserID, string Subject, string OpenID, string first, string BookTitle, string keyword2, string remark, int CirculationID, int bibid)
        {
            // Reservation-expiry notice that takes its template ID from the setting's
            // ExpiredTemplate. The link opens the expired view for the given circulation and
            // bibliographic record. This method has no development-site redirect, so it goes to
            // the given OpenID.
            var data = new
            {
                first = new TemplateDataItem(first, "#3990eb"),
                keyword1 = new TemplateDataItem(BookTitle, "#feb91a"),
                keyword2 = new TemplateDataItem(keyword2, "#feb91a"),
                remark = new TemplateDataItem(remark, "#fe5627")
            };

            string displayType = setting.ExpiredTemplate;
            // With Domain lib1, CirculationID 7 and bibid 42, the link is the portal base followed
            // by lib1/WeChatView.aspx?obj=Expired&cirid=7&recordid=42.
            string returnurl = BuildURL(setting, "WeChatView.aspx?obj=Expired&cirid={0}&recordid={1}", CirculationID, bibid);
            SendTemplateMessage(setting, LibraryID, UserID, Subject, displayType, OpenID, data, returnurl);
        }

        /// <summary>
        /// Reservation notice sent with ReservationTemplate. keyword3 is sent as an empty string,
        /// so the template receives a blank third field rather than none. This method has no
        /// development-site redirect.
        /// </summary>
        public static void SendReservationNotify(WechatSetting setting, int LibraryID, int UserID, string Subject, string OpenID, string first, string BookTitle, string keyword2, string remark, int bibid)
        {
            var data = new
            {
                first = new TemplateDataItem(first, "#3990eb"),
                keyword1 = new TemplateDataItem(BookTitle, "#feb91a"),
                keyword2 = new TemplateDataItem(keyword2, "#feb91a"),
                keyword3 = new TemplateDataItem("", "#feb91a"),
                remark = new TemplateDataItem(remark, "#fe5627")
            };

            string displayType = setting.ReservationTemplate;
            string returnurl = BuildURL(setting, "WeChatView.aspx?obj=Notify&recordid={0}", bibid);
            SendTemplateMessage(setting, LibraryID, UserID, Subject, displayType, OpenID, data, returnurl);
        }

        /// <summary>
        /// Absence reminder with a fixed template ID. Its link is built from PatronID instead of
        /// BuildURL, so the setting's Domain plays no part in the URL. This method has no
        /// development-site redirect.
        /// </summary>
        public static void SendAbsenteeismRemind(WechatSetting setting, int LibraryID, int UserID, string Subject, string OpenID, string first, string SchoolName, string Student, string AbsenceDate, int PatronID, string remark)
        {
            var data = new
            {
                first = new TemplateDataItem(first, "#3990eb"),
                keyword1 = new TemplateDataItem(SchoolName, "#feb91a"),
                keyword2 = new TemplateDataItem(Student, "#feb91a"),
                keyword3 = new TemplateDataItem(AbsenceDate, "#feb91a"),
                remark = new TemplateDataItem(remark, "#fe5627")
            };

            string displayType = "ABSENCE_REMIND_TEMPLATE_ID";
            SendTemplateMessage(setting, LibraryID, UserID, Subject, displayType, OpenID, data, "http://library-portal.example/WeChatNotifyView.aspx?obj=viewNotify&studentid=" + PatronID.ToString());
        }

        // 加入班级成功通知
        public static void SendJoinitSuccessNotify(WechatSetting setting, int LibraryID, int UserID, string OpenID, string Subject, string FullName, string CardID, string PhoneNumber, string remark, string ViewURL)
        {
            // Class-join notice. Its heading is Subject itself, and the subject recorded in
            // history is Subject, a colon and the member's FullName.
            var data = new
            {
                first = new TemplateDataItem(Subject, "#3990eb"),
                keyword1 = new TemplateDataItem(FullName, "#feb91a"),
                keyword2 = new TemplateDataItem(CardID, "#feb91a"),
                keyword3 = new TemplateDataItem(PhoneNumber, "#feb91a"),
                remark = new TemplateDataItem(remark, "#fe5627")
            };

            // On a development site the recipient becomes AdminOpenID and the setting becomes the
            // application default. Because the template ID is read from setting after this swap,
            // it also comes from the default setting.
            if (Utils.IsDevelopmentSite)
            {
                OpenID = ConnectWeChatService.AdminOpenID;
                setting = ActiveUserList.m_Application.DefaultWechatSetting;
            }
            ConnectWeChatService.SendTemplateMessage(setting, LibraryID, UserID, Subject + ": " + FullName, setting.RegisterTemplate, OpenID, data, ViewURL);
        }

        // 报名成功通知
        public static void SendRegisterSuccessNotify(WechatSetting setting, int LibraryID, int UserID, string OpenID, string Subject, string FullName, string CardID, string PhoneNumber, string remark, string ViewURL)
        {
            // Sign-up notice built like SendJoinitSuccessNotify, with the same development-site
            // swap, but sent with SignupTemplate.
            var data = new
            {
                first = new TemplateDataItem(Subject, "#3990eb"),
                keyword1 = new TemplateDataItem(FullName, "#feb91a"),
                keyword2 = new TemplateDataItem(CardID, "#feb91a"),
                keyword3 = new TemplateDataItem(PhoneNumber, "#feb91a"),
                remark = new TemplateDataItem(remark, "#fe5627")
            };

            if (Utils.IsDevelopmentSite)
            {
                OpenID = ConnectWeChatService.AdminOpenID;
                setting = ActiveUserList.m_Application.DefaultWechatSetting;
            }
            ConnectWeChatService.SendTemplateMessage(setting, LibraryID, UserID, Subject + ": " + FullName, setting.SignupTemplate, OpenID, data, ViewURL);
        }

        // 家校联系: 收到消息通知
        public static void SendReceiveMessageNotify(WechatSetting setting, int LibraryID, int UserID, string OpenID, string IdName, int MessageID, string Notify, string Subject, string remark)
        {
            // Message-received notice. keyword2 is a fixed "sent successfully" text and keyword3
            // is today's date in the server culture's short format.
            var data = new
            {
                first = new TemplateDataItem(Notify, "#3990eb"),
                keyword1 = new TemplateDataItem(Subject, "#feb91a"),
                keyword2 = new TemplateDataItem("发送成功", "#feb91a"),
                keyword3 = new TemplateDataItem(System.DateTime.Today.ToShortDateString(), "#feb91a"),
                remark = new TemplateDataItem(remark, "#fe5627")
            };

            // ViewURL is built before the development-site swap, so the link keeps the original
            // setting's Domain while the token and template come from the default setting. IdName
            // becomes the query key: with IdName msgid and MessageID 9, the path ends
            // WechatMessage.aspx?msgid=9.
            string ViewURL = BuildURL(setting, "WechatMessage.aspx?{0}={1}", IdName, MessageID);
            if (Utils.IsDevelopmentSite)
            {
                OpenID = ConnectWeChatService.AdminOpenID;
                setting = ActiveUserList.m_Application.DefaultWechatSetting;
            }
            SendTemplateMessage(setting, LibraryID, UserID, Subject, setting.ReceiveTemplate, OpenID, data, ViewURL);
        }

        // 家校联系: 收到回复消息通知
        public static void SendReceiveReplyMessageNotify(WechatSetting setting, int LibraryID, int UserID, string OpenID, int MessageID, string Subject, string remark)
        {
            // Reply-received notice with a fixed heading. Its link always uses the replyid query
            // key.
            var data = new
            {
                first = new TemplateDataItem("您刚收到一个新消息", "#3990eb"),
                keyword1 = new TemplateDataItem(Subject, "#feb91a"),
                keyword2 = new TemplateDataItem("发送成功", "#feb91a"),
                keyword3 = new TemplateDataItem(System.DateTime.Today.ToShortDateString(), "#feb91a"),
                remark = new TemplateDataItem(remark, "#fe5627")
            };

            // Built before the swap below, so the link domain stays with the caller's setting.
            string ViewURL = BuildURL(setting, "WechatMessage.aspx?replyid={0}", MessageID);
            if (Utils.IsDevelopmentSite)
            {
                OpenID = ConnectWeChatService.AdminOpenID;
                setting = ActiveUserList.m_Application.DefaultWechatSetting;
            }
            SendTemplateMessage(setting, LibraryID, UserID, Subject, setting.ReplyTemplate, OpenID, data, ViewURL);
        }
        // 待办事项通知
        public static void SendTodoJobNotify(WechatSetting setting, int LibraryID, int UserID, string OpenID, string Subject, string JobName, DateTime JobTime, string remark, string ViewURL)
        {
            // To-do notice. JobTime is shown on a 24-hour clock with minutes and no seconds, and
            // ViewURL is used exactly as the caller passes it.
            var data = new
            {
                first = new TemplateDataItem(Subject, "#3990eb"),
                keyword1 = new TemplateDataItem(JobName, "#feb91a"),
                keyword2 = new TemplateDataItem(JobTime.ToString("yyyy-MM-dd HH:mm"), "#feb91a"),
                remark = new TemplateDataItem(remark, "#fe5627")
            };

            if (Utils.IsDevelopmentSite)
            {
                OpenID = ConnectWeChatService.AdminOpenID;
                setting = ActiveUserList.m_Application.DefaultWechatSetting;
            }
            SendTemplateMessage(setting, LibraryID, UserID, Subject, setting.TodoJobNotify, OpenID, data, ViewURL);
        }

        // 待办事项通知_old
        public static void SendTodoJobNotifyOld(WechatSetting setting, int LibraryID, int UserID, string OpenID, string Subject, string JobName, string NotifyType, string remark, string ViewURL)
        {
            // Uses the same template and development-site swap as SendTodoJobNotify, but keyword2
            // carries the NotifyType text instead of a formatted time.
            var data = new
            {
                first = new TemplateDataItem(Subject, "#3990eb"),
                keyword1 = new TemplateDataItem(JobName, "#feb91a"),
                keyword2 = new TemplateDataItem(NotifyType, "#feb91a"),
                remark = new TemplateDataItem(remark, "#fe5627")
            };

            if (Utils.IsDevelopmentSite)
            {
                OpenID = ConnectWeChatService.AdminOpenID;
                setting = ActiveUserList.m_Application.DefaultWechatSetting;
            }
            SendTemplateMessage(setting, LibraryID, UserID, Subject, setting.TodoJobNotify, OpenID, data, ViewURL);
        }

        /// <summary>
        /// {0} is the access token.
        /// </summary>
        private const string SendMessageApi = "https://api.weixin.qq.com/cgi-bin/message/template/send?access_token={0}";
        /// <summary>
        /// Common path for every template sender in this class. It fetches the token for setting,
        /// posts the template message, records the attempt and returns the raw reply. It returns
        /// null, before sending anything, when no token is available.
        /// </summary>
        public static string SendTemplateMessage(WechatSetting setting, int LibraryID, int UserID, string Subject, string templateId, string openId, object data, string clieckUrl)
        {
            // Logged before the token check, so attempts that fail for lack of a token still
            // appear in the runtime log.
            RequestHistory.RuntimeLogging("SendTemplateMessage  LibraryID:{0}, OpenId:{1}, Subject:{2}, clieckUrl:{3}", LibraryID, openId, Subject, clieckUrl);
            string AccessToken = GetAccessToken(setting);
            if (AccessToken == null)
            {
                DataProcessorsBase.PrintError("??? 无效 AccessToken Wechat Domain:{0}", setting.Domain);
                return null;
            }

            // touser, template_id, url and data are the property names that become keys in the
            // JSON body.
            TemplateMessage message = new TemplateMessage()
            {
                template_id = templateId,
                touser = openId,
                url = clieckUrl,
                data = data
            };


            JavaScriptSerializer tp = new JavaScriptSerializer();
            string url = WeChatUrl(string.Format(ConnectWeChatService.SendMessageApi, AccessToken));
            // JavaScriptSerializer writes public properties by name, so data nests as an object
            // keyed first, keyword1 and so on.
            string PostData = tp.Serialize(message);

            // HttpPostData returns "" on any transport failure, so result is never null here and
            // the history row below is written even for failed posts.
            string result = ConnectWeChatService.HttpPostData(url, PostData);
            // The bookkeeping is wrapped so that a database or event-log failure is only dumped
            // and the reply still reaches the caller.
            try
            {
                using (BzObject O = new BzObject())
                {
                    O.AddItem("LibraryID", LibraryID);
                    O.AddItem("OpenID", openId);
                    O.AddItem("templateId", templateId);
                    O.AddItem("Subject", Subject);
                    O.AddItem("UserID", UserID);
                    O.AddItem("Contents", PostData);
                    O.AddItem("Result", result);
                    // Each attempt that reaches this point gets a WeChatNotifyHistory row holding
                    // the full JSON sent and the reply.
                    O.Insert("WeChatNotifyHistory");
                }

                ActiveUserList.m_Application.CreateRuntimeEvent(EVENTCATEGORY.WECHAT, "SendTemplateMessage", LibraryID, Subject,
                    "LibraryID: {0}, Url: {1}, Result: {2}", LibraryID, clieckUrl, result);

                // A reply mentioning "invalid" empties the whole WechatUserContainer cache, not
                // just this recipient's entry, so later lookups load users again. The empty result
                // of a failed post does not contain "invalid" and so does not trigger this.
                if (result.Contains("invalid"))
                {
                    WechatUserContainer.Cache.RemoveAllCache();
                    Utils.ThirdPartyExceptionLog("??? SendTemplateMessage Subject:{0}, LibraryID:{1}, Message:{2}", Subject, LibraryID, result);
                }
            }
            catch (System.Exception ex)
            {
                DataProcessorsBase.DumpError(ex);
            }

            return result;
        }

        /// <summary>
        /// Checkout receipt with five keywords: library, title, author, checkout time and due date.
        /// All of them are passed in as preformatted strings.
        /// </summary>
        public static void SendBookCheckoutNotify(WechatSetting setting, int LibraryID, int UserID, string Subject, string OpenID, string first, string LibraryName, string BookTitle, string Author, string CheckoutTime, string DueDate, string remark, int bibid)
        {
            var data = new
            {
                first = new TemplateDataItem(first, "#3990eb"),
                keyword1 = new TemplateDataItem(LibraryName, "#feb91a"),
                keyword2 = new TemplateDataItem(BookTitle, "#feb91a"),
                keyword3 = new TemplateDataItem(Author, "#feb91a"),
                keyword4 = new TemplateDataItem(CheckoutTime, "#feb91a"),
                keyword5 = new TemplateDataItem(DueDate, "#feb91a"),
                remark = new TemplateDataItem(remark, "#fe5627")
            };

            // As in the message notices, the link is built from the caller's setting before any
            // development-site swap.
            string ViewURL = BuildURL(setting, "WeChatView.aspx?obj=Notify&recordid={0}", bibid);
            if (Utils.IsDevelopmentSite)
            {
                OpenID = ConnectWeChatService.AdminOpenID;
                setting = ActiveUserList.m_Application.DefaultWechatSetting;
            }
            SendTemplateMessage(setting, LibraryID, UserID, Subject, setting.CheckoutTemplate, OpenID, data, ViewURL);
        }

        /// <summary>
        /// Return receipt built like SendBookCheckoutNotify without the due date, sent with
        /// CheckinTemplate.
        /// </summary>
        public static void SendBookCheckinNotify(WechatSetting setting, int LibraryID, int UserID, string Subject, string OpenID, string first, string LibraryName, string BookTitle, string Author, string CheckinTime, string remark, int bibid)
        {
            var data = new
            {
                first = new TemplateDataItem(first, "#3990eb"),
                keyword1 = new TemplateDataItem(LibraryName, "#feb91a"),
                keyword2 = new TemplateDataItem(BookTitle, "#feb91a"),
                keyword3 = new TemplateDataItem(Author, "#feb91a"),
                keyword4 = new TemplateDataItem(CheckinTime, "#feb91a"),
                remark = new TemplateDataItem(remark, "#fe5627")
            };

            string ViewURL = BuildURL(setting, "WeChatView.aspx?obj=Notify&recordid={0}", bibid);
            if (Utils.IsDevelopmentSite)
            {
                OpenID = ConnectWeChatService.AdminOpenID;
                setting = ActiveUserList.m_Application.DefaultWechatSetting;
            }
            SendTemplateMessage(setting, LibraryID, UserID, Subject, setting.CheckinTemplate, OpenID, data, ViewURL);
        }

        /// <summary>
        /// Joins the portal base, the setting's Domain, a slash, and format filled from args.
        /// Nothing is URL-encoded, so args must already be valid in a query string. With Domain
        /// lib1, format a.aspx?id={0} and arg 5, the result ends lib1/a.aspx?id=5. A null setting
        /// throws NullReferenceException.
        /// </summary>
        public static string BuildURL(WechatSetting setting, string format, params object[] args)
        {
            StringBuilder url = new StringBuilder("http://library-portal.example/");
            url.Append(setting.Domain);
            url.Append("/");
            url.AppendFormat(format, args);
            return url.ToString();
        }

        /// <summary>
        /// Returns the MD5 of str as 32 lowercase hex digits. Each char is cast to a byte, keeping
        /// only its low 8 bits, so ASCII input hashes as its ASCII bytes (abc as 61 62 63). A
        /// character above 255 contributes only its low byte.
        /// </summary>
        private static string GetMd5Str32(string str)
        {
            System.Security.Cryptography.MD5CryptoServiceProvider md5CSP = new System.Security.Cryptography.MD5CryptoServiceProvider();

            char[] chars = str.ToCharArray();
            byte[] md5Bytes = new byte[chars.Length];
            for (int i = 0; i < chars.Length; i++)
            {
                md5Bytes[i] = (byte)chars[i];
            }
            byte[] result = md5CSP.ComputeHash(md5Bytes);

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            for (int i = 0; i < result.Length; i++)
            {
                // x2 pads each byte to two digits, so 0x0A becomes 0a, and MD5's 16 bytes give 32
                // characters.
                sb.Append(result[i].ToString("x2"));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Posts a login form to the admin panel and reads the reply. The password is sent as the
        /// uppercase MD5 hex, with an empty image code. Any exception is rethrown as a new
        /// Exception whose message is the original stack trace, so the original exception type and
        /// message are not carried over.
        /// </summary>
        public static bool ExecLogin(string name, string pass)
        {
            bool LoginPass = false;
            string pwd = GetMd5Str32(pass).ToUpper();
            // pwd is hex digits, so it needs no form encoding inside this body.
            string data = "username=" + name + "&pwd=" + pwd + "&imgcode=&f=json";
            string url = "http://mp.weixin.qq.com/cgi-bin/login?lang=zh_CN ";

            try
            {
                CookieContainer loginCookie = new CookieContainer();
                byte[] bs = Encoding.UTF8.GetBytes(data);
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(url);
                webRequest.CookieContainer = loginCookie;
                webRequest.Method = "POST";
                webRequest.ContentType = "application/x-www-form-urlencoded";
                webRequest.ContentLength = bs.Length;
                Stream reqStream = webRequest.GetRequestStream();
                reqStream.Write(bs, 0, bs.Length);
                reqStream.Close();
                StreamReader srResponseStream = new
                StreamReader(((HttpWebResponse)webRequest.GetResponse()).GetResponseStream(),
                Encoding.Default);
                srResponseStream.ReadToEnd();

            }
            catch (Exception ex)
            {
                throw new Exception(ex.StackTrace);
            }
            return LoginPass;
        }

        /// <summary>
        /// Sends a text message to one follower through the admin panel's single-send endpoint,
        /// using the session in LoginInfo. Success means the reply contains "ok" anywhere. Network
        /// and HTTP errors are not caught and reach the caller.
        /// </summary>
        public static bool SendMessage(string Message, string fakeid)
        {
            bool issend = false;
            CookieContainer loginCookie = null;
            string strtoken = null;
            loginCookie = ConnectWeChatService.LoginInfo.LoginCookie;
            strtoken = ConnectWeChatService.LoginInfo.Token;
            //message body
            string messagebody = HttpUtility.UrlEncode(Message);
            // Only the message text is URL-encoded; fakeid and the token are inserted as they are.
            string data = "type=1&content=" + messagebody + "&error=false&tofakeid=" + fakeid + "&token=" + strtoken + "&ajax=1";
            string url = "https://mp.weixin.qq.com/cgi-bin/singlesend?t=ajax-response&lang=zh_CN";
            byte[] bs = Encoding.UTF8.GetBytes(data);
            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(url);
            webRequest.CookieContainer = loginCookie;
            // The Referer names the single-chat page for the same follower and token, as a browser
            // would send after opening that chat.
            webRequest.Referer = "https://mp.weixin.qq.com/cgi-bin/singlemsgpage?token=" + strtoken + "&fromfakeid=" + fakeid + "&msgid=&source=&count=20&t=wxm-singlechat&lang=zh_CN";
            webRequest.Method = "POST";
            webRequest.UserAgent = "Mozilla/5.0 (Windows NT 5.1; rv:2.0.1) Gecko/20100101 Firefox/4.0.1";
            webRequest.ContentType = "application/x-www-form-urlencoded";
            webRequest.ContentLength = bs.Length;
            Stream reqStream = webRequest.GetRequestStream();
            reqStream.Write(bs, 0, bs.Length);
            reqStream.Close();
            // The reply is decoded with Encoding.Default, the machine's ANSI code page on the .NET
            // Framework.
            StreamReader srResponseStream = new StreamReader(((HttpWebResponse)webRequest.GetResponse()).GetResponseStream(), Encoding.Default);
            string cmsgsendjson = srResponseStream.ReadToEnd();
            if (cmsgsendjson.Contains("ok"))
            {
                issend = true;
            }
            return issend;
        }

        /// <summary>
        /// Reads the first contact page (page size 10, page index 0, group 0) with the LoginInfo
        /// session and returns the follower fakeIds found on it as strings. Errors are rethrown as
        /// a new Exception that carries only the stack trace.
        /// </summary>
        public static ArrayList SubscribeMP()
        {
            try
            {
                CookieContainer loginCookie = null;
                string strtoken = null;
                loginCookie = ConnectWeChatService.LoginInfo.LoginCookie;
                strtoken = ConnectWeChatService.LoginInfo.Token;
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create("https://mp.weixin.qq.com/cgi-bin/contactmanagepage?t=wxm-friend&token=" + strtoken + "&lang=zh_CN&pagesize=10&pageidx=0&type=0&groupid=0");
                webRequest.CookieContainer = loginCookie;
                webRequest.ContentType = "text/html; charset=UTF-8";
                webRequest.Method = "GET";
                webRequest.UserAgent = "Mozilla/5.0 (Windows NT 5.1; rv:2.0.1) Gecko/20100101 Firefox/4.0.1";
                // ContentType is set twice, and this second value is the one sent.
                webRequest.ContentType = "application/x-www-form-urlencoded";
                StreamReader srResponseStream = new StreamReader(((HttpWebResponse)webRequest.GetResponse()).GetResponseStream(), Encoding.Default);
                string quanzhongappmsg = srResponseStream.ReadToEnd();
                // Matches "fakeId" : "digits" with exactly one whitespace character on each side
                // of the colon; any other spacing matches nothing.
                Regex re = new Regex("\"fakeId\"\\s\\:\\s\"\\d+\"");
                MatchCollection mc = re.Matches(quanzhongappmsg);
                int mcount = mc.Count;
                string strfakeid = "";
                ArrayList ali = new ArrayList();
                for (int i = 0; i < mcount; i++)
                {
                    // Splitting on ':' and taking part 1, then removing quotes and trimming, turns
                    // "fakeId" : "12345" into 12345.
                    strfakeid = mc[i].Value.Split(':')[1];
                    strfakeid = strfakeid.Replace("\"", "");
                    strfakeid = strfakeid.Trim();
                    ali.Add(strfakeid);
                }
                return ali;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.StackTrace);
            }
        }

        //文件上传： media/upload
        public static string HttpUploadFile(string url, string path)
        {
            // 设置参数
            HttpWebRequest webRequest = WebRequest.Create(url) as HttpWebRequest;
            // Uploads one file as a multipart form field named file and returns the reply text.
            // The body is a CRLF, --boundary, a CRLF, the part headers, the file bytes, a CRLF,
            // --boundary--, and a final CRLF.
            CookieContainer cookieContainer = new CookieContainer();
            webRequest.CookieContainer = cookieContainer;
            webRequest.AllowAutoRedirect = true;
            webRequest.Method = "POST";
            // The boundary is the current tick count in hex. It only has to be absent from the
            // file bytes.
            string boundary = DateTime.Now.Ticks.ToString("X"); // 随机分隔线

            webRequest.ContentType = "multipart/form-data;charset=utf-8;boundary=" + boundary;
            byte[] itemBoundaryBytes = Encoding.UTF8.GetBytes("\r\n--" + boundary + "\r\n");
            byte[] endBoundaryBytes = Encoding.UTF8.GetBytes("\r\n--" + boundary + "--\r\n");

            // The file name is the text after the last backslash. A path with no backslash gives
            // LastIndexOf -1, so the whole path becomes the name; forward slashes are not treated
            // as separators.
            int pos = path.LastIndexOf("\\");
            string fileName = path.Substring(pos + 1);

            //请求头部信息 
            StringBuilder sbHeader = new StringBuilder(string.Format("Content-Disposition:form-data;name=\"file\";filename=\"{0}\"\r\nContent-Type:application/octet-stream\r\n\r\n", fileName));
            byte[] postHeaderBytes = Encoding.UTF8.GetBytes(sbHeader.ToString());

            // The whole file is loaded into memory with a single Read call, and the array size is
            // the file's length.
            FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read);
            byte[] bArr = new byte[fs.Length];
            fs.Read(bArr, 0, bArr.Length);
            fs.Close();

            Stream postStream = webRequest.GetRequestStream();

            // The write order matters: boundary, part headers, content, then the closing boundary,
            // whose trailing -- ends the form.
            postStream.Write(itemBoundaryBytes, 0, itemBoundaryBytes.Length);
            postStream.Write(postHeaderBytes, 0, postHeaderBytes.Length);
            postStream.Write(bArr, 0, bArr.Length);
            postStream.Write(endBoundaryBytes, 0, endBoundaryBytes.Length);
            postStream.Close();

            //发送请求并获取相应回应数据
            HttpWebResponse response = webRequest.GetResponse() as HttpWebResponse;
            // The reply is read as UTF-8, and disposing the reader closes this stream.
            Stream instream = response.GetResponseStream();
            StreamReader sr = new StreamReader(instream, Encoding.UTF8);

            //返回结果网页（html）代码
            string result; using (sr) result = sr.ReadToEnd();
            return result;
        }

        //上传多媒体文件
        public static string UploadMedia(string access_token, string type, string path)
        {
            // Uploads a local file to the media upload endpoint with the given type and returns
            // the raw JSON, from which callers read media_id. WeChatUrl also handles this http
            // URL, because its search from index 8 starts inside the host name.
            string result = ConnectWeChatService.HttpUploadFile(WeChatUrl(string.Format("http://file.api.weixin.qq.com/cgi-bin/media/upload?access_token={0}&type={1}", access_token, type)), path);
            return result;
        }

        //12.5 上传图文消息素材
        public static string GetArticlesJsonStr(string access_token, DataTable dt)
        {
            // Builds the articles JSON for UploadNews from DataTable rows by string concatenation.
            // Each row uploads an image for thumb_media_id and copies Author, Title, TextUrl and
            // Content, with Content used for both content and digest. An empty table yields
            // {"articles":[]}.
            StringBuilder sb = new StringBuilder();
            sb.Append("{\"articles\":[");
            int index = 0;
            foreach (DataRow dr in dt.Rows)
            {

                string FilePath = "";
                if (!File.Exists(FilePath))
                {
                    return "{\"code\":0,\"msg\":\"要发送的图片不存在\"}";
                }
                string media_id = GetJsonValue(UploadMedia(access_token, "image", FilePath), "media_id");
                sb.Append("{");
                sb.Append("\"thumb_media_id\":\"" + media_id + "\",");
                sb.Append("\"author\":\"" + dr["Author"].ToString() + "\",");
                sb.Append("\"title\":\"" + dr["Title"].ToString() + "\",");
                sb.Append("\"content_source_url\":\"" + dr["TextUrl"].ToString() + "\",");
                sb.Append("\"content\":\"" + dr["Content"].ToString() + "\",");
                sb.Append("\"digest\":\"" + dr["Content"].ToString() + "\",");
                // Only the last row omits the trailing comma: with three rows, rows 0 and 1 end
                // with }, and row 2 ends with }.
                if (index == dt.Rows.Count - 1)
                {
                    sb.Append("\"show_cover_pic\":\"1\"}");
                }
                else
                {
                    sb.Append("\"show_cover_pic\":\"1\"},");
                }
                index++;
            }
            sb.Append("]}");

            return sb.ToString();
        }

        /// <summary>      
        /// 以POST方式发起http请求并返回结果
        /// </summary>      
        /// <param name="url">请求的url</param>      
        /// <param name="postData">post的数据</param>      
        /// <returns>请求结果</returns>      
        public static string PostUrl(string url, string postData)
        {
            // Form-encoded POST with a UTF-8 body that returns the UTF-8 reply. Unlike
            // HttpPostData it does not catch, so failures surface as exceptions. UploadNews,
            // MassSend and SendResponseMessage use it to send JSON bodies.
            byte[] postDataBytes = System.Text.Encoding.UTF8.GetBytes(postData);

            HttpWebRequest webRequest = WebRequest.Create(url) as HttpWebRequest;
            CookieContainer cookieContainer = new CookieContainer();
            webRequest.CookieContainer = cookieContainer;
            webRequest.AllowAutoRedirect = true;
            webRequest.Method = "POST";
            webRequest.ContentType = "application/x-www-form-urlencoded";
            webRequest.ContentLength = postDataBytes.Length;
            Stream reqStream = webRequest.GetRequestStream();
            reqStream.Write(postDataBytes, 0, postDataBytes.Length);
            reqStream.Close();

            HttpWebResponse response = webRequest.GetResponse() as HttpWebResponse;
            Stream stream = response.GetResponseStream();
            StreamReader streamReader = new StreamReader(stream, Encoding.UTF8);
            using (streamReader) return streamReader.ReadToEnd();
        }

        //uploadnews:将图文消息素材上传到微信，得到出图文专属id，用于后续群发
        public static string UploadNews(string access_token, string postData)
        {
            // Returns the raw reply. The media_id inside it is what CreateNewsJson takes.
            return PostUrl(WeChatUrl(string.Format("https://api.weixin.qq.com/cgi-bin/media/uploadnews?access_token={0}", access_token)), postData);
        }



        //10.8 根据openID列表群发图文消息（订阅号不可用，服务号认证后可用）
        /// <summary>
        /// 获取所有OpenID
        /// </summary>
        /// <param name="access_token"></param>
        /// <returns></returns>
        public static List<string> GetOpenIDs(string access_token)
        {
            // Collects every follower OpenID by paging: the first call starts from the beginning,
            // and each later call passes the last OpenID of the previous page. Paging stops at the
            // first empty page, so pages of 3, 2 and 0 IDs take three calls and return 5 IDs. An
            // error reply also reads as an empty page and ends the loop.
            List<string> openidList = new List<string>();
            List<string> tmpList = GetOpenIDs(access_token, null);
            openidList.AddRange(tmpList);
            while (tmpList.Count > 0)
            {
                tmpList = GetOpenIDs(access_token, tmpList[tmpList.Count - 1]);
                openidList.AddRange(tmpList);
            }
            return openidList;
        }

        /// <summary>
        /// 获取指定NextOpenid之后的OpenID，如果NextOpenid为空则GetOpenID由开始起，每次10000条
        /// </summary>
        /// <param name="access_token"></param>
        /// <param name="next_openid"></param>
        /// <returns></returns>
        public static List<string> GetOpenIDs(string access_token, string next_openid)
        {

            // A null or whitespace next_openid is sent as an empty parameter.
            string GetOpenidResult = RequestUrl(WeChatUrl(string.Format("https://api.weixin.qq.com/cgi-bin/user/get?access_token={0}&next_openid={1}", access_token, string.IsNullOrWhiteSpace(next_openid) ? "" : next_openid)));
            // count comes back as text and is parsed as an integer. A missing count, an error
            // reply or a count of zero gives an empty list.
            if (Utils.GetObjectIntegerValue(GetJsonValue(GetOpenidResult, "count")) > 0)
            {
                string head = "\"openid\":[";
                // The array is cut out by text position rather than parsed. The slice runs from
                // just after "openid":[ to the next ], then quotes are removed and the rest is
                // split on commas, so {"openid":["a","b"]} gives a and b.
                int start = GetOpenidResult.IndexOf(head) + head.Length;
                int end = GetOpenidResult.IndexOf("]", start);
                return (GetOpenidResult.Substring(start, end - start).Replace("\"", "").Split(',')).ToList<string>();
            }
            else
            {
                return new List<string>();
            }
        }

        /// <summary>
        /// Builds the mass-send body for the given OpenIDs with the mpnews type. IDs x and y with
        /// media m give {"touser":["x","y"],"msgtype":"mpnews","mpnews":{"media_id":"m"}}, and an
        /// empty list gives an empty touser array.
        /// </summary>
        public static string CreateNewsJson(string media_id, List<string> openidList)
        {
            StringBuilder jsonBuilder = new StringBuilder();
            jsonBuilder.Append("{\"touser\":[");
            jsonBuilder.Append(string.Join(",", openidList.ConvertAll<string>(a => "\"" + a + "\"").ToArray()));
            jsonBuilder.Append("],");
            jsonBuilder.Append("\"msgtype\":\"mpnews\",");
            jsonBuilder.Append("\"mpnews\":{\"media_id\":\"" + media_id + "\"}");
            jsonBuilder.Append("}");
            return jsonBuilder.ToString();
        }

        /// <summary>
        /// Posts a body such as the one CreateNewsJson builds to the mass-send endpoint and returns
        /// the raw reply.
        /// </summary>
        public static string MassSend(string access_token, string postData)
        {
            return PostUrl(WeChatUrl(string.Format("https://api.weixin.qq.com/cgi-bin/message/mass/send?access_token={0}", access_token)), postData);
        }

        public string Send(string access_token, string type, string data)
        {
            return null;
        }

        /// <summary>
        /// Builds a text reply in XML. OpenID goes in ToUserName, FromUserName holds the given
        /// sender, and CreateTime is Unix seconds from ConvertDateTimeInt. Content sits in CDATA,
        /// so &lt; and &amp; need no escaping.
        /// </summary>
        public static string FormatTextXML(string FromUserName, string OpenID, string content)
        {
            string template = "<xml><ToUserName><![CDATA[" + OpenID +
                "]]></ToUserName><FromUserName><![CDATA[" + FromUserName +
                "]]></FromUserName><CreateTime>" + ConvertDateTimeInt(System.DateTime.Now).ToString() +
                "</CreateTime><MsgType><![CDATA[text]]></MsgType><Content><![CDATA[" + content + "]]></Content><FuncFlag>1</FuncFlag></xml>";

            return template;
        }

        /// <summary>
        /// Fetches a JS API ticket directly from the API, bypassing JSApiTicketCacheContainer, with
        /// a token for the setting of GroupID. It returns "" when the reply has no ticket field,
        /// and HTTP failures escape as exceptions.
        /// </summary>
        public static string GetJSApiTicket(int GroupID)
        {
            string AccessToken = GetAccessToken(((ActiveUserList)ActiveUserList.BaseInstance).GetWechatSetting(GroupID));
            string jsapi_ticket = string.Empty;
            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(new Uri(WeChatUrl(string.Format("https://api.weixin.qq.com/cgi-bin/ticket/getticket?access_token={0}&type=jsapi", AccessToken))));
            webRequest.Method = "GET";
            // Decoded with Encoding.Default, unlike the UTF-8 readers elsewhere in this class.
            StreamReader srResponseStream = new StreamReader(((HttpWebResponse)webRequest.GetResponse()).GetResponseStream(), Encoding.Default);
            string Resultdata; using (srResponseStream) Resultdata = srResponseStream.ReadToEnd();
            JavaScriptSerializer Serializer = new JavaScriptSerializer();
            Dictionary<string, object> arealist = Serializer.DeserializeObject(Resultdata) as Dictionary<string, object>;

            object resValue;
            if (arealist.TryGetValue("ticket", out resValue))
            {
                jsapi_ticket = resValue.ToString();
            }

            Utils.WechatActivityLog("jsapi_ticket: {0}", jsapi_ticket);

            return jsapi_ticket;
        }

        // 主动向微信用户发送消息
        public static string SendResponseMessage(string OpenID, int LibraryId, string Message)
        {
            // Sends a customer-service text message and returns the raw reply, or null when the
            // recipient is not in WechatUserContainer. The development-site swap comes before the
            // lookup, so on a development site the admin's cached record decides which library's
            // token is used.
            if (Utils.IsDevelopmentSite)
            {
                OpenID = ConnectWeChatService.AdminOpenID;
            }

            WechatUser pUser = WechatUserContainer.Cache.GetWechatUserByOpenId(OpenID);
            if (pUser == null)
            {
                return null;
            }

            // The token comes from the looked-up user's LibraryID; the LibraryId argument is used
            // only in the logs.
            string AccessToken = GetAccessToken(((ActiveUserList)ActiveUserList.BaseInstance).GetWechatSetting(pUser.LibraryID));
            string _PostData = "{";
            _PostData = _PostData + "\"touser\": \"" + OpenID + "\",";
            _PostData = _PostData + "\"msgtype\": \"text\",";
            _PostData = _PostData + "\"text\": {";
            // JavaScriptStringEncode with true adds the surrounding quotes and escapes the text,
            // so He said "hi" becomes "He said \"hi\"". The OpenID above is inserted without
            // encoding.
            _PostData = _PostData + "  \"content\": " + HttpUtility.JavaScriptStringEncode(Message, true);
            _PostData = _PostData + "}";
            _PostData = _PostData + "}";

            string Result = PostUrl(WeChatUrl(string.Format("https://api.weixin.qq.com/cgi-bin/message/custom/send?access_token={0}", AccessToken)), _PostData);

            DataProcessorsBase.RuntimeDebugInfo("SendMessage LibraryID: {0}, OpenID: {1}, Result: {2}", LibraryId, OpenID, Result);
            ActiveUserList.m_Application.CreateRuntimeEvent(EVENTCATEGORY.WECHAT, "SendMessage", 0, "WECHAT",
                "LibraryID: {0}, OpenID: {1}, Result: {2}", LibraryId, OpenID, Result);

            return Result;
        }

        /// <summary>
        /// Downloads a media file by mediaid to TargetPath, using the token for LibraryID. A
        /// missing mediaid or token is logged and ends the method. Every exception, including a
        /// failed download, is logged rather than thrown.
        /// </summary>
        public static void DownloadWechatImage(int LibraryID, string mediaid, string TargetPath)
        {
            if (string.IsNullOrEmpty(mediaid))
            {
                Utils.WechatActivityLog("No mediaid");
                return;
            }

            string AccessToken = "";
            try
            {
                AccessToken = GetAccessToken(((ActiveUserList)ActiveUserList.BaseInstance).GetWechatSetting(LibraryID));
                if (AccessToken == null)
                {
                    Utils.WechatActivityLog("No AccessToken");
                    return;
                }

                string url = WeChatUrl(string.Format("https://api.weixin.qq.com/cgi-bin/media/get?access_token={0}&media_id={1}", AccessToken, mediaid));

                using (WebClient client = new WebClient())
                {
                    Byte[] bytes = client.DownloadData(url);
                    int BytesLength = bytes.Length;
                    // Replies under 200 bytes are treated as an error reply rather than media. A
                    // 150-byte reply is written to TargetPath plus .txt, followed by a mediaid
                    // line; a 5000-byte reply is written to TargetPath itself.
                    if (BytesLength < 200)
                    {
                        Utils.WriteBytesToFile(TargetPath + ".txt", bytes);
                        Utils.WriteTextToFile(TargetPath + ".txt", "\n\rmediaid:" + mediaid);

                        Utils.WechatActivityLog("DownloadWechatImage ERROR mediaid:{0}, DataLength:{1}", mediaid, BytesLength);
                    }
                    else
                    {
                        Utils.WriteBytesToFile(TargetPath, bytes);
                        Utils.WechatActivityLog("DownloadWechatImage mediaid:{0}, DataLength:{1}", mediaid, BytesLength);
                    }
                }
            }
            catch (System.Exception ex)
            {
                Utils.WechatActivityLog("DownloadWechatImage mediaid:{0}, Exception:{1}", mediaid, ex.Message);
            }
        }
    }
}
