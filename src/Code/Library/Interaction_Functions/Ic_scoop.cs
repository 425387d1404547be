/*
 * Builds a new flavored scoop object when the dragged view meets a subject that carries a
 * FlavorName. Position and motion guards decide first; some of them return true without creating
 * anything. The scoop's definition is assembled as nested plist dictionaries and a list, and the
 * object is added to the room. A view is then made for it and held by the dragged view.
 * Ic_scoop_stop sets o_hold_rotate when something is held and clears IcDrop. The two rest checks
 * accept only the "Gelandicecream" type.
 */
using System;
using CocosSharp;
using Collections2;
using DictionaryTypes;
using ResourceDecoder = Resources.ResourceDecoder;

namespace BriroVia
{
    internal partial class Interactions
    {
        public static bool Ic_scoop(ObjectView Object, ObjectView subject)
        {
            // The dragged view's position, in the subject's room view, must have Y of at least
            // 440.
            if (Object.GetParentNode().ConvertPointBetween(Object.GetLogicalPosition(), subject.RoomView).Y < 440f)
                return false;

            // The zero point converted between the two views must not have negative X.
            if (Object.ConvertPointBetween(new CCPoint(0f, 0f), subject).X < 0f)
                return false;

            // A Vector_y outside (0, 4] counts as handled but creates no scoop: 0 or 5 returns
            // here, 2.5 goes on.
            if (Object.Object.Vector_y <= 0f || Object.Object.Vector_y > 4f)
                return true;

            // Only one scoop at a time: a view that already holds something stops here with true.
            if (Object.GetSubviewList().Count != 0)
                return true;

            string flavor = subject.Object.String("FlavorName");

            var scoopData = new PlistDictionary();
            // The name key is built from the flavor, so FlavorName "mint" gives
            // "bfx_icecream_scoop_mint".
            ExtensionMethods.MyExtensions.SetObjectForKey(scoopData, "bfx_icecream_scoop_" + flavor, "KvdM2rm1j");
            ExtensionMethods.MyExtensions.SetObjectForKey(scoopData, ResourceDecoder.ReadResourceString(28004), ResourceDecoder.ReadResourceString(2658));
            ExtensionMethods.MyExtensions.SetObjectForKey(scoopData, ResourceDecoder.ReadResourceString(30570) + flavor + ResourceDecoder.ReadResourceString(30608), ResourceDecoder.ReadResourceString(5210));
            ExtensionMethods.MyExtensions.SetObjectForKey(scoopData, ResourceDecoder.ReadResourceString(28858), ResourceDecoder.ReadResourceString(28888));
            ExtensionMethods.MyExtensions.SetValueForKey(scoopData, true, ResourceDecoder.ReadResourceString(28916));
            ExtensionMethods.MyExtensions.SetValueForKey(scoopData, true, ResourceDecoder.ReadResourceString(5866));
            ExtensionMethods.MyExtensions.SetValueForKey(scoopData, true, ResourceDecoder.ReadResourceString(10712));
            ExtensionMethods.MyExtensions.SetValueForKey(scoopData, true, ResourceDecoder.ReadResourceString(28076));
            // Two further keys get the integer -10.
            ExtensionMethods.MyExtensions.SetValueForKey(scoopData, -10L, ResourceDecoder.ReadResourceString(5294));
            ExtensionMethods.MyExtensions.SetValueForKey(scoopData, -10L, ResourceDecoder.ReadResourceString(5300));

            // Four entries, each value being a shared prefix, then the flavor, then its own
            // suffix; the dictionary is nested into scoopData.
            var targets = new PlistDictionary();
            ExtensionMethods.MyExtensions.SetObjectForKey(targets, ResourceDecoder.ReadResourceString(30570) + flavor + ResourceDecoder.ReadResourceString(11858), ResourceDecoder.ReadResourceString(30632));
            ExtensionMethods.MyExtensions.SetObjectForKey(targets, ResourceDecoder.ReadResourceString(30570) + flavor + ResourceDecoder.ReadResourceString(30648), ResourceDecoder.ReadResourceString(22602));
            ExtensionMethods.MyExtensions.SetObjectForKey(targets, ResourceDecoder.ReadResourceString(30570) + flavor + ResourceDecoder.ReadResourceString(30664), ResourceDecoder.ReadResourceString(22558));
            ExtensionMethods.MyExtensions.SetObjectForKey(targets, ResourceDecoder.ReadResourceString(30570) + flavor + ResourceDecoder.ReadResourceString(30680), ResourceDecoder.ReadResourceString(22026));
            ExtensionMethods.MyExtensions.SetObjectForKey(scoopData, targets, ResourceDecoder.ReadResourceString(28988));

            var offset = new PlistDictionary();
            ExtensionMethods.MyExtensions.SetObjectForKey(offset, ResourceDecoder.ReadResourceString(30696), ResourceDecoder.ReadResourceString(5908));
            ExtensionMethods.MyExtensions.SetObjectForKey(offset, "bfx_icecream_scoop", ResourceDecoder.ReadResourceString(6018));
            ExtensionMethods.MyExtensions.SetValueForKey(offset, true, ResourceDecoder.ReadResourceString(5942));

            // A one-entry list whose offset names "bfx_icecream_scoop" and carries one flag set to
            // true.
            var offsets = new ObjectList(1);
            offsets.Add(offset);
            ExtensionMethods.MyExtensions.SetObjectForKey(scoopData, offsets, ResourceDecoder.ReadResourceString(30706));

            // The object is created in the dragged view's room and added before its view exists.
            // FlavorName is copied onto it from the subject.
            DHObject scoop = new DHObject(scoopData, Object.Object.Room);
            Object.Object.Room.AddObject(scoop);
            scoop.StringValue("FlavorName", subject.Object.String("FlavorName"));

            ObjectView vi = new ObjectView(scoop);
            Object.RoomView.AddView(vi);
            // Placed at local point (0, Height − 4) of the dragged view, converted into the room
            // view.
            vi.SetLogicalPosition(Object.RoomView.ConvertPointTo(new CCPoint(0, Object.Object.Height - 4), Object));

            // The dragged view holds the scoop view, refreshes its image and then updates the
            // scoop's position.
            Object.Hold(vi, "icecream_scoop");

            Object.UpdateImage();
            vi.UpdatePosition();

            // Sets a flag on the dragged object and plays a sound.
            Object.Object.BoolValue(ResourceDecoder.ReadResourceString(29940), true);
            Object.RoomView.GetSound(ResourceDecoder.ReadResourceString(30734), false);

            return true;
        }

        public static bool Ic_scoop_stop(ObjectView Object)
        {
            if (Object.GetSubviewList().Count > 0)
                Object.Object.BoolValue("o_hold_rotate", true);
            
            Object.Object.BoolValue("IcDrop", false);

            return true;
        }

        /// <summary>
        /// Same rule as Ic_scoop_rest, applied to the data object rather than the view.
        /// </summary>
        public static bool Ic_scoop_rest_test(DHObject Object, DHObject subject)
        {
            if (Object.IsType("Gelandicecream") == false)
                return false;

            return true;
        }

        public static bool Ic_scoop_rest(ObjectView Object, ObjectView subject)
        {
            if (Object.Object.IsType("Gelandicecream") == false)
                return false;

            return true;
        }
    }
}
