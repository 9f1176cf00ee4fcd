/*
 * Refreshes an IrsaliyePage tab page each time it appears: it checks for a barcode scanner, fills
 * the header pickers and delivery address, wires the transfer button once, and reloads the
 * document totals and header locks. It then fills in the document series and number and refreshes
 * the document list. The transfer handler reads the source and target pickers and runs two checks
 * for order to invoice: the series must equal the number, and all rows must share one VAT rate.
 * For order to waybill it posts each row's remaining quantity to the backend. It reads state kept
 * elsewhere in the class: _satirlar, _genelAyarlar, _apiUrl, the credentials and the entry fields.
 */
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
        /// OnAppearing runs every time the user returns to the page. Without this flag each visit
        /// would add another Clicked handler, and one click would post every row several times.
        /// </summary>
        private bool _aktarHandlerEklendi;
        /// <summary>
        /// The override must be async void, so an exception after an await is not returned to any
        /// caller.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // ========================= Ekranı her açıldığında ilk dolduracak olanlar =========================
            isBarkodOkuyucuKullaniyor = await Helpers.BarcodeHelper.IsUsingScannerAsync();
            
            // Evrak Ust Bilgi İşlemler
            await LoadCombosForUnvanFromDB();
            // The two database loads are awaited in turn; the four Load calls after them run
            // synchronously.
            await LoadMusteriIletisimBilgileri();
            LoadOdemeTipleri();
            LoadOzelKodlar();
            LoadDovizTipleri();
            LoadTeslimatAdres();
            // Evrak Ust Bilgi İşlemler
            
            // ============ Akttarma blogu ===========
            // Aktar butonuna tıklandığında çalışacak event:
            if (!_aktarHandlerEklendi)
            {
            // The flag is set before subscribing, so a later appearance skips this block.
            _aktarHandlerEklendi = true;
            btnAktar.Clicked += async (s, ev) =>
            {
                // When nothing is picked, SelectedItem is null and the string stays null, which
                // the next check catches.
                string kaynak = pickerIrsaliye.SelectedItem?.ToString();
                string hedef  = pickerEvrakTipi.SelectedItem?.ToString();
                if (kaynak == null || hedef == null)
                {
                    await DisplayAlert("Uyarı", "Lütfen kaynak ve hedef seçiniz.", "Tamam");
                    return;
                }

                // 1) Sipariş seçilip Fatura’ya aktarılıyorsa, fatura=irsaliye SF100=SI100 şartı
                if (string.Equals(kaynak, "Sipariş", StringComparison.OrdinalIgnoreCase)
                    && string.Equals(hedef, "Fatura", StringComparison.OrdinalIgnoreCase))
                {
                    // Reads the P_IRSFAT_SEV general setting. If no such setting exists,
                    // FirstOrDefault yields false and the series check is skipped.
                    bool evrakSiraUygun = _genelAyarlar.Where(ga => ga.SistemAyar == "P_IRSFAT_SEV").Select(ga => ga.SayisalDeger2).FirstOrDefault();
                    
                    if (evrakSiraUygun)
                    {
                        // Both values are trimmed, and a null entry becomes empty, so " A1 "
                        // matches "A1" and two empty entries count as equal.
                        string eSeri = EvrakSeriEntry.Text?.Trim() ?? "";
                        string eSira = EvrakSiraEntry.Text?.Trim() ?? "";

                        // The comparison is ordinal and case-sensitive, so "a" and "A" fail the
                        // check and cancel the transfer.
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
                        // Each row's StokKdvOran is compared with the first row's, and the first
                        // mismatch aborts with both rates shown as integers. For rates 20, 20, 10
                        // it stops at the third row. An empty list passes, because the loop never
                        // runs.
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

                // ToList takes a separate list, so the posting loop is not affected when
                // LoadSatirlarAsync reloads _satirlar afterwards.
                var aktarilacakSatirlar = _satirlar.ToList();
       
                // ---------- 3 YENİ KOŞUL ----------
                // a) Servis'i tanımlamak (HttpClient handler'ı vs.)
                using var handler = new HttpClientHandler();
                // One client is created per click, with a 15-second timeout. Relative paths
                // resolve against _apiUrl, and new Uri throws if that is not an absolute address.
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
                        // An already invoiced quantity, when positive, replaces the ordered
                        // quantity as the starting amount.
                        double miktar = satir.SatirMiktari;
                        if (satir.FaturalanmisMiktar > 0)
                            miktar = satir.FaturalanmisMiktar;
              
                        // An empty series entry falls back to "A" and an empty number to "0". Both
                        // are used for the lookup and for EvrakSeriSira, giving "A-0".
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
                        // zero or negative when more has already been delivered, and such a row
                        // is skipped.
                        miktar = miktar - araToplamVeri;
                        if (miktar <= 0)
                            continue;
                        
                        // DepoKodu becomes "0" when the row has no warehouse, and AlisSatis is
                        // always "SATIS" in this branch.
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
                            AdresSiraNo    = Convert.ToInt32(_adresKodu),
                            EvrakSeriSira = $"{evrakSeri}-{evrakSira}",
                            ProjeKodu      = satir.ProjeKodu,
                            TevkifatKodu   = satir.Tevkifat,
                            KullaniciAdi   = _kullaniciAdi,
                            LisansNumarasi = _lisansNumarasi,
                            SirketAdi      = _sirketAdi,
                            AlisSatis      = ("SATIS")
                        };

                        // The request is serialized with Newtonsoft.Json and sent as a UTF-8 JSON
                        // body.
                        var json    = JsonConvert.SerializeObject(request);
                        var content = new StringContent(json, Encoding.UTF8, "application/json");

                        // Backend’e gönder
                        var response = await client.PostAsync("api/Irsaliye/EvrakKaydet", content);

                        // A failed row shows the server's response body and the loop moves on to
                        // the next row; nothing is retried.
                        if (!response.IsSuccessStatusCode)
                        {
                            string hataDetay = await response.Content.ReadAsStringAsync();
                            await DisplayAlert("Hata",
                                $"Satır aktarılırken hata oluştu: {hataDetay}",
                                "Tamam");
                        }
                    }

                    // The rows are reloaded first so they show the server's quantities. After that
                    // come the totals, the header locks and clearing the input. The success
                    // message appears even if some rows failed.
                    await LoadSatirlarAsync();
                    await LoadToplamlarAsync();
                    await EvrakUstBilgiKiilitlemeIslemleri();
                    await EkranSatirGirisiTemizle();
                    await DisplayAlert("Bilgi", "Sipariş aktarıldı (İrsaliye).", "Tamam");
                }
               
            };
            }
            // ============ Akttarma blogu ===========
            
            LoadStokAciklama();
            
            // Stok Kodu filtre için girilen combobox'lar
            CbxAktifMi.SelectedIndexChanged += async (s, ev) => 
            {
                // Stores the selected text in ActifDurumu for the stock code filter.
                ActifDurumu = CbxAktifMi.SelectedItem.ToString();
            };
            
            // Header locks and totals are refreshed on every appearance, not only after a
            // transfer.
            await EvrakUstBilgiKiilitlemeIslemleri();
            
            await LoadToplamlarAsync();

        

            // When _normalIade is 0 the scan button is disabled. It is not re-enabled here for
            // other values.
            if (_normalIade==0)
            {
                OkutButton.IsEnabled = false;
            }
            // The task is discarded, so the rest of the method continues without waiting, and its
            // exceptions are not observed here.
            _ = AutoResetFunction();

            OnPropertyChanged();
            
            // Evrak oluşturma ioslemleri
            bool satisIadeSonKontrol = bool.Parse(Preferences.Default.Get("SonKullanilanIrsaliyeIadeDurumu", false).ToString());
            // The series is built from the current entry text, then the number from the new
            // series, so the two calls must stay in this order.
            EvrakSeriEntry.Text = await GenerateEvrakSeriYil(boundSeri: EvrakSeriEntry.Text);
            EvrakSiraEntry.Text = await GenerateEvrakSira(EvrakSeriEntry.Text);
            // The list uses the return status last saved in preferences.
            EvrakListesi(_lisansNumarasi, _kullaniciAdi, _sirketAdi, _evrakTipi, _alisSatisTipi, satisIadeSonKontrol);
            IrsaliyeDurumu(_normalIade);
        }
    }
}
