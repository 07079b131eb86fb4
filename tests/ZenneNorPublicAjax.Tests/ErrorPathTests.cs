using System;
using Xunit;
using ZenneNor.Public;
using ZenneNor.Public.Ajax;
using ZenneNor.Public.Ajax.Login;
using ZenneNor.Public.Ajax.Syztem;

namespace ZenneNorPublicAjax.Tests
{
    /// <summary>
    /// The error paths the library rests on, against the stand-in groupware server.
    /// </summary>
    public class ErrorPathTests : IClassFixture<GroupwareFixture>
    {
        private readonly GroupwareFixture server;

        public ErrorPathTests(GroupwareFixture server)
        {
            this.server = server;
        }

        [Fact]
        public void WrongPassword_SurfacesAsOXExceptionWithTheLoginCode()
        {
            server.UseSettings("ann", "wrong");

            var e = Assert.Throws<OXException>(() => HttpAPI.Login());

            Assert.Equal("LGI-0006", e.Response.Code);
            Assert.Null(Settings.SessionId);
        }

        [Fact]
        public void ExpiredSession_IsRenewedByTheExecutorsRetry()
        {
            Executor executor = server.NewExecutor();
            new PingRequest().GetResponse(executor);
            string first = executor.Settings.SessionId;

            server.Server.EndSessions();
            bool pong = new PingRequest().GetResponse(executor).Result;

            Assert.True(pong);
            Assert.False(string.IsNullOrEmpty(first));
            Assert.NotEqual(first, executor.Settings.SessionId);
        }

        [Fact]
        public void Redirect_BecomesOXRedirectWebExceptionWithTheLocation()
        {
            server.UseSettings("ann", "secret");

            var e = Assert.Throws<OXRedirectWebException>(() => new LoginFormRequest("Tests", "1.0", false, "/ui/").GetResponse());

            Assert.StartsWith("/ui/#session=", e.Location);
        }
    }
}
