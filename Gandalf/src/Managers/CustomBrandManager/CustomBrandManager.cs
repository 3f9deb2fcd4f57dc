/*
 * Stores a brand color pair as JSON in user settings and applies it to the shared dark and light
 * themes. SetColors serializes the pair, and GetColors reads it back, falling back to an empty
 * CustomColors. UseColors overrides the theme colors and then rebuilds the font and button styles
 * from the updated themes.
 */
using Gandalf.Classes;
using Newtonsoft.Json;
using Persistence;
using System;

namespace Gandalf.Managers.CustomBrandManager
{
	public class CustomBrandManager : ICustomBrandManager
	{
		private readonly IPersistenceManager PersistenceManager;

		private const string CustomColorsField = "CustomColors";
		private static readonly global::Common.Logging.ILogger logger = global::Common.Logging.LogProvider.LogManager.GetLogger<CustomBrandManager>();

		public CustomBrandManager(IPersistenceManager persistenceManager)
		{
			PersistenceManager = persistenceManager;
		}

		public void UseColors()
		{
			try
			{
				var theme = GetColors();
				if (theme != null)
				{
					var darkTheme = SharedThemeManager.DarkTheme as AppTheme;
					var lightTheme = SharedThemeManager.LightTheme as AppTheme;

					// A blank or missing value leaves the theme's current color in place.
					if (!String.IsNullOrWhiteSpace(theme.BrandAlternate))
						darkTheme.BrandAlternate = GNColor.FromHex(theme.BrandAlternate);

					if (!String.IsNullOrWhiteSpace(theme.Brand))
						darkTheme.Brand = lightTheme.Brand = lightTheme.BrandAlternate = lightTheme.ElementContrast = GNColor.FromHex(theme.Brand);

					// The styles are rebuilt after the colors change, because they are built from
					// the theme objects.
					darkTheme.FontStyles = new FontStyles(darkTheme);
					lightTheme.FontStyles = new FontStyles(lightTheme);

					darkTheme.ButtonStyle = new ButtonStyle("Dark", darkTheme);
					lightTheme.ButtonStyle = new ButtonStyle("Light", lightTheme);
				}
			}
			catch (Exception e)
			{
				// Any exception is logged and not rethrown, and colors assigned before it stay in
				// place.
				logger.Error(e, "Exception thrown in CustomBrandManager.UseCustomColors");
			}
		}

		public void SetColors(CustomColors newTheme)
		{
			var settingString = JsonConvert.SerializeObject(newTheme);
			PersistenceManager.SetUserSetting(CustomColorsField, settingString);
		}

		public CustomColors GetColors()
		{
			var theme = PersistenceManager.GetUserSettingAsString(CustomColorsField);

			// Default result, kept when the stored text cannot be parsed or deserializes to null,
			// so this method does not return null.
			var colors = new CustomColors();

			try
			{
				var deserializedTheme = JsonConvert.DeserializeObject<CustomColors>(theme);
				if (deserializedTheme != null)
					colors = deserializedTheme;
			}
			catch (Exception e)
			{
				logger.Error(e, "Exception thrown in CustomBrandManager.GetColor");

			}

			return colors;
		}
	}

	public class CustomColors
	{
		public string Brand { get; set; }

		public string BrandAlternate { get; set; }

		public CustomColors()
		{
		}
	}
}
