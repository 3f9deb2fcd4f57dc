using System.Reflection;

namespace Gandalf.Droid.Extensions
{
    public static class DrawableHelper
    {
        /// <summary>
        /// Gets the resource id of a <see cref="Drawable"/> defined in a xml file
        /// </summary>
        /// <param name="drawableName">The name of the <see cref="Drawable"/></param>
        public static int GetDrawableId(string drawableName)
        {
            // Looks up the generated resource constant by exact field name through reflection.
            var field = typeof(Resource.Drawable).GetField(drawableName);

            // An unknown name yields 0, which Android never assigns as a valid resource id.
            if (field == null)
                return 0;

            return (int)field.GetValue(0);
        }
    }
}
