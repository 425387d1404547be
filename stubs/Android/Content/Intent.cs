// Stand-in for Xamarin.Android's Android.Content.Intent and its kin: an action or component, string extras, data, flags; resolved by StandIns.AndroidSystem.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Android.Content
{
    public class Intent : Java.Lang.Object
    {
        readonly Dictionary<string, string> extras = new Dictionary<string, string>();
        Android.Net.Uri data;

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        internal string Action { get; }

        /// <summary>The package whose launcher this intent names (an intent from GetLaunchIntentForPackage).</summary>
        internal string LauncherOf;

        public virtual ActivityFlags Flags { get; set; }

        public virtual string DataString
        {
            get { return data?.ToString(); }
        }

        public virtual Intent AddFlags(ActivityFlags f)
        {
            Flags |= f;
            return this;
        }

        public virtual Intent PutExtra(string name, string value)
        {
            extras[name] = value;
            return this;
        }

        public virtual string GetStringExtra(string name)
        {
            string value;
            return extras.TryGetValue(name, out value) ? value : null;
        }

        public virtual void RemoveExtra(string name)
        {
            extras.Remove(name);
        }

        public virtual Intent SetData(Android.Net.Uri data)
        {
            this.data = data;
            return this;
        }

        /// <summary>The activity that would handle this intent, or null if none does.</summary>
        public virtual ComponentName ResolveActivity(Android.Content.PM.PackageManager pm)
        {
            var target = StandIns.AndroidSystem.Resolve(this);
            return target == null ? null : new ComponentName();
        }

        public override string ToString()
        {
            string what = LauncherOf != null ? "launch " + LauncherOf : Action;
            if (extras.Count > 0)
                what += " {" + string.Join(", ", extras.Select(e => e.Key + "=" + e.Value)) + "}";
            if (data != null)
                what += " data " + data;
            return what;
        }
    }

    public sealed class ComponentName : Java.Lang.Object
    {
        internal ComponentName()
        {
        }
    }

    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 1,
        GrantWriteUriPermission = 2,
        LaunchedFromHistory = 1048576,
        SingleTop = 536870912
    }

    public class ActivityNotFoundException : Java.Lang.Throwable
    {
        public ActivityNotFoundException(string message) : base(message)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }

        public string[] Categories { get; set; }
    }
}
