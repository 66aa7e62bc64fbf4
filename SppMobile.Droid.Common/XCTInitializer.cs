/*
 * A linker-preserved internal class whose CallInit method runs the Community Toolkit's XCT.Init.
 */
using Android.Content;
using Android.Runtime;
using Xamarin.CommunityToolkit.Helpers;

namespace Xamarin.CommunityToolkit.Initializer
{
    [Preserve(AllMembers = true)]
    [global::System.Runtime.CompilerServices.CompilerGenerated()]
    internal sealed class XCTInitCaller
    {
        public void CallInit() => XCT.Init();
    }
}
