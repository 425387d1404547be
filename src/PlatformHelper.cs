/*
 * Static helpers that wrap Android services for the rest of the app: a lazily created Serilog file
 * logger, asset access, key-value settings in one private shared-preferences file, alert dialogs,
 * screen and locale queries, and small random and hash utilities. Most members read the current
 * activity from App.Options.DeviceReport, so they need an activity to be set before they are
 * called. The only shared state is the random generator, the logger flag and the single tracked
 * dialog.
 */
using System;
using ExtensionMethods;
using Serilog;

namespace Utilities
{
    abstract class PlatformHelper
    {
        /// <summary>
        /// One generator shared by every caller of NextRandom.
        /// </summary>
        private static Random random = new Random();
        private static bool loggerInitialized = false;
        /// <summary>
        /// The most recently shown dialog, so a new one replaces it and DismissDialog can cancel
        /// it.
        /// </summary>
        private static Android.App.Dialog dialog;

        /// <summary>
        /// The logger is built on the first call made while an activity exists; until then messages
        /// are dropped and setup is retried on the next call.
        /// </summary>
        public static void LogMessage(string message)
        {
            if (!loggerInitialized)
            {
                if (App.Options.DeviceReport.CurrentActivity == null)
                    return;
                string logDirectory = App.Options.DeviceReport.CurrentActivity.CacheDir.AbsolutePath + Resources.ResourceDecoder.ReadResourceString(4786);
                // The file sink is capped at 7340032 bytes (7 MiB), with an infinite rolling
                // interval and a retained-file limit of 31.
                Serilog.Log.Logger = new Serilog.LoggerConfiguration().WriteTo.File(logDirectory + Resources.ResourceDecoder.ReadResourceString(4792), Serilog.Events.LogEventLevel.Verbose, Resources.ResourceDecoder.ReadResourceString(4810), null, 7340032, null, false, false, null, Serilog.RollingInterval.Infinite, false, 31, null, null).CreateLogger();
                loggerInitialized = true;
            }
            Serilog.Log.Information(message);
        }

        /// <summary>
        /// Any failure to open the asset returns null instead of throwing; the caller owns and must
        /// close a returned stream.
        /// </summary>
        public static System.IO.Stream OpenAsset(string path)
        {
            var assets = Android.App.Application.Context.Assets;
            try
            {

                return assets.Open(path);
            }
            catch
            {
                return null;
            }
        }

        public static long GetAssetLength(string path)
        {
            // The descriptor is closed right after its length is read so the asset handle is
            // released.
            var descriptor = Android.App.Application.Context.Assets.OpenFd(path);
            long length = descriptor.Length;
            descriptor.Close();
            return length;
        }

        /// <summary>
        /// Existence is tested by opening the asset and closing it again at once.
        /// </summary>
        public static bool AssetExists(string path)
        {
            var stream = OpenAsset(path);
            if (stream is null)
                return false;

            stream.Close();
            return true;
        }

        /// <summary>
        /// Every setting accessor goes through this one private preferences file.
        /// </summary>
        private static Android.Content.ISharedPreferences GetPreferences()
        {
            return App.Options.DeviceReport.CurrentActivity.GetSharedPreferences(Resources.ResourceDecoder.ReadResourceString(4984), Android.Content.FileCreationMode.Private);
        }

        public static bool GetBoolSetting(string key)
        {
            // Missing keys read as false; GetIntSetting gives 0 and GetStringSetting gives an
            // empty string in the same way.
            return GetPreferences().GetBoolean(key, false);
        }

        public static void SetBoolSetting(string key, bool value)
        {
            var editor = GetPreferences().Edit();
            editor.PutBoolean(key, value);
            // Apply queues the write in the background and does not wait for it to reach disk.
            editor.Apply();
        }

        public static int GetIntSetting(string key)
        {
            return GetPreferences().GetInt(key, 0);
        }

        public static void SetIntSetting(string key, int value)
        {
            var editor = GetPreferences().Edit();
            editor.PutInt(key, value);
            editor.Apply();
        }

        public static string GetStringSetting(string key)
        {
            return GetPreferences().GetString(key, "");
        }

        public static void SetStringSetting(string key, string value)
        {
            var editor = GetPreferences().Edit();
            editor.PutString(key, value);
            editor.Apply();
        }

        public static Android.App.Dialog ShowDialog(string message, string title = "My BriroVia Plus", System.Action onConfirm = null)
        {
            var builder = new Android.App.AlertDialog.Builder(App.Options.DeviceReport.CurrentActivity);
            builder.SetTitle(title);
            builder.SetMessage(message);
            builder.SetPositiveButton(Resources.ResourceDecoder.ReadResourceString(5004), delegate
            {
                GameHost.MainActivity.ApplyImmersiveMode(App.Options.DeviceReport.CurrentActivity);
                var callback = onConfirm;
                if (callback is null)
                    return;

                callback();
            });
            // Any earlier dialog is cancelled first, so at most one dialog is tracked.
            dialog?.Cancel();
            dialog = builder.Create();

            // The window stays non-focusable while it is shown so the activity's system UI flags
            // are not reset; the activity's flags are then copied over and focus is allowed again.
            dialog.Window.SetFlags(Android.Views.WindowManagerFlags.NotFocusable, Android.Views.WindowManagerFlags.NotFocusable);
            dialog.Show();
            dialog.Window.DecorView.SystemUiVisibility = App.Options.DeviceReport.CurrentActivity.Window.DecorView.SystemUiVisibility;
            dialog.Window.ClearFlags(Android.Views.WindowManagerFlags.NotFocusable);

            return dialog;
        }

        public static void DismissDialog()
        {
            if (dialog is null)
                return;

            dialog.Cancel();
            GameHost.MainActivity.ApplyImmersiveMode(App.Options.DeviceReport.CurrentActivity);
        }

        public static bool IsLargeScreen()
        {
            // The masked size class is compared with 3, so large (3) and extra-large (4) layouts
            // return true.
            return ((int)(App.Options.DeviceReport.CurrentActivity.Resources.Configuration.ScreenLayout & Android.Content.Res.ScreenLayout.SizeMask) >= 3);
        }

        /// <summary>
        /// Lookup order is language plus separator plus country, then the language alone, then a
        /// fixed fallback key; one language code is remapped before either lookup.
        /// </summary>
        public static string GetLocalizedString(DictionaryTypes.PlistDictionary texts)
        {
            var locale = App.Options.DeviceReport.CurrentActivity.Resources.Configuration.Locale;
            string language = locale.Language;
            if (language.IsEqualToString(Resources.ResourceDecoder.ReadResourceString(5012)))
            {
                language = Resources.ResourceDecoder.ReadResourceString(5020);
            }
            if (texts.ContainsKey(language + Resources.ResourceDecoder.ReadResourceString(5028) + locale.Country))
            {
                return texts[language + Resources.ResourceDecoder.ReadResourceString(5028) + locale.Country].ToString();
            }
            if (texts.ContainsKey(language))
            {
                return texts[language].ToString();
            }
            return texts[Resources.ResourceDecoder.ReadResourceString(5034)].ToString();
        }

        public static int NextRandom()
        {
            // The upper bound is exclusive, so results range from 0 to 65534.
            return random.Next(0, 65535);
        }

        public static int GetKeyHash(string key)
        {
            // The first character is dropped before hashing, so keys differing only there hash
            // alike; an empty key throws here.
            key = key.Substring(1);
            return key.GetHashCode();
        }

        public static string GetFilesDirectory()
        {
            return App.Options.DeviceReport.CurrentActivity.FilesDir.AbsolutePath;
        }
    }
}
