// Stand-in for Prime31's Facebook plug-in (Android): a login the player asks for succeeds with a local player;
// graph requests for "me", "me/friends" and "me/apprequests" (none) answer from that player, others complete with an error.
// The session is remembered with the data (FacebookSession under persistentDataPath), as the SDK keeps its access token on a device.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Prime31
{
    public enum HTTPVerb { GET }

    public class P31Error
    {
        public string message { get; set; }
        public P31Error(string message) { this.message = message; }
        public override string ToString() { return message; }
    }

    public class FacebookBaseDTO
    {
        public override string ToString() { return Json.encode(this); }
    }

    public class FacebookMeResult : FacebookBaseDTO
    {
        public string id;
        public string name;
    }

    public class FacebookFriend : FacebookBaseDTO
    {
        public string id;
        public string name;
    }

    public class FacebookResultsPaging : FacebookBaseDTO
    {
        public string next;
    }

    public class FacebookFriendsResult : FacebookBaseDTO
    {
        public List<FacebookFriend> data = new List<FacebookFriend>();
    }

    public class FacebookBatchRequest
    {
        public readonly string relativeUrl;
        public readonly string method;
        public FacebookBatchRequest(string relativeUrl, string method) { this.relativeUrl = relativeUrl; this.method = method; }
    }

    public static class FacebookManager
    {
        public static event Action sessionOpenedEvent;
        public static event Action<P31Error> loginFailedEvent;
        public static event Action<string> dialogCompletedWithUrlEvent;

        internal static void RaiseSessionOpened() { if (sessionOpenedEvent != null) sessionOpenedEvent(); }
        internal static void RaiseDialogCompleted(string url) { if (dialogCompletedWithUrlEvent != null) dialogCompletedWithUrlEvent(url); }
    }

    public static class FacebookAndroid
    {
        /// <summary>
        /// This does nothing, with printDebugInfo or anything else, where the real plug-in
        /// initialises the Facebook SDK.
        /// </summary>
        public static void init(bool printDebugInfo) { }
    }

    // The local player and two fixed local friends.
    public static class FacebookCombo
    {
        public const string LocalPlayerId = "100000000000001";
        public const string LocalPlayerName = "Local Player";
        public static readonly string[][] LocalFriends = { new[] { "100000000000002", "Local Friend One" }, new[] { "100000000000003", "Local Friend Two" } };

        const string AccessToken = "local-access-token";

        static string SessionPath { get { return Path.Combine(Application.persistentDataPath, "FacebookSession"); } }

        /// <summary>
        /// This is always null, where the real call gives the URL the app was opened from.
        /// </summary>
        public static string getAppLaunchUrl() { return null; }
        public static bool isSessionValid() { return File.Exists(SessionPath); }
        public static string getAccessToken() { return isSessionValid() ? File.ReadAllText(SessionPath) : string.Empty; }

        public static void login()
        {
            File.WriteAllText(SessionPath, AccessToken);
            P31NextFrame.Call(FacebookManager.RaiseSessionOpened);
        }

        public static void logout() { File.Delete(SessionPath); }

        // The id and name of the player a valid access token belongs to (as Facebook answers a server's token check), else null.
        internal static string[] PlayerOfToken(string token)
        {
            return isSessionValid() && token == getAccessToken() ? new[] { LocalPlayerId, LocalPlayerName } : null;
        }

        /// <summary>
        /// dialogType and options are ignored and nothing is shown. The real plug-in opens a
        /// Facebook dialog that the user fills in, while here it always completes next frame with a
        /// success URL naming both local friends as recipients.
        /// </summary>
        public static void showDialog(string dialogType, Dictionary<string, string> options)
        {
            Debug.Log("Facebook: dialog " + dialogType + " " + Json.encode(options));
            var url = "fbconnect://success?request=1";
            for (int i = 0; i < LocalFriends.Length; i++) url += "&to%5B" + i + "%5D=" + LocalFriends[i][0];
            P31NextFrame.Call(() => FacebookManager.RaiseDialogCompleted(url));
        }

        internal static object Answer(string path, string method, out string error)
        {
            error = null;
            path = path.TrimStart('/');
            int query = path.IndexOf('?');
            if (query >= 0) path = path.Substring(0, query);
            path = path.TrimEnd('/');
            if (!isSessionValid()) error = "No valid Facebook session";
            else if (!string.Equals(method, "GET", StringComparison.OrdinalIgnoreCase)) error = "Not available here: " + method + " " + path;
            else if (path == "me") return Person(LocalPlayerId, LocalPlayerName);
            else if (path == "me/apprequests") return new Dictionary<string, object> { { "data", new List<object>() } };
            else if (path == "me/friends")
            {
                var friends = new List<object>();
                foreach (var f in LocalFriends) friends.Add(Person(f[0], f[1]));
                return new Dictionary<string, object> { { "data", friends } };
            }
            else error = "Not available here: " + path;
            return null;
        }

        static Dictionary<string, object> Person(string id, string name)
        {
            return new Dictionary<string, object> { { "id", id }, { "name", name } };
        }
    }

    public class Facebook
    {
        static readonly Facebook s_instance = new Facebook();
        public static Facebook instance { get { return s_instance; } }

        /// <summary>
        /// Answers come from the local table without any network request, unlike the real plug-in,
        /// which calls the Graph API.
        /// </summary>
        public void graphRequest(string path, HTTPVerb verb, Action<string, object> completionHandler)
        {
            string error;
            var result = FacebookCombo.Answer(path, verb.ToString(), out error);
            if (completionHandler != null) P31NextFrame.Call(() => completionHandler(error, result));
        }

        public void graphRequestBatch(IEnumerable<FacebookBatchRequest> requests, Action<string, object> completionHandler)
        {
            string error = FacebookCombo.isSessionValid() ? null : "No valid Facebook session";
            var results = new List<object>();
            foreach (var request in requests)
            {
                string itemError;
                var body = FacebookCombo.Answer(request.relativeUrl, request.method, out itemError);
                if (itemError != null) body = new Dictionary<string, object> { { "error", new Dictionary<string, object> { { "message", itemError } } } };
                results.Add(new Dictionary<string, object> { { "code", itemError == null ? 200L : 400L }, { "body", Json.encode(body) } });
            }
            if (completionHandler != null) P31NextFrame.Call(() => completionHandler(error, error == null ? results : null));
        }
    }
}
