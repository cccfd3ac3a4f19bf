using System.Windows;

namespace OpenMySoftwareProxy
{
    public partial class App : Application
    {
        /// <summary>
        /// Touching both resources builds them now, so culture and theme are applied before any
        /// window opens.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            var _ = Current.Resources["LocService"];
            var __ = Current.Resources["ThemeService"];
        }
    }
}
