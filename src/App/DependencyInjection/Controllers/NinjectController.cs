using System;
using Ninject;
using Ninject.Modules;

namespace Plugin.App.DependencyInjection.Controllers
{
    public class NinjectController : IDisposable
    {
        private readonly NinjectModule Module;

        public IKernel Kernel { get; private set; }

        public NinjectController(NinjectModule modul)
        {
            Module = modul;
            ResetModule();
        }

        public void ResetModule()
        {
            Kernel?.Dispose();
            Kernel = new StandardKernel(Module);
        }


        public void SetModule(NinjectModule ninjectModule)
        {
            Kernel?.Dispose();
            Kernel = new StandardKernel(ninjectModule);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Kernel?.Dispose();
                Module?.Dispose();
            }
        }


        ~NinjectController()
        {
            Dispose(false);
        }
    }
}
