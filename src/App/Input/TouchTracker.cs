/*
 * Stores one touch's start and previous locations, pressed flag, phase and CCTouch, and maps its
 * screen coordinates into a scene node's local space. The mapping climbs to the root node,
 * converts into its parent space, flips Y, shifts by the root's anchor-scaled size, then converts
 * through the root's first subview. Its serialization overrides write nothing.
 */
using CocosSharp;
using System.Text;

namespace App.Input
{
	internal class TouchTracker : BoxingTypes.ValueBoxer
	{
		protected Scene.SceneNode ParentNode;

		public Scene.SceneNode Target;

		private CCPoint startLocation;

		private CCPoint previousLocation;

		private bool isPressed;

		private TouchPhase.TouchPhase phase;

		private CCTouch touch;

		public CCPoint StartLocation()
		{
			return startLocation;
		}

		public void SetStartLocation(CCPoint a)
		{
			startLocation = a;
		}

		public CCPoint PreviousLocation()
		{
			return previousLocation;
		}

		public void SetPreviousLocation(CCPoint a)
		{
			previousLocation = a;
		}

		public bool IsPressed()
		{
			return isPressed;
		}

		public void SetPressed(bool a)
		{
			isPressed = a;
		}

		public TouchPhase.TouchPhase Phase()
		{
			return phase;
		}

		public void SetPhase(TouchPhase.TouchPhase a)
		{
			phase = a;
		}

		public CCTouch Touch()
		{
			return touch;
		}

		public void SetTouch(CCTouch a)
		{
			touch = a;
		}

		/// <summary>
		/// Returns (0, 0) when no touch is set. Example: parent-space point (100, 50), root
		/// 1024x768 with anchor (0.5, 0.5) and first subview at logical X 512 (offset 0) gives
		/// (612, 334) before the final conversion.
		/// </summary>
		public CCPoint ConvertLocation(Scene.SceneNode a)
		{
			if (Touch() == null)
			{
				return new CCPoint(0f, 0f);
			}
			CCPoint b = Touch().LocationOnScreen;
			Scene.SceneNode c = FindRoot(a);
			CCPoint cCPoint = c.WorldToParentspace(b);
			// The root must have at least one subview; its logical X minus 512 is subtracted from
			// X below.
			float e = c.GetSubviewList()[0].GetLogicalPosition().X - 512f;
			cCPoint = new CCPoint(cCPoint.X + c.GetContentRect().size.Width * ((CCNode)c).AnchorPoint.X - e, -cCPoint.Y + c.GetContentRect().size.Height * ((CCNode)c).AnchorPoint.Y);
			cCPoint = c.GetSubviewList()[0].ConvertPointBetween(cCPoint, a);
			return cCPoint;
		}

		public CCPoint ConvertPreviousLocation(Scene.SceneNode a)
		{
			// Mirrors ConvertLocation using the previous screen location; a touch must already be
			// set.
			CCPoint cCPoint = Touch().PreviousLocationOnScreen;
			Scene.SceneNode c = FindRoot(a);
			CCPoint cCPoint2 = c.WorldToParentspace(cCPoint);
			float e = c.GetSubviewList()[0].GetLogicalPosition().X - 512f;
			cCPoint2 = new CCPoint(cCPoint2.X - e + c.GetContentRect().size.Width * ((CCNode)c).AnchorPoint.X, -cCPoint2.Y + c.GetContentRect().size.Height * ((CCNode)c).AnchorPoint.Y);
			cCPoint2 = c.GetSubviewList()[0].ConvertPointBetween(cCPoint2, a);
			return cCPoint2;
		}

		/// <summary>
		/// Follows GetSceneParent links upward; a node with no parent is its own root.
		/// </summary>
		private static Scene.SceneNode FindRoot(Scene.SceneNode a)
		{
			Scene.SceneNode sceneNode = a;
			while (sceneNode.GetSceneParent() != null)
			{
				sceneNode = sceneNode.GetSceneParent();
			}
			return sceneNode;
		}

		internal override void ToXml(StringBuilder a, int b)
		{
		}

		internal override void ToBinary(BinaryBuffers.BinaryBuffer a)
		{
		}

		internal override void ToASCII(StringBuilder a, int b)
		{
		}

		internal override void ToASCIIGnuStep(StringBuilder a, int b)
		{
		}

		/// <summary>
		/// Any two TouchTracker instances compare equal whatever state they hold.
		/// </summary>
		public override bool Equals(BoxingTypes.ValueBoxer a)
		{
			return a is TouchTracker;
		}

		public TouchTracker()
		{
		}
	}
}
