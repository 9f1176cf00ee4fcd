/*
 * Pairs a DovizKodu, which starts empty and stays non-null unless null is assigned, with a decimal
 * DovizSatis value.
 */
namespace MideTra.Models
{
    public class DovizKuru
    {
        public string DovizKodu { get; set; } = string.Empty;
        public decimal DovizSatis { get; set; }
    }
}
