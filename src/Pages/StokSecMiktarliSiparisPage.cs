/*
 * A MAUI page that searches stock items page by page, fills in each item's price, warehouse
 * quantity, discounts and units through HTTP API calls, and lets the user add chosen quantities as
 * order lines. A search or a scroll near the end of the list goes through LoadData, which guards
 * with _isLoading and calls LoadStokByKategori. That method fetches one page, awaits GetPrice,
 * GetDepodakiMiktar and FetchBirimleriForStok for each item in turn, and appends each item to
 * StokListesi on the main thread. OnEkleClicked reads the tapped card's fields, passes them to
 * OnSatirEkle and records the lines in EklenenSatirlar. OnAppearing reloads any existing document
 * lines from the server into that same list. Exceptions are caught and replaced by defaults such
 * as a price of 0 or an empty unit list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using System.Linq;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;

using MideTra.Models;

namespace MideTra.Pages
{
    public partial class StokSecMiktarliSiparisPage : ContentPage
    {
        /// <summary>
        /// _kullaniciAdi, _lisansNumarasi and _sirketAdi are sent, escaped, as query parameters on
        /// every API request this page makes.
        /// </summary>
        private readonly string _kullaniciAdi;
        private readonly string _lisansNumarasi;
        private readonly string _sirketAdi;
        private readonly string _apiUrl;
        private readonly string _musteriKodu;
        private readonly string _dovizTipi;
        /// <summary>
        /// _depoNo is sent as depoKodu to both the stock-amount and price requests.
        /// </summary>
        private readonly int _depoNo;
        /// <summary>
        /// Sent to the price request as alisSatisTipi; the document lines request uses
        /// _alisSatisTipi instead.
        /// </summary>
        private readonly int _tipi;
        /// <summary>
        /// May be null; when its first discount rate is above 0, its rates are copied onto every
        /// loaded stock item.
        /// </summary>
        private readonly MusteriDetayModel _musteriDetay;

        // Evrak alanları:
        private readonly string _evrakSeri;
        /// <summary>
        /// Existing lines are loaded only when both _evrakSeri and _evrakSira are non-blank.
        /// </summary>
        private readonly string _evrakSira;
        private readonly string _alisSatisTipi;
        private readonly string _evrakTipi;
        private readonly string _odemeTipi;
        private readonly string _ozelKod;

        /// <summary>
        /// Search results bound by the XAML; each StokKodu appears at most once because duplicates
        /// are skipped before adding.
        /// </summary>
        public ObservableCollection<StokModel> StokListesi { get; set; }
        public ObservableCollection<EklenenSatirModel> EklenenSatirlar { get; set; }
        /// <summary>
        /// Arguments in order: stock, quantity, free (MF) quantity, unit, four discount rates and
        /// the description. If no handler is set, the lines are still shown locally.
        /// </summary>
        public Action<StokModel, double, double, BirimModel, double, double, double, double, string> OnSatirEkle { get; set; }

        private readonly HttpClient _httpClient;
        /// <summary>
        /// One-based page number; it advances only after a non-empty page has been processed.
        /// </summary>
        private int _currentPage = 1;
        private const int _pageSize = 20;
        /// <summary>
        /// _isLoading stops overlapping page loads, and _isSearching stops a second search from
        /// starting while one is still running.
        /// </summary>
        private bool _isLoading = false;
        private bool _isSearching = false;
        /// <summary>
        /// Reused by scroll-driven loads, so later pages keep the last search term.
        /// </summary>
        private string _currentSearchTerm = "%";

        public StokSecMiktarliSiparisPage(
            string lisansNumarasi,
            string kullaniciAdi,
            string sirketAdi,
            string musteriKodu,
            string dovizTipi,
            int depoNo,
            int tipi,
            MusteriDetayModel musteriDetay,
            string evrakSeri,
            string evrakSira,
            string alisSatisTipi,
            string evrakTipi,
            string odemeTipi,
            string ozelKod)
        {
            _kullaniciAdi = kullaniciAdi;
            _lisansNumarasi = lisansNumarasi;
            _sirketAdi = sirketAdi;
            // The API base URL is read once here, so a later change to ApiSettingsPage.APIURL does
            // not affect a page that is already open.
            _apiUrl = ApiSettingsPage.APIURL;
            _musteriKodu = musteriKodu;
            _dovizTipi = dovizTipi;
            _depoNo = depoNo;
            _tipi = tipi;
            _musteriDetay = musteriDetay;

            _evrakSeri = evrakSeri;
            _evrakSira = evrakSira;
            _alisSatisTipi = alisSatisTipi;
            _evrakTipi = evrakTipi;
            _odemeTipi = odemeTipi;
            _ozelKod = ozelKod;

            // Must run before EklenenSatirlarFrame is used below, because the named XAML elements
            // exist only after this call.
            InitializeComponent();

            StokListesi = new ObservableCollection<StokModel>();
            EklenenSatirlar = new ObservableCollection<EklenenSatirModel>();
            // Binding to the page itself lets the XAML reach StokListesi and EklenenSatirlar
            // directly.
            BindingContext = this;

            EklenenSatirlarFrame.IsVisible = true;

            var handler = new HttpClientHandler();

            _httpClient = new HttpClient(handler);
            // A timeout throws inside the request methods, where it is caught and turned into
            // their default results.
            _httpClient.Timeout = TimeSpan.FromSeconds(30);
        }
        private async void OnSearchButtonPressed(object sender, EventArgs e)
        {
            if (_isSearching) return;
            _isSearching = true;

            var searchText = StokAramaBar.Text;
            // For example, an empty box sends "%", while "vida" is sent as it is.
            _currentSearchTerm = string.IsNullOrEmpty(searchText) ? "%" : searchText;

            // Waits for a page load that is still in flight, so its items land before the list is
            // cleared.
            while (_isLoading) await Task.Delay(50);

            // Paging is reset only after the wait, so a finishing load cannot advance _currentPage
            // after the reset.
            _currentPage = 1;
            StokListesi.Clear();

            await LoadData(_currentSearchTerm);
            _isSearching = false;
        }
        /// <summary>
        /// Returns at once if a load is running, so an overlapping trigger is dropped, not queued.
        /// </summary>
        private async Task LoadData(string searchTerm)
        {
            if (_isLoading) return;
            _isLoading = true;

            await LoadStokByKategori(searchTerm);

            _isLoading = false;
        }

        private async Task LoadStokByKategori(string searchTerm)
        {
            try
            {
                if (string.IsNullOrEmpty(searchTerm))
                {
                    searchTerm = "%";
                }

                // The search term is escaped; the page number and the fixed page size of 20 select
                // the batch.
                string url = $"{_apiUrl}/api/Stok/SearchStok?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&searchTerm={Uri.EscapeDataString(searchTerm)}&page={_currentPage}&pageSize={_pageSize}";
                HttpResponseMessage response = await _httpClient.GetAsync(url);

                if (response.IsSuccessStatusCode)
                {
                    string json = await response.Content.ReadAsStringAsync();
                    var stoklar = JsonSerializer.Deserialize<List<StokModel>>(json);

                    if (stoklar != null && stoklar.Count > 0)
                    {
                        foreach (var stok in stoklar)
                        {
                            // The per-item try means one failing item is skipped while the rest of
                            // the page still loads.
                            try
                            {
                                // Skips items already listed from an earlier page.
                                if (StokListesi.Any(s => s.StokKodu == stok.StokKodu)) continue;

                                if (string.IsNullOrEmpty(stok.StokResmi))
                                {
                                    stok.StokResmi = "https://downloads.example/Android/noproduct.png";
                                }

                                // The price is requested for StokSeviyesiBirimi when it has text;
                                // if it is blank or whitespace, BirimKodu is used instead.
                                var apiBirimKodu = string.IsNullOrWhiteSpace(stok.StokSeviyesiBirimi)
                                    ? stok.BirimKodu
                                    : stok.StokSeviyesiBirimi;

                                 // These calls are awaited one after another, so a page of 20
                                 // items makes 60 requests after the search, each bounded by the
                                 // 30-second timeout.
                                 stok.Fiyat = await GetPrice(stok.StokKodu, apiBirimKodu);
                                 stok.DepodakiMiktar = await GetDepodakiMiktar(stok.StokKodu);

                                // Only when the customer's first rate is positive are all four
                                // rates overwritten, with the fourth set to 0; otherwise the
                                // server's values stay.
                                if (_musteriDetay != null && _musteriDetay.IskontoOrani > 0)
                                {
                                    stok.Iskonto1 = _musteriDetay.IskontoOrani;
                                    stok.Iskonto2 = _musteriDetay.IskontoOrani2;
                                    stok.Iskonto3 = _musteriDetay.IskontoOrani3;
                                    stok.Iskonto4 = 0;
                                }

                                stok.BirimListesiItem = await FetchBirimleriForStok(stok.StokKodu);

                                // The bound ObservableCollection is changed on the main thread,
                                // because this code may resume off it after the awaits.
                                MainThread.BeginInvokeOnMainThread(() =>
                                {
                                    try
                                    {
                                        StokListesi.Add(stok);
                                    }
                                    catch (Exception ex)
                                    {
                                    }
                                });
                            }
                            catch (Exception ex)
                            {
                            }
                        }

                        // An empty or failed page leaves the number unchanged, so the next trigger
                        // asks for the same page again.
                        _currentPage++;
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }
        private async Task<double> GetDepodakiMiktar(string stokKodu)
        {
            try
            {
                // Only the three identity values are escaped; the stock code, warehouse number and
                // the current local time in "yyyy-MM-dd HH:mm:ss" are inserted as they are.
                string url = $"{_apiUrl}/api/Stok/GetDepodakiMiktar?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}" +
                    $"&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}" +
                    $"&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}" +
                    $"&stokKodu={stokKodu}" +
                    $"&depoKodu={_depoNo}" +
                    $"&tarih={DateTime.Now:yyyy-MM-dd HH:mm:ss}";

                var response = await _httpClient.GetAsync(url);
                if (response.IsSuccessStatusCode)
                {
                    // Any comma is turned into a dot and the text is parsed with the invariant
                    // culture. For example, "12.5" reads as 12.5 on every device.
                    string miktarText = (await response.Content.ReadAsStringAsync()).Replace(",", ".");
                    if (double.TryParse(miktarText, NumberStyles.Float, CultureInfo.InvariantCulture, out double miktar))
                    {
                        return miktar;
                    }
                }
            }
            catch (Exception ex)
            {
            }
            // A failed status, unparsable text or an exception all give 0, the same as a real zero
            // amount.
            return 0;
        }
        private async Task<double> GetPrice(string stokKodu, string birimKodu)
        {
            try
            {
                // Customer, currency, payment type, special code, _tipi and warehouse are all
                // sent, so the price can differ per order context.
                string url = $"{_apiUrl}/api/Stok/GetPrice?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&stokKodu={stokKodu}&birimKodu={birimKodu}&dovizTipi={_dovizTipi}&musteriKodu={_musteriKodu}&ozelKod={_ozelKod}&odemeTipi={_odemeTipi}&alisSatisTipi={_tipi}&depoKodu={_depoNo}";
                HttpResponseMessage response = await _httpClient.GetAsync(url);

                if (response.IsSuccessStatusCode)
                {
                    // Uses the same invariant-culture parsing as the stock amount, so the price
                    // does not depend on the device culture.
                    string priceText = (await response.Content.ReadAsStringAsync()).Replace(",", ".");
                    if (double.TryParse(priceText, NumberStyles.Float, CultureInfo.InvariantCulture, out double price))
                    {
                        return price;
                    }
                }
            }
            catch (Exception ex)
            {
            }
            // Any failure gives a price of 0 for the item.
            return 0;
        }

        private async Task<List<BirimModel>> FetchBirimleriForStok(string stokKodu)
        {
            try
            {
                string url = $"{_apiUrl}/api/Stok/GetStokBirimleri?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&stokKodu={stokKodu}";

                HttpResponseMessage response = await _httpClient.GetAsync(url);

                if (response.IsSuccessStatusCode)
                {
                    var result = await response.Content.ReadAsStringAsync();
                    // A null deserialization becomes an empty list, so the method does not return
                    // null.
                    return JsonSerializer.Deserialize<List<BirimModel>>(result) ?? new List<BirimModel>();
                }
            }
            catch (Exception ex)
            {
            }
            return new List<BirimModel>();
        }

        /// <summary>
        /// Works on the card that holds the pressed button: the StokModel comes from the button's
        /// CommandParameter, and the inputs are found inside that card's Frame.
        /// </summary>
        private async void OnEkleClicked(object sender, EventArgs e)
        {
            try
            {
                var button = sender as Button;
                var stok = button?.CommandParameter as StokModel;
                if (stok == null) return;

                var card = FindParent<Frame>(button);
                if (card == null) return;

                var iskontoGrid = card.FindByName<Grid>("IskontoGrid");
                var miktarGrid = card.FindByName<Grid>("MiktarGrid");
                var birimPicker = card.FindByName<Picker>("BirimPicker");
                var aciklamaEntryItem = card.FindByName<Entry>("AciklamaEntryItem");

                // If a required control is missing, the click does nothing; the description entry
                // is optional.
                if (iskontoGrid == null || miktarGrid == null || birimPicker == null)
                    return;

                var iskontoEntries = iskontoGrid.Children.OfType<Entry>().ToList();
                // The two quantity entries are told apart only by their Placeholder text, so these
                // strings must match the XAML exactly.
                var miktarEntry = miktarGrid.Children.OfType<Entry>().FirstOrDefault(c => c.Placeholder == "Miktar");
                var mfMiktarEntry = miktarGrid.Children.OfType<Entry>().FirstOrDefault(c => c.Placeholder == "MF Miktar");

                if (miktarEntry == null || mfMiktarEntry == null) return;

                // The quantity is parsed with the device culture and must be above zero; for
                // example "0" or "abc" ends the click silently.
                if (string.IsNullOrWhiteSpace(miktarEntry.Text) ||
                    !double.TryParse(miktarEntry.Text, out double miktar) ||
                    miktar <= 0)
                    return;

                // The free quantity is optional: blank or invalid text counts as 0.
                if (!double.TryParse(mfMiktarEntry.Text, out double mfMiktar))
                {
                    mfMiktar = 0;
                }

                var selectedBirim = birimPicker?.SelectedItem as BirimModel;
                if (selectedBirim == null) return;

                // Discounts are taken by their position in the grid; with only three entries,
                // iskonto4 is 0, and any invalid text also gives 0.
                double iskonto1 = iskontoEntries.Count > 0 && double.TryParse(iskontoEntries[0].Text, out double i1) ? i1 : 0;
                double iskonto2 = iskontoEntries.Count > 1 && double.TryParse(iskontoEntries[1].Text, out double i2) ? i2 : 0;
                double iskonto3 = iskontoEntries.Count > 2 && double.TryParse(iskontoEntries[2].Text, out double i3) ? i3 : 0;
                double iskonto4 = iskontoEntries.Count > 3 && double.TryParse(iskontoEntries[3].Text, out double i4) ? i4 : 0;

                string aciklama = string.Empty;
                if (aciklamaEntryItem != null && !string.IsNullOrWhiteSpace(aciklamaEntryItem.Text))
                {
                    aciklama = aciklamaEntryItem.Text.Trim();
                    // The description is trimmed and then cut to its first 50 characters.
                    if (aciklama.Length > 50) aciklama = aciklama.Substring(0, 50);
                }
                // The callback runs before the local list is updated, and whatever the handler
                // does is not checked here.
                OnSatirEkle?.Invoke(stok, miktar, mfMiktar, selectedBirim, iskonto1, iskonto2, iskonto3, iskonto4, aciklama);

                MainThread.BeginInvokeOnMainThread(() =>
                {
                    EklenenSatirlar.Add(new EklenenSatirModel
                    {
                        StokKodu = stok.StokKodu,
                        StokAdi = stok.StokAdi,
                        Miktar = miktar,
                        BirimKodu = selectedBirim.BirimKodu
                    });

                    // A free quantity becomes a second line marked " (MF)"; for example, quantity
                    // 5 with MF 1 adds two lines of 5 and 1 in the same unit.
                    if (mfMiktar > 0)
                    {
                        EklenenSatirlar.Add(new EklenenSatirModel
                        {
                            StokKodu = stok.StokKodu,
                            StokAdi = stok.StokAdi + " (MF)",
                            Miktar = mfMiktar,
                            BirimKodu = selectedBirim.BirimKodu
                        });
                    }

                    EklenenSatirlarFrame.IsVisible = EklenenSatirlar.Count > 0;
                });

                miktarEntry.Text = "1";
                mfMiktarEntry.Text = "0";
                // Alanları sıfırlıyoruz.
                miktarEntry.Text = "1";
                mfMiktarEntry.Text = "0";
            }
            catch (Exception ex)
            {
            }
            finally
            {

            }
        }

        /// <summary>
        /// Walks up the Parent chain from start itself, so start is returned if it is already a T;
        /// the result is null when no ancestor matches.
        /// </summary>
        private T FindParent<T>(Element start) where T : Element
        {
            Element current = start;
            while (current != null && !(current is T))
            {
                current = current.Parent;
            }
            return current as T;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Not awaited, and it runs on every appearance, so returning to the page replaces
            // EklenenSatirlar with the server's lines.
            LoadExistingLinesAsync();
        }
        private async Task LoadExistingLinesAsync()
        {
            try
            {
                // Without both document keys nothing is requested and the frame is only made
                // visible.
                if (!string.IsNullOrWhiteSpace(_evrakSeri) && !string.IsNullOrWhiteSpace(_evrakSira))
                {
                    string url = $"{_apiUrl}/api/Siparis/GetEvrakDetay?" +
                                 $"kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}" +
                                 $"&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}" +
                                 $"&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}" +
                                 $"&evrakSeri={_evrakSeri}" +
                                 $"&evrakSira={_evrakSira}" +
                                 $"&musteriKodu={_musteriKodu}" +
                                 $"&alisSatisTipi={_alisSatisTipi}" +
                                 $"&evrakTipi={_evrakTipi}";

                    HttpResponseMessage response = await _httpClient.GetAsync(url);
                    if (response.IsSuccessStatusCode)
                    {
                        string json = await response.Content.ReadAsStringAsync();
                        // Deserialized with Newtonsoft.Json, unlike the other calls; a null result
                        // becomes an empty list.
                        var satirlar = Newtonsoft.Json.JsonConvert.DeserializeObject<List<SiparisDetayModel>>(json)
                                       ?? new List<SiparisDetayModel>();

                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            // Clears before adding, so the list mirrors the server's lines instead
                            // of adding to them; a null Miktar shows as 0.
                            EklenenSatirlar.Clear();
                            foreach (var s in satirlar)
                            {
                                EklenenSatirlar.Add(new EklenenSatirModel
                                {
                                    StokKodu = s.StokKodu,
                                    StokAdi = s.StokAdi,
                                    Miktar = s.Miktar.GetValueOrDefault(),
                                    BirimKodu = s.BirimKodu
                                });
                            }
                            EklenenSatirlarFrame.IsVisible = true;
                        });
                    }
                }
                else
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        EklenenSatirlarFrame.IsVisible = true;
                    });
                }
            }
            catch (Exception ex)
            {
                // Even on failure the frame stays visible with whatever lines it already held.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    EklenenSatirlarFrame.IsVisible = true;
                });
            }
        }

        /// <summary>
        /// Loads the next page for the last search term, which is "%" until a search sets another.
        /// </summary>
        private async void OnRemainingItemsThresholdReached(object sender, EventArgs e)
        {
            if (_isLoading) return;
            await LoadData(_currentSearchTerm);
        }
    }
}
