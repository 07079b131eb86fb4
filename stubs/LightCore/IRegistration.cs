/*
 * Stand-in for LightCore's fluent registration (the LightCore IoC container is not served by
 * NuGet): sets the lifecycle and the fixed constructor arguments of one registration.
 */
using System;
using LightCore.Lifecycle;

namespace LightCore
{
    /// <summary>
    /// One registration of a contract type, returned by ContainerBuilder.Register.
    /// </summary>
    public interface IRegistration
    {
        /// <summary>
        /// Sets the lifecycle that decides when a new instance is created.
        /// </summary>
        IRegistration ControlledBy<TLifecycle>() where TLifecycle : ILifecycle, new();

        /// <summary>
        /// Sets arguments handed to the constructor before registered contracts are resolved.
        /// Null or an empty array means none.
        /// </summary>
        IRegistration WithArguments(params object[] arguments);
    }

    internal class Registration : IRegistration
    {
        internal Registration(Type contractType, Type implementationType)
        {
            ContractType = contractType;
            ImplementationType = implementationType;
            LifecycleType = typeof(TransientLifecycle);
            Arguments = new object[0];
        }

        internal Type ContractType { get; private set; }

        internal Type ImplementationType { get; private set; }

        internal Type LifecycleType { get; private set; }

        internal object[] Arguments { get; private set; }

        public IRegistration ControlledBy<TLifecycle>() where TLifecycle : ILifecycle, new()
        {
            LifecycleType = typeof(TLifecycle);
            return this;
        }

        public IRegistration WithArguments(params object[] arguments)
        {
            Arguments = arguments ?? new object[0];
            return this;
        }
    }
}
