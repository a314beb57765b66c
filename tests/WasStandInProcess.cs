/*
 * Starts WasStandIn.exe through StandIn on a loopback port and gives tests a form-posting client
 * for its /v1 JSON API. Post and PostTo add an ApiKey Authorization header when a key is given,
 * and return result.data or throw on any other status than "success". SignUp chains register and
 * login into a key for later calls.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Tests
{
    /// <summary>The WAS stand-in on a free loopback port, with a client for setting up its data.</summary>
    public sealed class WasStandInProcess : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so the port is already chosen when
        /// it is passed to WasStandIn.exe.
        /// </summary>
        public int Port { get; } = TempDir.FreePort();
        public string Url => "http://127.0.0.1:" + Port;
        public StandIn StandIn { get; }

        public WasStandInProcess(string options = "")
        {
            StandIn = new StandIn("WasStandIn.exe", $"--port {Port} {options}");
        }

        /// <summary>Posts a form to /v1/{section}/{command}.json and returns result.data.</summary>
        public JToken Post(string path, string apiKey, params string[] fields) => PostTo(Url, path, apiKey, fields);

        public static JToken PostTo(string url, string path, string apiKey, params string[] fields)
        {
            using (var client = new WebClient())
            {
                if (apiKey != null) client.Headers["Authorization"] = $"ApiKey api_key=\"{apiKey}\"";
                var form = new NameValueCollection();
                // Fields go in name, value pairs: ("email", "a", "password", "b") gives email=a
                // and password=b; an odd last field is dropped and a repeated name keeps its last
                // value.
                for (var i = 0; i + 1 < fields.Length; i += 2) form[fields[i]] = fields[i + 1];
                var result = JObject.Parse(Encoding.UTF8.GetString(client.UploadValues($"{url}/v1/{path}.json", form)))["result"];
                if ((string)result["status"] != "success") throw new InvalidOperationException("was error " + result["code"]);
                return result["data"];
            }
        }

        /// <summary>Registers an account and returns a signed-in API key.</summary>
        public string SignUp(string email, string password)
        {
            Post("account/register", null, "email", email, "password", password, "country", "KR", "lang", "en");
            return (string)Post("account/login", null, "email", email, "password", password, "device_key", "test")["api_key"];
        }

        public void Dispose() => StandIn.Dispose();
    }
}
