/*
 * Drives sales and purchase orders on the phone app from login through the route, the customer
 * page and "Diğer İşlemler", then checks the lines, totals and flags the server stored. Ac opens a
 * new order and returns its number, and Ekle adds a line from the search page. Siparis, Satirlar,
 * Genel and Eldeki read the store under its lock. Several tests change shared data (a login, a
 * customer or the PLASIYER profile) and restore it in a finally block, because every class in the
 * "app" collection uses the same store. One test pushes an order page straight onto the phone's
 * navigation to reopen a saved order.
 */
using System.Globalization;
using System.Net.Http.Json;
using System.Text.RegularExpressions;
using ApiServer;
using MideTra.Models;
using MideTra.Pages;

namespace MideTra.Tests;

// Orders from the program's start: login → route → customer → "Diğer İşlemler" → "Satış Siparişi"/"Alış Siparişi".
[Collection("app")]
public class OrderTests(AppFixture app)
{
    /// <summary>
    /// Matches numbers as the app shows them; 35 with "N2" becomes "35,00".
    /// </summary>
    static readonly CultureInfo Tr = CultureInfo.GetCultureInfo("tr-TR");
    /// <summary>
    /// Runs f on the ANADOLU data while holding the store lock.
    /// </summary>
    T Oku<T>(Func<SirketVerisi, T> f) { lock (app.Store.Lock) return f(app.Store.Of("ANADOLU")); }

    // Opens a new order for the customer in route row n (after an optional search); returns the order's number.
    async Task<string> Ac(string user, string pw, int row, string ara = null, string menu = "Satış Siparişi")
    {
        // When ara is given, the route list is narrowed first, so row counts within the filtered
        // list.
        await app.Login(user, pw);
        if (ara != null) await app.Do("type _araEntry " + ara);
        await app.Do($"row _rotaView {row}");
        await app.Do("tap Diğer İşlemler");
        // The number is read from the page as it opens; the lines tab is tapped only afterwards.
        var screen = await app.Do("tap " + menu) + await app.Do("show");
        await app.Do("tap Satirlar");
        // An empty string when the page shows no number.
        return Regex.Match(screen, "entry EvrakSiraEntry: \"(\\d+)\"").Groups[1].Value;
    }

    // Picks a stock on the page the login's stock menu opens (search page) and asks for a line; returns the reply.
    async Task<string> Ekle(string ara, string miktar)
    {
        // Confirms the first search row with "Evet" and returns the Satır Ekle alert without
        // answering it, so the caller must answer it.
        await app.Do("tap Stok Seç");
        await app.Do("type StokAramaBar " + ara);
        await app.Do("row StokListView 1");
        await app.Do("answer Evet");
        await app.Do("type MiktarEntry " + miktar);
        return await app.Do("tap Satır Ekle");
    }

    /// <summary>
    /// Compares the number as text; null when no order has that series and number.
    /// </summary>
    EvrakMaster Siparis(string seri, string sira) => Oku(v => v.Evraklar.FirstOrDefault(e => e.EvrakTipi == "SIPARIS" && e.EvrakSeri == seri && e.EvrakSira.ToString() == sira));
    /// <summary>
    /// The order's lines in SiraNo order; when the order is absent the MasterID test matches
    /// nothing and the list is empty.
    /// </summary>
    List<EvrakDetay> Satirlar(string seri, string sira) => Oku(v => v.EvrakSatirlari.Where(l => l.MasterID == Siparis(seri, sira)?.ID).OrderBy(l => l.SiraNo).ToList());
    /// <summary>
    /// The grand total taken from the server's JSON for the order.
    /// </summary>
    double Genel(string seri, string sira) => Oku(v => (double)EvrakApi.MasterJson(v, Siparis(seri, sira))["GenelToplam"]);
    /// <summary>
    /// Stock on hand in depot 1, the figure these order pages show and check against.
    /// </summary>
    double Eldeki(string stok) => Oku(v => v.DepodakiMiktar(stok, "1", DateTime.Now));

    [Fact]
    public async Task SalesOrderTakesLinesBySearchBarcodeCameraAndQuickAddAndReopensByNumber()
    {
        // The highest S-ahmet number, or 0 when there is none; the new order must take the next
        // one.
        var onceki = Oku(v => v.Evraklar.Where(e => e.EvrakSeri == "S-ahmet").Select(e => e.EvrakSira).DefaultIfEmpty(0).Max());
        var sira = await Ac("ahmet", "1234", 1);
        Assert.Equal((onceki + 1).ToString(), sira);

        // With the number emptied the line is refused with a message, and the page goes on once it is typed again.
        await app.Do("tap Evrak");
        await app.Do("type EvrakSiraEntry ");
        await app.Do("tap Satirlar");
        // With the number empty the line is refused, and Ekle's alert is answered here.
        Assert.Contains("Evrak sıra, fiyat ve KDV sayı olmalıdır", await Ekle("kola", "1"));
        await app.Do("answer Tamam");
        await app.Do("tap Evrak");
        await app.Do("type EvrakSiraEntry " + sira);
        await app.Do("tap Satirlar");

        await app.Do("tap Stok Seç");
        // The search row shows depot 1 stock in Turkish format.
        Assert.Contains($"Depo: {Eldeki("3001").ToString("N2", Tr)}", await app.Do("type StokAramaBar kola"));
        await app.Do("row StokListView 1");
        await app.Do("answer Evet");
        await app.Do("type MiktarEntry 12");
        Assert.Contains("Evrak satırı kaydedildi", await app.Do("tap Satır Ekle"));
        await app.Do("answer Tamam");

        // The box barcode switches the unit to Koli and keeps the per-piece price of 35,00; 2
        // boxes become the 3001:24 line.
        var koli = await app.Do("type StokAramaBar 8691234000816");
        Assert.Contains("picker BirimKoduPicker: Koli", koli);
        Assert.Contains("entry FiyatLabel: \"35,00\"", koli);
        await app.Do("type MiktarEntry 2");
        await app.Do("tap Satır Ekle");
        await app.Do("answer Tamam");

        // The camera page takes the scanned barcode and returns to the order with that stock
        // chosen.
        Assert.Contains("(BarkodOkumaPage)", await app.Do("tap ImageKameraAc"));
        await app.Do("scan 8691234000205");
        Assert.Contains("Kaşar Peyniri", await app.Do("show"));
        await app.Do("tap Satır Ekle");
        await app.Do("answer Tamam");

        Assert.Contains("(StokSecMiktarliSiparisPage)", await app.Do("tap HIZLI EKLE"));
        await app.Do("type StokAramaBar makarna");
        // Row 2 gets quantity 3 before both rows are added; row 1 keeps its default, giving 2001:1
        // and 2002:3.
        await app.Do("rowtype StokListView 2 Miktar 3");
        for (var n = 1; n <= 2; n++)
        {
            Assert.Contains("Evrak satırı kaydedildi", await app.Do($"rowtap StokListView {n} EKLE"));
            await app.Do("answer Tamam");
        }
        await app.Do("back");
        await app.Do("tap Toplamlar");
        Assert.Contains("Evrak başarıyla kaydedildi", await app.Do("tap Kaydet"));
        await app.Do("answer Tamam");

        var satirlar = Satirlar("S-ahmet", sira);
        // Lines follow entry order: search, box, camera, then the two quick-add rows.
        Assert.Equal(["3001:12", "3001:24", "1002:1", "2001:1", "2002:3"], satirlar.Select(l => $"{l.StokKodu}:{l.Miktar}"));
        // The box line is priced per piece.
        Assert.Equal(35, satirlar[1].Fiyat);
        var genel = Genel("S-ahmet", sira).ToString("N2", Tr);
        Assert.Contains(genel, await app.Do("show"));

        // Back to the customer, a new order, and the saved one again by its number.
        await app.Do("back");
        await app.Do("answer Evet");
        // Opens a new order page from the customer; typing the saved number loads it with its 5
        // lines.
        await app.Do("tap Satış Siparişi");
        await app.Do("type EvrakSiraEntry " + sira);
        await app.Do("tap Satirlar");
        Assert.Contains("list list: 5 rows", await app.Do("show"));
        await app.Do("tap Toplamlar");
        Assert.Contains(genel, await app.Do("show"));
        // Leaving a reopened order only asks about leaving, and its lines stay.
        Assert.Contains("Evrak kaydedildi. Çıkmak", await app.Do("back"));  // a reopened order is a saved one
        await app.Do("answer Evet");
        Assert.Equal(5, Satirlar("S-ahmet", sira).Count);

        // Route row 4 is M003 at its branch address: the order is stored there.
        var sube = await Ac("ahmet", "1234", 4);
        await Ekle("kola", "1");
        await app.Do("answer Tamam");
        Assert.Equal((0, 1), (Siparis("S-ahmet", sira).AdresNo, Siparis("S-ahmet", sube).AdresNo));
    }

    [Fact]
    public async Task StockMenuOfTheLoginChoosesTheStockPage()
    {
        // Changes the ahmet login's stock menu in the shared store; the finally block restores it.
        var ahmet = Oku(v => v.KullaniciBul("ahmet"));
        ahmet.AndroidStokMenu = "KATEGORI";
        try
        {
            var sira = await Ac("ahmet", "1234", 1);
            // KATEGORI opens the category page, whose three category pickers narrow the search.
            Assert.Contains("(StokSecPage)", await app.Do("tap Stok Seç"));
            await app.Do("pick KategoriSpinner Gıda");
            await app.Do("pick AltKategori1Spinner Süt Ürünleri");
            await app.Do("pick AltKategori2Spinner Yoğurt ve Ayran");
            await app.Do("type StokAramaBar ayran");
            await app.Do("row StokListView 1");
            await app.Do("answer Evet");
            await app.Do("tap Satır Ekle");
            await app.Do("answer Tamam");
            Assert.Equal("1004", Assert.Single(Satirlar("S-ahmet", sira)).StokKodu);
        }
        finally { ahmet.AndroidStokMenu = "STOK"; }

        // The zeynep login opens the quantity order page, where a row's EKLE adds the line at
        // once.
        var no = await Ac("zeynep", "5678", 1, "Yıldız");
        Assert.Contains("(StokSecMiktarliSiparisPage)", await app.Do("tap Stok Seç"));
        await app.Do("type StokAramaBar kola");
        Assert.Contains("Evrak satırı kaydedildi", await app.Do("rowtap StokListView 1 EKLE"));
        await app.Do("answer Tamam");
        Assert.Equal("3001", Assert.Single(Satirlar("S-zeynep", no)).StokKodu);
        await app.Do("back");
        // Back to the customer page; the prompt about the unsaved order is confirmed.
        await app.Do("back");
        await app.Do("answer Evet");  // leaving the unsaved order deletes it
        await app.Do("answer Tamam");
        await app.Do("tap Satış Faturası");
        await app.Do("tap Satırlar");
        // The same login's invoice opens a different stock page.
        Assert.Contains("(StokSecMiktarliPage)", await app.Do("tap Stok Seç"));
        await app.Do("type StokAramaBar ayran");
        await app.Do("row StokListView 1");
        await app.Do("answer Evet");
        Assert.Contains("Ayran 200 ml", await app.Do("show"));
    }

    [Fact]
    public async Task PurchaseOrderTakesItsPriceAndIsNotHeldByStockOnHand()
    {
        // Row 5 is customer M004; purchase orders list no campaigns.
        var sira = await Ac("ahmet", "1234", 5, menu: "Alış Siparişi");
        Assert.DoesNotContain("Aktif Kampanyalar", await app.Do("show"));
        // A quantity 100 above stock on hand is accepted, because purchases are not held to stock.
        var miktar = Eldeki("3001") + 100;
        Assert.Contains("Evrak satırı kaydedildi", await Ekle("kola", miktar.ToString()));
        await app.Do("answer Tamam");
        var m = Siparis("S-ahmet", sira);
        Assert.Equal(("ALIS", "GIRIS", "M004"), (m.Tipi, m.GirisCikisTipi, m.MusteriKodu));
        var l = Assert.Single(Satirlar("S-ahmet", sira));
        Assert.Equal(miktar, l.Miktar);
        // The price must be the one the store gives for 3001 in ADET and TL for M004.
        Assert.Equal(Oku(v => v.Fiyat("3001", "ADET", "TL", "M004", false)), l.Fiyat);

        // On a phone whose culture reads a dot as the decimal separator, ayran's 8.5 stays 8.5.
        var dil = CultureInfo.DefaultThreadCurrentCulture;
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.GetCultureInfo("en-US");
        try { await Ekle("ayran", "1"); await app.Do("answer Tamam"); }
        finally { CultureInfo.DefaultThreadCurrentCulture = dil; }
        Assert.Equal(8.5, Satirlar("S-ahmet", sira).Last().Fiyat);
    }

    [Fact]
    public async Task DiscountAboveTheLineLimitIsRefusedAndPriceNeedsFiyataMudahale()
    {
        var sira = await Ac("ahmet", "1234", 1);
        await app.Do("tap Stok Seç");
        await app.Do("type StokAramaBar kola");
        await app.Do("row StokListView 1");
        var secilen = await app.Do("answer Evet") + await app.Do("show");
        // The ahmet login cannot change the price, so the entry is disabled.
        Assert.Contains("entry FiyatLabel: \"35,00\" (disabled)", secilen);
        Assert.Contains("entry Iskonto1: \"5,00\"", secilen);  // the ICECEK rate from IskontoKontrol
        // 15 is above the line's discount limit, so the line is refused and the order stays empty;
        // 10 is within the limit.
        await app.Do("type Iskonto1 15");
        Assert.Contains("Iskonto 1 Limiti aşılıyor", await app.Do("tap Satır Ekle"));
        await app.Do("answer Tamam");
        Assert.Empty(Satirlar("S-ahmet", sira));
        await app.Do("type Iskonto1 10");
        await app.Do("tap Satır Ekle");
        await app.Do("answer Tamam");
        Assert.Equal(10, Assert.Single(Satirlar("S-ahmet", sira)).Iskonto1);

        sira = await Ac("zeynep", "5678", 1, "Yıldız");
        // For zeynep the price entry has no "(disabled)" mark, and a typed 30 is stored as the
        // line price.
        Assert.Contains("entry FiyatLabel: \"35,00\"\n", await app.Do("type StokAramaBar 8691234000809"));
        await app.Do("type FiyatLabel 30");
        await app.Do("tap Satır Ekle");
        await app.Do("answer Tamam");
        Assert.Equal(30, Assert.Single(Satirlar("S-zeynep", sira)).Fiyat);
    }

    [Fact]
    public async Task DiscountEntryNeedsIskontoMudahale()
    {
        var profil = Oku(v => v.Profiller["PLASIYER"]);
        var eski = profil["IskontoMudahale"];
        // Turns off discount entry in the PLASIYER profile; the old value is put back in finally.
        profil["IskontoMudahale"] = System.Text.Json.JsonSerializer.SerializeToElement(false);
        try
        {
            await Ac("ahmet", "1234", 1);
            await app.Do("type StokAramaBar 8691234000809");
            // The phone host reports the disabled entry instead of setting it.
            Assert.Contains("type: the entry is disabled", await app.Do("type Iskonto1 15"));
        }
        finally { profil["IskontoMudahale"] = eski; }
    }

    [Fact]
    public async Task SaleAboveStockOnHandIsRefusedWithoutNegatifSatis()
    {
        // Read first, so the message and the over-stock quantity both use the same figure.
        var eldeki = Eldeki("3001");
        var sira = await Ac("ahmet", "1234", 1);
        // One more than on hand is refused for ahmet, and the message shows the stock.
        Assert.Contains($"Deponuzda {eldeki.ToString(Tr)} ADET", await Ekle("kola", (eldeki + 1).ToString()));
        await app.Do("answer Tamam");
        Assert.Empty(Satirlar("S-ahmet", sira));

        // The zeynep login may sell above stock; the line is saved with the full quantity.
        sira = await Ac("zeynep", "5678", 1, "Yıldız");
        await app.Do("type StokAramaBar 8691234000809");
        await app.Do("type MiktarEntry " + (eldeki + 1));
        Assert.Contains("Evrak satırı kaydedildi", await app.Do("tap Satır Ekle"));
        await app.Do("answer Tamam");
        Assert.Equal(eldeki + 1, Assert.Single(Satirlar("S-zeynep", sira)).Miktar);
    }

    [Fact]
    public async Task RiskLimitCountsTheOrderSoFar()
    {
        var m = Oku(v => v.MusteriBul("M002"));
        var sinir = m.RISKSINIRI;
        // Sets the limit 30 above the current balance; the finally block restores it.
        m.RISKSINIRI = Oku(v => MusteriApi.Bakiye(v, "M002")) + 30;
        try
        {
            var sira = await Ac("ahmet", "1234", 2);
            await Ekle("kola", "2");  // passes: the order was empty; its total is now above the 30 left
            await app.Do("answer Tamam");
            // Now the order's own total already exceeds the room left, so one more is refused and
            // only the first line stays.
            Assert.Contains("Müşteri Risk Sınırı Aşılıyor", await Ekle("kola", "1"));
            await app.Do("answer Tamam");
            Assert.Single(Satirlar("S-ahmet", sira));
        }
        finally { m.RISKSINIRI = sinir; }
    }

    [Fact]
    public async Task StoppedOrPassiveCustomerGetsNoOrder()
    {
        await app.Login("zeynep", "5678");
        // The customer found by "Deniz" is stopped, so the order is refused with a message naming
        // it.
        await app.Do("type _araEntry Deniz");
        await app.Do("row _rotaView 1");
        await app.Do("tap Diğer İşlemler");
        Assert.Contains("Dursun", await app.Do("tap Satış Siparişi"));
        await app.Do("answer Tamam");

        var m = Oku(v => v.MusteriBul("M002"));
        m.AKTIF = false;  // passive since the route was planned
        try
        {
            await app.Login("ahmet", "1234");
            await app.Do("row _rotaView 2");
            await app.Do("tap Diğer İşlemler");
            // A passive customer is refused, and the app stays on the customer page.
            Assert.Contains("Aktif de", await app.Do("tap Satış Siparişi"));
            await app.Do("answer Tamam");
            Assert.Contains("(MusteriDetayPage)", await app.Do("show"));
        }
        finally { m.AKTIF = true; }
    }

    [Fact]
    public async Task CampaignAddsItsGiftLineAndIsRemovedFromTheReopenedOrder()
    {
        // Customer M001 as zeynep; only campaigns valid for this customer and date are listed.
        var sira = await Ac("zeynep", "5678", 1, "Yıldız");
        var liste = await app.Do("show");
        Assert.Contains("list KampanyaCollectionView: 2 rows", liste);
        Assert.Contains("KMP-KOLA12", liste);
        Assert.DoesNotContain("KMP-AYRAN24", liste);  // HORECA only
        Assert.DoesNotContain("KMP-YAZ2024", liste);  // ended
        await app.Do("type StokAramaBar 8691234000816");
        await app.Do("type MiktarEntry 2");
        await app.Do("tap Satır Ekle");
        await app.Do("answer Tamam");
        // Applying KMP-KOLA12 to 24 colas asks for confirmation, then reports success.
        await app.Do("rowtap KampanyaCollectionView 1 Uygula");
        await app.Do("answer Evet");
        Assert.Contains("Seçilen kampanya başarıyla uygulandı", await app.Do("answer Tamam"));
        await app.Do("answer Tamam");
        Assert.Contains("KMP-KOLA12 | BEDELSIZ | button: Kaldır", await app.Do("show"));
        // The campaign's gift line: 2 of 3001 at price 0, marked by its KosulKodu.
        var hediye = Satirlar("S-zeynep", sira).Single(l => l.KosulKodu == "KMP-KOLA12");
        Assert.Equal(("3001", 2.0, 0.0), (hediye.StokKodu, hediye.Miktar, hediye.Fiyat));
        await app.Do("tap Toplamlar");
        await app.Do("tap Kaydet");
        await app.Do("answer Tamam");

        // Reopened as the order report opens a saved order.
        using var http = new HttpClient { BaseAddress = new Uri(app.Url) };
        // Query string naming the login, licence and company for the server's GET calls.
        var kimlik = "kullaniciAdi=zeynep&lisansNumarasi=LIS-ANA-0003&sirketAdi=ANADOLU";
        var master = Newtonsoft.Json.JsonConvert.DeserializeObject<SiparisMasterModel>(await http.GetStringAsync($"api/Siparis/GetEvrakMaster?{kimlik}&evrakSeri=S-zeynep&evrakSira={sira}"));
        var musteri = (await http.GetFromJsonAsync<List<MusteriDetayModel>>($"api/Musteri/GetMusteriDetayByMusteriKoduAdresKodu?{kimlik}&musteriKodu=M001&adresKodu=0"))[0];
        // Builds the order page from the server's master and customer data, pushes it on the
        // phone's UI thread, then waits for the page to settle.
        await app.Phone.RunAsync(() => app.Phone.Window.Page.Navigation.PushAsync(new SiparisPage("zeynep", "LIS-ANA-0003", "ANADOLU", master, musteri, false)));
        await app.Phone.WaitIdleAsync();
        await app.Do("tap Satirlar");
        Assert.Contains("KMP-KOLA12 | BEDELSIZ | button: Kaldır", await app.Do("show"));
        // Removing the campaign drops the gift line and leaves only the 24-cola line.
        await app.Do("rowtap KampanyaCollectionView 1 Kaldır");
        Assert.Contains("Seçilen kampanya başarıyla kaldırıldı", await app.Do("answer Evet"));
        await app.Do("answer Tamam");
        Assert.DoesNotContain(Satirlar("S-zeynep", sira), l => l.KosulKodu != "");
        Assert.Contains("list list: 1 rows", await app.Do("show"));
    }

    [Fact]
    public async Task CampaignNeedsItsProductInEnoughQuantity()
    {
        await Ac("ahmet", "1234", 1);
        await Ekle("makarna", "1");
        await app.Do("answer Tamam");
        // With no cola on the order, the campaign is refused.
        await app.Do("rowtap KampanyaCollectionView 1 Uygula");  // KMP-KOLA12, no cola on the order
        Assert.Contains("kampanya kriterlerine uygun değil", await app.Do("answer Evet"));
        await app.Do("answer Tamam");
        await Ekle("kola", "5");
        await app.Do("answer Tamam");
        await app.Do("rowtap KampanyaCollectionView 1 Uygula");  // 5 of the 12 needed
        Assert.Contains("yeterli miktarda alınmadığı", await app.Do("answer Evet"));
        await app.Do("answer Tamam");
        await app.Do("rowtap KampanyaCollectionView 2 Uygula");  // KMP-MAKARNA: 1 of 20 in the category
        Assert.Contains("yeterli miktarda alınmadığı", await app.Do("answer Evet"));
        await app.Do("answer Tamam");
    }

    [Fact]
    public async Task ALineAndThenTheWholeOrderAreDeleted()
    {
        var sira = await Ac("ahmet", "1234", 1);
        await Ekle("kola", "1");
        await app.Do("answer Tamam");
        await Ekle("kaşar", "1");
        await app.Do("answer Tamam");
        // Row 1 is the cola line, so the kaşar line remains.
        await app.Do("rowtap list 1 Sil");
        Assert.Contains("Satır başarıyla silindi", await app.Do("answer Evet"));
        await app.Do("answer Tamam");
        Assert.Equal("1002", Assert.Single(Satirlar("S-ahmet", sira)).StokKodu);
        Assert.Contains("list list: 1 rows", await app.Do("show"));

        await app.Do("tap Toplamlar");
        await app.Do("tap Evrak Sil");
        // Deleting the whole order removes it from the store.
        await app.Do("answer Evet");
        Assert.Null(Siparis("S-ahmet", sira));
    }

    [Fact]
    public async Task PrintingWritesTheReceiptMarksTheOrderPrintedAndLocksIt()
    {
        var yazici = Path.Combine(app.DataDir, "siparis-yazici.txt");
        Environment.SetEnvironmentVariable("HOST_PRINTERS", "Yazici=" + yazici);
        var profil = Oku(v => v.Profiller["PLASIYER"]);
        // The flag is on only while Ac logs in and opens the page, yet the signature page still
        // appears after printing, so the value in effect is the one read then.
        profil["SiparisImza"] = System.Text.Json.JsonSerializer.SerializeToElement(true);
        string sira;
        try { sira = await Ac("ahmet", "1234", 1); }
        finally { profil["SiparisImza"] = System.Text.Json.JsonSerializer.SerializeToElement(false); }
        await Ekle("kola", "3");
        await app.Do("answer Tamam");
        await app.Do("tap Toplamlar");
        // An unsaved order cannot be printed, so it is saved first.
        Assert.Contains("Kaydedilmeden evrak yazdırılamaz", await app.Do("tap ButtonYazdir"));
        await app.Do("answer Tamam");
        await app.Do("tap Kaydet");
        await app.Do("answer Tamam");
        Assert.Contains("(PrinterSelectionPageSiparis)", await app.Do("tap ButtonYazdir"));
        await app.Do("pick PrinterPicker Yazici");
        await app.Do("pick TemplatePicker 40 Kolon");
        Assert.Contains("Yazdırma işlemi tamamlandı", await app.Do("tap Yazdır"));
        Assert.Contains("(SignaturePage)", await app.Do("answer Tamam"));   // the login's SiparisImza asks for a signature
        await app.Do("back");

        var fis = File.ReadAllText(yazici);
        Assert.Contains("SIPARIS BELGESI", fis);
        Assert.Contains($"Evrak Sira    : {sira}", fis);
        Assert.Contains("Kola 1 L", fis);
        // The slip shows the order's date as dd.MM.yyyy, and that slip line ends with CR LF.
        Assert.Contains($"Tarih         : {Siparis("S-ahmet", sira).Tarih:dd.MM.yyyy}\r\n", fis);
        Assert.Equal(1, Siparis("S-ahmet", sira).YazdirmaSayisi);

        await app.Do("back");
        await app.Do("tap Evrak");
        // The document tab reports one print.
        Assert.Contains("Yazdırma Durumu: Evet :1 Kez", await app.Do("show"));
        await app.Do("tap Satirlar");
        // A printed order takes no new line and cannot be deleted, so its one line stays.
        Assert.Contains("evrak de?i?tirilemez", await Ekle("kola", "1"));
        await app.Do("answer Tamam");
        await app.Do("tap Toplamlar");
        await app.Do("tap Evrak Sil");
        Assert.Contains("Yazdırılmış evrak silinemez", await app.Do("answer Evet"));
        await app.Do("answer Tamam");
        Assert.Single(Satirlar("S-ahmet", sira));
    }
}
