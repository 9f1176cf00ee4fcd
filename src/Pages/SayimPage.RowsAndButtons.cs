/*
 * Handles the row and toolbar buttons of the counting page. It loads the warehouse list into the
 * picker, fills the detail panel from a row, deletes single count rows or whole documents over
 * HTTP, and steps the document sequence number. Each network method creates its own HttpClient
 * with a 15 second timeout and builds its query from _apiUrl, _kullaniciAdi, _lisansNumarasi and
 * _sirketAdi. Request errors are shown with DisplayAlert instead of being thrown. Writing to
 * EvrakSiraEntry, as the previous and next buttons do, raises EvrakSiraEntry_TextChanged, which
 * calls EvrakYukle, so each step reloads the document.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;
using MideTra.Models;
using System.Collections.ObjectModel;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;

namespace MideTra.Pages
{
    public partial class SayimPage : TabbedPage
    {
        /// <summary>
        /// Fetches the warehouses, refills DepoListesi in place and normalizes each code. It then
        /// preselects the warehouse named by the PlasiyerCikisDepo preference. With exactly one
        /// warehouse a match is selected and the picker is locked; with more than one a match is
        /// selected and the picker stays enabled. With no match the current selection is left as it
        /// is.
        /// </summary>
        private async Task LoadDepolarAsync()
        {
            try
            {

                var handler = new HttpClientHandler();

                using (var client = new HttpClient(handler))
                {
                    client.Timeout = TimeSpan.FromSeconds(15);
                    // Each credential is escaped, and a null one is sent as an empty value rather
                    // than leaving the parameter out.
                    var url = $"{_apiUrl}/api/Depo/GetDepolarKaynak?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}";

                    var response = await client.GetAsync(url);
                    if (response.IsSuccessStatusCode)
                    {
                        var content = await response.Content.ReadAsStringAsync();
                        // Default serializer options are used, so JSON property names must match
                        // DepoModel's property names exactly, including case; if the body is the
                        // JSON literal null, the loop below throws and the catch block shows its
                        // alert.
                        var depolar = JsonSerializer.Deserialize<List<DepoModel>>(content);

                        if (DepoListesi == null)
                        {
                            DepoListesi = new ObservableCollection<DepoModel>(); // Eğer boşsa başlatın
                        }

                        // Clearing keeps the same collection instance, so calling this again
                        // replaces the entries instead of adding duplicates.
                        DepoListesi.Clear();
                        // Verileri koleksiyona ekliyoruz
                        foreach (var depo in depolar)
                        {

                            // Codes are reduced to their integer text so they compare equal to the
                            // parsed preference below: "007" becomes "7", and a code that is not
                            // an integer, such as "A1", becomes "0".
                            if (int.TryParse(depo.DepoKodu.ToString(), out int numericValue))
                            {
                                depo.DepoKodu = numericValue.ToString();
                            }
                            else
                            {
                                depo.DepoKodu = "0";
                            }
                            depo.DepoAdi = depo.DepoAdi.ToString();
                            DepoListesi.Add(depo);
                        }

                        if (DepoPicker != null && DepoListesi.Count == 1)
                        {
                            // With no stored preference the default "0" is used, which matches
                            // only a warehouse whose code was normalized to "0". Example: a stored
                            // "03" parses to 3 and is looked up as "3".
                            string selectedDepoKodu = Preferences.Get("PlasiyerCikisDepo", "0");
                            if (int.TryParse(selectedDepoKodu, out int depoKodu))
                            {
                                var selectedDepo = DepoListesi.FirstOrDefault(d => d.DepoKodu == depoKodu.ToString());
                                if (selectedDepo != null)
                                {
                                    DepoPicker.SelectedItem = selectedDepo;
                                    // ComboBox'ı devre dışı bırak
                                    DepoPicker.IsEnabled = false;
                                }
                            }
                        }
                        else if (DepoPicker != null && DepoListesi.Count > 1)
                        {
                            string selectedDepoKodu = Preferences.Get("PlasiyerCikisDepo", "0");
                            if (int.TryParse(selectedDepoKodu, out int depoKodu))
                            {
                                var selectedDepo = DepoListesi.FirstOrDefault(d => d.DepoKodu == depoKodu.ToString());
                                if (selectedDepo != null)
                                {
                                    DepoPicker.SelectedItem = selectedDepo;
                                    DepoPicker.IsEnabled = true;
                                }
                            }
                        }

                    }
                    else
                    {
                        await DisplayAlert("Hata", "Depolar yüklenemedi", "Tamam");
                    }
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Hata", "Depolar yüklenirken hata oluştu: " + ex.Message, "Tamam");
            }
        }

        /// <summary>
        /// The row button's CommandParameter carries the SayimModel of that row; its fields are
        /// copied into the editing controls.
        /// </summary>
        private async void OnDetayClicked(object sender, EventArgs e)
        {
            if (sender is Button button && button.CommandParameter is SayimModel SayimDetay)
            {
                StokKoduLabel.Text = SayimDetay.STOKKODU;
                StokAdiLabel.Text = SayimDetay.STOKADI;
                // "N2" formats with two decimals in the current culture, e.g. 1234.5 shows as
                // "1,234.50" where the culture groups with commas.
                MiktarEntry.Text = SayimDetay.MIKTAR.ToString("N2") ?? "0";
                FiyatLabel.Text = SayimDetay.FIYAT.ToString("N2") ?? "0";
                AdresKoduEntry.Text = SayimDetay.ADRESKODU?.ToString();

                // The row's units are loaded first, so the picker's ItemsSource holds them when
                // the matching unit is selected below.
                await LoadStokBirimleri(SayimDetay.STOKKODU);

                // If no BirimModel has the row's unit code, the picker keeps its previous
                // selection.
                BirimKoduPicker.SelectedItem = BirimKoduPicker.ItemsSource?.Cast<BirimModel>().FirstOrDefault(b => b.BirimKodu == SayimDetay.BIRIMKODU) ?? BirimKoduPicker.SelectedItem; // Birim
                StokAnaBirimi.Text = SayimDetay.BIRIMKODU; // Stok ana Birim
            }
        }

        /// <summary>
        /// Deletes a single count row on the server after the user confirms, and removes it from
        /// EklenenSatirlar only when the server reports success.
        /// </summary>
        private async void OnSilClicked(object sender, EventArgs e)
        {
            // A user whose Yonetici preference equals 0 is refused here before any dialog or
            // request.
            int yonetici = Preferences.Get("Yonetici", 0);
            if (int.Parse(yonetici.ToString()) == 0)
            {
                await DisplayAlert("Hata", "Sayim İptal Yetkiniz bulunmamaktadır. Yöneticiniz ile görüşünüz.", "Tamam");
                return;
            }

            if (sender is Button button && button.CommandParameter is SayimModel SayimDetay)
            {
                if (await DisplayAlert("Onay", "Bu Sayimi silmek istediğinize emin misiniz?", "Evet", "Hayır"))
                {
                    var baseUrl = _apiUrl + "/api/Sayim/DeleteSayim";
                    var queryParams = new Dictionary<string, string>
                    {
                        { "id", $"{SayimDetay.ID}" },
                        { "kullaniciAdi", _kullaniciAdi },
                        { "lisansNumarasi", _lisansNumarasi },
                        { "sirketAdi", _sirketAdi }
                    };

                    // Builds "key=value" pairs joined by "&", e.g. id=5&kullaniciAdi=...; unlike
                    // the other requests here, the values are inserted as they are.
                    var queryString = string.Join("&", queryParams.Select(q => $"{q.Key}={q.Value}"));
                    var requestUrl = $"{baseUrl}?{queryString}";

                    try
                    {

                        var handler = new HttpClientHandler();
                        using (var client = new HttpClient(handler))
                        {
                            client.Timeout = TimeSpan.FromSeconds(15);
                            HttpResponseMessage response = await client.DeleteAsync(requestUrl); // DELETE isteği
                            if (response.IsSuccessStatusCode)
                            {
                                await DisplayAlert("Başarılı", "Sayim başarıyla silindi.", "Tamam");

                                // Silinen satırı listeden kaldır
                                EklenenSatirlar.Remove(SayimDetay); // Silinen satırı koleksiyondan çıkar
                            }
                            else
                            {
                                var errorMessage = await response.Content.ReadAsStringAsync();
                                await DisplayAlert("Hata", $"Sayim silinemedi: {errorMessage}", "Tamam");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        await DisplayAlert("Hata", $"Bir hata oluştu: {ex.Message}", "Tamam");
                    }
                }
            }
        }

        /// <summary>
        /// Fetches the next sequence number only when a new document is being entered and the
        /// series text is not blank.
        /// </summary>
        private async void EvrakSeriEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(e.NewTextValue) && YeniEvrakmi == true)
            {
                await LoadEvrakSiraNo();
            }
        }

        /// <summary>
        /// Runs on every change to the sequence text, including changes made by the previous and
        /// next buttons, and reloads that document.
        /// </summary>
        private async void EvrakSiraEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            await EvrakYukle();
        }

        private void DepoPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            var selectedDepo = DepoPicker.SelectedItem as DepoModel;
            if (selectedDepo != null)
            {
                string depoKodu = selectedDepo.DepoKodu; // Seçilen DepoKodu
                // The codes were reduced to integer text in LoadDepolarAsync, so this parse
                // succeeds for warehouses loaded there.
                secilenDepoNo = int.Parse(depoKodu);
            }
        }

        /// <summary>
        /// Deletes a whole document by series and sequence, then reloads the rows with
        /// LoadSatirlarAsync on success. Alerts go through Application.Current.MainPage rather than
        /// this page.
        /// </summary>
        private async Task DeleteEvrak(string evrakSeri, long evrakSira)
        {
            // A Yonetici preference of 0, which is also the default when none is stored, stops the
            // request before any network call.
            int yoneticiCount = int.Parse(Preferences.Get("Yonetici", 0).ToString());
            if (yoneticiCount == 0)
            {
                await Application.Current.MainPage.DisplayAlert("Hata", "Yonetici Yetkiniz bulunmamaktadır. Yöneticiniz ile görüşünüz.", "Tamam");
                return;
            }

            var url = $"{_apiUrl}/api/Sayim/DeleteEvrak?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&evrakSeri={evrakSeri}&evrakSira={evrakSira}";


            try
            {
                var handler = new HttpClientHandler();
                using (var client = new HttpClient(handler))
                {
                    client.Timeout = TimeSpan.FromSeconds(15);

                    HttpResponseMessage response = await client.DeleteAsync(url); // DELETE isteği
                    if (response.IsSuccessStatusCode)
                    {
                        await Application.Current.MainPage.DisplayAlert("Başarılı", "Sayim başarıyla silindi.", "Tamam");
                        await LoadSatirlarAsync();
                    }
                    else
                    {
                        var errorMessage = await response.Content.ReadAsStringAsync();
                        await Application.Current.MainPage.DisplayAlert("Hata", $"Sayim silinemedi: {errorMessage}", "Tamam");
                    }
                }
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Hata", $"Bir hata oluştu: {ex.Message}", "Tamam");
            }
        }

        /// <summary>
        /// Deletes a document after a confirmation dialog, gated on the SayimIptal preference,
        /// which defaults to false. The URL takes the series and sequence from the entry fields'
        /// current text. Unlike DeleteEvrak, rows are not reloaded after success.
        /// </summary>
        private async Task DeleteEvrakOnayAlarak(string evrakSeri, long evrakSira, string alisSatisTipi, string evrakTipi, string normalIade)
        {
            bool sayimIptal = bool.Parse(Preferences.Get("SayimIptal", false).ToString());
            if (!sayimIptal)
            {
                await DisplayAlert("Hata", "Sayim İptal Yetkiniz bulunmamaktadır. Yöneticiniz ile görüşünüz.", "Tamam");
                return;
            }

            if (await DisplayAlert("Onay", "Bu Sayimi silmek istediğinize emin misiniz?", "Evet", "Hayır"))
            {
                var url = $"{_apiUrl}/api/Sayim/DeleteEvrak?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&evrakSeri={EvrakSeriEntry.Text}&evrakSira={EvrakSiraEntry.Text}";

                try
                {
                    var handler = new HttpClientHandler();
                    using (var client = new HttpClient(handler))
                    {
                        client.Timeout = TimeSpan.FromSeconds(15);
                        HttpResponseMessage response = await client.DeleteAsync(url);
                        if (response.IsSuccessStatusCode)
                        {
                            await DisplayAlert("Başarılı", "Sayim başarıyla silindi.", "Tamam");
                        }
                        else
                        {
                            var errorMessage = await response.Content.ReadAsStringAsync();
                            await DisplayAlert("Hata", $"Sayim silinemedi: {errorMessage}", "Tamam");
                        }
                    }
                }
                catch (Exception ex)
                {
                    await DisplayAlert("Hata", $"Bir hata oluştu: {ex.Message}", "Tamam");
                }
            }
        }

        /// <summary>
        /// Steps to the previous document by lowering the sequence by one. For example, "5" becomes
        /// "4", and the text change triggers EvrakYukle. At 1 it warns and stops.
        /// </summary>
        private void OnOncekiFisClicked(object sender, EventArgs e)
        {
            if (EvrakSiraEntry.Text == null) { return; }
            // Null and empty text are both skipped before parsing, because long.Parse accepts
            // neither.
            if (EvrakSiraEntry.Text == "") { return; }

            long EvrakSira = long.Parse(EvrakSiraEntry.Text);
            if (EvrakSira == 1)
            {
                DisplayAlert("Uyarı", "Bu Evrakın Öncesi Bulunmamaktadır.", "Tamam");
                return;
            }
            
            EvrakSira--;
            EvrakSiraEntry.Text = EvrakSira.ToString();

        }

        /// <summary>
        /// Steps to the next document by raising the sequence by one, which triggers EvrakYukle
        /// through the text change.
        /// </summary>
        private void OnSonrakiClicked(object sender, EventArgs e)
        {
            if (EvrakSiraEntry.Text == null) { return; }
            if (EvrakSiraEntry.Text == "") { return; }

            long EvrakSira = long.Parse(EvrakSiraEntry.Text);
            EvrakSira++;
            EvrakSiraEntry.Text = EvrakSira.ToString();
            // The check runs after the new value is written, so going from "9999999998" shows
            // "9999999999" in the entry and then the warning.
            if (EvrakSiraEntry.Text == "9999999999")
            {
                DisplayAlert("Uyarı", "Bu Evrakın Sonrası Bulunmamaktadır.", "Tamam");
                return;
            }
        }

        private void OnEvrakSilButtonClicked(object sender, EventArgs e)
        {

            // The handler returns at once; the confirmation dialog and the delete run in a
            // callback queued on the page's dispatcher.
            Dispatcher.Dispatch(async () =>
            {
                if (await DisplayAlert("Uyarı", "Evrak Silmek İstediğinizden Emin misiniz?", "Evet", "Hayır"))
                {
                    // A sequence that does not parse, such as an empty entry, is treated as an
                    // unsaved document and not sent for deletion.
                    if (!long.TryParse(EvrakSiraEntry.Text, out long evrakSira))
                    {
                        await DisplayAlert("Uyarı", "Kaydedilmeden evrak silinemez!", "Tamam");
                        return;
                    }
                    await DeleteEvrak(EvrakSeriEntry.Text, evrakSira);
                }
            });
        }
    }

}
