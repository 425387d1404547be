/*
 * Places a view named "glass_item_straw" on a cup that has no such straw yet by calling
 * Ic_straw_in_cup, then records the straw's position as its Center; anything else is refused.
 */
using System;
using CocosSharp;

namespace BriroVia
{
    partial class Interactions
    {
        public static bool Ic_straw_on_cup(ObjectView straw, ObjectView cup)
        {
            if (ExtensionMethods.MyExtensions.IsEqualToString(straw.Object.Name, "glass_item_straw"))
            {
                if (((Collections2.ObjectList)cup.Object.GetObjectsOn("glass_item_straw")).Count > 0)
                    return false;

                Ic_straw_in_cup(cup, straw);

                straw.Object.Center = straw.GetLogicalPosition();

                return true;
            }

            return false;
        }
    }
}
