/*
 * Checks the report screens against a fixed set of documents, payments and a visit that WithData
 * stores for ahmet on one day, Gun, in company ANADOLU. WithData seeds the data under Store.Lock,
 * runs the test body, and in finally removes everything it seeded by marker: document series
 * ending in "-R", payment series TAH-R and the visit contact "Ali Bey". Open logs in and goes to a
 * menu page (setting the date range for Raporlar), and Report picks a type and runs it. Expected
 * amounts are traced from the seeded lines. Tabular totals use net plus VAT, charts use the net
 * amounts, and all amounts are compared as Tl-formatted text.
 */
using System.Diagnostics;
using System.Text.RegularExpressions;
using ApiServer;
using Microcharts.Maui;

namespace MideTra.Tests;

[Collection("app")]
public class ReportTests(AppFixture app)
{
    /// <summary>
    /// Every seeded record is dated on this fixed day, so the reports' default range covers exactly
    /// the seed.
    /// </summary>
    static readonly DateTime Gun = new(2025, 2, 14);
    /// <summary>
    /// Formats with two decimals in Store.Tr, the style the asserted texts use (e.g. 36 as in
    /// "36,00 TL").
    /// </summary>
    static string Tl(double d) => d.ToString("N2", Store.Tr);

    // Stores ahmet's documents, payments and a visit (set-up only) and takes them out again at the end.
    async Task WithData(Func<Task> test, Action<SirketVerisi, Func<string, long, string, string, string, string, (string Stok, double Miktar, double Fiyat, double Kdv), DateTime, string, string, EvrakMaster>> more = null)
    {
        var v = app.Store.Of("ANADOLU");
        // Adds one master and a single detail line linked by MasterID. The master's dates are the
        // day's date, and KayitZamani keeps the full time. Depot "2" is the default source, with
        // no target.
        EvrakMaster Evrak(string tip, long sira, string seri, string tipi, string ni, string musteri, (string Stok, double Miktar, double Fiyat, double Kdv) l, DateTime tarih, string depo = "2", string hedef = "")
        {
            var m = new EvrakMaster { ID = app.Store.YeniId(), EvrakTipi = tip, EvrakSeri = seri, EvrakSira = sira, Tipi = tipi, NormalIade = ni, MusteriKodu = musteri, PlasiyerKodu = "ahmet", KayitEden = "ahmet",
                Tarih = tarih.Date, TeslimTarihi = tarih.Date, OdemeTarihi = tarih.Date, DepoKodu = depo, HedefDepoKodu = hedef, OdemeTipi = "ACIK", KayitZamani = tarih };
            v.Evraklar.Add(m);
            v.EvrakSatirlari.Add(new EvrakDetay { ID = app.Store.YeniId(), MasterID = m.ID, SiraNo = 1, StokKodu = l.Stok, BirimKodu = "AD", Miktar = l.Miktar, Fiyat = l.Fiyat, KdvOrani = l.Kdv, DepoKodu = depo, HedefDepo = hedef });
            return m;
        }
        // Running serial for seeded payments, starting at 1.
        long t0 = 1;
        TahsilatMasraf Odeme(string tip, string musteri, string odemeTipi, double tutar, DateTime tarih)
        {
            var t = new TahsilatMasraf { ID = app.Store.YeniId(), EVRAKTIPI = tip, MUSTERIKODU = musteri, ACIKLAMA = odemeTipi, ALACAK = tutar, TARIH = tarih, EVRAKSERI = "TAH-R", EVRAKSIRANO = t0++, PLASIYERKODU = "ahmet", KASAKODU = "NK-AHMET" };
            v.Tahsilatlar.Add(t);
            return t;
        }
        lock (app.Store.Lock)
        {
            Evrak("FATURA", 1, "F-R", "SATIS", "NORMAL", "M001", ("1001", 2, 50, 20), Gun);      // 100 + 20
            Evrak("FATURA", 2, "F-R", "SATIS", "NORMAL", "M002", ("1002", 3, 20, 10), Gun);      // 60 + 6
            Evrak("FATURA", 3, "F-R", "SATIS", "IADE", "M002", ("1001", 1, 50, 20), Gun);        // 50 + 10
            Evrak("FATURA", 4, "F-R", "ALIS", "IADE", "M004", ("1003", 2, 40, 20), Gun);         // 80 + 16
            Evrak("IRSALIYE", 1, "I-R", "SATIS", "NORMAL", "M003", ("1001", 3, 30, 20), Gun);    // 90 + 18
            Evrak("SIPARIS", 1, "S-R", "SATIS", "NORMAL", "M005", ("1002", 4, 25, 10), Gun);     // 100 + 10
            Evrak("TEKLIF", 1, "T-R", "SATIS", "NORMAL", "M006", ("1004", 5, 14, 20), Gun);      // 70 + 14
            // The transfer into depot 2 totals 6 × 10 = 60 (no VAT), the Araç Yükleme total. The
            // next one, out of depot 2, totals 2 × 10 = 20 for Araç Boşaltma.
            Evrak("DEPOTRANSFER", 1, "DT-R", "SATIS", "NORMAL", "PA", ("1001", 6, 10, 0), Gun, "1", "2");
            Evrak("DEPOTRANSFER", 2, "DT-R", "SATIS", "NORMAL", "PA", ("1002", 2, 10, 0), Gun, "2", "1");
            // Payments 150 + 90 give the Tahsilat total of 240. With the 45 expense, Tahsilat ve
            // Masraf comes to 285.
            Odeme("TAHSILAT", "M001", "NAKIT", 150, Gun);
            Odeme("TAHSILAT", "M002", "KREDIKARTI", 90, Gun);
            Odeme("MASRAF", "ahmet", "NAKIT", 45, Gun);
            v.Ziyaretler.Add(new Ziyaret { ID = app.Store.YeniId(), TARIH = Gun, MUSTERIKODU = "M001", PLASIYERKODU = "ahmet", KAYITEDEN = "ahmet", YETKILIISMI = "Ali Bey", ACIKLAMA = "Sipariş alındı", EVRAKTIPI = "MUSTERIZIYARET" });
            // Lets a test add records inside the same lock. Documents added through the passed
            // function must keep a series ending in "-R" to be removed afterwards.
            more?.Invoke(v, (tip, sira, seri, tipi, ni, musteri, l, tarih, depo, hedef) => Evrak(tip, sira, seri, tipi, ni, musteri, l, tarih, depo, hedef));
        }
        // The finally block removes the seed even when the test fails, so the other tests see the
        // store as before.
        try { await test(); }
        finally
        {
            lock (app.Store.Lock)
            {
                // Master IDs are gathered first, so that detail lines can still be matched to them
                // after the masters are removed.
                var ids = v.Evraklar.Where(m => m.EvrakSeri.EndsWith("-R")).Select(m => m.ID).ToHashSet();
                v.Evraklar.RemoveAll(m => ids.Contains(m.ID));
                v.EvrakSatirlari.RemoveAll(l => ids.Contains(l.MasterID));
                v.Tahsilatlar.RemoveAll(t => t.EVRAKSERI == "TAH-R");
                v.Ziyaretler.RemoveAll(z => z.YETKILIISMI == "Ali Bey");
            }
        }
    }

    /// <summary>
    /// Both dates default to Gun. Other menus skip the date step.
    /// </summary>
    async Task<string> Open(string menu, DateTime? bas = null, DateTime? son = null)
    {
        await app.Login("ahmet", "1234");
        await app.Do("tap Menü");
        await app.Do("answer " + menu);
        if (menu == "Raporlar")
        {
            await app.Do($"date BaslangicTarihiPicker {bas ?? Gun:yyyy-MM-dd}");
            await app.Do($"date BitisTarihiPicker {son ?? Gun:yyyy-MM-dd}");
        }
        return await app.Do("show");
    }

    async Task<string> Report(string tip)
    {
        await app.Do("pick RaporTipiPicker " + tip);
        await app.Do("tap Raporla");
        return await app.Do("show");
    }

    // Answers every dialog still open (oldest first).
    async Task AnswerAll(string text)
    {
        while (app.Phone.PendingDialogs > 0) await app.Do("answer " + text);
    }

    [Fact]
    public async Task TabularReportsListTheStoredRecordsOfTheRangeWithTheirTotals() => await WithData(async () =>
    {
        Assert.Contains("(RaporlarPage)", await Open("Raporlar"));
        // Satış is 120 + 66 = 186, the normal sales only. Satış İade is the return's 50 + 10 = 60.
        // Alış İade is 80 + 16 = 96. Satış ve Tahsilat adds both invoices, the return and both
        // payments: 486.
        var beklenen = new (string Tip, string[] Satir, double Toplam)[]
        {
            ("Tahsilat", ["M001", "NAKIT", "M002", "KREDIKARTI"], 240),
            ("Masraf", ["MASRAF", "NAKIT"], 45),
            ("Tahsilat ve Masraf", ["M001", "M002", "MASRAF"], 285),
            ("Satış", ["Yıldız Market", "Güneş Bakkaliyesi", "F-R"], 186),
            ("Satış ve Tahsilat", ["F-R", "TAH-R", "TAHSILAT"], 120 + 66 + 60 + 150 + 90),
            ("İrsaliye", ["Boğaziçi Restoran", "I-R"], 108),
            ("Sipariş", ["Marmara Süpermarket", "S-R"], 110),
            ("Teklif", ["Öztürk Büfe", "T-R"], 84),
            ("Alış İade", ["Kardeşler Toptan Gıda", "ALIS"], 96),
            ("Satış İade", ["Güneş Bakkaliyesi", "F-R"], 60),
            ("Araç Yükleme", ["DT-R", "DEPOTRANSFER"], 60),
            ("Araç Boşaltma", ["DT-R", "DEPOTRANSFER"], 20),
        };
        foreach (var (tip, satir, toplam) in beklenen)
        {
            var screen = await Report(tip);
            foreach (var s in satir) Assert.Contains(s, screen);
            Assert.Contains($"Toplam Tutar: {Tl(toplam)} TL", screen);
        }
        // The sales report shows no 60,00 TL row for the return.
        Assert.DoesNotContain("link: 60,00 TL", await Report("Satış"));   // the return is not a sale

        var stok = await Report("Depo Stok Raporu");
        double miktar;
        // The expected quantity is read from the store at run time, so stock left by other tests
        // does not break the match.
        lock (app.Store.Lock) miktar = app.Store.Of("ANADOLU").DepodakiMiktar("1001", "2", DateTime.Now);
        // Expects code, name and quantity on consecutive lines, each optionally as a link.
        // Regex.Escape stops a "." in the number from matching any character.
        Assert.Matches($@"1001\n(link: )?Beyaz Peynir Tam Yağlı\n(link: )?{Regex.Escape(miktar.ToString(Store.Tr))}\n", stok);
        Assert.Contains("Araç 34 ABC 123 (Ahmet)", stok);

        var ziyaret = await Report("Ziyaret");
        Assert.Contains("Ali Bey", ziyaret);
        Assert.Contains("Sipariş alındı", ziyaret);
    });

    [Fact]
    public async Task TappingAReportRowOpensThatDocument() => await WithData(async () =>
    {
        // Each pair gives a report type, the series of its row to tap, and the text expected in
        // the opened page's first line.
        foreach (var (tip, seri, sayfa) in new[] { ("Satış", "F-R", "Fatura"), ("Sipariş", "S-R", "Siparis"), ("Teklif", "T-R", "Teklif"), ("İrsaliye", "I-R", "Irsaliye"), ("Araç Yükleme", "DT-R", "Depo") })
        {
            await Open("Raporlar");
            await Report(tip);
            Assert.Contains("Detayına gitmek ister misiniz?", await app.Do("tap " + seri));
            await app.Do("answer Evet");
            await AnswerAll("Tamam");
            var screen = await app.Do("show");
            Assert.Contains($"EvrakSeriEntry: \"{seri}\"", screen);
            Assert.Contains("EvrakSiraEntry: \"1\"", screen);
            // The first line of the screen dump names the page now on top.
            Assert.Contains(sayfa, screen.Split('\n')[0]);
        }
        // A second row, taken at M003's branch address, opens with that address, not the first row's.
        foreach (var tip in new[] { "Satış", "Sipariş", "Teklif" })
        {
            await Open("Raporlar");
            await Report(tip);
            // In these reports M003's (Boğaziçi Restoran) only row is the one added below with
            // AdresNo 1.
            await app.Do("tap Boğaziçi Restoran");
            await app.Do("answer Evet");
            await AnswerAll("Tamam");
            Assert.Contains("Şube: Yeniköy Köybaşı Cad. No:17", await app.Do("show"));
        }
    }, (v, evrak) =>
    {
        // Adds a sale, order and quote for M003 at branch address 1. Their numbers (5, 2, 2) are
        // not used by the other seeded documents of the same type.
        foreach (var (tip, sira, seri) in new[] { ("FATURA", 5L, "F-R"), ("SIPARIS", 2L, "S-R"), ("TEKLIF", 2L, "T-R") })
            evrak(tip, sira, seri, "SATIS", "NORMAL", "M003", ("1001", 1, 10, 20), Gun, "2", "").AdresNo = 1;
    });

    [Fact]
    public async Task ChartsShowTheSumsOfTheStoredDataAndThePdfShowsThem() => await WithData(async () =>
    {
        double[] stoklar;
        lock (app.Store.Lock)
        {
            var v = app.Store.Of("ANADOLU");
            // Takes depot 2's current quantity of every stock card and drops zeros; these are the
            // values the stock chart is expected to hold.
            stoklar = v.Stoklar.Select(s => v.DepodakiMiktar(s.STOKKODU, "2", DateTime.Now)).Where(m => m != 0).ToArray();
        }
        var stokToplam = stoklar.Sum();
        // Chart values are net amounts, e.g. Satış is 100 + 60 = 160 rather than 186. Tahsilat is
        // [total 240, cash 150, card 90]. Satış ve Tahsilat is [payments 240, invoices 186, return
        // 60].
        var grafikler = new (string Rapor, double[] Degerler, string Etiket)[]
        {
            ("Tahsilat", [240, 150, 90], $"Nakit - Toplam: {Tl(150)}"),
            ("Masraf", [45, 45], $"Nakit - Toplam: {Tl(45)}"),
            ("Tahsilat ve Masraf", [285, 195, 90], $"Nakit - Toplam: {Tl(195)}"),
            ("Satış", [160], $"Toplam: {Tl(160)}"),
            ("Satış ve Tahsilat", [240, 186, 60], $"Fatura - Toplam: {Tl(186)}"),
            ("İrsaliye", [90], $"Toplam: {Tl(90)}"),
            ("Sipariş", [100], $"Toplam: {Tl(100)}"),
            ("Teklif", [70], $"Toplam: {Tl(70)}"),
            ("Alış İade", [80], $"Toplam: {Tl(80)}"),
            ("Satış İade", [50], $"Toplam: {Tl(50)}"),
            ("Depo Stok Raporu", stoklar, $"Toplam: {Tl(stokToplam)}"),
        };
        await Open("Grafik Raporlar");
        foreach (var (rapor, degerler, etiket) in grafikler)
        {
            await app.Do("pick RaporPicker " + rapor);
            await app.Do("tap Raporla");
            var secim = await app.Do("show");
            // Some chart types only ask for a date range after Raporla; the range is set to Gun
            // when the pickers are shown.
            if (secim.Contains("BaslangicTarihiPicker"))
            {
                await app.Do($"date BaslangicTarihiPicker {Gun:yyyy-MM-dd}");
                await app.Do($"date BitisTarihiPicker {Gun:yyyy-MM-dd}");
            }
            var tap = await app.Do("tap Grafiği Göster");
            await AnswerAll("Tamam");
            var screen = await app.Do("show");
            Assert.True(screen.Contains(etiket), $"{rapor}: {etiket}\n{tap}\n{screen}");
            var tip = rapor switch { "Tahsilat" or "Tahsilat ve Masraf" => "TAHSILAT", "Masraf" => "MASRAF", _ => null };   // one row a day, its total the day's
            // For payment charts the listed row carries degerler[0], e.g. 240 for Tahsilat.
            if (tip != null) Assert.Contains($"{Gun:dd.MM.yyyy} | {tip} | NAKIT | {Tl(degerler[0])}", screen);

            // Collects the entry values of every ChartView on the top page, or on every tab when
            // the page sits in a TabbedPage. This runs through app.Phone.RunAsync.
            var girdiler = await app.Phone.RunAsync(() => (app.Phone.Screen.Top.Parent is TabbedPage tp ? tp.Children.ToList() : [app.Phone.Screen.Top]).SelectMany(Charts)
                .SelectMany(c => c.Chart?.Entries ?? []).Select(e => (double)e.Value).ToList());
            foreach (var d in degerler) Assert.Contains(d, girdiler);
            // Sums are compared to three decimal places.
            if (rapor == "Depo Stok Raporu") Assert.Equal(stokToplam, girdiler.Sum(), 3);

            var paylas = await app.Do("tap PDF Olarak Paylaş") + await app.Do("show");
            // The shared file's path is taken from the "shared: … .pdf" output line; an empty
            // match fails the next assertion with the output attached.
            var pdf = Regex.Match(paylas, @"shared: (\S+\.pdf)").Groups[1].Value;
            Assert.True(pdf != "", rapor + ": " + paylas);
            var metin = PdfText(pdf);
            foreach (var d in degerler) Assert.Contains(Tl(d), metin);
            if (rapor != "Depo Stok Raporu") Assert.Contains(Gun.ToString("dd.MM.yyyy"), metin);
            // The PDF writes the payment row with " - " separators and a NORMAL column, unlike the
            // screen's " | " form.
            if (tip != null) Assert.Contains($"{Gun:dd.MM.yyyy} - {tip} - NORMAL - {Tl(degerler[0])}", metin);
            // Goes back to the chart picker page before the next report type.
            await app.Do("back");
            await AnswerAll("Tamam");
        }
    });

    [Fact]
    public async Task ReportsKeepTheAskedDaysOnlyAndTheWholeEndDay() => await WithData(async () =>
    {
        // The range Gun+1 to Gun+2 excludes the seed's own day (Gun) and the invoice added for
        // Gun+3.
        Assert.Contains("(RaporlarPage)", await Open("Raporlar", Gun.AddDays(1), Gun.AddDays(2)));
        var satis = await Report("Satış");
        // 1 × 10 + 20 % VAT = 12 on Gun+1, and 24 on Gun+2, total 36. The day-before 120 and the
        // day-after 36 must not appear.
        Assert.Contains("link: 12,00 TL", satis);      // the first day
        Assert.Contains("link: 24,00 TL", satis);      // the end day
        Assert.DoesNotContain("link: 120,00 TL", satis);  // the day before
        Assert.DoesNotContain("link: 36,00 TL", satis);   // the day after
        Assert.Contains($"Toplam Tutar: {Tl(36)} TL", satis);

        var tahsilat = await Report("Tahsilat");
        // 86370 s after midnight is 23:59:30 on the end day, so the whole end day is kept, not
        // just its first instant.
        Assert.Contains("77,00 TL", tahsilat);         // stored at 23:59:30 on the end day
        Assert.DoesNotContain("150,00 TL", tahsilat);
        Assert.Contains($"Toplam Tutar: {Tl(77)} TL", tahsilat);

        // The payment chart keeps the end day's payment too.
        await Open("Grafik Raporlar");
        await app.Do("pick RaporPicker Tahsilat");
        await app.Do("tap Raporla");
        await app.Do($"date BaslangicTarihiPicker {Gun.AddDays(1):yyyy-MM-dd}");
        await app.Do($"date BitisTarihiPicker {Gun.AddDays(2):yyyy-MM-dd}");
        await app.Do("tap Grafiği Göster");
        await AnswerAll("Tamam");
        Assert.Contains($"Nakit - Toplam: {Tl(77)}", await app.Do("show"));
    }, (v, evrak) =>
    {
        evrak("FATURA", 21, "F-R", "SATIS", "NORMAL", "M001", ("1001", 1, 10, 20), Gun.AddDays(1), "2", "");
        evrak("FATURA", 22, "F-R", "SATIS", "NORMAL", "M001", ("1001", 2, 10, 20), Gun.AddDays(2), "2", "");
        evrak("FATURA", 23, "F-R", "SATIS", "NORMAL", "M001", ("1001", 3, 10, 20), Gun.AddDays(3), "2", "");
        v.Tahsilatlar.Add(new TahsilatMasraf { ID = app.Store.YeniId(), EVRAKTIPI = "TAHSILAT", MUSTERIKODU = "M003", ACIKLAMA = "NAKIT", ALACAK = 77, TARIH = Gun.AddDays(2).AddSeconds(86370), PLASIYERKODU = "ahmet", EVRAKSERI = "TAH-R", EVRAKSIRANO = 9 });
    });

    /// <summary>
    /// Walks the visual tree depth first, returning each ChartView before those beneath it.
    /// </summary>
    static IEnumerable<ChartView> Charts(Element e) =>
        (e is ChartView c ? new[] { c } : []).Concat(((IVisualTreeElement)e).GetVisualChildren().OfType<Element>().SelectMany(Charts));

    /// <summary>
    /// Needs pdftotext on the PATH; -layout keeps table rows on one line and "-" sends the text to
    /// standard output.
    /// </summary>
    static string PdfText(string path)
    {
        var p = Process.Start(new ProcessStartInfo("pdftotext", ["-layout", path, "-"]) { RedirectStandardOutput = true })!;
        // Output is read to the end before WaitForExit, so the child cannot block on a full pipe.
        var text = p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        return text;
    }
}
