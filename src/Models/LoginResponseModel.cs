using System;
namespace MideTra.Models
{
    /// <summary>
    /// Salesperson profile returned at login. Booleans default to false and ints to 0 when a field
    /// is missing, so a missing permission reads as denied.
    /// </summary>
    public class LoginResponseModel
    {
        public string? LisansNumarasi { get; set; }
        public string? GpsTakipKodu { get; set; }
        public string? PlasiyerKodu { get; set; }
        /// <summary>
        /// PlasiyerSifre and YoneticiSifre hold credentials as plain strings; keep them out of logs
        /// and storage.
        /// </summary>
        public string? PlasiyerSifre { get; set; }
        /// <summary>
        /// Aktif is an int, not a bool, so test it for a specific value rather than truthiness.
        /// </summary>
        public int Aktif { get; set; }
        public string? KullaniciAdi { get; set; }
        public string? PlasiyerAdi { get; set; }
        public string? PlasiyerCikisDepo { get; set; }
        public string? PlasiyerIadeDepo { get; set; }
        public string? KasaKodu { get; set; }
        public string? KkKasaKodu { get; set; }
        public string? CekKasaKodu { get; set; }
        public string? SenetKasaKodu { get; set; }
        public string? DigerKasaKodu { get; set; }
        public string? YoneticiSifre { get; set; }
        public bool Satis { get; set; }
        public bool Alis { get; set; }
        public bool Siparis { get; set; }
        public bool Iade { get; set; }
        public bool Tahsilat { get; set; }
        public bool Ziyaret { get; set; }
        public bool Masraf { get; set; }
        public bool NegatifSatis { get; set; }
        public bool FiyataMudahale { get; set; }
        public bool IskontoMudahale { get; set; }
        public bool KampanyaMudahale { get; set; }
        public bool SatisIptal { get; set; }
        public bool SiparisIptal { get; set; }
        public bool TahsilatIptal { get; set; }
        public bool DepoTransferIptal { get; set; }
        public bool SonradanYazdirma { get; set; }
        public bool ZiyaretBarkod { get; set; }
        public bool Rota { get; set; }
        public string? Renk { get; set; }
        /// <summary>
        /// SatirIskLimit switches on the five per-line limits below it, which are whole numbers.
        /// </summary>
        public bool SatirIskLimit { get; set; }
        public int SatirIsk1Limit { get; set; }
        public int SatirIsk2Limit { get; set; }
        public int SatirIsk3Limit { get; set; }
        public int SatirIsk4Limit { get; set; }
        public int SatirIsk5Limit { get; set; }
        /// <summary>
        /// EvrakAltiIskLimit switches on the three document-level limits, matching the three
        /// EvrakAltiIskontoOrani fields in the save request.
        /// </summary>
        public bool EvrakAltiIskLimit { get; set; }
        public int EvrakAltiIsk1Limit { get; set; }
        public int EvrakAltiIsk2Limit { get; set; }
        public int EvrakAltiIsk3Limit { get; set; }
        public string? Acilis { get; set; }
        public bool IkinciBirim { get; set; }
        public bool SeriOkuma { get; set; }
        public bool DepoBirimDegistirme { get; set; }
        public bool SevkDuzenleme { get; set; }
        public bool DinamikDepo { get; set; }
        public int TumMusteriler { get; set; }
        public string? AcilisMenu { get; set; }
        public bool FaturaImza { get; set; }
        public bool SiparisImza { get; set; }
        public bool IrsaliyeImza { get; set; }
        public bool TahsilatImza { get; set; }
        public bool TeslimatImza { get; set; }
        public bool MalGirisFazlaIzin { get; set; }
        public string? GpsTipi { get; set; }
        public string? TerminalModeli { get; set; }
        public string? Yazici1 { get; set; }
        public string? Yazici2 { get; set; }
        public string? Dil { get; set; }
        public bool FaturaOnline { get; set; }
        public bool SiparisOnline { get; set; }
        public bool TahsilatOnline { get; set; }
        public bool GpsOnline { get; set; }
        public string? Lokasyonlar { get; set; }
        public int HizliSatisMenuSayisi { get; set; }
        public string? ComPort1 { get; set; }
        public string? ComPort2 { get; set; }
        /// <summary>
        /// Three groups each combine a balance limit, a condition, a required flag and three
        /// discounts: group 1 is Iskonto1 to 3, group 2 is Iskonto4 to 6, and group 3 is Iskonto7
        /// to 9.
        /// </summary>
        public float IskontoBakiyeLimiti { get; set; }
        public string? IskontoSarti { get; set; }
        public int IskontoZorunlu { get; set; }
        public float Iskonto1 { get; set; }
        public float Iskonto2 { get; set; }
        public float Iskonto3 { get; set; }
        public string? DigerDepolar { get; set; }
        public float IskontoBakiyeLimiti2 { get; set; }
        public string? IskontoSarti2 { get; set; }
        public int IskontoZorunlu2 { get; set; }
        public float Iskonto4 { get; set; }
        public float Iskonto5 { get; set; }
        public float Iskonto6 { get; set; }
        public string? AktarimTipi { get; set; }
        public bool MalCikisFazlaIzin { get; set; }
        public float IskontoBakiyeLimiti3 { get; set; }
        public string? IskontoSarti3 { get; set; }
        public int IskontoZorunlu3 { get; set; }
        public float Iskonto7 { get; set; }
        public float Iskonto8 { get; set; }
        public float Iskonto9 { get; set; }
        public bool UzerineEklensin { get; set; }
        public bool AnaBirim { get; set; }
        public bool FaturaDegistirme { get; set; }
        public bool SiparisDegistirme { get; set; }
        public bool IrsaliyeDegistirme { get; set; }
        public bool DatDegistirme { get; set; }
        public bool TahsilatDegistirme { get; set; }
        public bool CariHareketHepsi { get; set; }
        /// <summary>
        /// Every cash desk type has a default code plus two more, each paired with a currency type.
        /// For example, KasaKodu2 goes with KasaKoduDovizTipi2.
        /// </summary>
        public string? KasaKoduDovizTipi1 { get; set; }
        public string? KasaKoduDovizTipi2 { get; set; }
        public string? KasaKodu2 { get; set; }
        public string? KasaKoduDovizTipi3 { get; set; }
        public string? KasaKodu3 { get; set; }
        public string? KkKasaKoduDovizTipi1 { get; set; }
        public string? KkKasaKoduDovizTipi2 { get; set; }
        public string? KkKasaKodu2 { get; set; }
        public string? KkKasaKoduDovizTipi3 { get; set; }
        public string? KkKasaKodu3 { get; set; }
        public string? CekKasaKoduDovizTipi1 { get; set; }
        public string? CekKasaKoduDovizTipi2 { get; set; }
        public string? CekKasaKodu2 { get; set; }
        public string? CekKasaKoduDovizTipi3 { get; set; }
        public string? CekKasaKodu3 { get; set; }
        public string? SenetKasaKoduDovizTipi1 { get; set; }
        public string? SenetKasaKoduDovizTipi2 { get; set; }
        public string? SenetKasaKodu2 { get; set; }
        public string? SenetKasaKoduDovizTipi3 { get; set; }
        public string? SenetKasaKodu3 { get; set; }
        public string? DigerDepolar2 { get; set; }
        public float NegatifMiktar { get; set; }
        public string? AndroidStokMenu { get; set; }
        public string? StokKisit { get; set; }
        public string? StokSiralamasi { get; set; }
        public string? PlasiyerSiparisDepo { get; set; }
        public string? AndroidOzelKodu { get; set; }
        public string? KayitEden { get; set; }
        /// <summary>
        /// Unlike the master model, these dates are not nullable, so a missing value becomes
        /// DateTime.MinValue.
        /// </summary>
        public DateTime KayitZamani { get; set; }
        public string? Guncelleyen { get; set; }
        public DateTime GuncellemeZamani { get; set; }
        public int PlasiyerKasaDepo { get; set; }
        public string? Plaka { get; set; }
        public string? Tckn { get; set; }
        /// <summary>
        /// MesafeZorunlu and Mesafe are ints; their unit is not set here.
        /// </summary>
        public int MesafeZorunlu { get; set; }
        public int Mesafe { get; set; }
        public int Yonetici { get; set; }
        public int KoordinatGirebilir { get; set; }
        /// <summary>
        /// MusteriMi is an int flag that goes together with MusteriKodu.
        /// </summary>
        public int MusteriMi { get; set; }
        public string? MusteriKodu { get; set; }
        public bool YeniMusteri { get; set; }
        public bool YeniStok { get; set; }
        public bool Teklif { get; set; }
        public bool DepoTransfer { get; set; }
        public bool Irsaliye { get; set; }
    }
}
