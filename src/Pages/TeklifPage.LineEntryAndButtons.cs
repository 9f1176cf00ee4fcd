/*
 * Handles line entry and the command buttons of the quotation page. A stock is chosen in three
 * ways: through a stock selection page, through a camera barcode page, or through a barcode lookup
 * against the API. Each fills the entry fields with code, price, VAT, unit and discount rates.
 * EkleSatir turns those fields into a TeklifKaydetRequest, with the quantity converted and the
 * cascading discounts computed. KaydetTeklif posts it, then reloads lines, totals and header
 * locking and clears the entry. The flags _eklemeYapiliyor and isSearching stop overlapping runs,
 * Kaydedildimi gates printing and decides whether leaving deletes the document, and YazdirmaSayisi
 * blocks changes once printed.
 */
using MideTra.Models;
using MideTra.Pages;
using System.Globalization;
using System.Text;
using Newtonsoft.Json;

namespace MideTra.Pages
{
    public partial class TeklifPage : TabbedPage
    {
        private static double Sayi(string metin) => string.IsNullOrWhiteSpace(metin) ? 0 : Convert.ToDouble(metin);

        /// <summary>
        /// "Satır Ekle": the entered quantity is converted to the main unit (× Payda / Pay), the
        /// user's line discount limits are checked, and the line is saved with the order's
        /// cascading discount and VAT arithmetic (api/Teklif/EvrakKaydet).
        /// </summary>
        private async void EkleSatir()
        {
            // The quantity is parsed with the current culture and is still in the unit chosen in
            // BirimKoduPicker, not yet in the main unit.
            if (!double.TryParse(MiktarEntry.Text, out var girilenMiktar))
            {
                await DisplayAlert("Hata", "Miktar geçerli bir sayı değil.", "Tamam");
                return;
            }
            // Matches only when the selected item is a BirimModel whose Pay and Payda are doubles.
            // No selection or any other item ends the method here.
            if (BirimKoduPicker.SelectedItem is not BirimModel { Pay: double pay, Payda: double payda })
            {
                await DisplayAlert("Hata", "Secili birim gecersiz.", "Tamam");
                return;
            }
            // Pay is the divisor of the conversion below, and a zero Payda would turn every
            // quantity into 0.
            if (pay == 0 || payda == 0)
            {
                await DisplayAlert("Uyarı", "Birim Cevirme katsayilari gecersiz.", "Tamam");
                return;
            }
            var iskontolar = new[] { Sayi(Iskonto1.Text), Sayi(Iskonto2.Text), Sayi(Iskonto3.Text), Sayi(Iskonto4.Text) };
            // Limits are enforced only for sales, and only when both the IskontoMudahale and
            // SatirIskLimit preferences are on.
            if (Preferences.Default.Get("IskontoMudahale", false) && Preferences.Default.Get("SatirIskLimit", false) && _alisSatisTipi == "SATIS")
            {
                for (int i = 0; i < 4; i++)
                {
                    // A stored limit of 0 means no limit for that level. For example, with limit
                    // 10, an entered 10.5 is rejected and exactly 10 passes.
                    int limit = Preferences.Default.Get($"SatirIsk{i + 1}Limit", 0);
                    if (limit > 0 && iskontolar[i] > limit)
                    {
                        await DisplayAlert("Hata", $"Size Tanımlı Iskonto {i + 1} Limiti aşılıyor. Yetkinizi Yoneticiniz ile gorusunuz.", "Tamam");
                        return;
                    }
                }
            }
            if (!long.TryParse(EvrakSiraEntry.Text, out long evrakSira))
            {
                await DisplayAlert("Uyarı", "Evrak sıra numarası geçersiz!", "Tamam");
                return;
            }
            // Miktar is stored in the main unit. Entering 2 in a unit with Pay 1 and Payda 12
            // gives 2 × 12 / 1 = 24. SiraNo is the current line count. NorveliaZaman is whole
            // seconds since the Unix epoch. Each call creates fresh detail and master GUIDs.
            var satir = new TeklifKaydetRequest
            {
                StokKodu = StokKoduLabel.Text,
                Fiyat = Sayi(FiyatLabel.Text),
                SatirKdvOrani = Sayi(KdvEntry.Text),
                Iskonto1 = iskontolar[0],
                Iskonto2 = iskontolar[1],
                Iskonto3 = iskontolar[2],
                Iskonto4 = iskontolar[3],
                IskontoM = 0,
                DepoKodu = secilenDepoNo,
                Miktar = girilenMiktar * payda / pay,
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
                OdemeTipi = _odemeTipi,
                SiraNo = EklenenSatirlar.Count,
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
                KalemAdedi = 1,
                KosulKodu = "",
                DetayGuid = Guid.NewGuid().ToString(),
                MasterGuid = Guid.NewGuid().ToString(),
                SirketAdi = _sirketAdi,
                KullaniciAdi = _kullaniciAdi,
                LisansNumarasi = _lisansNumarasi
            };
            // The gross line total uses the converted quantity, so the price read from FiyatLabel
            // is taken as a price per main unit.
            satir.SatirToplami = satir.Miktar * satir.Fiyat;
            // Cascading discounts: each rate applies to what the previous ones left.
            double kalan = satir.SatirToplami;
            var tutarlar = new double[4];
            for (int i = 0; i < 4; i++)
            {
                // A rate of 0 or below contributes nothing. For a 1000 total with rates 10 and 5,
                // the first gives 100, the second gives 900 × 5% = 45, and 855 remains.
                tutarlar[i] = iskontolar[i] > 0 ? kalan * iskontolar[i] / 100.0 : 0;
                kalan -= tutarlar[i];
            }
            satir.SatirIskontoToplami1 = tutarlar[0];
            satir.SatirIskontoToplami2 = tutarlar[1];
            satir.SatirIskontoToplami3 = tutarlar[2];
            satir.SatirIskontoToplami4 = tutarlar[3];
            satir.SatirIskontoToplamiM = 0;
            // VAT is charged on the amount left after all four discounts. Continuing the example
            // at 20%, 855 gives 171.
            satir.SatirKdvToplami = kalan * satir.SatirKdvOrani / 100.0;
            // Stock, quantity, unit and document state are validated inside KaydetTeklif, not
            // here.
            await KaydetTeklif(satir);
        }

        private async Task KaydetTeklif(TeklifKaydetRequest request)
        {
            // A printed document cannot take new lines. This check runs before the guard flag is
            // set, so it leaves the button untouched.
            if (YazdirmaSayisi > 0)
            {
                await DisplayAlert("Hata", "Yazdırılan evrak değiştirilemez. Yoneticiniz ile gorusunuz.", "Tamam");
                return;
            }
            // A second tap while a save is in progress returns silently. The finally block resets
            // the flag and the button, including after the early returns inside try.
            if (_eklemeYapiliyor) return;
            _eklemeYapiliyor = true;
            ButtonSatirEkle.IsEnabled = false;
            try
            {
                if (string.IsNullOrEmpty(request.StokKodu))
                {
                    await DisplayAlert("Hata", "Stok Seçmelisiniz", "Tamam");
                    return;
                }
                // Catches an entered quantity of 0, which stays 0 after conversion.
                if (request.Miktar == 0)
                {
                    await DisplayAlert("Hata", "geçerli bir miktar girmelisiniz ve miktar 0 olamaz", "Tamam");
                    return;
                }
                if (string.IsNullOrEmpty(request.BirimKodu))
                {
                    await DisplayAlert("Hata", "Birim Seçmelisiniz", "Tamam");
                    return;
                }
                if (Aktarildi || Iptal)
                {
                    await DisplayAlert("Hata", Aktarildi ? "Bu Evrak Aktarılmış. İşlem Yapılamaz" : "Bu Evrak İptal Edilmiş. İşlem Yapılamaz", "Tamam");
                    return;
                }
                // A new client is created for each save. A timeout after 15 seconds surfaces as an
                // exception and is reported by the catch below.
                using var client = new HttpClient(new HttpClientHandler()) { Timeout = TimeSpan.FromSeconds(15) };
                var icerik = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json");
                var response = await client.PostAsync($"{_apiUrl}/api/Teklif/EvrakKaydet", icerik);
                if (!response.IsSuccessStatusCode)
                {
                    // On failure the server's body is shown as is, and nothing is reloaded or
                    // cleared, so the entry stays for another try.
                    await DisplayAlert("Hata", "Teklif kaydedilemedi: " + await response.Content.ReadAsStringAsync(), "Tamam");
                    return;
                }
                // The Message property of the response JSON is shown if present; a null result or
                // missing message falls back to the fixed text.
                var sonuc = JsonConvert.DeserializeObject<dynamic>(await response.Content.ReadAsStringAsync());
                string mesaj = sonuc?.Message ?? "Teklif başarıyla kaydedildi.";
                await DisplayAlert("Başarılı", mesaj, "Tamam");
                // The lines, totals and header locking are refreshed in this order after each
                // successful save, and only then is the entry cleared.
                await LoadSatirlarAsync();
                await LoadToplamlarAsync();
                await EvrakUstBilgiKilitlemeIslemleri();
                EkranSatirGirisiTemizle();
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

        private void EkranSatirGirisiTemizle()
        {
            StokAramaBar.Text = "";
            StokImage.Source = "noproductmavi.png";
            StokKoduLabel.Text = StokAdiLabel.Text = StokAciklamaLabel.Text = string.Empty;
            FiyatLabel.Text = KdvEntry.Text = MiktarEntry.Text = "0";
            Iskonto1.Text = Iskonto2.Text = Iskonto3.Text = Iskonto4.Text = "0";
            // Barcode-reader mode is switched on by OnBarkodSearch. Focusing the search bar lets
            // the next scan go straight in.
            if (isBarkodOkuyucuKullaniyor)
            {
                StokAramaBar.Focus();
            }
        }

        private async void EvrakSeriEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only a new document fetches a fresh sequence number when its series changes; blank
            // text is ignored.
            if (!string.IsNullOrWhiteSpace(e.NewTextValue) && YeniEvrakmi)
            {
                await LoadEvrakSiraNo();
            }
        }

        private async void EvrakSiraEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Runs on every change of the text, reloading lines, totals and locking for whatever
            // number is now in the field.
            await LoadSatirlarAsync();
            await LoadToplamlarAsync();
            await EvrakUstBilgiKilitlemeIslemleri();
        }

        private void DepoPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (DepoPicker.SelectedItem is DepoModel secilenDepo)
            {
                // The warehouse code must parse as an int, or this throws. secilenDepoNo feeds
                // saved lines and the stock and price lookups.
                secilenDepoNo = int.Parse(secilenDepo.DepoKodu);
            }
        }

        /// <summary>The chosen payment type is the one the lines are saved and priced with.</summary>
        private void OdemeTipiPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (OdemeTipiPicker.SelectedItem != null)
            {
                _odemeTipi = OdemeTipiPicker.SelectedItem.ToString();
            }
        }

        /// <summary>The stock page is chosen by the AndroidStokMenu preference, as on the order page.</summary>
        private async void OnStokSecClicked(object sender, EventArgs e)
        {
            // These values are captured at tap time and passed to the stock page. fiyatTipi is 1
            // for sales and 0 otherwise.
            string odemeTipi = _odemeTipi;
            string ozelKod = OzelKodPicker.SelectedItem?.ToString() ?? "";
            string dovizTipi = DovizTipiPicker.SelectedItem?.ToString() ?? "TL";
            int fiyatTipi = _alisSatisTipi == "SATIS" ? 1 : 0;
            // Runs when the stock page reports a choice. It fills the entry fields, loads the
            // stock's units and sets the quantity to 1.
            Action<StokModel> secildi = async secilenStok =>
            {
                StokImage.Source = secilenStok.StokResmi;
                StokKoduLabel.Text = secilenStok.StokKodu;
                StokAdiLabel.Text = secilenStok.StokAdi;
                FiyatLabel.Text = secilenStok.Fiyat.ToString("N2");
                StokAnaBirimi.Text = secilenStok.StokSeviyesiBirimi;
                KdvEntry.Text = secilenStok.KdvOrani.ToString();
                StokAciklamaLabel.Text = secilenStok.Aciklama;
                await LoadStokBirimleri(secilenStok.StokKodu);
                // A positive first customer discount replaces the stock's discounts: the
                // customer's three rates are used and the fourth is set to 0.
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
            };
            // Only the value "KATEGORI" selects the category page. The default "STOK" and any
            // other value open the page without categories, and both pages get the same arguments
            // and callback.
            if (Preferences.Default.Get("AndroidStokMenu", "STOK") == "KATEGORI")
            {
                var page = new StokSecPage(_lisansNumarasi, _kullaniciAdi, _sirketAdi, _musteriKodu, dovizTipi, secilenDepoNo, fiyatTipi, _alisSatisTipi, _evrakTipi, odemeTipi, ozelKod);
                page.StokSecildi += secildi;
                await Navigation.PushAsync(page);
            }
            else
            {
                var page = new StokSecKategorisizPage(_lisansNumarasi, _kullaniciAdi, _sirketAdi, _musteriKodu, dovizTipi, secilenDepoNo, fiyatTipi, _alisSatisTipi, _evrakTipi, odemeTipi, ozelKod);
                page.StokSecildi += secildi;
                await Navigation.PushAsync(page);
            }
        }

        private async void OnBarkodCameraClicked(object sender, EventArgs e)
        {
            var barkodPage = new BarkodOkumaPage();
            // The scanned code is put into the search bar and goes through the same lookup as a
            // typed barcode.
            barkodPage.BarkodOkundu += (barkod) =>
            {
                StokAramaBar.Text = barkod;
                OnBarkodSearch(this, EventArgs.Empty);
            };
            await Navigation.PushAsync(barkodPage);
        }

        /// <summary>Barcode → stock; a 13-digit scale label starting with 2 carries the quantity.</summary>
        private async void OnBarkodSearch(object sender, EventArgs e)
        {
            // isSearching drops overlapping searches until the finally block clears it. The reader
            // flag stays on afterwards.
            if (isSearching) return;
            isSearching = true;
            isBarkodOkuyucuKullaniyor = true;
            try
            {
                string barkod = StokAramaBar.Text;
                if (string.IsNullOrWhiteSpace(barkod))
                {
                    await DisplayAlert("Hata", "Lütfen bir barkod giriniz.", "Tamam");
                    return;
                }
                // A null response or an empty list counts as not found, and only the first match
                // is used.
                var json = await GetAsync($"api/Stok/GetStokByBarkod?{Kimlik}&barkod={barkod}");
                var stok = json == null ? null : JsonConvert.DeserializeObject<List<SearchStokModelBarkod>>(json)?.FirstOrDefault();
                if (stok == null)
                {
                    await DisplayAlert("Hata", "Barkod ile ürün bulunamadı.", "Tamam");
                    return;
                }
                StokImage.Source = stok.KRESIM;
                StokKoduLabel.Text = stok.STOKKODU;
                StokAdiLabel.Text = stok.STOKADI;
                // The price comes from a separate call using the current pickers. Its body is
                // parsed with the invariant culture, and anything unparsable shows 0.
                var fiyat = await GetAsync($"api/Stok/GetPrice?{Kimlik}&stokKodu={stok.STOKKODU}&birimKodu={stok.STOKSEVIYESIBIRIMI}&dovizTipi={DovizTipiPicker.SelectedItem}&musteriKodu={_musteriKodu}&ozelKod={OzelKodPicker.SelectedItem}&odemeTipi={OdemeTipiPicker.SelectedItem}&alisSatisTipi={(_alisSatisTipi == "SATIS" ? 1 : 0)}&depoKodu={secilenDepoNo}");
                FiyatLabel.Text = double.TryParse(fiyat, NumberStyles.Float, CultureInfo.InvariantCulture, out double f) ? f.ToString("N2") : "0";
                KdvEntry.Text = stok.SATISKDV.ToString();
                StokAciklamaLabel.Text = stok.ACIKLAMA;
                StokAnaBirimi.Text = stok.STOKSEVIYESIBIRIMI;
                // Same rule as in the stock page callback: a positive first customer discount
                // overrides all four stock discounts.
                bool musteriIskontosu = _musteriDetay.IskontoOrani > 0;
                Iskonto1.Text = (musteriIskontosu ? _musteriDetay.IskontoOrani : stok.ISKONTO1).ToString();
                Iskonto2.Text = (musteriIskontosu ? _musteriDetay.IskontoOrani2 : stok.ISKONTO2).ToString();
                Iskonto3.Text = (musteriIskontosu ? _musteriDetay.IskontoOrani3 : stok.ISKONTO3).ToString();
                Iskonto4.Text = musteriIskontosu ? "0" : stok.ISKONTO4.ToString();
                await LoadStokBirimleri(stok.STOKKODU);
                // Selects the unit the barcode belongs to. If no loaded unit matches, the current
                // selection is kept.
                BirimKoduPicker.SelectedItem = BirimListesi.FirstOrDefault(b => b.BirimKodu == stok.BIRIMKODU) ?? BirimKoduPicker.SelectedItem;
                MiktarEntry.Text = "1";
                // A 13-character code starting with 2 carries its weight in the last six
                // characters. For "2123456012500" they are "012500", and 12500 / 10000 = 1.25.
                if (barkod.StartsWith('2') && barkod.Length == 13
                    && double.TryParse(barkod.Substring(7, 6), NumberStyles.Float, CultureInfo.InvariantCulture, out double tartiMiktari))
                {
                    MiktarEntry.Text = (tartiMiktari / 10000).ToString();
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Hata", $"Bir hata oluştu: {ex.Message}", "Tamam");
            }
            finally
            {
                isSearching = false;
            }
        }

        private async void OnKaydetButtonClicked(object sender, EventArgs e)
        {
            // No request is made here; lines are already stored one by one. This only sets
            // Kaydedildimi for printing and for leaving the page.
            if (EklenenSatirlar.Count == 0)
            {
                await DisplayAlert("Uyarı", "Henüz ürün eklenmediği için kaydedilemez!", "Tamam");
                return;
            }
            Kaydedildimi = true;
            await DisplayAlert("Bilgi", "Evrak başarıyla kaydedildi.", "Tamam");
        }

        private async void OnYazdirButtonClicked(object sender, EventArgs e)
        {
            // Printing requires the document to have been marked saved in this session and to have
            // lines. The sequence text must parse as a long.
            if (!Kaydedildimi)
            {
                await DisplayAlert("Uyarı", "Kaydedilmeden evrak yazdırılamaz.", "Tamam");
                return;
            }
            if (EklenenSatirlar.Count == 0)
            {
                await DisplayAlert("Uyarı", "Henüz ürün eklenmediği için yazdırılamaz!", "Tamam");
                return;
            }
            await Navigation.PushAsync(new PrinterSelectionPageTeklif(_kullaniciAdi, _lisansNumarasi, _sirketAdi, EvrakSeriEntry.Text,
                long.Parse(EvrakSiraEntry.Text), _alisSatisTipi, _evrakTipi, _normalIade, _musteriDetay, IskontosuzAraToplam, AraToplam, IskontoToplami, KDVToplami, GenelToplam, BugunTarihi, EklenenSatirlar));
        }

        private async void OnTahsilatAlButtonClicked(object sender, EventArgs e)
        {
            // Collection is allowed only with the Tahsilat preference on. The customer labels are
            // passed on as shown on screen.
            if (!Preferences.Default.Get("Tahsilat", false))
            {
                await DisplayAlert("Hata", "Tahsilat Yetkiniz bulunmamaktadir. Yoneticiniz ile gorusunuz.", "Tamam");
                return;
            }
            await Navigation.PushAsync(new TahsilatMasrafPage(_kullaniciAdi, _lisansNumarasi, _sirketAdi, MusteriKoduLabel.Text, UnvanLabel.Text, AdresLabel.Text, IlIlceLabel.Text, "A", "TAHSILAT"));
        }

        private void OnEvrakSilButtonClicked(object sender, EventArgs e)
        {
            // After a confirmed delete, the lines, totals and locking are reloaded whether or not
            // DeleteEvrak refused or failed, since it reports errors only through alerts.
            Dispatcher.Dispatch(async () =>
            {
                if (await DisplayAlert("Uyarı", "Evrak silmek istediğinizden emin misiniz?", "Evet", "Hayır"))
                {
                    await DeleteEvrak();
                    await LoadSatirlarAsync();
                    await LoadToplamlarAsync();
                    await EvrakUstBilgiKilitlemeIslemleri();
                }
            });
        }

        /// <summary>Leaving an unsaved quotation deletes it, as the order page does.</summary>
        protected override bool OnBackButtonPressed()
        {
            // Returning true cancels the default back action at once. The page is popped later,
            // only if the user confirms.
            Dispatcher.Dispatch(async () =>
            {
                string mesaj = Kaydedildimi ? "Evrak kaydedildi. Çıkmak istediğinize emin misiniz?"
                    : "Evrak kaydedilmedi. Kaydedilmediği için silinecektir. Çıkmak istediğinize emin misiniz?";
                if (await DisplayAlert("Uyarı", mesaj, "Evet", "Hayır"))
                {
                    // Only an unsaved document with lines is deleted. If DeleteEvrak refuses or
                    // fails, the page is still popped.
                    if (!Kaydedildimi && EklenenSatirlar.Count > 0)
                    {
                        await DeleteEvrak();
                    }
                    await Navigation.PopAsync();
                }
            });
            return true;
        }

        /// <summary>Deletes the quotation shown (right "Teklif"; not once printed).</summary>
        private async Task DeleteEvrak()
        {
            if (!Preferences.Default.Get("Teklif", false))
            {
                await DisplayAlert("Hata", "Teklif Yetkiniz bulunmamaktadir. Yoneticiniz ile gorusunuz.", "Tamam");
                return;
            }
            // The permission check comes first, so a user without the Teklif right never sees the
            // printed-document message.
            if (YazdirmaSayisi > 0)
            {
                await DisplayAlert("Hata", "Yazdırılmış evrak silinemez. Yoneticiniz ile gorusunuz.", "Tamam");
                return;
            }
            try
            {
                using var client = new HttpClient(new HttpClientHandler()) { Timeout = TimeSpan.FromSeconds(15) };
                // The document is identified by series, sequence, purchase/sale type, document
                // type and return flag, taken from the entries as typed.
                var response = await client.DeleteAsync($"{_apiUrl}/api/Teklif/DeleteEvrak?{Kimlik}&evrakSeri={EvrakSeriEntry.Text}&evrakSira={EvrakSiraEntry.Text}&alisSatisTipi={_alisSatisTipi}&evrakTipi={_evrakTipi}&normalIade={_normalIade}");
                if (!response.IsSuccessStatusCode)
                {
                    await DisplayAlert("Hata", "Teklif silinemedi: " + await response.Content.ReadAsStringAsync(), "Tamam");
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Hata", "Bir hata oluştu: " + ex.Message, "Tamam");
            }
        }
    }
}
