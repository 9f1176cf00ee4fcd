/*
 * Drives the phone app as ahmet of company ANADOLU into customer M001's delivery-note pages, then
 * checks each outcome both on the rendered screen and in the server's in-memory company data.
 * Every test starts again through login with Ac. It adds lines by stock search, barcode scan or
 * the category browser, and saves from the totals tab. The asserts then read the note, its lines,
 * the van depot's stock and, in some tests, the customer's balance straight from the store. All
 * tests share one AppFixture, so notes saved by one test stay on the server for the next, and
 * settings changed on the server are put back in finally blocks.
 */
using System.Text.Json;
using ApiServer;

namespace MideTra.Tests;

/// <summary>Delivery notes (IrsaliyePage) from customer M001's page, the first stop on ahmet's route.</summary>
[Collection("app")]
public class DeliveryNoteTests(AppFixture app)
{
    SirketVerisi V => app.Store.Of("ANADOLU");
    double Stok(string kod) => V.DepodakiMiktar(kod, "2", DateTime.MaxValue); // ahmet's van depot
    /// <summary>
    /// The newest delivery note is the one with the highest ID, so a test reads its own note only
    /// while nothing else saves a note after it; MaxBy gives null when there is none.
    /// </summary>
    EvrakMaster Son => V.Evraklar.Where(e => e.EvrakTipi == "IRSALIYE").MaxBy(e => e.ID);
    /// <summary>
    /// Reads the store on every call, so lines added or deleted after a note was captured still
    /// show up here.
    /// </summary>
    List<EvrakDetay> Satirlar(EvrakMaster m) => V.EvrakSatirlari.Where(l => l.MasterID == m.ID).ToList();

    /// <summary>From the start through login, the route and the customer's menu to one of its delivery-note buttons.</summary>
    async Task<string> Ac(string dugme)
    {
        // Login restarts the phone host through Restart, so every call starts again from the first
        // screen whatever page the previous test left open.
        await app.Login("ahmet", "1234");
        await app.Do("row _rotaView 1");
        await app.Do("tap Diğer İşlemler");
        await app.Do("tap " + dugme);
        return await app.Do("show");
    }

    /// <summary>A line picked on the stock search page.</summary>
    async Task Ekle(string ara, string miktar, string aciklama = null)
    {
        await app.Do("tap Satırlar");
        await app.Do("tap Stok Seç");
        await app.Do("type StokAramaBar " + ara);
        // The first row of the search result is taken, so the search text must put the wanted
        // product first; Evet then confirms the pick.
        await app.Do("row StokListView 1");
        await app.Do("answer Evet");
        await SatirEkle(miktar, aciklama);
    }

    async Task SatirEkle(string miktar, string aciklama = null)
    {
        await app.Do("type MiktarEntry " + miktar);
        if (aciklama != null) await app.Do("type AciklamaEntry " + aciklama);
        // The line is stored on the server here, before the note is saved, which is why some tests
        // read lines of notes that never went through Kaydet.
        Assert.Contains("Evrak satırı kaydedildi.", await app.Do("tap Satır Ekle"));
        await app.Do("answer Tamam");
    }

    async Task Kaydet()
    {
        // The save button sits on the Toplamlar tab, so the helper switches there first.
        await app.Do("tap Toplamlar");
        Assert.Contains("Evrak başarıyla kaydedildi.", await app.Do("tap Kaydet"));
        await app.Do("answer Tamam");
    }

    /// <summary>Runs the body with a login setting changed on the server (profile or user), then puts it back.</summary>
    async Task Ayarla(string profilAnahtari, bool deger, Func<Task> govde)
    {
        var profil = V.Profiller["PLASIYER"];
        var eski = profil[profilAnahtari];
        // The PLASIYER profile keeps JSON values, so the flag goes in as a JsonElement; the old
        // element is restored in finally even when the body fails, so the change never reaches the
        // next test.
        profil[profilAnahtari] = JsonSerializer.SerializeToElement(deger);
        try { await govde(); } finally { profil[profilAnahtari] = eski; }
    }

    [Fact]
    public async Task SalesNoteSavesLinesBySearchAndBarcodeReopensWithThemAndMovesStockNotBalance()
    {
        // Stock and balance are taken before the note so the checks below compare differences: 2
        // of 1002 and 3 of 3001 leave the van, while the balance stays as it was.
        double kasar = Stok("1002"), kola = Stok("3001"), bakiye = MusteriApi.Bakiye(V, "M001");
        var ekran = await Ac("Satış İrsaliyesi");
        Assert.Contains("Irsaliye / Evrak", ekran);
        Assert.Contains("Yıldız Market", ekran);
        Assert.Contains("entry EvrakSeriEntry: \"I-ahmet\"", ekran);

        await Ekle("kaşar", "2");
        await app.Do("tap ImageKameraAc");
        // The barcode goes through the camera view opened just before; the scanned product then
        // waits on the line form, where SatirEkle fills in the quantity.
        await app.Do("scan 8691234000809");
        Assert.Contains("Kola 1 L", await app.Do("show"));
        await SatirEkle("3");
        await Kaydet();

        var m = Son;
        Assert.Equal(("SATIS", "CIKIS", "NORMAL", "M001"), (m.Tipi, m.GirisCikisTipi, m.NormalIade, m.MusteriKodu));
        Assert.Equal(new[] { "1002:2", "3001:3" }, Satirlar(m).Select(l => $"{l.StokKodu}:{l.Miktar}"));
        Assert.Equal(Math.Round(V.Fiyat("3001", "ADET", "TL", "M001", true), 2), Satirlar(m)[1].Fiyat); // the scanned line's price comes from the server
        Assert.Equal((kasar - 2, kola - 3), (Stok("1002"), Stok("3001")));
        Assert.Equal(bakiye, MusteriApi.Bakiye(V, "M001"));

        // Leaving a saved note asks for confirmation; after Evet the page with the note buttons is
        // shown again, so the same button reopens the form.
        Assert.Contains("Evrak kaydedildi. Çıkmak", await app.Do("back"));
        await app.Do("answer Evet");
        await app.Do("tap Satış İrsaliyesi");
        // A reopened page proposes the next number, one above the saved note; typing the saved
        // number back loads that note, whose two lines are then listed.
        Assert.Contains($"EvrakSiraEntry: \"{m.EvrakSira + 1}\"", await app.Do("show"));
        await app.Do("type EvrakSiraEntry " + m.EvrakSira);
        await app.Do("tap Satırlar");
        ekran = await app.Do("show");
        Assert.Contains("list list: 2 rows", ekran);
        Assert.Contains("1002 | Kaşar Peyniri 400 g | 2 |", ekran);
        Assert.Contains("3001 | Kola 1 L | 3 |", ekran);
    }

    [Fact]
    public async Task SalesNoteTakesALineFromTheCategoryBrowser()
    {
        var k = V.KullaniciBul("ahmet");
        // With KATEGORI the Stok Seç button opens the category browser StokSecPage instead of the
        // search list; finally sets STOK back for the other tests.
        k.AndroidStokMenu = "KATEGORI";
        try
        {
            await Ac("Satış İrsaliyesi");
            await app.Do("tap Satırlar");
            Assert.Contains("StokSecPage", await app.Do("tap Stok Seç"));
            await app.Do("pick KategoriSpinner Gıda");
            await app.Do("pick AltKategori1Spinner Süt Ürünleri");
            await app.Do("pick AltKategori2Spinner Yoğurt ve Ayran");
            // The three category levels narrow the list to two products, and the search then
            // leaves the ayran first.
            Assert.Contains("list StokListView: 2 rows", await app.Do("show"));
            await app.Do("type StokAramaBar ayran");
            Assert.Contains("Ayran 200 ml", await app.Do("row StokListView 1"));
            await app.Do("answer Evet");
            await SatirEkle("4");
            // The note is never saved with Kaydet, yet the line added by SatirEkle already sits on
            // the server under the newest note.
            var satir = Assert.Single(Satirlar(Son));
            Assert.Equal(("1004", 4.0), (satir.StokKodu, satir.Miktar));
        }
        finally { k.AndroidStokMenu = "STOK"; }
    }

    [Fact]
    public async Task PurchaseAndReturnNotesMoveStockEachInItsDirection()
    {
        // Yon is the sign of the stock change in the van depot: a purchase adds 10 of 2003, a
        // purchase return removes 3 of 1002, and a sales return brings 1 of 1002 back.
        var notlar = new (string Dugme, string Ara, string Kod, int Miktar, string Aciklama, string Tipi, string NormalIade, int Yon)[]
        {
            ("Alış İrsaliyesi", "mercimek", "2003", 10, null, "ALIS", "NORMAL", 1),
            ("Alış İade İrsaliyesi", "kaşar", "1002", 3, "Tarihi geçmiş ürün", "ALIS", "IADE", -1),
            ("Satış İade İrsaliyesi", "kaşar", "1002", 1, "Bozuk ürün iadesi", "SATIS", "IADE", 1),
        };
        var bakiye = MusteriApi.Bakiye(V, "M001");
        foreach (var n in notlar)
        {
            var once = Stok(n.Kod);
            await Ac(n.Dugme);
            await Ekle(n.Ara, n.Miktar.ToString(), n.Aciklama);
            await Kaydet();
            Assert.Equal((n.Tipi, n.NormalIade), (Son.Tipi, Son.NormalIade));
            // For the purchase return, for example, the expected stock is once minus 3.
            Assert.Equal(once + n.Yon * n.Miktar, Stok(n.Kod));
        }
        // None of the three notes changes M001's balance.
        Assert.Equal(bakiye, MusteriApi.Bakiye(V, "M001"));
    }

    [Fact]
    public async Task CampaignIsListedAppliedAsAGiftLineAndRemoved() => await Ayarla("KampanyaMudahale", true, async () =>
    {
        await Ac("Satış İrsaliyesi");
        await Ekle("kola", "12");
        var ekran = await app.Do("show");
        Assert.Contains("list KampanyaCollectionView: 2 rows", ekran); // KMP-AYRAN24 is HORECA's, KMP-YAZ2024 has ended
        Assert.Contains("KMP-KOLA12 | BEDELSIZ | button: Uygula", ekran);
        Assert.Contains("KMP-MAKARNA", ekran);

        // Row 1 is KMP-KOLA12, the campaign that the 12 cola on this note qualify for.
        Assert.Contains("Uygulamak ister misiniz?", await app.Do("rowtap KampanyaCollectionView 1 Uygula"));
        await app.Do("answer Evet");
        Assert.Contains("Seçilen kampanya başarıyla uygulandı.", await app.Do("answer Tamam"));
        await app.Do("answer Tamam");
        var hediye = Assert.Single(Satirlar(Son), l => l.KosulKodu == "KMP-KOLA12");
        // The gift is one more 3001 at price 0, tagged with the campaign's code.
        Assert.Equal(("3001", 1.0, 0.0), (hediye.StokKodu, hediye.Miktar, hediye.Fiyat));
        var ekran2 = await app.Do("show");
        Assert.Contains("KMP-KOLA12 | BEDELSIZ | button: Kaldır", ekran2);
        Assert.Contains("Belirtilmedi | KMP-KOLA12 |", ekran2);

        // Saved, left, and reopened from the İrsaliye report: the lines show their totals and the campaign can be removed.
        await Kaydet();
        await app.Do("back");
        await app.Do("answer Evet");
        await app.Do("back");
        await app.Do("tap Menü");
        await app.Do("answer Raporlar");
        await app.Do("pick RaporTipiPicker İrsaliye");
        await app.Do("tap Raporla");
        // The report row is picked by the note's total.
        await app.Do("tap 478,80 TL");
        await app.Do("answer Evet");
        await app.Do("tap Satırlar");
        var ekran3 = await app.Do("show");
        // The figures fit 12 × 35 = 420, less 5% = 399,00, plus 20% = 79,80, giving 478,80, the
        // amount tapped in the report; the gift line at price 0 adds nothing to it.
        Assert.Contains("3001 | Kola 1 L | 12 | ADET | 35 | 20 | 5 | 0 | 0 | 0 | Belirtilmedi | 399,00 | 79,80 | 478,80 |", ekran3);
        Assert.Contains("KMP-KOLA12 | BEDELSIZ | button: Kaldır", ekran3);
        Assert.Contains("kaldırmak istiyor musunuz?", await app.Do("rowtap KampanyaCollectionView 1 Kaldır"));
        Assert.Contains("Seçilen kampanya başarıyla kaldırıldı.", await app.Do("answer Evet"));
        await app.Do("answer Tamam");
        // Removing the campaign deletes its gift line, leaving only the cola line.
        Assert.DoesNotContain(Satirlar(Son), l => l.KosulKodu != "");
        Assert.Contains("list list: 1 rows", await app.Do("show"));
    });

    // Eligibility: the note must hold the campaign's product, and only whole bundles (12 cola) earn the gift.
    [Fact]
    public async Task CampaignNeedsItsProductAndAWholeBundleOnTheNote()
    {
        await Ac("Satış İrsaliyesi");
        // With only cheese on the note the campaign is refused.
        await Ekle("kaşar", "1");
        await app.Do("rowtap KampanyaCollectionView 1 Uygula");
        Assert.Contains("Bu müşteri kampanya kriterlerine uygun değil.", await app.Do("answer Evet"));
        await app.Do("answer Tamam");

        // 11 cola is one short of the bundle; one more line of 1 below makes 12 across two lines,
        // which earns exactly one gift.
        await Ekle("kola", "11");
        await app.Do("rowtap KampanyaCollectionView 1 Uygula");
        Assert.Contains("yeterli miktarda alınmadığı için", await app.Do("answer Evet"));
        await app.Do("answer Tamam");
        Assert.DoesNotContain(Satirlar(Son), l => l.KosulKodu != "");

        await Ekle("kola", "1");
        await app.Do("rowtap KampanyaCollectionView 1 Uygula");
        await app.Do("answer Evet");
        await app.Do("answer Tamam");
        await app.Do("answer Tamam");
        Assert.Equal(1, Assert.Single(Satirlar(Son), l => l.KosulKodu == "KMP-KOLA12").Miktar);
    }

    [Fact]
    public async Task LineAndNoteDeleteNeedThePermissionAndPreviousNextNumbersLoadThatNote()
    {
        await Ayarla("IrsaliyeIptal", false, async () =>
        {
            await Ac("Satış İrsaliyesi");
            await Ekle("gazoz", "2");
            // With IrsaliyeIptal off the app refuses the delete, and the line stays on the server.
            Assert.Contains("Irsaliye İptal Yetkiniz bulunmamaktadır.", await app.Do("rowtap list 1 Sil"));
            await app.Do("answer Tamam");
            Assert.Single(Satirlar(Son));
        });

        await Ac("Satış İrsaliyesi");
        await Ekle("gazoz", "2");
        await Ekle("burgu", "5");
        var m = Son;
        // Row 1 is the first line added, so after the delete only 2001 remains.
        Assert.Contains("emin misiniz?", await app.Do("rowtap list 1 Sil"));
        Assert.Contains("Irsaliye başarıyla silindi.", await app.Do("answer Evet"));
        await app.Do("answer Tamam");
        Assert.Equal("2001", Assert.Single(Satirlar(m)).StokKodu);
        Assert.Contains("list list: 1 rows", await app.Do("show"));

        await app.Do("tap Toplamlar");
        // Deleting the whole note removes its master and every line from the store.
        await app.Do("tap Evrak Sil");
        await app.Do("answer Evet");
        Assert.DoesNotContain(m, V.Evraklar);
        Assert.Empty(Satirlar(m));

        // The number entry moves between notes: an unused next number shows none, the previous note its lines.
        await Ac("Satış İrsaliyesi");
        // The newest number in series I-ahmet; five above it is unused, so its lines tab shows
        // none, while the number itself loads that note's lines.
        var onceki = V.Evraklar.Where(e => e.EvrakTipi == "IRSALIYE" && e.EvrakSeri == "I-ahmet").MaxBy(e => e.EvrakSira);
        await app.Do("type EvrakSiraEntry " + (onceki.EvrakSira + 5));
        await app.Do("tap Satırlar");
        Assert.Contains("list list: 0 rows", await app.Do("show"));
        await app.Do("tap Evrak");
        await app.Do("type EvrakSiraEntry " + onceki.EvrakSira);
        await app.Do("tap Satırlar");
        Assert.Contains($"list list: {Satirlar(onceki).Count} rows", await app.Do("show"));
    }

    [Fact]
    public async Task PrintSendsTheCompanyHeaderToThePrinterMarksItPrintedAndLocksIt()
    {
        var dosya = Path.Combine(app.DataDir, "yazici-irsaliye.txt");
        // HOST_PRINTERS maps the printer name Yazici to a file, and the test reads the printed
        // text back from it.
        Environment.SetEnvironmentVariable("HOST_PRINTERS", "Yazici=" + dosya);
        await Ac("Satış İrsaliyesi");
        await Ekle("ayran", "6");
        await app.Do("tap Toplamlar");
        // An unsaved note cannot be printed, so Kaydet comes first.
        Assert.Contains("Kaydedilmeden evrak yazdırılamaz", await app.Do("tap Yazdır"));
        await app.Do("answer Tamam");
        await Kaydet();
        Assert.Contains("PrinterSelectionPageIrsaliye", await app.Do("tap Yazdır"));
        await app.Do("pick PrinterPicker Yazici");
        await app.Do("pick TemplatePicker 40 Kolon");
        Assert.Contains("Yazdırma işlemi tamamlandı.", await app.Do("tap Yazdır"));
        await app.Do("answer Tamam");

        var fis = File.ReadAllText(dosya);
        Assert.Contains("Anadolu Gida Dagitim San. ve Tic. A.S.", fis);
        Assert.Contains("VD:Umraniye VN: 0680012345", fis);
        Assert.Contains($"Evrak Sira    : {Son.EvrakSira}", fis);
        Assert.Contains("1004       Ayran 200 ml", fis);
        // The server balance leaves delivery notes out, as the first test checks, so the expected
        // printed balance adds this note's GenelToplam, formatted with two decimals in the
        // Store.Tr culture.
        Assert.Contains($"Bakiye        : {(MusteriApi.Bakiye(V, "M001") + (double)EvrakApi.MasterJson(V, Son)["GenelToplam"]).ToString("N2", Store.Tr)}", fis);   // after this note
        Assert.Equal(1, Son.YazdirmaSayisi);

        await app.Do("back");
        await app.Do("tap Evrak Sil");
        // Once printed, the note can be neither deleted nor have lines removed, and its one line
        // stays.
        Assert.Contains("Yazdırılmış Evrak Silinemez.", await app.Do("answer Evet"));
        await app.Do("answer Tamam");
        await app.Do("tap Satırlar");
        Assert.Contains("Yazdırılmış Evraktan satir silinemez.", await app.Do("rowtap list 1 Sil"));
        await app.Do("answer Tamam");
        Assert.Single(Satirlar(Son));
    }

    [Fact]
    public async Task TahsilatAlOpensThePaymentPageForThisCustomer()
    {
        await Ac("Satış İrsaliyesi");
        await app.Do("tap Toplamlar");
        await app.Do("tap Tahsilat Al");
        // Three dialogs are dismissed before the payment page appears; it opens with this note's
        // customer filled in.
        for (var i = 0; i < 3; i++) await app.Do("answer Tamam");
        var ekran = await app.Do("show");
        Assert.Contains("Tahsilat / Masraf (TahsilatMasrafPage)", ekran);
        Assert.Contains("M001", ekran);
        Assert.Contains("Yıldız Market", ekran);
    }
}
