namespace MideTra.Models
{
    /// <summary>
    /// A line picked on the quick multi-line stock page: the same shape as an order line.
    /// </summary>
    public class EklenenSatirModel : SiparisDetayModel
    {
    }
}
