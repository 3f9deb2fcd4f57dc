// Stand-in for MvvmCross 5.1 (not served): the layout inflater that binds what a layout's MvxBind attributes say.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.Content;
using Android.Util;
using Android.Views;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Bindings;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Platform;
using MvvmCross.Platform.Converters;
using MvvmCross.Platform.Platform;

namespace MvvmCross.Binding.Droid.Binders
{
    /// <summary>
    /// Each view made from the layout gets the bindings of its MvxBind attribute in the binding
    /// context that inflates: "Target Path[, Converter=Name][, ConverterParameter=Value]
    /// [, FallbackValue=Value][, Mode=TwoWay]", several joined by ';'; the path "." is the data
    /// context itself.
    /// </summary>
    public class MvxLayoutInflater : LayoutInflater
    {
        private readonly IMvxAndroidBindingContext _bindingContext;

        public MvxLayoutInflater(Context context, IMvxAndroidBindingContext bindingContext) : base(context)
        {
            _bindingContext = bindingContext;
        }

        protected override View OnCreateView(View parent, string name, IAttributeSet attrs)
        {
            var view = base.OnCreateView(parent, name, attrs);
            for (var i = 0; i < attrs.AttributeCount; i++)
            {
                // Only the MvxBind attribute is read in this stub; MvvmCross also reads an MvxLang
                // attribute and binds text from its localization source.
                if (attrs.GetAttributeName(i) == "MvxBind")
                {
                    foreach (var description in Parse(attrs.GetAttributeValue(i)))
                    {
                        _bindingContext.RegisterBinding(view, new MvxFullBinding(view, description, _bindingContext.DataContext));
                    }
                }
            }

            return view;
        }

        private static IEnumerable<MvxBindingDescription> Parse(string text)
        {
            foreach (var binding in Split(text, ';').Where(b => b.Trim().Length > 0))
            {
                var parts = Split(binding, ',');
                var head = parts[0].Trim().Split(new[] { ' ' }, 2);
                var path = head.Length > 1 ? head[1].Trim() : string.Empty;
                var description = new MvxBindingDescription { TargetName = head[0], SourcePath = path == "." ? string.Empty : path };
                foreach (var option in parts.Skip(1))
                {
                    var pair = option.Split(new[] { '=' }, 2);
                    var value = Unquote(pair[1].Trim());
                    switch (pair[0].Trim())
                    {
                        case "Converter":
                            description.Converter = Mvx.TryResolve(out IMvxValueConverterLookup converters) ? converters.Find(value) : null;
                            if (description.Converter == null)
                            {
                                MvxBindingTrace.Trace(MvxTraceLevel.Error, "No value converter named {0}", value);
                            }

                            break;
                        case "ConverterParameter":
                            description.ConverterParameter = value;
                            break;
                        case "FallbackValue":
                            description.FallbackValue = value;
                            break;
                        case "Mode":
                            description.Mode = (MvxBindingMode)System.Enum.Parse(typeof(MvxBindingMode), value);
                            break;
                    }
                }

                yield return description;
            }
        }

        /// <summary>
        /// Splits at the separator outside quotes.
        /// </summary>
        private static List<string> Split(string text, char separator)
        {
            var parts = new List<string>();
            var part = new StringBuilder();
            char quote = '\0';
            foreach (var c in text)
            {
                if (quote == '\0' && c == separator)
                {
                    parts.Add(part.ToString());
                    part.Clear();
                    continue;
                }

                quote = c == '\'' || c == '"' ? (quote == '\0' ? c : quote == c ? '\0' : quote) : quote;
                part.Append(c);
            }

            parts.Add(part.ToString());
            return parts;
        }

        private static string Unquote(string value) =>
            value.Length >= 2 && (value[0] == '\'' || value[0] == '"') && value[value.Length - 1] == value[0] ? value.Substring(1, value.Length - 2) : value;
    }
}
