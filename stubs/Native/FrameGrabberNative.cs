// Stands in for NativeInterop.FrameGrabberNative: the P/Invoke bindings of the app's native H.264 software decoder (not served); its frames are blank.
using System;
using System.Runtime.InteropServices;

namespace NativeInterop
{
    /// <summary>
    /// One decoder per handle (what Create gives). The stream's size, in 16×16 macroblocks, and its cropping are those of the
    /// stream's headers once the decoder has read them; until then they are 0 and no frame comes out (IntPtr.Zero).
    /// A frame has the stream's size and is blank: opaque black ARGB (one int a pixel), or black YUV 4:2:0.
    /// The decoder owns the frame memory; the caller copies it out.
    /// </summary>
    public static class FrameGrabberNative
    {
        class Decoder
        {
            public uint WidthInMbs, HeightInMbs;
            public bool Cropping;
            public uint CropLeft, CropWidth, CropTop, CropHeight;
            public IntPtr Argb, Yuv;
            public int ArgbPixels, YuvBytes;
        }

        static Decoder Of(IntPtr handle)
        {
            return (Decoder)GCHandle.FromIntPtr(handle).Target;
        }

        public static IntPtr Create()
        {
            return GCHandle.ToIntPtr(GCHandle.Alloc(new Decoder()));
        }

        /// <summary>Starts the decoder afresh: no stream headers read yet.</summary>
        public static void Initialize(IntPtr decoder, int noOutputReordering)
        {
            Decoder d = Of(decoder);
            d.WidthInMbs = d.HeightInMbs = 0;
            d.Cropping = false;
            d.CropLeft = d.CropWidth = d.CropTop = d.CropHeight = 0;
        }

        public static uint GetWidthInBlocks(IntPtr decoder)
        {
            return Of(decoder).WidthInMbs;
        }

        public static uint GetHeightInBlocks(IntPtr decoder)
        {
            return Of(decoder).HeightInMbs;
        }

        public static void GetCropInfo(IntPtr decoder, out uint croppingFlag, out uint leftOffset, out uint width, out uint topOffset, out uint height)
        {
            Decoder d = Of(decoder);
            croppingFlag = d.Cropping ? 1u : 0u;
            leftOffset = d.CropLeft;
            width = d.CropWidth;
            topOffset = d.CropTop;
            height = d.CropHeight;
        }

        /// <summary>The current frame as ARGB ints, width×height of the stream; IntPtr.Zero before the stream's headers.</summary>
        public static IntPtr GetArgbFrame(IntPtr decoder, out uint picId, out uint isIdrPic, out uint numErrMbs)
        {
            picId = isIdrPic = numErrMbs = 0;
            Decoder d = Of(decoder);
            int pixels = (int)(d.WidthInMbs * 16 * d.HeightInMbs * 16);
            if (pixels == 0)
                return IntPtr.Zero;
            if (d.ArgbPixels != pixels)
            {
                if (d.Argb != IntPtr.Zero)
                    Marshal.FreeHGlobal(d.Argb);
                d.Argb = Marshal.AllocHGlobal(pixels * 4);
                int[] black = new int[pixels];
                Array.Fill(black, unchecked((int)0xFF000000));
                Marshal.Copy(black, 0, d.Argb, pixels);
                d.ArgbPixels = pixels;
            }
            return d.Argb;
        }

        /// <summary>The current frame as YUV 4:2:0 planes (width×height luma bytes, then the two quarter-size chroma planes); IntPtr.Zero before the stream's headers.</summary>
        public static IntPtr GetYuvFrame(IntPtr decoder, out uint picId, out uint isIdrPic, out uint numErrMbs)
        {
            picId = isIdrPic = numErrMbs = 0;
            Decoder d = Of(decoder);
            int luma = (int)(d.WidthInMbs * 16 * d.HeightInMbs * 16);
            if (luma == 0)
                return IntPtr.Zero;
            int bytes = luma * 3 / 2;
            if (d.YuvBytes != bytes)
            {
                if (d.Yuv != IntPtr.Zero)
                    Marshal.FreeHGlobal(d.Yuv);
                d.Yuv = Marshal.AllocHGlobal(bytes);
                byte[] black = new byte[bytes];
                Array.Fill(black, (byte)128, luma, bytes - luma);
                Marshal.Copy(black, 0, d.Yuv, bytes);
                d.YuvBytes = bytes;
            }
            return d.Yuv;
        }
    }
}
