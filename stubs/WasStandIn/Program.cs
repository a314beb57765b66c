// Stand-in for the WAS, the account and device web server, which this machine lacks: an HTTP server
// on 127.0.0.1 that speaks what the clients' RestApi builds and parses:
//   POST /v1/{section}/{command}.json, form-encoded, header Authorization: ApiKey api_key="<key>"
//   200 {"result":{"status":"success","data":...}} or {"result":{"status":"fail","code":N}}
// It keeps accounts, API keys, devices, payments and notices in memory and answers from them.
// Times are seconds since 1970-01-01 UTC. A new account is unpaid: its premium runs out when it is
// made, and only payment/register, a client's own call, moves it on by its term in months; it
// refuses every coupon. Each push_send is written to standard output as
// "push_send <device_key> <message_type> <message>", and each new password that reset_password
// sets (the real server mails it) as "reset_password <email> <password>".
//   WasStandIn.exe --port N [--version 1.0.0] [--maintenance true] [--message TEXT]
// Codes: 1001 a parameter is missing, 1002 the email is taken, 1003 no such account, 1005 wrong
// password, 1202 no or an unknown API key, 2001 no such device, 3001 an invalid coupon, 4001 no
// such notice.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WasStandIn
{
    public class WasException : Exception
    {
        public int Code { get; }
        public WasException(int code) : base("was error " + code) { Code = code; }
    }

    public class Account
    {
        public string Email, Password, SubEmail = "", Lang = "", Country = "";
        public long Created, Updated, ExpireDate;
        public readonly Dictionary<string, JObject> Devices = new Dictionary<string, JObject>();
        public readonly List<JObject> Payments = new List<JObject>();
    }

    public class Program
    {
        private readonly Dictionary<string, Account> _accounts = new Dictionary<string, Account>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, Account> _keys = new Dictionary<string, Account>();
        private readonly List<JObject> _notices = new List<JObject>();
        private readonly Dictionary<string, string> _options;
        private int _nextNotice = 1;

        public Program(Dictionary<string, string> options)
        {
            _options = options;
        }

        public static int Main(string[] args)
        {
            var options = new Dictionary<string, string>();
            for (int i = 0; i + 1 < args.Length; i += 2)
                options[args[i].TrimStart('-')] = args[i + 1];
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + options["port"] + "/");
            listener.Start();
            Console.WriteLine("WAS stand-in on http://127.0.0.1:" + options["port"]);
            var was = new Program(options);
            while (true)
            {
                var context = listener.GetContext();
                string body;
                lock (was) body = was.Handle(context.Request);
                var bytes = Encoding.UTF8.GetBytes(body);
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        private static long Now => DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        public string Handle(HttpListenerRequest request)
        {
            var parts = request.Url.AbsolutePath.Trim('/').Split('/');
            NameValueCollection form;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                form = HttpUtility.ParseQueryString(reader.ReadToEnd());
            var auth = request.Headers["Authorization"] ?? "";
            var key = auth.Contains("api_key=\"") ? auth.Split('"')[1] : null;
            try
            {
                if (parts.Length != 3 || parts[0] != "v1" || !parts[2].EndsWith(".json"))
                    throw new WasException(1001);
                var data = Call(parts[1], parts[2].Substring(0, parts[2].Length - 5), form, key);
                return JsonConvert.SerializeObject(new { result = new { status = "success", data } });
            }
            catch (WasException e)
            {
                return JsonConvert.SerializeObject(new { result = new { status = "fail", code = e.Code } });
            }
        }

        private static string Need(NameValueCollection form, string name)
        {
            var value = form[name];
            if (string.IsNullOrEmpty(value)) throw new WasException(1001);
            return value;
        }

        private Account Session(string key)
        {
            if (key == null || !_keys.TryGetValue(key, out var account)) throw new WasException(1202);
            return account;
        }

        private Account Find(string email)
        {
            if (!_accounts.TryGetValue(email, out var account)) throw new WasException(1003);
            return account;
        }

        private JObject Device(Account account, string deviceKey)
        {
            if (!account.Devices.TryGetValue(deviceKey, out var device)) throw new WasException(2001);
            return device;
        }

        private JObject Notice(string idx)
        {
            var notice = _notices.FirstOrDefault(n => (string)n["announce_idx"] == idx);
            if (notice == null) throw new WasException(4001);
            return notice;
        }

        private object Call(string section, string command, NameValueCollection form, string key)
        {
            switch (section + "/" + command)
            {
                case "system/info_type":
                    return new
                    {
                        version = _options.TryGetValue("version", out var v) ? v : "1.0.0",
                        update_url = "http://127.0.0.1/update",
                        setup_url = "http://127.0.0.1/setup",
                        maintenance = _options.TryGetValue("maintenance", out var m) && m == "true",
                        message = _options.TryGetValue("message", out var msg) ? msg : "",
                        last_announce_time = _notices.Count == 0 ? 0 : _notices.Max(n => (long)n["created_time"]),
                    };
                case "system/rules_contents":
                    return new { contents = "Rules of " + Need(form, "rules_type") + " (" + form["lang"] + ")" };
                case "system/extension_list":
                    return new { list = new { document = new[] { "doc", "docx", "pdf", "txt" }, image = new[] { "jpg", "png" } } };
                case "system/push_send":
                    Session(key);
                    Console.WriteLine("push_send {0} {1} {2}", Need(form, "device_key"), form["message_type"], form["message"]);
                    return null;
                case "account/register":
                    var email = Need(form, "email");
                    if (_accounts.ContainsKey(email)) throw new WasException(1002);
                    _accounts[email] = new Account
                    {
                        Email = email, Password = Need(form, "password"), Country = form["country"] ?? "", Lang = form["lang"] ?? "",
                        Created = Now, Updated = Now, ExpireDate = Now,
                    };
                    return null;
                case "account/login":
                    var account = Find(Need(form, "email"));
                    if (account.Password != Need(form, "password")) throw new WasException(1005);
                    var apiKey = Guid.NewGuid().ToString("N");
                    _keys[apiKey] = account;
                    return new { email = account.Email, api_key = apiKey };
                case "account/logout":
                    Session(key);
                    _keys.Remove(key);
                    return null;
                case "account/reset_password":
                    var reset = Find(Need(form, "email"));
                    reset.Password = Guid.NewGuid().ToString("N").Substring(0, 8);
                    Console.WriteLine("reset_password {0} {1}", reset.Email, reset.Password);
                    return null;
                case "account/profile":
                    var a = Session(key);
                    return new
                    {
                        email = a.Email, sub_email = a.SubEmail, created_time = a.Created, updated_time = a.Updated,
                        expire_date = a.ExpireDate, expire_remain_time = Math.Max(0, a.ExpireDate - Now), lang = a.Lang, country = a.Country,
                    };
                case "account/update_password":
                    var p = Session(key);
                    if (p.Password != Need(form, "password")) throw new WasException(1005);
                    p.Password = Need(form, "new_password");
                    p.Updated = Now;
                    return null;
                case "account/update_sub_email":
                    Session(key).SubEmail = form["sub_email"] ?? "";
                    return null;
                case "account/update_locale":
                    var l = Session(key);
                    l.Lang = form["lang"] ?? "";
                    l.Country = form["country"] ?? "";
                    return null;
                case "account/drop":
                    var d = Session(key);
                    if (d.Password != Need(form, "password")) throw new WasException(1005);
                    _accounts.Remove(d.Email);
                    foreach (var k in _keys.Where(x => x.Value == d).Select(x => x.Key).ToList()) _keys.Remove(k);
                    return null;
                case "device/register":
                    var owner = Session(key);
                    var device = new JObject
                    {
                        ["host_key"] = "", ["device_name"] = "", ["auth_key"] = "", ["notification_id"] = "", ["users_idx"] = 1,
                        ["host_nat_ip"] = "0", ["host_nat_port"] = 0, ["host_local_ip"] = "0", ["host_local_port"] = 0,
                        ["device_nat_ip"] = "0", ["device_nat_port"] = 0, ["device_local_ip"] = "0", ["device_local_port"] = 0,
                        ["indexing_status"] = 0, ["created_time"] = Now,
                    };
                    foreach (string name in form)
                        device[name] = name.EndsWith("_port") || name == "device_kind" || name == "indexing_status" ? (JToken)int.Parse(form[name]) : form[name];
                    owner.Devices[Need(form, "device_key")] = device;
                    return null;
                case "device/remove":
                    var r = Session(key);
                    Device(r, Need(form, "device_key"));
                    r.Devices.Remove(form["device_key"]);
                    return null;
                case "device/remove_all":
                    Session(key).Devices.Clear();
                    return null;
                case "device/list":
                    return new { total = Session(key).Devices.Count, list = Session(key).Devices.Values.Skip(int.Parse(form["offset"] ?? "0")).Take(int.Parse(form["limit"] ?? "20")) };
                case "device/profile":
                    return Device(Session(key), Need(form, "device_key"));
                case "device/status_registered":
                    var deviceKey = Need(form, "device_key");
                    var owners = key != null ? new[] { Session(key) } : _accounts.Values.ToArray();
                    return new { registered = owners.Any(o => o.Devices.ContainsKey(deviceKey)) };
                case "device/update_host":
                case "device/update_auth_key":
                case "device/update_indexing_status":
                case "device/update_notification_id":
                    var field = command.Substring("update_".Length);
                    var target = Device(Session(key), Need(form, "device_key"));
                    target[field] = field == "indexing_status" ? (JToken)int.Parse(Need(form, field)) : form[field] ?? "";
                    return null;
                case "payment/register":
                    var payer = Session(key);
                    var term = int.Parse(Need(form, "term"));
                    if (Need(form, "payment_type") == "3") throw new WasException(3001);
                    var payment = new JObject
                    {
                        ["payment_type"] = int.Parse(Need(form, "payment_type")), ["payment_key"] = Need(form, "payment_key"),
                        ["created_time"] = Now, ["term"] = term, ["description"] = form["description"] ?? "",
                    };
                    payer.Payments.Add(payment);
                    payer.ExpireDate = DateTimeOffset.FromUnixTimeSeconds(Math.Max(payer.ExpireDate, Now)).AddMonths(term).ToUnixTimeSeconds();
                    return payment;
                case "payment/list":
                    return new { total = Session(key).Payments.Count, list = Session(key).Payments.Skip(int.Parse(form["offset"] ?? "0")).Take(int.Parse(form["limit"] ?? "20")) };
                case "announce/post":
                case "announce/modify":
                    Session(key);
                    var notice = command == "post" ? new JObject { ["announce_idx"] = (_nextNotice++).ToString(), ["created_time"] = Now } : Notice(Need(form, "announce_idx"));
                    foreach (var name in new[] { "category", "title", "content", "url", "lang" }) notice[name] = form[name] ?? "";
                    notice["platform"] = int.Parse(form["platform"] ?? "0");
                    notice["updated_time"] = Now;
                    if (command == "post") _notices.Add(notice);
                    return null;
                case "announce/delete":
                    Session(key);
                    _notices.Remove(Notice(Need(form, "announce_idx")));
                    return null;
                case "announce/content":
                    Session(key);
                    return Notice(Need(form, "announce_idx"));
                case "announce/list":
                    Session(key);
                    var platform = int.Parse(form["platform"] ?? "0");
                    var found = _notices.Where(n => (form["category"] == null || (string)n["category"] == form["category"])
                                                    && (form["lang"] == null || (string)n["lang"] == form["lang"])
                                                    && (form["platform"] == null || ((int)n["platform"] & platform) != 0))
                        .OrderByDescending(n => (long)n["created_time"]).ToList();
                    return new { total = found.Count, list = found.Skip(int.Parse(form["offset"] ?? "0")).Take(int.Parse(form["limit"] ?? "20")) };
                default:
                    throw new WasException(1001);
            }
        }
    }
}
