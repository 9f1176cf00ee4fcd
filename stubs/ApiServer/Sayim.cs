// Stand-in for the ERP back end: stock counts. A count sheet is (EVRAKSERI, FISNO), FISNO holding the sheet's number;
// one stored row per counted line, quantities in main units. Counts do not move stock.
namespace ApiServer;

public class SayimIstegi
{
    public string KullaniciAdi { get; set; } = ""; public string LisansNumarasi { get; set; } = ""; public string SirketAdi { get; set; } = "";
    public string STOKKODU { get; set; } = ""; public string DEPOKODU { get; set; } = ""; public double? MIKTAR { get; set; } public string BIRIMKODU { get; set; } = "";
    public string FISNO { get; set; } = ""; public string BARKOD { get; set; } = ""; public string MUSTERIKODU { get; set; } = ""; public string PLASIYERKODU { get; set; } = "";
    public DateTime? TARIH { get; set; } public string EVRAKSERI { get; set; } = ""; public string SERINO { get; set; } = ""; public string LOTNO { get; set; } = "";
    public double? FIYAT { get; set; } public string ADRESKODU { get; set; } = "";
}

public static class SayimApi
{
    public static void Map(WebApplication app)
    {
        app.MapPost("api/Sayim/AddSayimSimple", (SayimIstegi g, HttpRequest r, Store s) => s.Run(r, (v, k) =>
        {
            if (v.StokBul(g.STOKKODU) == null) return Results.Text("Stok bulunamadı.", statusCode: 400);
            if (string.IsNullOrWhiteSpace(g.EVRAKSERI) || !long.TryParse(g.FISNO, out var no) || no <= 0) return Results.Text("Evrak seri ve sıra girilmelidir.", statusCode: 400);
            if (!(g.MIKTAR > 0)) return Results.Text("Miktar sıfırdan büyük olmalıdır.", statusCode: 400);
            var fis = Fis(v, g.EVRAKSERI, no.ToString());
            if (fis.Any(x => x.AKTARILDI)) return Results.Text("Aktarılmış sayım değiştirilemez.", statusCode: 400);
            var satir = new Sayim
            {
                ID = s.YeniId(), EVRAKSERI = g.EVRAKSERI, FISNO = no.ToString(), STOKKODU = g.STOKKODU, DEPOKODU = Store.Depo(g.DEPOKODU), MIKTAR = g.MIKTAR.Value,
                BIRIMKODU = g.BIRIMKODU, BARKOD = g.BARKOD ?? "", MUSTERIKODU = g.MUSTERIKODU ?? "", PLASIYERKODU = k?.KullaniciAdi ?? "", TARIH = (g.TARIH ?? DateTime.Today).Date,
                SERINO = g.SERINO ?? "", LOTNO = g.LOTNO ?? "0", FIYAT = g.FIYAT ?? 0, ADRESKODU = string.IsNullOrEmpty(g.ADRESKODU) ? "0" : g.ADRESKODU
            };
            v.Sayimlar.Add(satir);
            return new { Message = "Sayım satırı kaydedildi.", KeyFieldValue = satir.ID.ToString() };
        }, g.SirketAdi, g.KullaniciAdi, g.LisansNumarasi));
        app.MapGet("api/Sayim/GetSayimByEvrakSeriSira", (HttpRequest r, Store s) => s.Run(r, (v, k) =>
            Fis(v, r.Q("evrakSeri"), r.Q("evrakSira", "fisNo")).Select(x =>
            {
                var o = System.Text.Json.JsonSerializer.SerializeToNode(x, ApiHost.Json).AsObject();
                o["STOKADI"] = v.StokBul(x.STOKKODU)?.STOKADI ?? "";
                return o;
            }).ToList()));
        app.MapGet("api/Sayim/GetSonEvrakSeri", (HttpRequest r, Store s) => s.Run(r, (v, k) =>
            new[] { new { SONUC = v.Sayimlar.LastOrDefault(x => x.PLASIYERKODU == k?.KullaniciAdi)?.EVRAKSERI
                ?? (k != null && k.Seriler.TryGetValue("SAYIM", out var seri) ? seri : "DS-" + k?.KullaniciAdi) } }));
        app.MapGet("api/Sayim/GetSonEvrakSira", (HttpRequest r, Store s) => s.Run(r, (v, k) =>
            new[] { new { SONUC = v.Sayimlar.Where(x => x.EVRAKSERI == r.Q("evrakSeri")).Select(x => long.TryParse(x.FISNO, out var n) ? n : 0).DefaultIfEmpty(0).Max().ToString() } }));
        app.MapDelete("api/Sayim/DeleteSayim", (HttpRequest r, Store s) => s.Run(r, (v, k) =>
        {
            if (v.Sayimlar.FirstOrDefault(x => x.ID.ToString() == r.Q("id")) is not { } x) return Results.Text("Sayım satırı bulunamadı.", statusCode: 404);
            if (x.AKTARILDI) return Results.Text("Aktarılmış sayım silinemez.", statusCode: 400);
            v.Sayimlar.Remove(x);
            return Results.Ok();
        }));
        app.MapDelete("api/Sayim/DeleteEvrak", (HttpRequest r, Store s) => s.Run(r, (v, k) =>
        {
            var fis = Fis(v, r.Q("evrakSeri"), r.Q("evrakSira"));
            if (fis.Count == 0) return Results.Text("Sayım bulunamadı.", statusCode: 404);
            if (fis.Any(x => x.AKTARILDI)) return Results.Text("Aktarılmış sayım silinemez.", statusCode: 400);
            v.Sayimlar.RemoveAll(fis.Contains);
            return Results.Ok();
        }));
    }

    static List<Sayim> Fis(SirketVerisi v, string seri, string sira) =>
        v.Sayimlar.Where(x => x.EVRAKSERI == seri && x.FISNO == sira).OrderBy(x => x.ID).ToList();
}
