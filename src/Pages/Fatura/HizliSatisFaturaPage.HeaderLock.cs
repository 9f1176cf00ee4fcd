namespace MideTra.Pages.Fatura;

public partial class HizliSatisFaturaPage : ContentPage
{
    /// <summary>
    /// Series and number stay editable only while the quick-sale invoice has no lines (the page has
    /// no other header fields; Geri/Yeni/İleri still step to another document).
    /// </summary>
    private async Task EvrakUstBilgiKiilitlemeIslemleri()
    {
        EvrakSeriEntry.IsEnabled = EvrakSiraEntry.IsEnabled = EklenenSatirlar.Count == 0;
    }
}
