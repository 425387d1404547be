/*
 * Lets the media wrapper drive any playback backend the same way: loading a file, volume,
 * position, looping, play, stop and release.
 */
using System;
using BufferedMedia;

namespace Audio
{
    internal interface IAudioPlayer
    {
        #region Property
        float Volume { get; set; }
        float NumberOfLoops { get; set; }
        bool EnableRate { get; set; }
        bool IsPlaying { get; }
        void LoadFile(String path);
        float CurrentTime { get; set; }
        float Duration { get; }
        #endregion
        #region Method
        void Play();
        void Stop();
        void Release();
        /// <summary>
        /// Write-only hook with an empty default body, so an implementer that doesn't supply its
        /// own setter drops the listener.
        /// </summary>
        Action<BufferedMediaExo> readyListener { set { } }
        #endregion
    }
}
