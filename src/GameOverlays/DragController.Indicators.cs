/*
 * Drives the overlay's visual indicators: a lazily built pool of twenty highlight sprites in
 * BackgroundView, each slot tied to an ObjectView by a weak reference, plus hint pages, navigation
 * panels and slot-entry rows. Panel opacity and touchability follow adjacent-tile lookups and the
 * current slot. HighlightObject claims or reuses a slot and fades its sprite in at the pointer
 * position, ClearObjectHighlight fades one slot out and frees it, and ClearPageSlots does this for
 * the whole pool. The slot array is indexed by each sprite's sibling index, so the pool must be
 * built before the clearing methods read it. The nested closures carry captured state into
 * deferred animation or callback code.
 */
using System;
using CocosSharp;
using BriroVia;
using Resources;
using App.Options;
using PlaybackStates;
using Utilities;
using Scene;
using Assets;
using Display;
using TouchInput;
using Vehicles;
using AlignModes;

namespace GameOverlays
{
	internal partial class DragController
	{
		public void HighlightObject(ObjectView objectView, CCPoint location)
		{
			FadeClosure fade = new FadeClosure();

			// Nothing is highlighted for a missing view or for one whose object has been
			// destroyed.
			if (objectView == null || objectView.Object.Destroyed)
			{
				return;
			}

			// The first call builds the pool: twenty invisible PageFlipper sprites sized to one
			// texture, with sibling index i matching array slot i.
			if (WeakViewRefs == null)
			{
				WeakViewRefs = new CCRawList<WeakReference>(20, false);

				TextureSprite texture = TextureSprite.FromTextureName(ResourceDecoder.ReadResourceString(11588));

				for (int i = 0; i < 20; i++)
				{
					WeakViewRefs[i] = null;

					PageFlipper flipper = new PageFlipper(CGRect.Make(0f, 0f, texture.GetContentSize().Width, texture.GetContentSize().Height));
					flipper.CurrentPage = texture;
					BackgroundView.AddSubview(flipper);
					flipper.SetSiblingIndex(i);
					flipper.SetOpacityValue(0f);
				}
			}

			fade.Target = null;
			int slot = 0;

			// Looks for a sprite whose slot already weakly references this view; a match at a
			// nonzero slot skips the fade-in below, so the highlight is only moved.
			foreach (SceneNode view in BackgroundView.GetSubviewList())
			{
				if (WeakViewRefs[view.GetSiblingIndex()]?.Target == objectView)
				{
					slot = view.GetSiblingIndex();
					fade.Target = view;
				}
			}

			if (slot == 0)
			{
				// Scans for the first slot whose reference is empty or whose view has been
				// collected, claims it with a new weak reference, and points the fade at the
				// sprite with that sibling index.
				for (int i = 0; i < 20 && slot == 0; i++)
				{
					if (WeakViewRefs[i]?.Target == null)
					{
						slot = i;
						WeakViewRefs[slot] = new WeakReference(objectView);
					}

					foreach (SceneNode view in BackgroundView.GetSubviewList())
					{
						if (view.GetSiblingIndex() == slot)
						{
							fade.Target = view;
						}
					}
				}

				SceneNode.RunAnimation(0.2, fade.FadeIn);
			}

			// The touch location is converted from OverlayView space into ActiveRoomView space
			// before positioning, so the highlight follows the pointer on every call, not just the
			// first.
			fade.Target.SetLogicalPosition(OverlayView.ConvertPointTo(location, ActiveRoomView));
		}

		public void ClearObjectHighlight(ObjectView objectView)
		{
			FadeOutTrigger fade = new FadeOutTrigger();

			if (objectView == null || WeakViewRefs == null)
			{
				return;
			}

			fade.Target = null;
			int slot = 0;

			// Locates the slot holding this view so its sprite can fade out over 0.4 seconds
			// before the slot is released for reuse.
			foreach (SceneNode view in BackgroundView.GetSubviewList())
			{
				if (WeakViewRefs[view.GetSiblingIndex()]?.Target == objectView)
				{
					slot = view.GetSiblingIndex();
					fade.Target = view;
				}
			}

			SceneNode.RunAnimation(0.4, fade.FadeOut);

			WeakViewRefs[slot] = null;
		}

		public void ClearPageSlots()
		{
			// Fades every pool sprite out and empties all slots; WeakViewRefs is read without a
			// null check, so HighlightObject must have built the pool first.
			SceneNode.RunAnimation(0.4, FadeOutPages);

			for (int i = 0; i < WeakViewRefs.Count; i++)
			{
				WeakViewRefs[i] = null;
			}
		}

		public void InitializeHint()
		{
			// Both hint methods replace PanelSix's page with a texture loaded from a resource
			// string, with no alignment applied.
			PanelSix.SetPage(TextureSprite.FromTextureName(ResourceDecoder.ReadResourceString(11612)), AlignMode.None);
		}

		public void ShowHint()
		{
			PanelSix.SetPage(TextureSprite.FromTextureName(ResourceDecoder.ReadResourceString(11652)), AlignMode.None);
		}

		public void UnloadRoom()
		{
			// Tears the room down in order: drop the room view reference, clear room views, detach
			// the controller's room source, clear the active plot, then show progress, logging a
			// resource message between steps.
			PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(11708));

			ActiveRoomView = null;

			PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(11714));

			Levels.ClearRoomViews();

			PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(11720));

			Controller.SetRoomSource(null);

			PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(11726));

			Levels.ClearActivePlot();

			PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(11732));

			Session.ShowProgress();

			PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(11738));
		}

		public DragController()
		{
		}

		private void UpdateIndicatorVisibility()
		{
			// Shows PanelThree only when ActiveProfile has a tile at offset (-1, 0) or the current
			// slot is past the first; PanelFour is always enabled.
			if (DeviceReport.GetInstance().GetAdjacentTile(ActiveProfile, -1, 0) != null || Levels.CurrentSlot() > 0)
			{
				PanelThree.SetOpacityValue(1f);
				PanelThree.SetTouchable(true);
			}
			else
			{
				PanelThree.SetOpacityValue(0f);
				PanelThree.SetTouchable(false);
			}

			PanelFour.SetTouchable(true);
			PanelFour.SetOpacityValue(1f);
		}

		private void UpdateProgressIndicators()
		{
			// The tile offset is 1 + SlotCount / 2 with integer division, so five slots probe (3,
			// 0); PanelThree is always enabled here.
			if (DeviceReport.GetInstance().GetAdjacentTile(ActiveProfile, 1 + Levels.SlotCount() / 2, 0) != null || Levels.CurrentSlot() < Levels.SlotCount())
			{
				PanelFour.SetOpacityValue(1f);
				PanelFour.SetTouchable(true);
			}
			else
			{
				PanelFour.SetOpacityValue(0f);
				PanelFour.SetTouchable(false);
			}

			PanelThree.SetTouchable(true);
			PanelThree.SetOpacityValue(1f);
		}

		private void LayoutEntries()
		{
			// Lays ActiveSlots and PendingSlots out as two rows at 75-unit spacing and 0.9 scale;
			// debug mode swaps which row sits at y = 67.5, so the third active entry lands at
			// (150, 67.5) normally and (150, 0) in debug.
			int index = 0;

			foreach (PlaybackFlags entry in ActiveSlots)
			{
				entry.SetTouchEnabled(true);
				entry.SetOpacityValue(1f);
				entry.SetLogicalPosition(new CCPoint(index * 75f, DeviceReport.GetIsDebugMode() ? 0f : 67.5f));
				entry.ApplyUniformScale(0.9f);
				index++;
			}

			index = 0;

			foreach (PlaybackFlags entry in PendingSlots)
			{
				entry.SetTouchEnabled(true);
				entry.SetOpacityValue(1f);
				entry.SetLogicalPosition(new CCPoint(index * 75f, DeviceReport.GetIsDebugMode() ? 67.5f : 0f));
				entry.ApplyUniformScale(0.9f);
				index++;
			}
		}

		private void FadeOutPages()
		{
			// Sets opacity directly; ClearPageSlots runs it as the body of its 0.4-second
			// animation.
			foreach (SceneNode view in BackgroundView.GetSubviewList())
			{
				view.SetOpacityValue(0f);
			}
		}

		/// <summary>
		/// Captures an item node and its owning controller so the indicator refresh can run later.
		/// </summary>
		private sealed class ItemPulseClosure
		{
			public Room2 itemNode;

			public DragController owner;

			public ItemPulseClosure()
			{
			}

			internal void UpdateSequence()
			{
				// PanelOne needs a tile at (0, 1) and a non-scrollable item, PanelTwo a tile at
				// (0, -1) and a non-dark item; each is then touchable exactly when visible.
				if (DeviceReport.GetInstance().GetAdjacentTile(itemNode, 0, 1) == null || itemNode.GetIsScrollable())
				{
					owner.PanelOne.SetOpacityValue(0f);
				}
				else
				{
					owner.PanelOne.SetOpacityValue(1f);
				}

				if (DeviceReport.GetInstance().GetAdjacentTile(itemNode, 0, -1) == null || itemNode.GetIsDark())
				{
					owner.PanelTwo.SetOpacityValue(0f);
				}
				else
				{
					owner.PanelTwo.SetOpacityValue(1f);
				}

				owner.PanelOne.SetTouchable(!(owner.PanelOne.GetOpacityValue() == 0f));
				owner.PanelTwo.SetTouchable(!(owner.PanelTwo.GetOpacityValue() == 0f));

				// PanelFour and PanelThree follow the same rules as the controller's own update
				// methods, but probe from itemNode instead of ActiveProfile.
				if (DeviceReport.GetInstance().GetAdjacentTile(itemNode, 1 + owner.Levels.SlotCount() / 2, 0) != null || owner.Levels.CurrentSlot() < owner.Levels.SlotCount())
				{
					owner.PanelFour.SetOpacityValue(1f);
					owner.PanelFour.SetTouchable(true);
				}
				else
				{
					owner.PanelFour.SetOpacityValue(0f);
					owner.PanelFour.SetTouchable(false);
				}

				if (DeviceReport.GetInstance().GetAdjacentTile(itemNode, -1, 0) != null || owner.Levels.CurrentSlot() > 0)
				{
					owner.PanelThree.SetOpacityValue(1f);
					owner.PanelThree.SetTouchable(true);
				}
				else
				{
					owner.PanelThree.SetOpacityValue(0f);
					owner.PanelThree.SetTouchable(false);
				}

				// PendingView is hidden for silent items.
				if (!itemNode.GetIsSilent())
				{
					owner.PendingView.SetOpacityValue(1f);
				}
				else
				{
					owner.PendingView.SetOpacityValue(0f);
				}
			}

			internal void ResetActiveFlag(bool active)
			{
				// The argument is ignored; any call clears the owner's loading flag.
				owner.IsLoading = false;
			}
		}

		private sealed class EntryFadeClosure
		{
			public DragController owner;

			public PlaybackFlags targetEntry;

			public EntryFadeClosure()
			{
			}

			internal void RunFadeSequence()
			{
				// Shows only targetEntry among PendingView's children, matched by reference, and
				// resets every child to the origin at full scale so the chosen entry sits alone.
				foreach (SceneNode entry in owner.PendingView.GetSubviewList())
				{
					if (ReferenceEquals(entry, targetEntry))
					{
						entry.SetOpacityValue(1f);
						entry.SetTouchEnabled(true);
					}
					else
					{
						entry.SetOpacityValue(0f);
						entry.SetTouchEnabled(false);
					}

					entry.SetLogicalPosition(new CCPoint(0f, 0f));
					entry.ApplyUniformScale(1f);
				}
			}
		}

		private sealed partial class PendingState
		{
			/// <summary>
			/// Holds load-progress flags, the owning controller and a room key; nothing in this
			/// part sets them.
			/// </summary>
			public bool IsRestored;

			public bool IsLoadComplete;

			public DragController Owner;

			public string RoomKey;

			public PendingState()
			{
			}
		}
	}
}
