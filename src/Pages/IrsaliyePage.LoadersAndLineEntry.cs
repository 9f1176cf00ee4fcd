/*
 * Fills the delivery-note screen from a web API and turns user input into new lines. Every read
 * goes through IrsaliyeGetAsync with the credential query Yetki, and the loaders put the results
 * into pickers, labels and the EklenenSatirlar collection. EvrakYukle runs those loaders in a
 * fixed order when a note is opened. EkleSatir and EkleSatirKampanya check the quantity, unit,
 * risk and stock, build the request with YeniIrsaliyeSatiri and pass it to KaydetIrsaliye. The
 * screen's series and sequence entries key most queries, and the coordinates that GetLocationAsync
 * stores in enlem and boylam go onto every line built later.
 */
using System.Globalization;
using System.Text.Json;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Storage;
using MideTra.Models;
using Newtonsoft.Json;
using JsonSerializer = System.Text.Json.JsonSerializer;

namespace MideTra.Pages;

/// <summary>
/// The controls built by the hand-written InitializeComponent (IrsaliyePage.Layout.cs), the header
/// loads and the line entry of the delivery note, against api/Irsaliye/....
/// </summary>
public partial class IrsaliyePage : TabbedPage
{
    private Label IptalLabel, AktarildiLabel, YazdirildiLabel, MusteriKoduLabel, UnvanLabel, AdresLabel, IlIlceLabel, BakiyeLabel,
        StokKoduLabel, StokAdiLabel, StokAciklamaLabel, StokAnaBirimi;
    /// <summary>
    /// FiyatLabel is an Entry despite its name, so the price can be typed when
    /// KullaniciSatirYetkileri enables it, and EkleSatir parses its text as the line price.
    /// </summary>
    private Entry EvrakSeriEntry, EvrakSiraEntry, FiyatLabel, KdvEntry, Iskonto1, Iskonto2, Iskonto3, Iskonto4, MiktarEntry, AciklamaEntry;
    private DatePicker EvrakTarihiPicker, TeslimTarihiPicker, OdemeTarihiPicker;
    private Picker DepoPicker, DovizTipiPicker, OdemeTipiPicker, OzelKodPicker, BirimKoduPicker;
    private Button ButtonStokSec, ButtonSatirEkle, ButtonKaydet, ButtonYazdir, ButtonTahsilatAl, ButtonEvrakSil;
    private SearchBar StokAramaBar;
    private ImageButton ImageKameraAc;
    private Image StokImage;
    private Frame KampanyalarFrame;
    private CollectionView KampanyaCollectionView;

    /// <summary>
    /// Null credentials become empty strings and each value is URL-escaped. For example, a user
    /// name "ali veli" is sent as kullaniciAdi=ali%20veli. Only these three values are escaped; the
    /// other query values are inserted as they are.
    /// </summary>
    private string Yetki => $"kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}";

    /// <summary>GET on the API with a 15 second timeout; the body, or null for a non-success status.</summary>
    private async Task<string> IrsaliyeGetAsync(string yol)
    {
        // A new client is created and disposed for each call. Network errors and timeouts surface
        // as exceptions, so every caller wraps this in try/catch.
        using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };
        var response = await client.GetAsync($"{_apiUrl}/{yol}");
        return response.IsSuccessStatusCode ? await response.Content.ReadAsStringAsync() : null;
    }

    private async Task KullaniciSatirYetkileri()
    {
        bool fiyataMudahale = Preferences.Default.Get("FiyataMudahale", false);
        bool iskontoMudahale = Preferences.Default.Get("IskontoMudahale", false);
        // One preference unlocks both price and VAT editing, and the other unlocks all four
        // discount fields together.
        KdvEntry.IsEnabled = FiyatLabel.IsEnabled = fiyataMudahale;
        Iskonto1.IsEnabled = Iskonto2.IsEnabled = Iskonto3.IsEnabled = Iskonto4.IsEnabled = iskontoMudahale;
    }

    private async Task EvrakYukle()
    {
        try
        {
            // The lists are filled before the customer's own özel kod and currency are selected,
            // so those values are set only after the pickers hold their items. The lines load
            // before the totals and the header lock, which both depend on the line list. An
            // exception in any step skips the remaining steps and shows a single alert.
            await LoadOzelKodlar();
            await LoadOdemeTipleri();
            await LoadDovizTipleri();
            await LoadDepolarAsync();
            await LoadMusteriOzelKodu();
            await LoadMusteriDovizTuru();
            await LoadSatirlarAsync();
            await LoadToplamlarAsync();
            await LoadMusteriBakiye();
            await GetLocationAsync();
            await EvrakUstBilgiKiilitlemeIslemleri();
            await LoadKampanyalar();
            // Runs again after LoadMusteriDovizTuru, so a note with only one currency still ends
            // with it selected.
            if (DovizTipiPicker.Items.Count == 1)
            {
                DovizTipiPicker.SelectedIndex = 0;
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", $"Veriler yüklenirken bir hata oluştu: {ex.Message}", "Tamam");
        }
    }

    private async Task LoadSatirlarAsync()
    {
        try
        {
            var json = await IrsaliyeGetAsync($"api/Irsaliye/GetEvrakDetay?{Yetki}&evrakSeri={EvrakSeriEntry.Text}&evrakSira={EvrakSiraEntry.Text}&musteriKodu={_musteriKodu}&alisSatisTipi={_alisSatisTipi}&evrakTipi={_evrakTipi}&normalIade={_normalIade}");
            // A non-success status returns null, and any exception is swallowed, so on failure the
            // previous lines stay on screen.
            if (json != null)
            {
                var satirlar = JsonConvert.DeserializeObject<List<IrsaliyeDetayModel>>(json) ?? new List<IrsaliyeDetayModel>();
                // The existing collection is cleared and refilled in place rather than replaced.
                // Code that holds a reference to EklenenSatirlar sees the new lines.
                EklenenSatirlar.Clear();
                foreach (var satir in satirlar)
                {
                    EklenenSatirlar.Add(satir);
                }
            }
        }
        catch (Exception)
        {
        }
    }

    private async Task LoadMusteriBakiye()
    {
        // N2 follows the current culture, so 1234.5 shows as "1.234,50" under Turkish settings and
        // "1,234.50" under English ones.
        BakiyeLabel.Text = $"Bakiye: {_musteriDetay.BAKIYE:N2} TL";
    }

    private async Task LoadEvrakSeri()
    {
        try
        {
            // A failed request is turned into an exception so that it reaches the same fallback as
            // a parse error.
            var json = await IrsaliyeGetAsync($"api/Irsaliye/GetSonEvrakSeri?{Yetki}") ?? throw new Exception("Evrak Serisi alınamadı.");
            EvrakSeriEntry.Text = JsonDocument.Parse(json).RootElement[0].GetProperty("SONUC").GetString();
        }
        catch (Exception ex)
        {
            // Fallback series built from the user name, for example "TAH-ali" for user "ali".
            EvrakSeriEntry.Text = "TAH-" + _kullaniciAdi;
            await DisplayAlert("Hata", $"Evrak Serisi yüklenemedi: {ex.Message}", "Tamam");
        }
    }

    private async Task LoadEvrakSiraNo()
    {
        try
        {
            // Depends on the series already being in EvrakSeriEntry, so this runs after
            // LoadEvrakSeri.
            var json = await IrsaliyeGetAsync($"api/Irsaliye/GetSonEvrakSira?{Yetki}&evrakSeri={EvrakSeriEntry.Text}") ?? throw new Exception("Evrak Sıra No alınamadı.");
            // The next sequence is the server's last number plus one, for example 41 gives "42".
            // On failure the entry keeps its previous text.
            EvrakSiraEntry.Text = (JsonDocument.Parse(json).RootElement[0].GetProperty("SONUC").GetInt64() + 1).ToString();
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", $"Evrak Sıra No yüklenemedi: {ex.Message}", "Tamam");
        }
    }

    private async Task LoadOdemeTipleri()
    {
        await LoadOdemeTipleriEskiEvrak();
        if (OdemeTipiPicker.Items.Count > 0)
        {
            // New notes default to the first payment type. Reopened notes use
            // LoadOdemeTipleriEskiEvrak directly.
            OdemeTipiPicker.SelectedIndex = 0;
        }
    }

    /// <summary>Fills the payment types without selecting one: a reopened note selects its own.</summary>
    private async Task LoadOdemeTipleriEskiEvrak()
    {
        try
        {
            var json = await IrsaliyeGetAsync($"api/Tahsilat/GetOdemeTipleri?{Yetki}");
            if (json != null)
            {
                OdemeTipiPicker.ItemsSource = JsonSerializer.Deserialize<List<OdemeTipiModel>>(json).Select(o => o.ADI).ToList();
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", $"Ödeme Tipleri yüklenemedi: {ex.Message}", "Tamam");
        }
    }

    private async Task LoadOzelKodlar()
    {
        try
        {
            var json = await IrsaliyeGetAsync($"api/OzelKod/GetOzelKodlar?{Yetki}");
            if (json != null)
            {
                OzelKodPicker.ItemsSource = JsonSerializer.Deserialize<List<OzelKodModel>>(json).Select(o => o.KOD).ToList();
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", $"Özel Kodlar yüklenemedi: {ex.Message}", "Tamam");
        }
    }

    private async Task LoadMusteriOzelKodu()
    {
        OzelKodPicker.SelectedItem = _musteriDetay.OzelKodu;
    }

    private async Task LoadDovizTipleri()
    {
        try
        {
            var json = await IrsaliyeGetAsync($"api/Tahsilat/GetDovizTipleri?{Yetki}");
            if (json != null)
            {
                DovizTipiPicker.ItemsSource = JsonSerializer.Deserialize<List<DovizTipiModel>>(json).Select(d => d.ADI).ToList();
            }
            // Runs even when the request returned null, so a list kept from an earlier load with
            // one item still gets selected.
            if (DovizTipiPicker.Items.Count == 1)
            {
                DovizTipiPicker.SelectedIndex = 0;
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", $"Döviz Tipleri yüklenemedi: {ex.Message}", "Tamam");
        }
    }

    private async Task LoadMusteriDovizTuru()
    {
        DovizTipiPicker.SelectedItem = _musteriDetay.DovizTuru;
    }

    private async Task LoadStokBirimleri(string stokKodu)
    {
        try
        {
            var json = await IrsaliyeGetAsync($"api/Stok/GetStokBirimleri?{Yetki}&stokKodu={stokKodu}");
            if (json == null)
            {
                await DisplayAlert("Hata", "Birim bilgileri alınamadı. Sunucuyu kontrol edin.", "Tamam");
                return;
            }
            var birimList = JsonSerializer.Deserialize<List<BirimModel>>(json);
            if (birimList != null && birimList.Any())
            {
                // The picker holds BirimModel objects and shows their BirimAdi. EkleSatir relies
                // on this when it reads SelectedItem as a BirimModel to get Pay and Payda.
                BirimKoduPicker.ItemsSource = birimList;
                BirimKoduPicker.ItemDisplayBinding = new Binding("BirimAdi");
                BirimKoduPicker.SelectedItem = birimList.First();
            }
            else
            {
                await DisplayAlert("Bilgi", "Seçilen stok kodu için birim bilgisi bulunamadı.", "Tamam");
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", $"Birim yüklenirken bir hata oluştu: {ex.Message}", "Tamam");
        }
    }

    /// <summary>Last known position, else a fresh fix; saved lines carry enlem/boylam.</summary>
    private async Task<Location> GetLocationAsync()
    {
        try
        {
            // The cached position is tried first, so a fresh fix (up to 30 seconds) is requested
            // only when none is cached.
            var location = await Geolocation.GetLastKnownLocationAsync()
                ?? await Geolocation.GetLocationAsync(new GeolocationRequest { DesiredAccuracy = GeolocationAccuracy.High, Timeout = TimeSpan.FromSeconds(30) });
            enlem = location.Latitude;
            boylam = location.Longitude;
            return location;
        }
        catch (FeatureNotSupportedException)
        {
            await DisplayAlert("Hata", "Konum özelliği desteklenmiyor.", "Tamam");
        }
        catch (PermissionException)
        {
            await DisplayAlert("Hata", "Konum izni reddedildi.", "Tamam");
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", "Konum alınamadı: " + ex.Message, "Tamam");
        }
        // On any failure the method returns null and enlem/boylam keep whatever an earlier call
        // stored.
        return null;
    }

    /// <summary>Stock on hand in the chosen depot now; 0 when it cannot be read.</summary>
    private async Task<double> GetDepodakiMiktar(string stokKodu)
    {
        try
        {
            var sonuc = await IrsaliyeGetAsync($"api/Stok/GetDepodakiMiktar?{Yetki}&stokKodu={stokKodu}&depoKodu={secilenDepoNo}&tarih={DateTime.Now:yyyy-MM-dd HH:mm:ss}");
            // The body is parsed with the invariant culture, so "12.5" reads as 12.5 whatever the
            // device language. An unparsable body returns 0 silently, and with negative selling
            // off, RiskVeStokUygun then rejects any positive quantity.
            if (sonuc != null && double.TryParse(sonuc, NumberStyles.Float, CultureInfo.InvariantCulture, out var miktar))
            {
                return miktar;
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", "Depodaki Miktar yüklenemedi: " + ex.Message, "Tamam");
        }
        return 0;
    }

    /// <summary>
    /// Empty text counts as 0. Other text is converted with the current culture and throws if it is
    /// not a number.
    /// </summary>
    private static double Sayi(string text) => string.IsNullOrEmpty(text) ? 0 : Convert.ToDouble(text);

    /// <summary>
    /// Risk limit for sales (balance projected with this note's total) and, unless negative
    /// selling is allowed, stock on hand. False after telling the user why.
    /// </summary>
    private async Task<bool> RiskVeStokUygun(string stokKodu, double miktar, string birim, bool yalnizSatis)
    {
        // Worked case for a sale: with BAKIYE 800 and GenelToplam 300, bakiye is 1100. With
        // RiskSiniri 1000 and Teminati 0, the sum is 1000 − 1100 + 0 = −100, so the line is
        // refused. With Teminati 200 the sum is 100 and the line passes. A RiskSiniri of 0 or less
        // disables the check.
        double bakiye = (double)(_musteriDetay.BAKIYE ?? 0) + (_alisSatisTipi == "ALIS" ? -GenelToplam : GenelToplam);
        if (_musteriDetay.RiskSiniri - bakiye + _musteriDetay.Teminati < 0 && _musteriDetay.RiskSiniri > 0 && _alisSatisTipi == "SATIS")
        {
            await DisplayAlert("Hata", "Müşteri Risk Sınırı Aşılıyor. Tahsilat Almanız gereklidir.", "Tamam");
            return false;
        }
        // With yalnizSatis true (manual lines) stock is checked only for sales. With false
        // (campaign gift lines) it is checked for any purchase/sale type.
        if (!Preferences.Get("NegatifSatis", false) && (!yalnizSatis || _alisSatisTipi == "SATIS"))
        {
            double depodakiMiktar = await GetDepodakiMiktar(stokKodu);
            if (depodakiMiktar < miktar)
            {
                await DisplayAlert("Hata", $"Deponuzu Negatife düşürme yetkiniz bulunmamaktadır. Deponuzda {depodakiMiktar} {birim} Kadar bulunmaktadır. Yöneticiniz ile görüşünüz.", "Tamam");
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// One line as posted to api/Irsaliye/EvrakKaydet, header taken from the screen. Discounts
    /// apply one after another; the VAT is that of the discounted total, as on the invoice page.
    /// </summary>
    private IrsaliyeKaydetRequest YeniIrsaliyeSatiri(string stokKodu, double fiyat, double kdvOrani, double[] iskonto, double miktar, string birimKodu, string kosulKodu)
    {
        var satir = new IrsaliyeKaydetRequest
        {
            StokKodu = stokKodu, Fiyat = fiyat, SatirKdvOrani = kdvOrani,
            Iskonto1 = iskonto[0], Iskonto2 = iskonto[1], Iskonto3 = iskonto[2], Iskonto4 = iskonto[3],
            DepoKodu = secilenDepoNo, Miktar = miktar, BirimKodu = birimKodu,
            EvrakSeri = EvrakSeriEntry.Text, EvrakSira = long.Parse(EvrakSiraEntry.Text),
            EvrakTarihi = EvrakTarihiPicker.Date ?? DateTime.Today, Teslimtarihi = TeslimTarihiPicker.Date ?? DateTime.Today, OdemeTarihi = OdemeTarihiPicker.Date ?? DateTime.Today,
            MusteriKodu = _musteriKodu, AdresSiraNo = Convert.ToInt32(_adresKodu), DovizTipi = DovizTipiPicker.SelectedItem?.ToString(), DovizKuru = 1,
            OzelKod = OzelKodPicker.SelectedItem?.ToString(), OdemeTipi = OdemeTipiPicker.SelectedItem?.ToString(),
            SiraNo = KaydedilenSatirlar.Count, FisNo = EvrakSeriEntry.Text + "-" + EvrakSiraEntry.Text,
            AlisSatisTipi = _alisSatisTipi, GirisCikisTipi = _girisCikisTipi, EvrakTipi = _evrakTipi, NormalIade = _normalIade,
            Aciklama = !string.IsNullOrEmpty(AciklamaEntry.Text) ? AciklamaEntry.Text : "Belirtilmedi",
            Enlem = enlem, Boylam = boylam,
            NorveliaZaman = (int)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds,
            Kdv1 = 1, Kdv2 = 8, Kdv3 = 10, Kdv4 = 18, Kdv5 = 20, KalemAdedi = 1, KosulKodu = kosulKodu,
            DetayGuid = Guid.NewGuid().ToString(), MasterGuid = Guid.NewGuid().ToString(),
            SirketAdi = _sirketAdi, KullaniciAdi = _kullaniciAdi, LisansNumarasi = _lisansNumarasi,
        };
        // SatirToplami keeps the gross amount before discounts. Each discount is taken from what
        // the previous ones left. For example, 10 × 50 = 500; a 10% discount takes 50, a 5%
        // discount takes 22.5 of the remaining 450, and 20% VAT on 427.5 gives 85.5. A zero or
        // negative rate contributes nothing.
        satir.SatirToplami = satir.Miktar * satir.Fiyat;
        double kalan = satir.SatirToplami;
        var tutar = new double[4];
        for (int i = 0; i < 4; i++)
        {
            tutar[i] = iskonto[i] > 0 ? kalan * iskonto[i] / 100 : 0;
            kalan -= tutar[i];
        }
        satir.SatirIskontoToplami1 = tutar[0];
        satir.SatirIskontoToplami2 = tutar[1];
        satir.SatirIskontoToplami3 = tutar[2];
        satir.SatirIskontoToplami4 = tutar[3];
        satir.SatirKdvToplami = kalan * satir.SatirKdvOrani / 100;
        return satir;
    }

    private async void EkleSatir()
    {
        // Parsed with the current culture, like the other numeric entries on this path.
        if (!double.TryParse(MiktarEntry.Text, out var girilenMiktar))
        {
            await DisplayAlert("Hata", "Miktar geçerli bir sayı değil.", "Tamam");
            return;
        }
        if (BirimKoduPicker.SelectedItem is not BirimModel secilenBirim || secilenBirim.Pay == null || secilenBirim.Payda == null)
        {
            await DisplayAlert("Hata", "Seçili birim geçersiz.", "Tamam");
            return;
        }
        // A zero Pay would divide by zero in the conversion below, and a zero Payda would make
        // every quantity 0.
        if (secilenBirim.Pay == 0 || secilenBirim.Payda == 0)
        {
            await DisplayAlert("Uyarı", "Birim çevirme katsayıları geçersiz.", "Tamam");
            return;
        }
        // Entered quantity in the main unit: entry * payda / pay.
        girilenMiktar = girilenMiktar * (double)secilenBirim.Payda / (double)secilenBirim.Pay;

        // The risk and stock check runs on the converted main-unit quantity and before the return
        // checks, so a refused stock line never asks for a return description.
        if (!await RiskVeStokUygun(StokKoduLabel.Text, girilenMiktar, StokAnaBirimi.Text, true))
        {
            return;
        }
        if (_normalIade == "IADE" && string.IsNullOrEmpty(AciklamaEntry.Text))
        {
            await DisplayAlert("Hata", "Iade için açıklama girmelisiniz.", "Tamam");
            return;
        }
        // A description of exactly 10 characters passes this check.
        if (_normalIade == "IADE" && AciklamaEntry.Text.Length < 10)
        {
            await DisplayAlert("Hata", "Iade için açıklama girmelisiniz.10 Karakterden uzun yazılmalıdır.", "Tamam");
            return;
        }

        // Payment-type rules (NAKIT / KREDIKARTI / ACIK by default) cap the first discount of a
        // normal sale while the customer balance is within the rule's limit; the last match wins.
        string odemeTipi = OdemeTipiPicker.SelectedItem?.ToString();
        var kurallar = new[]
        {
            (Preferences.Get("IskontoSarti", "NAKIT"), Preferences.Get("IskontoBakiyeLimiti", 0.0f), Preferences.Get("IskontoZorunlu", 0), Preferences.Get("Iskonto1", 0.0f)),
            (Preferences.Get("IskontoSarti2", "KREDIKARTI"), Preferences.Get("IskontoBakiyeLimiti2", 0.0f), Preferences.Get("IskontoZorunlu2", 0), Preferences.Get("Iskonto4", 0.0f)),
            (Preferences.Get("IskontoSarti3", "ACIK"), Preferences.Get("IskontoBakiyeLimiti3", 0.0f), Preferences.Get("IskontoZorunlu3", 0), Preferences.Get("Iskonto7", 0.0f)),
        };
        bool iskontoMudahaleIslPasif = false;
        for (int i = 0; i < kurallar.Length; i++)
        {
            var (sart, bakiyeLimiti, zorunlu, deger) = kurallar[i];
            // The third rule also matches payment type "ACIK" whatever its configured condition
            // is. Worked case: NAKIT payment, balance 500 at or under limit 1000, rule forced with
            // value 5, and Iskonto1 typed as 8. Iskonto1 becomes 5 and the other three become 0.
            if ((sart == odemeTipi || (i == 2 && odemeTipi == "ACIK")) && _musteriDetay.BAKIYE <= bakiyeLimiti
                && _alisSatisTipi == "SATIS" && _normalIade == "NORMAL" && zorunlu == 1 && deger < Sayi(Iskonto1.Text))
            {
                Iskonto1.Text = deger.ToString();
                Iskonto2.Text = Iskonto3.Text = Iskonto4.Text = "0";
                iskontoMudahaleIslPasif = true;
            }
        }

        var iskontoAlanlari = new[] { Iskonto1, Iskonto2, Iskonto3, Iskonto4 };
        // Once a payment-type rule has set the discounts, the per-user limits below are not
        // checked.
        if (Preferences.Get("IskontoMudahale", false) && !iskontoMudahaleIslPasif && _alisSatisTipi == "SATIS" && _normalIade == "NORMAL"
            && Preferences.Get("SatirIskLimit", false))
        {
            for (int i = 0; i < 4; i++)
            {
                // A limit of 0 means no limit. With a limit of 15, a typed discount of 20 stops
                // the line, and 15 is accepted.
                double limit = Preferences.Get($"SatirIsk{i + 1}Limit", 0);
                if (Sayi(iskontoAlanlari[i].Text) > limit && limit > 0)
                {
                    await DisplayAlert("Hata", $"Size Tanımlı Iskonto {i + 1} Limiti aşılıyor. Yetkinizi Yöneticiniz ile görüşünüz.", "Tamam");
                    return;
                }
            }
        }

        // Checking the sequence here lets YeniIrsaliyeSatiri call long.Parse on it without
        // throwing.
        if (!long.TryParse(EvrakSiraEntry.Text, out _) || !double.TryParse(FiyatLabel.Text, out double satirFiyati) || !double.TryParse(KdvEntry.Text, out double satirKdvOrani))
        {
            await DisplayAlert("Uyarı", "Evrak sıra, fiyat ve KDV sayı olmalıdır.", "Tamam");
            return;
        }
        // The quantity was converted to the main unit, so the main unit, not the picked unit, is
        // sent as the line's unit.
        var satir = YeniIrsaliyeSatiri(StokKoduLabel.Text, satirFiyati, satirKdvOrani,
            iskontoAlanlari.Select(e => Sayi(e.Text)).ToArray(), girilenMiktar, StokAnaBirimi.Text, "");
        await KaydetIrsaliye(satir);
    }

    /// <summary>Adds the free-goods line of an applied campaign (price 0, campaign's unit).</summary>
    private async Task EkleSatirKampanya(KampanyaHediyeModel kampanyaBilgisi, double hediyeMiktar)
    {
        if (!await RiskVeStokUygun(kampanyaBilgisi.StokKoduHediye, hediyeMiktar, kampanyaBilgisi.BirimKoduKoduHediye, false))
        {
            return;
        }
        // With price 0 the gross amount, every discount amount and the VAT all come out 0. The
        // campaign's discount rate is still recorded in the first discount slot.
        var satir = YeniIrsaliyeSatiri(kampanyaBilgisi.StokKoduHediye, 0, 0, new[] { kampanyaBilgisi.Iskonto, 0, 0, 0 },
            hediyeMiktar, kampanyaBilgisi.BirimKoduKoduHediye, kampanyaBilgisi.KampanyaKodu);
        await KaydetIrsaliye(satir);
    }

    /// <summary>Quantity of the campaign's product already on this note (campaign lines excluded).</summary>
    private async Task<double> GetEvraktakiMiktarIrsaliyeAsync(string evrakSeri, string evrakSira, string tipi,
        string evrakTipi, string kampanyaKodu, string musteriKodu, string stokKodu)
    {
        try
        {
            var json = await IrsaliyeGetAsync($"api/Kampanya/GetEvraktakiMiktarIrsaliye?{Yetki}&evrakSeri={evrakSeri}&evrakSira={evrakSira}&tipi={tipi}&evrakTipi={evrakTipi}&kampanyaKodu={kampanyaKodu}&musteriKodu={musteriKodu}&stokKodu={stokKodu}");
            // Reads the "miktar" field of a JSON object. A missing field or a non-numeric value
            // falls through to 0, the same result as a failed request.
            if (json != null && JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(json).TryGetValue("miktar", out var miktar)
                && miktar.TryGetDouble(out var deger))
            {
                return deger;
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", "Miktar verisi alınırken hata oluştu: " + ex.Message, "Tamam");
        }
        return 0;
    }

    /// <summary>
    /// Campaign row, as on the order page: a radio button to choose it, its code and type,
    /// "Uygula"/"Kaldır" (the Durum the server reported) and "Detay"; each button carries the campaign.
    /// </summary>
    private DataTemplate CreateKampanyaTemplate() => new DataTemplate(() =>
    {
        // Every row shares the "Kampanyalar" group, so checking one campaign's radio button clears
        // the others.
        var secim = new RadioButton { GroupName = "Kampanyalar" };
        secim.SetBinding(RadioButton.IsCheckedProperty, "IsSelected");
        secim.CheckedChanged += OnKampanyaSelected;
        var kodLabel = new Label { FontAttributes = FontAttributes.Bold, VerticalOptions = LayoutOptions.Center };
        kodLabel.SetBinding(Label.TextProperty, "KampanyaKodu");
        var tipLabel = new Label { VerticalOptions = LayoutOptions.Center };
        tipLabel.SetBinding(Label.TextProperty, "KampanyaTipi");
        var uygulaButton = new Button { WidthRequest = 90 };
        uygulaButton.SetBinding(Button.TextProperty, "Durum");
        // Binding to "." puts the row's own campaign object in CommandParameter, and the click
        // handlers read the campaign from there.
        uygulaButton.SetBinding(Button.CommandParameterProperty, ".");
        uygulaButton.Clicked += OnKampanyaUygulaClicked;
        var detayButton = new Button { Text = "Detay", WidthRequest = 80 };
        detayButton.SetBinding(Button.CommandParameterProperty, ".");
        detayButton.Clicked += OnKampanyaDetayClicked;
        return new HorizontalStackLayout { Spacing = 8, Padding = 5, Children = { secim, kodLabel, tipLabel, uygulaButton, detayButton } };
    });
}
