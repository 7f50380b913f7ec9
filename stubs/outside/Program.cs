// Stands in for the HTTP services the library calls: the SMS gateway (SendEsms, api.yunduanxin.com) and the
// barcode API (MerchandiseResponse, codequery.market.alicloudapi.com) here, the WeChat API in WeChat.cs, and
// hosts the SMTP sink of SmtpSink.cs.  Usage: mono OutsideStub.exe <httpPort> <smtpPort> <dataFolder>
// Listens on 127.0.0.1 only. Each request is kept as one JSON line in <dataFolder>/<service>.jsonl.
// Prints "ready" when both ports listen; runs until it is stopped.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Script.Serialization;

namespace OutsideStub
{
    class Program
    {
        static string dataFolder;
        static int sent;

        // goods the barcode API knows: code -> goodsName, manuName, spec, price, ycg, trademark, manuAddress
        static readonly Dictionary<string, string[]> Goods = new Dictionary<string, string[]>
        {
            { "6900000000017", new[] { "Green Tea 500ml", "Hillside Drinks Co.", "500ml", "3.50", "Hangzhou", "Hillside", "1 River Road, Hangzhou" } },
            { "6900000000024", new[] { "Notebook A5", "Paperworks Ltd.", "A5 80 sheets", "6.00", "Ningbo", "Paperworks", "8 Mill Street, Ningbo" } },
            { "6900000000031", new[] { "Ballpoint Pen", "Paperworks Ltd.", "0.5mm blue", "1.20", "Ningbo", "Paperworks", "8 Mill Street, Ningbo" } },
        };

        static void Main(string[] args)
        {
            dataFolder = args[2];
            Directory.CreateDirectory(dataFolder);
            TcpListener http = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            http.Start();
            SmtpSink smtp = new SmtpSink(int.Parse(args[1]), Path.Combine(dataFolder, "mail"));
            new Thread(smtp.Run) { IsBackground = true }.Start();
            Console.WriteLine("ready");
            while (true)
            {
                using (TcpClient client = http.AcceptTcpClient())
                {
                    try { Handle(client.GetStream()); }
                    catch (Exception ex) { Console.Error.WriteLine(ex); }
                }
            }
        }

        // one HTTP/1.1 request a connection; a POST may come without Content-Length (Mono's HttpWebRequest sends none for no body)
        static void Handle(NetworkStream stream)
        {
            Encoding latin1 = Encoding.GetEncoding(28591);
            string[] request = ReadLine(stream, latin1).Split(' ');
            NameValueCollection headers = new NameValueCollection(StringComparer.OrdinalIgnoreCase);
            string line;
            while ((line = ReadLine(stream, latin1)).Length > 0)
                headers[line.Substring(0, line.IndexOf(':'))] = line.Substring(line.IndexOf(':') + 1).Trim();
            byte[] body = new byte[int.Parse(headers["Content-Length"] ?? "0")];
            for (int read = 0; read < body.Length; )
                read += stream.Read(body, read, body.Length - read);
            string path = request[1].Split('?')[0];
            NameValueCollection query = HttpUtility.ParseQueryString(request[1].Length > path.Length ? request[1].Substring(path.Length + 1) : "");

            object reply;
            string service, status = "200 OK";
            if (path.StartsWith("/sms"))
            {
                service = "sms";
                reply = Sms(query);
            }
            else if (path == "/querybarcode")
            {
                service = "barcode";
                string auth = headers["Authorization"] ?? "";
                if (!auth.StartsWith("APPCODE ") || auth.Length <= 8)
                {
                    status = "401 Unauthorized";
                    reply = "";
                }
                else
                    reply = Barcode(query["code"]);
            }
            else
            {
                service = "wechat";
                reply = WeChat.Answer(path, query, headers["Content-Type"], body);
            }

            byte[] data = reply as byte[] ?? Encoding.UTF8.GetBytes(reply as string ?? Json(reply));
            Dictionary<string, object> entry = new Dictionary<string, object>();
            entry["time"] = DateTime.Now.ToString("s");
            entry["path"] = path;
            Dictionary<string, string> values = new Dictionary<string, string>();
            foreach (string key in query.AllKeys)
                if (key != null) values[key] = query[key];
            entry["query"] = values;
            entry["body"] = (headers["Content-Type"] ?? "").StartsWith("multipart") ? "(" + body.Length + " bytes)" : Encoding.UTF8.GetString(body);
            entry["reply"] = reply is byte[] ? "(" + data.Length + " bytes)" : Encoding.UTF8.GetString(data);
            Record(service, entry);

            string head = "HTTP/1.1 " + status + "\r\nContent-Type: " + (reply is byte[] ? "application/octet-stream" : "application/json; charset=utf-8") +
                "\r\nContent-Length: " + data.Length + "\r\nConnection: close\r\n\r\n";
            stream.Write(latin1.GetBytes(head), 0, head.Length);
            stream.Write(data, 0, data.Length);
        }

        static string ReadLine(Stream stream, Encoding latin1)
        {
            List<byte> line = new List<byte>();
            int b;
            while ((b = stream.ReadByte()) >= 0 && b != '\n')
                if (b != '\r') line.Add((byte)b);
            return latin1.GetString(line.ToArray());
        }

        // GET /sms/?ac=send&uid=..&pwd=..&mobile=..&content=.. ; the caller stores the reply text without reading it
        static object Sms(NameValueCollection q)
        {
            string mobile = q["mobile"] ?? "";
            if (q["ac"] != "send" || string.IsNullOrEmpty(q["uid"]) || string.IsNullOrEmpty(q["pwd"]))
                return new { status = 2, msg = "bad account or action" };
            if (mobile.Length != 11 || string.IsNullOrEmpty(q["content"]))
                return new { status = 1, msg = "bad mobile or empty content" };
            return new { status = 0, msg = "ok", id = Interlocked.Increment(ref sent) };
        }

        // GET /querybarcode?code=.. -> {"status":0,"msg":"ok","result":{..}} as MerchandiseResponse reads it
        static object Barcode(string code)
        {
            string[] g;
            if (code == null || !Goods.TryGetValue(code, out g))
                return new { status = 1, msg = "not found", result = (object)null };
            return new
            {
                status = 0,
                msg = "ok",
                result = new { code, goodsName = g[0], manuName = g[1], spec = g[2], price = decimal.Parse(g[3], System.Globalization.CultureInfo.InvariantCulture), ycg = g[4], trademark = g[5], manuAddress = g[6], remark = "", img = "", goodsType = "" }
            };
        }

        public static string Json(object value)
        {
            return new JavaScriptSerializer().Serialize(value);
        }

        public static void Record(string service, object entry)
        {
            lock (Goods)
                File.AppendAllText(Path.Combine(dataFolder, service + ".jsonl"), Json(entry) + "\n");
        }
    }
}
