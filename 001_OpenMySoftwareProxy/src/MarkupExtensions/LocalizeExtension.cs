using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace OpenMySoftwareProxy.MarkupExtensions
{
    /// <summary>
    /// Usage:
    /// <TextBlock Text="{l:Localize App_Title}"/>
    /// <Button Content="{l:Localize Common.OK}"/>
    /// <TextBlock ToolTip="{l:Localize MainWindow.ExitButton.Tooltip}"/>
    /// </summary>
    [MarkupExtensionReturnType(typeof(object))]
    public class LocalizeExtension : MarkupExtension
    {
        public string Key { get; set; } = string.Empty;
        public string ServiceResourceKey { get; set; } = "LocService";

        public LocalizeExtension() { }
        public LocalizeExtension(string key) => Key = key;

        /// <summary>
        /// Returns a live binding to the service indexer, not a fixed string, so the text updates
        /// when SetCulture raises "Item[]".
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (string.IsNullOrWhiteSpace(Key))
                return string.Empty;

            // If the service resource is missing, the raw key is shown.
            if (!(Application.Current.Resources[ServiceResourceKey] is object service))
                return Key;

            // Key "A.B" becomes the path "[A.B]", the service's string indexer. The key itself
            // shows when the binding fails or yields null.
            var binding = new Binding($"[{Key}]")
            {
                Source = service,
                Mode = BindingMode.OneWay,
                ConverterCulture = CultureInfo.CurrentUICulture,
                FallbackValue = Key,
                TargetNullValue = Key
            };

            return binding.ProvideValue(serviceProvider);
        }
    }
}
