// Stand-in for the crash-dump upload server: HttpListener on 127.0.0.1 that takes the
// multipart/form-data POST WebClient.UploadFile sends to "/upload?...&filename=NAME&..." and
// stores the file part as FOLDER/NAME.
using System;
using System.IO;
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;

namespace UploadServer
{
    public class UploadListener : IDisposable
    {
        readonly HttpListener _listener = new HttpListener();
        readonly string _folder;
        Thread _thread;
        volatile bool _stopping;

        /// <summary>Raised with the full path of each file stored.</summary>
        public event Action<string> FileStored;

        public UploadListener(int port, string folder)
        {
            Prefix = "http://127.0.0.1:" + port + "/";
            _folder = Path.GetFullPath(folder);
            _listener.Prefixes.Add(Prefix);
        }

        public string Prefix { get; }

        public void Start()
        {
            Directory.CreateDirectory(_folder);
            _listener.Start();
            _thread = new Thread(Serve) { IsBackground = true, Name = "UploadServer" };
            _thread.Start();
        }

        public void Dispose()
        {
            _stopping = true;
            _listener.Close();
            _thread?.Join(2000);
        }

        void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception) when (_stopping || !_listener.IsListening)
                {
                    return;
                }
                try
                {
                    context.Response.StatusCode = Handle(context.Request);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e.Message);
                    context.Response.StatusCode = 500;
                }
                context.Response.Close();
            }
        }

        int Handle(HttpListenerRequest request)
        {
            if (request.Url.AbsolutePath.TrimEnd('/') != "/upload") return 404;
            if (request.HttpMethod != "POST") return 405;
            string name = Path.GetFileName(request.QueryString["filename"] ?? string.Empty);
            var contentType = MediaTypeHeaderValue.Parse(request.ContentType ?? string.Empty);
            string boundary = null;
            foreach (var parameter in contentType.Parameters)
                if (parameter.Name.Equals("boundary", StringComparison.OrdinalIgnoreCase)) boundary = parameter.Value?.Trim('"');
            if (name.Length == 0 || contentType.MediaType != "multipart/form-data" || string.IsNullOrEmpty(boundary)) return 400;

            byte[] body;
            using (var buffer = new MemoryStream())
            {
                request.InputStream.CopyTo(buffer);
                body = buffer.ToArray();
            }
            byte[] content = FilePart(body, boundary);
            if (content == null) return 400;

            string path = Path.Combine(_folder, name);
            File.WriteAllBytes(path, content);
            FileStored?.Invoke(path);
            return 200;
        }

        /// <summary>
        /// The body of the first part whose Content-Disposition carries a filename, or null. Parts
        /// are separated by CRLF "--boundary"; each has headers, an empty line, then its bytes.
        /// </summary>
        static byte[] FilePart(byte[] body, string boundary)
        {
            byte[] delimiter = Encoding.ASCII.GetBytes("\r\n--" + boundary);
            byte[] blankLine = Encoding.ASCII.GetBytes("\r\n\r\n");
            // The first delimiter may start the body without the CRLF before it.
            int start = IndexOf(body, delimiter.AsSpan(2), 0);
            while (start >= 0)
            {
                int partStart = start + delimiter.Length - 2;
                if (partStart + 2 > body.Length || (body[partStart] == '-' && body[partStart + 1] == '-')) return null;
                int headersEnd = IndexOf(body, blankLine, partStart);
                if (headersEnd < 0) return null;
                int next = IndexOf(body, delimiter, headersEnd + blankLine.Length);
                if (next < 0) return null;
                string headers = Encoding.UTF8.GetString(body, partStart, headersEnd - partStart);
                if (headers.Contains("filename=", StringComparison.OrdinalIgnoreCase))
                {
                    int from = headersEnd + blankLine.Length;
                    return body.AsSpan(from, next - from).ToArray();
                }
                start = next + 2;
            }
            return null;
        }

        static int IndexOf(byte[] data, ReadOnlySpan<byte> pattern, int from)
        {
            int index = data.AsSpan(from).IndexOf(pattern);
            return index < 0 ? -1 : from + index;
        }
    }
}
