/*
 * Builds a new customer record from the page's entry fields and the device's last known location,
 * serializes it to camelCase JSON and sends it with a PUT to the customer-save endpoint. The
 * constructor stores the user name, license number, company name and API base URL, and the save
 * handler reads them on every click. On a success status the user is told and the entries are
 * cleared; otherwise the response body or exception message is shown.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using MideTra.Models;
using MideTra.Pages;
using MideTra.Services;
using Microsoft.Maui.Devices.Sensors; // Geolocation için

namespace MideTra.Pages;

public partial class YeniMusteriPage : ContentPage
{
    // API bilgisi
    private readonly string _apiUrl = "";
    /// <summary>
    /// These values are set once in the constructor and sent as query parameters on every save.
    /// </summary>
    private readonly string _kullaniciAdi = "";
    private readonly string _lisansNumarasi = "";
    private readonly string _sirketAdi= "";
    
    public YeniMusteriPage(string kullaniciadi, string lisansNumarasi, string sirketAdi)
    {
		// The URL is read only when the page is created, so a page opened earlier keeps the value
		// it read then.
		_apiUrl = ApiSettingsPage.APIURL;
		_lisansNumarasi = lisansNumarasi;
		_sirketAdi = sirketAdi;
		_kullaniciAdi = kullaniciadi;
		
		InitializeComponent();
		
		// Switch'i aktif et ve etkileşimli yap
		ResmiSwitch.IsEnabled = true;
	}
	
	private async void OnKaydetClicked(object sender, EventArgs e)
	{
		try
		{
			// Coordinates stay 0 when no last known location is available.
			double enlem = 0;
			double boylam = 0;

			// Konum al
			var konum = await Geolocation.GetLastKnownLocationAsync();
			// GetLastKnownLocationAsync returns a cached fix and does not start a new reading, so
			// it can be null.
			if (konum != null)
			{
				enlem = konum.Latitude;
				boylam = konum.Longitude;
			}

			// Müşteri modeli
			var yeniMusteri = new MusteriDetayModel
			{
				PlasiyerKodu = _kullaniciAdi ?? "",
				MusteriKodu = "",
				Unvan = UnvanEntry.Text ?? "",
				Unvan2 = Unvan2Entry.Text ?? "",
				Adres = AdresEntry.Text ?? "",
				Il = IlEntry.Text ?? "",
				Ilce = IlceEntry.Text ?? "",
				Enlem = enlem,
				Boylam = boylam,
				AdresKodu = 0,
				SiraNo = 0,
				BAKIYE = 0,
				IskontoKodu = "",
				VergiDairesi = VergiDairesiEntry.Text ?? "",
				VergiNumarasi = VergiNumarasiEntry.Text ?? "",
				PostaKodu = "",
				RiskSiniri = 0,
				Teminati = 0,
				IskontoOrani = 0,
				IskontoOrani2 = 0,
				IskontoOrani3 = 0,
				Email = "",
				Web = "",
				TcKimlikNo = VergiNumarasiEntry.Text ?? "",
				SatisDursun = false,
				Aktif = true,
				VadeOrani = 0,
				OzelKodu = "",
				DovizTuru = "TL",
				Barkod = "",
				Sifre = Guid.NewGuid().ToString(),
				OrtalamaVade = 0,
				SektorKodu = "",
				Gsm = "",
				Resmi = ResmiSwitch.IsToggled ? 1 : 0,
				EFatura = 0,
				EFaturaTipi = 0,
				AnaCari = 0,
				AnaMusteriKodu = string.Empty,
				AcilisSaati = DateTime.Now,
				KapanisSaati = DateTime.Now,
				TeslimSaati = DateTime.Now,
				Demirbas = string.Empty,
				CalismaDovizTipi = string.Empty,
				CalismaDovizTipiAdi = string.Empty,
				Aciklama = string.Empty,
				BankaAdi1 = string.Empty,
				BankaSube1 = string.Empty,
				BankaHesap1 = string.Empty,
				BankaAdi2 = string.Empty,
				BankaSube2 = string.Empty,
				BankaHesap2 = string.Empty,
				BankaAdi3 = string.Empty,
				BankaSube3 = string.Empty,
				BankaHesap3 = string.Empty
			};

			// JSON olarak serialize et
			string musteriJson = JsonSerializer.Serialize(yeniMusteri, new JsonSerializerOptions
			{
				PropertyNamingPolicy = JsonNamingPolicy.CamelCase
			});

			using var httpClientHandler = new HttpClientHandler();

			using var httpClient = new HttpClient(httpClientHandler);

			// If the request runs past 15 seconds, HttpClient throws and the catch below shows the
			// message.
			httpClient.Timeout = TimeSpan.FromSeconds(15);

			// Each value is escaped so that spaces or ampersands in names cannot break the query
			// string, and a null becomes an empty parameter.
			string endpoint = $"{_apiUrl}/api/Musteri/KaydetMusteri?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}";

			// İstek gönder
			var response = await httpClient.PutAsync(endpoint, new StringContent(musteriJson, Encoding.UTF8, "application/json"));

			// Cevabı işle
			if (response.IsSuccessStatusCode)
			{
				await DisplayAlert("Başarılı", "Müşteri kaydedildi.", "Tamam");
				// Sayfadaki tüm inputları temizle
				await EkraniTemizle();
			}
			else
			{
				// On a non-success status the raw response body goes into the alert, and the
				// entries are kept so the user can retry.
				var hataMesaji = await response.Content.ReadAsStringAsync();
				await DisplayAlert("Hata", $"Kayıt sırasında hata oluştu: {hataMesaji}", "Tamam");
			}
		}
		catch (Exception ex)
		{
			// Catches location, serialization, network and timeout failures alike; the inputs are
			// not cleared.
			await DisplayAlert("Hata", $"Bir hata oluştu: {ex.Message}", "Tamam");
		}
	}

	/// <summary>
	/// Clears only the seven text entries; the Resmi switch keeps its toggled state.
	/// </summary>
	private async Task EkraniTemizle()
	{
		// Tüm inputları temizle
		UnvanEntry.Text = ""; // Ünvan
		Unvan2Entry.Text = ""; // Ünvan 2
		AdresEntry.Text = ""; // Adres
		IlceEntry.Text = ""; // İlçe
		IlEntry.Text = ""; // İl
		VergiDairesiEntry.Text = ""; // Vergi Dairesi
		VergiNumarasiEntry.Text = ""; // Vergi Numarası
	}
}
