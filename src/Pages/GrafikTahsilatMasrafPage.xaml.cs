/*
 * Fetches collection and expense report rows from a web API for a chosen date range, folds them
 * into one summary per day, and shows them on a tabbed page as a bar chart, per-type totals and a
 * list; it can also export the chart and list to a PDF and open the share sheet. The show handler
 * fills two shared lists, combinedEntries for the chart and CombinedData for the list. The PDF
 * export only reads these two lists, so it reflects the last fetch that produced rows. Before any
 * fetch, the export is an empty chart with no rows.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microcharts;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Storage;
using MideTra.Models;
using PdfSharpCore;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;

namespace MideTra.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GrafikTahsilatMasrafPage : TabbedPage
    {
        /// <summary>
        /// Set once by the constructor. The licence number and GPS code go out both as request
        /// headers and as query parameters; the other two values go out as query parameters only.
        /// </summary>
        private string _lisansNumarasi;
        private string _gpsTakipKodu;
        private string _kullaniciAdi;
        private string _sirketAdi;

        /// <summary>
        /// Holds up to five bars per day. It is rebuilt by OnGosterButtonClicked and read again by
        /// CreatePdfFromChart, so the PDF redraws the same bars the screen shows.
        /// </summary>
        private List<ChartEntry> combinedEntries = new List<ChartEntry>(); // Grafik girdileri


        /// <summary>
        /// Bound to RaporListesi as its ItemsSource. The same list object is kept and refilled,
        /// never replaced.
        /// </summary>
        private List<TashilatMasrafRaporVerisi> CombinedData = new List<TashilatMasrafRaporVerisi>(); // Rapor listesi verileri

        /// <summary>
        /// Only stores the session values. No data is fetched until the show button is pressed.
        /// </summary>
        public GrafikTahsilatMasrafPage(string lisansNumarasi, string gpsTakipKodu, string kullaniciAdi, string sirketAdi)
        {
            InitializeComponent();
            _lisansNumarasi = lisansNumarasi;
            _gpsTakipKodu = gpsTakipKodu;
            _kullaniciAdi = kullaniciAdi;
            _sirketAdi = sirketAdi;

        }


        /// <summary>
        /// As an async void event handler, it must not let exceptions escape, so everything after
        /// reading the pickers runs inside the try. It switches to the tab titled "Rapor" before
        /// fetching.
        /// </summary>
        private async void OnGosterButtonClicked(object sender, EventArgs e)
        {
            CurrentPage = Children.FirstOrDefault(page => page.Title == "Rapor");

            DateTime baslangicTarihi = BaslangicTarihiPicker.Date.Value;
            DateTime bitisTarihi = BitisTarihiPicker.Date.Value;

            try
            {
                // The API base address comes from the first Settings row in the local database. A
                // missing row or an empty ApiUrl stops here with an alert and nothing else
                // changes.
                var settings = await App.Database.Table<Settings>().FirstOrDefaultAsync();
                if (settings == null || string.IsNullOrEmpty(settings.ApiUrl))
                {
                    await DisplayAlert("Hata", "API URL bilgisi alınamadı. Lütfen ayarları kontrol ediniz.", "Tamam");
                    return;
                }

                // A new client is created on every click and disposed by the using block. When the
                // 30-second timeout expires, GetAsync throws, and the catch below reports it.
                var handler = new HttpClientHandler();

                using (var client = new HttpClient(handler))
                {
                    client.Timeout = TimeSpan.FromSeconds(30);
                    // apiUrl is relative and resolves against this base by normal Uri rules. If
                    // the base path does not end in '/', its last segment is replaced rather than
                    // appended to.
                    client.BaseAddress = new Uri(settings.ApiUrl);
                    client.DefaultRequestHeaders.Add("LisansNumarasi", _lisansNumarasi);
                    client.DefaultRequestHeaders.Add("GpsTakipKodu", _gpsTakipKodu);

                    // The range is sent as the start date at 00:00:00 through the end date at
                    // 23:59:00. Every value is escaped, and null session values are sent as empty
                    // strings.
                    string apiUrl = $"api/Rapor/GetTahsilatMasrafRaporu?" +
                                    $"baslangicTarihi={Uri.EscapeDataString(baslangicTarihi.ToString("yyyy-MM-dd 00:00:00"))}" +
                                    $"&bitisTarihi={Uri.EscapeDataString(bitisTarihi.ToString("yyyy-MM-dd 23:59:00"))}" +
                                    $"&kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? "")}" +
                                    $"&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? "")}" +
                                    $"&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? "")}";

                    var response = await client.GetAsync(apiUrl);

                    // On a non-success status the body is not read; only a generic alert is shown.
                    if (response.IsSuccessStatusCode)
                    {
                        string jsonResponse = await response.Content.ReadAsStringAsync();
                        var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
                        var tempData = System.Text.Json.JsonSerializer.Deserialize<List<TahsilatRaporuModel>>(jsonResponse, options);

                        // A null or empty list leads to the info alert. Otherwise the rows are
                        // filtered again on the device to [start, end + 1 day) and grouped per
                        // calendar day. For each day, EvrakTipi and Aciklama come from the first
                        // TAHSILAT or MASRAF row. TahsilatTutar sums Borc when positive, else
                        // Alacak, over all such rows. The four payment sums also require a
                        // matching Aciklama and HareketTuru "A". Example: a NAKIT row (Borc 0,
                        // Alacak 100, "A") plus a CEK row (Borc 50, "B") give TahsilatTutar 150,
                        // NakitTutar 100, CekTutar 0.
                        if (tempData != null && tempData.Count > 0)
                        {
                            // Gruplama ve verileri dönüştürme
                            var combinedData = tempData
    .Where(d => d.Tarih >= baslangicTarihi && d.Tarih < bitisTarihi.AddDays(1)) // Tarih filtresi
    .GroupBy(d => d.Tarih.Date) // Tarihe göre gruplama
    .Select(g => new TashilatMasrafRaporVerisi // Yeniden oluşturuyoruz
    {
        Tarih = g.Key, // Grup tarih değeri
        EvrakTipi = g.Where(d => d.EvrakTipi == "TAHSILAT" || d.EvrakTipi == "MASRAF").Select(d => d.EvrakTipi).FirstOrDefault(), // Evrak tipini al
        Aciklama = g.Where(d => d.EvrakTipi == "TAHSILAT" || d.EvrakTipi == "MASRAF").Select(d => d.Aciklama).FirstOrDefault(), // Ödeme tipini al
        TahsilatTutar = g.Where(d => d.EvrakTipi == "TAHSILAT" || d.EvrakTipi == "MASRAF").Sum(d => d.Borc > 0 ? d.Borc : d.Alacak), // Tahsilat tutar hesaplama
        NakitTutar = g.Where(d => (d.EvrakTipi == "TAHSILAT" || d.EvrakTipi == "MASRAF")
                  && d.Aciklama == "NAKIT"
                  && d.HareketTuru == "A").Sum(d => d.Borc > 0 ? d.Borc : d.Alacak),
        KrediKartiTutar = g.Where(d => (d.EvrakTipi == "TAHSILAT" || d.EvrakTipi == "MASRAF")
                  && d.Aciklama == "KREDIKARTI"
                  && d.HareketTuru == "A").Sum(d => d.Borc > 0 ? d.Borc : d.Alacak),
        CekTutar = g.Where(d => (d.EvrakTipi == "TAHSILAT" || d.EvrakTipi == "MASRAF")
                  && d.Aciklama == "CEK"
                  && d.HareketTuru == "A").Sum(d => d.Borc > 0 ? d.Borc : d.Alacak),
        SenetTutar = g.Where(d => (d.EvrakTipi == "TAHSILAT" || d.EvrakTipi == "MASRAF")
                  && d.Aciklama == "SENET"
                  && d.HareketTuru == "A").Sum(d => d.Borc > 0 ? d.Borc : d.Alacak) // Senet tutar hesaplama

    })
    .ToList();

                            // Cleared so bars from an earlier fetch do not pile up. The list is
                            // also what the PDF export draws.
                            combinedEntries.Clear();
                            foreach (var entry in combinedData)
                            {

                                // Each day adds one bar per amount that is above zero, in a fixed
                                // order and colour, and all of them carry the same date label. For
                                // the example day above this adds two bars: 150 in blue, then 100
                                // in orange-red. A day whose amounts are all zero adds no bar.
                                if (entry.TahsilatTutar > 0)
                                {
                                    // ChartEntry takes a float, so the amount is cast. ValueLabel
                                    // keeps the unrounded amount formatted with two decimals.
                                    combinedEntries.Add(new ChartEntry((float)entry.TahsilatTutar)
                                    {
                                        Label = entry.Tarih.ToString("dd.MM.yyyy"),
                                        ValueLabel = entry.TahsilatTutar.ToString("N2"),
                                        ValueLabelColor = SKColor.Parse("#000000"),
                                        Color = SKColor.Parse("#00BFFF") // DeepSkyBlue Color
                                    });
                                }
                                if (entry.NakitTutar > 0)
                                {
                                    combinedEntries.Add(new ChartEntry((float)entry.NakitTutar)
                                    {
                                        Label = entry.Tarih.ToString("dd.MM.yyyy"),
                                        ValueLabel = entry.NakitTutar.ToString("N2"),
                                        ValueLabelColor = SKColor.Parse("#000000"),
                                        Color = SKColor.Parse("#FF4500") // OrangeRed Color
                                    });
                                }
                                if (entry.KrediKartiTutar > 0)
                                {
                                    combinedEntries.Add(new ChartEntry((float)entry.KrediKartiTutar)
                                    {
                                        Label = entry.Tarih.ToString("dd.MM.yyyy"),
                                        ValueLabel = entry.KrediKartiTutar.ToString("N2"),
                                        ValueLabelColor = SKColor.Parse("#000000"),
                                        Color = SKColor.Parse("#8A2BE2") // BlueViolet Color
                                    });
                                }
                                if (entry.CekTutar > 0)
                                {
                                    combinedEntries.Add(new ChartEntry((float)entry.CekTutar)
                                    {
                                        Label = entry.Tarih.ToString("dd.MM.yyyy"),
                                        ValueLabel = entry.CekTutar.ToString("N2"),
                                        ValueLabelColor = SKColor.Parse("#000000"),
                                        Color = SKColor.Parse("#88E788") // Green Color
                                    });
                                }
                                if (entry.SenetTutar > 0)
                                {
                                    combinedEntries.Add(new ChartEntry((float)entry.SenetTutar)
                                    {
                                        Label = entry.Tarih.ToString("dd.MM.yyyy"),
                                        ValueLabel = entry.SenetTutar.ToString("N2"),
                                        ValueLabelColor = SKColor.Parse("#000000"),
                                        Color = SKColor.Parse("#800000") // Maroon Color
                                    });
                                }
                            }
                            // A new chart object is assigned on each fetch, but it wraps the same
                            // combinedEntries list instance.
                            SatisTahsilatChart.Chart = new BarChart
                            {
                                Entries = combinedEntries,
                                LabelTextSize = 30,
                                BackgroundColor = SKColor.Parse("#FFFFFF")
                            };
                            // Toplamları hesapla ve Label'larda göster
                            TahsilatLabel.Text = $"Tahsilat - Toplam: {combinedData.Sum(d => d.TahsilatTutar):N2}";
                            // The totals add up every grouped day, including days that produced no
                            // bar. N2 uses the current culture's separators.
                            NakitLabel.Text = $"Nakit - Toplam: {combinedData.Sum(d => d.NakitTutar):N2}";
                            KrediKartiLabel.Text = $"Kredi Kartı - Toplam: {combinedData.Sum(d => d.KrediKartiTutar):N2}";
                            CekLabel.Text = $"Çek - Toplam: {combinedData.Sum(d => d.CekTutar):N2}";
                            SenetLabel.Text = $"Senet - Toplam: {combinedData.Sum(d => d.SenetTutar):N2}";

                            // UpdateRaporListesi doğru formatla çağırılıyor
                            UpdateRaporListesi(combinedData.Cast<TashilatMasrafRaporVerisi>().ToList());
                        }
                        else
                        {
                            // This alert and the error alert below leave the chart, labels and
                            // list showing the previous fetch's data, because they are only
                            // updated in the success branch.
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
                // Database, network, timeout and JSON errors all end here, and the raw exception
                // message is shown.
                await DisplayAlert("Hata", "Bir hata oluştu: " + ex.Message, "Tamam");
            }
        }

        /// <summary>
        /// Copies the grouped days into CombinedData. Any amount that is zero or negative becomes
        /// 0, and NormalIade is set to "NORMAL" on every row.
        /// </summary>
        private void UpdateRaporListesi(List<TashilatMasrafRaporVerisi> combinedData)
        {
            CombinedData.Clear();
            foreach (var entry in combinedData)
            {
                CombinedData.Add(new TashilatMasrafRaporVerisi
                {
                    Tarih = entry.Tarih != default(DateTime) ? entry.Tarih : DateTime.MinValue,
                    TahsilatTutar = entry.TahsilatTutar > 0 ? entry.TahsilatTutar : 0,
                    NakitTutar = entry.NakitTutar > 0 ? entry.NakitTutar : 0,
                    KrediKartiTutar = entry.KrediKartiTutar > 0 ? entry.KrediKartiTutar : 0,
                    CekTutar = entry.CekTutar > 0 ? entry.CekTutar : 0,
                    SenetTutar = entry.SenetTutar > 0 ? entry.SenetTutar : 0,
                    EvrakTipi = entry.EvrakTipi,
                    NormalIade = "NORMAL",
                    Aciklama = entry.Aciklama
                });
            }

            // RaporListesi'ni güncelle
            if (CombinedData.Any())
            {
                // Clearing ItemsSource first makes the view rebind. Assigning the same list object
                // again would not count as a change.
                RaporListesi.ItemsSource = null;
                RaporListesi.ItemsSource = CombinedData;

            }
            else
            {
                // Reached when the server returned rows but the on-device date filter removed all
                // of them. In that case the chart has no bars and the labels show zero totals.
                DisplayAlert("Bilgi", "Veri yok veya gösterilecek veri bulunamadı.", "Tamam");
            }

        }
        /// <summary>
        /// Errors are handled inside CreatePdfFromChart, so this async void handler has nothing
        /// left to catch.
        /// </summary>
        private async void OnPDFPaylasButtonClicked(object sender, EventArgs e)
        {
            await CreatePdfFromChart();
        }


        /// <summary>
        /// Draws the bars and their labels on a landscape page, writes one text line per list row
        /// below them, and adds pages as needed. It then saves the file and hands it to the
        /// platform share sheet.
        /// </summary>
        private async Task CreatePdfFromChart()
        {
            try
            {
                // Create a new PDF document
                PdfDocument document = new PdfDocument();

                // Add a new page in landscape orientation
                PdfPage page = document.AddPage();
                page.Orientation = PageOrientation.Landscape;
                // This graphics object is bound to the first page. The list loop later replaces it
                // whenever it starts a new page.
                XGraphics gfx = XGraphics.FromPdfPage(page);

                // Define fonts
                XFont titleFont = new XFont("OpenSans", 8, XFontStyle.Regular);
                // Both fonts are 8 points; the values drawn above the bars use the bold one.
                XFont valueFont = new XFont("OpenSans", 8, XFontStyle.Bold);

                // Calculate page width for landscape A4
                double pageWidth = page.Width;
                double pageHeight = page.Height;

                // Define bar dimensions and offsets
                float xOffset = 30;
                float yOffset = 50;
                float barWidth = 15;
                float barSpacing = 5;
                // maxBarHeight is the y coordinate of the bars' bottom edge, and the 180 points
                // below it hold the date labels and the start of the list. For a page height of
                // 595, the baseline is at 415.
                float maxBarHeight = (float)(pageHeight - 180); // Yükseklik alt kısmı için yer bırakıyoruz

                // Draw each bar in the chart and adjust width if needed
                float totalBarWidth = xOffset + combinedEntries.Count * (barWidth + barSpacing);
                // Null values count as 0. With no entries or an all-zero maximum, every bar gets
                // height 0, so the later division is never reached.
                float maxValue = combinedEntries.Count > 0 ? combinedEntries.Max(en => en.Value ?? 0f) : 0f;

                // Check if the total width exceeds the page width and adjust
                var chartState = gfx.Save();
                // The state saved just above lets the restore after the bar loop undo any scaling.
                if (totalBarWidth > pageWidth)
                {
                    // This shrinks horizontally only, and only the bars drawn before the restore
                    // below are affected. For example, with a page width of 842 and a total of
                    // 860, the factor is 792 / 860 ≈ 0.92.
                    float scaleFactor = (float)(pageWidth - 50) / totalBarWidth; // Adjust to fit the page
                    gfx.ScaleTransform(scaleFactor, 1);
                }
                // Example: with a baseline of 415, yOffset 50 and a maximum of 200, an entry of
                // 100 gets a height of 182.5 with its top at 232.5, while the 200 entry reaches y
                // = 50. Labels and values move along the x axis together with their bar.
                foreach (var entry in combinedEntries)
                {
                    // Bar heights are scaled so the largest amount reaches yOffset points below
                    // the top of the page.
                    float barHeight = maxValue > 0 ? (float)(entry.Value / maxValue * (maxBarHeight - yOffset)) : 0f;
                    // Only the RGB channels of the chart colour are copied, so the PDF bar is
                    // always fully opaque.
                    XBrush barBrush = new XSolidBrush(XColor.FromArgb(entry.Color.Red, entry.Color.Green, entry.Color.Blue));

                    // Draw the bar
                    gfx.DrawRectangle(barBrush, xOffset, maxBarHeight - barHeight, barWidth, barHeight);

                    // Draw the label
                    gfx.DrawString(entry.Label, titleFont, XBrushes.Black, new XPoint(xOffset, maxBarHeight + 10));

                    // Draw the value on top of the bar
                    gfx.DrawString(entry.ValueLabel, valueFont, XBrushes.Black, new XPoint(xOffset, maxBarHeight - barHeight - 10));

                    // Update xOffset for the next bar
                    xOffset += barWidth + barSpacing;
                    totalBarWidth = xOffset; // Keep track of total width of all bars
                }
                // Restoring here keeps the list text below at normal width even when the bars were
                // shrunk.
                gfx.Restore(chartState);

                // Add the detailed list below the chart
                yOffset = maxBarHeight + 40;  // Move below the chart

                // Lines start 40 points below the bar baseline and are spaced 15 points apart. A
                // new landscape page starts when the next line would come within 20 points of the
                // bottom. Example: with a page height of 595, lines go at 455, 470, … 575 (nine
                // lines), and the next one opens a new page at 50.
                foreach (var entry in CombinedData)
                {
                    if (yOffset + 20 > pageHeight)
                    {
                        PdfPage newPage = document.AddPage();
                        newPage.Orientation = PageOrientation.Landscape;
                        gfx = XGraphics.FromPdfPage(newPage);
                        yOffset = 50; // Reset yOffset for new page
                    }

                    // NormalIade reads "NORMAL" on every row. Toplam is read from the row model
                    // and is not assigned anywhere in this page.
                    gfx.DrawString($"{entry.Tarih:dd.MM.yyyy} - {entry.EvrakTipi} - {entry.NormalIade} - {entry.Toplam:N2}", titleFont, XBrushes.Black, new XPoint(30, yOffset));
                    yOffset += 15;
                }

                // Save the PDF file
                string filePath = Path.Combine(FileSystem.AppDataDirectory, "SatisTahsilatRaporu.pdf");
                // The same file name in app data is overwritten on every export.
                document.Save(filePath);

                // Share the saved PDF file
                var shareRequest = new ShareFileRequest
                {
                    Title = "Satış Tahsilat Iade Raporu",
                    File = new ShareFile(filePath)
                };

                // Awaited, so a failure to open the share sheet is caught below as well.
                await Share.RequestAsync(shareRequest);
            }
            catch (Exception ex)
            {
                // Font, drawing, save and share failures all end up here as a single alert.
                DisplayAlert("Hata", "PDF oluşturulurken bir hata oluştu: " + ex.Message, "Tamam");
            }
        }
    }
}
