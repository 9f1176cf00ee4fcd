/*
 * Loads the open document's totals and header fields from the server. It also fills the line-entry
 * form with a stock item, picked either from a selection page or by barcode. Stock selection goes
 * through one of three page types, chosen by a stored preference; each one subscribes a handler to
 * the page's StokSecildi event before pushing the page. That handler fills the stock labels, loads
 * units, sets discounts from the customer record or a server discount query, and finally sets the
 * quantity to 1. The barcode path is guarded by the isSearching flag, takes discounts from the
 * customer or the stock record itself, and reads a quantity out of 13-character barcodes that
 * start with '2'. Every server call here uses the page's API address and user, license and company
 * values, and catches its exceptions to show them as an alert.
 */
using Microcharts;
using MideTra.Models;
using Newtonsoft.Json;
using System.Diagnostics.Metrics;
using System.Globalization;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using ZXing.Net.Maui;
using static System.Net.WebRequestMethods;
using Microsoft.Maui.Storage;

namespace MideTra.Pages;

public partial class SiparisSevkPage : TabbedPage
{
    /// <summary>
    /// Fetches the master record of the current document and copies its totals, transfer and cancel
    /// flags, print count and header fields into the page's properties. A non-success status or a
    /// null body resets all of them to fixed defaults without an alert. An exception, including a
    /// timeout, shows an alert and leaves the properties at their previous values.
    /// </summary>
    private async Task LoadToplamlarAsync()
    {
        try
        {
            var handler = new HttpClientHandler();

            using (var client = new HttpClient(handler))
            {
                // A server slower than this makes GetAsync throw, and the catch at the bottom
                // turns that into an alert.
                client.Timeout = TimeSpan.FromSeconds(15); // 15 saniye 
                // User, license and company are URI-escaped, with null sent as empty. Series,
                // sequence and customer code are read from the controls at call time, so those
                // controls must already show the document whose totals are wanted.
                var response = await client.GetAsync($"{_apiUrl}/api/Fatura/GetEvrakMaster?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&evrakSeri={EvrakSeriEntry.Text}&evrakSira={EvrakSiraEntry.Text}&musteriKodu={MusteriKoduLabel.Text}&alisSatisTipi={_alisSatisTipi}&evrakTipi={_evrakTipi}&normalIade={_normalIade}");

                if (response.IsSuccessStatusCode)
                {
                    var json = await response.Content.ReadAsStringAsync();
                    // A body of the JSON literal null deserializes to null and falls into the
                    // reset branch below.
                    var evrakMaster = JsonConvert.DeserializeObject<FaturaMasterModel>(json);

                    if (evrakMaster != null)
                    {
                        // Each nullable field falls back to zero or false, so a column missing
                        // from the response never leaves a value from a previously loaded document
                        // on screen.
                        IskontosuzAraToplam = evrakMaster.IskontosuzAraToplam ?? 0;
                        AraToplam = evrakMaster.AraToplam ?? 0;
                        IskontoToplami = evrakMaster.UrunIskontosuToplami ?? 0;
                        KDVToplami = evrakMaster.KDVTutari ?? 0;
                        GenelToplam = evrakMaster.GenelToplam ?? 0;
                        Aktarildi = evrakMaster.Aktarildi ?? false;
                        Iptal = evrakMaster.Iptal ?? false;
                        YazdirmaSayisi = evrakMaster.YazdirmaSayisi ?? 0;


                        // Missing dates become today. Missing codes get the same defaults the two
                        // reset branches use ("0", "TL", "ACIK", "0"), so all three paths leave
                        // the header in the same shape.
                        EvrakUstBilgiTarihi = evrakMaster.Tarih ?? DateTime.Today;
                        EvrakUstBilgiTeslimTarihi = evrakMaster.TeslimTarihi ?? DateTime.Today;
                        EvrakUstBilgiOdemeTarihi = evrakMaster.OdemeTarihi ?? DateTime.Today;
                        EvrakUstBilgiDepoKodu = evrakMaster.DepoKodu ?? "0";
                        EvrakUstBilgiDovizKodu = evrakMaster.DovizKodu ?? "TL";
                        EvrakUstBilgiOdemeTipi = evrakMaster.OdemeTipi ?? "ACIK";
                        EvrakUstBilgiOzelKodu = evrakMaster.OzelKod ?? "0";
                    }
                    else
                    {
                        // Null body: the same reset as a failed request, so the form shows an
                        // empty document.
                        IskontosuzAraToplam = 0;
                        AraToplam = 0;
                        IskontoToplami = 0;
                        KDVToplami = 0;
                        GenelToplam = 0;
                        Aktarildi = false;
                        Iptal = false;
                        YazdirmaSayisi = 0;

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
                    // Non-success status codes reset silently; only thrown exceptions reach the
                    // alert below.
                    IskontosuzAraToplam = 0;
                    AraToplam = 0;
                    IskontoToplami = 0;
                    KDVToplami = 0;
                    GenelToplam = 0;
                    Aktarildi = false;
                    Iptal = false;
                    YazdirmaSayisi = 0;
                    EvrakUstBilgiTarihi = DateTime.Today;
                    EvrakUstBilgiTeslimTarihi = DateTime.Today;
                    EvrakUstBilgiOdemeTarihi = DateTime.Today;
                    EvrakUstBilgiDepoKodu = "0";
                    EvrakUstBilgiDovizKodu = "TL";
                    EvrakUstBilgiOdemeTipi = "ACIK";
                    EvrakUstBilgiOzelKodu = "0";
                }
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", $"Bir hata oluştu: {ex.Message}", "Tamam");
        }
    }
    private async void ShowSatirDetay()
    {
        DisplayAlert("Detay", $"Satır detayına gidecek.", "Tamam");
    }
    /// <summary>
    /// Reloads lines, then totals, then runs EvrakUstBilgiKiilitlemeIslemleri. Each call is awaited
    /// before the next, so the last step runs after LoadToplamlarAsync has reloaded the header
    /// fields.
    /// </summary>
    private async void SilSatir(StokSatirModel satir)
    {
       await LoadSatirlarAsync();
       await LoadToplamlarAsync();
       await EvrakUstBilgiKiilitlemeIslemleri();
    }
    /// <summary>
    /// Chooses the stock selection page from the "AndroidStokMenu" preference. "KATEGORI" opens the
    /// categorised page and "MIKTAR" the quantity page; "STOK", a missing value and any other text
    /// open the uncategorised page. The comparisons are case-sensitive, so "stok" also takes the
    /// default.
    /// </summary>
    private async void OnStokSecClicked(object sender, EventArgs e)
    {
        // The null third argument reads from the default preferences store, and "STOK" is returned
        // when the key has never been set.
        var iskontoKullanim = Preferences.Default.Get("AndroidStokMenu", "STOK", null);
        if (iskontoKullanim == "STOK")
        {
            StokSecKategorisizPageAc();
        }
        else if (iskontoKullanim == "KATEGORI")
        {
            StokSecKategoriliPageAc();
        }
        else if (iskontoKullanim == "MIKTAR")
        {
            StokSecMiktarliPageAc();
        }
        else
        {
            StokSecKategorisizPageAc();
        }




    }
    /// <summary>
    /// Opens the quantity-based selection page with the current picker values. The StokSecildi
    /// handler is attached before PushAsync, so a selection raised while that page is on the stack
    /// fills this form.
    /// </summary>
    private async void StokSecMiktarliPageAc()
    {
        // Fallbacks used when a picker has nothing selected. The special code falls back to an
        // empty string here, while LoadToplamlarAsync's header default is "0".
        var odemeTipi = "ACIK";
        var ozelKod = "";
        var dovizTipi = "TL";
        if (OdemeTipiPicker.SelectedItem != null)
        {
            odemeTipi = OdemeTipiPicker.SelectedItem.ToString();
        }
        if (OzelKodPicker.SelectedItem != null)
        {
            ozelKod = OzelKodPicker.SelectedItem.ToString();
        }
        if (DovizTipiPicker.SelectedItem != null)
        {
            dovizTipi = DovizTipiPicker.SelectedItem.ToString();
        }
        // 1 only when the type is exactly "SATIS"; any other value, including null, gives 0. The
        // raw type string is passed to the page as well.
        int alisVeSatisMi = 0;
        if (_alisSatisTipi == "SATIS") { alisVeSatisMi = 1; } else { alisVeSatisMi = 0; }
        var stokSecPage = new StokSecMiktarliPage(_lisansNumarasi, _kullaniciAdi, _sirketAdi, _musteriKodu, dovizTipi, secilenDepoNo, alisVeSatisMi, _alisSatisTipi, _evrakTipi, odemeTipi, ozelKod);

        // Fills the form in a fixed order: labels, then the unit list (awaited), then discounts,
        // then quantity. If the customer's first discount rate is positive, the customer's three
        // rates are used and the fourth is zeroed; otherwise the server is asked. For example, a
        // rate of 5 shows as "5.00", or "5,00" under a Turkish culture, because N2 follows the
        // current culture.
        stokSecPage.StokSecildi += async (secilenStok) =>
        {
            // Seçilen stok bilgilerini Entry ve Label'lara yükle
            StokImage.Source = secilenStok.StokResmi;
            StokKoduLabel.Text = secilenStok.StokKodu;
            StokAdiLabel.Text = secilenStok.StokAdi;
            FiyatLabel.Text = secilenStok.Fiyat.ToString("N2");
            StokAnaBirimi.Text = secilenStok.StokSeviyesiBirimi;
            KdvEntry.Text = secilenStok.KdvOrani.ToString();
            StokAciklamaLabel.Text = secilenStok.Aciklama;
            await LoadStokBirimleri(secilenStok.StokKodu);
            if (_musteriDetay.IskontoOrani > 0)
            {
                Iskonto1.Text = _musteriDetay.IskontoOrani.ToString("N2");

                Iskonto2.Text = _musteriDetay.IskontoOrani2.ToString("N2");
                Iskonto3.Text = _musteriDetay.IskontoOrani3.ToString("N2");
                Iskonto4.Text = "0";
            }
            else
            {
                // The LoadIskontoBilgileri overload is chosen by the compile-time type of the
                // event argument.
                await LoadIskontoBilgileri(secilenStok);
            }
            MiktarEntry.Text = "1";
            // These raise PropertyChanged on the page under the controls' names. The Text
            // assignments above already set the controls themselves.
            OnPropertyChanged(nameof(StokKoduLabel));
            OnPropertyChanged(nameof(StokAdiLabel));
            OnPropertyChanged(nameof(FiyatLabel));
            OnPropertyChanged(nameof(KdvEntry));
        };

        await Navigation.PushAsync(stokSecPage);

    }
    /// <summary>
    /// Same flow as the quantity page but builds StokSecKategorisizPage; OnStokSecClicked uses this
    /// one for "STOK" and for any unknown preference value.
    /// </summary>
    private async void StokSecKategorisizPageAc()
    {
        var odemeTipi = "ACIK";
        var ozelKod = "";
        var dovizTipi = "TL";
        if (OdemeTipiPicker.SelectedItem != null)
        {
            odemeTipi = OdemeTipiPicker.SelectedItem.ToString();
        }
        if (OzelKodPicker.SelectedItem != null)
        {
            ozelKod = OzelKodPicker.SelectedItem.ToString();
        }
        if (DovizTipiPicker.SelectedItem != null)
        {
            dovizTipi = DovizTipiPicker.SelectedItem.ToString();
        }
        int alisVeSatisMi = 0;
        if (_alisSatisTipi == "SATIS") { alisVeSatisMi = 1; } else { alisVeSatisMi = 0; }
        var stokSecPage = new StokSecKategorisizPage(_lisansNumarasi, _kullaniciAdi, _sirketAdi, _musteriKodu, dovizTipi, secilenDepoNo, alisVeSatisMi, _alisSatisTipi, _evrakTipi, odemeTipi, ozelKod);

        stokSecPage.StokSecildi += async (secilenStok) =>
        {
            // Seçilen stok bilgilerini Entry ve Label'lara yükle
            StokImage.Source = secilenStok.StokResmi;
            StokKoduLabel.Text = secilenStok.StokKodu;
            StokAdiLabel.Text = secilenStok.StokAdi;
            FiyatLabel.Text = secilenStok.Fiyat.ToString("N2");
            StokAnaBirimi.Text = secilenStok.StokSeviyesiBirimi;
            KdvEntry.Text = secilenStok.KdvOrani.ToString();
            StokAciklamaLabel.Text = secilenStok.Aciklama;
            await LoadStokBirimleri(secilenStok.StokKodu);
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
    /// Same flow again, building StokSecPage for the "KATEGORI" preference.
    /// </summary>
    private async void StokSecKategoriliPageAc()
    {
        var odemeTipi = "ACIK";
        var ozelKod = "";
        var dovizTipi = "TL";
        if (OdemeTipiPicker.SelectedItem != null)
        {
            odemeTipi = OdemeTipiPicker.SelectedItem.ToString();
        }
        if (OzelKodPicker.SelectedItem != null)
        {
            ozelKod = OzelKodPicker.SelectedItem.ToString();
        }
        if (DovizTipiPicker.SelectedItem != null)
        {
            dovizTipi = DovizTipiPicker.SelectedItem.ToString();
        }
        int alisVeSatisMi = 0;
        if (_alisSatisTipi == "SATIS") { alisVeSatisMi = 1; } else { alisVeSatisMi = 0; }
        var stokSecPage = new StokSecPage(_lisansNumarasi, _kullaniciAdi, _sirketAdi, _musteriKodu, dovizTipi, secilenDepoNo, alisVeSatisMi, _alisSatisTipi, _evrakTipi, odemeTipi, ozelKod);

        stokSecPage.StokSecildi += async (secilenStok) =>
        {
            // Seçilen stok bilgilerini Entry ve Label'lara yükle
            StokImage.Source = secilenStok.StokResmi;
            StokKoduLabel.Text = secilenStok.StokKodu;
            StokAdiLabel.Text = secilenStok.StokAdi;
            FiyatLabel.Text = secilenStok.Fiyat.ToString("N2");
            StokAnaBirimi.Text = secilenStok.StokSeviyesiBirimi;
            KdvEntry.Text = secilenStok.KdvOrani.ToString();
            StokAciklamaLabel.Text = secilenStok.Aciklama;
            await LoadStokBirimleri(secilenStok.StokKodu);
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
    /// Asks the server for the four discount rates that apply to this customer and stock item, and
    /// writes them into Iskonto1 to Iskonto4. A non-success status leaves the four fields as they
    /// were, without an alert.
    /// </summary>
    private async Task LoadIskontoBilgileri(StokModel secilenStok)
    {
        try
        {
            var handler = new HttpClientHandler();

            using (var client = new HttpClient(handler))
            {
                client.Timeout = TimeSpan.FromSeconds(15); // 15 saniye 
                client.BaseAddress = new Uri(_apiUrl);
                // Province and district both take _ilIlce, and both title fields take _unvan. The
                // discount code comes from the stock, and the whole stock object goes under
                // "searchStokModel".
                var data = new
                {
                    musteriDetayModel = new MusteriDetayModel
                    {
                        MusteriKodu = _musteriKodu,
                        Il = _ilIlce,
                        Ilce = _ilIlce,
                        Adres = _adres,
                        Unvan = _unvan,
                        Unvan2 = _unvan,
                        IskontoKodu = secilenStok.IskontoKodu
                    },
                    searchStokModel = secilenStok
                };

                // A null naming policy keeps property names exactly as declared, such as
                // "musteriDetayModel" and "MusteriKodu", and null-valued properties are left out
                // of the body.
                var options = new JsonSerializerOptions
                {
                    PropertyNamingPolicy = null,
                    DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull,
                };

                var jsonContent = new StringContent(System.Text.Json.JsonSerializer.Serialize(data, options), Encoding.UTF8, "application/json");

                var response = await client.PostAsync($"api/IskontoKontrol/Kontrol?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}", jsonContent);

                if (response.IsSuccessStatusCode)
                {
                    var jsonResponse = await response.Content.ReadAsStringAsync();
                    // Every value must be a JSON number, or deserialization throws and the catch
                    // shows an alert. A literal null body makes the lookups below throw, and that
                    // ends the same way.
                    var iskontoBilgileri = System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, double>>(jsonResponse);

                    // Key lookup is case-sensitive. For example, {"ISKONTO1": 12.5} gives "12.50"
                    // (culture-formatted) in the first field and "0" in the other three.
                    Iskonto1.Text = iskontoBilgileri.ContainsKey("ISKONTO1") ? iskontoBilgileri["ISKONTO1"].ToString("N2") : "0";
                    Iskonto2.Text = iskontoBilgileri.ContainsKey("ISKONTO2") ? iskontoBilgileri["ISKONTO2"].ToString("N2") : "0";
                    Iskonto3.Text = iskontoBilgileri.ContainsKey("ISKONTO3") ? iskontoBilgileri["ISKONTO3"].ToString("N2") : "0";
                    Iskonto4.Text = iskontoBilgileri.ContainsKey("ISKONTO4") ? iskontoBilgileri["ISKONTO4"].ToString("N2") : "0";
                }
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", $"Bir hata oluştu: {ex.Message}", "Tamam");
        }
    }
    /// <summary>
    /// Same request and field updates as the StokModel overload; only the type of the stock object
    /// placed under "searchStokModel" differs.
    /// </summary>
    private async Task LoadIskontoBilgileri(SearchStokModel secilenStok)
    {
        try
        {
            var handler = new HttpClientHandler();

            using (var client = new HttpClient(handler))
            {
                client.Timeout = TimeSpan.FromSeconds(15); // 15 saniye 
                client.BaseAddress = new Uri(_apiUrl);
                var data = new
                {
                    musteriDetayModel = new MusteriDetayModel
                    {
                        MusteriKodu = _musteriKodu,
                        Il = _ilIlce,
                        Ilce = _ilIlce,
                        Adres = _adres,
                        Unvan = _unvan,
                        Unvan2 = _unvan,
                        IskontoKodu = secilenStok.IskontoKodu
                    },
                    searchStokModel = secilenStok
                };

                var options = new JsonSerializerOptions
                {
                    PropertyNamingPolicy = null,
                    DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull,
                };

                var jsonContent = new StringContent(System.Text.Json.JsonSerializer.Serialize(data, options), Encoding.UTF8, "application/json");

                var response = await client.PostAsync($"api/IskontoKontrol/Kontrol?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}", jsonContent);

                if (response.IsSuccessStatusCode)
                {
                    var jsonResponse = await response.Content.ReadAsStringAsync();
                    var iskontoBilgileri = System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, double>>(jsonResponse);

                    Iskonto1.Text = iskontoBilgileri.ContainsKey("ISKONTO1") ? iskontoBilgileri["ISKONTO1"].ToString("N2") : "0";
                    Iskonto2.Text = iskontoBilgileri.ContainsKey("ISKONTO2") ? iskontoBilgileri["ISKONTO2"].ToString("N2") : "0";
                    Iskonto3.Text = iskontoBilgileri.ContainsKey("ISKONTO3") ? iskontoBilgileri["ISKONTO3"].ToString("N2") : "0";
                    Iskonto4.Text = iskontoBilgileri.ContainsKey("ISKONTO4") ? iskontoBilgileri["ISKONTO4"].ToString("N2") : "0";
                }
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", $"Bir hata oluştu: {ex.Message}", "Tamam");
        }
    }
    /// <summary>
    /// Looks a stock item up by the typed or scanned barcode and fills the form. isSearching makes
    /// a second trigger return at once while a lookup is still awaiting; it is cleared on the
    /// empty-input path and after the found or not-found branches.
    /// </summary>
    private async void OnBarkodSearch(object sender, EventArgs e)
    {
        if (isSearching)
            return;

        isSearching = true;
        isBarkodOkuyucuKullaniyor = true;
        string barkod = StokAramaBar.Text;
        if (string.IsNullOrWhiteSpace(barkod))
        {
            await DisplayAlert("Hata", "Lütfen bir barkod giriniz.", "Tamam");
            isSearching = false;
            return;
        }

        // GetStokByBarkod shows its own alert for every failure it meets and returns null in each
        // of those cases.
        var stok = await GetStokByBarkod(barkod);
        if (stok != null)
        {
            StokImage.Source = stok.KRESIM;
            StokKoduLabel.Text = stok.STOKKODU;
            StokAdiLabel.Text = stok.STOKADI;
            // Price comes from PAY and VAT from SATISKDV. Discounts here use plain ToString, not
            // the N2 format of the picker path, so 5 shows as "5".
            FiyatLabel.Text = stok.PAY.ToString("N2");
            KdvEntry.Text = stok.SATISKDV.ToString();
            StokAciklamaLabel.Text = stok.ACIKLAMA;
            StokAnaBirimi.Text = stok.STOKSEVIYESIBIRIMI;
            if (_musteriDetay.IskontoOrani > 0)
            {
                Iskonto1.Text = _musteriDetay.IskontoOrani.ToString();
                Iskonto2.Text = _musteriDetay.IskontoOrani2.ToString();
                Iskonto3.Text = _musteriDetay.IskontoOrani3.ToString();
                Iskonto4.Text = "0";
            }
            else
            {
                // Without a customer rate, the stock record's own four discount values are used
                // directly and the server discount query is not called.
                Iskonto1.Text = stok.ISKONTO1.ToString();
                Iskonto2.Text = stok.ISKONTO2.ToString();
                Iskonto3.Text = stok.ISKONTO3.ToString();
                Iskonto4.Text = stok.ISKONTO4.ToString();
            }
            await LoadStokBirimleri(stok.STOKKODU);
            // Barkodun uygun formatta olup olmadığını kontrol edin
            if (barkod.StartsWith('2') && barkod.Length == 13)
            {
                try
                {
                    // Miktarı barkoddan çıkar ve MiktarEntry'ye yaz
                    string miktarStr = barkod.Substring(7, 6);
                    // The invariant culture is used so the parse does not depend on the device's
                    // decimal separator. Non-numeric characters throw FormatException.
                    double miktar = double.Parse(miktarStr, CultureInfo.InvariantCulture) / 10000;
                    // ToString() here uses the current culture, the same culture that reads the
                    // entry back. For example, 1.25 is shown as "1,25" on a Turkish device.
                    MiktarEntry.Text = miktar.ToString();
                }
                catch (FormatException fe)
                {
                    // A barcode whose quantity cannot be read is logged to the console and falls
                    // back to a quantity of 1, with no alert.
                    Console.WriteLine("Barkod formatında hata: " + fe.Message);
                    MiktarEntry.Text = "1";
                }
                catch (ArgumentOutOfRangeException aoore)
                {
                    Console.WriteLine("Barkod uzunluğu beklenen aralıkta değil: " + aoore.Message);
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
                // Every other barcode format is treated as a single unit.
                MiktarEntry.Text = "1";
            }

        }
        else
        {
            await DisplayAlert("Hata", "Barkod ile ürün bulunamadı.", "Tamam");
        }
        isSearching = false;
    }
    /// <summary>
    /// Calls the barcode lookup endpoint and returns the first item of the returned list, so with
    /// several matches the server's order decides. An empty list, a null body, a non-success status
    /// or an exception each show an alert and return null.
    /// </summary>
    private async Task<SearchStokModelBarkod> GetStokByBarkod(string barkod)
    {
        try
        {
            var handler = new HttpClientHandler();

            using (var client = new HttpClient(handler))
            {
                client.Timeout = TimeSpan.FromSeconds(15); // 15 saniye 
                // The barcode goes into the query string as given.
                var url = $"{_apiUrl}/api/Stok/GetStokByBarkod?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&barkod={barkod}";
                var response = await client.GetAsync(url);

                if (response.IsSuccessStatusCode)
                {

                    var json = await response.Content.ReadAsStringAsync();
                    var stoklist = JsonConvert.DeserializeObject<List<SearchStokModelBarkod>>(json);

                    if (stoklist != null && stoklist.Count > 0)
                    {
                        var stok = stoklist.First();


                        // Handling null values for image URL and other string properties
                        stok.KRESIM = string.IsNullOrWhiteSpace(stok.KRESIM) ? "" : stok.KRESIM;
                        stok.STOKKODU = string.IsNullOrWhiteSpace(stok.STOKKODU) ? "" : stok.STOKKODU;
                        stok.STOKADI = string.IsNullOrWhiteSpace(stok.STOKADI) ? "" : stok.STOKADI;
                        stok.ACIKLAMA = string.IsNullOrWhiteSpace(stok.ACIKLAMA) ? "" : stok.ACIKLAMA;
                        stok.STOKSEVIYESIBIRIMI = string.IsNullOrWhiteSpace(stok.STOKSEVIYESIBIRIMI) ? "" : stok.STOKSEVIYESIBIRIMI;
                        stok.OZELKOD1 = string.IsNullOrWhiteSpace(stok.OZELKOD1) ? "" : stok.OZELKOD1;
                        stok.OZELKOD2 = string.IsNullOrWhiteSpace(stok.OZELKOD2) ? "" : stok.OZELKOD2;
                        stok.OZELKOD3 = string.IsNullOrWhiteSpace(stok.OZELKOD3) ? "" : stok.OZELKOD3;
                        stok.OZELKOD4 = string.IsNullOrWhiteSpace(stok.OZELKOD4) ? "" : stok.OZELKOD4;
                        stok.OZELKOD5 = string.IsNullOrWhiteSpace(stok.OZELKOD5) ? "" : stok.OZELKOD5;
                        stok.OZELKOD6 = string.IsNullOrWhiteSpace(stok.OZELKOD6) ? "" : stok.OZELKOD6;
                        stok.OZELKOD7 = string.IsNullOrWhiteSpace(stok.OZELKOD7) ? "" : stok.OZELKOD7;
                        stok.OZELKOD8 = string.IsNullOrWhiteSpace(stok.OZELKOD8) ? "" : stok.OZELKOD8;
                        stok.OZELKOD9 = string.IsNullOrWhiteSpace(stok.OZELKOD9) ? "" : stok.OZELKOD9;
                        stok.OZELKOD10 = string.IsNullOrWhiteSpace(stok.OZELKOD10) ? "" : stok.OZELKOD10;
                        // The opposite rule for GUNCELLEYEN: only when it holds a string that is
                        // blank does it become null; a value of any other type is kept.
                        stok.KAYITEDEN = string.IsNullOrWhiteSpace(stok.KAYITEDEN) ? "" : stok.KAYITEDEN; if (stok.GUNCELLEYEN is string strValue && string.IsNullOrWhiteSpace(strValue))
                        {
                            stok.GUNCELLEYEN = null;
                        }
                        stok.KAYITZAMANI = stok.KAYITZAMANI;
                        // The DateTime default value is turned into null so it is not shown as a
                        // real update time.
                        stok.GUNCELLEMEZAMANI = stok.GUNCELLEMEZAMANI == default(DateTime) || stok.GUNCELLEMEZAMANI == null ? null : stok.GUNCELLEMEZAMANI;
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
            await DisplayAlert("Hata", $"Bir hata oluştu: {ex.Message}", "Tamam");
            return null;
        }
    }
}
