// Stand-in for the ERP back end: campaigns. The active list, and per document family (orders, invoices, delivery notes,
// transfers) the campaign's status on a document, its eligibility, its removal and the quantity/subtotal it rests on.
// A campaign is applied when the document holds a line whose KosulKodu is the campaign code.
using System.Text.Json;
using System.Text.Json.Nodes;

namespace ApiServer;

public static class KampanyaApi
{
    static readonly Dictionary<string, string> Aileler = new()
    { ["Siparis"] = "SIPARIS", ["Fatura"] = "FATURA", ["Irsaliye"] = "IRSALIYE", ["DepoTransfer"] = "DEPOTRANSFER" };

    public static void Map(WebApplication app)
    {
        app.MapGet("api/Kampanya/GetAktifKampanyalar", (HttpRequest r, Store s) => s.Run(r, (v, k) =>
            Aktifler(v, r.Q("musteriKodu"), r.Q("sektorKodu")).Select(c =>
            {
                var o = JsonSerializer.SerializeToNode(c, ApiHost.Json).AsObject();
                o["StokAdiUrun"] = v.StokBul(c.StokKoduUrun)?.STOKADI ?? "";
                o["StokAdiHediye"] = v.StokBul(c.StokKoduHediye)?.STOKADI ?? "";
                o["KategoriIsmi"] = v.Kategoriler.FirstOrDefault(x => x.KATEGORIKODU == c.KategoriKodu)?.KATEGORIADI ?? "";
                return o;
            }).ToList()));
        foreach (var (aile, tip) in Aileler)
        {
            var yol = "api/Kampanya/";
            app.MapGet(yol + "KontrolKampanyaDurumu" + aile, (HttpRequest r, Store s) => s.Run(r, (v, k) =>
                new Dictionary<string, string> { ["Durum"] = KampanyaSatirlari(v, r, tip).Any() ? "Kaldır" : "Uygula" }));
            app.MapGet(yol + "KontrolKampanyaUygunluk" + aile, (HttpRequest r, Store s) => s.Run(r, (v, k) =>
            {
                var c = Aktifler(v, r.Q("musteriKodu"), r.Q("sektorKodu")).FirstOrDefault(x => x.KampanyaKodu == r.Q("kampanyaKodu"));
                var uygun = c is { MiktarUrun: > 0 } && !KampanyaSatirlari(v, r, tip).Any() && Satirlar(v, r, tip).Any(l => l.KosulKodu == "" && Kapsar(v, c, l.StokKodu));
                return new
                {
                    IsUygulanabilir = uygun,
                    HediyeBilgisi = c == null ? null : new
                    {
                        c.KampanyaKodu, c.StokKoduUrun, c.StokKoduHediye, MiktarUrun = c.MiktarUrun ?? 0, BirimKoduKoduUrun = Birim(v, c.StokKoduUrun, c.BirimUrunAdi),
                        MiktarHediye = c.MiktarHediye ?? 0, BirimKoduKoduHediye = Birim(v, c.StokKoduHediye, c.BirimHediyeAdi), Iskonto = c.Iskonto ?? 0, c.KampanyaTipi
                    }
                };
            }));
            app.MapDelete(yol + "KampanyaKaldir" + aile, (HttpRequest r, Store s) => s.Run(r, (v, k) =>
            {
                var m = Bul(v, r, tip);
                if (m != null && (m.YazdirmaSayisi > 0 || m.Aktarildi || m.Iptal)) return Results.Text("Yazdırılmış, aktarılmış ya da iptal edilmiş evrakta kampanya kaldırılamaz.", statusCode: 400);
                var silinen = KampanyaSatirlari(v, r, tip).ToList();
                v.EvrakSatirlari.RemoveAll(silinen.Contains);
                return new Dictionary<string, bool> { ["isKaldirildi"] = silinen.Count > 0 };
            }));
            app.MapGet(yol + "GetEvraktakiMiktar" + aile, (HttpRequest r, Store s) => s.Run(r, (v, k) =>
                new Dictionary<string, double> { ["miktar"] = Kapsanan(v, r, tip).Sum(l => l.Miktar) }));
            app.MapGet(yol + "GetEvraktakiAraToplam" + aile, (HttpRequest r, Store s) => s.Run(r, (v, k) =>
                new Dictionary<string, double> { ["araToplam"] = Kapsanan(v, r, tip).Sum(MusteriApi.SatirTutari) }));
        }
    }

    // Active today, and open to everyone or to this customer / sector (the stored customer's sector when it is known).
    static IEnumerable<Kampanya> Aktifler(SirketVerisi v, string musteri, string sektor)
    {
        sektor = v.MusteriBul(musteri)?.SEKTORKODU is { Length: > 0 } ms ? ms : sektor;
        var bugun = DateTime.Now;
        return v.Kampanyalar.Where(c => c.Aktif != false && (c.BaslangicTarihi ?? DateTime.MinValue) <= bugun && bugun <= (c.BitisTarihi ?? DateTime.MaxValue)
            && (c.MusteriKodu == "" || c.MusteriKodu == musteri) && (c.SektorKodu == "" || c.SektorKodu == sektor));
    }

    // The document by family, series and number; tipi (SATIS/ALIS) narrows it only when it is one of those.
    static EvrakMaster Bul(SirketVerisi v, HttpRequest r, string tip) => v.Evraklar.FirstOrDefault(e => e.EvrakTipi == tip
        && e.EvrakSeri == r.Q("evrakSeri") && e.EvrakSira.ToString() == r.Q("evrakSira")
        && r.Q("tipi").ToUpperInvariant() is var t && (t is not ("SATIS" or "ALIS") || t == e.Tipi));

    static IEnumerable<EvrakDetay> Satirlar(SirketVerisi v, HttpRequest r, string tip) =>
        Bul(v, r, tip) is { } m ? v.EvrakSatirlari.Where(l => l.MasterID == m.ID) : [];

    static IEnumerable<EvrakDetay> KampanyaSatirlari(SirketVerisi v, HttpRequest r, string tip) =>
        Satirlar(v, r, tip).Where(l => l.KosulKodu != "" && l.KosulKodu == r.Q("kampanyaKodu"));

    // Non-campaign lines of the asked stock, or, for a category campaign asked without a stock, of the campaign's category.
    static IEnumerable<EvrakDetay> Kapsanan(SirketVerisi v, HttpRequest r, string tip)
    {
        var c = v.Kampanyalar.FirstOrDefault(x => x.KampanyaKodu == r.Q("kampanyaKodu"));
        var stok = r.Q("stokKodu");
        return Satirlar(v, r, tip).Where(l => l.KosulKodu == "" && (stok != "" ? l.StokKodu == stok : c != null && Kapsar(v, c, l.StokKodu)));
    }

    static bool Kapsar(SirketVerisi v, Kampanya c, string stokKodu) => c.KategoriMi == true
        ? v.StokBul(stokKodu) is { } x && c.KategoriKodu != "" && new[] { x.ANAKATEGORIKODU, x.ALTKATEGORIKODU1, x.ALTKATEGORIKODU2 }.Contains(c.KategoriKodu)
        : c.StokKoduUrun == stokKodu;

    // The campaign names its units by name; documents carry unit codes.
    static string Birim(SirketVerisi v, string stokKodu, string ad) =>
        v.Birimler(stokKodu).FirstOrDefault(u => string.Equals(u.BIRIMADI, ad, StringComparison.OrdinalIgnoreCase) || u.BIRIMKODU == ad)?.BIRIMKODU
        ?? v.StokBul(stokKodu)?.STOKSEVIYESIBIRIMI ?? "";
}
