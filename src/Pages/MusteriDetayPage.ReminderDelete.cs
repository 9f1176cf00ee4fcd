/*
 * Deletes one reminder when its button is tapped: after the user confirms, it sends an HTTP DELETE
 * with the reminder ID and the page's user, license and company values, then removes the item from
 * Hatirlatmalar only if the server reports success.
 */
using MideTra.Models;
using MideTra.Services;
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.Maui.Devices;
using Microsoft.Maui.ApplicationModel;
using System.Collections.Generic;
using Microsoft.Maui.Controls; // Bu namespace maui'den gerekli
using Microsoft.Maui.Controls.Maps;
using Newtonsoft.Json;



namespace MideTra.Pages
{
    public partial class MusteriDetayPage : ContentPage
    {
        private async void OnDeleteHatirlatmaClicked(object sender, EventArgs e)
        {
            var button = sender as Button;
            // The reminder comes from the button's CommandParameter, so if the sender is not a
            // Button or the parameter is not a HatirlatmaModel, the handler does nothing.
            var hatirlatma = button?.CommandParameter as HatirlatmaModel;

            if (hatirlatma != null)
            {
                bool confirm = await DisplayAlert("Silme İşlemi", "Bu kaydı silmek istediğinize emin misiniz?", "Evet", "Hayır");
                if (confirm)
                {
                    var AppApiUrl = ApiSettingsPage.APIURL;
                    // With no API URL set, the handler returns quietly after the user has already
                    // confirmed.
                    if (AppApiUrl == null) { return; }
                    try
                    {
                        var httpClientHandler = new HttpClientHandler();
                        using (var client = new HttpClient(httpClientHandler))
                        {
                            // Null user, license or company values are sent as empty strings, and
                            // each is escaped so characters such as & or spaces cannot break the
                            // query string.
                            var response = await client.DeleteAsync($"{AppApiUrl}/api/Hatirlatma/DeleteHatirlatma?id={hatirlatma.ID}" +
                                $"&kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}" +
                                $"&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}" +
                                $"&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}");
                            if (response.IsSuccessStatusCode)
                            {
                                // The local list changes only after a success status, so a failed
                                // delete leaves the item visible.
                                Hatirlatmalar.Remove(hatirlatma);  // Listeden kaldırma
                                await DisplayAlert("Başarılı", "Hatırlatma başarıyla silindi.", "Tamam");
                            }
                            else
                            {
                                await DisplayAlert("Hata", "Silme işlemi başarısız.", "Tamam");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Exceptions from the request, such as network or URL errors, are shown to
                        // the user instead of escaping this async void handler.
                        await DisplayAlert("Hata", "Silme işlemi sırasında bir hata oluştu: " + ex.Message, "Tamam");
                    }
                }
            }
        }
    }
}
