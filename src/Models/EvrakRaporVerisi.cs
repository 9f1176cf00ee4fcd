/*
 * Holds one row whose read-only Toplam returns AraToplam on every read.
 */
namespace MideTra.Models;

public class EvrakRaporVerisi
{
    public DateTime Tarih { get; set; }
    public double AraToplam { get; set; }
    public string EvrakTipi { get; set; }
    public string NormalIade { get; set; }
    public double Toplam => AraToplam;
}
