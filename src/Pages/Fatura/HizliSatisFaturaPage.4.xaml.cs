using System.Diagnostics;
using MideTra.Models;
using MideTra.Pages.Popups;
using MideTra.Services;
namespace MideTra.Pages.Fatura;

[XamlCompilation(XamlCompilationLevel.Compile)]
public partial class HizliSatisFaturaPage : ContentPage
{
    private HizliSatisFaturaService hizliSatisFaturaService = new HizliSatisFaturaService();
    private EvrakSeriListesiGetir evrakSeri;

    private Button ButtonGeri;
    private Button ButtonYeni;
    private Button ButtonIleri;
    private CheckBox CheckBoxSeriOkuma;
    private Entry EvrakSeriEntry;
    private Entry EvrakSiraEntry;
    private Button ButtonStokSec;
    private SearchBar StokAramaBar;
    private ImageButton ImageKameraAc;
    private Image StokImage;
    private Label StokKoduLabel;
    private Label StokAdiLabel;
    private Label StokAciklamaLabel;
    private Entry FiyatLabel;
    private Entry KdvEntry;
    private Entry MiktarEntry;
    private Picker BirimKoduPicker;
    private Label StokAnaBirimi;
    private Button ButtonSatirEkle;
    private Button ButtonYazdir;
    private Button ButtonEvrakSil;

    public HizliSatisFaturaPage()
	{
		InitializeComponent();
        Title = "Fatura";
        evrakSeri = new EvrakSeriListesiGetir(0000, 10019,1);
        // The entries are created in InitializeComponent, so this check only matters if that step
        // stops creating them.
        if (EvrakSeriEntry != null)
        {
            EvrakSeriEntry.Text = evrakSeri.evrakSeri.ToString();
        }
    }

    public async Task YeniEvrakGetir ()
    {
        // The next document takes the current sequence number plus one, so sequence 41 becomes 42;
        // the series value passed here is fixed.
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
        // Skip events where the text did not actually change, for example when code writes the
        // same value back.
        if (e.NewTextValue == e.OldTextValue)
            return;

        // Text that does not parse as a number leaves the stored series untouched, so an empty or
        // partly typed entry keeps the last valid value.
        if (double.TryParse(e.NewTextValue, out double value))
        {
            evrakSeri.evrakSeri = value;
        }
    }

    private void EvrakSiraEntry_TextChanged(object sender, TextChangedEventArgs e)
    {
        if (e.NewTextValue == e.OldTextValue)
            return;

        // As with the series, only parsable text updates the sequence; anything else keeps the
        // previous number.
        if (double.TryParse(e.NewTextValue, out double value))
        {
            evrakSeri.evrakSira = value;
        }
    }

    private async void OnEvrakSiraIleriClicked(object? sender, EventArgs e)
    {
        // The next page receives the series currently held in memory, including any edit typed
        // into the series entry.
        DepoSiparisListesi pageIleri = new DepoSiparisListesi(evrakSeri.evrakSeri);
        await this.Navigation.PushModalAsync(pageIleri);
    }

    



    private async void OnStokSecClicked(object sender, EventArgs e)
    {
        try
        {

            // Popup sayfasını oluştur
            StokSecPopup popup = new StokSecPopup();

            // Subscribe before showing the popup so a selection made inside it always reaches this
            // page.
            popup.StokSecildi += OnStokSecildi;

            await Application.Current.MainPage.Navigation.PushModalAsync(popup);
            // Popup'ı aç


        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", ex.Message, "Tamam");
        }
    }


    private async void OnStokSecildi(object? sender, StokListesiGetir? secilenStok)
    {
        if (secilenStok is not null)
        {
            BirimKoduPicker.ItemsSource = secilenStok.Birimler;
            // With no units, the picker gets no selected item and the main-unit label keeps its
            // previous text.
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
            // A price of zero or below is shown as 0.
            if (secilenStok.Fiyat > 0){
                FiyatLabel.Text = secilenStok.Fiyat.ToString();
            }
            else
            {
                FiyatLabel.Text = 0.ToString();
            }
            KdvEntry.Text = secilenStok.KdvOrani.ToString();

            // Quantity is the next field to fill once the stock fields are set.
            MiktarEntry.Focus();
        }
        else
        {
            // A null selection resets the stock area to the placeholder image and empty fields.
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
        // Empty or whitespace-only text opens no search.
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
        // The row button must carry its row index as a boxed int in CommandParameter; any other
        // type makes this cast throw.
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

    // ----------SAYFA DÜZENİ------------------------------------------

    private void InitializeComponent()
    {
        Title = "Fatura";

        // Evrak gezinme butonları
        ButtonGeri = new Button { Text = "Geri" };
        ButtonGeri.Clicked += OnEvrakSiraGeriClicked;
        ButtonYeni = new Button { Text = "Yeni" };
        ButtonYeni.Clicked += OnEvrakSiraYeniClicked;
        ButtonIleri = new Button { Text = "İleri" };
        ButtonIleri.Clicked += OnEvrakSiraIleriClicked;
        CheckBoxSeriOkuma = new CheckBox();

        var gezinmeSatiri = new HorizontalStackLayout
        {
            Spacing = 20,
            HorizontalOptions = LayoutOptions.Center,
            Children = { ButtonGeri, ButtonYeni, ButtonIleri, CheckBoxSeriOkuma }
        };

        // Evrak seri / sıra
        EvrakSeriEntry = new Entry { Placeholder = "Seri", WidthRequest = 100 };
        EvrakSeriEntry.TextChanged += EvrakSeriEntry_TextChanged;
        EvrakSiraEntry = new Entry { Placeholder = "Sıra", WidthRequest = 200 };
        EvrakSiraEntry.TextChanged += EvrakSiraEntry_TextChanged;

        var evrakFrame = new Frame
        {
            Padding = new Thickness(10),
            CornerRadius = 10,
            BorderColor = Colors.DodgerBlue,
            Content = new VerticalStackLayout
            {
                Children =
                {
                    new HorizontalStackLayout
                    {
                        Spacing = 10,
                        Children =
                        {
                            new Label { Text = "Seri:", VerticalOptions = LayoutOptions.Center },
                            EvrakSeriEntry,
                            new Label { Text = "Sıra:", VerticalOptions = LayoutOptions.Center },
                            EvrakSiraEntry
                        }
                    }
                }
            }
        };

        // Stok seçimi ve satır bilgileri
        ButtonStokSec = new Button { Text = "Stok Seç" };
        ButtonStokSec.Clicked += OnStokSecClicked;

        StokAramaBar = new SearchBar { Placeholder = "Barkod okut", WidthRequest = 200 };
        StokAramaBar.SearchButtonPressed += OnBarkodSearch;

        ImageKameraAc = new ImageButton
        {
            Source = ImageSource.FromFile("camera_icon.png"),
            WidthRequest = 50,
            HeightRequest = 50
        };
        ImageKameraAc.Clicked += OnBarkodCameraClicked;

        StokImage = new Image
        {
            Source = ImageSource.FromFile("noproductmavi.png"),
            WidthRequest = 50,
            HeightRequest = 50
        };
        StokKoduLabel = new Label { Text = "Stok Kodu:", VerticalOptions = LayoutOptions.Center };
        StokAdiLabel = new Label { Text = "Stok Adı:" };
        StokAciklamaLabel = new Label { Text = "Açıklama:" };

        FiyatLabel = new Entry { Placeholder = "Fiyat", Keyboard = Keyboard.Numeric, WidthRequest = 100 };
        KdvEntry = new Entry { Placeholder = "KDV", Keyboard = Keyboard.Numeric, WidthRequest = 100 };
        MiktarEntry = new Entry { Placeholder = "Miktar", Keyboard = Keyboard.Numeric, WidthRequest = 100 };

        BirimKoduPicker = new Picker { WidthRequest = 100 };
        BirimKoduPicker.SetBinding(Picker.ItemsSourceProperty, "BirimListesi");
        BirimKoduPicker.SetBinding(Picker.SelectedItemProperty, "SeciliBirim");

        StokAnaBirimi = new Label { Text = "", VerticalOptions = LayoutOptions.Center, WidthRequest = 40 };

        ButtonSatirEkle = new Button { Text = "Satır Ekle" };
        ButtonSatirEkle.SetBinding(Button.CommandProperty, "EkleSatirCommand");

        var stokFrame = new Frame
        {
            Padding = new Thickness(10),
            CornerRadius = 10,
            BorderColor = Colors.Orange,
            Content = new VerticalStackLayout
            {
                Spacing = 10,
                Children =
                {
                    ButtonStokSec,
                    new HorizontalStackLayout
                    {
                        Spacing = 10,
                        Children = { StokAramaBar, ImageKameraAc }
                    },
                    new HorizontalStackLayout
                    {
                        Spacing = 10,
                        Children = { StokImage, StokKoduLabel }
                    },
                    StokAdiLabel,
                    StokAciklamaLabel,
                    new HorizontalStackLayout
                    {
                        Spacing = 10,
                        Children =
                        {
                            new Label { Text = "Fiyat:", VerticalOptions = LayoutOptions.Center },
                            FiyatLabel,
                            new Label { Text = "KDV:", VerticalOptions = LayoutOptions.Center },
                            KdvEntry
                        }
                    },
                    new HorizontalStackLayout
                    {
                        Spacing = 10,
                        Children =
                        {
                            new Label { Text = "Miktar:", VerticalOptions = LayoutOptions.Center },
                            MiktarEntry,
                            new Label { Text = "Birim:", VerticalOptions = LayoutOptions.Center },
                            BirimKoduPicker,
                            StokAnaBirimi
                        }
                    },
                    ButtonSatirEkle
                }
            }
        };

        // Eklenen satırlar tablosu
        var baslikGrid = new Grid
        {
            Padding = new Thickness(1),
            ColumnSpacing = 1,
            ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(100),
                new ColumnDefinition(200),
                new ColumnDefinition(100),
                new ColumnDefinition(100),
                new ColumnDefinition(100),
                new ColumnDefinition(100),
                new ColumnDefinition(100),
                new ColumnDefinition(100),
                new ColumnDefinition(150),
                new ColumnDefinition(200))
        };

        string[] basliklar =
        {
            "Stok Kodu", "Stok Adı", "Miktar", "Birim Kodu", "Fiyat",
            "KDV Oranı", "Ara Toplam", "Kdv Toplamı", "Genel Toplam", "İşlemler"
        };
        for (int i = 0; i < basliklar.Length; i++)
        {
            var baslik = new Label { Text = basliklar[i], FontAttributes = FontAttributes.Bold };
            Grid.SetColumn(baslik, i);
            baslikGrid.Children.Add(baslik);
        }

        var satirlarListesi = new CollectionView { Margin = new Thickness(0, 20) };
        satirlarListesi.SetBinding(ItemsView.ItemsSourceProperty, "EklenenSatirlar");

        var satirlarFrame = new Frame
        {
            Padding = new Thickness(10),
            CornerRadius = 10,
            BorderColor = Colors.Green,
            Content = new ScrollView
            {
                Orientation = ScrollOrientation.Both,
                Content = new VerticalStackLayout
                {
                    Children = { baslikGrid, satirlarListesi }
                }
            }
        };

        // Toplamlar
        var toplamGrid = new Grid
        {
            Padding = new Thickness(10),
            ColumnSpacing = 10,
            RowSpacing = 5,
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Star)
            },
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto)
            }
        };

        var araToplamBaslik = new Label { Text = "Ara Toplam (İskontolu):", FontAttributes = FontAttributes.Bold, TextColor = Colors.Blue };
        var araToplamDeger = new Label { FontAttributes = FontAttributes.Bold, TextColor = Colors.Blue, HorizontalTextAlignment = TextAlignment.End };
        araToplamDeger.SetBinding(Label.TextProperty, new Binding("AraToplam", stringFormat: "{0:N2}"));
        toplamGrid.Add(araToplamBaslik, 0, 2);
        toplamGrid.Add(araToplamDeger, 1, 2);

        var kdvToplamBaslik = new Label { Text = "KDV Toplamı:", FontAttributes = FontAttributes.Bold, TextColor = Colors.Orange };
        var kdvToplamDeger = new Label { FontAttributes = FontAttributes.Bold, TextColor = Colors.Orange, HorizontalTextAlignment = TextAlignment.End };
        kdvToplamDeger.SetBinding(Label.TextProperty, new Binding("KDVToplami", stringFormat: "{0:N2}"));
        toplamGrid.Add(kdvToplamBaslik, 0, 3);
        toplamGrid.Add(kdvToplamDeger, 1, 3);

        var genelToplamBaslik = new Label { Text = "Genel Toplam:", FontAttributes = FontAttributes.Bold, TextColor = Colors.Green };
        var genelToplamDeger = new Label { FontAttributes = FontAttributes.Bold, TextColor = Colors.Green, HorizontalTextAlignment = TextAlignment.End };
        genelToplamDeger.SetBinding(Label.TextProperty, new Binding("GenelToplam", stringFormat: "{0:N2}"));
        toplamGrid.Add(genelToplamBaslik, 0, 4);
        toplamGrid.Add(genelToplamDeger, 1, 4);

        var toplamFrame = new Frame
        {
            Padding = new Thickness(10),
            CornerRadius = 10,
            BorderColor = Colors.Blue,
            Content = toplamGrid
        };

        // Yazdır / Evrak sil
        ButtonYazdir = new Button { Text = "Yazdır" };
        ButtonYazdir.Clicked += OnYazdirButtonClicked;
        ButtonEvrakSil = new Button { Text = "Evrak Sil" };
        ButtonEvrakSil.Clicked += OnEvrakSilButtonClicked;

        var islemButonlari = new VerticalStackLayout
        {
            Spacing = 10,
            Children = { ButtonYazdir, ButtonEvrakSil }
        };

        Content = new ScrollView
        {
            Content = new VerticalStackLayout
            {
                Padding = new Thickness(10),
                Spacing = 10,
                Children =
                {
                    gezinmeSatiri,
                    evrakFrame,
                    stokFrame,
                    satirlarFrame,
                    toplamFrame,
                    islemButonlari
                }
            }
        };
    }
}
