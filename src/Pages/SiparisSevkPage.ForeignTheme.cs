using Microsoft.Maui.Controls;
using System.Net.Http;

namespace MideTra.Pages
{
    public partial class SiparisSevkPage : TabbedPage
    {
        private bool _ilkTablandi = false; // Sekme değişimini engellemek için
        private readonly HttpClient AnaClient = new HttpClient();
        private readonly string _baseUrl = "http://203.0.113.10:1010";

        public SiparisSevkPage()
        {
            InitializeComponent();
            UygulaTema();
        }

        /// <summary>
        /// Theme is reapplied on every appearance, not only in the constructor, so a theme change
        /// made elsewhere shows when this page comes back into view.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            UygulaTema();

            if (!_ilkTablandi)
            {
                _ilkTablandi = true; // İlk yüklemede sekme değişimini engelle
            }

            // Focus is set only when the label tab is the current page at the moment of appearing;
            // switching to that tab later does not trigger this.
            if (CurrentPage is OEMEtiketPage oemPage)
            {
                oemPage.CihazAdiEntry.Focus();
            }
        }

        /// <summary>
        /// All branches keep the bar text white.
        /// </summary>
        private void UygulaTema()
        {
            var tema = AppTheme.Tema;

            // Theme names are matched case-sensitively; any unlisted or null value falls to the
            // default, which uses the same green colours as "Welledor".
            switch (tema)
            {
                case "TALLATRO":
                    this.BarBackgroundColor = Color.FromArgb("#00579A"); // Mavi Üst çubuk
                    this.BackgroundColor = Color.FromArgb("#c4d8e8"); //Mavi
                    this.BarTextColor = Colors.White;
                    break;
                case "Welledor":
                    this.BarBackgroundColor = Color.FromArgb("#26ab29"); // Yeşil Üst çubuk
                    this.BackgroundColor = Color.FromArgb("#aaffab"); //Yeşil
                    this.BarTextColor = Colors.White;
                    break;
                case "JALVEZO":
                    this.BarBackgroundColor = Color.FromArgb("#d87d06"); // Turuncu Üst çubuk
                    this.BackgroundColor = Color.FromArgb("#f8c88c"); //sarı
                    this.BarTextColor = Colors.White;
                    break;
                default:
                    this.BarBackgroundColor = Color.FromArgb("#26ab29"); // Yeşil Üst çubuk
                    this.BackgroundColor = Color.FromArgb("#aaffab"); //Yeşil
                    this.BarTextColor = Colors.White;
                    break;
            }
        }
    }
}
