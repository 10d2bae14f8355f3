/*
 * XAML markup extension that uses its Text as a key into the Localization resources embedded in
 * this assembly and looks the key up for CultureInfo.CurrentCulture. When Text is null it returns
 * null, and a key with no entry also gives null from ResourceManager.GetString.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WELRIVIA.Extensions
{
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        /// <summary>
        /// Base name of the embedded resource set; ResourceManager finds nothing unless it matches
        /// the resource's namespace-qualified name.
        /// </summary>
        const string ResourceId = "WELRIVIA.Resources.Localization";

        public string Text { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Text == null)
            {
                return null;
            }

            return new ResourceManager(ResourceId, typeof(TranslateExtension).GetTypeInfo().Assembly).GetString(Text, CultureInfo.CurrentCulture);
        }
    }
}
