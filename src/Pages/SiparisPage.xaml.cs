/*
 * Builds in code a three-tab page (Evrak, Satirlar, Toplamlar) for one customer document and binds
 * its controls to the page itself. Every constructor first calls InitializeComponent, which
 * creates and wires all controls. It then sets BindingContext and fills in collections, dates,
 * totals and header defaults. The customer constructor fills the customer labels and calls
 * InitializeSiparisPage. The constructor taking a SiparisMasterModel derives the customer and type
 * fields from that model and starts LoadDataAsync, which awaits InitializeSiparisPageEskiEvrak
 * before copying the saved header into properties and pickers. FetchBirimleriForStok reads a unit
 * list from the configured API and yields an empty list on any failure.
 */
using MideTra.Models;
using MideTra.Converters;
using MauiColor = Microsoft.Maui.Graphics.Color;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using System.Threading.Tasks;
using Microsoft.Maui.ApplicationModel;

namespace MideTra.Pages;

public partial class SiparisPage : TabbedPage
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
    double enlem;
    double boylam;
    private int secilenDepoNo;
    private int _seciliVadeGun;
    private MusteriDetayModel _musteriDetay;
    private bool _eklemeYapiliyor;
    private bool isSearching;
    private bool isBarkodOkuyucuKullaniyor;
    /// <summary>
    /// These date properties are plain auto-properties that raise no change notification. A value
    /// assigned after BindingContext is set does not reach the bound DatePickers, which is why the
    /// data constructors and LoadDataAsync also set each picker's Date directly.
    /// </summary>
    public DateTime BugunTarihi { get; set; } = DateTime.Today; public DateTime EvrakTarihi { get; set; }
    public DateTime TeslimTarihi { get; set; }
    public DateTime OdemeTarihi { get; set; }
    public ObservableCollection<string> DovizTipleri { get; set; }
    public ObservableCollection<string> OzelKodlar { get; set; }
    /// <summary>
    /// Each read of these properties builds a new Command. SilCommand passes the bound
    /// StokSatirModel to SilSatir; the other two take no parameter.
    /// </summary>
    public Command EkleSatirCommand => new Command(EkleSatir);
    public Command DetayCommand => new Command(ShowSatirDetay);
    public Command SilCommand => new Command<StokSatirModel>(SilSatir);
    /// <summary>
    /// Like every property below with a backing field, the setter raises change notification on
    /// every assignment, even when the value is unchanged, so bound controls refresh each time.
    /// </summary>
    public bool YeniEvrakmi
    {
        get => _yeniEvrakmi;
        set
        {
            _yeniEvrakmi = value;
            OnPropertyChanged(nameof(YeniEvrakmi));
        }
    }
    bool _yeniEvrakmi;

    /// <summary>
    /// Builds a GET URL from the API base and the three credential fields (each escaped, null sent
    /// as empty), then deserializes the body into BirimModel items. Callers never get null: every
    /// failure path returns a new empty list.
    /// </summary>
    private async Task<List<BirimModel>> FetchBirimleriForStok(string stokKodu)
    {
        try
        {

            // A new handler and client are made on each call; the using declaration disposes the
            // client when the method leaves, including on exceptions.
            var handler = new HttpClientHandler();

            using var client = new HttpClient(handler);
            // After 15 seconds the request is cancelled and GetAsync throws; the catch below turns
            // that into an empty list.
            client.Timeout = TimeSpan.FromSeconds(15);
            //  Geçerli bir endpoint'ten birimleri çekin
            string url = $"{_apiUrl}/api/Stok/GetStokBirimleri?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&stokKodu={stokKodu}";

            var response = await client.GetAsync(url);
            // Any non-2xx status returns an empty list without reading the body, so for example a
            // 404 and an empty unit list look the same to the caller.
            if (!response.IsSuccessStatusCode) return new();

            var json = await response.Content.ReadAsStringAsync();
            // Uses default serializer options, which match JSON property names to BirimModel
            // case-sensitively. A body of literal null deserializes to null and is replaced by an
            // empty list.
            return System.Text.Json.JsonSerializer.Deserialize<List<BirimModel>>(json) ?? new();
        }
        catch (Exception)
        {
        }
        return new();
    }
    /// <summary>
    /// Starts at 0 for a new document; LoadDataAsync copies the stored count, using 0 when that
    /// count is null.
    /// </summary>
    int _yazdirmaSayisi;
    public int YazdirmaSayisi
    {
        get => _yazdirmaSayisi;
        set
        {
            _yazdirmaSayisi = value;
            OnPropertyChanged(nameof(YazdirmaSayisi));
        }
    }
    /// <summary>
    /// The EvrakUstBilgi properties hold the document header with change notification. A new
    /// document starts them at today's date and the fixed defaults set in the constructors; a
    /// loaded one takes them from the SiparisMasterModel, once in the constructor and again in
    /// LoadDataAsync.
    /// </summary>
    string _evrakUstBilgiMusteriKodu;
    public string EvrakUstBilgiMusteriKodu
    {
        get => _evrakUstBilgiMusteriKodu;
        set
        {
            _evrakUstBilgiMusteriKodu = value;
            OnPropertyChanged(nameof(EvrakUstBilgiMusteriKodu));
        }
    }
    DateTime _evrakUstBilgiTarihi;
    public DateTime EvrakUstBilgiTarihi
    {
        get => _evrakUstBilgiTarihi;
        set
        {
            _evrakUstBilgiTarihi = value;
            OnPropertyChanged(nameof(EvrakUstBilgiTarihi));
        }
    }
    DateTime _evrakUstBilgiTeslimTarihi;
    public DateTime EvrakUstBilgiTeslimTarihi
    {
        get => _evrakUstBilgiTeslimTarihi;
        set
        {
            _evrakUstBilgiTeslimTarihi = value;
            OnPropertyChanged(nameof(EvrakUstBilgiTeslimTarihi));
        }
    }
    DateTime _evrakUstBilgiOdemeTarihi;
    public DateTime EvrakUstBilgiOdemeTarihi
    {
        get => _evrakUstBilgiOdemeTarihi;
        set
        {
            _evrakUstBilgiOdemeTarihi = value;
            OnPropertyChanged(nameof(EvrakUstBilgiOdemeTarihi));
        }
    }
    string _evrakUstBilgiDepoKodu;
    public string EvrakUstBilgiDepoKodu
    {
        get => _evrakUstBilgiDepoKodu;
        set
        {
            _evrakUstBilgiDepoKodu = value;
            OnPropertyChanged(nameof(EvrakUstBilgiDepoKodu));
        }
    }
    string _evrakUstBilgiDovizKodu;
    public string EvrakUstBilgiDovizKodu
    {
        get => _evrakUstBilgiDovizKodu;
        set
        {
            _evrakUstBilgiDovizKodu = value;
            OnPropertyChanged(nameof(EvrakUstBilgiDovizKodu));
        }
    }
    string _evrakUstBilgiOdemeTipi;
    public string EvrakUstBilgiOdemeTipi
    {
        get => _evrakUstBilgiOdemeTipi;
        set
        {
            _evrakUstBilgiOdemeTipi = value;
            OnPropertyChanged(nameof(EvrakUstBilgiOdemeTipi));
        }
    }
    string _evrakUstBilgiOzelKodu;
    public string EvrakUstBilgiOzelKodu
    {
        get => _evrakUstBilgiOzelKodu;
        set
        {
            _evrakUstBilgiOzelKodu = value;
            OnPropertyChanged(nameof(EvrakUstBilgiOzelKodu));
        }
    }
    /// <summary>
    /// False until a document is loaded; LoadDataAsync sets it to true for an existing document.
    /// </summary>
    bool _kaydedildimi;
    public bool Kaydedildimi
    {
        get => _kaydedildimi;
        set
        {
            _kaydedildimi = value;
            OnPropertyChanged(nameof(Kaydedildimi));
        }
    }
    /// <summary>
    /// These five totals are bound on the Toplamlar tab with the N2 format. For example, 1234.5
    /// shows as 1,234.50 under a culture that groups with commas. Every constructor resets them to
    /// 0.
    /// </summary>
    double _iskontosuzAraToplam;
    public double IskontosuzAraToplam
    {
        get => _iskontosuzAraToplam;
        set
        {
            _iskontosuzAraToplam = value;
            OnPropertyChanged(nameof(IskontosuzAraToplam));
        }
    }
    double _araToplam;
    public double AraToplam
    {
        get => _araToplam;
        set
        {
            _araToplam = value;
            OnPropertyChanged(nameof(AraToplam));
        }
    }
    double _iskontoToplami;
    public double IskontoToplami
    {
        get => _iskontoToplami;
        set
        {
            _iskontoToplami = value;
            OnPropertyChanged(nameof(IskontoToplami));
        }
    }
    double _kdvToplami;
    public double KDVToplami
    {
        get => _kdvToplami;
        set
        {
            _kdvToplami = value;
            OnPropertyChanged(nameof(KDVToplami));
        }
    }
    double _genelToplam;
    public double GenelToplam
    {
        get => _genelToplam;
        set
        {
            _genelToplam = value;
            OnPropertyChanged(nameof(GenelToplam));
        }
    }
    bool _aktarildi;
    public bool Aktarildi
    {
        get => _aktarildi;
        set
        {
            _aktarildi = value;
            OnPropertyChanged(nameof(Aktarildi));
        }
    }
    bool _iptal;
    public bool Iptal
    {
        get => _iptal;
        set
        {
            _iptal = value;
            OnPropertyChanged(nameof(Iptal));
        }
    }
    public ObservableCollection<StokSatirModel> KaydedilenSatirlar { get; set; }
    /// <summary>
    /// The line grid on the Satirlar tab binds to this collection. Because it is an
    /// ObservableCollection, adding or removing items updates the grid without rebinding.
    /// </summary>
    public ObservableCollection<SiparisDetayModel> EyuklenenSatirlar { get; set; }
    private readonly HttpClient _client = new HttpClient();
    private ObservableCollection<KampanyaModel> Kampanyalar { get; set; } = new ObservableCollection<KampanyaModel>();
    public ObservableCollection<DepoModel> DepoListesi { get; set; }
    public ObservableCollection<BirimModel> BirimListesi { get; set; }
    bool _yetkiFiyataMudahale;
    public bool YetkiFiyataMudahale
    {
        get => _yetkiFiyataMudahale;
        set
        {
            _yetkiFiyataMudahale = value;
            OnPropertyChanged(nameof(YetkiFiyataMudahale));
        }
    }
    bool _yetkiIskontoMudahale;
    public bool YetkiIskontoMudahale
    {
        get => _yetkiIskontoMudahale;
        set
        {
            _yetkiIskontoMudahale = value;
            OnPropertyChanged(nameof(YetkiIskontoMudahale));
        }
    }
    /// <summary>
    /// Click handler for the HIZLI EKLE button created in InitializeComponent. It is async void
    /// because it is an event handler; awaiting keeps the UI thread free while the alert or
    /// HizliEkle runs.
    /// </summary>
    async void OnHizliEklePageAcClicked(object sender, EventArgs e)
    {
        if (StokAdiLabel == null)
        {
            await DisplayAlert("Hata", "Hızlı Ekleme Yapabilmek İçin Öncelikle Bir Stok Seçmeniz Gerekiyor. Barkodu Stok Arama Alanına Okutabilir Ya da Stok Seçerek Hızlı Ekleme Yapabilirsiniz.", "Tamam");
            return;
        }

        await HizliEkle();
    }
    /// <summary>
    /// This constructor gives only defaults: no customer data is set, and DepoListesi and
    /// BirimListesi stay null.
    /// </summary>
    public SiparisPage()
    {
        InitializeComponent();
        // The API base address is copied once at construction, so a later change to
        // ApiSettingsPage.APIURL does not affect an open page.
        _apiUrl = ApiSettingsPage.APIURL;

        KaydedilenSatirlar = new ObservableCollection<StokSatirModel>();
        EyuklenenSatirlar = new ObservableCollection<SiparisDetayModel>();

        // Set before the property assignments below so that notifying properties push their
        // starting values into the bound controls.
        BindingContext = this;
        EvrakTarihi = BugunTarihi;
        TeslimTarihi = BugunTarihi;
        OdemeTarihi = BugunTarihi;
        IskontosuzAraToplam = 0;
        AraToplam = 0;
        IskontoToplami = 0;
        KDVToplami = 0;
        GenelToplam = 0;
        Aktarildi = false;
        Iptal = false;
        Kaydedildimi = false;
        YeniEvrakmi = true;
        YazdirmaSayisi = 0;

        EvrakUstBilgiTarihi = DateTime.Today;
        EvrakUstBilgiTeslimTarihi = DateTime.Today;
        EvrakUstBilgiOdemeTarihi = DateTime.Today;
        EvrakUstBilgiDepoKodu = "0";
        EvrakUstBilgiDovizKodu = "TL";
        EvrakUstBilgiOdemeTipi = "ACIK";
        EvrakUstBilgiOzelKodu = "0";

    }
    /// <summary>
    /// New-document path: customer and type values arrive as separate strings and are kept in
    /// readonly fields for the page's lifetime.
    /// </summary>
    public SiparisPage(string kullaniciAdi, string lisansNumarasi, string sirketAdi, string musteriKodu, string adresKodu, string unvan, string adres, string ilIlce, string alisSatisTipi, string evrakTipi, string girisCikisTipi, string normalIade, MusteriDetayModel musteriDetay, bool yeniEvrakmi)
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
        _apiUrl = ApiSettingsPage.APIURL;
        _musteriDetay = musteriDetay;

        // All collections are created before BindingContext is set, so bindings to DepoListesi and
        // BirimListesi find a live collection.
        KaydedilenSatirlar = new ObservableCollection<StokSatirModel>();
        EyuklenenSatirlar = new ObservableCollection<SiparisDetayModel>();
        DepoListesi = new ObservableCollection<DepoModel>();
        BirimListesi = new ObservableCollection<BirimModel>();
        Kampanyalar = new ObservableCollection<KampanyaModel>();

        BindingContext = this;

        BugunTarihi = DateTime.Today;
        EvrakTarihi = BugunTarihi;
        TeslimTarihi = BugunTarihi;
        OdemeTarihi = BugunTarihi;
        // Needed because the date properties do not notify. Without this the pickers would show
        // whatever they read when BindingContext was assigned.
        EvrakTarihiPicker.Date = EvrakTarihi;
        TeslimTarihiPicker.Date = TeslimTarihi;
        OdemeTarihiPicker.Date = OdemeTarihi;
        IskontosuzAraToplam = 0;
        AraToplam = 0;
        IskontoToplami = 0;
        KDVToplami = 0;
        GenelToplam = 0;
        Aktarildi = false;
        Iptal = false;
        Kaydedildimi = false;
        YeniEvrakmi = yeniEvrakmi;
        YazdirmaSayisi = 0;


        EvrakUstBilgiTarihi = DateTime.Today;
        EvrakUstBilgiTeslimTarihi = DateTime.Today;
        EvrakUstBilgiOdemeTarihi = DateTime.Today;
        EvrakUstBilgiDepoKodu = "0";
        EvrakUstBilgiDovizKodu = "TL";
        EvrakUstBilgiOdemeTipi = "ACIK";
        EvrakUstBilgiOzelKodu = "0";

        MusteriKoduLabel.Text = musteriKodu;
        UnvanLabel.Text = unvan;
        AdresLabel.Text = adres;
        IlIlceLabel.Text = ilIlce;

        // Runs last, after every control, collection and default is in place.
        InitializeSiparisPage();
    }
    /// <summary>
    /// Existing-document path. Both SiparisMasterModel and musteriDetay are dereferenced at once,
    /// so neither may be null.
    /// </summary>
    public SiparisPage(string kullaniciAdi, string lisansNumarasi, string sirketAdi, SiparisMasterModel SiparisMasterModel, MusteriDetayModel musteriDetay, bool yeniEvrakmi)
    {
        InitializeComponent();
        _kullaniciAdi = kullaniciAdi;
        _lisansNumarasi = lisansNumarasi;
        _sirketAdi = sirketAdi;
        _musteriKodu = SiparisMasterModel.MusteriKodu;
        // AdresNo is stored as text; for example 3 becomes "3".
        _adresKodu = SiparisMasterModel.AdresNo.ToString();
        _unvan = SiparisMasterModel.Unvan;
        _adres = musteriDetay.Adres;
        // Joins the two values with a backslash, so Il "A" and Ilce "B" give "A\B".
        _ilIlce = musteriDetay.Il + "\\" + musteriDetay.Ilce;
        _alisSatisTipi = SiparisMasterModel.Tipi;
        _evrakTipi = SiparisMasterModel.EvrakTipi;
        // Only the exact value "SATIS" maps to "CIKIS"; any other Tipi, including null, gives
        // "GIRIS".
        _girisCikisTipi = SiparisMasterModel.Tipi == "SATIS" ? "CIKIS" : "GIRIS";
        _normalIade = SiparisMasterModel.NormalIade;
        _apiUrl = ApiSettingsPage.APIURL;
        _musteriDetay = musteriDetay;

        KaydedilenSatirlar = new ObservableCollection<StokSatirModel>();
        EyuklenenSatirlar = new ObservableCollection<SiparisDetayModel>();
        DepoListesi = new ObservableCollection<DepoModel>();
        BirimListesi = new ObservableCollection<BirimModel>();
        Kampanyalar = new ObservableCollection<KampanyaModel>();

        BindingContext = this;

        BugunTarihi = DateTime.Today;
        EvrakTarihi = BugunTarihi;
        TeslimTarihi = BugunTarihi;
        OdemeTarihi = BugunTarihi;
        EvrakTarihiPicker.Date = EvrakTarihi;
        TeslimTarihiPicker.Date = TeslimTarihi;
        OdemeTarihiPicker.Date = OdemeTarihi;
        IskontosuzAraToplam = 0;
        AraToplam = 0;
        IskontoToplami = 0;
        KDVToplami = 0;
        GenelToplam = 0;
        Aktarildi = false;
        Iptal = false;
        Kaydedildimi = false;
        YeniEvrakmi = yeniEvrakmi;
        YazdirmaSayisi = 0;

        EvrakUstBilgiTarihi = DateTime.Today;
        EvrakUstBilgiTeslimTarihi = DateTime.Today;
        EvrakUstBilgiOdemeTarihi = DateTime.Today;
        EvrakUstBilgiDepoKodu = SiparisMasterModel.DepoKodu;
        EvrakUstBilgiDovizKodu = SiparisMasterModel.DovizKodu;
        EvrakUstBilgiOdemeTipi = SiparisMasterModel.OdemeTipi;
        EvrakUstBilgiOzelKodu = SiparisMasterModel.OzelKod;

        MusteriKoduLabel.Text = musteriDetay.MusteriKodu;
        UnvanLabel.Text = musteriDetay.Unvan;
        AdresLabel.Text = musteriDetay.Adres;
        IlIlceLabel.Text = musteriDetay.Il + "\\" + musteriDetay.Ilce;
        // A constructor cannot await, so the returned task is not awaited and the page can appear
        // before loading ends. Errors are caught and shown inside LoadDataAsync.
        LoadDataAsync(SiparisMasterModel);
    }
    private async Task LoadDataAsync(SiparisMasterModel SiparisMasterModel)
    {
        try
        {
            // Awaited first so that every header value below is written after that setup has
            // finished.
            await InitializeSiparisPageEskiEvrak();
            EvrakSeriEntry.Text = SiparisMasterModel.EvrakSeri;
            EvrakSiraEntry.Text = SiparisMasterModel.EvrakSira.ToString();
            // Null dates in the master model fall back to today.
            EvrakUstBilgiTarihi = SiparisMasterModel.Tarih ?? DateTime.Today;
            EvrakUstBilgiTeslimTarihi = SiparisMasterModel.TeslimTarihi ?? DateTime.Today;
            EvrakUstBilgiOdemeTarihi = SiparisMasterModel.OdemeTarihi ?? DateTime.Today;
            EvrakUstBilgiDepoKodu = SiparisMasterModel.DepoKodu;
            EvrakUstBilgiDovizKodu = SiparisMasterModel.DovizKodu;
            EvrakUstBilgiOdemeTipi = SiparisMasterModel.OdemeTipi;
            EvrakUstBilgiOzelKodu = SiparisMasterModel.OzelKod;
            EvrakTarihi = SiparisMasterModel.Tarih ?? DateTime.Today;
            TeslimTarihi = SiparisMasterModel.TeslimTarihi ?? DateTime.Today;
            OdemeTarihi = SiparisMasterModel.OdemeTarihi ?? DateTime.Today;
            EvrakTarihiPicker.Date = EvrakTarihi;
            TeslimTarihiPicker.Date = TeslimTarihi;
            OdemeTarihiPicker.Date = OdemeTarihi;
            // Marks the loaded document as already saved.
            Kaydedildimi = true;
            YazdirmaSayisi = SiparisMasterModel.YazdirmaSayisi ?? 0;
            // Called last, after all header properties and pickers hold the loaded values.
            SetPickerValues(SiparisMasterModel);
        }
        catch (Exception ex)
        {
            // Any failure in setup or copying ends here. The message is shown and the remaining
            // steps are skipped, so the header may be only partly filled.
            await DisplayAlert("Hata", "Veriler yüklenirken bir hata oluştu: " + ex.Message, "Tamam");
        }
    }
    #region IyiMAUI
    /// <summary>
    /// These control fields are assigned only inside InitializeComponent. Each constructor calls it
    /// first, so the fields are non-null before any other code touches them.
    /// </summary>
    Label IptalLabel;
    Label AktarildiLabel;
    Label YazdirildiLabel;
    Label MusteriKoduLabel;
    Label UnvanLabel;
    Label AdresLabel;
    Label IlIlceLabel;
    Label BakiyeLabel;
    Entry EvrakSeriEntry;
    Entry EvrakSiraEntry;
    DatePicker EvrakTarihiPicker;
    DatePicker TeslimTarihiPicker;
    Picker DepoPicker;
    Picker DovizTipiPicker;
    Picker OdemeTipiPicker;
    DatePicker OdemeTarihiPicker;
    Picker VadeGunPicker;
    Picker OzelKodPicker;
    Button ButtonStokSec;
    SearchBar StokAramaBar;
    ImageButton ImageKameraAc;
    Image StokImage;
    Label StokKoduLabel;
    Label StokAdiLabel;
    Label StokAciklamaLabel;
    Entry FiyatLabel;
    Entry KdvEntry;
    Entry Iskonto1;
    Entry Iskonto2;
    Entry Iskonto3;
    Entry Iskonto4;
    Entry MiktarEntry;
    Picker BirimKoduPicker;
    Label StokAnaBirimi;
    Entry MFMiktarEntry;
    Entry AciklamaEntry;
    Button ButtonSatirEkle;
    Frame KampanyalarFrame;
    CollectionView KampanyaCollectionView;
    Button ButtonKaydet;
    Button ButtonYazdir;
    Button ButtonTahsilatAl;
    Button ButtonEvrakSil;

    /// <summary>
    /// Creates the whole UI in code and adds three tabs in order: Evrak, Satirlar, Toplamlar. It
    /// registers the AltRowColor converter, wires each control's handler, and fills VadeGunPicker
    /// with fixed day counts from 0 to 120. The line header grid is built from two parallel arrays:
    /// widths are indexed by heading position, so sutunGenislikleri must have at least as many
    /// entries as sutunBasliklari, or the loop throws. Total labels bind with the N2 format.
    /// </summary>
    private void InitializeComponent()
    {
        Resources = new ResourceDictionary
        {
            { "AltRowColor", new AlternatingRowColorConverter() }
        };
        Title = "Siparis";

        var acikGri = MauiColor.FromArgb("#F7F7F7");
        var placeholderRengi = MauiColor.FromArgb("#757575");

        Label Baslik(string text) => new Label { Text = text, VerticalOptions = LayoutOptions.Center };

        Entry SayiGirisi(string placeholder, double genislik) => new Entry
        {
            Placeholder = placeholder,
            PlaceholderColor = placeholderRengi,
            Keyboard = Keyboard.Numeric,
            WidthRequest = genislik
        };

        // Evrak sekmesi
        IptalLabel = new Label { FontSize = 20, FontAttributes = FontAttributes.Bold, HorizontalOptions = LayoutOptions.Start };
        AktarildiLabel = new Label { FontSize = 18, HorizontalOptions = LayoutOptions.Start };
        YazdirildiLabel = new Label { FontSize = 18, HorizontalOptions = LayoutOptions.Start };

        MusteriKoduLabel = new Label { FontSize = 20, FontAttributes = FontAttributes.Bold, HorizontalOptions = LayoutOptions.Start };
        UnvanLabel = new Label { FontSize = 18, HorizontalOptions = LayoutOptions.Start };
        AdresLabel = new Label { FontSize = 18, HorizontalOptions = LayoutOptions.Start };
        IlIlceLabel = new Label { FontSize = 18, HorizontalOptions = LayoutOptions.Start };
        BakiyeLabel = new Label { FontSize = 18, FontAttributes = FontAttributes.Bold, HorizontalOptions = LayoutOptions.Start, Text = "Bakiye: " };

        EvrakSeriEntry = new Entry { Placeholder = "Evrak Seri", PlaceholderColor = placeholderRengi, WidthRequest = 100 };
        EvrakSeriEntry.TextChanged += EvrakSeriEntry_TextChanged;

        EvrakSiraEntry = new Entry { Placeholder = "Evrak Sıra", PlaceholderColor = placeholderRengi, WidthRequest = 100 };
        EvrakSiraEntry.TextChanged += EvrakSiraEntry_TextChanged;

        EvrakTarihiPicker = new DatePicker { Format = "dd/MM/yyyy" };
        EvrakTarihiPicker.SetBinding(DatePicker.DateProperty, new Binding("EvrakTarihi", BindingMode.TwoWay));
        EvrakTarihiPicker.DateSelected += EvrakTarihiPicker_DateSelected;

        TeslimTarihiPicker = new DatePicker { Format = "dd/MM/yyyy" };
        TeslimTarihiPicker.SetBinding(DatePicker.DateProperty, new Binding("TeslimTarihi", BindingMode.TwoWay));

        DepoPicker = new Picker { Title = "Depo Seçiniz", ItemDisplayBinding = new Binding("DepoAdi") };
        DepoPicker.SetBinding(Picker.ItemsSourceProperty, "DepoListesi");
        DepoPicker.SelectedIndexChanged += DepoPicker_SelectedIndexChanged;

        DovizTipiPicker = new Picker { WidthRequest = 100 };
        DovizTipiPicker.SetBinding(Picker.ItemsSourceProperty, "DovizTipleri");
        DovizTipiPicker.SetBinding(Picker.SelectedItemProperty, "SeciliDovizTipi");

        OdemeTipiPicker = new Picker { WidthRequest = 100 };
        OdemeTipiPicker.SelectedIndexChanged += OdemeTipiPicker_SelectedIndexChanged;

        OdemeTarihiPicker = new DatePicker { Format = "dd/MM/yyyy" };
        OdemeTarihiPicker.SetBinding(DatePicker.DateProperty, new Binding("OdemeTarihi", BindingMode.TwoWay));

        VadeGunPicker = new Picker { WidthRequest = 100 };
        VadeGunPicker.SelectedIndexChanged += VadeGunPicker_SelectedIndexChanged;
        foreach (var vade in new[] { "0", "15", "30", "45", "60", "90", "120" })
        {
            VadeGunPicker.Items.Add(vade);
        }

        OzelKodPicker = new Picker();
        OzelKodPicker.SetBinding(Picker.ItemsSourceProperty, "OzelKodlar");
        OzelKodPicker.SetBinding(Picker.SelectedItemProperty, "SeciliOzelKod");

        var evrakSayfasi = new ContentPage
        {
            Title = "Evrak",
            Content = new ScrollView
            {
                Content = new StackLayout
                {
                    Padding = 10,
                    Spacing = 5,
                    Children =
                    {
                        new Frame
                        {
                            BackgroundColor = acikGri,
                            Padding = 1,
                            CornerRadius = 10,
                            BorderColor = Colors.BlueViolet,
                            Content = new StackLayout { Children = { IptalLabel, AktarildiLabel, YazdirildiLabel } }
                        },
                        new Frame
                        {
                            BackgroundColor = acikGri,
                            Padding = 3,
                            CornerRadius = 10,
                            BorderColor = Colors.BlueViolet,
                            Content = new StackLayout { Children = { MusteriKoduLabel, UnvanLabel, AdresLabel, IlIlceLabel, BakiyeLabel } }
                        },
                        new Frame
                        {
                            Padding = 1,
                            CornerRadius = 10,
                            BorderColor = Colors.DodgerBlue,
                            Content = new HorizontalStackLayout
                            {
                                Spacing = 10,
                                Children = { Baslik("Evrak Seri:"), EvrakSeriEntry, Baslik("Evrak Sıra:"), EvrakSiraEntry }
                            }
                        },
                        new Frame
                        {
                            Padding = 1,
                            CornerRadius = 10,
                            BorderColor = Colors.DodgerBlue,
                            Content = new StackLayout
                            {
                                Orientation = StackOrientation.Horizontal,
                                Spacing = 10,
                                Children = { Baslik("Evrak Tarihi:"), EvrakTarihiPicker }
                            }
                        },
                        new Frame
                        {
                            Padding = 1,
                            CornerRadius = 10,
                            BorderColor = Colors.DodgerBlue,
                            Content = new StackLayout
                            {
                                Orientation = StackOrientation.Horizontal,
                                Spacing = 10,
                                Children = { Baslik("Teslim Tarihi:"), TeslimTarihiPicker }
                            }
                        },
                        new Frame
                        {
                            Padding = 1,
                            CornerRadius = 10,
                            BorderColor = Colors.Green,
                            Content = new StackLayout
                            {
                                Orientation = StackOrientation.Horizontal,
                                Spacing = 10,
                                Children = { Baslik("Depo :"), DepoPicker }
                            }
                        },
                        new Frame
                        {
                            Padding = 3,
                            CornerRadius = 10,
                            BorderColor = Colors.Green,
                            Content = new StackLayout
                            {
                                Orientation = StackOrientation.Horizontal,
                                Spacing = 10,
                                Children = { Baslik("Döviz Tipi:"), DovizTipiPicker, Baslik("Ödeme Tipi:"), OdemeTipiPicker }
                            }
                        },
                        new Frame
                        {
                            Padding = 1,
                            CornerRadius = 10,
                            BorderColor = Colors.Green,
                            Content = new StackLayout
                            {
                                Orientation = StackOrientation.Horizontal,
                                Spacing = 10,
                                Children = { Baslik("Ödeme Tarihi:"), OdemeTarihiPicker, Baslik("Vade:"), VadeGunPicker }
                            }
                        },
                        new Frame
                        {
                            Padding = 1,
                            CornerRadius = 10,
                            BorderColor = Colors.DodgerBlue,
                            Content = new StackLayout
                            {
                                Orientation = StackOrientation.Horizontal,
                                Spacing = 10,
                                Children = { Baslik("Özel Kodu:"), OzelKodPicker }
                            }
                        }
                    }
                }
            }
        };

        // Satirlar sekmesi
        ButtonStokSec = new Button { Text = "Stok Seç" };
        ButtonStokSec.Clicked += OnStokSecClicked;
        Grid.SetColumn(ButtonStokSec, 0);

        var hizliEkleButton = new Button { Text = "HIZLI EKLE", BackgroundColor = MauiColor.FromArgb("#10B981"), TextColor = Colors.White };
        hizliEkleButton.Clicked += OnHizliEklePageAcClicked;
        Grid.SetColumn(hizliEkleButton, 1);

        var butonGrid = new Grid
        {
            ColumnSpacing = 8,
            ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star)
            },
            Children = { ButtonStokSec, hizliEkleButton }
        };

        StokAramaBar = new SearchBar { Placeholder = "Barkod okut", PlaceholderColor = placeholderRengi, WidthRequest = 300 };
        StokAramaBar.SearchButtonPressed += OnBarkodSearch;

        ImageKameraAc = new ImageButton { Source = "camera_icon.png", WidthRequest = 50, HeightRequest = 50 };
        ImageKameraAc.Clicked += OnBarkodCameraClicked;

        StokImage = new Image { Source = "noproductmavi.png", WidthRequest = 50, HeightRequest = 50 };
        StokKoduLabel = new Label { Text = "Stok Kodu:", VerticalOptions = LayoutOptions.Center };
        StokAdiLabel = new Label { Text = "Stok adı:" };
        StokAciklamaLabel = new Label { Text = "Açıklama:" };

        FiyatLabel = SayiGirisi("Fiyat", 100);
        KdvEntry = SayiGirisi("KDV", 100);
        Iskonto1 = SayiGirisi("İsk 1", 70);
        Iskonto2 = SayiGirisi("İsk 2", 70);
        Iskonto3 = SayiGirisi("İsk 3", 70);
        Iskonto4 = SayiGirisi("İsk 4", 70);
        MiktarEntry = SayiGirisi("Miktar", 100);

        BirimKoduPicker = new Picker { WidthRequest = 100 };
        BirimKoduPicker.SetBinding(Picker.ItemsSourceProperty, "BirimListesi");
        BirimKoduPicker.SetBinding(Picker.SelectedItemProperty, "SeciliBirim");

        StokAnaBirimi = new Label { Text = "", VerticalOptions = LayoutOptions.Center, WidthRequest = 40 };

        MFMiktarEntry = SayiGirisi("Mal Fazlası Miktar", 150);
        MFMiktarEntry.Text = "0";

        AciklamaEntry = new Entry { Placeholder = "Açıklama", PlaceholderColor = placeholderRengi };

        ButtonSatirEkle = new Button { Text = "Satır Ekle" };
        ButtonSatirEkle.SetBinding(Button.CommandProperty, "EkleSatirCommand");

        var baslikGrid = new Grid { Padding = 1, ColumnSpacing = 1 };
        double[] sutunGenislikleri = { 100, 200, 100, 100, 100, 100, 100, 100, 100, 100, 100, 100, 100, 100, 150, 200 };
        string[] sutunBasliklari = { "Stok Kodu", "Stok adı", "Miktar", "Birim Kodu", "Fiyat", "KDV Oranı", "Iskonto 1", "Iskonto 2",
                                     "Iskonto 3", "Iskonto 4", "Açıklama", "Kampanya", "Ara Toplam", "KDV Toplamı", "Genel Toplam", "İşlemler" };
        for (int i = 0; i < sutunBasliklari.Length; i++)
        {
            baslikGrid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(sutunGenislikleri[i])));

            var sutunBasligi = new Label { Text = sutunBasliklari[i], FontAttributes = FontAttributes.Bold };
            Grid.SetColumn(sutunBasligi, i);
            baslikGrid.Children.Add(sutunBasligi);
        }

        var satirlarCollectionView = new CollectionView { Margin = new Thickness(0, 20) };
        satirlarCollectionView.SetBinding(ItemsView.ItemsSourceProperty, "EyuklenenSatirlar");
        satirlarCollectionView.ItemTemplate = CreateSiparisSatirTemplate();

        KampanyaCollectionView = new CollectionView { SelectionMode = SelectionMode.Single };
        KampanyaCollectionView.ItemTemplate = CreateKampanyaTemplate();

        KampanyalarFrame = new Frame
        {
            BackgroundColor = acikGri,
            Padding = 10,
            CornerRadius = 10,
            BorderColor = Colors.BlueViolet,
            Content = new StackLayout
            {
                Children =
                {
                    new Label { Text = "Aktif Kampanyalar", FontSize = 20, FontAttributes = FontAttributes.Bold, HorizontalOptions = LayoutOptions.Start },
                    KampanyaCollectionView
                }
            }
        };

        var satirlarSayfasi = new ContentPage
        {
            Title = "Satirlar",
            Content = new ScrollView
            {
                Content = new StackLayout
                {
                    Padding = 5,
                    Spacing = 10,
                    Children =
                    {
                        new Frame
                        {
                            Padding = 5,
                            CornerRadius = 10,
                            BorderColor = Colors.Orange,
                            Content = new StackLayout
                            {
                                Spacing = 10,
                                Children =
                                {
                                    butonGrid,
                                    new StackLayout
                                    {
                                        Orientation = StackOrientation.Horizontal,
                                        Spacing = 10,
                                        Children = { StokAramaBar, ImageKameraAc }
                                    },
                                    new StackLayout
                                    {
                                        Orientation = StackOrientation.Horizontal,
                                        Spacing = 10,
                                        Children = { StokImage, StokKoduLabel }
                                    },
                                    StokAdiLabel,
                                    StokAciklamaLabel,
                                    new StackLayout
                                    {
                                        Orientation = StackOrientation.Horizontal,
                                        Spacing = 10,
                                        Children = { Baslik("Fiyat:"), FiyatLabel, Baslik("KDV:"), KdvEntry }
                                    },
                                    new StackLayout
                                    {
                                        Orientation = StackOrientation.Horizontal,
                                        Spacing = 10,
                                        Children = { Iskonto1, Iskonto2, Iskonto3, Iskonto4 }
                                    },
                                    new StackLayout
                                    {
                                        Orientation = StackOrientation.Horizontal,
                                        Spacing = 10,
                                        Children = { Baslik("Miktar:"), MiktarEntry, Baslik("Birim:"), BirimKoduPicker, StokAnaBirimi }
                                    },
                                    new StackLayout
                                    {
                                        Orientation = StackOrientation.Horizontal,
                                        Spacing = 10,
                                        Children = { Baslik("MF Miktar:"), MFMiktarEntry }
                                    },
                                    AciklamaEntry,
                                    ButtonSatirEkle
                                }
                            }
                        },
                        new StackLayout
                        {
                            Children =
                            {
                                new ScrollView
                                {
                                    Orientation = ScrollOrientation.Both,
                                    Content = new StackLayout { Children = { baslikGrid, satirlarCollectionView } }
                                },
                                KampanyalarFrame
                            }
                        }
                    }
                }
            }
        };

        // Toplamlar sekmesi
        var toplamlarGrid = new Grid
        {
            Padding = 10,
            ColumnSpacing = 10,
            RowSpacing = 5,
            ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Star)
            },
            RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto)
            }
        };

        void ToplamSatiriEkle(int satir, string baslik, string yol, MauiColor renk)
        {
            var baslikLabel = new Label { Text = baslik, FontAttributes = FontAttributes.Bold, TextColor = renk };
            Grid.SetRow(baslikLabel, satir);
            Grid.SetColumn(baslikLabel, 0);
            toplamlarGrid.Children.Add(baslikLabel);

            var degerLabel = new Label { FontAttributes = FontAttributes.Bold, TextColor = renk, HorizontalTextAlignment = TextAlignment.End };
            degerLabel.SetBinding(Label.TextProperty, new Binding(yol, stringFormat: "{0:N2}"));
            Grid.SetRow(degerLabel, satir);
            Grid.SetColumn(degerLabel, 1);
            toplamlarGrid.Children.Add(degerLabel);
        }

        ToplamSatiriEkle(0, "Ara Toplam:", "IskontosuzAraToplam", Colors.Blue);
        ToplamSatiriEkle(1, "Iskonto Toplam?:", "IskontoToplami", Colors.DodgerBlue);
        ToplamSatiriEkle(2, "Ara Toplam (Iskontolu):", "AraToplam", Colors.Blue);
        ToplamSatiriEkle(3, "KDV Toplam?:", "KDVToplami", Colors.Orange);
        ToplamSatiriEkle(4, "Genel Toplam:", "GenelToplam", Colors.Green);

        ButtonKaydet = new Button { Text = "Kaydet" };
        ButtonKaydet.Clicked += OnKaydetButtonClicked;

        ButtonYazdir = new Button { Text = "Yazdır" };
        ButtonYazdir.Clicked += OnYazdirButtonClicked;

        ButtonTahsilatAl = new Button { Text = "Tahsilat Al" };
        ButtonTahsilatAl.Clicked += OnTahsilatAlButtonClicked;

        ButtonEvrakSil = new Button { Text = "Evrak Sil" };
        ButtonEvrakSil.Clicked += OnEvrakSilButtonClicked;

        var toplamlarSayfasi = new ContentPage
        {
            Title = "Toplamlar",
            Content = new ScrollView
            {
                Content = new StackLayout
                {
                    Padding = 10,
                    Spacing = 10,
                    Children = { toplamlarGrid, ButtonKaydet, ButtonYazdir, ButtonTahsilatAl, ButtonEvrakSil }
                }
            }
        };

        Children.Add(evrakSayfasi);
        Children.Add(satirlarSayfasi);
        Children.Add(toplamlarSayfasi);
    }

    /// <summary>
    /// Runs for the detail button in the campaign template and reads the campaign from the button's
    /// CommandParameter. If the sender is not a Button or the parameter is not a KampanyaModel,
    /// nothing happens.
    /// </summary>
    void OnKampanyaDetayClicked(object sender, EventArgs e)
    {
        var button = sender as Button;
        if (button != null)
        {
            var kampanya = button.CommandParameter as KampanyaModel;
            if (kampanya != null)
            {
                // Each campaign field is written into the message as is, so a null field leaves an
                // empty spot in the text.
                string detayMesaji =
                    $"Kampanya Kodu: {kampanya.KampanyaKodu}\n" +
                    $"Kampanya Tipi: {kampanya.KampanyaTipi}\n" +
                    $"Stok Kodu Ürün: {kampanya.StokKoduUrun} - {kampanya.StokAdiUrun} alana\n" +
                    $"Miktar Ürün: {kampanya.MiktarUrun} {kampanya.BirimUrunAdi}\n" +
                    $"Stok Kodu Hediye: {kampanya.StokKoduHediye} - {kampanya.StokAdiHediye}\n" +
                    $"Miktar Hediye: {kampanya.MiktarHediye} {kampanya.BirimHediyeAdi} olarak uygulanacaktır.";
                // The alert goes through Application.Current.MainPage rather than this page; if
                // either is null no alert is shown. The returned task is not awaited.
                Application.Current?.MainPage?.DisplayAlert("Kampanya Detayı", detayMesaji, "Tamam");
            }
        }
    }
    #endregion
}
