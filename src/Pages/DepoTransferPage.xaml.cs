/*
 * Drives a tabbed page for creating or reopening a depot transfer document, with the page itself
 * as BindingContext so that header fields, totals and row collections bind to it directly. The
 * full constructor starts InitializeDepoTransferPage for a new document. The master-model
 * constructor starts LoadDataAsync, which runs a shorter loader chain, then copies the stored
 * header into the page and fixes the pickers. Neither task is awaited, so the constructor returns
 * before any data arrives, and each chain reports its own errors with an alert. LoadSatirlarAsync
 * reads the series, order number and customer code from on-screen controls, so those must be
 * filled before rows are requested.
 */
using MideTra.Models;
using Newtonsoft.Json;
using System.Collections.ObjectModel;
using System.Net.Http.Json;


namespace MideTra.Pages
{
    public partial class DepoTransferPage : TabbedPage
    {
        /// <summary>
        /// Context captured once in a constructor and reused in every request; the parameterless
        /// constructor leaves all of these null.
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
        /// Read from ApiSettingsPage.APIURL at construction, so a later change there does not reach
        /// a page that is already open.
        /// </summary>
        private readonly string _apiUrl;

        double enlem;
        double boylam;
        int secilenDepoNo;
        int secilenHedefDepoNo;
        /// <summary>
        /// These dates raise no change notification, so code that changes them also assigns the
        /// picker Date directly, as the constructors and LoadDataAsync do.
        /// </summary>
        public DateTime EvrakTarihi { get; set; }
        public DateTime TeslimTarihi { get; set; }
        public DateTime OdemeTarihi { get; set; }
        /// <summary>
        /// Holds today's date from construction; the full constructors reassign it and then copy it
        /// into the three dates above.
        /// </summary>
        public DateTime BugunTarihi { get; set; } = DateTime.Today;
        public ObservableCollection<string> DovizTipleri { get; set; }
        public ObservableCollection<string> OzelKodlar { get; set; }
        /// <summary>
        /// Each read of these properties builds a new Command; none of the three is cached.
        /// </summary>
        public Command EkleSatirCommand => new Command(EkleSatir);
        public Command DetayCommand => new Command(ShowSatirDetay);
        public Command SilCommand => new Command<StokSatirModel>(SilSatir);

        private bool _yeniEvrakmi;
        /// <summary>
        /// True for a new document; EvrakYukle skips reloading both depot lists when it is false.
        /// </summary>
        public bool YeniEvrakmi
        {
            get => _yeniEvrakmi;
            set
            {
                _yeniEvrakmi = value;
                OnPropertyChanged("YeniEvrakmi");
            }
        }
        private int _yazdirmaSayisi;
        public int YazdirmaSayisi
        {
            get => _yazdirmaSayisi;
            set
            {
                _yazdirmaSayisi = value;
                OnPropertyChanged("YazdirmaSayisi");
            }
        }
        /// <summary>
        /// Document header values; every constructor seeds them with today's date, depot and
        /// special code "0", currency "TL" and payment type "ACIK", and LoadDataAsync overwrites
        /// them from a stored master.
        /// </summary>
        private string _evrakUstBilgiMusteriKodu;
        public string EvrakUstBilgiMusteriKodu
        {
            get => _evrakUstBilgiMusteriKodu;
            set
            {
                _evrakUstBilgiMusteriKodu = value;
                OnPropertyChanged("EvrakUstBilgiMusteriKodu");
            }
        }
        private DateTime _evrakUstBilgiTarihi;
        public DateTime EvrakUstBilgiTarihi
        {
            get => _evrakUstBilgiTarihi;
            set
            {
                _evrakUstBilgiTarihi = value;
                OnPropertyChanged("EvrakUstBilgiTarihi");
            }
        }
        private DateTime _evrakUstBilgiTeslimTarihi;
        public DateTime EvrakUstBilgiTeslimTarihi
        {
            get => _evrakUstBilgiTeslimTarihi;
            set
            {
                _evrakUstBilgiTeslimTarihi = value;
                OnPropertyChanged("EvrakUstBilgiTeslimTarihi");
            }
        }
        private DateTime _evrakUstBilgiOdemeTarihi;
        public DateTime EvrakUstBilgiOdemeTarihi
        {
            get => _evrakUstBilgiOdemeTarihi;
            set
            {
                _evrakUstBilgiOdemeTarihi = value;
                OnPropertyChanged("EvrakUstBilgiOdemeTarihi");
            }
        }
        private string _evrakUstBilgiDepoKodu;
        public string EvrakUstBilgiDepoKodu
        {
            get => _evrakUstBilgiDepoKodu;
            set
            {
                _evrakUstBilgiDepoKodu = value;
                OnPropertyChanged("EvrakUstBilgiDepoKodu");
            }
        }
        private string _evrakUstBilgiDovizKodu;
        public string EvrakUstBilgiDovizKodu
        {
            get => _evrakUstBilgiDovizKodu;
            set
            {
                _evrakUstBilgiDovizKodu = value;
                OnPropertyChanged("EvrakUstBilgiDovizKodu");
            }
        }
        private string _evrakUstBilgiOdemeTipi;
        public string EvrakUstBilgiOdemeTipi
        {
            get => _evrakUstBilgiOdemeTipi;
            set
            {
                _evrakUstBilgiOdemeTipi = value;
                OnPropertyChanged("EvrakUstBilgiOdemeTipi");
            }
        }
        private string _evrakUstBilgiOzelKodu;
        public string EvrakUstBilgiOzelKodu
        {
            get => _evrakUstBilgiOzelKodu;
            set
            {
                _evrakUstBilgiOzelKodu = value;
                OnPropertyChanged("EvrakUstBilgiOzelKodu");
            }
        }

        /// <summary>
        /// Stays false for a new document; LoadDataAsync sets it true when a stored document is
        /// reopened.
        /// </summary>
        private bool _kaydedildimi;
        public bool Kaydedildimi
        {
            get => _kaydedildimi;
            set
            {
                _kaydedildimi = value;
                OnPropertyChanged("Kaydedildimi");
            }
        }

        /// <summary>
        /// The five totals start at 0 in every constructor, and each setter raises PropertyChanged
        /// so bound values refresh when a total is replaced.
        /// </summary>
        private double _iskontosuzAraToplam;
        public double IskontosuzAraToplam
        {
            get => _iskontosuzAraToplam;
            set
            {
                _iskontosuzAraToplam = value;
                OnPropertyChanged("IskontosuzAraToplam");
            }
        }

        private double _araToplam;
        public double AraToplam
        {
            get => _araToplam;
            set
            {
                _araToplam = value;
                OnPropertyChanged("AraToplam");
            }
        }

        private double _iskontoToplami;
        public double IskontoToplami
        {
            get => _iskontoToplami;
            set
            {
                _iskontoToplami = value;
                OnPropertyChanged("IskontoToplami");
            }
        }

        private double _kdvToplami;
        public double KDVToplami
        {
            get => _kdvToplami;
            set
            {
                _kdvToplami = value;
                OnPropertyChanged("KDVToplami");
            }
        }

        private double _genelToplam;
        public double GenelToplam
        {
            get => _genelToplam;
            set
            {
                _genelToplam = value;
                OnPropertyChanged("GenelToplam");
            }
        }

        private bool _aktarildi;
        public bool Aktarildi
        {
            get => _aktarildi;
            set
            {
                _aktarildi = value;
                // OnPropertyChanged with no argument takes the caller's member name, so this
                // raises the same "Aktarildi" notification that the other setters name explicitly.
                OnPropertyChanged();
            }
        }

        private bool _iptal;
        public bool Iptal
        {
            get => _iptal;
            set
            {
                _iptal = value;
                OnPropertyChanged("Iptal");
            }
        }

        private MusteriDetayModel _musteriDetay;
        private bool _eklemeYapiliyor = false;
        public ObservableCollection<StokSatirModel> KaydedilenSatirlar { get; set; }
        private readonly HttpClient _client = new HttpClient();

        /// <summary>
        /// Rows currently on the document; LoadSatirlarAsync clears and refills this collection
        /// from the server response.
        /// </summary>
        public ObservableCollection<DepoTransferDetayModel> EklenenSatirlar { get; set; }
        /// <summary>
        /// Source and target depot lists; SetPickerValues looks up a stored document's depot codes
        /// in these, so they must be loaded first.
        /// </summary>
        public ObservableCollection<DepoModel> DepoListesi { get; set; }
        public ObservableCollection<DepoModel> HedefDepoListesi { get; set; }
        public ObservableCollection<BirimModel> BirimListesi { get; set; } // Yeni eklenen
        bool isSearching = false;
        bool isBarkodOkuyucuKullaniyor = false;

        // Tasarım zamanı için parametresiz constructor (hata almamak adına)
        public DepoTransferPage()
        {
            // Only sets default values: no context is stored and no loading task starts.
            InitializeComponent();
            KaydedilenSatirlar = new ObservableCollection<StokSatirModel>();
            EklenenSatirlar = new ObservableCollection<DepoTransferDetayModel>();
            DepoListesi = new ObservableCollection<DepoModel>();
            HedefDepoListesi = new ObservableCollection<DepoModel>();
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

        // Normal kullanım için constructor
        public DepoTransferPage(
            string kullaniciAdi,
            string lisansNumarasi,
            string sirketAdi,
            string musteriKodu,
            string adresKodu,
            string unvan,
            string adres,
            string ilIlce,
            string alisSatisTipi,
            string evrakTipi,
            string girisCikisTipi,
            string normalIade,
            MusteriDetayModel musteriDetay,
            bool yeniEvrakmi)
        {
            // InitializeComponent must run first, because the constructor assigns values to
            // pickers and labels that it creates.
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
            EklenenSatirlar = new ObservableCollection<DepoTransferDetayModel>();
            DepoListesi = new ObservableCollection<DepoModel>();
            HedefDepoListesi = new ObservableCollection<DepoModel>();
            BirimListesi = new ObservableCollection<BirimModel>(); // Yeni eklenen
            // BindingContext is set before the properties are seeded, so each setter's
            // notification reaches bindings that are already attached.
            BindingContext = this;

            BugunTarihi = DateTime.Today;
            EvrakTarihi = BugunTarihi;
            TeslimTarihi = BugunTarihi;
            OdemeTarihi = BugunTarihi;

            EvrakTarihiPicker.Date = EvrakTarihi;
            TeslimTarihiPicker.Date = TeslimTarihi;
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
            // The labels come straight from the parameters; LoadSatirlarAsync later reads
            // MusteriKoduLabel.Text as the customer code in its query.
            MusteriKoduLabel.Text = musteriKodu;
            UnvanLabel.Text = unvan;

            // Fire-and-forget: the discard lets the constructor return at once, and
            // InitializeDepoTransferPage catches its own exceptions, so nothing propagates from
            // here.
            _ = InitializeDepoTransferPage();
        }

        // Normal kullanım için constructor
        public DepoTransferPage(
            string kullaniciAdi,
            string lisansNumarasi,
            string sirketAdi,
            DepoTransferMasterModel DepoTransferMasterModel,
            MusteriDetayModel musteriDetay,
            bool yeniEvrakmi)
        {
            InitializeComponent();

            _kullaniciAdi = kullaniciAdi;
            _lisansNumarasi = lisansNumarasi;
            _sirketAdi = sirketAdi;
            // Context comes from the stored master record; musteriDetay must not be null, because
            // its address, province and district are read directly.
            _musteriKodu = DepoTransferMasterModel.MusteriKodu;
            _adresKodu = DepoTransferMasterModel.AdresNo.ToString();
            _unvan = DepoTransferMasterModel.Unvan;
            _adres = musteriDetay.Adres;
            // Joins province and district with a backslash; for example, Il "Ankara" and Ilce
            // "Cankaya" give "Ankara\Cankaya".
            _ilIlce = musteriDetay.Il + "\\" + musteriDetay.Ilce;
            _alisSatisTipi = DepoTransferMasterModel.Tipi;
            _evrakTipi = DepoTransferMasterModel.EvrakTipi;
            // Derived rather than passed in: Tipi "SATIS" gives "CIKIS", and any other value,
            // including null, gives "GIRIS".
            _girisCikisTipi = DepoTransferMasterModel.Tipi == "SATIS" ? "CIKIS" : "GIRIS";
            _normalIade = DepoTransferMasterModel.NormalIade;
            _apiUrl = ApiSettingsPage.APIURL;
            _musteriDetay = musteriDetay;

            KaydedilenSatirlar = new ObservableCollection<StokSatirModel>();
            EklenenSatirlar = new ObservableCollection<DepoTransferDetayModel>();
            DepoListesi = new ObservableCollection<DepoModel>();
            HedefDepoListesi = new ObservableCollection<DepoModel>();
            BirimListesi = new ObservableCollection<BirimModel>(); // Yeni eklenen
            BindingContext = this;

            BugunTarihi = DateTime.Today;
            EvrakTarihi = BugunTarihi;
            TeslimTarihi = BugunTarihi;
            OdemeTarihi = BugunTarihi;
            EvrakTarihiPicker.Date = EvrakTarihi;
            TeslimTarihiPicker.Date = TeslimTarihi;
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
            // The labels are filled from musteriDetay rather than from the master model, so
            // LoadSatirlarAsync queries with that customer code.
            MusteriKoduLabel.Text = musteriDetay.MusteriKodu;
            UnvanLabel.Text = musteriDetay.Unvan;


            // Not awaited, as in the other constructor; LoadDataAsync reports its own errors.
            _ = LoadDataAsync(DepoTransferMasterModel);
        }

        /// <summary>
        /// Reopens a stored document. It first runs the shared loaders, then copies the master's
        /// series, order number, dates, codes and print count into the page, and finally fixes the
        /// pickers.
        /// </summary>
        private async Task LoadDataAsync(DepoTransferMasterModel DepoTransferMasterModel)
        {
            try
            {
                //Ana ekranın iceriğin setleme
                await InitializeDepoTransferPageEskiEvrak();
                //Ust bilgi ekranın iceriğin setleme
                EvrakSeriEntry.Text = DepoTransferMasterModel.EvrakSeri;
                EvrakSiraEntry.Text = DepoTransferMasterModel.EvrakSira.ToString();             
                // Each missing date falls back to today. For example, a master with Tarih null and
                // TeslimTarihi set keeps the stored delivery date but shows today as the document
                // date.
                EvrakUstBilgiTarihi = DepoTransferMasterModel.Tarih.HasValue ? DepoTransferMasterModel.Tarih.Value : DateTime.Today;
                EvrakUstBilgiTeslimTarihi = DepoTransferMasterModel.TeslimTarihi.HasValue ? DepoTransferMasterModel.TeslimTarihi.Value : DateTime.Today;
                EvrakUstBilgiOdemeTarihi = DepoTransferMasterModel.OdemeTarihi.HasValue ? DepoTransferMasterModel.OdemeTarihi.Value : DateTime.Today;
                EvrakUstBilgiDepoKodu = DepoTransferMasterModel.DepoKodu;
                EvrakUstBilgiDovizKodu = DepoTransferMasterModel.DovizKodu;
                EvrakUstBilgiOdemeTipi = DepoTransferMasterModel.OdemeTipi;
                EvrakUstBilgiOzelKodu = DepoTransferMasterModel.OzelKod;
                // The same stored dates are written again to the non-notifying properties, then
                // pushed into the pickers.
                EvrakTarihi = DepoTransferMasterModel.Tarih.HasValue ? DepoTransferMasterModel.Tarih.Value : DateTime.Today;
                TeslimTarihi = DepoTransferMasterModel.TeslimTarihi.HasValue ? DepoTransferMasterModel.TeslimTarihi.Value : DateTime.Today;
                OdemeTarihi = DepoTransferMasterModel.OdemeTarihi.HasValue ? DepoTransferMasterModel.OdemeTarihi.Value : DateTime.Today;
                EvrakTarihiPicker.Date = EvrakTarihi;
                TeslimTarihiPicker.Date = TeslimTarihi;
                // Marks the document as already stored, unlike the new-document path, which leaves
                // this false.
                Kaydedildimi = true;
                // A missing print count is treated as 0.
                YazdirmaSayisi = DepoTransferMasterModel.YazdirmaSayisi.HasValue ? DepoTransferMasterModel.YazdirmaSayisi.Value : 0;
                // Runs last so that the depot lists and currency items loaded above are available
                // for matching.
                SetPickerValues(DepoTransferMasterModel);
            }
            catch (Exception ex)
            {
                // Only exceptions thrown after the loader chain land here. The chain catches and
                // alerts on its own errors, then this method still goes on to set the header.
                await DisplayAlert("Hata", "Veriler yüklenirken bir hata oluştu: " + ex.Message, "Tamam");
            }
        }

        /// <summary>
        /// Selects and locks the stored depot, target depot and currency when a match exists. With
        /// an empty list or no match, that picker is left as it was and stays editable.
        /// </summary>
        private void SetPickerValues(DepoTransferMasterModel DepoTransferMasterModel)
        {
            if (DepoPicker != null && DepoListesi.Count > 0)
            {
                var selectedEvrakDepo = DepoTransferMasterModel.DepoKodu;
                // Matches on exact DepoKodu equality; when codes repeat, FirstOrDefault takes the
                // first matching depot.
                var depoModel = DepoListesi.FirstOrDefault(d => d.DepoKodu == selectedEvrakDepo);
                if (depoModel != null)
                {
                    DepoPicker.SelectedItem = depoModel;
                    DepoPicker.IsEnabled = false; // Depo sabitlensin
                }
            }

            if (HedefDepoPicker != null && HedefDepoListesi.Count > 0)
            {
                var selectedEvrakDepo = DepoTransferMasterModel.HedefDepoKodu;
                var hedefDepoModel = HedefDepoListesi.FirstOrDefault(d => d.DepoKodu == selectedEvrakDepo);
                if (hedefDepoModel != null)
                {
                    HedefDepoPicker.SelectedItem = hedefDepoModel;
                    HedefDepoPicker.IsEnabled = false; // Depo sabitlensin
                }
            }

            if (DovizTipiPicker != null && DovizTipiPicker.Items.Count > 0)
            {
                var selectedEvrakDoviz = DepoTransferMasterModel.DovizTipi;
                // IndexOf returns -1 when the stored currency is not among the picker items, and
                // the check below treats that as no match.
                var index = DovizTipiPicker.Items.IndexOf(selectedEvrakDoviz);
                if (index >= 0)
                {
                    DovizTipiPicker.SelectedIndex = index;
                    DovizTipiPicker.IsEnabled = false; // Döviz sabitlensin
                }
            }
        }

        /// <summary>
        /// Loads everything a new document needs, strictly in order. Series and order number come
        /// first, since LoadSatirlarAsync builds its query from those entries; then currencies,
        /// depots, customer currency, rows, totals, location, header locks and price permissions.
        /// An exception from any awaited step skips the remaining ones and shows one alert.
        /// LoadSatirlarAsync catches its own exceptions, so a failed row request does not stop the
        /// chain.
        /// </summary>
        private async Task InitializeDepoTransferPage()
        {
            try
            {
                //Ana ekranın iceriğin setleme
                await LoadEvrakSeri();
                await LoadEvrakSiraNo();
                await LoadDovizTipleri(); // await context üzerinden yeniden yükleme
                await LoadDepolarAsync();
                await LoadHedefDepolarAsync();
                await LoadMusteriDovizTuru();
                await LoadSatirlarAsync();
                await LoadToplamlarAsync();
                await GetLocationAsync(); // GPS istemek için Task'ı awaitliyoruz               
                await EvrakUstBilgiKiilitlemeIslemleri();
                await KullaniciSatirYetkileri(); // Kullanıcı satır yetkileri kontrolü
                //Döviz seçme
                if (DovizTipiPicker.Items.Count == 1)
                {
                    // With exactly one currency available it is selected automatically; with
                    // several, the user must choose.
                    DovizTipiPicker.SelectedIndex = 0;
                }

            }
            catch (Exception ex)
            {
                await DisplayAlert("Hata", "Veriler yüklenirken bir hata oluştu: " + ex.Message, "Tamam");
            }
        }

        /// <summary>
        /// Loader chain for a reopened document. It runs the same steps as
        /// InitializeDepoTransferPage minus the series and order number lookups, because
        /// LoadDataAsync takes those from the stored master, and without the single-currency
        /// auto-select. It catches and alerts on its own errors, then returns normally, so
        /// LoadDataAsync continues either way.
        /// </summary>
        private async Task InitializeDepoTransferPageEskiEvrak()
        {
            try
            {
                //Ana ekranın iceriğin setleme
                await LoadDovizTipleri(); // await context üzerinden yeniden yükleme
                await LoadDepolarAsync();
                await LoadHedefDepolarAsync();
                await LoadMusteriDovizTuru();
                await LoadSatirlarAsync();
                await LoadToplamlarAsync();
                await GetLocationAsync(); // GPS istemek için Task'ı awaitliyoruz               
                await EvrakUstBilgiKiilitlemeIslemleri();
                await KullaniciSatirYetkileri(); // Kullanıcı satır yetkileri kontrolü
            }
            catch (Exception ex)
            {
                await DisplayAlert("Hata", "Veriler yüklenirken bir hata oluştu: " + ex.Message, "Tamam");
            }
        }

        /// <summary>
        /// Enables KDV and price editing only when the "FiyataMudahale" preference is true; a
        /// missing preference counts as false. The bool is turned into text and parsed back, which
        /// yields the same value. The method has no await, so it finishes synchronously.
        /// </summary>
        private async Task KullaniciSatirYetkileri()
        {
            //Fiyata müdahale etme yetkisi 
            if (!bool.Parse(Preferences.Get("FiyataMudahale", false).ToString()))
            {
                KdvEntry.IsEnabled = false;
                FiyatLabel.IsEnabled = false;
            }
            else
            {
                KdvEntry.IsEnabled = true;
                FiyatLabel.IsEnabled = true;
            }
        }


        /// <summary>
        /// Reloads an open document's data without fetching a new series or order number and
        /// without reapplying price permissions; the single-currency auto-select works as in
        /// InitializeDepoTransferPage.
        /// </summary>
        private async Task EvrakYukle()
        {
            try
            {
                //Ana ekranın iceriğin setleme       
                await LoadDovizTipleri(); // await context üzerinden yeniden yükleme
                // A reopened document keeps the depots SetPickerValues selected from it.
                if (YeniEvrakmi)
                {
                    await LoadDepolarAsync();
                    await LoadHedefDepolarAsync();
                }
                await LoadMusteriDovizTuru();
                await LoadSatirlarAsync();
                await LoadToplamlarAsync();
                await GetLocationAsync(); // GPS istemek için Task'ı awaitliyoruz               
                await EvrakUstBilgiKiilitlemeIslemleri();
                //Döviz seçme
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
        /// Fetches the document's rows and replaces EklenenSatirlar with them. The query takes
        /// series, order number and customer code from the on-screen controls at call time, and
        /// only the user, license and company values are URL-escaped. Any exception, including a
        /// timeout, is swallowed and leaves the rows as they were.
        /// </summary>
        private async Task LoadSatirlarAsync()
        {
            try
            {
                var handler = new HttpClientHandler();
                // Uses a new client for each call and disposes it after the request; with the
                // 15-second timeout, a stalled request throws and the empty catch below absorbs
                // it.
                using (var client = new HttpClient(handler))
                {
                    client.Timeout = TimeSpan.FromSeconds(15); // Burada timeout ayarlanıyor
                    var response =
                        await client.GetAsync(
                            $"{_apiUrl}/api/DepoTransfer/GetEvrakDetay?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&evrakSeri={EvrakSeriEntry.Text}&evrakSira={EvrakSiraEntry.Text}&musteriKodu={MusteriKoduLabel.Text}&alisSatisTipi={_alisSatisTipi}&evrakTipi={_evrakTipi}&normalIade={_normalIade}");
                    // A non-success status leaves the current rows untouched.
                    if (response.IsSuccessStatusCode)
                    {
                        var json = await response.Content.ReadAsStringAsync();
                        // A JSON body of null deserializes to null, which becomes an empty list
                        // and so clears the rows.
                        var satirlar = JsonConvert.DeserializeObject<List<DepoTransferDetayModel>>(json) ?? new List<DepoTransferDetayModel>();

                        // The collection is changed through the main thread; Clear followed by one
                        // Add per row raises a change event for each step.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            EklenenSatirlar.Clear();
                            foreach (var satir in satirlar)
                            {
                                EklenenSatirlar.Add(satir);
                            }
                        });

                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }

}
