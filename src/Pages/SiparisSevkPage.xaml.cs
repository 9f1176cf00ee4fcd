/*
 * Code-behind for a tabbed page that builds a dispatch document from an existing order. The
 * constructor copies the order's header and customer details into read-only fields and bindable
 * properties, makes the page its own binding context, and then starts an async chain. That chain
 * loads lookup lists, document lines and the order's lines from the HTTP API, moves the payment
 * date forward by the customer's average term, and selects and locks the header pickers to the
 * order's values. Loaders share `_apiUrl` and the user, license and company fields for every
 * request, and they fill observable collections on the main thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Maps;
using Microsoft.Maui.Storage;
using MideTra.Models;
using System.Linq;
using PdfSharpCore.Pdf;
using PdfSharpCore.Drawing;
using System.Security.Cryptography.X509Certificates;
using System.Net.Mail;
using System.Net.NetworkInformation;
using SkiaSharp.Views.Maui;
using SkiaSharp;
using Microsoft.Maui.Graphics.Platform;

namespace MideTra.Pages;
public partial class SiparisSevkPage : TabbedPage
{
    #region Xml'den gelen Datalar

    /// <summary>
    /// Set once in the constructor and sent as the first three query parameters of every API
    /// request in this page.
    /// </summary>
    private readonly string _kullaniciAdi;
    private readonly string _lisansNumarasi;
    private readonly string _sirketAdi;
    private readonly string _musteriKodu;
    /// <summary>
    /// Not readonly, unlike its neighbours; its `OrtalamaVade` later sets how far the payment date
    /// moves forward.
    /// </summary>
    private MusteriDetayModel _musteriDetay;
    private readonly string _adresKodu;
    private readonly string _unvan;
    private readonly string _adres;
    private readonly string _ilIlce;
    private readonly string _alisSatisTipi;
    /// <summary>
    /// Derived from the order type rather than passed in: "SATIS" gives "CIKIS", and any other
    /// value, including null, gives "GIRIS".
    /// </summary>
    private readonly string _girisCikisTipi;
    private readonly string _normalIade;
    private readonly string _evrakTipi;
    private readonly string _apiUrl;
    #endregion
    #region Değişkenler

    /// <summary>
    /// Plain auto-properties with no change notification, so bound controls do not see later
    /// assignments; the constructor pushes their values into the date pickers directly.
    /// </summary>
    public DateTime EvrakTarihi { get; set; }
    public DateTime TeslimTarihi { get; set; }
    public DateTime OdemeTarihi { get; set; }

    public DateTime BugunTarihi { get; set; } = DateTime.Today;
    public ObservableCollection<string> DovizTipleri { get; set; }
    public ObservableCollection<string> OzelKodlar { get; set; }

    private readonly HttpClient _client = new HttpClient();

    bool _eklemeYapiliyor = false;
    bool isSearching = false;
    bool isBarkodOkuyucuKullaniyor = false;

    double enlem, boylam;
    int secilenDepoNo;

    /// <summary>
    /// Each read of these expression-bodied properties builds a new `Command` around the same
    /// handler.
    /// </summary>
    public Command EkleSatirCommand => new Command(EkleSatir);
    public Command DetayCommand => new Command(() => ShowSatirDetay());
    public Command SilCommand => new Command<StokSatirModel>(item => SilSatir(item));


    bool _yeniEvrakmi;

    /// <summary>
    /// Each property below follows the same pattern: it stores the value and raises
    /// `OnPropertyChanged`. Because `BindingContext` is the page itself, this is what refreshes the
    /// XAML bindings.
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
    /// Header values shown for the document. The constructor seeds the dates with today and takes
    /// depot, currency, payment type and special code from the source order.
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
    /// Running totals for the document lines. They are zeroed in the constructor and, presumably,
    /// filled later by the totals loader.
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

    //Utility

    public ObservableCollection<StokSatirModel> KaydedilenSatirlar { get; set; }
    /// <summary>
    /// Lines of the dispatch document being built, filled by `LoadSatirlarAsync`.
    /// </summary>
    public ObservableCollection<FaturaDetayModel> EklenenSatirlar { get; set; }
    /// <summary>
    /// Lines of the source order, filled by `LoadSiparisDetaylariAsync`.
    /// </summary>
    public ObservableCollection<SiparisDetayModel> EklenenSatirlarSiparis { get; set; }
    public ObservableCollection<DepoModel> DepoListesi { get; set; }
    public ObservableCollection<BirimModel> BirimListesi { get; set; }
    #endregion

    public SiparisSevkPage(string kullaniciAdi, string lisansNumarasi, string sirketAdi, SiparisMasterModel siparisMasterModelKontrolEvragi, MusteriDetayModel musteriDetay, bool yeniEvrakmi, string sevkKabulEvrakTipi)
    {
        // Must run first so the named controls (pickers, labels, entries) exist before the
        // constructor writes to them.
        InitializeComponent();

        // Değerleri private alanlara kaydet
        this._kullaniciAdi = kullaniciAdi;
        this._lisansNumarasi = lisansNumarasi;
        this._sirketAdi = sirketAdi;
        // Address number, depot, type and special code come from the order, while address text and
        // province/district come from the customer detail.
        this._musteriKodu = siparisMasterModelKontrolEvragi.MusteriKodu;
        this._adresKodu = siparisMasterModelKontrolEvragi.AdresNo.ToString();
        this._unvan = siparisMasterModelKontrolEvragi.Unvan;
        this._adres = musteriDetay.Adres;
        // Province and district are joined with one backslash; for example, "A" and "B" give
        // "A\B". The customer label at 358 uses the same format.
        this._ilIlce = musteriDetay.Il + "\\" + musteriDetay.Ilce;
        this._alisSatisTipi = siparisMasterModelKontrolEvragi.Tipi;
        this._evrakTipi = sevkKabulEvrakTipi;
        this._girisCikisTipi = siparisMasterModelKontrolEvragi.Tipi == "SATIS" ? "CIKIS" : "GIRIS";
        this._normalIade = siparisMasterModelKontrolEvragi.NormalIade;
        _apiUrl = ApiSettingsPage.APIURL;

        _musteriDetay = musteriDetay;

        KaydedilenSatirlar = new ObservableCollection<StokSatirModel>();
        EklenenSatirlar = new ObservableCollection<FaturaDetayModel>();
        EklenenSatirlarSiparis = new ObservableCollection<SiparisDetayModel>();
        DepoListesi = new ObservableCollection<DepoModel>();
        BirimListesi = new ObservableCollection<BirimModel>();

        // The page binds to itself, so the collections and notifying properties above are what the
        // XAML sees.
        BindingContext = this;

        BugunTarihi = DateTime.Today;
        EvrakTarihi = BugunTarihi;
        TeslimTarihi = BugunTarihi;
        OdemeTarihi = BugunTarihi;

        // The pickers are set directly because the date properties above do not raise change
        // notifications.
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

        // Evraktan Gelen Bilgileri
        EvrakUstBilgiDepoKodu = siparisMasterModelKontrolEvragi.DepoKodu;
        EvrakUstBilgiDovizKodu = siparisMasterModelKontrolEvragi.DovizKodu;
        EvrakUstBilgiOdemeTipi = siparisMasterModelKontrolEvragi.OdemeTipi;
        EvrakUstBilgiOzelKodu = siparisMasterModelKontrolEvragi.OzelKod;

        // Cari Bilgileri
        MusteriKoduLabel.Text = musteriDetay.MusteriKodu;
        UnvanLabel.Text = musteriDetay.Unvan;
        AdresLabel.Text = musteriDetay.Adres;
        IlIlceLabel.Text = musteriDetay.Il + "\\" + musteriDetay.Ilce;
        // The returned task is not awaited. The constructor returns once the first load yields,
        // and the remaining loads and picker selection finish afterwards on the UI context.
        InitializeSiparisSevkPage(siparisMasterModelKontrolEvragi);
    }
    /// <summary>
    /// Selects each header picker to the order's value and disables it. Payment type is selected
    /// but left enabled. A picker is skipped when it or its list is empty or when no entry matches,
    /// so it stays as it was and stays editable. The depot is matched by `DepoKodu` against
    /// `DepoListesi` objects, while the others are matched by string against the picker's `Items`.
    /// </summary>
    private void SetPickerValues(SiparisMasterModel SiparisMasterModel)
    {
        if (DepoPicker != null && DepoListesi.Count > 0)
        {

            string selectedEvrakDepo = SiparisMasterModel.DepoKodu;
            var selectedItemDepo = DepoListesi.FirstOrDefault(d => d.DepoKodu == selectedEvrakDepo);

            if (selectedItemDepo != null)
            {
                DepoPicker.SelectedItem = selectedItemDepo;
                DepoPicker.IsEnabled = false;
            }
        }
        if (OdemeTipiPicker != null && OdemeTipiPicker.Items.Count > 0)
        {
            string selectedEvrakOdemeTipi = SiparisMasterModel.OdemeTipi;

            int index = OdemeTipiPicker.Items.IndexOf(selectedEvrakOdemeTipi);
            if (index >= 0)
            {
                OdemeTipiPicker.SelectedIndex = index;
            }
        }
        if (DovizTipiPicker != null && DovizTipiPicker.Items.Count > 0)
        {
            // Reads the order's `DovizTipi`, not the `DovizKodu` that the constructor stored in
            // `EvrakUstBilgiDovizKodu`.
            string selectedDovizTipi = SiparisMasterModel.DovizTipi;

            int index = DovizTipiPicker.Items.IndexOf(selectedDovizTipi);
            if (index >= 0)
            {
                DovizTipiPicker.SelectedIndex = index;
                DovizTipiPicker.IsEnabled = false;
            }
        }
        if (OzelKodPicker != null && OzelKodPicker.Items.Count > 0)
        {
            string selectedOzelKod = SiparisMasterModel.OzelKod;

            int index = OzelKodPicker.Items.IndexOf(selectedOzelKod);
            if (index >= 0)
            {
                OzelKodPicker.SelectedIndex = index;
                OzelKodPicker.IsEnabled = false;
            }
        }
    }

    /// <summary>
    /// Runs the loaders strictly one after another. `SetPickerValues` comes last because it needs
    /// `DepoListesi` and the picker item lists filled. An exception from any step skips every later
    /// step, including the payment-date shift, and shows a single alert.
    /// </summary>
    private async Task InitializeSiparisSevkPage(SiparisMasterModel siparisMasterModelKontrolEvragi)
    {
        try
        {
            /////// Yeni Sevk Kabul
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
            // The order's own type, document type and return flag are passed here, not the
            // dispatch document type given to the constructor. The sequence number is sent as a
            // string.
            await LoadSiparisDetaylariAsync(siparisMasterModelKontrolEvragi.EvrakSeri, siparisMasterModelKontrolEvragi.EvrakSira.ToString(), siparisMasterModelKontrolEvragi.MusteriKodu, siparisMasterModelKontrolEvragi.Tipi, siparisMasterModelKontrolEvragi.EvrakTipi, siparisMasterModelKontrolEvragi.NormalIade);
            await LoadToplamlarAsync();
            await GetLocationAsync();
            await EvrakUstBilgiKiilitlemeIslemleri();
            await KullaniciSatirYetkileri();
            /////// Yeni Sevk Kabul
            TimeSpan vadeTimeSpan = TimeSpan.FromDays(_musteriDetay.OrtalamaVade);

            OdemeTarihiPicker.Date = OdemeTarihiPicker.Date.Value.Add(vadeTimeSpan);

            // When only one currency is available it is preselected. `SetPickerValues` afterwards
            // may select and lock the order's currency instead.
            if (DovizTipiPicker.Items.Count == 1)
            {
                DovizTipiPicker.SelectedIndex = 0;
            }
            // The order's depot, payment type, currency and special code, once their lists are loaded.
            SetPickerValues(siparisMasterModelKontrolEvragi);

        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", $"Veriler yüklenirken bir hata oluştu: {ex.Message}", "Tamam");
        }
    }
    /// <summary>
    /// Setup sequence for an existing document. It skips the serial and sequence-number loaders and
    /// the order-line loader, and uses the `EskiEvrak` variant of the payment-type loader.
    /// </summary>
    private async Task InitializeSiparisSevkPageEskiEvrak()
    {
        try
        {
            ///////Eski Sevk Kabul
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
            ///////Eski Sevk Kabul

        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", $"Veriler yüklenirken bir hata oluştu: {ex.Message}", "Tamam");
        }
    }

    /// <summary>
    /// Turns price, VAT and discount editing on or off from two stored preferences. A missing key
    /// counts as false, so the controls are disabled.
    /// </summary>
    private async Task KullaniciSatirYetkileri()
    {
        // The bool is turned into a string and parsed back, so the result is the same value that
        // `Preferences` returned.
        string fiyataMudahaleStr = Preferences.Default.Get(nameof(SistemAyarlariModel.FiyataMudahale), false).ToString();
        if (bool.Parse(fiyataMudahaleStr))
        {
            KdvEntry.IsEnabled = true;
            FiyatLabel.IsEnabled = true;
        }
        else
        {
            KdvEntry.IsEnabled = false;
            FiyatLabel.IsEnabled = false;

        }

        string iskontoMudahaleStr = Preferences.Default.Get(nameof(SistemAyarlariModel.IskontoMudahale), false).ToString();
        if (bool.Parse(iskontoMudahaleStr))
        {

            Iskonto1.IsEnabled = true;
            Iskonto2.IsEnabled = true;
            Iskonto3.IsEnabled = true;
            Iskonto4.IsEnabled = true;
        }
        else
        {
            Iskonto1.IsEnabled = false;
            Iskonto2.IsEnabled = false;
            Iskonto3.IsEnabled = false;
            Iskonto4.IsEnabled = false;

        }
    }

    /// <summary>
    /// Another reload sequence. Unlike `InitializeSiparisSevkPageEskiEvrak`, it uses the standard
    /// payment-type loader, loads the balance after the totals, skips the line permissions, and
    /// preselects a sole currency.
    /// </summary>
    private async Task EvrakYukle()
    {
        try
        {
            //////Eski Sevk Kabul
            await LoadOzelKodlar();
            await LoadOdemeTipleri();
            await LoadDovizTipleri();
            await LoadDepolarAsync();
            await LoadMusteriOzelKodu();
            await LoadMusteriDovizTuru();
            await LoadSatirlarAsync();
            await LoadToplamlarAsync();
            await LoadMusteriBakiye();

            await GetLocationAsync();
            await EvrakUstBilgiKiilitlemeIslemleri();
            //////Eski Sevk Kabul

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
    /// Fetches the lines for the document identified by the serial and sequence entries and the
    /// customer label. In `InitializeSiparisSevkPage` it runs after the serial and sequence-number
    /// loaders. A non-success status or any exception, including the 15-second timeout, leaves
    /// `EklenenSatirlar` as it was, with no alert.
    /// </summary>
    private async Task LoadSatirlarAsync()
    {
        try
        {
            var handler = new HttpClientHandler();
            using (var client = new HttpClient(handler))
            {

                // Timeout süresi
                client.Timeout = TimeSpan.FromSeconds(15);

                // Only user, license and company are URL-escaped; the other values are inserted as
                // they stand.
                HttpResponseMessage response = await client.GetAsync($"{_apiUrl}/api/Fatura/GetEvrakDetay?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&evrakSeri={EvrakSeriEntry.Text}&evrakSira={EvrakSiraEntry.Text}&musteriKodu={MusteriKoduLabel.Text}&alisSatisTipi={_alisSatisTipi}&evrakTipi={_evrakTipi}&normalIade={_normalIade}");

                if (response.IsSuccessStatusCode)
                {
                    var result = await response.Content.ReadAsStringAsync();
                    // If the body is the JSON literal null, an empty list is used instead.
                    var satirlar = Newtonsoft.Json.JsonConvert.DeserializeObject<List<FaturaDetayModel>>(result) ?? new List<FaturaDetayModel>();
                    // The collection is bound to the UI, so it is changed on the main thread.
                    // Clearing first stops a repeated load from duplicating lines.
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
        }
        catch (Exception)
        {
        }
    }
    /// <summary>
    /// Loads the source order's approved lines into `EklenenSatirlarSiparis`. Unlike
    /// `LoadSatirlarAsync`, it reports both non-success responses and exceptions, such as a timeout
    /// after 15 seconds, with an alert.
    /// </summary>
    private async Task LoadSiparisDetaylariAsync(string siparisEvrakSeri, string siparisEvrakSira, string siparisMusteriKodu, string siparisAlisSatisTipi, string siparisEvrakTipi, string siparisNormalIade)
    {
        // The list is cleared before the request, so on failure it stays empty rather than showing
        // an earlier order's lines.
        EklenenSatirlarSiparis.Clear();
        try
        {
            var handler = new HttpClientHandler();
            using (var client = new HttpClient(handler))
            {
                client.Timeout = TimeSpan.FromSeconds(15);

                string url = $"{_apiUrl}/api/Siparis/GetEvrakDetayOnayli?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&evrakSeri={siparisEvrakSeri}&evrakSira={siparisEvrakSira}&musteriKodu={siparisMusteriKodu}&alisSatisTipi={siparisAlisSatisTipi}&evrakTipi={siparisEvrakTipi}&normalIade={siparisNormalIade}";

                HttpResponseMessage response = await client.GetAsync(url);

                if (response.IsSuccessStatusCode)
                {
                    var result = await response.Content.ReadAsStringAsync();
                    var satirlar = Newtonsoft.Json.JsonConvert.DeserializeObject<List<SiparisDetayModel>>(result) ?? new List<SiparisDetayModel>();

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Cleared again inside the main-thread callback, so lines added between
                        // the first clear and this callback are not kept next to the new ones.
                        EklenenSatirlarSiparis.Clear();
                        foreach (var item in satirlar)
                        {
                            EklenenSatirlarSiparis.Add(item);
                        }

                    });
                }
                else
                {
                    await DisplayAlert("Hata", "Sipariş Satırları yükleme başarısız oldu.", "Tamam");
                }
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", "Bir hata oluştu: " + ex.Message, "Tamam");
        }


    }
}
