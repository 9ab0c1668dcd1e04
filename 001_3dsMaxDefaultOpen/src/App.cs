/*
 * Before normal WPF startup, runs an updater found in the working directory, passing it this
 * program's product version and process ID, and may wait for it to finish.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Windows;

namespace _3dsMaxDefaultOpen
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            if (File.Exists("Updater.exe"))
            {
                try
                {
                    // Command-line args include the exe path, so a count above one means the user
                    // passed arguments: then the wait is 0 and returns at once; otherwise -1 waits
                    // until the updater exits.
                    Process.Start("Updater.exe", "/Uri:" + "http://updates.example/Tools/3dsMaxDefaultOpen/Update.php?version=" + FileVersionInfo.GetVersionInfo(Process.GetCurrentProcess().MainModule.FileName).ProductVersion + " /Version:" + FileVersionInfo.GetVersionInfo(Process.GetCurrentProcess().MainModule.FileName).ProductVersion + " /PID:" +
                        Process.GetCurrentProcess().Id + " /UpdateInterval:1 /SleepTime:5000").WaitForExit(Environment.GetCommandLineArgs().Length > 1 ? 0 : -1);
                }
                catch (Exception ex)
                {
                    // A failed launch is only reported, so startup still continues.
                    MessageBox.Show(ex.ToString(), "Exception", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            base.OnStartup(e);
        }
    }
}
