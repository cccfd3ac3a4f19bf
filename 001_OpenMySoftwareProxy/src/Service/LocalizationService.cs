using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using OpenMySoftwareProxy.Utilities;

namespace OpenMySoftwareProxy.Service
{
    /// <summary>
    /// Looks up strings in XAML dictionaries, most specific culture first, and notifies bindings
    /// when the culture changes.
    /// </summary>
    public class LocalizationService : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        // --- Localized resources are placed under Resources/Strings ---
        public CultureInfo CurrentCulture { get; private set; } = CultureInfo.CurrentUICulture;

        // --- Loaded ResourceDictionaries, most specific culture first ---
        private readonly List<ResourceDictionary> _dictionaries = new();

        public LocalizationService()
        {
            LoadCultureDictionaries(CurrentCulture);
        }

        /// <summary>
        /// you can use `localizationService[key]`
        /// </summary>
        /// <param name="key">Resources key</param>
        /// <returns>Localized contents.</returns>
        public string this[string key] => GetString(key) ?? key;

        /// <summary>
        /// Null when no loaded dictionary has a string under the key; non-string entries are
        /// skipped.
        /// </summary>
        public string GetString(string key)
        {
            foreach (var dict in _dictionaries)
            {
                if (dict.Contains(key) && dict[key] is string s) return s;
            }
            return null;
        }

        public void SetCulture(string cultureName)
        {
            // Throws for an unknown culture name. Both thread cultures are set so formatting and
            // resource lookup agree.
            var ci = new CultureInfo(cultureName);
            CultureInfo.CurrentUICulture = ci;
            CultureInfo.CurrentCulture = ci;

            // Dictionaries are reloaded before the events below, so listeners read the new
            // strings.
            CurrentCulture = ci;
            LoadCultureDictionaries(ci);

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CurrentCulture)));
            // "Item[]" makes WPF re-read every indexer binding, including those created by
            // LocalizeExtension.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item[]"));
        }

        private void LoadCultureDictionaries(CultureInfo ci)
        {
            // Cleared first so strings from the previous culture never shadow the new ones.
            _dictionaries.Clear();

            const string bundleBase = "Resources/Strings/";
            foreach (var suffix in BuildCultureChain(ci))
            {
                var rd = TryLoadResourceDictionary(MakePackUri(bundleBase, suffix));
                if (rd != null)
                {
                    _dictionaries.Add(rd);

                    // Tooltip entries are overwritten in each loaded dictionary, but only once a
                    // main window exists.
                    LoadSystemMenuTooltips(rd);
                }
            }
        }

        /// <summary>
        /// E.g. "de-DE" gives de-DE, de, default; "de" gives de, default. A blank name, or one with
        /// three or more parts, gives default only.
        /// </summary>
        private static IEnumerable<string> BuildCultureChain(CultureInfo ci)
        {
            if (!string.IsNullOrWhiteSpace(ci.Name))
            {
                var parts = ci.Name.Split('-');
                if (parts.Length == 2) return new[] { ci.Name, parts[0], null /* default.xaml */ };
                if (parts.Length == 1) return new[] { ci.Name, null /* default.xaml */ };
            }
            return new[] { (string)null };
        }

        private static Uri MakePackUri(string bundleBase, string cultureSuffix)
        {
            var fileName = cultureSuffix is null
                ? $"{bundleBase}default.xaml"
                : $"{bundleBase}{cultureSuffix}.xaml";

            return new Uri($"pack://application:,,,/{fileName}", UriKind.Absolute);
        }

        /// <summary>
        /// A missing dictionary is skipped rather than fatal, so absent cultures fall back
        /// silently.
        /// </summary>
        private static ResourceDictionary TryLoadResourceDictionary(Uri uri)
        {
            try
            {
                return new ResourceDictionary { Source = uri };
            }
            catch
            {
                return null;
            }
        }

        public void LoadSystemMenuTooltips(ResourceDictionary rd)
        {
            var mainWin = Application.Current.MainWindow;
            if (mainWin != null)
            {
                rd["MainWindow.MinimizeBtn.Tooltip"] = mainWin.GetMenuItemTooltip(SystemMenuHelper.SC_MINIMIZE);
                rd["MainWindow.CloseBtn.Tooltip"] = mainWin.GetMenuItemTooltip(SystemMenuHelper.SC_CLOSE);
            }
        }
    }
}
