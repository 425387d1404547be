// Stand-in for Xamarin.Android's Java.Util.Locale: the device's language and country.
namespace Java.Util
{
    public class Locale : Java.Lang.Object
    {
        internal Locale(string language, string country)
        {
            Language = language;
            Country = country;
        }

        public string Language { get; }

        public string Country { get; }
    }
}
