using MideTra.Models;
using MideTra.Models.MusteriCariModel;
using MideTra.Models.MusteriCariModel.CariAdres;
using System.Collections.ObjectModel;
using System.Data.Common;
using System.Globalization;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using CommunityToolkit.Maui.Alerts;

using Microsoft.Maui.Storage;
using MideTra.Services;
using MideTra.ViewModel;
using Newtonsoft.Json;


namespace MideTra.Pages;

public partial class IrsaliyePage : TabbedPage
{
    /// <summary>
    /// Asks the server for up to four discount rates for the chosen stock and the current customer,
    /// and writes them into the Iskonto fields. A non-success status leaves the fields unchanged
    /// without telling the user.
    /// </summary>
    private async Task LoadIskontoBilgileri(SearchStokModel secilenStok)
    {
        try
        {
            var handler = new HttpClientHandler();

            using (var client = new HttpClient(handler))
            {
                client.Timeout = TimeSpan.FromSeconds(15);
                client.BaseAddress = new Uri(_apiUrl);

                var iskontoKontrolDatas = new
                {
                    MusteriDetayModel = new MusteriDetayModel
                    {
                        MusteriKodu = _musteriKodu,
                        Il = _ilIlce,
                        Ilce = _ilIlce,
                        Adres = _adres,
                        Unvan = _unvan,
                        Unvan2 = _unvan,
                        IskontoKodu = secilenStok.IskontoKodu
                    },
                    secilenStok
                };

                var jsonOptions = new JsonSerializerOptions
                {
                    PropertyNamingPolicy = null,
                    DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
                };
                var content = new StringContent(System.Text.Json.JsonSerializer.Serialize(iskontoKontrolDatas, jsonOptions), Encoding.UTF8, "application/json");
                // Credentials and the company name are added to the query string without escaping,
                // so characters such as '&' or spaces in them would change the query.
                string url = $"api/IskontoKontrol/Kontrol" + $"?kullaniciAdi={_kullaniciAdi}" + $"&lisansNumarasi={_lisansNumarasi}" + $"&sirketAdi={_sirketAdi}";
                var response1 = await client.PostAsync(url, content);

                if (response1.IsSuccessStatusCode)
                {
                    var result = await response1.Content.ReadAsStringAsync();

                    // The response must be a flat JSON object of numbers. Any key that is missing
                    // falls back to "0".
                    var iskontoSonuc = System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, double>>(result);
                    Iskonto1.Text = iskontoSonuc.ContainsKey("ISKONTO1") ? iskontoSonuc["ISKONTO1"].ToString("N2") : "0";
                    Iskonto2.Text = iskontoSonuc.ContainsKey("ISKONTO2") ? iskontoSonuc["ISKONTO2"].ToString("N2") : "0";
                    Iskonto3.Text = iskontoSonuc.ContainsKey("ISKONTO3") ? iskontoSonuc["ISKONTO3"].ToString("N2") : "0";
                    Iskonto4.Text = iskontoSonuc.ContainsKey("ISKONTO4") ? iskontoSonuc["ISKONTO4"].ToString("N2") : "0";

                }
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", "Bir hata oluştu: " + ex.Message, "Tamam");
        }
    }

    private async void OnBarkodSearch(object sender, EventArgs e)
    {
        // This guard stops overlapping searches, since both the search bar and the camera callback
        // can call this handler. Every exit path below has to reset isSearching, or searching
        // stays locked.
        if (isSearching)
            return;
        isSearching = true;
        isBarkodOkuyucuKullaniyor = true;
        string barkod = StokAramaBar.Text;

        if (string.IsNullOrWhiteSpace(barkod))
        {
            await DisplayAlert("Hata", "Lütfen bir barkod giriniz.", "Tamam");
            // The flag is cleared here because this early return skips the reset at the end of the
            // method.
            isSearching = false;
            return;
        }

        var selectedStok = await GetStokByBarkod(barkod);

        if (selectedStok != null)
        {
            StokImage.Source = selectedStok.KRESIM;
            StokKoduLabel.Text = selectedStok.STOKKODU;
            StokAdiLabel.Text = selectedStok.STOKADI;
            FiyatLabel.Text = selectedStok.PAY.ToString("N2");
            KdvEntry.Text = selectedStok.SATISKDV.ToString();
            StokAciklamaLabel.Text = selectedStok.ACIKLAMA;
            StokAnaBirimi.Text = selectedStok.STOKSEVIYESIBIRIMI;

            // A customer-level discount rate overrides the stock's own discounts. When the
            // customer rate is 0 or less, all four stock discount values are used instead.
            if (_musteriDetay.IskontoOrani > 0)
            {
                Iskonto1.Text = _musteriDetay.IskontoOrani.ToString();
                Iskonto2.Text = _musteriDetay.IskontoOrani2.ToString();
                Iskonto3.Text = _musteriDetay.IskontoOrani3.ToString();
                Iskonto4.Text = "0";
            }
            else
            {
                Iskonto1.Text = selectedStok.ISKONTO1.ToString();
                Iskonto2.Text = selectedStok.ISKONTO2.ToString();
                Iskonto3.Text = selectedStok.ISKONTO3.ToString();
                Iskonto4.Text = selectedStok.ISKONTO4.ToString();
            }


            // The units list is loaded before the quantity is set. The barcode weight logic below
            // only writes MiktarEntry and does not depend on the unit.
            await LoadStokBirimleri(selectedStok.STOKKODU);

            // Only 13-character barcodes starting with '2' are treated as scale barcodes. Every
            // other barcode gets a default quantity of 1.
            if (barkod.StartsWith('2') && barkod.Length == 13)
            {
                try
                {

                    // Digits 8 to 13 of a 13-digit scale barcode (start index 7, length 6) hold
                    // the weight; dividing by 10000 turns them into the quantity. Example:
                    // "2123456012500" gives "012500", 12500 / 10000 = 1.25. The check digit is
                    // kept inside these six digits and is not stripped.
                    var miktarStr1 = barkod.Substring(7, 6);
                    // Parsing uses the invariant culture because the slice is digits only. A
                    // non-digit character throws FormatException, and the handler below falls back
                    // to a quantity of 1.
                    double miktar1 = double.Parse(miktarStr1, CultureInfo.InvariantCulture) / 10000.0;
                    // The value is formatted with the device culture and any dot is then swapped
                    // for a comma, so the entry always shows a comma decimal separator, e.g.
                    // "1,25".
                    MiktarEntry.Text = miktar1.ToString().Replace(".", ",");

                }
                catch (FormatException ex)
                {
                    Console.WriteLine("Barkod formatında hata: " + ex.Message);
                    MiktarEntry.Text = "1";
                }
                catch (ArgumentOutOfRangeException ex)
                {
                    Console.WriteLine("Barkod uzunluğu beklenen aralıkta değil: " + ex.Message);
                    MiktarEntry.Text = "1";
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Bilinmeyen hata: " + ex.Message);
                    MiktarEntry.Text = "1";
                }
            }
            else
            {
                MiktarEntry.Text = "1";
            }
        }
        else
        {
            await DisplayAlert("Hata", "Barkod ile ürün bulunamadı.", "Tamam");
        }

        // This is reached whether or not a stock was found. An exception thrown between the guard
        // and this line would leave isSearching set to true, because there is no finally block.
        isSearching = false;
    }

    /// <summary>
    /// Returns only the first matching stock and normalises its blank text fields to "". Null is
    /// returned when nothing is found, the status is an error, or an exception occurs, and in each
    /// case the user has already been alerted here.
    /// </summary>
    private async Task<SearchStokModelBarkod> GetStokByBarkod(string barkod)
    {
        try
        {
            var handler = new HttpClientHandler();

            using (var client = new HttpClient(handler))
            {
                client.Timeout = TimeSpan.FromSeconds(15);
                // The barcode is added to the URL unescaped, which only works for barcodes without
                // reserved URL characters.
                string url = $"{_apiUrl}/api/Stok/GetStokByBarkod?" +
                     $"kullaniciAdi={_kullaniciAdi}&" +
                     $"lisansNumarasi={_lisansNumarasi}&" +
                     $"sirketAdi={_sirketAdi}&" +
                     $"barkod={barkod}";

                var response = await client.GetAsync(url);

                if (response.IsSuccessStatusCode)
                {
                    var result = await response.Content.ReadAsStringAsync();
                    // Newtonsoft is used for this endpoint and System.Text.Json elsewhere, so
                    // attributes that control field mapping must suit the library used for each
                    // model.
                    var stokller = JsonConvert.DeserializeObject<List<SearchStokModelBarkod>>(result);

                    if (stokller != null && stokller.Count > 0)
                    {
                        var ilkStok = stokller.First();
                        ilkStok.KRESIM = string.IsNullOrWhiteSpace(ilkStok.KRESIM) ? "" : ilkStok.KRESIM;
                        ilkStok.STOKKODU = string.IsNullOrWhiteSpace(ilkStok.STOKKODU) ? "" : ilkStok.STOKKODU;
                        ilkStok.STOKADI = string.IsNullOrWhiteSpace(ilkStok.STOKADI) ? "" : ilkStok.STOKADI;
                        ilkStok.ACIKLAMA = string.IsNullOrWhiteSpace(ilkStok.ACIKLAMA) ? "" : ilkStok.ACIKLAMA;
                        ilkStok.STOKSEVIYESIBIRIMI = string.IsNullOrWhiteSpace(ilkStok.STOKSEVIYESIBIRIMI) ? "" : ilkStok.STOKSEVIYESIBIRIMI;
                        ilkStok.OZELKOD1 = string.IsNullOrWhiteSpace(ilkStok.OZELKOD1) ? "" : ilkStok.OZELKOD1;
                        ilkStok.OZELKOD2 = string.IsNullOrWhiteSpace(ilkStok.OZELKOD2) ? "" : ilkStok.OZELKOD2;
                        ilkStok.OZELKOD3 = string.IsNullOrWhiteSpace(ilkStok.OZELKOD3) ? "" : ilkStok.OZELKOD3;
                        ilkStok.OZELKOD4 = string.IsNullOrWhiteSpace(ilkStok.OZELKOD4) ? "" : ilkStok.OZELKOD4;
                        ilkStok.OZELKOD5 = string.IsNullOrWhiteSpace(ilkStok.OZELKOD5) ? "" : ilkStok.OZELKOD5;
                        ilkStok.OZELKOD6 = string.IsNullOrWhiteSpace(ilkStok.OZELKOD6) ? "" : ilkStok.OZELKOD6;
                        ilkStok.OZELKOD7 = string.IsNullOrWhiteSpace(ilkStok.OZELKOD7) ? "" : ilkStok.OZELKOD7;
                        ilkStok.OZELKOD8 = string.IsNullOrWhiteSpace(ilkStok.OZELKOD8) ? "" : ilkStok.OZELKOD8;
                        ilkStok.OZELKOD9 = string.IsNullOrWhiteSpace(ilkStok.OZELKOD9) ? "" : ilkStok.OZELKOD9;
                        ilkStok.OZELKOD10 = string.IsNullOrWhiteSpace(ilkStok.OZELKOD10) ? "" : ilkStok.OZELKOD10;
                        ilkStok.KAYITEDEN = string.IsNullOrWhiteSpace(ilkStok.KAYITEDEN) ? "" : ilkStok.KAYITEDEN;
                        // Unlike the other text fields, a blank updater value becomes null rather
                        // than "".
                        if (ilkStok.GUNCELLEYEN is string guncelleyen && string.IsNullOrWhiteSpace(guncelleyen))
                        {
                            ilkStok.GUNCELLEYEN = null;
                        }
                        ilkStok.KAYITZAMANI = ilkStok.KAYITZAMANI;
                        // DateTime.MinValue is treated the same as missing, so an unset timestamp
                        // is stored as null.
                        if (ilkStok.GUNCELLEMEZAMANI == null || ilkStok.GUNCELLEMEZAMANI == DateTime.MinValue)
                        {
                            ilkStok.GUNCELLEMEZAMANI = null;
                        }


                        ilkStok.BIRIMADI = string.IsNullOrWhiteSpace(ilkStok.BIRIMADI) ? "" : ilkStok.BIRIMADI;
                        ilkStok.BIRIMKODU = string.IsNullOrWhiteSpace(ilkStok.BIRIMKODU) ? "" : ilkStok.BIRIMKODU;
                        ilkStok.ISKONTOKODU = string.IsNullOrWhiteSpace(ilkStok.ISKONTOKODU) ? "" : ilkStok.ISKONTOKODU;
                        return ilkStok;
                    }
                    else
                    {
                        await DisplayAlert("Hata", "Barkod ile ürün bulunamadı.", "Tamam");
                        return null;
                    }
                }
                else
                {
                    await DisplayAlert("Hata", "Stok bilgisi alınamadı.", "Tamam");
                    return null;
                }
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", "Bir hata oluştu: " + ex.Message, "Tamam");
            return null;
        }
    }
    private async Task GetStokByBarkod_old(string barkod)
    {
        try
        {
            var handler = new HttpClientHandler();

            using (var client = new HttpClient(handler))
            {
                client.Timeout = TimeSpan.FromSeconds(15);
                string url = $"{_apiUrl}/api/Stok/GetStokByBarkod?" +
                     $"kullaniciAdi={_kullaniciAdi}&" +
                     $"lisansNumarasi={_lisansNumarasi}&" +
                     $"sirketAdi={_sirketAdi}&" +
                     $"barkod={barkod}";

                var response = await client.GetAsync(url);

                if (response.IsSuccessStatusCode)
                {
                    var result = await response.Content.ReadAsStringAsync();
                    var secilenStok = JsonConvert.DeserializeObject<SearchStokModel>(result);

                    if (secilenStok != null)
                    {
                        StokImage.Source = secilenStok.StokResmi;
                        StokKoduLabel.Text = secilenStok.StokKodu;
                        StokAdiLabel.Text = secilenStok.StokAdi;
                        FiyatLabel.Text = "0";
                        KdvEntry.Text = secilenStok.KdvOrani.ToString();
                        StokAciklamaLabel.Text = "";
                        await LoadStokBirimleri(secilenStok.StokKodu);

                        if (_musteriDetay.IskontoOrani > 0)
                        {
                            Iskonto1.Text = _musteriDetay.IskontoOrani.ToString("N2");
                            Iskonto2.Text = _musteriDetay.IskontoOrani2.ToString("N2");
                            Iskonto3.Text = _musteriDetay.IskontoOrani3.ToString("N2");
                            Iskonto4.Text = "0";
                        }
                        else
                        {
                            await LoadIskontoBilgileri(secilenStok);
                        }


                        MiktarEntry.Text = "1";



                        OnPropertyChanged(nameof(StokKoduLabel));
                        OnPropertyChanged(nameof(StokAdiLabel));
                        OnPropertyChanged(nameof(FiyatLabel));
                        OnPropertyChanged(nameof(KdvEntry));
                    }
                    else
                    {
                        await DisplayAlert("Hata", "Barkod ile ürün bulunamadı.", "Tamam");
                    }

                }
                else
                {
                    await DisplayAlert("Hata", "Stok bilgisi alınamadı.", "Tamam");
                }
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", "Bir hata oluştu: " + ex.Message, "Tamam");
        }
    }


    private async void OnBarkodCameraClicked(object sender, EventArgs e)
    {
        // Barkod okuyucu sayfasını oluştur ve göster
        var barkodOkumaPage = new BarkodOkumaPage();
        // The callback runs the same search handler as typing a barcode, so it shares the
        // isSearching guard. A scan that arrives while a search is running is dropped.
        barkodOkumaPage.BarkodOkundu += (barkod) =>
        {
            StokAramaBar.Text = barkod; // Okunan barkodu ilgili alana yaz
            OnBarkodSearch(this, EventArgs.Empty); // Barkod ile ilgili işlemi başlat
        };
        await Navigation.PushAsync(barkodOkumaPage);
    }
    private async void DovizTipiPicker_SelectedIndexChanged(object sender, EventArgs e)
    {
    }
    private void OdemeTipiPicker_SelectedIndexChanged(object sender, EventArgs e)
    {
    }
    private void DovizTipiPicker2_SelectedIndexChanged(object sender, EventArgs e)
    {
    }

    private async Task LoadDepolarAsync()
    {
        try
        {
            var handler = new HttpClientHandler();

            using (var client = new HttpClient(handler))
            {
                client.Timeout = TimeSpan.FromSeconds(15);
                // 🔹 GET isteğine parametreleri ekliyoruz
                string url = $"{_apiUrl}/api/Depo/GetDepolarKaynak" +
                             $"?kullaniciAdi={_kullaniciAdi}" +
                             $"&lisansNumarasi={_lisansNumarasi}" +
                             $"&sirketAdi={_sirketAdi}";

                var response = await client.GetAsync(url);
                if (response.IsSuccessStatusCode)
                {
                    var result = await response.Content.ReadAsStringAsync();
                    var depolar = System.Text.Json.JsonSerializer.Deserialize<List<DepoModel>>(result);

                    // ObservableCollection'ı başlat veya temizle
                    if (DepoListesi == null)
                        DepoListesi = new ObservableCollection<DepoModel>();
                    DepoListesi.Clear();

                    // Depoları ObservableCollection'a ekle
                    foreach (var depo in depolar)
                    {
                        // Codes that are not numeric are stored as "0". Keeping numeric codes in
                        // canonical form lets the stored preference, parsed as an int, match them
                        // by string comparison below.
                        depo.DepoKodu = int.TryParse(depo.DepoKodu.ToString(), out var depoKodu) ? depoKodu.ToString() : "0";
                        // This throws if the server sends a null name, and the exception goes to
                        // the outer catch with the list only partly filled.
                        depo.DepoAdi = depo.DepoAdi.ToString();
                        DepoListesi.Add(depo);
                    }

                    // With exactly one warehouse, the saved default is selected and the picker is
                    // locked. With more than one, the default is preselected but can still be
                    // changed. The picker stays editable if the saved code matches no warehouse.
                    if (DepoPicker != null && DepoListesi.Count == 1)
                    {
                        // "0" is the fallback when nothing is stored. It only selects a warehouse
                        // if one has code "0".
                        var PlasiyerCikisDepo = Preferences.Default.Get("PlasiyerCikisDepo", "0");

                        if (int.TryParse(PlasiyerCikisDepo, out int selectedDepoKodu))
                        {
                            var selectedDepo1 = DepoListesi.FirstOrDefault(d => d.DepoKodu == selectedDepoKodu.ToString());

                            if (selectedDepo1 != null)
                            {
                                DepoPicker.SelectedItem = selectedDepo1;
                                DepoPicker.IsEnabled = false;
                            }
                        }
                    }
                    else if (DepoPicker != null && DepoListesi.Count > 1)
                    {
                        var PlasiyerCikisDepo = Preferences.Default.Get("PlasiyerCikisDepo", "0");

                        if (int.TryParse(PlasiyerCikisDepo, out int selectedDepoKodu))
                        {
                            var selectedDepo = DepoListesi.FirstOrDefault(d => d.DepoKodu == selectedDepoKodu.ToString());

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


    private async void OnDetayClicked(object sender, EventArgs e)
    {
        var button = sender as Button;
        if (button != null)
        {
            var selectedDetay = button.CommandParameter as IrsaliyeDetayModel;
            if (selectedDetay != null)
            {


                // Lines that carry a campaign condition code can only be opened for editing with
                // the campaign-override permission. A null KosulKodu counts as having a condition,
                // because it differs from "".
                var KampanyaMudahaleYetki = Preferences.Default.Get("KampanyaMudahale", false);
                if (bool.Parse(KampanyaMudahaleYetki.ToString()) == false && selectedDetay.KosulKodu != "")
                {
                    await DisplayAlert("Hata", "Kampanyaya uygulamış satıra detaydan inceleyebilirsiniz.", "Tamam");
                    return;
                }

                StokKoduLabel.Text = selectedDetay.StokKodu;
                StokAdiLabel.Text = selectedDetay.StokAdi;
                // The quantity and price are shown with two decimals, while tax and discount rates
                // are rounded to whole numbers by "N0", so fractional rates display rounded.
                MiktarEntry.Text = selectedDetay.Miktar?.ToString("N2") ?? "0";
                FiyatLabel.Text = selectedDetay.Fiyat?.ToString("N2") ?? "0";
                KdvEntry.Text = selectedDetay.KdvOrani?.ToString("N0") ?? "0";
                Iskonto1.Text = selectedDetay.Iskonto1?.ToString("N0") ?? "0";
                Iskonto2.Text = selectedDetay.Iskonto2?.ToString("N0") ?? "0";
                Iskonto3.Text = selectedDetay.Iskonto3?.ToString("N0") ?? "0";
                Iskonto4.Text = selectedDetay.Iskonto4?.ToString("N0") ?? "0";
                AciklamaEntry.Text = selectedDetay.Aciklama;

                // The units list is reloaded so the unit choices match the stock of the line being
                // edited.
                await LoadStokBirimleri(selectedDetay.StokKodu);

            }
        }
    }

    private async void OnSilClicked(object sender, EventArgs e)
    {
        // The preference defaults to false, so users without a stored permission cannot delete
        // lines.
        var irsaliyeIptal = Preferences.Default.Get("IrsaliyeIptal", false);
        if (bool.Parse(irsaliyeIptal.ToString()) == false)
        {
            await DisplayAlert("Hata", "Irsaliye İptal Yetkiniz bulunmamaktadır. Yöneticiniz ile görüşünüz.", "Tamam");
            return;
        }

        // Printed documents are locked against line deletion whatever the user's permissions.
        if (YazdirmaSayisi > 0)
        {
            await Application.Current.MainPage.DisplayAlert("Hata", "Yazdırılmış Evraktan satir silinemez. Yöneticiniz ile görüşünüz.", "Tamam");
            return;
        }

        var button = sender as Button;
        if (button != null)
        {
            var IrsaliyeDetay = button.CommandParameter as IrsaliyeDetayModel;
            if (IrsaliyeDetay != null)
            {

                var KampanyaMudahaleYetki = Preferences.Default.Get("KampanyaMudahale", false);
                if (bool.Parse(KampanyaMudahaleYetki.ToString()) == false && IrsaliyeDetay.KosulKodu != "")
                {
                    await DisplayAlert("Hata", "Kampanyaya Müdahale Yetkiniz bulunmamaktadır. Yöneticiniz ile görüşünüz.", "Tamam");
                    return;
                }

                // The server call happens only after the user confirms. Lines are removed from the
                // local list only when the server reports success, and totals are then reloaded.
                if (await DisplayAlert("Onay", "Bu Irsaliyei silmek istediğinize emin misiniz?", "Evet", "Hayır"))
                {
                    string baseUrl = $"{_apiUrl}/api/Irsaliye/DeleteEvrakDetay";
                    var queryParams = new Dictionary<string, string>
            {
                { "id", IrsaliyeDetay.ID.ToString() },
                { "kullaniciAdi", _kullaniciAdi },
                { "lisansNumarasi", _lisansNumarasi },
                { "sirketAdi", _sirketAdi }
            };

                    // The values are joined into the query without escaping, like the other
                    // request URLs.
                    string url = $"{baseUrl}?{string.Join("&", queryParams.Select(q => $"{q.Key}={q.Value}"))}";
                    try
                    {
                        var handler = new HttpClientHandler();

                        using (var client = new HttpClient(handler))
                        {
                            client.Timeout = TimeSpan.FromSeconds(15);
                            var response = await client.DeleteAsync(url);
                            if (response.IsSuccessStatusCode)
                            {
                                await DisplayAlert("Başarılı", "Irsaliye başarıyla silindi.", "Tamam");
                                // Removal relies on reference equality with the bound item, which
                                // works because the item came straight from the button's
                                // CommandParameter.
                                EklenenSatirlar.Remove(IrsaliyeDetay);
                                await LoadToplamlarAsync();
                            }
                            else
                            {
                                var errorMessage = await response.Content.ReadAsStringAsync();
                                await DisplayAlert("Hata", "Irsaliye silinemedi: " + errorMessage, "Tamam");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        await DisplayAlert("Hata", "Bir hata oluştu: " + ex.Message, "Tamam");
                    }
                }
            }
        }

    }

    private async void EvrakSeriEntry_TextChanged(object sender, TextChangedEventArgs e)
    {
        // The next sequence number is fetched only for new documents and only when the series is
        // not blank.
        if (!string.IsNullOrWhiteSpace(e.NewTextValue) && YeniEvrakmi)
        {
            await LoadEvrakSiraNo();
        }
    }

    private async void EvrakSiraEntry_TextChanged(object sender, TextChangedEventArgs e)
    {

        // This runs on every keystroke, so each partial sequence number triggers a document load.
        await EvrakYukle();

    }

    private void DepoPicker_SelectedIndexChanged(object sender, EventArgs e)
    {
        var selectedDepo = DepoPicker.SelectedItem as DepoModel;
        if (selectedDepo != null)
        {
            string depoKodu = selectedDepo.DepoKodu;
            // int.Parse works here because the load step stores only numeric codes or "0".
            secilenDepoNo = int.Parse(depoKodu);
        }
    }
}
