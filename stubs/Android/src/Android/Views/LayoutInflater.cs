// Stand-in for Mono.Android (not served): Android.Views.LayoutInflater, makes views from layouts.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Runtime;
using Android.Util;

namespace Android.Views
{
    /// <summary>
    /// Inflates the app's layout resources as Android does: each element is made through its
    /// class's (Context, IAttributeSet) constructor (a platform view by its short name, any other
    /// by its full .NET or registered Java name, case aside), gets its parent's layout params from
    /// its attributes, is filled with its children and then told OnFinishInflate. A layout whose
    /// root is merge puts its children into the root given; include puts another layout in its
    /// place (its id, layout params and visibility win); fragment adds a platform fragment with
    /// the element's id to the activity and puts its view there.
    /// </summary>
    public class LayoutInflater : Java.Lang.Object
    {
        private static readonly Dictionary<string, Type> ViewTypes = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);

        protected LayoutInflater(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var element = Context.Resources.Table.File(resource);
            if (element.Name.LocalName == "merge")
            {
                if (root == null || !attachToRoot)
                {
                    throw new InflateException("<merge /> can be used only with a valid ViewGroup root and attachToRoot=true");
                }

                InflateChildren(element, root);
                return root;
            }

            var attrs = new XmlAttributeSet(element);
            var view = CreateView(root, element, attrs);
            var layoutParams = root?.GenerateLayoutParams(attrs);
            if (root != null && !attachToRoot)
            {
                view.LayoutParameters = layoutParams;
            }

            InflateChildren(element, view);
            view.DispatchFinishInflate();
            if (root == null || !attachToRoot)
            {
                return view;
            }

            root.AddView(view, layoutParams);
            return root;
        }

        /// <summary>
        /// Makes the view an element names; the binding layer adds to it what it reads.
        /// </summary>
        protected virtual View OnCreateView(View parent, string name, IAttributeSet attrs)
        {
            var type = ViewType(name);
            var constructor = type.GetConstructor(new[] { typeof(Context), typeof(IAttributeSet) })
                ?? throw new InflateException($"{type.FullName} has no (Context, IAttributeSet) constructor");
            try
            {
                return (View)constructor.Invoke(new object[] { Context, attrs });
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        private View CreateView(View parent, XElement element, XmlAttributeSet attrs) =>
            OnCreateView(parent, element.Name.LocalName == "view" ? attrs.GetAttributeValue(string.Empty, "class") : element.Name.LocalName, attrs);

        private void InflateChildren(XElement element, View parent)
        {
            foreach (var child in element.Elements())
            {
                var group = parent as ViewGroup ?? throw new InflateException(parent.GetType().Name + " holds no child views");
                var attrs = new XmlAttributeSet(child);
                switch (child.Name.LocalName)
                {
                    case "requestFocus":
                        continue;
                    case "merge":
                        throw new InflateException("<merge /> must be the root element");
                    case "include":
                        Include(group, attrs);
                        continue;
                    case "fragment":
                        AddFragment(group, attrs);
                        continue;
                }

                var view = CreateView(group, child, attrs);
                var layoutParams = group.GenerateLayoutParams(attrs);
                InflateChildren(child, view);
                view.DispatchFinishInflate();
                group.AddView(view, layoutParams);
            }
        }

        private void Include(ViewGroup parent, XmlAttributeSet include)
        {
            var table = Context.Resources.Table;
            var element = table.File(table.Resolve(include.GetAttributeValue(string.Empty, "layout")));
            if (element.Name.LocalName == "merge")
            {
                InflateChildren(element, parent);
                return;
            }

            var attrs = new XmlAttributeSet(element);
            var view = CreateView(parent, element, attrs);
            var layoutParams = parent.GenerateLayoutParams(include.Android("layout_width") != null ? include : attrs);
            InflateChildren(element, view);
            view.DispatchFinishInflate();
            if (include.Android("id") != null)
            {
                view.Id = table.Resolve(include.Android("id"));
            }

            if (include.Android("visibility") != null)
            {
                view.Visibility = View.VisibilityOf(include.Android("visibility"));
            }

            parent.AddView(view, layoutParams);
        }

        private void AddFragment(ViewGroup parent, XmlAttributeSet attrs)
        {
            var type = ViewType(attrs.Android("name") ?? attrs.GetAttributeValue(string.Empty, "class"));
            var activity = Context as Activity ?? throw new InflateException("A fragment is inflated only into an activity");
            var fragment = (Fragment)Activator.CreateInstance(type);
            var view = activity.FragmentManager.AddFromLayout(fragment, Context.Resources.Table.Resolve(attrs.Android("id")), parent);
            if (view != null)
            {
                parent.AddView(view, parent.GenerateLayoutParams(attrs));
            }
        }

        /// <summary>
        /// The class a layout names: a short name is a platform view (android.widget, android.view,
        /// android.webkit); a full name is a .NET type or a registered Java name.
        /// </summary>
        private static Type ViewType(string name)
        {
            lock (ViewTypes)
            {
                if (!ViewTypes.TryGetValue(name, out var type))
                {
                    type = name.Contains('.')
                        ? FindType(name) ?? (LoadReferences() ? FindType(name) : null)
                        : new[] { "Android.Widget.", "Android.Views.", "Android.Webkit." }
                            .Select(n => typeof(View).Assembly.GetType(n + name)).FirstOrDefault(t => t != null);
                    ViewTypes[name] = type ?? throw new InflateException("Binary XML: Error inflating class " + name);
                }

                return type;
            }
        }

        private static Type FindType(string name) => AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).SelectMany(Types)
            .FirstOrDefault(t => string.Equals(t.FullName, name, StringComparison.OrdinalIgnoreCase)
                || string.Equals(t.GetCustomAttribute<RegisterAttribute>(false)?.Name.Replace('/', '.'), name, StringComparison.Ordinal));

        /// <summary>
        /// Loads the assemblies the loaded ones reference and that are not loaded yet (a class
        /// loader finds the app's classes without their being used first); true when it loaded any.
        /// </summary>
        private static bool LoadReferences()
        {
            var loaded = new HashSet<string>(AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetName().Name));
            var missing = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).SelectMany(a => a.GetReferencedAssemblies())
                .Where(r => loaded.Add(r.Name)).ToList();
            foreach (var reference in missing)
            {
                try
                {
                    Assembly.Load(reference);
                }
                catch (System.IO.IOException)
                {
                }
            }

            return missing.Count > 0;
        }

        private static IEnumerable<Type> Types(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }
    }

    public class InflateException : Java.Lang.RuntimeException
    {
        public InflateException(string message) : base(message)
        {
        }
    }
}
