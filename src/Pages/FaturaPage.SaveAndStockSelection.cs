/*
 * Handles line entry and saving on the invoice page. It posts a new line to the API, reloads the
 * header totals and lines from the API, and fills the line-entry controls when a stock item is
 * picked on one of three selection pages. KaydetFatura checks print count, permission, required
 * fields and document state before posting, then refreshes lines, totals and header locking in
 * that order and clears the entry fields. LoadToplamlarAsync copies the server's master record
 * into the page's total and header properties, falling back to defaults when the call fails or
 * returns nothing. A stored preference chooses the stock picker, and each picker hands the chosen
 * StokModel back through a StokSecildi handler that fills the labels, loads units and sets
 * discounts from the customer or from the discount API.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using MideTra.Models;
using MideTra.Pages.Fatura;
using MideTra.Pages.Stok;
using Newtonsoft.Json;

namespace MideTra.Pages
{
    public partial class FaturaPage : TabbedPage
    {
        /// <summary>
        /// Asks the campaign endpoint for a subtotal for the given document, campaign, customer and
        /// stock, and returns it as a double. It returns 0.0 when the call fails, the key is absent
        /// or the value isn't read as a number.
        /// </summary>
        private async Task<double> GetEvraktakiAraToplamFaturaAsync(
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
                // A new client with its own 15-second timeout is created for this call and
                // disposed afterwards, separate from the shared _client used for saving.
                using (HttpClient _httpClient = new HttpClient(new HttpClientHandler())
                {
                    Timeout = TimeSpan.FromSeconds(15.0)
                })
                {
                    // Only the three credential values go through Uri.EscapeDataString; the
                    // document and filter values are inserted into the query as given.
                    string url = $"{_apiUrl}/api/Kampanya/GetEvraktakiAraToplamFatura?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&evrakSeri={evrakSeri}&evrakSira={evrakSira}&tipi={tipi}&evrakTipi={evrakTipi}&kampanyaKodu={kampanyaKodu}&musteriKodu={musteriKodu}&stokKodu={stokKodu}";
                    HttpResponseMessage response = await _httpClient.GetAsync(url);
                    if (response.IsSuccessStatusCode)
                    {
                        string str = await response.Content.ReadAsStringAsync();
                        // With System.Text.Json, object-typed dictionary values come back as
                        // JsonElement, so the JsonElement branch below is the one normally taken.
                        Dictionary<string, object> dictionary = System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, object>>(str, new JsonSerializerOptions()
                        {
                            PropertyNameCaseInsensitive = true
                        });
                        object obj;
                        // The lookup uses the exact key "araToplam".
                        if (dictionary != null && dictionary.TryGetValue("araToplam", out obj))
                        {
                            // For example, a body of {"araToplam": 125.5} yields a numeric
                            // JsonElement, and TryGetDouble returns 125.5.
                            if (obj is JsonElement jsonElement)
                            {
                                double result;
                                if (jsonElement.TryGetDouble(out result))
                                    return result;
                            }
                            // The double and string branches handle a value already boxed as a
                            // double or as a string.
                            if (obj is double)
                            {
                                double num = (double)obj;
                                return num;
                            }
                            string s = obj as string;
                            double result1;
                            // double.TryParse uses the current culture, so how a string's decimal
                            // separator is read depends on the device settings.
                            if (s != null && double.TryParse(s, out result1))
                                return result1;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including a timeout, is shown to the user, and the method then
                // returns 0.0.
                await DisplayAlert("Hata", "Miktar verisi alınırken hata oluştu: " + ex.Message, "Tamam");
            }
            return 0.0;
        }

        /// <summary>
        /// Validates and posts one invoice line. The print and permission checks come first, then a
        /// re-entry guard, then the field and document-state checks, and finally the POST and the
        /// page refresh.
        /// </summary>
        private async Task KaydetFatura(FaturaKaydetRequest request)
        {
            // Reads the "FaturaDegistirme" preference, which defaults to false. A printed document
            // (YazdirmaSayisi above 0) without that right gets the permission message.
            if (!bool.Parse(Preferences.Default.Get<bool>("FaturaDegistirme", false).ToString()) && YazdirmaSayisi > 0)
            {
                await DisplayAlert("Hata", "Fatura Değiştirme Yetkiniz bulunmamaktadır. Yöneticiniz ile görüşünüz.", "Tamam");
            }
            else if (YazdirmaSayisi > 0)
            {
                // With the right granted, a printed document still stops here, so any print count
                // above 0 prevents saving. This alert is shown through the application's main page
                // rather than this page.
                await Microsoft.Maui.Controls.Application.Current.MainPage.DisplayAlert("Hata", "Yazdırılan evrak değiştirilemez. Yöneticiniz ile görüşünüz.", "Tamam");
            }
            else
            {
                // _eklemeYapiliyor prevents a second tap from starting a parallel save while one
                // is awaiting the network; the repeated call simply returns.
                if (_eklemeYapiliyor)
                    return;
                _eklemeYapiliyor = true;
                // The finally block re-enables the add button and clears the flag, so every path
                // below, including validation alerts and exceptions, restores it.
                ButtonSatirEkle.IsEnabled = false;
                try
                {
                    if (string.IsNullOrEmpty(request.StokKodu))
                    {
                        await DisplayAlert("Hata", "Stok Seçmelisiniz", "Tamam");
                    }
                    else
                    {
                        // Only exactly zero is rejected here; the quantity is not otherwise
                        // range-checked.
                        if (request.Miktar == 0.0)
                        {
                            await DisplayAlert("Hata", "Geçerli bir miktar girmelisiniz ve miktar 0 olamaz", "Tamam");
                        }
                        else if (string.IsNullOrEmpty(request.BirimKodu))
                        {
                            await DisplayAlert("Hata", "Birim Seçmelisiniz", "Tamam");
                        }
                        else if (Aktarildi)
                        {
                            // Aktarildi and Iptal are set by the last LoadToplamlarAsync, so they
                            // reflect the server state as of the latest refresh.
                            await DisplayAlert("Hata", "Bu Evrak Aktarılmış. İşlem Yapılamaz", "Tamam");
                        }
                        else if (Iptal)
                        {
                            await DisplayAlert("Hata", "Bu Evrak İptal Edilmiş. İşlem Yapılamaz", "Tamam");
                        }
                        else
                        {
                            // The shared _client receives its base address only once; later calls
                            // keep that address even if _apiUrl changes.
                            if (_client.BaseAddress == null)
                                _client.BaseAddress = new Uri(_apiUrl);
                            // The request is serialised with Newtonsoft.Json, unlike the
                            // System.Text.Json calls elsewhere in this file, so Newtonsoft naming
                            // and attribute rules apply to FaturaKaydetRequest.
                            StringContent content = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json");
                            HttpResponseMessage response = await _client.PostAsync("api/Fatura/EvrakKaydet", content);
                            if (response.IsSuccessStatusCode)
                            {
                                string content1 = await response.Content.ReadAsStringAsync();
                                // The response is read dynamically. A missing Message falls back
                                // to a fixed success text, and a missing KeyFieldValue falls back
                                // to an empty string.
                                dynamic obj = JsonConvert.DeserializeObject<dynamic>(content1);
                                string message = (string)(obj?.Message ?? "Fatura başarıyla kaydedildi.");
                                string keyFieldValue = (string)(obj?.KeyFieldValue ?? string.Empty);
                                await DisplayAlert("Başarılı", message, "Tamam");
                                // After a save, the lines are reloaded first, then the totals and
                                // header fields, then the header locking, and the entry fields are
                                // cleared last for the next line.
                                await LoadSatirlarAsync();
                                await LoadToplamlarAsync();
                                await EvrakUstBilgiKiilitlemeIslemleri();
                                await EkranSatirGirisiTemizle();
                            }
                            else
                            {
                                // On a non-success status, the raw response body is shown as the
                                // error text.
                                string content2 = await response.Content.ReadAsStringAsync();
                                await DisplayAlert("Hata", "Fatura kaydedilemedi: " + content2, "Tamam");
                            }
                        }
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
        }

        /// <summary>
        /// Resets the line-entry controls after a save: the search text, the placeholder image and
        /// the labels are cleared, and the price, VAT, four discount and quantity fields are set to
        /// "0". The method awaits nothing, so it completes synchronously.
        /// </summary>
        private async Task EkranSatirGirisiTemizle()
        {
            StokAramaBar.Text = "";
            StokImage.Source = (ImageSource)"noproductmavi.png";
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
            // Focus returns to the search bar only when a barcode reader is in use, so the next
            // scan lands there.
            if (!isBarkodOkuyucuKullaniyor)
                return;
            StokAramaBar.Focus();
        }

        /// <summary>
        /// Because this is async void, the caller cannot observe exceptions, so each load method
        /// catches and shows its own errors. Totals load first, then lines, then header locking.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await LoadToplamlarAsync();
            await LoadSatirlarAsync();
            await EvrakUstBilgiKiilitlemeIslemleri();
        }

        /// <summary>
        /// Fetches the document master record and copies its totals, status flags, print count,
        /// dates and header codes into the page properties that the save checks and the header use.
        /// </summary>
        private async Task LoadToplamlarAsync()
        {
            try
            {
                using (HttpClient httpClient = new HttpClient(new HttpClientHandler())
                {
                    Timeout = TimeSpan.FromSeconds(15.0)
                })
                {
                    // The document identity is read from the series, sequence and customer
                    // controls at call time; only the credentials are escaped.
                    HttpResponseMessage response = await httpClient.GetAsync($"{_apiUrl}/api/Fatura/GetEvrakMaster" + $"?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}" + $"&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}" + $"&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}" + $"&evrakSeri={EvrakSeriEntry.Text}" + $"&evrakSira={EvrakSiraEntry.Text}" + $"&musteriKodu={MusteriKoduLabel.Text}" + $"&alisSatisTipi={_alisSatisTipi}" + $"&evrakTipi={_evrakTipi}" + $"&normalIade={_normalIade}");
                    if (response.IsSuccessStatusCode)
                    {
                        string content = await response.Content.ReadAsStringAsync();
                        FaturaMasterModel faturaMasterModel = JsonConvert.DeserializeObject<FaturaMasterModel>(content);
                        if (faturaMasterModel != null)
                        {
                            // Each nullable field falls back to a default: 0.0 for amounts, false
                            // for flags, 0 for the print count, today's date for dates, "0" for
                            // warehouse and special code, "TL" for currency and "ACIK" for payment
                            // type.
                            IskontosuzAraToplam = faturaMasterModel.IskontosuzAraToplam ?? 0.0;
                            AraToplam = faturaMasterModel.AraToplam ?? 0.0;
                            IskontoToplami = faturaMasterModel.UrunIskontosuToplami ?? 0.0;
                            KDVToplami = faturaMasterModel.KDVTutari ?? 0.0;
                            GenelToplam = faturaMasterModel.GenelToplam ?? 0.0;
                            Aktarildi = faturaMasterModel.Aktarildi ?? false;
                            Iptal = faturaMasterModel.Iptal ?? false;
                            YazdirmaSayisi = faturaMasterModel.YazdirmaSayisi ?? 0;
                            EvrakUstBilgiTarihi = faturaMasterModel.Tarih ?? DateTime.Today;
                            EvrakUstBilgiTeslimTarihi = faturaMasterModel.TeslimTarihi ?? DateTime.Today;
                            EvrakUstBilgiOdemeTarihi = faturaMasterModel.OdemeTarihi ?? DateTime.Today;
                            EvrakUstBilgiDepoKodu = faturaMasterModel.DepoKodu ?? "0";
                            EvrakUstBilgiDovizKodu = faturaMasterModel.DovizKodu ?? "TL";
                            EvrakUstBilgiOdemeTipi = faturaMasterModel.OdemeTipi ?? "ACIK";
                            EvrakUstBilgiOzelKodu = faturaMasterModel.OzelKod ?? "0";
                        }
                        else
                        {
                            // A body that deserialises to null, such as the literal null, resets
                            // every property to the same defaults used for missing fields.
                            IskontosuzAraToplam = 0.0;
                            AraToplam = 0.0;
                            IskontoToplami = 0.0;
                            KDVToplami = 0.0;
                            GenelToplam = 0.0;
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
                        // A non-success status also resets everything to defaults. KaydetFatura's
                        // print, transfer and cancel checks then see those states as clear.
                        IskontosuzAraToplam = 0.0;
                        AraToplam = 0.0;
                        IskontoToplami = 0.0;
                        KDVToplami = 0.0;
                        GenelToplam = 0.0;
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
                // An exception leaves the properties at their previous values, whereas a
                // non-success status resets them.
                await DisplayAlert("Hata", "Bir hata oluştu: " + ex.Message, "Tamam");
            }
        }

        private async void ShowSatirDetay()
        {
            _ = DisplayAlert("Detay", "Satır detayına gidecek.", "Tamam");
        }

        /// <summary>
        /// Refreshes the lines, totals and header locking in the same order used after a save.
        /// </summary>
        private async void SilSatir(StokSatirModel satir)
        {
            await LoadSatirlarAsync();
            await LoadToplamlarAsync();
            await EvrakUstBilgiKiilitlemeIslemleri();
        }

        /// <summary>
        /// Picks the stock selection page from the "AndroidStokMenu" preference. "KATEGORI" opens
        /// the categorised page and "MIKTAR" the quantity page; "STOK", an unset value or any other
        /// value opens the uncategorised page.
        /// </summary>
        private async void OnStokSecClicked(object sender, EventArgs e)
        {
            string str = Preferences.Default.Get<string>("AndroidStokMenu", "STOK");
            if (str == "STOK")
                StokSecKategorisizPageAc();
            else if (str == "KATEGORI")
                StokSecKategoriliPageAc();
            else if (str == "MIKTAR")
                StokSecMiktarliPageAc();
            else
                StokSecKategorisizPageAc();
        }

        /// <summary>
        /// Opens the quantity-based picker. The three picker methods build the same defaults and
        /// the same StokSecildi handler and differ only in the page type they create.
        /// </summary>
        private async void StokSecMiktarliPageAc()
        {
            // These defaults apply when a picker has no selection: "ACIK" payment type, an empty
            // special code and "TL" currency.
            string odemeTipi = "ACIK";
            string ozelKod = "";
            string dovizTipi = "TL";
            if (OdemeTipiPicker.SelectedItem != null)
                odemeTipi = OdemeTipiPicker.SelectedItem.ToString();
            if (OzelKodPicker.SelectedItem != null)
                ozelKod = OzelKodPicker.SelectedItem.ToString();
            if (DovizTipiPicker.SelectedItem != null)
                dovizTipi = DovizTipiPicker.SelectedItem.ToString();
            // The pages take the sale flag as an int, which is 1 when _alisSatisTipi is "SATIS"
            // and 0 otherwise.
            int _isSatis = 0;
            if (_alisSatisTipi == "SATIS")
                _isSatis = 1;
            StokSecMiktarliPage stokSecKategorisizPage = new StokSecMiktarliPage(_lisansNumarasi, _kullaniciAdi, _sirketAdi, _musteriKodu, dovizTipi, secilenDepoNo, _isSatis, _alisSatisTipi, _evrakTipi, odemeTipi, ozelKod);
            // The handler is attached before the page is pushed, so it is already registered when
            // the picker raises StokSecildi. It writes directly to this page's entry controls.
            stokSecKategorisizPage.StokSecildi += async secilenStok =>
            {
                StokImage.Source = (ImageSource)secilenStok.StokResmi;
                StokKoduLabel.Text = secilenStok.StokKodu;
                StokAdiLabel.Text = secilenStok.StokAdi;
                FiyatLabel.Text = secilenStok.Fiyat.ToString("N2");
                StokAnaBirimi.Text = secilenStok.StokSeviyesiBirimi;
                KdvEntry.Text = secilenStok.KdvOrani.ToString();
                StokAciklamaLabel.Text = secilenStok.Aciklama;
                // The unit list for the chosen stock code is awaited before the discounts are set.
                await LoadStokBirimleri(secilenStok.StokKodu);
                // Customer-level rates take priority when the first rate is above 0: three rates
                // are copied in N2 format and the fourth is set to "0". For example, customer
                // rates 5, 2 and 0 show as 5.00, 2.00, 0.00 and "0". Otherwise the rates come from
                // the discount API.
                if (_musteriDetay.IskontoOrani > 0.0)
                {
                    Iskonto1.Text = _musteriDetay.IskontoOrani.ToString("N2");
                    Iskonto2.Text = _musteriDetay.IskontoOrani2.ToString("N2");
                    Iskonto3.Text = _musteriDetay.IskontoOrani3.ToString("N2");
                    Iskonto4.Text = "0";
                }
                else
                    await LoadIskontoBilgileri(secilenStok);
                // The quantity starts at 1 for every newly picked stock.
                MiktarEntry.Text = "1";
                // These change notifications pass the controls' names as property names.
                OnPropertyChanged("StokKoduLabel");
                OnPropertyChanged("StokAdiLabel");
                OnPropertyChanged("FiyatLabel");
                OnPropertyChanged("KdvEntry");
            };
            await Navigation.PushAsync(stokSecKategorisizPage);
        }

        /// <summary>
        /// Follows the same flow as the quantity picker but opens StokSecKategorisizPage, which is
        /// also the fallback choice in OnStokSecClicked.
        /// </summary>
        private async void StokSecKategorisizPageAc()
        {
            string odemeTipi = "ACIK";
            string ozelKod = "";
            string dovizTipi = "TL";
            if (OdemeTipiPicker.SelectedItem != null)
                odemeTipi = OdemeTipiPicker.SelectedItem.ToString();
            if (OzelKodPicker.SelectedItem != null)
                ozelKod = OzelKodPicker.SelectedItem.ToString();
            if (DovizTipiPicker.SelectedItem != null)
                dovizTipi = DovizTipiPicker.SelectedItem.ToString();
            int _isSatis = 0;
            if (_alisSatisTipi == "SATIS")
                _isSatis = 1;
            StokSecKategorisizPage stokSecKategorisizPage = new StokSecKategorisizPage(_lisansNumarasi, _kullaniciAdi, _sirketAdi, _musteriKodu, dovizTipi, secilenDepoNo, _isSatis, _alisSatisTipi, _evrakTipi, odemeTipi, ozelKod);
            stokSecKategorisizPage.StokSecildi += async secilenStok =>
            {
                StokImage.Source = (ImageSource)secilenStok.StokResmi;
                StokKoduLabel.Text = secilenStok.StokKodu;
                StokAdiLabel.Text = secilenStok.StokAdi;
                FiyatLabel.Text = secilenStok.Fiyat.ToString("N2");
                StokAnaBirimi.Text = secilenStok.StokSeviyesiBirimi;
                KdvEntry.Text = secilenStok.KdvOrani.ToString();
                StokAciklamaLabel.Text = secilenStok.Aciklama;
                await LoadStokBirimleri(secilenStok.StokKodu);
                if (_musteriDetay.IskontoOrani > 0.0)
                {
                    Iskonto1.Text = _musteriDetay.IskontoOrani.ToString("N2");
                    Iskonto2.Text = _musteriDetay.IskontoOrani2.ToString("N2");
                    Iskonto3.Text = _musteriDetay.IskontoOrani3.ToString("N2");
                    Iskonto4.Text = "0";
                }
                else
                    await LoadIskontoBilgileri(secilenStok);
                MiktarEntry.Text = "1";
                OnPropertyChanged("StokKoduLabel");
                OnPropertyChanged("StokAdiLabel");
                OnPropertyChanged("FiyatLabel");
                OnPropertyChanged("KdvEntry");
            };
            await Navigation.PushAsync(stokSecKategorisizPage);
        }

        /// <summary>
        /// Follows the same flow but opens the category-based StokSecPage.
        /// </summary>
        private async void StokSecKategoriliPageAc()
        {
            string odemeTipi = "ACIK";
            string ozelKod = "";
            string dovizTipi = "TL";
            if (OdemeTipiPicker.SelectedItem != null)
                odemeTipi = OdemeTipiPicker.SelectedItem.ToString();
            if (OzelKodPicker.SelectedItem != null)
                ozelKod = OzelKodPicker.SelectedItem.ToString();
            if (DovizTipiPicker.SelectedItem != null)
                dovizTipi = DovizTipiPicker.SelectedItem.ToString();
            int _isSatis = 0;
            if (_alisSatisTipi == "SATIS")
                _isSatis = 1;
            StokSecPage stokSecPage = new StokSecPage(_lisansNumarasi, _kullaniciAdi, _sirketAdi, _musteriKodu, dovizTipi, secilenDepoNo, _isSatis, _alisSatisTipi, _evrakTipi, odemeTipi, ozelKod);
            stokSecPage.StokSecildi += async secilenStok =>
            {
                StokImage.Source = (ImageSource)secilenStok.StokResmi;
                StokKoduLabel.Text = secilenStok.StokKodu;
                StokAdiLabel.Text = secilenStok.StokAdi;
                FiyatLabel.Text = secilenStok.Fiyat.ToString("N2");
                StokAnaBirimi.Text = secilenStok.StokSeviyesiBirimi;
                KdvEntry.Text = secilenStok.KdvOrani.ToString();
                StokAciklamaLabel.Text = secilenStok.Aciklama;
                await LoadStokBirimleri(secilenStok.StokKodu);
                if (_musteriDetay.IskontoOrani > 0.0)
                {
                    Iskonto1.Text = _musteriDetay.IskontoOrani.ToString("N2");
                    Iskonto2.Text = _musteriDetay.IskontoOrani2.ToString("N2");
                    Iskonto3.Text = _musteriDetay.IskontoOrani3.ToString("N2");
                    Iskonto4.Text = "0";
                }
                else
                    await LoadIskontoBilgileri(secilenStok);
                MiktarEntry.Text = "1";
                OnPropertyChanged("StokKoduLabel");
                OnPropertyChanged("StokAdiLabel");
                OnPropertyChanged("FiyatLabel");
                OnPropertyChanged("KdvEntry");
            };
            await Navigation.PushAsync(stokSecPage);
        }

        /// <summary>
        /// Posts the customer details and the chosen stock to the discount-check endpoint and
        /// writes up to four returned rates into the discount fields.
        /// </summary>
        private async Task LoadIskontoBilgileri(StokModel secilenStok)
        {
            try
            {
                using (HttpClient httpClient = new HttpClient(new HttpClientHandler())
                {
                    Timeout = TimeSpan.FromSeconds(15.0)
                })
                {
                    // The relative endpoint path resolves against _apiUrl, with the credentials in
                    // the query string and the data as a JSON body.
                    httpClient.BaseAddress = new Uri(_apiUrl);
                    // The customer model carries the stock's discount code. _ilIlce fills both the
                    // province and district fields, and _unvan fills both title fields.
                    var data = new
                    {
                        MusteriDetay = new MusteriDetayModel()
                        {
                            MusteriKodu = _musteriKodu,
                            Il = _ilIlce,
                            Ilce = _ilIlce,
                            Adres = _adres,
                            Unvan = _unvan,
                            Unvan2 = _unvan,
                            IskontoKodu = secilenStok.IskontoKodu
                        },
                        Stok = secilenStok
                    };
                    // A null naming policy keeps the C# property names as written, and null
                    // properties are left out of the body.
                    var options = new JsonSerializerOptions()
                    {
                        PropertyNamingPolicy = null,
                        DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull
                    };
                    StringContent content = new StringContent(System.Text.Json.JsonSerializer.Serialize(data, options), Encoding.UTF8, "application/json");
                    HttpResponseMessage response = await httpClient.PostAsync($"api/IskontoKontrol/Kontrol?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}", content);
                    if (response.IsSuccessStatusCode)
                    {
                        string str = await response.Content.ReadAsStringAsync();
                        var options1 = (JsonSerializerOptions)null;
                        // The response must be a flat object of numeric values; a non-numeric
                        // value makes deserialisation throw, which ends in the error alert.
                        Dictionary<string, double> dictionary = System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, double>>(str, options1);
                        // Keys are matched exactly in upper case, and a missing key shows "0" in
                        // that field.
                        Iskonto1.Text = dictionary.ContainsKey("ISKONTO1") ? dictionary["ISKONTO1"].ToString("N2") : "0";
                        Iskonto2.Text = dictionary.ContainsKey("ISKONTO2") ? dictionary["ISKONTO2"].ToString("N2") : "0";
                        Iskonto3.Text = dictionary.ContainsKey("ISKONTO3") ? dictionary["ISKONTO3"].ToString("N2") : "0";
                        Iskonto4.Text = dictionary.ContainsKey("ISKONTO4") ? dictionary["ISKONTO4"].ToString("N2") : "0";
                    }
                }
            }
            catch (Exception ex)
            {
                // On an exception the discount fields keep their previous contents; a non-success
                // status leaves them unchanged without any alert.
                await DisplayAlert("Hata", "Bir hata oluştu: " + ex.Message, "Tamam");
            }
        }
    }
}
