using System;
using System.Text;
using BoxingTypes;

namespace Hosting
{
	// What an object is archived through (the game's NSCoder): the base of values that archive themselves,
	// such as PointData, which a property list can hold but which has no property-list form of its own.
	public class HostContext : ValueBoxer
	{
		internal override void ToXml(StringBuilder xml, int level)
		{
			throw new InvalidOperationException(this.GetType().Name + " has no property-list form");
		}

		public override bool Equals(ValueBoxer obj)
		{
			return object.ReferenceEquals(this, obj);
		}
	}
}
