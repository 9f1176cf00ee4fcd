/*
 * Handles the line-entry side of a depot transfer document: choosing a stock through a picker page
 * or by barcode, fetching its price or a campaign subtotal, saving a line to the server and
 * refreshing the document totals. Saving goes through KaydetDepoTransfer, which checks the print
 * count, the transferred and cancelled flags and the entry fields before posting, then reloads
 * lines and totals, locks the header and clears the entry area. LoadToplamlarAsync sets Aktarildi,
 * Iptal and YazdirmaSayisi, so the save checks act on whatever the last totals load left. The
 * picker pages and the barcode search fill the same entry controls and load the stock's units
 * before setting a quantity.
 */
using System;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using MideTra.Models;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using System.Text.Json;
using System.Collections.Generic;
using System.Threading.Tasks;
namespace MideTra.Pages
{
    public partial class DepoTransferPage : TabbedPage
    {
        /// <summary>
        /// Asks the campaign endpoint for the subtotal of one stock within this document and
        /// returns it as a double. Any outcome other than a numeric araToplam yields 0: a
        /// non-success status, a JSON null body, a missing key, or an exception after its alert.
        /// For example, a body of {"araToplam": 125.5} returns 125.5.
        /// </summary>
        private async Task<double> GetEvraktakiAraToplamDepoTransferAsync(
         string evrakSeri,
         string evrakSira,
         string tipi,
         string evrakTipi,
         string kampanyaKodu,
         string musteriKodu,
         string stokKodu)
        {
            // A timeout after the 15 seconds set below surfaces as an exception, so it reaches the
            // catch, shows an alert and falls through to the 0 result.
            try
            {
                // A fresh handler and client are made per call and disposed at the end of the
                // block, so nothing is shared with the page's _client.
                using (var handler = new HttpClientHandler())
                using (var client = new HttpClient(handler)) // Handler'ı kullanarak HttpClient oluşturma
                {
                    client.Timeout = TimeSpan.FromSeconds(15); // Timeout süresini 15 saniye olarak ayarla

                    // Tüm parametreleri içeren URL
                    var requestUrl = $"{_apiUrl}/api/Kampanya/GetEvraktakiAraToplamDepoTransfer?" +
                                     $"kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&evrakSeri={evrakSeri}&evrakSira={evrakSira}&tipi={tipi}&evrakTipi={evrakTipi}&kampanyaKodu={kampanyaKodu}&musteriKodu={musteriKodu}&stokKodu={stokKodu}";
                    // Only the three identity values are escaped; the document and stock values go
                    // into the query as given.
                    var response = await client.GetAsync(requestUrl);

                    if (response.IsSuccessStatusCode)
                    {
                        var jsonContent = await response.Content.ReadAsStringAsync();

                        // JSON verisini direkt Dictionary<string, object> olarak ayrıştırıyoruz
                        var jsonDictionary = System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, object>>(
                            jsonContent,
                            new JsonSerializerOptions { PropertyNameCaseInsensitive = true }
                        );

                        // Key lookup is case-sensitive here even though the serializer option is
                        // case-insensitive, because the option does not affect dictionary keys;
                        // the reply must spell the key exactly araToplam.
                        if (jsonDictionary != null && jsonDictionary.TryGetValue("araToplam", out var araToplamObj))
                        {
                            // araToplam değerine erişim çünkü decimal gibi büyük bir değer ilerleyen zamanlarda ex.numberHandling=lockNumbers hatasına sebep oluyordu.
                            if (araToplamObj is JsonElement jsonElement && jsonElement.TryGetDouble(out var araToplam))
                            {
                                // Deserializing into object values yields JsonElement items, so a
                                // JSON number is read through this branch.
                                return araToplam;
                            }
                            else if (araToplamObj is double rawValue)
                            {
                                return rawValue;
                            }
                            else if (araToplamObj is string valueString && double.TryParse(valueString, out var araToplam2))
                            {
                                return araToplam2;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Hata", $"Miktar verisi alınırken hata oluştu: {ex.Message}", "Tamam");
            }

            // Reached on every path that found no usable number, including after the error alert.
            return 0;
        }

        /// <summary>
        /// Posts one document line and, on success, refreshes the page. The checks run in order and
        /// each one stops the save with its own alert. Permission and print checks come before the
        /// busy flag is set. The later checks sit inside the try, so their early returns still pass
        /// through the finally that clears _eklemeYapiliyor and re-enables the add button.
        /// </summary>
        private async Task KaydetDepoTransfer(DepoTransferKaydetRequest request)
        {
            // The preference defaults to false when never stored, so a printed document
            // (YazdirmaSayisi above 0) shows the permission message unless DatDegistirme was saved
            // as true.
            if ((bool.Parse(Preferences.Default.Get<bool>("DatDegistirme", false).ToString()) == false) && YazdirmaSayisi > 0)
            {
                await DisplayAlert("Hata", "DepoTransfer Değiştirme Yetkiniz bulunmamaktadır. Yöneticiniz ile görüşünüz.", "Tamam");
                return;
            }
            // With the permission granted, a printed document is still refused here, so any
            // document with a print count above 0 is never saved by this method.
            if (YazdirmaSayisi > 0)
            {
                await Application.Current.MainPage.DisplayAlert("Hata", "Yazdırılan evrak değiştirilemez. Yöneticiniz ile görüşünüz.", "Tamam");
                return;
            }
            // Guards against a second tap while a save is still awaiting the server; the second
            // call returns silently.
            if (_eklemeYapiliyor)
                return;


            _eklemeYapiliyor = true;

            // Disabling the button also blocks repeat taps visually until the finally block
            // re-enables it.
            ButtonSatirEkle.IsEnabled = false;

            try
            {
                if (string.IsNullOrEmpty(request.StokKodu) == true)
                {
                    await DisplayAlert("Hata", "Stok Seçmelisiniz", "Tamam");
                    return;
                }
                // Only an exact zero is refused; negative quantities pass this check.
                if (request.Miktar == 0)
                {
                    await DisplayAlert("Hata", "Geçerli bir miktar girmelisiniz ve miktar 0 olamaz", "Tamam");
                    return;
                }
                if (string.IsNullOrEmpty(request.BirimKodu) == true)
                {
                    await DisplayAlert("Hata", "Birim Seçmelisiniz", "Tamam");
                    return;
                }

                // Aktarildi and Iptal hold the values from the most recent LoadToplamlarAsync, so
                // they are only as fresh as that call.
                if (Aktarildi)
                {
                    await DisplayAlert("Hata", "Bu Evrak Aktarılmış. İşlem Yapılamaz", "Tamam");
                    return;
                }

                if (Iptal)
                {
                    await DisplayAlert("Hata", "Bu Evrak İptal Edilmiş. İşlem Yapılamaz", "Tamam");
                    return;
                }

                // BaseAddress is set only once, because HttpClient refuses changes to it after the
                // first request; the relative path below resolves against it.
                if (_client.BaseAddress == null)
                {
                    _client.BaseAddress = new Uri(_apiUrl);
                }

                var content = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json");
                var response = await _client.PostAsync("api/DepoTransfer/EvrakKaydet", content);

                if (response.IsSuccessStatusCode)
                {
                    // API'den String olarak gelen değeri ayrıştırın
                    var jsonString = await response.Content.ReadAsStringAsync();
                    // Parsed loosely so that a reply without a Message field still shows the
                    // default success text.
                    var result = JsonConvert.DeserializeObject<dynamic>(jsonString);
                    string message = result?.Message ?? "DepoTransfer başarıyla kaydedildi.";
                    string keyFieldValue = result?.KeyFieldValue ?? string.Empty;
                    await DisplayAlert("Başarılı", message, "Tamam");
                    // Order matters: lines first, then totals, which refresh the print count and
                    // status flags, then header locking based on that state, and finally clearing
                    // the entry fields for the next line.
                    await LoadSatirlarAsync();
                    await LoadToplamlarAsync();
                    await EvrakUstBilgiKiilitlemeIslemleri();
                    await EkranSatirGirisiTemizle();

                }

                else
                {
                    // The raw response body is shown to the user as the failure reason.
                    var errorContent = await response.Content.ReadAsStringAsync();
                    await DisplayAlert("Hata", $"DepoTransfer kaydedilemedi: {errorContent}", "Tamam");
                }


            }
            catch (Exception ex)
            {
                // Network and parsing errors end here; the finally still releases the busy flag.
                await DisplayAlert("Hata", $"Bir hata oluştu: {ex.Message}", "Tamam");
            }
            finally
            {
                // İŞLEM BİTTİ

                _eklemeYapiliyor = false;
                // Runs on every exit from the try, including the validation returns.
                ButtonSatirEkle.IsEnabled = true;
            }
        }
        /// <summary>
        /// Resets the stock entry area to its empty state after a saved line. The body has no
        /// awaits, so it completes synchronously.
        /// </summary>
        private async Task EkranSatirGirisiTemizle()
        {
            StokAramaBar.Text = "";
            StokImage.Source = "noproductmavi.png";
            StokKoduLabel.Text = string.Empty;
            StokAdiLabel.Text = string.Empty;
            StokAciklamaLabel.Text = string.Empty;
            FiyatLabel.Text = "0";
            KdvEntry.Text = "0";
            MiktarEntry.Text = "0";

            // When the last stock came from a barcode scan, focus returns to the search bar so the
            // next scan types straight into it.
            if (isBarkodOkuyucuKullaniyor)
            {
                StokAramaBar.Focus();
            }



        }

        /// <summary>
        /// Fetches the document master record and copies its totals, status flags and header values
        /// into the page's properties. A null body or a non-success status resets every one of them
        /// to the same defaults: zero totals, not transferred, not cancelled, print count 0,
        /// today's dates, depot and special code "0", currency TL and payment type ACIK. An
        /// exception only shows an alert and leaves the previous values in place.
        /// </summary>
        private async Task LoadToplamlarAsync()
        {
            try
            {
                using (var handler = new HttpClientHandler())
                using (var client = new HttpClient(handler)) // Handler'ı kullanarak HttpClient oluşturma
                {
                    client.Timeout = TimeSpan.FromSeconds(15); // Timeout süresini 15 saniye olarak ayarla

                    // Document series, number and customer come straight from the on-screen
                    // controls, so this must run after those controls hold the current document.
                    var response = await client.GetAsync($"{_apiUrl}/api/DepoTransfer/GetEvrakMaster?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&evrakSeri={EvrakSeriEntry.Text}&evrakSira={EvrakSiraEntry.Text}&musteriKodu={MusteriKoduLabel.Text}&alisSatisTipi={_alisSatisTipi}&evrakTipi={_evrakTipi}&normalIade={_normalIade}");
                    if (response.IsSuccessStatusCode)
                    {
                        var json = await response.Content.ReadAsStringAsync();
                        var toplamlar = JsonConvert.DeserializeObject<DepoTransferMasterModel>(json);

                        // Each missing field falls back individually, so a partial record mixes
                        // server values with the same defaults used below.
                        if (toplamlar != null)
                        {
                            // Verileri etiketlere aktar
                            IskontosuzAraToplam = toplamlar.IskontosuzAraToplam ?? 0;
                            AraToplam = toplamlar.AraToplam ?? 0;
                            IskontoToplami = toplamlar.UrunIskontosuToplami ?? 0;
                            KDVToplami = toplamlar.KDVTutari ?? 0;
                            GenelToplam = toplamlar.GenelToplam ?? 0;

                            // These three values gate KaydetDepoTransfer; a stale or defaulted
                            // value here changes whether the next save is allowed.
                            Aktarildi = toplamlar.Aktarildi ?? false;
                            Iptal = toplamlar.Iptal ?? false;
                            YazdirmaSayisi = toplamlar.YazdirmaSayisi ?? 0;
                            EvrakUstBilgiTarihi = toplamlar.Tarih ?? DateTime.Today;
                            EvrakUstBilgiTeslimTarihi = toplamlar.TeslimTarihi ?? DateTime.Today;
                            EvrakUstBilgiOdemeTarihi = toplamlar.OdemeTarihi ?? DateTime.Today;
                            EvrakUstBilgiDepoKodu = toplamlar.DepoKodu ?? "0";
                            EvrakUstBilgiDovizKodu = toplamlar.DovizKodu ?? "TL";
                            EvrakUstBilgiOdemeTipi = toplamlar.OdemeTipi ?? "ACIK";
                            EvrakUstBilgiOzelKodu = toplamlar.OzelKod ?? "0";

                        }
                        else
                        {
                            IskontosuzAraToplam = 0;
                            AraToplam = 0;
                            IskontoToplami = 0;
                            KDVToplami = 0;
                            GenelToplam = 0;

                            Aktarildi = false;
                            Iptal = false;
                            YazdirmaSayisi = 0;
                            EvrakUstBilgiTarihi = DateTime.Today;
                            EvrakUstBilgiTeslimTarihi = DateTime.Today;
                            EvrakUstBilgiOdemeTarihi = DateTime.Today;
                            EvrakUstBilgiDepoKodu = "0";
                            EvrakUstBilgiDovizKodu = "TL";
                            EvrakUstBilgiOdemeTipi = "ACIK";
                            EvrakUstBilgiOzelKodu = "0";
                        }

                    }
                    else
                    {
                        // Same defaults as the null-record branch, so a server error makes the
                        // document look new, unprinted and editable.
                        IskontosuzAraToplam = 0;
                        AraToplam = 0;
                        IskontoToplami = 0;
                        KDVToplami = 0;
                        GenelToplam = 0;
                        Aktarildi = false;
                        Iptal = false;
                        YazdirmaSayisi = 0;
                        EvrakUstBilgiTarihi = DateTime.Today;
                        EvrakUstBilgiTeslimTarihi = DateTime.Today;
                        EvrakUstBilgiOdemeTarihi = DateTime.Today;
                        EvrakUstBilgiDepoKodu = "0";
                        EvrakUstBilgiDovizKodu = "TL";
                        EvrakUstBilgiOdemeTipi = "ACIK";
                        EvrakUstBilgiOzelKodu = "0";
                    }
                }
            }
            catch (Exception ex)
            {
                // Fields keep whatever they held before this call.
                await DisplayAlert("Hata", $"Bir hata oluştu: {ex.Message}", "Tamam");
            }
        }

        private async void ShowSatirDetay()
        {
            // Burada detayları göstermek için bir DisplayAlert veya yeni bir sayfa kullanabilirsiniz
            DisplayAlert("Detay", "Satır detayına gidecek.", "Tamam");
        }

        private async void SilSatir(StokSatirModel satir)
        {
            await LoadSatirlarAsync();
            await LoadToplamlarAsync();
            await EvrakUstBilgiKiilitlemeIslemleri();
        }



        /// <summary>
        /// The stored AndroidStokMenu preference picks which stock picker opens: STOK, KATEGORI or
        /// MIKTAR. It defaults to STOK, and any unrecognised value also opens the picker without
        /// categories.
        /// </summary>
        private async void OnStokSecClicked(object sender, EventArgs e)
        {
            string andoridmenu = Preferences.Default.Get("AndroidStokMenu", "STOK");
            if (andoridmenu == "STOK")
            {
                StokSecKategorisizPageAc();
            }
            else if (andoridmenu == "KATEGORI")
            {
                StokSecKategoriliPageAc();
            }
            else if (andoridmenu == "MIKTAR")
            {

                StokSecMiktarliPageAc();
            }
            else
            {
                StokSecKategorisizPageAc();
            }
        }
        /// <summary>
        /// Opens the quantity picker page. The currency is the picked one, or TL when nothing is
        /// picked.
        /// </summary>
        private async void StokSecMiktarliPageAc()
        {
            string _depoKoduFiltre = "";
            string _dovizkodu = "TL";
            if (DovizTipiPicker.SelectedItem != null)
            {
                _dovizkodu = DovizTipiPicker.SelectedItem.ToString();


            }

            int _secimPopupUrunTipi = 0;

            if (_alisSatisTipi == "SATIS")
            {
                _secimPopupUrunTipi = 1;
            }
            _secimPopupUrunTipi = 1;


            var stokSecPage = new StokSecMiktarliPage(
               _lisansNumarasi,
               _kullaniciAdi,
               _sirketAdi,
               _musteriKodu,
               _dovizkodu,
               secilenDepoNo,
               _secimPopupUrunTipi,
               _alisSatisTipi,
               _evrakTipi,
               "ACIK",
               _depoKoduFiltre
            );

            // The handler is attached before the page is pushed, so a selection made on the picker
            // fills the entry controls. Units are loaded before the quantity is reset to 1, which
            // lets the unit picker hold the new stock's units by the time a quantity is shown.
            stokSecPage.StokSecildi += async (secilenStok) =>
            {
                // Bu kod, StokSecildi eventi tetiklendiğinde çalışacak

                StokImage.Source = secilenStok.StokResmi;
                StokKoduLabel.Text = secilenStok.StokKodu;
                StokAdiLabel.Text = secilenStok.StokAdi;
                // The N2 format uses the device culture, the same culture that formats the other
                // entry fields.
                FiyatLabel.Text = secilenStok.Fiyat.ToString("N2");   // Format by 1.000,00
                StokAnaBirimi.Text = secilenStok.StokSeviyesiBirimi;
                KdvEntry.Text = secilenStok.KdvOrani.ToString();
                StokAciklamaLabel.Text = secilenStok.Aciklama;
                await LoadStokBirimleri(secilenStok.StokKodu);
                MiktarEntry.Text = "1";

                OnPropertyChanged(nameof(StokKoduLabel));
                OnPropertyChanged(nameof(StokAdiLabel));
                OnPropertyChanged(nameof(FiyatLabel));
                OnPropertyChanged(nameof(KdvEntry));
            };

            // Selection reaches this page only through the StokSecildi handler above; the push
            // itself returns once the picker is shown.
            await Navigation.PushAsync(stokSecPage);
        }
        /// <summary>
        /// Opens the category picker page with the same inputs and the same selection handler as
        /// the quantity picker.
        /// </summary>
        private async void StokSecKategoriliPageAc()
        {
            string _depoKoduFiltre = "";
            string _dovizkodu = "TL";
            if (DovizTipiPicker.SelectedItem != null)
            {
                _dovizkodu = DovizTipiPicker.SelectedItem.ToString();


            }


            int _secimPopupUrunTipi = 0;

            if (_alisSatisTipi == "SATIS")
            {
                _secimPopupUrunTipi = 1;
            }
            _secimPopupUrunTipi = 1;

            // This constructor receives "ACIK" and the empty filter in the same positions as the
            // quantity picker's constructor.
            var stokSecPage = new StokSecPage(
               _lisansNumarasi,
               _kullaniciAdi,
               _sirketAdi,
               _musteriKodu,
               _dovizkodu,
               secilenDepoNo,
               _secimPopupUrunTipi,
               _alisSatisTipi,
               _evrakTipi,
               "ACIK",
               _depoKoduFiltre
            );

            // Fills the entry controls exactly as the quantity picker's handler does.
            stokSecPage.StokSecildi += async (secilenStok) =>
            {
                // Bu kod, StokSecildi eventi tetiklendiğinde çalışacak

                StokImage.Source = secilenStok.StokResmi;
                StokKoduLabel.Text = secilenStok.StokKodu;
                StokAdiLabel.Text = secilenStok.StokAdi;
                FiyatLabel.Text = secilenStok.Fiyat.ToString("N2");   // Format by 1.000,00
                StokAnaBirimi.Text = secilenStok.StokSeviyesiBirimi;
                KdvEntry.Text = secilenStok.KdvOrani.ToString();
                StokAciklamaLabel.Text = secilenStok.Aciklama;
                await LoadStokBirimleri(secilenStok.StokKodu);
                MiktarEntry.Text = "1";

                OnPropertyChanged(nameof(StokKoduLabel));
                OnPropertyChanged(nameof(StokAdiLabel));
                OnPropertyChanged(nameof(FiyatLabel));
                OnPropertyChanged(nameof(KdvEntry));
            };

            await Navigation.PushAsync(stokSecPage);
        }
        /// <summary>
        /// Opens the picker without categories, the default choice. Its last two arguments differ
        /// from the other pickers: "ACIK" is passed as the depot filter and an empty category
        /// filter follows it.
        /// </summary>
        private async void StokSecKategorisizPageAc()
        {

            string _depoKoduFiltre = "ACIK";
            string _kategoriFiltre = "";
            string _dovizkodu = "TL";
            if (DovizTipiPicker.SelectedItem != null)
            {
                _dovizkodu = DovizTipiPicker.SelectedItem.ToString();


            }


            // The product type passed is 1 for sales documents (SATIS) and 0 otherwise.
            int _secimPopupUrunTipi = 0;

            if (_alisSatisTipi == "SATIS")
            {
                _secimPopupUrunTipi = 1;
            }

            var stokSecPage = new StokSecKategorisizPage(
               _lisansNumarasi,
               _kullaniciAdi,
               _sirketAdi,
               _musteriKodu,
               _dovizkodu,
               secilenDepoNo,
               _secimPopupUrunTipi,
               _alisSatisTipi,
               _evrakTipi,
               _depoKoduFiltre,
               _kategoriFiltre

            );

            // Same handler body as the other pickers, so every picker leaves the entry area in the
            // same state.
            stokSecPage.StokSecildi += async (secilenStok) =>
            {
                // Bu kod, StokSecildi eventi tetiklendiğinde çalışacak

                StokImage.Source = secilenStok.StokResmi;
                StokKoduLabel.Text = secilenStok.StokKodu;
                StokAdiLabel.Text = secilenStok.StokAdi;
                FiyatLabel.Text = secilenStok.Fiyat.ToString("N2");   // Format by 1.000,00
                StokAnaBirimi.Text = secilenStok.StokSeviyesiBirimi;
                KdvEntry.Text = secilenStok.KdvOrani.ToString();
                StokAciklamaLabel.Text = secilenStok.Aciklama;
                await LoadStokBirimleri(secilenStok.StokKodu);
                MiktarEntry.Text = "1";

                OnPropertyChanged(nameof(StokKoduLabel));
                OnPropertyChanged(nameof(StokAdiLabel));
                OnPropertyChanged(nameof(FiyatLabel));
                OnPropertyChanged(nameof(KdvEntry));
            };

            await Navigation.PushAsync(stokSecPage);
        }

        /// <summary>
        /// Looks up the typed or scanned barcode and fills the entry controls from the stock it
        /// finds. isSearching drops repeat triggers while a lookup is running. The flag is also
        /// reset on the empty-input return and at the end.
        /// </summary>
        private async void OnBarkodSearch(object sender, EventArgs e)
        {
            if (isSearching)
            {
                return;
            }
            isSearching = true;

            // Set before the lookup so that clearing the entry after a save puts focus back on the
            // search bar.
            isBarkodOkuyucuKullaniyor = true;
            string barkod = StokAramaBar.Text;

            if (string.IsNullOrWhiteSpace(barkod))
            {
                await DisplayAlert("Hata", "Lütfen bir barkod giriniz.", "Tamam");
                isSearching = false;

                return;
            }

            // A null result means no stock matched and only produces the alert at the end.
            var urun = await GetStokByBarkod(barkod);

            if (urun != null)
            {
                StokImage.Source = urun.KRESIM;
                StokKoduLabel.Text = urun.STOKKODU;
                StokAdiLabel.Text = urun.STOKADI;
                // The price is requested with the stock-level unit of the product.
                FiyatLabel.Text = (await GetPrice(urun.STOKKODU, urun.STOKSEVIYESIBIRIMI)).ToString("N2");
                KdvEntry.Text = urun.SATISKDV.ToString();
                StokAciklamaLabel.Text = urun.ACIKLAMA;
                StokAnaBirimi.Text = urun.STOKSEVIYESIBIRIMI;
                // Units must be loaded first, because the next line looks for the barcode's unit
                // among them.
                await LoadStokBirimleri(urun.STOKKODU);
                // Picks the unit whose code matches the barcode's unit. If no unit matches or the
                // list is empty, the current selection is kept.
                BirimKoduPicker.SelectedItem = BirimKoduPicker.ItemsSource?.Cast<BirimModel>().FirstOrDefault(b => b.BirimKodu == urun.BIRIMKODU) ?? BirimKoduPicker.SelectedItem;

                // A 13-digit barcode starting with 2 is read as carrying a quantity. The last six
                // characters are divided by 10000. For example, 2000001012500 gives "012500",
                // which is 12500, and 12500 / 10000 = 1.25.
                if (barkod.StartsWith('2') && barkod.Length == 13)
                {
                    try
                    {
                        var miktarInt = double.Parse(barkod.Substring(7, 6), System.Globalization.CultureInfo.InvariantCulture);

                        // The quantity is written with the device culture, the same culture that
                        // reads the entry back, e.g. "1,25" on a Turkish device.
                        var miktarVirgullu = miktarInt / 10000.0;

                        // İlgili Entry'ye yazdır
                        MiktarEntry.Text = miktarVirgullu.ToString();
                    }
                    catch (FormatException ex)
                    {
                        // Non-digit characters in the quantity part end here, and the quantity
                        // falls back to 1.
                        Console.WriteLine("Barkod formatında hata: " + ex.Message);
                        MiktarEntry.Text = "1";
                    }
                    catch (ArgumentOutOfRangeException ex)
                    {
                        Console.WriteLine("Barkod uzunluğu beklenen aralıkta değil: " + ex.Message);
                        // The length check above makes this range case unlikely; it still falls
                        // back to quantity 1.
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
                    // Any other barcode sets a quantity of 1.
                    MiktarEntry.Text = "1";
                }
            }
            else
            {
                await DisplayAlert("Hata", "Barkod ile ürün bulunamadı.", "Tamam");
            }


            // Reached after both the found and not-found paths, so the next barcode can be
            // searched.
            isSearching = false;
        }

        /// <summary>
        /// The price of a stock found by barcode, asked as the stock picker of this page asks it
        /// (this transfer's currency and depot, open payment, no special code); 0 when none.
        /// </summary>
        private async Task<double> GetPrice(string stokKodu, string birimKodu)
        {
            // Returns 0 on a non-success status or an unparsable body, and also after the alert
            // when the request throws, including a timeout.
            try
            {
                // The using declaration disposes the client when the method returns.
                using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };
                // Sales documents send alisSatisTipi as 1 and other documents send 0. Currency
                // falls back to TL when none is picked.
                var response = await client.GetAsync($"{_apiUrl}/api/Stok/GetPrice?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&stokKodu={stokKodu}&birimKodu={birimKodu}" +
                    $"&dovizTipi={DovizTipiPicker.SelectedItem ?? "TL"}&musteriKodu={_musteriKodu}&ozelKod=&odemeTipi=ACIK&alisSatisTipi={(_alisSatisTipi == "SATIS" ? 1 : 0)}&depoKodu={secilenDepoNo}");
                // The body's dot is turned into a comma and then parsed with a comma as the
                // decimal separator, so "12.50" becomes "12,50" and gives 12.5 on any device
                // culture. The Float style has no thousands separators, so a body such as
                // "1,234.5" fails to parse and yields 0.
                return response.IsSuccessStatusCode && double.TryParse((await response.Content.ReadAsStringAsync()).Replace(".", ","), System.Globalization.NumberStyles.Float, new System.Globalization.NumberFormatInfo { NumberDecimalSeparator = "," }, out var fiyat) ? fiyat : 0;
            }
            catch (Exception ex)
            {
                await DisplayAlert("Hata", "Fiyat bilgisi alınamadı: " + ex.Message, "Tamam");
                return 0;
            }
        }
    }
}
