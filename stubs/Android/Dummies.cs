// Stand-in for Android namespaces that files import and take nothing from (Animation, Preferences, Text.Format, Widget): one type each.
namespace Android.Animation
{
    public class ValueAnimator : Java.Lang.Object
    {
    }
}

namespace Android.Preferences
{
    public class PreferenceManager : Java.Lang.Object
    {
    }
}

namespace Android.Text.Format
{
    public class DateUtils : Java.Lang.Object
    {
    }
}

namespace Android.Widget
{
    public class Toast : Java.Lang.Object
    {
    }
}
