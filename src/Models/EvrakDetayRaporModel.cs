/*
 * Holds one wide report record in plain auto-properties with no serialization attributes, so each
 * property binds under its own C# name. Most numbers, dates and flags are nullable and keep null
 * when data is missing. Id, AraToplam, GenelToplam, AdresNo and YazdirmaSayisi are value types
 * that fall back to 0.
 */
using System;
using System.Text.Json.Serialization;
using MideTra.Models;

namespace MideTra.Models
{
    public class EvrakDetayRaporModel
    {
        public int Id { get; set; }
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
        /// Because AraToplam is non-nullable, it reads 0 when no value is set. Totals built from it
        /// need no null check, but a zero cannot be told apart from an absent value.
        /// </summary>
        public double AraToplam { get; set; }  // Non-nullable double
        public double? KdvTutari { get; set; }
        public double GenelToplam { get; set; }  // Non-nullable double
        public double? IskontosuzAraToplam { get; set; }
        public double? IskontosuzKDVTutari { get; set; }
        public double? IskontosuzGenelToplam { get; set; }
        public string Aciklama { get; set; }
        public string DovizTipi { get; set; }
        public double? DovizKuru { get; set; }
        public double? DovizTutari { get; set; }
        public bool? Aktarildi { get; set; }
        public bool? Iptal { get; set; }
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
        public double? Iskonto1 { get; set; }
        public double? Iskonto1Toplami { get; set; }
        public double? Iskonto2 { get; set; }
        public double? Iskonto2Toplami { get; set; }
        public double? Iskonto3 { get; set; }
        public double? Iskonto3Toplami { get; set; }
        /// <summary>
        /// AdresNo keeps 0 when unset, so an unset value and a stored 0 look the same.
        /// </summary>
        public int AdresNo { get; set; }  // Non-nullable int
        public double? ShAraToplam { get; set; }
        public double? ShKdvTutari { get; set; }
        public double? ShGenelToplam { get; set; }
        public double? EvrakIskontoToplami { get; set; }
        /// <summary>
        /// Zaman is a DateTime? here, while DepoTransferMasterModel holds Zaman as an int?, so the
        /// value cannot be copied across without conversion.
        /// </summary>
        public DateTime? Zaman { get; set; }
        public int? KalemAdedi { get; set; }
        public DateTime? TeslimTarihi { get; set; }
        /// <summary>
        /// KdvDahilMi, FaturalastiMi, SmsStatus and EpostaGonderildiMi are bool? here.
        /// DepoTransferMasterModel keeps its matching flags as int?, so copying between the two
        /// needs conversion.
        /// </summary>
        public bool? KdvDahilMi { get; set; }
        public string SubeKodu { get; set; }
        public bool? FaturalastiMi { get; set; }
        public string BaglananEvrakTipi { get; set; }
        public string DovizKodu { get; set; }
        public string KosulKodu { get; set; }
        public double? Enlem { get; set; }
        public double? Boylam { get; set; }
        public string GuvenlikKodu { get; set; }
        public bool? SmsStatus { get; set; }
        public double? TevkifatOrani { get; set; }
        public double? TevkifatTutari { get; set; }
        public bool? EpostaGonderildiMi { get; set; }
        public string EpostaAciklama { get; set; }
        public string ProjeKodu { get; set; }
        public string YetkiKodu { get; set; }
        /// <summary>
        /// YazdirmaSayisi reads 0 when it is not set.
        /// </summary>
        public int YazdirmaSayisi { get; set; }  // Non-nullable int
        public string TakipNo { get; set; }
        public string GoogleAdres { get; set; }
        public string HedefDepoKodu { get; set; }
        public string BelgeNotu { get; set; }
        public string KayitEden { get; set; }
        public DateTime? KayitZamani { get; set; }
        public string Guncelleyen { get; set; }
        public DateTime? GuncellemeZamani { get; set; }
        public double? OtvToplami { get; set; }
        public string EfaturaGuid { get; set; }
        public bool? EfaturaGonderildiMi { get; set; }
        public string GibSeri { get; set; }
        /// <summary>
        /// GibSiraNo is an int? here but a double? in DepoTransferMasterModel, so values moved
        /// between them need a cast.
        /// </summary>
        public int? GibSiraNo { get; set; }
        public string MasterGuid { get; set; }
        public string IrsaliyeSeri { get; set; }
        /// <summary>
        /// IrsaliyeSeri and IrsaliyeNo are both strings, so IrsaliyeNo keeps any leading zeros or
        /// letters exactly as given.
        /// </summary>
        public string IrsaliyeNo { get; set; }
    }
}
