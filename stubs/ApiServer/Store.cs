// Stand-in for the ERP back end: the in-memory store, loaded from seed.json, partitioned by company code.
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace ApiServer;

public class Store
{
    public readonly object Lock = new();
    public static readonly CultureInfo Tr = CultureInfo.GetCultureInfo("tr-TR");
    public string Versiyon { get; set; } = "";
    public List<Sirket> Sirketler { get; set; } = new();
    public Dictionary<string, SirketVerisi> Veri { get; set; } = new();
    public long SonId { get; set; } = 1000;

    public long YeniId() => ++SonId;
    public SirketVerisi Of(string sirketKodu) => sirketKodu != null && Veri.TryGetValue(sirketKodu, out var v) ? v : null;

    public static Store Load(string path)
    {
        var s = JsonSerializer.Deserialize<Store>(File.ReadAllText(path), ApiHost.Json);
        foreach (var v in s.Veri.Values)
            foreach (var u in v.StokBirimleri)
            {
                if (u.BIRIMADI == "") u.BIRIMADI = v.AnaBirimler.FirstOrDefault(a => a.BIRIMKODU == u.BIRIMKODU)?.BIRIMADI ?? u.BIRIMKODU;
                if (u.USTBIRIMKODU == "" && v.StokBul(u.STOKKODU)?.STOKSEVIYESIBIRIMI is { } ana && ana != u.BIRIMKODU) u.USTBIRIMKODU = ana;
            }
        return s;
    }

    public static string Hash(string sifre) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(sifre ?? "")));
    public static bool Icerir(string metin, string parca) => Tr.CompareInfo.IndexOf(metin ?? "", parca ?? "", CompareOptions.IgnoreCase) >= 0;
    public static string Depo(string kod) => int.TryParse(kod, out var i) ? i.ToString() : kod ?? "";
}

public class SirketVerisi
{
    public Dictionary<string, Dictionary<string, JsonElement>> Profiller { get; set; } = new();
    public List<Kullanici> Kullanicilar { get; set; } = new();
    public List<Stok> Stoklar { get; set; } = new();
    public List<StokBirim> StokBirimleri { get; set; } = new();
    public List<AnaBirim> AnaBirimler { get; set; } = new();
    public List<Kategori> Kategoriler { get; set; } = new();
    public List<StokFiyat> Fiyatlar { get; set; } = new();
    public List<Doviz> Dovizler { get; set; } = new();
    public List<OdemeTipi> OdemeTipleri { get; set; } = new();
    public List<Kasa> Kasalar { get; set; } = new();
    public List<OzelKod> OzelKodlar { get; set; } = new();
    public List<Iskonto> Iskontolar { get; set; } = new();
    public List<Depo> Depolar { get; set; } = new();
    public List<StokAcilis> StokAcilislari { get; set; } = new();
    public List<Musteri> Musteriler { get; set; } = new();
    public List<Rota> Rotalar { get; set; } = new();
    public List<Kampanya> Kampanyalar { get; set; } = new();
    public List<EvrakMaster> Evraklar { get; set; } = new();
    public List<EvrakDetay> EvrakSatirlari { get; set; } = new();
    public List<TahsilatMasraf> Tahsilatlar { get; set; } = new();
    public List<Sayim> Sayimlar { get; set; } = new();
    public List<Ziyaret> Ziyaretler { get; set; } = new();
    public List<Hatirlatma> Hatirlatmalar { get; set; } = new();
    public List<Mesaj> Mesajlar { get; set; } = new();
    public List<Imza> Imzalar { get; set; } = new();

    public Kullanici KullaniciBul(string ad) => Kullanicilar.FirstOrDefault(k => string.Equals(k.KullaniciAdi, ad, StringComparison.OrdinalIgnoreCase));
    public Stok StokBul(string kod) => Stoklar.FirstOrDefault(x => x.STOKKODU == kod);
    public Musteri MusteriBul(string kod) => Musteriler.FirstOrDefault(m => m.MUSTERIKODU == kod);
    public List<StokBirim> Birimler(string stokKodu) => StokBirimleri.Where(u => u.STOKKODU == stokKodu).OrderBy(u => u.SIRANO).ToList();
    public double Kur(string doviz) => Dovizler.FirstOrDefault(d => d.ADI == doviz || d.KODU == doviz)?.KUR ?? 1;
    public double Katsayi(string stokKodu, string birim) => Birimler(stokKodu).FirstOrDefault(u => u.BIRIMKODU == birim) is { PAY: > 0 } u ? u.PAYDA / u.PAY : 1;

    public double DepodakiMiktar(string stokKodu, string depo, DateTime tarih)
    {
        depo = Store.Depo(depo);
        var q = StokAcilislari.Where(a => a.STOKKODU == stokKodu && Store.Depo(a.DEPOKODU) == depo && a.TARIH <= tarih).Sum(a => a.MIKTAR);
        foreach (var l in EvrakSatirlari.Where(l => l.StokKodu == stokKodu))
            if (Evraklar.FirstOrDefault(m => m.ID == l.MasterID) is { Iptal: false } m && m.Tarih <= tarih)
                q += StokYonu(m, l, depo) * l.Miktar;
        return q;
    }

    public static int StokYonu(EvrakMaster m, EvrakDetay l, string depo) => m.EvrakTipi switch
    {
        "DEPOTRANSFER" => (Store.Depo(l.HedefDepo) == depo ? 1 : 0) - (Store.Depo(l.DepoKodu) == depo ? 1 : 0),
        "FATURA" or "IRSALIYE" when Store.Depo(l.DepoKodu) == depo => (m.Tipi == "ALIS") == (m.NormalIade != "IADE") ? 1 : -1,
        _ => 0
    };

    public double Fiyat(string stokKodu, string birim, string doviz, string musteri, bool satis)
    {
        var x = StokBul(stokKodu);
        if (x == null) return 0;
        birim = birim == "" ? x.STOKSEVIYESIBIRIMI : birim;
        doviz = doviz == "" ? "TL" : doviz;
        var f = Fiyatlar.Where(f => f.STOKKODU == stokKodu && f.TIPI == (satis ? "SATIS" : "ALIS") && (f.MUSTERIKODU == "" || f.MUSTERIKODU == musteri))
            .OrderBy(f => (f.MUSTERIKODU == "" ? 4 : 0) + (f.BIRIMKODU == birim ? 0 : 2) + (f.DOVIZKODU == doviz ? 0 : 1)).FirstOrDefault();
        return f == null ? 0 : f.FIYAT / Katsayi(stokKodu, f.BIRIMKODU) * Katsayi(stokKodu, birim) * Kur(f.DOVIZKODU) / Kur(doviz);
    }

    public Dictionary<string, JsonElement> Profil(string kod)
    {
        var p = Profiller.TryGetValue(kod ?? "", out var d) ? d : new();
        var sonuc = p.TryGetValue("Temel", out var t) ? Profil(t.GetString()) : new();
        foreach (var (k, v) in p) if (k != "Temel") sonuc[k] = v;
        return sonuc;
    }

    public JsonObject LoginYaniti(Kullanici k)
    {
        var o = new JsonObject();
        foreach (var (a, v) in Profil(k.ProfilKodu)) o[a] = JsonNode.Parse(v.GetRawText());
        foreach (var (a, v) in JsonSerializer.SerializeToNode(k, ApiHost.Json).AsObject())
            if (a is not ("SifreHash" or "ProfilKodu" or "Seriler")) o[a] = v?.DeepClone();
        o["PlasiyerKodu"] = k.KullaniciAdi;
        return o;
    }
}

public class Sirket
{
    public int Id { get; set; }
    public string SIRKETKODU { get; set; } = ""; public string SirketAdi { get; set; } = ""; public string Unvan { get; set; } = "";
    public string Adres { get; set; } = ""; public string Il { get; set; } = ""; public string Ilce { get; set; } = ""; public string PostaKodu { get; set; } = "";
    public string VergiDairesi { get; set; } = ""; public string VergiNumarasi { get; set; } = ""; public string Telefon { get; set; } = "";
    public string Eposta { get; set; } = ""; public string WebAdresi { get; set; } = ""; public string FaturaLink { get; set; } = "";
    public string DovizTipi { get; set; } = "TL"; public bool Aktif { get; set; } = true; public string Kilitli { get; set; } = "";
    public DateTime? BaslangicTarihi { get; set; } public DateTime? BitisTarihi { get; set; } public DateTime? KayitTarihi { get; set; } public DateTime? GuncellemeTarihi { get; set; }
    public string Versiyon { get; set; } = "";
}

public class Kullanici
{
    public string KullaniciAdi { get; set; } = ""; public string SifreHash { get; set; } = ""; public int Aktif { get; set; } = 1; public string ProfilKodu { get; set; } = "";
    public string LisansNumarasi { get; set; } = ""; public string GpsTakipKodu { get; set; } = ""; public string PlasiyerAdi { get; set; } = "";
    public string PlasiyerCikisDepo { get; set; } = ""; public string PlasiyerIadeDepo { get; set; } = ""; public string PlasiyerSiparisDepo { get; set; } = ""; public string DigerDepolar { get; set; } = "";
    public string KasaKodu { get; set; } = ""; public string KkKasaKodu { get; set; } = ""; public string CekKasaKodu { get; set; } = ""; public string SenetKasaKodu { get; set; } = "";
    public string Plaka { get; set; } = ""; public string Tckn { get; set; } = "";
    public int Yonetici { get; set; } public int TumMusteriler { get; set; } public int MusteriMi { get; set; } public string MusteriKodu { get; set; } = "";
    public string Acilis { get; set; } = ""; public string AcilisMenu { get; set; } = ""; public string AndroidStokMenu { get; set; } = "STOK";
    public Dictionary<string, string> Seriler { get; set; } = new();
    public bool SifreDogru(string sifre) => SifreHash == Store.Hash(sifre);
}

public class Stok
{
    public string STOKKODU { get; set; } = ""; public string STOKADI { get; set; } = ""; public int SATISKDV { get; set; } public string ACIKLAMA { get; set; } = "";
    public string STOKSEVIYESIBIRIMI { get; set; } = ""; public string MARKAKODU { get; set; } = ""; public string URETICIKODU { get; set; } = "";
    public string KAMPANYAKODU { get; set; } = ""; public string ISKONTOKODU { get; set; } = ""; public string KRESIM { get; set; } = "";
    public string ANAKATEGORIKODU { get; set; } = ""; public string ALTKATEGORIKODU1 { get; set; } = ""; public string ALTKATEGORIKODU2 { get; set; } = "";
    public string OZELKOD1 { get; set; } = ""; public string OZELKOD2 { get; set; } = ""; public string OZELKOD3 { get; set; } = ""; public string OZELKOD4 { get; set; } = ""; public string OZELKOD5 { get; set; } = "";
    public string OZELKOD6 { get; set; } = ""; public string OZELKOD7 { get; set; } = ""; public string OZELKOD8 { get; set; } = ""; public string OZELKOD9 { get; set; } = ""; public string OZELKOD10 { get; set; } = "";
    public string KAYITEDEN { get; set; } = ""; public DateTime? KAYITZAMANI { get; set; } public string GUNCELLEYEN { get; set; } = ""; public DateTime? GUNCELLEMEZAMANI { get; set; }
}

public class StokBirim
{
    public string STOKKODU { get; set; } = ""; public string BIRIMKODU { get; set; } = ""; public string BIRIMADI { get; set; } = ""; public string USTBIRIMKODU { get; set; } = "";
    public string BARKOD { get; set; } = ""; public double PAY { get; set; } = 1; public double PAYDA { get; set; } = 1;
    public double? EN { get; set; } public double? BOY { get; set; } public double? YUKSEKLIK { get; set; } public double? AGIRLIK { get; set; } public double? DESI { get; set; } public int SIRANO { get; set; }
}

public class AnaBirim { public string BIRIMKODU { get; set; } = ""; public string BIRIMADI { get; set; } = ""; }
public class Kategori { public string KATEGORIKODU { get; set; } = ""; public string KATEGORIADI { get; set; } = ""; public int SEVIYE { get; set; } = 1; public string USTKATEGORIKODU { get; set; } = ""; }
public class StokFiyat { public string STOKKODU { get; set; } = ""; public string BIRIMKODU { get; set; } = ""; public string DOVIZKODU { get; set; } = "TL"; public string TIPI { get; set; } = "SATIS"; public string MUSTERIKODU { get; set; } = ""; public double FIYAT { get; set; } }
public class Doviz { public string KODU { get; set; } = ""; public string ADI { get; set; } = ""; public double KUR { get; set; } = 1; }
public class OdemeTipi { public string KODU { get; set; } = ""; public string ADI { get; set; } = ""; public bool TAHSILAT { get; set; } }
public class Kasa { public string KODU { get; set; } = ""; public string ADI { get; set; } = ""; public string ODEMETIPI { get; set; } = ""; public string DOVIZKODU { get; set; } = "TL"; }
public class OzelKod { public string MODULKODU { get; set; } = ""; public string KOD { get; set; } = ""; }
public class Iskonto
{
    public string ISKONTOKODU { get; set; } = ""; public string MUSTERIKODU { get; set; } = ""; public string OZELKODU { get; set; } = "";
    public double ISKONTO1 { get; set; } public double ISKONTO2 { get; set; } public double ISKONTO3 { get; set; } public double ISKONTO4 { get; set; } public string ORANTUTAR { get; set; } = "ORAN";
}
public class Depo { public string DEPOKODU { get; set; } = ""; public string DEPOADI { get; set; } = ""; public string SUBEKODU { get; set; } = ""; }
public class StokAcilis { public string DEPOKODU { get; set; } = ""; public string STOKKODU { get; set; } = ""; public double MIKTAR { get; set; } public DateTime TARIH { get; set; } }

public class Musteri
{
    public string MUSTERIKODU { get; set; } = ""; public string UNVAN { get; set; } = ""; public string UNVAN2 { get; set; } = ""; public string PLASIYERKODU { get; set; } = "";
    public string VERGIDAIRESI { get; set; } = ""; public string VERGINUMARASI { get; set; } = ""; public string TCKIMLIKNO { get; set; } = "";
    public string EMAIL { get; set; } = ""; public string WEB { get; set; } = ""; public string GSM { get; set; } = ""; public string ACIKLAMA { get; set; } = ""; public string SIFRE { get; set; } = "";
    public double RISKSINIRI { get; set; } public double TEMINATI { get; set; } public double ISKONTOORANI { get; set; } public double ISKONTOORANI2 { get; set; } public double ISKONTOORANI3 { get; set; } public double VADEORANI { get; set; }
    public string ISKONTOKODU { get; set; } = ""; public string OZELKODU { get; set; } = ""; public string DOVIZTURU { get; set; } = "TL"; public string SEKTORKODU { get; set; } = "";
    public int ORTALAMAVADE { get; set; } public int RESMI { get; set; } public int EFATURA { get; set; } public int EFATURATIPI { get; set; } public int ANACARI { get; set; } public string ANAMUSTERIKODU { get; set; } = "";
    public bool AKTIF { get; set; } = true; public bool SATISDURSUN { get; set; } public double ACILISBAKIYE { get; set; }
    public DateTime? ACILISSAATI { get; set; } public DateTime? KAPANISSAATI { get; set; } public DateTime? TESLIMSAATI { get; set; }
    public List<MusteriAdres> ADRESLER { get; set; } = new();
}

public class MusteriAdres
{
    public int ADRESKODU { get; set; } public string ADRES { get; set; } = ""; public string IL { get; set; } = ""; public string ILCE { get; set; } = ""; public string POSTAKODU { get; set; } = "";
    public double? ENLEM { get; set; } public double? BOYLAM { get; set; }
}

public class Rota { public string PLASIYERKODU { get; set; } = ""; public string MUSTERIKODU { get; set; } = ""; public int ADRESKODU { get; set; } public int SIRANO { get; set; } }

public class Kampanya
{
    public int ID { get; set; } public string KampanyaKodu { get; set; } = ""; public string KampanyaTipi { get; set; } = "BEDELSIZ";
    public string StokKoduUrun { get; set; } = ""; public string BirimUrunAdi { get; set; } = ""; public double? MiktarUrun { get; set; }
    public string StokKoduHediye { get; set; } = ""; public string BirimHediyeAdi { get; set; } = ""; public double? MiktarHediye { get; set; } public double? Iskonto { get; set; } public double? TabanFiyat { get; set; }
    public bool? KategoriMi { get; set; } = false; public string KategoriKodu { get; set; } = ""; public string MusteriKodu { get; set; } = ""; public string SektorKodu { get; set; } = "";
    public bool? Aktif { get; set; } = true; public DateTime? BaslangicTarihi { get; set; } public DateTime? BitisTarihi { get; set; } public string KayitEden { get; set; } = ""; public DateTime? KayitZamani { get; set; }
}

public class EvrakMaster
{
    public long ID { get; set; } public string EvrakSeri { get; set; } = ""; public long EvrakSira { get; set; } public string FisNo { get; set; } = "";
    public string EvrakTipi { get; set; } = ""; public string Tipi { get; set; } = ""; public string GirisCikisTipi { get; set; } = ""; public string NormalIade { get; set; } = "NORMAL";
    public string MusteriKodu { get; set; } = ""; public int AdresNo { get; set; } public string PlasiyerKodu { get; set; } = "";
    public DateTime Tarih { get; set; } public DateTime TeslimTarihi { get; set; } public DateTime OdemeTarihi { get; set; }
    public string DepoKodu { get; set; } = ""; public string HedefDepoKodu { get; set; } = ""; public string DovizKodu { get; set; } = "TL"; public double DovizKuru { get; set; } = 1;
    public string OdemeTipi { get; set; } = ""; public string OzelKod { get; set; } = ""; public string Aciklama { get; set; } = ""; public double? Enlem { get; set; } public double? Boylam { get; set; }
    public double KDV1 { get; set; } = 1; public double KDV2 { get; set; } = 8; public double KDV3 { get; set; } = 10; public double KDV4 { get; set; } = 18; public double KDV5 { get; set; } = 20;
    public int YazdirmaSayisi { get; set; } public bool Aktarildi { get; set; } public bool Iptal { get; set; } public bool Onayli { get; set; } = true;
    public string KayitEden { get; set; } = ""; public DateTime KayitZamani { get; set; } public DateTime GuncellemeZamani { get; set; }
}

public class EvrakDetay
{
    public long ID { get; set; } public long MasterID { get; set; } public int SiraNo { get; set; } public string StokKodu { get; set; } = ""; public string BirimKodu { get; set; } = "";
    public double Miktar { get; set; } public double Fiyat { get; set; } public double KdvOrani { get; set; }
    public double Iskonto1 { get; set; } public double Iskonto2 { get; set; } public double Iskonto3 { get; set; } public double Iskonto4 { get; set; } public double Iskontom { get; set; }
    public string DepoKodu { get; set; } = ""; public string HedefDepo { get; set; } = ""; public string KosulKodu { get; set; } = ""; public double TeslimMiktar { get; set; } public long SiparisDetayID { get; set; }
    public string DetayGuid { get; set; } = ""; public string MasterGuid { get; set; } = ""; public string Aciklama { get; set; } = ""; public DateTime KayitZamani { get; set; }
}

public class TahsilatMasraf
{
    public long ID { get; set; } public string MUSTERIKODU { get; set; } = ""; public DateTime TARIH { get; set; } public DateTime? VADETARIHI { get; set; } public string FISNO { get; set; } = "";
    public string EVRAKSERI { get; set; } = ""; public long EVRAKSIRANO { get; set; } public string EVRAKTIPI { get; set; } = "TAHSILAT"; public string NORMALIADE { get; set; } = "NORMAL"; public string HAREKETTURU { get; set; } = "A";
    public string ACIKLAMA { get; set; } = ""; public string ACIKLAMA2 { get; set; } = ""; public double BORC { get; set; } public double ALACAK { get; set; } public string DOVIZTIPI { get; set; } = "TL"; public string KASAKODU { get; set; } = "";
    public string PLASIYERKODU { get; set; } = ""; public string BANKA { get; set; } = ""; public string SUBE { get; set; } = ""; public string CEKNO { get; set; } = ""; public DateTime? VADE { get; set; }
    public double? ENLEM { get; set; } public double? BOYLAM { get; set; } public string TAKIPNO { get; set; } = ""; public int YAZDIRMASAYISI { get; set; } public bool IPTAL { get; set; } public bool AKTARILDI { get; set; } public DateTime KAYITZAMANI { get; set; }
}

public class Sayim
{
    public long ID { get; set; } public string EVRAKSERI { get; set; } = ""; public string FISNO { get; set; } = ""; public string STOKKODU { get; set; } = ""; public string DEPOKODU { get; set; } = "";
    public double MIKTAR { get; set; } public string BIRIMKODU { get; set; } = ""; public string BARKOD { get; set; } = ""; public string MUSTERIKODU { get; set; } = ""; public string PLASIYERKODU { get; set; } = "";
    public DateTime TARIH { get; set; } public bool AKTARILDI { get; set; } public string SERINO { get; set; } = ""; public string LOTNO { get; set; } = "0"; public double FIYAT { get; set; } public string ADRESKODU { get; set; } = "0";
}

public class Ziyaret
{
    public long ID { get; set; } public DateTime TARIH { get; set; } public string MUSTERIKODU { get; set; } = ""; public string PLASIYERKODU { get; set; } = "";
    public DateTime? BASLANGICSAATI { get; set; } public DateTime? BITISSAATI { get; set; } public float? KM { get; set; } public bool TAMAMLANDIMI { get; set; } public string YETKILIISMI { get; set; } = "";
    public string ACIKLAMA { get; set; } = ""; public bool AKTARILDI { get; set; } public string EVRAKSERI { get; set; } = ""; public string EVRAKSIRA { get; set; } = ""; public string TIPI { get; set; } = ""; public string EVRAKTIPI { get; set; } = "";
    public double? TUTAR { get; set; } public double? ENLEM { get; set; } public double? BOYLAM { get; set; } public string ZIYARETACIKLAMA { get; set; } = ""; public string KAYITEDEN { get; set; } = ""; public DateTime KAYITZAMANI { get; set; }
}

public class Hatirlatma
{
    public long ID { get; set; } public string MUSTERIKODU { get; set; } = ""; public DateTime? TARIH { get; set; } public string ACIKLAMA { get; set; } = ""; public int AKTIF { get; set; } = 1;
    public int TERMINALID { get; set; } public string KAYITEDEN { get; set; } = ""; public string GUNCELLEYEN { get; set; } = ""; public DateTime? GUNCELLEMEZAMANI { get; set; }
}

public class Mesaj { public long Id { get; set; } public string SenderId { get; set; } = ""; public string ReceiverId { get; set; } = ""; public string Content { get; set; } = ""; public string FilePath { get; set; } = ""; public bool IsRead { get; set; } public DateTime Timestamp { get; set; } }

public class Imza
{
    public string EvrakSeri { get; set; } = ""; public long EvrakSira { get; set; } public string EvrakTipi { get; set; } = ""; public string PlasiyerKodu { get; set; } = ""; public string MusteriKodu { get; set; } = "";
    public string ImzaBase64 { get; set; } = ""; public DateTime Tarih { get; set; } public string KayitEden { get; set; } = "";
}
