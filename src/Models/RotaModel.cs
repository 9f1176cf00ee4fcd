/*
 * One route row read from JSON, with each property bound to an upper-case key. Coordinates,
 * SiraNo, Bakiye and Gidildimi are nullable, so missing or null values stay null instead of
 * becoming zero.
 */
using System.Text.Json.Serialization;

namespace MideTra.Models
{
    public class RotaModel
    {
        [JsonPropertyName("PLASIYERKODU")]
        public string PlasiyerKodu { get; set; }

        [JsonPropertyName("MUSTERIKODU")]
        public string MusteriKodu { get; set; }

        [JsonPropertyName("UNVAN")]
        public string Unvan { get; set; }

        [JsonPropertyName("UNVAN2")]
        public string Unvan2 { get; set; }

        [JsonPropertyName("ADRES")]
        public string Adres { get; set; }

        [JsonPropertyName("IL")]
        public string Il { get; set; }

        [JsonPropertyName("ILCE")]
        public string Ilce { get; set; }

        [JsonPropertyName("ENLEM")]
        public double? Enlem { get; set; }

        [JsonPropertyName("BOYLAM")]
        public double? Boylam { get; set; }

        /// <summary>
        /// Bound as a string here, while MusteriDetayModel reads ADRESKODU as int?, so a numeric
        /// JSON value would not bind to this property under default settings.
        /// </summary>
        [JsonPropertyName("ADRESKODU")]
        public string AdresKodu { get; set; }

        [JsonPropertyName("SIRANO")]
        public int? SiraNo { get; set; }

        [JsonPropertyName("BAKIYE")]
        public double? Bakiye { get; set; }

        [JsonPropertyName("GIDILDIMI")]
        public int? Gidildimi { get; set; }
    }
}
