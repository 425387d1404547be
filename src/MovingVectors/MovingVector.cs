namespace MovingVectors
{
	// The mean velocity of a dragged object over its position trail (DHObject.MovingVector).
	public class MovingVector
	{
		public double X;
		public double Y;
	}
}
