/*
 * Builds the dark and light app themes from one embedded color.xml resource, choosing entries by a
 * theme-name prefix on each color name. Each theme loads once, on first use, through Lazy. The
 * current theme falls back to the dark theme until one is set, and setting a different instance
 * raises AppThemeChanged. Loading fills in the colours first and then builds the font, page and
 * button styles from the half-built theme, so that order matters. GetTextStylesJson exports every
 * FontStyle property of both themes as JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO;
using System.Xml.Linq;
using System.Diagnostics;
using Gandalf.Common;
using Newtonsoft.Json;
using Gandalf.Classes;

namespace Gandalf
{
    public static class SharedThemeManager
    {   
        const string LightThemeName = "Light";
        const string DarkThemeName = "Dark";
        const string CyveZoColorXml = "color.xml";

        static readonly global::Common.Logging.ILogger logger = global::Common.Logging.LogProvider.LogManager.GetLogger(typeof(SharedThemeManager));

        /// <summary>
        /// Newtonsoft serialises these public fields under their own lower-case names, and those
        /// names become the JSON keys.
        /// </summary>
        private struct TextStyleColorExport
        {
	        public float red;
	        public float green;
	        public float blue;
	        public float alpha;
        }

        private struct TextStyleExportItem
        {
	        public string name;
	        public string font;
	        public TextStyleColorExport color;
	        public float alignment;
	        public float lineHeight;
	        public float size;
	        public float spacing;
	        public float textTransform;
        }

        private struct TextStyleExport
        {
	        public TextStyleExportItem[] styles;
        }

        /// <summary>
        /// Adds one item per FontStyle property for each theme, dark first and then light. For
        /// example, a property named Title gives "Title (Dark)" followed by "Title (Light)". Colour
        /// components are divided by 255, so 255 becomes 1.
        /// </summary>
        public static string GetTextStylesJson()
        {
            var themes = new[] { DarkTheme.FontStyles, LightTheme.FontStyles };
            var names = new[] { DarkThemeName, LightThemeName };
            TextStyleExport export = new TextStyleExport();

            List<TextStyleExportItem> exportItems = new List<TextStyleExportItem>();
            foreach (var prop in typeof(IFontStyles).GetRuntimeProperties())
            {
                // Keeps only properties whose type is FontStyle. All other properties are skipped.
                if (typeof(FontStyle).GetTypeInfo().IsAssignableFrom(prop.PropertyType.GetTypeInfo()))
                {
                    // The counter keeps names[i] paired with the theme from the same position in
                    // themes.
                    int i = 0;
                    foreach (var theme in themes)
                    {
                        var name = names[i];
                        i++;
                        var style = (FontStyle)prop.GetValue(theme);

                        // Tracking is divided by 100, so 50 becomes 0.5 and a null tracking
                        // becomes 0. lineHeight and textTransform are always 0, and alignment is
                        // the enum's integer value.
                        exportItems.Add(new TextStyleExportItem { 
                            name = prop.Name + " (" + name + ")",
                            font = style.FullName,
                            color = new TextStyleColorExport
                            {
                                red = style.TextColor.Red / 255f,
                                green = style.TextColor.Green / 255f,
                                blue = style.TextColor.Blue / 255f,
                                alpha = style.TextColor.Alpha / 255f,
                            },
                            alignment = (int)style.HorizontalAlignment,
                            lineHeight = 0, 
                            size = style.Size,
                            spacing = style.Tracking.GetValueOrDefault() / 100f, // see TextColumn.cs
                            textTransform = 0,
                        });
                    }
                }
            }

            export.styles = exportItems.ToArray();

            return Newtonsoft.Json.JsonConvert.SerializeObject(export);
        }

        public static event EventHandler AppThemeChanged;

        private static void OnAppThemeChanged()
        {
            global::Common.EventExtensions.Raise(AppThemeChanged, typeof(SharedThemeManager), EventArgs.Empty);
        }

        private static IAppTheme _theme;

        public static IAppTheme Theme
        {
            get
            {
                // The dark fallback is not stored, so _theme stays null and reads keep falling
                // back until a theme is set.
                if (_theme == null)
                {
                    // MvxViewModel or MvxActivity or MvxView has CurrentTheme-property, 
                    // but getting CurrentTheme in variable is not possible in ViewModel (MvxViewModel can not be Framework.MvxViewModel)
                    logger.Trace($"{nameof(SharedThemeManager)}.{nameof(Theme)} is null. Returns maintheme.");
                    return DarkTheme;
                }
                else
                {
                    return _theme;
                }
            }
            set
            {
                // This is a reference comparison, so setting the current instance again raises no
                // event. Setting null after a theme raises the event, and the getter then returns
                // the dark theme.
                if (value == _theme)
                {
                    return;
                }

                _theme = value;

                OnAppThemeChanged();
            }
        }

        public static IAppTheme GetTheme(ColorStyles colorStyle)
        {
            // Any value other than Dark gives the light theme.
            return colorStyle == ColorStyles.Dark ? DarkTheme : LightTheme;
        }

        /// <summary>
        /// Lazy runs LoadTheme once per theme on first access. Both themes read the same file and
        /// differ only in the name prefix.
        /// </summary>
        private static readonly Lazy<IAppTheme> darkTheme = new Lazy<IAppTheme>(() => LoadTheme(DarkThemeName, CyveZoColorXml));

        public static IAppTheme LightTheme => lightTheme.Value;

        private static readonly Lazy<IAppTheme> lightTheme = new Lazy<IAppTheme>(() => LoadTheme(LightThemeName, CyveZoColorXml));

        public static IAppTheme DarkTheme => darkTheme.Value;

        private static IAppTheme LoadTheme(string name, string fileName)
        {
            var sw = new Stopwatch();
            sw.Start();

            logger.Trace($"Loading theme '{name}'");

            var executingAssembly = typeof(Resources.Strings).GetTypeInfo().Assembly;
            // Takes the first resource name that ends with the file name, ignoring case under the
            // current culture.
            var resourceName = executingAssembly.GetManifestResourceNames().FirstOrDefault(x => x.EndsWith(fileName, StringComparison.CurrentCultureIgnoreCase));
            if (resourceName == null)
                throw new Exception($"Resource ending with {fileName} not found.");

            AppTheme theme = new AppTheme();
            Dictionary<string, PropertyInfo> properties = typeof(AppTheme).GetRuntimeProperties().ToDictionary(k => k.Name, v => v);
            var colorCount = properties.Count;

            using (Stream stream = executingAssembly.GetManifestResourceStream(resourceName))
            {
                XDocument doc = XDocument.Load(stream);

                foreach (var element in doc.Descendants("color"))
                {
                    XAttribute attribute;
                    attribute = element.Attribute("name");
                    // For example, with name "Dark" an entry named "DarkBackground" leaves
                    // "Background", which is then looked up as an AppTheme property. Entries
                    // without a name attribute or with another prefix are ignored.
                    if (attribute != null && attribute.Value.StartsWith(name))
                    {
                        var colorValue = element.Value;
                        PropertyInfo pi;
                        // Suffixes that name no AppTheme property are skipped without an error.
                        if (properties.TryGetValue(attribute.Value.Substring(name.Length, attribute.Value.Length - name.Length), out pi))
                        {
                            pi.SetValue(theme, GNColor.FromHex(colorValue));
                        }
                    }
                }
            }

            // These run after the colour loop because each style receives the theme with its
            // colours already set.
            theme.FontStyles = GetFontStyles(name, theme);
            theme.PageStyle = GetPageStyle(name, theme);
            theme.ButtonStyle = GetButtonStyle(name, theme);

            sw.Stop();
            logger.Trace("Loading theme ' (timer){0}'", sw.ElapsedMilliseconds);

            return theme;
        }

        private static IFontStyles GetFontStyles(string name, IAppTheme theme) => new FontStyles(theme);
        private static PageStyle GetPageStyle(string name, IAppTheme theme) => new PageStyle(name, theme);
        private static ButtonStyle GetButtonStyle(string name, IAppTheme theme) => new ButtonStyle(name, theme);
    }
}
