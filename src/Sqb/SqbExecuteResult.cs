/*
 * Wraps every vendor API reply: Post compares result_code with "200", builds its error text from
 * error_code and error_message, and returns biz_response deserialized as TResult.
 */
using Newtonsoft.Json;

namespace Moonlit.Sqb
{
    public class SqbExecuteResult<TResult>
    {
        [JsonProperty("result_code")] public string ResultCode { get; set; }
        [JsonProperty("error_code")] public string ErrorCode { get; set; }
        [JsonProperty("error_code_standard")] public string ErrorCodeStandard { get; set; }
        [JsonProperty("error_message")] public string ErrorMessage { get; set; }
        [JsonProperty("biz_response")] public TResult Result { get; set; }
    }
}
