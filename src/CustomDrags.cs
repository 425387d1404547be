/*
 * Drag handlers for object views, each taking a TouchTracker and branching on its phase. Wheel
 * turns the finger's angle around the object into an accumulated rotation. Carrot and Pick_flower
 * only follow downward drags until the object is pulled past a threshold, then detach it with an
 * animation and sounds. Hanger_rail_helper pushes neighbouring items along a rail, recursing item
 * by item, and returns an edge correction that each caller applies to its own item. Each handler
 * returns true in every phase.
 */
using Serilog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using CocosSharp;
using System.Linq;
using App.Input;
using App.Options;
using Resources;
using Scene;
using Utilities;
namespace BriroVia
{
    partial class CustomDrags
    {
        static public bool Wheel( TouchTracker touch )
        {
            double angle;

            ObjectView objView = (ObjectView)touch.Target;
            DHObject obj = objView.Object;
            var roomView = objView.RoomView;

            double dx;
            double dy;

            // The float literal is widened to double, so the clamp is about 0.3 radians per move.
            double max_dAngle = 0.3f;

            var sound = objView.BackgroundSound;
            // The sound is fetched or started and then set to volume 0 on every call, whatever the
            // phase.
            if ( sound == null ) sound = objView.PlayBackgroundSound( "sound/doorlock.ogg" );
            sound.SetVolume( 0f );

            switch ( touch.Phase() )
            {
                case TouchPhase.TouchPhase.Began:

                    // Resets a per-drag value at touch start; the Ended case later copies the last
                    // clamped delta into this same key.
                    obj.ValueValue( ResourceDecoder.ReadResourceString( 11002 ), 0d );

                    var t = objView.GetLogicalPosition();
                    CCPoint tp = touch.ConvertLocation( roomView );

                    dx = tp.X - t.X;
                    dy = tp.Y - t.Y;

                    // Nudging dy avoids a division by zero: with dx = 10 and dy = 0.00001, Atan
                    // returns nearly π/2, so the angle becomes about -π/2.
                    if ( dy == 0 ) dy = 0.00001;
                    dx /= dy;

                    angle = -System.Math.Atan( dx );

                    // Adding π for touches below the object gives angles in (-π/2, 3π/2]. Directly
                    // above gives 0, up-right (10, 10) gives -π/4, and directly below gives π.
                    if ( dy < 0 ) angle += Math.PI;

                    obj.ValueValue( "dragangle", angle );

                    break;

                case TouchPhase.TouchPhase.Moved:

                    var pn = objView.GetLogicalPosition();
                    CCPoint mp = touch.ConvertLocation( roomView );

                    dx = mp.X - pn.X;
                    dy = mp.Y - pn.Y;

                    if ( dy == 0 ) dy = 0.00001;
                    dx /= dy;

                    angle = -System.Math.Atan( dx );

                    if ( dy < 0 ) angle += Math.PI;

                    var a2 = obj.Value( "dragangle" );

                    // This is the change since the last move. When the finger crosses the seam
                    // between the range ends, the change is close to ±2π, which leaves the
                    // displayed rotation the same modulo 360 degrees.
                    var ad = angle - a2;

                    // The accumulated rotation takes the unclamped change. Only the per-move value
                    // stored at 83 is clamped; for example, ad = 0.5 is stored as 0.3.
                    obj.ValueValue( "3Dangle", obj.Value( "3Dangle" ) + ad );
                    obj.ValueValue( "dragangle", angle );

                    if ( ad > max_dAngle ) ad = max_dAngle;

                    if ( ad < -max_dAngle ) ad = -max_dAngle;

                    obj.ValueValue( ResourceDecoder.ReadResourceString( 14508 ), ad );

                    objView.SetRotationDegrees( (float)( obj.Value( "3Dangle" ) * 180 / Math.PI ) );

                    break;
                case TouchPhase.TouchPhase.Ended:
                case TouchPhase.TouchPhase.Cancelled:

                    obj.ValueValue( ResourceDecoder.ReadResourceString( 11002 ), (double)obj.Value( ResourceDecoder.ReadResourceString( 14508 ) ) );

                    break;
            }
            return true;
        }

        static public bool Carrot( TouchTracker touch )
        {
            // A fresh context is made on every call, so its offset only carries this move's
            // location into the animation callback at 133.
            DragContext context = new DragContext();
            context.target = (ObjectView)touch.Target;
            ObjectView objView = context.target;
            var roomView = objView.RoomView;

            switch ( touch.Phase() )
            {
                case TouchPhase.TouchPhase.Began:

                    // The Began sound only plays when the object's value is at least 0.6, the same
                    // limit that Moved uses to allow dragging.
                    if ( objView.Object.Value( ResourceDecoder.ReadResourceString( 8224 ) ) >= 0.6 )
                    {
                        // Sound
                        objView.RoomView.GetSound( ResourceDecoder.ReadResourceString( 18104 ), true );
                    }

                    break;
                case TouchPhase.TouchPhase.Moved:
                    {
                        context.offset = touch.ConvertLocation( roomView );
                        CCPoint p = touch.ConvertPreviousLocation( roomView );
                        float dy = ( context.offset.Y - p.Y ) / 10.0f;

                        // Dividing by 10 damps the motion. A positive dy means the finger moved
                        // up, so upward moves are ignored and the object only follows downward
                        // pulls.
                        if ( dy > 0 ) return true;

                        // Below 0.6 the object cannot be pulled, but the x jitter at 126 still
                        // runs, so it shakes in place.
                        if ( objView.Object.Value( ResourceDecoder.ReadResourceString( 8224 ) ) < 0.6 ) dy = 0;

                        // X is reset to the object's center plus a small random offset on each
                        // move, which keeps the object on its column while making it wobble.
                        objView.SetLogicalPosition( new CCPoint( objView.Object.Center.X + PlatformHelper.NextRandom() % 4 - 2f, objView.GetLogicalPosition().Y + dy ) );

                        // Detaches once the view is pulled more than 40 below the object's top.
                        // For example, 3Dy = 100 and Height = 40 give 120, so detaching starts
                        // when Y falls below 80.
                        if ( objView.Object.Value( "3Dy" ) + objView.Object.Height / 2f - objView.GetLogicalPosition().Y > 40f )
                        {
                            objView.Object.StartMoving();
                            // The very high layer index draws the detached object above the rest
                            // of the room during its animation.
                            objView.layoutController.SetLayerIndex( 200000 );

                            SceneNode.RunAnimationCore( 0.2, 0d, Easing.EaseType.EaseOut, context.MoveAboveOffset, null );

                            objView.Object.StringValue( ResourceDecoder.ReadResourceString( 10754 ), null );
                            objView.Object.StringValue( ResourceDecoder.ReadResourceString( 11402 ), null );

                            // Sound
                            var sound = objView.RoomView.GetSound( ResourceDecoder.ReadResourceString( 18104 ), true );
                            if ( sound != null ) sound.Stop();
                            objView.RoomView.GetSound( ResourceDecoder.ReadResourceString( 33686 ), true );

                            objView.Object.BoolValue( ResourceDecoder.ReadResourceString( 17392 ), false );

                            // A copy of the object is reset, given the value 0.3 and stamped with
                            // the current UTC time.
                            DHObject tobj = objView.Object.Copy();
                            tobj.Reset();
                            tobj.ValueValue( ResourceDecoder.ReadResourceString( 8224 ), 0.3 );
                            tobj.ObjectValue( "changed_time", DateTime.UtcNow );

                            objView.RoomView.MarkLayoutDirty();
                        }
                    }
                    break;
                case TouchPhase.TouchPhase.Ended:
                case TouchPhase.TouchPhase.Cancelled:
                    {
                        // Releasing or cancelling only stops the grab sound; the view stays
                        // wherever the last move left it.
                        var sound = objView.RoomView.GetSound( ResourceDecoder.ReadResourceString( 18104 ), true );
                        if ( sound != null ) sound.Stop();
                    }
                    break;

                default:
                    break;
            }
            return true;
        }

        static public bool Pick_flower( TouchTracker touch )
        {
            LabelOffsetter offsetter = new LabelOffsetter();
            offsetter.labelView = (ObjectView)touch.Target;
            ObjectView objView = offsetter.labelView;
            var roomView = objView.RoomView;

            switch ( touch.Phase() )
            {
                case TouchPhase.TouchPhase.Began:
                    break;

                case TouchPhase.TouchPhase.Moved:
                    {
                        offsetter.basePoint = touch.ConvertLocation( roomView );
                        CCPoint p = touch.ConvertPreviousLocation( roomView );
                        float dy = ( offsetter.basePoint.Y - p.Y ) / 10.0f;

                        if ( dy > 0 ) return true;

                        if ( objView.Object.Value( ResourceDecoder.ReadResourceString( 8224 ) ) < 0.6 ) dy = 0;

                        objView.SetLogicalPosition( new CCPoint( objView.Object.Center.X + PlatformHelper.NextRandom() % 4 - 2f, objView.GetLogicalPosition().Y + dy ) );

                        // This follows the same pull logic as Carrot, but with a 15 unit
                        // threshold, a centred pivot and no grab sound.
                        if ( objView.Object.Value( "3Dy" ) + objView.Object.Height / 2f - objView.GetLogicalPosition().Y > 15f )
                        {
                            objView.Object.StartMoving();
                            objView.layoutController.SetLayerIndex( 200000 );
                            objView.layoutController.SetPivot( new CCPoint( 0.5f, 0.5f ) );

                            SceneNode.RunAnimationCore( 0.2, 0d, Easing.EaseType.EaseOut, offsetter.OffsetLabelUp, null );

                            objView.Object.StringValue( ResourceDecoder.ReadResourceString( 10754 ), null );
                            objView.Object.StringValue( ResourceDecoder.ReadResourceString( 11402 ), null );

                            objView.RoomView.GetSound( ResourceDecoder.ReadResourceString( 33686 ), true );

                            DHObject tobj = objView.Object.Copy();
                            tobj.Reset();
                            tobj.ValueValue( ResourceDecoder.ReadResourceString( 8224 ), 0.3 );
                            tobj.ObjectValue( "changed_time", DateTime.UtcNow );

                            objView.RoomView.MarkLayoutPending();

                            // Gathers every object with this name and sorts the list with a
                            // comparison delegate that is built once and cached in a static field.
                            List<object> flowers = new List<object>( DeviceReport.GetInstance().FindObjectsByName( ResourceDecoder.ReadResourceString( 27852 ) ).ToArray() as object[] );
                            flowers.Sort( DateValueComparer.objectComparison ?? ( DateValueComparer.objectComparison = new Comparison<object>( DateValueComparer.Default.CompareObjects ) ) );

                            // With more than 20 such objects, the element at index 1 of the sorted
                            // list is removed. If it has no view it is destroyed directly;
                            // otherwise its view fades over 0.5 seconds and is then removed.
                            if ( flowers.Count > 20 )
                            {
                                FadeOutHandler fade = new FadeOutHandler();
                                DHObject oldFlower = (DHObject)flowers[1];
                                fade.fadeView = objView.RoomView.FindViewForObject( oldFlower );

                                if ( fade.fadeView == null ) oldFlower.Destroy();
                                else SceneNode.RunAnimationWithCallback( 0.5, fade.FadeOut, fade.RemoveView );
                            }
                        }
                    }
                    break;
                case TouchPhase.TouchPhase.Ended:
                case TouchPhase.TouchPhase.Cancelled:

                    // On release the view snaps back to the object's stored center, which undoes
                    // the jitter and any unfinished pull.
                    objView.SetLogicalPosition( new CCPoint( objView.Object.Center.X, objView.Object.Center.Y ) );

                    break;
                default:
                    break;
            }
            return true;
        }

        /// <summary>
        /// Expects objIdx to be a valid index into the rail's subviews, and every subview to be an
        /// ObjectView. A positive deltax pushes the item's neighbour one way and a negative one the
        /// other way. The return value is a correction the caller must add to its own item.
        /// </summary>
        public static float Hanger_rail_helper( ObjectView rail, int objIdx, float deltax )
        {
            int spacing = 10;
            // Crowded rails use tighter spacing. With Width 260 the limit is (260 - 60) / 10 = 20
            // children, so 21 children switch spacing to 5.
            if ( ( (Collections2.ObjectList)rail.Object.GetObjectsOn( "child" ) ).Count > ( rail.Object.Width - 60f ) / 10f ) spacing = 5;

            ObjectView rightmostobj = (ObjectView)rail.GetSubviewList()[objIdx];

            int i;
            ObjectView each;

            if ( deltax > 0 )
            {
                CocosSharp.CCPoint o = rail.ConvertPointTo( new CocosSharp.CCPoint( rightmostobj.Object.Center.X + rightmostobj.Object.Width / 2f, 0f ), rightmostobj.GetParentNode() );

                // The wrap flag reverses which index counts as the next item in the direction of
                // the push.
                if ( rail.Object.Bool( "wrap" ) ) i = objIdx + 1;
                else i = objIdx - 1;

                // Align when reached on edges
                if ( i < 0 || i >= rail.GetSubviewList().Count )
                {
                    // At the end of the chain, if the pushed item's right edge passes the rail
                    // width, the negative overshoot is returned so that every item up the chain
                    // shifts back by it.
                    if ( o.X >= rail.Object.Width ) return rail.Object.Width - o.X;
                    return 0;
                }

                each = (ObjectView)rail.GetSubviewList()[i];
                // No push is needed when the neighbour is already at least spacing away, and the
                // recursion stops there.
                if ( !( rightmostobj.Object.Center.X + spacing > each.Object.Center.X ) ) return 0;

                // The sound plays only when this step closed the gap. For example, a mover now at
                // 50 after deltax 5 was at 45, and 45 + 11 < 58 triggers for a neighbour at 58.
                if ( rightmostobj.Object.Center.X - deltax + 11f < each.Object.Center.X ) rightmostobj.RoomView.GetSound( "Landscape_Rail_Carrot_Square", false );

                // Places the neighbour exactly spacing past the mover: 50 + 10 - 58 = 2 moves it
                // from 58 to 60. That push is then passed on recursively.
                float push = rightmostobj.Object.Center.X + spacing - each.Object.Center.X;
                each.Object.Center = new CocosSharp.CCPoint( each.Object.Center.X + push, each.Object.Center.Y );

                float subdeltax = Hanger_rail_helper( rail, i, push );

                each.Object.Center = new CocosSharp.CCPoint( each.Object.Center.X + subdeltax, 0f );
                each.Object.SetPositionOnRail();
                each.ApplyUniformScale( each.Object.Value( ResourceDecoder.ReadResourceString( 8224 ) ) );
                each.SetLogicalPosition( each.Object.Center );

                return subdeltax;
            }
            else
            {
                CocosSharp.CCPoint o = rail.ConvertPointTo( new CocosSharp.CCPoint( rightmostobj.Object.Center.X - rightmostobj.Object.Width / 2f, 0f ), rightmostobj.GetParentNode() );

                if ( rail.Object.Bool( "wrap" ) ) i = objIdx - 1;
                else i = objIdx + 1;

                // Align when reached on edges
                if ( i < 0 || i >= rail.GetSubviewList().Count )
                {
                    // Mirror case of the other edge: a left edge below 0 returns the positive
                    // overshoot needed to bring it back onto the rail.
                    if ( o.X < 0 ) return -o.X;
                    return 0;
                }

                each = (ObjectView)rail.GetSubviewList()[i];
                if ( !( rightmostobj.Object.Center.X - spacing < each.Object.Center.X ) ) return 0;

                // Here deltax is negative, so the mover's previous center is Center - deltax. The
                // sound plays when that previous center was more than spacing + 1 beyond the
                // neighbour.
                if ( rightmostobj.Object.Center.X - deltax - spacing - 1f > each.Object.Center.X ) rightmostobj.RoomView.GetSound( "Landscape_Rail_Carrot_Square", false );

                float push = rightmostobj.Object.Center.X - spacing - each.Object.Center.X;
                each.Object.Center = new CocosSharp.CCPoint( each.Object.Center.X + push, each.Object.Center.Y );

                float subdeltax = Hanger_rail_helper( rail, i, push );

                each.Object.Center = new CocosSharp.CCPoint( each.Object.Center.X + subdeltax, each.Object.Center.Y );
                each.Object.SetPositionOnRail();
                each.ApplyUniformScale( each.Object.Value( ResourceDecoder.ReadResourceString( 8224 ) ) );
                each.SetLogicalPosition( each.Object.Center );

                return subdeltax;
            }
        }
    }
}
