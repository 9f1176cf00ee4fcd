/*
 * Returns a yes or no answer in IsUygulanabilir together with a KampanyaHediyeModel, which may be
 * null because nothing sets it by default.
 */
namespace MideTra.Models
{
    public class KampanyaUygunlukResult
    {
        public bool IsUygulanabilir { get; set; }
        public KampanyaHediyeModel HediyeBilgisi { get; set; }
    }
    public class KampanyaHediyeModel
    {
        public string KampanyaKodu { get; set; }
        public string StokKoduUrun { get; set; }
        public string StokKoduHediye { get; set; }
        /// <summary>
        /// Unlike KampanyaModel, these amounts are non-nullable doubles that default to 0.
        /// </summary>
        public double MiktarUrun { get; set; }
        public string BirimKoduKoduUrun { get; set; }
        public double MiktarHediye { get; set; }
        public string BirimKoduKoduHediye { get; set; }
        public double Iskonto { get; set; }
        public string KampanyaTipi { get; set; }
    }
}
