/*
 * Shows a page where the user picks a paired Bluetooth printer and a template, then prints a
 * dispatch document built from the customer, totals and rows passed to the constructor. The
 * constructor starts loading company details from the API and the last used printer from the local
 * database in the background. On print, OnPrintClicked checks the selections and rows, waits for
 * the company details, builds the text in GenerateReceiptContent and hands it to PrintReceipt.
 * PrintReceipt sends the text as ASCII over an RFCOMM socket, reports the printed state to the API
 * and may open a signature page. The chosen printer name is stored as the single LastUsedPrinter
 * row.
 */
using Android.Bluetooth;
using MideTra.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Net.Http;
using System.Threading.Tasks;

namespace MideTra.Pages;

public partial class PrinterSelectionPageIrsaliye : ContentPage
{
    private BluetoothAdapter _bluetoothAdapter;
    /// <summary>
    /// Holds the printer connection only while PrintReceipt runs; its finally block closes it and
    /// sets it back to null.
    /// </summary>
    private BluetoothSocket _bluetoothSocket;
    private MusteriDetayModel _musteriDetay; // Müşteri bilgilerini tutacak değişken

    
    private DateTime _evrakTarihi;

    /// <summary>
    /// Totals come precomputed from the caller and are printed as they are; nothing here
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
    /// <summary>
    /// Shared with the caller, so OnPrintClicked sees the rows as they are at the moment of
    /// printing.
    /// </summary>
    private ObservableCollection<IrsaliyeDetayModel> _eklenenSatirlar;
    /// <summary>
    /// Filled by InitiliazeSirket; stays null when the API call fails, which OnPrintClicked checks
    /// before building the receipt.
    /// </summary>
    private SirketModel sirketModel;
    private Task _sirketYukleme;
    public PrinterSelectionPageIrsaliye(string kullaniciAdi, string lisansNumarasi, string sirketAdi, string evrakSeri,long evrakSira,
       string alisSatisTpi, string evrakTipi, string normalIade, MusteriDetayModel musteriDetay,
     double iskontosuzAraToplam, double araToplam, double iskontoToplami, double kdvToplami, double genelToplam, DateTime evrakTarihi,
    ObservableCollection<IrsaliyeDetayModel> eklenenSatirlar)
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
        // This call is not awaited, so the company model loads in the background.
        // GenerateReceiptContent reads sirketModel, so OnPrintClicked waits for this load first and
        // loads again when the result is null.
        _sirketYukleme = InitiliazeSirket();
        _bluetoothAdapter = BluetoothAdapter.DefaultAdapter;

        // When Bluetooth is missing or off, the picker stays empty and the last printer is not
        // loaded, but the company load above has already started.
        if (_bluetoothAdapter == null || !_bluetoothAdapter.IsEnabled)
        {
            DisplayAlert("Hata", "Bluetooth etkin değil. Lütfen Bluetooth'u açın.", "Tamam");
            return;
        }

        // Only names are listed; PrintReceipt looks the device up again by this name among the
        // paired devices.
        var bondedDevices = _bluetoothAdapter.BondedDevices
            .Select(d => d.Name)
            .ToList();

        PrinterPicker.ItemsSource = bondedDevices;

        // Son kullanılan yazıcı bilgisini yükle
        LoadLastUsedPrinterInfo();
    }

    private async Task InitiliazeSirket()
    {
        sirketModel = await LoadSirketModel(_kullaniciAdi, _lisansNumarasi, _sirketAdi);
    }

    private async Task LoadLastUsedPrinterInfo()
    {
        // SaveLastUsedPrinterInfo keeps at most one row, so the first row is the latest saved
        // printer.
        var lastBankaBilgisi = await App.Database.Table<LastUsedPrinter>()
                                             .FirstOrDefaultAsync();
        if (lastBankaBilgisi != null)
        {



            // The database call may complete off the UI thread, so the picker is set on the main
            // thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                PrinterPicker.SelectedItem = lastBankaBilgisi.YaziciAdi; // SelectedItem ile değer ataması yap

            });
        }
    }

    private async Task SaveLastUsedPrinterInfo(string yaziciAdi)
    {
     

        // Clearing the table before inserting keeps a single row, which LoadLastUsedPrinterInfo
        // relies on.
        await App.Database.DeleteAllAsync<LastUsedPrinter>();
        var newBankaBilgisi = new LastUsedPrinter
        {
            YaziciAdi = yaziciAdi
        };

        await App.Database.InsertAsync(newBankaBilgisi);
    }

    private async void OnPrintClicked(object sender, EventArgs e)
    {
        // Seçilen yazıcıyı ve şablonu al
        var selectedPrinter = PrinterPicker.SelectedItem?.ToString();
        var selectedTemplate = TemplatePicker.SelectedItem?.ToString();

        // Null kontrolü
        if (string.IsNullOrEmpty(selectedPrinter) || string.IsNullOrEmpty(selectedTemplate))
        {
            await DisplayAlert("Hata", "Lütfen yazıcıyı ve şablonu seçin.", "Tamam");
            return;
        }

        // Faturaya ait satırları al
        var satirlarSiparisEkle = _eklenenSatirlar.ToList();

        // An empty row list stops here, so GenerateReceiptContent always has a first row for the
        // ETTN and a last row for the currency.
        if (satirlarSiparisEkle == null || !satirlarSiparisEkle.Any())
        {
            await DisplayAlert("Hata", "Irsaliye satırları yüklenemedi veya boş.", "Tamam");
            return;
        }

        if (sirketModel == null)
        {
            // A completed task with a null model means the earlier load failed, so a new load
            // starts; a load still in progress is simply awaited.
            if (_sirketYukleme.IsCompleted)
                _sirketYukleme = InitiliazeSirket();
            await _sirketYukleme;
        }
        if (sirketModel == null)
        {
            await DisplayAlert("Hata", "Şirket bilgileri yüklenemedi.", "Tamam");
            return;
        }

        // Fiş içeriğini oluştur
        var receiptContent = GenerateReceiptContent(satirlarSiparisEkle, selectedTemplate);
        // Yazdırma işlemini gerçekleştir
        PrintReceipt(selectedPrinter, receiptContent);

      
        // The printer name is saved without waiting for PrintReceipt to finish, so it is stored
        // even when printing later fails.
        await SaveLastUsedPrinterInfo(selectedPrinter.ToString());




    }


    /// <summary>
    /// Maps Turkish letters to plain Latin ones before the ASCII encoding in PrintReceipt; for
    /// example "BİLGİ FİŞİ" becomes "BILGI FISI".
    /// </summary>
    private string ConvertTurkishCharacters(string input)
    {
        return input.Replace("ç", "c").Replace("Ç", "C")
                    .Replace("ğ", "g").Replace("Ğ", "G")
                    .Replace("ı", "i").Replace("İ", "I")
                    .Replace("ö", "o").Replace("Ö", "O")
                    .Replace("ş", "s").Replace("Ş", "S")
                    .Replace("ü", "u").Replace("Ü", "U");
    }


   



    /// <summary>
    /// Tells the API that the document identified by series, number, type and return flag has been
    /// printed. Returns true only on a success status; a failed status or HttpRequestException
    /// gives false, while other exceptions go up to the caller.
    /// </summary>
    private async Task<bool> SetEvrakYazdirildi(string kullaniciAdi, string lisansNumarasi, string SirketAdi,
        string evrakSeri, long evrakSira, string alisSatisTipi, string evrakTipi, string normalIade)
    {
        using (var handler = new HttpClientHandler())
        {
            // Accepts the server certificate only when there are no policy errors, the same result
            // as default validation.
            handler.ServerCertificateCustomValidationCallback = (message, cert, chain, errors) => errors == System.Net.Security.SslPolicyErrors.None;

            using (var client = new HttpClient(handler))
            {
                var apiUrl = $"{ApiSettingsPage.APIURL}/api/Irsaliye/SetEvrakYazdirildi?" +
                    $"kullaniciAdi={Uri.EscapeDataString(kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(SirketAdi ?? string.Empty)}&evrakSeri={evrakSeri}&evrakSira={evrakSira}&alisSatisTipi={alisSatisTipi}" +
                    $"&evrakTipi={evrakTipi}&normalIade={normalIade}";

                try
                {
                    // All values travel in the query string, so the POST has no body.
                    var response = await client.PostAsync(apiUrl, null);

                    if (response.IsSuccessStatusCode)
                    {
                        Console.WriteLine("Evrak yazdırma bilgisi başarıyla güncellendi.");
                        return true; // API'ye başarı ile güncellenmiş bilgisini döndür
                    }
                    else
                    {
                        Console.WriteLine($"API Hata: {response.ReasonPhrase}");
                        return false; // API'den hata alırsa false dön
                    }
                }
                catch (HttpRequestException httpEx)
                {
                    // HTTP hatası olursa
                    Console.WriteLine($"Bağlantı hatası: {httpEx.Message}");
                    return false; // Bağlantı hatası olursa false dön
                }
            }
        }
    }
    /// <summary>
    /// Fetches the company record and deserializes it case-insensitively. Any failure, including a
    /// non-success status turned into an exception below or the 15 second timeout, is logged and
    /// yields null.
    /// </summary>
    public async Task<SirketModel> LoadSirketModel(string kullaniciAdi, string lisansNumarasi, string sirketAdi)
    {
        try
        {
            var handler = new HttpClientHandler
            {
                ServerCertificateCustomValidationCallback = (sender, cert, chain, sslPolicyErrors) => sslPolicyErrors == System.Net.Security.SslPolicyErrors.None
            };

            using (var client = new HttpClient(handler))
            {
                client.Timeout = TimeSpan.FromSeconds(15);

                // The company name is sent both as sirketKodu and as sirketAdi.
                var apiUrl = $"{ApiSettingsPage.APIURL}/api/Sirket/GetSirketBySirketKodu?sirketKodu={sirketAdi}&kullaniciAdi={Uri.EscapeDataString(kullaniciAdi ?? string.Empty)}&" +
                             $"lisansNumarasi={Uri.EscapeDataString(lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(sirketAdi ?? string.Empty)}";

                var response = await client.GetAsync(apiUrl);
                if (response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();

                    // JSON string'ini SirketModel'e direkt deserialize edebiliriz
                    var options = new JsonSerializerOptions
                    {
                        PropertyNameCaseInsensitive = true
                    };

                    var sirketModel = JsonSerializer.Deserialize<SirketModel>(content, options);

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
            // Hata yönetimi
            Console.WriteLine($"Hata: {ex.Message}");
            return null;
        }
    }
    /// <summary>
    /// Builds the printable text. Needs sirketModel non-null and satirlar non-empty, both checked
    /// by OnPrintClicked. Only the exact text "40 Kolon" gives 40 columns; any other template gets
    /// 120.
    /// </summary>
    private string GenerateReceiptContent(List<IrsaliyeDetayModel> satirlar, string templateType)
    {
       
        var receipt = new StringBuilder();
        int formatWidth;
        if (templateType == "40 Kolon")
        {
            formatWidth = 40; // 40 sütunlu format
        }
        else
        {
            formatWidth = 120; // 120 sütunlu format
        }
     
        // Başlık ekleniyor
        receipt.AppendLine($"{sirketModel.Unvan}\r\n");
        // Each entry carries its own \r\n and AppendLine adds another line break, so entries are
        // separated by a blank line on the printer.
        receipt.AppendLine($"{sirketModel.Adres} {sirketModel.Ilce}/{sirketModel.Il}\r\n");
        receipt.AppendLine($"VD:{sirketModel.VergiDairesi} VN: {sirketModel.VergiNumarasi}\r\n");
        receipt.AppendLine($"Web:{sirketModel.WebAdresi}\r\n");
        receipt.AppendLine($"EPosta:{sirketModel.Eposta}\r\n");
        receipt.AppendLine($"Posta Kodu:{sirketModel.PostaKodu} Tel: {sirketModel.Telefon}\r\n");

        receipt.AppendLine($"                 BİLGİ FİŞİ             \r\n");



        if (_musteriDetay.EFatura == 1)
        {
            receipt.AppendLine($"TÜR: E-İRSALİYE\r\n");
        }
        else if (_musteriDetay.EFatura == 0)
        {
            receipt.AppendLine($"TÜR: E-İRSALİYE\r\n");
        }
        receipt.AppendLine($"Müşteri Unvanı: {_musteriDetay.Unvan}\r\n");
        receipt.AppendLine($"Müşteri Kodu  : {_musteriDetay.MusteriKodu}\r\n");
        receipt.AppendLine($"Adres         : {_musteriDetay.Adres}\r\n");

        receipt.AppendLine($"İl/İlçe       : {_musteriDetay.Il}/{_musteriDetay.Ilce}\r\n");
       
        receipt.AppendLine($"Önceki Bakiye : {_musteriDetay.BAKIYE?.ToString("N2")}\r\n");
        // BAKIYE is nullable. When it is null, both this sum and the previous line come out
        // empty instead of 0.00.
        receipt.AppendLine($"Bakiye        : {_musteriDetay.BAKIYE + _genelToplam:N2}\r\n");


        receipt.AppendLine($"Evrak Seri    : {_evrakSeri}\r\n");
        receipt.AppendLine($"Evrak Sıra    : {_evrakSira}\r\n");
        // The date is the document date, while the time comes from the clock when the receipt is
        // built.
        receipt.AppendLine($"Tarih         : {_evrakTarihi.ToString("dd.MM.yyyy")}\r\n");
        receipt.AppendLine($"Saat          : {DateTime.Now.ToString("HH:mm")}\r\n");

        // Ayraç
        receipt.AppendLine($"{new string('-', formatWidth)}\r\n");

        // Totals below are labelled with the currency of the last row, since each pass overwrites
        // this.
        string sonDovizTipi = "";

        var sayac = 0;
        foreach (var satir in satirlar)
        {
            sonDovizTipi = satir.DovizTipi;

       
          
            // The ETTN is printed once, taken from the first row's MasterGuid, under its own
            // separator.
            if (sayac==0)
            {
                receipt.AppendLine($"ETTN : {satir.MasterGuid}\r\n");
                receipt.AppendLine($"{new string('-', formatWidth)}\r\n");
            }

            if (templateType == "40 Kolon")
            {
               

                // Negative widths left-align and positive widths right-align; longer values are
                // not cut, so a stock name over 20 characters widens the line.
                receipt.AppendLine($"{satir.StokKodu,-10} {satir.StokAdi,-20}\r\n");
                receipt.AppendLine($"{satir.Miktar,5} {satir.BirimKodu,-5} {satir.Fiyat,10:N2} {satir.DovizKodu,-3}  KDV: {satir.KdvOrani}%\r\n");
                receipt.AppendLine($"{satir.Iskonto1,3}% {satir.Iskonto2,3}%  {satir.Iskonto3,3}% {satir.Iskonto4,3}%  {satir.AraToplam,10:N2} {satir.DovizKodu}\r\n");
            }
            else if (templateType == "120 Kolon")
            {
                // A template other than these two names prints no row lines, though the width is
                // still 120.
                receipt.AppendLine($"{satir.StokKodu,-10} {satir.StokAdi,-20} Miktar: {satir.Miktar,5} {satir.BirimKodu,-5} " +
                    $"Fiyat: {satir.Fiyat,10:N2} {satir.DovizKodu,-3} KDV: {satir.KdvOrani}%  " +
                    $"İskonto1: {satir.Iskonto1,5}%  İskonto2: {satir.Iskonto2,5}%  İskonto3: {satir.Iskonto3,5}%  İskonto4: {satir.Iskonto4,5}%  " +
                    $"AraToplam: {satir.AraToplam,10:N2} {satir.DovizKodu}\r\n");
            }
            sayac++;
        }

        // Ayraç
        receipt.AppendLine($"{new string('-', formatWidth)}\r\n");
        // The label is padded to formatWidth - 15 and the amount right-aligned in 15 characters,
        // so the pair fills the width before the currency: with 40 columns, 25 + 15 = 40; with
        // 120, 105 + 15 = 120.
        receipt.AppendLine($"{"Ara Toplam (Iskontosuz):".PadRight(formatWidth - 15)}{_iskontosuzAraToplam,15:N2} {sonDovizTipi}\r\n");
        receipt.AppendLine($"{"İskonto Toplamı        :".PadRight(formatWidth - 15)}{_iskontoToplami,15:N2} {sonDovizTipi}\r\n");
        receipt.AppendLine($"{"Ara Toplam             :".PadRight(formatWidth - 15)}{_araToplam,15:N2} {sonDovizTipi}\r\n");
        receipt.AppendLine($"{"KDV Toplamı            :".PadRight(formatWidth - 15)}{_kdvToplami,15:N2} {sonDovizTipi}\r\n");
        receipt.AppendLine($"{"Genel Toplam           :".PadRight(formatWidth - 15)}{_genelToplam,15:N2} {sonDovizTipi}\r\n");
        receipt.AppendLine($"\r\n");

        // Plasiyer values come from preferences and print empty when not set.
        receipt.AppendLine($"{"Plasiyer Kodu          :".PadRight(formatWidth - 15)}{Preferences.Get("PlasiyerKodu", "")}\r\n");


        receipt.AppendLine($"{"Plasiyer Adi           :".PadRight(formatWidth - 15)}{Preferences.Get("PlasiyerAdi", "")}\r\n");

        receipt.AppendLine($"\r\n");
        receipt.AppendLine($"\r\n");

        receipt.AppendLine($"\r\n");
        // Geri bildirim
        receipt.AppendLine($"Adres:{sirketModel.FaturaLink}\r\n"); // Alt kısma ekleyin
        receipt.AppendLine($"\r\n");
        receipt.AppendLine($"\r\n");
        receipt.AppendLine($"\r\n");

        return receipt.ToString();
    }
    /// <summary>
    /// Connects to the named paired printer, sends the receipt, reports the print to the API and
    /// optionally opens the signature page. An exception anywhere, including from
    /// SetEvrakYazdirildi or the navigation, shows an error alert; the finally block always
    /// releases the socket.
    /// </summary>
    private async void PrintReceipt(string printerName, string content)
    {
        try
        {
            // Önceki soketi kapat
            if (_bluetoothSocket != null && _bluetoothSocket.IsConnected)
            {
                _bluetoothSocket.Close();
                _bluetoothSocket.Dispose();
                _bluetoothSocket = null;
            }

            // With duplicate names, the first matching paired device is used.
            var printer = _bluetoothAdapter.BondedDevices.FirstOrDefault(d => d.Name == printerName);
            if (printer == null)
            {
                await DisplayAlert("Hata", "Yazıcı bulunamadı.", "Tamam");
                return;
            }

            // Uses the first service UUID the device reports; an empty list throws and is reported
            // by the catch block.
            _bluetoothSocket = printer.CreateRfcommSocketToServiceRecord(printer.GetUuids()[0].Uuid);

            await _bluetoothSocket.ConnectAsync();

            var outputStream = _bluetoothSocket.OutputStream;


            var convertedData = ConvertTurkishCharacters(content);
            // After conversion, ASCII encoding turns any remaining non-ASCII character into '?'.
            var data = Encoding.ASCII.GetBytes(convertedData);

            await outputStream.WriteAsync(data, 0, data.Length);


            outputStream.Close();

            await DisplayAlert("Başarılı", "Yazdırma işlemi tamamlandı.", "Tamam");

            // API için evrak yazdırıldı bilgisi gönder
            var apiSonuc = await SetEvrakYazdirildi(_kullaniciAdi, _lisansNumarasi, _sirketAdi,
             _evrakSeri, _evrakSira, _alisSatisTipi, _evrakTipi, _normalIade);
            // A failed API report does not undo or repeat the print; the user is only warned.
            if (apiSonuc == false)
            {
                await DisplayAlert("Uyarı", "Yazdırma işlemi Başarılı, ancak yazdırma durumu API'ye bildirilemedi.", "Tamam");
            }

            // The login's IrsaliyeImza asks for the customer's signature on the printed document.
            if (Preferences.Default.Get("IrsaliyeImza", false))
                await Navigation.PushAsync(new SignaturePage(_kullaniciAdi, _lisansNumarasi, _sirketAdi, _evrakSeri, _evrakSira, Preferences.Default.Get("PlasiyerKodu", ""), _evrakTipi, _normalIade, _musteriDetay.MusteriKodu));
        }
        catch (Exception ex)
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
}
