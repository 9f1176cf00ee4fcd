using Microsoft.Maui.Controls;
using System;
using System.Linq;
using System.Text;
using MideTra.Managers;
using MideTra.Classes;
using Microsoft.Maui.Dispatching;
using System.Text.Json;
using MideTra.CommonMethod;
using Microsoft.Maui.Graphics;
using MideTra.Services;
using SkiaSharp;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Net.Http.Json;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;
using Microsoft.Extensions.DependencyInjection;
using ZXing.Net.Maui;
using ZXing.Net.Maui.Controls;
using SkiaSharp.Views.Maui;
using Colors = Microsoft.Maui.Graphics.Colors;
using System.Threading.Tasks;
#if IOS
using UIKit;
#endif


namespace MideTra.Pages;

public partial class FaturaPage : TabbedPage
{
    public static string BelgeTipi;
    public ObservableCollection<FaturaSatir> EklenenSatirlar { get; set; } = new ObservableCollection<FaturaSatir>();
    public FaturaViewModel ViewModel { get; set; } // ViewModel

    public FaturaPage()
    {
        ViewModel = new FaturaViewModel(); // ViewModel'i başlat;
        BindingContext = ViewModel;
        InitializeComponent();
        this.Appearing += FaturaPage_Appearing; // OnAppearing olayını bağlama
        EvrakSeriEntry.Text = Preferences.Get("FaturaSeri", "");
    }
    private async void FaturaPage_Appearing(object sender, EventArgs e)
    {

        // Sayfa açıldığında tüm sayfaları aktif yapın

        foreach (var page in Children)
        {
            page.IsVisible = true;
        }
    }


    private async void OnStokSecClicked(object sender, EventArgs e)
    {
        // Yetki kontrolü
        if (!await IzinKontrol.IzinVarMi("d_Stoklar"))
        {
            return;
        }

        // Evrak bilgilerini nesneye aktar
        var myFaturaObject = new FaturaObject
            {
                EvrakSeri = EvrakSeriEntry.Text,
                EvrakSira = string.IsNullOrWhiteSpace(EvrakSiraEntry.Text) ? 0 : Convert.ToInt32(EvrakSiraEntry.Text),
                EvrakTarihi = EvrakTarihiPicker.Date,
                TeslimTarihi = TeslimTarihiPicker.Date,
                CariKodu = ViewModel.MusteriKoduLabel.Text,
                CariUnvan = ViewModel.UnvanLabel.Text,
                DepoNo = (DepoPicker.SelectedIndex + 1),
                DovizTipi = (byte)(DovizTipiPicker.SelectedIndex + 1),
                OdemeTipi = (byte)(OdemeTipiPicker.SelectedIndex + 1),
                OdemeTarihi = OdemeTarihiPicker.Date,
                OzelKod1 = OzelKodPicker.SelectedItem?.ToString(),
                Satirlar = EklenenSatirlar.ToList()
            };

        // StokPage'e yönlendir ve stok verisiyle StokKartiPage aç
        await Navigation.PushAsync(new StokPage(Preferences.Get("SatisKategoriSecimi", ""), myFaturaObject));
    }


    private async void SatirEkleClicked(object sender, EventArgs e)
    {
        string stokKodu = StokKoduLabel.Text;

        try
        {
        if (EvrakSeriEntry.Text == "SIP")
        {

            string jsonStok = $@"{{
                        ""Kod"": ""{stokKodu}""
                        }}";

            string serviceUrl = DataAccess.GetServiceUrl() + "/Stok/StokBilgileriniGetir";
            string stokJsonResult = await Authentication.PostJsonData(serviceUrl, jsonStok);

            var eklenenSatir = new FaturaSatir
            {
                SatirNo = EklenenSatirlar.Count + 1,
                StokKodu = stokKodu,
                StokAdi = StokAdiLabel.Text,
                Miktar = decimal.Parse(MiktarEntry.Text),
                BirimKodu = BirimKoduPicker.SelectedItem.ToString(),
                Fiyat = decimal.Parse(FiyatLabel.Text),
                KdvOrani = decimal.Parse($"{KdvEntry.Text}"),
                Iskonto1 = decimal.Parse(Iskonto1.Text),
                KdvTutari = decimal.Parse((decimal.Parse(MiktarEntry.Text) * decimal.Parse(FiyatLabel.Text) *
                                    (decimal.Parse(KdvEntry.Text) / 100)).ToString("F2")),
                SatirToplami = decimal.Parse(
                    (decimal.Parse(MiktarEntry.Text) * decimal.Parse(FiyatLabel.Text)).ToString("F2")),
                Aciklama = AciklamaEntry.Text,
                KampanyaID = 0
            };
            eklenenSatir.IskontoToplami = decimal.Parse(
                            (decimal.Parse(eklenenSatir.SatirToplami.ToString("F2")) * (decimal.Parse(eklenenSatir.Iskonto1.ToString("F2")) / 100)).ToString("F2"));
            eklenenSatir.AraToplam = eklenenSatir.SatirToplami;
            eklenenSatir.IskontoluAraToplam = decimal.Parse((eklenenSatir.SatirToplami - eklenenSatir.IskontoToplami).ToString("F2"));

            // Satırı ObservableCollection'a ekleyin
            EklenenSatirlar.Add(eklenenSatir);
        }
        else
        {
            var eklenenSatir = new FaturaSatir
            {
                SatirNo = EklenenSatirlar.Count + 1,
                StokKodu = stokKodu,
                StokAdi = StokAdiLabel.Text,
                Miktar = decimal.Parse(MiktarEntry.Text),
                BirimKodu = BirimKoduPicker.SelectedItem.ToString(),
                Fiyat = decimal.Parse(FiyatLabel.Text),
                KdvOrani = decimal.Parse($"{KdvEntry.Text}"),
                Iskonto1 = decimal.Parse(Iskonto1.Text),
                Iskonto2 = decimal.Parse(Iskonto2.Text),
                Iskonto3 = decimal.Parse(Iskonto3.Text),
                Iskonto4 = decimal.Parse(Iskonto4.Text),
                KdvTutari = decimal.Parse((decimal.Parse(MiktarEntry.Text) * decimal.Parse(FiyatLabel.Text) *
                                    (decimal.Parse(KdvEntry.Text) / 100)).ToString("F2")),
                SatirToplami = decimal.Parse(
                    (decimal.Parse(MiktarEntry.Text) * decimal.Parse(FiyatLabel.Text)).ToString("F2")),
                IskontoToplami = decimal.Parse(
                    (decimal.Parse((decimal.Parse(MiktarEntry.Text) * decimal.Parse(FiyatLabel.Text)).ToString("F2")) * (1 - (1 - decimal.Parse(Iskonto1.Text) / 100) * (1 - decimal.Parse(Iskonto2.Text) / 100) * (1 - decimal.Parse(Iskonto3.Text) / 100) * (1 - decimal.Parse(Iskonto4.Text) / 100))).ToString("F2")),
                AraToplam = decimal.Parse(
                    (decimal.Parse(MiktarEntry.Text) * decimal.Parse(FiyatLabel.Text)).ToString("F2")),
                Aciklama = AciklamaEntry.Text,
                KampanyaID = 0
            };
            eklenenSatir.IskontoluAraToplam = decimal.Parse((eklenenSatir.SatirToplami - eklenenSatir.IskontoToplami).ToString("F2"));

            // Satırı ObservableCollection'a ekleyin
            EklenenSatirlar.Add(eklenenSatir);
        }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", ex.Message, "Tamam");
        }
    }

    // Bu metod, kampanyaları yükler ve satırlara atar
    private async Task LoadCampaignsAsync()
    {
        if (EklenenSatirlar == null || EklenenSatirlar.Count == 0)
        {
            KampanyalarFrame.IsVisible = false;
            return;
        }

        foreach (var satir in EklenenSatirlar)
        {
            if (double.TryParse(satir.StokKodu, out double stokKodu))
            {
                string requestUri = $"http://{Preferences.Get("ApiAdres", "")}/api/Kampanya/{satir.StokKodu}"; // API URL
                string JsonMsg = "{" +
                              "\"FirmaKodu\":\"" + DataAccess.GetFirmaKodu() + "\"," +
                              "\"SubeKodu\":\"" + UserSession.GetValue("KullaniciSubeKodu")?.ToString().Trim() + "\"" +
                              "}";
                string kampanyaJson = await Authentication.PostJsonData(requestUri, JsonMsg);

                var kampanyalar = JsonSerializer.Deserialize<List<Campaign>>(kampanyaJson);
                var seciliKampanyalar = kampanyalar.Where(k => k.StokKodu == satir.StokKodu).ToList();

                foreach (var kampanya in seciliKampanyalar)
                {
                    // KampanyaId'yi int'ye dönüştürüyoruz
                    if (int.TryParse(kampanya.KampanyaId, out int kampanyaId))
                    {
                        satir.KampanyaID = kampanyaId;
                    }
                }
            }
            else
            {
                KampanyalarFrame.IsVisible = false;
                continue; // Eğer dönüşüm başarılı değilse bir sonraki öğeye geç
            }
        }
    }




    private async void OnStokArandi(object sender, EventArgs e)
    {
        var stokkodu = StokAramaBar.Text;
        string jsonStok = $@"{{
                        ""Kod"": ""{stokkodu}""
                        }}";
        string serviceUrl = DataAccess.GetServiceUrl() + "/Stok/StokBilgileriniGetir";
        // 1. Stok verisini API'den JSON olarak al
        string stokJsonResult = await Authentication.PostJsonData(serviceUrl, jsonStok);
        var myStokObject = JsonSerializer.Deserialize<StokObject>(stokJsonResult);
        // 2. Stok bilgilerini etiketlere yaz
        if (myStokObject != null && stokkodu == myStokObject.StokKodu)
        {
            StokKoduLabel.Text = myStokObject.StokKodu;
            StokAdiLabel.Text = myStokObject.StokAdi;
            StokAciklamaLabel.Text = myStokObject.Lokasyon;
            StokAnaBirimi.Text = myStokObject.AnaBirimi;
        }


        string jsonAilem = @"{" +
                $@"""subeKodu"":""{UserSession.GetValue("KullaniciSubeKodu")}""," +
                $@"""tipi"":""Sube""," +
                $@"""kodu"":""{UserSession.GetValue("KullaniciSubeKodu")}""," +
                $@"""yil"":{DateTime.Now.Year}," +
                $@"""donem"":{DateTime.Now.Month}"
              + @"}";
        serviceUrl = DataAccess.GetServiceUrl() + "/AliSatim/NedenSatisYapilmadi";
        var AliJson = await Authentication.PostJsonData(serviceUrl, jsonAilem);
        if (AliJson != "\"\"")
        {
            try
            {
                if (myStokObject != null)
                {
                    var imageUrl = $"http://{Preferences.Get("ServerAdres", "demo")}/resim/{myStokObject.StokKodu}.jpg";

                    StokImage.Source = ImageSource.FromUri(new Uri(imageUrl));

                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Hata", $"Bir hata oluştu:{ex.Message}", "Tamam");
            }
        }
    }


    private void OnSetQuantity1(object sender, EventArgs e)
    {
        MiktarEntry.Text = "1";
    }

    private void OnSetQuantity2(object sender, EventArgs e)
    {
        MiktarEntry.Text = "2";
    }

    private void OnSetQuantity3(object sender, EventArgs e)
    {
        MiktarEntry.Text = "3";
    }

    private void OnSetQuantity4(object sender, EventArgs e)
    {
        MiktarEntry.Text = "4";
    }

    private void OnSetQuantity5(object sender, EventArgs e)
    {
        MiktarEntry.Text = "5";
    }

    private void OnSetQuantity10(object sender, EventArgs e)
    {
        MiktarEntry.Text = "10";
    }

    private void OnSetQuantity20(object sender, EventArgs e)
    {
        MiktarEntry.Text = "20";
    }

    private void OnSetQuantity30(object sender, EventArgs e)
    {
        MiktarEntry.Text = "30";
    }

    private void OnSetQuantity40(object sender, EventArgs e)
    {
        MiktarEntry.Text = "40";
    }

    private void OnSetQuantity50(object sender, EventArgs e)
    {
        MiktarEntry.Text = "50";
    }

    private async void OnYazdirButtonClicked(object sender, EventArgs e)
    {
        string answer =
            await DisplayActionSheet("Mail Gönder", "İptal", null, "Mail", "Yazıcı");

        if (answer == "Mail")
        {

            try
            {
                //Yetki kontrolü
                {
                    if (!await IzinKontrol.IzinVarMi("d_Faturalar"))
                    {
                        return;
                    }

                }
                await DisplayAlert("Bilgi", "Mail'e bağlanılıyor...", "Tamam");

                // PDF dosyasının yolu
                string pdfFilePath = Path.Combine(FileSystem.AppDataDirectory, "siparis.pdf");

                // PDF dosyasını oku
                byte[] pdfAttachment;
                if (File.Exists(pdfFilePath))
                {
                    pdfAttachment = File.ReadAllBytes(pdfFilePath);
                }
                else
                {
                    await DisplayAlert("Hata", "PDF dosyası bulunamadı.", "Tamam");
                }

            }
            catch (Exception ex)
            {
                await DisplayAlert("Hata", ex.Message, "Tamam");
            }
        }
    }

    private async void PdfOlustur(string fisno)
    {
        // PDF dokümanı oluştur
        PdfDocument document = new PdfDocument();

        PdfPage page;

        page = document.AddPage();

        XGraphics gfx = XGraphics.FromPdfPage(page);


        // Fontlar

        XFont baslikFont = new XFont("Arial", 14, XFontStyle.Bold);

        XFont detayFont = new XFont("Arial", 12, XFontStyle.Regular);

        XFont altTabloFont = new XFont("Arial", 10, XFontStyle.Regular);


        // Logo dosya yolu

        string logoPath = "c:\\logo.png";


        // Logo ve dekont numarası

        if (System.IO.File.Exists(logoPath))
        {
            XImage logo = XImage.FromFile(logoPath);

            gfx.DrawImage(logo, 40, 20); // Logo konumu
        }

        string stk = EvrakSeriEntry.Text;
        string fsno = EvrakSiraEntry.Text;

        gfx.DrawString($"{fsno}", detayFont, XBrushes.Black, new XRect(400, 54, page.Width - 90, 0));


        // Satırlar ve ürün bilgileri
        StringBuilder sb = new StringBuilder();

        string jsonSubstitute = $@"{{
                     ""evrakSeri"": ""{stk}"",
                     ""evrakSira"": {fsno}
                   }}";

        string serviceUrlS = DataAccess.GetServiceUrl() + "/Evraklar/StandartYazdir";
        string stJsonResult = await Authentication.PostJsonData(serviceUrlS, jsonSubstitute);

        // Gelen JSON string'i deserialize etme
        var Stresponse = JsonSerializer.Deserialize(stJsonResult,
        typeof(EvrakBilgileri), new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true
        }) as EvrakBilgileri;

        // Alanlara erişim
        string turu = Stresponse.Turu; // string tip
        string satici = Stresponse.Satici; // string tip
        string CariKodu = Stresponse.CariKodu; // string tip
        string CariUnvani = Stresponse.CariUnvani;
        string Adres = Stresponse.Tanit1;
        string Sehir = Stresponse.Tanit2;
        string EvrakTarihi = Stresponse.EvrakTarihi;
        string sira=Stresponse.Sira;



        string jsonSubstituteLines = $@"{{
                     ""evrakSeri"": ""{stk}"",
                     ""evrakSira"": {fsno}
                   }}";

        string serviceUrlSubstituteLines = DataAccess.GetServiceUrl() + "/Evraklar/getEvrakSatirlar";
        string stJsonResultLines = await Authentication.PostJsonData(serviceUrlSubstituteLines, jsonSubstituteLines);

        // Gelen JSON string'i deserialize etme
        var StresponseLines = JsonSerializer.Deserialize(stJsonResultLines,
            typeof(EvrakSatir[]), new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true
            }) as EvrakSatir[];

        // Check if StresponseLines is not null or empty
        if (StresponseLines != null && StresponseLines.Length > 0)
        {
            // Append each field to the StringBuilder
            foreach (var evrakSatir in StresponseLines)
            {
                sb.Append(evrakSatir.StokKodu);
                sb.AppendLine(); // Add a newline after each entry
            }
        }

        double kdvToplam, gTutar, kdvHaricToplam;

        gTutar = 0;
        kdvHaricToplam = 0;
        kdvToplam = 0;

        kdvToplam = gTutar * 0.2;
        kdvHaricToplam = gTutar - kdvToplam; // KDV dahil olan toplamdan KDV'yi çıkararak hesaplıyoruz.


        XPen pen = new XPen(XColors.Black, 1); // Çizgi rengi ve kalınlığı

        if (turu == "67" || turu == "33")
        {
            gfx.DrawString("Faturadır", baslikFont, XBrushes.Black, new XRect(40, 100, page.Width - 90, 0));

            gfx.DrawString($"Satıcı : {CariKodu}", detayFont, XBrushes.Black, new XRect(40, 120, page.Width - 90, 0));

            gfx.DrawString($"Alıcı : {CariUnvani}", detayFont, XBrushes.Black, new XRect(40, 140, page.Width - 90, 0));
        }

        else if (turu == "13" || turu == "66")
        {
            gfx.DrawString($"Satıcı : {satici}", detayFont, XBrushes.Black, new XRect(40, 100, page.Width - 90, 0));

            gfx.DrawString($"Alıcı : {CariUnvani}", detayFont, XBrushes.Black, new XRect(40, 140, page.Width - 90, 0));
        }

        else
        {
            gfx.DrawString($"Satıcı : {satici}", detayFont, XBrushes.Black, new XRect(40, 100, page.Width - 90, 0));

            gfx.DrawString($"Alıcı : {CariUnvani}", detayFont, XBrushes.Black, new XRect(40, 140, page.Width - 90, 0));
        }


        gfx.DrawString($"Adres : {Adres} {Sehir}", detayFont, XBrushes.Black, new XRect(40, 160, page.Width - 90, 0));

        gfx.DrawString($"Tarih : {EvrakTarihi}",

        detayFont, XBrushes.Black, new XRect(400, 125, page.Width - 90, 0));


        // Çizgi çiz


        gfx.DrawString($"SatırNo", altTabloFont, XBrushes.Black, new XRect(22, 242, 40, 0));

        gfx.DrawLine(pen, 20, 240, 20, 500);

        gfx.DrawString($"Ürün Kodu", altTabloFont, XBrushes.Black, new XRect(64, 242, 80, 0));

        gfx.DrawLine(pen, 60, 240, 60, 500);

        gfx.DrawString($"Açıklama", altTabloFont, XBrushes.Black, new XRect(112, 242, 130, 0));

        gfx.DrawLine(pen, 110, 240, 110, 500);

        gfx.DrawString($"Miktar", altTabloFont, XBrushes.Black, new XRect(220, 242, 40, 0));

        gfx.DrawLine(pen, 200, 240, 200, 500);

        gfx.DrawString($"Fiyat", altTabloFont, XBrushes.Black, new XRect(266, 242, 60, 0));

        gfx.DrawLine(pen, 250, 240, 250, 500);

        gfx.DrawString($"KDV %", altTabloFont, XBrushes.Black, new XRect(306, 242, 40, 0));

        gfx.DrawLine(pen, 300, 240, 300, 500);

        gfx.DrawString($"Tutar", altTabloFont, XBrushes.Black, new XRect(356, 242, 60, 0));

        gfx.DrawLine(pen, 350, 240, 350, 500);

        gfx.DrawString($"KDV'siz Toplam", altTabloFont, XBrushes.Black, new XRect(396, 242, 90, 0));

        gfx.DrawLine(pen, 390, 240, 390, 500);

        gfx.DrawString($"KDV Toplam", altTabloFont, XBrushes.Black, new XRect(459, 242, 80, 0));

        gfx.DrawLine(pen, 450, 240, 450, 500);

        gfx.DrawString($"Genel Toplam", altTabloFont, XBrushes.Black, new XRect(510, 242, 66, 0));

        gfx.DrawLine(pen, 500, 240, 500, 500);

        gfx.DrawString($"KDV Tutarı", altTabloFont, XBrushes.Black, new XRect(415, 520, 60, 0));

        gfx.DrawLine(pen, 500, 500, 500, 540);

        gfx.DrawString($"Genel Toplam", altTabloFont, XBrushes.Black, new XRect(415, 535, 60, 0));

        gfx.DrawLine(pen, 500, 535, 500, 570);


        // Satırlar ve ürün bilgileri

        gfx.DrawString("Açıklama", detayFont, XBrushes.Black, new XRect(40, 200, page.Width - 90, 0));
        string transformedText = sb.ToString().Replace("\r\n", "\n");

        // Split the text into lines
        string[] arrlines = transformedText.Split('\n');
        int lineNumber = 258;

        double b;
        double km;
        double ktarih;
        string a;
        foreach (string line in arrlines)
        {
            string jsonSubstituteStok = $@"{{
                                        ""Kod"": ""{line}""
                                    }}";

            string serviceUrl = DataAccess.GetServiceUrl() + "/Stok/StokBilgileriniGetir";
            string stokJsonResult = await Authentication.PostJsonData(serviceUrl, jsonSubstituteStok);
            var myStokObject = JsonSerializer.Deserialize<StokObject>(stokJsonResult);
            if (myStokObject == null)
            {
                continue;
            }



            if (myStokObject != null)
            {
                gfx.DrawString(myStokObject.StokKodu, detayFont, XBrushes.Black,
                    new XRect(40, lineNumber, page.Width - 64, page.Height));
            }
            if (myStokObject != null)
            {
                gfx.DrawString(myStokObject.StokAdi, detayFont, XBrushes.Black,
                    new XRect(110, lineNumber, page.Width - 390, page.Height));
            }

            a = myStokObject.Kdv;
            km = myStokObject.BirimFiyat1*(1+ Convert.ToDouble(a) / 100);
            ktarih = myStokObject.BirimFiyat1 * Convert.ToDouble(a) / 100;
            gfx.DrawString($"1", detayFont, XBrushes.Black, new XRect(220, lineNumber, page.Width - 64, page.Height));

            gfx.DrawString($"{myStokObject.BirimFiyat1.ToString("#,##0.00")}", detayFont, XBrushes.Black, new XRect(268, lineNumber, page.Width, page.Height));

            gfx.DrawString($"%{a}", detayFont, XBrushes.Black, new XRect(306, lineNumber, page.Width - 64, page.Height));

            gfx.DrawString($"{myStokObject.BirimFiyat1.ToString("#,##0.00")}", detayFont, XBrushes.Black, new XRect(350, lineNumber, page.Width + 12, page.Height));

            gfx.DrawString($"{myStokObject.BirimFiyat1.ToString("#,##0.00")}", detayFont, XBrushes.Black, new XRect(396, lineNumber, page.Width + 12, page.Height));

            gfx.DrawString($"{ktarih:#,##0.00}", detayFont, XBrushes.Black, new XRect(457, lineNumber, page.Width + 12, page.Height));

            gfx.DrawString($"{km.ToString("#,##0.00")}", detayFont, XBrushes.Black, new XRect(508, lineNumber, page.Width + 12, page.Height));

            gTutar += km;
            kdvToplam += ktarih;
            b = myStokObject.BirimFiyat1;
            lineNumber = lineNumber + 28;
        }

        gfx.DrawString($"{kdvToplam:#,##0.00}", detayFont, XBrushes.Black, new XRect(326, 520, page.Width - 100, 0));

        gfx.DrawLine(pen, 262, 536, 542, 536);

        gfx.DrawString($"{gTutar:#,##0.00} TL", detayFont, XBrushes.Black, new XRect(326, 536, page.Width - 100, 0));

        string filePathu = Path.Combine(FileSystem.AppDataDirectory, "siparis.pdf");

        document.Save(filePathu);
        document.Close();
    }

    private async void OnTahsilatAlButtonClicked(object sender, EventArgs e)
    {
        var currentCariKoduLabel = MusteriKoduLabel.Text;
        var currentEvrakSeri = EvrakSeriEntry.Text;
        var currentBelgeTuru = BelgeTuruLabel.Text;
        var currentEvrakSira = EvrakSiraEntry.Text;
        await Navigation.PushAsync(new TahsilatAlPage(currentCariKoduLabel, currentEvrakSeri, currentBelgeTuru, currentEvrakSira));
    }
}
