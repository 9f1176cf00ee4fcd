using System.Linq;
using System.Net.Http;
using System.Text;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;
using MideTra.Models;
using Newtonsoft.Json;

// Bu sınıfı artık bir TabbedPage olarak tanımlıyoruz
namespace MideTra.Pages
{
    public partial class IrsaliyePage : TabbedPage
    {
        /// <summary>
        /// Asks the service how much of this stock is already on the given document. Every failure
        /// path gives 0: a non-success status, a missing "araToplam" key, an unparseable value, or
        /// an exception (which also shows an alert). Callers therefore cannot tell "nothing
        /// delivered" apart from "lookup failed".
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
                // A new client per call with a 15-second limit. A timeout surfaces as an
                // exception, shows the alert and yields 0.
                client.Timeout = TimeSpan.FromSeconds(15);
                
                string requestUrl = $"{_apiUrl}/api/Kampanya/GetEvraktakiAraToplamIrsaliye?" +
                                   $"kullaniciAdi={_kullaniciAdi}&lisansNumarasi={_lisansNumarasi}&sirketAdi={_sirketAdi}&evrakSeri={evrakSeri}" +
                                   $"&evrakSira={evrakSira}&tipi={tipi}&evrakTipi={evrakTipi}&kampanyaKodu={kampanyaKodu}" +
                                   $"&musteriKodu={musteriKodu}&stokKodu={stokKodu}";
                
                var response = await client.GetAsync(requestUrl);
                
                if (response.IsSuccessStatusCode)
                {
                    var jsonString = await response.Content.ReadAsStringAsync();
                    // Deserializing to Dictionary<string, object> with System.Text.Json gives each
                    // value as a JsonElement. The double and string branches below only cover
                    // other shapes of the value; any other type falls through to 0.
                    var jsonDocument = System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, object>>(jsonString, 
                        new System.Text.Json.JsonSerializerOptions { PropertyNameCaseInsensitive = true });
                    
                    if (jsonDocument != null && jsonDocument.TryGetValue("araToplam", out var araToplamObj))
                    {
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
            
            return 0;
        }

        /// <summary>
        /// Saves one line. It is refused when the document is printed, transferred or cancelled, or
        /// when stock, unit or a non-zero quantity is missing. On success the page reloads and the
        /// entry fields are cleared.
        /// </summary>
        private async Task KaydetIrsaliye(IrsaliyeKaydetRequest request)
        {
            // The permission setting only changes which message is shown. A printed document
            // (YazdirmaSayisi > 0) is refused by the next check anyway, with or without the
            // permission.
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

            // Guards against double taps while a save is in flight. It is placed after the print
            // checks, so those early returns never touch the flag. Every return inside the try
            // still passes through finally, which clears the flag and re-enables the button.
            if (_eklemeYapiliyor) return; // Eğer zaten ekleme işlemi yapılıyorsa çık
            
            _eklemeYapiliyor = true;
            ButtonSatirEkle.IsEnabled = false;

            try
            {
                // Zorunlu alanları kontrol et
                if (string.IsNullOrEmpty(request.StokKodu))
                {
                    await DisplayAlert("Hata", "Stok Seçmelisiniz", "Tamam");
                    return;
                }
                // Only exactly zero is rejected; negative quantities pass through to the service.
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
                // Aktarildi, Iptal and YazdirmaSayisi hold whatever the last LoadToplamlarAsync
                // set. If that load failed or returned no body, they are false/0 and these checks
                // let the save through.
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
                // BaseAddress is set only while it is still null. HttpClient does not allow
                // changing it after the first request has been sent.
                if (_client.BaseAddress == null)
                {
                    _client.BaseAddress = new Uri(_apiUrl);
                }

                // Serialized with Newtonsoft using the request's property names as declared.
                var json = JsonConvert.SerializeObject(request);
                var content = new StringContent(json, Encoding.UTF8, "application/json");

                var response = await _client.PostAsync("api/Irsaliye/EvrakKaydet", content);

                if (response.IsSuccessStatusCode)
                {
                    var responseContent = await response.Content.ReadAsStringAsync();
                    var result = JsonConvert.DeserializeObject<dynamic>(responseContent);
                    string message = result?.Message ?? "Irsaliye başarıyla kaydedildi.";
                    // Read but not used further in this method.
                    string keyFieldValue = result?.KeyFieldValue ?? string.Empty; // Backend'den KeyFieldValue al
                    await DisplayAlert("Başarılı", message, "Tamam");
                    // Lines are reloaded first, then totals. The totals call also refreshes the
                    // Aktarildi/Iptal/print-count flags that the next save checks. Header locking
                    // runs on that fresh state, and the entry fields are cleared last.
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
        /// Resets the line entry to its empty state after a save. Focus goes back to the search bar
        /// only in barcode-scanner mode, so the next scan lands there.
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

            if (isBarkodOkuyucuKullaniyor)
            {
                StokAramaBar.Focus();
            }
        }
        
        /// <summary>
        /// Runs on every appearance. It fills the header pickers, wires the transfer and filter
        /// handlers, loads totals and locks, and then generates a fresh series/sequence and
        /// document list.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // ========================= Ekranı her açıldığında ilk dolduracak olanlar =========================
            isBarkodOkuyucuKullaniyor = await Helpers.BarcodeHelper.IsUsingScannerAsync();
            
            // Evrak Ust Bilgi İşlemler
            await LoadCombosForUnvanFromDB();
            await LoadMusteriIletisimBilgileri();
            LoadOdemeTipleri();
            LoadOzelKodlar();
            LoadDovizTipleri();
            LoadTeslimatAdres();
            // Evrak Ust Bilgi İşlemler
            
            // ============ Akttarma blogu ===========
            // Aktar butonuna tıklandığında çalışacak event:
            btnAktar.Clicked += async (s, ev) =>
            {
                string kaynak = pickerIrsaliye.SelectedItem?.ToString();
                string hedef  = pickerEvrakTipi.SelectedItem?.ToString();
                // Both pickers must have a selection; either one left empty stops the transfer
                // before any service call.
                if (kaynak == null || hedef == null)
                {
                    await DisplayAlert("Uyarı", "Lütfen kaynak ve hedef seçiniz.", "Tamam");
                    return;
                }

                // 1) Sipariş seçilip Fatura’ya aktarılıyorsa, fatura=irsaliye SF100=SI100 şartı
                if (string.Equals(kaynak, "Sipariş", StringComparison.OrdinalIgnoreCase)
                    && string.Equals(hedef, "Fatura", StringComparison.OrdinalIgnoreCase))
                {
                    // Takes SayisalDeger2 of the first "P_IRSFAT_SEV" setting. If no such setting
                    // exists, FirstOrDefault gives false and the series/sequence check is skipped.
                    bool evrakSiraUygun = _genelAyarlar.Where(ga => ga.SistemAyar == "P_IRSFAT_SEV").Select(ga => ga.SayisalDeger2).FirstOrDefault();
                    
                    if (evrakSiraUygun)
                    {
                        string eSeri = EvrakSeriEntry.Text?.Trim() ?? "";
                        string eSira = EvrakSiraEntry.Text?.Trim() ?? "";

                        // Compares the trimmed series text with the trimmed sequence text exactly
                        // as typed. An empty entry counts as "".
                        if (eSeri != eSira)
                        {
                            await DisplayAlert(
                                "Hata",
                                "Sipariş → Fatura aktarımı için Evrak Seri ile Evrak Siralı aynı olmalı",
                                "Tamam"
                            );
                            return; // aktarım iptal
                        }
                    }
                  
                }

                // 2) KDV şartı: eğer fatura + sipariş_irs_fat_ayni_kdv = true
                if (string.Equals(kaynak, "Sipariş", StringComparison.OrdinalIgnoreCase)
                    && string.Equals(hedef, "Fatura", StringComparison.OrdinalIgnoreCase)
                    && Preferences.Default.Get("sipariş_irs_fat_ayni_kdv", false))
                {
                    // Satırları yükle
                    await LoadSatirlarAsync();

                    // satir.KdvOrani != -1 olanlar seçili KDV’yi kilitliyor
                    // aksi takdirde "Tüm satırlardaki KDV aynı olmalı" kontrolü
                    var tumSatirlar = _satirlar; // IrsaliyePage'de _satirlar
                    var kilitliKdv = tumSatirlar.FirstOrDefault(x => x.KdvOrani != -1);
                 
                        // Tüm satırların -1 koduna sahip oldugu fatura hedefi seçili ise
                        var ilkKdv = tumSatirlar.FirstOrDefault()?.StokKdvOran ?? 0;
                        foreach (var satirKontrol in tumSatirlar)
                        {
                            if (satirKontrol.StokKdvOran != ilkKdv)
                            {
                                await DisplayAlert(
                                    "Hata",
                                    $"Tüm satırlardaki KDV aynı olmalı! {satirKontrol.StokAdi} için {Convert.ToInt32(satirKontrol.StokKdvOran)}, " +
                                    $"ilk bloğu için {Convert.ToInt32(ilkKdv)}.",
                                    "Tamam"
                                );
                                return;
                            }
                        }
  
                }

                // A snapshot copy, so reloading _satirlar elsewhere cannot change the list while
                // the rows are being posted one by one.
                var aktarilacakSatirlar = _satirlar.ToList();
       
                // ---------- 3 YENİ KOŞUL ----------
                // a) Servis'i tanımlamak (HttpClient handler'ı vs.)
                using var handler = new HttpClientHandler();
                using var client = new HttpClient(handler)
                {
                    Timeout = TimeSpan.FromSeconds(15),
                    BaseAddress = new Uri(_apiUrl)
                };

                // b) Sipariş → İrsaliye
                if (string.Equals(kaynak,"Sipariş",StringComparison.OrdinalIgnoreCase)
                    && string.Equals(hedef,"İrsaliye",StringComparison.OrdinalIgnoreCase))
                {
                    foreach (var satir in aktarilacakSatirlar)
                    {
                        // Start from the ordered quantity. A positive FaturalanmisMiktar replaces
                        // it entirely rather than being added or subtracted, and the delivered
                        // amount is then taken off at the subtraction below.
                        double miktar = satir.SatirMiktari;
                        if (satir.FaturalanmisMiktar > 0)
                            miktar = satir.FaturalanmisMiktar;
              
                        // Empty entries fall back to series "A" and sequence "0". The same values
                        // are used for the delivered-amount lookup and for EvrakSeriSira, here
                        // "A-0".
                        string evrakSeri = !string.IsNullOrEmpty(EvrakSeriEntry.Text)
                            ? EvrakSeriEntry.Text
                            : "A";
                        string evrakSira = !string.IsNullOrEmpty(EvrakSiraEntry.Text)
                            ? EvrakSiraEntry.Text
                            : "0";

                        // servis metodu
                        double araToplamVeri = await GetEvraktakiAraToplamIrsaliyeAsync(
                            evrakSeri,
                            evrakSira,
                            "Irsaliye", // tipi
                            "Satis", // evrakTipi
                            "",
                            // kampanyaKodu
                            musteriKodu!,
                            satir.StokKodu
                        );

                        // Subtract what the service reports for this document and stock from the
                        // order quantity, so only the remaining amount is carried over. For
                        // example, 10 ordered with 4 already on the waybill sends 6. If the lookup
                        // fails, it returns 0 and the full quantity is sent. The result can be
                        // zero or negative when more has already been delivered, and the request
                        // is still posted.
                        miktar = miktar - araToplamVeri;
                        
                        var request = new IrsaliyeKaydetRequest
                        {
                            SiparisSatirNo = satir.SatirNo,
                            StokKodu       = satir.StokKodu,
                            Miktar         = miktar,
                            Fiyat          = satir.SatirFiyati,
                            KDV            = Convert.ToInt32(satir.KdvOrani),
                            Iskonto1       = satir.Iskonto1,
                            Iskonto2       = satir.Iskonto2,
                            Iskonto3       = satir.Iskonto3,
                            Iskonto4       = satir.Iskonto4,
                            BirimKodu = satir.BirimAdi,
                            BirimKatsayi = satir.BirimKatsayi,
                            DepoKodu       = string.IsNullOrEmpty(satir.SatirDepoKodu)
                                ? "0"
                                : satir.SatirDepoKodu,
                            EvrakSeriSira = $"{evrakSeri}-{evrakSira}",
                            ProjeKodu      = satir.ProjeKodu,
                            TevkifatKodu   = satir.Tevkifat,
                            KullaniciAdi   = _kullaniciAdi,
                            LisansNumarasi = _lisansNumarasi,
                            SirketAdi      = _sirketAdi,
                            AlisSatis      = ("SATIS")
                        };

                        var json    = JsonConvert.SerializeObject(request);
                        var content = new StringContent(json, Encoding.UTF8, "application/json");

                        // Backend’e gönder
                        var response = await client.PostAsync("api/Irsaliye/EvrakKaydet", content);

                        // A failed row only shows an alert, and the loop continues with the next
                        // row. The closing "Sipariş aktarıldı" message appears even if some rows
                        // failed.
                        if (!response.IsSuccessStatusCode)
                        {
                            string hataDetay = await response.Content.ReadAsStringAsync();
                            await DisplayAlert("Hata",
                                $"Satır aktarılırken hata oluştu: {hataDetay}",
                                "Tamam");
                        }
                    }

                    // Refresh lines, totals and header locks once, after all rows are posted,
                    // rather than per row.
                    await LoadSatirlarAsync();
                    await LoadToplamlarAsync();
                    await EvrakUstBilgiKiilitlemeIslemleri();
                    await EkranSatirGirisiTemizle();
                    await DisplayAlert("Bilgi", "Sipariş aktarıldı (İrsaliye).", "Tamam");
                }
               
            };
            // ============ Akttarma blogu ===========
            
            LoadStokAciklama();
            
            // Stok Kodu filtre için girilen combobox'lar
            CbxAktifMi.SelectedIndexChanged += async (s, ev) => 
            {
                ActifDurumu = CbxAktifMi.SelectedItem.ToString();
            };
            
            await EvrakUstBilgiKiilitlemeIslemleri();
            
            // Totals are requested with whatever series and sequence the entries hold at this
            // point. The series and sequence are regenerated only afterwards.
            await LoadToplamlarAsync();

        

            // A _normalIade of 0 disables the scan button.
            if (_normalIade==0)
            {
                OkutButton.IsEnabled = false;
            }
            // Started without awaiting, so it runs alongside the rest of OnAppearing.
            _ = AutoResetFunction();

            OnPropertyChanged();
            
            // Evrak oluşturma ioslemleri
            bool satisIadeSonKontrol = bool.Parse(Preferences.Default.Get("SonKullanilanIrsaliyeIadeDurumu", false).ToString());
            // The series must be generated before the sequence, because the sequence is derived
            // from the series text.
            EvrakSeriEntry.Text = await GenerateEvrakSeriYil(boundSeri: EvrakSeriEntry.Text);
            EvrakSiraEntry.Text = await GenerateEvrakSira(EvrakSeriEntry.Text);
            EvrakListesi(_lisansNumarasi, _kullaniciAdi, _sirketAdi, _evrakTipi, _alisSatisTipi, satisIadeSonKontrol);
            IrsaliyeDurumu(_normalIade);
        }
        
        /// <summary>
        /// Loads document totals, status flags and header fields for the current series/sequence.
        /// Every outcome except an exception leaves these fields set, either from the service or to
        /// defaults.
        /// </summary>
        private async Task LoadToplamlarAsync()
        {
            try
            {
                var handler = new HttpClientHandler();
                using var client = new HttpClient(handler);
                client.Timeout = TimeSpan.FromSeconds(15);

                // The document is identified by series, sequence, customer, sales/purchase type,
                // document type and normal/return flag, all taken from current page state.
                var response = await client.GetAsync($"{_apiUrl}/api/Irsaliye/GetEvrakMaster?kullaniciAdi={_kullaniciAdi}&lisansNumarasi={_lisansNumarasi}&sirketAdi={_sirketAdi}&evrakSeri={EvrakSeriEntry.Text}&evrakSira={EvrakSiraEntry.Text}&musteriKodu={MusteriKoduLabel.Text}&alisSatisTipi={_alisSatisTipi}&evrakTipi={_evrakTipi}&normalIade={_normalIade}");
                if (response.IsSuccessStatusCode)
                {
                    var jsonString = await response.Content.ReadAsStringAsync();
                    var masterdata = JsonConvert.DeserializeObject<MideTra.Models.IrsaliyeMasterModel>(jsonString);
                    if (masterdata != null)
                    {
                        // Each missing field falls back to a neutral default: 0 for amounts, false
                        // for the transferred/cancelled flags, today for dates, "0" for warehouse
                        // and special code, "TL" for currency, "ACIK" for payment type.
                        IskontosuzAraToplam = masterdata.IskontosuzAraToplam ?? 0;
                        AraToplam          = masterdata.AraToplam         ?? 0;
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
                        // An empty body resets to the same defaults as missing fields. The
                        // document then reads as not transferred, not cancelled and never printed.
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
                    // A non-success status also resets to the defaults. Only an exception leaves
                    // the previous values in place, after showing an alert.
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

        private async void ShowSatirDetay()
        {
            DisplayAlert("Detay", "Satır detayına gidecek.", "Tamam");
        }
        
        /// <summary>
        /// Only refreshes lines, totals and header locks; the argument is not used here.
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
            // Any unrecognised or missing menu setting opens the uncategorised picker, the same as
            // "STOK".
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
        private async void StokSecMiktarliPageAc()
        {
            // Defaults for when a picker has no selection: payment "ACIK", special code "",
            // currency "TL".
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
            // SatisMi is 1 only when _alisSatisTipi is exactly "SATIS" (case-sensitive); otherwise
            // it is 0.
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
                FiyatLabel.Text = secilenStok.Fiyat.ToString("N2");
                StokAnaBirimi.Text = secilenStok.StokSeviyesiBirimi;
                KdvEntry.Text   = $"{secilenStok.KdvOrani}";
                StokAciklamaLabel.Text = secilenStok.Aciklama;
                // Units are loaded before discounts are filled, so the unit picker reflects the
                // new stock.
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
                

                // A new selection always starts at quantity 1, which passes the non-zero check on
                // save.
                MiktarEntry.Text = "1";
                OnPropertyChanged(nameof(StokKoduLabel));
                OnPropertyChanged(nameof(StokAdiLabel));  
                OnPropertyChanged(nameof(FiyatLabel));
                OnPropertyChanged(nameof(KdvEntry));
            };

            await Navigation.PushAsync(stokSecPage);
        }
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
        /// Asks the discount service which four discount rates apply to this customer and stock.
        /// The results fill the four discount fields.
        /// </summary>
        private async Task LoadIskontoBilgileri(MideTra.Models.StokModel secilenStok)
        {
            try
            {
                var handler = new HttpClientHandler();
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

                // A null naming policy keeps the C# property names as they are (PascalCase).
                // WhenWritingNull leaves out unset properties such as TcNo instead of sending
                // nulls.
                var options = new System.Text.Json.JsonSerializerOptions
                {
                    PropertyNamingPolicy = null,
                    DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull
                };
                
                var jsonString = System.Text.Json.JsonSerializer.Serialize(iskontoData, options);
                var content = new StringContent(jsonString, Encoding.UTF8, "application/json");

                var response = await client.PostAsync($"api/IskontoKontrol/Kontrol?kullaniciAdi={_kullaniciAdi}&lisansNumarasi={_lisansNumarasi}&sirketAdi={_sirketAdi}", content);
                // On a non-success status the discount fields keep whatever they held before.
                if (response.IsSuccessStatusCode)
                {
                    var responseJson = await response.Content.ReadAsStringAsync();
                    // The response must be a flat JSON object whose values are all numbers; any
                    // other shape throws and ends in the error alert. Missing keys show "0".
                    var iskontoResult = System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, double>>(responseJson, (System.Text.Json.JsonSerializerOptions)null);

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
}
