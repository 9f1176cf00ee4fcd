/*
 * Drives invoices on the phone app from the customer page, the quick sale page and the reports,
 * and checks stock, balances, printing and deletion against the in-process server's store.
 * FaturaAc opens an invoice for the route's first customer, SatirEkle adds a line by barcode, and
 * Kaydet saves from the totals tab. Oku wraps every store read in app.Store.Lock, and Stok,
 * Bakiye, SonEvrak and Toplam all read through it. The last test bypasses the phone and posts
 * invoices straight to the server to fix the direction in which stock and balance move.
 */
using System.Net.Http.Json;
using ApiServer;

namespace MideTra.Tests;

/// <summary>
/// Shares one AppFixture, and so one server store and one phone data folder, with the other classes
/// in the "app" collection; xUnit runs the classes of a collection one after another.
/// </summary>
[Collection("app")]
public class InvoiceTests(AppFixture app)
{
    const string Kasar = "8691234000205", Makarna = "8691234000502"; // stocks 1002 and 2001, 48 of each on ahmet's van (depot 2)

    /// <summary>
    /// Runs f on the ANADOLU data while holding the store lock, so a read never meets the server in
    /// the middle of a change.
    /// </summary>
    T Oku<T>(Func<SirketVerisi, T> f) { lock (app.Store.Lock) return f(app.Store.Of("ANADOLU")); }
    double Stok(string kod, string depo) => Oku(v => v.DepodakiMiktar(kod, depo, DateTime.Now));
    double Bakiye(string musteri) => Oku(v => MusteriApi.Bakiye(v, musteri));
    /// <summary>
    /// The customer's latest invoice in list order, or null when it has none.
    /// </summary>
    EvrakMaster SonEvrak(string musteri) => Oku(v => v.Evraklar.LastOrDefault(e => e.EvrakTipi == "FATURA" && e.MusteriKodu == musteri));
    /// <summary>
    /// The document's grand total as the server computes it, used to check balance changes.
    /// </summary>
    double Toplam(EvrakMaster m) => Oku(v => MusteriApi.GenelToplam(v, m));

    // From the start: login, the route's first customer (M001), "Diğer İşlemler", then the invoice button.
    async Task<string> FaturaAc(string dugme, string kullanici = "ahmet", string sifre = "1234")
    {
        // The route page must come up after login; its row 1 is customer M001.
        Assert.Contains("(RotaPage)", await app.Login(kullanici, sifre));
        await app.Do("row _rotaView 1");
        await app.Do("tap Diğer İşlemler");
        await app.Do("tap " + dugme);
        return await app.Do("show");
    }

    // A line by barcode on the Satırlar tab; the server's "saved" alert is answered.
    async Task<string> SatirEkle(string barkod, int miktar, string aciklama = null)
    {
        // Switches to the lines tab first, so the helper works from any tab.
        await app.Do("tap Satırlar");
        await app.Do("type StokAramaBar " + barkod);
        await app.Do("type MiktarEntry " + miktar);
        // Only returns need a reason typed.
        if (aciklama != null) await app.Do("type AciklamaEntry " + aciklama);
        var alert = await app.Do("tap Satır Ekle");
        await app.Do("answer Tamam");
        return alert;
    }

    async Task<string> Kaydet()
    {
        await app.Do("tap Toplamlar");
        var alert = await app.Do("tap Kaydet");
        await app.Do("answer Tamam");
        // Returns the save alert together with the screen after it, so callers can check both the
        // message and the totals.
        return alert + await app.Do("show");
    }

    [Fact]
    public async Task SalesInvoiceFromTheCustomerPageTakesStockOutAndRaisesTheBalance()
    {
        var stok = Stok("1002", "2");
        var bakiye = Bakiye("M001");
        Assert.Contains("Fatura / Evrak", await FaturaAc("Satış Faturası"));
        Assert.Contains("Evrak satırı kaydedildi", await SatirEkle(Kasar, 5));
        // A second line found by search on the stock page.
        await app.Do("tap Stok Seç");
        // Searches "burgu" for the second stock and confirms the first row.
        await app.Do("type StokAramaBar burgu");
        await app.Do("row StokListView 1");
        await app.Do("answer Evet");
        await app.Do("type MiktarEntry 2");
        await app.Do("tap Satır Ekle");
        await app.Do("answer Tamam");
        var screen = await Kaydet();
        Assert.Contains("Evrak başarıyla kaydedildi", screen);
        // 5 x 165,00 + 2 x 22,00 less the 2 % discount = 851,62, plus 1 % VAT = 860,14, as the server totals it.
        Assert.Contains("851,62", screen);
        Assert.Contains("860,14", screen);

        var m = SonEvrak("M001");
        // A normal sale from van depot 2 takes 5 pieces of stock 1002 out.
        Assert.Equal(("SATIS", "NORMAL", "2"), (m.Tipi, m.NormalIade, m.DepoKodu));
        Assert.Equal(stok - 5, Stok("1002", "2"));
        // Compared with the unrounded 860.1362 to six places, so the balance carries the total
        // before display rounding.
        Assert.Equal(bakiye + 860.1362, Bakiye("M001"), 6);
        await app.Do("back");
        await app.Do("answer Evet");
    }

    [Fact]
    public async Task PurchaseSalesReturnAndPurchaseReturnEachMoveTheirOwnWay()
    {
        // Each tuple holds the button, the expected Tipi and NormalIade, and the stock direction.
        // A purchase or a sales return brings 4 pieces in (+1); a purchase return takes 4 out
        // (−1).
        foreach (var (dugme, tipi, iade, yon) in new[] { ("Alış Faturası", "ALIS", "NORMAL", 1), ("Satış İade Faturası", "SATIS", "IADE", 1), ("Alış İade Faturası", "ALIS", "IADE", -1) })
        {
            // Read afresh in each round, because the previous round changed both values.
            var stok = Stok("2001", "2");
            var bakiye = Bakiye("M001");
            await FaturaAc(dugme);
            // Returns carry a reason in AciklamaEntry; normal invoices do not.
            Assert.Contains("Evrak satırı kaydedildi", await SatirEkle(Makarna, 4, iade == "IADE" ? "HasarliUrunIadesi" : null));
            Assert.Contains("Evrak başarıyla kaydedildi", await Kaydet());

            var m = SonEvrak("M001");
            Assert.Equal((tipi, iade), (m.Tipi, m.NormalIade));
            Assert.Equal(stok + yon * 4, Stok("2001", "2"));
            // Stock in means the balance goes down (we owe or the customer got credit), stock out means up.
            Assert.Equal(bakiye - yon * Toplam(m), Bakiye("M001"), 6);
            // Without a positive total, the balance check above would hold whatever the direction.
            Assert.True(Toplam(m) > 0);
            // Leaves the invoice and confirms, so the next round starts again from login.
            await app.Do("back");
            await app.Do("answer Evet");
        }
    }

    [Fact]
    public async Task QuickSaleUserLandsOnTheWalkInCustomerAndTheHomeMenuOpensItToo()
    {
        // The kasa login goes straight to the quick sale page with series F-kasa.
        var screen = await app.Login("kasa", "1111");
        Assert.Contains("(HizliSatisFaturaPage)", screen);
        Assert.Contains("F-kasa", screen);
        await app.Do("type StokAramaBar " + Kasar);
        await app.Do("type MiktarEntry 2");
        // The quick sale stores the line on Satır Ekle: 2 × 165 = 330, plus 1 % VAT of 3,30, gives
        // 333,30.
        screen = await app.Do("tap Satır Ekle");
        Assert.Contains("333,30", screen); // 2 x 165,00 + 1 % VAT
        var m = SonEvrak("PA");
        // The sale is recorded for walk-in customer PA with series F-kasa in depot 1.
        Assert.Equal(("SATIS", "F-kasa", "1"), (m.Tipi, m.EvrakSeri, m.DepoKodu));
        Assert.Equal(333.3, Toplam(m), 6);

        // The same page is also reachable from the ahmet login's home menu.
        Assert.Contains("(RotaPage)", await app.Login("ahmet", "1234"));
        await app.Do("tap Menü");
        await app.Do("answer Hızlı Satış");
        Assert.Contains("(HizliSatisFaturaPage)", await app.Do("show"));
    }

    [Fact]
    public async Task LeavingAnUnsavedQuickSaleAsksAndDeletesIt()
    {
        Assert.Contains("(RotaPage)", await app.Login("ahmet", "1234"));
        await app.Do("tap Menü");
        await app.Do("answer Hızlı Satış");
        // A printed sale, then "Yeni": the new sale is not saved.
        await app.Do("type StokAramaBar " + Makarna);
        await app.Do("tap Satır Ekle");
        // Pairs printer KasaYazici with a file for this print.
        Environment.SetEnvironmentVariable("HOST_PRINTERS", "KasaYazici=" + Path.Combine(app.DataDir, "kasa-yazici.txt"));
        await app.Do("tap Yazdır");
        await app.Do("pick PrinterPicker KasaYazici");
        await app.Do("pick TemplatePicker 40 Kolon");
        Assert.Contains("Yazdırma işlemi tamamlandı", await app.Do("tap Yazdır"));
        await app.Do("answer Tamam");
        await app.Do("back");
        // Yeni starts an unsaved sale with a new number.
        await app.Do("tap Yeni");
        // Evrak Sil with the number cleared says so instead of throwing.
        var sira = (await app.Do("show")).Split("EvrakSiraEntry: \"")[1].Split('"')[0];
        await app.Do("type EvrakSiraEntry ");
        await app.Do("tap Evrak Sil");
        // With no number, the delete is answered with a message instead of an exception.
        Assert.Contains("Kaydedilmeden evrak silinemez!", await app.Do("answer Evet"));
        await app.Do("answer Tamam");
        await app.Do("type EvrakSiraEntry " + sira);
        await app.Do("type StokAramaBar " + Kasar);
        await app.Do("tap Satır Ekle");
        // Once a line is added, the unsaved sale already exists in the store, recorded by the
        // ahmet login.
        var m = SonEvrak("PA");
        Assert.Equal("ahmet", m.KayitEden);
        // Read after the line took 1 piece out of depot 2; no quantity was typed, so the default
        // of 1 applied.
        var stok = Stok("1002", "2");

        // Leaving warns that the unsaved sale will be deleted; confirming removes it and returns
        // the piece to stock.
        Assert.Contains("için silinecektir", await app.Do("back"));
        await app.Do("answer Evet");
        Assert.Contains("(RotaPage)", await app.Do("show"));
        Assert.DoesNotContain(m, Oku(v => v.Evraklar.ToList()));
        Assert.Equal(stok + 1, Stok("1002", "2"));
    }

    [Fact]
    public async Task LinesAndTheInvoiceAreDeletedAndPreviousAndNextLoadTheDocuments()
    {
        await FaturaAc("Satış Faturası");
        await SatirEkle(Kasar, 1);
        await SatirEkle(Makarna, 2);
        var m = SonEvrak("M001");
        Assert.Equal(2, Oku(v => v.EvrakSatirlari.Count(l => l.MasterID == m.ID)));

        // Row 1 is the Kasar line; deleting it leaves only 2001.
        await app.Do("rowtap list 1 Sil");
        await app.Do("answer Evet");
        var screen = await app.Do("answer Tamam");
        Assert.Contains("list list: 1 rows", screen);
        Assert.Equal(["2001"], Oku(v => v.EvrakSatirlari.Where(l => l.MasterID == m.ID).Select(l => l.StokKodu).ToList()));

        // Without the cancel right the invoice stays; with it, it goes.
        Microsoft.Maui.Storage.Preferences.Default.Set("SatisIptal", false);
        await app.Do("tap Toplamlar");
        await app.Do("tap Evrak Sil");
        Assert.Contains("Fatura İptal Yetkiniz bulunmamaktadır", await app.Do("answer Evet"));
        await app.Do("answer Tamam");
        Assert.Contains(m, Oku(v => v.Evraklar.ToList()));
        Microsoft.Maui.Storage.Preferences.Default.Set("SatisIptal", true);
        await app.Do("tap Evrak Sil");
        Assert.Contains("Fatura başarıyla silindi", await app.Do("answer Evet"));
        await app.Do("answer Tamam");
        Assert.DoesNotContain(m, Oku(v => v.Evraklar.ToList()));

        // Quick sale: two documents, then back and forth between them.
        Assert.Contains("(HizliSatisFaturaPage)", await app.Login("kasa", "1111"));
        // Keeps the quick sale number so it can be restored after the empty-number check.
        var no = System.Text.RegularExpressions.Regex.Match(await app.Do("show"), "EvrakSiraEntry: \"(\\d+)\"").Groups[1].Value;
        // With the number emptied the line is refused with a message, and the sale goes on once it is typed again.
        await app.Do("type EvrakSiraEntry ");
        await app.Do("type StokAramaBar " + Kasar);
        Assert.Contains("Evrak sıra, fiyat ve KDV sayı olmalıdır", await app.Do("tap Satır Ekle"));
        await app.Do("answer Tamam");
        await app.Do("type EvrakSiraEntry " + no);
        await app.Do("type StokAramaBar " + Kasar);
        await app.Do("tap Satır Ekle");
        // The first quick sale, read after its line was added.
        var ilk = SonEvrak("PA");
        await app.Do("tap Yeni");
        // The second sale takes the next number, so Geri and İleri have two documents to move
        // between.
        await app.Do("type EvrakSiraEntry " + (ilk.EvrakSira + 1));
        await app.Do("type StokAramaBar " + Makarna);
        await app.Do("type MiktarEntry 3");
        await app.Do("tap Satır Ekle");
        // Geri loads the first sale with its Kaşar line; İleri loads the second, which has only
        // Burgu Makarna.
        screen = await app.Do("tap Geri");
        Assert.Contains($"EvrakSiraEntry: \"{ilk.EvrakSira}\"", screen);
        Assert.Contains("Kaşar Peyniri", screen);
        screen = await app.Do("tap İleri");
        Assert.Contains("Burgu Makarna", screen);
        Assert.DoesNotContain("Kaşar Peyniri", screen);
    }

    [Fact]
    public async Task PrintingWritesToThePairedPrinterMarksItPrintedAndLocksIt()
    {
        var yazici = Path.Combine(app.DataDir, "fatura-yazici.txt");
        Environment.SetEnvironmentVariable("HOST_PRINTERS", "FaturaYazici=" + yazici);
        await FaturaAc("Satış Faturası");
        // Uses a series of its own, so the report list below shows this invoice under F-YAZ.
        await app.Do("type EvrakSeriEntry F-YAZ");
        await SatirEkle(Kasar, 2);
        // The Kola box barcode adds a box (12 pieces at the piece price); the line shows its totals, the campaigns their codes.
        await SatirEkle("8691234000816", 1);
        var satirlar = await app.Do("show");
        // One box is 12 pieces at 35 = 420. Less 5 % discount (21) that is 399, plus 20 % VAT of
        // 79,80, for a total of 478,80.
        Assert.Contains("3001 | Kola 1 L | 12,00 | ADET | 35,00 | 20 | 5,00 | 0,00 | 0,00 | 0,00 | Belirtilmedi | 399,00 | 79,80 | 478,80", satirlar);
        Assert.Contains("[1] KMP-KOLA12", satirlar);
        await Kaydet();
        await app.Do("tap Yazdır");
        await app.Do("pick PrinterPicker FaturaYazici");
        await app.Do("pick TemplatePicker 40 Kolon");
        Assert.Contains("Yazdırma işlemi tamamlandı", await app.Do("tap Yazdır"));
        await app.Do("answer Tamam");
        var m = SonEvrak("M001");
        var fis = File.ReadAllText(yazici);
        // The slip file holds exactly what the template printed.
        Assert.Contains("SATIS FATURA NORMAL", fis);
        Assert.Contains($"Evrak Sira    : {m.EvrakSira}", fis);
        Assert.Contains("Kasar Peyniri", fis);
        Assert.Equal(1, m.YazdirmaSayisi);
        // The slip's balance counts this invoice once, printed here and again from Raporlar → Satış.
        void BakiyeDogru(string fis)
        {
            // The balance before this invoice is the current balance less its total, so the
            // invoice is counted exactly once.
            Assert.Contains($"Onceki Bakiye : {(Bakiye("M001") - Toplam(m)).ToString("N2", Store.Tr)}", fis);
            Assert.Contains($"Bakiye        : {Bakiye("M001").ToString("N2", Store.Tr)}", fis);
        }
        BakiyeDogru(fis);

        await app.Do("back");
        await app.Do("tap Evrak Sil");
        // A printed invoice cannot be deleted, so it stays in the store.
        Assert.Contains("Yazdırılmış Evrak Silinemez", await app.Do("answer Evet"));
        await app.Do("answer Tamam");
        Assert.Contains(m, Oku(v => v.Evraklar.ToList()));

        // Deleted so that the second print writes a fresh file, which is then checked on its own.
        File.Delete(yazici);
        await app.Login("ahmet", "1234");
        await app.Do("tap Menü");
        await app.Do("answer Raporlar");
        await app.Do("pick RaporTipiPicker Satış");
        await app.Do("tap Raporla");
        // Taps the report row of the F-YAZ invoice and confirms opening it.
        await app.Do("tap F-YAZ");
        await app.Do("answer Evet");
        await app.Do("tap Toplamlar");
        await app.Do("tap Yazdır");
        await app.Do("pick PrinterPicker FaturaYazici");
        await app.Do("pick TemplatePicker 40 Kolon");
        Assert.Contains("Yazdırma işlemi tamamlandı", await app.Do("tap Yazdır"));
        await app.Do("answer Tamam");
        BakiyeDogru(File.ReadAllText(yazici));
    }

    [Fact]
    public async Task TahsilatAlOpensThePaymentPageForThisCustomer()
    {
        await FaturaAc("Satış Faturası");
        await SatirEkle(Kasar, 1);
        await Kaydet();
        var tap = await app.Do("tap Tahsilat Al");
        // Answers one alert for each "alert:" in the reply; three pieces after the split mean two
        // alerts.
        for (var i = tap.Split("alert:").Length; i > 1; i--) await app.Do("answer Tamam"); // the payment page's own load messages, if any
        var screen = await app.Do("show");
        Assert.Contains("(TahsilatMasrafPage)", screen);
        Assert.Contains("M001", screen);
        Assert.Contains("Yıldız Market", screen);
        // The balance it shows already holds this invoice.
        Assert.Contains($"Bakiye: {Bakiye("M001").ToString("N2", System.Globalization.CultureInfo.GetCultureInfo("tr-TR"))} TL", screen);
        // The payment page opens with this login's own payment series.
        Assert.Contains("EvrakSeriEntry: \"TAH-ahmet\"", screen);
    }

    // The direction rule: stock and balance follow sale/purchase × normal/return,
    // never GirisCikisTipi, which the app does not flip for returns.
    [Fact]
    public async Task StockAndBalanceFollowSaleOrPurchaseAndNormalOrReturn()
    {
        // Posts straight to the server, so the app's own GirisCikisTipi handling plays no part.
        using var http = new HttpClient { BaseAddress = new Uri(app.Url) };
        // Numbers run from 901 to 904, giving a new document in series YON for each round.
        var sira = 900;
        foreach (var (tipi, giris, iade, stokYonu) in new[] { ("SATIS", "CIKIS", "NORMAL", -1), ("SATIS", "CIKIS", "IADE", 1), ("ALIS", "GIRIS", "NORMAL", 1), ("ALIS", "GIRIS", "IADE", -1) })
        {
            // Depot 2 stock, the balance and depot 1 stock, all read before each post.
            var (stok, bakiye, merkez) = (Stok("3001", "2"), Bakiye("M002"), Stok("3001", "1"));
            var r = await http.PostAsJsonAsync("api/Fatura/EvrakKaydet", new
            {
                KullaniciAdi = "zeynep", LisansNumarasi = "", SirketAdi = "ANADOLU", EvrakSeri = "YON", EvrakSira = ++sira, AlisSatisTipi = tipi, GirisCikisTipi = giris,
                EvrakTipi = "FATURA", NormalIade = iade, EvrakTarihi = DateTime.Today, MusteriKodu = "M002", StokKodu = "3001", BirimKodu = "ADET", Miktar = 3, Fiyat = 10,
                SatirKdvOrani = 20, DepoKodu = 2, KosulKodu = ""
            });
            // On failure, the server's reply body becomes the assertion message.
            Assert.True(r.IsSuccessStatusCode, await r.Content.ReadAsStringAsync());
            // The 3 pieces move into or out of depot 2 only; depot 1 stays as it was.
            Assert.Equal(stok + stokYonu * 3, Stok("3001", "2"));
            Assert.Equal(merkez, Stok("3001", "1"));
            // 3 × 10 = 30, plus 20 % VAT, gives 36. The balance moves opposite to stock, so a
            // normal sale raises it by 36.
            Assert.Equal(bakiye - stokYonu * 36, Bakiye("M002"), 6);
        }
    }
}
