/*
 * Opens the stock picker pages directly on top of the route for salesperson ahmet, then works them
 * with text commands. The uncategorised picker finds a stock by text. Reaching the end of the list
 * opens no dialog, and confirming a row raises `StokSecildi` with the chosen stock. On the
 * categorised picker, three category levels narrow the list, and a text search narrows it further
 * within those categories.
 */
using MideTra.Models;
using MideTra.Pages;

namespace MideTra.Tests;

[Collection("app")]
public class StockTests(AppFixture app)
{
    // The stock pages as the order page opens them, for customer M001 on the salesperson's van depot.
    async Task Open(Func<Page> page)
    {
        // Logs in first so the page is pushed on top of the route.
        await app.Login("ahmet", "1234");
        // The page is pushed on the phone's UI thread through `RunAsync`.
        await app.Phone.RunAsync(() => app.Phone.Window.Page.Navigation.PushAsync(page()));
        await app.Phone.WaitIdleAsync();
    }

    [Fact]
    public async Task SearchFindsStockByTextAndPicksIt()
    {
        StokModel secilen = null;
        await Open(() =>
        {
            var p = new StokSecKategorisizPage("LIS-ANA-0001", "ahmet", "ANADOLU", "M001", "TL", 2, 1, "SATIS", "SIPARIS", "ACIK", "");
            // The handler records the stock the page hands back.
            p.StokSecildi += s => secilen = s;
            return p;
        });
        await app.Do("type StokAramaBar mercimek");
        var screen = await app.Do("show");
        Assert.Contains("list StokListView: 1 rows", screen);
        Assert.Contains("Kırmızı Mercimek", screen);
        // Scrolling to the end of the results asks for the next page without a "nothing found" note.
        await app.Phone.RunAsync(() => { ((CollectionView)app.Phone.Window.Page.Navigation.NavigationStack.Last().FindByName("StokListView")).SendRemainingItemsThresholdReached(); return Task.CompletedTask; });
        // Waits for any loading the end-of-list event started. No pending dialog means no "nothing
        // found" note appeared.
        await app.Phone.WaitIdleAsync();
        Assert.Equal(0, app.Phone.PendingDialogs);

        Assert.Contains("Kırmızı Mercimek", await app.Do("row StokListView 1"));
        // Answering Evet confirms the choice and raises `StokSecildi` with stock 2003.
        await app.Do("answer Evet");
        Assert.Equal("2003", secilen?.StokKodu);
    }

    [Fact]
    public async Task CategoriesNarrowTheListAndTheSearchKeepsThem()
    {
        await Open(() => new StokSecPage("LIS-ANA-0001", "ahmet", "ANADOLU", "M001", "TL", 2, 1, "SATIS", "SIPARIS", "ACIK", ""));
        // The three category levels narrow the list to 2 rows, and neither of them is Kaşar.
        await app.Do("pick KategoriSpinner Gıda");
        await app.Do("pick AltKategori1Spinner Süt Ürünleri");
        await app.Do("pick AltKategori2Spinner Yoğurt ve Ayran");
        var screen = await app.Do("show");
        Assert.Contains("list StokListView: 2 rows", screen);
        Assert.DoesNotContain("Kaşar", screen);

        // The text search applies within the chosen categories and leaves 1 row.
        await app.Do("type StokAramaBar ayran");
        screen = await app.Do("show");
        Assert.Contains("list StokListView: 1 rows", screen);
        Assert.Contains("Ayran", screen);
    }
}
