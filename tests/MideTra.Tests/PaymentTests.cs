/*
 * Drives the mobile app end to end through the shared fixture's text commands to check collections
 * and expenses. Each test logs in, opens a customer's collection or expense page, saves lines, and
 * then reads the in-process server's store under its lock to confirm what was kept. Open and Line
 * are called in that order: Open ends on the payment page, and Line saves one line there and
 * returns the refreshed screen text. SaveAndPrint builds on both and leaves the app on the page
 * that printing opens, and the receipt and signature tests continue from that page.
 */
using System.Globalization;
using System.Net.Http.Json;
using ApiServer;
using SkiaSharp;
using SkiaSharp.Views.Maui.Controls;

namespace MideTra.Tests;

[Collection("app")]
public class PaymentTests(AppFixture app)
{
    /// <summary>
    /// Turkish culture makes the expected balance text use the same separators the page shows; for
    /// example, 1750 formatted with N2 comes out as 1.750,00.
    /// </summary>
    static readonly CultureInfo Tr = new("tr-TR");
    SirketVerisi Veri => app.Store.Of("ANADOLU");
    /// <summary>
    /// Takes the store's lock, as every store read in these tests does, so the balance is computed
    /// while no other holder of that lock changes the data.
    /// </summary>
    double Bakiye(string musteri) { lock (app.Store.Lock) return MusteriApi.Bakiye(Veri, musteri); }
    /// <summary>
    /// Builds the balance line exactly as the page prints it so tests can match it with Contains;
    /// for example, 1750 gives "Bakiye: 1.750,00 TL".
    /// </summary>
    static string Tl(double d) => $"Bakiye: {d.ToString("N2", Tr)} TL";

    // From the start: login, the customer found on the route page, its menu, then the payment or expense button.
    async Task<string> Open(string user, string password, string musteri, string button)
    {
        await app.Login(user, password);
        // Searching by code before selecting row 1 picks the searched customer from the route
        // list.
        await app.Do("type _araEntry " + musteri);
        await app.Do("row _rotaView 1");
        await app.Do("tap Diğer İşlemler");
        // The button tap's output is joined to a fresh screen dump so callers can check both an
        // alert the tap raised and the page left on top, as the expense-refusal test does.
        return await app.Do("tap " + button) + await app.Do("show");
    }

    async Task<string> Line(string odemeTipi, string kasa, string tutar)
    {
        await app.Do("pick OdemeTipiPicker " + odemeTipi);
        // Currency is fixed to TL, which the balance expectations rely on; the till must be given
        // by its full picker text.
        await app.Do("pick DovizTipiPicker TL");
        await app.Do("pick KasaPicker " + kasa);
        await app.Do("type TutarEntry " + tutar);
        // Kaydet stores only this line, and the returned screen lists every line saved so far
        // under the same document number.
        await app.Do("tap Kaydet");
        return await app.Do("show");
    }

    /// <summary>
    /// The number is compared as text because the tests take it from the screen, so EVRAKSIRANO is
    /// converted with ToString before matching.
    /// </summary>
    List<TahsilatMasraf> Fis(string seri, string sira) { lock (app.Store.Lock) return Veri.Tahsilatlar.Where(t => t.EVRAKSERI == seri && t.EVRAKSIRANO.ToString() == sira).ToList(); }

    /// <summary>
    /// Takes the first screen line of the form entry Name: "value" and returns the text between its
    /// first pair of quotes; First throws if the entry is not on the screen.
    /// </summary>
    static string Entry(string screen, string name) => screen.Split('\n').First(l => l.StartsWith($"entry {name}: ")).Split('"')[1];

    // A cash payment saved on M002 and its receipt printed on the paired printer; leaves the page the print opens.
    async Task<(string Seri, string Sira, string Printer)> SaveAndPrint(string tutar)
    {
        // A new file name per call keeps one print's output apart from another's, and
        // HOST_PRINTERS maps the printer name Yazici to that file for the print that follows.
        var printer = Path.Combine(app.DataDir, "yazici-" + Guid.NewGuid().ToString("N") + ".txt");
        Environment.SetEnvironmentVariable("HOST_PRINTERS", "Yazici=" + printer);
        await Open("ahmet", "1234", "M002", "Tahsilat Al");
        var screen = await Line("NAKIT", "NK-AHMET - Ahmet Yılmaz Araç Kasası", tutar);
        await app.Do("tap Yazdır");
        await app.Do("pick PrinterPicker Yazici");
        await app.Do("pick TemplatePicker 40 Kolon Şablon");
        Assert.Contains("Yazdırma işlemi tamamlandı", await app.Do("tap Yazdır"));
        await app.Do("answer Tamam");
        // Series and number come from the screen captured right after saving, before printing
        // moved away from that page.
        return (Entry(screen, "EvrakSeriEntry"), Entry(screen, "EvrakSiraEntry"), printer);
    }

    [Fact]
    public async Task PaymentIsSavedListedLowersTheBalanceAndALineIsDeleted()
    {
        // Balance before anything is saved, the baseline for the drops expected below.
        var once = Bakiye("M001");
        var screen = await Open("zeynep", "5678", "M001", "Tahsilat Al");
        Assert.Contains("(TahsilatMasrafPage)", screen);
        var sira = Entry(screen, "EvrakSiraEntry");
        Assert.Equal("TAH-zeynep", Entry(screen, "EvrakSeriEntry"));
        // The suggested number must be one past the highest number stored for this series, or 1
        // when the series is unused, through DefaultIfEmpty(0).
        lock (app.Store.Lock)
            Assert.Equal(Veri.Tahsilatlar.Where(t => t.EVRAKSERI == "TAH-zeynep").Select(t => t.EVRAKSIRANO).DefaultIfEmpty(0).Max() + 1, long.Parse(sira));

        await Line("NAKIT", "NK-TL - Merkez Nakit Kasa TL", "1500");
        screen = await Line("KREDIKARTI", "KK-POS - Kredi Kartı POS", "250");
        Assert.Contains("list KaydedilenSatirlarCollectionView: 2 rows", screen);
        Assert.Contains("[1] Tipi: | NAKIT | Kasa: | NK-TL | Tutar: | 1500 | Doviz: | TL", screen);
        Assert.Contains("[2] Tipi: | KREDIKARTI | Kasa: | KK-POS | Tutar: | 250", screen);
        // Both lines lower the balance whatever their payment type: 1500 + 250 gives a drop of
        // 1750.
        Assert.Contains(Tl(once - 1750), screen);

        // Deleting the second line (card, 250) gives 250 back, so once - 1500 is expected and only
        // the cash row stays in the store.
        Assert.Contains("Silme İşlemi", await app.Do("rowtap KaydedilenSatirlarCollectionView 2 İptal"));
        await app.Do("answer Evet");
        await app.Do("answer Tamam");
        screen = await app.Do("show");
        Assert.Contains("list KaydedilenSatirlarCollectionView: 1 rows", screen);
        Assert.Contains(Tl(once - 1500), screen);
        var kalan = Assert.Single(Fis("TAH-zeynep", sira));
        Assert.Equal(("M001", "TAHSILAT", "NAKIT", "NK-TL", 1500.0), (kalan.MUSTERIKODU, kalan.EVRAKTIPI, kalan.ACIKLAMA, kalan.KASAKODU, kalan.ALACAK));
    }

    [Fact]
    public async Task ExpenseIsRecordedOnTheSalespersonsOwnCardWithoutABalanceChange()
    {
        var once = Bakiye("ahmet");
        // The expense page is opened on the card whose code is the salesperson's own login, which
        // the route search finds.
        var screen = await Open("ahmet", "1234", "ahmet", "Masraf İşle");
        Assert.Contains("(TahsilatMasrafPage)", screen);
        await app.Do("type Aciklama2Entry yakıt");
        screen = await Line("NAKIT", "NK-AHMET - Ahmet Yılmaz Araç Kasası", "320");
        Assert.Contains("Kasa: | NK-AHMET | Tutar: | 320 | Doviz: | TL | Açıklama: | yakıt", screen);
        Assert.Contains(Tl(once), screen);
        var masraf = Assert.Single(Fis(Entry(screen, "EvrakSeriEntry"), Entry(screen, "EvrakSiraEntry")));
        Assert.Equal(("ahmet", "MASRAF", 320.0), (masraf.MUSTERIKODU, masraf.EVRAKTIPI, masraf.ALACAK));
        // The stored row is of type MASRAF, but the balance both on screen and in the store stays
        // at the baseline.
        Assert.Equal(once, Bakiye("ahmet"));
    }

    [Fact]
    public async Task AnExpenseGoesOnlyOnTheCardWhoseCodeIsTheSalespersons()
    {
        var screen = await Open("ahmet", "1234", "M001", "Masraf İşle");
        // A customer whose code differs from the salesperson's raises an alert, and confirming it
        // goes back to the customer page.
        Assert.Contains("Plasiyer Kodu ile", screen);
        await app.Do("answer Tamam");
        Assert.Contains("(MusteriDetayPage)", await app.Do("show"));

        int adet;
        // Row count before the direct request, so the refusal can be shown to have stored nothing.
        lock (app.Store.Lock) adet = Veri.Tahsilatlar.Count;
        using var http = new HttpClient();
        // Skips the page and posts the same mismatched expense straight to the server, with number
        // 999, to check that the server itself answers 400.
        var cevap = await http.PostAsJsonAsync(app.Url + "/api/Tahsilat/CreateTahsilatMasraf", new Dictionary<string, object>
        {
            ["KULLANICIADI"] = "ahmet", ["LISANSNUMARASI"] = "LIS-ANA-0001", ["SIRKETADI"] = "ANADOLU", ["MUSTERIKODU"] = "M001", ["EVRAKTIPI"] = "MASRAF",
            ["EVRAKSERI"] = "TAH-ahmet", ["EVRAKSIRANO"] = 999, ["HAREKETTURU"] = "A", ["ACIKLAMA"] = "NAKIT", ["ALACAK"] = 50.0, ["KASAKODU"] = "NK-AHMET", ["TARIH"] = DateTime.Today,
        });
        Assert.Equal(System.Net.HttpStatusCode.BadRequest, cevap.StatusCode);
        lock (app.Store.Lock) Assert.Equal(adet, Veri.Tahsilatlar.Count);
    }

    [Fact]
    public async Task ReceiptPrintsThePaymentJustSavedAndMarksItPrinted()
    {
        var (seri, sira, printer) = await SaveAndPrint("430");
        // The receipt text is read from the file that the printer mapping wrote to.
        var fis = File.ReadAllText(printer);
        Assert.Contains($"Evrak Seri: {seri}", fis);
        Assert.Contains($"Evrak Sira: {sira}", fis);
        Assert.Contains("NAKIT ?430,00", fis);
        Assert.Contains("Tahsilati Yapan: ahmet", fis);
        Assert.Contains("TAHSILAT MAKBUZU", fis);
        Assert.Contains("Unvan: Gunes Bakkaliyesi", fis);
        // Every stored line of the document has a print count of 1 after one print.
        Assert.All(Fis(seri, sira), t => Assert.Equal(1, t.YAZDIRMASAYISI));
        Assert.Contains("(SignaturePage)", await app.Do("show"));
        Assert.Contains("İmza başarıyla gönderildi", await app.Do("tap Kaydet ve Gönder"));  // nothing drawn
        await app.Do("answer Tamam");
    }

    [Fact]
    public async Task SignatureIsDrawnSentShownAgainAndCleared()
    {
        var (seri, sira, _) = await SaveAndPrint("90");
        Assert.Contains("canvas: SignatureCanvas", await app.Do("show"));
        // Draws one stroke through these five points on the canvas.
        await app.Do("touch 20,150 80,60 150,240 220,80 280,200");
        var url = MideTra.Pages.ApiSettingsPage.APIURL;
        MideTra.Pages.ApiSettingsPage.APIURL = "http://127.0.0.1:1";  // no server there: the request fails
        Assert.Contains("alert: Hata | İmza gönderilemedi", await app.Do("tap Kaydet ve Gönder"));
        await app.Do("answer Tamam");
        // Restores the saved address so the retry reaches the in-process server and later tests
        // see the usual value.
        MideTra.Pages.ApiSettingsPage.APIURL = url;
        Assert.Contains("İmza başarıyla gönderildi", await app.Do("tap Kaydet ve Gönder"));
        await app.Do("answer Tamam");
        Imza imza;
        lock (app.Store.Lock) imza = Veri.Imzalar.Single(i => i.EvrakSeri == seri && i.EvrakSira.ToString() == sira);
        Assert.Equal(("TAHSILAT", "M002", "ahmet"), (imza.EvrakTipi, imza.MusteriKodu, imza.PlasiyerKodu));
        // The stored signature is base64 PNG data; more than 200 dark pixels after decoding show
        // the stroke was kept rather than a blank image.
        using (var png = SKBitmap.Decode(Convert.FromBase64String(imza.ImzaBase64))) Assert.True(Murekkep(png) > 200);

        // Printing again opens the page again: the stored signature is on the canvas and saving waits for a clear.
        Assert.Contains("(PrinterSelectionPage)", await app.Do("show"));
        // Printing again from the printer page reopens the signature page, whose save button is
        // disabled until the canvas is cleared.
        await app.Do("tap Yazdır");
        await app.Do("answer Tamam");
        Assert.Contains("button: Kaydet ve Gönder (KaydetButton) (disabled)", await app.Do("show"));
        Assert.True(await Tuval() > 200);
        await app.Do("tap Temizle");
        Assert.Contains("button: Kaydet ve Gönder (KaydetButton)\n", await app.Do("show"));
        Assert.Equal(0, await Tuval());
    }

    // Dark pixels on the signature page's canvas as it paints now.
    async Task<int> Tuval()
    {
        // n stays -1 if the paint handler never ran, and -1 fails both the > 200 and the == 0
        // checks.
        int n = -1;
        // Runs on the phone's dispatcher so the view tree can be read and repainted from the test.
        await app.Phone.RunAsync(() =>
        {
            // Expects the top page's content to be a Grid that holds the canvas; the casts throw
            // otherwise.
            var canvas = (SKCanvasView)((Grid)((ContentPage)app.Phone.Screen.Top).Content).Children.First(c => c is SKCanvasView);
            void Say(object s, SkiaSharp.Views.Maui.SKPaintSurfaceEventArgs e) { using var img = e.Surface.Snapshot(); using var b = SKBitmap.FromImage(img); n = Murekkep(b); }
            // The handler is attached only around this one invalidation, so later repaints cannot
            // overwrite n.
            canvas.PaintSurface += Say;
            canvas.InvalidateSurface();
            canvas.PaintSurface -= Say;
            return Task.CompletedTask;
        });
        return n;
    }

    /// <summary>
    /// Counts pixels that are not fully transparent and have red below 128, so a transparent
    /// background and white pixels (red 255) are not counted, while black ink is.
    /// </summary>
    static int Murekkep(SKBitmap b) => b.Pixels.Count(p => p.Red < 128 && p.Alpha > 0);
}
