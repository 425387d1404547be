using Android.Media;
using AudioTracks;

namespace SoundListeners
{
    /// <summary>
    /// Starts playback of the owning track as soon as the sound pool has finished loading it.
    /// </summary>
    internal class LoadCompleteListener : Java.Lang.Object, SoundPool.IOnLoadCompleteListener
    {
        public IAudioTrack Owner;

        public LoadCompleteListener()
        {
        }

        public void OnLoadComplete(SoundPool soundPool, int sampleId, int status)
        {
            // This runs for every completed load of the pool, whatever the sample ID or status.
            Owner.Play();
        }
    }
}
