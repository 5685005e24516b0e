/*
 * Registers the plugin's services with Ninject. Most bindings read from the Resto front API's
 * PluginContext when resolved, and two view sessions are kept as named singletons.
 */
using System;
using Awesome.Iiko.ViewSession;
using Awesome.Iiko.ViewSession.Enums;
using Ninject.Modules;
using Plugin.App.Registry;
using Resto.Front.Api;
using Resto.Front.Api.Data.Security;

namespace Plugin.App.DependencyInjection.Modules
{
    public class PluginContextModule : NinjectModule
    {
        public const string ViewControllerFirst = nameof(ViewControllerFirst);
        public const string ViewControllerSecond = nameof(ViewControllerSecond);

        public override void Load()
        {
            // These ToMethod bindings have no scope, so each resolution runs the lambda again.
            // That means a fresh PluginContext read, a new Registry or a new PIN authentication
            // every time.
            Bind<ILog>().ToMethod(context => Resto.Front.Api.PluginContext.Log);
            Bind<IRegistry>().ToMethod(context => new Registry.Registry());
            Bind<ICredentials>().ToMethod(context => Resto.Front.Api.PluginContext.Operations.AuthenticateByPin(Consts.IikoUserPin));
            Bind<IServiceProvider>().ToMethod(context => Resto.Front.Api.PluginContext.Services);
            Bind<IOperationService>().ToMethod(context => Resto.Front.Api.PluginContext.Operations);
            Bind<INotificationService>().ToMethod(context => Resto.Front.Api.PluginContext.Notifications);
            Bind<IPluginIntegrationService>().ToMethod(context => Resto.Front.Api.PluginContext.Integration);

            // Each name has its own singleton, so ViewControllerFirst and ViewControllerSecond
            // resolve to two separate thread-specific sessions.
            Bind<IViewSession>().ToMethod(context => new ViewSession(ProcessAttachingType.ThreadSpecific)).InSingletonScope().Named(ViewControllerFirst);
            Bind<IViewSession>().ToMethod(context => new ViewSession(ProcessAttachingType.ThreadSpecific)).InSingletonScope().Named(ViewControllerSecond);
        }
    }
}
