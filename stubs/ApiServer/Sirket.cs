// Stand-in for the ERP back end: set-up endpoints (company list, app version, the app's update package).
namespace ApiServer;

public static class SirketApi
{
    public static void Map(WebApplication app)
    {
        app.MapGet("api/Sirketler", (Store s) => { lock (s.Lock) return Results.Json(s.Sirketler.Where(x => x.Aktif).ToList()); });
        app.MapGet("api/Versiyon", (Store s) => { lock (s.Lock) return Results.Json(new { s.Versiyon }); });
        app.MapGet("downloads/{ad}", (string ad) => Path.Combine(AppContext.BaseDirectory, "downloads", Path.GetFileName(ad)) is var yol && File.Exists(yol)
            ? Results.File(yol, "application/vnd.android.package-archive") : Results.NotFound());
    }
}
