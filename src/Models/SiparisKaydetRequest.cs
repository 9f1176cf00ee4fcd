/*
 * Outgoing order line payload in one flat object: caller identity, document-level values, and one
 * line's quantity, price, discount, tax and location figures. Value-type fields are non-nullable,
 * so any left unset hold 0 or DateTime.MinValue rather than being absent. Among the strings, only
 * KosulKodu starts non-null. The System.Text.Json.Serialization namespace is imported, but no
 * attribute from it is applied, so the property names serve as the keys.
 */
using System;
using System.Text.Json.Serialization;

namespace MideTra.Models
{
    public class SiparisKaydetRequest
    {
        public string KullaniciAdi { get; set; }
        public string LisansNumarasi { get; set; }
        public string SirketAdi { get; set; }
        public string EvrakSeri { get; set; }
        /// <summary>
        /// EvrakSira is a long, as in SiparisDetayModel.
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
        /// IskontoM and Iskonto1 to Iskonto4 each have a SatirIskontoToplami field with the same
        /// suffix; nothing here keeps a rate and its total consistent.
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
        /// DepoKodu is an int here, while SayimKaydetRequest and SiparisDetayModel carry it as a
        /// string.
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
        /// Three EvrakAltiIskontoOrani and EvrakAltiIskontoToplami pairs, numbered 1 to 3.
        /// </summary>
        public double EvrakAltiIskontoOrani1 { get; set; }
        public double EvrakAltiIskontoToplami1 { get; set; }
        public double EvrakAltiIskontoOrani2 { get; set; }
        public double EvrakAltiIskontoToplami2 { get; set; }
        public double EvrakAltiIskontoOrani3 { get; set; }
        public double EvrakAltiIskontoToplami3 { get; set; }
        public double KalemAdedi { get; set; }

        /// <summary>
        /// Starts as an empty string, so it stays non-null unless a caller assigns null.
        /// </summary>
        public string KosulKodu { get; set; } = string.Empty;
    }

}
