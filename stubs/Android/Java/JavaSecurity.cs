// Stand-in for Xamarin.Android's Java.Security: a file imports it and takes nothing from it, so it holds one type.
namespace Java.Security
{
    public abstract class MessageDigest : Java.Lang.Object
    {
    }
}
