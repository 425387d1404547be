/*
 * An axis-aligned rectangle with a float origin and size, plus static helpers that read its edges
 * and midpoints and test for overlap and point containment. Each instance is normalized when it is
 * built so that width and height are non-negative, which lets the helpers treat x and y as the
 * minimum corner. Instances never change after construction, so Offset and copy return new
 * rectangles. A static ActiveRect slot holds one shared rectangle.
 */
using System;
using CocosSharp;

using CocosDenshion;
using Microsoft.AppCenter.Analytics;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using Random = System.Random;
using Microsoft.AppCenter.Crashes;
using System.Xml.XPath;

namespace BriroVia
{
    class CGRect{

		/// <summary>
		/// Shared rectangle read through IsActiveRectNull and GetActiveRect.
		/// </summary>
		internal static CGRect ActiveRect;

		float x { get;}
		float y { get;}
		float width { get;}
		float height { get;}

        /// <summary>
        /// A negative size is made positive and the origin moves back by that amount, so the
        /// rectangle covers the same area: x=10, width=-4 becomes x=6, width=4.
        /// </summary>
        public CGRect(float x, float y, float width, float height){
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
            if (height < 0) {
                this.height = -height;
                this.y = y + height;
            }
            if (width < 0) {
                this.width = -width;
                this.x = x + width;
            }
            
		}

		public static CGRect Make (float x, float y, float width, float height){
            CGRect a = new CGRect (x, y, width, height);
			return a;
		}

		public static CGRect Offset (CGRect r, float ox, float oy){
            CGRect a = new CGRect (r.x + ox, r.y + oy, r.width, r.height);
			return a;
		}

		public static float GetHeight (CGRect r){
            float a = r.height;
			return a;
		}

        public static float GetWidth (CGRect r){
            float a = r.width;
			return a;
		}

        public static float GetMinX (CGRect r){
            float a = r.x;
			return a;
		}

        /// <summary>
        /// Returns 0 for a null rectangle instead of throwing.
        /// </summary>
        public static float GetMaxX (CGRect r){
            float a;
            if (r == null) {
                a = 0;
                return a;
            } else {
                a = r.x + r.width;
            }
			return a;
		}

        public static float GetMinY (CGRect r){
            float a;
            if (r == null) {
                a = 0;
                return a;
            } else {
                a = r.y;
            }
			return a;
		}

        public static float GetMaxY (CGRect r){
            float a;
            if (r == null) {
                a = 0;
                return a;
            } else {
                a = r.y + r.height;
            }
			return a;
		}

        public static float GetMidX (CGRect r){
            float a = r.x + r.width / 2;
			return a;
		}

        public static float GetMidY (CGRect r){
            float a = r.y + r.height / 2;
			return a;
		}

		/// <summary>
		/// Separating-axis test: the rectangles are disjoint only if one lies wholly to the left of
		/// or below the other. The comparisons are strict, so rectangles that only share an edge
		/// count as intersecting: r1 at x=0 with width 5 and r2 at x=5 give 5 &lt; 5, which is
		/// false, so the result is true.
		/// </summary>
		public static bool IntersectsRect (CGRect r1, CGRect r2){
            bool b;
			if (r1.x + r1.width < r2.x) {
				
				b = false;
                return b;
			}
			if (r1.y + r1.height < r2.y) {
				
                b = false;
                return b;
			}
			if (r2.x + r2.width < r1.x) {
				
                b = false;
                return b;
			}
			if (r2.y + r2.height < r1.y) {
				
                b = false;
                return b;
			}
            b = true;
			return b;
		}

		/// <summary>
		/// All four edges are inclusive, so a point on the border counts as inside; a 10x10
		/// rectangle at the origin contains (10, 0).
		/// </summary>
		public static bool ContainsPoint (CGRect r1, CCPoint p){
			bool a;
            if (p.X < r1.x) {
                a = false;
                return a;
            } else {
                if (p.X <= r1.x + r1.width) {
                    if (r1.y <= p.Y) {
                        if (p.Y <= r1.y + r1.height) {
                            a = true;
                            return a;
                        }
                    }
                }
            }
			a = false;
			return a;
		}

		public CCPoint origin {
			get{
                CCPoint a = new CCPoint (x, y);
				return a;
			}
		}

        /// <summary>
        /// Returns the same value as size, and each access builds a new CCSize.
        /// </summary>
        public CCSize Size{
			get{
				return size;
			}
		}

		public CCSize size {
			get{
                CCSize a = new CCSize (width, height);
				return a;
			}
		}

		public CGRect copy(){
            CGRect a = new CGRect (x, y, width, height);
            return a;
		}

		internal static bool IsActiveRectNull(){
			return ActiveRect == null;
		}

		internal static CGRect GetActiveRect(){
			return ActiveRect;
		}
	}
}
