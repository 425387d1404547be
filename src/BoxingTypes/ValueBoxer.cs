using System;
using System.Globalization;
using System.Text;
using TimeStamps;
using BinaryBuffers;
using Identifiers;
using Markers;
using ManagedValues;
using AttributeValues;

namespace BoxingTypes
{
	// Base of every property-list value (the game's copy of plist-cil's NSObject) and of the game's own models.
	public abstract class ValueBoxer
	{
		internal const string NEWLINE = "\n";

		internal abstract void ToXml(StringBuilder xml, int level);

		// Binary and ASCII plists are never written by the game; the models override these with empty bodies.
		internal virtual void ToBinary(BinaryBuffer outPlist)
		{
			throw new NotSupportedException("binary property lists are not written");
		}

		internal virtual void ToASCII(StringBuilder ascii, int level)
		{
			throw new NotSupportedException("ASCII property lists are not written");
		}

		internal virtual void ToASCIIGnuStep(StringBuilder ascii, int level)
		{
			throw new NotSupportedException("GNUstep property lists are not written");
		}

		public abstract bool Equals(ValueBoxer obj);

		// A missing key reads as EmptyMarker; compared with null it counts as null.
		public static bool operator ==(ValueBoxer a, ValueBoxer b)
		{
			if (a is EmptyMarker)
			{
				a = null;
			}
			if (b is EmptyMarker)
			{
				b = null;
			}
			return object.ReferenceEquals(a, b);
		}

		public static bool operator !=(ValueBoxer a, ValueBoxer b)
		{
			return !(a == b);
		}

		internal static void Indent(StringBuilder xml, int level)
		{
			xml.Append('\t', level);
		}

		internal static void AppendEscaped(StringBuilder xml, string text)
		{
			if (text == null)
			{
				return;
			}
			foreach (char c in text)
			{
				switch (c)
				{
					case '&':
						xml.Append("&amp;");
						break;
					case '<':
						xml.Append("&lt;");
						break;
					case '>':
						xml.Append("&gt;");
						break;
					case '\r':
						xml.Append("&#13;");
						break;
					default:
						xml.Append(c);
						break;
				}
			}
		}

		#region Wrapping (NSObject.Wrap)
		public static ValueBoxer Wrap(object value)
		{
			if (value == null)
			{
				return null;
			}
			if (value is ValueBoxer)
			{
				return (ValueBoxer)value;
			}
			if (value is string)
			{
				return new Identifier((string)value);
			}
			if (value is bool)
			{
				return new AttributeValue((bool)value);
			}
			if (value is DateTime)
			{
				return new TimeStamp((DateTime)value);
			}
			if (value is byte[])
			{
				return new ManagedValue((byte[])value);
			}
			if (value is float || value is double || value is decimal)
			{
				return new AttributeValue(Convert.ToDouble(value, CultureInfo.InvariantCulture));
			}
			if (value is IConvertible)
			{
				return new AttributeValue(Convert.ToInt64(value, CultureInfo.InvariantCulture));
			}
			throw new ArgumentException("cannot put a " + value.GetType().Name + " into a property list");
		}

		public static ValueBoxer FromObject(object value)
		{
			return Wrap(value);
		}

		public static ValueBoxer FromValue(object value)
		{
			return Wrap(value);
		}

		public static AttributeValue FromLong(long value)
		{
			return new AttributeValue(value);
		}

		public static AttributeValue FromInt(int value)
		{
			return new AttributeValue(value);
		}

		public static AttributeValue FromDouble(double value)
		{
			return new AttributeValue(value);
		}

		public static AttributeValue FromFloat(float value)
		{
			return new AttributeValue(value);
		}

		public static AttributeValue FromBool(bool value)
		{
			return new AttributeValue(value);
		}

		public static AttributeValue Box(long value)
		{
			return new AttributeValue(value);
		}

		public static AttributeValue Box(double value)
		{
			return new AttributeValue(value);
		}

		public static AttributeValue WrapInt(int value)
		{
			return new AttributeValue(value);
		}

		public static AttributeValue WrapBool(bool value)
		{
			return new AttributeValue(value);
		}

		public static AttributeValue WrapDouble(double value)
		{
			return new AttributeValue(value);
		}

		public static Identifier WrapString(string value)
		{
			return new Identifier(value);
		}

		public static ManagedValue WrapBytes(byte[] value)
		{
			return new ManagedValue(value);
		}
		#endregion

		#region Helpers the models call unqualified
		protected static AttributeValue BoxBool(bool value)
		{
			return new AttributeValue(value);
		}

		protected static AttributeValue BoxInt(int value)
		{
			return new AttributeValue(value);
		}

		protected static AttributeValue BoxFloat(float value)
		{
			return new AttributeValue(value);
		}

		protected static Identifier BoxString(string value)
		{
			return value == null ? null : new Identifier(value);
		}

		protected static int IntValue(object value)
		{
			return ExtensionMethods.MyExtensions.IntValue(value);
		}

		protected static float FloatValue(object value)
		{
			return ExtensionMethods.MyExtensions.FloatValue(value);
		}

		protected static string Copy(string value)
		{
			return ExtensionMethods.MyExtensions.Copy(value);
		}

		protected static bool IsEqualToString(string a, string b)
		{
			return ExtensionMethods.MyExtensions.IsEqualToString(a, b);
		}
		#endregion

		#region Unwrapping (NSObject.ToObject)
		// The plain .NET value: long/double/bool, string, DateTime, byte[]; the value itself for lists, dictionaries and models; null for a missing key.
		public virtual object Unbox()
		{
			return this;
		}

		public object Unwrap()
		{
			return this.Unbox();
		}

		public object GetValue()
		{
			return this.Unbox();
		}

		public object ValueOrNull()
		{
			return this.Unbox();
		}

		public object Date()
		{
			return this.Unbox() as DateTime?;
		}

		public object GetSortKey()
		{
			return this.Unbox() as DateTime?;
		}

		public object nullable_datetime()
		{
			return this.Unbox() as DateTime?;
		}

		public DateTime? SetObjectValue()
		{
			return this.Unbox() as DateTime?;
		}

		// A value that is not a date (a missing one) reads as the earliest time.
		public DateTime UtcDateTimeValue()
		{
			DateTime? date = this.Unbox() as DateTime?;
			return date.HasValue ? date.Value.ToUniversalTime() : DateTime.MinValue;
		}

		// A copy that shares nothing mutable with this value; values that cannot change are returned as they are.
		public virtual ValueBoxer DeepCopy()
		{
			return this;
		}
		#endregion
	}
}
