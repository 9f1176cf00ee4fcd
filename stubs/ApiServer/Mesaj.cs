// Stand-in for the ERP back end: chat messages between the company's users, reminders, where the salespeople are and
// the route replay.
namespace ApiServer;

public static class MesajApi
{
    public static void Map(WebApplication app)
    {
        app.MapGet("api/Message/GetRecentChats/{userId}", (string userId, HttpRequest r, Store s) => s.Run(r, (v, k) =>
            v.Mesajlar.Where(m => m.SenderId == userId || m.ReceiverId == userId)
                .GroupBy(m => m.SenderId == userId ? m.ReceiverId : m.SenderId).Select(g => g.MaxBy(m => m.Timestamp))
                .OrderByDescending(m => m.Timestamp).Select(m => Json(v, m, userId)).ToList()));
        app.MapGet("api/Message/GetMessages/{receiverId}", (string receiverId, HttpRequest r, Store s) => s.Run(r, (v, k) =>
        {
            var ben = k?.KullaniciAdi ?? "";
            var liste = v.Mesajlar.Where(m => m.SenderId == ben && m.ReceiverId == receiverId || m.SenderId == receiverId && m.ReceiverId == ben).OrderBy(m => m.Timestamp).ToList();
            foreach (var m in liste.Where(m => m.ReceiverId == ben)) m.IsRead = true;
            return liste.Select(m => Json(v, m, ben)).ToList();
        }));
        app.MapPost("api/Message/SendMessage", async (HttpRequest r, Store s) =>
        {
            var f = await r.ReadFormAsync();
            string yol = "";
            if (f.Files["File"] is { } dosya)
            {
                var klasor = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "midetra-files")).FullName;
                yol = Path.Combine(klasor, Guid.NewGuid().ToString("N") + "_" + Path.GetFileName(dosya.FileName));
                await using var o = File.Create(yol);
                await dosya.CopyToAsync(o);
            }
            return s.Run(r, (v, k) =>
            {
                var m = new Mesaj { Id = s.YeniId(), SenderId = f["SenderId"], ReceiverId = f["ReceiverId"], Content = f["MessageContent"], FilePath = yol, Timestamp = DateTime.Now };
                v.Mesajlar.Add(m);
                return Json(v, m, m.SenderId);
            });
        });

        app.MapPost("api/Hatirlatma/AddHatirlatma", (Hatirlatma h, HttpRequest r, Store s) => s.Run(r, (v, k) =>
        {
            h.ID = s.YeniId();
            h.KAYITEDEN = k?.KullaniciAdi ?? "";
            v.Hatirlatmalar.Add(h);
            return new { Message = "Hatırlatma eklendi.", Id = h.ID };
        }));
        app.MapPut("api/Hatirlatma/UpdateHatirlatma", (Hatirlatma h, HttpRequest r, Store s) => s.Run(r, (v, k) =>
        {
            if (v.Hatirlatmalar.FirstOrDefault(x => x.ID.ToString() == r.Q("id")) is not { } eski) return Results.Text("Hatırlatma bulunamadı.", statusCode: 404);
            (eski.MUSTERIKODU, eski.TARIH, eski.ACIKLAMA, eski.AKTIF, eski.GUNCELLEYEN, eski.GUNCELLEMEZAMANI) = (h.MUSTERIKODU, h.TARIH, h.ACIKLAMA, h.AKTIF, h.GUNCELLEYEN, h.GUNCELLEMEZAMANI);
            return Results.Text("Hatırlatma güncellendi.");
        }));
        app.MapDelete("api/Hatirlatma/DeleteHatirlatma", (HttpRequest r, Store s) => s.Run(r, (v, k) =>
            v.Hatirlatmalar.RemoveAll(x => x.ID.ToString() == r.Q("id")) > 0 ? Results.Ok() : Results.Text("Hatırlatma bulunamadı.", statusCode: 404)));

        // The last recorded position of each salesperson: their latest visit with coordinates.
        app.MapGet("api/Plasiyer/GetPlasiyerlerNerede", (HttpRequest r, Store s) => s.Run(r, (v, k) =>
            v.Ziyaretler.Where(z => z.ENLEM != null && z.BOYLAM != null).GroupBy(z => z.PLASIYERKODU).Select(g => g.MaxBy(z => z.BASLANGICSAATI ?? z.TARIH)).Select(z => new
            {
                PlasiyerKodu = z.PLASIYERKODU, PlasiyerAdi = v.KullaniciBul(z.PLASIYERKODU)?.PlasiyerAdi ?? z.PLASIYERKODU, Enlem = z.ENLEM, Boylam = z.BOYLAM,
                MusteriKodu = z.MUSTERIKODU, Unvan = v.MusteriBul(z.MUSTERIKODU)?.UNVAN ?? ""
            }).ToList()));
        app.MapGet("api/Ziyaret/GetZiyaretBetweenDates", (HttpRequest r, Store s) => s.Run(r, (v, k) =>
        {
            DateTime bas = ApiHost.Tarih(r.Q("baslangicTarihi"), DateTime.MinValue), bit = ApiHost.Tarih(r.Q("bitisTarihi"), DateTime.MaxValue);
            return v.Ziyaretler.Where(z => z.PLASIYERKODU == k?.KullaniciAdi && z.ENLEM != null && z.BOYLAM != null)
                .Select(z => (z, t: z.BASLANGICSAATI ?? z.TARIH)).Where(x => x.t >= bas && x.t <= bit).OrderBy(x => x.t)
                .Select(x => new { Enlem = x.z.ENLEM, Boylam = x.z.BOYLAM, Tarih = x.t, MusteriKodu = x.z.MUSTERIKODU, Unvan = v.MusteriBul(x.z.MUSTERIKODU)?.UNVAN ?? "", Aciklama = x.z.ACIKLAMA, EvrakTipi = x.z.EVRAKTIPI })
                .ToList();
        }));
    }

    static object Json(SirketVerisi v, Mesaj m, string ben) => new
    {
        m.Id, m.SenderId, SenderName = v.KullaniciBul(m.SenderId)?.PlasiyerAdi ?? m.SenderId, m.ReceiverId, m.Content, m.FilePath, m.IsRead, m.Timestamp, IsIncoming = m.SenderId != ben
    };
}
