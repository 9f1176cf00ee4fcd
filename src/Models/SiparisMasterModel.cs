/*
 * Holds one header record with no behaviour of its own: every member is an auto-property, so
 * nothing is computed, checked or kept in step here. Value-type members are nullable, so a missing
 * value stays null instead of becoming 0, false or DateTime.MinValue. Totals such as AraToplam,
 * KDVTutari and GenelToplam are stored independently, so whatever code fills them has to keep them
 * consistent.
 */
using System;

namespace MideTra.Models
{
    public class SiparisMasterModel
    {
        /// <summary>
        /// ID is a non-nullable int, so an unset instance reads 0 rather than null, unlike
        /// EvrakSira below.
        /// </summary>
        public int ID { get; set; }
        public string EvrakSeri { get; set; }
        public long? EvrakSira { get; set; }
       
        public string MusteriKodu { get; set; }
        public string Unvan { get; set; }
        public string Tipi { get; set; }
        public string FisNo { get; set; }
        public DateTime? Tarih { get; set; }
        public DateTime? OdemeTarihi { get; set; }
        public double? MalFazlasiKDV { get; set; }
        public double? MusteriIskontoToplami { get; set; }
        public double? UrunIskontosuToplami { get; set; }
        /// <summary>
        /// None of these totals is derived from another: setting AraToplam to 100 and KDVTutari to
        /// 18 leaves GenelToplam unchanged until 118 is assigned to it as well.
        /// </summary>
        public double? AraToplam { get; set; }
        public double? KDVTutari { get; set; }
        public double? GenelToplam { get; set; }
        public double? IskontosuzAraToplam { get; set; }
        public double? IskontosuzKDVTutari { get; set; }
        public double? IskontosuzGenelToplam { get; set; }
        public string Aciklama { get; set; }
        public string DovizTipi { get; set; }
        public double? DovizKuru { get; set; }
        public double? DovizTutari { get; set; }
        /// <summary>
        /// bool? gives three states, so code reading Aktarildi or Iptal must handle null separately
        /// from false.
        /// </summary>
        public bool? Aktarildi { get; set; }
        public bool? Iptal { get; set; }
        /// <summary>
        /// The KDV values come in five numbered pairs with no collection behind them, so a sixth
        /// pair would mean adding two more properties.
        /// </summary>
        public double? KDV1 { get; set; }
        public double? KDV1Toplami { get; set; }
        public double? KDV2 { get; set; }
        public double? KDV2Toplami { get; set; }
        public double? KDV3 { get; set; }
        public double? KDV3Toplami { get; set; }
        public double? KDV4 { get; set; }
        public double? KDV4Toplami { get; set; }
        public double? KDV5 { get; set; }
        public double? KDV5Toplami { get; set; }
        public string EvrakTipi { get; set; }
        public string PlasiyerKodu { get; set; }
        public string DepoKodu { get; set; }
        public string NormalIade { get; set; }
        public string OdemeTipi { get; set; }
        public string OzelKod { get; set; }
        public string SevkMusteriKodu { get; set; }
        /// <summary>
        /// The Iskonto members follow the same numbered pattern, each IskontoN sitting next to its
        /// own IskontoNToplami, with three pairs in all.
        /// </summary>
        public double? Iskonto1 { get; set; }
        public double? Iskonto1Toplami { get; set; }
        public double? Iskonto2 { get; set; }
        public double? Iskonto2Toplami { get; set; }
        public double? Iskonto3 { get; set; }
        public double? Iskonto3Toplami { get; set; }
        public int? AdresNo { get; set; }
        public double? SHAraToplam { get; set; }
        public double? SHKDVTutari { get; set; }
        public double? SHGenelToplam { get; set; }
        public double? EvrakIskontoToplami { get; set; }
        public int? Zaman { get; set; }
        public int? KalemAdedi { get; set; }
        public DateTime? TeslimTarihi { get; set; }
        /// <summary>
        /// These flag-like members are int? rather than bool?, so any integer is accepted and
        /// nothing here limits them to particular values.
        /// </summary>
        public int? KDVDahilMi { get; set; }
        public string SubeKodu { get; set; }
        public int? FaturalastiMi { get; set; }
        public string BaglananEvrakTipi { get; set; }
        public string DovizKodu { get; set; }
        public string KosulKodu { get; set; }
        public double? Enlem { get; set; }
        public double? Boylam { get; set; }
        public string GuvenlikKodu { get; set; }
        public int? SmsStatus { get; set; }
        public double? TevkifatOrani { get; set; }
        public double? TevkifatTutari { get; set; }
        public int? EpostaGonderildiMi { get; set; }
        public string EpostaAciklama { get; set; }
        public string ProjeKodu { get; set; }
        public string YetkiKodu { get; set; }
        public int? YazdirmaSayisi { get; set; }
        public string TakipNo { get; set; }
        public string GoogleAdres { get; set; }
        public string HedefDepoKodu { get; set; }
        public string BelgeNotu { get; set; }
        public string KayitEden { get; set; }
        public DateTime? KayitZamani { get; set; }
        public string Guncelleyen { get; set; }
        public DateTime? GuncellemeZamani { get; set; }
        public double? OTVToplami { get; set; }
        public string EfaturaGuid { get; set; }
        public int? EfaturaGonderildiMi { get; set; }
        public string GibSeri { get; set; }
        /// <summary>
        /// GibSiraNo and IrsaliyeNo are doubles while EvrakSira is long?, and a double holds whole
        /// numbers exactly only up to 2^53.
        /// </summary>
        public double? GibSiraNo { get; set; }
        public string MasterGuid { get; set; }
        public string IrsaliyeSeri { get; set; }
        public double? IrsaliyeNo { get; set; }
    }
}
