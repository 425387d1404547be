// Stand-in for Xamarin.Android's Android.Net.Uri: a parsed "scheme://authority/path" string.
namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string text;

        Uri(string text)
        {
            this.text = text;
            int colon = text.IndexOf("://", System.StringComparison.Ordinal);
            if (colon < 0)
            {
                Path = text;
                return;
            }
            Scheme = text.Substring(0, colon);
            string rest = text.Substring(colon + 3);
            int slash = rest.IndexOf('/');
            Authority = slash < 0 ? rest : rest.Substring(0, slash);
            Path = slash < 0 ? "" : rest.Substring(slash);
        }

        internal string Scheme { get; }

        internal string Authority { get; }

        /// <summary>The path after the authority, starting with '/' (empty if none).</summary>
        internal string Path { get; }

        public static Uri Parse(string s)
        {
            return new Uri(s);
        }

        public override string ToString()
        {
            return text;
        }
    }
}
