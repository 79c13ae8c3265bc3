/*
 * Tests analytics storage and upload, and the sync pieces that need no App: files are stored in
 * the layout the class summary describes, then read back through the static AnalyticsDataFile
 * lookups. Uploads go to a LocalServer on the loopback address, which keeps the first request body
 * so a test can take it apart. The upload test unwraps that body in order: 256 bytes of
 * RSA-wrapped AES key, then AES of gzipped JSON that must equal the stored text. The rest check
 * culture-free numbers, the persisted failure table, form-body escaping, reply contracts and how a
 * book's server identifier is picked.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Fennovan.JalsaVel.Settings;
using Fennovan.JalsaVel.SyncAndAnalytics;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Fennovan.JalsaVel.Tests
{
    /// <summary>
    /// The analytics files and their upload, and the pieces of position sync and sync login that
    /// run without App.
    /// Not covered under Mono: AnalyticsDataFile.Write (its header reads the machine model through
    /// System.Management, which Mono does not implement), so stored files are written here in the
    /// layout Write produces (Base64 of DPAPI-protected UTF-8 JSON); a new analytics file (its
    /// constructor reads App.GetString("AnalyticsAccount")); CloudService, AccessTokenKeeper and
    /// HmacAccessToken (every path goes through PersistentSettings, whose folder comes from App);
    /// PageTurnParameters holds values only.
    /// </summary>
    public class SyncAndAnalyticsTests
    {
        /// <summary>
        /// The AnalyticsDataFile lookups below find the files stored in the folder handed to the
        /// test, so every test that stores or lists analytics files runs inside this wrapper.
        /// </summary>
        private static void WithAnalyticsFolder(Action<string> test)
        {
            TestBooks.WithAppSettingsFolder("s_analyticsDataPath", test);
        }

        /// <summary>Stores JSON as AnalyticsDataFile.Write does, named by the given time.</summary>
        private static string StoreAnalyticsFile(string folder, DateTime createdUtc, string json)
        {
            // The "o" format gives e.g. 2024-01-02T03:04:05.0000000Z; replacing colons and then
            // the point turns it into Data_2024-01-02T03-04-05-0000000Z.json, a name legal on
            // Windows.
            string name = "Data_" + createdUtc.ToString("o").Replace(":", "-").Replace(".", "-") + ".json";
            // CurrentUser scope ties the protected bytes to the Windows account that runs the
            // tests.
            byte[] protectedJson = ProtectedData.Protect(Encoding.UTF8.GetBytes(json), new byte[16], DataProtectionScope.CurrentUser);
            string path = Path.Combine(folder, name);
            // The file holds Base64 text, not the raw protected bytes.
            File.WriteAllText(path, Convert.ToBase64String(protectedJson));
            return path;
        }

        /// <summary>
        /// The header values are fixed; only the account and events vary. The upload test compares
        /// the sent text with this exact string, so the upload must send the stored JSON unchanged,
        /// indentation included.
        /// </summary>
        private static string EventsJson(string account, params AnalyticsEvent[] events)
        {
            var file = new JsonAnalyticsFile
            {
                AnalyticsAccount = account, SchemaVersion = "1", UserId = "urn:uuid:7", Hmac = "aG1hYw==", Expiration = "1893456000000",
                EventList = events.Select(e => e.GenerateJsonAnalyticsEvent()).ToList()
            };
            return JsonConvert.SerializeObject(file, Formatting.Indented, new JsonSerializerSettings());
        }

        /// <summary>Stores one small file and loads it back, with a public key to upload it under.</summary>
        private static AnalyticsDataFile StoreOneSmallFile(string folder, out RSAParameters key)
        {
            // Stamped with the current time, so it is the newest file and the only one in a fresh
            // folder.
            StoreAnalyticsFile(folder, DateTime.UtcNow, EventsJson("a", new UserActiveAnalyticsEvent(1)));
            // Only the public half is kept; these tests never decrypt the body, so a smaller key
            // suffices.
            using (var rsa = new RSACryptoServiceProvider(1024))
            {
                key = rsa.ExportParameters(false);
            }
            // True includes the current, unfull file (see the ten-files test); Single throws if
            // the folder held any other file.
            return AnalyticsDataFile.GetSealedAnalyticsFiles(true).Single();
        }

        /// <summary>
        /// A listener on 127.0.0.1 that answers each request with a fixed status and a body of
        /// zero bytes of the given length; Body is the first request's body.
        /// </summary>
        private sealed class LocalServer : IDisposable
        {
            private readonly HttpListener m_listener = new HttpListener();
            /// <summary>
            /// TrySetResult keeps only the first request's body; later requests leave it unchanged.
            /// </summary>
            private readonly TaskCompletionSource<byte[]> m_firstBody = new TaskCompletionSource<byte[]>();
            public string Url { get; }
            public Task<byte[]> Body => m_firstBody.Task;

            public LocalServer(int status, int answerLength = 0)
            {
                // Binding port 0 lets the system choose a free port; it is read and released so
                // HttpListener can take it.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                // HttpListener prefixes must end in a slash; the root prefix also matches the
                // upload path the tests append.
                Url = "http://127.0.0.1:" + port + "/";
                m_listener.Prefixes.Add(Url);
                m_listener.Start();
                // Serves requests one at a time until Dispose closes the listener, which makes
                // GetContext throw and ends the task.
                Task.Run(() =>
                {
                    while (true)
                    {
                        HttpListenerContext context;
                        try
                        {
                            context = m_listener.GetContext();
                        }
                        catch (HttpListenerException)
                        {
                            return;
                        }
                        var body = new MemoryStream();
                        // The whole request body is read before the answer, so the client's write
                        // completes and the captured body is complete.
                        context.Request.InputStream.CopyTo(body);
                        m_firstBody.TrySetResult(body.ToArray());
                        context.Response.StatusCode = status;
                        // The length is declared first, then that many zero bytes follow; a large
                        // answerLength lets a client stop reading early.
                        context.Response.ContentLength64 = answerLength;
                        try
                        {
                            context.Response.OutputStream.Write(new byte[answerLength], 0, answerLength);
                            context.Response.Close();
                        }
                        catch (IOException)
                        {
                            // A client that closes its answer before reading it all resets the
                            // connection; the next request is still served.
                        }
                    }
                });
            }

            /// <summary>
            /// Closing the listener is also what stops the serving loop.
            /// </summary>
            public void Dispose() { m_listener.Close(); }
        }

        [Fact]
        public void UploadBodyIsRsaWrappedKeyThenAesOfGzippedEventsJson()
        {
            WithAnalyticsFolder(folder =>
            {
                string json = EventsJson("reader-account", new UserActiveAnalyticsEvent(77));
                StoreAnalyticsFile(folder, new DateTime(2024, 1, 2, 3, 4, 5, DateTimeKind.Utc), json);
                AnalyticsDataFile stored = AnalyticsDataFile.GetSealedAnalyticsFiles(true).Single();

                using (var rsa = new RSACryptoServiceProvider(2048))
                using (var server = new LocalServer(200))
                {
                    // A 200 answer makes Upload return true with refused false.
                    Assert.True(stored.Upload(server.Url + "cloud/periodic", rsa.ExportParameters(false), out bool refused));
                    Assert.False(refused);
                    // Blocks until the server has received a request.
                    byte[] body = server.Body.Result;

                    // A 2048-bit RSA block is 256 bytes, so the wrapped key is exactly the first
                    // 256; false selects PKCS#1 v1.5 padding. A 16-byte key means AES-128.
                    byte[] key = rsa.Decrypt(body.Take(256).ToArray(), false);
                    Assert.Equal(16, key.Length);
                    byte[] compressed;
                    // Decryption succeeds and gunzips only if mode, padding and IV match what
                    // Upload used.
                    using (var aes = new AesManaged { Key = key, IV = new byte[16], Mode = CipherMode.CBC, Padding = PaddingMode.PKCS7 })
                    using (ICryptoTransform decryptor = aes.CreateDecryptor())
                    {
                        // Everything after the key block is ciphertext.
                        compressed = decryptor.TransformFinalBlock(body, 256, body.Length - 256);
                    }
                    string sent;
                    using (var gzip = new GZipStream(new MemoryStream(compressed), CompressionMode.Decompress))
                    using (var reader = new StreamReader(gzip, Encoding.UTF8))
                    {
                        sent = reader.ReadToEnd();
                    }

                    // Byte-for-byte the stored JSON: nothing is added, dropped or re-serialized.
                    Assert.Equal(json, sent);
                    JObject events = JObject.Parse(sent);
                    Assert.Equal("reader-account", (string)events["analyticsAccount"]);
                    Assert.Equal("UserActive", (string)events["eventList"][0]["eventName"]);
                    // A long property is sent as type "Long" with its value as the string "77".
                    Assert.Equal("Long", (string)events["eventList"][0]["properties"]["totalTimeSpentInApp"]["propertyType"]);
                    Assert.Equal("77", (string)events["eventList"][0]["properties"]["totalTimeSpentInApp"]["propertyValue"]);
                }
            });
        }

        [Fact]
        public void RefusedUploadIsToldApartFromAFailedOne()
        {
            WithAnalyticsFolder(folder =>
            {
                AnalyticsDataFile stored = StoreOneSmallFile(folder, out RSAParameters key);

                // 401 (a token the server did not issue) makes the engine renew its token.
                using (var server = new LocalServer(401))
                {
                    // 401 gives false and refused true; the non-empty body shows the request was
                    // really sent.
                    Assert.False(stored.Upload(server.Url + "cloud/periodic", key, out bool refused));
                    Assert.True(refused);
                    Assert.NotEmpty(server.Body.Result);
                }
                using (var server = new LocalServer(500))
                {
                    // 500 is a plain failure: false with refused false.
                    Assert.False(stored.Upload(server.Url + "cloud/periodic", key, out bool refused));
                    Assert.False(refused);
                }
            });
        }

        [Fact]
        public void EachUploadReleasesItsConnection()
        {
            WithAnalyticsFolder(folder =>
            {
                AnalyticsDataFile stored = StoreOneSmallFile(folder, out RSAParameters key);

                // Two connections a host are allowed; an answer left open keeps its connection, so
                // the third upload would wait for one.
                using (var server = new LocalServer(200, 100000))
                {
                    for (int i = 0; i < 3; i++)
                    {
                        // Run on a task so a hung upload fails the Wait assertion instead of
                        // blocking the test.
                        Task<bool> upload = Task.Run(() => stored.Upload(server.Url + "cloud/periodic", key, out _));
                        Assert.True(upload.Wait(15000), "upload " + (i + 1) + " waited for a connection");
                        Assert.True(upload.Result);
                    }
                }
            });
        }

        [Fact]
        public void DecimalNumbersAreSentWithAPointInAnyCulture()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // Finnish uses a comma as decimal separator, so a culture-sensitive conversion would
            // give "12,5".
            Thread.CurrentThread.CurrentCulture = new CultureInfo("fi-FI");
            try
            {
                JsonAnalyticsProperty property = new AnalyticsData<double>("percentageRead", 12.5).GenerateJsonAnalyticsProperty();
                Assert.Equal("Double", property.Type);
                Assert.Equal("12.5", property.Value);
            }
            finally
            {
                // Restored in finally so later tests on this thread keep their culture.
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void NewestFileIsCurrentFullFilesAreSealedAndOnlyTenAreKept()
        {
            WithAnalyticsFolder(folder =>
            {
                var start = new DateTime(2024, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                var paths = new List<string>();
                for (int i = 0; i < 11; i++)
                {
                    // The second file is full: 32 KB of JSON or more seals it for upload.
                    string account = i == 1 ? new string('x', 33000) : "a";
                    // Files one minute apart give each a distinct, ordered name; the account of
                    // 33000 characters pushes file 1 over 32 KB.
                    paths.Add(StoreAnalyticsFile(folder, start.AddMinutes(i).AddMilliseconds(i), EventsJson(account, new UserActiveAnalyticsEvent(i))));
                }

                // The newest timestamp, file 10, is the current file.
                AnalyticsDataFile current = AnalyticsDataFile.GetCurrentAnalyticsFile();
                Assert.Equal(paths[10], current.Filename);
                // Eleven stored, ten listed, oldest first: file 0 is left out.
                Assert.Equal(paths.Skip(1), AnalyticsDataFile.GetAllAnalyticsFiles().Select(f => f.FullName));

                // False lists only full files: file 1 alone, not the current one.
                Assert.Equal(new[] { paths[1] }, AnalyticsDataFile.GetSealedAnalyticsFiles(false).Select(f => f.Filename));
                // True lists all ten files, full or not, current included.
                Assert.Equal(10, AnalyticsDataFile.GetSealedAnalyticsFiles(true).Length);
            });
        }

        [Fact]
        public void UploadFailureCountsSurviveInTheirTableFile()
        {
            WithAnalyticsFolder(folder =>
            {
                // Each increase is persisted at once; a new table reads the saved counts.
                var table = new AnalyticsEventsFileTable();
                table.IncreaseNumFailuresForFile("/data/Data_1.json");
                table.IncreaseNumFailuresForFile("/data/Data_1.json");
                table.IncreaseNumFailuresForFile("/data/Data_2.json");

                var reloaded = new AnalyticsEventsFileTable();
                Assert.Equal(2, reloaded.GetNumFailuresForFile("/data/Data_1.json"));
                Assert.Equal(1, reloaded.GetNumFailuresForFile("/data/Data_2.json"));
                // A file never counted reads 0.
                Assert.Equal(0, reloaded.GetNumFailuresForFile("/data/Data_3.json"));

                // Removal is persisted too, and leaves other entries intact.
                reloaded.RemoveFile("/data/Data_1.json");
                var afterRemoval = new AnalyticsEventsFileTable();
                Assert.Equal(0, afterRemoval.GetNumFailuresForFile("/data/Data_1.json"));
                Assert.Equal(1, afterRemoval.GetNumFailuresForFile("/data/Data_2.json"));

                // One damaged entry discards the whole table.
                File.WriteAllText(Path.Combine(folder, "filedata.xml"),
                    "<table><item filename=\"/data/Data_2.json\" num=\"2\" /><item filename=\"/data/Data_4.json\" /></table>");
                // The second item lacks num, so the table reads as empty and even the valid Data_2
                // entry counts 0.
                Assert.Equal(0, new AnalyticsEventsFileTable().GetNumFailuresForFile("/data/Data_2.json"));
            });
        }

        [Fact]
        public void SyncFormBodyCarriesEveryValueEscaped()
        {
            var values = new Dictionary<string, string>
            {
                ["userId"] = "urn:uuid:5f0c", ["expiration"] = "1893456000000", ["hmac"] = "a+b/c==", ["operation"] = "update",
                ["bookmark"] = "12.5", ["cfi"] = "epubcfi(/6/4!/4/2:0)", ["userBookTitle"] = "Pride & Prejudice = Työ ä",
                ["adobe_data"] = "<adept:credentials xmlns:adept=\"http://ns.adobe.com/adept\"><adept:user>u</adept:user></adept:credentials>"
            };
            // The values go through CloudParameter pairs into the form body bytes.
            byte[] body = new CloudParameterSet(values.Select(v => new CloudParameter(v.Key, v.Value)).ToArray()).GeneratePostData();

            // Every byte is ASCII: characters such as ä and ö must be percent-escaped, which
            // UnescapeDataString decodes as UTF-8.
            Assert.All(body, b => Assert.True(b < 0x80));
            // Splitting on every '&' and the first '=' works only if '&', '=' and '+' inside
            // values are escaped, as in the title and hmac.
            var parsed = Encoding.ASCII.GetString(body).Split('&').Select(pair => pair.Split(new[] { '=' }, 2))
                .ToDictionary(pair => pair[0], pair => Uri.UnescapeDataString(pair[1]));
            Assert.Equal(values, parsed);

            // An empty parameter set gives null, not an empty array.
            Assert.Null(new CloudParameterSet(new CloudParameter[0]).GeneratePostData());
        }

        [Fact]
        public void LoginAndPositionRepliesReadIntoTheClientContracts()
        {
            // The serializers AccessTokenKeeper and CloudService make for these replies.
            Func<Type, string, object> read = (type, json) =>
                new DataContractJsonSerializer(type).ReadObject(new MemoryStream(Encoding.UTF8.GetBytes(json)));

            var token = (AnalyticsAccessToken)read(typeof(AnalyticsAccessToken),
                "{\"expiration\":\"1893456000000\",\"refreshToken\":\"r-1\",\"userId\":\"urn:uuid:5\",\"hmac\":\"aG1hYw==\"}");
            // The four strings read back in order: expiration, refresh token, user id, hmac.
            Assert.Equal(new[] { "1893456000000", "r-1", "urn:uuid:5", "aG1hYw==" }, new[] { token.Expiration, token.RefreshToken, token.UserId, token.Hmac });

            var position = (PageResultToken)read(typeof(PageResultToken),
                "{\"status\":\"ok\",\"serverLocation\":12.5,\"saveDate\":1700000000123,\"deviceName\":\"desk\",\"serverCfi\":\"epubcfi(/6/4!/4/2:0)\"}");
            Assert.Equal("ok", position.Status);
            // serverLocation reads as a double, saveDate as a long.
            Assert.Equal(12.5, position.ServerLocation);
            Assert.Equal(1700000000123, position.SaveDate);
            Assert.Equal("desk", position.DeviceName);
            Assert.Equal("epubcfi(/6/4!/4/2:0)", position.Cfi);

            // An error reply still reads as a position, with save date 0: a book's fresh
            // timestamp queue holds zeros, so ReaderViewModel does not offer it.
            var error = (PageResultToken)read(typeof(PageResultToken), "{\"error\":{\"message\":\"unknown book\",\"code\":404}}");
            // Keys absent from the reply keep their defaults: null status, zero save date.
            Assert.Null(error.Status);
            Assert.Equal(0, error.SaveDate);
        }

        [Fact]
        public void BookIsKnownToTheServerByItsDrmIdOrElseByItsFileHash()
        {
            string book = TestBooks.WriteEpub(TestBooks.NewFolder(), "Sync", "Ann", new[] { "one", "two" });
            string md5;
            using (var hasher = MD5.Create())
            {
                // BitConverter writes bytes as "AB-0C"; removing dashes gives upper-case hex such
                // as "AB0C".
                md5 = BitConverter.ToString(hasher.ComputeHash(File.ReadAllBytes(book))).Replace("-", "");
            }

            // With no reader view model the identifier starts empty.
            var identifier = new CloudSyncBookIdentifier((ViewModels.ReaderViewModel)null);
            Assert.Equal("", identifier.Identifier);

            // The reader keeps the book open while it hashes it.
            using (new FileStream(book, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
            {
                // The file is held open with ReadWrite sharing, so hashing must open it in a mode
                // that tolerates this.
                identifier.ResetIdentifier(book, null);
            }
            Assert.Equal(md5, identifier.Identifier);

            // The copy takes the value at this moment; resetting the original later does not
            // change it.
            var copy = new CloudSyncBookIdentifier(identifier);
            // A DRM resource id, when given, is used instead of the file hash.
            identifier.ResetIdentifier(book, "urn:uuid:drm-resource");
            Assert.Equal("urn:uuid:drm-resource", identifier.Identifier);
            Assert.Equal(md5, copy.Identifier);
            // Resetting with no arguments empties the identifier again.
            identifier.ResetIdentifier();
            Assert.Equal("", identifier.Identifier);
        }
    }
}
