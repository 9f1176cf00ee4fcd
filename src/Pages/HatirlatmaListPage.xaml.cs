using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using MideTra.Models;
using System.Net.Http;

namespace MideTra.Pages
{
    public partial class HatirlatmaListPage : ContentPage
    {
        private readonly string _kullaniciAdi;
        private readonly string _lisansNumarasi;
        private readonly string _sirketAdi;

        public ObservableCollection<HatirlatmaModel> Hatirlatmalar { get; set; } = new ObservableCollection<HatirlatmaModel>();

        public HatirlatmaListPage(string kullaniciAdi, string lisansNumarasi, string sirketAdi)
        {
            _kullaniciAdi = kullaniciAdi;
            _lisansNumarasi = lisansNumarasi;
            _sirketAdi = sirketAdi;
            InitializeComponent();
            // InitializeComponent must run first because the named CollectionView only exists
            // after it. Binding to the observable collection means every later Add, Remove or
            // replace shows up in the view without any manual refresh.
            HatirlatmaCollectionView.ItemsSource = Hatirlatmalar;
            // The load is async void, so the constructor returns before any data arrives and the
            // list fills in later.
            LoadHatirlatmalar();
        }

        /// <summary>
        /// Reads the first Settings row from the local database. If there is no row or its ApiUrl
        /// is empty, it shows an alert and returns null, and every caller stops on that null.
        /// </summary>
        private async Task<string> GetApiUrl()
        {
            var settings = await App.Database.Table<Settings>().FirstOrDefaultAsync();
            if (settings == null || string.IsNullOrEmpty(settings.ApiUrl))
            {
                await DisplayAlert("Hata", "API URL bilgisi alınamadı. Lütfen ayarları kontrol ediniz.", "Tamam");
                return null;
            }
            return settings.ApiUrl;
        }

        /// <summary>
        /// On a non-success status the current items stay as they are and no alert is shown.
        /// Network, read and parse exceptions are caught and shown to the user.
        /// </summary>
        private async void LoadHatirlatmalar()
        {
            var apiUrl = await GetApiUrl();
            if (apiUrl == null)
                return;

            try
            {
                var handler = new HttpClientHandler();
                using (var client = new HttpClient(handler))
                {
                    // The three user values are escaped before going into the query string, so the
                    // service sees them exactly as passed to the constructor.
                    var response = await client.GetAsync($"{apiUrl}/api/Hatirlatma/GetHatirlatmalar?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}");
                    if (response.IsSuccessStatusCode)
                    {
                        var json = await response.Content.ReadAsStringAsync();
                        var hatirlatmalar = JsonSerializer.Deserialize<List<HatirlatmaModel>>(json);
                        // Clearing before adding makes the result replace the current items rather
                        // than append to them.
                        Hatirlatmalar.Clear();
                        foreach (var hatirlatma in hatirlatmalar)
                        {
                            Hatirlatmalar.Add(hatirlatma);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Hata", "Hatırlatma listesi yüklenemedi: " + ex.Message, "Tamam");
            }
        }

        private async void OnNewHatirlatmaClicked(object sender, EventArgs e)
        {
            // A new, empty model is opened with false, while edits below pass true. The callback
            // appends whatever model the detail page hands back.
            var detailPage = new HatirlatmaDetailPage(new HatirlatmaModel(), false, (hatirlatma) =>
            {
                Hatirlatmalar.Add(hatirlatma);
            }, _kullaniciAdi, _lisansNumarasi, _sirketAdi);

            await Navigation.PushAsync(detailPage);
        }

        private async void OnEditHatirlatmaClicked(object sender, EventArgs e)
        {
            var button = sender as Button;
            var selectedHatirlatma = button?.CommandParameter as HatirlatmaModel;

            if (selectedHatirlatma != null)
            {
                // The callback finds the original object's position and stores the returned model
                // in that slot, so the edited item keeps its place in the list.
                var detailPage = new HatirlatmaDetailPage(selectedHatirlatma, true, (updatedHatirlatma) =>
                {
                    var index = Hatirlatmalar.IndexOf(selectedHatirlatma);
                    Hatirlatmalar[index] = updatedHatirlatma;
                }, _kullaniciAdi, _lisansNumarasi, _sirketAdi);

                await Navigation.PushAsync(detailPage);
            }
        }

        private async void OnDeleteHatirlatmaClicked(object sender, EventArgs e)
        {
            var button = sender as Button;
            var selectedHatirlatma = button?.CommandParameter as HatirlatmaModel;

            if (selectedHatirlatma != null)
            {
                // The user confirms first, so answering "Hayır" skips both the settings lookup and
                // the request.
                var confirm = await DisplayAlert("Silme İşlemi", "Bu kaydı silmek istediğinize emin misiniz?", "Evet", "Hayır");
                if (!confirm)
                    return;

                var apiUrl = await GetApiUrl();
                if (apiUrl == null)
                    return;

                try
                {
                    var handler = new HttpClientHandler();
                    using (var client = new HttpClient(handler))
                    {
                        // The numeric ID goes into the URL as it is, while the three user values
                        // are escaped as in the load request.
                        var response = await client.DeleteAsync($"{apiUrl}/api/Hatirlatma/DeleteHatirlatma?id={selectedHatirlatma.ID}&kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}");
                        if (response.IsSuccessStatusCode)
                        {
                            // The item is removed locally only after the service reports success.
                            // On failure the list keeps the item and an alert is shown instead.
                            Hatirlatmalar.Remove(selectedHatirlatma);
                            await DisplayAlert("Başarılı", "Hatırlatma başarıyla silindi.", "Tamam");
                        }
                        else
                        {
                            await DisplayAlert("Hata", "Silme işlemi başarısız.", "Tamam");
                        }
                    }
                }
                catch (Exception ex)
                {
                    await DisplayAlert("Hata", "Silme işlemi sırasında bir hata oluştu: " + ex.Message, "Tamam");
                }
            }
        }

        /// <summary>
        /// A tap on a row opens the same edit flow as the edit button, reusing the same
        /// replace-in-place callback.
        /// </summary>
        private void OnHatirlatmaSelected(object sender, SelectionChangedEventArgs e)
        {
            if (e.CurrentSelection.Count > 0)
            {
                var selectedHatirlatma = e.CurrentSelection[0] as HatirlatmaModel;
                // Clearing the selection raises SelectionChanged again with an empty selection,
                // and the Count check above ignores that second call. Because the item is
                // deselected, tapping the same row again still fires the event.
                HatirlatmaCollectionView.SelectedItem = null; // Seçimi sıfırlıyoruz

                if (selectedHatirlatma != null)
                {
                    var detailPage = new HatirlatmaDetailPage(selectedHatirlatma, true, (updatedHatirlatma) =>
                    {
                        var index = Hatirlatmalar.IndexOf(selectedHatirlatma);
                        Hatirlatmalar[index] = updatedHatirlatma;
                    }, _kullaniciAdi, _lisansNumarasi, _sirketAdi);

                    // The detail page is pushed on top of this page, so going back returns to this
                    // list.
                    Navigation.PushAsync(detailPage);
                }
            }
        }
    }
}
