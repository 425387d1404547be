/*
 * Hosts a level's object views, keeps them matched to the level's object list, answers hit-testing
 * and depth queries, plays cached sound effects and looping music, and runs a Box2D world whose
 * dynamic bodies move their views. LoadLevel stores the level and flags layout. DrawRect adds the
 * background and runs a first sync; after that, LayoutSubviews syncs again only after
 * MarkLayoutDirty. The name index, hittable list and interaction list are built lazily and are all
 * cleared when AddView adds a subview. StepPhysics copies body positions back onto views at 90
 * points per meter, with Y flipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GameSprites;
using Assets;
using HomeLayout.Scenes;
using Vehicles;
using App.Playback;
using Scene;
using BriroVia;
using BufferedMedia;
using Utilities;
using AnimationPlayback;
using Engine;
using PhysicsContacts;
using ExtensionMethods;
using Box2D.Common;
using Box2D.Dynamics;
using Box2D.Collision.Shapes;
using CocosSharp;
using Resources;


namespace Game.Levels
{
	internal partial class PlayLayer : SceneNode, System.IDisposable
	{
		protected TextureSprite ArtAssets;
		protected Room2 CurrentLevel;
		protected bool RunningFlag;
		/// <summary>
		/// Players cached by name: LoadSound fills this, SetMuteLevel rescales every entry, and
		/// Dispose stops and disposes them all.
		/// </summary>
		protected Dictionary<string, AudioPlayer> SoundEffects = new Dictionary<string, AudioPlayer>();
		protected BufferedMediaExo BackgroundTrack;
		protected bool PausedFlag = false;
		/// <summary>
		/// The mute level from the last SetMuteLevel call, used to undo that attenuation before a
		/// new level is applied.
		/// </summary>
		protected double MuteFactor;
		/// <summary>
		/// Set by MarkLayoutDirty; LayoutSubviews syncs views only while this is true, then clears
		/// it.
		/// </summary>
		protected bool LayoutDirty;
		/// <summary>
		/// Lazy name-to-view index; null means GetViewByName rebuilds it on its next call.
		/// </summary>
		protected Dictionary<string, ObjectView> ViewsByName;
		protected CCRawList<ObjectView> InteractionCache;
		/// <summary>
		/// Views that ProcessInteractions visits on each call; RegisterActiveView keeps entries
		/// unique.
		/// </summary>
		protected CCRawList<ObjectView> ActiveViews;
		/// <summary>
		/// Lazily built by GetDepthAt and reset by ClearCaches.
		/// </summary>
		protected List<ObjectView> HittableViews;
		protected b2World PhysicsWorld;
		protected b2ContactListener ContactListener;
		bool disposed = false;
		double zoom;

		public double Zoom
		{
			get { return zoom; }
			set { zoom = value; }
		}

		public Room2 Level
		{
			get { return CurrentLevel; }
		}

		public bool IsRunning
		{
			get { return RunningFlag; }
			set { RunningFlag = value; }
		}

		public bool IsPaused
		{
			get { return PausedFlag; }
		}

		/// <summary>
		/// The physics world is created here, so its boundary edges use the content size that the
		/// base constructor derives from these bounds.
		/// </summary>
		public PlayLayer (CGRect bounds)
			: base(bounds)
		{
			ArtAssets = null;
			Zoom = 0;
			ViewsByName = null;
			InteractionCache = null;
			HittableViews = null;
			CreateWorld();
			ActiveViews = new CCRawList<ObjectView>(false);
		}

		/// <summary>
		/// Only records the level; views are created later by DrawRect or a layout pass.
		/// </summary>
		public void LoadLevel(Room2 environment)
		{
			CurrentLevel = environment;
			EnableNeedsLayout();
		}

		/// <summary>
		/// Each call builds a new background sprite and attaches it. The level's ForceShowAll is
		/// set only for the duration of the sync and is cleared afterwards.
		/// </summary>
		public override void DrawRect(CGRect bounds)
		{
			ArtAssets = TextureSprite.FromTextureName(CurrentLevel.GetBackgroundName());
			SetAnimatedChild(new SkewSprite(CurrentLevel.GetBackgroundName(), null));
			GetAnimatedChild().AnchorPoint = new CCPoint(0.5f, 0.5f);
			GetAnimatedChild().ContentSize = new CCSize(CurrentLevel.GetScaleFactor(), CurrentLevel.GetViewHeight());
			GetAnimatedChild().FlipY = true;
			AttachChild(GetAnimatedChild());
			CurrentLevel.ForceShowAll = true;
			SyncViewsWithLevel();
			CurrentLevel.ForceShowAll = false;
		}

		/// <summary>
		/// Scans direct subviews in order, skipping hidden ones and those with animations disabled.
		/// It returns the first view that owns the object itself or finds it through its own
		/// FindObjectView, and null if none does.
		/// </summary>
		public ObjectView FindViewForObject(DHObject find)
		{
			foreach (var o in GetSubviewList()) {
				if (o.IsHidden()) continue;
				if(o is ObjectView) {
					ObjectView ov = (ObjectView)o;
					if(ov.AnimationsDisabled) continue;
					if(ov.Object == find) return ov;
					var fov = ov.FindObjectView(find);
					if(fov != null) return fov;
				}
			}
			return null;
		}

		/// <summary>
		/// On first use, indexes every descendant view with animations enabled by object name,
		/// where a later view with the same name replaces an earlier one. A null name returns null
		/// without building the index.
		/// </summary>
		public ObjectView GetViewByName(string find)
		{
			ObjectView ret = null;
			if (find == null)
			{
				return null;
			}
			if(ViewsByName == null) {
				ViewsByName = new System.Collections.Generic.Dictionary<string, ObjectView>();
				foreach (var o in CollectDescendants()) {
					if(o is ObjectView) {
						if(((ObjectView)o).AnimationsDisabled) continue;
						ViewsByName[((ObjectView)o).Object.Name] = ((ObjectView)o);
					}
				}
			}

			ret = null;

			ViewsByName.TryGetValue(find, out ret);

			return ret;
		}

		/// <summary>
		/// Unlike GetViewByName, this checks only direct subviews, rebuilds no index and ignores
		/// visibility.
		/// </summary>
		public ObjectView FindViewByName(string find)
		{
			foreach (var o in GetSubviewList())
			{
				if (o == null)
				{
					continue;
				}
				if (o is ObjectView)
				{
					ObjectView ov = (ObjectView)o;
					if (ov.Object.Name.IsEqualToString(find))
					{
						return ov;
					}
				}
			}
			return null;
		}

		public override void LayoutSubviews()
		{
			if (LayoutDirty)
			{
				SyncViewsWithLevel();
			}
			LayoutDirty = false;
		}

		public void MarkLayoutDirty()
		{
			LayoutDirty = true;
			MarkLayoutPending();
		}

		/// <summary>
		/// Starts from a copy of the level's base objects and removes every object that already has
		/// a descendant view, so only the objects left over get new views. When there are no
		/// subviews yet, new views take their logical position directly instead of calling
		/// UpdatePosition.
		/// </summary>
		public void SyncViewsWithLevel()
		{
			var objects = new System.Collections.Generic.List<DHObject>(CurrentLevel.GetBaseObjects());
			bool notAdded = GetSubviewList().Count == 0;

			foreach (var q in GetDescendants())
			{
				if(!(q is ObjectView)) continue;
				ObjectView ov = (ObjectView)q;
				DHObject o = ov.Object;
				objects.Remove(o);
				// A view created while its object was hidden is placed once, here, after the
				// object becomes visible.
				if(ov.AwaitingPlacing && !o.Hidden) {
					ov.AwaitingPlacing = false;
					if(o.Animator_method == null || o.BoolValue(ResourceDecoder.ReadResourceString(8178))) {
						if(o.Movable) {
							o.PlaceAtMinz(o.Center, o.Depth);
							ov.UpdatePosition();
						}
					}
				}
				// Moving objects, and views nested inside other views, keep their current layer
				// index.
				if(o.Moving) continue;
				if(!(ov.GetSceneParent() is PlayLayer)) continue;
				// Layer index is depth times 200 plus a per-object offset, so depth 3 with offset
				// 5 gives 605; an open door adds 50, giving 655.
				ov.layoutController.SetLayerIndex((int)(o.Depth * 200 + ov.Object.NumberValue(ResourceDecoder.ReadResourceString(8208))));
				if(ov.Object.door && ov.Object.Open) {
					ov.layoutController.SetLayerIndex(ov.layoutController.GetLayerIndex()+50);
				}
			}

			if (objects.Count > 0)
			{
				ViewsByName = null;
			}

			// Each object still in the list has no view yet and gets one now.
			foreach (DHObject o in objects)
			{
				var ov = new ObjectView(o);
				ov.SetLogicalPosition(o.Center);
				AddView(ov);
				if(o.NumberValue(ResourceDecoder.ReadResourceString(8224)) != 0) {
					ov.ApplyUniformScale((float)o.NumberValue(ResourceDecoder.ReadResourceString(8224)));
				}
				if(!o.Position_state.IsEqualToString(ResourceDecoder.ReadResourceString(8238))
					&& !o.BoolValue(ResourceDecoder.ReadResourceString(8256))) {
					if(o.Animator_method == null || o.BoolValue(ResourceDecoder.ReadResourceString(8178))) {
						// A nonzero offset lowers the center before placing, e.g. Y 300 with
						// offset 20 becomes 280.
						if(o.NumberValue(ResourceDecoder.ReadResourceString(5072)) != 0 && !o.Hidden) {
							o.Center = new CCPoint(o.Center.X, o.Center.Y - (float)o.NumberValue(ResourceDecoder.ReadResourceString(5072)));
						}
						if(o.Movable && !o.Hidden) {
							o.PlaceAtMinz(o.Center, o.Depth - (float)o.NumberValue(ResourceDecoder.ReadResourceString(8278)));
						}
					}
					// Flags the view so the first loop of a later sync places it once the object
					// is shown.
					if(o.Hidden) ov.AwaitingPlacing = true;
					if(!notAdded) {
						ov.UpdatePosition();
					} else {
						ov.SetLogicalPosition(o.Center);
					}
				}
				// Same layer formula as above, without the open-door bump; door views get their
				// own transform instead.
				ov.layoutController.SetLayerIndex((int)(o.Depth * 200 + ov.Object.NumberValue(ResourceDecoder.ReadResourceString(8208))));
				if(o.door) ov.DoCocosDoorTransform();
				// Only objects with this flag get a physics body.
				if(o.BoolValue(ResourceDecoder.ReadResourceString(8296))) {
					CreateBody(ov);
				}
			}
		}

		public void Resume()
		{
			PausedFlag = false;
		}

		public void Pause()
		{
			PausedFlag = true;
		}

		public void OnActivated()
		{
		}

		/// <summary>
		/// Reuses or creates the cached player and starts it. When ifNotPlaying is true, a player
		/// that is already playing is left alone instead of restarted. Returns null for a null name
		/// or a player that could not be created.
		/// </summary>
		public AudioPlayer GetSound(string music, bool ifNotPlaying)
		{
			AudioPlayer md = LoadSound(music, ifNotPlaying);
			if (md != null && (!ifNotPlaying || !md.IsPlaying))
			{
				md.Play();
			}
			return md;
		}

		/// <summary>
		/// A player that fails to create is not cached, so later calls try to create it again.
		/// </summary>
		public AudioPlayer LoadSound(string music, bool ifNotPlaying)
		{
			AudioPlayer md = null;
			if (music == null)
			{
				return null;
			}
			ObjectActions.GetInstance();
			if (SoundEffects.TryGetValue(music, out md))
			{
				return md;
			}
			md = AudioPlayer.Create(music, true);
			if (md != null)
			{
				SoundEffects[music] = md;
			}
			return md;
		}

		/// <summary>
		/// Only cached players can be stopped; an unknown name does nothing.
		/// </summary>
		public void StopSound(string music)
		{
			AudioPlayer md = null;

			SoundEffects.TryGetValue(music, out md);

			if (md == null)
				return;

			md.Stop();
		}

		/// <summary>
		/// v is the muted fraction: 0 leaves volume at full and 1 silences it. Each stored volume
		/// is first divided by (1 - previous MuteFactor) to recover its base, then multiplied by (1
		/// - v). For example, base 0.8 under mute 0.5 is stored as 0.4; a new v of 0.25 gives 0.4 /
		/// 0.5 × 0.75 = 0.6. The greater-than-zero and MuteFactor-below-1 guards keep the division
		/// away from zero.
		/// </summary>
		public void SetMuteLevel(double v)
		{
			foreach (var o in GetDescendants())
			{
				if (o is ObjectView)
				{
					((ObjectView)o).MuteLevel = (float)v;
				}
			}

			foreach (string k in SoundEffects.Keys)
			{
				float effectVolume = SoundEffects[k].Volume;
				if (effectVolume > 0 && MuteFactor < 1)
				{
					effectVolume /= (float)(1 - MuteFactor);
				}
				SoundEffects[k].Volume = effectVolume * (float)(1 - v);
			}

			if (BackgroundTrack != null)
			{
				double baseVolume = BackgroundTrack.GetVolume();
				if (baseVolume > 0 && MuteFactor < 1)
				{
					baseVolume /= (1 - MuteFactor);
				}
				baseVolume *= (1 - v);
				BackgroundTrack.SetVolume((float)baseVolume);
			}
			MuteFactor = v;
		}

		/// <summary>
		/// Caches are cleared before the view is added, so the next lazy rebuild includes it.
		/// </summary>
		public void AddView(SceneNode v)
		{
			ClearCaches();
			ClearNameIndex();
			base.AddSubview(v);
		}

		/// <summary>
		/// Loops indefinitely (-1), starts at once, and becomes the track that SetMuteLevel and
		/// StopMusic act on.
		/// </summary>
		public BufferedMediaExo LoadMusic(string track)
		{
			BufferedMediaExo md = new BufferedMediaExo();
			md.Load(track);
			md.SetNumberOfLoops(-1);
			md.PlayClip();
			BackgroundTrack = md;
			return BackgroundTrack;
		}

		/// <summary>
		/// Stops the track, then releases it and clears the reference, so a second call does
		/// nothing.
		/// </summary>
		public void StopMusic()
		{
			BufferedMediaExo md = BackgroundTrack;
			if (md != null)
			{
				md.StopClip();
			}
			md = BackgroundTrack;
			if (md != null)
			{
				md.ReleaseClip();
			}
			BackgroundTrack = null;
		}

		/// <summary>
		/// Hit-tests the frame's midpoint against every descendant view. It skips views held by o,
		/// the collided view itself, and views held by collided. The deepest hit is kept, with
		/// later views winning ties, and the result is true only if that view is o.
		/// </summary>
		public bool IsTopmostInRect(ObjectView o, CGRect frame, ObjectView collided)
		{
			CCPoint p = new CCPoint(CGRect.GetMidX(frame), CGRect.GetMidY(frame));
			var objsAtSamePoint = this.GetDescendants();
			ObjectView overhead = null;
			foreach (var q in objsAtSamePoint)
			{
				if (!(q is ObjectView))
				{
					continue;
				}
				var oo = ((ObjectView)q);

				if (oo.Object.IsHeldBy(o.Object))
				{
					continue;
				}

				var collidedObjView = (ObjectView)oo.HitTestPointVisible(
					this.ConvertPointBetween(p, oo)
				);

				if (collidedObjView == null)
				{
					continue;
				}

				if (collidedObjView == collided)
				{
					continue;
				}

				if (collidedObjView.Object.Held_by == collided.Object)
				{
					continue;
				}

				if (overhead == null || overhead.Object.Depth <= collidedObjView.Object.Depth)
				{
					overhead = collidedObjView;
				}
			}

			return overhead == o;
		}

		/// <summary>
		/// Any positive z becomes 10000; otherwise views deeper than z are skipped. Only direct
		/// subviews are tested. The deepest hit wins, with later views winning ties. collided must
		/// be non-null whenever something is hit, since its object is read.
		/// </summary>
		public ObjectView FindNearestView(CCPoint location, int z, ObjectView collided)
		{
			ObjectView overhead = null;
			if (z > 0)
			{
				z = 10000;
			}
			foreach (var o in GetSubviewList())
			{
				if (o == collided)
				{
					continue;
				}
				if (!(o is ObjectView))
				{
					continue;
				}
				if (!(((ObjectView)o).Object.Depth <= z))
				{
					continue;
				}
				ObjectView collidedObjView = (ObjectView)((ObjectView)o).HitTestPointVisible(
					ConvertPointBetween(location, o));
				if (collidedObjView == null)
				{
					continue;
				}
				if (collidedObjView.Object.Held_by == collided.Object)
				{
					continue;
				}
				if (overhead == null || overhead.Object.Depth <= collidedObjView.Object.Depth)
				{
					overhead = collidedObjView;
				}
			}
			return overhead;
		}

		/// <summary>
		/// Returns the depth of the deepest visible hit among views whose object has the cached
		/// flag, truncated to an int, or 0 when nothing is hit.
		/// </summary>
		public int GetDepthAt(CCPoint location)
		{
			ObjectView overhead;
			overhead = null;
			if (HittableViews == null)
			{
				HittableViews = new List<ObjectView>();
				foreach (var o in this.GetDescendants())
				{
					if (o is ObjectView)
					{
						if (((ObjectView)o).Object.Bool(ResourceDecoder.ReadResourceString(8326)))
						{
							HittableViews.Add((ObjectView)o);
						}
					}
				}
			}
			foreach (var o in HittableViews)
			{
				var collidedObjView = (ObjectView)o.HitTestPointVisible(
					this.ConvertPointBetween(location, o));
				if (collidedObjView == null)
				{
					continue;
				}
				if (overhead == null || overhead.Object.Depth <= collidedObjView.Object.Depth)
				{
					overhead = collidedObjView;
				}
			}
			if (overhead != null)
			{
				return (int)overhead.Object.Depth;
			}
			return 0;
		}

		/// <summary>
		/// Tests radii 1, 6, 11, 16 and 21, every pass running even after a hit. Each subview is
		/// cast to ObjectView, so every subview must be one.
		/// </summary>
		public override SceneNode HitTest(CCPoint point)
		{
			float r = 1;
			ObjectView tapped = null;
			float triesLimit = 26;
			while (r < triesLimit)
			{
				ObjectView apex = null;
				foreach (ObjectView c3 in GetSubviewList())
				{
					if (c3 == null) continue;
					var collidedObjView = (ObjectView)c3.HitTestWithRadius(ConvertPointBetween(point, c3), r);
					if (collidedObjView != null)
					{
						// Within a pass, the candidate replaces apex when its depth plus hit
						// priority is at least as large as apex's. At equal depth it also wins
						// with a higher layer index, or with an equal layer index when it is not
						// held.
						if (apex == null || apex.Object.Depth + apex.Object.HitPriority <=
						  collidedObjView.Object.Depth + collidedObjView.Object.HitPriority
						  || (apex.Object.Depth == collidedObjView.Object.Depth
						  && collidedObjView.layoutController.GetLayerIndex()
						   > apex.layoutController.GetLayerIndex())
						  || (apex.Object.Depth == collidedObjView.Object.Depth
						  && collidedObjView.layoutController.GetLayerIndex()
						   == apex.layoutController.GetLayerIndex()
							&& !collidedObjView.Object.IsHeld))
						{
							apex = collidedObjView;
						}
					}
				}
				r += 5;
				// A wider pass overrides an earlier result only with a strictly larger depth plus
				// priority. For example, a sum of 3 found at radius 1 gives way to a sum of 5
				// found at radius 6.
				if (apex != null)
				{
					if (tapped == null || tapped.Object.Depth + tapped.Object.HitPriority < apex.Object.Depth + apex.Object.HitPriority)
					{
						tapped = apex;
					}
				}
			}
			return tapped;
		}

		/// <summary>
		/// Uses 90 points per meter with gravity pointing down Y. Four static edges (bottom, top,
		/// left, right) enclose the content rectangle; for example, 900×450 points gives a 10×5
		/// meter box.
		/// </summary>
		void CreateWorld()
		{
			CCSize worldSize = GetContentRect().size;
			b2Vec2 Gravity = new b2Vec2(0.0f, -9.81f);
			PhysicsWorld = new b2World(Gravity);
			ContactListener = new ContactHandler();
			PhysicsWorld.SetContactListener(ContactListener);
			PhysicsWorld.SetContinuousPhysics(true);
			b2BodyDef groundBodyDef = new b2BodyDef();
			groundBodyDef.position.Set(0.0f, 0.0f);
			b2Body groundBody = PhysicsWorld.CreateBody(groundBodyDef);
			b2EdgeShape groundBox = new b2EdgeShape();
			groundBox.Set(new b2Vec2(0.0f, 0.0f), new b2Vec2(worldSize.Width / 90.0f, 0.0f));
			groundBody.CreateFixture(groundBox, 0.0f);
			groundBox.Set(new b2Vec2(0.0f, worldSize.Height / 90.0f),
				new b2Vec2(worldSize.Width / 90.0f, worldSize.Height / 90.0f));
			groundBody.CreateFixture(groundBox, 0.0f);
			groundBox.Set(new b2Vec2(0.0f, worldSize.Height / 90.0f), new b2Vec2(0.0f, 0.0f));
			groundBody.CreateFixture(groundBox, 0.0f);
			groundBox.Set(new b2Vec2(worldSize.Width / 90.0f, worldSize.Height / 90.0f),
				new b2Vec2(worldSize.Width / 90.0f, 0.0f));
			groundBody.CreateFixture(groundBox, 0.0f);
		}

		/// <summary>
		/// The position goes through ConvertPointTo against the view's scene parent, then becomes
		/// meters with Y flipped against the level's view height. For example, point (180, 100)
		/// with height 640 gives (2, 6). The rotation is negated and turned into radians. userData
		/// links the body back to the view for StepPhysics and Dispose.
		/// </summary>
		public void CreateBody(ObjectView o)
		{
			b2BodyDef bodyDef = new b2BodyDef();
			bodyDef.type = b2BodyType.b2_dynamicBody;
			CCPoint position = ConvertPointTo(o.GetLogicalPosition(), o.GetSceneParent());
			CCPoint halfSize = new CCPoint(
				(float)(o.GetContentRect().size.Width / 90.0f / 2),
				(float)(o.GetContentRect().size.Height / 90.0f / 2));
			bodyDef.position.Set(position.X / 90f, (Level.GetViewHeight() - position.Y) / 90f);
			bodyDef.angle = (float)(-o.Object.Rotation / 180.0 * Math.PI);
			bodyDef.userData = o;
			b2Body body = PhysicsWorld.CreateBody(bodyDef);

			b2FixtureDef fixtureDef = new b2FixtureDef();
			if (!o.Object.StringValue(ResourceDecoder.ReadResourceString(8338)).IsEqualToString(ResourceDecoder.ReadResourceString(8352)))
			{
				b2PolygonShape dynamicBox = new b2PolygonShape();
				// Half extents are the content size divided by 90 and by 2, so 90×180 points gives
				// 0.5 by 1 meter.
				dynamicBox.SetAsBox(halfSize.X, halfSize.Y);
				fixtureDef.shape = dynamicBox;
			}
			else
			{
				b2CircleShape circle = new b2CircleShape();
				// Radius is width / 1.6 / 2 / 90, so width 144 gives 0.5 meters.
				circle.Radius = (float)(o.Object.Width / 1.6 / 2 / 90);
				fixtureDef.shape = circle;
			}
			fixtureDef.density = (float)o.Object.NumberValue(ResourceDecoder.ReadResourceString(8368));
			// Density below 0.001 falls back to 10, and restitution of exactly 0 falls back to
			// 0.75.
			if (fixtureDef.density < 0.001)
			{
				fixtureDef.density = 10.0f;
			}
			fixtureDef.friction = (float)o.Object.NumberValue(ResourceDecoder.ReadResourceString(8386));
			fixtureDef.restitution = (float)o.Object.NumberValue(ResourceDecoder.ReadResourceString(8406));
			if (fixtureDef.restitution == 0)
			{
				fixtureDef.restitution = 0.75f;
			}
			body.CreateFixture(fixtureDef);
			body.SetType(b2BodyType.b2_dynamicBody);
			o.B2Body = body;
		}

		/// <summary>
		/// Steps by the animation frame delta. For levels wider than 1024 whose frame delta exceeds
		/// 0.18 seconds, iterations drop from 50/20 to 20/10.
		/// </summary>
		public void StepPhysics()
		{
			var velocityIterations = 50;
			var positionIterations = 20;
			if (CurrentLevel.GetScaleFactor() > 1024 && AnimationPlayer.ComputeFrameDelta() > 0.18)
			{
				velocityIterations = 20;
				positionIterations = 10;
			}
			PhysicsWorld.Step((float)AnimationPlayer.ComputeFrameDelta(), velocityIterations,
				positionIterations);
			for (b2Body body = PhysicsWorld.BodyList; body != null; body = body.Next)
			{
				if (body.UserData == null)
				{
					continue;
				}

				ObjectView ov = (ObjectView)body.UserData;
				// Converts meters back to points with Y flipped against the content height.
				CCPoint virtualPos = new CCPoint(body.Position.x * 90, GetContentRect().size.Height - body.Position.y * 90);
				// A NaN body is moved to the top-left with zero angle for later steps, while this
				// frame's view position falls back to the origin.
				if (float.IsNaN(virtualPos.X))
				{
					body.SetTransform(new b2Vec2(0,
					   GetContentRect().size.Height / 90),
					   0);
				}
				if (ov.GetSceneParent() == null)
				{
					continue;
				}
				CCPoint pos = ov.GetSceneParent()
						.ConvertPointTo(virtualPos, this);
				if (float.IsNaN(pos.X))
				{
					pos = new CCPoint(0, 0);
				}
				ov.SetLogicalPosition(pos);
				float angle3 = 0;
				SceneNode a = ov.GetSceneParent();
				// Subtracts the summed rotation of ObjectView ancestors so the view's on-screen
				// angle matches the body. For example, a body angle of -π/2 is 90°, which becomes
				// 60° inside a parent rotated 30°.
				while (a is ObjectView)
				{
					angle3 += a.GetRotationDegrees();
					a = a.GetSceneParent();
				}
				ov.SetRotationDegrees((float)(-body.Angle / Math.PI * 180 - angle3));
				ov.Object.Rotation = ov.GetRotationDegrees();
				// Held and moving objects keep their model Center; only the view moves.
				if (ov.Object.IsHeld)
				{
					continue;
				}
				if (!ov.Object.Moving)
				{
					ov.Object.Center = ov.GetLogicalPosition();
				}
			}
		}

		public void ClearNameIndex()
		{
			ViewsByName = null;
		}

		public void ClearCaches()
		{
			ClearNameIndex();
			HittableViews = null;
			InteractionCache = null;
		}

		public void RegisterActiveView(ObjectView f)
		{
			if (ActiveViews.Contains(f))
			{
				return;
			}
			ActiveViews.Add(f);
		}

		public void UnregisterActiveView(ObjectView f)
		{
			ActiveViews.Remove(f);
		}

		/// <summary>
		/// A frame lock, or a view with no action, skips that view for one call and clears the
		/// lock. A visible action makes the view the collider; otherwise its partner is. The
		/// handler is the Interactions method named by the identifier with its first letter
		/// upper-cased, e.g. push → Push, and it must take two ObjectViews and return bool. Lookups
		/// are cached, with null stored for missing methods. A false result ends the interaction.
		/// </summary>
		public void ProcessInteractions()
		{
			foreach (var oo in ActiveViews)
			{
				var view = oo;

				if (view.InteractingWithFrameLock || view.InteractingWithAction == null)
				{
					view.InteractingWithFrameLock = false;
					continue;
				}

				var collider = view.InteractingWith;
				var collided = view;
				if (view.InteractingWithAction.GetIsVisible())
				{
					collider = view;
					collided = view.InteractingWith;
				}

				Func<ObjectView, ObjectView, bool> d = null;
				if (!Interactions.DelegateCache.TryGetValue(view.InteractingWithAction.GetIdentifier(), out d))
				{
					MethodInfo method = typeof(Interactions).GetMethod(
								  view.InteractingWithAction.GetIdentifier().Substring(0, 1).ToUpper() +
								  view.InteractingWithAction.GetIdentifier().Substring(1), new Type[]
								  {
												typeof(ObjectView),
												typeof(ObjectView)
								  }
											  );
					if (method != null)
					{
						d = (Func<ObjectView, ObjectView, bool>)Delegate.CreateDelegate(typeof(Func<ObjectView, ObjectView, bool>), method);
					}
					Interactions.DelegateCache[view.InteractingWithAction.GetIdentifier()] = d;
				}

				if (d != null)
				{
					if (!d(collider, collided))
					{
						view.InteractingWith = null;
					}
				}
			}
		}

		/// <summary>
		/// Orders direct subviews deepest first. Each view's interaction subviews are added, even
		/// for hidden views, before the view itself. The view itself is added only if it is visible
		/// with interactions enabled. The list is reused until ClearCaches.
		/// </summary>
		public CCRawList<ObjectView> GetInteractionViews()
		{
			if (InteractionCache != null)
			{
				return InteractionCache;
			}
			var objv = new CCRawList<SceneNode>(GetSubviewList(), false);
			var all = new CCRawList<ObjectView>(100, false);
			foreach (var o in objv.OrderByDescending(i => ((ObjectView)i).Object.Depth).ToList())
			{
				all.AddRange(((ObjectView)o).GetSubViewsForInteractions());
				if (!o.IsHidden())
				{
					if (!((ObjectView)o).InteractionsDisabled)
					{
						all.Add((ObjectView)o);
					}
				}
			}
			InteractionCache = all;
			return all;
		}

		/// <summary>
		/// A repeated call returns at once. Disposing clears each body's back-reference on its
		/// view. It removes each subview from the animation player, stops that subview's sound and
		/// disposes it. Then it stops and disposes every sound player and stops the music. From the
		/// finalizer (disposing false) only the flag and the base dispose run.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposed)
			{
				return;
			}
			if (disposing)
			{
				PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(8432));
				InteractionCache = null;
				ViewsByName = null;
				HittableViews = null;
				{
					b2Body b = PhysicsWorld.BodyList;
					while (b != null)
					{
						if (b.UserData != null)
						{
							((ObjectView)b.UserData).B2Body = null;
						}
						b = (b.Next);
					}
				}
				{
					foreach (var c in GetSubviewList())
					{
						AnimationPlayer.Instance.RemoveViewTree((ObjectView)c);
						((ObjectView)c).StopSound();
						((CCNode)c).Dispose();
					}
				}
				foreach (string k in SoundEffects.Keys)
				{
					SoundEffects[k].Stop();
					SoundEffects[k].Dispose();
				}
				SoundEffects.Clear();
				StopMusic();
			}
			disposed = true;
			base.Dispose(disposing);
			GC.SuppressFinalize(this);
		}

		public override void Visit(ref CCAffineTransform parentTransform)
		{
			if (!Visible)
			{
				return;
			}
			RoomLayer sec = (RoomLayer)GetSceneParent();
			// Culling applies only to levels wider than 1024 with density 1 that are not being
			// dragged; all other cases use the base visit.
			if (CurrentLevel.GetScaleFactor() <= 1024 || sec.IsDragging() || CurrentLevel.GetDensity() != 1)
			{
				base.Visit(ref parentTransform);
				return;
			}
			// The visible window starts at the current slot times 512 and spans 1024 points, so
			// slot 2 covers 1024 to 2048.
			int center = sec.CurrentSlot() * 512;
			int rightEdge = center + 1024;
			if (transformIsDirty)
			{
				this.UpdateTransform();
			}
			CCAffineTransform transform;
			CCAffineTransform.Concat(ref affineLocalTransform, ref parentTransform, out transform);
			base.SortAllChildren();
			VisitRenderer(ref transform);
			if (base.Children == null)
			{
				return;
			}
			var elements = base.Children.Elements;
			int count = base.Children.Count;
			for (int i = 0; i < count; i++)
			{
				var c = elements[i];
				if (!c.Visible)
				{
					continue;
				}
				if (c is ObjectView)
				{
					ObjectView ov = (ObjectView)c;
					var minx = CGRect.GetMinX(ov.GetDisplayRect());
					var maxx = CGRect.GetMaxX(ov.GetDisplayRect());
					// Object views lying entirely outside the window are not visited; other
					// children always are.
					if (maxx < center)
					{
						continue;
					}
					if (minx > rightEdge)
					{
						continue;
					}
				}
				c.Visit(ref transform);
			}
		}

		~PlayLayer()
		{
			// Logs, then runs the dispose path without releasing managed members.
			PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(8472));
			Dispose(false);
		}
	}
}
