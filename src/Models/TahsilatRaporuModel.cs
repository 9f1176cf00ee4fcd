/*
 * Holds one flat report row with no attributes or logic. Unlike TahsilatMasrafModel, no member
 * here is typed object: HareketTuru and the rest are concrete strings, doubles, longs or
 * DateTimes.
 */
using System;
namespace MideTra.Models
{
    public class TahsilatRaporuModel
    {
        public long ID { get; set; } = 0;
        public string KullaniciAdi { get; set; }
        public string LisansNumarasi { get; set; }
        public string SirketAdi { get; set; }
        public string MusteriKodu { get; set; }
        public string Unvan { get; set; }
        public string Adres { get; set; }
        public string Il { get; set; }
        public string Ilce { get; set; }
        public string HareketTuru { get; set; }
        /// <summary>
        /// Tarih is a non-nullable DateTime, so an unset row reads DateTime.MinValue, whereas
        /// VadeTarihi and CekVade stay null until assigned.
        /// </summary>
        public DateTime Tarih { get; set; }
        public DateTime? VadeTarihi { get; set; }
        public string FisNo { get; set; }
        public string EvrakSeri { get; set; }
        public long EvrakSiraNo { get; set; }
        public string Aciklama { get; set; }
        /// <summary>
        /// Borc and Alacak have no initializer but still default to 0 as doubles, the same value
        /// Enlem and Boylam are given explicitly.
        /// </summary>
        public double Borc { get; set; }
        public double Alacak { get; set; }
        public string DovizTipi { get; set; }
        public string KasaKodu { get; set; }
        public string EvrakTipi { get; set; }
        public double Enlem { get; set; } = 0;
        public double Boylam { get; set; } = 0;
        public string Banka { get; set; }
        public string Sube { get; set; }
        public string CekNo { get; set; }
        public DateTime? CekVade { get; set; }
        public string NormalIade { get; set; }
    }
}
