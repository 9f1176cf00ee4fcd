// Layout of MusteriDetayPage (moved as is from MusteriDetayPage.xaml.cs, whose other part is another product's page).
using Microsoft.Maui.Controls.Maps;
using Microsoft.Maui.Maps;
using Map = Microsoft.Maui.Controls.Maps.Map;

namespace MideTra.Pages
{
    public partial class MusteriDetayPage : ContentPage
    {
        Map MusteriMap;

        Label MusteriKoduLabel, UnvanLabel, AdresLabel, IlIlceLabel, BakiyeLabel, MesafeLabel, EArsivEFaturaLabel;
        CollectionView HatirlatmaCollectionView;
        /// <summary>
        /// MusteriDetayMenu and OtherActionsMenu are created with IsVisible set to false, so the
        /// detail frame and the action list start collapsed.
        /// </summary>
        Frame MusteriDetayMenu;
        Label AciklamaLabel, PlasiyerKoduLabel, VergiDairesiLabel, VergiNumarasiLabel, TcKimlikNoLabel, PostaKoduLabel,
            IskontoKoduLabel, SektorKoduLabel, RiskSiniriLabel, TeminatiLabel, IskontoOraniLabel, IskontoOrani2Label,
            IskontoOrani3Label, OrtalamaVadeLabel, VadeOraniLabel, OzelKoduLabel, EmailLabel, WebLabel, GsmLabel,
            ResmiLabel, EFaturaLabel, EFaturaTipiLabel, AnaCariLabel, AnaCariKoduLabel, AcilisSaatiLabel,
            KapanisSaatiLabel, TeslimSaatiLabel, DemirbasLabel, DovizTuruLabel, CalismaDovizTipiLabel,
            CalismaDovizTipiAdiLabel, AktifLabel, SatisDursunLabel, Banka1Label, Banka1IBANLabel, Banka2Label,
            Banka12BANLabel, Banka3Label, Banka3IBANLabel;
        Label AracPlaLabel;
        Entry AracKMEntry;
        StackLayout OtherActionsMenu;
        Button TahsilatAlButton, MasrafIsleButton, TeklifVerButton, AlisSiparisiButton, SatisSiparisiButton,
            AlisFaturasiButton, SatisFaturasiButton, AlisIrsaliyesiButton, SatisIrsaliyesiButton,
            AlisIadeFaturasiButton, SatisIadeFaturasiButton, AlisIadeIrsaliyesiButton, SatisIadeIrsaliyesiButton;

        /// <summary>
        /// Builds the whole page in code. The local helpers give every header/value pair a
        /// two-column grid, with the header 150 wide or 75 for the bank rows, and give every menu
        /// button the same margin and click wiring. Value labels are assigned to their fields
        /// inside the initializers, so that other methods can fill them later.
        /// </summary>
        private void InitializeComponent()
        {
            Title = "Müşteri Detay";

            Label BaslikEtiketi(string text) => new Label
            {
                Text = text,
                FontSize = 14,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Start
            };

            Label DegerEtiketi(bool kalin = false) => new Label
            {
                FontSize = 14,
                FontAttributes = kalin ? FontAttributes.Bold : FontAttributes.None,
                HorizontalOptions = LayoutOptions.Start
            };

            Grid BilgiSatiri(Label baslik, Label deger, double baslikGenisligi = 150)
            {
                var grid = new Grid
                {
                    ColumnDefinitions = { new ColumnDefinition(new GridLength(baslikGenisligi)), new ColumnDefinition(GridLength.Auto) },
                    Padding = new Thickness(1),
                    ColumnSpacing = 1
                };
                Grid.SetColumn(baslik, 0);
                Grid.SetColumn(deger, 1);
                grid.Children.Add(baslik);
                grid.Children.Add(deger);
                return grid;
            }

            Button MenuButonu(string text, EventHandler clicked)
            {
                var button = new Button { Text = text, VerticalOptions = LayoutOptions.Start, Margin = new Thickness(0, 5) };
                button.Clicked += clicked;
                return button;
            }

            Button IslemButonu(string text, string glyph, EventHandler clicked)
            {
                var button = new Button
                {
                    Text = text,
                    Margin = new Thickness(0, 5),
                    ImageSource = new FontImageSource { Glyph = glyph, FontFamily = "FontAwesome", Size = 20 }
                };
                button.Clicked += clicked;
                return button;
            }

            MusteriKoduLabel = new Label { FontSize = 20, FontAttributes = FontAttributes.Bold, HorizontalOptions = LayoutOptions.Start };
            UnvanLabel = new Label { FontSize = 18, FontAttributes = FontAttributes.Bold, HorizontalOptions = LayoutOptions.Start };
            AdresLabel = new Label { FontSize = 18, HorizontalOptions = LayoutOptions.Start };
            IlIlceLabel = new Label { FontSize = 18, HorizontalOptions = LayoutOptions.Start };
            BakiyeLabel = new Label { FontSize = 18, FontAttributes = FontAttributes.Bold, HorizontalOptions = LayoutOptions.Start, Text = "Bakiye: " };
            MesafeLabel = new Label { FontSize = 18, FontAttributes = FontAttributes.Bold, HorizontalOptions = LayoutOptions.Start, Text = "Mesafe: " };
            EArsivEFaturaLabel = new Label { FontSize = 18, FontAttributes = FontAttributes.Bold, HorizontalOptions = LayoutOptions.Start, Text = "E-Belge Durumu: " };

            var ozetFrame = new Frame
            {
                BorderColor = Colors.DodgerBlue,
                CornerRadius = 5,
                Padding = new Thickness(10),
                Margin = new Thickness(5),
                Content = new StackLayout
                {
                    VerticalOptions = LayoutOptions.Start,
                    Padding = new Thickness(0, 0, 0, 20),
                    Children = { MusteriKoduLabel, UnvanLabel, AdresLabel, IlIlceLabel, BakiyeLabel, MesafeLabel, EArsivEFaturaLabel }
                }
            };

            var yeniHatirlatmaButton = new Button
            {
                Text = "Yeni Hatırlatma Ekle",
                BackgroundColor = Colors.Purple,
                TextColor = Colors.White,
                Margin = new Thickness(0, 10, 0, 10)
            };
            yeniHatirlatmaButton.Clicked += OnNewHatirlatmaClicked;

            HatirlatmaCollectionView = new CollectionView();
            HatirlatmaCollectionView.SetBinding(ItemsView.ItemsSourceProperty, "Hatirlatmalar");
            HatirlatmaCollectionView.SelectionMode = SelectionMode.Single;
            HatirlatmaCollectionView.SelectionChanged += OnEditHatirlatmaClicked;
            HatirlatmaCollectionView.ItemTemplate = new DataTemplate(LoadDataTemplate);

            var hatirlatmaStack = new StackLayout
            {
                Padding = new Thickness(10),
                Children = { yeniHatirlatmaButton, HatirlatmaCollectionView }
            };

            var musteriDetayStack = new StackLayout
            {
                Children = { MenuButonu("Müşteri Detay", OnMusteriDetayButtonClicked) }
            };

            var aciklamaBaslik = BaslikEtiketi("Açıklama :");
            aciklamaBaslik.TextColor = Colors.Red;
            AciklamaLabel = new Label
            {
                FontSize = 14,
                FontAttributes = FontAttributes.Bold,
                TextColor = Colors.Red,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                LineBreakMode = LineBreakMode.WordWrap,
                WidthRequest = 200
            };

            MusteriDetayMenu = new Frame
            {
                BorderColor = Colors.DodgerBlue,
                CornerRadius = 5,
                Padding = new Thickness(10),
                Margin = new Thickness(5),
                IsVisible = false,
                Content = new StackLayout
                {
                    VerticalOptions = LayoutOptions.Start,
                    Padding = new Thickness(0, 0, 0, 20),
                    Children =
                    {
                        BilgiSatiri(aciklamaBaslik, AciklamaLabel),
                        BilgiSatiri(BaslikEtiketi("Ana Temsilci Kodu :"), PlasiyerKoduLabel = DegerEtiketi(true)),
                        BilgiSatiri(BaslikEtiketi("Vergi Dairesi :"), VergiDairesiLabel = DegerEtiketi()),
                        BilgiSatiri(BaslikEtiketi("Vergi Numarası :"), VergiNumarasiLabel = DegerEtiketi()),
                        BilgiSatiri(BaslikEtiketi("TCKN :"), TcKimlikNoLabel = DegerEtiketi()),
                        BilgiSatiri(BaslikEtiketi("Posta Kodu :"), PostaKoduLabel = DegerEtiketi()),
                        BilgiSatiri(BaslikEtiketi("İskonto Kodu :"), IskontoKoduLabel = DegerEtiketi()),
                        BilgiSatiri(BaslikEtiketi("Sektör Kodu :"), SektorKoduLabel = DegerEtiketi()),
                        BilgiSatiri(BaslikEtiketi("Riski :"), RiskSiniriLabel = DegerEtiketi()),
                        BilgiSatiri(BaslikEtiketi("Teminatı :"), TeminatiLabel = DegerEtiketi()),
                        BilgiSatiri(BaslikEtiketi("İskonto 1 :"), IskontoOraniLabel = DegerEtiketi()),
                        BilgiSatiri(BaslikEtiketi("İskonto 2 :"), IskontoOrani2Label = DegerEtiketi()),
                        BilgiSatiri(BaslikEtiketi("İskonto 3 :"), IskontoOrani3Label = DegerEtiketi()),
                        BilgiSatiri(BaslikEtiketi("Ortalama Vade :"), OrtalamaVadeLabel = DegerEtiketi()),
                        BilgiSatiri(BaslikEtiketi("Vade :"), VadeOraniLabel = DegerEtiketi()),
                        BilgiSatiri(BaslikEtiketi("Özel Kodu"), OzelKoduLabel = DegerEtiketi()),
                        BilgiSatiri(BaslikEtiketi("E-Posta :"), EmailLabel = DegerEtiketi()),
                        BilgiSatiri(BaslikEtiketi("Web :"), WebLabel = DegerEtiketi()),
                        BilgiSatiri(BaslikEtiketi("GSM :"), GsmLabel = DegerEtiketi()),
                        BilgiSatiri(BaslikEtiketi("Resmi :"), ResmiLabel = DegerEtiketi()),
                        BilgiSatiri(BaslikEtiketi("E Fatura :"), EFaturaLabel = DegerEtiketi()),
                        BilgiSatiri(BaslikEtiketi("E Fatura Tipi :"), EFaturaTipiLabel = DegerEtiketi()),
                        BilgiSatiri(BaslikEtiketi("Ana Cari mi ? :"), AnaCariLabel = DegerEtiketi()),
                        BilgiSatiri(BaslikEtiketi("Ana Cari Kodu :"), AnaCariKoduLabel = DegerEtiketi()),
                        BilgiSatiri(BaslikEtiketi("Açılış Saati :"), AcilisSaatiLabel = DegerEtiketi()),
                        BilgiSatiri(BaslikEtiketi("Kapanış Saati :"), KapanisSaatiLabel = DegerEtiketi()),
                        BilgiSatiri(BaslikEtiketi("Teslim Saati :"), TeslimSaatiLabel = DegerEtiketi()),
                        BilgiSatiri(BaslikEtiketi("Demirbaşlar :"), DemirbasLabel = DegerEtiketi()),
                        BilgiSatiri(BaslikEtiketi("Döviz Türü : "), DovizTuruLabel = DegerEtiketi()),
                        BilgiSatiri(BaslikEtiketi("Çalışma Döviz Tİpi :"), CalismaDovizTipiLabel = DegerEtiketi()),
                        BilgiSatiri(BaslikEtiketi("Döviz Çalışma Şekli :"), CalismaDovizTipiAdiLabel = DegerEtiketi()),
                        BilgiSatiri(BaslikEtiketi("Aktif :"), AktifLabel = DegerEtiketi()),
                        BilgiSatiri(BaslikEtiketi("Satış Durusun :"), SatisDursunLabel = DegerEtiketi()),
                        BilgiSatiri(BaslikEtiketi("Banka :"), Banka1Label = DegerEtiketi(), 75),
                        BilgiSatiri(BaslikEtiketi("IBAN :"), Banka1IBANLabel = DegerEtiketi(), 75),
                        BilgiSatiri(BaslikEtiketi("Banka :"), Banka2Label = DegerEtiketi(), 75),
                        BilgiSatiri(BaslikEtiketi("IBAN :"), Banka12BANLabel = DegerEtiketi(), 75),
                        BilgiSatiri(BaslikEtiketi("Banka :"), Banka3Label = DegerEtiketi(), 75),
                        BilgiSatiri(BaslikEtiketi("IBAN :"), Banka3IBANLabel = DegerEtiketi(), 75)
                    }
                }
            };

            MusteriMap = new Map
            {
                HeightRequest = 300,
                MapType = MapType.Street,
                IsTrafficEnabled = true,
                IsShowingUser = true,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 10)
            };

            AracPlaLabel = new Label
            {
                FontSize = 18,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Start,
                Text = "Araç Plaka: "
            };
            AracKMEntry = new Entry
            {
                Keyboard = Keyboard.Numeric,
                VerticalOptions = LayoutOptions.Start,
                PlaceholderColor = Color.FromArgb("#757575"),
                Placeholder = "Araç KM si giriniz."
            };

            var aracFrame = new Frame
            {
                Padding = new Thickness(10),
                CornerRadius = 10,
                BorderColor = Colors.Orange,
                Content = new StackLayout
                {
                    Spacing = 10,
                    Children = { AracPlaLabel, AracKMEntry }
                }
            };

            var cariHesapEkstresiButton = MenuButonu("Cari Hesap Ekstresi", OnCariHesapEkstresiClicked);
            cariHesapEkstresiButton.BackgroundColor = Colors.Purple;
            cariHesapEkstresiButton.TextColor = Colors.White;

            OtherActionsMenu = new StackLayout
            {
                IsVisible = false,
                Children =
                {
                    MenuButonu("Koordinat Kaydet", OnKoordinatKaydetClicked),
                    MenuButonu("Ziyaret Başlat", OnZiyaretKaydetClicked),
                    MenuButonu("Ziyaret Bitir", OnZiyaretBitirKaydetClicked),
                    cariHesapEkstresiButton,
                    (TahsilatAlButton = IslemButonu("Tahsilat Al", "\uF0D6", OnTahsilatAlClicked)),
                    (MasrafIsleButton = IslemButonu("Masraf İşle", "\uF02C", OnMasrafIsleClicked)),
                    (TeklifVerButton = IslemButonu("Teklif Ver", "\uF15B", OnTeklifVerClicked)),
                    (AlisSiparisiButton = IslemButonu("Alış Siparişi", "\uF063", OnAlisSiparisiClicked)),
                    (SatisSiparisiButton = IslemButonu("Satış Siparişi", "\uF062", OnSatisSiparisiClicked)),
                    (AlisFaturasiButton = IslemButonu("Alış Faturası", "\uF063", OnAlisFaturasiClicked)),
                    (SatisFaturasiButton = IslemButonu("Satış Faturası", "\uF062", OnSatisFaturasiClicked)),
                    (AlisIrsaliyesiButton = IslemButonu("Alış İrsaliyesi", "\uF063", OnAlisIrsaliyesiClicked)),
                    (SatisIrsaliyesiButton = IslemButonu("Satış İrsaliyesi", "\uF062", OnSatisIrsaliyesiClicked)),
                    (AlisIadeFaturasiButton = IslemButonu("Alış İade Faturası", "\uF063", OnAlisIadeFaturasiClicked)),
                    (SatisIadeFaturasiButton = IslemButonu("Satış İade Faturası", "\uF062", OnSatisIadeFaturasiClicked)),
                    (AlisIadeIrsaliyesiButton = IslemButonu("Alış İade İrsaliyesi", "\uF063", OnAlisIadeIrsaliyesiClicked)),
                    (SatisIadeIrsaliyesiButton = IslemButonu("Satış İade İrsaliyesi", "\uF062", OnSatisIadeIrsaliyesiClicked)),
                    IslemButonu("Yeni Stok Kartı", "\uF067", OnYeniStokKartiClicked),
                    IslemButonu("Ziyaret Kaydı Gir", "\uF062", OnZiyaretKaydiGirClicked)
                }
            };

            var islemlerStack = new StackLayout
            {
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(0, 10),
                Children = { MenuButonu("Diğer İşlemler", OnMenuButtonClicked), OtherActionsMenu }
            };

            Content = new ScrollView
            {
                Content = new StackLayout
                {
                    Padding = new Thickness(10),
                    Children = { ozetFrame, hatirlatmaStack, musteriDetayStack, MusteriDetayMenu, MusteriMap, aracFrame, islemlerStack }
                }
            };
        }
    }
}
