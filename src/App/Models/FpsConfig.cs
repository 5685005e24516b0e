/*
 * NewPay connection and payment settings, with the defaults that a new instance gets when no
 * config file exists yet.
 */
using System;

namespace Plugin.App.Models
{
    public class FpsConfig : IFpsConfig
    {
        /// <summary>
        /// Each new instance gets a new GUID as 32 hex digits without hyphens, which ConfigManager
        /// saves on first load so it persists.
        /// </summary>
        public string MachineToken { get; set; } = Guid.NewGuid().ToString("N");
        public string Server { get; set; } = "http://127.0.0.1:5080/";
        public string ApiKey { get; set; } = string.Empty;
        public string UserToken { get; set; } = string.Empty;
        public int PayLifetimeInSecond { get; set; } = 300;
        public bool ManualPayment { get; set; }
        public bool? EnabledLogo { get; set; }
        public bool? UseVoiceTemplate { get; set; }
        public string PosKey { get; set; } = string.Empty;
    }
}
