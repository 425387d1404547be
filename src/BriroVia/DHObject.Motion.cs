/*
 * Derives motion figures for a tracked object from the entries in positionTrail, where each entry
 * is an ObjectList holding a speed at index 2 and vector components at indices 3 and 4. Both
 * motion methods average over every entry, and both give no motion while the trail has fewer than
 * two entries. The object's time is MPCtime once it has been set, and the clock time until then.
 */
using System;
using BoxingTypes;
using MovingVectors;
using Collections2;
using ExtensionMethods;
using BinaryBuffers;

namespace BriroVia
{
	internal partial class DHObject : ValueBoxer
	{
		// 移動速度
		public double MovingSpeed()
		{
			double sp = 0.0;
			// Once the average has been stored and the flag set, later calls return the stored
			// value without scanning the trail again.
			if (positionTrailFlag)
			{
				return positionTrailSpeed;
			}
			else
			{
				if (positionTrail.Count < 2)
				{
					return 0.0;
				}
				else
				{
					// Example: stored speeds 2, 4 and 6 sum to 12, so the average is 12 / 3 = 4.
					foreach (ObjectList mc in positionTrail)
					{
						sp = sp + MyExtensions.FloatValue(mc[2]);
					}
					positionTrailSpeed = sp / positionTrail.Count;
					positionTrailFlag = true;
					return positionTrailSpeed;
				}
			}
		}

		// 移動ベクトル
		public MovingVector MovingVector()
		{
			double vx = 0.0;
			double vy = 0.0;
			if (positionTrail.Count < 2)
			{
				return null;
			}
			else
			{
				foreach (ObjectList mc in positionTrail)
				{
					vx = vx + MyExtensions.FloatValue(mc[3]);
					vy = vy + MyExtensions.FloatValue(mc[4]);
				}
				// The same positionTrailVector instance is overwritten and returned on every call,
				// so callers holding an earlier result see it change.
				positionTrailVector.X = vx / positionTrail.Count;
				positionTrailVector.Y = vy / positionTrail.Count;
				return positionTrailVector;
			}
		}

		public void MPCsetTime(DateTime date)
		{
			MPCtime = date;
		}

		public DateTime? ObjectTime()
		{
			if (MPCtime.HasValue)
			{
				return MPCtime;
			}
			else
			{
				return DateTime.Now;
			}
		}

		internal override void ToXml(System.Text.StringBuilder xml, int level) { }
		internal override void ToBinary(BinaryBuffer outPlist) { }
		internal override void ToASCII(System.Text.StringBuilder ascii, int level) { }
		internal override void ToASCIIGnuStep(System.Text.StringBuilder ascii, int level) { }
		public override bool Equals(ValueBoxer obj)
		{
			return object.ReferenceEquals(this, obj);
		}
	}
}
