namespace MideTra.Models
{
    /// <summary>
    /// Invoice line: the same shape as an order line.
    /// </summary>
    public class FaturaDetayModel : SiparisDetayModel
    {
    }
}
