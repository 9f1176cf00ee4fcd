/*
 * Handles stock lookup by barcode, whether typed or read on a camera page, fills the invoice entry
 * fields, and fetches Iskonto values, depots and the document's line list from a web API. Every
 * HTTP call creates its own HttpClient with a 15 second timeout and passes _kullaniciAdi,
 * _lisansNumarasi and _sirketAdi as escaped query parameters. Failed calls show an alert.
 * OnBarkodSearch drives the main path: GetStokByBarkod, then GetPrice, then LoadStokBirimleri, and
 * only then unit selection and quantity. Shared page state includes the isSearching guard,
 * DepoListesi, secilenDepoNo, EklenenSatirlar and YazdirmaSayisi.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Maui.Controls;
using MideTra.Models;
using MideTra.Services;
using Newtonsoft.Json;
using static Microsoft.Maui.ApplicationModel.Permissions;

namespace MideTra.Pages;

public partial class FaturaPage : TabbedPage
{
    /// <summary>
    /// Posts customer fields and the chosen stock to IskontoKontrol/Kontrol, then copies the keys
    /// ISKONTO1 to ISKONTO4 from the returned object into Iskonto1 to Iskonto4. A missing key shows
    /// "0". A non-success status leaves the four fields unchanged and shows no message. In this
    /// code it is called from GetStokByBarkod_old when the customer's IskontoOrani is not positive.
    /// </summary>
    private async Task LoadIskontoBilgileri(SearchStokModel secilenStok)
    {
        try
        {
            var handler = new HttpClientHandler();
            using (var client = new HttpClient(handler))
            {
                client.Timeout = TimeSpan.FromSeconds(15);
                // BaseAddress is set, so the relative path in the PostAsync call is resolved
                // against _apiUrl.
                client.BaseAddress = new Uri(_apiUrl);
                // Il and Ilce both receive _ilIlce, and Unvan and Unvan2 both receive _unvan.
                // IskontoKodu comes from the stock, not from the customer.
                var request = new
                {
                    Musteri = new MusteriDetayModel
                    {
                        MusteriKodu = _musteriKodu,
                        Il = _ilIlce,
                        Ilce = _ilIlce,
                        Adres = _adres,
                        Unvan = _unvan,
                        Unvan2 = _unvan,
                        IskontoKodu = secilenStok.IskontoKodu
                    },
                    Stok = secilenStok
                };

                // A null naming policy keeps the C# property names unchanged in the JSON, and null
                // properties are left out of the body.
                var jsonOptions = new JsonSerializerOptions
                {
                    PropertyNamingPolicy = null,
                    DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull  // Null olanları yoksay
                };

                var content = new StringContent(
                    System.Text.Json.JsonSerializer.Serialize(request, jsonOptions),
                    Encoding.UTF8,
                    "application/json");

                // Credentials travel in the query string and the request object travels in the
                // JSON body.
                var response = await client.PostAsync($"api/IskontoKontrol/Kontrol?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}", content);

                if (response.IsSuccessStatusCode)
                {
                    var jsonResponse = await response.Content.ReadAsStringAsync();
                    // The response must be a flat JSON object whose values are all numbers. A
                    // string or nested value makes Deserialize throw, and the catch below turns
                    // that into an alert.
                    var iskontoBilgileri = System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, double>>(jsonResponse);

                    // "N2" uses the current culture, so 12.5 shows as "12.50" under en-US and
                    // "12,50" under tr-TR.
                    Iskonto1.Text = iskontoBilgileri.ContainsKey("ISKONTO1") ? iskontoBilgileri["ISKONTO1"].ToString("N2") : "0";
                    Iskonto2.Text = iskontoBilgileri.ContainsKey("ISKONTO2") ? iskontoBilgileri["ISKONTO2"].ToString("N2") : "0";
                    Iskonto3.Text = iskontoBilgileri.ContainsKey("ISKONTO3") ? iskontoBilgileri["ISKONTO3"].ToString("N2") : "0";
                    Iskonto4.Text = iskontoBilgileri.ContainsKey("ISKONTO4") ? iskontoBilgileri["ISKONTO4"].ToString("N2") : "0";
                }
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", "Bir hata oluştu: " + ex.Message, "Tamam");
        }
    }
    /// <summary>
    /// Async void event handler. The isSearching flag stops a second search from starting while an
    /// earlier one is still awaiting the network. isBarkodOkuyucuKullaniyor is set here and is not
    /// cleared in this method.
    /// </summary>
    private async void OnBarkodSearch(object sender, EventArgs e)
    {
        if (isSearching)
            return; // İşlem zaten devam ediyorsa çık

        isSearching = true;
        isBarkodOkuyucuKullaniyor = true;

        string barkod = StokAramaBar.Text;

        // Blank input clears the guard before returning, so the next scan or typed search can
        // still run.
        if (string.IsNullOrWhiteSpace(barkod))
        {
            await DisplayAlert("Hata", "Lütfen bir barkod giriniz.", "Tamam");
            isSearching = false;
            return;
        }

        // Returns null on an empty result, a non-success status or an exception, after
        // GetStokByBarkod has shown its own alert.
        SearchStokModelBarkod secilenStok = await GetStokByBarkod(barkod);

        if (secilenStok != null)
        {
            StokImage.Source = secilenStok.KRESIM;
            StokKoduLabel.Text = secilenStok.STOKKODU;
            StokAdiLabel.Text = secilenStok.STOKADI;
            // The price comes from a separate GetPrice call using the stock code and
            // STOKSEVIYESIBIRIMI. It is shown with two decimals.
            FiyatLabel.Text = (await GetPrice(secilenStok.STOKKODU, secilenStok.STOKSEVIYESIBIRIMI)).ToString("N2");
            KdvEntry.Text = secilenStok.SATISKDV.ToString();
            StokAciklamaLabel.Text = secilenStok.ACIKLAMA;
            StokAnaBirimi.Text = secilenStok.STOKSEVIYESIBIRIMI;
            // A positive customer IskontoOrani overrides the stock: the customer's three rates are
            // used and Iskonto4 is forced to "0". Otherwise the stock's four values are used. Both
            // branches use plain ToString, not "N2".
            if (_musteriDetay.IskontoOrani > 0)
            {
                Iskonto1.Text = _musteriDetay.IskontoOrani.ToString();
                Iskonto2.Text = _musteriDetay.IskontoOrani2.ToString();
                Iskonto3.Text = _musteriDetay.IskontoOrani3.ToString();
                Iskonto4.Text = "0";
            }
            else
            {
                Iskonto1.Text = secilenStok.ISKONTO1.ToString();
                Iskonto2.Text = secilenStok.ISKONTO2.ToString();
                Iskonto3.Text = secilenStok.ISKONTO3.ToString();
                Iskonto4.Text = secilenStok.ISKONTO4.ToString();
            }
            // Units must be loaded first, because the next line looks up the selection in
            // BirimKoduPicker.ItemsSource.
            await LoadStokBirimleri(secilenStok.STOKKODU); // Stok birimlerini yükle
            // Selects the unit whose BirimKodu equals the stock's BIRIMKODU. If ItemsSource is
            // null or nothing matches, the current selection is kept.
            BirimKoduPicker.SelectedItem = BirimKoduPicker.ItemsSource?.Cast<BirimModel>().FirstOrDefault(b => b.BirimKodu == secilenStok.BIRIMKODU) ?? BirimKoduPicker.SelectedItem;
            // Only a 13-character barcode starting with "2" is read for a quantity. Its last six
            // characters, index 7 to 12, are divided by 10000. Example: "2000123012345" gives
            // "012345", which becomes 12345 / 10000 = 1.2345.
            if (barkod.StartsWith("2") && barkod.Length == 13)
            {
                try
                {
                    // Parsing uses the invariant culture, so the digits are read the same on every
                    // device. A non-digit in those six characters throws FormatException.
                    double cal2 = double.Parse(barkod.Substring(7, 6), CultureInfo.InvariantCulture) / 10000;

                    // The value is formatted with the current culture, the same culture that
                    // reads the quantity entry back.
                    MiktarEntry.Text = cal2.ToString();
                }
                catch (FormatException ex)
                {
                    // Any parse problem is only logged to the console and the quantity falls back
                    // to "1", so the item can still be added.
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
                // Any other barcode form gets a default quantity of 1.
                MiktarEntry.Text = "1";
            }
        }
        else
        {
            await DisplayAlert("Hata", "Barkod ile ürün bulunamadı.", "Tamam");
        }
        // Releases the guard so the next search can proceed.
        isSearching = false;

    }

    /// <summary>
    /// Issues a GET with the barcode and expects a JSON array of stocks. It returns the first
    /// element after normalizing its fields. Blank strings become "", a blank GUNCELLEYEN becomes
    /// null, and a default GUNCELLEMEZAMANI becomes null. On an empty list, a failed status or an
    /// exception it shows an alert and returns null.
    /// </summary>
    private async Task<SearchStokModelBarkod> GetStokByBarkod(string barkod)
    {
        try
        {
            var handler = new HttpClientHandler();
            using (var client = new HttpClient(handler))
            {
                client.Timeout = TimeSpan.FromSeconds(15);
                // The URL is absolute, built from _apiUrl, because this client has no BaseAddress.
                string url = $"{_apiUrl}/api/Stok/GetStokByBarkod?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&barkod={barkod}";

                var response = await client.GetAsync(url);

                if (response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    // This uses Newtonsoft rather than System.Text.Json. A body holding a single
                    // object instead of an array fails to deserialize and lands in the catch.
                    var stoklar = JsonConvert.DeserializeObject<List<SearchStokModelBarkod>>(content);

                    if (stoklar != null && stoklar.Count > 0)
                    {
                        // When several stocks share the barcode, only the first one returned is
                        // used.
                        SearchStokModelBarkod secilenStok = stoklar.First();

                        // 🔹 Null kontrolü eklemeleri
                        secilenStok.KRESIM = string.IsNullOrWhiteSpace(secilenStok.KRESIM) ? "" : secilenStok.KRESIM;
                        // Null and whitespace-only values both become "", for example "  " becomes
                        // "". Later label assignments and string comparisons therefore never see
                        // null for these fields.
                        secilenStok.STOKKODU = string.IsNullOrWhiteSpace(secilenStok.STOKKODU) ? "" : secilenStok.STOKKODU;
                        secilenStok.STOKADI = string.IsNullOrWhiteSpace(secilenStok.STOKADI) ? "" : secilenStok.STOKADI;
                        secilenStok.ACIKLAMA = string.IsNullOrWhiteSpace(secilenStok.ACIKLAMA) ? "" : secilenStok.ACIKLAMA; // ACIKLAMA artık null olmayacak
                        secilenStok.STOKSEVIYESIBIRIMI = string.IsNullOrWhiteSpace(secilenStok.STOKSEVIYESIBIRIMI) ? "" : secilenStok.STOKSEVIYESIBIRIMI;

                        secilenStok.OZELKOD1 = string.IsNullOrWhiteSpace(secilenStok.OZELKOD1) ? "" : secilenStok.OZELKOD1;
                        secilenStok.OZELKOD2 = string.IsNullOrWhiteSpace(secilenStok.OZELKOD2) ? "" : secilenStok.OZELKOD2;
                        secilenStok.OZELKOD3 = string.IsNullOrWhiteSpace(secilenStok.OZELKOD3) ? "" : secilenStok.OZELKOD3;
                        secilenStok.OZELKOD4 = string.IsNullOrWhiteSpace(secilenStok.OZELKOD4) ? "" : secilenStok.OZELKOD4;
                        secilenStok.OZELKOD5 = string.IsNullOrWhiteSpace(secilenStok.OZELKOD5) ? "" : secilenStok.OZELKOD5;
                        secilenStok.OZELKOD6 = string.IsNullOrWhiteSpace(secilenStok.OZELKOD6) ? "" : secilenStok.OZELKOD6;
                        secilenStok.OZELKOD7 = string.IsNullOrWhiteSpace(secilenStok.OZELKOD7) ? "" : secilenStok.OZELKOD7;
                        secilenStok.OZELKOD8 = string.IsNullOrWhiteSpace(secilenStok.OZELKOD8) ? "" : secilenStok.OZELKOD8;
                        secilenStok.OZELKOD9 = string.IsNullOrWhiteSpace(secilenStok.OZELKOD9) ? "" : secilenStok.OZELKOD9;
                        secilenStok.OZELKOD10 = string.IsNullOrWhiteSpace(secilenStok.OZELKOD10) ? "" : secilenStok.OZELKOD10;

                        secilenStok.KAYITEDEN = string.IsNullOrWhiteSpace(secilenStok.KAYITEDEN) ? "" : secilenStok.KAYITEDEN;

                        // Tip dönüşüm sorunlarını önlemek için sadece `string` olanları kontrol edelim:
                        if (secilenStok.GUNCELLEYEN is string gunEden && string.IsNullOrWhiteSpace(gunEden))
                        {
                            secilenStok.GUNCELLEYEN = null;  // Boşsa null bırak
                        }

                        // Both null and DateTime.MinValue become null. DateTime.MinValue is what
                        // an unset DateTime deserializes to.
                        secilenStok.GUNCELLEMEZAMANI = (secilenStok.GUNCELLEMEZAMANI == null || secilenStok.GUNCELLEMEZAMANI == default(DateTime))
                            ? null : secilenStok.GUNCELLEMEZAMANI;

                        secilenStok.BIRIMADI = string.IsNullOrWhiteSpace(secilenStok.BIRIMADI) ? "" : secilenStok.BIRIMADI;
                        // Normalizing BIRIMKODU to "" means the unit match in OnBarkodSearch
                        // compares against "" rather than null.
                        secilenStok.BIRIMKODU = string.IsNullOrWhiteSpace(secilenStok.BIRIMKODU) ? "" : secilenStok.BIRIMKODU;
                        secilenStok.ISKONTOKODU = string.IsNullOrWhiteSpace(secilenStok.ISKONTOKODU) ? "" : secilenStok.ISKONTOKODU;

                        return secilenStok;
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
        return null;
    }
    /// <summary>
    /// Issues the same GET but reads a single SearchStokModel object and writes straight into the
    /// page. Price is set to "0", the description to "" and the quantity to "1". The Iskonto fields
    /// come either from the customer's rates (formatted "N2") or from LoadIskontoBilgileri. It
    /// returns no stock to the caller.
    /// </summary>
    private async Task GetStokByBarkod_old(string barkod)
    {
        try
        {
            var handler = new HttpClientHandler();
            using (var client = new HttpClient(handler))

            {
                client.Timeout = TimeSpan.FromSeconds(15);
                string url = $"{_apiUrl}/api/Stok/GetStokByBarkod?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&barkod={barkod}";

                var response = await client.GetAsync(url);

                if (response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    var secilenStok = JsonConvert.DeserializeObject<SearchStokModel>(content);
                    if (secilenStok != null)
                    {
                        StokImage.Source = secilenStok.StokResmi;
                        StokKoduLabel.Text = secilenStok.StokKodu;
                        StokAdiLabel.Text = secilenStok.StokAdi;
                        FiyatLabel.Text = "0";
                        KdvEntry.Text = secilenStok.KdvOrani.ToString();
                        StokAciklamaLabel.Text = "";
                        await LoadStokBirimleri(secilenStok.StokKodu); // Stok birimlerini yükle
                                                                       // İskonto bilgilerini yükle
                        if (_musteriDetay.IskontoOrani > 0)
                        { //eğer bayinin iskontosu var ise
                            Iskonto1.Text = _musteriDetay.IskontoOrani.ToString("N2");
                            Iskonto2.Text = _musteriDetay.IskontoOrani2.ToString("N2");
                            Iskonto3.Text = _musteriDetay.IskontoOrani3.ToString("N2");
                            Iskonto4.Text = "0";
                        }
                        else
                        {
                            // Without a positive customer rate, the values are requested from the
                            // server using the stock's IskontoKodu.
                            await LoadIskontoBilgileri(secilenStok);
                        }
                        MiktarEntry.Text = "1";
                        // Raises change notifications using the control names as the property
                        // names.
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
    /// <summary>
    /// Opens a new BarkodOkumaPage and subscribes to its BarkodOkundu event. When a barcode
    /// arrives, it is put into the search bar and OnBarkodSearch runs directly. That search is not
    /// awaited but is still subject to the isSearching guard.
    /// </summary>
    private async void OnBarkodCameraClicked(object sender, EventArgs e)
    {
        BarkodOkumaPage barkodOkumaPage = new BarkodOkumaPage();
        barkodOkumaPage.BarkodOkundu += (barkod) =>
        {
            StokAramaBar.Text = barkod;
            OnBarkodSearch(this, EventArgs.Empty);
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

    /// <summary>
    /// Loads the depot list and refills DepoListesi in place, clearing and adding, so a picker
    /// bound to the same collection sees the change. It then preselects the depot stored under the
    /// "PlasiyerCikisDepo" preference.
    /// </summary>
    private async Task LoadDepolarAsync()
    {
        try
        {
            var handler = new HttpClientHandler();
            using (var client = new HttpClient(handler))

            {
                client.Timeout = TimeSpan.FromSeconds(15);
                string apiUrl = $"{_apiUrl}/api/Depo/GetDepolarKaynak?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}";
                HttpResponseMessage response = await client.GetAsync(apiUrl);

                if (response.IsSuccessStatusCode)
                {
                    string jsonResponse = await response.Content.ReadAsStringAsync();
                    var depolar = System.Text.Json.JsonSerializer.Deserialize<List<DepoModel>>(jsonResponse);

                    // A new collection is created only the first time. Later loads reuse the same
                    // instance.
                    if (DepoListesi == null)
                    {
                        DepoListesi = new ObservableCollection<DepoModel>();
                    }
                    DepoListesi.Clear();

                    foreach (var depo in depolar)
                    {
                        // Depo Kodu ve Depo Adını, düzgün bir şekilde dönüştürüyoruz
                        depo.DepoKodu = int.TryParse(depo.DepoKodu.ToString(), out var kod) ? kod.ToString() : "0";
                        depo.DepoAdi = depo.DepoAdi.ToString();
                        DepoListesi.Add(depo);
                    }
                    // With exactly one depot, a match is selected and the picker is locked. With
                    // several, a match is selected and the picker stays editable. With no match,
                    // or an empty list, nothing is selected and IsEnabled is not touched. A
                    // preference of "03" parses to 3 and matches DepoKodu "3".
                    if (DepoPicker != null && DepoListesi.Count == 1)
                    {
                        // Preferences'ten plasiyer kodunu al
                        if (int.TryParse(Preferences.Get("PlasiyerCikisDepo", "0"), out int selectedDepoKodu))
                        {
                            // When the preference is missing, its default "0" can still match a
                            // depot whose code was normalized to "0".
                            var secilenDepo = DepoListesi.FirstOrDefault(d => d.DepoKodu == selectedDepoKodu.ToString());
                            if (secilenDepo != null)
                            {
                                DepoPicker.SelectedItem = secilenDepo; // Seçili depoyu ayarla
                                DepoPicker.IsEnabled = false; // Kullanıcı değiştiremesin
                            }
                        }
                    }
                    else if (DepoPicker != null && DepoListesi.Count > 1)
                    {
                        // Preferences'ten plasiyer kodunu al
                        if (int.TryParse(Preferences.Get("PlasiyerCikisDepo", "0"), out int selectedDepoKodu))
                        {
                            var secilenDepo = DepoListesi.FirstOrDefault(d => d.DepoKodu == selectedDepoKodu.ToString());
                            if (secilenDepo != null)
                            {
                                DepoPicker.SelectedItem = secilenDepo; // Seçili depoyu ayarla
                                DepoPicker.IsEnabled = true; // Kullanıcı değiştirsin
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
    /// Copies a saved line, taken from the button's CommandParameter, back into the entry fields
    /// and reloads its stock units. A line with a KosulKodu that is not "" is blocked unless the
    /// KampanyaMudahale preference is true. A null KosulKodu also counts as not "".
    /// </summary>
    private async void OnDetayClicked(object sender, EventArgs e)
    {
        var button = sender as Button;

        if (button is not null)
        {
            var detay = button.CommandParameter as FaturaDetayModel;
            if (detay is not null)
            {
                bool kampanyaMudahale = Preferences.Get("KampanyaMudahale", false);
                // Parsing the bool's own ToString yields the same value, so this condition is
                // simply "not permitted and line has a KosulKodu".
                if ((!bool.Parse(kampanyaMudahale.ToString())) && detay.KosulKodu != "")
                {
                    await DisplayAlert("Hata", "Kampanyaya uygulamış satıra detaydan inceleyebilirsiniz.", "Tamam");
                    return;
                }

                StokKoduLabel.Text = detay.StokKodu;
                StokAdiLabel.Text = detay.StokAdi;
                // Null numeric fields on the line are shown as "0". VAT is shown with no decimals,
                // while discounts, quantity and price use two.
                MiktarEntry.Text = detay.Miktar?.ToString("N2") ?? "0";
                FiyatLabel.Text = detay.Fiyat?.ToString("N2") ?? "0";
                KdvEntry.Text = detay.KdvOrani?.ToString("N0") ?? "0";
                Iskonto1.Text = detay.Iskonto1?.ToString("N2") ?? "0";
                Iskonto2.Text = detay.Iskonto2?.ToString("N2") ?? "0";
                Iskonto3.Text = detay.Iskonto3?.ToString("N2") ?? "0";
                Iskonto4.Text = detay.Iskonto4?.ToString("N2") ?? "0";
                AciklamaEntry.Text = detay.Aciklama;

                // Only the unit list is reloaded here. The unit picker's selection is not set from
                // the line.
                await LoadStokBirimleri(detay.StokKodu); // Stok birimlerini yükle
            }
        }
    }
    /// <summary>
    /// Removes a saved line after three checks, in order: the SatisIptal preference, then
    /// YazdirmaSayisi of zero, then the campaign rule. It then asks for confirmation and sends a
    /// DELETE with the line ID and credentials. On success the line is removed from EklenenSatirlar
    /// and totals are recomputed.
    /// </summary>
    private async void OnSilClicked(object sender, EventArgs e)
    {
        bool KiymetDegitirme = Preferences.Get("SatisIptal", false);
        if (!bool.Parse(KiymetDegitirme.ToString()))
        {
            await DisplayAlert("Hata", "Fatura İptal Yetkiniz bulunmamaktadır. Yöneticiniz ile görüşünüz.", "Tamam");
            return;
        }
        if (YazdirmaSayisi > 0)
        {
            // Unlike the other alerts, this one is shown through Application.Current.MainPage
            // rather than this page.
            await Application.Current.MainPage.DisplayAlert("Hata", "Yazdırılmış Evraktan satir silinemez. Yöneticiniz ile görüşünüz.", "Tamam");
            return;
        }
        var button = sender as Button;
        if (button is not null)
            if (button.CommandParameter is FaturaDetayModel FaturaDetay)
            {
                bool kampanyaMudahale = Preferences.Get("KampanyaMudahale", false);
                if ((!bool.Parse(kampanyaMudahale.ToString())) && FaturaDetay.KosulKodu != "")
                {
                    await DisplayAlert("Hata", "Kampanyaya Müdahale Yetkiniz bulunmamaktadır. Yöneticiniz ile görüşünüz.", "Tamam");
                    return;
                }

                bool onay = await DisplayAlert("Onay", "Bu Faturai silmek istediğinize emin misiniz?", "Evet", "Hayır");
                if (onay)
                {
                    string apiUrl = _apiUrl + "/api/Fatura/DeleteEvrakDetay";
                    var queryData = new Dictionary<string, string>
                    {
                        { "id", FaturaDetay.ID.ToString() },
                        { "kullaniciAdi", _kullaniciAdi },
                        { "lisansNumarasi", _lisansNumarasi },
                        { "sirketAdi", _sirketAdi }
                    };

                    // Pairs are joined as key=value with "&". An ID of 42 gives
                    // "DeleteEvrakDetay?id=42&kullaniciAdi=..." followed by the other values.
                    string requestUrl = apiUrl + "?" + string.Join("&", queryData.Select(q => q.Key + "=" + q.Value));

                    try
                    {

                        var handler = new HttpClientHandler();
                        using (var client = new HttpClient(handler))

                        {
                            client.Timeout = TimeSpan.FromSeconds(15);
                            var response = await client.DeleteAsync(requestUrl);

                            if (response.IsSuccessStatusCode)
                            {
                                await DisplayAlert("Başarılı", "Fatura başarıyla silindi.", "Tamam");
                                // The line is removed locally only after the server confirms, so
                                // EklenenSatirlar follows the server. Totals are reloaded after
                                // the removal.
                                EklenenSatirlar.Remove(FaturaDetay);
                                await LoadToplamlarAsync();
                            }
                            else
                            {
                                // On failure the raw response body is shown to the user.
                                string hataMesaji = await response.Content.ReadAsStringAsync();
                                await DisplayAlert("Hata", "Fatura silinemedi: " + hataMesaji, "Tamam");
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
    /// <summary>
    /// Fetches a sequence number only when the series text is not blank and YeniEvrakmi is true.
    /// Clearing the field or editing an existing document triggers nothing.
    /// </summary>
    private async void EvrakSeriEntry_TextChanged(object sender, TextChangedEventArgs e)
    {
        if (!string.IsNullOrWhiteSpace(e.NewTextValue) && YeniEvrakmi)
        {
            await LoadEvrakSiraNo();
        }
    }

    private async void EvrakSiraEntry_TextChanged(object sender, TextChangedEventArgs e)
    {
        // Runs on every text change with no filtering, including when the text becomes empty.
        await EvrakYukle();
    }
    /// <summary>
    /// Keeps secilenDepoNo in step with the picker. It relies on LoadDepolarAsync having normalized
    /// DepoKodu to an integer string. A null selection leaves secilenDepoNo unchanged.
    /// </summary>
    private void DepoPicker_SelectedIndexChanged(object sender, EventArgs e)
    {
        if (DepoPicker.SelectedItem is DepoModel selectedDepo)
        {
            var secilenDepoStr = selectedDepo.DepoKodu;
            secilenDepoNo = int.Parse(secilenDepoStr);
        }
    }
}
