// Stand-in for Xamarin.Android's ISharedPreferences and its editor: settings kept in an XML file in the app's shared_prefs folder.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Android.Content
{
    public interface ISharedPreferences
    {
        bool GetBoolean(string k, bool d);

        int GetInt(string k, int d);

        string GetString(string k, string d);

        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutBoolean(string k, bool v);

        ISharedPreferencesEditor PutInt(string k, int v);

        ISharedPreferencesEditor PutString(string k, string v);

        void Apply();
    }

    /// <summary>
    /// One preferences file, read once per process and written (whole, by a rename) on every Apply, in Android's format:
    /// &lt;map&gt;&lt;boolean name=".." value=".."/&gt;&lt;int name=".." value=".."/&gt;&lt;string name=".."&gt;..&lt;/string&gt;&lt;/map&gt;.
    /// </summary>
    internal sealed class SharedPreferences : ISharedPreferences
    {
        static readonly Dictionary<string, SharedPreferences> open = new Dictionary<string, SharedPreferences>();

        readonly string file;
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        SharedPreferences(string file)
        {
            this.file = file;
            if (!File.Exists(file))
                return;
            foreach (XElement e in XDocument.Load(file).Root.Elements())
            {
                string name = (string)e.Attribute("name");
                if (e.Name == "boolean")
                    values[name] = (bool)e.Attribute("value");
                else if (e.Name == "int")
                    values[name] = (int)e.Attribute("value");
                else if (e.Name == "string")
                    values[name] = e.Value;
            }
        }

        internal static SharedPreferences Open(string file)
        {
            lock (open)
            {
                SharedPreferences prefs;
                if (!open.TryGetValue(file, out prefs))
                    open[file] = prefs = new SharedPreferences(file);
                return prefs;
            }
        }

        T Get<T>(string k, T d)
        {
            lock (values)
            {
                object v;
                return values.TryGetValue(k, out v) && v is T ? (T)v : d;
            }
        }

        public bool GetBoolean(string k, bool d)
        {
            return Get(k, d);
        }

        public int GetInt(string k, int d)
        {
            return Get(k, d);
        }

        public string GetString(string k, string d)
        {
            return Get(k, d);
        }

        public ISharedPreferencesEditor Edit()
        {
            return new Editor(this);
        }

        void Commit(Dictionary<string, object> changes)
        {
            lock (values)
            {
                foreach (var change in changes)
                {
                    if (change.Value == null)
                        values.Remove(change.Key);
                    else
                        values[change.Key] = change.Value;
                }
                var map = new XElement("map", values.Select(v =>
                    v.Value is bool ? new XElement("boolean", new XAttribute("name", v.Key), new XAttribute("value", v.Value))
                    : v.Value is int ? new XElement("int", new XAttribute("name", v.Key), new XAttribute("value", v.Value))
                    : new XElement("string", new XAttribute("name", v.Key), (string)v.Value)));
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                // written whole or not at all, as Android does: an app stopped during a write keeps the settings it had
                new XDocument(map).Save(file + ".new");
                File.Move(file + ".new", file, true);
            }
        }

        sealed class Editor : ISharedPreferencesEditor
        {
            readonly SharedPreferences owner;
            readonly Dictionary<string, object> changes = new Dictionary<string, object>();

            internal Editor(SharedPreferences owner)
            {
                this.owner = owner;
            }

            public ISharedPreferencesEditor PutBoolean(string k, bool v)
            {
                changes[k] = v;
                return this;
            }

            public ISharedPreferencesEditor PutInt(string k, int v)
            {
                changes[k] = v;
                return this;
            }

            public ISharedPreferencesEditor PutString(string k, string v)
            {
                changes[k] = v;
                return this;
            }

            public void Apply()
            {
                owner.Commit(changes);
            }
        }
    }
}
