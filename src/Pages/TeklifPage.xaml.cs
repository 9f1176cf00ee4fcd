using Microsoft.Maui.Controls;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using MideTra.Models;
using Newtonsoft.Json;

namespace MideTra.Pages;
// Quotation page: the code-behind of TeklifPage.xaml, modelled on the order page (SiparisPage)
// with the quotation endpoints api/Teklif/... (same shapes as api/Siparis/...). A quotation moves
// no stock and no balance, so the order's stock, risk and campaign steps are not here.
public partial class TeklifPage : TabbedPage
{
    private readonly string _kullaniciAdi;
    private readonly string _lisansNumarasi;
    private readonly string _sirketAdi;
    private readonly string _musteriKodu;
    private readonly string _adresKodu;
    private readonly string _unvan;
    private readonly string _adres;
    private readonly string _ilIlce;
    private readonly string _alisSatisTipi;
    private readonly string _girisCikisTipi;
    private readonly string _normalIade;
    private readonly string _evrakTipi;
    private readonly string _apiUrl;
    private readonly MusteriDetayModel _musteriDetay;
    private double enlem;
    private double boylam;
    private int secilenDepoNo;
    private string _odemeTipi = "ACIK";
    private bool _eklemeYapiliyor;
    private bool isSearching;
    private bool isBarkodOkuyucuKullaniyor;

    private void Ayarla<T>(ref T alan, T deger, [CallerMemberName] string ad = null)
    {
        alan = deger;
        OnPropertyChanged(ad);
    }
    DateTime _evrakTarihi, _teslimTarihi, _odemeTarihi;
    public DateTime EvrakTarihi { get => _evrakTarihi; set => Ayarla(ref _evrakTarihi, value); }
    public DateTime TeslimTarihi { get => _teslimTarihi; set => Ayarla(ref _teslimTarihi, value); }
    public DateTime OdemeTarihi { get => _odemeTarihi; set => Ayarla(ref _odemeTarihi, value); }
    public DateTime BugunTarihi { get; set; } = DateTime.Today;
    double _iskontosuzAraToplam, _araToplam, _iskontoToplami, _kdvToplami, _genelToplam;
    public double IskontosuzAraToplam { get => _iskontosuzAraToplam; set => Ayarla(ref _iskontosuzAraToplam, value); }
    public double AraToplam { get => _araToplam; set => Ayarla(ref _araToplam, value); }
    public double IskontoToplami { get => _iskontoToplami; set => Ayarla(ref _iskontoToplami, value); }
    public double KDVToplami { get => _kdvToplami; set => Ayarla(ref _kdvToplami, value); }
    public double GenelToplam { get => _genelToplam; set => Ayarla(ref _genelToplam, value); }
    public bool YeniEvrakmi { get; set; }
    public bool Kaydedildimi { get; set; }
    public bool Aktarildi { get; set; }
    public bool Iptal { get; set; }
    public int YazdirmaSayisi { get; set; }
    public Command EkleSatirCommand => new Command(EkleSatir);
    public ObservableCollection<TeklifDetayModel> EklenenSatirlar { get; } = new ObservableCollection<TeklifDetayModel>();
    public ObservableCollection<DepoModel> DepoListesi { get; } = new ObservableCollection<DepoModel>();
    public ObservableCollection<BirimModel> BirimListesi { get; } = new ObservableCollection<BirimModel>();

    /// <summary>
    /// New quotation for a customer (MusteriDetay): the same 14 values as a new order.
    /// </summary>
    public TeklifPage(string kullaniciAdi, string lisansNumarasi, string sirketAdi, string musteriKodu, string adresKodu, string unvan, string adres, string ilIlce, string alisSatisTipi, string evrakTipi, string girisCikisTipi, string normalIade, MusteriDetayModel musteriDetay, bool yeniEvrakmi)
    {
        InitializeComponent();
        _kullaniciAdi = kullaniciAdi;
        _lisansNumarasi = lisansNumarasi;
        _sirketAdi = sirketAdi;
        _musteriKodu = musteriKodu;
        _adresKodu = adresKodu;
        _unvan = unvan;
        _adres = adres;
        _ilIlce = ilIlce;
        _alisSatisTipi = alisSatisTipi;
        _evrakTipi = evrakTipi;
        _girisCikisTipi = girisCikisTipi;
        _normalIade = normalIade;
        _musteriDetay = musteriDetay;
        _apiUrl = ApiSettingsPage.APIURL;
        YeniEvrakmi = yeniEvrakmi;
        SayfaHazirla();
        MusteriKoduLabel.Text = musteriKodu;
        UnvanLabel.Text = unvan;
        AdresLabel.Text = adres;
        IlIlceLabel.Text = ilIlce;
        InitializeTeklifPage();
    }

    /// <summary>
    /// Saved quotation (RaporlarPage): the customer comes from the quotation and its detail.
    /// </summary>
    public TeklifPage(string kullaniciAdi, string lisansNumarasi, string sirketAdi, TeklifMasterModel teklifMasterModel, MusteriDetayModel musteriDetay, bool yeniEvrakmi)
    {
        InitializeComponent();
        _kullaniciAdi = kullaniciAdi;
        _lisansNumarasi = lisansNumarasi;
        _sirketAdi = sirketAdi;
        _musteriKodu = teklifMasterModel.MusteriKodu;
        _adresKodu = teklifMasterModel.AdresNo.ToString();
        _unvan = teklifMasterModel.Unvan;
        _adres = musteriDetay.Adres;
        _ilIlce = musteriDetay.Il + "\\" + musteriDetay.Ilce;
        _alisSatisTipi = teklifMasterModel.Tipi;
        _evrakTipi = teklifMasterModel.EvrakTipi;
        _girisCikisTipi = teklifMasterModel.Tipi == "SATIS" ? "CIKIS" : "GIRIS";
        _normalIade = teklifMasterModel.NormalIade;
        _musteriDetay = musteriDetay;
        _apiUrl = ApiSettingsPage.APIURL;
        YeniEvrakmi = yeniEvrakmi;
        SayfaHazirla();
        MusteriKoduLabel.Text = musteriDetay.MusteriKodu;
        UnvanLabel.Text = musteriDetay.Unvan;
        AdresLabel.Text = musteriDetay.Adres;
        IlIlceLabel.Text = _ilIlce;
        LoadDataAsync(teklifMasterModel);
    }

    private void SayfaHazirla()
    {
        BindingContext = this;
        EvrakTarihi = TeslimTarihi = OdemeTarihi = BugunTarihi;
        EvrakTarihiPicker.Date = TeslimTarihiPicker.Date = OdemeTarihiPicker.Date = BugunTarihi;
    }

    /// <summary>Saved quotation: pickers first, then its series/number and header values.</summary>
    private async Task LoadDataAsync(TeklifMasterModel teklifMasterModel)
    {
        try
        {
            await InitializeTeklifPageEskiEvrak();
            EvrakSeriEntry.Text = teklifMasterModel.EvrakSeri;
            EvrakSiraEntry.Text = teklifMasterModel.EvrakSira.ToString();
            EvrakTarihi = teklifMasterModel.Tarih ?? DateTime.Today;
            TeslimTarihi = teklifMasterModel.TeslimTarihi ?? DateTime.Today;
            OdemeTarihi = teklifMasterModel.OdemeTarihi ?? DateTime.Today;
            EvrakTarihiPicker.Date = EvrakTarihi;
            TeslimTarihiPicker.Date = TeslimTarihi;
            OdemeTarihiPicker.Date = OdemeTarihi;
            Kaydedildimi = true;
            YazdirmaSayisi = teklifMasterModel.YazdirmaSayisi ?? 0;
            SetPickerValues(teklifMasterModel);
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", "Veriler yüklenirken bir hata oluştu: " + ex.Message, "Tamam");
        }
    }

    private async Task InitializeTeklifPage()
    {
        try
        {
            await LoadEvrakSeri();
            await LoadEvrakSiraNo();
            await InitializeTeklifPageEskiEvrak();
            if (OdemeTipiPicker.Items.Count > 0 && OdemeTipiPicker.SelectedIndex < 0)
            {
                OdemeTipiPicker.SelectedIndex = 0;
            }
            OdemeTarihiPicker.Date = OdemeTarihiPicker.Date.Value.AddDays(_musteriDetay.OrtalamaVade);
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", $"Veriler yüklenirken bir hata oluştu: {ex.Message}", "Tamam");
        }
    }

    private async Task InitializeTeklifPageEskiEvrak()
    {
        try
        {
            OzelKodPicker.ItemsSource = await ListeGetir<OzelKodModel, string>("api/OzelKod/GetOzelKodlar", o => o.KOD);
            OdemeTipiPicker.ItemsSource = await ListeGetir<OdemeTipiModel, string>("api/Tahsilat/GetOdemeTipleri", o => o.ADI);
            DovizTipiPicker.ItemsSource = await ListeGetir<DovizTipiModel, string>("api/Tahsilat/GetDovizTipleri", d => d.ADI);
            await LoadDepolarAsync();
            OzelKodPicker.SelectedItem = _musteriDetay.OzelKodu;
            DovizTipiPicker.SelectedItem = _musteriDetay.DovizTuru;
            if (DovizTipiPicker.Items.Count == 1)
            {
                DovizTipiPicker.SelectedIndex = 0;
            }
            BakiyeLabel.Text = $"Bakiye: {_musteriDetay.BAKIYE:N2} TL";
            await LoadSatirlarAsync();
            await LoadToplamlarAsync();
            await GetLocationAsync();
            await EvrakUstBilgiKilitlemeIslemleri();
            bool fiyat = Preferences.Default.Get(nameof(SistemAyarlariModel.FiyataMudahale), false);
            bool iskonto = Preferences.Default.Get(nameof(SistemAyarlariModel.IskontoMudahale), false);
            KdvEntry.IsEnabled = FiyatLabel.IsEnabled = fiyat;
            Iskonto1.IsEnabled = Iskonto2.IsEnabled = Iskonto3.IsEnabled = Iskonto4.IsEnabled = iskonto;
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", $"Veriler yüklenirken bir hata oluştu: {ex.Message}", "Tamam");
        }
    }

    /// <summary>Preselects and locks the saved quotation's warehouse, currency and special code.</summary>
    private void SetPickerValues(TeklifMasterModel teklifMasterModel)
    {
        var depo = DepoListesi.FirstOrDefault(d => d.DepoKodu == teklifMasterModel.DepoKodu);
        if (depo != null)
        {
            DepoPicker.SelectedItem = depo;
            DepoPicker.IsEnabled = false;
        }
        int index = OdemeTipiPicker.Items.IndexOf(teklifMasterModel.OdemeTipi);
        if (index >= 0) OdemeTipiPicker.SelectedIndex = index;
        index = DovizTipiPicker.Items.IndexOf(teklifMasterModel.DovizTipi);
        if (index >= 0)
        {
            DovizTipiPicker.SelectedIndex = index;
            DovizTipiPicker.IsEnabled = false;
        }
        index = OzelKodPicker.Items.IndexOf(teklifMasterModel.OzelKod);
        if (index >= 0)
        {
            OzelKodPicker.SelectedIndex = index;
            OzelKodPicker.IsEnabled = false;
        }
    }

    /// <summary>Header fields stay editable only while the quotation has no lines.</summary>
    private async Task EvrakUstBilgiKilitlemeIslemleri()
    {
        bool satirYok = EklenenSatirlar.Count == 0;
        EvrakSeriEntry.IsEnabled = EvrakSiraEntry.IsEnabled = EvrakTarihiPicker.IsEnabled = satirYok;
        TeslimTarihiPicker.IsEnabled = DovizTipiPicker.IsEnabled = OdemeTarihiPicker.IsEnabled = OzelKodPicker.IsEnabled = satirYok;
        if (!satirYok)
        {
            DepoPicker.IsEnabled = false;
            OdemeTipiPicker.IsEnabled = false;
        }
        IptalLabel.Text = "İptal Durumu: " + (Iptal ? "Evet" : "Hayır");
        AktarildiLabel.Text = "Aktarıldı Durumu: " + (Aktarildi ? "Evet" : "Hayır");
        YazdirildiLabel.Text = "Yazdırma Durumu: " + (YazdirmaSayisi == 0 ? "Hayır" : "Evet") + " :" + YazdirmaSayisi + " Kez";
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await LoadSatirlarAsync();
        await LoadToplamlarAsync();
        await EvrakUstBilgiKilitlemeIslemleri();
    }

    private string Kimlik => $"kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}";
    private string EvrakAnahtari => $"evrakSeri={EvrakSeriEntry.Text}&evrakSira={EvrakSiraEntry.Text}&musteriKodu={MusteriKoduLabel.Text}&alisSatisTipi={_alisSatisTipi}&evrakTipi={_evrakTipi}&normalIade={_normalIade}";

    /// <summary>GET with a 15-second timeout; null when the call fails or is refused.</summary>
    private async Task<string> GetAsync(string yolVeSorgu)
    {
        using var client = new HttpClient(new HttpClientHandler()) { Timeout = TimeSpan.FromSeconds(15) };
        var response = await client.GetAsync($"{_apiUrl}/{yolVeSorgu}");
        return response.IsSuccessStatusCode ? await response.Content.ReadAsStringAsync() : null;
    }

    /// <summary>A list endpoint projected to the picker texts; empty (with an alert) on failure.</summary>
    private async Task<List<TSonuc>> ListeGetir<T, TSonuc>(string yol, Func<T, TSonuc> secici)
    {
        try
        {
            var json = await GetAsync($"{yol}?{Kimlik}");
            if (json != null)
                return System.Text.Json.JsonSerializer.Deserialize<List<T>>(json).Select(secici).ToList();
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", "Liste yüklenemedi: " + ex.Message, "Tamam");
        }
        return new List<TSonuc>();
    }

    private async Task LoadEvrakSeri()
    {
        try
        {
            var json = await GetAsync($"api/Teklif/GetSonEvrakSeri?{Kimlik}") ?? throw new Exception("Evrak Serisi alınamadı.");
            EvrakSeriEntry.Text = JsonDocument.Parse(json).RootElement[0].GetProperty("SONUC").GetString();
        }
        catch (Exception ex)
        {
            EvrakSeriEntry.Text = "TEK-" + _kullaniciAdi;
            await DisplayAlert("Hata", "Evrak Serisi yüklenemedi: " + ex.Message, "Tamam");
        }
    }

    private async Task LoadEvrakSiraNo()
    {
        try
        {
            var json = await GetAsync($"api/Teklif/GetSonEvrakSira?{Kimlik}&evrakSeri={EvrakSeriEntry.Text}") ?? throw new Exception("Evrak Sıra No alınamadı.");
            EvrakSiraEntry.Text = (JsonDocument.Parse(json).RootElement[0].GetProperty("SONUC").GetInt64() + 1).ToString();
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", "Evrak Sıra No yüklenemedi: " + ex.Message, "Tamam");
        }
    }

    /// <summary>Warehouses; the user's order warehouse (else issuing one) is preselected.</summary>
    private async Task LoadDepolarAsync()
    {
        try
        {
            var json = await GetAsync($"api/Depo/GetDepolarKaynak?{Kimlik}");
            if (json == null)
            {
                await DisplayAlert("Hata", "Depolar yüklenemedi", "Tamam");
                return;
            }
            DepoListesi.Clear();
            foreach (var depo in System.Text.Json.JsonSerializer.Deserialize<List<DepoModel>>(json))
            {
                depo.DepoKodu = int.TryParse(depo.DepoKodu, out int kod) ? kod.ToString() : "0";
                DepoListesi.Add(depo);
            }
            var varsayilan = Preferences.Default.Get("PlasiyerSiparisDepo", Preferences.Default.Get("PlasiyerCikisDepo", "0"));
            var secilen = DepoListesi.FirstOrDefault(d => d.DepoKodu == varsayilan);
            if (secilen != null)
            {
                DepoPicker.SelectedItem = secilen;
                DepoPicker.IsEnabled = DepoListesi.Count > 1;
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", "Depolar yüklenirken hata oluştu: " + ex.Message, "Tamam");
        }
    }

    /// <summary>The quotation's lines for the series and number shown.</summary>
    private async Task LoadSatirlarAsync()
    {
        try
        {
            var json = await GetAsync($"api/Teklif/GetEvrakDetay?{Kimlik}&{EvrakAnahtari}");
            if (json == null) return;
            var satirlar = JsonConvert.DeserializeObject<List<TeklifDetayModel>>(json) ?? new List<TeklifDetayModel>();
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                EklenenSatirlar.Clear();
                foreach (var satir in satirlar)
                {
                    EklenenSatirlar.Add(satir);
                }
            });
        }
        catch (Exception)
        {
        }
    }

    /// <summary>Totals and status of the quotation; a missing quotation resets them to zero.</summary>
    private async Task LoadToplamlarAsync()
    {
        try
        {
            var json = await GetAsync($"api/Teklif/GetEvrakMaster?{Kimlik}&{EvrakAnahtari}");
            var model = json == null ? null : JsonConvert.DeserializeObject<TeklifMasterModel>(json);
            IskontosuzAraToplam = model?.IskontosuzAraToplam ?? 0;
            AraToplam = model?.AraToplam ?? 0;
            IskontoToplami = model?.UrunIskontosuToplami ?? 0;
            KDVToplami = model?.KDVTutari ?? 0;
            GenelToplam = model?.GenelToplam ?? 0;
            Aktarildi = model?.Aktarildi ?? false;
            Iptal = model?.Iptal ?? false;
            YazdirmaSayisi = model?.YazdirmaSayisi ?? 0;
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", "Bir hata oluştu: " + ex.Message, "Tamam");
        }
    }

    private async Task LoadStokBirimleri(string stokKodu)
    {
        try
        {
            var json = await GetAsync($"api/Stok/GetStokBirimleri?{Kimlik}&stokKodu={stokKodu}");
            var birimler = json == null ? null : System.Text.Json.JsonSerializer.Deserialize<List<BirimModel>>(json);
            if (birimler == null || birimler.Count == 0)
            {
                await DisplayAlert("Bilgi", "Seçilen stok kodu için birim bilgisi bulunamadı.", "Tamam");
                return;
            }
            BirimListesi.Clear();
            foreach (var birim in birimler)
            {
                BirimListesi.Add(birim);
            }
            BirimKoduPicker.ItemDisplayBinding = new Binding("BirimAdi");
            BirimKoduPicker.SelectedItem = BirimListesi[0];
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", "Birim yüklenirken bir hata oluştu: " + ex.Message, "Tamam");
        }
    }

    private async Task GetLocationAsync()
    {
        try
        {
            var location = await Geolocation.GetLastKnownLocationAsync()
                ?? await Geolocation.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.Medium, TimeSpan.FromSeconds(30)));
            enlem = location.Latitude;
            boylam = location.Longitude;
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", "Konum alınamadı: " + ex.Message, "Tamam");
        }
    }

    /// <summary>Discount rates of the customer and stock (api/IskontoKontrol/Kontrol), as the order page asks them.</summary>
    private async Task LoadIskontoBilgileri(StokModel secilenStok)
    {
        try
        {
            using var client = new HttpClient(new HttpClientHandler()) { Timeout = TimeSpan.FromSeconds(15) };
            var veri = new
            {
                musteriDetay = new MusteriDetayModel { MusteriKodu = _musteriKodu, Il = _ilIlce, Ilce = _ilIlce, Adres = _adres, Unvan = _unvan, Unvan2 = _unvan, IskontoKodu = secilenStok.IskontoKodu },
                stokDetay = secilenStok
            };
            var secenekler = new JsonSerializerOptions { PropertyNamingPolicy = null, DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull };
            var icerik = new StringContent(System.Text.Json.JsonSerializer.Serialize(veri, secenekler), Encoding.UTF8, "application/json");
            var response = await client.PostAsync($"{_apiUrl}/api/IskontoKontrol/Kontrol?{Kimlik}", icerik);
            if (response.IsSuccessStatusCode)
            {
                var sonuc = System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, double>>(await response.Content.ReadAsStringAsync());
                var alanlar = new[] { Iskonto1, Iskonto2, Iskonto3, Iskonto4 };
                for (int i = 0; i < 4; i++)
                {
                    alanlar[i].Text = sonuc.TryGetValue("ISKONTO" + (i + 1), out var oran) ? oran.ToString("N2") : "0";
                }
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", "Bir hata oluştu: " + ex.Message, "Tamam");
        }
    }
}
