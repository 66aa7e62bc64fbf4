// Stand-in for Xamarin.CommunityToolkit: none of its views are used, so Init has nothing to set up.
namespace Xamarin.CommunityToolkit.Helpers
{
    public static class XCT
    {
        public static void Init() { }
    }
}
