// Stand-in for the ERP back end: visits (start/end, customer visit reports, vehicle km) and the vehicle's last km.
namespace ApiServer;

public static class ZiyaretApi
{
    public static void Map(WebApplication app)
    {
        app.MapPost("api/Ziyaret/KaydetZiyaret", (Ziyaret z, HttpRequest r, Store s) => s.Run(r, (v, k) =>
        {
            if (z.MUSTERIKODU == "") return Results.Text("Müşteri kodu girilmelidir.", statusCode: 400);
            z.ID = s.YeniId();
            z.PLASIYERKODU = z.PLASIYERKODU is { Length: > 0 } p ? p : k?.KullaniciAdi ?? "";
            z.KAYITEDEN = k?.KullaniciAdi ?? z.KAYITEDEN;
            z.KAYITZAMANI = DateTime.Now;
            if (z.TARIH == default) z.TARIH = DateTime.Now;
            v.Ziyaretler.Add(z);
            return new { Message = "Ziyaret kaydedildi.", KeyFieldValue = z.ID.ToString() };
        }));
        // The highest km saved by the user (vehicle km entries and visit reports), 0 when none.
        app.MapGet("api/Ziyaret/GetMaxAracKm", (HttpRequest r, Store s) => s.Run(r, (v, k) =>
            new { SONUC = (int)v.Ziyaretler.Where(z => k == null || z.PLASIYERKODU == k.KullaniciAdi || z.KAYITEDEN == k.KullaniciAdi).Select(z => z.KM ?? 0).DefaultIfEmpty(0).Max() }));
    }
}
