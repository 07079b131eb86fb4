/*
 * Builds the IWebProxy for outgoing requests from the configured ProxyMode: an explicit host and
 * port with optional credentials, the system default proxy, or null for no proxy.
 */
namespace ZenneNor.CyleVel.Configuration
{
    using System;
    using System.ComponentModel;
    using System.Net;
    using IoC;

    internal static class WebProxyFactory
    {
        internal static IWebProxy GetProxy()
        {
            try
            {
                var configuration = IocContainer.Get<IConfiguration>();

                switch (configuration.ProxyMode)
                {
                    case ProxyMode.Application:
                        // BypassProxyOnLocal is false, so local addresses also go through the
                        // configured proxy.
                        IWebProxy proxy = new WebProxy(configuration.ProxyHost, configuration.ProxyPort)
                        {
                            BypassProxyOnLocal = false
                        };

                        // Credentials are attached only when ProxyAuthentication is set.
                        if (configuration.ProxyAuthentication)
                        {
                            proxy.Credentials = new NetworkCredential(configuration.ProxyUserName, configuration.ProxyPassword);
                        }

                        return proxy;
                    case ProxyMode.System:
                        return WebRequest.DefaultWebProxy;
                    case ProxyMode.None:
                        return null;
                    default:
                        throw new InvalidEnumArgumentException($"Unknown proxy mode {configuration.ProxyMode}");
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
                Logger.Verbose(ex.StackTrace);
                // Every failure, including an unknown mode, is rethrown as a general Exception
                // with the original as InnerException.
                throw new Exception($"Unable to create proxy connection: {ex.Message}", ex);
            }
        }
    }
}
