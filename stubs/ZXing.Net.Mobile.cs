// Stand-in for ZXing.Net.Mobile: the camera barcode scanner is a device and is not rebuilt; it only keeps the application.
namespace ZXing.Mobile
{
    public static class MobileBarcodeScanner
    {
        public static global::Android.App.Application Application { get; private set; }

        public static void Initialize(global::Android.App.Application application) => Application = application;
    }
}
