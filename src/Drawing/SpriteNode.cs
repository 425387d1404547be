/*
 * Wraps a CocosSharp sprite in a node that keeps its own frame, content bounds, layer index and
 * opacity, and that can hold a tree of other such nodes. SetContent replaces the inner sprite.
 * SetFrame and SetContentBounds scale that sprite to the bounds and recompute the frame and
 * position. Opacity is stored per node, multiplied by the opacity of each scene node above the
 * tree's root, pushed to the non-node children, then re-applied down the child list. Child nodes
 * are tracked both as CocosSharp children and in an ordered list, each with a back pointer to its
 * parent.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using CocosSharp;
using BriroVia;

namespace Drawing
{
	internal class SpriteNode : CocosSharp.CCNode
	{
		private CocosSharp.CCSprite sprite;

		/// <summary>
		/// Opacity set on this node alone, before any scene opacity is multiplied in; starts at 1.
		/// </summary>
		private float localOpacity;

		/// <summary>
		/// Kept apart from the base Position so it can be read back and re-applied after the frame
		/// or bounds change.
		/// </summary>
		private CocosSharp.CCPoint relativePosition;

		/// <summary>
		/// Scene node given to the constructor. ComputeEffectiveOpacity reads it only on the root
		/// of a node tree.
		/// </summary>
		private Scene.SceneNode sceneNode;

		private BriroVia.CGRect contentBounds;

		private BriroVia.CGRect frame;

		private int layerIndex;

		private object content;

		private bool disposed;

		private SpriteNode linkedNode;

		/// <summary>
		/// Ordered list of child nodes, kept alongside the CocosSharp children. MoveToIndex
		/// reorders it and ApplyLocalOpacity walks it.
		/// </summary>
		private CocosSharp.CCRawList<SpriteNode> childNodes;

		private SpriteNode parentNode;

		private bool locked;

		[System.Runtime.CompilerServices.SpecialName]
		public CocosSharp.CCSprite GetSprite()
		{
			return sprite;
		}

		[System.Runtime.CompilerServices.SpecialName]
		private void SetSprite(CocosSharp.CCSprite a)
		{
			sprite = a;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public object GetContent()
		{
			return content;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public void SetContent(object a)
		{
			this.content = a;
			// The old sprite is disposed below, so its blend function is saved here and copied
			// onto the replacement.
			CocosSharp.CCBlendFunc b = this.GetSprite().BlendFunc;
			this.GetSprite().RemoveFromParent(true);
			this.GetSprite().Dispose();
			if (a is CocosSharp.CCSprite)
			{
				this.SetSprite(new CocosSharp.CCSprite(((CocosSharp.CCSprite)a).Texture, default(System.Nullable<CocosSharp.CCRect>), false));
			}
			else if (a is CocosSharp.CCSpriteFrame)
			{
				this.SetSprite(new CocosSharp.CCSprite((CocosSharp.CCSpriteFrame)a));
			}
			else if (a is Microsoft.Xna.Framework.Graphics.Texture2D)
			{
				this.SetSprite(new CocosSharp.CCSprite(new CocosSharp.CCTexture2D((Microsoft.Xna.Framework.Graphics.Texture2D)a), default(System.Nullable<CocosSharp.CCRect>), false));
			}
			else if (a is CocosSharp.CCTexture2D)
			{
				this.SetSprite(new CocosSharp.CCSprite((CocosSharp.CCTexture2D)a, default(System.Nullable<CocosSharp.CCRect>), false));
			}
			this.GetSprite().BlendFunc = b;
			this.GetSprite().IsAntialiased = true;
			this.GetSprite().FlipY = true;
			base.AddChild(this.GetSprite(), 0);
			this.GetSprite().AnchorPoint = new CocosSharp.CCPoint(0.5f, 0.5f);
			this.ApplyLocalOpacity(this.GetLocalOpacity());
			this.GetSprite().IsOpacityCascaded = true;
			// Offsets the sprite by half the bounds, e.g. bounds of 100x50 put it at (-50,-25).
			this.GetSprite().Position = new CocosSharp.CCPoint(-0.5f * this.GetContentBounds().size.Width, -0.5f * this.GetContentBounds().size.Height);
			// Scaling is skipped while the bounds have a zero dimension, as they do right after
			// construction.
			if (this.GetContentBounds().size.Width > 0f && this.GetContentBounds().size.Height > 0f)
			{
				this.GetSprite().ScaleX = this.GetContentBounds().size.Width / this.GetSprite().ContentSize.Width;
				this.GetSprite().ScaleY = this.GetContentBounds().size.Height / this.GetSprite().ContentSize.Height;
			}
		}

		[System.Runtime.CompilerServices.SpecialName]
		public CocosSharp.CCRawList<SpriteNode> GetChildNodes()
		{
			return childNodes;
		}

		[System.Runtime.CompilerServices.SpecialName]
		private void SetChildNodes(CocosSharp.CCRawList<SpriteNode> a)
		{
			childNodes = a;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public BriroVia.CGRect GetFrame()
		{
			return frame;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public void SetFrame(BriroVia.CGRect a)
		{
			// The frame's midpoint becomes the position, e.g. frame (10,20,100,50) gives (60,45),
			// and its size becomes the content size.
			this.SetRelativePosition(new CocosSharp.CCPoint(BriroVia.CGRect.GetMidX(a), BriroVia.CGRect.GetMidY(a)));
			this.SetContentBounds(new BriroVia.CGRect(this.contentBounds.origin.X, this.contentBounds.origin.Y, a.size.Width, a.size.Height));
			this.frame = a;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public BriroVia.CGRect GetContentBounds()
		{
			return contentBounds;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public void SetContentBounds(BriroVia.CGRect a)
		{
			// The sprite is stretched so its texture fills the bounds: a 50-wide texture in
			// 100-wide bounds gets ScaleX 2.
			contentBounds = a;
			this.GetSprite().ScaleX = a.size.Width / this.GetSprite().ContentSize.Width;
			this.GetSprite().ScaleY = a.size.Height / this.GetSprite().ContentSize.Height;
			// Frame origin is position minus size times anchor: position (60,45), size 100x50 and
			// anchor 0.5 give origin (10,20).
			this.frame = BriroVia.CGRect.Make(this.GetRelativePosition().X - this.contentBounds.size.Width * base.AnchorPoint.X, this.GetRelativePosition().Y - this.contentBounds.size.Height * base.AnchorPoint.Y, this.contentBounds.size.Width, this.contentBounds.size.Height);
			if (this.sceneNode == null)
			{
				this.SetRelativePosition(this.GetRelativePosition());
			}
			else
			{
				// With a scene node, the position is its anchor point inside its content rect,
				// e.g. a 200x100 rect with anchor (0.5,0.5) gives (100,50).
				this.SetRelativePosition(new CocosSharp.CCPoint((this.sceneNode.GetContentRect().size.Width * this.sceneNode.AnchorPoint.X), (this.sceneNode.GetContentRect().size.Height * this.sceneNode.AnchorPoint.Y)));
			}
		}

		[System.Runtime.CompilerServices.SpecialName]
		public int GetLayerIndex()
		{
			return layerIndex;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public void SetLayerIndex(int a)
		{
			// An unchanged index returns early, so the siblings' z-orders are not rebuilt.
			if (layerIndex == a)
			{
				return;
			}
			this.layerIndex = a;
			if (this.Parent is Scene.SceneNode && ((Scene.SceneNode)this.Parent).GetSceneParent() != null)
			{
				((Scene.SceneNode)this.Parent).MarkNeedsRefresh();
				int num = 0;
				// Each sibling gets layer index times 200 plus its place in the list, e.g. layer 2
				// at place 3 gets 403, so layers group first and list order breaks ties.
				foreach (Scene.SceneNode current in ((Scene.SceneNode)this.Parent).GetSceneParent().GetSubviewList())
				{
					current.ZOrder = current.layoutController.layerIndex * 200 + num;
					num++;
				}
			}
			else
			{
				// Without a scene parent, only this node's z-order is set from its layer.
				this.ZOrder = a * 200;
			}
		}

		[System.Runtime.CompilerServices.SpecialName]
		public bool GetHidden()
		{
			return !Visible;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public void SetHidden(bool a)
		{
			this.Visible = !a;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public SpriteNode GetParentNode()
		{
			return parentNode;
		}

		[System.Runtime.CompilerServices.SpecialName]
		private void SetParentNode(SpriteNode a)
		{
			parentNode = a;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public SpriteNode GetLinkedNode()
		{
			return linkedNode;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public void SetLinkedNode(SpriteNode a)
		{
			linkedNode = a;
			// The linked node is set fully opaque before the scene node's overlay is refreshed.
			linkedNode.ApplyLocalOpacity(1f);
			sceneNode.RefreshOverlay();
		}

		[System.Runtime.CompilerServices.SpecialName]
		public bool GetLocked()
		{
			return locked;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public void SetLocked(bool a)
		{
			locked = a;
		}

		public SpriteNode() : base()
		{
			// Sets up a blank sprite and zero bounds. Anchor and position are set after the
			// bounds, so the frame uses the node's anchor as it stood before this constructor
			// changed it.
			this.localOpacity = 1f;
			this.SetSprite(new CocosSharp.CCSprite());
			this.GetSprite().BlendFunc = CocosSharp.CCBlendFunc.NonPremultiplied;
			this.frame = new BriroVia.CGRect(0f, 0f, 0f, 0f);
			this.SetContentBounds(new BriroVia.CGRect(0f, 0f, 0f, 0f));
			this.IgnoreAnchorPointForPosition = false;
			base.AnchorPoint = new CocosSharp.CCPoint(0.5f, 0.5f);
			this.SetRelativePosition(new CocosSharp.CCPoint(0f, 0f));
			this.SetChildNodes(new CocosSharp.CCRawList<SpriteNode>(20, false));
			this.IsOpacityCascaded = true;
			this.GetSprite().IsOpacityCascaded = true;
		}

		public static object CreateInstance()
		{
			return new SpriteNode();
		}

		public SpriteNode(Scene.SceneNode a_0) : this()
		{
			sceneNode = a_0;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public void SetPivot(CocosSharp.CCPoint a)
		{
			// Under a scene node the pivot is set on that scene node, and this node's anchor and
			// sprite offset stay unchanged.
			if (this.Parent is Scene.SceneNode)
			{
				((CocosSharp.CCNode)((Scene.SceneNode)this.Parent)).AnchorPoint = a;
				return;
			}
			base.AnchorPoint = a;
			// Shifts the sprite to offset the new anchor, e.g. anchor (0,0) with bounds 100x50
			// moves it to (50,25).
			this.GetSprite().Position = new CocosSharp.CCPoint((0.5f - a.X) * this.GetContentBounds().size.Width, (0.5f - a.Y) * this.GetContentBounds().size.Height);
		}

		[System.Runtime.CompilerServices.SpecialName]
		public CocosSharp.CCPoint GetEffectiveAnchor()
		{
			if (this.Parent is Scene.SceneNode)
			{
				return this.Parent.AnchorPoint;
			}
			return this.AnchorPoint;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public void SetRelativePosition(CocosSharp.CCPoint a)
		{
			relativePosition = a;
			base.Position = relativePosition;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public CocosSharp.CCPoint GetRelativePosition()
		{
			return relativePosition;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public void ApplyLocalOpacity(float a)
		{
			this.localOpacity = a;
			float num = this.ComputeEffectiveOpacity();
			// The product of opacities is clamped to 0..1 before it is turned into a byte.
			if (num > 1f)
			{
				num = 1f;
			}
			else if (num < 0f)
			{
				num = 0f;
			}
			if (this.Children != null)
			{
				foreach (CocosSharp.CCNode current in this.Children)
				{
					// Every child that is not a SpriteNode is cast to CCSprite. The value is
					// truncated, so 0.5 gives 127.
					if (!(current is SpriteNode))
					{
						((CocosSharp.CCSprite)current).Opacity = (byte)(num * 255f);
					}
				}
			}
			// Child nodes re-apply their own stored opacity so that they pick up the new inherited
			// value.
			foreach (SpriteNode current2 in this.GetChildNodes())
			{
				current2.ApplyLocalOpacity(current2.localOpacity);
			}
		}

		[System.Runtime.CompilerServices.SpecialName]
		public float GetLocalOpacity()
		{
			return localOpacity;
		}

		private float ComputeEffectiveOpacity()
		{
			float num = localOpacity;
			SpriteNode root = null;
			// Climbs the parent pointers to the topmost node. A node with no parent node returns
			// its local opacity unchanged.
			for (SpriteNode node = this.GetParentNode(); node != null; node = node.GetParentNode())
			{
				root = node;
			}
			if (root == null)
			{
				return num;
			}
			// Only the root's scene node and its scene ancestors scale the opacity, e.g. 0.8 local
			// under scenes at 0.5 and 0.5 gives 0.2.
			Scene.SceneNode scene = root.sceneNode;
			while (scene != null)
			{
				num *= scene.GetOpacityValue();
				scene = scene.GetSceneParent();
			}
			return num;
		}

		private void AddChildNodeAt(SpriteNode a, int b)
		{
			// The node is first appended, then moved, so the index applies to the list after the
			// append.
			this.AddChildNode(a);
			a.MoveToIndex(b);
		}

		private void MoveToIndex(int a)
		{
			SpriteNode node = this.GetParentNode();
			if (node == null)
			{
				return;
			}
			// Reorders only the child list, not the CocosSharp children or z-orders.
			node.GetChildNodes().Remove(this);
			node.GetChildNodes().Insert(a, this);
		}

		public void AddChildNode(SpriteNode a)
		{
			// Adds the node as a CocosSharp child and to the ordered list, then sets its parent
			// pointer.
			base.AddChild(a, 0);
			this.GetChildNodes().Add(a);
			a.SetParentNode(this);
			// Re-applies the stored position now that the node has a parent.
			a.SetRelativePosition(a.GetRelativePosition());
			// Child nodes are drawn one z-step above this node.
			a.ZOrder = base.ZOrder + 1;
		}

		public void RemoveFromParentNode()
		{
			this.RemoveFromParent(true);
			// Calling this needs a parent node, because the parent's child list is dereferenced.
			this.GetParentNode().GetChildNodes().Remove(this);
		}

		/// <summary>
		/// Returns opaque white, with every channel at 1.
		/// </summary>
		public TintColor CreateWhiteTint()
		{
			TintColor result = default(TintColor);
			result.R = 1f;
			result.G = 1f;
			result.B = 1f;
			result.A = 1f;
			return result;
		}

		/// <summary>
		/// Returns the same opaque white as CreateWhiteTint and does not read its argument.
		/// </summary>
		public TintColor MakeWhiteTint(TintColor invars)
		{
			TintColor result = default(TintColor);
			result.R = 1f;
			result.G = 1f;
			result.B = 1f;
			result.A = 1f;
			return result;
		}

		protected override void Dispose(bool a)
		{
			// The flag makes later calls, including the finalizer's, return at once.
			if (disposed)
			{
				return;
			}
			base.Dispose(a);
			this.SetChildNodes(null);
			disposed = true;
		}

		~SpriteNode()
		{
			// Runs disposal with false, the value used when called from a finalizer.
			this.Dispose(false);
		}
	}
}
