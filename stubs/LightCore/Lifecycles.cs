/*
 * Stand-in for LightCore's lifecycles (the LightCore IoC container is not served by NuGet):
 * transient creates an instance on every resolve, singleton keeps the first one.
 */
using System;

namespace LightCore.Lifecycle
{
    /// <summary>
    /// Decides whether a resolve creates a new instance or hands back a kept one. A container
    /// creates one lifecycle object per registration.
    /// </summary>
    public interface ILifecycle
    {
        /// <summary>
        /// Returns the instance for this resolve, calling create when a new one is needed.
        /// </summary>
        object ReceiveInstance(Func<object> create);
    }

    /// <summary>
    /// A new instance on every resolve (the default).
    /// </summary>
    public class TransientLifecycle : ILifecycle
    {
        public object ReceiveInstance(Func<object> create)
        {
            return create();
        }
    }

    /// <summary>
    /// One instance per container: the first resolve creates it, later ones get the same.
    /// </summary>
    public class SingletonLifecycle : ILifecycle
    {
        private readonly object locker = new object();
        private object instance;
        private bool created;

        public object ReceiveInstance(Func<object> create)
        {
            lock (locker)
            {
                if (!created)
                {
                    instance = create();
                    created = true;
                }
                return instance;
            }
        }
    }
}
