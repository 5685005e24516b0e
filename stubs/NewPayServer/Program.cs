// Starts the NewPay stand-in: NewPayServer PORT [POSKEY=NAME ...]
using System;
using System.Linq;
using System.Threading;

namespace NewPayServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 5080;
            var pos = args.Skip(1).Select(arg => arg.Split(new[] { '=' }, 2)).ToDictionary(p => p[0], p => p.Length > 1 ? p[1] : p[0]);
            using (var service = new NewPayService(port, pos, Console.Out))
            {
                service.Start();
                Console.WriteLine($"NewPay stand-in on {service.Url}, POS: {string.Join(", ", pos.Keys)}");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
