/*
 * Holds one record read from JSON with upper-case keys, each mapped to a Pascal-case property by
 * JsonPropertyName. These attributes affect only System.Text.Json; a Newtonsoft.Json serializer,
 * as used by UserModel and UserSecModel, ignores them. Every property except ID is nullable, so a
 * missing or null key leaves it null.
 */
using System;
using System.Text.Json.Serialization;

namespace MideTra.Models
{
    public class ZiyaretModel
    { 
        /// <summary>
        /// ID is a non-nullable int, so a JSON null here makes System.Text.Json throw, while a
        /// missing key leaves 0.
        /// </summary>
        [JsonPropertyName("ID")]
        public int ID { get; set; }

        [JsonPropertyName("TARIH")]
        public DateTime? Tarih { get; set; }
        [JsonPropertyName("MUSTERIKODU")]
        public string? MusteriKodu { get; set; }
        [JsonPropertyName("UNVAN")]
        public string? Unvan { get; set; }
        [JsonPropertyName("PLASIYERKODU")]
        public string? PlasiyerKodu { get; set; }
        [JsonPropertyName("BASLANGICSAATI")]
        public DateTime? BaslangicSaati { get; set; }
        [JsonPropertyName("BITISSAATI")]
        public DateTime? BitisSaati { get; set; }
        /// <summary>
        /// KM is float?, which holds about seven significant digits; for example, 123456.78 is
        /// stored as 123456.78125.
        /// </summary>
        [JsonPropertyName("KM")]
        public float? KM { get; set; }
        [JsonPropertyName("TAMAMLANDIMI")]
        public bool? TamamlandiMi { get; set; }
        [JsonPropertyName("YETKILIISMI")]
        public string? YetkiliIsmi { get; set; }
        [JsonPropertyName("ACIKLAMA")]
        public string? Aciklama { get; set; }
        [JsonPropertyName("AKTARILDI")]
        public bool? Aktarildi { get; set; }
        [JsonPropertyName("EVRAKSERI")]
        public string? EvrakSeri { get; set; }
        /// <summary>
        /// EvrakSira is a string here, unlike the Int64? in TeklifDetayModel and TeklifMasterModel.
        /// A JSON number under this key fails to deserialize by default.
        /// </summary>
        [JsonPropertyName("EVRAKSIRA")]
        public string? EvrakSira { get; set; }
        [JsonPropertyName("TIPI")]
        public string? Tipi { get; set; }
        [JsonPropertyName("EVRAKTIPI")]
        public string? EvrakTipi { get; set; }
        [JsonPropertyName("TUTAR")]
        public double? Tutar { get; set; }
        [JsonPropertyName("ENLEM")]
        public double? Enlem { get; set; }
        [JsonPropertyName("BOYLAM")]
        public double? Boylam { get; set; }
        [JsonPropertyName("ZIYARETACIKLAMA")]
        public string? ZiyaretAciklama { get; set; }
        [JsonPropertyName("KAYITEDEN")]
        public string? KayitEden { get; set; }
        [JsonPropertyName("KAYITZAMANI")]
        public DateTime? KayitZamani { get; set; }
        [JsonPropertyName("GUNCELLEYEN")]
        public string? Guncelleyen { get; set; }
        [JsonPropertyName("GUNCELLEMEZAMANI")]
        public DateTime? GuncellemeZamani { get; set; }
    }
}
