/*
 * A MAUI page that collects a handwritten signature for one document on a SkiaSharp canvas and
 * uploads it to a web API. When the page is built with document details, it asks the API for a
 * signature that is already stored, and if one arrives it shows that image and turns off saving.
 * Touch events add strokes to a single shared path and ask for a repaint, and the paint handler
 * draws the stored bitmap with that path on top. Clearing resets the bitmap, the path and the save
 * button. Saving renders the strokes to a PNG, wraps it as Base64 in an ImzaModel and posts it; on
 * success the page closes.
 */
using Microsoft.Maui.Controls;
using Microsoft.CSharp.RuntimeBinder;
using SkiaSharp.Views.Maui;
using SkiaSharp;
using System.Collections.Generic;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Platform;
using Microsoft.Maui.Media;
using System.Net.Http;
using MideTra.Models;
using System.Text.Json;
using System.Text;
using static Java.Util.Jar.Attributes;
using System.Net.WebSockets;
using static MideTra.Pages.ApiSettingsPage;

namespace MideTra.Pages
{
    public partial class SignaturePage : ContentPage
    {
        /// <summary>
        /// These document and session values are set only by the parameterised constructor; the
        /// parameterless one leaves them null, and the URL builders then send empty strings for the
        /// escaped ones.
        /// </summary>
        private readonly string _evrakSeri;
        private readonly long _evrakSira;
        private readonly string _plasiyerKodu;
        private readonly string _sirketAdi;
        private readonly string _kullaniciAdi;
        private readonly string _lisansNumarasi;
        private readonly string _evrakTipi;
        private readonly string _normalIade;
        private readonly string _musteriKodu;
        List<SKPath> _paths = new List<SKPath>();
        /// <summary>
        /// Every stroke is appended to this one path, each Pressed starting a new figure, so it
        /// holds the whole signature until Clear resets it.
        /// </summary>
        SKPath _currentPath = new SKPath();
        /// <summary>
        /// This paint is shared by the live repaint and the saved image, so both use the same
        /// 4-pixel black antialiased stroke.
        /// </summary>
        SKPaint _paint = new SKPaint
        {
            Style = SKPaintStyle.Stroke,
            Color = SKColors.Black,
            StrokeWidth = 4,
            IsAntialias = true
        };
        /// <summary>
        /// This holds the decoded image from the API and stays null when none was loaded or after
        /// Clear.
        /// </summary>
        SKBitmap _signatureBitmap;
        private bool _isEditMode; // İmza düzenlemeden geldiğini kontrol eden flag

        public SignaturePage()
        {
            InitializeComponent();
        }

        public SignaturePage(string kullaniciAdi, string lisansNumarasi, string sirketAdi, string evrakSeri, long evrakSira, string plasiyerKodu, string evrakTipi, string normalIAde, string musteriKodu)
        {
            InitializeComponent();
            _evrakSeri = evrakSeri;
            _evrakSira = evrakSira;
            _plasiyerKodu = plasiyerKodu;
            _sirketAdi = sirketAdi;
            _kullaniciAdi = kullaniciAdi;
            _lisansNumarasi = lisansNumarasi;          
            _evrakTipi = evrakTipi;
            _normalIade = normalIAde;
            _musteriKodu = musteriKodu;
            _isEditMode = false; // İmza düzenlemeden geldiysek false olacak

            // Sayfa açılırken imzayı kontrol et
            LoadExistingSignature();
        }

        /// <summary>
        /// The constructor calls this without awaiting it, so the page can appear blank and the
        /// image shows only once the request ends; any exception becomes an alert.
        /// </summary>
        private async void LoadExistingSignature()
        {
            try
            {
                // A new handler and client are created for each call and disposed at the end of
                // the using block.
                var httpClientHandler = new HttpClientHandler();

                using (var httpClient = new HttpClient(httpClientHandler))
                {
                    // API'ye GET isteği at ve imzayı al
                    HttpResponseMessage response = await httpClient.GetAsync($"{APIURL}/api/Imza/GetImza?evrakSeri={_evrakSeri}&evrakSira={_evrakSira}&kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}");

                    // A non-success status, or a body with no bytes, leaves the page blank and
                    // editable with saving still allowed.
                    if (response.IsSuccessStatusCode)
                    {
                        byte[] imzaBytes = await response.Content.ReadAsByteArrayAsync();
                        if (imzaBytes != null && imzaBytes.Length > 0)
                        {
                            // İmza var, düzenleme modunda
                            _isEditMode = true;
                            // The bitmap is only stored here, and the InvalidateSurface call makes
                            // the paint handler draw it.
                            _signatureBitmap = SKBitmap.Decode(imzaBytes);
                            SignatureCanvas.InvalidateSurface(); // Ekranı yenile
                            KaydetButton.IsEnabled = false; // İmza zaten varsa kaydet butonu devre dışı
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Hata", "İmza yüklenemedi: " + ex.Message, "Tamam");
            }
        }
        void SignatureCanvas_PaintSurface_(object sender, SKPaintSurfaceEventArgs e)
        {
            SKCanvas canvas = e.Surface.Canvas;
            canvas.Clear(SKColors.White);

            // Eğer önceki imza varsa, onu yükle
            if (_signatureBitmap != null)
            {
                // The bitmap is stretched to the full surface, so a 300x150 image on a 600x300
                // surface is drawn twice as large.
                canvas.DrawBitmap(_signatureBitmap, new SKRect(0, 0, e.Info.Width, e.Info.Height));
            }

            // This local paint draws the items of _paths; the touch handlers in this file add
            // strokes to _currentPath instead.
            using (SKPaint paint = new SKPaint { Style = SKPaintStyle.Stroke, Color = SKColors.Black, StrokeWidth = 4 })
            {
                foreach (var path in _paths)
                {
                    canvas.DrawPath(path, paint);
                }
            }
        }

        // İmzanın çizileceği alanı boyama işlemi
        void SignatureCanvas_PaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            // This is the handler wired in the XAML. It draws the stored signature, if any, and
            // the live stroke path. The surface is cleared to white on every repaint, so the
            // whole path is redrawn each time.
            SKCanvas canvas = e.Surface.Canvas;
            canvas.Clear(SKColors.White);

            // The stored image goes down first so the live path is drawn over it.
            if (_signatureBitmap != null) canvas.DrawBitmap(_signatureBitmap, new SKRect(0, 0, e.Info.Width, e.Info.Height));
            canvas.DrawPath(_currentPath, _paint);
        }

        // İmzayı temizleme işlemi
        void OnClearClicked(object sender, EventArgs e)
        {
            _signatureBitmap = null; // Önceki imzayı temizle
            _paths.Clear(); // Yazılan yolu da temizle
            // Reset empties the path in place, so the field keeps the same SKPath object.
            _currentPath.Reset();
            SignatureCanvas.InvalidateSurface(); // Ekranı yenile
            _isEditMode = false; // Düzenleme modunda değiliz
            // Clearing removes any loaded signature, so saving a new one is allowed again.
            KaydetButton.IsEnabled = true; // Kaydet butonunu tekrar etkinleştir
        }

        async void OnSaveAndSendClicked(object sender, EventArgs e)
        {
            {
                // The bitmap size comes from the canvas size in pixels, the units of the touch
                // locations, truncated to int. A view that has not been laid out yet gives a size of 0.
                using (SKBitmap image = new SKBitmap((int)SignatureCanvas.CanvasSize.Width, (int)SignatureCanvas.CanvasSize.Height, false))
                using (SKCanvas canvas = new SKCanvas(image))
                {
                    // Only _currentPath is drawn onto the white background, so a signature loaded
                    // from the API is not part of the uploaded image.
                    canvas.Clear(SKColors.White);
                    canvas.DrawPath(_currentPath, _paint);

                    using (MemoryStream imageStream = new MemoryStream())
                    {
                        // The PNG bytes are then Base64-encoded, which adds a third to the size: a
                        // 3000-byte image becomes 4000 characters.
                        image.Encode(imageStream, SKEncodedImageFormat.Png, 100);
                        var imageInBytes = imageStream.ToArray();
                        string base64Image=Convert.ToBase64String(imageInBytes);
                        // ImzaModel'e ekle
                        ImzaModel imzaModel = new ImzaModel
                        {
                            EvrakSeri = _evrakSeri,
                            EvrakSira = _evrakSira,
                            PlasiyerKodu = _plasiyerKodu,
                            ImzaBase64 = base64Image,
                            EvrakTipi = _evrakTipi,
                            MusteriKodu = _musteriKodu,
                            Tarih = DateTime.Now,
                            KayitEden = _kullaniciAdi
                        };

                        // The Base64 string travels in the JSON body, while the session values go
                        // in the query string.
                        await SendSignatureToApi(imzaModel);
                    }
                }
            }
        }
        async void OnSaveAndSendClicked_(object sender, EventArgs e)
        {
            // This variant captures the view as it is shown on screen, so any loaded bitmap is
            // included; if the capture gives null, nothing is sent.
            IScreenshotResult screenshot = await SignatureCanvas.CaptureAsync();

            if (screenshot != null)
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    await screenshot.CopyToAsync(stream, ScreenshotFormat.Png, 100); // Stream'e kaydet

                    var imageInBytes = stream.ToArray();
                    string base64Image = Convert.ToBase64String(imageInBytes);

                    ImzaModel imzaModel = new ImzaModel
                    {
                        EvrakSeri = _evrakSeri,
                        EvrakSira = _evrakSira,
                        PlasiyerKodu = _plasiyerKodu,
                        ImzaBase64 = base64Image,
                        EvrakTipi = _evrakTipi,
                        MusteriKodu = _musteriKodu,
                        Tarih = DateTime.Now,
                        KayitEden =_kullaniciAdi
                    };

                    await SendSignatureToApi(imzaModel);
                }
            }
        }

        /// <summary>
        /// The model is serialised to JSON and posted with the user, licence and company names
        /// escaped in the query string; EvrakSeri and EvrakSira travel inside the model.
        /// </summary>
        private async Task SendSignatureToApi(ImzaModel imzaModel)
        {
            try
            {
                var httpClientHandler = new HttpClientHandler();

                using (var httpClient = new HttpClient(httpClientHandler))
                {
                    var content = new StringContent(JsonSerializer.Serialize(imzaModel), Encoding.UTF8, "application/json");
                    HttpResponseMessage response = await httpClient.PostAsync($"{APIURL}/api/Imza/AddImza?kullaniciAdi={Uri.EscapeDataString(_kullaniciAdi ?? string.Empty)}&lisansNumarasi={Uri.EscapeDataString(_lisansNumarasi ?? string.Empty)}&sirketAdi={Uri.EscapeDataString(_sirketAdi ?? string.Empty)}", content);

                    // Only a success status closes the page; otherwise the alert is shown and the
                    // page stays open with the drawing intact so the user can try again.
                    if (response.IsSuccessStatusCode)
                    {
                        await DisplayAlert("Başarılı", "İmza başarıyla gönderildi.", "Tamam");
                        // PopAsync returns to the previous page on the navigation stack after the
                        // user dismisses the alert.
                        await Navigation.PopAsync();
                    }
                    else
                    {
                        await DisplayAlert("Hata", "İmza gönderilirken bir hata oluştu.", "Tamam");
                    }
                }
            }
            catch (Exception ex)
            {
                // Network or serialisation errors are caught here, so the async void callers never
                // see an exception.
                await DisplayAlert("Hata", "İmza gönderilemedi: " + ex.Message, "Tamam");
            }
        }

        void SignatureCanvas_Touch(object sender, SKTouchEventArgs e)
        {
            if (e.ActionType == SKTouchAction.Pressed)
            {
                // MoveTo starts a new figure, so lifting the finger and pressing again does not
                // join the new stroke to the last one.
                _currentPath.MoveTo(e.Location.X, e.Location.Y); // Başlangıç noktası
            }
            else if (e.ActionType == SKTouchAction.Moved)
            {
                // Each move adds a straight segment from the last point, so a stroke's smoothness
                // depends on how often touch events arrive.
                _currentPath.LineTo(e.Location.X, e.Location.Y); // Dokunma hareketiyle birlikte çizgi çek
                SignatureCanvas.InvalidateSurface(); // Ekranı yenile
            }
            // SkiaSharp sends later Moved events for a touch only when the Pressed event is marked
            // handled.
            e.Handled = true;
        }
        void SignatureCanvas_Touch_(object sender, SKTouchEventArgs e)
        {
            switch (e.ActionType)
            {
                case SKTouchAction.Pressed:
                    _currentPath.MoveTo(e.Location.X, e.Location.Y);
                    e.Handled = true;
                    break;

                case SKTouchAction.Moved:
                    _currentPath.LineTo(e.Location.X, e.Location.Y);
                    SignatureCanvas.InvalidateSurface(); // Ekranı yenile
                    e.Handled = true;
                    break;

                // Released, cancelled and other actions are left unhandled, so the path keeps its
                // last point and the next Pressed starts a fresh figure.
                default:
                    e.Handled = false;
                    break;
            }
        }
    }
}
