/*
 * Lets the user choose a UI language for installs found in the registry, either storing it in the
 * MAYA_UI_LANGUAGE environment variable or launching one install with it set. On load the window
 * stays hidden while it fills the version list, and each item carries its install folder in Tag
 * for the run and reset handlers. Valid /Maya= and /MAYA_UI_LANGUAGE= arguments launch that
 * version and exit without showing the window; otherwise it shows itself. When a machine-wide
 * write throws SecurityException, the handlers relaunch this executable elevated.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Security;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Microsoft.VisualBasic.FileIO;
using Microsoft.Win32;

namespace MayaChangeLanguage
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Title += FileVersionInfo.GetVersionInfo(Process.GetCurrentProcess().MainModule.FileName).ProductVersion;

            // Hidden so a command-line launch finishes without the window appearing; it is shown
            // again only in the interactive branch.
            this.Hide();

            try
            {
                RegistryKey hKLM_SOFTWARE_Autodesk_Maya = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default).OpenSubKey(@"SOFTWARE\Autodesk\Maya");
                if (hKLM_SOFTWARE_Autodesk_Maya != null)
                {
                    // Each subkey name becomes the item text. A key is skipped if it lacks
                    // Setup\InstallPath, or if its install location is blank or missing on disk.
                    foreach (string Name in hKLM_SOFTWARE_Autodesk_Maya.GetSubKeyNames())
                    {
                        RegistryKey hKLM_SOFTWARE_Autodesk_Maya_X = hKLM_SOFTWARE_Autodesk_Maya.OpenSubKey(Name);
                        RegistryKey hKLM_SOFTWARE_Autodesk_Maya_X_Setup_InstallPath = hKLM_SOFTWARE_Autodesk_Maya_X.OpenSubKey(@"Setup\InstallPath");
                        if (hKLM_SOFTWARE_Autodesk_Maya_X_Setup_InstallPath == null) continue;
                        string MAYA_INSTALL_LOCATION = hKLM_SOFTWARE_Autodesk_Maya_X_Setup_InstallPath.GetValue("MAYA_INSTALL_LOCATION", "").ToString();
                        if (string.IsNullOrWhiteSpace(MAYA_INSTALL_LOCATION) || !Directory.Exists(MAYA_INSTALL_LOCATION)) continue;
                        comboBoxVer.Items.Add(new ComboBoxItem()
                        {
                            Content = Name,
                            Tag = MAYA_INSTALL_LOCATION,
                        });
                    }
                }

                // A count of exactly one is treated as no install having been added, so the action
                // buttons collapse; otherwise the no-install notice is hidden.
                if (comboBoxVer.Items.Count == 1)
                {
                    buttonOK.Visibility = buttonReset.Visibility = buttonRun.Visibility = Visibility.Collapsed;
                }
                else
                {
                    textBlockNoMaya.Visibility = Visibility.Collapsed;
                }

                // Preselects the language already in effect; if the variable is unset or holds any
                // other code, the default selection stays.
                string strLang = Environment.GetEnvironmentVariable("MAYA_UI_LANGUAGE");
                if (strLang != null)
                {
                    if (strLang.Equals("zh_CN", StringComparison.OrdinalIgnoreCase))
                    {
                        comboBoxLang.SelectedIndex = 0;
                    }
                    else if (strLang.Equals("ja_JP", StringComparison.OrdinalIgnoreCase))
                    {
                        comboBoxLang.SelectedIndex = 1;
                    }
                    else if (strLang.Equals("en_US", StringComparison.OrdinalIgnoreCase))
                    {
                        comboBoxLang.SelectedIndex = 2;
                    }
                }

                // Removal runs after preselection, so the indexes 0 to 2 above refer to the full
                // list. A zh-CN UI culture drops the second item, and ja-JP drops the first.
                if (Thread.CurrentThread.CurrentUICulture.Name == "zh-CN")
                    comboBoxLang.Items.RemoveAt(1);
                else if (Thread.CurrentThread.CurrentUICulture.Name == "ja-JP")
                    comboBoxLang.Items.RemoveAt(0);

                string Maya = string.Empty;
                string Lang = string.Empty;
                // The first argument is the executable path and matches neither prefix. A later
                // duplicate overwrites an earlier one. Stripping 6 and 18 characters turns
                // /Maya=2018 into 2018 and /MAYA_UI_LANGUAGE=en_US into en_US.
                foreach (string item in Environment.GetCommandLineArgs())
                    if (item.StartsWith("/Maya=", StringComparison.OrdinalIgnoreCase))
                        Maya = item.Remove(0, 6).Trim();
                    else if (item.StartsWith("/MAYA_UI_LANGUAGE=", StringComparison.OrdinalIgnoreCase))
                        Lang = item.Remove(0, 18).Trim();

                // Only a four-character version with a five-character language code takes the
                // direct-launch path; anything else shows the window.
                if (!string.IsNullOrWhiteSpace(Maya) && Maya.Length == 4 &&
                    !string.IsNullOrWhiteSpace(Lang) && Lang.Length == 5)
                {
                    // Set at process scope, so the started program inherits it and no user or
                    // machine setting changes.
                    Environment.SetEnvironmentVariable("MAYA_UI_LANGUAGE", Lang, EnvironmentVariableTarget.Process);
                    bool launch = false;
                    // Compares item text exactly and tries only the first match. If nothing
                    // matches or the executable is missing, launch stays false and the warning
                    // appears.
                    foreach (ComboBoxItem item in comboBoxVer.Items)
                        if (item.Content.ToString() == Maya)
                        {
                            if (File.Exists(item.Tag.ToString() + "\\bin\\maya.exe"))
                            {
                                launch = true;
                                // Waits at most five seconds, then carries on whether or not the
                                // program is still running.
                                Process.Start(item.Tag.ToString() + "\\bin\\maya.exe").WaitForExit(1000 * 5);
                            }
                            break;
                        }
                    if (!launch)
                    {
                        MessageBox.Show($"找不到启动程序，请确认 Maya {Maya} 已正确安装", "警告", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                    // Exits the process whether or not anything was launched, so the hidden window
                    // never appears.
                    Environment.Exit(0);
                }
                else
                {
                    this.Show();
                    this.WindowState = WindowState.Normal;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "异常", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            // Disabled while the write runs and re-enabled at the end, after success or any caught
            // exception.
            this.buttonOK.IsEnabled = false;
            try
            {
                // Scope index 0 writes machine-wide and any other index writes per-user. The value
                // written is the selected language item's ToolTip text.
                if (comboBoxUser.SelectedIndex == 0)
                    Environment.SetEnvironmentVariable("MAYA_UI_LANGUAGE", ((ComboBoxItem)comboBoxLang.SelectedItem).ToolTip.ToString(), EnvironmentVariableTarget.Machine);
                else
                    Environment.SetEnvironmentVariable("MAYA_UI_LANGUAGE", ((ComboBoxItem)comboBoxLang.SelectedItem).ToolTip.ToString(), EnvironmentVariableTarget.User);

                MessageBox.Show("修改完成，请重新打开 Maya", "提示", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (SecurityException)
            {
                try
                {
                    // The window minimizes, and a copy of this executable starts with the runas
                    // verb to ask for elevation. After waiting up to one second, this instance
                    // shuts down. If the request is refused or fails, the window is restored and
                    // the error is shown.
                    this.WindowState = WindowState.Minimized;
                    ProcessStartInfo proc = new ProcessStartInfo(Process.GetCurrentProcess().MainModule.FileName);
                    proc.Verb = "runas";
                    proc.ErrorDialog = true;
                    Process.Start(proc).WaitForExit(1000);
                    Application.Current.Shutdown();
                }
                catch (Exception ex)
                {
                    this.WindowState = WindowState.Normal;
                    MessageBox.Show(ex.Message, "异常", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "异常", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            this.buttonOK.IsEnabled = true;
        }

        private void buttonRun_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Index 0 is not treated as a version, so a one-off run needs a concrete install
                // chosen.
                if (comboBoxVer.SelectedIndex == 0)
                {
                    MessageBox.Show("临时打开需要选择 Maya 版本", "提示", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                this.buttonRun.IsEnabled = false;
                Environment.SetEnvironmentVariable("MAYA_UI_LANGUAGE", ((ComboBoxItem)comboBoxLang.SelectedItem).ToolTip.ToString(), EnvironmentVariableTarget.Process);
                // The selected item's Tag supplies the install folder. The language was set at
                // process scope just above, so only this launch sees it. The handler waits up to
                // five seconds before re-enabling the button.
                Process.Start(((ComboBoxItem)comboBoxVer.SelectedItem).Tag.ToString() + "\\bin\\maya.exe").WaitForExit(1000 * 5);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "异常", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            this.buttonRun.IsEnabled = true;
        }

        private void buttonReset_Click(object sender, RoutedEventArgs e)
        {
            this.buttonReset.IsEnabled = false;
            try
            {
                // The machine-wide clear comes first. If it throws SecurityException, the elevated
                // relaunch below runs before the per-user clear is reached.
                Environment.SetEnvironmentVariable("MAYA_UI_LANGUAGE", null, EnvironmentVariableTarget.Machine);
                Environment.SetEnvironmentVariable("MAYA_UI_LANGUAGE", null, EnvironmentVariableTarget.User);
                foreach (ComboBoxItem item in comboBoxVer.Items)
                {
                    // Items without a Tag carry no install folder and are skipped.
                    if (item.Tag == null) continue;
                    // Where an en_US folder exists under resources\l10n, it is renamed to zh_CN.
                    // Shell dialogs show progress and conflicts, and a user cancel is ignored
                    // rather than thrown.
                    if (Directory.Exists(item.Tag.ToString() + "\\resources\\l10n\\en_US"))
                        Microsoft.VisualBasic.FileIO.FileSystem.MoveDirectory(item.Tag.ToString() + "\\resources\\l10n\\en_US", item.Tag.ToString() + "\\resources\\l10n\\zh_CN", UIOption.AllDialogs, UICancelOption.DoNothing);
                }
                MessageBox.Show("已还原默认语言", "提示", MessageBoxButton.OK, MessageBoxImage.Information);
                comboBoxLang.SelectedIndex = 0;
            }
            catch (SecurityException)
            {
                try
                {
                    this.WindowState = WindowState.Minimized;
                    ProcessStartInfo proc = new ProcessStartInfo(Process.GetCurrentProcess().MainModule.FileName);
                    proc.Verb = "runas";
                    proc.ErrorDialog = true;
                    Process.Start(proc).WaitForExit(1000);
                    Application.Current.Shutdown();
                }
                catch (Exception ex)
                {
                    this.WindowState = WindowState.Normal;
                    MessageBox.Show(ex.Message, "异常", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "异常", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            this.buttonReset.IsEnabled = true;
        }
    }
}
