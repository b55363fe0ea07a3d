/*
 * Stand-in for the Supabase backend (a sign-in and billing service, not rebuilt here). It serves,
 * in memory, only the endpoints that ShadowPro's SupabaseClient calls: sign-up, password log-in,
 * the user_entitlements read, and the analytics and feedback inserts. No request writes
 * user_entitlements, so every user is unpaid unless code in the same process adds a row.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web.Script.Serialization;

namespace SupabaseStub
{
    public class SupabaseStubServer
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly JavaScriptSerializer _json = new JavaScriptSerializer();
        private readonly bool _autoConfirm;
        private readonly Dictionary<string, string[]> _users = new Dictionary<string, string[]>(); // email -> id, password
        private readonly Dictionary<string, string> _tokens = new Dictionary<string, string>(); // token -> user id

        /// <summary>Rows by table name: user_entitlements, analytics and feedback.</summary>
        public Dictionary<string, List<Dictionary<string, object>>> Tables { get; } = new Dictionary<string, List<Dictionary<string, object>>>
        {
            ["user_entitlements"] = new List<Dictionary<string, object>>(),
            ["analytics"] = new List<Dictionary<string, object>>(),
            ["feedback"] = new List<Dictionary<string, object>>()
        };

        public SupabaseStubServer(string prefix, bool autoConfirm)
        {
            _listener.Prefixes.Add(prefix);
            _autoConfirm = autoConfirm;
        }

        public void Start()
        {
            _listener.Start();
            _listener.BeginGetContext(OnContext, null);
        }

        public void Stop() => _listener.Close();

        private void OnContext(IAsyncResult ar)
        {
            HttpListenerContext context;
            try
            {
                context = _listener.EndGetContext(ar);
                _listener.BeginGetContext(OnContext, null);
            }
            catch (Exception)
            {
                return; // stopped
            }
            int status;
            object answer;
            lock (_tokens)
            {
                status = Handle(context.Request, out answer);
            }
            byte[] bytes = Encoding.UTF8.GetBytes(_json.Serialize(answer));
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private int Handle(HttpListenerRequest request, out object answer)
        {
            string path = request.Url.AbsolutePath;
            string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
            if (request.HttpMethod == "POST" && path == "/auth/v1/signup")
                return SignUp(_json.Deserialize<Dictionary<string, string>>(body), out answer);
            if (request.HttpMethod == "POST" && path == "/auth/v1/token" && request.QueryString["grant_type"] == "password")
                return LogIn(_json.Deserialize<Dictionary<string, string>>(body), out answer);

            string table = path.StartsWith("/rest/v1/") ? path.Substring("/rest/v1/".Length) : null;
            bool read = request.HttpMethod == "GET" && table == "user_entitlements";
            bool insert = request.HttpMethod == "POST" && (table == "analytics" || table == "feedback");
            if (!read && !insert)
            {
                answer = new { error = "not_found" };
                return 404;
            }
            string auth = request.Headers["Authorization"] ?? "";
            if (!auth.StartsWith("Bearer ") || !_tokens.ContainsKey(auth.Substring("Bearer ".Length)))
            {
                answer = new { message = "Invalid JWT" };
                return 401;
            }
            if (insert)
            {
                Tables[table].Add(_json.Deserialize<Dictionary<string, object>>(body));
                answer = null;
                return 201;
            }
            // PostgREST-style read: each "column=eq.value" filters, "select" picks the columns.
            IEnumerable<Dictionary<string, object>> rows = Tables[table];
            foreach (string key in request.QueryString.AllKeys.Where(k => k != "select"))
            {
                string value = request.QueryString[key];
                // A value without "eq." is compared as is here, and other operators such as "neq."
                // are matched as literal text; real PostgREST parses operator.value and answers an
                // error for a filter it cannot parse.
                string wanted = value.StartsWith("eq.") ? value.Substring(3) : value;
                rows = rows.Where(r => r.ContainsKey(key) && Convert.ToString(r[key]) == wanted);
            }
            string[] columns = (request.QueryString["select"] ?? "*").Split(',');
            answer = rows.Select(r => columns[0] == "*" ? r : columns.Where(r.ContainsKey).ToDictionary(c => c, c => r[c])).ToList();
            return 200;
        }

        private int SignUp(Dictionary<string, string> credentials, out object answer)
        {
            string email = credentials["email"];
            if (_users.ContainsKey(email))
            {
                answer = new { code = 400, error_code = "user_already_exists", msg = "User already registered" };
                return 400;
            }
            string id = Guid.NewGuid().ToString();
            _users[email] = new[] { id, credentials["password"] };
            var user = new { id, email };
            // Without auto-confirm the answer is the user alone: a confirmation mail counts as sent.
            answer = _autoConfirm ? (object)new { access_token = IssueToken(id), token_type = "bearer", user } : user;
            return 200;
        }

        private int LogIn(Dictionary<string, string> credentials, out object answer)
        {
            string[] user;
            if (!_users.TryGetValue(credentials["email"], out user) || user[1] != credentials["password"])
            {
                answer = new { error = "invalid_grant", error_description = "Invalid login credentials" };
                return 400;
            }
            // Supabase's password grant also returns refresh_token and expires_in; here the answer
            // holds only the access token, its type and the user.
            answer = new { access_token = IssueToken(user[0]), token_type = "bearer", user = new { id = user[0], email = credentials["email"] } };
            return 200;
        }

        /// <summary>A JWT-shaped token: header, payload with the user id as "sub", and random bytes.</summary>
        private string IssueToken(string userId)
        {
            // These last bytes are random, not an HMAC over the first two parts, and the payload
            // carries no exp. Unlike Supabase's signed, expiring JWTs, a token is valid only while
            // it is in this server's _tokens map.
            byte[] signature = new byte[32];
            using (var random = RandomNumberGenerator.Create()) random.GetBytes(signature);
            string token = Base64Url(Encoding.UTF8.GetBytes("{\"alg\":\"HS256\",\"typ\":\"JWT\"}")) + "."
                + Base64Url(Encoding.UTF8.GetBytes(_json.Serialize(new { sub = userId }))) + "."
                + Base64Url(signature);
            _tokens[token] = userId;
            return token;
        }

        private static string Base64Url(byte[] bytes) =>
            Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
    }
}
