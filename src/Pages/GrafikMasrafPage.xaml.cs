/*
 * Fetches expense report rows from a web API for a picked date range, totals them per day and by
 * payment type, and shows the totals as a bar chart, as total labels and as a list; the same data
 * can be exported as a PDF and shared. OnGosterButtonClicked reads the API URL from the local
 * settings table, calls the report endpoint, groups the result and fills combinedEntries and,
 * through UpdateRaporListesi, CombinedData. CreatePdfFromChart draws bars from combinedEntries and
 * text rows from CombinedData, so the PDF holds whatever the last successful fetch left in those
 * two lists, and nothing before the first fetch.
 */
using Microcharts;
using SkiaSharp;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;
using System.Text.Json;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using MideTra.Models;

namespace MideTra.Pages;

public partial class GrafikMasrafPage : TabbedPage
{
    /// <summary>
    /// Set once by the constructor; the first two go out as request headers, and the license, user
    /// and company values also go out as query parameters.
    /// </summary>
    private string _lisansNumarasi;
    private string _gpsTakipKodu;
    private string _kullaniciAdi;
    private string _sirketAdi;

    // Birleştirilmiş verileri tutacak liste.
    List<ChartEntry> combinedEntries = new List<ChartEntry>();
    /// <summary>
    /// Rows shown in RaporListesi and printed under the chart in the PDF. Like the chart entries
    /// above, it is left unchanged when a fetch fails or returns no rows.
    /// </summary>
    List<TashilatMasrafRaporVerisi> CombinedData = new List<TashilatMasrafRaporVerisi>();

    public GrafikMasrafPage(string lisansNumarasi, string gpsTakipKodu, string kullaniciAdi, string sirketAdi)
    {
        InitializeComponent();
        _lisansNumarasi = lisansNumarasi;
        _gpsTakipKodu = gpsTakipKodu;
        _kullaniciAdi = kullaniciAdi;
        _sirketAdi = sirketAdi;
    }
    private async void OnGosterButtonClicked(object sender, EventArgs e)
    {
        // Switches to the tab whose title is exactly "Rapor" before the data arrives.
        this.CurrentPage = Children.FirstOrDefault(page => page.Title == "Rapor");

        DateTime baslangicTarihi = BaslangicTarihiPicker.Date.Value;
        DateTime bitisTarihi = BitisTarihiPicker.Date.Value;
        try
        {
            // The API base address is taken from the first row of the local Settings table; with
            // no row or an empty URL the method stops after an alert.
            var ayarlar = await App.Database.Table<Settings>().FirstOrDefaultAsync();
            if (ayarlar == null || string.IsNullOrEmpty(ayarlar.ApiUrl))
            {
                await DisplayAlert("Hata", "API URL bilgisi alınamadı. Lütfen ayarları kontrol ediniz.", "Tamam");
                return;
            }

            // HttpClient örneği oluştur ve gerekli başlıkları ekle.
            var handler = new HttpClientHandler();

            // A new client is made for each click and disposed at the end of the block; its
            // 30-second timeout surfaces as an exception, which the catch below handles.
            using (HttpClient client = new HttpClient(handler))
            {
                client.Timeout = TimeSpan.FromSeconds(30);
                client.BaseAddress = new Uri(ayarlar.ApiUrl);
                client.DefaultRequestHeaders.Add("LisansNumarasi", _lisansNumarasi);
                client.DefaultRequestHeaders.Add("GpsTakipKodu", _gpsTakipKodu);

                // The start date is sent at 00:00:00 and the end date at 23:59:00, both in
                // yyyy-MM-dd HH:mm:ss form and escaped; a null user, license or company is sent as
                // an empty string.
                string requestUrl = $"api/Rapor/GetMasrafRaporu?baslangicTarihi={Uri.EscapeDataString(baslangicTarihi.ToString("yyyy-MM-dd 00:00:00"))}&bitisTarihi={Uri.EscapeDataString(bitisTarihi.ToString("yyyy-MM-dd 23:59:00"))}&kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? "")}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? "")}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? "")}";

                var response = await client.GetAsync(requestUrl);
                if (response.IsSuccessStatusCode)
                {

                    var jsonResponse = await response.Content.ReadAsStringAsync();
                    var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
                    // Property names match case-insensitively; a JSON null body gives null, which
                    // the check below handles, while malformed JSON throws into the catch.
                    List<TahsilatRaporuModel> islemler = JsonSerializer.Deserialize<List<TahsilatRaporuModel>>(jsonResponse, options);

                    // Rows are filtered again on the client, from the start date up to but not
                    // including the day after the end date, then grouped by calendar day. Per day,
                    // only rows with EvrakTipi "MASRAF" and HareketTuru "A" count, each
                    // contributing Borc if positive, else Alacak. TahsilatTutar sums all such
                    // rows; the four payment fields sum only those whose Aciklama is exactly
                    // NAKIT, KREDIKARTI, CEK or SENET. Example: rows NAKIT Borc 60 and CEK Alacak
                    // 40 with Borc 0 give TahsilatTutar 100, NakitTutar 60, CekTutar 40.
                    if (islemler != null && islemler.Count > 0)
                    {
                        // API'den gelen verileri grupla ve gerekli alanları çıkartıyoruz.
                        List<TashilatMasrafRaporVerisi> processedData = islemler
                        .Where(d => d.Tarih >= baslangicTarihi && d.Tarih < bitisTarihi.AddDays(1))
                        .GroupBy(d => d.Tarih.Date)
                        .Select(g => new TashilatMasrafRaporVerisi
                        {
                            Tarih = g.Key,
                            Aciklama = g.Where(d => d.EvrakTipi == "MASRAF" && d.HareketTuru == "A").Select(d => d.Aciklama).FirstOrDefault(),
                            TahsilatTutar = g.Where(d => d.EvrakTipi == "MASRAF" && d.HareketTuru == "A").Sum(d => d.Borc > 0 ? d.Borc : d.Alacak),
                            NakitTutar = g.Where(d => d.EvrakTipi == "MASRAF" && d.Aciklama == "NAKIT" && d.HareketTuru == "A").Sum(d => d.Borc > 0 ? d.Borc : d.Alacak),
                            KrediKartiTutar = g.Where(d => d.EvrakTipi == "MASRAF" && d.Aciklama == "KREDIKARTI" && d.HareketTuru == "A").Sum(d => d.Borc > 0 ? d.Borc : d.Alacak),
                            CekTutar = g.Where(d => d.EvrakTipi == "MASRAF" && d.Aciklama == "CEK" && d.HareketTuru == "A").Sum(d => d.Borc > 0 ? d.Borc : d.Alacak),
                            SenetTutar = g.Where(d => d.EvrakTipi == "MASRAF" && d.Aciklama == "SENET" && d.HareketTuru == "A").Sum(d => d.Borc > 0 ? d.Borc : d.Alacak)
                        })
                        .ToList();

                        // Cleared so that a new range replaces the bars instead of adding to them.
                        combinedEntries.Clear();

                        // Each day yields up to five bars, one per positive amount, all with the
                        // same date label and told apart by colour; zero or negative amounts get
                        // no bar. The example day above adds three bars: 100, 60 and 40.
                        foreach (var item in processedData)
                        {
                            if (item.TahsilatTutar > 0)
                            {
                                combinedEntries.Add(new ChartEntry((float)item.TahsilatTutar)
                                {
                                    Label = item.Tarih.ToString("dd.MM.yyyy"),
                                    ValueLabel = item.TahsilatTutar.ToString("N2"),
                                    ValueLabelColor = SKColor.Parse("#000000"),
                                    Color = SKColor.Parse("#00BFFF")
                                });
                            }

                            if (item.NakitTutar > 0)
                            {
                                combinedEntries.Add(new ChartEntry((float)item.NakitTutar)
                                {
                                    Label = item.Tarih.ToString("dd.MM.yyyy"),
                                    ValueLabel = item.NakitTutar.ToString("N2"),
                                    ValueLabelColor = SKColor.Parse("#000000"),
                                    Color = SKColor.Parse("#FF4500")
                                });
                            }
                            if (item.KrediKartiTutar > 0)
                            {
                                combinedEntries.Add(new ChartEntry((float)item.KrediKartiTutar)
                                {
                                    Label = item.Tarih.ToString("dd.MM.yyyy"),
                                    ValueLabel = item.KrediKartiTutar.ToString("N2"),
                                    ValueLabelColor = SKColor.Parse("#000000"),
                                    Color = SKColor.Parse("#8A2BE2")
                                });
                            } 
                            if (item.CekTutar > 0)
                            {
                                combinedEntries.Add(new ChartEntry((float)item.CekTutar)
                                {
                                    Label = item.Tarih.ToString("dd.MM.yyyy"),
                                    ValueLabel = item.CekTutar.ToString("N2"),
                                    ValueLabelColor = SKColor.Parse("#000000"),
                                    Color = SKColor.Parse("#88E788") // Özel renk: Alt 88E788
                                });
                            }
                            if (item.SenetTutar > 0)
                            {
                                combinedEntries.Add(new ChartEntry((float)item.SenetTutar)
                                {
                                    Label = item.Tarih.ToString("dd.MM.yyyy"),
                                    ValueLabel = item.SenetTutar.ToString("N2"),
                                    ValueLabelColor = SKColor.Parse("#000000"),
                                    Color = SKColor.Parse("#800000") // Özel renk: Alt 800000
                                });
                            }
                        }

                        // Grafik ayarları
                        SatisTahsilatChart.Chart = new BarChart
                        {
                            Entries = combinedEntries,
                            LabelTextSize = 30f,
                            BackgroundColor = SKColor.Parse("#FFFFFF"),
                        };

                        // Etiketler
                        TahsilatLabel.Text = $"Tahsilat - Toplam: {processedData.Sum(d => d.TahsilatTutar):N2}";
                        // These totals are summed over every day in processedData, including
                        // amounts that were too small to get a bar.
                        NakitLabel.Text = $"Nakit - Toplam: {processedData.Sum(d => d.NakitTutar):N2}";
                        KrediKartiLabel.Text = $"Kredi Kartı - Toplam: {processedData.Sum(d => d.KrediKartiTutar):N2}";
                        CekLabel.Text = $"Çek - Toplam: {processedData.Sum(d => d.CekTutar):N2}";
                        SenetLabel.Text = $"Senet - Toplam: {processedData.Sum(d => d.SenetTutar):N2}";

                        // Hands the same daily rows to the list view and, through CombinedData, to
                        // the PDF table.
                        UpdateRaporListesi(processedData.Cast<TashilatMasrafRaporVerisi>().ToList());
                    }
                    else
                    {
                        // Nothing is cleared on this path, so the chart, labels and list keep the
                        // previous range's data.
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
            // Network errors, timeouts, bad URLs and JSON errors all end here, with the exception
            // message shown.
            await DisplayAlert("Hata", "Bir hata oluştu: " + ex.Message, "Tamam");
        }
    }

    /// <summary>
    /// Copies each daily row into CombinedData, raising negative amounts to zero and setting
    /// EvrakTipi "MASRAF" and NormalIade "NORMAL" on every copy; the PDF table prints these fields.
    /// Example: a NakitTutar of -5 is stored as 0.
    /// </summary>
    private void UpdateRaporListesi(List<TashilatMasrafRaporVerisi> combinedData)
    {
        CombinedData.Clear();

        foreach (var item in combinedData)
        {
            CombinedData.Add(new TashilatMasrafRaporVerisi
            {
                Tarih = item.Tarih != default ? item.Tarih : DateTime.MinValue,
                TahsilatTutar = item.TahsilatTutar > 0 ? item.TahsilatTutar : 0,
                NakitTutar = item.NakitTutar > 0 ? item.NakitTutar : 0,
                KrediKartiTutar = item.KrediKartiTutar > 0 ? item.KrediKartiTutar : 0,
                CekTutar = item.CekTutar > 0 ? item.CekTutar : 0,
                SenetTutar = item.SenetTutar > 0 ? item.SenetTutar : 0,
                EvrakTipi = "MASRAF",
                NormalIade = "NORMAL",
                Aciklama = item.Aciklama,
            });
        }

        // Rapor listesine veri ekle.
        if (CombinedData.Any())
        {
            // CombinedData is the same list instance every time, so the source is set to null
            // first to make the list view rebind to the new contents.
            RaporListesi.ItemsSource = null;
            RaporListesi.ItemsSource = CombinedData;
        }
        else
        {
            // Reached when the date filter left no days; the alert is not awaited, so the method
            // returns while the alert is still shown.
            DisplayAlert("Bilgi", "Veri yok veya gösterilecek veri bulunamadı.", "Tamam");
        }
    }

    /// <summary>
    /// Only awaits the PDF builder, which catches its own errors.
    /// </summary>
    private async void OnPDFPaylasButtonClicked(object sender, EventArgs e)
    {
        await CreatePdfFromChart();
    }

    /// <summary>
    /// Builds a landscape page with the bar chart followed by one text row per CombinedData item,
    /// adding pages as rows run past the bottom, then saves the file and opens the share sheet.
    /// </summary>
    private async Task CreatePdfFromChart()
    {
        try
        {
            PdfDocument document = new PdfDocument();
            PdfPage page = document.AddPage();
            page.Orientation = PdfSharpCore.PageOrientation.Landscape;
            XGraphics gfx = XGraphics.FromPdfPage(page);

            // Yazı tipleri.
            var fontRegular = new XFont("OpenSans", 8, XFontStyle.Regular);
            // Both fonts are 8 point; the bold one is used for the value labels above the bars.
            var fontBold = new XFont("OpenSans", 8, XFontStyle.Bold);

            // Sayfa genişlik ve yüksekliği PdfSharpCore'da ayrı ayrı kullanıyoruz.
            double pageWidth = (double)page.Width;
            double pageHeight = (double)page.Height;

            float x = 30;
            float y = 50;
            float barWidth = 15;  // Çubuk genişliği.
            float barSpacing = 5; // Çubuklar arasındaki boşluk.
            // Bars stand on a baseline 180 points above the page bottom; date labels go 10 points
            // below it, and the table starts 40 points below it.
            float maxHeight = (float)(pageHeight - 180); // Maksimum grafik yüksekliği.

            // Grafik çubukları çizimi.
            float yStart = x + combinedEntries.Count * (barWidth + barSpacing);
            // The tallest amount sets the scale for every bar; it is 0 when there are no entries,
            // and then every height is 0.
            float maxValue = combinedEntries.Count > 0 ? combinedEntries.Max(en => en.Value ?? 0f) : 0f;
            // İçeriğin sayfa genişliğini geçmemesi için ölçekleme yapıyoruz.
            var chartState = gfx.Save();
            // When the bars would run past the page edge, only horizontal drawing is squeezed.
            // Example: 630 needed on a 600-point page gives scaleX = 550 / 630 ≈ 0.87, while bar
            // heights stay unscaled.
            if (yStart > pageWidth)
            {
                float scaleX = (float)(pageWidth - 50) / yStart;
                gfx.ScaleTransform(scaleX, 1);
            }
            foreach (var entry in combinedEntries)
            {
                // The bar height is scaled so the largest amount reaches y points below the top
                // of the page.
                float barHeight = maxValue > 0 ? (float)(entry.Value / maxValue * (maxHeight - y)) : 0f;
                // Only the red, green and blue parts of the chart colour are copied, so the PDF
                // bars take the on-screen colours.
                XBrush barBrush = new XSolidBrush(XColor.FromArgb(entry.Color.Red, entry.Color.Green, entry.Color.Blue));
                // A rectangle is drawn downward from its top, so the top is the baseline minus the
                // height, and the bar ends on the baseline.
                gfx.DrawRectangle(barBrush, x, (float)(maxHeight - barHeight), barWidth, barHeight);
                gfx.DrawString(entry.Label, fontRegular, XBrushes.Black, new XPoint(x, maxHeight + 10));
                gfx.DrawString(entry.ValueLabel, fontBold, XBrushes.Black, new XPoint(x, (float)(maxHeight - barHeight - 10))); // Değeri çubuğun biraz üstüne yazdırıyoruz.
                x += barWidth + barSpacing;
                yStart = x;
            }
            // Restoring removes the horizontal scale so that the table below is drawn at full
            // width.
            gfx.Restore(chartState);

            // Grafiğin altındaki veri tablosunu yazdırmaya devam et.
            y = maxHeight + 40; // Grafiğin altında boşluk bırak.

            // Verileri yazdırıyoruz.
            foreach (var item in CombinedData)
            {
                // A new landscape page starts when the next row would come within 20 points of the
                // bottom; drawing continues on that page's graphics from y 50, and each row
                // advances 15 points.
                if (y + 20 > pageHeight)
                {
                    PdfPage newPage = document.AddPage();
                    newPage.Orientation = PdfSharpCore.PageOrientation.Landscape;
                    gfx = XGraphics.FromPdfPage(newPage);
                    y = 50;
                }
                gfx.DrawString($"{item.Tarih:dd.MM.yyyy} - {item.EvrakTipi} - {item.NormalIade} - {item.Toplam:N2}", fontRegular, XBrushes.Black, new XPoint(30, y));
                y += 15;
            }

            // Dosyayı kaydedelim.
            string filePath = Path.Combine(FileSystem.AppDataDirectory, "MasrafRaporu.pdf");
            document.Save(filePath);

            // Opens the platform share sheet with the saved PDF; failures here also reach the
            // catch below.
            await Share.RequestAsync(new ShareFileRequest
            {
                Title = "Masraf Raporu",
                File = new ShareFile(filePath)
            });
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", "PDF oluşturulurken bir hata oluştu: " + ex.Message, "Tamam");
        }
    }
}
