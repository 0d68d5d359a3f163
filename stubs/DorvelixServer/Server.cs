// Stand-in for the Dorvelix service, its API and its file server, which cannot be had here. It lets
// this project's client code run on this machine: state lives in memory, users come from users.json
// beside the program, and every route sits at the path that PublicCommonConst.GetUrl makes.
// Start: mono DorvelixServer.exe [prefix]   (the prefix defaults to http://localhost:5080/)
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DorvelixServer
{
    public class Server
    {
        private const string UploadPath = "/fileserver/upload";
        private const string FileDownloadPath = "/fileserver/download/";
        private const string TransferPagePath = "/download/";

        private static readonly Dictionary<string, int> ErrorCodes = new Dictionary<string, int>
        {
            { "UnknownError", 1001 }, { "InputParameterMissing", 1002 }, { "InvalidLogin", 1003 },
            { "InvalidLoginToken", 1004 }, { "NotFound", 1005 }, { "InvalidTransferKey", 1006 },
            { "InvalidTransferPassword", 1007 }, { "ChecksumMismatch", 1008 }, { "AccessDenied", 1009 }
        };

        private readonly HttpListener _listener = new HttpListener();
        private readonly object _lock = new object();
        private readonly List<JObject> _users;
        private readonly Dictionary<string, string> _tokens = new Dictionary<string, string>();
        private readonly Dictionary<string, List<Contact>> _contacts = new Dictionary<string, List<Contact>>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, Transfer> _transfers = new Dictionary<string, Transfer>();
        private readonly Dictionary<string, StoredFile> _files = new Dictionary<string, StoredFile>();
        private readonly Dictionary<string, Func<Call, object>> _routes;

        public static void Main(string[] args)
        {
            var prefix = args.Length > 0 ? args[0] : "http://localhost:5080/";
            new Server(prefix).Start();
            Console.WriteLine("Dorvelix stand-in listening on " + prefix);
            Thread.Sleep(Timeout.Infinite);
        }

        public Server(string prefix)
        {
            var usersFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "users.json");
            _users = JArray.Parse(File.ReadAllText(usersFile)).Cast<JObject>().ToList();
            _listener.Prefixes.Add(prefix);
            _routes = new Dictionary<string, Func<Call, object>>
            {
                { "/api/authentication/login", Login },
                // Sign-in through Azure or Google cannot be had here: this plain stand-in takes the id
                // token or the code as a known user's email, unverified, and logs that user in.
                { "/api/authentication/login/azure", c => LoginAs(c.Need("azureIdToken")) },
                { "/api/authentication/login/google", c => LoginAs(c.Need("code")) },
                { "/api/user/get", UserGet },
                { "/api/contacts/add", ContactsAdd },
                { "/api/contacts/get", c => new { contacts = ContactsOf(UserOf(c)).ToList() } },
                { "/api/contacts/update", ContactsUpdate },
                { "/api/transfer/initialize", TransferInitialize },
                { "/api/transfer/complete", TransferComplete },
                { "/api/transfer/cancel", c => { TransferByKey(c).status = "Cancelled"; return new { }; } },
                { "/api/transfer/get", TransferGet },
                { "/api/transfer/update", TransferUpdate },
                { "/api/transfer/sent/get", TransferSentGet },
                { "/api/transfer/received/get", TransferReceivedGet },
                { "/api/transfer/recipients/get", TransferRecipientsGet }
            };
        }

        public void Start()
        {
            _listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    var context = _listener.GetContext();
                    ThreadPool.QueueUserWorkItem(_ => Handle(context));
                }
            }) { IsBackground = true }.Start();
        }

        private void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            try
            {
                var call = new Call { Params = ReadParameters(request), BaseUrl = request.Url.GetLeftPart(UriPartial.Authority) };
                var path = request.Url.AbsolutePath.TrimEnd('/');
                Func<Call, object> route;
                if (path == UploadPath)
                {
                    ReplyJson(context, 200, ReceiveFile(call, request));
                }
                else if (path.StartsWith(FileDownloadPath))
                {
                    StoredFile file;
                    lock (_lock)
                        _files.TryGetValue(path.Substring(FileDownloadPath.Length), out file);
                    if (file == null || !file.complete)
                        throw new ApiError(404, "NotFound", "No such file");
                    Reply(context, 200, file.data, "application/octet-stream");
                }
                else if (path.StartsWith(TransferPagePath))
                {
                    // A transfer's link and each recipient's link show the transfer, as transfer/get does.
                    call.Params["transferid"] = path.Substring(TransferPagePath.Length);
                    lock (_lock)
                        ReplyJson(context, 200, TransferGet(call));
                }
                else if (_routes.TryGetValue(path, out route))
                {
                    object result;
                    lock (_lock)
                        result = route(call);
                    ReplyJson(context, 200, result);
                }
                else
                {
                    throw new ApiError(404, "NotFound", "No such path: " + path);
                }
            }
            catch (ApiError e)
            {
                ReplyJson(context, e.HttpCode, new { responsestatus = e.Status, errorcode = ErrorCodes[e.Status], errormessage = e.Message });
            }
            catch (Exception e)
            {
                ReplyJson(context, 500, new { responsestatus = "UnknownError", errorcode = 1001, errormessage = e.Message });
            }
        }

        /// <summary>
        /// The query string's values, then a form body's (gunzipped when it says so), GET or POST alike.
        /// </summary>
        private static NameValueCollection ReadParameters(HttpListenerRequest request)
        {
            var query = request.RawUrl.IndexOf('?');
            var parameters = HttpUtility.ParseQueryString(query < 0 ? "" : request.RawUrl.Substring(query + 1));
            if (request.HasEntityBody && (request.ContentType ?? "").StartsWith("application/x-www-form-urlencoded"))
            {
                var body = request.InputStream;
                if (request.Headers["Content-Encoding"] == "gzip")
                    body = new GZipStream(body, CompressionMode.Decompress);
                using (var reader = new StreamReader(body, Encoding.UTF8))
                    parameters.Add(HttpUtility.ParseQueryString(reader.ReadToEnd()));
            }
            return parameters;
        }

        private static void ReplyJson(HttpListenerContext context, int status, object reply)
        {
            var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(reply));
            var acceptGzip = (context.Request.Headers["Accept-Encoding"] ?? "").Split(',')
                .Select(a => a.Replace(" ", ""))
                .Any(a => (a == "gzip" || a.StartsWith("gzip;")) && !a.EndsWith("q=0"));
            if (acceptGzip)
            {
                using (var packed = new MemoryStream())
                {
                    using (var gzip = new GZipStream(packed, CompressionMode.Compress))
                        gzip.Write(bytes, 0, bytes.Length);
                    bytes = packed.ToArray();
                }
                context.Response.AddHeader("Content-Encoding", "gzip");
            }
            Reply(context, status, bytes, "application/json; charset=utf-8");
        }

        private static void Reply(HttpListenerContext context, int status, byte[] bytes, string contentType)
        {
            var response = context.Response;
            response.StatusCode = status;
            response.ContentType = contentType;
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }

        #region Users and contacts

        private JObject FindUser(string email)
        {
            return _users.FirstOrDefault(u => string.Equals((string)u["email"], email, StringComparison.OrdinalIgnoreCase));
        }

        private object NewLogin(JObject user)
        {
            var token = Guid.NewGuid().ToString("N");
            _tokens[token] = (string)user["email"];
            return new { logintoken = token };
        }

        private object Login(Call call)
        {
            var token = call.Params["logintoken"];
            if (!string.IsNullOrEmpty(token))
            {
                UserOf(call);
                return new { logintoken = token };
            }
            var user = FindUser(call.Need("username"));
            if (user == null || (string)user["password"] != call.Need("password"))
                throw new ApiError(401, "InvalidLogin", "Wrong user name or password");
            return NewLogin(user);
        }

        private object LoginAs(string email)
        {
            var user = FindUser(email);
            if (user == null)
                throw new ApiError(401, "InvalidLogin", "No user signs in with that account");
            return NewLogin(user);
        }

        private JObject UserOf(Call call)
        {
            string email;
            if (!_tokens.TryGetValue(call.Need("logintoken"), out email))
                throw new ApiError(401, "InvalidLoginToken", "The login token is not valid");
            return FindUser(email);
        }

        private object UserGet(Call call)
        {
            var user = (JObject)UserOf(call).DeepClone();
            user.Remove("password");
            return new { user };
        }

        private List<Contact> ContactsOf(JObject user)
        {
            var email = (string)user["email"];
            if (!_contacts.ContainsKey(email))
                _contacts[email] = new List<Contact>();
            return _contacts[email];
        }

        private object ContactsAdd(Call call)
        {
            var user = UserOf(call);
            var contact = new Contact { contactid = Guid.NewGuid().ToString("N"), email = call.Need("email"), name = call.Params["name"], mobile = call.Params["mobile"] };
            ContactsOf(user).Add(contact);
            return new { contact };
        }

        private object ContactsUpdate(Call call)
        {
            var contactId = call.Need("contactid");
            var contact = ContactsOf(UserOf(call)).FirstOrDefault(c => c.contactid == contactId);
            if (contact == null)
                throw new ApiError(404, "NotFound", "No such contact: " + contactId);
            contact.name = call.Params["name"] ?? contact.name;
            contact.email = call.Params["email"] ?? contact.email;
            contact.mobile = call.Params["mobile"] ?? contact.mobile;
            return new { };
        }

        #endregion

        #region Transfers

        private static long Now()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }

        private static bool IsTrue(string value)
        {
            return string.Equals(value, "true", StringComparison.OrdinalIgnoreCase);
        }

        private Transfer FindTransfer(Call call)
        {
            Transfer transfer;
            if (!_transfers.TryGetValue(call.Need("transferid"), out transfer))
                throw new ApiError(404, "NotFound", "No such transfer");
            return transfer;
        }

        private Transfer TransferByKey(Call call)
        {
            var transfer = FindTransfer(call);
            if (transfer.key != call.Need("transferkey"))
                throw new ApiError(403, "InvalidTransferKey", "Wrong key for this transfer");
            return transfer;
        }

        private Transfer OwnTransfer(Call call)
        {
            var email = (string)UserOf(call)["email"];
            var transfer = FindTransfer(call);
            if (!string.Equals(transfer.owner, email, StringComparison.OrdinalIgnoreCase))
                throw new ApiError(403, "AccessDenied", "The transfer is not yours");
            return transfer;
        }

        private object TransferInitialize(Call call)
        {
            var p = call.Params;
            var transfer = new Transfer
            {
                id = Guid.NewGuid().ToString("N"),
                key = Guid.NewGuid().ToString("N"),
                owner = string.IsNullOrEmpty(p["logintoken"]) ? null : (string)UserOf(call)["email"],
                from = p["from"],
                to = (p["to"] ?? "").Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries).ToList(),
                subject = p["subject"],
                message = p["message"],
                password = string.IsNullOrEmpty(p["password"]) ? null : p["password"],
                days = int.Parse(p["days"] ?? "5"),
                notify = IsTrue(p["notify"]),
                confirmation = IsTrue(p["confirmation"]),
                source = p["source"],
                sourcedetails = p["sourcedetails"],
                sentdate = Now()
            };
            _transfers[transfer.id] = transfer;
            return new { transferid = transfer.id, transferkey = transfer.key, transferurl = call.BaseUrl + UploadPath };
        }

        private object TransferComplete(Call call)
        {
            var transfer = TransferByKey(call);
            transfer.status = "Complete";
            return new { downloadurl = call.BaseUrl + TransferPagePath + transfer.id };
        }

        private object TransferGet(Call call)
        {
            var transfer = FindTransfer(call);
            var password = call.Params["password"];
            if (transfer.password != null && transfer.password != password)
                throw new ApiError(401, "InvalidTransferPassword", password == null ? "The transfer asks for its password" : "Wrong password for the transfer");
            return new { transfer = Describe(call, transfer) };
        }

        private object TransferUpdate(Call call)
        {
            var p = call.Params;
            var transfer = OwnTransfer(call);
            transfer.subject = p["subject"] ?? transfer.subject;
            transfer.message = p["message"] ?? transfer.message;
            transfer.days = p["days"] != null ? int.Parse(p["days"]) : transfer.days;
            transfer.notify = p["notify"] != null ? IsTrue(p["notify"]) : transfer.notify;
            transfer.compressedfilestatus = p["compressedfilestatus"] ?? transfer.compressedfilestatus;
            transfer.torrentstatus = p["torrentstatus"] ?? transfer.torrentstatus;
            return new { };
        }

        private object TransferSentGet(Call call)
        {
            var email = (string)UserOf(call)["email"];
            var all = IsTrue(call.Params["getforallusers"]);
            var expired = IsTrue(call.Params["getexpired"]);
            var transfers = _transfers.Values
                .Where(t => all || string.Equals(t.owner, email, StringComparison.OrdinalIgnoreCase))
                .Where(t => expired || !t.IsExpired);
            return new { transfers = transfers.OrderBy(t => t.sentdate).Select(t => Describe(call, t)).ToList() };
        }

        private object TransferReceivedGet(Call call)
        {
            var email = (string)UserOf(call)["email"];
            var all = IsTrue(call.Params["getforallusers"]);
            // The client may send a fraction of a millisecond; sentdate is kept in whole milliseconds.
            var from = Math.Floor(double.Parse(call.Params["from"] ?? "0", System.Globalization.CultureInfo.InvariantCulture));
            var transfers = _transfers.Values
                .Where(t => all || t.to.Contains(email, StringComparer.OrdinalIgnoreCase))
                .Where(t => t.sentdate >= from);
            return new { transfers = transfers.OrderBy(t => t.sentdate).Select(t => Describe(call, t)).ToList() };
        }

        private object TransferRecipientsGet(Call call)
        {
            UserOf(call);
            var transfer = FindTransfer(call);
            var link = call.BaseUrl + TransferPagePath + transfer.id + "?email=";
            return new { recipients = transfer.to.Select(email => new { email, downloadlink = link + Uri.EscapeDataString(email) }).ToList() };
        }

        private static object Describe(Call call, Transfer t)
        {
            var files = t.files.Select(f => new
            {
                f.fileid, f.transferid, f.filename, filesize = f.data.LongLength, f.md5,
                downloadurl = call.BaseUrl + FileDownloadPath + f.fileid
            }).ToList();
            return new
            {
                t.id, t.from, t.to, t.subject, t.message, t.days, t.notify, t.status, t.source,
                t.sentdate, expiredate = t.ExpireDate, isexpired = t.IsExpired,
                url = call.BaseUrl + TransferPagePath + t.id,
                size = files.Sum(f => f.filesize), files, t.compressedfilestatus, t.torrentstatus
            };
        }

        #endregion

        #region Files

        /// <summary>
        /// Takes one chunk of a file, or a whole file, as the only part of a multipart body; the
        /// query says where it goes. The file joins its transfer once all its bytes are in.
        /// </summary>
        private object ReceiveFile(Call call, HttpListenerRequest request)
        {
            var data = ReadMultipartPart(request);
            var md5 = call.Need("md5");
            var p = call.Params;
            long offset = p["chunk"] != null ? long.Parse(p["chunk"]) * long.Parse(call.Need("chunksize")) : long.Parse(p["chunkpos"] ?? "0");
            lock (_lock)
            {
                var transfer = TransferByKey(call);
                if (Md5(data) != md5)
                    throw new ApiError(400, "ChecksumMismatch", "The MD5 does not match the bytes received");
                StoredFile file;
                if (!_files.TryGetValue(call.Need("fileid"), out file))
                {
                    file = new StoredFile { fileid = call.Need("fileid"), transferid = transfer.id, filename = call.Need("thefilename"), data = new byte[long.Parse(call.Need("totalsize"))] };
                    _files[file.fileid] = file;
                }
                Array.Copy(data, 0, file.data, offset, data.Length);
                file.received[offset] = data.Length;
                if (!file.complete && file.received.Values.Sum(n => (long)n) >= file.data.LongLength)
                {
                    file.complete = true;
                    file.md5 = Md5(file.data);
                    transfer.files.Add(file);
                }
            }
            return new { };
        }

        private static string Md5(byte[] data)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
                return Convert.ToBase64String(md5.ComputeHash(data));
        }

        /// <summary>
        /// The bytes of the body's first part. Its lines may end in CRLF or in a bare LF.
        /// </summary>
        private static byte[] ReadMultipartPart(HttpListenerRequest request)
        {
            var boundary = "--" + request.ContentType.Substring(request.ContentType.IndexOf("boundary=") + 9).Trim('"');
            byte[] body;
            using (var buffer = new MemoryStream())
            {
                request.InputStream.CopyTo(buffer);
                body = buffer.ToArray();
            }
            var crlf = Find(body, "\r\n\r\n", false);
            var lf = Find(body, "\n\n", false);
            var start = lf >= 0 && (crlf < 0 || lf < crlf) ? lf + 2 : crlf + 4;
            var end = Find(body, boundary, true);
            end -= body[end - 1] == '\n' ? (body[end - 2] == '\r' ? 2 : 1) : 0;
            var part = new byte[Math.Max(0, end - start)];
            Array.Copy(body, start, part, 0, part.Length);
            return part;
        }

        private static int Find(byte[] data, string text, bool last)
        {
            var pattern = Encoding.ASCII.GetBytes(text);
            var found = -1;
            for (var i = 0; i <= data.Length - pattern.Length; i++)
            {
                var j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j])
                    j++;
                if (j == pattern.Length)
                {
                    found = i;
                    if (!last)
                        break;
                }
            }
            return found;
        }

        #endregion

        private class Call
        {
            public NameValueCollection Params;
            public string BaseUrl;

            public string Need(string name)
            {
                var value = Params[name];
                if (string.IsNullOrEmpty(value))
                    throw new ApiError(400, "InputParameterMissing", "Required parameter missing: '" + name + "'");
                return value;
            }
        }

        private class ApiError : Exception
        {
            public readonly int HttpCode;
            public readonly string Status;

            public ApiError(int httpCode, string status, string message) : base(message)
            {
                HttpCode = httpCode;
                Status = status;
            }
        }

        private class Contact
        {
            public string contactid, name, email, mobile;
        }

        private class Transfer
        {
            public string id, key, owner, from, subject, message, password, source, sourcedetails, compressedfilestatus, torrentstatus;
            public string status = "Initialized";
            public List<string> to;
            public int days;
            public bool notify, confirmation;
            public long sentdate;
            public readonly List<StoredFile> files = new List<StoredFile>();

            public long ExpireDate
            {
                get { return sentdate + days * 86400000L; }
            }

            public bool IsExpired
            {
                get { return ExpireDate <= Now(); }
            }
        }

        private class StoredFile
        {
            public string fileid, transferid, filename, md5;
            public byte[] data;
            public bool complete;
            public readonly Dictionary<long, int> received = new Dictionary<long, int>();
        }
    }
}
