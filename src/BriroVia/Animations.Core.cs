using Resources;

namespace BriroVia
{
	internal partial class Animations
	{
		/// <summary>
		/// Keys, object names and states of the cooking, light-switch, wheel, flag, watering-can and blanket animations
		/// (Animations.2.cs); each is its member name with the first letter lower-cased, as the handler names are.
		/// </summary>
		internal static class Strings
		{
			public static readonly string Cooked = "cooked";
			public static readonly string Progress = "progress";
			public static readonly string RawEgg = "rawEgg";
			public static readonly string Cook = "cook";
			public static readonly string Lightswitch = "lightswitch";
			public static readonly string Lightswitch2 = "lightswitch2";
			public static readonly string Light = "light";
			public static readonly string Off = "off";
			public static readonly string On = "on";
			public static readonly string Boolob = "boolob";
			public static readonly string Vector = "vector";
			public static readonly string Steering = "steering";
			public static readonly string Direction = "direction";
			public static readonly string Dunes = "dunes";
			public static readonly string Orientation = "orientation";
			public static readonly string Water_ps = "water_ps";
			public static readonly string Pot = "pot";
			public static readonly string Dirt = "dirt";
			public static readonly string Growth = "growth";
			public static readonly string Parent = "parent";
			public static readonly string Floor = "floor";
			public static readonly string Right = "right";
			public static readonly string Left = "left";
			public static readonly string Middle = "middle";
			public static readonly string Image_path = "image_path";
		}

		/// <summary>
		/// Keys of the falling animation (DHObjects/animations.cs); Y is the resting depth the Snowball animation keeps in #16322.
		/// </summary>
		internal static class DHstrings
		{
			public static string Y => ResourceDecoder.ReadResourceString(16322);
		}

		/// <summary>
		/// Keys of the rope animation (ObroVia/Scripts/Animation/Animations.cs): the mouse joint is the one Rope_init keeps
		/// on the rope's end in #15310, the angle the holder's #10988; the others are their member names.
		/// </summary>
		internal static class Keys
		{
			public static readonly string ropeb = "ropeb";
			public static readonly string plug = "plug";
			public static readonly string wall = "wall";
			public static string mouseJoint => ResourceDecoder.ReadResourceString(15310);
			public static string angle => ResourceDecoder.ReadResourceString(10988);
		}
	}
}
