namespace FeedStates
{
	// What FrameGrabber.Decode / Feed report after taking a piece of the video.
	public enum PlaybackState
	{
		Ready,
		FrameReady,
		Failed
	}
}
