using System;
using System.Collections.Generic;
using System.Net;
using Microsoft.Win32;
using BelsaLor.Exceptions;
using Newtonsoft.Json;
using RestSharp;

namespace fenlania.Was
{
	/// <summary>
	/// API 관련 공용 함수
	/// </summary>
	public abstract class RestApi
	{
		private static readonly string ServerDomain = (string)Registry.GetValue(@"HKEY_CURRENT_USER\Software\BelsaLor", "ServerDomain", null) ?? "https://www.service.example";

		/// <summary>
		/// API Key 값 리턴.
		/// </summary>
		protected abstract string GetApiKey();

		/// <summary>
		/// API Key가 유효하지 않을 때 호출되는 함수
		/// </summary>
		protected abstract void InvalidApiKey();


		/// <summary>
		/// 서버 API 호출
		/// </summary>
		/// <param name="section">Main path</param>
		/// <param name="command">Sub path</param>
		/// <param name="paramsMap">Parameter (key=var_name, value=value)</param>
		/// <returns>RestAPI JSON return value</returns>
		public object CallApi(string section, string command, Dictionary<string, object> paramsMap)
		{
			var baseUri = $"{ServerDomain}/v1";

			var restClient = new RestClient(baseUri);

			var apiKey = this.GetApiKey();

			// A null key sends no Authorization header, but an empty string still sends one.
			if (apiKey != null)
			{
				restClient.AddDefaultHeader("Authorization", $"ApiKey api_key=\"{apiKey}\"");
			}

			restClient.AddDefaultHeader("Content-Type", "application/x-www-form-urlencoded; charset=UTF-8");

			// The section and command are filled into this template, so "user" and "login" become
			// /v1/user/login.json.
			var req = new RestRequest("/{section}/{command}.json", Method.POST);

			req.AddUrlSegment("section", section);
			req.AddUrlSegment("command", command);

			if (paramsMap != null)
			{
				foreach (var key in paramsMap.Keys)
				{
					req.AddParameter(key, paramsMap[key]);
				}
			}

			var response = restClient.Execute(req);

			// Any status other than 200 throws here, including other 2xx codes and failed
			// connections, which RestSharp reports with no HTTP status.
			if (response.StatusCode != HttpStatusCode.OK)
			{
				var msg = $"Server error (HTTP {response.StatusCode}: {response.StatusDescription}).";
				throw new Exception(msg);
			}

			var json = response.Content;

			var deserialized = JsonConvert.DeserializeObject<dynamic>(json);
			// The response body must contain a "result" object, because every call reads its
			// status and data.
			var status = deserialized.result.status;
			var result = deserialized.result;
			//status가 success가 아닐 때
			if (status != "success")
			{
				int errorCode = Convert.ToInt32(result.code);

				//WAS API에서 invalid API key가 발생하면
				if (errorCode == 1202)
				{
					// invalid API key 발생 함수 호출 (Override함)
					this.InvalidApiKey();
				}

				// The coded exception is still thrown after the invalid-key hook runs, so callers
				// always see the failure.
				var errorName = $"err_was_{errorCode}";

				throw new WasApiException(errorCode, errorName);
			}
			return deserialized.result.data;
		}
	}
}
