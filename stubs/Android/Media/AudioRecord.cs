// Stand-in for Xamarin.Android's Android.Media.AudioRecord: the host's device has no microphone, so a recorder never initializes.
namespace Android.Media
{
    public class AudioRecord : Java.Lang.Object
    {
        public AudioRecord(AudioSource audioSource, int sampleRateInHz, ChannelIn channelConfig, Encoding audioFormat, int bufferSizeInBytes)
        {
        }

        /// <summary>AudioRecord.ERROR (-1): no input device can record in any format.</summary>
        public static int GetMinBufferSize(int sampleRateInHz, ChannelIn channelConfig, Encoding audioFormat)
        {
            return -1;
        }

        public virtual State State
        {
            get { return State.Uninitialized; }
        }

        public virtual RecordState RecordingState
        {
            get { return RecordState.Stopped; }
        }

        public virtual void StartRecording()
        {
            throw new Java.Lang.IllegalStateException("startRecording() called on an uninitialized AudioRecord.");
        }

        public virtual void Release()
        {
        }
    }

    public enum AudioSource
    {
        Default = 0
    }

    public enum ChannelIn
    {
        Stereo = 12,
        Mono = 16
    }

    public enum Encoding
    {
        Pcm16bit = 2,
        Pcm8bit = 3
    }

    public enum State
    {
        Uninitialized = 0,
        Initialized = 1
    }

    public enum RecordState
    {
        Stopped = 1,
        Recording = 3
    }
}
