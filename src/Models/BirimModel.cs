/*
 * Maps one JSON record with uppercase keys onto typed properties through JsonPropertyName
 * attributes, so the C# names can differ from the names on the wire. Text fields stay strings and
 * every numeric field is nullable, so a missing or null value deserializes to null instead of
 * zero.
 */
using System.Text.Json.Serialization;

namespace MideTra.Models
{
    public class BirimModel
    {  
        [JsonPropertyName("BIRIMKODU")]
        public string BirimKodu { get; set; }

        [JsonPropertyName("BIRIMADI")]
        public string BirimAdi { get; set; }

        [JsonPropertyName("USTBIRIMKODU")]
        public string UstBirimKodu { get; set; }

        [JsonPropertyName("STOKKODU")]
        public string StokKodu { get; set; }

        [JsonPropertyName("BARKOD")]
        public string Barkod { get; set; }

        [JsonPropertyName("PAY")]
        public double? Pay { get; set; }

        [JsonPropertyName("PAYDA")]
        public double? Payda { get; set; }

        [JsonPropertyName("EN")]
        public double? En { get; set; }

        [JsonPropertyName("BOY")]
        public double? Boy { get; set; }

        [JsonPropertyName("YUKSEKLIK")]
        public double? Yukseklik { get; set; }

        [JsonPropertyName("AGIRLIK")]
        public double? Agirlik { get; set; }

        [JsonPropertyName("DESI")]
        public double? Desi { get; set; }

        /// <summary>
        /// SiraNo is an int?, so a fractional number under SIRANO makes System.Text.Json
        /// deserialization fail.
        /// </summary>
        [JsonPropertyName("SIRANO")]
        public int? SiraNo { get; set; }
    }
}
