// Stand-in for the ERP back end: the open orders that order shipment (SATIS) and goods receipt (ALIS) start from.
// An order is open while one of its lines has less delivered (TeslimMiktar) than ordered; shipments raise
// TeslimMiktar through api/Fatura/EvrakKaydetSiparisSevk (Evrak.cs).
namespace ApiServer;

public static class SiparisSevkApi
{
    public static void Map(WebApplication app)
    {
        app.MapGet("api/Rapor/GetSiparisRaporuSiparisSevk", (HttpRequest r, Store s) => s.Run(r, (v, k) =>
        {
            var bas = ApiHost.Tarih(r.Q("baslangicTarihi"), DateTime.MinValue).Date;
            var son = ApiHost.Tarih(r.Q("bitisTarihi"), DateTime.MaxValue.AddDays(-1)).Date.AddDays(1);
            return v.Evraklar.Where(m => m.EvrakTipi == "SIPARIS" && !m.Iptal && m.Onayli && m.Tarih >= bas && m.Tarih < son
                    && (r.Q("tipi") is var t && (t == "" || t == m.Tipi))
                    && (k == null || k.Yonetici != 0 || m.KayitEden == k.KullaniciAdi || v.MusteriBul(m.MusteriKodu)?.PLASIYERKODU == k.KullaniciAdi)
                    && v.EvrakSatirlari.Any(l => l.MasterID == m.ID && l.Miktar - l.TeslimMiktar > 1e-9))
                .OrderBy(m => m.Tarih).ThenBy(m => m.EvrakSeri).ThenBy(m => m.EvrakSira).Select(m => EvrakApi.MasterJson(v, m)).ToList();
        }));
    }
}
