namespace Imaging.FrameGrabbing
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using Microsoft.AppCenter.Crashes;
    using NativeInterop;
    using Resources;

    internal partial class FrameGrabber
    {
        private HandleRef handle;
        internal static FrameGrabber Instance;

        public FrameGrabber()
        {
            this.handle = new HandleRef(this, FrameGrabberNative.Create());
            FrameGrabberNative.Initialize(this.handle.Handle, 0);
        }

        public byte[] ReadFrameBytes()
        {
            uint a, b, c;
            System.IntPtr p = FrameGrabberNative.GetYuvFrame(this.handle.Handle, out a, out b, out c);
            int n = this.GetFrameWidth() * this.GetFrameHeight() * 0x3 / 0x2;
            byte[] destination = new byte[n];
            Marshal.Copy(p, destination, 0, n);
            return destination;
        }

        public int[] GetFrameBuffer()
        {
            int[] buffer = new int[this.GetFrameWidth() * this.GetFrameHeight()];
            this.TryCopyFrame(ref buffer);
            return buffer;
        }

        public bool TryCopyFrame(ref int[] buffer)
        {
            IntPtr frame = FrameGrabberNative.GetArgbFrame(this.handle.Handle, out _, out _, out _);
            int size = this.GetFrameWidth() * this.GetFrameHeight();
            if (frame == System.IntPtr.Zero)
            {
                return false;
            }
            try
            {
                Marshal.Copy(frame, buffer, 0, size);
            }
            catch (System.Exception e)
            {
                var dictionary = new Dictionary<string, string>();
                dictionary.Add(ResourceDecoder.ReadResourceString(0), size.ToString());
                dictionary.Add(ResourceDecoder.ReadResourceString(16), frame.ToString());
                dictionary.Add(ResourceDecoder.ReadResourceString(26), buffer.ToString());
                IDictionary<string, string> properties = dictionary;
                if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.Lollipop)
                {
                    Crashes.TrackError(e, properties, System.Array.Empty<ErrorAttachmentLog>());
                }
                return false;
            }
            return true;
        }

        public int GetFrameWidth()
        {
            return (int) FrameGrabberNative.GetWidthInBlocks(this.handle.Handle) * 0x10;
        }

        public int GetFrameHeight()
        {
            return (int) FrameGrabberNative.GetHeightInBlocks(this.handle.Handle) * 0x10;
        }

        public CropRegion GetCropRegion()
        {
            FrameGrabberNative.GetCropInfo(this.handle.Handle, out uint valid, out uint top, out uint right, out uint left, out uint bottom);
            return new CropRegion(valid > 0x0, (int) left, (int) top, (int) right, (int) bottom);
        }

        internal static bool IsInstanceNull()
        {
            return Instance == null;
        }

        internal static FrameGrabber GetInstance()
        {
            return Instance;
        }

        internal struct CropRegion
        {
            public bool IsValid;
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
            internal static object SharedState;

            public CropRegion(bool isValid, int left, int top, int right, int bottom)
            {
                IsValid = isValid;
                Left = left;
                Top = top;
                Right = right;
                Bottom = bottom;
            }

            internal static bool IsSharedStateNull()
            {
                return SharedState == null;
            }

            internal static object GetSharedState()
            {
                return SharedState;
            }
        }
    }

}
namespace ResourceIds
{
    using System;
    using System.CodeDom.Compiler;
    using Android.Runtime;
    using Android.Animation;
    using Android.Views;
    using Android.Widget;

    [GeneratedCode("Xamarin.Android.Build.Tasks", "1.0.0.0")]
    internal class Resources2
    {
        static Resources2()
        {
            ResourceIdManager.UpdateIdValues();
        }
        public static void EnsureLoaded () {}
        public Resources2()
        {
        }

        internal class AttrIds
        {
            static AttrIds()
            {
                ResourceIdManager.UpdateIdValues();
            }
            private AttrIds()
            {
            }
        }

        internal class ColorIds
        {
            static ColorIds()
            {
                ResourceIdManager.UpdateIdValues();
            }
            private ColorIds()
            {
            }
        }

        internal class DimenIds
        {
            static DimenIds()
            {
                ResourceIdManager.UpdateIdValues();
            }
            private DimenIds()
            {
            }
        }

        internal class DrawableIds
        {
            static DrawableIds()
            {
                ResourceIdManager.UpdateIdValues();
            }
            private DrawableIds()
            {
            }
        }

        internal class IdIds
        {
            static IdIds()
            {
                ResourceIdManager.UpdateIdValues();
            }
            private IdIds()
            {
            }
        }

        internal class LayoutIds
        {
            static LayoutIds()
            {
                ResourceIdManager.UpdateIdValues();
            }
            private LayoutIds()
            {
            }
        }

        internal class MipmapIds
        {
            static MipmapIds()
            {
                ResourceIdManager.UpdateIdValues();
            }
            private MipmapIds()
            {
            }
        }

        internal class StringIds
        {
            static StringIds()
            {
                ResourceIdManager.UpdateIdValues();
            }
            private StringIds()
            {
            }
        }

        internal class StyleIds
        {
            static StyleIds()
            {
                ResourceIdManager.UpdateIdValues();
            }
            private StyleIds()
            {
            }
        }

        internal class IntegerIds
        {
            static IntegerIds()
            {
                ResourceIdManager.UpdateIdValues();
            }
            private IntegerIds()
            {
            }
        }

        internal class StyleableIds
        {
            public static int[] PrimaryAttrIds;
            public static int[] SecondaryAttrIds;
            public static int[] ThirdAttrIds;
            public static int[] FourthAttrIds;
            public static int[] FifthAttrIds;
            public static int[] SixthAttrIds;
            public static int[] SeventhAttrIds;
            internal static StyleableIds Instance;

            static StyleableIds()
            {
                PrimaryAttrIds = new int[] { 16843173, 16843551, 2130771968 };
                SecondaryAttrIds = new int[] { 2130771980, 2130771987 };
                ThirdAttrIds = new int[] { 16842931, 2130771981, 2130771982, 2130771983, 2130771984, 2130771985, 2130771986 };
                FourthAttrIds = new int[] { 2130771971, 2130771972, 2130771973, 2130771974, 2130771975, 2130771976 };
                FifthAttrIds = new int[] { 16844082, 16844083, 16844095, 16844143, 16844144, 2130771970, 2130771977, 2130771978, 2130771979, 2130771988 };
                SixthAttrIds = new int[] { 16843165, 16843166, 16843169, 16843170, 16843171, 16843172, 16843265, 16843275, 16844048, 16844049, 16844050, 16844051 };
                SeventhAttrIds = new int[] { 16843173, 16844052 };
                Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            private StyleableIds()
            {
            }
            internal static bool IsInstanceNull() { return Instance == null; }
            internal static StyleableIds GetInstance() { return Instance; }
        }

        internal class XmlIds
        {
            static XmlIds()
            {
                ResourceIdManager.UpdateIdValues();
            }
            private XmlIds()
            {
            }
        }

    }

}

namespace Startup
{
    using Android.App;
    using Android.Content;
    using Android.Runtime;
    using Android.Views;
    using Android.Widget;
    using Android.OS;
    [Activity(Label = "BriroVia Hospital", MainLauncher = true, Icon = "@mipmap/ic_launcher", RoundIcon = "@mipmap/ic_launcher", Theme = "@style/Theme.Splash", AlwaysRetainTaskState = true, LaunchMode = Android.Content.PM.LaunchMode.SingleInstance, ScreenOrientation = Android.Content.PM.ScreenOrientation.SensorLandscape, ConfigurationChanges = Android.Content.PM.ConfigChanges.Keyboard | Android.Content.PM.ConfigChanges.KeyboardHidden | Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize)]
    internal class MainActivity : GameHost.MainActivity
    {
      
    }
}

namespace ProviderSetup
{
    using Android.App;
    using Android.Content;
    using Launcher;
    [IntentFilter(new string[] { "com.brirovia.hospital.SETUP_PROVIDER_ACTIVITY" }, Categories = new string[] { "android.intent.category.DEFAULT" })]
    [Activity(Label = "My BriroVia Hospital Setup", MainLauncher = false, Name = "com.brirovia.hospital.SetupProviderActivity", Icon = "@mipmap/ic_launcher", Theme = "@android:style/Theme.NoDisplay", AlwaysRetainTaskState = true, ExcludeFromRecents = true, NoHistory = true)]
    internal class SetupProviderActivity : RedirectActivity
    {
        
    }
}
