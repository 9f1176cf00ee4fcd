using MideTra.Models;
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
    public DateTime BugunTarihi { get; set; } = DateTime.Today; public DateTime EvrakTarihi { get; set; }
    public DateTime TeslimTarihi { get; set; }
    public DateTime OdemeTarihi { get; set; }
    public ObservableCollection<string> DovizTipleri { get; set; }
    public ObservableCollection<string> OzelKodlar { get; set; }
    public Command EkleSatirCommand => new Command(EkleSatir);
    public Command DetayCommand => new Command(ShowSatirDetay);
    public Command SilCommand => new Command<StokSatirModel>(SilSatir);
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
    /// Fetches the units of one stock item from the company server. Any failure, a non-success
    /// status, a timeout after 15 seconds or a null JSON body gives an empty list rather than an
    /// exception, so callers must treat an empty list as "no units known".
    /// </summary>
    private async Task<List<BirimModel>> FetchBirimleriForStok(string stokKodu)
    {
        try
        {

            var handler = new HttpClientHandler();

            // Each call makes and disposes its own client, separate from the shared field below.
            using var client = new HttpClient(handler);
            client.Timeout = TimeSpan.FromSeconds(15);
            //  Geçerli bir endpoint'ten birimleri çekin
            string url = $"{_apiUrl}/api/Stok/GetStokBirimleri?kullaniciAdi={_kullaniciAdi}&lisansNumarasi={_lisansNumarasi}&sirketAdi={_sirketAdi}&stokKodu={stokKodu}";

            var response = await client.GetAsync(url);
            if (!response.IsSuccessStatusCode) return new();

            var json = await response.Content.ReadAsStringAsync();
            return System.Text.Json.JsonSerializer.Deserialize<List<BirimModel>>(json) ?? new();
        }
        catch (Exception)
        {
        }
        return new();
    }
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
    /// Callback handed to the quick-add page; it builds a row from the chosen stock, unit,
    /// quantities, four discounts and note, then recalculates.
    /// </summary>
    private async void HizliEkleSatir(StokModel stok, double miktar, double mfMiktar, BirimModel birim, double isk1, double isk2, double isk3, double isk4, string aciklama)
    {
        try
        {
            // UI threadine geçerek KaydedilenSatirlar'a ekleme yapıyoruz
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                KaydedilenSatirlar.Add(new StokSatirModel
                {
                    SiraNo = KaydedilenSatirlar.Count + 1,
                    StokKodu = stok.StokKodu,
                    StokAdi = stok.StokAdi,
                    Aciklama = aciklama,
                    Fiyat = stok.Fiyat,
                    KdvOrani = stok.KdvOrani,
                    Iskonto1 = isk1,
                    Iskonto2 = isk2,
                    Iskonto3 = isk3,
                    Iskonto4 = isk4,
                    BirimKodu = birim.BirimKodu,
                    Miktar = miktar,
                    MfMiktar = mfMiktar,
                    ToplamTutar = 0,
                    ToplamIskontoTutari = 0,
                    TutarKdvHaric = 0,
                    ToplamKdv = 0,
                    AraToplam = 0,
                    IskontosuzAraToplam = 0,
                    IskontoToplami = 0,
                    KdvToplami = 0,
                    GenelToplam = 0
                });

                // The index passed is the position of the new line across both collections,
                // counting loaded rows before quick-added ones; with 2 loaded rows and 3
                // quick-added ones it is 4. Changing the order of the two collections or dropping
                // the minus one shifts it to the wrong row.
                CalHesaplaBirimKodu(EyuklenenSatirlar.Count + KaydedilenSatirlar.Count - 1);
                // Runs after the per-row calculation so the document totals include the row that
                // was just computed; the row itself is added with all amounts at zero and only
                // gets values from these two calls.
                HesaplaGenelToplamlari();
                // Selecting the newest row is safe here because a row was added just above, so
                // Last never meets an empty collection.
                ListViewSatirlar.SelectedItem = KaydedilenSatirlar.Last();
                // Clearing the search field readies it for the next scan after each addition.
                Barkod.Text = "";
            });
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", "Hızlı ekleme sırasında satır kaydedilemedi: " + ex.Message, "Tamam");
        }
    }
    /// <summary>
    /// Opens the quick-add page for the stock currently shown and passes HizliEkleSatir as the
    /// callback that writes the chosen line back here.
    /// </summary>
    async void OnHizliEklePageAcClicked(object sender, EventArgs e)
    {
        // This only tests the label field, not whether a stock has been chosen, so the message is
        // shown only when the field itself is null.
        if (StokAdiLabel == null)
        {
            await DisplayAlert("Hata", "Hızlı Ekleme Yapabilmek İçin Öncelikle Bir Stok Seçmeniz Gerekiyor. Barkodu Stok Arama Alanına Okutabilir Ya da Stok Seçerek Hızlı Ekleme Yapabilirsiniz.", "Tamam");
            return;
        }

        var sGonderilenStokKodu = StokKoduLabel.Text;
        var dbYolu = Constants.DatabasePath;
        var hizliEklePage = new HizliEklePage(_kullaniciAdi, _lisansNumarasi, _sirketAdi, dbYolu, _apiUrl, StokKoduLabel.Text, _turkiyeFlag, _abdFlag, HizliEkleSatir);
        await Navigation.PushAsync(hizliEklePage);
    }
    /// <summary>
    /// Parameterless constructor with default header values; session values, the customer and the
    /// date pickers are left unset.
    /// </summary>
    public SiparisPage()
    {
        InitializeComponent();
        _apiUrl = ApiSettingsPage.APIURL;

        // Both row collections are created before BindingContext is set so bindings see non-null
        // collections.
        KaydedilenSatirlar = new ObservableCollection<StokSatirModel>();
        EyuklenenSatirlar = new ObservableCollection<SiparisDetayModel>();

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
        // Default header values for a new document: warehouse "0", currency TL, payment type ACIK
        // and special code "0".
        EvrakUstBilgiDepoKodu = "0";
        EvrakUstBilgiDovizKodu = "TL";
        EvrakUstBilgiOdemeTipi = "ACIK";
        EvrakUstBilgiOzelKodu = "0";

    }
    /// <summary>
    /// Opens a new document for a customer chosen by the caller and shows the customer header
    /// labels from the passed values.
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
        EvrakUstBilgiDepoKodu = "0";
        EvrakUstBilgiDovizKodu = "TL";
        EvrakUstBilgiOdemeTipi = "ACIK";
        EvrakUstBilgiOzelKodu = "0";

        MusteriKoduLabel.Text = musteriKodu;
        UnvanLabel.Text = unvan;
        AdresLabel.Text = adres;
        IlIlceLabel.Text = ilIlce;

        InitializeSiparisPage();
    }
    /// <summary>
    /// Opens a saved order; customer values come from the order header, while address and
    /// province/district come from the customer detail.
    /// </summary>
    public SiparisPage(string kullaniciAdi, string lisansNumarasi, string sirketAdi, SiparisMasterModel SiparisMasterModel, MusteriDetayModel musteriDetay, bool yeniEvrakmi)
    {
        InitializeComponent();
        _kullaniciAdi = kullaniciAdi;
        _lisansNumarasi = lisansNumarasi;
        _sirketAdi = sirketAdi;
        _musteriKodu = SiparisMasterModel.MusteriKodu;
        _adresKodu = SiparisMasterModel.AdresNo.ToString();
        _unvan = SiparisMasterModel.Unvan;
        _adres = musteriDetay.Adres;
        // Province and district are joined with a single backslash, for example "Il\Ilce".
        _ilIlce = musteriDetay.Il + "\\" + musteriDetay.Ilce;
        _alisSatisTipi = SiparisMasterModel.Tipi;
        _evrakTipi = SiparisMasterModel.EvrakTipi;
        // Only a "SATIS" type maps to CIKIS; every other type, including null, becomes GIRIS.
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
        // Not awaited, so the constructor returns before the saved header and rows are loaded; the
        // loader reports its own errors.
        LoadDataAsync(SiparisMasterModel);
    }
    /// <summary>
    /// Loads an existing document: the page is initialised first, then the header values overwrite
    /// the defaults set in the constructor. Missing dates fall back to today and a missing print
    /// count to 0.
    /// </summary>
    private async Task LoadDataAsync(SiparisMasterModel SiparisMasterModel)
    {
        try
        {
            await InitializeSiparisPageEskiEvrak();
            EvrakSeriEntry.Text = SiparisMasterModel.EvrakSeri;
            EvrakSiraEntry.Text = SiparisMasterModel.EvrakSira.ToString();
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
            // Marks the document as already saved because it came from storage.
            Kaydedildimi = true;
            YazdirmaSayisi = SiparisMasterModel.YazdirmaSayisi ?? 0;
            SetPickerValues(SiparisMasterModel);
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", "Veriler yüklenirken bir hata oluştu: " + ex.Message, "Tamam");
        }
    }
    #region IyiMAUI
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
    /// Shows the details of the campaign bound to the pressed button; a sender that is not a
    /// Button, or a parameter that is not a KampanyaModel, is ignored silently.
    /// </summary>
    void OnKampanyaDetayClicked(object sender, EventArgs e)
    {
        var button = sender as Button;
        if (button != null)
        {
            var kampanya = button.CommandParameter as KampanyaModel;
            if (kampanya != null)
            {
                string detayMesaji =
                    $"Kampanya Kodu: {kampanya.KampanyaKodu}\n" +
                    $"Kampanya Tipi: {kampanya.KampanyaTipi}\n" +
                    $"Stok Kodu Ürün: {kampanya.StokKoduUrun} - {kampanya.StokAdiUrun} alana\n" +
                    $"Miktar Ürün: {kampanya.MiktarUrun} {kampanya.BirimUrunAdi}\n" +
                    $"Stok Kodu Hediye: {kampanya.StokKoduHediye} - {kampanya.StokAdiHediye}\n" +
                    $"Miktar Hediye: {kampanya.MiktarHediye} {kampanya.BirimHediyeAdi} olarak uygulanacaktır.";
                // The alert is started but not awaited, and nothing is shown when there is no
                // current application or main page.
                Application.Current?.MainPage?.DisplayAlert("Kampanya Detayı", detayMesaji, "Tamam");
            }
        }
    }
    #endregion
}
