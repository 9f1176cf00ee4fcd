/*
 * Lets the user enter, list, delete and print payment or expense rows for one customer, grouped
 * under a document series and sequence number, all through HTTP calls to a REST API. The first
 * constructor starts a new document and asks the API for a series and the next sequence number.
 * The second fixes an existing series and number and loads its rows. The payment type, currency
 * and cash box pickers are chained, because the cash box query reads the other two selections. The
 * series and sequence entry texts serve as the key for every list query. Each save or delete
 * reloads the list, and each successful list load also reloads the customer balance.
 */
using Microsoft.Maui.Controls;
using MideTra.Helpers;
using MideTra.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace MideTra.Pages;

public partial class TahsilatMasrafPage : ContentPage
{
    /// <summary>
    /// Base URL read once from ApiSettingsPage.APIURL and put in front of every request path,
    /// except the balance call, which reads its URL from the stored Settings row.
    /// </summary>
    private string _apiUrl;
    /// <summary>
    /// Passed, escaped, as a query value on every API call, together with the next two fields.
    /// </summary>
    private string _kullaniciAdi;
    private string _lisansNumarasi;
    private string _sirketAdi;
    private string _musteriKodu;
    private string _unvan;
    private string _adres;
    private string _ilIlce;
    /// <summary>
    /// Picks the column the amount is saved into: "B" fills Borc and "A" fills Alacak. Any other
    /// value leaves both at zero.
    /// </summary>
    private string _hareketTuru;
    private string _evrakTipi;
    /// <summary>
    /// Backing field for YeniEvrakmi. True only when the first constructor is used.
    /// </summary>
    private bool _yeniEvrakmi;

    /// <summary>
    /// Controls whether editing the series or sequence entries triggers API reloads. It raises
    /// PropertyChanged so that XAML bindings on it refresh.
    /// </summary>
    public bool YeniEvrakmi
    {
        get { return _yeniEvrakmi; }
        set
        {
            _yeniEvrakmi = value;
            OnPropertyChanged(nameof(YeniEvrakmi));
        }
    }

    /// <summary>
    /// Rows of the document currently keyed by the series and sequence entries.
    /// LoadTahsilatMasrafListesiAsync clears and refills it.
    /// </summary>
    public ObservableCollection<TahsilatMasrafModel> KaydedilenSatirlar { get; set; } = new();


	/// <summary>
	/// Starts a new document. The series and next sequence number come from the API instead of from
	/// the caller.
	/// </summary>
	public TahsilatMasrafPage(string kullaniciAdi, string lisansNumarasi, string sirketAdi, string musteriKodu, string unvan, string adres, string ilIlce, string hareketTuru, string evrakTipi)
	{
		InitializeComponent();
        YeniEvrakmi = true;
        _apiUrl = ApiSettingsPage.APIURL;
        _kullaniciAdi = kullaniciAdi;
        _lisansNumarasi = lisansNumarasi;
        _sirketAdi = sirketAdi;
        _musteriKodu = musteriKodu;
        _unvan = unvan;
        _adres = adres;
        _ilIlce = ilIlce;
        _hareketTuru = hareketTuru;
        _evrakTipi = evrakTipi;
        // Replaced before BindingContext is set, so bindings attach to the final collection
        // instance.
        KaydedilenSatirlar = new ObservableCollection<TahsilatMasrafModel>();
        BindingContext = this;

        // The customer labels are read back later: the list query sends MusteriKoduLabel.Text, and
        // printing passes the name and address labels.
        MusteriKoduLabel.Text = musteriKodu;
        UnvanLabel.Text = unvan;
        AdresLabel.Text = adres;
        IlIlceLabel.Text = ilIlce;

        // Not awaited, because a constructor cannot await. The load runs on after construction and
        // handles its own exceptions.
        LoadInitialDataAsync();
    }

    /// <summary>
    /// Opens an existing document. When isExistingEvrak is false, it falls back to the new-document
    /// load but keeps YeniEvrakmi false and the key entries disabled.
    /// </summary>
    public TahsilatMasrafPage(string kullaniciAdi, string lisansNumarasi, string sirketAdi, string musteriKodu, string unvan, string adres, string ilIlce, string hareketTuru, string evrakSeri, long evrakSiraNo, string evrakTipi, bool isExistingEvrak = true)
    {
        InitializeComponent();
        YeniEvrakmi = false;
        _apiUrl = ApiSettingsPage.APIURL;
        _kullaniciAdi = kullaniciAdi;
        _lisansNumarasi = lisansNumarasi;
        _sirketAdi = sirketAdi;
        _musteriKodu = musteriKodu;
        _unvan = unvan;
        _adres = adres;
        _ilIlce = ilIlce;
        _hareketTuru = hareketTuru;
        _evrakTipi = evrakTipi;
        KaydedilenSatirlar = new ObservableCollection<TahsilatMasrafModel>();
        BindingContext = this;

        MusteriKoduLabel.Text = musteriKodu;
        UnvanLabel.Text = unvan;
        AdresLabel.Text = adres;
        IlIlceLabel.Text = ilIlce;

        // Disabled so that the series and number identifying this document cannot be changed.
        EvrakSeriEntry.IsEnabled = false;
        EvrakSiraEntry.IsEnabled = false;

        if (isExistingEvrak)
        {
            LoadInitialDataEvrakAsync(evrakSeri, evrakSiraNo.ToString());
        }
        else
        {
            LoadInitialDataAsync();
        }

    }

    /// <summary>
    /// Reloads the rows each time the page is shown, for example after returning from the printer
    /// selection page.
    /// </summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await LoadTahsilatMasrafListesiAsync();
    }

    /// <summary>
    /// Loads the lookups first, then fills the key entries, then loads the rows that depend on
    /// those texts. Because YeniEvrakmi is false here, setting the entry texts does not trigger the
    /// text-changed reloads.
    /// </summary>
    private async Task LoadInitialDataEvrakAsync(string evrakSeri, string evrakSiraNo)
    {
        try
        {
            await LoadOdemeTipleri();
            await LoadDovizTipleri();
            await LoadKasalar();
            EvrakSeriEntry.Text = evrakSeri;
            EvrakSiraEntry.Text = evrakSiraNo.ToString();
            await LoadTahsilatMasrafListesiAsync();
            await LoadMusteriBakiye();
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", "Veriler yüklenirken bir hata oluştu: " + ex.Message, "Tamam");
        }
    }

    /// <summary>
    /// The order matters. LoadEvrakSiraNo queries with the series text that LoadEvrakSeri sets, and
    /// LoadKasalar reads the payment type and currency selections, so those pickers are filled
    /// first. Setting the series text also fires EvrakSeriEntry_TextChanged, which requests the
    /// sequence number as well.
    /// </summary>
    private async Task LoadInitialDataAsync()
    {
        try
        {
            await LoadEvrakSeri();
            await LoadEvrakSiraNo();
            await LoadOdemeTipleri();
            await LoadDovizTipleri();
            await LoadKasalar();
            await LoadTahsilatMasrafListesiAsync();
            await LoadMusteriBakiye();            
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", "Veriler yüklenirken bir hata oluştu: " + ex.Message, "Tamam");
        }
    }

    /// <summary>
    /// The list is reloaded again here after SaveTahsilatMasraf has run.
    /// </summary>
    async void OnSaveClicked(object sender, EventArgs e)
    {
        try
        {
            await SaveTahsilatMasraf();
            await LoadTahsilatMasrafListesiAsync(); 
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", "Kayıt işlemi sırasında bir hata oluştu: " + ex.Message, "Tamam");
        }
    }

    /// <summary>
    /// A new payment type can change which currencies and cash boxes apply, so both lists are
    /// reloaded in that order. The cheque fields are shown only when the selected type name is
    /// exactly "CEK".
    /// </summary>
    private async void OdemeTipiPicker_SelectedIndexChanged(object sender, EventArgs e)
    {
        await LoadDovizTipleri();
        await LoadKasalar();

        if (OdemeTipiPicker.SelectedItem?.ToString() == "CEK")
        {
            CekBilgileriStack.IsVisible = true;
        }
        else
        {
            CekBilgileriStack.IsVisible = false;
        }
    }

    /// <summary>
    /// The cash box query filters by the selected currency, so the cash box list is refreshed.
    /// </summary>
    private async void DovizTipiPicker_SelectedIndexChanged(object sender, EventArgs e)
    {
        await LoadKasalar();
    }

    /// <summary>
    /// For new documents only, a non-blank series text fetches the next sequence number for that
    /// series. That new sequence text then reloads the list through EvrakSiraEntry_TextChanged.
    /// </summary>
    private async void EvrakSeriEntry_TextChanged(object sender, TextChangedEventArgs e)
    {
        if (YeniEvrakmi && !string.IsNullOrWhiteSpace(e.NewTextValue))
        {
           
            await LoadEvrakSiraNo();
        }
    }

    /// <summary>
    /// Copies the selected row into the input fields. The payment type picker is matched against
    /// Aciklama, because saving stores the payment type name in Aciklama. The amount is taken from
    /// Alacak only.
    /// </summary>
    private void OnItemTapped(object sender, SelectionChangedEventArgs e)
    {
        if (e.CurrentSelection.Count > 0)
        {
            var selectedItem = e.CurrentSelection[0] as TahsilatMasrafModel;
            if (selectedItem != null)
            {
                // Prefill the entries with the selected item's data
                EvrakSeriEntry.Text = selectedItem.EvrakSeri;
                EvrakSiraEntry.Text = selectedItem.EvrakSiraNo.ToString();
                TutarEntry.Text = selectedItem.Alacak.ToString();
                OdemeTipiPicker.SelectedItem = selectedItem.Aciklama;
                DovizTipiPicker.SelectedItem = selectedItem.DovizTipi;

                // Ensure the KasaPicker's ItemsSource is a collection before using LINQ
                if (KasaPicker.ItemsSource is IEnumerable<KasaModel> kasaItems)
                {
                    // FirstOrDefault returns null when no cash box has the row's KasaKodu, and
                    // that clears the picker selection.
                    KasaPicker.SelectedItem = kasaItems.FirstOrDefault(k => k.KODU == selectedItem.KasaKodu);
                }

                Aciklama2Entry.Text = selectedItem.Aciklama2 ?? "";
            }
        }
    }

    /// <summary>
    /// Does the same prefill as selecting a row, and also fills the cheque bank, branch, number and
    /// due date fields. The row arrives as the button's CommandParameter.
    /// </summary>
    private void OnEditClicked(object sender, EventArgs e)
    {
        var button = sender as Button;
        var tahsilatMasraf = button?.CommandParameter as TahsilatMasrafModel;

        if (tahsilatMasraf != null)
        {
            // Prefill the entries with the selected tahsilat data
            EvrakSeriEntry.Text = tahsilatMasraf.EvrakSeri;
            EvrakSiraEntry.Text = tahsilatMasraf.EvrakSiraNo.ToString();
            TutarEntry.Text = tahsilatMasraf.Alacak.ToString();
            OdemeTipiPicker.SelectedItem = tahsilatMasraf.Aciklama;
            DovizTipiPicker.SelectedItem = tahsilatMasraf.DovizTipi;

            // Ensure the KasaPicker's ItemsSource is a collection before using LINQ
            if (KasaPicker.ItemsSource is IEnumerable<KasaModel> kasaItems)
            {
                KasaPicker.SelectedItem = kasaItems.FirstOrDefault(k => k.KODU == tahsilatMasraf.KasaKodu);
            }

            BankaEntry.Text = tahsilatMasraf?.Banka;
            SubeEntry.Text = tahsilatMasraf?.Sube;
            CekNoEntry.Text = tahsilatMasraf?.CekNo;
            // If the row has no due date, the date picker keeps its current value.
            if (tahsilatMasraf.VadeTarihi.HasValue)
            {
                CekVadePicker.Date = tahsilatMasraf.VadeTarihi.Value;
            }
            Aciklama2Entry.Text = tahsilatMasraf.Aciklama2 ?? "";
        }
    }


    /// <summary>
    /// Deletion passes three gates in turn: the "TahsilatIptal" preference (false by default, so it
    /// is refused unless the preference was set), then the rule that a row printed at least once
    /// cannot be deleted, then a yes/no confirmation.
    /// </summary>
    private async void OnDeleteClicked(object sender, EventArgs e)
    {
        var tahsilatIptalPref = Microsoft.Maui.Storage.Preferences.Default.Get("TahsilatIptal", false);
        if(!bool.Parse(tahsilatIptalPref.ToString()))
        {
            await DisplayAlert("Hata", "Tahsilat İptal Yetkiniz bulunmamaktadır. Yöneticiniz ile görüşünüz.", "Tamam");
            return;
        }
        var button = sender as Button;
        var tahsilatMasraf = button?.CommandParameter as TahsilatMasrafModel;

        // YazdirmaSayisi counts prints. Any value above zero blocks deletion from this page.
        if (tahsilatMasraf.YazdirmaSayisi > 0)
        {
            await DisplayAlert("Hata", "Yazdırılmış Tahsilat Silinemez. Yöneticiniz ile görüşünüz.", "Tamam");
            return;
        }

        if (tahsilatMasraf != null)
        {
            bool confirm = await DisplayAlert("Silme İşlemi", "Bu kaydı silmek istediğinize emin misiniz?", "Evet", "Hayır");
            if (confirm)
            {
                await DeleteTahsilatMasraf(tahsilatMasraf);
                await LoadTahsilatMasrafListesiAsync(); // Refresh the list after deletion
            }
        }
    }

    /// <summary>
    /// Fetches the customer balance. It uses the API URL stored in the local database's first
    /// Settings row and does nothing if there is no row or the URL is empty. The license number is
    /// sent both as a header and as a query value.
    /// </summary>
    private async Task LoadMusteriBakiye()
    {
        var settings = await App.Database.Table<Settings>().FirstOrDefaultAsync();
        if (settings != null && !string.IsNullOrEmpty(settings.ApiUrl))
        {
            HttpClientHandler handler = new HttpClientHandler();

            using (var client = new HttpClient(handler))
            {
                client.BaseAddress = new Uri(settings.ApiUrl);
                client.DefaultRequestHeaders.Add("LisansNumarasi", _lisansNumarasi);

                var response = await client.GetAsync($"api/Musteri/GetMusteriBakiye?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&musteriKodu={_musteriKodu}");
                if (response.IsSuccessStatusCode)
                {
                    var jsonString = await response.Content.ReadAsStringAsync();
                    var options = new JsonSerializerOptions
                    {
                        PropertyNameCaseInsensitive = true
                    };

                    try
                    {
                        // The body must be a JSON array of objects whose values are all numbers. A
                        // non-numeric value raises JsonException. Only the first object's "BAKIYE"
                        // key is read; case-insensitive property matching does not apply to
                        // dictionary keys.
                        var bakiyeList = JsonSerializer.Deserialize<List<Dictionary<string, double>>>(jsonString, options);

                        if (bakiyeList != null && bakiyeList.Count > 0 && bakiyeList[0].TryGetValue("BAKIYE", out double bakiye))
                        {
                            // Formatted with N2 in the current culture. For example, 1250.5 shows
                            // with two decimals and a group separator.
                            BakiyeLabel.Text = $"Bakiye: {bakiye:N2} TL";
                        }
                        else
                        {
                            BakiyeLabel.Text = "Bakiye: ? TL";
                        }
                    }
                    catch (JsonException)
                    {
                        await DisplayAlert("Hata", "Bakiye bilgisi çözümleme hatası. Gelen veriyi kontrol edin.", "Tamam");
                        return;
                    }
                }
                else
                {
                    await DisplayAlert("Hata", "Müşteri bakiyesi alınamadı.", "Tamam");
                }
            }
        }
    }

    /// <summary>
    /// Expects a JSON array whose first element has a string "SONUC" and puts it in the series
    /// entry. On a non-success status, the thrown exception is caught below, which sets the same
    /// "TAH-" plus user name fallback and shows an alert.
    /// </summary>
    private async Task LoadEvrakSeri()
    {
        try
        {
            HttpClientHandler handler = new HttpClientHandler();
            using (var client = new HttpClient(handler))
            {
                var response = await client.GetAsync($"{_apiUrl}/api/Tahsilat/GetSonEvrakSeri?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}");
                if (response.IsSuccessStatusCode)
                {
                    var jsonString = await response.Content.ReadAsStringAsync();
                    var json = JsonDocument.Parse(jsonString);
                    EvrakSeriEntry.Text = json.RootElement[0].GetProperty("SONUC").GetString();
                }
                else
                {
                    EvrakSeriEntry.Text = "TAH-" + _kullaniciAdi;
                    throw new Exception("Evrak Serisi alınamadı.");
                }
            }
        }
        catch (Exception ex)
        {
            EvrakSeriEntry.Text = "TAH-" + _kullaniciAdi;
            await DisplayAlert("Hata", "Evrak Serisi yüklenemedi: " + ex.Message, "Tamam");
        }
    }

    /// <summary>
    /// Requests the last sequence number used for the current series text and shows the next one.
    /// For example, a SONUC of 41 gives "42". On failure, the entry keeps its previous text.
    /// </summary>
    private async Task LoadEvrakSiraNo()
    {
        try
        {
            HttpClientHandler handler = new HttpClientHandler();
            using (var client = new HttpClient(handler))
            {
                var response = await client.GetAsync($"{_apiUrl}/api/Tahsilat/GetSonEvrakSira?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&evrakSeri={EvrakSeriEntry.Text}");
                if (response.IsSuccessStatusCode)
                {
                    var jsonString = await response.Content.ReadAsStringAsync();
                    var json = JsonDocument.Parse(jsonString);
                    EvrakSiraEntry.Text = (json.RootElement[0].GetProperty("SONUC").GetInt64() + 1).ToString();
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
    /// Fills the payment type picker with plain name strings (ADI). Those strings are later
    /// compared with "CEK" and saved as Aciklama. A non-success status leaves the picker unchanged
    /// without any alert.
    /// </summary>
    private async Task LoadOdemeTipleri()
    {
        try
        {
            HttpClientHandler handler = new HttpClientHandler();
            using (var client = new HttpClient(handler))
            {
                var response = await client.GetAsync($"{_apiUrl}/api/Tahsilat/GetOdemeTipleriTahsilat?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}");
                if (response.IsSuccessStatusCode)
                {
                    var jsonString = await response.Content.ReadAsStringAsync();
                    var odemeTipiList = JsonSerializer.Deserialize<List<OdemeTipiModel>>(jsonString);
                    OdemeTipiPicker.ItemsSource = odemeTipiList.Select(o => o.ADI).ToList();
                }
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", "Ödeme Tipleri yüklenemedi: " + ex.Message, "Tamam");
        }
    }

    /// <summary>
    /// Fills the currency picker with name strings, and selects the only currency automatically
    /// when exactly one exists.
    /// </summary>
    private async Task LoadDovizTipleri()
    {
        try
        {
            HttpClientHandler handler = new HttpClientHandler();
            using (var client = new HttpClient(handler))
            {
                var response = await client.GetAsync($"{_apiUrl}/api/Tahsilat/GetDovizTipleri?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}");
                if (response.IsSuccessStatusCode)
                {
                    var jsonString = await response.Content.ReadAsStringAsync();
                    var dovizTipiList = JsonSerializer.Deserialize<List<DovizTipiModel>>(jsonString);
                    DovizTipiPicker.ItemsSource = dovizTipiList.Select(d => d.ADI).ToList();
                }
            }
            if (DovizTipiPicker != null && DovizTipiPicker.Items.Count == 1)
            {
                // Setting the index fires DovizTipiPicker_SelectedIndexChanged, which reloads the
                // cash boxes for that currency.
                DovizTipiPicker.SelectedIndex = 0;
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", "Döviz Tipleri yüklenemedi: " + ex.Message, "Tamam");
        }
    }

    /// <summary>
    /// Loads the cash boxes that match the current payment type and currency. Either selection is
    /// sent as an empty string when nothing is selected.
    /// </summary>
    private async Task LoadKasalar()
    {
        try
        {
            HttpClientHandler handler = new HttpClientHandler();
            using (var client = new HttpClient(handler))
            {
                string odemeTipi = OdemeTipiPicker.SelectedItem?.ToString() ?? string.Empty;
                string dovizKodu = DovizTipiPicker.SelectedItem?.ToString() ?? string.Empty;
                string url = $"{_apiUrl}/api/Tahsilat/GetKasalar?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&odemeTipi={odemeTipi}&dovizKodu={dovizKodu}";
                var response = await client.GetAsync(url);
                if (response.IsSuccessStatusCode)
                {
                    var jsonString = await response.Content.ReadAsStringAsync();
                    var kasaList = JsonSerializer.Deserialize<List<KasaModel>>(jsonString);
                    // Items are KasaModel objects, not strings, so that saving and row prefill can
                    // read and match KODU. The picker shows each item's Display property.
                    KasaPicker.ItemsSource = kasaList;
                    KasaPicker.ItemDisplayBinding = new Binding("Display");
                    // A single matching cash box is selected automatically.
                    if (kasaList != null && kasaList.Count == 1)
                    {
                        KasaPicker.SelectedItem = kasaList[0];
                    }
                }
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", "Kasalar yüklenemedi: " + ex.Message, "Tamam");
        }
    }

    private async Task SaveTahsilatMasraf()
    {
        try
        {
            if (TutarEntry.Text == null)
            {
                return;
            }

            if (long.TryParse(TutarEntry.Text, out long tutar) && tutar == 0)
            {
                TutarEntry.SetSemanticFocus();
                return;
            }

            // These stay 0 when no location can be obtained, so the record is still saved.
            double lat = 0, lon = 0;

            var location = await GetLocationAsync();
            if (location != null)
            {
                lat = location?.Latitude ?? 0;
                lon = location?.Longitude ?? 0;
            }
            HttpClientHandler handler = new HttpClientHandler();
            using (var client = new HttpClient(handler))
            {
                var kasaItem = KasaPicker.SelectedItem as KasaModel;
                string kasaKodu = kasaItem?.KODU;

                // Empty text fields are replaced with defaults such as "N/A" or "SERİ". FisNo
                // joins series and sequence with a dash, so series "A" and sequence "42" give
                // "A-42". TakipNo is a fresh GUID for each save.
                var newTahsilatMasraf = new TahsilatMasrafModel
                {
                    KullaniciAdi = _kullaniciAdi,
                    LisansNumarasi = _lisansNumarasi,
                    SirketAdi = _sirketAdi,
                    MusteriKodu = _musteriKodu,
                    VadeTarihi = CekVadePicker?.Date ?? DateTime.Today,
                    Tarih = DateTime.Today,
                    HareketTuru = _hareketTuru,
                    FisNo = !string.IsNullOrEmpty(EvrakSeriEntry?.Text) ? $"{EvrakSeriEntry.Text}-{EvrakSiraEntry.Text}" : "N/A",
                    EvrakSeri = !string.IsNullOrEmpty(EvrakSeriEntry?.Text) ? EvrakSeriEntry.Text : "SERİ",
                    EvrakSiraNo = !string.IsNullOrEmpty(EvrakSiraEntry?.Text) ? Convert.ToInt64(EvrakSiraEntry.Text) : 0,
                    Aciklama = OdemeTipiPicker?.SelectedItem?.ToString() ?? "Tahsilat",
                    Aciklama2 = Aciklama2Entry?.Text?.ToString() ?? "",
                    Borc = _hareketTuru == "B" ? Convert.ToDouble(TutarEntry?.Text ?? "0") : 0,
                    Alacak = _hareketTuru == "A" ? Convert.ToDouble(TutarEntry?.Text ?? "0") : 0,
                    DovizTipi = DovizTipiPicker?.SelectedItem?.ToString() ?? "TL",
                    KasaKodu = kasaKodu ?? "N/A",
                    EvrakTipi = _evrakTipi,
                    Banka = !string.IsNullOrEmpty(BankaEntry?.Text) ? BankaEntry.Text : "N/A",
                    Sube = !string.IsNullOrEmpty(SubeEntry?.Text) ? SubeEntry.Text : "N/A",
                    CekNo = !string.IsNullOrEmpty(CekNoEntry?.Text) ? CekNoEntry.Text : "N/A",
                    Vade = CekVadePicker?.Date ?? DateTime.Today,
                    Enlem = lat,
                    Boylam = lon,
                    TerminalID = 0,
                    TevkifatOrani = 0,
                    TevkifatTutari = 0,
                    EpostaGonderildiMi = 0,
                    TakipNo = Guid.NewGuid().ToString(),
                    GoogleAdres = "",
                    XZRaporu = "",
                    AltDovizKuru = 1,
                    KisiNo = 0,
                    KisiSayisi = 0

                };

                // Serialized with default options, so JSON names match the model's property names
                // exactly.
                var content = new StringContent(JsonSerializer.Serialize(newTahsilatMasraf), Encoding.UTF8, "application/json");

                var response = await client.PostAsync($"{_apiUrl}/api/Tahsilat/CreateTahsilatMasraf", content);

                if (!response.IsSuccessStatusCode)
                {
                    await DisplayAlert("Hata", $"Tahsilat/Masraf kaydedilemedi. Giridiğiniz verileri Kontrol ediniz.", "Tamam");
                }
                // The list is reloaded and the amount and note fields are reset even when the post
                // failed.
                await LoadTahsilatMasrafListesiAsync();
                TutarEntry.Text = "0";
                Aciklama2Entry.Text = "";               

            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", $"Tahsilat/Masraf kaydedilemedi: {ex.Message}", "Tamam");
        }
    }

    /// <summary>
    /// Returns the last known position when there is one. Otherwise it requests a medium-accuracy
    /// fix with a 30-second timeout. Every failure shows an alert and returns null, and the caller
    /// then uses 0,0.
    /// </summary>
    private async Task<Location> GetLocationAsync()
    {
        try
        {
            // Try to get last known location first
            var location = await Geolocation.GetLastKnownLocationAsync();

            // If last known location is null, request a new location
            if (location == null)
            {
                var request = new GeolocationRequest(GeolocationAccuracy.Medium, TimeSpan.FromSeconds(30));
                location = await Geolocation.GetLocationAsync(request);
            }

            return location;
        }
        catch (FeatureNotSupportedException fnsEx)
        {
            // Handle not supported exception
            await DisplayAlert("Hata", "Konum özelliği desteklenmiyor.", "Tamam");
        }
        catch (PermissionException pEx)
        {
            // Handle permission issues
            await DisplayAlert("Hata", "Konum izni reddedildi.", "Tamam");
        }
        catch (Exception ex)
        {
            // Handle other exceptions
            await DisplayAlert("Hata", "Konum alınamadı: " + ex.Message, "Tamam");
        }
        return null;
    }


    /// <summary>
    /// Sends a DELETE for the row's ID along with the identity values, and reports success or the
    /// reason phrase in an alert. Exceptions are caught here, so the caller always goes on to
    /// reload the list.
    /// </summary>
    private async Task DeleteTahsilatMasraf(TahsilatMasrafModel tahsilatMasraf)
    {
        try
        {
            HttpClientHandler handler = new HttpClientHandler();
            using (var client = new HttpClient(handler))
            {
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                string requestUri = $"{_apiUrl}/api/Tahsilat/DeleteTahsilatMasraf?id={tahsilatMasraf.ID}&kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}";

                var response = await client.DeleteAsync(requestUri);

                if (response.IsSuccessStatusCode)
                {
                    await DisplayAlert("Başarılı", "Tahsilat/Masraf kaydı başarıyla silindi.", "Tamam");
                }
                else
                {
                    await DisplayAlert("Hata", "Tahsilat/Masraf kaydı silinemedi: " + response.ReasonPhrase, "Tamam");
                }
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", "Bir hata oluştu: " + ex.Message, "Tamam");
        }
    }

    /// <summary>
    /// Reloads the rows for the current series, sequence and customer code.
    /// </summary>
    private async Task LoadTahsilatMasrafListesiAsync()
    {
        // Cleared before the request, so a failed or empty response leaves the list empty.
        KaydedilenSatirlar.Clear(); 

        try
        {
            HttpClientHandler handler = new HttpClientHandler();
            using (var client = new HttpClient(handler))
            {
                var response = await client.GetAsync($"{_apiUrl}/api/Tahsilat/GetTahsilatMasrafBySeriSira?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&evrakSeri={EvrakSeriEntry.Text}&evrakSiraNo={EvrakSiraEntry.Text}&musteriKodu={MusteriKoduLabel.Text}");

                if (response.IsSuccessStatusCode)
                {
                    var jsonString = await response.Content.ReadAsStringAsync();
                    var options = new JsonSerializerOptions
                    {
                        PropertyNameCaseInsensitive = true
                    };

                    var tahsilatMasrafList = JsonSerializer.Deserialize<List<TahsilatMasrafModel>>(jsonString, options);
                    if (tahsilatMasrafList != null)
                    {
                        if (tahsilatMasrafList.Count > 0)
                        {
                            foreach (var item in tahsilatMasrafList)
                            {
                                KaydedilenSatirlar.Add(item);
                            }
                            // The CollectionView source is assigned only when rows came back.
                            KaydedilenSatirlarCollectionView.ItemsSource = KaydedilenSatirlar;
                        }
                        // The balance is refreshed after any successful deserialization, even when
                        // the list is empty.
                        await LoadMusteriBakiye(); 
                    }
                }
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", "Liste yüklenemedi: " + ex.Message, "Tamam");
        }
        // Once the document has rows, its key entries are locked. Nothing in this method unlocks
        // them again.
        if(KaydedilenSatirlar.Count > 0)
        {
            EvrakSeriEntry.IsEnabled = false;
            EvrakSiraEntry.IsEnabled = false;
        }
    }

    /// <summary>
    /// For new documents, any change to the sequence text reloads the rows for that number. Typed
    /// changes, the arrow buttons and LoadEvrakSiraNo all trigger this.
    /// </summary>
    private async void EvrakSiraEntry_TextChanged(object sender, TextChangedEventArgs e)
    {
        if (YeniEvrakmi)
        {
            await LoadTahsilatMasrafListesiAsync();
        }

    }

    /// <summary>
    /// Opens printer selection for the document currently shown in the key entries and customer
    /// labels, with the print mode fixed to "NORMAL".
    /// </summary>
    private async void OnPrintClicked(object sender, EventArgs e)
    {
        string evrakSeri = EvrakSeriEntry.Text;
        string evrakSiraStr = EvrakSiraEntry.Text;
        string unvan = UnvanLabel.Text;
        string adres = AdresLabel.Text;
        string ilIlce = IlIlceLabel.Text;

        await Navigation.PushAsync(new PrinterSelectionPage(_kullaniciAdi, _lisansNumarasi, _sirketAdi, evrakSeri, evrakSiraStr, _evrakTipi, "NORMAL", _musteriKodu, unvan, adres, ilIlce));
    }

    /// <summary>
    /// Moves to the next sequence number, for example 41 to 42. Non-numeric text is ignored. For
    /// new documents, the text change then reloads the list.
    /// </summary>
    private void OnEvrakSiraIleriClicked(object sender, EventArgs e)
    {
        
        if (int.TryParse(EvrakSiraEntry.Text, out int evrakSira))
        {
            EvrakSiraEntry.Text = (evrakSira + 1).ToString();
        }
    }

    /// <summary>
    /// Moves to the previous sequence number but never below 1: 2 becomes 1, and 1 stays 1.
    /// </summary>
    private void OnEvrakSiraGeriClicked(object sender, EventArgs e)
    {
        if (int.TryParse(EvrakSiraEntry.Text, out int evrakSira) && evrakSira > 1)
        {
            EvrakSiraEntry.Text = (evrakSira - 1).ToString();
        }
    }

    private void OnEvrakSiraYeniClicked(object sender, EventArgs e)
    {

    }
}
