/*
 * Loads an order report for a chosen date range from the API address stored in local settings,
 * sums it per day, and shows the result as a bar chart, a total and a list. It can also export the
 * same chart and list to a PDF and open the share sheet. The show handler builds the request,
 * filters and groups the returned records, and fills combinedEntries for the chart;
 * UpdateRaporListesi then copies the day rows into CombinedData for the list. CreatePdfFromChart
 * reads both fields, so an export always reflects the last query made, and contains no bars before
 * one.
 */
using Microcharts.Maui;
using Microcharts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using SkiaSharp;
using MideTra.Models;
using System.IO;
using Microsoft.Maui.Storage;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using PdfSharpCore.Pdf;
using PdfSharpCore.Drawing;


namespace MideTra.Pages
{
    public partial class GrafikSiparisPage : TabbedPage
    {
        /// <summary>
        /// Set by the constructor; the first two are sent as request headers, and all four go into
        /// the query string of each report request.
        /// </summary>
        private string? _lisansNumarasi;
        private string? _gpsTakipKodu;
        private string? _kullaniciAdi;
        private string? _sirketAdi;

        /// <summary>
        /// Chart bars of the last query. They are kept as a field so the PDF export can draw them
        /// again; after a failed or empty query the list is empty.
        /// </summary>
        private List<ChartEntry> combinedEntries = new List<ChartEntry>();
        /// <summary>
        /// Rows bound to the list. UpdateRaporListesi is the only writer and the PDF table reads
        /// them.
        /// </summary>
        private List<EvrakRaporVerisi> CombinedData = new List<EvrakRaporVerisi>();

        public GrafikSiparisPage(
            string lisansNumarasi,
            string gpsTakipKodu,
            string kullaniciAdi,
            string sirketAdi
        )
        {
            InitializeComponent();
            _lisansNumarasi = lisansNumarasi;
            _gpsTakipKodu = gpsTakipKodu;
            _kullaniciAdi = kullaniciAdi;
            _sirketAdi = sirketAdi;
        }

        private async void OnGosterButtonClicked(object sender, EventArgs e)
        {
            // Moves to the tab titled "Rapor" before loading, so the results appear on the tab
            // where they are drawn.
            CurrentPage = Children.FirstOrDefault(page => page.Title == "Rapor");

            DateTime baslangicTarihi = BaslangicTarihiPicker.Date.Value;
            DateTime bitisTarihi = BitisTarihiPicker.Date.Value;

            try
            {
                // The API base address comes from the first row of the local Settings table;
                // without it no request is made.
                var settings = await App.Database.Table<Settings>().FirstOrDefaultAsync();
                if (settings == null || string.IsNullOrEmpty(settings.ApiUrl))
                {
                    await DisplayAlert(
                        "Hata",
                        "API URL bilgisi alınamadı. Lütfen ayarları kontrol ediniz.",
                        "Tamam"
                    );
                    return;
                }

                var handler = new HttpClientHandler();

                // A new client is created for each click and disposed when this block ends, after
                // the response body has been read.
                using (HttpClient client = new HttpClient(handler))
                {
                    client.Timeout = TimeSpan.FromSeconds(30);
                    // The relative endpoint below is resolved against this address, so a base
                    // address whose path lacks a trailing slash loses its last path segment.
                    client.BaseAddress = new Uri(settings.ApiUrl);
                    client.DefaultRequestHeaders.Add("LisansNumarasi", _lisansNumarasi);
                    client.DefaultRequestHeaders.Add("GpsTakipKodu", _gpsTakipKodu);

                    // The range is sent as midnight of the start day through 23:59 of the end day,
                    // with every value escaped; missing user or company values are sent as empty
                    // strings.
                    string endpoint =
                        $"api/Rapor/GetSiparisRaporu?baslangicTarihi={Uri.EscapeDataString(baslangicTarihi.ToString("yyyy-MM-dd 00:00:00"))}"
                        + $"&bitisTarihi={Uri.EscapeDataString(bitisTarihi.ToString("yyyy-MM-dd 23:59:00"))}"
                        + $"&kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}"
                        + $"&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}"
                        + $"&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}";

                    HttpResponseMessage response = await client.GetAsync(endpoint);

                    if (response.IsSuccessStatusCode)
                    {
                        string responseBody = await response.Content.ReadAsStringAsync();
                        var options = new JsonSerializerOptions
                        {
                            PropertyNameCaseInsensitive = true,
                        };

                        // Property names are matched regardless of case. A body of JSON null gives
                        // null, which the next check treats like an empty list.
                        List<EvrakDetayRaporModel> faaliyetRaporuListesi =
                            JsonSerializer.Deserialize<List<EvrakDetayRaporModel>>(
                                responseBody,
                                options
                            );

                        if (faaliyetRaporuListesi != null && faaliyetRaporuListesi.Any())
                        {
                            // A record is kept when its time is at or after the start picker value
                            // and its calendar day is not after the end date. Records are then
                            // grouped by day; AraToplam adds only SIPARIS and NORMAL amounts,
                            // while EvrakTipi and NormalIade list each distinct value of the day
                            // in first-seen order. Example: a day with SIPARIS 100, NORMAL 50 and
                            // another type with 30 gets AraToplam 150, and all three types are
                            // listed.
                            var tumEvraklar = faaliyetRaporuListesi
                                .Where(d =>
                                    d.Tarih.HasValue
                                    && d.Tarih.Value >= baslangicTarihi
                                    && d.Tarih.Value.Date <= bitisTarihi
                                )
                                .GroupBy(d => d.Tarih.Value.Date)
                                .Select(g => new EvrakRaporVerisi
                                {
                                    Tarih = g.Key,
                                    AraToplam = g.Where(d =>
                                            d.EvrakTipi == "SIPARIS" || d.EvrakTipi == "NORMAL"
                                        )
                                        .Sum(d => d.AraToplam),
                                    EvrakTipi = string.Join(
                                        ", ",
                                        g.Select(x => x.EvrakTipi).Distinct()
                                    ),
                                    NormalIade = string.Join(
                                        ", ",
                                        g.Select(x => x.NormalIade).Distinct()
                                    ),
                                })
                                .ToList();

                            combinedEntries.Clear();
                            foreach (var combined in tumEvraklar)
                            {
                                // Only days with a positive AraToplam become bars; days at zero or
                                // below still appear in the list.
                                if (combined.AraToplam > 0)
                                {
                                    combinedEntries.Add(
                                        new ChartEntry((float)combined.AraToplam)
                                        {
                                            Label = combined.Tarih.ToString("dd.MM.yyyy"),
                                            ValueLabel = combined.AraToplam.ToString("N2"),
                                            ValueLabelColor = SKColor.Parse("#000000"),
                                            Color = SKColor.Parse("#00BFFF"),
                                        }
                                    );
                                }
                            }

                            // The chart holds the same combinedEntries list that the PDF export
                            // later reads.
                            SatisTahsilatChart.Chart = new BarChart
                            {
                                Entries = combinedEntries,
                                LabelTextSize = 30,
                                BackgroundColor = SKColor.Parse("#FFFFFF"),
                            };

                            // The total adds each day row's Toplam value, not AraToplam, and is
                            // formatted with two decimals in the current culture.
                            ToplamLabel.Text = $"Toplam: {tumEvraklar.Sum(d => d.Toplam):N2}";
                            UpdateRaporListesi(tumEvraklar);
                        }
                        else
                        {
                            await DisplayAlert(
                                "Bilgi",
                                "Seçilen tarih aralığında rapor bulunamadı.",
                                "Tamam"
                            );
                            // Each failure path clears the entries, chart, total and list, so
                            // nothing from an earlier query stays on screen or ends up in a later
                            // PDF.
                            combinedEntries.Clear();
                            SatisTahsilatChart.Chart = null;
                            ToplamLabel.Text = "Toplam: 0.00";
                            UpdateRaporListesi(new List<EvrakRaporVerisi>());
                        }
                    }
                    else
                    {
                        await DisplayAlert(
                            "Hata",
                            $"Rapor verileri alınamadı. Durum kodu: {response.StatusCode}",
                            "Tamam"
                        );
                        combinedEntries.Clear();
                        SatisTahsilatChart.Chart = null;
                        ToplamLabel.Text = "Toplam: 0.00";
                        UpdateRaporListesi(new List<EvrakRaporVerisi>());
                    }
                }
            }
            catch (Exception ex)
            {
                // Timeouts after 30 seconds, network errors and JSON parse errors all end here and
                // reset the display in the same way.
                await DisplayAlert("Hata", "Bir hata oluştu: " + ex.Message, "Tamam");
                combinedEntries.Clear();
                SatisTahsilatChart.Chart = null;
                ToplamLabel.Text = "Toplam: 0.00";
                UpdateRaporListesi(new List<EvrakRaporVerisi>());
            }
        }

        private void UpdateRaporListesi(List<EvrakRaporVerisi> dataToDisplay)
        {
            // The binding change is posted to the main thread, so CombinedData is filled a little
            // after this method returns.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                // CombinedData is the same List instance every time, and a List raises no change
                // notices. Setting the source to null first makes the view read the new contents
                // again.
                RaporListesi.ItemsSource = null;
                // The rows are copied, so CombinedData does not depend on the list the caller
                // passed.
                CombinedData.Clear();
                if (dataToDisplay != null && dataToDisplay.Any())
                {
                    foreach (var item in dataToDisplay)
                    {
                        CombinedData.Add(item);
                    }
                    RaporListesi.ItemsSource = CombinedData;
                }
                else
                {
                    RaporListesi.ItemsSource = null;
                }
            });
        }

        private async void OnPDFPaylasButtonClicked(object sender, EventArgs e)
        {
            // CreatePdfFromChart catches its own exceptions, so none escape this async void
            // handler.
            await CreatePdfFromChart();
        }

        /// <summary>
        /// Draws the combinedEntries bars on a landscape first page above a text table of
        /// CombinedData, adds pages while the table needs them, then saves the file and shares it.
        /// </summary>
        private async Task CreatePdfFromChart()
        {
            try
            {
                PdfSharpCore.Pdf.PdfDocument pdfDoc = new PdfSharpCore.Pdf.PdfDocument();
                PdfSharpCore.Pdf.PdfPage page = pdfDoc.AddPage();
                page.Orientation = PdfSharpCore.PageOrientation.Landscape;
                PdfSharpCore.Drawing.XGraphics gfx = PdfSharpCore.Drawing.XGraphics.FromPdfPage(
                    page
                );
                PdfSharpCore.Drawing.XFont font = new PdfSharpCore.Drawing.XFont(
                    "OpenSans",
                    8,
                    PdfSharpCore.Drawing.XFontStyle.Regular
                );
                PdfSharpCore.Drawing.XFont boldFont = new PdfSharpCore.Drawing.XFont(
                    "OpenSans",
                    8,
                    PdfSharpCore.Drawing.XFontStyle.Bold
                );

                double pageWidth = page.Width;
                double pageHeight = page.Height;
                float startX = 30;
                float barWidth = 15;
                float spacing = 5;
                // The baseline sits 180 points above the bottom, which leaves room under it for
                // the date labels and the start of the table.
                float baseLineY = (float)(pageHeight - 180);

                float currentX = startX;
                // With no entries, Max gives null, so maxValue is 0 and heightScale stays 1.
                float maxValue = combinedEntries.Max(en => en.Value) ?? 0;
                // Example: with the baseline at 400 there are 370 points above the 30-point
                // margin. A tallest value of 740 gives a scale of 0.5, so a value of 200 is drawn
                // 100 points high.
                float heightScale = maxValue > baseLineY - startX ? (baseLineY - startX) / maxValue : 1;

                // This width includes the 30-point left margin. The transform is set before the
                // bars are drawn and undone after them, so it does not reach the table.
                float totalBarWidth = startX + combinedEntries.Count * (barWidth + spacing);
                var barState = gfx.Save();
                // Only the horizontal axis is squeezed. Example: 40 bars need 30 + 40 × 20 = 830
                // points; on an 800-point-wide page the factor is 750 / 830, about 0.90.
                if (totalBarWidth > pageWidth)
                {
                    float scaleFactor = (float)(pageWidth - 50) / totalBarWidth;
                    gfx.ScaleTransform(scaleFactor, 1);
                }

                foreach (var entry in combinedEntries)
                {
                    // Bar height equals the chart value at one point per unit, shrunk evenly when
                    // the tallest bar would not fit above the baseline.
                    float barHeight = (float)(entry.Value * heightScale);
                    // Only the red, green and blue channels of the entry colour are used; alpha is
                    // dropped.
                    var brush = new PdfSharpCore.Drawing.XSolidBrush(
                        PdfSharpCore.Drawing.XColor.FromArgb(
                            entry.Color.Red,
                            entry.Color.Green,
                            entry.Color.Blue
                        )
                    );
                    gfx.DrawRectangle(brush, currentX, baseLineY - barHeight, barWidth, barHeight);
                    // The date label goes 10 points below the baseline and the value label 10
                    // points above the bar top. Both labels are squeezed along with the bars.
                    gfx.DrawString(
                        entry.Label,
                        font,
                        PdfSharpCore.Drawing.XBrushes.Black,
                        new PdfSharpCore.Drawing.XPoint(currentX, baseLineY + 10)
                    );
                    gfx.DrawString(
                        entry.ValueLabel,
                        boldFont,
                        PdfSharpCore.Drawing.XBrushes.Black,
                        new PdfSharpCore.Drawing.XPoint(currentX, baseLineY - barHeight - 10)
                    );
                    currentX += barWidth + spacing;
                }
                gfx.Restore(barState);

                // The table starts 40 points below the baseline, under the date labels.
                float tableStartY = baseLineY + 40;
                float currentTableY = tableStartY;

                foreach (var item in CombinedData)
                {
                    // Rows are 15 points apart. When the next row plus 20 points would pass the
                    // bottom edge, a new landscape page begins at y = 50; only the table continues
                    // there, and the chart stays on the first page.
                    if (currentTableY + 20 > pageHeight)
                    {
                        page = pdfDoc.AddPage();
                        page.Orientation = PdfSharpCore.PageOrientation.Landscape;
                        gfx = PdfSharpCore.Drawing.XGraphics.FromPdfPage(page);
                        currentTableY = 50;
                    }

                    // One line per day: date, document types, return values and Toplam with two
                    // decimals.
                    gfx.DrawString(
                        $"{item.Tarih:dd.MM.yyyy} - {item.EvrakTipi} - {item.NormalIade} - {item.Toplam:N2}",
                        font,
                        PdfSharpCore.Drawing.XBrushes.Black,
                        new PdfSharpCore.Drawing.XPoint(30, currentTableY)
                    );
                    currentTableY += 15;
                }

                // The file name is fixed inside the app data folder, so each export replaces the
                // file written before it.
                string filePath = Path.Combine(
                    Microsoft.Maui.Storage.FileSystem.AppDataDirectory,
                    "SiparisRaporu.pdf"
                );
                pdfDoc.Save(filePath);

                // Opens the system share sheet with the saved file.
                await Microsoft.Maui.ApplicationModel.DataTransfer.Share.RequestAsync(
                    new Microsoft.Maui.ApplicationModel.DataTransfer.ShareFileRequest
                    {
                        Title = "Siparis Raporu",
                        File = new Microsoft.Maui.ApplicationModel.DataTransfer.ShareFile(
                            filePath
                        ),
                    }
                );
            }
            catch (Exception ex)
            {
                // Any failure while drawing, saving or sharing is shown to the user, and the
                // method then ends without writing anything else.
                DisplayAlert("Hata", "PDF oluşturulurken bir hata oluştu: " + ex.Message, "Tamam");
            }
        }
    }
}
