using System;
using Prirovo.LanguageResources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Prirovo
{
    /// <summary>
    /// {eApp:Translate Key} gives the MyLanguage string of that key.
    /// </summary>
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        public string Text { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            return MyLanguage.ResourceManager.GetString(Text.Trim(), MyLanguage.Culture) ?? Text;
        }
    }
}
