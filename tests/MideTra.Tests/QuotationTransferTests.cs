/*
 * Runs quotation and warehouse-transfer flows through the app fixture and checks the results
 * against the server's store, which Oku reads under its lock. Tests that start from an existing
 * document seed it with Kaydet, which posts lines to the server's EvrakKaydet endpoint, and then
 * open it by typing its number or following a report link. Page flows combine the helpers in a set
 * order: MusteriTeklifi or YeniTransfer opens a new document page, SatirEkle adds lines on the
 * line tab, and Yazdir prints and returns the printed text. Stock and balances are captured before
 * a save and compared after it.
 */
using System.Net.Http.Json;
using System.Text.RegularExpressions;
using ApiServer;

namespace MideTra.Tests;

// Quotations (customer page "Teklif Ver", the quotation report, printing) and warehouse transfers (home menu, delete,
// moving between numbers, printing), run from the program's start against the in-process server.
[Collection("app")]
public class QuotationTransferTests(AppFixture app)
{
    SirketVerisi Veri => app.Store.Of("ANADOLU");
    /// <summary>
    /// Every store read goes through this method so it runs under the store's lock; callers turn
    /// query results into lists with ToList inside the function so the query runs while the lock is
    /// held.
    /// </summary>
    T Oku<T>(Func<SirketVerisi, T> f) { lock (app.Store.Lock) return f(Veri); }
    /// <summary>
    /// Returns null when no document matches, which the refusal and deletion tests assert.
    /// </summary>
    EvrakMaster Evrak(string tip, string seri, long sira) => Oku(v => v.Evraklar.FirstOrDefault(e => e.EvrakTipi == tip && e.EvrakSeri == seri && e.EvrakSira == sira));
    List<EvrakDetay> Satirlar(EvrakMaster m) => Oku(v => v.EvrakSatirlari.Where(l => l.MasterID == m.ID).ToList());
    /// <summary>
    /// Passes tomorrow's date as the date argument, which lies after the today-dated documents
    /// these tests save.
    /// </summary>
    double Stok(string kod, string depo) => Oku(v => v.DepodakiMiktar(kod, depo, DateTime.Today.AddDays(1)));
    /// <summary>
    /// Next free number in a series across all document types: the highest stored number plus one,
    /// or 1 for an unused series; stored numbers 3 and 7 give 8.
    /// </summary>
    long SiradakiNo(string seri) => Oku(v => v.Evraklar.Where(e => e.EvrakSeri == seri).Select(e => e.EvrakSira).DefaultIfEmpty(0).Max() + 1);
    /// <summary>
    /// Returns an empty string when the entry is not on the screen, because an unmatched group's
    /// Value is empty.
    /// </summary>
    static string Alan(string screen, string entry) => Regex.Match(screen, $"entry {entry}: \"([^\"]*)\"").Groups[1].Value;

    // A stored document line posted as the app posts it (one EvrakKaydet per line), for the tests that start from a saved document.
    async Task Kaydet(string aile, string tip, string seri, long sira, string musteri, string stok, double miktar, int depo, int hedef = 0)
    {
        using var http = new HttpClient();
        // Posts one line per call, and calls with the same series and number add lines to the same
        // document; hedef stays 0 for quotations and is 2 for the seeded transfers.
        var r = await http.PostAsJsonAsync($"{app.Url}/api/{aile}/EvrakKaydet", new
        {
            EvrakSeri = seri, EvrakSira = sira, EvrakTipi = tip, AlisSatisTipi = "SATIS", GirisCikisTipi = "CIKIS", NormalIade = "NORMAL",
            EvrakTarihi = DateTime.Today, Teslimtarihi = DateTime.Today, OdemeTarihi = DateTime.Today, MusteriKodu = musteri, StokKodu = stok,
            BirimKodu = "ADET", Miktar = miktar, Fiyat = 10.0, SatirKdvOrani = 1.0, DepoKodu = depo, HedefDepoNo = hedef, DetayGuid = Guid.NewGuid().ToString(),
            KullaniciAdi = "ahmet", LisansNumarasi = "LIS-ANA-0001", SirketAdi = "ANADOLU"
        });
        // Uses the response body as the failure message so a rejected seed shows the server's
        // reason.
        Assert.True(r.IsSuccessStatusCode, await r.Content.ReadAsStringAsync());
    }

    // On the document page's line tab: pick a stock by search text and add it with the quantity.
    async Task SatirEkle(string arama, string miktar)
    {
        await app.Do("tap Stok Seç");
        await app.Do("type StokAramaBar " + arama);
        // Takes the first search result, and Evet answers the confirmation that the selection
        // raises.
        await app.Do("row StokListView 1");
        await app.Do("answer Evet");
        await app.Do("type MiktarEntry " + miktar);
        Assert.Contains("Evrak satırı kaydedildi", await app.Do("tap Satır Ekle"));
        await app.Do("answer Tamam");
    }

    async Task<string> Yazdir(string yazici)
    {
        // Temporary file per print; HOST_PRINTERS maps the given printer name to it, and the
        // file's text is returned after printing.
        var dosya = Path.Combine(Path.GetTempPath(), "midetra-" + Guid.NewGuid().ToString("N") + ".txt");
        Environment.SetEnvironmentVariable("HOST_PRINTERS", yazici + "=" + dosya);
        await app.Do("tap Yazdır");
        await app.Do("pick PrinterPicker " + yazici);
        await app.Do("pick TemplatePicker 40 Kolon");
        Assert.Contains("Yazdırma işlemi tamamlandı", await app.Do("tap Yazdır"));
        await app.Do("answer Tamam");
        return File.ReadAllText(dosya);
    }

    async Task<string> MusteriTeklifi()
    {
        await app.Login("ahmet", "1234");
        // No search is typed, so the first route row is opened, and the next check confirms it is
        // M001.
        await app.Do("row _rotaView 1");
        Assert.Contains("M001", await app.Do("show"));
        await app.Do("tap Diğer İşlemler");
        // The quotation page shows up as a plain ContentPage in the tap's screen output.
        Assert.Contains("(ContentPage)", await app.Do("tap Teklif Ver"));
        return await app.Do("show");
    }

    async Task<string> YeniTransfer()
    {
        await app.Login("ahmet", "1234");
        await app.Do("tap Menü");
        await app.Do("answer Yeni Depo Transferi");
        return await app.Do("show");
    }

    [Fact]
    public async Task QuotationFromTheCustomerPageIsSavedAndReopensWithItsLinesMovingNoStockOrBalance()
    {
        var screen = await MusteriTeklifi();
        Assert.Contains("Teklif / Evrak", screen);
        var (seri, sira) = (Alan(screen, "EvrakSeriEntry"), long.Parse(Alan(screen, "EvrakSiraEntry")));
        // Captures stock of 2003 in depots 1 and 2 and the customer's balance, to show below that
        // the quotation changed none of them.
        var (merkez, arac, bakiye) = (Stok("2003", "1"), Stok("2003", "2"), Oku(v => MusteriApi.Bakiye(v, "M001")));

        await app.Do("tap Satırlar");
        await SatirEkle("mercimek", "5");
        await app.Do("tap Toplamlar");
        Assert.Contains("Evrak başarıyla kaydedildi", await app.Do("tap Kaydet"));
        await app.Do("answer Tamam");

        var m = Evrak("TEKLIF", seri, sira);
        Assert.Equal("M001", m.MusteriKodu);
        var l = Assert.Single(Satirlar(m));
        Assert.Equal(("2003", 5.0), (l.StokKodu, l.Miktar));
        Assert.Equal((merkez, arac, bakiye), (Stok("2003", "1"), Stok("2003", "2"), Oku(v => MusteriApi.Bakiye(v, "M001"))));

        // Started again, a new quotation shows the next number; typing the saved one brings its lines back.
        screen = await MusteriTeklifi();
        // The save used the number, so a new page suggests the next one.
        Assert.Equal((sira + 1).ToString(), Alan(screen, "EvrakSiraEntry"));
        // Typing a saved number loads that document's lines onto the page.
        await app.Do("type EvrakSiraEntry " + sira);
        screen = await app.Do("tap Satırlar") + await app.Do("show");
        Assert.Contains("list: 1 rows", screen);
        Assert.Contains("2003 | Kırmızı Mercimek 1 Kg | 5,00 | ADET | 55,00", screen);

        // The box barcode of 1003 takes the server's price and selects the box: one box is 6 pieces at the piece price.
        screen = await app.Do("type StokAramaBar 8691234000311");
        Assert.Contains("entry FiyatLabel: \"85,00\"", screen);
        Assert.Contains("picker BirimKoduPicker: Kasa", screen);
        Assert.Contains("1003 | Süzme Yoğurt 1 Kg | 6,00 | ADET | 85,00", await app.Do("tap Satır Ekle") + await app.Do("answer Tamam"));
    }

    [Fact]
    public async Task SavedQuotationOpensFromTheQuotationReportInViewMode()
    {
        // The number is taken from the store so a repeated seed in the same store gets a fresh
        // number.
        var sira = SiradakiNo("T-RAPOR");
        // Seeds a one-line quotation: 24 of stock 1004 from depot 2 for customer M002.
        await Kaydet("Teklif", "TEKLIF", "T-RAPOR", sira, "M002", "1004", 24, 2);
        await app.Login("ahmet", "1234");
        await app.Do("tap Menü");
        await app.Do("answer Raporlar");
        await app.Do("pick RaporTipiPicker Teklif");
        var rapor = await app.Do("tap Raporla") + await app.Do("show");
        Assert.Contains("link: T-RAPOR", rapor);
        Assert.Contains("link: Güneş Bakkaliyesi", rapor);

        // Report links ask for confirmation before opening the document.
        Assert.Contains("Detayına gitmek ister misiniz?", await app.Do("tap T-RAPOR"));
        await app.Do("answer Evet");
        var screen = await app.Do("show");
        Assert.Contains("Teklif / Evrak", screen);
        Assert.Contains("M002", screen);
        // A document opened from a report is view only, with its series and number fields
        // disabled.
        Assert.Contains("entry EvrakSeriEntry: \"T-RAPOR\" (disabled)", screen);
        Assert.Contains($"entry EvrakSiraEntry: \"{sira}\" (disabled)", screen);
        screen = await app.Do("tap Satırlar") + await app.Do("show");
        Assert.Contains("1004 | Ayran 200 ml | 24,00", screen);
    }

    [Fact]
    public async Task PrintedQuotationCarriesItsLinesAndIsMarkedPrinted()
    {
        var sira = SiradakiNo("T-YAZ");
        await Kaydet("Teklif", "TEKLIF", "T-YAZ", sira, "M001", "2003", 3, 2);
        await app.Login("ahmet", "1234");
        await app.Do("tap Menü");
        await app.Do("answer Raporlar");
        await app.Do("pick RaporTipiPicker Teklif");
        await app.Do("tap Raporla");
        await app.Do("tap T-YAZ");
        await app.Do("answer Evet");
        // Printing starts from the totals tab.
        await app.Do("tap Toplamlar");

        var fis = await Yazdir("TeklifYazici");
        Assert.Contains("TEKLIF BELGESI", fis);
        Assert.Contains($"Evrak Seri    : T-YAZ", fis);
        Assert.Contains("2003       Kirmizi Mercimek 1 Kg", fis);
        Assert.Contains("Genel Toplam", fis);
        // One print sets the document's print count to 1.
        Assert.Equal(1, Evrak("TEKLIF", "T-YAZ", sira).YazdirmaSayisi);
    }

    [Fact]
    public async Task TransferFromTheHomeMenuMovesStockFromSourceToTargetAndReopensFromTheVehicleLoadingReport()
    {
        Assert.Contains("DepoTransfer / Evrak", await YeniTransfer());
        // Typing a series makes the page suggest that series' next number, which is read back from
        // the screen.
        await app.Do("type EvrakSeriEntry DT-MENU");
        var sira = long.Parse(Alan(await app.Do("show"), "EvrakSiraEntry"));
        var (merkez, arac) = (Stok("2003", "1"), Stok("2003", "2"));

        await app.Do("pick DepoPicker Merkez Depo (Ümraniye)");
        await app.Do("pick HedefDepoPicker Araç 34 ABC 123 (Ahmet)");
        await app.Do("tap Satırlar");
        await SatirEkle("mercimek", "10");
        await app.Do("tap Toplamlar");
        await app.Do("tap Kaydet");
        await app.Do("answer Tamam");

        var m = Evrak("DEPOTRANSFER", "DT-MENU", sira);
        Assert.Equal(("1", "2", "ahmet"), (m.DepoKodu, m.HedefDepoKodu, m.MusteriKodu));
        // The transfer moves 10 out of depot 1 and into depot 2.
        Assert.Equal((merkez - 10, arac + 10), (Stok("2003", "1"), Stok("2003", "2")));

        // The salesperson's vehicle depot received it: the vehicle loading report lists it and opens it.
        await app.Do("back");
        await app.Do("answer Evet");
        await app.Do("tap Menü");
        await app.Do("answer Raporlar");
        await app.Do("pick RaporTipiPicker Araç Yükleme");
        Assert.Contains("link: DT-MENU", await app.Do("tap Raporla"));
        await app.Do("tap DT-MENU");
        await app.Do("answer Evet");
        var screen = await app.Do("show");
        Assert.Contains("entry EvrakSeriEntry: \"DT-MENU\" (disabled)", screen);
        Assert.Contains($"entry EvrakSiraEntry: \"{sira}\" (disabled)", screen);
        Assert.Contains("picker DepoPicker: Merkez Depo (Ümraniye) {", screen);
        screen = await app.Do("tap Satırlar") + await app.Do("show");
        Assert.Contains("2003 | Kırmızı Mercimek 1 Kg | 10,00 | ADET", screen);

        // A line added now goes between the transfer's own depots; by the box barcode it takes the stock's price and the box of 24.
        await app.Do("type StokAramaBar 8691234000410");
        screen = await app.Do("show");
        Assert.Contains("entry FiyatLabel: \"12,00\"", screen);
        Assert.Contains("picker BirimKoduPicker: Koli {", screen);
        await app.Do("type MiktarEntry 2");
        await app.Do("tap Satır Ekle");
        await app.Do("answer Tamam");
        var ayran = Satirlar(m).Single(l => l.StokKodu == "1004");
        // Two boxes of 24 are stored as 2 × 24 = 48 pieces at price 12, between the transfer's
        // depots 1 and 2.
        Assert.Equal(("1", "2", 12.0, 48.0), (ayran.DepoKodu, ayran.HedefDepo, ayran.Fiyat, ayran.Miktar));

        // "Detay" on the lentil line brings the lentil's own units (a box of 10) with the line's unit selected.
        await app.Do("rowtap list 1 Detay");
        Assert.Contains("picker BirimKoduPicker: Adet {", await app.Do("show"));
        await app.Do("pick BirimKoduPicker Koli");
        await app.Do("type MiktarEntry 1");
        await app.Do("tap Satır Ekle");
        await app.Do("answer Tamam");
        // The earlier 10 pieces plus one box of 10 give 20 across the lentil lines.
        Assert.Equal(20, Satirlar(m).Where(l => l.StokKodu == "2003").Sum(l => l.Miktar));

        // The manager's stock menu (MIKTAR) opens the stock picker with quantities; she opens the transfer from the unloading report.
        await app.Login("zeynep", "5678");
        await app.Do("tap Menü");
        await app.Do("answer Raporlar");
        await app.Do("pick RaporTipiPicker Araç Boşaltma");
        Assert.Contains("link: DT-MENU", await app.Do("tap Raporla"));
        await app.Do("tap DT-MENU");
        await app.Do("answer Evet");
        await app.Do("tap Satırlar");
        // The manager's login opens the stock picker page that shows quantities, instead of the
        // plain one.
        Assert.Contains("(StokSecMiktarliPage)", await app.Do("tap Stok Seç"));
    }

    [Fact]
    public async Task SameWarehouseTransferIsRefusedByThePageAndByTheServer()
    {
        var screen = await YeniTransfer();
        var (seri, sira) = (Alan(screen, "EvrakSeriEntry"), long.Parse(Alan(screen, "EvrakSiraEntry")));
        await app.Do("pick DepoPicker Merkez Depo (Ümraniye)");
        await app.Do("pick HedefDepoPicker Merkez Depo (Ümraniye)");
        await app.Do("tap Satırlar");
        await app.Do("tap Stok Seç");
        await app.Do("type StokAramaBar mercimek");
        await app.Do("row StokListView 1");
        await app.Do("answer Evet");
        await app.Do("type MiktarEntry 5");
        // The page refuses the line before anything reaches the server, so no document exists.
        Assert.Contains("Kaynak Depo ve Hedef Depo Aynı olamaz", await app.Do("tap Satır Ekle"));
        await app.Do("answer Tamam");
        Assert.Null(Evrak("DEPOTRANSFER", seri, sira));

        // With the depots apart but the number emptied, the line is refused with a message.
        await app.Do("tap Evrak");
        // Typing nothing leaves the number field empty.
        await app.Do("type EvrakSiraEntry ");
        await app.Do("pick DepoPicker Merkez Depo (Ümraniye)");
        await app.Do("pick HedefDepoPicker Araç 34 ABC 123 (Ahmet)");
        await app.Do("tap Satırlar");
        Assert.Contains("Evrak sıra, fiyat ve KDV sayı olmalıdır", await app.Do("tap Satır Ekle"));
        await app.Do("answer Tamam");

        using var http = new HttpClient();
        // The same same-depot line (depots 1 and 1) posted directly checks that the server refuses
        // it on its own with 400 and its message.
        var r = await http.PostAsJsonAsync($"{app.Url}/api/DepoTransfer/EvrakKaydet", new
        {
            EvrakSeri = seri, EvrakSira = sira, EvrakTipi = "DEPOTRANSFER", EvrakTarihi = DateTime.Today, MusteriKodu = "ahmet", StokKodu = "2003",
            BirimKodu = "ADET", Miktar = 5.0, DepoKodu = 1, HedefDepoNo = 1, KullaniciAdi = "ahmet", LisansNumarasi = "LIS-ANA-0001", SirketAdi = "ANADOLU"
        });
        Assert.Equal(400, (int)r.StatusCode);
        Assert.Contains("Kaynak ve hedef depo aynı olamaz", await r.Content.ReadAsStringAsync());
        Assert.Null(Evrak("DEPOTRANSFER", seri, sira));
    }

    [Fact]
    public async Task TransferLineAndTransferAreDeletedAndTheNumberStepsBetweenTransfers()
    {
        var seri = "DT-SIL";
        var sira = SiradakiNo(seri);
        var (merkez, arac) = (Stok("1004", "1"), Stok("1004", "2"));
        // Two lines go on one number and one on the next; only the 1004 line on the next number
        // survives, so stock should end up moved by 2.
        await Kaydet("DepoTransfer", "DEPOTRANSFER", seri, sira, "ahmet", "2003", 4, 1, 2);
        await Kaydet("DepoTransfer", "DEPOTRANSFER", seri, sira, "ahmet", "1004", 6, 1, 2);
        await Kaydet("DepoTransfer", "DEPOTRANSFER", seri, sira + 1, "ahmet", "1004", 2, 1, 2);

        // The new page takes the user's last series and the next number; typing an earlier number shows that transfer.
        var screen = await YeniTransfer();
        // The new page takes the series last used and suggests sira + 2, one past the two seeded
        // numbers.
        Assert.Equal((seri, (sira + 2).ToString()), (Alan(screen, "EvrakSeriEntry"), Alan(screen, "EvrakSiraEntry")));
        await app.Do("type EvrakSiraEntry " + (sira + 1));
        Assert.Contains("1004 | Ayran 200 ml | 2,00", await app.Do("tap Satırlar") + await app.Do("show"));

        // A fresh page is opened again before typing the first seeded number.
        await YeniTransfer();
        await app.Do("type EvrakSiraEntry " + sira);
        screen = await app.Do("tap Satırlar") + await app.Do("show");
        Assert.Contains("list: 2 rows", screen);
        // Row 1 is the lentil line seeded first; deleting it leaves only the 1004 line.
        Assert.Contains("Bu DepoTransferi silmek istediğinize emin misiniz?", await app.Do("rowtap list 1 Sil"));
        await app.Do("answer Evet");
        await app.Do("answer Tamam");
        Assert.Contains("list: 1 rows", await app.Do("show"));
        Assert.Equal("1004", Assert.Single(Satirlar(Evrak("DEPOTRANSFER", seri, sira))).StokKodu);

        await app.Do("tap Toplamlar");
        // Deleting the whole document removes it, while the transfer on the next number stays.
        Assert.Contains("Evrak Silmek İstediğinizden Emin misiniz?", await app.Do("tap Evrak Sil"));
        await app.Do("answer Evet");
        Assert.Null(Evrak("DEPOTRANSFER", seri, sira));
        Assert.NotNull(Evrak("DEPOTRANSFER", seri, sira + 1));
        Assert.Equal((merkez - 2, arac + 2), (Stok("1004", "1"), Stok("1004", "2")));
    }

    [Fact]
    public async Task PrintedTransferCarriesTheCompanyHeaderAndIsMarkedPrinted()
    {
        var seri = "DT-YAZ";
        var sira = SiradakiNo(seri);
        await Kaydet("DepoTransfer", "DEPOTRANSFER", seri, sira, "ahmet", "1004", 12, 1, 2);
        await YeniTransfer();
        await app.Do("type EvrakSiraEntry " + sira);
        await app.Do("tap Toplamlar");
        // The document is saved through the page before it is printed.
        await app.Do("tap Kaydet");
        await app.Do("answer Tamam");

        var fis = await Yazdir("DepoYazici");
        Assert.Contains("Anadolu Gida Dagitim San. ve Tic. A.S.", fis);
        Assert.Contains("VD:Umraniye VN: 0680012345", fis);
        Assert.Contains($"Evrak Seri    : {seri}", fis);
        Assert.Contains("1004       Ayran 200 ml", fis);
        Assert.Equal(1, Evrak("DEPOTRANSFER", seri, sira).YazdirmaSayisi);

        // A printed transfer keeps its lines.
        await app.Do("back");
        await app.Do("tap Satırlar");
        // Once printed, a line cannot be deleted, and the line stays in the store.
        Assert.Contains("Yazdırılmış Evraktan satir silinemez", await app.Do("rowtap list 1 Sil"));
        await app.Do("answer Tamam");
        Assert.Single(Satirlar(Evrak("DEPOTRANSFER", seri, sira)));
    }
}
