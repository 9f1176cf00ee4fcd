/*
 * Describes one record that pairs a set of Urun members with a matching set of Hediye members,
 * plus a date range, numbered limits, twelve GenelIskonto values and audit fields. All stored
 * values are nullable. IsSelected and Durum at the end differ: IsSelected is a plain bool that
 * starts false, and Durum is a string that starts null.
 */
using System;

namespace MideTra.Models
{
    public class KampanyaModel
    {
        public int ID { get; set; }
        public string BarkodUrun { get; set; }
        public string StokKoduUrun { get; set; }
        public string StokAdiUrun { get; set; }
        public string BirimUrunAdi { get; set; }
        /// <summary>
        /// MiktarUrun and MiktarHediye are double?, while KampanyaHediyeModel holds the same
        /// amounts as plain double, so a null here needs a default when copied across.
        /// </summary>
        public double? MiktarUrun { get; set; }
        public string BarkodHediye { get; set; }
        public string StokKoduHediye { get; set; }
        public string StokAdiHediye { get; set; }
        public string BirimHediyeAdi { get; set; }
        public double? MiktarHediye { get; set; }
        public double? Iskonto { get; set; }
        /// <summary>
        /// Both date bounds are DateTime?, so code checking whether a date falls in the range must
        /// decide what a null bound means; the class itself checks nothing.
        /// </summary>
        public DateTime? BaslangicTarihi { get; set; }
        public DateTime? BitisTarihi { get; set; }
        public double? TabanFiyat { get; set; }
        public string KategoriKodu { get; set; }
        public string KategoriIsmi { get; set; }
        public bool? KategoriMi { get; set; }
        public string MusteriKodu { get; set; }
        public bool? Aktif { get; set; }
        public string KampanyaTipi { get; set; }
        public string SektorKodu { get; set; }
        /// <summary>
        /// AltLimit1 to AltLimit4 and UstLimit1 to UstLimit4 line up by index as four pairs;
        /// nothing in the class compares AltLimitN with UstLimitN.
        /// </summary>
        public double? AltLimit1 { get; set; }
        public double? AltLimit2 { get; set; }
        public double? AltLimit3 { get; set; }
        public double? AltLimit4 { get; set; }
        public double? UstLimit1 { get; set; }
        public double? UstLimit2 { get; set; }
        public double? UstLimit3 { get; set; }
        public double? UstLimit4 { get; set; }
        public double? GenelIskonto1 { get; set; }
        public double? GenelIskonto2 { get; set; }
        public double? GenelIskonto3 { get; set; }
        public double? GenelIskonto4 { get; set; }
        public double? GenelIskonto5 { get; set; }
        public double? GenelIskonto6 { get; set; }
        public double? GenelIskonto7 { get; set; }
        public double? GenelIskonto8 { get; set; }
        public double? GenelIskonto9 { get; set; }
        public double? GenelIskonto10 { get; set; }
        public double? GenelIskonto11 { get; set; }
        public double? GenelIskonto12 { get; set; }
        public string KampanyaKodu { get; set; }
        public string KayitEden { get; set; }
        public DateTime? KayitZamani { get; set; }
        public string Guncelleyen { get; set; }
        public DateTime? GuncellemeZamani { get; set; }
        public string KayitKimden { get; set; }


        
        /// <summary>
        /// IsSelected and Durum have no counterpart among the stored members above them and hold
        /// per-instance state only.
        /// </summary>
        public bool IsSelected { get; set; }
        public string Durum { get; set; }
    }
}
