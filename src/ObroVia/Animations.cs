/*
 * Per-object animation and behaviour callbacks, each taking an ObjectView and working on its
 * DHObject data, child views, sounds and render targets. Init methods build state that later
 * per-frame or tap callbacks depend on: the blackboard and oscilloscope inits store a RenderNode
 * on the object under one shared key and add a canvas as the view's first subview, which the
 * update methods read back by index. Sinkinit and Sink share a boolean flag on the object and the
 * emitter subview. Housemusic and Roomsound both go through Ps_stores_background.
 */
using System;
using BoxingTypes;
using CocosSharp;
using Utilities;
using ExtensionMethods;
using HomeLayout.Scenes;
using Rendering;
using AnimationPlayback;
using Resources;
using App.Options;
using DictionaryTypes;
using Scene;
using Drop;
namespace BriroVia {
	internal partial class Animations {
		/// <summary>
		/// Returns null when the subject has no RoomView; otherwise the puff is placed 50 left and
		/// 60 below the subject in scene-parent coordinates, one depth unit below it, and is
		/// registered with the room model before its view is created.
		/// </summary>
		public static DHObject CreateSmokePuff(ObjectView subject){			
			if(subject.RoomView != null){
				var props = new PlistDictionary();
				props.SetObjectForKey(ResourceDecoder.ReadResourceString(14216), ResourceDecoder.ReadResourceString(14230));
				props.SetObjectForKey(ResourceDecoder.ReadResourceString(14242), ResourceDecoder.ReadResourceString(5210));
				props.SetObjectForKey(ResourceDecoder.ReadResourceString(14216), ResourceDecoder.ReadResourceString(11402));
				
				props.SetValueForKey(ValueBoxer.Box(subject.RoomView.ConvertPointTo(subject.GetLogicalPosition(),subject.GetSceneParent()).X-50f),ResourceDecoder.ReadResourceString(5294));
				props.SetValueForKey(ValueBoxer.Box(subject.RoomView.ConvertPointTo(subject.GetLogicalPosition(),subject.GetSceneParent()).Y-60f),ResourceDecoder.ReadResourceString(5300));
				props.SetValueForKey(ValueBoxer.Box(subject.Object.Depth-1f),ResourceDecoder.ReadResourceString(5178));
				props.SetValueForKey(ValueBoxer.Box(0.3),ResourceDecoder.ReadResourceString(8224));
				
				var co = new DHObject(props, subject.Object.Room);
				subject.Object.Room.AddObject(co);
				
				// For a non-negative random r, r%10 gives a horizontal drift from -0.5 to 0.4 (r=7
				// gives 0.2) and a vertical drift from -0.5 to -1.4 (r=3 gives -0.8), applied each
				// frame by Smoke.
				co.Vector_x = ((PlatformHelper.NextRandom()% 10 - 5)/10f);
				co.Vector_y = -1f * (PlatformHelper.NextRandom() % 10)/10f - 0.5f;
				
				subject.RoomView.MarkLayoutDirty();
				subject.RoomView.AddObject(co).SetOpacityValue(0.35f);
				return co;
			}
			return null;
		}
		
		/// <summary>
		/// Per-frame step for a puff. A near-zero opacity destroys the view, but the rest of the
		/// step still runs. Opacity is capped at 0.6, or at 0.1 when the object's flag is set. A
		/// puff starting at 0.35 without the flag loses 0.003 per frame and falls below 0.001 after
		/// about 117 frames; with the flag it is cut to 0.1 and lasts about 100 frames.
		/// </summary>
		public static void Smoke(ObjectView smoke){			
			var co = smoke.Object;
			var visible = co.BoolValue(ResourceDecoder.ReadResourceString(14202));
			
			if(smoke.GetOpacityValue() < 0.001)
				smoke.Destroy();
			
			if(smoke.GetOpacityValue() > 0.6)
				smoke.SetOpacityValue(0.6f);
			
			if(smoke.GetOpacityValue() > 0.1 && visible)
				smoke.SetOpacityValue(0.1f);
			
			smoke.ApplyUniformScale(smoke.GetScaleXValue() + (visible?0.01f:0.02f));
			// Spin scales with frame time, e.g. a delta of 0.016 turns it 1.6 degrees.
			smoke.SetRotationDegrees(smoke.GetRotationDegrees() + (float)(AnimationPlayer.ComputeFrameDelta()/0.01));
			smoke.SetOpacityValue(smoke.GetOpacityValue() - (visible?0.001f:0.003f));
			
			co.Center = new CCPoint(co.Center.X + co.Vector_x, co.Center.Y + co.Vector_y);
			
			// Draw order follows depth, e.g. depth 0.5 gives layer 100, so the puff's lower depth
			// puts it under the subject.
			smoke.layoutController.SetLayerIndex((int)(co.Depth*200f));
			
			smoke.SetLogicalPosition(co.Center);
		}

		/// <summary>
		/// Preloads three sounds whose names end in 1, 2 and 3.
		/// </summary>
		public static void Blackboard_init(ObjectView board){
			
			for (int i = 1; i < 4; i++) {					
				board.RoomView.LoadSound(ResourceDecoder.ReadResourceString(14264) + i, false).TryPrepare();
			}
			
			// A RenderNode already stored on the object is reused, so its drawing survives a
			// re-init; only a missing one is created at the object's size.
			var obj = (board.Object.ObjectValue(ResourceDecoder.ReadResourceString(14278))) as RenderNode;
			
			if(obj == null){
				obj = new RenderNode((int)board.Object.Width, (int)board.Object.Height);
				board.Object.ObjectValue(ResourceDecoder.ReadResourceString(14278), obj);
			}
			
			var canvas = new SceneNode(board.GetContentRect());
			board.AddSubview(canvas);
			
			// The render texture is shown flipped vertically; the final scale keeps that flip
			// while halving both axes.
			canvas.ScaleY = -1f;
			canvas.layoutController.SetContent(obj.RenderToTexture());
			
			board.AnchorPoint =  board.AnchorPoint ;
			
			canvas.ScaleY = -0.5f;
			canvas.ScaleX=  0.5f;
			canvas.layoutController.GetSprite().BlendFunc = new CCBlendFunc(1, 769);
		}
		
		public static void Board_update(ObjectView board){
		}
		/// <summary>
		/// Re-renders only when the node reports changes. It needs Blackboard_init to have stored
		/// the node and added the canvas as subview 0.
		/// </summary>
		public static void MPC_board_update(ObjectView board){
			var k = ((RenderNode)(board.Object.ObjectValue(ResourceDecoder.ReadResourceString(14278))));
			if(k.GetIsDirty()){
				board.GetSubviewList()[0].layoutController.SetContent(k.RenderToTexture());
			}
		}
		
		/// <summary>
		/// The 250x200 trace canvas is scaled to 0.13 (about 32x26 on screen) and set at (43,37),
		/// tilted 5 degrees at half opacity.
		/// </summary>
		public static void Init_oscilloscope(ObjectView view){
			var k = ((RenderNode)view.Object.ObjectValue(ResourceDecoder.ReadResourceString(14278)));
			if(k==null){
				k = new RenderNode(250,200);
				k.SetIsVisible(true);
				
				view.Object.ObjectValue(ResourceDecoder.ReadResourceString(14278), k);
			}
			
			var canvas = new SceneNode(CGRect.Make(0,0,250,200));			
			view.AddSubview(canvas);
			
			canvas.ApplyUniformScale(0.13f);
			canvas.SetLogicalPosition(new CCPoint(43,37));
			canvas.SetRotationDegrees(5f);
			canvas.SetOpacityValue(0.5f);
			
			view.AnchorPoint =  view.AnchorPoint ;
			canvas.layoutController.GetSprite().BlendFunc = new CCBlendFunc(1, 769);
		}

		public static void MPC_oscilloscope(ObjectView view){
			Oscilloscope(view);
		}
		
		public static void Oscilloscope(ObjectView view){
		
			// Throttle counter: at 0 it is reset to 3 and a frame is drawn; 3, 2 and 1 only count
			// down, so the trace is redrawn on every fourth call.
			var roundup = (int)view.Object.NumberValue(ResourceDecoder.ReadResourceString(14292));
			
			if(roundup >0){
				view.Object.NumberValue(ResourceDecoder.ReadResourceString(14292), roundup-1 );
				return ;				
			}else
				view.Object.NumberValue(ResourceDecoder.ReadResourceString(14292), 3 );
			
			var o = DeviceReport.GetInstance();
			var k = 1;
			
			var k2 = ((RenderNode)(view.Object.ObjectValue(ResourceDecoder.ReadResourceString(14278))));
			k2.BeginRender();
			
			CCPoint p1 = new CCPoint(0,100); 
			CCPoint p2;
			int f = 0;
			
			// Phase from the clock's millisecond part, 0 to 999 times 0.025, giving 0 to 24.
			if (view.SoundPlaying)
				f = (int)(DateTime.UtcNow.Millisecond * 0.025);
			
			var noise = PlatformHelper.NextRandom()%100/50.0;
			
			// Draws 100 joined segments from x=0 to x=247.5 across the 250-wide node, centred on
			// y=100.
			for (int i = 0; i < 100; i+=k) {
				float n1=0;
				if (view.SoundPlaying) {
					n1 = (float)(Math.Sin( i/2.0 + f));
					
					p2 = new CCPoint(i*2.5f, n1 * 30 + 100);
				}else{
					if(o.GetSamples() != null){
						// Picks 100 evenly spaced entries across the sample buffer, e.g. length
						// 1000 and 2 channels put i=50 at index 1000.
						n1 = (o.GetSamples()[i * o.GetSampleLength() * o.GetChannels() / 100]);
					}else{
						// Without samples, random noise from -0.05 to 0.049, scaled by a per-frame
						// factor from 0 to 1.98.
						n1 = (float)((PlatformHelper.NextRandom()%100/1000.0-0.05)* noise);
					}
					
					// Loud input is normalised, noise included: a value of 0.5 with amplitude 0.5
					// becomes 0.1 and is drawn at y=120.
					if (o.GetAmplitude() > 0.1) {
						n1 = n1/o.GetAmplitude();	
						n1 = n1 /10f;
					}
					
					p2 = new CCPoint(i*2.5f, n1 * 200 + 100); 
				}
				
				k2.DrawLine(p1.X, p1.Y, p2.X, p2.Y);
				p1 = p2;
			}
			
			view.GetSubviewList()[0].layoutController.SetContent(k2.RenderToTexture());
		}
		
		/// <summary>
		/// With the cached flag set, the background stored on the cached music object is loaded
		/// again. Otherwise the scene's active plot is cleared.
		/// </summary>
		public static void Housemusic(ObjectView v){			
			var obj = DeviceReport.GetCachedObject(ResourceDecoder.ReadResourceString(14302));
			
			if(obj.BoolValue(ResourceDecoder.ReadResourceString(14318))){
				var music = DeviceReport.GetCachedObject(ResourceDecoder.ReadResourceString(14336));
				Ps_stores_background(obj.StringValue(ResourceDecoder.ReadResourceString(14370)),music, (RoomLayer)(object)v.RoomView.GetSceneParent());				
				return ;
			}
			
			((RoomLayer)(object)v.RoomView.GetSceneParent()).ClearActivePlot();
			return ;			
		}
		
		/// <summary>
		/// Stores the name under the same key Housemusic reads back, then loads it on the stage.
		/// </summary>
		public static void Ps_stores_background(string bg, DHObject obj, RoomLayer stage){			
			obj.StringValue(ResourceDecoder.ReadResourceString(14370), bg);
			stage.LoadPlot(bg, true);
		}
		
		/// <summary>
		/// Does nothing when the cached music object is missing; otherwise the view's own value
		/// becomes the stored background.
		/// </summary>
		public static void Roomsound(ObjectView v){
			var mobject = (DeviceReport.GetCachedObject(ResourceDecoder.ReadResourceString(14336)));
			if(mobject == null){
				return ;
			}
			
			Ps_stores_background(v.Object.StringValue(ResourceDecoder.ReadResourceString(14380)), mobject, (RoomLayer)(object)v.RoomView.GetSceneParent());
		}
		
		
		public static void Sinkinit(ObjectView view){
			ParticleEmitter sink=  null;
			var container =  view;			

			if(DeviceReport.ReturnOne() == 0){
				return ;
			}
	
			// When several emitters exist, the last one found is used.
			foreach (var i in container.GetSubviewList()) {
				
				if(i is ParticleEmitter ){
					sink = ((ParticleEmitter) i);
				}
			}
			
			if(sink == null){
				sink = new ParticleEmitter(CGRect.Make(26,23,50,view.Object.Height));
				container.AddSubview(sink);
				
				if(DeviceReport.ReturnOne() == 0){				
					sink.StartAtParticle(new CCPoint(10,10), typeof(DroppingParticle),3,0.3f, ResourceDecoder.ReadResourceString(14402));
				}else {
					sink.StartAtParticle(new CCPoint(10,10), typeof(DroppingParticle),10,1f, ResourceDecoder.ReadResourceString(14402));
				}
			}
			
			// Running state comes from the flag Sink writes, so a rebuilt view resumes as it was.
			if (container.Object.BoolValue(ResourceDecoder.ReadResourceString(12150))) {
				sink.Start();
			}else{
				sink.Stop();
			}
			
			return ;
		}
		
		 /// <summary>
		 /// Toggles the emitter and records the new state in the shared flag. Starting it also
		 /// loads a sound. Without an emitter it does nothing.
		 /// </summary>
		 public static void Sink( ObjectView view){			
			ParticleEmitter sink = null;
			foreach (var i in view.GetSubviewList()) {
				
				if(i is ParticleEmitter ){						
					sink = ((ParticleEmitter) i);										
				}				
			}
			
			if (sink != null ) {
				if (sink.Stopped()) {		
					view.Object.BoolValue(ResourceDecoder.ReadResourceString(12150), true);						
					sink.Start();
					view.RoomView.LoadSound(ResourceDecoder.ReadResourceString(14424), false);
				}else{
					sink.Stop();
					view.Object.BoolValue(ResourceDecoder.ReadResourceString(12150), false);	
				}
			} 
		}
		
		/// <summary>
		/// Moves the named view into a new canvas, offset by half its width to the left and half
		/// its height upward. A reference to it is kept on the object, a value is reset to 0, and
		/// the canvas is tilted by -20 degrees, which turns the child with it.
		/// </summary>
		public static void Globe_init(ObjectView objectView)
		{
			DHObject obj = objectView.Object;
			var canvas = new SceneNode(objectView.GetContentRect());
			objectView.AddSubview(canvas);
			
			var way = objectView.RoomView.FindViewByName(ResourceDecoder.ReadResourceString(14448));
			way.SetLogicalPosition(new CCPoint(-way.Object.Width / 2f, way.Object.Height / 2f));
			canvas.AddSubview(way);

			obj.TempObject(ResourceDecoder.ReadResourceString(14474), way);
			obj.ValueValue(ResourceDecoder.ReadResourceString(14492), 0);
			canvas.SetRotationDegrees(-20f);
		}
	}
}
