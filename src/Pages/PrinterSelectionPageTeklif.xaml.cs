/*
 * Shows the bonded Bluetooth printers, prints a quotation receipt as plain text, reports the
 * printed state to the server, and can also print a bundled image as ESC/POS raster data. The
 * constructor stores everything it is given and fills the picker with printer names.
 * OnPrintClicked builds the text with GenerateReceiptContent, sends it through PrintReceipt, then
 * stores the chosen printer name for next time. PrintReceipt and OnEInvoicePrintClicked both open
 * an RFCOMM socket in the shared _bluetoothSocket field and close it in their finally blocks.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using Android.OS;
using Java.Lang;
using MideTra.Models;
using Android.Bluetooth;
using Microsoft.Maui.Storage;

namespace MideTra.Pages;

public partial class PrinterSelectionPageTeklif : ContentPage
{
    /// <summary>
    /// Taken from BluetoothAdapter.DefaultAdapter in the constructor; both print paths look up the
    /// paired device by name through it.
    /// </summary>
    private BluetoothAdapter _bluetoothAdapter;
    /// <summary>
    /// Holds the current printer connection; each print method closes and nulls it in finally, so
    /// it stays null between prints.
    /// </summary>
    private BluetoothSocket _bluetoothSocket;

    private MusteriDetayModel _musteriDetay; // Müşteri detayı modelini tutacak

    private DateTime _evrakTarihi;

    /// <summary>
    /// Totals come from the caller and are printed exactly as passed; nothing in this page
    /// recomputes them from the lines.
    /// </summary>
    private double _iskontosuzAraToplam;
    private double _araToplam;
    private double _iskontoToplami;
    private double _kdvToplami;
    private double _genelToplam;

    /// <summary>
    /// These document keys are printed on the receipt and also sent to SetEvrakYazdirildi once
    /// printing succeeds.
    /// </summary>
    private string _evrakSeri;
    private long _evrakSira;
    private string _alisSatisTipi;
    private string _evrakTipi;
    private string _normalIade;

    /// <summary>
    /// Sent only as query parameters of the printed-state API call.
    /// </summary>
    private string _kullaniciAdi;
    private string _lisansNumarasi;
    private string _sirketAdi;

    private ObservableCollection<TeklifDetayModel> _eklenenSatirlar;

    /// <summary>
    /// The picker holds device names as strings, so the saved printer and the later device lookup
    /// are both matched by name.
    /// </summary>
    public PrinterSelectionPageTeklif(string kullaniciAdi, string lisansNumarasi, string sirketAdi, string evrakSeri, long evrakSira, string alisSatisTpi, string evrakTipi, string normalIade, MusteriDetayModel musteriDetay, double iskontosuzAraToplam, double araToplam, double iskontoToplami, double kdvToplami, double genelToplam, DateTime evrakTarihi, ObservableCollection<TeklifDetayModel> eklenenSatirlar)
    {
        InitializeComponent();

        _musteriDetay = musteriDetay; // Müşteri detayı modelini al
        _iskontosuzAraToplam = iskontosuzAraToplam; // Ara toplamı model üzerinden al
        _araToplam = araToplam; // Ara toplamı model üzerinden al
        _iskontoToplami = iskontoToplami; // İskonto toplamını model üzerinden al
        _kdvToplami = kdvToplami; // KDV toplamını model üzerinden al
        _genelToplam = genelToplam; // Genel toplamı model üzerinden al
        _evrakSeri = evrakSeri;
        _evrakSira = evrakSira;
        _alisSatisTipi = alisSatisTpi;
        _normalIade = normalIade;
        _evrakTipi = evrakTipi;

        _kullaniciAdi = kullaniciAdi;
        _lisansNumarasi = lisansNumarasi;
        _sirketAdi = sirketAdi;

        _evrakTarihi = evrakTarihi;
        _eklenenSatirlar = eklenenSatirlar;

        // Bluetooth cihazlarını alma işlemi
        _bluetoothAdapter = BluetoothAdapter.DefaultAdapter;

        // With Bluetooth off or absent, the constructor stops here: the picker stays empty and the
        // last-used printer is not loaded.
        if (_bluetoothAdapter == null || !_bluetoothAdapter.IsEnabled)
        {
            DisplayAlert("Hata", "Bluetooth etkin değil. Lütfen Bluetooth'u açın.", "Tamam");
            return;
        }

        var bondedDevices = _bluetoothAdapter.BondedDevices.Select(d => d.Name).ToList();
        PrinterPicker.ItemsSource = bondedDevices;

        // En son kullanılan yazıcıyı seç
        LoadLastUsedPrinterInfo();
    }

    /// <summary>
    /// Reads the single stored row and selects its name in the picker; the UI update goes through
    /// the main thread because it follows an await.
    /// </summary>
    private async Task LoadLastUsedPrinterInfo()
    {
        var lastPrinter = await App.Database.Table<LastUsedPrinter>().FirstOrDefaultAsync();
        if (lastPrinter != null)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                PrinterPicker.SelectedItem = lastPrinter.YaziciAdi;
            });
        }
    }

    /// <summary>
    /// Deleting every row before inserting keeps the table at one row, which is what
    /// FirstOrDefaultAsync in LoadLastUsedPrinterInfo relies on.
    /// </summary>
    private async Task SaveLastUsedPrinterInfo(string yaziciAdi)
    {
        // En son kullanılan yazıcıyı veritabanına kaydetme işlemi
        await App.Database.DeleteAllAsync<LastUsedPrinter>(); // Önceki kaydı temizler
        var lastPrinter = new LastUsedPrinter { YaziciAdi = yaziciAdi };
        await App.Database.InsertAsync(lastPrinter);
    }

    /// <summary>
    /// Both a printer and a template must be selected; the template text picks the receipt layout.
    /// </summary>
    private async void OnPrintClicked(object sender, EventArgs e)
    {
        string yazici = PrinterPicker.SelectedItem?.ToString();
        string templateType = TemplatePicker.SelectedItem?.ToString();
        if (string.IsNullOrEmpty(yazici) || string.IsNullOrEmpty(templateType))
        {
            await DisplayAlert("Hata", "Lütfen yazıcıyı ve şablonu seçin.", "Tamam");
            return;
        }

        // Eklenen teklif satırlarını alın
        var satirlar = _eklenenSatirlar.ToList();

        // An empty quotation is rejected before any connection is opened.
        if (satirlar == null || !satirlar.Any())
        {
            await DisplayAlert("Hata", "Teklif satırları yüklenemedi veya boş.", "Tamam");
            return;
        }

        // Müşteri detaylarını ve diğer bilgileri kullanarak fiş içeriğini oluşturun
        string receiptContent = GenerateReceiptContent(satirlar, templateType);

        // Yazdırma işlemi
        PrintReceipt(yazici, receiptContent);

        // PrintReceipt is async void, so this runs as soon as PrintReceipt reaches its first
        // await, whatever the print result turns out to be.
        await SaveLastUsedPrinterInfo(yazici.ToString());
    }


    /// <summary>
    /// Needed because Encoding.ASCII turns every non-ASCII character into '?'; only these twelve
    /// Turkish letters are mapped, so any other non-ASCII character still prints as '?'.
    /// </summary>
    private string ConvertTurkishCharacters(string input)
    {
        return input
            .Replace("ç", "c")
            .Replace("Ç", "C")
            .Replace("ğ", "g")
            .Replace("Ğ", "G")
            .Replace("ı", "i")
            .Replace("İ", "I")
            .Replace("ö", "o")
            .Replace("Ö", "O")
            .Replace("ş", "s")
            .Replace("Ş", "S")
            .Replace("ü", "u")
            .Replace("Ü", "U");
    }

    /// <summary>
    /// Reports the printed state with a POST whose body is empty; every value goes in the query
    /// string, with null strings sent as empty and evrakSira as plain digits.
    /// </summary>
    private async Task<bool> SetEvrakYazdirildi(string kullaniciAdi, string lisansNumarasi, string sirketAdi, string evrakSeri, long evrakSira, string alisSatisTipi, string evrakTipi, string normalIade)
    {
        // The callback accepts the certificate only when the platform reports no SSL policy
        // errors.
        using var handler = new HttpClientHandler
        {
            ServerCertificateCustomValidationCallback = (message, cert, chain, errors) => errors == System.Net.Security.SslPolicyErrors.None
        };
        using var client = new HttpClient(handler);

        // API URL'sini ve parametreleri oluşturuyoruz
        string url = $"{ApiSettingsPage.APIURL}/api/Teklif/SetEvrakYazdirildi?" +
                     $"kullaniciAdi={System.Uri.EscapeDataString(kullaniciAdi ?? string.Empty)}&lisansNumarasi={System.Uri.EscapeDataString(lisansNumarasi ?? string.Empty)}&sirketAdi={System.Uri.EscapeDataString(sirketAdi ?? string.Empty)}&evrakSeri={System.Uri.EscapeDataString(evrakSeri ?? string.Empty)}&evrakSira={evrakSira}&alisSatisTipi={System.Uri.EscapeDataString(alisSatisTipi ?? string.Empty)}&evrakTipi={System.Uri.EscapeDataString(evrakTipi ?? string.Empty)}&normalIade={System.Uri.EscapeDataString(normalIade ?? string.Empty)}";

        try
        {
            // A non-success status returns false, and so does an HttpRequestException; any other
            // exception, such as a timeout, reaches the catch in PrintReceipt.
            var response = await client.PostAsync(url, null);

            if (response.IsSuccessStatusCode)
            {
                System.Console.WriteLine("Evrak yazdırma bilgisi başarıyla güncellendi.");
                return true;
            }
            else
            {
                System.Console.WriteLine("API Hata: " + response.ReasonPhrase);
                return false;
            }
        }
        catch (HttpRequestException httpEx)
        {
            System.Console.WriteLine("Bağlantı hatası: " + httpEx.Message);
            return false;
        }
    }

    /// <summary>
    /// Builds the text for the printer; every line already ends in "\r\n", and AppendLine adds one
    /// more line break.
    /// </summary>
    private string GenerateReceiptContent(List<TeklifDetayModel> satirlar, string templateType)
    {
        var content = new System.Text.StringBuilder();
        // "40 Kolon" gives 40 columns; any other value gives 120, and a value other than the two
        // known names prints no item rows at all.
        int lineWidth = templateType == "40 Kolon" ? 40 : 120;

        // Başlık ve Müşteri Bilgileri
        content.AppendLine("             TEKLIF BELGESI             \r\n");
        content.AppendLine($"Müşteri Unvanı: {_musteriDetay.Unvan}\r\n");
        content.AppendLine($"Müşteri Kodu  : {_musteriDetay.MusteriKodu}\r\n");
        content.AppendLine($"Adres         : {_musteriDetay.Adres}\r\n");
        content.AppendLine($"İl/İlçe       : {_musteriDetay.Il}/{_musteriDetay.Ilce}\r\n");
        // Previous balance is the current balance minus this document's total, for example 1500 -
        // 400 prints 1,100.00 under N2 formatting in the current culture.
        content.AppendLine($"Önceki Bakiye : {(_musteriDetay.BAKIYE - _genelToplam):N2}\r\n");
        content.AppendLine($"Bakiye        : {_musteriDetay.BAKIYE:N2}\r\n");
        content.AppendLine($"Evrak Seri    : {_evrakSeri}\r\n");
        content.AppendLine($"Evrak Sıra    : {_evrakSira}\r\n");
        content.AppendLine($"Tarih         : {_evrakTarihi:dd.MM.yyyy}\r\n");
        content.AppendLine($"Saat          : {DateTime.Now:HH:mm}\r\n");
        content.AppendLine(new string('-', lineWidth) + "\r\n"); // Çizgi uzunluğu satır genişliğine eşit

        // Ürün Bilgileri
        string dovizTipi = "";
        // The currency for the totals is taken from the last line, so lines in TL then USD print
        // the totals with USD.
        foreach (var satır in satirlar)
        {
            dovizTipi = satır.DovizTipi;
            // The 40-column layout spreads each item over three lines: code and name, quantity and
            // price with VAT, then the four discounts and the line subtotal.
            if (templateType == "40 Kolon")
            {
                content.AppendLine($"{satır.StokKodu,-10} {satır.StokAdi,-20}\r\n");
                content.AppendLine($"{satır.Miktar,5} {satır.BirimKodu,-5} {satır.Fiyat,10:N2} {satır.DovizKodu,-3}  KDV: {satır.KdvOrani}%\r\n");
                content.AppendLine($"{satır.Iskonto1,3}% {satır.Iskonto2,3}%  {satır.Iskonto3,3}% {satır.Iskonto4,3}%  {satır.AraToplam,10:N2} {satır.DovizKodu}\r\n");
            }
            else if (templateType == "120 Kolon")
            {
                // The 120-column layout puts all the fields of one item on a single line.
                content.AppendLine($"{satır.StokKodu,-10} {satır.StokAdi,-20} Miktar: {satır.Miktar,5} {satır.BirimKodu,-5} " +
                           $"Fiyat: {satır.Fiyat,10:N2} {satır.DovizKodu,-3} KDV: {satır.KdvOrani}%  " +
                           $"İskonto1: {satır.Iskonto1,5}%  İskonto2: {satır.Iskonto2,5}%  İskonto3: {satır.Iskonto3,5}%  " +
                           $"İskonto4: {satır.Iskonto4,5}%  AraToplam: {satır.AraToplam,10:N2} {satır.DovizKodu}\r\n");
            }
        }

        // Toplamlar
        content.AppendLine(new string('-', lineWidth) + "\r\n"); // Çizgi uzunluğu satır genişliğine eşit
        // Each label is padded to lineWidth - 15 and the amount is right-aligned in 15, so amounts
        // end at column 40 (25 + 15) or at column 120 (105 + 15).
        content.AppendLine("Ara Toplam (Iskontosuz):".PadRight(lineWidth - 15) + $"{_iskontosuzAraToplam,15:N2} {dovizTipi}\r\n");
        content.AppendLine("İskonto Toplamı        :".PadRight(lineWidth - 15) + $"{_iskontoToplami,15:N2} {dovizTipi}\r\n");
        content.AppendLine("Ara Toplam             :".PadRight(lineWidth - 15) + $"{_araToplam,15:N2} {dovizTipi}\r\n");
        content.AppendLine("KDV Toplamı            :".PadRight(lineWidth - 15) + $"{_kdvToplami,15:N2} {dovizTipi}\r\n");
        content.AppendLine("Genel Toplam           :".PadRight(lineWidth - 15) + $"{_genelToplam,15:N2} {dovizTipi}\r\n");

        content.AppendLine("\r\n");
        // The sales representative code and name come from app preferences and print empty when
        // they were never stored.
        content.AppendLine("Plasiyer Kodu          :".PadRight(lineWidth - 15) + $"{Preferences.Default.Get("PlasiyerKodu", string.Empty)}\r\n");
        content.AppendLine("Plasiyer Adi           :".PadRight(lineWidth - 15, ' ') + $"{Preferences.Default.Get("PlasiyerAdi", string.Empty)}\r\n");

        // Trailing blank lines feed the paper past the print head.
        content.AppendLine("\r\n");
        content.AppendLine("\r\n");
        content.AppendLine("\r\n");
        return content.ToString();
    }

    /// <summary>
    /// Opens a fresh connection, sends the converted ASCII text, then reports the printed state;
    /// any exception shows an error alert and the socket is still closed in finally.
    /// </summary>
    private async void PrintReceipt(string printerName, string content)
    {
        try
        {
            // A connection left open is closed before a new one is created for this print.
            if (_bluetoothSocket != null && _bluetoothSocket.IsConnected)
            {
                _bluetoothSocket.Close();
                _bluetoothSocket.Dispose();
                _bluetoothSocket = null;
            }

            // Looks the device up again by name, so a printer unpaired since the page opened gives
            // the "not found" alert.
            var device = _bluetoothAdapter.BondedDevices.FirstOrDefault(d => d.Name == printerName);

            if (device == null)
            {
                await DisplayAlert("Hata", "Yazıcı bulunamadı.", "Tamam");
                return;
            }

            // Connects to the first service UUID the device reports.
            _bluetoothSocket = device.CreateRfcommSocketToServiceRecord(device.GetUuids()[0].Uuid);
            await _bluetoothSocket.ConnectAsync();

            var outputStream = _bluetoothSocket.OutputStream;
            var contentWithReplacedChars = ConvertTurkishCharacters(content);
            // The Turkish letters are replaced first so the ASCII bytes keep readable text.
            var byteContent = System.Text.Encoding.ASCII.GetBytes(contentWithReplacedChars);

            await outputStream.WriteAsync(byteContent, 0, byteContent.Length);
            outputStream.Close();

            // The success alert comes after the write, and the API update runs only after the user
            // closes it.
            await DisplayAlert("Başarılı", "Yazdırma işlemi tamamlandı.", "Tamam");

            // Veritabanı güncelleme işlemi
            bool updateSuccess = await SetEvrakYazdirildi(_kullaniciAdi, _lisansNumarasi, _sirketAdi, _evrakSeri, _evrakSira, _alisSatisTipi, _evrakTipi, _normalIade);

            // A failed status update leaves the print in place and only warns the user.
            if (!updateSuccess)
            {
                // Kullanıcıya bilgi mesajı
                await DisplayAlert("Uyarı", "Yazdırma işlemi Başarılı, ancak yazdırma durumu API'ye bildirilemedi.", "Tamam");
            }
        }
        catch (System.Exception ex)
        {
            await DisplayAlert("Hata", $"Yazdırma işlemi sırasında bir hata oluştu: {ex.Message}", "Tamam");
        }
        finally
        {
            // Runs on success, failure and early return alike, so no socket stays open after this
            // method.
            if (_bluetoothSocket != null)
            {
                _bluetoothSocket.Close();
                _bluetoothSocket.Dispose();
                _bluetoothSocket = null;
            }
        }
    }

    /// <summary>
    /// Prints the "efatura" drawable as an image over the same connection pattern as PrintReceipt;
    /// no template is needed and the server is not notified.
    /// </summary>
    private async void OnEInvoicePrintClicked(object sender, EventArgs e)
    {
        string selectedPrinter = PrinterPicker.SelectedItem?.ToString();
        if (string.IsNullOrEmpty(selectedPrinter))
        {
            await DisplayAlert("Hata", "Lütfen bir yazıcı seçin.", "Tamam");
            return;
        }

        try
        {
            // Bluetooth yazıcı bağlantısı
            if (_bluetoothSocket != null && _bluetoothSocket.IsConnected)
            {
                _bluetoothSocket.Close();
                _bluetoothSocket.Dispose();
                _bluetoothSocket = null;
            }

            var device = _bluetoothAdapter.BondedDevices.FirstOrDefault(d => d.Name == selectedPrinter);

            if (device == null)
            {
                await DisplayAlert("Hata", "Yazıcı bulunamadı.", "Tamam");
                return;
            }

            _bluetoothSocket = device.CreateRfcommSocketToServiceRecord(device.GetUuids()[0].Uuid);
            await _bluetoothSocket.ConnectAsync();

            var context = Android.App.Application.Context;
            // The drawable is found by its resource name at run time through the application
            // context.
            var resourceId = context.Resources.GetIdentifier("efatura", "drawable", context.PackageName);
            var imageBitmap = Android.Graphics.BitmapFactory.DecodeResource(context.Resources, resourceId);

            var outputStream = _bluetoothSocket.OutputStream;
            var imageData = ConvertBitmapToEscPos(imageBitmap);

            await outputStream.WriteAsync(imageData, 0, imageData.Length);
            outputStream.Close();

            await DisplayAlert("Başarılı", "E-Fatura yazdırma işlemi tamamlandı.", "Tamam");
        }
        catch (System.Exception ex)
        {
            await DisplayAlert("Hata", $"Yazdırma işlemi sırasında bir hata oluştu: {ex.Message}", "Tamam");
        }
        finally
        {
            if (_bluetoothSocket != null)
            {
                _bluetoothSocket.Close();
                _bluetoothSocket.Dispose();
                _bluetoothSocket = null;
            }
        }
    }

    /// <summary>
    /// Converts the bitmap into ESC/POS column data: each band of 24 rows becomes one bit-image
    /// command with the width split into low and high bytes, for example 384 gives 128 and 1.
    /// </summary>
    private byte[] ConvertBitmapToEscPos(Android.Graphics.Bitmap bitmap)
    {
        int width = bitmap.Width;
        int height = bitmap.Height;

        var imageData = new List<byte>();

        imageData.AddRange(new byte[] { 0x1B, 0x40 }); // Initialize printer

        // A height of 50 gives bands starting at 0, 24 and 48; the last band has two real rows and
        // its other bits stay zero, which prints blank.
        for (int y = 0; y < height; y += 24)
        {
            imageData.AddRange(new byte[] { 0x1B, 0x2A, 0x21, (byte)(width % 256), (byte)(width / 256) });
            for (int x = 0; x < width; x++)
            {
                byte[] slice = new byte[3];
                for (int j = 0; j < 24; j++)
                {
                    int yPixel = y + j;
                    // Rows below the image are skipped, leaving those bits clear.
                    if (yPixel >= height)
                    {
                        break;
                    }

                    int pixel = bitmap.GetPixel(x, yPixel);
                    // Gray is the plain average of the three channels; RGB (100, 120, 140) gives
                    // 120, which is below 128 and so prints a dot.
                    int gray = (Android.Graphics.Color.GetRedComponent(pixel) + Android.Graphics.Color.GetGreenComponent(pixel) + Android.Graphics.Color.GetBlueComponent(pixel)) / 3;

                    // Row j of the band goes to byte j / 8 at bit 7 - j % 8, so the top row is the
                    // high bit of the first byte; row 10 is bit 5 of the second byte.
                    slice[j / 8] |= (byte)((gray < 128 ? 1 : 0) << (7 - (j % 8)));
                }
                imageData.AddRange(slice);
            }
            imageData.Add(0x0A); // New line
        }

        // The cut command is sent once, after the last band.
        imageData.AddRange(new byte[] { 0x1D, 0x56, 0x42, 0x00 }); // Cut paper
        return imageData.ToArray();
    }
}
