/*
 * Finishes a touch-driven drag of a scene object and settles where it ends up. HandleDrag is the
 * single entry point, reached from a touch end, or from UpdateRoomObjects with a made-up Ended
 * touch for objects still moving. The object may be re-parented into the active room, dropped from
 * or snapped to its holder, damped, or passed to an adjacent room or page. Some steps then stop
 * early. BeginTransition and FinishTransition form a pair guarded by the shared IsClosing2 flag,
 * and FinishTransition does nothing unless BeginTransition ran first.
 */
namespace GameOverlays;

using BoxingTypes;
using Collections2;
using MovingVectors;
using TouchPhase;
using Scene;
using Resources;
using Easing;
using Vehicles;
using Utilities;
using App.Options;
using Engine;
using AnimationPlayback;
using BriroVia;
using CocosSharp;
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;
using System.Xml.XPath;
using Game.Levels;



using HomeLayout.Scenes;
using PageGallery;
using Input2;
using App.Input;


internal partial class DragController
{
  /// <summary>
  /// Each branch that settles the object returns at once. Order matters: the ghost swap, custom
  /// drag, holder and movability checks run before any re-parenting or room crossing.
  /// </summary>
  public void HandleDrag(TouchEvent touchEvent)
  {
    // A missing tracker or target leaves target null, so the type test below returns.
    TouchTracker tracker = touchEvent.GetTouch() as TouchTracker;
    SceneNode target = tracker?.Target;
    if (!(target is ObjectView))
    {
      return;
    }
        _ = ((ObjectView) target).ForFetcher;
    ((ObjectView) tracker.Target).MPClocalDrag = false;

    ObjectView dragged = (ObjectView) target;
    PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(11440) + dragged.Object.Name);
    ObjectActions.GetInstance();
    CCPoint position = new CCPoint(target.GetLogicalPosition().X, target.GetLogicalPosition().Y);
    bool isAnimated = false;

    if (target is ObjectView objectView)
    {
      if (((ObjectView) target).GhostOf != null)
      {
        return;
      }

      if (objectView.Object.OverFetcher)
      {
        // OverFetcher is cleared only for a local touch on a nearly opaque view (opacity above
        // 0.9), and a layout pass is requested.
        if (objectView.MPCisLocalTouch && objectView.GetOpacityValue() > 0.9)
        {
          objectView.Object.OverFetcher = false;
          Controller.MarkLayoutPending();
        }
      }

      MovingVector movingVector = objectView.Object.MovingVector();
      double sp = objectView.Object.MovingSpeed();
      // Turns speed into a per-step velocity. For example, vector X 1 with speed 120 gives
      // Vector_x = 1 * 120 / 60 = 2. A zero speed leaves the existing velocity as it is.
      if (sp != 0.0)
      {
        objectView.Object.Vector_x = (float) (movingVector.X * sp / 60.0);
        objectView.Object.Vector_y = (float) (movingVector.Y * sp / 60.0);
      }

      // Views coming from the gallery are scaled by the gallery's own scale and rebuilt. Their
      // descendants become non-interactive and are tagged with their object Uuid. isAnimated then
      // blocks custom drags and room crossing further down.
      if (((ObjectView) target).ForFetcher)
      {
                    objectView.ApplyUniformScale(objectView.GetScaleXValue() * PageGalleryView.Current.GetScaleXValue());
        isAnimated = true;
        Controller.RebuildViews(objectView);
        foreach (ObjectView child in objectView.CollectDescendants())
        {
          child.SetInteractive(false);
          child?.SetNodeTag(child.Object.Uuid);
        }

        if (objectView.Object.IsType(ResourceDecoder.ReadResourceString(10766)))
        {
          objectView.Object.GetObjectOn(ResourceDecoder.ReadResourceString(10790));
        }
        else
        {
          objectView.Object.Position_state = "";
          ValueBoxer objectsOn = objectView.Object.GetObjectsOn(ResourceDecoder.ReadResourceString(11084));
          if (objectsOn is ObjectList)
          {
            foreach (DHObject heldObject in (ObjectList) objectsOn)
            {
              string text = heldObject.StringValue(ResourceDecoder.ReadResourceString(11104));
              ObjectView heldView = objectView.FindObjectView(heldObject);
              // Calls a public static Holders method whose name is the held object's string value
              // with its first letter capitalised, for example "abc" becomes "Abc". The string
              // must be non-empty, and the method must take a single view argument.
              MethodInfo methodInfo = typeof(Holders).GetMethod(text.Substring(0, 1).ToUpper() + text.Substring(1));
              methodInfo.Invoke(null, new object[1]
              {
                heldView
              });
            }
          }
        }

        if (objectView.GetDisplayRect().size.Height > 200.0)
        {
          objectView.Object.BoolValue(ResourceDecoder.ReadResourceString(11134), true);
        }
      }

      // From here on, work applies to the ghost view when one exists, while target still refers to
      // the dragged view.
      if (((ObjectView) target).Ghost != null)
      {
        objectView =  ((ObjectView) target).Ghost;
      }

      DHObject dhObject = objectView.Object;
      // A non-empty custom drag name lets CustomDrags handle the drop. Returning true ends the
      // drag here. It is skipped for gallery-animated objects.
      if (dhObject.StringValue(ResourceDecoder.ReadResourceString(10754)) != null && !dhObject.StringValue(ResourceDecoder.ReadResourceString(10754)).Equals("") && !isAnimated &&  BriroVia.CustomDrags.DoDrag(objectView.Object.StringValue(ResourceDecoder.ReadResourceString(10754)), tracker))
      {
        return;
      }

      // Objects with this flag are never placed by the drag. They stop moving only when nothing
      // occupies their slot, and return either way.
      if (dhObject.BoolValue(ResourceDecoder.ReadResourceString(10940)))
      {
        if (dhObject.GetObjectOn(ResourceDecoder.ReadResourceString(10790)) == null)
        {
          dhObject.StopMoving();
          dhObject.GetObjectOn(ResourceDecoder.ReadResourceString(10790))?.StopMoving();
          return;
        }

        return;
      }

      // Handles objects whose holder carries the same flag. Both stop. Unless the second flag is
      // set, the object is dropped and re-centred. Otherwise it is snapped to the midpoint of the
      // holder's slot rect.
      if (dhObject.IsHeld && dhObject.held_by.BoolValue(ResourceDecoder.ReadResourceString(10940)))
      {
        ObjectView holderView = (ObjectView) objectView.GetSceneParent();
        holderView.Object.StopMoving();
        dhObject.StopMoving();
        if (!dhObject.BoolValue(ResourceDecoder.ReadResourceString(10736)))
        {
          holderView.Drop(objectView);
          objectView.SetLogicalPosition(objectView.Object.Center);
          if (objectView.GetDisplayRect().size.Height > 200.0)
          {
            dhObject.BoolValue(ResourceDecoder.ReadResourceString(11134), true);
          }

          objectView.RoomView.MarkLayoutDirty();
        }
        else
        {
          objectView.SetLogicalPosition(new CCPoint(CGRect.GetMidX(holderView.Object.GetRectFor(ResourceDecoder.ReadResourceString(10790)).GetRect()),
            CGRect.GetMidY(holderView.Object.GetRectFor(ResourceDecoder.ReadResourceString(10790)).GetRect())));
          objectView.Object.Center = objectView.GetLogicalPosition();
          // The holder's angle is stored in radians and converted to degrees. For example, 1.5708
          // becomes about 90.
          objectView.SetRotationDegrees((float)((double)holderView.Object.NumberValue(ResourceDecoder.ReadResourceString(11038)) * 180.0 / Math.PI));
          dhObject.BoolValue(ResourceDecoder.ReadResourceString(11134), false);
        }

        if (dhObject.OverFetcher)
        {
          PageGalleryView.Current.DetachObjectView(objectView);
        }

        return;
      }

      if (!dhObject.Movable)
      {
        return;
      }

      // Damps velocity for this kind of object and clamps each axis to ±25. For example, Vector_x
      // 60 becomes 30 and then 25, and Vector_y 36 becomes 20.
      if (dhObject.BoolValue(ResourceDecoder.ReadResourceString(8256)))
      {
        dhObject.StopMoving();
        dhObject.Vector_x /= 2f;
        dhObject.Vector_y /= 1.8f;
        if (dhObject.Vector_x > 25f)
        {
          dhObject.Vector_x = 25f;
        }

        if (dhObject.Vector_x < -25f)
        {
          dhObject.Vector_x = -25f;
        }

        if (dhObject.Vector_y < -25f)
        {
          dhObject.Vector_y = -25f;
        }

        if (dhObject.Vector_y > 25f)
        {
          dhObject.Vector_y = 25f;
        }

        return;
      }

      dhObject.Position_state = dhObject.Drop_position_state;
      // A released ghost replaces its original. The position is converted into its parent's space,
      // it is dropped from the original's holder and that holder is refreshed, and then the
      // original view is removed.
      if (objectView.GhostOf != null)
      {
        objectView.ClearGhostState();
        objectView.SetLogicalPosition(ActiveRoomView.ConvertPointTo(objectView.GetLogicalPosition(), objectView.GetSceneParent()));
        if (dhObject.IsHeld)
        {
          DHObject holderOfType = dhObject.GetHolderOfType(ResourceDecoder.ReadResourceString(5042));
          if (((ObjectView) objectView.GhostOf.GetSceneParent()) != null)
          {
            ((ObjectView) objectView.GhostOf.GetSceneParent()).Drop(objectView);
          }

          holderOfType.Updated();
          Controller.TrackObject(holderOfType);
        }

        objectView.GhostOf.RemoveFromSuperview();
        objectView.GhostOf = null;
      }

      // A held object without a B2Body is detached from its ObjectView parent. Its position is
      // converted first so it keeps the same place on screen.
      if (dhObject.IsHeld && objectView.B2Body == null && objectView.GetSceneParent() is ObjectView)
      {
        objectView.SetLogicalPosition(ActiveRoomView.ConvertPointTo(objectView.GetLogicalPosition(), objectView.GetSceneParent()));
        ((ObjectView) objectView.GetSceneParent()).Drop(objectView);
      }

      // An object outside the active room stays put and stops unless it came from the gallery. A
      // gallery object is removed from its old room view and handed to its room, or to the profile
      // when it has no room. It is then re-added to the active room with its images refreshed.
      if (objectView.GetSceneParent() != ActiveRoomView)
      {
        if (!objectView.ForFetcher)
        {
          dhObject.StopMoving();
          return;
        }

        PlayLayer roomLayer = Levels.GetViewForRoom(dhObject.Room);
        roomLayer?.FindViewForObject(dhObject).RemoveFromSuperview();
        if (dhObject.Room != null)
        {
          dhObject.Room.RestoreHeldObjects(dhObject, ActiveProfile);
        }
        else
        {
          ActiveProfile.AddObject(dhObject);
        }

        Controller.MarkLayoutPending();
        objectView.SetLogicalPosition(ActiveRoomView.ConvertPointTo(objectView.GetLogicalPosition(), objectView.GetSceneParent()));
        objectView.RemoveFromSuperview();
        ActiveRoomView.AddView(objectView);
        foreach (SceneNode child in objectView.CollectDescendants())
        {
          if (child is ObjectView)
          {
            ((ObjectView) child).UpdateImage();
          }
        }

        if (isAnimated && dhObject.animation_name != null)
        {
          objectView.initialiseAnimators();
        }
      }
      MoveContext moveContext = new MoveContext();
      moveContext.View = objectView;
      moveContext.Data = dhObject;
      // Eases the view back to its resting scale over 0.2 seconds, using the captured view and
      // object.
      SceneNode.RunAnimationCore(0.2, 0.0, EaseType.EaseOut, moveContext.RestoreScale, null);
      PlayLayer activeLayer = ActiveRoomView;
      foreach (SceneNode subview in objectView.GetSubviewList())
      {
        if (subview is ObjectView)
        {
          ((ObjectView) subview).InteractingWith = null;
        }
      }

      // Room or page crossing is tried only for a free, non-gallery object lying directly in its
      // room view and moving slowly. Vector_squared below 100 means a speed under 10.
      if (!dhObject.IsHeld && !dhObject.OverFetcher && objectView.GetSceneParent() == objectView.RoomView && dhObject.Vector_squared < 100.0 && !isAnimated)
      {
        Room2 newRoom = null;
        position = objectView.GetLogicalPosition();
        int xDir = 0;
        // Horizontal checks are exclusive, and the first match wins. For example, X 1000 and Width
        // 120 give 1030, which exceeds a scale factor of 1024 and moves the object to the tile to
        // the right.
        if ((double) (position.X + dhObject.Width / 4f) > dhObject.Room.GetScaleFactor())
        {
          newRoom = DeviceReport.GetInstance().GetAdjacentTile(dhObject.Room, 1 + Levels.SlotCount() / 2, 0);
          if (newRoom != null)
          {
            dhObject.Center = new CCPoint(dhObject.Width / 2f, dhObject.Center.Y);
          }
        }
        else if (Levels.CurrentSlot() < Levels.SlotCount() && (double) (position.X + dhObject.Width / 4f) > 1024.0 / (double) activeLayer.Level.GetDensity() + (double) (Levels.CurrentSlot() * 512))
        {
          dhObject.StopMoving();
                    if (objectView.MPCisLocalTouch)
                    {
                        ShowNextPage();
                    }
        }
        else if ((double) (position.X - dhObject.Width / 4f) < 0.0)
        {
          newRoom = DeviceReport.GetInstance().GetAdjacentTile(dhObject.Room, -1, 0);
          if (newRoom != null)
          {
            dhObject.Center = new CCPoint(newRoom.GetScaleFactor() - dhObject.Width / 2f, dhObject.Center.Y);
            // For example, a neighbour with scale factor 1536 gives xDir = 1536 / 512 - 2 = 1.
            xDir = (int) ((double) newRoom.GetScaleFactor() / 512.0) - 2;
          }
        }
        else if (Levels.CurrentSlot() > 0 && (double) (position.X - dhObject.Width / 4f) < (double) (Levels.CurrentSlot() * 512))
        {
          dhObject.StopMoving();
                    if (objectView.MPCisLocalTouch)
                    {
                        RebuildViews();
                    }
                }

        // The vertical checks run after the horizontal ones and can replace a neighbour already
        // found there.
        if ((double) (position.Y + dhObject.Height / 4f) > (double) activeLayer.Level.GetViewHeight())
        {
          newRoom = DeviceReport.GetInstance().GetAdjacentTile(dhObject.Room, Levels.CurrentSlot() / 2, -1);
          if (newRoom != null)
          {
            dhObject.Center = new CCPoint(dhObject.Center.X - (float)(Levels.CurrentSlot() * 512), 700f - dhObject.Height / 2f);
          }
        }

        if ((double) (position.Y - dhObject.Height / 8f) < 0.0)
        {
          newRoom = DeviceReport.GetInstance().GetAdjacentTile(dhObject.Room, 0, 1);
          if (newRoom != null)
          {
            dhObject.Center = new CCPoint(dhObject.Center.X, 700f - dhObject.Height / 2f);
          }
        }

        // The move is cancelled when the flag is set. Otherwise the object is handed to the new
        // room and its view removed, and only a local touch switches the page.
        if (newRoom != null)
        {
          if (!dhObject.BoolValue(ResourceDecoder.ReadResourceString(10802)))
          {
            dhObject.StopMoving();
            activeLayer.Level.RestoreHeldObjects(dhObject, newRoom);
            objectView.RemoveFromSuperview();
            if (objectView.MPCisLocalTouch)
            {
              SwitchToPage(newRoom, xDir, false);
            }

            return;
          }
        }
      }

      if (!dhObject.Surface)
      {
        dhObject.StopMoving();
      }

      // When an interaction claims the object, holders are tracked and refreshed, layout is
      // requested, and the image is updated. Otherwise the object is placed at the lowest z-order.
      if (objectView.DoInteractions(false))
      {
        Controller.TrackObject(dhObject.GetHolderOfType(ResourceDecoder.ReadResourceString(5042)));
        DHObject held_by = dhObject.held_by;
        if (held_by != null)
        {
          held_by.Updated();
        }

        position = objectView.GetLogicalPosition();
        Controller.MarkLayoutPending();
        if (dhObject.Surface)
        {
          dhObject.StopMoving();
        }

        objectView.UpdateImage();
        activeLayer.MarkLayoutDirty();
        if (dhObject.OverFetcher)
        {
          Controller.DetachObjectView(objectView);
        }

        return;
      }

      objectView.PutDownAtMinZ(0);
    }
  }

  /// <summary>
  /// A touch end settles the drag the same way as any other drag completion.
  /// </summary>
  public void HandleTouchEnded(TouchEvent touchEvent)
  {
    HandleDrag(touchEvent);
  }

  /// <summary>
  /// Settles every moving object under a local touch by sending HandleDrag an Ended touch. Held
  /// objects are skipped unless they are ghosts, and ghosts act for their original view.
  /// </summary>
  public void UpdateRoomObjects(PlayLayer layer)
  {
    if (layer == null)
    {
      return;
    }

    foreach (SceneNode item in layer.CollectDescendants())
    {
      if (!(item is ObjectView view))
      {
        continue;
      }

      if (view.Object.IsHeld && view.GhostOf == null)
      {
        continue;
      }

      ObjectView moved = view;
      if (moved.GhostOf != null)
      {
        moved = moved.GhostOf;
      }

      if (!moved.Object.Moving || !view.MPCisLocalTouch)
      {
        continue;
      }

      // Existing touch handlers are removed first, so the object is settled only by the made-up
      // touch.
      item.UnregisterTouches();
      TouchTracker tracker = new TouchTracker();
      tracker.Target = moved;
      tracker.SetPhase(TouchPhase.Ended);
      HandleDrag(new TouchEvent(tracker));
    }
  }

  /// <summary>
  /// The IsClosing2 guard makes repeated calls harmless. The active room view, room views, room
  /// source and active plot are cleared while the animation plays.
  /// </summary>
  public void BeginTransition()
  {
    if (IsClosing2)
    {
      return;
    }

    IsClosing2 = true;
    PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(11476));
    ShowErrorAndRetry();
    ActiveRoomView = null;
    Levels.ClearRoomViews();
    Controller.SetRoomSource(null);
    AnimationPlayer.Instance.Play();
    Levels.ClearActivePlot();
  }

  public void FinishTransition()
  {
    if (!IsClosing2)
    {
      return;
    }

    PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(11516));
    // ActiveProfile is captured and cleared before switching pages. The log afterwards reports
    // whatever the switch left in it, which may be null.
    Room2 room = ActiveProfile;
    ActiveProfile = null;
    SwitchToPage(room, PlatformHelper.GetIntSetting(ResourceDecoder.ReadResourceString(6680)), true);
    PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(11552) + ActiveProfile?.ToString());
    IsClosing2 = false;
    AnimationPlayer.Instance.Stop();
  }

  private bool CanMoveObjects()
  {
    return true;
  }

  /// <summary>
  /// A room counts as loaded when Levels holds a view for it.
  /// </summary>
  public bool IsRoomLoaded(Room2 room)
  {
    return Levels.GetViewForRoom(room) != null;
  }

  private void ClearState()
  {
  }
}
