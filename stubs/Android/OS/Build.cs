// Stand-in for Xamarin.Android's Android.OS: the device build (SDK level from the host), bundles, parcel file descriptors.
namespace Android.OS
{
    public class Build : Java.Lang.Object
    {
        public static string Model
        {
            get { return StandIns.AndroidSystem.Model; }
        }

        public static string Manufacturer
        {
            get { return StandIns.AndroidSystem.Manufacturer; }
        }

        public class VERSION : Java.Lang.Object
        {
            public static BuildVersionCodes SdkInt
            {
                get { return (BuildVersionCodes)StandIns.HostEnvironment.SdkInt; }
            }
        }
    }

    public enum BuildVersionCodes
    {
        Kitkat = 19,
        Lollipop = 21,
        O = 26,
        P = 28
    }

    public sealed class Bundle : Java.Lang.Object
    {
    }

    /// <summary>A file opened through a content provider.</summary>
    public class ParcelFileDescriptor : Java.Lang.Object
    {
        internal ParcelFileDescriptor(Java.IO.FileDescriptor fd)
        {
            FileDescriptor = fd;
        }

        public Java.IO.FileDescriptor FileDescriptor { get; }

        public void Close()
        {
        }
    }
}
