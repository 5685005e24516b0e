/*
 * Static service locator over one Ninject kernel: each property resolves its service from the
 * kernel on every access, so an object's lifetime follows its binding. Initialize must run before
 * the configuration, logger, REST client and cache properties are read, since it adds their
 * bindings. Configs, logger, cache and queue are singletons created on first resolution, while
 * each REST client read returns a new instance built from FpsConfig.
 */
using System;
using Awesome.Iiko.Cache;
using Awesome.Iiko.ViewSession;
using FpsRestClients.Models;
using FpsRestClients.Payment;
using FpsRestClients.Pos;
using Newtonsoft.Json;
using Ninject;
using Plugin.App.DependencyInjection.Controllers;
using Plugin.App.DependencyInjection.Modules;
using Plugin.App.Extensions;
using Plugin.App.Helpers;
using Plugin.App.Models;
using Plugin.App.Registry;
using Resto.Front.Api;
using Resto.Front.Api.Data.Security;
using Serilog;

namespace Plugin
{
    public static class PluginContext
    {
        #region Static Controller

        /// <summary>
        /// Built with PluginContextModule when the class is first used; Kernel is read from the
        /// controller on each access rather than being cached here.
        /// </summary>
        private static readonly NinjectController Controller = new NinjectController(new PluginContextModule());

        public static IKernel Kernel => Controller.Kernel;

        #endregion

        #region Plugin Core

        /// <summary>
        /// Each property calls Kernel.Get on every read; singleton bindings return the same object
        /// each time, while transient ones return a fresh object per read.
        /// </summary>
        public static ILog IikoLogger => Kernel.Get<ILog>();

        public static ILogger Logger => Kernel.Get<ILogger>();

        public static ICredentials Credentials => Kernel.Get<ICredentials>();

        public static IServiceProvider Services => Kernel.Get<IServiceProvider>();

        public static ILicensingService Licensing => Kernel.Get<ILicensingService>();

        public static IOperationService Operations => Kernel.Get<IOperationService>();

        public static INotificationService Notifications => Kernel.Get<INotificationService>();

        public static IPluginIntegrationService Integration => Kernel.Get<IPluginIntegrationService>();

        public static IRegistry Registry => Kernel.Get<IRegistry>();

        #endregion

        #region Plugin Init

        public static IPluginConfig PluginConfig => Kernel.Get<IPluginConfig>();

        public static IFpsConfig FpsConfig => Kernel.Get<IFpsConfig>();

        #endregion

        #region iikoPos View Controller

        /// <summary>
        /// The two IViewSession bindings are told apart by the names
        /// PluginContextModule.ViewControllerFirst and ViewControllerSecond.
        /// </summary>
        public static IViewSession ViewController => Kernel.Get<IViewSession>(PluginContextModule.ViewControllerFirst);

        public static IViewSession ViewControllerSecond => Kernel.Get<IViewSession>(PluginContextModule.ViewControllerSecond);

        #endregion

        #region FPS

        public static IFpsPaymentRestClient PaymentRestClient => Kernel.Get<IFpsPaymentRestClient>();

        public static IFpsPosRestClient PosRestClient => Kernel.Get<IFpsPosRestClient>();

        public static ICache<NewPayRequest> NewPayRequestCache => Kernel.Get<ICache<NewPayRequest>>();
        public static ICachedQueue<NewPayRequest> NewPayRequestCacheQueue => Kernel.Get<ICachedQueue<NewPayRequest>>();

        #endregion

        #region Cash Init

        /// <summary>
        /// ResetModule and SetModule only forward to the controller that owns the kernel.
        /// </summary>
        public static void ResetModule()
        {
            Controller.ResetModule();
        }

        public static void SetModule(Ninject.Modules.NinjectModule module)
        {
            Controller.SetModule(module);
        }

        public static void Initialize()
        {
            // ConfigManager loads each config on first resolution, and the singleton scope then
            // caches it, so changes made after that first read are not picked up.
            Kernel.Bind<IFpsConfig>()
                .ToMethod(context => ConfigManager.FpsConfigLoad())
                .InSingletonScope();

            Kernel.Bind<IPluginConfig>()
                .ToMethod(context => ConfigManager.PluginConfigLoad())
                .InSingletonScope();

            // The logger's factory reads FpsConfig, so FpsConfig must be bound before anything
            // resolves ILogger.
            InitializeLogger();

            // Transient scope builds a new client on every resolution, each time from the
            // singleton FpsConfig; new Uri throws if FpsConfig.Server is null or not an absolute
            // URI.
            Kernel
                .Bind<IFpsPaymentRestClient>()
                .ToMethod(context => new FpsPaymentRestClient(Logger,
                    new FpsSettings
                    {
                        ApiKey = FpsConfig.ApiKey,
                        PayLifetimeInSecond = FpsConfig.PayLifetimeInSecond,
                        Server = new Uri(FpsConfig.Server),
                        UserToken = FpsConfig.UserToken,
                        PosKey = FpsConfig.PosKey
                    }))
                .InTransientScope();

            Kernel
                .Bind<IFpsPosRestClient>()
                .ToMethod(context => new FpsPosRestClient(Logger,
                    new FpsSettings
                    {
                        ApiKey = FpsConfig.ApiKey,
                        PayLifetimeInSecond = FpsConfig.PayLifetimeInSecond,
                        Server = new Uri(FpsConfig.Server),
                        UserToken = FpsConfig.UserToken,
                        PosKey = FpsConfig.PosKey
                    }))
                .InTransientScope();

            // Stores NewPayRequest entries under the host's plugin data storage directory, in a
            // region named after the type, with a two-day clean interval. As a singleton, it reads
            // the folder path only once, at first resolution.
            Kernel
                .Bind<ICache<NewPayRequest>>()
                .ToMethod(context => new CacheBuilder()
                    .SetFolderPath(Integration.GetDataStorageDirectoryPath())
                    .SetRegionName(nameof(NewPayRequest))
                    .SetLogger(Logger)
                    .SetCleanInterval(TimeSpan.FromDays(2))
                    .GetCache<NewPayRequest>())
                .InSingletonScope();

            // The queue is built over the same singleton cache instance that NewPayRequestCache
            // returns.
            Kernel
                .Bind<ICachedQueue<NewPayRequest>>()
                .ToMethod(context => new CachedQueue<NewPayRequest>(NewPayRequestCache))
                .InSingletonScope();
        }

        /// <summary>
        /// Binds one Serilog logger, built at first resolution. It tags every event with project,
        /// source, release and the FpsConfig server and machine token, and writes to an HTTP
        /// endpoint, to Sentry and to IikoSink.
        /// </summary>
        private static void InitializeLogger()
        {
            Kernel
                .Bind<ILogger>()
                .ToMethod(context =>
                    new LoggerConfiguration()
                        .Enrich.WithProperty("ProjectName", Consts.ProjectName)
                        .Enrich.WithProperty("SourceName", Consts.SourceName)
                        .Enrich.WithProperty("ReleaseVersion", Consts.ReleaseVersion)
                        .Enrich.WithProperty("ReleaseType", Consts.ReleaseType)
                        .Enrich.WithProperty("Server", FpsConfig.Server)
                        .Enrich.WithProperty("MachineToken", FpsConfig.MachineToken)
                        .WriteTo.Http(Consts.ElkUrl, queueLimitBytes: null)
                        .WriteTo.Sentry(o =>
                        {
                            o.Dsn = "https://SENTRY_PUBLIC_KEY@sentry.example/0";
                            // With SendDefaultPii set, Sentry may attach personal data such as
                            // user details to the events it sends.
                            o.SendDefaultPii = true;
                            o.StackTraceMode = Sentry.StackTraceMode.Enhanced;
                            o.Environment = Consts.ReleaseType;
                            o.Release = Consts.ReleaseVersion;
                            // Only Warning and above become Sentry breadcrumbs or events;
                            // Information events still reach the HTTP and IikoSink writers.
                            o.MinimumBreadcrumbLevel = Serilog.Events.LogEventLevel.Warning;
                            o.MinimumEventLevel = Serilog.Events.LogEventLevel.Warning;
                            o.DefaultTags.Add("ProjectName", Consts.ProjectName);
                            o.DefaultTags.Add("SourceName", Consts.SourceName);
                            o.DefaultTags.Add("ReleaseVersion", Consts.ReleaseVersion);
                            o.DefaultTags.Add("ReleaseType", Consts.ReleaseType);
                            o.DefaultTags.Add("Server", FpsConfig.Server);
                            o.DefaultTags.Add("MachineToken", FpsConfig.MachineToken);
                        })
                        .WriteTo.IikoSink()
                        .CreateLogger())
                .InSingletonScope();
        }

        #endregion
    }
}
