/*
 * Keeps one LightCore container in static state: a single Register call builds it from a list of
 * contracts, Get resolves from it, and Clear discards it so registration can run again. All three
 * take the same lock, so a Get racing a Register sees either no container or the finished one.
 * Register must succeed before any Get, or Get throws.
 */
using System;
using System.Collections.Generic;
using LightCore;
using LightCore.Lifecycle;

namespace ZenneNor.CyleVel.IoC
{
    public static class IocContainer
    {
        /// <summary>
        /// Non-null only from the start of a Register call until Clear; the private Register
        /// overload reads it, so that overload may only run inside the public Register.
        /// </summary>
        private static ContainerBuilder builder;
        private static IContainer container;

        private static readonly object locker = new object();

        private static bool dependenciesRegistered;

        private static void Register(IoCContract iocContract)
        {
            Logger.Verbose("Registering IOC component {0} as {1}", iocContract.Contract, iocContract.Implementation);
            // Singleton contracts share one instance from the container; the others are registered
            // without an explicit lifecycle.
            if (iocContract.SingletonLifeCycle)
            {
                builder.Register(iocContract.Contract, iocContract.Implementation)
                .ControlledBy<SingletonLifecycle>()
                .WithArguments(iocContract.Arguments);
            }
            else
            {
                builder.Register(iocContract.Contract, iocContract.Implementation)
                .WithArguments(iocContract.Arguments);
            }
        }

        public static bool Register(IIocContractList contractList)
        {
            Logger.Verbose(contractList.GetType().ToString());
            return Register(contractList.Contracts);
        }

        public static bool Register(IList<IoCContract> contracts)
        {
            lock (locker)
            {
                // Registration happens once: a second call returns false and keeps the first
                // container until Clear resets the flag.
                if (!dependenciesRegistered)
                {
                    builder = new ContainerBuilder();

                    foreach (var contract in contracts)
                    {
                        Register(contract);
                    }

                    container = builder.Build();

                    dependenciesRegistered = true;

                    return true;
                }
            }
            return false;
        }

        public static void Clear()
        {
            lock (locker)
            {
                builder = null;
                container = null;
                dependenciesRegistered = false;
            }
        }

        public static T Get<T>()
        {
            lock (locker)
            {
                if (!dependenciesRegistered)
                {
                    throw new Exception(string.Format("Unable to get IOC contract for type {0} because no contracts are registered for this container", typeof(T)));
                }
                // Resolve runs under the lock, so resolutions are serialised with each other and
                // with Clear.
                return container.Resolve<T>();
            }
        }
    }

    public class IoCContract 
    {
        public IoCContract(Type contract, Type implementation, bool singletonLifeCycle = false)
        {
            Contract = contract;
            Implementation = implementation;
            SingletonLifeCycle = singletonLifeCycle;

            // GetInterfaces lists every interface the type implements, inherited ones included, so
            // a contract that is a class rather than an interface is always rejected here.
            if(!new List<Type>(implementation.GetInterfaces()).Contains(contract))
            {
                throw new ArgumentException("implementation must implement contract");
            }
        }

        public Type Contract { get; set; }
        public Type Implementation { get; set; }

        public bool SingletonLifeCycle { get; set; }
        /// <summary>
        /// Null when built through the constructor; Create always sets it, to an empty array when
        /// no arguments are passed.
        /// </summary>
        public object[] Arguments { get; set; }

        public static IoCContract Create<TContract, TImplementation>(bool isSingleton = false, params object[] arguments) where TImplementation : TContract
        {
            return new IoCContract(typeof (TContract), typeof (TImplementation), isSingleton)
                       {Arguments = arguments};
        }
    }
}
