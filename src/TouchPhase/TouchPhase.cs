namespace TouchPhase
{
	// The phase of a finger's touch, as App.Input.TouchTracker keeps it.
	public enum TouchPhase
	{
		Began,
		Moved,
		Ended,
		Cancelled
	}
}
