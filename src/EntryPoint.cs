/*
 * Entry point that the Resto.Front.Api host creates. The constructor binds services via
 * PluginContext.Initialize, then starts PluginPoint.Run, which fills a stack of subscriptions.
 * Dispose stops PluginPoint and then disposes those subscriptions in reverse order of
 * registration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api;
using Resto.Front.Api.Attributes;
using Plugin.App.Helpers;

namespace Plugin
{
    [PluginLicenseModuleId(21016318)]
    public sealed class EntryPoint : IFrontPlugin
    {
        private readonly Stack<IDisposable> subscriptions = new Stack<IDisposable>();

        public EntryPoint()
        {
            try
            {
                // Initialization must come first, because PluginPoint.Run reads the logger and
                // services bound there.
                InitializeComponents();
                PluginPoint.Run(subscriptions);
            }
            catch (Exception e)
            {
                // Uses the host's own log rather than the plugin's Serilog logger, which may not
                // be bound yet when the failure happens.
                Resto.Front.Api.PluginContext.Log.Error(e.Message, e);
                // Rethrowing makes a failed start also fail the plugin's construction.
                throw;
            }
        }

        private void InitializeComponents()
        {
            PluginContext.Initialize();
        }

        public void Dispose()
        {
            try
            {
                PluginPoint.Stop();
            }
            catch (Exception e)
            {
                Resto.Front.Api.PluginContext.Log.Error(e.Message, e);
            }

            // Popping from the Stack disposes the last registered subscription first; a
            // RemotingException from one is swallowed, so the rest are still disposed.
            while (subscriptions.Any())
            {
                var subscription = subscriptions.Pop();
                try
                {
                    subscription.Dispose();
                }
                catch (System.Runtime.Remoting.RemotingException)
                {
                }
            }

            Resto.Front.Api.PluginContext.Log.Info("Plugin stopped.");
        }
    }
}
