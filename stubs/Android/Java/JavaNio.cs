// Stand-in for Xamarin.Android's Java.Nio: the byte buffer a bitmap's pixels are copied into.
using System;

namespace Java.Nio
{
    public abstract class Buffer : Java.Lang.Object
    {
        internal byte[] Data;
        internal int Position;
    }

    public class ByteBuffer : Buffer
    {
        public static ByteBuffer Allocate(int cap)
        {
            return new ByteBuffer { Data = new byte[cap] };
        }

        public ByteBuffer Rewind()
        {
            Position = 0;
            return this;
        }

        /// <summary>Copies dst.Length bytes from the current position into dst and moves past them.</summary>
        public ByteBuffer Get(byte[] dst)
        {
            if (Data.Length - Position < dst.Length)
                throw new InvalidOperationException("BufferUnderflowException");
            Array.Copy(Data, Position, dst, 0, dst.Length);
            Position += dst.Length;
            return this;
        }
    }
}
