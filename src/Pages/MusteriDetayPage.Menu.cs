/*
 * Runs the action menu on the customer detail page. A menu button shows or hides a panel of action
 * buttons, and their visibility is recomputed from stored preference flags each time. Each action
 * button runs a chain of guards before it pushes another page, and any guard that fails shows an
 * alert or highlights a field and returns early. The order, invoice and dispatch handlers check,
 * in this order: the vehicle KM entry, a permission flag, an optional distance limit, a one-time
 * load of customer details, and the customer's SatisDursun and Aktif flags. These handlers share
 * page state set elsewhere in the class, such as _kullaniciAdi, _musteriKodu, musteriyeOlanMesafe,
 * musteriDetayGosterildimi and _musteriDetayModel.
 */
using MideTra.Pages;
using MideTra.Models;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics.Text;
using Microsoft.Maui.Layouts;
using Font = Microsoft.Maui.Graphics.Font;
using SkiaSharp.Views.Maui.Controls;




namespace MideTra.Pages;

public partial class MusteriDetayPage : ContentPage
{

    /// <summary>
    /// Toggles OtherActionsMenu, but refuses to open it when the stored permissions leave no action
    /// button visible.
    /// </summary>
    private async void OnMenuButtonClicked(object sender, EventArgs e)
    {
        // Visibility is refreshed before it is read, so a preference changed since the last tap
        // takes effect on this tap and not on the next one.
        CheckAndSetButtonVisibility();
        // True when at least one of the thirteen action buttons is still visible after the
        // permission refresh.
        bool visibleButtons = TahsilatAlButton.IsVisible || MasrafIsleButton.IsVisible || TeklifVerButton.IsVisible || AlisSiparisiButton.IsVisible || SatisSiparisiButton.IsVisible || AlisFaturasiButton.IsVisible || SatisFaturasiButton.IsVisible || AlisIrsaliyesiButton.IsVisible || SatisIrsaliyesiButton.IsVisible || AlisIadeFaturasiButton.IsVisible || SatisIadeFaturasiButton.IsVisible || AlisIadeIrsaliyesiButton.IsVisible || SatisIadeIrsaliyesiButton.IsVisible;

        // The alert appears only when opening is requested and nothing would be shown. If the menu
        // is already open, it still closes even when every button is now hidden, so an empty menu
        // never stays stuck open.
        if (visibleButtons == false && !OtherActionsMenu.IsVisible)
        {
            await DisplayAlert("Yetki Hatası", "Bu işlemler için yetkiniz bulunmamaktadır. Yöneticiniz ile görüşünüz.", "Tamam");
        }
        else
        {
            // This is a plain toggle: one tap opens the menu and the next tap closes it.
            OtherActionsMenu.IsVisible = !OtherActionsMenu.IsVisible;
        }
    }

    /// <summary>
    /// Maps stored permission flags onto button visibility. A missing key reads as false and hides
    /// the buttons tied to it.
    /// </summary>
    private void CheckAndSetButtonVisibility()
    {
        var Tahsilat = Preferences.Default.Get("Tahsilat", false);
        // Get returns a bool, and bool.ToString yields "True" or "False", which bool.Parse reads
        // back. The result is therefore the stored flag itself, for example true becomes "True"
        // and then true again.
        TahsilatAlButton.IsVisible = bool.Parse(Tahsilat.ToString());

        var Masraf = Preferences.Default.Get("Masraf", false);
        MasrafIsleButton.IsVisible = bool.Parse(Masraf.ToString());

        var Teklif = Preferences.Default.Get("Teklif", false);
        TeklifVerButton.IsVisible = bool.Parse(Teklif.ToString());

        var Alis = Preferences.Default.Get("Alis", false);
        // The single Alis flag drives every Alis button below: order, invoice, dispatch, return
        // invoice and return dispatch.
        AlisSiparisiButton.IsVisible = bool.Parse(Alis.ToString());

        var Satis = Preferences.Default.Get("Satis", false);
        // The Satis flag likewise drives every Satis button, so each group of buttons appears or
        // hides together with its one flag.
        SatisSiparisiButton.IsVisible = bool.Parse(Satis.ToString());
        AlisFaturasiButton.IsVisible = bool.Parse(Alis.ToString());
        SatisFaturasiButton.IsVisible = bool.Parse(Satis.ToString());

        AlisIrsaliyesiButton.IsVisible = bool.Parse(Alis.ToString());
        SatisIrsaliyesiButton.IsVisible = bool.Parse(Satis.ToString());

        AlisIadeFaturasiButton.IsVisible = bool.Parse(Alis.ToString());
        SatisIadeFaturasiButton.IsVisible = bool.Parse(Satis.ToString()); 
        AlisIadeIrsaliyesiButton.IsVisible = bool.Parse(Alis.ToString());
        SatisIadeIrsaliyesiButton.IsVisible = bool.Parse(Satis.ToString());

    }

    /// <summary>
    /// Opens the account statement page. The KM check is the only guard here; there is no
    /// permission or distance check.
    /// </summary>
    private async void OnCariHesapEkstresiClicked(object sender, EventArgs e)
    {
        // A vehicle KM value must be entered first only when the Acilis preference equals exactly
        // "KM VE IRSALIYE TAKIP". Any other value, including the missing-key default "", skips the
        // check.
        if (Preferences.Default.Get("Acilis", "").Equals("KM VE IRSALIYE TAKIP"))
        {
            // Only a null Text counts as missing; an empty string passes this check.
            if (AracKMEntry.Text == null)
            {
                // The field is marked yellow and given focus, and the handler returns without
                // navigating.
                AracKMEntry.BackgroundColor = Colors.Yellow;
                AracKMEntry.Focus();
                return;
            }

        }
        // The background is reset to white on every successful pass, which clears the yellow left
        // by an earlier failed attempt.
        AracKMEntry.BackgroundColor = Colors.White;
        // Passes the page's session and customer fields, including _gpsTakipKodu, which no other
        // handler here passes on.
        await Navigation.PushAsync(new CariHesapEkstresiPage(_kullaniciAdi, _lisansNumarasi, _gpsTakipKodu, _sirketAdi, _musteriKodu, _unvan));
    }
    /// <summary>
    /// Opens TahsilatMasrafPage in "TAHSILAT" mode after the KM, permission and distance guards.
    /// Unlike the order and invoice handlers, it neither loads customer details nor checks
    /// SatisDursun or Aktif.
    /// </summary>
    private async void OnTahsilatAlClicked(object sender, EventArgs e)
    {
        if (Preferences.Default.Get("Acilis", "").Equals("KM VE IRSALIYE TAKIP"))
        {
            if (AracKMEntry.Text == null)
            {
                AracKMEntry.BackgroundColor = Colors.Yellow;
                AracKMEntry.Focus();
                return;
            }
        }


        // The flag is checked again here even though the menu hides the button when it is false,
        // because the preference may have changed since the menu was opened.
        var Tahsilat = Preferences.Default.Get("Tahsilat", false);
        if (!bool.Parse(Tahsilat.ToString()))
        {
            await DisplayAlert("Hata", "Tahsilat Yetkiniz bulunmamaktadýr. Yöneticiniz ile görüþünüz.", "Tamam");
            return;
        }

        // A stored 1 turns the distance rule on. The default 0, or any other number, leaves it
        // off.
        var mesafeZorunlu = Preferences.Default.Get("MesafeZorunlu", 0);

        if (int.Parse(mesafeZorunlu.ToString()) == 1)
        {
            // The limit is stored as an int and defaults to 0 when absent. With a limit of 0, any
            // positive distance to the customer blocks the action.
            var MesafeDegeri = Preferences.Default.Get("Mesafe", 0);
            double mesafedegeri = double.Parse(MesafeDegeri.ToString());
            // The limit acts as a maximum. With Mesafe 200 and musteriyeOlanMesafe 350.5, the test
            // 200 < 350.5 blocks the action. At 150 the check passes, and equal values also pass.
            if (mesafedegeri < musteriyeOlanMesafe)
            {
                // The alert names the configured limit, not the measured distance to the customer.
                await DisplayAlert("Hata", "Musteriye " + mesafedegeri.ToString() + " metre mesafede olmadan iţlem yapamazsýnýz.", "Tamam");
                return;
            }
        }

        // Müţteri ve hareket bilgilerini alýn
        string musteriKodu = MusteriKoduLabel.Text;
        // Unlike the order handlers, which pass the _musteriKodu and _unvan fields, this page
        // receives the code and title as currently shown in the labels.
        string unvan = UnvanLabel.Text;
        string adres = AdresLabel.Text;
        string ilIlce = IlIlceLabel.Text;
        string hareketTipi = "A"; // Bu örnekte giriţ olarak sabitlenmiţ

        var settings = await App.Database.Table<Settings>().FirstOrDefaultAsync();


        // The final argument selects the page mode; OnMasrafIsleClicked builds the same page with
        // "MASRAF".
        TahsilatMasrafPage tahsilatSayfasi = new TahsilatMasrafPage(_kullaniciAdi, _lisansNumarasi, _sirketAdi, musteriKodu, unvan, adres, ilIlce, hareketTipi, "TAHSILAT");
        await Navigation.PushAsync(tahsilatSayfasi);
    }

    /// <summary>
    /// Opens TahsilatMasrafPage in "MASRAF" mode. It has no distance check and works only on the
    /// account whose code matches the logged-in user name.
    /// </summary>
    private async void OnMasrafIsleClicked(object sender, EventArgs e)
    {
        if (Preferences.Default.Get("Acilis", "").Equals("KM VE IRSALIYE TAKIP"))
        {
            if (AracKMEntry.Text == null)
            {
                AracKMEntry.BackgroundColor = Colors.Yellow;
                AracKMEntry.Focus();
                return;
            }
        }

        // Reads the same Masraf key that sets MasrafIsleButton visibility in
        // CheckAndSetButtonVisibility.
        var Masraf = Preferences.Default.Get("Masraf", false);
        if (!bool.Parse(Masraf.ToString()))
        {
            await DisplayAlert("Hata", "Masraf Yetkiniz bulunmamaktadýr. Yöneticiniz ile görüþünüz.", "Tamam");
            return;
        }

        // Müţteri ve hareket bilgilerini alýn
        string musteriKodu = MusteriKoduLabel.Text;
        string unvan = UnvanLabel.Text;
        string adres = AdresLabel.Text;
        string ilIlce = IlIlceLabel.Text;
        string hareketTipi = "A"; // Bu örnekte giriţ olarak sabitlenmiţ

        // The label text and _kullaniciAdi are compared by exact, case-sensitive string equality,
        // so "P01" and "p01" differ and the action is refused.
        if (musteriKodu != _kullaniciAdi)
        {
            await DisplayAlert("Masraf", "Masraf Ýţleme Sadece Plasiyer Kodu ile Ayný Kodda Açýlmýţ Cari Karta Yapýlabilir.", "Tamam");
            return;
        }

        var settings = await App.Database.Table<Settings>().FirstOrDefaultAsync();


        // Uses the same hareketTipi "A" as the collection path; only the last argument differs.
        TahsilatMasrafPage tahsilatSayfasi = new TahsilatMasrafPage(_kullaniciAdi, _lisansNumarasi, _sirketAdi, musteriKodu, unvan, adres, ilIlce, hareketTipi, "MASRAF");
        await Navigation.PushAsync(tahsilatSayfasi);
    }
    /// <summary>
    /// Opens SiparisPage for a purchase order once every guard in the chain passes.
    /// </summary>
    private async void OnAlisSiparisiClicked(object sender, EventArgs e)
    {

        if (Preferences.Default.Get("Acilis", "").Equals("KM VE IRSALIYE TAKIP"))
        {
            if (AracKMEntry.Text == null)
            {
                AracKMEntry.BackgroundColor = Colors.Yellow;
                AracKMEntry.Focus();
                return;
            }
        }

        // Both order handlers read the shared Siparis key, not Alis or Satis, even though the menu
        // shows their buttons from those keys.
        var Siparis = Preferences.Default.Get("Siparis", false);
        if (!bool.Parse(Siparis.ToString()))
        {
            await DisplayAlert("Hata", "Siparis Verme Yetkiniz bulunmamaktadýr. Yöneticiniz ile görüþünüz.", "Tamam");
            return;
        }

        // Same distance rule as the collection handler: it applies only when MesafeZorunlu is 1
        // and blocks when the stored limit is below musteriyeOlanMesafe.
        var mesafeZorunlu = Preferences.Default.Get("MesafeZorunlu", 0);

        if (int.Parse(mesafeZorunlu.ToString()) == 1)
        {
            var MesafeDegeri = Preferences.Default.Get("Mesafe", 0);
            double mesafedegeri = double.Parse(MesafeDegeri.ToString());
            if (mesafedegeri < musteriyeOlanMesafe)
            {
                await DisplayAlert("Hata", "Musteriye " + mesafedegeri.ToString() + " metre mesafede olmadan iţlem yapamazsýnýz.", "Tamam");
                return;
            }
        }



        // Customer details load lazily on the first order or document action. The flag is set only
        // after the await completes, so a load that throws leaves it false and the next tap tries
        // again. The SatisDursun and Aktif checks below rely on this load having run.
        if (!musteriDetayGosterildimi)
        {
            await LoadMusteriDetails();
            musteriDetayGosterildimi = true;
        }

        // SatisDursun is tested before Aktif, so a customer failing both sees only this alert.
        if (_musteriDetayModel.SatisDursun)
        {
            await DisplayAlert("Hata", "Musteri Satýţ Dursun olarak iţaretlenmiţ. iţlem yapamazsýnýz.", "Tamam");
            return;
        }

        if (!_musteriDetayModel.Aktif)
        {
            await DisplayAlert("Hata", "Musteri Aktif deđil. iţlem yapamazsýnýz.", "Tamam");
            return;
        }

        // Address and district come from the labels, while the customer code, address code and
        // title come from fields.
        string adres = AdresLabel.Text;
        string ilce = IlIlceLabel.Text;
        // Across these handlers, islemturu ALIS always pairs with hareketyeri GIRIS and SATIS with
        // CIKIS. siparisturu names the document kind, and belgeTipi is NORMAL except on the return
        // path.
        string islemturu = "ALIS";
        string siparisturu = "SIPARIS";
        string hareketyeri = "GIRIS";
        string belgeTipi = "NORMAL";

      


        // Yeni SiparisPage'i açýn ve müţteri bilgilerini ve diđer alanlarý gönderin
        SiparisPage yeniSiparisPage = new SiparisPage(
            _kullaniciAdi, _lisansNumarasi, _sirketAdi,_musteriKodu, _adresKodu,  _unvan, adres,  ilce, islemturu ,siparisturu,hareketyeri, belgeTipi,
            _musteriDetayModel ,true
        );

        // Yeni sayfaya geçiţ
        Navigation.PushAsync(yeniSiparisPage);
    }
    /// <summary>
    /// Mirrors OnAlisSiparisiClicked with islemturu "SATIS" and hareketyeri "CIKIS"; the guards and
    /// target page are the same.
    /// </summary>
    private async void OnSatisSiparisiClicked(object sender, EventArgs e)
    {

        if (Preferences.Default.Get("Acilis", "").Equals("KM VE IRSALIYE TAKIP"))
        {
            if (AracKMEntry.Text == null)
            {
                AracKMEntry.BackgroundColor = Colors.Yellow;
                AracKMEntry.Focus();
                return;
            }
        }


        // The Siparis key is checked here too, so one flag permits or refuses orders in both
        // directions.
        var Siparis = Preferences.Default.Get("Siparis", false);
        if (!bool.Parse(Siparis.ToString()))
        {
            await DisplayAlert("Hata", "Siparis Alma Yetkiniz bulunmamaktadýr. Yöneticiniz ile görüþünüz.", "Tamam");
            return;
        }

        var mesafeZorunlu = Preferences.Default.Get("MesafeZorunlu", 0);

        if (int.Parse(mesafeZorunlu.ToString()) == 1)
        {
            var MesafeDegeri = Preferences.Default.Get("Mesafe", 0);
            double mesafedegeri = double.Parse(MesafeDegeri.ToString());
            if (mesafedegeri < musteriyeOlanMesafe)
            {
                await DisplayAlert("Hata", "Musteriye " + mesafedegeri.ToString()+ " metre mesafede olmadan iţlem yapamazsýnýz.", "Tamam");
                return;
            }
        }



        // Shares musteriDetayGosterildimi with the other document handlers, so whichever of them
        // runs first performs the load for all of them.
        if (!musteriDetayGosterildimi)
        {
            await LoadMusteriDetails();
            musteriDetayGosterildimi = true;
        }

        if (_musteriDetayModel.SatisDursun)
        {
            await DisplayAlert("Hata", "Musteri Satýţ Dursun olarak iţaretlenmiţ. iţlem yapamazsýnýz.", "Tamam");
            return;
        }

        if (!_musteriDetayModel.Aktif)
        {
            await DisplayAlert("Hata", "Musteri Aktif deđil. iţlem yapamazsýnýz.", "Tamam");
            return;
        }
        string adres = AdresLabel.Text;
        string ilce = IlIlceLabel.Text;
        // SATIS with CIKIS marks the outbound direction for SiparisPage.
        string islemturu = "SATIS";
        string siparisturu = "SIPARIS";
        string hareketyeri = "CIKIS";
        string belgeTipi = "NORMAL";



        // Yeni SiparisPage'i açýn ve müţteri bilgilerini ve diđer alanlarý gönderin
        SiparisPage yeniSiparisPage = new SiparisPage(
            _kullaniciAdi, _lisansNumarasi, _sirketAdi, _musteriKodu, _adresKodu, _unvan, adres, ilce, islemturu , siparisturu , hareketyeri , belgeTipi,
            _musteriDetayModel , true
        );

        // Yeni sayfaya geçiţ
        Navigation.PushAsync(yeniSiparisPage);
    }
    /// <summary>
    /// Opens FaturaPage for a purchase invoice, using the same guard chain as the order handlers.
    /// </summary>
    private async void OnAlisFaturasiClicked(object sender, EventArgs e)
    {

        if (Preferences.Default.Get("Acilis", "").Equals("KM VE IRSALIYE TAKIP"))
        {
            if (AracKMEntry.Text == null)
            {
                AracKMEntry.BackgroundColor = Colors.Yellow;
                AracKMEntry.Focus();
                return;
            }
        }

        // The permission read here is the Satis key, the same one the sales invoice handler reads.
        var Satis = Preferences.Default.Get("Satis", false);
        if (!bool.Parse(Satis.ToString()))
        {
            await DisplayAlert("Hata", "Satýţ Yetkiniz bulunmamaktadýr. Yöneticiniz ile görüþünüz.", "Tamam");
            return;
        }

        var mesafeZorunlu = Preferences.Default.Get("MesafeZorunlu", 0);

        if (int.Parse(mesafeZorunlu.ToString()) == 1)
        {
            var MesafeDegeri = Preferences.Default.Get("Mesafe", 0);
            double mesafedegeri = double.Parse(MesafeDegeri.ToString());
            if (mesafedegeri < musteriyeOlanMesafe)
            {
                await DisplayAlert("Hata", "Musteriye " + mesafedegeri.ToString() + " metre mesafede olmadan iţlem yapamazsýnýz.", "Tamam");
                return;
            }
        }



        if (!musteriDetayGosterildimi)
        {
            await LoadMusteriDetails();
            musteriDetayGosterildimi = true;
        }

        if (_musteriDetayModel.SatisDursun)
        {
            await DisplayAlert("Hata", "Musteri Satýţ Dursun olarak iţaretlenmiţ. iţlem yapamazsýnýz.", "Tamam");
            return;
        }

        if (!_musteriDetayModel.Aktif)
        {
            await DisplayAlert("Hata", "Musteri Aktif deđil. iţlem yapamazsýnýz.", "Tamam");
            return;
        }

        string adres = AdresLabel.Text;
        string ilce = IlIlceLabel.Text;
        string islemturu = "ALIS";
        // siparisturu "FATURA" tells the page which document kind to build, paired here with ALIS
        // and GIRIS.
        string siparisturu = "FATURA";
        string hareketyeri = "GIRIS";
        string belgeTipi = "NORMAL";



        // Yeni FaturaPage'ni açýn ve müţteri bilgilerini ve diđer alanlarý gönderin
        FaturaPage yeniFaturaPage = new FaturaPage(
            _kullaniciAdi, _lisansNumarasi, _sirketAdi,  _musteriKodu,  _adresKodu, _unvan, adres, ilce, islemturu , siparisturu , hareketyeri , belgeTipi,
            _musteriDetayModel , true
        );

        // Yeni sayfaya geçiţ
        Navigation.PushAsync(yeniFaturaPage);
    }
    /// <summary>
    /// Sales invoice: identical to OnAlisFaturasiClicked except for islemturu "SATIS" and
    /// hareketyeri "CIKIS".
    /// </summary>
    private async void OnSatisFaturasiClicked(object sender, EventArgs e)
    {

        if (Preferences.Default.Get("Acilis", "").Equals("KM VE IRSALIYE TAKIP"))
        {
            if (AracKMEntry.Text == null)
            {
                AracKMEntry.BackgroundColor = Colors.Yellow;
                AracKMEntry.Focus();
                return;
            }
        }

        var Satis = Preferences.Default.Get("Satis", false);
        if (!bool.Parse(Satis.ToString()))
        {
            await DisplayAlert("Hata", "Satýţ Yetkiniz bulunmamaktadýr. Yöneticiniz ile görüþünüz.", "Tamam");
            return;
        }

        var mesafeZorunlu = Preferences.Default.Get("MesafeZorunlu", 0);

        if (int.Parse(mesafeZorunlu.ToString()) == 1)
        {
            var MesafeDegeri = Preferences.Default.Get("Mesafe", 0);
            double mesafedegeri = double.Parse(MesafeDegeri.ToString());
            if (mesafedegeri < musteriyeOlanMesafe)
            {
                await DisplayAlert("Hata", "Musteriye " + mesafedegeri.ToString() + " metre mesafede olmadan iţlem yapamazsýnýz.", "Tamam");
                return;
            }
        }



        if (!musteriDetayGosterildimi)
        {
            await LoadMusteriDetails();
            musteriDetayGosterildimi = true;
        }

        if (_musteriDetayModel.SatisDursun)
        {
            await DisplayAlert("Hata", "Musteri Satýţ Dursun olarak iţaretlenmiţ. iţlem yapamazsýnýz.", "Tamam");
            return;
        }

        if (!_musteriDetayModel.Aktif)
        {
            await DisplayAlert("Hata", "Musteri Aktif deđil. iţlem yapamazsýnýz.", "Tamam");
            return;
        }

        string adres = AdresLabel.Text;
        string ilce = IlIlceLabel.Text;
        string islemturu = "SATIS";
        string siparisturu = "FATURA";
        string hareketyeri = "CIKIS";
        string belgeTipi = "NORMAL";



        // Yeni FaturaPage'ni açýn ve müţteri bilgilerini ve diđer alanlarý gönderin
        FaturaPage yeniFaturaPage = new FaturaPage(
            _kullaniciAdi, _lisansNumarasi, _sirketAdi, _musteriKodu, _adresKodu, _unvan, adres, ilce, islemturu , siparisturu , hareketyeri , belgeTipi,
            _musteriDetayModel , true
        );

        // Yeni sayfaya geçiţ
        Navigation.PushAsync(yeniFaturaPage);
    }

    /// <summary>
    /// Opens IrsaliyePage for a purchase dispatch note after the same guard chain.
    /// </summary>
    private async void OnAlisIrsaliyesiClicked(object sender, EventArgs e)
    {

        if (Preferences.Default.Get("Acilis", "").Equals("KM VE IRSALIYE TAKIP"))
        {
            if (AracKMEntry.Text == null)
            {
                AracKMEntry.BackgroundColor = Colors.Yellow;
                AracKMEntry.Focus();           
                return;
            }
        }

        // Both dispatch handlers read the Irsaliye key, which is held here in a local named Satis.
        var Satis = Preferences.Default.Get("Irsaliye", false);
        if (!bool.Parse(Satis.ToString()))
        {
            await DisplayAlert("Hata", "Irsaliye Yetkiniz bulunmamaktadýr. Yöneticiniz ile görüþünüz.", "Tamam");
            return;
        }
        var mesafeZorunlu = Preferences.Default.Get("MesafeZorunlu", 0);

        if (int.Parse(mesafeZorunlu.ToString()) == 1)
        {
            var MesafeDegeri = Preferences.Default.Get("Mesafe", 0);
            double mesafedegeri = double.Parse(MesafeDegeri.ToString());
            if (mesafedegeri < musteriyeOlanMesafe)
            {
                await DisplayAlert("Hata", "Musteriye " + mesafedegeri.ToString() + " metre mesafede olmadan iţlem yapamazsýnýz.", "Tamam");
                return;
            }
        }



        if (!musteriDetayGosterildimi)
        {
            await LoadMusteriDetails();
            musteriDetayGosterildimi = true;
        }

        if (_musteriDetayModel.SatisDursun)
        {
            await DisplayAlert("Hata", "Musteri Satýţ Dursun olarak iţaretlenmiţ. iţlem yapamazsýnýz.", "Tamam");
            return;
        }

        if (!_musteriDetayModel.Aktif)
        {
            await DisplayAlert("Hata", "Musteri Aktif deđil. iţlem yapamazsýnýz.", "Tamam");
            return;
        }

        string adres = AdresLabel.Text;
        string ilce = IlIlceLabel.Text;
        string islemturu = "ALIS";
        // "IRSALIYE" together with belgeTipi "NORMAL" marks a regular dispatch note; the return
        // invoice path uses "IADE" instead.
        string siparisturu = "IRSALIYE";
        string hareketyeri = "GIRIS";
        string belgeTipi = "NORMAL";



        // Yeni IrsaliyePage'i açýn ve müţteri bilgilerini ve diđer alanlarý gönderin
        IrsaliyePage yeniFaturaPage = new IrsaliyePage(
            _kullaniciAdi, _lisansNumarasi, _sirketAdi, _musteriKodu, _adresKodu, _unvan, adres, ilce, islemturu , siparisturu , hareketyeri , belgeTipi,
            _musteriDetayModel ,true
        );

        // Yeni sayfaya geçiţ
        Navigation.PushAsync(yeniFaturaPage);
    }
    /// <summary>
    /// Sales dispatch note: identical to OnAlisIrsaliyesiClicked except for SATIS and CIKIS.
    /// </summary>
    private async void OnSatisIrsaliyesiClicked(object sender, EventArgs e)
    {

        if (Preferences.Default.Get("Acilis", "").Equals("KM VE IRSALIYE TAKIP"))
        {
            if (AracKMEntry.Text == null)
            {
                AracKMEntry.BackgroundColor = Colors.Yellow;
                AracKMEntry.Focus();
                return;
            }
        }

        // The button's visibility comes from the Satis key, but the tap is allowed only by
        // Irsaliye, so both must be true for the note page to open.
        var Satis = Preferences.Default.Get("Irsaliye", false);
        if (!bool.Parse(Satis.ToString()))
        {
            await DisplayAlert("Hata", "Irsaliye Yetkiniz bulunmamaktadýr. Yöneticiniz ile görüþünüz.", "Tamam");
            return;
        }

        var mesafeZorunlu = Preferences.Default.Get("MesafeZorunlu", 0);

        if (int.Parse(mesafeZorunlu.ToString()) == 1)
        {
            var MesafeDegeri = Preferences.Default.Get("Mesafe", 0);
            double mesafedegeri = double.Parse(MesafeDegeri.ToString());
            if (mesafedegeri < musteriyeOlanMesafe)
            {
                await DisplayAlert("Hata", "Musteriye " + mesafedegeri.ToString() + " metre mesafede olmadan iţlem yapamazsýnýz.", "Tamam");
                return;
            }
        }



        if (!musteriDetayGosterildimi)
        {
            await LoadMusteriDetails();
            musteriDetayGosterildimi = true;
        }

        if (_musteriDetayModel.SatisDursun)
        {
            await DisplayAlert("Hata", "Musteri Satýţ Dursun olarak iţaretlenmiţ. iţlem yapamazsýnýz.", "Tamam");
            return;
        }

        if (!_musteriDetayModel.Aktif)
        {
            await DisplayAlert("Hata", "Musteri Aktif deđil. iţlem yapamazsýnýz.", "Tamam");
            return;
        }

        string adres = AdresLabel.Text;
        string ilce = IlIlceLabel.Text;
        string islemturu = "SATIS";
        string siparisturu = "IRSALIYE";
        string hareketyeri = "CIKIS";
        string belgeTipi = "NORMAL";



        // Yeni IrsaliyePage'i açýn ve müţteri bilgilerini ve diđer alanlarý gönderin
        IrsaliyePage yeniFaturaPage = new IrsaliyePage(
            _kullaniciAdi, _lisansNumarasi, _sirketAdi, _musteriKodu, _adresKodu, _unvan, adres, ilce, islemturu , siparisturu , hareketyeri , belgeTipi,
            _musteriDetayModel ,true
        );

        // Yeni sayfaya geçiţ
        Navigation.PushAsync(yeniFaturaPage);
    }

    /// <summary>
    /// Opens FaturaPage for a purchase return invoice, with the same codes as the purchase invoice
    /// except belgeTipi.
    /// </summary>
    private async void OnAlisIadeFaturasiClicked(object sender, EventArgs e)
    {

        if (Preferences.Default.Get("Acilis", "").Equals("KM VE IRSALIYE TAKIP"))
        {
            if (AracKMEntry.Text == null)
            {
                AracKMEntry.BackgroundColor = Colors.Yellow;
                AracKMEntry.Focus();
                return;
            }
        }

        // The gate uses the Satis key, as both invoice handlers do.
        var Satis = Preferences.Default.Get("Satis", false);
        if (!bool.Parse(Satis.ToString()))
        {
            await DisplayAlert("Hata", "Alýţ Iade Yetkiniz bulunmamaktadýr. Yöneticiniz ile görüţünüz.", "Tamam");
            return;
        }

        var mesafeZorunlu = Preferences.Default.Get("MesafeZorunlu", 0);

        if (int.Parse(mesafeZorunlu.ToString()) == 1)
        {
            var MesafeDegeri = Preferences.Default.Get("Mesafe", 0);
            double mesafedegeri = double.Parse(MesafeDegeri.ToString());
            if (mesafedegeri < musteriyeOlanMesafe)
            {
                await DisplayAlert("Hata", "Musteriye " + mesafedegeri.ToString() + " metre mesafede olmadan iţlem yapamazsýnýz.", "Tamam");
                return;
            }
        }



        // Same lazy load as in the other document handlers; once any of them has completed it, the
        // load is skipped here.
        if (!musteriDetayGosterildimi)
        {
            await LoadMusteriDetails();
            musteriDetayGosterildimi = true;
        }

        if (_musteriDetayModel.SatisDursun)
        {
            await DisplayAlert("Hata", "Musteri Satýţ Dursun olarak iţaretlenmiţ. iţlem yapamazsýnýz.", "Tamam");
            return;
        }

        if (!_musteriDetayModel.Aktif)
        {
            await DisplayAlert("Hata", "Musteri Aktif deđil. iţlem yapamazsýnýz.", "Tamam");
            return;
        }

        string adres = AdresLabel.Text;
        string ilce = IlIlceLabel.Text;
        string islemturu = "ALIS";
        string siparisturu = "FATURA";
        string hareketyeri = "GIRIS";
        // "IADE" is the only value that separates this call from the one in OnAlisFaturasiClicked.
        string belgeTipi = "IADE";


       
        
        // Yeni FaturaPage'ni açýn ve müţteri bilgilerini ve diđer alanlarý gönderin
        FaturaPage yeniFaturaPage = new FaturaPage(
            _kullaniciAdi, _lisansNumarasi, _sirketAdi, _musteriKodu, _adresKodu, _unvan, adres, ilce, islemturu , siparisturu , hareketyeri , belgeTipi,
            _musteriDetayModel ,true
        );

        // Yeni sayfaya geçiţ
        Navigation.PushAsync(yeniFaturaPage);
    }
}
