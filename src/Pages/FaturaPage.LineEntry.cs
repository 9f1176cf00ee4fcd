/*
 * Builds invoice lines on the invoice page from the entry form or from a campaign gift and hands
 * each one to KaydetFatura, with helpers that fetch the device location and query the web API for
 * stock quantities. EkleSatir reads the form, converts the quantity to the main unit, runs the
 * risk, stock, return-note and discount checks in order, then fills a FaturaKaydetRequest and
 * works out cascading discounts and VAT. EkleSatirKampanya runs the same risk and stock checks for
 * a gift line whose price and VAT rate are zero. Both builders copy whatever the enlem and boylam
 * fields hold at that moment, and GetLocationAsync is what sets them here. The two quantity
 * helpers return 0 on any failure, so callers cannot tell "nothing in stock" from "request
 * failed".
 */
using MideTra.Models;
using System.Text.Json;
using Microcharts;
using System.Threading.Tasks;
using System.Net.Http.Json;
using Microsoft.Maui.Graphics.Text;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using SkiaSharp;
using Microsoft.Maui.Devices.Sensors;

namespace MideTra.Pages;

public partial class FaturaPage : TabbedPage

{ //Konum

    /// <summary>
    /// Uses the cached last known position first and asks for a fresh high-accuracy fix, with a
    /// 30-second timeout, only when none is cached; on success it stores the coordinates in enlem
    /// and boylam and returns the location. On any exception it shows an alert and returns null,
    /// and the fields keep their earlier values.
    /// </summary>
    private async Task<Location> GetLocationAsync()
    {
        try
        {
            var location = await Geolocation.GetLastKnownLocationAsync();

            // Eğer son konum yoksa, yeni bir konum al
            if (location == null)
            {
                location = await Geolocation.GetLocationAsync(new GeolocationRequest
                {
                    DesiredAccuracy = GeolocationAccuracy.High,
                    Timeout = TimeSpan.FromSeconds(30) // Zaman aşımını arttırabilirsiniz
                });
            }

            // A null result from the fresh request would throw here, and the general catch below
            // reports it as "Konum alınamadı".
            enlem = location.Latitude;
            boylam = location.Longitude;
            return location;
        }
        catch (FeatureNotSupportedException fnsEx)
        {
            // Cihaz konum özelliğini desteklemiyor
            await this.DisplayAlert("Hata", "Konum özelliği desteklenmiyor.", "Tamam");
        }
        catch (PermissionException pEx)
        {
            // Kullanıcı konum iznini reddetmiş
            await this.DisplayAlert("Hata", "Konum izni reddedildi.", "Tamam");
        }
        catch (Exception ex)
        {
            // Genel hata
            await this.DisplayAlert("Hata", "Konum alınamadı: " + ex.Message, "Tamam");
        }

        return null;
    }
    /// <summary>
    /// Asks the API for the stock quantity of one item in the selected warehouse (secilenDepoNo),
    /// as of the device's current local time. It returns 0 for a non-success status, an unparsable
    /// body or an exception (after an alert), so a failed call looks like an empty warehouse to the
    /// stock checks.
    /// </summary>
    private async Task<double> GetDepodakiMiktar(string stokKodu)
    {
        double sonuc = 0;
        try
        {
            var handler = new HttpClientHandler();

            using (var client = new HttpClient(handler))
            {
                // User, licence and company values are escaped and empty when null; the item code,
                // warehouse and timestamp are inserted into the query exactly as they are.
                string url = $"{_apiUrl}/api/Stok/GetDepodakiMiktar?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&stokKodu={stokKodu}&depoKodu={secilenDepoNo}&tarih={DateTime.Now:yyyy-MM-dd HH:mm:ss}";
                HttpResponseMessage response = await client.GetAsync(url);
                if (response.IsSuccessStatusCode)
                {
                    var responseString = await response.Content.ReadAsStringAsync();

                    // Dots are turned into commas and the text is parsed with a comma as the
                    // decimal separator, so "12.5" becomes "12,5" and parses as 12.5 on any device.
                    var normalized = responseString.Replace(".", ",");

                    // Float style does not allow group separators, so a body such as "1,234.5"
                    // turns into "1,234,5", fails to parse and yields 0.
                    if (double.TryParse(normalized, System.Globalization.NumberStyles.Float, new System.Globalization.NumberFormatInfo { NumberDecimalSeparator = "," }, out var depodakiMiktar))
                    {
                        sonuc = depodakiMiktar;
                    }
                    else
                    {
                        sonuc = 0;
                    }
                }
                else
                {
                    sonuc = 0;
                }
            }
        }
        catch (Exception ex)
        {
            await this.DisplayAlert("Hata", "Depodaki Miktar yüklenemedi: " + ex.Message, "Tamam");
        }
        return sonuc;
    }
    //Satır Ekleme
    private async void EkleSatir()
    {
        // The quantity is parsed with the device's current culture, and all later checks use it
        // only after it has been converted to the main unit below.
        if (double.TryParse(MiktarEntry.Text, out var girilenMiktar))
        {
            var secilenBirim = BirimKoduPicker.SelectedItem as BirimModel;
            if (secilenBirim == null)
            {
                await DisplayAlert("Hata", "Seçili birim geçersiz.", "Tamam");
                return;
            }

            // Both ratio values must be present and non-zero, because the conversion multiplies by
            // one and divides by the other.
            if (secilenBirim.Pay == null || secilenBirim.Payda == null)
            {
                await DisplayAlert("Hata", "Seçili birim geçersiz.", "Tamam");
                return;
            }

            var payda = (double)secilenBirim.Payda;
            var pay = (double)secilenBirim.Pay;

            if (pay == 0 || payda == 0)
            {
                await DisplayAlert("Uyarı", "Birim çevirme katsayıları geçersiz.", "Tamam");
                return;
            }

            // Example: 2 entered in a unit with Pay 1 and Payda 12 gives 2 × 12 / 1 = 24, which is
            // later sent with BirimKodu set to the main unit.
            girilenMiktar = (girilenMiktar * payda) / pay;  // Profesyonel çevrim: girilen * payda / pay
        }
        else
        {
            await DisplayAlert("Hata", "Miktar geçerli bir sayı değil.", "Tamam");
            return; // Öncelikle miktar kontrolü 
        }

        var RiskSiniri = 0.0;
        var PeminatBrm = 0.0;
        var PeminatBakiye = 0.0;

        // A null BAKIYE counts as a zero balance for the risk calculation.
        RiskSiniri = _musteriDetay.RiskSiniri;
        PeminatBrm = _musteriDetay.Teminati;
        PeminatBakiye = (double)(_musteriDetay.BAKIYE ?? 0);


        // GenelToplam is the invoice total so far: it is added to the balance on a sale and
        // subtracted on a purchase. The line being added is not part of it yet.
        if (_alisSatisTipi == "ALIS")
        {
            PeminatBakiye = PeminatBakiye - GenelToplam;
        }
        else
        {
            PeminatBakiye = PeminatBakiye + GenelToplam;
        }

        // Example for SATIS: RiskSiniri 10000, Teminati 2000, balance 9000 and GenelToplam 4000
        // give 13000, and 10000 − 13000 + 2000 = −1000, so the line is refused. A RiskSiniri of 0
        // or less turns the check off, and purchases are never blocked.
        if (RiskSiniri - PeminatBakiye + PeminatBrm < 0 && RiskSiniri > 0 && _alisSatisTipi == "SATIS")
        {
            await DisplayAlert("Hata", "Müşteri Risk Sınırı Aşılıyor. Tahsilat Almanız gereklidir.", "Tamam");
            return;
        }


        bool NegatifSatis = Microsoft.Maui.Storage.Preferences.Get("NegatifSatis", false);

        // Parsing the bool's own text gives back the same value, so this test is simply "negative
        // stock is not allowed".
        if (!bool.Parse(NegatifSatis.ToString()))
        {
            // The stock request is made for purchases too, but the comparison below only blocks
            // sales.
            double DepodakiMiktar=await GetDepodakiMiktar(StokKoduLabel.Text);

            if (DepodakiMiktar < girilenMiktar && _alisSatisTipi== "SATIS")
            {
                await DisplayAlert("Hata", 
                    $"Deponuzu Negatife düşürme yetkiniz bulunmamaktadır. Deponuzda {DepodakiMiktar} {StokAnaBirimi.Text} Kadar bulunmaktadır. Yöneticiniz ile görüşünüz.",
                    "Tamam");
                return;
            }
        }

        // Return lines need an explanation of at least 10 characters; for example "hasar" (5) is
        // refused by the next check.
        if (_normalIade == "IADE" && string.IsNullOrEmpty(AciklamaEntry.Text))
        {
            await DisplayAlert("Hata", "Iade için açıklama girmelisiniz.", "Tamam");
            return;
        }

        if (_normalIade == "IADE" && !string.IsNullOrEmpty(AciklamaEntry.Text) && AciklamaEntry.Text.Length < 10)
        {
            await DisplayAlert("Hata", "Iade için açıklama girmelisiniz.10 Karakterden uzun yazılmalıdır.", "Tamam");
            return;
        }

        // İskontoyu otomatik setleme ve mudahale ayarlari

        var IskontoBakiyeLimiti = Microsoft.Maui.Storage.Preferences.Get("IskontoBakiyeLimiti", 0.0f);
        // Three preference sets each tie a payment type to a balance limit, a "forced" flag and a
        // maximum first-line discount. The defaults are NAKIT, KREDIKARTI and ACIK.
        string IskontoSarti = Microsoft.Maui.Storage.Preferences.Get("IskontoSarti", "NAKIT");
        var IskontoZorunlu = Microsoft.Maui.Storage.Preferences.Get("IskontoZorunlu", 0);
        var IskontoDegeri1 = Microsoft.Maui.Storage.Preferences.Get("Iskonto1", 0.0f);

        var IskontoBakiyeLimiti2 = Microsoft.Maui.Storage.Preferences.Get("IskontoBakiyeLimiti2", 0.0f);
        string IskontoSarti2 = Microsoft.Maui.Storage.Preferences.Get("IskontoSarti2", "KREDIKARTI");
        var IskontoZorunlu2 = Microsoft.Maui.Storage.Preferences.Get("IskontoZorunlu2", 0);
        var IskontoDegeri4 = Microsoft.Maui.Storage.Preferences.Get("Iskonto4", 0.0f);

        var IskontoBakiyeLimiti3 = Microsoft.Maui.Storage.Preferences.Get("IskontoBakiyeLimiti3", 0.0f);
        string IskontoSarti3 = Microsoft.Maui.Storage.Preferences.Get("IskontoSarti3", "ACIK");
        var IskontoZorunlu3 = Microsoft.Maui.Storage.Preferences.Get("IskontoZorunlu3", 0);
        var Iskonto7 = Microsoft.Maui.Storage.Preferences.Get("Iskonto7", 0.0f);

        var IskontoMudahaleIslPasif = false;

        // When the selected payment type matches, the balance is at or under the limit, and the
        // line is a normal sale, a forced rule caps the first discount and clears discounts 2–4.
        // Example: preference 5 and entered 8 make the field "5", while an entered 3 is left as it
        // is. A null BAKIYE makes the comparison false, so the rule is skipped.
        if (IskontoSarti == OdemeTipiPicker.SelectedItem?.ToString())
        {
            if (_musteriDetay.BAKIYE <= IskontoBakiyeLimiti && _alisSatisTipi == "SATIS" && _normalIade == "NORMAL")
            {
                var molHer = string.IsNullOrEmpty(Iskonto1.Text) ? 0 : Convert.ToDouble(Iskonto1.Text);
                if (IskontoZorunlu == 1 && IskontoDegeri1 < molHer)
                {
                    Iskonto1.Text = IskontoDegeri1.ToString();
                    Iskonto2.Text = "0";
                    Iskonto3.Text = "0";
                    Iskonto4.Text = "0";
                    // Marks that a rule has already set the discounts, so the per-user limit check
                    // further down is skipped.
                    IskontoMudahaleIslPasif = true;
                }
            }
        }

        // The second rule takes its cap from the "Iskonto4" preference but still writes it into
        // the first discount field. Rules run in order, so a later matching rule overwrites an
        // earlier cap.
        if (IskontoSarti2 == OdemeTipiPicker.SelectedItem?.ToString())
        {
            if (_musteriDetay.BAKIYE <= IskontoBakiyeLimiti2 && _alisSatisTipi == "SATIS" && _normalIade == "NORMAL")
            {
                var molHer = string.IsNullOrEmpty(Iskonto1.Text) ? 0 : Convert.ToDouble(Iskonto1.Text);
                if (IskontoZorunlu2 == 1 && IskontoDegeri4 < molHer)
                {
                    Iskonto1.Text = IskontoDegeri4.ToString();
                    Iskonto2.Text = "0";
                    Iskonto3.Text = "0";
                    Iskonto4.Text = "0";
                    IskontoMudahaleIslPasif = true;
                }
            }
        }

        // The third rule also applies whenever the payment type is ACIK, whatever IskontoSarti3
        // holds.
        if (IskontoSarti3 == OdemeTipiPicker.SelectedItem?.ToString() || OdemeTipiPicker.SelectedItem?.ToString() == "ACIK")
        {
            if (_musteriDetay.BAKIYE <= IskontoBakiyeLimiti3 && _alisSatisTipi == "SATIS" && _normalIade == "NORMAL")
            {
                var molHer = string.IsNullOrEmpty(Iskonto1.Text) ? 0 : Convert.ToDouble(Iskonto1.Text);
                if (IskontoZorunlu3 == 1 && Iskonto7 < molHer)
                {
                    Iskonto1.Text = Iskonto7.ToString();
                    Iskonto2.Text = "0";
                    Iskonto3.Text = "0";
                    Iskonto4.Text = "0";
                    IskontoMudahaleIslPasif = true;
                }
            }
        }

        // The per-user discount limits apply only when the IskontoMudahale and SatirIskLimit
        // preferences are both on, no rule above has capped the discounts, and the line is a
        // normal sale.
        if (Microsoft.Maui.Storage.Preferences.Get("IskontoMudahale", false) == true)
        {
            if (!IskontoMudahaleIslPasif)
            {
                if (_alisSatisTipi == "SATIS" && _normalIade == "NORMAL")
                {
                    if (Microsoft.Maui.Storage.Preferences.Get("SatirIskLimit", false) == true)
                    {

                        // These limits are read as whole numbers and widened to double.
                        double iskonto_1Limit = Microsoft.Maui.Storage.Preferences.Get("SatirIsk1Limit", 0);
                        double iskonto_2Limit = Microsoft.Maui.Storage.Preferences.Get("SatirIsk2Limit", 0);
                        double iskonto_3Limit = Microsoft.Maui.Storage.Preferences.Get("SatirIsk3Limit", 0);
                        double iskonto_4Limit = Microsoft.Maui.Storage.Preferences.Get("SatirIsk4Limit", 0);

                        double iskonto_1 = string.IsNullOrEmpty(Iskonto1.Text) ? 0 : Convert.ToDouble(Iskonto1.Text);
                        double iskonto_2 = string.IsNullOrEmpty(Iskonto2.Text) ? 0 : Convert.ToDouble(Iskonto2.Text);
                        double iskonto_3 = string.IsNullOrEmpty(Iskonto3.Text) ? 0 : Convert.ToDouble(Iskonto3.Text);
                        double iskonto_4 = string.IsNullOrEmpty(Iskonto4.Text) ? 0 : Convert.ToDouble(Iskonto4.Text);

                        // A limit of 0 means unlimited. Example: limit 10 and entered 12 refuses
                        // the line, while limit 0 lets any value through.
                        if (iskonto_1 > iskonto_1Limit && iskonto_1Limit > 0)
                        {
                            await DisplayAlert("Hata", "Size Tanımlı Iskonto 1 Limiti aşılıyor. Yetkinizi Yöneticiniz ile görüşünüz.", "Tamam");
                            return;
                        }

                        if (iskonto_2 > iskonto_2Limit && iskonto_2Limit > 0)
                        {
                            await DisplayAlert("Hata", "Size Tanımlı Iskonto 2 Limiti aşılıyor. Yetkinizi Yöneticiniz ile görüşünüz.", "Tamam");
                            return;
                        }

                        if (iskonto_3 > iskonto_3Limit && iskonto_3Limit > 0)
                        {
                            await DisplayAlert("Hata", "Size Tanımlı Iskonto 3 Limiti aşılıyor. Yetkinizi Yöneticiniz ile görüşünüz.", "Tamam");
                            return;
                        }

                        if (iskonto_4 > iskonto_4Limit && iskonto_4Limit > 0)
                        {
                            await DisplayAlert("Hata", "Size Tanımlı Iskonto 4 Limiti aşılıyor. Yetkinizi Yöneticiniz ile görüşünüz.", "Tamam");
                            return;
                        }
                    }
                }
            }
        }

        // Document number, price and VAT rate must all parse, with price and VAT read in the
        // current culture, before the request is built.
        if (!long.TryParse(EvrakSiraEntry.Text, out long evrakSira) || !double.TryParse(FiyatLabel.Text, out double satirFiyati) || !double.TryParse(KdvEntry.Text, out double satirKdvOrani))
        {
            await DisplayAlert("Uyarı", "Evrak sıra, fiyat ve KDV sayı olmalıdır.", "Tamam");
            return;
        }
        // The SatirIskontoToplami fields first hold the discount rates and are replaced by amounts
        // further down. SiraNo is the count of lines already saved, so the first line gets 0.
        // NorveliaZaman is whole seconds since 1970 UTC, and each line gets new DetayGuid and
        // MasterGuid values.
        var satir = new FaturaKaydetRequest
        {
            StokKodu = StokKoduLabel.Text,
            Fiyat = satirFiyati,
            SatirKdvOrani = satirKdvOrani,
            Iskonto1 = string.IsNullOrEmpty(Iskonto1.Text) ? 0 : Convert.ToDouble(Iskonto1.Text),
            Iskonto2 = string.IsNullOrEmpty(Iskonto2.Text) ? 0 : Convert.ToDouble(Iskonto2.Text),
            Iskonto3 = string.IsNullOrEmpty(Iskonto3.Text) ? 0 : Convert.ToDouble(Iskonto3.Text),
            Iskonto4 = string.IsNullOrEmpty(Iskonto4.Text) ? 0 : Convert.ToDouble(Iskonto4.Text),
            IskontoM = 0,
            SatirIskontoToplami1 = string.IsNullOrEmpty(Iskonto1.Text) ? 0 : Convert.ToDouble(Iskonto1.Text),
            SatirIskontoToplami2 = string.IsNullOrEmpty(Iskonto2.Text) ? 0 : Convert.ToDouble(Iskonto2.Text),
            SatirIskontoToplami3 = string.IsNullOrEmpty(Iskonto3.Text) ? 0 : Convert.ToDouble(Iskonto3.Text),
            SatirIskontoToplami4 = string.IsNullOrEmpty(Iskonto4.Text) ? 0 : Convert.ToDouble(Iskonto4.Text),
            SatirIskontoToplamiM = 0,
            DepoKodu = secilenDepoNo,
            Miktar = girilenMiktar,
            BirimKodu = StokAnaBirimi.Text, // var olan haliyle gönder
            EvrakSeri = EvrakSeriEntry.Text,
            EvrakSira = evrakSira,
            EvrakTarihi = EvrakTarihiPicker.Date ?? DateTime.Today,
            Teslimtarihi = TeslimTarihiPicker.Date ?? DateTime.Today,
            OdemeTarihi = OdemeTarihiPicker.Date ?? DateTime.Today,
            MusteriKodu = _musteriKodu,
            DovizTipi = DovizTipiPicker.SelectedItem?.ToString(),
            DovizKuru = 1,
            OzelKod = OzelKodPicker.SelectedItem?.ToString(),
            OdemeTipi = OdemeTipiPicker.SelectedItem?.ToString(),
            SiraNo = KaydedilenSatirlar.Count,
            FisNo = EvrakSeriEntry.Text + "-" + EvrakSiraEntry.Text,
            AlisSatisTipi = _alisSatisTipi,
            GirisCikisTipi = _girisCikisTipi,
            EvrakTipi = _evrakTipi,
            Aciklama = !string.IsNullOrEmpty(AciklamaEntry.Text) ? AciklamaEntry.Text : "Belirtilmedi",
            Enlem = enlem,
            Boylam = boylam,
            NormalIade = _normalIade,
            NorveliaZaman = (int)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds,
            Kdv1 = 1,
            Kdv2 = 8,
            Kdv3 = 10,
            Kdv4 = 18,
            Kdv5 = 20,
            EvrakAltiIskontoOrani1 = 0,
            EvrakAltiIskontoToplami1 = 0,
            EvrakAltiIskontoOrani2 = 0,
            EvrakAltiIskontoToplami2 = 0,
            EvrakAltiIskontoOrani3 = 0,
            EvrakAltiIskontoToplami3 = 0,
            KalemAdedi = 1,
            KosulKodu = "",
            DetayGuid = Guid.NewGuid().ToString(),
            MasterGuid = Guid.NewGuid().ToString(),
            SirketAdi = _sirketAdi,
            KullaniciAdi = _kullaniciAdi,
            LisansNumarasi = _lisansNumarasi,
        };


        // Quantity here is already in the main unit, so the price is applied per main unit.
        satir.SatirToplami = satir.Miktar * satir.Fiyat;


        double iskonto_1Hesap = 0;
        double iskonto_2Hesap = 0;
        double iskonto_3Hesap = 0;
        double iskonto_4Hesap = 0;
        double iskonto_MHesap = 0;

        // Each discount applies to what is left after the earlier ones. Example: a total of 1000
        // with 10% then 5% gives 100, then 900 × 5% = 45, leaving 855.
        if (satir.Iskonto1 > 0)
        {
            iskonto_1Hesap = (satir.SatirToplami * satir.Iskonto1) / 100;
        }
        if (satir.Iskonto2 > 0)
        {
            iskonto_2Hesap = ((satir.SatirToplami - iskonto_1Hesap) * satir.Iskonto2) / 100;
        }
        if (satir.Iskonto3 > 0)
        {
            iskonto_3Hesap = ((satir.SatirToplami - iskonto_1Hesap - iskonto_2Hesap) * satir.Iskonto3) / 100;
        }
        if (satir.Iskonto4 > 0)
        {
            iskonto_4Hesap = ((satir.SatirToplami - iskonto_1Hesap - iskonto_2Hesap - iskonto_3Hesap) * satir.Iskonto4) / 100;
        }

        // IskontoM is set to 0 above, so on this path this step adds nothing.
        if (satir.IskontoM > 0)
        {
            iskonto_MHesap = ((satir.SatirToplami - iskonto_1Hesap - iskonto_2Hesap - iskonto_3Hesap - iskonto_4Hesap) * satir.IskontoM) / 100;
        }

        double satirKDV = 0;
        // VAT is charged on the net after all discounts; continuing the example, 855 at 20% gives
        // 171.
        satirKDV = ((satir.SatirToplami - (iskonto_1Hesap + iskonto_2Hesap + iskonto_3Hesap + iskonto_4Hesap + iskonto_MHesap)) * satir.SatirKdvOrani) / 100;
        satir.SatirKdvToplami = satirKDV;

        // Overwrites the rates copied in at construction with the computed amounts, which is what
        // gets saved.
        satir.SatirIskontoToplami1 = iskonto_1Hesap;
        satir.SatirIskontoToplami2 = iskonto_2Hesap;
        satir.SatirIskontoToplami3 = iskonto_3Hesap;
        satir.SatirIskontoToplami4 = iskonto_4Hesap;
        satir.SatirIskontoToplamiM = iskonto_MHesap;


        // The line is saved only after every check has passed; each earlier failure returns after
        // its alert.
        await KaydetFatura(satir);

    }

    /// <summary>
    /// Adds a campaign gift line for hediyeMiktar units of the gift item, with the same risk check
    /// as EkleSatir but no unit conversion, return-note or discount rules. Unlike EkleSatir, the
    /// stock check here blocks purchases as well as sales. EvrakSiraEntry is read with long.Parse,
    /// which throws on non-numeric text instead of showing an alert.
    /// </summary>
    private async Task EkleSatirKampanya(KampanyaHediyeModel kampanyaBilgisi, double hediyeMiktar)
    {
        // Risk kontrolü
        double RiskSiniri = 0;
        double PeminatBrm = 0;
        double PeminatBakiye = 0;

        RiskSiniri = _musteriDetay.RiskSiniri;
        PeminatBrm = _musteriDetay.Teminati;
        PeminatBakiye = (double)(_musteriDetay.BAKIYE ?? 0);


        if (_alisSatisTipi == "ALIS")
        {
            PeminatBakiye = PeminatBakiye - GenelToplam;
        }
        else
        {
            PeminatBakiye = PeminatBakiye + GenelToplam;
        }

        if (RiskSiniri - PeminatBakiye + PeminatBrm < 0 && RiskSiniri > 0 && _alisSatisTipi == "SATIS")
        {
            await DisplayAlert("Hata", "Müşteri Risk Sınırı Aşılıyor. Tahsilat Almanız gereklidir.", "Tamam");
            return;
        }

        bool NegatifSatis = Microsoft.Maui.Storage.Preferences.Get("NegatifSatis", false);

        if (!bool.Parse(NegatifSatis.ToString()))
        {
            // The gift item's stock is checked against hediyeMiktar as given, with no unit
            // conversion.
            double DepodakiMiktar=await GetDepodakiMiktar(kampanyaBilgisi.StokKoduHediye);

            if (DepodakiMiktar < hediyeMiktar)
            {
                await DisplayAlert("Hata", $"Deponuzu Negatife düşürme yetkiniz bulunmamaktadır.Kampanya Uygulanamadı. Deponuzda {DepodakiMiktar} {kampanyaBilgisi.BirimKoduKoduHediye} Kadar bulunmaktadır. Yöneticiniz ile görüşünüz.", "Tamam");
                return;
            }
        }
        // Price and VAT rate are 0 on both sides of the KampanyaTipi test, so the line carries no
        // value. KosulKodu takes the campaign code, and Iskonto1 takes the campaign's discount
        // rate.
        var satir = new FaturaKaydetRequest
        {
            StokKodu = kampanyaBilgisi.StokKoduHediye,
            Fiyat = kampanyaBilgisi.KampanyaTipi == "BEDELSIZ" ? 0 : 0,
            SatirKdvOrani = kampanyaBilgisi.KampanyaTipi == "BEDELSIZ" ? 0 : 0,
            Iskonto1 = kampanyaBilgisi.Iskonto,
            Iskonto2 = 0,
            Iskonto3 = 0,
            Iskonto4 = 0,
            IskontoM = 0,
            SatirIskontoToplami1 = 0,
            SatirIskontoToplami2 = 0,
            SatirIskontoToplami3 = 0,
            SatirIskontoToplami4 = 0,
            SatirIskontoToplamiM = 0,
            DepoKodu = secilenDepoNo,
            Miktar = hediyeMiktar,
            BirimKodu = kampanyaBilgisi.BirimKoduKoduHediye,
            EvrakSeri = EvrakSeriEntry.Text,
            EvrakSira = long.Parse(EvrakSiraEntry.Text),
            EvrakTarihi = EvrakTarihiPicker.Date ?? DateTime.Today,
            Teslimtarihi = TeslimTarihiPicker.Date ?? DateTime.Today,
            OdemeTarihi = OdemeTarihiPicker.Date ?? DateTime.Today,
            MusteriKodu = _musteriKodu,
            DovizTipi = DovizTipiPicker.SelectedItem?.ToString(),
            DovizKuru = 1,
            OzelKod = OzelKodPicker.SelectedItem?.ToString(),
            OdemeTipi = OdemeTipiPicker.SelectedItem?.ToString(),
            SiraNo = KaydedilenSatirlar.Count,
            FisNo = EvrakSeriEntry.Text + "-" + EvrakSiraEntry.Text,
            AlisSatisTipi = _alisSatisTipi,
            GirisCikisTipi = _girisCikisTipi,
            EvrakTipi = _evrakTipi,
            Aciklama = !string.IsNullOrEmpty(AciklamaEntry.Text) ? AciklamaEntry.Text : "Belirtilmedi",
            Enlem = enlem,
            Boylam = boylam,
            NormalIade = _normalIade,
            NorveliaZaman = (int)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds,
            Kdv1 = 1,
            Kdv2 = 8,
            Kdv3 = 10,
            Kdv4 = 18,
            Kdv5 = 20,
            EvrakAltiIskontoOrani1 = 0,
            EvrakAltiIskontoToplami1 = 0,
            EvrakAltiIskontoOrani2 = 0,
            EvrakAltiIskontoToplami2 = 0,
            EvrakAltiIskontoOrani3 = 0,
            EvrakAltiIskontoToplami3 = 0,
            KalemAdedi = 1,
            KosulKodu = kampanyaBilgisi.KampanyaKodu,
            DetayGuid = Guid.NewGuid().ToString(),
            MasterGuid = Guid.NewGuid().ToString(),
            SirketAdi = _sirketAdi,
            KullaniciAdi = _kullaniciAdi,
            LisansNumarasi = _lisansNumarasi,
        };

        // With a price of 0 the total is 0; for example 3 gift units give 3 × 0 = 0, so the
        // discounts and VAT below all come out 0 whatever the campaign's rate is.
        satir.SatirToplami = satir.Miktar * satir.Fiyat;

        double iskonto_1Hesap = 0;
        double iskonto_2Hesap = 0;
        double iskonto_3Hesap = 0;
        double iskonto_4Hesap = 0;
        double iskonto_MHesap = 0;

        if (satir.Iskonto1 > 0)
        {
            iskonto_1Hesap = (satir.SatirToplami * satir.Iskonto1) / 100;
        }
        if (satir.Iskonto2 > 0)
        {
            iskonto_2Hesap = ((satir.SatirToplami - iskonto_1Hesap) * satir.Iskonto2) / 100;
        }
        if (satir.Iskonto3 > 0)
        {
            iskonto_3Hesap = ((satir.SatirToplami - iskonto_1Hesap - iskonto_2Hesap) * satir.Iskonto3) / 100;
        }
        if (satir.Iskonto4 > 0)
        {
            iskonto_4Hesap = ((satir.SatirToplami - iskonto_1Hesap - iskonto_2Hesap - iskonto_3Hesap) * satir.Iskonto4) / 100;
        }

        if (satir.IskontoM > 0)
        {
            iskonto_MHesap = ((satir.SatirToplami - iskonto_1Hesap - iskonto_2Hesap - iskonto_3Hesap - iskonto_4Hesap) * satir.IskontoM) / 100;
        }

        double satirKDV = 0;
        satirKDV = ((satir.SatirToplami - (iskonto_1Hesap + iskonto_2Hesap + iskonto_3Hesap + iskonto_4Hesap + iskonto_MHesap)) * satir.SatirKdvOrani) / 100;
        satir.SatirKdvToplami = satirKDV;

        satir.SatirIskontoToplami1 = iskonto_1Hesap;
        satir.SatirIskontoToplami2 = iskonto_2Hesap;
        satir.SatirIskontoToplami3 = iskonto_3Hesap;
        satir.SatirIskontoToplami4 = iskonto_4Hesap;
        satir.SatirIskontoToplamiM = iskonto_MHesap;

        // Saved through the same KaydetFatura path as ordinary lines.
        await KaydetFatura(satir);

    }
    /// <summary>
    /// Asks the campaign API for the quantity already recorded on a document for the given series,
    /// number, type, campaign, customer and item, with a 15-second timeout. It returns 0 when the
    /// status fails, the key is missing or the value can't be read, and also after alerting on an
    /// exception.
    /// </summary>
    private async Task<double> GetEvraktakiMiktarFaturaAsync(
            string evrakSeri, string evrakSira, string tipi,
            string evrakTipi, string kampanyaKodu, string musteriKodu, string stokKodu)
    {
        try
        {
            var handler = new HttpClientHandler();

            using (var client = new HttpClient(handler))
            {
                client.Timeout = TimeSpan.FromSeconds(15);

                // Only the user, licence and company values are escaped; the other parameters go
                // into the query as they are.
                var url = $"{_apiUrl}/api/Kampanya/GetEvraktakiMiktarFatura?" +
                          $"kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}" +
                          $"&evrakSeri={evrakSeri}&evrakSira={evrakSira}&tipi={tipi}&evrakTipi={evrakTipi}&kampanyaKodu={kampanyaKodu}&musteriKodu={musteriKodu}&stokKodu={stokKodu}";

                var response = await client.GetAsync(url);
                if (response.IsSuccessStatusCode)
                {
                    var json = await response.Content.ReadAsStringAsync();

                    var jsonSettings = new JsonSerializerOptions
                    {
                        PropertyNameCaseInsensitive = true
                    };

                    // The options do not change dictionary key lookup, so the body must contain
                    // the key spelled exactly "miktar".
                    var result = JsonSerializer.Deserialize<Dictionary<string, object>>(json, jsonSettings);

                    if (result != null && result.TryGetValue("miktar", out var miktarObj))
                    {
                        // With System.Text.Json, object values come back as JsonElement, so a
                        // numeric miktar is read through TryGetDouble.
                        if (miktarObj is JsonElement jsonElem && jsonElem.TryGetDouble(out double deger))
                            return deger;

                        if (miktarObj is double d)
                            return d;

                        if (miktarObj is string s && double.TryParse(s, out double strVal))
                            return strVal;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", "Miktar verisi alınırken hata oluştu: " + ex.Message, "Tamam");
        }

        // A zero here can mean either a real zero quantity or a failed lookup.
        return 0;
    }

}
