namespace MideTra.Models
{
    /// <summary>
    /// Delivery-note line: the same shape as an order line.
    /// </summary>
    public class IrsaliyeDetayModel : SiparisDetayModel
    {
    }
}
