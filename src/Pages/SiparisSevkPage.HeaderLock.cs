/*
 * Locks or unlocks the order-shipment page's document header fields and fills its status labels
 * whenever the page appears. OnAppearing loads totals first, then runs the locking method. That
 * method reads the page's shared state (EklenenSatirlar, Iptal, Aktarildi, YazdirmaSayisi) to
 * decide which editors are enabled and what each label shows.
 */
using Microsoft.Maui.Controls.PlatformConfiguration;
using SQLite;
using System;
using System.Net.Http.Json;

namespace MideTra.Pages;

public partial class SiparisSevkPage : TabbedPage
{
 

    /// <summary>
    /// Runs each time the page becomes visible; the header lock awaits the totals load, so it sees
    /// EklenenSatirlar as it stands after that load.
    /// </summary>
    protected override async void OnAppearing()
    {



        base.OnAppearing();
        await LoadToplamlarAsync();
        await EvrakUstBilgiKiilitlemeIslemleri();

    }




    /// <summary>
    /// Evrak Ust Bilgi Kilitleme işlemleri
    /// </summary>
    /// <returns></returns>
    private async Task EvrakUstBilgiKiilitlemeIslemleri()
    {
        // Once any line has been added, the header editors are disabled, so the number, dates,
        // currency and codes cannot change while lines exist.
        if (EklenenSatirlar.Count==0)
        {
            EvrakSeriEntry.IsEnabled= true;
            EvrakSiraEntry.IsEnabled= true;
            EvrakTarihiPicker.IsEnabled= true;
            TeslimTarihiPicker.IsEnabled= true;
            DovizTipiPicker.IsEnabled= true;
            OdemeTarihiPicker.IsEnabled= true;

            OdemeTarihiPicker.IsEnabled = true;
            OzelKodPicker.IsEnabled = true;
        }
        else
        {
            EvrakSeriEntry.IsEnabled = false;
            EvrakSiraEntry.IsEnabled = false;
            EvrakTarihiPicker.IsEnabled = false;
            DepoPicker.IsEnabled = false;
            TeslimTarihiPicker.IsEnabled = false;
            DovizTipiPicker.IsEnabled = false;
            OdemeTarihiPicker.IsEnabled = false;

            OdemeTarihiPicker.IsEnabled = false;
            OzelKodPicker.IsEnabled = false;
            OdemeTipiPicker.IsEnabled = false;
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


        // Zero picks "Hayır"; a count of 3 gives "Yazdırma Durumu: Evet :3 Kez", since
        // ToString("") uses default formatting.
        if (YazdirmaSayisi == 0)
        {
            YazdirildiLabel.Text = "Yazdırma Durumu: Hayır :" + YazdirmaSayisi.ToString("") + " Kez";
        }
        else
        {
            YazdirildiLabel.Text = "Yazdırma Durumu: Evet :" + YazdirmaSayisi.ToString("") + " Kez";
        }




    }



}
