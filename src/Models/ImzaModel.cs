using System;

namespace MideTra.Models
{
    /// <summary>
    /// A customer's signature for a document, sent to api/Imza/AddImza as a base64 PNG.
    /// </summary>
    public class ImzaModel
    {
        public string EvrakSeri { get; set; }
        public long EvrakSira { get; set; }
        public string PlasiyerKodu { get; set; }
        public string ImzaBase64 { get; set; }
        public string EvrakTipi { get; set; }
        public string MusteriKodu { get; set; }
        public DateTime Tarih { get; set; }
        public string KayitEden { get; set; }
    }
}
