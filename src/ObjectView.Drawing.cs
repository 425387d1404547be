/*
 * Builds the on-screen node tree for one game object each time DrawRect runs. The previous
 * animated sprite is removed, then a main sprite is composed: for one object type the body and its
 * worn clothing are flattened into a single render texture, otherwise the image is used directly.
 * Frame nodes, a linked side node, a fixed side frame and an overlay sprite are added next. On the
 * first call only, child ObjectViews are created and drawn recursively for the held objects, and
 * animators and holding ghost views are set up; Drawn_once marks that this full build has
 * happened.
 */
using System;
using System.Reflection;

using App.Options;
using Assets;
using CocosSharp;
using Drawing;
using Hitboxes;
using Resources;
using Scene;
using Utilities;
using GameSprites;
using Markers;
using Collections2;
using DictionaryTypes;
using TimeStamps;


namespace BriroVia
{
	internal partial class ObjectView : SceneNode
	{
		/// <summary>
		/// The rect argument is not read; held views are drawn by passing a zero rect.
		/// </summary>
		public override void DrawRect (CGRect rect)
		{
			DeviceReport.GetInstance().SetLoader(new TimeStamp(DateTime.Now));
			ObjectSyncVal = Object.ObjectSyncVal;

			// Removing the animated child left by the previous draw keeps repeated calls from
			// stacking sprites.
			if ( GetAnimatedChild() != null )
			{
				GetAnimatedChild().RemoveFromParent(true);
			}

			// When all three conditions hold, the model is clamped to Y 710, with depth 706 and
			// layer index 141200, and the view position is reset to match; for example, a centre
			// of (300, 800) becomes (300, 710).
			if ( DeviceReport.GetIsMuted() && Object.Center.Y > 710f && ExtensionMethods.MyExtensions.IsEqualToString(Object.ImageFile, ResourceDecoder.ReadResourceString(9742)) )
			{
				Object.Center = new CCPoint(Object.Center.X, 710f);
				SetLogicalPosition(Object.Center);
				Object.Depth = 706f;
				layoutController.SetLayerIndex(141200);
			}

			// useFetcher starts as this view's ForFetcher and is forced off when the object is
			// held by a holder of the resource-named type; it later picks the clothing image and
			// the slot rect.
			bool useFetcher = ForFetcher;
			if ( Object.IsHeld && Object.held_by.IsType(ResourceDecoder.ReadResourceString(10766)) )
			{
				useFetcher = false;
			}

			// imageInfo stays null when there is no ImageFile, and the frame-node branch below
			// reads it.
			TextureSprite imageInfo = null;
			if ( Object.ImageFile != null )
			{
				imageInfo = DeviceReport.LoadImageInfo(CurrentImage);

				if ( Object.IsType(ResourceDecoder.ReadResourceString(5042)) )
				{
					// Outside fetcher mode, the TryWearing entries are merged into the result of
					// Copy(Object.Wearing).
					PlistDictionary wearing = ExtensionMethods.MyExtensions.Copy(Object.Wearing);
					if ( !useFetcher )
					{
						ExtensionMethods.MyExtensions.AddEntriesFromDictionary(wearing, TryWearing);
					}

					if ( wearing != null )
					{
						foreach ( string stName in wearing.Keys )
						{
							// Values that are not DHObject are skipped.
							DHObject item = wearing.ObjectForKey(stName) as DHObject;
							if ( item == null )
							{
								continue;
							}

							// The clothing image is looked up two dictionary levels down and keyed
							// by the object's Position_state.
							PlistDictionary itm = (item.ObjectValue(ResourceDecoder.ReadResourceString(27664)) as PlistDictionary).ObjectForKey(ResourceDecoder.ReadResourceString(28988)) as PlistDictionary;
							string image = itm.ObjectForKey(Object.Position_state).ToString();

							// Clothing is cleared and the item skipped only when no image is
							// listed for the state, the state equals the resource string, and
							// useFetcher is off.
							bool showClothing = image != null || !ExtensionMethods.MyExtensions.IsEqualToString(Object.Position_state, ResourceDecoder.ReadResourceString(29090));
							if ( !(showClothing || useFetcher) )
							{
								Clothing = null;
								continue;
							}

							if ( image == null || useFetcher )
							{
								image = itm.ObjectForKey(ResourceDecoder.ReadResourceString(23390)).ToString();
							}

							// The placeholder text in the image name is replaced with PersonType,
							// so each person type loads its own art.
							image = image.Replace(ResourceDecoder.ReadResourceString(41070), Object.PersonType);
							// Clothing is overwritten for each item, so only the last item
							// processed is visited into the texture below.
							Clothing = DeviceReport.LoadImageInfo(image).GetSprite();
							// Centring at ZeroScale plus half the size puts the bottom-left corner
							// at the same origin as the body sprite below, so both line up in the
							// render texture.
							Clothing.Position = new CCPoint(DeviceReport.ZeroScale() + Clothing.ContentSize.Width / 2f, DeviceReport.ZeroScale() + Clothing.ContentSize.Height / 2f);

							// Under this flag the clothing shrinks to 85% for one person type and
							// to 90% otherwise, and Y is recomputed so the bottom edge stays put;
							// for example, 200x400 becomes 170x340, centred at ZeroScale + 170.
							if ( Object.Bool(ResourceDecoder.ReadResourceString(33098)) )
							{
								if ( ExtensionMethods.MyExtensions.IsEqualToString(Object.PersonType, ResourceDecoder.ReadResourceString(24634)) )
								{
									Clothing.ContentSize = new CCSize(Clothing.ContentSize.Width * 0.85f, Clothing.ContentSize.Height * 0.85f);
								}
								else
								{
									Clothing.ContentSize = new CCSize(Clothing.ContentSize.Width * 0.9f, Clothing.ContentSize.Height * 0.9f);
								}

								Clothing.Position = new CCPoint(Clothing.Position.X, DeviceReport.ZeroScale() + Clothing.ContentSize.Height / 2f);
							}
						}
					}

					// The body is drawn first and the clothing second into a transparent texture
					// the size of the body, so clothing lies on top and any part outside the
					// body's bounds is cut off. A zero-width body image only logs a message and
					// adds no animated child.
					CCSprite currimg = TextureSprite.CreateSprite(CurrentImage);
					if ( currimg.ContentSize.Width > 0f )
					{
						CCRenderTexture nrt = new CCRenderTexture(new CCSize(currimg.ContentSize.Width, currimg.ContentSize.Height), new CCSize(currimg.ContentSize.Width, currimg.ContentSize.Height));

						nrt.BeginWithClear(0, 0, 0, 0, 1f, 0);
						currimg.Position = new CCPoint(DeviceReport.ZeroScale() + currimg.ContentSize.Width / 2f, DeviceReport.ZeroScale() + currimg.ContentSize.Height / 2f);
						currimg.Visit();

						if ( Clothing != null )
						{
							Clothing.Visit();
						}

						nrt.End();
						nrt.ForceRender();

						nrt.Sprite.Texture.IsAntialiased = true;

						// The flattened texture becomes the animated child; ZOrder -1 puts it
						// behind the other children.
						SetAnimatedChild(new SkewSprite(nrt.Sprite.Texture, null, false));
						GetAnimatedChild().AnchorPoint = new CCPoint(0.5f, 0.5f);
						GetAnimatedChild().FlipY = true;
						AttachChild(GetAnimatedChild());
						GetAnimatedChild().ZOrder = -1;
					}
					else
					{
						PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(41086));
					}
				}
				else
				{
					SetAnimatedChild(new SkewSprite(CurrentImage, null));
					GetAnimatedChild().FlipY = true;
					AttachChild(GetAnimatedChild());
					GetAnimatedChild().AnchorPoint = new CCPoint(0.5f, 0.5f);

					if ( Object.BoolValue(ResourceDecoder.ReadResourceString(41092)) )
					{
						layoutController.SetLocked(true);
					}

					GetAnimatedChild().ZOrder = -1;
				}
			}

			// Unless this value is an EmptyMarker, the animated child is replaced by a background
			// node built from the main image, plus one hidden node for each entry in the list,
			// each sized to GetContentRect and locked under the same flag.
			if ( !(Object.ObjectValue(ResourceDecoder.ReadResourceString(41112)) is EmptyMarker) )
			{
				GetAnimatedChild().RemoveFromParent(true);
				SetAnimatedChild(null);

				SpriteNode background = new SpriteNode();
				background.SetContent(imageInfo.GetSprite());
				background.SetContentBounds(GetContentRect());
				layoutController.AddChildNode(background);

				if ( Object.BoolValue(ResourceDecoder.ReadResourceString(41092)) )
				{
					background.SetLocked(true);
				}

				foreach ( object frame in (ObjectList)Object.ObjectValue(ResourceDecoder.ReadResourceString(41112)) )
				{
					TextureSprite frameInfo = DeviceReport.LoadImageInfo(frame.ToString());
					SpriteNode frameNode = new SpriteNode();
					frameNode.SetContent(frameInfo.GetSprite());
					frameNode.SetContentBounds(GetContentRect());

					if ( Object.BoolValue(ResourceDecoder.ReadResourceString(41092)) )
					{
						frameNode.SetLocked(true);
					}

					frameNode.SetHidden(true);
					layoutController.AddChildNode(frameNode);
				}
			}

			// The side node is sized to the side image, but it is linked only when that image has
			// a positive width.
			string sideImage = Object.StringValue(ResourceDecoder.ReadResourceString(13802));
			if ( sideImage != null )
			{
				SpriteNode sideNode = new SpriteNode();
				TextureSprite sideInfo = DeviceReport.LoadImageInfo(sideImage);
				sideNode.SetFrame(CGRect.Make(0f, 0f, sideInfo.GetContentSize().Width, sideInfo.GetContentSize().Height));

				if ( sideInfo != null && sideInfo.GetContentSize().Width > 0f )
				{
					sideNode.SetContent(sideInfo.GetSprite());
					layoutController.SetLinkedNode(sideNode);
				}
			}

			// A zero X value skips the fixed side frame even when Y is set; for example, X 0 and Y
			// 30 sets nothing.
			if ( Object.StringValue(ResourceDecoder.ReadResourceString(11060)) != null && Object.NumberValue(ResourceDecoder.ReadResourceString(11190)) != 0d )
			{
				SetFixedSideFrame(new CCPoint((float)Object.NumberValue(ResourceDecoder.ReadResourceString(11190)), (float)Object.NumberValue(ResourceDecoder.ReadResourceString(11212))));
			}

			// The overlay is rebuilt on each draw; ZOrder 200000 keeps it above the animated child
			// at -1.
			if ( CurrentOverlayImage != null )
			{
				if ( Overlaysprite != null )
				{
					Overlaysprite.RemoveFromParent(true);
				}

				Overlaysprite = TextureSprite.CreateSprite(CurrentOverlayImage);
				Overlaysprite.FlipY = true;
				AttachChild(Overlaysprite);
				Overlaysprite.ZOrder = 200000;
			}

			// Later redraws stop here after reapplying opacity, so held views, animators and ghost
			// views are built only once.
			if ( Drawn_once )
			{
				SetOpacityValue(GetOpacityValue());
				return;
			}

			// isfetcher becomes true if any chain of ObjectView ancestors has ForFetcher set; the
			// walk stops at the first parent that is not an ObjectView.
			bool isfetcher = ForFetcher;
			if ( !isfetcher )
			{
				SceneNode parent = GetSceneParent();
				while ( parent is ObjectView )
				{
					if ( ((ObjectView)parent).ForFetcher )
					{
						isfetcher = true;
					}

					parent = parent.GetSceneParent();
				}
			}

			if ( Object.Holding != null )
			{
				foreach ( string position in Object.Holding.Keys )
				{
					// A slot yields either one DHObject or an ObjectList, and each shape takes its
					// own branch below.
					object held = Object.GetObjectsOn(position);
					if ( held == null )
					{
						continue;
					}

					if ( !(held is DHObject) )
					{
						foreach ( object entry in (ObjectList)held )
						{
							DHObject heldItem = (DHObject)entry;
							if ( isfetcher && heldItem.BoolValue(ResourceDecoder.ReadResourceString(10802)) )
							{
								continue;
							}

							// List items are given this view's ForFetcher, not isfetcher, and are
							// drawn before being positioned; a NaN centre is reset to the origin
							// and logged.
							ObjectView itemView = new ObjectView(heldItem, ForFetcher, GetHoldContext());
							AddSubview(itemView);
							itemView.DrawRect(new CGRect(0f, 0f, 0f, 0f));
							itemView.layoutController.SetLayerIndex(0);

							if ( float.IsNaN(itemView.Object.Center.X) )
							{
								itemView.Object.Center = new CCPoint(0f, 0f);
								PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(41128) + heldItem.Name);
							}

							itemView.SetLogicalPosition(itemView.Object.Center);
							itemView.AnimationsDisabled = AnimationsDisabled;
						}

						try
						{
							// The slot name with its first letter upper-cased names a static
							// Holders method that gets this view; for example, "hand" looks up
							// Holders.Hand. Any exception from the lookup or the call is caught,
							// and the next slot is processed.
							MethodInfo holder = typeof(Holders).GetMethod(position.Substring(0, 1).ToUpper() + position.Substring(1));
							if ( holder != null )
							{
								holder.Invoke(null, new object[] { this });
							}
						}
						catch
						{
						}

						continue;
					}

					DHObject heldObject = (DHObject)held;
					if ( isfetcher && heldObject.BoolValue(ResourceDecoder.ReadResourceString(10802)) )
					{
						continue;
					}

					ObjectView heldView = new ObjectView(heldObject, isfetcher, GetHoldContext());
					AddSubview(heldView);
					heldView.layoutController.SetLayerIndex(0);

					// The slot rect depends on useFetcher; with no rect, the held view keeps its
					// default position.
					RectShape shape = Object.GetRectForFetcher(position, useFetcher);
					CGRect slot = (shape != null) ? shape.GetRect() : null;

					if ( slot != null )
					{
						// One slot bottom-aligns the item: a slot with MinY 100 and an item 60
						// high centres it at Y 130. Another keeps the model centre, and the
						// remaining slots use the slot centre lowered by an offset number.
						if ( ExtensionMethods.MyExtensions.IsEqualToString(position, ResourceDecoder.ReadResourceString(39808)) )
						{
							heldView.SetLogicalPosition(new CCPoint(CGRect.GetMidX(slot), CGRect.GetMinY(slot) + heldView.Object.Height / 2f));
						}
						else if ( ExtensionMethods.MyExtensions.IsEqualToString(position, ResourceDecoder.ReadResourceString(10790)) )
						{
							heldView.SetLogicalPosition(heldView.Object.Center);
						}
						else
						{
							heldView.SetLogicalPosition(new CCPoint(CGRect.GetMidX(slot), CGRect.GetMidY(slot) - (float)heldView.Object.NumberValue(ResourceDecoder.ReadResourceString(41044))));
						}

						if ( ExtensionMethods.MyExtensions.IsEqualToString(position, ResourceDecoder.ReadResourceString(10790)) )
						{
							heldView.ResetTransform();
							// The stored angle is in radians and is converted to degrees; for
							// example, π/2 becomes 90.
							heldView.SetRotationDegrees((float)(Object.NumberValue(ResourceDecoder.ReadResourceString(11038)) * 180d / Math.PI));

							if ( ExtensionMethods.MyExtensions.IsEqualToString(heldView.Object.Name, ResourceDecoder.ReadResourceString(16086)) )
							{
								heldView.layoutController.SetLayerIndex(100);
							}
							else
							{
								heldView.layoutController.SetLayerIndex(1);
							}
						}
					}

					// Moving objects are still drawn but hidden.
					if ( heldObject.Moving )
					{
						heldView.SetHidden(true);
					}

					// Single held views are drawn after positioning, unlike list items.
					heldView.DrawRect(new CGRect(0f, 0f, 0f, 0f));
					heldView.AnimationsDisabled = AnimationsDisabled;
				}
			}

			// Animators are skipped in fetcher mode or when animations are disabled, and ghost
			// views are skipped in fetcher mode or while the object is moving.
			if ( !ForFetcher && !isfetcher && !AnimationsDisabled )
			{
				initialiseAnimators();
			}

			SetOpacityValue(GetOpacityValue());

			if ( !ForFetcher && !isfetcher && !Object.Moving )
			{
				CreateHoldingGhostViews();
			}

			Drawn_once = true;
		}

	}

}
