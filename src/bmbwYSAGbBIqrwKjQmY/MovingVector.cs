namespace MovingVectors
{
	// The mean velocity of a dragged object over its position trail (DHObject.MovingVector): p4jGGAXmER is x, WCyGTtMhuT is y.
	public class MovingVector
	{
		public double p4jGGAXmER;
		public double WCyGTtMhuT;
	}
}
