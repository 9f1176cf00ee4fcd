/*
 * Lets the user pick a paired Bluetooth printer and a 40- or 120-column template, then prints an
 * order document and reports the print to a web API. The constructor takes the order header,
 * customer, totals and line items from the caller. It fills the printer picker with bonded device
 * names and preselects the printer saved in the local database. On print, OnPrintClicked checks
 * the selections and GenerateReceiptContent builds the text. PrintReceipt then opens an RFCOMM
 * socket, writes the text as ASCII, calls SetEvrakYazdirildi and may open the signature page. The
 * chosen printer name is kept as the single LastUsedPrinter row for next time.
 */
using Android.Bluetooth;
using MideTra.Convertors;
using MideTra.Models;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using Java.Util;
using System.Net.Http;
using MideTra.Services;
using System.Text;

namespace MideTra.Pages;

public partial class PrinterSelectionPageSiparis : ContentPage
{
    private BluetoothAdapter _bluetoothAdapter;
    /// <summary>
    /// Holds the connection for one print only; PrintReceipt creates it and its finally block
    /// closes it and sets it back to null.
    /// </summary>
    private BluetoothSocket _bluetoothSocket;
    private MusteriDetayModel _musteriDetay;
    private DateTime _evrakTarihi;
    /// <summary>
    /// These totals come from the caller already computed and are printed as they are; nothing here
    /// recalculates them from the rows.
    /// </summary>
    private double _iskontosuzAraToplam;
    private double _araToplam;
    private double _iskontoToplami;
    private double _kdvToplami;
    private double _genelToplam;
    private string _evrakSeri;
    private long _evrakSira;
    private string _alisSatisTipi;
    private string _evrakTipi;
    private string _normalIade;
    private string _kullaniciAdi;
    private string _lisansNumarasi;
    private string _sirketAdi;
    private ObservableCollection<SiparisDetayModel> _eklenenSatirlar;

    public PrinterSelectionPageSiparis(string kullaniciAdi, string lisansNumarasi, string sirketAdi, string evrakSeri, long evrakSira, string alisSatisTpi, string evrakTipi, string normalIade, MusteriDetayModel musteriDetay, double iskontosuzAraToplam, double araToplam, double iskontoToplami, double kdvToplami, double genelToplam, DateTime evrakTarihi, ObservableCollection<SiparisDetayModel> eklenenSatirlar)
	{
        InitializeComponent();

        _musteriDetay = musteriDetay;
        _iskontosuzAraToplam = iskontosuzAraToplam;
        _araToplam = araToplam;
        _iskontoToplami = iskontoToplami;
        _kdvToplami = kdvToplami;
        _genelToplam = genelToplam;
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

        // If Bluetooth is missing or off, the constructor stops here, so the printer picker stays
        // empty and the last printer is not loaded.
        _bluetoothAdapter = BluetoothAdapter.DefaultAdapter;
        if (_bluetoothAdapter == null || !_bluetoothAdapter.IsEnabled)
        {
            DisplayAlert("Hata", "Bluetooth etkin değil. Lütfen Bluetooth'u açın.", "Tamam");
            return;
        }

        // Only names are listed, and PrintReceipt later finds the device by name, so if two bonded
        // devices share a name, the first match is used.
        var devices = _bluetoothAdapter.BondedDevices.Select(d => d.Name).ToList();
        PrinterPicker.ItemsSource = devices;

        LoadLastUsedPrinterInfo();
    }

    private async Task LoadLastUsedPrinterInfo()
    {
        // The table is kept to at most one row by SaveLastUsedPrinterInfo, so the first row is the
        // last printer used.
        var lastUsedPrinter = await App.Database.Table<LastUsedPrinter>().FirstOrDefaultAsync();
        if (lastUsedPrinter != null)
        {
            // The picker is set on the main thread because this continuation may resume off the UI
            // thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                PrinterPicker.SelectedItem = lastUsedPrinter.YaziciAdi;
            });
        }
    }

    private async Task SaveLastUsedPrinterInfo(string yaziciAdi)
    {
        // Deletes every earlier row before inserting, so only the latest printer name is stored.
        await App.Database.DeleteAllAsync<LastUsedPrinter>();
        var lastUsedPrinter = new LastUsedPrinter
        {
            YaziciAdi = yaziciAdi
        };
        await App.Database.InsertAsync(lastUsedPrinter);
    }

    private async void OnPrintClicked(object sender, EventArgs e)
    {
        var selectedPrinter = PrinterPicker.SelectedItem?.ToString();
        var selectedTemplate = TemplatePicker.SelectedItem?.ToString();

        // Printing needs both a printer and a template; the template also sets the line width in
        // GenerateReceiptContent.
        if (string.IsNullOrEmpty(selectedPrinter) || string.IsNullOrEmpty(selectedTemplate))
        {
            await DisplayAlert("Hata", "Lütfen yazıcıyı ve şablonu seçin.", "Tamam");
            return;
        }

        var satirlar = _eklenenSatirlar.ToList();
        if (satirlar == null || !satirlar.Any())
        {
            await DisplayAlert("Hata", "Siparis satırları yüklenemedi veya boş.", "Tamam");
            return;
        }

        // The receipt is built and handed to PrintReceipt, which connects, writes and reports to
        // the API on its own.
        var receiptContent = GenerateReceiptContent(satirlar, selectedTemplate);
        PrintReceipt(selectedPrinter, receiptContent);

        await SaveLastUsedPrinterInfo(selectedPrinter.ToString());
    }

    // Bluetooth yazıcıya yazdırılacak içeriği hazırlamak için bir fonksiyon
    private string ConvertTurkishCharacters(string input)  // Convert Turkish Characters to English.
    {
        // Maps Turkish letters to ASCII lookalikes before the text is encoded as ASCII in
        // PrintReceipt. Any other non-ASCII character would be written as '?' by that encoding.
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

    private async Task<bool> SetEvrakYazdirildi(
    string kullaniciAdi,
    string lisansNumarasi,
    string sirketAdi,
    string evrakSeri,
    long evrakSira,
    string alisSatisTipi,
    string evrakTipi,
    string normalIade)
    {
        using (var handler = new HttpClientHandler())
        {
            // The server certificate is accepted only when the platform reports no SSL policy
            // errors.
            handler.ServerCertificateCustomValidationCallback = (message, cert, chain, errors) => errors == System.Net.Security.SslPolicyErrors.None;

            using (var client = new HttpClient(handler))
            {
                // All data goes in the query string, with null values sent as empty strings and
                // each text value escaped. evrakSira is a number, so it needs no escaping.
                var apiUrl = $"{ApiSettingsPage.APIURL}/api/Siparis/SetEvrakYazdirildi?" +
                             $"kullaniciAdi={Uri.EscapeDataString(kullaniciAdi ?? "")}&lisansNumarasi={Uri.EscapeDataString(lisansNumarasi ?? "")}&sirketAdi={Uri.EscapeDataString(sirketAdi ?? "")}&" +
                             $"evrakSeri={Uri.EscapeDataString(evrakSeri ?? "")}&evrakSira={evrakSira}&alisSatisTipi={Uri.EscapeDataString(alisSatisTipi ?? "")}&evrakTipi={Uri.EscapeDataString(evrakTipi ?? "")}&normalIade={Uri.EscapeDataString(normalIade ?? "")}";

                try
                {
                    // The POST has no body. Only HttpRequestException is caught below, so other
                    // failures such as a timeout's cancellation reach the catch block in
                    // PrintReceipt.
                    var response = await client.PostAsync(apiUrl, null); // API'ye POST isteği gönderiliyor

                    if (response.IsSuccessStatusCode)
                    {
                        Console.WriteLine("Evrak yazdırma bilgisi başarıyla güncellendi.");
                        return true;
                    }
                    else
                    {
                        Console.WriteLine("API Hata: " + response.ReasonPhrase);
                        return false;
                    }
                }
                catch (HttpRequestException ex)
                {
                        Console.WriteLine("Bağlantı hatası: " + ex.Message);
                        return false;
                }
            }
        }
    }

    private string GenerateReceiptContent(List<SiparisDetayModel> satirlar, string templateType)
    {
        StringBuilder content = new StringBuilder();
        // Any template other than "40 Kolon" gets a width of 120. For example, at width 40 each
        // total label is padded to 25 characters and the amount is right-aligned in 15.
        int lineLength = templateType == "40 Kolon" ? 40 : 120;

        // Fiş üst bilgileri
        content.AppendLine("             SİPARİS BELGESI             \r\n");
        // Each line carries its own \r\n on top of the terminator AppendLine adds, so every
        // printed entry is followed by a break.
        content.AppendLine($"Müşteri Unvanı: {_musteriDetay.Unvan}\r\n");
        content.AppendLine($"Müşteri Kodu  : {_musteriDetay.MusteriKodu}\r\n");
        content.AppendLine($"Adres         : {_musteriDetay.Adres}\r\n");
        content.AppendLine($"İl/İlçe       : {_musteriDetay.Il}/{_musteriDetay.Ilce}\r\n");
        // The previous balance is derived by taking this document's grand total away from the
        // current balance; for example, BAKIYE 1500 and total 200 print as 1,300.00.
        content.AppendLine($"Önceki Bakiye : {_musteriDetay.BAKIYE - _genelToplam:N2}\r\n");
        content.AppendLine($"Bakiye        : {_musteriDetay.BAKIYE:N2}\r\n");
        content.AppendLine($"Evrak Seri    : {_evrakSeri}\r\n");
        content.AppendLine($"Evrak Sıra    : {_evrakSira}\r\n");
        content.AppendLine($"Tarih         : {_evrakTarihi:dd.MM.yyyy}\r\n");
        content.AppendLine($"Saat          : {DateTime.Now:HH:mm}\r\n");
        content.AppendLine(new string('-', lineLength) + "\r\n");

        var dovizTipi = "";

        // Satırlar
        foreach (var satir in satirlar)
        {
            // Overwritten on every row, so the totals show the currency of the last row.
            dovizTipi = satir.DovizTipi;

            // Rows are only written for the two known template names; any other template prints
            // the header and totals with no row lines.
            if (templateType == "40 Kolon")
            {
                // In the 40-column layout each item takes three lines: code and name, then
                // quantity, unit, price and VAT, then the four discounts and the line subtotal.
                content.AppendLine($"{satir.StokKodu,-10} {satir.StokAdi,-20}\r\n");
                content.AppendLine(
       $"{satir.Miktar,5} " +
       $"{satir.BirimKodu,-5} " +
       $"{satir.Fiyat,10:N2} " +
       $"{satir.DovizKodu,-3}  " +
       $"KDV: {satir.KdvOrani}%\r\n");
                content.AppendLine(
       $"{satir.Iskonto1,3}% {satir.Iskonto2,3}%  " +
       $"{satir.Iskonto3,3}% {satir.Iskonto4,3}%  " +
       $"{satir.AraToplam,10:N2} {satir.DovizKodu}\r\n");
            }
            else if (templateType == "120 Kolon")
            {
                // In the 120-column layout each item is one long line with every field labelled.
                content.AppendLine(
                    $"{satir.StokKodu,-10} {satir.StokAdi,-20} " +
                    $"Miktar: {satir.Miktar,5} " +
                    $"{satir.BirimKodu,-5} " +
                    $"Fiyat: {satir.Fiyat,10:N2} " +
                    $"{satir.DovizKodu,-3} KDV: {satir.KdvOrani}%  " +
                    $"İskonto1: {satir.Iskonto1,5}%  " +
                    $"İskonto2: {satir.Iskonto2,5}%  " +
                    $"İskonto3: {satir.Iskonto3,5}%  " +
                    $"İskonto4: {satir.Iskonto4,5}%  " +
                    $"AraToplam: {satir.AraToplam,10:N2} {satir.DovizKodu}\r\n");
            }
        }

        content.AppendLine(new string('-', lineLength) + "\r\n");

        // Toplamlar
        content.AppendLine($"{"Ara Toplam (Iskontosuz):".PadRight(lineLength - 15)}{_iskontosuzAraToplam,15:N2} {dovizTipi}\r\n");
        content.AppendLine($"{"İskonto Toplamı        :".PadRight(lineLength - 15)}{_iskontoToplami,15:N2} {dovizTipi}\r\n");
        content.AppendLine($"{"Ara Toplam             :".PadRight(lineLength - 15)}{_araToplam,15:N2} {dovizTipi}\r\n");
        content.AppendLine($"{"KDV Toplamı            :".PadRight(lineLength - 15)}{_kdvToplami,15:N2} {dovizTipi}\r\n");
        content.AppendLine($"{"Genel Toplam           :".PadRight(lineLength - 15)}{_genelToplam,15:N2} {dovizTipi}\r\n");

        // Plasiyer Bilgileri
        content.AppendLine("\r\n");
        // Salesperson code and name are read from app preferences, and they are blank when not
        // set.
        content.AppendLine($"{"Plasiyer Kodu          :".PadRight(lineLength - 15)}{Preferences.Default.Get("PlasiyerKodu", "")}\r\n");
        content.AppendLine($"{"Plasiyer Adi           :".PadRight(lineLength - 15)}{Preferences.Default.Get("PlasiyerAdi", "")}\r\n");

        // Trailing blank lines feed the paper past the tear bar.
        content.AppendLine("\r\n");
        content.AppendLine("\r\n");
        content.AppendLine("\r\n");

        return content.ToString();
    }

    private async void PrintReceipt(string printerName, string content)
    {
        try
        {
            // Eğer zaten bağlıysa, önce bağlantıyı kapat
            if (_bluetoothSocket != null && _bluetoothSocket.IsConnected)
            {
                _bluetoothSocket.Close();
                _bluetoothSocket.Dispose();
                _bluetoothSocket = null;
            }

            var device = _bluetoothAdapter.BondedDevices.FirstOrDefault(d => d.Name == printerName);
            if (device == null)
            {
                await DisplayAlert("Hata", "Yazıcı bulunamadı.", "Tamam");
                return;
            }

            // Connects to the first service UUID the device reports; an empty list throws and ends
            // up in the catch block's error alert.
            _bluetoothSocket = device.CreateRfcommSocketToServiceRecord(device.GetUuids()[0].Uuid);
            await _bluetoothSocket.ConnectAsync();

            var outputStream = _bluetoothSocket.OutputStream;

            var convertedContent = ConvertTurkishCharacters(content);
            // Encodes the converted text as ASCII, one byte per character.
            var data = System.Text.Encoding.ASCII.GetBytes(convertedContent);
            await outputStream.WriteAsync(data, 0, data.Length);

            // The printer is reported as done once the bytes are written and the stream is closed.
            outputStream.Close();
            await this.DisplayAlert("Başarılı", "Yazdırma işlemi tamamlandı.", "Tamam");

            // API'ye bilgi gönderme
            bool success = await SetEvrakYazdirildi(
                _kullaniciAdi, _lisansNumarasi, _sirketAdi,
                _evrakSeri, _evrakSira, _alisSatisTipi, _evrakTipi, _normalIade
            );

            if (!success)
            {
                await this.DisplayAlert("Uyarı", "Yazdırma işlemi Başarılı, ancak yazdırma durumu API'ye bildirilemedi.", "Tamam");
            }

            // The login's SiparisImza asks for the customer's signature on the printed document.
            if (Preferences.Default.Get("SiparisImza", false))
                await Navigation.PushAsync(new SignaturePage(_kullaniciAdi, _lisansNumarasi, _sirketAdi, _evrakSeri, _evrakSira, Preferences.Default.Get("PlasiyerKodu", ""), _evrakTipi, _normalIade, _musteriDetay.MusteriKodu));
        }
        catch (Exception ex)
        {
            // Any failure in connecting, writing, the API call or navigation ends here with the
            // exception message shown to the user.
            await this.DisplayAlert("Hata", "Yazdırma işlemi sırasında bir hata oluştu: " + ex.Message, "Tamam");
        }
        finally
        {
            // Runs on every path, including the early return for a missing printer, so no socket
            // stays open after a print attempt.
            if (_bluetoothSocket != null)
            {
                _bluetoothSocket.Close();
                _bluetoothSocket.Dispose();
                _bluetoothSocket = null;
            }
        }
    }
}
