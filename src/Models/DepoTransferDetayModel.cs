using MideTra.Models;
using System.Text.Json.Serialization;

namespace MideTra.Models
{
    /// <summary>
    /// Line-level row of a depot transfer document, with nearly every value nullable because the
    /// service may omit any column.
    /// </summary>
    public class DepoTransferDetayModel
    {
        public int ID { get; set; }
        /// <summary>
        /// SatirTipi and Tipi are separate properties even though their comments name the same
        /// column.
        /// </summary>
        public string SatirTipi { get; set; }                 // SatirTipi (Tipi)
        public string FisNo { get; set; }                     // FisNo (FisNo)
        public string EvrakSeri { get; set; }                 // EvrakSeri (EvrakSeri)
        public long? EvrakSira { get; set; }                 // EvrakSira (EvrakSira)
        public string StokKodu { get; set; }                  // StokKodu (StokKodu)
        public string StokAdi { get; set; }                   // StokAdi (StokAdi)
        public string MusteriKodu { get; set; }               // MusteriKodu (MusteriKodu)
        public DateTime? Tarih { get; set; }                  // Tarih (Tarih)
        public DateTime? TeslimTarihi { get; set; }           // TeslimTarihi (TeslimTarihi)
        public DateTime? OdemeTarihi { get; set; }            // OdemeTarihi (OdemeTarihi)
        /// <summary>
        /// Miktar is nullable; treat null as absent, not zero, when summing quantities.
        /// </summary>
        public double? Miktar { get; set; }                   // Miktar (Miktar)
        public double? Fiyat { get; set; }                    // Fiyat (Fiyat)
        public double? BirimFiyat { get; set; }               // BirimFiyat (BirimFiyat)
        public string BirimKodu { get; set; }                 // BirimKodu (BirimKodu)
        /// <summary>
        /// Iskonto1 to Iskonto4 and Iskontom are rates; the matching Tutar fields hold the computed
        /// amounts.
        /// </summary>
        public double? Iskonto1 { get; set; }                 // Iskonto1 (Iskonto1)
        public double? Iskonto2 { get; set; }                 // Iskonto2 (Iskonto2)
        public double? Iskonto3 { get; set; }                 // Iskonto3 (Iskonto3)
        public double? Iskonto4 { get; set; }                 // Iskonto4 (Iskonto4)
        public double? Iskontom { get; set; }                 // Iskontom (Iskontom)
        /// <summary>
        /// DepoKodu and HedefDepo are the source and target depots of the transfer, both as
        /// strings.
        /// </summary>
        public string DepoKodu { get; set; }                  // DepoKodu (DepoKodu)
        public string HedefDepo { get; set; }                 // HedefDepo (HedefDepo)
        public string PlasiyerKodu { get; set; }              // PlasiyerKodu (PlasiyerKodu)
        /// <summary>
        /// SiraNo orders lines inside one document; it is nullable and may be missing.
        /// </summary>
        public int? SiraNo { get; set; }                    // SiraNo (SiraNo)
        public string Tipi { get; set; }                      // Tipi (Tipi)
        public string GirisCikisTipi { get; set; }            // GirisCikisTipi (GirisCikisTipi)
        public double? IadeFiyat { get; set; }                // IadeFiyat (IadeFiyat)
        public double? KdvOrani { get; set; }                 // KdvOrani (KdvOrani)
        public double? KdvToplami { get; set; }               // KdvToplami (KdvToplami)
        public double? AraToplam { get; set; }                // AraToplam (AraToplam)
        public double? GenelToplam { get; set; }              // GenelToplam (GenelToplam)
        public string Aciklama { get; set; }                  // Aciklama (Aciklama)
        public string DepoTransferSeri { get; set; }          // DepoTransferSeri (DepoTransferSeri)
        public string DepoTransferNo { get; set; }            // DepoTransferNo (DepoTransferNo)
        public DateTime? DepoTransferTarihi { get; set; }     // DepoTransferTarihi (DepoTransferTarihi)
        public string DovizTipi { get; set; }                 // DovizTipi (DovizTipi)
        /// <summary>
        /// DovizKuru times the local amount is not derived here; DovizTutari is taken as sent.
        /// </summary>
        public double? DovizKuru { get; set; }                // DovizKuru (DovizKuru)
        public double? DovizTutari { get; set; }              // DovizTutari (DovizTutari)
        public string OzelKod { get; set; }                   // OzelKod (OzelKod)
        public string MuhasebeKodu { get; set; }              // MuhasebeKodu (MuhasebeKodu)
        /// <summary>
        /// Iptal, Acik and Aktarildi are nullable flags, so null is a third state distinct from
        /// false.
        /// </summary>
        public bool? Iptal { get; set; }                      // Iptal (Iptal)
        public bool? Acik { get; set; }                       // Acik (Acik)
        public bool? Aktarildi { get; set; }                  // Aktarildi (Aktarildi)
        public double? Iskonto1Tutar { get; set; }            // Iskonto1Tutar (Iskonto1Tutar)
        public double? Iskonto2Tutar { get; set; }            // Iskonto2Tutar (Iskonto2Tutar)
        public double? Iskonto3Tutar { get; set; }            // Iskonto3Tutar (Iskonto3Tutar)
        public double? Iskonto4Tutar { get; set; }            // Iskonto4Tutar (Iskonto4Tutar)
        public double? IskontomTutar { get; set; }            // IskontomTutar (IskontomTutar)
        public double? IskontoToplami { get; set; }           // IskontoToplami (IskontoToplami)
        public DateTime? KayitZamani { get; set; }            // KayitZamani (KayitZamani)
        public DateTime? GuncellemeZamani { get; set; }       // GuncellemeZamani (GuncellemeZamani)
        /// <summary>
        /// The property name differs from the column it maps to, as its trailing comment shows.
        /// </summary>
        public bool? DepoTransferlastiMi { get; set; }        // DepoTransferlastiMi (FaturalastiMi)
        public bool? MamulMu { get; set; }                    // MamulMu (MamulMu)
        public string AnaStokKodu { get; set; }               // AnaStokKodu (AnaStokKodu)
        public bool? UretimKontrol { get; set; }              // UretimKontrol (UretimKontrol)
        public bool? AdsStokIptal { get; set; }               // AdsStokIptal (AdsStokIptal)
        public bool? KdvDahilMi { get; set; }                 // KdvDahilMi (KdvDahilMi)
        public int? YazdirmaSayisi { get; set; }              // YazdirmaSayisi (YazdirmaSayisi)
        public string EvrakTipi { get; set; }                 // EvrakTipi (EvrakTipi)
        public string NormalIade { get; set; }                // NormalIade (NormalIade)
        public int? Zaman { get; set; }                       // Zaman (Zaman)
        public string OdemeTipi { get; set; }                 // OdemeTipi (OdemeTipi)
        public int? MasaYazdir { get; set; }                  // MasaYazdir (MasaYazdir)
        public string SevkMusteriKodu { get; set; }           // SevkMusteriKodu (SevkMusteriKodu)
        public double? TeslimMiktar { get; set; }             // TeslimMiktar (TeslimMiktar)
        public string SubeKodu { get; set; }                  // SubeKodu (SubeKodu)
        public string KampanyaStokKodu { get; set; }          // KampanyaStokKodu (KampanyaStokKodu)
        public double? KampanyaMiktar { get; set; }           // KampanyaMiktar (KampanyaMiktar)
        public string KampanyaBirimKodu { get; set; }         // KampanyaBirimKodu (KampanyaBirimKodu)
        public string Kod2 { get; set; }                      // Kod2 (Kod2)
        public string DovizKodu { get; set; }                 // DovizKodu (DovizKodu)
        public double? DovizliFiyat { get; set; }             // DovizliFiyat (DovizliFiyat)
        public string KosulKodu { get; set; }                 // KosulKodu (KosulKodu)
        /// <summary>
        /// Ten fixed colour name and quantity pairs; a line cannot hold more than ten colours.
        /// </summary>
        public string RenkAdi1 { get; set; }                  // RenkAdi1 (RenkAdi1)
        public double? RenkMiktar1 { get; set; }              // RenkMiktar1 (RenkMiktar1)
        public string RenkAdi2 { get; set; }                  // RenkAdi2 (RenkAdi2)
        public double? RenkMiktar2 { get; set; }              // RenkMiktar2 (RenkMiktar2)
        public string RenkAdi3 { get; set; }                  // RenkAdi3 (RenkAdi3)
        public double? RenkMiktar3 { get; set; }              // RenkMiktar3 (RenkMiktar3)
        public string RenkAdi4 { get; set; }                  // RenkAdi4 (RenkAdi4)
        public double? RenkMiktar4 { get; set; }              // RenkMiktar4 (RenkMiktar4)
        public string RenkAdi5 { get; set; }                  // RenkAdi5 (RenkAdi5)
        public double? RenkMiktar5 { get; set; }              // RenkMiktar5 (RenkMiktar5)
        public string RenkAdi6 { get; set; }                  // RenkAdi6 (RenkAdi6)
        public double? RenkMiktar6 { get; set; }              // RenkMiktar6 (RenkMiktar6)
        public string RenkAdi7 { get; set; }                  // RenkAdi7 (RenkAdi7)
        public double? RenkMiktar7 { get; set; }              // RenkMiktar7 (RenkMiktar7)
        public string RenkAdi8 { get; set; }                  // RenkAdi8 (RenkAdi8)
        public double? RenkMiktar8 { get; set; }              // RenkMiktar8 (RenkMiktar8)
        public string RenkAdi9 { get; set; }                  // RenkAdi9 (RenkAdi9)
        public double? RenkMiktar9 { get; set; }              // RenkMiktar9 (RenkMiktar9)
        public string RenkAdi10 { get; set; }                 // RenkAdi10 (RenkAdi10)
        public double? RenkMiktar10 { get; set; }             // RenkMiktar10 (RenkMiktar10)
        public int? StokVade { get; set; }                    // StokVade (StokVade)
        public string KampanyaKodu { get; set; }              // KampanyaKodu (KampanyaKodu)
        public string IskontoKodu { get; set; }               // IskontoKodu (IskontoKodu)
        public double? OkumaMiktari { get; set; }             // OkumaMiktari (OkumaMiktari)
        public double? KasaMiktari { get; set; }              // KasaMiktari (KasaMiktari)
        public int? BireBir { get; set; }                     // BireBir (BireBir)
        /// <summary>
        /// Miktar2 and BirimKodu2 record the quantity in a second unit next to the main one.
        /// </summary>
        public double? Miktar2 { get; set; }                  // Miktar2 (Miktar2)
        public string BirimKodu2 { get; set; }                // BirimKodu2 (BirimKodu2)
        public double? BirimMiktar2 { get; set; }             // BirimMiktar2 (BirimMiktar2)
        public string TakipNo { get; set; }                   // TakipNo (TakipNo)
        public string XzRaporu { get; set; }                  // XzRaporu (XzRaporu)
        public string KayitEden { get; set; }                 // KayitEden (KayitEden)
        public string Guncelleyen { get; set; }               // Guncelleyen (Guncelleyen)
        public double? OTV { get; set; }                      // OTV (OTV)
        public double? OTVToplami { get; set; }               // OTVToplami (OTVToplami)
        /// <summary>
        /// DetayGuid identifies this line and MasterGuid ties it to its document header.
        /// </summary>
        public string DetayGuid { get; set; }                 // DetayGuid (DetayGuid)
        public string MasterGuid { get; set; }                // MasterGuid (MasterGuid)
        public string AdresKodu { get; set; }                 // AdresKodu (AdresKodu)
        public double? RezervMiktar { get; set; }             // RezervMiktar (RezervMiktar)
        public double? DegisimMiktar { get; set; }            // DegisimMiktar (DegisimMiktar)
    }
}
