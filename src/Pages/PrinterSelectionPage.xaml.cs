/*
 * Lists the device's paired Bluetooth devices in a picker and pre-selects the printer name stored
 * in the local database. When Print is tapped, it fetches this document's collection lines from
 * the web API, builds a plain-text receipt and stores the chosen printer name. It then writes the
 * receipt to the printer over an RFCOMM socket. After a successful write it reports the print to
 * the API and, if the TahsilatImza preference is set, opens the signature page. The document and
 * customer values passed to the constructor are kept in fields and reused in the receipt text, the
 * API query strings and the signature page.
 */
using MideTra.Models;
using System.Text;
using Android.Bluetooth;
using Microsoft.Maui.Controls;
using System.Net.Http.Json;

namespace MideTra.Pages
{
    public partial class PrinterSelectionPage : ContentPage
    {
        private BluetoothAdapter _bluetoothAdapter;
        private BluetoothSocket _bluetoothSocket;
        /// <summary>
        /// Set once in the constructor and read by the receipt builder, both API calls and the
        /// signature page navigation.
        /// </summary>
        private string _evrakSeri;
        private string _evrakSira;
        private string _musteriKodu;
        private string _unvan;
        private string _adres;
        private string _ilIlce;
        private string _evrakTipi;
        private string _normalIade;
        private string _kullaniciAdi;
        private string _lisansNumarasi;
        private string _sirketAdi;

        // Bu sayfaya gönderilen parametreler
        public PrinterSelectionPage(string kullaniciAdi, string lisansNumarasi, string sirketAdi, string evrakSeri, string evrakSira, string evrakTipi, string normalIade,string musteriKodu, string unvan,string adres,string ilIlce)
        {
            InitializeComponent();

            // Bu sayfaya parametreler atanıyor
            _evrakSeri = evrakSeri;
            _evrakSira = evrakSira;
            _normalIade = normalIade;
            _evrakTipi = evrakTipi;
            _kullaniciAdi = kullaniciAdi;
            _lisansNumarasi = lisansNumarasi;
            _sirketAdi = sirketAdi;
            _musteriKodu = musteriKodu;
            _unvan = unvan;
            _adres = adres;
            _ilIlce = ilIlce;


            _bluetoothAdapter = BluetoothAdapter.DefaultAdapter;

            // With no adapter or Bluetooth off, the constructor stops here, so the picker stays
            // empty and the last printer is not loaded.
            if (_bluetoothAdapter == null || !_bluetoothAdapter.IsEnabled)
            {
                // Bluetooth adaptör yoksa veya Bluetooth kapalıysa bu işlemi iptal et.
                DisplayAlert("Hata", "Bluetooth etkin değil. Lütfen Bluetooth'u açın.", "Tamam");
                return;
            }

            // Only device names go to the picker. PrintReceipt looks the device up again by name,
            // so if two paired devices share a name, the first match is used.
            var printers = _bluetoothAdapter.BondedDevices
                .Select(d => d.Name)
                .ToList();

            PrinterPicker.ItemsSource = printers;

            LoadLastUsedPrinterInfo();  // Son yazıcı bilgilerini yükle
        }

        // Son kullanılan yazıcı bilgilerini yükleme
        private async Task LoadLastUsedPrinterInfo()
        {
            // SaveLastUsedPrinterInfo keeps this table at one row, so the first row is the most
            // recent printer.
            var lastPrinter = await App.Database.Table<LastUsedPrinter>().FirstOrDefaultAsync();
            if (lastPrinter != null)
            {
                // The selection is set on the main thread because the code runs after an await and
                // changes a UI control.
                Device.BeginInvokeOnMainThread(() =>
                {
                    PrinterPicker.SelectedItem = lastPrinter.YaziciAdi;
                });
            }
        }

        // Yazıcı bilgilerini veritabanına kaydetme
        private async Task SaveLastUsedPrinterInfo(string yaziciAdi)
        {
            // Clearing the table before inserting keeps exactly one saved printer row.
            await App.Database.DeleteAllAsync<LastUsedPrinter>();

            var lastUsedPrinter = new LastUsedPrinter
            {
                YaziciAdi = yaziciAdi,    // Sadece yazıcı adı
            };

            await App.Database.InsertAsync(lastUsedPrinter);
        }

        private async void OnPrintClicked(object sender, EventArgs e)
        {
            var selectedPrinter = PrinterPicker.SelectedItem?.ToString();
            var templateType = TemplatePicker.SelectedItem?.ToString();

            // Both a printer and a template must be chosen before any network or Bluetooth work
            // starts.
            if (string.IsNullOrEmpty(selectedPrinter) || string.IsNullOrEmpty(templateType))
            {
                await DisplayAlert("Hata", "Lütfen yazıcıyı ve şablonu seçin.", "Tamam");
                return;
            }

            // A failed or empty fetch gives an empty list, and the receipt is still printed with
            // only the header and footer.
            var satirlar = await LoadTahsilatSatirlari();
            string receiptContent = GenerateReceiptContent(satirlar, templateType);

            // The printer is saved before printing, so it is remembered even if the print then
            // fails.
            await SaveLastUsedPrinterInfo(selectedPrinter.ToString());

            // PrintReceipt catches its own errors and shows its own alerts.
            PrintReceipt(selectedPrinter, receiptContent);
        }

        private string GenerateReceiptContent(List<TahsilatMasrafModel> satirlar, string templateType)
        {

            var receiptContent = new StringBuilder();
            receiptContent.AppendLine("TAHSİLAT MAKBUZU");
            // AppendLine plus the extra "\r\n" leaves a blank line after each header field.
            receiptContent.AppendLine($"Musteri Kodu: {_musteriKodu}\r\n");
            receiptContent.AppendLine($"Unvan: {_unvan}\r\n");
            receiptContent.AppendLine($"Adres: {_adres}\r\n");
            receiptContent.AppendLine($"İl/İlçe: {_ilIlce}\r\n");
            receiptContent.AppendLine($"Evrak Seri: {_evrakSeri} \r\n");
            receiptContent.AppendLine($"Evrak Sıra: {_evrakSira} \r\n");
            receiptContent.AppendLine($"Tarih: {DateTime.Now:yyyy-MM-dd HH:mm:ss}" + "\r\n");
            receiptContent.AppendLine(new string('-', 40) + "\r\n");

            foreach (var satir in satirlar)
            {
                // Alacak is formatted with the current culture's currency format, so the symbol
                // and decimal separator follow the device's locale.
                receiptContent.AppendLine($"{satir.Aciklama} {satir.Alacak:C}" + "\r\n");
            }

            receiptContent.AppendLine(new string('-', 40) + "\r\n");
            // The collector name comes from the first line only; with no lines the value after the
            // label is empty.
            receiptContent.AppendLine($"Tahsilatı Yapan: {satirlar.FirstOrDefault()?.KullaniciAdi}" + "\r\n");
            receiptContent.AppendLine(new string('-', 40) + "\r\n");
            receiptContent.AppendLine(new string('-', 40) + "\r\n");
            receiptContent.AppendLine(new string('-', 40) + "\r\n");
            receiptContent.AppendLine(new string('-', 40) + "\r\n");
            
            return receiptContent.ToString();
        }

        // The saved lines of this document, read as TahsilatMasrafPage lists them.
        private async Task<List<TahsilatMasrafModel>> LoadTahsilatSatirlari()
        {
            try
            {
                using (var client = new HttpClient())
                {
                    // Identity parameters are URL-escaped, and null values are sent as empty
                    // strings.
                    var response = await client.GetAsync($"{ApiSettingsPage.APIURL}/api/Tahsilat/GetTahsilatMasrafBySeriSira?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&evrakSeri={_evrakSeri}&evrakSiraNo={_evrakSira}&musteriKodu={_musteriKodu}");
                    if (response.IsSuccessStatusCode)
                    {
                        // A null JSON body becomes an empty list. A non-success status skips this
                        // and falls through to the empty list at the end without an alert.
                        return await response.Content.ReadFromJsonAsync<List<TahsilatMasrafModel>>() ?? new List<TahsilatMasrafModel>();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception is reported to the user, and the method still returns an empty
                // list instead of throwing.
                await DisplayAlert("Hata", "Liste yüklenemedi: " + ex.Message, "Tamam");
            }
            return new List<TahsilatMasrafModel>();
        }

        private async Task<bool> SetEvrakYazdirildi(string kullaniciAdi, string lisansNumarasi, string sirketAdi, string evrakSeri, string evrakSira, string evrakTipi, string normalIade)
        {
            using (var handler = new HttpClientHandler())
            {
                // The server certificate is accepted only when the platform reports no SSL policy
                // errors.
                handler.ServerCertificateCustomValidationCallback = (message, cert, chain, errors) => errors == System.Net.Security.SslPolicyErrors.None;

                using (HttpClient client = new HttpClient(handler)) // HttpClient'ı burada kullanıyoruz
                {
                    // Yazdırma bilgisi için URL oluşturuyoruz
                    string yazdirmaUrl = $"{ApiSettingsPage.APIURL}/api/Tahsilat/SetEvrakYazdirildi?" +
                                         $"kullaniciAdi={Uri.EscapeDataString(kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(sirketAdi ?? string.Empty)}&evrakSeri={Uri.EscapeDataString(evrakSeri ?? string.Empty)}&evrakSira={Uri.EscapeDataString(evrakSira ?? string.Empty)}&evrakTipi={Uri.EscapeDataString(evrakTipi ?? string.Empty)}&normalIade={Uri.EscapeDataString(normalIade ?? string.Empty)}";

                    try
                    {
                        // API'ye yapılacak POST isteği
                        HttpResponseMessage response = await client.PostAsync(yazdirmaUrl, null);

                        // True means any 2xx status. Other statuses and HttpRequestException
                        // return false, while other exception types reach PrintReceipt's catch.
                        if (response.IsSuccessStatusCode)
                        {
                            // Final başarılı mesajını burada gösteriyoruz
                            Console.WriteLine("Evrak yazdırma bilgisi başarıyla güncellendi.");
                            return true;
                        }
                        else
                        {
                            Console.WriteLine("API Hata: " + response.ReasonPhrase);
                            return false;
                        }
                    }
                    catch (HttpRequestException httpEx)
                    {
                        Console.WriteLine("Bağlantı hatası: " + httpEx.Message);
                        return false;
                    }
                }
            }
        }
        private async void PrintReceipt(string printerName, string content)
        {
            try
            {
                // The device is found by its name as shown in the picker.
                var device = _bluetoothAdapter.BondedDevices.FirstOrDefault(d => d.Name == printerName);
                if (device == null)
                {
                    await DisplayAlert("Hata", "Yazıcı bulunamadı.", "Tamam");
                    return;
                }

                // The first service UUID the device reports is used. If the device reports none,
                // an exception is thrown and handled by the catch below.
                _bluetoothSocket = device.CreateRfcommSocketToServiceRecord(device.GetUuids()[0].Uuid);
                await _bluetoothSocket.ConnectAsync();

                var outputStream = _bluetoothSocket.OutputStream;
                // The text first goes through ConvertTurkishCharacters. Any character still
                // outside ASCII becomes '?' under Encoding.ASCII.
                byte[] data = Encoding.ASCII.GetBytes(MideTra.Platforms.Android.BluetoothPrinterHelper.ConvertTurkishCharacters(content));
                await outputStream.WriteAsync(data, 0, data.Length);
                // Only the stream is closed here; the socket itself is closed in the finally
                // block.
                outputStream.Close();

                // The success alert appears before the API is told. An API failure therefore shows
                // a second, warning alert rather than undoing the print.
                await DisplayAlert("Başarılı", "Yazdırma işlemi tamamlandı.", "Tamam");

                // API'ye yazdırma bilgisini gönder
                var apiResult = await SetEvrakYazdirildi(_kullaniciAdi, _lisansNumarasi, _sirketAdi, _evrakSeri, _evrakSira, _evrakTipi, _normalIade);

                if (!apiResult)
                {
                    await DisplayAlert("Uyarı", "Yazdırma işlemi Başarılı, ancak yazdırma durumu API'ye bildirilemedi.", "Tamam");
                }

                // The login's TahsilatImza asks for the customer's signature on the printed receipt.
                if (Preferences.Default.Get("TahsilatImza", false))
                    await Navigation.PushAsync(new SignaturePage(_kullaniciAdi, _lisansNumarasi, _sirketAdi, _evrakSeri, long.Parse(_evrakSira), Preferences.Default.Get("PlasiyerKodu", ""), _evrakTipi, _normalIade, _musteriKodu));
            }
            catch (Exception ex)
            {
                // Errors from finding the device, connecting, writing, the API call or navigation
                // all end up in this one alert.
                await DisplayAlert("Hata", $"Yazdırma işlemi sırasında bir hata oluştu: {ex.Message}", "Tamam");
            }
            finally
            {
                // The null check covers the case where no socket has been created on this page
                // yet, for example when the device was not found.
                _bluetoothSocket?.Close();
            }
        }
    }
}
