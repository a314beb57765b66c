/*
 * Wraps a JSON-over-HTTP API. Each call posts form-encoded parameters to
 * BaseUrl/section/command.json, checks the HTTP status, parses the body as dynamic JSON, checks
 * result.status, and returns result.data either as a dynamic value or deserialized into T. The
 * overloads without a section take the section, command and whether to send the API key from a
 * RestAttribute on the WasApi member named like the calling method. Failures are logged and then
 * thrown as exceptions.
 */
using BelsaLor.Exceptions;
using BelsaLor.Localization;
using BelsaLor.Utils;
using log4net;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace BelsaLor.Api.Was
{
    public class RestApi
    {
        protected string BaseUrl;
        public string ApiKey { get; set; }
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public RestApi()
        {
            // Built once per instance, so an ApiDomain of D gives the base URL "D/v1".
            BaseUrl = string.Format("{0}/{1}", BelsaLor.Env.EnvServer.Instance.ApiDomain, "v1");
        }

        public virtual dynamic CallApi(string section, string command, Dictionary<string, object> paramsMap, string apiKey)
        {
            var client = GetRestClient(apiKey);
            var request = GetRestRequest(section, command, paramsMap);

            IRestResponse response = client.Execute(request);
            HttpErrorHandling(response);

            string content = response.Content;
            dynamic json = JsonConvert.DeserializeObject<dynamic>(content);

            LogUtil.Debug(Logger, json.ToString());
            ApiErrorHandling(json);
            return json.result.data;
        }

        /// <summary>
        /// CallerMemberName fills methodName with the caller's name, so this only resolves when
        /// called from a method whose name matches an attributed WasApi member. It returns null
        /// rather than throwing when no attribute is found.
        /// </summary>
        public virtual dynamic CallApi(Dictionary<string, object> paramsMap = null, [CallerMemberName]string methodName = null)
        {
            RestAttribute restAttribute = GetRestAttribute(methodName);
            if (restAttribute == null) return null;
            // When UseAuth is false, a null key is passed, so no Authorization header is sent.
            return CallApi(restAttribute.Section, restAttribute.Command, paramsMap, restAttribute.UseAuth ? ApiKey : null);
        }

        public virtual T CallApi<T>(string section, string command, Dictionary<string, object> paramsMap, string apiKey)
        {
            var client = GetRestClient(apiKey);
            var request = GetRestRequest(section, command, paramsMap);

            IRestResponse response = client.Execute(request);
            HttpErrorHandling(response);

            string content = response.Content;
            dynamic json = JsonConvert.DeserializeObject<dynamic>(content);
            LogUtil.Debug(Logger, json.ToString());
            ApiErrorHandling(json);
            // The data node is turned back into JSON text by ToString, then deserialized into T.
            return JsonConvert.DeserializeObject<T>(json.result.data.ToString());
        }

        public virtual T CallApi<T>(Dictionary<string, object> paramsMap = null, [CallerMemberName]string methodName = null)
        {
            RestAttribute restAttribute = GetRestAttribute(methodName);
            // This returns default(T), which is null or zero, when the attribute lookup fails.
            if (restAttribute == null) return default(T);
            return CallApi<T>(restAttribute.Section, restAttribute.Command, paramsMap, restAttribute.UseAuth ? ApiKey : null);
        }

        /// <summary>
        /// A new client is built for every call, so a change to ApiKey applies to the next request.
        /// Only a null key skips the header, and an empty string still adds it.
        /// </summary>
        protected virtual RestClient GetRestClient(string apiKey)
        {
            var client = new RestClient(BaseUrl);
            if(apiKey != null)
            {
                client.AddDefaultHeader("Authorization", string.Format("ApiKey api_key=\"{0}\"", apiKey));
            }
            client.AddDefaultHeader("Content-Type", "application/x-www-form-urlencoded; charset=UTF-8");
            return client;
        }

        protected virtual RestRequest GetRestRequest(string section, string command, Dictionary<string, object> paramsMap)
        {
            // The placeholders are filled below, so section "a" and command "b" post to
            // BaseUrl/a/b.json.
            var request = new RestRequest("/{section}/{command}.json", Method.POST);
            request.AddUrlSegment("section", section);
            request.AddUrlSegment("command", command);
            LogUtil.Debug(Logger, "WasApi : {0}/{1}/{2}.json", BaseUrl, section, command);

            // With a null map, the request is posted with no body parameters.
            if (paramsMap == null) return request;

            foreach(var key in paramsMap.Keys)
            {
                request.AddParameter(key, paramsMap[key]);
                // Every parameter value, including the key-related ones, is written to the debug
                // log.
                LogUtil.Debug(Logger, "Parameter : {0}={1}", key, paramsMap[key]);  
            }

            return request;
        }

        protected virtual RestAttribute GetRestAttribute(string methodName)
        {
            if (string.IsNullOrEmpty(methodName)) return null;
            Type type = typeof(WasApi);
            // The name match is exact and case-sensitive. Overloads share a name, so only the
            // first member returned is checked for the attribute.
            MemberInfo memberInfo = type.GetMembers().FirstOrDefault(memberInfo2 => methodName.Equals(memberInfo2.Name));
            if (memberInfo == null) return null;
            return Attribute.GetCustomAttribute(memberInfo, typeof(RestAttribute)) as RestAttribute;
        }

        protected void HttpErrorHandling(IRestResponse response)
        {
            // Any status other than 200 is an error here, including other 2xx codes.
            if(response.StatusCode != HttpStatusCode.OK)
            {
                string errMessage;
                // Only 404 maps to WasConnectionException, and every other status throws a plain
                // Exception.
                if (response.StatusCode == HttpStatusCode.NotFound)
                {
                    errMessage = string.Format("Server error (HTTP {0}: {1}).", response.StatusCode, response.StatusDescription);
                    var exception = new WasConnectionException(errMessage);
                    LogUtil.Error(Logger, string.Format("Was Api Error : {0}", errMessage), exception);
                    throw exception;
                }
                else
                {
                    errMessage = string.Format("Server error (HTTP {0}: {1}).", response.StatusCode, response.StatusDescription);
                    var exception = new Exception(errMessage);
                    LogUtil.Error(Logger, string.Format("Was Api Error : {0}", errMessage), exception);
                    throw exception;
                }
            }
        }

        protected void ApiErrorHandling(dynamic json)
        {
            var status = json.result.status;
            // Any status value other than "success" is treated as a failure and goes to the code
            // lookup.
            if(status == "success")
            {
                return;
            }
            else
            {
                int errcode = json.result.code;
                // The resource key is built from the numeric code, so code 12 looks up
                // "was_error_12". When that resource is missing, a generic message with the code
                // is used.
                string langCode = string.Format("was_error_{0}", Convert.ToInt32(errcode));
                string errMessage = Localize.ResourceManager.GetString(langCode) ?? string.Format("(Error Code : {0}) Server Error", errcode);
                var exception = new WasApiException(errcode, errMessage);
                LogUtil.Error(Logger, string.Format("Was Api Error : {0}", errMessage), exception);
                throw exception;
            }
        }
    }
}
