using Microsoft.Win32;

namespace Plugin.App.Registry
{
    /// <summary>
    /// Обёртка для работы с реестром
    /// </summary>
    public interface IRegistry
    {
        /// <summary>
        /// Чтение из реестра
        /// </summary>
        /// <param name="key">Этот параметр должен содержать полный путь или subKey</param>
        /// <param name="value">Этот параметр содержит имя считываемого параметра</param>
        /// <returns></returns>
        object ReadRegistryValue(string key, object value);

        /// <summary>
        /// Чтение из реестра
        /// </summary>
        /// <param name="key">Этот параметр должен содержать полный путь или subKey</param>
        /// <param name="value">Этот параметр содержит имя считываемого параметра</param>
        /// <returns></returns>
        string ReadRegistryValue(string key, string value);

        /// <summary>
        /// Запись в реестр
        /// </summary>
        /// <param name="key">Содержит полный путь или subKey параметра</param>
        /// <param name="value">Содержит имя пишущегося параметра</param>
        /// <param name="kind">Содержит тип типа параметра</param>
        void WriteRegistryValue(string key, object value, RegistryValueKind kind);

        /// <summary>
        /// Запись в реестр
        /// </summary>
        /// <param name="key">Содержит полный путь или subKey параметра</param>
        /// <param name="value">Содержит имя пишущегося параметра</param>
        void WriteRegistryValue(string key, string value);
    }
}
