using System;

namespace MideTra.Models
{
    /// <summary>
    /// A reminder for a customer, as stored by api/Hatirlatma. AKTIF is 1 for active.
    /// </summary>
    public class HatirlatmaModel
    {
        public int ID { get; set; }
        public string MUSTERIKODU { get; set; }
        public string UNVAN { get; set; }
        public DateTime? TARIH { get; set; }
        public string ACIKLAMA { get; set; }
        public int? AKTIF { get; set; }
        public int TERMINALID { get; set; }
        public string GUNCELLEYEN { get; set; }
        public DateTime? GUNCELLEMEZAMANI { get; set; }
    }
}
