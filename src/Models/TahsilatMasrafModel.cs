/*
 * Describes one record as exchanged in JSON through System.Text.Json. Each property carries a
 * JsonPropertyName, so the serializer reads and writes the upper-case key in the attribute instead
 * of the C# name. Many properties are typed object, which lets a key hold a number, a string or
 * null without failing, but such a value arrives as a JsonElement rather than a typed value.
 * Numeric and flag properties start at 0 or false, so a key missing from the JSON leaves that
 * default in place.
 */
using System.Text.Json.Serialization;
using System;
namespace MideTra.Models
{
    public class TahsilatMasrafModel
    {
        [JsonPropertyName("ID")]
        public long ID { get; set; } = 0;

        [JsonPropertyName("KULLANICIADI")]
        public string KullaniciAdi { get; set; }

        [JsonPropertyName("LISANSNUMARASI")]
        public string LisansNumarasi { get; set; }

        [JsonPropertyName("SIRKETADI")]
        public string SirketAdi { get; set; }

        [JsonPropertyName("MUSTERIKODU")]
        public string MusteriKodu { get; set; }

        /// <summary>
        /// Tarih is a non-nullable DateTime, so a JSON null for TARIH makes deserialization throw,
        /// and a missing TARIH leaves DateTime.MinValue.
        /// </summary>
        [JsonPropertyName("TARIH")]
        public DateTime Tarih { get; set; }

        [JsonPropertyName("VADETARIHI")]
        public DateTime? VadeTarihi { get; set; }

        [JsonPropertyName("FISNO")]
        public string FisNo { get; set; }

        [JsonPropertyName("EVRAKSERI")]
        public string EvrakSeri { get; set; }

        [JsonPropertyName("EVRAKSIRANO")]
        public long EvrakSiraNo { get; set; } = 0;

        [JsonPropertyName("ACIKLAMA")]
        public string Aciklama { get; set; }

        [JsonPropertyName("ACIKLAMA2")]
        public string Aciklama2 { get; set; }

        /// <summary>
        /// Borc and Alacak are plain doubles, so a JSON string here such as "12.5" fails unless the
        /// serializer options allow reading numbers from strings.
        /// </summary>
        [JsonPropertyName("BORC")]
        public double Borc { get; set; } = 0;

        [JsonPropertyName("ALACAK")]
        public double Alacak { get; set; } = 0;

        /// <summary>
        /// Bakiye and the other object? members accept any JSON value, and reading them as numbers
        /// or text takes an explicit conversion from JsonElement.
        /// </summary>
        [JsonPropertyName("BAKIYE")]
        public object? Bakiye { get; set; }

        [JsonPropertyName("HAREKETTURU")]
        public object? HareketTuru { get; set; }

        [JsonPropertyName("MIKTAR")]
        public object? Miktar { get; set; }

        [JsonPropertyName("PLASIYERKODU")]
        public string PlasiyerKodu { get; set; }

        [JsonPropertyName("DOVIZTIPI")]
        public string DovizTipi { get; set; }

        [JsonPropertyName("DOVIZKURU")]
        public object? DovizKuru { get; set; }

        [JsonPropertyName("DOVIZTUTARI")]
        public object? DovizTutari { get; set; }

        [JsonPropertyName("KASAKODU")]
        public string KasaKodu { get; set; }

        /// <summary>
        /// KayitZamani follows the same rule as Tarih, while GuncellemeZamani is object and so
        /// accepts null or a value of any shape.
        /// </summary>
        [JsonPropertyName("KAYITZAMANI")]
        public DateTime KayitZamani { get; set; }

        [JsonPropertyName("GUNCELLEMEZAMANI")]
        public object? GuncellemeZamani { get; set; }

        [JsonPropertyName("PORTFOYNO")]
        public object? PortfoyNo { get; set; }

        [JsonPropertyName("IPTAL")]
        public object? Iptal { get; set; }

        /// <summary>
        /// Aktarildi is a non-nullable bool, so a JSON null throws and an absent key keeps false.
        /// </summary>
        [JsonPropertyName("AKTARILDI")]
        public bool Aktarildi { get; set; } = false;

        [JsonPropertyName("KARSIMUSTERIKODU")]
        public object? KarsiMusteriKodu { get; set; }

        [JsonPropertyName("OZELKOD")]
        public object? OzelKod { get; set; }

        [JsonPropertyName("KARSIREF")]
        public object? KarsiRef { get; set; }

        [JsonPropertyName("KESIDEEDEN")]
        public object? KesideEden { get; set; }

        [JsonPropertyName("BANKA")]
        public string Banka { get; set; }

        [JsonPropertyName("SUBE")]
        public string Sube { get; set; }

        [JsonPropertyName("CEKNO")]
        public string CekNo { get; set; }

        [JsonPropertyName("VADE")]
        public object? Vade { get; set; }

        [JsonPropertyName("KEFIL")]
        public object? Kefil { get; set; }

        [JsonPropertyName("KREDIKARTNO")]
        public object? KrediKartNo { get; set; }

        [JsonPropertyName("EVRAKTIPI")]
        public string EvrakTipi { get; set; }

        [JsonPropertyName("NORMALIADE")]
        public string NormalIade { get; set; }

        [JsonPropertyName("ODENENTUTAR")]
        public double OdenenTutar { get; set; } = 0;

        [JsonPropertyName("TERMINALID")]
        public int TerminalID { get; set; } = 0;

        [JsonPropertyName("ENLEM")]
        public double Enlem { get; set; } = 0;

        [JsonPropertyName("BOYLAM")]
        public double Boylam { get; set; } = 0;

        [JsonPropertyName("TEVKIFATORANI")]
        public double TevkifatOrani { get; set; } = 0;

        [JsonPropertyName("TEVKIFATTUTARI")]
        public double TevkifatTutari { get; set; } = 0;

        [JsonPropertyName("EPOSTAGONDERILDIMI")]
        public int EpostaGonderildiMi { get; set; } = 0;

        [JsonPropertyName("TAKIPNO")]
        public string TakipNo { get; set; }

        [JsonPropertyName("GOOGLEADRES")]
        public string GoogleAdres { get; set; }

        [JsonPropertyName("XZRAPORU")]
        public string XZRaporu { get; set; }

        [JsonPropertyName("ALTDOVIZKURU")]
        public double AltDovizKuru { get; set; } = 0;

        [JsonPropertyName("KISINO")]
        public int KisiNo { get; set; } = 0;

        /// <summary>
        /// The JSON key here is KISISAISI, not the property name, so only a document using that
        /// exact spelling fills KisiSayisi.
        /// </summary>
        [JsonPropertyName("KISISAISI")]
        public int KisiSayisi { get; set; } = 0;

        [JsonPropertyName("YAZDIRMASAYISI")]
        public int YazdirmaSayisi { get; set; } = 0;
    }
}
