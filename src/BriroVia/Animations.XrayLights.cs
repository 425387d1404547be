/*
 * Drives light effects and pet behaviour for objects in a room view. The printer light pulses only
 * while the light object has something on xray_irradiated_object, and the door light shows only
 * while trash_grinder holds something on xray_irradiated_open_door. FindFoodFor scans the room for
 * the closest matching food, and Bother_dog resets each selected object's state and feeding
 * timers.
 */
using System;
using System.Linq;

using CocosSharp;

using App.Options;
using TimeStamps;
using Resources;
using Scene;
using Utilities;

namespace BriroVia
{
  partial class Animations
  {
    public static void Xray_printer_light(ObjectView view)
    {
      if ((view.RoomView.FindViewByName("light").Object.GetObjectsOn("xray_irradiated_object") as Collections2.ObjectList).Count > 0)
      {
        // The flag sets the direction: true brightens by 0.02 per call until opacity reaches 1,
        // then false dims until 0, so a full cycle takes about 100 calls.
        if (view.Object.Bool("SKRCNcBCPWxOXudfdIEyF"))
        {
          view.SetOpacityValue(view.GetOpacityValue() + 0.02f);
          if (view.GetOpacityValue() >= 1)
          {
            view.Object.BoolValue("SKRCNcBCPWxOXudfdIEyF", false);
          }
        }
        else
        {
          view.SetOpacityValue(view.GetOpacityValue() - 0.02f);
          if (view.GetOpacityValue() <= 0)
            view.Object.BoolValue("SKRCNcBCPWxOXudfdIEyF", true);
        }
      }
    }
    public static void Xray_door_light(ObjectView light)
    {
      if (DeviceReport.GetCachedObject("trash_grinder").GetObjectOn("xray_irradiated_open_door") == null)
      {
        light.SetHidden(true);
        return;
      } else
      {
        light.SetHidden(false);
      }

      // Seconds and milliseconds form a 1600 ms period: the light brightens in the second half and
      // dims in the first, e.g. at 12.9 s, 12900 % 1600 = 100, so it dims.
      if ((DateTime.UtcNow.Millisecond + DateTime.UtcNow.Second * 1000) % 1600 > 800)
      {
        light.SetOpacityValue(light.GetOpacityValue() + 0.02f);
      }
      else
      {
        light.SetOpacityValue(light.GetOpacityValue() - 0.02f);
      }

      // Clamping is needed because the clock-driven steps never stop at 0 or 1 on their own.
      if (light.GetOpacityValue() > 1)
        light.SetOpacityValue(1);
      else if (light.GetOpacityValue() < 0)
        light.SetOpacityValue(0);
    }
    
    private static ObjectView FindFoodFor(string type, ObjectView pet) {
      ObjectView nearest = null;
      float dist2 = 100000000000000;

      foreach (SceneNode child in pet.RoomView.CollectDescendants()) {
        ObjectView f = (child as ObjectView);
        if (f == null) continue;
        DHObject o = f.Object;
        if (!o.Movable) continue;
        if (o.Hidden) continue;
        
        // An object qualifies by its type or when its food_type string contains the type.
        if (!o.IsType(type))
        {
          if (o.String("food_type") == null) continue;
          if (!o.String("food_type").Contains(type)) continue;
        }
        
        if (o.Bool("ufood")) continue;

        if (nearest == null) {
          nearest = f;
          float xx = nearest.GetLogicalPosition().X - pet.GetLogicalPosition().X;
          float zz = nearest.Object.Depth - pet.Object.Depth;
          // Squared distance over X position and Depth is enough for comparing, so no square root
          // is taken.
          dist2 = xx*xx + zz*zz;
        } else {
          float x = f.GetLogicalPosition().X - pet.GetLogicalPosition().X;
          float z = f.Object.Depth - pet.Object.Depth;
          if (x*x+z*z < dist2) {
            nearest = f;
            dist2 = x*x + z*z;
          }
        }
      }
      
      // Below hunger 60, food farther than sqrt(1000), about 31.6 units, is dropped; with no
      // candidate, nearest is already null.
      if (pet.Object.GetHunger() < 60) {
        PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(25744) + dist2.ToString());
        if (dist2 > 1000) nearest = null;
      }

      return nearest;
    }

    public static void Bother_dog(ObjectView obj)
    {
      foreach (DHObject p in obj.Object.Room.FindObjectsByType("selected"))
      {
        if (!p.Moving && !p.Position_state.Contains(ResourceDecoder.ReadResourceString(25774)))
        {
          if (p.Position_state.Contains(ResourceDecoder.ReadResourceString(13776)))
          {
            p.Position_state = "standing";
            p.StringValue("dog_state", ResourceDecoder.ReadResourceString(13776));
            p.StringValue("state", ResourceDecoder.ReadResourceString(13776));
          }
          else if (!p.Position_state.Contains(ResourceDecoder.ReadResourceString(25826)))
          {
            p.Position_state = "standing";
            p.ObjectValue("lastzknower", new TimeStamp(DateTime.UtcNow));
            p.StringValue("dog_state", "walking_to_person");
            p.StringValue("state", "");
          }
        }

        // This runs for every selected object, even those skipped above; the next feed lies 7 plus
        // NextRandom() % 5 seconds ahead, so 7 to 11 when that value is non-negative.
        p.ObjectValue("lastfeed", new TimeStamp(DateTime.UtcNow.AddSeconds(7 + (PlatformHelper.NextRandom() % 5))));
        p.ValueValue("Pets_care_timer", 100);
      }
    }
  }
}
