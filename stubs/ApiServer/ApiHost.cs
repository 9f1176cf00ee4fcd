// Stand-in for the ERP back end: host set-up and the request helpers every resource file uses.
using System.Globalization;
using System.Reflection;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Unicode;

namespace ApiServer;

public static class ApiHost
{
    public static readonly JsonSerializerOptions Json = Ayarla(new JsonSerializerOptions(JsonSerializerDefaults.Web));

    static JsonSerializerOptions Ayarla(JsonSerializerOptions o)
    {
        o.PropertyNamingPolicy = null;
        o.DictionaryKeyPolicy = null;
        o.Encoder = JavaScriptEncoder.Create(UnicodeRanges.All);
        return o;
    }

    public static WebApplication Create(string[] args, string seedPath = null)
    {
        var b = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
        b.Services.ConfigureHttpJsonOptions(o => Ayarla(o.SerializerOptions));
        b.Services.AddSingleton(Store.Load(seedPath ?? Path.Combine(AppContext.BaseDirectory, "seed.json")));
        var app = b.Build();
        foreach (var t in typeof(ApiHost).Assembly.GetTypes())
            t.GetMethod("Map", BindingFlags.Public | BindingFlags.Static, [typeof(WebApplication)])?.Invoke(null, [app]);
        return app;
    }

    public static string Q(this HttpRequest r, params string[] names)
    {
        foreach (var n in names)
            if (r.Query[n].ToString() is var v && v != "") return v;
        return "";
    }

    static string Kimlik(HttpRequest r, string name, string yedek) =>
        r.Q(name) is var v && v != "" ? v : r.Headers[name].ToString() is var h && h != "" ? h : yedek ?? "";

    public static IResult Run(this Store s, HttpRequest r, Func<SirketVerisi, Kullanici, object> f, string sirket = null, string kullanici = null, string lisans = null)
    {
        sirket = Kimlik(r, "sirketAdi", sirket);
        kullanici = Kimlik(r, "kullaniciAdi", kullanici);
        lisans = Kimlik(r, "lisansNumarasi", lisans);
        lock (s.Lock)
        {
            var v = s.Of(sirket);
            if (v == null) return Results.Text("Şirket bulunamadı.", statusCode: 400);
            var k = v.KullaniciBul(kullanici);
            if (kullanici != "" && (k == null || k.Aktif == 0)) return Results.Text("Kullanıcı bulunamadı.", statusCode: 401);
            if (k != null && lisans != "" && lisans != k.LisansNumarasi) return Results.Text("Lisans numarası geçersiz.", statusCode: 401);
            var o = f(v, k);
            return o as IResult ?? Results.Json(o);
        }
    }

    public static IResult Sayi(double d) => Results.Text(Math.Round(d, 4).ToString(CultureInfo.InvariantCulture));

    public static DateTime Tarih(string s, DateTime yoksa) =>
        DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d : yoksa;
}
