using System;
using System.Linq;
using System.Text;
using BoxingTypes;

namespace ManagedValues
{
	// Bytes of a property list (plist-cil's NSData): <data>, in base64.
	public class ManagedValue : ValueBoxer
	{
		private readonly byte[] bytes;

		public ManagedValue(byte[] bytes)
		{
			this.bytes = bytes;
		}

		public byte[] GetBytes()
		{
			return this.bytes;
		}

		public override object Unbox()
		{
			return this.bytes;
		}

		internal override void ToXml(StringBuilder xml, int level)
		{
			Indent(xml, level);
			xml.Append("<data>");
			xml.Append(Convert.ToBase64String(this.bytes));
			xml.Append("</data>");
		}

		public override bool Equals(ValueBoxer obj)
		{
			ManagedValue other = obj as ManagedValue;
			return !object.ReferenceEquals(other, null) && this.bytes.SequenceEqual(other.bytes);
		}
	}
}
