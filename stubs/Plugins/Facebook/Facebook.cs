// Stand-in for the Facebook SDK for Unity (Facebook.Unity: sign-in and the Graph API's /me, no network), written from the game's calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod { GET, POST, DELETE }

    public interface IResult
    {
        string Error { get; }
        IDictionary<string, object> ResultDictionary { get; }
        bool Cancelled { get; }
    }

    public interface ILoginResult : IResult
    {
        AccessToken AccessToken { get; }
    }

    public interface IGraphResult : IResult { }

    class Result : ILoginResult, IGraphResult
    {
        public string Error { get; set; }
        public IDictionary<string, object> ResultDictionary { get; } = new Dictionary<string, object>();
        public bool Cancelled { get; set; }
        public AccessToken AccessToken { get; set; }
    }

    public class AccessToken
    {
        public static AccessToken CurrentAccessToken { get; internal set; }
        public string TokenString { get; }
        public string UserId { get; }
        public IEnumerable<string> Permissions { get; }

        internal AccessToken(string userId, IEnumerable<string> permissions)
        {
            // The real SDK's token string comes from Facebook's login; here each sign-in makes a
            // random GUID of 32 hex digits.
            TokenString = Guid.NewGuid().ToString("N");
            UserId = userId;
            Permissions = permissions?.ToList() ?? new List<string>();
        }
    }

    public static class FB
    {
        public static bool IsInitialized { get; internal set; }
        public static bool IsLoggedIn => AccessToken.CurrentAccessToken != null;

        /// <summary>
        /// Unlike the real SDK, Init reads no app settings and contacts nothing; it only sets
        /// IsInitialized and then calls back.
        /// </summary>
        public static void Init(InitDelegate onInitComplete = null) =>
            PluginLoop.Later(() => { IsInitialized = true; onInitComplete?.Invoke(); });

        /// <summary>App-event logging: nothing to log to here.</summary>
        public static void ActivateApp() { }

        /// <summary>The host's user signs in; with none, the player cancels the dialog.</summary>
        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null) =>
            PluginLoop.Later(() =>
            {
                var user = FacebookHost.User;
                var result = new Result { Cancelled = user == null };
                if (user == null) result.ResultDictionary["cancelled"] = true;
                else
                {
                    // The token's Permissions are exactly those requested; no permission can be
                    // declined here, unlike the real dialog.
                    AccessToken.CurrentAccessToken = result.AccessToken = new AccessToken(user.Value.Id, permissions);
                    result.ResultDictionary["user_id"] = user.Value.Id;
                    result.ResultDictionary["access_token"] = result.AccessToken.TokenString;
                }
                callback?.Invoke(result);
            });

        public static void LogOut() => AccessToken.CurrentAccessToken = null;

        /// <summary>Answers "/me?fields=..." for the signed-in user as the Graph API does (id always; name, email, picture{data{is_silhouette,url}}).</summary>
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null) =>
            PluginLoop.Later(() => callback?.Invoke(Graph(query, method)));

        static Result Graph(string query, HttpMethod method)
        {
            var user = FacebookHost.User;
            var token = AccessToken.CurrentAccessToken;
            var parts = query.Split('?');
            if (token == null || user?.Id != token.UserId)
                return new Result { Error = "An active access token must be used to query information about the current user." };
            // The real FB.API sends any path and method to the Graph API; here anything but GET on
            // /me returns an error result.
            if (method != HttpMethod.GET || parts[0].Trim('/') != "me")
                return new Result { Error = "Unsupported " + method.ToString().ToLower() + " request." };
            var fields = parts.Skip(1).SelectMany(p => p.Split('&')).Where(p => p.StartsWith("fields=")).Select(p => p.Substring(7)).FirstOrDefault() ?? "id,name";
            var result = new Result();
            result.ResultDictionary["id"] = user.Value.Id;
            foreach (var field in fields.Split(',').Select(f => f.Trim()).Where(f => f != "" && f != "id"))
            {
                if (field == "name") result.ResultDictionary["name"] = user.Value.Name;
                else if (field == "email") { if (user.Value.Email != null) result.ResultDictionary["email"] = user.Value.Email; }
                else if (field == "picture")
                    result.ResultDictionary["picture"] = new Dictionary<string, object>
                    {
                        ["data"] = new Dictionary<string, object> { ["is_silhouette"] = string.IsNullOrEmpty(user.Value.PictureUrl), ["url"] = user.Value.PictureUrl ?? "" }
                    };
                else return new Result { Error = "(#100) Tried accessing nonexisting field (" + field + ")" };
            }
            return result;
        }
    }

    public static class Utilities
    {
        /// <summary>False and default for a missing key or a value of another type.</summary>
        public static bool TryGetValue<T>(this IDictionary<string, object> dictionary, string key, out T value)
        {
            if (dictionary.TryGetValue(key, out object found) && found is T typed)
            {
                value = typed;
                return true;
            }
            value = default;
            return false;
        }
    }

    /// <summary>Host-side control of the Facebook stand-in (start/ and tests only; the game never calls it).</summary>
    public static class FacebookHost
    {
        /// <summary>The account that signs in at the login dialog; null: the player cancels it.</summary>
        public static (string Id, string Name, string Email, string PictureUrl)? User;

        /// <summary>Not initialized, signed out, no user.</summary>
        public static void Reset()
        {
            User = null;
            FB.IsInitialized = false;
            AccessToken.CurrentAccessToken = null;
        }
    }
}
