/*
 * Implements part of the order page that locks the document header once lines exist, shows cancel,
 * transfer and print status, and runs a quick-add flow for stock lines. OnAppearing reloads lines
 * and totals and then applies the lock state, so the lock reads the line collection after the
 * reload. HizliEkle pushes a stock picker page whose callback sends each chosen stock to
 * HizliEkleSatir. HizliEkleSatir writes the stock's values into the page's line-entry controls and
 * then calls EkleSatir, which takes the line from those controls. When the picker page disappears,
 * the lines are reloaded.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using MideTra.Models;
using System;
using System.Linq;
using System.Net.Http.Json;
using System.Text.Json;

namespace MideTra.Pages;

public partial class SiparisPage : TabbedPage
{
    /// <summary>
    /// Applies the header lock and writes the three status labels from the page's current state; it
    /// awaits nothing, so it finishes before returning.
    /// </summary>
    private async Task EvrakUstBilgiKilitlemeIslemleri()
    {
        try
        {
            // With no loaded lines the header stays editable; after the first line, series,
            // number, dates, currency, special code and payment type are frozen.
            if (EyuklenenSatirlar.Count == 0)
            {
                this.EvrakSeriEntry.IsEnabled = true;
                this.EvrakSiraEntry.IsEnabled = true;
                this.EvrakTarihiPicker.IsEnabled = true;
                // A null DepoListesi makes the comparison false, and a single warehouse also
                // leaves the picker disabled because there is nothing else to choose.
                this.DepoPicker.IsEnabled = DepoListesi?.Count > 1;
                this.TeslimTarihiPicker.IsEnabled = true;
                this.DovizTipiPicker.IsEnabled = true;
                this.OdemeTarihiPicker.IsEnabled = true;
                this.OzelKodPicker.IsEnabled = true;
                this.OdemeTipiPicker.IsEnabled = true;
            }
            else
            {
                // DepoPicker and OdemeTipiPicker are disabled here; the empty branch re-enables
                // the payment type, and the warehouse when more than one is offered.
                this.EvrakSeriEntry.IsEnabled = false;
                this.EvrakSiraEntry.IsEnabled = false;
                this.EvrakTarihiPicker.IsEnabled = false;
                this.DepoPicker.IsEnabled = false;
                this.TeslimTarihiPicker.IsEnabled = false;
                this.DovizTipiPicker.IsEnabled = false;

                this.OdemeTarihiPicker.IsEnabled = false;
                this.OzelKodPicker.IsEnabled = false;
                this.OdemeTipiPicker.IsEnabled = false;
            }

            if (Iptal)
            {
                this.IptalLabel.Text = "İptal Durumu: Evet";
            }
            else
            {
                this.IptalLabel.Text = "İptal Durumu: Hayır";
            }


            if (Aktarildi)
            {
                this.AktarildiLabel.Text = "Aktarıldı Durumu: Evet";
            }
            else
            {
                this.AktarildiLabel.Text = "Aktarıldı Durumu: Hayır";
            }


            // Example: a count of 0 gives "Yazdırma Durumu: Hayır :0 Kez", and a count of 3 gives
            // "Yazdırma Durumu: Evet :3 Kez".
            if (YazdirmaSayisi == 0)
            {
                this.YazdirildiLabel.Text = "Yazdırma Durumu: Hayır :" + YazdirmaSayisi.ToString() + " Kez";
            }
            else
            {
                this.YazdirildiLabel.Text = "Yazdırma Durumu: Evet :" + YazdirmaSayisi.ToString() + " Kez";
            }
        }
        catch (Exception ex)
        {
            // Rethrows with the original stack trace, so the caller (OnAppearing) receives the
            // failure.
            throw;
        }
    }

    private async Task HizliEkle()
    {
        try
        {
            var musteriDetay = this._musteriDetay;
            // Passes the current header choices to the picker; a missing picker or selection falls
            // back to "TL", "ACIK" and "0", and blank entries become empty strings.
            var page = new StokSecMiktarliSiparisPage(
                lisansNumarasi: this._lisansNumarasi,
                kullaniciAdi: this._kullaniciAdi,
                sirketAdi: this._sirketAdi,
                musteriKodu: this._musteriKodu,
                dovizTipi: this.DovizTipiPicker?.SelectedItem?.ToString() ?? "TL",
                depoNo: this.secilenDepoNo,
                tipi: this._alisSatisTipi == "SATIS" ? 1 : 0,
                musteriDetay: musteriDetay,
                evrakSeri: EvrakSeriEntry?.Text ?? string.Empty,
                evrakSira: EvrakSiraEntry?.Text ?? string.Empty,
                alisSatisTipi: this._alisSatisTipi,
                evrakTipi: this._evrakTipi,
                odemeTipi: OdemeTipiPicker?.SelectedItem?.ToString() ?? "ACIK",
                ozelKod: OzelKodPicker?.SelectedItem?.ToString() ?? "0"
            );

            // Satır ekleme callback'i
            page.OnSatirEkle = (stok, miktar, mfMiktar, birim, isk1, isk2, isk3, isk4, aciklama) =>
            {
                // Runs once for each line the picker confirms and does not wait for it to finish.
                HizliEkleSatir(stok, miktar, mfMiktar, birim, isk1, isk2, isk3, isk4, aciklama);
            };

            // Stok sayfası kapandığında satırları yenile
            page.Disappearing += async (s, ev) =>
            {
                // Reloads the lines after the picker leaves the screen, so lines added through the
                // callback appear in the list.
                await LoadSatirlarAsync();
            };
            await Navigation.PushAsync(page);
        }
        catch (Exception ex)
        {

            await DisplayAlert("Hata", $"Hızlı Ekle sayfası açılamadı: {ex.Message}", "Tamam");

        }
    }

    protected async override void OnAppearing()
    {
        base.OnAppearing();

        // Lines load before totals and before the lock step, which depends on the line count.
        await LoadSatirlarAsync();

        await LoadToplamlarAsync();

        await EvrakUstBilgiKilitlemeIslemleri();


    }

    /// <summary>
    /// The caller does not await it, so every error is caught and reported here.
    /// </summary>
    private async void HizliEkleSatir(StokModel stok, double miktar, double mfMiktar, BirimModel birim,
        double isk1, double isk2, double isk3, double isk4, string aciklama)
    {
        try
        {
            // All control updates and the line add run on the UI thread, because the callback can
            // arrive from the picker page.
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                // Artık EkleSatir hazır geldiği için doğrudan ekliyoruz
                StokImage.Source = stok.StokResmi;
                StokKoduLabel.Text = stok.StokKodu;
                StokAdiLabel.Text = stok.StokAdi;
                StokAciklamaLabel.Text = stok.Aciklama;
                // Shows the stock-level unit if it is non-blank; otherwise it shows the stock's
                // BirimKodu.
                StokAnaBirimi.Text = string.IsNullOrWhiteSpace(stok.StokSeviyesiBirimi) ? stok.BirimKodu : stok.StokSeviyesiBirimi;
                FiyatLabel.Text = stok.Fiyat.ToString("N2");

                KdvEntry.Text = stok.KdvOrani.ToString();

                MiktarEntry.Text = miktar.ToString();
                MFMiktarEntry.Text = mfMiktar.ToString();

                Iskonto1.Text = isk1.ToString();
                Iskonto2.Text = isk2.ToString();
                Iskonto3.Text = isk3.ToString();
                Iskonto4.Text = isk4.ToString();

                // Units are loaded before selection, so the picker holds the stock's own units;
                // the match uses BirimKodu, not object identity.
                await LoadStokBirimleri(stok.StokKodu);

                if (BirimListesi != null && birim != null)
                {
                    var secilenBirim = BirimListesi.FirstOrDefault(b => b.BirimKodu == birim.BirimKodu);
                    if (secilenBirim != null)
                    {
                        BirimKoduPicker.SelectedItem = secilenBirim;
                    }
                }

                // Trims existing note text and caps it at 50 characters; for example, a
                // 60-character note keeps its first 50.
                if (AciklamaEntry != null && !string.IsNullOrWhiteSpace(AciklamaEntry.Text))
                {
                    var trimmedA1 = AciklamaEntry.Text.Trim();
                    if (trimmedA1.Length > 50)
                        trimmedA1 = trimmedA1.Substring(0, 50);
                    AciklamaEntry.Text = trimmedA1;
                }

                // A non-blank note from the picker replaces the entry text, with the same trim and
                // 50-character cap; a blank one keeps the existing text.
                if (!string.IsNullOrWhiteSpace(aciklama))
                {
                    var trimmedA2 = aciklama.Trim();
                    if (trimmedA2.Length > 50)
                        trimmedA2 = trimmedA2.Substring(0, 50);
                    if (AciklamaEntry != null)
                    {
                        AciklamaEntry.Text = trimmedA2;
                    }
                }

                // Doğrudan satır ekle (UI'daki tüm değerler aktarıldı)
                EkleSatir();
            });

        }
        catch (Exception ex)
        {

            // A failure anywhere in the UI block is shown to the user and also written to the
            // console.
            await DisplayAlert("Hata", $"Satır eklerken hata oluştu: {ex.Message}", "Tamam");
            Console.WriteLine($"[HizliEkleSatir ERROR] {ex}");

        }
    }
}
