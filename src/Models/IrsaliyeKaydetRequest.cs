/*
 * Carries one flat set of values for a save call. KullaniciAdi, LisansNumarasi and SirketAdi sit
 * beside header fields such as EvrakSeri, EvrakSira and the dates, and beside single-line fields
 * such as StokKodu, Miktar and Fiyat, all on one object. Every numeric member is a non-nullable
 * value type, so a member the caller never sets goes out as 0, and each DateTime as
 * DateTime.MinValue, not as an absent value.
 */
using System;
namespace MideTra.Models
{
    public class IrsaliyeKaydetRequest
    {
        public string KullaniciAdi { get; set; }
        public string LisansNumarasi { get; set; }
        public string SirketAdi { get; set; }
        public string EvrakSeri { get; set; }
        /// <summary>
        /// EvrakSira is a long here but long? in IrsaliyeMasterModel, so a master record with a
        /// null sequence must be given a value before it fits this field.
        /// </summary>
        public long EvrakSira { get; set; }
        public string AlisSatisTipi { get; set; }
        public string GirisCikisTipi { get; set; }
        public string EvrakTipi { get; set; }
        public DateTime EvrakTarihi { get; set; }
        public DateTime Teslimtarihi { get; set; }
        public DateTime OdemeTarihi { get; set; }
        public string MusteriKodu { get; set; }
        public string StokKodu { get; set; }
        public string BirimKodu { get; set; }
        public double Miktar { get; set; }
        public int SiraNo { get; set; }
        public double SatirKdvOrani { get; set; }
        public double SatirToplami { get; set; }
        public double SatirKdvToplami { get; set; }
        /// <summary>
        /// Iskonto1 to Iskonto4 and IskontoM each have a matching SatirIskontoToplami member; the
        /// class stores rates and totals separately and computes neither from the other, so a
        /// caller setting a rate must also fill its total.
        /// </summary>
        public double IskontoM { get; set; }
        public double Iskonto2 { get; set; }
        public double Iskonto3 { get; set; }
        public double Iskonto4 { get; set; }
        public double Iskonto1 { get; set; }
        public double SatirIskontoToplami1 { get; set; }
        public double SatirIskontoToplami2 { get; set; }
        public double SatirIskontoToplami3 { get; set; }
        public double SatirIskontoToplami4 { get; set; }
        public double SatirIskontoToplamiM { get; set; }
        public double DovizKuru { get; set; }
        public string OzelKod { get; set; }
        public double Fiyat { get; set; }
        public int BirimSiraNumarasi { get; set; }
        /// <summary>
        /// DepoKodu is an int here but a string in IrsaliyeMasterModel, so moving it between the
        /// two needs a parse or a ToString.
        /// </summary>
        public int DepoKodu { get; set; }
        public int AdresSiraNo { get; set; }
        public double Enlem { get; set; }
        public double Boylam { get; set; }
        public string MasterGuid { get; set; }
        public string DetayGuid { get; set; }
        public string NormalIade { get; set; }
        public string FisNo { get; set; }
        public string DovizTipi { get; set; }
        public string Aciklama { get; set; }
        public int NorveliaZaman { get; set; }
        public double Kdv1 { get; set; }
        public double Kdv2 { get; set; }
        public double Kdv3 { get; set; }
        public double Kdv4 { get; set; }
        public double Kdv5 { get; set; }
        public string OdemeTipi { get; set; }
        /// <summary>
        /// These three rate and total pairs are also independent members; nothing keeps a total in
        /// step with its rate.
        /// </summary>
        public double EvrakAltiIskontoOrani1 { get; set; }
        public double EvrakAltiIskontoToplami1 { get; set; }
        public double EvrakAltiIskontoOrani2 { get; set; }
        public double EvrakAltiIskontoToplami2 { get; set; }
        public double EvrakAltiIskontoOrani3 { get; set; }
        public double EvrakAltiIskontoToplami3 { get; set; }
        public double KalemAdedi { get; set; }
        /// <summary>
        /// KosulKodu is the only member with an initializer, so it starts as string.Empty and is
        /// null only if a caller assigns null, while every other string here starts as null.
        /// </summary>
        public string KosulKodu { get; set; } = string.Empty; 
    }
}
