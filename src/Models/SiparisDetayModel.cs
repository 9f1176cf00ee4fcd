/*
 * Order line model in which every member except RowColor and ID is nullable, so partly filled rows
 * keep null for unknown values. The class holds no logic, so totals such as AraToplam, KdvToplami
 * and GenelToplam hold whatever the source supplied and are not computed from Miktar and Fiyat.
 */
namespace MideTra.Models;

public class SiparisDetayModel
{
    /// <summary>
    /// Stored as a colour name string, not a Color, and starts as LightGray until something assigns
    /// another value.
    /// </summary>
    public string RowColor { get; set; } = "LightGray"; // Varsayılan renk
    /// <summary>
    /// Non-nullable int, so a line that never received an ID reads 0.
    /// </summary>
    public int ID { get; set; }
    public string? SatirTipi { get; set; }
    public string? FisNo { get; set; }
    public string? EvrakSeri { get; set; }
    /// <summary>
    /// EvrakSira is a long, which leaves room for sequence values beyond the int range.
    /// </summary>
    public long? EvrakSira { get; set; }
    public string? StokKodu { get; set; }
    public string? StokAdi { get; set; }
    public string? MusteriKodu { get; set; }
    /// <summary>
    /// Tarih, TeslimTarihi and OdemeTarihi are nullable, so an order line can lack any of these
    /// dates.
    /// </summary>
    public DateTime? Tarih { get; set; }
    public DateTime? TeslimTarihi { get; set; }
    public DateTime? OdemeTarihi { get; set; }
    public double? Miktar { get; set; }
    public double? Fiyat { get; set; }
    public double? BirimFiyat { get; set; }
    public string? BirimKodu { get; set; }
    /// <summary>
    /// Iskonto1 to Iskonto4 and Iskontom each pair with a matching Tutar field below, alongside
    /// IskontoToplami; the model does not tie a rate to its amount.
    /// </summary>
    public double? Iskonto1 { get; set; }
    public double? Iskonto2 { get; set; }
    public double? Iskonto3 { get; set; }
    public double? Iskonto4 { get; set; }
    public double? Iskontom { get; set; }
    public string? DepoKodu { get; set; }
    public string? HedefDepo { get; set; }
    public string? PlasiyerKodu { get; set; }
    public int? SiraNo { get; set; }
    public string? Tipi { get; set; }
    public string? GirisCikisTipi { get; set; }
    public double? IadeFiyat { get; set; }
    public double? KdvOrani { get; set; }
    public double? KdvToplami { get; set; }
    public double? AraToplam { get; set; }
    public double? GenelToplam { get; set; }
    public string? Aciklama { get; set; }
    public string? IrsaliyeSeri { get; set; }
    public string? IrsaliyeNo { get; set; }
    public DateTime? IrsaliyeTarihi { get; set; }
    public string? DovizTipi { get; set; }
    public double? DovizKuru { get; set; }
    public double? DovizTutari { get; set; }
    public string? OzelKod { get; set; }
    public string? MuhasebeKodu { get; set; }
    /// <summary>
    /// Three-state flags: null means no value came in, which is distinct from false.
    /// </summary>
    public bool? Iptal { get; set; }
    public bool? Acik { get; set; }
    public bool? Aktarildi { get; set; }
    public double? Iskonto1Tutar { get; set; }
    public double? Iskonto2Tutar { get; set; }
    public double? Iskonto3Tutar { get; set; }
    public double? Iskonto4Tutar { get; set; }
    public double? IskontomTutar { get; set; }
    public double? IskontoToplami { get; set; }
    public DateTime? KayitZamani { get; set; }
    public DateTime? GuncellemeZamani { get; set; }
    public bool? FaturalastiMi { get; set; }
    public bool? MamulMu { get; set; }
    public string? AnaStokKodu { get; set; }
    public bool? UretimKontrol { get; set; }
    public bool? AdsStokIptal { get; set; }
    public bool? KdvDahilMi { get; set; }
    public int? YazdirmaSayisi { get; set; }
    public string? EvrakTipi { get; set; }
    public string? NormalIade { get; set; }
    public int? Zaman { get; set; }
    public string? OdemeTipi { get; set; }
    public string? SevkMusteriKodu { get; set; }
    public double? TeslimMiktar { get; set; }
    public string? SubeKodu { get; set; }
    public string? KampanyaStokKodu { get; set; }
    public double? KampanyaMiktar { get; set; }
    public string? KampanyaBirimKodu { get; set; }
    public string? Kod2 { get; set; }
    public string? DovizKodu { get; set; }
    public double? DovizliFiyat { get; set; }
    public string? KosulKodu { get; set; }
    /// <summary>
    /// Ten RenkAdi and RenkMiktar pairs are stored as numbered flat fields, and name n goes with
    /// amount n.
    /// </summary>
    public string? RenkAdi1 { get; set; }
    public double? RenkMiktar1 { get; set; }
    public string? RenkAdi2 { get; set; }
    public double? RenkMiktar2 { get; set; }
    public string? RenkAdi3 { get; set; }
    public double? RenkMiktar3 { get; set; }
    public string? RenkAdi4 { get; set; }
    public double? RenkMiktar4 { get; set; }
    public string? RenkAdi5 { get; set; }
    public double? RenkMiktar5 { get; set; }
    public string? RenkAdi6 { get; set; }
    public double? RenkMiktar6 { get; set; }
    public string? RenkAdi7 { get; set; }
    public double? RenkMiktar7 { get; set; }
    public string? RenkAdi8 { get; set; }
    public double? RenkMiktar8 { get; set; }
    public string? RenkAdi9 { get; set; }
    public double? RenkMiktar9 { get; set; }
    public string? RenkAdi10 { get; set; }
    public double? RenkMiktar10 { get; set; }
    public int? StokVade { get; set; }
    public string? KampanyaKodu { get; set; }
    public string? IskontoKodu { get; set; }
    public double? OkumaMiktari { get; set; }
    public double? KasaMiktari { get; set; }
    public int? BireBir { get; set; }
    /// <summary>
    /// Miktar2, BirimKodu2 and BirimMiktar2 hold a second quantity alongside Miktar and BirimKodu.
    /// </summary>
    public double? Miktar2 { get; set; }
    public string? BirimKodu2 { get; set; }
    public double? BirimMiktar2 { get; set; }
    public string? TakipNo { get; set; }
    public string? XzRaporu { get; set; }
    public string? KayitEden { get; set; }
    public string? Guncelleyen { get; set; }
    /// <summary>
    /// OTV and OTVToplami are kept apart from KdvOrani and KdvToplami.
    /// </summary>
    public double? OTV { get; set; }
    public double? OTVToplami { get; set; }
    /// <summary>
    /// DetayGuid and MasterGuid are strings, so GUID text is stored as given, without parsing.
    /// </summary>
    public string? DetayGuid { get; set; }
    public string? MasterGuid { get; set; }
    public string? AdresKodu { get; set; }
    public double? RezervMiktar { get; set; }
    public double? DegisimMiktar { get; set; }
}
