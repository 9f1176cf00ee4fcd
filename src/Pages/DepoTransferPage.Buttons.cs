/*
 * Handles the button actions of the depot transfer page. Deletion goes through a permission check,
 * a confirmation dialog, an HTTP DELETE to the API and a refresh of totals. Printing checks that
 * the document is saved and has lines, then opens a printer selection page with the header, totals
 * and lines. Campaign details are shown in an alert. These handlers share the page's identity
 * fields, the series and sequence entries, Kaydedildimi and EklenenSatirlar.
 */
using MideTra.Models;
using MideTra.Pages;
using System.Text.Json;
using System.Threading.Tasks;

namespace MideTra.Pages;

public partial class DepoTransferPage : TabbedPage
{
    /// <summary>
    /// Builds the delete request from the page's fields and the two entry texts. On success it
    /// reloads totals through LoadToplamlarAsync.
    /// </summary>
    private async Task DeleteEvrakOnayAlarak(string evrakSeri, long evrakSira, string alisSatisTipi, string evrakTipi, string normalIade)
    {
        // The stored flag defaults to false, so a user with no saved permission is stopped here,
        // before any confirmation dialog appears.
        if (!bool.Parse(Preferences.Default.Get<bool>("DepoTransferIptal", false).ToString()))
        {
            await DisplayAlert("Hata", "DepoTransfer İptal Yetkiniz bulunmamaktadır. Yöneticiniz ile görüşünüz.", "Tamam");
            return;
        }

        bool onay = await DisplayAlert("Onay", "Bu DepoTransferi silmek istediğinize emin misiniz?", "Evet", "Hayır");
        if (!onay) return;
        // User name, license and company are URL-escaped, and a null value is sent as an empty
        // string. Series, sequence and type values are inserted as they are.
        string apiUrl = $"{_apiUrl}/api/DepoTransfer/DeleteEvrak?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&evrakSeri={EvrakSeriEntry.Text}&evrakSira={EvrakSiraEntry.Text}&alisSatisTipi={_alisSatisTipi}&evrakTipi={_evrakTipi}&normalIade={_normalIade}";

        try
        {
            var handler = new HttpClientHandler();
            using (var httpClient = new HttpClient(handler))
            {
                // When the 15-second timeout expires, the call throws, and the catch below turns
                // that into an alert.
                httpClient.Timeout = TimeSpan.FromSeconds(15);

                var response = await httpClient.DeleteAsync(apiUrl);

                if (response.IsSuccessStatusCode)
                {
                    await DisplayAlert("Başarılı", "DepoTransfer başarıyla silindi.", "Tamam");
                    await LoadToplamlarAsync();
                }
                else
                {
                    // On a failed status, the server's response body is shown to the user word for
                    // word.
                    var errorContent = await response.Content.ReadAsStringAsync();
                    await DisplayAlert("Hata", "DepoTransfer silinemedi: " + errorContent, "Tamam");
                }
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", "Bir hata oluştu: " + ex.Message, "Tamam");
        }
    }

    /// <summary>
    /// A document can be printed only if it has been saved and has at least one line, checked in
    /// that order.
    /// </summary>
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

        var model = new DepoTransferKaydetRequest();

        model.EvrakSeri = EvrakSeriEntry.Text;
        // long.Parse throws on a non-numeric sequence text. The Kaydedildimi check above runs
        // before this line.
        model.EvrakSira = long.Parse(EvrakSiraEntry.Text);
        model.EvrakTarihi = EvrakTarihiPicker.Date.Value;

        // The date passed to the printer page is BugunTarihi, not the picker value used for the
        // model above.
        var selectionPage = new PrinterSelectionPageDepoTransfer(
          kullaniciAdi: _kullaniciAdi,
          lisansNumarasi: _lisansNumarasi,
          sirketAdi: _sirketAdi,
          evrakSeri: EvrakSeriEntry.Text,
          evrakSira: long.Parse(EvrakSiraEntry.Text),
          alisSatisTpi: _alisSatisTipi,
          evrakTipi: _evrakTipi,
          normalIade: _normalIade,
           musteriDetay: _musteriDetay, // Müşteri detaylarını buradan geçiyoruz
          iskontosuzAraToplam: IskontosuzAraToplam,
          araToplam: AraToplam,
          iskontoToplami: IskontoToplami,
          kdvToplami: KDVToplami,
          genelToplam: GenelToplam,
          evrakTarihi: BugunTarihi,
          eklenenSatirlar: EklenenSatirlar
      );
        await Navigation.PushAsync(selectionPage);

    }

    private void OnEvrakSilButtonClicked(object sender, EventArgs e)
    {
        // Dispatch queues the dialog flow on the UI thread, so the handler returns at once.
        Dispatcher.Dispatch(async () =>
        {
            bool uyari = await DisplayAlert("Uyarı", "Evrak Silmek İstediğinizden Emin misiniz?", "Evet", "Hayır");
            if (uyari)
            {
                // A sequence number that cannot be parsed is treated as an unsaved document, and
                // no delete is attempted.
                if (!long.TryParse(EvrakSiraEntry.Text, out long evrakSira))
                {
                    await DisplayAlert("Uyarı", "Kaydedilmeden evrak silinemez!", "Tamam");
                    return;
                }
                await DeleteEvrak(EvrakSeriEntry.Text, evrakSira, _alisSatisTipi, _evrakTipi, _normalIade);
            }
        });
    }

    private void OnBirimChanged(object sender, EventArgs e)
    {
    }
    private void OnKampanyaDetayClicked(object sender, EventArgs e)
    {
        // Details appear only when the sender is a Button whose CommandParameter is a
        // KampanyaModel. Any other sender is ignored.
        if (sender is Button button && button.CommandParameter is KampanyaModel kampanyaDetayi)
        {
            var mesaj = $"Kampanya Kodu: {kampanyaDetayi.KampanyaKodu}\n" +
                        $"Kampanya Tipi: {kampanyaDetayi.KampanyaTipi}\n" +
                        $"Stok Kodu Ürün: {kampanyaDetayi.StokKoduUrun} - {kampanyaDetayi.StokAdiUrun} alana\n" +
                        $"Miktar Ürün: {kampanyaDetayi.MiktarUrun} {kampanyaDetayi.BirimUrunAdi}\n" +
                        $"Stok Kodu Hediye: {kampanyaDetayi.StokKoduHediye} - {kampanyaDetayi.StokAdiHediye}\n" +
                        $"Miktar Hediye: {kampanyaDetayi.MiktarHediye} {kampanyaDetayi.BirimHediyeAdi} olarak uygulanacaktır.";

            DisplayAlert("Kampanya Detayı", mesaj, "Tamam");
        }
    }

}
