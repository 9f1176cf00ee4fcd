/*
 * Opens one of eleven chart report pages chosen from a picker. The page keeps four strings given
 * at construction, and when the report button is tapped it maps the picker's selected text to a
 * page type. It builds that page with the same four values and pushes it onto the navigation
 * stack. If nothing is selected, or the text matches no case, it shows an alert and stays put.
 */
namespace MideTra.Pages.GrafikRaporlar
{
    public partial class GrafikRaporlarPage : ContentPage
    {
        /// <summary>
        /// These four fields are set only in the constructor and are passed unchanged, in the same
        /// order, to every report page built below.
        /// </summary>
        private string _lisansNumarasi;
        private string _gpsTakipKodu;
        private string _kullaniciAdi;
        private string _sirketAdi;

        public GrafikRaporlarPage(string lisansNumarasi, string gpsTakipKodu, string kullaniciAdi, string sirketAdi)
        {
            // This must run before the fields matter, because it creates the XAML controls such as
            // RaporPicker that the click handler reads.
            InitializeComponent();
            _lisansNumarasi = lisansNumarasi;
            _gpsTakipKodu = gpsTakipKodu;
            _kullaniciAdi = kullaniciAdi;
            _sirketAdi = sirketAdi;
        }

        private async void OnRaporlaButtonClicked(object sender, EventArgs e)
        {
            // The as-cast gives null both when nothing is selected and when the selected item is
            // not a string, so both cases get the same alert.
            string secilenRapor = RaporPicker.SelectedItem as string;

            if (secilenRapor == null)
            {
                await DisplayAlert("Hata", "Lütfen bir rapor seçiniz.", "Tamam");
                return;
            }

            Page secilenSayfa = null;

            // Cases match exact, case-sensitive text including Turkish letters, so "Satış" opens
            // GrafikSatisPage but "Satis" falls to default.
            switch (secilenRapor)
            {
                case "Tahsilat":
                    secilenSayfa = new GrafikTahsilatPage(_lisansNumarasi, _gpsTakipKodu, _kullaniciAdi, _sirketAdi);
                    break;
                case "Masraf":
                    secilenSayfa = new GrafikMasrafPage(_lisansNumarasi, _gpsTakipKodu, _kullaniciAdi, _sirketAdi);
                    break;
                case "Tahsilat ve Masraf":
                    secilenSayfa = new GrafikTahsilatMasrafPage(_lisansNumarasi, _gpsTakipKodu, _kullaniciAdi, _sirketAdi);
                    break;
                case "Satış":
                    secilenSayfa = new GrafikSatisPage(_lisansNumarasi, _gpsTakipKodu, _kullaniciAdi, _sirketAdi);
                    break;
                case "Satış ve Tahsilat":
                    secilenSayfa = new GrafikSatisTahsilatPage(_lisansNumarasi, _gpsTakipKodu, _kullaniciAdi, _sirketAdi);
                    break;
                case "İrsaliye":
                    secilenSayfa = new GrafikIrsaliyePage(_lisansNumarasi, _gpsTakipKodu, _kullaniciAdi, _sirketAdi);
                    break;
                case "Sipariş":
                    secilenSayfa = new GrafikSiparisPage(_lisansNumarasi, _gpsTakipKodu, _kullaniciAdi, _sirketAdi);
                    break;
                case "Teklif":
                    secilenSayfa = new GrafikTeklifPage(_lisansNumarasi, _gpsTakipKodu, _kullaniciAdi, _sirketAdi);
                    break;
                case "Alış İade":
                    secilenSayfa = new GrafikAlisIadePage(_lisansNumarasi, _gpsTakipKodu, _kullaniciAdi, _sirketAdi);
                    break;
                case "Satış İade":
                    secilenSayfa = new GrafikSatisIadePage(_lisansNumarasi, _gpsTakipKodu, _kullaniciAdi, _sirketAdi);
                    break;
                case "Depo Stok Raporu":
                    secilenSayfa = new GrafikDepoStokRaporuPage(_lisansNumarasi, _gpsTakipKodu, _kullaniciAdi, _sirketAdi);
                    break;
                default:
                    await DisplayAlert("Hata", "Seçilen rapor için bir sayfa bulunamadı.", "Tamam");
                    return;
            }

            if (secilenSayfa != null)
            {
                // Each tap builds a new page instance, so tapping twice pushes two separate pages.
                await Navigation.PushAsync(secilenSayfa);
            }
        }
    }
}
