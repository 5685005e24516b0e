/*
 * Plug-in-wide settings; the defaults are no update server and extended logging off.
 */
namespace Plugin.App.Models
{
    public class PluginConfig : IPluginConfig
    {
        public string UpdateServer { get; set; } = string.Empty;
        public bool IsEnabledExtendedLogging { get; set; }
    }
}
