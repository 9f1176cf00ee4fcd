namespace MideTra.Models
{
    /// <summary>
    /// Invoice header: the same shape as the order header, plus the customer name the report
    /// list shows.
    /// </summary>
    public class FaturaMasterModel : SiparisMasterModel
    {
        public string MusteriAdi { get; set; }
    }
}
