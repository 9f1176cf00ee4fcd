// Stand-in for ZXing.Net.Maui (not served here): the camera view raises BarcodesDetected for codes the host reads.
using ZXing.Net.Maui;

namespace ZXing.Net.Maui
{
    [Flags] public enum BarcodeFormat { None = 0, Code39 = 1, Code128 = 2 }

    public class BarcodeReaderOptions
    {
        public BarcodeFormat Formats { get; set; }
        public bool AutoRotate { get; set; }
        public bool Multiple { get; set; }
    }

    public class BarcodeResult
    {
        public BarcodeResult(string value, BarcodeFormat format) { Value = value; Format = format; }
        public string Value { get; }
        public BarcodeFormat Format { get; }
    }

    public class BarcodeDetectionEventArgs : EventArgs
    {
        public BarcodeDetectionEventArgs(BarcodeResult[] results) => Results = results;
        public BarcodeResult[] Results { get; }
    }
}

namespace ZXing.Net.Maui.Controls
{
    public class CameraBarcodeReaderView : View
    {
        public event EventHandler<BarcodeDetectionEventArgs> BarcodesDetected;
        public BarcodeReaderOptions Options { get; set; }
        public bool IsDetecting { get; set; }

        // Host hook: the camera read `value`; reported only while the view is detecting.
        public bool SimulateDetection(string value, BarcodeFormat format = BarcodeFormat.Code128)
        {
            if (!IsDetecting) return false;
            BarcodesDetected?.Invoke(this, new BarcodeDetectionEventArgs(new[] { new BarcodeResult(value, format) }));
            return true;
        }
    }

    public static class AppHostBuilderExtensions
    {
        /// <summary>
        /// Returns the builder untouched, unlike ZXing.Net.Maui, which registers the handlers for
        /// its camera and barcode views here.
        /// </summary>
        public static MauiAppBuilder UseBarcodeReader(this MauiAppBuilder builder) => builder;
    }
}
