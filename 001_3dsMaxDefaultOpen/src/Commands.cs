/*
 * Checks and changes access rights on Windows registry keys. RegSetACL takes a path that starts
 * with the hive name. It first runs an external command-line tool to take ownership and grant
 * Everyone full control. Then it applies the same owner and rule through RegistrySecurity and
 * calls itself for each subkey. IsWriteReg takes a path relative to the hive. It probes
 * writability by creating and deleting a test value and a test subkey, then descends into subkeys
 * for a given number of layers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.IO;
using System.Windows.Interop;
using Microsoft.Win32;
using System.Security.AccessControl;
using System.Security.Principal;

namespace _3dsMaxDefaultOpen
{
    public static class Commands
    {
        /// <summary>
        /// 给指定注册表项设置访问权限。
        /// </summary>
        /// <param name="hKey">项级结构体（HKEY_CURRENT_USER等）。</param>
        /// <param name="view"></param>
        /// <param name="fullName">设置注册表项的全路径。HKEY_CURRENT_USER\\..</param>
        /// <param name="accountName">目标用户账户</param>
        /// <param name="issubkey">是否连子级注册表项一起设置。</param>
        public static bool RegSetACL(RegistryHive hKey, RegistryView view, string fullName, string accountName = "Administrators", bool issubkey = true)
        {
            try
            {
                // Only hive-rooted paths are accepted, and quotes are rejected because both values
                // are wrapped in double quotes inside the tool's argument string.
                if (!fullName.StartsWith("HKEY", StringComparison.OrdinalIgnoreCase)) return false;
                if (fullName.Contains("\"") || (accountName != null && accountName.Contains("\""))) return false;

                var processStartInfo = new System.Diagnostics.ProcessStartInfo()
                {
                    CreateNoWindow = true,
                    FileName = Environment.Is64BitOperatingSystem ? "SetACL64.exe" : "SetACL.exe",
                    Arguments = " -on \"" + fullName + "\" -ot reg -actn setowner -ownr \"n:" + accountName + "\"" + (issubkey ? " -rec yes" : ""),
                    LoadUserProfile = true,
                    UseShellExecute = true,
                    WorkingDirectory = Environment.CurrentDirectory,
                    WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden
                };

                // This runs the ownership step and waits for it to end; its exit code decides
                // which branch follows.
                var process = System.Diagnostics.Process.Start(processStartInfo);
                process.WaitForExit();
                if (process.ExitCode == 0)
                {
                    // The same start info is reused to add a full-control entry for Everyone that
                    // inherits to subkeys and values; a nonzero result here is shown but does not
                    // stop the method.
                    processStartInfo.Arguments = " -on \"" + fullName + "\" -ot reg -actn ace -ace \"n:Everyone;p:full;i:sc,so\"" + (issubkey ? " -rec yes" : "");
                    process = System.Diagnostics.Process.Start(processStartInfo);
                    process.WaitForExit();
                    if (process.ExitCode != 0) System.Windows.MessageBox.Show($"SetACL:{fullName}\r\nExitCode:{process.ExitCode}");
                }
                else if (process.ExitCode == 5)
                {
                    // Exit code 5 ends the method as success without the managed step or the
                    // subkey walk.
                    return true;
                }
                else if (process.ExitCode == 25)
                {
                    // Among the tool's exit codes, only 25 makes the method return false directly.
                    System.Windows.MessageBox.Show($"SetACL:{fullName}\r\nExitCode:{process.ExitCode}");
                    return false;
                }
                else
                {
                    // Any other code is reported, and the method still goes on to set permissions
                    // through the registry API.
                    System.Windows.MessageBox.Show($"SetACL:{fullName}\r\nExitCode:{process.ExitCode}");
                }

                using var baseKey = RegistryKey.OpenBaseKey(hKey, view);
                // This strips everything up to the first backslash, so
                // HKEY_CURRENT_USER\Software\A becomes Software\A; without a backslash IndexOf
                // gives -1 and nothing is removed.
                using var regKey = baseKey.OpenSubKey(fullName.Remove(0, fullName.IndexOf('\\') + 1), true);
                if (regKey == null) return false;
                var registrySecurity = new RegistrySecurity();
                IdentityReference account = new NTAccount(accountName);
                registrySecurity.SetOwner(account);
                // This rule inherits only to child keys (ContainerInherit), unlike the tool's
                // entry, which also covers objects.
                registrySecurity.AddAccessRule(new RegistryAccessRule("Everyone", RegistryRights.FullControl, InheritanceFlags.ContainerInherit, PropagationFlags.None, AccessControlType.Allow));//设置Everyone用户对此注册表项的完全控制权限
                regKey.SetAccessControl(registrySecurity);
                if (issubkey)
                {
                    var subKeys = regKey.GetSubKeyNames();
                    foreach (var item in subKeys)
                    {
                        // Each subkey gets a full recursive call, so the external tool runs again
                        // on it; the first subkey that fails stops the walk with false.
                        if (!Commands.RegSetACL(hKey, view, fullName + @"\" + item, accountName, true))
                        {
                            return false;
                        }
                    }
                }
                return true;
            }
            catch (System.ComponentModel.Win32Exception ee)
            {
                // Start failures of the external tool surface here as Win32Exception and are shown
                // with both error codes.
                System.Windows.MessageBox.Show($"{ee.Message}\r\nErrorCode:{ee.ErrorCode}\r\nNativeErrorCode:{ee.NativeErrorCode}");
                return false;
            }
            catch (Exception error)
            {
                System.Windows.MessageBox.Show("RegSetACL:" + fullName + "\r\n" + error.ToString(), "异常", MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }
        }

        /// <summary>
        /// 指示用户是否拥有写入权限。
        /// </summary>
        public static bool? IsWriteReg(RegistryHive hKey, RegistryView view, string name, int subLayers = 1)
        {
            try
            {
                using var baseKey = RegistryKey.OpenBaseKey(hKey, view);
                using var regKey = baseKey.OpenSubKey(name, true);
                // Null means the key could not be opened, so callers must handle three states
                // rather than a plain yes or no.
                if (regKey == null) return null;
                regKey.SetValue("TestValue", "TestValue");
                regKey.DeleteValue("TestValue");
                regKey.CreateSubKey("TestSubKey").Dispose();
                regKey.DeleteSubKey("TestSubKey");

                // subLayers limits depth: with the default 1, the key and its direct children are
                // probed, and the children receive 0, so they stop there.
                if (subLayers > 0)
                {
                    bool? value = null;
                    var subKeys = regKey.GetSubKeyNames();
                    foreach (var item in subKeys)
                    {
                        value = Commands.IsWriteReg(hKey, view, name + @"\" + item, subLayers - 1);
                        // A child that returns null does not fail the check; only false ends the
                        // loop early.
                        if (value == false) return false;//检查子项
                    }
                }
                return true;
            }
            catch
            {
                // Any exception during the probe, such as a denied write, is read as no write
                // access.
                return false;
            }
        }
    }
}
