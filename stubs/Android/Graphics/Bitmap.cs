// Stand-in for Xamarin.Android's Android.Graphics.Bitmap: pixels in rows, copied into a byte buffer.
using System;

namespace Android.Graphics
{
    public class Bitmap : Java.Lang.Object
    {
        readonly byte[] pixels;

        internal Bitmap(int width, int height, int rowBytes, byte[] pixels)
        {
            Width = width;
            Height = height;
            RowBytes = rowBytes;
            this.pixels = pixels;
        }

        public int Width { get; }

        public int Height { get; }

        public int RowBytes { get; }

        /// <summary>Copies the pixels into the buffer at its position and moves past them.</summary>
        public void CopyPixelsToBuffer(Java.Nio.Buffer dst)
        {
            if (dst.Data.Length - dst.Position < pixels.Length)
                throw new InvalidOperationException("Buffer not large enough for pixels");
            Array.Copy(pixels, 0, dst.Data, dst.Position, pixels.Length);
            dst.Position += pixels.Length;
        }
    }
}
