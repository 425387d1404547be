// Stand-in for Xamarin.Android's Android.Runtime: the generated-enum marker and the resource id updater.
using System;

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.Property)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    public static class ResourceIdManager
    {
        /// <summary>Updates the resource ids of library projects; the host's app has no library resources.</summary>
        public static void UpdateIdValues()
        {
        }
    }
}
