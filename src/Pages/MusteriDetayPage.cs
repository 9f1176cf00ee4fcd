// The customer card's constructor, fields and loaders (the pieces MusteriDetayPage.Menu.cs,
// .VisitsAndReturns.cs and .ReminderDelete.cs use them; the layout is in MusteriDetayPage.Layout.cs).
using System.Collections.ObjectModel;
using System.Text.Json;
using Microsoft.Maui.Controls.Maps;
using Microsoft.Maui.Maps;
using MideTra.Models;

namespace MideTra.Pages
{
    public partial class MusteriDetayPage : ContentPage
    {
        private readonly string _kullaniciAdi;
        private readonly string _lisansNumarasi;
        private readonly string _gpsTakipKodu;
        private readonly string _sirketAdi;
        private readonly string _musteriKodu;
        private readonly string _unvan;
        private readonly string _adresKodu;
        private MusteriDetayModel _musteriDetayModel;
        /// <summary>
        /// Set to true only when LoadMusteriDetails gets through the card, the balance and the map
        /// without returning early or throwing. It is also set when the customer has no
        /// coordinates.
        /// </summary>
        private bool musteriDetayGosterildimi;
        // Distance from the device to the customer in metres, for the "Mesafe" rule of the actions.
        private double musteriyeOlanMesafe;

        /// <summary>
        /// Bound through BindingContext = this. Being an ObservableCollection, each Clear and Add
        /// in LoadHatirlatmalar shows on screen as it happens.
        /// </summary>
        public ObservableCollection<HatirlatmaModel> Hatirlatmalar { get; set; } = new ObservableCollection<HatirlatmaModel>();

        /// <summary>
        /// Opened from a route row (RotaPage) and, for a customer who logs in, from LoginPage. The
        /// GPS code is "" when the caller has none; the one stored at login is taken then.
        /// </summary>
        public MusteriDetayPage(string kullaniciAdi, string lisansNumarasi, string gpsTakipKodu, string sirketAdi,
            string musteriKodu, string unvan, string adresKodu, string adres, string il, string ilce)
        {
            _kullaniciAdi = kullaniciAdi;
            _lisansNumarasi = lisansNumarasi;
            _gpsTakipKodu = string.IsNullOrEmpty(gpsTakipKodu) ? Preferences.Default.Get("GpsTakipKodu", "") : gpsTakipKodu;
            _sirketAdi = sirketAdi;
            _musteriKodu = musteriKodu;
            _unvan = unvan;
            // An empty or null address code is sent to the server as "0", so the detail query
            // always carries an adresKodu value.
            _adresKodu = string.IsNullOrEmpty(adresKodu) ? "0" : adresKodu;

            InitializeComponent();
            // The page is its own binding source, so bindings to Hatirlatmalar resolve against
            // this instance.
            BindingContext = this;

            // These labels first show the caller's values so the card isn't blank while loading.
            // LoadMusteriDetails overwrites them with the server's values when its first call
            // succeeds.
            MusteriKoduLabel.Text = musteriKodu;
            UnvanLabel.Text = unvan;
            AdresLabel.Text = adres;
            IlIlceLabel.Text = $"{il}/{ilce}";
            // "Tanımsız" is shown when no "Plaka" preference is stored.
            AracPlaLabel.Text = "Araç Plaka: " + Preferences.Default.Get("Plaka", "Tanımsız");

            // The distance rule needs the customer's position, so the card is loaded at once.
            _ = LoadMusteriDetails();
            // Runs alongside LoadMusteriDetails; neither waits for the other.
            LoadHatirlatmalar();
        }

        /// <summary>
        /// Loads the customer's card and balance, fills the summary and the detail panel, puts the
        /// customer and the device on the map and measures musteriyeOlanMesafe.
        /// </summary>
        private async Task LoadMusteriDetails()
        {
            try
            {
                using (var client = new HttpClient(new HttpClientHandler()))
                {
                    client.BaseAddress = new Uri(ApiSettingsPage.APIURL);
                    // Both requests below go through this client, so both carry the licence and
                    // GPS headers.
                    client.DefaultRequestHeaders.Add("LisansNumarasi", _lisansNumarasi);
                    client.DefaultRequestHeaders.Add("GpsTakipKodu", _gpsTakipKodu);
                    // Shared identity query string for the detail call and the balance call. The
                    // detail call appends adresKodu to it.
                    string kimlik = $"kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&musteriKodu={_musteriKodu}";

                    var response = await client.GetAsync($"api/Musteri/GetMusteriDetayByMusteriKoduAdresKodu?{kimlik}&adresKodu={_adresKodu}");
                    // A failed status and an empty list both give the same alert and return before
                    // the map and musteriDetayGosterildimi are touched.
                    if (!response.IsSuccessStatusCode)
                    {
                        await DisplayAlert("Hata", "Müşteri detayları alınamadı.", "Tamam");
                        return;
                    }
                    // Case-insensitive, so the server's property casing need not match
                    // MusteriDetayModel.
                    var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
                    var detayList = JsonSerializer.Deserialize<List<MusteriDetayModel>>(await response.Content.ReadAsStringAsync(), options);
                    if (detayList == null || detayList.Count == 0)
                    {
                        await DisplayAlert("Hata", "Müşteri detayları alınamadı.", "Tamam");
                        return;
                    }
                    // Only the first row is used when the server returns several.
                    var d = _musteriDetayModel = detayList[0];

                    MusteriKoduLabel.Text = d.MusteriKodu;
                    UnvanLabel.Text = d.Unvan;
                    AdresLabel.Text = d.Adres;
                    IlIlceLabel.Text = $"{d.Il}/{d.Ilce}";
                    // A provisional balance from the card, 0 when BAKIYE is null. The
                    // GetMusteriBakiye call below replaces it when that call succeeds.
                    BakiyeLabel.Text = $"Bakiye: {d.BAKIYE ?? 0:N2} TL";
                    EArsivEFaturaLabel.Text = "E-Belge Durumu: " + (d.EFatura == 1 ? "E-Fatura" : "E-Arşiv");

                    // Turns the 1/0 and bool flags into "Evet"/"Hayır" for the detail panel.
                    string evetHayir(bool b) => b ? "Evet" : "Hayır";
                    AciklamaLabel.Text = d.Aciklama;
                    PlasiyerKoduLabel.Text = d.PlasiyerKodu;
                    VergiDairesiLabel.Text = d.VergiDairesi;
                    VergiNumarasiLabel.Text = d.VergiNumarasi;
                    TcKimlikNoLabel.Text = d.TcKimlikNo;
                    PostaKoduLabel.Text = d.PostaKodu;
                    IskontoKoduLabel.Text = d.IskontoKodu;
                    SektorKoduLabel.Text = d.SektorKodu;
                    RiskSiniriLabel.Text = d.RiskSiniri.ToString("N2");
                    TeminatiLabel.Text = d.Teminati.ToString("N2");
                    IskontoOraniLabel.Text = d.IskontoOrani.ToString();
                    IskontoOrani2Label.Text = d.IskontoOrani2.ToString();
                    IskontoOrani3Label.Text = d.IskontoOrani3.ToString();
                    OrtalamaVadeLabel.Text = d.OrtalamaVade.ToString();
                    VadeOraniLabel.Text = d.VadeOrani.ToString();
                    OzelKoduLabel.Text = d.OzelKodu;
                    EmailLabel.Text = d.Email;
                    WebLabel.Text = d.Web;
                    GsmLabel.Text = d.Gsm;
                    ResmiLabel.Text = evetHayir(d.Resmi == 1);
                    EFaturaLabel.Text = evetHayir(d.EFatura == 1);
                    EFaturaTipiLabel.Text = d.EFaturaTipi.ToString();
                    AnaCariLabel.Text = evetHayir(d.AnaCari == 1);
                    AnaCariKoduLabel.Text = d.AnaMusteriKodu;
                    AcilisSaatiLabel.Text = d.AcilisSaati.ToString("HH:mm");
                    KapanisSaatiLabel.Text = d.KapanisSaati.ToString("HH:mm");
                    TeslimSaatiLabel.Text = d.TeslimSaati.ToString("HH:mm");
                    DemirbasLabel.Text = d.Demirbas;
                    DovizTuruLabel.Text = d.DovizTuru;
                    CalismaDovizTipiLabel.Text = d.CalismaDovizTipi;
                    CalismaDovizTipiAdiLabel.Text = d.CalismaDovizTipiAdi;
                    AktifLabel.Text = evetHayir(d.Aktif);
                    SatisDursunLabel.Text = evetHayir(d.SatisDursun);
                    // Trim drops the joining space when one part is empty: with a bank name and no
                    // branch the label shows just the name, and with neither it is empty.
                    Banka1Label.Text = $"{d.BankaAdi1} {d.BankaSube1}".Trim();
                    Banka1IBANLabel.Text = d.BankaHesap1;
                    Banka2Label.Text = $"{d.BankaAdi2} {d.BankaSube2}".Trim();
                    Banka12BANLabel.Text = d.BankaHesap2;
                    Banka3Label.Text = $"{d.BankaAdi3} {d.BankaSube3}".Trim();
                    Banka3IBANLabel.Text = d.BankaHesap3;

                    // A failed status here is ignored and the card's balance from above stays on
                    // screen.
                    response = await client.GetAsync($"api/Musteri/GetMusteriBakiye?{kimlik}");
                    if (response.IsSuccessStatusCode)
                    {
                        // No serializer options here, and dictionary lookup is case-sensitive, so
                        // the key must be exactly "BAKIYE" for the label to change.
                        var bakiyeList = JsonSerializer.Deserialize<List<Dictionary<string, double>>>(await response.Content.ReadAsStringAsync());
                        if (bakiyeList != null && bakiyeList.Count > 0 && bakiyeList[0].TryGetValue("BAKIYE", out double bakiye))
                        {
                            BakiyeLabel.Text = $"Bakiye: {bakiye:N2} TL";
                        }
                    }

                    // Cleared first so a second load doesn't leave duplicate pins.
                    MusteriMap.Pins.Clear();
                    // Without both coordinates there are no pins, the map isn't moved and
                    // musteriyeOlanMesafe keeps its previous value (0 on the first load).
                    if (d.Enlem != null && d.Boylam != null)
                    {
                        var musteriKonumu = new Location(d.Enlem.Value, d.Boylam.Value);
                        MusteriMap.Pins.Add(new Pin { Label = $"Müşteri Kodu: {d.MusteriKodu}, Ünvan: {d.Unvan}", Address = $"{d.Adres}, {d.Il}, {d.Ilce}", Type = PinType.Place, Location = musteriKonumu });
                        // Centres the map on the customer with a 1 km radius.
                        MusteriMap.MoveToRegion(MapSpan.FromCenterAndRadius(musteriKonumu, Distance.FromKilometers(1)));

                        // Uses the cached last known position; it can be null or old. When it is
                        // null, only the customer pin is shown and the distance is not measured.
                        var konum = await Geolocation.GetLastKnownLocationAsync();
                        if (konum != null)
                        {
                            MusteriMap.Pins.Add(new Pin { Label = "Mevcut Konumunuz", Type = PinType.Place, Location = new Location(konum.Latitude, konum.Longitude) });
                            // CalculateDistance gives kilometres, so it is scaled to metres. For
                            // example, 0.35 km becomes 350, and the label shows "Mesafe: 350
                            // metre".
                            musteriyeOlanMesafe = Location.CalculateDistance(konum, musteriKonumu, DistanceUnits.Kilometers) * 1000;
                            MesafeLabel.Text = $"Mesafe: {musteriyeOlanMesafe:F0} metre";
                        }
                    }
                    musteriDetayGosterildimi = true;
                }
            }
            catch (Exception ex)
            {
                // Any exception, including a network or JSON failure, ends here, so
                // musteriDetayGosterildimi stays false.
                await DisplayAlert("Hata", "Müşteri detayları yüklenemedi: " + ex.Message, "Tamam");
            }
        }

        /// <summary>The user's reminders for this customer.</summary>
        private async void LoadHatirlatmalar()
        {
            try
            {
                using (var client = new HttpClient(new HttpClientHandler()))
                {
                    // Fetches all of the user's reminders; the filtering to this customer happens
                    // on the client below.
                    var response = await client.GetAsync($"{ApiSettingsPage.APIURL}/api/Hatirlatma/GetHatirlatmalar?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}");
                    // On a failed status the list is left as it was and no alert is shown.
                    if (response.IsSuccessStatusCode)
                    {
                        // Default options are case-sensitive, so the JSON property names must
                        // match HatirlatmaModel exactly.
                        var hatirlatmalar = JsonSerializer.Deserialize<List<HatirlatmaModel>>(await response.Content.ReadAsStringAsync());
                        // Cleared before refilling so a reload replaces the rows instead of adding
                        // to them.
                        Hatirlatmalar.Clear();
                        // Keeps only the reminders whose MUSTERIKODU equals this page's customer
                        // code exactly.
                        foreach (var hatirlatma in hatirlatmalar.Where(h => h.MUSTERIKODU == _musteriKodu))
                        {
                            Hatirlatmalar.Add(hatirlatma);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Hata", "Hatırlatma listesi yüklenemedi: " + ex.Message, "Tamam");
            }
        }

        /// <summary>One reminder row: text, date, and its edit and delete buttons.</summary>
        object LoadDataTemplate()
        {
            // Each call builds a fresh view tree. Its bindings are resolved against the row's
            // item, so the paths are that item's property names.
            var aciklama = new Label { FontSize = 14 };
            aciklama.SetBinding(Label.TextProperty, "ACIKLAMA");
            var tarih = new Label { FontSize = 14 };
            // The date is shown as day.month.year after "Tarih: ".
            tarih.SetBinding(Label.TextProperty, new Binding("TARIH", stringFormat: "Tarih: {0:dd.MM.yyyy}"));

            Button RowButton(string text, EventHandler clicked)
            {
                var button = new Button { Text = text, BackgroundColor = Colors.Purple, TextColor = Colors.White, HeightRequest = 40 };
                // Binds CommandParameter to the row item itself, so the click handlers can get the
                // reminder from the sender button.
                button.SetBinding(Button.CommandParameterProperty, ".");
                button.Clicked += clicked;
                return button;
            }

            // The object return type fits the factory form DataTemplate(Func<object>) takes.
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
                        aciklama,
                        tarih,
                        new StackLayout
                        {
                            Orientation = StackOrientation.Horizontal,
                            Children = { RowButton("Düzenle", OnEditHatirlatmaClicked), RowButton("Sil", OnDeleteHatirlatmaClicked) }
                        }
                    }
                }
            };
        }
    }
}
