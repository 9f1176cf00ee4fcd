/*
 * Each time the page appears, totals are loaded and then the document header is locked or unlocked
 * and the status labels are refreshed. Header entry fields stay editable only while
 * EklenenSatirlar is empty, and once it holds rows they are disabled. The three status labels are
 * filled from Iptal, Aktarildi and YazdirmaSayisi.
 */
using Microcharts;
using Microsoft.Maui.Graphics.Text;
using MideTra;
using System.Threading.Tasks;
using System;
namespace MideTra.Pages;

public partial class DepoTransferPage : TabbedPage
{
    #region OnAppearig
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await LoadToplamlarAsync();
        // Awaited only after LoadToplamlarAsync completes, so the two steps never run interleaved.
        await EvrakUstBilgiKiilitlemeIslemleri();
    }

    private async Task EvrakUstBilgiKiilitlemeIslemleri()
    {
        if (EklenenSatirlar.Count == 0)
        {
            EvrakSeriEntry.IsEnabled = true;
            EvrakSiraEntry.IsEnabled = true;
            EvrakTarihiPicker.IsEnabled = true;
            TeslimTarihiPicker.IsEnabled = true;
            DovizTipiPicker.IsEnabled = true;
        }
        else
        {
            // With at least one added row, the header fields, DepoPicker included, are disabled.
            EvrakSeriEntry.IsEnabled = false;
            EvrakSiraEntry.IsEnabled = false;
            EvrakTarihiPicker.IsEnabled = false;
            DepoPicker.IsEnabled = false;
            TeslimTarihiPicker.IsEnabled = false;
            DovizTipiPicker.IsEnabled = false;
        }
        if (Iptal)
        {
            IptalLabel.Text = "İptal Durumu: Evet";
        }
        else
        {
            IptalLabel.Text = "İptal Durumu: Hayır";
        }
        if (Aktarildi)
        {
            AktarildiLabel.Text = "Aktarıldı Durumu: Evet";
        }
        else
        {
            AktarildiLabel.Text = "Aktarıldı Durumu: Hayır";
        }
        // A count of 0 gives "Yazdırma Durumu: Hayır :0 Kez", and a count of 3 gives "Yazdırma
        // Durumu: Evet :3 Kez".
        if ( YazdirmaSayisi == 0)
        {
            YazdirildiLabel.Text = "Yazdırma Durumu: Hayır :" + YazdirmaSayisi.ToString() + " Kez";
        }
        else
        {
            YazdirildiLabel.Text = "Yazdırma Durumu: Evet :" + YazdirmaSayisi.ToString() + " Kez";
        }
        
    }
    #endregion
}
