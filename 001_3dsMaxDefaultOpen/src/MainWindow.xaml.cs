/*
 * Finds installed 3ds Max versions in the machine-wide registry and makes the chosen one the
 * current user's program for opening .max files. Window_Loaded fills comboBoxVer with one item per
 * version, holding the subkey name as Content and the install folder as Tag. buttonOK_Click reads
 * the Tag of the selected item to build the open command. Both handlers show any exception in a
 * message box rather than letting it escape.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace _3dsMaxDefaultOpen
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
            // Appends the running executable's product version to the window title.
            Title += FileVersionInfo.GetVersionInfo(Process.GetCurrentProcess().MainModule.FileName).ProductVersion;

            try
            {
                // RegistryView.Default follows the process bitness, so a 32-bit build reads the
                // redirected 32-bit view.
                RegistryKey hKLM_SOFTWARE_Autodesk_3dsMax = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default).OpenSubKey(@"SOFTWARE\Autodesk\3dsMax");
                if (hKLM_SOFTWARE_Autodesk_3dsMax != null)
                {
                    foreach (string Name in hKLM_SOFTWARE_Autodesk_3dsMax.GetSubKeyNames())
                    {
                        // The "" default turns a missing Installdir value into an empty string
                        // rather than null.
                        string Installdir = hKLM_SOFTWARE_Autodesk_3dsMax.OpenSubKey(Name).GetValue("Installdir", "").ToString();
                        // Only entries whose folder really holds 3dsmax.exe are offered.
                        if (string.IsNullOrWhiteSpace(Installdir) || !File.Exists(Path.Combine(Installdir, "3dsmax.exe"))) continue;
                        comboBoxVer.Items.Add(new ComboBoxItem()
                        {
                            Content = Name,
                            Tag = Installdir,
                        });
                    }
                }

                // Hiding OK when nothing was found, and otherwise selecting the first item, keeps
                // buttonOK_Click from seeing a null SelectedItem.
                if (comboBoxVer.Items.Count == 0)
                {
                    buttonOK.Visibility = Visibility.Collapsed;
                }
                else
                {
                    textBlockNoMax.Visibility = Visibility.Collapsed;
                    comboBoxVer.SelectedIndex = 0;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "异常", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Windows 锁定了 UserChoice 子项，无写入权限时先用 SetACL 取得权限。
                string FileExts = @"Software\Microsoft\Windows\CurrentVersion\Explorer\FileExts\.max";
                // A null result (key missing) compares unequal to false, so SetACL runs only on an
                // explicit false. If SetACL then fails, nothing is changed.
                if (Commands.IsWriteReg(RegistryHive.CurrentUser, RegistryView.Default, FileExts) == false &&
                    !Commands.RegSetACL(RegistryHive.CurrentUser, RegistryView.Default, @"HKEY_CURRENT_USER\" + FileExts))
                    return;
                // Passing false avoids an exception when UserChoice is absent.
                Registry.CurrentUser.DeleteSubKeyTree(FileExts + @"\UserChoice", false);

                // "3dsmax" must match the class key name written on the next line.
                using (var key = Registry.CurrentUser.CreateSubKey(@"Software\Classes\.max")) key.SetValue("", "3dsmax");
                // With Tag D:\Max the value becomes "D:\Max\3dsmax.exe" "%1". The quotes keep
                // paths with spaces whole, and %1 receives the opened file.
                using (var key = Registry.CurrentUser.CreateSubKey(@"Software\Classes\3dsmax\shell\open\command")) key.SetValue("", "\"" + Path.Combine(((ComboBoxItem)comboBoxVer.SelectedItem).Tag.ToString(), "3dsmax.exe") + "\" \"%1\"");

                MessageBox.Show("设置完成", "提示", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "异常", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
