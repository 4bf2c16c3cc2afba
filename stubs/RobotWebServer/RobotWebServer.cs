// A stand-in for the robot controller's web server, which these machines lack. It is not the
// controller: it serves the files of one folder, keeps in memory what PUT and POST send, and can
// ask for Basic or Digest credentials, so that the library's clients have a server to talk to.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Stubs
{
    /// <summary>
    /// Answers GET, HEAD, PUT, POST, DELETE and OPTIONS on 127.0.0.1 and localhost, one request at
    /// a time, and writes one line per request to its log: method, raw URL and status.
    /// </summary>
    public class RobotWebServer
    {
        private const string Realm = "RobotWebServer";

        private readonly HttpListener listener = new HttpListener();
        private readonly string folder;
        private readonly TextWriter log;
        private readonly string user;
        private readonly string password;
        private readonly string scheme;
        private readonly string nonce = Guid.NewGuid().ToString("N");
        private readonly string opaque = Guid.NewGuid().ToString("N");

        /// <summary>
        /// Bodies sent by PUT and POST, keyed by URL path, with the Content-Type they came with.
        /// </summary>
        private readonly Dictionary<string, KeyValuePair<string, byte[]>> stored = new Dictionary<string, KeyValuePair<string, byte[]>>();

        /// <summary>
        /// Without a user every request is answered; with one, each request must authenticate with
        /// the scheme (Digest, or Basic and any other name for the Basic check).
        /// </summary>
        public RobotWebServer(string folder, int port, TextWriter log, string user = null, string password = null, string scheme = "Basic")
        {
            this.folder = folder;
            this.log = log;
            this.user = user;
            this.password = password;
            this.scheme = scheme;
            listener.Prefixes.Add(String.Format("http://127.0.0.1:{0}/", port));
            listener.Prefixes.Add(String.Format("http://localhost:{0}/", port));
        }

        public static void Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: RobotWebServer.exe <folder> <port> [<user> <password> [Basic|Digest]]");
                Environment.Exit(2);
            }
            RobotWebServer server = new RobotWebServer(args[0], Int32.Parse(args[1]), Console.Out,
                args.Length > 3 ? args[2] : null, args.Length > 3 ? args[3] : null, args.Length > 4 ? args[4] : "Basic");
            server.Start();
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            listener.Start();
            Thread thread = new Thread(Serve);
            thread.IsBackground = true;
            thread.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    Answer(context.Request, context.Response);
                }
                catch (Exception e)
                {
                    log.WriteLine("{0} {1} failed: {2}", context.Request.HttpMethod, context.Request.RawUrl, e.Message);
                }
            }
        }

        private void Answer(HttpListenerRequest request, HttpListenerResponse response)
        {
            string path = request.Url.AbsolutePath;
            KeyValuePair<string, byte[]> entity = new KeyValuePair<string, byte[]>(null, new byte[0]);
            int status = 200;
            if (user != null && !IsAuthenticated(request))
            {
                status = 401;
                response.AddHeader("WWW-Authenticate", scheme == "Digest"
                    ? String.Format("Digest realm=\"{0}\", qop=\"auth\", nonce=\"{1}\", opaque=\"{2}\"", Realm, nonce, opaque)
                    : String.Format("{0} realm=\"{1}\"", scheme, Realm));
            }
            else if (request.HttpMethod == "GET" || request.HttpMethod == "HEAD")
            {
                status = Find(path, out entity) ? 200 : 404;
            }
            else if (request.HttpMethod == "PUT" || request.HttpMethod == "POST")
            {
                MemoryStream body = new MemoryStream();
                request.InputStream.CopyTo(body);
                stored[path] = new KeyValuePair<string, byte[]>(request.ContentType ?? "text/plain", body.ToArray());
                status = 201;
            }
            else if (request.HttpMethod == "DELETE")
            {
                status = stored.Remove(path) ? 204 : 404;
            }
            else if (request.HttpMethod == "OPTIONS")
            {
                response.AddHeader("Allow", "GET, HEAD, PUT, POST, DELETE, OPTIONS");
            }
            else
            {
                status = 405;
            }

            log.WriteLine("{0} {1} {2}", request.HttpMethod, request.RawUrl, status);
            response.StatusCode = status;
            if (entity.Key != null)
            {
                response.ContentType = entity.Key;
            }
            response.ContentLength64 = entity.Value.Length;
            if (request.HttpMethod != "HEAD")
            {
                response.OutputStream.Write(entity.Value, 0, entity.Value.Length);
            }
            response.Close();
        }

        /// <summary>
        /// A stored body first, then the file under the folder; a folder stands for its index.xhtml.
        /// </summary>
        private bool Find(string path, out KeyValuePair<string, byte[]> entity)
        {
            if (stored.TryGetValue(path, out entity))
            {
                return true;
            }
            string file = Path.Combine(folder, Uri.UnescapeDataString(path).TrimStart('/'));
            if (Directory.Exists(file))
            {
                file = Path.Combine(file, "index.xhtml");
            }
            if (!File.Exists(file))
            {
                entity = new KeyValuePair<string, byte[]>(null, new byte[0]);
                return false;
            }
            entity = new KeyValuePair<string, byte[]>(file.EndsWith(".xhtml") ? "application/xhtml+xml" : "text/plain", File.ReadAllBytes(file));
            return true;
        }

        /// <summary>
        /// Digest recomputes the client's response (RFC 2617, MD5, with or without qop) from the
        /// fields it sent and this server's own user, realm, nonce and password; the client must
        /// return the opaque value and, with a qop, send nc as eight hex digits.
        /// </summary>
        private bool IsAuthenticated(HttpListenerRequest request)
        {
            string header = request.Headers["Authorization"];
            if (header == null)
            {
                return false;
            }
            if (scheme != "Digest")
            {
                return header == scheme + " " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password));
            }
            if (!header.StartsWith("Digest "))
            {
                return false;
            }
            Dictionary<string, string> fields = new Dictionary<string, string>();
            foreach (Match m in Regex.Matches(header.Substring(7), "(\\w+)=(?:\"([^\"]*)\"|([^,\\s]*))"))
            {
                fields[m.Groups[1].Value] = m.Groups[2].Success ? m.Groups[2].Value : m.Groups[3].Value;
            }
            string ha1 = Md5(user + ":" + Realm + ":" + password);
            string ha2 = Md5(request.HttpMethod + ":" + Field(fields, "uri"));
            string expected = fields.ContainsKey("qop")
                ? Md5(String.Join(":", ha1, nonce, Field(fields, "nc"), Field(fields, "cnonce"), fields["qop"], ha2))
                : Md5(String.Join(":", ha1, nonce, ha2));
            return Field(fields, "username") == user && Field(fields, "nonce") == nonce && Field(fields, "opaque") == opaque
                && (!fields.ContainsKey("qop") || Regex.IsMatch(Field(fields, "nc"), "^[0-9a-f]{8}$")) && Field(fields, "response") == expected;
        }

        private static string Field(Dictionary<string, string> fields, string name)
        {
            string value;
            return fields.TryGetValue(name, out value) ? value : "";
        }

        private static string Md5(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", "").ToLower();
            }
        }
    }
}
