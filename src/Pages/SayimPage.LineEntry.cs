/*
 * Handles line entry for a stock count page. A stock is chosen through one of three picker pages
 * or by a typed or camera-read barcode, its labels, price and unit list are filled in, and a line
 * is then posted to the counting service. The barcode lookup, price and depot-quantity queries
 * each create their own short-lived HttpClient from the shared API address, user, license and
 * company fields, while saving goes through the shared _client. EkleSatir reads the entry
 * controls, converts the quantity by the selected unit's factors and hands a request to
 * KaydetSayim, which validates, posts, reloads the lines, re-applies the header lock and clears
 * the entry. The isSearching and _eklemeYapiliyor flags keep a second barcode search or save from
 * starting while one is still awaiting.
 */
using Microsoft.Maui.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using ZXing.Net.Maui;
using Newtonsoft.Json;
using System.Text.Json;
using MideTra.Models;
namespace MideTra.Pages;
public partial class SayimPage : TabbedPage
{
    /// <summary>
    /// Prefers the cached last-known fix and asks the device for a fresh medium-accuracy fix,
    /// waiting up to 30 seconds, only when none is cached. On success it also stores latitude and
    /// longitude in the page's enlem and boylam fields. On any failure it shows an alert and
    /// returns null, and those fields keep their previous values.
    /// </summary>
    private async Task<Microsoft.Maui.Devices.Sensors.Location?> GetLocationAsync()
    {
        try
        {
            // Son bilinen konumu almayı dene
            var location = await Microsoft.Maui.Devices.Sensors.Geolocation.GetLastKnownLocationAsync();

            // Eğer son bilinen konum yoksa, yeni bir konum almayı dene
            if (location == null)
            {
                var request = new Microsoft.Maui.Devices.Sensors.GeolocationRequest
                {
                    DesiredAccuracy = Microsoft.Maui.Devices.Sensors.GeolocationAccuracy.Medium,
                    Timeout = TimeSpan.FromSeconds(30)
                };
                // When this also returns null, the Latitude read below throws a
                // NullReferenceException, which the general catch turns into an alert and a null
                // return.
                location = await Microsoft.Maui.Devices.Sensors.Geolocation.GetLocationAsync(request);
            }

            // Konum başarıyla alındıysa, enlem ve boylam değerlerini ayarla
            enlem = location.Latitude;
            boylam = location.Longitude;
            return location;
        }
        catch (Microsoft.Maui.ApplicationModel.FeatureNotSupportedException)
        {
            // Cihaz konum özelliğini desteklemiyorsa
            await DisplayAlert("Hata", "Konum özelliği desteklenmiyor.", "Tamam");
        }
        catch (Microsoft.Maui.ApplicationModel.PermissionException)
        {
            // Konum izni reddedildiyse
            await DisplayAlert("Hata", "Konum izni reddedildi.", "Tamam");
        }
        catch (Exception ex)
        {
            // Diğer hatalar
            await DisplayAlert("Hata", "Konum alınamadı: " + ex.Message, "Tamam");
        }
        return null; // Hata durumunda null döndür
    }
    /// <summary>
    /// Asks the service how much of the stock is in the selected depot as of the current local
    /// time, sent as yyyy-MM-dd HH:mm:ss. Returns 0 on a failed status, an unparsable body or any
    /// exception; only the exception case shows an alert.
    /// </summary>
    private async Task<double> GetDepodakiMiktar(string stokKodu)
    {
        // Starts at 0 so that the catch path, which sets nothing, also returns 0.
        double result = 0;
        try
        {
            var handler = new HttpClientHandler();

            using HttpClient client = new HttpClient(handler);
            // User, license and company are escaped, with null sent as empty; the stock code and
            // depot number are inserted as given.
            var response = await client.GetAsync($"{_apiUrl}/api/Stok/GetDepodakiMiktar?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&stokKodu={stokKodu}&depoKodu={secilenDepoNo}&tarih={DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")}");

            if (response.IsSuccessStatusCode)
            {
                var responseData = await response.Content.ReadAsStringAsync();
                // Commas are turned into dots before parsing, so the service's decimal text is
                // read with a dot separator in the invariant culture. Any unparsable body, or any
                // failed status, yields 0.
                if (double.TryParse(responseData.Replace(",", "."), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double miktar))
                {
                    result = miktar;
                }
                else
                {
                    result = 0;
                }
            }
            else
            {
                result = 0;
            }
        }
        catch (Exception ex)
        {
            // The alert is awaited before the default 0 is returned below.
            await DisplayAlert("Hata", "Depodaki Miktar yüklenemedi: " + ex.Message, "Tamam");
        }
        return result;
    }
    /// <summary>
    /// The price of a stock found by barcode, asked as the stock pickers of this page ask it (no
    /// customer, TL, open payment, no special code, sales, the selected depot); 0 when none.
    /// </summary>
    private async Task<double> GetPrice(string stokKodu, string birimKodu)
    {
        try
        {
            using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };
            var response = await client.GetAsync($"{_apiUrl}/api/Stok/GetPrice?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&stokKodu={stokKodu}&birimKodu={birimKodu}" +
                $"&dovizTipi=TL&musteriKodu=0&ozelKod=&odemeTipi=ACIK&alisSatisTipi=1&depoKodu={secilenDepoNo}");
            // Dots become commas and the text is parsed with a comma decimal separator. For
            // example, a body of 12.50 becomes 12,50 and parses to 12.5. A failed status or an
            // unparsable body gives 0.
            return response.IsSuccessStatusCode && double.TryParse((await response.Content.ReadAsStringAsync()).Replace(".", ","), System.Globalization.NumberStyles.Float, new System.Globalization.NumberFormatInfo { NumberDecimalSeparator = "," }, out var fiyat) ? fiyat : 0;
        }
        catch (Exception ex)
        {
            // A request that exceeds the 15-second timeout also arrives here as an exception, so
            // the user sees an alert and the price falls back to 0.
            await DisplayAlert("Hata", "Fiyat bilgisi alınamadı: " + ex.Message, "Tamam");
            return 0;
        }
    }
    /// <summary>
    /// Builds one count line from the entry controls and passes it to KaydetSayim. The quantity is
    /// parsed in the current culture and scaled by the selected unit's factors, while the unit code
    /// sent is the text of StokAnaBirimi rather than the picker's unit.
    /// </summary>
    private async void EkleSatir()
    {
        double girilen;
        if (!double.TryParse(MiktarEntry.Text, out girilen))
        {
            await DisplayAlert("Hata", "Miktar geçerli bir sayı değil.", "Tamam");
            return;
        }

        BirimModel birim = BirimKoduPicker.SelectedItem as BirimModel;
        // Both conversion factors must be present and nonzero; a missing unit or factor rejects
        // the line with an alert before anything is sent.
        if (birim != null && birim.Pay.HasValue && birim.Payda.HasValue)
        {
            if (birim.Pay.Value != 0 && birim.Payda.Value != 0)
            {
                // The quantity is multiplied by Payda and divided by Pay. For example, 2 entered
                // with Pay 1 and Payda 12 gives 2 * 12 / 1 = 24.
                girilen = girilen * birim.Payda.Value / birim.Pay.Value;
            }
            else
            {
                await DisplayAlert("Uyarı", "Birim çevirme katsayıları geçersiz.", "Tamam");
                return;
            }
        }
        else
        {
            await DisplayAlert("Hata", "Seçili birim geçersiz.", "Tamam");
            return;
        }
        // An empty address code is written back into the entry as 0, so the request carries 0 for
        // it.
        if (AdresKoduEntry.Text == null || AdresKoduEntry.Text == "")
        {
            AdresKoduEntry.Text = "0";
        }
        var request = new SayimKaydetRequest
        {
            STOKKODU = StokKoduLabel.Text,
            FIYAT = Convert.ToDouble(FiyatLabel.Text),
            DEPOKODU = secilenDepoNo.ToString(),
            MIKTAR = girilen,
            BIRIMKODU = StokAnaBirimi.Text,
            EVRAKSERI = EvrakSeriEntry.Text,
            FISNO = EvrakSiraEntry.Text,
            TARIH = EvrakTarihiPicker.Date,
            ADRESKODU = AdresKoduEntry.Text == null ? "" : AdresKoduEntry.Text,
            BARKOD = StokAramaBar.Text == null ? "" : StokAramaBar.Text,
            LOTNO = "0",
            SERINO = "",
            MUSTERIKODU = "",
            PLASIYERKODU = _kullaniciAdi,
            SirketAdi=_sirketAdi,
            KullaniciAdi=_kullaniciAdi,
            LisansNumarasi=_lisansNumarasi
        };

        // Apart from the quantity parse and the unit factors, all validation happens inside
        // KaydetSayim.
        await KaydetSayim(request);
    }
    /// <summary>
    /// Saves one count line. It returns at once if a save is in flight; otherwise it sets the flag,
    /// disables the add button and checks, in order, the stock code, a nonzero quantity, the unit
    /// code and that the document is not transferred. It then posts the request as JSON. Every exit
    /// after the flag is set, whether a validation return, success or exception, passes through the
    /// finally block that clears the flag and re-enables the button.
    /// </summary>
    private async Task KaydetSayim(SayimKaydetRequest request)
    {
        bool multipleSayimStoklari = bool.Parse(Microsoft.Maui.Storage.Preferences.Default.Get("SayimDegistirme", false).ToString());
        // No await sits between this check and the set below, so a second call that arrives while
        // the first is awaiting sees the flag already set.
        if (_eklemeYapiliyor) return; // Eğer işlem devam ediyorsa, yeni işlem başlamasın.
        _eklemeYapiliyor = true; // İşlemi başlat.

        ButtonSatirEkle.IsEnabled = false; // Butonu devre dışı bırak

        try
        {
            if (string.IsNullOrEmpty(request.STOKKODU))
            {
                await DisplayAlert("Hata", "Stok Seçmelisiniz", "Tamam");
                return;
            }
            else
            {
                if (string.IsNullOrEmpty(request.MIKTAR.ToString()) || request.MIKTAR == 0)
                {
                    await DisplayAlert("Hata", "Geçerli bir miktar girmelisiniz ve miktar 0 olamaz", "Tamam");
                    return;
                }
                else
                {
                    if (string.IsNullOrEmpty(request.BIRIMKODU))
                    {
                        await DisplayAlert("Hata", "Birim Seçmelisiniz", "Tamam");
                        return;
                    }
                    else
                    {
                        // Once Aktarildi is true, the document accepts no new lines.
                        if (Aktarildi == true)
                        {
                            await DisplayAlert("Hata", "Bu Evrak Aktarılmış. İşlem Yapılamaz", "Tamam");
                            return;
                        }
                        else
                        {
                            // BaseAddress is assigned only while still empty, because HttpClient
                            // rejects property changes after its first request. The post below
                            // uses a path relative to it.
                            if (_client.BaseAddress == null)
                            {
                                _client.BaseAddress = new Uri(_apiUrl);
                            }
                            var stringContent = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json");
                            HttpResponseMessage response;
                            response = await _client.PostAsync("api/Sayim/AddSayimSimple", stringContent);
                            if (response.IsSuccessStatusCode)
                            {
                                // The body is read as dynamic. A missing Message falls back to the
                                // default success text, and KeyFieldValue is read the same way
                                // with an empty default.
                                var result = JsonConvert.DeserializeObject<dynamic>(await response.Content.ReadAsStringAsync());
                                string mesaj = (string)(result?.Message ?? "Sayim başarıyla kaydedildi.");
                                string keyFieldValue = (string)(result?.KeyFieldValue ?? string.Empty);
                                await DisplayAlert("Başarılı", mesaj, "Tamam");
                                // After the alert, the lines are reloaded, then the header lock is
                                // re-applied, and only then is the entry cleared. If a reload
                                // throws, the catch reports it and the entry keeps its values.
                                await LoadSatirlarAsync();
                                await EvrakUstBilgiKiilitlemeIslemleri();
                                await EkranSatirGirisiTemizle();
                                return;
                            }
                            // Any non-success status shows the raw response body as the error
                            // text.
                            var error = await response.Content.ReadAsStringAsync();
                            await DisplayAlert("Hata", "Sayim kaydedilemedi: " + error, "Tamam");
                            return;
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", "Bir hata oluştu: " + ex.Message, "Tamam");
        }
        finally
        {
            _eklemeYapiliyor = false;
            ButtonSatirEkle.IsEnabled = true;
        }
    }
        
    private async Task EkranSatirGirisiTemizle()
    {
        StokAramaBar.Text = "";
        StokImage.Source = "noproductmavi.png";
        StokKoduLabel.Text = string.Empty;
        StokAdiLabel.Text = string.Empty;
        StokAciklamaLabel.Text = string.Empty;
        FiyatLabel.Text = "0";
        AdresKoduEntry.Text = "";
        MiktarEntry.Text = "0";
        if (isBarkodOkuyucuKullaniyor)
        {
            StokAramaBar.Focus();
        }
    }
    /// <summary>
    /// Each time the page appears, the header lock is applied before the lines are loaded.
    /// Exceptions from either are shown as an alert, because in this async void override they would
    /// have no caller to reach.
    /// </summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        try
        {
            await EvrakUstBilgiKiilitlemeIslemleri();
            await LoadSatirlarAsync();
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", "Bir hata oluştu: " + ex.Message, "Tamam");
        }
    }
    /// <summary>
    /// Shows a fixed message only; no navigation takes place.
    /// </summary>
    private async void ShowSatirDetay()
    {
        await DisplayAlert("Detay", "Satır detayına gidecek.", "Tamam");
    }

    /// <summary>
    /// Reloads the lines and then re-applies the header lock, in the same order used after a save.
    /// </summary>
    private async void SilSatir(SayimModel satir)
    {  
        await LoadSatirlarAsync();
        await EvrakUstBilgiKiilitlemeIslemleri();
    }
    /// <summary>
    /// The AndroidStokMenu preference selects the picker: KATEGORI opens the category page and
    /// MIKTAR the page with quantities, while STOK, an unset preference or any other value opens
    /// the uncategorized page.
    /// </summary>
    private async void OnStokSecClicked(object sender, EventArgs e)
    {
        var sayimCetv = Microsoft.Maui.Storage.Preferences.Default.Get("AndroidStokMenu", "STOK");
        if (sayimCetv == "STOK")
        {
            StokSecKategorisizPageAc();
        }
        else if (sayimCetv == "KATEGORI")
        {
            StokSecKategoliPageAc();
        }
        else if (sayimCetv == "MIKTAR")
        {
            StokSecMiktarliPageAc();
        }
        else
        {
            StokSecKategorisizPageAc();
        }
    }
    private async void StokSecMiktarliPageAc()
    {
        string durum = "ACIK";
        string grup = "";
        string doviz = "TL";
        int tBirim = 1;
        // All three pickers are created with the same arguments: customer 0, TL currency, the
        // selected depot, unit type 1, SATIS, IRSALIYE, status ACIK and an empty group.
        var stokSecSayfasi = new StokSecMiktarliPage(_lisansNumarasi, _kullaniciAdi, _sirketAdi, "0", doviz, secilenDepoNo, tBirim, "SATIS", "IRSALIYE", durum, grup);
        // The selection handler fills the entry from the chosen stock, taking the price from the
        // picker formatted as N2 and the stock level unit as the main unit. It then loads the
        // stock's units and sets the quantity to 1.
        stokSecSayfasi.StokSecildi += async secilenStok =>
        {
            StokImage.Source = secilenStok.StokResmi;
            StokKoduLabel.Text = secilenStok.StokKodu;
            StokAdiLabel.Text = secilenStok.StokAdi;
            FiyatLabel.Text = secilenStok.Fiyat.ToString("N2");
            StokAnaBirimi.Text = secilenStok.StokSeviyesiBirimi;
            StokAciklamaLabel.Text = secilenStok.Aciklama;
            await LoadStokBirimleri(secilenStok.StokKodu);
            MiktarEntry.Text = "1";
            OnPropertyChanged(nameof(StokKoduLabel));
            OnPropertyChanged(nameof(StokAdiLabel));
            OnPropertyChanged(nameof(FiyatLabel));
        };
        await Navigation.PushAsync(stokSecSayfasi);
    }
    private async void StokSecKategorisizPageAc()
    {
        string durum = "ACIK";
        string grup = "";
        string doviz = "TL";
        int tBirim = 1;
        // Same setup and handler as the quantity picker, opening the uncategorized page instead.
        var stokSecSayfasi = new StokSecKategorisizPage(_lisansNumarasi, _kullaniciAdi, _sirketAdi, "0", doviz, secilenDepoNo, tBirim, "SATIS", "IRSALIYE", durum, grup);
        stokSecSayfasi.StokSecildi += async secilenStok =>
        {
            StokImage.Source = secilenStok.StokResmi;
            StokKoduLabel.Text = secilenStok.StokKodu;
            StokAdiLabel.Text = secilenStok.StokAdi;
            FiyatLabel.Text = secilenStok.Fiyat.ToString("N2");
            StokAnaBirimi.Text = secilenStok.StokSeviyesiBirimi;
            StokAciklamaLabel.Text = secilenStok.Aciklama;
            await LoadStokBirimleri(secilenStok.StokKodu);
            MiktarEntry.Text = "1";
            OnPropertyChanged(nameof(StokKoduLabel));
            OnPropertyChanged(nameof(StokAdiLabel));
            OnPropertyChanged(nameof(FiyatLabel));
        };
        await Navigation.PushAsync(stokSecSayfasi);
    }
    private async void StokSecKategoliPageAc()
    {
        string durum = "ACIK";
        string grup = "";
        string doviz = "TL";
        int tBirim = 1;
        // Same setup and handler again, opening the category page.
        var stokSecSayfasi = new StokSecPage(_lisansNumarasi, _kullaniciAdi, _sirketAdi, "0", doviz, secilenDepoNo, tBirim, "SATIS", "IRSALIYE", durum, grup);
        stokSecSayfasi.StokSecildi += async secilenStok =>
        {
            StokImage.Source = secilenStok.StokResmi;
            StokKoduLabel.Text = secilenStok.StokKodu;
            StokAdiLabel.Text = secilenStok.StokAdi;
            FiyatLabel.Text = secilenStok.Fiyat.ToString("N2");
            StokAnaBirimi.Text = secilenStok.StokSeviyesiBirimi;
            StokAciklamaLabel.Text = secilenStok.Aciklama;
            await LoadStokBirimleri(secilenStok.StokKodu);
            MiktarEntry.Text = "1";
            OnPropertyChanged(nameof(StokKoduLabel));
            OnPropertyChanged(nameof(StokAdiLabel));
            OnPropertyChanged(nameof(FiyatLabel));
        };
        await Navigation.PushAsync(stokSecSayfasi);
    }
    /// <summary>
    /// Looks up the barcode in the search bar and fills the entry from the returned stock. The
    /// price is fetched for the stock's level unit, the unit list is loaded, and the picker is set
    /// to the stock's own unit when the list contains it. isSearching keeps overlapping searches
    /// out and is cleared on both the empty-input return and the normal end. Setting
    /// isBarkodOkuyucuKullaniyor makes later clears refocus the search bar.
    /// </summary>
    private async void OnBarkodSearch(object sender, EventArgs e)
    {
        if (isSearching) return;

        isSearching = true;
        isBarkodOkuyucuKullaniyor = true;
        var barkod = StokAramaBar.Text;

        if (string.IsNullOrWhiteSpace(barkod))
        {
            await DisplayAlert("Hata", "Lütfen bir barkod giriniz.", "Tamam");
            isSearching = false;
            return;
        }

        var stok = await GetStokByBarkod(barkod);
        if (stok != null)
        {
            StokImage.Source = stok.KRESIM;
            StokKoduLabel.Text = stok.STOKKODU;
            StokAdiLabel.Text = stok.STOKADI;
            FiyatLabel.Text = (await GetPrice(stok.STOKKODU, stok.STOKSEVIYESIBIRIMI)).ToString("N2");
            StokAciklamaLabel.Text = stok.ACIKLAMA;
            StokAnaBirimi.Text = stok.STOKSEVIYESIBIRIMI;
            await LoadStokBirimleri(stok.STOKKODU);
            // If the loaded list has no unit whose code matches the stock's BIRIMKODU, or no list
            // is set, the current selection stays.
            BirimKoduPicker.SelectedItem = BirimKoduPicker.ItemsSource?.Cast<BirimModel>().FirstOrDefault(b => b.BirimKodu == stok.BIRIMKODU) ?? BirimKoduPicker.SelectedItem;

            // Barkoda göre miktar hesaplama
            if (barkod.StartsWith('2') && barkod.Length == 13)
            {
                // A 13-character barcode starting with 2 is read as a weighing label: the six
                // characters from index 7 are parsed and divided by 10000. For 2123456001500 this
                // takes 001500, and 1500 / 10000 = 0.15. The value is written in the current
                // culture, so EkleSatir's current-culture parse reads it back. Text that does not
                // parse falls to quantity 1.
                try
                {
                    // Barkodun 7 ile 13 karakter arasındaki kısmını al
                    string miktarStr = barkod.Substring(7, 6);

                    // InvariantCulture ile sayıya çevir
                    double miktar = double.Parse(miktarStr, System.Globalization.CultureInfo.InvariantCulture) / 10000.0;

                    // Miktarı arayüz elemanına ata
                    MiktarEntry.Text = miktar.ToString(System.Globalization.CultureInfo.CurrentCulture);
                }
                catch (FormatException ex)
                {
                    // Barkod formatında hata varsa, konsola yaz
                    Console.WriteLine("Barkod formatında hata: " + ex.Message);
                    MiktarEntry.Text = "1"; // Varsayılan miktar
                }
                catch (ArgumentOutOfRangeException ex)
                {
                    // Barkod uzunluğu beklenen aralıkta değilse
                    Console.WriteLine("Barkod uzunluğu beklenen aralıkta değil: " + ex.Message);
                    MiktarEntry.Text = "1"; // Geçersiz barkod uzunluğunda default değer
                }
                catch (Exception ex)
                {
                    // Diğer hatalar için genel bir hata yönetimi
                    Console.WriteLine("Bilinmeyen hata: " + ex.Message);
                    MiktarEntry.Text = "1"; // Diğer herhangi bir hata durumunda default değer
                }
            }
            else
            {
                MiktarEntry.Text = "1"; // Tartı barkodu değilse default değer
            }
        }
        else
        {
            // Reached when GetStokByBarkod returns null, which it does only after showing its own
            // alert.
            await DisplayAlert("Hata", "Barkod ile ürün bulunamadı.", "Tamam");
        }

        isSearching = false;
    }
    /// <summary>
    /// Queries the service by barcode with a 15-second timeout and returns the first stock in the
    /// JSON list. It returns null after an alert when the list is empty or null, the status fails,
    /// or any exception occurs. Blank text fields of the returned stock are replaced with empty
    /// strings, while a blank GUNCELLEYEN and a default GUNCELLEMEZAMANI are set to null.
    /// </summary>
    private async Task<SearchStokModelBarkod?> GetStokByBarkod(string barkod)
    {
        try
        {
            var handler = new HttpClientHandler();

            using (var client = new HttpClient(handler))
            {
                // Timeout değerini 15 saniye olarak ayarlıyoruz.
                client.Timeout = TimeSpan.FromSeconds(15);

                string url = $"{_apiUrl}/api/Stok/GetStokByBarkod?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&barkod={barkod}";

                // API'ye istek gönderme
                var response = await client.GetAsync(url);
                if (response.IsSuccessStatusCode)
                {
                    // Başarılı yanıt alındı
                    var responseData = await response.Content.ReadAsStringAsync();
                    var stoklar = JsonConvert.DeserializeObject<List<SearchStokModelBarkod>>(responseData);
                    if (stoklar != null && stoklar.Count > 0)
                    {
                        var stok = stoklar.First();
                        stok.KRESIM = string.IsNullOrWhiteSpace(stok.KRESIM) ? "" : stok.KRESIM;
                        stok.STOKKODU = string.IsNullOrWhiteSpace(stok.STOKKODU) ? "" : stok.STOKKODU;
                        stok.STOKADI = string.IsNullOrWhiteSpace(stok.STOKADI) ? "" : stok.STOKADI;
                        stok.ACIKLAMA = string.IsNullOrWhiteSpace(stok.ACIKLAMA) ? "" : stok.ACIKLAMA;
                        stok.STOKSEVIYESIBIRIMI = string.IsNullOrWhiteSpace(stok.STOKSEVIYESIBIRIMI) ? "" : stok.STOKSEVIYESIBIRIMI;

                        stok.OZELKOD1 = string.IsNullOrWhiteSpace(stok.OZELKOD1) ? "" : stok.OZELKOD1;
                        stok.OZELKOD2 = string.IsNullOrWhiteSpace(stok.OZELKOD2) ? "" : stok.OZELKOD2;
                        stok.OZELKOD3 = string.IsNullOrWhiteSpace(stok.OZELKOD3) ? "" : stok.OZELKOD3;
                        stok.OZELKOD4 = string.IsNullOrWhiteSpace(stok.OZELKOD4) ? "" : stok.OZELKOD4;
                        stok.OZELKOD5 = string.IsNullOrWhiteSpace(stok.OZELKOD5) ? "" : stok.OZELKOD5;
                        stok.OZELKOD6 = string.IsNullOrWhiteSpace(stok.OZELKOD6) ? "" : stok.OZELKOD6;
                        stok.OZELKOD7 = string.IsNullOrWhiteSpace(stok.OZELKOD7) ? "" : stok.OZELKOD7;
                        stok.OZELKOD8 = string.IsNullOrWhiteSpace(stok.OZELKOD8) ? "" : stok.OZELKOD8;
                        stok.OZELKOD9 = string.IsNullOrWhiteSpace(stok.OZELKOD9) ? "" : stok.OZELKOD9;
                        stok.OZELKOD10 = string.IsNullOrWhiteSpace(stok.OZELKOD10) ? "" : stok.OZELKOD10;
                        stok.KAYITEDEN = string.IsNullOrWhiteSpace(stok.KAYITEDEN) ? "" : stok.KAYITEDEN;
                        // The pattern applies only when GUNCELLEYEN holds a string; whitespace
                        // text becomes null here rather than empty.
                        if (stok.GUNCELLEYEN is string gunceller && string.IsNullOrWhiteSpace(gunceller))
                        {
                            stok.GUNCELLEYEN = null;
                        }

                        stok.KAYITZAMANI = stok.KAYITZAMANI;
                        // An update time of DateTime.MinValue from the payload is treated the same
                        // as a missing one.
                        if (stok.GUNCELLEMEZAMANI == null || stok.GUNCELLEMEZAMANI == default(DateTime))
                        {
                            stok.GUNCELLEMEZAMANI = null; // DateTime? formatında null olarak atama
                        }

                        stok.BIRIMADI = string.IsNullOrWhiteSpace(stok.BIRIMADI) ? "" : stok.BIRIMADI;
                        stok.BIRIMKODU = string.IsNullOrWhiteSpace(stok.BIRIMKODU) ? "" : stok.BIRIMKODU;
                        stok.ISKONTOKODU = string.IsNullOrWhiteSpace(stok.ISKONTOKODU) ? "" : stok.ISKONTOKODU;

                        return stok;
                    }
                    await DisplayAlert("Hata", "Barkod ile ürün bulunamadı.", "Tamam");
                    return null;
                }
                await DisplayAlert("Hata", "Stok bilgisi alınamadı.", "Tamam");
                return null;
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", "Bir hata oluştu: " + ex.Message, "Tamam");
            return null;
        }
    }

    /// <summary>
    /// Opens the camera scanner page. A barcode it reads is written into the search bar and run
    /// through OnBarkodSearch, the same path as a typed search, so weighing-label quantities and
    /// unit selection apply in the same way.
    /// </summary>
    private async void OnBarkodCameraClicked(object sender, EventArgs e)
    {
        var barkodOkumaPage = new BarkodOkumaPage();
        barkodOkumaPage.BarkodOkundu += (barkod) =>
        {
            StokAramaBar.Text = barkod;
            // OnBarkodSearch is async void, so this call returns at its first await. Its
            // isSearching flag still keeps a second read from starting a parallel lookup.
            OnBarkodSearch(this, EventArgs.Empty);
        };

        await Navigation.PushAsync(barkodOkumaPage);
    }
}
