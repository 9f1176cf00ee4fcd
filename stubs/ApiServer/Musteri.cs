// Stand-in for the ERP back end: login, users and customer endpoints; balances derived from stored documents.
using System.Text.Json;
using System.Text.Json.Nodes;

namespace ApiServer;

public record LoginIstegi(string KullaniciAdi, string Sifre, string SirketAdi);

public static class MusteriApi
{
    public static void Map(WebApplication app)
    {
        app.MapPost("api/Login", (LoginIstegi g, Store s) =>
        {
            lock (s.Lock)
                return s.Of(g.SirketAdi)?.KullaniciBul(g.KullaniciAdi) is { Aktif: not 0 } k && k.SifreDogru(g.Sifre)
                    ? Results.Json(s.Of(g.SirketAdi).LoginYaniti(k)) : Results.Text("Geçersiz kullanıcı adı veya şifre.", statusCode: 401);
        });
        app.MapGet("api/Kullanicilar/GetKullanicilarBySirket", (HttpRequest r, Store s) => s.Run(r, (v, k) =>
            v.Kullanicilar.Where(u => u.Aktif != 0).Select(u => new { KULLANICIADI = u.KullaniciAdi }).ToList()));
        app.MapGet("api/Musteri/GetMusteriDetayByMusteriKoduAdresKodu", (HttpRequest r, Store s) => s.Run(r, (v, k) =>
            v.MusteriBul(r.Q("musteriKodu")) is { } m ? new[] { Detay(v, m, int.TryParse(r.Q("adresKodu"), out var a) ? a : 0) } : Array.Empty<JsonObject>()));
        app.MapGet("api/Musteri/GetMusteriBakiye", (HttpRequest r, Store s) => s.Run(r, (v, k) =>
            new[] { new Dictionary<string, double> { ["BAKIYE"] = Bakiye(v, r.Q("musteriKodu")) } }));
    }

    public static JsonObject Detay(SirketVerisi v, Musteri m, int adresKodu)
    {
        var o = JsonSerializer.SerializeToNode(m, ApiHost.Json).AsObject();
        o.Remove("ADRESLER");
        var a = m.ADRESLER.FirstOrDefault(x => x.ADRESKODU == adresKodu) ?? m.ADRESLER.FirstOrDefault() ?? new MusteriAdres();
        foreach (var (ad, deger) in JsonSerializer.SerializeToNode(a, ApiHost.Json).AsObject()) o[ad] = deger?.DeepClone();
        o["BAKIYE"] = Bakiye(v, m.MUSTERIKODU);
        foreach (var saat in new[] { "ACILISSAATI", "KAPANISSAATI", "TESLIMSAATI" }) o[saat] = DateTime.Today;
        return o;
    }

    // Line amount after the successive line discounts, and the document's grand total with VAT.
    public static double SatirTutari(EvrakDetay l)
    {
        var t = l.Miktar * l.Fiyat;
        foreach (var i in new[] { l.Iskonto1, l.Iskonto2, l.Iskonto3, l.Iskonto4 }) t -= t * i / 100;
        return t - l.Iskontom;
    }

    public static double GenelToplam(SirketVerisi v, EvrakMaster m) =>
        v.EvrakSatirlari.Where(l => l.MasterID == m.ID).Sum(l => SatirTutari(l) * (1 + l.KdvOrani / 100));

    // Positive: the customer owes. Sales invoices raise it, purchases and returns lower it, collections lower it.
    public static double Bakiye(SirketVerisi v, string musteriKodu) =>
        (v.MusteriBul(musteriKodu)?.ACILISBAKIYE ?? 0)
        + v.Evraklar.Where(e => e.MusteriKodu == musteriKodu && e.EvrakTipi == "FATURA" && !e.Iptal)
            .Sum(e => ((e.Tipi == "SATIS") == (e.NormalIade != "IADE") ? 1 : -1) * GenelToplam(v, e))
        + v.Tahsilatlar.Where(t => t.MUSTERIKODU == musteriKodu && t.EVRAKTIPI != "MASRAF" && !t.IPTAL).Sum(t => t.BORC - t.ALACAK);
}
