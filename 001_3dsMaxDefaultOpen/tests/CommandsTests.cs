/*
 * Checks that Commands.IsWriteReg returns true for a writable key it just built and null for a
 * missing key.
 */
using Microsoft.Win32;
using Xunit;

namespace _3dsMaxDefaultOpen.Tests
{
    public class CommandsTests
    {
        [Fact]
        public void IsWriteReg_WritableKeyIsTrue_MissingKeyIsNull()
        {
            const string name = @"Software\3dsMaxDefaultOpen.Tests";
            // The scratch tree is removed before and after, so every run starts clean.
            Registry.CurrentUser.DeleteSubKeyTree(name, false);
            try
            {
                // The nested UserChoice\Child copies the FileExts layout.
                Registry.CurrentUser.CreateSubKey(name + @"\UserChoice\Child").Close();

                Assert.True(Commands.IsWriteReg(RegistryHive.CurrentUser, RegistryView.Default, name));
                Assert.Null(Commands.IsWriteReg(RegistryHive.CurrentUser, RegistryView.Default, name + @"\Missing"));
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(name, false);
            }
        }
    }
}
