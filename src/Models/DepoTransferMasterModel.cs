using MideTra.Models;
using System.Text.Json.Serialization;

namespace MideTra.Models
{
    /// <summary>
    /// Header of a depot transfer document; the trailing comments record each column's server-side
    /// type.
    /// </summary>
    public class DepoTransferMasterModel
    {
        /// <summary>
        /// ID is the server primary key, so it has no meaning for a header not yet saved.
        /// </summary>
        public int ID { get; set; }                             // ID (int, PRIMARY KEY)
        public string EvrakSeri { get; set; }                   // EvrakSeri (nvarchar(9))
        public long? EvrakSira { get; set; }                   // EvrakSira (bigint)
        public string MusteriKodu { get; set; }                 // MusteriKodu (nvarchar(25))
        public string Unvan { get; set; }                       // Unvan (nvarchar(100))
        public string Tipi { get; set; }                        // Tipi (nvarchar(50))
        public string FisNo { get; set; }                       // FisNo (nvarchar(9))
        public DateTime? Tarih { get; set; }                    // Tarih (datetime)
        public DateTime? OdemeTarihi { get; set; }              // OdemeTarihi (datetime)
        /// <summary>
        /// Money fields are double, matching float columns; expect rounding error in sums.
        /// </summary>
        public double? MalFazlasiKDV { get; set; }              // MalFazlasiKDV (float)
        public double? MusteriIskontoToplami { get; set; }      // MusteriIskontoToplami (float)
        public double? UrunIskontosuToplami { get; set; }       // UrunIskontosuToplami (float)
        public double? AraToplam { get; set; }                  // AraToplam (float)
        public double? KDVTutari { get; set; }                  // KDVTutari (float)
        public double? GenelToplam { get; set; }                // GenelToplam (float)
        /// <summary>
        /// Iskontosuz fields hold totals before discounts, for comparing against AraToplam and
        /// GenelToplam.
        /// </summary>
        public double? IskontosuzAraToplam { get; set; }        // IskontosuzAraToplam (float)
        public double? IskontosuzKDVTutari { get; set; }        // IskontosuzKDVTutari (float)
        public double? IskontosuzGenelToplam { get; set; }      // IskontosuzGenelToplam (float)
        public string Aciklama { get; set; }                    // Aciklama (nvarchar(200))
        public string DovizTipi { get; set; }                   // DovizTipi (nvarchar(30))
        public double? DovizKuru { get; set; }                  // DovizKuru (float)
        public double? DovizTutari { get; set; }                // DovizTutari (float)
        public bool? Aktarildi { get; set; }                    // Aktarildi (bit)
        public bool? Iptal { get; set; }                        // Iptal (bit)
        /// <summary>
        /// KDV1 to KDV5 are rates, each paired with its Toplami amount for that rate band.
        /// </summary>
        public double? KDV1 { get; set; }                       // KDV1 (float)
        public double? KDV1Toplami { get; set; }                // KDV1Toplami (float)
        public double? KDV2 { get; set; }                       // KDV2 (float)
        public double? KDV2Toplami { get; set; }                // KDV2Toplami (float)
        public double? KDV3 { get; set; }                       // KDV3 (float)
        public double? KDV3Toplami { get; set; }                // KDV3Toplami (float)
        public double? KDV4 { get; set; }                       // KDV4 (float)
        public double? KDV4Toplami { get; set; }                // KDV4Toplami (float)
        public double? KDV5 { get; set; }                       // KDV5 (float)
        public double? KDV5Toplami { get; set; }                // KDV5Toplami (float)
        public string EvrakTipi { get; set; }                   // EvrakTipi (nvarchar(40))
        public string PlasiyerKodu { get; set; }                // PlasiyerKodu (nvarchar(25))
        public string DepoKodu { get; set; }                    // DepoKodu (nvarchar(25))
        public string NormalIade { get; set; }                  // NormalIade (nvarchar(20))
        public string OdemeTipi { get; set; }                   // OdemeTipi (nvarchar(10))
        public string OzelKod { get; set; }                     // OzelKod (nvarchar(50))
        public string SevkMusteriKodu { get; set; }             // SevkMusteriKodu (nvarchar(25))
        public double? Iskonto1 { get; set; }                   // Iskonto1 (float)
        public double? Iskonto1Toplami { get; set; }            // Iskonto1Toplami (float)
        public double? Iskonto2 { get; set; }                   // Iskonto2 (float)
        public double? Iskonto2Toplami { get; set; }            // Iskonto2Toplami (float)
        public double? Iskonto3 { get; set; }                   // Iskonto3 (float)
        public double? Iskonto3Toplami { get; set; }            // Iskonto3Toplami (float)
        public int? AdresNo { get; set; }                       // AdresNo (int)
        public double? SHAraToplam { get; set; }                // SHAraToplam (float)
        public double? SHKDVTutari { get; set; }                // SHKDVTutari (float)
        public double? SHGenelToplam { get; set; }              // SHGenelToplam (float)
        public double? EvrakIskontoToplami { get; set; }        // EvrakIskontoToplami (float)
        public int? Zaman { get; set; }                         // Zaman (int)
        public int? KalemAdedi { get; set; }                    // KalemAdedi (int)
        public DateTime? TeslimTarihi { get; set; }             // TeslimTarihi (datetime)
        /// <summary>
        /// Bit columns arrive as int? here, so 0 and 1 are used rather than true and false.
        /// </summary>
        public int? KDVDahilMi { get; set; }                     // KDVDahilMi (bit)
        public string SubeKodu { get; set; }                    // SubeKodu (nvarchar(25))
        /// <summary>
        /// Mapped to the column named in its trailing comment, not to a field of the same name.
        /// </summary>
        public int? DepoTransferlastiMi { get; set; }                // FaturalastiMi (bit)
        public string BaglananEvrakTipi { get; set; }           // BaglananEvrakTipi (nvarchar(50))
        public string DovizKodu { get; set; }                   // DovizKodu (nvarchar(50))
        public string KosulKodu { get; set; }                   // KosulKodu (nvarchar(25))
        public double? Enlem { get; set; }                      // Enlem (float)
        public double? Boylam { get; set; }                     // Boylam (float)
        public string GuvenlikKodu { get; set; }                // GuvenlikKodu (nvarchar(100))
        public int? SmsStatus { get; set; }                      // SmsStatus (bit)
        public double? TevkifatOrani { get; set; }              // TevkifatOrani (float)
        public double? TevkifatTutari { get; set; }             // TevkifatTutari (float)
        public int? EpostaGonderildiMi { get; set; }             // EpostaGonderildiMi (bit)
        public string EpostaAciklama { get; set; }              // EpostaAciklama (nvarchar(2000))
        public string ProjeKodu { get; set; }                   // ProjeKodu (nvarchar(50))
        public string YetkiKodu { get; set; }                   // YetkiKodu (nvarchar(50))
        public int? YazdirmaSayisi { get; set; }                // YazdirmaSayisi (int)
        public string TakipNo { get; set; }                     // TakipNo (nvarchar(30))
        public string GoogleAdres { get; set; }                 // GoogleAdres (nvarchar(200))
        public string HedefDepoKodu { get; set; }               // HedefDepoKodu (nvarchar(50))
        public string BelgeNotu { get; set; }                   // BelgeNotu (nvarchar(4000))
        public string KayitEden { get; set; }                   // KayitEden (nvarchar(25))
        public DateTime? KayitZamani { get; set; }              // KayitZamani (datetime)
        public string Guncelleyen { get; set; }                 // Guncelleyen (nvarchar(25))
        public DateTime? GuncellemeZamani { get; set; }         // GuncellemeZamani (datetime)
        public double? OTVToplami { get; set; }                 // OTVToplami (float)
        public string EDepoTransferGuid { get; set; }          // EDepoTransferGuid (nvarchar(38))
        public int? EDepoTransferGonderildiMi { get; set; }   // EDepoTransferGonderildiMi (int)
        public string GibSeri { get; set; }                     // GibSeri (nvarchar(25))
        /// <summary>
        /// Declared double although the column is listed as int, so whole numbers round-trip as
        /// doubles.
        /// </summary>
        public double? GibSiraNo { get; set; }                  // GibSiraNo (int)
        public string MasterGuid { get; set; }                  // MasterGuid (nvarchar(38))
        public string DepoTransferSeri { get; set; }            // IrsaliyeSeri (nvarchar(9))
        /// <summary>
        /// Declared double although the column is listed as nvarchar(9), so non-numeric values
        /// cannot be held here.
        /// </summary>
        public double? DepoTransferNo { get; set; }                // IrsaliyeNo (nvarchar(9))
    }
}
