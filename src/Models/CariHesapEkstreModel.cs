/*
 * Binds one row from JSON with uppercase keys through JsonPropertyName attributes. Amounts use
 * decimal rather than double, which keeps exact decimal fractions for ALACAK, BORC, BAKIYE and the
 * currency values.
 */
using System;
using System.Text.Json.Serialization;

namespace MideTra.Models
{
    public class CariHesapEkstreModel
    {
        /// <summary>
        /// Tarih and VadeTarihi are non-nullable, so a JSON null in either throws during
        /// System.Text.Json deserialization, while a missing key leaves DateTime.MinValue.
        /// </summary>
        [JsonPropertyName("TARIH")]
        public DateTime Tarih { get; set; }

        [JsonPropertyName("VADETARIHI")]
        public DateTime VadeTarihi { get; set; }

        [JsonPropertyName("EVRAKSERI")]
        public string EvrakSeri { get; set; }

        /// <summary>
        /// EvrakSiraNo is the only nullable number here, and each decimal field reads a missing key
        /// as 0.
        /// </summary>
        [JsonPropertyName("EVRAKSIRANO")]
        public long? EvrakSiraNo { get; set; }

        [JsonPropertyName("EVRAKTIPI")]
        public string EvrakTipi { get; set; }

        [JsonPropertyName("ACIKLAMA")]
        public string Aciklama { get; set; }

        [JsonPropertyName("NORMALIADE")]
        public string NormalIade { get; set; }

        [JsonPropertyName("PLASIYERKODU")]
        public string PlasiyerKodu { get; set; }

        [JsonPropertyName("ALACAKBORCTIPI")]
        public string AlacakBorcTipi { get; set; }

        [JsonPropertyName("ALACAK")]
        public decimal Alacak { get; set; }

        [JsonPropertyName("BORC")]
        public decimal Borc { get; set; }

        [JsonPropertyName("DOVIZTIPI")]
        public string DovizTipi { get; set; }

        [JsonPropertyName("BAKIYE")]
        public decimal Bakiye { get; set; }

        [JsonPropertyName("DOVIZKURU")]
        public decimal DovizKuru { get; set; }

        [JsonPropertyName("DOVIZTUTARI")]
        public decimal DovizTutari { get; set; }

    }
}
