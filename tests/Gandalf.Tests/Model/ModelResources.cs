using System.IO;

namespace Gandalf.Tests.Model
{
    /// <summary>
    /// The data files the app embeds in its Resources assembly.
    /// </summary>
    internal static class ModelResources
    {
        public static string Read(string name)
        {
            using (var stream = typeof(Resources.Strings).Assembly.GetManifestResourceStream("Resources." + name))
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
