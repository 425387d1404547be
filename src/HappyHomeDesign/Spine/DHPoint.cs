/*
 * Wraps a CocosSharp point for property-list storage under "x" and "y" keys. Plist writes each
 * coordinate as a two-decimal string and InitWithPlist reads them back as floats, so a round trip
 * keeps only two decimals.
 */
using ExtensionMethods;
using System;
using Claunia.PropertyList;
using CocosSharp;
namespace BriroVia
{
	public class DHPoint:NSCoder
    {
        protected CCPoint point;
        /// <summary>
        /// Leaves point at the default CCPoint, zero on both axes.
        /// </summary>
        public DHPoint() 
        {

        }
        public DHPoint(float x,float y)
        {
            point = new CCPoint(x, y);
        }

        public DHPoint(CCPoint p)
        {
            point = new CCPoint(p.X, p.Y);
        }


        public CCPoint CGPointValue()
        {
            return point;
        }
        public CCPoint Point()
        {
            return point;
        }
        public bool IsEqual(DHPoint p)
        {
            return point.Equals(p.Point());
        }

        public NSDictionary Plist()
        {
            NSDictionary dict = new NSDictionary();
            // For example, 3.14159 is stored as "3.14".
            dict["x"] = NSObject.Wrap(point.X.ToString("0.00"));
            dict["y"] = NSObject.Wrap(point.Y.ToString("0.00"));
            return dict;
        }

        public void InitWithPlist(NSDictionary p)
        {

            CCPoint temp = new CCPoint(p.ObjectForKey("x").FloatValue(), p.ObjectForKey("y").FloatValue());
            point = temp;
        }
    }
}
