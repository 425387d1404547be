namespace Drawing
{
	// A colour with float channels from 0 to 1, as SpriteNode builds its tints.
	public struct TintColor
	{
		public float R;
		public float G;
		public float B;
		public float A;
	}
}
