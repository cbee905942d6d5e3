/*
 * Reads the terminal serial and key returned inside a check-in reply's biz_response.
 */
using Newtonsoft.Json;

namespace Moonlit.Sqb
{
    public class CheckInResult
    {
        [JsonProperty("terminal_sn")] public string TerminalSn { get; set; }
        [JsonProperty("terminal_key")] public string TerminalKey { get; set; }
    }
}
