using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using MideTra.Models;
using MideTra.Services;
using MideTra.Services.Mapping;
using System.Text.Json;
using Microcharts;
using SkiaSharp;
using Microsoft.Maui.Controls.Maps;
using Microsoft.Maui.Maps;
using Microsoft.Maui.Storage;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Graphics;
using CommunityToolkit.Maui.Views;

namespace MideTra.Pages
{
    public partial class MusteriDetayPage : ContentPage
    {
        private Musteri _musteri;

        public MusteriDetayPage(Musteri musteri)
        {
            InitializeComponent();
            _musteri = musteri;
            LoadMusteriDetails();
            LoadMusteriMap(_musteri);
            List<MusteriHatirlatma> hatirlatmalar = _musteri.Hatirlatmalar;
            HatirlatmaCollectionView.ItemsSource = hatirlatmalar;
        }

        private async void OnKoordinatKaydetClicked(object sender, EventArgs e)
        {
            await KoordinatKaydet();
        }

        private async Task<bool> KoordinatKaydet()
        {
            try
            {
                var location = await Geolocation.GetLocationAsync(new GeolocationRequest
                {
                    DesiredAccuracy = GeolocationAccuracy.Best,
                });

                if (location != null)
                {
                    var currentKordinatlar = await MyGetAPIClient.GetAsync<List<Koordinatlar>>($"Koordinatlar/GetByCariKodu?cariKodu={_musteri.CariKodu}");

                    if (currentKordinatlar != null && currentKordinatlar.Count > 0)
                    {
                        bool confirm = await DisplayAlert(
                            currentKordinatlar[0].CariAdi,
                            $"{_musteri.CariKodu} Cari Koduna ya:\n\n" +
                            "Güncel Konumu Kaydet \n" +
                            $"" + $" veya \n\n" +
                            $"İlk Konumu Sil ve Güncel Konumu Kaydet\n \n" +
                            "Seçiminizi yapın.",
                            "Eklenme Konumu Sil",
                            "Güncel Konumu Kaydet");

                        if (confirm)
                        {
                            foreach (var kordinat in currentKordinatlar)
                                await MyGetAPIClient.PostGetAsJsonAsync($"Koordinatlar/Delete?id={kordinat.Id}");

                        }
                    }

                    Koordinatlar newKoordinatlar = new Koordinatlar();
                    newKoordinatlar.Latitude = location.Latitude;
                    newKoordinatlar.Longitude = location.Longitude;
                    newKoordinatlar.CariKodu = _musteri.CariKodu;
                    newKoordinatlar.SaticiKodu = App.SaticiKodu;
                    newKoordinatlar.CreatedDate = DateTime.Now;

                    var response = await MyGetAPIClient.PostGetAsJsonAsync("Koordinatlar/Ekle", newKoordinatlar);

                    if (response.IsSuccessStatusCode)
                    {
                        await DisplayAlert("Başarılı", "Koordinatlar başarıyla eklendi.", "Tamam");
                        return true;
                    }
                    else
                    {
                        await DisplayAlert("Hata", $"Koordinatlar eklenirken hata oluştu: {response.StatusCode}", "Tamam");
                        return false;
                    }

                }
                else
                {
                    await DisplayAlert("Uyarı", "Lokasyon bilgisi alınamadı.", "Tamam");
                    return false;
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Hata", $"Hata oluştu: {ex.Message}", "Tamam");
                return false;
            }

        }

        bool ziyaretModu = false;
        bool ziyaretHareketModu = true;

        double ziyaretToplamYol = 0;

        DateTime ziyaretKaydiBaslangic;
        DateTime ziyaretKaydiBitis;

        double ziyaretKaydiBaslangicLat;
        double ziyaretKaydiBaslangicLon;

        double ziyaretKaydiSonLat;
        double ziyaretKaydiSonLon;

        private async void OnZiyaretKaydetClicked(object sender, EventArgs e)
        {
            ziyaretModu = true;
            await ZiyaretIzlemeyeGir();

        }
        private async void OnZiyaretBitirKaydetClicked(object sender, EventArgs e)
        {
            ziyaretModu = false;
            if (!await ZiyaretIzlemeyeGir() || ziyaretKaydiBaslangic == default)
                return;
            MesafeyiHesapla();
        }

        private async void MesafeyiHesapla()
        {
            var location1 = new Location(ziyaretKaydiBaslangicLat, ziyaretKaydiBaslangicLon);
            var location2 = new Location(ziyaretKaydiSonLat, ziyaretKaydiSonLon);
            double distance = Location.CalculateDistance(location1, location2, DistanceUnits.Kilometers);
            if (distance > 0.05)
                ziyaretToplamYol = distance;

            await SendZiyaret();
        }

        int ziyaretSure;
        private async Task SendZiyaret()
        {
            ziyaretSure = (int)ziyaretKaydiBitis.Subtract(ziyaretKaydiBaslangic).TotalMinutes;

            var options = new FormOptions()
            {
                canAccessFiles = false,
                canAccessMediaLibrary = false,
                canCreateFiles = false,
                cancelText = "İptal",
                formTitle = $"Ziyaret Raporu",
                submitText = "Ekle",
                headerHeight = 90,
                transparent = true,
                items = new List<FormItem>() {

                new FormItem(){ id="satici",label="Satıcı Kodu",isReadOnly=true,text=App.SaticiKodu },
                new FormItem(){ id="cari",label="Cari Kod",isReadOnly=true,text=_musteri.CariKodu },
                new FormItem(){ id="cariAdi",label="Cari Adı",isReadOnly=true,text=_musteri.Tanim },

                new FormItem(){ id="baslangic",label="Giriş Saati",liste=Extensions.DateList((int)ziyaretKaydiBaslangic.TimeOfDay.TotalMinutes,000),text=$"{ziyaretKaydiBaslangic}",isReadOnly=false,type=FormItem.FormType.TimePicker },
                new FormItem(){ id="bitis",label="Çıkış Saati",liste=Extensions.DateList((int)ziyaretKaydiBitis.TimeOfDay.TotalMinutes,60),text=$"{ziyaretKaydiBitis}",isReadOnly=false,type=FormItem.FormType.TimePicker},
                new FormItem(){ id="sure",label="Saat",liste=Extensions.DateList(ziyaretSure,60),text=$"{ziyaretSure}",isReadOnly=false,type=FormItem.FormType.Picker},

               new FormItem(){ id="baslangicLat",label="Başlangıç Latitude ",isReadOnly=true,text=$"{ziyaretKaydiBaslangicLat}" },
               new FormItem(){ id="baslangicLon",label="Başlangıç Longitude ",isReadOnly=true,text=$"{ziyaretKaydiBaslangicLon}" },

               new FormItem(){ id="sonLat",label="Son Latitude ",isReadOnly=true,text=$"{ziyaretKaydiSonLat}" },
               new FormItem(){ id="sonLon",label="Son Longitude ",isReadOnly=true,text=$"{ziyaretKaydiSonLon}" },

                new FormItem(){ id="ziyaretToplamYol",label="Yol ",isReadOnly=true,text=$"{ziyaretToplamYol}" },
                }
            };

            options.submitButtonClicked += async (name, values) =>
            {
                await CallForLocation();
                var satici = values.Where(d => d.Key == "satici").Select(d => d.Value).FirstOrDefault();
                var cari = values.Where(d => d.Key == "cari").Select(d => d.Value).FirstOrDefault();
                var cariAdi = values.Where(d => d.Key == "cariAdi").Select(d => d.Value).FirstOrDefault();
                var baslangic = values.Where(d => d.Key == "baslangic").Select(d => d.Value).FirstOrDefault();
                var bitis = values.Where(d => d.Key == "bitis").Select(d => d.Value).FirstOrDefault();
                var sure = values.Where(d => d.Key == "sure").Select(d => d.Value).FirstOrDefault();
                var baslangicLat = values.Where(d => d.Key == "baslangicLat").Select(d => d.Value).FirstOrDefault();
                var baslangicLon = values.Where(d => d.Key == "baslangicLon").Select(d => d.Value).FirstOrDefault();
                var sonLat = values.Where(d => d.Key == "sonLat").Select(d => d.Value).FirstOrDefault();
                var sonLon = values.Where(d => d.Key == "sonLon").Select(d => d.Value).FirstOrDefault();
                var ziyaretToplamYol = values.Where(d => d.Key == "ziyaretToplamYol").Select(d => d.Value).FirstOrDefault();

                if (name == "OK")
                {
                    var result = await MyGetAPIClient.PostGetAsJsonAsync($"Api/PostZiyaretKaydi", new ZiyaretKaydi()
                    {
                        CariKodu = cari,
                        SaticiKodu = satici,
                        Tarih = DateTime.Today,

                        BaslangicEnlem = Double.Parse(baslangicLat),
                        BaslangicBoylam = Double.Parse(baslangicLon),
                        SonEnlem = Double.Parse(sonLat),
                        SonBoylam = Double.Parse(sonLon),

                        Toplamsure = Double.Parse(sure),
                        Toplamyol = double.Parse(ziyaretToplamYol),
                        Isleyen = satici
                    });

                    await DisplayAlert("Ziyaret", $"{result}", "Tamam");

                }

            };

            await Shell.Current.Navigation.PushModalAsync(new FormPage(options),false);

        }
        private async Task<bool> ZiyaretIzlemeyeGir()
        {
            try
            {
                var location = await Geolocation.GetLocationAsync(new GeolocationRequest
                {
                    DesiredAccuracy = GeolocationAccuracy.Best,
                });

                if (location != null)
                {
                    if (ziyaretModu)
                    {
                        ziyaretKaydiBaslangic = DateTime.Now;

                        ziyaretKaydiBaslangicLat = location.Latitude;
                        ziyaretKaydiBaslangicLon = location.Longitude;

                        ziyaretToplamYol = 0;

                    }

                    if (!ziyaretModu)
                    {
                        ziyaretKaydiBitis = DateTime.Now;

                        ziyaretKaydiSonLat = location.Latitude;
                        ziyaretKaydiSonLon = location.Longitude;
                    }

                    return true;
                }
                else
                {
                    await DisplayAlert("Uyarı", "Lokasyon bilgisi alınamadı.", "Tamam");
                    return false;
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Hata", $"Hata oluştu: {ex.Message}", "Tamam");
                return false;
            }

        }

        private void LoadMusteriDetails()
        {
            MusteriKoduLabel.Text = $"{_musteri.Tanim}";
            UnvanLabel.Text = $"{_musteri.Cari1} {_musteri.Cari2}";
            AdresLabel.Text = $"{_musteri.Adres1} {_musteri.Adres2}";
            IlIlceLabel.Text = $"{_musteri.Ilce} {_musteri.Il}";
            MesafeLabel.Text = $"{ _musteri.Mesafe.ToString("F2")} KM";
            BakiyeLabel.Text = $"{_musteri.Bakiye.ToString("C")}✕{_musteri.Aciklama} Temsilci Takipteki Bakiye: {_musteri.TakipteBakiye.ToString("C")}";

            var ekstre = MyGetAPIClient.Get<CariHesapEkstreResult>($"Api/GetCariHesapEkstre?cariKodu={_musteri.CariKodu}");

            if (ekstre != null)
            {
                var toplamBorc = ekstre.EXTRELINE.Select(d => d.BORC - d.ALACAK).Sum();
                BakiyeLabel.Text += $" ∆{toplamBorc.ToString("C")}";
            }

            AciklamaLabel.Text = $"{_musteri.Aciklama}";
            PlasiyerKoduLabel.Text = $"{_musteri.PlasiyerKodu}";
            VergiDairesiLabel.Text = $"{_musteri.VergiDairesi}";
            VergiNumarasiLabel.Text = $"{_musteri.EFaturaVKN}";
            TcKimlikNoLabel.Text = $"{_musteri.EFaturaTCKN}";
            PostaKoduLabel.Text = $"{_musteri.PostaKodu}";
            IskontoKoduLabel.Text = $"{_musteri.ISKONTOKODU}";
            SektorKoduLabel.Text = $"{_musteri.SEKTORKODU}";
            RiskSiniriLabel.Text = $"{_musteri.RiskLimiti.ToString("C")}";
            TeminatiLabel.Text = $"{_musteri.TeminatTutari.ToString("C")}";
            IskontoOraniLabel.Text = $"{_musteri.ISKONTO1:N2}";
            IskontoOrani2Label.Text = $"{_musteri.ISKONTO2:N2}";
            IskontoOrani3Label.Text = $"{_musteri.ISKONTO3:N2}";
            OrtalamaVadeLabel.Text = $"{_musteri.ORTVADE}";
            VadeOraniLabel.Text = $"{_musteri.VADE}";
            OzelKoduLabel.Text = $"{_musteri.OZELKOD}";

            EmailLabel.Text = $"{_musteri.EMail}";
            EMail2Entry.Text = $"{_musteri.EMail2}";

            WebLabel.Text = $"{_musteri.WEB}";

            GsmLabel.Text = $"{_musteri.PhoneA} <> {_musteri.PhoneB} <> {_musteri.Gsm}";
            SelectedPhone.Text = _musteri.PhoneA;

            ResmiLabel.Text = $"{_musteri.CariSahis}";
            EFaturaLabel.Text = $"{_musteri.EFaturaMusterisi}";
            EFaturaTipiLabel.Text = $"{_musteri.EFaturaCariMi}";
            EArsivEFaturaLabel.Text = $"{_musteri.EArsivEFaturaMatbuuCariMi}";

            AnaCariLabel.Text = $"{_musteri.ANACARI}";
            AnaCariKoduLabel.Text = $"{_musteri.ANACARIKODU}";

            AcilisSaatiLabel.Text = $"{_musteri.ACILISSAATI}";
            KapanisSaatiLabel.Text = $"{_musteri.KAPANISSAATI}";
            TeslimSaatiLabel.Text = $"{_musteri.TESLIMSAATI}";

            DemirbasLabel.Text = $"{_musteri.SATISDEMIRBAS}";
            DovizTuruLabel.Text = $"{_musteri.DOVIZTURU}";
            CalismaDovizTipiLabel.Text = $"{_musteri.SISPARAMETREDOVIZTIPI}";
            CalismaDovizTipiAdiLabel.Text = $"{_musteri.SISPARAMETREDOVIZTIPIADI}";
            AktifLabel.Text = $"{_musteri.AKTIFCARIMI}";
            SatisDursunLabel.Text = $"{_musteri.SATIS_DURSUNMU}";

            Banka1Label.Text = $"{_musteri.BANKA1ADI}";
            Banka1IBANLabel.Text = $"{_musteri.BANKA1IBAN}";
            Banka2Label.Text = $"{_musteri.BANKA2ADI}";
            Banka12BANLabel.Text = $"{_musteri.BANKA2IBAN}";
            Banka3Label.Text = $"{_musteri.BANKA3ADI}";
            Banka3IBANLabel.Text = $"{_musteri.BANKA3IBAN}";
        }

        private async void OnNewHatirlatmaClicked(object sender, EventArgs e)
        {
            int musteriId = _musteri.Id;
            if (musteriId > 0)
            {
                var popup = new HatirlatmaForm(musteriId);

                popup.FormClosed += async (s, args) =>
                {
                    var newHatirlatma = popup.MusteriHatirlatma;
                    if (newHatirlatma != null)
                    {
                        try
                        {
                            string refreshUrl = $"Api/GetHatirlatmalarByMusteriId?musteriId={musteriId}";
                            var refreshResponse = await MyGetAPIClient.GetAsync<List<MusteriHatirlatma>>(refreshUrl);

                            if (refreshResponse != null && refreshResponse.Count > 0)
                            {
                                _musteri.Hatirlatmalar = refreshResponse;
                                HatirlatmaCollectionView.ItemsSource = null;
                                HatirlatmaCollectionView.ItemsSource = _musteri.Hatirlatmalar;
                            }

                        }
                        catch (Exception ex)
                        {
                            await DisplayAlert("Hata", $"Müşteri hatırlatmaları listesi getirilirken hata: {ex.Message}", "Tamam");
                        }

                    }
                };

                await this.ShowPopupAsync(popup, new CommunityToolkit.Maui.Core.PopupOptions { });
            }



        }

        private async void OnEditHatirlatmaClicked(object sender, SelectionChangedEventArgs e)
        {
            var selectedHatirlatma = e.CurrentSelection.FirstOrDefault() as MusteriHatirlatma;
            if (selectedHatirlatma != null)
            {
                int musteriId = _musteri.Id;
                if (musteriId > 0)
                {
                    var popup = new HatirlatmaForm(musteriId, selectedHatirlatma);

                    popup.FormClosed += async (s, args) =>
                    {
                        var updatedHatirlatma = popup.MusteriHatirlatma;
                        if (updatedHatirlatma != null)
                        {
                            try
                            {
                                string refreshUrl = $"Api/GetHatirlatmalarByMusteriId?musteriId={musteriId}";
                                var refreshResponse = await MyGetAPIClient.GetAsync<List<MusteriHatirlatma>>(refreshUrl);

                                if (refreshResponse != null && refreshResponse.Count > 0)
                                {
                                    _musteri.Hatirlatmalar = refreshResponse;
                                    HatirlatmaCollectionView.ItemsSource = null;
                                    HatirlatmaCollectionView.ItemsSource = _musteri.Hatirlatmalar;
                                }

                            }
                            catch (Exception ex)
                            {
                                await DisplayAlert("Hata", $"Müşteri hatırlatmaları listesi getirilirken hata: {ex.Message}", "Tamam");
                            }

                        }
                    };

                    await this.ShowPopupAsync(popup, new CommunityToolkit.Maui.Core.PopupOptions { });

                    HatirlatmaCollectionView.SelectedItem = null;
                }
            }
        }

        private async void OnMusteriDetayButtonClicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new MusteriEkranPage(_musteri));

        }

        private async void OnCariHesapEkstresiClicked(object? sender, EventArgs e)
        {
            await Navigation.PushAsync(new CariHesapEkstrePage(_musteri));
        }

        private void OnMenuButtonClicked(object? sender, EventArgs e)
        {
            MusteriDetayMenu.IsVisible = !MusteriDetayMenu.IsVisible;
            OtherActionsMenu.IsVisible = !OtherActionsMenu.IsVisible;
        }

        private async void OnTahsilatAlClicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new TahsilatListesiPage(_musteri));
        }

        private async void OnMasrafIsleClicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new MasrafListesiPage(_musteri));
        }

        private async void OnTeklifVerClicked(object sender, EventArgs e)
        {
            await CallForSales(TeklifVerButton);

        }

        private async void OnAlisSiparisiClicked(object sender, EventArgs e)
        {
            await CallForSales(AlisSiparisiButton);
        }

        private async void OnSatisSiparisiClicked(object sender, EventArgs e)
        {
            await CallForSales(SatisSiparisiButton);
        }

        private async void OnAlisFaturasiClicked(object sender, EventArgs e)
        {
            await CallForSales(AlisFaturasiButton);

        }

        private async void OnSatisFaturasiClicked(object sender, EventArgs e)
        {
            await CallForSales(SatisFaturasiButton);
        }

        private async void OnAlisIrsaliyesiClicked(object sender, EventArgs e)
        {
            await CallForSales(AlisIrsaliyesiButton);
        }

        private async void OnSatisIrsaliyesiClicked(object sender, EventArgs e)
        {
            await CallForSales(SatisIrsaliyesiButton);

        }

        private async void OnAlisIadeFaturasiClicked(object sender, EventArgs e)
        {
            await CallForSales(AlisIadeFaturasiButton);
        }

        private async void OnSatisIadeFaturasiClicked(object sender, EventArgs e)
        {
            await CallForSales(SatisIadeFaturasiButton);
        }

        private async void OnAlisIadeIrsaliyesiClicked(object sender, EventArgs e)
        {
            await CallForSales(AlisIadeIrsaliyesiButton);

        }

        private async void OnSatisIadeIrsaliyesiClicked(object sender, EventArgs e)
        {
            await CallForSales(SatisIadeIrsaliyesiButton);
        }

        private async Task CallForSales(Button button)
        {
            try
            {
                OnKoordinatKaydetClicked(null, null);
                await Navigation.PushAsync(new UrunSecimiPage(_musteri.CariKodu, _musteri.Tanim, button.Text));

                await CallForLocation();
            }
            catch (Exception)
            {
            }

        }

        Pin Harita = new Pin();

        private void LoadMusteriMap(Musteri cari)
        {
            AracPlaLabel.Text = $" 34 0 0";
            AracKMEntry.Text = $"0";



#if !IOS
            try
            {
                Harita.Label = $"{cari.Tanim} {cari.Aciklama} ";
                Harita.Location = new Location((double)cari.Latitude, (double)cari.Longitude);
                Harita.Type = PinType.SearchResult;
                Harita.Address = $"{cari.Il} {cari.Ilce} {cari.Adres1} {cari.Adres2} ";
                MusteriMap.Pins.Add(Harita);

                MusteriMap.IsShowingUser = true;
                MusteriMap.IsTrafficEnabled = true;
                MusteriMap.MapType = MapType.Street;
                MusteriMap.MoveToRegion(MapSpan.FromCenterAndRadius(new Location((double)cari.Latitude, (double)cari.Longitude), Distance.FromKilometers(10)));

            }
            catch (Exception ex)
            {

            }
#else
            MusteriMap.IsEnabled= false;
#endif


        }

        string selectedPhone = "";

        private async void OnRadioButtonCheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            var options = new RadioListOptions()
            {
                buttons = new(),
                formTitle = $"Telefon Numarasını Seçin",
                rejectText = "Tamam",
                rejectButtonClicked = () =>
                {
                    try
                    {
                        _musteri.PhoneA = selectedPhone;
                        SelectedPhone.Text = selectedPhone;
                        selectedPhone = "";
                    }
                    catch (Exception)
                    {
                        selectedPhone = "";
                        SelectedPhone.Text = _musteri.PhoneA;
                    }
                }
            };

            if(_musteri.Gsm!= null && _musteri.Gsm != "")
            options.buttons.Add(new RadioListItem()
            {
                text = _musteri.Gsm,
                id = _musteri.Gsm,
                action = () =>
                {
                    selectedPhone = _musteri.Gsm;
                }
            });

            if (_musteri.PhoneA != null && _musteri.PhoneA != "")
                options.buttons.Add(new RadioListItem()
                {
                    text = _musteri.PhoneA,
                    id=_musteri.PhoneA,
                    action = () =>
                    {
                        selectedPhone = _musteri.PhoneA;
                    }
                });

            if (_musteri.PhoneB != null && _musteri.PhoneB != "")
                options.buttons.Add(new RadioListItem()
                {
                    text = _musteri.PhoneB,
                    id = _musteri.PhoneB,
                    action = () =>
                    {
                        selectedPhone = _musteri.PhoneB;
                    }
                });



            await Shell.Current.Navigation.PushModalAsync(new RadioListPage(options), false);



        }

    }
}
