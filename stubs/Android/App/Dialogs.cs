// Stand-in for Xamarin.Android's Dialog and AlertDialog(.Builder): a dialog shown over the app, recorded, its button pressable from the host.
using System;
using Android.Content;
using Android.Views;
using StandIns;

namespace Android.App
{
    public class Dialog : Java.Lang.Object
    {
        readonly Window window = new Window();

        internal Dialog()
        {
        }

        public virtual Window Window
        {
            get { return window; }
        }

        public virtual void Show()
        {
            AndroidSystem.ShowDialog(this);
        }

        public virtual void Cancel()
        {
            AndroidSystem.CloseDialog(this);
        }
    }

    public class AlertDialog : Dialog
    {
        internal string Title;
        internal string Message;
        internal string PositiveText;
        internal EventHandler<DialogClickEventArgs> PositiveHandler;

        internal AlertDialog()
        {
        }

        public override string ToString()
        {
            string text = "'" + Title + "': " + Message;
            return PositiveText == null ? text : text + " [" + PositiveText + "]";
        }

        public class Builder : Java.Lang.Object
        {
            readonly AlertDialog dialog = new AlertDialog();

            public Builder(Context c)
            {
            }

            public virtual Builder SetTitle(string t)
            {
                dialog.Title = t;
                return this;
            }

            public virtual Builder SetMessage(string m)
            {
                dialog.Message = m;
                return this;
            }

            public virtual Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> h)
            {
                dialog.PositiveText = text;
                dialog.PositiveHandler = h;
                return this;
            }

            public virtual AlertDialog Create()
            {
                return dialog;
            }
        }
    }

    /// <summary>Which button was clicked: here always the positive one.</summary>
    public class DialogClickEventArgs : EventArgs
    {
        internal DialogClickEventArgs()
        {
        }
    }
}
