/*
 * Stock search result where every field, even numeric-looking ones like KdvOrani, Fiyat and
 * DepoMiktari, is a nullable string that callers must parse.
 */
namespace MideTra.Models;

public class SearchStokModel
{
    public string? StokKodu { get; set; }
    public string? StokAdi { get; set; }
    public string? KdvOrani { get; set; }  
    public string? Fiyat { get; set; }
    public string? DepoMiktari { get; set; }
    public string? AnaBirimi { get; set; }
    public string? MarkaKodu { get; set; }
    public string? KampanyaKodu { get; set; }  
    public string? IskontoKodu { get; set; }
    public string? StokResmi { get; set; }
}
