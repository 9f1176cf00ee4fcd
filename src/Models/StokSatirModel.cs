/*
 * Stores one line's inputs and recomputes AraToplam, KDVToplami, IskontoToplami and GenelToplam on
 * every read, so the totals follow any change to the inputs and cannot be assigned.
 */
namespace MideTra.Models
{
    public class StokSatirModel
    {
        public string StokKodu { get; set; }
        public string StokAdi { get; set; }
        public double Fiyat { get; set; } = 0;
        public double Miktar { get; set; } = 0;
        public string Birim { get; set; }
        public double Iskonto1 { get; set; } = 0;
        public double Iskonto2 { get; set; } = 0;
        public double Iskonto3 { get; set; } = 0;
        public double Iskonto4 { get; set; } = 0;
        public double KDVOrani { get; set; } = 0;
        public double KDVToplami => (Fiyat * Miktar) * KDVOrani / 100;
        public double AraToplam => Fiyat * Miktar;

        public double IskontoToplami => Iskonto1 + Iskonto2 + Iskonto3 + Iskonto4;
        /// <summary>
        /// The four IskontoN values are subtracted as plain amounts, while KDV is taken on the
        /// undiscounted AraToplam. For example, Fiyat 10, Miktar 3, KDVOrani 18 and Iskonto1 3 give
        /// 30 - 3 + 5.4 = 32.4.
        /// </summary>
        public double GenelToplam => AraToplam - IskontoToplami + KDVToplami;
        public string EvrakTipi { get; set; }
        public int SiraNo { get; set; } = 0;
        public string Aciklama { get; set; }
        public string KampanyaKodu { get; set; }
    }
}
