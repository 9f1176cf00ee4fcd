using System;
using Microsoft.Maui.Graphics;

namespace MideTra.Models
{
    /// <summary>
    /// Daily collection report row. Toplam adds all six amounts, so each payment should be stored
    /// in exactly one of them or it is counted twice.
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
        /// Computed on every read: 100 cash plus 50 card plus 0 elsewhere gives 150.
        /// </summary>
        public double Toplam { get { return TahsilatTutar + NakitTutar + KrediKartiTutar + CekTutar + SenetTutar + DigerTutar; } }
        /// <summary>
        /// Always black, whatever the amounts or document type.
        /// </summary>
        public Color Renk { get { return Colors.Black; } }
    }
}
