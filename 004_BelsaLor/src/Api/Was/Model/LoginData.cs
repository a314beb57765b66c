/*
 * Pairs an account email with its key, under the JSON names email and api_key.
 */
namespace BelsaLor.Api.Was.Model
{
    using Newtonsoft.Json;

    public class LoginData
    {
        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("api_key")]
        public string ApiKey { get; set; }
    }
}
