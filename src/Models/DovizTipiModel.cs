/*
 * Data holder pairing a currency type code with its display name.
 */
namespace MideTra.Models
{
    public class DovizTipiModel
    {
        public string KODU { get; set; }
        public string ADI { get; set; }
    }
}
