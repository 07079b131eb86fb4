/*
 * Stand-in for LightCore's ContainerBuilder (the LightCore IoC container is not served by NuGet).
 * Collects one registration per contract type (a later one for the same contract replaces the
 * earlier) and builds an IContainer from them.
 */
using System;
using System.Collections.Generic;

namespace LightCore
{
    /// <summary>
    /// Collects the registrations of contract types and builds a container from them.
    /// </summary>
    public class ContainerBuilder
    {
        private readonly Dictionary<Type, Registration> registrations = new Dictionary<Type, Registration>();

        /// <summary>
        /// Registers an implementation type for a contract type. The registration is transient
        /// (a new instance on each resolve) until it is given another lifecycle.
        /// </summary>
        /// <param name="contractType">The type asked for when resolving.</param>
        /// <param name="implementationType">The class created for it.</param>
        /// <returns>The registration, to set its lifecycle and arguments.</returns>
        public IRegistration Register(Type contractType, Type implementationType)
        {
            if (!contractType.IsAssignableFrom(implementationType) || implementationType.IsAbstract || implementationType.IsInterface)
            {
                throw new ArgumentException(string.Format("{0} is no concrete class implementing {1}", implementationType, contractType));
            }

            var registration = new Registration(contractType, implementationType);
            registrations[contractType] = registration;
            return registration;
        }

        /// <summary>
        /// Builds a container that holds the registrations made so far. Each container keeps its
        /// own singleton instances.
        /// </summary>
        public IContainer Build()
        {
            return new Container(registrations.Values);
        }
    }
}
