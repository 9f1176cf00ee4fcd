/*
 * Loads and refreshes what an order screen shows: document series and number, the pickers, the
 * customer's defaults and the order lines. It also loads stock units, prices and scanned items.
 * Reads go through SiparisGetAsync with the Kimlik query. The results land in the pickers and in
 * the DepoListesi, BirimListesi and EyuklenenSatirlar collections that the UI binds to. The text
 * handlers chain the loads: a new series fetches the next number, and a new number reloads the
 * lines, totals, header lock and campaigns. Row buttons and the barcode search reuse the same
 * loaders and fill the entry fields for the next line.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.Text.Json;
using MideTra.Models;

namespace MideTra.Pages;

// Order page members that the other pieces and the hand-written UI call, on the order endpoints
// (api/Siparis/...).
public partial class SiparisPage : TabbedPage
{
    /// <summary>
    /// New order: series and number first (the line and total loaders read them back), then the
    /// pickers, lines and totals; the header lock and the user's rights run last. Campaigns follow
    /// the number (EvrakSiraEntry_TextChanged).
    /// </summary>
    private async Task InitializeSiparisPage()
    {
        try
        {
            // LoadEvrakSiraNo asks for the number of whatever series text is set here, including
            // the "SIP-" fallback when the series request fails.
            await LoadEvrakSeri();
            await LoadEvrakSiraNo();
            // The lists are loaded before LoadMusteriOzelKodu and LoadMusteriDovizTuru, so the
            // customer's values are chosen from pickers that are already filled.
            await LoadOzelKodlar();
            await LoadOdemeTipleri();
            await LoadDovizTipleri();
            await LoadDepolarAsync();
            await LoadMusteriOzelKodu();
            await LoadMusteriDovizTuru();
            await LoadMusteriBakiye();
            await LoadSatirlarAsync();
            await LoadToplamlarAsync();
            await GetLocationAsync();
            await EvrakUstBilgiKilitlemeIslemleri();
            await KullaniciSatirYetkileri();
            // The customer's average term is added to the payment date picker's current date, e.g.
            // 1 March with OrtalamaVade 30 gives 31 March.
            OdemeTarihiPicker.Date = OdemeTarihiPicker.Date.Value.AddDays(_musteriDetay.OrtalamaVade);
            // With a single currency, that currency is selected, whatever LoadMusteriDovizTuru set
            // before.
            if (DovizTipiPicker.Items.Count == 1)
            {
                DovizTipiPicker.SelectedIndex = 0;
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", $"Veriler yüklenirken bir hata oluştu: {ex.Message}", "Tamam");
        }
    }

    /// <summary>
    /// Saved order: the same sequence without series and number; the caller then writes the
    /// saved header and calls SetPickerValues.
    /// </summary>
    private async Task InitializeSiparisPageEskiEvrak()
    {
        try
        {
            await LoadOzelKodlar();
            // The variant without preselection is used so that SetPickerValues can pick the saved
            // payment type.
            await LoadOdemeTipleriEskiEvrak();
            await LoadDovizTipleri();
            await LoadDepolarAsync();
            await LoadMusteriOzelKodu();
            await LoadMusteriDovizTuru();
            await LoadMusteriBakiye();
            await LoadSatirlarAsync();
            await LoadToplamlarAsync();
            await GetLocationAsync();
            await EvrakUstBilgiKilitlemeIslemleri();
            await KullaniciSatirYetkileri();
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", $"Veriler yüklenirken bir hata oluştu: {ex.Message}", "Tamam");
        }
    }

    /// <summary>
    /// Preselects the saved order's warehouse, payment type, currency and special code and locks
    /// all but the payment type. A value missing from a list leaves that picker as it is.
    /// </summary>
    private void SetPickerValues(SiparisMasterModel SiparisMasterModel)
    {
        // The saved warehouse code is compared with the integer-text codes that LoadDepolarAsync
        // stores, e.g. "3".
        if (DepoPicker != null && DepoListesi.Count > 0)
        {
            var selectedItemDepo = DepoListesi.FirstOrDefault(d => d.DepoKodu == SiparisMasterModel.DepoKodu);
            if (selectedItemDepo != null)
            {
                DepoPicker.SelectedItem = selectedItemDepo;
                DepoPicker.IsEnabled = false;
            }
        }
        if (OdemeTipiPicker != null && OdemeTipiPicker.Items.Count > 0)
        {
            // The pickers hold plain strings, so the saved text is looked up by its position in
            // Items.
            int index = OdemeTipiPicker.Items.IndexOf(SiparisMasterModel.OdemeTipi);
            if (index >= 0)
            {
                OdemeTipiPicker.SelectedIndex = index;
            }
        }
        if (DovizTipiPicker != null && DovizTipiPicker.Items.Count > 0)
        {
            int index = DovizTipiPicker.Items.IndexOf(SiparisMasterModel.DovizTipi);
            if (index >= 0)
            {
                DovizTipiPicker.SelectedIndex = index;
                DovizTipiPicker.IsEnabled = false;
            }
        }
        if (OzelKodPicker != null && OzelKodPicker.Items.Count > 0)
        {
            int index = OzelKodPicker.Items.IndexOf(SiparisMasterModel.OzelKod);
            if (index >= 0)
            {
                OzelKodPicker.SelectedIndex = index;
                OzelKodPicker.IsEnabled = false;
            }
        }
    }

    /// <summary>
    /// Enables price, VAT and discount entry by the user's rights (missing preference = no right).
    /// </summary>
    private async Task KullaniciSatirYetkileri()
    {
        // The keys are the property names FiyataMudahale and IskontoMudahale; VAT entry follows
        // the price right, not a separate one.
        YetkiFiyataMudahale = Preferences.Default.Get(nameof(SistemAyarlariModel.FiyataMudahale), false);
        YetkiIskontoMudahale = Preferences.Default.Get(nameof(SistemAyarlariModel.IskontoMudahale), false);
        KdvEntry.IsEnabled = YetkiFiyataMudahale;
        FiyatLabel.IsEnabled = YetkiFiyataMudahale;
        Iskonto1.IsEnabled = YetkiIskontoMudahale;
        Iskonto2.IsEnabled = YetkiIskontoMudahale;
        Iskonto3.IsEnabled = YetkiIskontoMudahale;
        Iskonto4.IsEnabled = YetkiIskontoMudahale;
    }

    /// <summary>GET with the page's 15-second timeout; null when the call fails or is refused.</summary>
    private async Task<string> SiparisGetAsync(string yolVeSorgu)
    {
        // Each call builds and disposes its own client and joins _apiUrl and the path with a
        // slash. A non-success status gives null, while timeouts and network errors are thrown to
        // the caller's catch.
        using var client = new HttpClient(new HttpClientHandler()) { Timeout = TimeSpan.FromSeconds(15) };
        var response = await client.GetAsync($"{_apiUrl}/{yolVeSorgu}");
        return response.IsSuccessStatusCode ? await response.Content.ReadAsStringAsync() : null;
    }

    private string Kimlik => $"kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}";

    /// <summary>The order's lines as stored on the server for the series and number shown.</summary>
    private async Task LoadSatirlarAsync()
    {
        // Any failure, parse errors included, is swallowed and leaves the displayed lines as they
        // were; a null response does the same.
        try
        {
            // Lines are keyed by the series and number fields, the customer code label, and the
            // page's buy/sell and document types, so changing either field shows another order's
            // lines.
            var json = await SiparisGetAsync($"api/Siparis/GetEvrakDetay?{Kimlik}&evrakSeri={EvrakSeriEntry.Text}&evrakSira={EvrakSiraEntry.Text}&musteriKodu={MusteriKoduLabel.Text}&alisSatisTipi={_alisSatisTipi}&evrakTipi={_evrakTipi}");
            if (json == null) return;
            // Newtonsoft.Json is used here, and by default it matches property names
            // case-insensitively.
            var satirlar = Newtonsoft.Json.JsonConvert.DeserializeObject<List<SiparisDetayModel>>(json) ?? new List<SiparisDetayModel>();
            // The bound collection is cleared and refilled on the main thread so the list updates
            // from the UI thread.
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                EyuklenenSatirlar.Clear();
                foreach (var item in satirlar)
                {
                    EyuklenenSatirlar.Add(item);
                }
            });
        }
        catch (Exception)
        {
        }
    }

    private async Task LoadEvrakSeri()
    {
        try
        {
            var json = await SiparisGetAsync($"api/Siparis/GetSonEvrakSeri?{Kimlik}");
            if (json == null) throw new Exception("Evrak Serisi alınamadı.");
            // The reply must be a JSON array whose first object has a string SONUC; an empty array
            // or any other shape throws and takes the fallback below.
            EvrakSeriEntry.Text = JsonDocument.Parse(json).RootElement[0].GetProperty("SONUC").GetString();
        }
        catch (Exception ex)
        {
            // The fallback series is built from the user name, e.g. user "u1" gives "SIP-u1",
            // before the alert is shown.
            EvrakSeriEntry.Text = "SIP-" + _kullaniciAdi;
            await DisplayAlert("Hata", "Evrak Serisi yüklenemedi: " + ex.Message, "Tamam");
        }
    }

    private async Task LoadEvrakSiraNo()
    {
        try
        {
            var json = await SiparisGetAsync($"api/Siparis/GetSonEvrakSira?{Kimlik}&evrakSeri={EvrakSeriEntry.Text}");
            if (json == null) throw new Exception("Evrak Sıra No alınamadı.");
            // The next number is the last one plus one, e.g. SONUC 41 gives "42"; on failure the
            // field keeps its earlier text.
            EvrakSiraEntry.Text = (JsonDocument.Parse(json).RootElement[0].GetProperty("SONUC").GetInt64() + 1).ToString();
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", "Evrak Sıra No yüklenemedi: " + ex.Message, "Tamam");
        }
    }

    private async Task LoadOdemeTipleri()
    {
        // New orders preselect the first payment type after the shared load.
        await LoadOdemeTipleriEskiEvrak();
        if (OdemeTipiPicker.Items.Count > 0)
        {
            OdemeTipiPicker.SelectedIndex = 0;
        }
    }

    private async Task LoadOdemeTipleriEskiEvrak()
    {
        try
        {
            // A failed call leaves the picker's previous items in place without an alert.
            var json = await SiparisGetAsync($"api/Tahsilat/GetOdemeTipleri?{Kimlik}");
            if (json != null)
                OdemeTipiPicker.ItemsSource = JsonSerializer.Deserialize<List<OdemeTipiModel>>(json).Select(o => o.ADI).ToList();
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", "Ödeme Tipleri yüklenemedi: " + ex.Message, "Tamam");
        }
    }

    private async Task LoadOzelKodlar()
    {
        try
        {
            var json = await SiparisGetAsync($"api/OzelKod/GetOzelKodlar?{Kimlik}");
            if (json != null)
                OzelKodPicker.ItemsSource = JsonSerializer.Deserialize<List<OzelKodModel>>(json).Select(o => o.KOD).ToList();
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", "Özel Kodlar yüklenemedi: " + ex.Message, "Tamam");
        }
    }

    private async Task LoadDovizTipleri()
    {
        try
        {
            var json = await SiparisGetAsync($"api/Tahsilat/GetDovizTipleri?{Kimlik}");
            if (json != null)
                DovizTipiPicker.ItemsSource = JsonSerializer.Deserialize<List<DovizTipiModel>>(json).Select(d => d.ADI).ToList();
            // A single currency is selected right away, so the user does not have to pick it.
            if (DovizTipiPicker.Items.Count == 1)
            {
                DovizTipiPicker.SelectedIndex = 0;
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", "Döviz Tipleri yüklenemedi: " + ex.Message, "Tamam");
        }
    }

    /// <summary>
    /// These three run synchronously from the customer record given to the page, so they make no
    /// network call.
    /// </summary>
    private async Task LoadMusteriOzelKodu()
    {
        OzelKodPicker.SelectedItem = _musteriDetay.OzelKodu;
    }

    private async Task LoadMusteriDovizTuru()
    {
        DovizTipiPicker.SelectedItem = _musteriDetay.DovizTuru;
    }

    private async Task LoadMusteriBakiye()
    {
        BakiyeLabel.Text = $"Bakiye: {_musteriDetay.BAKIYE:N2} TL";
    }

    /// <summary>
    /// Warehouses the user may issue from; the order warehouse from login (else the issuing one)
    /// is preselected, and the picker is locked when it is the only one.
    /// </summary>
    private async Task LoadDepolarAsync()
    {
        try
        {
            // A failed call shows an alert and keeps the current warehouse list and selection.
            var json = await SiparisGetAsync($"api/Depo/GetDepolarKaynak?{Kimlik}");
            if (json == null)
            {
                await DisplayAlert("Hata", "Depolar yüklenemedi", "Tamam");
                return;
            }
            DepoListesi ??= new ObservableCollection<DepoModel>();
            DepoListesi.Clear();
            foreach (var depo in JsonSerializer.Deserialize<List<DepoModel>>(json))
            {
                // Codes are normalized to integer text, e.g. "007" becomes "7" and a non-numeric
                // code becomes "0". The comparison below and the int.Parse in
                // DepoPicker_SelectedIndexChanged therefore see one form.
                depo.DepoKodu = int.TryParse(depo.DepoKodu, out int kodInt) ? kodInt.ToString() : "0";
                DepoListesi.Add(depo);
            }
            // The default warehouse is PlasiyerSiparisDepo, else PlasiyerCikisDepo, else "0".
            var varsayilan = Preferences.Default.Get("PlasiyerSiparisDepo", Preferences.Default.Get("PlasiyerCikisDepo", "0"));
            if (int.TryParse(varsayilan, out int secilenDepoKodu))
            {
                var selectedDepo = DepoListesi.FirstOrDefault(d => d.DepoKodu == secilenDepoKodu.ToString());
                if (selectedDepo != null)
                {
                    DepoPicker.SelectedItem = selectedDepo;
                    // A single warehouse locks the picker, and several leave it open; a default
                    // that is not in the list changes neither the selection nor the lock.
                    DepoPicker.IsEnabled = DepoListesi.Count > 1;
                }
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", "Depolar yüklenirken hata oluştu: " + ex.Message, "Tamam");
        }
    }

    /// <summary>Units of the stock into BirimListesi (bound to the unit picker); the first is selected.</summary>
    private async Task LoadStokBirimleri(string stokKodu)
    {
        try
        {
            var json = await SiparisGetAsync($"api/Stok/GetStokBirimleri?{Kimlik}&stokKodu={stokKodu}");
            if (json == null)
            {
                await DisplayAlert("Hata", "Birim bilgileri alınamadı. Sunucuyu kontrol edin.", "Tamam");
                return;
            }
            var result = JsonSerializer.Deserialize<List<BirimModel>>(json);
            if (result == null || !result.Any())
            {
                await DisplayAlert("Bilgi", "Seçilen stok kodu için birim bilgisi bulunamadı.", "Tamam");
                return;
            }
            // The old units are replaced only after a non-empty answer; failures keep the previous
            // list.
            BirimListesi.Clear();
            foreach (var birim in result)
            {
                BirimListesi.Add(birim);
            }
            BirimKoduPicker.ItemDisplayBinding = new Binding("BirimAdi");
            // The first unit is selected here; OnBarkodSearch then replaces it with the scanned
            // unit when that unit is present.
            BirimKoduPicker.SelectedItem = BirimListesi.FirstOrDefault();
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", "Birim yüklenirken bir hata oluştu: " + ex.Message, "Tamam");
        }
    }

    /// <summary>Stock on hand in the chosen warehouse now, in main units; 0 when unknown.</summary>
    private async Task<double> GetDepodakiMiktar(string stokKodu)
    {
        try
        {
            // The warehouse is secilenDepoNo, set by the warehouse picker handler, and the time is
            // the device's current time.
            var sonucStr = await SiparisGetAsync($"api/Stok/GetDepodakiMiktar?{Kimlik}&stokKodu={stokKodu}&depoKodu={secilenDepoNo}&tarih={DateTime.Now:yyyy-MM-dd HH:mm:ss}");
            // The body is parsed with the invariant culture, so "12.5" reads as 12.5; an
            // unparsable body or a failed call gives 0, the same as empty stock.
            if (sonucStr != null && double.TryParse(sonucStr, NumberStyles.Float, CultureInfo.InvariantCulture, out double v))
                return v;
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", "Depodaki Miktar yüklenemedi: " + ex.Message, "Tamam");
        }
        return 0;
    }

    private async Task<Location> GetLocationAsync()
    {
        try
        {
            // A cached fix, which can be old, is used first. Only without one is a fresh
            // medium-accuracy fix requested, waiting up to 30 seconds.
            Location location = await Geolocation.GetLastKnownLocationAsync()
                ?? await Geolocation.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.Medium, TimeSpan.FromSeconds(30)));
            // The coordinates are kept in enlem and boylam for later use by the page; on failure
            // these fields keep their previous values.
            enlem = location.Latitude;
            boylam = location.Longitude;
            return location;
        }
        catch (FeatureNotSupportedException)
        {
            await DisplayAlert("Hata", "Konum özelliği desteklenmiyor.", "Tamam");
        }
        catch (PermissionException)
        {
            await DisplayAlert("Hata", "Konum izni reddedildi.", "Tamam");
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", "Konum alınamadı: " + ex.Message, "Tamam");
        }
        return null;
    }

    /// <summary>Row "Detay": puts the line's values back into the entry fields.</summary>
    private async void OnDetayClicked(object sender, EventArgs e)
    {
        if ((sender as Button)?.CommandParameter is not SiparisDetayModel satir) return;
        // Lines with a campaign condition code cannot be copied into the fields without the
        // KampanyaMudahale right.
        if (!Preferences.Default.Get("KampanyaMudahale", false) && !string.IsNullOrEmpty(satir.KosulKodu))
        {
            await DisplayAlert("Hata", "Kampanyaya uygulamış satıra detaydan inceleyebilirsiniz.", "Tamam");
            return;
        }
        StokKoduLabel.Text = satir.StokKodu;
        StokAdiLabel.Text = satir.StokAdi;
        // Null values show "0"; numbers are formatted in the current culture, and VAT is shown
        // without decimals.
        MiktarEntry.Text = satir.Miktar?.ToString("N2") ?? "0";
        FiyatLabel.Text = satir.Fiyat?.ToString("N2") ?? "0";
        KdvEntry.Text = satir.KdvOrani?.ToString("N0") ?? "0";
        Iskonto1.Text = satir.Iskonto1?.ToString("N2") ?? "0";
        Iskonto2.Text = satir.Iskonto2?.ToString("N2") ?? "0";
        Iskonto3.Text = satir.Iskonto3?.ToString("N2") ?? "0";
        Iskonto4.Text = satir.Iskonto4?.ToString("N2") ?? "0";
        AciklamaEntry.Text = satir.Aciklama;
        // Loading the units selects the stock's first unit, which is not necessarily the unit
        // stored on the line.
        await LoadStokBirimleri(satir.StokKodu);
    }

    /// <summary>Row "Sil": deletes one order line (right SiparisIptal; not on a printed order).</summary>
    private async void OnSilClicked(object sender, EventArgs e)
    {
        // The checks run in order: delete right, printed count, campaign right, then confirmation;
        // the first one that fails stops the deletion.
        if (!Preferences.Default.Get("SiparisIptal", false))
        {
            await DisplayAlert("Hata", "Sipariş İptal Yetkiniz bulunmamaktadır. Yöneticiniz ile görüşünüz.", "Tamam");
            return;
        }
        if (YazdirmaSayisi > 0)
        {
            await DisplayAlert("Hata", "Yazdırılmış Evraktan satir silinemez. Yöneticiniz ile görüşünüz.", "Tamam");
            return;
        }
        if ((sender as Button)?.CommandParameter is not SiparisDetayModel satir) return;
        if (!Preferences.Default.Get("KampanyaMudahale", false) && !string.IsNullOrEmpty(satir.KosulKodu))
        {
            await DisplayAlert("Hata", "Kampanyaya Müdahale Yetkiniz bulunmamaktadır. Yöneticiniz ile görüşünüz.", "Tamam");
            return;
        }
        if (!await DisplayAlert("Onay", "Bu satırı silmek istediğinize emin misiniz?", "Evet", "Hayır")) return;
        try
        {
            using var client = new HttpClient(new HttpClientHandler()) { Timeout = TimeSpan.FromSeconds(15) };
            // The line is deleted on the server by its ID.
            var response = await client.DeleteAsync($"{_apiUrl}/api/Siparis/DeleteEvrakDetay?id={satir.ID}&{Kimlik}");
            if (response.IsSuccessStatusCode)
            {
                await DisplayAlert("Başarılı", "Satır başarıyla silindi.", "Tamam");
                // The row is removed locally only after the server confirms. Totals are then
                // recomputed and the header lock rerun, so deleting the last line unlocks series,
                // number and date.
                EyuklenenSatirlar.Remove(satir);
                await LoadToplamlarAsync();
                await EvrakUstBilgiKilitlemeIslemleri();
            }
            else
            {
                await DisplayAlert("Hata", $"Satır silinemedi: {await response.Content.ReadAsStringAsync()}", "Tamam");
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", $"Bir hata oluştu: {ex.Message}", "Tamam");
        }
    }

    private async void EvrakSeriEntry_TextChanged(object sender, TextChangedEventArgs e)
    {
        // Only a new document looks up the next number, and only for non-blank series text.
        if (!string.IsNullOrWhiteSpace(e.NewTextValue) && YeniEvrakmi)
        {
            await LoadEvrakSiraNo();
        }
    }

    /// <summary>
    /// Another number shows that order's lines, totals and campaign states; the initializers set
    /// the number, so the campaigns are loaded here once the key is known.
    /// </summary>
    private async void EvrakSiraEntry_TextChanged(object sender, TextChangedEventArgs e)
    {
        await LoadSatirlarAsync();
        // Kaydedildimi becomes true when the number has stored lines, and it is not set back to
        // false here.
        if (EyuklenenSatirlar.Count > 0) Kaydedildimi = true;
        await LoadToplamlarAsync();
        await EvrakUstBilgiKilitlemeIslemleri();
        await LoadKampanyalar();
    }

    private void DepoPicker_SelectedIndexChanged(object sender, EventArgs e)
    {
        if (DepoPicker.SelectedItem is DepoModel selectedDepo)
        {
            // int.Parse relies on the integer text that LoadDepolarAsync stores; the code is kept
            // both as a number and as text for the header.
            secilenDepoNo = int.Parse(selectedDepo.DepoKodu);
            EvrakUstBilgiDepoKodu = selectedDepo.DepoKodu;
        }
    }

    private void OdemeTipiPicker_SelectedIndexChanged(object sender, EventArgs e)
    {
        if (OdemeTipiPicker.SelectedItem != null)
        {
            EvrakUstBilgiOdemeTipi = OdemeTipiPicker.SelectedItem.ToString();
        }
    }

    private async void OnBarkodCameraClicked(object sender, EventArgs e)
    {
        var barkodPage = new BarkodOkumaPage();
        // The scanner page hands the code back through this callback, which writes it into the
        // search bar and runs the same search as typing.
        barkodPage.BarkodOkundu += (barkod) =>
        {
            StokAramaBar.Text = barkod;
            OnBarkodSearch(this, EventArgs.Empty);
        };
        await Navigation.PushAsync(barkodPage);
    }

    /// <summary>
    /// Fills the entry fields from a barcode (price from the server, the scanned unit selected); a
    /// 13-digit scale label starting with 2 carries the quantity in digits 8-13 (thousandths of a
    /// unit times ten).
    /// </summary>
    private async void OnBarkodSearch(object sender, EventArgs e)
    {
        // A second search started while one is running is dropped; the finally resets the flag on
        // every exit, early returns included.
        if (isSearching) return;
        isSearching = true;
        // This flag is set on every search here and is not cleared in this method.
        isBarkodOkuyucuKullaniyor = true;
        try
        {
            string barkod = StokAramaBar.Text;
            if (string.IsNullOrWhiteSpace(barkod))
            {
                await DisplayAlert("Hata", "Lütfen bir barkod giriniz.", "Tamam");
                return;
            }
            var stok = await GetStokByBarkod(barkod);
            if (stok == null) return;
            StokImage.Source = stok.KRESIM;
            StokKoduLabel.Text = stok.STOKKODU;
            StokAdiLabel.Text = stok.STOKADI;
            // The price follows the current currency, special code, payment type, customer and
            // warehouse, and is asked for the stock's main unit; alisSatisTipi is 1 for SATIS and
            // 0 otherwise.
            var fiyat = await SiparisGetAsync($"api/Stok/GetPrice?{Kimlik}&stokKodu={stok.STOKKODU}&birimKodu={stok.STOKSEVIYESIBIRIMI}&dovizTipi={DovizTipiPicker.SelectedItem}&musteriKodu={_musteriKodu}&ozelKod={OzelKodPicker.SelectedItem}&odemeTipi={OdemeTipiPicker.SelectedItem}&alisSatisTipi={(_alisSatisTipi == "SATIS" ? 1 : 0)}&depoKodu={secilenDepoNo}");
            // A reply that does not parse, including a failed call, shows a price of 0.
            FiyatLabel.Text = double.TryParse(fiyat, NumberStyles.Float, CultureInfo.InvariantCulture, out double f) ? f.ToString("N2") : "0";
            KdvEntry.Text = stok.SATISKDV.ToString();
            StokAciklamaLabel.Text = stok.ACIKLAMA;
            StokAnaBirimi.Text = stok.STOKSEVIYESIBIRIMI;
            // A positive first customer discount replaces all the stock discounts. Customer rates
            // 5, 2 and 1 give fields 5, 2, 1 and 0; with a first customer rate of 0, the stock's
            // four rates are used.
            bool musteriIskontosu = _musteriDetay.IskontoOrani > 0;
            Iskonto1.Text = (musteriIskontosu ? _musteriDetay.IskontoOrani : stok.ISKONTO1).ToString();
            Iskonto2.Text = (musteriIskontosu ? _musteriDetay.IskontoOrani2 : stok.ISKONTO2).ToString();
            Iskonto3.Text = (musteriIskontosu ? _musteriDetay.IskontoOrani3 : stok.ISKONTO3).ToString();
            Iskonto4.Text = musteriIskontosu ? "0" : stok.ISKONTO4.ToString();
            await LoadStokBirimleri(stok.STOKKODU);
            // The barcode's own unit is selected when it is among the loaded units; otherwise the
            // first unit stays.
            BirimKoduPicker.SelectedItem = BirimListesi.FirstOrDefault(b => b.BirimKodu == stok.BIRIMKODU) ?? BirimKoduPicker.SelectedItem;
            MiktarEntry.Text = "1";
            // Scale example: 2123456012345 has digits 8-13 = "012345", so the quantity is 12345 /
            // 10000 = 1.2345; other barcodes keep quantity 1.
            if (barkod.StartsWith('2') && barkod.Length == 13
                && double.TryParse(barkod.Substring(7, 6), NumberStyles.Float, CultureInfo.InvariantCulture, out double tartiMiktari))
            {
                MiktarEntry.Text = (tartiMiktari / 10000).ToString();
            }
        }
        finally
        {
            isSearching = false;
        }
    }

    private async Task<SearchStokModelBarkod> GetStokByBarkod(string barkod)
    {
        try
        {
            var json = await SiparisGetAsync($"api/Stok/GetStokByBarkod?{Kimlik}&barkod={barkod}");
            if (json == null)
            {
                await DisplayAlert("Hata", "Stok bilgisi alınamadı.", "Tamam");
                return null;
            }
            // Only the first stock found for the barcode is used.
            var stok = Newtonsoft.Json.JsonConvert.DeserializeObject<List<SearchStokModelBarkod>>(json)?.FirstOrDefault();
            if (stok == null)
            {
                // Null is returned after this alert, and OnBarkodSearch stops without touching the
                // fields.
                await DisplayAlert("Hata", "Barkod ile ürün bulunamadı.", "Tamam");
            }
            return stok;
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", $"Bir hata oluştu: {ex.Message}", "Tamam");
            return null;
        }
    }
    /// <summary>
    /// Campaign row: a radio button to choose it, its code and type, "Uygula"/"Kaldır" (the
    /// Durum the server reported) and "Detay"; each button carries the campaign itself.
    /// </summary>
    private DataTemplate CreateKampanyaTemplate()
    {
        return new DataTemplate(() =>
        {
            // The shared GroupName lets only one campaign be checked; CheckedChanged fires for
            // both checking and unchecking.
            var secim = new RadioButton { GroupName = "Kampanyalar" };
            secim.SetBinding(RadioButton.IsCheckedProperty, "IsSelected");
            secim.CheckedChanged += OnKampanyaSelected;
            var kodLabel = new Label { FontAttributes = FontAttributes.Bold, VerticalOptions = LayoutOptions.Center };
            kodLabel.SetBinding(Label.TextProperty, "KampanyaKodu");
            var tipLabel = new Label { VerticalOptions = LayoutOptions.Center };
            tipLabel.SetBinding(Label.TextProperty, "KampanyaTipi");
            var uygulaButton = new Button { WidthRequest = 90 };
            uygulaButton.SetBinding(Button.TextProperty, "Durum");
            // "." binds the campaign object itself, which the click handlers read back from
            // CommandParameter.
            uygulaButton.SetBinding(Button.CommandParameterProperty, ".");
            uygulaButton.Clicked += OnKampanyaUygulaClicked;
            var detayButton = new Button { Text = "Detay", WidthRequest = 80 };
            detayButton.SetBinding(Button.CommandParameterProperty, ".");
            detayButton.Clicked += OnKampanyaDetayClicked;
            return new HorizontalStackLayout { Spacing = 8, Padding = 5, Children = { secim, kodLabel, tipLabel, uygulaButton, detayButton } };
        });
    }
}
