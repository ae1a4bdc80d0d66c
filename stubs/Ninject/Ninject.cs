// Stand-in for Ninject, Ninject.Web.Common and Ninject.MVC5, which no registry here serves: a small kernel
// that binds types and builds them by constructor injection, handed to MVC as its dependency resolver.
// It holds only what the shop's NinjectWebCommon calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace Ninject
{
    public interface IKernel : IDisposable
    {
        BindingBuilder<T> Bind<T>();
        object Get(Type service);
        IEnumerable<object> GetAll(Type service);
    }

    public class BindingBuilder<T>
    {
        private readonly StandardKernel kernel;

        internal BindingBuilder(StandardKernel kernel)
        {
            this.kernel = kernel;
        }

        public void To<TImplementation>() where TImplementation : T
        {
            kernel.Add(typeof(T), () => kernel.Get(typeof(TImplementation)));
        }

        public void ToMethod(Func<IKernel, T> method)
        {
            kernel.Add(typeof(T), () => method(kernel));
        }
    }

    public class StandardKernel : IKernel
    {
        private readonly Dictionary<Type, List<Func<object>>> bindings = new Dictionary<Type, List<Func<object>>>();

        public BindingBuilder<T> Bind<T>()
        {
            return new BindingBuilder<T>(this);
        }

        internal void Add(Type service, Func<object> create)
        {
            if (!bindings.ContainsKey(service))
            {
                bindings[service] = new List<Func<object>>();
            }
            bindings[service].Add(create);
        }

        /// <summary>
        /// Builds a bound service, or an unbound class through its widest constructor; null for what it can't build.
        /// </summary>
        public object Get(Type service)
        {
            if (bindings.TryGetValue(service, out var create))
            {
                // With several bindings the last one wins here; Ninject throws an
                // ActivationException instead.
                return create.Last()();
            }
            var constructor = service.IsAbstract || service.IsInterface ? null
                : service.GetConstructors().OrderByDescending(c => c.GetParameters().Length).FirstOrDefault();
            // Null for interfaces, abstract classes and types with no public constructor, where
            // Ninject throws an ActivationException.
            return constructor?.Invoke(constructor.GetParameters().Select(p => Get(p.ParameterType)).ToArray());
        }

        public IEnumerable<object> GetAll(Type service)
        {
            return bindings.TryGetValue(service, out var create) ? create.Select(c => c()).ToList() : new List<object>();
        }

        public void Dispose()
        {
            bindings.Clear();
        }
    }
}

namespace Ninject.Web.Common
{
    public class Bootstrapper
    {
        private static IKernel kernel;

        public IKernel Kernel => kernel;

        public void Initialize(Func<IKernel> createKernel)
        {
            kernel = createKernel();
            DependencyResolver.SetResolver(kernel.Get, kernel.GetAll);
        }

        public void ShutDown()
        {
            kernel?.Dispose();
            kernel = null;
        }
    }

    /// <summary>
    /// Initializes the HTTP modules bound in the kernel for each application instance.
    /// </summary>
    public class NinjectHttpModule : IHttpModule
    {
        public void Init(HttpApplication context)
        {
            foreach (IHttpModule module in new Bootstrapper().Kernel.GetAll(typeof(IHttpModule)))
            {
                module.Init(context);
            }
        }

        public void Dispose() { }
    }

    /// <summary>The stand-in kernel keeps no objects per request, so there is nothing to release.</summary>
    public class OnePerRequestHttpModule : IHttpModule
    {
        public void Init(HttpApplication context) { }

        public void Dispose() { }
    }

    /// <summary>The stand-in kernel injects no properties, so the application needs nothing.</summary>
    public class HttpApplicationInitializationHttpModule : IHttpModule
    {
        public void Init(HttpApplication context) { }

        public void Dispose() { }
    }
}
