/*
 * Loads collection records for a chosen date range from a configured web API, groups them into
 * per-day totals by payment type, and shows them as a bar chart, total labels and a list.
 * OnGosterButtonClicked fetches and aggregates the data, then fills combinedEntries for the chart
 * and, through UpdateRaporListesi, CombinedData for the list. CreatePdfFromChart later reads those
 * same two fields to draw a landscape PDF and open the share sheet. The export therefore reflects
 * the most recent successful load, and is empty if nothing has been loaded yet.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using MideTra.Models;
using Microcharts;
using SkiaSharp;
using Microsoft.Maui.Controls;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Storage;
using System.Threading.Tasks;
using PdfSharpCore.Pdf;
using PdfSharpCore.Drawing;
namespace MideTra.Pages;

public partial class GrafikTahsilatPage : TabbedPage
{
    /// <summary>
    /// The four constructor values are sent with every report request, as headers and as query
    /// parameters.
    /// </summary>
    private string _lisansNumarasi;
    private string _gpsTakipKodu;
    private string _kullaniciAdi; 
    private string _sirketAdi;

    /// <summary>
    /// Chart bars from the last load, kept as a field so the PDF export can redraw the same bars.
    /// </summary>
    private List<ChartEntry> combinedEntries = new List<ChartEntry>();
    /// <summary>
    /// Per-day rows bound to the report list and written out as text lines in the PDF.
    /// </summary>
    private List<TashilatMasrafRaporVerisi> CombinedData = new List<TashilatMasrafRaporVerisi>();

    public GrafikTahsilatPage(string lisansNumarasi,string gpsTakipKodu,string kullaniciAdi,string sirketAdi)
	{
		// Must run before the fields are used, because it creates the named controls (pickers,
		// chart, labels, list) that the handlers read and write.
		InitializeComponent();
        _lisansNumarasi = lisansNumarasi;
        _gpsTakipKodu = gpsTakipKodu;
        _kullaniciAdi = kullaniciAdi;
        _sirketAdi = sirketAdi;

    }

    private async void OnGosterButtonClicked(object sender, EventArgs e)
    {
        // Switches to the tab titled "Rapor" before loading, so the results appear where the user
        // is looking.
        var raporTabi = Children.FirstOrDefault(page => page.Title == "Rapor");
        CurrentPage = raporTabi;

        DateTime baslangicTarihi = BaslangicTarihiPicker.Date.Value;
        DateTime bitisTarihi = BitisTarihiPicker.Date.Value;

        try
        {
            // API URL'yi yapılandırmadan al
            var settings = await App.Database.Table<Settings>().FirstOrDefaultAsync();
            // Without a stored base URL no request can be built, so the handler stops after the
            // alert.
            if (settings == null || string.IsNullOrEmpty(settings.ApiUrl))
            {
                await DisplayAlert("Hata", "API URL bilgisi alınamadı. Lütfen ayarları kontrol ediniz.", "Tamam");
                return;
            }
            // A new client is created on each click and disposed at the end of the using block; no
            // connection state carries over between loads.
            var handler = new HttpClientHandler();
            using (var httpClient = new HttpClient(handler))
            {
                httpClient.Timeout = TimeSpan.FromSeconds(30);
                // The relative endpoint below is resolved against this address by standard URI
                // rules, so a base URL with a path keeps its last segment only if it ends in a
                // slash.
                httpClient.BaseAddress = new Uri(settings.ApiUrl); // Dinamik API URL

                // Header'lara doğrudan gönder
                httpClient.DefaultRequestHeaders.Add("LisansNumarasi", _lisansNumarasi);
                httpClient.DefaultRequestHeaders.Add("GpsTakipKodu", _gpsTakipKodu);

                // The start date is sent at 00:00:00 and the end date at 23:59:00, so the server
                // is asked for whole days; each value is URL-escaped, and null user or company
                // values become empty strings.
                string endpoint = $"api/Rapor/GetTahsilatRaporu" +
                                  $"?baslangicTarihi={Uri.EscapeDataString(baslangicTarihi.ToString("yyyy-MM-dd 00:00:00"))}" +
                                  $"&bitisTarihi={Uri.EscapeDataString(bitisTarihi.ToString("yyyy-MM-dd 23:59:00"))}" +
                                  $"&kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? "")}" +
                                  $"&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? "")}" +
                                  $"&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? "")}";

                // A non-success status falls through to the "Rapor verileri alınamadı" alert;
                // timeouts and network failures throw and reach the catch block.
                var response = await httpClient.GetAsync(endpoint);

                if (response.IsSuccessStatusCode)
                {
                    var jsonData = await response.Content.ReadAsStringAsync();
                    // Case-insensitive matching lets JSON property names differ from the model's
                    // property names only in letter case.
                    var options = new JsonSerializerOptions
                    {
                        PropertyNameCaseInsensitive = true
                    };

                    var rapor = JsonSerializer.Deserialize<List<TahsilatRaporuModel>>(jsonData, options);

                    // A null or empty result shows an information alert and leaves the previous
                    // chart, labels and list as they were.
                    if (rapor != null && rapor.Count > 0)
                    {
                        // Records are filtered again on the client and grouped by calendar day.
                        // For each day, amounts come only from rows with EvrakTipi "TAHSILAT" and
                        // HareketTuru "A"; each amount is Borc when positive, otherwise Alacak.
                        // Example: picking the 1st to the 3rd keeps records until just before
                        // midnight after the 3rd. A day with a NAKIT row of Borc 100 and a CEK row
                        // of Borc 0 and Alacak 50 gives a total of 150, nakit 100 and çek 50.
                        // Aciklama holds the first matching row's description.
                        var combinedData = rapor
                            .Where(d => d.Tarih >= baslangicTarihi && d.Tarih < bitisTarihi.AddDays(1))
                            .GroupBy(d => d.Tarih.Date)
                            .Select(g => new TashilatMasrafRaporVerisi
                            {
                                Tarih = g.Key,
                                Aciklama = g.Where(d => d.EvrakTipi == "TAHSILAT" && d.HareketTuru == "A").Select(d => d.Aciklama).FirstOrDefault(),
                                TahsilatTutar = g.Where(d => d.EvrakTipi == "TAHSILAT" && d.HareketTuru == "A").Sum(d => (d.Borc > 0 ? d.Borc : d.Alacak)),
                                NakitTutar = g.Where(d => d.EvrakTipi == "TAHSILAT" && d.Aciklama == "NAKIT" && d.HareketTuru == "A").Sum(d => (d.Borc > 0 ? d.Borc : d.Alacak)),
                                KrediKartiTutar = g.Where(d => d.EvrakTipi == "TAHSILAT" && d.Aciklama == "KREDIKARTI" && d.HareketTuru == "A").Sum(d => (d.Borc > 0 ? d.Borc : d.Alacak)),
                                CekTutar = g.Where(d => d.EvrakTipi == "TAHSILAT" && d.Aciklama == "CEK" && d.HareketTuru == "A").Sum(d => (d.Borc > 0 ? d.Borc : d.Alacak)),
                                SenetTutar = g.Where(d => d.EvrakTipi == "TAHSILAT" && d.Aciklama == "SENET" && d.HareketTuru == "A").Sum(d => (d.Borc > 0 ? d.Borc : d.Alacak))
                            })
                            .ToList();

                        // Cleared so that repeated loads replace the bars instead of appending to
                        // them.
                        combinedEntries.Clear();

                        // Each day adds up to five bars in a fixed order (total, cash, card,
                        // cheque, note), each with its own colour; categories with a zero or
                        // negative amount get no bar.
                        foreach (var data in combinedData)
                        {
                            if (data.TahsilatTutar > 0)
                            {
                                combinedEntries.Add(new ChartEntry((float)data.TahsilatTutar)
                                {
                                    Label = data.Tarih.ToString("dd.MM.yyyy"),
                                    ValueLabel = data.TahsilatTutar.ToString("N2"),
                                    ValueLabelColor = SKColor.Parse("#000000"),
                                    Color = SKColor.Parse("#00BFFF") // DeepSkyBlue
                                });
                            }

                            if (data.NakitTutar > 0)
                            {
                                combinedEntries.Add(new ChartEntry((float)data.NakitTutar)
                                {
                                    Label = data.Tarih.ToString("dd.MM.yyyy"),
                                    ValueLabel = data.NakitTutar.ToString("N2"),
                                    ValueLabelColor = SKColor.Parse("#000000"),
                                    Color = SKColor.Parse("#FF4500") // OrangeRed
                                });
                            }

                            // KrediKarti verilerini ekle
                            if (data.KrediKartiTutar > 0)
                            {
                                combinedEntries.Add(new ChartEntry((float)data.KrediKartiTutar)
                                {
                                    Label = data.Tarih.ToString("dd.MM.yyyy"),
                                    ValueLabel = data.KrediKartiTutar.ToString("N2"),
                                    ValueLabelColor = SKColor.Parse("#000000"),
                                    Color = SKColor.Parse("#8A2BE2") // BlueViolet
                                });
                            }
                            if (data.CekTutar > 0)
                            {
                                combinedEntries.Add(new ChartEntry((float)data.CekTutar)
                                {
                                    Label = data.Tarih.ToString("dd.MM.yyyy"),
                                    ValueLabel = data.CekTutar.ToString("N2"),
                                    ValueLabelColor = SKColor.Parse("#000000"),
                                    Color = SKColor.Parse("#88E788") // LightGreen
                                });
                            }
                            if (data.SenetTutar > 0)
                            {
                                combinedEntries.Add(new ChartEntry((float)data.SenetTutar)
                                {
                                    Label = data.Tarih.ToString("dd.MM.yyyy"),
                                    ValueLabel = data.SenetTutar.ToString("N2"),
                                    ValueLabelColor = SKColor.Parse("#000000"),
                                    Color = SKColor.Parse("#800000") // Maroon
                                });
                            }
                        }

                        // Grafik verilerini güncelle
                        SatisTahsilatChart.Chart = new BarChart
                        {
                            Entries = combinedEntries,
                            LabelTextSize = 30,
                            BackgroundColor = SKColor.Parse("#FFFFFF")
                        };

                        // The labels show sums over all grouped days, including the categories
                        // that were left out of the chart.
                        TahsilatLabel.Text = $"Tahsilat - Toplam: {combinedData.Sum(d => d.TahsilatTutar):N2}";
                        NakitLabel.Text = $"Nakit - Toplam: {combinedData.Sum(d => d.NakitTutar):N2}";
                        KrediKartiLabel.Text = $"Kredi Kartı - Toplam: {combinedData.Sum(d => d.KrediKartiTutar):N2}";
                        CekLabel.Text = $"Çek - Toplam: {combinedData.Sum(d => d.CekTutar):N2}";
                        SenetLabel.Text = $"Senet - Toplam: {combinedData.Sum(d => d.SenetTutar):N2}";
                        // Cast is only a type conversion here, so the list passed on holds the
                        // same per-day objects.
                        UpdateRaporListesi(combinedData.Cast<TashilatMasrafRaporVerisi>().ToList());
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
    /// Rebuilds CombinedData from the per-day totals and binds it to the list. It also fills the
    /// fixed EvrakTipi and NormalIade text that the PDF rows print.
    /// </summary>
    private void UpdateRaporListesi(List<TashilatMasrafRaporVerisi> combinedData)
    {
        // Önceki raporları temizleyin
        CombinedData.Clear();

        // Satış ve Tahsilat verilerini aynı CombinedData listesine ekleyin
        foreach (var data in combinedData)
        {
            // Each copy clamps negative amounts to 0 and keeps the day's description.
            CombinedData.Add(new TashilatMasrafRaporVerisi
            {
                Tarih = data.Tarih != default(DateTime) ? data.Tarih : DateTime.MinValue,
                TahsilatTutar = data.TahsilatTutar > 0 ? data.TahsilatTutar : 0,
                NakitTutar = data.NakitTutar > 0 ? data.NakitTutar : 0,
                KrediKartiTutar = data.KrediKartiTutar > 0 ? data.KrediKartiTutar : 0,
                CekTutar = data.CekTutar > 0 ? data.CekTutar : 0,
                SenetTutar = data.SenetTutar > 0 ? data.SenetTutar : 0,
                EvrakTipi = "TAHSILAT",
                NormalIade = "NORMAL",
                Aciklama = data.Aciklama
            });
        }

        // Listede herhangi bir kayıt varsa ItemsSource'u güncelleyin
        if (CombinedData.Any())
        {
            // The same list instance is reassigned each time, so the source is cleared first to
            // make the list view rebind and show the new rows.
            RaporListesi.ItemsSource = null; // Listeyi boş bir duruma getirin
            RaporListesi.ItemsSource = CombinedData; // Yeni verileri ekleyin
        }
        else
        {
            DisplayAlert("Bilgi", "Veri yok veya gösterilecek veri bulunamadı.", "Tamam");
        }
    }

    /// <summary>
    /// Exports whatever the last successful load left in combinedEntries and CombinedData.
    /// </summary>
    private async void OnPDFPaylasButtonClicked(object sender, EventArgs e)
    {
        await CreatePdfFromChart();
    }

    /// <summary>
    /// Draws the bars on the first landscape page, then writes one text line per report row below
    /// them, adding pages as needed. It saves the file to app data and opens the platform share
    /// sheet.
    /// </summary>
    private async Task CreatePdfFromChart()
    {
        try
        {
            PdfDocument document = new PdfDocument();
            PdfPage page = document.AddPage();
            page.Orientation = PdfSharpCore.PageOrientation.Landscape;
            XGraphics gfx = XGraphics.FromPdfPage(page);

            XFont fontTitle = new XFont("OpenSans", 8, XFontStyle.Regular);
            XFont fontData = new XFont("OpenSans", 8, XFontStyle.Bold);

            double pageWidth = page.Width;
            double pageHeight = page.Height;

            float x = 30;
            float headerY = 50;
            float barWidth = 15;
            float barPadding = 5;
            // The bar baseline lies 180 pt above the page bottom, which leaves room below it for
            // date labels and the first table rows.
            float startY = (float)(pageHeight - 180);

            // Çubuk grafikleri çiz
            float totalWidth = x + combinedEntries.Count * (barWidth + barPadding);
            // On an empty bar list the nullable Max gives null, so maxValue becomes 0. heightScale
            // is then 0 and no bars are drawn.
            float maxValue = combinedEntries.Max(en => en.Value) ?? 0;
            // For example, with a baseline of 415 and headerY of 50 there are 365 pt available; if
            // the largest value is 1000, the scale is 0.365, and a value of 500 draws a 182.5 pt
            // bar.
            float heightScale = maxValue > 0 ? (startY - headerY) / maxValue : 0;
            // The saved state lets Restore remove the horizontal scale before the table text is
            // drawn.
            XGraphicsState barState = gfx.Save();

            // Genişliği ayarlayın
            if (totalWidth > pageWidth)
            {
                // The transform is applied before the bars are drawn and undone after them, so
                // only the chart is scaled to the page width.
                float scaleX = (float)(pageWidth - 50) / totalWidth; // Kenar boşluklarını düşün
                // For example, 50 bars give a width of 30 + 50 × 20 = 1030; on an 842 pt wide page
                // the factor is 792 / 1030 ≈ 0.77. Only x is scaled, so labels are narrowed along
                // with the bars.
                gfx.ScaleTransform(scaleX, 1);
            }

            foreach (var entry in combinedEntries)
            {
                // Heights are scaled so the largest value reaches headerY, with bars rising from
                // startY, 180 pt above the page bottom.
                float barHeight = (float)(entry.Value * heightScale).Value;

                // Only the red, green and blue channels are passed, so the PDF bars are drawn
                // fully opaque.
                XBrush brush = new XSolidBrush(XColor.FromArgb(entry.Color.Red, entry.Color.Green, entry.Color.Blue));
                gfx.DrawRectangle(brush, x, startY - barHeight, barWidth, barHeight);
                // The date is placed 10 pt below the baseline, and the value label 10 pt above the
                // top of the bar.
                gfx.DrawString(entry.Label, fontTitle, XBrushes.Black, new XPoint(x, startY + 10));
                gfx.DrawString(entry.ValueLabel, fontData, XBrushes.Black, new XPoint(x, startY - barHeight - 10));

                x += barWidth + barPadding;
                totalWidth = x;
            }
            gfx.Restore(barState);

            // The table starts 40 pt below the bar baseline on the first page.
            headerY = startY + 40;

            foreach (var item in CombinedData)
            {
                // When the next line would come within 20 pt of the page bottom, a new landscape
                // page starts and drawing resumes at 50 pt from the top; each row takes 15 pt.
                if (headerY + 20 > pageHeight)
                {
                    page = document.AddPage();
                    page.Orientation = PdfSharpCore.PageOrientation.Landscape;
                    gfx = XGraphics.FromPdfPage(page);
                    headerY = 50;
                }

                gfx.DrawString($"{item.Tarih:dd.MM.yyyy} - {item.EvrakTipi} - {item.NormalIade} - {item.Toplam:N2}", fontTitle, XBrushes.Black, new XPoint(30, headerY));
                headerY += 15;
            }

            // A fixed file name in app data, so each export overwrites the previous file.
            var fileName = Path.Combine(FileSystem.AppDataDirectory, "SatisTahsilatRaporu.pdf");
            document.Save(fileName);

            var shareRequest = new ShareFileRequest
            {
                Title = "Satış Tahsilat Iade Raporu",
                File = new ShareFile(fileName)
            };
            // The call returns after the share request has been handed to the platform share UI.
            await Share.RequestAsync(shareRequest);
        }
        catch (Exception ex)
        {
            // Any error from drawing, saving or sharing is reported in an alert instead of being
            // thrown from the click handler.
            DisplayAlert("Hata", $"PDF oluşturulurken bir hata oluştu: {ex.Message}", "Tamam");
        }
    }
}
