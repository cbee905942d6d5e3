/*
 * Calls the Shouqianba vendor API and builds signed payment gateway links. Activate, CheckIn and
 * QueryClientSn each build an anonymous body and hand it to Post, which signs it via Sign, sends
 * it and unwraps the SqbExecuteResult envelope. Activation signs with vendor credentials, and the
 * other calls sign with the terminal serial and key. GetPayUrl sends nothing and signs sorted
 * key=value pairs instead.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Moonlit.Utility;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Moonlit.Sqb
{
    public class SqbClient
    {
        private readonly IHttpClientFactory _httpClientFactory;
        private readonly ILogger<SqbClient> _logger;

        public SqbClient(IHttpClientFactory httpClientFactory, ILogger<SqbClient> logger)
        {
            _httpClientFactory = httpClientFactory;
            _logger = logger;
        }

        /// <summary>
        /// The header value is the serial, a space, and the MD5 hex of the serialized body plus the
        /// key: serial T1, body {"a":1} and key k give "T1 " followed by the MD5 of {"a":1}k. Post
        /// serializes the body again with the same default settings, so the signed text and the
        /// sent text match.
        /// </summary>
        private string Sign(string sn, object data, string key)
        {
            var raw = JsonConvert.SerializeObject(data) + key;

            var sign = StringUtility.Md5(raw).ToHexString();

            return sn + " " + sign;
        }

        public async Task<ActiveResult> Activate(string code, string appId, string deviceId, string vendorSn, string vendorKey)
        {
            var data = new
            {
                app_id = appId,
                code = code,
                device_id = deviceId,
            };

            return await Post<ActiveResult>("/terminal/activate", data, vendorSn, vendorKey);
        }

        public async Task<CheckInResult> CheckIn(string terminalSn, string terminalKey, string deviceId)
        {
            var data = new
            {
                terminal_sn = terminalSn,
                device_id = deviceId
            };

            return await Post<CheckInResult>("/terminal/checkin", data, terminalSn, terminalKey);
        }

        public async Task<QueryResult> QueryClientSn(string terminalSn, string terminalKey, string clientSn)
        {
            var data = new
            {
                terminal_sn = terminalSn,
                client_sn = clientSn,
            };

            return await Post<QueryResult>("/upay/v2/query", data, terminalSn, terminalKey);
        }

        private async Task<TResult> Post<TResult>(string url, object postData, string sn, string key)
        {
            url = "https://api-vendor.shouqianba.com" + url;
            var req = new HttpRequestMessage();
            req.RequestUri = new Uri(url);
            req.Method = HttpMethod.Post;

            req.Headers.Add("Authorization", Sign(sn, postData, key));

            var content = JsonConvert.SerializeObject(postData);
            req.Content = new StringContent(content, Encoding.UTF8, "application/json");

            var httpClient = _httpClientFactory.CreateClient();

            // The HTTP status goes unchecked, and send failures happen outside the try, so they
            // reach callers unwrapped.
            var rsp = await httpClient.SendAsync(req);
            var result = await rsp.Content.ReadAsStringAsync();
            _logger.LogDebug("execute request: " + url);

            try
            {
                var parsedResult = JsonConvert.DeserializeObject<SqbExecuteResult<TResult>>(result);
                // Only the envelope's result_code is checked; any value other than "200" throws
                // with code:message text.
                if (parsedResult.ResultCode != "200")
                {
                    throw new MoonlitValidationException(parsedResult.ErrorCode + ":" + parsedResult.ErrorMessage);
                }

                return parsedResult.Result;
            }
            catch (Exception ex) when (ex is not MoonlitValidationException)
            {
                // Validation errors pass through unchanged. Parse failures, or a null envelope
                // from an empty body, are wrapped with the URL, the raw body and the target type.
                throw new MoonlitFaultException($"处理收钱吧返回值失败, 请求: {url}, 返回值{result}, 反序列化类型 {typeof(TResult)}", ex);
            }
        }

        public string GetPayUrl(string orderCode, decimal amount, string orderDesc, string openId, string returnUrl, string terminalSn, string terminalKey)
        {
            var data = new
            {
                terminal_sn = terminalSn,
                client_sn = orderCode,
                total_amount = Convert.ToInt32(amount * 100),
                payway = 3,
                subject = orderDesc,
                @operator = "user" + openId,
                return_url = returnUrl,
            };

            var json = JsonConvert.SerializeObject(data);
            var obj = JsonConvert.DeserializeObject(json) as JObject;

            // Unescaped name=value pairs, sorted by name, are joined with &, and &key= plus the
            // terminal key is appended before hashing.
            var raw = string.Join("&", obj.Properties().OrderBy(x =>x.Name).Select(x => x.Name + "=" + x.Value));
            raw += "&key=" + terminalKey;
            _logger.LogDebug("sign pay url for terminal: " + terminalSn);

            var sign = StringUtility.Md5(raw).ToHexString().ToUpperInvariant();
            // The sign parameter is added after sorting, so the URL keeps declaration order with
            // sign last and each value escaped, while the signature covered the unescaped values.
            obj["sign"] = sign;

            var param = string.Join("&", obj.Properties().Select(x => x.Name + "=" + Uri.EscapeDataString(x.Value.ToString())));

            return "https://qr.shouqianba.com/gateway?" + param;
        }
    }
}
