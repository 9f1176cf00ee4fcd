/*
 * Loads invoice totals for a picked date range from a remote API, shows them on this tabbed page
 * as a bar chart and a list, and exports both to a shareable PDF. The show-button handler reads
 * the API address from the local settings table and sends the license and tracking codes as
 * headers. It groups the returned rows by timestamp and fills two shared fields: combinedEntries
 * for the chart and, through UpdateRaporListesi on the main thread, CombinedData for the list. The
 * PDF handler reads those same two fields, so it exports whatever the most recent query with rows
 * left there, or nothing before any query.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microcharts;
using MideTra.Models;
using SkiaSharp;
using PdfSharpCore.Pdf;
using PdfSharpCore.Drawing;
using Microsoft.Maui.Storage;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Controls.Xaml;
using System.Data;
using ZXing;

namespace MideTra.Pages;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class GrafikSatisPage : TabbedPage
{
    /// <summary>
    /// Values passed in by the caller. The license and tracking codes go out as request headers;
    /// the user, license and company name go out as query parameters.
    /// </summary>
    private string _lisansNumarasi;
    private string _gpsTakipKodu;
    private string _kullaniciAdi;
    private string _sirketAdi;
    /// <summary>
    /// Chart bars from the last query, one per timestamp group with a positive subtotal.
    /// CreatePdfFromChart redraws the PDF bars from this list.
    /// </summary>
    private List<ChartEntry> combinedEntries = new List<ChartEntry>();
    /// <summary>
    /// Rows bound to RaporListesi and written as text lines in the PDF. UpdateRaporListesi refills
    /// it on each query that returns rows.
    /// </summary>
    private List<EvrakRaporVerisi> CombinedData = new List<EvrakRaporVerisi>();

    /// <summary>
    /// InitializeComponent runs first so the named pickers, chart, label and list exist before any
    /// handler touches them; the four arguments are only stored.
    /// </summary>
    public GrafikSatisPage(string lisansNumarasi, string gpsTakipKodu, string kullaniciAdi, string sirketAdi)
    {
        InitializeComponent();
        _lisansNumarasi = lisansNumarasi;
        _gpsTakipKodu = gpsTakipKodu;
        _kullaniciAdi = kullaniciAdi;
        _sirketAdi = sirketAdi;
    }

    /// <summary>
    /// Fetches, filters and groups the report, then updates the chart, total label and list. Any
    /// exception, including the 30 second timeout, ends in an error alert instead of leaving this
    /// async void handler.
    /// </summary>
    private async void OnGosterButtonClicked(object sender, EventArgs e)
    {
        // Rapor sayfasına geçiş
        CurrentPage = Children.FirstOrDefault(page => page.Title == "Rapor");

        // The query string below formats these as day start of the start date and 23:59 of the end
        // date, whatever time part the pickers hold.
        DateTime baslangicTarihi = BaslangicTarihiPicker.Date.Value;
        DateTime bitisTarihi = BitisTarihiPicker.Date.Value;

        try
        {
            // Veritabanından API URL'sini talep et
            var settings = await App.Database.Table<Settings>().FirstOrDefaultAsync();
            // Only the first settings row is used. A missing row or an empty ApiUrl stops here,
            // before any request is made.
            if (settings == null || string.IsNullOrEmpty(settings.ApiUrl))
            {
                await DisplayAlert("Hata", "API URL bilgisi alınamadı. Lütfen ayarları kontrol ediniz.", "Tamam");
                return;
            }

            // HttpClient ile istek gönder
            var handler = new HttpClientHandler();

            // The client, and the handler it owns, is disposed at the end of this block on every
            // click.
            using (var client = new HttpClient(handler))
            {
                client.Timeout = TimeSpan.FromSeconds(30); // Timeout ayarı
                client.BaseAddress = new Uri(settings.ApiUrl);

                client.DefaultRequestHeaders.Add("LisansNumarasi", _lisansNumarasi);
                client.DefaultRequestHeaders.Add("GpsTakipKodu", _gpsTakipKodu);

                // The three text values fall back to empty strings when null, so EscapeDataString
                // is never given null.
                string apiUrl = $"api/Rapor/GetFaturaRaporu?" +
                    $"baslangicTarihi={Uri.EscapeDataString(baslangicTarihi.ToString("yyyy-MM-dd 00:00:00"))}" +
                    $"&bitisTarihi={Uri.EscapeDataString(bitisTarihi.ToString("yyyy-MM-dd 23:59:00"))}" +
                    $"&kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}" +
                    $"&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}" +
                    $"&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}";

                var response = await client.GetAsync(apiUrl);

                if (response.IsSuccessStatusCode)
                {
                    string json = await response.Content.ReadAsStringAsync();
                    var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
                    // Property names match case-insensitively. A JSON null body yields null, which
                    // the check below treats like an empty list.
                    var detayRaporlar = JsonSerializer.Deserialize<List<EvrakDetayRaporModel>>(json, options);

                    // Rows are filtered again locally. A null Tarih fails both comparisons and is
                    // dropped, which keeps the later Tarih.Value from failing, and the upper bound
                    // is midnight after the end day. Grouping uses the full timestamp, not the
                    // day, so two rows on one day at different times become two entries. Each
                    // subtotal counts only FATURA/NORMAL rows, so a group holding only other rows
                    // still appears with AraToplam 0.
                    if (detayRaporlar != null && detayRaporlar.Count > 0)
                    {
                        // Seçilen tarih aralığındaki verileri filtrele ve grupla
                        var filteredRaporlar = detayRaporlar
                            .Where(d => d.Tarih >= baslangicTarihi && d.Tarih < bitisTarihi.AddDays(1))
                            .GroupBy(d => d.Tarih.Value)
                            .Select(g => new EvrakRaporVerisi
                            {
                                Tarih = g.Key,
                                EvrakTipi = "FATURA",
                                NormalIade = "NORMAL",
                                AraToplam = g.Where(d => d.EvrakTipi == "FATURA" && d.NormalIade == "NORMAL")
                                             .Sum(d => d.AraToplam)
                            })
                            .ToList();

                        // Grafik verilerini hazırlama
                        combinedEntries.Clear();

                        foreach (var rapor in filteredRaporlar)
                        {
                            // Zero or negative subtotals stay in the list but get no bar, so the
                            // chart can have fewer entries than the list.
                            if (rapor.AraToplam > 0)
                            {
                                // The PDF reuses these Label and ValueLabel strings and the RGB
                                // channels of Color.
                                var entry = new ChartEntry((float)rapor.AraToplam)
                                {
                                    Label = rapor.Tarih.ToString("dd.MM.yyyy"),
                                    ValueLabel = rapor.AraToplam.ToString("N2"),
                                    ValueLabelColor = SKColor.Parse("#000000"), // Değeri siyah renkte ayarlama
                                    Color = SKColor.Parse("#00BFFF")
                                };
                                combinedEntries.Add(entry);
                            }
                        }

                        // Grafiği güncelleme
                        SatisTahsilatChart.Chart = new BarChart
                        {
                            Entries = combinedEntries,
                            LabelTextSize = 30, // Label boyutu
                            BackgroundColor = SKColor.Parse("#FFFFFF"),
                        };

                        // Toplamı hesapla ve etiketi güncelle
                        ToplamLabel.Text = $"Toplam: {filteredRaporlar.Sum(d => d.Toplam):N2}";

                        // Rapor listesini güncelle
                        UpdateRaporListesi(filteredRaporlar.Cast<EvrakRaporVerisi>().ToList());
                    }
                    else
                    {
                        // Reached only when the API returned no rows at all. When the local filter
                        // removes every row, UpdateRaporListesi gets an empty list and shows its
                        // own alert.
                        await DisplayAlert("Bilgi", "Seçilen tarih aralığında rapor bulunamadı.", "Tamam");
                    }
                }
                else
                {
                    await DisplayAlert("Hata", $"Rapor verileri alınamadı.", "Tamam");
                }
            }
        }
        catch (Exception ex)
        {
            // Network errors, timeouts, malformed JSON and an ApiUrl the Uri constructor rejects
            // all land here.
            await DisplayAlert("Hata", "Bir hata oluştu: " + ex.Message, "Tamam");
        }
    }

    /// <summary>
    /// Copies the grouped rows into the shared CombinedData on the main thread, because the work
    /// ends by touching the bound list view.
    /// </summary>
    private void UpdateRaporListesi(List<EvrakRaporVerisi> combinedData)
    {
        Device.BeginInvokeOnMainThread(() =>
        {
            CombinedData.Clear();
            foreach (var item in combinedData)
            {
                // Tarih için varsayılan değer kontrolü yaparak objeyi ekleme
                CombinedData.Add(new EvrakRaporVerisi
                {
                    Tarih = item.Tarih != default ? item.Tarih : DateTime.MinValue, // Geçerli bir tarih ataması
                    AraToplam = item.AraToplam,
                    EvrakTipi = item.EvrakTipi,
                    NormalIade = item.NormalIade
                });
            }

            if (CombinedData.Any()) // Eğer CombinedData listesi dolu ise
            {
                // Veri kaynağını sıfırlayıp yeniden ata
                RaporListesi.ItemsSource = null;  // ItemsSource'yi sıfırlıyoruz
                // CombinedData is the same List instance every time, and List<T> raises no change
                // events, so clearing ItemsSource first makes the view re-read the new contents.
                RaporListesi.ItemsSource = CombinedData;  // Yeni veri kaynağını atıyoruz
            }
            else
            {
                // The alert is not awaited inside the lambda, and ItemsSource is not reassigned in
                // this case.
                DisplayAlert("Bilgi", "Veri yok veya gösterilecek veri bulunamadı.", "Tamam");
            }
        });
    }

    // PDF Paylaş Butonu
    private async void OnPDFPaylasButtonClicked(object sender, EventArgs e)
    {
        await CreatePdfFromChart();
    }
    /// <summary>
    /// Draws one landscape page with a bar for each combinedEntries item, then writes one text line
    /// per CombinedData row, adding landscape pages when lines run out of room, and shares the
    /// file. Errors end in an alert.
    /// </summary>
    private async Task CreatePdfFromChart()
    {
        try
        {
            // PDF dokümanını oluştur
            var document = new PdfDocument();

            // İlk sayfayı yatay (landscape) moda ayarla
            var page = document.AddPage();
            page.Orientation = PdfSharpCore.PageOrientation.Landscape;

            // Sayfa çizim nesnesini al
            var gfx = XGraphics.FromPdfPage(page);

            // Yazı tipleri
            var font = new XFont("OpenSans", 8, XFontStyle.Regular);
            var boldFont = new XFont("OpenSans", 8, XFontStyle.Bold);

            // Sayfa boyutlarını al
            double pageWidth = page.Width;
            double pageHeight = page.Height;

            // Grafik parametreleri
            float barWidth = 30; // Çubuğun yatay başlangıç konumu
            float barSpacing = 15; // Çubuk genişliği
            float barInnerSpacing = 5; // İçeriden çubuk araları
            // Bars grow upward from 180 points above the page bottom; the space below holds the
            // date labels and the first text rows.
            float baseline = (float)pageHeight - 180; // Grafik çubuklarının yükseklik taban çizgisi

            // Grafikleri çiz
            float chartWidth = barWidth + combinedEntries.Count * (barSpacing + barInnerSpacing);

            // Grafik sayfa sığdırma kontrolü
            var chartState = gfx.Save();
            // chartWidth is the x reached after every bar, each advancing 20 points: 40 entries
            // give 30 + 40 × 20 = 830. Past the page width, x is multiplied by (pageWidth − 50) /
            // chartWidth, so the last bar ends about 50 points short of the right edge.
            if (chartWidth > pageWidth)
            {
                // The scale is only horizontal and only when the bars run past the page width. It
                // applies to the bars only.
                float scaleFactor = (float)(pageWidth - 50) / chartWidth;
                gfx.ScaleTransform(scaleFactor, 1);
            }

            // An empty chart gives maxValue 0, and the loop below draws nothing.
            float maxValue = combinedEntries.Count > 0 ? combinedEntries.Max(x => (float)x.Value) : 0;
            float availableHeight = baseline - 50;

            foreach (var entry in combinedEntries)
            {
                // Bar height is the subtotal in PDF points, scaled down when the tallest bar would
                // not fit between the baseline and the top margin.
                float barHeight = maxValue > availableHeight ? (float)(entry.Value * availableHeight / maxValue) : (float)(entry.Value * 1);
                // Worked height: with availableHeight 300 and a tallest value of 1200, a 600 entry
                // gets a 150 point bar; with a tallest value of 250, every bar is its raw value in
                // points. The brush takes only the RGB of the entry color, dropping alpha.
                var outerBrush = new XSolidBrush(XColor.FromArgb(entry.Color.Red, entry.Color.Green, entry.Color.Blue));

                // Çubuk çiz
                gfx.DrawRectangle(outerBrush, barWidth, baseline - barHeight, barSpacing, barHeight);

                // Tarih ve Toplam değerlerini yazdır
                gfx.DrawString(entry.Label, font, XBrushes.Black, new XPoint(barWidth, baseline + 10));
                // Dates sit 10 points below the baseline and values 10 points above each bar top,
                // both starting at the bar's left edge.
                gfx.DrawString(entry.ValueLabel, boldFont, XBrushes.Black, new XPoint(barWidth, baseline - barHeight - 10));

                // Çubuklar arası boşluk ekleme
                barWidth += barSpacing + barInnerSpacing;
                chartWidth = barWidth;
            }

            // Restoring ends the horizontal scale, so the text rows below are drawn at normal
            // width.
            gfx.Restore(chartState);

            // Grafikten sonraki boşluk
            float y = baseline + 40;

            // Tarih ve Toplam Değerleri PDF'e ekleniyor
            foreach (var data in CombinedData)
            {
                // Yeni sayfa ekleme kontrolü
                if (y + 20 > pageHeight)
                {
                    // Each new page needs its own XGraphics, so gfx is replaced and later lines
                    // draw on the new page.
                    page = document.AddPage();
                    page.Orientation = PdfSharpCore.PageOrientation.Landscape; // Yeni sayfa yatay olacak
                    gfx = XGraphics.FromPdfPage(page);
                    // Lines advance 15 points each, and a break happens once the next line would
                    // come within 20 points of the bottom.
                    y = 50; // Yeni sayfada metin başlangıcı
                }

                // Tarih ve Toplam değerini PDF'ye yaz
                gfx.DrawString($"{data.Tarih:dd.MM.yyyy} - {data.EvrakTipi} - {data.NormalIade} - {data.Toplam:N2}",
                               font, XBrushes.Black, new XPoint(30, y));
                y += 15;
            }

            // PDF'yi kaydet ve paylaş
            var filePath = Path.Combine(FileSystem.AppDataDirectory, "SatisRaporu.pdf");
            // The file name is fixed, so each export overwrites the previous PDF in the app data
            // folder before it is shared.
            document.Save(filePath);

            var request = new ShareFileRequest
            {
                Title = "Satış Raporu",
                File = new ShareFile(filePath)
            };

            // Opens the platform share sheet for the saved file.
            await Share.RequestAsync(request);
        }
        catch (Exception ex)
        {
            // The alert task is discarded rather than awaited, so the method returns without
            // waiting for the user to close it.
            _ = DisplayAlert("Hata", $"PDF oluşturulurken bir hata oluştu: {ex.Message}", "Tamam");
        }
    }
}
