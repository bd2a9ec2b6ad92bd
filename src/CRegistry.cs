/*
 * Reads and writes the tool's values under HKEY_LOCAL_MACHINE\SOFTWARE\TorvoTec\Update Tool. A
 * KeyPath of "" names that key itself; any other KeyPath names a subkey of it.
 */
using Microsoft.Win32;

namespace TorvoTec
{
    static class CRegistry
    {
        private const string ToolKey = @"SOFTWARE\TorvoTec\Update Tool";

        private static string FullPath(string KeyPath)
        {
            return KeyPath == "" ? ToolKey : ToolKey + "\\" + KeyPath;
        }

        /// <summary>
        /// Creates the key when absent. A value given with the String kind is stored as its text,
        /// so a bool reads back as "True" or "False".
        /// </summary>
        public static bool SetKeyValue(string KeyPath, string KeyName, object KeyValue, RegistryValueKind Kind)
        {
            if (Kind == RegistryValueKind.String)
            {
                KeyValue = KeyValue.ToString();
            }
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(FullPath(KeyPath)))
            {
                key.SetValue(KeyName, KeyValue, Kind);
            }
            return true;
        }

        public static bool IsKeyExist(string KeyPath)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(FullPath(KeyPath)))
            {
                return key != null;
            }
        }

        /// <summary>
        /// Removes the key with all its values and subkeys.
        /// </summary>
        public static void DeleteAllKey(string KeyPath)
        {
            Registry.LocalMachine.DeleteSubKeyTree(FullPath(KeyPath), false);
        }
    }
}
