// Stand-in for the ERP back end: the salesperson's route, route and visit counts, the customer list and reminders.
namespace ApiServer;

public static class RotaApi
{
    public static void Map(WebApplication app)
    {
        app.MapGet("api/Rota/GetRota", (HttpRequest r, Store s) => s.Run(r, (v, k) =>
        {
            var gun = ApiHost.Tarih(r.Q("tarih"), DateTime.Today).Date;
            return v.Rotalar.Where(x => x.PLASIYERKODU == Plasiyer(r, k)).OrderBy(x => x.SIRANO).Select(x =>
            {
                var m = v.MusteriBul(x.MUSTERIKODU);
                var a = m?.ADRESLER.FirstOrDefault(d => d.ADRESKODU == x.ADRESKODU) ?? new MusteriAdres();
                return new
                {
                    x.PLASIYERKODU, x.MUSTERIKODU, UNVAN = m?.UNVAN ?? "", UNVAN2 = m?.UNVAN2 ?? "", a.ADRES, a.IL, a.ILCE, ENLEM = a.ENLEM, BOYLAM = a.BOYLAM,
                    ADRESKODU = x.ADRESKODU.ToString(), SIRANO = (int?)x.SIRANO, BAKIYE = (double?)MusteriApi.Bakiye(v, x.MUSTERIKODU),
                    GIDILDIMI = (int?)(Ziyaretler(v, Plasiyer(r, k), gun).Any(z => z.MUSTERIKODU == x.MUSTERIKODU) ? 1 : 0)
                };
            }).ToList();
        }));
        app.MapGet("api/Rota/GetRotaZiyaretSayilari", (HttpRequest r, Store s) => s.Run(r, (v, k) =>
        {
            var gun = ApiHost.Tarih(r.Q("tarih"), DateTime.Today).Date;
            return new
            {
                rotaSayisi = v.Rotalar.Count(x => x.PLASIYERKODU == Plasiyer(r, k)),
                ziyaretSayisi = Ziyaretler(v, Plasiyer(r, k), gun).Select(z => z.MUSTERIKODU).Distinct().Count()
            };
        }));
        app.MapGet("api/Musteri/GetMusterilerKodUnvan", (HttpRequest r, Store s) => s.Run(r, (v, k) =>
            v.Musteriler.Where(m => m.AKTIF && (k == null || k.TumMusteriler != 0 || m.PLASIYERKODU == k.KullaniciAdi))
                .Select(m => new { m.MUSTERIKODU, m.UNVAN, m.UNVAN2 }).ToList()));
        app.MapGet("api/Hatirlatma/GetHatirlatmalar", (HttpRequest r, Store s) => s.Run(r, (v, k) =>
            v.Hatirlatmalar.Where(h => k == null || h.KAYITEDEN == k.KullaniciAdi).Select(h => new
            {
                h.ID, h.MUSTERIKODU, UNVAN = v.MusteriBul(h.MUSTERIKODU)?.UNVAN ?? "", h.TARIH, h.ACIKLAMA, AKTIF = (int?)h.AKTIF, h.TERMINALID, h.GUNCELLEYEN, h.GUNCELLEMEZAMANI
            }).ToList()));
    }

    static string Plasiyer(HttpRequest r, Kullanici k) => r.Q("plasiyerKodu") is var p && p != "" ? p : k?.KullaniciAdi ?? "";

    static IEnumerable<Ziyaret> Ziyaretler(SirketVerisi v, string plasiyer, DateTime gun) =>
        v.Ziyaretler.Where(z => z.PLASIYERKODU == plasiyer && z.TARIH.Date == gun && z.TIPI != "ARACKM");
}
