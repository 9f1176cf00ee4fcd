/*
 * Lets the user create a new stock record keyed by a barcode, talking to a web API for every
 * lookup and for the save. The constructor starts two independent loads that fill the unit picker
 * and both currency pickers, and keeps the full unit records in anaBirimler. A barcode, typed or
 * returned by the camera page, is looked up through GetStokByBarkod. A hit fills the form from the
 * existing stock, fetches its price through GetPrice and disables saving, while a miss enables
 * saving. Saving posts a StokModel built from the form fields as camelCase JSON and clears the
 * form on success. Every request sends the user, licence and company values given to the
 * constructor as escaped query parameters.
 */
using MideTra.Models;
using System.Text;
using System.Text.Json;
using System.Net.Http.Json;

namespace MideTra.Pages.Stok;

public partial class YeniStokPage : ContentPage
{
    private readonly string _kullaniciAdi;
    private readonly string _lisansNumarasi;
    private readonly string _sirketAdi;

    /// <summary>
    /// Base address of the API, copied from ApiSettingsPage.APIURL once in the constructor, so a
    /// later change to that setting is not seen by an already open page.
    /// </summary>
    private readonly string _apiUrl = "";
    /// <summary>
    /// Re-entrancy guard for OnBarkodSearch, so a camera read and a typed search cannot run two
    /// lookups at once.
    /// </summary>
    private bool isSearching = false;
    private bool isBarkodOkuyucuKullaniyor = false;
    /// <summary>
    /// Full unit records (code and name) kept so that a stock's unit code from a barcode lookup can
    /// be mapped back to the name shown in AnaBirimPicker.
    /// </summary>
    private List<BirimModel> anaBirimler = new();

    public YeniStokPage(string kullaniciAdi, string lisansNumarasi, string sirketAdi)
    {
        _apiUrl = ApiSettingsPage.APIURL;
        _kullaniciAdi = kullaniciAdi;
        _lisansNumarasi = lisansNumarasi;
        _sirketAdi = sirketAdi;

        // InitializeComponent must run before the two loads, because both of them write to pickers
        // that it creates.
        InitializeComponent();
        // Both loaders are async void, so they start here without being awaited, run side by side
        // and report their own errors through alerts.
        LoadAnaBirimler();
        LoadDovizTipleri();
    }

    private async void LoadAnaBirimler()
    {
        try
        {
            var handler = new HttpClientHandler();

            using (var client = new HttpClient(handler))
            {
                var response = await client.GetAsync($"{_apiUrl}/api/Stok/GetAnaBirimler?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}");

                if (response.IsSuccessStatusCode)
                {
                    var birimler = await response.Content.ReadFromJsonAsync<List<BirimModel>>();
                    if (birimler != null)
                    {
                        anaBirimler = birimler;
                        // The picker shows only unit names. The matching codes stay in
                        // anaBirimler, in the same order.
                        AnaBirimPicker.ItemsSource = birimler.Select(b => b.BirimAdi).ToList();
                        AnaBirimPicker.SelectedIndex = 0; // İlk değeri seçili yap
                    }
                }
                else
                {
                    await DisplayAlert("Hata", "Ana birimler yüklenemedi.", "Tamam");
                }
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", ex.Message, "Tamam");
        }
    }

    private async void LoadDovizTipleri()
    {
        try
        {
            var handler = new HttpClientHandler();

            using (var client = new HttpClient(handler))
            {
                var response = await client.GetAsync($"{_apiUrl}/api/Tahsilat/GetDovizTipleri?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}");

                if (response.IsSuccessStatusCode)
                {
                    var dovizler = await response.Content.ReadFromJsonAsync<List<DovizModel>>();
                    if (dovizler != null)
                    {
                        // Both pickers get separate lists built from the same currency names, so
                        // each picker has its own selection.
                        SatisDovizPicker.ItemsSource = dovizler.Select(d => d.ADI).ToList();
                        AlisDovizPicker.ItemsSource = dovizler.Select(d => d.ADI).ToList();
                        // Default olarak TL
                        SatisDovizPicker.SelectedItem = "TL";
                        AlisDovizPicker.SelectedItem = "TL";
                    }
                }
                else
                {
                    await DisplayAlert("Hata", "Döviz tipleri yüklenemedi.", "Tamam");
                }
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", ex.Message, "Tamam");
        }
    }

    private async void OnBarkodSearch(object sender, EventArgs e)
    {
        // A second trigger while a lookup is still awaiting returns at once instead of queuing
        // another search.
        if (isSearching)
            return;
        isSearching = true;
        isBarkodOkuyucuKullaniyor = true;

        var barkod = BarkodEntry.Text;
        // The guard has to be cleared before the early return, or every later search would be
        // ignored.
        if (string.IsNullOrWhiteSpace(barkod))
        {
            await DisplayAlert("Hata", "Lütfen bir barkod giriniz.", "Tamam");
            isSearching = false;
            return;
        }

        // GetStokByBarkod also returns null after an HTTP failure or an exception, not only when
        // nothing matches, so in all three cases the save button is enabled.
        var stok = await GetStokByBarkod(barkod);
        if (stok != null)
        {
            StokAdiEntry.Text = stok.STOKADI;
            // GetPrice returns 0 on any failure, so the field then shows 0 formatted to two
            // decimals in the current culture.
            SatisFiyatEntry.Text = (await GetPrice(stok.STOKKODU, stok.STOKSEVIYESIBIRIMI)).ToString("N2");
            SatisKdvEntry.Text = stok.SATISKDV.ToString();
            AlisKdvEntry.Text = stok.SATISKDV.ToString();
            // Maps the stock's unit code to its display name through anaBirimler. The result is
            // null when no loaded unit has that code.
            AnaBirimPicker.SelectedItem = anaBirimler.FirstOrDefault(b => b.BirimKodu == stok.STOKSEVIYESIBIRIMI)?.BirimAdi;
            // The barcode already belongs to a stock, so saving is blocked until a search comes
            // back empty.
            StokKaydetButton.IsEnabled = false;
            await DisplayAlert("Hata", "Kullandığınız Barkod ile Stok tanımlanmış.", "Tamam");
        }
        else
        {
            StokKaydetButton.IsEnabled = true;
        }

        isSearching = false;
    }

    /// <summary>
    /// The sale price of a stock found by barcode, in the given unit and this page's sale currency,
    /// as the document pages ask it; 0 when none.
    /// </summary>
    private async Task<double> GetPrice(string stokKodu, string birimKodu)
    {
        try
        {
            // Uses a short-lived client with a 15-second timeout. A timeout throws and is handled
            // by the catch below.
            using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };
            // The sale currency comes from SatisDovizPicker, falling back to "TL" when nothing is
            // selected. The other query values are fixed.
            var response = await client.GetAsync($"{_apiUrl}/api/Stok/GetPrice?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&stokKodu={stokKodu}&birimKodu={birimKodu}" +
                $"&dovizTipi={SatisDovizPicker.SelectedItem ?? "TL"}&musteriKodu=&ozelKod=&odemeTipi=ACIK&alisSatisTipi=1&depoKodu=0");
            // Parses the raw body after turning dots into commas and using a comma decimal
            // separator. For example, "12.50" becomes "12,50" and parses as 12.5. A failed status
            // or an unparseable body gives 0.
            return response.IsSuccessStatusCode && double.TryParse((await response.Content.ReadAsStringAsync()).Replace(".", ","), System.Globalization.NumberStyles.Float, new System.Globalization.NumberFormatInfo { NumberDecimalSeparator = "," }, out var fiyat) ? fiyat : 0;
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", "Fiyat bilgisi alınamadı: " + ex.Message, "Tamam");
            return 0;
        }
    }

    private async Task<SearchStokModelBarkod?> GetStokByBarkod(string barkod)
    {
        try
        {
            var handler = new HttpClientHandler();

            using (var client = new HttpClient(handler))
            {
                // The 15-second timeout makes a hung request throw, and the catch turns that into
                // an alert and a null result.
                client.Timeout = TimeSpan.FromSeconds(15);
                var url = $"{_apiUrl}/api/Stok/GetStokByBarkod?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&barkod={barkod}";
                var response = await client.GetAsync(url);

                if (response.IsSuccessStatusCode)
                {
                    // The body is read as a JSON array through Newtonsoft. Only the first element
                    // is used when several stocks share the barcode.
                    var stokListesi = Newtonsoft.Json.JsonConvert.DeserializeObject<List<SearchStokModelBarkod>>(await response.Content.ReadAsStringAsync());
                    if (stokListesi != null && stokListesi.Count > 0)
                    {
                        var stok = stokListesi.First();
                        // Blank or whitespace string fields are replaced with empty strings, so
                        // callers such as OnBarkodSearch can use them without null checks.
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
                        // Unlike the other strings, a blank GUNCELLEYEN becomes null rather than
                        // an empty string.
                        if (stok.GUNCELLEYEN is string gunceleyICerik && string.IsNullOrWhiteSpace(gunceleyICerik))
                        {
                            stok.GUNCELLEYEN = null;
                        }
                        stok.KAYITZAMANI = stok.KAYITZAMANI;
                        // A missing or default(DateTime) update time is stored as null.
                        if (stok.GUNCELLEMEZAMANI == null || stok.GUNCELLEMEZAMANI == default(DateTime))
                        {
                            stok.GUNCELLEMEZAMANI = null;
                        }
                        stok.BIRIMADI = string.IsNullOrWhiteSpace(stok.BIRIMADI) ? "" : stok.BIRIMADI;
                        stok.BIRIMKODU = string.IsNullOrWhiteSpace(stok.BIRIMKODU) ? "" : stok.BIRIMKODU;
                        stok.ISKONTOKODU = string.IsNullOrWhiteSpace(stok.ISKONTOKODU) ? "" : stok.ISKONTOKODU;

                        // First() returns the same object that was normalized above.
                        return stokListesi.First();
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

    private async void OnKaydetClicked(object sender, EventArgs e)
    {
        try
        {
            // Only the name, sale VAT, sale price, unit and barcode come from the form. The other
            // fields are fixed, and an unparseable VAT or price becomes 0 through double.TryParse
            // in the current culture.
            var stokData = new StokModel
            {
                StokKodu = "",
                StokAdi = StokAdiEntry.Text ?? "",
                KdvOrani = double.TryParse(SatisKdvEntry.Text, out var kdv) ? kdv : 0,
                Fiyat = double.TryParse(SatisFiyatEntry.Text, out var satisFiyat) ? satisFiyat : 0,
                DepodakiMiktar = 0,
                MarkaKodu = "",
                UreticiKodu = "",
                KampanyaKodu = "",
                IskontoKodu = "",
                Aciklama = "YENI KAYIT",
                StokSeviyesiBirimi = AnaBirimPicker.SelectedItem?.ToString() ?? "",
                OzelKod1 = "",
                OzelKod2 = "",
                OzelKod3 = "",
                OzelKod4 = "",
                OzelKod5 = "",
                OzelKod6 = "",
                OzelKod7 = "",
                OzelKod8 = "",
                OzelKod9 = "",
                OzelKod10 = BarkodEntry.Text != null ? BarkodEntry.Text : "",
                BirimKodu = AnaBirimPicker.SelectedItem?.ToString() ?? "",
                Pay = 1,
                Payda = 1,
                AnaKategoriKodu = "",
                AltKategoriKodu1 = "",
                AltKategoriKodu2 = "",
                StokResmi = ""
            };

            var handler = new HttpClientHandler();

            using (var client = new HttpClient(handler))
            {
                client.Timeout = TimeSpan.FromSeconds(15);
                var url = $"{_apiUrl}/api/Stok/KaydetStok?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&barkodu={BarkodEntry.Text}&dovizKodu={SatisDovizPicker.SelectedItem}";
                var content = new StringContent(
                    JsonSerializer.Serialize(stokData, new JsonSerializerOptions { PropertyNamingPolicy = JsonNamingPolicy.CamelCase }),
                    Encoding.UTF8,
                    "application/json");

                var response = await client.PostAsync(url, content);

                if (response.IsSuccessStatusCode)
                {
                    await DisplayAlert("Başarılı", "Stok kaydedildi.", "Tamam");
                    await EkraniTemizle();
                }
                else
                {
                    // On failure the server's response body is shown as-is in the alert.
                    var errorContent = await response.Content.ReadAsStringAsync();
                    await DisplayAlert("Hata", "Kayıt sırasında hata oluştu: " + errorContent, "Tamam");
                }
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", ex.Message, "Tamam");
        }
    }

    private async void OnCameraIconClicked(object sender, EventArgs e)
    {
        var barkodOkumaPage = new BarkodOkumaPage();
        // The callback fills the barcode entry and starts a search without awaiting it.
        // isSearching keeps it from overlapping a search that is already running.
        barkodOkumaPage.BarkodOkundu += (barkod) =>
        {
            BarkodEntry.Text = barkod;
            // Barkod okunduğunda arama otomatik tetikleniyor
            OnBarkodSearch(this, EventArgs.Empty);
        };
        // The handler is attached before the scanner page is pushed, so a read cannot happen
        // before the page is listening.
        await Navigation.PushAsync(barkodOkumaPage);
    }

    /// <summary>
    /// Resets the form after a successful save. The unit picker returns to its first entry and both
    /// currency pickers return to "TL". The save button's enabled state is left unchanged.
    /// </summary>
    private async Task EkraniTemizle()
    {
        BarkodEntry.Text = "";
        StokAdiEntry.Text = "";
        SatisKdvEntry.Text = "";
        AlisKdvEntry.Text = "";
        SatisFiyatEntry.Text = "";
        AlisFiyatEntry.Text = "";
        AnaBirimPicker.SelectedIndex = 0;
        SatisDovizPicker.SelectedItem = "TL";
        AlisDovizPicker.SelectedItem = "TL";
    }
}
