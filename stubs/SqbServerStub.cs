// Stand-in for the Shouqianba servers (api-vendor.shouqianba.com and the qr.shouqianba.com pay page),
// which cannot be reached here: an HttpMessageHandler that keeps terminals and orders in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Moonlit.Sqb.Stubs
{
    public class SqbServerStub : HttpMessageHandler
    {
        private readonly string _vendorSn;
        private readonly string _vendorKey;
        private readonly HashSet<string> _codes;
        private readonly Dictionary<string, string> _terminalKeys = new Dictionary<string, string>();
        private readonly Dictionary<string, string> _terminalDevices = new Dictionary<string, string>();
        private readonly Dictionary<string, JObject> _orders = new Dictionary<string, JObject>();

        public SqbServerStub(string vendorSn, string vendorKey, params string[] activationCodes)
        {
            _vendorSn = vendorSn;
            _vendorKey = vendorKey;
            _codes = new HashSet<string>(activationCodes);
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var body = request.Content == null ? "" : await request.Content.ReadAsStringAsync(cancellationToken);
            lock (_orders)
            {
                // Any GET, whatever its host or path, is taken here as opening the pay page and
                // gets only a status code back, while the real Shouqianba servers serve different
                // content by path.
                if (request.Method == HttpMethod.Get)
                {
                    return new HttpResponseMessage(OpenPayPage(request.RequestUri) ? HttpStatusCode.OK : HttpStatusCode.BadRequest);
                }
                var answer = Answer(request.RequestUri.AbsolutePath, request.Headers.Authorization?.Scheme, request.Headers.Authorization?.Parameter, body);
                return new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(answer.ToString(Formatting.None), Encoding.UTF8, "application/json") };
            }
        }

        private JObject Answer(string path, string sn, string sign, string body)
        {
            var key = path == "/terminal/activate" ? (sn == _vendorSn ? _vendorKey : null) : _terminalKeys.GetValueOrDefault(sn ?? "");
            if (key == null)
            {
                return Error("INVALID_TERMINAL", "unknown sn " + sn);
            }
            if (sign != Md5Hex(body + key))
            {
                return Error("ILLEGAL_SIGN", "sign does not match");
            }

            var data = JObject.Parse(body);
            switch (path)
            {
                case "/terminal/activate":
                    if (!_codes.Remove((string)data["code"]))
                    {
                        return Error("ILLEGAL_CODE", "activation code unknown or used");
                    }
                    var terminalSn = "1000" + (_terminalKeys.Count + 1).ToString("D6");
                    _terminalKeys[terminalSn] = Guid.NewGuid().ToString("N");
                    _terminalDevices[terminalSn] = (string)data["device_id"];
                    return Success(new JObject
                    {
                        ["terminal_sn"] = terminalSn,
                        ["terminal_key"] = _terminalKeys[terminalSn],
                        ["merchant_sn"] = "M" + _vendorSn,
                        ["merchant_name"] = "Stub merchant of vendor " + _vendorSn,
                        ["store_sn"] = "S" + _vendorSn,
                        ["store_name"] = "Stub store of vendor " + _vendorSn,
                    });
                case "/terminal/checkin":
                    if (_terminalDevices[sn] != (string)data["device_id"])
                    {
                        return Error("ILLEGAL_DEVICE", "device is not the one activated");
                    }
                    _terminalKeys[sn] = Guid.NewGuid().ToString("N");
                    return Success(new JObject { ["terminal_sn"] = sn, ["terminal_key"] = _terminalKeys[sn] });
                case "/upay/v2/query":
                    if (!_orders.TryGetValue(sn + "/" + data["client_sn"], out var order))
                    {
                        return Success(new JObject { ["result_code"] = "FAIL", ["error_code"] = "UPAY_ORDER_NOT_EXISTS", ["error_message"] = "order does not exist" });
                    }
                    return Success(new JObject { ["result_code"] = "SUCCESS", ["data"] = order });
                default:
                    return Error("NOT_FOUND", "no such api " + path);
            }
        }

        private bool OpenPayPage(Uri uri)
        {
            var query = uri.Query.TrimStart('?').Split('&').Select(x => x.Split('=', 2))
                .ToDictionary(x => x[0], x => Uri.UnescapeDataString(x[1]));
            if (!query.TryGetValue("terminal_sn", out var terminalSn) || !_terminalKeys.ContainsKey(terminalSn) || !query.TryGetValue("sign", out var sign))
            {
                return false;
            }
            var raw = string.Join("&", query.Where(x => x.Key != "sign").OrderBy(x => x.Key, StringComparer.Ordinal).Select(x => x.Key + "=" + x.Value));
            if (sign != Md5Hex(raw + "&key=" + _terminalKeys[terminalSn]).ToUpperInvariant())
            {
                return false;
            }
            // Each opening stores the order as CREATED, and nothing in this stub ever changes that
            // status, unlike the real service, where a payment moves the order on.
            _orders[terminalSn + "/" + query["client_sn"]] = new JObject
            {
                ["sn"] = "7" + (_orders.Count + 1).ToString("D12"),
                ["client_sn"] = query["client_sn"],
                ["status"] = "CREATED",
                ["order_status"] = "CREATED",
                ["total_amount"] = query["total_amount"],
                ["subject"] = query["subject"],
                ["payway"] = query["payway"],
                ["operator"] = query["operator"],
            };
            return true;
        }

        private static JObject Success(JObject bizResponse)
        {
            return new JObject { ["result_code"] = "200", ["biz_response"] = bizResponse };
        }

        private static JObject Error(string code, string message)
        {
            return new JObject { ["result_code"] = "400", ["error_code"] = code, ["error_message"] = message };
        }

        private static string Md5Hex(string value)
        {
            return Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(value)));
        }
    }
}
