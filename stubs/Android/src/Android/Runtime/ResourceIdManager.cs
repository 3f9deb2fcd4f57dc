// Stand-in for Mono.Android (not served): Android.Runtime.ResourceIdManager, fixes up the ids of the generated Resource classes.
namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        /// <summary>
        /// The ids of library resources are given when an app is packaged; the host packages no
        /// library resources, so there is nothing to fix up.
        /// </summary>
        public static void UpdateIdValues()
        {
        }
    }
}
