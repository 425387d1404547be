using System.Globalization;
using System.Text;
using BoxingTypes;

namespace AttributeValues
{
	// A number or a boolean of a property list (plist-cil's NSNumber): <integer>, <real>, <true/>, <false/>.
	public class AttributeValue : ValueBoxer
	{
		internal enum Kind
		{
			Integer,
			Real,
			Boolean
		}

		private readonly Kind kind;
		private readonly long longValue;
		private readonly double doubleValue;

		public AttributeValue(long value)
		{
			this.kind = Kind.Integer;
			this.longValue = value;
			this.doubleValue = value;
		}

		public AttributeValue(int value) : this((long)value)
		{
		}

		public AttributeValue(double value)
		{
			this.kind = Kind.Real;
			this.doubleValue = value;
			this.longValue = (long)value;
		}

		public AttributeValue(float value) : this((double)value)
		{
		}

		public AttributeValue(bool value)
		{
			this.kind = Kind.Boolean;
			this.longValue = value ? 1 : 0;
			this.doubleValue = this.longValue;
		}

		internal Kind GetKind()
		{
			return this.kind;
		}

		internal long ToLong()
		{
			return this.longValue;
		}

		internal double ToDouble()
		{
			return this.doubleValue;
		}

		internal bool ToBool()
		{
			return this.doubleValue != 0;
		}

		public override object Unbox()
		{
			switch (this.kind)
			{
				case Kind.Boolean:
					return this.ToBool();
				case Kind.Real:
					return this.doubleValue;
				default:
					return this.longValue;
			}
		}

		public override string ToString()
		{
			switch (this.kind)
			{
				case Kind.Boolean:
					return this.ToBool().ToString();
				case Kind.Real:
					return this.doubleValue.ToString("R", CultureInfo.InvariantCulture);
				default:
					return this.longValue.ToString(CultureInfo.InvariantCulture);
			}
		}

		internal override void ToXml(StringBuilder xml, int level)
		{
			Indent(xml, level);
			switch (this.kind)
			{
				case Kind.Boolean:
					xml.Append(this.ToBool() ? "<true/>" : "<false/>");
					break;
				case Kind.Real:
					xml.Append("<real>");
					xml.Append(this.ToString());
					xml.Append("</real>");
					break;
				default:
					xml.Append("<integer>");
					xml.Append(this.ToString());
					xml.Append("</integer>");
					break;
			}
		}

		public override bool Equals(ValueBoxer obj)
		{
			AttributeValue other = obj as AttributeValue;
			if (object.ReferenceEquals(other, null))
			{
				return false;
			}
			if (this.kind == Kind.Real || other.kind == Kind.Real)
			{
				return this.doubleValue == other.doubleValue;
			}
			return this.longValue == other.longValue;
		}
	}
}
