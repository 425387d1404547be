using System;
using System.Text;
using BoxingTypes;

namespace Markers
{
	// What a dictionary gives for a key it does not hold. It reads as null: ToString(), Unbox() and DeepCopy() give null, and it == null.
	public sealed class EmptyMarker : ValueBoxer
	{
		internal static readonly EmptyMarker Instance = new EmptyMarker();

		private EmptyMarker()
		{
		}

		public override string ToString()
		{
			return null;
		}

		public override object Unbox()
		{
			return null;
		}

		public override ValueBoxer DeepCopy()
		{
			return null;
		}

		internal override void ToXml(StringBuilder xml, int level)
		{
			throw new InvalidOperationException("a missing value has no property-list form");
		}

		public override bool Equals(ValueBoxer obj)
		{
			return obj is EmptyMarker;
		}
	}
}
