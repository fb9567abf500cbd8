// Stand-in for PELMEDEX.Windows.Controls.Globalization: a XAML markup extension giving the resource
// of a key from the resource manager of the accessor type, in the current UI culture.
using System;
using System.Globalization;
using System.Resources;
using System.Windows.Markup;

namespace PELMEDEX.Windows.Controls.Globalization
{
    /// <summary>
    /// Gives a localization extension its resource manager.
    /// </summary>
    public interface IResourceManagerAccessor
    {
        ResourceManager ResourceManager { get; }
    }

    /// <summary>
    /// Markup extension giving the resource named by <see cref="Key"/>; the key itself when there is
    /// no such resource.
    /// </summary>
    [MarkupExtensionReturnType(typeof(object))]
    public abstract class LocalizationExtension<TAccessor> : MarkupExtension
        where TAccessor : IResourceManagerAccessor, new()
    {
        private static readonly TAccessor Accessor = new TAccessor();

        protected LocalizationExtension()
        {
        }

        protected LocalizationExtension(string key)
        {
            Key = key;
        }

        [ConstructorArgument("key")]
        public string Key { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (String.IsNullOrEmpty(Key))
            {
                return String.Empty;
            }
            return Accessor.ResourceManager.GetObject(Key, CultureInfo.CurrentUICulture) ?? Key;
        }
    }
}
