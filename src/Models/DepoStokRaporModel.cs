/*
 * Carries one report row of plain properties, where DepoKodu is an int while StokKodu and
 * BirimKodu stay strings.
 */
namespace MideTra.Models
{
    public class DepoStokRaporModel
    {
        public string StokKodu { get; set; }
        public string StokAdi { get; set; }
        public double Miktar { get; set; }
        public string BirimKodu { get; set; }
        public int DepoKodu { get; set; }
        public string DepoAdi { get; set; }
    }
}
