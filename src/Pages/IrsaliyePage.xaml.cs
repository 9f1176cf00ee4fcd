/*
 * Code-behind for a tabbed page that edits a single document. The page is its own binding context,
 * and it exposes header fields, line collections and running totals as properties. Two
 * constructors take caller data and start asynchronous loading without awaiting it. The
 * new-document constructor runs InitializeIrsaliyePage. The constructor that receives an
 * IrsaliyeMasterModel runs LoadDataAsync, which loads lookups through
 * InitializeIrsaliyePageEskiEvrak and then copies the stored header into properties and pickers.
 * Each loader chain runs its steps strictly in order and reports a failure through an alert
 * instead of throwing.
 */
using System.Collections.ObjectModel;
using System.Text.Json;
using Microsoft.Maui.Controls;
using MideTra.Models;
using PdfSharpCore.Pdf;
using PdfSharpCore.Drawing;
using Microsoft.Maui.Devices.Sensors;
using ZXing.Net.Maui;
using ZXing.Net.Maui.Controls;
using System.Net.Http;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using System.Linq;
using Microcharts;
using SkiaSharp;
using ZXing;
using Microsoft.Maui.Media;
using System.Reflection.Metadata;
using Command = Microsoft.Maui.Controls.Command;
using Microsoft.Maui.Layouts;

namespace MideTra.Pages;

public partial class IrsaliyePage : TabbedPage
{
    /// <summary>
    /// The customer, address and type strings are fixed at construction, and the parameterless
    /// constructor leaves all of them null.
    /// </summary>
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
    /// <summary>
    /// The data constructors copy this from the static ApiSettingsPage.APIURL, so a later
    /// reassignment of that setting does not reach a page that is already open. It stays null with
    /// the parameterless constructor.
    /// </summary>
    private readonly string? _apiUrl;
    /// <summary>
    /// The coordinates start at 0 and keep that value until something assigns them.
    /// </summary>
    private double enlem = 0;
    private double boylam = 0;
    public DateTime BugunTarihi { get; set; } = DateTime.Today;
    /// <summary>
    /// These are plain auto-properties that raise no change notification, which is why the data
    /// constructors also write the date pickers directly.
    /// </summary>
    public DateTime EvrakTarihi { get; set; }
    public DateTime TeslimTarihi { get; set; }
    public DateTime OdemeTarihi { get; set; }
    public ObservableCollection<string> DovizTipleri { get; set; }
    public ObservableCollection<string> OzelKodlar { get; set; }
    /// <summary>
    /// Each read of these expression-bodied properties builds a new Command, so a binding gets a
    /// fresh instance every time it reads one. SilCommand is typed to receive a StokSatirModel row
    /// as its parameter.
    /// </summary>
    public Command EkleSatirCommand => new Command(EkleSatir);
    public Command DetayCommand => new Command(ShowSatirDetay);
    public Command SilCommand => new Command<StokSatirModel>(SilSatir);
    /// <summary>
    /// One HttpClient is held for the lifetime of this page instance.
    /// </summary>
    private readonly HttpClient _client = new HttpClient();
    int secilenDepoNo = 0;
    private bool _yeniEvrakmi;
    // Property to hold the Yeni Evrakmi value
    public bool YeniEvrakmi
    {
        // This setter and the ones below store the value and then raise notification through
        // BindableObject.OnPropertyChanged. None of them compares the old and new values, so
        // assigning the same value still notifies bindings.
        get => _yeniEvrakmi;
        set
        {
            _yeniEvrakmi = value;
            OnPropertyChanged(nameof(YeniEvrakmi)); // Assuming your class implements INotifyPropertyChanged
        }
    }
    /// <summary>
    /// The print count is 0 for a new document. LoadDataAsync sets it from the stored record and
    /// turns a null stored value into 0.
    /// </summary>
    private int _yazdirmaSayisi;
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
    /// The data constructors default the header values to today's date, depot "0", currency "TL",
    /// payment type "ACIK" and special code "0". LoadDataAsync overwrites them when an existing
    /// document is opened.
    /// </summary>
    private string _evrakUstBilgiMusteriKodu;
    public string EvrakUstBilgiMusteriKodu
    {
        get => _evrakUstBilgiMusteriKodu;
        set
        {
            _evrakUstBilgiMusteriKodu = value;
            OnPropertyChanged(nameof(EvrakUstBilgiMusteriKodu)); // Assuming your class implements INotifyPropertyChanged
        }
    }
    private DateTime _evrakUstBilgiTarihi;
    public DateTime EvrakUstBilgiTarihi
    {
        get => _evrakUstBilgiTarihi;
        set
        {
            _evrakUstBilgiTarihi = value;
            OnPropertyChanged(nameof(EvrakUstBilgiTarihi)); // Assuming your class implements INotifyPropertyChanged
        }
    }
    private DateTime _evrakUstBilgiTeslimTarihi;
    public DateTime EvrakUstBilgiTeslimTarihi
    {
        get => _evrakUstBilgiTeslimTarihi;
        set
        {
            _evrakUstBilgiTeslimTarihi = value;
            OnPropertyChanged(nameof(EvrakUstBilgiTeslimTarihi)); // Assuming your class implements INotifyPropertyChanged
        }
    }
    private DateTime _evrakUstBilgiOdemeTarihi;
    public DateTime EvrakUstBilgiOdemeTarihi
    {
        get => _evrakUstBilgiOdemeTarihi;
        set
        {
            _evrakUstBilgiOdemeTarihi = value;
            OnPropertyChanged(nameof(EvrakUstBilgiOdemeTarihi)); // Assuming your class implements INotifyPropertyChanged
        }
    }
    private string _evrakUstBilgiDepoKodu;
    public string EvrakUstBilgiDepoKodu
    {
        get => _evrakUstBilgiDepoKodu;
        set
        {
            _evrakUstBilgiDepoKodu = value;
            OnPropertyChanged(nameof(EvrakUstBilgiDepoKodu)); // Assuming your class implements INotifyPropertyChanged
        }
    }
    private string _evrakUstBilgiDovizKodu;
    public string EvrakUstBilgiDovizKodu
    {
        get => _evrakUstBilgiDovizKodu;
        set
        {
            _evrakUstBilgiDovizKodu = value;
            OnPropertyChanged(nameof(EvrakUstBilgiDovizKodu)); // Assuming your class implements INotifyPropertyChanged
        }
    }
    private string _evrakUstBilgiOdemeTipi;
    public string EvrakUstBilgiOdemeTipi
    {
        get => _evrakUstBilgiOdemeTipi;
        set
        {
            _evrakUstBilgiOdemeTipi = value;
            OnPropertyChanged(nameof(EvrakUstBilgiOdemeTipi)); // Assuming your class implements INotifyPropertyChanged
        }
    }
    private string _evrakUstBilgiOzelKodu;
    public string EvrakUstBilgiOzelKodu
    {
        get => _evrakUstBilgiOzelKodu;
        set
        {
            _evrakUstBilgiOzelKodu = value;
            OnPropertyChanged(nameof(EvrakUstBilgiOzelKodu)); // Assuming your class implements INotifyPropertyChanged
        }
    }
    /// <summary>
    /// Starts false and is set true by LoadDataAsync when an existing document is opened.
    /// </summary>
    private bool _kaydedildimi;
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
    /// Every constructor resets the totals below to 0.
    /// </summary>
    private double _iskontosuzAraToplam;
    public double IskontosuzAraToplam
    {
        get => _iskontosuzAraToplam;
        set
        {
            _iskontosuzAraToplam = value; OnPropertyChanged(nameof(IskontosuzAraToplam));
        }
    }
    private double _araToplam;
    public double AraToplam
    {
        get => _araToplam;
        set
        {
            _araToplam = value; OnPropertyChanged(nameof(AraToplam));
        }
    }
    private double _iskontoToplami;
    public double IskontoToplami
    {
        get => _iskontoToplami;
        set
        {
            _iskontoToplami = value; OnPropertyChanged(nameof(IskontoToplami));
        }
    }
    private double _kdvToplami;
    public double KDVToplami
    {
        get => _kdvToplami;
        set
        {
            _kdvToplami = value; OnPropertyChanged(nameof(KDVToplami));
        }
    }
    private double _genelToplam;
    public double GenelToplam
    {
        get => _genelToplam;
        set
        {
            _genelToplam = value; OnPropertyChanged(nameof(GenelToplam));
        }
    }
    private bool _aktarildi;
    public bool Aktarildi
    {
        get => _aktarildi;
        set
        {
            _aktarildi = value; OnPropertyChanged(nameof(Aktarildi));
        }
    }
    private bool _iptal;
    public bool Iptal
    {
        get => _iptal;
        set
        {
            _iptal = value; OnPropertyChanged(nameof(Iptal));
        }
    }
    /// <summary>
    /// The parameterless constructor creates only these first two collections and leaves
    /// DepoListesi and BirimListesi null.
    /// </summary>
    public ObservableCollection<StokSatirModel> KaydedilenSatirlar { get; set; }
    public ObservableCollection<IrsaliyeDetayModel> EklenenSatirlar { get; set; }
    public ObservableCollection<DepoModel> DepoListesi { get; set; }
    public ObservableCollection<BirimModel> BirimListesi { get; set; }
    private MusteriDetayModel _musteriDetay;
    /// <summary>
    /// This is initialized here and again in the data constructors, so it is non-null whichever
    /// constructor runs.
    /// </summary>
    private ObservableCollection<KampanyaModel> Kampanyalar { get; set; } = new ObservableCollection<KampanyaModel>();
    private bool _eklemeYapiliyor = false;
    /// <summary>
    /// Sets the binding context and default header values, but stores no customer data, fills no
    /// labels or pickers and starts no loading.
    /// </summary>
    public IrsaliyePage()
    {
        InitializeComponent();
        KaydedilenSatirlar = new ObservableCollection<StokSatirModel>();
        EklenenSatirlar = new ObservableCollection<IrsaliyeDetayModel>();
        // Because BindingContext is assigned before the values below, their change notifications
        // reach the bindings immediately.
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
    private bool isSearching = false;
    /// <summary>
    /// Stores the caller's strings, resets all state, shows the customer labels from the arguments
    /// and then starts InitializeIrsaliyePage.
    /// </summary>
    public IrsaliyePage(string kullaniciAdi, string lisansNumarasi, string sirketAdi, string musteriKodu, string adresKodu, string unvan, string adres, string ilIlce, string alisSatisTipi, string evrakTipi, string girisCikisTipi, string normalIade, MusteriDetayModel musteriDetay, bool yeniEvrakmi)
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
        EklenenSatirlar = new ObservableCollection<IrsaliyeDetayModel>();
        DepoListesi = new ObservableCollection<DepoModel>();
        BirimListesi = new ObservableCollection<BirimModel>();
        Kampanyalar = new ObservableCollection<KampanyaModel>();
        BindingContext = this;
        BugunTarihi = DateTime.Today;
        EvrakTarihi = BugunTarihi;
        TeslimTarihi = BugunTarihi;
        OdemeTarihi = BugunTarihi;
        // The pickers are set directly because EvrakTarihi, TeslimTarihi and OdemeTarihi do not
        // notify bindings.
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
        // The returned Task is not awaited, so the constructor returns before loading finishes.
        // InitializeIrsaliyePage catches errors itself and shows them as an alert.
        InitializeIrsaliyePage();
    }
    /// <summary>
    /// Takes identity and type values from the stored master record, and address text from
    /// musteriDetay.
    /// </summary>
    public IrsaliyePage(string kullaniciAdi, string lisansNumarasi, string sirketAdi, IrsaliyeMasterModel IrsaliyeMasterModel, MusteriDetayModel musteriDetay, bool yeniEvrakmi)
    {
        InitializeComponent();
        _kullaniciAdi = kullaniciAdi;
        _lisansNumarasi = lisansNumarasi;
        _sirketAdi = sirketAdi;
        _musteriKodu = IrsaliyeMasterModel.MusteriKodu;
        _adresKodu = IrsaliyeMasterModel.AdresNo.ToString();
        _unvan = IrsaliyeMasterModel.Unvan;
        _adres = musteriDetay.Adres;
        // City and district are joined with a backslash, so Il "X" and Ilce "Y" give "X\Y".
        _ilIlce = musteriDetay.Il + "\\" + musteriDetay.Ilce;
        _alisSatisTipi = IrsaliyeMasterModel.Tipi;
        _evrakTipi = IrsaliyeMasterModel.EvrakTipi;
        // The direction follows the stored type: "SATIS" gives "CIKIS", and any other value,
        // including null, gives "GIRIS".
        _girisCikisTipi = IrsaliyeMasterModel.Tipi == "SATIS" ? "CIKIS" : "GIRIS";
        _normalIade = IrsaliyeMasterModel.NormalIade;
        _apiUrl = ApiSettingsPage.APIURL;
        _musteriDetay = musteriDetay;
        KaydedilenSatirlar = new ObservableCollection<StokSatirModel>();
        EklenenSatirlar = new ObservableCollection<IrsaliyeDetayModel>();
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
        // The labels read musteriDetay, while _musteriKodu and _unvan came from the master record.
        MusteriKoduLabel.Text = musteriDetay.MusteriKodu;
        UnvanLabel.Text = musteriDetay.Unvan;
        AdresLabel.Text = musteriDetay.Adres;
        IlIlceLabel.Text = musteriDetay.Il + "\\" + musteriDetay.Ilce;
        // This call is not awaited, so LoadDataAsync continues after the constructor returns and
        // replaces the default header values set above.
        LoadDataAsync(IrsaliyeMasterModel);

    }
    private async Task LoadDataAsync(IrsaliyeMasterModel IrsaliyeMasterModel)
    {
        try
        {
            // Lookups load first so the pickers already hold items when SetPickerValues matches
            // against them. InitializeIrsaliyePageEskiEvrak catches its own errors, so the copying
            // below still runs after a failed lookup load.
            await InitializeIrsaliyePageEskiEvrak();
            EvrakSeriEntry.Text = IrsaliyeMasterModel.EvrakSeri;
            EvrakSiraEntry.Text = $"{IrsaliyeMasterModel.EvrakSira}";
            // A null stored date falls back to today, here and in the two lines after.
            EvrakUstBilgiTarihi = IrsaliyeMasterModel.Tarih.GetValueOrDefault(DateTime.Today);
            EvrakUstBilgiTeslimTarihi = IrsaliyeMasterModel.TeslimTarihi.GetValueOrDefault(DateTime.Today);
            EvrakUstBilgiOdemeTarihi = IrsaliyeMasterModel.OdemeTarihi.GetValueOrDefault(DateTime.Today);
            EvrakUstBilgiDepoKodu = IrsaliyeMasterModel.DepoKodu;
            EvrakUstBilgiDovizKodu = IrsaliyeMasterModel.DovizKodu;
            EvrakUstBilgiOdemeTipi = IrsaliyeMasterModel.OdemeTipi;
            EvrakUstBilgiOzelKodu = IrsaliyeMasterModel.OzelKod;
            EvrakTarihi = IrsaliyeMasterModel.Tarih.GetValueOrDefault(DateTime.Today);
            TeslimTarihi = IrsaliyeMasterModel.TeslimTarihi.GetValueOrDefault(DateTime.Today);
            OdemeTarihi = IrsaliyeMasterModel.OdemeTarihi.GetValueOrDefault(DateTime.Today);
            EvrakTarihiPicker.Date = EvrakTarihi;
            TeslimTarihiPicker.Date = TeslimTarihi;
            OdemeTarihiPicker.Date = OdemeTarihi;
            // Marks the opened document as already saved.
            Kaydedildimi = true;
            // A null stored print count becomes 0.
            YazdirmaSayisi = IrsaliyeMasterModel.YazdirmaSayisi.GetValueOrDefault();
            SetPickerValues(IrsaliyeMasterModel);
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", "Veriler yüklenirken bir hata oluştu: " + ex.Message, "Tamam");
        }
    }
    private void SetPickerValues(IrsaliyeMasterModel IrsaliyeMasterModel)
    {
        // A picker is matched only when it has items, and a stored value with no match leaves that
        // picker's selection unchanged.
        if (DepoPicker != null && DepoListesi.Count > 0)
        {
            var selectedEvrakDepo = IrsaliyeMasterModel.DepoKodu;
            // The depot is matched by DepoKodu. On a match the picker is selected and disabled, so
            // the depot of an opened document cannot be changed through it.
            var matchingDepo = DepoListesi.FirstOrDefault(d => d.DepoKodu == selectedEvrakDepo);
            if (matchingDepo != null)
            {
                DepoPicker.SelectedItem = matchingDepo;
                DepoPicker.IsEnabled = false;
            }
        }
        if (OdemeTipiPicker != null && OdemeTipiPicker.Items.Count > 0)
        {
            var odemeTipi = IrsaliyeMasterModel.OdemeTipi;
            // IndexOf returns -1 when the stored text is absent, which skips the selection. The
            // payment type stays editable, unlike the depot, currency and special code.
            var selectedIndex = OdemeTipiPicker.Items.IndexOf(odemeTipi);
            if (selectedIndex >= 0)
            {
                OdemeTipiPicker.SelectedIndex = selectedIndex;
            }
        }
        if (DovizTipiPicker != null && DovizTipiPicker.Items.Count > 0)
        {
            // This uses DovizTipi from the master record, while LoadDataAsync fills
            // EvrakUstBilgiDovizKodu from DovizKodu.
            var dovizTipi = IrsaliyeMasterModel.DovizTipi;
            var selectedIndex = DovizTipiPicker.Items.IndexOf(dovizTipi);
            if (selectedIndex >= 0)
            {
                DovizTipiPicker.SelectedIndex = selectedIndex;
                DovizTipiPicker.IsEnabled = false;
            }
        }
        if (OzelKodPicker != null && OzelKodPicker.Items.Count > 0)
        {
            var ozelKodu = IrsaliyeMasterModel.OzelKod;
            var selectedIndex = OzelKodPicker.Items.IndexOf(ozelKodu);
            if (selectedIndex >= 0)
            {
                OzelKodPicker.SelectedIndex = selectedIndex;
                OzelKodPicker.IsEnabled = false;
            }
        }
    }
    private bool isBarkodOkuyucuKullaniyor = false;
    /// <summary>
    /// Each step awaits the previous one, so a failure stops every later step, including the
    /// due-date shift and the currency preselection, and is reported through an alert.
    /// </summary>
    private async Task InitializeIrsaliyePage()
    {
        try
        {
            // The series and sequence number load only in this chain, because an opened document
            // takes them from its stored record.
            await LoadEvrakSeri();
            await LoadEvrakSiraNo();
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
            await EvrakUstBilgiKiilitlemeIslemleri();
            await KullaniciSatirYetkileri();
            // Moves the payment date forward by the customer's average term. With OrtalamaVade 30
            // and the picker on today, the picker becomes today plus 30 days. Because the term is
            // added to the picker's current value, each run of this chain shifts it again.
            TimeSpan zaman = TimeSpan.FromDays(_musteriDetay.OrtalamaVade);
            OdemeTarihiPicker.Date = OdemeTarihiPicker.Date.Value.Add(zaman);
            // When exactly one currency is available it is preselected; with zero or several,
            // nothing is chosen.
            if (DovizTipiPicker.Items.Count == 1)
            {
                DovizTipiPicker.SelectedIndex = 0;
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", "Veriler yüklenirken bir hata oluştu: " + ex.Message, "Tamam");
        }
    }
    /// <summary>
    /// Runs in the same order as InitializeIrsaliyePage, but skips the series and sequence loads
    /// and uses LoadOdemeTipleriEskiEvrak for payment types. It also skips the due-date shift and
    /// the currency preselection, because LoadDataAsync afterwards sets the payment date and picker
    /// selections from the stored record.
    /// </summary>
    private async Task InitializeIrsaliyePageEskiEvrak()
    {
        try
        {
            await LoadOzelKodlar();
            await LoadOdemeTipleriEskiEvrak();
            await LoadDovizTipleri();
            await LoadDepolarAsync();
            await LoadMusteriOzelKodu();
            await LoadMusteriDovizTuru();
            await LoadMusteriBakiye();
            await LoadSatirlarAsync();
            await LoadToplamlarAsync();
            await GetLocationAsync();
            await EvrakUstBilgiKiilitlemeIslemleri();
            await KullaniciSatirYetkileri();
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", "Veriler yüklenirken bir hata oluştu: " + ex.Message, "Tamam");
        }
    }
}
