/*
 * Updates the visuals of a scene object view from values stored on its object. Dogbowl shows one
 * of two child views and raises it by a state-dependent offset. Rain_init builds two particle
 * emitters and a tinted backdrop on the first call, caches the emitters on the object, then starts
 * or stops them from device flags. Glass_cup builds a glass-and-liquid node pair on first use,
 * then recolours the liquid and scales its height to a stored fill level.
 */
using System;
using CocosSharp;
using ExtensionMethods;
using App.Options;
using Assets;
using Bounce;
using Drawing;
using Engine;
using Resources;
using Scene;
using Scroll;
using Shapes;

namespace BriroVia
{
    partial class Animations
{
	
	public static void Dogbowl(ObjectView bowl) {
		// Vertical step per state: 3 for the first dog view, 1.5 for the other.
		float dis = 3f;
		ObjectView droopy = bowl.FindObjectView(bowl.Object.GetObjectOn ( ResourceDecoder.ReadResourceString(26220)) );
		droopy.SetHidden ( true);
		ObjectView busco = bowl.FindObjectView(bowl.Object.GetObjectOn ( ResourceDecoder.ReadResourceString(17290)) );
		busco.SetHidden ( true);
		ObjectView dog;
		if ( MyExtensions.IsEqualToString(bowl.Object.String(ResourceDecoder.ReadResourceString(25732)), ResourceDecoder.ReadResourceString(26220)) ) {
			dog = droopy;
		}else{
			dog = busco;
			dis = 1.5f;
		}
		// Re-centering before any offset keeps repeated calls from stacking offsets.
		dog.SetLogicalPosition (  new CCPoint(dog.Object.Width/2f, dog.Object.Height/2f) );
		dog.SetHidden ( false);
		// Set true only for the state that also hides the dog at the end.
		bowl.Object.BoolValue(ResourceDecoder.ReadResourceString(17392), MyExtensions.IsEqualToString(bowl.Object.State, ResourceDecoder.ReadResourceString(22026)));
		if ( MyExtensions.IsEqualToString(bowl.Object.State, ResourceDecoder.ReadResourceString(22602)) ) {
			dog.SetLogicalPosition (  new CCPoint(dog.GetLogicalPosition().X,dog.GetLogicalPosition().Y+dis) );
			return ;
		}
		if ( MyExtensions.IsEqualToString(bowl.Object.State, ResourceDecoder.ReadResourceString(22558)) ) {
			dog.SetLogicalPosition (  new CCPoint(dog.GetLogicalPosition().X,dog.GetLogicalPosition().Y+dis+dis) );
			return ;
		}
		if ( MyExtensions.IsEqualToString(bowl.Object.State, ResourceDecoder.ReadResourceString(22026)) ) {
			dog.SetHidden ( true);
		}
	}
	
	public static void Rain_init (ObjectView view) {
		// Fully transparent when the device is neither fullscreen nor online.
		if ( !DeviceReport.GetIsFullscreen() && !DeviceReport.GetIsOnline() ) {
			view.SetOpacityValue(0f);
		}
		ParticleEmitter emt =  (ParticleEmitter)view.Object.TempObject(ResourceDecoder.ReadResourceString(26484));
		ParticleEmitter emtRain =  (ParticleEmitter)view.Object.TempObject(ResourceDecoder.ReadResourceString(12600));
		view.SetLogicalPosition (new CCPoint( view.GetContentRect().Size.Width/2f,view.GetContentRect().Size.Height/2f) );
		view.Object.Bool(ResourceDecoder.ReadResourceString(26490), true);
		view.SetTouchEnabled(false);
		// Creation is keyed on the first cached emitter alone; once it is stored, both emitters
		// are reused as they are.
		if ( emt==null) {
			ObjectActions.GetInstance();
			int particles = 150;
			PolygonNode rain = new PolygonNode(new CGRect(0,0,view.RoomView.Level.GetScaleFactor(),768));
			// Corners are centred on the origin, so the quad spans half its width and height on
			// each side.
			var carr = new CCPoint[] { new CCPoint(-rain.GetContentRect().size.Width/2,-rain.GetContentRect().size.Height/2), new CCPoint(rain.GetContentRect().size.Width/2,-rain.GetContentRect().size.Height/2), new CCPoint(rain.GetContentRect().size.Width/2,rain.GetContentRect().size.Height/2), new CCPoint(-rain.GetContentRect().size.Width/2,rain.GetContentRect().size.Height/2)};
			rain.SetFillColor(new CCColor4F(0.33f,0.33f,0.33f,1f));
			rain.SetOpacityValue(0.4f);
			rain.SetPoints(carr);
			view.AddSubview(rain);
			emt = new ParticleEmitter(new CGRect(0,0,view.RoomView.Level.GetScaleFactor()+200,768));
			view.AddSubview(emt);
			emt.StartAtParticle(new CCPoint(512,20),typeof(ScrollingParticle),particles,5,null);
			view.Object.TempObject(ResourceDecoder.ReadResourceString(26484),emt);

			// Offset by -100 with 200 extra width, so this emitter overhangs both sides by 100.
			emtRain = new ParticleEmitter(new CGRect(-100,0,view.RoomView.Level.GetScaleFactor()+200,768));
			view.AddSubview(emtRain);
			emtRain.StartAtParticle(new CCPoint(512,20),typeof(BouncingParticle),particles+50,5,null);
			view.Object.TempObject(ResourceDecoder.ReadResourceString(12600),emtRain);
			if ( DeviceReport.GetIsOnline() ) {
				emtRain.Start();
				// Advances the new emitter 100 frames right after starting it.
				emtRain.JumpFrames(100);
				rain.SetOpacityValue(0.6f);
			}
		}
		// Runs on every call, cached or not, so the flag is re-checked each time.
		if ( DeviceReport.GetIsFullscreen() ) {
			emt.Start();
			return ;
		}
		emt.Stop();
	}
	
	public static void Glass_cup (ObjectView view) {
		float level = view.Object.Value(ResourceDecoder.ReadResourceString(13790));
		SceneNode liquid = null;
		// The last child that has subviews wins, and its first subview is taken. The tree built
		// below has that shape, so later calls reuse the liquid.
		foreach (SceneNode child in view.GetSubviewList()) {
			if ( child.GetSubviewList().Count > 0 ) {
				liquid = child.GetSubviewList()[0];
			}
		}
		if ( liquid == null ) {
			SceneNode glass = new SceneNode(view.GetContentRect());
			glass.SetOpacityValue(0.93f);
			view.AddSubview(glass);
			liquid = new SceneNode(view.GetContentRect());
			liquid.SetLogicalPosition(new CCPoint(view.GetContentRect().Size.Width / 2f, view.GetContentRect().Size.Height));
			glass.AddSubview(liquid);
			// The pivot matches the position set above, so changing ScaleY leaves that point
			// fixed.
			liquid.layoutController.SetPivot(new CCPoint(0.5f, 1f));
			SpriteNode mask = new SpriteNode();
			TextureSprite texture = TextureSprite.FromTextureName(view.Object.String(ResourceDecoder.ReadResourceString(26506)));
			mask.SetFrame(CGRect.Make(0f, 0f, texture.GetContentSize().Width, texture.GetContentSize().Height));
			mask.SetContent(texture.GetSprite());
			glass.layoutController.SetLinkedNode(mask);
			view.MoveToFront(glass);
		}
		// Each channel is 1 minus its stored value, so a stored 0 gives full intensity.
		CCColor4B color = new CCColor4B(1f - (float)view.Object.NumberValue(ResourceDecoder.ReadResourceString(13974)), 1f - (float)view.Object.NumberValue(ResourceDecoder.ReadResourceString(14008)), 1f - (float)view.Object.NumberValue(ResourceDecoder.ReadResourceString(14042)), 1f);
		if ( color != liquid.GetFillColor() ) {
			liquid.SetFillColor(color);
		}
		float bottom = view.Object.Value(ResourceDecoder.ReadResourceString(26526));
		// Zero counts as unset and falls back to a default.
		if ( bottom == 0f ) {
			bottom = 3f;
		}
		float top = view.Object.Value(ResourceDecoder.ReadResourceString(26534));
		if ( top == 0f ) {
			top = 29f;
		}
		float height = view.Object.Height;
		// For height 100, top 29, bottom 3: level 0 gives 0.71, level 50 gives 0.71 + 0.5 × 0.26 =
		// 0.84, and level 100 gives 0.97.
		float scale = (height - top) / height + level / 100f * ((top - bottom) / height);
		// Changes of 0.01 or less are skipped, which avoids a refresh on every call.
		if ( Math.Abs(liquid.ScaleY - scale) > 0.01 ) {
			liquid.ScaleY = scale;
			liquid.MarkNeedsRefresh();
		}
	}

	}
}
