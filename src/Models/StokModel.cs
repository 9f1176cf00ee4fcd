/*
 * Holds one stock item whose JSON keys are mapped to the upper-case names in the JsonPropertyName
 * attributes, and raises change notifications for some properties so a bound view can refresh.
 * Auto-properties raise no notification, so code that changes them later will not update bindings.
 * The unit list, the selected unit and the four Iskonto values are JsonIgnore, so something other
 * than the serializer must fill them. The selected unit falls back to the first list entry until
 * one is set, which ties the list setter to SelectedBirimItem notifications.
 */
using System.ComponentModel;
using System.Text.Json.Serialization;

namespace MideTra.Models
{
    public class StokModel : INotifyPropertyChanged
    {
        private double _kdvOrani;
        private double _fiyat;
        private List<BirimModel> _birimListesiItem;
        private BirimModel _selectedBirimItem;
        private double _iskonto1;
        private double _iskonto2;
        private double _iskonto3;
        private double _iskonto4;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so setters call this with no
        /// argument; a null name reaches subscribers only when it is called outside a property.
        /// </summary>
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

        [JsonPropertyName("KRESIM")]
        public string StokResmi { get; set; }

        [JsonPropertyName("STOKKODU")]
        public string StokKodu { get; set; }

        [JsonPropertyName("STOKADI")]
        public string StokAdi { get; set; }

        [JsonPropertyName("SATISKDV")]
        public double KdvOrani
        {
            get => _kdvOrani;
            // Raises PropertyChanged on every assignment, even when the new value equals the old
            // one; the other notifying setters here behave the same way.
            set { _kdvOrani = value; OnPropertyChanged(); }
        }

        [JsonPropertyName("FIYAT")]
        public double Fiyat
        {
            get
            {
                return _fiyat;
            }
            set
            {
                _fiyat = value;
                OnPropertyChanged();
            }
        }

        [JsonPropertyName("DEPODAKIMIKTAR")]
        public double DepodakiMiktar { get; set; }

        [JsonPropertyName("MARKAKODU")]
        public string MarkaKodu { get; set; }

        [JsonPropertyName("URETICIKODU")]
        public string UreticiKodu { get; set; }

        [JsonPropertyName("KAMPANYAKODU")]
        public string KampanyaKodu { get; set; }

        [JsonPropertyName("ISKONTOKODU")]
        public string IskontoKodu { get; set; }

        [JsonPropertyName("ACIKLAMA")]
        public string Aciklama { get; set; }

        [JsonPropertyName("STOKSEVIYESIBIRIMI")]
        public string StokSeviyesiBirimi { get; set; }

        [JsonPropertyName("OZELKOD1")]
        public string OzelKod1 { get; set; }


        [JsonPropertyName("OZELKOD2")]
        public string OzelKod2 { get; set; }

        [JsonPropertyName("OZELKOD3")]
        public string OzelKod3 { get; set; }

        [JsonPropertyName("OZELKOD4")]
        public string OzelKod4 { get; set; }

        [JsonPropertyName("OZELKOD5")]
        public string OzelKod5 { get; set; }

        [JsonPropertyName("OZELKOD6")]
        public string OzelKod6 { get; set; }

        [JsonPropertyName("OZELKOD7")]
        public string OzelKod7 { get; set; }

        [JsonPropertyName("OZELKOD8")]
        public string OzelKod8 { get; set; }

        [JsonPropertyName("OZELKOD9")]
        public string OzelKod9 { get; set; }

        [JsonPropertyName("OZELKOD10")]
        public string OzelKod10 { get; set; }

        [JsonPropertyName("BIRIMKODU")]
        public string BirimKodu { get; set; }

        [JsonPropertyName("PAY")]
        public decimal Pay { get; set; }

        [JsonPropertyName("PAYDA")]
        public decimal Payda { get; set; }



        [JsonPropertyName("ANAKATEGORIKODU")]
        public string AnaKategoriKodu { get; set; }

        [JsonPropertyName("ALTKATEGORIKODU1")]
        public string AltKategoriKodu1 { get; set; }

        [JsonPropertyName("ALTKATEGORIKODU2")]
        public string AltKategoriKodu2 { get; set; }
        [JsonIgnore]
        public List<BirimModel> BirimListesiItem
        {
            get
            {
                return _birimListesiItem; 
            }
            set
            {
                _birimListesiItem = value;
                OnPropertyChanged();
                // Also announces SelectedBirimItem, because its getter may now return a different
                // fallback entry from the new list even though _selectedBirimItem did not change.
                OnPropertyChanged(nameof(SelectedBirimItem));
            }
        }
        [JsonIgnore]
        public BirimModel SelectedBirimItem
        {
            get
            {
                // An explicit selection wins. Without one, the first list entry is returned; with
                // a null or empty list, null is returned. For example, with no selection and a
                // list of units A and B, the getter returns A, and after the list is replaced with
                // C and D it returns C.
                var res = _selectedBirimItem;
                if (res == null)
                {
                    if (BirimListesiItem == null || BirimListesiItem.Count <= 0) return null;
                    res = BirimListesiItem[0];

                }
                return res;
            }
            set
            {
                // Not checked against BirimListesiItem. Assigning null does not clear the result,
                // because the getter then falls back to the first list entry again.
                _selectedBirimItem = value;
                OnPropertyChanged("SelectedBirimItem");
            }
        }

        /// <summary>
        /// Kept out of JSON in both directions, so this value always starts at 0 after
        /// deserialization, as do Iskonto2 through Iskonto4.
        /// </summary>
        [JsonIgnore]
        public double Iskonto1
        {
            get => _iskonto1;
            set { _iskonto1 = value; OnPropertyChanged(); }
        }

        [JsonIgnore]
        public double Iskonto2
        {
            get => _iskonto2;
            set { _iskonto2 = value; OnPropertyChanged(); }
        }

        [JsonIgnore]
        public double Iskonto3
        {
            get => _iskonto3;
            set { _iskonto3 = value; OnPropertyChanged(); }
        }

        [JsonIgnore]
        public double Iskonto4
        {
            get => _iskonto4;
            set { _iskonto4 = value; OnPropertyChanged(); }
        }


    }


}
