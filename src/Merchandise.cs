/*
 * Looks up product details by barcode. SearchMerchandiseRecord first checks the 商品信息库 table, and
 * on a miss calls GetAliMerchandise. That method reads a per-barcode JSON file from a configured
 * folder, or else makes an HTTP GET to the configured barcode API and saves the reply body to that
 * file. The parsed result is then inserted as a new table row and returned as a FormDataList.
 */
using System;
using System.Linq;
using System.Text;
using System.Net;
using Newtonsoft.Json;
using System.IO;

namespace MelraBex
{
    public class Merchandise
    {
        public string code { get; set; }//商品条码
        public string goodsName { get; set; }//商品名称
        public string manuName { get; set; }//生产商
        public string manuAddress { get; set; }//生产商地址
        public string spec { get; set; }//规格型号
        public decimal price { get; set; }//商品定价
        public string img { get; set; }//产品图片
        public string goodsType { get; set; }//商品分类
        public string ycg { get; set; }//产地
        public string trademark { get; set; }//品牌
        public string remark { get; set; }//备注
    }
    public class MerchandiseResponse
    {
        /// <summary>
        /// Serves as the process-wide certificate callback: a server certificate is accepted only
        /// when no SslPolicyErrors are reported.
        /// </summary>
        public static bool CheckValidationResult(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors errors)
        {
            return errors == System.Net.Security.SslPolicyErrors.None;
        }

        private static string host { get { return WebPageLib.GetConfiguration("BarcodeApiURL", "https://codequery.market.alicloudapi.com"); } }
        private const string path = "/querybarcode";
        private const string method = "GET";
        private const string appcode = "YOUR_APPCODE";
        public int status { get; set; }
        public string msg { get; set; }
        public Merchandise result { get; set; }
        /// <summary>
        /// Returns null when the combined path does not stay inside the base folder, for example
        /// when code contains ..\ segments, or when resolving the path throws. The caller then
        /// skips the file cache entirely.
        /// </summary>
        private static string GetCacheFile(string code)
        {
            try
            {
                string baseDir = Path.GetFullPath(WebPageLib.GetConfiguration("MerchandiseDataPath", "e:\\PELNEDORData\\MerchandiseData\\"));
                string file = Path.GetFullPath(Path.Combine(baseDir, code + ".text"));
                if (file.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase)) return file;
            }
            catch (Exception)
            {
            }
            return null;
        }
        public static MerchandiseResponse GetAliMerchandise(string code)
        {
            if (string.IsNullOrEmpty(code)) return null;
            string cacheFile = GetCacheFile(code);
            // A non-empty cached file is deserialized directly, with no network call.
            string responseJson = cacheFile == null ? null : Utils.LoadDataFile(cacheFile);
            if (!string.IsNullOrEmpty(responseJson))
            {
                return Newtonsoft.Json.JsonConvert.DeserializeObject<MerchandiseResponse>(responseJson);
            }
            string bodys = "code=" + code;
            string postData = "";
            string url = host + path;
            HttpWebRequest httpRequest = null;
            HttpWebResponse httpResponse = null;

            try
            {
                url = url + "?" + bodys;

                // The callback assigned below replaces the one on ServicePointManager, so it
                // applies to every later HTTPS request in the process, not only this one.
                if (host.Contains("https://"))
                {
                    //创建httpWebRequest对象
                    ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(CheckValidationResult);
                    httpRequest = (HttpWebRequest)WebRequest.CreateDefault(new Uri(url));
                }
                else
                {
                    httpRequest = (HttpWebRequest)WebRequest.Create(url);
                }
                httpRequest.Method = method;

                httpRequest.Headers.Add("Authorization", "APPCODE " + appcode);
                //根据API的要求，如果有需要post的数据，把数据放置在HTTP包的包体中。

                if (0 < postData.Length)
                {
                    byte[] data = System.Text.Encoding.UTF8.GetBytes(postData);
                    using (System.IO.Stream stream = httpRequest.GetRequestStream())
                    {
                        //把需要post的数据加入到HTTP的包体中
                        stream.Write(data, 0, data.Length);
                    }
                }

                try
                {
                    //接受HTTP响应。
                    httpResponse = (HttpWebResponse)httpRequest.GetResponse();
                }
                catch (WebException ex)
                {
                    // A WebException for an HTTP error status still carries the server's response,
                    // so its body is read and saved below just like a success.
                    httpResponse = (HttpWebResponse)ex.Response;
                }
                using (httpResponse) responseJson = new StreamReader(httpResponse.GetResponseStream(), System.Text.Encoding.GetEncoding("utf-8")).ReadToEnd();
                // The body is saved before parsing, whatever status it came with, so the next
                // lookup for this code is served from the file.
                if (cacheFile != null) Utils.SaveDataFile(cacheFile, responseJson);
                return Newtonsoft.Json.JsonConvert.DeserializeObject<MerchandiseResponse>(responseJson);
            }
            catch (WebException ex)
            {
                httpResponse = (HttpWebResponse)ex.Response;
                return null;
            }

        }

        /// <summary>
        /// 通过条码得到产品信息,如果本地数据库有就从本地数据库中得到，没有则到阿里云中查询，查询到则插入本地数据库,能得到则返回,如果没有，返回null
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public static FormDataList SearchMerchandiseRecord(string code)
        {
            try
            {
                // Barcodes are cut to 20 characters, and the cut value is used for the query, the
                // remote lookup and the inserted row alike.
                if (code.Length > 20) code = code.Substring(0, 20);
                // Single quotes are doubled before the code is placed inside the quoted SQL
                // literal.
                var p = BzObject.SQLGetQueryFirstFormData("SELECT * FROM 商品信息库 with(nolock) WHERE 商品条码='{0}'", code.Replace("'", "''"));
                if (p == null || p.Count == 0)
                {
                    var pfa = GetAliMerchandise(code);
                    if (pfa == null) return null;
                    // Only some of the API fields are stored; img and goodsType are not written to
                    // the row. If the reply has no result object, the property reads throw and the
                    // outer catch returns null.
                    using (var p2 = new BzObject())
                    {
                        p2.AddItem("商品条码", code);
                        p2.AddItem("商品名称", pfa.result.goodsName);
                        p2.AddItem("生产商", pfa.result.manuName);
                        p2.AddItem("规格型号", pfa.result.spec);
                        p2.AddItem("商品定价", pfa.result.price);
                        p2.AddItem("产地", pfa.result.ycg);
                        p2.AddItem("品牌", pfa.result.trademark);
                        p2.AddItem("生产商地址", pfa.result.manuAddress);
                        p2.AddItem("备注", pfa.result.remark);
                        // Insert returns the new record ID, which is set on p2 before Clone copies
                        // its items into the FormDataList given back to the caller.
                        p2.RecordID = p2.Insert("商品信息库");
                        p = new FormDataList();
                        p2.Clone(p);
                    }
                }
                return p;
            }
            catch (Exception)
            {
            }
            return null;
        }
    }
}
