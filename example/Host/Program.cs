// Does iikoFront's part with the host stand-in (stubs/Resto.Front.Api): sets Resto.Front.Api.PluginContext
// and loads the plug-in. The stand-in holds no licences, so it refuses the plug-in and says so.
using System;
using System.IO;
using Resto.Front.Api;

namespace Host
{
    public static class Program
    {
        public static int Main()
        {
            var host = new FrontHost(Path.Combine(Path.GetTempPath(), "FpsPluginData"));
            host.Pins.Add(Plugin.Consts.IikoUserPin);
            host.Install();

            var plugin = host.LoadPlugin(typeof(Plugin.EntryPoint));
            host.LogLines.ForEach(Console.WriteLine);
            if (plugin == null)
                return 1;

            Console.WriteLine("Plug-in started; press Enter to stop it.");
            Console.ReadLine();
            plugin.Dispose();
            return 0;
        }
    }
}
