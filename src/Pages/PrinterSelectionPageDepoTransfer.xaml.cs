/*
 * Builds a plain-text receipt for a depot transfer document and sends it to a paired Bluetooth
 * printer. The constructor stores the header, totals and lines passed in by the caller, starts
 * loading company details from the web API, and fills the printer picker with bonded device names,
 * preselecting the printer saved in the local database. On print, the chosen template sets a 40 or
 * 120 column layout, the text is reduced to ASCII and written over an RFCOMM socket, and the API
 * is then told the document was printed. The chosen printer name is stored for the next visit.
 */
using Android.Bluetooth;
using Java.Util;
using MideTra.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Microsoft.Maui.Storage;
using System.Net.Http;
using System.Net.Http.Json; 
using System.Text;
using System.Collections.ObjectModel;
namespace MideTra.Pages;

public partial class PrinterSelectionPageDepoTransfer : ContentPage
{
    private BluetoothAdapter _bluetoothAdapter;
    /// <summary>
    /// Opened fresh for each print in PrintReceipt and always closed and nulled in its finally
    /// block, so it is only non-null while a print is in progress.
    /// </summary>
    private BluetoothSocket _bluetoothSocket;
    private MusteriDetayModel _musteriDetay;
    private DateTime _evrakTarihi;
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
    private ObservableCollection<DepoTransferDetayModel> _eklenenSatirlar;
    /// <summary>
    /// Filled asynchronously from the API and left null if that call fails; OnPrintClicked retries
    /// the load before it builds a receipt.
    /// </summary>
    private SirketModel sirketModel;
    public PrinterSelectionPageDepoTransfer(string kullaniciAdi, string lisansNumarasi, string sirketAdi, string evrakSeri, long evrakSira, string alisSatisTpi, string evrakTipi, string normalIade, MusteriDetayModel musteriDetay, double iskontosuzAraToplam, double araToplam, double iskontoToplami, double kdvToplami, double genelToplam, DateTime evrakTarihi, ObservableCollection<DepoTransferDetayModel> eklenenSatirlar)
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
        // The returned task is not awaited, so the constructor goes on while the company request
        // is still running and sirketModel may still be null when the user first presses print.
        InitiliazeSirket();
        _bluetoothAdapter = BluetoothAdapter.DefaultAdapter;
        // When Bluetooth is missing or off, the picker stays empty and the saved printer is not
        // restored.
        if (_bluetoothAdapter == null || !_bluetoothAdapter.IsEnabled)
        {
            DisplayAlert("Hata", "Bluetooth etkin değil. Lütfen Bluetooth'u açın.", "Tamam");
            return;
        }
        // Only paired devices are listed, by name, and PrintReceipt later finds the device by that
        // same name, so two devices sharing a name resolve to the first one.
        var deviceNames = _bluetoothAdapter.BondedDevices.Select(d => d.Name).ToList();
        PrinterPicker.ItemsSource = deviceNames;
        LoadLastUsedPrinterInfo();
    }
    private async Task InitiliazeSirket()
    {
        sirketModel = await LoadSirketModel(_kullaniciAdi, _lisansNumarasi, _sirketAdi);
    }

    private async Task LoadLastUsedPrinterInfo()
    {
        // The table holds at most one row because SaveLastUsedPrinterInfo clears it before
        // inserting.
        var lastPrinter = await App.Database.Table<LastUsedPrinter>().FirstOrDefaultAsync();
        if (lastPrinter != null)
        {
            // The selection is set on the main thread because the database await may resume on
            // another thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                PrinterPicker.SelectedItem = lastPrinter.YaziciAdi;
            });
        }
    }

    private async Task SaveLastUsedPrinterInfo(string yaziciAdi)
    {
        // Deleting every row first keeps a single last-used printer.
        await App.Database.DeleteAllAsync<LastUsedPrinter>();
        var lastPrinter = new LastUsedPrinter
        {
            YaziciAdi = yaziciAdi,
        };

        await App.Database.InsertAsync(lastPrinter);
    }

    private async void OnPrintClicked(object sender, EventArgs e)
    {
        var selectedPrinter = PrinterPicker.SelectedItem?.ToString();
        var selectedTemplate = TemplatePicker.SelectedItem?.ToString();

        // Both pickers must have a value; the template text later decides the column layout.
        if (string.IsNullOrEmpty(selectedPrinter) || string.IsNullOrEmpty(selectedTemplate))
        {
            await DisplayAlert("Hata", "Lütfen yazıcıyı ve şablonu seçin.", "Tamam");
            return;
        }
        // Takes a snapshot of the observable collection so the receipt uses the lines present at
        // this moment.
        var satirlar = _eklenenSatirlar.ToList();
        if (satirlar == null || !satirlar.Any())
        {
            await DisplayAlert("Hata", "DepoTransfer satırları yüklenemedi veya boş.", "Tamam");
            return;
        }
        
        if (sirketModel == null)
        {
            // Second chance to load company details, since GenerateReceiptContent reads
            // sirketModel fields directly.
            await InitiliazeSirket();
            if (sirketModel == null)
            {
                await DisplayAlert("Hata", "Şirket bilgileri yüklenemedi.", "Tamam");
                return;
            }
        }
        var receiptContent = GenerateReceiptContent(satirlar, selectedTemplate);
        // PrintReceipt is async void, so this call returns at its first await and the printer name
        // below is saved before the print has finished or failed.
        PrintReceipt(selectedPrinter, receiptContent);
		await SaveLastUsedPrinterInfo(selectedPrinter.ToString()); // En son kullanılan yazıcıyı kaydet
    }
    /// <summary>
    /// Maps Turkish letters to plain Latin ones because PrintReceipt encodes with ASCII, which
    /// turns every non-ASCII character into '?'; for example "Müşteri" becomes "Musteri". Other
    /// non-ASCII characters still end up as '?'.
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
    /// Reports the document as printed by a POST with an empty body and every value in the query
    /// string. Returns false on a non-success status or an HttpRequestException; other exceptions
    /// are not caught here.
    /// </summary>
    private async Task<bool> SetEvrakYazdirildi(string kullaniciAdi, string lisansNumarasi, string sirketAdi, string evrakSeri, long evrakSira, string alisSatisTipi, string evrakTipi, string normalIade)
    {
        using (var handler = new HttpClientHandler())
        {
            // Accepts the server certificate only when there are no policy errors.
            handler.ServerCertificateCustomValidationCallback = (message, cert, chain, errors) => errors == System.Net.Security.SslPolicyErrors.None;

            using (var client = new HttpClient(handler))
            {
                // Only the user, license and company values are URL-escaped; the document fields
                // are inserted as they are.
                var requestUrl = $"{ApiSettingsPage.APIURL}/api/DepoTransfer/SetEvrakYazdirildi?" +
                                 $"kullaniciAdi={Uri.EscapeDataString(kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(sirketAdi ?? string.Empty)}&evrakSeri={evrakSeri}&evrakSira={evrakSira}&alisSatisTipi={alisSatisTipi}&evrakTipi={evrakTipi}&normalIade={normalIade}";
                try
                {
                    var response = await client.PostAsync(requestUrl, null);
                    if (response.IsSuccessStatusCode)
                    {
                        Console.WriteLine("Evrak yazdırma bilgisi başarıyla güncellendi.");
                        return true;
                    }
                    else
                    {
                        Console.WriteLine($"API Hata: {response.ReasonPhrase}");
                        return false;
                    }
                }
                catch (HttpRequestException httpEx)
                {
                    Console.WriteLine($"Bağlantı hatası: {httpEx.Message}");
                    return false;
                }
            }
        }
    }
    /// <summary>
    /// Fetches company details by GET with a 15 second timeout. Every failure, including a
    /// non-success status, a timeout or bad JSON, is caught and turned into null, which callers
    /// treat as not loaded.
    /// </summary>
    public async Task<SirketModel> LoadSirketModel(string kullaniciAdi, string lisansNumarasi, string sirketAdi)
    {
        try
        {
            var handler = new HttpClientHandler();
            handler.ServerCertificateCustomValidationCallback = (sender, cert, chain, sslPolicyErrors) => sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
            using (var client = new HttpClient(handler))
            {
                client.Timeout = TimeSpan.FromSeconds(15);

                // The company name is sent twice: unescaped as sirketKodu and escaped as
                // sirketAdi.
                string requestUrl = $"{ApiSettingsPage.APIURL}/api/Sirket/GetSirketBySirketKodu?" +
                                    $"sirketKodu={sirketAdi}&kullaniciAdi={Uri.EscapeDataString(kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(sirketAdi ?? string.Empty)}";


                var response = await client.GetAsync(requestUrl);

                if (response.IsSuccessStatusCode)
                {
                    var responseData = await response.Content.ReadAsStringAsync();
                    // Matching is case-insensitive so JSON property names in any casing fill the
                    // model.
                    var sirketModel = JsonSerializer.Deserialize<SirketModel>(responseData, new JsonSerializerOptions
                    {
                        PropertyNameCaseInsensitive = true
                    });

                    return sirketModel;

                }
                else
                {
                    throw new Exception("Şirket verileri alınamadı.");
                }
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Hata: {ex.Message}");
            return null;
        }
    }
    /// <summary>
    /// Builds the receipt text: company header, customer block, one group per line, totals and the
    /// salesperson. Each AppendLine also gets an explicit "\r\n", so every printed line is followed
    /// by an empty one.
    /// </summary>
    private string GenerateReceiptContent(List<DepoTransferDetayModel> satirlar, string templateType)
    {
        var content = new StringBuilder();
        // Any template other than "40 Kolon" gets 120-wide separators; a template that is neither
        // "40 Kolon" nor "120 Kolon" prints no item rows at all.
        int length = templateType == "40 Kolon" ? 40 : 120;
        content.AppendLine(sirketModel.Unvan + "\r\n");
        content.AppendLine($"{sirketModel.Adres} {sirketModel.Ilce}/{sirketModel.Il}" + "\r\n");
        content.AppendLine("VD:" + sirketModel.VergiDairesi + " VN: " + sirketModel.VergiNumarasi + "\r\n");
        content.AppendLine("Web:" + sirketModel.WebAdresi + "\r\n");
        content.AppendLine("EPosta:" + sirketModel.Eposta + "\r\n");
        content.AppendLine("Posta Kodu:" + sirketModel.PostaKodu + " Tel: " + sirketModel.Telefon + "\r\n");

        content.AppendLine("                 BİLGİ FİŞİ             \r\n");
        // An EFatura value other than 1 or 0 prints no type line.
        if (_musteriDetay.EFatura == 1)
        {
            content.AppendLine("TÜR: E-FATURA\r\n");
        }
        else if (_musteriDetay.EFatura == 0)
        {
            content.AppendLine("TÜR: E-ARŞİV FATURA\r\n");
        }
        content.AppendLine($"Müşteri Unvanı: {_musteriDetay.Unvan}\r\n");
        content.AppendLine($"Müşteri Kodu  : {_musteriDetay.MusteriKodu}\r\n");
        content.AppendLine($"Adres         : {_musteriDetay.Adres}\r\n");
        content.AppendLine($"İl/İlçe       : {_musteriDetay.Il}/{_musteriDetay.Ilce}\r\n");
        // The earlier balance is the current balance minus this document's total: a balance of
        // 1500 and a total of 250 print 1,250.00 in the current culture's number format.
        content.AppendLine($"Önceki Bakiye : {_musteriDetay.BAKIYE - _genelToplam:N2}\r\n");
        content.AppendLine($"Bakiye        : {_musteriDetay.BAKIYE:N2}\r\n");
        content.AppendLine($"Evrak Seri    : {_evrakSeri}\r\n");
        content.AppendLine($"Evrak Sıra    : {_evrakSira}\r\n");
        content.AppendLine($"Tarih         : {_evrakTarihi:dd.MM.yyyy}\r\n");
        content.AppendLine($"Saat          : {DateTime.Now:HH:mm}\r\n");
        content.AppendLine(new string('-', length) + "\r\n");
        // Ends up holding the currency of the last line, which is printed after every total.
        string dovizTipi = "";
        int j = 0;
        foreach (var satir in satirlar)
        {
            dovizTipi = satir.DovizTipi;
            // ETTN is taken from the first line only, on the assumption that all lines share one
            // MasterGuid.
            if (j == 0)
            {
                content.AppendLine("ETTN : " + satir.MasterGuid + "\r\n");
                content.AppendLine(new string('-', length) + "\r\n");
            }
            if (templateType == "40 Kolon")
            {
                // Negative widths left-align and pad to a minimum width; longer codes or names are
                // not cut and push the rest of the row right.
                content.AppendLine($"{satir.StokKodu,-10} {satir.StokAdi,-20}\r\n");
                content.AppendLine($"{satir.Miktar,5} {satir.BirimKodu,-5} {satir.Fiyat,10:N2} {satir.DovizKodu,-3}  " +
                                  $"KDV: {satir.KdvOrani}%\r\n");
                content.AppendLine($"{satir.Iskonto1,3}% {satir.Iskonto2,3}%  {satir.Iskonto3,3}% {satir.Iskonto4,3}%  {satir.AraToplam,10:N2} {satir.DovizKodu}\r\n");
            }
            else if (templateType == "120 Kolon")
            {
                content.AppendLine($"{satir.StokKodu,-10} {satir.StokAdi,-20} Miktar: {satir.Miktar,5} {satir.BirimKodu,-5} " +
                                  $"Fiyat: {satir.Fiyat,10:N2} {satir.DovizKodu,-3} KDV: {satir.KdvOrani}%  " +
                                  $"AraToplam: {satir.AraToplam,10:N2} {satir.DovizKodu}\r\n");
            }
            j++;
        }

        content.AppendLine(new string('-', length) + "\r\n");
        // The label is padded to length minus 15 and the amount is right-aligned in 15 characters,
        // so in 40 columns the 24-character label pads to 25 and the amount ends at column 40
        // before the currency code.
        content.AppendLine(("Ara Toplam             :").PadRight(length - 15) + $"{_araToplam,15:N2} {dovizTipi}" + "\r\n");
        content.AppendLine(("KDV Toplamı            :").PadRight(length - 15) + $"{_kdvToplami,15:N2} {dovizTipi}" + "\r\n");
        content.AppendLine(("Genel Toplam           :").PadRight(length - 15) + $"{_genelToplam,15:N2} {dovizTipi}" + "\r\n");
        content.AppendLine("\r\n");
        // Salesperson code and name come from app preferences and print empty when not set.
        content.AppendLine(("Plasiyer Kodu          :").PadRight(length - 15) + Preferences.Default.Get<string>("PlasiyerKodu", "") + "\r\n");
        content.AppendLine(("Plasiyer Adi           :").PadRight(length - 15) + Preferences.Default.Get<string>("PlasiyerAdi", "") + "\r\n");
        // Trailing blank lines added after the footer.
        content.AppendLine("\r\n"); content.AppendLine("\r\n"); content.AppendLine("\r\n"); content.AppendLine("\r\n"); content.AppendLine("\r\n"); content.AppendLine("\r\n");
        return content.ToString();
    }
    private async void PrintReceipt(string printerName, string content)
    {
        try
        {
            // Closes any socket left from an earlier print before connecting again.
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

            // Connects to the first service UUID the device reports; a device reporting none makes
            // this throw, which ends up in the catch alert.
            _bluetoothSocket = device.CreateRfcommSocketToServiceRecord(device.GetUuids()[0].Uuid);
            await _bluetoothSocket.ConnectAsync();

            var outputStream = _bluetoothSocket.OutputStream;
            var convertedContent = ConvertTurkishCharacters(content);
            // Encoding happens after the Turkish letters are replaced, so only characters outside
            // that mapping become '?'.
            var bytes = System.Text.Encoding.ASCII.GetBytes(convertedContent);
            await outputStream.WriteAsync(bytes, 0, bytes.Length);

            outputStream.Close();
            // Success is shown once the bytes are written, before the API is told; a failed API
            // update only produces a warning and the print is not repeated.
            await DisplayAlert("Başarılı", "Yazdırma işlemi tamamlandı.", "Tamam");
            var updateResult = await SetEvrakYazdirildi(_kullaniciAdi, _lisansNumarasi, _sirketAdi, _evrakSeri, _evrakSira, _alisSatisTipi, _evrakTipi, _normalIade);
            if (!updateResult)
            {
                await DisplayAlert("Uyarı", "Yazdırma işlemi Başarılı, ancak yazdırma durumu API'ye bildirilemedi.", "Tamam");
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", $"Yazdırma işlemi sırasında bir hata oluştu: {ex.Message}", "Tamam");
        }
        finally
        {
            // Runs on success, failure and the early return alike, so no connection stays open
            // between prints.
            if (_bluetoothSocket != null)
            {
                _bluetoothSocket.Close();
                _bluetoothSocket.Dispose();
                _bluetoothSocket = null;
            }
        }
    }
}
