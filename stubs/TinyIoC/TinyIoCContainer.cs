// Stand-in for TinyIoC (not served by NuGet): a thread-safe container of registered instances.
using System;
using System.Collections.Concurrent;

namespace TinyIoC
{
    public sealed class TinyIoCContainer
    {
        private readonly ConcurrentDictionary<Type, object> instances = new ConcurrentDictionary<Type, object>();

        public static TinyIoCContainer Current { get; } = new TinyIoCContainer();

        public void Register(Type registerType, object instance)
        {
            instances[registerType] = instance;
        }

        public T Resolve<T>() where T : class
        {
            object instance;
            // Unregistered types throw here; TinyIoC instead tries constructing concrete types,
            // throwing TinyIoCResolutionException.
            if (!instances.TryGetValue(typeof(T), out instance))
            {
                throw new InvalidOperationException("Nothing is registered as " + typeof(T).FullName);
            }
            return (T)instance;
        }

        public bool CanResolve(Type type) => instances.ContainsKey(type);
    }
}
