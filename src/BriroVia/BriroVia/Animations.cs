/*
 * Per-object behaviour handlers for room objects. Each takes an ObjectView, reads or writes named
 * values on its underlying object, and then changes position, touchability or sound, or starts an
 * animation. Handlers share state only through these named values. For example, the door touch
 * stamps a "Reservet" time on one object, and the mat handler reads that time. Animations run
 * through SceneNode, with small state objects whose methods act as the start, step or completion
 * callbacks.
 */
using App.Options;
using CocosSharp;
using ExtensionMethods;
using Resources;
using Scene;
using System;
using System.Collections.Generic;
using System.Linq;
using Utilities;

namespace BriroVia
{
	partial class Animations
	{
		public static void Sm_touch_door(ObjectView door)
		{
			// Stamps the current UTC time as "Reservet" on the room's view named Object974.
			// Sm_magic_door_mat reads that stamp.
			door.RoomView.FindViewByName("Object974").Object.ObjectValue("Reservet", DateTime.UtcNow);
		}

		public static void Sm_magic_door_mat_init(ObjectView mat)
		{
			mat.Object.BoolValue("Player closer", false);
		}

		/// <summary>
		/// Opens the mat when the player is near, when the stamp is under three seconds old, or
		/// when a door stands on it. Otherwise it closes the mat. The sound restarts only when
		/// "Open" actually changes.
		/// </summary>
		public static void Sm_magic_door_mat(ObjectView mat)
		{
			bool openMat = mat.Object.Bool("Open");
			bool aroundMat = mat.Object.Bool("Player closer");

			if (aroundMat)
			{
				// While the player is near, the stamp keeps being refreshed, so the three-second
				// grace starts from the moment they leave.
				mat.Object.ObjectValue("Reservet", DateTime.UtcNow);
			}
			else
			{
				DateTime? reservet = mat.Object.ObjectValue("Reservet").SetObjectValue();
				if (reservet.HasValue)
				{
					DateTime now = DateTime.UtcNow;
					TimeSpan sinceLastReservet = now.Subtract(reservet.Value);
					// Example: stamped at 10.0 s and checked at 12.5 s gives 2.5 s, so the mat
					// counts as occupied. Checked at 13.0 s, it does not.
					if (sinceLastReservet.TotalSeconds < 3)
					{
						aroundMat = true;
					}
				}
			}

			//Check if there is a door standing on the magic door mat
			foreach (SceneNode node in mat.RoomView.GetSubviewList())
			{
				// Once aroundMat is true, the loop skips every node. The mat itself is always
				// skipped.
				if (aroundMat || node == mat)
				{
					continue;
				}
				ObjectView door = (ObjectView)node;
				if (!door.Object.IsType("Door"))
				{
					continue;
				}
				CGRect doorRect = door.GetDisplayRect();
				CGRect matRect = mat.GetDisplayRect();
				if (!CGRect.IntersectsRect(doorRect, matRect))
				{
					continue;
				}
				// A door counts only if its rect top lies above the mat's logical Y and below the
				// mat rect's top. Example: with a mat logical Y of 100 and a rect at 90 with
				// height 40, a door top of 120 counts but 140 does not.
				float doorTop = doorRect.origin.Y + doorRect.Size.Height;
				if (doorTop > mat.GetLogicalPosition().Y && doorTop < matRect.origin.Y + matRect.Size.Height)
				{
					aroundMat = true;
				}
			}

			if (!aroundMat)
			{
				// Already closed, so nothing is done and the sound is not replayed on every call.
				if (!openMat)
				{
					return;
				}
				if (mat.SoundPlaying)
				{
					mat.StopSound();
				}
				// Stopping first makes the sound restart from its beginning.
				mat.PlaySound();
				mat.Object.BoolValue("Open", false);
				return;
			}
			if (openMat)
			{
				return;
			}
			mat.Object.BoolValue("Open", true);
			if (mat.SoundPlaying)
			{
				mat.StopSound();
			}
			mat.PlaySound();
		}

		/// <summary>
		/// Gives each piece held by the holder the same 0.5 scale that Ps_gumball_dispense gives
		/// new gumballs.
		/// </summary>
		public static void Ps_gumball_init(ObjectView holder)
		{
			foreach (SceneNode piece in holder.GetSubviewList())
			{
				var v = (ObjectView)piece;
				if (v != null)
				{
					v.ApplyUniformScale(0.5f);
				}
			}
		}

		public static void Ps_gumball_dispense(ObjectView dispenser)
		{
			DispenseState state = new DispenseState();
			state.parentView = dispenser;
			// While the dispenser's sound is playing, presses are ignored. Each dispense starts
			// that sound below.
			if (state.parentView.SoundPlaying)
			{
				return;
			}
			Collections2.ObjectList gumballs = state.parentView.Object.GetObjectsOn("Gumball2") as Collections2.ObjectList;
			state.target = null;
			if (gumballs.Count > 0)
			{
				// The first object already on "Gumball2" is taken as the target before the new
				// copy is added there.
				state.target = gumballs[0] as DHObject;
			}
			// A copy of the first "Gumball" object becomes the new gumball. For a non-negative
			// NextRandom value, its state becomes one of gumball0 to gumball5.
			DHObject dhObject = ((state.parentView.Object.GetObjectsOn("Gumball") as Collections2.ObjectList)[0] as DHObject).Copy();
			state.view = new ObjectView(dhObject);
			dhObject.State = "gumball" + (PlatformHelper.NextRandom() % 6).ToString();
			state.parentView.Hold(state.view, "Gumball2");
			state.view.SetTouchEnabled(false);
			state.view.SetLogicalPosition(new CCPoint(32f, 100f));
			state.view.layoutController.SetLayerIndex(1);
			state.view.ApplyUniformScale(0.5f);
			state.view.Object.Center = new CCPoint(32f, 168f);
			// The gumball stays hidden until the animation's start callback, ShowAtStart, runs.
			// UpdateDrop receives the bounce-eased updates.
			state.view.SetHidden(true);
			state.parentView.PlaySound();
			SceneNode.RunAnimationCore(0.85, 1.6, Easing.EaseType.EaseOutBounce, new Action(state.ShowAtStart), new Action<bool>(state.UpdateDrop));
		}

		public static void Ic_cone_fall(ObjectView cone)
		{
			// An empty position state lays the cone over, 12 above its center and turned 72
			// degrees. Any other state stands it upright.
			if (cone.Object.Position_state.IsEqualToString(""))
			{
				cone.SetLogicalPosition(new CCPoint(cone.Object.Center.X, cone.Object.Center.Y + 12f));
				cone.SetRotationDegrees(72f);
			}
			else
			{
				cone.SetRotationDegrees(0f);
			}
		}

		/// <summary>
		/// For a held cone in lik_cone_yellow, enables the cone just before it among the holder's
		/// non-moving "Content0" objects, clearing its state and refreshing its image.
		/// </summary>
		public static void Ic_cone(ObjectView cone)
		{
			if (!cone.Object.Held)
			{
				return;
			}
			ObjectView holder = (ObjectView)cone.GetParentNode();
			if (!holder.Object.Name.IsEqualToString("lik_cone_yellow"))
			{
				return;
			}
			DHObject holderObject = holder.Object;
			List<DHObject> holder_elements = new List<DHObject>();
			foreach (DHObject content in holderObject.GetObjectsOn("Content0") as Collections2.ObjectList)
			{
				if (!content.Moving)
				{
					holder_elements.Add(content);
				}
			}

			// A hidden first element is skipped: the search starts at index 1 and at least two
			// elements are needed. Example: for [A hidden, B, C] with cone C, the loop visits B
			// and stops at C, so B is enabled.
			bool firstIsVisible = true;
			if (holder_elements.Count > 0)
			{
				DHObject holder_element = holder_elements[0] as DHObject;
				if (holder.FindObjectView(holder_element).IsHidden())
				{
					firstIsVisible = false;
				}
			}
			if (holder_elements.Count < (firstIsVisible ? 1 : 2))
			{
				return;
			}

			ObjectView coneBelow = null;
			for (int i = firstIsVisible ? 0 : 1; i < holder_elements.Count; i++)
			{
				DHObject element = holder_elements[i] as DHObject;
				if (element == cone.Object)
				{
					break;
				}
				coneBelow = holder.FindObjectView(element);
			}
			if (coneBelow == null)
			{
				return;
			}
			coneBelow.SetTouchEnabled(true);
			coneBelow.Object.State = "";
			coneBelow.UpdateImage();
		}

		public static void UpdateCup(ObjectView cup)
		{
			CupState state = new CupState();
			if (!cup.Object.Held)
			{
				return;
			}
			state.view = (ObjectView)cup.GetParentNode();
			if (!state.view.Object.Name.IsEqualToString("Object1211"))
			{
				return;
			}
			cup.Object.StartMoving();
			DHObject holderObject = state.view.Object;
			Ic_init_cup_stack((ObjectView)cup.GetParentNode());
			Holders.Cupholder((ObjectView)cup.GetParentNode());
			Collections2.ObjectList holder_elements = holderObject.GetObjectsOn("Onholder") as Collections2.ObjectList;
			if (holder_elements.Count < 2)
			{
				return;
			}

			ObjectView cupBelow = null;
			// Index 0 is skipped. cupBelow ends as the element just before this cup, so a cup at
			// index 1 leaves it null.
			for (int i = 1; i < holder_elements.Count; i++)
			{
				DHObject element = holder_elements[i] as DHObject;
				if (element == cup.Object)
				{
					break;
				}
				cupBelow = state.view.FindObjectView(element);
			}
			if (cupBelow != null)
			{
				cupBelow.SetTouchEnabled(true);
			}
			// The holder drops 10 at once, then RaiseLabelPosition runs as a 0.2 s animation.
			state.view.SetLogicalPosition(new CCPoint(state.view.GetLogicalPosition().X, state.view.GetLogicalPosition().Y - 10f));
			SceneNode.RunAnimation(0.2, new Action(state.RaiseLabelPosition));
			((ObjectView)cup.GetParentNode()).PlaySound();

			// Same-named cups are ordered by ReadSixthState, and cups whose "lockValue" exceeds 1
			// are excluded. While more than seven remain, the first is removed: destroyed directly
			// if it has no view, otherwise faded over 0.5 s with DestroyView on completion.
			// Example: ten unlocked cups are trimmed to seven.
			List<DHObject> sameCups = cup.RoomView.Level.FindObjectsByName(cup.Object.Name).OrderBy<DHObject, object>(SortKeyCache.Default.ReadSixthState).ToList();
			// The loop iterates over a copy because sameCups is modified inside it.
			foreach (DHObject sameCup in new List<DHObject>(sameCups))
			{
				if (sameCup.Value("lockValue") > 1f)
				{
					sameCups.Remove(sameCup);
				}
			}
			while (sameCups.Count > 7)
			{
				CupFillState fillState = new CupFillState();
				DHObject oldestCup = sameCups[0];
				fillState.view = cup.RoomView.FindViewForObject(oldestCup);
				if (fillState.view == null)
				{
					oldestCup.Destroy();
				}
				else
				{
					SceneNode.RunAnimationWithCallback(0.5, new Action(fillState.FadeOutAndDestroy), new Action<bool>(fillState.DestroyView));
				}
				sameCups.RemoveAt(0);
			}
		}

		public static void Ps_ride_van(ObjectView ride)
		{
			// With no "Audio" object, or while the sound is playing, the handler only requests the
			// room sound named by the object's string value and returns.
			if (ride.Object.GetObjectOn("Audio") == null || ride.SoundPlaying)
			{
				ride.RoomView.GetSound(ride.Object.String(ResourceDecoder.ReadResourceString(22068)), false);
				return;
			}
			if (ride.Object.Bool(ResourceDecoder.ReadResourceString(22080)))
			{
				ride.SetLogicalPosition(ride.Object.Center);
				ride.Object.BoolValue(ResourceDecoder.ReadResourceString(22080), false);
			}
			if (ride.Object.Bool("Step on"))
			{
				return;
			}
			// Each accepted call flips "_Down" and copies it into "Step on", so once "Step on" is
			// true, later calls stop above. Sound plays only when the new value is true.
			bool down = !ride.Object.Bool("_Down");
			ride.Object.BoolValue("_Down", down);
			ride.Object.BoolValue("Step on", down);
			if (down)
			{
				ride.PlaySound();
			}
			Ps_ride_van_anim(ride);
		}

		/// <summary>
		/// Does nothing while the resource-named flag is set. When "_Down" is false, it sets that
		/// flag instead, and Ps_ride_van later resets the position to Center and clears the flag.
		/// Otherwise it clears a second flag and starts a 1.3 s ease-in-out animation.
		/// </summary>
		private static void Ps_ride_van_anim(ObjectView ride)
		{
			BobbingVan van = new BobbingVan();
			van.view = ride;
			if (van.view.Object.Bool(ResourceDecoder.ReadResourceString(22080)))
			{
				return;
			}
			if (!van.view.Object.Bool("_Down"))
			{
				van.view.Object.BoolValue(ResourceDecoder.ReadResourceString(22080), true);
				return;
			}
			van.view.Object.BoolValue(ResourceDecoder.ReadResourceString(22120), false);
			SceneNode.RunAnimationCore(1.3, 0d, Easing.EaseType.EaseInOut, new Action(van.BobVan), new Action<bool>(van.StartBobbing));
		}

		public static void Cs_togglemusic(ObjectView v)
		{
			// Any "Play_state" other than "off" becomes "off", and "off" becomes "on". Roomsound
			// then gets the Music object's view in this room.
			DHObject dhobject = DeviceReport.GetCachedObject("Music");
			if (dhobject.String("Play_state").IsEqualToString("off"))
			{
				dhobject.StringValue("Play_state", "on");
			}
			else
			{
				dhobject.StringValue("Play_state", "off");
			}
			Roomsound(v.RoomView.FindViewForObject(dhobject));
		}
	}
}
