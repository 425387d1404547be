/*
 * Builds a home scene whose layer holds a vertically flipped root node scaled to the screen's
 * shorter side, and routes touches to nodes inside it. A touch that begins is hit-tested,
 * registered with SceneNode, and then dispatched. ObjectView targets go to the current
 * DeviceReport config, and other nodes receive the touch events themselves. Later move and end
 * events find the registered tracker by touch, and every ended or cancelled touch is released. A
 * per-frame update watches the gamepad Back button and invokes the application's resume action
 * once per press.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using CocosSharp;
using BriroVia;
using Microsoft.Xna.Framework.Input;
using Utilities;
using Resources;
using App.Options;
using App.Input;
using Scene;
using TouchInput;
using Input2;
using BoxingTypes;
using Game.Launch;


namespace Game.HomeScene
{
	class HomeLayer : CCLayer
	{
		/// <summary>
		/// Assigned only in CreateScene through SetRootNode; every touch-began hit test
		/// dereferences it, so it must be set before touches arrive.
		/// </summary>
		private SceneNode scrollingLayer;
		/// <summary>
		/// Latch so a Back button held over many frames fires the resume action only once; it
		/// clears when the button is released.
		/// </summary>
		private bool escapePressed;
		private CCEventListenerTouchAllAtOnce listener;

        public SceneNode GetRootNode()
        {
            return this.scrollingLayer;
        }

        private void SetRootNode(SceneNode value)
        {
            this.scrollingLayer = value;
        }

		public static CCScene CreateScene(CCWindow mainWindow)
		{
			CCScene scene = new CCScene(mainWindow);
			CCSize screenSize = mainWindow.WindowSizeInPixels;
			HomeLayer mg = new HomeLayer ();
			scene.AddChild(mg, 0);
            // The root node takes the layer's bounding-box size; the later scale fits the content
            // to the screen.
            mg.SetRootNode(new SceneNode(BriroVia.CGRect.Make(0, 0, mg.BoundingBox.Size.Width, mg.BoundingBox.Size.Height)));
			string str = "Initialized layer. Bounding box: ";
			CCRect boundingBox = mg.BoundingBox;
			PlatformHelper.LogMessage(str + boundingBox.Size.Width.ToString());
            mg.GetRootNode().ScaleY = -1;
            mg.AddChild(mg.GetRootNode(), 0);
            mg.GetRootNode().AnchorPoint = new CCPoint(0,0);
            float width = screenSize.Width;
            float height = screenSize.Height;
            // Swaps so height holds the shorter side. A 1080x1920 portrait screen gives height
            // 1080 and scale 1080/768 = 1.40625, while 1024x768 gives 1.0.
            if (width < height)
            {
                width = height;
                height = screenSize.Width;
            }
            mg.GetRootNode().ScaleX = (height/768);
            // The negative Y scale flips the root vertically, which is why touch points have their
            // Y negated before hit testing.
            mg.GetRootNode().ScaleY = -(height/768);
			return scene;
		}

		public HomeLayer ()
		{
			listener = new CCEventListenerTouchAllAtOnce();
            listener.OnTouchesBegan = OnTouchesBegan;
            listener.OnTouchesMoved = OnTouchesMoved;
            listener.OnTouchesEnded = OnTouchesEnded;
            // Cancelled touches share the ended path, so their trackers are still released.
            listener.OnTouchesCancelled = OnTouchesEnded;
            this.AddEventListener(listener);
            // Runs UpdateControllers every frame to poll the gamepad.
            this.Schedule(UpdateControllers);
		}

		public void OnTouchesBegan(List<CCTouch> touches, CCEvent theEvent)
		{
			PlatformHelper.LogMessage ("hospital TouchesBegan");
			// Only logged; each touch is still handled separately by the loop below.
			if (touches.Count > 1) {
				PlatformHelper.LogMessage ("hospital MULTIPLE IN ON TOUCHES BEGAN");
			}
			foreach(var tmp in touches){
                if (DeviceReport.GetCurrentConfig().Handler.areHelpBubblesDisplayed() && DeviceReport.GetCurrentConfig().Handler.GetHelpBalloon().IsTouchEnabled())
                {
                    PlatformHelper.LogMessage("Help balloon is visible, so touch is ignored.");
                } else if (SceneNode.FindTouchHandler (tmp, TouchPhase.TouchPhase.Began) == null) {
					CCPoint point = tmp.LocationOnScreen;
					point = scrollingLayer.WorldToParentspace (point);
                    // Offset is the first subview's logical X minus 512. With X = 700 the offset
                    // is 188, so a parent-space x of 300 becomes 112, and Y is negated.
                    float useYMinus = scrollingLayer.GetSubviewList()[0].GetLogicalPosition().X - 512;
					point = new CCPoint (point.X - useYMinus, -point.Y);
                    var node = scrollingLayer.GetSubviewList()[0].HitTest(point);
                    if (node != null)
                    {
                        var owner = node;
                        // For a TouchSprite at sibling index 23, its touch is briefly disabled so
                        // the whole root can be hit-tested for an ObjectView underneath. If none
                        // is found, the sprite itself is kept.
                        if (owner.GetSiblingIndex() == 23 && owner is TouchSprite)
                        {
                            SceneNode cellOwner = owner;
                            cellOwner.SetTouchEnabled(false);
                            owner = scrollingLayer.HitTest (point);
                            cellOwner.SetTouchEnabled(true);
                            if (!(owner is BriroVia.ObjectView))
                            {
                                owner = cellOwner;
                            }
                        }
                        node = owner;
                        PlatformHelper.LogMessage("Found node : " + node);
                        // Dispatch happens only when registration succeeds; the tracker is then
                        // looked up again and wrapped in a TouchEvent.
                        if (SceneNode.TryRegisterTouch(tmp, node))
                        {
                            if (node is BriroVia.ObjectView)
                            {
                                DeviceReport.GetCurrentConfig().OnItemSelected(new TouchEvent(new ValueBoxer[] { SceneNode.FindTouchHandler(tmp, TouchPhase.TouchPhase.Began) }));
                            }
                            else
                            {
                                node.TouchesBegan(new TouchEvent(new ValueBoxer[] { SceneNode.FindTouchHandler(tmp, TouchPhase.TouchPhase.Began) }));
                            }
                        }
                    }
				}
			}
		}

		private void OnTouchesMoved(List<CCTouch> touches, CCEvent theEvent)
		{
			foreach (var touch in touches) {
				// Touches that have no registered tracker are skipped.
				TouchTracker tmp = SceneNode.FindTouchHandler (touch, TouchPhase.TouchPhase.Moved);
				if (tmp != null) {
					if (tmp.Target is BriroVia.ObjectView)
					{
						DeviceReport.GetCurrentConfig().OnTouchMoved(new TouchEvent(new ValueBoxer[] {tmp}));
					}
					else
					{
						tmp.Target.TouchesMoved (new TouchEvent(new ValueBoxer[] {tmp}));
					}
				}
			}
		}

		private void OnTouchesEnded(List<CCTouch> touches, CCEvent theEvent)
		{
			foreach (var touch in touches) {
				TouchTracker tmp = SceneNode.FindTouchHandler (touch, TouchPhase.TouchPhase.Ended);
				if (tmp != null) {
					if (tmp.Target is BriroVia.ObjectView)
					{
						DeviceReport.GetCurrentConfig().HandleTouchEnded(new TouchEvent(new ValueBoxer[]{tmp}));
					}
					else
					{
						tmp.Target.TouchesEnded (new TouchEvent(new ValueBoxer[]{tmp}));
					}
				}
				// Released whether or not a tracker was found, so no touch stays registered after
				// it ends.
				SceneNode.ReleaseTouch (touch);
			}
		}

		private void UpdateControllers(float dt)
        {
            Microsoft.Xna.Framework.Input.ButtonState back = GamePad.GetState(PlayerIndex.One).Buttons.Back;
            if (back == ButtonState.Pressed)
            {
                // Acts only on the transition from released to pressed.
                if (!escapePressed)
                {
                    CCLog.Log(ResourceDecoder.ReadResourceString(7792));
                    escapePressed = true;
                    ((GameAppDelegate)this.Window.Application.ApplicationDelegate).GetResumeAction().Invoke();
                }
            }
            else
            {
                escapePressed = false;
            }
        }
    }
}
