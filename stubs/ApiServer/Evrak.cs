// Stand-in for the ERP back end: documents (invoices, orders, delivery notes, quotations, transfers), stored as master
// + lines; totals, stock and balances are derived from the stored lines.
using System.Text.Json;
using System.Text.Json.Nodes;

namespace ApiServer;

public class SatirIstegi
{
    public string EvrakSeri { get; set; } = ""; public long EvrakSira { get; set; } public string AlisSatisTipi { get; set; } = ""; public string GirisCikisTipi { get; set; } = "";
    public string EvrakTipi { get; set; } = ""; public string NormalIade { get; set; } = ""; public DateTime EvrakTarihi { get; set; } public DateTime Teslimtarihi { get; set; } public DateTime OdemeTarihi { get; set; }
    public string MusteriKodu { get; set; } = ""; public string StokKodu { get; set; } = ""; public string BirimKodu { get; set; } = ""; public double Miktar { get; set; } public double Fiyat { get; set; }
    public double SatirKdvOrani { get; set; } public double Iskonto1 { get; set; } public double Iskonto2 { get; set; } public double Iskonto3 { get; set; } public double Iskonto4 { get; set; } public double IskontoM { get; set; }
    public double DovizKuru { get; set; } = 1; public string DovizTipi { get; set; } = ""; public string OzelKod { get; set; } = ""; public string OdemeTipi { get; set; } = "";
    public JsonElement DepoKodu { get; set; } public int HedefDepoNo { get; set; } public double Enlem { get; set; } public double Boylam { get; set; } public int AdresSiraNo { get; set; }
    public string MasterGuid { get; set; } = ""; public string DetayGuid { get; set; } = ""; public string FisNo { get; set; } = ""; public string Aciklama { get; set; } = ""; public string KosulKodu { get; set; } = "";
    public double Kdv1 { get; set; } = 1; public double Kdv2 { get; set; } = 8; public double Kdv3 { get; set; } = 10; public double Kdv4 { get; set; } = 18; public double Kdv5 { get; set; } = 20;
    public string KullaniciAdi { get; set; } = ""; public string LisansNumarasi { get; set; } = ""; public string SirketAdi { get; set; } = "";
    public JsonElement SiparisDetay { get; set; }
}

public static class EvrakApi
{
    static readonly Dictionary<string, string> Aileler = new()
    { ["Fatura"] = "FATURA", ["Siparis"] = "SIPARIS", ["Irsaliye"] = "IRSALIYE", ["Teklif"] = "TEKLIF", ["DepoTransfer"] = "DEPOTRANSFER" };

    public static void Map(WebApplication app)
    {
        foreach (var (aile, tip) in Aileler)
        {
            var yol = "api/" + aile + "/";
            app.MapGet(yol + "GetSonEvrakSeri", (HttpRequest r, Store s) => s.Run(r, (v, k) =>
                new[] { new { SONUC = v.Evraklar.Where(e => e.EvrakTipi == tip && e.KayitEden == k?.KullaniciAdi).OrderBy(e => e.KayitZamani).LastOrDefault()?.EvrakSeri
                    ?? (k != null && k.Seriler.TryGetValue(tip, out var seri) ? seri : tip[0] + "-" + k?.KullaniciAdi) } }));
            app.MapGet(yol + "GetSonEvrakSira", (HttpRequest r, Store s) => s.Run(r, (v, k) =>
                new[] { new { SONUC = v.Evraklar.Where(e => e.EvrakSeri == r.Q("evrakSeri")).Select(e => e.EvrakSira).DefaultIfEmpty(0).Max() } }));
            app.MapGet(yol + "GetEvrakMaster", (HttpRequest r, Store s) => s.Run(r, (v, k) =>
                Bul(v, r, tip) is { } m ? MasterJson(v, m) : Results.NotFound()));
            foreach (var detay in new[] { "GetEvrakDetay", "GetEvrakDetayOnayli" })
                app.MapGet(yol + detay, (HttpRequest r, Store s) => s.Run(r, (v, k) =>
                    Bul(v, r, tip) is { } m && (detay == "GetEvrakDetay" || m.Onayli) ? Satirlar(v, m) : new List<JsonObject>()));
            app.MapPost(yol + "EvrakKaydet", (SatirIstegi g, HttpRequest r, Store s) => s.Run(r, (v, k) => Kaydet(s, v, k, g, tip), g.SirketAdi, g.KullaniciAdi, g.LisansNumarasi));
            app.MapDelete(yol + "DeleteEvrak", (HttpRequest r, Store s) => s.Run(r, (v, k) => Sil(v, Bul(v, r, tip))));
            app.MapDelete(yol + "DeleteEvrakDetay", (HttpRequest r, Store s) => s.Run(r, (v, k) =>
                v.EvrakSatirlari.FirstOrDefault(l => l.ID.ToString() == r.Q("id")) is { } l ? SatirSil(v, l) : Results.Text("Satır bulunamadı.", statusCode: 404)));
            app.MapPost(yol + "SetEvrakYazdirildi", (HttpRequest r, Store s) => s.Run(r, (v, k) =>
            {
                if (Bul(v, r, tip) is not { } m) return Results.Text("Evrak bulunamadı.", statusCode: 404);
                m.YazdirmaSayisi++;
                return Results.Ok();
            }));
        }
        app.MapPost("api/Fatura/EvrakKaydetSiparisSevk", (SatirIstegi g, HttpRequest r, Store s) => s.Run(r, (v, k) =>
        {
            var sd = g.SiparisDetay;
            var id = sd.ValueKind == JsonValueKind.Object && sd.TryGetProperty("ID", out var i) && i.TryGetInt64(out var n) ? n : 0;
            var siparis = v.EvrakSatirlari.FirstOrDefault(l => l.ID == id);
            if (siparis == null) return Results.Text("Sipariş satırı bulunamadı.", statusCode: 404);
            if (siparis.TeslimMiktar + g.Miktar > siparis.Miktar + 1e-9) return Results.Text("Teslim miktarı sipariş miktarını aşıyor.", statusCode: 400);
            var sonuc = Kaydet(s, v, k, g, g.EvrakTipi is "IRSALIYE" ? "IRSALIYE" : "FATURA");
            if (v.EvrakSatirlari.LastOrDefault() is { } yeni && yeni.DetayGuid == g.DetayGuid) { yeni.SiparisDetayID = siparis.ID; siparis.TeslimMiktar += g.Miktar; }
            return sonuc;
        }, g.SirketAdi, g.KullaniciAdi, g.LisansNumarasi));
    }

    // A document is keyed by series and number; the other keys narrow the match only when given.
    static EvrakMaster Bul(SirketVerisi v, HttpRequest r, string tip) => v.Evraklar.FirstOrDefault(e =>
        (e.EvrakTipi == tip || tip == "FATURA" && e.EvrakTipi == "IRSALIYE" && r.Q("evrakTipi") == "IRSALIYE")
        && e.EvrakSeri == r.Q("evrakSeri") && e.EvrakSira.ToString() == r.Q("evrakSira")
        && r.Q("musteriKodu") is var mk && (mk == "" || mk == e.MusteriKodu)
        && r.Q("alisSatisTipi") is var ast && (ast == "" || ast == e.Tipi)
        && r.Q("normalIade") is var ni && (ni == "" || ni == e.NormalIade));

    static string Kilit(EvrakMaster m) =>
        m.YazdirmaSayisi > 0 ? "Yazdırılmış evrak değiştirilemez." : m.Aktarildi ? "Aktarılmış evrak değiştirilemez." : m.Iptal ? "İptal edilmiş evrak değiştirilemez." : null;

    static object Kaydet(Store s, SirketVerisi v, Kullanici k, SatirIstegi g, string tip)
    {
        tip = g.EvrakTipi is "FATURA" or "IRSALIYE" or "SIPARIS" or "TEKLIF" or "DEPOTRANSFER" ? g.EvrakTipi : tip;
        if (v.StokBul(g.StokKodu) == null) return Results.Text("Stok bulunamadı.", statusCode: 400);
        var depo = Store.Depo(g.DepoKodu.ValueKind == JsonValueKind.Number ? g.DepoKodu.GetInt32().ToString() : g.DepoKodu.ValueKind == JsonValueKind.String ? g.DepoKodu.GetString() : "");
        var hedef = tip == "DEPOTRANSFER" ? g.HedefDepoNo.ToString() : "";
        if (tip == "DEPOTRANSFER" && hedef == depo) return Results.Text("Kaynak ve hedef depo aynı olamaz.", statusCode: 400);
        var m = v.Evraklar.FirstOrDefault(e => e.EvrakTipi == tip && e.EvrakSeri == g.EvrakSeri && e.EvrakSira == g.EvrakSira);
        if (m != null && (Kilit(m) ?? (m.MusteriKodu != g.MusteriKodu ? "Bu evrak numarası başka bir müşteride kullanılmış." : null)) is { } hata)
            return Results.Text(hata, statusCode: 400);
        if (m == null)
            v.Evraklar.Add(m = new EvrakMaster { ID = s.YeniId(), EvrakSeri = g.EvrakSeri, EvrakSira = g.EvrakSira, EvrakTipi = tip, KayitEden = k?.KullaniciAdi ?? "", KayitZamani = DateTime.Now, DepoKodu = depo, HedefDepoKodu = hedef });
        m.FisNo = g.FisNo; m.Tipi = g.AlisSatisTipi; m.GirisCikisTipi = g.GirisCikisTipi; m.NormalIade = g.NormalIade == "" ? "NORMAL" : g.NormalIade;
        m.MusteriKodu = g.MusteriKodu; m.AdresNo = g.AdresSiraNo; m.PlasiyerKodu = k?.KullaniciAdi ?? ""; m.Tarih = g.EvrakTarihi.Date; m.TeslimTarihi = g.Teslimtarihi; m.OdemeTarihi = g.OdemeTarihi;
        m.DovizKodu = g.DovizTipi == "" ? "TL" : g.DovizTipi; m.DovizKuru = g.DovizKuru; m.OdemeTipi = g.OdemeTipi; m.OzelKod = g.OzelKod; m.Enlem = g.Enlem; m.Boylam = g.Boylam;
        (m.KDV1, m.KDV2, m.KDV3, m.KDV4, m.KDV5) = (g.Kdv1, g.Kdv2, g.Kdv3, g.Kdv4, g.Kdv5);
        m.GuncellemeZamani = DateTime.Now;
        var l = new EvrakDetay
        {
            ID = s.YeniId(), MasterID = m.ID, SiraNo = v.EvrakSatirlari.Count(x => x.MasterID == m.ID) + 1, StokKodu = g.StokKodu, BirimKodu = g.BirimKodu, Miktar = g.Miktar, Fiyat = g.Fiyat,
            KdvOrani = g.SatirKdvOrani, Iskonto1 = g.Iskonto1, Iskonto2 = g.Iskonto2, Iskonto3 = g.Iskonto3, Iskonto4 = g.Iskonto4, Iskontom = g.IskontoM, DepoKodu = depo, HedefDepo = hedef,
            KosulKodu = g.KosulKodu ?? "", DetayGuid = g.DetayGuid, MasterGuid = g.MasterGuid, Aciklama = g.Aciklama, KayitZamani = DateTime.Now
        };
        v.EvrakSatirlari.Add(l);
        return new { Message = "Evrak satırı kaydedildi.", KeyFieldValue = l.ID.ToString() };
    }

    static IResult Sil(SirketVerisi v, EvrakMaster m)
    {
        if (m == null) return Results.Ok();   // a document never saved has nothing to undo
        var satirlar = v.EvrakSatirlari.Where(l => l.MasterID == m.ID).ToList();
        if ((Kilit(m) ?? (satirlar.Any(l => l.TeslimMiktar > 0) ? "Teslimatı başlamış sipariş silinemez." : null)) is { } hata) return Results.Text(hata, statusCode: 400);
        foreach (var l in satirlar) SiparisIade(v, l);
        v.EvrakSatirlari.RemoveAll(l => l.MasterID == m.ID);
        v.Evraklar.Remove(m);
        return Results.Ok();
    }

    static IResult SatirSil(SirketVerisi v, EvrakDetay l)
    {
        var m = v.Evraklar.First(e => e.ID == l.MasterID);
        if ((Kilit(m) ?? (l.TeslimMiktar > 0 ? "Teslimatı başlamış satır silinemez." : null)) is { } hata) return Results.Text(hata, statusCode: 400);
        SiparisIade(v, l);
        v.EvrakSatirlari.Remove(l);
        return Results.Ok();
    }

    // A line shipped from an order gives its quantity back to the order line when it is deleted.
    static void SiparisIade(SirketVerisi v, EvrakDetay l)
    {
        if (v.EvrakSatirlari.FirstOrDefault(x => x.ID == l.SiparisDetayID && l.SiparisDetayID != 0) is { } siparis) siparis.TeslimMiktar -= l.Miktar;
    }

    public static JsonObject MasterJson(SirketVerisi v, EvrakMaster m)
    {
        var o = JsonSerializer.SerializeToNode(m, ApiHost.Json).AsObject();
        var satirlar = v.EvrakSatirlari.Where(l => l.MasterID == m.ID).ToList();
        double Kdv(EvrakDetay l) => MusteriApi.SatirTutari(l) * l.KdvOrani / 100;
        var ara = satirlar.Sum(MusteriApi.SatirTutari);
        var kdv = satirlar.Sum(Kdv);
        o["Unvan"] = v.MusteriBul(m.MusteriKodu)?.UNVAN ?? "";
        o["MusteriAdi"] = o["Unvan"]?.DeepClone();
        o["DovizTipi"] = m.DovizKodu;
        o["IskontosuzAraToplam"] = satirlar.Sum(l => l.Miktar * l.Fiyat);
        o["UrunIskontosuToplami"] = satirlar.Sum(l => l.Miktar * l.Fiyat - MusteriApi.SatirTutari(l));
        o["AraToplam"] = ara;
        o["KDVTutari"] = kdv;
        o["GenelToplam"] = ara + kdv;
        o["KalemAdedi"] = satirlar.Count;
        var oranlar = new[] { m.KDV1, m.KDV2, m.KDV3, m.KDV4, m.KDV5 };
        for (var i = 0; i < 5; i++) o[$"KDV{i + 1}Toplami"] = satirlar.Where(l => l.KdvOrani == oranlar[i]).Sum(Kdv);
        return o;
    }

    public static List<JsonObject> Satirlar(SirketVerisi v, EvrakMaster m) => v.EvrakSatirlari.Where(l => l.MasterID == m.ID).OrderBy(l => l.SiraNo).Select(l =>
    {
        var o = JsonSerializer.SerializeToNode(l, ApiHost.Json).AsObject();
        var net = MusteriApi.SatirTutari(l);
        o["StokAdi"] = v.StokBul(l.StokKodu)?.STOKADI ?? "";
        o["EvrakSeri"] = m.EvrakSeri; o["EvrakSira"] = m.EvrakSira; o["FisNo"] = m.FisNo; o["MusteriKodu"] = m.MusteriKodu;
        o["Tarih"] = m.Tarih; o["TeslimTarihi"] = m.TeslimTarihi; o["OdemeTarihi"] = m.OdemeTarihi; o["PlasiyerKodu"] = m.PlasiyerKodu;
        o["Tipi"] = m.Tipi; o["GirisCikisTipi"] = m.GirisCikisTipi; o["EvrakTipi"] = m.EvrakTipi; o["NormalIade"] = m.NormalIade;
        o["OdemeTipi"] = m.OdemeTipi; o["DovizTipi"] = m.DovizKodu; o["DovizKodu"] = m.DovizKodu; o["DovizKuru"] = m.DovizKuru; o["OzelKod"] = m.OzelKod;
        o["Iptal"] = m.Iptal; o["Aktarildi"] = m.Aktarildi; o["YazdirmaSayisi"] = m.YazdirmaSayisi;
        o["BirimFiyat"] = l.Fiyat; o["IskontoToplami"] = l.Miktar * l.Fiyat - net; o["AraToplam"] = net;
        o["KdvToplami"] = net * l.KdvOrani / 100; o["GenelToplam"] = net * (1 + l.KdvOrani / 100);
        return o;
    }).ToList();
}
