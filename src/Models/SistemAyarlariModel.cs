namespace MideTra.Models
{
    /// <summary>
    /// Names of the system settings that login stores in Preferences.
    /// </summary>
    public class SistemAyarlariModel
    {
        public string FiyataMudahale { get; set; }
        public string IskontoMudahale { get; set; }
    }
}
