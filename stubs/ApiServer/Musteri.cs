// Stand-in for the ERP back end: login, users and customer endpoints; balances derived from stored documents.
using System.Globalization;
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
        app.MapPost("api/Musteri/KoordinatKaydet", (HttpRequest r, Store s) => s.Run(r, (v, k) =>
        {
            var a = v.MusteriBul(r.Q("musteriKodu"))?.ADRESLER.FirstOrDefault(x => x.ADRESKODU.ToString() == r.Q("adresKodu"));
            if (a == null || !double.TryParse(r.Q("enlem"), NumberStyles.Float, CultureInfo.InvariantCulture, out var enlem)
                || !double.TryParse(r.Q("boylam"), NumberStyles.Float, CultureInfo.InvariantCulture, out var boylam))
                return Results.Text("Müşteri adresi veya koordinat geçersiz.", statusCode: 400);
            (a.ENLEM, a.BOYLAM) = (enlem, boylam);
            return Results.Text("Koordinatlar kaydedildi.");
        }));
        // A new customer gets the next free code M###, its address becomes address 0.
        app.MapPut("api/Musteri/KaydetMusteri", (JsonObject g, HttpRequest r, Store s) => s.Run(r, (v, k) =>
        {
            var m = g.Deserialize<Musteri>(ApiHost.Json);
            if (string.IsNullOrWhiteSpace(m.UNVAN)) return Results.Text("Ünvan girilmelidir.", statusCode: 400);
            var adres = g.Deserialize<MusteriAdres>(ApiHost.Json);
            adres.ADRESKODU = 0;
            var no = v.Musteriler.Select(x => x.MUSTERIKODU).Where(x => x.StartsWith('M') && int.TryParse(x[1..], out _)).Select(x => int.Parse(x[1..])).DefaultIfEmpty(0).Max() + 1;
            m.MUSTERIKODU = "M" + no.ToString("000");
            m.PLASIYERKODU = m.PLASIYERKODU is { Length: > 0 } p ? p : k?.KullaniciAdi ?? "";
            m.ACILISBAKIYE = 0;
            m.ADRESLER = [adres];
            v.Musteriler.Add(m);
            return new { Message = "Müşteri kaydedildi.", KeyFieldValue = m.MUSTERIKODU };
        }));
        app.MapGet("api/Musteri/GetCariHesapEkstresi", (HttpRequest r, Store s) => s.Run(r, (v, k) => Ekstre(v, r.Q("musteriKodu"))));
    }

    // The statement: the opening balance, then the invoices and collections by date with the running balance.
    record Hareket(DateTime Tarih, DateTime Vade, string Seri, long? Sira, string Tip, string Aciklama, string NormalIade, string Plasiyer, double Tutar, string Doviz, long Id);

    public static List<Dictionary<string, object>> Ekstre(SirketVerisi v, string musteriKodu)
    {
        var h = v.Evraklar.Where(e => e.MusteriKodu == musteriKodu && e.EvrakTipi == "FATURA" && !e.Iptal).Select(e => new Hareket(e.Tarih, e.OdemeTarihi == default ? e.Tarih : e.OdemeTarihi,
                e.EvrakSeri, e.EvrakSira, "FATURA", $"{e.Tipi} FATURASI", e.NormalIade, e.PlasiyerKodu, GenelToplam(v, e) * ((e.Tipi == "SATIS") == (e.NormalIade != "IADE") ? 1 : -1), e.DovizKodu, e.ID))
            .Concat(v.Tahsilatlar.Where(t => t.MUSTERIKODU == musteriKodu && t.EVRAKTIPI != "MASRAF" && !t.IPTAL).Select(t => new Hareket(t.TARIH, t.VADETARIHI ?? t.TARIH,
                t.EVRAKSERI, t.EVRAKSIRANO, t.EVRAKTIPI, t.ACIKLAMA, t.NORMALIADE, t.PLASIYERKODU, t.BORC - t.ALACAK, t.DOVIZTIPI, t.ID)))
            .OrderBy(x => x.Tarih).ThenBy(x => x.Id).ToList();
        if (v.MusteriBul(musteriKodu) is { ACILISBAKIYE: not 0 } m)
        {
            var ilk = h.Select(x => x.Tarih.Date).Append(DateTime.Today).Min();
            h.Insert(0, new Hareket(ilk, ilk, "", null, "DEVIR", "Açılış bakiyesi", "NORMAL", m.PLASIYERKODU, m.ACILISBAKIYE, m.DOVIZTURU, 0));
        }
        double bakiye = 0;
        return h.Select(x => new Dictionary<string, object>
        {
            ["TARIH"] = x.Tarih, ["VADETARIHI"] = x.Vade, ["EVRAKSERI"] = x.Seri, ["EVRAKSIRANO"] = x.Sira, ["EVRAKTIPI"] = x.Tip, ["ACIKLAMA"] = x.Aciklama,
            ["NORMALIADE"] = x.NormalIade, ["PLASIYERKODU"] = x.Plasiyer, ["ALACAKBORCTIPI"] = x.Tutar >= 0 ? "B" : "A", ["ALACAK"] = Math.Round(Math.Max(-x.Tutar, 0), 2),
            ["BORC"] = Math.Round(Math.Max(x.Tutar, 0), 2), ["DOVIZTIPI"] = x.Doviz, ["BAKIYE"] = Math.Round(bakiye += x.Tutar, 2), ["DOVIZKURU"] = 1, ["DOVIZTUTARI"] = Math.Round(Math.Abs(x.Tutar), 2)
        }).ToList();
    }

    public static JsonObject Detay(SirketVerisi v, Musteri m, int adresKodu)
    {
        var o = JsonSerializer.SerializeToNode(m, ApiHost.Json).AsObject();
        o.Remove("ADRESLER");
        var a = m.ADRESLER.FirstOrDefault(x => x.ADRESKODU == adresKodu) ?? m.ADRESLER.FirstOrDefault() ?? new MusteriAdres();
        foreach (var (ad, deger) in JsonSerializer.SerializeToNode(a, ApiHost.Json).AsObject()) o[ad] = deger?.DeepClone();
        o["BAKIYE"] = Bakiye(v, m.MUSTERIKODU);
        foreach (var saat in new[] { "ACILISSAATI", "KAPANISSAATI", "TESLIMSAATI" }) if (o[saat] == null) o.Remove(saat);   // none stored: none answered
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
