/*
 * Checks, against the real key under HKEY_LOCAL_MACHINE, that DeleteAllKey("") removes the tool
 * key with its values and subkeys, and that a later SetKeyValue recreates the key holding only the
 * new value.
 */
using Microsoft.Win32;
using Xunit;

namespace TorvoTec.Tests
{
    public class CRegistryTests
    {
        [Fact]
        public void DeleteAllKey_ThenSetKeyValue_LeavesOnlyNewValues()
        {
            try
            {
                // A value on the tool key and a value in a subkey are both seeded, so the check
                // covers removal of values and of subkeys.
                CRegistry.SetKeyValue("", "Stale", "1", RegistryValueKind.String);
                CRegistry.SetKeyValue("Sub", "Stale", "1", RegistryValueKind.String);
                Assert.True(CRegistry.IsKeyExist(""));

                // As WriteRegistry and the -f branch do.
                CRegistry.DeleteAllKey("");
                Assert.False(CRegistry.IsKeyExist("Sub"));
                // With the String kind, SetKeyValue stores the bool true as its text, which is why
                // the read below expects "True".
                Assert.True(CRegistry.SetKeyValue("", "UpdateFW", true, RegistryValueKind.String));

                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\TorvoTec\Update Tool"))
                {
                    Assert.Equal(new[] { "UpdateFW" }, key.GetValueNames());
                    Assert.Equal("True", key.GetValue("UpdateFW"));
                    Assert.Empty(key.GetSubKeyNames());
                }
            }
            finally
            {
                // Runs even when an assert fails, so no test key is left behind in the registry.
                CRegistry.DeleteAllKey("");
            }
        }
    }
}
