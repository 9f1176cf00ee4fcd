/*
 * Builds the page's three tabs in code, binds controls to properties by name and attaches the
 * event handlers.
 */
using Microsoft.Maui.Controls;
using System.Net.Http.Json;
using System.Text.Json;
using SkiaSharp;
using Microsoft.Maui.Graphics.Platform;
using PdfSharpCore.Pdf;
using PdfSharpCore.Drawing;
using MideTra.Models;
using Microsoft.Maui.Graphics;
using Microcharts;

namespace MideTra.Pages;


public partial class IrsaliyePage : TabbedPage
{
    /// <summary>
    /// Read whenever a row is built. True shows only the Sil button, while false adds Düzenle
    /// beside it.
    /// </summary>
    private bool _siparisMi;

    private void InitializeComponent()
    {
        // Renk Tanımlamaları
        var lightGrayBackground = new Color(247, 247, 247);
        var primaryBorderColor = Colors.BlueViolet;
        var placeholderColor = new Color(117, 117, 117);

        Title = "Irsaliye";

        // Ana içerik

        var scrollView = new Microsoft.Maui.Controls.ScrollView();

        var stackLayout = new Microsoft.Maui.Controls.StackLayout
        {
            Padding = new Thickness(10),
            Spacing = 5
        };

        // Durum Etiketleri
        var diger = new Microsoft.Maui.Controls.Frame
        {
            BackgroundColor = lightGrayBackground,
            Padding = new Thickness(1),
            CornerRadius = 10,
            BorderColor = primaryBorderColor
        };

        IptalLabel = new Microsoft.Maui.Controls.Label
        {
            FontSize = 20,
            FontAttributes = FontAttributes.Bold,
            HorizontalOptions = LayoutOptions.Start
        };
        AktarildiLabel = new Microsoft.Maui.Controls.Label
        {
            FontSize = 18,
            HorizontalOptions = LayoutOptions.Start
        };
        YazdirildiLabel = new Microsoft.Maui.Controls.Label
        {
            FontSize = 18,
            HorizontalOptions = LayoutOptions.Start
        };

        diger.Content = new Microsoft.Maui.Controls.StackLayout
        {
            Orientation = Microsoft.Maui.Controls.StackOrientation.Vertical,
            Children =
        {
            IptalLabel,
            AktarildiLabel,
            YazdirildiLabel
        }
        };
        stackLayout.Children.Add(diger);

        // Müşteri Bilgileri
        var musteriBilgisiFrame = new Microsoft.Maui.Controls.Frame
        {
            BackgroundColor = lightGrayBackground,
            Padding = new Thickness(3),
            CornerRadius = 10,
            BorderColor = primaryBorderColor
        };

        MusteriKoduLabel = new Microsoft.Maui.Controls.Label
        {
            FontSize = 20,
            FontAttributes = FontAttributes.Bold,
            HorizontalOptions = LayoutOptions.Start
        };
        UnvanLabel = new Microsoft.Maui.Controls.Label
        {
            FontSize = 18,
            HorizontalOptions = LayoutOptions.Start
        };
        AdresLabel = new Microsoft.Maui.Controls.Label
        {
            FontSize = 18,
            HorizontalOptions = LayoutOptions.Start
        };
        IlIlceLabel = new Microsoft.Maui.Controls.Label
        {
            FontSize = 18,
            HorizontalOptions = LayoutOptions.Start
        };
        BakiyeLabel = new Microsoft.Maui.Controls.Label
        {
            FontSize = 18,
            FontAttributes = FontAttributes.Bold,
            HorizontalOptions = LayoutOptions.Start,
            Text = "Bakiye: "
        };

        musteriBilgisiFrame.Content = new Microsoft.Maui.Controls.StackLayout
        {
            Orientation = Microsoft.Maui.Controls.StackOrientation.Vertical,
            Children =
        {
            MusteriKoduLabel,
            UnvanLabel,
            AdresLabel,
            IlIlceLabel,
            BakiyeLabel
        }
        };
        stackLayout.Children.Add(musteriBilgisiFrame);

        // Evrak Sıra ve Seri (Yan yana)
        var evrakHorizontal = new Microsoft.Maui.Controls.Frame
        {
            Padding = new Thickness(1),
            CornerRadius = 10,
            BorderColor = Colors.DodgerBlue
        };

        EvrakSeriEntry = new Microsoft.Maui.Controls.Entry
        {
            PlaceholderColor = placeholderColor,
            Placeholder = "Evrak Seri",
            WidthRequest = 100
        };
        EvrakSeriEntry.TextChanged += EvrakSeriEntry_TextChanged;

        EvrakSiraEntry = new Microsoft.Maui.Controls.Entry
        {
            PlaceholderColor = placeholderColor,
            Placeholder = "Evrak Sıra",
            WidthRequest = 100
        };
        EvrakSiraEntry.TextChanged += EvrakSiraEntry_TextChanged;

        evrakHorizontal.Content = new Microsoft.Maui.Controls.HorizontalStackLayout
        {
            Spacing = 10,
            Children =
        {
            new Microsoft.Maui.Controls.Label 
            { 
                Text = "Evrak Seri:", 
                VerticalOptions = LayoutOptions.Center 
            },

            EvrakSeriEntry,
            new Microsoft.Maui.Controls.Label 
            { 
                Text = "Evrak Sıra:", 
                VerticalOptions = LayoutOptions.Center 
            },
            EvrakSiraEntry
        }
        };
        stackLayout.Children.Add(evrakHorizontal);

        // Evrak Tarihi
        var evrakTarihiFrame = new Microsoft.Maui.Controls.Frame
        {
            Padding = new Thickness(1),
            CornerRadius = 10,
            BorderColor = Colors.DodgerBlue
        };

        EvrakTarihiPicker = new Microsoft.Maui.Controls.DatePicker { Format = "dd/MM/yyyy" };
        EvrakTarihiPicker.SetBinding(DatePicker.DateProperty, new Binding("EvrakTarihi", BindingMode.TwoWay));

        evrakTarihiFrame.Content = new Microsoft.Maui.Controls.StackLayout
        {
            Orientation = Microsoft.Maui.Controls.StackOrientation.Horizontal,
            Spacing = 10,
            Children =
        {
            new Microsoft.Maui.Controls.Label { Text = "Evrak Tarihi:", VerticalOptions = LayoutOptions.Center },
            EvrakTarihiPicker
        }
        };
        stackLayout.Children.Add(evrakTarihiFrame);

        // Teslim Tarihi
        var teslimTarihiFrame = new Microsoft.Maui.Controls.Frame
        {
            Padding = new Thickness(1),
            CornerRadius = 10,
            BorderColor = Colors.DodgerBlue
        };

        TeslimTarihiPicker = new Microsoft.Maui.Controls.DatePicker { Format = "dd/MM/yyyy" };
        TeslimTarihiPicker.SetBinding(DatePicker.DateProperty, new Binding("TeslimTarihi", BindingMode.TwoWay));

        teslimTarihiFrame.Content = new Microsoft.Maui.Controls.StackLayout
        {
            Orientation = Microsoft.Maui.Controls.StackOrientation.Horizontal,
            Spacing = 10,
            Children =
        {
            new Microsoft.Maui.Controls.Label { Text = "Teslim Tarihi:", VerticalOptions = LayoutOptions.Center },
            TeslimTarihiPicker
        }
        };
        stackLayout.Children.Add(teslimTarihiFrame);

        // Depo Bilgisi
        var isyeriFrame = new Microsoft.Maui.Controls.Frame
        {
            Padding = new Thickness(1),
            CornerRadius = 10,
            BorderColor = Colors.Green
        };

        DepoPicker = new Microsoft.Maui.Controls.Picker { Title = "Depo Seçiniz" };
        DepoPicker.SetBinding(Picker.ItemsSourceProperty, new Binding("DepoListesi"));
        DepoPicker.ItemDisplayBinding = new Binding("DepoAdi");
        DepoPicker.SelectedIndexChanged += DepoPicker_SelectedIndexChanged;

        isyeriFrame.Content = new Microsoft.Maui.Controls.StackLayout
        {
            Orientation = Microsoft.Maui.Controls.StackOrientation.Horizontal,
            Spacing = 10,
            Children =
        {
            new Microsoft.Maui.Controls.Label { Text = "Depo :", VerticalOptions = LayoutOptions.Center },
            DepoPicker
        }
        };
        stackLayout.Children.Add(isyeriFrame);

        // Döviz Tipi
        var dovizTipiFrame = new Microsoft.Maui.Controls.Frame
        {
            Padding = new Thickness(3),
            CornerRadius = 10,
            BorderColor = Colors.Green
        };

        DovizTipiPicker = new Microsoft.Maui.Controls.Picker { WidthRequest = 100 };
        DovizTipiPicker.SetBinding(Picker.ItemsSourceProperty, new Binding("DovizTipleri"));
        DovizTipiPicker.SetBinding(Picker.SelectedItemProperty, new Binding("SeciliDovizTipi"));

        OdemeTipiPicker = new Microsoft.Maui.Controls.Picker { WidthRequest = 100 };
        OdemeTipiPicker.SelectedIndexChanged += OdemeTipiPicker_SelectedIndexChanged;

        dovizTipiFrame.Content = new Microsoft.Maui.Controls.StackLayout
        {
            Orientation = Microsoft.Maui.Controls.StackOrientation.Horizontal,
            Spacing = 10,
            Children =
        {
            new Microsoft.Maui.Controls.Label { Text = "Döviz Tipi:", VerticalOptions = LayoutOptions.Center },
            DovizTipiPicker,
            new Microsoft.Maui.Controls.Label { Text = "Ödeme Tipi:", VerticalOptions = LayoutOptions.Center },
            OdemeTipiPicker
        }
        };
        stackLayout.Children.Add(dovizTipiFrame);

        var odemeTarihiFrame = new Microsoft.Maui.Controls.Frame
        {
            Padding = new Thickness(1),
            CornerRadius = 10,
            BorderColor = Colors.Green
        };

        OdemeTarihiPicker = new Microsoft.Maui.Controls.DatePicker { Format = "dd/MM/yyyy" };
        OdemeTarihiPicker.SetBinding(DatePicker.DateProperty, new Binding("OdemeTarihi", BindingMode.TwoWay));

        odemeTarihiFrame.Content = new Microsoft.Maui.Controls.StackLayout
        {
            Orientation = Microsoft.Maui.Controls.StackOrientation.Horizontal,
            Spacing = 10,
            Children =
        {
            new Microsoft.Maui.Controls.Label { Text = "Ödeme Tarihi:", VerticalOptions = LayoutOptions.Center },
            OdemeTarihiPicker
        }
        };
        stackLayout.Children.Add(odemeTarihiFrame);

        // Özel Kod
        var ozelKodFrame = new Microsoft.Maui.Controls.Frame
        {
            Padding = new Thickness(1),
            CornerRadius = 10,
            BorderColor = Colors.DodgerBlue
        };

        OzelKodPicker = new Microsoft.Maui.Controls.Picker();
        OzelKodPicker.SetBinding(Picker.ItemsSourceProperty, new Binding("OzelKodlar"));
        OzelKodPicker.SetBinding(Picker.SelectedItemProperty, new Binding("SeciliOzelKod"));

        ozelKodFrame.Content = new Microsoft.Maui.Controls.StackLayout
        {
            Orientation = Microsoft.Maui.Controls.StackOrientation.Horizontal,
            Spacing = 10,
            Children =
        {
            new Microsoft.Maui.Controls.Label { Text = "Özel Kodu:", VerticalOptions = LayoutOptions.Center },
            OzelKodPicker
        }
        };
        stackLayout.Children.Add(ozelKodFrame);

        ContentPage irsaliyeMasterPage = new Microsoft.Maui.Controls.ContentPage { Title = "Evrak" };
        scrollView.Content = stackLayout;
        irsaliyeMasterPage.Content = scrollView;
        Children.Add(irsaliyeMasterPage);

        // Satırlar Sekmesi
        var irsaliyeDetailPage = new ContentPage { Title = "Satırlar" };

        var detailStackLayout = new StackLayout
        {
            Padding = 5,
            Spacing = 10
        };

        var StokButton = new Microsoft.Maui.Controls.Frame
        {
            Padding = new Thickness(5),
            CornerRadius = 10,
            BorderColor = Colors.Orange
        };

        ButtonStokSec = new Microsoft.Maui.Controls.Button { Text = "Stok Seç" };
        ButtonStokSec.Clicked += OnStokSecClicked;

        var stokStackLayout = new Microsoft.Maui.Controls.StackLayout
        {
            Spacing = 10,
            Children =
        {
            ButtonStokSec,
        }
        };

        var stokAramaStackLayout = new Microsoft.Maui.Controls.StackLayout
        {
            Orientation = Microsoft.Maui.Controls.StackOrientation.Horizontal,
            Spacing = 10
        };

        StokAramaBar = new SearchBar { PlaceholderColor = placeholderColor, Placeholder = "Barkod okut", WidthRequest = 300 };

        ImageKameraAc = new Microsoft.Maui.Controls.ImageButton
        {
            Source = ImageSource.FromFile("camera_icon.png"),
            WidthRequest = 50,
            HeightRequest = 50
        };

        stokAramaStackLayout.Children.Add(StokAramaBar);
        stokAramaStackLayout.Children.Add(ImageKameraAc);

        stokStackLayout.Children.Add(stokAramaStackLayout);
        ImageKameraAc.Clicked += OnBarkodCameraClicked;
        StokAramaBar.SearchButtonPressed += OnBarkodSearch;

        var horizontalLayout = new Microsoft.Maui.Controls.StackLayout
        {
            Orientation = Microsoft.Maui.Controls.StackOrientation.Horizontal,
            Spacing = 10
        };

        StokImage = new Microsoft.Maui.Controls.Image
        {
            Source = ImageSource.FromFile("noproductmavi.png"),
            WidthRequest = 50,
            HeightRequest = 50
        };

        StokKoduLabel = new Microsoft.Maui.Controls.Label
        {
            Text = "Stok Kodu:",
            VerticalOptions = LayoutOptions.Center
        };

        horizontalLayout.Children.Add(StokImage);
        horizontalLayout.Children.Add(StokKoduLabel);

        StokAdiLabel = new Microsoft.Maui.Controls.Label { Text = "Stok Adı:" };
        StokAciklamaLabel = new Microsoft.Maui.Controls.Label { Text = "Açıklama:" };

        stokStackLayout.Children.Add(horizontalLayout);
        stokStackLayout.Children.Add(StokAdiLabel);
        stokStackLayout.Children.Add(StokAciklamaLabel);

        var fiyatstackLayout = new Microsoft.Maui.Controls.StackLayout
        {
            Orientation = Microsoft.Maui.Controls.StackOrientation.Horizontal,
            Spacing = 10
        };

        var fiyatBaslikLabel = new Microsoft.Maui.Controls.Label { Text = "Fiyat:", VerticalOptions = LayoutOptions.Center };
        FiyatLabel = new Microsoft.Maui.Controls.Entry { PlaceholderColor = placeholderColor, Placeholder = "Fiyat", Keyboard = Microsoft.Maui.Keyboard.Numeric, WidthRequest = 100 };

        var stokKdvLabel = new Microsoft.Maui.Controls.Label { Text = "KDV:", VerticalOptions = LayoutOptions.Center };
        KdvEntry = new Microsoft.Maui.Controls.Entry { PlaceholderColor = placeholderColor, Placeholder = "KDV", Keyboard = Microsoft.Maui.Keyboard.Numeric, WidthRequest = 100 };

        fiyatstackLayout.Children.Add(fiyatBaslikLabel);
        fiyatstackLayout.Children.Add(FiyatLabel);
        fiyatstackLayout.Children.Add(stokKdvLabel);
        fiyatstackLayout.Children.Add(KdvEntry);

        var iskontoLayout = new Microsoft.Maui.Controls.StackLayout
        {
            Orientation = Microsoft.Maui.Controls.StackOrientation.Horizontal,
            Spacing = 10
        };

        Iskonto1 = new Microsoft.Maui.Controls.Entry { PlaceholderColor = placeholderColor, Placeholder = "İsk 1", Keyboard = Microsoft.Maui.Keyboard.Numeric, WidthRequest = 70 };
        Iskonto2 = new Microsoft.Maui.Controls.Entry { PlaceholderColor = placeholderColor, Placeholder = "İsk 2", Keyboard = Microsoft.Maui.Keyboard.Numeric, WidthRequest = 70 };
        Iskonto3 = new Microsoft.Maui.Controls.Entry { PlaceholderColor = placeholderColor, Placeholder = "İsk 3", Keyboard = Microsoft.Maui.Keyboard.Numeric, WidthRequest = 70 };
        Iskonto4 = new Microsoft.Maui.Controls.Entry { PlaceholderColor = placeholderColor, Placeholder = "İsk 4", Keyboard = Microsoft.Maui.Keyboard.Numeric, WidthRequest = 70 };

        iskontoLayout.Children.Add(Iskonto1);
        iskontoLayout.Children.Add(Iskonto2);
        iskontoLayout.Children.Add(Iskonto3);
        iskontoLayout.Children.Add(Iskonto4);

        var miktarStackLayout = new Microsoft.Maui.Controls.StackLayout
        {
            Orientation = Microsoft.Maui.Controls.StackOrientation.Horizontal,
            Spacing = 10
        };

        var miktarLabel = new Microsoft.Maui.Controls.Label { Text = "Miktar:", VerticalOptions = LayoutOptions.Center };
        MiktarEntry = new Microsoft.Maui.Controls.Entry { PlaceholderColor = placeholderColor, Placeholder = "Miktar", Keyboard = Microsoft.Maui.Keyboard.Numeric, WidthRequest = 100 };

        var birimKoduLabel = new Microsoft.Maui.Controls.Label { Text = "Birim:", VerticalOptions = LayoutOptions.Center };
        BirimKoduPicker = new Microsoft.Maui.Controls.Picker
        {
            WidthRequest = 100
        };
        BirimKoduPicker.SetBinding(Picker.ItemsSourceProperty, new Binding { Path = "BirimListesi" });
        BirimKoduPicker.SetBinding(Picker.SelectedItemProperty, new Binding { Path = "SeciliBirim" });

        StokAnaBirimi = new Label
        {
            Text = "",
            VerticalOptions = LayoutOptions.Center,
            WidthRequest=40
        };

        AciklamaEntry = new Microsoft.Maui.Controls.Entry
        {
            PlaceholderColor = placeholderColor,
            Placeholder = "Açıklama"
        };

        ButtonSatirEkle = new Microsoft.Maui.Controls.Button { Text = "Satır Ekle" };
        ButtonSatirEkle.SetBinding(Button.CommandProperty, new Binding("EkleSatirCommand"));


        miktarStackLayout.Children.Add(miktarLabel);
        miktarStackLayout.Children.Add(MiktarEntry);
        miktarStackLayout.Children.Add(birimKoduLabel);
        miktarStackLayout.Children.Add(BirimKoduPicker);
        miktarStackLayout.Children.Add(StokAnaBirimi);

        stokStackLayout.Children.Add(fiyatstackLayout);
        stokStackLayout.Children.Add(iskontoLayout);
        stokStackLayout.Children.Add(miktarStackLayout);
        stokStackLayout.Children.Add(AciklamaEntry);
        stokStackLayout.Children.Add(ButtonSatirEkle);

        StokButton.Content = stokStackLayout;
        detailStackLayout.Children.Add(StokButton);

        var altStackLayout = new StackLayout();

        var ScrollView = new ScrollView
        {
            Orientation = ScrollOrientation.Both
        };

        var satirlarStackLayout = new StackLayout();

        var grid = new Grid()
        {
            ColumnDefinitions =
            {
            new ColumnDefinition {Width = new GridLength(100 )},
            new ColumnDefinition {Width = new GridLength(200)  },
            new ColumnDefinition {Width = new GridLength(100)  },
            new ColumnDefinition {Width = new GridLength(100)  },
            new ColumnDefinition {Width = new GridLength(100)  },
            new ColumnDefinition {Width = new GridLength(100) },
            new ColumnDefinition {Width = new GridLength(100)  },
            new ColumnDefinition {Width = new GridLength(100)  },
            new ColumnDefinition {Width = new GridLength(100)  },
            new ColumnDefinition {Width = new GridLength(100)  },
            new ColumnDefinition {Width = new GridLength(100)  },
            new ColumnDefinition {Width = new GridLength(100)  },
            new ColumnDefinition {Width = new GridLength(100)  },
            new ColumnDefinition {Width = new GridLength(100) },
            new ColumnDefinition {Width = new GridLength(150) },
            new ColumnDefinition {Width = new GridLength(200)  },
            },



            Padding = 1,
            ColumnSpacing = 1
        };

        var StokKodulabel = new Microsoft.Maui.Controls.Label { Text = "Stok Kodu", FontAttributes = FontAttributes.Bold };
        var stokAdilabel = new Microsoft.Maui.Controls.Label { Text = "Stok Adı", FontAttributes = FontAttributes.Bold };
        var miktarStokAnaBilgilabel = new Microsoft.Maui.Controls.Label { Text = "Miktar", FontAttributes = FontAttributes.Bold };
        var birimKodulabel = new Microsoft.Maui.Controls.Label { Text = "Birim Kodu", FontAttributes = FontAttributes.Bold };

        var fiyatlabel = new Microsoft.Maui.Controls.Label { Text = "Fiyat", FontAttributes = FontAttributes.Bold };
        var kdvlabel = new Microsoft.Maui.Controls.Label { Text = "KDV Oranı", FontAttributes = FontAttributes.Bold };

        var iskonto1label = new Microsoft.Maui.Controls.Label { Text = "İskonto 1", FontAttributes = FontAttributes.Bold };
        var iskonto2label = new Microsoft.Maui.Controls.Label { Text = "İskonto 2", FontAttributes = FontAttributes.Bold };
        var iskonto3label = new Microsoft.Maui.Controls.Label { Text = "İskonto 3", FontAttributes = FontAttributes.Bold };
        var iskonto4label = new Microsoft.Maui.Controls.Label { Text = "İskonto 4", FontAttributes = FontAttributes.Bold };

        var aciklamaStokAnaBilgilabel = new Microsoft.Maui.Controls.Label { Text = "Açıklama", FontAttributes = FontAttributes.Bold };
        var kampanyalabel = new Microsoft.Maui.Controls.Label { Text = "Kampanya", FontAttributes = FontAttributes.Bold };

        var araToplamlabel = new Microsoft.Maui.Controls.Label { Text = "Ara Toplam", FontAttributes = FontAttributes.Bold };
        var kdvToplamilabel = new Microsoft.Maui.Controls.Label { Text = "Kdv Toplamı", FontAttributes = FontAttributes.Bold };
        var genelToplamlabel = new Microsoft.Maui.Controls.Label { Text = "Genel Toplam", FontAttributes = FontAttributes.Bold };
        var islemlerlabel = new Microsoft.Maui.Controls.Label { Text = "İşlemler", FontAttributes = FontAttributes.Bold };

        grid.Children.Add(StokKodulabel); Grid.SetColumn(StokKodulabel, 0);
        grid.Children.Add(stokAdilabel); Grid.SetColumn(stokAdilabel, 1);
        grid.Children.Add(miktarStokAnaBilgilabel); Grid.SetColumn(miktarStokAnaBilgilabel, 2);
        grid.Children.Add(birimKodulabel); Grid.SetColumn(birimKodulabel, 3);
        grid.Children.Add(fiyatlabel); Grid.SetColumn(fiyatlabel, 4);
        grid.Children.Add(kdvlabel); Grid.SetColumn(kdvlabel, 5);
        grid.Children.Add(iskonto1label); Grid.SetColumn(iskonto1label, 6);
        grid.Children.Add(iskonto2label); Grid.SetColumn(iskonto2label, 7);
        grid.Children.Add(iskonto3label); Grid.SetColumn(iskonto3label, 8);
        grid.Children.Add(iskonto4label); Grid.SetColumn(iskonto4label, 9);
        grid.Children.Add(aciklamaStokAnaBilgilabel); Grid.SetColumn(aciklamaStokAnaBilgilabel, 10);
        grid.Children.Add(kampanyalabel); Grid.SetColumn(kampanyalabel, 11);
        grid.Children.Add(araToplamlabel); Grid.SetColumn(araToplamlabel, 12);
        grid.Children.Add(kdvToplamilabel); Grid.SetColumn(kdvToplamilabel, 13);
        grid.Children.Add(genelToplamlabel); Grid.SetColumn(genelToplamlabel, 14);
        grid.Children.Add(islemlerlabel); Grid.SetColumn(islemlerlabel, 15);

        satirlarStackLayout.Children.Add(grid);

        var satırlarColectionView = new CollectionView();
        satırlarColectionView.SetBinding(ItemsView.ItemsSourceProperty, new Binding("EklenenSatirlar"));
        satırlarColectionView.Margin = new Thickness(0, 20);
        satırlarColectionView.ItemTemplate = new DataTemplate(() =>
        {
            var grid = new Microsoft.Maui.Controls.Grid()
            {
                ColumnDefinitions =
            {
                new ColumnDefinition {Width = new GridLength(100 )},
                new ColumnDefinition {Width = new GridLength(200)  },
                new ColumnDefinition {Width = new GridLength(100)  },
                new ColumnDefinition {Width = new GridLength(100)  },
                new ColumnDefinition {Width = new GridLength(100)  },
                new ColumnDefinition {Width = new GridLength(100) },
                 new ColumnDefinition { Width = new GridLength(100) },
                  new ColumnDefinition { Width = new GridLength(100) },
                   new ColumnDefinition { Width = new GridLength(100) },
                    new ColumnDefinition { Width = new GridLength(100) },
                    new ColumnDefinition { Width = new GridLength(100) },
                    new ColumnDefinition { Width = new GridLength(100) },
                    new ColumnDefinition { Width = new GridLength(100) },
                    new ColumnDefinition { Width = new GridLength(100) },
                     new ColumnDefinition { Width = new GridLength(150) },
                      new ColumnDefinition { Width = new GridLength(200) }
,

            },



                Padding = 1,
                ColumnSpacing = 1
            };

            var stokKoduLabel = new Microsoft.Maui.Controls.Label();
            var stokAdiLabel = new Microsoft.Maui.Controls.Label();
            var stokMiktarABilgiLabel = new Microsoft.Maui.Controls.Label();
            var birimKoduLabel = new Microsoft.Maui.Controls.Label();
            var fiyatLabel = new Microsoft.Maui.Controls.Label();
            var kdvOraniLabel = new Microsoft.Maui.Controls.Label();
            var Iskonto1Label = new Microsoft.Maui.Controls.Label();
            var Iskonto2Label = new Microsoft.Maui.Controls.Label();
            var Iskonto3Label = new Microsoft.Maui.Controls.Label();
            var Iskonto4Label = new Microsoft.Maui.Controls.Label();
            var aciklamaABilgilabel = new Microsoft.Maui.Controls.Label();
            var kampanyaLabel = new Microsoft.Maui.Controls.Label();
            var araToplamLabel = new Microsoft.Maui.Controls.Label();
            var kdvToplamLabel = new Microsoft.Maui.Controls.Label();
            var genelToplamLabel = new Microsoft.Maui.Controls.Label();

            var deleteButton = new Microsoft.Maui.Controls.Button { Text = "Sil" };
            var editButton = new Microsoft.Maui.Controls.Button { Text = "Düzenle" };

            stokKoduLabel.SetBinding(Label.TextProperty, "StokKodu");
            stokAdiLabel.SetBinding(Label.TextProperty, "StokAdi");
            stokMiktarABilgiLabel.SetBinding(Label.TextProperty, "Miktar");
            birimKoduLabel.SetBinding(Label.TextProperty, "BirimKodu");
            fiyatLabel.SetBinding(Label.TextProperty, "Fiyat");
            kdvOraniLabel.SetBinding(Label.TextProperty, "KdvOrani");
            Iskonto1Label.SetBinding(Label.TextProperty, "Iskonto1");
            Iskonto2Label.SetBinding(Label.TextProperty, "Iskonto2");
            Iskonto3Label.SetBinding(Label.TextProperty, "Iskonto3");
            Iskonto4Label.SetBinding(Label.TextProperty, "Iskonto4");
            aciklamaABilgilabel.SetBinding(Label.TextProperty, "Aciklama");
            kampanyaLabel.SetBinding(Label.TextProperty, "KosulKodu");
            araToplamLabel.SetBinding(Label.TextProperty, new Binding("AraToplam", stringFormat: "{0:N2}"));
            kdvToplamLabel.SetBinding(Label.TextProperty, new Binding("KdvToplami", stringFormat: "{0:N2}"));
            genelToplamLabel.SetBinding(Label.TextProperty, new Binding("GenelToplam", stringFormat: "{0:N2}"));
            deleteButton.SetBinding(Button.CommandParameterProperty, ".");
            deleteButton.Clicked += OnSilClicked;
            editButton.SetBinding(Button.CommandParameterProperty, ".");
            editButton.Clicked += OnDetayClicked;



            grid.Children.Add(stokKoduLabel); Grid.SetColumn(stokKoduLabel, 0);
            grid.Children.Add(stokAdiLabel); Grid.SetColumn(stokAdiLabel, 1);
            grid.Children.Add(stokMiktarABilgiLabel); Grid.SetColumn(stokMiktarABilgiLabel, 2);
            grid.Children.Add(birimKoduLabel); Grid.SetColumn(birimKoduLabel, 3);
            grid.Children.Add(fiyatLabel); Grid.SetColumn(fiyatLabel, 4);
            grid.Children.Add(kdvOraniLabel); Grid.SetColumn(kdvOraniLabel, 5);
            grid.Children.Add(Iskonto1Label); Grid.SetColumn(Iskonto1Label, 6);
            grid.Children.Add(Iskonto2Label); Grid.SetColumn(Iskonto2Label, 7);
            grid.Children.Add(Iskonto3Label); Grid.SetColumn(Iskonto3Label, 8);
            grid.Children.Add(Iskonto4Label); Grid.SetColumn(Iskonto4Label, 9);
            grid.Children.Add(aciklamaABilgilabel); Grid.SetColumn(aciklamaABilgilabel, 10);
            grid.Children.Add(kampanyaLabel); Grid.SetColumn(kampanyaLabel, 11);
            grid.Children.Add(araToplamLabel); Grid.SetColumn(araToplamLabel, 12);
            grid.Children.Add(kdvToplamLabel); Grid.SetColumn(kdvToplamLabel, 13);
            grid.Children.Add(genelToplamLabel); Grid.SetColumn(genelToplamLabel, 14);

            if (_siparisMi)
            {
                grid.Children.Add(deleteButton); Grid.SetColumn(deleteButton, 15);
            }
            else
            {
                StackLayout islemButonlari = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal, // Butonları yatay hizalar
                    Spacing = 10, // Butonlar arasındaki boşluk
                    HorizontalOptions = LayoutOptions.CenterAndExpand // Hizalamayı ortalar
                };

                deleteButton.WidthRequest = 50;
                deleteButton.BackgroundColor = Colors.Red;
                deleteButton.TextColor = Colors.White;

                editButton.BackgroundColor = Colors.Blue;
                editButton.TextColor = Colors.White;
                editButton.WidthRequest = 50;

                islemButonlari.Children.Add(deleteButton);
                islemButonlari.Children.Add(editButton);

                grid.Children.Add(islemButonlari); Grid.SetColumn(islemButonlari, 15);
            }




            return grid;
        });

        satirlarStackLayout.Children.Add(satırlarColectionView);

        ScrollView.Content = satirlarStackLayout;

        altStackLayout.Children.Add(ScrollView);

        // Kampanyalar Bölümü
        KampanyalarFrame = new Microsoft.Maui.Controls.Frame
        {
            BackgroundColor = lightGrayBackground,
            Padding = new Thickness(10),
            CornerRadius = 10,
            BorderColor = primaryBorderColor
        };


        var kampanyalarLabel = new Microsoft.Maui.Controls.Label
        {
            Text = "Aktif Kampanyalar",
            FontSize = 20,
            FontAttributes = FontAttributes.Bold,
            HorizontalOptions = LayoutOptions.Start
        };

        KampanyaCollectionView = new CollectionView
        {
            SelectionMode = Microsoft.Maui.Controls.SelectionMode.Single
        };
        KampanyaCollectionView.ItemTemplate = CreateKampanyaTemplate();

        KampanyalarFrame.Content = new Microsoft.Maui.Controls.StackLayout
        {
            Children = { kampanyalarLabel, KampanyaCollectionView }
        };

        altStackLayout.Children.Add(KampanyalarFrame);
        //Kampanya Sonu

        detailStackLayout.Children.Add(altStackLayout);

        var detailScrollView = new ScrollView { Content = detailStackLayout };
        irsaliyeDetailPage.Content = detailScrollView;

        Children.Add(irsaliyeDetailPage);

        // Toplamlar Sekmesi
        var irsaliyeFooter = new ContentPage { Title = "Toplamlar" };

        var stackLayoutAlt = new StackLayout
        {
            Padding = 10,
            Spacing = 10
        };
        var toplamlarLayout = new Grid
        {
            Padding = 10,
            ColumnSpacing = 10,
            RowSpacing = 5,
            ColumnDefinitions =
        {
            new ColumnDefinition { Width = GridLength.Auto },
            new ColumnDefinition { Width = GridLength.Star }
        },
            RowDefinitions =
        {
         new RowDefinition { Height = GridLength.Auto },
        new RowDefinition { Height = GridLength.Auto },
        new RowDefinition { Height = GridLength.Auto },
        new RowDefinition { Height = GridLength.Auto },
        new RowDefinition { Height = GridLength.Auto }
        }
        };

        // Etiketler ve bağlı değer alanları
        var araToplamLabelfooter = new Microsoft.Maui.Controls.Label { Text = "Ara Toplam:", FontAttributes = FontAttributes.Bold, TextColor = Colors.Blue };
        Grid.SetRow(araToplamLabelfooter, 0); Grid.SetColumn(araToplamLabelfooter, 0);
        var araToplamValueLabel = new Microsoft.Maui.Controls.Label { FontAttributes = FontAttributes.Bold, TextColor = Colors.Blue };
        Grid.SetRow(araToplamValueLabel, 0); Grid.SetColumn(araToplamValueLabel, 1);
        araToplamValueLabel.SetBinding(Label.TextProperty, new Binding("IskontosuzAraToplam", stringFormat: "{0:N2}"));
        araToplamValueLabel.SetValue(Label.HorizontalTextAlignmentProperty, TextAlignment.End);

        var iskontoToplamiLabel = new Microsoft.Maui.Controls.Label { Text = "İskonto Toplamı:", FontAttributes = FontAttributes.Bold, TextColor = Colors.DodgerBlue };
        Grid.SetRow(iskontoToplamiLabel, 1); Grid.SetColumn(iskontoToplamiLabel, 0);
        var iskontoToplamiValueLabel = new Microsoft.Maui.Controls.Label { FontAttributes = FontAttributes.Bold, TextColor = Colors.DodgerBlue };
        Grid.SetRow(iskontoToplamiValueLabel, 1); Grid.SetColumn(iskontoToplamiValueLabel, 1);
        iskontoToplamiValueLabel.SetBinding(Label.TextProperty, new Binding("IskontoToplami", stringFormat: "{0:N2}"));
        iskontoToplamiValueLabel.SetValue(Label.HorizontalTextAlignmentProperty, TextAlignment.End);

        var araToplamIskontolulabel = new Microsoft.Maui.Controls.Label { Text = "Ara Toplam (İskontolu):", FontAttributes = FontAttributes.Bold, TextColor = Colors.Blue };
        Grid.SetRow(araToplamIskontolulabel, 2); Grid.SetColumn(araToplamIskontolulabel, 0);
        var araToplamIskontoluValueLabel = new Microsoft.Maui.Controls.Label { FontAttributes = FontAttributes.Bold, TextColor = Colors.Blue };
        Grid.SetRow(araToplamIskontoluValueLabel, 2); Grid.SetColumn(araToplamIskontoluValueLabel, 1);
        araToplamIskontoluValueLabel.SetBinding(Label.TextProperty, new Binding("AraToplam", stringFormat: "{0:N2}"));
        araToplamIskontoluValueLabel.SetValue(Label.HorizontalTextAlignmentProperty, TextAlignment.End);

        var kdvToplamiFooterLabel = new Microsoft.Maui.Controls.Label { Text = "KDV Toplamı:", FontAttributes = FontAttributes.Bold, TextColor = Colors.Orange };
        Grid.SetRow(kdvToplamiFooterLabel, 3); Grid.SetColumn(kdvToplamiFooterLabel, 0);
        var kdvToplamiValueLabel = new Microsoft.Maui.Controls.Label { FontAttributes = FontAttributes.Bold, TextColor = Colors.Orange };
        Grid.SetRow(kdvToplamiValueLabel, 3); Grid.SetColumn(kdvToplamiValueLabel, 1);
        kdvToplamiValueLabel.SetBinding(Microsoft.Maui.Controls.Label.TextProperty, new Binding("KDVToplami", stringFormat: "{0:N2}"));
        kdvToplamiValueLabel.SetValue(Label.HorizontalTextAlignmentProperty, TextAlignment.End);

        var genelToplamFooterLabel = new Microsoft.Maui.Controls.Label { Text = "Genel Toplam:", FontAttributes = FontAttributes.Bold, TextColor = Colors.Green };
        Grid.SetRow(genelToplamFooterLabel, 4); Grid.SetColumn(genelToplamFooterLabel, 0);
        var genelToplamValueLabel = new Microsoft.Maui.Controls.Label { FontAttributes = FontAttributes.Bold, TextColor = Colors.Green };
        Grid.SetRow(genelToplamValueLabel, 4); Grid.SetColumn(genelToplamValueLabel, 1);
        genelToplamValueLabel.SetBinding(Label.TextProperty, new Binding("GenelToplam", stringFormat: "{0:N2}"));
        genelToplamValueLabel.SetValue(Label.HorizontalTextAlignmentProperty, TextAlignment.End);

        toplamlarLayout.Children.Add(araToplamLabelfooter);
        toplamlarLayout.Children.Add(araToplamValueLabel);

        toplamlarLayout.Children.Add(iskontoToplamiLabel);
        toplamlarLayout.Children.Add(iskontoToplamiValueLabel);

        toplamlarLayout.Children.Add(araToplamIskontolulabel);
        toplamlarLayout.Children.Add(araToplamIskontoluValueLabel);

        toplamlarLayout.Children.Add(kdvToplamiFooterLabel);
        toplamlarLayout.Children.Add(kdvToplamiValueLabel);

        toplamlarLayout.Children.Add(genelToplamFooterLabel);
        toplamlarLayout.Children.Add(genelToplamValueLabel);

        stackLayoutAlt.Children.Add(toplamlarLayout);

        ButtonKaydet = new Microsoft.Maui.Controls.Button { Text = "Kaydet" };
        ButtonKaydet.Clicked += OnKaydetButtonClicked;
        stackLayoutAlt.Children.Add(ButtonKaydet);

        ButtonYazdir = new Button { Text = "Yazdır" };
        ButtonYazdir.Clicked += OnYazdirButtonClicked;
        stackLayoutAlt.Children.Add(ButtonYazdir);

        ButtonTahsilatAl = new Button { Text = "Tahsilat Al" };
        ButtonTahsilatAl.Clicked += OnTahsilatAlButtonClicked;
        stackLayoutAlt.Children.Add(ButtonTahsilatAl);

        ButtonEvrakSil = new Button { Text = "Evrak Sil" };
        ButtonEvrakSil.Clicked += OnEvrakSilButtonClicked;
        stackLayoutAlt.Children.Add(ButtonEvrakSil);

        var scrollViewFooter = new ScrollView { Content = stackLayoutAlt };
        irsaliyeFooter.Content = scrollViewFooter;
        Children.Add(irsaliyeFooter);
    }

}
