/*
 * Fetches quote report rows from a web API for a chosen date range, sums the "TEKLIF" sub-totals
 * per timestamp, and shows them as a bar chart and a list. It can also export the same data as a
 * PDF and open the system share sheet. The show button fills the two shared lists,
 * `combinedEntries` for the chart and `CombinedData` for the list. The PDF export reads both
 * lists, so it reflects the last fetch that returned rows, and has neither bars nor rows before
 * any fetch.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using SkiaSharp;
using Microcharts;
using MideTra.Models;
using System.Collections.Generic;
using System.Linq;
using PdfSharpCore.Pdf;
using PdfSharpCore.Drawing;
using PdfSharpCore;
using Microsoft.Maui.Storage;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.DataTransfer;

namespace MideTra.Pages
{
    public partial class GrafikTeklifPage : TabbedPage
    {
        /// <summary>
        /// Set once by the constructor; they are sent both as request headers and as query
        /// parameters.
        /// </summary>
        private string _lisansNumarasi;
        private string _gpsTakipKodu;
        private string _kullaniciAdi;
        private string _sirketAdi;

        /// <summary>
        /// Chart bars rebuilt on each successful fetch, holding only timestamps with a positive
        /// sum; the PDF export redraws these same entries.
        /// </summary>
        private List<ChartEntry> combinedEntries = new List<ChartEntry>();
        /// <summary>
        /// Rows bound to `RaporListesi` and written as the PDF table; they are rebuilt inside a
        /// main-thread callback.
        /// </summary>
        private List<EvrakRaporVerisi> CombinedData = new List<EvrakRaporVerisi>();

        public GrafikTeklifPage(string lisansNumarasi, string gpsTakipKodu, string kullaniciAdi, string sirketAdi)
        {
            InitializeComponent();
            _lisansNumarasi = lisansNumarasi;
            _gpsTakipKodu = gpsTakipKodu;
            _kullaniciAdi = kullaniciAdi;
            _sirketAdi = sirketAdi;
        }

        /// <summary>
        /// Switches to the report tab, reads the two pickers, calls the API, then fills the chart,
        /// the total label and the list; any failure inside the try ends in an alert.
        /// </summary>
        private async void OnGosterButtonClicked(object sender, EventArgs e)
        {
            // Selects the child page whose title is exactly "Rapor"; `FirstOrDefault` yields null
            // when no tab has that title.
            this.CurrentPage = this.Children.FirstOrDefault(page => page.Title == "Rapor");
            
            DateTime baslangicTarihi = BaslangicTarihiPicker.Date.Value;
            DateTime bitisTarihi = BitisTarihiPicker.Date.Value;

            try
            {
                // The API base address comes from the first row of the local settings table, and
                // nothing is requested without it.
                var settings = await App.Database.Table<Models.Settings>().FirstOrDefaultAsync();
                if (settings == null || string.IsNullOrEmpty(settings.ApiUrl))
                {
                    await DisplayAlert("Hata", "API URL bilgisi alınamadı. Lütfen ayarları kontrol ediniz.", "Tamam");
                    return;
                }

                var httpClientHandler = new HttpClientHandler();

                // A new client is created per click and disposed when the using block ends; if the
                // 30-second timeout expires, it throws into the catch below.
                using (HttpClient client = new HttpClient(httpClientHandler))
                {
                    client.Timeout = TimeSpan.FromSeconds(30);
                    client.BaseAddress = new Uri(settings.ApiUrl);
                    // The licence and tracking values go in headers as well as in the query string
                    // built below.
                    client.DefaultRequestHeaders.Add("LisansNumarasi", _lisansNumarasi);
                    client.DefaultRequestHeaders.Add("GpsTakipKodu", _gpsTakipKodu);

                    // The start is sent at 00:00:00 and the end at 23:59:00 of the picked days;
                    // `EscapeDataString` turns the space into %20 and each colon into %3A. Null
                    // user, licence or company values are sent as empty parameters.
                    string apiUrl = $"api/Rapor/GetTeklifRaporu?baslangicTarihi={Uri.EscapeDataString(baslangicTarihi.ToString("yyyy-MM-dd 00:00:00"))}&bitisTarihi={Uri.EscapeDataString(bitisTarihi.ToString("yyyy-MM-dd 23:59:00"))}&kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}";

                    var response = await client.GetAsync(apiUrl);

                    if (response.IsSuccessStatusCode)
                    {
                        var responseContent = await response.Content.ReadAsStringAsync();

                        var jsonOptions = new JsonSerializerOptions
                        {
                            PropertyNameCaseInsensitive = true
                        };

                        // Case-insensitive matching lets camel-case JSON property names bind to
                        // the model's properties.
                        List<EvrakDetayRaporModel> detayListesi = JsonSerializer.Deserialize<List<EvrakDetayRaporModel>>(responseContent, jsonOptions);

                        if (detayListesi != null && detayListesi.Count > 0)
                        {
                            // Rows whose `Tarih` is null fail the comparison and are dropped
                            // before `.Value` is read. Grouping is by the full timestamp, so two
                            // documents at different times on one day form two groups. Only TEKLIF
                            // rows are summed: a group with TEKLIF 100 and 50 plus another type at
                            // 30 gets 150, and a group with no TEKLIF gets 0.
                            var combinedData = detayListesi
                                .Where(d => d.Tarih >= baslangicTarihi && d.Tarih < bitisTarihi.Date.AddDays(1))
                                .GroupBy(d => d.Tarih.Value)
                                .Select(g => new EvrakRaporVerisi
                                {
                                    Tarih = g.Key,
                                    AraToplam = g.Where(d => d.EvrakTipi == "TEKLIF").Sum(d => d.AraToplam)
                                }).ToList();

                            // Cleared first so repeated clicks do not stack bars from earlier
                            // fetches.
                            combinedEntries.Clear();
                            foreach (var item in combinedData)
                            {
                                // Zero-sum groups get no bar but still reach the list below.
                                if (item.AraToplam > 0)
                                {
                                    combinedEntries.Add(new ChartEntry((float)item.AraToplam)
                                    {
                                        Label = item.Tarih.ToString("dd.MM.yyyy"),
                                        ValueLabel = item.AraToplam.ToString("N2"),
                                        ValueLabelColor = SKColor.Parse("#000000"),
                                        Color = SKColor.Parse("#00BFFF")
                                    });
                                }
                            }

                            SatisTahsilatChart.Chart = new BarChart
                            {
                                Entries = combinedEntries,
                                LabelTextSize = 30,
                                BackgroundColor = SKColor.Parse("#FFFFFF")
                            };

                            ToplamLabel.Text = $"Toplam: {combinedData.Sum(d => d.Toplam):N2}";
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
                await DisplayAlert("Hata", $"Bir hata oluştu: {ex.Message}", "Tamam");
            }
        }

        /// <summary>
        /// Copies each row into `CombinedData` on the main thread and rebinds the list. If the
        /// filter above left no rows, an alert is shown instead.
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
                        Tarih = item.Tarih != default ? item.Tarih : DateTime.MinValue,
                        AraToplam = item.AraToplam,
                        EvrakTipi = item.EvrakTipi,
                        NormalIade = item.NormalIade
                    });
                }

                if (CombinedData.Any())
                {
                    // The same `List` instance is assigned again, and a plain list raises no
                    // change events, so clearing `ItemsSource` first makes the view rebind.
                    RaporListesi.ItemsSource = null;
                    RaporListesi.ItemsSource = CombinedData;
                }
                else
                {
                    // Eğer CombinedData boşsa ya da uygun veriler yoksa alert göster
                    DisplayAlert("Bilgi", "Veri yok veya gösterilecek veri bulunamadı.", "Tamam");
                }
            });
        }

        private async void OnPDFPaylasButtonClicked(object sender, EventArgs e)
        {
            await CreatePdfFromChart();
        }

        /// <summary>
        /// Draws the bars from `combinedEntries`, then one text row per `CombinedData` item, saves
        /// the file and shares it. Errors are shown as an alert instead of being thrown.
        /// </summary>
        private async Task CreatePdfFromChart()
        {
            try
            {
                PdfDocument document = new PdfDocument();
                PdfPage page = document.AddPage();
                // Width and height are read after the orientation is set, so for an A4 page they
                // come out as about 842 by 595 points.
                page.Orientation = PdfSharpCore.PageOrientation.Landscape;

                // Font ve renk tanımı
                XGraphics gfx = XGraphics.FromPdfPage(page);
                XFont font = new XFont("OpenSans", 8, XFontStyle.Regular);
                XFont ValuefMessageFont = new XFont("OpenSans", 8, XFontStyle.Bold);

                // Grafik için gerekli boyutları belirle
                double pageWidth = page.Width;  // PDF sayfa genişliği
                double pageHeight = page.Height; // PDF sayfa yüksekliği
                float barAreaWidth = 30f;  // Çubuk grafiği alanı genişliği
                float barWidth = 15f;  // Çubuk genişliği
                float barSpacing = 5f; // Çubuklar arasındaki boşluk

                // Grafiğin combinedEntries'e göre dinamik çizilebilmesi
                float yPos = (float)(pageHeight - 180);  // Dinamik y pozisyonu hesaplanacak
                // A left margin of 30 plus 20 points per bar; for example, 50 bars need 30 + 50 ×
                // 20 = 1030.
                float totalWidth = barAreaWidth + combinedEntries.Count * (barWidth + barSpacing);
                float maxValue = combinedEntries.Count > 0 ? combinedEntries.Max(c => c.Value ?? 0f) : 0f;
                // With a page height of 595, `yPos` is 415 and the tallest bar is 365 high, so its
                // top reaches y = 50.
                float maxBarHeight = yPos - 50;

                // Eğer grafik genişleyecekse, grafiği sayfaya sığdırmak için ölçeklendirme yapın
                var chartState = gfx.Save();
                if (totalWidth > pageWidth)
                {
                    // The transform is set before the bars are drawn and undone after them, so
                    // the table rows are not squeezed. Example: a page width of 842 and a
                    // totalWidth of 1030 give (842-50)/1030 ≈ 0.77.
                    float scaleFactor = (float)(pageWidth - 50) / totalWidth;  // Ölçekleme faktörü
                    gfx.ScaleTransform(scaleFactor, 1);  // X ekseninde ölçekleme
                }

                foreach (var entry in combinedEntries)
                {
                    // combinedEntries içindeki değerleri al ve çubukları çiz
                    float barHeight = maxValue > 0 ? entry.Value.Value / maxValue * maxBarHeight : 0f;

                    // Only the red, green and blue channels of the chart colour are used.
                    XBrush barBrush = new XSolidBrush(XColor.FromArgb(entry.Color.Red, entry.Color.Green, entry.Color.Blue));

                    // Grafik çubuğunu çiz
                    gfx.DrawRectangle(barBrush, barAreaWidth, yPos - barHeight, barWidth, barHeight);
                    // The date label sits 10 points below the baseline, and the value label sits
                    // 10 points above the top of the bar.
                    gfx.DrawString(entry.Label, font, XBrushes.Black, new XPoint(barAreaWidth, yPos + 10));

                    // Değer etiketlerini çizgi üzerine yaz
                    gfx.DrawString(entry.ValueLabel, ValuefMessageFont, XBrushes.Black, new XPoint(barAreaWidth, yPos - barHeight - 10));

                    // Sonraki çubuğun x pozisyonunu güncelle
                    barAreaWidth += barWidth + barSpacing;
                    totalWidth = barAreaWidth;
                }
                // The table rows below are drawn without the horizontal scaling.
                gfx.Restore(chartState);

                // Raporu ekleyin
                yPos += 40;  // Grafiğin altına rapor için boşluk bırakıyoruz
                // Rows start 40 points under the baseline, at 455 on a 595-high page, and advance
                // 15 each. The page breaks when the next row would end within 20 points of the
                // bottom: nine rows (455 to 575) fit on the first page.
                foreach (var item in CombinedData)
                {
                    // Sayfa sonuna ulaşıldığında yeni bir sayfa ekleyin
                    if (yPos + 20 > pageHeight)
                    {
                        page = document.AddPage();
                        page.Orientation = PdfSharpCore.PageOrientation.Landscape;
                        // Later rows are drawn through a new graphics object bound to the new
                        // page, starting 50 points from its top.
                        gfx = XGraphics.FromPdfPage(page);
                        yPos = 50; // Yeni sayfada y pozisyonu sıfırla
                    }

                    // Rapor satırlarını ekleyin
                    gfx.DrawString($"{item.Tarih:dd.MM.yyyy} - {item.EvrakTipi} - {item.NormalIade} - {item.Toplam:N2}", font, XBrushes.Black, new XPoint(30, yPos));

                    yPos += 15;  // Satırlar arasındaki boşluk
                }

                // PDF dosyasını kaydedin
                string pdfPath = Path.Combine(FileSystem.AppDataDirectory, "AlisAIdeRaporu.pdf");
                document.Save(pdfPath);

                // PDF dosyasını paylaş
                var shareRequest = new ShareFileRequest
                {
                    Title = "Satış Alış Iade Raporu",
                    File = new ShareFile(pdfPath)
                };

                // Opens the platform share sheet for the saved file.
                await Share.RequestAsync(shareRequest);
            }
            catch (Exception ex)
            {
                await DisplayAlert("Hata", "PDF oluşturulurken bir hata oluştu: " + ex.Message, "Tamam");
            }
        }
    }
}
