/*
 * Payment type entry holding a code and its display name.
 */
namespace MideTra.Models;

public class OdemeTipiModel
{
    public string KODU { get; set; }     
    public string ADI { get; set; }     
}
