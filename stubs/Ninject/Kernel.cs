// Stand-in for the Ninject dependency-injection container, which the package registry does not
// serve. Only what the program calls: bindings (To, InTransientScope, ToConstant) and Get<T>,
// which resolves bound types and unbound concrete classes by constructor injection.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Ninject.Parameters;

namespace Ninject
{
    public interface IKernel
    {
        BindingBuilder<T> Bind<T>();
        object Get(Type service);
    }

    public class StandardKernel : IKernel
    {
        private readonly Dictionary<Type, Func<object>> bindings = new Dictionary<Type, Func<object>>();

        public StandardKernel()
        {
            bindings[typeof(IKernel)] = () => this;
            bindings[typeof(StandardKernel)] = () => this;
        }

        public BindingBuilder<T> Bind<T>()
        {
            return new BindingBuilder<T>(this);
        }

        internal void Register(Type service, Func<object> factory)
        {
            bindings[service] = factory;
        }

        public object Get(Type service)
        {
            Func<object> factory;
            if (bindings.TryGetValue(service, out factory))
                return factory();
            if (service.IsAbstract || service.IsInterface)
                throw new InvalidOperationException("No binding for " + service.FullName);
            return Create(service);
        }

        internal object Create(Type type)
        {
            // The public constructor with the most parameters is used; every parameter is resolved
            // through the kernel, so each dependency is a new instance.
            ConstructorInfo constructor = type.GetConstructors()
                .OrderByDescending(c => c.GetParameters().Length)
                .FirstOrDefault();
            if (constructor == null)
                throw new InvalidOperationException("No public constructor for " + type.FullName);
            object[] arguments = constructor.GetParameters().Select(p => Get(p.ParameterType)).ToArray();
            return constructor.Invoke(arguments);
        }
    }

    public class BindingBuilder<T>
    {
        private readonly StandardKernel kernel;

        internal BindingBuilder(StandardKernel kernel)
        {
            this.kernel = kernel;
        }

        public BindingBuilder<T> To<TImplementation>() where TImplementation : T
        {
            kernel.Register(typeof(T), () => kernel.Create(typeof(TImplementation)));
            return this;
        }

        public BindingBuilder<T> ToConstant(T value)
        {
            kernel.Register(typeof(T), () => value);
            return this;
        }

        public BindingBuilder<T> InTransientScope()
        {
            return this;
        }
    }

    public static class ResolutionExtensions
    {
        public static T Get<T>(this IKernel kernel, params IParameter[] parameters)
        {
            return (T)kernel.Get(typeof(T));
        }
    }
}

namespace Ninject.Parameters
{
    public interface IParameter
    {
    }
}
