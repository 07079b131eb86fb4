/*
 * Stand-in for LightCore's container (the LightCore IoC container is not served by NuGet).
 * Resolves a registered contract by constructor injection: of the implementation's public
 * constructors whose parameters can all be satisfied, it takes the one that uses the most given
 * arguments, then the one with the most parameters. A parameter takes the first unused given
 * argument of a fitting type, else the registered contract of its type, else (for a class that is
 * not registered, such as a database context) a new instance built the same way. The
 * registration's lifecycle decides whether a new instance is created.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using LightCore.Lifecycle;

namespace LightCore
{
    /// <summary>
    /// Hands out instances of the registered contracts.
    /// </summary>
    public interface IContainer
    {
        /// <summary>
        /// Returns an instance of the registered contract T.
        /// </summary>
        /// <exception cref="ResolutionFailedException">T is not registered, or no constructor of its implementation can be satisfied.</exception>
        T Resolve<T>();
    }

    /// <summary>
    /// Thrown when a contract is not registered or its implementation cannot be constructed from
    /// the given arguments and the registered contracts.
    /// </summary>
    public class ResolutionFailedException : Exception
    {
        public ResolutionFailedException(string message)
            : base(message)
        {
        }
    }

    internal class Container : IContainer
    {
        private static readonly object[] NoArguments = new object[0];

        private readonly Dictionary<Type, Registration> registrations = new Dictionary<Type, Registration>();
        private readonly Dictionary<Type, ILifecycle> lifecycles = new Dictionary<Type, ILifecycle>();

        internal Container(IEnumerable<Registration> registrationList)
        {
            foreach (var registration in registrationList)
            {
                registrations[registration.ContractType] = registration;
                lifecycles[registration.ContractType] = (ILifecycle)Activator.CreateInstance(registration.LifecycleType);
            }
        }

        public T Resolve<T>()
        {
            return (T)Resolve(typeof(T));
        }

        private object Resolve(Type contractType)
        {
            Registration registration;
            if (!registrations.TryGetValue(contractType, out registration))
            {
                throw new ResolutionFailedException(string.Format("No registration found for contract {0}", contractType));
            }
            return lifecycles[contractType].ReceiveInstance(() => Create(registration.ImplementationType, registration.Arguments));
        }

        /// <summary>
        /// A constructor parameter: its registered contract, else a new instance of its class.
        /// </summary>
        private object ResolveDependency(Type type)
        {
            return registrations.ContainsKey(type) ? Resolve(type) : Create(type, NoArguments);
        }

        private object Create(Type implementationType, object[] arguments)
        {
            object[] plan;
            var constructor = ChooseConstructor(implementationType, arguments, new HashSet<Type> { implementationType }, out plan);
            if (constructor == null)
            {
                throw new ResolutionFailedException(string.Format(
                    "No public constructor of {0} can be satisfied by the given arguments and the registered contracts",
                    implementationType));
            }

            var parameters = constructor.GetParameters();
            var values = new object[plan.Length];
            for (int i = 0; i < values.Length; i++)
            {
                values[i] = plan[i] is ResolveMarker ? ResolveDependency(parameters[i].ParameterType) : plan[i];
            }

            try
            {
                return constructor.Invoke(values);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        /// <summary>
        /// Of the public constructors whose parameters can all be satisfied, returns the one that
        /// uses the most given arguments, then the one with the most parameters (null if none).
        /// </summary>
        private ConstructorInfo ChooseConstructor(Type implementationType, object[] arguments, HashSet<Type> creating, out object[] bestPlan)
        {
            ConstructorInfo bestConstructor = null;
            int bestArgumentsUsed = -1;
            bestPlan = null;

            foreach (var constructor in implementationType.GetConstructors())
            {
                int argumentsUsed;
                var plan = Plan(constructor, arguments, creating, out argumentsUsed);
                if (plan != null
                    && (argumentsUsed > bestArgumentsUsed
                        || (argumentsUsed == bestArgumentsUsed && plan.Length > bestPlan.Length)))
                {
                    bestConstructor = constructor;
                    bestPlan = plan;
                    bestArgumentsUsed = argumentsUsed;
                }
            }
            return bestConstructor;
        }

        /// <summary>
        /// Returns the value of each parameter (a given argument, or ResolveMarker.Instance where a
        /// registered contract is to be resolved or a class created), or null when a parameter
        /// cannot be satisfied.
        /// </summary>
        private object[] Plan(ConstructorInfo constructor, object[] arguments, HashSet<Type> creating, out int argumentsUsed)
        {
            var parameters = constructor.GetParameters();
            var plan = new object[parameters.Length];
            var used = new bool[arguments.Length];
            argumentsUsed = 0;

            for (int i = 0; i < parameters.Length; i++)
            {
                var parameterType = parameters[i].ParameterType;
                int argumentIndex = -1;
                for (int a = 0; a < arguments.Length && argumentIndex < 0; a++)
                {
                    if (!used[a] && Fits(arguments[a], parameterType))
                    {
                        argumentIndex = a;
                    }
                }

                if (argumentIndex >= 0)
                {
                    used[argumentIndex] = true;
                    argumentsUsed++;
                    plan[i] = arguments[argumentIndex];
                }
                else if (registrations.ContainsKey(parameterType) || CanCreate(parameterType, creating))
                {
                    plan[i] = ResolveMarker.Instance;
                }
                else
                {
                    return null;
                }
            }
            return plan;
        }

        /// <summary>
        /// Whether an unregistered parameter type is a class that can be created from the
        /// registered contracts (e.g. a repository's database context).
        /// </summary>
        private bool CanCreate(Type type, HashSet<Type> creating)
        {
            if (!type.IsClass || type.IsAbstract || type == typeof(string) || !creating.Add(type))
            {
                return false;
            }
            object[] plan;
            bool creatable = ChooseConstructor(type, NoArguments, creating, out plan) != null;
            creating.Remove(type);
            return creatable;
        }

        private static bool Fits(object argument, Type parameterType)
        {
            if (argument == null)
            {
                return !parameterType.IsValueType || Nullable.GetUnderlyingType(parameterType) != null;
            }
            return parameterType.IsInstanceOfType(argument);
        }

        private sealed class ResolveMarker
        {
            internal static readonly ResolveMarker Instance = new ResolveMarker();
        }
    }
}
