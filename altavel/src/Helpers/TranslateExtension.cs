/*
 * Looks up localized text in the assembly's AppResources resource set for the current thread
 * culture, from XAML through TranslateExtension or from code through TranslateHelper. SetCulture
 * changes both thread cultures, so lookups made afterwards on that thread use the new language.
 * Both lookups build a new ResourceManager on each call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace altavel.Helpers
{
    // You exclude the 'Extension' suffix when using in Xaml markup
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        const string ResourceId = "altavel.Resources.AppResources";

        public string Text { get; set; }

        /// <summary>
        /// Each read builds a new CultureInfo, so callers get a fresh instance and not a shared
        /// one.
        /// </summary>
        public static CultureInfo DefaultCulture { get { return new CultureInfo("en-US"); } }

        /// <summary>
        /// A new seven-entry list is built on every read, so changes made by a caller are not seen
        /// by anyone else.
        /// </summary>
        public static IList<CultureInfo> AvailableLanguages
        {
            get
            {
                return new List<CultureInfo>()
                {
                    new CultureInfo("en-US"),
                    new CultureInfo("zh-CN"),
                    new CultureInfo("ja-JP"),
                    new CultureInfo("fr-FR"),
                    new CultureInfo("es-ES"),
                    new CultureInfo("de-DE"),
                    new CultureInfo("pl-PL")
                };
            }
        }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            // A markup use without Text yields null and not an empty string.
            if (Text == null)
                return null;

            var translation = new ResourceManager(ResourceId, typeof(TranslateExtension).GetTypeInfo().Assembly);

            // ResourceManager.GetString returns null when the key is missing in the culture and
            // its fallbacks. The lookup uses CurrentCulture, which SetCulture keeps equal to
            // CurrentUICulture.
            var t = translation.GetString(Text, System.Globalization.CultureInfo.CurrentCulture);
            return t;
        }

        public static void SetCulture(string ciName)
        {
            var ci = new System.Globalization.CultureInfo(ciName);
            // Only the calling thread's cultures change, so other threads keep their earlier
            // culture.
            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;
        }
    }

    public static class TranslateHelper
    {
        const string ResourceId = "altavel.Resources.AppResources";
        /// <summary>
        /// Same lookup as ProvideValue, keyed by the argument. A null key returns null before any
        /// resource access.
        /// </summary>
        public static string GetText(string key)
        {
            if (key == null)
                return null;

            var translation = new ResourceManager(ResourceId, typeof(TranslateExtension).GetTypeInfo().Assembly);

            var t = translation.GetString(key, System.Globalization.CultureInfo.CurrentCulture);
            return t;
        }

    }
}
