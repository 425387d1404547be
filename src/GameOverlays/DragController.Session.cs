/*
 * Builds tappable hint bubbles and drives session loading, status updates and saved settings for
 * the drag controller. BuildHintBubble returns a PlaybackFlags panel holding a touch button, plus
 * a spinning sprite when pinned; a tap on the button passes that panel through OnTapped to
 * HandleTileChanged. LoadSession clears the room views and room source, may reset saved flags
 * through ShowErrorAndRetry, starts the spinner, and then runs PendingState.RunRestore on a new
 * thread unless DeviceReport says a load is already in progress. UpdateStatus waits until
 * DeviceReport is ready, then tears down the transition and rebuilds the tiles. Touch handling
 * either refreshes tiles or forwards the touch as an object interaction.
 */
using System;
using System.Threading;
using CocosSharp;
using Utilities;
using PlaybackStates;
using Assets;
using App.Options;
using Resources;
using App.Input;
using TouchInput;
using Input2;
using Display;

namespace GameOverlays
{
    internal partial class DragController
    {
        /// <summary>
        /// The button texture comes from one of six resource strings: pin picks one set of three,
        /// and within a set tape wins over cup, so cup only matters when tape is false.
        /// </summary>
        private PlaybackFlags BuildHintBubble(bool pin, bool tape, bool cup = false)
        {
            var panelView = new PlaybackFlags();

            // Only pinned bubbles get the extra sprite, which turns 90 degrees every 6 seconds
            // without end through CCRepeatForever.
            if (pin == true)
            {
                var etiqueta = new PageFlipper();
                var imageView = TextureSprite.FromTextureName(ResourceDecoder.ReadResourceString(9824));
                etiqueta.CurrentPage = imageView;
                panelView.AddSubview(etiqueta);
                etiqueta.SetDisplayRect(BriroVia.CGRect.Make((float)0, (float)0, imageView.GetContentSize().Width, imageView.GetContentSize().Height));
                etiqueta.SetLogicalPosition(new CocosSharp.CCPoint((float)0f, (float)0f));
                etiqueta.RunAction(new CocosSharp.CCRepeatForever(new CocosSharp.CCRotateBy(6, 90)));
            }

            // The three flags are kept on the panel itself, so code that receives the panel later
            // can tell which variant it is.
            panelView.IsEnabled = pin;
            panelView.IsVisible = tape;
            panelView.IsLocked = cup;

            var botonCerrarView = new TouchSprite();

            var imageView2 = pin ? TextureSprite.FromTextureName(tape ? ResourceDecoder.ReadResourceString(9900) : cup ? ResourceDecoder.ReadResourceString(9870) : ResourceDecoder.ReadResourceString(9852)) : TextureSprite.FromTextureName(tape ? ResourceDecoder.ReadResourceString(9990) : cup ? ResourceDecoder.ReadResourceString(9950) : ResourceDecoder.ReadResourceString(9930));

            botonCerrarView.SetPage(imageView2, AlignModes.AlignMode.Normal);
            panelView.AddSubview(botonCerrarView);
            // The handler receives the button, not the panel; OnTapped climbs to the parent to
            // reach the panel.
            botonCerrarView.AddSenderHandler(new Action<TouchSprite>(OnTapped), TouchEvents.AnimationOptions.TouchUpInside);
            botonCerrarView.SetDisplayRect(BriroVia.CGRect.Make((float)0, (float)0, imageView2.GetContentSize().Width, imageView2.GetContentSize().Height));
            // The touch area matches the display rectangle, which is sized to the chosen texture.
            botonCerrarView.SetContentRect(botonCerrarView.GetDisplayRect());
            botonCerrarView.SetLogicalPosition(new CocosSharp.CCPoint((float)0f, (float)3f));

            return panelView;
        }

        public void OnTapped(TouchSprite sender)
        {
            // The cast expects the button's parent to be the PlaybackFlags panel built by
            // BuildHintBubble; any other parent type throws InvalidCastException.
            HandleTileChanged((PlaybackFlags)(object)sender.GetParentNode());
        }

        public void ReloadContent()
        {
            // Passing true marks the load as restored, so the saved-setting check in LoadSession
            // is skipped.
            LoadSession(true);
        }


        public void LoadSession(bool seek)
        {
            // PendingState carries the flags and the owner into the background thread, so the
            // restore works from that object rather than from fields of this controller.
            var state = new PendingState();
            state.IsRestored = seek;
            state.Owner = this;
            Levels.ClearRoomViews();
            Controller.SetRoomSource(null);
            state.IsLoadComplete = false;
            state.RoomKey = ResourceDecoder.ReadResourceString(10030);
            PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(10056));

            // On a fresh load with this setting set, the saved values are reset and the state is
            // marked both complete and restored before the thread starts.
            if (!state.IsRestored && PlatformHelper.GetBoolSetting(ResourceDecoder.ReadResourceString(9252)))
            {
                ShowErrorAndRetry();
                if (PlatformHelper.GetBoolSetting(ResourceDecoder.ReadResourceString(10068)))
                {
                    DeviceReport.Noop();
                }

                state.IsLoadComplete = true;
                state.IsRestored = true;
            }

            Session.StartSpinner();

            // When a load is already running, this logs and returns without starting a second
            // thread, but the spinner above has already been started.
            if (DeviceReport.GetInstance().GetIsLoading())
            {
                PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(10086));
                return;
            }

            // The restore runs on its own thread, so LoadSession returns right away.
            new System.Threading.Thread(new System.Threading.ThreadStart(state.RunRestore)).Start();
        }


        public void UpdateStatus()
        {
            if (!DeviceReport.GetInstance().GetIsReady())
            {
                return;
            }

            PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(10184));
            DeviceReport.GetCurrentConfig().Session.HideWithTransition();
            Levels.ClearActivePlot();
            AttachDirector(DeviceReport.GetInstance());
            Controller.ClearCollections();
            RefreshTiles();
            FinishTransition();

            // The teardown above runs on every ready call; the menu is hidden and IsEnabled
            // cleared only when enabled and not closing.
            if (IsEnabled == false || IsClosing2 == true)
            {
                return;
            }

            Session.HideMenu();
            IsEnabled = false;
        }

        /// <summary>
        /// Clears the two bool settings that LoadSession checks and sets an int setting to zero.
        /// </summary>
        public void ShowErrorAndRetry()
        {
            PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(10212));
            PlatformHelper.SetBoolSetting(ResourceDecoder.ReadResourceString(9252), false);
            PlatformHelper.SetBoolSetting(ResourceDecoder.ReadResourceString(10068), false);
            PlatformHelper.SetIntSetting(ResourceDecoder.ReadResourceString(10256), 0);
        }

        public void ClearSession()
        {
            Session.HideProgress();
        }

        public static void ShowFullscreenAlert()
        {
            Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder(DeviceReport.CurrentActivity);

            builder.SetTitle(ResourceDecoder.ReadResourceString(10280));

            builder.SetMessage(ResourceDecoder.ReadResourceString(10346));

            var alert = builder.Create();
            // The window is made non-focusable before Show, then given the activity's
            // SystemUiVisibility, and the flag is cleared afterwards so the dialog can take input.
            alert.Window.SetFlags(Android.Views.WindowManagerFlags.NotFocusable, Android.Views.WindowManagerFlags.NotFocusable);
            alert.Show();
            alert.Window.DecorView.SystemUiVisibility = DeviceReport.CurrentActivity.Window.DecorView.SystemUiVisibility;
            alert.Window.ClearFlags(Android.Views.WindowManagerFlags.NotFocusable);

        }

        /// <summary>
        /// Saves the active profile's origin and the current slot as int settings; does nothing
        /// when there is no profile.
        /// </summary>
        public void LogProfileDetails()
        {
            if (ActiveProfile == null)
            {
                return;
            }

            PlatformHelper.LogMessage(ResourceDecoder.ReadResourceString(10656) + ActiveProfile.GetBackgroundName());
            PlatformHelper.SetIntSetting(ResourceDecoder.ReadResourceString(6644), ActiveProfile.GetOriginX());
            PlatformHelper.SetIntSetting(ResourceDecoder.ReadResourceString(6664), ActiveProfile.GetOriginY());
            PlatformHelper.SetIntSetting(ResourceDecoder.ReadResourceString(6680), Levels.CurrentSlot());
        }

        public void OnItemSelected(TouchEvent touchEvent)
        {
            TouchTracker eventType = (object)touchEvent.GetTracker() as TouchTracker;

            // While closing, a touch whose target is not under a hint panel refreshes the tiles.
            if (IsClosing && !((object)eventType.Target.GetSceneParent() is PlaybackFlags))
            {
                RefreshTiles();
            }

            // This check is separate from the one above, so a touch can both refresh tiles and be
            // handled as an object interaction.
            if ((object)eventType.Target is BriroVia.ObjectView)
            {
                HandleObjectInteraction(touchEvent);
            }
        }
    }
}
