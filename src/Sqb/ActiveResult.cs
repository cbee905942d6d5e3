using Newtonsoft.Json;

namespace Moonlit.Sqb
{
    /// <summary>
    /// 激活接口返回结果的实体类 / Activation result
    /// </summary>
    public class ActiveResult
    {
        /// <summary>
        /// 通道终端号 / Client terminal sn
        /// </summary>
        [JsonProperty("terminal_sn")]
        public string TerminalSn { get; set; }

        /// <summary>
        /// 终端密钥 / Client terminal key
        /// </summary>
        [JsonProperty("terminal_key")]
        public string TerminalKey { get; set; }

        /// <summary>
        /// 商户号 / Client merchant id
        /// </summary>
        [JsonProperty("merchant_sn")]
        public string MerchantSn { get; set; }

        /// <summary>
        /// 商户名称 / Client merchant name
        /// </summary>
        [JsonProperty("merchant_name")]
        public string MerchantName { get; set; }

        /// <summary>
        /// 门店号 / Client store id
        /// </summary>
        [JsonProperty("store_sn")]
        public string StoreSn { get; set; }

        /// <summary>
        /// 门店名称 / Client store name
        /// </summary>
        [JsonProperty("store_name")]
        public string StoreName { get; set; }
    }
}
