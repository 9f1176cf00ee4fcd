/*
 * Drives the app's route, customer, visit, vehicle KM, statement, new customer and permission
 * screens through the shared fixture. `Login` and the text commands passed to `Do` ("row", "tap",
 * "answer", "gps", "type", "pick", "show") return screen text, and the tests check that text.
 * Expected values are read from the in-memory data of company "ANADOLU", always under the store's
 * lock. Tests that add or change store data put it back in a finally block, so later tests in the
 * "app" collection see the seed data. Money is compared in tr-TR "N2" form, for example 48.750,00.
 */
using System.Diagnostics;
using System.Globalization;
using ApiServer;
using MideTra.Services;

namespace MideTra.Tests;

[Collection("app")]
public class RouteTests(AppFixture app)
{
    /// <summary>
    /// tr-TR uses a dot for thousands and a comma for decimals, so 1000 formats as "1.000,00", the
    /// form the screens print.
    /// </summary>
    static readonly CultureInfo Tr = new("tr-TR");
    /// <summary>
    /// Calls `Store.Of` on every use rather than keeping a reference, so a replaced list (as
    /// `OzelKodlar` is below) is seen at once.
    /// </summary>
    SirketVerisi Veri => app.Store.Of("ANADOLU");
    /// <summary>
    /// Runs `f` while holding the store's shared lock, so the query does not interleave with other
    /// code that takes the same lock.
    /// </summary>
    T Oku<T>(Func<SirketVerisi, T> f) { lock (app.Store.Lock) return f(Veri); }
    /// <summary>
    /// Uses the customer's first address; every coordinate check in these tests reads this one.
    /// </summary>
    MusteriAdres Adres(string kod) => Oku(v => v.MusteriBul(kod).ADRESLER[0]);
    /// <summary>
    /// Invariant culture keeps the decimal point a dot, e.g. (41.0082, 28.9784) gives
    /// "41.0082,28.9784", the format the "gps" command and the map pins use.
    /// </summary>
    static string Konum(double lat, double lon) => FormattableString.Invariant($"{lat},{lon}");
    /// <summary>
    /// Returns the highest KM over visits where the user is either salesperson or recorder. A null
    /// KM counts as 0, and a user with no visits gives 0. The float result is truncated to int.
    /// </summary>
    int SonKm(string user) => Oku(v => (int)v.Ziyaretler.Where(z => z.PLASIYERKODU == user || z.KAYITEDEN == user).Select(z => z.KM ?? 0).DefaultIfEmpty(0).Max());
    /// <summary>
    /// Matches on salesperson code only, not on the recorder, and keeps store order so `Last()` is
    /// the newest record.
    /// </summary>
    List<Ziyaret> Ziyaretler(string user, string tipi) => Oku(v => v.Ziyaretler.Where(z => z.PLASIYERKODU == user && z.TIPI == tipi).ToList());

    /// <summary>
    /// Logs in, opens the menu and keeps its text, then answers İptal to close the choice before
    /// returning that text.
    /// </summary>
    async Task<string> Menu(string user, string password)
    {
        await app.Login(user, password);
        var menu = await app.Do("tap Menü");
        await app.Do("answer İptal");
        return menu;
    }

    // ---- one test per job, from the program's start

    [Fact]
    public async Task HomeShowsTheRouteWithBalancesAndCounts()
    {
        var screen = await app.Login("ahmet", "1234");
        Assert.Contains("== Rota (RotaPage)", screen);
        // The header count and the list's row count must both equal the number of route rows
        // stored for ahmet.
        Assert.Contains($"Rota: {Oku(v => v.Rotalar.Count(r => r.PLASIYERKODU == "ahmet"))}   Ziyaret:", screen);
        Assert.Contains($"list _rotaView: {Oku(v => v.Rotalar.Count(r => r.PLASIYERKODU == "ahmet"))} rows", screen);
        Assert.Contains($"[1] 1. | M001 |", screen);
        // The expected balance comes from `MusteriApi.Bakiye` on the same store data, formatted
        // like the screen.
        Assert.Contains($"Yıldız Market | Bağdat Cad. No:210 | İstanbul / | Kadıköy | Bakiye: {Oku(v => MusteriApi.Bakiye(v, "M001")).ToString("N2", Tr)}", screen);
        Assert.Contains($"M004 | Kardeşler Toptan Gıda | Barbaros Mah. Halk Cad. No:33 | İstanbul / | Ataşehir | Bakiye: {Oku(v => MusteriApi.Bakiye(v, "M004")).ToString("N2", Tr)}", screen);
    }

    [Fact]
    public async Task CustomerPageShowsDetailsBalanceMapAndActions()
    {
        await app.Login("ahmet", "1234");
        Assert.Contains("(MusteriDetayPage)", await app.Do("row _rotaView 1"));
        // Joins the tab's output with a full "show" so the balance, the detail fields and the map
        // can all be checked in one string.
        var screen = await app.Do("tap Müşteri Detay") + await app.Do("show");
        Assert.Contains($"Bakiye: {Oku(v => MusteriApi.Bakiye(v, "M001")).ToString("N2", Tr)} TL", screen);
        Assert.Contains("Vergi Numarası :\n9870012345", screen);
        Assert.Contains("Riski :\n50.000,00", screen);
        Assert.Contains("Sektör Kodu :\nMARKET", screen);
        Assert.Contains("Açılış Saati :\n08:00\nKapanış Saati :\n22:00\nTeslim Saati :\n10:30", screen);
        var a = Adres("M001");
        // The first pin is the customer's stored address, and the second is the phone's current
        // position. Braces are doubled to print literal ones.
        Assert.Contains($"map MusteriMap: pins {{Müşteri Kodu: M001, Ünvan: Yıldız Market @{Konum(a.ENLEM.Value, a.BOYLAM.Value)} | Mevcut Konumunuz @41.0082,28.9784}}", screen);
        // The distance between the two pins, in whole metres.
        Assert.Contains("Mesafe: 8179 metre", screen);

        screen = await app.Do("tap Diğer İşlemler");
        // Each listed action must be offered as a button on the "Diğer İşlemler" screen.
        foreach (var b in new[] { "Tahsilat Al", "Masraf İşle", "Teklif Ver", "Satış Siparişi", "Satış Faturası", "Cari Hesap Ekstresi", "Ziyaret Başlat" })
            Assert.Contains("button: " + b, screen);
    }

    [Fact]
    public async Task CoordinatesAreSavedAndShownWhenTheCustomerIsReopened()
    {
        // Keeps the seed coordinates so the finally block can restore them.
        var (enlem, boylam) = (Adres("M006").ENLEM, Adres("M006").BOYLAM);
        try
        {
            await app.Login("can", "1234");
            // Sets the phone position before the customer is opened, and "Koordinat Kaydet" then
            // stores that position.
            await app.Do("gps 40.9075,29.1885");
            await app.Do("row _rotaView 2");
            await app.Do("tap Diğer İşlemler");
            Assert.Contains("Koordinatlar başarıyla kaydedildi", await app.Do("tap Koordinat Kaydet"));
            await app.Do("answer Tamam");
            // The customer's first address now holds exactly the GPS values.
            Assert.Equal(((double?)40.9075, (double?)29.1885), (Adres("M006").ENLEM, Adres("M006").BOYLAM));

            // Reopening the customer makes the page read the saved coordinates again.
            await app.Do("back");
            await app.Do("row _rotaView 2");
            var screen = await app.Do("show");
            Assert.Contains("pins {Müşteri Kodu: M006, Ünvan: Öztürk Büfe @40.9075,29.1885 | Mevcut Konumunuz @40.9075,29.1885}", screen);
            // Both pins are the same point, so the distance is 0.
            Assert.Contains("Mesafe: 0 metre", screen);
        }
        finally { lock (app.Store.Lock) (Adres("M006").ENLEM, Adres("M006").BOYLAM) = (enlem, boylam); }
    }

    [Fact]
    public async Task VisitStartsAndEndsOnlyNearTheCustomerAndMarksTheRoute()
    {
        // M002 is the first row of can's route.
        var a = Adres("M002");
        // The count is taken before the first try, so an unchanged count proves the refused start
        // wrote nothing.
        var oncekiler = Ziyaretler("can", "ZIYARETBASLAT").Count;
        await app.Login("can", "1234");
        await app.Do("row _rotaView 1");
        await app.Do("tap Diğer İşlemler");
        Assert.Contains("Musteriye 500 metre mesafede olmadan işlem yapamazsınız.", await app.Do("tap Ziyaret Başlat"));
        await app.Do("answer Tamam");
        Assert.Equal(oncekiler, Ziyaretler("can", "ZIYARETBASLAT").Count);

        // 0.0001 degree of latitude is about 11 m, because one degree is about 111 km, so this
        // position is well inside 500 m.
        await app.Do("gps " + Konum(a.ENLEM.Value + 0.0001, a.BOYLAM.Value));
        await app.Do("back");
        await app.Do("row _rotaView 1");
        await app.Do("tap Diğer İşlemler");
        Assert.Contains("Ziyaret kaydedildi.", await app.Do("tap Ziyaret Başlat"));
        await app.Do("answer Tamam");
        Assert.Contains("Ziyaret kaydedildi.", await app.Do("tap Ziyaret Bitir"));
        await app.Do("answer Tamam");
        var basla = Ziyaretler("can", "ZIYARETBASLAT").Last();
        // The start record stores the customer, series "V" and the latitude that was current when
        // the visit started.
        Assert.Equal(("M002", "V", a.ENLEM.Value + 0.0001), (basla.MUSTERIKODU, basla.EVRAKSERI, basla.ENLEM.Value));
        Assert.Equal("M002", Ziyaretler("can", "ZIYARETBITIR").Last().MUSTERIKODU);

        await app.Do("back");
        var screen = await app.Do("show");
        // After a visit is started and ended, the route row is marked "Ziyaret edildi" and the
        // header counts 1 visit out of 2 stops.
        Assert.Contains("[1] 1. | M002 | Ziyaret edildi | Güneş Bakkaliyesi", screen);
        Assert.Contains("Rota: 2   Ziyaret: 1", screen);
    }

    [Fact]
    public async Task VisitReportSavesReasonKmAndNoteAndRefusesALowerKm()
    {
        var a = Adres("M002");
        // 1000 above the highest KM so far, so the first save passes the not-lower rule.
        int km = SonKm("can") + 1000;
        await app.Login("can", "1234");
        await app.Do("gps " + Konum(a.ENLEM.Value, a.BOYLAM.Value));
        await app.Do("row _rotaView 1");
        await app.Do("tap Diğer İşlemler");
        Assert.Contains("(Ziyaret)", await app.Do("tap Ziyaret Kaydı Gir"));
        var screen = await app.Do("show");
        // The picker starts on "SIPARIS ALINDI" and lists the store's ZIYARET special codes,
        // joined by " | ".
        Assert.Contains($"picker AciklamaPicker: SIPARIS ALINDI {{{string.Join(" | ", Oku(v => v.OzelKodlar.Where(o => o.MODULKODU == "ZIYARET").Select(o => o.KOD).ToList()))}}}", screen);
        Assert.Contains("Plaka: 34 CAN 007", screen);

        await app.Do($"type AracKMEntry {km}");
        await app.Do("pick AciklamaPicker YETKILI YOK");
        await app.Do("type AciklamaEntry Yetkili yarın gelecek");
        Assert.Contains("Ziyaret kaydedildi.", await app.Do("tap Kaydet"));
        Assert.Contains("(RotaPage)", await app.Do("answer Tamam"));
        var z = Ziyaretler("can", "MUSTERIZIYARET").Last();
        // KM is stored as float. The picked reason goes to `ACIKLAMA` and the free note goes to
        // `ZIYARETACIKLAMA`.
        Assert.Equal(("M002", (float?)km, "YETKILI YOK", "Yetkili yarın gelecek"), (z.MUSTERIKODU, z.KM, z.ACIKLAMA, z.ZIYARETACIKLAMA));

        await app.Do("row _rotaView 1");
        await app.Do("tap Diğer İşlemler");
        await app.Do("tap Ziyaret Kaydı Gir");
        // 500 below the last saved value, so the save must be refused, and the message must quote
        // that value.
        await app.Do($"type AracKMEntry {km - 500}");
        Assert.Contains($"Girdiğiniz KM değeri son kaydedilen KM'den küçük olamaz. Son KM: {km}", await app.Do("tap Kaydet"));
        await app.Do("answer Tamam");
        // The only record with an ID at or above `z.ID` is `z` itself, so the refused save added
        // nothing.
        Assert.Single(Ziyaretler("can", "MUSTERIZIYARET"), x => x.ID >= z.ID);

        // With no special codes the picker has no selection, and the visit is still saved.
        var kodlar = Oku(v => v.OzelKodlar);
        // The visit page is built while the ZIYARET codes are missing.
        lock (app.Store.Lock) Veri.OzelKodlar = kodlar.Where(o => o.MODULKODU != "ZIYARET").ToList();
        // Going back and tapping again reopens the visit page with the reduced code list.
        await app.Do("back");
        await app.Do("tap Ziyaret Kaydı Gir");
        // The full list is restored as soon as the page has opened. The page keeps the empty
        // picker it was built with.
        lock (app.Store.Lock) Veri.OzelKodlar = kodlar;
        await app.Do($"type AracKMEntry {km + 10}");
        Assert.Contains("Ziyaret kaydedildi.", await app.Do("tap Kaydet"));
        // km + 10 is above the last value km, so it is accepted.
        Assert.Equal((float?)km + 10, Ziyaretler("can", "MUSTERIZIYARET").Last().KM);
    }

    [Fact]
    public async Task VehicleKmOpensAtLoginForKmTrackingAndFromTheMenu()
    {
        // 100 above mehmet's highest KM, so the login-time entry is accepted.
        int km = SonKm("mehmet") + 100;
        var screen = await app.Login("mehmet", "1234");
        // For mehmet, login lands on the vehicle KM page instead of the route.
        Assert.Contains("(AracKmGirisi)", screen);
        Assert.Contains("Plaka: 34 DEF 456", screen);
        await app.Do($"type AracKMEntry {km}");
        Assert.Contains("Ziyaret kaydedildi.", await app.Do("tap Kaydet"));
        Assert.Contains("(RotaPage)", await app.Do("answer Tamam"));

        await app.Do("tap Menü");
        Assert.Contains("(AracKmGirisi)", await app.Do("answer Araç KM Girişi"));
        await app.Do($"type AracKMEntry {km - 50}");
        // km − 50 is below the value just saved, so it is refused with "Son KM".
        Assert.Contains($"Son KM: {km}", await app.Do("tap Kaydet"));
        await app.Do("answer Tamam");
        await app.Do($"type AracKMEntry {km + 100}");
        Assert.Contains("Ziyaret kaydedildi.", await app.Do("tap Kaydet"));
        Assert.Contains("(RotaPage)", await app.Do("answer Tamam"));
        // The two newest ARACKM records are the two accepted values, so the refused entry was not
        // stored.
        Assert.Equal(new float?[] { km, km + 100 }, Ziyaretler("mehmet", "ARACKM").TakeLast(2).Select(z => z.KM));
        // Every ARACKM record uses the user name as customer code and "KM" as series.
        Assert.All(Ziyaretler("mehmet", "ARACKM"), z => Assert.Equal(("mehmet", "KM"), (z.MUSTERIKODU, z.EVRAKSERI)));
    }

    [Fact]
    public async Task StatementListsDocumentsWithRunningBalanceAndItsPdfShowsThem()
    {
        // The invoice line is 10 × 35 = 350, and 20 % KDV gives 420, the invoice amount expected
        // below. The receipt credits 1000, and the 30 extra receipts credit 10 each.
        EvrakMaster fatura; EvrakDetay satir; TahsilatMasraf tahsilat; List<TahsilatMasraf> ekler;   // 30 more rows: the PDF runs onto a second page
        lock (app.Store.Lock)
        {
            // IDs come from the store's `YeniId`, so they do not clash with seed rows.
            fatura = new EvrakMaster { ID = app.Store.YeniId(), EvrakSeri = "F-EKS", EvrakSira = 7, EvrakTipi = "FATURA", Tipi = "SATIS", MusteriKodu = "M004", PlasiyerKodu = "ahmet", Tarih = DateTime.Today.AddDays(-1), OdemeTarihi = DateTime.Today.AddDays(29) };
            satir = new EvrakDetay { ID = app.Store.YeniId(), MasterID = fatura.ID, StokKodu = "3001", BirimKodu = "ADET", Miktar = 10, Fiyat = 35, KdvOrani = 20 };
            tahsilat = new TahsilatMasraf { ID = app.Store.YeniId(), MUSTERIKODU = "M004", TARIH = DateTime.Today, EVRAKSERI = "TAH-EKS", EVRAKSIRANO = 3, ACIKLAMA = "NAKIT", ALACAK = 1000, PLASIYERKODU = "ahmet" };
            ekler = Enumerable.Range(1, 30).Select(i => new TahsilatMasraf { ID = app.Store.YeniId(), MUSTERIKODU = "M004", TARIH = DateTime.Today.AddDays(-2), EVRAKSERI = "TAH-SAY", EVRAKSIRANO = i, ALACAK = 10, PLASIYERKODU = "ahmet" }).ToList();
            // All four kinds of rows are added under one lock hold.
            Veri.Evraklar.Add(fatura); Veri.EvrakSatirlari.Add(satir); Veri.Tahsilatlar.Add(tahsilat); Veri.Tahsilatlar.AddRange(ekler);
        }
        try
        {
            // Read after the rows are added, so the balance includes them.
            var bakiye = Oku(v => MusteriApi.Bakiye(v, "M004"));
            await app.Login("ahmet", "1234");
            await app.Do("row _rotaView 5");
            await app.Do("tap Diğer İşlemler");
            Assert.Contains("(CariHesapEkstresiPage)", await app.Do("tap Cari Hesap Ekstresi"));
            var screen = await app.Do("show");
            // The opening balance appears as a DEVIR debit row of 48.750,00.
            Assert.Contains("DEVIR\nAçılış bakiyesi\nB\n0,00 TL\n48.750,00 TL\nTL\n48.750,00 TL", screen);
            Assert.Contains($"F-EKS\n7\nFATURA\nSATIS FATURASI\nB\n0,00 TL\n420,00 TL\nTL\n", screen);
            // The receipt row's running balance equals the customer's full balance and is followed
            // by "Toplam Borç", so it is the last row of the statement.
            Assert.Contains($"TAH-EKS\n3\nTAHSILAT\nNAKIT\nA\n1.000,00 TL\n0,00 TL\nTL\n{bakiye.ToString("N2", Tr)} TL\nToplam Borç", screen);

            var shared = await app.Do("tap PDF Olarak Paylaş");
            // Takes the file path from the single "shared: " line of the output.
            var pdf = shared.Split('\n').Single(l => l.StartsWith("shared: "))["shared: ".Length..].Trim();
            var text = PdfText(pdf);
            Assert.Contains("Cari Hesap Ekstresi", text);
            Assert.Matches(@"F-EKS\s+7\s+FATURA\s+0,00 TL\s+420,00 TL\s+TL\s+", text);
            // The thousands dots are escaped so the regex matches them literally.
            Assert.Matches($@"TAH-EKS\s+3\s+TAHSILAT\s+1\.000,00 TL\s+0,00 TL\s+TL\s+{bakiye.ToString("N2", Tr).Replace(".", "\\.")} TL", text);
        }
        finally { lock (app.Store.Lock) { Veri.Evraklar.Remove(fatura); Veri.EvrakSatirlari.Remove(satir); Veri.Tahsilatlar.Remove(tahsilat); Veri.Tahsilatlar.RemoveAll(ekler.Contains); } }
    }

    /// <summary>
    /// Runs pdftotext in layout mode with "-" as output, so the text arrives on standard output.
    /// The output is read to the end before `WaitForExit`, which keeps a full pipe from stalling
    /// the process.
    /// </summary>
    static string PdfText(string path)
    {
        using var p = Process.Start(new ProcessStartInfo("pdftotext", ["-layout", path, "-"]) { RedirectStandardOutput = true });
        var text = p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        return text;
    }

    [Fact]
    public async Task NewCustomerIsSavedListedAndOpens()
    {
        await app.Login("zeynep", "5678");
        await app.Do("tap Menü");
        Assert.Contains("(YeniMusteriPage)", await app.Do("answer Yeni Müşteri"));
        await app.Do("type Ünvan Kısıklı Şarküteri");
        await app.Do("type Adres Kısıklı Cad. No:9");
        await app.Do("type İl İstanbul");
        await app.Do("type İlçe Üsküdar");
        await app.Do("type Vergi Numarası 1112223334");
        // Turning the switch off is expected to store `RESMI` as 0.
        await app.Do("check ResmiSwitch off");
        Assert.Contains("Müşteri kaydedildi.", await app.Do("tap Kaydet"));
        await app.Do("answer Tamam");
        // Takes the newest customer with this title.
        var m = Oku(v => v.Musteriler.Last(x => x.UNVAN == "Kısıklı Şarküteri"));
        // The new customer belongs to the logged-in user. Its address gets latitude 41.0082 though
        // none was typed.
        Assert.Equal(("zeynep", "1112223334", "Kısıklı Cad. No:9", 41.0082, 0), (m.PLASIYERKODU, m.VERGINUMARASI, m.ADRESLER[0].ADRES, m.ADRESLER[0].ENLEM, m.RESMI));

        await app.Do("back");
        Assert.Contains($"{m.MUSTERIKODU} | Kısıklı Şarküteri", await app.Do("show"));
        // The search narrows the list so that row 1 is the new customer.
        await app.Do("type _araEntry Kısıklı");
        Assert.Contains("(MusteriDetayPage)", await app.Do("row _rotaView 1"));
        var screen = await app.Do("show");
        Assert.Contains($"{m.MUSTERIKODU}\nKısıklı Şarküteri\nKısıklı Cad. No:9\nİstanbul/Üsküdar\nBakiye: 0,00 TL", screen);
    }

    [Fact]
    public async Task CustomerLoginLandsOnItsOwnCustomerPage()
    {
        // A customer account lands on its own customer page, M001, rather than a route.
        var screen = await app.Login("market", "4321");
        Assert.Contains("-> Müşteri Detay (MusteriDetayPage)", screen);
        Assert.Contains($"M001\nYıldız Market\nBağdat Cad. No:210\nİstanbul/Kadıköy\nBakiye: {Oku(v => MusteriApi.Bakiye(v, "M001")).ToString("N2", Tr)} TL", screen);
    }

    // ---- the rules the jobs rest on

    [Fact]
    public async Task DistanceRuleHoldsAtTheLimitAndOnlyForUsersBoundByIt()
    {
        var a = Adres("M002");
        await app.Login("can", "1234");
        // Each step moves only north, so the distance is the latitude offset times about 111 km
        // per degree. The first position must be refused and the second accepted.
        foreach (var (enlem, kabul) in new[] { (a.ENLEM.Value + 0.0054, false), (a.ENLEM.Value + 0.0036, true) })   // about 600 m, then 400 m
        {
            await app.Do("gps " + Konum(enlem, a.BOYLAM.Value));
            await app.Do("row _rotaView 1");
            await app.Do("tap Diğer İşlemler");
            Assert.Contains(kabul ? "Ziyaret kaydedildi." : "500 metre mesafede olmadan", await app.Do("tap Ziyaret Başlat"));
            await app.Do("answer Tamam");
            await app.Do("back");
        }

        // ahmet starts a visit with no "gps" command and is not refused, so the distance rule
        // binds only some users.
        var oncekiler = Ziyaretler("ahmet", "ZIYARETBASLAT").Count;
        await app.Login("ahmet", "1234");
        await app.Do("row _rotaView 2");
        await app.Do("tap Diğer İşlemler");
        Assert.Contains("Ziyaret kaydedildi.", await app.Do("tap Ziyaret Başlat"));
        await app.Do("answer Tamam");
        Assert.Equal(oncekiler + 1, Ziyaretler("ahmet", "ZIYARETBASLAT").Count);
    }

    [Fact]
    public async Task KmEqualToTheLastIsAcceptedAndTheLastKmIsPerUser()
    {
        await app.Login("mehmet", "1234");
        int km = SonKm("mehmet");
        // With no KM yet, a first value of 52000 is saved on the login-time page, and the page is
        // opened again from the menu.
        if (km == 0)
        {
            await app.Do("type AracKMEntry 52000");
            await app.Do("tap Kaydet");
            await app.Do("answer Tamam");
            await app.Do("tap Menü");
            await app.Do("answer Araç KM Girişi");
            km = 52000;
        }
        // A value equal to the last one is accepted; only a lower value is refused.
        await app.Do($"type AracKMEntry {km}");
        Assert.Contains("Ziyaret kaydedildi.", await app.Do("tap Kaydet"));
        await app.Do("answer Tamam");
        // The API's highest KM for mehmet equals the value just saved.
        Assert.Equal(km, await ApiService.GetMAXAracKM("mehmet", "LIS-ANA-0002", "ANADOLU"));
        Assert.Equal(SonKm("ahmet"), await ApiService.GetMAXAracKM("ahmet", "LIS-ANA-0001", "ANADOLU"));
        // ahmet's highest KM differs from mehmet's, so the last KM is kept per user.
        Assert.NotEqual(km, SonKm("ahmet"));
    }

    [Fact]
    public async Task MenusShowOnlyWhatThePermissionsAllow()
    {
        // ahmet's menu offers a new customer but neither a new stock card nor vehicle KM entry.
        var menu = await Menu("ahmet", "1234");
        Assert.Contains("Yeni Müşteri", menu);
        Assert.DoesNotContain("Yeni Stok Kartı", menu);
        Assert.DoesNotContain("Araç KM Girişi", menu);
        Assert.Contains("Yeni Stok Kartı", await Menu("zeynep", "5678"));

        await app.Login("ahmet", "1234");
        await app.Do("row _rotaView 1");
        await app.Do("tap Diğer İşlemler");
        // ahmet may not save coordinates.
        Assert.Contains("Koordinat Tanımlama Yetkiniz bulunmamaktadır", await app.Do("tap Koordinat Kaydet"));
        await app.Do("answer Tamam");

        await app.Login("market", "4321");
        // A customer account may not open the other actions, and its page shows no button to start
        // a visit.
        Assert.Contains("Yetki Hatası", await app.Do("tap Diğer İşlemler"));
        await app.Do("answer Tamam");
        Assert.DoesNotContain("button: Ziyaret Başlat", await app.Do("show"));
    }
}
