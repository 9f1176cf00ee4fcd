/*
 * Runs the campaign panel and the command buttons of the document page. LoadKampanyalar fetches
 * the campaigns open to the current customer and asks the server for each campaign's state on this
 * document. It fills the Kampanyalar collection, and OnKampanyaUygulaClicked then applies or
 * removes one campaign through further API calls, reloading rows and totals afterwards. The
 * Kaydedildimi flag, set by the save button, gates printing and decides what leaving the page
 * does. A positive YazdirmaSayisi blocks campaign changes and deletion. Campaign removal, deletion
 * and collection rights come from stored preferences that default to false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Text.Json;
using MideTra.Models;
using MideTra.Services;
using System.Security.Cryptography.X509Certificates;
using System.Reflection.Metadata;
using Microsoft.Maui.ApplicationModel.Communication;
using System.Collections.ObjectModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using File = System.IO.File;

namespace MideTra.Pages
{
    public partial class IrsaliyePage : TabbedPage
    {
        /// <summary>
        /// Loads the campaign list in two stages: one call for the active campaigns of this user,
        /// company, customer and sector, then one status call per campaign for this document's
        /// series and sequence. Each request runs one after another on the same client, so ten
        /// campaigns cost eleven round trips within a 15-second timeout each. Any exception,
        /// including a timeout, ends in a single error alert, and campaigns already added stay in
        /// the list.
        /// </summary>
        private async Task LoadKampanyalar()
        {
            // Campaigns apply only to outgoing documents, so for the "GIRIS" direction the panel
            // is hidden and no request is sent.
            if (_girisCikisTipi == "GIRIS")
            {
                KampanyalarFrame.IsVisible = false;
                return;
            }

            try
            {
                using var handler = new HttpClientHandler();

                using var client = new HttpClient(handler);
                client.Timeout = TimeSpan.FromSeconds(15);
                // Login values are escaped, but the customer and sector codes are inserted exactly
                // as the customer detail holds them.
                var url = $"{_apiUrl}/api/Kampanya/GetAktifKampanyalar?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&musteriKodu={_musteriDetay.MusteriKodu}&sektorKodu={_musteriDetay.SektorKodu}";

                var response = await client.GetAsync(url);
                if (response.IsSuccessStatusCode)
                {
                    var json = await response.Content.ReadAsStringAsync();
                    var kampanyaListesi = JsonSerializer.Deserialize<List<KampanyaModel>>(json, new JsonSerializerOptions
                    {
                        PropertyNameCaseInsensitive = true
                    });

                    // Clearing before the loop means a reload replaces the list instead of
                    // appending duplicates.
                    Kampanyalar.Clear();
                    foreach (var kampanya in kampanyaListesi)
                    {
                        // Null entries in the server array are skipped, so they never reach the
                        // bound collection.
                        if (kampanya != null)
                        {
                            // KontrolKampanyaDurumu endpoint'ine istek at
                            var kontrolUrl = $"{_apiUrl}/api/Kampanya/KontrolKampanyaDurumuIrsaliye?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&evrakSeri={EvrakSeriEntry.Text}&evrakSira={EvrakSiraEntry.Text}&tipi={_alisSatisTipi}&evrakTipi={_evrakTipi}&kampanyaKodu={kampanya.KampanyaKodu}";

                            var kontrolResponse = await client.GetAsync(kontrolUrl);
                            // A failed status call falls back to "Uygula". A successful call
                            // without a "Durum" key leaves whatever Durum the campaign list itself
                            // carried.
                            if (kontrolResponse.IsSuccessStatusCode)
                            {
                                var kontrolJson = await kontrolResponse.Content.ReadAsStringAsync();
                                var kontrolResult = JsonSerializer.Deserialize<Dictionary<string, string>>(kontrolJson, new JsonSerializerOptions
                                {
                                    PropertyNameCaseInsensitive = true
                                });

                                // The key lookup uses the dictionary's default comparer, which is
                                // case-sensitive, so the body must contain exactly "Durum".
                                if (kontrolResult != null && kontrolResult.TryGetValue("Durum", out string durum))
                                {
                                    kampanya.Durum = durum; // "Kaldır" veya "Uygula"
                                }
                            }
                            else
                            {
                                kampanya.Durum = "Uygula"; // Varsayılan olarak "Uygula" ekleyin
                            }

                            Kampanyalar.Add(kampanya); // ObservableCollection'a ekle
                        }
                    }

                    // ItemsSource is set after the loop. Later Add calls on the same collection
                    // also reach the view, because it is an ObservableCollection.
                    KampanyaCollectionView.ItemsSource = Kampanyalar;
                }
                else
                {
                    await DisplayAlert("Bilgi", "Müşteriye Uygun Kampanya bulunamadı.", "Tamam");
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Hata", $"Kampanyalar yüklenirken bir hata oluştu: {ex.Message}", "Tamam");
            }
        }

        /// <summary>
        /// Keeps the campaign radio buttons mutually exclusive in the model. The campaign bound to
        /// the sender becomes selected and every other campaign is cleared. Unchecking also raises
        /// this event, and that re-marks the same bound campaign as selected.
        /// </summary>
        private void OnKampanyaSelected(object sender, CheckedChangedEventArgs e)
        {
            var radioButton = sender as RadioButton;
            if (radioButton != null)
            {
                var selectedKampanya = radioButton.BindingContext as KampanyaModel;
                if (selectedKampanya != null)
                {
                    // Tüm kampanyaların IsSelected değerini sıfırla
                    foreach (var kampanya in Kampanyalar)
                    {
                        // Comparison is by reference, so only the exact object bound to this radio
                        // button is marked selected.
                        kampanya.IsSelected = kampanya == selectedKampanya;
                    }
                }
            }
        }

        /// <summary>
        /// Guards run before any dialog: an empty document and a printed document are refused, in
        /// that order. Without a Button sender carrying a KampanyaModel as CommandParameter,
        /// nothing happens.
        /// </summary>
        private async void OnKampanyaUygulaClicked(object sender, EventArgs e)
        {
            if (EklenenSatirlar.Count == 0)
            {
                await DisplayAlert("Uyarı", "Henüz ürün eklenmediği için kampanya uygulanamaz!", "Tamam");
                return;
            }

            // Any print count above zero locks the document's campaigns. This alert goes through
            // the main page rather than this page.
            if (YazdirmaSayisi > 0)
            {
                await Application.Current.MainPage.DisplayAlert("Hata", "Yazdırılmış Evrağa Kampanya Uygulanamaz. Yöneticiniz ile görüşünüz.", "Tamam");
                return;
            }

            var button = sender as Button;
            if (button != null)
            {
                // CommandParameter üzerinden tıklanan kampanyayı al
                var selectedKampanya = button.CommandParameter as KampanyaModel;
                if (selectedKampanya != null)
                {
                    // The button's own text is the state switch: "Uygula" applies, "Kaldır"
                    // removes, and any other text does nothing. LoadKampanyalar sets Durum to one
                    // of these two words, and the text (with Durum, which a re-bound row reads) is flipped only after the server confirms
                    // the change.
                    if (button.Text == "Uygula")
                    {
                        // Kullanıcıdan onay al
                        bool confirm = await DisplayAlert("Kampanya Uygulama Onayı", $"{selectedKampanya.KampanyaKodu} - {selectedKampanya.KampanyaTipi} kampanyası seçilmiştir. Uygulamak ister misiniz?", "Evet","Hayır");

                        if (confirm)
                        {
                            try
                            {
                                using var handler = new HttpClientHandler();

                                using var client = new HttpClient(handler);
                                client.Timeout = TimeSpan.FromSeconds(15);

                                // Kampanya uygunluk kontrolü ve miktar ekleme işlemi
                                var kontrolUrl = $"{_apiUrl}/api/Kampanya/KontrolKampanyaUygunlukIrsaliye?" +
                                                 $"kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&evrakSeri={EvrakSeriEntry.Text}&evrakSira={EvrakSiraEntry.Text}&tipi={_alisSatisTipi}&evrakTipi={_evrakTipi}&kampanyaKodu={selectedKampanya.KampanyaKodu}&musteriKodu={_musteriKodu}&sektorKodu={_musteriDetay.SektorKodu}";

                                var response = await client.GetAsync(kontrolUrl);
                                if (response.IsSuccessStatusCode)
                                {
                                    var responseBody = await response.Content.ReadAsStringAsync();
                                    var result = JsonSerializer.Deserialize<KampanyaUygunlukResult>(responseBody, new JsonSerializerOptions
                                    {
                                        PropertyNameCaseInsensitive = true
                                    });

                                    // IsUygulanabilir must be exactly true. A null or false
                                    // result, or an unreadable body, gives the "criteria not met"
                                    // message.
                                    if (result != null && result.IsUygulanabilir == true)
                                    {
                                        KampanyaHediyeModel kampanyaHediyeModel= result.HediyeBilgisi;

                                        var evraktakiMiktar = await GetEvraktakiMiktarIrsaliyeAsync(EvrakSeriEntry.Text, EvrakSiraEntry.Text, _alisSatisTipi, _evrakTipi, result.HediyeBilgisi.KampanyaKodu, _musteriKodu, result.HediyeBilgisi.StokKoduUrun);

                                        double miktar = 0;
                                        // The bought quantity is divided by the campaign's step,
                                        // and the quotient is cut to a whole count before
                                        // multiplying by the gift amount. Example: 25 bought,
                                        // MiktarUrun 10, MiktarHediye 2 gives (int)2.5 = 2, times
                                        // 2 = 4 gift units.
                                        miktar = (int)(evraktakiMiktar / result.HediyeBilgisi.MiktarUrun) * result.HediyeBilgisi.MiktarHediye;

                                        // A zero result means the threshold was not reached.
                                        // Example: 7 bought with a step of 10 gives (int)0.7 = 0,
                                        // so no gift row is added.
                                        if (miktar > 0)
                                        {
                                            // The gift line is added first, and only then are rows
                                            // and totals reloaded. That way the grid and totals
                                            // include the new line before the success alert
                                            // appears.
                                            await EkleSatirKampanya(result.HediyeBilgisi, miktar);

                                            // DataGrid'i güncelle
                                            await LoadSatirlarAsync();
                                            await LoadToplamlarAsync();
                                            await DisplayAlert("Kampanya Uygulandı", "Seçilen kampanya başarıyla uygulandı.", "Tamam");
                                            // Butonun metnini "Kaldır" olarak değiştir
                                            button.Text = selectedKampanya.Durum = "Kaldır";
                                        }
                                        else
                                        {
                                            // Reached when the server says the campaign applies
                                            // but the document quantity is still below one full
                                            // step.
                                            await DisplayAlert("Kampanya", "Seçilen kampanya dan faydalanabilmek için yeterli miktarda alınmadığı için kampanya uygulanmamıştır.", "Tamam");
                                        }
                                    }
                                    else
                                    {
                                        await DisplayAlert("Kampanya Uygulanamadı", "Bu müşteri kampanya kriterlerine uygun değil.", "Tamam");
                                    }
                                }
                                else
                                {
                                    await DisplayAlert("Hata", "Kampanya uygunluk kontrolü başarısız oldu.", "Tamam");
                                }
                            }
                            catch (Exception ex)
                            {
                                await DisplayAlert("Hata", $"Bir hata oluştu: {ex.Message}", "Tamam");
                            }
                        }
                        else
                        {
                            // Declining the confirmation changes nothing on the server and leaves
                            // the button text as "Uygula".
                            await DisplayAlert("Kampanya Uygulaması İptal", "Kampanya uygulama işlemi iptal edildi.", "Tamam");
                            return;
                        }

                    }
                    else if (button.Text == "Kaldır")
                    {
                        // Kullanıcıdan onay al
                        bool confirm = await DisplayAlert("Kampanya Kaldırma Onayı", $"{selectedKampanya.KampanyaKodu} kampanyasını kaldırmak istiyor musunuz?", "Evet", "Hayır");

                        if (confirm)
                        {
                            try
                            {
                                // Removal needs the stored "KampanyaMudahale" right. This is
                                // checked after confirmation but before any request, so a user
                                // without the right still sees the confirmation first. A missing
                                // preference reads as false and refuses.
                                bool KampanyaMudahale = Preferences.Default.Get("KampanyaMudahale", false);

                                if (!bool.Parse(KampanyaMudahale.ToString()))
                                {
                                    await DisplayAlert("Hata", "Kampanyaya Müdahale Yetkiniz bulunmamaktadır. Yöneticiniz ile görüşünüz.", "Tamam");
                                    return;
                                }

                                using var handler = new HttpClientHandler();

                                using var client = new HttpClient(handler);
                                client.Timeout = TimeSpan.FromSeconds(15);

                                var kaldirUrl = $"{_apiUrl}/api/Kampanya/KampanyaKaldirIrsaliye?" +
                                                 $"kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&evrakSeri={EvrakSeriEntry.Text}&evrakSira={EvrakSiraEntry.Text}&tipi={_alisSatisTipi}&evrakTipi={_evrakTipi}&kampanyaKodu={selectedKampanya.KampanyaKodu}&musteriKodu={_musteriKodu}";

                                // Removal is sent as HTTP DELETE with all identifiers in the query
                                // string. The server also receives the customer code, which the
                                // status call did not send.
                                var response = await client.DeleteAsync(kaldirUrl);
                                if (response.IsSuccessStatusCode)
                                {
                                    var responseBody = await response.Content.ReadAsStringAsync();
                                    var result = JsonSerializer.Deserialize<Dictionary<string, bool>>(responseBody, new JsonSerializerOptions
                                    {
                                        PropertyNameCaseInsensitive = true
                                    });

                                    // Success needs a readable body whose "isKaldirildi" key
                                    // (exact case, default comparer) is true. Any other outcome
                                    // keeps the button on "Kaldır".
                                    if (result != null && result.TryGetValue("isKaldirildi", out var isKaldirildi) && isKaldirildi)
                                    {
                                        // DataGrid'i güncelle
                                        await LoadSatirlarAsync();
                                        await LoadToplamlarAsync();
                                        await DisplayAlert("Kampanya Kaldırıldı", "Seçilen kampanya başarıyla kaldırıldı.", "Tamam");
                                        // Butonun metnini "Uygula" olarak değiştir
                                        button.Text = selectedKampanya.Durum = "Uygula";
                                    }
                                    else
                                    {
                                        await DisplayAlert("Kampanya Kaldırma Başarısız", "Bu kampanya kaldırılamadı veya zaten kaldırılmış olabilir.", "Tamam");
                                    }
                                }
                                else
                                {
                                    await DisplayAlert("Hata", "Kampanya kaldırma işlemi başarısız oldu.", "Tamam");
                                }
                            }
                            catch (Exception ex)
                            {
                                await DisplayAlert("Hata", $"Bir hata oluştu: {ex.Message}", "Tamam");
                            }
                        }
                       
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the hardware back action with a confirmation. The override must return
        /// synchronously, so the dialog and any deletion run in a dispatched async callback, and
        /// the page pops itself only when the user answers yes.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (Kaydedildimi)
            {
                // A saved document is kept; the user only confirms leaving.
                Dispatcher.Dispatch(async () =>
                {
                    // Kullanıcıya sorulacak soru
                    bool answer = await DisplayAlert("Uyarı", "Evrak kaydedildi. Çıkmak istediğinize emin misiniz?", "Evet", "Hayır");

                    // Eğer kullanıcı "Evet" derse, geri gitsin
                    if (answer)
                    {
                        // Geri gitme işlemi, Navigation.PopAsync
                        await Application.Current.MainPage.Navigation.PopAsync();
                    }
                });
            }
            else
            {
                Dispatcher.Dispatch(async () =>
                {
                    // Kullanıcıya sorulacak soru
                    bool answer = await DisplayAlert("Uyarı", "Evrak kaydedilmedi. KAydedilmediği için silinecektir. Çıkmak istediğinize emin misiniz?", "Evet", "Hayır");

                    // Eğer kullanıcı "Evet" derse, geri gitsin
                    if (answer)
                    {
                        // Leaving an unsaved note deletes it on the server first. DeleteEvrak can
                        // refuse because of permissions or printing, but the page is popped
                        // anyway, also when the sequence entry holds no number to delete.
                        if (long.TryParse(EvrakSiraEntry.Text, out long evrakSira))
                        {
                            // DeleteEvrak repeats its own permission and print-count checks and
                            // reports failures itself, and the pop below follows whatever it does.
                            await DeleteEvrak(EvrakSeriEntry.Text, evrakSira, _alisSatisTipi, _evrakTipi, _normalIade);
                        }
                        // Geri gitme işlemi, Navigation.PopAsync
                        await Application.Current.MainPage.Navigation.PopAsync();
                    }
                });
            }



            return true; // true dönerek `OnBackPressed` metodunun varsayılan işlemini engelliyoruz
        }

        /// <summary>
        /// Saving only marks the document as saved on this page and sends no request. That flag
        /// then allows printing and makes the back button keep the document instead of deleting it.
        /// A document without rows cannot be marked.
        /// </summary>
        private async void OnKaydetButtonClicked(object sender, EventArgs e)
        {
            if (EklenenSatirlar.Count== 0)
            {
                await DisplayAlert("Uyarı", "Henüz ürün eklenmediği için Kaydedilemez!", "Tamam");
                return;
            }

            Kaydedildimi = true;
            await DisplayAlert("Bilgi", "Evrak başarıyla kaydedildi.", "Tamam");

        }

        /// <summary>
        /// Deletes a document on the server after two local checks: the "IrsaliyeIptal" right,
        /// which defaults to false, and a print count of zero. Alerts go through the main page.
        /// Success shows nothing, and a non-success status shows the response body as the error
        /// text.
        /// </summary>
        private async Task DeleteEvrak(string evrakSeri, long evrakSira, string alisSatisTipi, string evrakTipi, string normalIade)
        {
            bool irsaliyeIptal = Preferences.Default.Get("IrsaliyeIptal", false);

            if (!bool.Parse(irsaliyeIptal.ToString()))
            {
                await Application.Current.MainPage.DisplayAlert("Hata", "Irsaliye İptal Yetkiniz bulunmamaktadır. Yöneticiniz ile görüşünüz.", "Tamam");

                return;
            }

            if (YazdirmaSayisi>0)
            {
                await Application.Current.MainPage.DisplayAlert("Hata", "Yazdırılmış Evrak Silinemez. Yöneticiniz ile görüşünüz.", "Tamam");

                return;
            }

            // The URL is built before the try block, so only the HTTP call and reading its body
            // are covered by the catch.
            var url = $"{_apiUrl}/api/Irsaliye/DeleteEvrak?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&evrakSeri={evrakSeri}&evrakSira={evrakSira}&alisSatisTipi={alisSatisTipi}&evrakTipi={evrakTipi}&normalIade={normalIade}";

            try
            {
                using var handler = new HttpClientHandler();

                using var client = new HttpClient(handler);
                client.Timeout = TimeSpan.FromSeconds(15);

                var response = await client.DeleteAsync(url);
                if (!response.IsSuccessStatusCode)
                {
                    var errorMessage = await response.Content.ReadAsStringAsync();
                    await Application.Current.MainPage.DisplayAlert("Hata", $"Irsaliye silinemedi: {errorMessage}", "Tamam");
                }
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Hata", $"Bir hata oluştu: {ex.Message}", "Tamam");
            }
        }

        /// <summary>
        /// The confirming variant of deletion. It checks the same "IrsaliyeIptal" right and then
        /// asks the user before sending the same DELETE request. On success it reports and reloads
        /// the totals; on failure it shows the server's response body.
        /// </summary>
        private async Task DeleteEvrakOnayAlarak(string evrakSeri, long evrakSira, string alisSatisTipi, string evrakTipi, string normalIade)
        {
            bool irsaliyeIptal = Preferences.Default.Get("IrsaliyeIptal", false);

            if (!bool.Parse(irsaliyeIptal.ToString()))
            {
                await DisplayAlert("Hata", "Irsaliye İptal Yetkiniz bulunmamaktadır. Yöneticiniz ile görüşünüz.", "Tamam");
                return;
            }

            bool confirm = await DisplayAlert("Onay", "Bu Irsaliyei silmek istediğinize emin misiniz?", "Evet", "Hayır");

            if (confirm)
            {
                // The query takes series, sequence and type values from the page's entries and
                // fields.
                var url = $"{_apiUrl}/api/Irsaliye/DeleteEvrak?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&evrakSeri={EvrakSeriEntry.Text}&evrakSira={EvrakSiraEntry.Text}&alisSatisTipi={_alisSatisTipi}&evrakTipi={_evrakTipi}&normalIade={_normalIade}";

                try
                {
                    using var handler = new HttpClientHandler();

                    using var client = new HttpClient(handler);
                    client.Timeout = TimeSpan.FromSeconds(15);

                    var response = await client.DeleteAsync(url);
                    if (response.IsSuccessStatusCode)
                    {
                        await DisplayAlert("Başarılı", "Irsaliye başarıyla silindi.", "Tamam");
                        await LoadToplamlarAsync();
                    }
                    else
                    {
                        var errorMessage = await response.Content.ReadAsStringAsync();
                        await DisplayAlert("Hata", $"Irsaliye silinemedi: {errorMessage}", "Tamam");
                    }
                }
                catch (Exception ex)
                {
                    await DisplayAlert("Hata", $"Bir hata oluştu: {ex.Message}", "Tamam");
                }
            }
        }

        /// <summary>
        /// Printing requires a saved document with at least one row. It then opens the printer
        /// selection page, passing the document keys, customer detail, computed totals, today's
        /// date and the current rows. The sequence entry is parsed as a long here.
        /// </summary>
        private async void OnYazdirButtonClicked(object sender, EventArgs e)
        {
            if (!Kaydedildimi)
            {
                await DisplayAlert("Uyarı", "Kaydedilmeden evrak yazdırılamaz?", "Tamam");
                return;
            }

            if (EklenenSatirlar.Count == 0)
            {
                await DisplayAlert("Uyarı", "Henüz ürün eklenmediği için Yazdırılamaz!", "Tamam");
                return;
            }

            var evrakRequest = new IrsaliyeKaydetRequest()
            {
                EvrakSeri = EvrakSeriEntry.Text,
                EvrakSira = long.Parse(EvrakSiraEntry.Text),
                EvrakTarihi = EvrakTarihiPicker.Date ?? DateTime.Today // Datepicker'dan seçilen tarih
            };

            var siparisPrinterPage = new PrinterSelectionPageIrsaliye(_kullaniciAdi, _lisansNumarasi, _sirketAdi, EvrakSeriEntry.Text, long.Parse(EvrakSiraEntry.Text),_alisSatisTipi,_evrakTipi,_normalIade, _musteriDetay, IskontosuzAraToplam, AraToplam, IskontoToplami, KDVToplami, GenelToplam, BugunTarihi, EklenenSatirlar);
            await Navigation.PushAsync(siparisPrinterPage);
        }

        private void OnEvrakSilButtonClicked(object sender, EventArgs e)
        {
            // The confirmation runs through the dispatcher, so this synchronous handler returns at
            // once and the dialog and deletion continue asynchronously.
            Dispatcher.Dispatch(async () =>
            {
                // Kullanıcıya sorulacak soru
                bool answer = await DisplayAlert("Uyarı", "Evrak Silmek İstediğinizden Emin misiniz?", "Evet", "Hayır");

                if (answer)
                {
                    // Only a numeric sequence number counts as a saved document that can be
                    // deleted. Permission and print-count checks are left to DeleteEvrak.
                    if (!long.TryParse(EvrakSiraEntry.Text, out long evrakSira))
                    {
                        await DisplayAlert("Uyarı", "Kaydedilmeden evrak silinemez!", "Tamam");
                        return;
                    }
                    await DeleteEvrak(EvrakSeriEntry.Text, evrakSira, _alisSatisTipi, _evrakTipi, _normalIade);
                }
            });

        }

        /// <summary>
        /// Opens the collection page for the customer shown on this page. The stored "Tahsilat"
        /// right, which defaults to false, is required. Customer code, title, address and province
        /// values are read from the labels, not from the customer detail object.
        /// </summary>
        private async void OnTahsilatAlButtonClicked(object sender, EventArgs e)
        {
            bool Tahsilat = Preferences.Default.Get("Tahsilat", false);

            if (!bool.Parse(Tahsilat.ToString()))
            {
                await DisplayAlert("Hata", "Tahsilat Yetkiniz bulunmamaktadır. Yöneticiniz ile görüşünüz.", "Tamam");
                return;
            }
            // Müşteri bilgilerini almak
            string musteriKodu = MusteriKoduLabel.Text;
            string unvan = UnvanLabel.Text;
            string adres = AdresLabel.Text;
            string ilIlce = IlIlceLabel.Text;

            // The "A" movement type and the "TAHSILAT" mode are passed to the collection page
            // together.
            string hareketTipi = "A"; // Tahsilat için "A" varsayılan
            string plasiyerKodu = string.Empty; // Opsiyonel

            
            // API URL'leri ayarlardan çekiyorsanız burada alın
            var settings = await App.Database.Table<Settings>().FirstOrDefaultAsync();
            var apiUrl = string.Empty;
            if (settings != null && !string.IsNullOrEmpty(settings.ApiUrl))
            {
                apiUrl = settings.ApiUrl;
            }

            // Tahsilat Sayfasına Yönlendirme
            var tahsilatPage = new TahsilatMasrafPage(_kullaniciAdi,_lisansNumarasi,_sirketAdi,musteriKodu, unvan, adres, ilIlce, hareketTipi,"TAHSILAT");
            await Navigation.PushAsync(tahsilatPage);
        }

        /// <summary>
        /// Shows one campaign's rule in a popup. It lists the product and quantity to buy and the
        /// gift product and quantity, all taken from the row's bound KampanyaModel without any
        /// server call.
        /// </summary>
        private void OnKampanyaDetayClicked(object sender, EventArgs e)
        {
            var button = sender as Button;
            if (button != null)
            {
                var selectedKampanya = button.CommandParameter as KampanyaModel;
                if (selectedKampanya != null)
                {
                    // Kampanya detaylarının string formatını oluşturun
                    var details = $"Kampanya Kodu: {selectedKampanya.KampanyaKodu}\n" +
                                  $"Kampanya Tipi: {selectedKampanya.KampanyaTipi}\n" +
                                  $"Stok Kodu Ürün: {selectedKampanya.StokKoduUrun} - {selectedKampanya.StokAdiUrun} alana\n" +
                                  $"Miktar Ürün: {selectedKampanya.MiktarUrun} {selectedKampanya.BirimUrunAdi}\n" +
                                  $"Stok Kodu Hediye: {selectedKampanya.StokKoduHediye} - {selectedKampanya.StokAdiHediye}\n" +
                                  $"Miktar Hediye: {selectedKampanya.MiktarHediye} {selectedKampanya.BirimHediyeAdi} olarak uygulanacaktır.";

                    // Popup mesaj olarak göster
                    DisplayAlert("Kampanya Detayı", details, "Tamam");
                }
            }
        }
    }
}
