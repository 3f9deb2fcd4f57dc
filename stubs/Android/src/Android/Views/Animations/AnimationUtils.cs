// Stand-in for Mono.Android (not served): Android.Views.Animations.AnimationUtils, view animations from resources.
using System;
using System.Globalization;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;

namespace Android.Views.Animations
{
    public static class AnimationUtils
    {
        /// <summary>
        /// The animation of an anim resource: a fade (alpha) with its duration and start offset.
        /// </summary>
        public static Animation LoadAnimation(Context context, int id)
        {
            var element = context.Resources.Table.File(id);
            if (element.Name.LocalName != "alpha")
            {
                throw new NotSupportedException($"The host runs fades only, not <{element.Name.LocalName}> ({context.Resources.GetResourceEntryName(id)})");
            }

            float Read(string name, float defValue) =>
                (string)element.Attribute(XName.Get(name, ResourceTable.AndroidNamespace)) is string value ? float.Parse(value, CultureInfo.InvariantCulture) : defValue;
            return new AlphaAnimation(Read("fromAlpha", 1f), Read("toAlpha", 1f))
            {
                Duration = (long)Read("duration", 0),
                StartOffset = (long)Read("startOffset", 0),
                FillAfter = (string)element.Attribute(XName.Get("fillAfter", ResourceTable.AndroidNamespace)) == "true",
            };
        }
    }
}
