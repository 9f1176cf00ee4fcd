// Stand-in for the ERP back end: reports (api/Rapor/*), rows taken from the stored documents, payments, visits and
// stock over the asked dates. One row shape per endpoint that every reader of it can read.
using System.Text.Json.Nodes;

namespace ApiServer;

public static class RaporApi
{
    public static void Map(WebApplication app)
    {
        // Document reports: masters of one kind whose date falls in the range.
        var evrak = new Dictionary<string, Func<EvrakMaster, bool>>
        {
            ["GetFaturaRaporu"] = m => m.EvrakTipi == "FATURA" && m.Tipi == "SATIS" && m.NormalIade == "NORMAL",
            ["GetSatisIadeFaturaRaporu"] = m => m.EvrakTipi == "FATURA" && m.Tipi == "SATIS" && m.NormalIade == "IADE",
            ["GetAlisIadeFaturaRaporu"] = m => m.EvrakTipi == "FATURA" && m.Tipi == "ALIS" && m.NormalIade == "IADE",
            ["GetIrsaliyeRaporu"] = m => m.EvrakTipi == "IRSALIYE",
            ["GetSiparisRaporu"] = m => m.EvrakTipi == "SIPARIS",
            ["GetTeklifRaporu"] = m => m.EvrakTipi == "TEKLIF",
        };
        foreach (var (yol, secim) in evrak)
            app.MapGet("api/Rapor/" + yol, (HttpRequest r, Store s) => s.Run(r, (v, k) =>
                Evraklar(v, k, r).Where(secim).Select(m => EvrakApi.MasterJson(v, m)).ToList()));

        // Vehicle loading: transfers into the vehicle depot; unloading: transfers out of it.
        foreach (var (yol, giris) in new[] { ("GetAracYuklemeRaporu", true), ("GetAracBosaltmaRaporu", false) })
            app.MapGet("api/Rapor/" + yol, (HttpRequest r, Store s) => s.Run(r, (v, k) =>
                Evraklar(v, k, r).Where(m => m.EvrakTipi == "DEPOTRANSFER" && Store.Depo(giris ? m.HedefDepoKodu : m.DepoKodu) == Store.Depo(r.Q("depoKodu")))
                    .Select(m => EvrakApi.MasterJson(v, m)).ToList()));

        foreach (var (yol, tipler) in new[] { ("GetTahsilatRaporu", "TAHSILAT"), ("GetMasrafRaporu", "MASRAF"), ("GetTahsilatMasrafRaporu", "TAHSILAT MASRAF") })
            app.MapGet("api/Rapor/" + yol, (HttpRequest r, Store s) => s.Run(r, (v, k) =>
                Tahsilatlar(v, k, r).Where(t => tipler.Split(' ').Contains(t.EVRAKTIPI)).Select(t => TahsilatSatiri(v, t)).ToList()));

        // Sales and payments: one row per sales invoice (Borc for NORMAL, Alacak for IADE) and per collection.
        app.MapGet("api/Rapor/GetSatisTahsilatRaporu", (HttpRequest r, Store s) => s.Run(r, (v, k) =>
            Evraklar(v, k, r).Where(m => m.EvrakTipi == "FATURA" && m.Tipi == "SATIS").Select(m =>
            {
                var o = EvrakApi.MasterJson(v, m);
                var tutar = o["GenelToplam"]!.GetValue<double>();
                o["EvrakSiraNo"] = m.EvrakSira; o["HareketTuru"] = m.NormalIade == "IADE" ? "A" : "B";
                o["Borc"] = m.NormalIade == "IADE" ? 0 : tutar; o["Alacak"] = m.NormalIade == "IADE" ? tutar : 0; o["KasaKodu"] = "";
                o["Enlem"] = m.Enlem ?? 0; o["Boylam"] = m.Boylam ?? 0;   // non-null numbers in TahsilatRaporuModel
                return (m.Tarih, o);
            }).Concat(Tahsilatlar(v, k, r).Where(t => t.EVRAKTIPI == "TAHSILAT").Select(t => (t.TARIH, TahsilatSatiri(v, t))))
            .OrderBy(x => x.Item1).Select(x => x.Item2).ToList()));

        app.MapGet("api/Rapor/GetZiyaretRaporu", (HttpRequest r, Store s) => s.Run(r, (v, k) =>
        {
            var (bas, son) = Aralik(r);
            return v.Ziyaretler.Where(z => Benim(k, z.PLASIYERKODU, z.KAYITEDEN) && z.TARIH >= bas && z.TARIH < son).OrderBy(z => z.TARIH).Select(z =>
            {
                var o = System.Text.Json.JsonSerializer.SerializeToNode(z, ApiHost.Json)!.AsObject();
                o["UNVAN"] = v.MusteriBul(z.MUSTERIKODU)?.UNVAN ?? "";
                return o;
            }).ToList();
        }));

        // Stock on hand in one depot now, one row per stock that is not zero there.
        app.MapGet("api/Rapor/GetDepoStokRaporu", (HttpRequest r, Store s) => s.Run(r, (v, k) =>
        {
            var depo = Store.Depo(r.Q("depoKodu"));
            return v.Stoklar.Select(x => new
            {
                StokKodu = x.STOKKODU, StokAdi = x.STOKADI, Miktar = Math.Round(v.DepodakiMiktar(x.STOKKODU, depo, DateTime.Now), 4), BirimKodu = x.STOKSEVIYESIBIRIMI,
                DepoKodu = int.TryParse(depo, out var d) ? d : 0, DepoAdi = v.Depolar.FirstOrDefault(p => Store.Depo(p.DEPOKODU) == depo)?.DEPOADI ?? ""
            }).Where(x => x.Miktar != 0).ToList();
        }));
    }

    // The range of days asked: from the start day's midnight to the end of the end day (the app sends 23:59:00).
    static (DateTime, DateTime) Aralik(HttpRequest r) =>
        (ApiHost.Tarih(r.Q("baslangicTarihi"), DateTime.MinValue).Date, ApiHost.Tarih(r.Q("bitisTarihi"), DateTime.MaxValue.AddDays(-2)).Date.AddDays(1));

    // A manager sees every salesperson's records, the others their own.
    static bool Benim(Kullanici k, string plasiyer, string kayitEden) =>
        k == null || k.Yonetici == 1 || string.Equals(plasiyer, k.KullaniciAdi, StringComparison.OrdinalIgnoreCase) || string.Equals(kayitEden, k.KullaniciAdi, StringComparison.OrdinalIgnoreCase);

    static IEnumerable<EvrakMaster> Evraklar(SirketVerisi v, Kullanici k, HttpRequest r)
    {
        var (bas, son) = Aralik(r);
        return v.Evraklar.Where(m => Benim(k, m.PlasiyerKodu, m.KayitEden) && m.Tarih >= bas && m.Tarih < son).OrderBy(m => m.Tarih).ThenBy(m => m.EvrakSeri).ThenBy(m => m.EvrakSira);
    }

    static IEnumerable<TahsilatMasraf> Tahsilatlar(SirketVerisi v, Kullanici k, HttpRequest r)
    {
        var (bas, son) = Aralik(r);
        return v.Tahsilatlar.Where(t => !t.IPTAL && Benim(k, t.PLASIYERKODU, null) && t.TARIH >= bas && t.TARIH < son).OrderBy(t => t.TARIH);
    }

    // A payment as TahsilatRaporuModel, with the master names (EvrakSira, Tipi, GenelToplam) the sales+payments list reads.
    static JsonObject TahsilatSatiri(SirketVerisi v, TahsilatMasraf t)
    {
        var m = v.MusteriBul(t.MUSTERIKODU);
        var a = m?.ADRESLER.FirstOrDefault();
        return new JsonObject
        {
            ["ID"] = t.ID, ["MusteriKodu"] = t.MUSTERIKODU, ["Unvan"] = m?.UNVAN ?? "", ["Adres"] = a?.ADRES ?? "", ["Il"] = a?.IL ?? "", ["Ilce"] = a?.ILCE ?? "",
            ["HareketTuru"] = t.HAREKETTURU, ["Tarih"] = t.TARIH, ["VadeTarihi"] = t.VADETARIHI, ["FisNo"] = t.FISNO, ["EvrakSeri"] = t.EVRAKSERI,
            ["EvrakSiraNo"] = t.EVRAKSIRANO, ["EvrakSira"] = t.EVRAKSIRANO, ["Tipi"] = t.EVRAKTIPI, ["EvrakTipi"] = t.EVRAKTIPI, ["NormalIade"] = t.NORMALIADE,
            ["Aciklama"] = t.ACIKLAMA, ["Borc"] = t.BORC, ["Alacak"] = t.ALACAK, ["GenelToplam"] = t.BORC > 0 ? t.BORC : t.ALACAK, ["AraToplam"] = t.BORC > 0 ? t.BORC : t.ALACAK,
            ["DovizTipi"] = t.DOVIZTIPI, ["KasaKodu"] = t.KASAKODU, ["Enlem"] = t.ENLEM ?? 0, ["Boylam"] = t.BOYLAM ?? 0,
            ["Banka"] = t.BANKA, ["Sube"] = t.SUBE, ["CekNo"] = t.CEKNO, ["CekVade"] = t.VADE, ["AdresNo"] = 0, ["YazdirmaSayisi"] = t.YAZDIRMASAYISI,
        };
    }
}
