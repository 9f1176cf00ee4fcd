/*
 * Four row-tap handlers on the report page share one flow: ask for a yes/no confirmation, load
 * customer details from the tapped document's customer code and address number, then push the page
 * for that document type. Each page gets the page's user, license and company fields, the tapped
 * document, the shared _musteriDetayModel field and false.
 */
using MideTra.Helpers;
using MideTra.Models;
using Newtonsoft.Json;
using System.Net.Http.Json;
using Microsoft.Maui.Controls;
using System.Collections.Generic;

namespace MideTra.Pages;

public partial class RaporlarPage : ContentPage
{
    private async void OnSiparisTitleClick(MideTra.Models.SiparisMasterModel evrak, List<MideTra.Models.SiparisMasterModel> evrakList)
    {
        // DisplayAlert returns true only for "Evet"; choosing "Hayır" leaves the page where it is.
        var answer = await DisplayAlert("Detay", "Detayına gitmek ister misiniz?", "Evet", "Hayır");

        if (answer)
        {
            // The address number comes from the tapped document; a null AdresNo falls back to "0".
            await LoadMusteriDetails(evrak.MusteriKodu, evrak.AdresNo?.ToString() ?? "0");

            // This runs only after LoadMusteriDetails has been awaited, so _musteriDetayModel is
            // read after that call completes.
            await Navigation.PushAsync(new SiparisPage(_kullaniciAdi, _lisansNumarasi, _sirketAdi, evrak, _musteriDetayModel,false));
        }
    }

    private async void OnFaturaTitleClick(MideTra.Models.FaturaMasterModel evrak, List<MideTra.Models.FaturaMasterModel> evrakList)
    {
        var answer = await DisplayAlert("Detay", "Detayına gitmek ister misiniz?", "Evet", "Hayır");

        if (answer)
        {
            // Same fallback as for orders: an invoice with no AdresNo is looked up with "0".
            await LoadMusteriDetails(evrak.MusteriKodu, evrak.AdresNo?.ToString() ?? "0");

            await Navigation.PushAsync(new FaturaPage(_kullaniciAdi, _lisansNumarasi, _sirketAdi, evrak, _musteriDetayModel,false));
        }
    }
    private async void OnDepoTransferTitleClick(MideTra.Models.DepoTransferMasterModel evrak, List<MideTra.Models.DepoTransferMasterModel> evrakList)
    {
        var answer = await DisplayAlert("Detay", "Detayına gitmek ister misiniz?", "Evet", "Hayır");

        if (answer)
        {
            await LoadMusteriDetails(evrak.MusteriKodu, evrak.AdresNo?.ToString() ?? "0");

            // Transfer documents keep the same load-then-push order as the other handlers.
            await Navigation.PushAsync(new DepoTransferPage(_kullaniciAdi, _lisansNumarasi, _sirketAdi, evrak, _musteriDetayModel,false));
        }
    }
    private async void OnTeklifTitleClick(MideTra.Models.TeklifMasterModel evrak, List<MideTra.Models.TeklifMasterModel> evrakList)
    {
        var answer = await DisplayAlert("Detay", "Detayına gitmek ister misiniz?", "Evet", "Hayır");

        if (answer)
        {
            await LoadMusteriDetails(evrak.MusteriKodu, evrak.AdresNo?.ToString() ?? "0");

            await Navigation.PushAsync(new TeklifPage(_kullaniciAdi, _lisansNumarasi, _sirketAdi, evrak, _musteriDetayModel,false));
        }
    }
}
