/*
 * Reports page: it keeps the license number, tracking code, user name and company name passed to
 * its constructor, and on a button click reads the start and end date pickers and the report-type
 * picker, then awaits the loader matching the selected type. Collection, expense and the combined
 * collection-and-expense report share one loader that receives a type code, while the depot stock
 * report takes a depot number from preferences instead of the dates.
 */
using ExpCS = System.Linq.Expressions;
using MideTra.Models;
using MideTra.Services;
using Microsoft.Extensions.Logging;
using System.Linq.Expressions;
using System.Web;
using ZXing;

namespace MideTra.Pages;

public partial class RaporlarPage : ContentPage
{
    private string _lisansNumarasi;
    private string _gpsTakipKodu;
    private string _kullaniciAdi;
    private string _sirketAdi;
    private MusteriDetayModel _musteriDetayModel;
    public RaporlarPage(string lisansNumarasi, string gpsTakipKodu, string kullaniciAdi, string sirketAdi)
	{
		InitializeComponent();
        _lisansNumarasi = lisansNumarasi;
        _gpsTakipKodu = gpsTakipKodu;
        _kullaniciAdi = kullaniciAdi;
        _sirketAdi = sirketAdi;
    }

    private async void OnRaporlaButtonClicked(object sender, EventArgs e)
    {
        // A picker with no date falls back to today, so an empty start and end yield a single-day
        // range.
        var baslangicTarihi = BaslangicTarihiPicker.Date ?? DateTime.Today;
        var bitisTarihi = BitisTarihiPicker.Date ?? DateTime.Today;
        var raporTipi = RaporTipiPicker.SelectedItem?.ToString();

        // With nothing selected the user is alerted and no loader runs.
        if(raporTipi is null)
        {
            await DisplayAlert("Hata", "Lütfen bir rapor tipi seçiniz.", "Tamam");
            return;
        }

        // Matching is exact, case-sensitive comparison against the picker's display text, so a
        // type matching none of these branches does nothing.
        if(raporTipi == "Tahsilat")
        {
            // The third argument is the code that tells the shared loader which records to report.
            await LoadTahsilatRaporu(baslangicTarihi,bitisTarihi, "TAHSILAT");
        }
        else if (raporTipi == "Masraf")
        {
            await LoadTahsilatRaporu(baslangicTarihi, bitisTarihi, "MASRAF");
        }
        else if (raporTipi == "Tahsilat ve Masraf")
        {
            await LoadTahsilatRaporu(baslangicTarihi, bitisTarihi, "TAHSILATVEMASRAF");
        }
        else if (raporTipi == "Ziyaret")
        {
            await LoadZiyaretRaporu(baslangicTarihi, bitisTarihi); 
        }
        else if (raporTipi == "Teklif")
        {
            await LoadTeklifRaporu(baslangicTarihi, bitisTarihi); 
        }
        else if (raporTipi == "Satış")
        {
            await LoadSatisRaporu(baslangicTarihi, bitisTarihi); 
        }
        else if (raporTipi == "Satış ve Tahsilat")
        {
            await LoadSatisVeTahsilatRaporu(baslangicTarihi, bitisTarihi); 
        }
        else if (raporTipi == "İrsaliye")
        {
            await LoadIrsaliyeRaporu(baslangicTarihi, bitisTarihi); 
        }
        else if (raporTipi == "Sipariş")
        {
            await LoadSiparisRaporu(baslangicTarihi, bitisTarihi); 
        }
        else if (raporTipi == "Alış İade")
        {
            await LoadAlisIadeRaporu(baslangicTarihi, bitisTarihi); 
        }
        else if (raporTipi == "Satış İade")
        {
            await LoadSatisIadeRaporu(baslangicTarihi, bitisTarihi); 
        }
        else if (raporTipi == "Araç Yükleme")
        {
            await LoadAracYuklemeRaporu(baslangicTarihi, bitisTarihi); 
        }
        else if (raporTipi == "Araç Boşaltma")
        {
            await LoadAracBosaltmaRaporu(baslangicTarihi, bitisTarihi); 
        }
        else if (raporTipi == "Depo Stok Raporu")
        {
			// The depot is stored as a string defaulting to "0"; int.Parse throws if the stored
			// value is not numeric.
			string result = Preferences.Default.Get("PlasiyerCikisDepo", "0");
			await LoadDepoStokRaporu(int.Parse(result.ToString()));
		}


	}
}
