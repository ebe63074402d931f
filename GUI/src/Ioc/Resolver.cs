/*
 * A static holder for one IResolver. TinyResolver passes each Resolve call on to a TinyIoC
 * container.
 */
using TinyIoC;

namespace GUI.Ioc
{
    public interface IResolver
    {
        T Resolve<T>() where T : class;
    }

    /// <summary>The application-wide resolver, set once at start.</summary>
    public static class Resolver
    {
        static IResolver _resolver;

        public static bool IsSet => _resolver != null;

        /// <summary>
        /// A later call replaces the resolver set before.
        /// </summary>
        public static void SetResolver(IResolver resolver) => _resolver = resolver;

        /// <summary>
        /// SetResolver must have run first; IsSet tells whether it has.
        /// </summary>
        public static T Resolve<T>() where T : class => _resolver.Resolve<T>();
    }
}

namespace GUI.Ioc.TinyIOC
{
    public class TinyResolver : IResolver
    {
        readonly TinyIoCContainer _container;

        public TinyResolver(TinyIoCContainer container) { _container = container; }

        public T Resolve<T>() where T : class => _container.Resolve<T>();
    }
}
