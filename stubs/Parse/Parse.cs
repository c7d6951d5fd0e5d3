// Stand-in for the Parse SDK and the game's Parse server (not rebuilt): the four cloud functions the game calls (SignUpWithFacebook,
// SaveHighScore, LoadHighScoresForUser, LoadHighScoresForLeaderboard) answer from a small store of the stand-in's own
// (ParseServer.json under persistentDataPath), computed from what the game sent; any other call ends in a ParseException.
// The current user is remembered with the data (ParseCurrentUser.json under persistentDataPath), as the SDK keeps it on a device.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;

namespace Parse
{
    /// <summary>
    /// Carries only a message, while the SDK's ParseException also carries an ErrorCode in its Code
    /// property.
    /// </summary>
    public class ParseException : Exception
    {
        public ParseException(string message) : base(message) { }

        internal static Task<T> Faulted<T>(string message)
        {
            var source = new TaskCompletionSource<T>();
            source.SetException(new ParseException(message));
            return source.Task;
        }
    }

    /// <summary>
    /// The keys are held but never used here. The SDK's behaviour initializes the Parse client with
    /// them when it wakes.
    /// </summary>
    public class ParseInitializeBehaviour : MonoBehaviour
    {
        public string applicationID;
        public string dotnetKey;
    }

    public class ParseUser
    {
        static ParseUser s_current;
        static string s_currentPath;

        readonly Dictionary<string, object> _data = new Dictionary<string, object>();

        static string CurrentPath { get { return Path.Combine(Application.persistentDataPath, "ParseCurrentUser.json"); } }

        // Read from the data folder the first time it is asked for, as the SDK restores the current user it saved on the device.
        public static ParseUser CurrentUser
        {
            get
            {
                if (s_currentPath != CurrentPath)
                {
                    s_currentPath = CurrentPath;
                    s_current = File.Exists(s_currentPath) ? FromUser(JsonConvert.DeserializeObject<ParseServer.User>(File.ReadAllText(s_currentPath))) : null;
                }
                return s_current;
            }
        }
        public string Username { get; private set; }
        internal string SessionToken { get; private set; }

        public T Get<T>(string key) { return (T)_data[key]; }

        static ParseUser FromUser(ParseServer.User user)
        {
            var parseUser = new ParseUser { Username = user.Username, SessionToken = user.sessionToken };
            parseUser._data["name"] = user.name;
            return parseUser;
        }

        public static void LogOut()
        {
            s_currentPath = CurrentPath;
            s_current = null;
            File.Delete(s_currentPath);
        }

        // Returns a plain Task so ScoreHandlerParse's `t.IsSuccessful() ? BecomeAsync(...) : t` compiles.
        public static Task BecomeAsync(string sessionToken)
        {
            ParseServer.User user = ParseServer.UserOfSession(sessionToken);
            if (user == null) return ParseException.Faulted<ParseUser>("java.io.FileNotFoundException: invalid session token");
            var saved = new ParseServer.User { Username = user.Username, name = user.name, sessionToken = sessionToken };
            s_currentPath = CurrentPath;
            s_current = FromUser(saved);
            File.WriteAllText(s_currentPath, JsonConvert.SerializeObject(saved));
            return Task.FromResult(s_current);
        }
    }

    public static class ParseCloud
    {
        /// <summary>
        /// The answer is computed at once on the calling thread, so the returned task is already
        /// finished. The SDK's call goes over the network and completes later.
        /// </summary>
        public static Task<T> CallFunctionAsync<T>(string name, IDictionary<string, object> parameters)
        {
            try
            {
                ParseUser caller = ParseUser.CurrentUser;
                object result = ParseServer.Call(name, parameters, caller == null ? null : caller.SessionToken);
                if (result == null) return ParseException.Faulted<T>("Parse server not available (CallFunctionAsync " + name + ")");
                return Task.FromResult((T)result);
            }
            catch (ParseException e)
            {
                return ParseException.Faulted<T>(e.Message);
            }
        }
    }

    // The server side: users (one per Facebook player) with their best score per ScoreType, kept in a JSON file.
    internal static class ParseServer
    {
        internal class User
        {
            public string Username;
            public string name;
            public string sessionToken;
            public Dictionary<string, long> Scores = new Dictionary<string, long>();
        }

        static readonly object s_lock = new object();

        static string StorePath { get { return Path.Combine(Application.persistentDataPath, "ParseServer.json"); } }

        static List<User> Load()
        {
            return File.Exists(StorePath) ? JsonConvert.DeserializeObject<List<User>>(File.ReadAllText(StorePath)) : new List<User>();
        }

        internal static User UserOfSession(string sessionToken)
        {
            lock (s_lock) return Load().FirstOrDefault(u => u.sessionToken == sessionToken);
        }

        // The answer of a cloud function, or null for a function the server does not have.
        internal static object Call(string name, IDictionary<string, object> parameters, string sessionToken)
        {
            lock (s_lock)
            {
                List<User> users = Load();
                if (name == "SignUpWithFacebook") return SignUp(users, (string)parameters["facebookToken"]);
                if (name != "SaveHighScore" && name != "LoadHighScoresForUser" && name != "LoadHighScoresForLeaderboard") return null;
                User me = sessionToken == null ? null : users.FirstOrDefault(u => u.sessionToken == sessionToken);
                if (me == null) throw new ParseException("java.io.FileNotFoundException: invalid session token");
                List<string> friends = Strings(parameters["FacebookFriendIds"]);
                if (name == "LoadHighScoresForLeaderboard")
                {
                    string type = (string)parameters["ScoreType"];
                    bool friendsOnly = (string)parameters["ScoreRankType"] == "Friend";
                    var scores = new List<object>();
                    foreach (User u in Ranked(users.Where(u => !friendsOnly || friends.Contains(u.Username)), type))
                        scores.Add(new Dictionary<string, object> { { "Score", u.Scores[type] }, { "Rank", scores.Count + 1 }, { "Name", u.name }, { "Username", u.Username } });
                    return new Dictionary<string, object> { { "Scores", scores } };
                }
                List<string> types;
                if (name == "SaveHighScore")
                {
                    string type = (string)parameters["ScoreType"];
                    long value = Convert.ToInt64(parameters["Score"]);
                    long best;
                    if (!me.Scores.TryGetValue(type, out best) || value > best) me.Scores[type] = value;
                    File.WriteAllText(StorePath, JsonConvert.SerializeObject(users, Formatting.Indented));
                    types = new List<string> { type };
                }
                else types = Strings(parameters["ScoreTypes"]);
                List<User> circle = users.Where(u => u == me || friends.Contains(u.Username)).ToList();
                var mine = new List<object>();
                foreach (string type in types.Where(me.Scores.ContainsKey))
                    mine.Add(new Dictionary<string, object> { { "ScoreType", type }, { "Score", me.Scores[type] },
                        { "GlobalRank", Ranked(users, type).IndexOf(me) + 1 }, { "FriendRank", Ranked(circle, type).IndexOf(me) + 1 } });
                return new Dictionary<string, object> { { "Scores", mine }, { "GlobalCount", users.Count }, { "FriendCount", circle.Count } };
            }
        }

        static object SignUp(List<User> users, string facebookToken)
        {
            string[] player = Prime31.FacebookCombo.PlayerOfToken(facebookToken);
            if (player == null) throw new ParseException("invalid Facebook token");
            User user = users.FirstOrDefault(u => u.Username == player[0]);
            if (user == null) users.Add(user = new User { Username = player[0] });
            if (user.sessionToken == null) user.sessionToken = "r:" + Guid.NewGuid().ToString("N");
            user.name = player[1];
            File.WriteAllText(StorePath, JsonConvert.SerializeObject(users, Formatting.Indented));
            return new Dictionary<string, object> { { "sessionToken", user.sessionToken } };
        }

        static List<User> Ranked(IEnumerable<User> users, string type)
        {
            return users.Where(u => u.Scores.ContainsKey(type)).OrderByDescending(u => u.Scores[type]).ToList();
        }

        static List<string> Strings(object values)
        {
            return ((IEnumerable)values).Cast<object>().Select(v => v.ToString()).ToList();
        }
    }
}
