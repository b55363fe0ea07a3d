/*
 * Wraps a hosted backend's auth and REST endpoints for the app, covering sign-in, sign-up, a
 * pro-plan check, analytics events and feedback. Login stores the access token, user id and email
 * in instance fields and writes them as JSON to a session file. TryAutoLogin later reloads that
 * file into the same fields, and Logout clears both. Every REST call adds the stored token as a
 * Bearer header plus the key from Config. So sign-in or auto-login must come first for those
 * requests to carry a token and user id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Net.Http;
using System.Web.Script.Serialization;
using System.Net;

namespace ShadowPro
{
    public class SupabaseClient
    {
        /// <summary>
        /// The HttpClient is static, so every instance shares one client and the default headers
        /// the constructor adds to it.
        /// </summary>
        private static readonly HttpClient client = new HttpClient();
        /// <summary>
        /// Filled by Login, SignUp or TryAutoLogin and sent as the Bearer token on the entitlement,
        /// analytics and feedback requests; null after Logout.
        /// </summary>
        private string _accessToken;
        private string _userId;
        private string _userEmail;
        /// <summary>
        /// Written by SaveSession, read by TryAutoLogin and deleted by Logout, all at this one
        /// per-user path.
        /// </summary>
        private string sessionPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), 
            "ShadowPro", 
            "session.dat");

        public SupabaseClient()
        {
            // Enable TLS 1.2
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            client.BaseAddress = new Uri(Config.SupabaseUrl);
            client.DefaultRequestHeaders.Add("apikey", Config.SupabaseKey);
        }

        public async Task<string> Login(string email, string password)
        {
            // The password grant takes the email and password as a JSON body and, on success,
            // returns a token and a user object.
            var url = $"{Config.SupabaseUrl}/auth/v1/token?grant_type=password";
            var body = new { email = email, password = password };
            var serializer = new JavaScriptSerializer();
            var json = serializer.Serialize(body);
            var content = new StringContent(json, Encoding.UTF8, "application/json");

            var response = await client.PostAsync(url, content);
            var responseString = await response.Content.ReadAsStringAsync();

            if (response.IsSuccessStatusCode)
            {
                // A response missing access_token or user.id, or holding them as another type,
                // throws a cast or key exception out of Login.
                var result = serializer.Deserialize<Dictionary<string, object>>(responseString);
                _accessToken = (string)result["access_token"];
                _userId = (string)((Dictionary<string, object>)result["user"])["id"];
                _userEmail = email; // Save email for persistence
                
                // Save Session
                SaveSession(_accessToken, _userId, _userEmail);
                
                return _accessToken;
            }
            else
            {
                // The server's response body is kept in the message so the caller can show why
                // sign-in was rejected.
                throw new Exception("Login failed: " + responseString);
            }
        }

        /// <summary>
        /// Asks for the plan_type of the row matching this user and the shadow_v2 product. Any
        /// non-success status or empty result counts as not pro.
        /// </summary>
        public async Task<bool> IsUserPro(string userId)
        {
            // Check database for entitlement
            var url = $"{Config.SupabaseUrl}/rest/v1/user_entitlements?user_id=eq.{userId}&product_id=eq.shadow_v2&select=plan_type";
            var request = new HttpRequestMessage(HttpMethod.Get, url);
            request.Headers.Add("Authorization", "Bearer " + _accessToken);
            request.Headers.Add("apikey", Config.SupabaseKey);

            var response = await client.SendAsync(request);
            var responseString = await response.Content.ReadAsStringAsync();

            if (response.IsSuccessStatusCode)
            {
                var serializer = new JavaScriptSerializer();
                var data = serializer.Deserialize<object[]>(responseString);
                // Only the first returned row is checked; an empty JSON array means the user has
                // no entitlement row.
                if (data.Length > 0)
                {
                    var entry = (Dictionary<string, object>)data[0];
                    string plan = (string)entry["plan_type"];
                    // The comparison is exact and case-sensitive, so "Pro" or "pro " returns
                    // false.
                    return plan == "pro";
                }
            }
            return false;
        }
        
        public async Task<string> SignUp(string email, string password)
        {
            var url = $"{Config.SupabaseUrl}/auth/v1/signup";
            var body = new { email = email, password = password };
            var serializer = new JavaScriptSerializer();
            var json = serializer.Serialize(body);
            var content = new StringContent(json, Encoding.UTF8, "application/json");

            var response = await client.PostAsync(url, content);
            var responseString = await response.Content.ReadAsStringAsync();

            if (response.IsSuccessStatusCode)
            {
                // If email confirmation is enabled, session might be null
                var result = serializer.Deserialize<Dictionary<string, object>>(responseString);
                // Unlike Login, a token here is only kept in memory; no user id is stored and no
                // session file is written.
                if (result.ContainsKey("access_token") && result["access_token"] != null)
                {
                    _accessToken = (string)result["access_token"];
                    return _accessToken;
                }
                else
                {
                    // Sign up successful, but check email
                    return "CONFIRMATION_SENT";
                }
            }
            else
            {
                throw new Exception("Sign up failed: " + responseString);
            }
        }

        public string GetUserIdFromToken(string token)
        {
             // When a user id is already cached, it is returned and the token argument is ignored.
             if (!string.IsNullOrEmpty(_userId)) return _userId;
             
             // Decode JWT (Simplified)
             try
             {
                 var parts = token.Split('.');
                 var payload = parts[1].Replace('-', '+').Replace('_', '/');
                 // Pad base64
                 switch (payload.Length % 4)
                 {
                     case 2: payload += "=="; break;
                     case 3: payload += "="; break;
                 }
                 var jsonBytes = Convert.FromBase64String(payload);
                 var jsonString = Encoding.UTF8.GetString(jsonBytes);
                 var json = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(jsonString);
                 // The "sub" claim is the user id; a missing claim or malformed token also falls
                 // through to null.
                 return (string)json["sub"];
             }
             catch
             {
                 return null;
             }
        }
        
        /// <summary>
        /// Failures to create the folder or write the file are swallowed, so Login still succeeds
        /// without a saved session.
        /// </summary>
        private void SaveSession(string token, string uid, string email)
        {
            try
            {
                var dir = Path.GetDirectoryName(sessionPath);
                if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
                
                var data = new { token = token, uid = uid, email = email };
                var json = new JavaScriptSerializer().Serialize(data);
                File.WriteAllText(sessionPath, json);
            }
            catch {}
        }
        
        /// <summary>
        /// The token is not checked with the server; any readable file with token and email keys
        /// counts as logged in.
        /// </summary>
        public bool TryAutoLogin(out string email)
        {
            email = "";
            try
            {
                if (File.Exists(sessionPath))
                {
                    var json = File.ReadAllText(sessionPath);
                    // The uid value is read too, so a file lacking it throws inside the try and
                    // the method returns false.
                    var data = new JavaScriptSerializer().Deserialize<Dictionary<string, string>>(json);
                    if (data.ContainsKey("token") && data.ContainsKey("email"))
                    {
                        _accessToken = data["token"];
                        _userId = data["uid"];
                        _userEmail = data["email"];
                        email = _userEmail;
                        return true; // Optimistic: assume valid if file exists. 
                    }
                }
            }
            catch {}
            return false;
        }
        
        public void Logout()
        {
            if (File.Exists(sessionPath)) File.Delete(sessionPath);
            _accessToken = null;
            _userId = null;
            _userEmail = null;
        }
        
        /// <summary>
        /// As async void it cannot be awaited, and all errors are swallowed, so callers get no sign
        /// of whether the event was stored.
        /// </summary>
        public async void LogEvent(string eventName)
        {
            try
            {
                // Requires user to be logged in
                var url = $"{Config.SupabaseUrl}/rest/v1/analytics";
                var body = new { user_id = _userId, event_name = eventName, platform = "ShadowPro", timestamp = DateTime.UtcNow.ToString("o") };
                var json = new JavaScriptSerializer().Serialize(body);
                var content = new StringContent(json, Encoding.UTF8, "application/json");
                
                var request = new HttpRequestMessage(HttpMethod.Post, url);
                request.Headers.Add("Authorization", "Bearer " + _accessToken);
                request.Headers.Add("apikey", Config.SupabaseKey);
                // Asks the REST endpoint to send no body back, since the response is not read.
                request.Headers.Add("Prefer", "return=minimal");
                request.Content = content;
                
                await client.SendAsync(request); 
                // Fire and forget, ignore failure
            }
            catch {}
        }
        
        /// <summary>
        /// Returns true only for a success status; network or serialization exceptions are caught
        /// and reported as false.
        /// </summary>
        public async Task<bool> SubmitFeedback(string message)
        {
            try
            {
                var url = $"{Config.SupabaseUrl}/rest/v1/feedback";
                
                var body = new { user_id = _userId, email = _userEmail, message = message, platform = "ShadowPro", timestamp = DateTime.UtcNow.ToString("o") };
                var json = new JavaScriptSerializer().Serialize(body);
                var content = new StringContent(json, Encoding.UTF8, "application/json");
                
                var request = new HttpRequestMessage(HttpMethod.Post, url);
                request.Headers.Add("Authorization", "Bearer " + _accessToken);
                request.Headers.Add("apikey", Config.SupabaseKey);
                request.Content = content;
                
                var response = await client.SendAsync(request);
                return response.IsSuccessStatusCode;
            }
            catch
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Public static fields read at construction and on each request, so changing them at runtime
    /// affects later calls.
    /// </summary>
    public static class Config
    {
        public static string SupabaseUrl = "https://backend-project.example"; 
        public static string SupabaseKey = "YOUR_SUPABASE_ANON_KEY"; 
        public static string AppVersion = "1.0.0";
        public static string UpdateUrl = "https://your-project.supabase.co/storage/v1/object/public/updates/version.json";
    }
}
