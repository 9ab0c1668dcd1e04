/*
 * Before the window starts, launches an updater program from the current working directory,
 * passing this build's product version and process id, then continues normal startup. A failure to
 * start it is shown in a dialog, and startup still proceeds.
 */
using System;
using System.Windows;

namespace MayaChangeLanguage
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            if (System.IO.File.Exists("Updater.exe"))
            {
                try
                {
                    bool isConsoleMode = Environment.GetCommandLineArgs().Length > 1;
                    string Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName).ProductVersion;
                    int PID = System.Diagnostics.Process.GetCurrentProcess().Id;
                    System.Diagnostics.Process proc = System.Diagnostics.Process.Start("Updater.exe", string.Format("{0} {1} {2} {3} {4}", "/Uri:http://www.selvora.com/Tools/MayaChangeLanguage/Update.php?version=" + Version, "/Version:" + Version, "/PID:" + PID, "/UpdateInterval:1", "/SleepTime:5000"));
                    // Any command-line argument beyond the executable path counts as console mode.
                    // WaitForExit(0) then returns at once; otherwise -1 blocks until the updater
                    // exits, so the window appears only afterwards.
                    proc.WaitForExit(isConsoleMode ? 0 : -1);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.ToString(), "Exception", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }

            base.OnStartup(e);
        }
    }
}
