using System;

namespace MideTra.Models
{
    /// <summary>
    /// Body sent to save a quotation line. It carries both line values and document-level values,
    /// such as the Kdv1 to Kdv5 rates and the EvrakAlti discounts, so each line repeats the header
    /// fields.
    /// </summary>
    public class TeklifKaydetRequest
    {
        public string KullaniciAdi { get; set; }   // Kullanıcı adı
        public string LisansNumarasi { get; set; } // Lisans numarası
        public string SirketAdi { get; set; }      // Şirket adı
        public string EvrakSeri { get; set; }      // Evrak seri numarası
        /// <summary>
        /// This is a long, while TeklifDetayModel uses Int64?, so a null there has to be replaced
        /// before it is copied here.
        /// </summary>
        public long EvrakSira { get; set; }        // Evrak sıra numarası
        public string AlisSatisTipi { get; set; }  // Alış-Satış tipi
        public string GirisCikisTipi { get; set; } // Giriş-Çıkış tipi
        public string EvrakTipi { get; set; }      // Evrak tipi
        /// <summary>
        /// These dates are non-nullable, so an unset field goes out as DateTime.MinValue rather
        /// than being left out.
        /// </summary>
        public DateTime EvrakTarihi { get; set; }  // Evrak tarihi
        public DateTime Teslimtarihi { get; set; }  // Teslim tarihi
        public DateTime OdemeTarihi { get; set; }  // Ödeme tarihi
        public string MusteriKodu { get; set; }    // Müşteri kodu
        public string StokKodu { get; set; }       // Stok kodu
        public string BirimKodu { get; set; }      // Birim kodu
        public double Miktar { get; set; }         // Satır miktarı
        public int SiraNo { get; set; }            // Satır sıra numarası
        public double SatirKdvOrani { get; set; }  // Satır KDV oranı (%)
        public double SatirToplami { get; set; }   // Satır toplamı
        public double SatirKdvToplami { get; set; }// Satır KDV toplamı
        /// <summary>
        /// These properties are declared in the order M, 2, 3, 4, 1. Serializers that keep
        /// declaration order write them in that order.
        /// </summary>
        public double IskontoM { get; set; }       // Indirim M tutarı
        public double Iskonto2 { get; set; }       // Indirim 2 tutarı
        public double Iskonto3 { get; set; }       // Indirim 3 tutarı
        public double Iskonto4 { get; set; }       // Indirim 4 tutarı
        public double Iskonto1 { get; set; }       // Indirim 1 tutarı
        public double SatirIskontoToplami1 { get; set; } // Satır 1. iskonto toplamı
        public double SatirIskontoToplami2 { get; set; } // Satır 2. iskonto toplamı
        public double SatirIskontoToplami3 { get; set; } // Satır 3. iskonto toplamı
        public double SatirIskontoToplami4 { get; set; } // Satır 4. iskonto toplamı
        public double SatirIskontoToplamiM { get; set; } // Satır Indirim M toplamı
        public double DovizKuru { get; set; }      // Döviz kuru
        public string OzelKod { get; set; }        // Özel kod
        public double Fiyat { get; set; }          // Ürün fiyatı
        public int BirimSiraNumarasi { get; set; } // Birim sıra numarası
        /// <summary>
        /// DepoKodu is an int here but a string in the detail and master models, so it has to be
        /// converted when copied.
        /// </summary>
        public int DepoKodu { get; set; }          // Depo kodu
        public int AdresSiraNo { get; set; }       // Adres sıra numarası
        public double Enlem { get; set; }          // Coğrafi enlem
        public double Boylam { get; set; }         // Coğrafi boylam
        public string MasterGuid { get; set; }     // Master GUID
        public string DetayGuid { get; set; }      // Detay GUID
        public string NormalIade { get; set; }     // Normal/İade
        public string FisNo { get; set; }          // Fiş numarası
        public string DovizTipi { get; set; }      // Döviz tipi
        public string Aciklama { get; set; }       // Açıklama
        public int NorveliaZaman { get; set; }     // Zaman
        public double Kdv1 { get; set; }           // KDV1 oranı
        public double Kdv2 { get; set; }           // KDV2 oranı
        public double Kdv3 { get; set; }           // KDV3 oranı
        public double Kdv4 { get; set; }           // KDV4 oranı
        public double Kdv5 { get; set; }           // KDV5 oranı
        public string OdemeTipi { get; set; }      // Ödeme tipi
        public double EvrakAltiIskontoOrani1 { get; set; } // Evrak altı iskonto oranı 1
        public double EvrakAltiIskontoToplami1 { get; set; } // Evrak altı iskonto toplamı 1
        public double EvrakAltiIskontoOrani2 { get; set; } // Evrak altı iskonto oranı 2
        public double EvrakAltiIskontoToplami2 { get; set; } // Evrak altı iskonto toplamı 2
        public double EvrakAltiIskontoOrani3 { get; set; } // Evrak altı iskonto oranı 3
        public double EvrakAltiIskontoToplami3 { get; set; } // Evrak altı iskonto toplamı 3
        public double KalemAdedi { get; set; }     // Kalem adedi
        /// <summary>
        /// KosulKodu is the only string given a default, so it never starts out null. The other
        /// string fields start null and are not marked nullable.
        /// </summary>
        public string KosulKodu { get; set; } = string.Empty; // Koşul kodu
    }
}
