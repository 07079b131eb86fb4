/*
 * Checks the static IocContainer with small local contracts: a transient contract gives a new
 * object on each Get, a singleton gives one shared object that is also injected into other
 * constructors, an argument given at registration reaches the constructor, and an unregistered
 * contract throws. The container is static state shared by the collection, so each test clears it
 * before and after.
 */
using System;
using System.Collections.Generic;
using LightCore;
using Xunit;
using ZenneNor.CyleVel.IoC;

namespace ZenneNor.CyleVel.Tests
{
    /// <summary>
    /// The container the whole client resolves through, with small contracts.
    /// </summary>
    [Collection(ConfigurationCollection.Name)]
    public class IocContainerTests : IDisposable
    {
        public interface IClock
        {
        }

        public class Clock : IClock
        {
        }

        public interface IGreeter
        {
            IClock Clock { get; }

            string Greeting { get; }
        }

        public class Greeter : IGreeter
        {
            /// <summary>
            /// Chains to the two-argument constructor with "Hi"; the test's "Hello" assertion shows
            /// that the registered argument selects the other constructor and not this one.
            /// </summary>
            public Greeter(IClock clock)
                : this(clock, "Hi")
            {
            }

            public Greeter(IClock clock, string greeting)
            {
                Clock = clock;
                Greeting = greeting;
            }

            public IClock Clock { get; private set; }

            public string Greeting { get; private set; }
        }

        public interface IUnregistered
        {
        }

        public IocContainerTests()
        {
            // Clearing on both sides keeps registrations from earlier tests out of this test and
            // its own out of later ones.
            IocContainer.Clear();
        }

        public void Dispose()
        {
            IocContainer.Clear();
        }

        [Fact]
        public void ContractsResolveByLifecycleWithInjectedContractsAndGivenArguments()
        {
            IocContainer.Register(new List<IoCContract>
            {
                IoCContract.Create<IClock, Clock>(isSingleton: true),
                IoCContract.Create<IGreeter, Greeter>(false, "Hello")
            });

            var first = IocContainer.Get<IGreeter>();
            var second = IocContainer.Get<IGreeter>();

            // The greeter is registered with false, so two Gets must give two objects, while the
            // clock registered as a singleton is the same object each time and inside each
            // greeter.
            Assert.NotSame(first, second);
            Assert.Same(IocContainer.Get<IClock>(), IocContainer.Get<IClock>());
            Assert.Same(IocContainer.Get<IClock>(), first.Clock);
            Assert.Equal("Hello", first.Greeting);
            Assert.Throws<ResolutionFailedException>(() => IocContainer.Get<IUnregistered>());
        }
    }
}
