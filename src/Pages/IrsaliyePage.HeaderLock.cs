/*
 * Each time the page appears, it reloads totals and then sets the document header's editability
 * and status labels. Header entries and pickers are enabled while the added-row list is empty and
 * disabled once it holds at least one row. The cancel, transferred and print-count labels are then
 * rewritten from the current field values.
 */
using MideTra.Models;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Platform;
using Microsoft.Maui.Handlers;
using Newtonsoft.Json;
using static System.Runtime.InteropServices.JavaScript.JSType;
using Microsoft.Maui.Media;
using SkiaSharp;
using SkiaSharp.Views.Maui;
using SkiaSharp.Views.Maui.Controls;
using ZXing.Net.Maui.Controls;
using ZXing.Net.Maui;

namespace MideTra.Pages;

public partial class IrsaliyePage : TabbedPage
{

    /// <summary>
    /// Both steps are awaited in sequence, so the header lock and labels are set only after
    /// LoadToplamlarAsync has completed.
    /// </summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();

        await LoadToplamlarAsync();
        await EvrakUstBilgiKiilitlemeIslemleri();

    }


    private async Task EvrakUstBilgiKiilitlemeIslemleri()
    {
        //bu modülde textentry ve pickerlar kapatılıyor ki girilen satır olunca bunları kapatsın
        try
        {


            // With a row count of 0, the listed header controls are enabled; with a count of 1 or
            // more, they are disabled.
            if (EklenenSatirlar.Count == 0)
            {
                EvrakSeriEntry.IsEnabled = true;
                EvrakSiraEntry.IsEnabled = true;
                EvrakTarihiPicker.IsEnabled = true;
                TeslimTarihiPicker.IsEnabled = true;
                DovizTipiPicker.IsEnabled = true;
                OdemeTarihiPicker.IsEnabled = true;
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


            if (Iptal == true)
            {
                IptalLabel.Text = "İptal Durumu: Evet";
            }
            else if (Iptal == false)
            {
                IptalLabel.Text = "İptal Durumu: Hayır";
            }

            if (Aktarildi == true)
            {
                AktarildiLabel.Text = "Aktarıldı Durumu: Evet";
            }
            else if (Aktarildi == false)
            {
                AktarildiLabel.Text = "Aktarıldı Durumu: Hayır";
            }

            // For example, a count of 0 gives "Yazdırma Durumu: Hayır :0 Kez" and a count of 3
            // gives "Yazdırma Durumu: Evet :3 Kez".
            if (YazdirmaSayisi == 0)
            {
                YazdirildiLabel.Text = "Yazdırma Durumu: Hayır :" + YazdirmaSayisi.ToString() + " Kez";
            }
            else
            {
                YazdirildiLabel.Text = "Yazdırma Durumu: Evet :" + YazdirmaSayisi.ToString() + " Kez";
            }
        }
        catch (Exception ex)
        {
            // Rethrowing with a bare throw keeps the original stack trace and passes the exception
            // up to OnAppearing, which does not catch it.
            throw;
        }
    }
}
