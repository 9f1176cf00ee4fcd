/*
 * Holds one record of descriptive data and flags with no methods or checks. The dates and Aktif
 * are nullable, so absent values stay null.
 */
using System;

namespace MideTra.Models
{
    public class SirketModel
    {
        public int Id { get; set; }
        public string SirketAdi { get; set; }
        public string SirketKodu { get; set; }
        public string DovizTipi { get; set; }
        public DateTime? BaslangicTarihi { get; set; }
        public DateTime? BitisTarihi { get; set; }
        public bool? Aktif { get; set; }
        /// <summary>
        /// Kilitli is a string while Aktif is bool?, so any text can be stored here, and the code
        /// reading it must agree on the values it compares against.
        /// </summary>
        public string Kilitli { get; set; }
        public DateTime? KayitTarihi { get; set; }
        public DateTime? GuncellemeTarihi { get; set; }
        public string Unvan { get; set; }
        public string Versiyon { get; set; }
        public string Adres { get; set; }
        public string Il { get; set; }
        public string Ilce { get; set; }
        public string VergiDairesi { get; set; }
        public string VergiNumarasi { get; set; }
        public string PostaKodu { get; set; }
        public string FaturaLink { get; set; }
        public string WebAdresi { get; set; }
        public string Eposta { get; set; }
        public string Telefon { get; set; }
    }
}
