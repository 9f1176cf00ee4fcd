/*
 * Button handlers for the quick sales invoice page. Printing runs a few checks and then hands the
 * document's header, totals and added rows to a printer selection page. The arrow buttons change
 * the sequence number shown in EvrakSiraEntry, and the new-document button rebuilds the page.
 * Deleting asks for confirmation before calling DeleteEvrak. Print and delete both read the
 * sequence number from that entry's text, so stepping it with the arrows changes which document
 * they act on.
 */
using MideTra.Models;
using Microsoft.Maui.Controls;
using ZXing.Net.Maui;

namespace MideTra.Pages.Fatura;

public partial class HizliSatisFaturaPage : ContentPage
{
    private async void OnYazdirButtonClicked(object sender, EventArgs e)
    {

        Kaydedildimi = true;

        if (Kaydedildimi == false)
        {
            await DisplayAlert("Uyarı", "Kaydedilmeden evrak yazdırılamaz?", "Tamam");
            return;
        }

        // With no rows added there is nothing to print, so the handler warns and stops.
        if (EklenenSatirlar.Count == 0)
        {
            await DisplayAlert("Uyarı", "Henüz ürün eklenmediği için Yazdırılamaz!", "Tamam");
            return;
        }

        // The sequence text must parse as a long; empty or non-numeric text blocks printing.
        if (!long.TryParse(EvrakSiraEntry.Text, out long evrakSira))
        {
            await DisplayAlert("Uyarı", "Evrak sıra numarası geçersiz!", "Tamam");
            return;
        }

        // `FaturaKaydetRequest` modelini oluşturuyoruz ve alanları dolduruyoruz
        FaturaKaydetRequest faturaRequest = new FaturaKaydetRequest
        {
            EvrakSeri = EvrakSeriEntry.Text,
            EvrakSira = evrakSira,
            EvrakTarihi = BugunTarihi
        };

        // ulasan verileri yeni sayfaya tasıyoruz

        PrinterSelectionPageFatura printerSelectionPage = new PrinterSelectionPageFatura(_kullaniciAdi,
                                                                                         _lisansNumarasi,
                                                                                         _sirketAdi,
                                                                                         EvrakSeriEntry.Text,
                                                                                         evrakSira,
                                                                                         _alisSatisTipi,
                                                                                          _evrakTipi,
                                                                                          _normalIade,
                                                                                          _musteriDetay,
                                                                                          IskontosuzAraToplam,
                                                                                          AraToplam, IskontoToplami,
                                                                                          KDVToplami,
                                                                                          GenelToplam, BugunTarihi,
                                                                                          EklenenSatirlar);
        // The printer page gets every total and the row list directly, so it prints what is on
        // screen now.
        await Navigation.PushAsync(printerSelectionPage);
    }

    private async void OnEvrakSiraIleriClicked(object sender, EventArgs e)
    {
        // If the text does not parse as an int, for example when it is empty or beyond int range,
        // the tap does nothing.
        if (int.TryParse(EvrakSiraEntry.Text, out int currentValue))
        {
            EvrakSiraEntry.Text = (currentValue + 1).ToString();
        }
    }

    private async void OnEvrakSiraGeriClicked(object sender, EventArgs e)
    {
        // The lower bound keeps the number at least 1: "2" becomes "1", while "1" stays "1".
        if (int.TryParse(EvrakSiraEntry.Text, out int currentValue) && currentValue > 1)
        {
            EvrakSiraEntry.Text = (currentValue - 1).ToString();
        }
    }

    private async void OnEvrakSiraYeniClicked(object sender, EventArgs e)
    {
        // This reinitializes the page to start a new document, which is not saved yet.
        Kaydedildimi = false;
        InitializeHizliSatisFaturaPage();
    }

    private void OnEvrakSilButtonClicked(object sender, EventArgs e)
    {
        // Dispatch queues the dialog on the UI thread, and the handler returns before the user
        // answers.
        Dispatcher.Dispatch(async () =>
        {
            bool Sure = await DisplayAlert("Uyarı", "Evrak Silmek İstediğinizden Emin misiniz?", "Evet", "Hayır");

            if (Sure)
            {
                // A non-numeric sequence cannot identify a document, so deletion stops with a
                // warning.
                if (!long.TryParse(EvrakSiraEntry.Text, out long evrakSira))
                {
                    await DisplayAlert("Uyarı", "Kaydedilmeden evrak silinemez!", "Tamam");
                    return;
                }
                // The document is identified by series, sequence and the page's sale type,
                // document type and normal/return fields.
                await DeleteEvrak(EvrakSeriEntry.Text, evrakSira, _alisSatisTipi, _evrakTipi, _normalIade); // Aynı thread üzerinde çağrı yapıyor
            }
        });
    }
}
