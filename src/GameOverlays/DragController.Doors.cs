/*
 * Handles two jobs for drag-and-drop of room objects, mostly doors. PendingState.RunRestore counts
 * start-up attempts, tries to restore the house from a diff, and reloads rooms from a serialized
 * asset. The remaining nested classes each hold the view or data they work on in public fields,
 * and each exposes one or two small methods: door transforms, drag scaling, rotation, scale reset
 * and opacity. Their fields must be set before those methods run.
 */
using CocosSharp;
using System;
using App.Input;
using App.Options;
using DictionaryTypes;
using BriroVia;
using Resources;
using Scene;
using Scheduling;
using SerializerHost;
using Utilities;

namespace GameOverlays
{
	internal partial class DragController
	{
        private sealed partial class PendingState
        {
            /// <summary>
            /// Restoring runs only while IsRestored is false; the room-loading block runs only if
            /// IsRestored is true at that point, whether it was already true or was just set by the
            /// failure branch.
            /// </summary>
            internal void RunRestore()
            {
                int attempts = 0;
                bool success = false;
                PlistDictionary rooms = null;

                if (!IsRestored)
                {
                    // Count start-up attempts
                    attempts = PlatformHelper.GetIntSetting(ResourceDecoder.ReadResourceString(10256));
                    attempts++;
                    PlatformHelper.SetIntSetting(ResourceDecoder.ReadResourceString(10256), attempts);
                    // The flag is set only when the count is exactly 3, so later attempts (4, 5,
                    // …) do not set it again.
                    if (attempts == 3)
                    {
                        PlatformHelper.SetBoolSetting(ResourceDecoder.ReadResourceString(9252), true);
                    }

                    // Try to restore house save from Diff file
                    try
                    {
                        success = DeviceReport.RestoreHouseFromDiff();
                    }
                    catch (Exception ex)
                    {
                        // A thrown exception leaves success false, so it leads to the same branch
                        // as a plain failed restore.
                        PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(42318) + ex.ToString());
                    }

                    // On success neither flag is changed here, so the room block below is skipped
                    // unless IsRestored was already true on entry.
                    if (success)
                    {
                        new DelayedInvoker<int>(new Action(Owner.ShowErrorAndRetry), 5f);
                    }
                    else
                    {
                        // Both flags are set, so the block below takes the IsLoadComplete branch
                        // and loads rooms from the asset dictionary.
                        IsRestored = true;
                        IsLoadComplete = true;
                        Owner.ShowErrorAndRetry();
                    }
                }

                if (IsRestored)
                {
                    rooms = (PlistDictionary)BinarySerializer.Deserialize(PlatformHelper.OpenAsset(RoomKey));
                    PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(36758));

                    // The not-complete path strips objects from the dictionary and starts a
                    // session, while the complete path writes state keys and loads rooms.
                    if (!IsLoadComplete)
                    {
                        DeviceReport.GetInstance().RemoveRoomObjects(ResourceDecoder.ReadResourceString(5138), rooms);
                        Owner.LoadSession(false);
                    }
                    else
                    {
                        DeviceReport.GetInstance().WriteStateKeys();
                        DeviceReport.GetInstance().LoadRoomsFromDictionary(rooms);
                    }

                    // These two settings are reset to 0 only after rooms are handled.
                    PlatformHelper.SetIntSetting(ResourceDecoder.ReadResourceString(6664), 0);
                    PlatformHelper.SetIntSetting(ResourceDecoder.ReadResourceString(6644), 0);
                    DeviceReport.SetIsDebugMode(true);
                    DeviceReport.SetIsFullscreen(false);
                    DeviceReport.SetIsOnline(false);
                }

                // This runs on every call, whichever branches were taken.
                new DelayedInvoker<int>(new Action(DeviceReport.GetCurrentConfig().UpdateStatus), 0.2f);
            }
        }

        private sealed class DoorPlacer
        {
            public DragController Owner;
            public TouchTracker Converter;
            public ObjectView Door;
            public bool IsPlaced;
            public DHObject Record;

            internal void ApplyDoorTransform()
            {
                Door.DoCocosDoorTransform();
            }
            
            /// <summary>
            /// Enlarges the door so that it grows by about 20 units while dragged. The factor is
            /// capped at 1.2, forced to 1 by a keyed flag, and then combined with the record's own
            /// scale.
            /// </summary>
            internal void ScaleForDrag()
            {
                float num;
                // Make it 20px movement
                if (Owner.ShouldAnimate() || IsPlaced)
                {
                    // For example, Height 100 gives 120/100 = 1.2; Height 50 gives 1.4, which is
                    // clamped to 1.2.
                    num = (Door.Object.Height + 20f) / Door.Object.Height;
                }
                else
                {
                    // The 20 is divided by ScrollOffset. With Height 100 and ScrollOffset 2 this
                    // gives 110/100 = 1.1; a ScrollOffset of 0 yields infinity, which the clamp
                    // turns into 1.2.
                    num = (float)((Door.Object.Height + 20d / Owner.ScrollOffset) / Door.Object.Height);
                }

                if (num > 1.2)
                {
                    num = 1.2f;
                }

                if (Door.Object.BoolValue(ResourceDecoder.ReadResourceString(8256)))
                {
                    num = 1f;
                }

                float factor = (float)Record.NumberValue(ResourceDecoder.ReadResourceString(8224));
                if (factor != 0f)
                {
                    // For matching record types, a factor other than 1 replaces the drag scale
                    // (factor 0.5 gives 0.505) instead of multiplying it; a factor of 0 leaves num
                    // unchanged.
                    if (factor != 1d && Record.IsType(ResourceDecoder.ReadResourceString(5042)))
                    {
                        num = factor * 1.01f;
                    }
                    else
                    {
                        num *= factor;
                    }
                }

                Door.SetRotationDegrees(0f);
                Door.ApplyUniformScale(num);

                // Short doors are lifted above the touch point: Y becomes the touch Y minus 45 on
                // tablet or 80 otherwise, minus half the height, and X is kept.
                if (Door.Object.Height < 100f && !Door.Object.BoolValue(ResourceDecoder.ReadResourceString(8256)))
                {
                    CCPoint point = Door.GetLogicalPosition();
                    CCPoint pt = new CCPoint(point.X, Converter.ConvertLocation(Door.GetSceneParent()).Y - (DeviceReport.IsTablet() ? 45 : 80) - Door.Object.Height / 2f);
                    Door.SetLogicalPosition(pt);
                    // The new position is stored in scene-parent coordinates.
                    Door.Object.StoreMovingPosition(Door.RoomView.ConvertPointTo(Door.GetLogicalPosition(), Door.GetSceneParent()));
                }
            }
        }

        private sealed class DoorAnimator
        {
            public ObjectView Door;
            
            internal void TransformDoor()
            {
                Door.DoCocosDoorTransform();
            }
        }

        private sealed class DoorTransformer
        {
            public ObjectView Door;

            internal void TransformDoorPrimary()
            {
                Door.DoCocosDoorTransform();
            }
            
            internal void TransformDoorSecondary()
            {
                Door.DoCocosDoorTransform();
            }
        }

        private sealed class DragContext
        {
            public ObjectView ObjectView;
            
            internal void ClearBoolValue(bool c)
            {
                ObjectView.Object.BoolValue(ResourceDecoder.ReadResourceString(11268), false);
            }
        }

        private sealed class DragFrame
        {
            public float AngleRadians;
            public CCPoint Position;
            public DragContext Clearer;

            /// <summary>
            /// Rotation is converted from radians to degrees (π/2 gives 90) and applied before the
            /// position.
            /// </summary>
            internal void ApplyRotation()
            {
                // Rad to deg
                Clearer.ObjectView.SetRotationDegrees((float)(AngleRadians * 180d / Math.PI));
                Clearer.ObjectView.SetLogicalPosition(Position);
            }
        }

        private sealed class MoveContext
        {
            public ObjectView View;
            public DHObject Data;

            /// <summary>
            /// Clears all transforms, then reapplies the same keyed scale factor that ScaleForDrag
            /// uses; a factor of 0 leaves the reset scale.
            /// </summary>
            internal void RestoreScale()
            {
                View.ResetTransform();
                float num = (float)Data.NumberValue(ResourceDecoder.ReadResourceString(8224));
                if (num != 0f)
                {
                    View.ApplyUniformScale(num);
                }
            }
        }

        private sealed class FadeClosure
        {
            public SceneNode Target;
            
            /// <summary>
            /// Unlike FadeOut, this does not check Target for null.
            /// </summary>
            internal void FadeIn()
            {
                Target.SetOpacityValue(1f);
            }
        }

        private sealed class FadeOutTrigger
        {
            public SceneNode Target;

            internal void FadeOut()
            {
                if (Target != null)
                {
                    Target.SetOpacityValue(0f);
                }
            }
        }
	}
}
