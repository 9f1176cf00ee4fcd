/*
 * Validates a single stock line, posts it to a remote API, then reloads the order document's
 * totals and header state and fills the line-entry fields from one of three stock selection pages.
 * KaydetSiparis checks a stored preference, the print count, a re-entry flag and the
 * Aktarildi/Iptal states before posting. After a successful post it reloads lines with
 * LoadSatirlarAsync, totals with LoadToplamlarAsync and header locking, in that order, then
 * recomputes the vade day and clears the entry fields. LoadToplamlarAsync refreshes
 * YazdirmaSayisi, Aktarildi and Iptal, so the guards in KaydetSiparis act on values from the last
 * reload. The AndroidStokMenu preference picks the stock picker page, and each picker receives the
 * header's payment type, special code and currency and writes its selection back into the entry
 * fields through a callback.
 */
using System.Threading.Tasks;
using Android.Content;
using Android.Database.Sqlite;
using Java.Interop;
using Microcharts;
using Microcharts.Maui;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Storage;
using MideTra.Models;
using Newtonsoft.Json;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Runtime.InteropServices.JavaScript;
using System.Text;
using System.Text.Json;
using Application = Microsoft.Maui.Controls.Application;
using Color = Microsoft.Maui.Graphics.Color;
using DateTime = System.DateTime;

namespace MideTra.Pages
{
    public partial class SiparisPage : TabbedPage
    {
        /// <summary>
        /// Posts one line request to api/Siparis/EvrakKaydet through the shared _client field. With
        /// ekranGirisBilgileriTemizlensinmi false, a successful post shows nothing and leaves the
        /// screen as it is. With true, it shows the server message, reloads lines, totals and
        /// header locking, re-derives the vade day and clears the entry fields. Exceptions raised
        /// inside the try block are shown as alerts and are not passed to the caller.
        /// </summary>
        private async Task KaydetSiparis(SiparisKaydetRequest request,bool ekranGirisBilgileriTemizlensinmi)
        {
            // When the SiparisDegistirme preference is false, or was never stored (the default is
            // false), a document with at least one print is rejected with the permission message.
            if (!bool.Parse(Preferences.Default.Get<bool>("SiparisDegistirme", false).ToString()))
            {
                if (YazdirmaSayisi > 0)
                {
                    await DisplayAlert("Hata", "Siparis De?i?tirme Yetkiniz bulunmamaktadir. Yoneticiniz ile gorusunuz.", "Tamam");
                    return;
                }
            }
            // This check does not depend on the preference, so any print count above zero stops
            // the save whatever SiparisDegistirme holds.
            if (YazdirmaSayisi>0)
            {
                await Application.Current.MainPage.DisplayAlert("Hata", "Yazd?r?lan evrak de?i?tirilemez. Yoneticiniz ile gorusunuz.", "Tamam");
                return;
            }

            // A second tap while a post is in flight returns silently. The earlier checks return
            // before the flag is set, so they never leave it stuck at true.
            if (_eklemeYapiliyor) return;
            _eklemeYapiliyor = true;
            ButtonSatirEkle.IsEnabled = false;

            // Because the flag reset and button re-enable sit in finally, every validation return
            // below also clears _eklemeYapiliyor and re-enables ButtonSatirEkle.
            try
            {
                if (string.IsNullOrEmpty(request.StokKodu))
                {
                    await DisplayAlert("Hata", "Stok Seçmelisiniz", "Tamam");
                    return;
                }
                // Only an exact zero is rejected here. Every other value, including a negative
                // one, is sent to the server.
                if (request.Miktar==0)
                {
                    await DisplayAlert("Hata", "geçerli bir miktar girmelisiniz ve miktar 0 olamaz", "Tamam");
                    return;
                }
                if (string.IsNullOrEmpty(request.BirimKodu))
                {
                    await DisplayAlert("Hata", "Birim Seçmelisiniz", "Tamam");
                    return;
                }
                // Aktarildi and Iptal hold whatever LoadToplamlarAsync stored on the last reload,
                // not a fresh server state.
                if (Aktarildi)
                {
                    await DisplayAlert("Hata", "Bu Evrak Aktar?lm??. ??lem Yap?lamaz", "Tamam");
                    return;
                }
                if (Iptal)
                {
                    await DisplayAlert("Hata", "Bu Evrak Ä°ptal EdilmiÅŸ. Ä°ÅŸlem YapÄ±lamaz", "Tamam");
                    return;
                }

                // HttpClient accepts a BaseAddress only before its first request. Setting it once
                // here, while it is still null, lets the relative path in PostAsync resolve
                // against _apiUrl.
                if (_client.BaseAddress == null)
                    _client.BaseAddress = new Uri(_apiUrl);

                // Newtonsoft serializes the request with its property names unchanged by default
                // and sends the result as a UTF-8 JSON body.
                var jsonContent = new StringContent(
                    JsonConvert.SerializeObject(request),
                    Encoding.UTF8,
                    "application/json");

                var response = await _client.PostAsync("api/Siparis/EvrakKaydet",jsonContent);

                if (response.IsSuccessStatusCode)
                {
                    // The body is parsed as dynamic. Message and KeyFieldValue are used when
                    // present, and the fixed success text or an empty string takes their place
                    // when they are null.
                    var result = JsonConvert.DeserializeObject<dynamic>(await response.Content.ReadAsStringAsync());
                    string message = result?.Message ?? "Siparis baÅŸarÄ±yla kaydedildi.";
                    string adi = result?.KeyFieldValue ?? string.Empty;

                    if (ekranGirisBilgileriTemizlensinmi)
                    {
                        await DisplayAlert("BaÅŸarÄ±lÄ±", message, "Tamam");
                        // Totals are reloaded after the lines and before header locking. The
                        // totals reload is the step that refreshes the header fields and the
                        // print, transfer and cancel flags.
                        await LoadSatirlarAsync(); // Sat?rlar? yeniden y?kle
                        await LoadToplamlarAsync();
                        await EvrakUstBilgiKilitlemeIslemleri();
                        // Evrak tarihine gore vade tarihini otomatik hesapla
                        try
                        {
                            // The vade day is snapped to the nearest fixed option by absolute
                            // distance. OrderBy is stable, so on a tie the earlier, smaller option
                            // wins: a value of 105 is 15 away from both 90 and 120 and picks 90.
                            var vadeSecenekleri = new[] { 0, 15, 30, 45, 60, 90, 120 };
                            if (YeniEvrakmi)
                            {
                                // A null _musteriDetay or a null OrtalamaVade gives 0 days.
                                // Math.Round rounds half to even, so 37.6 becomes 38 and picks 45
                                // (7 away, against 8 for 30), while 22.5 becomes 22 and picks 15.
                                int ort = (int)Math.Round(Convert.ToDouble(_musteriDetay?.OrtalamaVade ?? 0));
                                int hedefGun = vadeSecenekleri.OrderBy(a => Math.Abs(a - ort)).First();
                                _seciliVadeGun = hedefGun;
                                if (VadeGunPicker != null)
                                    VadeGunPicker.SelectedItem = hedefGun.ToString();

                                // For a new document the payment date is set to the evrak date
                                // plus the chosen days. For example, with 45 chosen, OdemeTarihi
                                // and its picker move 45 days past the evrak date.
                                DateTime baseEvrak = EvrakTarihiPicker?.Date ?? DateTime.Today;
                                DateTime vadeTarihi = baseEvrak.AddDays(_seciliVadeGun);
                                OdemeTarihi = vadeTarihi;
                                if (OdemeTarihiPicker != null)
                                    OdemeTarihiPicker.Date = vadeTarihi;
                            }
                            else
                            {
                                // For an existing document the payment date is kept. Only the
                                // current gap between the payment and evrak dates is snapped for
                                // VadeGunPicker, so a 50-day gap shows as 45 (5 away, against 10
                                // for 60).
                                DateTime baseEvrak = EvrakTarihiPicker?.Date ?? DateTime.Today;
                                DateTime currentOdeme = OdemeTarihiPicker?.Date ?? baseEvrak;
                                int farkGun = (int)Math.Round((currentOdeme - baseEvrak).TotalDays);
                                int uygun = vadeSecenekleri.OrderBy(a => Math.Abs(a - farkGun)).First();
                                _seciliVadeGun = uygun;
                                if (VadeGunPicker != null)
                                    VadeGunPicker.SelectedItem = uygun.ToString();
                            }
                        }
                        catch { }
                        // The entry fields are still cleared if the vade step throws, because that
                        // step's exceptions are caught and dropped just above.
                        await EkranSatirGirisiTemizle();
                    }
                }
                else
                {
                    // On a non-success status the raw response body is shown in the alert text,
                    // and the entry fields are left unchanged.
                    string error = await response.Content.ReadAsStringAsync();
                    await DisplayAlert("Hata", "Siparis kaydedilemedi: " + error, "Tamam");
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Hata", "Bir hata oluÅŸtu: " + ex.Message, "Tamam");
            }
            finally
            {
                // This runs on every exit from the try block, including the validation returns and
                // the exception path.
                _eklemeYapiliyor = false;
                ButtonSatirEkle.IsEnabled = true;
            }

        }

        /// <summary>
        /// Resets the stock, price, VAT, four discount and two quantity fields to the placeholder
        /// image and "0" texts. BirimKoduPicker, AciklamaEntry and StokAnaBirimi are left as they
        /// were.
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
            MFMiktarEntry.Text = "0";

            // Focus goes back to StokAramaBar only when isBarkodOkuyucuKullaniyor is true, so the
            // next input lands in the search bar.
            if (isBarkodOkuyucuKullaniyor == true)
            {
                StokAramaBar.Focus();
            }
        }


        

        /// <summary>
        /// Fetches the document master from GetEvrakMaster and copies its totals, flags and header
        /// values into page properties. A null model and a non-success status both reset every
        /// value to the same defaults: zeros, false, today, "0", "TL", "ACIK" and "0". Each null
        /// field in a returned model falls back to that same default on its own. An exception,
        /// including the 15-second timeout, only shows an alert and leaves the previous values in
        /// place.
        /// </summary>
        private async Task LoadToplamlarAsync()
        {
            try
            {
                var handler = new HttpClientHandler();

                // This local client hides the _client field and is disposed after the call. It has
                // no BaseAddress, so the URL below is built as an absolute address from _apiUrl.
                using (var _client = new HttpClient(handler))
                {
                    _client.Timeout = TimeSpan.FromSeconds(15);
                    // The three identity values are URI-escaped, with null becoming an empty
                    // string. The document keys and type fields are placed into the query as they
                    // are.
                    var response = await _client.GetAsync($"{_apiUrl}/api/Siparis/GetEvrakMaster?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&evrakSeri={EvrakSeriEntry.Text}&evrakSira={EvrakSiraEntry.Text}&musteriKodu={MusteriKoduLabel.Text}&alisSatisTipi={_alisSatisTipi}&evrakTipi={_evrakTipi}&normalIade={_normalIade}");

                    if (response.IsSuccessStatusCode)
                    {
                        var jsonContent = await response.Content.ReadAsStringAsync();
                        var model = JsonConvert.DeserializeObject<SiparisMasterModel>(jsonContent);

                        if (model != null)
                        {
                            IskontosuzAraToplam = model.IskontosuzAraToplam ?? 0;
                            AraToplam = model.AraToplam ?? 0;
                            IskontoToplami = model.UrunIskontosuToplami ?? 0;
                            KDVToplami = model.KDVTutari ?? 0;
                            GenelToplam = model.GenelToplam ?? 0;
                            Aktarildi = model.Aktarildi ?? false;
                            Iptal = model.Iptal ?? false;
                            // These three values feed the guards at the top of KaydetSiparis.
                            YazdirmaSayisi = model.YazdirmaSayisi ?? 0;
                            EvrakUstBilgiTarihi = model.Tarih ?? DateTime.Today;
                            EvrakUstBilgiTeslimTarihi = model.TeslimTarihi ?? DateTime.Today;
                            EvrakUstBilgiOdemeTarihi = model.OdemeTarihi ?? DateTime.Today;
                            EvrakUstBilgiDepoKodu = model.DepoKodu ?? "0";
                            EvrakUstBilgiDovizKodu = model.DovizKodu ?? "TL";
                            EvrakUstBilgiOdemeTipi = model.OdemeTipi ?? "ACIK";
                            EvrakUstBilgiOzelKodu = model.OzelKod ?? "0";
                        }
                        else
                        {
                            // Reset values if no data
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
                        // Reset values if no data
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
                await DisplayAlert("Hata", "Bir hata oluÅŸtu: " + ex.Message, "Tamam");
            }
        }


        /// <summary>
        /// Shows a fixed alert and does not navigate anywhere.
        /// </summary>
        private async void ShowSatirDetay()
        {
            DisplayAlert("Detay", "Satır detayına gidecek.", "Tamam");
        }

        /// <summary>
        /// Refreshes lines, totals and header locking in the same order used after a successful
        /// save.
        /// </summary>
        private async void SilSatir(StokSatirModel satir)
        {
            await LoadSatirlarAsync(); // Satırları yeniden yükle
            await LoadToplamlarAsync();
            await EvrakUstBilgiKilitlemeIslemleri(); // Ekrani Tekrar Kilitle
        }

        /// <summary>
        /// Picks the picker page from the AndroidStokMenu preference. STOK, which is also the
        /// default when nothing is stored, opens the kategorisiz page, KATEGORI opens the
        /// kategorili page and MIKTAR opens the miktarli page. The comparison is exact and
        /// case-sensitive, so any other value falls back to the kategorisiz page.
        /// </summary>
        private async void OnStokSecClicked(object sender, EventArgs e)
        {
            string stokMenu = Preferences.Default.Get<string>("AndroidStokMenu", "STOK");

            if (stokMenu == "STOK")
            {
                StokSecKategorisizPageAc();
            }
            else if (stokMenu == "KATEGORI")
            {
                StokSecKategoriliPageAc();
            }
            else if (stokMenu == "MIKTAR")
            {
                StokSecMiktarliPageAc();
            }
            else
            {
                // Varsayılan olarak kategorisiz sayfa
                StokSecKategorisizPageAc();
            }
        }

        /// <summary>
        /// Opens the miktarli picker. Its OnSatirEkle callback supplies the stock together with the
        /// quantities, unit, four discounts and description. The callback fills the entry fields
        /// and then adds the line through EkleSatir without a separate tap. When no header value
        /// has been picked, "ACIK", "0" and "TL" are used.
        /// </summary>
        private async void StokSecMiktarliPageAc()
        {
            try
            {
                // Evrak üst bilgi ödeme tipi, özel kod ve doviz tipi info bolumunden alinir
                string odemeTipi = "ACIK";
                string ozelKod = "0";
                string dovizTipi = "TL";
                if (OdemeTipiPicker.SelectedItem != null)
                    odemeTipi = OdemeTipiPicker.SelectedItem.ToString();
                if (OzelKodPicker.SelectedItem != null)
                    ozelKod = OzelKodPicker.SelectedItem.ToString();
                if (DovizTipiPicker.SelectedItem != null)
                    dovizTipi = DovizTipiPicker.SelectedItem.ToString();

                // The price type is 1 only for "SATIS". Any other value, null included, gives 0.
                int fiyatTipi = _alisSatisTipi == "SATIS" ? 1 : 0;
                var hizliPage = new StokSecMiktarliSiparisPage(
                    _lisansNumarasi,
                    _kullaniciAdi,
                    _sirketAdi,
                    _musteriKodu,
                    dovizTipi: dovizTipi,
                    depoNo: secilenDepoNo,
                    tipi: fiyatTipi,
                    musteriDetay: _musteriDetay,
                    evrakSeri: EvrakSeriEntry?.Text ?? "",
                    evrakSira: EvrakSiraEntry?.Text ?? "",
                    alisSatisTipi: _alisSatisTipi,
                    evrakTipi: _evrakTipi,
                    odemeTipi: odemeTipi,
                    ozelKod: ozelKod
                );

                hizliPage.OnSatirEkle = async (stok, miktar, mfMiktar, birim, isk1, isk2, isk3, isk4,aciklama) =>
                {
                    // Hızlı Ekle sayfasından seçilen değerleri ana ekrana doldur
                    StokImage.Source = stok.StokResmi;
                    StokKoduLabel.Text = stok.StokKodu;
                    StokAdiLabel.Text = stok.StokAdi;
                    StokAciklamaLabel.Text = stok.Aciklama;
                    // The main unit falls back to the stock's BirimKodu when StokSeviyesiBirimi is
                    // null, empty or whitespace.
                    StokAnaBirimi.Text = string.IsNullOrWhiteSpace(stok.StokSeviyesiBirimi) ? stok.BirimKodu : stok.StokSeviyesiBirimi;
                    FiyatLabel.Text = stok.Fiyat.ToString("N2");
                    KdvEntry.Text = stok.KdvOrani.ToString();

                    MiktarEntry.Text = miktar.ToString();                    
                    MFMiktarEntry.Text = mfMiktar.ToString();

                    Iskonto1.Text = isk1.ToString();
                    Iskonto2.Text = isk2.ToString();
                    Iskonto3.Text = isk3.ToString();
                    Iskonto4.Text = isk4.ToString();

                    // Hızlı Ekle sayfasından gelen açıklamayı ana ekrana aktar
                    if (!string.IsNullOrWhiteSpace(aciklama))
                    {
                        // The description is trimmed and cut to its first 50 characters, so a
                        // 60-character text keeps its first 50. A blank description leaves
                        // AciklamaEntry unchanged.
                        var trimmed = aciklama.Trim();
                        if (trimmed.Length > 50) trimmed = trimmed.Substring(0, 50);
                        if (AciklamaEntry != null) AciklamaEntry.Text = trimmed;
                    }

                    // Önce ilgili stoğun birimlerini yükle, sonra seçimi ata
                    await LoadStokBirimleri(stok.StokKodu);
                    // Units are loaded first because the match is searched in BirimListesi. When
                    // no unit has the given BirimKodu, the picker keeps its current selection.
                    BirimKoduPicker.SelectedItem = BirimListesi.FirstOrDefault(b => b.BirimKodu == birim.BirimKodu) ?? BirimKoduPicker.SelectedItem;

                    // Satırı ekle
                    EkleSatir();
                };

                // Awaiting PushAsync waits only for the navigation. The callback runs later, when
                // the child page calls it, and is outside this try/catch.
                await Navigation.PushAsync(hizliPage);
            }
            catch (Exception ex)
            {
                await DisplayAlert("Hata", "Hızlı Ekle sayfası açılamadı: " + ex.Message, "Tamam");
            }
        }

        /// <summary>
        /// Opens the kategorisiz picker. Here ozelKod defaults to an empty string when nothing is
        /// picked. Its StokSecildi handler fills the entry fields, loads units and discounts and
        /// sets the quantity, but does not add the line itself.
        /// </summary>
        private async void StokSecKategorisizPageAc()
        {
            // Evrak üst bilgi ödeme tipi, özel kod ve doviz tipi info bolumunden alinir
            string odemeTipi = "ACIK";
            string ozelKod = "";
            string dovizTipi = "TL";
            if (OdemeTipiPicker.SelectedItem != null)
                odemeTipi = OdemeTipiPicker.SelectedItem.ToString();
            if (OzelKodPicker.SelectedItem != null)
                ozelKod = OzelKodPicker.SelectedItem.ToString();
            if (DovizTipiPicker.SelectedItem != null)
                dovizTipi = DovizTipiPicker.SelectedItem.ToString();

            // Gives the same price type rule as the miktarli path: 1 for "SATIS" and 0 otherwise.
            int fiyatTipi = 0; // Default to 0

            if (_alisSatisTipi == "SATIS")
            {
                fiyatTipi = 1;
            }
            var stokSecPage = new StokSecKategorisizPage
            
            (
                _lisansNumarasi,
                _kullaniciAdi,
                _sirketAdi,
                _musteriKodu,
                dovizTipi: dovizTipi,
                depoNo: secilenDepoNo,
                tipi: fiyatTipi,
                alisSatisTipi: _alisSatisTipi,
                evrakTipi: _evrakTipi,
                odemeTipi: odemeTipi,
                ozelKod: ozelKod
            );

            // A new page instance is created on each call, so this handler is the only one
            // subscribed to that page's event.
            stokSecPage.StokSecildi += async (secilenStok) =>
            {
                StokImage.Source = secilenStok.StokResmi;
                StokKoduLabel.Text = secilenStok.StokKodu;
                StokAdiLabel.Text = secilenStok.StokAdi;
                FiyatLabel.Text = secilenStok.Fiyat.ToString("N2");
                StokAnaBirimi.Text = secilenStok.StokSeviyesiBirimi;
                KdvEntry.Text = secilenStok.KdvOrani.ToString();
                StokAciklamaLabel.Text = secilenStok.Aciklama;
                // Units are loaded before the discounts and the quantity are set.
                await LoadStokBirimleri(secilenStok.StokKodu);

                // Musteri özel iskontosu varsa(Musteri Iskonto oranlari Sabit Atanir)
                // Yoksa Urun Iskontosu Gelir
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
                // A new selection always starts with a quantity of 1.
                MiktarEntry.Text = "1";

                // These calls raise PropertyChanged on the page, using the control names as
                // property names.
                OnPropertyChanged(nameof(StokKoduLabel));
                OnPropertyChanged(nameof(StokAdiLabel));
                OnPropertyChanged(nameof(FiyatLabel));
                OnPropertyChanged(nameof(KdvEntry));
            };

            await Navigation.PushAsync(stokSecPage);
        }

        /// <summary>
        /// Works the same way as the kategorisiz path, except that it opens StokSecPage.
        /// </summary>
        private async void StokSecKategoriliPageAc()
        {
            // Evrak üst bilgi ödeme tipi, özel kod ve doviz tipi info bolumunden alinir
            string odemeTipi = "ACIK";
            string ozelKod = "";
            string dovizTipi = "TL";
            if (OdemeTipiPicker.SelectedItem != null)
                odemeTipi = OdemeTipiPicker.SelectedItem.ToString();
            if (OzelKodPicker.SelectedItem != null)
                ozelKod = OzelKodPicker.SelectedItem.ToString();
            if (DovizTipiPicker.SelectedItem != null)
                dovizTipi = DovizTipiPicker.SelectedItem.ToString();

            int fiyatTipi = 0; // Default to 0

            if (_alisSatisTipi == "SATIS")
            {
                fiyatTipi = 1;
            }


            var stokSecPage = new StokSecPage
            (
                _lisansNumarasi,
                _kullaniciAdi,
                _sirketAdi,
                _musteriKodu,
                dovizTipi: dovizTipi,
                depoNo: secilenDepoNo,
                tipi: fiyatTipi,
                alisSatisTipi: _alisSatisTipi,
                evrakTipi: _evrakTipi,
                odemeTipi: odemeTipi,
                ozelKod: ozelKod
            );

            // This handler has the same effect as the kategorisiz one, filling the fields and then
            // taking discounts from the customer or the server.
            stokSecPage.StokSecildi += async(secilenStok) =>
            {
                StokImage.Source = secilenStok.StokResmi;
                StokKoduLabel.Text = secilenStok.StokKodu;
                StokAdiLabel.Text = secilenStok.StokAdi;
                FiyatLabel.Text = secilenStok.Fiyat.ToString("N2");
                StokAnaBirimi.Text = secilenStok.StokSeviyesiBirimi;
                KdvEntry.Text = secilenStok.KdvOrani.ToString();
                StokAciklamaLabel.Text = secilenStok.Aciklama;
                await LoadStokBirimleri(secilenStok.StokKodu);

                // Musteri özel iskontosu varsa(Musteri Iskonto oranlari Sabit Atanir)
                // Yoksa Urun Iskontosu Gelir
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
        /// Posts the customer and the selected stock to IskontoKontrol/Kontrol and expects a JSON
        /// object that maps names to numbers. The four discount entries are filled from the
        /// ISKONTO1 to ISKONTO4 keys, and each missing key gives "0". A non-success status leaves
        /// the entries unchanged, and an exception only shows an alert.
        /// </summary>
        private async Task LoadIskontoBilgileri(StokModel secilenStok)
        {
            try
            {
                var handler = new HttpClientHandler();

                using (var _client = new HttpClient(handler))
                {
                    _client.Timeout = TimeSpan.FromSeconds(15);
                    _client.BaseAddress = new Uri(_apiUrl);


                    // The anonymous wrapper's member names, musteriDetay and stokDetay, are
                    // serialized exactly as written here. Il and Ilce both receive _ilIlce, and
                    // Unvan and Unvan2 both receive _unvan.
                    var requestData = new
                    {
                        musteriDetay = new MusteriDetayModel
                        {
                            MusteriKodu = _musteriKodu,
                            Il = _ilIlce,
                            Ilce = _ilIlce,
                            Adres = _adres,
                            Unvan = _unvan,
                            Unvan2 = _unvan,
                            IskontoKodu=secilenStok.IskontoKodu
                        },
                        stokDetay = secilenStok
                    };

                    // With a null naming policy the C# property names are written unchanged, and
                    // null properties are left out of the body altogether.
                    var jsonOptions = new JsonSerializerOptions
                    {
                        PropertyNamingPolicy = null, // camelCase, PascalCase ile eşleştirme yapmaz!
                        DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull
                    };

                    var content = new StringContent(
                       System.Text.Json.JsonSerializer.Serialize(requestData, jsonOptions),
                       Encoding.UTF8,
                       "application/json");
                    var response = await _client.PostAsync(
                        $"api/IskontoKontrol/Kontrol?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}",
                        content);

                    if (response.IsSuccessStatusCode)
                    {
                        var json = await response.Content.ReadAsStringAsync();
                        // Each value must be a JSON number, or Deserialize throws and the alert
                        // path runs. Key lookup is case-sensitive, so "iskonto1" would not match
                        // and would leave "0".
                        var result = System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, double>>(json);

                        // N2 formats with two decimals in the current culture, so 12.5 becomes
                        // "12.50" or "12,50" depending on the culture.
                        Iskonto1.Text = result.ContainsKey("ISKONTO1") ? result["ISKONTO1"].ToString("N2") : "0";
                        Iskonto2.Text = result.ContainsKey("ISKONTO2") ? result["ISKONTO2"].ToString("N2") : "0";
                        Iskonto3.Text = result.ContainsKey("ISKONTO3") ? result["ISKONTO3"].ToString("N2") : "0";
                        Iskonto4.Text = result.ContainsKey("ISKONTO4") ? result["ISKONTO4"].ToString("N2") : "0";
                    }
                }
            }
            catch (Exception ex)
            {
                // The alert reports only the exception message, and the discount entries keep
                // whatever they held before the call.
                await DisplayAlert("Hata", "Bir hata oluştu: " + ex.Message, "Tamam");
            }
        }

    }
}
