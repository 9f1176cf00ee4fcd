/*
 * Turns the line the user has typed into the order form into one or two saved order lines, and
 * adds the campaign-gift lines and campaign lookups used with them. EkleSatir runs its checks in a
 * fixed order: the quantity and unit conversion, the customer risk limit, the warehouse stock, and
 * then the discount caps and per-user limits read from Preferences. Any failed check shows an
 * alert and stops. It then builds a SiparisKaydetRequest with cascaded discount and VAT amounts
 * and passes it to KaydetSiparis, followed by a 100%-discount free-goods line when a free quantity
 * was entered. EkleSatirKampanya repeats the risk check and saves a zero-priced gift line. The two
 * Get helpers query campaign endpoints over HTTP and return 0 when no value can be read. All of
 * them read the page's shared state: _musteriDetay, _alisSatisTipi, _normalIade, GenelToplam, the
 * selected pickers and the count of KaydedilenSatirlar.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Media;
using MideTra.Models;
using MideTra.Services;
using System.Net.Http.Json;
using System.Text.Json;
using ZXing.Net.Maui;
using static System.Net.Mime.MediaTypeNames;
using Preferences = Microsoft.Maui.Storage.Preferences;
namespace MideTra.Pages
{
    public partial class SiparisPage : TabbedPage
    {
        /// <summary>
        /// Entry point for adding the current form line; it is async void, so it returns nothing to
        /// the caller and reports every problem through DisplayAlert. The checks before the
        /// SiparisKaydetRequest is built each show an alert and return, and nothing is saved until
        /// all of them pass. The discount clamping further down can rewrite the Iskonto entries,
        /// and those rewritten values stay on screen even if a later check stops the save.
        /// </summary>
        private async void EkleSatir()
        {
            // Quantity converted into the stock's main unit. Each failed branch below returns, so
            // any code past this block sees a converted value.
            double eyuklenecekAnaBirimMiktar = 0;
            if (double.TryParse(MiktarEntry.Text, out var girilenMiktar))
            {
                var secilenBirimModel = BirimKoduPicker.SelectedItem as BirimModel;
                // Both patterns need a non-null selected BirimModel with non-null Pay and Payda. A
                // missing selection fails here as well and goes to the "invalid unit" alert.
                if (secilenBirimModel?.Pay is double pay && secilenBirimModel?.Payda is double payda)
                {
                    if (pay != 0 && payda != 0)
                    {
                        // Converts the entered unit to the main unit. For example, 3 entered with
                        // Pay 1 and Payda 12 gives 3 * 12 / 1 = 36, and 3 with Pay 2 and Payda 1
                        // gives 1.5. Checking both factors against zero keeps the division and the
                        // result away from zero or infinity.
                        eyuklenecekAnaBirimMiktar = (girilenMiktar * payda) / pay;
                    }
                    else
                    {
                        await DisplayAlert("Uyarý", "Birim Cevirme katsayilari gecersiz.", "Tamam");
                        return;
                    }
                }
                else
                {
                    await DisplayAlert("Hata", "Secili birim gecersiz.", "Tamam");
                    return;
                }
            }
            else
            {
                await DisplayAlert("Hata", "Miktar geçerli bir sayı değil.", "Tamam");
                return;
            }

            // The three locals have similar names but hold different things: caribakiyeLimit is
            // the risk limit, caribakiye is the guarantee (Teminati) and cariBakiye is the
            // balance, with a null BAKIYE treated as 0.
            var caribakiyeLimit = 0.0;
            var caribakiye = 0.0;
            var cariBakiye = 0.0;

            caribakiyeLimit = _musteriDetay.RiskSiniri;
            caribakiye = _musteriDetay.Teminati;
            cariBakiye = _musteriDetay.BAKIYE ?? 0;

            // Projects the balance with the document's running GenelToplam: subtracted for ALIS,
            // added otherwise. The line being entered now is not added in this projection.
            if (_alisSatisTipi == "ALIS")
            {
                cariBakiye = cariBakiye - GenelToplam;
            }
            else
            {
                cariBakiye = cariBakiye + GenelToplam;
            }

            // Blocks only SATIS documents whose customer has a positive risk limit; a limit of 0
            // or less turns the check off. Example: limit 10000, balance 8000, GenelToplam 3000
            // and guarantee 500 give 10000 - 11000 + 500 = -500, so the line is refused.
            if (caribakiyeLimit - cariBakiye + caribakiye < 0 && caribakiyeLimit > 0 && _alisSatisTipi == "SATIS")
            {
                await DisplayAlert("Hata", "Müşteri Risk Sınırı Aşılıyor. Tahsilat almanız gereklidir.", "Tamam");
                return;
            }

            // When the NegatifSatis preference is off (the default), a sale may not take more than
            // the warehouse holds. ALIS documents skip this check.
            var negatif = Preferences.Default.Get<bool>("NegatifSatis", false);
            double mevcut;
            if (!bool.Parse(negatif.ToString()) && _alisSatisTipi == "SATIS")
            {



                // The stock on hand is fetched for the current stock code and compared with the
                // converted main-unit quantity, not the typed one. For example, 36 main units
                // requested against 10 on hand is refused, and the alert names the 10 and the main
                // unit.
                mevcut = await GetDepodakiMiktar(StokKoduLabel.Text);
                if (mevcut < eyuklenecekAnaBirimMiktar)
                {
                    await DisplayAlert("Hata", "Deponuzu Negatife dusurme yetkiniz bulunmamaktadir. Deponuzda "+ mevcut.ToString() + " "+ StokAnaBirimi.Text + " Kadar bulunmaktadir. Yoneticiniz ile gorusunuz.", "Tamam");
                    return;
                }
            }

            // Three discount rules are read from Preferences. Each has a payment type it applies
            // to, a balance ceiling, a mandatory flag and a maximum rate, and the rates come from
            // the keys Iskonto1, Iskonto4 and Iskonto7. A missing setting gives limit 0, flag 0
            // and rate 0, so an unset rule never clamps.
            var _iskontolimit = Preferences.Default.Get<float>("IskontoBakiyeLimiti", 0);
            var _iskontosarti = Preferences.Default.Get<string>("IskontoSarti", "NAKIT");
            var _iskontozorunlu = Preferences.Default.Get<int>("IskontoZorunlu", 0);
            var _iskonto = Preferences.Default.Get<float>("Iskonto1", 0);

            var _iskontolimit2 = Preferences.Default.Get<float>("IskontoBakiyeLimiti2", 0);
            var _iskontosarti2 = Preferences.Default.Get<string>("IskontoSarti2", "KREDIKARTI");
            var _iskontozorunlu2 = Preferences.Default.Get<int>("IskontoZorunlu2", 0);
            var _iskonto2 = Preferences.Default.Get<float>("Iskonto4", 0);

            var _iskontolimit3 = Preferences.Default.Get<float>("IskontoBakiyeLimiti3", 0);
            var _iskontosarti3 = Preferences.Default.Get<string>("IskontoSarti3", "ACIK");
            var _iskontozorunlu3 = Preferences.Default.Get<int>("IskontoZorunlu3", 0);
            var _iskonto3 = Preferences.Default.Get<float>("Iskonto7", 0);

            // Set when any rule below overwrites the discount entries; this turns off the per-user
            // limit check further down for this line.
            var iskkontrol = false;
            // Rule 1 applies when the chosen payment type equals its setting, the customer balance
            // is at or below its ceiling, and the document is a normal (not return) sale. Because
            // BAKIYE is nullable, a null balance makes the comparison false and the rule is
            // skipped.
            if (_iskontosarti == OdemeTipiPicker.SelectedItem?.ToString())
            {
                if (_musteriDetay.BAKIYE <= _iskontolimit && _alisSatisTipi == "SATIS" && _normalIade == "NORMAL")
                {
                    var isk = string.IsNullOrEmpty(Iskonto1.Text) ? 0 : Convert.ToDouble(Iskonto1.Text);
                    if (_iskontozorunlu == 1 && _iskonto < isk)
                    {
                        Iskonto1.Text = _iskonto.ToString();
                        Iskonto2.Text = "0";
                        Iskonto3.Text = "0";
                        Iskonto4.Text = "0";
                        iskkontrol = true;
                    }
                }
            }



            // Rule 2 works the same way as rule 1 and reads Iskonto1 again, so if an earlier rule
            // already clamped it, this rule sees the clamped value. Rules only overlap when their
            // payment-type settings match the same picker value.
            if (_iskontosarti2 == OdemeTipiPicker.SelectedItem?.ToString())
            {
                if (_musteriDetay.BAKIYE <= _iskontolimit2 && _alisSatisTipi == "SATIS" && _normalIade == "NORMAL")
                {
                    var isk = string.IsNullOrEmpty(Iskonto1.Text) ? 0 : Convert.ToDouble(Iskonto1.Text);
                    if (_iskontozorunlu2 == 1 && _iskonto2 < isk)
                    {
                        Iskonto1.Text = _iskonto2.ToString();
                        Iskonto2.Text = "0";
                        Iskonto3.Text = "0";
                        Iskonto4.Text = "0";
                        iskkontrol = true;
                    }
                }
            }

            // Unlike the first two rules, rule 3 also applies whenever the picker's value is
            // literally "ACIK", whatever IskontoSarti3 holds.
            if (_iskontosarti3 == OdemeTipiPicker.SelectedItem?.ToString() || OdemeTipiPicker.SelectedItem?.ToString() == "ACIK")
            {
                if (_musteriDetay.BAKIYE <= _iskontolimit3 && _alisSatisTipi == "SATIS" && _normalIade == "NORMAL")
                {
                    var isk = string.IsNullOrEmpty(Iskonto1.Text) ? 0 : Convert.ToDouble(Iskonto1.Text);
                    if (_iskontozorunlu3 == 1 && _iskonto3 < isk)
                    {
                        Iskonto1.Text = _iskonto3.ToString();
                        Iskonto2.Text = "0";
                        Iskonto3.Text = "0";
                        Iskonto4.Text = "0";
                        iskkontrol = true;
                    }
                }
            }


            // Per-user line discount limits are checked only when IskontoMudahale is on, no rule
            // above clamped the entries, and the document is a normal sale.
            var iskontolf = Preferences.Default.Get<bool>("IskontoMudahale", false);
            if (iskontolf && iskkontrol == false && _alisSatisTipi == "SATIS" && _normalIade == "NORMAL")
            {
                var lfixskontotutar = Preferences.Default.Get<bool>("SatirIskLimit", false);
                // Each of the four limits is an integer, and 0 means no limit for that discount.
                // For example, SatirIsk1Limit 10 with 12 typed in Iskonto1 is refused. The limits
                // are checked in order, and the first one exceeded stops the method.
                if (lfixskontotutar == true)
                {
                    var lfisk1 = Preferences.Default.Get<int>("SatirIsk1Limit", 0);
                    var lfisk2 = Preferences.Default.Get<int>("SatirIsk2Limit", 0);
                    var lfisk3 = Preferences.Default.Get<int>("SatirIsk3Limit", 0);
                    var lfisk4 = Preferences.Default.Get<int>("SatirIsk4Limit", 0);
                    var isk1 = string.IsNullOrEmpty(Iskonto1.Text) ? 0 : Convert.ToDouble(Iskonto1.Text);
                    var isk2 = string.IsNullOrEmpty(Iskonto2.Text) ? 0 : Convert.ToDouble(Iskonto2.Text);
                    var isk3 = string.IsNullOrEmpty(Iskonto3.Text) ? 0 : Convert.ToDouble(Iskonto3.Text);
                    var isk4 = string.IsNullOrEmpty(Iskonto4.Text) ? 0 : Convert.ToDouble(Iskonto4.Text);
                    if (isk1 > lfisk1 && lfisk1 > 0)
                    {
                        await DisplayAlert("Hata", "Size Tanımlı Iskonto 1 Limiti aşılıyor. Yetkinizi Yoneticiniz ile gorusunuz.", "Tamam");
                        return;
                    }
                    if (isk2 > lfisk2 && lfisk2 > 0)
                    {
                        await DisplayAlert("Hata", "Size Tanımlı Iskonto 2 Limiti aşılıyor. Yetkinizi Yoneticiniz ile gorusunuz.", "Tamam");
                        return;
                    }
                    if (isk3 > lfisk3 && lfisk3 > 0)
                    {
                        await DisplayAlert("Hata", "Size Tanımlı Iskonto 3 Limiti aşılıyor. Yetkinizi Yoneticiniz ile gorusunuz.", "Tamam");
                        return;
                    }
                    if (isk4 > lfisk4 && lfisk4 > 0)
                    {
                        await DisplayAlert("Hata", "Size Tanımlı Iskonto 4 Limiti aşılıyor. Yetkinizi Yoneticiniz ile gorusunuz.", "Tamam");
                        return;
                    }

                }

            }

            // Free-goods quantity. Text that is empty, not a number, or zero or less means no free
            // line. The flag also sets the main line's KosulKodu and the refresh argument passed
            // to KaydetSiparis.
            double mfmiktari = 0;
            bool mfmiktarsifirdanbuyuk = false;
            if (double.TryParse(MFMiktarEntry.Text, out mfmiktari))
            {
                if (mfmiktari > 0)
                {
                    mfmiktarsifirdanbuyuk = true;

                }
            }

            // Short-circuit parsing: the first field that fails to parse skips the rest, and any
            // failure gives one combined alert. This runs after the discount clamping, so clamped
            // entries stay changed even when the method returns here.
            if (!long.TryParse(EvrakSiraEntry.Text, out long evrakSira) || !double.TryParse(FiyatLabel.Text, out double satirFiyati) || !double.TryParse(KdvEntry.Text, out double satirKdvOrani))
            {
                await DisplayAlert("Uyarı", "Evrak sıra, fiyat ve KDV sayı olmalıdır.", "Tamam");
                return;
            }
            // The SatirIskontoToplami fields first copy the typed discount rates and are
            // overwritten below with computed amounts. BirimKodu is the stock's main unit because
            // Miktar was converted to it. SiraNo is the number of lines saved so far.
            // NorveliaZaman is whole seconds since the Unix epoch in UTC. Each call creates a new
            // MasterGuid and DetayGuid.
            var yeniSatir = new SiparisKaydetRequest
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
                Miktar = eyuklenecekAnaBirimMiktar,
                BirimKodu = StokAnaBirimi.Text,

                EvrakSeri = EvrakSeriEntry.Text,
                EvrakSira = evrakSira,
                EvrakTarihi = EvrakTarihiPicker.Date.Value,
                Teslimtarihi = TeslimTarihiPicker.Date.Value,
                OdemeTarihi = OdemeTarihiPicker.Date.Value,
                MusteriKodu = _musteriKodu,
                AdresSiraNo = Convert.ToInt32(_adresKodu),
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
                NorveliaZaman = (int)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds,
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
                KosulKodu = mfmiktarsifirdanbuyuk ? "MF_" + StokKoduLabel.Text : "",
                DetayGuid = Guid.NewGuid().ToString(),
                MasterGuid = Guid.NewGuid().ToString(),
                SirketAdi = _sirketAdi,
                KullaniciAdi = _kullaniciAdi,
                LisansNumarasi = _lisansNumarasi
            };
            // Gross line amount before discounts, in main-unit quantity times the label price.
            yeniSatir.SatirToplami = yeniSatir.Miktar * yeniSatir.Fiyat;


            double satirIskontoToplami1 = 0;
            double satirIskontoToplami2 = 0;
            double satirIskontoToplami3 = 0;
            double satirIskontoToplami4 = 0;
            double satirIskontoToplami5 = 0;
            // The discounts cascade, each applied to what the previous ones left. Example: a total
            // of 1000 with 10% gives 100, then 5% on 900 gives 45, then 2% on 855 gives 17.1. A
            // rate of 0 or less leaves its amount at 0. IskontoM is always 0 here, so the fifth
            // step never runs for these lines.
            if (yeniSatir.Iskonto1 > 0)
            {
                satirIskontoToplami1 = yeniSatir.SatirToplami * yeniSatir.Iskonto1 / 100.0;
            }
            if (yeniSatir.Iskonto2 > 0)
            {
                satirIskontoToplami2 = (yeniSatir.SatirToplami - satirIskontoToplami1) * yeniSatir.Iskonto2 / 100.0;
            }
            if (yeniSatir.Iskonto3 > 0)
            {
                satirIskontoToplami3 = (yeniSatir.SatirToplami - satirIskontoToplami1 - satirIskontoToplami2) * yeniSatir.Iskonto3 / 100.0;
            }
            if (yeniSatir.Iskonto4 > 0)
            {
                satirIskontoToplami4 = (yeniSatir.SatirToplami - satirIskontoToplami1 - satirIskontoToplami2 - satirIskontoToplami3) * yeniSatir.Iskonto4 / 100.0;
            }
            if (yeniSatir.IskontoM > 0)
            {
                satirIskontoToplami5 = (yeniSatir.SatirToplami - satirIskontoToplami1 - satirIskontoToplami2 - satirIskontoToplami3 - satirIskontoToplami4) * yeniSatir.IskontoM / 100.0;
            }
            double satirKdvToplami = 0;
            // VAT is taken on the net after all five discount amounts. Continuing the example, a
            // net of 837.9 at 20% gives 167.58.
            satirKdvToplami = ((yeniSatir.SatirToplami - (satirIskontoToplami1 + satirIskontoToplami2 + satirIskontoToplami3 + satirIskontoToplami4 + satirIskontoToplami5)) * yeniSatir.SatirKdvOrani / 100.0);
            yeniSatir.SatirKdvToplami = satirKdvToplami;

            // Replaces the rate values copied in the initializer with the computed amounts, so
            // these fields hold money, not percentages, when the line is saved.
            yeniSatir.SatirIskontoToplami1 = satirIskontoToplami1;
            yeniSatir.SatirIskontoToplami2 = satirIskontoToplami2;
            yeniSatir.SatirIskontoToplami3 = satirIskontoToplami3;
            yeniSatir.SatirIskontoToplami4 = satirIskontoToplami4;
            yeniSatir.SatirIskontoToplamiM = satirIskontoToplami5;

            // The main line is saved before the free-goods line, so the free line can reuse its
            // line number + 1 and its identifiers; the screen is refreshed after the last of them.
            await KaydetSiparis(yeniSatir, !mfmiktarsifirdanbuyuk);


            // MFMiktarEntry is read again after the main line's save has returned, and the free
            // line depends on that text.
            if (double.TryParse(MFMiktarEntry.Text, out mfmiktari))
            {
                if (mfmiktari > 0)
                {
                    // The free line copies the main line's document header, MasterGuid, unit and
                    // price, takes a new DetayGuid and the next SiraNo, and sets a 100% first
                    // discount. Its quantity is used as typed: it is not converted through Pay and
                    // Payda and is not checked against warehouse stock.
                    var yeniEkSatir = new SiparisKaydetRequest
                    {
                        KullaniciAdi = yeniSatir.KullaniciAdi,
                        LisansNumarasi = yeniSatir.LisansNumarasi,
                        SirketAdi = yeniSatir.SirketAdi,
                        EvrakSeri = yeniSatir.EvrakSeri,
                        EvrakSira = yeniSatir.EvrakSira,
                        AlisSatisTipi = yeniSatir.AlisSatisTipi,
                        GirisCikisTipi = yeniSatir.GirisCikisTipi,
                        EvrakTipi = yeniSatir.EvrakTipi,
                        EvrakTarihi = yeniSatir.EvrakTarihi,
                        Teslimtarihi = yeniSatir.Teslimtarihi,
                        OdemeTarihi = yeniSatir.OdemeTarihi,
                        MusteriKodu = yeniSatir.MusteriKodu,
                        StokKodu = yeniSatir.StokKodu,
                        BirimKodu = yeniSatir.BirimKodu,
                        Miktar = mfmiktari,
                        SiraNo = yeniSatir.SiraNo + 1,
                        SatirKdvOrani = yeniSatir.SatirKdvOrani,
                        Fiyat = yeniSatir.Fiyat,
                        Iskonto1 = 100,
                        Iskonto2 = 0,
                        Iskonto3 = 0,
                        Iskonto4 = 0,
                        IskontoM = 0,
                        BirimSiraNumarasi = yeniSatir.BirimSiraNumarasi,
                        DepoKodu = yeniSatir.DepoKodu,
                        AdresSiraNo = yeniSatir.AdresSiraNo,
                        Enlem = yeniSatir.Enlem,
                        Boylam = yeniSatir.Boylam,
                        MasterGuid = yeniSatir.MasterGuid,
                        DetayGuid = Guid.NewGuid().ToString(),
                        NormalIade = yeniSatir.NormalIade,
                        FisNo = yeniSatir.FisNo,
                        DovizTipi = yeniSatir.DovizTipi,
                        DovizKuru = yeniSatir.DovizKuru,
                        Aciklama = "MF_" + yeniSatir.StokKodu,
                        NorveliaZaman = yeniSatir.NorveliaZaman,
                        OdemeTipi = yeniSatir.OdemeTipi,
                        OzelKod = yeniSatir.OzelKod,
                        KosulKodu = "MF_" + yeniSatir.StokKodu,


                    };
                    // With a 100% first discount the discount amount equals the line total, so the
                    // net and the VAT come out as 0. For example, price 50 and quantity 2 give a
                    // total of 100, a discount of 100 and VAT of 0.
                    yeniEkSatir.SatirToplami = yeniEkSatir.Fiyat * yeniEkSatir.Miktar;
                    double enkIsk1 = yeniEkSatir.SatirToplami * 100 / 100.0;
                    yeniEkSatir.SatirIskontoToplami1 = enkIsk1;
                    yeniEkSatir.SatirIskontoToplami2 = 0;
                    yeniEkSatir.SatirIskontoToplami3 = 0;
                    yeniEkSatir.SatirIskontoToplami4 = 0;
                    yeniEkSatir.SatirIskontoToplamiM = 0;

                    double eksatirKdvToplami = ((yeniEkSatir.SatirToplami - (enkIsk1)) * yeniEkSatir.SatirKdvOrani / 100.0);
                    yeniEkSatir.SatirKdvToplami = eksatirKdvToplami;

                    // The last save of the sequence passes true.
                    await KaydetSiparis(yeniEkSatir, true);
                    // Only the free quantity is reset, so the next line added starts without a
                    // free-goods line while the other entries keep their values.
                    MFMiktarEntry.Text = "0"; // Sadece miktarı sıfırla
                }
            }

        }

        /// <summary>
        /// Saves one campaign gift line for the given quantity. It applies the same customer-risk
        /// check as EkleSatir but skips the unit conversion, stock and discount checks. EkleSatir
        /// uses TryParse, but this method uses long.Parse on the document number, so text that is
        /// not a number throws to the awaiting caller.
        /// </summary>
        private async Task EkleSatirKampanya(KampanyaHediyeModel kampanyaBilgisi, double hediyeMiktar)
        {

            var caribakiyeLimit = 0.0;
            var caribakiye = 0.0;
            var cariBakiye = 0.0;

            caribakiyeLimit = _musteriDetay.RiskSiniri;
            caribakiye = _musteriDetay.Teminati;
            cariBakiye = _musteriDetay.BAKIYE ?? 0;

            if (_alisSatisTipi == "ALIS")
            {
                cariBakiye = cariBakiye - GenelToplam;
            }
            else
            {
                cariBakiye = cariBakiye + GenelToplam;
            }

            if (caribakiyeLimit - cariBakiye + caribakiye < 0 && caribakiyeLimit > 0 && _alisSatisTipi == "SATIS")
            {
                await DisplayAlert("Hata", "Müşteri Risk Sınırı Aşılıyor. Tahsilat almanız gereklidir.", "Tamam");
                return;
            }


            // Price and VAT rate come out as 0 from both branches, so every amount computed below
            // is 0. The gift's stock code, unit and the campaign's first discount come from
            // kampanyaBilgisi, KosulKodu carries the campaign code, and hediyeMiktar is stored
            // without conversion.
            var yeniSatir = new SiparisKaydetRequest
            {
                StokKodu = kampanyaBilgisi.StokKoduHediye,
                Fiyat = (kampanyaBilgisi.KampanyaTipi == "BEDELSIZ") ? 0 : 0,
                SatirKdvOrani = (kampanyaBilgisi.KampanyaTipi == "BEDELSIZ") ? 0 : 0,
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
                EvrakTarihi = EvrakTarihiPicker.Date.Value,
                Teslimtarihi = TeslimTarihiPicker.Date.Value,
                OdemeTarihi = OdemeTarihiPicker.Date.Value,
                MusteriKodu = _musteriKodu,
                AdresSiraNo = Convert.ToInt32(_adresKodu),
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
                NorveliaZaman = (int)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds,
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
                LisansNumarasi = _lisansNumarasi
            };
            // Same gross, cascade and VAT steps as in EkleSatir. With a price of 0 the total is 0,
            // so all five discount amounts and the VAT stay 0 whatever the campaign's discount
            // rate is.
            yeniSatir.SatirToplami = yeniSatir.Miktar * yeniSatir.Fiyat;
            double satirIskontoToplami1 = 0;
            double satirIskontoToplami2 = 0;
            double satirIskontoToplami3 = 0;
            double satirIskontoToplami4 = 0;
            double satirIskontoToplami5 = 0;
            if (yeniSatir.Iskonto1 > 0)
            {
                satirIskontoToplami1 = yeniSatir.SatirToplami * yeniSatir.Iskonto1 / 100.0;
            }
            if (yeniSatir.Iskonto2 > 0)
            {
                satirIskontoToplami2 = (yeniSatir.SatirToplami - satirIskontoToplami1) * yeniSatir.Iskonto2 / 100.0;
            }
            if (yeniSatir.Iskonto3 > 0)
            {
                satirIskontoToplami3 = (yeniSatir.SatirToplami - satirIskontoToplami1 - satirIskontoToplami2) * yeniSatir.Iskonto3 / 100.0;
            }
            if (yeniSatir.Iskonto4 > 0)
            {
                satirIskontoToplami4 = (yeniSatir.SatirToplami - satirIskontoToplami1 - satirIskontoToplami2 - satirIskontoToplami3) * yeniSatir.Iskonto4 / 100.0;
            }
            if (yeniSatir.IskontoM > 0)
            {
                satirIskontoToplami5 = (yeniSatir.SatirToplami - satirIskontoToplami1 - satirIskontoToplami2 - satirIskontoToplami3 - satirIskontoToplami4) * yeniSatir.IskontoM / 100.0;
            }
            double satirKdvToplami = 0;
            satirKdvToplami = ((yeniSatir.SatirToplami - (satirIskontoToplami1 + satirIskontoToplami2 + satirIskontoToplami3 + satirIskontoToplami4 + satirIskontoToplami5)) * yeniSatir.SatirKdvOrani / 100.0);
            yeniSatir.SatirKdvToplami = satirKdvToplami;

            yeniSatir.SatirIskontoToplami1 = satirIskontoToplami1;
            yeniSatir.SatirIskontoToplami2 = satirIskontoToplami2;
            yeniSatir.SatirIskontoToplami3 = satirIskontoToplami3;
            yeniSatir.SatirIskontoToplami4 = satirIskontoToplami4;
            yeniSatir.SatirIskontoToplamiM = satirIskontoToplami5;

            // Saved with true as the second argument, as for the last line in EkleSatir.
            await KaydetSiparis(yeniSatir, true);

        }
        /// <summary>
        /// Asks the campaign endpoint for the quantity already on a document for the given filters.
        /// Every value is URI-escaped, and a null value is sent as an empty parameter. A new
        /// HttpClient with a 15-second timeout is created per call. Any failure returns 0, so a
        /// caller cannot tell "none on the document" from "could not be read".
        /// </summary>
        private async Task<double> GetEvraktakiMiktarSiparisAsync(string evrakSeri, string evrakSira, string tipi, string evrakTipi, string kampanyaKodu, string musteriKodu, string stokKodu)
        {
            try
            {
                var handler = new HttpClientHandler();

                using (HttpClient client = new HttpClient(handler))
                {
                    // When the timeout expires, GetAsync throws. The catch below handles it, so a
                    // slow server ends with an alert and 0.
                    client.Timeout = TimeSpan.FromSeconds(15);
                    string apiUrl = $"{_apiUrl}/api/Kampanya/GetEvraktakiMiktarSiparis?" +
                                    $"kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? "")}&" +
                                    $"lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? "")}&" +
                                    $"sirketAdi={Uri.EscapeDataString(_sirketAdi ?? "")}&" +
                                    $"evrakSeri={Uri.EscapeDataString(evrakSeri ?? "")}&" +
                                    $"evrakSira={Uri.EscapeDataString(evrakSira ?? "")}&" +
                                    $"tipi={Uri.EscapeDataString(tipi ?? "")}&" +
                                    $"evrakTipi={Uri.EscapeDataString(evrakTipi ?? "")}&" +
                                    $"kampanyaKodu={Uri.EscapeDataString(kampanyaKodu ?? "")}&" +
                                    $"musteriKodu={Uri.EscapeDataString(musteriKodu ?? "")}&" +
                                    $"stokKodu={Uri.EscapeDataString(stokKodu ?? "")}";

                    var response = await client.GetAsync(apiUrl);

                    // A non-success status returns 0 without any alert; only thrown exceptions
                    // reach the user.
                    if (response.IsSuccessStatusCode)
                    {
                        var responseContent = await response.Content.ReadAsStringAsync();
                        // The case-insensitive option affects property names only, not dictionary
                        // keys, so the lookup of "miktar" below is an exact match. Values
                        // deserialized into object arrive as JsonElement.
                        var result = JsonSerializer.Deserialize<Dictionary<string, object>>(
                            responseContent,
                            new JsonSerializerOptions
                            {
                                PropertyNameCaseInsensitive = true
                            }
                        );

                        // Miktar bilgisini al
                        if (result != null && result.TryGetValue("miktar", out var miktar))
                        {
                            // Miktar değerini double'a çevir
                            if (miktar is JsonElement jsonElement)
                            {
                                // TryGetDouble throws InvalidOperationException when the element
                                // is not a JSON number, and the catch below handles it. A number
                                // too large for a double returns false and falls through to 0.
                                if (jsonElement.TryGetDouble(out double miktarDouble))
                                {
                                    return miktarDouble;
                                }
                            }
                            else if (miktar is double miktarDouble)
                            {
                                return miktarDouble;
                            }
                            else if (miktar is string miktarString &&
                                     double.TryParse(miktarString, out double parsedMiktar))
                            {
                                return parsedMiktar;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // After the alert, execution continues to the final return, so this path also
                // yields 0.
                await DisplayAlert("Hata", $"Miktar verisi alýnýrken hata oluþtu: {ex.Message}", "Tamam");
            }

            // Hata durumunda 0 dön
            return 0;
        }

        /// <summary>
        /// Same request and parsing pattern as the quantity lookup, against the subtotal endpoint,
        /// reading the exact key "araToplam". A non-success status, a missing key or a value that
        /// cannot be read all return 0, and a thrown exception shows an alert first.
        /// </summary>
        private async Task<double> GetEvraktakiAraToplamSiparisAsync(string evrakSeri, string evrakSira, string tipi, string evrakTipi, string kampanyaKodu, string musteriKodu, string stokKodu)
        {
            try
            {
                var handler = new HttpClientHandler();

                using (HttpClient client = new HttpClient(handler))
                {
                    // A call that times out throws and ends in the catch below with an alert and
                    // 0.
                    client.Timeout = TimeSpan.FromSeconds(15);
                    string apiUrl = $"{_apiUrl}/api/Kampanya/GetEvraktakiAraToplamSiparis?" +
                                    $"kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? "")}&" +
                                    $"lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? "")}&" +
                                    $"sirketAdi={Uri.EscapeDataString(_sirketAdi ?? "")}&" +
                                    $"evrakSeri={Uri.EscapeDataString(evrakSeri ?? "")}&" +
                                    $"evrakSira={Uri.EscapeDataString(evrakSira ?? "")}&" +
                                    $"tipi={Uri.EscapeDataString(tipi ?? "")}&" +
                                    $"evrakTipi={Uri.EscapeDataString(evrakTipi ?? "")}&" +
                                    $"kampanyaKodu={Uri.EscapeDataString(kampanyaKodu ?? "")}&" +
                                    $"musteriKodu={Uri.EscapeDataString(musteriKodu ?? "")}&" +
                                    $"stokKodu={Uri.EscapeDataString(stokKodu ?? "")}";

                    var response = await client.GetAsync(apiUrl);

                    if (response.IsSuccessStatusCode)
                    {
                        var responseContent = await response.Content.ReadAsStringAsync();
                        var result = JsonSerializer.Deserialize<Dictionary<string, object>>(
                            responseContent,
                            new JsonSerializerOptions
                            {
                                PropertyNameCaseInsensitive = true
                            }
                        );

                        // Ara toplam bilgisini al
                        if (result != null && result.TryGetValue("araToplam", out var araToplam))
                        {
                            // Ara toplam değerini double'a çevir
                            if (araToplam is JsonElement jsonElement)
                            {
                                // A JsonElement that is not a number makes TryGetDouble throw, so
                                // that case reaches the catch rather than returning false.
                                if (jsonElement.TryGetDouble(out double araToplamDouble))
                                {
                                    return araToplamDouble;
                                }
                            }
                            else if (araToplam is double miktarDouble)
                            {
                                return miktarDouble;
                            }
                            else if (araToplam is string araToplamString &&
                                     double.TryParse(araToplamString, out double parsedMiktar))
                            {
                                return parsedMiktar;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The alert text is the same as the quantity lookup's, so the message alone does
                // not show which of the two calls failed.
                await DisplayAlert("Hata", $"Miktar verisi alýnýrken hata oluþtu: {ex.Message}", "Tamam");
            }

            // Hata durumunda 0 dön
            return 0;
        }
    }
}
