/*
 * Shows purchase-return invoice totals for a chosen date range as a bar chart, a total label and a
 * list, and can export them to a shared PDF. The Göster handler fetches report rows from the API
 * whose base address comes from the local Settings table, groups them by timestamp and fills
 * combinedEntries for the chart. UpdateRaporListesi then copies the grouped rows into CombinedData
 * for the list. CreatePdfFromChart reads both fields, so the PDF shows the last successful Göster
 * run and has no bars or rows before one.
 */
using Microcharts;
using Microcharts.Maui;
using MideTra.Models;
using MideTra.Services;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Graphics.Platform;
using Microsoft.Maui.Storage;
using XFont = PdfSharpCore.Drawing.XFont;
using System.Text.Json;



namespace MideTra.Pages;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class GrafikAlisIadePage : TabbedPage
{
    /// <summary>
    /// These four values are sent as request headers and query parameters; the query uses an empty
    /// string in place of a null.
    /// </summary>
    private string _lisansNumarasi;
    private string _gpsTakipKodu;
    private string _kullaniciAdi;
    private string _sirketAdi;
    /// <summary>
    /// Chart entries from the last run. The PDF export redraws its bars from this list, so it must
    /// stay in step with the on-screen chart.
    /// </summary>
    private List<ChartEntry> combinedEntries = new List<ChartEntry>();
    /// <summary>
    /// Rows bound to RaporListesi and written as the PDF table. They are replaced on the main
    /// thread by UpdateRaporListesi.
    /// </summary>
    List<EvrakRaporVerisi> CombinedData = new List<EvrakRaporVerisi>();

    public GrafikAlisIadePage(string lisansNumarasi, string gpsTakipKodu, string kullaniciAdi, string sirketAdi)
    {
        InitializeComponent();
        _lisansNumarasi = lisansNumarasi;
        _gpsTakipKodu = gpsTakipKodu;
        _kullaniciAdi = kullaniciAdi;
        _sirketAdi = sirketAdi;

    }

    private async void OnGosterButtonClicked(object sender, EventArgs e)
    {
        // Switches to the tab titled "Rapor" before loading, so the results are in view when they
        // arrive.
        CurrentPage = Children.FirstOrDefault(page => page.Title == "Rapor");
        DateTime baslangicTarihi = BaslangicTarihiPicker.Date.Value;
        DateTime bitisTarihi = BitisTarihiPicker.Date.Value;
        try
        {
            // Only the first Settings row is read, and only its ApiUrl is used.
            var settings = await App.Database.Table<Settings>().FirstOrDefaultAsync();
            if (settings == null || string.IsNullOrEmpty(settings.ApiUrl))
            {
                await DisplayAlert("Hata", "API URL bilgisi alınamadı. Lütfen ayarları kontrol ediniz.", "Tamam");
                return;
            }
            var handler = new HttpClientHandler();
            // A new client is built for each click and disposed when the request is done.
            using (var client = new HttpClient(handler))
            {
                // A request that runs past 30 seconds throws, and the catch below reports it.
                client.Timeout = TimeSpan.FromSeconds(30);
                client.BaseAddress = new Uri(settings.ApiUrl);
                client.DefaultRequestHeaders.Add("LisansNumarasi", _lisansNumarasi);
                client.DefaultRequestHeaders.Add("GpsTakipKodu", _gpsTakipKodu);
                // The end date is sent as 23:59:00, so the request covers the whole chosen day up
                // to that minute. The local filter keeps every row before the day after the end
                // date.
                string endpoint = $"api/Rapor/GetAlisIadeFaturaRaporu?baslangicTarihi={Uri.EscapeDataString(baslangicTarihi.ToString("yyyy-MM-dd 00:00:00"))}&bitisTarihi={Uri.EscapeDataString(bitisTarihi.ToString("yyyy-MM-dd 23:59:00"))}&kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}";
                var response = await client.GetAsync(endpoint);

                if (response.IsSuccessStatusCode)
                {
                    var jsonResponse = await response.Content.ReadAsStringAsync();
                    var jsonOptions = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
                    // Case-insensitive matching lets JSON property names differ in case from the
                    // model's properties. A null or empty result leads to the "no report" alert.
                    var raporData = System.Text.Json.JsonSerializer.Deserialize<List<EvrakDetayRaporModel>>(jsonResponse, jsonOptions);
                    if (raporData != null && raporData.Count > 0)
                    {

                        // Tarih is nullable. A null date makes both comparisons false, so those
                        // rows are dropped before GroupBy reads Tarih.Value. Grouping uses the
                        // full timestamp, so two rows on the same day at 10:00 and 14:00 form two
                        // entries. Each group sums only its FATURA/IADE rows, and a group with
                        // none gets an AraToplam of 0.
                        var combinedData = raporData
     .                       Where(d => d.Tarih >= baslangicTarihi && d.Tarih < bitisTarihi.AddDays(1))
                            .GroupBy(d => d.Tarih.Value)
                            .Select(g => new EvrakRaporVerisi
                            {
                                Tarih = g.Key,
                                EvrakTipi = "FATURA",
                                NormalIade = "IADE",
                                AraToplam = g.Where(d => d.EvrakTipi == "FATURA" && d.NormalIade == "IADE").Sum(d => d.AraToplam)
                            }).ToList();


                        combinedEntries.Clear();
                        foreach (var data in combinedData)
                        {
                            // Zero-sum groups are left out of the chart but are still passed to
                            // the list and the label.
                            if (data.AraToplam > 0)
                            {
                                combinedEntries.Add(new ChartEntry((float)data.AraToplam)
                                {
                                    Label = data.Tarih.ToString("dd.MM.yyyy"),
                                    ValueLabel = data.AraToplam.ToString("N2"),
                                    ValueLabelColor = SKColor.Parse("#000000"),
                                    Color = SKColor.Parse("#00BFFF")
                                });
                            }
                        }
                        SatisTahsilatChart.Chart = new BarChart
                        {
                            Entries = combinedEntries,
                            LabelTextSize = 30,
                            BackgroundColor = SKColor.Parse("#FFFFFF"),
                        };

                        // The label sums AraToplam, the same value the chart uses.
                        ToplamLabel.Text = $"Toplam: {combinedData.Sum(d => d.AraToplam):N2}";
                        // The Cast leaves the list's element type unchanged; it only produces a
                        // fresh list.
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

    private void UpdateRaporListesi(List<EvrakRaporVerisi> combinedData)
    {
        // The list update is posted to the main thread, because it touches a bound control and
        // CombinedData.
        Device.BeginInvokeOnMainThread(() =>
        {

            CombinedData.Clear();

            foreach (var data in combinedData)
            {
                CombinedData.Add(new EvrakRaporVerisi
                {
                    Tarih = data.Tarih != default ? data.Tarih : DateTime.MinValue,
                    AraToplam = data.AraToplam,
                    EvrakTipi = data.EvrakTipi,
                    NormalIade = data.NormalIade,
                });
            }

            if (CombinedData.Any())
            {
                // ItemsSource is cleared first because the same CombinedData instance is
                // reassigned; without this step the view might not reload.
                RaporListesi.ItemsSource = null;
                RaporListesi.ItemsSource = CombinedData;
            }
            else
            {
                // The alert is not awaited inside the posted action.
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
            // The PDF is drawn from combinedEntries and CombinedData, not from the on-screen chart
            // control. If Göster has not run, the page holds no bars and no rows.
            var document = new PdfDocument();
            var page = document.AddPage();
            page.Orientation = PdfSharpCore.PageOrientation.Landscape;
            var gfx = XGraphics.FromPdfPage(page);

            var font = new XFont("OpenSans", 8);
            var labelFont = new XFont("OpenSans", 8, XFontStyle.Bold);

            double pageWidth = page.Width;
            double pageHeight = page.Height;
            float x = 30;
            float y = 50;
            float barWidth = 15;
            float barSpacing = 5;
            // The bar baseline sits 180 points above the bottom edge. On a page 600 points high,
            // it is at y = 420.
            float maxBarHeightf = (float)(pageHeight - 180);
            float totalWidth = x + combinedEntries.Count * (barWidth + barSpacing);
            // When there are no entries, maxValue is 0, but the bar loop then never runs, so no
            // division happens.
            float maxValue = combinedEntries.Count > 0 ? (float)combinedEntries.Max(en => en.Value) : 0;
            // The saved state lets the horizontal scale below be undone before the table is drawn.
            var chartState = gfx.Save();
            if (totalWidth > pageWidth)
            {
                // The scale is set before the bars are drawn and undone after them, so only the
                // chart is squeezed. Example: totalWidth 1000 on an 842-point page gives a
                // scale of (842-50)/1000 = 0.792.
                float scale = (float)(pageWidth - 50) / totalWidth;
                // Only x is scaled, so bars, date labels and value labels are narrowed together
                // while their heights stay the same.
                gfx.ScaleTransform(scale, 1);
            }
            foreach (var entry in combinedEntries)
            {
                // Bar height is scaled so the largest total reaches y points below the top of
                // the page.
                float height = (float)(entry.Value / maxValue * (maxBarHeightf - y));
                var xColor = new XSolidBrush(XColor.FromArgb(entry.Color.Red, entry.Color.Green, entry.Color.Blue));

                // Bars grow upward from the baseline. Date labels sit 10 points below the
                // baseline, and value labels sit 10 points above each bar's top.
                gfx.DrawRectangle(xColor, x, maxBarHeightf - height, barWidth, height);
                gfx.DrawString(entry.Label, font, XBrushes.Black, new XPoint(x, maxBarHeightf + 10));
                gfx.DrawString(entry.ValueLabel, labelFont, XBrushes.Black, new XPoint(x, maxBarHeightf - height - 10));

                x += barWidth + barSpacing;
                totalWidth = x;
            }
            gfx.Restore(chartState);

            // The table starts 40 points below the bar baseline, with each row 15 points below the
            // last.
            y = maxBarHeightf + 40;
            foreach (var row in CombinedData)
            {
                // A new landscape page starts when a row would come within 20 points of the
                // bottom, and writing resumes 50 points from the top.
                if (y + 20 > pageHeight)
                {
                    page = document.AddPage();
                    page.Orientation = PdfSharpCore.PageOrientation.Landscape;
                    gfx = XGraphics.FromPdfPage(page);
                    y = 50;
                }
                gfx.DrawString($"{row.Tarih:dd.MM.yyyy} - {row.EvrakTipi} - {row.NormalIade} - {row.AraToplam:N2}", font, XBrushes.Black, new XPoint(30, y));
                y += 15;
            }

            // The file name is fixed, so each export overwrites the previous file in app data.
            string filePath = Path.Combine(FileSystem.AppDataDirectory, "AlisAIdeRaporu.pdf");
            document.Save(filePath);

            // Opens the platform share sheet with the saved PDF. Any failure while building,
            // saving or sharing is reported by the catch.
            await Share.RequestAsync(new ShareFileRequest
            {
                Title = "Satış Alış Iade Raporu",
                File = new ShareFile(filePath)
            });
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", $"PDF oluşturulurken bir hata oluştu: {ex.Message}", "Tamam");
        }


    }
}
