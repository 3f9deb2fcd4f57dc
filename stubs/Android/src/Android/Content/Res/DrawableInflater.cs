// Stand-in for Mono.Android (not served): makes the drawables of the app's drawable resources.
using System.Linq;
using System.Xml.Linq;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace Android.Content.Res
{
    /// <summary>
    /// A drawable file's root element says its kind: color, shape, animation-list, layer-list
    /// (with its layers' ids), selector; a colour resource is a colour drawable. Images are kept
    /// as blank placeholders: any other root is a transparent colour.
    /// </summary>
    internal static class DrawableInflater
    {
        public static Drawable Inflate(Resources resources, int id)
        {
            var table = resources.Table;
            return table.NameOf(id).Type == "color"
                ? new ColorDrawable(new Color(resources.GetColor(id, null)))
                : Inflate(resources, table.File(id));
        }

        private static Drawable Inflate(Resources resources, XElement element)
        {
            var color = Attribute(element, "color");
            switch (element.Name.LocalName)
            {
                case "shape":
                    var shape = new GradientDrawable();
                    var solid = element.Element("solid");
                    if (solid != null)
                    {
                        shape.SetColor(resources.ParseColor(Attribute(solid, "color")));
                    }

                    return shape;
                case "animation-list":
                    return new AnimationDrawable();
                case "layer-list":
                    var items = element.Elements("item").ToList();
                    var layers = new LayerDrawable(items.Select(item => Item(resources, item)).ToArray());
                    for (var i = 0; i < items.Count; i++)
                    {
                        layers.SetId(i, resources.Table.Resolve(Attribute(items[i], "id")));
                    }

                    return layers;
                case "selector":
                    var states = new StateListDrawable();
                    foreach (var item in element.Elements("item"))
                    {
                        states.AddState(new int[0], Item(resources, item));
                    }

                    return states;
                default:
                    return new ColorDrawable(new Color(color != null ? resources.ParseColor(color) : 0));
            }
        }

        /// <summary>
        /// An item's drawable: the one it names, else the one it holds.
        /// </summary>
        private static Drawable Item(Resources resources, XElement item)
        {
            var id = resources.Table.Resolve(Attribute(item, "drawable"));
            return id != 0 ? Inflate(resources, id) : item.Elements().Select(e => Inflate(resources, e)).FirstOrDefault();
        }

        private static string Attribute(XElement element, string name) =>
            (string)element.Attribute(XName.Get(name, ResourceTable.AndroidNamespace));
    }
}
