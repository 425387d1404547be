namespace uMFro8A1vS5ZUhgNHu4
{
	// The touch events a TouchSprite calls its handlers for (UIKit's UIControlEvents names).
	public enum AnimationOptions
	{
		TouchDown,
		TouchUpInside,
		TouchUpOutside
	}
}
