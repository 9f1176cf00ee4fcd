// Stand-in for the ERP back end: stock endpoints.
using System.Text.Json;
using System.Text.Json.Nodes;

namespace ApiServer;

public static class StokApi
{
    public static void Map(WebApplication app)
    {
        foreach (var yol in new[] { "SearchStok", "SearchStokByKategori", "SearchStokByKategori1", "SearchStokByKategori2" })
            app.MapGet("api/Stok/" + yol, (HttpRequest r, Store s) => s.Run(r, (v, k) => Ara(v, k, r)));
        app.MapGet("api/Stok/GetKategoriler", (HttpRequest r, Store s) => s.Run(r, (v, k) => Kategoriler(v, 1, null)));
        app.MapGet("api/Stok/GetAltKategoriler1", (HttpRequest r, Store s) => s.Run(r, (v, k) => Kategoriler(v, 2, r.Q("anaKategoriKodu", "anaKategori"))));
        app.MapGet("api/Stok/GetAltKategoriler2", (HttpRequest r, Store s) => s.Run(r, (v, k) => Kategoriler(v, 3, r.Q("altKategoriKodu1", "altKategori1"))));
        app.MapGet("api/Stok/GetStokByBarkod", (HttpRequest r, Store s) => s.Run(r, (v, k) => Barkod(v, r.Q("barkod", "barkodu"))));
        app.MapGet("api/Stok/GetStokBirimleri", (HttpRequest r, Store s) => s.Run(r, (v, k) => v.Birimler(r.Q("stokKodu"))));
        app.MapPost("api/Stok/KaydetStok", (JsonObject g, HttpRequest r, Store s) => s.Run(r, (v, k) => Kaydet(s, v, k, g, r)));
        app.MapGet("api/Stok/GetAnaBirimler", (HttpRequest r, Store s) => s.Run(r, (v, k) => v.AnaBirimler));
        app.MapGet("api/Stok/GetPrice", (HttpRequest r, Store s) => s.Run(r, (v, k) => ApiHost.Sayi(v.Fiyat(r.Q("stokKodu"), r.Q("birimKodu"),
            r.Q("dovizTipi", "dovizKodu"), r.Q("musteriKodu"), r.Q("alisSatisTipi", "tipi").ToUpperInvariant() is "1" or "SATIS"))));
        app.MapGet("api/Stok/GetDepodakiMiktar", (HttpRequest r, Store s) => s.Run(r, (v, k) =>
            ApiHost.Sayi(v.DepodakiMiktar(r.Q("stokKodu"), r.Q("depoKodu", "depoNo"), ApiHost.Tarih(r.Q("tarih"), DateTime.MaxValue)))));
    }

    // A new stock card: the next numeric code, its main unit (the picker sends the unit's name) with the barcode, and the
    // sale price in the given currency.
    static IResult Kaydet(Store s, SirketVerisi v, Kullanici k, JsonObject g, HttpRequest r)
    {
        string Al(string ad) => g.FirstOrDefault(p => string.Equals(p.Key, ad, StringComparison.OrdinalIgnoreCase)).Value?.ToString() ?? "";
        var barkod = r.Q("barkodu") is var b && b != "" ? b : Al("OZELKOD10");
        if (Al("STOKADI").Trim() == "") return Results.Text("Stok adı boş olamaz.", statusCode: 400);
        if (barkod != "" && (v.StokBirimleri.Any(u => u.BARKOD == barkod) || v.Stoklar.Any(x => x.OZELKOD10 == barkod)))
            return Results.Text("Bu barkod başka bir stokta kayıtlı.", statusCode: 400);
        var birim = v.AnaBirimler.FirstOrDefault(a => a.BIRIMADI == Al("STOKSEVIYESIBIRIMI") || a.BIRIMKODU == Al("STOKSEVIYESIBIRIMI"))?.BIRIMKODU ?? "ADET";
        var kod = (v.Stoklar.Select(x => int.TryParse(x.STOKKODU, out var n) ? n : 0).DefaultIfEmpty(0).Max() + 1).ToString();
        v.Stoklar.Add(new Stok { STOKKODU = kod, STOKADI = Al("STOKADI"), SATISKDV = (int)Sayi(Al("SATISKDV")),
            ACIKLAMA = Al("ACIKLAMA"), STOKSEVIYESIBIRIMI = birim, OZELKOD10 = barkod, KAYITEDEN = k?.KullaniciAdi ?? "", KAYITZAMANI = DateTime.Now });
        v.StokBirimleri.Add(new StokBirim { STOKKODU = kod, BIRIMKODU = birim, BIRIMADI = v.AnaBirimler.First(a => a.BIRIMKODU == birim).BIRIMADI, BARKOD = barkod });
        v.Fiyatlar.Add(new StokFiyat { STOKKODU = kod, BIRIMKODU = birim, DOVIZKODU = r.Q("dovizKodu") is var d && d != "" ? d : "TL", FIYAT = Sayi(Al("FIYAT")) });
        return Results.Json(new { Message = "Stok kaydedildi.", KeyFieldValue = kod });
    }

    static double Sayi(string s) => double.TryParse(s, System.Globalization.CultureInfo.InvariantCulture, out var d) ? d : 0;

    static object Kategoriler(SirketVerisi v, int seviye, string ust) =>
        v.Kategoriler.Where(c => c.SEVIYE == seviye && (ust == null || c.USTKATEGORIKODU == ust)).Select(c => new { c.KATEGORIKODU, c.KATEGORIADI }).ToList();


    static bool Benzer(string metin, string[] parcalar)
    {
        int i = 0;
        foreach (var p in parcalar)
        {
            var j = Store.Tr.CompareInfo.IndexOf(metin ?? "", p, i, System.Globalization.CompareOptions.IgnoreCase);
            if (j < 0) return false;
            i = j + p.Length;
        }
        return true;
    }

    static object Ara(SirketVerisi v, Kullanici k, HttpRequest r)
    {
        var parcalar = r.Q("searchTerm", "aranan").Split('%', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        var ana = r.Q("anaKategori", "anaKategoriKodu");
        var alt1 = r.Q("altKategori1", "altKategoriKodu1");
        var alt2 = r.Q("altKategori2", "altKategoriKodu2");
        var liste = v.Stoklar.Where(x => (ana == "" || x.ANAKATEGORIKODU == ana) && (alt1 == "" || x.ALTKATEGORIKODU1 == alt1) && (alt2 == "" || x.ALTKATEGORIKODU2 == alt2))
            .Where(x => new[] { x.STOKKODU, x.STOKADI, x.OZELKOD10 }.Concat(v.Birimler(x.STOKKODU).Select(u => u.BARKOD)).Any(t => Benzer(t, parcalar)))
            .OrderBy(x => x.STOKKODU, StringComparer.Ordinal).AsEnumerable();
        if (int.TryParse(r.Q("page"), out var sayfa) && sayfa > 0)
        {
            var boy = int.TryParse(r.Q("pageSize"), out var b) && b > 0 ? b : 20;
            liste = liste.Skip((sayfa - 1) * boy).Take(boy);
        }
        var depo = r.Q("depoKodu") is var d && d != "" ? d : k?.PlasiyerCikisDepo ?? "";
        return liste.Select(x =>
        {
            var o = Dugum(x);
            o["FIYAT"] = Math.Round(v.Fiyat(x.STOKKODU, x.STOKSEVIYESIBIRIMI, "TL", "", true), 4);
            o["DEPODAKIMIKTAR"] = depo != "" ? v.DepodakiMiktar(x.STOKKODU, depo, DateTime.Now) : v.Depolar.Sum(p => v.DepodakiMiktar(x.STOKKODU, p.DEPOKODU, DateTime.Now));
            o["BIRIMKODU"] = x.STOKSEVIYESIBIRIMI;
            o["PAY"] = 1;
            o["PAYDA"] = 1;
            return o;
        }).ToList();
    }

    static object Barkod(SirketVerisi v, string barkod)
    {
        List<(Stok x, StokBirim u)> Bul(Func<string, bool> eslesir) => v.StokBirimleri.Where(u => u.BARKOD != "" && eslesir(u.BARKOD)).Select(u => (v.StokBul(u.STOKKODU), u))
            .Concat(v.Stoklar.Where(x => x.OZELKOD10 != "" && eslesir(x.OZELKOD10)).Select(x => (x, v.Birimler(x.STOKKODU).FirstOrDefault())))
            .Where(t => t.Item1 != null && t.Item2 != null).DistinctBy(t => (t.Item1.STOKKODU, t.Item2.BIRIMKODU)).ToList();
        var bulunan = Bul(b => b == barkod);
        if (bulunan.Count == 0 && barkod.Length == 13 && barkod[0] == '2')
            bulunan = Bul(b => b == barkod[..7] || (b.Length == 13 && b.StartsWith(barkod[..7])));
        return bulunan.Select(t =>
        {
            var o = Dugum(t.x);
            var i = v.Iskontolar.FirstOrDefault(i => i.ISKONTOKODU == t.x.ISKONTOKODU && t.x.ISKONTOKODU != "" && i.MUSTERIKODU == "" && i.OZELKODU == "") ?? new Iskonto();
            o["BIRIMKODU"] = t.u.BIRIMKODU;
            o["BIRIMADI"] = t.u.BIRIMADI;
            o["PAY"] = (int)t.u.PAY;
            o["PAYDA"] = (int)t.u.PAYDA;
            o["ISKONTO1"] = i.ISKONTO1;
            o["ISKONTO2"] = i.ISKONTO2;
            o["ISKONTO3"] = i.ISKONTO3;
            o["ISKONTO4"] = i.ISKONTO4;
            o["ORANTUTAR"] = i.ORANTUTAR;
            return o;
        }).ToList();
    }

    static JsonObject Dugum(Stok x) => JsonSerializer.SerializeToNode(x, ApiHost.Json).AsObject();
}
