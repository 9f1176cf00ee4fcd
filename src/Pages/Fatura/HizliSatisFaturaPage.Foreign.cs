/*
 * A quick-sale invoice page keeps one document series object, copies the text typed into the
 * series and sequence entries into it, and opens modal pages for series, orders, stock selection,
 * barcode search and printing. The series object is shared state: the constructor and
 * YeniEvrakGetir replace it, and the two text handlers change its fields in place. Both the stock
 * button and the barcode search open a StokSecPopup and subscribe OnStokSecildi to its StokSecildi
 * event, so one handler fills the stock detail controls however a stock was chosen.
 */
using System.Diagnostics;
using MideTra.Models;
using MideTra.Pages.Popups;
using MideTra.Services;
namespace MideTra.Pages.Fatura;

[XamlCompilation(XamlCompilationLevel.Compile)]
public partial class HizliSatisFaturaPage : ContentPage
{
    private HizliSatisFaturaService hizliSatisFaturaService = new HizliSatisFaturaService();
    /// <summary>
    /// Holds the current series and sequence as doubles, because the text handlers assign parsed
    /// double values to them.
    /// </summary>
    private EvrakSeriListesiGetir evrakSeri;


    public HizliSatisFaturaPage()
	{
		InitializeComponent();
        Title = "Fatura";
        // Builds the starting series object and shows only its series value in the entry. If the
        // entry is null, the object is still created but no text is written.
        evrakSeri = new EvrakSeriListesiGetir(0000, 10019,1);
        if (EvrakSeriEntry != null)
        {
            EvrakSeriEntry.Text = evrakSeri.evrakSeri.ToString();
        }
    }

    public async Task YeniEvrakGetir ()
    {
        // Replaces the series object with one whose sequence is one past the current one, so a
        // sequence of 5 becomes 6. Only the series value is written back to the entry.
        evrakSeri = new EvrakSeriListesiGetir(10019,evrakSeri.evrakSira+1,1);
        if (EvrakSeriEntry != null)
        {
            EvrakSeriEntry.Text = evrakSeri.evrakSeri.ToString();
        }
    }

    private async void OnEvrakSiraGeriClicked(object? sender, EventArgs e)
    {
        try{
        DepoSerileriniListele pageGeri = new DepoSerileriniListele();
        await this.Navigation.PushModalAsync(pageGeri);
        } catch(Exception ex){
            await DisplayAlert("Hata", "Sipariş listesi yüklenemedi: " + ex.Message, "Tamam");
            return;
        }
    }

    private void EvrakSeriEntry_TextChanged(object sender, TextChangedEventArgs e)
    {
        // When the text has not changed, nothing is parsed. Text that does not parse as a double,
        // such as "12a", leaves the previous series value in place.
        if (e.NewTextValue == e.OldTextValue)
            return;

        if (double.TryParse(e.NewTextValue, out double value))
        {
            evrakSeri.evrakSeri = value;
        }
    }

    private void EvrakSiraEntry_TextChanged(object sender, TextChangedEventArgs e)
    {
        // Same rule as the series entry. Text that does not parse keeps the previous sequence
        // value.
        if (e.NewTextValue == e.OldTextValue)
            return;

        if (double.TryParse(e.NewTextValue, out double value))
        {
            evrakSeri.evrakSira = value;
        }
    }

    private async void OnEvrakSiraIleriClicked(object? sender, EventArgs e)
    {
        // The order list page receives the series value as it is when the button is pressed.
        DepoSiparisListesi pageIleri = new DepoSiparisListesi(evrakSeri.evrakSeri);
        await this.Navigation.PushModalAsync(pageIleri);
    }

    



    private async void OnStokSecClicked(object sender, EventArgs e)
    {
        try
        {

            // Popup sayfasını oluştur
            StokSecPopup popup = new StokSecPopup();

            // The handler is attached before the popup is pushed, so a choice made in the popup
            // reaches OnStokSecildi.
            popup.StokSecildi += OnStokSecildi;

            await Application.Current.MainPage.Navigation.PushModalAsync(popup);
            // Popup'ı aç


        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", ex.Message, "Tamam");
        }
    }


    /// <summary>
    /// A null stock resets the image to the default and empties the labels and entries, but it
    /// leaves the unit picker as it was. If the unit list is empty, the picker gets an empty source
    /// and StokAnaBirimi keeps its old text.
    /// </summary>
    private async void OnStokSecildi(object? sender, StokListesiGetir? secilenStok)
    {
        if (secilenStok is not null)
        {
            BirimKoduPicker.ItemsSource = secilenStok.Birimler;
            if (secilenStok.Birimler.Count > 0)
            {
                BirimKoduPicker.SelectedItem = secilenStok.Birimler[0];
                StokAnaBirimi.Text = secilenStok.Birimler[0].BirimKodu;
            }
            DisplayAlert("Debug", $"Seçili Stok: {secilenStok.StokKodu}, Site: {secilenStok.StokAdi}", "Tamam");
            StokImage.Source = secilenStok.Resim; // Resim URL'sini yükle
            StokKoduLabel.Text = secilenStok.StokKodu;
            StokAdiLabel.Text = secilenStok.StokAdi;
            StokAciklamaLabel.Text = secilenStok.Parameters[0].Data;
            // A price of zero or below is shown as "0".
            if (secilenStok.Fiyat > 0){
                FiyatLabel.Text = secilenStok.Fiyat.ToString();
            }
            else
            {
                FiyatLabel.Text = 0.ToString();
            }
            KdvEntry.Text = secilenStok.KdvOrani.ToString();

            MiktarEntry.Focus();
        }
        else
        {
            StokImage.Source = "noproductmavi.png"; // Boşsa varsayılan resim
            StokKoduLabel.Text = "";
            StokAdiLabel.Text = "";
            StokAciklamaLabel.Text = "";
            FiyatLabel.Text = "";
            MiktarEntry.Text = "";
            KdvEntry.Text = "";
        }
    }

    // ----------BARKOD OKUMA KISMI------------------------------------------

    private async void OnBarkodSearch(object? sender, EventArgs e)
    {
        // Only non-blank search text starts a lookup.
        if (sender is SearchBar searchBar && !string.IsNullOrWhiteSpace(searchBar.Text))
        {
            await SearchBarkod(searchBar.Text);
        }
    }

    private async void OnBarkodCameraClicked(object? sender, EventArgs e)
    {
        // The camera button opens the same popup with an empty query.
        await SearchBarkod("");
    }

    private async Task SearchBarkod(string query)
    {
        DisplayAlert("Debug", "Barkod araması için: " + query, "Tamam");
        var popup = new StokSecPopup(query);
        popup.StokSecildi += OnStokSecildi;
        await Application.Current.MainPage.Navigation.PushModalAsync(popup);
        return;
    }

    // --------------DİNAMİK STOK LİSTESİ OLUŞTURULŞUYOR---------------

    private void OnKaldirButtonClicked(object sender, EventArgs e)
    {
        var button = (Button)sender;
        // CommandParameter is cast to int and passed to the service as the index of the row to
        // delete.
        var satirIndex = (int)button.CommandParameter;

        DisplayAlert("Debug", "Silinecek satır index'i: " + satirIndex, "Tamam");
        hizliSatisFaturaService.SatirSil(satirIndex);
    }

    // Modal aç
    private async void OnYazdirButtonClicked(object sender, EventArgs e)
    {
        // Modal sayfasını oluştur
        FiscalPrinterModalPage fiscalPrinterModalPage = new FiscalPrinterModalPage();

        // Modal sayfasını ModalNavigation ile aç
        await Navigation.PushModalAsync(fiscalPrinterModalPage);
    }

    private async void OnEvrakSilButtonClicked(object sender, EventArgs e)
    {
    }

}
