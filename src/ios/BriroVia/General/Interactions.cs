/*
 * Static interaction handlers for scene objects. Each takes the views involved, reads and writes
 * properties on their underlying objects, and mostly returns true when handled or false to refuse.
 * Fill_beaker and Pour_beaker_in_sink share the beaker's "Liquid_filling_speed" level and its
 * "liquid_colors" dictionary: filling raises them, and pouring lowers each colour in proportion.
 * The matching _stop methods hand the view to a context object and schedule a short animation.
 * Erase draws onto a render node stored on the board and keeps the previous point in the eraser's
 * temp "retreat_loc".
 */
using System.Collections.Generic;
using static ExtensionMethods.MyExtensions;
using System;
using CocosSharp;
using App.Playback;
using Collections2;
using DictionaryTypes;
using BoxingTypes;
using Scene;
using Rendering;
using Resources;

namespace BriroVia
{

partial class Interactions
{
    public static void Cradle_ball(ObjectView ball, Box2D.Dynamics.Contacts.b2Contact contact, float impulse)
    {
        var se = ball.PlaySound();
        // Volume ends as impulse / 20, so an impulse of 10 gives 0.5.
        se.Volume = impulse / 4.0f;
        se.Volume = impulse / 20.0f;
    }
    
    public static bool Hang_schoolbag(ObjectView bag, ObjectView hook)
    {
        // If the hook already holds a schoolbag, that first bag is released before the new one is
        // hung.
        var items = (ObjectList)hook.Object.GetObjectsOn("schoolbag");
        if (items != null && items.Count > 0) {
            var updater = new CenterUpdater();
            var item = (DHObject)items[0];
            updater.view = hook.FindObjectView(item);
            // The position is converted from room space to the parent node before Drop, so the
            // released bag keeps its on-screen place; a recentering animation then runs after 0.1.
            updater.view.SetLogicalPosition(updater.view.RoomView.ConvertPointTo(updater.view.GetLogicalPosition(), updater.view.GetParentNode()));
            hook.Drop(updater.view);
            updater.view.Object.PlaceAtMinz(updater.view.GetLogicalPosition(), 0f);
            SceneNode.RunAnimation(0.1, new Action(updater.RunCenter));
        }
        // The new bag is hung in every case, and the method always returns true.
        hook.Hold(bag, "schoolbag");
        return true;
    }
    
    public static bool Fill_beaker(ObjectView beaker, ObjectView chemical_flask)
    {
        // Refuses when the beaker's converted Y is less than the flask's.
        if (beaker.RoomView.ConvertPointTo(beaker.GetLogicalPosition(), beaker.GetParentNode()).Y < beaker.RoomView.ConvertPointTo(chemical_flask.GetLogicalPosition(), chemical_flask.GetSceneParent()).Y)
            return false;
        var n__1 = beaker.Object.Value("Liquid_filling_speed");
        // A beaker whose level is above 80 refuses more liquid.
        if (n__1 > 80f) return false;
		ObjectView objectView = null;
        // The first pour creates a child "school" object on the flask to carry the filling sound;
        // later calls reuse the first subview.
        if (chemical_flask.GetSubviewList().Count == 0) {
			PlistDictionary
			value_ = new PlistDictionary();
			value_.SetObjectForKey("school", "type");
			value_.SetObjectForKey(ValueBoxer.FromLong(1L), "evolve_depth");
			value_.SetObjectForKey(ValueBoxer.FromLong(1L), "evolve_allowed");
			objectView = new ObjectView(new DHObject(value_, chemical_flask.Object.Room));
			chemical_flask.Hold(objectView, "school");
		} else {
			objectView = chemical_flask.GetSubviewList()[0] as ObjectView;
		}
		(objectView as ObjectView).PlayBackgroundSound("School_filling_test");
        // Each call tilts the flask 2 degrees toward the beaker's side. The check runs before
        // adding, so 49 becomes 51 and then stops.
        if (beaker.RoomView.ConvertPointTo(beaker.GetLogicalPosition(), beaker.GetParentNode()).X > beaker.RoomView.ConvertPointTo(chemical_flask.GetLogicalPosition(), chemical_flask.GetParentNode()).X) {
        	if (chemical_flask.GetRotationDegrees() < 50f)
				chemical_flask.SetRotationDegrees(chemical_flask.GetRotationDegrees() + 2f);
		} else if (chemical_flask.GetRotationDegrees() > -50f) {
			chemical_flask.SetRotationDegrees(chemical_flask.GetRotationDegrees() - 2f);
		}
		// Each call adds 0.2 both to this colour's amount and to the level.
		double dou = 0.2;
        string color = chemical_flask.Object.StringValue("state");
        var liquidColors = (PlistDictionary)beaker.Object.ObjectValue("liquid_colors");
        // Expects liquid_colors to already have an entry for the flask's "state".
        double amount = liquidColors[color].DoubleValue();
        amount += dou;
        liquidColors[color] = ValueBoxer.FromDouble(amount);
        ObjectView view = beaker;
		// The level used as the old colour's weight is capped at 99.
		if (n__1 > 99f) 
			n__1 = 99f;
		// Colour components default to 0 with alpha 1. A null or unlisted state keeps these, so
		// the inverted components become 1.
		var o__1 = 0f;
		var o__2 = 0f;
		var o__3 = 0f;
		var o__4 = 1f;
		if (color != null) {
			if (color.IsEqualToString("BLUE")) {
				o__1 = 1f;
				o__2 = 0f;
				o__3 = 1f;
			}
			else if (color.IsEqualToString("CYAN")) {
				o__1 = 0.76f;
				o__2 = 1f;
				o__3 = 0.29f;
			}
			else if (color.IsEqualToString("DARK_BLUE"))
			{
				o__1 = 0.29f;
				o__2 = 0.87f;
				o__3 = 1f;
			}
			else if (color.IsEqualToString("DARK_GREEN"))
			{
				o__1 = 0.19f;
				o__2 = 0.77f;
				o__3 = 0.8f;
				o__4 = 0.4f;
			}
			else if (color.IsEqualToString("GREEN"))
			{
				o__1 = 0.75f;
				o__2 = 1f;
				o__3 = 0.5f;
				o__4 = 0.6f;
			}
			else if (color.IsEqualToString("ORANGE"))
			{
				o__1 = 0.7f;
				o__2 = 0.12f;
				o__3 = 0.8f;
				o__4 = 0.4f;
			}
			else if (color.IsEqualToString("PINK"))
			{
				o__1 = 0.99f;
				o__2 = 0.8f;
				o__3 = 0.5f;
			}
			else if (color.IsEqualToString("PURPLE"))
			{
				o__1 = 0.73f;
				o__2 = 0.29f;
				o__3 = 1f;
			}
			else if (color.IsEqualToString("RED"))
			{
				o__1 = 0.92f;
				o__2 = 0.58f;
				o__3 = 0.25f;
			}
			else if (color.IsEqualToString("YELLOW"))
			{
				o__1 = 1f;
				o__2 = 0.1f;
				o__3 = 0.7f;
			}
		}
		// The inverted components are what gets mixed into the beaker.
		var o__5 = (1f - o__1);
		var o__6 = (1f - o__2);
		var o__7 = (1f - o__3);
		var newRed = 0f;
		var newColor = 0f;
		var newBlue = 0f;
		var newAlpha = 0f;
		newRed = view.Object.Value("RED");
		newColor = view.Object.Value("GREEN");
		newBlue = view.Object.Value("BLUE");
		newAlpha = view.Object.Value("ALPHA");
		// Weighted average: the old channel is weighted by the level and the new one by 0.4 (alpha
		// by 0.2). With level 10, old RED 0.5 and a BLUE flask (o__5 = 0), the result is 5 / 10.4
		// ≈ 0.481.
		var value = (float)(newRed * n__1 + o__5 * (dou * 2)) / (float)(n__1 + dou * 2);
		var num2 = (float)(newColor * n__1 + o__6 * (dou * 2)) / (float)(n__1 + dou * 2);
		var num3 = (float)(newBlue * n__1 + o__7 * (dou * 2)) / (float)(n__1 + dou * 2);
		var num4 = (float)(newAlpha * n__1 + o__4 * dou) / (float)(n__1 + dou);
		view.Object.NumberValue("RED", value);
		view.Object.NumberValue("GREEN", num2);
		view.Object.NumberValue("BLUE", num3);
		view.Object.NumberValue("ALPHA", num4);
		// The level is clamped to at most 100.
		n__1 += (float)dou;
		if (n__1 > 100f) n__1 = 100f;
		view.Object.NumberValue("Liquid_filling_speed", n__1);
		return true;            
    }    
    
    public static bool Fill_beaker_stop(ObjectView Object)
    {
        // The context keeps the view for the delayed ApplyZeroOffset action.
        var context = new FillStopContext();
        context.view = Object;
        // Sound is stopped only when the flask has a child view.
        if (context.view.GetSubviewList().Count > 0)
        	((ObjectView)context.view.GetSubviewList()[0]).StopBackgroundSound();
        SceneNode.RunAnimation(0.2, new Action(context.ApplyZeroOffset));
		return true;
    }
    
    public static bool Pour_beaker_in_sink(ObjectView sink, ObjectView beaker)
    {
        // Nothing pours while the beaker is held.
        if (beaker.Object.IsHeld)
			return false;
        double num = 3;
        double level = beaker.Object.Value("Liquid_filling_speed");
        // Tilt follows the level: a level of 30 gives -60 degrees.
        beaker.SetRotationDegrees(-(90f - (float)level));
        // Pouring needs the level to stay at 1 or more after removing 3. At level 3.5, this
        // returns true with no change.
        if (level - num < 1)
			return true;
        beaker.RoomView.GetSound("Effect_Pour_stop", true);
        var beakerValue = (PlistDictionary)beaker.Object.ObjectValue("liquid_colors");
        // Keys are copied first because the loop replaces dictionary values.
        foreach (string color in new List<string>(beakerValue.Keys))
        {
            var value = beakerValue[color].DoubleValue();
            // Each colour loses its share of the 3 removed units. With colour 6 at level 30, it
            // becomes 6 - 3 * 0.2 = 5.4.
            value -= num * (value / level);
            beakerValue[color] = ValueBoxer.FromDouble(value);
        }
        beaker.Object.NumberValue("Liquid_filling_speed", level - num);
		return true;
    }    
    
    public static bool Pour_beaker_in_sink_stop(ObjectView obj)
    {        
        var context = new PourStopContext();
        context.view = obj;
        SceneNode.RunAnimation(0.2, new Action(context.ApplyZeroOffset));
		return true;
    }

    public static bool Erase(ObjectView boardView, ObjectView eraser)
    {
	    ObjectView value = boardView.RoomView.FindViewByName("board");
		if (value != null)
			value.Object.NumberValue("Erasing_state", 10.0);
		var canvas = (RenderNode)boardView.Object.ObjectValue(ResourceDecoder.ReadResourceString(14278));
		var isEraser = eraser.Object.Name.IsEqualToString("eraser");
		// On the first call there is no last point, so the segment starts and ends at the current
		// point.
		var lastPoint = (CCPoint?)eraser.Object.TempObject("retreat_loc");
		var point = boardView.ConvertPointTo(eraser.GetLogicalPosition(), eraser.GetParentNode());
		// An object named "eraser" draws from the fixed local point (24, 190), converted from its
		// own space.
		if (isEraser)
			point = boardView.ConvertPointTo(new CCPoint(24f, 190f), eraser);
		if (!lastPoint.HasValue)
			lastPoint = point;
		canvas.DrawShadowSegment(lastPoint.Value.X, lastPoint.Value.Y, point.X, point.Y);
		eraser.Object.TempObject("retreat_loc", point);
		// The canvas is re-rendered to a texture and set on the board's first subview after each
		// segment.
		boardView.GetSubviewList()[0].layoutController.SetContent(canvas.RenderToTexture());
		// Only objects not named "eraser" switch to the "retreating" image.
		if (eraser.Object.Name.IsEqualToString("eraser"))
			return true;
		eraser.Object.Position_state = "retreating";
		eraser.UpdateImage();
		return true;
    }

	public static void Erase_stop(ObjectView eraser)
	{
		// Mirrors Erase: only objects not named "eraser" have their state reset.
		if (eraser.Object.Name.IsEqualToString("eraser"))
			return;
		eraser.Object.Position_state = "";
		eraser.UpdateImage();
	}

	public static bool School_eraser_place_test(DHObject item, DHObject shelf)
	{
		if (item.IsType("board_eraser"))	return true;
		return false;
	}

	public static bool School_eraser_place(ObjectView item, ObjectView shelf)
	{
		// Height on a sloped shelf comes from the item's fraction across the width. For a shelf
		// 100 wide and 20 high, centred at (200, 50), the left edge is 150 and the top 60, so an
		// item at x 175 gets y = 60 - 0.25 * 20 = 55.
		item.Object.Vector_x = 0f;
		var value  = (int) shelf.Object.Width;
		var value_ = shelf.Object.Center.X - value / 2;
		var value__ = (int) item.Object.Center.X;
		var top = (int) (shelf.Object.Center.Y + (shelf.Object.Height / 2f));
		item.Object.Center = new CCPoint(value__, top - ((value__ - value_) / value) * shelf.Object.Height);
		item.Object.Depth = shelf.Object.Depth;
		item.UpdatePosition();
		item.Object.Position_state = "retreating";
		return true;
    }

    public static bool School_eraser_place_flat_test(DHObject item, DHObject shelf)
    {
        if (item.IsType("board_eraser"))        return true;
        return false;
    }

    public static bool School_eraser_place_flat(ObjectView item, ObjectView shelf)
    {
        item.Object.Position_state = "School_eraser_placed"; 
        return true;
    }
    
    public static bool School_put_in_bag_test(DHObject item, DHObject bag)
    {
        // Only unlocked, unzipped notebooks or school items fit, and not when an avatar is holding
        // the bag.
        if (!item.IsType("notebook") && !item.IsType("school"))
            return false;
            
        if (item.Bool("Locked"))
            return false;                                
        
        if (bag.IsHeld && bag.held_by.IsType("avatar"))
        	return false;
    	
    	return !item.Bool("Zipped");
    }
    
}
}
