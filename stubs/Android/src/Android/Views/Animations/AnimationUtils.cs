// Stand-in for Mono.Android (not served): Android.Views.Animations.AnimationUtils, view animations from resources.
using Android.Content;

namespace Android.Views.Animations
{
    public static class AnimationUtils
    {
        /// <summary>
        /// The host holds no animation resources: the id is not found, as on Android for an
        /// unknown id.
        /// </summary>
        public static Animation LoadAnimation(Context context, int id) => throw new Content.Res.Resources.NotFoundException(id);
    }
}
