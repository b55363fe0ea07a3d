using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
using SupabaseStub;
using Xunit;

namespace ShadowPro.Tests
{
    /// <summary>
    /// ShadowPro's sign-in jobs through SupabaseClient against the stand-in, started in-process on
    /// a free loopback port. The session file goes to a temporary XDG_DATA_HOME.
    /// </summary>
    public class SupabaseClientTests : IDisposable
    {
        /// <summary>
        /// The field is static, so every test in this class shares one data folder; the static
        /// constructor sets XDG_DATA_HOME before any test creates a client.
        /// </summary>
        static readonly string DataHome = Path.Combine(Path.GetTempPath(), "shadowpro-tests-" + Guid.NewGuid().ToString("N"));
        SupabaseStubServer _server;

        static SupabaseClientTests()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataHome);
        }

        public SupabaseClientTests()
        {
            StartStub(false);
        }

        public void Dispose() => _server.Stop();

        void StartStub(bool autoConfirm)
        {
            // Binding port 0 lets the OS pick a free loopback port. The probe is stopped again so
            // that HttpListener can take that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // Restarting replaces the whole in-memory server, so users and tokens from the earlier
            // instance are gone; this is why an email that is already registered can sign up again
            // after StartStub(true).
            _server?.Stop();
            _server = new SupabaseStubServer($"http://127.0.0.1:{port}/", autoConfirm);
            _server.Start();
            // Clients created after this line reach the new instance.
            Config.SupabaseUrl = $"http://127.0.0.1:{port}";
        }

        /// <summary>A client as a fresh program run has it: its static HttpClient is new too.</summary>
        static SupabaseClient NewClient()
        {
            // GetField returns null if the private static field "client" is renamed, and SetValue
            // on that null then throws NullReferenceException.
            typeof(SupabaseClient).GetField("client", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new HttpClient());
            return new SupabaseClient();
        }

        static string NewEmail() => Guid.NewGuid().ToString("N") + "@example.com";

        /// <summary>Signs a new user up and logs in, as the sign-in window does.</summary>
        static async Task<(SupabaseClient client, string email, string token)> LoggedIn()
        {
            var client = NewClient();
            string email = NewEmail();
            await client.SignUp(email, "secret");
            return (client, email, await client.Login(email, "secret"));
        }

        [Fact]
        public async Task LogInAfterSignUpGivesTokenOfAnUnpaidUserAndSavesTheSession()
        {
            var (client, email, token) = await LoggedIn();
            string userId = client.GetUserIdFromToken(token);

            Assert.Equal(3, token.Split('.').Length);
            Assert.Equal(userId, NewClient().GetUserIdFromToken(token)); // decoded from the token's "sub"
            // payload {"sub":"user-1","name":"Zoë"}: its base64url has an underscore
            Assert.Equal("user-1", NewClient().GetUserIdFromToken("eyJhbGciOiJIUzI1NiJ9.eyJzdWIiOiJ1c2VyLTEiLCJuYW1lIjoiWm_DqyJ9.c2ln"));
            // Nothing has written a user_entitlements row for this user, so the read returns no
            // rows.
            Assert.False(await client.IsUserPro(userId));
            Assert.True(File.Exists(Path.Combine(DataHome, "ShadowPro", "session.dat")));
            // ThrowsAsync matches the exact type, so the client must throw a plain Exception, not
            // a subclass.
            var error = await Assert.ThrowsAsync<Exception>(() => NewClient().Login(email, "wrong"));
            Assert.StartsWith("Login failed", error.Message);
        }

        [Fact]
        public async Task IsUserProIsTrueWithAProRowAndFalseWithoutAToken()
        {
            var (client, _, token) = await LoggedIn();
            string userId = client.GetUserIdFromToken(token);
            _server.Tables["user_entitlements"].Add(new Dictionary<string, object>
            {
                ["user_id"] = userId, ["product_id"] = "shadow_v2", ["plan_type"] = "pro"
            });

            Assert.True(await client.IsUserPro(userId));
            Assert.False(await NewClient().IsUserPro(userId)); // no token: the stand-in answers 401
        }

        [Fact]
        public async Task SignUpWaitsForConfirmationOrGivesATokenAndRefusesATakenEmail()
        {
            string email = NewEmail();
            Assert.Equal("CONFIRMATION_SENT", await NewClient().SignUp(email, "secret"));
            var error = await Assert.ThrowsAsync<Exception>(() => NewClient().SignUp(email, "other"));
            Assert.StartsWith("Sign up failed", error.Message);

            StartStub(true);
            var client = NewClient();
            string token = await client.SignUp(email, "secret");
            Assert.NotNull(client.GetUserIdFromToken(token));
            Assert.Equal(client.GetUserIdFromToken(token), NewClient().GetUserIdFromToken(await client.Login(email, "secret")));
            Assert.Null(NewClient().GetUserIdFromToken("not-a-token"));
        }

        [Fact]
        public async Task AutoLoginUsesTheSavedSessionUntilLogout()
        {
            var (client, email, token) = await LoggedIn();
            string userId = client.GetUserIdFromToken(token);

            var restarted = NewClient();
            Assert.True(restarted.TryAutoLogin(out string savedEmail));
            Assert.Equal(email, savedEmail);
            // Even with an empty token, the restored client still yields the saved user's id.
            Assert.Equal(userId, restarted.GetUserIdFromToken(""));

            restarted.Logout();
            // After Logout, a new client finds no saved session to restore.
            Assert.False(NewClient().TryAutoLogin(out _));
        }

        [Fact]
        public async Task EventsAndFeedbackReachTheStandInUnderTheUsersId()
        {
            var (client, _, token) = await LoggedIn();
            string userId = client.GetUserIdFromToken(token);

            client.LogEvent("app_opened");
            Assert.True(await client.SubmitFeedback("works"));
            // LogEvent is not awaited, so this polls up to 50 times at 100 ms, about 5 s, for the
            // row to arrive.
            for (int i = 0; i < 50 && _server.Tables["analytics"].Count == 0; i++)
                await Task.Delay(100);

            var analytics = Assert.Single(_server.Tables["analytics"]);
            Assert.Equal(userId, analytics["user_id"]);
            Assert.Equal("app_opened", analytics["event_name"]);
            var feedback = Assert.Single(_server.Tables["feedback"]);
            Assert.Equal(userId, feedback["user_id"]);
            Assert.Equal("works", feedback["message"]);
            Assert.False(await NewClient().SubmitFeedback("no session"));
        }
    }
}
