/*
 * Outgoing count entry: the first three fields identify the caller, and the rest carry one
 * record's values.
 */
namespace MideTra.Models
{
    public class SayimKaydetRequest
    {
        public string KullaniciAdi { get; set; }
        public string LisansNumarasi { get; set; }
        public string SirketAdi { get; set; }

        /// <summary>
        /// Every value-type field here is nullable, so unset fields stay null instead of defaulting
        /// to 0, false or DateTime.MinValue.
        /// </summary>
        public string STOKKODU { get; set; }
        public string DEPOKODU { get; set; }
        public double? MIKTAR { get; set; }
        public string BIRIMKODU { get; set; }
        public string FISNO { get; set; }
        public string BARKOD { get; set; }
        public string MUSTERIKODU { get; set; }
        public string PLASIYERKODU { get; set; }
        public DateTime? TARIH { get; set; }
        public bool? AKTARILDI { get; set; }
        public string EVRAKSERI { get; set; }
        public string SERINO { get; set; }
        public string LOTNO { get; set; }
        public double? FIYAT { get; set; }
        public string ADRESKODU { get; set; }
    }
}
