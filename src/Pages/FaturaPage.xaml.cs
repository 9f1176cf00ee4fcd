/*
 * Drives a MAUI tabbed page for creating or reopening one customer's invoice-type document, with
 * the page acting as its own binding context. The parameterless constructor only sets defaults.
 * The new-document constructor stores customer and document-type strings, fills the header labels
 * and starts InitializeFaturaPage. The saved-document constructor derives the same values from a
 * FaturaMasterModel and starts LoadDataAsync, which loads lookup data first, then overwrites the
 * header with the saved values, marks the document saved and selects matching picker entries. Both
 * load chains await each step in a fixed order, and the first exception skips the remaining steps
 * and shows an alert.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using System.Net.Http.Json;
using Microsoft.Maui.Media;
using MideTra.Models;
using ZXing;
using ZXing.Net.Maui;
using ZXing.QrCode.Internal;

namespace MideTra.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FaturaPage : TabbedPage
    {
        /// <summary>
        /// Context values are set only by the two parameterized constructors and are readonly
        /// afterwards; with the parameterless constructor they all stay null.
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
        /// Read once from ApiSettingsPage.APIURL at construction, so reassigning that setting later
        /// does not change the address an already open page holds.
        /// </summary>
        private readonly string _apiUrl;
        private double enlem;
        private double boylam;
        private int secilenDepoNo;
        private bool _yeniEvrakmi;
        private int _yazdirmaSayisi;
        private string _evrakUstBilgiMusteriKodu;
        private DateTime _evrakUstBilgiTarihi;
        private DateTime _evrakUstBilgiTeslimTarihi;
        private DateTime _evrakUstBilgiOdemeTarihi;
        private string _evrakUstBilgiDepoKodu;
        private string _evrakUstBilgiDovizKodu;
        private string _evrakUstBilgiOdemeTipi;
        private string _evrakUstBilgiOzelKodu;
        private bool _kaydedildimi;
        private double _iskontosuzAraToplam;
        private double _araToplam;
        private double _iskontoToplami;
        private double _kdvToplami;
        private double _genelToplam;
        private bool _aktarildi;
        private bool _iptal;
        private MusteriDetayModel _musteriDetay;
        private bool _eklemeYapiliyor;
        private bool isSearching = false;
        private bool isBarkodOkuyucuKullaniyor = false;

        /// <summary>
        /// Plain auto-properties with no change notification, so setting them after binding does
        /// not refresh the UI; the constructors therefore also write the date pickers directly.
        /// </summary>
        public DateTime EvrakTarihi { get; set; }
        public DateTime TeslimTarihi { get; set; }
        public DateTime OdemeTarihi { get; set; }
        public ObservableCollection<string> DovizTipleri { get; set; }
        public ObservableCollection<string> OzelKodlar { get; set; }
        /// <summary>
        /// Each read of these command properties builds a new Command instance. SilCommand is
        /// typed, so its parameter must be a StokSatirModel.
        /// </summary>
        public Command EkleSatirCommand => new Command(EkleSatir);
        public Command DetayCommand => new Command(ShowSatirDetay);
        public Command SilCommand => new Command<StokSatirModel>(SilSatir);
        /// <summary>
        /// Each header and total property below follows one pattern: the setter stores the value
        /// and always raises PropertyChanged, even when the new value equals the old one, so XAML
        /// bindings re-read it.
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
        public int YazdirmaSayisi
        {
            get => _yazdirmaSayisi;
            set
            {
                _yazdirmaSayisi = value;
                OnPropertyChanged(nameof(YazdirmaSayisi));
            }
        }
        public string EvrakUstBilgiMusteriKodu
        {
            get => _evrakUstBilgiMusteriKodu;
            set
            {
                _evrakUstBilgiMusteriKodu = value;
                OnPropertyChanged(nameof(EvrakUstBilgiMusteriKodu));
            }
        }
        public DateTime EvrakUstBilgiTarihi
        {
            get => _evrakUstBilgiTarihi;
            set
            {
                _evrakUstBilgiTarihi = value;
                OnPropertyChanged(nameof(EvrakUstBilgiTarihi));
            }
        }
        public DateTime EvrakUstBilgiTeslimTarihi
        {
            get => _evrakUstBilgiTeslimTarihi;
            set
            {
                _evrakUstBilgiTeslimTarihi = value;
                OnPropertyChanged(nameof(EvrakUstBilgiTeslimTarihi));
            }
        }
        public DateTime EvrakUstBilgiOdemeTarihi
        {
            get => _evrakUstBilgiOdemeTarihi;
            set
            {
                _evrakUstBilgiOdemeTarihi = value;
                OnPropertyChanged(nameof(EvrakUstBilgiOdemeTarihi));
            }
        }
        public string EvrakUstBilgiDepoKodu
        {
            get => _evrakUstBilgiDepoKodu;
            set
            {
                _evrakUstBilgiDepoKodu = value;
                OnPropertyChanged(nameof(EvrakUstBilgiDepoKodu));
            }
        }
        public string EvrakUstBilgiDovizKodu
        {
            get => _evrakUstBilgiDovizKodu;
            set
            {
                _evrakUstBilgiDovizKodu = value;
                OnPropertyChanged(nameof(EvrakUstBilgiDovizKodu));
            }
        }
        public string EvrakUstBilgiOdemeTipi
        {
            get => _evrakUstBilgiOdemeTipi;
            set
            {
                _evrakUstBilgiOdemeTipi = value;
                OnPropertyChanged(nameof(EvrakUstBilgiOdemeTipi));
            }
        }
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
        /// Starts false in every constructor and becomes true only in LoadDataAsync, once a saved
        /// document's header has been applied.
        /// </summary>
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
        /// All five totals are reset to zero by every constructor.
        /// </summary>
        public double IskontosuzAraToplam
        {
            get => _iskontosuzAraToplam;
            set
            {
                _iskontosuzAraToplam = value;
                OnPropertyChanged(nameof(IskontosuzAraToplam));
            }
        }
        public double AraToplam
        {
            get => _araToplam;
            set
            {
                _araToplam = value;
                OnPropertyChanged(nameof(AraToplam));
            }
        }
        public double IskontoToplami
        {
            get => _iskontoToplami;
            set
            {
                _iskontoToplami = value;
                OnPropertyChanged(nameof(IskontoToplami));
            }
        }
        public double KDVToplami
        {
            get => _kdvToplami;
            set
            {
                _kdvToplami = value;
                OnPropertyChanged(nameof(KDVToplami));
            }
        }
        public double GenelToplam
        {
            get => _genelToplam;
            set
            {
                _genelToplam = value;
                OnPropertyChanged(nameof(GenelToplam));
            }
        }
        public bool Aktarildi
        {
            get => _aktarildi;
            set
            {
                _aktarildi = value;
                OnPropertyChanged(nameof(Aktarildi));
            }
        }
        public bool Iptal
        {
            get => _iptal;
            set
            {
                _iptal = value;
                OnPropertyChanged(nameof(Iptal));
            }
        }
        /// <summary>
        /// The two line collections hold different model types: StokSatirModel for saved lines and
        /// FaturaDetayModel for added lines.
        /// </summary>
        public ObservableCollection<StokSatirModel> KaydedilenSatirlar { get; set; }
        public ObservableCollection<FaturaDetayModel> EklenenSatirlar { get; set; }

        /// <summary>
        /// The initializer captures today's date when the object is built; the parameterized
        /// constructors assign it again before copying it into the three document dates.
        /// </summary>
        public DateTime BugunTarihi { get; set; } = DateTime.Today;
        public ObservableCollection<DepoModel> DepoListesi { get; set; }
        public ObservableCollection<BirimModel> BirimListesi { get; set; }
        /// <summary>
        /// One HttpClient per page instance, created with the object and kept for its lifetime.
        /// </summary>
        private readonly HttpClient _client = new HttpClient();
        /// <summary>
        /// Initialized inline, then replaced with a fresh empty collection by both parameterized
        /// constructors.
        /// </summary>
        private ObservableCollection<KampanyaModel> Kampanyalar { get; set; } = new ObservableCollection<KampanyaModel>();

        /// <summary>
        /// Sets defaults only: DepoListesi and BirimListesi stay null, no pickers or labels are
        /// touched and no data is loaded.
        /// </summary>
        public FaturaPage()
        {
            InitializeComponent();
            // Collection'ları initialize et
            KaydedilenSatirlar = new ObservableCollection<StokSatirModel>();
            EklenenSatirlar = new ObservableCollection<FaturaDetayModel>();

            // BindingContext'i ayarla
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
        /// New-document path: the document type, direction and normal/return flags come straight
        /// from the caller instead of being derived.
        /// </summary>
        public FaturaPage(string kullaniciAdi, string lisansNumarasi, string sirketAdi, string musteriKodu, string adresKodu, string unvan, string adres, string ilIlce, string alisSatisTipi, string evrakTipi, string girisCikisTipi, string normalIade, MusteriDetayModel musteriDetay, bool yeniEvrakmi)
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
            // Collection'ları initialize et
            KaydedilenSatirlar = new ObservableCollection<StokSatirModel>();
            EklenenSatirlar = new ObservableCollection<FaturaDetayModel>();
            DepoListesi = new ObservableCollection<DepoModel>();
            BirimListesi = new ObservableCollection<BirimModel>();
            Kampanyalar = new ObservableCollection<KampanyaModel>();

            // BindingContext'i ayarla
            BindingContext = this;
            BugunTarihi = DateTime.Today;
            EvrakTarihi = BugunTarihi;
            TeslimTarihi = BugunTarihi;
            OdemeTarihi = BugunTarihi;
            // Pushed into the pickers by hand because EvrakTarihi, TeslimTarihi and OdemeTarihi do
            // not notify bindings.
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
            // Taken from the caller rather than forced to true, unlike the parameterless
            // constructor.
            YeniEvrakmi = yeniEvrakmi;
            YazdirmaSayisi = 0;
            EvrakUstBilgiTarihi = DateTime.Today;
            EvrakUstBilgiTeslimTarihi = DateTime.Today;
            EvrakUstBilgiOdemeTarihi = DateTime.Today;
            EvrakUstBilgiDepoKodu = "0";
            EvrakUstBilgiDovizKodu = "TL";
            EvrakUstBilgiOdemeTipi = "ACIK";
            EvrakUstBilgiOzelKodu = "0";

            // Header labels show the raw arguments, not values from musteriDetay.
            MusteriKoduLabel.Text = musteriKodu;
            UnvanLabel.Text = unvan;
            AdresLabel.Text = adres;
            IlIlceLabel.Text = ilIlce;
            // Page yüklendiğinde verileri çek
            InitializeFaturaPage();
        }

        /// <summary>
        /// Saved-document path: customer and type data come from the master record, address data
        /// from musteriDetay, and both are dereferenced here, so a null for either throws before
        /// the page is built.
        /// </summary>
        public FaturaPage(string kullaniciAdi, string lisansNumarasi, string sirketAdi, FaturaMasterModel FaturaMasterModel, MusteriDetayModel musteriDetay, bool yeniEvrakmi)
        {
            InitializeComponent();
            _kullaniciAdi = kullaniciAdi;
            _lisansNumarasi = lisansNumarasi;
            _sirketAdi = sirketAdi;
            _musteriKodu = FaturaMasterModel.MusteriKodu;
            // AdresNo is converted to text because the address code is held as a string.
            _adresKodu = FaturaMasterModel.AdresNo.ToString();
            _unvan = FaturaMasterModel.Unvan;
            _adres = musteriDetay.Adres;
            // Province and district are joined with a single backslash, e.g. Il "A" and Ilce "B"
            // give "A\B"; the same form is used for IlIlceLabel below.
            _ilIlce = musteriDetay.Il + "\\" + musteriDetay.Ilce;
            _alisSatisTipi = FaturaMasterModel.Tipi;
            _evrakTipi = FaturaMasterModel.EvrakTipi;
            // Direction is derived from the record type: exactly "SATIS" gives "CIKIS"; any other
            // value, including null, gives "GIRIS".
            _girisCikisTipi = FaturaMasterModel.Tipi == "SATIS" ? "CIKIS" : "GIRIS";
            _normalIade = FaturaMasterModel.NormalIade;
            _apiUrl = ApiSettingsPage.APIURL;
            _musteriDetay = musteriDetay;
            // Collection'ları initialize et
            KaydedilenSatirlar = new ObservableCollection<StokSatirModel>();
            EklenenSatirlar = new ObservableCollection<FaturaDetayModel>();
            DepoListesi = new ObservableCollection<DepoModel>();
            BirimListesi = new ObservableCollection<BirimModel>();
            Kampanyalar = new ObservableCollection<KampanyaModel>();

            // BindingContext'i ayarla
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

            // Labels here come from musteriDetay, not from the master record's own MusteriKodu and
            // Unvan.
            MusteriKoduLabel.Text = musteriDetay.MusteriKodu;
            UnvanLabel.Text = musteriDetay.Unvan;
            AdresLabel.Text = musteriDetay.Adres;
            IlIlceLabel.Text = musteriDetay.Il + "\\" + musteriDetay.Ilce;

            // Not awaited; the page can appear with default header values until the saved ones are
            // applied.
            LoadDataAsync(FaturaMasterModel);
        }

        /// <summary>
        /// Lookups are loaded before the saved header is applied so the pickers have items to
        /// select. InitializeFaturaPageEskiEvrak catches its own exceptions, so the header is still
        /// applied after a failed load step; only an exception from the assignments below reaches
        /// this catch.
        /// </summary>
        private async Task LoadDataAsync(FaturaMasterModel FaturaMasterModel)
        {
            try
            {
                await InitializeFaturaPageEskiEvrak();
                EvrakSeriEntry.Text = FaturaMasterModel.EvrakSeri;
                EvrakSiraEntry.Text = FaturaMasterModel.EvrakSira.ToString();
                // Each nullable saved date falls back to today when absent; the same dates are
                // written to the header properties, the plain date properties and the pickers.
                EvrakUstBilgiTarihi = FaturaMasterModel.Tarih ?? DateTime.Today;
                EvrakUstBilgiTeslimTarihi = FaturaMasterModel.TeslimTarihi ?? DateTime.Today;
                EvrakUstBilgiOdemeTarihi = FaturaMasterModel.OdemeTarihi ?? DateTime.Today;
                EvrakUstBilgiDepoKodu = FaturaMasterModel.DepoKodu;
                EvrakUstBilgiDovizKodu = FaturaMasterModel.DovizKodu;
                EvrakUstBilgiOdemeTipi = FaturaMasterModel.OdemeTipi;
                EvrakUstBilgiOzelKodu = FaturaMasterModel.OzelKod;
                EvrakTarihi = FaturaMasterModel.Tarih ?? DateTime.Today;
                TeslimTarihi = FaturaMasterModel.TeslimTarihi ?? DateTime.Today;
                OdemeTarihi = FaturaMasterModel.OdemeTarihi ?? DateTime.Today;
                EvrakTarihiPicker.Date = EvrakTarihi;
                TeslimTarihiPicker.Date = TeslimTarihi;
                OdemeTarihiPicker.Date = OdemeTarihi;
                Kaydedildimi = true;
                // A missing print count is treated as zero.
                YazdirmaSayisi = FaturaMasterModel.YazdirmaSayisi ?? 0;
                // Runs last because matching needs DepoListesi and the picker Items already
                // filled.
                SetPickerValues(FaturaMasterModel);
            }
            catch (Exception ex)
            {
                await DisplayAlert("Hata", $"Veriler yüklenirken bir hata oluştu: {ex.Message}", "Tamam");
            }
        }

        /// <summary>
        /// Matches each saved header value against a picker by exact equality and selects it when
        /// found. Store, currency and special-code pickers are then disabled; the payment-type
        /// picker stays editable. With no match the picker keeps its current selection and stays
        /// enabled.
        /// </summary>
        private void SetPickerValues(FaturaMasterModel FaturaMasterModel)
        {
            // Depo seçimi
            if (DepoPicker != null && DepoListesi.Count > 0)
            {
                var selectedEvrakDepo = FaturaMasterModel.DepoKodu;
                // Store is matched on DepoKodu among DepoModel objects and set through
                // SelectedItem, unlike the string pickers below, which are set by index.
                var matchingDepo = DepoListesi.FirstOrDefault(d => d.DepoKodu == selectedEvrakDepo);
                if (matchingDepo != null)
                {
                    DepoPicker.SelectedItem = matchingDepo;
                    DepoPicker.IsEnabled = false;
                }
            }

            // Ödeme tipi seçimi
            if (OdemeTipiPicker != null && OdemeTipiPicker.Items.Count > 0)
            {
                var odemeTipi = FaturaMasterModel.OdemeTipi;
                // Index lookup in the picker's string items, e.g. Items ["A", "B"] and OdemeTipi
                // "B" give index 1; a value not in the list gives -1 and nothing is selected.
                var odemeTipiIndex = OdemeTipiPicker.Items.IndexOf(odemeTipi);
                if (odemeTipiIndex >= 0)
                {
                    OdemeTipiPicker.SelectedIndex = odemeTipiIndex;
                }
            }

            // Döviz tipi seçimi
            if (DovizTipiPicker != null && DovizTipiPicker.Items.Count > 0)
            {
                // Currency is matched using the record's DovizTipi, while LoadDataAsync stores
                // DovizKodu in EvrakUstBilgiDovizKodu.
                var selectedDovizTipi = FaturaMasterModel.DovizTipi;
                var index = DovizTipiPicker.Items.IndexOf(selectedDovizTipi);
                if (index >= 0)
                {
                    DovizTipiPicker.SelectedIndex = index;
                    DovizTipiPicker.IsEnabled = false;
                }
            }

            // Özel kod seçimi
            if (OzelKodPicker != null && OzelKodPicker.Items.Count > 0)
            {
                var selectedOzelKod = FaturaMasterModel.OzelKod;
                var index = OzelKodPicker.Items.IndexOf(selectedOzelKod);
                if (index >= 0)
                {
                    OzelKodPicker.SelectedIndex = index;
                    OzelKodPicker.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// New-document load chain: series and sequence number first, then lookup lists, customer
        /// data, lines, totals, location, header locks, line permissions and campaigns. Every step
        /// is awaited in turn, so an exception stops all later steps, including the due-date shift
        /// below.
        /// </summary>
        private async Task InitializeFaturaPage()
        {
            try
            {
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
                await LoadKampanyalar();
                // Moves the payment date forward by the customer's average term, e.g. a picker
                // date of the 10th and OrtalamaVade 30 give the date 30 days later. The
                // constructor already set the picker's date, so Value has a date to read.
                TimeSpan fark = TimeSpan.FromDays(_musteriDetay.OrtalamaVade);
                // Only the picker moves; OdemeTarihi and EvrakUstBilgiOdemeTarihi keep today's
                // date.
                OdemeTarihiPicker.Date = OdemeTarihiPicker.Date.Value.Add(fark);
                // A currency list with exactly one entry is selected automatically; with more
                // entries the choice is left to the user.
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
        /// Saved-document load chain: the same steps as InitializeFaturaPage, except the series and
        /// sequence loads are skipped, since LoadDataAsync fills those fields from the record, and
        /// payment types come from LoadOdemeTipleriEskiEvrak. There is no due-date shift, because
        /// the saved dates are applied afterwards. Exceptions are shown here and not passed to the
        /// caller.
        /// </summary>
        private async Task InitializeFaturaPageEskiEvrak()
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
                await LoadKampanyalar();
            }
            catch (Exception ex)
            {
                await DisplayAlert("Hata", $"Veriler yüklenirken bir hata oluştu: {ex.Message}", "Tamam");
            }
        }
    }
}
