/*
 * Builds a three-tab counting page entirely in code. InitializeComponent creates the first tab,
 * "Sayım". That tab holds a status label, document series and sequence entries, previous and next
 * buttons, a date picker and a warehouse picker. InitializeComponent then calls LineListesiPage
 * and SayimListesiPage, which append the "Satırlar" and "İşlem" tabs in that order. Controls that
 * other members of this partial class read or update are kept in fields, and the event handlers
 * wired here are other members of the same class. Several controls bind to BindingContext
 * properties (EvrakTarihi, DepoListesi, BirimListesi, SeciliBirim, EklenenSatirlar,
 * EkleSatirCommand), so they show data only once a context exposing those names is set.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using System;
using System.Diagnostics;

namespace MideTra.Pages
{
    public partial class SayimPage : TabbedPage
	{
        /// <summary>
        /// These control references are assigned while the tabs are built. They stay null until
        /// InitializeComponent has run, so any handler or method that touches them depends on that
        /// call having happened first.
        /// </summary>
        Label AktarildiLabel;
        Entry EvrakSeriEntry;
        Entry EvrakSiraEntry;
        DatePicker EvrakTarihiPicker;
        Picker DepoPicker;
        Button ButtonStokSec;
        SearchBar StokAramaBar;
        ImageButton ImageKameraAc;
        Image StokImage;
        Label StokKoduLabel;
        Label StokAdiLabel;
        Label StokAciklamaLabel;
        /// <summary>
        /// FiyatLabel is an editable Entry with a numeric keyboard, not a read-only label. Its
        /// value is whatever string the user typed.
        /// </summary>
        Entry FiyatLabel;
        Entry AdresKoduEntry;
        Entry MiktarEntry;
        Picker BirimKoduPicker;
        /// <summary>
        /// StokAnaBirimi starts with empty text and a fixed 40-unit width, placed after the unit
        /// picker in the quantity row. Whatever fills it comes from code outside this layout.
        /// </summary>
        Label StokAnaBirimi;
        Button ButtonSatirEkle;
        Button ButtonEvrakSil;

        #region SayimPage
        /// <summary>
        /// Tab order follows call order. The "Sayım" content page is added to Children first, then
        /// LineListesiPage adds "Satırlar" and SayimListesiPage adds "İşlem". Reordering these
        /// calls reorders the tabs. The method assigns the fields for the first tab and subscribes
        /// the text, click and selection handlers, so running it twice would create a second set of
        /// tabs and duplicate subscriptions.
        /// </summary>
        private void InitializeComponent()
        {
            Title = "Sayım";

            var stackLayout = new StackLayout
            {
                Padding = new Thickness(10),
                Spacing = 5
            };

            // top bar
            var topBarFrame = new Frame
            {
                BackgroundColor = new Color(0.96862745f, 0.96862745f, 0.96862745f, 1f),
                Padding = new Thickness(1),
                CornerRadius = 10,
                BorderColor = Colors.BlueViolet
            };

            var filterHorizSt = new StackLayout();

            AktarildiLabel = new Label
            {
                FontSize = 18,
                HorizontalOptions = LayoutOptions.Start,
                StyleId = "AktarildiLabel",

            };

            filterHorizSt.Children.Add(AktarildiLabel);
            topBarFrame.Content = filterHorizSt;
            stackLayout.Children.Add(topBarFrame);

            var rowFrame = new Frame
            {
                Padding = new Thickness(1),
                CornerRadius = 10,
                BorderColor = Colors.DodgerBlue
            };

            var rowStack = new HorizontalStackLayout
            {
                Spacing = 10,
            };

            var evrakSeriLabel = new Label
            {
                Text = "Evrak Seri:",
                VerticalOptions = LayoutOptions.Center
            };
            EvrakSeriEntry = new Entry
            {
                Placeholder = "Evrak Seri",
                WidthRequest = 100,
                PlaceholderColor = new Color(117,117,117,255),
                StyleId = "EvrakSeriEntry",
            };
            EvrakSeriEntry.TextChanged += EvrakSeriEntry_TextChanged;

            var evrakSiraLabel = new Label
            {
                Text = "Evrak Sıra:",
                VerticalOptions = LayoutOptions.Center
            };
            EvrakSiraEntry = new Entry
            {
                Placeholder = "Evrak Sıra",
                WidthRequest = 100,
                PlaceholderColor = new Color(117, 117, 117, 255),
                StyleId = "EvrakSiraEntry",
            };
            EvrakSiraEntry.TextChanged += EvrakSiraEntry_TextChanged;

            rowStack.Children.Add(evrakSeriLabel);
            rowStack.Children.Add(EvrakSeriEntry);
            rowStack.Children.Add(evrakSiraLabel);
            rowStack.Children.Add(EvrakSiraEntry);

            rowFrame.Content = rowStack;
            stackLayout.Children.Add(rowFrame);

            var yonlendirmeFrame = new Frame
            {
                Padding = new Thickness(1),
                CornerRadius = 10,
                BorderColor = Colors.DodgerBlue
            };

            var yonlendirmeStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Spacing = 5,
            };
            var OncekiFisButton = new Button
            {
                Text = "Onceki Fiş",
                WidthRequest = 80,
                HeightRequest = 40,
            };
            OncekiFisButton.Clicked += OnOncekiFisClicked;

            var SonrakiButton = new Button
            {
                Text = "Sonraki Fİş",
                WidthRequest = 80,
                HeightRequest = 40,
            };
            SonrakiButton.Clicked += OnSonrakiClicked;

            yonlendirmeStack.Children.Add(OncekiFisButton);
            yonlendirmeStack.Children.Add(SonrakiButton);

            yonlendirmeFrame.Content = yonlendirmeStack;
            stackLayout.Children.Add(yonlendirmeFrame);

            var dateEvrakFrame = new Frame
            {
                Padding = new Thickness(1),
                CornerRadius = 10,
                BorderColor = Colors.DodgerBlue
            };

            var DateEvrakStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 10,
            };

            var evrakTarihiLabel = new Label
            {
                Text = "Evrak Tarihi:",
                VerticalOptions = LayoutOptions.Center
            };
            // DatePicker'ı tanımla
            EvrakTarihiPicker = new DatePicker
            {
                StyleId = "EvrakTarihiPicker",
                Format = "dd/MM/yyyy" // Tarih formatını ayarlayın                
            };
            // Binding ile tarihi bağla
            EvrakTarihiPicker.SetBinding(DatePicker.DateProperty, new Binding("EvrakTarihi", BindingMode.TwoWay)); // ViewModel'de EvrakTarihi property'si

            DateEvrakStack.Children.Add(evrakTarihiLabel);
            DateEvrakStack.Children.Add(EvrakTarihiPicker);
            dateEvrakFrame.Content = DateEvrakStack;
            stackLayout.Children.Add(dateEvrakFrame);

            var DepoFrame = new Frame
            {
                Padding = new Thickness(1),
                CornerRadius = 10,
                BorderColor = Colors.Green
            };

            var DepoStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 10,
            };

            var DepoLabel = new Label
            {
                Text = "Depo :",
                VerticalOptions = LayoutOptions.Center
            };

            DepoPicker = new Picker
            {
                StyleId = "DepoPicker",
                Title = "Depo Seçiniz",
                ItemDisplayBinding = new Binding("DepoAdi")
            };
            DepoPicker.SetBinding(Picker.ItemsSourceProperty, new Binding("DepoListesi"));
            DepoPicker.SelectedIndexChanged += DepoPicker_SelectedIndexChanged; // SelectedIndexChanged olayını bağlayalım

            DepoStack.Children.Add(DepoLabel);
            DepoStack.Children.Add(DepoPicker);

            DepoFrame.Content = DepoStack;
            stackLayout.Children.Add(DepoFrame);


            // Sayfayı ContentPage ile sarıla ve ScrollView ile içerik kaydırılabilir hale getirilsin
            var scrollView = new ScrollView
            {
                Content = stackLayout
            };

            // Başlık sekmesi
            var lineListesi = new ContentPage
            {
                Title = "Sayım",
                Content = scrollView
            };

            // Sekmeler ekleniyor
            Children.Add(lineListesi);

            LineListesiPage();
            SayimListesiPage();

           
        }

        #endregion
        #region LineListesiPage

        /// <summary>
        /// Builds the "Satırlar" tab. An orange-framed entry form for one line (stock selection,
        /// barcode search, price, address code, quantity and unit) sits above a header grid and the
        /// bound list of added lines. Everything is wrapped in an outer vertical ScrollView so the
        /// form and list scroll together.
        /// </summary>
        private void LineListesiPage()
        {
            // Liste ve buton için StackLayout
            var stackLayout = new StackLayout
            {
                Padding = new Thickness(5),
                Spacing = 10
            };

            // Ürün listesini göstermek için ScrollView içinde bir Grid oluşturuyoruz
            var productList = new Grid
            {
                ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(100) }, // Stok Kodu
                        new ColumnDefinition { Width = new GridLength(200) },
                        new ColumnDefinition { Width = new GridLength(100) },
                        new ColumnDefinition { Width = new GridLength(100) },
                        new ColumnDefinition { Width = new GridLength(100) },
                        new ColumnDefinition { Width = new GridLength(100) },
                        new ColumnDefinition { Width = new GridLength(200) }
                    },
                ColumnSpacing = 1,
                Padding = new Thickness(1),
            };

            // The header row uses fixed widths. 100 + 200 + 100 × 4 + 200 gives 900 units, plus 6
            // column gaps of 1 and 2 units of padding, so about 908 units wide. This is why the
            // list area below is placed in a ScrollView that can scroll horizontally.
            productList.Add(new Label { Text = "Stok Kodu", FontAttributes = FontAttributes.Bold }, 0, 0);
            productList.Add(new Label { Text = "Stok Adı", FontAttributes = FontAttributes.Bold }, 1, 0);
            productList.Add(new Label { Text = "Miktar", FontAttributes = FontAttributes.Bold }, 2, 0);
            productList.Add(new Label { Text = "Birim Kodu", FontAttributes = FontAttributes.Bold }, 3, 0);
            productList.Add(new Label { Text = "Fiyat", FontAttributes = FontAttributes.Bold }, 4, 0);
            productList.Add(new Label { Text = "Adres Kodu", FontAttributes = FontAttributes.Bold }, 5, 0);
            productList.Add(new Label { Text = "İşlemler", FontAttributes = FontAttributes.Bold }, 6, 0);

            // Ürün listesine binding ekliyoruz
            var collectionView = new CollectionView
            {
                Margin = new Thickness(0, 20)
            };
            // The rows come from the EklenenSatirlar property of the inherited BindingContext. If
            // that collection raises change notifications, added or removed lines appear without
            // rebuilding this view.
            collectionView.SetBinding(ItemsView.ItemsSourceProperty, new Binding("EklenenSatirlar"));

            collectionView.ItemTemplate = new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(20, GridUnitType.Star) }, // Stok Kodu
                        new ColumnDefinition { Width = new GridLength(50, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(20, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(20, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(20, GridUnitType.Star) }
                    },
                    ColumnSpacing = 1
                };

                // Veriler
                grid.Add(new Label { VerticalOptions = LayoutOptions.Center, WidthRequest = 100 }, 0, 0); // Stok Kodu için boş
                grid.Add(new Label { VerticalOptions = LayoutOptions.Center, RotationX = -180 }, 1, 0);  // Stok Adı için boş
                grid.Add(new Label { VerticalOptions = LayoutOptions.Center }, 2, 0); // Stok Adı için boş

                grid.Add(new Label { VerticalOptions = LayoutOptions.Center }, 3, 0);    // Miktar için boş
                grid.Add(new Label { VerticalOptions = LayoutOptions.Center, }, 4, 0);  // Birim Kodu için boş
                grid.Add(new Label { VerticalOptions = LayoutOptions.Center },5, 0);    // fiyat için Boş
                grid.Add(new Label { VerticalOptions = LayoutOptions.Center, },6, 0);    // Adres Kodu için boş
                grid.Add(new Label{VerticalOptions = LayoutOptions.Center }, 7, 0);
                // Sil Butonu
                var deleteButton = new Button
                {
                    VerticalOptions = LayoutOptions.Center,
                    Text = "Sil",
                    BackgroundColor = Colors.Red,
                    TextColor = Colors.White,
                    Margin = 2,
                    Padding = 2,
                    Style = Application.Current.Resources["DeleteButtonStyle"] as Style
                };
                deleteButton.Clicked += async (s, e) =>
                {
                    bool confirm = await DisplayAlert("Sil", "Bu sayım silinsin mi?", "Evet", "Hayır");
                    if (confirm)
                    {
                        Debug.WriteLine("Sil butonuna tıklandı.");
                    }
                };

                grid.Add(deleteButton, 8, 0);

                return grid; 
            });
            // This final ItemTemplate assignment is the template in effect. LoadDataTemplate is
            // invoked to create the view for each item in EklenenSatirlar.
            collectionView.ItemTemplate = new DataTemplate(LoadDataTemplate);

            var productStack = new StackLayout();
            productStack.Children.Add(productList);
            productStack.Children.Add(collectionView);

            // ScrollView ile içeriği kaydırılabilir hale getiriyoruz
            var scrollView = new ScrollView
            {
                Orientation = ScrollOrientation.Both // Yatay ve dikey kaydırma
            };

            // The header grid and the CollectionView share one StackLayout inside this ScrollView.
            // They therefore scroll sideways together, keeping the column titles aligned with the
            // rows.
            scrollView.Content = productStack;

            // satırlar sayfasına lineListesi stack layuoutu ekleniyor.
            var lineEklemeFrame = new Frame
            {
                Padding = new Thickness(5),
                CornerRadius = 10,
                BorderColor = Colors.Orange
            };

            // This vertical stack fixes the top-to-bottom order of the line entry form. The order
            // is determined by the sequence of the Children.Add calls further down.
            var lineEklemeStack = new StackLayout
            {
                Spacing = 10,
            };

            ButtonStokSec = new Button
            {
                StyleId = "ButtonStokSec",
                Text = "Stok Seç",
            };
            // Stock selection by button is one of three ways to fill the form, alongside the
            // barcode SearchBar and the camera button below.
            ButtonStokSec.Clicked += OnStokSecClicked;

            var evrakAcikHerkesBar = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 10,
            };

            StokAramaBar = new SearchBar
            {
                StyleId = "StokAramaBar",
                Placeholder = "Barkod okut",
                PlaceholderColor = new Color(117, 117, 117, 255),
                WidthRequest = 300,
            };
            // SearchButtonPressed fires only when the user submits the search (for example
            // pressing the keyboard's search key). It does not fire on each keystroke, so a
            // scanner must send a submit for OnBarkodSearch to run.
            StokAramaBar.SearchButtonPressed += OnBarkodSearch;

            ImageKameraAc = new ImageButton
            {
                StyleId = "ImageKameraAc",
                Source = ImageSource.FromFile("camera_icon.png"),
                WidthRequest = 50,
                HeightRequest = 50
            };
            // The camera button sits beside the search bar in the same horizontal row. Its click
            // handler is separate from the typed or scanned search path.
            ImageKameraAc.Clicked += OnBarkodCameraClicked;

            evrakAcikHerkesBar.Children.Add(StokAramaBar);
            evrakAcikHerkesBar.Children.Add(ImageKameraAc);            

            var stokDetayBilgiStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 10,
            };

            // The image starts from a bundled placeholder file. Code that selects a stock item is
            // expected to replace Source.
            StokImage = new Image
            {
                StyleId = "StokImage",
                Source = ImageSource.FromFile("noproductmavi.png"),
                WidthRequest = 50,
                HeightRequest = 50
            };

            // StokKoduLabel, StokAdiLabel and StokAciklamaLabel start with their caption text
            // only. Any code filling in stock details overwrites the caption unless it keeps the
            // prefix itself.
            StokKoduLabel = new Label
            {
                StyleId= "StokKoduLabel",
                Text = "Stok Kodu:",
                VerticalOptions = LayoutOptions.Center
            };

            StokAdiLabel = new Label 
            { 
                StyleId = "StokAdiLabel",
                Text = "Stok Adı:" 
            };

            StokAciklamaLabel = new Label 
            {
                StyleId = "StokAciklamaLabel",
                Text = "Açıklama:" 
            };

            var urunFiyatStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 10,
            };
            var fiyatBaslikLabel = new Label 
            { 
                Text = "Fiyat:",
                VerticalOptions = LayoutOptions.Center
            };

            // Keyboard.Numeric only selects the on-screen keyboard layout. Text remains a free
            // string and can still hold non-digits or be empty, so readers must parse it
            // defensively.
            FiyatLabel = new Entry 
            { 
                StyleId = "FiyatLabel",
                Placeholder = "Fiyat", 
                WidthRequest = 100,
                PlaceholderColor = new Color(117, 117, 117, 255),
                Keyboard = Keyboard.Numeric 
            };

            var adresKoduStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 10,
            };
            var adresKoduLabel = new Label
            {
                Text = "Adres Kodu:",
                VerticalOptions = LayoutOptions.Center
            };
            AdresKoduEntry = new Entry 
            { 
                StyleId = "AdresKoduEntry",
                Placeholder = "Adres Kodu", 
                WidthRequest = 100,
                PlaceholderColor = new Color(117, 117, 117, 255),
            };

            var miktarBirimStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 10,
            };

            var miktarLabel = new Label
            {
                Text = "Miktar:",
                VerticalOptions = LayoutOptions.Center
            };
            // MiktarEntry has the same numeric-keyboard limitation as the price entry. Its 50-unit
            // width leaves room for only a few digits before the text scrolls.
            MiktarEntry = new Entry 
            { 
                StyleId = "MiktarEntry",
                Placeholder = "Miktar", 
                WidthRequest = 50,
                PlaceholderColor = new Color(117, 117, 117, 255),
                Keyboard = Keyboard.Numeric 
            };

            var BirimLabel = new Label
            {
                Text = "Birim:",
                VerticalOptions = LayoutOptions.Center
            };
            // Without an ItemDisplayBinding, this picker shows each item of BirimListesi using
            // that item's ToString.
            BirimKoduPicker = new Picker
            {
                StyleId = "BirimKoduPicker",
                WidthRequest = 50,
            };
            BirimKoduPicker.SetBinding(Picker.ItemsSourceProperty, new Binding("BirimListesi"));
            // SeciliBirim is bound to SelectedItem, so the chosen unit is exchanged with the
            // BindingContext rather than read from the picker through an event.
            BirimKoduPicker.SetBinding(Picker.SelectedItemProperty, new Binding("SeciliBirim"));

            StokAnaBirimi = new Label
            {
				StyleId = "StokAnaBirimi",
				Text = "",
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 40,
            };            

            // Ürün ekleme butonu
            ButtonSatirEkle = new Button
            {
                StyleId = "ButtonSatirEkle",
                Text = "Satır Ekle"
            };
            // Taps run EkleSatirCommand from the BindingContext, and the button's enabled state
            // follows that command's CanExecute. No Clicked handler is attached, so the view model
            // does the work of adding the line to EklenenSatirlar.
            ButtonSatirEkle.SetBinding(Button.CommandProperty, "EkleSatirCommand");

            adresKoduStack.Children.Add(adresKoduLabel);
            adresKoduStack.Children.Add(AdresKoduEntry);

            miktarBirimStack.Children.Add(miktarLabel);
            miktarBirimStack.Children.Add(MiktarEntry);
            miktarBirimStack.Children.Add(BirimLabel);
            miktarBirimStack.Children.Add(BirimKoduPicker);
            miktarBirimStack.Children.Add(StokAnaBirimi);
            urunFiyatStack.Children.Add(fiyatBaslikLabel);
            urunFiyatStack.Children.Add(FiyatLabel);

            stokDetayBilgiStack.Children.Add(StokImage);
            stokDetayBilgiStack.Children.Add(StokKoduLabel);

            // These calls set the visible order of the form. The stock button comes first, then
            // the search row, image and code, name, description, price, address, quantity and
            // unit, and finally the add-line button.
            lineEklemeStack.Children.Add(ButtonStokSec);
            lineEklemeStack.Children.Add(evrakAcikHerkesBar);
            lineEklemeStack.Children.Add(stokDetayBilgiStack);
            lineEklemeStack.Children.Add(StokAdiLabel);
            lineEklemeStack.Children.Add(StokAciklamaLabel);            
            lineEklemeStack.Children.Add(urunFiyatStack);            
            lineEklemeStack.Children.Add(adresKoduStack);
            lineEklemeStack.Children.Add(miktarBirimStack);
            lineEklemeStack.Children.Add(ButtonSatirEkle);

            lineEklemeFrame.Content = lineEklemeStack;
            stackLayout.Children.Add(lineEklemeFrame);

            // Adding the list after the form frame places the line list below the entry controls
            // on the same scrolling page.
            var listeStack = new StackLayout();
            listeStack.Children.Add(scrollView);
            stackLayout.Children.Add(listeStack);

            // Satırlar sekmesi içeriği
            var lineListesi = new ContentPage
            {
                Title = "Satırlar",
                Content = new ScrollView { Content = stackLayout }
            };

            // Sekmeler ekleniyor
            Children.Add(lineListesi);
        }
        #endregion

        #region SayimListesiPage
        /// <summary>
        /// Builds the third tab, titled "İşlem". It holds a two-column grid and a document delete
        /// button, stacked vertically inside a ScrollView.
        /// </summary>
        private void SayimListesiPage()
        {
            var stackLayout = new StackLayout
            {
                Padding = new Thickness(10),
                Spacing = 10
            };

            var gridLayout = new Grid
            {
                Padding = 10,
                ColumnSpacing = 10,
                RowSpacing = 5
            };
            // The Auto column sizes to its widest child, and the Star column takes all remaining
            // width. This suits a label-and-value layout for content added to gridLayout.
            gridLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            gridLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });            

            stackLayout.Children.Add(gridLayout);

            ButtonEvrakSil = new Button
            {

                Text = "Evrak Sil",
				StyleId = "ButtonEvrakSil",
            };
            // Deleting the document is handled entirely by OnEvrakSilButtonClicked. ButtonEvrakSil
            // is kept in a field so other code can reach it, for example to enable or hide it.
            ButtonEvrakSil.Clicked += OnEvrakSilButtonClicked;
            stackLayout.Children.Add(ButtonEvrakSil);

            var sayimListesi = new ContentPage
            {
                Title = "İşlem",
                Content = new ScrollView() { Content = stackLayout },
            };           

            // This page is added last, so it becomes the third tab after "Sayım" and "Satırlar".
            Children.Add(sayimListesi);
        }
        #endregion

    }
}
