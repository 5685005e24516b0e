// Stand-in for the maker's FpsRestClients: JSON over HTTP to FpsSettings.Server, authenticated by the
// X-Api-Key and X-User-Token headers. Every call returns a response: Code Ok on success; Code Error with
// the server's CodeError and Error when it refuses; Code Error, CodeError Ok and the reason when the
// server cannot be reached or answers something unreadable.
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using FpsRestClients.Models;
using Newtonsoft.Json;
using Serilog;

namespace FpsRestClients
{
    public abstract class FpsRestClient
    {
        private readonly ILogger _logger;

        protected FpsRestClient(ILogger logger, FpsSettings settings)
        {
            _logger = logger;
            Settings = settings;
        }

        protected FpsSettings Settings { get; }

        protected T Send<T>(string method, string route, object body = null) where T : FpsResponse, new()
        {
            try
            {
                using (var client = new WebClient { Encoding = Encoding.UTF8 })
                {
                    client.Headers["X-Api-Key"] = Settings.ApiKey ?? string.Empty;
                    client.Headers["X-User-Token"] = Settings.UserToken ?? string.Empty;
                    client.Headers[HttpRequestHeader.ContentType] = "application/json";
                    var uri = new Uri(Settings.Server, route);
                    var json = method == "GET"
                        ? client.DownloadString(uri)
                        : client.UploadString(uri, method, JsonConvert.SerializeObject(body ?? new object()));
                    var response = JsonConvert.DeserializeObject<T>(json) ?? throw new FormatException("Empty answer from NewPay.");
                    response.Code = response.CodeError == FpsResponseCodeError.Ok ? FpsResponseCode.Ok : FpsResponseCode.Error;
                    if (response.Code == FpsResponseCode.Error)
                        _logger.Warning("NewPay {Route}: [{CodeError}] {Error}", route, (int)response.CodeError, response.Error);
                    return response;
                }
            }
            catch (Exception e) when (e is WebException || e is JsonException || e is FormatException)
            {
                _logger.Warning("NewPay {Route} unreachable: {Error}", route, e.Message);
                return new T { Code = FpsResponseCode.Error, CodeError = FpsResponseCodeError.Ok, Error = e.Message };
            }
        }
    }
}

namespace FpsRestClients.Payment
{
    public interface IFpsPaymentRestClient
    {
        FpsCreateResponse Create(decimal price, List<OrderItem> items);
        FpsResponse Cancel();
        FpsResponse Return(string saleToken);
        FpsCheckResponse CheckPayment(string saleToken);
    }

    public class FpsPaymentRestClient : FpsRestClient, IFpsPaymentRestClient
    {
        public FpsPaymentRestClient(ILogger logger, FpsSettings settings) : base(logger, settings)
        {
        }

        public FpsCreateResponse Create(decimal price, List<OrderItem> items) =>
            Send<FpsCreateResponse>("POST", "api/sales", new { Settings.PosKey, Price = price, Lifetime = Settings.PayLifetimeInSecond, Items = items });

        public FpsResponse Cancel() => Send<FpsResponse>("POST", $"api/pos/{Uri.EscapeDataString(Settings.PosKey ?? "")}/cancel");

        public FpsResponse Return(string saleToken) => Send<FpsResponse>("POST", $"api/sales/{Uri.EscapeDataString(saleToken ?? "")}/return");

        public FpsCheckResponse CheckPayment(string saleToken) => Send<FpsCheckResponse>("GET", $"api/sales/{Uri.EscapeDataString(saleToken ?? "")}");
    }
}

namespace FpsRestClients.Pos
{
    public interface IFpsPosRestClient
    {
        FpsPosResponse GetPos();
    }

    public class FpsPosRestClient : FpsRestClient, IFpsPosRestClient
    {
        public FpsPosRestClient(ILogger logger, FpsSettings settings) : base(logger, settings)
        {
        }

        public FpsPosResponse GetPos() => Send<FpsPosResponse>("GET", "api/pos");
    }
}
