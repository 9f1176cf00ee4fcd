// Stand-in for the ERP back end: collections and expenses (series, numbers, entries of a receipt, save, delete, printed).
using System.Text.Json;
using System.Text.Json.Nodes;

namespace ApiServer;

public static class TahsilatApi
{
    public static void Map(WebApplication app)
    {
        const string yol = "api/Tahsilat/";
        app.MapGet(yol + "GetSonEvrakSeri", (HttpRequest r, Store s) => s.Run(r, (v, k) =>
            new[] { new { SONUC = v.Tahsilatlar.Where(t => t.PLASIYERKODU == k?.KullaniciAdi).OrderBy(t => t.KAYITZAMANI).LastOrDefault()?.EVRAKSERI
                ?? (k != null && k.Seriler.TryGetValue("TAHSILAT", out var seri) ? seri : "TAH-" + k?.KullaniciAdi) } }));
        app.MapGet(yol + "GetSonEvrakSira", (HttpRequest r, Store s) => s.Run(r, (v, k) =>
            new[] { new { SONUC = v.Tahsilatlar.Where(t => t.EVRAKSERI == r.Q("evrakSeri")).Select(t => t.EVRAKSIRANO).DefaultIfEmpty(0).Max() } }));
        app.MapGet(yol + "GetTahsilatMasrafBySeriSira", (HttpRequest r, Store s) => s.Run(r, (v, k) =>
            Fis(v, r.Q("evrakSeri"), r.Q("evrakSiraNo", "evrakSira")).Where(t => r.Q("musteriKodu") is var mk && (mk == "" || mk == t.MUSTERIKODU)).Select(t =>
            {
                var o = JsonSerializer.SerializeToNode(t, ApiHost.Json).AsObject();
                o["KULLANICIADI"] = t.PLASIYERKODU;
                return o;
            }).ToList()));
        app.MapPost(yol + "CreateTahsilatMasraf", (JsonObject g, HttpRequest r, Store s) => s.Run(r, (v, k) => Kaydet(s, v, k, g),
            g["SIRKETADI"]?.ToString(), g["KULLANICIADI"]?.ToString(), g["LISANSNUMARASI"]?.ToString()));
        app.MapDelete(yol + "DeleteTahsilatMasraf", (HttpRequest r, Store s) => s.Run(r, (v, k) =>
        {
            if (v.Tahsilatlar.FirstOrDefault(t => t.ID.ToString() == r.Q("id")) is not { } t) return Results.Text("Kayıt bulunamadı.", statusCode: 404);
            if (Kilit(t) is { } hata) return Results.Text(hata, statusCode: 400);
            v.Tahsilatlar.Remove(t);
            return Results.Ok();
        }));
        app.MapPost(yol + "SetEvrakYazdirildi", (HttpRequest r, Store s) => s.Run(r, (v, k) =>
        {
            var fis = Fis(v, r.Q("evrakSeri"), r.Q("evrakSira")).Where(t => r.Q("evrakTipi") is var et && (et == "" || et == t.EVRAKTIPI)).ToList();
            if (fis.Count == 0) return Results.Text("Evrak bulunamadı.", statusCode: 404);
            fis.ForEach(t => t.YAZDIRMASAYISI++);
            return Results.Ok();
        }));
    }

    static IEnumerable<TahsilatMasraf> Fis(SirketVerisi v, string seri, string sira) =>
        v.Tahsilatlar.Where(t => t.EVRAKSERI == seri && t.EVRAKSIRANO.ToString() == sira).OrderBy(t => t.ID);

    static string Kilit(TahsilatMasraf t) =>
        t.YAZDIRMASAYISI > 0 ? "Yazdırılmış evrak değiştirilemez." : t.AKTARILDI ? "Aktarılmış evrak değiştirilemez." : t.IPTAL ? "İptal edilmiş evrak değiştirilemez." : null;

    static object Kaydet(Store s, SirketVerisi v, Kullanici k, JsonObject g)
    {
        foreach (var ad in g.Where(p => p.Value == null).Select(p => p.Key).ToList()) g.Remove(ad);
        var t = g.Deserialize<TahsilatMasraf>(ApiHost.Json);
        var fis = Fis(v, t.EVRAKSERI, t.EVRAKSIRANO.ToString()).ToList();
        var hata = t.EVRAKTIPI is not ("TAHSILAT" or "MASRAF") ? "Evrak tipi TAHSILAT veya MASRAF olmalı."
            : v.MusteriBul(t.MUSTERIKODU) == null ? "Müşteri bulunamadı."
            // An expense goes only on the card whose code is the salesperson's own (PlasiyerKodu = user name).
            : t.EVRAKTIPI == "MASRAF" && t.MUSTERIKODU != k?.KullaniciAdi ? "Masraf sadece plasiyer kodu ile aynı kodda açılmış cari karta işlenebilir."
            : t.BORC < 0 || t.ALACAK < 0 || t.BORC + t.ALACAK <= 0 ? "Tutar sıfırdan büyük olmalı."
            : v.Kasalar.All(x => x.KODU != t.KASAKODU) ? "Kasa bulunamadı."
            : fis.Select(Kilit).FirstOrDefault(x => x != null)
              ?? (fis.Any(x => x.MUSTERIKODU != t.MUSTERIKODU || x.EVRAKTIPI != t.EVRAKTIPI) ? "Bu evrak numarası başka bir müşteride veya evrak tipinde kullanılmış." : null);
        if (hata != null) return Results.Text(hata, statusCode: 400);
        t.ID = s.YeniId(); t.PLASIYERKODU = k?.KullaniciAdi ?? ""; t.KAYITZAMANI = DateTime.Now; t.TARIH = t.TARIH == default ? DateTime.Today : t.TARIH;
        t.YAZDIRMASAYISI = 0; t.IPTAL = false; t.AKTARILDI = false;
        v.Tahsilatlar.Add(t);
        return new { Message = "Kayıt eklendi.", KeyFieldValue = t.ID.ToString() };
    }
}
