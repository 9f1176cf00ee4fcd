/*
 * Has the same properties and types as DepoStokRaporModel, with DepoKodu typed as an int.
 */
namespace MideTra.Models
{
    public class DepoStokRaporuModel
    {
        public string StokKodu { get; set; }
        public string StokAdi { get; set; }
        public double Miktar { get; set; }
        public string BirimKodu { get; set; }
        public int DepoKodu { get; set; }
        public string DepoAdi { get; set; }
    }
}
