namespace Easing
{
	// Options of SceneNode.RunAnimationCore, laid out as UIKit's UIViewAnimationOptions: flags in the low bits and a
	// two-bit curve field (bits 16-17) that SceneNode reads with `options & CurveLinear`. The tween names of the sibling
	// versions stand for the curve closest to them.
	[System.Flags]
	public enum EaseType : uint
	{
		None = 0,
		AllowUserInteraction = 1 << 1,
		Repeat = 1 << 3,
		Autoreverse = 1 << 4,

		CurveEaseInOut = 0 << 16,
		CurveEaseIn = 1 << 16,
		CurveEaseOut = 2 << 16,
		CurveLinear = 3 << 16,

		// a modifier that leaves the curve as it is (`EaseIn | Quadratic`)
		Quadratic = 1 << 20,

		Linear = CurveLinear,
		linear = CurveLinear,
		LinearInOut = CurveLinear,

		EaseIn = CurveEaseIn,
		QuadIn = CurveEaseIn,
		QuartIn = CurveEaseIn,
		easeInSine = CurveEaseIn,

		EaseOut = CurveEaseOut,
		Out = CurveEaseOut,
		QuadOut = CurveEaseOut,
		ExponentialOut = CurveEaseOut,
		EaseOutBounce = CurveEaseOut,
		Bounce = CurveEaseOut,

		EaseInOut = CurveEaseInOut,
		InOut = CurveEaseInOut,
		QuadInOut = CurveEaseInOut,
		CubicInOut = CurveEaseInOut,
		SineInOut = CurveEaseInOut,
		QuartInOut = CurveEaseInOut,

		// there and back again
		PingPong = CurveEaseInOut | Autoreverse,
		Shake = CurveLinear | Autoreverse,
		ShakeRepeat = CurveLinear | Autoreverse | Repeat
	}
}
