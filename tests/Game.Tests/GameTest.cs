// Test base: each test gets a fresh engine stand-in (scene, Time, PlayerPrefs in a temp GAME_DATA_PATH) and runs on one
// dedicated foreground thread, the game's "main thread" (CoroutineManager refuses thread-pool threads).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading;
using UnityEngine;
using Xunit;
using ZensaLor;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class GameTest
{
    /// <summary>
    /// One static queue means every test in the process runs on the same "Main" thread.
    /// </summary>
    static readonly BlockingQueue Main = new BlockingQueue();

    protected GameTest()
    {
        // Each test gets a new directory, so PlayerPrefs written by an earlier test are never read
        // again.
        string data = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(data);
        Environment.SetEnvironmentVariable("GAME_DATA_PATH", data);
        // A GAME_RESOURCES_PATH already set is kept. Otherwise the repository's
        // 002_Assets/Resources is used.
        if (Environment.GetEnvironmentVariable("GAME_RESOURCES_PATH") == null)
            Environment.SetEnvironmentVariable("GAME_RESOURCES_PATH", Path.Combine(RepoRoot(), "002_Assets", "Resources"));
        // The wait comes before the reset, so an earlier routine's late write cannot land in the
        // fresh state.
        WaitForBackgroundRoutines();
        OnMain(NewProcess);
    }

    // What a new process of the Player starts from: an empty engine and the game's statics as they first were (call on the main thread).
    protected static void NewProcess()
    {
        Engine.Reset();
        ResetGameStatics();
        UnityEngine.Random.seed = 1; // the same level every time a test runs
    }

    // The game's, the SDK stand-ins' and the start's static state as a new process has it (the engine's own is Engine.Reset's). The first
    // test takes each static field's initial value: the game's types with only field initializers first, so that a static
    // constructor's scene work (Log starting the CoroutineManager) is not taken, then the stand-ins, so that what the game's
    // static constructors subscribe to them once a process (the Google Play wrapper) is. Each test puts those values back,
    // refilling collections and the fields of the game's own objects. RandomQuips is left alone: its static constructor reads the live LocalizationManager.
    static List<KeyValuePair<FieldInfo, object>> _initialStatics;

    static void ResetGameStatics()
    {
        // The initial values are taken once, by the first test, and kept for the rest of the
        // process.
        if (_initialStatics == null) _initialStatics = TakeInitialStatics();
        foreach (KeyValuePair<FieldInfo, object> kv in _initialStatics)
        {
            object current = kv.Key.GetValue(null);
            IList list = current as IList;
            IDictionary dictionary = current as IDictionary;
            Tuple<object, object> state = kv.Value as Tuple<object, object>;
            // Lists that are not arrays are refilled in place, so anything still holding the list
            // sees its first items again. Arrays are left out because Add on an array throws.
            if (list != null && !(current is Array) && kv.Value is object[]) { list.Clear(); foreach (object o in (object[])kv.Value) list.Add(o); }
            else if (dictionary != null && kv.Value is DictionaryEntry[])
            {
                dictionary.Clear();
                foreach (DictionaryEntry e in (DictionaryEntry[])kv.Value) dictionary.Add(e.Key, e.Value);
            }
            else if (state != null)
            {
                // An init-only field keeps its object. That object's fields are copied back from
                // the clone, and the walk goes up the base types because each GetFields call
                // returns only the fields declared at that level.
                if (!kv.Key.IsInitOnly) kv.Key.SetValue(null, state.Item1);
                for (Type t = state.Item1.GetType(); t != null; t = t.BaseType)
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        f.SetValue(state.Item1, f.GetValue(state.Item2));
            }
            else if (!kv.Key.IsInitOnly) kv.Key.SetValue(null, kv.Value);
        }
    }

    /// <summary>
    /// MemberwiseClone is protected, hence the reflection. The copy is shallow, so the clone's
    /// fields point to the same objects the original pointed to when it was taken.
    /// </summary>
    static readonly MethodInfo Clone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

    static List<KeyValuePair<FieldInfo, object>> TakeInitialStatics()
    {
        Assembly[] own = { typeof(SettingsManager).Assembly, typeof(GPGManager).Assembly, typeof(Program).Assembly };
        HashSet<Type> types = new HashSet<Type>();
        foreach (Type type in own.SelectMany(a => a.GetTypes()))
            for (Type t = type; t != null && t.Assembly == type.Assembly; t = t.BaseType)
                if (!t.IsGenericTypeDefinition && !t.Name.StartsWith("<") && t != typeof(RandomQuips) && t.Namespace != "UnityEngine") types.Add(t);
        List<KeyValuePair<FieldInfo, object>> initial = new List<KeyValuePair<FieldInfo, object>>();
        foreach (Type type in types.OrderBy(t => t.Assembly != own[0]).ThenBy(t => (t.Attributes & TypeAttributes.BeforeFieldInit) == 0))
        {
            // RunClassConstructor runs the static constructor at most once, so the values read
            // below are the initialized ones.
            RuntimeHelpers.RunClassConstructor(type.TypeHandle);
            foreach (FieldInfo f in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                // Constants have no storage to set.
                if (f.IsLiteral) continue;
                object value = f.GetValue(null);
                // The items are kept as an array; the list object itself is refilled on each
                // reset.
                if (value is IList && !(value is Array)) value = ((IList)value).Cast<object>().ToArray();
                else if (value is IDictionary)
                {
                    List<DictionaryEntry> entries = new List<DictionaryEntry>();
                    foreach (DictionaryEntry e in (IDictionary)value) entries.Add(e);
                    value = entries.ToArray();
                }
                else if (value != null && own.Contains(value.GetType().Assembly) && !(value is UnityEngine.Object))
                    value = Tuple.Create(value, Clone.Invoke(value, null)); // an object of the game's own: its fields are put back
                initial.Add(new KeyValuePair<FieldInfo, object>(f, value));
            }
        }
        return initial;
    }

    // The start until the splash hides: 15 s of game time, then frames until loading is done (the item catalogue is parsed in
    // the background on the real clock, which a loaded machine may not have given it yet).
    protected static void StartUntilSplashHides()
    {
        Program.Start();
        Engine.RunSeconds(15);
        // This takes up to 3000 steps with a 1 ms sleep each, so the background parse gets real
        // time.
        for (int i = 0; i < 3000 && SplashScreenManager.IsSplashScreenVisible; i++)
        {
            Thread.Sleep(1);
            Engine.Step();
        }
    }

    // Runs the start's command lines, as a script does; returns what they printed.
    protected static string Run(params string[] lines)
    {
        return Logged(() => { foreach (string line in lines) Program.Run(line); });
    }

    // What the action printed.
    protected static string Logged(Action action)
    {
        TextWriter output = Console.Out;
        StringWriter capture = new StringWriter();
        Console.SetOut(capture);
        // Console.Out is restored even when the action throws. The exception then propagates, and
        // what was captured is not returned.
        try { action(); } finally { Console.SetOut(output); }
        return capture.ToString();
    }

    // A fall into the water pit ends a run whatever the hit points: the player plays again through the pages after it.
    protected static void PlayAgain()
    {
        Run("wait 3", "click UI/Camera/Mission/ButtonNext", "wait 3", "click UI/Camera/GameOverLeaderboard/ButtonNext", "wait 15",
            "click UI/Camera/GameOver/buttonHome", "wait 3", "click UI/Camera/Main/ButtonBackground", "wait 1", "click UI/Camera/MatchSetupDialog/ButtonPlay", "wait 1");
        Assert.True(GameStatus.instance.IsGamePlaying);
    }

    // Frames until the condition holds, for answers that come on the real clock (WWW, background threads): at most 10 s.
    protected static void RunUntil(Func<bool> condition)
    {
        System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
        // The condition is not asserted here; the caller checks it after the wait.
        while (!condition() && clock.Elapsed.TotalSeconds < 10)
        {
            Engine.RunFrames(1);
            Thread.Sleep(5);
        }
    }

    // An earlier test's background routines (a settings save, a catalogue parse) finish before the next test starts.
    static void WaitForBackgroundRoutines()
    {
        FieldInfo field = typeof(CoroutineManager).GetField("_routinesRunningInBackgroundThread", BindingFlags.Static | BindingFlags.NonPublic);
        IDictionary running = (IDictionary)field.GetValue(null);
        // Three quiet checks in a row, 10 ms apart, are needed, and any busy check resets the
        // count to zero. After 500 checks, about 5 s, the test goes on regardless.
        for (int i = 0, idle = 0; i < 500 && idle < 3; i++)
        {
            Thread.Sleep(10);
            // The check counts as quiet only when the pool has no queued work and every routine's
            // collection of threads is empty.
            lock (running) idle = ThreadPool.PendingWorkItemCount == 0 && running.Values.Cast<ICollection>().All(threads => threads.Count == 0) ? idle + 1 : 0;
        }
    }

    protected static string RepoRoot([CallerFilePath] string file = "")
    {
        // The directory two levels above this source file is the repository root. CallerFilePath
        // fills in this file's path when it is built.
        return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(file), "..", ".."));
    }

    // Runs the action on the main thread and rethrows what it threw.
    protected static void OnMain(Action action)
    {
        Exception error = null;
        using (ManualResetEventSlim done = new ManualResetEventSlim())
        {
            // The exception is caught on the main thread, so the queue's thread lives on for the
            // next test. done is set in finally, so the caller never waits forever.
            Main.Add(() => { try { action(); } catch (Exception e) { error = e; } finally { done.Set(); } });
            done.Wait();
        }
        // ExceptionDispatchInfo rethrows with the original stack trace.
        if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
    }

    sealed class BlockingQueue
    {
        readonly System.Collections.Concurrent.BlockingCollection<Action> _items = new System.Collections.Concurrent.BlockingCollection<Action>();

        public BlockingQueue()
        {
            // background while idle so that it never holds the test host open; foreground while it runs game code
            Thread thread = new Thread(() =>
            {
                foreach (Action a in _items.GetConsumingEnumerable())
                {
                    Thread.CurrentThread.IsBackground = false;
                    a();
                    Thread.CurrentThread.IsBackground = true;
                }
            });
            thread.IsBackground = true;
            thread.Name = "Main";
            thread.Start();
        }

        public void Add(Action action) { _items.Add(action); }
    }
}
