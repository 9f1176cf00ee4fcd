// Stand-in for the ERP back end: the quotation report (api/Rapor/GetTeklifRaporu), the stored quotations of the user
// (all users' for a manager) dated in the asked range, as master rows with their totals.
namespace ApiServer;

public static class RaporTeklifApi
{
    public static void Map(WebApplication app) =>
        app.MapGet("api/Rapor/GetTeklifRaporu", (HttpRequest r, Store s) => s.Run(r, (v, k) =>
        {
            var bas = ApiHost.Tarih(r.Q("baslangicTarihi"), DateTime.MinValue).Date;
            var bit = ApiHost.Tarih(r.Q("bitisTarihi"), DateTime.Today).Date.AddDays(1);
            return v.Evraklar.Where(e => e.EvrakTipi == "TEKLIF" && e.Tarih >= bas && e.Tarih < bit
                    && (k == null || k.Yonetici == 1 || e.KayitEden == k.KullaniciAdi || e.PlasiyerKodu == k.KullaniciAdi))
                .OrderBy(e => e.Tarih).ThenBy(e => e.EvrakSeri).ThenBy(e => e.EvrakSira).Select(e => EvrakApi.MasterJson(v, e)).ToList();
        }));
}
