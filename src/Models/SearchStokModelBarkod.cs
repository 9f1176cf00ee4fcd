/*
 * Stock row for barcode lookup, combining stock fields, ten OZELKOD slots, audit fields, and unit
 * and discount data.
 */
namespace MideTra.Models
{
    public class SearchStokModelBarkod
    {
        public string KRESIM { get; set; }

        public string STOKKODU { get; set; }

        public string STOKADI { get; set; }

        public int SATISKDV { get; set; }

        public string ACIKLAMA { get; set; }

        public string STOKSEVIYESIBIRIMI { get; set; }

        public string OZELKOD1 { get; set; }

        public string OZELKOD2 { get; set; }

        public string OZELKOD3 { get; set; }

        public string OZELKOD4 { get; set; }

        public string OZELKOD5 { get; set; }

        public string OZELKOD6 { get; set; }

        public string OZELKOD7 { get; set; }

        public string OZELKOD8 { get; set; }

        public string OZELKOD9 { get; set; }

        public string OZELKOD10 { get; set; }

        public string KAYITEDEN { get; set; }

        /// <summary>
        /// KAYITZAMANI and GUNCELLEMEZAMANI are nullable, so a row that was never updated can carry
        /// null here; GUNCELLEYEN is typed object.
        /// </summary>
        public DateTime? KAYITZAMANI { get; set; }

        public object GUNCELLEYEN { get; set; }

        public DateTime? GUNCELLEMEZAMANI { get; set; }

        public string BIRIMADI { get; set; }

        public string BIRIMKODU { get; set; }

        /// <summary>
        /// PAY and PAYDA are non-nullable ints, so they default to 0 when no value is supplied.
        /// </summary>
        public int PAY { get; set; }

        public int PAYDA { get; set; }

        /// <summary>
        /// The four discount values are nullable, so an absent discount stays null rather than 0;
        /// ORANTUTAR and ISKONTOKODU are plain strings.
        /// </summary>
        public double? ISKONTO1 { get; set; }

        public double? ISKONTO2 { get; set; }

        public double? ISKONTO3 { get; set; }

        public double? ISKONTO4 { get; set; }

        public string ORANTUTAR { get; set; }

        public string ISKONTOKODU { get; set; }
    }
}
