using System;
using Microsoft.Maui.Graphics;

namespace MideTra.Models
{
    /// <summary>
    /// Daily collection report row. TahsilatTutar holds the day's whole total and the type amounts
    /// are its parts, so Toplam is TahsilatTutar alone.
    /// </summary>
    public class TashilatMasrafRaporVerisi
    {
        public DateTime Tarih { get; set; }
        public double TahsilatTutar { get; set; }
        public double NakitTutar { get; set; }
        public double KrediKartiTutar { get; set; }
        public double CekTutar { get; set; }
        public double SenetTutar { get; set; }
        public double DigerTutar { get; set; }
        public string Aciklama { get; set; }
        public string EvrakTipi { get; set; }
        public string NormalIade { get; set; }
        /// <summary>
        /// Computed on every read: a day of 100 cash and 50 card gives 150.
        /// </summary>
        public double Toplam { get { return TahsilatTutar; } }
        /// <summary>
        /// Always black, whatever the amounts or document type.
        /// </summary>
        public Color Renk { get { return Colors.Black; } }
    }
}
