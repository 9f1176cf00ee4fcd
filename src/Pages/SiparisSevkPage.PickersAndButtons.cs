/*
 * Drives the sales dispatch document page. It looks up a stock item by barcode and fills the
 * line-entry form, loads the warehouse picker with a default taken from preferences, edits and
 * deletes detail lines, and saves, prints or deletes the whole document. Every server call uses
 * the same _apiUrl and the user, licence and company values in the query string, and creates its
 * own HttpClient with a 15-second timeout. Kaydedildimi, EklenenSatirlar and YazdirmaSayisi are
 * shared state: saving must happen before printing, and a printed document blocks deletions. The
 * back button deletes a document that was never saved.
 */
using MideTra.Models;
using System.Collections.ObjectModel;
using static System.Net.WebRequestMethods;
using Microsoft.Maui.Storage;
using System.Net.Http;
using Newtonsoft.Json;
using System.Net;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Controls;
using Microsoft.Maui.ApplicationModel;
using System.Text.Json;
using System.Linq;
using Font = Microsoft.Maui.Graphics.Font;
using PdfSharpCore.Fonts;
using PdfSharpCore;
using System.Runtime.Intrinsics.X86;

namespace MideTra.Pages;

public partial class SiparisSevkPage : TabbedPage
{
    /// <summary>
    /// Fills the line-entry form from the server's stock record for a barcode. Discounts come from
    /// the customer when the customer's first rate is positive, and otherwise from
    /// LoadIskontoBilgileri. Quantity is reset to 1. Every failure, including a timeout or a bad
    /// response, ends in an alert, so no exception leaves the method.
    /// </summary>
    private async Task GetStokByBarkod_old(string barkod)
    {
        try
        {
            // The handler and client are created per call and disposed when the method returns.
            // After the 15-second timeout the request throws, and the catch below shows its
            // message.
            using var handler = new HttpClientHandler();
            using var httpClient = new HttpClient(handler);
            httpClient.Timeout = TimeSpan.FromSeconds(15);
            // The three credential values are escaped, and a null value becomes an empty string.
            string url = $"{_apiUrl}/api/Stok/GetStokByBarkod" + $"?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&barkod={barkod}";
            HttpResponseMessage response = await httpClient.GetAsync(url);
            if (response.IsSuccessStatusCode)
            {
                string responseContent = await response.Content.ReadAsStringAsync();
                // A response body of JSON null deserializes to null and leads to the "not found"
                // alert instead of a crash.
                var secilenStok = JsonConvert.DeserializeObject<SearchStokModel>(responseContent);
                if (secilenStok != null)
                {
                    StokImage.Source = secilenStok.StokResmi;
                    StokKoduLabel.Text = secilenStok.StokKodu;
                    StokAdiLabel.Text = secilenStok.StokAdi;
                    // Price starts at "0" and the description is cleared, so values from the
                    // previously shown item don't carry over to this one.
                    FiyatLabel.Text = "0";
                    KdvEntry.Text = secilenStok.KdvOrani.ToString();
                    StokAciklamaLabel.Text = "";
                    // Units for the found stock code are loaded and awaited before the discount
                    // fields are filled.
                    await LoadStokBirimleri(secilenStok.StokKodu);
                    //Müşteri İskonto Uygulansın Mı Kontrol Et
                    if (_musteriDetay.IskontoOrani>0)
                    {
                        // The customer's rates take precedence, formatted with two decimals in the
                        // current culture (5 becomes "5.00" under an invariant-style culture).
                        // Rates 2 and 3 are copied even when zero, and the fourth is always "0".
                        Iskonto1.Text = _musteriDetay.IskontoOrani.ToString("N2");
                        Iskonto2.Text = _musteriDetay.IskontoOrani2.ToString("N2");
                        Iskonto3.Text = _musteriDetay.IskontoOrani3.ToString("N2");
                        Iskonto4.Text = "0";
                    }
                    else
                    {
                        // With no positive customer discount, the rates are looked up for the
                        // stock item instead.
                        await LoadIskontoBilgileri(secilenStok);
                    }
                    MiktarEntry.Text = "1";
                    // These notifications carry the control names. The Text values were already
                    // assigned directly above.
                    OnPropertyChanged(nameof(StokKoduLabel));
                    OnPropertyChanged(nameof(StokAdiLabel));
                    OnPropertyChanged(nameof(FiyatLabel));
                    OnPropertyChanged(nameof(KdvEntry));
                }
                else
                {
                    await DisplayAlert("Hata", "Barkod ile ürün bulunamadı.", "Tamam");
                }
            }
            else
            {
                await DisplayAlert("Hata", "Stok bilgisi alınamadı.", "Tamam");
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", $"Bir hata oluştu: {ex.Message}", "Tamam");
        }
    }
    /// <summary>
    /// Opens the camera barcode page. When it reports a code, the code is written into the search
    /// bar and OnBarkodSearch runs exactly as if the user had searched. Each click creates a new
    /// page with its own subscription.
    /// </summary>
    private async void OnBarkodCameraClicked(object sender, EventArgs e)
    {
        var barkodPage = new BarkodOkumaPage();
        barkodPage.BarkodOkundu += (barkod) =>
        {
            StokAramaBar.Text = barkod;
            OnBarkodSearch(this, EventArgs.Empty);
        };
        await Navigation.PushAsync(barkodPage);
    }
    private async void DovizTipiPicker_SelectedIndexChanged(object sender, EventArgs e)
    {
    }
    private void OdemeTipiPicker_SelectedIndexChanged(object sender, EventArgs e)
    {

    }
    private void DovizTipiPicker2_SelectedIndexChanged(object sender, EventArgs e)
    {

    }
    /// <summary>
    /// Reloads the warehouse list from the server and then preselects the salesperson's default
    /// outgoing warehouse, read from the "PlasiyerCikisDepo" preference. Deserialization uses
    /// System.Text.Json, whose defaults match property names case-sensitively. Errors and
    /// non-success codes produce alerts.
    /// </summary>
    private async Task LoadDepolarAsync()
    {
        try
        {
            using var handler = new HttpClientHandler();
            using var httpClient = new HttpClient(handler);
            httpClient.Timeout = TimeSpan.FromSeconds(15);
            string url = $"{_apiUrl}/api/Depo/GetDepolarKaynak" + $"?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}";
            HttpResponseMessage response = await httpClient.GetAsync(url);
            if (response.IsSuccessStatusCode)
            {
                string responseContent = await response.Content.ReadAsStringAsync();
                var depolar = System.Text.Json.JsonSerializer.Deserialize<List<DepoModel>>(responseContent);
                // The collection is created once and then cleared and refilled in place, so the
                // same instance is kept across reloads.
                if (DepoListesi == null)
                {
                    DepoListesi = new ObservableCollection<DepoModel>();
                }
                DepoListesi.Clear();
                foreach (var depo in depolar)
                {

                    // Warehouse codes are normalized to canonical integer strings: "007" becomes
                    // "7", and a non-numeric code such as "A1" becomes "0".
                    // DepoPicker_SelectedIndexChanged relies on this when it calls int.Parse.
                    if (int.TryParse(depo.DepoKodu.ToString(), out int kodInt))
                    {
                        depo.DepoKodu = kodInt.ToString();
                    }
                    else
                    {
                        depo.DepoKodu = "0";
                    }
                    depo.DepoAdi = depo.DepoAdi.ToString();
                    DepoListesi.Add(depo);
                }
                //Depo Seçimi
                if ((DepoPicker != null) && (DepoListesi.Count == 1))
                {
                    if (int.TryParse(Preferences.Default.Get<string>("PlasiyerCikisDepo", "0"), out int selectedDepoKodu))
                    {
                        var selectedDepo = DepoListesi.FirstOrDefault(d => d.DepoKodu == selectedDepoKodu.ToString());
                        if (selectedDepo != null)
                        {
                            DepoPicker.SelectedItem = selectedDepo; // Set the selected depo in the picker
                            DepoPicker.IsEnabled = false; // Disable the picker if only one depo is available
                        }
                    }
                }
                else if ((DepoPicker != null) && (DepoListesi.Count > 1))
                {
                    if (int.TryParse(Preferences.Default.Get<string>("PlasiyerCikisDepo", "0"), out int selectedDepoKodu))
                    {
                        var selectedDepo = DepoListesi.FirstOrDefault(d => d.DepoKodu == selectedDepoKodu.ToString());
                        if (selectedDepo != null)
                        {
                            DepoPicker.SelectedItem = selectedDepo; // Set the selected depo in the picker
                            DepoPicker.IsEnabled = true;
                        }
                    }
                }
            }
            else
            {
                await DisplayAlert("Hata", "Depolar yüklenemedi", "Tamam");
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", "Depolar yüklenirken hata oluştu: " + ex.Message, "Tamam");
        }
    }
    /// <summary>
    /// Loads a grid row, passed as the button's CommandParameter, back into the entry form for
    /// editing, then reloads that stock's units.
    /// </summary>
    private async void OnDetayClicked(System.Object sender, System.EventArgs e)
    {
        var button = sender as Button;
        if (button != null)
        {
            var selectedDetail = button.CommandParameter as FaturaDetayModel;
            if (selectedDetail != null)
            {
                // The bool.Parse(ToString()) round trip gives back the same value as izin. A
                // campaign row is one whose KosulKodu is not "", and that includes a null
                // KosulKodu. Without the KampanyaMudahale permission, such a row is refused.
                bool izin = (Preferences.Default.Get<bool>("KampanyaMudahale", false));
                if (!bool.Parse(izin.ToString()) && selectedDetail.KosulKodu != "")
                {
                    await DisplayAlert("Hata", "Kampanyaya uygulamış satıra detaydan inceleyebilirsiniz.", "Tamam");
                    return;
                }
                StokKoduLabel.Text = selectedDetail.StokKodu;
                StokAdiLabel.Text = selectedDetail.StokAdi;
                // Null nullable numbers fall back to "0". Quantity and price show two decimals,
                // while VAT uses N0, so 18.0 shows as "18".
                MiktarEntry.Text = selectedDetail.Miktar?.ToString("N2") ?? "0";
                FiyatLabel.Text = selectedDetail.Fiyat?.ToString("N2") ?? "0";
                KdvEntry.Text = selectedDetail.KdvOrani?.ToString("N0") ?? "0";
                // The four discount rates are formatted with N2, like quantity and price, so
                // fractional rates are kept in the entries.
                Iskonto1.Text = selectedDetail.Iskonto1?.ToString("N2") ?? "0";
                Iskonto2.Text = selectedDetail.Iskonto2?.ToString("N2") ?? "0";
                Iskonto3.Text = selectedDetail.Iskonto3?.ToString("N2") ?? "0";
                Iskonto4.Text = selectedDetail.Iskonto4?.ToString("N2") ?? "0";
                AciklamaEntry.Text = selectedDetail.Aciklama;
                await LoadStokBirimleri(selectedDetail.StokKodu);
            }
        }
    }
    /// <summary>
    /// Deletes one detail line. The checks run in this order: the SatisIptal permission, then the
    /// document must not be printed (YazdirmaSayisi must be 0), then the campaign permission, then
    /// user confirmation. Only after that is a DELETE sent with the line's ID.
    /// </summary>
    private async void OnSilClicked(object sender, EventArgs e)
    {
        var izin = (Preferences.Default.Get<bool>("SatisIptal", false));
        if (!bool.Parse(izin.ToString()))
        {
            await DisplayAlert("Hata", "Fatura İptal Yetkiniz bulunmamaktadır. Yöneticiniz ile görüşünüz.", "Tamam");
            return;
        }
        if (YazdirmaSayisi > 0)
        {
            await Application.Current.MainPage.DisplayAlert("Hata", "Yazdırılmış Evraktan satir silinemez. Yöneticiniz ile görüşünüz.", "Tamam");
            return;
        }
        var button = sender as Button;
        if (button != null)
        {
            var FaturaDetay = button.CommandParameter as FaturaDetayModel;
            if (FaturaDetay != null)
            {
                bool izin4 = (Preferences.Default.Get<bool>("KampanyaMudahale", false));
                if (!bool.Parse(izin4.ToString()) && FaturaDetay.KosulKodu != "")
                {
                    await DisplayAlert("Hata", "Kampanyaya Müdahale Yetkiniz bulunmamaktadır. Yöneticiniz ile görüşünüz.", "Tamam");
                    return;
                }
                bool answer = await DisplayAlert("Onay", "Bu Faturai silmek istediğinize emin misiniz?", "Evet", "Hayır");
                if (answer)
                {
                    string apiUrl = _apiUrl + $"/api/Fatura/DeleteEvrakDetay";
                    var queryParameters = new Dictionary<string, string>
                    {
                        { "id", FaturaDetay.ID.ToString() },
                        { "kullaniciAdi", _kullaniciAdi},
                        { "lisansNumarasi", _lisansNumarasi},
                        { "sirketAdi", _sirketAdi}
                    };
                    // The query string is the dictionary's pairs, written as key=value and joined
                    // with "&".
                    string fullUrl = apiUrl + "?" + string.Join("&", queryParameters.Select(kv => $"{kv.Key}={kv.Value}"));
                    try
                    {
                        using var handler = new HttpClientHandler();
                        using var httpClient = new HttpClient(handler);
                        httpClient.Timeout = TimeSpan.FromSeconds(15);
                        HttpResponseMessage response = await httpClient.DeleteAsync(fullUrl);
                        if (response.IsSuccessStatusCode)
                        {
                            await DisplayAlert("Başarılı", "Fatura başarıyla silindi.", "Tamam");
                            // The local row is removed only after the server confirms, so
                            // EklenenSatirlar keeps matching the server. Totals are then
                            // recomputed from the server with LoadToplamlarAsync.
                            EklenenSatirlar.Remove(FaturaDetay);
                            await LoadToplamlarAsync();
                        }
                        else
                        {
                            string errorContent = await response.Content.ReadAsStringAsync();
                            await DisplayAlert("Hata", $"Fatura silinemedi: {errorContent}", "Tamam");
                        }
                    }
                    catch (Exception ex)
                    {
                        await DisplayAlert("Hata", $"Bir hata oluştu: {ex.Message}", "Tamam");
                    }
                }
            }
        }
    }
    /// <summary>
    /// A new sequence number is fetched only for a new document and a non-blank series. For an
    /// existing document, editing the series does not renumber it.
    /// </summary>
    private async void EvrakSeriEntry_TextChanged(object sender, TextChangedEventArgs e)
    {
        if (!string.IsNullOrWhiteSpace(e.NewTextValue) && YeniEvrakmi)
        {
            await LoadEvrakSiraNo();
        }
    }
    /// <summary>
    /// Every change to the sequence text, whether typed by the user or set in code, reloads the
    /// document through EvrakYukle.
    /// </summary>
    private async void EvrakSiraEntry_TextChanged(object sender, TextChangedEventArgs e)
    {
        await EvrakYukle();
    }
    /// <summary>
    /// Stores the chosen warehouse number for later use. Codes that LoadDepolarAsync put in the
    /// list are always integer strings, so int.Parse succeeds for them.
    /// </summary>
    private void DepoPicker_SelectedIndexChanged(object sender, EventArgs e)
    {
        if (DepoPicker.SelectedItem is DepoModel selectedDepo)
        {
            string selectedDepoKodu = selectedDepo.DepoKodu;
            secilenDepoNo = int.Parse(selectedDepoKodu);
        }
    }
    /// <summary>
    /// Returning true cancels the platform's default back navigation. The confirmation prompt is
    /// dispatched because this override is synchronous, and the page is popped manually only after
    /// the user agrees. The warning text depends on whether Kaydet was pressed.
    /// </summary>
    protected override bool OnBackButtonPressed()
    {
        if (Kaydedildimi)
        {
            Dispatcher.Dispatch(async () =>
            {
                bool answer = await DisplayAlert("Uyarı", $"Evrak kaydedildi. Çıkmak istediğinize emin misiniz?", "Evet", "Hayır");
                if (answer)
                {
                    await Application.Current.MainPage.Navigation.PopAsync();
                }
            });
        }
        else
        {
            Dispatcher.Dispatch(async () =>
            {
                bool answer = await DisplayAlert("Uyarı", $"Evrak kaydedilmedi. KAydedilmediği için silinecektir. Çıkmak istediğinize emin misiniz?", "Evet", "Hayır");
                if (answer)
                {
                    // Leaving an unsaved document tries to delete it from the server first.
                    // DeleteEvrak still applies the SatisIptal permission and printed-count checks
                    // and only shows an alert when it refuses, so the PopAsync that follows runs
                    // either way. Without a numeric sequence there is nothing to delete.
                    if (long.TryParse(EvrakSiraEntry.Text, out long evrakSira))
                    {
                        await DeleteEvrak(EvrakSeriEntry.Text, evrakSira, _alisSatisTipi, _evrakTipi, _normalIade);
                    }
                    await Application.Current.MainPage.Navigation.PopAsync();

                }
            });
        }
        return true;
    }
    /// <summary>
    /// Requires at least one line, then marks the document as saved in memory only; this method
    /// sends nothing to the server. The flag enables printing and changes the back-button prompt.
    /// </summary>
    private async void OnKaydetButtonClicked(object sender, EventArgs e)
    {
        if (EklenenSatirlar.Count == 0)
        {
            await DisplayAlert("Uyarı", "Henüz ürün eklenmediği için Kaydedilemez!", "Tamam");
            return;
        }
        Kaydedildimi = true;
        await DisplayAlert("Bilgi", "Evrak başarıyla kaydedildi.", "Tamam");
    }
    /// <summary>
    /// Deletes a whole document, identified by series, sequence and the three type codes. It
    /// refuses with an alert when the SatisIptal permission is missing or the document has been
    /// printed. Success is silent and changes no local state; a failure shows the server's error
    /// text. Alerts go through Application.Current.MainPage.
    /// </summary>
    private async Task DeleteEvrak(string evrakSeri, long evrakSira, string alisSatisTipi, string evrakTipi, string normalIade)
    {
        var izin = (Preferences.Default.Get<bool>("SatisIptal", false));
        if (!bool.Parse(izin.ToString()))
        {
            await Application.Current.MainPage.DisplayAlert("Hata", "Fatura İptal Yetkiniz bulunmamaktadır. Yöneticiniz ile görüşünüz.", "Tamam");
            return;
        }
        if (YazdirmaSayisi > 0)
        {
            await Application.Current.MainPage.DisplayAlert("Hata", "Yazdırılmış Evrak Silinemez. Yöneticiniz ile görüşünüz.", "Tamam");
            return;
        }
        else
        {
            string url = $"{_apiUrl}/api/Fatura/DeleteEvrak" +
             $"?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}" +
             $"&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}" +
             $"&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}" +
             $"&evrakSeri={evrakSeri}" +
             $"&evrakSira={evrakSira}" +
             $"&alisSatisTipi={alisSatisTipi}" +
             $"&evrakTipi={evrakTipi}" +
             $"&normalIade={normalIade}";
            try
            {
                using var handler = new HttpClientHandler();
                using var httpClient = new HttpClient(handler);
                httpClient.Timeout = TimeSpan.FromSeconds(15);
                HttpResponseMessage response = await httpClient.DeleteAsync(url);
                if (!response.IsSuccessStatusCode)
                {
                    string errorContent = await response.Content.ReadAsStringAsync();
                    await Application.Current.MainPage.DisplayAlert("Hata", $"Fatura silinemedi: {errorContent}", "Tamam");
                }
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Hata", $"Bir hata oluştu: {ex.Message}", "Tamam");
            }
        }
    }
    /// <summary>
    /// A variant that asks for confirmation first and has no printed-count check. On success it
    /// announces the deletion and reloads totals; failures show the server's error text or the
    /// exception message.
    /// </summary>
    private async Task DeleteEvrakOnayAlarak(string evrakSeri, long evrakSira, string alisSatisTipi, string evrakTipi, string normalIade)
    {
        var izin = (Preferences.Default.Get<bool>("SatisIptal", false));
        if (!bool.Parse(izin.ToString()))
        {
            await DisplayAlert("Hata", "Fatura İptal Yetkiniz bulunmamaktadır. Yöneticiniz ile görüşünüz.", "Tamam");
            return;
        }
        bool answer = await DisplayAlert("Onay", "Bu Faturai silmek istediğinize emin misiniz?", "Evet", "Hayır");
        if (answer)
        {
            // The series, sequence and type codes here come from the entries and the page's
            // fields.
            string url = $"{_apiUrl}/api/Fatura/DeleteEvrak" +
             $"?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}" +
             $"&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}" +
             $"&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}" +
             $"&evrakSeri={EvrakSeriEntry.Text}" +
             $"&evrakSira={EvrakSiraEntry.Text}" +
             $"&alisSatisTipi={_alisSatisTipi}" +
             $"&evrakTipi={_evrakTipi}" +
             $"&normalIade={_normalIade}";
            try
            {
                using var handler = new HttpClientHandler();
                using var httpClient = new HttpClient(handler);
                httpClient.Timeout = TimeSpan.FromSeconds(15);
                HttpResponseMessage response = await httpClient.DeleteAsync(url);
                if (response.IsSuccessStatusCode)
                {
                    await DisplayAlert("Başarılı", "Fatura başarıyla silindi.", "Tamam");
                    await LoadToplamlarAsync();
                }
                else
                {
                    string errorContent = await response.Content.ReadAsStringAsync();
                    await DisplayAlert("Hata", $"Fatura silinemedi: {errorContent}", "Tamam");
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Hata", $"Bir hata oluştu: {ex.Message}", "Tamam");
            }
        }
    }
    /// <summary>
    /// Printing is allowed only after Kaydet has set Kaydedildimi and while at least one line
    /// exists. In the empty case, the checks run in that order.
    /// </summary>
    private async void OnYazdirButtonClicked(object sender, EventArgs e)
    {
        if (!Kaydedildimi)
        {
            await DisplayAlert("Uyarı", "Kaydedilmeden evrak yazdırılamaz?", "Tamam");
            return;
        }
        if (EklenenSatirlar.Count == 0)
        {
            await DisplayAlert("Uyarı", "Henüz ürün eklenmediği için Yazdırılamaz!", "Tamam");
            return;
        }
        var kaydedilenevrak = new FaturaKaydetRequest
        {
            EvrakSeri = EvrakSeriEntry.Text,
            EvrakSira = Int64.Parse(EvrakSiraEntry.Text),
            EvrakTarihi = EvrakTarihiPicker.Date.Value,
        };
        // The printer page receives the identifiers, the customer details, the five totals,
        // today's date and the EklenenSatirlar collection. The series and sequence come from the
        // entries, and the sequence is parsed as Int64.
        var printerPage1 = new PrinterSelectionPageFatura(
            _kullaniciAdi,
            _lisansNumarasi,
            _sirketAdi,
            EvrakSeriEntry.Text,
            Int64.Parse(EvrakSiraEntry.Text),
            _alisSatisTipi,
            _evrakTipi,
            _normalIade,
            _musteriDetay,
            IskontosuzAraToplam,
            AraToplam,
            IskontoToplami,
            KDVToplami,
            GenelToplam,
            BugunTarihi,
            EklenenSatirlar
        );
        await Navigation.PushAsync(printerPage1);
    }
    /// <summary>
    /// Asks for confirmation and then deletes the whole document. A sequence that isn't a number,
    /// such as "" or "A12", is treated as an unsaved document and only triggers a warning.
    /// DeleteEvrak still applies its own permission and printed-document checks.
    /// </summary>
    private void OnEvrakSilButtonClicked(object sender, EventArgs e)
    {
        Dispatcher.Dispatch(async () =>
        {
            bool answer = await DisplayAlert("Uyarı", $"Evrak Silmek İstediğinizden Emin misiniz?", "Evet", "Hayır");
            if (answer)
            {
                if (!long.TryParse(EvrakSiraEntry.Text, out long evrakSira))
                {
                    await DisplayAlert("Uyarı", "Kaydedilmeden evrak silinemez!", "Tamam");
                    return;
                }
                await DeleteEvrak(EvrakSeriEntry.Text, evrakSira, _alisSatisTipi, _evrakTipi, _normalIade);
            }
        });
    }
    /// <summary>
    /// Opens the payment collection page for the customer shown on this page, passing the customer
    /// labels, movement type "A" and the "TAHSILAT" mode. Users without the Tahsilat permission are
    /// stopped with an alert.
    /// </summary>
    private async void OnTahsilatAlButtonClicked(object sender, EventArgs e)
    {
        var izin = (Preferences.Default.Get<bool>("Tahsilat", false));
        if (!bool.Parse(izin.ToString()))
        {
            await DisplayAlert("Hata", "Tahsilat Yetkiniz bulunmamaktadır. Yöneticiniz ile görüşünüz.", "Tamam");
            return;
        }
        var musteriKodu = MusteriKoduLabel.Text;
        var unvan = UnvanLabel.Text;
        var adres = AdresLabel.Text;
        var ilIlce = IlIlceLabel.Text;
        var hareketTipi = "A"; // Örneğin müşteri veya tedarikçi seçilebilir
        await App.Database.Table<Settings>().FirstOrDefaultAsync();
        var tahsilatMasrafPage = new TahsilatMasrafPage(_kullaniciAdi, _lisansNumarasi, _sirketAdi, musteriKodu, unvan, adres, ilIlce, hareketTipi, "TAHSILAT");
        await Navigation.PushAsync(tahsilatMasrafPage);
    }
}
