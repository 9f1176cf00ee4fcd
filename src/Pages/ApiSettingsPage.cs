/*
 * Shows a settings page where the user either ticks a demo option or types a server address, then
 * saves it only after a test request to that address succeeds. When the page is built, the stored
 * address is loaded in the background and the controls are updated on the main thread. Saving
 * writes the address to the first Settings row and to the static APIURL property, then replaces
 * the app's main page with a login page inside a NavigationPage.
 */
using MideTra.Models;
using Color = Microsoft.Maui.Graphics.Color;

namespace MideTra.Pages
{
    public class ApiSettingsPage : ContentPage
    {
        Entry _apiUrlEntry;
        CheckBox _demoCheckBox;
        Button _saveButton;

        /// <summary>
        /// Picked whenever the demo box is checked. Shown masked in the entry, and compared against
        /// the stored address to decide whether the box starts checked.
        /// </summary>
        private const string DemoApiUrl = "https://api.demo-server.example";

        // API URL'ine erişmek için bir property ekleyelim

        public static string APIURL { get; set; }
        /// <summary>
        /// Builds the controls and wires their handlers before the background load starts, so a
        /// checkbox change made by the load goes through DemoCheckBox_CheckedChanged.
        /// </summary>
        public ApiSettingsPage()
        {
            Title = "API Ayarları";

            _demoCheckBox = new CheckBox
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(20, 10)
            };

            var demoLabel = new Label
            {
                Text = "Demo Kurulum",
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(0, 10)
            };

            _apiUrlEntry = new Entry
            {
                Placeholder = "API URL",
                Keyboard = Keyboard.Url,
                Margin = new Thickness(20, 10)
            };

            _saveButton = new Button
            {
                Text = "Kaydet",
                BackgroundColor = Colors.Blue,
                TextColor = Colors.White,
                Margin = new Thickness(20, 10)
            };

            _saveButton.Clicked += SaveButton_Clicked;
            _demoCheckBox.CheckedChanged += DemoCheckBox_CheckedChanged;

            Content = new StackLayout
            {
                Padding = new Thickness(10),
                VerticalOptions = LayoutOptions.Center,
                Children =
                {
                    new Label
                    {
                        Text = "Lütfen API URL'sini giriniz:",
                        HorizontalOptions = LayoutOptions.Center,
                        FontSize = 20,
                    },
                   new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Children = { _demoCheckBox, demoLabel }
                    },
                    _apiUrlEntry,
                    _saveButton
                }
            };

            // API URL'yi yükle
            Task.Run(async () => await LoadApiUrl());

        }
        /// <summary>
        /// Reads only the first Settings row. A missing row, null address or empty address leaves
        /// the controls and APIURL untouched.
        /// </summary>
        private async Task LoadApiUrl()
        {
            var settings = await App.Database.Table<Settings>().FirstOrDefaultAsync();
            if (settings != null && !string.IsNullOrEmpty(settings.ApiUrl))
            {
                // The load runs off the UI thread through Task.Run, so control changes are
                // marshalled back to the main thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (settings.ApiUrl == DemoApiUrl)
                    {
                        // Checking the box also fires CheckedChanged, which sets the same text and
                        // masking as the next two lines.
                        _demoCheckBox.IsChecked = true;
                        _apiUrlEntry.Text = DemoApiUrl;
                        _apiUrlEntry.IsPassword = true;
                    }
                    else
                    {
                        _demoCheckBox.IsChecked = false;
                        _apiUrlEntry.Text = settings.ApiUrl;
                        _apiUrlEntry.IsPassword = false;
                    }
                    APIURL = settings.ApiUrl; // API URL'yi ayarla


                });
            }
        }

        private void DemoCheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if (e.Value)
            {
                _apiUrlEntry.Text = DemoApiUrl;
                _apiUrlEntry.IsPassword = true;
            }
            else
            {
                // Unchecking wipes whatever was in the entry, including a typed address.
                _apiUrlEntry.Text = string.Empty;
                _apiUrlEntry.IsPassword = false;
            }
        }

        async void SaveButton_Clicked(object sender, EventArgs e)
        {
            // A checked box ignores the entry text and always uses the demo address.
            string apiUrl = _demoCheckBox.IsChecked ? DemoApiUrl : _apiUrlEntry.Text;

            if (!string.IsNullOrEmpty(apiUrl))
            {
                _saveButton.Text = "Bağlantı test ediliyor...";
                // Disabling the button stops a second test from starting while the first one is
                // running.
                _saveButton.IsEnabled = false;

                if (await TestApiConnection(apiUrl))
                {
                    var settings = await App.Database.Table<Settings>().FirstOrDefaultAsync();
                    // With no stored row, a new Settings object is created, and
                    // InsertOrReplaceAsync inserts it.
                    if (settings == null)
                    {
                        settings = new Settings();
                    }
                    settings.ApiUrl = apiUrl;

                    // APIURL'i ayarla
                    APIURL = apiUrl;
                   await App.Database.InsertOrReplaceAsync(settings);

                    await DisplayAlert("Başarılı", "API bağlantısı Başarılı! Ayarlar kaydedildi.", "Tamam");
                    // Replacing MainPage leaves this page, so the button stays disabled on this
                    // path.
                    Application.Current.MainPage = new NavigationPage(new LoginPage());
                }
                else
                {
                    // On failure the button label and enabled state are restored so the user can
                    // edit and retry.
                    _saveButton.Text = "Kaydet";
                    _saveButton.IsEnabled = true;
                    await DisplayAlert("Bağlantı Hatası", "API bağlantısı kurulamadı. Lütfen URL'yi kontrol edin.\n\nÖrnek: https://api.demo-server.example\n\n• URL'nin doğru olduğundan emin olun\n• İnternet bağlantınızı kontrol edin\n• Sunucunun çalıştığından emin olun", "Tamam");
                }
            }
            else
            {
                await DisplayAlert("Hata", "API URL Boş Olamaz", "Tamam");
            }
        }

        /// <summary>
        /// Returns true only for a 2xx status. An invalid URI, a timeout or a network error all end
        /// in the catch and return false.
        /// </summary>
        private async Task<bool> TestApiConnection(string apiUrl)
        {
            try
            {
                var handler = new HttpClientHandler();

                using (var client = new HttpClient(handler))
                {
                    // An unreachable host fails after at most 10 seconds instead of the default
                    // client timeout.
                    client.Timeout = TimeSpan.FromSeconds(10);
                    client.BaseAddress = new Uri(apiUrl);

                    var response = await client.GetAsync("api/Sirketler");
                    return response.IsSuccessStatusCode;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
