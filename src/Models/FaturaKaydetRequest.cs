namespace MideTra.Models
{
    /// <summary>
    /// One invoice line as posted to api/Fatura/EvrakKaydet: the same shape as a delivery-note
    /// line request.
    /// </summary>
    public class FaturaKaydetRequest : IrsaliyeKaydetRequest
    {
    }

    /// <summary>
    /// An invoice line shipped from an approved order, carrying the order line it delivers.
    /// </summary>
    public class FaturaKaydetSiparisSevkRequest : FaturaKaydetRequest
    {
        public SiparisDetayModel SiparisDetay { get; set; }
    }
}
