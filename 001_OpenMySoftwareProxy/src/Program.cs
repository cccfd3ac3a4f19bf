using System;
using System.Windows;
using OpenMySoftwareProxy.Service;
using OpenMySoftwareProxy.Utilities;
using OpenMySoftwareProxy.ViewModel;

namespace OpenMySoftwareProxy
{
    class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            // Clearing first means every value under the key comes from this run only.
            RegistryHelper.ClearOpenMySoftwareRegistry();

            int returnCode = 0;

            // Arguments are logged before parsing so a malformed command line is still recorded.
            RegistryHelper.SetOpenMySoftwareParams(string.Join(",", args) ?? "");

            try
            {
                // Expected: popup flag, AppTag name (case-insensitive), then a page type when
                // there is a popup. E.g. "true Consumer 1" shows the dialog; "false LegionSpace"
                // launches directly.
                if (args.Length >= 2)
                {
                    // These parses throw on bad text; the catch below turns that into exit code 1
                    // plus an Error entry.
                    var showPopup = bool.Parse(args[0]);
                    var appTag = (AppTag)Enum.Parse(typeof(AppTag), args[1], true);

                    if (!showPopup)
                    {
                        returnCode = LaunchHelper.LaunchOpenMySoftware(appTag);
                        RegistryHelper.SetOpenMySoftwareResult($"Sucess_{DateTime.Now:s}");
                    }
                    else
                    {
                        // A missing page type is logged as an error but still exits with 0.
                        if(args.Length < 3)
                        {
                            RegistryHelper.SetOpenMySoftwareError("Params is incorrect.");
                        }
                        else
                        {
                            var pageType = int.Parse(args[2]);

                            var app = new App();
                            app.InitializeComponent();
                            var mainWindow = new MainWindow();
                            var mainViewModel = new MainViewModel();
                            mainViewModel.Initialize(pageType, appTag);
                            mainWindow.DataContext = mainViewModel;
                            // Blocks until the window closes. The window writes Result, and this
                            // path exits 0 whatever the launch returned.
                            app.Run(mainWindow);
                        }
                    }

                }
                else
                {
                    RegistryHelper.SetOpenMySoftwareError("Params is incorrect.");
                }
            }
            catch (Exception ex)
            {
                returnCode = 1;
                RegistryHelper.SetOpenMySoftwareError(ex.Message ?? "");
            }

            RegistryHelper.SetOpenMySoftwareExitCode($"{returnCode}");

            return returnCode;
        }
    }
}
