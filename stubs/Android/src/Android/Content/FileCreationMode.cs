// Stand-in for Mono.Android (not served): Android.Content.FileCreationMode, who may read an app's file.
namespace Android.Content
{
    public enum FileCreationMode
    {
        Private = 0,
    }
}
