// Stand-in for the TinyIoC container (not served by any registry): registration, singletons, child containers
// and constructor injection, as far as the callers use them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace TinyIoC
{
    public class TinyIoCContainer
    {
        readonly TinyIoCContainer _parent;
        readonly Dictionary<Type, RegisterOptions> _registrations = new Dictionary<Type, RegisterOptions>();

        public TinyIoCContainer() { }
        TinyIoCContainer(TinyIoCContainer parent) { _parent = parent; }

        public sealed class RegisterOptions
        {
            internal Type Implementation;
            internal bool Singleton;
            internal object Instance;
            public RegisterOptions AsSingleton() { Singleton = true; return this; }
            public RegisterOptions AsMultiInstance() { Singleton = false; Instance = null; return this; }
        }

        public TinyIoCContainer GetChildContainer() => new TinyIoCContainer(this);

        public RegisterOptions Register(Type type) => Register(type, type);
        /// <summary>
        /// Every registration starts multi-instance here; TinyIoC makes interface and abstract
        /// registrations singletons by default.
        /// </summary>
        public RegisterOptions Register(Type type, Type implementation) => _registrations[type] = new RegisterOptions { Implementation = implementation };
        public RegisterOptions Register<T>() where T : class => Register(typeof(T));
        public RegisterOptions Register<T, TImpl>() where T : class where TImpl : class, T => Register(typeof(T), typeof(TImpl));
        public RegisterOptions Register<T>(T instance) where T : class => _registrations[typeof(T)] = new RegisterOptions { Implementation = instance.GetType(), Singleton = true, Instance = instance };

        RegisterOptions Find(Type type) => _registrations.TryGetValue(type, out var options) ? options : _parent?.Find(type);

        public bool CanResolve(Type type) => Find(type) != null || (type.IsClass && !type.IsAbstract && Constructor(type) != null);

        public T Resolve<T>() where T : class => (T)Resolve(typeof(T));

        public object Resolve(Type type)
        {
            var options = Find(type);
            if (options == null) return Create(type);
            if (!options.Singleton) return Create(options.Implementation);
            return options.Instance ?? (options.Instance = Create(options.Implementation));
        }

        /// <summary>
        /// Only registered parameter types or the container count here, so a constructor needing an
        /// unregistered concrete class is skipped, while TinyIoC would build that class too.
        /// </summary>
        ConstructorInfo Constructor(Type type) => type.GetConstructors()
            .OrderByDescending(c => c.GetParameters().Length)
            .FirstOrDefault(c => c.GetParameters().All(p => Find(p.ParameterType) != null || p.ParameterType == typeof(TinyIoCContainer)));

        object Create(Type type)
        {
            var constructor = Constructor(type) ?? throw new InvalidOperationException($"Unable to resolve type: {type.FullName}");
            var arguments = constructor.GetParameters().Select(p => p.ParameterType == typeof(TinyIoCContainer) && Find(p.ParameterType) == null ? this : Resolve(p.ParameterType)).ToArray();
            return constructor.Invoke(arguments);
        }
    }
}
