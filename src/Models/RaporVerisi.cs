/*
 * Report row for one date whose three amounts sum into Toplam and pick a display colour.
 */
using Microsoft.Maui.Graphics;

namespace MideTra.Models
{
    public class RaporVerisi
    {
        public DateTime Tarih { get; set; }
        public double TahsilatTutar { get; set; }
        public double FaturaTutar { get; set; }
        public double IadeTutar { get; set; }
        public string EvrakTipi { get; set; }
        public string NormalIade { get; set; }

        public double Toplam => TahsilatTutar + FaturaTutar + IadeTutar;

        /// <summary>
        /// The first positive amount decides, checked as TahsilatTutar and then FaturaTutar;
        /// anything else, including all zeros, gets the third colour. With TahsilatTutar 0 and
        /// FaturaTutar 150, the second colour is returned.
        /// </summary>
        public Color Renk
        {
            get
            {
                if (TahsilatTutar > 0)
                    return Color.FromHex("#00BFFF"); // soft mavi
                else if (FaturaTutar > 0)
                    return Color.FromHex("#FF4500"); // fatura için turuncu
                else
                    return Color.FromHex("#8A2BE2"); // iade için mor
            }
        }
    }
}
