/*
 * Holds five non-nullable doubles, Kdv1 to Kdv5, each 0 until set.
 */
namespace MideTra.Models
{
    public class KdvOranlariModel
    {
        public double Kdv1 { get; set; }
        public double Kdv2 { get; set; }
        public double Kdv3 { get; set; }
        public double Kdv4 { get; set; }
        public double Kdv5 { get; set; }
    }
}
