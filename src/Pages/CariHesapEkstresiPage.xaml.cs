/*
 * Shows a customer's account statement, fetched from a web API, as a bordered table, and turns the
 * same entries into a PDF to share. The constructor stores the identifying strings and starts
 * LoadCariHesapEkstresi. That method reads the API address from the local Settings table, sends a
 * GET, deserializes the JSON list into cariHesapEkstresi and rebuilds RaporGrid with a header row,
 * one row per entry and a totals row. OnPdfPaylasClicked reads that same list, so it has data only
 * after a load has succeeded, and before that it shows an alert. Exceptions on either path are
 * caught and reported as alerts.
 */
using System.IO;
using System.Net.Http;
using System.Text.Json;
using MideTra.Models;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;
using PdfSharpCore.Fonts;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Storage;
using MideTra.Helpers;

namespace MideTra.Pages
{
    public partial class CariHesapEkstresiPage : ContentPage
    {
        /// <summary>
        /// The identifying strings are fixed at construction and are sent with every statement
        /// request, both as query parameters and, for the license and tracking codes, as request
        /// headers.
        /// </summary>
        private readonly string _kullaniciAdi;
        private readonly string _lisansNumarasi;
        private readonly string _gpsTakipKodu;
        private readonly string _sirketAdi;
        private readonly string _musteriKodu;
        private readonly string _unvan;
        /// <summary>
        /// Holds the last successfully deserialized statement. It is null until a load completes,
        /// and it is shared by the grid builder and the PDF export.
        /// </summary>
        private List<CariHesapEkstreModel> cariHesapEkstresi;


        public CariHesapEkstresiPage(string kullaniciAdi, string lisansNumarasi, string gpsTakipKodu, string sirketAdi, string musteriKodu, string unvan)
        {
            InitializeComponent();
            _kullaniciAdi = kullaniciAdi;
            _lisansNumarasi = lisansNumarasi;
            _gpsTakipKodu = gpsTakipKodu;
            _sirketAdi = sirketAdi;
            _musteriKodu = musteriKodu;
            _unvan = unvan;

            UnvanLabel.Text = _unvan;
            // Started without awaiting because a constructor cannot await. The method runs until
            // its first await, and the rest finishes later on the UI thread while the page is
            // already shown.
            LoadCariHesapEkstresi();
        }

        /// <summary>
        /// Being async void, this method is the top of its own call chain, so the outer try/catch
        /// is the only thing that keeps a network, URL or JSON error from going unhandled.
        /// </summary>
        private async void LoadCariHesapEkstresi()
        {
            try
            {
                var settings = await App.Database.Table<Settings>().FirstOrDefaultAsync();
                // A missing Settings row or an empty ApiUrl stops the load before any request is
                // sent, and the grid keeps whatever it showed before.
                if (settings == null || string.IsNullOrEmpty(settings.ApiUrl))
                {
                    await DisplayAlert("Hata", "API URL bilgisi alınamadı. Lütfen ayarları kontrol ediniz.", "Tamam");
                    return;
                }

                var handler = new HttpClientHandler();

                // Disposing the client also disposes the handler passed to it, because the
                // single-argument constructor gives the client ownership of the handler.
                using (var client = new HttpClient(handler))
                {
                    // The request path below is relative, so it is resolved against this base.
                    // With ".../svc/" it becomes ".../svc/api/Musteri/...", but without the
                    // trailing slash the last segment "svc" is replaced.
                    client.BaseAddress = new Uri(settings.ApiUrl);
                    client.DefaultRequestHeaders.Add("LisansNumarasi", _lisansNumarasi);
                    client.DefaultRequestHeaders.Add("GpsTakipKodu", _gpsTakipKodu);

                    // Each value is coalesced to an empty string because Uri.EscapeDataString
                    // throws on null. An unset value is therefore sent as an empty parameter, for
                    // example "sirketAdi=".
                    var response = await client.GetAsync($"api/Musteri/GetCariHesapEkstresi?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}&musteriKodu={Uri.EscapeDataString(_musteriKodu ?? string.Empty)}");
                    if (response.IsSuccessStatusCode)
                    {
                        var jsonString = await response.Content.ReadAsStringAsync();

                        var options = new JsonSerializerOptions
                        {
                            PropertyNameCaseInsensitive = true
                        };

                        // Property names are matched case-insensitively, so a server sending
                        // "tarih" or "TARIH" still fills Tarih. A JSON body of null yields null
                        // and falls to the "not found" branch below.
                        cariHesapEkstresi = JsonSerializer.Deserialize<List<CariHesapEkstreModel>>(jsonString, options);

                        if (cariHesapEkstresi != null && cariHesapEkstresi.Count > 0)
                        {
                            // Children and both definition lists are cleared first so that a
                            // repeated load replaces the table instead of stacking new rows under
                            // the old ones.
                            RaporGrid.Children.Clear();
                            RaporGrid.RowDefinitions.Clear();
                            RaporGrid.ColumnDefinitions.Clear();

                            decimal toplamBorc = 0;
                            decimal toplamAlacak = 0;

                            // There are eleven Auto-width columns, one for each header below. The
                            // indices of these columns are what the totals row later uses for the
                            // Alacak (7) and Borç (8) cells.
                            for (int i = 0; i < 11; i++)
                            {
                                RaporGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                            }

                            // Row 0 is reserved for the headers, which is why the data rows start
                            // at rowIndex 1.
                            RaporGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                            var headers = new[]
                            {
                                "Tarih",
                                "Vade Tarihi",
                                "Evrak Seri",
                                "Evrak Sıra",
                                "Evrak Tipi",
                                "Açıklama",
                                "Alacak/Borc Tipi",
                                "Alacak",
                                "Borç",
                                "Döviz Tipi",
                                "Bakiye"
                            };

                            for (int i = 0; i < headers.Length; i++)
                            {
                                var headerLabel = new Label { Text = headers[i], FontAttributes = FontAttributes.Bold };
                                var frame = new Frame
                                {
                                    Content = headerLabel,
                                    BorderColor = Colors.Black,
                                    Padding = 0,
                                    HasShadow = false,
                                    CornerRadius = 0
                                };
                                Grid.SetRow(frame, 0);
                                Grid.SetColumn(frame, i);
                                RaporGrid.Children.Add(frame);
                            }

                            int rowIndex = 1;
                            foreach (var item in cariHesapEkstresi)
                            {
                                RaporGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                                // The list order must match the headers array. Amounts use N2 with
                                // the current culture, so 1234.5 shows as "1,234.50 TL" under
                                // en-US and "1.234,50 TL" under tr-TR.
                                var values = new List<View>
                                {
                                    new Label { Text = item.Tarih.ToString("dd.MM.yyyy") },
                                    new Label { Text = item.VadeTarihi.ToString("dd.MM.yyyy") },
                                    new Label { Text = item.EvrakSeri },
                                    new Label { Text = item.EvrakSiraNo.ToString() },
                                    new Label { Text = item.EvrakTipi },
                                    new Label { Text = item.Aciklama },
                                    new Label { Text = item.AlacakBorcTipi },
                                    new Label { Text = $"{item.Alacak:N2} TL" },
                                    new Label { Text = $"{item.Borc:N2} TL" },
                                    new Label { Text = item.DovizTipi },
                                    new Label { Text = $"{item.Bakiye:N2} TL" }
                                };

                                // Toplamları güncelle
                                toplamAlacak += item.Alacak;
                                toplamBorc += item.Borc;

                                // Each cell is wrapped in a black-bordered Frame with no corner
                                // radius, which gives the table its grid lines.
                                for (int i = 0; i < values.Count; i++)
                                {
                                    var frame = new Frame
                                    {
                                        Content = values[i],
                                        BorderColor = Colors.Black,
                                        Padding = 2,
                                        HasShadow = false,
                                        CornerRadius = 0
                                    };
                                    Grid.SetRow(frame, rowIndex);
                                    Grid.SetColumn(frame, i);
                                    RaporGrid.Children.Add(frame);
                                }

                                // After the loop, rowIndex equals the entry count plus one. With
                                // three entries, data fills rows 1 to 3 and the totals go on row
                                // 4.
                                rowIndex++;
                            }
                            // Toplam satırını ekle
                            RaporGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                            // The totals are sums of the Alacak and Borç fields as received.
                            // Bakiye is not summed or checked against them.
                            var toplamBorcLabel = new Label
                            {
                                Text = $"Toplam Borç: {toplamBorc:N2} TL",
                                FontAttributes = FontAttributes.Bold,
                                TextColor = Colors.Red
                            };

                            var toplamAlacakLabel = new Label
                            {
                                Text = $"Toplam Alacak: {toplamAlacak:N2} TL",
                                FontAttributes = FontAttributes.Bold,
                                TextColor = Colors.Green
                            };

                            var toplamHeaderBorc = new Frame
                            {
                                Content = toplamBorcLabel,
                                BorderColor = Colors.Black,
                                Padding = 2,
                                HasShadow = false,
                                CornerRadius = 0
                            };

                            var toplamHeaderAlacak = new Frame
                            {
                                Content = toplamAlacakLabel,
                                BorderColor = Colors.Black,
                                Padding = 2,
                                HasShadow = false,
                                CornerRadius = 0
                            };

                            // The totals are placed under their own columns rather than in a
                            // separate summary area. The other nine cells of this row stay empty.
                            Grid.SetRow(toplamHeaderBorc, rowIndex);
                            Grid.SetColumn(toplamHeaderBorc, 8); // Borç başlık sütunu
                            RaporGrid.Children.Add(toplamHeaderBorc);

                            Grid.SetRow(toplamHeaderAlacak, rowIndex);
                            Grid.SetColumn(toplamHeaderAlacak, 7); // Alacak başlık sütunu
                            RaporGrid.Children.Add(toplamHeaderAlacak);

                        }
                        else
                        {
                            await DisplayAlert("Bilgi", "Belirtilen müşteri koduna ait cari hesap ekstresi bulunamadı.", "Tamam");
                        }
                    }
                    else
                    {
                        await DisplayAlert("Hata", "Cari hesap ekstresi alınamadı.", "Tamam");
                    }
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Hata", "Bir hata oluştu: " + ex.Message, "Tamam");
            }
        }


        /// <summary>
        /// This method builds the PDF in memory, writes it to the app cache, and hands the file to
        /// the platform share sheet.
        /// </summary>
        private async void OnPdfPaylasClicked(object sender, EventArgs e)
        {
            try
            {
                // The resolver is a process-wide static and is assigned before any XFont is
                // created, so that the "OpenSans" family name below can be resolved.
                PdfSharpCore.Fonts.GlobalFontSettings.FontResolver = CustomFontResolver.Instance;

                // This guard also covers a click that happens before the asynchronous load has
                // finished or after that load has failed.
                if (cariHesapEkstresi == null || !cariHesapEkstresi.Any())
                {
                    await DisplayAlert("Hata", "Cari hesap ekstresi verisi bulunamadı.", "Tamam");
                    return;
                }
                using (var memoryStream = new MemoryStream())
                {
                    // The document and its graphics objects live only inside this method, and only
                    // the bytes saved to memoryStream are kept.
                    var pdfDocument = new PdfDocument();
                    var pdfPage = pdfDocument.AddPage();
                    // The nine columns reach x = 560 + the balance, past a portrait page's width.
                    pdfPage.Orientation = PdfSharpCore.PageOrientation.Landscape;
                    var gfx = PdfSharpCore.Drawing.XGraphics.FromPdfPage(pdfPage);

                    // Both fonts use the same size, so the fixed 20-unit line step below fits
                    // either style.
                    var regularFont = new PdfSharpCore.Drawing.XFont("OpenSans", 10, PdfSharpCore.Drawing.XFontStyle.Regular);
                    var boldFont = new PdfSharpCore.Drawing.XFont("OpenSans", 10, PdfSharpCore.Drawing.XFontStyle.Bold);

                    // The vertical layout is fixed: the title is at 20, the headers at 60, and
                    // items 20 apart from 80. An item that would pass the page's bottom starts a
                    // new page of the same orientation, from 20.
                    int yPos = 20;

                    // Başlık
                    gfx.DrawString("Cari Hesap Ekstresi", boldFont, XBrushes.Black,
                        new XRect(10, yPos, pdfPage.Width, 0));
                    yPos += 40;

                    // Tablo başlıkları
                    gfx.DrawString("Tarih", boldFont, XBrushes.Black, new XRect(10, yPos, pdfPage.Width, 0));
                    gfx.DrawString("Vade Tarihi", boldFont, XBrushes.Black, new XRect(70, yPos, pdfPage.Width, 0));
                    gfx.DrawString("Evrak Seri", boldFont, XBrushes.Black, new XRect(140, yPos, pdfPage.Width, 0));
                    gfx.DrawString("Evrak Sıra", boldFont, XBrushes.Black, new XRect(210, yPos, pdfPage.Width, 0));
                    gfx.DrawString("Evrak Tipi", boldFont, XBrushes.Black, new XRect(280, yPos, pdfPage.Width, 0));
                    gfx.DrawString("Alacak", boldFont, XBrushes.Black, new XRect(350, yPos, pdfPage.Width, 0));
                    gfx.DrawString("Borç", boldFont, XBrushes.Black, new XRect(420, yPos, pdfPage.Width, 0));
                    gfx.DrawString("Döviz Tipi", boldFont, XBrushes.Black, new XRect(490, yPos, pdfPage.Width, 0));
                    gfx.DrawString("Bakiye", boldFont, XBrushes.Black, new XRect(560, yPos, pdfPage.Width, 0));
                    yPos += 20;

                    // Entries are drawn in list order, the same order as the grid, one line per
                    // entry.
                    foreach (var item in cariHesapEkstresi)
                    {
                        // The check reads the height of the current page, and the headers are not
                        // redrawn on a page that follows.
                        if (yPos + 20 > pdfPage.Height)
                        {
                            pdfPage = pdfDocument.AddPage();
                            pdfPage.Orientation = PdfSharpCore.PageOrientation.Landscape;
                            // gfx is reassigned so that later DrawString calls target the new
                            // page, while earlier pages keep the content already drawn on them.
                            gfx = PdfSharpCore.Drawing.XGraphics.FromPdfPage(pdfPage);
                            yPos = 20;
                        }
                        gfx.DrawString(item.Tarih.ToString("dd.MM.yyyy"), regularFont, XBrushes.Black,
                            new XRect(10, yPos, pdfPage.Width, 0));
                        gfx.DrawString(item.VadeTarihi.ToString("dd.MM.yyyy"), regularFont, XBrushes.Black,
                            new XRect(70, yPos, pdfPage.Width, 0));
                        gfx.DrawString(item.EvrakSeri, regularFont, XBrushes.Black,
                            new XRect(140, yPos, pdfPage.Width, 0));
                        gfx.DrawString(item.EvrakSiraNo.ToString(), regularFont, XBrushes.Black,
                            new XRect(210, yPos, pdfPage.Width, 0));
                        gfx.DrawString(item.EvrakTipi, regularFont, XBrushes.Black,
                            new XRect(280, yPos, pdfPage.Width, 0));
                        gfx.DrawString($"{item.Alacak:N2} TL", regularFont, XBrushes.Black, new XRect(350, yPos, pdfPage.Width, 0));
                        gfx.DrawString($"{item.Borc:N2} TL", regularFont, XBrushes.Black, new XRect(420, yPos, pdfPage.Width, 0));

                        gfx.DrawString(item.DovizTipi, regularFont, XBrushes.Black,
                            new XRect(490, yPos, pdfPage.Width, 0));
                        gfx.DrawString($"{item.Bakiye:N2} TL", regularFont, XBrushes.Black, new XRect(560, yPos, pdfPage.Width, 0));

                        yPos += 20;
                    }

                    // Saving after the loop writes every page added so far into the stream in one
                    // pass.
                    pdfDocument.Save(memoryStream);
                    // The file name is fixed, so each export overwrites the previous file in the
                    // cache directory.
                    var filePath = Path.Combine(FileSystem.CacheDirectory, "CariHesapEkstresi.pdf");
                    File.WriteAllBytes(filePath, memoryStream.ToArray());

                    // The share request gets a path to the finished file, which is why the file is
                    // written to disk before this call.
                    await Share.RequestAsync(new ShareFileRequest
                    {
                        Title = "Cari Hesap Ekstresi",
                        File = new ShareFile(filePath)
                    });
                }
            }
            catch (Exception ex)
            {
                // This catch also reports font-resolution, file-write and share failures, not just
                // failures in drawing.
                await DisplayAlert("Hata", "PDF oluşturulurken bir hata oluştu: " + ex.Message, "Tamam");
            }
        }
    }
}
