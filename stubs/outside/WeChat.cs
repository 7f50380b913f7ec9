// Stands in for the WeChat official-account API (api.weixin.qq.com and file.api.weixin.qq.com) as
// ConnectWeChatService calls it: access token, OAuth openid, user info and list, template/custom/mass
// messages, media upload/download and the JS-API ticket. Replies are the API's JSON, made from what was sent;
// tokens, openids and media are kept in memory. Unknown access tokens get errcode 40001.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Web.Script.Serialization;

namespace OutsideStub
{
    static class WeChat
    {
        static readonly Dictionary<string, string> tokens = new Dictionary<string, string>();   // access token -> appid
        static readonly Dictionary<string, byte[]> media = new Dictionary<string, byte[]>();
        static readonly List<string> openids = new List<string>();
        static int serial;

        static object Error(int code, string msg)
        {
            return new { errcode = code, errmsg = msg };
        }

        static long Now
        {
            get { return (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds; }
        }

        static string Field(Dictionary<string, object> json, string name)
        {
            object v;
            return json != null && json.TryGetValue(name, out v) && v != null ? v.ToString() : "";
        }

        public static object Answer(string path, NameValueCollection q, string contentType, byte[] body)
        {
            lock (tokens)
            {
                int n = ++serial;
                if (path == "/cgi-bin/token")
                {
                    if (q["grant_type"] != "client_credential" || string.IsNullOrEmpty(q["appid"]))
                        return Error(40013, "invalid appid");
                    if (string.IsNullOrEmpty(q["secret"]))
                        return Error(40125, "invalid appsecret");
                    string token = "TOKEN_" + q["appid"] + "_" + n;
                    tokens[token] = q["appid"];
                    return new { access_token = token, expires_in = 7200 };
                }
                if (path == "/sns/oauth2/access_token")
                {
                    if (string.IsNullOrEmpty(q["code"]) || string.IsNullOrEmpty(q["appid"]))
                        return Error(40029, "invalid code");
                    string openid = "o_" + q["code"];
                    if (!openids.Contains(openid)) openids.Add(openid);
                    return new { access_token = "OAUTH_" + n, expires_in = 7200, refresh_token = "REFRESH_" + n, openid, scope = "snsapi_base" };
                }
                if (!tokens.ContainsKey(q["access_token"] ?? ""))
                    return Error(40001, "invalid credential, access_token is invalid or not latest");

                Dictionary<string, object> json = null;
                if (path.Contains("/send") || path.EndsWith("/uploadnews"))
                {
                    try { json = new JavaScriptSerializer().DeserializeObject(Encoding.UTF8.GetString(body)) as Dictionary<string, object>; }
                    catch (Exception) { return Error(47001, "data format error"); }
                }
                string id = "MEDIA_" + n;
                switch (path)
                {
                    case "/cgi-bin/user/info":
                        string openid = q["openid"];
                        if (string.IsNullOrEmpty(openid))
                            return Error(40003, "invalid openid");
                        if (!openids.Contains(openid)) openids.Add(openid);
                        return new { subscribe = 1, openid, nickname = "nick_" + openid, sex = 1, city = "Hangzhou", province = "Zhejiang", country = "China", headimgurl = "http://127.0.0.1/head/" + openid, subscribe_time = Now };
                    case "/cgi-bin/user/get":
                        List<string> page = openids.Skip(openids.IndexOf(q["next_openid"] ?? "") + 1).Take(10000).ToList();
                        if (page.Count == 0)
                            return new { total = openids.Count, count = 0, next_openid = "" };
                        return new { total = openids.Count, count = page.Count, data = new { openid = page }, next_openid = page[page.Count - 1] };
                    case "/cgi-bin/ticket/getticket":
                        return new { errcode = 0, errmsg = "ok", ticket = "TICKET_" + n, expires_in = 7200 };
                    case "/cgi-bin/message/template/send":
                        if (Field(json, "touser") == "")
                            return Error(40003, "invalid openid");
                        if (Field(json, "template_id") == "")
                            return Error(40037, "invalid template_id");
                        return new { errcode = 0, errmsg = "ok", msgid = n };
                    case "/cgi-bin/message/custom/send":
                        if (Field(json, "touser") == "")
                            return Error(40003, "invalid openid");
                        return Field(json, "msgtype") == "" ? Error(40008, "invalid message type") : Error(0, "ok");
                    case "/cgi-bin/message/mass/send":
                        if (!(json != null && json.ContainsKey("touser") && json["touser"] is object[] && ((object[])json["touser"]).Length > 0))
                            return Error(40130, "invalid openid list size");
                        return new { errcode = 0, errmsg = "send job submission success", msg_id = n };
                    case "/cgi-bin/media/uploadnews":
                        if (json == null || !json.ContainsKey("articles"))
                            return Error(44003, "empty news data");
                        media[id] = body;
                        return new { type = "news", media_id = id, created_at = Now };
                    case "/cgi-bin/media/upload":
                        // multipart: the file part runs from the blank line after its headers to the closing boundary
                        string text = Encoding.GetEncoding(28591).GetString(body);
                        int start = text.IndexOf("\r\n\r\n"), end = text.LastIndexOf("\r\n--");
                        if (start < 0 || end < start + 4)
                            return Error(41005, "media data missing");
                        media[id] = body.Skip(start + 4).Take(end - start - 4).ToArray();
                        return new { type = q["type"], media_id = id, created_at = Now };
                    case "/cgi-bin/media/get":
                        byte[] data;
                        if (media.TryGetValue(q["media_id"] ?? "", out data))
                            return data;
                        return Error(40007, "invalid media_id");
                }
                return Error(-1, "system error");
            }
        }
    }
}
