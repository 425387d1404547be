using System.Collections.Generic;
using CocosSharp;
using Actions;
using App.Options;
using BoxingTypes;
using Collections2;
using DictionaryTypes;
using ExtensionMethods;
using Hitboxes;
using Identifiers;
using Resources;
using MovingVectors;

namespace BriroVia
{
	internal partial class DHObject
	{
		/// <summary>
		/// Fills the fields that come from the object's values, once values, room, state and position state are set.
		/// </summary>
		protected void CompleteInit()
		{
			DirtyValues = new HashSet<string>();
			DirtyValuesSave = new HashSet<string>();
			tempvalues = new Dictionary<string, object>();
			positionTrail = new List<ObjectList>();
			positionTrailVector = new MovingVector();
			// no position state to take when dropped yet (Reset clears it the same way)
			drop_position_state = "";

			name = StringValue(ResourceDecoder.ReadResourceString(14230));
			if (name != null && !DeviceReport.GetObjectsByName().ContainsKey(name))
				DeviceReport.GetObjectsByName()[name] = this;
			soundFile = StringValue(ResourceDecoder.ReadResourceString(28888));
			animation_name = StringValue("animation_name");
			PersonType = StringValue("type");

			movable = BoolValue("movable");
			surface = BoolValue(ResourceDecoder.ReadResourceString(5700));
			stackable = BoolValue("stackable");
			holdable = BoolValue("holdable");
			door = BoolValue("door");

			// the types: "class" holds one type name or a list of them
			types = new PlistDictionary();
			ValueBoxer classes = values.ObjectForKey(ResourceDecoder.ReadResourceString(2658));
			if (classes is Identifier)
			{
				types.SetBoolForKey(classes.ToString(), true);
			}
			else if (classes is ObjectList)
			{
				foreach (ValueBoxer type in (ObjectList)classes)
				{
					types.SetBoolForKey(type.ToString(), true);
				}
			}
			Hat = IsType(ResourceDecoder.ReadResourceString(17668));
			Glasses = IsType(ResourceDecoder.ReadResourceString(39740));

			interactions = new List<SpriteConfig>();
			ObjectList interactionList = values.ObjectForKey(ResourceDecoder.ReadResourceString(30706)) as ObjectList;
			if (interactionList != null)
			{
				foreach (ValueBoxer entry in interactionList)
				{
					interactions.Add(new SpriteConfig((PlistDictionary)entry));
				}
			}

			// the parts: the rects of "parts" ({x, y, w, h} by part name), then the hands, head, neck and backpack points
			parts = new Dictionary<string, RectShape>();
			PlistDictionary partRects = values.ObjectForKey("parts") as PlistDictionary;
			if (partRects != null)
			{
				foreach (string part in partRects.Keys)
				{
					PlistDictionary r = (PlistDictionary)partRects[part];
					parts[part] = new RectShape(r[ResourceDecoder.ReadResourceString(5294)].FloatValue(), r[ResourceDecoder.ReadResourceString(5300)].FloatValue(), r[ResourceDecoder.ReadResourceString(5224)].FloatValue(), r[ResourceDecoder.ReadResourceString(5306)].FloatValue());
				}
			}
			string positionState = position_state;
			position_state = null;
			Position_state = "";
			defaultparts = new Dictionary<string, RectShape>(parts);
			Position_state = positionState;

			UpdateImage(CurrentImageFile());
			if (NumberValue(ResourceDecoder.ReadResourceString(8224)) == 0d)
			{
				values.SetValueForKey(1d, ResourceDecoder.ReadResourceString(8224));
			}
			Center = new CCPoint((float)NumberValue(ResourceDecoder.ReadResourceString(5294)) + Width / 2f, (float)NumberValue(ResourceDecoder.ReadResourceString(5300)) + Height / 2f);
			originalCenter = Center;
			if (NumberValue(ResourceDecoder.ReadResourceString(5178)) == 0d)
			{
				Depth2 = GetBottomCenterPoint().Y;
			}
			else
			{
				Depth2 = (float)NumberValue(ResourceDecoder.ReadResourceString(5178));
			}
		}
	}
}
