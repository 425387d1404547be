namespace GridPositions
{
	// A room's place on the house grid (Room2.FindPosition).
	public struct GridPosition
	{
		public int X;
		public int Y;
	}
}
