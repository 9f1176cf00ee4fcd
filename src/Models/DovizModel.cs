namespace MideTra.Models
{
    /// <summary>
    /// Currency code and name pair for currency pickers.
    /// </summary>
    public class DovizModel
    {
        public string KODU { get; set; }  // Döviz kodu (örneğin, USD)
        public string ADI { get; set; }  // Döviz adı (örneğin, ABD Doları)
    }
    }
