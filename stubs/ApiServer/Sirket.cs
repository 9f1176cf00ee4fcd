// Stand-in for the ERP back end: set-up endpoints (company list, app version).
namespace ApiServer;

public static class SirketApi
{
    public static void Map(WebApplication app)
    {
        app.MapGet("api/Sirketler", (Store s) => { lock (s.Lock) return Results.Json(s.Sirketler.Where(x => x.Aktif).ToList()); });
        app.MapGet("api/Versiyon", (Store s) => { lock (s.Lock) return Results.Json(new { s.Versiyon }); });
    }
}
