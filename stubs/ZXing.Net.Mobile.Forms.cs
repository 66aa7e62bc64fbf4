// Stand-in for ZXing.Net.Mobile.Forms: its scanner view's renderer is not rebuilt, so Init has nothing to register.
namespace ZXing.Net.Mobile.Forms.Android
{
    public static class Platform
    {
        public static void Init() { }
    }
}
