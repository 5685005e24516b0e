// Stand-in for Serilog.Sinks.Http: WriteTo.Http(requestUri, queueLimitBytes) queues the events (no bound
// when queueLimitBytes is null) and posts them as a JSON array to requestUri from a background task.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Debugging;
using Serilog.Events;
using Serilog.Formatting.Json;

namespace Serilog
{
    public static class HttpSinkExtensions
    {
        public static LoggerConfiguration Http(this LoggerSinkConfiguration sinkConfiguration, string requestUri, long? queueLimitBytes)
        {
            return sinkConfiguration.Sink(new HttpSink(requestUri, queueLimitBytes));
        }
    }

    public sealed class HttpSink : ILogEventSink, IDisposable
    {
        private const int BatchSize = 100;

        private readonly JsonFormatter _formatter = new JsonFormatter(renderMessage: true);
        private readonly BlockingCollection<string> _queue = new BlockingCollection<string>();
        private readonly HttpClient _client = new HttpClient();
        private readonly string _requestUri;
        private readonly long? _queueLimitBytes;
        private long _queuedBytes;

        public HttpSink(string requestUri, long? queueLimitBytes)
        {
            _requestUri = requestUri;
            _queueLimitBytes = queueLimitBytes;
            Task.Factory.StartNew(Post, TaskCreationOptions.LongRunning);
        }

        public void Emit(LogEvent logEvent)
        {
            var writer = new StringWriter();
            _formatter.Format(logEvent, writer);
            var json = writer.ToString().TrimEnd();
            // This stub counts UTF-16 characters of each event's JSON against the limit, whereas
            // Serilog.Sinks.Http counts bytes.
            if (_queueLimitBytes.HasValue && Interlocked.Read(ref _queuedBytes) + json.Length > _queueLimitBytes.Value)
                return;
            Interlocked.Add(ref _queuedBytes, json.Length);
            _queue.TryAdd(json);
        }

        private void Post()
        {
            foreach (var first in _queue.GetConsumingEnumerable())
            {
                var batch = new List<string> { first };
                while (batch.Count < BatchSize && _queue.TryTake(out var next))
                    batch.Add(next);
                Interlocked.Add(ref _queuedBytes, -batch.Sum(json => (long)json.Length));
                try
                {
                    var content = new StringContent("[" + string.Join(",", batch) + "]", Encoding.UTF8, "application/json");
                    _client.PostAsync(_requestUri, content).GetAwaiter().GetResult().EnsureSuccessStatusCode();
                }
                catch (Exception e)
                {
                    // A failed batch is dropped after one SelfLog line, whereas Serilog.Sinks.Http
                    // keeps it and retries with backoff.
                    SelfLog.WriteLine("Http sink: {0}", e.Message);
                }
            }
        }

        public void Dispose()
        {
            _queue.CompleteAdding();
            _client.Dispose();
        }
    }
}
