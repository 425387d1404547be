using System;
using System.Globalization;
using System.Text;
using BoxingTypes;

namespace TimeStamps
{
	// A date of a property list (plist-cil's NSDate): <date>, written in UTC to the second as Apple does.
	public class TimeStamp : ValueBoxer
	{
		internal const string XmlDateFormat = "yyyy-MM-dd'T'HH:mm:ss'Z'";

		private readonly DateTime date;

		public TimeStamp(DateTime date)
		{
			this.date = date;
		}

		public DateTime ToDateTime()
		{
			return this.date;
		}

		public DateTime GetTime()
		{
			return this.date;
		}

		public DateTime GetDate()
		{
			return this.date;
		}

		public override object Unbox()
		{
			return this.date;
		}

		public override string ToString()
		{
			return this.date.ToUniversalTime().ToString(XmlDateFormat, CultureInfo.InvariantCulture);
		}

		internal override void ToXml(StringBuilder xml, int level)
		{
			Indent(xml, level);
			xml.Append("<date>");
			xml.Append(this.ToString());
			xml.Append("</date>");
		}

		public override bool Equals(ValueBoxer obj)
		{
			TimeStamp other = obj as TimeStamp;
			return !object.ReferenceEquals(other, null) && this.date.ToUniversalTime() == other.date.ToUniversalTime();
		}
	}
}
