namespace Plugin
{
    /// <summary>
    /// These are const values, so assemblies that use them copy the values when built and must be
    /// rebuilt after a change.
    /// </summary>
    public static class Consts
    {
        /// <summary>
        /// Id плагина в iiko.
        /// </summary>
        public const int PluginLicenseModuleId = 0;

        public const string SentryDsn = "https://SENTRY_PUBLIC_KEY@sentry.example/1";

        public const string ElkUrl = "https://logs.example";

        public const string ReleaseVersion = "1.1.0.641192509";
        public const string ReleaseType = "dev";
        public const string ProjectName = "iiko-Fps";
        public const string SourceName = "plugin";

        /// <summary>
        /// Plugin name for logs and etc...
        /// </summary>
        public const string PluginName = "FpsPlugin";

        /// <summary>
        /// Пин пользователя для входа.
        /// </summary>
        public const string IikoUserPin = "PLUGIN_USER_PIN";

        /// <summary>
        /// FpsTypeName is matched as a substring, so a payment type named like FpsOfflineTypeName
        /// also matches.
        /// </summary>
        public const string FpsTypeKey = "new_pay_key";
        public const string FpsTypeName = "NewPay";

        public const string FpsOfflineTypeKey = "new_pay_offline_key";
        public const string FpsOfflineTypeName = "NewPayOffline";
    }
}
