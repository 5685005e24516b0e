/*
 * Every minute, retries the NewPay returns and cancels queued in
 * PluginContext.NewPayRequestCacheQueue. Initialize starts the timer and pushes its subscription
 * onto the caller's stack, so disposing the entries of that stack stops it.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using FpsRestClients.Models;
using Plugin.App.Enums;

namespace Plugin.App.Workers
{
    public static class Workers
    {
        private static readonly TimeSpan NewPayRequestsPeriod = TimeSpan.FromMinutes(1);

        public static void Initialize(Stack<IDisposable> subscriptions)
        {
            // Observable.Interval fires first one period after subscribing and ticks on a
            // background thread.
            subscriptions.Push(Observable.Interval(NewPayRequestsPeriod).Subscribe(_ => SendNewPayRequests()));
        }

        /// <summary>
        /// Отправляет отложенные возвраты и отмены; запрос остаётся в очереди, пока сервер NewPay недоступен
        /// </summary>
        public static void SendNewPayRequests()
        {
            try
            {
                var queue = PluginContext.NewPayRequestCacheQueue;
                var client = PluginContext.PaymentRestClient;
                while (queue.TryDequeue(out var request))
                {
                    var response = request.Type == NewPayRequestType.Return ? client.Return(request.SaleToken) : client.Cancel();
                    // An Error code together with CodeError Ok counts as the server being out of
                    // reach. The request goes back into the queue and this run stops, so it is
                    // tried again at the next tick. Any other response is logged and the request
                    // is dropped.
                    if (response.Code == FpsResponseCode.Error && response.CodeError == FpsResponseCodeError.Ok)
                    {
                        queue.Enqueue(request);
                        PluginContext.Logger.Warning("NewPay недоступен, {Type} {SaleToken} отложен: {Error}", request.Type, request.SaleToken, response.Error);
                        return;
                    }

                    PluginContext.Logger.Information("NewPay {Type} {SaleToken}: [{CodeError}] {Error}", request.Type, request.SaleToken, (int)response.CodeError, response.Error);
                }
            }
            catch (Exception e)
            {
                // An exception ends this run; requests still queued wait for the next tick.
                PluginContext.Logger.Error(e, e.Message);
            }
        }
    }
}
