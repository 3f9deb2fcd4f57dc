// Stand-in for the Android build's generated _Microsoft.Android.Resource.Designer (not served): base of the Resource classes.
namespace _Microsoft.Android.Resource.Designer
{
    /// <summary>
    /// The ids of the app's resources; the parts built here declare none of their own.
    /// </summary>
    public class Resource
    {
    }
}
