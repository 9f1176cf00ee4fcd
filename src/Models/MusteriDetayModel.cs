/*
 * Customer record read from JSON, with each property bound to an upper-case key through
 * JsonPropertyName, plus a slimmer code-and-title shape for lighter payloads. Nullable numeric
 * fields accept a JSON null or a missing key. The non-nullable double, int, bool and DateTime
 * fields take their defaults when the key is absent, but under default System.Text.Json settings
 * they cannot take a JSON null. The classes hold no logic, so any checks on these values are left
 * to their callers.
 */
using System.Text.Json.Serialization;

namespace MideTra.Models
{
    public class MusteriDetayModel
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
        /// <summary>
        /// Coordinates are nullable, so a customer without a location deserializes with null here
        /// rather than zero.
        /// </summary>
        [JsonPropertyName("ENLEM")]
        public double? Enlem { get; set; }
        [JsonPropertyName("BOYLAM")]
        public double? Boylam { get; set; }
        /// <summary>
        /// Read as a number here, while RotaModel binds the same ADRESKODU key as a string, so the
        /// two types expect different JSON shapes for it.
        /// </summary>
        [JsonPropertyName("ADRESKODU")]
        public int? AdresKodu { get; set; }
        [JsonPropertyName("SIRANO")]
        public int? SiraNo { get; set; }
        [JsonPropertyName("BAKIYE")]
        public double? BAKIYE { get; set; }
        [JsonPropertyName("ISKONTOKODU")]
        public string IskontoKodu { get; set; }
        [JsonPropertyName("VERGIDAIRESI")]
        public string VergiDairesi { get; set; }
        [JsonPropertyName("VERGINUMARASI")]
        public string VergiNumarasi { get; set; }
        [JsonPropertyName("POSTAKODU")]
        public string PostaKodu { get; set; }
        /// <summary>
        /// These doubles are non-nullable, so a missing key leaves 0, which cannot be told apart
        /// from a real zero value.
        /// </summary>
        [JsonPropertyName("RISKSINIRI")]
        public double RiskSiniri { get; set; }
        [JsonPropertyName("TEMINATI")]
        public double Teminati { get; set; }
        [JsonPropertyName("ISKONTOORANI")]
        public double IskontoOrani { get; set; }
        [JsonPropertyName("ISKONTOORANI2")]
        public double IskontoOrani2 { get; set; }
        [JsonPropertyName("ISKONTOORANI3")]
        public double IskontoOrani3 { get; set; }
        [JsonPropertyName("EMAIL")]
        public string Email { get; set; }
        [JsonPropertyName("WEB")]
        public string Web { get; set; }
        [JsonPropertyName("TCKIMLIKNO")]
        public string TcKimlikNo { get; set; }
        /// <summary>
        /// Plain bools: with default serializer settings, the JSON must carry true or false, not 0
        /// or 1.
        /// </summary>
        [JsonPropertyName("SATISDURSUN")]
        public bool SatisDursun { get; set; }
        [JsonPropertyName("AKTIF")]
        public bool Aktif { get; set; }
        [JsonPropertyName("VADEORANI")]
        public double VadeOrani { get; set; }
        [JsonPropertyName("OZELKODU")]
        public string OzelKodu { get; set; }
        [JsonPropertyName("DOVIZTURU")]
        public string DovizTuru { get; set; }
        [JsonPropertyName("BARKOD")]
        public string Barkod { get; set; }
        /// <summary>
        /// Typed object, so System.Text.Json stores any non-null value that arrives as a
        /// JsonElement rather than converting it.
        /// </summary>
        [JsonPropertyName("SIFRE")]
        public object Sifre { get; set; }
        [JsonPropertyName("ORTALAMAVADE")]
        public int OrtalamaVade { get; set; }
        [JsonPropertyName("SEKTORKODU")]
        public string SektorKodu { get; set; }
        [JsonPropertyName("GSM")]
        public string Gsm { get; set; }
        /// <summary>
        /// These flags are ints, unlike SatisDursun and Aktif, so they take numeric JSON values.
        /// </summary>
        [JsonPropertyName("RESMI")]
        public int Resmi { get; set; }
        [JsonPropertyName("EFATURA")]
        public int EFatura { get; set; }
        [JsonPropertyName("EFATURATIPI")]
        public int EFaturaTipi { get; set; }
        [JsonPropertyName("ANACARI")]
        public int AnaCari { get; set; }
        [JsonPropertyName("ANAMUSTERIKODU")]
        public string AnaMusteriKodu { get; set; }
        /// <summary>
        /// Non-nullable DateTime: an absent key leaves DateTime.MinValue, and a present value must
        /// be text that the serializer parses as ISO 8601.
        /// </summary>
        [JsonPropertyName("ACILISSAATI")]
        public DateTime AcilisSaati { get; set; }
        [JsonPropertyName("KAPANISSAATI")]
        public DateTime KapanisSaati { get; set; }
        [JsonPropertyName("TESLIMSAATI")]
        public DateTime TeslimSaati { get; set; }
        [JsonPropertyName("DEMIRBAS")]
        public string Demirbas { get; set; }
        [JsonPropertyName("CALISMADOVIZTIPI")]
        public string CalismaDovizTipi { get; set; }
        [JsonPropertyName("CALISMADOVIZTIPIADI")]
        public string CalismaDovizTipiAdi { get; set; }
        [JsonPropertyName("ACIKLAMA")]
        public string Aciklama { get; set; }
        /// <summary>
        /// Three numbered BankaAdi, BankaSube and BankaHesap groups are held as flat fields rather
        /// than as a collection.
        /// </summary>
        [JsonPropertyName("BANKAADI1")]
        public string BankaAdi1 { get; set; }
        [JsonPropertyName("BANKASUBE1")]
        public string BankaSube1 { get; set; }
        [JsonPropertyName("BANKAHESAP1")]
        public string BankaHesap1 { get; set; }
        [JsonPropertyName("BANKAADI2")]
        public string BankaAdi2 { get; set; }
        [JsonPropertyName("BANKASUBE2")]
        public string BankaSube2 { get; set; }
        [JsonPropertyName("BANKAHESAP2")]
        public string BankaHesap2 { get; set; }
        [JsonPropertyName("BANKAADI3")]
        public string BankaAdi3 { get; set; }
        [JsonPropertyName("BANKASUBE3")]
        public string BankaSube3 { get; set; }
        [JsonPropertyName("BANKAHESAP3")]
        public string BankaHesap3 { get; set; }
        /// <summary>
        /// There is no JsonPropertyName here, so the property names themselves serve as the JSON
        /// keys; both are typed object, like Sifre.
        /// </summary>
        public object GIDILDIMI { get; set; }
        public object ORTALAMAVADETARIHI { get; set; }
    }
    /// <summary>
    /// Reduced shape that reads only MUSTERIKODU, UNVAN and UNVAN2, using the same keys as
    /// MusteriDetayModel.
    /// </summary>
    public class MusteriDetayModelKodUnvan
    {
        [JsonPropertyName("MUSTERIKODU")]
        public string MusteriKodu { get; set; }
        [JsonPropertyName("UNVAN")]
        public string Unvan { get; set; }
        [JsonPropertyName("UNVAN2")]
        public string Unvan2 { get; set; }
    }
}
