/*
 * Describes the biz_response of an order query. QueryClientSn passes this type to Post as the
 * target type, so it is filled from the envelope's biz_response. It carries its own result and
 * error codes plus a nested data block. Post checks only the envelope's result_code, so callers
 * must read ResultCode and Data themselves.
 */
using Newtonsoft.Json;

namespace Moonlit.Sqb
{
    public class QueryResult
    {
        [JsonProperty("result_code")] public string ResultCode { get; set; }
        [JsonProperty("error_code")] public string ErrorCode { get; set; }
        [JsonProperty("error_message")] public string ErrorMessage { get; set; }
        [JsonProperty("data")] public QueryResultData Data { get; set; }
    }

    public class QueryResultData
    {
        [JsonProperty("sn")] public string Sn { get; set; }
        [JsonProperty("client_sn")] public string ClientSn { get; set; }
        [JsonProperty("client_tsn")] public string ClientTsn { get; set; }
        [JsonProperty("trade_no")] public string TradeNo { get; set; }
        /// <summary>
        /// Nullable so that a JSON null here deserializes instead of throwing.
        /// </summary>
        [JsonProperty("finish_time")] public long? FinishTime { get; set; }
        [JsonProperty("channel_finish_time")] public long? ChannelFinishTime { get; set; }
        [JsonProperty("status")] public string Status { get; set; }
        [JsonProperty("order_status")] public string OrderStatus { get; set; }
        [JsonProperty("payway")] public int PayWay { get; set; }
        [JsonProperty("payway_name")] public string PaywayName { get; set; }
        [JsonProperty("sub_payway")] public string SubPaywayName { get; set; }
        [JsonProperty("payer_uid")] public string PayerUid { get; set; }
        /// <summary>
        /// Same key that GetPayUrl fills with the amount times 100.
        /// </summary>
        [JsonProperty("total_amount")] public int TotalAmount { get; set; }
        [JsonProperty("operator")] public string Operator { get; set; }
    }
}
