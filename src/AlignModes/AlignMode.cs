namespace AlignModes
{
	// How TouchSprite.SetPage / PageFlipper.SetPage place the page's sprite.
	public enum AlignMode
	{
		None,
		Normal,
		Center
	}
}
