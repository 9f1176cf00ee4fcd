/*
 * Every request-making method builds its own HttpClient with a 15-second timeout and sends the
 * user name, licence number and company name as escaped query parameters, followed by document and
 * customer values that are not escaped. Three pieces of page state steer the flow. The
 * EklenenSatirlar count unlocks the header and gates saving and printing. Kaydedildimi, set by
 * OnKaydetButtonClicked, gates printing and decides whether leaving deletes the invoice.
 * YazdirmaSayisi blocks deletion once the invoice is printed. Network and server failures end in a
 * DisplayAlert and a neutral result rather than an exception.
 */
using System.Text.Json;
using Microsoft.Maui.Storage;
using MideTra.Models;

namespace MideTra.Pages;

/// <summary>
/// Header lock, campaign list and the Toplamlar tab's buttons of the invoice page, against
/// api/Fatura/....
/// </summary>
public partial class FaturaPage : TabbedPage
{
    /// <summary>
    /// The header stays editable only while the invoice has no lines; the status labels show the
    /// cancelled, transferred and printed state.
    /// </summary>
    private async Task EvrakUstBilgiKiilitlemeIslemleri()
    {
        bool satirYok = EklenenSatirlar.Count == 0;
        // Series, number, dates, currency, payment date and special code follow the line count
        // both ways: they lock once a line exists and unlock again when the last line is removed.
        EvrakSeriEntry.IsEnabled = EvrakSiraEntry.IsEnabled = EvrakTarihiPicker.IsEnabled = TeslimTarihiPicker.IsEnabled = satirYok;
        DovizTipiPicker.IsEnabled = OdemeTarihiPicker.IsEnabled = OzelKodPicker.IsEnabled = satirYok;
        // DepoPicker and OdemeTipiPicker are only locked here and never unlocked here, so with no
        // lines they keep whatever state they had.
        if (!satirYok)
        {
            DepoPicker.IsEnabled = false;
            OdemeTipiPicker.IsEnabled = false;
        }
        IptalLabel.Text = "İptal Durumu: " + (Iptal ? "Evet" : "Hayır");
        AktarildiLabel.Text = "Aktarıldı Durumu: " + (Aktarildi ? "Evet" : "Hayır");
        // For example, a YazdirmaSayisi of 2 gives "Yazdırma Durumu: Evet :2 Kez", and 0 gives
        // "Hayır :0 Kez".
        YazdirildiLabel.Text = $"Yazdırma Durumu: {(YazdirmaSayisi == 0 ? "Hayır" : "Evet")} :{YazdirmaSayisi} Kez";
    }

    /// <summary>
    /// Active campaigns for the customer, each marked "Uygula" or "Kaldır" by whether this invoice
    /// already carries its lines. An incoming invoice shows none.
    /// </summary>
    private async Task LoadKampanyalar()
    {
        if (_girisCikisTipi == "GIRIS")
        {
            KampanyalarFrame.IsVisible = false;
            return;
        }
        try
        {
            using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };
            // The credentials are escaped because they are free text; the same string is reused
            // for the campaign list and for each status check.
            var yetki = $"kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}";
            var response = await client.GetAsync($"{_apiUrl}/api/Kampanya/GetAktifKampanyalar?{yetki}&musteriKodu={_musteriDetay.MusteriKodu}&sektorKodu={_musteriDetay.SektorKodu}");
            if (!response.IsSuccessStatusCode)
            {
                // Any non-success status is treated as no campaigns: the alert shows, and
                // Kampanyalar keeps its earlier contents because the Clear below is never reached.
                await DisplayAlert("Bilgi", "Müşteriye Uygun Kampanya bulunamadı.", "Tamam");
                return;
            }
            var secenekler = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
            var kampanyaListesi = JsonSerializer.Deserialize<List<KampanyaModel>>(await response.Content.ReadAsStringAsync(), secenekler);
            Kampanyalar.Clear();
            foreach (var kampanya in kampanyaListesi.Where(k => k != null))
            {
                // One status request per campaign, each awaited in turn on the same client, so n
                // campaigns cost n + 1 round trips, and each request has its own 15-second
                // timeout.
                var kontrol = await client.GetAsync($"{_apiUrl}/api/Kampanya/KontrolKampanyaDurumuFatura?{yetki}&evrakSeri={EvrakSeriEntry.Text}&evrakSira={EvrakSiraEntry.Text}&tipi={_alisSatisTipi}&evrakTipi={_evrakTipi}&kampanyaKodu={kampanya.KampanyaKodu}");
                if (kontrol.IsSuccessStatusCode)
                {
                    var sonuc = JsonSerializer.Deserialize<Dictionary<string, string>>(await kontrol.Content.ReadAsStringAsync(), secenekler);
                    // A successful check that has no Durum key leaves the Durum value that the
                    // campaign list itself returned.
                    if (sonuc != null && sonuc.TryGetValue("Durum", out string durum))
                    {
                        kampanya.Durum = durum;
                    }
                }
                else
                {
                    // A failed check falls back to "Uygula", which offers the campaign as not yet
                    // applied.
                    kampanya.Durum = "Uygula";
                }
                Kampanyalar.Add(kampanya);
            }
            KampanyaCollectionView.ItemsSource = Kampanyalar;
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", $"Kampanyalar yüklenirken bir hata oluştu: {ex.Message}", "Tamam");
        }
    }

    /// <summary>
    /// The price of a stock found by barcode, for this invoice's customer, currency, payment type,
    /// special code and depot (as the stock pages and the quick sale ask it); 0 when none.
    /// </summary>
    private async Task<double> GetPrice(string stokKodu, string birimKodu)
    {
        try
        {
            using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };
            // Unset pickers fall back to TL for the currency and ACIK for the payment type;
            // alisSatisTipi is sent as 1 for SATIS and 0 for any other value.
            var response = await client.GetAsync($"{_apiUrl}/api/Stok/GetPrice?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&stokKodu={stokKodu}&birimKodu={birimKodu}" +
                $"&dovizTipi={DovizTipiPicker.SelectedItem ?? "TL"}&musteriKodu={_musteriKodu}&ozelKod={OzelKodPicker.SelectedItem}&odemeTipi={OdemeTipiPicker.SelectedItem ?? "ACIK"}&alisSatisTipi={(_alisSatisTipi == "SATIS" ? 1 : 0)}&depoKodu={secilenDepoNo}");
            // Every dot is turned into a comma before parsing with a comma decimal separator, so
            // "12.50" and "12,50" both give 12.5. Text that still fails to parse, or a failed
            // status, yields 0 without an alert.
            return response.IsSuccessStatusCode && double.TryParse((await response.Content.ReadAsStringAsync()).Replace(".", ","), System.Globalization.NumberStyles.Float, new System.Globalization.NumberFormatInfo { NumberDecimalSeparator = "," }, out var fiyat) ? fiyat : 0;
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", "Fiyat bilgisi alınamadı: " + ex.Message, "Tamam");
            return 0;
        }
    }

    /// <summary>Lines are already on the server; saving marks the invoice as kept and printable.</summary>
    private async void OnKaydetButtonClicked(object sender, EventArgs e)
    {
        if (EklenenSatirlar.Count == 0)
        {
            await DisplayAlert("Uyarı", "Henüz ürün eklenmediği için Kaydedilemez!", "Tamam");
            return;
        }
        // OnYazdirButtonClicked and OnBackButtonPressed both check this flag; nothing is sent to
        // the server here.
        Kaydedildimi = true;
        await DisplayAlert("Bilgi", "Evrak başarıyla kaydedildi.", "Tamam");
    }

    /// <summary>
    /// Deletes the invoice without asking; refused without the SatisIptal right or once printed.
    /// Failures are shown, not rethrown; true when the server deleted it.
    /// </summary>
    private async Task<bool> DeleteEvrak(string evrakSeri, long evrakSira, string alisSatisTipi, string evrakTipi, string normalIade)
    {
        // The permission check comes before the print check, so a user without the right sees the
        // permission message even for a printed invoice; a missing SatisIptal preference counts as
        // false.
        if (!Preferences.Default.Get("SatisIptal", false))
        {
            await DisplayAlert("Hata", "Fatura İptal Yetkiniz bulunmamaktadır. Yöneticiniz ile görüşünüz.", "Tamam");
            return false;
        }
        if (YazdirmaSayisi > 0)
        {
            await DisplayAlert("Hata", "Yazdırılmış Evrak Silinemez. Yöneticiniz ile görüşünüz.", "Tamam");
            return false;
        }
        try
        {
            using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };
            var response = await client.DeleteAsync($"{_apiUrl}/api/Fatura/DeleteEvrak?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&evrakSeri={evrakSeri}&evrakSira={evrakSira}&alisSatisTipi={alisSatisTipi}&evrakTipi={evrakTipi}&normalIade={normalIade}");
            if (response.IsSuccessStatusCode)
            {
                return true;
            }
            await DisplayAlert("Hata", "Fatura silinemedi: " + await response.Content.ReadAsStringAsync(), "Tamam");
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", "Bir hata oluştu: " + ex.Message, "Tamam");
        }
        return false;
    }

    /// <summary>
    /// Leaving asks first; an invoice that was never saved ("Kaydet") is deleted on the way out,
    /// as on the delivery-note and quick-sale pages.
    /// </summary>
    protected override bool OnBackButtonPressed()
    {
        // The prompt is awaited inside Dispatch because this override must return synchronously.
        // Returning true cancels the default back navigation, and PopAsync runs only after "Evet".
        Dispatcher.Dispatch(async () =>
        {
            string soru = Kaydedildimi ? "Evrak kaydedildi. Çıkmak istediğinize emin misiniz?"
                : "Evrak kaydedilmedi. Kaydedilmediği için silinecektir. Çıkmak istediğinize emin misiniz?";
            if (await DisplayAlert("Uyarı", soru, "Evet", "Hayır"))
            {
                // Deletion is attempted only for an unsaved invoice that has lines. Its result is
                // ignored, so the page closes even if DeleteEvrak refuses or fails.
                if (!Kaydedildimi && EklenenSatirlar.Count > 0)
                {
                    await DeleteEvrak(EvrakSeriEntry.Text, long.Parse(EvrakSiraEntry.Text), _alisSatisTipi, _evrakTipi, _normalIade);
                }
                await Navigation.PopAsync();
            }
        });
        return true;
    }

    private async void OnEvrakSilButtonClicked(object sender, EventArgs e)
    {
        // The && chain stops at the first false: a declined prompt, a non-numeric number or a
        // refused delete each ends the handler, with only DeleteEvrak's own alert shown.
        if (await DisplayAlert("Uyarı", "Evrak Silmek İstediğinizden Emin misiniz?", "Evet", "Hayır")
            && long.TryParse(EvrakSiraEntry.Text, out long evrakSira) && await DeleteEvrak(EvrakSeriEntry.Text, evrakSira, _alisSatisTipi, _evrakTipi, _normalIade))
        {
            await DisplayAlert("Başarılı", "Fatura başarıyla silindi.", "Tamam");
            // Lines are reloaded before the header lock runs, because the lock reads
            // EklenenSatirlar.Count and must see the reloaded list.
            await LoadSatirlarAsync();
            await LoadToplamlarAsync();
            await EvrakUstBilgiKiilitlemeIslemleri();
        }
    }

    private async void OnYazdirButtonClicked(object sender, EventArgs e)
    {
        if (!Kaydedildimi)
        {
            await DisplayAlert("Uyarı", "Kaydedilmeden evrak yazdırılamaz?", "Tamam");
            return;
        }
        if (EklenenSatirlar.Count == 0)
        {
            await DisplayAlert("Uyarı", "Henüz ürün eklenmediği için Yazdırılamaz!", "Tamam");
            return;
        }
        // The printer page receives the totals and the line collection as they stand; a cleared
        // date picker falls back to BugunTarihi.
        await Navigation.PushAsync(new PrinterSelectionPageFatura(_kullaniciAdi, _lisansNumarasi, _sirketAdi, EvrakSeriEntry.Text,
            long.Parse(EvrakSiraEntry.Text), _alisSatisTipi, _evrakTipi, _normalIade, _musteriDetay, IskontosuzAraToplam, AraToplam,
            IskontoToplami, KDVToplami, GenelToplam, EvrakTarihiPicker.Date ?? BugunTarihi, EklenenSatirlar));
    }

    /// <summary>Opens a collection ("A", TAHSILAT) for this customer; needs the Tahsilat right.</summary>
    private async void OnTahsilatAlButtonClicked(object sender, EventArgs e)
    {
        if (!Preferences.Default.Get("Tahsilat", false))
        {
            await DisplayAlert("Hata", "Tahsilat Yetkiniz bulunmamaktadır. Yöneticiniz ile görüşünüz.", "Tamam");
            return;
        }
        // The customer code, title, address and city are passed as the labels' displayed text, not
        // taken from _musteriDetay.
        await Navigation.PushAsync(new TahsilatMasrafPage(_kullaniciAdi, _lisansNumarasi, _sirketAdi, MusteriKoduLabel.Text, UnvanLabel.Text,
            AdresLabel.Text, IlIlceLabel.Text, "A", "TAHSILAT"));
    }
}
