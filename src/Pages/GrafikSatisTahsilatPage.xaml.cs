/*
 * Fetches a sales, collection and return report for a picked date range from a REST endpoint, then
 * shows it as a bar chart with totals and a list, and can export the same data to a shareable PDF.
 * The show button handler reads the API URL from the local settings table and calls the endpoint
 * with the license and tracking codes as headers. It groups the returned rows by day and fills two
 * fields, the chart entries and the list rows. The PDF export reads only those two fields, so it
 * reflects the last successful show and is empty before one. Errors inside each handler's try
 * block are shown as alert dialogs.
 */
using MideTra.Models;
using Microcharts;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;
using Newtonsoft.Json.Linq;
using SkiaSharp;
using Microsoft.Maui.Controls;
using PdfSharpCore.Drawing;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace MideTra.Pages
{
    public partial class GrafikSatisTahsilatPage : TabbedPage
    {
        /// <summary>
        /// Set once by the constructor; these four values feed the request headers and the query
        /// string of the report call.
        /// </summary>
        private string _lisansNumarasi;
        private string _gpsTakipKodu;
        private string _kullaniciAdi;
        private string _sirketAdi;
        /// <summary>
        /// Chart bars from the last successful show, up to three per day. The PDF export redraws
        /// these, so clearing or rebuilding them also changes the next PDF.
        /// </summary>
        private List<ChartEntry> combinedEntries = new List<ChartEntry>();


        /// <summary>
        /// Per-day list rows rebuilt by UpdateRaporListesi. The PDF uses them as its detail lines,
        /// and the list view is bound to this same instance.
        /// </summary>
        List<RaporVerisi> CombinedData = new List<RaporVerisi>();

        public GrafikSatisTahsilatPage(string lisansNumarasi, string gpsTakipKodu, string kullaniciAdi, string sirketAdi)
        {

            InitializeComponent();
            _lisansNumarasi = lisansNumarasi;
            _gpsTakipKodu = gpsTakipKodu;
            _kullaniciAdi = kullaniciAdi;
            _sirketAdi = sirketAdi;
        }
        private async void OnGosterButtonClicked(object sender, EventArgs e)
        {
            // Switches to the tab titled "Rapor" before loading, so the results are visible once
            // they arrive.
            CurrentPage = Children.FirstOrDefault(page => page.Title == "Rapor");

            var baslangicTarihi = BaslangicTarihiPicker.Date.Value;
            var bitisTarihi = BitisTarihiPicker.Date.Value;

            try
            {
                

                // The API base address comes from the first row of the local Settings table.
                // Without it the handler alerts and stops before any network call.
                var settings = await App.Database.Table<Settings>().FirstOrDefaultAsync();
                if (settings == null || string.IsNullOrEmpty(settings.ApiUrl))
                {
                    await DisplayAlert("Hata", "API URL bilgisi alınamadı. Lütfen ayarları kontrol ediniz.", "Tamam");
                    return;
                }
                var baseAddress = settings.ApiUrl;

                var handler = new HttpClientHandler();

                using (var client = new HttpClient(handler))
                {
                    // Caps the request at 30 seconds. A timeout surfaces as an exception, which
                    // the catch block shows as an alert.
                    client.Timeout = TimeSpan.FromSeconds(30);
                    client.BaseAddress = new Uri(baseAddress);

                    client.DefaultRequestHeaders.Add("LisansNumarasi", _lisansNumarasi);
                    client.DefaultRequestHeaders.Add("GpsTakipKodu", _gpsTakipKodu);

                    // The start date is sent as midnight and the end date as 23:59:00, so the
                    // picked end day is included. Every query value passes through
                    // Uri.EscapeDataString.
                    var endpoint = $"api/Rapor/GetSatisTahsilatRaporu?baslangicTarihi={Uri.EscapeDataString(baslangicTarihi.ToString("yyyy-MM-dd 00:00:00"))}&bitisTarihi={Uri.EscapeDataString(bitisTarihi.ToString("yyyy-MM-dd 23:59:00"))}&kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}";

                    var response = await client.GetAsync(endpoint);

                    if (response.IsSuccessStatusCode)
                    {
                        var responseData = await response.Content.ReadAsStringAsync();
                        var jsonOptions = new System.Text.Json.JsonSerializerOptions { PropertyNameCaseInsensitive = true };
                        // Case-insensitive matching lets the JSON property casing differ from the
                        // model's. A null or empty result takes the "no report" branch.
                        var data = System.Text.Json.JsonSerializer.Deserialize<List<TahsilatRaporuModel>>(responseData, jsonOptions);

                        // Each day's amount per row is Borc when positive, otherwise Alacak. For
                        // example, a TAHSILAT row with Borc 0 and Alacak 250 and a normal FATURA
                        // row with Borc 1000 on one day give Tahsilat 250, Fatura 1000 and Iade 0.
                        // Rows whose EvrakTipi is neither TAHSILAT nor FATURA count toward no
                        // total.
                        if (data != null && data.Count > 0)
                        {
                            // Veriyi grupla ve RaporVerisi nesnelerine dönüştür
                            var combinedData = data
                                .Where(d => d.Tarih >= baslangicTarihi && d.Tarih.Date <= bitisTarihi)
                                .GroupBy(d => d.Tarih.Date)
                                .Select(g => new RaporVerisi
                                {
                                    Tarih = g.Key,
                                    TahsilatTutar = g.Where(d => d.EvrakTipi == "TAHSILAT").Sum(d => d.Borc > 0 ? d.Borc : d.Alacak),
                                    FaturaTutar = g.Where(d => d.EvrakTipi == "FATURA" && d.NormalIade != "IADE").Sum(d => d.Borc > 0 ? d.Borc : d.Alacak),
                                    IadeTutar = g.Where(d => d.EvrakTipi == "FATURA" && d.NormalIade == "IADE").Sum(d => d.Borc > 0 ? d.Borc : d.Alacak)
                                })
                                .ToList();

                            // Grafik verilerini oluştur
                            combinedEntries.Clear();
                            // Adds a separate bar for each type with a positive amount. One day
                            // can yield zero to three bars, all sharing the same date label and
                            // told apart only by color.
                            foreach (var entry in combinedData)
                            {
                                if (entry.TahsilatTutar > 0)
                                {
                                    combinedEntries.Add(new ChartEntry((float)entry.TahsilatTutar)
                                    {
                                        Label = entry.Tarih.ToString("dd.MM.yyyy"),
                                        ValueLabel = entry.TahsilatTutar.ToString("N2"),
                                        ValueLabelColor = SKColor.Parse("#000000"),
                                        Color = SKColor.Parse("#00BFFF")
                                    });
                                }

                                if (entry.FaturaTutar > 0)
                                {
                                    combinedEntries.Add(new ChartEntry((float)entry.FaturaTutar)
                                    {
                                        Label = entry.Tarih.ToString("dd.MM.yyyy"),
                                        ValueLabel = entry.FaturaTutar.ToString("N2"),
                                        ValueLabelColor = SKColor.Parse("#000000"),
                                        Color = SKColor.Parse("#FF4500")
                                    });
                                }

                                if (entry.IadeTutar > 0)
                                {
                                    combinedEntries.Add(new ChartEntry((float)entry.IadeTutar)
                                    {
                                        Label = entry.Tarih.ToString("dd.MM.yyyy"),
                                        ValueLabel = entry.IadeTutar.ToString("N2"),
                                        ValueLabelColor = SKColor.Parse("#000000"),
                                        Color = SKColor.Parse("#8A2BE2")
                                    });
                                }
                            }

                            // A new chart object is assigned rather than mutating the old one. The
                            // list is the same field instance that the PDF export reads.
                            SatisTahsilatChart.Chart = new BarChart
                            {
                                Entries = combinedEntries,
                                LabelTextSize = 30f,
                                BackgroundColor = SKColor.Parse("#FFFFFF")
                            };

                            // Totals sum every grouped day, including days whose amount is zero.
                            // If the date filter removes all rows, these show 0.00 and the list
                            // update alerts that there is no data.
                            TahsilatLabel.Text = $"Tahsilat - Toplam: {combinedData.Sum(d => d.TahsilatTutar):N2}";
                            FaturaLabel.Text = $"Fatura - Toplam: {combinedData.Sum(d => d.FaturaTutar):N2}";
                            IadeLabel.Text = $"İade - Toplam: {combinedData.Sum(d => d.IadeTutar):N2}";

                            UpdateRaporListesi(combinedData.Cast<RaporVerisi>().ToList());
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
        /// Rebuilds the shared list field on the main thread. Negative amounts are clamped to 0,
        /// and each day gets a single EvrakTipi label: TAHSILAT if it has collections, else FATURA
        /// if it has invoices, else IADE. NormalIade is IADE whenever the day has any return.
        /// </summary>
        private void UpdateRaporListesi(List<RaporVerisi> combinedData)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                CombinedData.Clear();
                foreach (var entry in combinedData)
                {
                    CombinedData.Add(new RaporVerisi
                    {
                        Tarih = entry.Tarih != default ? entry.Tarih : DateTime.MinValue,
                        TahsilatTutar = entry.TahsilatTutar > 0 ? entry.TahsilatTutar : 0,
                        FaturaTutar = entry.FaturaTutar > 0 ? entry.FaturaTutar : 0,
                        IadeTutar = entry.IadeTutar > 0 ? entry.IadeTutar : 0,
                        EvrakTipi = entry.TahsilatTutar > 0 ? "TAHSILAT" : (entry.FaturaTutar > 0 ? "FATURA" : "IADE"),
                        NormalIade = entry.IadeTutar > 0 ? "IADE" : "NORMAL",
                    });
                }

                if (CombinedData.Any())
                {
                    // The field is the same List instance every time, and List raises no change
                    // notifications. Clearing ItemsSource first makes the view read the new
                    // contents.
                    RaporListesi.ItemsSource = null;
                    RaporListesi.ItemsSource = CombinedData;
                }
                else
                {
                    DisplayAlert("Bilgi", "Veri yok veya gösterilecek veri bulunamadı.", "Tamam");
                }
            });
        }

        // PDF paylaşma tıklamasında PDFSharpCore kullanarak PDF oluşturuyoruz
        private async void OnPDFPaylasButtonClicked(object sender, EventArgs e)
        {
            await CreatePdfFromChart();
        }

        /// <summary>
        /// Draws the current chart entries as vertical bars on a landscape page, then writes one
        /// text line per list row below them, adding pages as needed. It saves to a fixed file name
        /// in app data and opens the platform share sheet.
        /// </summary>
        private async Task CreatePdfFromChart()
        {
            try
            {
                // Yeni PDF oluştur
                PdfSharpCore.Pdf.PdfDocument document = new PdfSharpCore.Pdf.PdfDocument();
                PdfSharpCore.Pdf.PdfPage page = document.AddPage();
                page.Orientation = PdfSharpCore.PageOrientation.Landscape;

                // Grafik çiziminde kullanacağımız XGraphics nesnesi
                PdfSharpCore.Drawing.XGraphics gfx = PdfSharpCore.Drawing.XGraphics.FromPdfPage(page);

                // Başlık ve etiket için font tanımları
                PdfSharpCore.Drawing.XFont titleFont = new PdfSharpCore.Drawing.XFont("OpenSans", 8, PdfSharpCore.Drawing.XFontStyle.Regular);
                PdfSharpCore.Drawing.XFont labelFont = new PdfSharpCore.Drawing.XFont("OpenSans", 8, PdfSharpCore.Drawing.XFontStyle.Bold);

                // Sayfa boyutları (PDF koordinatlarıyla)
                double pageWidth = page.Width;
                double pageHeight = page.Height;

                // Grafik çubuğu için sabit değerler
                float barWidth = 30f;   // Başlangıç konumu (x)
                // Despite the names, barWidth is the running x position of the next bar, and
                // barHeight is each bar's horizontal thickness. Each bar advances x by 15 + 5 = 20
                // points.
                float barHeight = 15f;  // Çubuk kalınlığı
                float barSpacing = 5f;  // Çubuklar arasındaki boşluk

                // Y ekseni ayarlama (en yüksek çubuğa göre ölçeklenir)
                float chartAreaHeight = (float)(pageHeight - 180); // Grafik alanı yüksekliği

                float currentBarY;
                // Total width the bars need: 30 + count × 20. For example, 50 entries need 1030
                // points.
                float totalBarWidth = barWidth + combinedEntries.Count * (barHeight + barSpacing);
                // Every entry is added only with a positive amount, so maxValue is above zero
                // whenever the loop below runs. An empty list yields 0, but then no bar divides by
                // it.
                float maxValue = combinedEntries.Select(e => (float)e.Value).DefaultIfEmpty(0f).Max();

                // Sayfa genişliğine göre ölçekleme
                XGraphicsState chartState = gfx.Save();
                // Squeezes only the x axis to fit all bars. With 1030 points of bars on a page 842
                // wide, scale is 792 / 1030 ≈ 0.77. Saving the state first lets Restore undo the
                // scaling before the detail text is drawn.
                if (totalBarWidth > pageWidth)
                {
                    float scale = (float)(pageWidth - 50) / totalBarWidth;
                    gfx.ScaleTransform(scale, 1);
                }

                // **Çubukları çiz**
                foreach (var entry in combinedEntries)
                {
                    // Bar height is the amount scaled so the largest entry fills the chart area
                    // above the baseline, leaving 50 points at the top, rising from the chart baseline.
                    float barHeightValue = (float)entry.Value / maxValue * (chartAreaHeight - 50f); // entry.Value zaten çubuk boyunu belirliyor

                    // Çubuğu çiz
                    XBrush barBrush = new PdfSharpCore.Drawing.XSolidBrush(
                        PdfSharpCore.Drawing.XColor.FromArgb(entry.Color.Red, entry.Color.Green, entry.Color.Blue));

                    // Worked example: with chartAreaHeight 400, a maximum of 2000 and an entry of
                    // 500, the bar is 500 / 2000 × 350 = 87.5 tall. Its top edge is at y = 312.5.
                    gfx.DrawRectangle(barBrush, barWidth, chartAreaHeight - barHeightValue, barHeight, barHeightValue);

                    // The date is written 10 points below the baseline, and the value label goes
                    // 10 points above the bar's top.
                    gfx.DrawString(entry.Label, titleFont, XBrushes.Black, new PdfSharpCore.Drawing.XPoint(barWidth, chartAreaHeight + 10));

                    gfx.DrawString(entry.ValueLabel, labelFont, XBrushes.Black, new PdfSharpCore.Drawing.XPoint(barWidth, chartAreaHeight - barHeightValue - 10));

                    // Çubuklar arasındaki boşluk
                    barWidth += barHeight + barSpacing;
                    totalBarWidth = barWidth;
                }

                // Detail lines drawn after this point use the unscaled page coordinates.
                gfx.Restore(chartState);

                // Grafik altına detay satırları ekle
                currentBarY = (float)chartAreaHeight + 40f;
                foreach (var item in CombinedData)
                {
                    // When a row would come within 20 points of the page bottom, a new landscape
                    // page and graphics context are created. Rows then continue from y = 50.
                    if (currentBarY + 20 > pageHeight)
                    {
                        page = document.AddPage();
                        page.Orientation = PdfSharpCore.PageOrientation.Landscape;
                        gfx = PdfSharpCore.Drawing.XGraphics.FromPdfPage(page);
                        currentBarY = 50f;
                    }

                    gfx.DrawString($"{item.Tarih:dd.MM.yyyy} - {item.EvrakTipi} - {item.NormalIade} - {item.Toplam:N2}", titleFont, XBrushes.Black, new PdfSharpCore.Drawing.XPoint(30, currentBarY));
                    currentBarY += 15;
                }

                // PDF dosyasını kaydetme
                string filePath = Path.Combine(FileSystem.AppDataDirectory, "SatisTahsilatRaporu.pdf");
                document.Save(filePath);

                // PDF dosyasını paylaşma
                var shareRequest = new ShareFileRequest
                {
                    Title = "Satış Tahsilat Iade Raporu",
                    File = new ShareFile(filePath)
                };
                await Share.RequestAsync(shareRequest);
            }
            catch (Exception ex)
            {
                // The alert task is discarded, not awaited, so the method finishes without waiting
                // for the dialog.
                _ = DisplayAlert("Hata", "PDF oluşturulurken bir hata oluştu: " + ex.Message, "Tamam");
            }
        }

    }
}
