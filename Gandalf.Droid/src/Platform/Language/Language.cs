/*
 * Looks up Java's default locale language in a two-entry table of legacy codes. On a match, the
 * mapped .NET culture becomes the default culture and UI culture for the process's threads;
 * without a match nothing changes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Common.Logging;

using Locale = Java.Util.Locale;

namespace Gandalf.Droid.Platform.Language
{
    public static class Language
    {
        private static readonly ILogger Logger = LogProvider.LogManager.GetLogger(typeof(Language));

        private static readonly Dictionary<string, string> DroidToDotNetMapper = new Dictionary<string, string>()
        {
            { "iw", "he-IL" },
            { "in", "id-ID" }
        };

        public static void MapDeprecatedISOCodesToCurrentCulture()
        {
            try
            {
                // The code is lower-cased so the lookup matches the lower-case keys; "iw", for
                // example, resolves to "he-IL".
                var langCode = Locale.Default.Language.ToLower();
                var convertedLangCode = string.Empty;

                foreach (var item in DroidToDotNetMapper)
                {
                    if (item.Key == langCode)
                    {
                        convertedLangCode = item.Value;
                    }
                }

                // An empty value means no key matched, so the culture defaults stay as they were.
                if (string.IsNullOrWhiteSpace(convertedLangCode))
                {
                    return;
                }

                var newCulture = new CultureInfo(convertedLangCode);
                // Sets the default for threads that haven't set their own culture, rather than the
                // culture of a single thread.
                CultureInfo.DefaultThreadCurrentCulture = newCulture;

                CultureInfo.DefaultThreadCurrentUICulture = newCulture;
            }
            catch(Exception ex)
            {
                // Any failure, such as a culture name the runtime rejects, is logged and not
                // rethrown.
                Logger.Error(ex, "Exception thrown in Language.MapDeprecatedISOCodesToCurrentCulture");
            }
        }
    }
}
