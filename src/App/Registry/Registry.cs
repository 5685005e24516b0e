/*
 * Reads Windows registry values and writes the plug-in's own values under HKLM\SOFTWARE\FpsPlugin.
 */
using Microsoft.Win32;

namespace Plugin.App.Registry
{
    public class Registry : IRegistry
    {
        /// <summary>
        /// Ключ плагина в HKLM
        /// </summary>
        private const string PluginKey = @"SOFTWARE\FpsPlugin";

        public object ReadRegistryValue(string key, object value)
        {
            // A key starting with HKEY_ is a full path that includes its root hive; otherwise it
            // is a subkey of HKLM in the default view. A missing key or value gives null in both
            // cases.
            if (key.StartsWith("HKEY_"))
                return Microsoft.Win32.Registry.GetValue(key, value?.ToString(), null);

            using (var registryKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default).OpenSubKey(key))
                return registryKey?.GetValue(value?.ToString());
        }

        public string ReadRegistryValue(string key, string value) => ReadRegistryValue(key, (object)value)?.ToString();

        public void WriteRegistryValue(string key, object value, RegistryValueKind kind)
        {
            // Writes always go to the plug-in key, which is created if missing; here the key
            // argument is the value name.
            using (var registryKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default).CreateSubKey(PluginKey))
                registryKey.SetValue(key, value, kind);
        }

        public void WriteRegistryValue(string key, string value) => WriteRegistryValue(key, value, RegistryValueKind.String);
    }
}
