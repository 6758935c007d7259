// Stand-in for the online fax service (the fax API that ObrirenApi calls) and for the Indapass
// sign-in service (IndapassApi): one HttpListener on 127.0.0.1 that answers from users.txt beside
// it and from its own state. Sent faxes are stored in the folder "faxes" beside it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using BitMiracle.LibTiff.Classic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FaxService
{
    class User
    {
        public string Name;
        public string Password;
        public string[] Faxboxes;
    }

    class Fax
    {
        public User Owner;
        public string Number;
        public int Pages;
        public int Polls;
    }

    class Refusal : Exception
    {
        public Refusal(string reason) : base(reason) { }
    }

    static class Program
    {
        static Dictionary<string, User> users = new Dictionary<string, User>();
        // fax API sessions, by sid
        static Dictionary<string, User> sessions = new Dictionary<string, User>();
        // sign-in tokens from init_session (and logout), each good for one get_psid
        static HashSet<string> sessionTokens = new HashSet<string>();
        // sign-in sessions, by psid; null until login
        static Dictionary<string, User> psids = new Dictionary<string, User>();
        // tokens from request_token, each good for one auth3p_cpsid
        static Dictionary<string, User> cpsids = new Dictionary<string, User>();
        static Dictionary<string, Fax> faxes = new Dictionary<string, Fax>();
        static string faxFolder;
        static Encoding latin1 = Encoding.GetEncoding(28591);

        static int Main(string[] args)
        {
            int port;
            if (args.Length != 1 || !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("usage: FaxService.exe PORT");
                return 2;
            }
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            foreach (string line in File.ReadAllLines(Path.Combine(dir, "users.txt")))
            {
                string[] fields = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (fields.Length >= 2 && !fields[0].StartsWith("#"))
                    users[fields[0]] = new User { Name = fields[0], Password = fields[1], Faxboxes = fields.Skip(2).ToArray() };
            }
            faxFolder = Path.Combine(dir, "faxes");
            Directory.CreateDirectory(faxFolder);

            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("listening on http://127.0.0.1:{0}/", port);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                byte[] body;
                using (var ms = new MemoryStream())
                {
                    context.Request.InputStream.CopyTo(ms);
                    body = ms.ToArray();
                }
                string path = context.Request.Url.AbsolutePath;
                JObject answer = path.StartsWith("/api/")
                    ? SignIn(path.Substring(5), ParseForm(body))
                    : FaxApi(ParseMultipart(context.Request.ContentType, body));
                Console.WriteLine("{0} -> {1}", path, answer.ToString(Formatting.None));
                byte[] reply = Encoding.UTF8.GetBytes(answer.ToString(Formatting.None));
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(reply, 0, reply.Length);
                context.Response.Close();
            }
        }

        static string NewId()
        {
            return Guid.NewGuid().ToString("N");
        }

        // The fax API: {"onfax_result":{"ACTION":{"result":1,...}}}, or result 0 with a reason.
        static JObject FaxApi(Dictionary<string, byte[]> form)
        {
            string action = Text(form, "action") ?? "";
            JObject answer;
            try
            {
                answer = FaxAction(action, form);
                answer["result"] = 1;
            }
            catch (Refusal refusal)
            {
                answer = new JObject { ["result"] = 0, ["reason"] = refusal.Message };
            }
            return new JObject { ["onfax_result"] = new JObject { [action] = answer } };
        }

        static JObject FaxAction(string action, Dictionary<string, byte[]> form)
        {
            User user;
            Fax fax;
            switch (action)
            {
                case "login":
                    string username = Text(form, "username") ?? "";
                    if (!users.TryGetValue(username, out user) || user.Password != Text(form, "password"))
                        throw new Refusal("Wrong user name or password");
                    return SignedIn(user);
                case "auth3p_cpsid":
                    string cpsid = Text(form, "cpsid") ?? "";
                    if (Text(form, "cp") != "indapass" || !cpsids.TryGetValue(cpsid, out user))
                        throw new Refusal("Unknown sign-in token");
                    cpsids.Remove(cpsid);
                    return SignedIn(user);
                case "logout":
                    if (!sessions.Remove(Text(form, "sid") ?? ""))
                        throw new Refusal("Not signed in");
                    return new JObject();
                case "validation":
                    Validate(form);
                    return new JObject();
                case "send_fax":
                    user = Validate(form);
                    byte[] document;
                    form.TryGetValue("document", out document);
                    int pages = TiffPages(document);
                    if (pages.ToString() != Text(form, "pagescount"))
                        throw new Refusal("The document is not a TIFF of " + Text(form, "pagescount") + " pages");
                    string id = (Directory.GetFiles(faxFolder).Length + 1).ToString();
                    File.WriteAllBytes(Path.Combine(faxFolder, id + ".tif"), document);
                    faxes[id] = new Fax { Owner = user, Number = Text(form, "fax1"), Pages = pages };
                    return new JObject { ["fax_data"] = new JObject { ["faxid"] = id } };
                case "get_fax_status":
                    user = Session(form);
                    if (!faxes.TryGetValue(Text(form, "fax_id") ?? "", out fax) || fax.Owner != user)
                        throw new Refusal("Unknown fax");
                    // Waiting at the first poll, in progress at the next, then sent.
                    fax.Polls++;
                    return new JObject
                    {
                        ["fax_data"] = new JObject
                        {
                            ["position"] = fax.Polls <= 2 ? "outbox" : "sentbox",
                            ["in_progress"] = fax.Polls == 2,
                            ["disposition"] = 0,
                            ["status"] = string.Format("{0} page(s) to {1}", fax.Pages, fax.Number)
                        }
                    };
                default:
                    throw new Refusal("Unknown action");
            }
        }

        static JObject SignedIn(User user)
        {
            string sid = NewId();
            sessions[sid] = user;
            return new JObject { ["sid"] = sid, ["count"] = user.Faxboxes.Length, ["faxboxes"] = new JArray(user.Faxboxes) };
        }

        static User Session(Dictionary<string, byte[]> form)
        {
            User user;
            if (!sessions.TryGetValue(Text(form, "sid") ?? "", out user))
                throw new Refusal("Not signed in");
            return user;
        }

        static User Validate(Dictionary<string, byte[]> form)
        {
            User user = Session(form);
            int pages;
            if (!user.Faxboxes.Contains(Text(form, "fax_num")))
                throw new Refusal("Unknown faxbox");
            if (!Regex.IsMatch(Text(form, "fax1") ?? "", @"^\+?[0-9]+$"))
                throw new Refusal("Invalid fax number");
            if (!int.TryParse(Text(form, "pagescount"), out pages) || pages < 1)
                throw new Refusal("No pages to send");
            return user;
        }

        static int TiffPages(byte[] document)
        {
            if (document == null)
                return 0;
            using (Tiff tiff = Tiff.ClientOpen("document", "r", new MemoryStream(document), new TiffStream()))
                return tiff == null ? 0 : tiff.NumberOfDirectories();
        }

        static string Text(Dictionary<string, byte[]> form, string name)
        {
            byte[] value;
            return form.TryGetValue(name, out value) ? Encoding.UTF8.GetString(value) : null;
        }

        // multipart/form-data: each part is its header lines, a blank line, the content and a
        // line break; a part with a Content-Length header holds that many bytes.
        static Dictionary<string, byte[]> ParseMultipart(string contentType, byte[] body)
        {
            var form = new Dictionary<string, byte[]>();
            Match boundary = Regex.Match(contentType ?? "", "boundary=(.+)$");
            if (!boundary.Success)
                return form;
            string[] parts = latin1.GetString(body).Split(new[] { "--" + boundary.Groups[1].Value }, StringSplitOptions.None);
            foreach (string part in parts.Skip(1))
            {
                Match head = Regex.Match(part, "^\r?\n((?:.+\r?\n)*?)\r?\n", RegexOptions.None);
                Match name = Regex.Match(head.Groups[1].Value, "name=\"([^\"]*)\"");
                if (!head.Success || !name.Success)
                    continue;
                string content = part.Substring(head.Length);
                Match length = Regex.Match(head.Groups[1].Value, @"Content-Length: (\d+)");
                content = length.Success
                    ? content.Substring(0, int.Parse(length.Groups[1].Value))
                    : Regex.Replace(content, "\r?\n$", "");
                form[name.Groups[1].Value] = latin1.GetBytes(content);
            }
            return form;
        }

        // The sign-in API's form: key=value pairs joined by '&', each URL-encoded.
        static Dictionary<string, string> ParseForm(byte[] body)
        {
            var form = new Dictionary<string, string>();
            foreach (string pair in Encoding.ASCII.GetString(body).Split('&'))
            {
                int eq = pair.IndexOf('=');
                if (eq > 0)
                    form[WebUtility.UrlDecode(pair.Substring(0, eq))] = WebUtility.UrlDecode(pair.Substring(eq + 1));
            }
            return form;
        }

        // The sign-in API: {"result":"success","content":{...}}, or result "error" with an errorCode.
        static JObject SignIn(string action, Dictionary<string, string> form)
        {
            string psid, json;
            form.TryGetValue("psid", out psid);
            psid = psid ?? "";
            JObject parameters = form.TryGetValue("params", out json) ? JObject.Parse(json) : new JObject();
            User user;
            string token = NewId();
            switch (action)
            {
                case "init_session":
                    sessionTokens.Add(token);
                    return Success("token", token);
                case "get_psid":
                    if (!sessionTokens.Remove((string)parameters["token"] ?? ""))
                        return Error(401);
                    psids[token] = null;
                    return Success("psid", token);
                case "login":
                    if (!psids.ContainsKey(psid))
                        return Error(401);
                    if (!users.TryGetValue(WebUtility.UrlDecode((string)parameters["username"] ?? ""), out user)
                        || user.Password != (string)parameters["password"])
                        return Error(204);
                    psids[psid] = user;
                    return new JObject { ["result"] = "success", ["messageType"] = "Success" };
                case "request_token":
                    if (!psids.TryGetValue(psid, out user) || user == null)
                        return Error(401);
                    cpsids[token] = user;
                    return Success("token", token);
                case "logout":
                    if (!psids.Remove(psid))
                        return Error(401);
                    sessionTokens.Add(token);
                    return Success("token", token);
                default:
                    return Error(404);
            }
        }

        static JObject Success(string key, string value)
        {
            return new JObject { ["result"] = "success", ["content"] = new JObject { [key] = value } };
        }

        static JObject Error(int code)
        {
            return new JObject { ["result"] = "error", ["errorCode"] = code };
        }
    }
}
