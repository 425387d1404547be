// Stand-in for Xamarin.Android's Android.Content.Res asset access: the app's assets are the files under StandIns.HostEnvironment.AssetsRoot.
using System.IO;
using StandIns;

namespace Android.Content.Res
{
    public class AssetManager : Java.Lang.Object
    {
        internal static readonly AssetManager Instance = new AssetManager();

        AssetManager()
        {
        }

        internal static string PathOf(string fileName)
        {
            string path = Path.Combine(HostEnvironment.AssetsRoot, fileName);
            if (!File.Exists(path))
                throw new Java.IO.FileNotFoundException(fileName);
            return path;
        }

        public Stream Open(string fileName)
        {
            return new FileStream(PathOf(fileName), FileMode.Open, FileAccess.Read, FileShare.Read);
        }

        /// <summary>The asset as a stretch of an open file: here the whole asset file, from offset 0.</summary>
        public AssetFileDescriptor OpenFd(string fileName)
        {
            string path = PathOf(fileName);
            return new AssetFileDescriptor(new Java.IO.FileDescriptor(path), new FileInfo(path).Length);
        }
    }

    public class AssetFileDescriptor : Java.Lang.Object
    {
        internal AssetFileDescriptor(Java.IO.FileDescriptor fd, long length)
        {
            FileDescriptor = fd;
            Length = length;
        }

        public Java.IO.FileDescriptor FileDescriptor { get; }

        public long StartOffset
        {
            get { return 0; }
        }

        public long Length { get; }

        public void Close()
        {
        }
    }

    public class Resources : Java.Lang.Object
    {
        internal static readonly Resources Instance = new Resources();

        Resources()
        {
        }

        /// <summary>The device's locale (StandIns.AndroidSystem) and the size class of the host's screen in dp (160 dpi: dp = pixels).</summary>
        public Configuration Configuration
        {
            get
            {
                float scale = 160f / Android.Views.Display.Dpi;
                float longSide = System.Math.Max(HostScreen.Width, HostScreen.Height) * scale;
                float shortSide = System.Math.Min(HostScreen.Width, HostScreen.Height) * scale;
                ScreenLayout size = longSide >= 960 && shortSide >= 720 ? ScreenLayout.SizeXlarge
                    : longSide >= 640 && shortSide >= 480 ? ScreenLayout.SizeLarge
                    : longSide >= 470 && shortSide >= 320 ? ScreenLayout.SizeNormal : ScreenLayout.SizeSmall;
                return new Configuration
                {
                    Locale = new Java.Util.Locale(AndroidSystem.Language, AndroidSystem.Country),
                    ScreenLayout = size
                };
            }
        }
    }

    public class Configuration : Java.Lang.Object
    {
        public Java.Util.Locale Locale;
        public ScreenLayout ScreenLayout;
    }

    [System.Flags]
    public enum ScreenLayout
    {
        SizeSmall = 1,
        SizeNormal = 2,
        SizeLarge = 3,
        SizeXlarge = 4,
        SizeMask = 15
    }
}
