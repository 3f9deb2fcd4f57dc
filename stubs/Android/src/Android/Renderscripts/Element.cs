// Stand-in for Mono.Android (not served): Android.Renderscripts.Element, the kind of the cells of an allocation.
namespace Android.Renderscripts
{
    public class Element : Java.Lang.Object
    {
        private Element()
        {
        }

        /// <summary>
        /// Four unsigned bytes: a pixel in RGBA.
        /// </summary>
        public static Element U8_4(RenderScript rs) => new Element();
    }
}
