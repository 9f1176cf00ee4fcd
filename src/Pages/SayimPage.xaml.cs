/*
 * Code-behind for a tabbed page that binds to itself and shows one count document: a header
 * (series, sequence number, dates, warehouse code) plus the rows fetched for it. Each server call
 * builds a fresh HttpClient with a 15-second timeout and sends the user, license and company
 * values from the constructor as query parameters to the base URL taken from
 * ApiSettingsPage.APIURL. For a new document, the series is fetched first, then the next sequence
 * number for that series, then the rows for the series and number now in the entries. For an
 * existing document, the header comes from the passed SayimModel and the warehouse picker is
 * locked to its code. Responses land in the page's entries, pickers and the EklenenSatirlar
 * collection, and most failures are reported with DisplayAlert rather than thrown to the caller.
 */
using MideTra.Helpers;
using MideTra.Models;
using Newtonsoft.Json;
using System.Collections.ObjectModel;
using System.Text;
using System.Text.Json;
using ZXing.Net.Maui;
using Command = Microsoft.Maui.Controls.Command;

namespace MideTra.Pages;
public partial class SayimPage : TabbedPage
{
    /// <summary>
    /// Set only by the two parameterised constructors and left null by the parameterless one;
    /// request URLs then send an empty value through the ?? string.Empty fallback.
    /// </summary>
    private readonly string _kullaniciAdi;
    private readonly string _lisansNumarasi;
    private readonly string _sirketAdi;
    /// <summary>
    /// Copied once from ApiSettingsPage.APIURL at construction, so a later change to that setting
    /// does not reach a page that is already open.
    /// </summary>
    private readonly string _apiUrl;

    private double enlem;
    private double boylam;
    private int secilenDepoNo;
    private bool _yeniEvrakmi;
    private DateTime _evrakUstBilgiTarihi;
    private string _evrakUstBilgiDepoKodu;
    private bool _aktarildi;
    private bool _eklemeYapiliyor;
    private bool isSearching; // Arama yapılıyor mu?
    private bool isBarkodOkuyucuKullaniyor;
    /// <summary>
    /// Plain auto-property with no change notification, so code that changes it after construction
    /// also writes EvrakTarihiPicker.Date itself.
    /// </summary>
    public DateTime EvrakTarihi { get; set; }
    /// <summary>
    /// Expression-bodied, so each read of these command properties creates a new Command wired to
    /// the same handler.
    /// </summary>
    public Command EkleSatirCommand => new Command(EkleSatir);
    public Command DetayCommand => new Command(ShowSatirDetay);
    /// <summary>
    /// The generic Command&lt;SayimModel&gt; passes the binding's CommandParameter to SilSatir
    /// typed as a SayimModel.
    /// </summary>
    public Command SilCommand => new Command<SayimModel>(SilSatir);
    /// <summary>
    /// The setters below store the value and raise OnPropertyChanged so views bound through
    /// BindingContext = this refresh.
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
    public DateTime EvrakUstBilgiTarihi
    {
        get => _evrakUstBilgiTarihi;
        set
        {
            _evrakUstBilgiTarihi = value;
            OnPropertyChanged(nameof(EvrakUstBilgiTarihi));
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
    public bool Aktarildi
    {
        get => _aktarildi;
        set
        {
            _aktarildi = value;
            OnPropertyChanged(nameof(Aktarildi));
        }
    }
    /// <summary>
    /// Created empty by every constructor; EklenenSatirlar is refilled by LoadSatirlarAsync on the
    /// main thread.
    /// </summary>
    public ObservableCollection<SayimModel> KaydedilenSatirlar { get; set; }
    public ObservableCollection<SayimModel> EklenenSatirlar { get; set; }
    /// <summary>
    /// Only the parameterised constructors create DepoListesi and BirimListesi, so both stay null
    /// on a page built with the parameterless constructor.
    /// </summary>
    public ObservableCollection<DepoModel> DepoListesi { get; set; }
    public ObservableCollection<BirimModel> BirimListesi { get; set; }
    public DateTime BugunTarihi { get; set; } = DateTime.Today;

    //************************** CONSTUCTORS *************************************
    private readonly HttpClient _client = new HttpClient();
    /// <summary>
    /// Sets up bindable state only: no credentials or API URL are stored, and no data loading is
    /// started.
    /// </summary>
    public SayimPage()
    {
        this.InitializeComponent();
        this.KaydedilenSatirlar = new ObservableCollection<SayimModel>();
        this.EklenenSatirlar = new ObservableCollection<SayimModel>();
        this.BindingContext = this;
        this.EvrakTarihi = BugunTarihi;
        this.Aktarildi = false;
        this.YeniEvrakmi = true;
        this.EvrakUstBilgiTarihi = DateTime.Today;
        this.EvrakUstBilgiDepoKodu = "0";
    }
    /// <summary>
    /// New-document path. InitializeSayimPage is started without being awaited, so the constructor
    /// returns while the series, sequence number and rows are still loading.
    /// </summary>
    public SayimPage(string kullaniciAdi, string lisansNumarasi, string sirketAdi, bool yeniEvrakmi)
    {
        this.InitializeComponent();
        _kullaniciAdi = kullaniciAdi;
        _lisansNumarasi = lisansNumarasi;
        _sirketAdi = sirketAdi;
        _apiUrl = ApiSettingsPage.APIURL;
        this.KaydedilenSatirlar = new ObservableCollection<SayimModel>();
        this.EklenenSatirlar = new ObservableCollection<SayimModel>();
        this.DepoListesi = new ObservableCollection<DepoModel>();
        this.BirimListesi = new ObservableCollection<BirimModel>();
        this.BindingContext = this;
        BugunTarihi = DateTime.Today;
        this.EvrakTarihi = BugunTarihi;
        this.Aktarildi = false;
        this.YeniEvrakmi = yeniEvrakmi;

        this.EvrakUstBilgiTarihi = DateTime.Today;
        BugunTarihi = this.EvrakUstBilgiTarihi;
        // The picker is set directly because EvrakTarihi raises no change notification.
        EvrakTarihiPicker.Date = EvrakTarihi;
        this.EvrakUstBilgiDepoKodu = "0";
        InitializeSayimPage();
    }
    /// <summary>
    /// Opens an existing document described by SayimModel. Loading runs fire-and-forget through the
    /// discard, and LoadDataAsync catches its own exceptions so none escape unobserved.
    /// </summary>
    public SayimPage(string kullaniciAdi, string lisansNumarasi, string sirketAdi, SayimModel SayimModel, bool yeniEvrakmi)
    {
        this.InitializeComponent();
        _kullaniciAdi = kullaniciAdi;
        _lisansNumarasi = lisansNumarasi;
        _sirketAdi = sirketAdi;
        _apiUrl = ApiSettingsPage.APIURL;
        this.KaydedilenSatirlar = new ObservableCollection<SayimModel>();
        this.EklenenSatirlar = new ObservableCollection<SayimModel>();
        this.DepoListesi = new ObservableCollection<DepoModel>();
        this.BirimListesi = new ObservableCollection<BirimModel>();
        this.BindingContext = this;
        BugunTarihi = DateTime.Today;
        this.EvrakTarihi = BugunTarihi;
        this.Aktarildi = false;
        this.YeniEvrakmi = yeniEvrakmi;

        this.EvrakUstBilgiTarihi = DateTime.Today;
        this.EvrakUstBilgiDepoKodu = "0";
        _ = LoadDataAsync(SayimModel);
    }
    /// <summary>
    /// After the shared loading steps, copies the document's series, FISNO, header date and
    /// warehouse code into the header. It then resets the working date EvrakTarihi to today and
    /// selects the matching warehouse.
    /// </summary>
    private async Task LoadDataAsync(SayimModel SayimModel)

    {
        try
        {
            await InitializeSayimPageEskiEvrak();
            EvrakSeriEntry.Text = SayimModel.EVRAKSERI;
            EvrakSiraEntry.Text = SayimModel.FISNO.ToString();
            EvrakUstBilgiTarihi = SayimModel.TARIH;
            EvrakUstBilgiDepoKodu = SayimModel.DEPOKODU;
            EvrakTarihi = BugunTarihi;
            EvrakTarihiPicker.Date = EvrakTarihi;

            // Runs last so the lookup sees whatever DepoListesi holds once
            // InitializeSayimPageEskiEvrak has finished.
            SetPickerValues(SayimModel);
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", "Veriler yüklenirken bir hata oluştu: " + ex.Message, "Tamam");
        }
    }

    /// <summary>
    /// Matches DepoKodu by exact string equality. On a match the picker is selected and disabled,
    /// so the warehouse of an existing document cannot be changed. An empty list or no match leaves
    /// the picker untouched and enabled.
    /// </summary>
    private void SetPickerValues(SayimModel SayimModel)
    {
        if (DepoPicker != null && DepoListesi.Count > 0)
        {
            var selectedEvrakDepo = SayimModel.DEPOKODU;
            var depo = DepoListesi.FirstOrDefault(d => d.DepoKodu == selectedEvrakDepo);
            if (depo != null)
            {
                DepoPicker.SelectedItem = depo;
                DepoPicker.IsEnabled = false;
            }
        }
    }
    /// <summary>
    /// Order matters: LoadEvrakSiraNo sends the series already in EvrakSeriEntry, and
    /// LoadSatirlarAsync sends both series and sequence number, so those two must finish first. The
    /// three loaders shown here catch their own errors; an exception that still reaches this catch
    /// skips every later step.
    /// </summary>
    private async Task InitializeSayimPage()
    {
        try
        {
            await LoadEvrakSeri();
            await LoadEvrakSiraNo();
            await LoadDepolarAsync();
            await LoadSatirlarAsync();
            await GetLocationAsync();
            await EvrakUstBilgiKiilitlemeIslemleri();

        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", "Veriler yüklenirken bir hata oluştu: " + ex.Message, "Tamam");
        }
    }
    /// <summary>
    /// Same steps as InitializeSayimPage without fetching a series and sequence number, since an
    /// existing document supplies its own.
    /// </summary>
    private async Task InitializeSayimPageEskiEvrak()
    {
        try
        {
            await LoadDepolarAsync();
            await LoadSatirlarAsync();
            await GetLocationAsync();
            await EvrakUstBilgiKiilitlemeIslemleri();


        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", "Veriler yüklenirken bir hata oluştu: " + ex.Message, "Tamam");
        }
    }
    /// <summary>
    /// Runs the same steps in the same order as InitializeSayimPageEskiEvrak.
    /// </summary>
    private async Task EvrakYukle()
    {
        try
        {
            await LoadDepolarAsync();
            await LoadSatirlarAsync();
            await GetLocationAsync();
            await EvrakUstBilgiKiilitlemeIslemleri();
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", "Veriler yüklenirken bir hata oluştu: " + ex.Message, "Tamam");
        }
    }


    /// <summary>
    /// Fetches the rows for the series and number currently in the two entries and replaces
    /// EklenenSatirlar with them. It accepts either a JSON array or a single object.
    /// </summary>
    private async Task LoadSatirlarAsync()
    {
        try
        {
            // Rows are cleared up front so stale lines disappear even if the request then fails.
            Device.BeginInvokeOnMainThread(() =>
            {
                EklenenSatirlar.Clear();
            });

            var handler = new HttpClientHandler();

            using (HttpClient client = new HttpClient(handler))
            {
                // An elapsed timeout surfaces as an exception and ends in the generic catch alert.
                client.Timeout = TimeSpan.FromSeconds(15);

                var response = await client.GetAsync($"{_apiUrl}/api/Sayim/GetSayimByEvrakSeriSira?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&evrakSeri={EvrakSeriEntry.Text}&evrakSira={EvrakSiraEntry.Text}");

                if (response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();

                    // An empty body, "{}" or "[]" all mean no rows. For example, a body of " [] "
                    // trims to "[]" and leaves the collection empty, and "{}" is not turned into
                    // one blank row.
                    if (string.IsNullOrWhiteSpace(content) || content.Trim() == "{}" || content.Trim() == "[]")
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            EklenenSatirlar.Clear();
                        });
                        return;
                    }

                    // Dispatches on the first non-blank character: '[' deserializes a list, and
                    // '{' a single SayimModel added as one row. Anything else is reported.
                    if (content.TrimStart().StartsWith("["))
                    {
                        var satirlar = JsonConvert.DeserializeObject<List<SayimModel>>(content);
                        // Collection changes go through BeginInvokeOnMainThread so bound views
                        // update on the UI thread.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            EklenenSatirlar.Clear();
                            if (satirlar != null)
                            {
                                foreach (var item in satirlar)
                                {
                                    EklenenSatirlar.Add(item);
                                }
                            }
                        });
                    }
                    else if (content.TrimStart().StartsWith("{"))
                    {
                        var satir = JsonConvert.DeserializeObject<SayimModel>(content);
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            EklenenSatirlar.Clear();
                            if (satir != null)
                            {
                                EklenenSatirlar.Add(satir);
                            }
                        });
                    }
                    else
                    {
                        await DisplayAlert("Hata", "API'den beklenmedik bir JSON formatı geldi.", "Tamam");
                    }
                }
                else
                {
                    var content = await response.Content.ReadAsStringAsync();
                    // Any non-success status is reported with its code and the response body.
                    await DisplayAlert("Hata", $"Fiş içinde Satır bulunmamaktadır. Durum Kodu: {response.StatusCode}. Detay: {content}", "Tamam");
                }
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", "Bir hata oluştu: " + ex.Message, "Tamam");
        }
    }



    /// <summary>
    /// Expects an array body, ignores a non-success status, and discards any exception without an
    /// alert.
    /// </summary>
    private async Task LoadSatirlarAsync_old()
    {


        try
        {
            var handler = new HttpClientHandler();
            using (HttpClient client = new HttpClient(handler))
            {
                client.Timeout = TimeSpan.FromSeconds(15);
                var response = await client.GetAsync($"{_apiUrl}/api/Sayim/GetSayimByEvrakSeriSira?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&evrakSeri={EvrakSeriEntry.Text}&evrakSira={EvrakSiraEntry.Text}");
                if (response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    // Deserializing here assumes an array body; a body of "null" gives an empty list.
                    var satirlar = JsonConvert.DeserializeObject<List<SayimModel>>(content) ?? new List<SayimModel>();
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
    /// Reads the string property SONUC from the first element of a JSON array into EvrakSeriEntry.
    /// On a non-success status or any exception the entry falls back to "DS-" plus the user name,
    /// so user "u1" gives "DS-u1".
    /// </summary>
    private async Task LoadEvrakSeri()
    {

        try
        {
            var handler = new HttpClientHandler();
            using (HttpClient client = new HttpClient(handler))
            {
                client.Timeout = TimeSpan.FromSeconds(15); 
                var response = await client.GetAsync($"{_apiUrl}/api/Sayim/GetSonEvrakSeri?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}");
                if (response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    var jsonArray = System.Text.Json.JsonDocument.Parse(content);
                    // A root that is not an array, an empty array or a missing SONUC throws here
                    // and lands in the fallback.
                    EvrakSeriEntry.Text = jsonArray.RootElement[0].GetProperty("SONUC").GetString();
                }
                else
                {
                    EvrakSeriEntry.Text = "DS-" + _kullaniciAdi; ;
                    // This throw is caught by the method's own catch, which writes the same
                    // fallback and shows the alert.
                    throw new Exception("Evrak Serisi alınamadı.");
                }
            }
        }
        catch (Exception ex)
        {
            EvrakSeriEntry.Text = "DS-" + _kullaniciAdi; ;
            await DisplayAlert("Hata", "Evrak Serisi yüklenemedi: " + ex.Message, "Tamam");
        }
    }
    /// <summary>
    /// Requests the last sequence number for the series now in EvrakSeriEntry, so it must run after
    /// LoadEvrakSeri. SONUC is read as a JSON string, parsed as a long and incremented: "41"
    /// becomes "42".
    /// </summary>
    private async Task LoadEvrakSiraNo()
    {
        try
        {
            var handler = new HttpClientHandler();
            using (HttpClient client = new HttpClient(handler))
            {
                client.Timeout = TimeSpan.FromSeconds(15);
                var response = await client.GetAsync($"{_apiUrl}/api/Sayim/GetSonEvrakSira?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&evrakSeri={EvrakSeriEntry.Text}");

                if (response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    if (string.IsNullOrWhiteSpace(content))
                    {
                        await DisplayAlert("Hata", "API'den boş yanıt geldi.", "Tamam");
                        return;
                    }
                    using (JsonDocument jsonDoc = JsonDocument.Parse(content))
                    {
                        // A non-array root or an empty array is reported. In this and every other
                        // failure branch, EvrakSiraEntry keeps its previous text.
                        if (jsonDoc.RootElement.ValueKind == JsonValueKind.Array && jsonDoc.RootElement.GetArrayLength() > 0)
                        {
                            var element = jsonDoc.RootElement[0];
                            if (element.TryGetProperty("SONUC", out JsonElement sonucElement))
                            {
                                // GetString throws if SONUC is a JSON number rather than a string,
                                // which ends in the outer catch alert.
                                string sonucString = sonucElement.GetString();
                                // TryParse also rejects a null SONUC, which goes to the
                                // not-a-number alert.
                                if (long.TryParse(sonucString, out long sonucDegeri))
                                {
                                    EvrakSiraEntry.Text = (sonucDegeri + 1).ToString();
                                }
                                else
                                {
                                    await DisplayAlert("Hata", "API'den dönen 'SONUC' değeri geçerli bir sayı değil.", "Tamam");
                                }
                            }
                            else
                            {
                                await DisplayAlert("Hata", "API yanıtında 'SONUC' özelliği bulunamadı.", "Tamam");
                            }
                        }
                        else
                        {
                            await DisplayAlert("Hata", "API yanıtı beklenen JSON dizisi formatında değil veya boş.", "Tamam");
                        }
                    }
                }
                else
                {
                    var errorContent = await response.Content.ReadAsStringAsync();
                    // Thrown so the outer catch shows the status code and body under its own
                    // heading.
                    throw new Exception($"Evrak Sıra No alınamadı. Durum Kodu: {response.StatusCode}. Detay: {errorContent}");
                }
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", "Evrak Sıra No yüklenemedi: " + ex.Message, "Tamam");
        }
    }
    /// <summary>
    /// Unlike LoadEvrakSiraNo, this reads SONUC as a JSON number through GetInt64, which throws
    /// when SONUC is a string. Any failure, including a non-array root, ends in the single catch
    /// alert.
    /// </summary>
    private async Task LoadEvrakSiraNo_Old()
    {
        try
        {
            var handler = new HttpClientHandler();
            using (HttpClient client = new HttpClient(handler))
            {
                client.Timeout = TimeSpan.FromSeconds(15); // 15 saniye timeout
                var response = await client.GetAsync($"{_apiUrl}/api/Sayim/GetSonEvrakSira?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&evrakSeri={EvrakSeriEntry.Text}");
                if (response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    var jsonArray = System.Text.Json.JsonDocument.Parse(content);
                    EvrakSiraEntry.Text = (jsonArray.RootElement[0].GetProperty("SONUC").GetInt64() + 1).ToString();
                }
                else
                {
                    throw new Exception("Evrak Sıra No alınamadı.");
                }
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", "Evrak Sıra No yüklenemedi: " + ex.Message, "Tamam");
        }
    }
    /// <summary>
    /// Fills BirimKoduPicker with the units returned for stokKodu and preselects the first one.
    /// System.Text.Json matches names case-sensitively by default, so the JSON names must match
    /// BirimModel's property names unless that type maps them.
    /// </summary>
    private async Task LoadStokBirimleri(string stokKodu)
    {
        try
        {
            var handler = new HttpClientHandler();

            using (HttpClient client = new HttpClient(handler))
            {
                client.Timeout = TimeSpan.FromSeconds(15); // 15 saniye timeout
                var response = await client.GetAsync($"{_apiUrl}/api/Stok/GetStokBirimleri?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&stokKodu={stokKodu}");

                if (response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();

                    var birimListesi = System.Text.Json.JsonSerializer.Deserialize<List<BirimModel>>(content);
                    if (birimListesi != null && birimListesi.Any())
                    {
                        // The picker gets the fresh list directly; BirimListesi is not updated.
                        BirimKoduPicker.ItemsSource = birimListesi;
                        BirimKoduPicker.ItemDisplayBinding = new Binding("BirimAdi");
                        // Örneğin: ilk birimi otomatik olarak seçer.
                        BirimKoduPicker.SelectedItem = birimListesi.FirstOrDefault();
                    }
                    else
                    {
                        // On a null or empty list the picker keeps its previous items and
                        // selection.
                        await DisplayAlert("Bilgi", "Seçilen stok kodu için birim bilgisi bulunamadı.", "Tamam");
                    }
                }
                else
                {
                    await DisplayAlert("Hata", "Birim bilgileri alınamadı. Sunucuyu kontrol edin.", "Tamam");
                }
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", "Birim yüklenirken bir hata oluştu: " + ex.Message, "Tamam");
        }
    }
}
