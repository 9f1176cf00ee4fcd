// Stand-in for the ERP back end: lookups shared by the document pages (depots, payment types, currencies, cash desks,
// special codes, the customer's code and currency, the company header) and the discount check.
using System.Text.Json.Nodes;

namespace ApiServer;

public static class TanimApi
{
    public static void Map(WebApplication app)
    {
        app.MapGet("api/Depo/GetDepolarKaynak", (HttpRequest r, Store s) => s.Run(r, (v, k) =>
        {
            var izinli = k == null ? null : new[] { k.PlasiyerCikisDepo, k.PlasiyerIadeDepo, k.PlasiyerSiparisDepo }.Concat(k.DigerDepolar.Split(',')).Select(Store.Depo).ToHashSet();
            return v.Depolar.Where(d => izinli == null || k.Yonetici != 0 || izinli.Contains(Store.Depo(d.DEPOKODU))).ToList();
        }));
        app.MapGet("api/Depo/GetDepolarHedef", (HttpRequest r, Store s) => s.Run(r, (v, k) => v.Depolar));
        app.MapGet("api/Tahsilat/GetOdemeTipleri", (HttpRequest r, Store s) => s.Run(r, (v, k) => v.OdemeTipleri.Select(o => new { o.KODU, o.ADI }).ToList()));
        app.MapGet("api/Tahsilat/GetOdemeTipleriTahsilat", (HttpRequest r, Store s) => s.Run(r, (v, k) => v.OdemeTipleri.Where(o => o.TAHSILAT).Select(o => new { o.KODU, o.ADI }).ToList()));
        app.MapGet("api/Tahsilat/GetDovizTipleri", (HttpRequest r, Store s) => s.Run(r, (v, k) => v.Dovizler.Select(d => new { d.KODU, d.ADI }).ToList()));
        app.MapGet("api/Tahsilat/GetKasalar", (HttpRequest r, Store s) => s.Run(r, (v, k) =>
            v.Kasalar.Where(x => (r.Q("odemeTipi") is var o && (o == "" || o == x.ODEMETIPI)) && (r.Q("dovizKodu") is var d && (d == "" || d == x.DOVIZKODU)))
                .Select(x => new { x.KODU, x.ADI }).ToList()));
        app.MapGet("api/OzelKod/GetOzelKodlar", (HttpRequest r, Store s) => s.Run(r, (v, k) => v.OzelKodlar.Where(o => o.MODULKODU == "EVRAK").Select(o => new { o.KOD }).ToList()));
        app.MapGet("api/OzelKod/GetOzelKodlarByModulKodu", (HttpRequest r, Store s) => s.Run(r, (v, k) =>
            v.OzelKodlar.Where(o => o.MODULKODU == r.Q("modulKodu")).Select(o => new { o.KOD }).ToList()));
        app.MapGet("api/Musteri/GetMusteriOzelKodu", (HttpRequest r, Store s) => s.Run(r, (v, k) => new[] { new { SONUC = v.MusteriBul(r.Q("musteriKodu"))?.OZELKODU ?? "" } }));
        app.MapGet("api/Musteri/GetMusteriDovizTuru", (HttpRequest r, Store s) => s.Run(r, (v, k) => new[] { new { SONUC = v.MusteriBul(r.Q("musteriKodu"))?.DOVIZTURU ?? "TL" } }));
        app.MapGet("api/Sirket/GetSirketBySirketKodu", (HttpRequest r, Store s) =>
        {
            lock (s.Lock) return s.Sirketler.FirstOrDefault(x => x.SIRKETKODU == r.Q("sirketKodu", "sirketAdi")) is { } x ? Results.Json(x) : Results.NotFound();
        });
        app.MapPost("api/IskontoKontrol/Kontrol", (JsonObject g, HttpRequest r, Store s) => s.Run(r, (v, k) =>
        {
            string Al(string ad) => g.Select(p => p.Value as JsonObject).Where(o => o != null).SelectMany(o => o)
                .FirstOrDefault(p => string.Equals(p.Key, ad, StringComparison.OrdinalIgnoreCase) && p.Value is JsonValue).Value?.ToString() ?? "";
            var musteri = Al("MUSTERIKODU");
            var stok = v.StokBul(Al("STOKKODU"));
            var kod = stok?.ISKONTOKODU is { Length: > 0 } sk ? sk : Al("ISKONTOKODU");
            var i = v.Iskontolar.Where(x => x.ISKONTOKODU == kod && (x.MUSTERIKODU == "" || x.MUSTERIKODU == musteri)).OrderBy(x => x.MUSTERIKODU == "" ? 1 : 0).FirstOrDefault();
            return new Dictionary<string, double> { ["ISKONTO1"] = i?.ISKONTO1 ?? 0, ["ISKONTO2"] = i?.ISKONTO2 ?? 0, ["ISKONTO3"] = i?.ISKONTO3 ?? 0, ["ISKONTO4"] = i?.ISKONTO4 ?? 0 };
        }));
    }
}
