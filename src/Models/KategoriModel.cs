/*
 * Three classes with the same shape map the JSON keys KATEGORIKODU and KATEGORIADI onto
 * Pascal-case properties.
 */
using System.Text.Json.Serialization;

namespace MideTra.Models
{
    public class KategoriModel
    {
        /// <summary>
        /// These attributes apply to System.Text.Json; under its default case-sensitive matching,
        /// the uppercase keys would not bind without them.
        /// </summary>
        [JsonPropertyName("KATEGORIKODU")]
        public string KategoriKodu { get; set; }

        [JsonPropertyName("KATEGORIADI")]
        public string KategoriAdi { get; set; }

    }
    public class AltKategoriModel1
    {
        [JsonPropertyName("KATEGORIKODU")]
        public string KategoriKodu { get; set; }

        [JsonPropertyName("KATEGORIADI")]
        public string KategoriAdi { get; set; }
    }
    public class AltKategoriModel2
    {
        [JsonPropertyName("KATEGORIKODU")]
        public string KategoriKodu { get; set; }

        [JsonPropertyName("KATEGORIADI")]
        public string KategoriAdi { get; set; }
    }
}
