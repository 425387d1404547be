// Stand-in for Xamarin.Android's Android.Util.DisplayMetrics: the screen's size in pixels and its density.
namespace Android.Util
{
    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels;
        public int HeightPixels;
        public float Xdpi;
        public float Ydpi;

        public DisplayMetrics()
        {
        }
    }
}
