using System.Collections.Generic;
using System.Text;
using BoxingTypes;
using Markers;
using AttributeValues;

namespace DictionaryTypes
{
	// A dictionary of a property list (plist-cil's NSDictionary, with the NSMutableDictionary verbs the game added): <dict>.
	// A key it does not hold reads as EmptyMarker; setting null (or EmptyMarker) removes the key.
	public class PlistDictionary : ValueBoxer
	{
		private readonly Dictionary<string, ValueBoxer> dict;

		public PlistDictionary()
		{
			this.dict = new Dictionary<string, ValueBoxer>();
		}

		public PlistDictionary(int capacity)
		{
			this.dict = new Dictionary<string, ValueBoxer>(capacity);
		}

		public ValueBoxer this[string key]
		{
			get
			{
				return this.ObjectForKey(key);
			}
			set
			{
				this.SetObjectForKey(value, key);
			}
		}

		public ICollection<string> Keys
		{
			get
			{
				return this.dict.Keys;
			}
		}

		public int Count
		{
			get
			{
				return this.dict.Count;
			}
		}

		public bool ContainsKey(string key)
		{
			return this.dict.ContainsKey(key);
		}

		#region Reading
		public ValueBoxer ObjectForKey(string key)
		{
			ValueBoxer value;
			if (key != null && this.dict.TryGetValue(key, out value))
			{
				return value;
			}
			return EmptyMarker.Instance;
		}

		public ValueBoxer Find(string key)
		{
			return this.ObjectForKey(key);
		}

		public ValueBoxer Get(string key)
		{
			return this.ObjectForKey(key);
		}

		public ValueBoxer GetValue(string key)
		{
			return this.ObjectForKey(key);
		}

		public ValueBoxer Lookup(string key)
		{
			return this.ObjectForKey(key);
		}

		public ValueBoxer GetObjectsFor(string key)
		{
			return this.ObjectForKey(key);
		}

		public ValueBoxer ObjectsFor(string key)
		{
			return this.ObjectForKey(key);
		}

		public ValueBoxer ValueForKey(string key)
		{
			return this.ObjectForKey(key);
		}
		#endregion

		#region Writing
		public void SetObjectForKey(object value, string key)
		{
			ValueBoxer boxed = Wrap(value);
			if (boxed is null || boxed is EmptyMarker)
			{
				this.dict.Remove(key);
				return;
			}
			this.dict[key] = boxed;
		}

		public void SetValueForKey(object value, string key)
		{
			this.SetObjectForKey(value, key);
		}

		public void SetStringForKey(string key, string value)
		{
			this.SetObjectForKey(value, key);
		}

		public void SetBoolForKey(string key, bool value)
		{
			this.SetObjectForKey(new AttributeValue(value), key);
		}

		public void SetValue(string key, double value)
		{
			this.SetObjectForKey(new AttributeValue(value), key);
		}

		public void AddEntriesFromDictionary(PlistDictionary other)
		{
			if (other is null)
			{
				return;
			}
			foreach (KeyValuePair<string, ValueBoxer> entry in other.dict)
			{
				this.dict[entry.Key] = entry.Value;
			}
		}

		public bool Remove(string key)
		{
			return this.dict.Remove(key);
		}

		public void Clear()
		{
			this.dict.Clear();
		}

		public void RemoveAllObjects()
		{
			this.dict.Clear();
		}
		#endregion

		#region Copying
		public PlistDictionary Copy()
		{
			PlistDictionary copy = new PlistDictionary();
			copy.AddEntriesFromDictionary(this);
			return copy;
		}

		public PlistDictionary MutableDeepCopy()
		{
			PlistDictionary copy = new PlistDictionary();
			foreach (KeyValuePair<string, ValueBoxer> entry in this.dict)
			{
				copy.dict[entry.Key] = entry.Value.DeepCopy();
			}
			return copy;
		}

		public override ValueBoxer DeepCopy()
		{
			return this.MutableDeepCopy();
		}
		#endregion

		#region Property-list forms
		// The whole XML property-list document with this dictionary as its root (plist-cil's ToXmlPropertyList).
		public string ToXmlPropertyList()
		{
			StringBuilder xml = new StringBuilder();
			xml.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
			xml.Append(NEWLINE);
			xml.Append("<!DOCTYPE plist PUBLIC \"-//Apple//DTD PLIST 1.0//EN\" \"http://www.apple.com/DTDs/PropertyList-1.0.dtd\">");
			xml.Append(NEWLINE);
			xml.Append("<plist version=\"1.0\">");
			xml.Append(NEWLINE);
			this.ToXml(xml, 0);
			xml.Append(NEWLINE);
			xml.Append("</plist>");
			xml.Append(NEWLINE);
			return xml.ToString();
		}

		internal override void ToXml(StringBuilder xml, int level)
		{
			Indent(xml, level);
			xml.Append("<dict>");
			xml.Append(NEWLINE);
			foreach (KeyValuePair<string, ValueBoxer> entry in this.dict)
			{
				Indent(xml, level + 1);
				xml.Append("<key>");
				AppendEscaped(xml, entry.Key);
				xml.Append("</key>");
				xml.Append(NEWLINE);
				entry.Value.ToXml(xml, level + 1);
				xml.Append(NEWLINE);
			}
			Indent(xml, level);
			xml.Append("</dict>");
		}
		#endregion

		public override bool Equals(ValueBoxer obj)
		{
			PlistDictionary other = obj as PlistDictionary;
			if (other is null || other.dict.Count != this.dict.Count)
			{
				return false;
			}
			foreach (KeyValuePair<string, ValueBoxer> entry in this.dict)
			{
				ValueBoxer value;
				if (!other.dict.TryGetValue(entry.Key, out value) || !entry.Value.Equals(value))
				{
					return false;
				}
			}
			return true;
		}
	}
}
