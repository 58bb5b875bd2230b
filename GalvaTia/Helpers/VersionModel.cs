/*
 * JSON shape returned by the version server, mapped through JsonProperty names.
 */
using Newtonsoft.Json;

namespace GalvaTia.Helpers
{
    public class VersionModel
    {
        [JsonProperty("version")]
        public string Version { get; set; }

        [JsonProperty("build")]
        public int Build { get; set; }

        [JsonProperty("os")]
        public string OS { get; set; }

        [JsonProperty("date")]
        public string Date { get; set; }

        [JsonProperty("mandatory_upd")]
        public string mandatory_upd { get; set; }

        [JsonProperty("message_upd")]
        public string Message { get; set; }

        [JsonProperty("url_upd")]
        public string Url { get; set; }

        /// <summary>
        /// True only when mandatory_upd is exactly "1"; "0", null or any other text gives false.
        /// </summary>
        public bool Mandatory => !string.IsNullOrEmpty(mandatory_upd) && mandatory_upd == "1";

        /// <summary>
        /// Version "2.1" with Build 30 gives "2.1(30)".
        /// </summary>
        public string VersionString => Version + "(" + Build.ToString() + ")";
    }
}
