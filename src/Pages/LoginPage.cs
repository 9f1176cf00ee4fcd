/*
 * Builds a login screen in code and, in a background task, loads the API address from the local
 * Settings table into the shared static ApiSettingsPage.APIURL and checks the server's version
 * string. Each time the page appears, it refills the company picker from api/Sirketler and
 * restores the last company and user name. A successful login copies the server's user profile
 * into Preferences, with the two password fields going to SecureStorage. It then records the last
 * login and pushes a start page chosen from MusteriMi, AcilisMenu and Acilis. The page also keeps
 * a language choice in Preferences and downloads an APK into the cache directory for installation.
 * An install that waits on the unknown-sources permission is resumed in OnAppearing through the
 * isInstallRequested flag.
 */
using Android.OS;
using AndroidX.Core.Content;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using MideTra.Models;
using MideTra.Services;
using Newtonsoft.Json;
using SkiaSharp;
using System.Net.Http.Json;
using System.Text.Json;
using ZXing.Net.Maui.Controls;
using Microsoft.Maui.ApplicationModel;


namespace MideTra.Pages;

/// <summary>
/// Page that owns all login UI state; the API base address it uses lives in ApiSettingsPage.APIURL,
/// so other pages see the same value this page sets.
/// </summary>
public class LoginPage : ContentPage
{
    private Picker _sirketPicker;
    /// <summary>
    /// Despite its name this is a plain text Entry; the login handler reads its Text as the user
    /// name, and LoadLastLoginInfo writes the stored user name back into it.
    /// </summary>
    private Entry _kullaniciPicker;
    private Entry _sifreEntry;
    private Button _loginButton;
    private Button _settingsButton;
    private Button _versiyonGuncelleButton;
    private Button _uygulamadanCikButton;

    /// <summary>
    /// Shown under the logo as "V:" plus this value and compared with the server's Versiyon string
    /// in CheckVersionAsync; any difference counts as a new version.
    /// </summary>
    private string appVersiyon = "25.06.11.01";

    /// <summary>
    /// Receives the path of the last APK that DownloadApkFileAsync saved, set only after a download
    /// returns a non-empty path.
    /// </summary>
    private string apkFilePathi = "";

    /// <summary>
    /// Set to true by the permission dialog's settings button in InstallApk and read in
    /// OnAppearing, which finishes the install once the permission is granted.
    /// </summary>
    private bool isInstallRequested = false;  // Flag to track install request
    /// <summary>
    /// Path handed to InstallApk, kept here so OnAppearing can pass it to PerformApkInstall after
    /// the user comes back from the settings screen.
    /// </summary>
    string apkFilePath;   // APK file path as a field

    /// <summary>
    /// Lists the five language display names; the chosen name itself, not a culture code, is what
    /// gets stored under the "SelectedLanguage" preference.
    /// </summary>
    private Picker _dilPicker;

    /// <summary>
    /// Customer detail loaded by LoadMusteriDetails for the quick-sale start page; it keeps its
    /// previous value (null before the first load) when the lookup returns no rows.
    /// </summary>
    private MusteriDetayModel _musteriDetayModel;



    /// <summary>
    /// Builds the whole view tree, wires the handlers, then starts the API address load in the
    /// background so the constructor returns without waiting on the database or the network.
    /// </summary>
    public LoginPage()
    {
        Title = "Sürüm Tarihi : 06.10.2025.1";

        var prodesktopLogo = new Label
        {
            Text = "Telderen Mobile",
            TextColor = Colors.DodgerBlue, // Mavi renk
            FontSize = 30, // Büyük font boyutu
            FontAttributes = FontAttributes.Bold,
            HorizontalOptions = LayoutOptions.Center,
            Margin = new Thickness(0, 10, 0, 10) // Üst ve alt boşluk
        };

        var versionLabel = new Label
        {
            Text = "V:" + appVersiyon,
            TextColor = Colors.Maroon,
            FontSize = 12,
            FontAttributes = FontAttributes.Bold,
            HorizontalOptions = LayoutOptions.Center,
            Margin = new Thickness(0, 5, 0, 5) // Üst ve alt boşluk
        };

        var norveLiaLabel = new Label
        {
            Text = "Norvelia ®",
            TextColor = Colors.DodgerBlue, // Mavi renk
            FontSize = 14,
            FontAttributes = FontAttributes.Bold,
            HorizontalOptions = LayoutOptions.Center,
            Margin = new Thickness(0, 5, 0, 5) // Üst ve alt boşluk
        };

        var webSiteLabel = new Label
        {
            Text = "www.mobileapp.example",
            TextColor = Colors.DodgerBlue, // Mavi renk
            FontSize = 14,
            FontAttributes = FontAttributes.Bold,
            HorizontalOptions = LayoutOptions.Center,
            Margin = new Thickness(0, 5, 0, 5) // Üst ve alt boşluk
        };

        // Tapping the label opens the site in the system browser through Launcher; the handler is
        // async so the page is not blocked while the browser starts.
        TapGestureRecognizer webSiteRecognizer = new TapGestureRecognizer();
        webSiteRecognizer.Tapped += async (s, e) =>
        {
            await Launcher.OpenAsync("https://www.mobileapp.example");
        };
        webSiteLabel.GestureRecognizers.Add(webSiteRecognizer);

        // Gizlilik Politikasi
        var gizlilikPolitikasiLabel = new Label
        {
            Text = "Gizlilik Politikamız",
            TextColor = Colors.DodgerBlue, // Mavi renk
            FontSize = 14,
            FontAttributes = FontAttributes.Bold,
            HorizontalOptions = LayoutOptions.Center,
            Margin = new Thickness(0, 5, 0, 5) // Üst ve alt boşluk
        };

        // Same pattern as the website label: the tap opens the privacy page externally instead of
        // navigating inside the app.
        TapGestureRecognizer gizlilikPolitikasiRecognizer = new TapGestureRecognizer();
        gizlilikPolitikasiRecognizer.Tapped += async (s, e) =>
        {
            await Launcher.OpenAsync("https://www.vendor.example/gizlilik-politikasi/");
        };
        gizlilikPolitikasiLabel.GestureRecognizers.Add(gizlilikPolitikasiRecognizer);

        var versiyonGuncelleLabel = new Label
        {
            Text = "Versiyon Güncelle",
            TextColor = Colors.DodgerBlue, // Mavi renk
            FontSize = 14,
            FontAttributes = FontAttributes.Bold,
            HorizontalOptions = LayoutOptions.Center,
            Margin = new Thickness(0, 5, 0, 10) // Üst ve alt boşluk
        };


        // Opens the download folder in the browser; this is separate from the green button, which
        // downloads the APK inside the app.
        TapGestureRecognizer versiyonGuncelleRecognizer = new TapGestureRecognizer();
        versiyonGuncelleRecognizer.Tapped += async (s, e) =>
        {
            await Launcher.OpenAsync("https://www.vendor.example/downloads/Android/TelderenMui/");
        };
        versiyonGuncelleLabel.GestureRecognizers.Add(versiyonGuncelleRecognizer);


        // Picker ayarları
        _sirketPicker = new Picker { Title = "Şirket Seç", Margin = new Thickness(10, 5) };

        // Entry ayarları
        _kullaniciPicker = new Entry { Placeholder = "Kullanıcı Adı", IsPassword = false, Margin = new Thickness(10, 5) };
        _sifreEntry = new Entry { Placeholder = "Şifre", IsPassword = true, Margin = new Thickness(10, 5) };

        // Dil Seçimi için Picker
        _dilPicker = new Picker { Title = "Dil Seçin", Margin = new Thickness(10, 5) };


        // Dil Listesi
        var languages = new List<Tuple<string, string>>
        {
            new Tuple<string, string>("Türkçe", "turkiye.svg"),
            new Tuple<string, string>("English", "unitedstates.svg"),
            new Tuple<string, string>("Deutsch", "germany.svg"),
            new Tuple<string, string>("Français", "france.svg"),
            new Tuple<string, string>("Nederlands", "netherlands.svg")
        };


        // Only the display names go into the picker, so a picker index equals the position in the
        // languages list, and SetInitialLanguage can match stored names with IndexOf.
        foreach (var lang in languages)
        {
            _dilPicker.Items.Add(lang.Item1); // Dil adı
        }

        // Must run after the items are added, since it looks names up in the picker, and before
        // the handler below is attached, so the startup selection neither rewrites the preference
        // nor shows the "language changed" alert.
        SetInitialLanguage();
        _dilPicker.SelectedIndexChanged += OnDilChanged;

        _loginButton = new Button
        {
            Text = "Giriş",
            BackgroundColor = Colors.DodgerBlue,
            TextColor = Colors.White,
            CornerRadius = 10,
            Margin = new Thickness(10, 10)
        };

        _settingsButton = new Button
        {
            Text = "API Ayarları",
            BackgroundColor = Colors.Gray,
            TextColor = Colors.White,
            CornerRadius = 10,
            Margin = new Thickness(10, 10)
        };

        _versiyonGuncelleButton = new Button
        {
            Text = "Versiyon Güncelle",
            BackgroundColor = Colors.Green,
            TextColor = Colors.White,
            CornerRadius = 10,
            Margin = new Thickness(10, 10)
        };

        // "Uygulamadan Çık" butonu
        _uygulamadanCikButton = new Button
        {
            Text = "Uygulamadan Çık",
            BackgroundColor = Colors.Red,
            TextColor = Colors.White,
            CornerRadius = 10,
            Margin = new Thickness(10, 5)
        };


        // Button click handlers
        _loginButton.Clicked += LoginButton_Clicked;
        // The green button downloads and installs the APK; CheckVersionAsync relabels it when the
        // server reports a different version.
        _versiyonGuncelleButton.Clicked += OnVersiyonGuncelleClicked;
        _uygulamadanCikButton.Clicked += OnUygulamadanCikClicked;

        // Navigate to API Settings Page on button click
        _settingsButton.Clicked += (s, e) =>
        {
            // Replaces the application's root page with a new NavigationPage holding the settings
            // page, rather than pushing onto this page's stack, so Back does not return here.
            Application.Current.MainPage = new NavigationPage(new ApiSettingsPage());
        };

        // Despite the variable name this is a vertical StackLayout; the order below is the
        // on-screen order of the form inside the frame.
        var grid = new StackLayout
        {
            Children =
            {
                _sirketPicker,
                _kullaniciPicker,
                _sifreEntry,
                _dilPicker,
                _loginButton,
                _settingsButton,
                _versiyonGuncelleButton,
                _uygulamadanCikButton

            }
        };

        var oFrame = new Frame
        {
            Content = grid,
            BorderColor = Colors.DodgerBlue,
            CornerRadius = 20,
            Padding = new Thickness(10),
            Margin = new Thickness(10)
        };

        // Wrapping everything in a ScrollView keeps the buttons and footer links reachable when
        // the keyboard or a small screen cuts off the stack.
        var scrollView = new ScrollView();

        var layout = new StackLayout
        {
            Padding = new Thickness(10),
            VerticalOptions = LayoutOptions.StartAndExpand,
            Children =
            {
                prodesktopLogo,
                oFrame,
                versionLabel,
                norveLiaLabel,
                webSiteLabel,
                gizlilikPolitikasiLabel,
                versiyonGuncelleLabel
            }
        };

        scrollView.Content = layout;

        Content = scrollView;

        // Fire-and-forget on a thread-pool thread: nothing awaits this task, so its exceptions are
        // not observed, and UI work inside it has to be marshalled back to the main thread.
        _ = Task.Run(async () =>
        {
            // Sets ApiSettingsPage.APIURL from the database and only then checks the version;
            // LoadSirketler in OnAppearing reads the same static field and may run before or after
            // this assignment.
            await LoadApiUrl();
        });
    }

    /// <summary>
    /// Asks the server for its version and, if it differs from appVersiyon, alerts the user and
    /// relabels the update button; a failed request, a non-success status, or any exception ends
    /// quietly with no message.
    /// </summary>
    private async Task CheckVersionAsync()
    {
        try
        {
            // Plain string concatenation, so the stored address is used exactly as typed; an
            // address already ending in "/" yields a double slash before "api".
            string url = ApiSettingsPage.APIURL + "/api/Versiyon";

            using var httpClient = new HttpClient();
            var response = await httpClient.GetAsync(url);

            if (response.IsSuccessStatusCode)
            {
                string content = await response.Content.ReadAsStringAsync();
                // Newtonsoft.Json maps the body onto VersionResponse; if the body is the literal
                // null, the object is null and reading Versiyon throws, which the catch below
                // absorbs.
                VersionResponse versionResponse = JsonConvert.DeserializeObject<VersionResponse>(content);


                if (appVersiyon != versionResponse.Versiyon)
                {
                    // This method runs on the background task started in the constructor, so the
                    // alert and the button changes are posted to the UI thread; the button text
                    // changes only after the user dismisses the alert.
                    await MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                    await DisplayAlert("Versiyon Güncelleme", "Uygulamanın yeni bir sürümü mevcuttur. Güncellemenizi öneririz.\rVersiyon V:" + versionResponse.Versiyon, "Tamam");

                    _versiyonGuncelleButton.Text = "Yeni Versiyonu İndir";
                    _versiyonGuncelleButton.IsVisible = true;
                    });
                }
            }
        }
        catch (Exception ex)
        {
            // Hata yönetimi (isteğe bağlı)
        }
    }



    /// <summary>
    /// Saves the newly picked language name to Preferences and tells the user; the handler is
    /// attached only after the initial selection is made, so it reacts to user changes alone.
    /// </summary>
    private void OnDilChanged(object sender, EventArgs e)
    {
        // Seçilen dilin index'ini al
        int selectedIndex = _dilPicker.SelectedIndex;
        // SelectedIndex is -1 when the picker has no selection, and indexing Items with it would
        // throw, so the handler stops there.
        if (selectedIndex == -1) return;

        // Seçilen dilin adını al (örneğin: "Türkçe", "English", "Deutsch")
        string selectedLanguage = _dilPicker.Items[selectedIndex];

        // Seçilen dili kaydet
        Preferences.Default.Set("SelectedLanguage", selectedLanguage);

        // Bilgilendirme mesajı göster
        DisplayAlert("Dil Değiştirildi", $"{selectedLanguage} dili seçildi.", "Tamam");
    }


    /// <summary>
    /// Picks the startup language: a stored name wins; otherwise the device culture's two-letter
    /// code is mapped to one of the five names, with English as the fallback.
    /// </summary>
    private void SetInitialLanguage()
    {
        // Daha önce kaydedilmiş dil varsa oku
        string savedLanguage = Preferences.Default.Get<string>("SelectedLanguage", null);

        // Preferences returns the null default when the key was never written, so a first run goes
        // through the device-culture mapping below.
        if (string.IsNullOrEmpty(savedLanguage))
        {
            // Cihazın diline göre başlangıç
            string deviceLanguage = System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName;

            // Only the two-letter ISO code is looked at, so regional variants collapse: a device
            // set to fr-CA gives "fr" and selects Français, while es-ES has no case and falls
            // through to English.
            switch (deviceLanguage)
            {
                case "tr":
                    savedLanguage = "Türkçe";
                    break;
                case "en":
                    savedLanguage = "English";
                    break;
                case "de":
                    savedLanguage = "Deutsch";
                    break;
                case "fr":
                    savedLanguage = "Français";
                    break;
                case "nl":
                    savedLanguage = "Nederlands";
                    break;
                default:
                    savedLanguage = "English";
                    break;
            }
        }

        // Picker’daki itemlardan kaydedilmiş veya cihaz diline uygun olanı seç
        int selectedIndex = _dilPicker.Items.IndexOf(savedLanguage);
        // IndexOf gives -1 when the name is not among the five picker items, such as a stored
        // value spelled differently, and then the picker is left with no selection.
        if (selectedIndex != -1)
        {
            _dilPicker.SelectedIndex = selectedIndex;
        }
    }




    /// <summary>
    /// Runs on each appearance, including returns from pushed pages and from the settings screen,
    /// so the company list is reloaded and the saved login fields are applied again every time.
    /// </summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();

        // Sayfa açıldığında şirketleri yükle
        await LoadSirketler();
        // Must follow LoadSirketler: LoadLastLoginInfo only acts when the picker already has items
        // and selects the stored company by matching one of them.
        await LoadLastLoginInfo();


        // Resumes an install that InstallApk paused for the unknown-sources permission, using the
        // path it stored in apkFilePath.
        if (isInstallRequested)
        {
            var context = Android.App.Application.Context;

            // The flag is cleared only once the permission is actually granted; if it is still
            // denied, the flag stays set and the check repeats on the next appearance.
            if (context.PackageManager.CanRequestPackageInstalls())
            {
                isInstallRequested = false;  // Reset flag
                PerformApkInstall(apkFilePath);  // Proceed with install
            }
            else
            {
                // If still not allowed, show message
                Android.Widget.Toast.MakeText(context, "Bilinmeyen kaynaklara izin verilmedi.", Android.Widget.ToastLength.Long).Show();
            }
        }
    }


    // API URL yükleme
    private async Task LoadApiUrl()
    {
        // Reads the first row of the local Settings table; when there is no row or its ApiUrl is
        // empty, APIURL keeps whatever value it already had and no version check is made.
        var settings = await App.Database.Table<Settings>().FirstOrDefaultAsync();
        if (settings != null && !string.IsNullOrEmpty(settings.ApiUrl))
        {
            ApiSettingsPage.APIURL = settings.ApiUrl;
            await CheckVersionAsync();
        }
    }


    /// <summary>
    /// Returns true only when GET api/Sirketler answers with a success status; a malformed address
    /// makes the Uri constructor throw, and that, like any network error, is turned into false.
    /// </summary>
    private async Task<bool> TestApiConnection(string apiUrl)
    {
        try
        {
            var handler = new HttpClientHandler();

            using (var client = new HttpClient(handler))
            {
                client.BaseAddress = new Uri(apiUrl);
                var response = await client.GetAsync("api/Sirketler");
                return response.IsSuccessStatusCode;
            }
        }
        catch
        {
            return false;
        }
    }


    // Şirketleri API'den al ve Picker'a yükle
    private async Task LoadSirketler()
    {
        // With no address the method skips the request entirely, and the picker keeps the items
        // from any earlier load.
        if (ApiSettingsPage.APIURL != null && !string.IsNullOrEmpty(ApiSettingsPage.APIURL))
        {
            var handler = new HttpClientHandler();

            try
            {
            using (var client = new HttpClient(handler))
            {
                // Cleared before the request is sent, so when the server cannot be reached the
                // picker ends up empty rather than holding an old list.
                _sirketPicker.Items.Clear();
                // Same base-address resolution as in TestApiConnection: the address needs a
                // trailing slash for api/Sirketler to land under a sub-path.
                client.BaseAddress = new Uri(ApiSettingsPage.APIURL);

                var response = await client.GetAsync("api/Sirketler");
                if (response.IsSuccessStatusCode)
                {
                    var json = await response.Content.ReadAsStringAsync();

                    // System.Text.Json gives JsonElement values inside the dictionaries; a body of
                    // null yields a null list, and the foreach then throws into the catch below.
                    var sirketler = System.Text.Json.JsonSerializer.Deserialize<List<Dictionary<string, object>>>(json);

                    foreach (var sirket in sirketler)
                    {
                        // The key match is case-sensitive; a row without SIRKETKODU throws
                        // KeyNotFoundException, which is caught, so the picker keeps only the rows
                        // added before it. ToString on a JsonElement string gives its text.
                        _sirketPicker.Items.Add(sirket["SIRKETKODU"].ToString());
                    }
                }
            }
            }
            catch (Exception)
            {
                // Sunucuya ulaşılamazsa şirket listesi boş kalır
            }
        }

        _sirketPicker.SelectedIndexChanged += async (s, e) =>
        {
        };
    }


    // En son giriş bilgilerini yükle
    private async Task LoadLastLoginInfo()
    {
        // Nothing is restored when the company list is empty, so an offline start leaves both the
        // picker and the user name field blank.
        if (_sirketPicker.Items.Count > 0)
        {
            // SaveLastLoginInfo deletes every row before inserting, so this table holds at most
            // one row and FirstOrDefault always reads the most recent login.
            var lastLogin = await App.Database.Table<LastLoginInfo>().FirstOrDefaultAsync();
            if (lastLogin != null)
            {
                // Both updates are queued onto the main thread and may apply after this method
                // returns; the company is set by name, so a stored name that is no longer in the
                // list selects nothing.
                Microsoft.Maui.Controls.Device.BeginInvokeOnMainThread(() =>
                {
                    _sirketPicker.SelectedItem = lastLogin.SirketAdi;
                });

                Microsoft.Maui.Controls.Device.BeginInvokeOnMainThread(() =>
                {
                    _kullaniciPicker.Text = lastLogin.KullaniciAdi;
                });

            }
        }
    }

    /// <summary>
    /// Downloads the APK into the cache directory and hands the file to InstallApkHelper; the
    /// button shows progress while this runs and is reset in the finally block whatever the
    /// outcome.
    /// </summary>
    private async void OnVersiyonGuncelleClicked(object sender, EventArgs e)
    {
        string apkUrl = "https://www.vendor.example/downloads/Android/TelderenMui/com.norvelia.alestamaui.apk"; // APK dosyasının linki
        string fileName = "com.norvelia.alestamaui.apk"; // APK dosya adı
        // A stored "ApkUrl" preference replaces the built-in address; when the key is absent,
        // Preferences returns the default passed in, so the hard-coded link is used.
        apkUrl = Preferences.Default.Get("ApkUrl", apkUrl); // the download address, when a setting gives one

        // Bilgilendirme mesajı
        _versiyonGuncelleButton.Text = "Yeni versiyon indiriliyor, lütfen bekleyin...";
        _versiyonGuncelleButton.BackgroundColor = Colors.Orange; // Rengi değiştir

        // The info alert is awaited inside the try, so the download only starts after the user
        // taps OK.
        try
        {
            // Bilgilendirme uyarısı
            await DisplayAlert("Bilgilendirme", "Yeni versiyon indiriliyor, lütfen bekleyin.", "Tamam");

            // APK dosyasını indiriyoruz
            string apkFilePath = await DownloadApkFileAsync(apkUrl, fileName);

            // DownloadApkFileAsync either returns the saved path or throws, so failures normally
            // reach the catch below rather than this test.
            if (!string.IsNullOrEmpty(apkFilePath))
            {
                // The path is remembered in the field before the install call, so it stays set
                // even when the install step throws.
                apkFilePathi = apkFilePath;

                // APK dosyasını yüklüyoruz
                MideTra.Helpers.InstallApkHelper.InstallApk(apkFilePath);
            }
            else
            {
                await DisplayAlert("Hata", "APK indirilemedi. Lütfen tekrar deneyin.", "Tamam");
            }
        }
        catch (Exception ex)
        {
            // The shown message is the wrapper text built in DownloadApkFileAsync, which already
            // contains the original error's message after its own prefix.
            await DisplayAlert("Hata", "APK indirme veya yükleme sırasında bir hata oluştu: " + ex.Message, "Tamam");
        }
        finally
        {
            // İşlem tamamlandığında butonu istediğiniz gibi değiştirin
            _versiyonGuncelleButton.Text = "İşlem Tamamlanmıştır....";
            // Runs after success, after an error alert, and after a thrown install call alike, so
            // the "completed" text does not mean the install succeeded.
            _versiyonGuncelleButton.BackgroundColor = Colors.Green; // Rengi değiştir
        }
    }




    /// <summary>
    /// Saves the response body as fileName in the app cache directory and returns that path; every
    /// failure is rethrown as a plain Exception whose InnerException holds the cause.
    /// </summary>
    private async Task<string> DownloadApkFileAsync(string url, string fileName)
    {
        // Dosyanın kaydedileceği dizin (cache dizini)
        string filePath = Path.Combine(FileSystem.CacheDirectory, fileName);

        // İndirme işlemi
        using (HttpClient client = new HttpClient())
        {
            try
            {
                // HTTP GET isteği gönderiyoruz
                var response = await client.GetAsync(url);
                // The whole APK is read into a byte array before anything is written, and the
                // fixed file name means each download overwrites the previous copy.
                if (response.IsSuccessStatusCode)
                {
                    // Yanıt başarılıysa, dosyayı alıyoruz
                    var apkBytes = await response.Content.ReadAsByteArrayAsync();

                    // İndirilen APK dosyasını kaydediyoruz
                    File.WriteAllBytes(filePath, apkBytes);

                    // APK dosyasının yolunu döndürüyoruz
                    return filePath;
                }
                else
                {
                    // Yanıt başarısız olursa, daha detaylı bilgi ile hata döndürüyoruz
                    var errorMessage = $"APK dosyası indirilemedi. HTTP Durum Kodu: {response.StatusCode}";
                    // The server's error body is appended to the message, so a non-success reply
                    // reports both the status code and whatever text the server sent.
                    if (response.Content != null)
                    {
                        var errorContent = await response.Content.ReadAsStringAsync();
                        errorMessage += $", Sunucu Mesajı: {errorContent}";
                    }
                    // This throw happens inside the same try, so the general catch below catches
                    // it and wraps it again: the caller sees the "unexpected error" prefix
                    // followed by this status-code message.
                    throw new Exception(errorMessage);
                }
            }
            catch (HttpRequestException httpEx)
            {
                // Ağ bağlantı hataları veya HTTP isteği ile ilgili hatalar
                throw new Exception("Ağ bağlantı hatası veya geçersiz URL: " + httpEx.Message, httpEx);
            }
            catch (UnauthorizedAccessException unauthorizedEx)
            {
                // Dosya yazma izni hataları
                throw new Exception("Dosya yazma izni hatası: " + unauthorizedEx.Message, unauthorizedEx);
            }
            catch (IOException ioEx)
            {
                // Dosya kaydetme işlemi hataları
                throw new Exception("Dosya kaydetme hatası: " + ioEx.Message, ioEx);
            }
            catch (Exception ex)
            {
                // Diğer tüm hatalar
                throw new Exception("APK indirme sırasında beklenmeyen bir hata oluştu: " + ex.Message, ex);
            }
        }
    }







    /// <summary>
    /// On Android 8.0 (API 26) and later, checks that this app may install packages; if not, it
    /// shows a dialog and returns, leaving OnAppearing to finish once the user has allowed it.
    /// Older versions install at once.
    /// </summary>
    private void InstallApk(string filePath)
    {
        try
        {
            // Stored before any check so the path survives the trip to the settings screen, where
            // this method has already returned.
            apkFilePath = filePath;

            // Get the current application context
            var context = Android.App.Application.Context;

            // A native AlertDialog needs an Activity context, not the application context, and the
            // same activity is used to open the settings screen.
            var activity = Microsoft.Maui.ApplicationModel.Platform.CurrentActivity;

            // Check if the app has permission to install APKs from this source (Android 8.0+)
            if ((int)Android.OS.Build.VERSION.SdkInt >= 26) // Android 8.0 (Oreo) and above
            {
                if (!context.PackageManager.CanRequestPackageInstalls())
                {
                    // Show a dialog asking the user to enable the permission
                    new Android.App.AlertDialog.Builder(activity)
                        .SetTitle("İzin Gerekiyor")
                        .SetMessage("Bu uygulamayı yüklemek için ayarlardan bilinmeyen kaynaklardan yüklemeye izin vermelisiniz.")
                        .SetPositiveButton("Ayarlar", (sender, args) =>
                        {
                            // The flag is set before the settings screen opens, so the next
                            // OnAppearing knows an install is pending.
                            isInstallRequested = true;  // Set flag to indicate install request
                            // Redirect the user to the Unknown Sources settings page
                            var settingsIntent = new Android.Content.Intent(Android.Provider.Settings.ActionManageUnknownAppSources);
                            // The "package:" URI points the unknown-sources screen straight at
                            // this app's own entry instead of the full list.
                            settingsIntent.SetData(Android.Net.Uri.Parse("package:" + context.PackageName)); // Set the correct package context
                            activity.StartActivity(settingsIntent);
                        })
                        .SetNegativeButton("İptal", (sender, args) =>
                        {
                            isInstallRequested = false;  // Cancel flag if user cancels
                        })
                        .Show();
                    // Returning here means nothing is installed now; the only way back to
                    // PerformApkInstall on this path is OnAppearing seeing isInstallRequested.
                    return; // Do not proceed with the installation until permission is granted
                }
            }

            // Reached directly below API 26, or on newer versions when the permission is already
            // granted.
            PerformApkInstall(filePath); // Proceed with the install
        }
        catch (Exception ex)
        {
            // Handle exceptions if any
            Console.WriteLine("APK yükleme hatası: " + ex.Message);
        }
    }



    /// <summary>
    /// Starts the system package installer for the file at filePath, or shows a toast if the file
    /// is gone; it does not check the install permission itself.
    /// </summary>
    private void PerformApkInstall(string filePath)
    {
        var context = Android.App.Application.Context;

        // Convert the file path (string) into a file object (File) and then proceed
        var apkFile = new Java.IO.File(filePath);

        if (apkFile.Exists())
        {
            var apkUri = FileProvider.GetUriForFile(context, context.PackageName + ".fileprovider", apkFile);

            // Create an intent to open the APK file for installation
            var intent = new Android.Content.Intent(Android.Content.Intent.ActionView);
            // The APK MIME type is what makes ACTION_VIEW resolve to the package installer.
            intent.SetDataAndType(apkUri, "application/vnd.android.package-archive");
            // GrantReadUriPermission lets the installer open the content URI; NewTask is required
            // because the activity is started from the application context, not from an Activity.
            intent.AddFlags(Android.Content.ActivityFlags.GrantReadUriPermission | Android.Content.ActivityFlags.NewTask);

            // Start the intent to launch the package installer (this triggers the installation)
            context.StartActivity(intent);
        }
        else
        {
            // The file is read from the cache directory, so this toast appears if the cached
            // download was removed before the install started.
            Android.Widget.Toast.MakeText(context, "APK dosyası bulunamadı.", Android.Widget.ToastLength.Long).Show();
        }
    }



    /// <summary>
    /// Sends the typed credentials and selected company to ApiService, stores the returned profile,
    /// then opens the start page the profile calls for; a null response is treated as wrong
    /// credentials.
    /// </summary>
    private async void LoginButton_Clicked(object sender, EventArgs e)
    {
        string kullaniciAdi = _kullaniciPicker.Text;
        string sifre = _sifreEntry.Text;
        // The null-conditional makes sirketAdi null when no company is selected; the request is
        // still sent with that null.
        string sirketAdi = _sirketPicker.SelectedItem?.ToString();

        // API URL tanımlanmamışsa, kullanıcıya bilgi ver
        if (string.IsNullOrEmpty(ApiSettingsPage.APIURL))
        {
            // Checked before any request, so an unset address never reaches ApiService and the
            // user is pointed to the settings page instead.
            await DisplayAlert("Hata", "API URL ayarlanmamış. Lütfen API Ayarları sayfasından URL'yi ayarlayın.", "Tamam");
            return;
        }


        LoginRequestModel loginData = new LoginRequestModel
        {
            KullaniciAdi = kullaniciAdi,
            Sifre = sifre,
            SirketAdi = sirketAdi
        };

        // Call ApiService to perform login
        LoginResponseModel response = await ApiService.Instance.LoginAsync(loginData);

        // Every non-null response is taken as a successful login; the branch below copies the
        // profile fields into locals and then into storage.
        if (response != null)
        {

            string lisansNumarasi = response.LisansNumarasi; // Lisans Numarası
            string gpsTakipKodu = response.GpsTakipKodu; // GPS Takip Kodu
            string plasiyerKodu = response.PlasiyerKodu;
            string plasiyerSifre = response.PlasiyerSifre;
            int aktif = response.Aktif;
            string kullaniciAdii = response.KullaniciAdi;
            string plasiyerAdi = response.PlasiyerAdi;
            string plasiyerCikisDepo = response.PlasiyerCikisDepo;
            string plasiyerIadeDepo = response.PlasiyerIadeDepo;
            string kasaKodu = response.KasaKodu;
            string kkKasaKodu = response.KkKasaKodu;
            string cekKasaKodu = response.CekKasaKodu;
            string senetKasaKodu = response.SenetKasaKodu;
            string digerKasaKodu = response.DigerKasaKodu;
            string yoneticiSifre = response.YoneticiSifre;
            bool satis = response.Satis;
            bool siparis = response.Siparis;
            bool iade = response.Iade;
            bool tahsilat = response.Tahsilat;
            bool ziyaret = response.Ziyaret;
            bool masraf = response.Masraf;
            bool yeniMusteri = response.YeniMusteri;
            bool yeniStok = response.YeniStok;
            bool teklif = response.Teklif;
            bool depoTransfer = response.DepoTransfer;
            bool irsaliye = response.Irsaliye;
            bool negatifSatis = response.NegatifSatis;
            bool fiyataMudahale = response.FiyataMudahale;
            bool iskontoMudahale = response.IskontoMudahale;
            bool kampanyaMudahale = response.KampanyaMudahale;
            bool satisIptal = response.SatisIptal;
            bool siparisIptal = response.SiparisIptal;
            bool tahsilatIptal = response.TahsilatIptal;
            bool depoTransferIptal = response.DepoTransferIptal;
            bool sonradanYazdirma = response.SonradanYazdirma;
            bool ziyaretBarkod = response.ZiyaretBarkod;
            bool rota = response.Rota;
            string renk = response.Renk;
            bool satirIskLimit = response.SatirIskLimit;
            int satirIsk1Limit = response.SatirIsk1Limit;
            int satirIsk2Limit = response.SatirIsk2Limit;
            int satirIsk3Limit = response.SatirIsk3Limit;
            int satirIsk4Limit = response.SatirIsk4Limit;
            int satirIsk5Limit = response.SatirIsk5Limit;
            bool evrakAltiIskLimit = response.EvrakAltiIskLimit;
            int evrakAltiIsk1Limit = response.EvrakAltiIsk1Limit;
            int evrakAltiIsk2Limit = response.EvrakAltiIsk2Limit;
            int evrakAltiIsk3Limit = response.EvrakAltiIsk3Limit;
            string acilis = response.Acilis;
            bool ikinciBirim = response.IkinciBirim;
            bool seriOkuma = response.SeriOkuma;
            bool depoBirimDegistirme = response.DepoBirimDegistirme;
            bool sevkDuzenleme = response.SevkDuzenleme;
            bool dinamikDepo = response.DinamikDepo;
            int tumMusteriler = response.TumMusteriler;
            string acilisMenu = response.AcilisMenu;
            bool faturaImza = response.FaturaImza;
            bool siparisImza = response.SiparisImza;
            bool irsaliyeImza = response.IrsaliyeImza;
            bool tahsilatImza = response.TahsilatImza;
            bool teslimatImza = response.TeslimatImza;
            bool malGirisFazlaIzin = response.MalGirisFazlaIzin;
            string gpsTipi = response.GpsTipi;
            string terminalModeli = response.TerminalModeli;
            string yazici1 = response.Yazici1;
            string yazici2 = response.Yazici2;
            string dil = response.Dil;
            bool faturaOnline = response.FaturaOnline;
            bool siparisOnline = response.SiparisOnline;
            bool tahsilatOnline = response.TahsilatOnline;
            bool gpsOnline = response.GpsOnline;
            string lokasyonlar = response.Lokasyonlar;
            int hizliSatisMenuSayisi = response.HizliSatisMenuSayisi;
            string comPort1 = response.ComPort1;
            string comPort2 = response.ComPort2;
            float iskontoBakiyeLimiti = response.IskontoBakiyeLimiti;
            string iskontoSarti = response.IskontoSarti;
            int iskontoZorunlu = response.IskontoZorunlu;
            float iskonto1 = response.Iskonto1;
            float iskonto2 = response.Iskonto2;
            float iskonto3 = response.Iskonto3;
            string digerDepolar = response.DigerDepolar;
            float iskontoBakiyeLimiti2 = response.IskontoBakiyeLimiti2;
            string iskontoSarti2 = response.IskontoSarti2;
            int iskontoZorunlu2 = response.IskontoZorunlu2;
            float iskonto4 = response.Iskonto4;
            float iskonto5 = response.Iskonto5;
            float iskonto6 = response.Iskonto6;
            string aktarimTipi = response.AktarimTipi;
            bool malCikisFazlaIzin = response.MalCikisFazlaIzin;
            float iskontoBakiyeLimiti3 = response.IskontoBakiyeLimiti3;
            string iskontoSarti3 = response.IskontoSarti3;
            int iskontoZorunlu3 = response.IskontoZorunlu3;
            float iskonto7 = response.Iskonto7;
            float iskonto8 = response.Iskonto8;
            float iskonto9 = response.Iskonto9;
            bool uzerineEklensin = response.UzerineEklensin;
            bool anaBirim = response.AnaBirim;
            bool faturaDegistirme = response.FaturaDegistirme;
            bool siparisDegistirme = response.SiparisDegistirme;
            bool irsaliyeDegistirme = response.IrsaliyeDegistirme;
            bool datDegistirme = response.DatDegistirme;
            bool tahsilatDegistirme = response.TahsilatDegistirme;
            bool cariHareketHepsi = response.CariHareketHepsi;
            string kasaKoduDovizTipi1 = response.KasaKoduDovizTipi1;
            string kasaKoduDovizTipi2 = response.KasaKoduDovizTipi2;
            string kasaKodu2 = response.KasaKodu2;
            string kasaKoduDovizTipi3 = response.KasaKoduDovizTipi3;
            string kasaKodu3 = response.KasaKodu3;
            string kkKasaKoduDovizTipi1 = response.KkKasaKoduDovizTipi1;
            string kkKasaKoduDovizTipi2 = response.KkKasaKoduDovizTipi2;
            string kkKasaKodu2 = response.KkKasaKodu2;
            string kkKasaKoduDovizTipi3 = response.KkKasaKoduDovizTipi3;
            string kkKasaKodu3 = response.KkKasaKodu3;
            string cekKasaKoduDovizTipi1 = response.CekKasaKoduDovizTipi1;
            string cekKasaKoduDovizTipi2 = response.CekKasaKoduDovizTipi2;
            string cekKasaKodu2 = response.CekKasaKodu2;
            string cekKasaKoduDovizTipi3 = response.CekKasaKoduDovizTipi3;
            string cekKasaKodu3 = response.CekKasaKodu3;
            string senetKasaKoduDovizTipi1 = response.SenetKasaKoduDovizTipi1;
            string senetKasaKoduDovizTipi2 = response.SenetKasaKoduDovizTipi2;
            string senetKasaKodu2 = response.SenetKasaKodu2;
            string senetKasaKoduDovizTipi3 = response.SenetKasaKoduDovizTipi3;
            string senetKasaKodu3 = response.SenetKasaKodu3;
            string digerDepolar2 = response.DigerDepolar2;
            float negatifMiktar = response.NegatifMiktar;
            string androidStokMenu = response.AndroidStokMenu;
            string stokKisit = response.StokKisit;
            string stokSiralamasi = response.StokSiralamasi;
            string plasiyerSiparisDepo = response.PlasiyerSiparisDepo;
            string androidOzelKodu = response.AndroidOzelKodu;
            string kayitEden = response.KayitEden;
            // The timestamp is stored as text via ToString, which formats by the current culture,
            // so its stored form depends on device settings.
            string kayitZamani = response.KayitZamani.ToString();
            string guncelleyen = response.Guncelleyen;
            string guncellemeZamani = response.GuncellemeZamani.ToString();
            int plasiyerKasaDepo = response.PlasiyerKasaDepo;
            string plaka = response.Plaka;
            string tckn = response.Tckn;
            int mesafeZorunlu = response.MesafeZorunlu;
            int mesafe = response.Mesafe;
            int yonetici = response.Yonetici;
            int koordinatGirebilir = response.KoordinatGirebilir;
            var musteriMi = response.MusteriMi;
            string musteriKodu = response.MusteriKodu;


            // The company name comes from the picker, not the response; the other keys match the
            // response property names, and the Preferences overload stores each value with its own
            // type (string, int, bool or float).
            Preferences.Set("SirketAdi", sirketAdi);
            Preferences.Set("LisansNumarasi", lisansNumarasi);
            Preferences.Set("GpsTakipKodu", gpsTakipKodu);
            Preferences.Set("PlasiyerKodu", plasiyerKodu);
            // The password goes to SecureStorage instead of Preferences, with null replaced by an
            // empty string because SecureStorage does not accept a null value.
            await SecureStorage.Default.SetAsync("PlasiyerSifre", plasiyerSifre ?? string.Empty);
            Preferences.Set("Aktif", aktif);
            Preferences.Set("KullaniciAdi", kullaniciAdii);
            Preferences.Set("PlasiyerAdi", plasiyerAdi);
            Preferences.Set("PlasiyerCikisDepo", plasiyerCikisDepo);
            Preferences.Set("PlasiyerIadeDepo", plasiyerIadeDepo);
            Preferences.Set("KasaKodu", kasaKodu);
            Preferences.Set("KkKasaKodu", kkKasaKodu);
            Preferences.Set("CekKasaKodu", cekKasaKodu);
            Preferences.Set("SenetKasaKodu", senetKasaKodu);
            Preferences.Set("DigerKasaKodu", digerKasaKodu);
            // The manager password is kept in SecureStorage the same way as the sales password,
            // with null stored as an empty string.
            await SecureStorage.Default.SetAsync("YoneticiSifre", yoneticiSifre ?? string.Empty);
            Preferences.Set("Satis", satis);
            // Alis and IrsaliyeIptal are read straight from the response here, with no local copy
            // above.
            Preferences.Set("Alis", response.Alis);
            Preferences.Set("Siparis", siparis);
            Preferences.Set("Iade", iade);
            Preferences.Set("Tahsilat", tahsilat);
            Preferences.Set("Ziyaret", ziyaret);
            Preferences.Set("Masraf", masraf);
            Preferences.Set("YeniMusteri", yeniMusteri);
            Preferences.Set("YeniStok", yeniStok);
            Preferences.Set("Teklif", teklif);
            Preferences.Set("DepoTransfer", depoTransfer);
            Preferences.Set("Irsaliye", irsaliye);
            Preferences.Set("NegatifSatis", negatifSatis);
            Preferences.Set("FiyataMudahale", fiyataMudahale);
            Preferences.Set("IskontoMudahale", iskontoMudahale);
            Preferences.Set("KampanyaMudahale", kampanyaMudahale);
            Preferences.Set("SatisIptal", satisIptal);
            Preferences.Set("IrsaliyeIptal", response.IrsaliyeIptal);
            Preferences.Set("SiparisIptal", siparisIptal);
            Preferences.Set("TahsilatIptal", tahsilatIptal);
            Preferences.Set("DepoTransferIptal", depoTransferIptal);
            Preferences.Set("SonradanYazdirma", sonradanYazdirma);
            Preferences.Set("ZiyaretBarkod", ziyaretBarkod);
            Preferences.Set("Rota", rota);
            Preferences.Set("Renk", renk);
            Preferences.Set("SatirIskLimit", satirIskLimit);
            Preferences.Set("SatirIsk1Limit", satirIsk1Limit);
            Preferences.Set("SatirIsk2Limit", satirIsk2Limit);
            Preferences.Set("SatirIsk3Limit", satirIsk3Limit);
            Preferences.Set("SatirIsk4Limit", satirIsk4Limit);
            Preferences.Set("SatirIsk5Limit", satirIsk5Limit);
            Preferences.Set("EvrakAltiIskLimit", evrakAltiIskLimit);
            Preferences.Set("EvrakAltiIsk1Limit", evrakAltiIsk1Limit);
            Preferences.Set("EvrakAltiIsk2Limit", evrakAltiIsk2Limit);
            Preferences.Set("EvrakAltiIsk3Limit", evrakAltiIsk3Limit);
            Preferences.Set("Acilis", acilis);
            Preferences.Set("IkinciBirim", ikinciBirim);
            Preferences.Set("SeriOkuma", seriOkuma);
            Preferences.Set("DepoBirimDegistirme", depoBirimDegistirme);
            Preferences.Set("SevkDuzenleme", sevkDuzenleme);
            Preferences.Set("DinamikDepo", dinamikDepo);
            Preferences.Set("TumMusteriler", tumMusteriler);
            Preferences.Set("AcilisMenu", acilisMenu);
            Preferences.Set("FaturaImza", faturaImza);
            Preferences.Set("SiparisImza", siparisImza);
            Preferences.Set("IrsaliyeImza", irsaliyeImza);
            Preferences.Set("TahsilatImza", tahsilatImza);
            Preferences.Set("TeslimatImza", teslimatImza);
            Preferences.Set("MalGirisFazlaIzin", malGirisFazlaIzin);
            Preferences.Set("GpsTipi", gpsTipi);
            Preferences.Set("TerminalModeli", terminalModeli);
            Preferences.Set("Yazici1", yazici1);
            Preferences.Set("Yazici2", yazici2);
            Preferences.Set("Dil", dil);
            Preferences.Set("FaturaOnline", faturaOnline);
            Preferences.Set("SiparisOnline", siparisOnline);
            Preferences.Set("TahsilatOnline", tahsilatOnline);
            Preferences.Set("GpsOnline", gpsOnline);
            Preferences.Set("Lokasyonlar", lokasyonlar);
            Preferences.Set("HizliSatisMenuSayisi", hizliSatisMenuSayisi);
            Preferences.Set("ComPort1", comPort1);
            Preferences.Set("ComPort2", comPort2);
            Preferences.Set("IskontoBakiyeLimiti", iskontoBakiyeLimiti);
            Preferences.Set("IskontoSarti", iskontoSarti);
            Preferences.Set("IskontoZorunlu", iskontoZorunlu);
            Preferences.Set("Iskonto1", iskonto1);
            Preferences.Set("Iskonto2", iskonto2);
            Preferences.Set("Iskonto3", iskonto3);
            Preferences.Set("DigerDepolar", digerDepolar);
            Preferences.Set("IskontoBakiyeLimiti2", iskontoBakiyeLimiti2);
            Preferences.Set("IskontoSarti2", iskontoSarti2);
            Preferences.Set("IskontoZorunlu2", iskontoZorunlu2);
            Preferences.Set("Iskonto4", iskonto4);
            Preferences.Set("Iskonto5", iskonto5);
            Preferences.Set("Iskonto6", iskonto6);
            Preferences.Set("AktarimTipi", aktarimTipi);
            Preferences.Set("MalCikisFazlaIzin", malCikisFazlaIzin);
            Preferences.Set("IskontoBakiyeLimiti3", iskontoBakiyeLimiti3);
            Preferences.Set("IskontoSarti3", iskontoSarti3);
            Preferences.Set("IskontoZorunlu3", iskontoZorunlu3);
            Preferences.Set("Iskonto7", iskonto7);
            Preferences.Set("Iskonto8", iskonto8);
            Preferences.Set("Iskonto9", iskonto9);
            Preferences.Set("UzerineEklensin", uzerineEklensin);
            Preferences.Set("AnaBirim", anaBirim);
            Preferences.Set("FaturaDegistirme", faturaDegistirme);
            Preferences.Set("SiparisDegistirme", siparisDegistirme);
            Preferences.Set("IrsaliyeDegistirme", irsaliyeDegistirme);
            Preferences.Set("DatDegistirme", datDegistirme);
            Preferences.Set("TahsilatDegistirme", tahsilatDegistirme);
            Preferences.Set("CariHareketHepsi", cariHareketHepsi);
            Preferences.Set("KasaKoduDovizTipi1", kasaKoduDovizTipi1);
            Preferences.Set("KasaKoduDovizTipi2", kasaKoduDovizTipi2);
            Preferences.Set("KasaKodu2", kasaKodu2);
            Preferences.Set("KasaKoduDovizTipi3", kasaKoduDovizTipi3);
            Preferences.Set("KasaKodu3", kasaKodu3);
            Preferences.Set("KkKasaKoduDovizTipi1", kkKasaKoduDovizTipi1);
            Preferences.Set("KkKasaKoduDovizTipi2", kkKasaKoduDovizTipi2);
            Preferences.Set("KkKasaKodu2", kkKasaKodu2);
            Preferences.Set("KkKasaKoduDovizTipi3", kkKasaKoduDovizTipi3);
            Preferences.Set("KkKasaKodu3", kkKasaKodu3);
            Preferences.Set("CekKasaKoduDovizTipi1", cekKasaKoduDovizTipi1);
            Preferences.Set("CekKasaKoduDovizTipi2", cekKasaKoduDovizTipi2);
            Preferences.Set("CekKasaKodu2", cekKasaKodu2);
            Preferences.Set("CekKasaKoduDovizTipi3", cekKasaKoduDovizTipi3);
            Preferences.Set("CekKasaKodu3", cekKasaKodu3);
            Preferences.Set("SenetKasaKoduDovizTipi1", senetKasaKoduDovizTipi1);
            Preferences.Set("SenetKasaKoduDovizTipi2", senetKasaKoduDovizTipi2);
            Preferences.Set("SenetKasaKodu2", senetKasaKodu2);
            Preferences.Set("SenetKasaKoduDovizTipi3", senetKasaKoduDovizTipi3);
            Preferences.Set("SenetKasaKodu3", senetKasaKodu3);
            Preferences.Set("DigerDepolar2", digerDepolar2);
            Preferences.Set("NegatifMiktar", negatifMiktar);
            Preferences.Set("AndroidStokMenu", androidStokMenu);
            Preferences.Set("StokKisit", stokKisit);
            Preferences.Set("StokSiralamasi", stokSiralamasi);
            Preferences.Set("PlasiyerSiparisDepo", plasiyerSiparisDepo);
            Preferences.Set("AndroidOzelKodu", androidOzelKodu);
            Preferences.Set("KayitEden", kayitEden);
            Preferences.Set("KayitZamani", kayitZamani);
            Preferences.Set("Guncelleyen", guncelleyen);
            Preferences.Set("GuncellemeZamani", guncellemeZamani);
            Preferences.Set("PlasiyerKasaDepo", plasiyerKasaDepo);
            Preferences.Set("Plaka", plaka);
            Preferences.Set("Tckn", tckn);
            Preferences.Set("MesafeZorunlu", mesafeZorunlu);
            Preferences.Set("Mesafe", mesafe);
            Preferences.Set("Yonetici", yonetici);
            Preferences.Set("KoordinatGirebilir", koordinatGirebilir);
            // Stored under its response type, which also sets the Preferences overload used; the
            // routing below compares the same value with 0.
            Preferences.Set("MusteriMi", musteriMi);
            Preferences.Set("MusteriKodu", musteriKodu);

            // LastLoginInfo'yu kaydetmek için bir metot çağrısı
            await SaveLastLoginInfo(_sirketPicker.SelectedItem.ToString(), response.KullaniciAdi);

            
            // A MusteriMi of 0 opens the staff screens, chosen by AcilisMenu and then Acilis; any
            // other value opens the detail page for the customer's own MusteriKodu. PushAsync
            // needs this page to sit inside a NavigationPage.
            if (response.MusteriMi == 0)
            {
                // Exact, case-sensitive string match; any other AcilisMenu value falls through to
                // the Acilis checks below.
                if (response.AcilisMenu == "HIZLISATIS")
                {
                    // Perakende alıcı detaylarını yükle (Hızlı Satış)
                    await LoadMusteriDetails(response.KullaniciAdi, response.LisansNumarasi, response.GpsTakipKodu, _sirketPicker.SelectedItem.ToString(), "PA");

                    // The page receives _musteriDetayModel as it stands after the lookup above,
                    // which is null on a first login if that lookup returned no rows.
                    await Navigation.PushAsync(new Pages.Fatura.HizliSatisFaturaPage(response.KullaniciAdi, response.LisansNumarasi, _sirketPicker.SelectedItem.ToString(), "PA", "0", "PERAKENDE ALICILAR", "", "", "SATIS", "FATURA", "CIKIS", "NORMAL", _musteriDetayModel, true));
                }
                else
                {
                    // Both this value and "KM VE IRSALIYE TAKIP" push the same AracKmGirisi page
                    // with the same arguments; every other Acilis value opens RotaPage.
                    if (response.Acilis == "SADECE KM TAKIP")
                    {
                        await Navigation.PushAsync(new AracKmGirisi(response.KullaniciAdi, response.LisansNumarasi, _sirketPicker.SelectedItem.ToString()));
                    }
                    else if (response.Acilis == "KM VE IRSALIYE TAKIP")
                    {
                        await Navigation.PushAsync(new AracKmGirisi(response.KullaniciAdi, response.LisansNumarasi, _sirketPicker.SelectedItem.ToString()));

                    }
                    else
                    {
                        await Navigation.PushAsync(new RotaPage(response.KullaniciAdi, response.LisansNumarasi, response.GpsTakipKodu, _sirketPicker.SelectedItem.ToString()));
                    }
                }
            }
            else
            {
                // The customer code here is the profile's own MusteriKodu rather than a fixed
                // code, and the plasiyer name is passed on for display on that page.
                await Navigation.PushAsync(new MusteriDetayPage(response.KullaniciAdi, response.LisansNumarasi, response.GpsTakipKodu, _sirketPicker.SelectedItem.ToString(), response.MusteriKodu, response.PlasiyerAdi, "0", "", "", ""));
            }
        }
        else
        {
            // Lists the API address, company and user name so the user can spot a wrong setting;
            // the password is not included.
            await DisplayAlert("Hata",$"Geçersiz kullanıcı adı veya şifre.\n\n" +
                                      $"API URL: {ApiSettingsPage.APIURL}\n" +
                                      $"Şirket: {sirketAdi}\n" +
                                      $"Kullanıcı: {kullaniciAdi}\n\n" +
                                      $"Lütfen bilgilerinizi kontrol edin.", "Tamam");
        }

    }



    /// <summary>
    /// Fetches detail rows for one customer code and keeps the first row in _musteriDetayModel; it
    /// reads the address from the Settings table again instead of ApiSettingsPage.APIURL.
    /// </summary>
    private async Task LoadMusteriDetails(string _kullaniciAdi, string _lisansNumarasi, string _gpsTakipKodu, string _sirketAdi, string _musteriKodu)
    {
        var settings = await App.Database.Table<Settings>().FirstOrDefaultAsync();
        if (settings != null && !string.IsNullOrEmpty(settings.ApiUrl))
        {
            var handler = new HttpClientHandler();

            using (var client = new HttpClient(handler))
            {
                client.BaseAddress = new Uri(settings.ApiUrl);
                // The license number and GPS tracking code go in as default headers on this
                // client, so the detail request carries them in addition to the query string.
                client.DefaultRequestHeaders.Add("LisansNumarasi", _lisansNumarasi);
                client.DefaultRequestHeaders.Add("GpsTakipKodu", _gpsTakipKodu);

                // API URL oluşturuluyor
                var apiUrl = $"api/Musteri/GetMusteriDetayByMusteriKoduAdresKodu?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&musteriKodu={_musteriKodu}&adresKodu={0}";
                // Three query values are escaped, while musteriKodu is inserted as given and the
                // interpolated {0} always produces adresKodu=0, so for the quick-sale call the
                // query ends with "&musteriKodu=PA&adresKodu=0".
                var response = await client.GetAsync(apiUrl);

                if (response.IsSuccessStatusCode)
                {
                    // The JSON is read as a list even though only one customer is used, and
                    // property names are matched ignoring case.
                    var json = await response.Content.ReadAsStringAsync();

                    // Assuming json contains multiple perakende alıcılar data
                    var options = new JsonSerializerOptions
                    {
                        PropertyNameCaseInsensitive = true // Case-insensitive matching for properties
                    };

                    // Deserialize into a list of MusteriDetayModel
                    var musteriDetayList = System.Text.Json.JsonSerializer.Deserialize<List<MusteriDetayModel>>(json, options);

                    // An empty or null list leaves _musteriDetayModel unchanged, so the previous
                    // value, or null on first use, reaches the next page.
                    if (musteriDetayList != null && musteriDetayList.Count > 0)
                    {
                        var musteriDetay = musteriDetayList[0];
                        _musteriDetayModel = musteriDetay;
                    }
                }
                else
                {
                    // Only a non-success status shows this alert; the login flow still continues
                    // to the quick-sale page afterwards.
                    await DisplayAlert("Hata", "Müşteri detayları alınamadı.", "Tamam");
                }
            }
        }
    }



    // LastLoginInfo'yu SQLite'a kaydeden metot
    private async Task SaveLastLoginInfo(string sirketAdi, string kullaniciAdi)
    {
        // Clear the existing data in the database
        await App.Database.DeleteAllAsync<LastLoginInfo>();

        // Create a new instance of LastLoginInfo
        var lastLoginInfo = new LastLoginInfo
        {
            SirketAdi = sirketAdi,
            KullaniciAdi = kullaniciAdi
        };

        // Save to database
        await App.Database.InsertAsync(lastLoginInfo);
    }



    // "Uygulamadan Çık" butonuna tıklanınca çalışacak event handler
    private async void OnUygulamadanCikClicked(object sender, EventArgs e)
    {
        // Kullanıcıya çıkmak istediğinden emin olup olmadığını sorar
        bool answer = await DisplayAlert("Uygulamadan Çık", "Uygulamadan çıkmak istediğinize emin misiniz?", "Evet", "Hayır");

        // KillProcess on the app's own process ID ends it at once, so no later lifecycle callbacks
        // or pending tasks in this process get to run.
        if (answer)
        {
            // Uygulamayı tamamen kapatma
            Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
        }
    }


}
