// Stand-in for the maker's FpsSocketClients: a ClientWebSocket to the socket server that NewPay gives
// with a sale. SendPayment subscribes to a sale; the server's messages become PaymentEvent. When the link
// drops it raises DisconnectedEvent and reconnects, ReconnectedEvent when it is back, ErrorEvent when it
// gives up.
using System;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using FpsSocketClients.Models;
using Newtonsoft.Json;
using Serilog;

namespace FpsSocketClients.Payment
{
    public class FpsPaymentSocketClient : IDisposable
    {
        private const int MaxReconnectAttempts = 5;
        private static readonly TimeSpan ReconnectDelay = TimeSpan.FromSeconds(3);

        private readonly ILogger _logger;
        private readonly Uri _uri;
        private readonly CancellationTokenSource _cancellation = new CancellationTokenSource();
        private readonly SemaphoreSlim _sendLock = new SemaphoreSlim(1, 1);
        private ClientWebSocket _socket;

        public FpsPaymentSocketClient(ILogger logger, string socketServer, string accessToken)
        {
            _logger = logger;
            _uri = new Uri($"{socketServer}?accessToken={Uri.EscapeDataString(accessToken ?? "")}");
        }

        public Action<PaymentMessage> PaymentEvent { get; set; }
        public Action ErrorEvent { get; set; }
        public Action DisconnectedEvent { get; set; }
        public Action ReconnectedEvent { get; set; }
        public Action ConnectedEvent { get; set; }

        public void Connect()
        {
            Task.Run(RunAsync);
        }

        public void SendPayment(string saleToken)
        {
            var socket = _socket;
            if (socket == null)
                return;
            var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { SaleToken = saleToken }));
            _sendLock.Wait();
            try
            {
                socket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, _cancellation.Token).GetAwaiter().GetResult();
            }
            catch (Exception e) when (e is WebSocketException || e is OperationCanceledException || e is ObjectDisposedException)
            {
                _logger.Warning("NewPay socket: payment not sent: {Error}", e.Message);
            }
            finally
            {
                _sendLock.Release();
            }
        }

        private async Task RunAsync()
        {
            var attempts = 0;
            var wasConnected = false;
            while (!_cancellation.IsCancellationRequested)
            {
                try
                {
                    using (var socket = new ClientWebSocket())
                    {
                        await socket.ConnectAsync(_uri, _cancellation.Token);
                        _socket = socket;
                        attempts = 0;
                        (wasConnected ? ReconnectedEvent : ConnectedEvent)?.Invoke();
                        wasConnected = true;
                        await ReceiveAsync(socket);
                    }
                }
                catch (Exception e) when (!_cancellation.IsCancellationRequested)
                {
                    _logger.Warning("NewPay socket: {Error}", e.Message);
                }
                catch (Exception)
                {
                    return;
                }
                finally
                {
                    _socket = null;
                }

                if (_cancellation.IsCancellationRequested)
                    return;
                if (++attempts > MaxReconnectAttempts)
                {
                    ErrorEvent?.Invoke();
                    return;
                }
                DisconnectedEvent?.Invoke();
                await Task.Delay(ReconnectDelay);
            }
        }

        private async Task ReceiveAsync(ClientWebSocket socket)
        {
            var buffer = new byte[4096];
            while (socket.State == WebSocketState.Open)
            {
                using (var message = new MemoryStream())
                {
                    WebSocketReceiveResult result;
                    do
                    {
                        result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), _cancellation.Token);
                        if (result.MessageType == WebSocketMessageType.Close)
                            return;
                        message.Write(buffer, 0, result.Count);
                    }
                    while (!result.EndOfMessage);

                    var payment = JsonConvert.DeserializeObject<PaymentMessage>(Encoding.UTF8.GetString(message.ToArray()));
                    if (payment != null)
                        PaymentEvent?.Invoke(payment);
                }
            }
        }

        public void Dispose()
        {
            _cancellation.Cancel();
            _socket?.Abort();
        }
    }
}
