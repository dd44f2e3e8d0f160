// STAND-IN for xsp4's server loop. Debian's mono-xsp4 4.2 does not start on Mono 6.8
// (TypeLoadException on Mono.Security.Protocol.Tls types), and its
// XSPWebSource needs the same types. This host keeps the rest of the stack the same: Mono's
// System.Web runs the site in its own application domain (ApplicationHost), with the same
// web.config, bin/ and handlers; only the listening socket is an HttpListener.
// Usage: mono WebHost.exe <address> <port> <site folder>
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using System.Web.Hosting;

public sealed class WebHost : MarshalByRefObject
{
    public static void Main(string[] args)
    {
        string address = args.Length > 0 ? args[0] : "127.0.0.1";
        int port = args.Length > 1 ? Int32.Parse(args[1]) : 8089;
        string root = Path.GetFullPath(args.Length > 2 ? args[2] : ".");

        WebHost app = (WebHost)ApplicationHost.CreateApplicationHost(typeof(WebHost), "/", root);
        app.Port = port;
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add("http://" + address + ":" + port + "/");
        listener.Start();
        Console.WriteLine("Listening on http://{0}:{1}/ for {2}", address, port, root);
        while (true)
        {
            HttpListenerContext context = listener.GetContext();
            try
            {
                byte[] body = new byte[0];
                if (context.Request.HasEntityBody)
                {
                    using (MemoryStream buffer = new MemoryStream())
                    {
                        context.Request.InputStream.CopyTo(buffer);
                        body = buffer.ToArray();
                    }
                }
                List<string> headers = new List<string>();
                foreach (string name in context.Request.Headers.AllKeys)
                {
                    headers.Add(name);
                    headers.Add(context.Request.Headers[name]);
                }
                Reply reply = app.Process(context.Request.HttpMethod, context.Request.Url.AbsolutePath,
                    context.Request.Url.Query.TrimStart('?'), headers.ToArray(), body);
                context.Response.StatusCode = reply.Status;
                for (int i = 0; i + 1 < reply.Headers.Length; i += 2)
                {
                    if (String.Equals(reply.Headers[i], "Content-Length", StringComparison.OrdinalIgnoreCase))
                        continue;
                    if (String.Equals(reply.Headers[i], "Content-Type", StringComparison.OrdinalIgnoreCase))
                        context.Response.ContentType = reply.Headers[i + 1];
                    else
                        context.Response.AddHeader(reply.Headers[i], reply.Headers[i + 1]);
                }
                context.Response.ContentLength64 = reply.Body.Length;
                context.Response.OutputStream.Write(reply.Body, 0, reply.Body.Length);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
                context.Response.StatusCode = 500;
            }
            finally
            {
                context.Response.Close();
            }
        }
    }

    public override object InitializeLifetimeService()
    {
        return null;
    }

    /// <summary>The port the site is reached on, which the URLs the site builds carry.</summary>
    public int Port { get; set; } = 80;

    /// <summary>Runs one request through ASP.NET in the site's domain.</summary>
    public Reply Process(string verb, string path, string query, string[] headers, byte[] body)
    {
        Request request = new Request(verb, path, query, headers, body, Port);
        HttpRuntime.ProcessRequest(request);
        request.Done.WaitOne();
        return request.Reply;
    }

    [Serializable]
    public sealed class Reply
    {
        public int Status = 200;
        public string[] Headers = new string[0];
        public byte[] Body = new byte[0];
    }

    private sealed class Request : SimpleWorkerRequest
    {
        private readonly string m_verb;
        private readonly string m_path;
        private readonly string[] m_headers;
        private readonly byte[] m_body;
        private readonly int m_port;
        private readonly MemoryStream m_output = new MemoryStream();
        private readonly List<string> m_replyHeaders = new List<string>();
        internal readonly System.Threading.ManualResetEvent Done = new System.Threading.ManualResetEvent(false);
        internal readonly Reply Reply = new Reply();

        internal Request(string verb, string path, string query, string[] headers, byte[] body, int port)
            : base(path.TrimStart('/'), query, new StringWriter())
        {
            m_verb = verb;
            m_path = path;
            m_headers = headers;
            m_body = body;
            m_port = port;
        }

        public override string GetHttpVerbName() { return m_verb; }
        public override string GetUriPath() { return m_path; }
        public override string GetLocalAddress() { return "127.0.0.1"; }
        public override string GetRemoteAddress() { return "127.0.0.1"; }
        public override int GetLocalPort() { return m_port; }

        public override string GetKnownRequestHeader(int index)
        {
            return GetUnknownRequestHeader(GetKnownRequestHeaderName(index));
        }

        public override string GetUnknownRequestHeader(string name)
        {
            for (int i = 0; i + 1 < m_headers.Length; i += 2)
                if (String.Equals(m_headers[i], name, StringComparison.OrdinalIgnoreCase))
                    return m_headers[i + 1];
            return null;
        }

        public override byte[] GetPreloadedEntityBody() { return m_body; }
        public override bool IsEntireEntityBodyIsPreloaded() { return true; }
        public override void SendStatus(int statusCode, string statusDescription) { Reply.Status = statusCode; }
        public override void SendKnownResponseHeader(int index, string value) { m_replyHeaders.Add(GetKnownResponseHeaderName(index)); m_replyHeaders.Add(value); }
        public override void SendUnknownResponseHeader(string name, string value) { m_replyHeaders.Add(name); m_replyHeaders.Add(value); }
        public override void SendResponseFromMemory(byte[] data, int length) { m_output.Write(data, 0, length); }
        public override void SendResponseFromFile(string filename, long offset, long length)
        {
            using (FileStream file = File.OpenRead(filename))
            {
                file.Seek(offset, SeekOrigin.Begin);
                byte[] data = new byte[length];
                int read = file.Read(data, 0, data.Length);
                m_output.Write(data, 0, read);
            }
        }
        public override void FlushResponse(bool finalFlush) { }

        public override void EndOfRequest()
        {
            Reply.Headers = m_replyHeaders.ToArray();
            Reply.Body = m_output.ToArray();
            Done.Set();
        }
    }
}
