/*
 * Holds the terminal credentials and the merchant and store details read from a JSON reply, each
 * property bound by Newtonsoft.Json to the snake_case key in its attribute.
 */
using Newtonsoft.Json;

namespace Moonlit.Sqb
{
    public class ActivateResult
    {
        [JsonProperty("terminal_sn")] public string TerminalSn { get; set; }
        [JsonProperty("terminal_key")] public string TerminalKey { get; set; }

        [JsonProperty("merchant_sn")] public string MerchantSn { get; set; }
        [JsonProperty("merchant_name")] public string MerchantName { get; set; }
        [JsonProperty("store_sn")] public string StoreSn { get; set; }
        [JsonProperty("store_name")] public string StoreName { get; set; }
    }
}
