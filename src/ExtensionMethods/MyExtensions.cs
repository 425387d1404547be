using System;
using System.Globalization;
using DictionaryTypes;
using Identifiers;
using Markers;
using AttributeValues;

namespace ExtensionMethods
{
	// Foundation-style helpers the game calls on strings, property-list values and dictionaries.
	// A value that is missing (null or EmptyMarker) reads as 0, false or null.
	public static class MyExtensions
	{
		#region Strings
		public static bool IsEqualToString(this string text, string other)
		{
			return text != null && text == other;
		}

		public static string Copy(this string text)
		{
			return text;
		}
		#endregion

		#region Reading values
		public static int IntValue(this object value)
		{
			AttributeValue number = value as AttributeValue;
			if (!(number is null) && number.GetKind() != AttributeValue.Kind.Real)
			{
				return (int)number.ToLong();
			}
			return (int)DoubleValue(value);
		}

		public static float FloatValue(this object value)
		{
			return (float)DoubleValue(value);
		}

		public static double DoubleValue(this object value)
		{
			if (value is null || value is EmptyMarker)
			{
				return 0;
			}
			if (value is AttributeValue)
			{
				return ((AttributeValue)value).ToDouble();
			}
			if (value is Identifier || value is string)
			{
				double result;
				double.TryParse((value.ToString() ?? "").Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out result);
				return result;
			}
			if (value is IConvertible)
			{
				return Convert.ToDouble(value, CultureInfo.InvariantCulture);
			}
			return 0;
		}

		public static bool BoolValue(this object value)
		{
			if (value is null || value is EmptyMarker)
			{
				return false;
			}
			if (value is AttributeValue)
			{
				return ((AttributeValue)value).ToBool();
			}
			if (value is bool)
			{
				return (bool)value;
			}
			if (value is Identifier || value is string)
			{
				// As NSString's boolValue: Y, y, T, t or a digit 1-9 at the start (after blanks) is true.
				string text = (value.ToString() ?? "").TrimStart();
				return text.Length > 0 && "YyTt123456789".IndexOf(text[0]) >= 0;
			}
			return DoubleValue(value) != 0;
		}

		public static string StringValue(this object value)
		{
			if (value is null || value is EmptyMarker)
			{
				return null;
			}
			return value.ToString();
		}

		public static string AsString(this object value)
		{
			return value is Identifier || value is string ? value.ToString() : null;
		}
		#endregion

		#region Dictionaries
		public static void SetObjectForKey(this PlistDictionary dictionary, object value, string key)
		{
			dictionary.SetObjectForKey(value, key);
		}

		public static void SetValueForKey(this PlistDictionary dictionary, object value, string key)
		{
			dictionary.SetValueForKey(value, key);
		}

		public static void AddEntriesFromDictionary(this PlistDictionary dictionary, PlistDictionary other)
		{
			// a missing dictionary (someone who wears nothing) takes nothing
			if (dictionary != null)
				dictionary.AddEntriesFromDictionary(other);
		}

		public static void RemoveAllObjects(this PlistDictionary dictionary)
		{
			dictionary.RemoveAllObjects();
		}

		public static PlistDictionary Copy(this PlistDictionary dictionary)
		{
			return dictionary == null ? null : dictionary.Copy();
		}
		#endregion
	}
}
