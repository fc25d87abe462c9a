// Stand-ins for Android namespaces the Android head imports but takes nothing from
// (Android.Media, Android.Graphics.Drawables): they only need to exist.
namespace Android.Media
{
    internal static class Placeholder { }
}

namespace Android.Graphics.Drawables
{
    internal static class Placeholder { }
}
