using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using MelraBex;
using Xunit;

namespace MelraBex.Tests
{
    // central SOAP client, page-ID tokens
    public class ServiceTests
    {
        const string SoapResponse = @"<?xml version='1.0' encoding='utf-8'?>
<soap:Envelope xmlns:soap='http://schemas.xmlsoap.org/soap/envelope/' xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xmlns:xsd='http://www.w3.org/2001/XMLSchema'>
<soap:Body><GetSynchronizationDataResponse xmlns='http://tempuri.org/'><GetSynchronizationDataResult>
<UpdatedList><SyncFormData><DataList><Atom><Name>Name</Name><Value xsi:type='xsd:string'>Main hall</Value><Type>__STRING</Type></Atom></DataList>
<RecordID>42</RecordID><DataName>Location</DataName></SyncFormData></UpdatedList>
<ScanTime>2024-01-02T03:04:05</ScanTime><Total>1</Total>
</GetSynchronizationDataResult></GetSynchronizationDataResponse></soap:Body></soap:Envelope>";

        [Fact]
        public void SynchronizationCallIsPostedToTheConfiguredUrl()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string url = "http://127.0.0.1:" + port + "/central/CSLNService.asmx";

            // the site's config (applicationSettings) sets the proxy's URL
            ApplicationSettingsBase settings = (ApplicationSettingsBase)typeof(DownloadFormData).Assembly
                .GetType("MelraBex.Properties.Settings").GetProperty("Default").GetValue(null);
            object oldUrl = settings["_7902Lib30_CSLNService_CSLNService"];
            settings["_7902Lib30_CSLNService_CSLNService"] = url;

            string soapAction = null, path = null, body = null;
            using (HttpListener listener = new HttpListener())
            {
                listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
                listener.Start();
                Task server = Task.Run(() =>
                {
                    HttpListenerContext ctx = listener.GetContext();
                    soapAction = ctx.Request.Headers["SOAPAction"];
                    path = ctx.Request.Url.AbsolutePath;
                    using (StreamReader reader = new StreamReader(ctx.Request.InputStream))
                        body = reader.ReadToEnd();
                    byte[] answer = Encoding.UTF8.GetBytes(SoapResponse);
                    ctx.Response.ContentType = "text/xml; charset=utf-8";
                    ctx.Response.OutputStream.Write(answer, 0, answer.Length);
                    ctx.Response.Close();
                });
                try
                {
                    DownloadFormData download = new DownloadFormData();
                    Assert.Equal("http://127.0.0.1:" + port + "/central/LogFilesTransfer.aspx?date=", download.LogServer);
                    DateTime since = new DateTime(2024, 1, 2);
                    MelraBex.CSLNService.SynchronizationContainer result = download.GetSynchronizationData("Location", since, DateTime.MinValue);
                    Assert.True(server.Wait(10000));

                    Assert.Equal("\"http://tempuri.org/GetSynchronizationData\"", soapAction);
                    Assert.Equal("/central/CSLNService.asmx", path);
                    XmlDocument request = new XmlDocument();
                    request.LoadXml(body);
                    XmlNamespaceManager ns = new XmlNamespaceManager(request.NameTable);
                    ns.AddNamespace("t", "http://tempuri.org/");
                    XmlNode call = request.SelectSingleNode("//t:GetSynchronizationData", ns);
                    Assert.Equal("CSLN_0", call.SelectSingleNode("t:Credentials/t:AccountID", ns).InnerText);
                    Assert.Equal(download.BuildSynchronizationQuery("Location", since, DateTime.MinValue), call.SelectSingleNode("t:query", ns).InnerText);

                    Assert.Equal(1, result.Total);
                    Assert.Equal(new DateTime(2024, 1, 2, 3, 4, 5), result.ScanTime);
                    FormDataList row = DownloadFormData.CreateBzObject(result.UpdatedList[0]);
                    Assert.Equal(42, row.RecordID);
                    Assert.Equal("Main hall", result.UpdatedList[0].DataList[0].Value);
                }
                finally
                {
                    settings["_7902Lib30_CSLNService_CSLNService"] = oldUrl;
                }
            }
        }

        [Fact]
        public void PageIdTokenRoundTripsThroughAUrl()
        {
            PageAttribute page = new PageAttribute(JAAXPAGE.HOME);
            page.ObjectID = 123456789;
            page.LibraryID = 7;
            page.DocType = DOCTYPE.书目数据;
            page.UserID = -5;
            page.PageNumber = 3;
            string token = page.BuildPageID(AJAXJOB.JobIDAddNew);
            Assert.Equal(page.ObjectID, new PageAttribute(page).ObjectID);

            PageAttribute back = PageAttribute.FromURL("/portal/rpt.aspx?pageid=" + token + "&Args=x");
            Assert.Equal(AJAXJOB.JobIDAddNew, back.JobID);
            Assert.Equal(123456789, back.ObjectID);
            Assert.Equal(7, back.LibraryID);
            Assert.Equal(DOCTYPE.书目数据, back.DocType);
            Assert.Equal(-5, back.UserID);
            Assert.Equal(3, back.PageNumber);
            Assert.Equal(token, back.PageGUID);

            // plain "object-type-library-document" ids, and a damaged token
            PageAttribute plain = new PageAttribute("88-3-9-77");
            Assert.Equal(88, plain.ObjectID);
            Assert.Equal((DOCTYPE)3, plain.DocType);
            Assert.Equal(9, plain.LibraryID);
            Assert.Equal(77, plain.DocumentID);
            PageAttribute bad = new PageAttribute(JAAXPAGE.HOME);
            Assert.False(bad.SetPageID(token.Substring(0, token.Length - 2), false));
            Assert.Equal(-1, bad.AjaxIndex);
        }

        [Fact]
        public void PageFlagsRoundTripAndRejectDamagedCodes()
        {
            PageFlagInfo flags = new PageFlagInfo();
            flags.Title = "读者 list";
            flags.SortKey = "";
            flags.SortDesc = true;
            flags.CampusID = 70000;
            string code = flags.CodeData;

            PageFlagInfo back = new PageFlagInfo();
            back.CodeData = code;
            Assert.Equal("读者 list", back.Title);
            Assert.Equal("", back.SortKey);
            Assert.True(back.SortDesc);
            Assert.Equal(70000, back.CampusID);
            Assert.Equal(code, back.CodeData);

            Assert.False(back.SetCode(code.Substring(0, code.Length - 1)));
            Assert.Equal("读者 list", back.Title);
            Assert.Equal("", new PageFlagInfo().CodeData);
        }
    }
}
