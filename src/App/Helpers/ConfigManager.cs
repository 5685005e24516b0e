/*
 * Reads and writes the plug-in's JSON settings files in the directory from
 * Integration.GetDataStorageDirectoryPath. Load deserializes an existing file. When the file is
 * missing, Load creates a default instance, writes it out at once and returns it, so later starts
 * read the same defaults, such as the generated machine token.
 */
using System.IO;
using Plugin.App.Extensions;
using Plugin.App.Models;

namespace Plugin.App.Helpers
{
    public static class ConfigManager
    {
        private const string FpsConfigFileName = "FpsConfig.json";
        private const string PluginConfigFileName = "PluginConfig.json";

        public static FpsConfig FpsConfigLoad() => Load<FpsConfig>(FpsConfigFileName);

        public static PluginConfig PluginConfigLoad() => Load<PluginConfig>(PluginConfigFileName);

        public static void FpsConfigSave(IFpsConfig config) => Save(FpsConfigFileName, config);

        // Нет файла - пишем настройки по умолчанию и работаем с ними.
        private static T Load<T>(string fileName) where T : class, new()
        {
            var path = PathOf(fileName);
            if (File.Exists(path))
                return File.ReadAllText(path).GetObjectFromJson<T>();

            var config = new T();
            Save(fileName, config);
            return config;
        }

        /// <summary>
        /// Overwrites the whole file with the serialized object.
        /// </summary>
        private static void Save(string fileName, object config) => File.WriteAllText(PathOf(fileName), config.ToJson());

        private static string PathOf(string fileName) =>
            Path.Combine(PluginContext.Integration.GetDataStorageDirectoryPath(), fileName);
    }
}
