/*
 * Shows a paged gallery of object views. Page 0 holds the default room objects in a row, and each
 * later page holds one object group from DeviceReport. DrawRect rebuilds the pages from
 * DeviceReport data but fills only the page at currentIndex. SelectPage and ShowNextPage change
 * that index and request layout. TrackObject queues objects whose views need replacing;
 * LayoutSubviews swaps those views in place, then animates opacity and touch state by comparing
 * each object's room with roomSource.
 */
using System;
using System.Collections.Generic;
using BriroVia;
using CocosSharp;
using App.Options;
using Assets;
using Display;
using Engine;
using Game.Levels;
using Resources;
using Scene;
using TouchInput;
using Utilities;
using AlignModes;
using TouchEvents;

namespace PageGallery
{
	internal class PageGalleryView:SceneNode
	{
		protected DeviceReport director;
		protected PlayLayer roomSource;
		protected List<DHObject> rootObjects;
		/// <summary>
		/// One list per later page: group i is shown on page i + 1.
		/// </summary>
		protected List<List<DHObject>> objectGroups;
		/// <summary>
		/// Stays null until SelectPage runs, so the first SelectPage(0) is not skipped even though
		/// currentIndex starts at 0.
		/// </summary>
		protected List<DHObject> currentGroup;
		/// <summary>
		/// Page containers in page order, with rootPage at index 0; HitTest indexes this list by
		/// currentIndex.
		/// </summary>
		protected List<SceneNode> pageViews;
		/// <summary>
		/// Objects whose views the next LayoutSubviews replaces; it is cleared after each pass.
		/// </summary>
		protected List<DHObject> trackedObjects;
		protected int currentIndex;
		protected PageFlipper panel;
		protected TouchSprite toolbar;
		protected List<string> pageNames;
		protected SceneNode rootPage;
		/// <summary>
		/// True only while DrawRect calls LayoutSubviews, which cuts the animation from 0.25 to
		/// 0.01 seconds.
		/// </summary>
		protected bool hasSelection;
		/// <summary>
		/// Set by the constructor, so it refers to the most recently built instance.
		/// </summary>
		public static PageGalleryView Current;
		public PageGalleryView(CGRect rect):base(rect)
		{
			DeviceReport.GetInstance();
			Current = this;
			currentIndex = 0;
			trackedObjects = new List<DHObject>();
			SetInteractive(true);
		}
		/// <summary>
		/// Objects of type 10766 are swapped for their object under 10790, and objects not of type
		/// 5042 for their 5042 holder. Null results and duplicates are ignored, so tracking an
		/// object twice queues one replacement.
		/// </summary>
		public void TrackObject(DHObject obj)
		{
			if (obj == null)
			{
				return;
			}
			if (obj.IsType(ResourceDecoder.ReadResourceString(10766)))
			{
				obj = obj.GetObjectOn(ResourceDecoder.ReadResourceString(10790));
			}
			else if (!obj.IsType(ResourceDecoder.ReadResourceString(5042)))
			{
				obj = obj.GetHolderOfType(ResourceDecoder.ReadResourceString(5042));
			}
			if (obj == null || trackedObjects.Contains(obj))
			{
				return;
			}
			trackedObjects.Add(obj);
			MarkLayoutPending();
		}
		/// <summary>
		/// Ends every interaction under view. It drops descendants flagged by 10802 back to their
		/// own Center and removes particle emitters. Held objects go back through
		/// RestoreHeldObjects, using the room found at (1000, 1000), before view itself is removed.
		/// </summary>
		public void DetachObjectView(ObjectView view)
		{
			view.Object.OverFetcher = false;
			foreach (SceneNode obj in view.CollectDescendants())
			{
				if (obj is ObjectView)
				{
					ObjectView child = (ObjectView)obj;
					if (child.Object.Bool(ResourceDecoder.ReadResourceString(10802)))
					{
						((ObjectView)child.GetParentNode()).Drop(child);
						child.SetLogicalPosition(child.Object.Center);
					}
					if (child.InteractingWith != null)
					{
						// Clears both sides of the pair so neither partner keeps a reference to
						// the other.
						child.InteractingWith.InteractingWith = null;
					}
					child.InteractingWith = null;
				}
				else if (obj is ParticleEmitter)
				{
					obj.RemoveFromSuperview();
				}
			}
			Vehicles.Room2 block = DeviceReport.GetInstance().FindRoomByPosition(1000, 1000);
			view.Object.Room.RestoreHeldObjects(view.Object, block);
			// Cleared again after RestoreHeldObjects, so the flag is false on return even if that
			// call set it.
			view.Object.OverFetcher = false;
			view.RemoveFromSuperview();
			MarkLayoutPending();
		}
		public override void DrawRect(CGRect r)
		{
			// Does nothing until DeviceReport reports ready.
			if (!DeviceReport.GetInstance().GetIsReady())
			{
				return;
			}
			PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(11744));
			// The subview list is copied first because the loop removes items from it. TouchSprite
			// subviews survive, which is why the toolbar below is built only when null.
			foreach (SceneNode old in new List<SceneNode>(GetSubviewList()))
			{
				if (old is TouchSprite)
				{
					continue;
				}
				old.RemoveFromSuperview();
			}

			TextureSprite background = TextureSprite.FromTextureName(ResourceDecoder.ReadResourceString(11788));
			panel = new PageFlipper(background);
			AddSubview(panel);
			SendToBack(panel);
			// Right-aligns the panel in a 1024-wide area: a 300-wide background gives x = 724.
			panel.SetDisplayRect(CGRect.Make(1024f - background.GetContentSize().Width, 0f, background.GetContentSize().Width, background.GetContentSize().Height));
			panel.SetTouchEnabled(false);
			if (!DeviceReport.AlwaysTrue())
			{
				panel.SetLogicalPosition(new CCPoint(panel.GetLogicalPosition().X, panel.GetLogicalPosition().Y - 20f));
				panel.SetOpacityValue(0.75f);
			}

			rootObjects = DeviceReport.GetInstance().GetDefaultRooms();
			objectGroups = DeviceReport.GetInstance().GetObjectGroups();
			pageNames = DeviceReport.GetInstance().GetRoomNames();

			// x starts 100 in from the right edge and moves left as each view is placed.
			float x = CGRect.GetMaxX(GetContentRect()) - 100f;
			pageViews = new List<SceneNode>();
			SceneNode page = new SceneNode(CGRect.Make(0f, CGRect.GetMinY(panel.GetContentRect()), 1024f, 768f));
			page.SetInteractive(true);
			AddSubview(page);
			pageViews.Add(page);
			rootPage = page;
			// Only the current page gets views. The other pages stay empty containers until
			// DrawRect runs with them current.
			if (currentIndex == 0)
			{
				foreach (DHObject q in rootObjects)
				{
					ObjectView view = new ObjectView(q, true, ResourceDecoder.ReadResourceString(11820));
					// Offsets are a quarter of the unscaled size. A 200x160 view at x = 924 gets
					// point (874, 50).
					CCPoint point = new CCPoint(x - CGRect.GetWidth(view.GetContentRect()) / 4f,
						CGRect.GetHeight(view.GetContentRect()) / 4f + 10f);
					// For an object held by a 10766 object, the holder's view is shown instead. It
					// is lowered by a quarter of the height gap, so a 200-tall holder around a
					// 120-tall object sits 20 lower.
					if (q.IsHeld && q.held_by.IsType(ResourceDecoder.ReadResourceString(10766)))
					{
						view = new ObjectView(q.held_by, true, ResourceDecoder.ReadResourceString(11820));
						view.SetLogicalPosition(new CCPoint(point.X,
							point.Y - (CGRect.GetHeight(view.GetContentRect()) - q.Height) / 4f));
					}
					else
					{
						view.SetLogicalPosition(point);
					}

					page.AddSubview(view);
					view.DrawRect(new CGRect(0f, 0f, 0f, 0f));
					// FetcherPoint and FetcherScale record the home placement; LayoutSubviews and
					// RebuildViews give replacement views the same values.
					view.FetcherPoint = point;
					view.ApplyUniformScale(0.5f);
					view.FetcherScale = 0.5f;

					// Objects in the source room's level, or held by a 5042 object, start hidden
					// and untouchable.
					if (q.Room == roomSource?.Level ||
					    (q.IsHeld && q.held_by.IsType(ResourceDecoder.ReadResourceString(5042))))
					{
						view.SetOpacityValue(0f);
						view.SetTouchEnabled(false);
					}
					else
					{
						view.SetOpacityValue(1f);
						view.SetTouchEnabled(true);
					}

					x -= CGRect.GetWidth(view.GetContentRect()) * 0.5f;
				}
			}
			// Only the current page is visible; the rest are built at opacity 0.
			page.SetOpacityValue(currentIndex != 0 ? 0 : 1);

			int index = 1;
			foreach (List<DHObject> p in objectGroups)
			{
				page = new SceneNode(CGRect.Make(0f, CGRect.GetMinY(panel.GetContentRect()), 1024f, 768f));
				page.SetInteractive(true);
				AddSubview(page);
				pageViews.Add(page);
				x = CGRect.GetMaxX(GetContentRect()) - 100f;

				if (currentIndex == index)
				{
					foreach (DHObject k in p)
					{
						ObjectView view = new ObjectView(k, true, ResourceDecoder.ReadResourceString(11828));
						// Integer division, so 7 objects get 51 units each. The scale aims at 150
						// units of height, shrinks to fit the slot, and is capped at 0.9. For 3
						// objects and a 100x200 view: slot 120, scale 0.75, scaled width 75, gap
						// 45.
						float slot = 360 / p.Count;
						float height = view.GetContentRect().Size.Height;
						float width = view.GetContentRect().Size.Width;
						float scale = 150f / height;
						if (width * scale > slot)
						{
							scale = slot / width;
						}
						if (scale > 0.9f)
						{
							scale = 0.9f;
						}
						float gap = slot - width * scale;

						// The holder's view replaces the object's view, but the slot, scale and
						// width were measured on the object's view.
						if (k.IsHeld && k.held_by.IsType(ResourceDecoder.ReadResourceString(10766)))
						{
							view = new ObjectView(k.held_by, true, ResourceDecoder.ReadResourceString(11828));
						}
						page.AddSubview(view);
						view.DrawRect(new CGRect(0f, 0f, 0f, 0f));

						// A NaN value skips positioning and scaling, but the view has already been
						// added at its default placement.
						if (float.IsNaN(scale) || float.IsNaN(x) || float.IsNaN(width))
						{
							continue;
						}

						// Centres the view half its scaled width left of x, rounded up: x 924,
						// width 100 and scale 0.75 give 887.5, which becomes 888.
						view.SetLogicalPosition(new CCPoint((float)Math.Ceiling(x - width * scale / 2f), (float)Math.Ceiling(height * scale / 2f) + 5f));
						view.ApplyUniformScale(scale);
						// Steps left by the scaled width plus the gap, using the final view's
						// content width: 924 − 75 − 45 = 804 when the widths match.
						x -= CGRect.GetWidth(view.GetContentRect()) * scale + gap;
						// Objects in the source room's level stay dimmed at 0.2 but remain
						// touchable.
						if (k.Room == roomSource?.Level)
						{
							view.SetOpacityValue(0.2f);
						}
						view.FetcherScale = scale;
						view.FetcherPoint = view.GetLogicalPosition();
					}
				}
				index++;
			}

			if (toolbar == null)
			{
				TextureSprite button = TextureSprite.FromTextureName(ResourceDecoder.ReadResourceString(11834));
				toolbar = new TouchSprite();
				toolbar.AddHandler(new Action(ShowNextPage), AnimationOptions.TouchUpInside);
				toolbar.SetPage(button, AlignMode.Normal);
				toolbar.SetDisplayRect(CGRect.Make(1024f - button.GetContentSize().Width,
					CGRect.GetMinY(panel.GetDisplayRect()) +
					(DeviceReport.AlwaysTrue() ? 10 : 20), button.GetContentSize().Width,
					button.GetContentSize().Height));
				AddSubview(toolbar);
			}

			// With a room source set, runs layout straight away with the near-instant animation.
			if (roomSource != null)
			{
				hasSelection = true;
				LayoutSubviews();
				hasSelection = false;
			}
		}
		/// <summary>
		/// Reselecting the current page is skipped once a group is set.
		/// </summary>
		public void SelectPage(int n)
		{
			if (n == currentIndex && currentGroup != null)
			{
				return;
			}
			// Out-of-range indexes wrap to 0; if objectGroups is null this comparison is false.
			if (n > objectGroups?.Count)
			{
				n = 0;
			}
			if (n >= pageNames.Count)
			{
				n = 0;
			}
			currentIndex = n;
			// Page n shows objectGroups[n - 1], which matches the page order built in DrawRect.
			currentGroup = currentIndex == 0 ? rootObjects : objectGroups[currentIndex - 1];
			// The toolbar image is named after the page plus the 11858 suffix, so every page name
			// needs a matching texture.
			toolbar?.SetPage(TextureSprite.FromTextureName(pageNames[n] + ResourceDecoder.ReadResourceString(11858)), AlignMode.Normal);
			EnableNeedsLayout();
		}
		/// <summary>
		/// Like TrackObject, maps a 10766 object to the object under 10790 before searching.
		/// </summary>
		public void ShowPageForObject(DHObject o)
		{
			if (o.IsType(ResourceDecoder.ReadResourceString(10766)))
			{
				o = o.GetObjectOn(ResourceDecoder.ReadResourceString(10790));
			}

			int n = currentIndex;
			// Nothing happens if the object is already on the current page.
			if (currentGroup?.Contains(o) ?? false)
			{
				return;
			}

			if (rootObjects.Contains(o))
			{
				n = 0;
			}
			else
			{
				int i = 0;
				foreach (List<DHObject> p in objectGroups)
				{
					i++;
					// The loop does not stop at the first match, so the last group holding the
					// object wins. If no group holds it, n stays currentIndex.
					if (p.Contains(o))
					{
						n = i;
					}
				}
			}

			SelectPage(n);
		}

		void ShowNextPage()
		{
			int n = currentIndex + 1;
			// Goes back to page 0 after the last page.
			if (n >= pageViews.Count)
			{
				n = 0;
			}
			SelectPage(n);
		}
		public void OnShown()
		{
		}
		public void OnHidden()
		{
		}
		public void ShowFirstPage()
		{
			SelectPage(0);
		}
		/// <summary>
		/// Requires both a room source and groups, so after ClearCollections it does nothing.
		/// </summary>
		public override void LayoutSubviews()
		{
			if (roomSource == null || objectGroups == null)
			{
				return;
			}

			// Only grouped objects are checked for NeedsFetcherUpdate; root objects enter
			// trackedObjects only through TrackObject.
			foreach (List<DHObject> group in objectGroups)
			{
				foreach (DHObject d in group)
				{
					if (d.NeedsFetcherUpdate)
					{
						TrackObject(d);
						d.NeedsFetcherUpdate = false;
					}
				}
			}

			Vehicles.Room2 sourceRoom = roomSource.Level;
			ObjectActions.GetInstance();

			// Each matching view is replaced by a fresh view with the old view's scale, opacity
			// and home placement. A view nested in a 10766 holder view is replaced at the holder
			// level.
			foreach (DHObject e in trackedObjects)
			{
				foreach (SceneNode n in CollectDescendants())
				{
					if (!(n is ObjectView))
					{
						continue;
					}
					ObjectView p = (ObjectView)n;
					if (p.Object != e)
					{
						continue;
					}

					ObjectView r;
					if (e.IsHeld && e.held_by.IsType(ResourceDecoder.ReadResourceString(10766)))
					{
						r = new ObjectView(e.held_by, true, p.GetHoldContext());
					}
					else
					{
						r = new ObjectView(e, true, p.GetHoldContext());
					}

					if (p.GetParentNode() is ObjectView &&
					    ((ObjectView)p.GetParentNode()).Object.IsType(ResourceDecoder.ReadResourceString(10766)))
					{
						p = (ObjectView)p.GetParentNode();
					}

					p.GetParentNode().AddSubview(r);
					r.DrawRect(new CGRect(0f, 0f, 0f, 0f));
					r.ApplyUniformScale(p.GetScaleXValue());
					r.SetLogicalPosition(p.FetcherPoint);
					r.SetOpacityValue(p.GetOpacityValue());
					r.FetcherScale = p.FetcherScale;
					r.FetcherPoint = p.FetcherPoint;
					if (e.IsHeld && e.held_by.IsType(ResourceDecoder.ReadResourceString(10766)))
					{
						r.SetLogicalPosition(new CCPoint(r.FetcherPoint.X, r.FetcherPoint.Y - (CGRect.GetHeight(r.GetContentRect()) - e.Height) / 4f));
					}
					p.RemoveFromSuperview();
				}
			}
			// The replacement views are not queued again.
			trackedObjects.Clear();

			List<DHObject> childObjects = new List<DHObject>();
			childObjects.AddRange(rootObjects);
			foreach (List<DHObject> s in objectGroups)
			{
				childObjects.AddRange(s);
			}

			// The panel is more opaque on page 0 (0.8) than on group pages (0.5).
			panel.SetOpacityValue(currentIndex == 0 ? 0.8f : 0.5f);
			CCRawList<SceneNode> childViews = CollectDescendants();

			SceneNode.RunAnimationCore(hasSelection ? 0.01 : 0.25, 0, Easing.EaseType.EaseOut, delegate()
			{
				foreach (DHObject b in childObjects)
				{
					foreach (SceneNode d in childViews)
					{
						if (!(d is ObjectView))
						{
							continue;
						}
						ObjectView v = (ObjectView)d;
						// A view matches if it shows the object or carries it under 10790; nested
						// views are skipped, so only top-level views change.
						if (v.Object != b && v.Object.GetObjectOn(ResourceDecoder.ReadResourceString(10790)) != b)
						{
							continue;
						}
						if (d.GetParentNode() is ObjectView)
						{
							continue;
						}

						float n = d.GetOpacityValue();
						float e;
						bool f = d.GetParentNode() == pageViews[0];
						// Off-source objects are fully shown and touchable, except on page 0 when
						// held by a 5042 object. Source objects flagged OverFetcher get 0.7 and no
						// touch. Everything else is hidden on page 0 and dimmed to 0.2 on other
						// pages.
						if (b.Room != roomSource.Level && b.Room != sourceRoom &&
						    !(f && b.IsHeld && b.held_by.IsType(ResourceDecoder.ReadResourceString(5042))))
						{
							e = 1f;
							d.SetTouchEnabled(true);
						}
						else if (b.Room == roomSource.Level && b.OverFetcher)
						{
							d.SetTouchEnabled(false);
							e = 0.7f;
						}
						else
						{
							e = 0f;
							d.SetTouchEnabled(false);
						}

						// Non-zero targets are applied only when they differ from the current
						// opacity.
						if (n != e && e > 0f)
						{
							d.SetOpacityValue(e);
						}
						if (e == 0f)
						{
							d.SetOpacityValue(f ? 0f : 0.2f);
						}
					}
				}
			}, null);
		}
		public void SetRoomSource(PlayLayer map)
		{
			roomSource = map;
			MarkLayoutPending();
		}
		/// <summary>
		/// Clears the page data while keeping trackedObjects and the toolbar.
		/// </summary>
		public void ClearCollections()
		{
			rootObjects = null;
			objectGroups = null;
			pageViews = null;
			currentGroup = null;
			EnableNeedsLayout();
		}
		/// <summary>
		/// Swaps the chosen object into every rootObjects slot of its PersonType and stores the new
		/// list in DeviceReport. A hidden, untouchable view is added beside the given view at its
		/// home placement.
		/// </summary>
		public void RebuildViews(ObjectView view)
		{
			DHObject o = view.Object;
			bool pt = false;
			if (o.IsType(ResourceDecoder.ReadResourceString(10766)))
			{
				o = o.GetObjectOn(ResourceDecoder.ReadResourceString(10790));
				pt = true;
			}
			string type = o.PersonType;
			List<DHObject> added = new List<DHObject>(5);
			foreach (DHObject k in rootObjects)
			{
				if (ExtensionMethods.MyExtensions.IsEqualToString(type, k.PersonType))
				{
					added.Add(o);
				}
				else
				{
					added.Add(k);
				}
			}
			rootObjects.Clear();
			rootObjects.AddRange(added);
			DeviceReport.ReplaceStoredObjects(added);

			ObjectView f;
			if (o.IsHeld && o.held_by.IsType(ResourceDecoder.ReadResourceString(10766)))
			{
				f = new ObjectView(o.held_by, true, view.GetHoldContext());
			}
			else
			{
				f = new ObjectView(o, true, view.GetHoldContext());
			}
			view.GetParentNode().AddSubview(f);
			f.DrawRect(new CGRect(0f, 0f, 0f, 0f));
			f.FetcherScale = view.FetcherScale;
			f.FetcherPoint = view.FetcherPoint;
			f.SetLogicalPosition(f.FetcherPoint);
			if (pt)
			{
				f.SetLogicalPosition(new CCPoint(f.FetcherPoint.X, f.FetcherPoint.Y - (CGRect.GetHeight(f.GetContentRect()) - o.Height) / 4f));
			}
			f.ApplyUniformScale(f.FetcherScale);
			f.SetOpacityValue(0f);
			f.SetTouchEnabled(false);

			// When the view came from a group page, matching views on rootPage are also replaced,
			// at scale 0.5.
			if (view.GetParentNode() == rootPage)
			{
				return;
			}

			foreach (SceneNode q in new List<SceneNode>(rootPage.GetSubviewList()))
			{
				// Casts every rootPage subview, so rootPage must hold only ObjectViews.
				ObjectView old = (ObjectView)q;
				if (!ExtensionMethods.MyExtensions.IsEqualToString(type, old.Object.PersonType))
				{
					continue;
				}

				if (o.IsHeld && o.held_by.IsType(ResourceDecoder.ReadResourceString(10766)))
				{
					f = new ObjectView(o.held_by, true);
				}
				else
				{
					f = new ObjectView(o, true);
				}
				rootPage.AddSubview(f);
				f.DrawRect(new CGRect(0f, 0f, 0f, 0f));
				f.SetLogicalPosition(old.FetcherPoint);
				f.ApplyUniformScale(0.5f);
				f.FetcherScale = 0.5f;
				f.FetcherPoint = old.FetcherPoint;
				if (o.IsHeld && o.held_by.IsType(ResourceDecoder.ReadResourceString(10766)))
				{
					f.SetLogicalPosition(new CCPoint(f.FetcherPoint.X, f.FetcherPoint.Y - (CGRect.GetHeight(f.GetContentRect()) - o.Height) / 4f));
				}
				f.SetOpacityValue(0f);
				f.SetTouchEnabled(false);
				q.RemoveFromSuperview();
			}
		}
        /// <summary>
        /// Only the current page's views and the direct TouchSprite subviews can take touches; the
        /// page containers are never hit-tested themselves.
        /// </summary>
        public override SceneNode HitTest(CCPoint p)
        {
			if (pageViews != null)
			foreach (SceneNode r in pageViews[currentIndex].GetSubviewList())
			{
				SceneNode b = r.HitTest(r.ConvertPointTo(p, this));
				if (b != null)
				{
					return b;
				}
			}

			foreach (SceneNode t in GetSubviewList())
			{
			    if (!(t is TouchSprite))
			    {
			        continue;
			    }

			    SceneNode b = t.HitTest(t.ConvertPointTo(p, this));
			    if (b != null)
			    {
			        return b;
			    }
			}

			return null;
		}
	}
}
