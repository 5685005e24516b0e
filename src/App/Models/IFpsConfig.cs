/*
 * Settings contract holding server, key and token strings, a payment lifetime in seconds and
 * flags. Every member is writable except UseVoiceTemplate, and two flags are nullable.
 */
namespace Plugin.App.Models
{
    public interface IFpsConfig
    {
        string MachineToken { get; set; }
        string Server { get; set; }
        string ApiKey { get; set; }
        string UserToken { get; set; }
        int PayLifetimeInSecond { get; set; }
        bool ManualPayment { get; set; }
        bool? EnabledLogo { get; set; }
        bool? UseVoiceTemplate { get; }
        string PosKey { get; set; }
    }
}
