/*
 * Fills the line-entry area of a document page from a barcode lookup or from one of three stock
 * picker pages, fetches prices and discount rates from a REST API, saves a line, deletes lines and
 * reloads the document totals. Most calls build a fresh HttpClient with a 15 second timeout and
 * add the user name, licence number and company name fields to the query string; the save call
 * uses the shared _client instead. LoadToplamlarAsync writes the print count, the transferred and
 * cancelled flags and a header snapshot; KaydetIrsaliye and OnSilClicked read some of these before
 * they act. A successful save reloads the lines, then the totals, then the header lock state, and
 * clears the entry fields last. Permission switches are read from Preferences when each action
 * starts, and the isSearching and _eklemeYapiliyor flags stop a second barcode search or save from
 * starting while one is still awaiting.
 */
using MideTra.Models;
using System.Collections.ObjectModel;
using System.Data.Common;
using System.Globalization;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

using Microsoft.Maui.Storage;
using MideTra.Services;
using Newtonsoft.Json;


namespace MideTra.Pages;

public partial class IrsaliyePage : TabbedPage
{
    /// <summary>
    /// Posts the customer fields together with the selected stock to the discount check endpoint
    /// and writes the four returned rates into the discount entries. A non-success status leaves
    /// the entries as they were and shows no message. Only an exception reaches the alert below,
    /// such as a network failure, a timeout or a body that is not a flat object of numbers.
    /// </summary>
    private async Task LoadIskontoBilgileri(SearchStokModel secilenStok)
    {
        try
        {
            var handler = new HttpClientHandler();

            using (var client = new HttpClient(handler))
            {
                client.Timeout = TimeSpan.FromSeconds(15);
                // The relative path built below is resolved against this base address, so the
                // endpoint is reached under _apiUrl.
                client.BaseAddress = new Uri(_apiUrl);

                // The anonymous object's member names become the JSON keys: "MusteriDetayModel"
                // and, taken from the variable name, "secilenStok". Il and Ilce both carry
                // _ilIlce, and Unvan and Unvan2 both carry _unvan. IskontoKodu comes from the
                // stock, not from the customer.
                var iskontoKontrolDatas = new
                {
                    MusteriDetayModel = new MusteriDetayModel
                    {
                        MusteriKodu = _musteriKodu,
                        Il = _ilIlce,
                        Ilce = _ilIlce,
                        Adres = _adres,
                        Unvan = _unvan,
                        Unvan2 = _unvan,
                        IskontoKodu = secilenStok.IskontoKodu
                    },
                    secilenStok
                };

                // A null naming policy keeps the C# property names exactly as declared.
                // WhenWritingNull leaves null properties out of the body instead of sending them
                // as null.
                var jsonOptions = new JsonSerializerOptions
                {
                    PropertyNamingPolicy = null,
                    DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
                };
                var content = new StringContent(System.Text.Json.JsonSerializer.Serialize(iskontoKontrolDatas, jsonOptions), Encoding.UTF8, "application/json");
                // Each credential is escaped, and a null one is sent as an empty value rather than
                // the text "null". For example, a company name "A&B" becomes sirketAdi=A%26B, so
                // the ampersand does not start a new parameter.
                string url = $"api/IskontoKontrol/Kontrol" + $"?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}" + $"&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}" + $"&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}";
                var response1 = await client.PostAsync(url, content);

                if (response1.IsSuccessStatusCode)
                {
                    var result = await response1.Content.ReadAsStringAsync();

                    // The body must be a flat JSON object whose values are all numbers, such as
                    // {"ISKONTO1":5,"ISKONTO2":2.5}. A string or nested value makes
                    // deserialization throw, and control lands in the catch block.
                    var iskontoSonuc = System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, double>>(result);
                    // Keys are matched case-sensitively, and a missing key shows "0". "N2" uses
                    // the current culture, so 2.5 shows as "2.50" under the invariant culture and
                    // as "2,50" under Turkish.
                    Iskonto1.Text = iskontoSonuc.ContainsKey("ISKONTO1") ? iskontoSonuc["ISKONTO1"].ToString("N2") : "0";
                    Iskonto2.Text = iskontoSonuc.ContainsKey("ISKONTO2") ? iskontoSonuc["ISKONTO2"].ToString("N2") : "0";
                    Iskonto3.Text = iskontoSonuc.ContainsKey("ISKONTO3") ? iskontoSonuc["ISKONTO3"].ToString("N2") : "0";
                    Iskonto4.Text = iskontoSonuc.ContainsKey("ISKONTO4") ? iskontoSonuc["ISKONTO4"].ToString("N2") : "0";

                }
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", "Bir hata oluştu: " + ex.Message, "Tamam");
        }
    }

    /// <summary>
    /// Handles a barcode typed into the search bar or passed on by the camera page. It looks the
    /// stock up, fills the entry fields, asks the server for a price, applies discounts, loads the
    /// units and sets the quantity. As an async void handler it returns to its caller at the first
    /// await, so the isSearching flag is what stops a second trigger from starting another lookup
    /// meanwhile.
    /// </summary>
    private async void OnBarkodSearch(object sender, EventArgs e)
    {
        // While a search is in progress this call does nothing. The flag is cleared on the
        // empty-input return and at the end of the method.
        if (isSearching)
            return;
        isSearching = true;
        // Once set, this makes EkranSatirGirisiTemizle move focus back into the search bar after a
        // save, so the next barcode can be scanned straight away.
        isBarkodOkuyucuKullaniyor = true;
        string barkod = StokAramaBar.Text;

        if (string.IsNullOrWhiteSpace(barkod))
        {
            await DisplayAlert("Hata", "Lütfen bir barkod giriniz.", "Tamam");
            isSearching = false;
            return;
        }

        // A null result stands for no match, a failed status or an exception. GetStokByBarkod has
        // already shown its own alert in each of those cases.
        var selectedStok = await GetStokByBarkod(barkod);

        if (selectedStok != null)
        {
            StokImage.Source = selectedStok.KRESIM;
            StokKoduLabel.Text = selectedStok.STOKKODU;
            StokAdiLabel.Text = selectedStok.STOKADI;
            // The price request reuses the Yetki query prefix and sends the current picker
            // selections as text. A picker with nothing selected contributes an empty value. The
            // trade type is sent as 1 for "SATIS" and 0 for any other value.
            var fiyat = await IrsaliyeGetAsync($"api/Stok/GetPrice?{Yetki}&stokKodu={selectedStok.STOKKODU}&birimKodu={selectedStok.STOKSEVIYESIBIRIMI}&dovizTipi={DovizTipiPicker.SelectedItem}&musteriKodu={_musteriKodu}&ozelKod={OzelKodPicker.SelectedItem}&odemeTipi={OdemeTipiPicker.SelectedItem}&alisSatisTipi={(_alisSatisTipi == "SATIS" ? 1 : 0)}&depoKodu={secilenDepoNo}");
            // The price text is read with the invariant culture, so "12.5" parses to 12.5 and
            // shows as "12.50", or "12,50" on a Turkish device. Anything unparsable, including an
            // empty reply, shows "0".
            FiyatLabel.Text = double.TryParse(fiyat, NumberStyles.Float, CultureInfo.InvariantCulture, out double f) ? f.ToString("N2") : "0";
            KdvEntry.Text = selectedStok.SATISKDV.ToString();
            StokAciklamaLabel.Text = selectedStok.ACIKLAMA;
            StokAnaBirimi.Text = selectedStok.STOKSEVIYESIBIRIMI;

            // A customer with a positive first rate overrides the stock's own rates: the
            // customer's three rates fill the first three entries and the fourth is forced to "0".
            // Otherwise all four rates come from the stock record. Here the values use plain
            // ToString(), not "N2" as in the picker paths.
            if (_musteriDetay.IskontoOrani > 0)
            {
                Iskonto1.Text = _musteriDetay.IskontoOrani.ToString();
                Iskonto2.Text = _musteriDetay.IskontoOrani2.ToString();
                Iskonto3.Text = _musteriDetay.IskontoOrani3.ToString();
                Iskonto4.Text = "0";
            }
            else
            {
                Iskonto1.Text = selectedStok.ISKONTO1.ToString();
                Iskonto2.Text = selectedStok.ISKONTO2.ToString();
                Iskonto3.Text = selectedStok.ISKONTO3.ToString();
                Iskonto4.Text = selectedStok.ISKONTO4.ToString();
            }


            // This is awaited, so the unit list is loaded before the method goes on to set the
            // quantity and clear isSearching.
            await LoadStokBirimleri(selectedStok.STOKKODU);

            // A 13-character barcode starting with '2' carries a quantity in its last six
            // characters, scaled by 10000. For example, "2123456012500" gives Substring(7, 6) =
            // "012500", and 12500 / 10000 = 1.25.
            if (barkod.StartsWith('2') && barkod.Length == 13)
            {
                try
                {

                    var miktarStr1 = barkod.Substring(7, 6);
                    // Parsing with the invariant culture makes the result independent of device
                    // settings. A non-digit character throws FormatException and falls to the
                    // catch blocks below.
                    double miktar1 = double.Parse(miktarStr1, CultureInfo.InvariantCulture) / 10000.0;
                    // The value is formatted with the device culture, the same culture that reads
                    // the entry back, e.g. "1,25" on a Turkish device.
                    MiktarEntry.Text = miktar1.ToString();

                }
                catch (FormatException ex)
                {
                    // Each failure is written only to the console, and the quantity falls back to
                    // "1", so the scan still fills a usable line.
                    Console.WriteLine("Barkod formatında hata: " + ex.Message);
                    MiktarEntry.Text = "1";
                }
                catch (ArgumentOutOfRangeException ex)
                {
                    Console.WriteLine("Barkod uzunluğu beklenen aralıkta değil: " + ex.Message);
                    MiktarEntry.Text = "1";
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Bilinmeyen hata: " + ex.Message);
                    MiktarEntry.Text = "1";
                }
            }
            else
            {
                // Any other barcode gets a default quantity of one.
                MiktarEntry.Text = "1";
            }
        }
        else
        {
            await DisplayAlert("Hata", "Barkod ile ürün bulunamadı.", "Tamam");
        }

        // The flag is cleared only after every await above has finished, so a new scan waits until
        // the price and units have loaded.
        isSearching = false;
    }

    /// <summary>
    /// Looks a stock up by barcode and returns the first match, with its blank text fields turned
    /// into "" so callers can assign them to labels and query strings without null checks. It shows
    /// an alert and returns null when the list is empty or missing, when the status is not
    /// successful, and when any exception occurs.
    /// </summary>
    private async Task<SearchStokModelBarkod> GetStokByBarkod(string barkod)
    {
        try
        {
            var handler = new HttpClientHandler();

            using (var client = new HttpClient(handler))
            {
                client.Timeout = TimeSpan.FromSeconds(15);
                string url = $"{_apiUrl}/api/Stok/GetStokByBarkod?" +
                     $"kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&" +
                     $"lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&" +
                     $"sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&" +
                     $"barkod={barkod}";

                var response = await client.GetAsync(url);

                if (response.IsSuccessStatusCode)
                {
                    var result = await response.Content.ReadAsStringAsync();
                    // The endpoint answers with a JSON array. An empty array and a literal null
                    // body both take the "not found" branch.
                    var stokller = JsonConvert.DeserializeObject<List<SearchStokModelBarkod>>(result);

                    if (stokller != null && stokller.Count > 0)
                    {
                        // When several stocks share the barcode, only the first one in the
                        // server's order is used.
                        var ilkStok = stokller.First();
                        // Blank means null, empty or whitespace only, so a value of "  " also
                        // becomes "".
                        ilkStok.KRESIM = string.IsNullOrWhiteSpace(ilkStok.KRESIM) ? "" : ilkStok.KRESIM;
                        ilkStok.STOKKODU = string.IsNullOrWhiteSpace(ilkStok.STOKKODU) ? "" : ilkStok.STOKKODU;
                        ilkStok.STOKADI = string.IsNullOrWhiteSpace(ilkStok.STOKADI) ? "" : ilkStok.STOKADI;
                        ilkStok.ACIKLAMA = string.IsNullOrWhiteSpace(ilkStok.ACIKLAMA) ? "" : ilkStok.ACIKLAMA;
                        ilkStok.STOKSEVIYESIBIRIMI = string.IsNullOrWhiteSpace(ilkStok.STOKSEVIYESIBIRIMI) ? "" : ilkStok.STOKSEVIYESIBIRIMI;
                        ilkStok.OZELKOD1 = string.IsNullOrWhiteSpace(ilkStok.OZELKOD1) ? "" : ilkStok.OZELKOD1;
                        ilkStok.OZELKOD2 = string.IsNullOrWhiteSpace(ilkStok.OZELKOD2) ? "" : ilkStok.OZELKOD2;
                        ilkStok.OZELKOD3 = string.IsNullOrWhiteSpace(ilkStok.OZELKOD3) ? "" : ilkStok.OZELKOD3;
                        ilkStok.OZELKOD4 = string.IsNullOrWhiteSpace(ilkStok.OZELKOD4) ? "" : ilkStok.OZELKOD4;
                        ilkStok.OZELKOD5 = string.IsNullOrWhiteSpace(ilkStok.OZELKOD5) ? "" : ilkStok.OZELKOD5;
                        ilkStok.OZELKOD6 = string.IsNullOrWhiteSpace(ilkStok.OZELKOD6) ? "" : ilkStok.OZELKOD6;
                        ilkStok.OZELKOD7 = string.IsNullOrWhiteSpace(ilkStok.OZELKOD7) ? "" : ilkStok.OZELKOD7;
                        ilkStok.OZELKOD8 = string.IsNullOrWhiteSpace(ilkStok.OZELKOD8) ? "" : ilkStok.OZELKOD8;
                        ilkStok.OZELKOD9 = string.IsNullOrWhiteSpace(ilkStok.OZELKOD9) ? "" : ilkStok.OZELKOD9;
                        ilkStok.OZELKOD10 = string.IsNullOrWhiteSpace(ilkStok.OZELKOD10) ? "" : ilkStok.OZELKOD10;
                        ilkStok.KAYITEDEN = string.IsNullOrWhiteSpace(ilkStok.KAYITEDEN) ? "" : ilkStok.KAYITEDEN;
                        // The updater field is handled apart from the others: a blank string
                        // becomes null rather than "", and a value that is not a string is left as
                        // it is.
                        if (ilkStok.GUNCELLEYEN is string guncelleyen && string.IsNullOrWhiteSpace(guncelleyen))
                        {
                            ilkStok.GUNCELLEYEN = null;
                        }
                        ilkStok.KAYITZAMANI = ilkStok.KAYITZAMANI;
                        // A missing update time and DateTime.MinValue are both stored as null, so
                        // either case reads as no update time.
                        if (ilkStok.GUNCELLEMEZAMANI == null || ilkStok.GUNCELLEMEZAMANI == DateTime.MinValue)
                        {
                            ilkStok.GUNCELLEMEZAMANI = null;
                        }


                        ilkStok.BIRIMADI = string.IsNullOrWhiteSpace(ilkStok.BIRIMADI) ? "" : ilkStok.BIRIMADI;
                        ilkStok.BIRIMKODU = string.IsNullOrWhiteSpace(ilkStok.BIRIMKODU) ? "" : ilkStok.BIRIMKODU;
                        ilkStok.ISKONTOKODU = string.IsNullOrWhiteSpace(ilkStok.ISKONTOKODU) ? "" : ilkStok.ISKONTOKODU;
                        return ilkStok;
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
    /// Expects a single object instead of an array and writes its fields onto the entry controls
    /// directly. It shows price "0" and an empty description, then loads units and discounts.
    /// Unlike GetStokByBarkod, it returns nothing and does the UI work itself.
    /// </summary>
    private async Task GetStokByBarkod_old(string barkod)
    {
        try
        {
            var handler = new HttpClientHandler();

            using (var client = new HttpClient(handler))
            {
                client.Timeout = TimeSpan.FromSeconds(15);
                string url = $"{_apiUrl}/api/Stok/GetStokByBarkod?" +
                     $"kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&" +
                     $"lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&" +
                     $"sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&" +
                     $"barkod={barkod}";

                var response = await client.GetAsync(url);

                if (response.IsSuccessStatusCode)
                {
                    var result = await response.Content.ReadAsStringAsync();
                    var secilenStok = JsonConvert.DeserializeObject<SearchStokModel>(result);

                    if (secilenStok != null)
                    {
                        StokImage.Source = secilenStok.StokResmi;
                        StokKoduLabel.Text = secilenStok.StokKodu;
                        StokAdiLabel.Text = secilenStok.StokAdi;
                        FiyatLabel.Text = "0";
                        KdvEntry.Text = secilenStok.KdvOrani.ToString();
                        StokAciklamaLabel.Text = "";
                        await LoadStokBirimleri(secilenStok.StokKodu);

                        // A positive customer rate wins here as well. Otherwise the discount
                        // endpoint is asked, through LoadIskontoBilgileri, with this stock.
                        if (_musteriDetay.IskontoOrani > 0)
                        {
                            Iskonto1.Text = _musteriDetay.IskontoOrani.ToString("N2");
                            Iskonto2.Text = _musteriDetay.IskontoOrani2.ToString("N2");
                            Iskonto3.Text = _musteriDetay.IskontoOrani3.ToString("N2");
                            Iskonto4.Text = "0";
                        }
                        else
                        {
                            await LoadIskontoBilgileri(secilenStok);
                        }


                        MiktarEntry.Text = "1";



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
        catch (Exception ex)
        {
            await DisplayAlert("Hata", "Bir hata oluştu: " + ex.Message, "Tamam");
        }
    }


    /// <summary>
    /// Opens the camera reader page and passes each barcode it reports through OnBarkodSearch, so
    /// camera scans use the same isSearching guard and lookup as typed ones. The handler is
    /// attached before the page is pushed, and every click creates a new page with its own
    /// subscription.
    /// </summary>
    private async void OnBarkodCameraClicked(object sender, EventArgs e)
    {
        // Barkod okuyucu sayfasını oluştur ve göster
        var barkodOkumaPage = new BarkodOkumaPage();
        barkodOkumaPage.BarkodOkundu += (barkod) =>
        {
            StokAramaBar.Text = barkod; // Okunan barkodu ilgili alana yaz
            // This call is not awaited. Being async void, OnBarkodSearch runs until its first
            // await and then returns here.
            OnBarkodSearch(this, EventArgs.Empty); // Barkod ile ilgili işlemi başlat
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
    /// Loads the warehouse list into DepoListesi and preselects the warehouse stored under the
    /// PlasiyerCikisDepo preference. With exactly one warehouse, a matching selection also disables
    /// the picker; with more than one, the picker stays enabled. With none, or when no code
    /// matches, the selection is left unchanged.
    /// </summary>
    private async Task LoadDepolarAsync()
    {
        try
        {
            var handler = new HttpClientHandler();

            using (var client = new HttpClient(handler))
            {
                client.Timeout = TimeSpan.FromSeconds(15);
                // 🔹 GET isteğine parametreleri ekliyoruz
                string url = $"{_apiUrl}/api/Depo/GetDepolarKaynak" +
                             $"?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}" +
                             $"&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}" +
                             $"&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}";

                var response = await client.GetAsync(url);
                if (response.IsSuccessStatusCode)
                {
                    var result = await response.Content.ReadAsStringAsync();
                    // System.Text.Json with default options is used here, so JSON property names
                    // must match the model's property names exactly, including case.
                    var depolar = System.Text.Json.JsonSerializer.Deserialize<List<DepoModel>>(result);

                    // ObservableCollection'ı başlat veya temizle
                    if (DepoListesi == null)
                        DepoListesi = new ObservableCollection<DepoModel>();
                    // Clearing the existing collection instead of replacing it keeps any binding
                    // on the same instance, which then sees the new items as they are added.
                    DepoListesi.Clear();

                    // Depoları ObservableCollection'a ekle
                    foreach (var depo in depolar)
                    {
                        // Codes are normalized through int so they compare with the preference in
                        // the same form: "05" becomes "5", and a non-numeric code such as "A1"
                        // becomes "0". DepoPicker_SelectedIndexChanged relies on this when it
                        // calls int.Parse.
                        depo.DepoKodu = int.TryParse(depo.DepoKodu.ToString(), out var depoKodu) ? depoKodu.ToString() : "0";
                        depo.DepoAdi = depo.DepoAdi.ToString();
                        DepoListesi.Add(depo);
                    }

                    if (DepoPicker != null && DepoListesi.Count == 1)
                    {
                        // The preference is stored as text with "0" as the default. It is parsed
                        // and turned back into a string, so "007" matches the normalized code "7".
                        var PlasiyerCikisDepo = Preferences.Default.Get("PlasiyerCikisDepo", "0");

                        if (int.TryParse(PlasiyerCikisDepo, out int selectedDepoKodu))
                        {
                            var selectedDepo1 = DepoListesi.FirstOrDefault(d => d.DepoKodu == selectedDepoKodu.ToString());

                            if (selectedDepo1 != null)
                            {
                                DepoPicker.SelectedItem = selectedDepo1;
                                // A single warehouse is fixed for the user: once it is selected,
                                // the picker is disabled.
                                DepoPicker.IsEnabled = false;
                            }
                        }
                    }
                    else if (DepoPicker != null && DepoListesi.Count > 1)
                    {
                        var PlasiyerCikisDepo = Preferences.Default.Get("PlasiyerCikisDepo", "0");

                        if (int.TryParse(PlasiyerCikisDepo, out int selectedDepoKodu))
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
    /// Copies the tapped row's values back into the entry fields so the line can be edited, then
    /// loads the row's units. The row model comes from the button's CommandParameter. A sender that
    /// is not a Button, or a parameter of another type, makes the method do nothing.
    /// </summary>
    private async void OnDetayClicked(object sender, EventArgs e)
    {
        var button = sender as Button;
        if (button != null)
        {
            var selectedDetay = button.CommandParameter as IrsaliyeDetayModel;
            if (selectedDetay != null)
            {


                // Preferences returns the stored bool, or false when the key was never set, and
                // bool.Parse of its text gives back that same value.
                var KampanyaMudahaleYetki = Preferences.Default.Get("KampanyaMudahale", false);
                // A row counts as campaign-bound whenever KosulKodu is anything other than "",
                // which includes null. Such rows can only be opened with the KampanyaMudahale
                // permission.
                if (bool.Parse(KampanyaMudahaleYetki.ToString()) == false && selectedDetay.KosulKodu != "")
                {
                    await DisplayAlert("Hata", "Kampanyaya uygulamış satıra detaydan inceleyebilirsiniz.", "Tamam");
                    return;
                }

                StokKoduLabel.Text = selectedDetay.StokKodu;
                StokAdiLabel.Text = selectedDetay.StokAdi;
                // The quantity, price and discount rates are shown with two decimals, while the tax
                // rate is rounded to a whole number by "N0".
                MiktarEntry.Text = selectedDetay.Miktar?.ToString("N2") ?? "0";
                FiyatLabel.Text = selectedDetay.Fiyat?.ToString("N2") ?? "0";
                KdvEntry.Text = selectedDetay.KdvOrani?.ToString("N0") ?? "0";
                Iskonto1.Text = selectedDetay.Iskonto1?.ToString("N2") ?? "0";
                Iskonto2.Text = selectedDetay.Iskonto2?.ToString("N2") ?? "0";
                Iskonto3.Text = selectedDetay.Iskonto3?.ToString("N2") ?? "0";
                Iskonto4.Text = selectedDetay.Iskonto4?.ToString("N2") ?? "0";
                AciklamaEntry.Text = selectedDetay.Aciklama;

                // Loading the units is the last step, after all fields are filled.
                await LoadStokBirimleri(selectedDetay.StokKodu);

            }
        }
    }

    /// <summary>
    /// Deletes one document row on the server after four gates: the IrsaliyeIptal permission, no
    /// prints yet, campaign permission for campaign-bound rows, and the user's confirmation. The
    /// row is removed from EklenenSatirlar and the totals are reloaded only after the DELETE
    /// succeeds.
    /// </summary>
    private async void OnSilClicked(object sender, EventArgs e)
    {
        var irsaliyeIptal = Preferences.Default.Get("IrsaliyeIptal", false);
        if (bool.Parse(irsaliyeIptal.ToString()) == false)
        {
            await DisplayAlert("Hata", "Irsaliye İptal Yetkiniz bulunmamaktadır. Yöneticiniz ile görüşünüz.", "Tamam");
            return;
        }

        // YazdirmaSayisi is the print count set by LoadToplamlarAsync, so this gate reflects the
        // last totals load rather than a fresh check on the server.
        if (YazdirmaSayisi > 0)
        {
            await Application.Current.MainPage.DisplayAlert("Hata", "Yazdırılmış Evraktan satir silinemez. Yöneticiniz ile görüşünüz.", "Tamam");
            return;
        }

        var button = sender as Button;
        if (button != null)
        {
            var IrsaliyeDetay = button.CommandParameter as IrsaliyeDetayModel;
            if (IrsaliyeDetay != null)
            {

                var KampanyaMudahaleYetki = Preferences.Default.Get("KampanyaMudahale", false);
                if (bool.Parse(KampanyaMudahaleYetki.ToString()) == false && IrsaliyeDetay.KosulKodu != "")
                {
                    await DisplayAlert("Hata", "Kampanyaya Müdahale Yetkiniz bulunmamaktadır. Yöneticiniz ile görüşünüz.", "Tamam");
                    return;
                }

                // The two-button DisplayAlert returns true only when "Evet" is chosen. Any other
                // outcome leaves everything unchanged.
                if (await DisplayAlert("Onay", "Bu Irsaliyei silmek istediğinize emin misiniz?", "Evet", "Hayır"))
                {
                    string baseUrl = $"{_apiUrl}/api/Irsaliye/DeleteEvrakDetay";
                    var queryParams = new Dictionary<string, string>
            {
                { "id", IrsaliyeDetay.ID.ToString() },
                { "kullaniciAdi", _kullaniciAdi },
                { "lisansNumarasi", _lisansNumarasi },
                { "sirketAdi", _sirketAdi }
            };

                    // The pairs are joined in insertion order as key=value separated by "&", e.g.
                    // "?id=42&kullaniciAdi=...".
                    string url = $"{baseUrl}?{string.Join("&", queryParams.Select(q => $"{q.Key}={q.Value}"))}";
                    try
                    {
                        var handler = new HttpClientHandler();

                        using (var client = new HttpClient(handler))
                        {
                            client.Timeout = TimeSpan.FromSeconds(15);
                            var response = await client.DeleteAsync(url);
                            if (response.IsSuccessStatusCode)
                            {
                                await DisplayAlert("Başarılı", "Irsaliye başarıyla silindi.", "Tamam");
                                // The local list changes only after the server has confirmed the
                                // delete. The totals are reloaded from the server rather than
                                // recomputed on the device.
                                EklenenSatirlar.Remove(IrsaliyeDetay);
                                await LoadToplamlarAsync();
                            }
                            else
                            {
                                // The error body is shown to the user exactly as the server sent
                                // it.
                                var errorMessage = await response.Content.ReadAsStringAsync();
                                await DisplayAlert("Hata", "Irsaliye silinemedi: " + errorMessage, "Tamam");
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
    /// On a new document, every non-blank change of the series text fetches the sequence number, so
    /// each text change sends one request. On an existing document, a series change is ignored
    /// here.
    /// </summary>
    private async void EvrakSeriEntry_TextChanged(object sender, TextChangedEventArgs e)
    {
        if (!string.IsNullOrWhiteSpace(e.NewTextValue) && YeniEvrakmi)
        {
            await LoadEvrakSiraNo();
        }
    }

    /// <summary>
    /// Every change of the sequence text reloads the document, including changes made by code
    /// rather than by typing.
    /// </summary>
    private async void EvrakSiraEntry_TextChanged(object sender, TextChangedEventArgs e)
    {

        await EvrakYukle();

    }

    /// <summary>
    /// Keeps secilenDepoNo in step with the picker; the price request and the stock picker pages
    /// take the warehouse from that field. int.Parse succeeds for items built by LoadDepolarAsync,
    /// because their codes are normalized to integers.
    /// </summary>
    private void DepoPicker_SelectedIndexChanged(object sender, EventArgs e)
    {
        var selectedDepo = DepoPicker.SelectedItem as DepoModel;
        if (selectedDepo != null)
        {
            string depoKodu = selectedDepo.DepoKodu;
            secilenDepoNo = int.Parse(depoKodu);
        }
    }

        /// <summary>
        /// Fetches a subtotal for the document identified by series, sequence, type and document
        /// type, filtered by campaign, customer and stock codes. It returns 0 when the request
        /// fails or the reply holds no usable number.
        /// </summary>
        private async Task<double> GetEvraktakiAraToplamIrsaliyeAsync(
            string evrakSeri,
            string evrakSira,
            string tipi,
            string evrakTipi,
            string kampanyaKodu,
            string musteriKodu,
            string stokKodu)
        {
            try
            {
                var handler = new HttpClientHandler();
                
                using var client = new HttpClient(handler);
                client.Timeout = TimeSpan.FromSeconds(15);
                
                string requestUrl = $"{_apiUrl}/api/Kampanya/GetEvraktakiAraToplamIrsaliye?" +
                                   $"kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&evrakSeri={evrakSeri}" +
                                   $"&evrakSira={evrakSira}&tipi={tipi}&evrakTipi={evrakTipi}&kampanyaKodu={kampanyaKodu}" +
                                   $"&musteriKodu={musteriKodu}&stokKodu={stokKodu}";
                
                var response = await client.GetAsync(requestUrl);
                
                if (response.IsSuccessStatusCode)
                {
                    var jsonString = await response.Content.ReadAsStringAsync();
                    // With an object value type, System.Text.Json stores each value as a
                    // JsonElement. PropertyNameCaseInsensitive applies to class properties, not to
                    // dictionary keys, so the key must be exactly "araToplam".
                    var jsonDocument = System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, object>>(jsonString, 
                        new System.Text.Json.JsonSerializerOptions { PropertyNameCaseInsensitive = true });
                    
                    if (jsonDocument != null && jsonDocument.TryGetValue("araToplam", out var araToplamObj))
                    {
                        // A JSON number such as {"araToplam": 1250.5} is returned as 1250.5.
                        if (araToplamObj is System.Text.Json.JsonElement jsonElement && 
                            jsonElement.TryGetDouble(out var araToplam))
                        {
                            return araToplam;
                        }
                        else if (araToplamObj is double doubleValue)
                        {
                            return doubleValue;
                        }
                        else if (araToplamObj is string stringValue && 
                                 double.TryParse(stringValue, out var parsedValue))
                        {
                            return parsedValue;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Hata", "Miktar verisi alınırken hata oluştu: " + ex.Message, "Tamam");
            }
            
            // Callers get 0 both for a real zero and for any failure, so the result alone cannot
            // tell the two apart.
            return 0;
        }

        /// <summary>
        /// Saves one entry line to the document. It refuses printed, transferred or cancelled
        /// documents and incomplete input, posts the request with the shared _client, and on
        /// success reloads the lines and totals, relocks the header and clears the entry. The
        /// _eklemeYapiliyor flag and the disabled add button stop a second save while one is in
        /// flight, and finally re-enables both on every path past that point.
        /// </summary>
        private async Task KaydetIrsaliye(IrsaliyeKaydetRequest request)
        {
            // Without the IrsaliyeDegistirme permission, a printed document is refused with this
            // message. With the permission, the next check still refuses it, so no printed
            // document is saved here and the permission only changes which message appears.
            if (!bool.Parse(Preferences.Default.Get("IrsaliyeDegistirme", false).ToString()) && YazdirmaSayisi > 0)
            {
                await DisplayAlert("Hata", "Irsaliye Değiştirme Yetkiniz bulunmamaktadır. Yöneticiniz ile görüşünüz.", "Tamam");
                return;  
            }

            if (YazdirmaSayisi > 0)
            {
                await Application.Current.MainPage.DisplayAlert("Hata", "Yazdırılan evrak değiştirilemez. Yöneticiniz ile görüşünüz.", "Tamam");
                return;
            }

            // The guard comes after the permission checks, so those refusals never touch the flag
            // or the button.
            if (_eklemeYapiliyor) return; // Eğer zaten ekleme işlemi yapılıyorsa çık
            
            _eklemeYapiliyor = true;
            ButtonSatirEkle.IsEnabled = false;

            // The validation returns below sit inside the try, so they still pass through finally,
            // which releases the flag and the button.
            try
            {
                // Zorunlu alanları kontrol et
                if (string.IsNullOrEmpty(request.StokKodu))
                {
                    await DisplayAlert("Hata", "Stok Seçmelisiniz", "Tamam");
                    return;
                }
                // Only an exact zero quantity is rejected here.
                if (request.Miktar == 0)
                {
                    await DisplayAlert("Hata", "Geçerli bir miktar girmelisiniz ve miktar 0 olamaz", "Tamam");
                    return;
                }
                if (string.IsNullOrEmpty(request.BirimKodu))
                {
                    await DisplayAlert("Hata", "Birim Seçmelisiniz", "Tamam");
                    return;
                }
                // Aktarildi and Iptal hold what the last LoadToplamlarAsync read from the server.
                if (Aktarildi)
                {
                    await DisplayAlert("Hata", "Bu Evrak Aktarılmış. İşlem Yapılamaz", "Tamam");
                    return;
                }
                if (Iptal)
                {
                    await DisplayAlert("Hata", "Bu Evrak İptal Edilmiş. İşlem Yapılamaz", "Tamam");
                    return;
                }
                // The shared client's base address is set only while it is still null, because
                // HttpClient does not allow changing it after the first request has been sent.
                if (_client.BaseAddress == null)
                {
                    _client.BaseAddress = new Uri(_apiUrl);
                }

                // Newtonsoft with default settings writes property names as declared and includes
                // null values, unlike the System.Text.Json options used for the discount request.
                var json = JsonConvert.SerializeObject(request);
                var content = new StringContent(json, Encoding.UTF8, "application/json");

                var response = await _client.PostAsync("api/Irsaliye/EvrakKaydet", content);

                if (response.IsSuccessStatusCode)
                {
                    var responseContent = await response.Content.ReadAsStringAsync();
                    // The reply is read dynamically. A missing Message gives the default text, and
                    // a missing KeyFieldValue gives "".
                    var result = JsonConvert.DeserializeObject<dynamic>(responseContent);
                    string message = result?.Message ?? "Irsaliye başarıyla kaydedildi.";
                    string keyFieldValue = result?.KeyFieldValue ?? string.Empty; // Backend'den KeyFieldValue al
                    await DisplayAlert("Başarılı", message, "Tamam");
                    // LoadToplamlarAsync refreshes YazdirmaSayisi, Aktarildi and Iptal, which the
                    // next save and the delete check. The entry is cleared last, after the reloads
                    // have been awaited.
                    await LoadSatirlarAsync();
                    await LoadToplamlarAsync();
                    await EvrakUstBilgiKiilitlemeIslemleri();
                    await EkranSatirGirisiTemizle();

                }
                else
                {
                    var errorContent = await response.Content.ReadAsStringAsync();
                    await DisplayAlert("Hata", "Irsaliye kaydedilemedi: " + errorContent, "Tamam");
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Hata", "Bir hata oluştu: " + ex.Message, "Tamam");
            }
            finally
            {
                _eklemeYapiliyor = false;
                ButtonSatirEkle.IsEnabled = true;
            }

        }


        /// <summary>
        /// Resets the entry fields to empty text, zeros and the placeholder image; the quantity
        /// goes back to "0", not "1". The method contains no await, so it finishes synchronously.
        /// </summary>
        private async Task EkranSatirGirisiTemizle()
        {
            StokAramaBar.Text = "";
            StokImage.Source = "noproductmavi.png";
            StokKoduLabel.Text = string.Empty;
            StokAdiLabel.Text = string.Empty;
            StokAciklamaLabel.Text = string.Empty;
            FiyatLabel.Text = "0";
            KdvEntry.Text = "0";
            Iskonto1.Text = "0";
            Iskonto2.Text = "0";
            Iskonto3.Text = "0";
            Iskonto4.Text = "0";
            MiktarEntry.Text = "0";

            // Focus returns to the search bar only after a barcode search has set
            // isBarkodOkuyucuKullaniyor. This method does not clear the flag.
            if (isBarkodOkuyucuKullaniyor)
            {
                StokAramaBar.Focus();
            }
        }
        
        
        /// <summary>
        /// Reloads the document header from the server: totals, the transferred and cancelled
        /// flags, print count, dates, warehouse, currency, payment type and special code. A null
        /// body or a failed status sets zeros and defaults (today for dates, "0", "TL", "ACIK",
        /// "0"). An exception only shows an alert and leaves the previous values in place.
        /// </summary>
        private async Task LoadToplamlarAsync()
        {
            try
            {
                var handler = new HttpClientHandler();
                using var client = new HttpClient(handler);
                client.Timeout = TimeSpan.FromSeconds(15);

                // The document is identified by the current series, sequence and customer label
                // texts, together with the trade type, document type and return flag fields.
                var response = await client.GetAsync($"{_apiUrl}/api/Irsaliye/GetEvrakMaster?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&evrakSeri={EvrakSeriEntry.Text}&evrakSira={EvrakSiraEntry.Text}&musteriKodu={MusteriKoduLabel.Text}&alisSatisTipi={_alisSatisTipi}&evrakTipi={_evrakTipi}&normalIade={_normalIade}");
                if (response.IsSuccessStatusCode)
                {
                    var jsonString = await response.Content.ReadAsStringAsync();
                    var masterdata = JsonConvert.DeserializeObject<MideTra.Models.IrsaliyeMasterModel>(jsonString);
                    if (masterdata != null)
                    {
                        // Each nullable value falls back to zero, false or a default, so missing
                        // values read as an empty, unprinted document.
                        IskontosuzAraToplam = masterdata.IskontosuzAraToplam ?? 0;
                        AraToplam          = masterdata.AraToplam         ?? 0;
                        // The server's product discount total fills IskontoToplami.
                        IskontoToplami     = masterdata.UrunIskontosuToplami    ?? 0;
                        KDVToplami         = masterdata.KDVTutari         ?? 0;
                        GenelToplam        = masterdata.GenelToplam       ?? 0;
                        Aktarildi          = masterdata.Aktarildi         ?? false;
                        Iptal              = masterdata.Iptal             ?? false;
                        YazdirmaSayisi     = masterdata.YazdirmaSayisi     ?? 0;
        
                        // Ust Bilgi Alanları Model Dondurme
                        EvrakUstBilgiTarihi         = masterdata.Tarih        ?? DateTime.Today;
                        EvrakUstBilgiTeslimTarihi   = masterdata.TeslimTarihi ?? DateTime.Today;
                        EvrakUstBilgiOdemeTarihi    = masterdata.OdemeTarihi  ?? DateTime.Today;

                        EvrakUstBilgiDepoKodu       = masterdata.DepoKodu     ?? "0";
                        EvrakUstBilgiDovizKodu      = masterdata.DovizKodu    ?? "TL";
                        EvrakUstBilgiOdemeTipi      = masterdata.OdemeTipi    ?? "ACIK";
                        EvrakUstBilgiOzelKodu       = masterdata.OzelKod      ?? "0";
                    }
                    else
                    {
                        IskontosuzAraToplam = 0; AraToplam = 0; IskontoToplami = 0; KDVToplami = 0; GenelToplam = 0; Aktarildi = false; Iptal=false; YazdirmaSayisi=0;
                        EvrakUstBilgiTarihi = DateTime.Today;
                        EvrakUstBilgiTeslimTarihi = DateTime.Today;
                        EvrakUstBilgiOdemeTarihi = DateTime.Today;
                        EvrakUstBilgiDepoKodu = "0";
                        EvrakUstBilgiDovizKodu = "TL";
                        EvrakUstBilgiOdemeTipi = "ACIK";
                        EvrakUstBilgiOzelKodu = "0";
                    }
                }
                else
                { 
                    IskontosuzAraToplam = 0; AraToplam = 0; IskontoToplami = 0; KDVToplami = 0; GenelToplam = 0; Aktarildi = false; Iptal=false; YazdirmaSayisi=0;
                    EvrakUstBilgiTarihi = DateTime.Today;
                    EvrakUstBilgiTeslimTarihi = DateTime.Today;
                    EvrakUstBilgiOdemeTarihi = DateTime.Today;
                    EvrakUstBilgiDepoKodu = "0";
                    EvrakUstBilgiDovizKodu = "TL";
                    EvrakUstBilgiOdemeTipi = "ACIK";
                    EvrakUstBilgiOzelKodu = "0";
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Hata", "Bir hata oluştu: " + ex.Message, "Tamam");
            }
        }

        /// <summary>
        /// The alert task is not awaited, so the method returns before the user closes the alert.
        /// </summary>
        private async void ShowSatirDetay()
        {
            DisplayAlert("Detay", "Satır detayına gidecek.", "Tamam");
        }
        
        /// <summary>
        /// Reloads the lines, then the totals, then the header lock state, in that order.
        /// </summary>
        private async void SilSatir(MideTra.Models.StokSatirModel satir)
        {
            await LoadSatirlarAsync();
            await LoadToplamlarAsync();
            await EvrakUstBilgiKiilitlemeIslemleri();
        }
        //Stok Nesneleri 
        private async void OnStokSecClicked(object sender, EventArgs e)
        {
            // The AndroidStokMenu preference picks which picker page opens. "STOK" is the default,
            // and any unrecognized value opens the same page as "STOK".
            string MenuTuru = Preferences.Default.Get("AndroidStokMenu", "STOK");

            if (MenuTuru == "STOK")
            {
                StokSecKategorisizPageAc();
            }
            else if (MenuTuru == "KATEGORI")
            {
                StokSecKategoriliPageAc();
            }
            else if (MenuTuru == "MIKTAR")
            {
                StokSecMiktarliPageAc();
            }
            else
            {
                StokSecKategorisizPageAc();
            }

        }
        /// <summary>
        /// Opens StokSecMiktarliPage with the current pricing context. When a stock is chosen
        /// there, it fills the entry fields, loads units and discounts, and sets the quantity to 1.
        /// Missing picker selections fall back to "ACIK", "" and "TL".
        /// </summary>
        private async void StokSecMiktarliPageAc()
        {
            string selectedOdemeTipi = "ACIK"; // Varsayılan değer
            string selectedOzelKod = "";
            string selectedDovizTipi = "TL";
            if (OdemeTipiPicker.SelectedItem != null)
            {
                selectedOdemeTipi = OdemeTipiPicker.SelectedItem.ToString();
            }
            if (OzelKodPicker.SelectedItem != null)
            {
                selectedOzelKod = OzelKodPicker.SelectedItem.ToString();
            }
            if (DovizTipiPicker.SelectedItem != null)
            {
                selectedDovizTipi = DovizTipiPicker.SelectedItem.ToString();
            }
            // SatisMi is 1 only for "SATIS"; the raw _alisSatisTipi text is passed as well.
            int SatisMi = 0;
            if (_alisSatisTipi=="SATIS")
            {
                SatisMi = 1;
            }
 
 
            var stokSecPage = new StokSecMiktarliPage(
                _lisansNumarasi,
                _kullaniciAdi,
                _sirketAdi,
                _musteriKodu,
                selectedDovizTipi,  // Dinamik olarak DovizTipiPicker'dan alınan değer
                secilenDepoNo,      // Sınıf seviyesindeki değişkenden alındı
                SatisMi,
                _alisSatisTipi,
                _evrakTipi,
                selectedOdemeTipi,   // Dinamik seçim
                selectedOzelKod      // Dinamik seçim
            );
   
            // The handler runs each time the page raises StokSecildi. Units load before the
            // discounts, and the quantity is reset to 1 after both.
            stokSecPage.StokSecildi += async (secilenStok) =>
            {
                StokImage.Source = secilenStok.StokResmi; // Resim URL'si backendden dönmeli
                StokKoduLabel.Text = secilenStok.StokKodu;
                StokAdiLabel.Text = secilenStok.StokAdi;
                FiyatLabel.Text = secilenStok.Fiyat.ToString("N2");
                StokAnaBirimi.Text = secilenStok.StokSeviyesiBirimi;
                // The tax rate is shown with default formatting under the current culture, not
                // with "N2" like the price.
                KdvEntry.Text   = $"{secilenStok.KdvOrani}";
                StokAciklamaLabel.Text = secilenStok.Aciklama;
                await LoadStokBirimleri(secilenStok.StokKodu);
                
                // Seçilen stok detaylarını ekrana yansıt
                if (_musteriDetay.IskontoOrani > 0)
                {
                    Iskonto1.Text = _musteriDetay.IskontoOrani.ToString("N2");
                    Iskonto2.Text = _musteriDetay.IskontoOrani2.ToString("N2");
                    Iskonto3.Text = _musteriDetay.IskontoOrani3.ToString("N2");
                    Iskonto4.Text = "0";
                }
                else
                {
                    // When the customer has no positive rate, the discount endpoint decides the
                    // rates, unlike OnBarkodSearch, which takes them from the stock record.
                    await LoadIskontoBilgileri(secilenStok);
                }
                

                MiktarEntry.Text = "1";
                // Raises PropertyChanged on the page under the controls' names; the controls
                // already show the new text from the assignments above.
                OnPropertyChanged(nameof(StokKoduLabel));
                OnPropertyChanged(nameof(StokAdiLabel));  
                OnPropertyChanged(nameof(FiyatLabel));
                OnPropertyChanged(nameof(KdvEntry));
            };

            await Navigation.PushAsync(stokSecPage);
        }
        /// <summary>
        /// Follows the same flow as StokSecMiktarliPageAc but opens StokSecKategorisizPage; the
        /// chosen stock fills the fields in the same way.
        /// </summary>
        private async void StokSecKategorisizPageAc()
        {
            string selectedOdemeTipi = "ACIK"; // Varsayılan değer
            string selectedOzelKod = "";
            string selectedDovizTipi = "TL";
            if (OdemeTipiPicker.SelectedItem != null)
            {
                selectedOdemeTipi = OdemeTipiPicker.SelectedItem.ToString();
            }
            if (OzelKodPicker.SelectedItem != null)
            {
                selectedOzelKod = OzelKodPicker.SelectedItem.ToString();
            }
            if (DovizTipiPicker.SelectedItem != null)
            {
                selectedDovizTipi = DovizTipiPicker.SelectedItem.ToString();
            }
            int SatisMi = 0;
            if (_alisSatisTipi=="SATIS")
            {
                SatisMi = 1;
            }
            
            var stokSecPage = new StokSecKategorisizPage(
                _lisansNumarasi,
                _kullaniciAdi,
                _sirketAdi,
                _musteriKodu,
                selectedDovizTipi,  // Dinamik olarak DovizTipiPicker'dan alınan değer
                secilenDepoNo,      // Sınıf seviyesindeki değişkenden alındı
                SatisMi,
                _alisSatisTipi,
                _evrakTipi,
                selectedOdemeTipi,   // Dinamik seçim
                selectedOzelKod      // Dinamik seçim
            );
            

                
                stokSecPage.StokSecildi += async (secilenStok) =>
            {
                StokImage.Source = secilenStok.StokResmi; // Resim URL'si backendden dönmeli
                StokKoduLabel.Text = secilenStok.StokKodu;
                StokAdiLabel.Text = secilenStok.StokAdi;
                FiyatLabel.Text = $"{secilenStok.Fiyat.ToString("N2")}";
                StokAnaBirimi.Text = secilenStok.StokSeviyesiBirimi;
                KdvEntry.Text   = $"{secilenStok.KdvOrani}";
                StokAciklamaLabel.Text = secilenStok.Aciklama;
                await LoadStokBirimleri(secilenStok.StokKodu);
                
                // Seçilen stok detaylarını ekrana yansıt
                if (_musteriDetay.IskontoOrani > 0)
                {
                    Iskonto1.Text = _musteriDetay.IskontoOrani.ToString("N2");
                    Iskonto2.Text = _musteriDetay.IskontoOrani2.ToString("N2");
                    Iskonto3.Text = _musteriDetay.IskontoOrani3.ToString("N2");
                    Iskonto4.Text = "0";
                }
                else
                {
                    await LoadIskontoBilgileri(secilenStok);
                }
                MiktarEntry.Text = "1";
                OnPropertyChanged(nameof(StokKoduLabel));
                OnPropertyChanged(nameof(StokAdiLabel));  
                OnPropertyChanged(nameof(FiyatLabel));
                OnPropertyChanged(nameof(KdvEntry));
            };
                
                await Navigation.PushAsync(stokSecPage);
        }
        /// <summary>
        /// Follows the same flow again with StokSecPage, which opens for the "KATEGORI" menu
        /// setting.
        /// </summary>
        private async void StokSecKategoriliPageAc()
        {
            string selectedOdemeTipi = "ACIK";
            string selectedOzelKod = "";
            string selectedDovizTipi = "TL";
            if (OdemeTipiPicker.SelectedItem != null)
            {
                selectedOdemeTipi = OdemeTipiPicker.SelectedItem.ToString();
            }
            if (OzelKodPicker.SelectedItem != null)
            {
                selectedOzelKod = OzelKodPicker.SelectedItem.ToString();
            }
            if (DovizTipiPicker.SelectedItem != null)
            {
                selectedDovizTipi = DovizTipiPicker.SelectedItem.ToString();
            }
            int SatisMi = 0;
            if (_alisSatisTipi=="SATIS")
            {
                SatisMi = 1;
            }
            var stokSecPage = new StokSecPage( 
                _lisansNumarasi,
                _kullaniciAdi,
                _sirketAdi,
                _musteriKodu,
                selectedDovizTipi,  secilenDepoNo,  SatisMi,  _alisSatisTipi,  _evrakTipi,  selectedOdemeTipi,   // Dinamik seçim
                selectedOzelKod);
            stokSecPage.StokSecildi += async (secilenStok) =>
            {
                StokImage.Source = secilenStok.StokResmi; // Resim URL'si backendden dönmeli
                StokKoduLabel.Text = secilenStok.StokKodu;
                StokAdiLabel.Text = secilenStok.StokAdi;
                FiyatLabel.Text = $"{secilenStok.Fiyat.ToString("N2")}";
                StokAnaBirimi.Text = secilenStok.StokSeviyesiBirimi;
                KdvEntry.Text = $"{secilenStok.KdvOrani}";
                StokAciklamaLabel.Text = secilenStok.Aciklama;
                await LoadStokBirimleri(secilenStok.StokKodu);
                
                // Seçilen stok detaylarını ekrana yansıt
                if (_musteriDetay.IskontoOrani > 0)
                {
                    Iskonto1.Text = _musteriDetay.IskontoOrani.ToString("N2");
                    Iskonto2.Text = _musteriDetay.IskontoOrani2.ToString("N2");
                    Iskonto3.Text = _musteriDetay.IskontoOrani3.ToString("N2");
                    Iskonto4.Text = "0";
                }
                else
                {
                    await LoadIskontoBilgileri(secilenStok);
                }
                MiktarEntry.Text = "1";
                OnPropertyChanged(nameof(StokKoduLabel));
                OnPropertyChanged(nameof(StokAdiLabel));  
                OnPropertyChanged(nameof(FiyatLabel));
                OnPropertyChanged(nameof(KdvEntry));
            };
            
            await Navigation.PushAsync(stokSecPage);
        }

        /// <summary>
        /// Overload for StokModel. It sends the same customer fields, but the stock goes under the
        /// key "StokModel" rather than "secilenStok".
        /// </summary>
        private async Task LoadIskontoBilgileri(MideTra.Models.StokModel secilenStok)
        {
            try
            {
                var handler = new HttpClientHandler();
                // The using declaration disposes the client when the method exits, including the
                // path through the catch block.
                using var client = new HttpClient(handler);
                client.Timeout = TimeSpan.FromSeconds(15);
                client.BaseAddress = new Uri(_apiUrl);

                // POST isteği için iskonto bilgilerini gönder
                var iskontoData = new
                {
                    MusteriDetayModel = new MideTra.Models.MusteriDetayModel
                    {
                        MusteriKodu = _musteriKodu,
                        Il = _ilIlce, // İl bilgisi yok, sadece ilçe var
                        Ilce = _ilIlce,
                        Adres = _adres,
                        Unvan = _unvan,
                        Unvan2 = _unvan,
                        IskontoKodu = secilenStok.IskontoKodu
                        // TcNo ve IskontoOrani gerekli değil
                    },
                    StokModel = secilenStok // Seçilen stoğu gönder
                };

                var options = new System.Text.Json.JsonSerializerOptions
                {
                    PropertyNamingPolicy = null,
                    DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull
                };
                
                var jsonString = System.Text.Json.JsonSerializer.Serialize(iskontoData, options);
                var content = new StringContent(jsonString, Encoding.UTF8, "application/json");

                var response = await client.PostAsync($"api/IskontoKontrol/Kontrol?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}", content);
                if (response.IsSuccessStatusCode)
                {
                    var responseJson = await response.Content.ReadAsStringAsync();
                    // Passing null options means default System.Text.Json settings, so key
                    // matching below is case-sensitive and any non-numeric value throws into the
                    // catch block.
                    var iskontoResult = System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, double>>(responseJson, (System.Text.Json.JsonSerializerOptions)null);

                    // Missing keys show "0", and present ones are formatted with "N2" under the
                    // current culture.
                    Iskonto1.Text = iskontoResult.ContainsKey("ISKONTO1") ? iskontoResult["ISKONTO1"].ToString("N2") : "0";
                    Iskonto2.Text = iskontoResult.ContainsKey("ISKONTO2") ? iskontoResult["ISKONTO2"].ToString("N2") : "0";
                    Iskonto3.Text = iskontoResult.ContainsKey("ISKONTO3") ? iskontoResult["ISKONTO3"].ToString("N2") : "0";
                    Iskonto4.Text = iskontoResult.ContainsKey("ISKONTO4") ? iskontoResult["ISKONTO4"].ToString("N2") : "0";
                }

            }
            catch (Exception ex)
            {
                await DisplayAlert("Hata", "Bir hata oluştu: " + ex.Message, "Tamam");
            }
        }
}
