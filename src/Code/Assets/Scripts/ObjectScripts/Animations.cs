/*
 * Builds physics ropes out of chains of link objects, and updates two effect objects from their
 * state. Rope_init reuses or creates the links, makes the rope start a static body and joins each
 * link to the one before it with motorized revolute joints. It then pins the last link to the rope
 * end and gives the end a zero-force mouse joint, which it stores on the end object. Hairdryer and
 * Showerinit2 set the image state, sound volume and particle emission from the object's flags and
 * position.
 */
using System.Collections.Generic;

using CocosSharp;
using Box2D.Dynamics;
using Box2D.Common;
using Box2D.Dynamics.Joints;

namespace BriroVia
{
	internal partial class Animations
	{
		/// <summary>
		/// Returns false without creating joints when the first link has no view in the room;
		/// otherwise it returns true once all joints exist.
		/// </summary>
		public static bool Rope_init(ObjectView rope_start, ObjectView rope_end)
		{
			// Create a chain of objects ropeview(with weight) and create a revolute joint between then.
			Game.Levels.PlayLayer currentRoomView = rope_start.RoomView;
			// Links share the end object's name plus "_link", so a second call finds the links an
			// earlier call created instead of making new ones.
			string name = rope_end.Object.Name + "_link";
			List<DHObject> members = rope_start.Object.Room.FindObjectsByName(name);
			string holder = null;
			// A non-null holder is the slot name where the start object is held; the links then
			// come from that slot, not from the room search.
			if (rope_start.Object.Held_by != null) holder = rope_start.Object.Held_by.WhereHolding(rope_start.Object);

			if (holder != null)
			{
				var objectsOn = rope_start.Object.Held_by.GetObjectsOn(holder);
				Collections2.ObjectList links;
				// GetObjectsOn can return either one object or an ObjectList; the single case is
				// logged and wrapped so both cases share the loop below.
				if (objectsOn is DHObject)
				{
					Utilities.PlatformHelper.LogMessage(Resources.ResourceDecoder.ReadResourceString(18268) + rope_start.Object.Held_by.Name + Resources.ResourceDecoder.ReadResourceString(18318) + holder + Resources.ResourceDecoder.ReadResourceString(18334) + ((DHObject)objectsOn).Name);
					links = new Collections2.ObjectList(1);
					links.Add(objectsOn);
				}
				else
				{
					links = (Collections2.ObjectList)objectsOn;
				}
				members = new List<DHObject>();
				foreach (DHObject link in links)
				{
					members.Add(link);
				}
				// The slot also contains the rope's start and end, so they are removed, leaving
				// only the intermediate links.
				members.Remove(rope_start.Object);
				members.Remove(rope_end.Object);
			}

			// The link count comes from the start's "Rope_links" value, truncated to int.
			int n = (int)rope_start.Object.Value("Rope_links");
			string fileName = rope_start.Object.String(Resources.ResourceDecoder.ReadResourceString(18376));
			if (fileName == null)
			{
				fileName = rope_start.Object.String("File_name");
			}
			// In this case a different file name is used and the count is halved by integer
			// division, e.g. 9 links become 4.
			if (App.Options.DeviceReport.ReturnOne() < 2 && ExtensionMethods.MyExtensions.IsEqualToString(fileName, "Rope"))
			{
				fileName = Resources.ResourceDecoder.ReadResourceString(18420);
				n /= 2;
			}

			/* create links between which to apply the rope force */
			if (members.Count == 0)
			{
				// One dictionary describes every new link, so all n links get the same name and
				// the same settings.
				var linkData = new DictionaryTypes.PlistDictionary();
				ExtensionMethods.MyExtensions.SetObjectForKey(linkData, name, "Name");
				ExtensionMethods.MyExtensions.SetValueForKey(linkData, BoxingTypes.ValueBoxer.FromLong(0L), Resources.ResourceDecoder.ReadResourceString(5294));
				ExtensionMethods.MyExtensions.SetValueForKey(linkData, BoxingTypes.ValueBoxer.FromLong(0L), Resources.ResourceDecoder.ReadResourceString(5300));
				ExtensionMethods.MyExtensions.SetValueForKey(linkData, BoxingTypes.ValueBoxer.FromBool(true), Resources.ResourceDecoder.ReadResourceString(5090));
				ExtensionMethods.MyExtensions.SetValueForKey(linkData, BoxingTypes.ValueBoxer.FromBool(true), Resources.ResourceDecoder.ReadResourceString(18440));
				ExtensionMethods.MyExtensions.SetValueForKey(linkData, BoxingTypes.ValueBoxer.FromBool(true), Resources.ResourceDecoder.ReadResourceString(18480));
				ExtensionMethods.MyExtensions.SetObjectForKey(linkData, fileName, "File_name");
				// Rope_to is written only when the end object has a Uid.
				if (rope_end.Object.Uid != null)
				{
					ExtensionMethods.MyExtensions.SetObjectForKey(linkData, Resources.ResourceDecoder.ReadResourceString(18510), Resources.ResourceDecoder.ReadResourceString(11402));
					ExtensionMethods.MyExtensions.SetObjectForKey(linkData, rope_end.Object.Uid, "Rope_to");// keeps track of what each rope is connected to
				}

				for (int i = 0; i < n; i++)
				{
					DHObject d = new DHObject(linkData, rope_start.Object.Room);
					d.Hidden = true;
					rope_start.Object.Room.AddObject(d);
					// Held links get views added by hand under the start's parent; unheld links
					// get theirs from SyncViewsWithLevel after the loop.
					if (holder != null)
					{
						rope_start.Object.Held_by.HoldOn(d, holder);
						ObjectView initview = new ObjectView(d);
						rope_start.GetParentNode().AddSubview(initview);
						initview.InteractionsDisabled = true;
					}
					members.Add(d);
				}

				if (holder != null)
				{
					rope_start.Object.Updated();
					DHObject holderOfHolder = rope_start.Object.Held_by.Held_by;
					if (holderOfHolder != null)
					{
						PageGallery.PageGalleryView.Current.TrackObject(holderOfHolder);
					}
				}
				else
				{
					currentRoomView.SyncViewsWithLevel();
				}
			}

			// Only the first link is checked as a sign that the link views exist.
			if (currentRoomView.FindViewForObject(members[0]) == null)
			{
				Utilities.PlatformHelper.LogMessage(Resources.ResourceDecoder.ReadResourceString(18532));
				return false;
			}
			// With the start at index 0, each loop step joins members[i] to the body before it, so
			// the chain begins at the start.
			members.Insert(0, rope_start.Object);
			currentRoomView.CreateBody(rope_start);
			rope_start.B2Body.SetType(b2BodyType.b2_staticBody);

			Box2D.Dynamics.b2Fixture fixtureList = rope_start.B2Body.FixtureList;
			while (fixtureList != null)
			{
				Box2D.Dynamics.b2Filter filter = new Box2D.Dynamics.b2Filter();
				// Category 1 with mask 2 means the start and the links do not collide with one
				// another, only with category 2 fixtures such as the anchor below.
				filter.maskBits = 0x0002;
				filter.categoryBits = 0x0001;
				fixtureList.SetFilterData(filter);
				fixtureList = fixtureList.Next;
			}

			/* Pin it together */

			float torque = rope_start.Object.Value(Resources.ResourceDecoder.ReadResourceString(18578));
			ObjectView rope_start_view = rope_start;
			for (int i = 1; i < members.Count; i++) {
				ObjectView it = null;
				if (holder != null)
				{
					it = ((ObjectView)rope_start.GetParentNode()).FindObjectView(members[i]);
					it.Object.Center = new CCPoint(80, 800);
					it.SetLogicalPosition(it.Object.Center);
				}
				else
				{
					it = currentRoomView.FindViewForObject(members[i]);
				}
				// The value is (Height × Count)²; for example, height 10 and 5 members give 2500.
				// It is rewritten on each pass, so the last link's height decides it.
				int size = (int)(it.Object.Height * members.Count * (it.Object.Height * members.Count));
				rope_start.Object.ValueValue(Resources.ResourceDecoder.ReadResourceString(18594), (double)size);
				it.Object.Depth = 600;
				it.InteractionsDisabled = true;
				currentRoomView.CreateBody(it);
				// Unrotated links are placed at the start body's position; the joints then pull
				// the chain apart from there.
				if (it.Object.Rotation == 0)
				{
					b2Vec2 startPosition = rope_start.B2Body.Position;
					it.B2Body.SetTransform(new b2Vec2(startPosition.x, startPosition.y), 0);
				}

				b2RevoluteJointDef revoluteJointDef = new b2RevoluteJointDef();
				revoluteJointDef.BodyA = it.B2Body;
				revoluteJointDef.BodyB = rope_start_view.B2Body;
				revoluteJointDef.CollideConnected = false;
				// The previous body is anchored at its bottom and the current link at its top,
				// using half the height less 3, divided by 90. A height of 33 gives 0.1667.
				revoluteJointDef.localAnchorB.Set(0, -(rope_start_view.Object.Height - 3) / 2 / 90);
				revoluteJointDef.localAnchorA.Set(0, (it.Object.Height - 3) / 2 / 90);

				/* add a motor */
				revoluteJointDef.enableMotor = true;
				revoluteJointDef.maxMotorTorque = torque;
				rope_start.B2Body.World.CreateJoint(revoluteJointDef);
				// Advancing here makes the next link join this one; after the loop it holds the
				// last link, or the start when there are no links.
				rope_start_view = it;

				Box2D.Dynamics.b2Fixture linkFixture = it.B2Body.FixtureList;
				while (linkFixture != null)
				{
					Box2D.Dynamics.b2Filter filter = new Box2D.Dynamics.b2Filter();
					filter.maskBits = 0x0002;
					filter.categoryBits = 0x0001;
					linkFixture.SetFilterData(filter);
					linkFixture.Friction = 0.9f;
					linkFixture.Restitution = 0.1f;
					linkFixture = linkFixture.Next;
				}
				it.B2Body.LinearDamping = 1;
			}

			//anchor to where the end of the rope would have been.
			currentRoomView.CreateBody(rope_end);
			b2RevoluteJointDef endJointDef = new b2RevoluteJointDef();
			endJointDef.BodyA = rope_end.B2Body;
			endJointDef.BodyB = rope_start_view.B2Body;
			endJointDef.CollideConnected = false;
			endJointDef.localAnchorB.Set(0, -(rope_start_view.Object.Height - 3) / 2 / 90);
			float width = rope_end.Object.Value(Resources.ResourceDecoder.ReadResourceString(18602));
			float height = rope_end.Object.Value(Resources.ResourceDecoder.ReadResourceString(18624));
			// When no stored height is set, the offset comes from the end's size: width 63 and
			// height 52 give (30, 20), so the anchor is (-30/90, -20/90).
			if (height == 0)
			{
				width = (rope_end.Object.Width - 3) / 2;
				height = (rope_end.Object.Height - 12) / 2;
			}
			endJointDef.localAnchorA.Set(-width / 90, -height / 90);
			endJointDef.enableMotor = true;
			endJointDef.maxMotorTorque = torque;
			rope_start.B2Body.World.CreateJoint(endJointDef);

			/* create a static body as an anchor for the mouse joint */
			var bodyDef = new b2BodyDef();
			var world = rope_end.B2Body.World;
			var lineStartBody = world.CreateBody(bodyDef);
			var jointDef = new b2MouseJointDef();
			jointDef.BodyA = lineStartBody;
			jointDef.BodyB = rope_end.B2Body;
			jointDef.target.Set(rope_end.B2Body.Position.x, rope_end.B2Body.Position.y);

			// With maxForce 0 the joint holds no pull at creation; it is kept through TempObject
			// so that other code can reach it.
			jointDef.maxForce = 0;//zero means no force
			jointDef.frequencyHz = 60;
			b2MouseJoint ropeEndMouseJoint = (b2MouseJoint)world.CreateJoint(jointDef);
			rope_end.Object.TempObject(Resources.ResourceDecoder.ReadResourceString(15310), ropeEndMouseJoint);

			// The optional anchor is named by a string on the start. Category 2 with a full mask
			// lets the links, whose mask is 2, collide with it, and its high friction makes them
			// grip it.
			ObjectView anchorView = currentRoomView.GetViewByName(rope_start.Object.String(Resources.ResourceDecoder.ReadResourceString(18646)));
			if (anchorView != null)
			{
				currentRoomView.CreateBody(anchorView);
				anchorView.B2Body.SetType(b2BodyType.b2_staticBody);
				Box2D.Dynamics.b2Fixture anchorFixture = anchorView.B2Body.FixtureList;
				while (anchorFixture != null)
				{
					anchorFixture.Friction = 100;
					anchorFixture.SetFilterData(new Box2D.Dynamics.b2Filter()
					{
						categoryBits = 0x0002,
						maskBits = 0xffff
					});
					anchorFixture = anchorFixture.Next;
				}
			}
			return true;
		}
		/// <summary>
		/// Does nothing while the dryer is held. While it moves, each call raises the background
		/// volume by 0.04 until it reaches 1. At rest, an X position below 380 clears the position
		/// state, otherwise sets it, and the image is refreshed.
		/// </summary>
		public static void Hairdryer(ObjectView dryer)
		{
			if (dryer.Object.Held)
			{
				return;
			}
			if (dryer.Object.Moving)
			{
				if (dryer.BackgroundSound != null && dryer.BackgroundSound.GetVolume() < 1)
				{
					var sound = dryer.BackgroundSound;
					sound.SetVolume(sound.GetVolume() + 0.04f);
				}
				return;
			}
			if (dryer.GetLogicalPosition().X < 380)
			{
				dryer.Object.Position_state = "";
			}
			else
			{
				dryer.Object.Position_state = Resources.ResourceDecoder.ReadResourceString(5942);
			}
			dryer.UpdateImage();
		}
		/// <summary>
		/// Mirrors the view, then reuses a ParticleEmitter subview, or makes one with settings that
		/// depend on ReturnOne, and starts or stops it from the Fast_flow flag.
		/// </summary>
		static public void Showerinit2(ObjectView view)
		{
			view.ScaleX = -1;
			ObjectView parent = view;
			ParticleEmitter emitter = null;
			foreach(Scene.SceneNode x in parent.GetSubviewList())
			{
				if(x is ParticleEmitter)
				{
					// When several emitters exist, the last one found in the subview list is used.
					emitter = (ParticleEmitter)x;
				}
			}
			if(emitter == null)
			{
				emitter = new ParticleEmitter(CGRect.Make(-90, -166,350,380));
				parent.AddSubview(emitter);
				if(App.Options.DeviceReport.ReturnOne() != 0)
				{
					emitter.StartAtParticle(new CCPoint(10, 10),typeof(ParticleView), 60, 3.0f, "HairDryerfast.plist");
				}else
				{
					emitter.StartAtParticle(new CCPoint(10, 10),typeof(ParticleView), 10, 0.5f, "HairDryerfast.plist");
				}
			}

			if(parent.Object.Bool("Fast_flow"))
			{
				emitter.Start();
			}else
			{
				emitter.Stop();
			}
			return;
		}
	}
}
