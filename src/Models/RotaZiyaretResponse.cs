/*
 * Two counts read from JSON using camelCase keys, unlike the upper-case keys used elsewhere.
 */
using System.Text.Json.Serialization;

namespace MideTra.Models
{
    public class RotaZiyaretResponse
    {
        [JsonPropertyName("rotaSayisi")]
        public int RotaSayisi { get; set; }

        [JsonPropertyName("ziyaretSayisi")]
        public int ZiyaretSayisi { get; set; }
    }
}
