/*
 * Runs the static CloudAgent against a TestCloudServer whose handler answers by request path, then
 * checks the requests the server recorded. Each test sets the base URI and token again, because
 * CloudAgent keeps its state in static members. Handlers added to OnTokenChanged or
 * OnErrorCallback are removed in a finally block, so later tests never see them. The tests cover a
 * refresh through the cookie, a token that is expired by the phone clock only, an empty refresh, a
 * failure status turned into a ServiceException, and a rejected rendezvous event.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using CyveZo.XPlatform.CloudAgentMobile;
using CyveZo.XPlatform.CloudAgentMobile.Rendezvous;
using CyveZo.XPlatform.CloudAgentMobile.Rendezvous.Models;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.Helpers;
using Newtonsoft.Json;
using Xunit;

namespace Gandalf.Tests.Cloud
{
    /// <summary>
    /// CloudAgent keeps its state in static members, so these tests run one after the other.
    /// </summary>
    public class CloudAgentTests
    {
        private static string Json(object value) => JsonConvert.SerializeObject(value);

        /// <summary>
        /// The refresh token is "refresh-" plus the access token, so a test can tell whose refresh
        /// token was sent. A negative validFor gives a token that has already expired:
        /// TimeSpan.FromHours(-1) puts the expiry one hour in the past.
        /// </summary>
        private static Token NewToken(string access, TimeSpan validFor) =>
            new Token { AccessToken = access, RefreshToken = "refresh-" + access, ExpirationDate = DateTimeOffset.UtcNow + validFor };

        [Fact]
        public async Task AnExpiredTokenIsRefreshedWithTheRefreshTokenCookie()
        {
            // dtsvc reports the current UTC time, so the server's clock also sees the old token as
            // expired. The token path hands out "new", valid for an hour, and any other path gets
            // 404.
            using var server = new TestCloudServer(r => r.Path switch
            {
                "gnos/api/dtsvc" => (200, Json(DateTimeOffset.UtcNow)),
                "gnos/api/device/token" => (200, Json(NewToken("new", TimeSpan.FromHours(1)))),
                "gnos/api/ros" => (200, "true"),
                _ => (404, null),
            });
            CloudAgent.SetBaseURI(server.Url, "sub-key");
            CloudAgent.SetToken(NewToken("old", TimeSpan.FromHours(-1)));
            Token changed = null;
            TokenChangedDelegate onChanged = t => changed = t;
            CloudAgent.OnTokenChanged += onChanged;
            try
            {
                // The ros call is what triggers the refresh. The asserts below check that the
                // refresh came first and that the call then went out with the new token.
                await CloudAgent.IsRemoteOptimizationServiceAvailableAsync();
            }
            finally
            {
                CloudAgent.OnTokenChanged -= onChanged;
            }

            var refresh = server.Requests.Single(r => r.Path == "gnos/api/device/token");
            Assert.Equal("refresh-old", refresh.Cookies["RefreshToken"]);
            // The refresh sends its credential only as the RefreshToken cookie and carries no
            // Authorization header.
            Assert.Null(refresh.Headers["Authorization"]);
            // The last request is the ros call, signed with the new access token under the "GNOS"
            // scheme.
            Assert.Equal("GNOS new", server.Requests.Last().Headers["Authorization"]);
            // The OnTokenChanged listener receives the refreshed token.
            Assert.Equal("new", changed?.AccessToken);
        }

        [Fact]
        public async Task ATokenExpiredOnlyByThePhoneClockIsKept()
        {
            // By the phone clock this token expired five minutes ago. The server reports its time
            // as one minute before the expiry, so by the server's clock the token still has a
            // minute left and no refresh may happen.
            var token = NewToken("old", TimeSpan.FromMinutes(-5));
            using var server = new TestCloudServer(r => r.Path switch
            {
                "gnos/api/dtsvc" => (200, Json(token.ExpirationDate.AddMinutes(-1))),
                "gnos/api/ros" => (200, "true"),
                _ => (404, null),
            });
            CloudAgent.SetBaseURI(server.Url, "sub-key");
            CloudAgent.SetToken(token);

            await CloudAgent.IsRemoteOptimizationServiceAvailableAsync();

            Assert.DoesNotContain(server.Requests, r => r.Path == "gnos/api/device/token");
            Assert.Equal("GNOS old", server.Requests.Last().Headers["Authorization"]);
        }

        [Fact]
        public async Task ARefreshThatBringsNoTokenBecomesUnauthorized()
        {
            // The token path answers 204 with no body. Every other path answers 200 "true", so a
            // ros call would succeed if it were made; the test asserts that it is never made.
            using var server = new TestCloudServer(r => r.Path switch
            {
                "gnos/api/dtsvc" => (200, Json(DateTimeOffset.UtcNow)),
                "gnos/api/device/token" => (204, null),
                _ => (200, "true"),
            });
            CloudAgent.SetBaseURI(server.Url, "sub-key");
            CloudAgent.SetToken(NewToken("old", TimeSpan.FromHours(-1)));

            var ex = await Assert.ThrowsAsync<ServiceException>(() => CloudAgent.IsRemoteOptimizationServiceAvailableAsync());

            Assert.Equal(HttpStatusCode.Unauthorized, ex.StatusCode);
            Assert.DoesNotContain(server.Requests, r => r.Path == "gnos/api/ros");
        }

        [Fact]
        public async Task ANonSuccessStatusBecomesAServiceExceptionThatReachesTheErrorCallback()
        {
            // Every path answers 400 with a Messages object, and its keys become the exception's
            // Errors.
            using var server = new TestCloudServer(r => (400, Json(new { Messages = new { SEC_05 = "Invalid token" } })));
            CloudAgent.SetBaseURI(server.Url, "sub-key");
            CloudAgent.SetToken(NewToken("a1", TimeSpan.FromHours(1)));
            // The callback is awaited through a TaskCompletionSource bounded to five seconds. This
            // way the test does not depend on whether the callback runs before or after the
            // exception reaches the caller.
            var reported = new TaskCompletionSource<ServiceException>();
            CloudAgent.OnErrorCallback = e => reported.TrySetResult(e);
            try
            {
                var ex = await Assert.ThrowsAsync<ServiceException>(() => CloudAgent.IsRemoteOptimizationServiceAvailableAsync());

                Assert.Equal(HttpStatusCode.BadRequest, ex.StatusCode);
                Assert.True(ex.Errors.ContainsKey("SEC_05"));
                var callback = await reported.Task.WaitAsync(TimeSpan.FromSeconds(5));
                Assert.Equal(HttpStatusCode.BadRequest, callback.StatusCode);
            }
            finally
            {
                CloudAgent.OnErrorCallback = null;
            }
        }

        [Fact]
        public async Task ARejectedLiveAssistanceEventIsAnsweredWithItsReasonsInsteadOfThrown()
        {
            // Every request gets 409. The rendezvous call turns this into a response instead of an
            // exception: each message becomes a reason, and the status is added as the string
            // "409".
            using var server = new TestCloudServer(r => (409, Json(new { Messages = new { LA_01 = "Busy" } })));
            CloudAgent.SetBaseURI(server.Url, "sub-key");
            CloudAgent.SetToken(NewToken("a1", TimeSpan.FromHours(1)));

            var response = await RendezvousAgent.NotifyLiveAssistanceConnectionEventAsync(new TeleAudiologyConnectionEvent { SessionID = "s1" });

            Assert.False(response.IsEventAllowed);
            Assert.Equal("Busy", response.Reasons["LA_01"]);
            Assert.Equal("409", response.Reasons["HttpStatusCode"]);
            // The rendezvous request is a PUT signed under the "Bearer" scheme, unlike the "GNOS"
            // scheme used for the ros call.
            Assert.Equal(("PUT", "Bearer a1"), (server.Requests[0].Method, server.Requests[0].Headers["Authorization"]));
        }
    }
}
