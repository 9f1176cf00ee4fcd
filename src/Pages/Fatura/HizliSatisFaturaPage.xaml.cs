/*
 * Runs a MAUI page for entering a sale invoice, acting as its own BindingContext so that the
 * notifying properties drive the XAML. The constructors fill read-only request context and header
 * defaults, then start an asynchronous load that they do not await. For a new document, the load
 * gets the last series and sequence from the API, writes them into EvrakSeriEntry and
 * EvrakSiraEntry, and then fetches lines using those entry texts. For an existing document, header
 * values come from a FaturaMasterModel after the load steps. Each HTTP call uses its own
 * HttpClient with a 15-second timeout.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using MideTra.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
// Gerekli using direktifleri
using System.Threading.Tasks;
using ZXing.Net.Maui;

namespace MideTra.Pages.Fatura
{
    public partial class HizliSatisFaturaPage : ContentPage
    {
        /// <summary>
        /// Request context that is sent in the API query strings; only the parameterised
        /// constructors set it, so the parameterless constructor leaves all of it null.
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
        private readonly string _apiUrl;

        private double enlem;
        private double boylam;
        /// <summary>
        /// Read from the PlasiyerCikisDepo preference when the field is created: "3" gives 3, a
        /// missing key falls back to "0", and a non-numeric value such as "x" also gives 0.
        /// </summary>
        private int secilenDepoNo = int.TryParse(Preferences.Default.Get("PlasiyerCikisDepo", "0"), out var depo) ? depo : 0;
        private bool _yeniEvrakmi;
        private int _yazdirmaSayisi;
        /// <summary>
        /// Header values bound to the XAML; every constructor sets them to today's date and the
        /// literals "0", "TL", "ACIK" and "0", and LoadDataAsync overwrites them from a saved
        /// document.
        /// </summary>
        private string _evrakUstBilgiMusteriKodu;
        private DateTime _evrakUstBilgiTarihi;
        private DateTime _evrakUstBilgiTeslimTarihi;
        private DateTime _evrakUstBilgiOdemeTarihi;
        private string _evrakUstBilgiDepoKodu;
        private string _evrakUstBilgiDovizKodu;
        private string _evrakUstBilgiOdemeTipi;
        private string _evrakUstBilgiOzelKodu;
        private bool _kaydedildimi;
        /// <summary>
        /// Totals are reset to 0 in each constructor before any loading starts.
        /// </summary>
        private double _iskontosuzAraToplam;
        private double _araToplam;
        private double _iskontoToplami;
        private double _kdvToplami;
        private double _genelToplam;
        private bool _aktarildi;
        private bool _iptal;
        private MusteriDetayModel _musteriDetay;
        /// <summary>
        /// Unlike the EvrakUstBilgi properties, these are plain auto-properties, so assigning them
        /// raises no change notification to bindings.
        /// </summary>
        public DateTime EvrakTarihi { get; set; }
        public DateTime TeslimTarihi { get; set; }
        public DateTime OdemeTarihi { get; set; }
        public DateTime BugunTarihi { get; set; } = DateTime.Today;
        public ObservableCollection<string> DovizTipleri { get; set; }
        public ObservableCollection<string> OzelKodlar { get; set; }

        /// <summary>
        /// Expression-bodied, so each read of the property creates a new Command instance.
        /// </summary>
        public Command EkleSatirCommand => new Command(EkleSatir);
        public Command DetayCommand => new Command(ShowSatirDetay);
        /// <summary>
        /// Typed to StokSatirModel, so the command parameter supplied by the binding must be of
        /// that type.
        /// </summary>
        public Command SilCommand => new Command<StokSatirModel>(SilSatir);

        private bool _eklemeYapiliyor;
        private bool isSearching = false;
        private bool isBarkodOkuyucuKullaniyor = false;

        /// <summary>
        /// Each notifying property from here down stores the value and raises OnPropertyChanged on
        /// every set, even when the value is unchanged.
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

        public bool Kaydedildimi
        {
            get => _kaydedildimi;
            set
            {
                _kaydedildimi = value;
                OnPropertyChanged(nameof(Kaydedildimi));
            }
        }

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

        public ObservableCollection<StokSatirModel> KaydedilenSatirlar { get; set; }
        /// <summary>
        /// Filled by LoadSatirlarAsync with the line rows returned for the current series and
        /// sequence.
        /// </summary>
        public ObservableCollection<FaturaDetayModel> EklenenSatirlar { get; set; }
        public ObservableCollection<BirimModel> BirimListesi { get; set; }

        /// <summary>
        /// The load methods below each declare a local _client with its own 15-second timeout,
        /// which hides this field inside them.
        /// </summary>
        private readonly HttpClient _client = new HttpClient();

        /// <summary>
        /// Sets the same defaults as the other constructors but fills no request context, leaves
        /// BirimListesi and _apiUrl unset, and starts no load.
        /// </summary>
        public HizliSatisFaturaPage()
        {
            InitializeComponent();
            KaydedilenSatirlar = new ObservableCollection<StokSatirModel>();
            EklenenSatirlar = new ObservableCollection<FaturaDetayModel>();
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
        /// Used for a document built from individual strings; it copies them into the read-only
        /// context, resets totals and header defaults, then starts InitializeHizliSatisFaturaPage,
        /// which fetches a fresh series and sequence.
        /// </summary>
        public HizliSatisFaturaPage(string kullaniciAdi, string lisansNumarasi, string sirketAdi,
           string musteriKodu, string adresKodu, string unvan, string adres, string ilIlce,
           string alisSatisTipi, string evrakTipi, string girisCikisTipi, string normalIade,
           MusteriDetayModel musteriDetay, bool yeniEvrakmi)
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
            // Read once here from ApiSettingsPage.APIURL, so a later change there does not affect
            // an already created page.
            _apiUrl = ApiSettingsPage.APIURL;
            _musteriDetay = musteriDetay;

            KaydedilenSatirlar = new ObservableCollection<StokSatirModel>();
            EklenenSatirlar = new ObservableCollection<FaturaDetayModel>();
            BirimListesi = new ObservableCollection<BirimModel>();
            BindingContext = this;

            BugunTarihi = DateTime.Today;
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

            YeniEvrakmi = yeniEvrakmi;
            YazdirmaSayisi = 0;
            EvrakUstBilgiTarihi = DateTime.Today;
            EvrakUstBilgiTeslimTarihi = DateTime.Today;
            EvrakUstBilgiOdemeTarihi = DateTime.Today;
            EvrakUstBilgiDepoKodu = "0";
            EvrakUstBilgiDovizKodu = "TL";
            EvrakUstBilgiOdemeTipi = "ACIK";
            EvrakUstBilgiOzelKodu = "0";

            // Not awaited: the constructor returns while loading continues, and errors are
            // reported inside that method through DisplayAlert.
            InitializeHizliSatisFaturaPage();
        }

        /// <summary>
        /// Used for an existing document; both FaturaMasterModel and musteriDetay must be non-null
        /// because their members are read directly.
        /// </summary>
        public HizliSatisFaturaPage(string kullaniciAdi, string lisansNumarasi, string sirketAdi, FaturaMasterModel FaturaMasterModel, MusteriDetayModel musteriDetay, bool yeniEvrakmi)
        {
            InitializeComponent();
            _kullaniciAdi = kullaniciAdi;
            _lisansNumarasi = lisansNumarasi;
            _sirketAdi = sirketAdi;
            _musteriKodu = FaturaMasterModel.MusteriKodu;
            _adresKodu = FaturaMasterModel.AdresNo.ToString();
            _unvan = FaturaMasterModel.Unvan;
            _adres = musteriDetay.Adres;
            // Joins province and district with a single backslash; for example, Il "A" and Ilce
            // "B" give "A\B".
            _ilIlce = musteriDetay.Il + "\\" + musteriDetay.Ilce;
            _alisSatisTipi = FaturaMasterModel.Tipi;
            _evrakTipi = FaturaMasterModel.EvrakTipi;

            // Only the exact value "SATIS" maps to "CIKIS"; any other Tipi, including null, maps
            // to "GIRIS".
            _girisCikisTipi = FaturaMasterModel.Tipi == "SATIS" ? "CIKIS" : "GIRIS";

            _normalIade = FaturaMasterModel.NormalIade;
            _apiUrl = ApiSettingsPage.APIURL;
            _musteriDetay = musteriDetay;

            KaydedilenSatirlar = new ObservableCollection<StokSatirModel>();
            EklenenSatirlar = new ObservableCollection<FaturaDetayModel>();
            BirimListesi = new ObservableCollection<BirimModel>();
            BindingContext = this;

            BugunTarihi = DateTime.Today;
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

            YeniEvrakmi = yeniEvrakmi;
            YazdirmaSayisi = 0;
            EvrakUstBilgiTarihi = DateTime.Today;
            EvrakUstBilgiTeslimTarihi = DateTime.Today;
            EvrakUstBilgiOdemeTarihi = DateTime.Today;
            EvrakUstBilgiDepoKodu = "0";
            EvrakUstBilgiDovizKodu = "TL";
            EvrakUstBilgiOdemeTipi = "ACIK";
            EvrakUstBilgiOzelKodu = "0";

            // Not awaited, so the header fields from the model are assigned after the constructor
            // has already returned.
            LoadDataAsync(FaturaMasterModel);
        }

        /// <summary>
        /// Runs the load steps for an existing document, then copies the header from the model.
        /// Null dates fall back to today, a null YazdirmaSayisi becomes 0, and Kaydedildimi is set
        /// to true. Any exception is shown in an alert rather than rethrown.
        /// </summary>
        private async Task LoadDataAsync(FaturaMasterModel FaturaMasterModel)
        {
            try
            {
                await InitializeHizliSatisFaturaPageEskiEvrak();

                EvrakSeriEntry.Text = FaturaMasterModel.EvrakSeri;
                EvrakSiraEntry.Text = FaturaMasterModel.EvrakSira.ToString();
                EvrakUstBilgiTarihi = FaturaMasterModel.Tarih ?? DateTime.Today;
                EvrakUstBilgiTeslimTarihi = FaturaMasterModel.TeslimTarihi ?? DateTime.Today;
                EvrakUstBilgiOdemeTarihi = FaturaMasterModel.OdemeTarihi ?? DateTime.Today;
                EvrakUstBilgiDepoKodu = FaturaMasterModel.DepoKodu;
                EvrakUstBilgiDovizKodu = FaturaMasterModel.DovizKodu;
                EvrakUstBilgiOdemeTipi = FaturaMasterModel.OdemeTipi;
                EvrakUstBilgiOzelKodu = FaturaMasterModel.OzelKod;
                // The plain date properties mirror the three EvrakUstBilgi dates, using the same
                // fallback to today.
                EvrakTarihi = FaturaMasterModel.Tarih ?? DateTime.Today;
                TeslimTarihi = FaturaMasterModel.TeslimTarihi ?? DateTime.Today;
                OdemeTarihi = FaturaMasterModel.OdemeTarihi ?? DateTime.Today;
                Kaydedildimi = true;
                YazdirmaSayisi = FaturaMasterModel.YazdirmaSayisi ?? 0;
            }
            catch (Exception ex)
            {
                await DisplayAlert("Hata", "Veriler yüklenirken bir hata oluştu: " + ex.Message, "Tamam");
            }
        }

        // Ana fatura sayfasını yükleme
        private async Task InitializeHizliSatisFaturaPage()
        {
            // Steps run strictly in sequence. LoadEvrakSeri fills EvrakSeriEntry, which
            // LoadEvrakSiraNo puts in its query, and LoadSatirlarAsync then sends both entry
            // texts. The first two steps catch their own errors, so the later steps still run with
            // the fallback series or an unchanged sequence.
            try
            {
                // Evrak serisi yükleme
                await LoadEvrakSeri();
                await LoadEvrakSiraNo();
                await LoadSatirlarAsync(); // Satırları yükleme
                await LoadToplamlarAsync(); // Toplamları yükleme
                await GetLocationAsync();  // Konum bilgisi alma
                await EvrakUstBilgiKiilitlemeIslemleri(); // Evrak Üst Bilgi Kilitleme İşlemleri
                await KullaniciSatirYetkileri(); // Kullanıcının satırlarda yapabileceği işlemleri belirleme
            }
            catch (Exception ex)
            {
                await DisplayAlert("Hata", "Veriler yüklenirken bir hata oluştu: " + ex.Message, "Tamam");
            }
        }
        /// <summary>
        /// Same as InitializeHizliSatisFaturaPage but without the series and sequence fetch,
        /// because these numbers come from the FaturaMasterModel instead.
        /// </summary>
        private async Task InitializeHizliSatisFaturaPageEskiEvrak()
        {
            try
            {

                await LoadSatirlarAsync(); // Satırları yükleme
                await LoadToplamlarAsync(); // Toplamları yükleme
                await GetLocationAsync();  // Konum bilgisi alma
                await EvrakUstBilgiKiilitlemeIslemleri(); // Evrak Üst Bilgi Kilitleme İşlemleri
                await KullaniciSatirYetkileri(); // Kullanıcının satırlarda yapabileceği işlemleri belirleme
            }
            catch (Exception ex)
            {
                await DisplayAlert("Hata", "Veriler yüklenirken bir hata oluştu: " + ex.Message, "Tamam");
            }
        }

        /// <summary>
        /// Enables or disables KdvEntry and FiyatLabel together from the FiyataMudahale preference,
        /// which defaults to false, so both stay disabled unless it is set to true. It contains no
        /// await, so it completes synchronously.
        /// </summary>
        private async Task KullaniciSatirYetkileri()
        {
            // The stored bool becomes "True" or "False" through ToString and is parsed back, which
            // gives the same value.
            var fiyataMudahale = bool.Parse(Preferences.Default.Get("FiyataMudahale", false).ToString());

            if (!fiyataMudahale)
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

        // Evrak verilerini yenileme
        private async Task EvrakYukle()
        {
            // Reloads without KullaniciSatirYetkileri, so the enabled state of KdvEntry and
            // FiyatLabel stays as it was.
            try
            {
                await LoadSatirlarAsync(); // Satırları yükleme
                await LoadToplamlarAsync(); // Toplamları yükleme
                await GetLocationAsync();  // Konum bilgisi alma
                await EvrakUstBilgiKiilitlemeIslemleri(); // Evrak Üst Bilgi Kilitleme İşlemleri
            }
            catch (Exception ex)
            {
                await DisplayAlert("Hata", "Veriler yüklenirken bir hata oluştu: " + ex.Message, "Tamam");
            }
        }

        private async Task LoadSatirlarAsync()
        {

            // Cleared up front, so after a non-success status or any exception the list stays
            // empty; exceptions are swallowed with no alert.
            EklenenSatirlar.Clear();

            List<FaturaDetayModel> satirlar;

            try
            {

                var handler = new HttpClientHandler();

                using var _client = new HttpClient(handler);
                _client.Timeout = TimeSpan.FromSeconds(15); // 15 saniye zaman aşımı

                // Series and sequence are taken from the entry texts at call time, and
                // _musteriDetay must be non-null. Only the three identity values pass through
                // Uri.EscapeDataString; the others are appended as they stand.
                var response = await _client.GetAsync($"{_apiUrl}/api/Fatura/GetEvrakDetay?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&evrakSeri={EvrakSeriEntry.Text}&evrakSira={EvrakSiraEntry.Text}&musteriKodu={_musteriDetay.MusteriKodu}&alisSatisTipi={_alisSatisTipi}&evrakTipi={_evrakTipi}&normalIade={_normalIade}");

                if (response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();

                    // A body of "null" gives an empty list.
                    satirlar = JsonConvert.DeserializeObject<List<FaturaDetayModel>>(content) ?? new List<FaturaDetayModel>();

                    // The update is posted to the main thread without waiting, so this method can
                    // return before the rows are added. The inner Clear makes the list end up
                    // holding exactly the fetched rows.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        EklenenSatirlar.Clear();
                        foreach (var item in satirlar)
                        {
                            EklenenSatirlar.Add(item);
                        }

                    });
                }
            }
            catch (Exception)
            {

            }
        }

        // Son evrak serisini yükleme
        private async Task LoadEvrakSeri()
        {
            // Expects a JSON array whose first element has a string SONUC property, for example
            // [{"SONUC":"A"}]. A non-success status, a parse error or a missing property all lead
            // to the fallback series and an alert; nothing is rethrown.
            try
            {
                var handler = new HttpClientHandler();

                using var _client = new HttpClient(handler);
                _client.Timeout = TimeSpan.FromSeconds(15); // 15 saniye zaman aşımı

                var response = await _client.GetAsync($"{_apiUrl}/api/Fatura/GetSonEvrakSeri?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}");

                if (response.IsSuccessStatusCode)
                {
                    var result = await response.Content.ReadAsStringAsync();
                    using JsonDocument doc = JsonDocument.Parse(result);
                    EvrakSeriEntry.Text = doc.RootElement[0].GetProperty("SONUC").GetString();
                }
                else
                {
                    // Set before the throw and again in the catch, so the fallback "TAH-" plus
                    // _kullaniciAdi (just "TAH-" when it is null) applies on every failure path.
                    EvrakSeriEntry.Text = $"TAH-{_kullaniciAdi}";
                    throw new Exception("Evrak Serisi alınamadı.");
                }
            }
            catch (Exception ex)
            {
                EvrakSeriEntry.Text = $"TAH-{_kullaniciAdi}";
                await DisplayAlert("Hata", "Evrak Serisi yüklenemedi: " + ex.Message, "Tamam");
            }
        }

        // Son evrak sıra numarasını yükleme
        private async Task LoadEvrakSiraNo()
        {
            // The sequence query uses whatever EvrakSeriEntry holds, so LoadEvrakSeri must run
            // first.
            try
            {
                var handler = new HttpClientHandler();

                using var _client = new HttpClient(handler);
                _client.Timeout = TimeSpan.FromSeconds(15); // 15 saniye zaman aşımı

                var response = await _client.GetAsync($"{_apiUrl}/api/Fatura/GetSonEvrakSira?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&evrakSeri={EvrakSeriEntry.Text}");

                if (response.IsSuccessStatusCode)
                {
                    var result = await response.Content.ReadAsStringAsync();
                    using JsonDocument doc = JsonDocument.Parse(result); // JSON verisini parse et
                    // The next sequence is the returned SONUC plus one, so a SONUC of 41 shows 42.
                    // SONUC must be a JSON number within long range, otherwise GetInt64 throws and
                    // the alert path runs.
                    EvrakSiraEntry.Text = (doc.RootElement[0].GetProperty("SONUC").GetInt64() + 1).ToString(); // Sıra numarasını al ve göster
                }
                else
                {
                    // On any failure EvrakSiraEntry keeps its previous text, because unlike the
                    // series no fallback value is written.
                    throw new Exception("Evrak Sıra No alınamadı.");
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Hata", "Evrak Sıra No yüklenemedi: " + ex.Message, "Tamam");
            }
        }
    }
}
