/*
 * Turns a finished invoice into a plain-text slip, sends it over a Bluetooth RFCOMM socket to a
 * paired printer and then reports the print to the server. The constructor copies the invoice
 * figures, starts loading the company header and fills the printer picker from paired devices,
 * preselecting the stored printer. OnPrintClicked checks the picks and the lines, makes sure the
 * company header is there and fetches the current balance. It then builds the text with
 * GenerateReceiptContent and hands it to PrintReceipt, which writes it, calls SetEvrakYazdirildi
 * and may open SignaturePage. GenerateReceiptContent reads sirketModel, so that must be non-null
 * first, which OnPrintClicked checks.
 */
using Android.Bluetooth;
using MideTra.Models;
using System.Collections.ObjectModel;
using System.Text;
using System.Text.Json;

namespace MideTra.Pages;

/// <summary>
/// Prints an invoice on a paired Bluetooth printer (40 or 120 columns) and reports it to
/// api/Fatura/SetEvrakYazdirildi. Same shape as PrinterSelectionPageIrsaliye.
/// </summary>
public partial class PrinterSelectionPageFatura : ContentPage
{
    private readonly BluetoothAdapter _bluetoothAdapter;
    /// <summary>
    /// Opened for each print in PrintReceipt and closed and cleared in its finally block.
    /// </summary>
    private BluetoothSocket _bluetoothSocket;
    private readonly MusteriDetayModel _musteriDetay;
    private readonly DateTime _evrakTarihi;
    /// <summary>
    /// The caller computes these totals and they are printed as given. Only _genelToplam also feeds
    /// the balance lines.
    /// </summary>
    private readonly double _iskontosuzAraToplam, _araToplam, _iskontoToplami, _kdvToplami, _genelToplam;
    private readonly string _evrakSeri, _alisSatisTipi, _evrakTipi, _normalIade, _kullaniciAdi, _lisansNumarasi, _sirketAdi;
    private readonly long _evrakSira;
    private readonly ObservableCollection<FaturaDetayModel> _eklenenSatirlar;
    private SirketModel sirketModel;
    /// <summary>
    /// Fetched again on each print. It is null when that fetch fails, and then
    /// GenerateReceiptContent derives the balance from the card.
    /// </summary>
    private double? _bakiye;

    public PrinterSelectionPageFatura(string kullaniciAdi, string lisansNumarasi, string sirketAdi, string evrakSeri, long evrakSira,
        string alisSatisTipi, string evrakTipi, string normalIade, MusteriDetayModel musteriDetay,
        double iskontosuzAraToplam, double araToplam, double iskontoToplami, double kdvToplami, double genelToplam, DateTime evrakTarihi,
        ObservableCollection<FaturaDetayModel> eklenenSatirlar)
    {
        InitializeComponent();
        _kullaniciAdi = kullaniciAdi;
        _lisansNumarasi = lisansNumarasi;
        _sirketAdi = sirketAdi;
        _evrakSeri = evrakSeri;
        _evrakSira = evrakSira;
        _alisSatisTipi = alisSatisTipi;
        _evrakTipi = evrakTipi;
        _normalIade = normalIade;
        _musteriDetay = musteriDetay;
        _iskontosuzAraToplam = iskontosuzAraToplam;
        _araToplam = araToplam;
        _iskontoToplami = iskontoToplami;
        _kdvToplami = kdvToplami;
        _genelToplam = genelToplam;
        _evrakTarihi = evrakTarihi;
        _eklenenSatirlar = eklenenSatirlar;
        // Not awaited, so the header may still be loading when print is pressed; OnPrintClicked
        // loads it itself in that case.
        InitiliazeSirket();
        _bluetoothAdapter = BluetoothAdapter.DefaultAdapter;
        // With no adapter or Bluetooth off the constructor stops here, so the picker gets no items
        // and no printer is preselected.
        if (_bluetoothAdapter == null || !_bluetoothAdapter.IsEnabled)
        {
            DisplayAlert("Hata", "Bluetooth etkin değil. Lütfen Bluetooth'u açın.", "Tamam");
            return;
        }
        // Picker items are device names. PrintReceipt finds the device again by this name, so two
        // paired devices with the same name resolve to the first.
        PrinterPicker.ItemsSource = _bluetoothAdapter.BondedDevices.Select(d => d.Name).ToList();
        LoadLastUsedPrinterInfo();
    }

    private async Task InitiliazeSirket()
    {
        sirketModel = await LoadSirketModel(_kullaniciAdi, _lisansNumarasi, _sirketAdi);
    }

    private async Task LoadLastUsedPrinterInfo()
    {
        // After SaveLastUsedPrinterInfo the table holds a single row, so the first row is the
        // printer used last.
        var sonYazici = await App.Database.Table<LastUsedPrinter>().FirstOrDefaultAsync();
        if (sonYazici != null)
        {
            PrinterPicker.SelectedItem = sonYazici.YaziciAdi;
        }
    }

    private async Task SaveLastUsedPrinterInfo(string yaziciAdi)
    {
        // Deleting before inserting keeps only the newest printer name.
        await App.Database.DeleteAllAsync<LastUsedPrinter>();
        await App.Database.InsertAsync(new LastUsedPrinter { YaziciAdi = yaziciAdi });
    }

    private async void OnPrintClicked(object sender, EventArgs e)
    {
        var selectedPrinter = PrinterPicker.SelectedItem?.ToString();
        var selectedTemplate = TemplatePicker.SelectedItem?.ToString();
        if (string.IsNullOrEmpty(selectedPrinter) || string.IsNullOrEmpty(selectedTemplate))
        {
            await DisplayAlert("Hata", "Lütfen yazıcıyı ve şablonu seçin.", "Tamam");
            return;
        }
        // An empty or null collection stops here before anything is printed.
        // GenerateReceiptContent relies on this, as it reads the first and the last line.
        var satirlar = _eklenenSatirlar?.ToList();
        if (satirlar == null || !satirlar.Any())
        {
            await DisplayAlert("Hata", "Fatura satırları yüklenemedi veya boş.", "Tamam");
            return;
        }
        // Covers the constructor's load not having finished or having failed. A second failure
        // stops the print.
        sirketModel ??= await LoadSirketModel(_kullaniciAdi, _lisansNumarasi, _sirketAdi);
        if (sirketModel == null)
        {
            await DisplayAlert("Hata", "Şirket bilgileri alınamadı.", "Tamam");
            return;
        }
        // Fetched each time so a reprint shows the current balance.
        _bakiye = await LoadMusteriBakiye();
        await PrintReceipt(selectedPrinter, GenerateReceiptContent(satirlar, selectedTemplate));
        // PrintReceipt catches its own errors, so the name is stored whether or not printing
        // worked.
        await SaveLastUsedPrinterInfo(selectedPrinter);
    }

    private string ConvertTurkishCharacters(string input)
    {
        // Encoding.ASCII turns each non-ASCII character into '?', so Turkish letters are mapped to
        // plain Latin ones first. For example, "Müşteri Unvanı" becomes "Musteri Unvani".
        return input.Replace("ç", "c").Replace("Ç", "C").Replace("ğ", "g").Replace("Ğ", "G").Replace("ı", "i").Replace("İ", "I")
                    .Replace("ö", "o").Replace("Ö", "O").Replace("ş", "s").Replace("Ş", "S").Replace("ü", "u").Replace("Ü", "U");
    }

    /// <summary>Adds one to the invoice's print count on the server; false when that fails.</summary>
    private async Task<bool> SetEvrakYazdirildi()
    {
        try
        {
            using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };
            // The invoice is identified by series, sequence, purchase/sale type, document type and
            // the normal/return flag. The POST sends no body.
            var response = await client.PostAsync($"{ApiSettingsPage.APIURL}/api/Fatura/SetEvrakYazdirildi?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}" +
                $"&evrakSeri={_evrakSeri}&evrakSira={_evrakSira}&alisSatisTipi={_alisSatisTipi}&evrakTipi={_evrakTipi}&normalIade={_normalIade}", null);
            // A non-success status or an exception both give false; PrintReceipt then only warns,
            // and the print itself stands.
            return response.IsSuccessStatusCode;
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Bağlantı hatası: {ex.Message}");
            return false;
        }
    }

    /// <summary>The customer's balance on the server, which already holds this invoice (its lines are saved as they are added); null on any failure.</summary>
    private async Task<double?> LoadMusteriBakiye()
    {
        try
        {
            using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };
            // GetStringAsync throws on a non-success status, which lands in the catch and returns
            // null.
            var json = await client.GetStringAsync($"{ApiSettingsPage.APIURL}/api/Musteri/GetMusteriBakiye?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&musteriKodu={_musteriDetay.MusteriKodu}");
            // Only the first element is read. An empty list gives null, but a first element
            // without the "BAKIYE" key gives 0.
            return JsonSerializer.Deserialize<List<Dictionary<string, double>>>(json)?.FirstOrDefault()?.GetValueOrDefault("BAKIYE");
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Hata: {ex.Message}");
            return null;
        }
    }

    /// <summary>The company header for the slip; null on any failure.</summary>
    public async Task<SirketModel> LoadSirketModel(string kullaniciAdi, string lisansNumarasi, string sirketAdi)
    {
        try
        {
            using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };
            var response = await client.GetAsync($"{ApiSettingsPage.APIURL}/api/Sirket/GetSirketBySirketKodu?sirketKodu={sirketAdi}&kullaniciAdi={Uri.EscapeDataString(kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(sirketAdi ?? string.Empty)}");
            if (!response.IsSuccessStatusCode)
            {
                // A failed status is turned into an exception so it shares the catch below and
                // yields null.
                throw new Exception("Şirket verileri alınamadı.");
            }
            // Case-insensitive, so the server's property casing need not match SirketModel.
            return JsonSerializer.Deserialize<SirketModel>(await response.Content.ReadAsStringAsync(), new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Hata: {ex.Message}");
            return null;
        }
    }

    private string GenerateReceiptContent(List<FaturaDetayModel> satirlar, string templateType)
    {
        var receipt = new StringBuilder();
        // Only the exact text "40 Kolon" gives 40 columns; any other template gives 120.
        int formatWidth = templateType == "40 Kolon" ? 40 : 120;
        // AppendLine adds its own line break after the appended "\r\n", so every call leaves an
        // empty row after its text.
        void Satir(string metin) => receipt.AppendLine(metin + "\r\n");
        string ayrac = new string('-', formatWidth);

        Satir(sirketModel.Unvan);
        Satir($"{sirketModel.Adres} {sirketModel.Ilce}/{sirketModel.Il}");
        Satir($"VD:{sirketModel.VergiDairesi} VN: {sirketModel.VergiNumarasi}");
        Satir($"Web:{sirketModel.WebAdresi}");
        Satir($"EPosta:{sirketModel.Eposta}");
        Satir($"Posta Kodu:{sirketModel.PostaKodu} Tel: {sirketModel.Telefon}");
        Satir("                 BİLGİ FİŞİ             ");
        // EFatura values other than 1 and 0 print no type line.
        if (_musteriDetay.EFatura == 1)
        {
            Satir("TÜR: E-FATURA");
        }
        else if (_musteriDetay.EFatura == 0)
        {
            Satir("TÜR: E-ARŞİV FATURA");
        }
        Satir($"Evrak Tipi    : {_alisSatisTipi} {_evrakTipi} {_normalIade}");
        Satir($"Müşteri Unvanı: {_musteriDetay.Unvan}");
        Satir($"Müşteri Kodu  : {_musteriDetay.MusteriKodu}");
        Satir($"Adres         : {_musteriDetay.Adres}");
        Satir($"İl/İlçe       : {_musteriDetay.Il}/{_musteriDetay.Ilce}");
        // A sale adds to the customer's balance, a purchase or a sales return takes from it.
        double etki = (_alisSatisTipi == "ALIS") ^ (_normalIade == "IADE") ? -_genelToplam : _genelToplam;
        // The server's balance already holds this invoice; without it the card's balance is taken as the one before it.
        double bakiye = _bakiye ?? (_musteriDetay.BAKIYE ?? 0) + etki;
        // Worked example: a sale with _genelToplam 500 and a server balance of 1,500 prints a
        // previous balance of 1,000 and a balance of 1,500. Without the server value and with a
        // card balance of 1,000, bakiye is 1,500 and the previous balance is again 1,000. For ALIS
        // with IADE both sides of ^ are true, so the effect is +500, as for a sale.
        Satir($"Önceki Bakiye : {bakiye - etki:N2}");
        Satir($"Bakiye        : {bakiye:N2}");
        Satir($"Evrak Seri    : {_evrakSeri}");
        Satir($"Evrak Sıra    : {_evrakSira}");
        Satir($"Tarih         : {_evrakTarihi:dd.MM.yyyy}");
        // The time is taken when the slip is built, while the date is the document's own.
        Satir($"Saat          : {DateTime.Now:HH:mm}");
        Satir(ayrac);
        // The ETTN comes from the first line's MasterGuid; the list is known to be non-empty.
        Satir($"ETTN : {satirlar[0].MasterGuid}");
        Satir(ayrac);
        foreach (var satir in satirlar)
        {
            // The 40-column layout spreads each item over three rows. The alignment widths pad
            // short values but don't cut long ones, so a long StokAdi makes its row wider.
            if (formatWidth == 40)
            {
                Satir($"{satir.StokKodu,-10} {satir.StokAdi,-20}");
                Satir($"{satir.Miktar,5} {satir.BirimKodu,-5} {satir.Fiyat,10:N2} {satir.DovizKodu,-3}  KDV: {satir.KdvOrani}%");
                Satir($"{satir.Iskonto1,3}% {satir.Iskonto2,3}%  {satir.Iskonto3,3}% {satir.Iskonto4,3}%  {satir.AraToplam,10:N2} {satir.DovizKodu}");
            }
            else
            {
                // The 120-column layout puts the whole item on one row.
                Satir($"{satir.StokKodu,-10} {satir.StokAdi,-20} Miktar: {satir.Miktar,5} {satir.BirimKodu,-5} Fiyat: {satir.Fiyat,10:N2} {satir.DovizKodu,-3} KDV: {satir.KdvOrani}%  " +
                      $"İskonto1: {satir.Iskonto1,5}%  İskonto2: {satir.Iskonto2,5}%  İskonto3: {satir.Iskonto3,5}%  İskonto4: {satir.Iskonto4,5}%  AraToplam: {satir.AraToplam,10:N2} {satir.DovizKodu}");
            }
        }
        // The currency printed beside every total comes from the last line only.
        string doviz = satirlar[^1].DovizTipi;
        Satir(ayrac);
        // Each label is padded to width minus 15, and the amount is right-aligned in 15
        // characters. The number therefore ends at column 40 or 120, with the currency after it;
        // with 40 columns the label takes 25 characters.
        Satir($"{"Ara Toplam (Iskontosuz):".PadRight(formatWidth - 15)}{_iskontosuzAraToplam,15:N2} {doviz}");
        Satir($"{"İskonto Toplamı        :".PadRight(formatWidth - 15)}{_iskontoToplami,15:N2} {doviz}");
        Satir($"{"Ara Toplam             :".PadRight(formatWidth - 15)}{_araToplam,15:N2} {doviz}");
        Satir($"{"KDV Toplamı            :".PadRight(formatWidth - 15)}{_kdvToplami,15:N2} {doviz}");
        Satir($"{"Genel Toplam           :".PadRight(formatWidth - 15)}{_genelToplam,15:N2} {doviz}");
        Satir("");
        // The plasiyer code and name come from stored preferences and are empty when none are
        // stored.
        Satir($"{"Plasiyer Kodu          :".PadRight(formatWidth - 15)}{Preferences.Get("PlasiyerKodu", "")}");
        Satir($"{"Plasiyer Adi           :".PadRight(formatWidth - 15)}{Preferences.Get("PlasiyerAdi", "")}");
        Satir("\r\n\r\n");
        Satir($"Adres:{sirketModel.FaturaLink}");
        Satir("\r\n\r\n");
        return receipt.ToString();
    }

    private async Task PrintReceipt(string printerName, string content)
    {
        try
        {
            // The device is looked up again by its picker name; the first match is used.
            var printer = _bluetoothAdapter.BondedDevices.FirstOrDefault(d => d.Name == printerName);
            if (printer == null)
            {
                await DisplayAlert("Hata", "Yazıcı bulunamadı.", "Tamam");
                return;
            }
            // Connects to the first service UUID the device reports.
            _bluetoothSocket = printer.CreateRfcommSocketToServiceRecord(printer.GetUuids()[0].Uuid);
            await _bluetoothSocket.ConnectAsync();
            var outputStream = _bluetoothSocket.OutputStream;
            // The whole slip is converted, ASCII-encoded and written in a single call.
            var data = Encoding.ASCII.GetBytes(ConvertTurkishCharacters(content));
            await outputStream.WriteAsync(data, 0, data.Length);
            outputStream.Close();
            await DisplayAlert("Başarılı", "Yazdırma işlemi tamamlandı.", "Tamam");
            // The server is told only after the data has been written. If that report fails the
            // user is only warned.
            if (!await SetEvrakYazdirildi())
            {
                await DisplayAlert("Uyarı", "Yazdırma işlemi Başarılı, ancak yazdırma durumu API'ye bildirilemedi.", "Tamam");
            }

            // The login's FaturaImza asks for the customer's signature on the printed document.
            if (Preferences.Default.Get("FaturaImza", false))
                await Navigation.PushAsync(new SignaturePage(_kullaniciAdi, _lisansNumarasi, _sirketAdi, _evrakSeri, _evrakSira, Preferences.Default.Get("PlasiyerKodu", ""), _evrakTipi, _normalIade, _musteriDetay.MusteriKodu));
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", $"Yazdırma işlemi sırasında bir hata oluştu: {ex.Message}", "Tamam");
        }
        finally
        {
            // Runs on success and on failure, so the next print always opens a new socket.
            _bluetoothSocket?.Close();
            _bluetoothSocket?.Dispose();
            _bluetoothSocket = null;
        }
    }
}
