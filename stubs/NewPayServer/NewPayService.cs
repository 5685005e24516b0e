// Stand-in for the NewPay service: an HttpListener on 127.0.0.1 answering the routes of stubs/Fps,
// with sales and the account's POS in memory and each request printed. A sale stays unpaid until
// MarkPaid (a test's own call) or POST api/sales/{token}/pay (a person's) pays it; its socket watchers
// are told then.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace NewPayServer
{
    public sealed class NewPayService : IDisposable
    {
        private enum SaleStatus
        {
            Open,
            Paid,
            Cancelled,
            Returned
        }

        private sealed class Sale
        {
            public string Token;
            public string PosKey;
            public decimal Price;
            public DateTime ExpiresAt;
            public SaleStatus Status;
            public string AccessToken;
            public readonly List<WebSocket> Watchers = new List<WebSocket>();
            public bool IsOpen => Status == SaleStatus.Open && DateTime.UtcNow < ExpiresAt;
        }

        private sealed class Refusal : Exception
        {
            public Refusal(int code, string message) : base(message)
            {
                Code = code;
            }

            public int Code { get; }
        }

        private readonly HttpListener _listener = new HttpListener();
        private readonly IReadOnlyDictionary<string, string> _pos;
        private readonly Dictionary<string, Sale> _sales = new Dictionary<string, Sale>();
        private readonly TextWriter _log;

        public NewPayService(int port, IReadOnlyDictionary<string, string> pos, TextWriter log)
        {
            Url = $"http://127.0.0.1:{port}/";
            _pos = pos;
            _log = log;
            _listener.Prefixes.Add(Url);
        }

        public string Url { get; }

        public void Start()
        {
            _listener.Start();
            Task.Run(AcceptAsync);
        }

        public void Dispose()
        {
            _listener.Close();
        }

        public void MarkPaid(string saleToken)
        {
            Sale sale;
            lock (_sales)
            {
                sale = FindSale(saleToken);
                if (!sale.IsOpen)
                    throw new Refusal(409, "Продажа не ожидает оплаты");
                sale.Status = SaleStatus.Paid;
            }
            Notify(sale);
        }

        private async Task AcceptAsync()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception) when (!_listener.IsListening)
                {
                    return;
                }
                _ = Task.Run(() => HandleAsync(context));
            }
        }

        private async Task HandleAsync(HttpListenerContext context)
        {
            var request = context.Request;
            var path = request.Url.AbsolutePath.Trim('/');
            if (path == "ws" && request.IsWebSocketRequest)
            {
                _log.WriteLine($"{request.HttpMethod} /{path}");
                await WatchAsync((await context.AcceptWebSocketAsync(null)).WebSocket, request.QueryString["accessToken"]);
                return;
            }

            object answer;
            try
            {
                if (string.IsNullOrEmpty(request.Headers["X-Api-Key"]) || string.IsNullOrEmpty(request.Headers["X-User-Token"]))
                    throw new Refusal(401, "Нет ключа API или токена пользователя");
                string body;
                using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                    body = reader.ReadToEnd();
                answer = Route(request.HttpMethod, path.Split('/'), string.IsNullOrEmpty(body) ? new JObject() : JObject.Parse(body));
            }
            catch (Refusal refusal)
            {
                answer = new { CodeError = refusal.Code, Error = refusal.Message };
            }
            catch (JsonException e)
            {
                answer = new { CodeError = 400, Error = e.Message };
            }

            var json = JsonConvert.SerializeObject(answer);
            _log.WriteLine($"{request.HttpMethod} /{path} -> {json}");
            var bytes = Encoding.UTF8.GetBytes(json);
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private object Route(string method, string[] route, JObject body)
        {
            switch (method, route.Length, route[0])
            {
                case ("GET", 2, "api") when route[1] == "pos":
                    return new { Pos = _pos.Select(p => new { Key = p.Key, Name = p.Value }) };
                case ("POST", 2, "api") when route[1] == "sales":
                    return Create((string)body["PosKey"], (decimal?)body["Price"] ?? 0m, (int?)body["Lifetime"] ?? 0);
                case ("POST", 4, "api") when route[1] == "pos" && route[3] == "cancel":
                    lock (_sales)
                    {
                        var sale = _sales.Values.FirstOrDefault(s => s.PosKey == route[2] && s.IsOpen)
                            ?? throw new Refusal(404, "Нет открытой продажи на кассе");
                        sale.Status = SaleStatus.Cancelled;
                    }
                    return new { };
                case ("GET", 3, "api") when route[1] == "sales":
                    lock (_sales)
                        return new { Result = FindSale(route[2]).Status == SaleStatus.Paid };
                case ("POST", 4, "api") when route[1] == "sales" && route[3] == "return":
                    lock (_sales)
                    {
                        var sale = FindSale(route[2]);
                        if (sale.Status != SaleStatus.Paid)
                            throw new Refusal(409, "Продажа не оплачена");
                        sale.Status = SaleStatus.Returned;
                    }
                    return new { };
                case ("POST", 4, "api") when route[1] == "sales" && route[3] == "pay":
                    MarkPaid(route[2]);
                    return new { };
                default:
                    throw new Refusal(404, "Нет такого метода");
            }
        }

        private object Create(string posKey, decimal price, int lifetime)
        {
            if (posKey == null || !_pos.ContainsKey(posKey))
                throw new Refusal(404, "Касса не найдена");
            if (price <= 0m)
                throw new Refusal(400, "Сумма должна быть больше нуля");

            var sale = new Sale
            {
                Token = Guid.NewGuid().ToString("N"),
                PosKey = posKey,
                Price = price,
                ExpiresAt = DateTime.UtcNow.AddSeconds(lifetime),
                AccessToken = Guid.NewGuid().ToString("N")
            };
            lock (_sales)
                _sales.Add(sale.Token, sale);

            return new
            {
                SaleToken = sale.Token,
                QrKey = $"{Url}api/sales/{sale.Token}/pay",
                DataSocket = new { SocketServer = $"ws://127.0.0.1:{new Uri(Url).Port}/ws", AccessToken = sale.AccessToken }
            };
        }

        private Sale FindSale(string saleToken)
        {
            return _sales.TryGetValue(saleToken, out var sale) ? sale : throw new Refusal(404, "Продажа не найдена");
        }

        private async Task WatchAsync(WebSocket socket, string accessToken)
        {
            var buffer = new byte[4096];
            try
            {
                while (socket.State == WebSocketState.Open)
                {
                    var result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                    if (result.MessageType == WebSocketMessageType.Close)
                        break;
                    var saleToken = (string)JObject.Parse(Encoding.UTF8.GetString(buffer, 0, result.Count))["SaleToken"];
                    Sale sale;
                    lock (_sales)
                    {
                        if (saleToken == null || !_sales.TryGetValue(saleToken, out sale) || sale.AccessToken != accessToken)
                            continue;
                        sale.Watchers.Add(socket);
                    }
                    _log.WriteLine($"socket watches {saleToken}");
                    if (sale.Status == SaleStatus.Paid)
                        Notify(sale);
                }
            }
            catch (Exception e) when (e is WebSocketException || e is JsonException)
            {
                _log.WriteLine($"socket: {e.Message}");
            }
            lock (_sales)
                foreach (var sale in _sales.Values)
                    sale.Watchers.Remove(socket);
        }

        private void Notify(Sale sale)
        {
            var message = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new
            {
                Result = true,
                SaleToken = sale.Token,
                DataPay = new { TotalCost = sale.Price }
            }));
            List<WebSocket> watchers;
            lock (_sales)
                watchers = sale.Watchers.ToList();
            foreach (var watcher in watchers)
            {
                try
                {
                    watcher.SendAsync(new ArraySegment<byte>(message), WebSocketMessageType.Text, true, CancellationToken.None).Wait();
                }
                catch (AggregateException e)
                {
                    _log.WriteLine($"socket: {e.InnerException?.Message}");
                }
            }
        }
    }
}
