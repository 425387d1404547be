// Stands in for the joints of CocosSharp's Box2D port (Box2D.Dynamics.Joints): mouse, revolute and weld joints; the joined body follows plainly (no limits or motors).
using Box2D.Common;

namespace Box2D.Dynamics.Joints
{
    public class b2JointDef
    {
        public b2Body BodyA;
        public b2Body BodyB;
        public bool CollideConnected;
    }

    public class b2JointEdge
    {
        public b2Joint Joint;
        public b2JointEdge Next;
        internal b2Body other;
    }

    public class b2Joint
    {
        internal readonly b2Body bodyA;
        internal readonly b2Body bodyB;
        internal readonly bool collideConnected;
        internal bool destroyed;

        internal b2Joint(b2JointDef def)
        {
            bodyA = def.BodyA;
            bodyB = def.BodyB;
            collideConnected = def.CollideConnected;
        }

        public virtual b2Body GetBodyA()
        {
            return bodyA;
        }

        public virtual b2Body GetBodyB()
        {
            return bodyB;
        }

        /// <summary>What the joint does to its bodies in a step of dt seconds.</summary>
        internal virtual void Solve(float dt)
        {
        }

        /// <summary>
        /// Puts one body so that its anchor lies on the other's: body A follows B, unless A cannot be moved (static, asleep,
        /// or already placed in this step by its mouse joint or another joint), then B follows A. The follower's velocity
        /// becomes what it took to get there; returns the impulse that took (mass × change of velocity).
        /// </summary>
        internal b2Vec2 Follow(float dt, b2Vec2 localAnchorA, b2Vec2 localAnchorB, bool sameAngle)
        {
            b2Body leader, follower;
            b2Vec2 leaderAnchor, followerAnchor;
            if (bodyA.Moves && !bodyA.placed)
            {
                follower = bodyA;
                followerAnchor = localAnchorA;
                leader = bodyB;
                leaderAnchor = localAnchorB;
            }
            else if (bodyB.Moves && !bodyB.placed)
            {
                follower = bodyB;
                followerAnchor = localAnchorB;
                leader = bodyA;
                leaderAnchor = localAnchorA;
            }
            else
                return new b2Vec2(0, 0);

            if (sameAngle)
                follower.angle = leader.angle;
            b2Vec2 anchor = b2Vec2.Rotate(leader.angle, leaderAnchor);
            b2Vec2 offset = b2Vec2.Rotate(follower.angle, followerAnchor);
            var place = new b2Vec2(leader.position.x + anchor.x - offset.x, leader.position.y + anchor.y - offset.y);
            var impulse = new b2Vec2(0, 0);
            if (dt > 0)
            {
                var velocity = new b2Vec2((place.x - follower.stepStart.x) / dt, (place.y - follower.stepStart.y) / dt);
                impulse = new b2Vec2(follower.Mass * (velocity.x - follower.linearVelocity.x), follower.Mass * (velocity.y - follower.linearVelocity.y));
                follower.linearVelocity = velocity;
            }
            follower.position = place;
            follower.placed = true;
            return impulse;
        }
    }

    public class b2MouseJointDef : b2JointDef
    {
        public b2Vec2 target;
        public float maxForce;
        public float frequencyHz;

        public b2MouseJointDef()
        {
        }
    }

    /// <summary>While its maximum force is above 0 it puts body B's grabbed point on the target; at 0 it does nothing. A new target wakes body B.</summary>
    public class b2MouseJoint : b2Joint
    {
        b2Vec2 target;
        float maxForce;
        // The grabbed point in body B's frame: where the target was when the joint was made.
        readonly b2Vec2 localAnchorB;

        internal b2MouseJoint(b2MouseJointDef def) : base(def)
        {
            target = def.target;
            maxForce = def.maxForce;
            localAnchorB = b2Vec2.Rotate(-bodyB.angle, new b2Vec2(target.x - bodyB.position.x, target.y - bodyB.position.y));
        }

        public virtual float GetMaxForce()
        {
            return maxForce;
        }

        public virtual void SetMaxForce(float force)
        {
            maxForce = force;
        }

        public virtual void SetTarget(b2Vec2 target)
        {
            bodyB.awake = true;
            bodyB.sleepTime = 0;
            this.target = target;
        }

        internal override void Solve(float dt)
        {
            if (maxForce <= 0 || !bodyB.Moves)
                return;
            b2Vec2 offset = b2Vec2.Rotate(bodyB.angle, localAnchorB);
            var place = new b2Vec2(target.x - offset.x, target.y - offset.y);
            if (dt > 0)
                bodyB.linearVelocity = new b2Vec2((place.x - bodyB.stepStart.x) / dt, (place.y - bodyB.stepStart.y) / dt);
            bodyB.position = place;
            bodyB.placed = true;
        }
    }

    public class b2RevoluteJointDef : b2JointDef
    {
        public b2Vec2 localAnchorA;
        public b2Vec2 localAnchorB;
        public bool enableLimit;
        public bool enableMotor;
        public float lowerAngle;
        public float upperAngle;
        public float maxMotorTorque;

        public b2RevoluteJointDef()
        {
        }
    }

    /// <summary>Keeps the anchors together; the follower keeps its own angle (limits and motor are not simulated).</summary>
    public class b2RevoluteJoint : b2Joint
    {
        readonly b2Vec2 localAnchorA;
        readonly b2Vec2 localAnchorB;
        b2Vec2 impulse;

        internal b2RevoluteJoint(b2RevoluteJointDef def) : base(def)
        {
            localAnchorA = def.localAnchorA;
            localAnchorB = def.localAnchorB;
        }

        /// <summary>The impulse the joint gave its follower in the last step, times inv_dt.</summary>
        public virtual b2Vec2 GetReactionForce(float inv_dt)
        {
            return new b2Vec2(impulse.x * inv_dt, impulse.y * inv_dt);
        }

        internal override void Solve(float dt)
        {
            impulse = Follow(dt, localAnchorA, localAnchorB, false);
        }
    }

    public class b2WeldJointDef : b2JointDef
    {
        public b2Vec2 localAnchorA;
        public b2Vec2 localAnchorB;

        public b2WeldJointDef()
        {
        }
    }

    /// <summary>Keeps the anchors together and the follower at its partner's angle.</summary>
    internal class b2WeldJoint : b2Joint
    {
        readonly b2Vec2 localAnchorA;
        readonly b2Vec2 localAnchorB;

        internal b2WeldJoint(b2WeldJointDef def) : base(def)
        {
            localAnchorA = def.localAnchorA;
            localAnchorB = def.localAnchorB;
        }

        internal override void Solve(float dt)
        {
            Follow(dt, localAnchorA, localAnchorB, true);
        }
    }
}
