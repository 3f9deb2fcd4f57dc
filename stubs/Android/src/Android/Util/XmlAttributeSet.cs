// Stand-in for Mono.Android (not served): the attributes of an element of a layout resource.
using System.Linq;
using System.Xml.Linq;
using Android.Content.Res;

namespace Android.Util
{
    /// <summary>
    /// The element's attributes, namespace declarations left out, each named by its local name
    /// ("id", "layout_width", "MvxBind"). A look-up with no namespace finds the app's own
    /// attributes (local:, app:), with the android namespace the platform's.
    /// </summary>
    internal sealed class XmlAttributeSet : IAttributeSet
    {
        private readonly XAttribute[] _attributes;

        public XmlAttributeSet(XElement element)
        {
            _attributes = element.Attributes().Where(a => !a.IsNamespaceDeclaration).ToArray();
        }

        public int AttributeCount => _attributes.Length;

        /// <summary>
        /// The id of style="@style/name"; 0 without one.
        /// </summary>
        public int StyleAttribute => ResourceTable.App.Resolve(GetAttributeValue(string.Empty, "style"));

        public string GetAttributeName(int index) => _attributes[index].Name.LocalName;

        public string GetAttributeValue(int index) => _attributes[index].Value;

        public string GetAttributeValue(string namespaceUri, string name) => _attributes.FirstOrDefault(a => a.Name.LocalName == name
            && (namespaceUri == null ? a.Name.NamespaceName != ResourceTable.AndroidNamespace && a.Name.Namespace != XNamespace.None : a.Name.NamespaceName == namespaceUri))?.Value;

        /// <summary>
        /// A platform attribute (android:name).
        /// </summary>
        internal string Android(string name) => GetAttributeValue(ResourceTable.AndroidNamespace, name);
    }
}
