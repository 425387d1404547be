using Xunit;

namespace BriroVia.Tests
{
	public class StartTests
	{
		[Fact]
		public void TheAppStartsToItsHomeSceneWithTheMenuAndTheWorldInside()
		{
			var app = AppRun.Start();
			string dump = app.Run("dump");

			Assert.StartsWith("CocosSharp.CCScene", dump);
			Assert.Contains("Game.HomeScene.HomeLayer", dump);
			// The world (the rooms and the room being played) stands inside the GameScene's content layer.
			Assert.Contains("HomeLayout.Scenes.RoomLayer", dump);
			Assert.Contains("Game.Levels.PlayLayer", dump);
			// The menu's play button.
			Assert.Contains("GameSprites.SkewSprite \"arrowright.png\" at (260, 380) size 80x80 visible=yes", dump);
			Assert.DoesNotContain("exception", app.Run("log").ToLowerInvariant());
		}
	}
}
