/*
 * Fills the quick sales invoice's line-entry controls (image, code, name, price, VAT, unit,
 * quantity), either from a stock picker page or from a barcode lookup against the web API, and
 * handles row detail, row deletion, document deletion and back navigation. The picker pages report
 * their choice through a StokSecildi event and the camera page through BarkodOkundu, and both
 * paths end by loading the stock's units with LoadStokBirimleri. A barcode search calls
 * GetStokByBarkod, then GetPrice, and in serial-read mode goes straight on to EkleSatir. Deletions
 * check permissions stored in Preferences and the page's print count before calling the API, and
 * the shared isSearching flag keeps barcode searches from overlapping.
 */
using MideTra.Models;
using Microsoft.Maui.Graphics.Text;
using System.Globalization;

namespace MideTra.Pages.Fatura
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HizliSatisFaturaPage : ContentPage
    {


        /// <summary>
        /// Chooses the stock picker from the stored AndroidStokMenu preference: "KATEGORI" opens
        /// StokSecPage and "MIKTAR" opens StokSecMiktarliPage, while "STOK", a missing setting or
        /// any other value opens StokSecKategorisizPage.
        /// </summary>
        private async void OnStokSecClicked(object? sender, EventArgs e)
        {
            var StokMenu = Preferences.Default.Get<string>("AndroidStokMenu", "STOK");

            if (StokMenu == "STOK")
            {
                StokSecKategorisizPageAc();
            }
            else if (StokMenu == "KATEGORI")
            {
                StokSecKategoriliPageAc();
            }
            else if (StokMenu == "MIKTAR")
            {
                StokSecMiktarliPageAc();
            }
            else
            {
                StokSecKategorisizPageAc();
            }

        }

        /// <summary>
        /// Opens the quantity-style picker with a fixed pricing context: payment type "ACIK", an
        /// empty special code and currency "TL". It also passes the page's license, user, company,
        /// customer, selected warehouse and document type. The other two openers build their pages
        /// with the same arguments and the same selection handler.
        /// </summary>
        private async void StokSecMiktarliPageAc()
        {
            string? odemeTipi = "ACIK";
            string? ozelKod = "";
            string dovizIsareti = "TL";
            int alisSatisTipi = 0;
            // The picker takes the purchase/sale type twice: once as a number, 1 for "SATIS" and 0
            // for anything else, and once as the original string.
            if (_alisSatisTipi == "SATIS")
            {
                alisSatisTipi = 1;
            }
            StokSecMiktarliPage stokSecPage = new StokSecMiktarliPage(_lisansNumarasi, _kullaniciAdi, _sirketAdi, _musteriKodu, dovizIsareti, secilenDepoNo, alisSatisTipi,
                _alisSatisTipi, _evrakTipi, odemeTipi, ozelKod);
            // The handler is attached before the page is pushed, so the choice made there is
            // written into this page's entry controls. The quantity is reset to 1 only after the
            // stock's units have loaded.
            stokSecPage.StokSecildi += async (secilenStok) =>
            {
                StokImage.Source = secilenStok.StokResmi;
                StokKoduLabel.Text = secilenStok.StokKodu;
                StokAdiLabel.Text = secilenStok.StokAdi;
                // N2 formats with two decimals in the current culture, e.g. 1234.5 shows as
                // 1,234.50 under an English culture and as 1.234,50 under Turkish.
                FiyatLabel.Text = secilenStok.Fiyat.ToString("N2");
                StokAnaBirimi.Text = secilenStok.StokSeviyesiBirimi;
                KdvEntry.Text = secilenStok.KdvOrani.ToString();
                StokAciklamaLabel.Text = secilenStok.Aciklama;
                await LoadStokBirimleri(secilenStok.StokKodu);
                MiktarEntry.Text = "1";
                OnPropertyChanged("StokKoduLabel");
                OnPropertyChanged("StokAdiLabel");
                OnPropertyChanged("FiyatLabel");
                OnPropertyChanged("KdvEntry");
            };
            await Navigation.PushAsync(stokSecPage);
        }

        /// <summary>
        /// Opens the uncategorized picker, which is also the fallback when the menu preference is
        /// unknown. Its selection handler fills the same controls as the other openers.
        /// </summary>
        private async void StokSecKategorisizPageAc()
        {
            string? odemeTipi = "ACIK";
            string? ozelKod = "";
            string dovizIsareti = "TL";
            int alisSatisTipi = 0;
            if (_alisSatisTipi == "SATIS")
            {
                alisSatisTipi = 1;
            }
            StokSecKategorisizPage stokSecPage = new StokSecKategorisizPage(_lisansNumarasi, _kullaniciAdi, _sirketAdi, _musteriKodu, dovizIsareti, secilenDepoNo, alisSatisTipi,
                _alisSatisTipi, _evrakTipi, odemeTipi, ozelKod);
            stokSecPage.StokSecildi += async (secilenStok) =>
            {
                StokImage.Source = secilenStok.StokResmi;
                StokKoduLabel.Text = secilenStok.StokKodu;
                StokAdiLabel.Text = secilenStok.StokAdi;
                FiyatLabel.Text = secilenStok.Fiyat.ToString("N2");
                StokAnaBirimi.Text = secilenStok.StokSeviyesiBirimi;
                KdvEntry.Text = secilenStok.KdvOrani.ToString();
                StokAciklamaLabel.Text = secilenStok.Aciklama;
                await LoadStokBirimleri(secilenStok.StokKodu);
                MiktarEntry.Text = "1";
                OnPropertyChanged("StokKoduLabel");
                OnPropertyChanged("StokAdiLabel");
                OnPropertyChanged("FiyatLabel");
                OnPropertyChanged("KdvEntry");
            };

            await Navigation.PushAsync(stokSecPage);
        }

        /// <summary>
        /// Opens StokSecPage, the picker used for the "KATEGORI" menu setting, with the same
        /// arguments and selection handling as the other two openers.
        /// </summary>
        private async void StokSecKategoriliPageAc()
        {
            string? odemeTipi = "ACIK";
            string? ozelKod = "";
            string dovizIsareti = "TL";
            int alisSatisTipi = 0;
            if (_alisSatisTipi == "SATIS")
            {
                alisSatisTipi = 1;
            }

            StokSecPage stokSecPage = new StokSecPage(_lisansNumarasi, _kullaniciAdi, _sirketAdi, _musteriKodu, dovizIsareti, secilenDepoNo, alisSatisTipi,
                _alisSatisTipi, _evrakTipi, odemeTipi, ozelKod);
            stokSecPage.StokSecildi += async (secilenStok) =>
            {
                StokImage.Source = secilenStok.StokResmi;
                StokKoduLabel.Text = secilenStok.StokKodu;
                StokAdiLabel.Text = secilenStok.StokAdi;
                FiyatLabel.Text = secilenStok.Fiyat.ToString("N2");
                StokAnaBirimi.Text = secilenStok.StokSeviyesiBirimi;
                KdvEntry.Text = secilenStok.KdvOrani.ToString();
                StokAciklamaLabel.Text = secilenStok.Aciklama;
                await LoadStokBirimleri(secilenStok.StokKodu);
                MiktarEntry.Text = "1";
                OnPropertyChanged("StokKoduLabel");
                OnPropertyChanged("StokAdiLabel");
                OnPropertyChanged("FiyatLabel");
                OnPropertyChanged("KdvEntry");
            };
            await Navigation.PushAsync(stokSecPage);
        }

        /// <summary>
        /// Treats the text in StokAramaBar as a barcode and fills the entry controls from the first
        /// match. It prices that stock with a separate API call, loads its units and sets the
        /// quantity. A 13-character barcode starting with '2' carries its quantity in its last six
        /// characters; every other barcode gets quantity 1. With serial reading checked, the line
        /// is added at once, so consecutive scans need no taps.
        /// </summary>
        private async void OnBarkodSearch(object sender, EventArgs e)
        {
            // isSearching drops a second search that starts while this one is still awaiting, such
            // as a second camera read. It is cleared on the blank-input exit and at the end.
            if (isSearching) return;


            isSearching = true;
            // Set on every attempt that gets past the guard; this method does not clear it.
            isBarkodOkuyucuKullaniyor = true;



            string barkod = StokAramaBar.Text;

            if (string.IsNullOrWhiteSpace(barkod))
            {
                await DisplayAlert("Hata", "Lütfen bir barkod giriniz.", "Tamam");
                isSearching = false;
                return;
            }

            // GetStokByBarkod shows its own alert and returns null on a failed status, an empty
            // result or an exception, so null here covers all of those cases.
            var stokBilgileri = await GetStokByBarkod(barkod);
            if (stokBilgileri != null)
            {
                StokImage.Source = stokBilgileri.KRESIM;
                StokKoduLabel.Text = stokBilgileri.STOKKODU;
                StokAdiLabel.Text = stokBilgileri.STOKADI;
                // The price does not come from the barcode record. GetPrice fetches it for the
                // stock's level unit, and it is 0 when that call fails.
                double fiyat = await GetPrice(stokBilgileri.STOKKODU, stokBilgileri.STOKSEVIYESIBIRIMI);
                FiyatLabel.Text = fiyat.ToString("N2");
                KdvEntry.Text = stokBilgileri.SATISKDV.ToString();
                StokAciklamaLabel.Text = stokBilgileri.ACIKLAMA;
                StokAnaBirimi.Text = stokBilgileri.STOKSEVIYESIBIRIMI;
                await LoadStokBirimleri(stokBilgileri.STOKKODU);

                // Only the 13-character form starting with '2' is read as a quantity-carrying
                // barcode. A 12- or 14-character code starting with '2' gets the default quantity.
                if (barkod.StartsWith('2') && barkod.Length == 13)
                {
                    try
                    {
                        // Barkodun belirli bir bölümünden miktar bilgisini çıkar
                        string gramajStr = barkod.Substring(7, 6);  // Örneğin "123456"
                        // Worked example: "2123456012345" gives the substring "012345", which
                        // parses as 12345 and divides by 10000 to 1.2345. A non-digit in those six
                        // characters throws FormatException, and the quantity falls back to 1.
                        double miktar = double.Parse(gramajStr, CultureInfo.InvariantCulture) / 10000.0;  // Barkoda göre bölme işlemi
                        // The quantity is written with the device culture, the same culture that
                        // reads the entry back when the line is added.
                        MiktarEntry.Text = miktar.ToString();  // Miktarı set et
                    }
                    catch (FormatException ex)
                    {
                        Console.WriteLine("Barkod formatında hata: " + ex.Message);
                        MiktarEntry.Text = "1";  // Hata durumunda varsayılan değer
                    }
                    catch (ArgumentOutOfRangeException ex)
                    {
                        Console.WriteLine("Barkod uzunluğu beklenen aralıkta değil: " + ex.Message);
                        MiktarEntry.Text = "1";  // Hata durumunda varsayılan değer
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Bilinmeyen hata: " + ex.Message);
                        MiktarEntry.Text = "1";  // Hata durumunda varsayılan değer
                    }
                }
                else
                {
                    MiktarEntry.Text = "1";  // Diğer barkod tipleri için varsayılan değer
                }

                // Eğer seri okuma modu aktifse otomatik olarak satırı ekle
                if (CheckBoxSeriOkuma.IsChecked)
                {

                    // EkleSatir is called with the quantity just set, so the scanned line is added
                    // without the user touching the quantity entry.
                    EkleSatir();  // Satırı eklemek için metodu çağır
                }
                else
                {

                    // Without serial reading, the user confirms or changes the quantity, so focus
                    // moves to the quantity entry.
                    MiktarEntry.Focus();
                }

            }
            else
            {
                await DisplayAlert("Hata", "Barkod ile ürün bulunamadı.", "Tamam");
            }
            // Reached after both found and not-found results, so the next scan can run.
            isSearching = false;
        }

        /// <summary>
        /// Asks the API for a stock's unit price in a given unit. It uses the same fixed context as
        /// the pickers ("ACIK", "TL", customer and warehouse), except that the special code here is
        /// "0". It returns 0 for a failed status, an unparsable body or an exception; only the
        /// exception case shows an alert.
        /// </summary>
        private async Task<double> GetPrice(string stokKodu, string stokSeviyesiBirimi)
        {
            // Starts at 0, so every path that does not parse a price returns 0.
            double fiyat = 0;
            string odemeTipi = "ACIK";
            string ozelKod = "0";
            string dovizTipi = "TL";
            int alisSatisTipi = 0;
            if (_alisSatisTipi == "SATIS")
            {
                alisSatisTipi = 1;
            }
            try
            {
                var handler = new HttpClientHandler();

                using (var client = new HttpClient(handler))
                {
                    // Only the user, license and company values are escaped; the other values go
                    // into the query as they are.
                    var response = await client.GetAsync(
                    $"{_apiUrl}/api/Stok/GetPrice?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&stokKodu={stokKodu}&birimKodu={stokSeviyesiBirimi}&dovizTipi={dovizTipi}&musteriKodu={_musteriKodu}&ozelKod={ozelKod}&odemeTipi={odemeTipi}&alisSatisTipi={alisSatisTipi}&depoKodu={secilenDepoNo}");

                    if (response.IsSuccessStatusCode)
                    {
                        var content = await response.Content.ReadAsStringAsync();
                        // The server body is turned into comma-decimal form before TryParse,
                        // which reads a comma as the decimal separator. "12.50" becomes "12,50"
                        // and parses as 12.5.
                        content = content.Replace(".", ",");

                        // NumberStyles.Float accepts a sign, surrounding white space, a decimal
                        // separator and an exponent, but no group separators.
                        if (double.TryParse(content, NumberStyles.Float, new NumberFormatInfo { NumberDecimalSeparator = "," }, out var parsedFiyat))
                        {
                            fiyat = parsedFiyat;
                        }
                        else
                        {
                            fiyat = 0;
                        }
                    }
                    else
                    {
                        fiyat = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                // After the alert the method still returns the initial 0, so the caller shows a
                // zero price.
                await DisplayAlert("Hata", "Fiyat bilgisi alınamadı: " + ex.Message, "Tamam");
            }
            return fiyat;
        }

        /// <summary>
        /// Fetches the stocks that match a barcode and returns only the first one, with blank text
        /// fields turned into empty strings so the caller can write them straight into labels.
        /// After showing an alert, it returns null when the status fails, when the list is null or
        /// empty, or when anything throws.
        /// </summary>
        private async Task<SearchStokModelBarkod> GetStokByBarkod(string barkod)
        {
            try
            {
                var handler = new HttpClientHandler();

                using (var client = new HttpClient(handler))
                {
                    // Going past the 15-second timeout throws, and the catch below turns that into
                    // an alert and a null result.
                    client.Timeout = TimeSpan.FromSeconds(15);
                    string url = $"{_apiUrl}/api/Stok/GetStokByBarkod?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&barkod={barkod}";

                    var response = await client.GetAsync(url);


                    if (response.IsSuccessStatusCode)
                    {
                        var jsonResponse = await response.Content.ReadAsStringAsync();
                        // The API answers with a JSON array. A body of "null" deserializes to null
                        // and is handled like an empty list.
                        var stokList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<SearchStokModelBarkod>>(jsonResponse);

                        if (stokList != null && stokList.Count > 0)
                        {
                            var firstStok = stokList.First();
                            // Null, empty or whitespace-only values become "", so a field of "  "
                            // ends up as "", while any other value is kept unchanged.
                            firstStok.KRESIM = string.IsNullOrWhiteSpace(firstStok.KRESIM) ? "" : firstStok.KRESIM;
                            firstStok.STOKKODU = string.IsNullOrWhiteSpace(firstStok.STOKKODU) ? "" : firstStok.STOKKODU;
                            firstStok.STOKADI = string.IsNullOrWhiteSpace(firstStok.STOKADI) ? "" : firstStok.STOKADI;
                            firstStok.ACIKLAMA = string.IsNullOrWhiteSpace(firstStok.ACIKLAMA) ? "" : firstStok.ACIKLAMA;
                            firstStok.STOKSEVIYESIBIRIMI = string.IsNullOrWhiteSpace(firstStok.STOKSEVIYESIBIRIMI) ? "" : firstStok.STOKSEVIYESIBIRIMI;
                            firstStok.OZELKOD1 = string.IsNullOrWhiteSpace(firstStok.OZELKOD1) ? "" : firstStok.OZELKOD1;
                            firstStok.OZELKOD2 = string.IsNullOrWhiteSpace(firstStok.OZELKOD2) ? "" : firstStok.OZELKOD2;
                            firstStok.OZELKOD3 = string.IsNullOrWhiteSpace(firstStok.OZELKOD3) ? "" : firstStok.OZELKOD3;
                            firstStok.OZELKOD4 = string.IsNullOrWhiteSpace(firstStok.OZELKOD4) ? "" : firstStok.OZELKOD4;
                            firstStok.OZELKOD5 = string.IsNullOrWhiteSpace(firstStok.OZELKOD5) ? "" : firstStok.OZELKOD5;
                            firstStok.OZELKOD6 = string.IsNullOrWhiteSpace(firstStok.OZELKOD6) ? "" : firstStok.OZELKOD6;
                            firstStok.OZELKOD7 = string.IsNullOrWhiteSpace(firstStok.OZELKOD7) ? "" : firstStok.OZELKOD7;
                            firstStok.OZELKOD8 = string.IsNullOrWhiteSpace(firstStok.OZELKOD8) ? "" : firstStok.OZELKOD8;
                            firstStok.OZELKOD9 = string.IsNullOrWhiteSpace(firstStok.OZELKOD9) ? "" : firstStok.OZELKOD9;
                            firstStok.OZELKOD10 = string.IsNullOrWhiteSpace(firstStok.OZELKOD10) ? "" : firstStok.OZELKOD10;
                            firstStok.KAYITEDEN = string.IsNullOrWhiteSpace(firstStok.KAYITEDEN) ? "" : firstStok.KAYITEDEN;
                            // The update fields go the other way: a blank update user becomes
                            // null, and so does an update time equal to default(DateTime).
                            if (firstStok.GUNCELLEYEN is string guncelleyenStr && string.IsNullOrWhiteSpace(guncelleyenStr))
                            {
                                firstStok.GUNCELLEYEN = null;
                            }
                            firstStok.KAYITZAMANI = firstStok.KAYITZAMANI;
                            if (firstStok.GUNCELLEMEZAMANI == null || firstStok.GUNCELLEMEZAMANI == default(DateTime))
                            {
                                firstStok.GUNCELLEMEZAMANI = null;
                            }
                            firstStok.BIRIMADI = string.IsNullOrWhiteSpace(firstStok.BIRIMADI) ? "" : firstStok.BIRIMADI;
                            firstStok.BIRIMKODU = string.IsNullOrWhiteSpace(firstStok.BIRIMKODU) ? "" : firstStok.BIRIMKODU;
                            firstStok.ISKONTOKODU = string.IsNullOrWhiteSpace(firstStok.ISKONTOKODU) ? "" : firstStok.ISKONTOKODU;
                            return firstStok;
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
        /// Opens the camera barcode page. A read barcode is written into the search bar and run
        /// through OnBarkodSearch, so camera and keyboard input take the same path.
        /// </summary>
        private async void OnBarkodCameraClicked(object sender, EventArgs e)
        {
            var barkodOkumaSayfasi = new BarkodOkumaPage();
            barkodOkumaSayfasi.BarkodOkundu += (barkod) =>
            {
                StokAramaBar.Text = barkod;
                // OnBarkodSearch is async void and is not awaited here. If a search is still
                // running, its isSearching guard skips this one and the barcode just stays in the
                // search bar.
                OnBarkodSearch(this, EventArgs.Empty);
            };
            await Navigation.PushAsync(barkodOkumaSayfasi);
        }

        /// <summary>
        /// Copies an added row back into the entry controls so its values can be reviewed and its
        /// units reloaded. Only a Button whose CommandParameter is a FaturaDetayModel is handled.
        /// </summary>
        private async void OnDetayClicked(object sender, EventArgs e)
        {
            if (sender is Button button && button.CommandParameter is FaturaDetayModel fatura)
            {
                var KampanyaMudahale = Preferences.Default.Get<bool>("KampanyaMudahale", false);
                // Rows with a campaign code are blocked unless the KampanyaMudahale preference is
                // true. A null KosulKodu also differs from "" and is treated as a campaign row.
                if (!bool.Parse(KampanyaMudahale.ToString()) && fatura.KosulKodu != "")
                {
                    await DisplayAlert("Hata", "Kampanyaya uygulamış satıra detaydan inceleyebilirsiniz.", "Tamam");
                    return;
                }

                StokKoduLabel.Text = fatura.StokKodu;
                StokAdiLabel.Text = fatura.StokAdi;
                // Quantity and price show two decimals and VAT none, so a VAT rate of 18 shows
                // "18"; a null value shows "0".
                MiktarEntry.Text = fatura.Miktar?.ToString("N2") ?? "0";
                FiyatLabel.Text = fatura.Fiyat?.ToString("N2") ?? "0";
                KdvEntry.Text = fatura.KdvOrani?.ToString("N0") ?? "0";
                await LoadStokBirimleri(fatura.StokKodu);
            }
        }

        /// <summary>
        /// Deletes one added row on the server and then from the local list. The checks run in this
        /// order: the SatisIptal cancel permission, then a print count of 0, then campaign
        /// permission for campaign rows, then the user's confirmation.
        /// </summary>
        private async void OnSilClicked(object? sender, EventArgs e)
        {
            var SatisIptal = Preferences.Default.Get<bool>("SatisIptal", false);
            if (!bool.Parse(SatisIptal.ToString()))
            {
                await DisplayAlert("Hata", "Fatura İptal Yetkiniz bulunmamaktadır. Yöneticiniz ile görüşünüz.", "Tamam");
                return;
            }
            // Rows of a printed document are never deleted here; this alert goes through the
            // application's main page rather than this page.
            if (YazdirmaSayisi > 0)
            {
                await Application.Current.MainPage.DisplayAlert("Hata", "Yazdırılmış Evraktan satir silinemez. Yöneticiniz ile görüşünüz.", "Tamam");
                return;
            }
            if (sender is Button button && button.CommandParameter is FaturaDetayModel FaturaDetay)
            {
                var KampanyaMudahale = Preferences.Default.Get<bool>("KampanyaMudahale", false);
                if (!bool.Parse(KampanyaMudahale.ToString()) && FaturaDetay.KosulKodu != "")
                {
                    await DisplayAlert("Hata", "Kampanyaya Müdahale Yetkiniz bulunmamaktadır. Yöneticiniz ile görüşünüz.", "Tamam");
                    return;
                }

                // Nothing is sent unless the user picks "Evet".
                if (await DisplayAlert("Onay", "Bu Faturai silmek istediğinize emin misiniz?", "Evet", "Hayır"))
                {
                    string apiUrl = _apiUrl + "/api/Fatura/DeleteEvrakDetay";

                    var parameters = new Dictionary<string, string>
                    {
                        { "id", FaturaDetay.ID.ToString() },

                        { "kullaniciAdi", _kullaniciAdi },
                        { "lisansNumarasi", _lisansNumarasi },
                        { "sirketAdi", _sirketAdi },
                    };
                    // Joins key=value pairs with "&", e.g. id 42 gives
                    // "…/DeleteEvrakDetay?id=42&kullaniciAdi=…&lisansNumarasi=…&sirketAdi=…".
                    string queryString = apiUrl + "?" + string.Join("&", parameters.Select(p => $"{p.Key}={p.Value}"));
                    try
                    {
                        var handler = new HttpClientHandler();

                        using (var client = new HttpClient(handler))
                        {
                            client.Timeout = TimeSpan.FromSeconds(15);
                            var response = await client.DeleteAsync(queryString);



                            if (response.IsSuccessStatusCode)
                            {
                                await DisplayAlert("Başarılı", "Fatura başarıyla silindi.", "Tamam");
                                // The row leaves EklenenSatirlar only after the server confirms,
                                // and the totals are reloaded to match the remaining rows. A
                                // failed delete leaves both unchanged.
                                EklenenSatirlar.Remove(FaturaDetay);
                                await LoadToplamlarAsync();
                            }
                            else
                            {
                                var errorResponse = await response.Content.ReadAsStringAsync();
                                await DisplayAlert("Hata", "Fatura silinemedi: " + errorResponse, "Tamam");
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

        /// <summary>
        /// For a new document, a non-blank series asks for the next sequence number through
        /// LoadEvrakSiraNo; blank text and existing documents are ignored.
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
        /// Every change to the sequence entry reloads the document with EvrakYukle, including blank
        /// text and changes made in code, because TextChanged fires for both.
        /// </summary>
        private async void EvrakSiraEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            await EvrakYukle();
        }
        /// <summary>
        /// Always returns true, which cancels the platform's own back navigation. The page is
        /// popped only from the dispatched dialogs below, after the user answers Yes.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (Kaydedildimi)
            {
                // The override cannot await, so the dialog runs through the dispatcher after this
                // method has returned.
                Dispatcher.Dispatch(async () =>
                {
                    bool result = await DisplayAlert("Uyarı", "Evrak kaydedildi. Çıkmak istediğinize emin misiniz?", "Evet", "Hayır");
                    if (result)
                    {
                        await Application.Current.MainPage.Navigation.PopAsync();
                    }
                });
            }
            else
            {
                Dispatcher.Dispatch(async () =>
                {
                    bool result = await DisplayAlert("Uyarı", "Evrak kaydedilmedi. KAydedilmediği için silinecektir. Çıkmak istediğinize emin misiniz?", "Evet", "Hayır");
                    if (result)
                    {
                        // The unsaved document is deleted only when the sequence text parses as a
                        // long. DeleteEvrak can also stop for lack of permission or for a printed
                        // document, and the page is popped in every case once the user says Yes.
                        if (long.TryParse(EvrakSiraEntry.Text, out var evrakSira))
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
        /// Deletes a whole document on the server without asking, as used when leaving an unsaved
        /// page. It stops with an alert when the SatisIptal preference is false or the document has
        /// been printed. Only failures are reported; a success is silent.
        /// </summary>
        private async Task DeleteEvrak(string evrakSeri, long evrakSira, string alisSatisTipi, string evrakTipi, string normalIade)
        {
            var SatisIptal = Preferences.Default.Get<bool>("SatisIptal", false);
            if (!bool.Parse(SatisIptal.ToString()))
            {
                await Application.Current.MainPage.DisplayAlert("Hata", "Fatura İptal Yetkiniz bulunmamaktadır. Yöneticiniz ile görüşünüz.", "Tamam");
                return;
            }
            if (YazdirmaSayisi > 0)
            {
                await Application.Current.MainPage.DisplayAlert("Hata", "Yazdırılmış Evrak Silinemez. Yöneticiniz ile görüşünüz.", "Tamam");
                return;
            }
            // Only user, license and company are escaped; the series, sequence and type values go
            // in as passed.
            var apiUrl = $"{_apiUrl}/api/Fatura/DeleteEvrak?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&evrakSeri={evrakSeri}&evrakSira={evrakSira}&alisSatisTipi={alisSatisTipi}&evrakTipi={evrakTipi}&normalIade={normalIade}";
            try
            {
                var handler = new HttpClientHandler();

                using (var client = new HttpClient(handler))
                {
                    client.Timeout = TimeSpan.FromSeconds(15);
                    var response = await client.DeleteAsync(apiUrl);

                    // A non-success status shows the response body as the error text; an
                    // exception, including the 15-second timeout, shows its message.
                    if (!response.IsSuccessStatusCode)
                    {
                        var errorResponse = await response.Content.ReadAsStringAsync();
                        await Application.Current.MainPage.DisplayAlert("Hata", "Fatura silinemedi: " + errorResponse, "Tamam");
                    }
                }
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Hata", "Bir hata oluştu: " + ex.Message, "Tamam");
            }
        }

        /// <summary>
        /// Deletes the whole document after the user confirms, then reloads the totals on success.
        /// It checks the SatisIptal permission before asking, and its alerts appear on this page
        /// rather than on the main page.
        /// </summary>
        private async Task DeleteEvrakOnayAlarak(string evrakSeri, long evrakSira, string alisSatisTipi, string evrakTipi, string normalIade)
        {
            var SatisIptal = Preferences.Default.Get<bool>("SatisIptal", false);
            if (!bool.Parse(SatisIptal.ToString()))
            {
                await DisplayAlert("Hata", "Fatura İptal Yetkiniz bulunmamaktadır. Yöneticiniz ile görüşünüz.", "Tamam");
                return;
            }
            if (await DisplayAlert("Onay", "Bu Faturai silmek istediğinize emin misiniz?", "Evet", "Hayır"))
            {
                // The query takes the series and sequence from the two entry fields and the type
                // values from the page's fields.
                var apiUrl = $"{_apiUrl}/api/Fatura/DeleteEvrak?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&evrakSeri={EvrakSeriEntry.Text}&evrakSira={EvrakSiraEntry.Text}&alisSatisTipi={_alisSatisTipi}&evrakTipi={_evrakTipi}&normalIade={_normalIade}";

                try
                {
                    var handler = new HttpClientHandler();

                    using (var client = new HttpClient(handler))
                    {
                        client.Timeout = TimeSpan.FromSeconds(15);
                        var response = await client.DeleteAsync(apiUrl);

                        if (response.IsSuccessStatusCode)
                        {
                            await DisplayAlert("Başarılı", "Fatura başarıyla silindi.", "Tamam");
                            // Only the totals are reloaded; the rows in EklenenSatirlar are left
                            // as they are.
                            await LoadToplamlarAsync(); 
                        }
                        else
                        {
                            var errorResponse = await response.Content.ReadAsStringAsync();
                            await DisplayAlert("Hata", "Fatura silinemedi: " + errorResponse, "Tamam");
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
