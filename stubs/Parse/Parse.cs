// Stand-in for the Parse SDK: the game's Parse server is not rebuilt, so every cloud call ends in a ParseException.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace Parse
{
    public class ParseException : Exception
    {
        public ParseException(string message) : base(message) { }

        internal static Task<T> Faulted<T>(string call)
        {
            var source = new TaskCompletionSource<T>();
            source.SetException(new ParseException("Parse server not available (" + call + ")"));
            return source.Task;
        }
    }

    public class ParseInitializeBehaviour : MonoBehaviour
    {
        public string applicationID;
        public string dotnetKey;
    }

    public class ParseUser
    {
        readonly Dictionary<string, object> _data = new Dictionary<string, object>();

        public static ParseUser CurrentUser { get; private set; }
        public string Username { get; private set; }

        public T Get<T>(string key) { return (T)_data[key]; }

        public static void LogOut() { CurrentUser = null; }

        // Returns a plain Task so ScoreHandlerParse's `t.IsSuccessful() ? BecomeAsync(...) : t` compiles.
        public static Task BecomeAsync(string sessionToken) { return ParseException.Faulted<ParseUser>("BecomeAsync"); }
    }

    public static class ParseCloud
    {
        public static Task<T> CallFunctionAsync<T>(string name, IDictionary<string, object> parameters)
        {
            return ParseException.Faulted<T>("CallFunctionAsync " + name);
        }
    }
}
