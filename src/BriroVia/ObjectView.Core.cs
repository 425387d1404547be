using System;
using Box2D.Dynamics;
using CocosSharp;
using Actions;
using App.Playback;
using DictionaryTypes;
using Game.Levels;
using Resources;
using Scene;

namespace BriroVia
{
	/// <summary>
	/// The view of one DHObject: its model, the room view it stands in, its sounds, ghost and interaction state.
	/// </summary>
	internal partial class ObjectView : SceneNode
	{
		/// <summary>
		/// The model object this view shows.
		/// </summary>
		public DHObject Object { get; private set; }

		/// <summary>
		/// The room view (PlayLayer) this view stands in, directly or through its holders; null when it stands in none.
		/// </summary>
		public PlayLayer RoomView
		{
			get
			{
				for (SceneNode parent = GetSceneParent(); parent != null; parent = parent.GetSceneParent())
				{
					if (parent is PlayLayer)
					{
						return (PlayLayer)parent;
					}
				}
				return null;
			}
		}

		/// <summary>
		/// The context the view was made for ("fg"/"f" for the fetcher pages, "ghost" for ghosts); held views get their holder's.
		/// </summary>
		private string holdContext;

		public b2Body B2Body { get; set; }
		public BufferedMedia.BufferedMediaExo BackgroundSound { get; set; }
		public string BackgroundSoundFile { get; set; }
		public AudioPlayer sound;
		public AudioPlayer finishingSound;
		public string SoundFile { get; set; }
		public float MuteLevel { get; set; }

		/// <summary>
		/// The copy of this view shown in the room while this one, held, is hidden; and the view a ghost stands for.
		/// </summary>
		public ObjectView Ghost { get; set; }
		public ObjectView GhostOf { get; set; }

		public ObjectView _interactingWith;
		public SpriteConfig InteractingWithAction { get; set; }
		public bool InteractingWithFrameLock { get; set; }

		/// <summary>
		/// The view this one is interacting with while moving; setting it ends the current interaction.
		/// </summary>
		public ObjectView InteractingWith
		{
			get
			{
				return _interactingWith;
			}
			set
			{
				InteractingWithInteraction(value, null);
			}
		}

		public bool ForFetcher { get; set; }
		public CCPoint FetcherPoint { get; set; }
		public float FetcherScale { get; set; }

		public bool InteractionsDisabled { get; set; }
		public bool AnimationsDisabled { get; set; }
		public bool AwaitingPlacing { get; set; }
		public bool Anims_initialised { get; set; }
		public bool Animating { get; set; }
		public bool Drawn_once { get; set; }

		public string CurrentImage { get; set; }
		public string CurrentOverlayImage { get; set; }
		public CCSprite Overlaysprite { get; set; }
		public CCSprite Clothing { get; set; }
		public bool[] TransparencyData { get; set; }
		public PlistDictionary TryWearing { get; private set; }

		public int ObjectSyncVal { get; set; }
		public bool MPClocalDrag { get; set; }
		public bool MPCisLocalTouch { get; set; }
		private bool disposed;

		public ObjectView(DHObject o) : this(o, false)
		{
		}

		public ObjectView(DHObject o, bool forFetcher) : this(o, forFetcher, null)
		{
		}

		public ObjectView(DHObject o, bool forFetcher, string context) : base()
		{
			Object = o;
			ForFetcher = forFetcher;
			holdContext = context;
			SoundFile = o.SoundFile;
			TryWearing = new PlistDictionary();
			MPCisLocalTouch = true; // a single player: every touch is local
			UpdateImage();
		}

		public string GetHoldContext()
		{
			return holdContext;
		}

		/// <summary>
		/// A ghost becomes a plain view again: full opacity and its own scale.
		/// </summary>
		public void ClearGhostState()
		{
			layoutController.ApplyLocalOpacity(1f);
			float scale = (float)Object.NumberValue(ResourceDecoder.ReadResourceString(8224));
			ApplyUniformScale(scale != 0f ? scale : 1f);
		}

		/// <summary>
		/// A held item has settled in its holder: no partner, no position tween left.
		/// </summary>
		public void AllDone()
		{
			InteractingWith = null;
			StopPositionAction();
		}

		public void PlayDropSound()
		{
			if (RoomView == null)
			{
				return;
			}
			RoomView.GetSound(Object.StringValue(ResourceDecoder.ReadResourceString(20232)), false);
		}

		/// <summary>
		/// A swinging object hangs from the middle of its top edge and turns to face the point (room coordinates);
		/// its angle is kept in "angle" (plus "swing_offset"), its speed in "angular_velocity", its turn in "rotation".
		/// </summary>
		public void SwingToPoint(CCPoint point)
		{
			CCPoint pivot = new CCPoint(Object.Center.X, Object.Center.Y - Object.Height / 2f);
			if (GetSceneParent() != null && RoomView != null)
			{
				pivot = GetSceneParent().ConvertPointBetween(pivot, RoomView);
			}
			double angle = -Math.Atan2(point.X - pivot.X, point.Y - pivot.Y) + Object.NumberValue(ResourceDecoder.ReadResourceString(10960));
			double previous = Object.NumberValue(ResourceDecoder.ReadResourceString(10988));
			Object.NumberValue(ResourceDecoder.ReadResourceString(11002), angle - previous);
			Object.NumberValue(ResourceDecoder.ReadResourceString(10988), angle);
			Object.NumberValue(ResourceDecoder.ReadResourceString(11038), angle);
			SetRotationDegrees((float)(angle * 180d / Math.PI));
		}

		/// <summary>
		/// A door is drawn swung open on its left hinge (narrowed and skewed) when open, flat when closed.
		/// </summary>
		public void DoCocosDoorTransform()
		{
			float scale = (float)Object.NumberValue(ResourceDecoder.ReadResourceString(8224));
			if (scale == 0f)
			{
				scale = 1f;
			}
			if (Object.Open)
			{
				ScaleX = scale * 0.4f;
				SetSkewYAngle(-15f);
				SetLogicalPosition(new CCPoint(Object.Center.X - Object.Width * scale * 0.3f, Object.Center.Y));
			}
			else
			{
				ScaleX = scale;
				SetSkewYAngle(0f);
				SetLogicalPosition(Object.Center);
			}
		}

		internal sealed class HoldContext
		{
			public ObjectView Owner;

			internal void ResetGhost()
			{
				if (Owner.Ghost != null && Owner.GetSceneParent() != null)
				{
					Owner.Ghost.ApplyUniformScale(Owner.GetSceneParent().GetScaleXValue());
				}
			}
		}

		internal sealed class PartialFadeStep
		{
			public ObjectView Owner;

			internal void Fade()
			{
				Owner.SetOpacityValue(0.5f);
			}
		}

		internal sealed class FullFadeStep
		{
			public ObjectView Owner;

			internal void Fade()
			{
				Owner.SetOpacityValue(1f);
			}
		}

		internal static class Statics
		{
			public static string pets => ResourceDecoder.ReadResourceString(5042);
			public static string costume => ResourceDecoder.ReadResourceString(10766);
			public static string pet => ResourceDecoder.ReadResourceString(39808);
			public static string Height => ResourceDecoder.ReadResourceString(41044);
			public static string overlayImageInverseFile => ResourceDecoder.ReadResourceString(11104);
			public static string animateConstantly => ResourceDecoder.ReadResourceString(8178);
			public static string Image => ResourceDecoder.ReadResourceString(5210);
			public static readonly string _image = "_image";
			public static readonly string left_point_handled = "left_point_handled";
			public static readonly string can_have_children_regardless = "can_have_children_regardless";
			public static readonly string hangable_object = "hangable_object";
			public static readonly string CollapseObjectIfUnfit = "CollapseObjectIfUnfit";
			public static readonly string fall_vars = "fall_vars";
			public static readonly string fetcher_frame_data = "fetcher_frame_data";
			public static readonly string min_image = "min_image";
		}
	}
}
