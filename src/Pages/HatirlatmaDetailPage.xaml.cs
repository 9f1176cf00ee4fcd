/*
 * Creates or edits a reminder record (HatirlatmaModel) on a remote API. Each constructor stores
 * the credential triple and the model, binds the page to the model, and starts an unawaited load.
 * That load reads the API base URL from the local Settings table, fetches the customer list into
 * Musteriler for the picker, and fills the date, note and switch controls. OnSaveClicked copies
 * the control values back into the model and stamps its update fields. It then sends the model as
 * JSON, with PUT in edit mode or POST otherwise. On success it calls the caller's callback and
 * pops the page.
 */
using MideTra.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.Maui.Storage;


namespace MideTra.Pages
{
    public partial class HatirlatmaDetailPage : ContentPage
    {
        /// <summary>
        /// Credential triple sent as query parameters on both the customer-list request and the
        /// save request, each escaped and with null sent as an empty value.
        /// </summary>
        private readonly string _kullaniciAdi;
		private readonly string _lisansNumarasi;
		private readonly string _sirketAdi;

        /// <summary>
        /// The page's BindingContext, changed in place by OnSaveClicked and then serialized and
        /// passed to the save callback.
        /// </summary>
        private readonly HatirlatmaModel _hatirlatma;
        /// <summary>
        /// Chooses between PUT to UpdateHatirlatma with the model's ID and POST to AddHatirlatma,
        /// and decides whether a customer pick is required on save.
        /// </summary>
        private readonly bool _isEditMode;
        /// <summary>
        /// Invoked only after the server reports success, just before the page is popped.
        /// </summary>
        private readonly Action<HatirlatmaModel> _onHatirlatmaSaved;
        /// <summary>
        /// Assigned asynchronously after the constructor returns, and stays null if Settings has no
        /// URL.
        /// </summary>
        private string _apiUrl;
        /// <summary>
        /// The same collection instance becomes the picker's ItemsSource, and it is cleared and
        /// refilled on each successful load.
        /// </summary>
        public ObservableCollection<MusteriDetayModelKodUnvan> Musteriler { get; set; } = new ObservableCollection<MusteriDetayModelKodUnvan>();
        public HatirlatmaDetailPage(HatirlatmaModel hatirlatma, bool isEditMode, Action<HatirlatmaModel> onHatirlatmaSaved, string kullaniciAdi,
            string lisansNumarasi, string sirketAdi)
        {
            _kullaniciAdi = kullaniciAdi;
            _lisansNumarasi = lisansNumarasi;
            _sirketAdi = sirketAdi;

            InitializeComponent();
            _hatirlatma = hatirlatma;
            _isEditMode = isEditMode;

            _onHatirlatmaSaved = onHatirlatmaSaved;

            // Set after InitializeComponent so the XAML bindings resolve against this model.
            BindingContext = _hatirlatma;

            // Not awaited, because a constructor cannot await, so the URL, customers and control
            // values arrive after the constructor returns.
            LoadSettingsAndInitialize();
        }
        public HatirlatmaDetailPage(HatirlatmaModel hatirlatma, bool isEditMode, Action<HatirlatmaModel> onHatirlatmaSaved, string kullaniciAdi,string lisansNumarasi, string sirketAdi, string musteriKodu)
        {
			_kullaniciAdi= kullaniciAdi;
			_lisansNumarasi= lisansNumarasi;
			_sirketAdi= sirketAdi;

			InitializeComponent();
            _hatirlatma = hatirlatma;
            _isEditMode = isEditMode;
            _onHatirlatmaSaved = onHatirlatmaSaved;
            // Written before loading so the later lookup selects this customer. In non-edit mode,
            // save still reads the picker's SelectedItem, so it only succeeds if this code matched
            // a loaded customer.
            _hatirlatma.MUSTERIKODU = musteriKodu;


            BindingContext = _hatirlatma;

            LoadSettingsAndInitializeMusteri();
			// Runs at once, before the asynchronous load finishes, so the user can never change
			// the preset customer.
			MusteriKoduPicker.IsEnabled = false;
			
        }
		
        protected override void OnAppearing()
        {
            base.OnAppearing();

        }

        private async void LoadSettingsAndInitialize()
        {
            _apiUrl = await GetApiUrl();
            // GetApiUrl has already shown the alert, so returning here leaves the switch, picker
            // and controls unfilled.
            if (_apiUrl == null)
            {
                return;
            }

            // Default for a new reminder; in edit mode the stored flag below replaces it.
            AktifSwitch.IsToggled = true;

            await LoadMusteriler();

            if (_isEditMode && _hatirlatma != null)
            {
                // Müşteri seçimini yap
                var selectedmusteri = Musteriler.FirstOrDefault(m => m.MusteriKodu == _hatirlatma.MUSTERIKODU);
                // If the code is not in the loaded list, or the list failed to load, the picker
                // keeps no selection.
                if (selectedmusteri != null)
                {
                    MusteriKoduPicker.SelectedItem = selectedmusteri;
                }

                // A null date falls back to the current time, so a reminder with no TARIH opens on
                // today.
                TarihPicker.Date = _hatirlatma.TARIH ?? DateTime.Now;
                AciklamaEditor.Text = _hatirlatma.ACIKLAMA;
                // AKTIF is nullable and null counts as 0, so only a stored 1 turns the switch on.
                AktifSwitch.IsToggled = _hatirlatma.AKTIF.GetValueOrDefault() == 1;
            }
        }


        /// <summary>
        /// Restores the stored customer, date and note whether or not edit mode is set, and the
        /// Aktif flag only in edit mode, so a new reminder stays active. This is the only path
        /// where a prefilled reminder's fields reach the controls.
        /// </summary>
        private async void LoadSettingsAndInitializeMusteri()
        {
            _apiUrl = await GetApiUrl();
            if (_apiUrl == null)
            {
                return;
            }

            AktifSwitch.IsToggled = true;

            await LoadMusteriler();

            // Müşteri seçimini yap
            var selectedmusteri = Musteriler.FirstOrDefault(m => m.MusteriKodu == _hatirlatma.MUSTERIKODU);
            if (selectedmusteri != null)
            {
                MusteriKoduPicker.SelectedItem = selectedmusteri;
            }

            TarihPicker.Date = _hatirlatma.TARIH ?? DateTime.Now;
            AciklamaEditor.Text = _hatirlatma.ACIKLAMA;
            if (_isEditMode)
                AktifSwitch.IsToggled = _hatirlatma.AKTIF.GetValueOrDefault() == 1;

        }

        // API URL'ini veritabanından al
        private async Task<string> GetApiUrl()
        {
            // Only the first row of the local Settings table is consulted.
            var settings = await App.Database.Table<Settings>().FirstOrDefaultAsync();
            if (settings == null || string.IsNullOrEmpty(settings.ApiUrl))
            {
                await DisplayAlert("Hata", "API URL bilgisi alınamadı. Lütfen ayarları kontrol ediniz.", "Tamam");
                return null; // API URL yoksa işlemi durdur
            }
            return settings.ApiUrl;
        }


        private async Task LoadMusteriler()
        {
            try
            {
                var handler = new HttpClientHandler();

                using (var client = new HttpClient(handler))
                {
                    var response = await client.GetAsync($"{_apiUrl}/api/Musteri/GetMusterilerKodUnvan?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}");

                    // On a non-success status the previous Musteriler contents are kept and
                    // ItemsSource is not reassigned.
                    if (response.IsSuccessStatusCode)
                    {
                        // JSON'dan dönüştürülen nesne listesini alıyoruz
                        var jsonString = await response.Content.ReadAsStringAsync();
                        // Case-insensitive matching lets camel-case JSON names bind to the model's
                        // properties; the ignore condition only applies when writing, so it has no
                        // effect on this read.
                        var options = new JsonSerializerOptions
                        {
                            PropertyNameCaseInsensitive = true, // Büyük-küçük harf duyarlılığını kaldırıyoruz
                            DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull // Boş değerleri görmezden geliyoruz
                        };

                        var musterilerList = JsonSerializer.Deserialize<List<MusteriDetayModelKodUnvan>>(jsonString, options);

                        // Cleared only after the body is read; if deserialization throws, the
                        // catch shows an alert and the old list stays.
                        Musteriler.Clear();

                        if (musterilerList != null)
                        {
                            foreach (var musteri in musterilerList)
                            {
                                // Null array entries are skipped so the picker never holds a null
                                // item.
                                if (musteri != null)
                                {
                                    Musteriler.Add(musteri);
                                }
                            }
                        }

                        // Picker için ItemSource ve ItemDisplayBinding'i ayarlıyoruz
                        MusteriKoduPicker.ItemsSource = Musteriler;
                        // The picker shows Unvan while SelectedItem stays the whole object, from
                        // which MusteriKodu is read on save.
                        MusteriKoduPicker.ItemDisplayBinding = new Binding("Unvan");

                    }
                    else
                    {
                        await DisplayAlert("Hata", "Müşteri listesi alınamadı.", "Tamam");
                    }
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Hata", $"Müşteri listesi yüklenemedi: {ex.Message}", "Tamam");
            }
        }

        private async void OnSaveClicked(object sender, EventArgs e)
        {
            // Only new reminders require a picked customer; in edit mode the model keeps its
            // existing MUSTERIKODU whatever the picker shows.
            if (!_isEditMode)
            {
                var selectedMusteri = MusteriKoduPicker.SelectedItem as MusteriDetayModelKodUnvan;
                if (selectedMusteri != null)
                {
                    _hatirlatma.MUSTERIKODU = selectedMusteri.MusteriKodu;
                }
                else
                {
                    await DisplayAlert("Hata", "Lütfen bir müşteri seçiniz.", "Tamam");
                    return;
                }


            }

            // Control values overwrite the model fields here, so a failed save still leaves the
            // model holding the edited values.
            _hatirlatma.TARIH = TarihPicker.Date;
            _hatirlatma.ACIKLAMA = AciklamaEditor.Text;
			// The switch is stored as 1 or 0 to match the integer AKTIF field.
			_hatirlatma.AKTIF = AktifSwitch.IsToggled ? 1 : 0;

			_hatirlatma.TERMINALID = 0;
			// Falls back to "0" when no PlasiyerKodu preference has been stored.
			_hatirlatma.GUNCELLEYEN = Preferences.Default.Get("PlasiyerKodu", "0");
			_hatirlatma.GUNCELLEMEZAMANI = DateTime.Now;

			// The whole model is serialized, including the ID and update stamps set just above,
			// using default property names.
			var content = new StringContent(JsonSerializer.Serialize(_hatirlatma), Encoding.UTF8, "application/json");

            string requestUrl = _isEditMode
                ? $"{_apiUrl}/api/Hatirlatma/UpdateHatirlatma?id={_hatirlatma.ID}&kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}"
                : $"{_apiUrl}/api/Hatirlatma/AddHatirlatma?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}";

            try
            {
                var handler = new HttpClientHandler();

                using (var client = new HttpClient(handler))
                {
                    HttpResponseMessage response;
                    if (_isEditMode)
                    {
                        response = await client.PutAsync(requestUrl, content); // Güncelleme işlemi
                    }
                    else
                    {
                        response = await client.PostAsync(requestUrl, content); // Yeni ekleme işlemi
                    }

                    // Read before the status check so the body can be shown in either the success
                    // or the error alert.
                    var responseString = await response.Content.ReadAsStringAsync(); // Yanıtı oku

                    if (response.IsSuccessStatusCode)
                    {
                        if (!_isEditMode)
                        {
                            // Yanıt başarılıysa ve yeni ekleme ise, ID'yi al
                            var jsonResponse = System.Text.Json.JsonSerializer.Deserialize<HatirlatmaResponse>(responseString, new System.Text.Json.JsonSerializerOptions
                            {
                                PropertyNameCaseInsensitive = true
                            });

                            // A body that deserializes to null shows an alert and returns without
                            // the callback or a pop, even though the status was a success;
                            // malformed JSON throws instead and reaches the outer catch.
                            if (jsonResponse != null)
                            {
                                // The server-assigned ID is stored so the callback receives the
                                // saved record with its new ID.
                                _hatirlatma.ID = jsonResponse.Id; // ID'yi hatırlatma modeline set et
                                await DisplayAlert("Başarılı", jsonResponse.Message, "Tamam");
                            }
                            else
                            {
                                await DisplayAlert("Hata", "Sunucudan gelen yanıt çözümlenemedi.", "Tamam");
                                return;
                            }
                        }
                        else
                        {
                            // Güncelleme yapıldıysa sadece mesajı göster
                            await DisplayAlert("Başarılı", responseString, "Tamam");
                        }

                        // Runs before the pop, so the caller sees the updated model while this
                        // page is still on the stack.
                        _onHatirlatmaSaved?.Invoke(_hatirlatma);
                        await Navigation.PopAsync();
                    }
                    else
                    {
                        // The page stays open with the user's input, so the save can be retried.
                        await DisplayAlert("Hata", $"Kaydetme işlemi sırasında bir hata oluştu: {responseString}", "Tamam");
                    }
                }
            }
            catch (Exception ex)
            {
                // Network failures and JSON parse errors both end here and leave the page open.
                await DisplayAlert("Hata", $"Bir hata oluştu: {ex.Message}", "Tamam");
            }
        }



        private async void OnCancelClicked(object sender, EventArgs e)
        {
            // Leaves without a request or the callback.
            await Navigation.PopAsync();
        }
    }

    /// <summary>
    /// Shape of the AddHatirlatma reply, matched case-insensitively; Id is copied into the model
    /// and Message is shown to the user.
    /// </summary>
    public class HatirlatmaResponse
    {
        public string Message { get; set; }
        public int Id { get; set; }
    }
}
