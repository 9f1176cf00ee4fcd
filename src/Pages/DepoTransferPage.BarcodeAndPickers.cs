/*
 * Implements part of a warehouse transfer page that talks to a REST API for stock lookup by
 * barcode, source and target depot lists, and deletion of transfer rows and whole documents. Each
 * call creates its own HttpClient with a 15-second timeout. Each call sends the stored user name,
 * license number and company name as query parameters. Failures are reported to the user with an
 * alert rather than thrown. The loaders fill DepoListesi and HedefDepoListesi, select a preferred
 * depot, and the picker handlers turn the selection into secilenDepoNo and secilenHedefDepoNo. Row
 * and document deletion first check the permission flags stored in Preferences and refuse when
 * YazdirmaSayisi shows the document was printed. The Kaydedildimi flag, set by the save button,
 * decides whether leaving the page deletes the document on the server.
 */
using Microsoft.Maui.Controls;
using MideTra.Models;
using System.Net.Http;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Text.Json;
using Color = Microsoft.Maui.Graphics.Color;
using Application = Microsoft.Maui.Controls.Application;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Media;
using Microsoft.Maui.Storage;
using Microsoft.Maui.Controls.Xaml;
using System.Collections.Generic;
using System.Threading.Tasks;
using Nullable = System.Nullable;
using Microsoft.Maui;
using Microsoft.AspNetCore.Http;
using TransferHttpResponseMessage = System.Net.Http.HttpResponseMessage;
using Newtonsoft.Json;
using System.Numerics;
using SkiaSharp;
namespace MideTra.Pages;

public partial class DepoTransferPage : TabbedPage
{
/// <summary>
/// Looks up one stock item by barcode and returns it with its text fields normalized, or returns
/// null after showing an alert. Null is returned when the server reply is not a success, when the
/// returned list is empty or null, and when any exception occurs, including the timeout, so callers
/// must handle null.
/// </summary>
private async Task<SearchStokModelBarkod> GetStokByBarkod(string barkod)
{
    try
    {
        var handler = new HttpClientHandler();

        // A new client is created and disposed for every lookup, so no connection state is kept
        // between scans.
        using (HttpClient client = new HttpClient(handler))
        {
            client.Timeout = TimeSpan.FromSeconds(15);
            // The credential values are escaped and null values become empty strings, so a missing
            // value still produces a well-formed parameter.
            var requestUrl =
                $"{_apiUrl}/api/Stok/GetStokByBarkod?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&barkod={barkod}";
            var response = await client.GetAsync(requestUrl);
            if (response.IsSuccessStatusCode)
            {
                var json = await response.Content.ReadAsStringAsync();
                // The endpoint answers with a JSON array, and only its first element is used. If
                // several items share the barcode, the others are ignored.
                var jsonObject = JsonConvert.DeserializeObject<List<SearchStokModelBarkod>>(json);
                if (jsonObject != null && jsonObject.Count > 0)
                {
                    var stok = jsonObject.First();
                    // Blank or whitespace-only strings are replaced with "", so later display and
                    // string code never sees null here. For example, "   " becomes "", while " ABC
                    // " is kept unchanged because it is not blank.
                    stok.KRESIM = string.IsNullOrWhiteSpace(stok.KRESIM) ? "" : stok.KRESIM;
                    stok.STOKKODU = string.IsNullOrWhiteSpace(stok.STOKKODU) ? "" : stok.STOKKODU;
                    stok.STOKADI = string.IsNullOrWhiteSpace(stok.STOKADI) ? "" : stok.STOKADI;
                    stok.ACIKLAMA = string.IsNullOrWhiteSpace(stok.ACIKLAMA) ? "" : stok.ACIKLAMA;
                    stok.STOKSEVIYESIBIRIMI = string.IsNullOrWhiteSpace(stok.STOKSEVIYESIBIRIMI) ? "" : stok.STOKSEVIYESIBIRIMI;
                    stok.OZELKOD1 = string.IsNullOrWhiteSpace(stok.OZELKOD1)? "" : stok.OZELKOD1;
                    stok.OZELKOD2 = string.IsNullOrWhiteSpace(stok.OZELKOD2) ? "" : stok.OZELKOD2;
                    stok.OZELKOD3 = string.IsNullOrWhiteSpace(stok.OZELKOD3) ? "" : stok.OZELKOD3;
                    stok.OZELKOD4 = string.IsNullOrWhiteSpace(stok.OZELKOD4) ? "" : stok.OZELKOD4;
                    stok.OZELKOD5 = string.IsNullOrWhiteSpace(stok.OZELKOD5) ? "" : stok.OZELKOD5;
                    stok.OZELKOD6 = string.IsNullOrWhiteSpace(stok.OZELKOD6) ? "" : stok.OZELKOD6;
                    stok.OZELKOD7 = string.IsNullOrWhiteSpace(stok.OZELKOD7) ? "" : stok.OZELKOD7;
                    stok.OZELKOD8 = string.IsNullOrWhiteSpace(stok.OZELKOD8) ? "" : stok.OZELKOD8;
                    stok.OZELKOD9 =  string.IsNullOrWhiteSpace(stok.OZELKOD9) ? "" : stok.OZELKOD9;
                    stok.OZELKOD10 = string.IsNullOrWhiteSpace(stok.OZELKOD10) ? "" : stok.OZELKOD10;
                    stok.KAYITEDEN = string.IsNullOrWhiteSpace(stok.KAYITEDEN) ? "" : stok.KAYITEDEN;
                    // Unlike the other text fields, a blank updater name is turned into null
                    // rather than "", so "no updater" is stored as null.
                    if(stok.GUNCELLEYEN is string s && string.IsNullOrWhiteSpace(s))
                    {
                        stok.GUNCELLEYEN = null;
                    }
                    stok.KAYITZAMANI = stok.KAYITZAMANI;
                    // Because && binds tighter than ||, this clears the update time when it equals
                    // DateTime.MinValue or is already null. The default MinValue therefore never
                    // appears as a real update time.
                    if(stok.GUNCELLEMEZAMANI is DateTime dt && dt == DateTime.MinValue || stok.GUNCELLEMEZAMANI == null)
                    {
                        stok.GUNCELLEMEZAMANI = null;
                    }
                    stok.BIRIMADI = string.IsNullOrWhiteSpace(stok.BIRIMADI) ? "" : stok.BIRIMADI;
                    stok.BIRIMKODU = string.IsNullOrWhiteSpace(stok.BIRIMKODU) ? "" : stok.BIRIMKODU;
                    stok.ISKONTOKODU = string.IsNullOrWhiteSpace(stok.ISKONTOKODU) ? "" : stok.ISKONTOKODU;
                    return stok;
                }
                else
                {
                    await DisplayAlert("Hata", "Barkod ile ürün bulunamadı.", "Tamam");
                    return null;
                }
            }
            else
            {
                await DisplayAlert("Hata", "Stok bilgisi alınamadı.", "Tamam");
                return null;
            }
        }
    }
    catch (Exception ex)
    {
        await DisplayAlert("Hata", "Bir hata oluştu: " + ex.Message, "Tamam");
        return null;
    }
}
/// <summary>
/// Queries the same barcode endpoint but expects a single object and writes it straight into the
/// page controls instead of returning it. Price is reset to "0", quantity to "1" and the
/// description is cleared. The unit list for the stock code is loaded before the quantity is set.
/// </summary>
private async Task GetStokByBarkod_old(string barkod)
{
    try{
        var handler = new HttpClientHandler();
        using( HttpClient client = new HttpClient(handler))
        {
            client.Timeout = TimeSpan.FromSeconds(15);
            var requestUrl = $"{_apiUrl}/api/Stok/GetStokByBarkod?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&barkod={barkod}";
            var response = await client.GetAsync(requestUrl);
            if(response.IsSuccessStatusCode)
            {
                var json = await response.Content.ReadAsStringAsync();
                // Deserializes into SearchStokModel, not a list. A JSON array reply would not map
                // to this type.
                var stok = JsonConvert.DeserializeObject<SearchStokModel>(json) ;
                if(stok != null)
                {
                    StokImage.Source = stok.StokResmi;
                    StokKoduLabel.Text = stok.StokKodu;
                    StokAdiLabel.Text = stok.StokAdi;
                    FiyatLabel.Text = "0";
                    KdvEntry.Text = stok.KdvOrani.ToString();
                    StokAciklamaLabel.Text ="";
                    await LoadStokBirimleri(stok.StokKodu);
                    MiktarEntry.Text = "1";
                    // Raises change notifications under the control names after the controls were
                    // assigned directly.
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
    }
    catch(Exception ex)
    {
        await DisplayAlert("Hata", "Bir hata oluştu: " + ex.Message, "Tamam");
    }
}

    /// <summary>
    /// Opens the camera barcode page. When it reports a code, that code is placed in the search bar
    /// and the normal text search handler runs, so camera and typed barcodes follow the same path.
    /// </summary>
    private async void OnBarkodCameraClicked(object sender, EventArgs e)
    {
        var barkodOkumaPage = new BarkodOkumaPage();
        // A fresh page and handler are created on every click, so each subscription belongs to its
        // own scanner page.
        barkodOkumaPage.BarkodOkundu += barkod =>
        {
            StokAramaBar.Text = barkod;
            OnBarkodSearch(this, EventArgs.Empty);
        };
        await Navigation.PushAsync(barkodOkumaPage);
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
    /// Fetches the source depots, rebuilds DepoListesi in place, and preselects the depot stored
    /// under the "PlasiyerCikisDepo" preference.
    /// </summary>
    private async Task LoadDepolarAsync()
    {
        try
        {
            var haandler = new HttpClientHandler();


            using (HttpClient client = new HttpClient(haandler))
            {
                client.Timeout = TimeSpan.FromSeconds(15);
                var requestUrl = $"{_apiUrl}/api/Depo/GetDepolarKaynak?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}";

                var response = await client.GetAsync(requestUrl);

                if (response.IsSuccessStatusCode)
                {
                    var json = await response.Content.ReadAsStringAsync();
                    var depolar = System.Text.Json.JsonSerializer.Deserialize<List<DepoModel>>(json);
                    // The collection is reused once it exists and only cleared, so a picker bound
                    // to it keeps its binding.
                    if(DepoListesi == null)
                    {
                        DepoListesi = new ObservableCollection<DepoModel>();
                    }
                    DepoListesi.Clear();
                    // DepoId'yi kontrol et ve string'e dönüştür
                    foreach (var depo in depolar)
                    {

                        // Depot codes are normalized to plain integer strings so that later string
                        // comparisons and int.Parse in the picker handler work. For example, "007"
                        // becomes "7", and a non-numeric code such as "A1" becomes "0".
                        if (int.TryParse(depo.DepoKodu.ToString(), out int depoIdInt))
                        {
                            depo.DepoKodu = depoIdInt.ToString();
                        }
                        else
                        {
                            depo.DepoKodu = "0";
                        }
                        depo.DepoAdi = depo.DepoAdi.ToString();
                        DepoListesi.Add(depo);
                    }
                    // With exactly one depot the preferred depot is selected and the picker is
                    // locked. With more than one it is selected but the user may change it.
                    // Nothing is selected if no code matches, and an empty list leaves the picker
                    // untouched.
                    if (DepoPicker != null && DepoListesi.Count == 1)
                    {
                        // The preference defaults to "0". That default matches only a depot whose
                        // normalized code is "0", which includes depots whose original code was
                        // not numeric.
                        if(int.TryParse(Preferences.Default.Get("PlasiyerCikisDepo", "0"), out int selectedDepoKodu))
                        {
                            // The comparison is done on normalized strings. A stored "12" matches
                            // a server code of "12" or "012".
                            var selectedDepo = DepoListesi.FirstOrDefault(d => d.DepoKodu == selectedDepoKodu.ToString());
                            if (selectedDepo != null)
                            {
                                DepoPicker.SelectedItem = selectedDepo;
                                DepoPicker.IsEnabled = false;
                            }
                        }
                        
                    }
                    else if (DepoPicker != null && DepoListesi.Count > 1)
                    {
                        if(int.TryParse(Preferences.Default.Get("PlasiyerCikisDepo", "0"), out int selectedDepoKodu))
                        {
                            var selectedDepo = DepoListesi.FirstOrDefault(d => d.DepoKodu == selectedDepoKodu.ToString());
                            if (selectedDepo != null)
                            {
                                DepoPicker.SelectedItem = selectedDepo;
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
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", "Depolar yüklenirken hata oluştu: " + ex.Message, "Tamam");
        }
    }

    /// <summary>
    /// Does the same as the source loader, but for the target depot endpoint, HedefDepoListesi and
    /// HedefDepoPicker.
    /// </summary>
    private async Task LoadHedefDepolarAsync()
    {
        try
        {
            var haandler = new HttpClientHandler();
            using (HttpClient client = new HttpClient(haandler))
            {
                client.Timeout = TimeSpan.FromSeconds(15);
                var requestUrl = $"{_apiUrl}/api/Depo/GetDepolarHedef?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}";
                var response = await client.GetAsync(requestUrl);

                if (response.IsSuccessStatusCode)
                {
                    var json = await response.Content.ReadAsStringAsync();
                    var depolar = System.Text.Json.JsonSerializer.Deserialize<List<DepoModel>>(json);
                    if (HedefDepoListesi == null)
                    {
                        HedefDepoListesi = new ObservableCollection<DepoModel>();
                    }
                    HedefDepoListesi.Clear();
                    // DepoId'yi kontrol et ve string'e dönüştür
                    foreach (var depo in depolar)
                    {

                        // Uses the same normalization as the source list: the code is turned into
                        // an integer string, or "0" when it is not numeric.
                        if (int.TryParse(depo.DepoKodu.ToString(), out int depoIdInt))
                        {
                            depo.DepoKodu = depoIdInt.ToString();
                        }
                        else
                        {
                            depo.DepoKodu = "0";
                        }
                        depo.DepoAdi = depo.DepoAdi.ToString();
                        HedefDepoListesi.Add(depo);
                    }
                    if (HedefDepoPicker != null && HedefDepoListesi.Count == 1)
                    {
                        // The target preselection reads the same "PlasiyerCikisDepo" preference
                        // key as the source list.
                        if(int.TryParse(Preferences.Default.Get("PlasiyerCikisDepo", "0"), out int selectedDepoKodu))
                        {
                            var selectedDepo = HedefDepoListesi.FirstOrDefault(d => d.DepoKodu == selectedDepoKodu.ToString());
                            if (selectedDepo != null)
                            {
                                HedefDepoPicker.SelectedItem = selectedDepo;
                                HedefDepoPicker.IsEnabled = false;
                            }
                        }
                        
                    }
                    else if (HedefDepoPicker != null && HedefDepoListesi.Count > 1)
                    {
                        if(int.TryParse(Preferences.Default.Get("PlasiyerCikisDepo", "0"), out int selectedDepoKodu))
                        {
                            var selectedDepo = HedefDepoListesi.FirstOrDefault(d => d.DepoKodu == selectedDepoKodu.ToString());
                            if (selectedDepo != null)
                            {
                                HedefDepoPicker.SelectedItem = selectedDepo;
                                HedefDepoPicker.IsEnabled = true;
                            }
                        }
                        
                    }
                }
                else
                {
                    await DisplayAlert("Hata", "Hedef Depolar yüklenemedi", "Tamam");
                }
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", "Hedef Depolar yüklenirken hata oluştu: " + ex.Message, "Tamam");
        }
    }

    /// <summary>
    /// Copies a transfer row, taken from the button's CommandParameter, back into the entry
    /// controls for viewing or editing.
    /// </summary>
    private async void OnDetayClicked(object sender, EventArgs e)
    {
        var button = sender as Button;
        if (button != null)
        {
            var item = button.CommandParameter as DepoTransferDetayModel;
            if (item != null)
            {
                // Rows with a non-empty KosulKodu are blocked unless the "KampanyaMudahale"
                // preference is true. The bool is converted to text and parsed back, which leaves
                // its value unchanged.
                var kampanyaMudahale = Preferences.Default.Get("KampanyaMudahale", false);
                if (!bool.Parse(kampanyaMudahale.ToString()))
                    {
                        if(item.KosulKodu != ""){ 
                                await DisplayAlert("Hata", "Kampanyaya uygulamış satıra detaydan inceleyebilirsiniz.", "Tamam"); 
                                return; 
                            }
                    }
                StokKoduLabel.Text = item.StokKodu;
                StokAdiLabel.Text = item.StokAdi;
                // The "N2" format is culture dependent. For example, 1234.5 shows as "1,234.50"
                // under en-US, and a null quantity shows as "0".
                MiktarEntry.Text = item.Miktar?.ToString("N2") ?? "0";
                await LoadStokBirimleri(item.StokKodu);
                // Runs after the unit list load has been awaited. If ItemsSource is null or holds
                // no unit with the row's code, the current selection is kept.
                BirimKoduPicker.SelectedItem = BirimKoduPicker.ItemsSource?.Cast<BirimModel>().FirstOrDefault(b => b.BirimKodu == item.BirimKodu) ?? BirimKoduPicker.SelectedItem;
                FiyatLabel.Text = item.Fiyat?.ToString("N2") ?? "0";
                KdvEntry.Text = item.KdvOrani?.ToString("N0") ?? "0";
                AciklamaEntry.Text = item.Aciklama;
             }
        }
    }

    /// <summary>
    /// Deletes one transfer row on the server and, only after a successful reply, removes it from
    /// EklenenSatirlar and recalculates the totals. This order keeps the local list in line with
    /// the server.
    /// </summary>
    private async void OnSilClicked(object sender, EventArgs e)
    {
        // Permission is checked first, then the print count, then the campaign rule, and the user
        // is asked for confirmation only after all three pass.
        var depoTransferIptal = Preferences.Default.Get("DepoTransferIptal", false);
        if (!bool.Parse(depoTransferIptal.ToString()))
        { 
        await DisplayAlert("Hata", "DepoTransfer İptal Yetkiniz bulunmamaktadır. Yöneticiniz ile görüşünüz.", "Tamam"); 
        return; 
        }
        // Any print count above zero blocks row deletion. This alert goes through the
        // application's main page instead of this page.
        if(YazdirmaSayisi > 0){
        await Application.Current.MainPage.DisplayAlert("Hata","Yazdırılmış Evraktan satir silinemez. Yöneticiniz ile görüşünüz.", "Tamam");
        return;
            }
        var button = sender as Button;
        if (button != null)
        {
            if (button.CommandParameter is DepoTransferDetayModel DepoTransferDetay)
            {
                var kampanyaMudahale = Preferences.Default.Get("KampanyaMudahale", false);
                if (!bool.Parse(kampanyaMudahale.ToString()))
                {
                    if (DepoTransferDetay.KosulKodu != "")
                        { 
                                await DisplayAlert("Hata", "Kampanyaya Müdahale Yetkiniz bulunmamaktadır. Yöneticiniz ile görüşünüz.", "Tamam"); 
                                return; 
                        }
                }
                if (await DisplayAlert("Onay", "Bu DepoTransferi silmek istediğinize emin misiniz?", "Evet", "Hayır"))
                {
                    var requestUrl = _apiUrl + "/api/DepoTransfer/DeleteEvrakDetay";
                    var parameters = new Dictionary<string, string>
                        {
                            { "id", DepoTransferDetay.ID.ToString() },
                            { "kullaniciAdi", _kullaniciAdi },
                            { "lisansNumarasi", _lisansNumarasi },
                            { "sirketAdi", _sirketAdi }
                        };
                    // Joins the parameters as key=value pairs. For example, ID 5 gives
                    // "?id=5&kullaniciAdi=...&lisansNumarasi=...&sirketAdi=...".
                    var queryString = "?" + string.Join("&", parameters.Select(p => $"{p.Key}={p.Value}"));
                    var fullUrl = $"{requestUrl}{queryString}";
                    try
                    {
                        var handler = new HttpClientHandler();
                        using (HttpClient client = new HttpClient(handler))
                        {
                            client.Timeout = TimeSpan.FromSeconds(15);
                            var response = await client.DeleteAsync(fullUrl);
                            if (response.IsSuccessStatusCode)
                            {
                                await DisplayAlert("Başarılı", "DepoTransfer başarıyla silindi.", "Tamam");
                                EklenenSatirlar.Remove(DepoTransferDetay);
                                await LoadToplamlarAsync();
                            }
                            else
                            {
                                // On failure the server's response body is shown to the user and
                                // the local row is left in place.
                                var errorContent = await response.Content.ReadAsStringAsync();
                                await DisplayAlert("Hata", "DepoTransfer silinemedi: " + errorContent, "Tamam");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        await DisplayAlert("Hata", "Bir hata oluştu: " + ex.Message, "Tamam");
                    }
                }
            }
        }
    }

    /// <summary>
    /// For a new document, each change of the series to a non-blank value loads the next sequence
    /// number. Existing documents and blank text are ignored.
    /// </summary>
    private async void EvrakSeriEntry_TextChanged(object sender, TextChangedEventArgs e)
    {
        if (!string.IsNullOrWhiteSpace(e.NewTextValue))
        {
            if (YeniEvrakmi)
            {
                await LoadEvrakSiraNo();
            }
        }

    }

    /// <summary>
    /// Reloads the document on every change of the sequence text, including each keystroke and
    /// changes to empty text.
    /// </summary>
    private async void EvrakSiraEntry_TextChanged(object sender, TextChangedEventArgs e)
    {
        await EvrakYukle();
    }

    private void DepoPicker_SelectedIndexChanged(object sender, EventArgs e)
    {
        if (DepoPicker.SelectedItem is DepoModel selectedDepo)
        {
            string selectedDepoKodu = selectedDepo.DepoKodu;
            // int.Parse succeeds for items from the loaders because their codes were normalized to
            // integer strings.
            secilenDepoNo = int.Parse(selectedDepoKodu);
        }
    }

    private void HedefDepoPicker_SelectedIndexChanged(object sender, EventArgs e)
    {
        if (HedefDepoPicker.SelectedItem is DepoModel selectedHedefDepo)
        {
            string selectedHedefDepoKodu = selectedHedefDepo.DepoKodu;
            secilenHedefDepoNo = int.Parse(selectedHedefDepoKodu);
        }
    }

    /// <summary>
    /// Returning true consumes the hardware back press. The page is popped only from the dispatched
    /// callback, after the user confirms. The dialog runs through Dispatcher because this override
    /// is synchronous and cannot await the alert.
    /// </summary>
    protected override bool OnBackButtonPressed()
    {
        
        {
            // A saved document is simply left on exit. An unsaved one is deleted on the server
            // when the user confirms leaving.
            if (Kaydedildimi)
            {
                Dispatcher.Dispatch(async () =>
                {
                    var exit = await DisplayAlert("Uyarı", "Evrak kaydedildi. Çıkmak istediğinize emin misiniz?", "Evet", "Hayır");
                    if (exit)
                    {
                        await Application.Current.MainPage.Navigation.PopAsync();
                    }
                });
            }
            else{
                Dispatcher.Dispatch(async () =>
                {
                    var exit = await DisplayAlert("Uyarı", "Evrak kaydedilmedi. KAydedilmediği için silinecektir. Çıkmak istediğinize emin misiniz?", "Evet", "Hayır");
                    if (exit)
                    {
                        // An unsaved document is deleted on the server before the page is popped.
                        // If the sequence entry is empty or not numeric, no deletion is attempted
                        // and the page still closes. DeleteEvrak can also return early without
                        // deleting when permission is missing or the document was printed, and the
                        // page still closes.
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
    }

    /// <summary>
    /// Saving only sets Kaydedildimi and shows a message, and it needs at least one added row. The
    /// flag is what keeps OnBackButtonPressed from deleting the document on exit.
    /// </summary>
    private async void OnKaydetButtonClicked(object sender, EventArgs e)
    {
        if (EklenenSatirlar.Count == 0)
        {
            await DisplayAlert("Uyarı", "Henüz ürün eklenmediği için Kaydedilemez!", "Tamam");
            return;
        }
        else
        {
            Kaydedildimi = true;
            await DisplayAlert("Bilgi", "Evrak başarıyla kaydedildi.", "Tamam");
        }
    }

    /// <summary>
    /// Deletes the whole document, identified by series, sequence, and buy/sell, document and
    /// normal/return types. It uses the same permission and print-count rules as row deletion. On
    /// success it shows nothing. Failures show the server's response body or the exception message.
    /// </summary>
    private async Task DeleteEvrak(string evrakSeri, long evrakSira, string alisSatisTipi, string evrakTipi, string normalIade)
    {
        var depoTransferIptal = Preferences.Default.Get("DepoTransferIptal", false);
        if (!bool.Parse(depoTransferIptal.ToString()))
        {
            await Application.Current.MainPage.DisplayAlert("Hata", "DepoTransfer İptal Yetkiniz bulunmamaktadır. Yöneticiniz ile görüşünüz.", "Tamam");
            return;
        }
        // A printed document is never sent for deletion. The method returns without an error
        // reaching the caller, so the back-button flow still closes the page.
        if(YazdirmaSayisi > 0)
        {
            await Application.Current.MainPage.DisplayAlert("Hata", "Yazdırılmış Evrak Silinemez. Yöneticiniz ile görüşünüz.", "Tamam");
            return;

        }
        var requestUrl =
            $"{_apiUrl}/api/DepoTransfer/DeleteEvrak?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&evrakSeri={evrakSeri}&evrakSira={evrakSira}&alisSatisTipi={alisSatisTipi}&evrakTipi={evrakTipi}&normalIade={normalIade}";

        try
        {
            var handler = new HttpClientHandler();
            using (HttpClient client = new HttpClient(handler))
            {
                client.Timeout = TimeSpan.FromSeconds(15);
                // A failed reply is shown to the user and not thrown, so the caller cannot tell
                // success from failure.
                var response = await client.DeleteAsync(requestUrl);
                if (!response.IsSuccessStatusCode)
                {
                    var errorContent = await response.Content.ReadAsStringAsync();
                    await Application.Current.MainPage.DisplayAlert("Hata", "DepoTransfer silinemedi: " + errorContent, "Tamam");
                }
            }
        }
        catch (Exception ex)
        {
            await Application.Current.MainPage.DisplayAlert("Hata", "Bir hata oluştu: " + ex.Message, "Tamam");
        }
    }
}
