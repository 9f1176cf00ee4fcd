/*
 * Builds a date-range waybill report: the show handler reads the API address from local settings,
 * fetches detail rows, and sums them per timestamp. The sums feed a Microcharts bar chart, a total
 * label and a list view. The PDF handler then redraws the same bars and rows with PdfSharpCore and
 * opens the share sheet. The two instance lists carry the data from the show step to the PDF step,
 * so a PDF made before any successful show has no bars and no rows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Storage;
using Microsoft.Maui.Controls.Xaml;
using MideTra.Models;
using SkiaSharp;
using Microcharts;
using PdfSharpCore;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;

namespace MideTra.Pages;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class GrafikIrsaliyePage : TabbedPage
{
    /// <summary>
    /// Chart bars from the last successful show; CreatePdfFromChart reads these again to draw its
    /// bars.
    /// </summary>
    private List<ChartEntry> combinedEntries = new List<ChartEntry>();
    /// <summary>
    /// Backing list for RaporListesi. It is refilled in place on the main thread, and
    /// CreatePdfFromChart reads it for the text rows under the chart.
    /// </summary>
    private List<EvrakRaporVerisi> CombinedData = new List<EvrakRaporVerisi>();
    private string _lisansNumarasi;
    private string _gpsTakipKodu;
    private string _kullaniciAdi;
    private string _sirketAdi;

    /// <summary>
    /// Keeps the four values unchanged. They are sent later as request headers and query
    /// parameters, and null user or company values become empty query strings.
    /// </summary>
    public GrafikIrsaliyePage(string lisansNumarasi, string gpsTakipKodu, string kullaniciAdi, string sirketAdi)
    {
        InitializeComponent();
        _lisansNumarasi = lisansNumarasi;
        _gpsTakipKodu = gpsTakipKodu;
        _kullaniciAdi = kullaniciAdi;
        _sirketAdi = sirketAdi;
    }

    private async void OnGosterButtonClicked(object sender, EventArgs e)
    {
        // Tarih Seçimi sekmesine dön
        CurrentPage = Children.FirstOrDefault(page => page.Title == "Rapor");

        // An unset picker falls back to today, so the default range is the current day only.
        DateTime baslangicTarihi = BaslangicTarihiPicker.Date ?? DateTime.Today;
        DateTime bitisTarihi = BitisTarihiPicker.Date ?? DateTime.Today;

        try
        {
            // Ayarlardan API URL'yi al
            var settings = await App.Database.Table<Settings>().FirstOrDefaultAsync();
            if (settings == null || string.IsNullOrEmpty(settings.ApiUrl))
            {
                await DisplayAlert("Hata", "API URL bilgisi alınamadı. Lütfen ayarları kontrol ediniz.", "Tamam");
                return;
            }

            var handler = new HttpClientHandler();

            using (var client = new HttpClient(handler))
            {
                client.Timeout = TimeSpan.FromSeconds(30);
                client.BaseAddress = new Uri(settings.ApiUrl);

                client.DefaultRequestHeaders.Add("LisansNumarasi", _lisansNumarasi);
                client.DefaultRequestHeaders.Add("GpsTakipKodu", _gpsTakipKodu);

                // The start date is padded to midnight and the end date to 23:59:00. Each value is
                // escaped because the formatted dates contain a space and colons.
                string requestUrl = $"api/Rapor/GetIrsaliyeRaporu?baslangicTarihi={Uri.EscapeDataString(baslangicTarihi.ToString("yyyy-MM-dd 00:00:00"))}&bitisTarihi={Uri.EscapeDataString(bitisTarihi.ToString("yyyy-MM-dd 23:59:00"))}&kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}";

                HttpResponseMessage response = await client.GetAsync(requestUrl);
                if (response.IsSuccessStatusCode)
                {
                    string content = await response.Content.ReadAsStringAsync();

                    var options = new JsonSerializerOptions
                    {
                        PropertyNameCaseInsensitive = true
                    };

                    // Case-insensitive matching lets JSON property names differ in case from the
                    // model properties.
                    var detailReports = JsonSerializer.Deserialize<List<EvrakDetayRaporModel>>(content, options);

                    if (detailReports != null && detailReports.Count > 0)
                    {
                        // A row with a null Tarih fails the >= comparison, so the Value call in
                        // GroupBy never sees null. Grouping is by exact timestamp, not by day, so
                        // two rows on the same day at different times become two groups. Only
                        // IRSALIYE/NORMAL rows add to each sum. A group with none of them still
                        // exists with a sum of zero.
                        var combinedData = detailReports
                            .Where(d => d.Tarih >= baslangicTarihi && d.Tarih < bitisTarihi.AddDays(1))
                            .GroupBy(d => d.Tarih.Value)
                            .Select(g => new EvrakRaporVerisi
                            {
                                Tarih = g.Key,
                                EvrakTipi = "IRSALIYE",
                                NormalIade = "NORMAL",
                                AraToplam = g.Where(d => d.EvrakTipi == "IRSALIYE" && d.NormalIade == "NORMAL").Sum(d => d.AraToplam)
                            })
                            .ToList();

                        // Entries from a previous range are dropped, because this list is reused
                        // by the chart and the PDF.
                        combinedEntries.Clear(); 

                        foreach (var data in combinedData)
                        {
                            // Groups with a zero or negative sum get no bar, but they still go to
                            // the list and the total. Every bar therefore has a positive value,
                            // which keeps the PDF's maxValue above zero.
                            if (data.AraToplam > 0) 
                                combinedEntries.Add(new Microcharts.ChartEntry((float)data.AraToplam)
                                {
                                    Label = data.Tarih.ToString("dd.MM.yyyy"),
                                    ValueLabel = data.AraToplam.ToString("N2"),
                                    ValueLabelColor = SKColor.Parse("#000000"),
                                    Color = SKColor.Parse("#00BFFF")
                                });
                        }

                        // Grafik verilerini güncelle
                        SatisTahsilatChart.Chart = new BarChart
                        {
                            Entries = combinedEntries,
                            LabelTextSize = 30,
                            BackgroundColor = SKColor.Parse("#FFFFFF") 
                        };

                        // Toplam değeri güncelle
                        ToplamLabel.Text = $"Toplam: {combinedData.Sum(d => d.Toplam):N2}";

                        // Rapor listesini güncelle
                        UpdateRaporListesi(combinedData.Cast<EvrakRaporVerisi>().ToList());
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
    /// Copies the given rows into CombinedData on the main thread, because the list is bound to the
    /// view.
    /// </summary>
    private void UpdateRaporListesi(List<EvrakRaporVerisi> combinedData)
    {
        Device.BeginInvokeOnMainThread(() =>
        {
            CombinedData.Clear();

            foreach (var item in combinedData)
            {
                CombinedData.Add(new EvrakRaporVerisi
                {
                    Tarih = item.Tarih != default(DateTime) ? item.Tarih : DateTime.MinValue, // Geçersiz ise varsayılan değer ver
                    AraToplam = item.AraToplam,
                    EvrakTipi = item.EvrakTipi,
                    NormalIade = item.NormalIade
                });
            }

            // CollectionView'i doğrudan CombinedData ile güncelle
            if (CombinedData.Any())
            {
                // CombinedData is always the same plain List instance, which raises no change
                // events. Clearing ItemsSource before assigning it again makes the view rebind to
                // the new contents.
                RaporListesi.ItemsSource = null; // CollectionView'in önbelleğini temizle
                RaporListesi.ItemsSource = CombinedData;
            }
            else
            {
                // This alert is not awaited inside the dispatched lambda, so the lambda ends
                // without waiting for it to close.
                DisplayAlert("Bilgi", "Veri yok veya gösterilecek veri bulunamadı.", "Tamam");
            }
        });
    }


    /// <summary>
    /// Exceptions are handled inside CreatePdfFromChart, so this async void handler does not need
    /// its own catch.
    /// </summary>
    private async void OnPDFPaylasButtonClicked(object sender, EventArgs e)
    {
        await CreatePdfFromChart();
    }

    private async Task CreatePdfFromChart()
    {
        try
        {
            // Create a new PDF document
            var document = new PdfDocument();
            var page = document.AddPage();
            // Page width and height are read after this line, so the layout below uses the
            // landscape size.
            page.Orientation = PageOrientation.Landscape; // PDF'yi yatay moda getir
            var gfx = XGraphics.FromPdfPage(page);

            // Define fonts
            var fontRegular = new XFont("OpenSans", 8, XFontStyle.Regular);
            var fontBold = new XFont("OpenSans", 8, XFontStyle.Bold);

            var margin = 30;
            double pageWidth = page.Width; // PDF'nin genişliği
            double pageHeight = page.Height; // PDF'nin yüksekliği

            // Bar chart özelliklerini ayarla
            float barWidth = 15; // Sütun genişliği küçültüldü
            float spacing = 5; // Bar'lar arası boşluk küçültüldü
            // The bar baseline sits 180 points above the page bottom, leaving room for date labels
            // and the first text rows. For example, a page height of 600 gives a baseline at 420
            // and a tallest bar of 390.
            float chartHeight = (float)(pageHeight - 180); // Alt alan genişletildi
            float chartBaseY = chartHeight; // Grafiğin tabanı yukarı taşındı

            float currentX = margin;
            // This is the natural chart width. For example, 50 bars give 30 + 50 × 20 = 1030
            // points.
            float maxChartWidth = margin + combinedEntries.Count * (barWidth + spacing);
            // With no entries, 1 is used only as a harmless divisor, since the bar loop then does
            // not run.
            float maxValue = combinedEntries.Count > 0 ? combinedEntries.Max(en => en.Value ?? 0f) : 1f;

            // Grafiği sayfa genişliğine uygun şekilde yatay olarak kaydır
            if (maxChartWidth > pageWidth)
            {
                // This squeezes only the horizontal axis so the bars fit. For 1030 points on an
                // 842-point page, the factor is 792 / 1030 ≈ 0.77. The transform stays on this
                // gfx, so the text rows on the first page are narrowed too, while later pages get
                // a new, unscaled gfx.
                float scaleX = (float)(pageWidth - 50) / maxChartWidth;
                gfx.ScaleTransform(scaleX, 1f); // Y ekseni sabit, sadece X sıkıştırıldı
            }

            foreach (var entry in combinedEntries)
            {
                // Scale bar height
                var barHeight = (entry.Value / maxValue * (chartHeight - margin)).Value;

                // Draw bar
                XBrush brush = new XSolidBrush(XColor.FromArgb(entry.Color.Red, entry.Color.Green, entry.Color.Blue));
                // PDF y grows downward, so the bar starts barHeight above the baseline. Its value
                // label goes 10 points above the bar top, and its date label 10 points below the
                // baseline.
                gfx.DrawRectangle(brush, currentX, chartBaseY - barHeight, barWidth, barHeight);

                // Draw bar label
                gfx.DrawString(entry.Label, fontRegular, XBrushes.Black, new XPoint(currentX, chartBaseY + 10));
                gfx.DrawString(entry.ValueLabel, fontBold, XBrushes.Black, new XPoint(currentX, chartBaseY - barHeight - 10));

                // Update maxChartWidth
                currentX += barWidth + spacing;
                maxChartWidth = currentX;
            }

            // Add detailed data from CombinedData
            float y = chartBaseY + 40; // Alt tabanın altında boşluk bırak
            foreach (var item in CombinedData)
            {
                // A new landscape page starts when the next row would come within 20 points of the
                // bottom. Rows are 15 points apart and begin at y = 50 on each new page.
                if (y + 20 > pageHeight)
                {
                    // Add new page if current page is full
                    page = document.AddPage();
                    page.Orientation = PageOrientation.Landscape; // Yeni sayfayı yatay moda getir
                    gfx = XGraphics.FromPdfPage(page);
                    y = 50; // Reset for new page
                }

                gfx.DrawString($"{item.Tarih:dd.MM.yyyy} - {item.EvrakTipi} - {item.NormalIade} - {item.Toplam:N2}", fontRegular, XBrushes.Black, new XPoint(30, y));
                y += 15;
            }

            // Save the document
            var pdfName = $"IrsaliyeRaporu.pdf";
            // The fixed file name means each export overwrites the previous file in app data.
            string filePath = Path.Combine(FileSystem.AppDataDirectory, pdfName);
            document.Save(filePath);

            // Share PDF
            var shareFileRequest = new ShareFileRequest
            {
                Title = "Irsaliye Raporu",
                File = new ShareFile(filePath)
            };

            await Share.RequestAsync(shareFileRequest);
        }
        catch (Exception ex)
        {
            // The alert task is discarded rather than awaited, so the method returns without
            // waiting for the user to close it.
            _ = DisplayAlert("Hata", "PDF oluşturulurken bir hata oluştu: " + ex.Message, "Tamam");
        }
    }
}
