using System;
using System.Text;
using BoxingTypes;
using TimeStamps;
using Collections2;
using DictionaryTypes;
using ExtensionMethods;
using Markers;
using SerializerHost;
using AttributeValues;
using Xunit;

namespace BriroVia.Tests
{
	public class PlistTests
	{
		private const string House =
			"<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n" +
			"<!DOCTYPE plist PUBLIC \"-//Apple//DTD PLIST 1.0//EN\" \"http://www.apple.com/DTDs/PropertyList-1.0.dtd\">\n" +
			"<plist version=\"1.0\">\n" +
			"<dict>\n" +
			"\t<key>name</key>\n\t<string>Ward &amp; &lt;Lobby&gt;</string>\n" +
			"\t<key>count</key>\n\t<integer>42</integer>\n" +
			"\t<key>scale</key>\n\t<real>0.75</real>\n" +
			"\t<key>open</key>\n\t<true/>\n" +
			"\t<key>locked</key>\n\t<false/>\n" +
			"\t<key>time</key>\n\t<date>2024-05-06T07:08:09Z</date>\n" +
			"\t<key>rooms</key>\n\t<array>\n" +
			"\t\t<dict>\n\t\t\t<key>x</key>\n\t\t\t<integer>500</integer>\n\t\t\t<key>y</key>\n\t\t\t<real>101.5</real>\n\t\t\t<key>objects</key>\n\t\t\t<array/>\n\t\t</dict>\n" +
			"\t\t<string>doll</string>\n" +
			"\t</array>\n" +
			"</dict>\n" +
			"</plist>\n";

		private static void AssertHouse(PlistDictionary house)
		{
			Assert.Equal(7, house.Count);
			Assert.Equal("Ward & <Lobby>", house.ObjectForKey("name").StringValue());
			AttributeValue count = Assert.IsType<AttributeValue>(house["count"]);
			Assert.Equal(42L, count.Unbox());
			Assert.Equal(0.75, house["scale"].Unbox());
			Assert.Equal(0.75f, house["scale"].FloatValue());
			Assert.True(house["open"].BoolValue());
			Assert.Equal(false, house["locked"].Unbox());
			DateTime time = Assert.IsType<TimeStamp>(house["time"]).ToDateTime();
			Assert.Equal(new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc), time.ToUniversalTime());
			ObjectList rooms = Assert.IsType<ObjectList>(house["rooms"]);
			Assert.Equal(2, rooms.Count);
			PlistDictionary room = Assert.IsType<PlistDictionary>(rooms[0]);
			Assert.Equal(500L, room["x"].Unbox());
			Assert.Equal(101.5, room["y"].Unbox());
			Assert.Empty(Assert.IsType<ObjectList>(room["objects"]));
			Assert.Equal("doll", rooms[1].ToString());
			// a key the dictionary does not hold
			Assert.IsType<EmptyMarker>(house["missing"]);
			Assert.True(house.ObjectForKey("missing") == null);
			Assert.Equal(0, house["missing"].IntValue());
		}

		[Fact]
		public void XmlPlistKeepsEveryValueThroughWriteAndRead()
		{
			PlistDictionary house = (PlistDictionary)BinarySerializer.ParseStream(new System.IO.MemoryStream(Encoding.UTF8.GetBytes(House)));
			AssertHouse(house);

			// as the game saves: the dictionary's XML method, through ASCII, read back with ParseBytes
			string xml = house.ToXmlPropertyList();
			PlistDictionary again = (PlistDictionary)BinarySerializer.ParseBytes(Encoding.ASCII.GetBytes(xml));
			AssertHouse(again);
			Assert.True(house.Equals((ValueBoxer)again));
			Assert.Equal(xml, again.ToXmlPropertyList());
		}
	}
}
