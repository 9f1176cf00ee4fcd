/*
 * Drives the phone app through stock counts and through order shipment or goods receipt, then
 * checks the in-process server's store for what each step saved. Each test starts from login
 * through the shared AppFixture and opens its page from the home menu with Menu. Shipment tests
 * use Ship to list the open orders and choose the document, then Line to add order lines by
 * barcode. Order builds orders straight into the store, and Teslim reads back how much of an order
 * line has been delivered. Every read or write of the store holds app.Store.Lock, since the server
 * serves the phone's requests from the same store.
 */
using System.Globalization;
using ApiServer;

namespace MideTra.Tests;

// Stock counts and order shipment / goods receipt, each from the start: login, the home menu, then the page.
[Collection("app")]
public class CountShipmentTests(AppFixture app)
{
    /// <summary>
    /// Formats numbers the way the app shows them, for example 1234.5 with "N2" becomes "1.234,50",
    /// so expected screen text can be built from store values.
    /// </summary>
    static readonly CultureInfo Tr = CultureInfo.GetCultureInfo("tr-TR");
    /// <summary>
    /// The ANADOLU company data, looked up again on each use; callers hold app.Store.Lock while
    /// they use it.
    /// </summary>
    SirketVerisi V => app.Store.Of("ANADOLU");

    /// <summary>
    /// Logs in, opens the home menu, answers its choice list with the given entry, and returns the
    /// screen of the page that entry opened.
    /// </summary>
    async Task<string> Menu(string user, string password, string entry)
    {
        await app.Login(user, password);
        await app.Do("tap Menü");
        await app.Do("answer " + entry);
        return await app.Do("show");
    }

    // An approved order put straight into the store (set-up only): one line per (stock, quantity, price).
    long Order(string seri, string tipi, string musteri, params (string Stok, double Miktar, double Fiyat)[] lines)
    {
        // Held while the order is built, so the server never sees a master without its lines.
        lock (app.Store.Lock)
        {
            // EvrakSira is always 1, so the order is found in the list by its series.
            // GirisCikisTipi is "CIKIS" only for "SATIS"; any other type gets "GIRIS". The order
            // sits in depot 2.
            var m = new EvrakMaster
            {
                ID = app.Store.YeniId(), EvrakSeri = seri, EvrakSira = 1, EvrakTipi = "SIPARIS", Tipi = tipi, GirisCikisTipi = tipi == "SATIS" ? "CIKIS" : "GIRIS",
                MusteriKodu = musteri, PlasiyerKodu = "ahmet", KayitEden = "ahmet", Tarih = DateTime.Today, TeslimTarihi = DateTime.Today, OdemeTarihi = DateTime.Today,
                DepoKodu = "2", OdemeTipi = "ACIK", KayitZamani = DateTime.Now,
            };
            V.Evraklar.Add(m);
            // Each line gets its own id from YeniId and points to the master through MasterID;
            // TeslimMiktar keeps its default, so the order starts with nothing delivered.
            foreach (var (stok, miktar, fiyat) in lines)
                V.EvrakSatirlari.Add(new EvrakDetay { ID = app.Store.YeniId(), MasterID = m.ID, StokKodu = stok, BirimKodu = "ADET", Miktar = miktar, Fiyat = fiyat, KdvOrani = 20, DepoKodu = "2" });
            return m.ID;
        }
    }

    double Teslim(long siparis, string stok)
    {
        // Single throws when the order has no line, or more than one line, for that stock, so each
        // order built here carries a stock at most once.
        lock (app.Store.Lock) return V.EvrakSatirlari.Single(l => l.MasterID == siparis && l.StokKodu == stok).TeslimMiktar;
    }

    // From the home menu to the shipment page of one order: list the open orders, tap the order, choose the document.
    async Task<string> Ship(string user, string password, string tip, string seri, string belge)
    {
        // tip picks the report ("Sevk" for sales, "Kabul" for purchases); the order's series must
        // appear as a link before it can be tapped.
        await Menu(user, password, "Sipariş Sevk / Mal Kabul");
        await app.Do("pick RaporTipiPicker " + tip);
        await app.Do("tap Açık Siparişleri Listele");
        var list = await app.Do("show");
        Assert.Contains("link: " + seri, list);
        // Tapping the series asks whether to ship the order; "Evet" then asks for the document
        // kind, which belge answers with "Fatura" or "İrsaliye".
        Assert.Contains("Seçili Siparişi Sevk Etmek", await app.Do("tap " + seri));
        Assert.Contains("Fatura mı İrsaliye mi", await app.Do("answer Evet"));
        await app.Do("answer " + belge);
        await app.Do("tap Satırlar");
        // Returns the open-order list as it looked before the order was chosen, not the lines
        // page.
        return list;
    }

    // One line by barcode: the page offers what is left of the order line; the quantity typed is shipped.
    async Task<string> Line(string barkod, string miktar)
    {
        // The barcode raises an alert with the quantity still open on the order line; once it is
        // answered, the typed quantity is added and the save or refusal alert is returned.
        Assert.Contains("sevk edilebilir miktar", await app.Do("type StokAramaBar " + barkod));
        await app.Do("answer Tamam");
        await app.Do("type MiktarEntry " + miktar);
        var saved = await app.Do("tap Satır Ekle");
        await app.Do("answer Tamam");
        return saved;
    }

    [Fact]
    public async Task CountSheetTakesLinesByBarcodeAndSearchThenLinesAndSheetsAreDeleted()
    {
        string sonraki;
        // Next sheet number for series DS-ahmet is the highest FISNO plus one, or 1 when there is
        // none; with sheets 3 and 5 it is 6. Each FISNO must parse as a number.
        lock (app.Store.Lock) sonraki = (V.Sayimlar.Where(s => s.EVRAKSERI == "DS-ahmet").Select(s => long.Parse(s.FISNO)).DefaultIfEmpty(0).Max() + 1).ToString();
        var screen = await Menu("ahmet", "1234", "Sayım");
        Assert.Contains("entry EvrakSeriEntry: \"DS-ahmet\"", screen);
        Assert.Contains($"entry EvrakSiraEntry: \"{sonraki}\"", screen);
        Assert.Contains("picker DepoPicker: Araç 34 ABC 123 (Ahmet)", screen);

        // By the box barcode, counted in boxes of 12 at the stock's price: the server gets main units.
        await app.Do("tap Satırlar");
        // With the box barcode the price shows per piece and the unit is Koli, so 2 boxes reach
        // the server as 24 ADET, as the list below checks.
        await app.Do("type StokAramaBar 8691234000212");
        screen = await app.Do("show");
        Assert.Contains("entry FiyatLabel: \"165,00\"", screen);
        Assert.Contains("picker BirimKoduPicker: Koli {", screen);
        await app.Do("type MiktarEntry 2");
        Assert.Contains("Sayım satırı kaydedildi", await app.Do("tap Satır Ekle"));
        await app.Do("answer Tamam");

        // By search: the list shows the stock on hand in the van depot.
        string eldeki;
        // Read before the search, so the list row can be matched against the depot 2 quantity in
        // Turkish format.
        lock (app.Store.Lock) eldeki = V.DepodakiMiktar("1004", "2", DateTime.Now).ToString("N2", Tr);
        await app.Do("tap Stok Seç");
        await app.Do("type StokAramaBar ayran");
        Assert.Contains($"Ayran 200 ml | KDV %1 | Depo: {eldeki}", await app.Do("show"));
        // The first search row is chosen, and "Evet" confirms it as the line's stock.
        await app.Do("row StokListView 1");
        await app.Do("answer Evet");
        await app.Do("type MiktarEntry 7");
        await app.Do("tap Satır Ekle");
        screen = await app.Do("answer Tamam") + await app.Do("show");
        Assert.Contains("list list: 2 rows", screen);
        Assert.Contains("1002 | Kaşar Peyniri 400 g | 24 | ADET", screen);
        Assert.Contains("1004 | Ayran 200 ml | 7 | ADET", screen);
        // The box line reopens in Adet, the unit it was stored in.
        await app.Do("rowtap list 1 Detay");
        Assert.Contains("picker BirimKoduPicker: Adet {", await app.Do("show"));   // the line's unit

        // Next sheet is empty; back to the previous one brings the two lines again.
        await app.Do("tap Sayım");
        // A new number past the last sheet has no lines; Onceki Fiş then returns to the sheet just
        // filled.
        await app.Do("tap Sonraki Fİş");
        await app.Do("tap Satırlar");
        Assert.Contains("list list: 0 rows", await app.Do("show"));
        await app.Do("tap Sayım");
        await app.Do("tap Onceki Fiş");
        await app.Do("tap Satırlar");
        Assert.Contains("list list: 2 rows", await app.Do("show"));

        // The salesperson may not delete a line; the manager opens that sheet by its series, deletes one line, then the sheet whole.
        Assert.Contains("Sayim İptal Yetkiniz bulunmamaktadır", await app.Do("rowtap list 1 Sil"));
        await app.Do("answer Tamam");
        // A second login types the series and steps back with Onceki Fiş; the number shown must be
        // the sheet made above.
        await Menu("zeynep", "5678", "Sayım");
        await app.Do("type EvrakSeriEntry DS-ahmet");
        await app.Do("tap Onceki Fiş");
        Assert.Contains($"entry EvrakSiraEntry: \"{sonraki}\"", await app.Do("show"));
        await app.Do("tap Satırlar");
        // Row 1 is the 1002 line; after it is deleted, only 1004 may remain on that sheet.
        Assert.Contains("silmek istediğinize emin misiniz", await app.Do("rowtap list 1 Sil"));
        Assert.Contains("Sayim başarıyla silindi", await app.Do("answer Evet"));
        await app.Do("answer Tamam");
        lock (app.Store.Lock)
            Assert.Equal(new[] { "1004" }, V.Sayimlar.Where(s => s.EVRAKSERI == "DS-ahmet" && s.FISNO == sonraki).Select(s => s.STOKKODU));
        // Evrak Sil on the İşlem tab removes the whole sheet together with its remaining line.
        await app.Do("tap İşlem");
        await app.Do("tap Evrak Sil");
        Assert.Contains("Sayim başarıyla silindi", await app.Do("answer Evet"));
        await app.Do("answer Tamam");
        lock (app.Store.Lock) Assert.DoesNotContain(V.Sayimlar, s => s.EVRAKSERI == "DS-ahmet" && s.FISNO == sonraki);
        // Every alert raised along the way must have been answered.
        Assert.Equal(0, app.Phone.PendingDialogs);
    }

    [Fact]
    public async Task OpenSalesOrderShipsIntoADeliveryNoteAndLeavesTheOpenList()
    {
        // A sales order of 12 × 3101 at 8 and 6 × 3002 at 5, both still open in full.
        var siparis = Order("SVK-IRS", "SATIS", "M002", ("3101", 12, 8), ("3002", 6, 5));
        await Ship("ahmet", "1234", "Sevk", "SVK-IRS", "İrsaliye");
        // With the number emptied the line is refused with a message; typed again, the shipment goes on.
        await app.Do("tap Evrak");
        // Keeps the document number so it can be typed back after the empty-number check.
        var no = System.Text.RegularExpressions.Regex.Match(await app.Do("show"), "EvrakSiraEntry: \"(\\d+)\"").Groups[1].Value;
        await app.Do("type EvrakSiraEntry ");
        await app.Do("tap Satırlar");
        // Line answers the refusal alert as well, so the page is free for the next step.
        Assert.Contains("Evrak sıra numarası geçersiz", await Line("8691234000908", "6"));
        await app.Do("tap Evrak");
        await app.Do("type EvrakSiraEntry " + no);
        // The order tab shows each line as ordered quantity, delivered quantity (0 so far), unit
        // and price.
        await app.Do("tap Sipariş Evrağı");
        var lines = await app.Do("show");
        Assert.Contains("3101 | Doğal Kaynak Suyu 0,5 L | 12,00 | 0,00 | ADET | 8,00", lines);
        Assert.Contains("3002 | Gazoz 250 ml | 6,00 | 0,00 | ADET | 5,00", lines);

        await app.Do("tap Satırlar");
        // The pack barcode with the Paket unit and quantity 2 ships 12 pieces, the whole 3101
        // line.
        await app.Do("type StokAramaBar 8691234001219");        // a pack of 6
        await app.Do("answer Tamam");
        await app.Do("pick BirimKoduPicker Paket");
        await app.Do("type MiktarEntry 2");
        await app.Do("tap Satır Ekle");
        await app.Do("answer Tamam");
        await Line("8691234000908", "6");
        await app.Do("tap Toplamlar");
        Assert.Contains("Evrak başarıyla kaydedildi", await app.Do("tap Kaydet"));
        await app.Do("answer Tamam");

        lock (app.Store.Lock)
        {
            // Finds the delivery note through its lines whose SiparisDetayID points at lines of
            // this order; Single demands exactly one such note.
            var irsaliye = V.Evraklar.Single(e => e.EvrakTipi == "IRSALIYE" && V.EvrakSatirlari.Any(l => l.MasterID == e.ID && V.EvrakSatirlari.Any(o => o.ID == l.SiparisDetayID && o.MasterID == siparis)));
            Assert.Equal(("SATIS", "M002", "2"), (irsaliye.Tipi, irsaliye.MusteriKodu, irsaliye.DepoKodu));
            Assert.Equal(new[] { ("3002", 6.0), ("3101", 12.0) }, V.EvrakSatirlari.Where(l => l.MasterID == irsaliye.ID).OrderBy(l => l.StokKodu).Select(l => (l.StokKodu, l.Miktar)));
        }
        // Both order lines are now delivered in full, 12 and 6.
        Assert.Equal((12.0, 6.0), (Teslim(siparis, "3101"), Teslim(siparis, "3002")));

        // Leaves the shipment page and confirms the exit, back to the open-order list.
        await app.Do("back");
        await app.Do("answer Evet");
        // An empty answer only raises a note (the table keeps its last rows); otherwise the table is drawn again.
        if ((await app.Do("tap Açık Siparişleri Listele")).Contains("tarih aralığında teklif bulunamadı")) await app.Do("answer Tamam");
        else Assert.DoesNotContain("link: SVK-IRS", await app.Do("show"));
        Assert.Equal(0, app.Phone.PendingDialogs);
    }

    [Fact]
    public async Task ShippedInvoiceIsPrintedAndPaidFromItsPage()
    {
        // One line of 3 × 1003 at 60, so 180 before VAT.
        var siparis = Order("SVK-FAT", "SATIS", "M003", ("1003", 3, 60));
        double ilk;
        lock (app.Store.Lock) ilk = MusteriApi.Bakiye(V, "M003");
        var yazici = Path.Combine(app.DataDir, "sevk-yazici.txt");
        // Pairs the printer name SevkYazici with a file, so the printed slip can be read back
        // below.
        Environment.SetEnvironmentVariable("HOST_PRINTERS", "SevkYazici=" + yazici);
        await Ship("ahmet", "1234", "Sevk", "SVK-FAT", "Fatura");
        await Line("8691234000304", "3");
        await app.Do("tap Toplamlar");
        await app.Do("tap Kaydet");
        await app.Do("answer Tamam");
        // The first Yazdır opens printer selection; the second, after the picks, prints.
        Assert.Contains("(PrinterSelectionPageFatura)", await app.Do("tap Yazdır"));
        await app.Do("pick PrinterPicker SevkYazici");
        await app.Do("pick TemplatePicker 40 Kolon");
        Assert.Contains("Yazdırma işlemi tamamlandı", await app.Do("tap Yazdır"));
        await app.Do("answer Tamam");

        EvrakMaster fatura;
        lock (app.Store.Lock) fatura = V.Evraklar.Single(e => e.EvrakTipi == "FATURA" && V.EvrakSatirlari.Any(l => l.MasterID == e.ID && V.EvrakSatirlari.Any(o => o.ID == l.SiparisDetayID && o.MasterID == siparis)));
        Assert.Equal(1, fatura.YazdirmaSayisi);
        var fis = File.ReadAllText(yazici);
        Assert.Contains("Musteri Kodu  : M003", fis);
        Assert.Contains($"Evrak Sira    : {fatura.EvrakSira}", fis);
        Assert.Contains("1003       Suzme Yogurt 1 Kg", fis);
        Assert.Contains("180,00 TL", fis);

        // The payment page opens on the invoice's customer, whose balance carries the invoice; a cash payment of its total.
        double once;
        lock (app.Store.Lock) once = MusteriApi.Bakiye(V, "M003");
        // 3 × 60 = 180, plus 20 % VAT of 36, puts 216 on the customer's balance.
        Assert.Equal(ilk + 216, once, 2);                        // 3 x 60 + 20 % VAT
        await app.Do("back");
        var screen = await app.Do("tap Tahsilat Al") + await app.Do("show");
        Assert.Contains("(TahsilatMasrafPage)", screen);
        Assert.Contains("Boğaziçi Restoran", screen);
        Assert.Contains($"Bakiye: {once.ToString("N2", Tr)} TL", screen);
        await app.Do("pick OdemeTipiPicker NAKIT");
        await app.Do("pick DovizTipiPicker TL");
        await app.Do("pick KasaPicker NK-AHMET - Ahmet Yılmaz Araç Kasası");
        await app.Do("type TutarEntry 216");
        await app.Do("tap Kaydet");
        // A cash payment of 216 lowers the shown balance by the same amount.
        Assert.Contains($"Bakiye: {(once - 216).ToString("N2", Tr)} TL", await app.Do("show"));
        lock (app.Store.Lock) Assert.Contains(V.Tahsilatlar, t => t.MUSTERIKODU == "M003" && t.EVRAKTIPI == "TAHSILAT" && t.ALACAK == 216 && t.ACIKLAMA == "NAKIT");
        Assert.Equal(0, app.Phone.PendingDialogs);
    }

    [Fact]
    public async Task GoodsReceiptRaisesTheDeliveredQuantityPartlyThenFullyAndRefusesMore()
    {
        // A purchase order, so GirisCikisTipi becomes GIRIS; 10 × 4001 at 150.
        var siparis = Order("KBL-IRS", "ALIS", "M004", ("4001", 10, 150));
        double merkez;
        // Moves the order to depot 1 and notes that depot's stock, so the test can show the
        // receipt goes into the order's depot.
        lock (app.Store.Lock) { V.Evraklar.Single(e => e.ID == siparis).DepoKodu = "1"; merkez = V.DepodakiMiktar("4001", "1", DateTime.Now); }   // not ahmet's van (2)
        await Ship("ahmet", "1234", "Kabul", "KBL-IRS", "İrsaliye");

        await app.Do("type StokAramaBar 8691234001417");        // a box of 4
        await app.Do("answer Tamam");
        await app.Do("pick BirimKoduPicker Koli");
        await app.Do("type MiktarEntry 1");
        await app.Do("tap Satır Ekle");
        await app.Do("answer Tamam");
        // One box of 4 delivers 4 of the 10 ordered.
        Assert.Equal(4, Teslim(siparis, "4001"));
        lock (app.Store.Lock) Assert.Equal(merkez + 4, V.DepodakiMiktar("4001", "1", DateTime.Now));   // into the order's depot
        await app.Do("tap Sipariş Evrağı");
        Assert.Contains("4001 | Toz Deterjan 4 Kg | 10,00 | 4,00 | ADET", await app.Do("show"));

        // Still open for the rest; more than the rest is refused, the rest is taken.
        await app.Do("tap Satırlar");
        // 10 ordered less 4 received leaves 6 open.
        Assert.Contains("sevk edilebilir miktar 6 kadardır", await app.Do("type StokAramaBar 8691234001400"));
        await app.Do("answer Tamam");
        Assert.Contains("sipariş miktarı aşılıyor", await app.Do("type MiktarEntry 7"));
        await app.Do("answer Tamam");
        // The refused 7 is not saved, so the delivered quantity stays 4.
        await app.Do("tap Satır Ekle");
        await app.Do("answer Tamam");
        Assert.Equal(4, Teslim(siparis, "4001"));
        await app.Do("type MiktarEntry 6");
        await app.Do("tap Satır Ekle");
        await app.Do("answer Tamam");
        Assert.Equal(10, Teslim(siparis, "4001"));
        // With all 10 delivered, the barcode finds nothing left to receive.
        Assert.Contains("için sevk edilebilir miktar bulunmamaktadır", await app.Do("type StokAramaBar 8691234001400"));
        // Answers up to five alerts and stops as soon as none is pending.
        for (var i = 0; i < 5 && app.Phone.PendingDialogs > 0; i++) await app.Do("answer Tamam");   // the code and the quantity both warn
        Assert.Equal(0, app.Phone.PendingDialogs);
    }
}
