/*
 * Reacts to Box2D contacts after the solver runs. PostSolve takes the strongest normal impulse of
 * a contact. Then, for each body carrying an ObjectView, it calls the Interactions method named by
 * each of that object's transparent interactions.
 */
using System;
using System.Linq;
using Box2D.Collision;
using Box2D.Dynamics;
using Box2D.Dynamics.Contacts;
using BriroVia;

namespace PhysicsContacts
{
	internal class ContactHandler : b2ContactListener
	{
		public override void BeginContact(b2Contact contact)
		{
		}
		public override void EndContact(b2Contact contact)
		{
		}
		public override void PreSolve(b2Contact contact, b2Manifold manifold)
		{
		}
		public override void PostSolve(b2Contact contact, ref b2ContactImpulse impulse)
		{
			// Take the largest normal impulse over the manifold's points; contacts below 0.001 are
			// ignored.
			var noOfPoints = contact.GetManifold().pointCount;
			var maxImpulse = 0.0f;

			for (var i = 0; i < noOfPoints; i++)
				maxImpulse = Math.Max(maxImpulse, impulse.normalImpulses[i]);

			if (maxImpulse < 0.001)
				return;

			var item = (ObjectView)contact.GetFixtureA().Body.UserData;
			if (item != null)
			{

				foreach (var lesson in item.Object.Interactions)
				{
					if (!lesson.GetIsTransparent())
						continue;
					// The identifier with its first letter upper-cased names a public method of
					// Interactions, e.g. "pop" finds Pop. It is invoked with a null target, as a
					// static method taking the view, contact and impulse; a method that isn't
					// found is skipped.
					var methodInfo = typeof(Interactions).GetMethod(lesson.GetIdentifier().Substring(0, 1).ToUpper() + lesson.GetIdentifier().Substring(1));
					methodInfo?.Invoke(null, new object[] { item, contact, maxImpulse });
				}
			}

			// Body B is handled the same way, so objects on either side of the contact react.
			var item2 = (ObjectView)contact.GetFixtureB().Body.UserData;
			if (item2 != null)
			{
				foreach (var lesson in item2.Object.Interactions)
				{
					if (!lesson.GetIsTransparent())
						continue;
					var methodInfo = typeof(Interactions).GetMethod(lesson.GetIdentifier().Substring(0, 1).ToUpper() + lesson.GetIdentifier().Substring(1));
					methodInfo?.Invoke(null, new object[] { item2, contact, maxImpulse });
				}
			}
		}
	}
}
