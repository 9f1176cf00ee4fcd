using MideTra.Helpers;
using MideTra.Models;
using MideTra.Services;
using Newtonsoft.Json;
using System.Net.Http;
using System.Text;
using ZXing.Net.Maui;


namespace MideTra.Pages;

public partial class SiparisSevkPage : TabbedPage
{
    /// <summary>
    /// Fires whenever the selected stock code changes. It shows how much of that order line is
    /// still left to ship and fills the entry fields from the order line. Clearing the code is also
    /// a change, so the empty check below stops the lookup after a reset.
    /// </summary>
    private async void StokKoduLabel_TextChanged(object sender, TextChangedEventArgs e)
    {
        // An empty code is what EkranSatirGirisiTemizle leaves behind. Returning here avoids a
        // "not in this order" warning after every reset.
        if (StokKoduLabel.Text == "")
            return;
        // sevk edilebilecek stokları bul ama tamamlanmış tesllim miktarına göre gösterme
        string secilenStokKodu = StokKoduLabel.Text;

        // Sipariş detaylarında bu stok kodunu bul
        var ilgiliSiparisDetay = EklenenSatirlarSiparis.FirstOrDefault(s => s.StokKodu == secilenStokKodu);

        // Only stock codes that appear in the order's detail lines may be shipped from this page.
        if (ilgiliSiparisDetay == null)
        {
            await DisplayAlert("Uyarı", $"'{secilenStokKodu}' kodlu stok, bu siparişin detaylarında bulunmamaktadır. Lütfen sipariş kalemlerinden seçim yapınız.", "Tamam");

            return; // Bu noktada, StokKoduLabel'ın seçilmesine izin verilmez.
        }

        // Sevk edilebilir miktarı hesapla
        double siparisMiktari = ilgiliSiparisDetay.Miktar ?? 0;
        double sevkEdilenMiktar = ilgiliSiparisDetay.TeslimMiktar ?? 0;
        // Remaining quantity is the ordered quantity minus what was already delivered, with a
        // missing value counted as 0. For example, ordered 50 with 30 delivered leaves 20.
        double kalanSevkEdilebilirMiktar = siparisMiktari - sevkEdilenMiktar;

        // Eğer sevk edilebilir miktar 0 veya daha az ise
        if (kalanSevkEdilebilirMiktar <= 0)
        {
            await DisplayAlert("Uyarı", $"'{ilgiliSiparisDetay.StokAdi}' ({secilenStokKodu}) için sevk edilebilir miktar bulunmamaktadır. Tüm miktar zaten sevk edilmiş.", "Tamam");
            
        }
        // Aksi takdirde, kullanıcıya bilgi ver
        if (kalanSevkEdilebilirMiktar > 0)
        {
            await DisplayAlert("Bilgi", $"'{ilgiliSiparisDetay.StokAdi}' ({secilenStokKodu}) için sevk edilebilir miktar {kalanSevkEdilebilirMiktar} kadardır.", "Tamam");

        }

        // Geçerli stok kodu ile eşleşen sipariş detayını kullan
        // The remaining quantity is in the base unit; it is shown in the selected unit, which
        // MiktarEntry_TextChanged converts back to the base unit.
        var secilenBirim = BirimKoduPicker.SelectedItem as BirimModel;
        MiktarEntry.Text = (secilenBirim?.Pay > 0 && secilenBirim.Payda > 0 ? kalanSevkEdilebilirMiktar * secilenBirim.Pay.Value / secilenBirim.Payda.Value : kalanSevkEdilebilirMiktar).ToString("N2"); ;
        AciklamaEntry.Text = ilgiliSiparisDetay.Aciklama;
        FiyatLabel.Text = ilgiliSiparisDetay.Fiyat.ToString();
        KdvEntry.Text = ilgiliSiparisDetay.KdvOrani.ToString();
        Iskonto1.Text = ilgiliSiparisDetay.Iskonto1.ToString();
        Iskonto2.Text = ilgiliSiparisDetay.Iskonto2.ToString();
        Iskonto3.Text = ilgiliSiparisDetay.Iskonto3.ToString();
        Iskonto4.Text = ilgiliSiparisDetay.Iskonto4.ToString();
    }
    /// <summary>
    /// Re-validates on every keystroke. The quantity is converted to the base unit first, then
    /// compared against the remaining quantity of the order line.
    /// </summary>
    private async void MiktarEntry_TextChanged(object sender, TextChangedEventArgs e)
    {
        // Girilen miktarı almak
        if (double.TryParse(MiktarEntry.Text, out double eklenecekMiktar))
        {
            BirimModel selectedBirim = BirimKoduPicker.SelectedItem as BirimModel;
            // Seçili birimin Pay ve Payda değerlerini kullanarak dönüştür
            if (selectedBirim != null && selectedBirim.Pay.HasValue && selectedBirim.Payda.HasValue)
            {
                // Payda multiplies and Pay divides. With Payda 12 and Pay 1, typing 2 becomes 24
                // base units.
                double katsayi1 = selectedBirim.Payda.Value;
                double katsayi2 = selectedBirim.Pay.Value;

                // Pay ve Payda değerlerinin sıfır olup olmadığını kontrol edin
                if (katsayi2 != 0 && katsayi1 != 0)
                {
                    // Birim Dönüştürme: Miktarı baz birimine çevir
                    eklenecekMiktar = (eklenecekMiktar * katsayi1) / katsayi2;
                }
                else
                {
                    await DisplayAlert("Uyarı", "Birim çevirme katsayıları geçersiz.", "Tamam");
                    return;
                }
            }
            else
            {
                await DisplayAlert("Hata", "Seçili birim geçersiz.", "Tamam");
                return;
            }

            // This check comes after the unit conversion, so an invalid unit is reported even when
            // no stock is selected.
            if (StokKoduLabel.Text == "")
            {
                return;
            }
            // sevk edilebilecek stokları bul ama tamamlanmış tesllim miktarına göre gösterme
            string secilenStokKodu = StokKoduLabel.Text;

            // Sipariş detaylarında bu stok kodunu bul
            var ilgiliSiparisDetay = EklenenSatirlarSiparis.FirstOrDefault(s => s.StokKodu == secilenStokKodu);

            if (ilgiliSiparisDetay == null)
            {
                await DisplayAlert("Uyarı", $"'{secilenStokKodu}' kodlu stok, bu siparişin detaylarında bulunmamaktadır. Lütfen sipariş kalemlerinden seçim yapınız.", "Tamam");

                return; // Bu noktada, StokKoduLabel'ın seçilmesine izin verilmez.
            }

            // Sevk edilebilir miktarı hesapla
            double siparisMiktari = ilgiliSiparisDetay.Miktar ?? 0;
            double sevkEdilenMiktar = ilgiliSiparisDetay.TeslimMiktar ?? 0;
            double kalanSevkEdilebilirMiktar = siparisMiktari - sevkEdilenMiktar;

            // Eğer sevk edilebilir miktar 0 veya daha az ise
            if (kalanSevkEdilebilirMiktar <= 0)
            {
                await DisplayAlert("Uyarı", $"'{ilgiliSiparisDetay.StokAdi}' ({secilenStokKodu}) için sevk edilebilir miktar bulunmamaktadır. Tüm miktar zaten sevk edilmiş.", "Tamam");
                return;
            }

            // 3. Kullanıcının yazdığı değer sevkiyat edilebilir miktardan fazlaysa
            if (eklenecekMiktar > kalanSevkEdilebilirMiktar)
            {
                await DisplayAlert("Uyarı", $"'{ilgiliSiparisDetay.StokAdi}' ({secilenStokKodu}) için sipariş miktarı aşılıyor. Maksimum sevk edilebilir miktar: {kalanSevkEdilebilirMiktar:N2} {ilgiliSiparisDetay.BirimKodu}.", "Tamam");
                
                return;
            }

            // Geçerli stok kodu ile eşleşen sipariş detayını kullan
            FiyatLabel.Text = ilgiliSiparisDetay.Fiyat.ToString();
            KdvEntry.Text = ilgiliSiparisDetay.KdvOrani.ToString();
            Iskonto1.Text = ilgiliSiparisDetay.Iskonto1.ToString();
            Iskonto2.Text = ilgiliSiparisDetay.Iskonto2.ToString();
            Iskonto3.Text = ilgiliSiparisDetay.Iskonto3.ToString();
            Iskonto4.Text = ilgiliSiparisDetay.Iskonto4.ToString();


        }
        else
        {
            await DisplayAlert("Hata", "Miktar geçerli bir sayı değil.", "Tamam");
            return;
        }
    }
    /// <summary>
    /// Builds and sends one shipment line. Checks run in this order: unit conversion, remaining
    /// order quantity, customer risk, warehouse stock, return note. Any failed check returns before
    /// anything is sent.
    /// </summary>
    private async void EkleSatir()
    {
        // Girilen miktarı almak
        if (double.TryParse(MiktarEntry.Text, out double eklenecekAnaBirimMiktar))
        {
            BirimModel selectedBirim = BirimKoduPicker.SelectedItem as BirimModel;
            // Seçili birimin Pay ve Payda değerlerini kullanarak dönüştür
            if (selectedBirim != null && selectedBirim.Pay.HasValue && selectedBirim.Payda.HasValue)
            {
                // Uses the same conversion as MiktarEntry_TextChanged. The value sent as Miktar
                // must be in the base unit shown in StokAnaBirimi.
                double katsayi1 = selectedBirim.Payda.Value;
                double katsayi2 = selectedBirim.Pay.Value;

                // Pay ve Payda değerlerinin sıfır olup olmadığını kontrol edin
                if (katsayi2 != 0 && katsayi1 != 0)
                {
                    // Birim Dönüştürme: Miktarı baz birimine çevir
                    eklenecekAnaBirimMiktar = (eklenecekAnaBirimMiktar * katsayi1) / katsayi2;
                }
                else
                {
                    await DisplayAlert("Uyarı", "Birim çevirme katsayıları geçersiz.", "Tamam");
                    return;
                }
            }
            else
            {
                await DisplayAlert("Hata", "Seçili birim geçersiz.", "Tamam");
                return;
            }
            // sevk edilebilecek stokları bul ama tamamlanmış tesllim miktarına göre gösterme
            string secilenStokKodu = StokKoduLabel.Text;

            // Sipariş detaylarında bu stok kodunu bul
            var ilgiliSiparisDetay = EklenenSatirlarSiparis.FirstOrDefault(s => s.StokKodu == secilenStokKodu);

            if (ilgiliSiparisDetay == null)
            {
                await DisplayAlert("Uyarı", $"'{secilenStokKodu}' kodlu stok, bu siparişin detaylarında bulunmamaktadır. Yada Tamamlanmıştır. Lütfen sipariş kalemlerinden seçim yapınız.", "Tamam");

                return; // Bu noktada, StokKoduLabel'ın seçilmesine izin verilmez.
            }

            // Sevk edilebilir miktarı hesapla
            double siparisMiktari = ilgiliSiparisDetay.Miktar ?? 0;
            double sevkEdilenMiktar = ilgiliSiparisDetay.TeslimMiktar ?? 0;
            // Recomputed here rather than trusted from the text events, because the order details
            // may have been reloaded since then.
            double kalanSevkEdilebilirMiktar = siparisMiktari - sevkEdilenMiktar;

            // Eğer sevk edilebilir miktar 0 veya daha az ise
            if (kalanSevkEdilebilirMiktar <= 0)
            {
                await DisplayAlert("Uyarı", $"'{ilgiliSiparisDetay.StokAdi}' ({secilenStokKodu}) için sevk edilebilir miktar bulunmamaktadır. Tüm miktar zaten sevk edilmiş.", "Tamam");
                return;
            }

            // 3. Kullanıcının yazdığı değer sevkiyat edilebilir miktardan fazlaysa
            if (eklenecekAnaBirimMiktar > kalanSevkEdilebilirMiktar)
            {
                await DisplayAlert("Uyarı", $"'{ilgiliSiparisDetay.StokAdi}' ({secilenStokKodu}) için sipariş miktarı aşılıyor. Maksimum sevk edilebilir miktar: {kalanSevkEdilebilirMiktar:N2} {ilgiliSiparisDetay.BirimKodu}.", "Tamam");

                return;
            }
            // Risk inputs come from the loaded customer. A missing balance counts as 0.
            double RiskSiniri = 0;
            double Teminati = 0;
            double CariBakiye = 0;
            RiskSiniri = _musteriDetay.RiskSiniri;
            Teminati = _musteriDetay.Teminati;
            CariBakiye = _musteriDetay.BAKIYE ?? 0;

            // The current document total is projected onto the balance. A purchase lowers it,
            // anything else raises it.
            if (_alisSatisTipi == "ALIS")
                CariBakiye -= GenelToplam;
            else
                CariBakiye += GenelToplam;

            // Blocks only sales, and only when a risk limit is set (RiskSiniri > 0). Collateral
            // extends the limit. For example, limit 10000 with collateral 2000 and a projected
            // balance of 11000 gives 1000, which passes. A projected balance of 12500 gives -500,
            // which blocks.
            if (((RiskSiniri - CariBakiye + Teminati) < 0) && RiskSiniri > 0 && _alisSatisTipi == "SATIS")
            {
                await DisplayAlert("Hata", "Müşteri Risk Sınırı Aşılıyor. Tahsilat Almanız gereklidir.", "Tamam");
                return;
            }


            // The preference defaults to false, so without an explicit permission sales cannot
            // exceed warehouse stock. Purchases skip this check.
            var NegatifSatis = Preferences.Default.Get("NegatifSatis", false);
            if (bool.Parse(NegatifSatis.ToString()) == false && _alisSatisTipi == "SATIS")
            {
                var depodakiMiktar = await GetDepodakiMiktar(StokKoduLabel.Text);
                // The converted base-unit quantity is compared with the warehouse quantity, so
                // both must be in the base unit.
                if (depodakiMiktar < eklenecekAnaBirimMiktar)
                {

                    await DisplayAlert("Hata", "Deponuzu Negatife düşürme yetkiniz bulunmamaktadır. Deponuzda " + depodakiMiktar.ToString() + " " + StokAnaBirimi.Text + " Kadar bulunmaktadır. Yöneticiniz ile görüşünüz.", "Tamam");
                    return;
                }
            }
            // Return documents need an explanation. An empty one and one shorter than 10
            // characters are rejected separately, each with its own message.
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

            // Geçerli stok kodu ile eşleşen sipariş detayını kullan
            Iskonto1.Text = ilgiliSiparisDetay.Iskonto1.ToString();
            Iskonto2.Text = ilgiliSiparisDetay.Iskonto2.ToString();
            Iskonto3.Text = ilgiliSiparisDetay.Iskonto3.ToString();
            Iskonto4.Text = ilgiliSiparisDetay.Iskonto4.ToString();
            FiyatLabel.Text = ilgiliSiparisDetay.Fiyat.ToString();
            KdvEntry.Text = ilgiliSiparisDetay.KdvOrani.ToString();
            if (!long.TryParse(EvrakSiraEntry.Text, out long evrakSira))
            {
                await DisplayAlert("Uyarı", "Evrak sıra numarası geçersiz!", "Tamam");
                return;
            }
            // Yeni bir fatura satırı request nesnesi oluştur
            var saveEvrakInvoiceRequest = new FaturaKaydetSiparisSevkRequest
            {
                StokKodu = StokKoduLabel.Text,  // Stok Kodu, genel olarak boş olmayacak şekilde set ediliyor.
                Fiyat = Convert.ToDouble(FiyatLabel.Text),
                SatirKdvOrani = Convert.ToDouble(KdvEntry.Text),  // Kdv oranı, daha önce hesaplanmış
                Iskonto1 = string.IsNullOrEmpty(Iskonto1.Text) ? 0 : Convert.ToDouble(Iskonto1.Text),  // Eğer iskonto1 boşsa 0 olarak ayarlanıyor, aksi takdirde metin kutusunden alınan değer alınıyor.
                Iskonto2 = string.IsNullOrEmpty(Iskonto2.Text) ? 0 : Convert.ToDouble(Iskonto2.Text),  // Eğer iskonto2 boşsa 0 olarak ayarlanıyor, aksi takdirde metin kutusundan alınan değer alınıyor.
                Iskonto3 = string.IsNullOrEmpty(Iskonto3.Text) ? 0 : Convert.ToDouble(Iskonto3.Text),  // Eğer iskonto3 boşsa 0 olarak ayarlanıyor, aksi takdirde metin kutusundan alınan değer alınıyor.
                Iskonto4 = string.IsNullOrEmpty(Iskonto4.Text) ? 0 : Convert.ToDouble(Iskonto4.Text),  // Eğer iskonto4 boşsa 0 olarak ayarlanıyor, aksi takdirde metin kutusundan alınan değer alınıyor.
                IskontoM = 0,  // İskonto M, sabit olarak 0 olacak.
                SatirIskontoToplami1 = string.IsNullOrEmpty(Iskonto1.Text) ? 0 : Convert.ToDouble(Iskonto1.Text),  // Eğer iskonto1 boşsa 0 olarak ayarlanıyor, aksi takdirde metin kutusunda alınan değer alınıyor.
                SatirIskontoToplami2 = string.IsNullOrEmpty(Iskonto2.Text) ? 0 : Convert.ToDouble(Iskonto2.Text),  // Eğer iskonto2 boşsa 0 olarak ayarlanıyor, aksi takdirde metin kutusunda alınan değer alınıyor.
                SatirIskontoToplami3 = string.IsNullOrEmpty(Iskonto3.Text) ? 0 : Convert.ToDouble(Iskonto3.Text),  // Eğer iskonto3 boşsa 0 olarak ayarlanıyor, aksi takdirde metin kutusunda alınan değer alınıyor.
                SatirIskontoToplami4 = string.IsNullOrEmpty(Iskonto4.Text) ? 0 : Convert.ToDouble(Iskonto4.Text),  // Eğer iskonto4 boşsa 0 olarak ayarlanıyor, aksi takdirde metin kutusunda alınan değer alınıyor.
                SatirIskontoToplamiM = 0,  // SatirkIskonto M, sabit olarak 0 olacak.

                // Diğer alanlar
                DepoKodu = secilenDepoNo,  // Depo kodu buradan alınıyor.
                Miktar = eklenecekAnaBirimMiktar,  // Eklenen stok miktarı buradan alınıyor.
                BirimKodu = StokAnaBirimi.Text,  // Stok birim kodu buradan alınıyor.
                EvrakSeri = EvrakSeriEntry.Text,  // Evrak seri numarası buradan alınıyor.
                EvrakSira = evrakSira,  // Evrak sıra numarası buradan alınıyor.
                EvrakTarihi = EvrakTarihiPicker.Date.Value,  // Evrak tarihi buradan alınıyor.
                Teslimtarihi = TeslimTarihiPicker.Date.Value,  // Teslim tarihi buradan alınıyor.
                OdemeTarihi = OdemeTarihiPicker.Date.Value,  // Ödeme tarihi buradan alınıyor.
                MusteriKodu = _musteriKodu,  // Müşteri kodu buradan alınıyor.
                DovizTipi = DovizTipiPicker.SelectedItem?.ToString(),  // Doviz tipi buradan alınıyor.
                DovizKuru = 1,  // Sabit doviz kuru olarak 1 atanıyor.
                OzelKod = OzelKodPicker.SelectedItem?.ToString(),  // Özel kod buradan alınıyor.
                OdemeTipi = OdemeTipiPicker.SelectedItem?.ToString(),  // Ödeme tipi buradan alınıyor.
                SiraNo = KaydedilenSatirlar.Count,  // Satır numarası buradan alınıyor.
                FisNo = EvrakSeriEntry.Text + "-" + EvrakSiraEntry.Text,  // Fiş numarası, seri ve sıra numarası ile oluşturuluyor.
                AlisSatisTipi = _alisSatisTipi,
                GirisCikisTipi = _girisCikisTipi,
                EvrakTipi = _evrakTipi,
                Aciklama = !string.IsNullOrEmpty(AciklamaEntry.Text) ? AciklamaEntry.Text : "Belirtilmedi",  // Açıklama alanı, metin kutusundan alınıyor, boşsa "Belirtilmedi"
                Enlem = enlem,
                Boylam = boylam,
                NormalIade = _normalIade,
                NorveliaZaman = (int)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds,
                // Satır özelinde kdv tutarları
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
                LisansNumarasi = _lisansNumarasi
            };

            // Toplam tutarları set ediyoruz
            saveEvrakInvoiceRequest.SatirToplami = saveEvrakInvoiceRequest.Miktar * saveEvrakInvoiceRequest.Fiyat;

            // Discounts cascade: each rate applies to what is left after the previous ones. For
            // example, a line total of 1000 at 10% gives 100, then 5% of 900 gives 45. A rate of 0
            // is skipped.
            double satirIskontoTutari1 = 0;
            double satirIskontoTutari2 = 0;
            double satirIskontoTutari3 = 0;
            double satirIskontoTutari4 = 0;
            double satirIskontoTutariM = 0;
            // These amounts replace the rate values that were first put into
            // SatirIskontoToplami1..4 in the initializer.
            if (saveEvrakInvoiceRequest.Iskonto1 > 0)
            {
                satirIskontoTutari1 = saveEvrakInvoiceRequest.SatirToplami * saveEvrakInvoiceRequest.Iskonto1 / 100;
            }

            if (saveEvrakInvoiceRequest.Iskonto2 > 0)
            {
                satirIskontoTutari2 = ((saveEvrakInvoiceRequest.SatirToplami - satirIskontoTutari1) * saveEvrakInvoiceRequest.Iskonto2) / 100;

            }
            if (saveEvrakInvoiceRequest.Iskonto3 > 0)
            {
                satirIskontoTutari3 = ((saveEvrakInvoiceRequest.SatirToplami - satirIskontoTutari1 - satirIskontoTutari2) * saveEvrakInvoiceRequest.Iskonto3) / 100;

            }
            if (saveEvrakInvoiceRequest.Iskonto4 > 0)
            {
                satirIskontoTutari4 = ((saveEvrakInvoiceRequest.SatirToplami - satirIskontoTutari1 - satirIskontoTutari2 - satirIskontoTutari3) * saveEvrakInvoiceRequest.Iskonto4) / 100;

            }
            if (saveEvrakInvoiceRequest.IskontoM > 0)
            {
                satirIskontoTutariM = ((saveEvrakInvoiceRequest.SatirToplami - satirIskontoTutari1 - satirIskontoTutari2 - satirIskontoTutari3 - satirIskontoTutari4) * saveEvrakInvoiceRequest.IskontoM) / 100;

            }

            double kdvtutari = 0;
            // VAT is charged on the line total after all discounts. Continuing the example at 20%:
            // (1000 - 145) * 20 / 100 = 171.
            kdvtutari = ((saveEvrakInvoiceRequest.SatirToplami - (satirIskontoTutari1 + satirIskontoTutari2 + satirIskontoTutari3 + satirIskontoTutari4 + satirIskontoTutariM)) * saveEvrakInvoiceRequest.SatirKdvOrani) / 100;
            saveEvrakInvoiceRequest.SatirKdvToplami = kdvtutari;
            saveEvrakInvoiceRequest.SatirIskontoToplami1 = satirIskontoTutari1;
            saveEvrakInvoiceRequest.SatirIskontoToplami2 = satirIskontoTutari2;
            saveEvrakInvoiceRequest.SatirIskontoToplami3 = satirIskontoTutari3;
            saveEvrakInvoiceRequest.SatirIskontoToplami4 = satirIskontoTutari4;
            saveEvrakInvoiceRequest.SatirIskontoToplamiM = satirIskontoTutariM;

            // The order line travels with the request so the server can relate the shipment to it.
            saveEvrakInvoiceRequest.SiparisDetay = ilgiliSiparisDetay;


            // Fatura satırını kaydetmek için KaydetFatura metodunu çağırıyoruz
            await KaydetFatura(saveEvrakInvoiceRequest);
            // Reloads the order details so TeslimMiktar reflects the new shipment. This runs
            // whatever KaydetFatura did, including when it returned early or the save failed.
            await LoadSiparisDetaylariAsync(ilgiliSiparisDetay.EvrakSeri, ilgiliSiparisDetay.EvrakSira.ToString(), ilgiliSiparisDetay.MusteriKodu, ilgiliSiparisDetay.Tipi, ilgiliSiparisDetay.EvrakTipi, ilgiliSiparisDetay.NormalIade);

        }
        else
        {
            await DisplayAlert("Hata", "Miktar geçerli bir sayı değil.", "Tamam");
            return;
        }
    }

    /// <summary>
    /// Sends one line to the server. Every check that can stop the save runs before the request is
    /// posted.
    /// </summary>
    private async Task KaydetFatura(FaturaKaydetSiparisSevkRequest request)
    {
        var FaturaDegistirme = Preferences.Default.Get("FaturaDegistirme", false);
        // When the preference is missing, it is read as false. A document printed at least once is
        // then refused with a permission message.
        if (bool.Parse(FaturaDegistirme.ToString()) == false && YazdirmaSayisi > 0)
        {
            await DisplayAlert("Hata", "Fatura Değiştirme Yetkiniz bulunmamaktadır. Yöneticiniz ile görüşünüz.", "Tamam");
            return;
        }

        // Even with the permission, a printed document is refused here. Past this point,
        // YazdirmaSayisi is always 0.
        if (YazdirmaSayisi > 0)
        {
            await Application.Current.MainPage.DisplayAlert("Hata", $"Yazdırılan evrak değiştirilemez. Yöneticiniz ile görüşünüz.", "Tamam");
            return;
        }
        // Guards against a second tap while a save is still running. Checks above this line return
        // without touching the flag.
        if (_eklemeYapiliyor)
            return;

        // The flag is set before any await, so an overlapping call sees it. The finally block
        // always clears it and re-enables the button.
        _eklemeYapiliyor = true;

        ButtonSatirEkle.IsEnabled = false;
        try
        {
            // These checks return inside the try, so the finally block still clears the flag and
            // re-enables the button.
            if (string.IsNullOrEmpty(request.StokKodu))
            {
                await DisplayAlert("Hata", "Stok Seçmelisiniz", "Tamam");
                return;
            }
            // 2. Miktar geçerli bir sayı olmalı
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
            // Transferred or cancelled documents accept no new lines.
            if (Aktarildi == true)
            {
                await DisplayAlert("Hata", $"Bu Evrak Aktarılmış. İşlem Yapılamaz", "Tamam");

                return;
            }
            if (Iptal == true)
            {
                await DisplayAlert("Hata", $"Bu Evrak İptal Edilmiş. İşlem Yapılamaz", "Tamam");

                return;
            }

            // API istemcisinin adresini ayarla
            if (_client.BaseAddress == null)
            {
                // HttpClient refuses a BaseAddress change after its first request, so it is set
                // only once.
                _client.BaseAddress = new Uri(_apiUrl);
            }

            // Request'i JSON formatına çevir
            var jsonContent = new System.Net.Http.StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(request), System.Text.Encoding.UTF8, "application/json");

            // API'ye POST isteği gönder
            var response = await _client.PostAsync("api/Fatura/EvrakKaydetSiparisSevk", jsonContent);

            // Yanıtı kontrol et
            if (response.IsSuccessStatusCode)
            {
                // The response is read dynamically. A missing Message falls back to the default
                // text, and a missing KeyFieldValue becomes empty.
                var data = JsonConvert.DeserializeObject<dynamic>(await response.Content.ReadAsStringAsync());
                string successMessage = data?.Message ?? "Fatura başarıyla kaydedildi.";
                string evrakNo = data?.KeyFieldValue ?? string.Empty;

                // After a save the order matters: lines first, then totals (GenelToplam feeds the
                // next risk check), then the header is locked, then the entry fields are cleared.
                await DisplayAlert("Başarılı", successMessage, "Tamam");
                await LoadSatirlarAsync();
                await LoadToplamlarAsync();
                await EvrakUstBilgiKiilitlemeIslemleri();
                await EkranSatirGirisiTemizle();

            }
            else
            {
                // API'den gelen hata mesajını göster
                var errorMessage = await response.Content.ReadAsStringAsync();
                // The raw response body is shown as the error text.
                await DisplayAlert("Hata", $"Fatura kaydedilemedi: {errorMessage}", "Tamam");

            }
        }
        catch (Exception ex)
        {
            // Beklenmeyen bir hata durumunda
            await DisplayAlert("Hata", $"Bir hata oluştu: {ex.Message}", "Tamam");

        }
        finally
        {
            _eklemeYapiliyor = false;
            ButtonSatirEkle.IsEnabled = true;
        }

    }
    /// <summary>
    /// Resets the line entry fields. Numeric fields get "0" rather than empty text. The stock code
    /// is cleared last among the stock labels, and its change handler returns at once on empty
    /// text.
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
        // With a barcode scanner in use, focus goes back to the search bar so the next scan lands
        // there.
        if (isBarkodOkuyucuKullaniyor)
        {
            StokAramaBar.Focus();
        }
    }
}
