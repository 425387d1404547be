using System.Text;
using BoxingTypes;

namespace Identifiers
{
	// A string of a property list (plist-cil's NSString): <string>.
	public class Identifier : ValueBoxer
	{
		private readonly string content;

		public Identifier(string text)
		{
			this.content = text;
		}

		public override string ToString()
		{
			return this.content;
		}

		public override object Unbox()
		{
			return this.content;
		}

		internal override void ToXml(StringBuilder xml, int level)
		{
			Indent(xml, level);
			xml.Append("<string>");
			AppendEscaped(xml, this.content);
			xml.Append("</string>");
		}

		public override bool Equals(ValueBoxer obj)
		{
			Identifier other = obj as Identifier;
			return !object.ReferenceEquals(other, null) && this.content == other.content;
		}
	}
}
