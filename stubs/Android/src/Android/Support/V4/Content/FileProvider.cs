// Stand-in for the Android support library (not served): Android.Support.V4.Content.FileProvider, content addresses for the app's files.
using Android.Content;

namespace Android.Support.V4.Content
{
    public class FileProvider : ContentProvider
    {
        /// <summary>
        /// The content address of the file under the provider's authority.
        /// </summary>
        public static Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file) =>
            Net.Uri.Parse("content://" + authority + "/" + System.Uri.EscapeDataString(file.AbsolutePath.TrimStart('/')).Replace("%2F", "/"));
    }
}
