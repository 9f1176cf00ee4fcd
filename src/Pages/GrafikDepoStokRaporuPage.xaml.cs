using Microcharts;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Storage;
using MideTra.Models;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;
using System.Net.Http.Json;
using System.Text.Json;

namespace MideTra.Pages;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class GrafikDepoStokRaporuPage : TabbedPage
{
    private string _lisansNumarasi;
    private string _gpsTakipKodu;
    private string _kullaniciAdi;
    private string _sirketAdi;
    private List<ChartEntry> combinedEntries = new List<ChartEntry>();
    private List<DepoStokRaporVerisi> CombinedData = new List<DepoStokRaporVerisi>();

    public GrafikDepoStokRaporuPage(string lisansNumarasi, string gpsTakipKodu, string kullaniciAdi, string sirketAdi)
    {
        InitializeComponent();
        _lisansNumarasi = lisansNumarasi;
        _gpsTakipKodu = gpsTakipKodu;
        _kullaniciAdi = kullaniciAdi;
        _sirketAdi = sirketAdi;
    }

    /// <summary>
    /// Switches to the report tab before the fetch starts, so on any error or early return the user
    /// is left on an empty report tab.
    /// </summary>
    private async void OnGosterButtonClicked(object sender, EventArgs e)
    {
        // Rapor tabına geçiş yap
        this.CurrentPage = this.Children.FirstOrDefault(page => page.Title == "Rapor");
        try
        {
            var ayarlar = await App.Database.Table<Settings>().FirstOrDefaultAsync();
            if (ayarlar == null || string.IsNullOrEmpty(ayarlar.ApiUrl))
            {
                await DisplayAlert("Hata", "API URL bilgisi alınamadı. Lütfen ayarları kontrol ediniz.", "Tamam");
                return;
            }

            var handler = new HttpClientHandler();

            using (var client = new HttpClient(handler))
            {
                client.Timeout = TimeSpan.FromSeconds(30);
                client.BaseAddress = new Uri(ayarlar.ApiUrl);
                client.DefaultRequestHeaders.Add("LisansNumarasi", _lisansNumarasi);
                client.DefaultRequestHeaders.Add("GpsTakipKodu", _gpsTakipKodu);

                // The warehouse code comes from the stored "PlasiyerCikisDepo" preference; when
                // none is stored, "0" is sent as the warehouse code.
                var plasiyerCikisDepo = Preferences.Get("PlasiyerCikisDepo", "0"); // "0" varsayılan değer
                // Values go into the query string without URL encoding, so a user or company name
                // containing '&', '#' or a space changes the request. The license number is sent
                // both here and as a header.
                string apiUrl = $"api/Rapor/GetDepoStokRaporu?&kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&depoKodu={plasiyerCikisDepo}";

                // API çağrısı
                var response = await client.GetAsync(apiUrl);

                if (response.IsSuccessStatusCode)
                {
                    var jsonResponse = await response.Content.ReadAsStringAsync();
                    var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
                    // Matching is case-insensitive, so JSON keys such as "stokKodu" still bind. A
                    // JSON body of "null" yields null, which the check below treats the same as an
                    // empty list.
                    var apiData = System.Text.Json.JsonSerializer.Deserialize<List<DepoStokRaporModel>>(jsonResponse, options);

                    // Aggregates by item code. The Min calls pick the alphabetically or
                    // numerically smallest value in each group, so with several warehouses for one
                    // item only one warehouse's code and name are kept.
                    if (apiData != null && apiData.Count > 0)
                    {
                        // API'den gelen verileri MAUI nesnelerine dönüştür ve topla
                        var combinedData = apiData.GroupBy(d => d.StokKodu)
                                                   .Select(g => new DepoStokRaporVerisi
                                                   {
                                                       Miktar = g.Sum(d => d.Miktar), // Aynı gruptaki miktarları topla
                                                       DepoNo = g.Min(d => d.DepoKodu).ToString(), // Aynı gruptaki en küçük depo numarasını al
                                                       DepoAdi = g.Min(d => d.DepoAdi), // Depo adı aynı, sadece ilkini al
                                                       StokKodu = g.Min(d => d.StokKodu), // Stok kodu aynı, sadece ilkini al
                                                       StokAdi = g.Min(d => d.StokAdi) // Stok adı aynı, sadece ilkini al
                                                   }).ToList();
                        // The chart list is a field and is reused by the PDF export, so it must be
                        // cleared before each load. Items with zero or negative totals stay in the
                        // table but are left out of the chart and the PDF bars.
                        combinedEntries.Clear();
                        foreach (var satir in combinedData)
                        {
                            // Miktar sıfırdan büyükse eklenir
                            if (satir.Miktar > 0)
                            {
                                combinedEntries.Add(new ChartEntry((float)(satir.Miktar))
                                {
                                    Label = satir.StokKodu.ToString() + "-" + satir.StokAdi.ToString(),
                                    ValueLabel = satir.Miktar.ToString("N2"), // Değerleri iki ondalık basamakla göster
                                    ValueLabelColor = SkiaSharp.SKColor.Parse("#000000"),  // Siyah renk
                                    Color = SkiaSharp.SKColor.Parse("#00BFFF")  // Açık mavi renk
                                });
                            }
                        }
                        // Grafiğe veri ekle
                        SatisTahsilatChart.Chart = new BarChart
                        {
                            Entries = combinedEntries, // Birleştirilmiş listeyi kullan
                            LabelTextSize = 30f,
                            BackgroundColor = SkiaSharp.SKColor.Parse("#FFFFFF"), // Arka plan rengi
                        };

                        // Toplam ve diğer bilgileri göster
                        ToplamMiktarLabel.Text = $"Toplam: {combinedData.Sum(d => d.Toplam):N2}";
                        // The header shows the smallest warehouse number across all items,
                        // compared as text, so "10" sorts before "9".
                        DepoNoLabel.Text = "Depo No: " + (combinedData.Min(d => d.DepoNo));
                        DepoAdiLabel.Text = "Depo Adi: " + (combinedData.Min(d => d.DepoAdi));

                        // Rapor sonuçlarını göster
                        UpdateRaporListesi(combinedData.Cast<DepoStokRaporVerisi>().ToList());
                    }
                    else
                    {
                        await DisplayAlert("Bilgi", "Seçilen tarih aralığında rapor bulunamadı.", "Tamam");
                    }
                }
                else
                {
                    await DisplayAlert("Hata", "Rapor verileri alınamadı.", "Tamam");
                }
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", "Bir hata oluştu: " + ex.Message, "Tamam");
        }
    }
    /// <summary>
    /// Copies the rows into the page-level list on the main thread. The PDF table is built from
    /// this list, so the PDF only has rows after a successful load.
    /// </summary>
    private void UpdateRaporListesi(List<DepoStokRaporVerisi> combinedData)
    {
        // Ana iş parçacığında UI güncellemeleri yapılıyor
        Device.BeginInvokeOnMainThread(() =>
        {
            CombinedData.Clear(); // Önce mevcut VeriListesi'ni temizle  

            foreach (var c in combinedData)
            {
                CombinedData.Add(new DepoStokRaporVerisi
                {
                    StokKodu = c.StokKodu,
                    StokAdi = c.StokAdi,
                    Miktar = c.Miktar,
                    DepoNo = (c.DepoNo),
                    DepoAdi = c.DepoAdi
                });
            }

            // CollectionView üzerinde ItemSource güncellemesi
            if (CombinedData.Any())
            {
                // Resetting to null first makes the view rebind. The same list instance is
                // reassigned, and the list does not raise change notifications.
                RaporListesi.ItemsSource = null; // Önce null yaparak DataBinding'i sıfırlıyoruz
                RaporListesi.ItemsSource = CombinedData; // Yeni veri kaynağını atıyoruz
            }
            else
            {
                DisplayAlert("Bilgi", "Veri yok veya gösterilecek veri bulunamadı.", "Tamam");
            }
        });
    }
    private async void OnPDFPaylasButtonClicked(object sender, EventArgs e)
    {
        await CreatePdfFromChart();
    }
    private async Task CreatePdfFromChart()
    {
        try
        {
            // PDF dokümanı ve sayfa oluşturma
            PdfDocument document = new PdfDocument();
            PdfPage page = document.AddPage();
            // The orientation is set before the graphics object is created so that Width and
            // Height below reflect the landscape page.
            page.Orientation = PdfSharpCore.PageOrientation.Landscape;
            XGraphics gfx = XGraphics.FromPdfPage(page);

            // Fontlar
            XFont font = new XFont("OpenSans", 8);
            XFont boldFont = new XFont("OpenSans", 8, XFontStyle.Bold); // Bold font for dates      
            // Sayfa genişliği ve yüksekliği
            double pageWidth = page.Width;
            double pageHeight = page.Height;


            // Sütunların başlangıç konumu ve boyutları
            float graphWidth = 30; // İlk sütunun X konumu
            float barWidth = 15;  // Sütun genişliği (daha geniş bırakıyoruz)
            float barGap = 5;     // Sütunlar arasındaki boşluk

            // Grafik pozisyonunu ayarlayarak PDF sayfası kenarlarına yakın hale getirme
            float x = (float)(pageHeight - 180d); // Alt kenara yakın konum
            float barX = graphWidth + combinedEntries.Count * (barWidth + barGap); // Sol kenara yakın konum

            float maxValue = combinedEntries.Count > 0 ? combinedEntries.Max(en => en.Value ?? 0f) : 0f;
            float scaleFactor1 = maxValue > 0 ? (x - 50) / maxValue : 1f; // Ölçekleme faktörü

            // Eğer tüm çubuklar sığmıyorsa, ölçekleme yapmak gerekir
            var chartState = gfx.Save();
            if (barX > pageWidth)
            {
                // Genişliği geçmeyen bir ölçek faktörü hesaplayın
                float adjustedScaleFactor = ((float)pageWidth - 50) / (barX);

                // Ölçeği uygulayın
                gfx.ScaleTransform(adjustedScaleFactor, 1);
            }

            // Sütunları çiz      
            foreach (var entry in combinedEntries)
            {
                // The scale makes the largest quantity reach 50 points below the top of the page.
                // For example, on a landscape A4 page (height about 595), x is about 415, so the
                // tallest bar is about 365 points.
                float barHeight = (float)(entry.Value * scaleFactor1); // Yüksekliği ölçeklendir

                // Etiket rengi ayarı
                XBrush barBrush = new XSolidBrush(XColor.FromArgb(entry.Color.Red, entry.Color.Green, entry.Color.Blue));

                // Sütun çizimi               
                gfx.DrawRectangle(barBrush, graphWidth, x - barHeight, barWidth, barHeight);

                // Etiket çizimi
                gfx.DrawString(entry.Label, font, XBrushes.Black, new XPoint(graphWidth, x + 10));
                gfx.DrawString(entry.ValueLabel, boldFont, XBrushes.Black, new XPoint(graphWidth, x - barHeight - 10));
                // Each bar uses 20 points in total (15 for the bar and 5 for the gap). For
                // example, 40 items end at x = 30 + 40 × 20 = 830.
                graphWidth += barWidth + barGap;

                barX = graphWidth;

            }
            gfx.Restore(chartState);

            // Tablo başlıkları için koordinatlar
            float tableTopY = x + 40; // Grafiğin hemen altına başlanacak
            float tableRowHeight = 15;

            // Tablo satırlarını işleme
            foreach (var data in CombinedData)
            {
                // Her kullanıcı için satırı işleme
                if (tableTopY + 20 > pageHeight) // Sayfa aşımı kontrolü
                {
                    // Yeni bir sayfa ekle ve koordinatları sıfırla
                    PdfPage newPage = document.AddPage();
                    newPage.Orientation = PdfSharpCore.PageOrientation.Landscape;
                    gfx = XGraphics.FromPdfPage(newPage);
                    tableTopY = 50; // Yeni sayfa için başlangıç Y koordinatı
                }

                // Tablo satırını oluştur
                gfx.DrawString($"{data.StokKodu} - {data.StokAdi} - {data.Miktar:N2} ", font, XBrushes.Black, new XPoint(30, tableTopY));

                // Y pozisyonunu artır (bir sonraki satır için)
                tableTopY += tableRowHeight;
            }

            // A fixed file name in app data, so each export overwrites the previous report.
            string pdfPath = Path.Combine(FileSystem.AppDataDirectory, "DepoStokRaporu.pdf");
            document.Save(pdfPath);

            // Paylaşım işlemi
            await Share.RequestAsync(new ShareFileRequest
            {
                Title = "Depo Stok Raporu",
                File = new ShareFile(pdfPath)
            });
        }
        catch (Exception ex)
        {
            // Not awaited, so the method returns while the alert is still shown.
            DisplayAlert("Hata", "PDF oluşturulurken bir hata oluştu: " + ex.Message, "Tamam");
        }
    }

}
