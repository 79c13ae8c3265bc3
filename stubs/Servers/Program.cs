// Stand-in for the servers the reader talks to and that cannot be had here: cloud position sync,
// analytics upload (with its certificate) and metrics view, the sync login, update messages with
// their installer, the store pages with their book files, store sign-in, and the sign-in methods
// list of the authorization dialogs. It listens on
// 127.0.0.1 only. Usage: dotnet run --project stubs/Servers [-- port [storeFolder [stateFile]]]
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;

namespace Fennovan.JalsaVel.Servers
{
    public static class Program
    {
        private const int c_defaultPort = 8765;
        private const long c_tokenLifetime = 24L * 60 * 60 * 1000; // one day in milliseconds
        private const string c_linkCommandScheme = "jalsavel";

        private static readonly Dictionary<string, string> s_contentTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { ".epub", "application/epub+zip" },
            { ".pdf", "application/pdf" },
            { ".acsm", "application/vnd.adobe.adept+xml" }
        };
        private static readonly JsonSerializerOptions s_indented = new JsonSerializerOptions { WriteIndented = true };

        private static string s_projectFolder;
        private static string s_storeFolder;
        private static string s_stateFile;
        /// <summary>
        /// Everything kept between runs: HMAC key, RSA key, refresh tokens, positions and analytics
        /// uploads. Every access locks it.
        /// </summary>
        private static JsonObject s_state;
        private static RSA s_rsa;
        private static string s_certificatePem;

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0], CultureInfo.InvariantCulture) : c_defaultPort;
            s_projectFolder = typeof(Program).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == "ProjectFolder").Value;
            s_storeFolder = Path.GetFullPath(args.Length > 1 ? args[1] : Path.Combine(s_projectFolder, "store"));
            s_stateFile = Path.GetFullPath(args.Length > 2 ? args[2] : Path.Combine(AppContext.BaseDirectory, "servers-state.json"));

            LoadState();
            CreateSampleBook();

            var listener = new HttpListener();
            listener.Prefixes.Add(string.Format(CultureInfo.InvariantCulture, "http://127.0.0.1:{0}/", port));
            listener.Start();
            Console.WriteLine("Serving http://127.0.0.1:{0}/ (store folder {1}, state {2}); Ctrl+C stops.", port, s_storeFolder, s_stateFile);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                Task.Run(() => Handle(context));
            }
        }

        /// <summary>
        /// Reads the state file, or starts a new one; the RSA key and HMAC key are made on the first
        /// run and kept, so certificates the client caches for a day and tokens it holds stay good.
        /// </summary>
        private static void LoadState()
        {
            s_state = File.Exists(s_stateFile) ? JsonNode.Parse(File.ReadAllText(s_stateFile)).AsObject() : new JsonObject();
            if (s_state["hmacKey"] == null)
            {
                s_state["hmacKey"] = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));
            }
            if (s_state["rsaKey"] == null)
            {
                using (RSA rsa = RSA.Create(2048))
                {
                    s_state["rsaKey"] = rsa.ExportPkcs8PrivateKeyPem();
                }
            }
            SaveState();

            s_rsa = RSA.Create();
            s_rsa.ImportFromPem((string)s_state["rsaKey"]);
            var request = new CertificateRequest("CN=JalsaVel local analytics", s_rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            using (X509Certificate2 certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1)))
            {
                s_certificatePem = certificate.ExportCertificatePem();
            }
        }

        private static void SaveState()
        {
            File.WriteAllText(s_stateFile, s_state.ToJsonString(s_indented));
        }

        /// <summary>
        /// Returns the named child object of the parent, adding an empty one when it is missing.
        /// </summary>
        private static JsonObject Child(JsonObject parent, string name)
        {
            if (parent[name] == null)
            {
                parent[name] = new JsonObject();
            }
            return parent[name].AsObject();
        }

        private static void Handle(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string path = request.Url.AbsolutePath;
            bool isGet = request.HttpMethod == "GET" || request.HttpMethod == "HEAD";
            bool isPost = request.HttpMethod == "POST";
            try
            {
                if (path == "/cloud/bookmark" && isPost)
                {
                    Bookmark(context);
                }
                else if (path == "/cloud/cert" && isGet)
                {
                    Reply(context, 200, "application/x-pem-file", Encoding.ASCII.GetBytes(s_certificatePem));
                }
                else if (path == "/cloud/periodic" && isPost)
                {
                    Periodic(context);
                }
                else if (path == "/cloud/metrics" && isGet)
                {
                    Metrics(context);
                }
                else if (path == "/hmac-login" && isPost)
                {
                    Login(context);
                }
                else if (path == "/messages" && isGet)
                {
                    Messages(context);
                }
                else if (path.StartsWith("/installer/") && isGet)
                {
                    ServeFile(context, Path.Combine(s_projectFolder, "installer", Path.GetFileName(Uri.UnescapeDataString(path))), "application/octet-stream");
                }
                else if ((path == "/store/0" || path == "/store/1") && isGet)
                {
                    StorePage(context, path.Substring("/store/".Length));
                }
                else if (path.StartsWith("/store/files/") && isGet)
                {
                    string filename = Path.GetFileName(Uri.UnescapeDataString(path));
                    string contentType;
                    if (!s_contentTypes.TryGetValue(Path.GetExtension(filename), out contentType))
                    {
                        ReplyError(context, 404, "Not a book file");
                        return;
                    }
                    ServeFile(context, Path.Combine(s_storeFolder, filename), contentType);
                }
                else if (path == "/adept/AuthenticationServiceInfo" && isGet)
                {
                    // Plain stand-in for the sign-in service's list of sign-in methods: the reader's own.
                    Reply(context, 200, "application/xml", Encoding.UTF8.GetBytes(
                        "<adept:authenticationServiceInfo xmlns:adept=\"http://ns.adobe.com/adept\"><adept:signInMethods>" +
                        "<adept:signInMethod method=\"JalsaVelID\">JalsaVel ID</adept:signInMethod></adept:signInMethods></adept:authenticationServiceInfo>"));
                }
                else if (path == "/store/signin" && isPost)
                {
                    // Plain stand-in for the store's sign-in service: any sign-in succeeds.
                    ReadBody(request);
                    Reply(context, 200, "text/plain", Encoding.UTF8.GetBytes("signed in"));
                }
                else
                {
                    ReplyError(context, 404, "No such resource");
                }
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception);
                ReplyError(context, 500, exception.Message);
            }
        }

        #region Replies

        private static void Reply(HttpListenerContext context, int status, string contentType, byte[] body)
        {
            Console.WriteLine("{0} {1} -> {2}", context.Request.HttpMethod, context.Request.Url.PathAndQuery, status);
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = body.Length;
            if (context.Request.HttpMethod != "HEAD")
            {
                context.Response.OutputStream.Write(body, 0, body.Length);
            }
            context.Response.Close();
        }

        private static void ReplyJson(HttpListenerContext context, int status, string json)
        {
            Reply(context, status, "application/json; charset=utf-8", Encoding.UTF8.GetBytes(json));
        }

        /// <summary>
        /// Error body in the client's AnalyticsErrorStatus shape.
        /// </summary>
        private static void ReplyError(HttpListenerContext context, int status, string message)
        {
            var error = new JsonObject
            {
                ["status"] = "error",
                ["error"] = new JsonObject { ["message"] = message, ["type"] = ((HttpStatusCode)status).ToString(), ["code"] = status }
            };
            ReplyJson(context, status, error.ToJsonString());
        }

        private static void ServeFile(HttpListenerContext context, string filename, string contentType)
        {
            if (!File.Exists(filename))
            {
                ReplyError(context, 404, "No such file");
                return;
            }
            Console.WriteLine("{0} {1} -> 200", context.Request.HttpMethod, context.Request.Url.PathAndQuery);
            using (FileStream file = File.OpenRead(filename))
            {
                context.Response.ContentType = contentType;
                context.Response.ContentLength64 = file.Length;
                if (context.Request.HttpMethod != "HEAD")
                {
                    file.CopyTo(context.Response.OutputStream);
                }
            }
            context.Response.Close();
        }

        private static byte[] ReadBody(HttpListenerRequest request)
        {
            using (var memoryStream = new MemoryStream())
            {
                request.InputStream.CopyTo(memoryStream);
                return memoryStream.ToArray();
            }
        }

        private static NameValueCollection ReadForm(HttpListenerRequest request)
        {
            return HttpUtility.ParseQueryString(Encoding.UTF8.GetString(ReadBody(request)));
        }

        #endregion

        #region Sync login and tokens

        private static long NowMilliseconds()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }

        private static string Sign(string userId, string expiration)
        {
            byte[] key = Convert.FromBase64String((string)s_state["hmacKey"]);
            return Convert.ToHexStringLower(HMACSHA256.HashData(key, Encoding.UTF8.GetBytes(userId + "\n" + expiration)));
        }

        /// <summary>
        /// True for the fields of a token this server issued that has not expired yet.
        /// </summary>
        private static bool IsIssuedToken(string userId, string expiration, string hmac)
        {
            long expirationMilliseconds;
            lock (s_state)
            {
                return !string.IsNullOrEmpty(userId) && !string.IsNullOrEmpty(hmac) &&
                       long.TryParse(expiration, NumberStyles.None, CultureInfo.InvariantCulture, out expirationMilliseconds) &&
                       expirationMilliseconds >= NowMilliseconds() &&
                       string.Equals(Sign(userId, expiration), hmac, StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// Plain stand-in for the sync login: a known refresh token, or credentials naming a user,
        /// get a day-long token for that user; the user id is derived from the user.
        /// </summary>
        private static void Login(HttpListenerContext context)
        {
            NameValueCollection form = ReadForm(context.Request);
            string refreshToken = form["refreshToken"];
            string credentials = form["adobe_data"];
            string user = null;
            JsonObject answer = null;
            lock (s_state)
            {
                JsonObject refreshTokens = Child(s_state, "refreshTokens");
                if (!string.IsNullOrEmpty(refreshToken))
                {
                    user = (string)refreshTokens[refreshToken];
                }
                else if (credentials != null)
                {
                    Match match = Regex.Match(credentials, "<adept:user>(.*?)</adept:user>", RegexOptions.Singleline);
                    if (match.Success && match.Groups[1].Value.Length > 0)
                    {
                        user = match.Groups[1].Value;
                        refreshToken = Guid.NewGuid().ToString("N");
                        refreshTokens[refreshToken] = user;
                        SaveState();
                    }
                }
                if (user != null)
                {
                    string userId = Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(user))).Substring(0, 16);
                    string expiration = (NowMilliseconds() + c_tokenLifetime).ToString(CultureInfo.InvariantCulture);
                    answer = new JsonObject
                    {
                        ["expiration"] = expiration,
                        ["refreshToken"] = refreshToken,
                        ["userId"] = userId,
                        ["hmac"] = Sign(userId, expiration)
                    };
                }
            }
            if (answer == null)
            {
                ReplyError(context, 401, "Unknown refresh token, or credentials without a user");
                return;
            }
            ReplyJson(context, 200, answer.ToJsonString());
        }

        #endregion

        #region Position sync

        /// <summary>
        /// Stores the latest position per user and book hash ("update") and returns it ("read");
        /// replies have the client's PageResultToken shape.
        /// </summary>
        private static void Bookmark(HttpListenerContext context)
        {
            NameValueCollection form = ReadForm(context.Request);
            string userId = form["userId"];
            string hash = form["hash"];
            if (!IsIssuedToken(userId, form["expiration"], form["hmac"]))
            {
                ReplyError(context, 401, "The token was not issued by this server or has expired");
                return;
            }
            if (string.IsNullOrEmpty(hash))
            {
                ReplyError(context, 400, "No book hash");
                return;
            }

            string reply;
            lock (s_state)
            {
                JsonObject books = Child(Child(s_state, "positions"), userId);
                JsonObject position = books[hash] as JsonObject;
                if (form["operation"] == "update")
                {
                    double location;
                    double bookEndLocation;
                    // The client writes doubles in its own culture, so a decimal comma is accepted.
                    if (!double.TryParse((form["bookmark"] ?? string.Empty).Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out location))
                    {
                        ReplyError(context, 400, "The bookmark is not a number");
                        return;
                    }
                    double.TryParse((form["bookEndLocation"] ?? string.Empty).Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out bookEndLocation);
                    // Save dates are unique per book, since the client recognises positions by them.
                    long saveDate = NowMilliseconds();
                    if (position != null && (long)position["saveDate"] >= saveDate)
                    {
                        saveDate = (long)position["saveDate"] + 1;
                    }
                    position = new JsonObject
                    {
                        ["status"] = "success",
                        ["serverLocation"] = location,
                        ["saveDate"] = saveDate,
                        ["deviceName"] = form["deviceName"] ?? string.Empty,
                        ["serverCfi"] = form["cfi"] ?? string.Empty,
                        ["userBookTitle"] = form["userBookTitle"] ?? string.Empty,
                        ["bookEndLocation"] = bookEndLocation,
                        ["accountName"] = form["accountName"] ?? string.Empty
                    };
                    books[hash] = position;
                    SaveState();
                }
                else if (form["operation"] != "read")
                {
                    ReplyError(context, 400, "Unknown operation");
                    return;
                }
                else if (position == null)
                {
                    ReplyError(context, 404, "No position is stored for this book");
                    return;
                }
                reply = position.ToJsonString();
            }
            ReplyJson(context, 200, reply);
        }

        #endregion

        #region Analytics

        /// <summary>
        /// Undoes the client's encryption (RSA PKCS#1 v1.5 of a 16-byte key, then AES-128-CBC with a
        /// zero IV of the gzipped UTF-8 JSON), checks the token inside and keeps the upload.
        /// </summary>
        private static void Periodic(HttpListenerContext context)
        {
            byte[] body = ReadBody(context.Request);
            JsonObject file;
            try
            {
                int keyLength = s_rsa.KeySize / 8;
                byte[] key;
                lock (s_rsa)
                {
                    key = s_rsa.Decrypt(body.AsSpan(0, keyLength).ToArray(), RSAEncryptionPadding.Pkcs1);
                }
                byte[] compressed;
                using (Aes aes = Aes.Create())
                {
                    aes.Key = key;
                    compressed = aes.DecryptCbc(body.AsSpan(keyLength), new byte[16], PaddingMode.PKCS7);
                }
                using (var gzip = new GZipStream(new MemoryStream(compressed), CompressionMode.Decompress))
                using (var reader = new StreamReader(gzip, Encoding.UTF8))
                {
                    file = JsonNode.Parse(reader.ReadToEnd()).AsObject();
                }
            }
            catch (Exception exception)
            {
                ReplyError(context, 400, "The upload cannot be decrypted or read: " + exception.Message);
                return;
            }

            string userId = (string)file["userId"];
            if (!IsIssuedToken(userId, (string)file["expiration"], (string)file["hmac"]))
            {
                ReplyError(context, 401, "The token was not issued by this server or has expired");
                return;
            }
            file.Remove("hmac");
            file.Remove("expiration");
            file["received"] = DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture);
            int count = file["eventList"] is JsonArray events ? events.Count : 0;
            lock (s_state)
            {
                JsonObject uploads = Child(s_state, "analytics");
                if (uploads[userId] == null)
                {
                    uploads[userId] = new JsonArray();
                }
                uploads[userId].AsArray().Add(file);
                SaveState();
            }
            ReplyJson(context, 200, new JsonObject { ["status"] = "success", ["events"] = count }.ToJsonString());
        }

        /// <summary>
        /// The stored analytics uploads of the token's user, as indented JSON.
        /// </summary>
        private static void Metrics(HttpListenerContext context)
        {
            NameValueCollection query = context.Request.QueryString;
            string userId = query["userId"];
            if (!IsIssuedToken(userId, query["expiration"], query["hmac"]))
            {
                ReplyError(context, 401, "The token was not issued by this server or has expired");
                return;
            }
            string reply;
            lock (s_state)
            {
                JsonNode uploads = Child(s_state, "analytics")[userId];
                reply = new JsonObject { ["userId"] = userId, ["uploads"] = uploads != null ? uploads.DeepClone() : new JsonArray() }.ToJsonString(s_indented);
            }
            ReplyJson(context, 200, reply);
        }

        #endregion

        #region Update messages and store

        /// <summary>
        /// The messages of messages.json, read on each request, with relative installer addresses
        /// made absolute against the request.
        /// </summary>
        private static void Messages(HttpListenerContext context)
        {
            string text = File.ReadAllText(Path.Combine(s_projectFolder, "messages.json"));
            JsonArray messages = JsonNode.Parse(text, null, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip }).AsArray();
            foreach (JsonNode message in messages)
            {
                message["installerUrl"] = new Uri(context.Request.Url, (string)message["installerUrl"]).AbsoluteUri;
            }
            ReplyJson(context, 200, messages.ToJsonString(s_indented));
        }

        private static IEnumerable<string> BookFiles()
        {
            if (!Directory.Exists(s_storeFolder))
            {
                return Enumerable.Empty<string>();
            }
            return Directory.GetFiles(s_storeFolder).Where(f => s_contentTypes.ContainsKey(Path.GetExtension(f))).OrderBy(f => f, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Lists the store folder's books as the reader's links: documents as download links and
        /// licence (.acsm) files as fulfil links, which is what the reader accepts for each.
        /// </summary>
        private static void StorePage(HttpListenerContext context, string pageNumber)
        {
            string baseUrl = context.Request.Url.GetLeftPart(UriPartial.Authority);
            var html = new StringBuilder();
            html.Append("<!DOCTYPE html>\n<html><head><meta charset=\"utf-8\"><title>Store ").Append(pageNumber).Append("</title></head><body>\n");
            html.Append("<h1>Local store, page ").Append(pageNumber).Append("</h1>\n<ul>\n");
            foreach (string book in BookFiles())
            {
                string name = Path.GetFileName(book);
                string command = string.Equals(Path.GetExtension(name), ".acsm", StringComparison.OrdinalIgnoreCase) ? "fulfill" : "download";
                string link = c_linkCommandScheme + "://" + command + "/" + baseUrl + "/store/files/" + Uri.EscapeDataString(name);
                html.Append("<li><a href=\"").Append(WebUtility.HtmlEncode(link)).Append("\">").Append(WebUtility.HtmlEncode(name)).Append("</a></li>\n");
            }
            html.Append("</ul>\n</body></html>\n");
            Reply(context, 200, "text/html; charset=utf-8", Encoding.UTF8.GetBytes(html.ToString()));
        }

        /// <summary>
        /// Writes a small EPUB to the store folder when it holds no book, so the store has something
        /// to offer.
        /// </summary>
        private static void CreateSampleBook()
        {
            if (BookFiles().Any())
            {
                return;
            }
            Directory.CreateDirectory(s_storeFolder);
            var entries = new Dictionary<string, string>
            {
                { "META-INF/container.xml", "<?xml version=\"1.0\"?>\n<container version=\"1.0\" xmlns=\"urn:oasis:names:tc:opendocument:xmlns:container\"><rootfiles><rootfile full-path=\"OEBPS/content.opf\" media-type=\"application/oebps-package+xml\"/></rootfiles></container>\n" },
                { "OEBPS/content.opf", "<?xml version=\"1.0\"?>\n<package xmlns=\"http://www.idpf.org/2007/opf\" version=\"2.0\" unique-identifier=\"id\"><metadata xmlns:dc=\"http://purl.org/dc/elements/1.1/\"><dc:title>A Sample Book</dc:title><dc:creator>JalsaVel Local Store</dc:creator><dc:publisher>JalsaVel</dc:publisher><dc:identifier id=\"id\">urn:uuid:6b1f3f8e-2a51-4c1e-9a57-0c1d2e3f4a5b</dc:identifier><dc:language>en</dc:language></metadata><manifest><item id=\"ncx\" href=\"toc.ncx\" media-type=\"application/x-dtbncx+xml\"/><item id=\"c1\" href=\"chapter1.xhtml\" media-type=\"application/xhtml+xml\"/><item id=\"c2\" href=\"chapter2.xhtml\" media-type=\"application/xhtml+xml\"/></manifest><spine toc=\"ncx\"><itemref idref=\"c1\"/><itemref idref=\"c2\"/></spine></package>\n" },
                { "OEBPS/toc.ncx", "<?xml version=\"1.0\"?>\n<ncx xmlns=\"http://www.daisy.org/z3986/2005/ncx/\" version=\"2005-1\"><head><meta name=\"dtb:uid\" content=\"urn:uuid:6b1f3f8e-2a51-4c1e-9a57-0c1d2e3f4a5b\"/></head><docTitle><text>A Sample Book</text></docTitle><navMap><navPoint id=\"n1\" playOrder=\"1\"><navLabel><text>Chapter One</text></navLabel><content src=\"chapter1.xhtml\"/></navPoint><navPoint id=\"n2\" playOrder=\"2\"><navLabel><text>Chapter Two</text></navLabel><content src=\"chapter2.xhtml\"/></navPoint></navMap></ncx>\n" },
                { "OEBPS/chapter1.xhtml", "<?xml version=\"1.0\"?>\n<html xmlns=\"http://www.w3.org/1999/xhtml\"><head><title>Chapter One</title></head><body><h1>Chapter One</h1><p>This small book comes from the local store that stands in for the real one.</p><p>It has two chapters, so that the table of contents, page turns and position sync have something to work on.</p></body></html>\n" },
                { "OEBPS/chapter2.xhtml", "<?xml version=\"1.0\"?>\n<html xmlns=\"http://www.w3.org/1999/xhtml\"><head><title>Chapter Two</title></head><body><h1>Chapter Two</h1><p>Put other EPUB, PDF or ACSM files in the store folder and they are listed on the store pages.</p></body></html>\n" }
            };
            using (ZipArchive zip = ZipFile.Open(Path.Combine(s_storeFolder, "sample.epub"), ZipArchiveMode.Create))
            {
                // The mimetype entry comes first and is stored uncompressed, as EPUB requires.
                using (var writer = new StreamWriter(zip.CreateEntry("mimetype", CompressionLevel.NoCompression).Open(), new UTF8Encoding(false)))
                {
                    writer.Write("application/epub+zip");
                }
                foreach (KeyValuePair<string, string> entry in entries)
                {
                    using (var writer = new StreamWriter(zip.CreateEntry(entry.Key).Open(), new UTF8Encoding(false)))
                    {
                        writer.Write(entry.Value);
                    }
                }
            }
        }

        #endregion
    }
}
