namespace TouchEvents
{
	// The touch events a TouchSprite calls its handlers for (UIKit's UIControlEvents names).
	public enum AnimationOptions
	{
		TouchDown,
		TouchUpInside,
		TouchUpOutside
	}
}
