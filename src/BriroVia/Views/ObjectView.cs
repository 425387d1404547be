/*
 * Handles what happens when one object view is put down, tried on, worn or taken off by another,
 * and decides whether a touch point lands on a view. Drop, TryOn, StopTryingOn and Wear change the
 * model object's holding or wearing state first, then mark layout as pending and apply effects;
 * the try-on pair also runs a 0.3-second eased fade through a step object. Hit testing runs
 * HitTest, then HitTestWithRadius, then HitTestPoint, then IsTransparentAtXAndY. Subviews are
 * searched first, then a touch rectangle around the point, then up to six sample points checked
 * against a cached quarter-resolution alpha mask. Flags read from the model object under decoded
 * resource keys, and handlers looked up by name through reflection, steer each path.
 */
using System;
using System.Collections.Generic;
using Box2D.Collision.Shapes;
using Box2D.Dynamics;
using CocosSharp;
using System.Reflection;
using App.Options;
using Assets;
using BoxingTypes;
using Collections2;
using DictionaryTypes;
using Easing;
using Engine;
using Game.Levels;
using PageGallery;
using Resources;
using Scene;
using Utilities;

namespace BriroVia
{
	internal partial class ObjectView : SceneNode
	{
        /// <summary>
        /// Puts thingview down in this view's room. Anything it holds that is still moving is
        /// settled first; then its model is moved into room coordinates, it is re-added to the room
        /// view and it is detached from its holder.
        /// </summary>
        public void Drop (ObjectView thingview)
        {
			// The holder slot name is read here, before DropFrom clears it, because it is needed
			// later for the detach call and for the handler lookup.
			string where = Object.WhereHolding (thingview.Object);
			PlatformHelper.LogMessage ("Dropping "+where);

			if (thingview.Object.Holding != null) {
				IEnumerable<string> keys = (IEnumerable<string>)thingview.Object.Holding.Keys;

				foreach (string key in keys) {
					ValueBoxer held = thingview.Object.Holding.ObjectForKey (key);
					// A holding entry may be a single object or a list. A list is copied, so
					// DropFrom and HoldOn below cannot change the collection being iterated.
					ObjectList tohold = new ObjectList (Array.Empty<ValueBoxer> ());
					if (held is DHObject)
						tohold.Add (held);
					else if (held is ObjectList)
						tohold = (held as ObjectList).Copy ();

					foreach (DHObject thing in tohold) {
						if (thing.Moving) {
							// Dropping and re-holding under the same key re-seats the moving item
							// in its slot before its motion is stopped.
							thingview.Object.DropFrom (thing, key);
							thingview.Object.HoldOn (thing, key);
							thing.StopMoving ();
							ObjectView fo = thingview.FindObjectView (thing);
							fo.AllDone ();
							// When the found view is hidden, the ghost on the view that the room
							// view finds for the same object is cleared as well.
							if (fo.IsHidden ()) {
								ObjectView fog = thingview.RoomView.FindViewForObject (thing);
								fog.Ghost.GhostOf = null;
								fog.Ghost.RemoveFromSuperview ();
								fog.Ghost = null;
							}
							fo.SetLogicalPosition (thing.Center);
							fo.Ghost.GhostOf= null;
							fo.Ghost.RemoveFromSuperview ();
							fo.Ghost = null;
							fo.SetHidden (false);
							fo.SetTouchEnabled (true);
						}
					}
				}
			}

			// The model center is recomputed from the view's current position through the room
			// view's point conversion, so the model matches the screen after the move.
			thingview.Object.Center = thingview.RoomView.ConvertPointTo (thingview.GetLogicalPosition (), thingview.GetSceneParent ());
			if (thingview.B2Body != null)
            {
				thingview.SetLogicalPosition (thingview.Object.Center);
			}
			if (RoomView != null)
				RoomView.AddView (thingview);
			thingview.ResetTransform ();
			// A zero value for this number means no scaling. Any other value is applied as a
			// uniform scale after the transform reset.
			if (thingview.Object.NumberValue (ResourceDecoder.ReadResourceString (8224)) != 0d)
				thingview.ApplyUniformScale ((float)thingview.Object.NumberValue (ResourceDecoder.ReadResourceString (8224)));
			Object.DropFrom (thingview.Object, where);
			thingview.UpdateImage ();
			if (where != null) {
				// The handler name is the slot name with its first letter upper-cased, so "hand"
				// becomes "Hand". A matching public static Holders method is then invoked with
				// this view.
				MethodInfo mi = typeof(Holders).GetMethod (where.Substring (0, 1).ToUpper () + where.Substring (1));
				if (mi != null)
					mi.Invoke (null, new object[] { this });
			}
			PageGalleryView.Current.TrackObject (Object);
		}

		/// <summary>
		/// Previews thingview worn on this object without committing it. The thing's model is
		/// stored in TryWearing under the key from its wear-point dictionary, and the view fades in
		/// through a partial fade step.
		/// </summary>
		public void TryOn (ObjectView thingview)
		{
			PartialFadeStep fadeStep = new PartialFadeStep ();
			fadeStep.Owner = thingview;
			// Owner was just assigned, so this returns early only when thingview is null.
			if (fadeStep.Owner == null)
				return;
			PlistDictionary wearpt = fadeStep.Owner.Object.ObjectValue (ResourceDecoder.ReadResourceString (27664)) as PlistDictionary;
			ExtensionMethods.MyExtensions.SetObjectForKey (TryWearing, fadeStep.Owner.Object, wearpt.ObjectForKey (ResourceDecoder.ReadResourceString (2658)).ToString ());
			EnableNeedsLayout ();
			ObjectActions.ApplyEffect (this);
			RunAnimationCore (0.3, 0, EaseType.EaseInOut, new Action (fadeStep.Fade), null);
		}

		/// <summary>
		/// Reverses TryOn by removing the same key from TryWearing and running a full fade with the
		/// same duration and easing.
		/// </summary>
		public void StopTryingOn (ObjectView thingview)
		{
			FullFadeStep fadeStep = new FullFadeStep ();
			fadeStep.Owner = thingview;
			if (fadeStep.Owner == null)
				return;
			PlistDictionary wearpt = fadeStep.Owner.Object.ObjectValue (ResourceDecoder.ReadResourceString (27664)) as PlistDictionary;
			TryWearing.Remove (wearpt.ObjectForKey (ResourceDecoder.ReadResourceString (2658)).ToString ());
			EnableNeedsLayout ();
			ObjectActions.ApplyEffect (this);
			RunAnimationCore (0.3, 0, EaseType.EaseInOut, new Action (fadeStep.Fade), null);
		}

        /// <summary>
        /// Commits wearing. All try-on previews are cleared, the model attaches the thing, the
        /// returned wear point is positioned in room space, and thingview is finally removed from
        /// its parent.
        /// </summary>
        public void Wear (ObjectView thingview)
        {
			ExtensionMethods.MyExtensions.RemoveAllObjects (TryWearing);
			float maxz = 0f;
			DHObject wearpt = Object.Wear (thingview.Object);
			if (wearpt != null) {
				wearpt.Center = GetSceneParent ().ConvertPointBetween (GetLogicalPosition (), RoomView);
				// The wear point sits 25 depth units above this object, capped at the level's
				// maximum. For example, a depth of 90 with a maximum of 100 gives 100 rather than
				// 115.
				wearpt.Depth = Object.Depth + 25f;
				maxz = RoomView.Level.MaxZ ();
				if (wearpt.Depth > maxz)
					wearpt.Depth = maxz;
				if (wearpt.StringValue ("polytype") != null)
					RoomView.GetSound (wearpt.StringValue ("polytype"), false);
				RoomView.MarkLayoutPending ();
			}
			Object.Updated ();
			EnableNeedsLayout ();
			ObjectActions.ApplyEffect (this);
			ObjectActions.ShowView (thingview);

			thingview.RemoveFromSuperview ();
		}


		/// <summary>
		/// The change is made only to the model; the room's layout is then marked pending so it is
		/// rebuilt.
		/// </summary>
		public void Takeoff (DHObject thing)
        {
			Object.Takeoff (thing);
			RoomView.MarkLayoutPending ();
        }


        /// <summary>
        /// Reports whether a point in object-local pixels is transparent, using a mask sampled at
        /// every fourth pixel on both axes. A view used for the fetcher is never transparent.
        /// </summary>
        public bool IsTransparentAtXAndY (int xx, int yy)
		{
			if (ForFetcher) {
				return false;
			}
			uint width = (uint)Object.Width;
			uint height = (uint)Object.Height;
			// For example, a 128×60 object gives a 32×15 mask, and the point (50,20) maps to cell
			// (12,5).
			xx /= 4;
			yy /= 4;
			width = (uint)Math.Round (width / 4d);
			height = (uint)Math.Round (height / 4d);
			// Points outside the mask count as transparent, so touches there miss.
			if (xx < 0 || xx >= width || yy < 0 || yy >= height) {
				return true;
			}

            // The mask is built once from the current image's texture and cached. If no usable
            // texture is found, the method returns opaque without caching, so the build is retried
            // on the next call.
            if (TransparencyData == null)
            {
                if (TextureSprite.FromTextureName(CurrentImage) == null) { return false; }
                CCSprite sprite = TextureSprite.CreateSprite(CurrentImage);
                if (sprite.ContentSize.Width == 0f) { return false; }
                if (sprite.Texture.XNATexture == null) { return false; }
                Microsoft.Xna.Framework.Color[] pixels = new Microsoft.Xna.Framework.Color[sprite.Texture.PixelsHigh * sprite.Texture.PixelsWide];
                TransparencyData = new bool[(int)(width * height)];
                sprite.Texture.XNATexture.GetData<Microsoft.Xna.Framework.Color>(pixels);
                // Alpha above 128 marks a cell as opaque. The loops stop at whichever ends first,
                // the texture or the mask, so cells not reached stay transparent.
                for (int py = 0, row = 0; py < sprite.Texture.PixelsHigh && row < height; py += 4, row++)
                {
                    for (int px = 0, col = 0; px < sprite.Texture.PixelsWide && col < width; px += 4, col++)
                    {
                        if (pixels[py * sprite.Texture.PixelsWide + px].A > 128)
                            TransparencyData[row * width + col] = true;
                    }
                }
			}
                
            if (yy * width + xx >= TransparencyData.Length)
			{
				return true;
			}
			return !TransparencyData [yy * width + xx];
		}
		/// <summary>
		/// Uses a default touch radius of 30.
		/// </summary>
		public override SceneNode HitTest(CCPoint point)
		{
            return HitTestWithRadius(point, 30);
		}
        /// <summary>
        /// Returns the view hit at point, or null. Children are checked first, then this view's own
        /// area.
        /// </summary>
        public SceneNode HitTestWithRadius(CCPoint point, float radius)
        {
            SceneNode result;

            if (!IsTouchEnabled() || IsHidden())
            {
                return null;
            }
            if (Object.Hidden)
            {
                return null;
            }
            bool holdable = false;
            if (Object.Held)
            {
                holdable = Object.Held_by.Bool("holdable");
            }

            bool searchChildren = true;
            // An optional Interactions handler, named by this string value, decides whether
            // subviews are searched.
            if (Object.StringValue(ResourceDecoder.ReadResourceString(41230)) != null)
            {
                string hittest = Object.StringValue(ResourceDecoder.ReadResourceString(41230));
                MethodInfo mi = typeof(Interactions).GetMethod(hittest.Substring(0, 1).ToUpper() + hittest.Substring(1));
                if (mi != null)
                    searchChildren = (bool)mi.Invoke(null, new object[] { this, point });
            }

            if (searchChildren)
            {
                ObjectView best = null;
                float bestOrder = 0f;
                // Subviews are walked from last to first, and the child with the highest layer
                // index wins. Ties keep the child found first, because the comparison is strict.
                // When the holder is holdable, or the grandparent is the gallery, any child hit
                // returns this view instead.
                for (int i = GetSubviewList().Count; i > 0; i--)
                {
                    ObjectView fg = GetSubviewList()[i - 1] as ObjectView;
                    if (fg == null)
                        continue;
                    result = fg.HitTestWithRadius(GetSubviewList()[i - 1].ConvertFromNodeSpace(point), radius);
                    if (result == null)
                        continue;
                    if (holdable || GetSceneParent().GetSceneParent() is PageGalleryView)
                        return this;
                    if (best == null || bestOrder < fg.layoutController.GetLayerIndex())
                    {
                        best = (ObjectView)result;
                        bestOrder = fg.layoutController.GetLayerIndex();
                    }
                }
                if (best != null)
                    return best;
            }

            // This flag makes the object itself untouchable, though its children were already
            // tested above.
            if (Object.BoolValue(ResourceDecoder.ReadResourceString(28916)))
            {
                return null;
            }

            CGRect rect;
            if (DeviceReport.AlwaysTrue())
            {
                // With a radius of 30, the rectangle spans 15 wide by 60 tall, starting at (x−7.5,
                // y−45).
                rect = CGRect.Make(point.X - radius / 4, point.Y - radius * 1.5f, radius / 2, radius * 2);
            }
            else
            {
                rect = CGRect.Make(point.X - radius / 2, point.Y - radius * 1.5f, radius, radius * 2);
                if (Object.door)
                {
                    rect = CGRect.Make(point.X - radius / 4, point.Y - radius / 4, radius / 2, radius / 2);
                }
            }

            if (!CGRect.IntersectsRect(rect, GetContentRect()))
            {
                return null;
            }

            // Without the per-pixel flag, overlapping the content rectangle is enough for a hit.
            if (!Object.BoolValue(ResourceDecoder.ReadResourceString(11134)))
            {
                return this;
            }

            // Probes the point itself, then the points left, right and below it at the full
            // radius. It then tries two points up-diagonal at radius/1.7 (about 17.6 for 30),
            // offset by twice that value on the y axis.
            result = HitTestPoint(point);
            if (result != null) return result;
            result = HitTestPoint(new CCPoint(point.X - radius, point.Y));
            if (result != null) return result;
            result = HitTestPoint(new CCPoint(point.X + radius, point.Y));
            if (result != null) return result;
            result = HitTestPoint(new CCPoint(point.X, point.Y - radius));
            if (result != null) return result;
            radius = radius / 1.7f;
            result = HitTestPoint(new CCPoint(point.X + radius, point.Y - radius - radius));
            if (result != null) return result;
            result = HitTestPoint(new CCPoint(point.X - radius, point.Y - radius - radius));
            if (result != null) return result;
            return null;
        }

        /// <summary>
        /// The point must lie within the content rectangle. When the per-pixel flag is set, the
        /// point must also be opaque in the image mask.
        /// </summary>
        public SceneNode HitTestPoint(CCPoint point)
        {
            if (!CGRect.ContainsPoint(GetContentRect(), point))
            {
                return null;
            }

            if (!Object.BoolValue(ResourceDecoder.ReadResourceString(11134)))
            {
                return this;
            }

            if (IsTransparentAtXAndY((int)point.X, (int)point.Y))
            {
                return null;
            }
            return this;
        }	
    }
}
