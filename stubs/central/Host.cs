// Stands in for IIS/xsp (xsp4 does not start on Mono 6.8): serves the central stand-in (the folder above bin/)
// at http://127.0.0.1:<port>/central/ through ASP.NET's own runtime until it is stopped; prints "ready" once it listens.
//     mono stubs/central/bin/CentralStub.exe PORT        (CENTRAL_CONNECTION may name its database)
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Web;
using System.Web.Hosting;

namespace CentralStub
{
    public class Host : MarshalByRefObject
    {
        HttpListener listener;

        static int Main(string[] args)
        {
            string dir = Path.GetDirectoryName(Path.GetDirectoryName(typeof(Host).Assembly.Location));
            Host host = (Host)ApplicationHost.CreateApplicationHost(typeof(Host), "/central", dir);
            host.Start(int.Parse(args[0]));
            Console.WriteLine("ready");
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }

        public void Start(int port)
        {
            listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/central/");
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    try { HttpRuntime.ProcessRequest(new Request(listener.GetContext())); }
                    catch (HttpListenerException) { }
                }
            }) { IsBackground = true }.Start();
        }
    }

    // one request of HttpListener handed to ASP.NET; the answer is sent at ASP.NET's final flush
    class Request : SimpleWorkerRequest
    {
        readonly HttpListenerContext context;
        readonly byte[] body;
        readonly MemoryStream answer = new MemoryStream();

        public Request(HttpListenerContext context)
            : base(context.Request.Url.AbsolutePath.Substring(HttpRuntime.AppDomainAppVirtualPath.Length + 1),
                   context.Request.RawUrl.Contains("?") ? context.Request.RawUrl.Substring(context.Request.RawUrl.IndexOf('?') + 1) : "", null)
        {
            this.context = context;
            MemoryStream input = new MemoryStream();
            context.Request.InputStream.CopyTo(input);
            body = input.ToArray();
        }

        public override string GetHttpVerbName() { return context.Request.HttpMethod; }
        public override string GetKnownRequestHeader(int index) { return context.Request.Headers[GetKnownRequestHeaderName(index)]; }
        public override string GetUnknownRequestHeader(string name) { return context.Request.Headers[name]; }
        public override byte[] GetPreloadedEntityBody() { return body; }
        public override bool IsEntireEntityBodyIsPreloaded() { return true; }
        public override string GetRemoteAddress() { return context.Request.RemoteEndPoint.Address.ToString(); }
        public override void SendStatus(int statusCode, string statusDescription) { context.Response.StatusCode = statusCode; }
        public override void SendResponseFromMemory(byte[] data, int length) { answer.Write(data, 0, length); }

        public override void SendKnownResponseHeader(int index, string value)
        {
            if (index == HeaderContentType)
                context.Response.ContentType = value;
            else if (index != HeaderContentLength && index != HeaderTransferEncoding)
                context.Response.AddHeader(GetKnownResponseHeaderName(index), value);
        }

        public override void SendUnknownResponseHeader(string name, string value) { context.Response.AddHeader(name, value); }

        public override void FlushResponse(bool finalFlush)
        {
            if (!finalFlush)
                return;
            context.Response.ContentLength64 = answer.Length;
            context.Response.OutputStream.Write(answer.ToArray(), 0, (int)answer.Length);
            context.Response.Close();
        }

    }
}
