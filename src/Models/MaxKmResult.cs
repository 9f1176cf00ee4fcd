/*
 * Wraps a single int, SONUC, which is 0 until assigned.
 */
namespace MideTra.Models
{
    public class MaxKmResult
    {
        public int SONUC { get; set; }

    }
}
