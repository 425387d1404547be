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
        // A stream's size and cropping, as a sequence parameter set gives them; not changed once made, so one can be shared.
        class Headers
        {
            public uint WidthInMbs, HeightInMbs;
            public bool Cropping;
            public uint CropLeft, CropWidth, CropTop, CropHeight;
        }

        class Decoder
        {
            public Headers Stream = new Headers();
            // The last sequence parameter set read (null until one is); it becomes the stream's at the first slice after it.
            public Headers Sps;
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
            d.Stream = new Headers();
            d.Sps = null;
        }

        /// <summary>
        /// Reads the next NAL unit of an Annex B byte stream (after its 00 00 01 start code) and returns, as h264bsdDecode:
        /// 0 (the unit is read, nothing to show: a parameter set, SEI, a further slice of the same picture), 1 (a picture is out:
        /// the first slice of a picture), 2 (the headers are ready: the first slice after a sequence parameter set, which is not
        /// taken, so the next call reads it), 3 (an error: nothing to read, a slice before any sequence parameter set, or a
        /// sequence parameter set that can't be read). readBytes is how many bytes were taken, up to the next start code.
        /// </summary>
        public static uint Decode(IntPtr decoder, IntPtr byteStrm, uint len, uint picId, out uint readBytes)
        {
            Decoder d = Of(decoder);
            readBytes = 0;
            if (len == 0)
                return 3;
            ReadOnlySpan<byte> b;
            unsafe
            {
                b = new ReadOnlySpan<byte>((void*)byteStrm, (int)len);
            }

            int start = StartCodeEnd(b, 0);
            if (start < 0)
                start = 0;
            int next = StartCodeEnd(b, start);
            int end = next < 0 ? b.Length : next - 3;
            while (next >= 0 && end > start && b[end - 1] == 0)
                end--;
            uint taken = (uint)(next < 0 ? b.Length : end);
            if (start >= end)
            {
                readBytes = taken;
                return 0;
            }

            int type = b[start] & 0x1F;
            if (type == 7)
            {
                readBytes = taken;
                return ReadSps(d, new BitReader(b.Slice(start, end - start).ToArray())) ? 0u : 3u;
            }
            if (type == 1 || type == 5)
            {
                if (d.Sps != null && (d.Stream.WidthInMbs != d.Sps.WidthInMbs || d.Stream.HeightInMbs != d.Sps.HeightInMbs || d.Stream.WidthInMbs == 0))
                {
                    d.Stream = d.Sps;
                    return 2;
                }
                readBytes = taken;
                if (d.Stream.WidthInMbs == 0)
                    return 3;
                return new BitReader(b.Slice(start, end - start).ToArray()).Ue() == 0 ? 1u : 0u;
            }
            readBytes = taken;
            return 0;
        }

        // The index just past the next 00 00 01 at or after from; -1 when there is none.
        static int StartCodeEnd(ReadOnlySpan<byte> b, int from)
        {
            for (int i = from; i + 2 < b.Length; i++)
            {
                if (b[i] == 0 && b[i + 1] == 0 && b[i + 2] == 1)
                    return i + 3;
            }
            return -1;
        }

        // seq_parameter_set_rbsp (H.264 7.3.2.1.1) up to the frame cropping; 4:2:0 crop units.
        static bool ReadSps(Decoder d, BitReader r)
        {
            int profile = r.Bits(8);
            r.Bits(16);
            r.Ue();
            if (profile == 100 || profile == 110 || profile == 122 || profile == 244 || profile == 44 || profile == 83
                || profile == 86 || profile == 118 || profile == 128 || profile == 138 || profile == 139 || profile == 134 || profile == 135)
            {
                int chroma = r.Ue();
                if (chroma == 3)
                    r.Bits(1);
                r.Ue();
                r.Ue();
                r.Bits(1);
                if (r.Bits(1) == 1)
                {
                    for (int i = 0; i < (chroma == 3 ? 12 : 8); i++)
                    {
                        if (r.Bits(1) == 0)
                            continue;
                        int last = 8, next = 8;
                        for (int j = 0; j < (i < 6 ? 16 : 64) && next != 0; j++)
                        {
                            next = (last + r.Se() + 256) % 256;
                            if (next != 0)
                                last = next;
                        }
                    }
                }
            }
            r.Ue();
            int pocType = r.Ue();
            if (pocType == 0)
            {
                r.Ue();
            }
            else if (pocType == 1)
            {
                r.Bits(1);
                r.Se();
                r.Se();
                int n = r.Ue();
                for (int i = 0; i < n; i++)
                    r.Se();
            }
            r.Ue();
            r.Bits(1);
            int widthInMbs = r.Ue() + 1;
            int heightInMapUnits = r.Ue() + 1;
            int frameMbsOnly = r.Bits(1);
            if (frameMbsOnly == 0)
                r.Bits(1);
            r.Bits(1);
            bool cropping = r.Bits(1) == 1;
            int left = 0, right = 0, top = 0, bottom = 0;
            if (cropping)
            {
                left = r.Ue();
                right = r.Ue();
                top = r.Ue();
                bottom = r.Ue();
            }
            if (r.Overrun)
                return false;
            int heightInMbs = heightInMapUnits * (2 - frameMbsOnly);
            d.Sps = new Headers
            {
                WidthInMbs = (uint)widthInMbs,
                HeightInMbs = (uint)heightInMbs,
                Cropping = cropping,
                CropLeft = (uint)(2 * left),
                CropWidth = (uint)(16 * widthInMbs - 2 * (left + right)),
                CropTop = (uint)(2 * (2 - frameMbsOnly) * top),
                CropHeight = (uint)(16 * heightInMbs - 2 * (2 - frameMbsOnly) * (top + bottom))
            };
            return true;
        }

        // Reads the bits of a NAL unit's payload (the unit after its header byte), skipping its emulation prevention bytes (00 00 03).
        class BitReader
        {
            readonly byte[] b;
            readonly int end;
            int pos = 1, bit, zeros;
            public bool Overrun;

            public BitReader(byte[] unit)
            {
                b = unit;
                end = unit.Length;
            }

            int Bit()
            {
                if (bit == 0)
                {
                    if (zeros >= 2 && pos < end && b[pos] == 3)
                    {
                        pos++;
                        zeros = 0;
                    }
                    if (pos >= end)
                    {
                        Overrun = true;
                        return 0;
                    }
                    zeros = b[pos] == 0 ? zeros + 1 : 0;
                }
                int v = (b[pos] >> (7 - bit)) & 1;
                if (++bit == 8)
                {
                    bit = 0;
                    pos++;
                }
                return v;
            }

            public int Bits(int n)
            {
                int v = 0;
                for (int i = 0; i < n; i++)
                    v = (v << 1) | Bit();
                return v;
            }

            public int Ue()
            {
                int zeroBits = 0;
                while (Bit() == 0 && !Overrun && zeroBits < 32)
                    zeroBits++;
                return (int)((1u << zeroBits) - 1 + (uint)Bits(zeroBits));
            }

            public int Se()
            {
                int k = Ue();
                return (k & 1) == 1 ? (k + 1) / 2 : -(k / 2);
            }
        }

        public static uint GetWidthInBlocks(IntPtr decoder)
        {
            return Of(decoder).Stream.WidthInMbs;
        }

        public static uint GetHeightInBlocks(IntPtr decoder)
        {
            return Of(decoder).Stream.HeightInMbs;
        }

        public static void GetCropInfo(IntPtr decoder, out uint croppingFlag, out uint leftOffset, out uint width, out uint topOffset, out uint height)
        {
            Headers h = Of(decoder).Stream;
            croppingFlag = h.Cropping ? 1u : 0u;
            leftOffset = h.CropLeft;
            width = h.CropWidth;
            topOffset = h.CropTop;
            height = h.CropHeight;
        }

        /// <summary>The current frame as ARGB ints, width×height of the stream; IntPtr.Zero before the stream's headers.</summary>
        public static IntPtr GetArgbFrame(IntPtr decoder, out uint picId, out uint isIdrPic, out uint numErrMbs)
        {
            picId = isIdrPic = numErrMbs = 0;
            Decoder d = Of(decoder);
            int pixels = (int)(d.Stream.WidthInMbs * 16 * d.Stream.HeightInMbs * 16);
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
            int luma = (int)(d.Stream.WidthInMbs * 16 * d.Stream.HeightInMbs * 16);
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
