namespace Plugin.App.Models
{
    /// <summary>
    /// Plugin-wide settings, kept separate from the FPS settings in IFpsConfig.
    /// </summary>
    public interface IPluginConfig
    {
        /// <summary>
        /// Ссылка для скачивания обновление 
        /// </summary>
        string UpdateServer { get; set; }

        /// <summary>
        /// Написать лог для расширение
        /// </summary>
        bool IsEnabledExtendedLogging { get; set; }
    }
}
