/*
 * Resolves authentication handler types from a type-name string and builds instances by
 * reflection. GetHandlerType looks the name up and rejects any type not derived from
 * AbstractAuthenticationHandler. CreateAuthenticationHandler calls it, then invokes the first
 * public constructor whose parameters can all be filled from name/value pairs.
 * CreateInitialAuthenAthenticationHandler is the one-pair case that carries only the service URL.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace ZenneNor.CyleVel.Core.Authentication
{
    public static class AuthenticationHandlerFactory
    {
        public static Type GetHandlerType(string typeName)
        {
            // The single-argument Type.GetType returns null when nothing is found, and a name that
            // is not assembly-qualified is only searched in the calling assembly and the core
            // library.
            var type = Type.GetType(typeName);
            if (type == null)
            {
                Logger.Error("Could not find the type for the authentication handler \"{0}\"", typeName);
                throw new TypeLoadException(string.Format(
                    "Could not get type for the authentication handler \"{0}\"", typeName));
            }
            // IsSubclassOf is false for the base class itself, so naming
            // AbstractAuthenticationHandler directly is rejected too.
            if (!type.IsSubclassOf(typeof(AbstractAuthenticationHandler)))
            {
                throw new TypeLoadException(string.Format(
                    "The given authentication handler type \"{0}\" does not implement IAuthenticationHandler",
                    typeName));
            }
            return type;
        }

        public static AbstractAuthenticationHandler CreateInitialAuthenAthenticationHandler(string typeName,
            string authenticationServiceUrl)
        {
            var param = new KeyValuePair<string, object>("authenticationServiceUrl", authenticationServiceUrl);
            return CreateAuthenticationHandler(typeName, new[] { param });
        }

        public static AbstractAuthenticationHandler CreateAuthenticationHandler(string typeName,
            KeyValuePair<string, object>[] parameters)
        {
            var type = GetHandlerType(typeName);

            var parameterList = new List<KeyValuePair<string, object>>(parameters);
            List<object> argumentList = null;
            ConstructorInfo matchedConstructorInfo = null;
            foreach (var constructorInfo in type.GetConstructors())
            {
                // Only constructors with exactly as many parameters as supplied pairs are tried.
                // The order of the pairs does not matter because each parameter is looked up by
                // name, so with three pairs a one-parameter constructor is skipped.
                if (constructorInfo.GetParameters().Count() != parameters.Count())
                    continue;
                argumentList = new List<object>();
                foreach (var parameter in constructorInfo.GetParameters())
                {
                    // A pair fits when its name matches case-insensitively and its value is null
                    // or of exactly the parameter type, so a value of a derived type does not
                    // match. Find returns the default pair when nothing fits.
                    var parameterValue = parameterList.Find(p =>
                                    p.Key != null &&
                                    parameter.Name.ToUpper() == p.Key.ToUpper() &&
                                    (p.Value == null ||
                                    parameter.ParameterType == p.Value.GetType()));
                    // A found pair always has a non-null key, so equality with the default pair
                    // means no match.
                    if (!parameterValue.Equals(default(KeyValuePair<string, object>)))
                    {
                        if (argumentList == null)
                            argumentList = new List<object>();
                        argumentList.Add(parameterValue.Value);
                    }
                    else
                    {
                        // Null marks this constructor as rejected, so the outer loop moves on to
                        // the next one.
                        argumentList = null;
                        break;
                    }
                }

                if (argumentList != null)
                {
                    matchedConstructorInfo = constructorInfo;
                    break;
                }
            }

            if (matchedConstructorInfo != null)
                return matchedConstructorInfo.Invoke(argumentList.ToArray()) as AbstractAuthenticationHandler;
            throw new MissingMethodException(string.Format("Could not find constructor for type \"{0}\" with arguments {1}", typeName, parameters));
        }

        public static Type[] GetAuthenticationHandlerTypes()
        {
            var compatibleTypes = new List<Type>();
            foreach (var type in Assembly.GetCallingAssembly().GetTypes())
            {
                if (type.IsSubclassOf(typeof(AbstractAuthenticationHandler)))
                {
                    compatibleTypes.Add(type);
                }
            }

            // With no handler types found the result is null, not an empty array.
            if (compatibleTypes.Count > 0)
                return compatibleTypes.ToArray();

            return null;
        }
    }
}
