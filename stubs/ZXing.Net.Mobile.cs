// Stand-in for ZXing.Net.Mobile: the camera barcode scanner is a device and is not rebuilt; Initialize has nothing to set up.
namespace ZXing.Mobile
{
    public static class MobileBarcodeScanner
    {
        public static void Initialize(global::Android.App.Application application) { }
    }
}
