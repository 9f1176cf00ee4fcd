/*
 * Holds one row with DepoNo as text, plus a read-only Toplam that returns Miktar on each read.
 */
namespace MideTra.Models;

public class DepoStokRaporVerisi
{
    public string StokKodu { get; set; }
    public string StokAdi { get; set; }
    public string DepoNo { get; set; }
    public string DepoAdi { get; set; }
    public double Miktar { get; set; }
    public double Toplam => Miktar;
}
