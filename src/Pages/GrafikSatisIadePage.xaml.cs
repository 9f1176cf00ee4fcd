/*
 * Fetches sales-return invoice report rows from a configured web API for a chosen date range and
 * shows them as a bar chart, a total and a list, and can export the last result as a shareable
 * PDF. A click on the show button reads the dates, loads the API address from the local Settings
 * table, sends a GET request and groups the returned rows by their Tarih value. The two list
 * fields hold the last result: combinedEntries feeds both the on-screen chart and the PDF bars,
 * and CombinedData feeds the list view and the PDF table. The PDF export only reflects data loaded
 * by an earlier successful show; before that, both lists are empty and the PDF has no bars or
 * rows.
 */
using Microcharts;
using SkiaSharp;
using System;
using System.Net.Http;
using System.Text.Json;
using MideTra.Models;

namespace MideTra.Pages
{
    public partial class GrafikSatisIadePage : TabbedPage
    {
        #region Private Members

        /// <summary>
        /// The license number is sent twice on each request, as the LisansNumarasi header and as a
        /// query parameter; the GPS code is sent only as a header.
        /// </summary>
        private string _lisansNumarasi;
        private string _gpsTakipKodu;
        private string _kullaniciAdi;
        private string _sirketAdi;
        /// <summary>
        /// Chart entries from the last show, holding only days whose summed amount is positive; the
        /// PDF export reads these again, so they must stay in step with the chart.
        /// </summary>
        List<ChartEntry> combinedEntries = new List<ChartEntry>();
        /// <summary>
        /// Bound as the list view's ItemsSource and also read by the PDF table; it is a plain List,
        /// so changes made to it do not by themselves notify the view.
        /// </summary>
        List<EvrakRaporVerisi> CombinedData = new List<EvrakRaporVerisi>();

        #endregion

        #region Constructor

        public GrafikSatisIadePage(string lisansNumarasi, string gpsTakipKodu, string kullaniciAdi, string sirketAdi)
        {
            InitializeComponent();
            _lisansNumarasi = lisansNumarasi;
            _gpsTakipKodu = gpsTakipKodu;
            _kullaniciAdi = kullaniciAdi;
            _sirketAdi = sirketAdi;
        }

        #endregion

        #region Event Handlers

        private async void OnGosterButtonClicked(object sender, EventArgs e)
        {
            // Switches to the tab titled "Rapor" before loading; if no child has that title,
            // FirstOrDefault yields null.
            CurrentPage = Children.FirstOrDefault(page => page.Title == "Rapor");

            DateTime baslangicTarihi = BaslangicTarihiPicker.Date.Value;
            // The end date is widened to the whole day, as 23:59:00 in the query and as before the
            // next midnight in the local filter below.
            DateTime bitisTarihi = BitisTarihiPicker.Date.Value;

            try
            {
                var settings = await App.Database.Table<Settings>().FirstOrDefaultAsync();
                if (settings == null || string.IsNullOrEmpty(settings.ApiUrl))
                {
                    await DisplayAlert("Hata", "API URL bilgisi alınamadı. Lütfen ayarları kontrol ediniz.", "Tamam");
                    return;
                }

                HttpClientHandler handler = new HttpClientHandler();

                using HttpClient client = new HttpClient(handler);
                // A fresh client is built per click so the base address always follows the current
                // Settings row.
                client.Timeout = TimeSpan.FromSeconds(30);
                client.BaseAddress = new Uri(settings.ApiUrl);
                client.DefaultRequestHeaders.Add("LisansNumarasi", _lisansNumarasi);
                client.DefaultRequestHeaders.Add("GpsTakipKodu", _gpsTakipKodu);

                // **API isteği URL'yi oluştururken boşluk kaynaklı hata olmasın diye encode et**
                string url = $"api/Rapor/GetSatisIadeFaturaRaporu?baslangicTarihi={Uri.EscapeDataString(baslangicTarihi.ToString("yyyy-MM-dd 00:00:00"))}&bitisTarihi={Uri.EscapeDataString(bitisTarihi.ToString("yyyy-MM-dd 23:59:00"))}&kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}";
                var response = await client.GetAsync(url);

                if (response.IsSuccessStatusCode)
                {
                    var jsonResponse = await response.Content.ReadAsStringAsync();
                    var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
                    // Case-insensitive matching lets JSON property names differ in case from the
                    // model's properties.
                    var apiModelList = JsonSerializer.Deserialize<List<EvrakDetayRaporModel>>(jsonResponse, options);

                    if (apiModelList != null && apiModelList.Count > 0)
                    {
                        // **API'den gelen veriyi grupla**
                        var combinedData = apiModelList
                            .Where(d => d.Tarih >= baslangicTarihi && d.Tarih < bitisTarihi.AddDays(1))
                            .GroupBy(d => d.Tarih.Value)
                            .Select(g => new EvrakRaporVerisi
                            {
                                Tarih = g.Key,
                                EvrakTipi = "FATURA",
                                NormalIade = "IADE",
                                AraToplam = g.Where(d => d.EvrakTipi == "FATURA" && d.NormalIade == "IADE").Sum(d => d.AraToplam)
                            }).ToList();

                        // **Grafiği Güncelle**
                        combinedEntries.Clear();
                        // Only the FATURA/IADE rows count toward a group's sum, so a date with
                        // none of them gets AraToplam 0 and is left off the chart, yet still
                        // reaches the list. For example, two rows on one date with FATURA/IADE
                        // amounts 100 and 50 become one bar of 150, labelled with that date in
                        // dd.MM.yyyy form.
                        foreach (var item in combinedData)
                        {
                            if (item.AraToplam > 0) // Sadece pozitif değerleri ekleyelim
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

                        // A new BarChart is assigned on each show rather than mutating the old
                        // one, so the view redraws with the refilled entry list.
                        SatisTahsilatChart.Chart = new BarChart
                        {
                            Entries = combinedEntries,
                            LabelTextSize = 30,
                            BackgroundColor = SKColor.Parse("#FFFFFF")
                        };

                        // The total sums the Toplam property, not the AraToplam values drawn in
                        // the chart.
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
            catch (Exception ex)
            {
                await DisplayAlert("Hata", "Bir hata oluştu: " + ex.Message, "Tamam");
            }
        }

        /// <summary>
        /// Copies the grouped rows into the shared CombinedData field on the main thread, so the
        /// list view is only touched from the UI thread.
        /// </summary>
        private void UpdateRaporListesi(List<EvrakRaporVerisi> combinedData)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                CombinedData.Clear();

                // **Veriyi direk olarak CombinedData'ye ekliyoruz.**
                foreach (var item in combinedData)
                {
                    CombinedData.Add(new EvrakRaporVerisi
                    {
                        Tarih = item.Tarih != default(DateTime) ? item.Tarih : DateTime.MinValue,
                        AraToplam = item.AraToplam,
                        EvrakTipi = item.EvrakTipi,
                        NormalIade = item.NormalIade
                    });
                }

                // **Listeyi UI thread içinde yeniden oluştur**
                if (CombinedData.Any())
                {
                    // Since CombinedData is the same list instance every time, clearing
                    // ItemsSource first makes the view rebind and pick up the new contents.
                    RaporListesi.ItemsSource = null; // **Önce NULL'a çekiyoruz**
                    RaporListesi.ItemsSource = CombinedData; // **Sonra tekrar set ediyoruz**
                }
                else
                {
                    // Reached when the grouped result is empty.
                    DisplayAlert("Bilgi", "Veri yok veya gösterilecek veri bulunamadı.", "Tamam");
                }
            });
        }

        private async void OnPDFPaylasButtonClicked(object sender, EventArgs e)
        {
            // Any failure while building or sharing the PDF is caught and shown inside
            // CreatePdfFromChart.
            await CreatePdfFromChart();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Draws the bars from combinedEntries on a landscape page, then writes one text line per
        /// CombinedData row beneath them, adding pages as needed, saves the document and opens the
        /// share sheet.
        /// </summary>
        private async Task CreatePdfFromChart()
        {
            try
            {
                var document = new PdfSharpCore.Pdf.PdfDocument();
                var page = document.AddPage();
                page.Orientation = PdfSharpCore.PageOrientation.Landscape; // **Yatay sayfa formatı**
                var gfx = PdfSharpCore.Drawing.XGraphics.FromPdfPage(page);

                var font = new PdfSharpCore.Drawing.XFont("OpenSans", 8);
                var boldFont = new PdfSharpCore.Drawing.XFont("OpenSans", 8, PdfSharpCore.Drawing.XFontStyle.Bold);

                double maxWidth = page.Width;
                double maxHeight = page.Height;
                float startX = 30;
                float startY = 50;
                float rectWidth = 15; // Çubukların genişliği
                float barSpacing = 5; // Çubuklar arası boşluk
                // The baseline sits 180 points above the page bottom, leaving room for date labels
                // and the start of the table.
                float axisY = (float)maxHeight - 180; // Grafiğin taban çizgisi

                // **Grafiği çiz**
                float maxX = startX + combinedEntries.Count * (rectWidth + barSpacing);
                // Bars are later scaled against this maximum; with no entries it stays 0 and every
                // bar height becomes 0.
                float maxValue = combinedEntries.Count > 0 ? combinedEntries.Max(en => en.Value ?? 0f) : 0f;

                // **Eğer grafik genişliği maxWidth'i aşarsa otomatik ölçeklendir**
                var chartState = gfx.Save();
                if (maxX > maxWidth)
                {
                    // Squeezes only the horizontal axis, labels included, so all bars fit. For
                    // example, 40 entries give maxX = 30 + 40 × 20 = 830 points; on a page
                    // narrower than that, each x coordinate is multiplied by (page width − 50) /
                    // 830.
                    float scaleFactor = (float)(maxWidth - 50) / maxX;
                    gfx.ScaleTransform(scaleFactor, 1);
                }

                foreach (var entry in combinedEntries)
                {
                    // Bar height is scaled so the largest value reaches startY points below the
                    // top of the page.
                    float height = maxValue > 0 ? entry.Value.Value / maxValue * (axisY - startY) : 0f;
                    // Each bar uses the chart entry's own color, so PDF bars match the on-screen
                    // ones.
                    var brush = new PdfSharpCore.Drawing.XSolidBrush(PdfSharpCore.Drawing.XColor.FromArgb(entry.Color.Red, entry.Color.Green, entry.Color.Blue));

                    // **Çubuğu bar yüksekliğine göre büyüt**
                    gfx.DrawRectangle(brush, startX, axisY - height, rectWidth, height);

                    // **Çubuğun altına tarihi, üstüne toplamı yaz**
                    gfx.DrawString(entry.Label, font, PdfSharpCore.Drawing.XBrushes.Black, new PdfSharpCore.Drawing.XPoint(startX, axisY + 10));
                    // The value label sits 10 points above the bar top, so at the largest value it
                    // lands 40 points from the page top.
                    gfx.DrawString(entry.ValueLabel, boldFont, PdfSharpCore.Drawing.XBrushes.Black, new PdfSharpCore.Drawing.XPoint(startX, axisY - height - 10));

                    startX += rectWidth + barSpacing;
                    maxX = startX; // **Grafik genişlemesini dinamik olarak hesapla**
                }
                // Restoring the saved state removes the horizontal scaling so the table text below
                // is drawn at normal width.
                gfx.Restore(chartState);

                // **Alt Tablo**
                startY = axisY + 40; // Tablonun başlangıç konumu
                foreach (var item in CombinedData)
                {
                    // The table starts 140 points above the bottom and moves 15 points per row, so
                    // the first page fits 9 rows (from height − 140 through height − 20) before a
                    // new landscape page starts at 50.
                    if (startY + 20 > maxHeight)
                    {
                        page = document.AddPage();
                        page.Orientation = PdfSharpCore.PageOrientation.Landscape;
                        gfx = PdfSharpCore.Drawing.XGraphics.FromPdfPage(page);
                        startY = 50;
                    }

                    // Each row prints date, type, return flag and the Toplam property, separated
                    // by dashes.
                    gfx.DrawString($"{item.Tarih:dd.MM.yyyy} - {item.EvrakTipi} - {item.NormalIade} - {item.Toplam:N2}", font, PdfSharpCore.Drawing.XBrushes.Black, new PdfSharpCore.Drawing.XPoint(30, startY));
                    startY += 15;
                }

                // **Kaydet ve Paylaş**
                string tempPath = Path.Combine(FileSystem.AppDataDirectory, "SatisIadeRaporu.pdf");
                // A fixed file name in app data is overwritten on every export.
                document.Save(tempPath);

                await Share.RequestAsync(new ShareFileRequest
                {
                    Title = "Satış Iade Raporu",
                    File = new ShareFile(tempPath)
                });
            }
            catch (Exception ex)
            {
                // Not awaited, so the method finishes before the alert is dismissed.
                DisplayAlert("Hata", "PDF oluşturulurken bir hata oluştu: " + ex.Message, "Tamam");
            }
        }

        #endregion
    }
}
