/*
 * Loads the campaigns that apply to the current customer from a web API and marks each one as
 * applied or not applied on the open order document. It also lets the user apply or remove a
 * campaign through a button whose text, "Uygula" or "Kaldır", picks the action. The same partial
 * class handles the back button and the Save, Print, Delete and Collection buttons, and it keeps
 * the payment date in step with the document date and the chosen term. Actions are guarded by
 * Preferences permission flags, the print count YazdirmaSayisi and the local Kaydedildimi flag.
 * Each request built here carries the user, license and company in its query string. After a
 * campaign is changed on the server, the page reloads lines with LoadSatirlarAsync and then totals
 * with LoadToplamlarAsync.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.Maui.Controls;
using MideTra.Models;
using SQLite;
using Microsoft.Maui.Storage;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.Maui.ApplicationModel;
using Application = Microsoft.Maui.Controls.Application;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics.Text;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Media;


namespace MideTra.Pages
{
    public partial class SiparisPage : TabbedPage
    {

        /// <summary>
        /// Works in two stages. First it fetches the active campaigns for the customer and sector.
        /// Then, for each non-null campaign, it asks the server about that campaign's status on the
        /// current document, identified by series, sequence and types, and copies the returned
        /// "Durum" into the model. The filled Kaydedildimi-independent Kampanyalar collection
        /// becomes the CollectionView source. Failures are shown in alerts and the method never
        /// throws to its caller.
        /// </summary>
        private async Task LoadKampanyalar()
        {
            // Entry ("GIRIS") documents get no campaigns: the panel is hidden and no request is
            // sent.
            if (_girisCikisTipi == "GIRIS")
            {
                KampanyalarFrame.IsVisible = false;
                return;
            }

            try
            {
                var handler = new HttpClientHandler();

                using (var client = new HttpClient(handler))
                {
                    // The timeout applies to each request on this client separately, so both the
                    // list call and every per-campaign status call get their own 15 seconds.
                    client.Timeout = TimeSpan.FromSeconds(15);

                    var apiUrl = $"{_apiUrl}/api/Kampanya/GetAktifKampanyalar" +
                                 $"?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}" +
                                 $"&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}" +
                                 $"&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}" +
                                 $"&musteriKodu={_musteriDetay.MusteriKodu}" +
                                 $"&sektorKodu={_musteriDetay.SektorKodu}";

                    // Customer and sector codes are taken from _musteriDetay, so that object must
                    // already be loaded before this method runs.
                    var response = await client.GetAsync(apiUrl);

                    if (response.IsSuccessStatusCode)
                    {
                        // 1) Tüm kampanyaları çekip Kampanyalar listesine atma
                        var content = await response.Content.ReadAsStringAsync();
                        // Case-insensitive matching lets JSON property names bind to KampanyaModel
                        // properties whatever their casing.
                        var allKampanyalar = System.Text.Json.JsonSerializer.Deserialize<List<KampanyaModel>>(
                            content,
                            new JsonSerializerOptions { PropertyNameCaseInsensitive = true });

                        // The collection is emptied before it is refilled, so calling this method
                        // again replaces the list instead of appending to it.
                        Kampanyalar.Clear();
                        foreach (var kampanya in allKampanyalar)
                        {
                            // Null entries in the JSON array are skipped and never reach the
                            // collection.
                            if (kampanya != null)
                            {
                                // 2) Siparişte mevcut ise Durum'u "Kaldır", değilse "Uygula" yap
                                var statusApiUrl = $"{_apiUrl}/api/Kampanya/KontrolKampanyaDurumuSiparis" +
                                                   $"?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}" +
                                                   $"&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}" +
                                                   $"&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}" +
                                                   $"&evrakSeri={EvrakSeriEntry.Text}" +
                                                   $"&evrakSira={EvrakSiraEntry.Text}" +
                                                   $"&tipi={_alisSatisTipi}" +
                                                   $"&evrakTipi={_evrakTipi}" +
                                                   $"&kampanyaKodu={kampanya.KampanyaKodu}";
                                // Status requests run one after another inside the loop, so a list
                                // of 5 campaigns costs 1 + 5 = 6 round trips before the view is
                                // updated.
                                var statusResponse = await client.GetAsync(statusApiUrl);

                                if (statusResponse.IsSuccessStatusCode)
                                {
                                    var statusContent = await statusResponse.Content.ReadAsStringAsync();
                                    // The status body is read as a flat object of string values. A
                                    // non-string value makes deserialization throw, and that ends
                                    // the whole load in the catch block below.
                                    var statusObject = System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, string>>(
                                        statusContent,
                                        new JsonSerializerOptions { PropertyNameCaseInsensitive = true });

                                    // Dictionary keys are not affected by
                                    // PropertyNameCaseInsensitive, so the key must be exactly
                                    // "Durum". If it is missing, Durum keeps whatever value came
                                    // with the campaign list.
                                    if (statusObject != null
                                        && statusObject.TryGetValue("Durum", out var durumVal))
                                    {
                                        // Durum holds the server's text as is. The apply/remove
                                        // handler compares button text against "Uygula" and
                                        // "Kaldır" exactly.
                                        kampanya.Durum = durumVal;
                                    }
                                }
                                else
                                {
                                    // A failed status call is treated as "not applied yet", so the
                                    // campaign is offered for applying.
                                    kampanya.Durum = "Uygula";
                                }

                                // Tüm sonuçları gözlemlenebilir koleksiyona ekle
                                Kampanyalar.Add(kampanya);
                            }
                        }

                        // Collection view için dataSource'u güncelle
                        KampanyaCollectionView.ItemsSource = Kampanyalar;
                    }
                    else
                    {
                        // In this branch Kampanyalar is not cleared, so items from an earlier
                        // successful load stay visible.
                        await DisplayAlert("Bilgi", "Müşteriye Uygun Kampanya bulunamadı.", "Tamam");
                    }
                }
            }
            catch (Exception ex)
            {
                // Network errors, timeouts (which surface as a cancellation exception) and JSON
                // errors all end up here.
                await DisplayAlert("Hata", "Kampanyalar yüklenirken bir hata oluştu: " + ex.Message, "Tamam");
            }
        }

        /// <summary>
        /// Keeps a single selected campaign by setting IsSelected on every item in Kampanyalar. The
        /// campaign is taken from the radio button's BindingContext, and a sender of another type
        /// or a context that is not a KampanyaModel is ignored.
        /// </summary>
        private void OnKampanyaSelected(object sender, CheckedChangedEventArgs e)
        {
            var radioButton = sender as RadioButton;
            if (radioButton == null) return;

            var selectedKampanya = radioButton.BindingContext as KampanyaModel;
            if (selectedKampanya == null) return;

            // Tüm kampanyaların IsSelected özelliğini güncelle
            foreach (var kampanya in Kampanyalar)
            {
                // Comparison is by reference, so only the exact instance bound to this radio
                // button becomes true and all the others become false.
                kampanya.IsSelected = (kampanya == selectedKampanya);
            }
        }

        /// <summary>
        /// A single handler serves both applying and removing. It refuses documents with no lines
        /// or with a print count above zero. It then reads the campaign from the button's
        /// CommandParameter and branches on the button's current text. Any text other than "Uygula"
        /// or "Kaldır" does nothing. After a success it flips the text, so the next click on the
        /// same button runs the opposite branch.
        /// </summary>
        private async void OnKampanyaUygulaClicked(object sender, EventArgs e)
        {
            if (EyuklenenSatirlar.Count == 0)
            {
                await DisplayAlert("Uyarı", "Henüz ürün eklenmediği için kampanya uygulanamaz!", "Tamam");
                return;
            }

            // The print-count guard runs before both branches, so a printed document can neither
            // gain nor lose a campaign here.
            if (YazdirmaSayisi > 0)
            {
                // Daha önce yazdırılmış bir evraka kampanya uygulamak kesinlikle istemiyoruz.
                await Application.Current.MainPage.DisplayAlert("Hata", "Yazdırılmış Evraka kampanya uygulanamaz. Yoneticiniz ile gorusunuz.", "Tamam");
                return;
            }

            var button = sender as Button;
            if (button != null)
            {
                var parameter = button.CommandParameter;
                // If CommandParameter is not a KampanyaModel, the click is silently ignored.
                var selectedKampanya = parameter as KampanyaModel;


                if (selectedKampanya != null)
                {
                    // Kampanya uygulanabilirliğini kontrol et
                    if (button.Text == "Uygula")
                    {
                        // The user confirms before any request is sent. Declining only shows a
                        // cancellation notice.
                        var confirm = await DisplayAlert("Kampanya Uygulama Onayı", selectedKampanya.KampanyaKodu + " - " + selectedKampanya.KampanyaTipi + " kampanyası seçilmiştir. Uygulamak ister misiniz?", "Evet", "Hayır");
                        if (confirm)
                        {
                            try
                            {
                                var handler = new HttpClientHandler();
                                using (var client = new HttpClient(handler))
                                {
                                    client.Timeout = TimeSpan.FromSeconds(15);

                                    // Kampanya kontrolü için yeni API çağrısı
                                    var kontrolApiUrl = $"{_apiUrl}/api/Kampanya/KontrolKampanyaUygunlukSiparis?" +
                                                        $"kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}" +
                                                        $"&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}" +
                                                        $"&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}" +
                                                        $"&evrakSeri={EvrakSeriEntry.Text}" +
                                                        $"&evrakSira={EvrakSiraEntry.Text}" +
                                                        $"&tipi={_alisSatisTipi}" +
                                                        $"&evrakTipi={_evrakTipi}" +
                                                        $"&kampanyaKodu={selectedKampanya.KampanyaKodu}" +
                                                        $"&musteriKodu={_musteriKodu}" +
                                                        $"&sektorKodu={_musteriDetay.SektorKodu}";

                                    // The eligibility check sends the document identity together
                                    // with the customer and sector codes, and the server decides
                                    // whether the campaign fits.
                                    var kontrolResponse = await client.GetAsync(kontrolApiUrl);

                                    if (kontrolResponse.IsSuccessStatusCode)
                                    {
                                        var kontrolContent = await kontrolResponse.Content.ReadAsStringAsync();
                                        // A null result or IsUygulanabilir == false both lead to
                                        // the "customer does not meet the criteria" message.
                                        var result = System.Text.Json.JsonSerializer.Deserialize<KampanyaUygunlukResult>(kontrolContent, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });

                                        if (result != null && result.IsUygulanabilir)
                                        {
                                            // Hediye bilgisi uygun bir şekilde ayarlanır
                                            KampanyaHediyeModel kampanyaHediyeModel = result.HediyeBilgisi;

                                            // Evraktaki ürünün miktarını al ve kampanya kuralına uygun kaç adet alınması gerektiğini hesapla
                                            var miktarUrun = await GetEvraktakiMiktarSiparisAsync(
                                                        EvrakSeriEntry.Text,
                                                        EvrakSiraEntry.Text,
                                                        _alisSatisTipi,
                                                        _evrakTipi,
                                                        kampanyaHediyeModel.KampanyaKodu,
                                                        _musteriKodu,
                                                        kampanyaHediyeModel.StokKoduUrun);

                                            // Kampanya miktarını al
                                            double miktarHediyeGenelToplam = (int)(miktarUrun / kampanyaHediyeModel.MiktarUrun) * kampanyaHediyeModel.MiktarHediye;

                                            // The gift quantity counts only whole multiples of the
                                            // rule. It is computed as (int)(miktarUrun /
                                            // MiktarUrun) * MiktarHediye. For example, with 25
                                            // units on the document and a "buy 10, get 2" rule: 25
                                            // / 10 = 2.5, truncated to 2, times 2 gives 4 gift
                                            // units. With 7 units: 0.7 truncates to 0, so the else
                                            // branch runs and nothing is added.
                                            if (miktarHediyeGenelToplam > 0)
                                            {
                                                // Kampanyayı uygula
                                                await EkleSatirKampanya(kampanyaHediyeModel, miktarHediyeGenelToplam);

                                                // Satırları ve toplamları yeniden yükleyip göster
                                                await LoadSatirlarAsync();
                                                // Lines are reloaded before totals. This is the same
                                                // order used after a removal.
                                                await LoadToplamlarAsync();

                                                // The button text changes only after the gift lines
                                                // were added and the view reloaded, so a failure
                                                // earlier in this block leaves the button on
                                                // "Uygula".
                                                await DisplayAlert("Kampanya Uygulandı", "Seçilen kampanya başarıyla uygulandı.", "Tamam");

                                                // Butonun metnini "Kaldır" olarak değiştirin
                                                button.Text = "Kaldır";
                                            }
                                            else
                                            {
                                                // No gift lines are added when the quantity rounds
                                                // down to zero. The button keeps its "Uygula" text.
                                                await DisplayAlert("Kampanya", "Seçilen kampanyadan faydalanabilmek için yeterli miktarda alınmadığı için kampanya uygulanmamıştır.", "Tamam");
                                            }
                                        }
                                        else
                                        {
                                            // The request succeeded, but the server judged the
                                            // campaign not applicable to this customer or
                                            // document.
                                            await DisplayAlert("Kampanya Uygulanamadı", "Bu müşteri kampanya kriterlerine uygun değil.", "Tamam");
                                        }
                                    }
                                    else
                                    {
                                        // A non-success HTTP status is reported separately from
                                        // the "not eligible" answer.
                                        await DisplayAlert("Hata", "Kampanya uygunluk kontrolü başarısız oldu.", "Tamam");
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // Exceptions from any step after confirmation, including adding
                                // lines and reloading, are shown here, and the button text is left
                                // unchanged.
                                await DisplayAlert("Hata", "Bir hata oluştu: " + ex.Message, "Tamam");
                            }
                        }
                        else
                        {
                            // Declining the confirmation leaves the document and the button
                            // exactly as they were.
                            await DisplayAlert("Kampanya Uygulaması İptal", "Kampanya uygulama işlemi iptal edildi.", "Tamam");
                        }
                    }
                    else if (button.Text == "Kaldır")
                    {
                        // Removal is also confirmed first. Unlike applying, declining shows no
                        // further message.
                        var confirm = await DisplayAlert("Kampanya Kaldırma Onayı", selectedKampanya.KampanyaKodu + " kampanyasını kaldırmak istiyor musunuz?", "Evet", "Hayır");
                        if (confirm)
                        {
                            try
                            {
                                // The KampanyaMudahale permission defaults to false, so a device
                                // without the stored key cannot remove campaigns. The check comes
                                // after the confirmation dialog. Converting the bool to text and
                                // back gives the same bool.
                                if (!bool.Parse(Preferences.Default.Get<bool>("KampanyaMudahale", false).ToString()))
                                {
                                    await DisplayAlert("Hata", "Kampanyaya müdahale yetkiniz bulunmamaktadir. Yoneticiniz ile gorusunuz.", "Tamam");
                                    return;
                                }

                                var handler = new HttpClientHandler();
                                using (var client = new HttpClient(handler))
                                {
                                    client.Timeout = TimeSpan.FromSeconds(15);

                                    // Removal is sent as an HTTP DELETE with every argument in the
                                    // query string, including the campaign code and the customer
                                    // code.
                                    var apiUrl = $"{_apiUrl}/api/Kampanya/KampanyaKaldirSiparis?" +
                                              $"kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}" +
                                              $"&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}" +
                                              $"&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}" +
                                              $"&evrakSeri={EvrakSeriEntry.Text}" +
                                              $"&evrakSira={EvrakSiraEntry.Text}" +
                                              $"&tipi={_alisSatisTipi}" +
                                              $"&evrakTipi={_evrakTipi}" +
                                              $"&kampanyaKodu={selectedKampanya.KampanyaKodu}" +
                                              $"&musteriKodu={_musteriKodu}";

                                    var response = await client.DeleteAsync(apiUrl);

                                    if (response.IsSuccessStatusCode)
                                    {
                                        var content = await response.Content.ReadAsStringAsync();
                                        // The body is read as an object of boolean values.
                                        // Case-insensitive matching does not apply to dictionary
                                        // keys, so the key must be exactly "isKaldirildi".
                                        var result = System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, bool>>(content, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });

                                        bool isKaldirildi;
                                        // Only an explicit true counts as removed. A false value,
                                        // a missing key or a null body all fall to the "could not
                                        // be removed" message.
                                        if (result != null && result.TryGetValue("isKaldirildi", out isKaldirildi) && isKaldirildi)
                                        {
                                            // Satırları ve toplamları yeniden yükle
                                            await LoadSatirlarAsync();
                                            await LoadToplamlarAsync();

                                            await DisplayAlert("Kampanya Kaldırıldı", "Seçilen kampanya başarıyla kaldırıldı.", "Tamam");

                                            // Butonun metnini "Uygula" olarak değiştirin
                                            button.Text = "Uygula";
                                        }
                                        else
                                        {
                                            // The button keeps "Kaldır" in this case, so the user
                                            // can try again.
                                            await DisplayAlert("Kampanya kaldırma başarısız", "Bu kampanya kaldırılamadı veya zaten kaldırılmış olabilir.", "Tamam");
                                        }
                                    }
                                    else
                                    {
                                        // A non-success HTTP status leaves lines, totals and
                                        // button text untouched.
                                        await DisplayAlert("Hata", "Kampanya kaldırma işlemi başarısız oldu.", "Tamam");
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // Exceptions, including timeouts, are shown and the button state
                                // is not changed.
                                await DisplayAlert("Hata", "Bir hata oluştu: " + ex.Message, "Tamam");
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Always returns true, which cancels the default back navigation. The override is
        /// synchronous and cannot await a dialog, so the question is dispatched, and the page pops
        /// itself only after the user agrees. A saved document just asks for confirmation. An
        /// unsaved one warns that it will be deleted and calls DeleteEvrak before leaving.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            // Kaydedildimi is set only by the Save button in this file, so it picks which warning
            // text the user sees.
            if (Kaydedildimi)
            {
                Dispatcher.Dispatch(async () =>
                {
                    bool answer = await DisplayAlert("Uyarı", "Evrak kaydedildi. Çıkmak istediğinize emin misiniz?", "Evet", "Hayır");
                    if (answer)
                    {
                        // Navigation goes through the application's MainPage navigation stack, not
                        // this page's own Navigation property.
                        await Application.Current.MainPage.Navigation.PopAsync();
                    }
                });
            }
            else
            {
                Dispatcher.Dispatch(async () =>
                {
                    bool answer = await DisplayAlert("Uyarı", "Evrak kaydedilmedi. Kaydedilmediği için silinecektir. Çıkmak istediğinize emin misiniz?", "Evet", "Hayır");
                    if (answer)
                    {
                        // If the sequence text is not a number, no delete is attempted but the
                        // page still closes.
                        if (long.TryParse(EvrakSiraEntry.Text, out long evrakSira))
                        {
                            await DeleteEvrak(EvrakSeriEntry.Text, evrakSira, _alisSatisTipi, _evrakTipi, _normalIade);
                        }
                        // Popping happens after DeleteEvrak returns, whether or not the delete was
                        // allowed or succeeded. DeleteEvrak reports problems only through its own
                        // alerts and returns no status.
                        await Application.Current.MainPage.Navigation.PopAsync();
                    }
                });
            }

            return true;
        }

        /// <summary>
        /// Saving requires at least one line. It only sets the local Kaydedildimi flag and shows a
        /// message; no request is sent from this method. The flag later unlocks printing and
        /// changes the back-button warning.
        /// </summary>
        private async void OnKaydetButtonClicked(object sender, EventArgs e)
        {
            if (EyuklenenSatirlar.Count == 0)
            {
                await DisplayAlert("Uyarı", "Henüz ürün eklenmediği için kaydedilemez!", "Tamam");
                return;
            }

            Kaydedildimi = true;
            await DisplayAlert("Bilgi", "Evrak başarıyla kaydedildi.", "Tamam");
        }

        /// <summary>
        /// Deletes a document identified by its arguments. It first checks the SiparisIptal
        /// permission (default false) and then the print count, and stops with an alert if either
        /// blocks it. A successful DELETE returns silently. A failed one shows the server's
        /// response body. Alerts go through MainPage, so they still show when the call comes from a
        /// dispatched callback.
        /// </summary>
        private async Task DeleteEvrak(string evrakSeri, long evrakSira, string alisSatisTipi, string evrakTipi, string normalIade)
        {
            bool stringSiparisSilmeYetkisi = Preferences.Default.Get<bool>("SiparisIptal", false);
            if (!bool.Parse(stringSiparisSilmeYetkisi.ToString()))
            {
                await Application.Current.MainPage.DisplayAlert("Hata", "Siparis İptal Yetkiniz bulunmamaktadir. Yoneticiniz ile gorusunuz.", "Tamam");
                return;
            }

            // Printed documents are never deleted through this method, even by users who have the
            // cancel permission.
            if (YazdirmaSayisi > 0)
            {
                // Daha önce yazdırılmış bir evrakın silinmesini kesinlikle istemiyoruz.
                await Application.Current.MainPage.DisplayAlert("Hata", "Yazdırılmış evrak silinemez. Yoneticiniz ile gorusunuz.", "Tamam");
                return;
            }

            // The URL is built from the arguments, so a caller may delete a document other than
            // the one shown in the entries.
            var apiUrl = $"{_apiUrl}/api/Siparis/DeleteEvrak?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}" +
                 $"&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}" +
                 $"&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}" +
                 $"&evrakSeri={evrakSeri}" +
                 $"&evrakSira={evrakSira}" +
                 $"&alisSatisTipi={alisSatisTipi}" +
                 $"&evrakTipi={evrakTipi}" +
                 $"&normalIade={normalIade}";

            try
            {
                var handler = new HttpClientHandler();

                using (var client = new HttpClient(handler))
                {
                    client.Timeout = TimeSpan.FromSeconds(15); // İstek zaman aşımı ayarlanıyor
                    var response = await client.DeleteAsync(apiUrl);

                    // Success is silent here. Callers such as the Delete button show no
                    // confirmation of their own.
                    if (response.IsSuccessStatusCode)
                    {
                        return;
                    }
                    else
                    {
                        var errorContent = await response.Content.ReadAsStringAsync();
                        // The raw response body is shown to the user as the reason the delete
                        // failed.
                        await Application.Current.MainPage.DisplayAlert("Hata", "Siparis silinemedi: " + errorContent, "Tamam");
                    }
                }
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Hata", "Bir hata oluştu: " + ex.Message, "Tamam");
            }
        }

        /// <summary>
        /// Asks for confirmation itself and deletes through the same endpoint as DeleteEvrak. It
        /// takes series, sequence and types from the page's entries and fields. After success it
        /// shows a message and reloads totals only, not lines.
        /// </summary>
        private async Task DeleteEvrakOnayAlarak(string evrakSeri, long evrakSira, string alisSatisTipi, string evrakTipi, string normalIade)
        {
            bool stringSiparisSilmeYetkisi = Preferences.Default.Get<bool>("SiparisIptal", false);
            // Same SiparisIptal permission rule as DeleteEvrak, with a default of false when the
            // key is missing.
            if (!bool.Parse(stringSiparisSilmeYetkisi.ToString()))
            {
                await DisplayAlert("Hata", "Siparis İptal Yetkiniz bulunmamaktadir. Yoneticiniz ile gorusunuz.", "Tamam");
                return;
            }

            var confirm = await DisplayAlert("Onay", "Bu Siparisi silmek istediğinize emin misiniz?", "Evet", "Hayır");
            if (confirm)
            {
                var apiUrl = $"{_apiUrl}/api/Siparis/DeleteEvrak?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}" +
                                    $"&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}" +
                                    $"&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}" +
                                    $"&evrakSeri={EvrakSeriEntry.Text}" +
                                    $"&evrakSira={EvrakSiraEntry.Text}" +
                                    $"&alisSatisTipi={_alisSatisTipi}" +
                                    $"&evrakTipi={_evrakTipi}" +
                                    $"&normalIade={_normalIade}";

                try
                {
                    var handler = new HttpClientHandler();

                    using (var client = new HttpClient(handler))
                    {
                        client.Timeout = TimeSpan.FromSeconds(15);
                        var response = await client.DeleteAsync(apiUrl);

                        if (response.IsSuccessStatusCode)
                        {
                            await DisplayAlert("Başarılı", "Siparis başarıyla silindi.", "Tamam");
                            // Only totals are refreshed after deleting, and EyuklenenSatirlar
                            // keeps its current contents.
                            await LoadToplamlarAsync();
                        }
                        else
                        {
                            var errorContent = await response.Content.ReadAsStringAsync();
                            await DisplayAlert("Hata", "Siparis silinemedi: " + errorContent, "Tamam");
                        }
                    }
                }
                catch (Exception ex)
                {
                    await DisplayAlert("Hata", "Bir hata oluştu: " + ex.Message, "Tamam");
                }
            }
        }

        /// <summary>
        /// Printing requires a saved document with at least one line. It then opens the printer
        /// selection page, passing the document identity, customer details, the current totals and
        /// the loaded lines. The sequence entry must contain a number, because it is read with
        /// long.Parse.
        /// </summary>
        private async void OnYazdirButtonClicked(object sender, EventArgs e)
        {
            // Kayıt etmeden yazdırmaya kalkışırsa hata verir
            if (!Kaydedildimi)
            {
                await DisplayAlert("Uyarı", "Kaydedilmeden evrak yazdırılamaz.", "Tamam");
                return;
            }

            if (EyuklenenSatirlar.Count == 0)
            {
                await DisplayAlert("Uyarı", "Henüz ürün eklenmediği için yazdırılamaz!", "Tamam");
                return;
            }

            SiparisKaydetRequest postBilgi = new SiparisKaydetRequest
            {
                EvrakSeri = EvrakSeriEntry.Text,
                EvrakSira = long.Parse(EvrakSiraEntry.Text),
                EvrakTarihi = EvrakTarihiPicker.Date.Value
            };

            // Totals are passed as values read at this moment, so changes made after the page
            // opens are not seen by it.
            var printerSelectionPage = new PrinterSelectionPageSiparis(_kullaniciAdi, _lisansNumarasi, _sirketAdi, EvrakSeriEntry.Text,
                   long.Parse(EvrakSiraEntry.Text), _alisSatisTipi, _evrakTipi, _normalIade, _musteriDetay, IskontosuzAraToplam, AraToplam, IskontoToplami, KDVToplami, GenelToplam, BugunTarihi, EyuklenenSatirlar);

            await Navigation.PushAsync(printerSelectionPage);
        }

        /// <summary>
        /// The confirmation is dispatched, and deleting happens only after "Evet". A sequence that
        /// does not parse as a number is treated as an unsaved document. All permission and
        /// print-count checks are left to DeleteEvrak.
        /// </summary>
        private void OnEvrakSilButtonClicked(object sender, EventArgs e)
        {
            Dispatcher.Dispatch(async () =>
            {
                bool answer = await DisplayAlert("Uyarı", "Evrak silmek istediğinizden emin misiniz?", "Evet", "Hayır");
                if (answer)
                {
                    if (!long.TryParse(EvrakSiraEntry.Text, out long evrakSira))
                    {
                        await DisplayAlert("Uyarı", "Kaydedilmeden evrak silinemez!", "Tamam");
                        return;
                    }
                    // The page stays open after deletion. Unlike the back button, no navigation
                    // follows.
                    await DeleteEvrak(EvrakSeriEntry.Text, evrakSira, _alisSatisTipi, _evrakTipi, _normalIade);
                }
            });
        }

        /// <summary>
        /// Opens the collection page for the customer shown on this page. It requires the Tahsilat
        /// permission, which defaults to false. Customer code, name, address and city/district are
        /// read from the on-screen labels, so those labels must already be filled.
        /// </summary>
        private async void OnTahsilatAlButtonClicked(object sender, EventArgs e)
        {
            bool stringPageTahsilatEkle = Preferences.Default.Get<bool>("Tahsilat", false);

            if (!bool.Parse(stringPageTahsilatEkle.ToString()))
            {
                await DisplayAlert("Hata", "Tahsilat Yetkiniz bulunmamaktadir. Yoneticiniz ile gorusunuz.", "Tamam");
                return;
            }

            // Diğer sayfaya geçecekseniz, gerekli bilgileri parametre olarak gönderiyorsunuz.
            var musteriKodu = MusteriKoduLabel.Text;
            var unvan = UnvanLabel.Text;
            var adres = AdresLabel.Text;
            var ilIlce = IlIlceLabel.Text;

            // "A" is passed to TahsilatMasrafPage as its movement type.
            var hareketTipi = "A";


            // Settings tablosundan ApiUrl değerini al
            string _apiUrl = string.Empty;
            // Reads the first Settings row into a local _apiUrl. Inside this method that local
            // hides the page field of the same name.
            var settings = await App.Database.Table<Settings>().FirstOrDefaultAsync();
            if (settings != null && !string.IsNullOrEmpty(settings.ApiUrl))
            {
                _apiUrl = settings.ApiUrl;
            }

            // The last argument, "TAHSILAT", tells TahsilatMasrafPage which mode to open in.
            var tahsilatPage = new TahsilatMasrafPage(_kullaniciAdi, _lisansNumarasi, _sirketAdi, musteriKodu, unvan, adres, ilIlce, hareketTipi, "TAHSILAT");
            await Navigation.PushAsync(tahsilatPage);

        }

        /// <summary>
        /// Turns the selected term text into a number of days and stores it in _seciliVadeGun,
        /// which the date handler below reuses. It then sets OdemeTarihi and the payment picker to
        /// the document date plus those days. For example, a term of 30 gives a payment date 30
        /// days after the document date. Non-numeric items change nothing, and any exception is
        /// swallowed, leaving the previous values.
        /// </summary>
        private void VadeGunPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // Picker'daki seçili öğe
                var selectedText = VadeGunPicker?.SelectedItem as string;

                if (selectedText != null && int.TryParse(selectedText, out int vadeGun))
                {
                    _seciliVadeGun = vadeGun;

                    // Belge tarihi (EvrakTarihi) üzerinden vade tarihini hesapla
                    var belgeTarihi = EvrakTarihiPicker?.Date ?? DateTime.Today;
                    var vadeTarihi = belgeTarihi.AddDays(_seciliVadeGun);

                    // Kullanıcı arayüzünde gösterilecek ödeme tarihi güncelleniyor
                    OdemeTarihi = vadeTarihi;
                    if (OdemeTarihiPicker != null)
                    {
                        OdemeTarihiPicker.Date = vadeTarihi;
                    }

                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Recomputes the payment date as the new document date plus the stored _seciliVadeGun, so
        /// changing either the term or the date keeps the two in step. A null new date throws on
        /// .Value, the catch swallows it, and the payment date stays as it was.
        /// </summary>
        private void EvrakTarihiPicker_DateSelected(object sender, DateChangedEventArgs e)
        {
            try
            {
                // Yeni belge tarihine göre vade tarihi güncelle
                var vadeTarihi = e.NewDate.Value.AddDays(_seciliVadeGun);

                OdemeTarihi = vadeTarihi;
                if (OdemeTarihiPicker != null)
                {
                    OdemeTarihiPicker.Date = vadeTarihi;
                }

            }
            catch
            {
            }
        }


    }
}
