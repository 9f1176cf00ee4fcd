/*
 * Drives the app through the shared fixture's text commands (tap, answer, type, pick, row, show
 * and others) to check reminders, chat with attachments, salesperson map pins, route replay, new
 * stock cards, the login page's language and update flow, and speech-to-text. Every test shares
 * one app and one server store through the "app" collection. Tests seed or inspect company
 * ANADOLU's data under Store.Lock, and read controls off the top page by name. Assertions look at
 * the text a command returns, at the stored records, or at the live map controls.
 */
using ApiServer;
using Microsoft.Maui.Controls.Maps;
using MideTra.Pages;

namespace MideTra.Tests;

/// <summary>
/// Tests in one xUnit collection share the same AppFixture instance and are not run in parallel
/// with each other, so the single app and store are used by one test at a time.
/// </summary>
[Collection("app")]
public class OtherJobsTests(AppFixture app)
{
    /// <summary>
    /// Looks the name up on the topmost page only, so the page holding the control must already be
    /// on top; a control of another type makes the cast throw.
    /// </summary>
    T Field<T>(string name) where T : class => (T)app.Phone.Screen.Top.FindByName(name);

    /// <summary>
    /// Opens the menu and answers its prompt with the item. The answer's output and the screen dump
    /// are joined so callers can assert on either.
    /// </summary>
    async Task<string> Menu(string item)
    {
        await app.Do("tap Menü");
        return await app.Do("answer " + item) + await app.Do("show");
    }

    /// <summary>
    /// Replaces all of ANADOLU's visits with the given ones, so pins left by other tests cannot
    /// appear. Each visit is a ZIYARETBASLAT whose date and start time both come from the one
    /// DateTime, e.g. 14:30 yesterday gives TARIH at yesterday 00:00 and BASLANGICSAATI at 14:30.
    /// </summary>
    void Visits(params (string plasiyer, string musteri, double enlem, double boylam, DateTime saat)[] ziyaretler)
    {
        lock (app.Store.Lock)
        {
            var v = app.Store.Of("ANADOLU");
            v.Ziyaretler.Clear();
            foreach (var z in ziyaretler)
                v.Ziyaretler.Add(new ApiServer.Ziyaret { ID = app.Store.YeniId(), PLASIYERKODU = z.plasiyer, MUSTERIKODU = z.musteri, ENLEM = z.enlem, BOYLAM = z.boylam, TARIH = z.saat.Date, BASLANGICSAATI = z.saat, TIPI = "ZIYARETBASLAT" });
        }
    }

    [Fact]
    public async Task RemindersAreAddedEditedAndDeleted()
    {
        await app.Login("ahmet", "1234");
        await Menu("Hatırlatmalar");
        await app.Do("tap Yeni Hatırlatma Ekle");
        await app.Do("pick MusteriKoduPicker Güneş Bakkaliyesi");
        await app.Do("type AciklamaEditor Çek tahsilatı");
        Assert.Contains("Hatırlatma eklendi", await app.Do("tap Kaydet"));
        await app.Do("answer Tamam");
        var liste = await app.Do("show");
        // M002 is the code of Güneş Bakkaliyesi, the customer picked above; "[1]" is the first
        // list row.
        Assert.Contains("[1] M002", liste);
        Assert.Contains("Çek tahsilatı", liste);

        // Row 1's Düzenle button opens the same reminder for editing; saving writes the new text
        // over the old one.
        await app.Do("rowtap HatirlatmaCollectionView 1 Düzenle");
        await app.Do("type AciklamaEditor Senet tahsilatı");
        await app.Do("tap Kaydet");
        await app.Do("answer Tamam");
        Assert.Contains("Senet tahsilatı", await app.Do("show"));

        // Deleting asks for confirmation (Evet) and then reports success (Tamam) before the list
        // refreshes to zero rows.
        await app.Do("rowtap HatirlatmaCollectionView 1 Sil");
        await app.Do("answer Evet");
        await app.Do("answer Tamam");
        Assert.Contains("HatirlatmaCollectionView: 0 rows", await app.Do("show"));

        // One added from the customer's page keeps its switch on and is stored active.
        await app.Login("ahmet", "1234");
        // Opens the second customer of the route, so the reminder page starts with that customer
        // already set and no picker step is needed.
        await app.Do("row _rotaView 2");
        await app.Do("tap Yeni Hatırlatma Ekle");
        await app.Do("type AciklamaEditor Kasa sayımı");
        Assert.Contains("Hatırlatma eklendi", await app.Do("tap Kaydet"));
        await app.Do("answer Tamam");
        // AKTIF is stored as the number 1 when the switch is on.
        Assert.Equal(1, app.Store.Of("ANADOLU").Hatirlatmalar.Single(h => h.ACIKLAMA == "Kasa sayımı").AKTIF);
    }

    [Fact]
    public async Task ChatTextAndFileReachTheOtherUser()
    {
        var dosya = Path.Combine(app.DataDir, "liste.txt");
        File.WriteAllText(dosya, "fiyat listesi");
        await app.Login("ahmet", "1234");
        await Menu("Mesajlar");
        await app.Do("tap Kullanıcı Seç");
        await app.Do("answer zeynep");
        // Hands the fixture the file so the Dosya tap below can attach it to the next message.
        await app.Do("file " + dosya);
        await app.Do("tap Dosya");
        await app.Do("answer Tamam");
        await app.Do("type MessageEntry Ekteki fiyat listesi");
        await app.Do("tap Gönder");
        // The sender sees his own messages, and the file went with the one message only.
        await app.Do("type MessageEntry Aldınız mı?");
        Assert.Contains("Ekteki fiyat listesi", await app.Do("tap Gönder") + await app.Do("show"));
        // The second message, sent after the attachment, is stored with an empty FilePath, so the
        // attachment does not carry over.
        Assert.Equal("", app.Store.Of("ANADOLU").Mesajlar.Last().FilePath);

        await app.Login("zeynep", "5678");
        Assert.Contains("Aldınız mı?", await Menu("Mesajlar"));
        var mesaj = app.Store.Of("ANADOLU").Mesajlar.Last(m => m.Content == "Ekteki fiyat listesi");
        // Sender and receiver are stored as user names, in that order.
        Assert.Equal(("ahmet", "zeynep"), (mesaj.SenderId, mesaj.ReceiverId));
        // The server keeps its own readable copy of the file, whose content matches what was sent.
        Assert.Equal("fiyat listesi", File.ReadAllText(mesaj.FilePath));
    }

    [Fact]
    public async Task AManagerSeesEverySalespersonOthersOnlyThemselves()
    {
        // ahmet has two visits, an hour apart; mehmet has one. A manager gets one pin per
        // salesperson: 2 pins, not 3.
        Visits(("ahmet", "M001", 40.9693, 29.0611, DateTime.Now.AddHours(-2)), ("ahmet", "M002", 41.0227, 29.0158, DateTime.Now.AddHours(-1)),
               ("mehmet", "M004", 40.9923, 29.1244, DateTime.Now.AddHours(-1)));
        await app.Login("zeynep", "5678");
        await Menu("Plasiyerler Nerede");
        var pins = Field<Microsoft.Maui.Controls.Maps.Map>("PlasiyerHarita").Pins;
        Assert.Equal(2, pins.Count);
        // 41.0227 is ahmet's later visit (M002, one hour ago), so his pin sits at his latest
        // position and not at the earlier M001 one.
        Assert.Contains(pins, p => p.Location.Latitude == 41.0227);

        await app.Login("ahmet", "1234");
        await Menu("Plasiyerler Nerede");
        // A non-manager gets only his own pin, labelled with his code.
        Assert.Equal("Plasiyer Kodu: ahmet", Assert.Single(Field<Microsoft.Maui.Controls.Maps.Map>("PlasiyerHarita").Pins).Label);
    }

    [Fact]
    public async Task RouteReplayPlacesTheVisitsInTimeOrderAndPauses()
    {
        var dun = DateTime.Today.AddDays(-1);
        // Yesterday's visits are stored out of order (11:00 before 09:00). The M004 visit lies six
        // days back, outside the chosen range.
        Visits(("ahmet", "M002", 41.0227, 29.0158, dun.AddHours(11)), ("ahmet", "M001", 40.9693, 29.0611, dun.AddHours(9)),
               ("ahmet", "M004", 40.9923, 29.1244, dun.AddDays(-5)));
        await app.Login("ahmet", "1234");
        await Menu("Rota Simülasyonu");
        await app.Do("date StartDatePicker " + dun.ToString("yyyy-MM-dd"));
        await app.Do("date EndDatePicker " + DateTime.Today.ToString("yyyy-MM-dd"));
        await app.Do("pick SpeedPicker 1x");
        await app.Do("tap StartButton");
        // The second tap pauses the replay, and the button then offers to continue.
        Assert.Contains("Simülasyonu Devam Ettir", await app.Do("tap StartButton"));
        var map = Field<Microsoft.Maui.Controls.Maps.Map>("SimulationMap");
        var durmus = map.Pins.Count;
        await Task.Delay(1500);
        // While paused, no pin is added during 1.5 s.
        Assert.Equal(durmus, map.Pins.Count);
        await app.Do("tap StartButton");
        // After resuming, polls for up to 6 s (60 × 100 ms) until both pins are placed.
        for (int i = 0; i < 60 && map.Pins.Count < 2; i++) await Task.Delay(100);
        // Takes the last word of each label's first line as the customer code. Time order puts
        // M001 (09:00) before M002 (11:00), and the out-of-range M004 is absent.
        Assert.Equal(["M001", "M002"], map.Pins.Select(p => p.Label.Split('\n')[0].Split(' ').Last()));
        // The path is one polyline with a point per visit replayed.
        Assert.Equal(2, ((Polyline)map.MapElements.Single()).Geopath.Count);
        await Task.Delay(1200);
        await app.Do("answer Tamam");
    }

    [Fact]
    public async Task ANewStockCardIsFoundBySearchAndBarcode()
    {
        await app.Login("zeynep", "5678");
        await app.Do("row _rotaView 1");
        await app.Do("tap Diğer İşlemler");
        await app.Do("tap Yeni Stok Kartı");
        await app.Do("type BarkodEntry 8690000055555");
        await app.Do("type StokAdiEntry Zeytinyağı 1 L");
        await app.Do("type SatisKdvEntry 1");
        // The decimal comma is read as 320.5, as checked against the store below.
        await app.Do("type SatisFiyatEntry 320,50");
        Assert.Contains("Stok kaydedildi", await app.Do("tap Kaydet"));
        await app.Do("answer Tamam");

        var v = app.Store.Of("ANADOLU");
        var stok = v.Stoklar.Single(x => x.STOKADI == "Zeytinyağı 1 L");
        Assert.Equal(320.5, v.Fiyat(stok.STOKKODU, "", "TL", "", true));
        using var http = new HttpClient { BaseAddress = new Uri(app.Url) };
        // The new card is reachable through the API both by exact barcode and by a lowercase part
        // of its name ("zeytin" within "Zeytinyağı").
        Assert.Contains(stok.STOKKODU, await http.GetStringAsync("api/Stok/GetStokByBarkod?kullaniciAdi=zeynep&sirketAdi=ANADOLU&barkod=8690000055555"));
        Assert.Contains(stok.STOKKODU, await http.GetStringAsync("api/Stok/SearchStok?kullaniciAdi=zeynep&sirketAdi=ANADOLU&searchTerm=zeytin"));

        // The page's own scan finds the card: its name, main unit and sale price.
        await app.Do("tap camera_icon.png");
        // Scanning the barcode just saved finds the existing card instead of starting a new one.
        Assert.Contains("Barkod ile Stok tanımlanmış", await app.Do("scan 8690000055555"));
        var screen = await app.Do("answer Tamam") + await app.Do("show");
        Assert.Contains("picker AnaBirimPicker: Adet {", screen);
        Assert.Contains("entry SatisFiyatEntry: \"320,50\"", screen);
    }

    [Fact]
    public async Task TheLoginPageKeepsTheLanguageWarnsOfANewVersionAndUpdates()
    {
        await app.ToLogin();
        await app.Do("pick _dilPicker English");
        await app.Do("answer Tamam");
        // A server version other than the one restored in finally makes the app show its update
        // warning on start. The finally block puts the value back even if an assertion fails.
        lock (app.Store.Lock) app.Store.Versiyon = "26.01.01.01";
        try
        {
            var screen = await app.Restart();
            // The language picked before the restart survives it.
            Assert.Contains("picker _dilPicker: English", screen);
            // The warning can arrive after Restart returns, so output is collected for up to 5 s
            // (50 × 100 ms).
            for (int i = 0; i < 50 && !screen.Contains("Versiyon Güncelleme"); i++) { await Task.Delay(100); screen += app.Phone.TakeOutput(); }
            Assert.Contains("Versiyon Güncelleme", screen);
            await app.Do("answer Tamam");
        }
        finally { lock (app.Store.Lock) app.Store.Versiyon = "25.06.11.01"; }

        // Points the download at the fixture's own server, so the APK comes from it.
        Preferences.Default.Set("ApkUrl", app.Url + "/downloads/midetra.apk");
        await app.Do("tap _versiyonGuncelleButton");
        // The installer screen only shows up as console output, so Console.Out is swapped for a
        // StringWriter and always restored.
        var (konsol, eski) = (new StringWriter(), Console.Out);   // the installer is another app's screen, told on the console
        Console.SetOut(konsol);
        try { await app.Do("answer Tamam"); } finally { Console.SetOut(eski); }
        Assert.Contains("[activity] android.intent.action.VIEW content://", konsol.ToString());
        // The downloaded APK is written to the cache directory before it is handed to the VIEW
        // intent.
        Assert.True(File.Exists(Path.Combine(FileSystem.CacheDirectory, "com.norvelia.alestamaui.apk")));
        Assert.Contains("open: https://www.mobileapp.example", await app.Do("tap www.mobileapp.example"));
        // Switches back to Turkish, since the other tests match Turkish screen texts.
        await app.Do("pick _dilPicker Türkçe");
        await app.Do("answer Tamam");
    }

    [Fact]
    public async Task SpeechToTextIsFoundAndReturnsWhatWasHeard()
    {
        await app.Restart();
        var servis = DependencyService.Get<ISpeechToText>();
        // Queues the text the recognizer will report, so the awaited call returns it.
        Android.Speech.SpeechRecognizer.PendingResults.Enqueue("merhaba");
        Assert.Equal("merhaba", await servis.StartSpeechToTextAsync(new System.Globalization.CultureInfo("tr-TR")));
    }
}
