/*
 * Shows a salesperson's day as a searchable list of customer cards and serves as the starting
 * point for the other pages. LoadRota runs on each appearance and on every date change. It fetches
 * either the route or the allowed customer list into _liste, and Filtrele copies the rows matching
 * the search text into the bound _rotaListesi; a second call fills the route, visit and list
 * counts. Tapping a card opens MusteriDetayPage, and the menu builds its entries from permissions
 * kept in Preferences. The constructor's user, license, GPS code and company values go to the
 * requests and to the pages it opens.
 */
using System.Collections.ObjectModel;
using System.Text.Json;
using MideTra.Convertors;
using MideTra.Models;

namespace MideTra.Pages;

/// <summary>
/// The salesperson's home page (after login, AracKmGirisi and Ziyaret): the day's route with its
/// route and visit counts, the customer card on a row tap, and the menu of the other pages.
/// </summary>
public class RotaPage : ContentPage
{
    /// <summary>
    /// These identity values are sent with every request, as headers through YeniClient and as
    /// query values through Kimlik, and are handed on to the opened pages.
    /// </summary>
    private readonly string _kullaniciAdi;
    private readonly string _lisansNumarasi;
    private readonly string _gpsTakipKodu;
    private readonly string _sirketAdi;

    /// <summary>
    /// _liste holds the full server result and is replaced on each load; _rotaListesi is the
    /// filtered copy the CollectionView shows, rebuilt by Filtrele.
    /// </summary>
    private List<RotaModel> _liste = new List<RotaModel>();
    private readonly ObservableCollection<RotaModel> _rotaListesi = new ObservableCollection<RotaModel>();

    private DatePicker _tarihPicker;
    private Button _menuButton;
    private Label _sayilarLabel;
    private Entry _araEntry;
    private CollectionView _rotaView;

    public RotaPage(string kullaniciAdi, string lisansNumarasi, string gpsTakipKodu, string sirketAdi)
    {
        _kullaniciAdi = kullaniciAdi;
        _lisansNumarasi = lisansNumarasi;
        // AracKmGirisi and Ziyaret pass ""; the code stored at login is used then.
        _gpsTakipKodu = string.IsNullOrEmpty(gpsTakipKodu) ? Preferences.Default.Get("GpsTakipKodu", "") : gpsTakipKodu;
        _sirketAdi = sirketAdi;

        Title = "Rota";

        _tarihPicker = new DatePicker { Date = DateTime.Today, Format = "dd.MM.yyyy", HorizontalOptions = LayoutOptions.FillAndExpand };
        // Picking a date reloads from the server; LoadRota reads the date from this picker.
        _tarihPicker.DateSelected += async (s, e) => await LoadRota();

        _menuButton = new Button { Text = "Menü", BackgroundColor = Colors.DodgerBlue, TextColor = Colors.White };
        _menuButton.Clicked += OnMenuClicked;

        _sayilarLabel = new Label { FontSize = 16, FontAttributes = FontAttributes.Bold, TextColor = Colors.Maroon };

        _araEntry = new Entry { Placeholder = "Müşteri ara", PlaceholderColor = Color.FromArgb("#757575") };
        // Each keystroke refilters the already loaded list locally, without a server call.
        _araEntry.TextChanged += (s, e) => Filtrele();

        // RotaSatiri is called to build each row's view, whose bindings read RotaModel properties
        // by name.
        _rotaView = new CollectionView { ItemsSource = _rotaListesi, SelectionMode = SelectionMode.Single, ItemTemplate = new DataTemplate(RotaSatiri) };
        _rotaView.SelectionChanged += OnMusteriSecildi;

        // There are five rows: the name, the date and menu, the counts, the search box, then the
        // list. The list is the only Star row, so it takes the remaining height.
        var grid = new Grid
        {
            Padding = new Thickness(10),
            RowSpacing = 5,
            RowDefinitions = { new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Star) }
        };
        grid.Add(new Label { Text = "Plasiyer: " + Preferences.Default.Get("PlasiyerAdi", ""), FontSize = 18, FontAttributes = FontAttributes.Bold, TextColor = Colors.DodgerBlue }, 0, 0);
        grid.Add(new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 10, Children = { _tarihPicker, _menuButton } }, 0, 1);
        grid.Add(_sayilarLabel, 0, 2);
        grid.Add(_araEntry, 0, 3);
        grid.Add(_rotaView, 0, 4);
        Content = grid;
    }

    // Reloaded on each return, so a visit saved meanwhile shows in the counts and the rows.
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await LoadRota();
    }

    // Back would return to the login screen, so it asks to log out instead.
    protected override bool OnBackButtonPressed()
    {
        // The override has to answer synchronously, so the confirmation is queued on the
        // dispatcher and true is returned at once to stop the default back navigation; choosing No
        // keeps the user here.
        Dispatcher.Dispatch(async () => await OturumuKapat());
        return true;
    }

    private HttpClient YeniClient()
    {
        // A new client is built per request and disposed by each caller's using; the root comes
        // from ApiSettingsPage.APIURL and each call may take up to 15 seconds.
        var client = new HttpClient(new HttpClientHandler()) { BaseAddress = new Uri(ApiSettingsPage.APIURL), Timeout = TimeSpan.FromSeconds(15) };
        client.DefaultRequestHeaders.Add("LisansNumarasi", _lisansNumarasi);
        client.DefaultRequestHeaders.Add("GpsTakipKodu", _gpsTakipKodu);
        return client;
    }

    /// <summary>
    /// This escaped identity query is shared by every call; a null value is sent as an empty
    /// parameter.
    /// </summary>
    private string Kimlik => $"kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}";

    /// <summary>
    /// The route of the chosen day for the salesperson. With "TumMusteriler" (all customers), or
    /// without a route ("Rota" off), the customer list the server allows the user is shown instead.
    /// </summary>
    private async Task LoadRota()
    {
        string plasiyerKodu = Preferences.Default.Get("PlasiyerKodu", "");
        string tarih = (_tarihPicker.Date ?? DateTime.Today).ToString("yyyy-MM-dd");
        // Route mode needs Rota true and TumMusteriler equal to 0. Rota true with TumMusteriler 1,
        // or Rota false, fetches the customer list instead.
        bool rota = Preferences.Default.Get("Rota", false) && Preferences.Default.Get("TumMusteriler", 0) == 0;
        try
        {
            using (var client = YeniClient())
            {
                var response = await client.GetAsync(rota
                    ? $"api/Rota/GetRota?{Kimlik}&plasiyerKodu={plasiyerKodu}&tarih={tarih}"
                    : $"api/Musteri/GetMusterilerKodUnvan?{Kimlik}");
                if (!response.IsSuccessStatusCode)
                {
                    await DisplayAlert("Hata", rota ? "Rota alınamadı." : "Müşteri listesi alınamadı.", "Tamam");
                    return;
                }
                // Default serializer options are used, so property names must match RotaModel's
                // exactly by case; a JSON null body becomes an empty list.
                _liste = JsonSerializer.Deserialize<List<RotaModel>>(await response.Content.ReadAsStringAsync()) ?? new List<RotaModel>();
                // Filtering right away keeps the current search text applied to the new rows.
                Filtrele();

                // The counts are requested with the salesperson code and date even in
                // customer-list mode; a failed count request leaves the label text from the
                // previous load.
                response = await client.GetAsync($"api/Rota/GetRotaZiyaretSayilari?{Kimlik}&plasiyerKodu={plasiyerKodu}&tarih={tarih}");
                if (response.IsSuccessStatusCode)
                {
                    var sayilar = JsonSerializer.Deserialize<RotaZiyaretResponse>(await response.Content.ReadAsStringAsync());
                    // Liste is the unfiltered count of _liste, not the number of rows the search
                    // leaves visible.
                    _sayilarLabel.Text = $"Rota: {sayilar.RotaSayisi}   Ziyaret: {sayilar.ZiyaretSayisi}   Liste: {_liste.Count}";
                }
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", "Rota yüklenemedi: " + ex.Message, "Tamam");
        }
    }

    private void Filtrele()
    {
        string ara = _araEntry.Text ?? "";
        _rotaListesi.Clear();
        // A row matches when its code, title and second title, joined by spaces, contain the
        // search text, ignoring case in the current culture. An empty search matches every row,
        // because every string contains the empty string.
        foreach (var r in _liste.Where(r => $"{r.MusteriKodu} {r.Unvan} {r.Unvan2}".Contains(ara, StringComparison.CurrentCultureIgnoreCase)))
        {
            _rotaListesi.Add(r);
        }
    }

    private object RotaSatiri()
    {
        Label Etiket(string yol, string bicim = null, bool kalin = false)
        {
            var label = new Label { FontSize = 14, FontAttributes = kalin ? FontAttributes.Bold : FontAttributes.None };
            // TargetNullValue shows a null property as an empty label, and the format turns a
            // value into its display text, e.g. "{0}." turns SiraNo 3 into "3.".
            label.SetBinding(Label.TextProperty, new Binding(yol, stringFormat: bicim) { TargetNullValue = "" });
            return label;
        }

        var kod = Etiket("MusteriKodu", null, true);
        kod.TextColor = Colors.Blue;
        var bakiye = Etiket("Bakiye", "Bakiye: {0:N2}", true);
        // The text color is bound separately to the same Bakiye value through
        // BakiyeColorConverter.
        bakiye.SetBinding(Label.TextColorProperty, new Binding("Bakiye", converter: new BakiyeColorConverter()));
        var gidildi = new Label { FontSize = 14, FontAttributes = FontAttributes.Bold, TextColor = Colors.Green };
        // The label starts with no text and shows "Ziyaret edildi" only while Gidildimi equals 1;
        // any other value leaves it empty.
        gidildi.Triggers.Add(new DataTrigger(typeof(Label)) { Binding = new Binding("Gidildimi"), Value = 1, Setters = { new Setter { Property = Label.TextProperty, Value = "Ziyaret edildi" } } });

        return new Frame
        {
            BorderColor = Colors.LightGray,
            CornerRadius = 10,
            Padding = new Thickness(10),
            Margin = new Thickness(0, 5),
            Content = new StackLayout
            {
                Children =
                {
                    new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 10, Children = { Etiket("SiraNo", "{0}."), kod, gidildi } },
                    Etiket("Unvan", null, true),
                    Etiket("Adres"),
                    new StackLayout { Orientation = StackOrientation.Horizontal, Children = { Etiket("Il", "{0} /"), Etiket("Ilce") } },
                    bakiye
                }
            }
        };
    }

    private async void OnMusteriSecildi(object sender, SelectionChangedEventArgs e)
    {
        // Clearing the selection below raises this event again with an empty selection, which
        // returns here.
        if (e.CurrentSelection.FirstOrDefault() is not RotaModel r)
            return;
        // Deselecting at once lets the same card be tapped again after coming back.
        _rotaView.SelectedItem = null;
        // A card without an address code opens with "0".
        await Navigation.PushAsync(new MusteriDetayPage(_kullaniciAdi, _lisansNumarasi, _gpsTakipKodu, _sirketAdi, r.MusteriKodu, r.Unvan, r.AdresKodu ?? "0", r.Adres, r.Il, r.Ilce));
    }

    /// <summary>The pages nothing else opens, each shown only with the permission stored at login.</summary>
    private async void OnMenuClicked(object sender, EventArgs e)
    {
        // A permission key not stored at login reads as false, so its entry stays hidden.
        bool Izin(string anahtar) => Preferences.Default.Get(anahtar, false);
        var menu = new List<(string Baslik, bool Izin, Func<Task> Ac)>
        {
            ("Raporlar", true, () => Navigation.PushAsync(new RaporlarPage(_lisansNumarasi, _gpsTakipKodu, _kullaniciAdi, _sirketAdi))),
            ("Grafik Raporlar", true, () => Navigation.PushAsync(new GrafikRaporlar.GrafikRaporlarPage(_lisansNumarasi, _gpsTakipKodu, _kullaniciAdi, _sirketAdi))),
            ("Sipariş Sevk / Mal Kabul", Izin("SevkDuzenleme"), () => Navigation.PushAsync(new SiparisSevkKabulBaslangicPage(_lisansNumarasi, _gpsTakipKodu, _kullaniciAdi, _sirketAdi))),
            ("Yeni Depo Transferi", Izin("DepoTransfer"), YeniDepoTransfer),
            ("Sayım", true, () => Navigation.PushAsync(new SayimPage(_kullaniciAdi, _lisansNumarasi, _sirketAdi, true))),
            ("Yeni Müşteri", Izin("YeniMusteri"), () => Navigation.PushAsync(new YeniMusteriPage(_kullaniciAdi, _lisansNumarasi, _sirketAdi))),
            ("Yeni Stok Kartı", Izin("YeniStok"), () => Navigation.PushAsync(new Stok.YeniStokPage(_kullaniciAdi, _lisansNumarasi, _sirketAdi))),
            ("Hatırlatmalar", true, () => Navigation.PushAsync(new HatirlatmaListPage(_kullaniciAdi, _lisansNumarasi, _sirketAdi))),
            ("Mesajlar", true, () => Navigation.PushAsync(new ChatPage(_kullaniciAdi, _kullaniciAdi, _lisansNumarasi, _sirketAdi))),
            ("Plasiyerler Nerede", true, () => Navigation.PushAsync(new PlasiyerlerNeredePage(_kullaniciAdi, _lisansNumarasi, _sirketAdi))),
            ("Rota Simülasyonu", true, () => Navigation.PushAsync(new SimulationPage(_kullaniciAdi, _lisansNumarasi, _sirketAdi))),
            ("Hızlı Satış", Izin("Satis"), HizliSatis),
            ("Araç KM Girişi", Preferences.Default.Get("Acilis", "").Contains("KM"), () => Navigation.PushAsync(new AracKmGirisi(_kullaniciAdi, _lisansNumarasi, _sirketAdi))),
            ("API Ayarları", true, async () => Application.Current.MainPage = new NavigationPage(new ApiSettingsPage())),
            ("Oturumu Kapat", true, OturumuKapat),
        };
        // Only permitted titles are offered; cancelling or dismissing returns a value that no
        // entry matches.
        var secim = await DisplayActionSheet("Menü", "İptal", null, menu.Where(m => m.Izin).Select(m => m.Baslik).ToArray());
        // With no match, FirstOrDefault returns the default tuple, whose Ac is null, so nothing
        // opens.
        var secilen = menu.FirstOrDefault(m => m.Izin && m.Baslik == secim);
        if (secilen.Ac != null)
        {
            await secilen.Ac();
        }
    }

    // Quick sale to the walk-in customer PA, as login opens it for quick-sale users.
    private async Task HizliSatis()
    {
        // GetMusteriDetay has already shown an alert when it returns null, so a failed lookup
        // simply opens nothing.
        var musteriDetay = await GetMusteriDetay("PA");
        if (musteriDetay != null)
        {
            await Navigation.PushAsync(new Fatura.HizliSatisFaturaPage(_kullaniciAdi, _lisansNumarasi, _sirketAdi, "PA", "0", "PERAKENDE ALICILAR", "", "", "SATIS", "FATURA", "CIKIS", "NORMAL", musteriDetay, true));
        }
    }

    // A new transfer is made on the salesperson's own card, like expenses (MusteriDetay masraf).
    private async Task YeniDepoTransfer()
    {
        string plasiyerKodu = Preferences.Default.Get("PlasiyerKodu", "");
        // The salesperson code stored at login is used as the customer code; when it is missing,
        // the lookup is made with an empty code.
        var musteriDetay = await GetMusteriDetay(plasiyerKodu);
        if (musteriDetay != null)
        {
            await Navigation.PushAsync(new DepoTransferPage(_kullaniciAdi, _lisansNumarasi, _sirketAdi, plasiyerKodu, "0", musteriDetay.Unvan, musteriDetay.Adres, $"{musteriDetay.Il}/{musteriDetay.Ilce}", "SATIS", "DEPOTRANSFER", "CIKIS", "NORMAL", musteriDetay, true));
        }
    }

    private async Task<MusteriDetayModel> GetMusteriDetay(string musteriKodu)
    {
        try
        {
            using (var client = YeniClient())
            {
                var response = await client.GetAsync($"api/Musteri/GetMusteriDetayByMusteriKoduAdresKodu?{Kimlik}&musteriKodu={musteriKodu}&adresKodu=0");
                if (response.IsSuccessStatusCode)
                {
                    // Property matching is case-insensitive here, and only the first record of the
                    // returned list is used.
                    var detayList = JsonSerializer.Deserialize<List<MusteriDetayModel>>(await response.Content.ReadAsStringAsync(), new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
                    if (detayList != null && detayList.Count > 0)
                    {
                        return detayList[0];
                    }
                }
            }
            // This is reached when the status is not a success or the list is empty; both cases
            // end in null below.
            await DisplayAlert("Hata", "Müşteri detayları alınamadı.", "Tamam");
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", "Müşteri detayları alınamadı: " + ex.Message, "Tamam");
        }
        return null;
    }

    private async Task OturumuKapat()
    {
        if (await DisplayAlert("Oturumu Kapat", "Oturumu kapatmak istediğinize emin misiniz?", "Evet", "Hayır"))
        {
            // Replacing MainPage drops the whole navigation stack, so Back cannot return to this
            // page after logout.
            Application.Current.MainPage = new NavigationPage(new LoginPage());
        }
    }
}
