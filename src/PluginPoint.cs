/*
 * Starts the plugin's features. Run registers the payment processor, the screen and
 * settings-button handlers and the workers, pushing each disposable onto the caller's stack. It
 * then logs the host restaurant and payment types and records the release version in the registry.
 * Stop does nothing, so teardown relies on the caller disposing the stack.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Plugin.App.Extensions;
using Plugin.App.Handlers.IikoIntegration;
using Plugin.App.Handlers.IikoNotifications;
using Plugin.App.Processors;
using Plugin.App.Workers;

namespace Plugin
{
    public static class PluginPoint
    {
        private const string PluginVersionRegistryKey = "FpsPluginVersion";

        public static void Run(Stack<IDisposable> subscriptions)
        {
            try
            {
                PluginContext.Logger.Information("Starting...");
                // The order of pushes sets the teardown order, since the caller pops them last-in,
                // first-out.
                subscriptions.Push(NewPayPaymentProcessor.Register());
                subscriptions.Push(new NavigatingScreenEventsHandler());
                subscriptions.Push(new ButtonPosSettingHandler());
                Workers.Initialize(subscriptions);

                // Runs after registration, so a failure here still rethrows from Run with the
                // earlier subscriptions already pushed.
                BeforeStats();

                // Only a missing registry permission is logged and ignored; any other error
                // escapes to the outer handler and fails the start.
                try
                {
                    PluginContext.Registry.WriteRegistryValue(PluginVersionRegistryKey, Consts.ReleaseVersion);
                }
                catch (UnauthorizedAccessException e)
                {
                    PluginContext.Logger.Error(e, e.Message);
                }
            }
            catch (Exception ex)
            {
                PluginContext.Logger.Error(ex, ex.Message);
                throw;
            }
        }

        public static void Stop()
        {
        }

        private static void BeforeStats()
        {
            // Reads Credentials only to force its resolution from the kernel; the value itself is
            // discarded.
            _ = PluginContext.Credentials;

            var hrJson = PluginContext
                .Operations
                .GetHostRestaurant()
                .ToJson(Formatting.Indented);

            var ptJson = PluginContext
                .Operations
                .GetPaymentTypes()
                .ToJson(Formatting.Indented);

            PluginContext
                .Logger
                .Information("HostRestaurant:{HostRestaurant}", hrJson);

            PluginContext
                .Logger
                .Information("PaymentTypes:{PaymentTypes}", ptJson);

            // Any exception from looking up the NewPay payment type is logged as a warning and
            // does not stop start-up.
            try
            {
                PluginContext.Operations.GetFpsPaymentType();
            }
            catch (Exception)
            {
                PluginContext.Logger.Warning("Тип оплаты NewPay не найден");
                //ignore
            }
        }

    }
}
