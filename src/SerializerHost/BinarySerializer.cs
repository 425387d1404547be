using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using BoxingTypes;
using TimeStamps;
using Collections2;
using DictionaryTypes;
using Identifiers;
using ManagedValues;
using AttributeValues;

namespace SerializerHost
{
	// Reads a property list (plist-cil's PropertyListParser). The game's lists are XML property lists: the saves
	// (PlistDictionary.ToXmlPropertyList) and the house data; binary ones are not read.
	public static class BinarySerializer
	{
		public static ValueBoxer Deserialize(byte[] bytes)
		{
			return Parse(new MemoryStream(bytes));
		}

		public static ValueBoxer Deserialize(Stream stream)
		{
			return Parse(stream);
		}

		public static ValueBoxer ParseBytes(byte[] bytes)
		{
			return Deserialize(bytes);
		}

		public static ValueBoxer ParseStream(Stream stream)
		{
			return Parse(stream);
		}

		private static ValueBoxer Parse(Stream stream)
		{
			XmlReaderSettings settings = new XmlReaderSettings();
			settings.DtdProcessing = DtdProcessing.Ignore;
			settings.XmlResolver = null;
			XDocument document;
			using (XmlReader reader = XmlReader.Create(stream, settings))
			{
				document = XDocument.Load(reader, LoadOptions.PreserveWhitespace);
			}
			XElement root = document.Root;
			if (root.Name.LocalName != "plist")
			{
				throw new FormatException("not an XML property list: the root is <" + root.Name.LocalName + ">");
			}
			XElement value = root.Elements().FirstOrDefault();
			return value == null ? null : ParseValue(value);
		}

		private static ValueBoxer ParseValue(XElement element)
		{
			switch (element.Name.LocalName)
			{
				case "dict":
					PlistDictionary dict = new PlistDictionary();
					List<XElement> children = element.Elements().ToList();
					if (children.Count % 2 != 0)
					{
						throw new FormatException("<dict> key " + children[children.Count - 1].Value + " has no value");
					}
					for (int i = 0; i < children.Count; i += 2)
					{
						if (children[i].Name.LocalName != "key")
						{
							throw new FormatException("<dict> holds <" + children[i].Name.LocalName + "> where a <key> belongs");
						}
						dict.SetObjectForKey(ParseValue(children[i + 1]), children[i].Value);
					}
					return dict;
				case "array":
					ObjectList array = new ObjectList();
					foreach (XElement item in element.Elements())
					{
						array.Add(ParseValue(item));
					}
					return array;
				case "string":
					return new Identifier(element.Value);
				case "integer":
					return new AttributeValue(long.Parse(element.Value.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture));
				case "real":
					return new AttributeValue(double.Parse(element.Value.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture));
				case "true":
					return new AttributeValue(true);
				case "false":
					return new AttributeValue(false);
				case "date":
					return new TimeStamp(DateTime.Parse(element.Value.Trim(), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal));
				case "data":
					return new ManagedValue(Convert.FromBase64String(element.Value));
				default:
					throw new FormatException("unknown property-list element <" + element.Name.LocalName + ">");
			}
		}
	}
}
