/*
 * Talks to a license web API over HTTP to activate and look up license keys, ping the server and
 * generate a trial key. Every request goes through one HttpClient with Basic authentication, built
 * from the base URL, credentials and generator id inherited from BaseInfo. Activation and lookup
 * pass the response to ParseResponseAsync, which returns a LicenseInfo only when the body reports
 * success with an integer id, and otherwise null plus text saying why. Most public methods catch
 * exceptions and return them as message text; GenerateTrialAsync lets them propagate.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace LicenseManagerForRvt.Helpers
{
    public class LicenseApiService : BaseInfo
    {
        private readonly HttpClient _client;

        /// <summary>
        /// The client is created once per instance and reused for every call, so the authorization
        /// header is set only here.
        /// </summary>
        public LicenseApiService()
        {
            _client = CreateAuthorizedClient();
        }

        public Task<(LicenseInfo, string)> ActivateLicenseAsync(string licenseKey, string instance)
        {
            return SendLicenseRequestAsync("activate", licenseKey, instance);
        }

        public async Task<(bool, string)> GenerateTrialAsync()
        {
            // Requests one key (amount 1), saved on the server with status "active"; the three
            // null ids are left out of the JSON by NullValueHandling.Ignore rather than sent as
            // null.
            var payload = new Payload(1, true, "active", null, null, null);
            var settings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore,
                Formatting = Newtonsoft.Json.Formatting.Indented
            };
            string jsonBody = JsonConvert.SerializeObject(payload, settings);
            var content = new StringContent(jsonBody, Encoding.UTF8, "application/json");

            string url = $"{ApiBaseUrl}/generators/{Generator}/generate";
            // With no try/catch here, network errors and a success body that is not valid JSON
            // reach the caller as exceptions.
            HttpResponseMessage response = await _client.PostAsync(url, content);
            string result = await response.Content.ReadAsStringAsync();

            if (response.IsSuccessStatusCode)
            {
                var generatorResponse = JsonConvert.DeserializeObject<GeneratorResponse>(result);
                // Yields (true, first key) when success is true and data has items, (true, "")
                // when success is true but data is null or empty, and (false, "") otherwise.
                return generatorResponse?.success == true ? (true, generatorResponse.data?.Count >= 1 ? generatorResponse.data[0] : string.Empty) : (false, string.Empty);
            }
            else
            {
                return (false, string.Empty);
            }
        }

        public async Task<(LicenseInfo, string)> RetrieveLicenseAsync(string licenseKey)
        {
            try
            {
                // EscapeDataString keeps a key containing slashes or spaces inside one path
                // segment; a null key throws here and the catch returns its message.
                string url = $"{ApiBaseUrl}/licenses/{Uri.EscapeDataString(licenseKey)}";
                HttpResponseMessage response = await _client.GetAsync(url);

                // Unlike ParseResponseAsync, a failed status reports code and reason, e.g. "HTTP
                // 404 Not Found", instead of the body.
                if (!response.IsSuccessStatusCode)
                    return (null, $"HTTP {(int)response.StatusCode} {response.ReasonPhrase}");

                return await ParseResponseAsync(response);
            }
            catch (Exception ex)
            {
                return (null, ex.Message);
            }
        }

        public async Task<(bool, string, string)> PingAsync(string licenseKey)
        {
            try
            {
                // The key is sent under plugin_key, not license_key as in the license requests.
                var payload = new { plugin_key = licenseKey };
                var jsonContent = new StringContent(
                    JsonConvert.SerializeObject(payload),
                    Encoding.UTF8,
                    "application/json"
                );

                HttpResponseMessage response = await _client.PostAsync($"{ApiBaseUrl}/products/ping", jsonContent);
                string content = await response.Content.ReadAsStringAsync();

                if (response.IsSuccessStatusCode)
                {
                    return (true, "✅ Ping successful! Server is reachable.", content);
                }

                // On failure a "message" field in the error body is preferred; a body that is not
                // JSON is swallowed by the empty catch and falls through to the generic text.
                try
                {
                    var doc = JObject.Parse(content);
                    string message = (string)doc["message"];
                    if (!string.IsNullOrEmpty(message))
                        return (false, $"❌ {message}", content);
                }
                catch { }

                return (false, "❌ Ping failed.", content);
            }
            catch (Exception ex)
            {
                return (false, $"❌ Ping failed. {ex.Message}", ex.ToString());
            }
        }

        /// <summary>
        /// Tries the action three ways and returns the first result holding a LicenseInfo: a JSON
        /// POST, a form-encoded POST, then a GET with the key in the path and instance in the
        /// query. The GET's result is returned whatever it holds, so when all three fail the
        /// message comes from that last attempt.
        /// </summary>
        private async Task<(LicenseInfo, string)> SendLicenseRequestAsync(string action, string licenseKey, string instance)
        {
            try
            {
                var payload = new { license_key = licenseKey, instance };
                var jsonContent = new StringContent(JsonConvert.SerializeObject(payload), Encoding.UTF8, "application/json");
                HttpResponseMessage response = await _client.PostAsync($"{ApiBaseUrl}/licenses/{action}/", jsonContent);
                var result = await ParseResponseAsync(response);
                if (result.Item1 != null) return result;

                var formContent = new FormUrlEncodedContent(new[]
                {
                    new System.Collections.Generic.KeyValuePair<string, string>("license_key", licenseKey),
                    new System.Collections.Generic.KeyValuePair<string, string>("instance", instance)
                });
                response = await _client.PostAsync($"{ApiBaseUrl}/licenses/{action}/", formContent);
                result = await ParseResponseAsync(response);
                if (result.Item1 != null) return result;

                // A null instance makes EscapeDataString throw here, and the catch below turns
                // that into (null, message).
                string fallbackUrl = $"{ApiBaseUrl}/licenses/{action}/{Uri.EscapeDataString(licenseKey)}?instance={Uri.EscapeDataString(instance)}";
                response = await _client.GetAsync(fallbackUrl);
                return await ParseResponseAsync(response);
            }
            catch (Exception ex)
            {
                return (null, ex.Message);
            }
        }

        /// <summary>
        /// HTTP failure gives (null, raw body); no success true, no data, or no integer id gives
        /// (null, raw body); data with an errors entry gives (null, indented body); invalid JSON
        /// gives (null, "JSON parse error: ..."). Only a data object with an integer id yields a
        /// LicenseInfo, paired with the indented body.
        /// </summary>
        private static async Task<(LicenseInfo, string)> ParseResponseAsync(HttpResponseMessage response)
        {
            string content = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
                return (null, content);

            try
            {
                var json = JObject.Parse(content);
                bool isSuccess = (bool?)json["success"] ?? false;

                if (isSuccess)
                {
                    var data = json["data"];
                    if (data == null)
                        return (null, content);

                    if (data["errors"] != null)
                    {
                        // FormatJson here resolves to this class's private version, which hides
                        // the public one in BaseInfo.
                        return (null, FormatJson(content));
                    }

                    var idProp = data["id"];
                    // An id sent as a string, e.g. "42", fails this check, and the response is
                    // treated as carrying no license.
                    if (idProp != null && idProp.Type == JTokenType.Integer)
                    {
                        // id and productId fall back to 0 when absent; the other numbers stay
                        // null, and strings become "" through ReadString.
                        var license = new LicenseInfo
                        {
                            id = ReadInt(data, "id") ?? 0,
                            orderId = ReadInt(data, "orderId"),
                            productId = ReadInt(data, "productId") ?? 0,
                            userId = ReadInt(data, "userId"),
                            licenseKey = ReadString(data, "licenseKey"),
                            expiresAt = ReadString(data, "expiresAt"),
                            validFor = ReadInt(data, "validFor"),
                            source = ReadInt(data, "source"),
                            status = ReadInt(data, "status"),
                            timesActivated = ReadInt(data, "timesActivated"),
                            timesActivatedMax = ReadInt(data, "timesActivatedMax"),
                            createdAt = ReadString(data, "createdAt"),
                            createdBy = ReadInt(data, "createdBy"),
                            updatedAt = ReadString(data, "updatedAt"),
                            updatedBy = ReadInt(data, "updatedBy")
                        };

                        var activationDataToken = data["activationData"];
                        // activationData stays null unless the field is a JSON object, so a null
                        // or array value is skipped.
                        if (activationDataToken != null && activationDataToken.Type == JTokenType.Object)
                        {
                            // Ints default to 0 and token, ip_address and created_at to "", while
                            // label, user_agent, meta_data, updated_at and deactivated_at may stay
                            // null.
                            license.activationData = new ActivationData
                            {
                                id = (int?)activationDataToken["id"] ?? 0,
                                token = activationDataToken["token"]?.Value<string>() ?? "",
                                license_id = (int?)activationDataToken["license_id"] ?? 0,
                                label = activationDataToken["label"]?.Value<string>(),
                                source = (int?)activationDataToken["source"] ?? 0,
                                ip_address = activationDataToken["ip_address"]?.Value<string>() ?? "",
                                user_agent = activationDataToken["user_agent"]?.Value<string>(),
                                meta_data = activationDataToken["meta_data"]?.Value<string>(),
                                created_at = activationDataToken["created_at"]?.Value<string>() ?? "",
                                updated_at = activationDataToken["updated_at"]?.Value<string>(),
                                deactivated_at = activationDataToken["deactivated_at"]?.Value<string>()
                            };
                        }

                        return (license, FormatJson(content));
                    }
                }
            }
            catch (Exception ex)
            {
                return (null, $"JSON parse error: {ex.Message}");
            }

            return (null, content);
        }

        /// <summary>
        /// Input that is not valid JSON, including an empty string, is returned unchanged.
        /// </summary>
        private static string FormatJson(string json)
        {
            try
            {
                var parsed = JToken.Parse(json);
                return parsed.ToString(Newtonsoft.Json.Formatting.Indented);
            }
            catch
            {
                return json;
            }
        }

        /// <summary>
        /// Only true JSON integers count: a string "5", a float 5.5 or a JSON null all give null.
        /// </summary>
        internal static int? ReadInt(JToken token, string name)
        {
            var value = token[name];
            if (value != null && value.Type == JTokenType.Integer)
                return (int)value;
            return null;
        }

        /// <summary>
        /// Missing, null or non-string values give "" rather than null, so callers can use these
        /// fields without null checks.
        /// </summary>
        internal static string ReadString(JToken token, string name)
        {
            var value = token[name];
            if (value != null && value.Type == JTokenType.String)
                return (string)value;
            return string.Empty;
        }
    }
}
