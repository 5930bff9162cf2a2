// STAND-IN: this is not any real web service. It answers, on 127.0.0.1 only, the SOAP 1.1 calls
// that the parts make to their servers, so that they can run on this machine:
//   ApplicationStatus.asmx       GetLatestAppVersion (from <folder>/apps.xml), SendUpdateInformation
//                                (appended to <folder>/updates.log, answers true)
//   CustomerErrorReporting.asmx  ReportError (saved under <folder>/reports/, answers its id)
//   any other path               the licence service: every operation refuses
//   GET                          files from <folder> (?name=X adds Content-Disposition: attachment; filename=X)
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace ServiceStub
{
    public class ServiceStub : IDisposable
    {
        static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        static readonly object _fileLock = new object();
        readonly HttpListener _listener = new HttpListener();
        readonly string _folder;

        public int Port { get; private set; }

        public ServiceStub(int port, string folder)
        {
            Port = port == 0 ? FreePort() : port;
            _folder = Path.GetFullPath(folder);
            _listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
        }

        public static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public ServiceStub Start()
        {
            _listener.Start();
            new Thread(() =>
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext ctx;
                    try { ctx = _listener.GetContext(); }
                    catch { return; }
                    ThreadPool.QueueUserWorkItem(_ => Handle(ctx));
                }
            }) { IsBackground = true }.Start();
            return this;
        }

        public void Dispose()
        {
            if (_listener.IsListening) { _listener.Stop(); }
            _listener.Close();
        }

        void Handle(HttpListenerContext ctx)
        {
            try
            {
                if (ctx.Request.HttpMethod == "GET") { serveFile(ctx); }
                else { answerSoap(ctx); }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
                try { ctx.Response.StatusCode = 500; } catch { }
            }
            finally
            {
                try { ctx.Response.Close(); } catch { }
            }
        }

        void serveFile(HttpListenerContext ctx)
        {
            string relative = Uri.UnescapeDataString(ctx.Request.Url.AbsolutePath).TrimStart('/');
            string path = Path.GetFullPath(Path.Combine(_folder, relative));
            if (!path.StartsWith(_folder) || !File.Exists(path))
            {
                ctx.Response.StatusCode = 404;
                return;
            }
            string name = ctx.Request.QueryString["name"];
            if (!string.IsNullOrEmpty(name))
            {
                ctx.Response.AddHeader("Content-Disposition", "attachment; filename=" + name);
            }
            byte[] data = File.ReadAllBytes(path);
            ctx.Response.ContentType = "application/octet-stream";
            ctx.Response.ContentLength64 = data.Length;
            ctx.Response.OutputStream.Write(data, 0, data.Length);
        }

        void answerSoap(HttpListenerContext ctx)
        {
            XDocument request = XDocument.Load(ctx.Request.InputStream);
            XElement call = request.Root.Element(Soap + "Body").Elements().First();
            XNamespace ns = call.Name.Namespace;
            string op = call.Name.LocalName;
            string service = ctx.Request.Url.Segments.Last().ToLowerInvariant();
            object result;
            if (service == "applicationstatus.asmx" && op == "GetLatestAppVersion")
            {
                result = latestAppVersion(ns, (string)call.Element(ns + "name"));
            }
            else if (service == "applicationstatus.asmx" && op == "SendUpdateInformation")
            {
                string line = string.Join("; ", call.Elements().Select(e => e.Name.LocalName + "=" + e.Value.Replace("\r", "").Replace("\n", " | ")));
                lock (_fileLock) { File.AppendAllText(Path.Combine(_folder, "updates.log"), DateTime.Now.ToString("s") + " " + line + Environment.NewLine); }
                result = true;
            }
            else if (service == "customererrorreporting.asmx" && op == "ReportError")
            {
                string id = Guid.NewGuid().ToString("N");
                Directory.CreateDirectory(Path.Combine(_folder, "reports"));
                call.Elements().First().Save(Path.Combine(_folder, "reports", id + ".xml"));
                result = id;
            }
            else
            {
                result = refuseLicence(ns, op);
            }
            var response = new XElement(ns + (op + "Response"));
            if (result != null)
            {
                response.Add(new XElement(ns + (op + "Result"), result is bool ? ((bool)result ? "true" : "false") : result));
            }
            var envelope = new XDocument(new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap.NamespaceName), new XElement(Soap + "Body", response)));
            byte[] bytes = Encoding.UTF8.GetBytes(envelope.ToString(SaveOptions.DisableFormatting));
            ctx.Response.ContentType = "text/xml; charset=utf-8";
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        object latestAppVersion(XNamespace ns, string name)
        {
            string apps = Path.Combine(_folder, "apps.xml");
            if (!File.Exists(apps)) { return null; }
            XElement app = XDocument.Load(apps).Descendants("app").FirstOrDefault(a => string.Equals((string)a.Attribute("name"), name, StringComparison.OrdinalIgnoreCase));
            if (app == null) { return null; }
            return new object[] {
                new XElement(ns + "Version", (string)app.Attribute("version")),
                new XElement(ns + "Name", (string)app.Attribute("name")),
                new XElement(ns + "Url", (string)app.Attribute("url")),
                new XElement(ns + "DirectDownload", ((string)app.Attribute("directDownload") ?? "false").ToLowerInvariant()) };
        }

        static object refuseLicence(XNamespace ns, string op)
        {
            switch (op)
            {
                case "Authorize":
                    return new object[] {
                        new XElement(ns + "Success", "false"),
                        new XElement(ns + "Message", "Activation refused: this licence service stand-in accepts no code.") };
                case "CanUpgradeSKU":
                    return -1;
                case "GetAuthCodeType":
                case "GetAuthCodeData":
                    return null;
                default:
                    return false;
            }
        }

        public static void Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: ServiceStub.exe <port> <folder>");
                Environment.Exit(2);
            }
            var stub = new ServiceStub(int.Parse(args[0]), args[1]).Start();
            Console.WriteLine("ServiceStub (stand-in) listening on http://127.0.0.1:" + stub.Port + "/ serving " + args[1]);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
