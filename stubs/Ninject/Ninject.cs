// Stand-in for the Ninject DI container: the kernel, modules and binding syntax that the plug-in uses.
// Bindings are transient unless told otherwise; a later binding of the same service and name wins.
// Disposing the kernel disposes the singletons it has created.
using System;
using System.Collections.Generic;
using System.Linq;
using Ninject.Modules;

namespace Ninject
{
    public interface IContext
    {
        IKernel Kernel { get; }
    }

    public interface IKernel : IDisposable
    {
        BindingBuilder<T> Bind<T>();
        T Get<T>();
        T Get<T>(string name);
    }

    public class ActivationException : Exception
    {
        public ActivationException(string message) : base(message)
        {
        }
    }

    public class BindingBuilder<T> : IDisposable
    {
        private readonly object _sync = new object();
        private Func<IContext, T> _method;
        private bool _singleton;
        private bool _created;
        private T _instance;

        internal string Name { get; private set; }

        public BindingBuilder<T> ToMethod(Func<IContext, T> method)
        {
            _method = method;
            return this;
        }

        public BindingBuilder<T> InSingletonScope()
        {
            _singleton = true;
            return this;
        }

        public BindingBuilder<T> InTransientScope()
        {
            _singleton = false;
            return this;
        }

        public BindingBuilder<T> Named(string name)
        {
            Name = name;
            return this;
        }

        internal T Resolve(IContext context)
        {
            if (_method == null)
                throw new ActivationException($"Binding of {typeof(T)} has no method.");
            if (!_singleton)
                return _method(context);

            lock (_sync)
            {
                if (!_created)
                {
                    _instance = _method(context);
                    _created = true;
                }
                return _instance;
            }
        }

        public void Dispose()
        {
            lock (_sync)
            {
                if (_created)
                    (_instance as IDisposable)?.Dispose();
                _created = false;
                _instance = default;
            }
        }
    }

    public class StandardKernel : IKernel, IContext
    {
        private readonly List<object> _bindings = new List<object>();

        public StandardKernel(params NinjectModule[] modules)
        {
            foreach (var module in modules)
            {
                module.Kernel = this;
                module.Load();
            }
        }

        IKernel IContext.Kernel => this;

        public BindingBuilder<T> Bind<T>()
        {
            var binding = new BindingBuilder<T>();
            lock (_bindings)
                _bindings.Add(binding);
            return binding;
        }

        public T Get<T>() => Get<T>(null);

        public T Get<T>(string name)
        {
            BindingBuilder<T> binding;
            // A request that several bindings match gets the last one added in this stub, unlike
            // Ninject, which throws an ActivationException when more than one binding matches; a
            // null name matches named bindings too.
            lock (_bindings)
                binding = _bindings.OfType<BindingBuilder<T>>().LastOrDefault(b => name == null || b.Name == name);
            // With no binding this stub always throws, unlike Ninject, which creates an unbound
            // concrete class through its implicit self-binding.
            if (binding == null)
                throw new ActivationException($"No binding for {typeof(T)}{(name == null ? "" : $" named '{name}'")}.");
            return binding.Resolve(this);
        }

        public void Dispose()
        {
            lock (_bindings)
            {
                foreach (var binding in _bindings.OfType<IDisposable>())
                    binding.Dispose();
                _bindings.Clear();
            }
        }
    }
}

namespace Ninject.Modules
{
    public abstract class NinjectModule : IDisposable
    {
        public IKernel Kernel { get; internal set; }

        public abstract void Load();

        public BindingBuilder<T> Bind<T>() => Kernel.Bind<T>();

        public void Dispose()
        {
            Kernel = null;
        }
    }
}
