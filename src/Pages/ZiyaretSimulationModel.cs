namespace MideTra.Pages
{
    /// <summary>
    /// Mutable holder with no validation; the doubles start at zero and Tarih at DateTime.MinValue
    /// until set.
    /// </summary>
    public class ZiyaretSimulationModel
    {
        public double Enlem { get; set; }
        public double Boylam { get; set; }
        public DateTime Tarih { get; set; }
        /// <summary>
        /// The string properties have no initializer, so each stays null until assigned.
        /// </summary>
        public string MusteriKodu { get; set; }
        public string Unvan { get; set; }
        public string Aciklama { get; set; }
        public string EvrakTipi { get; set; }
    }
}
