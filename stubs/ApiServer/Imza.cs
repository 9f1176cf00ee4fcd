// Stand-in for the ERP back end: a document's signature, stored as PNG (base64) and handed back as raw bytes.
namespace ApiServer;

public static class ImzaApi
{
    static readonly byte[] Png = [0x89, (byte)'P', (byte)'N', (byte)'G'];

    public static void Map(WebApplication app)
    {
        app.MapGet("api/Imza/GetImza", (HttpRequest r, Store s) => s.Run(r, (v, k) =>
            v.Imzalar.LastOrDefault(i => i.EvrakSeri == r.Q("evrakSeri") && i.EvrakSira.ToString() == r.Q("evrakSira")) is { } i
                ? Results.Bytes(Convert.FromBase64String(i.ImzaBase64), "image/png") : Results.Ok()));
        app.MapPost("api/Imza/AddImza", (Imza g, HttpRequest r, Store s) => s.Run(r, (v, k) =>
        {
            var b = new byte[(g.ImzaBase64 ?? "").Length];
            if (!Convert.TryFromBase64String(g.ImzaBase64 ?? "", b, out var n) || !b.AsSpan(0, n).StartsWith(Png)) return Results.Text("İmza PNG olarak gönderilmeli.", statusCode: 400);
            v.Imzalar.RemoveAll(i => i.EvrakSeri == g.EvrakSeri && i.EvrakSira == g.EvrakSira && i.EvrakTipi == g.EvrakTipi);
            g.KayitEden = k?.KullaniciAdi ?? g.KayitEden;
            v.Imzalar.Add(g);
            return Results.Ok();
        }));
    }
}
