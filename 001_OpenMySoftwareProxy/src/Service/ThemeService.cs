using Microsoft.Win32;
using System;
using System.Linq;
using System.Windows;

namespace OpenMySoftwareProxy.Service
{
    public enum AppTheme { Light, Dark, HighContrast }
    /// <summary>
    /// Keeps exactly one theme dictionary merged into the application resources, following the
    /// system's light, dark or high-contrast setting.
    /// </summary>
    public class ThemeService
    {
        private const string PersonalizeKey = @"Software\Microsoft\Windows\CurrentVersion\Themes\Personalize";
        private const string AppsUseLightTheme = "AppsUseLightTheme";

        public AppTheme CurrentTheme { get; private set; }

        public ThemeService()
        {
            Initialize();
        }

        private void Initialize()
        {
            CurrentTheme = DetectSystemTheme();
            ApplyTheme(CurrentTheme);

            // Unsubscribing first keeps a repeated Initialize from adding a second handler. The
            // static event keeps this instance alive.
            SystemEvents.UserPreferenceChanged -= SystemEvents_UserPreferenceChanged;
            SystemEvents.UserPreferenceChanged += SystemEvents_UserPreferenceChanged;
        }

        private void SystemEvents_UserPreferenceChanged(object sender, UserPreferenceChangedEventArgs e)
        {
            // Please note that some theme and settings are not triggered in time.
            if (e.Category == UserPreferenceCategory.General ||
                e.Category == UserPreferenceCategory.Color ||
                e.Category == UserPreferenceCategory.Accessibility)
            {
                var newTheme = DetectSystemTheme();
                // Reapplying only on a real change avoids rebuilding resources for unrelated
                // preference events.
                if (newTheme != CurrentTheme)
                {
                    CurrentTheme = newTheme;
                    ApplyTheme(CurrentTheme);
                }
                else if (CurrentTheme == AppTheme.HighContrast && e.Category == UserPreferenceCategory.Accessibility)
                {
                    // In high contrast, some controls only take effect after re-applying.
                    ApplyTheme(CurrentTheme);
                }
            }
        }

        private AppTheme DetectSystemTheme()
        {
            // Prioritize high contrast.
            if (SystemParameters.HighContrast)
                return AppTheme.HighContrast;

            using (var key = Registry.CurrentUser.OpenSubKey(PersonalizeKey))
            {
                // A missing key or value counts as 1, which means Light.
                var v = (int?)key?.GetValue(AppsUseLightTheme, 1);
                // Default to Light when reading fails.
                return (v ?? 1) == 1 ? AppTheme.Light : AppTheme.Dark;
            }
        }

        // Replace the theme merged dictionaries with the corresponding one.
        public void ApplyTheme(AppTheme theme)
        {
            var app = Application.Current;
            var dicts = app.Resources.MergedDictionaries;
            // Any merged dictionary whose source contains "/Themes/" counts as a theme, including
            // the ones added below, so a later call removes the old one first.
            var toRemove = dicts.Where(d => d.Source != null &&
                                    d.Source.OriginalString.Contains("/Themes/"))
                          .ToList();
            foreach (var d in toRemove) dicts.Remove(d);

            Uri themeUri = theme switch
            {
                AppTheme.HighContrast => new Uri("Resources/Themes/Theme.HighContrast.xaml", UriKind.Relative),
                AppTheme.Dark => new Uri("Resources/Themes/Theme.Dark.xaml", UriKind.Relative),
                _ => new Uri("Resources/Themes/Theme.Light.xaml", UriKind.Relative)
            };
            dicts.Add(new ResourceDictionary { Source = themeUri });


        }

        /// <summary>
        /// An explicit theme lasts only until the next qualifying preference change detects a
        /// different system theme.
        /// </summary>
        public void SetTheme(AppTheme theme)
        {
            CurrentTheme = theme;
            ApplyTheme(theme);
        }
    }
}
