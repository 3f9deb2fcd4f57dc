// Stand-in for Mono.Android (not served): the app's compiled resource table, read from its assembly.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Android.Content.Res
{
    /// <summary>
    /// The app's resources as the build packs them here: the ids of the generated Resource class
    /// (one nested class per resource type) and the resource files embedded in the same assembly
    /// under "res/" (res/layout/name.xml, res/values/*.xml, ...), with the manifest and the
    /// assets (assets/name) beside them.
    /// </summary>
    internal sealed class ResourceTable
    {
        public const string AndroidNamespace = "http://schemas.android.com/apk/res/android";

        private static readonly Dictionary<string, string> ClassOfType = new Dictionary<string, string>
        {
            ["anim"] = "Animation", ["animator"] = "Animator", ["array"] = "Array", ["attr"] = "Attribute",
            ["bool"] = "Boolean", ["color"] = "Color", ["dimen"] = "Dimension", ["drawable"] = "Drawable",
            ["id"] = "Id", ["integer"] = "Integer", ["interpolator"] = "Interpolator", ["layout"] = "Layout",
            ["mipmap"] = "Mipmap", ["raw"] = "Raw", ["string"] = "String", ["style"] = "Style",
            ["styleable"] = "Styleable", ["xml"] = "Xml",
        };

        private static readonly object Gate = new object();
        private static ResourceTable _app;
        private static int _assembliesSeen;

        private readonly Assembly _assembly;
        private readonly Type _resource;
        private readonly Dictionary<int, (string Type, string Name)> _names = new Dictionary<int, (string, string)>();
        private readonly Dictionary<(string Type, string Name), int> _ids = new Dictionary<(string, string), int>();
        private readonly Dictionary<(string Type, string Name), XElement> _values = new Dictionary<(string, string), XElement>();
        private readonly Dictionary<string, string> _files = new Dictionary<string, string>();

        private ResourceTable(Assembly assembly, Type resource)
        {
            _assembly = assembly;
            _resource = resource;
            foreach (var name in assembly?.GetManifestResourceNames() ?? new string[0])
            {
                _files[name.Replace('\\', '/')] = name;
            }

            foreach (var nested in resource?.GetNestedTypes() ?? new Type[0])
            {
                var type = ClassOfType.FirstOrDefault(t => t.Value == nested.Name).Key;
                foreach (var field in type == null ? new FieldInfo[0] : nested.GetFields(BindingFlags.Public | BindingFlags.Static))
                {
                    if (field.FieldType == typeof(int) && type != "styleable")
                    {
                        var id = (int)field.GetValue(null);
                        _ids[(type, field.Name)] = id;
                        _names.TryAdd(id, (type, field.Name));
                    }
                }
            }

            foreach (var file in _files.Keys.Where(f => f.StartsWith("res/values/", StringComparison.Ordinal)))
            {
                foreach (var element in Load(file).Root.Elements())
                {
                    var type = element.Name.LocalName == "item" ? (string)element.Attribute("type") : element.Name.LocalName;
                    type = type == "declare-styleable" ? "styleable" : type == "string-array" || type == "integer-array" ? "array" : type;
                    _values[(type, FieldName((string)element.Attribute("name")))] = element;
                }
            }

            var manifest = _files.ContainsKey("AndroidManifest.xml") ? Load("AndroidManifest.xml").Root : null;
            PackageName = (string)manifest?.Attribute("package");
            Permissions = manifest?.Elements("uses-permission").Select(p => (string)p.Attribute(XName.Get("name", AndroidNamespace))).ToList() ?? new List<string>();
        }

        /// <summary>
        /// The app's table: the assembly of the application class if it holds resources, else the
        /// loaded assembly that does.
        /// </summary>
        public static ResourceTable App
        {
            get
            {
                lock (Gate)
                {
                    var loaded = AppDomain.CurrentDomain.GetAssemblies().Length;
                    if (_app == null || (_app._assembly == null && loaded != _assembliesSeen))
                    {
                        _assembliesSeen = loaded;
                        var assemblies = new[] { global::Android.App.Application.Current?.GetType().Assembly }.Where(a => a != null).Concat(AppDomain.CurrentDomain.GetAssemblies());
                        var assembly = assemblies.FirstOrDefault(a => !a.IsDynamic && a.GetManifestResourceNames().Any(n => n.StartsWith("res/", StringComparison.Ordinal)));
                        _app = new ResourceTable(assembly, assembly?.GetTypes().FirstOrDefault(t => t.Name == "Resource" && t.GetNestedType("Layout") != null));
                    }

                    return _app;
                }
            }
        }

        /// <summary>
        /// The package the manifest names; null without one.
        /// </summary>
        public string PackageName { get; }

        /// <summary>
        /// The permissions the manifest asks for (uses-permission).
        /// </summary>
        public IReadOnlyList<string> Permissions { get; }

        public Type ResourceClass => _resource;

        /// <summary>
        /// A resource name as its field in the Resource class: dots become underscores.
        /// </summary>
        public static string FieldName(string name) => name?.Replace('.', '_');

        public int IdOf(string type, string name) => _ids.TryGetValue((type, FieldName(name)), out var id) ? id : 0;

        public (string Type, string Name) NameOf(int id) =>
            _names.TryGetValue(id, out var name) ? name : throw new Resources.NotFoundException(id);

        /// <summary>
        /// The type and name of an id; nulls for an id the app does not hold.
        /// </summary>
        public (string Type, string Name) TryNameOf(int id) => _names.TryGetValue(id, out var name) ? name : (null, null);

        /// <summary>
        /// The id behind a reference: "@type/name", "@+id/name", "@android:type/name" (the
        /// platform's own ids); 0 for what is no reference.
        /// </summary>
        public int Resolve(string reference)
        {
            if (reference == null || !reference.StartsWith("@", StringComparison.Ordinal) || reference == "@null")
            {
                return 0;
            }

            var text = reference.TrimStart('@', '+');
            var slash = text.IndexOf('/');
            var type = text.Substring(0, slash);
            var name = text.Substring(slash + 1);
            if (type.StartsWith("android:", StringComparison.Ordinal))
            {
                var nested = typeof(Android.Resource).GetNestedType(ClassOfType[type.Substring(8)]);
                var field = nested?.GetFields().FirstOrDefault(f => string.Equals(f.Name, name.Replace("_", string.Empty), StringComparison.OrdinalIgnoreCase));
                return field != null ? (int)field.GetValue(null) : throw new Resources.NotFoundException(reference);
            }

            var id = IdOf(type, name);
            return id != 0 ? id : throw new Resources.NotFoundException(reference);
        }

        /// <summary>
        /// The element of a value resource (string, integer, dimen, color, style, attr, ...).
        /// </summary>
        public XElement Value(int id)
        {
            var (type, name) = NameOf(id);
            return _values.TryGetValue((type, name), out var element) ? element : throw new Resources.NotFoundException(id);
        }

        public XElement Value(string type, string name) => _values.TryGetValue((type, FieldName(name)), out var element) ? element : null;

        /// <summary>
        /// The root element of a file resource (res/layout/name.xml, res/drawable/name.xml, ...).
        /// </summary>
        public XElement File(int id)
        {
            var (type, name) = NameOf(id);
            var prefix = "res/" + type + "/";
            var file = _files.Keys.FirstOrDefault(f => f.StartsWith(prefix, StringComparison.Ordinal)
                && FieldName(Path.GetFileNameWithoutExtension(f.Substring(prefix.Length))) == name);
            return file != null ? Load(file).Root : throw new Resources.NotFoundException(id);
        }

        /// <summary>
        /// The text of a value as read: a reference is followed to its value.
        /// </summary>
        public string Text(string value)
        {
            while (value != null && value.StartsWith("@", StringComparison.Ordinal) && value != "@null" && !value.StartsWith("@android:", StringComparison.Ordinal))
            {
                var element = Value(Resolve(value));
                value = element.Elements().Any() ? element.ToString() : element.Value.Trim();
            }

            return value;
        }

        /// <summary>
        /// An asset packed with the app (assets/name), open; null for a name the app does not pack.
        /// </summary>
        public Stream Asset(string name) => _files.TryGetValue("assets/" + name, out var file) ? _assembly.GetManifestResourceStream(file) : null;

        private XDocument Load(string file)
        {
            using (var stream = _assembly.GetManifestResourceStream(_files[file]))
            {
                return XDocument.Load(stream);
            }
        }
    }
}
