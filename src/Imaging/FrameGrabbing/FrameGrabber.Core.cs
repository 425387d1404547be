namespace Imaging.FrameGrabbing
{
    using System;
    using System.Runtime.InteropServices;
    using FeedStates;
    using NativeInterop;

    internal partial class FrameGrabber
    {
        /// <summary>
        /// Feed, for a caller that gives the data's end (its whole length) rather than the bytes from offset on.
        /// </summary>
        public PlaybackState Decode(byte[] data, int offset, int length, out int consumed)
        {
            return this.Feed(data, offset, length - offset, out consumed);
        }

        /// <summary>
        /// Hands the decoder the video from offset on (length bytes) until it has something to say: Ready when the stream's
        /// headers are read (its size is known), FrameReady when a picture came out, Failed when it can't read the stream
        /// or the bytes ran out first. consumed is how many bytes it took.
        /// </summary>
        public PlaybackState Feed(byte[] data, int offset, int length, out int consumed)
        {
            consumed = 0;
            GCHandle pinned = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                while (consumed < length)
                {
                    uint read;
                    IntPtr stream = pinned.AddrOfPinnedObject() + offset + consumed;
                    uint result = FrameGrabberNative.Decode(this.handle.Handle, stream, (uint)(length - consumed), 0, out read);
                    consumed += (int)read;
                    switch (result)
                    {
                        case 0x0:
                            continue;
                        case 0x1:
                            return PlaybackState.FrameReady;
                        case 0x2:
                            return PlaybackState.Ready;
                        default:
                            return PlaybackState.Failed;
                    }
                }
                return PlaybackState.Failed;
            }
            finally
            {
                pinned.Free();
            }
        }
    }
}
