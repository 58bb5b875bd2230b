/*
 * One note from JSON: its sequence value, kept as a string, and its text.
 */
using Newtonsoft.Json;

namespace GalvaTia.Models
{

    public class NoteModel
    {
        [JsonProperty("sequenza_nota")]
        public string Order { get; set; }

        [JsonProperty("descr_nota")]
        public string Text { get; set; }
    }
}
