/*
 * Declares the transfer page's control fields and the factory for the rows of its line list.
 * SatirTemplateLoader.LoadDataTemplate builds one row per item: a Grid of 12 fixed-width columns
 * holding 11 labels bound to the row item's properties, then a Detay/Sil button pair in the last
 * column. Because every binding is relative, the list's item becomes the row's BindingContext and
 * all labels and buttons read from it. The loader's root must point at the page before the first
 * row is built, since the button handlers are taken from it.
 */
using Microsoft.Maui.Controls.Internals;

namespace MideTra.Pages;

// Control fields and the row-template loader that DepoTransferPage.Layout.cs (generator-style
// InitializeComponent standing in for the missing DepoTransferPage.xaml) assigns and calls.
public partial class DepoTransferPage
{
    private Label IptalLabel, AktarildiLabel, YazdirildiLabel, MusteriKoduLabel, UnvanLabel;
    private Entry EvrakSeriEntry, EvrakSiraEntry;
    private DatePicker EvrakTarihiPicker, TeslimTarihiPicker;
    private Picker DepoPicker, HedefDepoPicker, DovizTipiPicker, BirimKoduPicker;
    private Button ButtonStokSec, ButtonSatirEkle, ButtonKaydet, ButtonYazdir, ButtonEvrakSil;
    private SearchBar StokAramaBar;
    private ImageButton ImageKameraAc;
    private Image StokImage;
    private Label StokKoduLabel, StokAdiLabel, StokAciklamaLabel, StokAnaBirimi;
    /// <summary>
    /// FiyatLabel, despite its name, is an Entry like KdvEntry and MiktarEntry, so its text can be
    /// typed in rather than only shown.
    /// </summary>
    private Entry FiyatLabel, KdvEntry, MiktarEntry, AciklamaEntry;

    /// <summary>
    /// Builds one row of the "Satırlar" list: the 12 columns under the header grid of
    /// InitializeComponent (same widths), with Detay/Sil buttons that hand the row's
    /// DepoTransferDetayModel to OnDetayClicked/OnSilClicked.
    /// </summary>
    private sealed class SatirTemplateLoader
    {
        // Name scopes of the enclosing elements, handed over by InitializeComponent.
        internal INameScope
            _scope0, _scope1, _scope2, _scope3, _scope4, _scope5, _scope6, _scope7, _scope8, _scope9, _scope10, _scope11, _scope12, _scope13,
            _scope14, _scope15, _scope16, _scope17, _scope18, _scope19, _scope20, _scope21, _scope22, _scope23, _scope24, _scope25, _scope26,
            _scope27, _scope28, _scope29, _scope30, _scope31, _scope32, _scope33, _scope34, _scope35, _scope36, _scope37, _scope38, _scope39,
            _scope40, _scope41, _scope42, _scope43, _scope44, _scope45, _scope46, _scope47, _scope48, _scope49, _scope50, _scope51, _scope52,
            _scope53, _scope54, _scope55, _scope56, _scope57, _scope58, _scope59, _scope60, _scope61, _scope62, _scope63, _scope64, _scope65,
            _scope66, _scope67, _scope68, _scope69, _scope70, _scope71, _scope72, _scope73, _scope74, _scope75, _scope76, _scope77, _scope78,
            _scope79, _scope80, _scope81, _scope82, _scope83, _scope84, _scope85, _scope86, _scope87, _scope88, _scope89, _scope90, _scope91,
            _scope92, _scope93, _scope94, _scope95, _scope96, _scope97, _scope98, _scope99, _scope100, _scope101, _scope102, _scope103, _scope104,
            _scope105, _scope106, _scope107, _scope108, _scope109, _scope110, _scope111, _scope112, _scope113, _scope114, _scope115, _scope116,
            _scope117, _scope118, _scope119, _scope120, _scope121, _scope122, _scope123, _scope124, _scope125, _scope126, _scope127, _scope128,
            _scope129, _scope130, _scope131, _scope132, _scope133, _scope134, _scope135, _scope136, _scope137, _scope138, _scope139, _scope140,
            _scope141, _scope142, _scope143, _scope144, _scope145, _scope146, _scope147, _scope148, _scope149, _scope150, _scope151, _scope152,
            _scope153, _scope154, _scope155, _scope156, _scope157, _scope158, _scope159, _scope160, _scope161, _scope162, _scope163, _scope164,
            _scope165, _scope166, _scope167, _scope168, _scope169, _scope170, _scope171, _scope172, _scope173, _scope174, _scope175, _scope176,
            _scope177, _scope178, _scope179, _scope180, _scope181, _scope182, _scope183, _scope184, _scope185, _scope186, _scope187, _scope188,
            _scope189, _scope190, _scope191, _scope192, _scope193, _scope194, _scope195, _scope196, _scope197, _scope198, _scope199, _scope200,
            _scope201, _scope202, _scope203, _scope204, _scope205, _scope206, _scope207, _scope208, _scope209, _scope210, _scope211, _scope212,
            _scope213, _scope214, _scope215, _scope216, _scope217, _scope218, _scope219, _scope220, _scope221, _scope222, _scope223, _scope224,
            _scope225, _scope226, _scope227, _scope228, _scope229, _scope230, _scope231, _scope232, _scope233, _scope234, _scope235, _scope236,
            _scope237, _scope238, _scope239, _scope240, _scope241, _scope242, _scope243, _scope244, _scope245, _scope246, _scope247, _scope248,
            _scope249, _scope250, _scope251, _scope252, _scope253, _scope254, _scope255, _scope256, _scope257, _scope258, _scope259, _scope260,
            _scope261, _scope262, _scope263, _scope264, _scope265, _scope266, _scope267, _scope268, _scope269, _scope270, _scope271, _scope272,
            _scope273, _scope274, _scope275, _scope276, _scope277, _scope278, _scope279, _scope280, _scope281, _scope282, _scope283, _scope284,
            _scope285, _scope286, _scope287, _scope288, _scope289, _scope290, _scope291, _scope292, _scope293, _scope294, _scope295, _scope296,
            _scope297, _scope298, _scope299, _scope300, _scope301, _scope302, _scope303, _scope304, _scope305, _scope306, _scope307, _scope308,
            _scope309, _scope310, _scope311, _scope312, _scope313, _scope314, _scope315, _scope316, _scope317, _scope318, _scope319, _scope320,
            _scope321, _scope322, _scope323, _scope324, _scope325, _scope326, _scope327, _scope328, _scope329, _scope330, _scope331, _scope332,
            _scope333, _scope334, _scope335, _scope336, _scope337, _scope338, _scope339, _scope340, _scope341, _scope342, _scope343, _scope344,
            _scope345, _scope346, _scope347, _scope348, _scope349, _scope350, _scope351, _scope352, _scope353, _scope354, _scope355, _scope356,
            _scope357, _scope358, _scope359, _scope360, _scope361, _scope362, _scope363, _scope364, _scope365, _scope366, _scope367, _scope368,
            _scope369, _scope370, _scope371, _scope372, _scope373, _scope374, _scope375, _scope376, _scope377, _scope378, _scope379, _scope380,
            _scope381, _scope382, _scope383, _scope384, _scope385, _scope386, _scope387, _scope388, _scope389, _scope390, _scope391, _scope392,
            _scope393, _scope394, _scope395, _scope396, _scope397, _scope398, _scope399, _scope400, _scope401, _scope402, _scope403, _scope404,
            _scope405, _scope406, _scope407, _scope408, _scope409, _scope410, _scope411, _scope412, _scope413, _scope414, _scope415, _scope416,
            _scope417, _scope418, _scope419, _scope420, _scope421, _scope422, _scope423;
        internal object[] parentValues;
        /// <summary>
        /// Page whose OnDetayClicked and OnSilClicked are wired to every row's buttons;
        /// LoadDataTemplate dereferences it, so it has to be set before the first row is created.
        /// </summary>
        internal DepoTransferPage root;

        /// <summary>
        /// One width per column in device-independent units: indices 0 to 10 hold the 11 cells of
        /// hucreler, and index 11 (200) holds the buttons. The total is 100 + 200 + 8×100 + 150 +
        /// 200 = 1350, the same widths as the header grid, so adding a cell means adding a width
        /// here and in the header.
        /// </summary>
        private static readonly double[] KolonGenislikleri = { 100, 200, 100, 100, 100, 100, 100, 100, 100, 100, 150, 200 };

        internal object LoadDataTemplate()
        {
            var satirGrid = new Grid { Padding = new Thickness(1), ColumnSpacing = 1 };
            // A fresh NameScope for each row keeps names inside one row from clashing with those
            // of other rows or of the page.
            NameScope.SetNameScope(satirGrid, new NameScope());
            // Fixed widths, rather than star or auto, keep every row's columns lined up with the
            // others whatever the text length.
            foreach (var genislik in KolonGenislikleri)
                satirGrid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(genislik)));

            (string yol, string bicim)[] hucreler =
            {
                ("StokKodu", null), ("StokAdi", null), ("Miktar", "{0:N2}"), ("BirimKodu", null), ("Fiyat", "{0:N2}"), ("KdvOrani", null),
                ("Aciklama", null), ("KampanyaKodu", null), ("AraToplam", "{0:N2}"), ("KdvToplami", "{0:N2}"), ("GenelToplam", "{0:N2}")
            };
            // Cell i goes to column i, so the order of hucreler is the order on screen, from
            // StokKodu in column 0 to GenelToplam in column 10.
            for (int i = 0; i < hucreler.Length; i++)
            {
                var label = new Label();
                // The path is resolved against the row item. A null format shows the value's plain
                // text, while {0:N2} gives two decimals with the current culture's grouping: for
                // example, 1234.5 shows as 1,234.50 under en-US and as 1.234,50 under tr-TR.
                label.SetBinding(Label.TextProperty, new Binding(hucreler[i].yol, stringFormat: hucreler[i].bicim));
                Grid.SetColumn(label, i);
                satirGrid.Children.Add(label);
            }

            var btnDetay = new Button { Text = "Detay", WidthRequest = 80, HeightRequest = 40 };
            // Binding to "." puts the row item itself into CommandParameter. This is the only link
            // from the shared click handler back to the line that was tapped.
            btnDetay.SetBinding(Button.CommandParameterProperty, new Binding("."));
            btnDetay.Clicked += root.OnDetayClicked;
            var btnSil = new Button { Text = "Sil", WidthRequest = 80, HeightRequest = 40 };
            btnSil.SetBinding(Button.CommandParameterProperty, new Binding("."));
            btnSil.Clicked += root.OnSilClicked;

            // Two 80-wide buttons plus 5 spacing need 165 units, which fits in the 200-unit last
            // column.
            var butonStack = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 5, Children = { btnDetay, btnSil } };
            // hucreler.Length is 11, the column right after the last cell, so the buttons always
            // follow the cells even if the list grows, provided KolonGenislikleri grows with it.
            Grid.SetColumn(butonStack, hucreler.Length);
            satirGrid.Children.Add(butonStack);
            return satirGrid;
        }
    }
}
