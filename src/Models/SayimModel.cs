/*
 * Count record with the same data fields as SayimKaydetRequest, but without its three identity
 * fields, with non-nullable values, and with ID and STOKADI added.
 */
namespace MideTra.Models
{
    public class SayimModel
    {
        public int ID { get; set; }
        public string STOKKODU { get; set; }
        public string STOKADI { get; set; }
        public string DEPOKODU { get; set; }
        /// <summary>
        /// Non-nullable, so a record lacking these values reads as 0, false or DateTime.MinValue.
        /// </summary>
        public double MIKTAR { get; set; }
        public string BIRIMKODU { get; set; }
        public string FISNO { get; set; }
        public string BARKOD { get; set; }
        public string MUSTERIKODU { get; set; }
        public string PLASIYERKODU { get; set; }
        public DateTime TARIH { get; set; }
        public bool AKTARILDI { get; set; }
        public string EVRAKSERI { get; set; }
        public string SERINO { get; set; }
        public string LOTNO { get; set; }
        public double FIYAT { get; set; }
        public string ADRESKODU { get; set; }
    }
}
