/*
 * Shared API settings plus the data shapes exchanged with the license API. BaseInfo holds the base
 * URL, credentials and generator id that LicenseApiService inherits and uses to build its
 * authorized HttpClient. LicenseInfo and ActivationData are filled field by field from responses,
 * and the two records are the trial generator's request and response bodies.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;

namespace LicenseManagerForRvt.Helpers
{
    public class BaseInfo
    {
        /// <summary>
        /// Read once when the type is first used; changing LICENSE_API_BASE_URL later has no effect
        /// on a running process.
        /// </summary>
        public static readonly string ApiBaseUrl = Environment.GetEnvironmentVariable("LICENSE_API_BASE_URL") ?? "https://licenses.example/wp-json/lmfwc/v2";

        private static readonly string PublicKey = "YOUR_CONSUMER_KEY";
        private static readonly string SecretKey = "YOUR_CONSUMER_SECRET";
        protected static readonly string Generator = "22";

        public static HttpClient CreateAuthorizedClient()
        {
            var client = new HttpClient();
            // Basic authentication: "key:secret" as ASCII, Base64-encoded, sent with every request
            // made by the returned client.
            string authInfo = Convert.ToBase64String(Encoding.ASCII.GetBytes($"{PublicKey}:{SecretKey}"));
            client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", authInfo);
            return client;
        }

        /// <summary>
        /// Empty or whitespace input gives "", text that is not JSON is returned unchanged, and
        /// valid JSON is re-serialized indented.
        /// </summary>
        public static string FormatJson(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
                return string.Empty;

            try
            {
                var parsedJson = Newtonsoft.Json.Linq.JToken.Parse(json);
                return Newtonsoft.Json.JsonConvert.SerializeObject(parsedJson, Newtonsoft.Json.Formatting.Indented);
            }
            catch
            {
                return json;
            }
        }
    }

    public class LicenseInfo
    {
        public int? id { get; set; }
        public int? orderId { get; set; }
        public int? productId { get; set; }
        public int? userId { get; set; }
        public string licenseKey { get; set; }
        public string expiresAt { get; set; }
        /// <summary>
        /// Declared double but filled only from integer tokens by ReadInt.
        /// </summary>
        public double? validFor { get; set; }
        public int? source { get; set; }
        public int? status { get; set; }
        public int? timesActivated { get; set; }
        public int? timesActivatedMax { get; set; }
        public string createdAt { get; set; }
        public int? createdBy { get; set; }
        public string updatedAt { get; set; }
        public int? updatedBy { get; set; }

        public ActivationData activationData { get; set; }
    }

    public class ActivationData
    {
        public int id { get; set; }
        public string token { get; set; }
        public int license_id { get; set; }
        public string label { get; set; }
        public int source { get; set; }
        public string ip_address { get; set; }
        public string user_agent { get; set; }
        public string meta_data { get; set; }
        public string created_at { get; set; }
        public string updated_at { get; set; }
        public string deactivated_at { get; set; }
    }

    /// <summary>
    /// GenerateTrialAsync checks success, then takes data[0] as the new key.
    /// </summary>
    public record GeneratorResponse(bool success, List<string> data);

    /// <summary>
    /// JsonProperty maps each member to the API's snake_case name; null ids are dropped when
    /// serialized with NullValueHandling.Ignore.
    /// </summary>
    public record Payload(
    [property: Newtonsoft.Json.JsonProperty("amount")] int Amount,
    [property: Newtonsoft.Json.JsonProperty("save")] bool Save,
    [property: Newtonsoft.Json.JsonProperty("status")] string Status,
    [property: Newtonsoft.Json.JsonProperty("order_id")] string OrderId,
    [property: Newtonsoft.Json.JsonProperty("user_id")] string UserId,
    [property: Newtonsoft.Json.JsonProperty("product_id")] string ProductId
);
}
