/*
 * Holds the DEPOKODU, DEPOADI and SUBEKODU JSON values as strings, bound by JsonPropertyName
 * attributes.
 */
using System.Text.Json.Serialization;

namespace MideTra.Models
{

    public class DepoModel
    {
        [JsonPropertyName("DEPOKODU")]
        public string DepoKodu { get; set; }

        [JsonPropertyName("DEPOADI")]
        public string DepoAdi { get; set; }

        [JsonPropertyName("SUBEKODU")]
        public string SubeKodu { get; set; }

    }
}
