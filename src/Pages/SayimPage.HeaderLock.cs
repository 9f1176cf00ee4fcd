namespace MideTra.Pages;

public partial class SayimPage : TabbedPage
{
    /// <summary>
    /// Header lock of the count, after SiparisSevkPage's: series, number and date stay editable
    /// only while the count has no lines; the warehouse is only locked here (LoadDepolarAsync
    /// decides when it is free). A count whose lines are transferred shows as transferred, and
    /// EkleSatir refuses new lines on it.
    /// </summary>
    private async Task EvrakUstBilgiKiilitlemeIslemleri()
    {
        bool satirYok = EklenenSatirlar.Count == 0;
        EvrakSeriEntry.IsEnabled = satirYok;
        EvrakSiraEntry.IsEnabled = satirYok;
        EvrakTarihiPicker.IsEnabled = satirYok;
        if (!satirYok)
        {
            DepoPicker.IsEnabled = false;
        }

        Aktarildi = EklenenSatirlar.Any(s => s.AKTARILDI);
        AktarildiLabel.Text = Aktarildi ? "Aktarıldı Durumu: Evet" : "Aktarıldı Durumu: Hayır";
    }
}
