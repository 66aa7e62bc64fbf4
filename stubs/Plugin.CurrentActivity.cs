// Stand-in for Plugin.CurrentActivity: holds the activity in the foreground.
namespace Plugin.CurrentActivity
{
    public class CrossCurrentActivity
    {
        public static CrossCurrentActivity Current { get; } = new CrossCurrentActivity();

        public global::Android.App.Activity Activity { get; set; }
    }
}
