/*
 * Gathers one request's values into a single flat object. EvrakSeri, EvrakSira and the three dates
 * sit beside fields such as StokKodu, Miktar and SiraNo and the discount and KDV figures. No
 * serialization attributes are applied, so each property travels under its own C# name.
 */
using System.Text.Json.Serialization; 

namespace MideTra.Models
{
    public class DepoTransferKaydetRequest
    {
        /// <summary>
        /// KullaniciAdi, LisansNumarasi and SirketAdi are the only strings annotated as nullable,
        /// so a caller may leave them unset.
        /// </summary>
        public string? KullaniciAdi { get; set; }

        public string? LisansNumarasi { get; set; }

        public string? SirketAdi { get; set; }

        public string EvrakSeri { get; set; }

        public long EvrakSira { get; set; }

        public string AlisSatisTipi { get; set; }

        public string GirisCikisTipi { get; set; }

        public string EvrakTipi { get; set; }

        /// <summary>
        /// The three DateTime fields are not nullable, so any one left unassigned keeps
        /// DateTime.MinValue.
        /// </summary>
        public DateTime EvrakTarihi { get; set; }

        public DateTime Teslimtarihi { get; set; }

        public DateTime OdemeTarihi { get; set; }

        public string MusteriKodu { get; set; }

        public string StokKodu { get; set; }

        public string BirimKodu { get; set; }

        /// <summary>
        /// The numeric fields are non-nullable, so any field left unset holds 0 rather than null.
        /// </summary>
        public double Miktar { get; set; }

        public int SiraNo { get; set; }

        public double SatirKdvOrani { get; set; }

        public double SatirToplami { get; set; }

        public double SatirKdvToplami { get; set; }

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

        public int DepoKodu { get; set; }

        /// <summary>
        /// DepoKodu and HedefDepoNo are ints here, unlike the string DepoKodu in DepoModel.
        /// </summary>
        public int HedefDepoNo { get; set; }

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

        public double EvrakAltiIskontoOrani1 { get; set; }

        public double EvrakAltiIskontoToplami1 { get; set; }

        public double EvrakAltiIskontoOrani2 { get; set; }

        public double EvrakAltiIskontoToplami2 { get; set; }

        public double EvrakAltiIskontoOrani3 { get; set; }

        public double EvrakAltiIskontoToplami3 { get; set; }

        /// <summary>
        /// KalemAdedi is typed as a double rather than an int.
        /// </summary>
        public double KalemAdedi { get; set; }

        /// <summary>
        /// KosulKodu starts as an empty string, so it is never null unless a caller assigns null.
        /// </summary>
        public string KosulKodu { get; set; } = string.Empty;
    }
}
