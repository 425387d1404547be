/*
 * Per-frame animation handlers for medical room objects, each called with the view it animates.
 * The ECG handler keeps its state in the object's named values and a 250-entry float array, and
 * redraws a small trace into a render node that becomes the first subview's texture. The mask and
 * ophthalmoscope handlers hand an object back to a named holder view, and the x-ray bed handler
 * fades its screen, glow and indicator depending on who lies on the bed. The init handler links
 * the camera, bed and x-ray views to each other through temp objects.
 */
using System;
using CocosSharp;
using static ExtensionMethods.MyExtensions;
using AnimationPlayback;
using App.Playback;
using Collections2;
using ColorPalette;
using Rendering;
using Resources;
using Scene;
using Utilities;

namespace BriroVia
{
	internal partial class Animations
	{
		public static void Ecg(ObjectView view)
		{
			// Converts elapsed frame time into trace samples at one per 0.02 seconds, so a delta
			// of 0.06 gives 3 samples.
			int steps = (int)Math.Round(AnimationPlayer.ComputeFrameDelta() / 0.02);
			int countdown = (int)view.Object.Value(ResourceDecoder.ReadResourceString(24508));
			// Samples build up in a stored total, and drawing happens only when the stored
			// countdown reaches zero. After each reset to 5, the next four calls store 4, 3, 2 and
			// 1, and the fifth call draws every sample gathered over those five calls.
			countdown--;
			steps += (int)view.Object.Value(ResourceDecoder.ReadResourceString(24530));
			if (countdown > 0)
			{
				view.Object.ValueValue(ResourceDecoder.ReadResourceString(24530), (double)steps);
				view.Object.ValueValue(ResourceDecoder.ReadResourceString(24508), (double)countdown);
				return;
			}
			view.Object.ValueValue(ResourceDecoder.ReadResourceString(24508), 5d);
			view.Object.ValueValue(ResourceDecoder.ReadResourceString(24530), 0d);

			CCPoint pos = view.GetParentNode().ConvertPointBetween(view.GetLogicalPosition(), view.RoomView.GetParentNode().GetParentNode());
			// The counters are already reset at this point, so samples gathered while the view is
			// outside 0 to 1024 on screen are dropped, not deferred.
			if (pos.X < 0 || pos.X > 1024) { return; }

			RenderNode machine = view.Object.ObjectValue(ResourceDecoder.ReadResourceString(14278)) as RenderNode;

			ObjectView sprite = view.RoomView.FindViewByName(view.Object.String(ResourceDecoder.ReadResourceString(15684)));
			DHObject cable = sprite.Object.GetObjectOn(ResourceDecoder.ReadResourceString(24388));
			int period = (int)sprite.Object.Value(ResourceDecoder.ReadResourceString(24554));

			ObjectView pulse = view.RoomView.FindViewByName(view.Object.String(ResourceDecoder.ReadResourceString(24582)));
			float[] yPoints = view.Object.TempObject(ResourceDecoder.ReadResourceString(24484)) as float[];

			// Each pass writes one sample. x counts samples without end, and j = x % 250 indexes
			// the ring buffer. Samples are plotted at j/4 and y/4, so the trace is about 62 units
			// wide.
			for (int i = 0; i < steps; ++i)
			{
				int x = (int)view.Object.Value(ResourceDecoder.ReadResourceString(13032));
				int j = x % 250;
				float previous = view.Object.Value(ResourceDecoder.ReadResourceString(24596));
				float y = PlatformHelper.NextRandom() % 10 + 10f;

				if (cable != null)
				{
					// The cable's value is added to the period once per call and not once per
					// sample.
					if (i == 0) { period += (int)cable.Value(ResourceDecoder.ReadResourceString(24608)); }
					// The beat shape is keyed to x % period: a spike near 60 at offset 0, which
					// also flashes the pulse and may play the sound, a dip near 0 at offset 3, and
					// a bump near 30 at offset 11. Any other offset keeps the low random baseline.
					if (x % period == 0)
					{
						pulse.SetOpacityValue(1f);
						y = PlatformHelper.NextRandom() % 10 + 60f;
						if (!view.Object.Bool(ResourceDecoder.ReadResourceString(24498)))
						{
							view.PlaySound();
						}
					}
					else if (x % period == 3)
					{
						y = PlatformHelper.NextRandom() % 5;
					}
					else if (x % period == 11)
					{
						y = PlatformHelper.NextRandom() % 10 + 30f;
					}
					// The pulse fades by 0.05 per sample after a flash and stops once it reaches
					// 0.5 or less.
					if (pulse.GetOpacityValue() > 0.5)
					{
						pulse.SetOpacityValue(pulse.GetOpacityValue() - 0.05f);
					}
				}
				else
				{
					// Without a cable the trace is flat at 10 and the pulse is held at 0.4.
					y = 10f;
					pulse.SetOpacityValue(0.4f);
				}

				yPoints[j] = y;
				view.Object.ValueValue(ResourceDecoder.ReadResourceString(24596), (double)y);
				view.Object.ValueValue(ResourceDecoder.ReadResourceString(13032), (double)(x + 1));

				machine.DrawRectangle(j / 4, 0, 5, 25);

				// Redraws segments at fixed offsets ahead of the write position: with j = 10 these
				// are 130 in dark green and 244 in the palette green. The last line joins the
				// previous sample to the new one in white.
				int k = (j + 120) % 250;
				machine.SetDrawColor(new CCColor4F(0f, 0.5f, 0f, 1f));
				machine.DrawLineWidth(k / 4, yPoints[k] / 4f, (k + 1) / 4, yPoints[(k + 1) % 250] / 4f, 1f);

				k = (j + 234) % 250;
				machine.SetDrawColorFromBytes(Colors.Green());
				machine.DrawLineWidth(k / 4, yPoints[k] / 4f, (k + 1) / 4, yPoints[(k + 1) % 250] / 4f, 1f);

				machine.SetDrawColorFromBytes(Colors.White());
				machine.DrawLineWidth((j - 1) / 4, previous / 4f, j / 4, y / 4f, 1f);
			}
			view.GetSubviewList()[0].layoutController.SetContent(machine.RenderToTexture());
		}
		/// <summary>
		/// Always returns false. It leaves the mask alone while it is moving or already held by the
		/// given holder. When a holder of the checked type has it, the handler only plays its
		/// sound, if not already playing, starting at 1.5, 1.2 or 0.9 depending on person type. Any
		/// other holder drops it first, and then the named holder takes it.
		/// </summary>
		public static bool _return_to_mask_holderHolder(ObjectView mask, string holder)
		{
			if (mask.Object.Moving) { return false; }
			DHObject holding = mask.Object.Held_by;
			if (holding != null)
			{
				if (holding.Name.IsEqualToString(holder))
				{
					return false;
				}
				if (holding.IsType(ResourceDecoder.ReadResourceString(5042)))
				{
					if (!mask.SoundPlaying)
					{
						AudioPlayer sound = mask.PlaySound();
						sound.Position = 1.5f;
						if (holding.PersonType.IsEqualToString(ResourceDecoder.ReadResourceString(24634)))
						{
							sound.Position = 1.2f;
						}
						else if (holding.PersonType.IsEqualToString(ResourceDecoder.ReadResourceString(24648)))
						{
							sound.Position = 0.9f;
						}
					}
					return false;
				}

				mask.Object.Held_by.Drop(mask.Object);
			}

			mask.RoomView.FindViewByName(holder).Hold(mask, ResourceDecoder.ReadResourceString(23390));
			return false;
		}
		public static void Return_to_mask_holder(ObjectView mask)
		{
			_return_to_mask_holderHolder(mask, ResourceDecoder.ReadResourceString(24662));
		}
		public static void Return_to_mask_holder2(ObjectView mask)
		{
			_return_to_mask_holderHolder(mask, ResourceDecoder.ReadResourceString(24702));
		}
		public static void Opthalmoscope(ObjectView scope)
		{
			// Only a resting, unheld scope is taken back, so it is never pulled from a hand or
			// mid-move.
			if (scope.Object.Held) { return; }
			if (scope.Object.Moving) { return; }
			scope.RoomView.FindViewByName(ResourceDecoder.ReadResourceString(24746)).Hold(scope, ResourceDecoder.ReadResourceString(23390));
		}
		public static void Xray_bed(ObjectView bed)
		{
			ObjectView sprite = bed.FindObjectView((DHObject)((ObjectList)bed.Object.GetObjectsOn(ResourceDecoder.ReadResourceString(15732)))[0]);
			ObjectView screen = bed.RoomView.FindViewByName(ResourceDecoder.ReadResourceString(12508));
			ObjectView indicator = bed.RoomView.FindViewByName(ResourceDecoder.ReadResourceString(24790));
			ObjectView glow = bed.RoomView.FindViewByName(ResourceDecoder.ReadResourceString(24818));
			ObjectList holders = bed.Object.GetObjectsOn(ResourceDecoder.ReadResourceString(24840)) as ObjectList;
			DHObject holder = null;
			// A holder counts only when exactly one object is in the slot; none, or several, is
			// treated as an empty bed.
			if (holders != null)
			{
				if (holders.Count == 1)
				{
					holder = holders[0] as DHObject;
				}
			}

			// Empty bed, or the excluded person type: the screen fades out by 0.01 per call, and
			// the holder is drawn at layer 1000 above the sprite at layer 1.
			if (holder == null || holder.PersonType.IsEqualToString(ResourceDecoder.ReadResourceString(16086)))
			{
				sprite.Object.State = "";
				if (screen.GetOpacityValue() > 0)
				{
					screen.SetOpacityValue(screen.GetOpacityValue() - 0.01f);
				}
				indicator.SetHidden(true);
				sprite.layoutController.SetLayerIndex(1);
				if (holder != null)
				{
					bed.FindObjectView(holder).layoutController.SetLayerIndex(1000);
				}
				glow.SetOpacityValue(0f);
			}
			else
			{
				sprite.layoutController.SetLayerIndex(1000);
				if (holder.PersonType.IsEqualToString(ResourceDecoder.ReadResourceString(13390))
					|| holder.PersonType.IsEqualToString(ResourceDecoder.ReadResourceString(13400)))
				{
					sprite.Object.State = ResourceDecoder.ReadResourceString(13790);
				}
				else
				{
					sprite.Object.State = ResourceDecoder.ReadResourceString(24858);
				}

				if (screen.GetOpacityValue() < 1)
				{
					screen.SetOpacityValue(screen.GetOpacityValue() + 0.01f);
				}

				// The indicator is hidden for the second half of each second. The glow dims during
				// the first 800 ms of each 1600 ms cycle and brightens during the rest, clamped to
				// 0 to 1.
				int millis = DateTime.UtcNow.Second * 1000 + DateTime.UtcNow.Millisecond;
				indicator.SetHidden(millis % 1000 > 500);
				if (millis % 1600 <= 800)
				{
					glow.SetOpacityValue(glow.GetOpacityValue() - 0.02f);
				}
				else
				{
					glow.SetOpacityValue(glow.GetOpacityValue() + 0.02f);
				}
				if (glow.GetOpacityValue() > 1)
				{
					glow.SetOpacityValue(1f);
				}
				else if (glow.GetOpacityValue() < 0f)
				{
					glow.SetOpacityValue(0f);
				}

				// Objects in the checked slot of that named view keep the indicator hidden,
				// whatever the blink phase.
				if (((ObjectList)bed.RoomView.FindViewByName(ResourceDecoder.ReadResourceString(23308)).Object.GetObjectsOn(ResourceDecoder.ReadResourceString(24872))).Count > 0)
				{
					indicator.SetHidden(true);
				}

				foreach (SceneNode subview in bed.FindObjectView(holder).GetSubviewList())
				{
					subview.SetOpacityValue(0f);
				}
			}

			sprite.UpdateImage();
			// Centres the sprite on the bed with an 8-unit offset: a bed 200 wide and a sprite 100
			// wide give 100 + 50 + 8 = 158.
			sprite.SetLogicalPosition(new CCPoint(bed.Object.Width / 2f + (bed.Object.Width - sprite.Object.Width) / 2f + 8f, bed.Object.Height / 2f + (bed.Object.Height - sprite.Object.Height) / 2f + 8f));
			sprite.Object.Center = sprite.GetLogicalPosition();

			if (bed.Object.Bool(ResourceDecoder.ReadResourceString(24898)))
			{
				// When enabled, the bed moves 0.5 per call, down or up as the second flag selects,
				// and stays clamped between 550 and 570.
				float height = bed.Object.Center.Y;
				if (bed.Object.Bool(ResourceDecoder.ReadResourceString(24920)))
				{
					height -= 0.5f;
				}
				else
				{
					height += 0.5f;
				}
				if (height < 550f)
				{
					height = 550f;
				}
				if (height > 570f)
				{
					height = 570f;
				}
				bed.Object.Center = new CCPoint(bed.Object.Center.X, height);
				bed.SetLogicalPosition(bed.Object.Center);
			}
		}

		public static void Move_bed_tray(ObjectView table)
		{
		}

		public static void Xray_machine_init(ObjectView camera)
		{
			ObjectView bed = camera.RoomView.FindViewByName(ResourceDecoder.ReadResourceString(24934));
			ObjectView xray = camera.RoomView.FindViewByName(ResourceDecoder.ReadResourceString(24968));

			// Stores the bed and x-ray views on the camera and the camera on the bed, so handlers
			// can reach each other's views without a name lookup.
			camera.Object.TempObject(ResourceDecoder.ReadResourceString(25008), bed);
			camera.Object.TempObject(ResourceDecoder.ReadResourceString(25024), xray);
			bed.Object.TempObject(ResourceDecoder.ReadResourceString(25046), camera);
		}
	}
}
