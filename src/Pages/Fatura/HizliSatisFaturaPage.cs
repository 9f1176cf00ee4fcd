/*
 * Builds the whole fast sales invoice screen in code, with no XAML. InitializeComponent creates
 * the controls, stores the ones needed later in fields, attaches click and text handlers, and
 * stacks framed sections inside a scroll view: document navigation, series and number entry, stock
 * entry, the added lines, the totals, and print and delete. Data comes through bindings on the
 * BindingContext: BirimListesi, SeciliBirim, EkleSatirCommand, EklenenSatirlar and the total
 * properties. LoadDataTemplate supplies the row layout for the lines collection.
 */
using Microsoft.Maui.Layouts;
using MideTra.Pages.Fatura;

namespace MideTra.Pages.Fatura
{
    public partial class HizliSatisFaturaPage : ContentPage
    {

        /// <summary>
        /// Returns the item template for the added-lines CollectionView. It shows nine bound item
        /// properties in fixed-width columns, plus a tenth column holding the Detay and Sil
        /// buttons.
        /// </summary>
        private DataTemplate LoadDataTemplate()
        {

            // MAUI calls this factory once for each row it creates, so every row gets its own
            // controls and its own handler subscriptions.
            return new DataTemplate(() =>
            {
                // These widths match the header grid in InitializeComponent, with the same spacing
                // of 1 and padding of 1, so headers line up with cells. Changing a width here
                // without changing it there misaligns them: 100 + 200 + 6×100 + 150 + 200 = 1250
                // wide, plus 9 gaps of 1.
                var grid = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitionCollection
                     {
                         new ColumnDefinition { Width = new GridLength(100) },
                         new ColumnDefinition { Width = new GridLength(200) },
                         new ColumnDefinition { Width = new GridLength(100) },
                         new ColumnDefinition { Width = new GridLength(100) },
                         new ColumnDefinition { Width = new GridLength(100) },
                         new ColumnDefinition { Width = new GridLength(100) },
                         new ColumnDefinition { Width = new GridLength(100) },
                         new ColumnDefinition { Width = new GridLength(100) },
                         new ColumnDefinition { Width = new GridLength(150) },
                         new ColumnDefinition { Width = new GridLength(200) }
                     },
                    ColumnSpacing = 1,
                    Padding = 1
                };

                // Stok Kodu
                var stokKoduLabel = new Label { FontAttributes = FontAttributes.Bold, TextColor = Colors.Blue };
                stokKoduLabel.SetBinding(Label.TextProperty, new Binding("StokKodu"));
                // Add with only a column puts the view in row 0, the template's only row.
                grid.Add(stokKoduLabel, 0);


                // Stok Adı
                var stokAdiLabel = new Label { FontAttributes = FontAttributes.Bold, TextColor = Colors.Orange };
                stokAdiLabel.SetBinding(Label.TextProperty, new Binding("StokAdi"));
                grid.Add(stokAdiLabel, 1);


                // Miktar
                var miktarLabel = new Label { FontAttributes = FontAttributes.Bold, TextColor = Colors.Green, HorizontalTextAlignment = TextAlignment.Center };
                miktarLabel.SetBinding(Label.TextProperty, new Binding("Miktar"));
                grid.Add(miktarLabel, 2);

                // Birim Kodu
                var birimKoduLabel = new Label { HorizontalTextAlignment = TextAlignment.Center };
                birimKoduLabel.SetBinding(Label.TextProperty, new Binding("BirimKodu"));
                grid.Add(birimKoduLabel, 3);

                // Fiyat
                var fiyatLabel = new Label { HorizontalOptions = LayoutOptions.Center, FontAttributes = FontAttributes.Bold, HorizontalTextAlignment = TextAlignment.End };
                // N2 gives two decimals with culture-specific group separators. A value of 1234.5
                // shows as "1,234.50" under an en-US culture.
                fiyatLabel.SetBinding(Label.TextProperty, new Binding("Fiyat", stringFormat: "{0:N2}"));
                grid.Add(fiyatLabel, 4);

                // KDV Oranı
                var kdvOraniLabel = new Label { HorizontalTextAlignment = TextAlignment.Center };
                kdvOraniLabel.SetBinding(Label.TextProperty, new Binding("KdvOrani"));
                grid.Add(kdvOraniLabel, 5);

                // Ara Toplam
                var araToplamLabel = new Label { HorizontalOptions = LayoutOptions.Center, FontAttributes = FontAttributes.Bold, TextColor = Colors.Blue, HorizontalTextAlignment = TextAlignment.End };
                araToplamLabel.SetBinding(Label.TextProperty, new Binding("AraToplam", stringFormat: "{0:N2}"));
                grid.Add(araToplamLabel, 6);

                // KDV Toplamı
                var kdvToplamiLabel = new Label { HorizontalOptions = LayoutOptions.Center, FontAttributes = FontAttributes.Bold, TextColor = Colors.Orange, HorizontalTextAlignment = TextAlignment.End };
                kdvToplamiLabel.SetBinding(Label.TextProperty, new Binding("KdvToplami", stringFormat: "{0:N2}"));
                grid.Add(kdvToplamiLabel, 7);

                // Genel Toplam
                var genelToplamLabel = new Label { HorizontalOptions = LayoutOptions.Center, FontAttributes = FontAttributes.Bold, TextColor = Colors.Green, HorizontalTextAlignment = TextAlignment.End };
                genelToplamLabel.SetBinding(Label.TextProperty, new Binding("GenelToplam", stringFormat: "{0:N2}"));
                grid.Add(genelToplamLabel, 8);



                // Butonlar
                var detayButton = new Button { Text = "Detay", WidthRequest = 80, HeightRequest = 40 };
                detayButton.Clicked += OnDetayClicked;
                // Binding "." sets the parameter to the row's own item. No Command is set, so the
                // parameter only carries data, which the Clicked handler can read back from the
                // sender button.
                detayButton.SetBinding(Button.CommandParameterProperty, new Binding("."));

                var silButton = new Button { Text = "Sil", WidthRequest = 80, HeightRequest = 40 };
                silButton.Clicked += OnSilClicked;
                silButton.SetBinding(Button.CommandParameterProperty, new Binding("."));

                var buttonStack = new HorizontalStackLayout
                {
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    Spacing = 5,
                    Children =
                     {
                         detayButton,
                         silButton
                     }
                };

                // This wrapper grid aligns the button pair at the start of the 200-wide last
                // column. The pair takes 80 + 5 + 80 = 165.
                var buttonGrid = new Grid
                {
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    Children = { buttonStack }
                };
                grid.Add(buttonGrid, 9);

                return grid;
            });

        }

    /// <summary>
    /// These fields are assigned only in InitializeComponent and stay null until it runs.
    /// </summary>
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
    /// <summary>
    /// This is the stock detail label, whose initial text is "Stok Kodu:". It is separate from the
    /// per-row stokKoduLabel created in the template.
    /// </summary>
    private Label StokKoduLabel;
    private Label StokAdiLabel;
    private Label StokAciklamaLabel;
    private Entry FiyatLabel;
    private Entry KdvEntry;
    private Entry MiktarEntry;
    /// <summary>
    /// The picker's items and its selection are both bound, so it shows nothing until the
    /// BindingContext provides BirimListesi.
    /// </summary>
    private Picker BirimKoduPicker;
    private Label StokAnaBirimi;
    private Button ButtonSatirEkle;
    private Button ButtonYazdir;
    private Button ButtonEvrakSil;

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
        satirlarListesi.ItemTemplate = LoadDataTemplate();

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
}
